/*
 * Hosts the video conference server either as a Windows service or, when the IsService setting is
 * "0", as a desktop application with a main form. Both modes share StartFunc, which starts
 * networking, and StopFunc, which shuts it down. As a service, OnStart and OnStop call them. As an
 * application, StartFunc runs before the form is shown, and StopFunc runs when the form closes.
 */
using System.ServiceProcess;
namespace lanvaria.VideoConf
{
    public class VideoConfService : ServiceBase
    {
        private System.ComponentModel.Container components = null;

        public VideoConfService()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }


        // The main entry point for the process
        static void Main()
        {
            // An exception that escapes startup or the message loop is logged here, and then Main
            // returns and the process ends. The inner try keeps a failing log write from throwing
            // out of Main.
            try
            {
                lanvaria.Service.GlobalTimer.Init();

                System.AppDomain domain = System.AppDomain.CurrentDomain;
                domain.UnhandledException += new System.UnhandledExceptionEventHandler(UnhandledExceptionFunc);

                // Any other value takes the service branch.
                if (Classes.AppConfiguration.AppSettings["IsService"] == "0")
                {
                    lanvaria.LogServer.Log.Write("Starting VideoConfSrv as application FW11");
                    lanvaria.LogServer.Log.Write("Performing via CLR version " + System.Environment.Version.ToString());
                    StartFunc();

                    MainForm mf = new MainForm();
                    mf.Closed += new System.EventHandler(mainform_Closed);

                    // Blocks on the form's message loop; closing the form raises mainform_Closed,
                    // which stops networking.
                    System.Windows.Forms.Application.Run(mf);
                }
                else
                {
                    lanvaria.LogServer.Log.Write("Starting VideoConfSrv as service FW11");
                    lanvaria.LogServer.Log.Write("Performing via CLR version " + System.Environment.Version.ToString());
                    ServiceBase[] ServicesToRun;
                    ServicesToRun = new ServiceBase[] { new VideoConfService() };
                    ServiceBase.Run(ServicesToRun);
                }
            }
            catch (System.Exception ex)
            {
                try
                {
                    lanvaria.LogServer.Log.Write(" Main : " + ex.ToString());
                }
                catch { }
            }
        }

        /// <summary>
        /// Logs exceptions that no code caught. A ThreadAbortException is dropped without a log
        /// entry. A non-Exception object is logged through ToString, and null args or a null object
        /// are logged with empty text. The write sits in its own try so the handler itself does not
        /// throw.
        /// </summary>
        static void UnhandledExceptionFunc(object sender, System.UnhandledExceptionEventArgs args)
        {
            string txt = "";
            System.Exception ex = null;
            if (args != null)
            {
                if (args.ExceptionObject is System.Exception)
                {
                    ex = (System.Exception)args.ExceptionObject;
                    if (ex is System.Threading.ThreadAbortException)
                    {
                        return;
                    }
                    txt = ex.ToString();
                }
                else if (args.ExceptionObject != null)
                {
                    txt = args.ExceptionObject.ToString();
                }
            }

            try
            {
                lanvaria.LogServer.Log.Write("UnhandledException in domain : " + txt);
            }
            catch { }
        }

        #region Service Only members
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "VideoConfService";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
        #endregion // Service

        #region Common members
        static lanvaria.Tcp.TcpSocketProtocol m_Net = null;

        static void StartFunc()
        {
            lanvaria.LogServer.Log.Write("  --> StartFunc");

            // The port defaults to 4089. A missing or empty Port setting keeps that default, and a
            // value that int.Parse rejects, such as "abc", is swallowed and also leaves 4089. The
            // ushort cast keeps only the low 16 bits, so "70000" becomes 4464.
            int port = 4089;
            string val = System.Configuration.ConfigurationSettings.AppSettings["Port"];
            if (val == null || val == "")
            {
                val = port.ToString();
            }
            try
            {
                port = int.Parse(val);
            }
            catch { }

            // The handler, the port and QueryServer's reference are all set before StartListener,
            // so the listener starts fully wired and QueryServer can broadcast over it.
            m_Net = new lanvaria.Tcp.TcpSocketProtocol();
            m_Net.QueryHandlerObject = QueryServer.Manager;
            m_Net.ListenerPort = (ushort)port;

            QueryServer.Manager.SetTcpManager(m_Net);

            m_Net.StartListener();

            lanvaria.LogServer.Log.Write("  <-- StartFunc");
        }

        /// <summary>
        /// Stops accepting connections before closing each existing one, then clears m_Net so that
        /// a repeated call does nothing.
        /// </summary>
        static void StopFunc()
        {
            if (m_Net != null)
            {
                m_Net.StopListener();

                System.Collections.ArrayList conns = m_Net.GetConnections();
                for (int i = 0; i < conns.Count; i++)
                {
                    m_Net.StopConnection(conns[i] as lanvaria.Tcp.COkTcpConnection);
                }
                m_Net = null;
            }
        }

        protected override void OnStart(string[] args)
        {
            // Passes StartFunc as a delegate to ResourceCounter.StartThread instead of calling it
            // directly, as application mode does.
            lanvaria.Service.ResourceCounter.StartThread(new System.Threading.ThreadStart(StartFunc));
        }

        protected override void OnStop()
        {
            StopFunc();
        }

        #endregion // Common members

        static void mainform_Closed(object sender, System.EventArgs e)
        {
            StopFunc();
        }
    }
}
