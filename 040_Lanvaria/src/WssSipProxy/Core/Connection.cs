using System;
using System.Threading.Tasks;
using Lanvaria.Common;
using Lanvaria.Common.Logging;
using WebSocketSharp;
using Lanvaria.SipStack.Protocol;

namespace Lanvaria.WssSipProxy.Core
{
    /// <summary>
    /// Интерффейс представляющий описание интерфейса ws соединения
    /// </summary>
    interface IWsConnection
    {
        /// <summary>
        /// Completes with true or false rather than faulting, so callers check the result instead
        /// of catching.
        /// </summary>
        Task<bool> SendMessageAsync( String message );

        /// <summary>
        /// Completes with a bool that tells whether the close succeeded.
        /// </summary>
        Task<bool> CloseAsync();

        /// <summary>
        /// Identifies the connection, so an event handler can tell connections apart.
        /// </summary>
        String ID
        {
            get;
        }
    }

    /// <summary>
    /// Интерфейс обработчика событий ws соединения
    /// </summary>
    interface IWsConnectionEventHandler
    {
        /// <summary>
        /// Called with the same connection object that later comes to OnMessage and OnClose.
        /// </summary>
        void OnOpen( IWsConnection connection );
        void OnMessage( IWsConnection connection, String message );
        void OnClose( IWsConnection connection );
    }
}
