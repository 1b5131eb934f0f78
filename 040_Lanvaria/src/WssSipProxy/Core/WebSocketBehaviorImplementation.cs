/*
 * Receives the WebSocket server's lifecycle callbacks for one session and forwards each to its
 * IncomingWsConnection. That property must be set before the server raises any callback, or the
 * calls throw.
 */
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Lanvaria.WssSipProxy.Core
{
    class WebSocketBehaviorImplementation : WebSocketBehavior
    {
        public IncomingWsConnection IncomingWsConnection { get; set; }

        protected override void OnOpen()
        {
            IncomingWsConnection.OnOpen();
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            IncomingWsConnection.OnMessage(e);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            IncomingWsConnection.OnClose(e);
        }

        protected override void OnError(ErrorEventArgs e)
        {
            IncomingWsConnection.OnError(e);
        }
    }
}
