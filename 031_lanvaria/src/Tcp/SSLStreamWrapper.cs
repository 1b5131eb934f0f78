/*
 * Adapts a connected Socket and the SslStream running over it to the ISocketLike interface, so
 * callers can use socket-style calls over TLS. Status queries such as Available, Connected and the
 * end points are read from the raw socket, while every read and write goes through the SslStream.
 * Most data calls turn an IOException into a 0 result (or null for BeginReceive) instead of
 * throwing. Asynchronous sends are wrapped in a private result type so that EndSend can return the
 * byte count that was passed to BeginSend.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;

namespace lanvaria.Tcp
{
    public class SSLStreamWrapper : ISocketLike
    {
        #region Constructor

        /// <summary>
        /// Keeps both objects for the wrapper's lifetime; Close later closes both, so the caller
        /// should not close them separately.
        /// </summary>
        public SSLStreamWrapper(Socket socket, SslStream sslStream)
        {
            m_socket = socket;
            m_sslStream = sslStream;
        }

        #endregion

        #region Network Members

        /// <summary>
        /// Counts raw bytes waiting on the socket, which are still encrypted, not the decrypted
        /// bytes a read would return.
        /// </summary>
        public int Available
        {
            get { return m_socket.Available; }
        }

        public bool Connected
        {
            get { return m_socket.Connected; }
        }

        public IntPtr Handle
        {
            get { return m_socket.Handle; }
        }

        public EndPoint RemoteEndPoint
        {
            get { return m_socket.RemoteEndPoint; }
        }

        public EndPoint LocalEndPoint
        {
            get { return m_socket.LocalEndPoint; }
        }

        public Hashtable CustomCache { get; set; }

        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
        {
            m_socket.SetSocketOption(optionLevel, optionName, optionValue);
        }

        public int Receive(byte[] buffer)
        {
            return Receive(buffer, 0, buffer.Length, SocketFlags.None);
        }

        public int Receive(byte[] buffer, int size, SocketFlags flags)
        {
            // Reads into the buffer from index 0; the flags argument is not passed on.
            return Receive(buffer, 0, size, SocketFlags.None);
        }

        public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            try
            {
                // Read may return fewer bytes than size, and returns 0 at the end of the stream.
                return m_sslStream.Read(buffer, offset, size);
            }
            catch (IOException)
            {
                // An IOException returns 0, the same value as a closed connection, so callers
                // cannot tell the two apart.
                return 0;
            }
        }

        /// <summary>
        /// Returned by EndSend when the result did not come from BeginSend, so no requested size is
        /// known.
        /// </summary>
        public static readonly int VerySpecialConstant = -1111;

        public int Receive(ref byte[] buffer)
        {
            return Receive(ref buffer, 0, buffer.Length, SocketFlags.None);
        }

        public int Receive(ref byte[] buffer, int size, SocketFlags flags)
        {
            return Receive(ref buffer, 0, size, SocketFlags.None);
        }

        /// <summary>
        /// When the first read fills size, reading goes on in 32 KB chunks while the socket has
        /// bytes available and Read returns more than 0, and buffer is then replaced by a new
        /// array; the return value counts bytes from all reads.
        /// </summary>
        public int Receive(ref byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            try
            {
                // The extra reads below happen only when this first read fills size exactly; a
                // short read is returned as is, and the array is left in place.
                int cur = m_sslStream.Read(buffer, offset, size);
                if (cur < size)
                    return cur;

                // Each entry holds an array, a start index and a byte count, so all the reads can
                // be joined into one array afterwards.
                ArrayList list = new ArrayList();
                int total = 0;
                list.Add(new object[] { buffer, offset, cur });
                total += cur;
                byte[] b = new byte[32 * 1024];
                // The loop stops as soon as the socket reports no pending raw bytes, or when a
                // read returns 0.
                cur = m_socket.Available > 0 ? m_sslStream.Read(b, 0, b.Length) : 0;
                while (cur > 0)
                {
                    list.Add(new object[] { b, 0, cur });
                    total += cur;
                    b = new byte[32 * 1024];
                    cur = m_socket.Available > 0 ? m_sslStream.Read(b, 0, b.Length) : 0;
                }

                // The new array keeps room for the bytes before offset, so the caller's prefix
                // survives. Example: offset 10, size 100, a first read of 100 bytes, then one
                // chunk of 500 bytes gives a 610-byte array and a return value of 600.
                buffer = new byte[offset + total];

                int pos = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    object[] parts = list[i] as object[];
                    b = parts[0] as byte[];
                    int start = (int)parts[1];
                    int cnt = (int)parts[2];
                    // Copies from index 0 and includes start. For the first entry this copies the
                    // original prefix along with the data; chunk entries have a start of 0.
                    Array.Copy(b, 0, buffer, pos, start + cnt);
                    pos += start + cnt;
                }
                return total;

            }
            catch (IOException)
            {
                return 0;
            }
        }

        public int Send(byte[] buffer)
        {
            try
            {
                // Write sends the whole buffer or throws, so the full length is reported on
                // success.
                m_sslStream.Write(buffer);
                return buffer.Length;
            }
            catch (IOException)
            {
                return 0;
            }
        }

        public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            try
            {
                m_sslStream.Write(buffer, offset, size);
                return size;
            }
            catch (IOException)
            {
                return 0;
            }
        }

        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback
            callback,
            object state)
        {
            try
            {
                // Returns null instead of throwing when BeginRead raises an IOException, so
                // callers must check for null before calling EndReceive.
                return m_sslStream.BeginRead(buffer, offset, size, callback, state);
            }
            catch (IOException)
            {
                return null;
            }
        }

        public int EndReceive(IAsyncResult asyncResult)
        {
            // Unlike the other calls, an IOException from EndRead is not caught here.
            return m_sslStream.EndRead(asyncResult);
        }

        /// <summary>
        /// Passed to BeginWrite as its state object. It carries the requested size for EndSend and
        /// the caller's callback and wrapped result for EndSendAsyncResult.
        /// </summary>
        private class InternalAsyncState
        {
            public int Size;
            public object LockObject = new object();
            public object ExtState;
            public AsyncCallback ExtAsyncCallback;
            public IAsyncResult ExtAsyncResult;

            public InternalAsyncState(int size, object basicStateObject, AsyncCallback basicAsyncCallback,
                InternalAsyncResult basicAsyncResult)
            {
                Size = size;
                ExtState = basicStateObject;
                ExtAsyncCallback = basicAsyncCallback;
                ExtAsyncResult = basicAsyncResult;
            }
        }

        // callback wrapper
        private void EndSendAsyncResult(IAsyncResult asyncResult)
        {
            InternalAsyncState iasync = asyncResult.AsyncState as InternalAsyncState;
            if (iasync != null && iasync.ExtAsyncCallback != null)
            {
                // The lock waits until BeginSend has released LockObject. A write that completes
                // synchronously runs here on BeginSend's own thread, before Setup, so the stream's
                // result is stored here too.
                lock (iasync.LockObject)
                {
                    InternalAsyncResult iares = iasync.ExtAsyncResult as InternalAsyncResult;
                    if (iares != null)
                        iares.Setup(asyncResult);
                }
                // The caller's callback receives the wrapped result rather than the stream's
                // result, so its EndSend call can get the size back.
                iasync.ExtAsyncCallback(iasync.ExtAsyncResult);
            }
        }

        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags,
            AsyncCallback callback, object state)
        {
            // With no caller callback, no wrapper is registered; istate is still passed to
            // BeginWrite, so EndSend can read the size.
            AsyncCallback newCallback = null;
            if (callback != null)
                newCallback = EndSendAsyncResult;
            InternalAsyncResult iares = new InternalAsyncResult(state);
            InternalAsyncState istate = new InternalAsyncState(size, state, callback, iares);
            // Holding the lock keeps EndSendAsyncResult on another thread from running before
            // Setup has stored the stream's result.
            lock (istate.LockObject)
            {
                IAsyncResult ares = m_sslStream.BeginWrite(buffer, offset, size, newCallback, istate);
                iares.Setup(ares);
                return iares;
            }
        }

        /// <summary>
        /// Gives the caller its own state object through AsyncState and forwards the wait handle
        /// and completion flags to the stream's result stored by Setup.
        /// </summary>
        private class InternalAsyncResult : IAsyncResult
        {
            private IAsyncResult m_BasicAsyncResult;
            private readonly object m_UserAsynсState;


            public IAsyncResult BasicAsyncResult { get { return m_BasicAsyncResult; } }

            public object UserAsyncState { get { return m_UserAsynсState; } }


            public InternalAsyncResult(object statebasic)
            {
                m_UserAsynсState = statebasic;
            }

            public void Setup(IAsyncResult arbasic)
            {
                m_BasicAsyncResult = arbasic;
            }

            #region Implementation of IAsyncResult

            public object AsyncState
            {
                get { return m_UserAsynсState; }
            }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { return m_BasicAsyncResult.AsyncWaitHandle; }
            }

            public bool CompletedSynchronously
            {
                get { return m_BasicAsyncResult.CompletedSynchronously; }
            }

            public bool IsCompleted
            {
                get { return m_BasicAsyncResult.IsCompleted; }
            }

            #endregion
        }

        public int EndSend(IAsyncResult asyncResult)
        {
            try
            {
                InternalAsyncResult iasyncres = asyncResult as InternalAsyncResult;
                InternalAsyncState istate = null;
                if (iasyncres != null)
                {
                    m_sslStream.EndWrite(iasyncres.BasicAsyncResult);
                    // The size comes from the state given to BeginWrite, not from the stream,
                    // which does not report a byte count.
                    istate = iasyncres.BasicAsyncResult.AsyncState as InternalAsyncState;
                }
                else
                {
                    m_sslStream.EndWrite(asyncResult);
                }
                if (istate != null)
                    return istate.Size;
                // Returned for a result that is not an InternalAsyncResult, since no size is known
                // for it.
                return VerySpecialConstant;
            }
            catch (IOException)
            {
                return 0;
            }
        }

        public void Close()
        {
            // The stream is closed before the socket it runs over.
            m_sslStream.Close();
            m_socket.Close();
        }

        public void Shutdown(SocketShutdown how)
        {
            // Flushes the stream before the socket is shut down, so buffered TLS data is written
            // out first.
            m_sslStream.Flush();
            m_socket.Shutdown(how);
        }

        public Socket GetRealSocket()
        {
            return m_socket;
        }

        public bool IsTls { get { return true; } }

        /// <summary>
        /// Returns the same raw socket count as Available.
        /// </summary>
        public long Length { get { return m_socket.Available; } }

        public SslStream GetStream()
        {
	        return m_sslStream;
        }

        #endregion

        #region Fields

        private readonly Socket m_socket;
        private readonly SslStream m_sslStream;

        #endregion
    }
}
