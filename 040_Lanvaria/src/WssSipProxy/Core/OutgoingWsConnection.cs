/*
 * Opens a client WebSocket to a URL and connects it to the shared connection logic. ConnectAsync
 * checks the URL and posts the work to the actor, where the socket is built and its events are
 * wired. The result of the connection arrives later through the base class's open, close and error
 * handlers.
 */
using System;
using System.Threading.Tasks;

using Lanvaria.Common.Logging;
using Lanvaria.Common.Threading;

using WebSocketSharp;

namespace Lanvaria.WssSipProxy.Core
{
    class OutgoingWsConnection : WsConnectionBase
    {
        #region constructor/destructor

        public OutgoingWsConnection(string id, IWsConnectionEventHandler eventHandler, ILog log) : base(id, eventHandler, log)
        {
        }

        #endregion

        #region public

        public Task<bool> ConnectAsync(string url, params string[] protocols)
        {
            if (string.IsNullOrEmpty(url)) { throw new ArgumentNullException("url"); }
            return m_Actor.Post<bool>(() => Actor_Connect(url, protocols));
        }

        #endregion

        #region Actor methods

        private bool Actor_Connect(string url, params string[] protocols)
        {
            try
            {
                m_Log.Write("OutgoingWsConnection.Actor_Connect -- url: '{0}' ...", url);

                // Only one socket at a time. If one exists, the call does nothing and still
                // returns true. After a close clears it, a new one can be created.
                if (m_WebSocket == null)
                {
                    m_WebSocket = new WebSocket(url, protocols);
                    m_WebSocket.Log.Level = WebSocketSharp.LogLevel.Error;
                    m_WebSocket.Log.Output = WebSocketLog;

                    m_WebSocket.OnOpen += WebSocket_OnOpen;
                    m_WebSocket.OnClose += WebSocket_OnClose;
                    m_WebSocket.OnError += WebSocket_OnError;
                    m_WebSocket.OnMessage += WebSocket_OnMessage;

                    // Handlers are attached before connecting so that no event is missed. True
                    // only means the attempt started, not that the socket opened.
                    m_WebSocket.ConnectAsync();
                }

                m_Log.Write("OutgoingWsConnection.Actor_Connect -- ok.");
                return true;

            }
            catch (Exception e)
            {
                m_Log.Error("OutgoingWsConnection.Actor_Connect -- {0}", e);
            }
            return false;
        }

        #endregion
    }
}
