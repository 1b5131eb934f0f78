/*
 * Adapts a System.Net.Sockets.Socket to the ISocketLike interface by forwarding each member to the
 * wrapped socket. GetRealSocket hands back the wrapped socket for calls that need the real object,
 * such as Socket.Select in the send paths. The only state the wrapper adds is CustomCache, a
 * Hashtable slot that the socket itself never touches. IsTls always reports false.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;

namespace lanvaria.Tcp
{
    public class SocketWrapper : ISocketLike
    {
        Socket m_socket;
        /// <summary>
        /// Starts null and is only read or replaced through the CustomCache property.
        /// </summary>
        Hashtable custom_cache;
        public SocketWrapper(Socket socket)
        {
            m_socket = socket;
        }
        #region ISocketLike Members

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

        public Hashtable CustomCache
        {
            get
            {
                return custom_cache;
            }

            set
            {
                custom_cache = value;
            }

        }

        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
        {
            m_socket.SetSocketOption(optionLevel, optionName, optionValue);
        }

        public int Receive(byte[] buffer)
        {
            return m_socket.Receive(buffer);
        }

        public int Receive(byte[] buffer, int size, SocketFlags flags)
        {
            return m_socket.Receive(buffer, size, flags);
        }

        public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            return m_socket.Receive(buffer, offset, size, socketFlags);
        }

        /// <summary>
        /// The ref overloads never reassign the buffer; they forward to the plain overloads, so the
        /// caller's reference stays the same.
        /// </summary>
        public int Receive(ref byte[] buffer)
        {
            return Receive(buffer);
        }

        public int Receive(ref byte[] buffer, int size, SocketFlags flags)
        {
            return Receive(buffer, size, flags);
        }

        public int Receive(ref byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            return Receive(buffer, offset, size, socketFlags);
        }
        
        public int Send(byte[] buffer)
        {
            return m_socket.Send(buffer);
        }

        public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            return m_socket.Send(buffer, offset, size, socketFlags);
        }

        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
        {
            return m_socket.BeginReceive(buffer, offset, size, socketFlags, callback, state);
        }

        public int EndReceive(IAsyncResult asyncResult)
        {
            return m_socket.EndReceive(asyncResult);
        }

        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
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

        /// <summary>
        /// Exposes the wrapped socket itself; anything done to it bypasses this wrapper.
        /// </summary>
        public Socket GetRealSocket()
        {
            return m_socket;
        }

        public void Shutdown(SocketShutdown how)
        {
            m_socket.Shutdown(how);  
        }

        public bool IsTls { get { return false; } }

        /// <summary>
        /// Returns the same count as Available: the bytes already received and waiting to be read,
        /// not a total stream length.
        /// </summary>
        public long Length
        {
            get { return m_socket.Available; }
        }


        #endregion
    }
}
