/*
 * Runs WebSocket connections on top of BinaryTcpProtocol, as client or server, for the v75/v76
 * marker-framed dialects and the v7/v8/v13 header-framed dialects. Socket readers call Read, which
 * hands the bytes to Read_V76 or Read_V8. Each complete payload is processed on its own thread
 * through QueryPerformFunc and PerformIncomingMessage. There it is parsed as JSON or XML and
 * either absorbed as a "multipart" envelope or raised through OnIncomingMessage. Outgoing objects
 * are serialized by SendMessage and then sent directly or through a shared ThreadedQueue, framed
 * by Send_V76 or Send_V8, and written by SendPacket under a lock on the socket. A global timer
 * calls Timer_Tick, which drops stale multipart collectors and raises OnTimer.
 */
using lanvaria.LogServer;
using lanvaria.Tcp.WebSocket;
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp
{
    /// <summary>
    /// Per-connection state lives in CWebSockConnection: the partial-data queue, FragmentedMessage,
    /// MultipartCollectors and the Started flag. This class holds only defaults, shared settings
    /// and the single send queue used by all connections.
    /// </summary>
    public class WebSockProtocol : BinaryTcpProtocol
    {
        /// <summary>
        /// Version used by HandshakeAsClient and copied onto client connections. Server connections
        /// take the version the peer reports instead.
        /// </summary>
        protected EWebSocketProtoVersion m_WSVer = EWebSocketProtoVersion.v75;
        /// <summary>
        /// Applied only to client connections. Server connections derive their format from the
        /// negotiated subprotocol name.
        /// </summary>
        protected EWebSocketFormat m_WSFormat = EWebSocketFormat.JSON;
        /// <summary>
        /// Sent in client handshakes and copied into client connections as their WSProto.
        /// </summary>
        protected string m_WSProto = "";
        /// <summary>
        /// When false, oversize messages are never split. Send_V76 then throws once the framed size
        /// exceeds m_MaxPackSize, and Send_V8 sends a single frame of any length.
        /// </summary>
        protected bool m_UseMultiframe = true;
        /// <summary>
        /// Passed to every accepted connection as-is, unless it implements ITcpConnectionFabrique.
        /// In that case TcpConnectionFunc asks it for a separate object per socket.
        /// </summary>
        protected object m_QueryHandlerObject;
        protected bool m_UseJsonIndents;
        protected bool m_UseJsonUhex;
        /// <summary>
        /// Shared by all connections. Each entry is an object[] of {text, connection} that the
        /// worker hands to SendQueueFunc.
        /// </summary>
        protected ThreadedQueue m_SendQueue;
        /// <summary>
        /// Read on sending threads and changed by the UseQueuedSend setter, hence volatile.
        /// </summary>
        protected volatile bool m_UseQueuedSend = false;

        /// <summary>
        /// Never used directly for a handshake: each handshake takes a GetCopy of it, or a new
        /// CHttpAuth when it is null.
        /// </summary>
        protected CHttpAuth m_AuthMode;

        public WebSockProtocol()
        {
            m_ConfigS = "WSTCP";

            // Timer_Tick is registered with this instance as the key, so the finalizer can stop it
            // by passing the same object.
            MethodInvokerSimple d = new MethodInvokerSimple(Timer_Tick);
            GlobalTimer.StartTimer(this, (double)10000, d, false);

            // Queued messages are sent from the queue's own worker via SendQueueFunc, not on the
            // caller's thread.
            MethodInvokerObject d2 = SendQueueFunc;
            m_SendQueue = new ThreadedQueue(d2);
            m_SendQueue.SetLogInfo("WebSockProto", "", false);

            // Snapshots the global JSON parser settings at construction. Later changes to
            // ParserJSON defaults do not affect this instance unless the properties are set.
            m_UseJsonIndents = ParserJSON.UseIndents;
            m_UseJsonUhex = ParserJSON.UseUnicodeEscape;
        }

        ~WebSockProtocol()
        {
            // Unregisters the timer started in the constructor.
            GlobalTimer.StopTimer(this);
        }

        public EWebSocketProtoVersion WSVer { get => m_WSVer; set => m_WSVer = value; }
        public EWebSocketFormat WSFormat { get => m_WSFormat; set => m_WSFormat = value; }
        public string WSProto { get => m_WSProto; set => m_WSProto = value; }
        public bool UseMultiframe { get => m_UseMultiframe; set => m_UseMultiframe = value; }
        public bool UseJsonIndents { get => m_UseJsonIndents; set => m_UseJsonIndents = value; }
        public bool UseJsonUhex { get => m_UseJsonUhex; set => m_UseJsonUhex = value; }

        public bool UseQueuedSend
        {
            get
            {
                return m_UseQueuedSend;
            }
            set
            {
                // Turning queued sending off discards every message still waiting in the queue,
                // for all connections.
                m_UseQueuedSend = value;
                if (!m_UseQueuedSend)
                {
                    m_SendQueue.ClearQueue();
                }
            }
        }

        public CHttpAuth AuthMode { get => m_AuthMode; set => m_AuthMode = value; }

        /// <summary>
        /// Raised with the parsed object, the raw text and the connection, after any multipart
        /// envelope has been absorbed.
        /// </summary>
        public event IncomingWebSockMessageInvoker OnIncomingMessage;

        /// <summary>
        /// Raised synchronously inside CreateConnection after a successful handshake, before the
        /// connection is returned to the base class.
        /// </summary>
        public event WebSockConnectionStateInvoker OnConnectionEstablished;

        /// <summary>
        /// Raised from OnFinal on a separate thread, after the connection has been marked not
        /// Started.
        /// </summary>
        public event WebSockConnectionStateInvoker OnConnectionLost;

        /// <summary>
        /// Raised from Timer_Tick after the multipart cleanup pass.
        /// </summary>
        public event MethodInvokerSimple OnTimer;

        /// <summary>
        /// Chooses the handshake routine from m_WSVer. v75 uses Init1 and v76 uses Init2, while v7,
        /// v8 and v13 share Init3 and differ only in the version string. An enum value outside
        /// these cases leaves r false, so CreateConnection rejects the socket.
        /// </summary>
        protected bool HandshakeAsClient(Socket sock, CHttpConnectionInfo hconn)
        {
            bool r = false;

            CHttpAuth auth = (m_AuthMode != null) ? m_AuthMode.GetCopy() : new CHttpAuth();

            switch (m_WSVer)
            {
                case EWebSocketProtoVersion.v75:
                    r = m_TCP.Sock_WebSock_Init1(sock, hconn, 10000, m_WSProto, auth);
                    break;

                case EWebSocketProtoVersion.v76:
                    r = m_TCP.Sock_WebSock_Init2(sock, hconn, 10000, m_WSProto, auth);            
                    break;

                case EWebSocketProtoVersion.v7:
                    r = m_TCP.Sock_WebSock_Init3(sock, hconn, 10000, m_WSProto, auth, "7");
                    break;

                case EWebSocketProtoVersion.v8:
                    r = m_TCP.Sock_WebSock_Init3(sock, hconn, 10000, m_WSProto, auth, "8");
                    break;

                case EWebSocketProtoVersion.v13rfc:
                    r = m_TCP.Sock_WebSock_Init3(sock, hconn, 10000, m_WSProto, auth, "13");
                    break;
            }

            return r;
        }

        /// <summary>
        /// Waits for the peer's opening handshake and receives the negotiated protocol and version
        /// string through the ref parameters. A null protos array is passed as the list of
        /// acceptable subprotocols.
        /// </summary>
        protected virtual bool HandshakeAsServer(Socket sock, ref string wsver, ref string proto)
        {
            string[] protos = null;

            CHttpAuth auth = (m_AuthMode != null) ? m_AuthMode.GetCopy() : new CHttpAuth();

            bool r = m_TCP.Sock_WebSock_WaitForInit(sock, 10000, protos, ref proto, ref wsver, auth);

            int repeatCounter = 0;
            // A failure reported as "repeathandshake" is retried. The check happens before each
            // retry: counter values 0 through 3 pass, so there are at most four retries after the
            // first attempt. On the fifth failure the socket is closed and false is returned.
            while (!r && wsver == "repeathandshake")
            {
                if (repeatCounter++ > 3)
                {
                    m_TCP.SocketGracefulClosing1(sock);
                    break;
                }
                r = m_TCP.Sock_WebSock_WaitForInit(sock, 10000, protos, ref proto, ref wsver, m_AuthMode);
            }

            return r;
        }

        /// <summary>
        /// WebSocket frames have variable-length headers and are parsed in Read_V76 and Read_V8, so
        /// the fixed-header path of the base class never matches.
        /// </summary>
        protected override bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize)
        {
            return false; //not used for WebSocket
        }

        /// <summary>
        /// Left empty because Read_V76 and Read_V8 deliver payloads to QueryPerformFunc themselves.
        /// </summary>
        protected override void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
        {
        }

        protected override void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
        {
        }

        /// <summary>
        /// Handles an accepted socket. A factory handler yields a fresh object keyed by the socket
        /// handle value. If StartHandleConnection returns null, whichever object was passed is
        /// disposed when it implements IDisposable.
        /// </summary>
        protected override void TcpConnectionFunc(Socket sock)
        {
            object queryhandler = m_QueryHandlerObject;

            ITcpConnectionFabrique facrique = m_QueryHandlerObject as ITcpConnectionFabrique;
            if (facrique != null)
            {
                int id = sock.Handle.ToInt32();
                queryhandler = facrique.CreateObject(id);
            }

            CBinaryTcpConnection conn = StartHandleConnection(sock, false, null, queryhandler);

            if (conn == null && queryhandler is IDisposable)
            {
                (queryhandler as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// Builds the connection object and runs the handshake for its role. A failed handshake
        /// returns null, and the caller treats that as no connection.
        /// </summary>
        protected override CBinaryTcpConnection CreateConnection(Socket sock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler)
        {
            CWebSockConnection conn = new CWebSockConnection();
            conn.QueryObject = queryhandler;
            conn.ProtoManager = this;
            conn.RemoteEP = sock.RemoteEndPoint as IPEndPoint;
            conn.sock = sock;
            conn.IsMyConnection = myconnection;
            // Seeds the activity tick, which QueryPerformFunc later refreshes on each incoming
            // message.
            conn.LastMessageTick = (uint)Environment.TickCount;

            if (myconnection) //client
            {
                // Client side: the connection takes its version, subprotocol and format from this
                // protocol's settings.
                bool success = HandshakeAsClient(sock, hconn);
                if (!success)
                {
                    return null;
                }

                conn.WSProto = m_WSProto;
                conn.WSVer = m_WSVer;
                conn.WSFormat = m_WSFormat;
                conn.WSProtoVer = 0;
                conn.Started = true;
            }
            else //server
            {
                string wsver = "", proto = "";
                bool success = HandshakeAsServer(sock, ref wsver, ref proto);
                if (!success)
                {
                    return null;
                }

                string format = "";
                // The format is picked by case-insensitive substring, with "json" tested first. A
                // subprotocol such as "chat.JSON.v1" gives JSON, and one containing both words
                // still gives JSON. If neither word appears, the switch below leaves WSFormat at
                // the connection's own default.
                if (proto.ToLower().IndexOf("json") >= 0)
                {
                    format = "json";
                }
                else if (proto.ToLower().IndexOf("xml") >= 0)
                {
                    format = "xml";
                }

                // The server handshake reports versions as two-digit strings, hence "07" and "08".
                // Any other string leaves WSVer unassigned.
                switch (wsver)
                {
                    case "75": conn.WSVer = EWebSocketProtoVersion.v75; break;
                    case "76": conn.WSVer = EWebSocketProtoVersion.v76; break;
                    case "07": conn.WSVer = EWebSocketProtoVersion.v7; break;
                    case "08": conn.WSVer = EWebSocketProtoVersion.v8; break;
                    case "13": conn.WSVer = EWebSocketProtoVersion.v13rfc; break;
                }
                conn.WSProto = proto;
                conn.WSProtoVer = 0;

                switch (format)
                {
                    case "json": conn.WSFormat = EWebSocketFormat.JSON; break;
                    case "xml": conn.WSFormat = EWebSocketFormat.XML; break;
                }
                conn.Started = true;
            }

            if ((OnConnectionEstablished != null))
            {
                // Runs on the handshake thread. A slow handler delays registration of the
                // connection.
                OnConnectionEstablished(conn);
            }

            return conn;
        }

        protected override void SockFinal(Socket sock, CBinaryTcpConnection conn, lanvaria.Tcp.TcpConnection tcp, System.Collections.ArrayList socksXX, System.Collections.Hashtable connsXX, System.Collections.Hashtable datasXX)
        {
            CWebSockConnection wsconn = conn as CWebSockConnection;
            // Clearing Started first makes SendMessage and SendDirect refuse new sends while the
            // base class tears the socket down.
            wsconn.Started = false;

            base.SockFinal(sock, conn, tcp, socksXX, connsXX, datasXX);

            CommonHandler f = OnFinal;
            object[] param = new object[] { conn };
            // OnFinal runs on its own thread, so connection-lost handlers do not block socket
            // cleanup.
            ResourceCounter.StartThread(f, param);
        }

        /// <summary>
        /// Same teardown order as SockFinal, for the case where a single reader thread ends.
        /// </summary>
        protected override void SockSingleReaderThreadFinal(CBinaryTcpConnection conn, object threadinfo)
        {
            CWebSockConnection wsconn = conn as CWebSockConnection;
            wsconn.Started = false;

            base.SockSingleReaderThreadFinal(conn, threadinfo);

            CommonHandler f = OnFinal;
            object[] param = new object[] { conn };
            ResourceCounter.StartThread(f, param);
        }

        /// <summary>
        /// The shared send queue is cleared only when no connections remain, because entries for
        /// other live connections may still be waiting. The connection's unfinished multipart
        /// messages are discarded before OnConnectionLost is raised.
        /// </summary>
        private void OnFinal(object[] param)
        {
            CWebSockConnection conn = param[0] as CWebSockConnection;

            lock (m_Connections.SyncRoot)
            {
                if (m_Connections.Count == 0)
                {
                    m_SendQueue.ClearQueue();
                }
            }
            lock (conn.MultipartCollectors.SyncRoot)
            {
                conn.MultipartCollectors.Clear();
            }

            if ((OnConnectionLost != null))
            {
                OnConnectionLost(conn);
            }
        }

        protected override EReadResult ReadSockFuncSingle(Socket sock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue)
        {
            // The single-reader path gets a fresh statistics object on every call, while the
            // multi-reader path accumulates into the caller's.
            CReadStat stat = new CReadStat();
            return Read(sock, conn, threadinfo, dqueue, stat);
        }

        protected override EReadResult ReadSockFuncMulti(Socket sock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
        {
            return Read(sock, conn, threadinfo, dqueue, stat);
        }

        protected EReadResult Read(Socket sock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
        {
            // Reads exactly the number of bytes the socket reports as available. Zero received
            // bytes ends the read with EReadResult.Return.
            int avail = sock.Available;
            byte[] bytes = new byte[avail];
            int receivedlen = sock.Receive(bytes, 0, avail, SocketFlags.None);
            stat.readbytes += (uint)receivedlen;
            if (receivedlen == 0)
            {
                if (m_LogDebug)
                {
                    TcpLog.Write(("@<--- 0 received"));
                }

                return EReadResult.Return;
            }
            if (m_LogDebug)
            {
                TcpLog.Write(string.Format("## read {0} bytes, available {1}", receivedlen, avail));
            }

            CWebSockConnection wsconn = conn as CWebSockConnection;

            // The handshake version chooses the framing. A version outside these cases yields
            // EReadResult.None and the bytes are dropped.
            switch (wsconn.WSVer)
            {
                case EWebSocketProtoVersion.v75:
                case EWebSocketProtoVersion.v76:
                    return Read_V76(bytes, receivedlen, wsconn, dqueue, stat);

                case EWebSocketProtoVersion.v7:
                case EWebSocketProtoVersion.v8:
                case EWebSocketProtoVersion.v13rfc:
                    return Read_V8(bytes, receivedlen, wsconn, dqueue, stat);
            }

            return EReadResult.None;
        }

        /// <summary>
        /// Splits marker-framed data: 0x00 starts a message and 0xFF ends it. c1 is the latest
        /// start, c2 the end just found, and c3 records that any end was seen. For example, the
        /// chunk [0,'h','i',255] gives c1=0 and c2=3, so messagelen = 3-0-1 = 2 and the payload is
        /// "hi". dqueue holds the pieces of a message that spans several reads, and
        /// internal_CurrentDataLen holds their total length.
        /// </summary>
        private EReadResult Read_V76(byte[] bytes, int readlen, CWebSockConnection conn, Queue dqueue, CReadStat stat)
        {
            int c1 = -1; //found start
            int c2 = -1;
            int c3 = -1; //found end

            for (int i = 0; i < readlen; i++)
            {
                byte b = bytes[i];
                switch (b)
                {
                    case 0:
                        c1 = i;
                        // A new start marker discards any unfinished message buffered from earlier
                        // reads.
                        dqueue.Clear(); conn.internal_CurrentDataLen = 0;
                        break;

                    case 255:
                        c2 = i;
                        c3 = i;

                        byte[] readmessage = null;
                        // The start marker is in this chunk, so the payload lies between the two
                        // markers. Otherwise the message began in an earlier read and is rebuilt
                        // from the queued pieces.
                        if (c1 >= 0)
                        {
                            int messagelen = c2 - c1 - 1;
                            readmessage = new byte[messagelen];
                            Array.Copy(bytes, c1 + 1, readmessage, 0, messagelen);
                            dqueue.Clear(); conn.internal_CurrentDataLen = 0;
                        }
                        else if (dqueue.Count > 0)
                        {
                            //found end of packet, get all partial data stored and compile them
                            int messagelen = conn.internal_CurrentDataLen + c2;
                            readmessage = new byte[messagelen];
                            int t = 0;
                            int count = dqueue.Count;
                            for (int j = 0; j < count; j++)
                            {
                                CPartialData partialdata = dqueue.Dequeue() as CPartialData;
                                conn.internal_CurrentDataLen -= partialdata.data.Length;
                                byte[] partialmessage = partialdata.data;
                                int partuialmessagelen = partialmessage.Length;
                                Array.Copy(partialmessage, 0, readmessage, t, partuialmessagelen);
                                t += partuialmessagelen;
                            }
                            Array.Copy(bytes, 0, readmessage, t, c2);
                        }

                        stat.readpackets++;

                        // State is reset after every end marker, so a later 0x00 in the same chunk
                        // begins a fresh message.
                        dqueue.Clear(); conn.internal_CurrentDataLen = 0; c1 = -1; c2 = -1; //seed

                        //no more processing of received bytes (we cannot mix up two and more packet's data to prevent security aspects)
                        if (readmessage != null)
                        {
                            // Each message gets its own thread, so handlers for consecutive
                            // messages may run concurrently.
                            CommonHandler f = QueryPerformFunc;
                            ResourceCounter.CThreadStartInfo tinf = new ResourceCounter.CThreadStartInfo();
                            tinf.ModuleLogPoint = "WebSockConnector";
                            tinf.Log = false;
                            tinf.InvokerAlternative = f;
                            tinf.InvokerParam = new object[] { conn.sock, conn, readmessage };
                            ResourceCounter.StartThread(tinf);
                            if (m_LogDebug)
                            {
                                TcpLog.Write(("To Performer"));
                            }
                        }
                        break;
                }
            }

            // Bytes are kept unless the chunk closed a message and opened no new one. If a start
            // is open (c1 >= 0), the bytes after it are saved: [0,'a','b'] saves 3-0-1 = 2 bytes.
            // If no marker was seen at all, the whole chunk is saved as a continuation.
            if (!(c1 == -1 && c3 != -1))
            {
                if (m_LogDebug)
                {
                    TcpLog.Write(string.Format("** found is partial. {0} bytes saved", readlen - c1 - 1));
                }

                // With c1 = -1, the else branch copies readlen bytes from index 0, which covers a
                // buffer only partly filled by Receive.
                if (c1 == -1 && bytes.Length == readlen)
                {
                    dqueue.Enqueue(new CPartialData(bytes));
                    conn.internal_CurrentDataLen += bytes.Length;
                }
                else
                {
                    int len = readlen - c1 - 1;
                    byte[] part = new byte[len];
                    Array.Copy(bytes, (c1 + 1), part, 0, len);
                    dqueue.Enqueue(new CPartialData(part));
                    conn.internal_CurrentDataLen += part.Length;
                }
            }

            return EReadResult.None;
        }

        /// <summary>
        /// The queue holds at most one CPartialData here, used as a growing buffer. New bytes are
        /// appended to it, then complete frames are cut from its front until the data runs out or a
        /// frame is incomplete.
        /// </summary>
        private EReadResult Read_V8(byte[] bytes, int readlen, CWebSockConnection conn, Queue dqueue, CReadStat stat)
        {
            if (readlen == 0)
            {
                return EReadResult.None;
            }

            // Trims the buffer to what Receive actually filled, so the length checks below measure
            // real data.
            if (readlen < bytes.Length)
            {
                byte[] readbytes = new byte[readlen];
                Array.Copy(bytes, 0, readbytes, 0, readlen);
                bytes = readbytes;
            }

            // Appends to the buffered remainder of an earlier read by rebuilding the array with
            // the new bytes at the end.
            if (dqueue.Count > 0)
            {
                CPartialData partialdata = dqueue.Peek() as CPartialData;
                byte[] storeddata = partialdata.data;
                byte[] newstoredata = new byte[storeddata.Length + bytes.Length];
                Array.Copy(storeddata, 0, newstoredata, 0, storeddata.Length);
                Array.Copy(bytes, 0, newstoredata, storeddata.Length, bytes.Length);
                partialdata.data = newstoredata;
                conn.internal_CurrentDataLen += bytes.Length;
            }
            else
            {
                dqueue.Enqueue(new CPartialData(bytes));
                conn.internal_CurrentDataLen += bytes.Length;
            }

            while (true)
            {
                if (dqueue.Count == 0)
                {
                    return EReadResult.None;
                }

                CPartialData partialdata = dqueue.Peek() as CPartialData;                
                bytes = partialdata.data;

                bool protocolerror = false;

                // minheaderlen tracks where the mask key and then the payload start, and
                // minheaderlen0 tracks the total bytes the frame needs. For a masked frame with a
                // 7-bit length of 5: minheaderlen0 = 2+5+4 = 11, and minheaderlen = 2+4 = 6, so
                // the payload is bytes 6..10.
                int minheaderlen = 2;
                int minheaderlen0 = 2;
                if (bytes.Length < minheaderlen)
                {
                    return EReadResult.None;
                }

                //parse opcode bytes
                //---------------------------------
                //b0 |0|Opcode|
                //b1 |MASK|Length|
                //---------------------------------
                int b0 = bytes[0];
                int b1 = bytes[1];

                //byte 0
                const int bit0FIN = 0x80;
                const int bit0Reserved = 0x70;
                const int bit0Opcode = 0x0f;

                //byte 1
                const int bit1Mask = 0x80;
                const int bit1Length = 0x7f;

                // Extracts the FIN bit, the three reserved bits, the 4-bit opcode, the mask flag
                // and the 7-bit length field.
                int fin = b0 & bit0FIN;
                int r = b0 & bit0Reserved;
                int opCode = b0 & bit0Opcode;

                int masked = b1 & bit1Mask;
                int byte2 = b1 & bit1Length;

                // Any reserved bit or unknown opcode shuts the socket down and stops parsing. The
                // unparsed bytes stay in the queue.
                if (r != 0)
                {
                    protocolerror = true; //reserved for protocol extensions
                }

                switch (opCode)
                {
                    case 0x00: //continuation frame
                    case 0x01: //text frame
                    case 0x02: //binary frame
                    case 0x08: //connection close
                    case 0x09: //ping
                    case 0x0A: //pong
                        break;

                    default: //reserved for protocol extensions                        
                        protocolerror = true;
                        break;
                }

                if (protocolerror)
                {
                    m_TCP.SendShutdown(conn.sock);
                    return EReadResult.None;
                }

                int payloadlen = byte2;

                // A length field of 126 means 2 extended length bytes follow, and 127 means 8. Any
                // other value is the payload length itself and is added to the total directly.
                switch (payloadlen)
                {
                    case 126:
                        minheaderlen0 += 2;
                        minheaderlen += 2;
                        break;

                    case 127:
                        minheaderlen0 += 8;
                        minheaderlen += 8;
                        break;

                    default:
                        minheaderlen0 += byte2;
                        break;
                }

                if (masked > 0)
                {
                    minheaderlen0 += 4;  //maskingkey                    
                }

                // Confirms that the extended length bytes and the mask key have arrived before
                // they are read.
                if (bytes.Length < minheaderlen0)
                {
                    return EReadResult.None;
                }

                int mask = 0;
                if (masked > 0)
                {
                    // The key is read in host byte order and turned back into bytes with GetBytes
                    // below in the same order, so masksArr repeats the key bytes exactly as they
                    // appeared on the wire.
                    mask = BitConverter.ToInt32(bytes, minheaderlen); //4 unsigned
                    minheaderlen += 4;
                }

                long realpayloadlen = 0;
                switch (payloadlen)
                {
                    // The wire length is big-endian, so the two bytes are swapped on little-endian
                    // hosts. For example, 0x01 0x00 gives 256.
                    case 126:
                        byte[] b126 = new byte[2];
                        Array.Copy(bytes, 2, b126, 0, 2);
                        if (BitConverter.IsLittleEndian)
                        {
                            byte t = b126[0];
                            b126[0] = b126[1];
                            b126[1] = t;
                        }
                        realpayloadlen = BitConverter.ToUInt16(b126, 0); //2 unsigned
                        minheaderlen0 += (int)realpayloadlen;
                        break;

                    case 127:
                        byte[] b127 = new byte[8];
                        Array.Copy(bytes, 2, b127, 0, 8);
                        // The same big-endian conversion for the 8-byte length, reversing the
                        // array in place.
                        if (BitConverter.IsLittleEndian)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                byte t2 = b127[i];
                                b127[i] = b127[7 - i];
                                b127[7 - i] = t2;
                            }
                        }
                        realpayloadlen = BitConverter.ToInt64(b127, 0); //8 unsigned
                        minheaderlen0 += (int)realpayloadlen;
                        break;

                    default:
                        realpayloadlen = payloadlen;
                        break;
                }

                // Rejects a length that would overflow the int arithmetic below, or that is
                // negative because its top bit is set, by shutting down the socket.
                if (realpayloadlen > int.MaxValue - minheaderlen || realpayloadlen < 0)
                {
                    m_TCP.SendShutdown(conn.sock);
                    return EReadResult.None;
                }

                // The frame's payload is not complete yet. The buffer is kept and parsing resumes
                // on the next read.
                if (bytes.Length < minheaderlen0)
                {
                    return EReadResult.None;
                }

                //remove proceeded data
                if (bytes.Length == minheaderlen0)
                {
                    dqueue.Dequeue();
                    conn.internal_CurrentDataLen -= partialdata.data.Length;
                }
                else
                {
                    byte[] newbytes = new byte[bytes.Length - minheaderlen0];
                    Array.Copy(bytes, minheaderlen0, newbytes, 0, newbytes.Length);
                    partialdata.data = newbytes;
                    conn.internal_CurrentDataLen -= minheaderlen0;
                }

                //take bytes
                byte[] thebytes = new byte[(int)realpayloadlen];
                Array.Copy(bytes, minheaderlen, thebytes, 0, (int)realpayloadlen);

                // On a server-side connection an unmasked frame shuts down the socket, since RFC
                // 6455 requires clients to mask every frame.
                if (!conn.IsMyConnection && masked == 0) //from client to server masking required
                {
                    m_TCP.SendShutdown(conn.sock);
                    return EReadResult.None;
                }

                if (masked > 0)
                {
                    byte[] masksArr = BitConverter.GetBytes(mask);
                    // Unmasks in place by XORing each byte with the key byte at index i mod 4.
                    for (int i = 0; i < thebytes.Length; i++)
                    {
                        thebytes[i] = (byte)(thebytes[i] ^ masksArr[i % 4]);
                    }
                }

                // Cases: FIN set with a non-zero opcode is a complete message. A non-zero opcode
                // without FIN starts a new fragment list, discarding any earlier one. Opcode 0
                // without FIN appends. Opcode 0 with FIN appends and joins the list. Non-final
                // fragments continue the loop and are not dispatched.
                if (fin > 0 && opCode != 0) //all frames completed
                {
                    //no any more fragmentation
                }
                else if (fin == 0 && opCode != 0) //incomplete frame
                {
                    conn.FragmentedMessage.Clear();
                    conn.FragmentedMessage.Add(thebytes);
                    continue;
                }
                else if (fin == 0 && opCode == 0) //next frame
                {
                    conn.FragmentedMessage.Add(thebytes);
                    continue;
                }
                else if (fin > 0 && opCode == 0) //last frame
                {
                    conn.FragmentedMessage.Add(thebytes);
                    
                    // Sums the fragment sizes, then copies the fragments in arrival order into one
                    // array.
                    int len = 0;
                    for (int i = 0; i < conn.FragmentedMessage.Count; i++)
                    {
                        byte[] msg0 = conn.FragmentedMessage[i] as byte[];
                        len += msg0.Length;
                    }

                    thebytes = new byte[len];
                    int len2 = 0;
                    for (int i = 0; i < conn.FragmentedMessage.Count; i++)
                    {
                        byte[] msg0 = conn.FragmentedMessage[i] as byte[];
                        Array.Copy(msg0, 0, thebytes, len2, msg0.Length);
                        len2 += msg0.Length;
                    }

                    conn.FragmentedMessage.Clear();
                }

                // A reassembled message still has opCode 0 here, so it reaches the default branch
                // and is dispatched like a single text or binary frame.
                switch (opCode)
                {
                    case 8: //close connection
                        // A close frame shuts the socket down and stops parsing any further
                        // buffered frames.
                        m_TCP.SendShutdown(conn.sock);
                        return EReadResult.None;

                    case 9: //ping
                        // Answers a ping with a final pong (opcode 10) carrying the same payload.
                        // The string form is used only for logging.
                        Send_V8(10, true, thebytes, Encoding.Default.GetString(thebytes), conn);
                        break;

                    case 10: //pong
                        break;

                    default:
                        if (thebytes != null)
                        {
                            // As in Read_V76, each data message is processed on its own thread,
                            // and parsing continues with the next buffered frame.
                            CommonHandler f = QueryPerformFunc;
                            ResourceCounter.CThreadStartInfo tinf = new ResourceCounter.CThreadStartInfo();
                            tinf.ModuleLogPoint = "WebSockConnector";
                            tinf.Log = false;
                            tinf.InvokerAlternative = f;
                            tinf.InvokerParam = new object[] { conn.sock, conn, thebytes };
                            ResourceCounter.StartThread(tinf);
                            if (m_LogDebug)
                            {
                                TcpLog.Write(("To Performer"));
                            }
                        }
                        break;
                }
            }
        }

        //~~~~~~~~~~~~~~~~~~~~~~~~off the read queue

        private void QueryPerformFunc(object[] param)
        {
            // Refreshes the connection's activity tick before processing the payload.
            Socket sock = param[0] as Socket;
            CWebSockConnection conn = param[1] as CWebSockConnection;
            byte[] readmessage = param[2] as byte[];

            conn.LastMessageTick = (uint)Environment.TickCount;
            PerformIncomingMessage(conn, readmessage);
        }

        /// <summary>
        /// Decodes the payload as UTF-8 and parses it with the connection's format. Any parse or
        /// handler exception is logged together with the message text and not rethrown. The logged
        /// size adds 2 to the payload length.
        /// </summary>
        private void PerformIncomingMessage(CWebSockConnection conn, byte[] bmessage)
        {
            string readmessage = System.Text.Encoding.UTF8.GetString(bmessage);

            if (m_LogPackets)
            {
                TcpLog.Write(string.Format("recv <--- {0} {1} bytes\r\n{2}", new object[] { conn.RemoteEP.ToString(), bmessage.Length + 2, readmessage }));
            }

            try
            {
                //---------------------------
                object obj = null;

                switch (conn.WSFormat)
                {
                    case EWebSocketFormat.JSON:
                        obj = ParserJSON.Parse(readmessage);
                        break;

                    case EWebSocketFormat.XML:
                        obj = ParserXML.Parse(readmessage);
                        break;

                    default:
                        // A connection with no recognised format reaches this throw, which the
                        // catch below turns into a log entry.
                        throw new Exception(string.Format("'{0}' is incorrect protocol format for websocket packets", conn.WSProto));
                }

                PerformRecvPacket(obj, readmessage, conn);
                //---------------------------
            }
            catch (Exception readException)
            {
                Log.Write(string.Format("Error reading incoming websocket message. {0}. Message was:\r\n{1}", readException.ToString(), readmessage));

                if (m_LogDebug)
                {
                    TcpLog.Write(("<- Exception"));
                }
            }
        }

        /// <summary>
        /// Multipart envelopes are absorbed here and never reach OnIncomingMessage. Their
        /// reassembled content comes back through PerformIncomingMessage as a new message.
        /// </summary>
        protected void PerformRecvPacket(object obj, string smessage, CWebSockConnection conn)
        {
            if (CheckIsMultipart(obj, smessage, conn))
            {
                return;
            }

            if ((OnIncomingMessage != null))
            {
                OnIncomingMessage(obj, smessage, conn);
            }
        }

        /// <summary>
        /// Recognises a list of at least two items whose first item is the string "multipart" and
        /// whose second is a Hashtable. It returns true only when the envelope was consumed. If a
        /// field has the wrong type or is missing and the cast throws, the error is logged and
        /// false is returned, so the raw envelope is raised as an ordinary message.
        /// </summary>
        private bool CheckIsMultipart(object obj, string message, CWebSockConnection conn)
        {
            bool isFragmented = false;

            try
            {
                IList ar = obj as IList;
                if (ar == null)
                {
                    return false;
                }

                if (ar.Count < 2)
                {
                    return false;
                }

                string c = ar[0] as string;
                if (c == null)
                {
                    return false;
                }

                switch (c)
                {
                    case ("multipart"):
                        Hashtable data = ar[1] as Hashtable;
                        if (data == null)
                        {
                            return false;
                        }

                        isFragmented = PerformRecv_Multipart(data, conn);
                        break;
                }
            }
            catch (Exception readException)
            {
                Log.Write(string.Format("Error on perform websock incoming message. {0}. Message was:\r\n{1}", readException.ToString(), message));
                return false;
            }

            return isFragmented;
        }

        /// <summary>
        /// Collects one part of a multipart message. The first part seen for a message-id creates
        /// the collector and fixes its packet count. Parts are stored by number in PacketsHash, and
        /// the message completes when the stored count equals PacketCount. For example, with
        /// packetcount 3 the parts 2, 0 and 1 can arrive in any order, and the third one triggers
        /// reassembly.
        /// </summary>
        private bool PerformRecv_Multipart(Hashtable data, CWebSockConnection conn)
        {
            string message_id = (string)data["message-id"];
            object content_type = data["content-type"];
            string content_transfer_encoding = (string)data["content-transfer-encoding"];
            string content = (string)data["content"];
            int packetcount = (int)data["packetcount"];
            int packetnumber = (int)data["packetnumber"];

            // Parts with impossible counts or numbers are dropped. Returning true still marks them
            // as consumed.
            if (packetcount <= 0 || packetnumber < 0 || packetnumber > packetcount)
            {
                //error (proceed requested 'packet count' and 'current packet number')
                return true;
            }

            uint currentTick = (uint)Environment.TickCount;

            //got packet
            //-------------------------------------------------------------
            CWSDataCollector wsdata = null;

            // The collector map is shared with OnFinal and the timer cleanup, so lookup and
            // insertion happen under its SyncRoot.
            lock (conn.MultipartCollectors.SyncRoot)
            {
                wsdata = conn.MultipartCollectors[message_id] as CWSDataCollector;

                //new
                if (wsdata == null)
                {
                    wsdata = new CWSDataCollector();
                    wsdata.MessageId = message_id;
                    wsdata.Proto = conn.WSProto;
                    wsdata.PacketCount = packetcount;
                    wsdata.TickFirstArrive = currentTick;

                    conn.MultipartCollectors[message_id] = wsdata;
                }
            }

            if (packetnumber > wsdata.PacketCount)
            {
                //error (packet number is out of the message's packet count)
                return true;
            }

            // Locking the collector serializes parts of the same message that arrive on concurrent
            // performer threads.
            lock (wsdata)
            {
            wsdata.TickLastArrive = currentTick;

            // "base64" content is decoded and "binary" content is converted with Encoding.Default.
            // Any other encoding stores nothing, so the message cannot complete and is eventually
            // removed by SeedTimeoutMultiparts.
            switch (content_transfer_encoding)
            {
                case "base64":
                    byte[] binary = Convert.FromBase64String(content);

                    wsdata.PacketsHash[packetnumber] = binary;
                    wsdata.CurrentContentLength += binary.Length;
                    break;

                case "binary":
                    byte[] binary2 = Encoding.Default.GetBytes(content);

                    wsdata.PacketsHash[packetnumber] = binary2;
                    wsdata.CurrentContentLength += binary2.Length;
                    break;
            }

            //final packet?
            if (wsdata.PacketsHash.Count == wsdata.PacketCount)
            {
                // The collector is removed from the map before reassembly, so a late duplicate
                // part starts a new collector instead of completing this one again.
                lock (conn.MultipartCollectors.SyncRoot)
                {
                    conn.MultipartCollectors.Remove(wsdata.MessageId);
                }

                byte[] totalbytes = new byte[wsdata.CurrentContentLength];

                int i1 = 0;
                // Parts are joined in order 0..PacketCount-1. A missing number is skipped, and the
                // rebuilt bytes are parsed again as one full message.
                for (int i = 0; i < wsdata.PacketCount; i++)
                {
                    byte[] partialdata = wsdata.PacketsHash[i] as byte[];
                    if (partialdata != null)
                    {
                        Array.Copy(partialdata, 0, totalbytes, i1, partialdata.Length);
                        i1 += partialdata.Length;
                    }
                }

                PerformIncomingMessage(conn, totalbytes);
            }
            }

            return true;
        }

        /// <summary>
        /// Runs at most once every 60 seconds per connection. The unsigned subtraction stays
        /// correct when TickCount wraps. A collector is removed when it has been idle for more than
        /// 60 s or is older than 180 s. For example, first part at T, last at T+50 s, checked at
        /// T+190 s: the age 190000 exceeds 180000, so it is removed.
        /// </summary>
        private void SeedTimeoutMultiparts(CWebSockConnection conn, uint nowtick)
        {
            if (nowtick - conn.MultipartLastSeedTick < 60 * 1000)
            {
                return;
            }

            conn.MultipartLastSeedTick = nowtick;

            // Iterates over a snapshot of the entries, so removing items inside the loop does not
            // disturb the enumeration.
            DictionaryEntry[] items = new DictionaryEntry[conn.MultipartCollectors.Count];
            conn.MultipartCollectors.CopyTo(items, 0);
            for (int i = 0; i < items.Length; i++)
            {
                CWSDataCollector wsdata = items[i].Value as CWSDataCollector;

                uint tickLastArrive = nowtick - wsdata.TickLastArrive;
                uint tickFirstArrive = nowtick - wsdata.TickFirstArrive;
                if (tickLastArrive > 60 * 1000 || tickFirstArrive > 180 * 1000)
                {
                    wsdata.PacketsHash.Clear();
                    wsdata.Packets = null;
                    conn.MultipartCollectors.Remove(wsdata.MessageId);
                }
            }
        }

        /// <summary>
        /// Holds the connection list lock for the whole pass, so the list cannot change while
        /// collectors are checked.
        /// </summary>
        private void SeedAllMultiparts(uint tick)
        {
            lock (m_Connections.SyncRoot)
            {
                for (int i = 0; i < m_Connections.Count; i++)
                {
                    CWebSockConnection conn = m_Connections[i] as CWebSockConnection;
                    SeedTimeoutMultiparts(conn, tick);
                }
            }
        }

        /// <summary>
        /// Splits the payload into raw chunks of m_MaxPackSize/2 bytes, each sent as a base64
        /// "multipart" envelope sharing a GUID message-id, with parts numbered from 0. With
        /// m_MaxPackSize 1000, a 1200-byte message gives (1199)/500+1 = 3 parts of 500, 500 and 200
        /// bytes. The envelopes go through SendMessage and are serialized like any other object.
        /// </summary>
        private bool SendMultipart(byte[] bmessage, CWebSockConnection conn)
        {
            Guid g = Guid.NewGuid();
            string message_id = g.ToString();

            int packetcount = (bmessage.Length - 1) / (m_MaxPackSize / 2) + 1;
            int i = 0;
            int index = 0;
            bool r = true;
            while (index < bmessage.Length)
            {
                int len = Math.Min(bmessage.Length - index, m_MaxPackSize / 2);

                //json -----
                Hashtable multipart = new Hashtable();
                multipart["message-id"] = message_id;
                multipart["packetcount"] = packetcount;
                multipart["packetnumber"] = i++;
                multipart["content-type"] = string.Format("text/{0}; charset={1}", conn.WSFormat.ToString().ToLower(), "utf-8");
                multipart["content-transfer-encoding"] = "base64";

                string content = Convert.ToBase64String(bmessage, index, len);
                multipart["content-length"] = content.Length;
                multipart["content"] = content;

                object[] o = new object[] { "multipart", multipart };
                //-------

                index += len;

                // Each part gets up to four retries, 500 ms apart. Setting StopEvent during a wait
                // aborts at once, and any part that still fails ends the send with false.
                int tries = 4;
                bool r0 = SendMessage(o, conn);
                while (!r0 && tries-- > 0)
                {
                    if (m_TCP.StopEvent.WaitOne(500, false))
                    {
                        return false;
                    }
                    r0 = SendMessage(o, conn);
                }

                r = r && r0;
                if (!r)
                {
                    return false;
                }
            }

            return r;
        }

        /// <summary>
        /// Serializes obj according to the connection's format. In queued mode the result means the
        /// message was queued, not delivered.
        /// </summary>
        public bool Send(object obj, CWebSockConnection conn)
        {
            return SendMessage(obj, conn);
        }

        /// <summary>
        /// Sends text that is already serialized. An empty string is refused. In queued mode a
        /// stopped connection is refused, and otherwise true only means the text was queued.
        /// </summary>
        public bool SendDirect(string message, CWebSockConnection conn)
        {
            if (message == "")
            {
                return false;
            }

            if (m_UseQueuedSend)
            {
                if (!conn.Started)
                {
                    return false;
                }

                m_SendQueue.RegisterMessage(new object[] { message, conn });
                return true;
            }
            else
            {
                return SendMessage(message, conn);
            }
        }

        /// <summary>
        /// The object overload: it serializes with the connection's format, then either queues the
        /// text or calls the string overload via the explicit cast. An unknown format or an empty
        /// serialization returns false.
        /// </summary>
        private bool SendMessage(object obj, CWebSockConnection conn)
        {
            string message = "";
            switch (conn.WSFormat)
            {
                case EWebSocketFormat.JSON:
                    message = lanvaria.Objects.ParserJSON.GetString(obj, m_UseJsonIndents, m_UseJsonUhex);
                    break;

                case EWebSocketFormat.XML:
                    message = lanvaria.Objects.ParserXML.GetString(obj, conn.WSProtoVer);
                    break;

                default:
                    return false;
            }
            if (message == "")
            {
                return false;
            }

            if (m_UseQueuedSend)
            {
                if (!conn.Started)
                {
                    return false;
                }

                m_SendQueue.RegisterMessage(new object[] { message, conn });
                return true;
            }
            else
            {
                return SendMessage((string)message, conn);
            }
        }

        /// <summary>
        /// Queue worker. The send result is not reported back to anyone.
        /// </summary>
        private void SendQueueFunc(object param)
        {
            object[] param2 = param as object[];
            string message = param2[0] as string;
            CWebSockConnection conn = param2[1] as CWebSockConnection;
            SendMessage(message, conn);
        }

        /// <summary>
        /// Framing entry point for both the immediate and the queued paths. A connection that is
        /// not Started refuses the send. The text is encoded as UTF-8, and v7 and later send it as
        /// one final text frame, opcode 1.
        /// </summary>
        private bool SendMessage(string smessage, CWebSockConnection conn)
        {
            if (!conn.Started)
            {
                return false;
            }

            byte[] bmessage = System.Text.Encoding.UTF8.GetBytes(smessage);

            switch (conn.WSVer)
            {
                case EWebSocketProtoVersion.v75:
                case EWebSocketProtoVersion.v76:
                    return Send_V76(bmessage, smessage, conn);

                case EWebSocketProtoVersion.v7:
                case EWebSocketProtoVersion.v8:
                case EWebSocketProtoVersion.v13rfc:
                    return Send_V8(1, true, bmessage, smessage, conn); //opcode for text is 1
            }

            return false;
        }

        private bool Send_V76(byte[] bmessage, string smessage, CWebSockConnection conn)
        {
            // Uses one 0x00…0xFF frame when the payload is below m_MaxPackSize-2 or splitting is
            // disabled. Otherwise it falls back to application-level multipart envelopes, since
            // this framing has no fragments of its own.
            if (bmessage.Length < m_MaxPackSize - 2 || !m_UseMultiframe)
            {
                //simple
                byte[] ba = new byte[bmessage.Length + 2];
                ba[0] = 0;
                ba[ba.Length - 1] = 255;
                Array.Copy(bmessage, 0, ba, 1, bmessage.Length);

                if (ba.Length > m_MaxPackSize)
                {
                    throw new BinaryTcpException(string.Format("Too much size of message for web-sock protocol: {0}, limit: {1}", ba.Length, m_MaxPackSize));
                }

                int conntries = 0;
                // Waits up to about 10 × 500 ms for the connection's socket to be assigned, and
                // gives up early when StopEvent is set.
                while (conn.sock == null)
                {
                    conntries++;
                    if (conntries > 10)
                    {
                        return false;
                    }
                    if (m_TCP.StopEvent.WaitOne(500, false))
                    {
                        return false;
                    }
                }

                bool r = SendPacket(ba, conn, 10000);
                if (m_LogPackets)
                {
                    TcpLog.Write(string.Format("send ---> {0} {1} bytes\r\n{2}", new object[] { conn.RemoteEP.ToString(), ba.Length, smessage }));
                }

                return r;
            }
            else //multipart
            {
                return SendMultipart(bmessage, conn);
            }
        }

        /// <summary>
        /// Builds one RFC-style frame, or a fragmented sequence when the payload reaches
        /// m_MaxPackSize-8 and splitting is enabled. Length encoding: below 126 the length goes in
        /// the 7-bit field. Below 65536 the field is 126 followed by two big-endian bytes, so 300
        /// becomes 126, 0x01, 0x2C. Larger lengths use 127 and eight big-endian bytes.
        /// </summary>
        private bool Send_V8(int opCode, bool isFinal, byte[] bmessage, string smessage, CWebSockConnection conn)
        {
            byte[] ba = bmessage;

            if (ba.Length < m_MaxPackSize - 8 || !m_UseMultiframe)
            {
                //parse opcode bytes
                //---------------------------------
                //b0 |0|Opcode|
                //b1 |MASK|Length|
                //---------------------------------

                byte[] opCodesPart = null;
                int dataLen = ba.Length;
                if (dataLen < 126)
                {
                    opCodesPart = new byte[2];
                    opCodesPart[1] = (byte)dataLen;
                }
                else if (dataLen < 65536)
                {
                    opCodesPart = new byte[4];
                    opCodesPart[1] = 126;
                    opCodesPart[2] = (byte)(dataLen / 256);
                    opCodesPart[3] = (byte)(dataLen % 256);
                }
                else
                {
                    opCodesPart = new byte[10];
                    opCodesPart[1] = 127;
                    long lDataLen = dataLen;

                    byte[] bDataLen8 = BitConverter.GetBytes(lDataLen);

                    if (BitConverter.IsLittleEndian)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            var t = bDataLen8[i];
                            bDataLen8[i] = bDataLen8[7 - i];
                            bDataLen8[7 - i] = t;
                        }
                    }

                    Array.Copy(bDataLen8, 0, opCodesPart, 2, 8);
                }

                // The FIN bit is set only on the last frame of a message. The opcode fills the low
                // four bits.
                byte fin = (byte)(isFinal ? 0x80 : 0x00);
                opCodesPart[0] = (byte)(opCode | fin);

                int maskVal = 0;
                int headerAddon = 0;
                // A connection this side opened is a client and must mask. It draws random 4-byte
                // keys until one is non-zero, because maskVal 0 is used below to decide whether a
                // key is written at all.
                if (conn.IsMyConnection)
                {
                    using (RandomNumberGenerator r = RandomNumberGenerator.Create())
                    {
                        byte[] maskBytes = new byte[4];
                        while (maskVal == 0)
                        {
                            r.GetBytes(maskBytes);
                            maskVal = BitConverter.ToInt32(maskBytes, 0);
                        }
                    }

                    const int bit1Mask = 0x80;
                    opCodesPart[1] = (byte)(opCodesPart[1] | bit1Mask);

                    headerAddon = 4;

                    byte[] masksArr = BitConverter.GetBytes(maskVal);
                    // The XOR is applied in place to ba, which is the caller's array, so the
                    // caller's bytes are altered.
                    for (int i = 0; i < ba.Length; i++)
                    {
                        ba[i] = (byte)(ba[i] ^ masksArr[i % 4]);
                    }
                }

                byte[] buffer = new byte[opCodesPart.Length + ba.Length + headerAddon];
                int indx = 0;
                Array.Copy(opCodesPart, 0, buffer, indx, opCodesPart.Length);
                indx += opCodesPart.Length;

                if (maskVal != 0)
                {
                    // The key bytes are written in the same GetBytes order used for the XOR, so
                    // the peer can unmask with the key exactly as it appears on the wire.
                    Array.Copy(BitConverter.GetBytes(maskVal), 0, buffer, indx, headerAddon);
                    indx += headerAddon;
                }

                Array.Copy(ba, 0, buffer, indx, ba.Length);
                indx += ba.Length;

                if (m_LogPackets)
                {
                    TcpLog.Write(string.Format("send ---> {0} {1} bytes\r\n{2}", new object[] { conn.RemoteEP.ToString(), buffer.Length, smessage }));
                }

                return SendPacket(buffer, conn, 10000);
            }
            else //multipart
            {
                bool locked = false;
                try
                {
                    // FragmentedSendLock keeps the fragments of one message from interleaving with
                    // another fragmented send on the same connection.
                    Monitor.Enter(conn.FragmentedSendLock, ref locked);

                    int i0 = 0;
                    int fragmentno = 0;
                    while (i0 < ba.Length)
                    {
                        // Fragments are at most m_MaxPackSize/2 bytes, which takes the
                        // single-frame branch in the recursive call whenever m_MaxPackSize exceeds
                        // 16. Only the first fragment carries the real opcode, and only the last
                        // has FIN. For example, 2500 bytes with m_MaxPackSize 2000 go out as 1000,
                        // 1000 and 500 bytes with opcodes 1, 0, 0. The bracketed label is used
                        // only for logging.
                        int thislen = Math.Min(ba.Length - i0, m_MaxPackSize / 2);
                        int fragmentstart = i0;
                        byte[] fragment = new byte[thislen];
                        Array.Copy(ba, i0, fragment, 0, thislen);
                        i0 += thislen;

                        int opcode0 = fragmentno == 0 ? opCode : 0x00;
                        bool isfinal = i0 == ba.Length;
                        fragmentno++;

                        bool r0 = Send_V8(opcode0, isfinal, fragment, "[Frame " + fragmentno + " (" + fragmentstart + "-" + (fragmentstart + thislen - 1) + ")]", conn);
                        if (!r0)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                finally
                {
                    if (locked)
                    {
                        Monitor.Exit(conn.FragmentedSendLock);
                    }
                }
            }
        }

        /// <summary>
        /// Locks the socket object so that concurrent senders write whole frames one after another.
        /// It waits for writability with Socket.Select, whose timeout is in microseconds, and loops
        /// until every byte is written or timeout milliseconds have passed. A partial write returns
        /// false.
        /// </summary>
        private bool SendPacket(byte[] bytes, CWebSockConnection conn, int timeout)
        {
            bool locked = false;
            Socket sock = null;

            try
            {
                // The socket is kept in a local variable so Monitor.Exit releases the same object
                // even if conn.sock is reassigned meanwhile.
                Monitor.Enter(sock = conn.sock, ref locked);
                uint tick = (uint)Environment.TickCount;
                int totalwritten = 0;
                int towrite = bytes.Length;
                while (totalwritten < towrite)
                {
                    ArrayList slist = new ArrayList();
                    slist.Add(conn.sock);
                    Socket.Select(null, slist, null, 20000);
                    if (slist.Count == 1)
                    {
                        int writed = conn.sock.Send(bytes, totalwritten, towrite - totalwritten, SocketFlags.None);
                        totalwritten += writed;
                        if (m_LogDebug)
                        {
                            TcpLog.Write(string.Format("## write {0} bytes, totalwritten {1}, towrite {2}", writed, totalwritten, towrite));
                        }
                    }

                    // The elapsed time is checked after each pass, whether or not the socket was
                    // writable. The result goes negative if the socket stays unwritable past the
                    // deadline.
                    int tickElapsed = Environment.TickCount - (int)tick;
                    if (tickElapsed > timeout)
                    {
                        break;
                    }
                }

                if (totalwritten == towrite)
                {
                    return true;
                }
                else
                {
                    if (m_LogDebug)
                    {
                        TcpLog.Write(string.Format("## write returned by timeout"));
                    }

                    return false;
                }
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(sock);
                }
            }
        }

        private void Timer_Tick()
        {
            // Called with the interval of 10000 given to GlobalTimer. One tick value is shared by
            // every connection's cleanup in the same pass.
            uint tick = (uint)Environment.TickCount;
            SeedAllMultiparts(tick);

            if ((OnTimer != null))
            {
                OnTimer();
            }
        }
    }
}
