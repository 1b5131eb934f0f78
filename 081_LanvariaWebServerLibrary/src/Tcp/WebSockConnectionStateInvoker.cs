/*
 * Callback type that takes one CWebSockConnection and returns nothing.
 */
namespace Lanvaria.WebServerLibrary.Tcp
{
    using Lanvaria.WebServerLibrary.Tcp.WebSocket;

    public delegate void WebSockConnectionStateInvoker(CWebSockConnection conn);
}
