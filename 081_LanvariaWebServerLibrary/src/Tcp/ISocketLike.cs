using System;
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
        /// Available, Handle and SetSocketOption act on the underlying socket.
        /// </summary>
        int Available { get; }
        IntPtr Handle { get; }
        void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue);

        /// <summary>
        /// Send and Receive return the number of bytes actually transferred, as with Socket.
        /// </summary>
        int Send(byte[] buffer);
        int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags);

        int Receive(byte[] buffer);
        int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags);

        EndPoint RemoteEndPoint { get; }
        EndPoint LocalEndPoint { get; }

        /// <summary>
        /// Call Shutdown before Close to end the exchange in order.
        /// </summary>
        void Shutdown(System.Net.Sockets.SocketShutdown how);
        void Close();

        Socket GetRealSocket();

        bool Connected { get; }
    }
}
