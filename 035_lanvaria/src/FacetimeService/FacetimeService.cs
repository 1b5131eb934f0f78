/*
 * Runs the FaceTime query server either as a desktop application with a main form or as a Windows
 * service, depending on the "IsService" setting. Main first initializes the global timer and hooks
 * logging of unhandled exceptions, then picks a mode. In application mode the listener starts
 * immediately and stops when the form closes. In service mode the service control manager drives
 * OnStart and OnStop. The static TCP protocol field is shared by the start and stop routines:
 * StartFunc creates it and links it to QueryServer.Manager, and StopFunc shuts it down and clears
 * it.
 */
#region

using System;
using System.Collections;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;
using lanvaria.Classes;
using lanvaria.LogServer;
using lanvaria.Service;
using lanvaria.Tcp;
using Application = System.Windows.Forms.Application;
using Thread = System.Threading.Thread;

#endregion

namespace lanvaria.FacetimeService
{
    public class FacetimeService : ServiceBase
    {
        #region Fields  

        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Listener shared by the static start and stop routines. It is null before StartFunc runs
        /// and again after StopFunc.
        /// </summary>
        private static TcpSocketProtocol m_Net;
        #endregion

        public FacetimeService()
        {
            InitializeComponent();
        }

        [MTAThread]
        private static void Main()
        {
            try
            {
                //Перед обращением к таймеру надо дождаться пока проинициализируется синхронизация таймеров
                GlobalTimer.Init();

                AppDomain domain = AppDomain.CurrentDomain;
                domain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionFunc);

                // Only the exact string "0" selects application mode. Any other value runs the
                // process as a service.
                if (AppConfiguration.AppSettings["IsService"] == "0")
                {
                    Log.Write("Starting FacetimeSrv as application FW40");
                    Log.Write("Performing via CLR version " + Environment.Version);

                    // Стартуем сервер
                    StartFunc();
                    // Создаем главную форму приложения
                    MainForm mainform = new MainForm();
                    // In application mode this handler is the only place the listener gets
                    // stopped.
                    mainform.Closed += new EventHandler(mainform_Closed);
                    Application.Run(mainform);
                }
                else
                {
                    Log.Write("Starting FacetimeSrv as service FW40");
                    Log.Write("Performing via CLR version " + Environment.Version);

                    ServiceBase[] 		ServicesToRun;
                    ServicesToRun = new ServiceBase[] { new FacetimeService() }; 
                    // ServiceBase.Run blocks until the service stops, and OnStart and OnStop are
                    // invoked by the service control manager while it runs.
                    ServiceBase.Run(ServicesToRun);
                }
            }
            catch (Exception exc)
            {
                // The log call is wrapped again so that a failure in the logger itself cannot
                // escape Main.
                try
                {
                    Log.Write(" Main : " + exc.ToString());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Logs any exception that reaches the domain unhandled, except ThreadAbortException, which
        /// is silently ignored. A non-Exception object is logged through its ToString. Null args or
        /// a null object produce an empty message.
        /// </summary>
        private static void UnhandledExceptionFunc(object sender, UnhandledExceptionEventArgs args)
        {
            string strException = "";
            Exception exc = null;
            if (args != null)
            {
                if (args.ExceptionObject is Exception)
                {
                    exc = (Exception)args.ExceptionObject;
                    if (exc is System.Threading.ThreadAbortException)
                    {
                        return;
                    }
                    strException = exc.ToString();
                }
                else if (args.ExceptionObject != null)
                {
                    strException = args.ExceptionObject.ToString();
                }
            }
            try
            {
                Log.Write("UnhandledException in domain : " + strException);
            }
            catch
            {

            }
        }



        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "FacetimeService";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region StartStop routines
        /// <summary>
        /// Takes the port from the "Port" app setting and falls back to 4089 when the setting is
        /// missing or empty. A value that fails to parse also leaves 4089, because the empty catch
        /// keeps the earlier value. For example, "5000" gives 5000 and "abc" gives 4089.
        /// </summary>
        private static void StartFunc()
        {
            Log.Write("  --> StartFunc");
            int port = 4089;
            string strPortSetting = ConfigurationManager.AppSettings["Port"];
            if (strPortSetting == null || strPortSetting == "")
            {
                strPortSetting = port.ToString();
            }
            try
            {
                port = Int32.Parse(strPortSetting);
            }
            catch
            {
            }
            m_Net = new TcpSocketProtocol();
            // QueryServer.Manager handles incoming queries and is given the same protocol object
            // back so it can push events to connections. Both links are set before the listener
            // starts.
            m_Net.QueryHandlerObject = QueryServer.Manager;
            // The cast is unchecked by default, so a configured 70000 becomes 4464.
            m_Net.ListenerPort = (ushort)port;
            QueryServer.Manager.SetTcpManager(m_Net);

            m_Net.StartListener();

            Log.Write("  <-- StartFunc");
        }

        /// <summary>
        /// Stops accepting new connections first, then closes each connection still open. Clearing
        /// the field afterwards makes a second call do nothing.
        /// </summary>
        private static void StopFunc()
        {
            if (m_Net != null)
            {
                m_Net.StopListener();
                ArrayList conns = m_Net.GetConnections();
                for (int i = 0; i < conns.Count; i++)
                {
                    m_Net.StopConnection(conns[i] as COkTcpConnection);
                }
                m_Net = null;
            }
        }
        protected override void OnStart(string[] args)
        {
            // StartFunc is passed as a ThreadStart to ResourceCounter.StartThread instead of being
            // called inline.
            ResourceCounter.StartThread(new ThreadStart(StartFunc));
        }

        protected override void OnStop()
        {
            StopFunc();
        }
        private static void mainform_Closed(object sender, EventArgs e)
        {
            StopFunc();
        }
        #endregion
    }
}
