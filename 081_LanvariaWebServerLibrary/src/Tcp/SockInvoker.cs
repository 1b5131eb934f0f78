/*
 * Callback type that takes a raw System.Net.Sockets.Socket and returns nothing.
 */
using System.Net.Sockets;

namespace Lanvaria.WebServerLibrary.Tcp
{
    public delegate void SockInvoker(Socket sock);
}
