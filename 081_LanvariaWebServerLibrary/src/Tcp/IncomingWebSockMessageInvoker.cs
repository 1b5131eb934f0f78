/*
 * Message callback taking a sender object, the message string and its CWebSockConnection.
 */
namespace Lanvaria.WebServerLibrary.Tcp
{
    using Lanvaria.WebServerLibrary.Tcp.WebSocket;

    public delegate void IncomingWebSockMessageInvoker(object obj, string smessage, CWebSockConnection conn);
}
