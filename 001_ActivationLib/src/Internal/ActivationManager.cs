/*
 * Activates and keeps checking a software license. An activation code is built from a machine
 * fingerprint or dongle id and posted over HTTP to a series of activation servers, trying several
 * proxy setups in turn. The returned bytes are decrypted with a key derived from the same hardware
 * code, written to the license file, and the hardware-link details are stored through DBProvider.
 * A five-minute timer runs k_ActiveCheck, which reloads and validates the file and clears m_lfile
 * only after repeated failures; any change of the loaded license raises LicenseUpdate. A second
 * timer runs the automatic confirm, which throttles itself through m_tickNextConfirmAttempt. The
 * m_ActivateTime_* fields carry the link mode chosen when the code was generated into the later
 * decrypt and save steps, so System_GetActivation must run before an offline TryActivate(byte[]).
 */
using System;
using Microsoft.Win32;
using ActivationLib.Tcp;
using EHttpConnectionResult = Lanvaria.WebServerLibrary.Tcp.EHttpConnectionResult;

namespace ActivationLib.Internal
{
	/// <summary>
	/// One instance is shared by timer callbacks, helper threads and public callers. Only
	/// k_ActiveCheck is serialized, by m_LockCheck, and the confirm throttle uses
	/// m_ConfirmAttemptLockObj; the other fields are read and written without a lock.
	/// </summary>
	internal class ActivationManager
	{
		/// <summary>
		/// Persists the HWA* settings table that both the confirm and check paths reload to learn
		/// the link mode and dongle. Its CheckRunning result also decides whether
		/// internal_SaveGoodLicense may write the license file at all.
		/// </summary>
		private DBProvider DB;
		//------------------------------------------------------------------
		#region	fuck
		//------------------------------------------------------------------
		private enum EFuckType : int
		{
			/// <summary>
			/// None means no failure category. k_ActiveCheck starts from it and passes it on
			/// unchanged when a load result has no mapping below.
			/// </summary>
			None=0,
			// common fucks
				LicNotFound=101,
				/// <summary>
				/// Implicit numbering continues from 101, so LicFormatError is 102 and so on up to
				/// LicRegBlocked at 109.
				/// </summary>
				LicFormatError,
				LicHWCodeError,
				LicFileError,
				LicAccessError,
				LicStartPeriod,
				LicStopPeriod,
				LicRegDeleted,
				LicRegBlocked,
			/// <summary>
			/// Key-related categories start again at 111, so KeyBlocked is 112.
			/// </summary>
			KeyNotFound=111,
			KeyBlocked,
			DataError=113,
			// temp fucks
			DaysPeriod=121,
			/// <summary>
			/// Implicit values follow DaysPeriod, giving DatePeriod 122 and Launch 123.
			/// </summary>
			DatePeriod,
			Launch,
			Version=131
		}
		//------------------------------------------------------------------
		private int m_ActivateTime_DongleId;
		/// <summary>
		/// These four values are captured by System_GetActivation when it builds a code: mode 1 is
		/// dongle-derived and mode 2 is machine hardware. Decrypt and save steps later reuse them.
		/// Left at the default 0, the mode makes internal_OpenLicFile reject every file.
		/// </summary>
		private int m_ActivateTime_HWMode;
		private int m_ActivateTime_ProductCode;
		private int m_ActivateTime_ProductType;
		//------------------------------------------------------------------
		// Previous license object
		private lanvaria.Objects.LXmlFile m_lfile2;
		// Common current object
		private lanvaria.Objects.LXmlFile m_lfile;
		//------------------------------------------------------------------
		//------------------------------------------------------------------
		private volatile uint m_tickNextConfirmAttempt;
		/// <summary>
		/// Identity object under which GlobalTimer keeps the periodic confirm timer started by
		/// StartPeriodicalConfirm.
		/// </summary>
		private object m_TimerConfirmObj=new object();
		/// <summary>
		/// Guards updates of m_tickNextConfirmAttempt, the TickCount value from which the next
		/// automatic confirm may run. The special value 1 marks a forced attempt that passes the
		/// throttle and skips the allow-flag and start-period checks.
		/// </summary>
		private object m_ConfirmAttemptLockObj=new object();
		/// <summary>
		/// Last failure category recorded by k_Fuck just before the current license is dropped.
		/// </summary>
		private EFuckType m_FuckType;
		/// <summary>
		/// TickCount at the start of the most recent k_ActiveCheck run.
		/// </summary>
		private uint m_LastKATick;
		/// <summary>
		/// Grace counter for license checks. Each failed check decrements it, the license is
		/// cleared once it reaches zero or below, and a fully successful check resets it to 3. So
		/// two failures in a row are tolerated and the third drops the license.
		/// </summary>
		private int m_countwokey=3;
		/// <summary>
		/// Timer identity shared by TryLoad and k_Check, so a restart in k_Check replaces the same
		/// periodic check instead of adding a second one.
		/// </summary>
		private object m_TimerCheckObj=new object();
		/// <summary>
		/// Serializes k_ActiveCheck, which can be entered at the same time from the timer, from a
		/// thread started by k_Check and synchronously from the activate methods.
		/// </summary>
		private object m_LockCheck=new object();
		/// <summary>
		/// Set by SetProduct. While it is 0, System_GetActivation returns an empty code, and
		/// TryActivate(byte[]) requires the license product code to equal it.
		/// </summary>
		private int m_ProductCode;
		/// <summary>
		/// SetProduct always resets this to FullPrior. System_GetActivation passes it to
		/// GenerateRegCode as the registration mode.
		/// </summary>
		private ActivationLib.Objects.ActivationCode.ERegMode m_ProductType=ActivationLib.Objects.ActivationCode.ERegMode.FullPrior;
		/// <summary>
		/// Sent to the server only by the online TryActivate; empty strings unless SetCompany was
		/// called.
		/// </summary>
		private string m_CompanyName="",m_CompanyCity="",m_CompanyPhone="",m_CompanyEmail="";
		//------------------------------------------------------------------
		#endregion
		//------------------------------------------------------------------
		public ActivationManager()
		{
			// The config file is looked up next to this assembly as its full path plus ".config".
			// When it is absent, Init is not called here, and the AppSettings reads throughout
			// this class use whatever AppConfiguration already holds.
			string pathtoconfig=System.Reflection.Assembly.GetExecutingAssembly().Location+".config";
			if(System.IO.File.Exists(pathtoconfig))
			{
				lanvaria.Classes.AppConfiguration.Init(pathtoconfig);
			}
			// WriteLogs defaults to false, so all three log channels stay silent unless the
			// setting enables them.
			bool bwrlog=lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["WriteLogs"],false);
			lanvaria.LogServer.Log.Silent=!bwrlog;
			lanvaria.LogServer.TcpLog.Silent=!bwrlog;
			lanvaria.LogServer.ServiceLog.Silent=!bwrlog;
			DB=new DBProvider();
		}
		//------------------------------------------------------------------
		#region	proxy & processes
		//------------------------------------------------------------------
		private static object Registry_GetObjectUser(string path,string key,object def)
		{
			// Registry.CurrentUser.CreateSubKey opens the key or creates it when it is missing, so
			// even a read can leave an empty key behind. Any exception is logged and the default
			// is returned.
			object nret=def;
			RegistryKey regkey=null;
			try
			{
				regkey=Registry.CurrentUser.CreateSubKey(path);
				if(regkey!=null)
				{
					// GetValue returns def when the value name does not exist under the key.
					nret=regkey.GetValue(key,def);
					regkey.Close();
				}
			}
			catch(Exception e)
			{
				// The key is closed here as well because the Close in the try block is skipped
				// when GetValue throws.
				lanvaria.LogServer.Log.Write("Registry",e.ToString());
				if(regkey!=null)
					regkey.Close();
			}
			return nret;
		}
		private static string Registry_GetString(string key,string def)
		{
			// Same pattern as Registry_GetObjectUser, but on a fixed key. A stored value that is
			// not a string makes the cast throw, which is caught, so def is returned.
			string nret=def;
			RegistryKey regkey=null;
			try
			{
				regkey=Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\__srvc");
				if(regkey!=null)
				{
					nret=(string)regkey.GetValue(key,def);
					regkey.Close();
				}
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write("Registry",e.ToString());
				if(regkey!=null)
					regkey.Close();
			}
			return nret;
		}
		private static int Registry_GetInt(string key,int def)
		{
			// Unboxing with (int) throws for a string or other non-int value. The exception is
			// caught before nret is assigned, so the default comes back.
			int nret=def;
			RegistryKey regkey=null;
			try
			{
				regkey=Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\__srvc");
				if(regkey!=null)
				{
					nret=(int)regkey.GetValue(key,def);
					regkey.Close();
				}
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write("Registry",e.ToString());
				if(regkey!=null)
					regkey.Close();
			}
			return nret;
		}
		private static object Registry_Get(string key,object def)
		{
			// Returns the raw boxed value, so the caller sees whatever registry type was stored,
			// or def.
			object nret=def;
			RegistryKey regkey=null;
			try
			{
				regkey=Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\__srvc");
				if(regkey!=null)
				{
					nret=regkey.GetValue(key,def);
					regkey.Close();
				}
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write("Registry",e.ToString());
				if(regkey!=null)
					regkey.Close();
			}
			return nret;
		}
		private static void Registry_Set(string key,object val)
		{
			// RegistryKey.SetValue picks the registry type from the .NET type, so an int is stored
			// as a DWORD and a string as REG_SZ. Failures are only logged and are not reported to
			// the caller.
			RegistryKey regkey=null;
			try
			{
				regkey=Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\__srvc");
				if(regkey!=null)
				{
					regkey.SetValue(key,val);
					regkey.Close();
				}
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write("Registry",e.ToString());
				if(regkey!=null)
					regkey.Close();
			}
		}
		//------------------------------------------------------------------
		private void System_GetIEProxySettings(ref lanvaria.Tcp.CHttpConnectionInfo conn)
		{
			// Reads the per-user Internet Settings key that Windows uses for the system proxy.
			string regpath="Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
				object returnsetting=Registry_GetObjectUser(regpath,"ProxyEnable",0);
			// ProxyEnable is a DWORD, boxed as an int, so Equals(1) is true only for the value 1.
			// A missing value gives the default 0, which counts as disabled.
			bool bProxyIsEnable=returnsetting.Equals(1);
				string strProxyDomainPortString=Registry_GetObjectUser(regpath,"ProxyServer","").ToString();
				string strProxyDomain="";
				ushort proxyPort=0;
				System.Text.RegularExpressions.Match ProxyMatch=
				System.Text.RegularExpressions.Regex.Match(strProxyDomainPortString,@"(?:^|.*http\s*=\s*)([^=:]+):([0-9]+)\s*(?:;.*|$)",System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				if(ProxyMatch.Success)
				{
					strProxyDomain=ProxyMatch.Groups[1].ToString();
					// The pattern allows any number of digits. A port above 65535 makes
					// ushort.Parse throw OverflowException, which leaves this method and is caught
					// by the caller's general catch.
					proxyPort=ushort.Parse(ProxyMatch.Groups[2].ToString());
				}
			// bProxyUseAuth is fixed at false, so an enabled proxy is set to UseHttp and the login
			// and password are set empty.
			bool bProxyUseAuth=false;
			string strProxyLogin="";
			string strProxyPassword="";
			if(bProxyIsEnable)
			{
				if(bProxyUseAuth)
				{
					conn.ProxyMode=lanvaria.Tcp.CHttpConnectionInfo.EProxyMode.UseHttpBaseAuth;
				}
				else
				{
					conn.ProxyMode=lanvaria.Tcp.CHttpConnectionInfo.EProxyMode.UseHttp;
				}
			}
			else
			{
				conn.ProxyMode=lanvaria.Tcp.CHttpConnectionInfo.EProxyMode.None;
			}
			// Domain and port are copied even when the proxy is disabled; they are written to the
			// connection info in either case.
			conn.ProxyDomain=strProxyDomain;
			conn.ProxyPort=proxyPort;
			conn.ProxyLogin=strProxyLogin;
			conn.ProxyPass=strProxyPassword;
		}
		//------------------------------------------------------------------
		private void System_GetDefaultProxySettings(ref lanvaria.Tcp.CHttpConnectionInfo conn)
		{
			// UseProxy and ProxyAuth both default to false, so without config entries this setup
			// is a direct connection.
			if(lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["UseProxy"],false))
			{
				if(lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["ProxyAuth"],false))
				{
					conn.ProxyMode=lanvaria.Tcp.CHttpConnectionInfo.EProxyMode.UseHttpBaseAuth;
				}
				else
				{
					conn.ProxyMode=lanvaria.Tcp.CHttpConnectionInfo.EProxyMode.UseHttp;
				}
			}
			else
			{
				conn.ProxyMode=lanvaria.Tcp.CHttpConnectionInfo.EProxyMode.None;
			}
			conn.ProxyDomain=lanvaria.Objects.Utils.IsNullString(lanvaria.Classes.AppConfiguration.AppSettings["ProxyServerAddress"],"");
			// The port defaults to 80. An int outside 0–65535 wraps when cast to ushort in the
			// default unchecked context.
			conn.ProxyPort=(ushort)lanvaria.Objects.Utils.IsNullInt(lanvaria.Classes.AppConfiguration.AppSettings["ProxyServerPort"],80);
			conn.ProxyLogin=lanvaria.Objects.Utils.IsNullString(lanvaria.Classes.AppConfiguration.AppSettings["ProxyServerLogin"],"");
			conn.ProxyPass=lanvaria.Objects.Utils.IsNullString(lanvaria.Classes.AppConfiguration.AppSettings["ProxyServerPassword"],"");
		}
		//------------------------------------------------------------------
		private void System_GetDirectProxySettings(ref lanvaria.Tcp.CHttpConnectionInfo conn)
		{
			// Clears every proxy field so the connection goes direct.
			conn.ProxyMode=lanvaria.Tcp.CHttpConnectionInfo.EProxyMode.None;
			conn.ProxyDomain="";
			conn.ProxyPort=0;
			conn.ProxyLogin="";
			conn.ProxyPass="";
		}
		//------------------------------------------------------------------
		#endregion
		//------------------------------------------------------------------
		private static string System_GetLicFilePath()
		{
			// internal_SaveGoodLicense passes this same path through Path.Combine with the work
			// directory, which leaves it unchanged when it is rooted.
			return lanvaria.Service.KMLicense.KMStatic.GetLicFilePath();
		}
		//------------------------------------------------------------------
		private int System_CheckLicFile()
		{
			// 0 - success
			// 1 - failed
			string licfilepath=System_GetLicFilePath();

			// Tests only that the file exists, not that it decrypts or is valid.
			if(!System.IO.File.Exists(licfilepath))
			{
				return 1;
			}
			return 0;
		}
		//------------------------------------------------------------------
		private lanvaria.Objects.LXmlFile k_GetLicenseFull()
		{
			// May return null after k_Fuck has cleared the license or before the first successful
			// check.
			return m_lfile;
		}
		//------------------------------------------------------------------
		private string System_GetActivation(int operationmode,int hwmode,int dongle)
		{
			// Any exception is logged and turned into an empty code, which callers send to the
			// server as it is.
			try
			{
				ActivationLib.Objects.ActivationCode AC=new ActivationLib.Objects.ActivationCode();
				int productcode=m_ProductCode;
				int producttype=(int)m_ProductType;
				// Returns before the m_ActivateTime_* fields are touched, so a zero product code
				// leaves the values from the previous call in place.
				if(productcode==0)
				{
					return "";
				}
				// Recorded before generation so that later decrypt and save steps use the same
				// binding that this code announces to the server.
				m_ActivateTime_HWMode=hwmode;
				m_ActivateTime_DongleId=dongle;
				m_ActivateTime_ProductCode=productcode;
				m_ActivateTime_ProductType=producttype;
				// go
				if(hwmode==1)
				{
					// hwbase 11 matches the HWType 11 that k_ActiveCheck treats as dongle binding.
					// The hardware code is the MD5 of "Dongle_" plus the id; dongle 42, for
					// example, hashes "Dongle_42".
					int hwbase=11;
					string hwcode=lanvaria.Objects.Crypt.GetMD5_ASCII(string.Format("Dongle_{0}",dongle));
					return AC.GenerateRegCode((ActivationLib.Objects.ActivationCode.ERegMode)producttype,hwcode,productcode,hwbase,true);
				}
				else if(hwmode==2)
				{
					int hwbase=0;
					string hwcode="";
					// LogSystemHardware selects the WMI routine: "2" full, "1" log, anything else
					// or a missing value simple. Each routine fills hwbase through ref.
					string logsystemhardware=lanvaria.Classes.AppConfiguration.AppSettings["LogSystemHardware"];
					if(logsystemhardware=="2")
						hwcode=lanvaria.Objects.WMI.GetHWCodeFull(ref hwbase);
					else if(logsystemhardware=="1")
						hwcode=lanvaria.Objects.WMI.GetHWCodeLog(ref hwbase);
					else
						hwcode=lanvaria.Objects.WMI.GetHWCodeSimple(ref hwbase);
				    // In confirm mode (2), unless UseCurrentHWForConfirms is set to false, a
				    // license that allows it supplies its stored CurrentHW in place of the fresh
				    // fingerprint. A confirm then keeps the original binding even if the machine
				    // fingerprint has changed. The license's hwbase is used only when it is
				    // non-zero.
				    if((operationmode==2)&&lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["UseCurrentHWForConfirms"],true))
				    {
					    lanvaria.Objects.LXmlFile lf=k_GetLicenseFull();
					    if((lf!=null)&&lf.UseCurrentHWForConfirms)
					    {
						    hwcode=lf.CurrentHW;
						    int currenthwbase=lf.CurrentHWBase;
						    if(currenthwbase!=0)
							    hwbase=currenthwbase;
						    if((logsystemhardware=="2")||(logsystemhardware=="1"))
							    lanvaria.LogServer.CommonLog.Write("HW","Used current hwcode");
					    }
				    }
					return AC.GenerateRegCode((ActivationLib.Objects.ActivationCode.ERegMode)producttype,
						hwcode,productcode,hwbase,true);
				}
				else
				{
					// Any mode other than 1 or 2 yields an empty code.
					return "";
				}
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write(e.ToString());
				return "";
			}
		}
		//------------------------------------------------------------------
		private string System_GetHWCode(int hwmode,int dongle)
		{
			// Produces the 24-character hardware code used to derive the decrypt key. Mode 2
			// always uses GetHWCodeSimple, whatever LogSystemHardware says, unlike
			// System_GetActivation.
			try
			{
				if(hwmode==1)
				{
					string hwcode=lanvaria.Objects.Crypt.GetMD5_ASCII(string.Format("Dongle_{0}",dongle));
					// Substring(0,24) needs at least 24 characters; if the hash string were
					// shorter, the exception is caught and an empty string returned.
					return hwcode.Substring(0,24);
				}
				else if(hwmode==2)
				{
					int hwbase=0;
					string hwcode=lanvaria.Objects.WMI.GetHWCodeSimple(ref hwbase);
					if(hwcode.Length>=24)
						return hwcode.Substring(0,24);
				}
				else
				{
					return "";
				}
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write(e.ToString());
				return "";
			}
			// Reached only in mode 2 when the WMI code is shorter than 24 characters.
			return "";
		}
		//------------------------------------------------------------------
		private bool System_OpenLicFile(lanvaria.Objects.CFileData fd,ref string result)
		{
			// Uses the link mode and dongle captured at the last System_GetActivation call.
			System.Collections.Hashtable codehash=new System.Collections.Hashtable();
			codehash["hwmode"]=m_ActivateTime_HWMode;
			codehash["dongle"]=m_ActivateTime_DongleId;
			return internal_OpenLicFile(fd,codehash,ref result);
		}
		//------------------------------------------------------------------
		private bool internal_OpenLicFile(lanvaria.Objects.CFileData fd,System.Collections.Hashtable codehash,ref string result)
		{
			try
			{
				// The table must hold boxed ints under "hwmode" and "dongle". A missing key or any
				// other type throws inside the try and yields false.
				int hwmode=(int)codehash["hwmode"];
				int dongleid=(int)codehash["dongle"];
				string hwcode="";
				if(hwmode==1)
				{
					string hwbase=lanvaria.Objects.Crypt.GetMD5_ASCII(string.Format("Dongle_{0}",dongleid));
					hwcode=hwbase.Substring(0,24);
				}
				else if(hwmode==2)
				{
					int hwbase=0;
					string d=lanvaria.Objects.WMI.GetHWCodeSimple(ref hwbase);
					// Unlike System_GetHWCode, a WMI code shorter than 24 characters throws here
					// and ends in false rather than an empty key.
					hwcode=d.Substring(0,24);
				}
				else
				{
					return false;
				}
				// The key pair is the MD5 of the 24-character code plus the code itself. Every
				// LoadFromArray and LoadFromFile call in this class derives the same pair, so all
				// of them must stay in step.
				string hwcode_hash=lanvaria.Objects.Crypt.GetMD5_ASCII(hwcode);
				lanvaria.Objects.LXmlFile lfile=new lanvaria.Objects.LXmlFile();
				// CheckData fills result by ref; internal_TryGetLicense stores that text as
				// License.
				if(lfile.CheckData(fd.Bytes,hwcode_hash,hwcode,ref result,null))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write(e.ToString());
				return false;
			}
		}
		//------------------------------------------------------------------
		private ELicenseResult System_TrySaveLicense(lanvaria.Objects.CFileData fd,Guid userid,string username)
		{
			// Steps run in a fixed order: verify that the bytes decrypt, write the file, parse
			// again for product data, persist settings, then k_Check. Any exception along the way
			// reports ErrorFileIO, even if the file was already written.
			try
			{
				string result="";
				if(!System_OpenLicFile(fd,ref result))
					return ELicenseResult.ErrorDecrypt;
				if(!internal_SaveGoodLicense(fd,userid,username))
					return ELicenseResult.ErrorFileIO;
				// Activation-time product values are the fallback when the saved bytes cannot be
				// parsed below.
				int productcode=m_ActivateTime_ProductCode;
				int producttype=m_ActivateTime_ProductType;
				lanvaria.Objects.LXmlFile lic=new lanvaria.Objects.LXmlFile();
				string hwcode=System_GetHWCode(m_ActivateTime_HWMode,m_ActivateTime_DongleId);
				string hwcode_hash=lanvaria.Objects.Crypt.GetMD5_ASCII(hwcode);
				lanvaria.Objects.ELRes retgetxml=lic.LoadFromArray(fd.Bytes,hwcode_hash,hwcode);
				if(retgetxml==lanvaria.Objects.ELRes.Success)
				{
					productcode=lic.Registration.GeneralProductCode;
					producttype=lic.Registration.GeneralProductType;
				}
				System.Collections.Hashtable settings=new System.Collections.Hashtable();
				settings["HWALinkMode"]=m_ActivateTime_HWMode;
				settings["HWADongle"]=m_ActivateTime_DongleId;
				settings["HWAProductCode"]=productcode;
				settings["HWAProductType"]=producttype;
				// The Registration fields are read from lic even when LoadFromArray did not
				// succeed; only the product code and type have a fallback.
				settings["HWARegistration"]=lic.Registration.Serial;
				settings["HWACompanyName"]=lic.Registration.CompanyName;
				settings["HWACompanyCity"]=lic.Registration.CompanyCity;
				settings["HWACompanyPhone"]=lic.Registration.CompanyPhone;
				settings["HWACompanyEmail"]=lic.Registration.CompanyEmail;
				// The same table goes to both DB methods, so both stores receive the HWA* values.
				DB.Settings_SaveSeveralDirect(settings);
				DB.Settings_SaveHWA(settings);
				// Restarts the periodic check and triggers an immediate one, which loads the file
				// just written into m_lfile.
				k_Check();
				return ELicenseResult.Success;
			}
			catch
			{
				return ELicenseResult.ErrorFileIO;
			}
		}
		//------------------------------------------------------------------
		private bool internal_SaveGoodLicense(lanvaria.Objects.CFileData fd,Guid userid,string username)
		{
			// Writes only while DB.CheckRunning() is true; otherwise it returns false and nothing
			// is written. Every exception is swallowed and also ends in false.
			try
			{
				string filepath=System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.WorkDirectory,lanvaria.Service.KMLicense.KMStatic.GetLicFilePath());
				if(DB.CheckRunning())
				{
					// The file is left read-only and hidden after each save, so an existing copy
					// is reset to Normal first; writing over a read-only file would fail.
					if(System.IO.File.Exists(filepath))
					{
						System.IO.File.SetAttributes(filepath,System.IO.FileAttributes.Normal);
					}
					lanvaria.Objects.FileOperator.PutFileToPath(filepath,fd);
					System.IO.File.SetAttributes(filepath,System.IO.FileAttributes.ReadOnly|System.IO.FileAttributes.Hidden|System.IO.FileAttributes.Archive);
					// username is empty for automatic and activation saves, so the log line then
					// starts with ": ".
					lanvaria.LogServer.Log.Write(string.Format("{0}: Обновлен лицензионный файл!!!",username));
					return true;
				}
			}
			catch
			{
			}
			return false;
		}
		//------------------------------------------------------------------
		private ELicenseResult System_TryAutoConfirmForce(System.Collections.Hashtable conn)
		{
			// Setting the tick to 1 makes internal_TryAutoConfirm pass its throttle, since that
			// test requires a value above 1. Because tnow is read as 1, the allow-flag and
			// start-period checks are skipped as well.
			lock(m_ConfirmAttemptLockObj)
			{
				m_tickNextConfirmAttempt=1;
			}
			return internal_TryAutoConfirm(conn);
		}
		//------------------------------------------------------------------
		private void internal_TryAutoConfirmSystem()
		{
			// Entry point for the confirm timer. A null table means no caller-supplied proxy, so
			// internal_TryConnectAServer starts with the registry setup.
			internal_TryAutoConfirm(null);
		}
		//------------------------------------------------------------------
		private ELicenseResult internal_TryAutoConfirm(System.Collections.Hashtable conn)
		{
			// Default wait of one hour (3,600,000 ms); every return below overwrites it.
			uint nextwait_timeout=1000*3600;

			// Read before the lock so that a forced call, which stored 1, can still be recognised
			// after the lock overwrites the field.
			uint tnow=m_tickNextConfirmAttempt;
			lock(m_ConfirmAttemptLockObj)
			{
				// Wrap-safe comparison of unsigned ticks. With now=1000 and next=5000, now−next
				// wraps to 4,294,963,296, above int.MaxValue, so the target is still ahead and the
				// call is skipped. The initial value 0 and the forced value 1 are never treated as
				// ahead.
				uint tmp=(uint)Environment.TickCount;
				tmp-=m_tickNextConfirmAttempt;
				if((tmp>2147483647)&&(m_tickNextConfirmAttempt>1))
				{
					return ELicenseResult.Skipped;
				}
				// Reserves the next two minutes before the slow network work, so timer ticks that
				// arrive meanwhile return Skipped; every later outcome sets its own wait.
				m_tickNextConfirmAttempt=(uint)Environment.TickCount+1000*120;
			}

			// LicenseConfirmEveryday defaults to false. When set, it shortens both the
			// start-period gap and the wait after a success.
			bool licconfirmeveryday=lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["LicenseConfirmEveryday"],false);
			lanvaria.Objects.LXmlFile mylfile=m_lfile;
			if(mylfile==null)
			{
				// No license is loaded, so nothing is sent. The next try is 24 hours plus
				// CVarInt.Next(24 h): for example, if Next returns 3,600,000, the wait is 25
				// hours.
				nextwait_timeout=(uint)lanvaria.Objects.CVarInt.Next(1000*3600*24)+1000*3600*24;
				m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
				return ELicenseResult.ErrorOperation;
			}
			if(tnow!=1)
			{
				// AllowLicenseAutoConfirm defaults to true. When disabled, the code retries after
				// 4 hours plus up to a day and reports Disabled.
				bool allowsettime=lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["AllowLicenseAutoConfirm"],true);
				if(!allowsettime)
				{
					nextwait_timeout=(uint)lanvaria.Objects.CVarInt.Next(1000*3600*24)+1000*3600*4;
					m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
					return ELicenseResult.Disabled;
				}
				// проверка
				DateTime tnowdt=DateTime.Now;
				// A confirm is attempted only once StartPeriod plus 10 days (1 day in everyday
				// mode) has passed. With a StartPeriod on the 1st and a spread of 10, tries before
				// the 11th are skipped and pushed back by at least 24 hours.
				int checkspread=licconfirmeveryday?1:10;
				if(mylfile.Registration.StartPeriod.AddDays(checkspread)>tnowdt)
				{
					nextwait_timeout=(uint)lanvaria.Objects.CVarInt.Next(1000*3600*24)+1000*3600*24;
					m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
					return ELicenseResult.Skipped;
				}
			}
			// обработка
			int ActivateHWMode=0,ActivateHWDongle=0;
			// The link mode and dongle come from the DB. A missing or non-int value throws on the
			// cast, and the catch falls back to the license: HWType 11 means mode 1, anything else
			// mode 2. The dongle is parsed from DongleId9, so "123" gives 123 and unparsable text
			// gives 0.
			System.Collections.Hashtable settings=DB.Settings_LoadHWA();
			object HWALinkMode=settings["HWALinkMode"];
			object HWADongle=settings["HWADongle"];
			try
			{
				ActivateHWMode=(int)HWALinkMode;
				ActivateHWDongle=(int)HWADongle;
			}
			catch
			{
				ActivateHWMode=mylfile.Registration.HWType==11?1:2;
				double dtmp=0;
				double.TryParse(mylfile.Registration.DongleId9,System.Globalization.NumberStyles.Any,null,out dtmp);
				ActivateHWDongle=(int)dtmp;
			}
			int ActivateProductCode=mylfile.Registration.GeneralProductCode;
			int ActivateProductType=mylfile.Registration.GeneralProductType;
			int ActivateOperationMode=2; // 1-activate, 2-confirm
			// формируем данные
			string activation=System_GetActivation(ActivateOperationMode);
			string regserial=mylfile.Registration.Serial.ToString();
			// Every value is URL-B64 encoded by internal_TryConnectAServer. Hashtable enumeration
			// order is unspecified, so the parameter order in the body is not fixed.
			System.Collections.Hashtable query=new System.Collections.Hashtable();
			query["_operationmode"]=ActivateOperationMode.ToString();
			query["_reg"]=regserial;
			query["_acode"]=activation;
			System.Collections.Hashtable codes=new System.Collections.Hashtable();
			codes["hwmode"]=ActivateHWMode;
			codes["dongle"]=ActivateHWDongle;
			// codes tells internal_TryGetLicense which binding to use when it verifies the
			// returned license.
			lanvaria.Objects.CAServerConnectInfo retconn=internal_TryConnectAServer(query,conn,codes);
			if(retconn.TotalSuccess)
			{
				string hwcode=System_GetHWCode(ActivateHWMode,ActivateHWDongle);
				string hwcode_hash=lanvaria.Objects.Crypt.GetMD5_ASCII(hwcode);
				lanvaria.Objects.LXmlFile lf=new lanvaria.Objects.LXmlFile();
				// The decrypt key is re-derived from the same mode and dongle that were passed as
				// codes. A failure retries after 4 hours plus up to a day.
				lanvaria.Objects.ELRes retcode=lf.LoadFromArray(retconn.Content,hwcode_hash,hwcode);
				if(retcode!=lanvaria.Objects.ELRes.Success)
				{
					nextwait_timeout=(uint)lanvaria.Objects.CVarInt.Next(1000*3600*24)+1000*3600*4;
					m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
					return ELicenseResult.ErrorDecrypt;
				}
				// The server's license is refused if it ends earlier than the one in use, so a
				// confirm never shortens the period; the next try comes after 24 hours or more.
				if(lf.Registration.StopPeriod<mylfile.Registration.StopPeriod)
				{
					nextwait_timeout=(uint)lanvaria.Objects.CVarInt.Next(1000*3600*24)+1000*3600*24;
					m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
					return ELicenseResult.ErrorDatePeriod;
				}
				lanvaria.Objects.CFileData fd=new lanvaria.Objects.CFileData();
				fd.Bytes=retconn.Content;
				fd.Size=retconn.Content.Length;
				fd.LastWrite=DateTime.Now;
				fd.Name="lanvaria.code";
				// Fails when the DB reports not running or the write throws; the next try is after
				// 2 hours.
				if(!internal_SaveGoodLicense(fd,Guid.Empty,""))
				{
					nextwait_timeout=1000*3600*2;
					m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
					return ELicenseResult.ErrorFileIO;
				}
					object ActivateProductCode2=settings["HWAProductCode"];
					object ActivateProductType2=settings["HWAProductType"];
					int ActivateProductCode_check=0;
					if(ActivateProductCode2 is int)
						ActivateProductCode_check=(int)ActivateProductCode2;
					int ActivateProductType_check=0;
					if(ActivateProductType2 is int)
						ActivateProductType_check=(int)ActivateProductType2;
				
				// The product code and type written back always come from the current license,
				// replacing the values just read from settings.
				ActivateProductCode_check=mylfile.Registration.GeneralProductCode;
				ActivateProductType_check=mylfile.Registration.GeneralProductType;
				settings["HWAProductCode"]=ActivateProductCode_check;
				settings["HWAProductType"]=ActivateProductType_check;
				// Company details are taken from the newly received license, not from SetCompany.
				settings["HWACompanyName"]=lf.Registration.CompanyName;
				settings["HWACompanyCity"]=lf.Registration.CompanyCity;
				settings["HWACompanyPhone"]=lf.Registration.CompanyPhone;
				settings["HWACompanyEmail"]=lf.Registration.CompanyEmail;
				DB.Settings_SaveSeveralDirect(settings);
				DB.Settings_SaveHWA(settings);
				// успех!
				TimeSpan dt=lf.Registration.StopPeriod-DateTime.Now;
				if(dt.TotalDays>300)
				{
					nextwait_timeout=(uint)lanvaria.Objects.CVarInt.Next(1000*3600*24)+3600u*1000*24*30;
				}
				else
				{
					nextwait_timeout=(uint)lanvaria.Objects.CVarInt.Next(1000*3600*24)+3600*1000*24*5;
				}
				if(licconfirmeveryday)
				{
					// Everyday mode replaces both choices with 22 hours plus Next(4 h).
					nextwait_timeout=(uint)lanvaria.Objects.CVarInt.Next(1000*3600*4)+1000*3600*22;
				}
				m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
				return ELicenseResult.Success;
			}
			else
			{
				// The failure is classified in this order: the public-site probe failed means no
				// internet; the activation servers failed means server unreachable; otherwise the
				// server answered with an error. All three retry after 2 hours.
				if(retconn.resGoogle!=EHttpConnectionResult.Success)
				{
					nextwait_timeout=1000*3600*2;
					m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
					return ELicenseResult.ErrorConnectionInternet;
				}
				if(retconn.resLanvaria!=EHttpConnectionResult.Success)
				{
					nextwait_timeout=1000*3600*2;
					m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
					return ELicenseResult.ErrorConnectionActivationServer;
				}
				nextwait_timeout=1000*3600*2;
				m_tickNextConfirmAttempt=(uint)Environment.TickCount+nextwait_timeout;
				return ELicenseResult.ErrorServerResponse;
			}
		}
		//------------------------------------------------------------------
		private int System_GetVersionSrv()
		{
			// Returns the int that GetAssemblyBuildDate yields for this assembly's file, or for
			// the SrvLib DLL in the startup directory when the assembly location does not exist; 0
			// on any error. It is sent as _version.
			try
			{
				string path=System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.StartupDirectory,"lanvaria.SrvLib.dll");
				System.Reflection.Assembly asm=System.Reflection.Assembly.GetExecutingAssembly();
				if(asm!=null)
					if(System.IO.File.Exists(asm.Location))
						path=asm.Location;
				return ActivationLib.Objects.FileOperator.GetAssemblyBuildDate(path);
			}
			catch
			{}
			return 0;
		}
		//------------------------------------------------------------------
		private lanvaria.Objects.CAServerConnectInfo System_TryConnectAServer(System.Collections.Hashtable query,System.Collections.Hashtable conninfo)
		{
			// Binds the request to the link mode and dongle captured by the last
			// System_GetActivation call.
			System.Collections.Hashtable codehash=new System.Collections.Hashtable();
			codehash["hwmode"]=m_ActivateTime_HWMode;
			codehash["dongle"]=m_ActivateTime_DongleId;
			return internal_TryConnectAServer(query,conninfo,codehash);
		}
		//------------------------------------------------------------------
		private lanvaria.Objects.CAServerConnectInfo internal_TryConnectAServer(System.Collections.Hashtable query,System.Collections.Hashtable conninfo,System.Collections.Hashtable codes)
		{
			// Sends one POST body through up to four proxy setups, in this order: caller-supplied,
			// Windows registry, direct, app config. A setup whose GetProxyHashKey matches one that
			// already failed is skipped. It stops at the first result where either the
			// connectivity probe or an activation server succeeded, so a server-side error stops
			// the search even if other proxies remain. One TcpConnection serves every attempt.
			lanvaria.Objects.CAServerConnectInfo nret=new lanvaria.Objects.CAServerConnectInfo();
			lanvaria.Objects.CAServerConnectInfo retbad=null;
			lanvaria.Tcp.CHttpConnectionInfo ConnInfo=null;
			lanvaria.Tcp.TcpConnection tcp=new lanvaria.Tcp.TcpConnection();
			System.Collections.Hashtable connchecked=new System.Collections.Hashtable();
			try
			{
				System.Text.StringBuilder sb=new System.Text.StringBuilder();
				// The body starts with _dt, the local time as dd.MM.yyyy HH:mm:ss, and _version.
				// The query pairs follow, each value URL-B64 encoded by ToUrlB64 and the keys left
				// as they are.
				sb.Append(string.Format("_dt={0}",ActivationLib.Objects.Crypt.ToUrlB64(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"))));
				sb.Append("&");
				sb.Append(string.Format("_version={0}",ActivationLib.Objects.Crypt.ToUrlB64(System_GetVersionSrv().ToString())));
				foreach(System.Collections.DictionaryEntry de in query)
				{
					sb.Append("&");
					sb.Append(string.Format("{0}={1}",de.Key,ActivationLib.Objects.Crypt.ToUrlB64(de.Value.ToString())));
				}
				byte[] content=System.Text.Encoding.UTF8.GetBytes(sb.ToString());
				//--------------------
				if((conninfo!=null)&&(conninfo.Count>0))
				{
					ConnInfo=new lanvaria.Tcp.CHttpConnectionInfo();
					// Recognised keys are mode (an int cast to EProxyMode), proxyaddress,
					// proxyport (an int, default 80), proxylogin and proxypass. A missing or
					// wrongly typed entry falls back to its default.
					object omode=conninfo["mode"];
					ConnInfo.ProxyMode=lanvaria.Tcp.CHttpConnectionInfo.EProxyMode.None;
					if(omode is int)
						ConnInfo.ProxyMode=(lanvaria.Tcp.CHttpConnectionInfo.EProxyMode)((int)omode);
					object oaddress=conninfo["proxyaddress"];
					ConnInfo.ProxyDomain="";
					if(oaddress is string)
						ConnInfo.ProxyDomain=(string)oaddress;
					object oport=conninfo["proxyport"];
					ConnInfo.ProxyPort=80;
					if(oport is int)
						ConnInfo.ProxyPort=(ushort)((int)oport);
					object ologin=conninfo["proxylogin"];
					ConnInfo.ProxyLogin="";
					if(ologin is string)
						ConnInfo.ProxyLogin=(string)ologin;
					object opass=conninfo["proxypass"];
					ConnInfo.ProxyPass="";
					if(opass is string)
						ConnInfo.ProxyPass=(string)opass;
					nret=internal_TryGetLicense(tcp,ConnInfo,codes,content);
					// Remembered so that, if every setup fails, the caller-supplied result is
					// reported instead of the last one tried.
					retbad=nret;
					if((nret.resGoogle==EHttpConnectionResult.Success)||
						(nret.resLanvaria==EHttpConnectionResult.Success))
					{
						return nret;
					}
					else
					{
						connchecked[internal_GetConnHashkey(ConnInfo)]=true;
					}
				}
				//--------------------
				ConnInfo=new lanvaria.Tcp.CHttpConnectionInfo();
				System_GetIEProxySettings(ref ConnInfo);
				if(!connchecked.Contains(internal_GetConnHashkey(ConnInfo)))
				{
					nret=internal_TryGetLicense(tcp,ConnInfo,codes,content);
					if((nret.resGoogle==EHttpConnectionResult.Success)||
						(nret.resLanvaria==EHttpConnectionResult.Success))
					{
						return nret;
					}
					else
					{
						connchecked[internal_GetConnHashkey(ConnInfo)]=true;
					}
				}
				//--------------------
				ConnInfo=new lanvaria.Tcp.CHttpConnectionInfo();
				ConnInfo.ProxyMode=lanvaria.Tcp.CHttpConnectionInfo.EProxyMode.None;
				if(!connchecked.Contains(internal_GetConnHashkey(ConnInfo)))
				{
					nret=internal_TryGetLicense(tcp,ConnInfo,codes,content);
					if((nret.resGoogle==EHttpConnectionResult.Success)||
						(nret.resLanvaria==EHttpConnectionResult.Success))
					{
						return nret;
					}
					else
					{
						connchecked[internal_GetConnHashkey(ConnInfo)]=true;
					}
				}
				//--------------------
				ConnInfo=new lanvaria.Tcp.CHttpConnectionInfo();
				System_GetDefaultProxySettings(ref ConnInfo);
				if(!connchecked.Contains(internal_GetConnHashkey(ConnInfo)))
				{
					nret=internal_TryGetLicense(tcp,ConnInfo,codes,content);
					if((nret.resGoogle==EHttpConnectionResult.Success)||
						(nret.resLanvaria==EHttpConnectionResult.Success))
					{
						return nret;
					}
					else
					{
						connchecked[internal_GetConnHashkey(ConnInfo)]=true;
					}
				}
				// если evil failed, то выдаем последний evil result
				if(retbad!=null)
				{
					return retbad;
				}
				// если нене, то последний holy...
				return nret;
			}
			catch(System.Net.Sockets.SocketException)
			{
				// неустановленный ендпоинт при коннекте - обычно DNS не рез
				EHttpConnectionResult retgoogle=EHttpConnectionResult.ReceiveError;
				// Both statuses are forced to ReceiveError, so callers report
				// ErrorConnectionInternet.
				nret.resGoogle=EHttpConnectionResult.ReceiveError;
				nret.resGoogleStr=ActivationLib.Objects.COkTcpConnectionErrorText.GetText(retgoogle);
				EHttpConnectionResult retokt=EHttpConnectionResult.ReceiveError;
				nret.resLanvaria=EHttpConnectionResult.ReceiveError;
				nret.resLanvariaStr=ActivationLib.Objects.COkTcpConnectionErrorText.GetText(retokt);
				return nret;
			}
			catch(Exception e)
			{
				// Any other exception, including a proxy port that fails to parse or a malformed
				// server error reply, is logged and reported the same way.
				lanvaria.LogServer.Log.Write(e.ToString());
				EHttpConnectionResult retgoogle=EHttpConnectionResult.ReceiveError;
				nret.resGoogle=EHttpConnectionResult.ReceiveError;
				nret.resGoogleStr=ActivationLib.Objects.COkTcpConnectionErrorText.GetText(retgoogle);
				EHttpConnectionResult retokt=EHttpConnectionResult.ReceiveError;
				nret.resLanvaria=EHttpConnectionResult.ReceiveError;
				nret.resLanvariaStr=ActivationLib.Objects.COkTcpConnectionErrorText.GetText(retokt);
				return nret;
			}
			finally
			{
				// The shared connection is disposed on every path, including the early returns.
				tcp.Dispose();
			}
		}
		//------------------------------------------------------------------
		private string internal_GetConnHashkey(lanvaria.Tcp.CHttpConnectionInfo conn)
		{
			return conn.GetProxyHashKey();
		}
		//------------------------------------------------------------------
		private lanvaria.Objects.CAServerConnectInfo internal_TryGetLicense(lanvaria.Tcp.TcpConnection tcp,lanvaria.Tcp.CHttpConnectionInfo conn,System.Collections.Hashtable codes,byte[] content)
		{
			// Checks general connectivity by fetching the Google page and, if that fails, the
			// Yandex page. It then posts to activation servers 0 to 6 in turn. The loop keeps
			// going only while the probe succeeded, so without connectivity server 0 is tried
			// once. For example, with the probe up and servers 0–2 failing, server 3 answers and
			// the loop stops with srvidx at 4.
			lanvaria.Objects.CAServerConnectInfo nret=new lanvaria.Objects.CAServerConnectInfo();
			nret.TotalSuccess=false;
			EHttpConnectionResult retgoogle=EHttpConnectionResult.Aborted;
			EHttpConnectionResult retokt=EHttpConnectionResult.Aborted;
			retgoogle=internal_CheckHttpGoogle(tcp,conn);
			if(retgoogle!=EHttpConnectionResult.Success)
			{
				retgoogle=internal_CheckHttpYandex(tcp,conn);
			}
			nret.resGoogle=retgoogle;
			nret.resGoogleStr=ActivationLib.Objects.COkTcpConnectionErrorText.GetText(retgoogle);
			lanvaria.Tcp.CHttpContent request=new lanvaria.Tcp.CHttpContent(content);
			lanvaria.Tcp.CHttpContent response=null;
			int srvidx=0;
			int maxidx=6;
			do
			{
				retokt=internal_CheckHttpActTS(srvidx,tcp,conn,request,ref response);
				srvidx++;
			}
			while((retokt!=EHttpConnectionResult.Success)&&((retgoogle==EHttpConnectionResult.Success)&&(srvidx<=maxidx)));
			nret.resLanvaria=retokt;
			nret.resLanvariaStr=ActivationLib.Objects.COkTcpConnectionErrorText.GetText(retokt);
			if(retokt==EHttpConnectionResult.Success)
			{
				// A successful exchange without a body is treated as an empty response, which
				// falls to the success branch and then fails to decrypt.
				if(response==null)
				{
					response=new lanvaria.Tcp.CHttpContent();
					response.ContentBytes=new byte[0];
				}
				// Reads at most 10 MiB (10,485,760 bytes) of the response, then removes the
				// temporary storage behind it.
				byte[] mycontent=response.GetFirstBytes(1024*1024*10);
				response.RemoveTemp();
				string responseStr=System.Text.Encoding.UTF8.GetString(mycontent);
				nret.Content=mycontent;
				//----------
				if(responseStr.StartsWith("_error"))
				{
					// SRV return error
					string errstr="_errorcode=";
					int iPos=responseStr.IndexOf(errstr);
					string strtmp=responseStr.Remove(0,iPos+errstr.Length);
					iPos=strtmp.IndexOf("&_");
					strtmp=strtmp.Substring(0,iPos);
					string errorcode=ActivationLib.Objects.Crypt.FromUrlB64(strtmp);
					double d=-1;
					// double.TryParse sets d to 0 when parsing fails, so unreadable codes map to
					// error id 0, not −1.
					double.TryParse(errorcode,System.Globalization.NumberStyles.Any,null,out d);
					int id=(int)d;
					nret.srvError=(lanvaria.Objects.EActivationServerError)id;
					nret.srvErrorStr=ActivationLib.Objects.COkTcpConnectionErrorText.GetText((lanvaria.Objects.EActivationServerError)id);
				}
				else if(responseStr.StartsWith("ERROR"))
				{
					// SRV failed with error
					string strtruncatednamed=responseStr;
					// Replies longer than 100 characters are shortened for the message: a
					// 250-character reply becomes its first 50 characters plus "... [250]". The
					// GateError text serves as the format string for it.
					if(responseStr.Length>100)
					{
						strtruncatednamed=responseStr.Substring(0,50)+string.Format("... [{0}]",responseStr.Length);
					}
					nret.srvError=lanvaria.Objects.EActivationServerError.GateError;
					string text=ActivationLib.Objects.COkTcpConnectionErrorText.GetText(lanvaria.Objects.EActivationServerError.GateError);
					nret.srvErrorStr=string.Format(text,strtruncatednamed);
				}
				else
				{
					// Any other reply counts as a license only after it opens with the given
					// binding. Otherwise TotalSuccess is cleared and ResultError reported.
					nret.srvError=lanvaria.Objects.EActivationServerError.Success;
					nret.TotalSuccess=true;
					//----------
					// Read checking data
					string result="";
					lanvaria.Objects.CFileData fd=new lanvaria.Objects.CFileData();
					fd.Bytes=mycontent;
					fd.Name="lic.code";
					fd.Size=mycontent.Length;
					fd.LastWrite=DateTime.Now;
					nret.IsUnpacked=internal_OpenLicFile(fd,codes,ref result);
					nret.License=result;
					if(!nret.IsUnpacked)
					{
						// wrong lic in SRVC
						nret.TotalSuccess=false;
						nret.srvError=lanvaria.Objects.EActivationServerError.ResultError;
						nret.srvErrorStr=ActivationLib.Objects.COkTcpConnectionErrorText.GetText(lanvaria.Objects.EActivationServerError.ResultError);
					}
				}
			}
			return nret;
		}
		//------------------------------------------------------------------
		private EHttpConnectionResult internal_CheckHttpGoogle(lanvaria.Tcp.TcpConnection tcp,lanvaria.Tcp.CHttpConnectionInfo baseconn)
		{
			// Probe only: a cloned connection keeps the caller's proxy settings unchanged. An
			// HTTP/1.0 GET on port 80 counts as success when the socket closes normally or the
			// status is 200 or 301, and the body is discarded.
			lanvaria.Tcp.CHttpConnectionInfo conn=baseconn.GetClone();
			conn.HostDomain="www.google.ru";
			if(lanvaria.Objects.Utils.IsNullBool("UseFullDomainPage",false))
			{
				conn.HostPage="http://www.google.ru";
			}
			else
			{
				conn.HostPage="/";
			}
			conn.HostPort=80;
			conn.HostUseBaseAuth=false;
			System.Collections.Specialized.StringCollection headers=new System.Collections.Specialized.StringCollection();
			headers.Add(string.Format("GET {0} HTTP/1.0",conn.HostPage));
			headers.Add(string.Format("Host: {0}",conn.HostDomain));
			headers.Add(string.Format("User-Agent: {0}","Lanvaria"));
			lanvaria.Tcp.CHttpContent nullcontent=null;
			lanvaria.Tcp.CHttpContent emptycontent=null;
			EHttpConnectionResult ret=internal_HttpExchange(tcp,conn,ref headers,nullcontent,ref emptycontent);
			if(emptycontent!=null)
				emptycontent.RemoveTemp();
			switch(ret)
			{
				case (EHttpConnectionResult.Success):
				case (EHttpConnectionResult.SockWasClosed):
					ret=EHttpConnectionResult.Success;
					break;
				default:
					return ret;
			}
			if(!tcp.CheckResultHttp(headers,lanvaria.Tcp.TcpConnection.http_200OK)&&
				!tcp.CheckResultHttp(headers,lanvaria.Tcp.TcpConnection.http_301Moved))
			{
				return EHttpConnectionResult.HostResponseError;
			}
			return ret;
		}
		//------------------------------------------------------------------
		private EHttpConnectionResult internal_CheckHttpYandex(lanvaria.Tcp.TcpConnection tcp,lanvaria.Tcp.CHttpConnectionInfo baseconn)
		{
			// Same probe as internal_CheckHttpGoogle against the Yandex host; used only when the
			// first probe fails.
			lanvaria.Tcp.CHttpConnectionInfo conn=baseconn.GetClone();
			conn.HostDomain="www.ya.ru";
			if(lanvaria.Objects.Utils.IsNullBool("UseFullDomainPage",false))
			{
				conn.HostPage="http://www.yandex.ru";
			}
			else
			{
				conn.HostPage="/";
			}
			conn.HostPort=80;
			conn.HostUseBaseAuth=false;
			System.Collections.Specialized.StringCollection headers=new System.Collections.Specialized.StringCollection();
			headers.Add(string.Format("GET {0} HTTP/1.0",conn.HostPage));
			headers.Add(string.Format("Host: {0}",conn.HostDomain));
			headers.Add(string.Format("User-Agent: {0}","Lanvaria"));
			lanvaria.Tcp.CHttpContent nullcontent=null;
			lanvaria.Tcp.CHttpContent emptycontent=null;
			EHttpConnectionResult ret=internal_HttpExchange(tcp,conn,ref headers,nullcontent,ref emptycontent);
			if(emptycontent!=null)
				emptycontent.RemoveTemp();
			switch(ret)
			{
				case (EHttpConnectionResult.Success):
				case (EHttpConnectionResult.SockWasClosed):
					ret=EHttpConnectionResult.Success;
					break;
				default:
					return ret;
			}
			if(!tcp.CheckResultHttp(headers,lanvaria.Tcp.TcpConnection.http_200OK)&&
				!tcp.CheckResultHttp(headers,lanvaria.Tcp.TcpConnection.http_301Moved))
			{
				return EHttpConnectionResult.HostResponseError;
			}
			return ret;
		}
		//------------------------------------------------------------------
		private EHttpConnectionResult internal_CheckHttpSyvovan(lanvaria.Tcp.TcpConnection tcp,lanvaria.Tcp.CHttpConnectionInfo baseconn)
		{
			// Same probe shape as the two above, aimed at the vendor's own site.
			lanvaria.Tcp.CHttpConnectionInfo conn=baseconn.GetClone();
			conn.HostDomain="www.vendor.example";
			if(lanvaria.Objects.Utils.IsNullBool("UseFullDomainPage",false))
			{
				conn.HostPage="http://www.vendor.example";
			}
			else
			{
				conn.HostPage="/";
			}
			conn.HostPort=80;
			conn.HostUseBaseAuth=false;
			System.Collections.Specialized.StringCollection headers=new System.Collections.Specialized.StringCollection();
			headers.Add(string.Format("GET {0} HTTP/1.0",conn.HostPage));
			headers.Add(string.Format("Host: {0}",conn.HostDomain));
			headers.Add(string.Format("User-Agent: {0}","Lanvaria"));
			lanvaria.Tcp.CHttpContent nullcontent=null;
			lanvaria.Tcp.CHttpContent emptycontent=null;
			EHttpConnectionResult ret=internal_HttpExchange(tcp,conn,ref headers,nullcontent,ref emptycontent);
			if(emptycontent!=null)
				emptycontent.RemoveTemp();
			switch(ret)
			{
				case (EHttpConnectionResult.Success):
				case (EHttpConnectionResult.SockWasClosed):
					ret=EHttpConnectionResult.Success;
					break;
				default:
					return ret;
			}
			if(!tcp.CheckResultHttp(headers,lanvaria.Tcp.TcpConnection.http_200OK)&&
				!tcp.CheckResultHttp(headers,lanvaria.Tcp.TcpConnection.http_301Moved))
			{
				return EHttpConnectionResult.HostResponseError;
			}
			return ret;
		}
		//------------------------------------------------------------------
		private EHttpConnectionResult internal_CheckHttpActTS(int srvidx,lanvaria.Tcp.TcpConnection tcp,lanvaria.Tcp.CHttpConnectionInfo baseconn,lanvaria.Tcp.CHttpContent contentsnd,ref lanvaria.Tcp.CHttpContent contentrcv)
		{
			// Maps the server index to a host. Indexes 0–2 use the first domain with prefixes
			// activate, activate1 and activate2; 3–6 use the second domain with activate and
			// activate1–3. Config keys take the raw index as their suffix: index 4 reads
			// ActivationServerDomain4 and otherwise defaults to activate1 on the second domain.
			string numstr=srvidx==0?"":srvidx.ToString();
			string domnumstr=srvidx==0?"":srvidx.ToString();
			string domain="vendor.example";
			if(srvidx>=3)
			{
				domain=string.Format("{0}.example","vendor-backup");
				domnumstr=(srvidx==3)?"":(srvidx-3).ToString();
			}
			// Domain
			string checkdomain=lanvaria.Classes.AppConfiguration.AppSettings[("ActivationServerDomain"+numstr)];
			if((checkdomain==null)||(checkdomain==""))
			{
				checkdomain=string.Format("activate{0}.{1}",domnumstr,domain);
			}
			// Port
			double checkport=80;
			string checkportstr=lanvaria.Classes.AppConfiguration.AppSettings[("ActivationServerPort"+numstr)];
			if((checkportstr==null)||(checkportstr==""))
			{
				checkportstr="80";
			}
			// When TryParse fails, checkport becomes 0, so an unparsable port setting gives port 0
			// rather than 80.
			double.TryParse(checkportstr,System.Globalization.NumberStyles.Any,null,out checkport);
			// Page
			string checkpage=lanvaria.Classes.AppConfiguration.AppSettings[("ActivationServerPage"+numstr)];
			if((checkpage==null)||(checkpage==""))
			{
				// UseFullDomainPage "1" puts an absolute URL in the request line instead of the
				// bare path.
				if(lanvaria.Classes.AppConfiguration.AppSettings["UseFullDomainPage"]=="1")
				{
					checkpage=string.Format("http://activate{0}.{1}/gate",domnumstr,domain);
				}
				else
				{
					checkpage="/gate";
				}
			}
			// Configure connection
			lanvaria.Tcp.CHttpConnectionInfo conn=baseconn.GetClone();
			conn.HostDomain=checkdomain;
			conn.HostPage=checkpage;
			conn.HostPort=(ushort)checkport;
			conn.HostUseBaseAuth=false;
			// Configure headers
			System.Collections.Specialized.StringCollection headers=new System.Collections.Specialized.StringCollection();
			// The request carries contentsnd as its body. headers is passed by ref and comes back
			// holding the response headers, which CheckResultHttp inspects below.
			headers.Add(string.Format("POST {0} HTTP/1.0",conn.HostPage));
			headers.Add(string.Format("Host: {0}",conn.HostDomain));
			headers.Add(string.Format("User-Agent: {0}","Lanvaria"));
			// Exchange
			EHttpConnectionResult ret=internal_HttpExchange(tcp,conn,ref headers,contentsnd,ref contentrcv);
			switch(ret)
			{
				case (EHttpConnectionResult.Success):
				case (EHttpConnectionResult.SockWasClosed):
					ret=EHttpConnectionResult.Success;
					// Logs at most the first 100 bytes of the reply, or "null" when no body was
					// received.
					string rc="null";
					if(contentrcv!=null)
					{
						rc=System.Text.Encoding.UTF8.GetString(contentrcv.GetFirstBytes(100));
					}
					lanvaria.LogServer.TcpLog.Write(string.Format("Content: {0}",rc));
					break;
				default:
					return ret;
			}
			// Only a 200 status counts here; unlike the probes, a 301 is a failure.
			if(!tcp.CheckResultHttp(headers,lanvaria.Tcp.TcpConnection.http_200OK))
			{
				return EHttpConnectionResult.HostResponseError;
			}
			return ret;
		}
		//------------------------------------------------------------------
		private EHttpConnectionResult internal_HttpExchange(lanvaria.Tcp.TcpConnection tcp,lanvaria.Tcp.CHttpConnectionInfo conn,ref System.Collections.Specialized.StringCollection headers,lanvaria.Tcp.CHttpContent contentsnd,ref lanvaria.Tcp.CHttpContent contentrcv)
		{
			lanvaria.LogServer.TcpLog.Write("---------- Preparing http query ----------");
			// Sequence: prepare the connection, write with a 10-second timeout, read with a
			// 10-second timeout, then close. The read's out parameters replace both the caller's
			// header list and contentrcv.
			EHttpConnectionResult ret=tcp.PrepareConnection(conn);
			if(ret==EHttpConnectionResult.Success)
			{
				tcp.Sock_WriteHttpDataAsync(conn.iSockActive,headers,contentsnd,10000);
				if(ret==EHttpConnectionResult.Success)
				{
					ret=tcp.Sock_ReadHttpDataAsync(conn.iSockActive,10000,out headers,out contentrcv);
					switch(ret)
					{
						case(EHttpConnectionResult.Success):
							// On success the rest of the stream is drained before the graceful
							// close.
							tcp.Sock_ReadToEnd(conn.iSockActive);
							tcp.SocketGracefulClosing1(conn.iSockActive);
							break;
						case (EHttpConnectionResult.SockWasClosed):
							// ну и что? уже считаем тречом пинок оттуда, если что
							tcp.SocketClosing(conn.iSockActive);
							// A peer that closed the socket after replying still counts as a
							// completed exchange.
							ret=EHttpConnectionResult.Success;
							break;
						default:
							tcp.SocketClosing(conn.iSockActive);
							break;
					}
					lanvaria.LogServer.TcpLog.Write("---------- Operation complete ----------");
					return ret;
				}
			}
			// Reached when PrepareConnection failed; the socket is closed and the preparation
			// result returned.
			tcp.SocketClosing(conn.iSockActive);
			lanvaria.LogServer.TcpLog.Write("---------- Operation complete ----------");
			return ret;
		}
		//------------------------------------------------------------------
		#region	license
		//------------------------------------------------------------------
		public event System.Threading.ThreadStart LicenseUpdate;
		//------------------------------------------------------------------
		private void k_Fuck(EFuckType type,string logmessage,string wndmessage)
		{
			// Records the failure category before the shared clear-and-notify step.
			m_FuckType=type;
			k_Fuck(logmessage,wndmessage);
		}
		//------------------------------------------------------------------
		private void k_Fuck(string logmessage,string wndmessage)
		{
			// kill data
			m_lfile=null;
			// m_lfile2 is left as it was, so CheckEventUpdate sees a change and raises
			// LicenseUpdate, unless both were already null.
			lanvaria.Service.ResourceCounter.StartThread(new System.Threading.ThreadStart(this.CheckEventUpdate));
		}
		//------------------------------------------------------------------
		private void CheckEventUpdate()
		{
			// Raises LicenseUpdate when exactly one of the previous and current licenses is null
			// or their XmlText differs. It runs on a thread started by the caller through
			// ResourceCounter, so handlers run off the timer and caller threads, and it reads both
			// fields without a lock.
			if((m_lfile2==null)&&(m_lfile==null))
				return;
			bool rise=false;
			if((m_lfile2==null)||(m_lfile==null))
			{
				rise=true;
			}
			else
			{
				if(!m_lfile.XmlText.Equals(m_lfile2.XmlText))
				{
					rise=true;
				}
			}
			if(rise)
			{
				if(LicenseUpdate!=null)
				{
					LicenseUpdate();
				}
			}
		}
		//------------------------------------------------------------------
		private void k_Check()
		{
			// Stopping first and restarting the 5*60*1000 (300,000) timer counts the next periodic
			// check from now. A check also runs at once on another thread.
			lanvaria.Service.GlobalTimer.StopTimer(m_TimerCheckObj);
			lanvaria.Service.GlobalTimer.StartTimer(m_TimerCheckObj,5*60*1000,new Lanvaria.Common.Utils.MethodInvokerSimple(this.k_ActiveCheck),false);
			lanvaria.Service.ResourceCounter.StartThread(new System.Threading.ThreadStart(this.k_ActiveCheck));
		}
		//------------------------------------------------------------------
		private void k_ActiveCheck()
		{
			// Each failure path below decrements m_countwokey and returns, leaving the current
			// license in place until the counter reaches zero. From 3, two failures leave 2 and
			// then 1, and the third reaches 0 and calls k_Fuck. Further failures go below zero and
			// call k_Fuck again each time.
			lock(m_LockCheck)
			{
				m_LastKATick=(uint)Environment.TickCount;

				// Clamps the counter so it never starts a run above 3.
				if(m_countwokey>3)
				{
					m_countwokey=3;
				}
				lanvaria.Objects.LXmlFile lfile=new lanvaria.Objects.LXmlFile();
				string licfilepath=System_GetLicFilePath();
				EFuckType fucktype=EFuckType.None;
				// license
				if(!System.IO.File.Exists(licfilepath))
				{
					m_countwokey--;
					if(m_countwokey<=0)
					{
						k_Fuck(EFuckType.LicNotFound,"LICENCE FAILED. stop normal working","Лицензионный сертификат не обнаружен");
					}
					return;
				}
				// The link mode and dongle come from the DB; a missing or non-int value ends in
				// the LicAccessError path.
				System.Collections.Hashtable recoverdata=DB.Settings_LoadHWA();
				object ohwmode=recoverdata["HWALinkMode"];
				object ohwdongle=recoverdata["HWADongle"];
				int ihwmode=0;
				int ihwdongle=0;
				try
				{
					ihwmode=(int)ohwmode;
					ihwdongle=(int)ohwdongle;
				}
				catch
				{
					m_countwokey--;
					if(m_countwokey<=0)
					{
						k_Fuck(EFuckType.LicAccessError,"LICENCE FAILED. stop normal working","В БД отсутствует информация о лицензии");
					}
					return;
				}
				string hwcode=System_GetHWCode(ihwmode,ihwdongle);
				string hwcode_hash=lanvaria.Objects.Crypt.GetMD5_ASCII(hwcode);
				// The key is derived from the DB link mode, so a mismatch between the stored mode
				// and the file's binding shows up as a load error here.
				lanvaria.Objects.ELRes retcheckfile=lfile.LoadFromFile(licfilepath,hwcode_hash,hwcode);
				if(retcheckfile!=lanvaria.Objects.ELRes.Success)
				{
					// Maps the loader's result to a failure category; any result not listed leaves
					// the category at None.
					switch(retcheckfile)
					{
						case lanvaria.Objects.ELRes.FileNotExists:
							fucktype=EFuckType.LicNotFound;
							break;
						case lanvaria.Objects.ELRes.ExceptionLoad:
							fucktype=EFuckType.LicAccessError;
							break;
						case lanvaria.Objects.ELRes.ErrorFile:
							fucktype=EFuckType.LicFileError;
							break;
						case lanvaria.Objects.ELRes.ErrorCode:
							fucktype=EFuckType.LicHWCodeError;
							break;
						case lanvaria.Objects.ELRes.ExceptionCrypt:
							fucktype=EFuckType.LicFormatError;
							break;
						case lanvaria.Objects.ELRes.WrongXmlFormat:
							fucktype=EFuckType.LicFormatError;
							break;
						case lanvaria.Objects.ELRes.WrongHeader:
							fucktype=EFuckType.LicFileError;
							break;
						case lanvaria.Objects.ELRes.WrongSign1:
							fucktype=EFuckType.LicFileError;
							break;
						case lanvaria.Objects.ELRes.WrongSign2:
							fucktype=EFuckType.LicFileError;
							break;
						default:
							break;
					}
					m_countwokey--;
					if(m_countwokey<=0)
					{
						k_Fuck(fucktype,"LICENCE FAILED. stop normal working",string.Format("Неверный лицензионный сертификат ({0})",retcheckfile));
						// extened log
						object ohwserial=recoverdata["HWARegistration"];
						if(ohwserial==null)
							ohwserial="-";
						object ohwcode=recoverdata["HWAProductCode"];
						if(ohwcode==null)
							ohwcode="-";
						string diag=string.Format("reg: {0}, prod: {1}, link: {2}, dongle: {3}",ohwserial,ohwcode,ihwmode,ihwdongle);
						lanvaria.LogServer.Log.Write(diag);
						int hwkeycode=0;
						string mb=lanvaria.Objects.WMI.GetHWCodeFull(ref hwkeycode);
					}
					return;
				}
				// A stored dongle mode paired with a license of HWType 10 is treated as hardware
				// mode 2.
				if(ihwmode==1 && lfile.Registration.HWType==10)
				{
					ihwmode=2;
				}
				// XOR flags a mismatch between the stored mode and the license: for example, mode
				// 2 with HWType 11 gives false^true, which is an error. Mode 1 with HWType 11
				// gives true^true, which passes.
				bool hwtypeerror=(ihwmode==1)^(lfile.Registration.HWType==11);
				
				if(hwtypeerror)
				{
					m_countwokey--;
					if(m_countwokey<=0)
					{
						k_Fuck(EFuckType.LicHWCodeError,"LICENCE FAILED. stop normal working","Не совпадает тип привязки ПО");
					}
					return;
				}
				if(ihwmode==1)
				{
					int myid=0;
					if(myid==0)
					{
						m_countwokey--;
						if(m_countwokey<=0)
						{
							k_Fuck(EFuckType.KeyNotFound,"LICENCE FAILED. stop normal working","Не обнаружен электронный ключ защиты");
						}
						return;
					}
					if(lfile.Registration.DongleId9!=""&&lfile.Registration.DongleId9!="0"&&myid.ToString()!=lfile.Registration.DongleId9)
					{
						m_countwokey--;
						if(m_countwokey<=0)
						{
							k_Fuck(EFuckType.KeyNotFound,"LICENCE FAILED. stop normal working",string.Format("Левый ключ защиты ({0})",myid));
						}
						return;
					}
				}
				// Blocked and deleted flags in the license each count as one failure, like the
				// checks above.
				if(lfile.Registration.IsBlocked)
				{
					m_countwokey--;
					if(m_countwokey<=0)
					{
						k_Fuck(EFuckType.LicRegBlocked,"LICENCE FAILED. stop normal working","Регистрация заблокирована");
					}
					return;
				}
				if(lfile.Registration.IsDeleted)
				{
					m_countwokey--;
					if(m_countwokey<=0)
					{
						k_Fuck(EFuckType.LicRegDeleted,"LICENCE FAILED. stop normal working","Регистрация удалена. Работа невозможна");
					}
					return;
				}
				// datemode
				DateTime dt=DateTime.Now;
				// A current date before StartPeriod, such as a clock set back, counts as a
				// failure.
				if(lfile.Registration.StartPeriod>dt)
				{
					m_countwokey--;
					if(m_countwokey<=0)
					{
						string txterr=string.Format("Период подтвержденной работы лицензии нарушен. Дата: {0}, r {1}",dt.ToString("dd.MM.yyyy"),lfile.Registration.StartPeriod.ToString("dd.MM.yyyy"));
						k_Fuck(EFuckType.LicStartPeriod,"LICENCE FAILED. stop normal working",txterr);
					}
					return;
				}
				// A month of grace follows StopPeriod. With StopPeriod on 10 March, a check on 5
				// April still passes and one on 11 April fails. The first clause is always implied
				// by the second.
				if(lfile.Registration.StopPeriod<dt&&lfile.Registration.StopPeriod.AddMonths(1)<dt)
				{
					m_countwokey--;
					if(m_countwokey<=0)
					{
						string txterr=string.Format("Отсутствует подтверждение регистрации. Дата: {0}, r: {1}",dt.ToString("dd.MM.yyyy"),lfile.Registration.StopPeriod.ToString("dd.MM.yyyy"));
						k_Fuck(EFuckType.LicStopPeriod,"LICENCE FAILED. stop normal working",txterr);
					}
					return;
				}
				// everything ok, save/reload new license
				m_lfile2=m_lfile;
				m_lfile=lfile;
				
				lanvaria.Service.ResourceCounter.StartThread(new System.Threading.ThreadStart(this.CheckEventUpdate));
				m_countwokey=3;
			}
		}
		//------------------------------------------------------------------
		#endregion license
		//------------------------------------------------------------------
		public void SetProduct(int productcode)
		{
			// Must be called before any activation. A code of 0 disables code generation, and
			// TryActivate(byte[]) compares license product codes against this value.
			this.m_ProductCode=productcode;
			this.m_ProductType=ActivationLib.Objects.ActivationCode.ERegMode.FullPrior;
		}
		//------------------------------------------------------------------
		public void SetCompany(string name,string city,string phone,string email)
		{
			// These values are sent only with the online TryActivate request.
			this.m_CompanyName=name;
			this.m_CompanyCity=city;
			this.m_CompanyPhone=phone;
			this.m_CompanyEmail=email;
		}
		//------------------------------------------------------------------
		public void TryLoad()
		{
			// The first check runs synchronously on the caller's thread, so m_lfile is set on
			// return if the file is valid. The timer then repeats it every 300,000.
			k_ActiveCheck();
			lanvaria.Service.GlobalTimer.StartTimer(m_TimerCheckObj,5*60*1000,new Lanvaria.Common.Utils.MethodInvokerSimple(this.k_ActiveCheck),false);
		}
		//------------------------------------------------------------------
		public void StartPeriodicalConfirm()
		{
			// The timer ticks every 300,000, but each tick does real work only when the
			// m_tickNextConfirmAttempt throttle allows.
			lanvaria.Service.GlobalTimer.StartTimer(m_TimerConfirmObj,5*60*1000,new System.Threading.ThreadStart(this.internal_TryAutoConfirmSystem),false);
		}
		//------------------------------------------------------------------
		public ELicenseResult TryConfirm()
		{
			// The empty table skips the caller-proxy step; the call is forced through
			// System_TryAutoConfirmForce.
			System.Collections.Hashtable conn=new System.Collections.Hashtable();
			return System_TryAutoConfirmForce(conn);
		}
		//------------------------------------------------------------------
		public ELicenseResult TryConfirm(byte[] bytes)
		{
			// Needs a loaded license. The link mode is taken from the license's CurrentHWBase with
			// dongle 0, and internal_OpenLicFile accepts only 1 or 2, so any other value ends in
			// ErrorDecrypt.
			if(m_lfile==null)
			{
				return ELicenseResult.ErrorOperation;
			}
			m_ActivateTime_HWMode=m_lfile.CurrentHWBase;
			m_ActivateTime_DongleId=0;
			return TryActivate(bytes);
		}
		//------------------------------------------------------------------
		public ELicenseResult TryActivate(int regserial,string password)
		{
			// Generates a mode-2 code, which also sets the m_ActivateTime_* fields used below.
			// Hyphens, spaces and em dashes are stripped from both code and password, and the
			// password is uppercased and MD5-hashed before sending: "ab-cd 12" becomes "ABCD12"
			// and then its hash.
			string activation=System_GetActivation(1);
			activation=activation.Replace("-","").Replace(" ","").Replace("—","");
			string pwd=password.ToUpper().Replace(" ","").Replace("-","").Replace("—","");
			pwd=lanvaria.Objects.Crypt.GetMD5_ASCII(pwd);
			System.Collections.Hashtable query=new System.Collections.Hashtable();
			query["_operationmode"]="1";
			query["_reg"]=regserial.ToString();
			query["_pwd"]=pwd;
			query["_acode"]=activation;
			query["_companyname"]=m_CompanyName;
			query["_companycity"]=m_CompanyCity;
			query["_companyphone"]=m_CompanyPhone;
			query["_companyemail"]=m_CompanyEmail;
			System.Collections.Hashtable conn=new System.Collections.Hashtable();
			// Goes through the activation-time binding set by the System_GetActivation call above.
			lanvaria.Objects.CAServerConnectInfo retconn=System_TryConnectAServer(query,conn);
			if(retconn.TotalSuccess)
			{
				int hwmode=this.m_ActivateTime_HWMode;
				int dongle=this.m_ActivateTime_DongleId;
				string hwcode=System_GetHWCode(hwmode,dongle);
				string hwcode_hash=lanvaria.Objects.Crypt.GetMD5_ASCII(hwcode);
				lanvaria.Objects.LXmlFile lic=new lanvaria.Objects.LXmlFile();
				lanvaria.Objects.ELRes retcode=lic.LoadFromArray(retconn.Content,hwcode_hash,hwcode);
				if(retcode!=lanvaria.Objects.ELRes.Success)
				{
					return ELicenseResult.ErrorDecrypt;
				}
				// обработка lic с проверкой охранных элементов
				// 1. срок лицензии
				if(lic.Registration.StopPeriod.CompareTo(DateTime.Now)<0)
				{
					return ELicenseResult.ErrorDatePeriod;
				}
				// save
				lanvaria.Objects.CFileData fd=new lanvaria.Objects.CFileData();
				fd.Bytes=retconn.Content;
				fd.Size=retconn.Content.Length;
				fd.LastWrite=DateTime.Now;
				fd.Name="product.key";
				// Verifies again, writes the file, stores settings and starts k_Check before
				// returning here.
				ELicenseResult retsave=System_TrySaveLicense(fd,Guid.Empty,"");
				if(retsave!=ELicenseResult.Success)
				{
					return retsave;
				}
				int productcode=lic.Registration.GeneralProductCode;
				int producttype=lic.Registration.GeneralProductType;
				// Reloads the settings just saved and writes the product and company values again
				// from this license.
				System.Collections.Hashtable settings=DB.Settings_LoadHWA();
				settings["HWAProductCode"]=productcode;
				settings["HWAProductType"]=producttype;
				settings["HWACompanyName"]=lic.Registration.CompanyName;
				settings["HWACompanyCity"]=lic.Registration.CompanyCity;
				settings["HWACompanyPhone"]=lic.Registration.CompanyPhone;
				settings["HWACompanyEmail"]=lic.Registration.CompanyEmail;
				DB.Settings_SaveSeveralDirect(settings);
				DB.Settings_SaveHWA(settings);
				
				// ok
				k_ActiveCheck();
				return ELicenseResult.Success;
			}
			else
			{
				// Same classification as internal_TryAutoConfirm, but with no rescheduling.
				if(retconn.resGoogle!=EHttpConnectionResult.Success)
					return ELicenseResult.ErrorConnectionInternet;
				if(retconn.resLanvaria!=EHttpConnectionResult.Success)
					return ELicenseResult.ErrorConnectionActivationServer;
				return ELicenseResult.ErrorServerResponse;
			}
		}
		//------------------------------------------------------------------
		public ELicenseResult TryActivate(byte[] bytes)
		{
			// Offline activation from supplied bytes. The binding comes from m_ActivateTime_*, so
			// an earlier System_GetActivation or TryConfirm(byte[]) must have set it; the default
			// mode 0 gives ErrorDecrypt.
			lanvaria.Objects.CFileData fd=new lanvaria.Objects.CFileData();
			fd.Bytes=bytes;
			fd.Size=bytes.Length;
			fd.LastWrite=DateTime.Now;
			fd.Name="product.key";
			System.Collections.Hashtable code=new System.Collections.Hashtable();
			code["hwmode"]=m_ActivateTime_HWMode;
			code["dongle"]=m_ActivateTime_DongleId;
			string result="";
			if(!internal_OpenLicFile(fd,code,ref result))
				return ELicenseResult.ErrorDecrypt;
			int hwmode=m_ActivateTime_HWMode;
			int dongle=m_ActivateTime_DongleId;
			string hwcode=System_GetHWCode(hwmode,dongle);
			string hwcode_hash=lanvaria.Objects.Crypt.GetMD5_ASCII(hwcode);
			lanvaria.Objects.LXmlFile lic=new lanvaria.Objects.LXmlFile();
			// internal_OpenLicFile only verified the bytes; they are parsed again here to read the
			// registration fields.
			lanvaria.Objects.ELRes retcode=lic.LoadFromArray(bytes,hwcode_hash,hwcode);
			if(retcode!=lanvaria.Objects.ELRes.Success)
			{
				return ELicenseResult.ErrorDecrypt;
			}
			// обработка lic с проверкой охранных элементов
			// 1. совп. продукт
			if(lic.Registration.GeneralProductCode!=this.m_ProductCode)
				return ELicenseResult.ErrorProductCode;
			// 2. срок лицензии
			if(lic.Registration.StopPeriod.CompareTo(DateTime.Now)<0)
			{
				return ELicenseResult.ErrorDatePeriod;
			}
			// save
			ELicenseResult retsave=System_TrySaveLicense(fd,Guid.Empty,"");
			if(retsave!=ELicenseResult.Success)
			{
				return retsave;
			}
			int productcode=lic.Registration.GeneralProductCode;
			int producttype=lic.Registration.GeneralProductType;
			System.Collections.Hashtable settings=DB.Settings_LoadHWA();
			settings["HWAProductCode"]=productcode;
			settings["HWAProductType"]=producttype;
			settings["HWACompanyName"]=lic.Registration.CompanyName;
			settings["HWACompanyCity"]=lic.Registration.CompanyCity;
			settings["HWACompanyPhone"]=lic.Registration.CompanyPhone;
			settings["HWACompanyEmail"]=lic.Registration.CompanyEmail;
			DB.Settings_SaveSeveralDirect(settings);
			DB.Settings_SaveHWA(settings);
			// Checked synchronously so the new license is active when Success returns.
			k_ActiveCheck();
			return ELicenseResult.Success;
		}
		//------------------------------------------------------------------
		public int k_GetRegistration()
		{
			// Returns 0 when no license is loaded.
			if(m_lfile!=null)
			{
				return m_lfile.Registration.Serial;
			}
			return 0;
		}
		//------------------------------------------------------------------
		public string k_GetLicenseText()
		{
			// Returns null when no license is loaded.
			if(m_lfile!=null)
			{
				return m_lfile.XmlText;
			}
			return null;
		}
		//------------------------------------------------------------------
		public string System_GetActivation(int operationmode)
		{
			// Fixes hardware mode 2 and dongle 0, so the public code is always machine-bound.
			return System_GetActivation(operationmode,2,0);
		}
		//------------------------------------------------------------------
		public string System_GetHWCode()
		{
			// Returns the 24-character machine code, or an empty string on failure.
			return System_GetHWCode(2,0);
		}
		//------------------------------------------------------------------
		public string System_GetCurrentHWCode()
		{
			// Returns the hardware code stored in the license when the license and
			// UseCurrentHWForConfirms (default true) allow it, otherwise an empty string.
			if(lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["UseCurrentHWForConfirms"],true))
			{
				lanvaria.Objects.LXmlFile lf=k_GetLicenseFull();
				if((lf!=null)&&lf.UseCurrentHWForConfirms)
				{
					return lf.CurrentHW;
				}
			}
			return "";
		}
		//------------------------------------------------------------------
		public bool License_IsActivated()
		{
			// True only after a successful k_ActiveCheck and until k_Fuck clears the license.
			return m_lfile!=null;
		}
		//------------------------------------------------------------------
		public int License_GetCurrentValueInt32(string key,int defaultvalue)
		{
			if(m_lfile==null)
			{
				return defaultvalue;
			}
			else
			{
				// Missing or unparsable parameters fall back to defaultvalue through IsNullInt.
				return lanvaria.Objects.Utils.IsNullInt(m_lfile.CurrentParams.HashedParams[key],defaultvalue);
			}
		}
		//------------------------------------------------------------------
		internal enum ELicenseResult : int
		{
			/// <summary>
			/// Results returned by the activate and confirm methods. Skipped and Disabled come only
			/// from internal_TryAutoConfirm's throttle and settings checks.
			/// </summary>
			Success=0,
			ErrorOperation=1,
			ErrorConnectionInternet=2,
			ErrorConnectionActivationServer=3,
			ErrorServerResponse=4,
			ErrorDecrypt=5,
			ErrorDatePeriod=6,
			ErrorFileIO=7,
			ErrorProductCode=8,
			ErrorUnknown=9,
			Skipped=10,
			Disabled=11
		}
		//------------------------------------------------------------------
	}
}
