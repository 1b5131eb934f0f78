/*
 * Hosts the file server either as a Windows service or as a desktop window, chosen by the
 * IsService setting. Main initialises the global timer and the watcher and hooks domain-wide
 * exception logging. In window mode it then starts the TCP listener directly and shows Form1;
 * otherwise it hands control to ServiceBase.Run, whose OnStart starts the listener through
 * ResourceCounter.StartThread. Both paths end in StopFunc, called from OnStop or from the form
 * closing, which tears down the one FileServerTCP held in m_Manager.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Configuration;

using lanvaria.Service;
using lanvaria.FileService.Net;
using Watcher = lanvaria.Service.Watcher;
using lanvaria.LogServer;
using lanvaria.Classes;


namespace lanvaria.FileService
{
	/* ======================================================================================= */
	#region Class FileService
	public class FileService : System.ServiceProcess.ServiceBase
	{
		#region Members...

		private System.ComponentModel.Container components = null;
		private static FileServerTCP m_Manager = null;

		#endregion

		#region Constructors...

		public FileService()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		#endregion

		#region static void Main() {...}

		// The main entry point for the process
		static void Main()
		{
			try
			{
				GlobalTimer.Init();
				lanvaria.Service.Watcher.Init();
				lanvaria.Service.Watcher.Start();

				AppDomain currentDomain = AppDomain.CurrentDomain;
				currentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionFunc);


				// Only the exact string "0" selects window mode; a missing setting or any other
				// value runs as a service.
				if (AppConfiguration.AppSettings["IsService"] == "0")
				{
					// Window 
					Log.Write("Starting FileSrv as application FW11");
					Log.Write("Performing via CLR version " + Environment.Version.ToString());
					// In window mode the listener is started on the main thread before the form's
					// message loop begins.
					StartFunc();

					Form1 form = new Form1();
					form.Closed += new EventHandler(form_Closed);
					Application.Run(form);
				}
				else
				{
					// Service
					Log.Write("Starting FileSrv as service FW11");
					Log.Write("Performing via CLR version " + Environment.Version.ToString());
					System.ServiceProcess.ServiceBase[] ServicesToRun;
					ServicesToRun = new System.ServiceProcess.ServiceBase[] { new FileService() };
					ServiceBase.Run(ServicesToRun);
				}

			}
			catch (Exception x)
			{
				// Logging is guarded as well, so a failing log cannot throw out of Main.
				try { Log.Write(" Main : " + x.ToString()); }
				catch { }
			}

		}
		#endregion

		#region static void UnhandledExceptionFunc(object sender, UnhandledExceptionEventArgs args) {...}
		static void UnhandledExceptionFunc(object sender, UnhandledExceptionEventArgs args)
		{
			string sMessage = "";
			Exception currEx = null;
			if (args != null)
			{
				if (args.ExceptionObject is Exception)
				{
					currEx = (Exception)args.ExceptionObject;
					// Thread aborts return here without being logged.
					if (currEx is System.Threading.ThreadAbortException)
						return;
					sMessage = currEx.ToString();
				}
				else if (args.ExceptionObject != null)
				{
					sMessage = args.ExceptionObject.ToString();
				}
			}
			try
			{
				Log.Write("UnhandledException in domain : " + sMessage);
			}
			catch { }
		}
		#endregion

		#region private void InitializeComponent() {...}
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			// 
			// FileService
			// 
			this.ServiceName = "FileService";
		}

		#endregion

		#region Protected method Dispose( bool disposing ) {...}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region static void StartFunc() {...}
		private static void StartFunc()
		{
			Log.Write("  --> StartFunc() ");
			int nPort = 4088;
			string sPortString = ConfigurationSettings.AppSettings["Port"];
			// A missing or empty Port falls back to 4088, and an unparsable value makes int.Parse
			// throw into the empty catch, which also leaves 4088.
			if (sPortString == null || sPortString == "")
				sPortString = nPort.ToString();
			try { nPort = int.Parse(sPortString); }
			catch { }

			m_Manager = new FileServerTCP();
			m_Manager.AsyncPerformance = false;
			// The ushort cast wraps values that are out of range: Port=70000 becomes 4464, and -1
			// becomes 65535.
			m_Manager.ListenerPort = (ushort)nPort;

			// Передать ссылку на TCP-сервер в FileServer
			FileServer.SetTcpManager(m_Manager);

			// Стартуем слушение.
			m_Manager.StartListener();
			Log.Write("  <-- StartFunc() ");
		}
		#endregion

		#region static void StopFunc () { ... }
		private static void StopFunc()
		{
			// The null check and the reset below make a repeated call do nothing.
			if (m_Manager != null)
			{
				m_Manager.Stop();
				m_Manager = null;
			}
		}
		#endregion

		#region OnStart(string[] args) {...}

		protected override void OnStart(string[] args)
		{
			Log.Write("---> OnStart");
			// In service mode, StartFunc is handed to ResourceCounter.StartThread rather than
			// called directly as it is in window mode.
			ResourceCounter.StartThread(new System.Threading.ThreadStart(StartFunc));
			Log.Write("<--- OnStart");
		}
		#endregion

		#region OnStop() {...}

		protected override void OnStop()
		{
			StopFunc();
		}
		#endregion

		#region static void form_Closed(object sender, EventArgs e) {...}
		private static void form_Closed(object sender, EventArgs e)
		{
			StopFunc();
		}
		#endregion

	}
	#endregion
}
