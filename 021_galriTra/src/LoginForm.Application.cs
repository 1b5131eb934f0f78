/*
 * Runs the client's whole start-up, login, main-loop and shutdown sequence. It first checks write
 * access to its folders and to the current-user registry, then initialises product, resources,
 * colours and notifications. It logs in either from values stored in the registry or through the
 * LoginForm dialog. After a successful login it runs the license-agreement and license-file
 * checks, registers server callback handlers, picks the main form by the user's rights and runs
 * the message loop under a named mutex. Afterwards it logs off, stops callback, notification and
 * helper threads, saves settings and leaves the outcome in m_ReturnCode through SetReturnCode.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Principal;
using System.Text;
using System.Threading;
using galriTra.Controls;
using lanvaria.Objects;
using ELineType = lanvaria.Objects.Enums.ELineType;
using lanvaria.Objects.Static;
using lanvaria.LogServer;
using lanvaria.Classes;
using lanvaria.Service;

namespace galriTra
{
	/// <summary>
	/// Логиниться
	/// </summary>
	public partial class LoginForm : lanvariaForm, ILogObtainer
	{
		[STAThread]
		private static void ApplicationFunc()
		{
			Log.Write("MainFunc started");
			ClientStatic.Init();
			ApiEvent.FreeAbandons();
			// m_Exit starts false and is set true only after Application.Run returns from the main
			// form.
			m_Exit = false;
			try
			{
				// Проверить, есть ли доступ на запись
				Log.Write("Checking rights on writing data into folder...");
				bool canWrite=true;
				try
				{
					// The temp directory is wiped and recreated on each start. Any exception here
					// or in a CheckFileWrite probe lands in the catch below and only clears
					// canWrite, so start-up is not aborted at this point.
					string tempDir=LanvariaApp.TempDirectory;
					if(System.IO.Directory.Exists(tempDir)) {System.IO.Directory.Delete(tempDir,true);}
					System.IO.Directory.CreateDirectory(tempDir);
					System.IO.Directory.CreateDirectory(System.IO.Path.Combine(tempDir,"temp2"));
					string logDir=System.IO.Path.GetDirectoryName(Log.CurrentLogFile);
					// The probes cover the log folder, the temp folder, the work directory and its
					// Log subfolder. The first probe that throws skips the remaining ones.
					CheckFileWrite(System.IO.Path.Combine(logDir,"checkwrite.tmp"));
					CheckFileWrite(System.IO.Path.Combine(tempDir,"1.tmp"));
					CheckFileWrite(System.IO.Path.Combine(LanvariaApp.WorkDirectory,"2.tmp"));
					CheckFileWrite(System.IO.Path.Combine(System.IO.Path.Combine(LanvariaApp.WorkDirectory,"Log"),"3.tmp"));
				}
				catch(Exception ex)
				{
					string m="Ошибка при попытке доступа к каталогу для записи";
					m=Lang.Get("log.errorwritedirectory",m);
					ClientStatic.Log(m,ex);
					canWrite=false;
				}
				// The user may continue with limited rights. Declining returns right away with
				// code 0, before LastSettings is initialised and before any thread is started, so
				// this early exit has nothing to stop or save.
				if(!canWrite)
				{
					string m="Отсутствует доступ к собственному каталогу для записи\n«{0}»";
					m+="\n\nРабота с текущими правами может быть некорректной.";
					m+="\nОбратитесь к администратору для выставления прав доступа.";
					m+="\n\nПродолжить запуск?";
					m=Lang.Get("cli.errors.writedir",m);
					// The localized text receives the work directory as {0}. A translation without
					// the placeholder simply omits the path.
					m=string.Format(m,LanvariaApp.WorkDirectory);
					DialogResult d=lanvariaMB.Show(m,StyleType.mbsYesNo,IconStyleType.mbisAlert);
					if(d==DialogResult.Yes)
					{
						m="Продолжается загрузка с ограниченными правами";
						m=Lang.Get("log.resumeloadrightsdir",m);
						Log.Write(m+", returncode = "+m_ReturnCode.ToString());
					}
					else
					{
						SetReturnCode(0);
						m="Загрузка остановлена из-за недостаточных прав доступа к каталогу";
						m=Lang.Get("log.stoploadrightsdir",m);
						Log.Write(m+", returncode = "+m_ReturnCode.ToString());
						return;
					}
				}
				// Проверить, есть ли доступ на запись, а также скорость
				uint t1=(uint)Environment.TickCount;
				bool out_err=false;
				for(int i=0; i<10; i++)
				{
					// Each pass writes a fresh value and reads it back with default 0. The
					// comparison therefore fails both when the write is lost and when the value
					// cannot be read. The ten round trips also serve as the timing sample.
					int r=CVarInt.Next(Int32.MaxValue-10)+1;
					ClientStatic.Registry_Set("test",r);
					int t=ClientStatic.Registry_GetInt("test",0);
					// The first mismatch shows the alert once and leaves the loop. Start-up
					// continues after the alert.
					if(r!=t)
					{
						string m="Отсутствует доступ к реестру (ветка CURRENTUSER).\r\n"
							+"\r\n"
							+"Работа с текущими правами может быть некорректной.\r\n"
							+"Обратитесь к администратору для выставления прав доступа."
							;
						m=Lang.Get("cli.errors.registrywrite",m);
						lanvariaMB.ShowAlert(m);
						out_err=true;
						break;
					}
				}
				if(!out_err)
				{
					uint t2=(uint)Environment.TickCount;
					// Unsigned subtraction keeps the period correct across a TickCount wrap. For
					// example, t1=4294967000 and t2=500 give a period of 796 ms.
					uint period=t2-t1;
					// The 7000 ms limit covers all ten write/read pairs together. It is only
					// checked when every pair matched.
					if(period>7*1000)
					{
						string m="Доступ к реестру (ветка CURRENTUSER) занимает длительное время.\r\n"
							+"\r\n"
							+"Работа может быть некорректной."
							;
						m=Lang.Get("cli.errors.registryspan",m);
						lanvariaMB.ShowAlert(m);
					}
				}
				// A missing ShowLoadingBar setting defaults to true, so the loading bar is
				// disabled only when the setting is explicitly false.
				LoadingForm.Disabled=!Utils.IsNullBool(AppConfiguration.AppSettings["ShowLoadingBar"],true);
				Application.ThreadException+=new ThreadExceptionEventHandler(Application_ThreadException);
				Log.Write("What's product?");
				// A startup registration is built only when no license object exists yet.
				// ProductCode defaults to 101 and ProductName to empty, and
				// GetProductClientDefault may replace all three values by ref before
				// InitStartupProductRegistration receives them.
				if(ClientStatic.CurrentLic==null)
				{
					int pcode=Utils.IsNullInt(AppConfiguration.AppSettings["ProductCode"],101);
					string pname=Utils.IsNullString(AppConfiguration.AppSettings["ProductName"],"");
					int calldefault=0;
					ProductUtil.GetProductClientDefault(ref pcode,ref calldefault,ref pname);
					ClientStatic.CurrentLic=new LXmlFile();
					ClientStatic.CurrentLic.InitStartupProductRegistration(pcode,calldefault,pname);
				}
				Log.Write("Initing "+ClientStatic.CurrentLic.Registration.GeneralProductName);
				CGraphic.InitProduct();
				CGraphic.InitFont();
			}
			catch(Exception ex)
			{
				// Failures in the write, registry or product steps are only logged, and start-up
				// proceeds.
				Log.Write("Exception on init product. "+ex.ToString());
			}
			Log.Write("Proceeding...");

			bool CtiSkipLoad=false;
			// This is only the starting value. After login, CTI loading is forced off unless a SIP
			// phone line, a SIP server and a SIP user are all present.
			CtiSkipLoad=Utils.IsNullBool(AppConfiguration.AppSettings["HAL_skip_loading"],false);
			ClientStatic.HALClientSvcLoaded=false;

			bool UseKeyHook=false;
			UseKeyHook=Utils.IsNullBool(AppConfiguration.AppSettings["UseKeyHook"],true);

			// The registry key includes the startup directory, so installs in different folders
			// keep separate terminal addresses. The same address later names the main-form mutex.
			string ta=(string)ClientStatic.Registry_GetRoot(String.Format("TerminalAddress_{0}",LanvariaApp.StartupDirectory),"__Main");
			ClientStatic.TerminalAddress=ta;

			LF=null;

			try
			{
				// Remoting is configured from the executable's .config file. Any failure to do so
				// is ignored.
				System.Runtime.Remoting.RemotingConfiguration.Configure(Application.ExecutablePath+".config",false);
			}
			catch
			{
			}

			LastSettings.InitAtStartUp();
			try
			{
				ClientStatic.Log("Создается экземпляр приложения в домене '"+AppDomain.CurrentDomain.FriendlyName+"'");
				ClientStatic.Log("Загрузка ресурсов");
				// Base resource and colour files load first, and the custom files are applied over
				// them, so custom entries take precedence.
				XmlResource.InitFromXml(System.IO.Path.Combine(LanvariaApp.StartupDirectory,"lanvaria.res.xml"));
				XmlResource.UpdateFromXml(System.IO.Path.Combine(LanvariaApp.StartupDirectory,"lanvaria.rescustom.xml"));
				ClientColors.LoadOnStart(System.IO.Path.Combine(LanvariaApp.StartupDirectory,"lanvaria.col.xml"));
				ClientColors.UpdateOnStart(System.IO.Path.Combine(LanvariaApp.StartupDirectory,"lanvaria.colcustom.xml"));
				Lang.Get("#","#");
				// A new GUID is generated on every run for HALAccount.
				ClientStatic.HALAccount=Guid.NewGuid().ToString();
				ClientStatic.Log("HAL account: "+ClientStatic.HALAccount.ToString());
				ClientStatic.Notify.Start();
				// The form is created, the return code is reset to 0 and stored logins are loaded
				// before the provider thread starts. This lets both the automatic and the manual
				// path rely on that thread.
				LF=new LoginForm();
				LF.DialogResult=DialogResult.None;
				SetReturnCode(0);
				LF.LoadLogins();
				StartProviderThread();
				/// Автологин
				lanvaria.Service.ELoginMode LoginMode=(lanvaria.Service.ELoginMode)ClientStatic.Registry_GetInt("authmode",0);
				string AutoLogin=ClientStatic.Registry_GetString("login","");
				string AutoPass=ClientStatic.Registry_GetString("pass","");
				string AutoPass2=ClientStatic.Registry_GetString("Pass","");
				string AutoPass3=ClientStatic.Registry_GetString("PassPlain","");
				string AutoDomain=ClientStatic.Registry_GetString("domain","");
				try
				{
					// Each stored password is Base64 text decoded as code page 1250 and then
					// passed through Crypt.RSADecrypt3. A failure at either step, or a null
					// result, leaves that value empty, and the auto-login test below treats an
					// empty value as absent.
					AutoPass=Encoding.GetEncoding(1250).GetString(Convert.FromBase64String(AutoPass));
					AutoPass=Crypt.RSADecrypt3(AutoPass);
				}
				catch
				{
					AutoPass="";
				}
				if(AutoPass==null) {AutoPass="";}
				try
				{
					AutoPass2=Encoding.GetEncoding(1250).GetString(Convert.FromBase64String(AutoPass2));
					AutoPass2=Crypt.RSADecrypt3(AutoPass2);
				}
				catch
				{
					AutoPass2="";
				}
				if(AutoPass2==null) {AutoPass2="";}
				try
				{
					AutoPass3=Encoding.GetEncoding(1250).GetString(Convert.FromBase64String(AutoPass3));
					AutoPass3=Crypt.RSADecrypt3(AutoPass3);
				}
				catch
				{
					AutoPass3="";
				}
				if(AutoPass3==null) {AutoPass3="";}
				// Only the lengths of the stored login and the PassPlain value are logged.
				Log.Write(String.Format("Registry autolog: '{0}', '{1}'.",AutoLogin.Length.ToString(),AutoPass3.Length.ToString()));
				// Вывести сообщение о ЧС-приложении
				string stupnot=ClientStatic.Registry_GetString("startupnotify","");
				// The value is deleted as soon as it is read, so the warning appears on one start
				// only.
				ClientStatic.Registry_DeleteValue("startupnotify");
				if(stupnot!="")
				{
					ClientStatic.Notify.ShowWarning(stupnot,false);
				}
				int rv=0;
				// In Current mode with a SID available, the stored values are replaced by the
				// session's domain and user name, and each of the three passwords becomes "ad###"
				// followed by the SID.
				if(LoginMode==lanvaria.Service.ELoginMode.Current && ClientStatic.ADHasSID)
				{
					AutoDomain=ClientStatic.ADCurrentDomain;
					AutoLogin=ClientStatic.ADCurrentUsername;
					AutoPass=String.Format("ad###{0}",ClientStatic.ADCurrentSID);
					AutoPass2=String.Format("ad###{0}",ClientStatic.ADCurrentSID);
					AutoPass3=String.Format("ad###{0}",ClientStatic.ADCurrentSID);
				}
				// Auto-login needs a non-empty login and at least one non-empty password.
				// Otherwise the dialog is shown.
				if(AutoLogin!="" && (AutoPass!="" || AutoPass2!="" || AutoPass3!=""))
				{
					System.Random r=new Random();
					// The delay ranges from 1000 to 3999 ms; if Next returns 2500, the client
					// waits 3500 ms. Clients started together therefore do not all log in at the
					// same instant.
					int rn=1000+r.Next(3000);
					Log.Write(String.Format("Auto Logging... {0} ms",rn));
					Thread.Sleep(rn);
					Guid waitguid=Guid.Empty;
					// A wait notice is shown only while no provider exists yet, and it is hidden
					// by its GUID once LoginToServerAuto returns.
					if(ClientStatic.CP==null)
					{
						string txt="Ожидается подключение к серверу...";
						txt=Lang.Get(m_LangPref+"waitforserver",txt);
						waitguid=ClientStatic.Notify.ShowMild(txt,false);
					}
					rv=LoginToServerAuto(LoginMode,AutoLogin,AutoPass,AutoPass2,AutoPass3,AutoDomain);
					if(waitguid!=Guid.Empty) {ClientStatic.Notify.Hide(waitguid);}
				}
				else
				{
					Log.Write("Manual Logging...");
					LF.InitAutoLog();
					LF.BeforeShow();
					DialogResult dr=LF.ShowDialog();
					// When the dialog returns Retry, the status and password are cleared, both
					// buttons are re-enabled and the dialog is shown again; the login text is
					// kept. Any final result other than OK, including Cancel, gives rv 1.
					while(dr==DialogResult.Retry)
					{
						LF.StatusText.Text="";
						LF.PasswordEdit.Text="";
						LF.LoginEdit.Focus();
						LF.LoginEdit.Select();
						LF.btnOk.Enabled=true;
						LF.btnCancel.Enabled=true;
						dr=LF.ShowDialog();
					}
					rv=dr==DialogResult.OK?0:1;
				}
				if(rv==0)
				{
					// The index of the connection used is stored for the next start.
					ClientStatic.Registry_Set("LastConnectedIndex",ConnectionIdx);
					// Лицензирование
					bool exit_loading=false;
					if(!exit_loading)
					{
						// A result of 1 means the agreement is accepted. Any other value enters
						// the license-edit branch.
						int n_ra=System_CheckLicenseAgreementSimple();
						if(n_ra!=1)
						{
							string m="";
							// When EditStart returns false, m holds the text shown as {0}, and
							// loading stops with code 0. A successful EditStart is always followed
							// by System_LicKey_EditStop once the branch finishes.
							bool bres=System_LicKey_EditStart(ref m);
							if(!bres)
							{
								string mess="Пользователь {0} производит настройку лицензии.\nПродолжение загрузки невозможно. Попробуйте подключиться позднее.";
								mess=Lang.Get(m_LangPref+"waitmonopolylicense",mess);
								mess=String.Format(mess,m);
								lanvariaMB.ShowInfo(mess);
								SetReturnCode(0);
								exit_loading=true;
							}
							else
							{
								// While the edit is held, the full check is repeated, and the
								// agreement text is shown only if it still does not return 1.
								n_ra=System_CheckLicenseAgreement();
								if(n_ra!=1)
								{
									string txt=System_GetLicenseAgreementText();
									if(txt!="")
									{
										OAboutForm form1=new OAboutForm();
										form1.AboutFormType=OAboutForm.EAboutFormType.Licence;
										form1.Size=new Size(640,520);
										form1.ShowInTaskbar=true;
										form1.Icon=CGraphic.GetAppIcon();
										form1.Text=Lang.Get("cli.about.hlicenseagreement","Лицензионное соглашение");
										form1.LicenceText=txt;
										// CurrentForm points at the modal dialog while it is open
										// and is cleared right after it closes.
										CurrentForm=form1;
										DialogResult dr=form1.ShowDialog();
										CurrentForm=null;
										// Yes or OK records the agreement. Any other result stops
										// loading.
										if(dr==DialogResult.Yes || dr==DialogResult.OK)
										{
											System_SetLicenseAgree();
										}
										else
										{
											exit_loading=true;
										}
										form1.Dispose();
									}
									else
									{
										// A missing agreement text on the server also stops
										// loading.
										ClientStatic.Log("Отсутствует текст лицензионного соглашения на сервере (agreement.info). Выход");
										exit_loading=true;
									}
								}
								System_LicKey_EditStop();
							}
						}
					}
					if(!exit_loading)
					{
						// A positive result from System_CheckLicFile leads to the activation
						// dialog, taken under the same edit lock.
						int r1=System_CheckLicFile();
						if(r1>0)
						{
							string m="";
							bool bres=System_LicKey_EditStart(ref m);
							if(!bres)
							{
								string mess="Пользователь {0} производит настройку лицензии.\nПродолжение загрузки невозможно. Попробуйте подключиться позднее.";
								mess=Lang.Get(m_LangPref+"waitmonopolylicense",mess);
								mess=String.Format(mess,m);
								lanvariaMB.ShowInfo(mess);
								SetReturnCode(0);
								exit_loading=true;
							}
							else
							{
								Activation.ActivationForm activateForm=new galriTra.Activation.ActivationForm();
								activateForm.SetWorkDir(LanvariaApp.WorkDirectory);
								CurrentForm=activateForm;
								DialogResult drr=activateForm.ShowDialog();
								CurrentForm=null;
								// OK continues loading. Retry sets code 1 and deletes every stored
								// credential value, so the next start cannot auto-login. Any other
								// result stops with code 0.
								if(drr==DialogResult.OK)
								{
									exit_loading=false;
								}
								else if(drr==DialogResult.Retry)
								{
									SetReturnCode(1);
									exit_loading=true;
									ClientStatic.Registry_DeleteValue("dontdelete");
									ClientStatic.Registry_DeleteValue("login");
									ClientStatic.Registry_DeleteValue("pass");
									ClientStatic.Registry_DeleteValue("Pass");
									ClientStatic.Registry_DeleteValue("PassPlain");
									ClientStatic.Registry_DeleteValue("domain");
									ClientStatic.Registry_DeleteValue("authmode");
								}
								else
								{
									SetReturnCode(0);
									exit_loading=true;
								}
								System_LicKey_EditStop();
							}
						}
					}
					if(!exit_loading)
					{
						try
						{
							ClientStatic.Log("Loading pluginwrapper library");
							// The plugin wrapper is loaded and every assembly already in the
							// domain is logged. A failure here is only logged.
							lanvaria.Plugins.PluginWrapper.CheckLoaded(Guid.Empty);
							string pls="Already loaded assemblies:";
							System.Reflection.Assembly[] asses=System.AppDomain.CurrentDomain.GetAssemblies();
							for(int i=0; i<asses.Length; i++)
							{
								pls+="\n"+asses[i].FullName;
							}
							ClientStatic.Log(pls);
						}
						catch(Exception ex)
						{
							ClientStatic.Log("Exception during loading pluginwrapper.dll. "+ex.ToString());
						}

						// A callback channel is started and reattached only when none exists yet.
						if(ClientStatic.Callback==null)
						{
							ClientStatic.StartCallback();
							ClientStatic.Callback.Reattach();
						}

						ClientStatic.Notify.HandleEvent();
						UserMessageForm.HandleEvent();
						// The Ping, LogObtain and Plugins handlers are kept in static fields and
						// registered on ClientStatic.Callback.
						h_Ping=new CommonHandler(CP_OnPing);
						ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.Ping,h_Ping);
						h_LogObtainer=new CommonHandler(CP_LogObtain);
						ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.LogObtain,h_LogObtainer);
						h_Plugins=new CommonHandler(CP_Plugins);
						ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.Plugins,h_Plugins);
						// IsLoaded stays true until the main loop ends. The back-ping tick starts
						// at the current time so that ping tracking is measured from login.
						ClientStatic.IsLoaded=true;
						m_LastBackPingTick=(uint)Environment.TickCount;
						// The OCX is registered only when Register_ocx is exactly "1". regsvr32
						// runs silently with /s, and the code waits for it to finish.
						if(AppConfiguration.AppSettings["Register_ocx"]=="1")
						{
							try
							{
								string filename=LanvariaApp.StartupDirectory+@"\usbphone.ocx";
								if(System.IO.File.Exists(filename))
								{
									Process p=Process.Start("regsvr32","/s \""+filename+"\"");
									p.WaitForExit();
									ClientStatic.Log("Registering OCX succeed");
								}
							}
							catch(Exception ex1)
							{
								ClientStatic.Log("Register ocx failed",ex1);
							}
						}

						try
						{
							lanvariaCalendarComboBox.ClearFormHash();
							lanvariaTimeComboBox.ClearFormHash();
						}
						catch(Exception e11){ClientStatic.Log(e11);}

						// Logins are saved only after the license steps have passed.
						LF.SaveLogins();
						try
						{
							ClientStatic.Log("Checking license...");
							// The server's full license info replaces the startup registration
							// built earlier.
							ClientStatic.CurrentLic=ClientStatic.CP.License_GetInfoFull();
							ClientStatic.IsIxtanixHW=ClientStatic.CP.System_CheckIsIxtanix();
							// An encrypted language file is kept only when the license's
							// LangOwners contains the owner company in lower case and trimmed ("
							// Abc " becomes "abc"). Otherwise, including when the license or its
							// params are null, Lang.Clear is called.
							if(Lang.IsCryptedFile && Lang.OwnerCompany!="")
							{
								string cmp=Lang.OwnerCompany.ToLower().Trim();
								if(ClientStatic.CurrentLic==null || ClientStatic.CurrentLic.CurrentParams==null || !ClientStatic.CurrentLic.CurrentParams.LangOwners.Contains(cmp)) {Lang.Clear();}
							}
							CGraphic.InitProduct();
							string s=ClientStatic.CP.AfterLoginMsg();
							if(s!=string.Empty) {lanvariaMB.ShowInfo(s);}
							// A warning is shown on .NET 1.1 when the build is below 4322, or when
							// the build is 4322 with a revision below 2000.
							if(System.Environment.Version.Major==1 && System.Environment.Version.Minor==1)
							{
								if(System.Environment.Version.Build<4322)
								{
									string mm="Рекомендуется установить .NET Framework 1.1 SP1";
									mm=Lang.Get(m_LangPref+"framework11sp1",mm);
									ClientStatic.Notify.ShowWarning("\r\n"+mm+"\r\n");
								}
								else if(System.Environment.Version.Build==4322 && System.Environment.Version.Revision<2000)
								{
									string mm="Рекомендуется установить .NET Framework 1.1 SP1";
									mm=Lang.Get(m_LangPref+"framework11sp1",mm);
									ClientStatic.Notify.ShowWarning("\r\n"+mm+"\r\n");
								}
							}
							ClientStatic.Log("Initing watcher...");
							lanvaria.Service.Watcher.Init();
							// The watcher is always initialised. It is started unless UseWatcher
							// is exactly "0", so a missing setting starts it.
							if(AppConfiguration.AppSettings["UseWatcher"]!="0")
							{
								lanvaria.Service.Watcher.Start();
							}
							ClientStatic.HALUseKeyHook=UseKeyHook;
							ClientStatic.LocalLineType=ELineType.None;
							WorkPlaceCollection wpc=ClientStatic.WorkPlace.ChildItems;
							// The last matching workplace wins: an ATSPhone followed by a SIPPhone
							// yields SIPPhone. When nothing matches, the line type stays None.
							for(int ich=0; ich<wpc.Count; ich++)
							{
								CWorkPlace wp=wpc[ich];
								switch(wp.WPType)
								{
									case EWorkPlaceType.ATSPhone: ClientStatic.LocalLineType=ELineType.TAPI; break;
									case EWorkPlaceType.Hardware: ClientStatic.LocalLineType=ELineType.Hardphone; break;
									case EWorkPlaceType.SIPPhone: ClientStatic.LocalLineType=ELineType.SIPPhone; break;
									case EWorkPlaceType.TAPI_MultiLine: ClientStatic.LocalLineType=ELineType.TAPI_MultiLine; break;
									default: break;
								}
							}
							if(ClientStatic.LocalLineType!=ELineType.SIPPhone)
							{
								CtiSkipLoad=true;
							}
							if(!m_LoginData.HasSipServer) {CtiSkipLoad=true;}
							if(String.IsNullOrEmpty(m_LoginData.SipUser)) {CtiSkipLoad=true;}
							if(!CtiSkipLoad)
							{
								// Even when CTI is not skipped, only a SuperAdmin sets
								// HALClientSvcLoaded. That flag decides whether StopHALClient runs
								// at shutdown.
								if(ClientStatic.User.UserType==EUserType.SuperAdmin)
								{
									try
									{
										string ver="";
										string path=System.IO.Path.Combine(LanvariaApp.StartupDirectory,"lanvaria.HAL.dll");
										if(System.IO.File.Exists(path)) {ver=FileOperator.GetFileVersion(path);}
										Log.Write(String.Format("Loading HALClient {0}...",ver));
										ClientStatic.HALClientSvcLoaded=true;
										ClientStatic.HALUseKeyHook=UseKeyHook;
									}
									catch(Exception ex)
									{
										ClientStatic.Log(ex);
									}
								}
							}
							else
							{
								// When CTI is skipped, the key hook is turned off regardless of
								// the UseKeyHook setting.
								ClientStatic.HALUseKeyHook=false;
							}
							if(!Utils.IsNullBool(AppConfiguration.AppSettings["SkipLoadCamera"],false))
							{
								// CapLibInit and CapLibFree at shutdown are governed by the same
								// SkipLoadCamera setting.
								PhoneActionBase.CapLibInit();
							}
							ClientStatic.Log("Creating form...");
							// Создать форму, отвечающую типу рабочего места в зависимости от настроек Roli
							if(ClientStatic.User.UserType==lanvaria.Objects.EUserType.Administrator || ClientStatic.User.RightIsSet("ExtWP"))
							{
								MainForm=new lanvariaMainForm();
							}
							else if(ClientStatic.User.RightIsSet("MiniWP"))
							{
								MainForm=new galriTra.Controls.MiniForm();
							}
							else
							{
								MainForm=new galriTra.Controls.MiniForm(); // По умолчанию
							}
							if(MainForm is IoktellMainForm)
							{
								((MainForm as IoktellMainForm)).ApplicationStarted+=new MethodInvoker(OnMainformLoad);
							}
							try
							{
								string sdd=LanvariaApp.TempDirectory;
								// The temp directory is removed again before the main loop. A
								// failure is only logged.
								if(System.IO.Directory.Exists(sdd)) {System.IO.Directory.Delete(sdd,true);}
							}
							catch(Exception e1) {ClientStatic.Log(e1.ToString());}
							ProcessPriorityClass pp=ProcessPriorityClass.AboveNormal;
							string tpp=AppConfiguration.AppSettings["ProcessPriority"];
							// A missing or empty ProcessPriority maps to "1". "0" gives Normal,
							// "1" gives AboveNormal and "2" gives High; any other value keeps
							// AboveNormal.
							if(tpp==null || tpp==string.Empty) {tpp="1";};
							if(tpp=="0") {pp=ProcessPriorityClass.Normal;}
							else if(tpp=="1") {pp=ProcessPriorityClass.AboveNormal;}
							else if(tpp=="2") {pp=ProcessPriorityClass.High;}
							Process currentProcess=Process.GetCurrentProcess();
							currentProcess.PriorityClass=pp;
							lanvaria.Plugins.PluginQueryHandler.Init();
							ushort[] envServer=ClientStatic.ServerEnvironment;
							ushort[] envClient=ClientStatic.ClientEnvironment;
							// Only the first two elements of each array are compared, and only
							// when both arrays exist with at least two entries.
							if(envClient!=null && envClient.Length>=2 && envServer!=null && envServer.Length>=2)
							{
								if(envClient[0]!=envServer[0] || envClient[1]!=envServer[1])
								{
									string mess="Внимание! Обнаружено несовпадение версий Framework.\nСервер: {0}\nКлиент: {1}";
									mess=Lang.Get("cli.errors.environmentmismatch",mess);
									mess=String.Format(mess,ClientStatic.ServerEnvironmentString,ClientStatic.ClientEnvironmentString);
									lanvariaMB.ShowAlert(mess);
								}
							}
							SetReturnCode(0);
							// For AutoDirect and RandomFrom2, when ConnectionIdx is not 0 and
							// ConnectBackReserve is true, a background thread at BelowNormal
							// priority runs WaitBaseServerFunc. Its event is signalled and closed
							// during shutdown.
							switch(m_SrvSelectMode)
							{
								case ESrvSelectMode.AutoDirect:
								case ESrvSelectMode.RandomFrom2:
									if(ConnectionIdx!=0 && Utils.IsNullBool(AppConfiguration.AppSettings["ConnectBackReserve"],false))
									{
										Log.Write("Base. Starting wait base server...");
										m_WaitBaseSrvEvent=new ManualResetEvent(false);
										WaitBaseSrvThread=new Thread(new ThreadStart(WaitBaseServerFunc));
										WaitBaseSrvThread.IsBackground=true;
										WaitBaseSrvThread.Name="Wait base server thread";
										WaitBaseSrvThread.Priority=ThreadPriority.BelowNormal;
										WaitBaseSrvThread.Start();
									}
									break;
							}
							Application.ApplicationExit+=new EventHandler(Application_ApplicationExit);
							Mutex mut1=null;
							bool created=false;
							try
							{
								created=false;
								// The mutex is named by terminal address in the Global namespace
								// and requested as initially owned. It is released only if this
								// call created it and closed either way, and Cef.Shutdown runs
								// even when Application.Run throws.
								mut1=new Mutex(true, "Global\\galriTraForm_"+ClientStatic.TerminalAddress,out created);
								Application.Run(MainForm);
							}
							finally
							{
								if(mut1!=null && created) {mut1.ReleaseMutex();}
								if(mut1!=null) {mut1.Close();}
								CefSharp.Cef.Shutdown();
							}
							m_Exit=true;
							// Вернуть код, доставленный с формы
							if((MainForm as IoktellMainForm).ReturnCode>0) {SetReturnCode((MainForm as IoktellMainForm).ReturnCode);}
							MainForm=null;
							Log.Write("Код возврата после выхода : "+m_ReturnCode.ToString());
						}
						catch(System.Net.Sockets.SocketException ex1)
						{
							// A socket failure during the main phase is passed to ServerLost.
							ServerLost(ex1.GetType().ToString()+" ("+ex1.ToString()+") "+"On AppMainFunc"); // Сервер отсоединился
						}
						catch(OutOfMemoryException exo)
						{
							ClientStatic.Log("galriTra - MainApplicationFunc ( 2 )",exo);
							string m="Ошибка при выделении памяти. Возможно ресурсы фрагментированы.\n\nПерезагрузите компьютер";
							m=Lang.Get("cli.errors.memory",m);
							lanvariaMB.ShowError(m);
							SetReturnCode(0);
						}
						catch(Exception ex1)
						{
							ClientStatic.Log("galriTra - MainApplicationFunc ( 2 )",ex1);
							SetReturnCode(1);
						}
					}
					// After the main loop or a failure inside it, the provider is logged off. The
					// finally block clears the provider even if Logoff throws.
					ClientStatic.IsLoaded=false;
					if(ClientStatic.CP!=null)
					{
						try
						{
							Log.Write("Exiting callback...");
							ClientStatic.ExitCallback();
							ClientStatic.SetDontActualize();
							Log.Write("Sending logoff...");
							ClientStatic.CP.Logoff();
						}
						catch(Exception e11)
						{
							ClientStatic.Log("galriTra - MainApplicationFunc",e11);
						}
						finally
						{
							Log.Write("ClientProvider is null");
							ClientStatic.SetClientProvider(null);
						}
						CP=null;
					}
				}
				else
				{
					// Выйти, если что-то подключено
					ICPInternal cp=ClientStatic.CP;
					if(cp!=null)
					{
						{
							try
							{
								cp.Logoff();
							}
							catch
							{
							}
						}
					}
				}
			}
			catch(System.Runtime.Remoting.RemotingException x)
			{
				// Remoting and socket failures end with code 1. Type-initialization and any other
				// exceptions end with code 0.
				Log.Write("e1: "+x.ToString());
				SetReturnCode(1);
			}
			catch(System.Net.Sockets.SocketException x)
			{
				Log.Write("e2: "+x.ToString());
				SetReturnCode(1);
			}
			catch(TypeInitializationException x)
			{
				Log.Write("galriTra - Login ( 1 ), CurrentDomain: '"+AppDomain.CurrentDomain.FriendlyName+"'",x.ToString());
				SetReturnCode(0);
			}
			catch(Exception x)
			{
				if(x!=null)
				{
					Log.Write("galriTra - Login ( 2 ), код возврата 0",x.Message);
					Log.Write("galriTra - Login ( 2 ), код возврата 0",x.ToString());
				}
				else
				{
					Log.Write("galriTra - Login ( 2 ), код возврата 0","NULL EXCEPTION");
				}
				SetReturnCode(0);
			}
			finally
			{
				// This finally runs for every outcome of the block started after
				// LastSettings.InitAtStartUp. It repeats ExitCallback and clears the provider even
				// when the logoff path already did so.
				ClientStatic.Notify.Stop();
				ClientStatic.ExitCallback();
				ClientStatic.SetClientProvider(null);
			}
			LastSettings.Save();
			Log.Write("Settings saved");
			LF=null;
			// Return code 2 adds a ten-second pause before cleanup continues.
			if(m_ReturnCode==2) {Thread.Sleep(10000);}
			try
			{
				// With Usb_hw_type "0" and a non-zero return code, dontdelete is set to 1 and
				// ClientCopier4 is started if it exists in the startup directory.
				if(AppConfiguration.AppSettings["Usb_hw_type"]=="0")
				{
					if(m_ReturnCode!=0)
					{
						ClientStatic.Registry_Set("dontdelete",1);
						string cpath=LanvariaApp.StartupDirectory+"\\lanvaria.ClientCopier4.exe";
						if(System.IO.File.Exists(cpath)) {Process.Start(cpath);}
					}
				}
				// The HAL client is stopped only when the SuperAdmin branch marked it loaded.
				if(ClientStatic.HALClientSvcLoaded)
				{
					Log.Write("Stopping HALClient...");
					PhoneActionBase.StopHALClient();
					Log.Write("HALClient Stopped");
				}
				if(!Utils.IsNullBool(AppConfiguration.AppSettings["SkipLoadCamera"],false))
				{
					PhoneActionBase.CapLibFree();
				}
			}
			catch(Exception e1) {Log.Write("HALClientSvc.StopService catch",e1.ToString());}
			Log.Write("Service stopped");
			try
			{
				// Both flags are read before being set, so a thread that has already finished is
				// not joined again. The ping thread is woken through StopPingEvent, while the
				// provider thread sees only m_FinishCPThread. Each join is bounded at 5000 ms.
				bool ping_wait=!m_FinishPingThread;
				bool cp_wait=!m_FinishCPThread;
				if(ping_wait && PingThread!=null)
				{
					m_FinishPingThread=true;
					Log.Write("Joining pingthread");
					StopPingEvent.Set();
					ClientStatic.JoinThreadCtrl(PingThread,5000);
				}
				if(cp_wait && ProviderThread!=null)
				{
					m_FinishCPThread=true;
					Log.Write("Joining cpthread");
					ClientStatic.JoinThreadCtrl(ProviderThread,5000);
				}
				if(m_WaitBaseSrvEvent!=null)
				{
					// The event is signalled to release WaitBaseServerFunc and then closed. The
					// thread is joined for at most 2000 ms, and only while it is still alive.
					m_WaitBaseSrvEvent.Set();
					m_WaitBaseSrvEvent.Close();
					m_WaitBaseSrvEvent=null;
					if(WaitBaseSrvThread!=null)
					{
						if(WaitBaseSrvThread.IsAlive)
						{
							Log.Write("Joining waitbasesrvthread");
							ClientStatic.JoinThreadCtrl(WaitBaseSrvThread,2000);
						}
						WaitBaseSrvThread=null;
					}
				}
			}
			catch(Exception e1) {Log.Write("galriTra.StopSelf catch",e1.ToString());}
			Log.Write("AppFunc finished, returncode = "+m_ReturnCode.ToString());
		}
	}
}
