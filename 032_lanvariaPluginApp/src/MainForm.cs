/*
 * Runs a plugin host process with no visible window. Main reads key=value arguments from the
 * command line, silences most logs, and points four logs at a PluginRemote folder under the work
 * directory. It then wraps the requested assembly in a PlugRemote and serves it through a TCP
 * listener on the given port. The main thread waits on a shared stop event in 5-second slices,
 * leaving when the event is set or when PlugRemote reports a ping timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Configuration;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using lanvaria.LogServer;
using lanvaria.Tcp;
using lanvaria.Plugins;
using lanvaria.Classes;
using lanvaria.Objects;

namespace lanvaria.Plugin.App
{
	/// <summary>
	/// Main never creates or shows this form.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Handed to PlugRemote through RegisterMyStopEvent; setting it ends the wait loop in Main.
		/// </summary>
		private static System.Threading.ManualResetEvent m_StopEvent;

		public MainForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "Form1";
		}

		[STAThread]
		static void Main() 
		{
			try
			{
				// Fixed at 2, which selects the TCP branch of the switch below.
				int iServiceMode = 2;
				int iPortParameter = 0;
				string sAsmParameter = ""; 
				string sAppFolder = Application.StartupPath;
				string sAppName = "ClientExt";
				string sAppSubDir = "Client";
				bool bLog = true;

				StringBuilder _Sb = new StringBuilder();

				ArrayList _Args = new ArrayList();
				// Splitting on spaces also splits any quoted argument that contains spaces, and
				// index 0 (the executable) is skipped. For example, "app.exe port=5000 asm=a.dll"
				// yields the entries port=5000 and asm=a.dll.
				string[] aCommandLine = Environment.CommandLine.Split(new char[]{' '});
				for(int i=1; i<aCommandLine.Length; i++)
				{
					_Args.Add(aCommandLine[i]);					
				}

				// Count is read again on every pass, so entries appended by a b64 argument are
				// parsed later in this same loop.
				for(int i=0; i<_Args.Count; i++)
				{
					try
					{
						string sArg = (string)_Args[i];
						if(sArg=="")
							continue;
						// Tokens without '=' are ignored. The key is trimmed and lowercased, and
						// the value is everything after the first '=', so "Port=5000" gives key
						// "port" and value "5000".
						int iPos = sArg.IndexOf("=");
						if(iPos<0)
							continue;
						string sKey = sArg.Substring(0, iPos).Trim().ToLower();
						string sValue = sArg.Remove(0, iPos+1).Trim();

						switch(sKey)
						{
							case "b64":
							{
								// The decoded UTF-8 text is split on ';' into further key=value
								// entries. For example, "port=5000;asm=a.dll" appends two entries
								// to _Args.
								byte[] aBytes = System.Convert.FromBase64String(sValue);
								string sRealValue = System.Text.Encoding.UTF8.GetString(aBytes);
								
								string[] aRealValue = sRealValue.Split(new char[]{';'});
								for(int j=0; j<aRealValue.Length; j++)
								{
									_Args.Add(aRealValue[j]);
								}

								_Sb.Append(string.Format("\r\n\tCommandLine B64: {0}", sRealValue));
								break;
							}
							case "port":
							{
								// A value that is not a number throws, and the empty catch drops
								// that argument, leaving the port unchanged (0 by default).
								iPortParameter = int.Parse(sValue);
								_Sb.Append(string.Format("\r\n\tPort parameter: {0}", iPortParameter));
								break;
							}
							case "asm":
							{
								sAsmParameter = sValue;
								_Sb.Append(string.Format("\r\n\tAsm parameter: {0}", sAsmParameter));
								break;
							}
							case "appfolder":
							{
								sAppFolder = sValue;
								_Sb.Append(string.Format("\r\n\tAppFolder parameter: {0}", sAppFolder));
								break;
							}
							case "appname":
							{
								sAppName = sValue;
								_Sb.Append(string.Format("\r\n\tAppName parameter: {0}", sAppName));
								break;
							}
							case "appsubdir":
							{
								sAppSubDir = sValue;
								_Sb.Append(string.Format("\r\n\tAppSubDir parameter: {0}", sAppSubDir));
								break;
							}
						}
					}
#pragma warning disable 168
					catch(Exception _Exc)
#pragma warning restore 168
					{
					}
				}
				// "Ext" is appended to the name, so the default "ClientExt" becomes
				// "ClientExtExt".
				LanvariaApp.SetApplicationName(string.Format("{0}Ext", sAppName), sAppSubDir);
				// Every log is silenced first; only the four re-enabled below write, all under the
				// same root.
				CommonLog.Silent = true;
				DatabaseLog.Silent = true;
				DatabaseTraceLog.Silent = true;
				Log.Silent = true;
				ServiceLog.Silent = true;
				TcpLog.Silent = true;
				WatcherLog.Silent = true;
				WatcherTraceLog.Silent = true;
				LogPlugin.Silent = true;

				// A missing or empty LOG_root falls back to "Log", giving
				// WorkDirectory\Log\PluginRemote.
				string sLogPath = AppConfiguration.AppSettings["LOG_root"];
				if(sLogPath==null||sLogPath=="")
					sLogPath = "Log";
				string sNewPathLog = Path.Combine(LanvariaApp.WorkDirectory, sLogPath);
				sNewPathLog = Path.Combine(sNewPathLog, "PluginRemote");

				Log.Silent = false;
				Log.BaseRoot = sNewPathLog;

				TcpLog.Silent = false;
				TcpLog.BaseRoot = sNewPathLog;

				LogPlugin.Silent = false;
				LogPlugin.BaseRoot = sNewPathLog;

				WatcherLog.Silent = false;
				WatcherLog.BaseRoot = sNewPathLog;

				if(bLog)
				{
					Log.Write(string.Format("CommandLine: {0}", Environment.CommandLine));
					Log.Write(_Sb.ToString());
					// Only the file name is logged, and the executable path plus ".config" is used
					// when no configuration file is set.
					string sConfigFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
					if(sConfigFile==null||sConfigFile=="")
						sConfigFile = Application.ExecutablePath+".config";
					sConfigFile = Path.GetFileName(sConfigFile);
					Log.Write(string.Format("Configuration: {0}", sConfigFile));
				}

				Log.Write("Loading PluginStarter FW40...");
#pragma warning disable 0618
				Log.Write("Performing via CLR version "+Environment.Version.ToString());
#pragma warning restore 0618
				m_StopEvent = new ManualResetEvent(false);

				switch(iServiceMode)
				{
					case 2:
					{
						try
						{
							Log.Write("Using TCP...");
							Log.Write("Creating of inner PlugRemote...");
							PlugRemote _PlugRemote = new PlugRemote(sAsmParameter, sAppFolder);

							Log.Write(string.Format("Start listening port {0}", iPortParameter));
							TcpSocketProtocol _TcpPr = new TcpSocketProtocol();
							// The unchecked cast wraps out-of-range ports, so 70000 becomes 4464.
							_TcpPr.ListenerPort = (ushort)iPortParameter;
							_TcpPr.QueryHandlerObject = _PlugRemote;
                            _TcpPr.DefaultTimeout = 0;
							_TcpPr.TimeoutMaxQueryWaitSync = 127500;
							_TcpPr.StartListener();

							Log.Write("Launching PlugRemote...");
							_PlugRemote.Ping();
							_PlugRemote.RegisterMyStopEvent(m_StopEvent);
							_PlugRemote.RegisterTcpManager(_TcpPr);

							Log.Write("Work thread started");
							bool bSafeExit = false;
							while(bSafeExit==false)
							{
								// Returns true only when the stop event is set. Otherwise the ping
								// timeout is checked every 5000 ms, and only that path calls Exit.
								bool bSts = m_StopEvent.WaitOne(5000, false);
								if(bSts)
								{
									Log.Write("Exit.");
									bSafeExit = true;
								}
								else if(_PlugRemote.IsPingTimeout)
								{
									Log.Write("PlugServer timeout. Exit.");
									bSafeExit = true;
									_PlugRemote.Exit();
								}
							}
							break;
						}
						catch(Exception _Exc)
						{
							// Setup failures are logged and leave the switch, so control still
							// reaches CloseLog.
							Log.Write(_Exc.ToString());
							break;
						}
					}
					default:
					{
						Log.Write("Configuration file defines wrong ServiceMode. Admitted values 1 and 2.");
						break;
					}
				}
			}
			catch(Exception _Exc)
			{
				Log.Write(_Exc.ToString());
			}
			// Reached after normal exit and after any exception the outer catch logs.
			Log.CloseLog();
		}
	}
}
