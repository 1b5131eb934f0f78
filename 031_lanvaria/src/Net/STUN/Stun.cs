using System;
using System.Net;
using System.Net.Sockets;
using lanvaria.Net.STUN.Client;

namespace lanvaria.Net.STUN {
    /// <summary>
    ///     https://ru.wikipedia.org/wiki/STUN
    ///     STUN (англ. Session Traversal Utilities for NAT)
    ///     — сетевой протокол, позволяющий клиенту в сети,
    ///     (работающему за устройством NAT), узнать его общедоступный IP-адрес.
    ///     STUN работает на прикладном уровне стэка TCP/IP.
    ///     Протокол описан в RFC 3489.
    ///     Принцип STUN в предоставлении публичной (выделенной) UDP-связи
    ///     между двумя клиентами, находящимися за маршрутизаторами.
    /// </summary>
    public class Stun {
    #region Methods
        public IPAddress GetExternalIp(string serverdomain, ushort serverport) {
            return internal_GetExternalIp(serverdomain, serverport);
        }

        public IPAddress GetExternalIp(string serverdomain) {
            // 3478 is the standard STUN port, used when the caller gives none.
            return internal_GetExternalIp(serverdomain, 3478);
        }

        private IPAddress internal_GetExternalIp(string serverdomain, ushort serverport) {
            try {
                // The socket is IPv4 only.
                Socket udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Port 0 lets the OS pick a free local port for the query.
                udpSocket.Bind(new IPEndPoint(IPAddress.Any, 0));
                STUN_Result result = STUN_Client.Query(
                    serverdomain,
                    serverport,
                    udpSocket);
                if (result.NetType != STUN_NetType.UdpBlocked) {
                    return result.PublicEndPoint.Address;
                } else {
                    return IPAddress.None;
                }
            } catch (Exception) {
                // Any exception also yields IPAddress.None, so callers cannot tell a failure from
                // blocked UDP.
                return IPAddress.None;
            }
        }
    #endregion
    }
}
