/*
 * Adapts one server-side WebSocket session to the shared connection logic. The paired behavior
 * object forwards each lifecycle callback here, and each is passed to the base class handler with
 * the session's WebSocket as sender. OnOpen has to come first, because it is what gives the base
 * class its socket.
 */
using System;
using Lanvaria.Common.Logging;
using Lanvaria.Common.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Lanvaria.WssSipProxy.Core
{
    class IncomingWsConnection : WsConnectionBase
    {
        WebSocketBehaviorImplementation m_Implementation = null;

        #region constructor/destructor

        public IncomingWsConnection(
            string id, IWsConnectionEventHandler eventHandler, ILog log, WebSocketBehaviorImplementation webSocketImplementation
            )
            : base(id, eventHandler, log)
        {

            if (webSocketImplementation == null) { throw new ArgumentNullException("webSocketImplementation"); }
            m_Implementation = webSocketImplementation;
        }

        #endregion

        internal void OnOpen()
        {
            // Set directly rather than through the actor. Until this runs, sends complete with
            // false because the base class sees no socket.
            m_WebSocket = m_Implementation.Context.WebSocket;
            WebSocket_OnOpen(m_Implementation.Context.WebSocket, new EventArgs());
        }

        internal void OnMessage(MessageEventArgs e)
        {
            WebSocket_OnMessage(m_Implementation.Context.WebSocket, e);
        }

        internal void OnClose(CloseEventArgs e)
        {
            WebSocket_OnClose(m_Implementation.Context.WebSocket, e);
        }

        internal void OnError(ErrorEventArgs e)
        {
            WebSocket_OnError(m_Implementation.Context.WebSocket, e);
        }
    }
}
