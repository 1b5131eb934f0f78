/*
 * Two adapters give one ISocketLike surface, so callers can read and write without knowing whether
 * TLS is in use. SocketWrapper forwards every call straight to a plain Socket. SSLStreamWrapper
 * moves data through an SslStream layered over the socket and uses the socket only for properties,
 * options, shutdown and close. The TLS adapter turns most stream IOExceptions into a return of 0,
 * or null from BeginReceive, so a failed read or write looks like a closed connection.
 * GetRealSocket on either adapter returns the underlying Socket.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System;
using System.IO;

namespace Lanvaria.WebServerLibrary.Tcp
{
    /// <summary>
    /// Pure pass-through: each member calls the same-named Socket member with the same arguments,
    /// so results and exceptions are exactly those of Socket.
    /// </summary>
    public class SocketWrapper : ISocketLike
    {
        private Socket m_socket;
        public SocketWrapper(Socket socket)
        {
            m_socket = socket;
        }

        #region ISocketLike Members
        public int Available { get { return m_socket.Available; } }
        public bool Connected { get { return m_socket.Connected; } }
        public IntPtr Handle { get { return m_socket.Handle; } }
        public EndPoint RemoteEndPoint { get { return m_socket.RemoteEndPoint; } }
        public EndPoint LocalEndPoint { get { return m_socket.LocalEndPoint; } }

        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
        {
            m_socket.SetSocketOption(optionLevel, optionName, optionValue);
        }
        public int Receive(byte[] buffer)
        {
            return m_socket.Receive(buffer);
        }
        public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            return m_socket.Receive(buffer, offset, size, socketFlags);
        }
        public int Send(byte[] buffer)
        {
            return m_socket.Send(buffer);
        }
        public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            return m_socket.Send(buffer, offset, size, socketFlags);
        }
        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags,
            AsyncCallback callback, object state)
        {
            return m_socket.BeginReceive(buffer, offset, size, socketFlags, callback, state);
        }
        public int EndReceive(IAsyncResult asyncResult)
        {
            return m_socket.EndReceive(asyncResult);
        }
        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags,
            AsyncCallback callback, object state)
        {
            return m_socket.BeginSend(buffer, offset, size, socketFlags, callback, state);
        }
        public int EndSend(IAsyncResult asyncResult)
        {
            return m_socket.EndSend(asyncResult);
        }
        public void Close()
        {
            m_socket.Close();
        }
        public void Shutdown(SocketShutdown how)
        {
            m_socket.Shutdown(how);
        }
        public Socket GetRealSocket()
        {
            return m_socket;
        }
        #endregion
    }

    public class SSLStreamWrapper : ISocketLike
    {
        /// <summary>
        /// Returned by EndSend in place of a byte count, since SslStream.EndWrite reports none;
        /// being negative, it differs from any real count and from the 0 returned on failure.
        /// </summary>
        public static readonly int VerySpecialConstant = -1111;
        private Socket m_socket;
        private SslStream m_sslStream;
        public SSLStreamWrapper(Socket socket, SslStream sslStream)
        {
            m_socket = socket;
            m_sslStream = sslStream;

        }
        #region ISocketLike Members
        /// <summary>
        /// Read from the raw socket, so this counts encrypted bytes waiting in the kernel buffer,
        /// not decrypted data the SslStream may already hold.
        /// </summary>
        public int Available { get { return m_socket.Available; } }
        public bool Connected { get { return m_socket.Connected; } }
        public IntPtr Handle { get { return m_socket.Handle; } }
        public EndPoint RemoteEndPoint { get { return m_socket.RemoteEndPoint; } }
        public EndPoint LocalEndPoint { get { return m_socket.LocalEndPoint; } }

        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
        {
            m_socket.SetSocketOption(optionLevel, optionName, optionValue);
        }
        public int Receive(byte[] buffer)
        {
            try
            {
                // Like any Stream read, this may return fewer bytes than buffer.Length, and 0
                // means the peer ended the stream.
                var recv = m_sslStream.Read(buffer, 0, buffer.Length);

                return recv;
            }
            catch (IOException ex)
            {
                return 0;
            }
        }
        public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            try
            {
                // socketFlags is ignored here because SslStream reads take no flags.
                var recv = m_sslStream.Read(buffer, offset, size);

                return recv;
            }
            catch (IOException ex)
            {
                return 0;
            }
        }
        public int Send(byte[] buffer)
        {
            try
            {
                m_sslStream.Write(buffer);
                // Stream.Write either writes every byte or throws, so the full length is the true
                // count on success.
                return buffer.Length;
            }
            catch (IOException ex)
            {
                return 0;
            }
        }
        public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            try
            {
                m_sslStream.Write(buffer, offset, size);
                // As above, size is reported on success and socketFlags is ignored.
                return size;
            }
            catch (IOException ex)
            {
                return 0;
            }
        }
        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags,
            AsyncCallback callback, object state)
        {
            try
            {
                // On IOException the caller gets null rather than an IAsyncResult and must check
                // for it before calling EndReceive.
                return m_sslStream.BeginRead(buffer, offset, size, callback, state);
            }
            catch (IOException ex)
            {
                return null;
            }
        }
        public int EndReceive(IAsyncResult asyncResult)
        {
            // Unlike the synchronous members, EndReceive and BeginSend let stream exceptions reach
            // the caller.
            return m_sslStream.EndRead(asyncResult);
        }
        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags,
            AsyncCallback callback, object state)
        {
            return m_sslStream.BeginWrite(buffer, offset, size, callback, state);
        }
        public int EndSend(IAsyncResult asyncResult)
        {
            try
            {
                m_sslStream.EndWrite(asyncResult);
                return VerySpecialConstant; //слона в наличии не имеем. Но работает.
            }
            catch (IOException ex)
            {
                return 0;
            }
        }
        public void Close()
        {
            // Closing the SslStream also closes the NetworkStream beneath it, since the listener
            // builds it with leaveInnerStreamOpen false. That NetworkStream does not own the
            // socket, so the socket is closed explicitly as well.
            m_sslStream.Close();
            m_socket.Close();
        }
        public void Shutdown(SocketShutdown how)
        {
            // Pushes any buffered TLS output to the socket before that direction of the connection
            // is shut down.
            m_sslStream.Flush();

            m_socket.Shutdown(how);
        }
        public Socket GetRealSocket()
        {
            return m_socket;
        }
        #endregion
    }
}
