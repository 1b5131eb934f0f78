/*
 * Acts as the single query handler for the TCP listener and sends video conference messages to
 * every open connection. The static constructor builds the shared instance. The host then passes
 * it the TCP protocol object through SetTcpManager, which must happen before any message is sent.
 */
using System;
using System.Collections;
using lanvaria.Service;
using lanvaria.Service.FaceTime;
using lanvaria.Tcp;

namespace lanvaria.VideoConf
{
    public class QueryServer: FaceTimeManagerLocal
    {
        #region QueryServer Private props

        private static QueryServer m_Manager = null;
        private TcpSocketProtocol m_Net = null;

        #endregion // QueryServer Private props


        public static QueryServer Manager
        {
            get { return QueryServer.m_Manager; }
        }

        /// <summary>
        /// Runs once, on the first use of the class, which in StartFunc is the read of Manager. It
        /// moves the working directory to the program folder so that relative paths resolve there,
        /// and starts the global timer before it creates the instance.
        /// </summary>
        static QueryServer()
        {
            lanvaria.LogServer.Log.Write("Starting FaceTime server");
            System.Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            GlobalTimer.Init();

            m_Manager = new QueryServer();
        }
        public QueryServer()
            : base(false)
        {

        }

        public void SetTcpManager(TcpSocketProtocol tcp)
        {
            m_Net = tcp;
        }

        /// <summary>
        /// Makes one one-way OnServerEvent call per connection that the protocol object lists at
        /// that moment, and every call reuses the same three-item parameter array.
        /// </summary>
        protected override void VideoConf_SendMessage(string conferenceId, string userId, string message)
        {
            object[] parameters = new object[] { conferenceId, userId, message };
            string method = "OnServerEvent";

            ArrayList conns = m_Net.GetConnections();

            for (int i = 0; i < conns.Count; i++)
            {
                COkTcpConnection conn = conns[i] as COkTcpConnection;
                m_Net.ExecRemoteMethod_OneWay(method, parameters, conn);
            }
        }

        public override void Init()
        {
            base.Init();
        }

        #region FaceTimeManagerLocal members

        public override EFacetimeManagerType Type
        {
            get { return EFacetimeManagerType.VideoConfSrv; }
        }

        public override bool Check()
        {
            return true;
        }

        #endregion
    }
}
