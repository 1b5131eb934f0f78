/*
 * Network layer under the transactions: after Init it listens on local endpoints added with
 * AddTransport and dropped with RemoveTransport. It sends a whole SipMessage, or raw bytes between
 * a chosen local and remote endpoint while reporting the send duration. It hands received messages
 * to its TransportUser and answers local-address and host-resolution queries.
 */
using Lanvaria.SipStack.Protocol;
using System.Net;

namespace Lanvaria.SipStack.Transport
{
    public interface ITransportManager
    {
        bool Init();
        void Dispose();
        ITransportUser TransportUser { get; set; }
        bool SendMessage(SipMessage msg);
        bool SendMessage(byte[] msg, IPEndPoint localEndpoint, IPEndPoint remoteEndpoint, out double duration);
        /// <summary>
        /// добавляет слушающий транспорт на один из локальных интерфейсов
        /// </summary>
        /// <param name="localInterface"></param>
        /// <returns></returns>
        bool AddTransport(System.Net.IPEndPoint localInterface);
        void RemoveTransport(System.Net.IPEndPoint localInterface);
        System.Net.IPAddress[] GetLocalAddresses();
        System.Net.IPAddress GetBestLocalAddress(IPAddress destination);
        bool IsLocalAddress(IPAddress ipAddr);
        bool IsLocalAddress(string ipAddr);
        IPAddress[] Resolve(string host, int timeout = -1);
    }
}
