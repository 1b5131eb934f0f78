using System;
using System.Net;
using System.Net.Sockets;
using lanvaria.Tcp;

namespace lanvaria.Plugins
{
    /// <summary>
    /// Port probes the plugin loader makes before it starts a plugin process on a port: a port is
    /// free when a socket can be bound to it (and is released again at once).
    /// </summary>
    public static class TcpConnectionPorts
    {
        public static bool CheckCanBindPort(this TcpConnection tcp, IPAddress ip, int port)
        {
            try
            {
                using (Socket s = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    s.Bind(new IPEndPoint(ip, port));
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static bool CheckCanBindPortLoopback(this TcpConnection tcp, int port)
        {
            return CheckCanBindPort(tcp, IPAddress.Loopback, port);
        }
    }
}
