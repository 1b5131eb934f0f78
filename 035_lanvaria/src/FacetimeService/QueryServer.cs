/*
 * Provides a single shared FaceTimeManagerLocal instance for the host process. The static
 * constructor logs startup, points the working directory at the application base folder,
 * initializes the global timer and then creates the instance. The host passes in its TCP protocol
 * object through SetTcpManager. Each conference message is then broadcast as a one-way
 * "OnServerEvent" call to every current connection. Check always returns true, and Type reports
 * Client.
 */
#region

using System;
using System.Collections;
using lanvaria.Service.FaceTime;
using lanvaria.Tcp;

// ReSharper disable InconsistentNaming

#endregion

namespace lanvaria.FacetimeService
{
    public class QueryServer : FaceTimeManagerLocal
    {
        private static QueryServer m_Manager;
        private TcpSocketProtocol m_Net = null;
        static QueryServer()
        {
            LogServer.Log.Write("Starting FaceTime server");

            // Makes relative paths resolve against the application folder no matter how the
            // process was launched.
            Environment.CurrentDirectory = 



                AppDomain.CurrentDomain.BaseDirectory;

            Service.GlobalTimer.Init();
            m_Manager = new QueryServer();
        }
        public QueryServer()
            : base(false)
        {
        }

        public static QueryServer Manager
        {
            get
            {
                return m_Manager;
            }
        }

        public void SetTcpManager(TcpSocketProtocol tcp)
        {
            m_Net = tcp;
        }

        /// <summary>
        /// Sends the same parameter array of conference id, user id and message once per
        /// connection. m_Net starts null, so SetTcpManager must be called before any message is
        /// sent.
        /// </summary>
        protected override void VideoConf_SendMessage(string conferenceId, string userId, string message)
        {
            string meth = "OnServerEvent";
            object[] parameters = new object[] { conferenceId, userId, message };
            ArrayList connections = m_Net.GetConnections();
            for (int i = 0; i < connections.Count; i++)
            {
                COkTcpConnection connection = (connections[i] as COkTcpConnection);
                m_Net.ExecRemoteMethod_OneWay(meth, parameters, connection);
            }
        }

        public override void Init()
        {
            base.Init();
        }

        public override EFacetimeManagerType Type
        {
            get { return EFacetimeManagerType.Client; }
        }

        public override bool Check()
        {
            return true;
        }
    }
}
