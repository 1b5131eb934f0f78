/*
 * Callback delegate types for incoming WebSocket messages, raw sockets reported by a
 * TcpSocketListener, and WebSocket connection state changes.
 */
using System.Net.Sockets;

using lanvaria.Tcp.WebSocket;

namespace lanvaria.Tcp
{
    public delegate void IncomingWebSockMessageInvoker(object obj, string smessage, CWebSockConnection conn);

    // for TCP/IP it is simple low-level
    public delegate void SockInvoker(TcpSocketListener sender, Socket sock);

    public delegate void WebSockConnectionStateInvoker(CWebSockConnection conn);
}
