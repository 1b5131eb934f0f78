using System.Net;
using System.Net.Sockets;

namespace Lanvaria.WebServerLibrary.Tcp
{
    /// <summary>
    /// Представляет поведение подобное сокетному. Основное отличие в том что может быть выполнен поверх защищенных каналов (Tls, SSL), 
    /// или может быть реализован не только сокетами.
    /// </summary>
    public interface ISocketLike
    {
        /// <summary>
        /// Timeouts and buffer sizes mirror the Socket properties of the same names.
        /// </summary>
        int SendTimeout { get; set; }
        int ReceiveTimeout { get; set; }
        int SendBufferSize { get; set; }
        int ReceiveBufferSize { get; set; }
        /// <summary>
        /// Send and Receive return the number of bytes actually transferred, as with Socket.
        /// </summary>
        int Send(byte[] buffer);
        int Send(byte[] buffer, int offset, int size, int flags);

        int Receive(byte[] buffer);
        int Receive(byte[] buffer, int offset, int size, int flags);

        EndPoint RemoteEndPoint { get; }
        EndPoint LocalEndPoint { get; }

        System.Net.Sockets.AddressFamily AddressFamily { get; }

        /// <summary>
        /// Call Shutdown before Close to end the exchange in order.
        /// </summary>
        void Shutdown(System.Net.Sockets.SocketShutdown how);
        void Close();



        bool Connected { get; }
    }
}
