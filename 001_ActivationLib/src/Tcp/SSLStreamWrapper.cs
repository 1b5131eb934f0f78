/*
 * Adapts a connected socket and an SslStream over it to ISocketLike. Reads and writes go through
 * the encrypted stream, while connection properties, options, shutdown and the raw socket come
 * from the socket itself. The synchronous Receive and Send calls turn an IOException into a return
 * of 0. BeginSend wraps the stream's write result in an InternalAsyncResult and passes an
 * InternalAsyncState as the stream's state. EndSendAsyncResult hands that wrapper to the caller's
 * callback, and EndSend unwraps it to report the size requested. A lock on the state's LockObject
 * orders BeginSend's Setup against the completion callback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.IO;

namespace ActivationLib.Tcp
{
    internal class SSLStreamWrapper : ISocketLike
    {
        /// <summary>
        /// Size is a CInt in .NET. Can't be 0 either. At least VB chokes on this.
        /// </summary>
        public static readonly int VerySpecialConstant = -1111;

        /// <summary>
        /// Passed as the state object to SslStream.BeginWrite; Size is what EndSend reports, since
        /// EndWrite returns no byte count.
        /// </summary>
        private class InternalAsyncState
        {
            public int Size;
            public object ExtState;
            public AsyncCallback ExtAsyncCallback;
            public IAsyncResult ExtAsyncResult;
            /// <summary>
            /// Locked by BeginSend around BeginWrite and Setup, and by EndSendAsyncResult around
            /// its own Setup, so the callback cannot use the wrapper before its inner result is
            /// set.
            /// </summary>
            public Object LockObject = new Object();
            public InternalAsyncState(int size, Object basicStateObject, AsyncCallback basicAsyncCallback, InternalAsyncResult basicAsyncResult)
            {
                Size = size;
                ExtState = basicStateObject;
                ExtAsyncCallback = basicAsyncCallback;
                ExtAsyncResult = basicAsyncResult;
            }
        }

        /// <summary>
        /// Handed to BeginSend callers in place of the stream's result; AsyncState gives the
        /// caller's own state, and the wait handle and completion flags read through to the inner
        /// result, so they need Setup to have run first.
        /// </summary>
        private class InternalAsyncResult : IAsyncResult
        {
            private IAsyncResult m_BasicAsyncResult;
            private object m_UserAsynсState;

            public IAsyncResult BasicAsyncResult
            {
                get
                {
                    return m_BasicAsyncResult;
                }
            }

            public object UserAsyncState
            {
                get
                {
                    return m_UserAsynсState;
                }
            }
            public InternalAsyncResult(object statebasic) 
            {
                m_UserAsynсState = statebasic;
            }

            /// <summary>
            /// Called by both BeginSend and EndSendAsyncResult; whichever runs last sets the value.
            /// </summary>
            public void Setup(IAsyncResult arbasic)
            {
                m_BasicAsyncResult = arbasic;
            }

            public object AsyncState
            {
                get
                {
                    return m_UserAsynсState;
                }
            }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get
                {
                    return m_BasicAsyncResult.AsyncWaitHandle;
                }
            }

            public bool CompletedSynchronously
            {
                get
                {
                    return m_BasicAsyncResult.CompletedSynchronously;
                }
            }

            public bool IsCompleted
            {
                get
                {
                    return m_BasicAsyncResult.IsCompleted;
                }
            }
        }


        private Socket m_socket;
        private SslStream m_sslStream;

        public SSLStreamWrapper(Socket socket, SslStream sslStream)
        {
            m_socket = socket;
            m_sslStream = sslStream;
        }

        /// <summary>
        /// Counts raw bytes waiting on the socket, which are still encrypted, not plaintext the
        /// stream has already buffered.
        /// </summary>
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
        /// An IOException yields 0, so callers see it the same way as the end of the stream.
        /// </summary>
        public int Receive(byte[] buffer)
        {
            try
            {
                return m_sslStream.Read(buffer, 0, buffer.Length);
            }
            catch (IOException)
            {
                return 0;
            }
        }

        /// <summary>
        /// socketFlags is ignored because SslStream reads take no flags.
        /// </summary>
        public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            try
            {
                return m_sslStream.Read(buffer, offset, size);
            }
            catch (IOException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Once Write returns, the whole buffer length is reported as sent.
        /// </summary>
        public int Send(byte[] buffer)
        {
            try
            {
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

        /// <summary>
        /// Unlike BeginSend, this returns the stream's own result with the caller's callback and
        /// state passed through, so EndReceive can give it straight to EndRead; an IOException at
        /// start yields null.
        /// </summary>
        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, Object state)
        {
            try
            {
                return m_sslStream.BeginRead(buffer, offset, size, callback, state);
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// No IOException handling here, so read errors reach the caller.
        /// </summary>
        public int EndReceive(IAsyncResult asyncResult)
        {
            return m_sslStream.EndRead(asyncResult);
        }

        /// <summary>
        /// Registered with the stream only when the caller supplied a callback; it ensures the
        /// caller's callback receives the InternalAsyncResult wrapper, which the caller then passes
        /// to EndSend.
        /// </summary>
        private void EndSendAsyncResult(IAsyncResult asyncResult)
        {
            //basic IAsyncResult arrived //resend it with ext IAsyncResult
            var state = asyncResult.AsyncState as InternalAsyncState;
            if(state != null && state.ExtAsyncCallback != null)
            {
                // waits until BeginSend has finished setting up the ext IAsyncResult; a write that
                // completes synchronously runs here before that Setup, so the result is stored here too
                lock(state.LockObject)
                {
                    var extResult = state.ExtAsyncResult as InternalAsyncResult;
                    if(extResult != null)
                        extResult.Setup(asyncResult);
                }
                // Runs after the lock is released, so the caller's callback, which may call
                // EndSend, does not run while holding it.
                state.ExtAsyncCallback(state.ExtAsyncResult);
            }
        }

        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, Object state)
        {
            // With no caller callback the stream gets none either, and the caller waits on or
            // polls the returned result.
            AsyncCallback ext = null;
            if(callback != null)
                ext = EndSendAsyncResult;

            // The wrapper is created before BeginWrite so it can go into the state that the
            // callback receives.
            var rs = new InternalAsyncResult(state);
            var sendState = new InternalAsyncState(size, state, callback, rs);
            // Held across BeginWrite so that a completion callback on another thread waits at its
            // lock until rs.Setup(ar) has run.
            lock(sendState.LockObject)
            {
                var ar = m_sslStream.BeginWrite(buffer, offset, size, ext, sendState);
                rs.Setup(ar);
                return rs;
            }
            //we insert such return value for interlock scenario between socket async no return state & ssl have return state
        }

        /// <summary>
        /// For a result from BeginSend it ends the inner write and returns the recorded size; for
        /// example, BeginSend with size 512 makes EndSend return 512. Any other result is ended
        /// directly and gives VerySpecialConstant, and an IOException gives 0.
        /// </summary>
        public int EndSend(IAsyncResult asyncResult)
        {
            try
            {
                var internalAsyncResult = asyncResult as InternalAsyncResult;
                InternalAsyncState sendState = null;
                if(internalAsyncResult != null)
                {
                    m_sslStream.EndWrite(internalAsyncResult.BasicAsyncResult);
                    // The inner result's AsyncState is the InternalAsyncState that BeginSend
                    // passed to BeginWrite.
                    sendState = internalAsyncResult.BasicAsyncResult.AsyncState as InternalAsyncState;
                }
                else
                    m_sslStream.EndWrite(asyncResult);

                if(sendState != null)
                    return sendState.Size;
                else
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
            // Buffered encrypted data is flushed first so it is written before the socket is shut
            // down.
            m_sslStream.Flush();
            m_socket.Shutdown(how);
        }

        public Socket GetRealSocket()
        {
            return m_socket;
        }

        /// <summary>
        /// Always true here, while SocketWrapper returns false, so callers can tell the two apart.
        /// </summary>
        public bool IsTls
        {
            get
            {
                return true;
            }
        }

        public long Length
        {
            get
            {
                return m_socket.Available;
            }
        }
    }
}
