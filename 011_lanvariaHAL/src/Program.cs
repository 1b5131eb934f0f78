/*
 * Runs a phone host process that parses its arguments, loads an optional configuration file, mutes
 * every log except the debug log and starts a TCP listener wired to a Yealink remote proxy. It
 * then waits until the shared stop event is signalled or the manager reports a ping timeout, and
 * stops the proxy. In console mode the wait blocks the main thread. In application mode a hidden
 * form runs the message loop while a background thread waits and kills the process when the wait
 * ends.
 */
using System;
using System.IO;

namespace lanvaria.HAL
{
	internal static class Program
	{
		/// <summary>
		/// Shared by the manager, the form and both wait loops; signalling it ends WaitExitSync.
		/// </summary>
		static System.Threading.ManualResetEvent m_StopEvent;
		static lanvaria.Tcp.TcpRemoteManager m_SVC;
		static lanvaria.HAL.Yealink.YealinkRemoteProxy m_PROXY;

		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				m_StopEvent = new System.Threading.ManualResetEvent(false);

				lanvaria.LogServer.Log.Silent = true;
				lanvaria.LogServer.CommonLog.Silent = true;
				lanvaria.LogServer.ServiceLog.Silent = true;

				// Default port, overridden by "port=N"; a non-numeric value makes TryParse leave
				// port at 0.
				int port = 4085;
				string configname = "";

				bool console = false;
				bool application = false;
				for (int i = 0; i < args.Length; i++)
				{
					if (args[i] == "-console")
					{
						console = true;
					}
					if (args[i] == "-application")
					{
						application = true;
					}

					if (args[i].StartsWith("port="))
					{
						int.TryParse(args[i].Remove(0, "port=".Length), out port);
					}
					if (args[i].StartsWith("config="))
					{
						configname = args[i].Remove(0, "config=".Length);
					}
				}

				// An empty or missing "config=" argument falls back to the default file name, and
				// a file that does not exist is skipped without error.
				if (string.IsNullOrWhiteSpace(configname))
					configname = "lanvaria.ClientStarter4.exe.config";

				if (!string.IsNullOrWhiteSpace(configname))
				{
					var configPath = Path.Combine(Objects.LanvariaApp.StartupDirectory, configname);
					if (File.Exists(configPath))
					{
						Classes.AppConfiguration.Init(configPath);
						Classes.AppConfiguration.ResetPaths();
					}
				}

				lanvaria.LogServer.CommonLog.Silent = true;
				lanvaria.LogServer.DatabaseLog.Silent = true;
				lanvaria.LogServer.Log.Silent = true;
				lanvaria.LogServer.DatabaseTraceLog.Silent = true;
				lanvaria.LogServer.TcpLog.Silent = true;
				lanvaria.LogServer.ServiceLog.Silent = true;
				lanvaria.LogServer.WatcherLog.Silent = true;
				lanvaria.LogServer.WatcherTraceLog.Silent = true;

				// Only DebugLog stays active, and its prefix is set before its first Write.
				lanvaria.LogServer.DebugLog.Silent = false;
				lanvaria.LogServer.DebugLog.CloseLog();
				lanvaria.LogServer.DebugLog.BasePrefix = "yea_";
				lanvaria.LogServer.DebugLog.Write("PhoneHost started");

				// "-console" wins over "-application"; with neither flag the application mode is
				// used.
				if (console)
				{
					RunConsole(port);
				}
				else
				if (application)
				{
					RunApplication(port);
				}
				else
				{
					RunApplication(port);
				}
			}
			catch (Exception ee)
			{
				// Log was muted above, so it is re-enabled to record the failure.
				lanvaria.LogServer.Log.Silent = false;
				lanvaria.LogServer.Log.Write("PhoneHostService");
				lanvaria.LogServer.Log.Write(ee.ToString());
				System.Windows.Forms.MessageBox.Show(ee.ToString());
			}
		}

		private static void RunConsole(int port)
		{
			try
			{
				CreateManager(port, null);
				// Passing false stops the proxy without killing the process, and any exception
				// here is swallowed.
				WaitExitSync(false);
			}
			catch (Exception)
			{
			}
		}

		private static void RunApplication(int port)
		{
			try
			{
				AppDomain currentDomain = AppDomain.CurrentDomain;
				if (currentDomain != null)
				{
					currentDomain.UnhandledException +=
						currentDomain_UnhandledException;
				}

				var frm = new SvcForm();
				// CreateManager must run before SetCheckInvoker, because IsPingTimeout
				// dereferences m_SVC.
				CreateManager(port, frm);
				frm.RegisterMyStopEvent(m_StopEvent);
				frm.SetCheckInvoker(IsPingTimeout);
				// Started before Application.Run, which blocks until the form closes; the
				// background wait kills the process once it finishes.
				WaitExitAsync();
				System.Windows.Forms.Application.Run(frm);
			}
			catch (Exception ee)
			{
				System.Windows.Forms.MessageBox.Show(ee.ToString());
			}
		}

		internal static void CreateManager(int port, System.Windows.Forms.Form ownerform)
		{
			m_SVC = new Tcp.TcpRemoteManager();
			// With 5000 ms polling in WaitExitSync, a timeout is seen at most about 5 s after
			// IsPingTimeout turns true.
			m_SVC.SetPingTimeoutMs(60000);

			m_PROXY = new lanvaria.HAL.Yealink.YealinkRemoteProxy();
			m_SVC.StartListener(port, m_PROXY, ownerform);
			m_SVC.Ping();
			m_SVC.RegisterMyStopEvent(m_StopEvent);
		}

		static void ProxyStart()
		{
			m_PROXY.Start(false);
		}

		internal static bool IsPingTimeout()
		{
			return m_SVC.IsPingTimeout();
		}

		private static void WaitExitSync(bool killproc)
		{
			bool bExit = false;
			while (!bExit)
			{
				bool wresult = m_StopEvent.WaitOne(5000, false);
				if (wresult)
				{
					// отменяется инициатором, либо по сигналу из потока
					bExit = true;
				}
				else
				{
					// проверка пинг-таймаута
					bool asTimeout = IsPingTimeout();
					if (asTimeout)
					{
						bExit = true;
					}
				}
			}

			ExitService();
			if (killproc)
				System.Diagnostics.Process.GetCurrentProcess().Kill();
		}

		private static void WaitExitAsync()
		{
			lanvaria.Service.ResourceCounter.StartThread(WaitExitSync, new object[] { true });
		}

		private static void ExitService()
		{
			// Dereferences m_PROXY, so CreateManager must have run first.
			m_PROXY.Stop();
		}
		private static void currentDomain_UnhandledException(object sender,
			UnhandledExceptionEventArgs e)
		{
		}
	}
}
