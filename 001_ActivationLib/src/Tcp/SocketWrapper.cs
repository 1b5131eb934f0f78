/*
 * Implements ISocketLike by passing every member straight to a plain, unencrypted Socket. Socket
 * flags reach the socket, and socket exceptions reach the caller instead of being turned into 0 as
 * in SSLStreamWrapper. The async results it returns are the socket's own, so EndReceive and
 * EndSend accept them unchanged. IsTls reports false.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ActivationLib.Tcp
{
    class SocketWrapper : ISocketLike
    {
        private Socket m_socket;

        public SocketWrapper(Socket socket)
        {
            m_socket = socket;
        }

        public int Available
        {
            get
            {
                return m_socket.Available;
            }
        }

        public bool Connected
        {
            get
            {
                return m_socket.Connected;
            }
        }

        public IntPtr Handle
        {
            get
            {
                return m_socket.Handle;
            }
        }

        public EndPoint RemoteEndPoint
        {
            get
            {
                return m_socket.RemoteEndPoint;
            }
        }

        public EndPoint LocalEndPoint
        {
            get
            {
                return m_socket.LocalEndPoint;
            }
        }

        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
        {
            m_socket.SetSocketOption(optionLevel, optionName, optionValue);
        }

        /// <summary>
        /// Byte counts come straight from the socket; a return of 0 means the peer closed its side.
        /// </summary>
        public int Receive(byte[] buffer)
        {
            return m_socket.Receive(buffer);
        }

        public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            return m_socket.Receive(buffer, offset, size, socketFlags);
        }

        /// <summary>
        /// Unlike SSLStreamWrapper, socket exceptions are not caught here.
        /// </summary>
        public int Send(byte[] buffer)
        {
            return m_socket.Send(buffer);
        }

        public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            return m_socket.Send(buffer, offset, size, socketFlags);
        }

        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, Object state)
        {
            return m_socket.BeginReceive(buffer, offset, size, socketFlags, callback, state);
        }

        public int EndReceive(IAsyncResult asyncResult)
        {
            return m_socket.EndReceive(asyncResult);
        }

        /// <summary>
        /// The caller's callback and state go straight to the socket, so EndSend returns the
        /// socket's own count of bytes sent rather than a recorded size.
        /// </summary>
        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, Object state)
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

        /// <summary>
        /// False marks plain TCP; GetRealSocket still gives the underlying socket just as the TLS
        /// wrapper does.
        /// </summary>
        public bool IsTls
        {
            get 
            { 
                return false;
            }
        }

        /// <summary>
        /// Gives the same value as Available, the bytes waiting on the socket.
        /// </summary>
        public long Length
        {
            get
            {
                return m_socket.Available;
            }
        }

    }
}
