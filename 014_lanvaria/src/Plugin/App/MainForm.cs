/*
 * Runs a plugin in its own process and serves it over TCP. Main reads key=value command-line
 * arguments, which may also arrive as one base64 block, and sets up logging under a PluginRemote
 * folder. It then wraps the named assembly in a PlugRemote and hands that object to a
 * TcpSocketProtocol listener as its query handler. The process stays alive in a polling loop until
 * the stop event it gave to PlugRemote is set, or until PlugRemote reports a ping timeout. Main
 * never creates the form, whose class holds only designer code.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using lanvaria;
using lanvaria.Tcp; 
using lanvaria.LogServer;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Plugins;
using System.Text;

namespace lanvaria.Plugin.App
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		/// <summary>
		/// Срабатывает при получении любой команды остановки процесса
		/// </summary>
		private static ManualResetEvent m_StopEvent;		

		public MainForm()
		{
			InitializeComponent();		
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "Form1";
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			try
			{
				// No argument changes nWorkMode, so the switch below always takes case 2.
				int nWorkMode = 2;
				int nListenerPort = 0;
				string sAsmName = "";
				string sPath = Application.StartupPath;
				string sAppName = "ClientExt";
				string sSubDir = "Client";
				bool bShowLogInfo = true;

				StringBuilder sb = new StringBuilder();
				
				ArrayList al = new ArrayList();

				string sCommandLine = Environment.CommandLine;
				// 1 itereation ==> skip full-qualified exe name
				string[] asTokens = sCommandLine.Split(new char[] {' '});
				// Index 1 skips the first token. The split is on single spaces, so an executable
				// path or value containing spaces is broken into pieces, and pieces without '='
				// are skipped later.
				for(int i=1; i<asTokens.Length; i++)
				{
                    al.Add(asTokens[i]);
				}

				// al.Count is read again on each pass, so entries that a b64 parameter appends are
				// handled later in this same loop.
				for(int i=0; i<al.Count; i++)
				{
					// A failure on one token, such as bad base64 or a non-numeric port, is
					// swallowed, and the default or earlier value stays in place.
					try
					{
						string sToken = (string)al[i];
						if (sToken == "") 
							continue;

						// The split is at the first '=', so a value may contain '='. For example,
						// "appfolder=C:\a=b" gives the name "appfolder" and the value "C:\a=b".
						// Names are lower-cased and matched exactly, while values keep their case.
						int nPos = sToken.IndexOf("=");
						if (nPos < 0) 
							continue;
						string sParamName = sToken.Substring(0, nPos).Trim().ToLower();
						string sParamValue = sToken.Remove(0, nPos+1).Trim();
						switch (sParamName)
						{
							case "b64":	
								//parameters in base64
								byte[] beb = System.Convert.FromBase64String(sParamValue);
								string sB64 = System.Text.Encoding.UTF8.GetString(beb);
								// For example, if the decoded text is "port=5000;asm=X.dll", this
								// adds the entries "port=5000" and "asm=X.dll" to al.
								string [] ar = sB64.Split(';');
								for(int j=0; j<ar.Length; j++)
								{
									al.Add(ar[j]);
								}
								sb.Append(string.Format("\r\n\tCommandLine B64: {0}", sB64));
								break;
							case "port": 
								//порт для TCP
								nListenerPort = int.Parse(sParamValue);
								sb.Append(string.Format("\r\n\tPort parameter: {0}", nListenerPort));
								break;
							case "asm":
								//dll with entry class
								sAsmName = sParamValue;
								sb.Append(string.Format("\r\n\tAsm parameter: {0}", sAsmName));
								break;
							case "appfolder":
								//path to plugin
								sPath = sParamValue;
								sb.Append(string.Format("\r\n\tAppFolder parameter: {0}", sPath));
								break;
							case "appname":
								//Plugin name
								sAppName = sParamValue;
								sb.Append(string.Format("\r\n\tAppName parameter: {0}", sAppName));
								break;
							case "appsubdir": 
								sSubDir = sParamValue;
								sb.Append(string.Format("\r\n\tAppSubDir parameter: {0}", sSubDir));
								break;
						}
					}
					catch {}
				}

				// parameters decoded...

				LanvariaApp.SetApplicationName(sAppName+"Ext", sSubDir);

				// Disable all logs
				lanvaria.LogServer.CommonLog.Silent = true;
				lanvaria.LogServer.DatabaseLog.Silent = true;
				lanvaria.LogServer.DatabaseTraceLog.Silent = true;
				lanvaria.LogServer.Log.Silent = true;
				lanvaria.LogServer.ServiceLog.Silent = true;
				lanvaria.LogServer.TcpLog.Silent = true;
				lanvaria.LogServer.WatcherLog.Silent = true;
				lanvaria.LogServer.WatcherTraceLog.Silent = true;
				lanvaria.Plugins.LogPlugin.Silent = true;

				// A missing or empty LOG_root gives the relative folder "Log". The next lines put
				// it under LanvariaApp.WorkDirectory, which gives WorkDirectory\Log\PluginRemote.
				string sLogPath = AppConfiguration.AppSettings["LOG_root"];
				if (sLogPath == null || sLogPath == "")
					sLogPath = "Log";   //by default

				string sRoot = System.IO.Path.Combine(LanvariaApp.WorkDirectory, sLogPath);
				sRoot = System.IO.Path.Combine(sRoot, "PluginRemote");

				// Every log was silenced above, and only these four are turned back on and pointed
				// at sRoot. All the others stay silent.
				lanvaria.LogServer.Log.Silent = false;
				lanvaria.LogServer.Log.BaseRoot = sRoot;
				lanvaria.LogServer.TcpLog.Silent = false;
				lanvaria.LogServer.TcpLog.BaseRoot = sRoot;
				lanvaria.Plugins.LogPlugin.Silent = false;
				lanvaria.Plugins.LogPlugin.BaseRoot = sRoot;
				lanvaria.LogServer.WatcherLog.Silent = false;
				lanvaria.LogServer.WatcherLog.BaseRoot = sRoot;

				if (bShowLogInfo)
				{
					lanvaria.LogServer.Log.Write(string.Format("CommandLine: {0}", Environment.CommandLine));
                    lanvaria.LogServer.Log.Write(sb.ToString());
					string s = System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
					if (s == null || s == "")
                        s = System.Windows.Forms.Application.ExecutablePath + ".config";

					s = System.IO.Path.GetFileName(s);

					lanvaria.LogServer.Log.Write(string.Format("Configuration: {0}", s));
				}
	

				lanvaria.LogServer.Log.Write("Loading PluginStarter FW40...");
				lanvaria.LogServer.Log.Write("Performing via CLR version " + Environment.Version.ToString());

				// The event is created before PlugRemote exists because PlugRemote must receive it
				// through RegisterMyStopEvent below.
				m_StopEvent = new ManualResetEvent(false);
	
				switch(nWorkMode)
				{
					default:
						lanvaria.LogServer.Log.Write("В конфигурационном файле указан ошибочный режим работы ServiceMode. Допускается 1 и 2.");
						break;
					case 2:
						#region Launch Socket mode
						try
						{
							lanvaria.LogServer.Log.Write("Using TCP...");

							lanvaria.LogServer.Log.Write("Creating of inner PlugRemote...");
                            PlugRemote pr = new PlugRemote(sAsmName, sPath);

							lanvaria.LogServer.Log.Write(string.Format("Start listening port {0}", nListenerPort));
							TcpSocketProtocol tsp =  new TcpSocketProtocol();

							// The cast to ushort is unchecked by default, so a parsed port above
							// 65535 wraps; for example, 65536 becomes 0. With no port argument,
							// the listener is given 0.
							tsp.ListenerPort = (ushort)nListenerPort;
							tsp.QueryHandlerObject = pr;
							tsp.DefaultTimeout = 0;
							tsp.TimeoutMaxQueryWaitSync = 127500;
							tsp.StartListener();
							lanvaria.LogServer.Log.Write("Launching PlugRemote...");
                            
							pr.Ping();

							pr.RegisterMyStopEvent(m_StopEvent);
							pr.RegisterTcpManager(tsp);

							lanvaria.LogServer.Log.Write("Work thread started");

							bool bExit = false;
							while (!bExit)
							{
								// WaitOne returns true as soon as the stop event is set. Otherwise
								// it returns false after 5000 ms, so the ping timeout is checked
								// about every five seconds.
								bool signal = m_StopEvent.WaitOne(5000, false);
								if (signal)
								{
									lanvaria.LogServer.Log.Write("Exit.");
									bExit = true;
								}
								else if (pr.IsPingTimeout)
								{
									lanvaria.LogServer.Log.Write("PlugServer timeout. Exit.");
									bExit = true;
									// Exit is called on PlugRemote only in this timeout path; when
									// the stop event ends the loop, it is not called.
									pr.Exit();
								}
							}

						}
						catch(Exception ex)
						{
                            lanvaria.LogServer.Log.Write(ex.ToString());
						}
						#endregion
						break;
				}
			}
			catch(Exception ex)
			{
				lanvaria.LogServer.Log.Write(ex.ToString());
			}
			// The log is closed both after a normal exit and after an exception caught by the
			// outer handler.
			lanvaria.LogServer.Log.CloseLog();
		}
	}
}
