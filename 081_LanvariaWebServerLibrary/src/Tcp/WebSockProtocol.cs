/*
 * Runs WebSocket connections, as client or server, on top of the binary TCP protocol base, and
 * exchanges parsed JSON or XML objects over them. A connection is created after an HTTP upgrade
 * handshake whose protocol version picks one of two wire formats: the older 0x00…0xFF text framing
 * or the RFC-style framing with masks, lengths and opcodes. Incoming bytes are cut into messages
 * by Read_V76 or Read_V8, each message is decoded and parsed on its own thread, and
 * application-level "multipart" messages are collected per connection until complete. Outgoing
 * objects are serialized, optionally queued on a shared worker queue, framed per version and
 * written under a per-socket lock. A global timer drops stale multipart collectors and raises
 * OnTimer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Collections;
using Lanvaria.WebServerLibrary.Tcp.WebSocket;
using Lanvaria.WebServerLibrary.Tcp.Binary;
using Lanvaria.Common.Utils;
using Lanvaria.Common.ResourceManagement;

namespace Lanvaria.WebServerLibrary.Tcp
{
	/// <summary>
	/// Connections opened by this side (client) take version, subprotocol and format from the
	/// fields below. Accepted connections (server) take them from the handshake. All connections
	/// share the send queue, the timer and the event handler lists.
	/// </summary>
	public class WebSockProtocol : BinaryTcpProtocol
	{
		#region ' Fields '

		/// <summary>
		/// Static, so these trace sources are shared by every instance. Debug and per-packet output
		/// is gated by m_LogDebug and m_LogPackets from the base class.
		/// </summary>
		private static TraceSource log = new TraceSource("log");
		private static TraceSource tcpLog = new TraceSource("tcplog");

		/// <summary>
		/// Client-side settings: version, format and subprotocol are sent in the outgoing handshake
		/// and copied onto each connection this side opens.
		/// </summary>
		protected WebSocket.EWebSocketProtoVersion m_WSVer = EWebSocketProtoVersion.v75;
		protected WebSocket.EWebSocketFormat m_WSFormat = EWebSocketFormat.JSON;
		protected string m_WSProto = "";
		/// <summary>
		/// When true, messages too large for one packet are split: multipart messages for v75/v76
		/// and continuation frames for the newer versions. When false, oversized v76 messages
		/// throw.
		/// </summary>
		protected bool m_UseMultiframe = true;
		/// <summary>
		/// Handed to every new connection as its query object. If it implements
		/// ITcpConnectionFabrique, a fresh object is created per connection instead.
		/// </summary>
		protected object m_QueryHandlerObject = null;
		protected bool m_UseJsonIndents;
		protected bool m_UseJsonUhex;

		/// <summary>
		/// Single worker queue shared by all connections. Each entry is an object[] { message
		/// string, connection } and is consumed by SendQueueFunc.
		/// </summary>
		protected Lanvaria.Common.Threading.ThreadedQueue m_SendQueue;
		/// <summary>
		/// Volatile because sending threads read this while it can be toggled from another thread.
		/// </summary>
		protected volatile bool m_UseQueuedSend = false;

		/// <summary>
		/// Template credentials for handshakes. A copy is passed per handshake so one connection's
		/// handshake does not modify the shared instance.
		/// </summary>
		protected CHttpAuth m_AuthMode;
		
		#endregion './Fields '

		#region ' Events '

		/// <summary>
		/// Backing delegates for the custom events below. They are read directly when raising
		/// events and replaced atomically by the add/remove accessors.
		/// </summary>
		private IncomingWebSockMessageInvoker OnIncomingMessageHandler;
		private WebSockConnectionStateInvoker OnConnectionEstablishedHandler;
		private WebSockConnectionStateInvoker OnConnectionLostHandler;
		private MethodInvokerSimple OnTimerHandler;
		#endregion './Events '

		#region ' Properties '

		public WebSocket.EWebSocketProtoVersion WSVer
		{
			get { return m_WSVer; }
			set { m_WSVer = value; }
		}

		public WebSocket.EWebSocketFormat WSFormat
		{
			get { return m_WSFormat; }
			set { m_WSFormat = value; }
		}

		public string WSProto
		{
			get { return m_WSProto; }
			set { m_WSProto = value; }
		}

		public bool UseMultiframe
		{
			get { return m_UseMultiframe; }
			set { m_UseMultiframe = value; }
		}

		public bool UseJsonIndents
		{
			get { return m_UseJsonIndents; }
			set { m_UseJsonIndents = value; }
		}
		public bool UseJsonUhex
		{
			get { return m_UseJsonUhex; }
			set { m_UseJsonUhex = value; }
		}

		/// <summary>
		/// Turning queued sending off discards any messages still waiting in m_SendQueue. That
		/// queue is created in the constructor, so the setter relies on construction having
		/// finished.
		/// </summary>
		public bool UseQueuedSend
		{
			get
			{
				return m_UseQueuedSend;
			}
			set
			{
				m_UseQueuedSend = value;
				if (!m_UseQueuedSend)
				{
					m_SendQueue.ClearQueue();
				}
			}
		}

		public CHttpAuth AuthMode
		{
			get
			{
				return m_AuthMode;
			}
			set
			{
				m_AuthMode = value;
			}
		}		

		#endregion './Properties '

		/// <summary>
		/// Registers Timer_Tick on the global timer with an interval of 10 * 1000, keyed by this
		/// instance, and creates the shared send queue. JSON indent and unicode-escape options
		/// start from the global parser defaults and can be changed per instance afterwards.
		/// </summary>
		public WebSockProtocol(BinaryTcpProtocolConfig config) : base(config)
		{
			m_ConfigS = "WSTCP";

			MethodInvokerSimple GlobalTimerHandler = new MethodInvokerSimple(Timer_Tick);
			lanvaria.Service.GlobalTimer.StartTimer(this, 10 * 1000, GlobalTimerHandler, false);

			MethodInvokerObject Handler = new MethodInvokerObject(SendQueueFunc);
			m_SendQueue = new Common.Threading.ThreadedQueue(Handler);
			m_SendQueue.SetLogInfo("WebSockProto", "", false);


			m_UseJsonIndents = lanvaria.Objects.ParserJSON.UseIndents;
			m_UseJsonUhex = lanvaria.Objects.ParserJSON.UseUnicodeEscape;
		}


		/// <summary>
		/// Unregisters from the global timer under the same key that the constructor used.
		/// </summary>
		~WebSockProtocol()
		{
			lanvaria.Service.GlobalTimer.StopTimer(this);
		}
		
		#region ' Handlers '

		/// <summary>
		/// Lock-free subscription: the current delegate is read, combined and swapped in with
		/// CompareExchange. If another thread replaced the field in between, the loop retries so no
		/// concurrent add or remove is lost. The other three events use the same pattern.
		/// </summary>
		public event IncomingWebSockMessageInvoker OnIncomingMessage
		{
			add
			{
				IncomingWebSockMessageInvoker initialHandler, sum;
				do
				{
					initialHandler = OnIncomingMessageHandler;
					sum = (IncomingWebSockMessageInvoker)Delegate.Combine(initialHandler, value);
				}
				while (Interlocked.CompareExchange(ref OnIncomingMessageHandler, sum, initialHandler) != initialHandler);
			}
			remove
			{
				IncomingWebSockMessageInvoker initialHandler, sum;
				do
				{
					initialHandler = OnIncomingMessageHandler;
					sum = (IncomingWebSockMessageInvoker)Delegate.Remove(initialHandler, value);
				}
				while (Interlocked.CompareExchange(ref OnIncomingMessageHandler, sum, initialHandler) != initialHandler);
			}
		}

		public event WebSockConnectionStateInvoker OnConnectionEstablished
		{
			add
			{
				WebSockConnectionStateInvoker initialHandler, sum;
				do
				{
					initialHandler = OnConnectionEstablishedHandler;
					sum = (WebSockConnectionStateInvoker)Delegate.Combine(initialHandler, value);
				}
				while (Interlocked.CompareExchange(ref OnConnectionEstablishedHandler, sum, initialHandler) != initialHandler);
			}
			remove
			{
				WebSockConnectionStateInvoker initialHandler, sum;
				do
				{
					initialHandler = OnConnectionEstablishedHandler;
					sum = (WebSockConnectionStateInvoker)Delegate.Remove(initialHandler, value);
				}
				while (Interlocked.CompareExchange(ref OnConnectionEstablishedHandler, sum, initialHandler) != initialHandler);
			}
		}

		public event WebSockConnectionStateInvoker OnConnectionLost
		{
			add
			{
				WebSockConnectionStateInvoker initialHandler, sum;
				do
				{
					initialHandler = OnConnectionLostHandler;
					sum = (WebSockConnectionStateInvoker)Delegate.Combine(initialHandler, value);
				}
				while (Interlocked.CompareExchange(ref OnConnectionLostHandler, sum, initialHandler) != initialHandler);
			}
			remove
			{
				WebSockConnectionStateInvoker initialHandler, sum;
				do
				{
					initialHandler = OnConnectionLostHandler;
					sum = (WebSockConnectionStateInvoker)Delegate.Remove(initialHandler, value);
				}
				while (Interlocked.CompareExchange(ref OnConnectionLostHandler, sum, initialHandler) != initialHandler);
			}
		}


		public event MethodInvokerSimple OnTimer
		{
			add
			{
				MethodInvokerSimple initialHandler, sum;
				do
				{
					initialHandler = OnTimerHandler;
					sum = (MethodInvokerSimple)Delegate.Combine(initialHandler, value);
				}
				while (Interlocked.CompareExchange(ref OnTimerHandler, sum, initialHandler) != initialHandler);
			}
			remove
			{
				MethodInvokerSimple initialHandler, sum;
				do
				{
					initialHandler = OnTimerHandler;
					sum = (MethodInvokerSimple)Delegate.Remove(initialHandler, value);
				}
				while (Interlocked.CompareExchange(ref OnTimerHandler, sum, initialHandler) != initialHandler);
			}
		}

		#endregion './Handlers '

		/// <summary>
		/// Performs the client-side upgrade on an outgoing socket with a 10000 timeout. v75 and v76
		/// use their own init routines, and v7, v8 and v13 share one routine that is given the
		/// version number as text. Any other enum value leaves the result false, so the connection
		/// is refused.
		/// </summary>
		protected bool HandshakeAsClient(ISocketLike sock, CHttpConnectionInfo hconn)
		{
			bool ret = false;
			CHttpAuth authMode = m_AuthMode != null ? m_AuthMode.GetCopy() : new CHttpAuth();
			switch (m_WSVer)
			{
				case EWebSocketProtoVersion.v75:
					ret = m_TCP.Sock_WebSock_Init1(sock, hconn, 10000, m_WSProto, authMode);
					break;
				case EWebSocketProtoVersion.v76:
					ret = m_TCP.Sock_WebSock_Init2(sock, hconn, 10000, m_WSProto, authMode);
					break;

				case EWebSocketProtoVersion.v7:
					ret = m_TCP.Sock_WebSock_Init3(sock, hconn, 10000, m_WSProto, authMode, "7");
					break;
				case EWebSocketProtoVersion.v8:
					ret = m_TCP.Sock_WebSock_Init3(sock, hconn, 10000, m_WSProto, authMode, "8");
					break;
				case EWebSocketProtoVersion.v13rfc:
					ret = m_TCP.Sock_WebSock_Init3(sock, hconn, 10000, m_WSProto, authMode, "13");
					break;
			}

			return ret;
		}

		/// <summary>
		/// Waits for the client's upgrade request with a 10000 timeout and reports the negotiated
		/// version and subprotocol through the ref parameters. No protocol list is offered (protos
		/// is null).
		/// </summary>
		protected virtual bool HandshakeAsServer(ISocketLike sock, ref string wsver, ref string proto)
		{
			string[] protos = null;

			CHttpAuth authMode = m_AuthMode != null ? m_AuthMode.GetCopy() : new CHttpAuth();
			bool ret = m_TCP.Sock_WebSock_WaitForInit(sock, 10000, protos, ref proto, ref wsver, authMode);
			int i = 0;
			// The handshake routine signals a retry by setting wsver to "repeathandshake". The
			// first call plus up to five repeats are allowed (i runs 0..4 before i++ > 3 is true),
			// and after that the socket is closed gracefully and false is returned. Any other
			// failure returns false at once.
			while (!ret)
			{
				if (wsver == "repeathandshake")
				{
					if (i++ >3)
					{
						m_TCP.SocketGracefulClosing1(sock);
						break;
					}
					ret = m_TCP.Sock_WebSock_WaitForInit(sock, 10000, protos, ref proto, ref wsver, m_AuthMode);
				}
				else
				{
					break;
				}
			}
			return ret;
		}


		/// <summary>
		/// Header-based framing from the base class is not used: this returns false for every
		/// header, and the two packet hooks below do nothing. Framing is done in the Read overrides
		/// instead.
		/// </summary>
		protected override bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize)
		{
			return false;
		}

		protected override void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
		{
		}

		protected override void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
		{
		}

		// client + server
		protected override void TcpConnectionFunc(ISocketLike sock)
		{
			// With a factory, the per-connection handler is created using the socket handle as its
			// identifier. If the connection could not be started (for example a failed handshake),
			// the freshly made handler is disposed so it does not leak.
			object qh = m_QueryHandlerObject;
			if (qh is ITcpConnectionFabrique)
			{
				int lhcon = sock.Handle.ToInt32();
				qh = (qh as ITcpConnectionFabrique).CreateObject(lhcon);
			}
			
			CBinaryTcpConnection tcpConn = StartHandleConnection(sock, false, null, qh);
			if ((tcpConn == null) && (qh is IDisposable))
			{
				(qh as IDisposable).Dispose();
			}
		}

		/// <summary>
		/// Builds the connection object and runs the handshake for its side. It returns null when
		/// the handshake fails, which the base treats as no connection. Started is set only after a
		/// successful handshake, and SendMessage refuses to send on connections that are not
		/// started.
		/// </summary>
		protected override CBinaryTcpConnection CreateConnection(ISocketLike sock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler)
		{
			CWebSockConnection ret = new CWebSockConnection();
			ret.QueryObject = queryhandler;
			ret.ProtoManager = this;
			ret.RemoteEP = sock.RemoteEndPoint as System.Net.IPEndPoint;
			ret.sock = sock;
			ret.IsMyConnection = myconnection;

			// Initial activity timestamp. QueryPerformFunc refreshes it for every incoming
			// message.
			ret.LastMessageTick = (uint)Environment.TickCount;

			if (myconnection)
			{
				bool httpsucc = HandshakeAsClient(sock, hconn);
				if (!httpsucc)
				{
					return null;
				}
				ret.WSProto = m_WSProto;
				ret.WSVer = m_WSVer;
				ret.WSFormat = m_WSFormat;
				ret.WSProtoVer = 0.0M;
				ret.Started = true;
			}
			else
			{
				string wsver = "";
				string wsproto = "";
				bool httpsucc = HandshakeAsServer(sock, ref wsver, ref wsproto);
				if (!httpsucc)
				{
					return null;
				}

				string format = "";
				// The format comes from the subprotocol name: a name containing "json" (any case)
				// wins over "xml", and anything else, including an empty name, falls back to JSON.
				// Example: "chat.xml" gives XML, while "json-xml" gives JSON.
				if (wsproto.ToLower().IndexOf("json") >= 0)
				{
					format = "json";
				}
				else if (wsproto.ToLower().IndexOf("xml") >= 0)
				{
					format = "xml";
				}
				else
				{
					format = "json";
				}

				// The handshake reports two-digit version strings such as "07" and "13". An
				// unrecognized string leaves WSVer at the connection object's initial value.
				switch (wsver)
				{
					case "75": ret.WSVer = EWebSocketProtoVersion.v75; break;
					case "76": ret.WSVer = EWebSocketProtoVersion.v76; break; 
					case "07": ret.WSVer = EWebSocketProtoVersion.v7; break;
					case "08": ret.WSVer = EWebSocketProtoVersion.v8; break;
					case "13": ret.WSVer = EWebSocketProtoVersion.v13rfc; break;
					default: break;
				}
				ret.WSProto = wsproto;
				ret.WSProtoVer = 0.0M;

				switch (format)
				{
					case "json": ret.WSFormat = EWebSocketFormat.JSON; break;
					case "xml": ret.WSFormat = EWebSocketFormat.XML; break;
					default: break;
				}
				ret.Started = true;
			}

			// Raised on the thread that created the connection, before the connection is returned
			// to the base class.
			if (OnConnectionEstablishedHandler != null)
			{
				OnConnectionEstablishedHandler(ret);
			}

			return ret;
		}


		protected override void SockFinal(ISocketLike sock, CBinaryTcpConnection conn, TcpConnection tcp, List<ISocketLike> socksXX, Dictionary<int, CBinaryTcpConnection> connsXX, Dictionary<int, Queue> datasXX)
		{
			// Started is cleared before base cleanup so that concurrent senders stop at their
			// Started check. The connection-lost work runs on a separate thread so the caller is
			// not blocked by event handlers.
			CWebSockConnection c = conn as CWebSockConnection;
			c.Started = false;

			base.SockFinal(sock, conn, tcp, socksXX, connsXX, datasXX);

			CommonHandler handler = new CommonHandler(OnFinal);
			object[] param = new object[1];
			param[0] = conn;
            ResourceCounter.StartThread(handler, param);
		}

		protected override void SockSingleReaderThreadFinal(CBinaryTcpConnection conn, object threadinfo)
		{
			CWebSockConnection c = conn as CWebSockConnection;
			c.Started = false;

			base.SockSingleReaderThreadFinal(conn, threadinfo);
			CommonHandler handler = new CommonHandler(OnFinal);
			object[] param = new object[1];
			param[0] = conn;
			ResourceCounter.StartThread(handler, param);
		}


		/// <summary>
		/// Runs after a connection has closed. The send queue is shared, so it is cleared only when
		/// no connections remain. Partial multipart data of this connection is discarded before
		/// OnConnectionLost is raised.
		/// </summary>
		private void OnFinal(object[] param)
		{
			CWebSockConnection conn = param[0] as CWebSockConnection;
			lock (((ICollection)m_Connections).SyncRoot)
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

			if (OnConnectionLostHandler != null)
			{
				OnConnectionLostHandler(conn);
			}
		}



		protected override EReadResult ReadSockFuncSingle(ISocketLike sock, CBinaryTcpConnection conn, object threadinfo, System.Collections.Queue dqueue)
		{
			CReadStat stat = new CReadStat();
			return Read(sock, conn, threadinfo, dqueue, stat);
		}

		protected override EReadResult ReadSockFuncMulti(ISocketLike sock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
		{
			return Read(sock, conn, threadinfo, dqueue, stat);
		}
		/// <summary>
		/// Reads exactly the bytes the socket reports as available. A zero-byte read is treated as
		/// the peer closing and returns EReadResult.Return. Otherwise the bytes go to the framing
		/// parser for the connection's negotiated version, and dqueue carries leftover partial data
		/// between calls.
		/// </summary>
		protected EReadResult Read(ISocketLike sock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
		{
			int available = sock.Available;
			byte[] bytes = new byte[available];

			int read = sock.Receive(bytes, 0, available, SocketFlags.None);
			stat.readbytes += (uint)read;
			if (read == 0)
			{
				if (m_LogDebug) tcpLog.TraceInformation("@<--- 0 received");
				return EReadResult.Return;
			}

			if (m_LogDebug) tcpLog.TraceInformation("## read {0} bytes, available {1}", read, available);



			CWebSockConnection wsconn = conn as CWebSockConnection;
			switch (wsconn.WSVer)
			{
				case EWebSocketProtoVersion.v75:
				case EWebSocketProtoVersion.v76:
					return Read_V76(bytes, read, wsconn, dqueue, stat);

				case EWebSocketProtoVersion.v7:
				case EWebSocketProtoVersion.v8:
				case EWebSocketProtoVersion.v13rfc:
					return Read_V8(bytes, read, wsconn, dqueue, stat);

				default:
					return EReadResult.None;
			}
		}
		#region ' Read V76 '

		/// <summary>
		/// Old-style framing: each message is 0x00, text, 0xFF. Example: the bytes 00 61 62 FF give
		/// startid 0 and stopid 3, so len = 3 - 0 - 1 = 2 and the payload is "ab". A 0xFF without a
		/// preceding 0x00 in this buffer completes a message started in an earlier read, and the
		/// pieces saved in dqueue are prepended.
		/// </summary>
		private EReadResult Read_V76(byte[] bytes, int readlen, CWebSockConnection conn, Queue dqueue, CReadStat stat)
		{
			int startid = -1;
			int stopid = -1;
			int initstart = -1;
			int packstart;

			for (packstart = 0; packstart < readlen; packstart++)
			{
				switch (bytes[packstart])
				{
					case 0x00:
						#region ' start bound '
						startid = packstart;
						dqueue.Clear();
						conn.internal_CurrentDataLen = 0;
						break;
						#endregion './start bound '
					case 0xFF:

						#region ' end bound '
						stopid = packstart;
						initstart = packstart;

						byte[] packetXX = null;
						if (startid >= 0)
						{
							int len = stopid - startid - 1;
							packetXX = new byte[len];
							Array.Copy(bytes, startid + 1, packetXX, 0, len);

							dqueue.Clear();
							conn.internal_CurrentDataLen = 0;
						}
						else if (dqueue.Count > 0)
						{
							// internal_CurrentDataLen holds the total bytes saved in dqueue, so
							// the full message is those saved bytes plus the stopid bytes before
							// the terminator in this buffer.
							int len = conn.internal_CurrentDataLen + stopid;
							packetXX = new byte[len];
							int pos = 0;
							int count = dqueue.Count;
							for (int i = 0; i < count; i++)
							{
								CPartialData dd = dqueue.Dequeue() as CPartialData;
								conn.internal_CurrentDataLen -= dd.data.Length;
								byte[] x = dd.data;
								int xlen = x.Length;
								Array.Copy(x, 0, packetXX, pos, xlen);
								pos += xlen;
							}
							Array.Copy(bytes, 0, packetXX, pos, stopid);
						}

						stat.readpackets++;
						dqueue.Clear();
						conn.internal_CurrentDataLen = 0;
						startid = -1;
						stopid = -1;

						// Each complete message is handed to QueryPerformFunc on its own thread,
						// so handlers for consecutive messages can run concurrently.
						if (packetXX != null)
						{
							ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
							tsi.ModuleLogPoint = "WebSockConnector";
							tsi.Log = false;
							tsi.InvokerAlternative = new CommonHandler(this.QueryPerformFunc);
							tsi.InvokerParam = new object[] { conn.sock, conn, packetXX };
							ResourceCounter.StartThread(tsi);

							if (m_LogDebug) tcpLog.TraceInformation("To Performer");
						}



						break;
						#endregion './end bound '
				}
			}

			// Keeps the unterminated tail of the buffer for the next read. That happens when a
			// start marker was seen after the last terminator, or when this buffer held no
			// terminator at all.
			if ((startid != -1) || (initstart == -1))
			{
				if (m_LogDebug) tcpLog.TraceInformation("** found is partial. {0} bytes saved", readlen - startid - 1);

				if ((startid == -1) && (bytes.Length == readlen))
				{
					dqueue.Enqueue(new CPartialData(bytes));
					conn.internal_CurrentDataLen += bytes.Length;
				}
				else
				{
					int len = readlen - startid - 1;
					byte[] packet1 = new byte[len];
					Array.Copy(bytes, startid + 1, packet1, 0, len);

					dqueue.Enqueue(new CPartialData(packet1));
					conn.internal_CurrentDataLen += packet1.Length;
				}

			}
			return EReadResult.None;
		}

		#endregion './Read V76 '

		#region ' Read V8 '

		/// <summary>
		/// RFC-style framing. New bytes are appended to the single buffer kept at the head of
		/// dqueue, then the loop consumes as many complete frames as that buffer holds. When a
		/// frame is incomplete, the loop breaks and the remainder waits for the next read.
		/// </summary>
		private EReadResult Read_V8(byte[] bytes, int readlen, CWebSockConnection conn, Queue dqueue, CReadStat stat)
		{
			if (readlen == 0) { return EReadResult.None; }
			if (readlen < bytes.Length)
			{
				byte[] nbytes = new byte[readlen];
				Array.Copy(bytes, 0, nbytes, 0, readlen);
				bytes = nbytes;
			}

			if (dqueue.Count > 0)
			{
				CPartialData oldd = dqueue.Peek() as CPartialData;
				byte[] oldb = oldd.data;
				byte[] newbytes = new byte[oldb.Length + bytes.Length];
				Array.Copy(oldb, 0, newbytes, 0, oldb.Length);
				Array.Copy(bytes, 0, newbytes, oldb.Length, bytes.Length);
				oldd.data = newbytes;
				conn.internal_CurrentDataLen += bytes.Length;
			}
			else
			{
				dqueue.Enqueue(new CPartialData(bytes));
				conn.internal_CurrentDataLen += bytes.Length;
			}

			while (true)
			{
				if (dqueue.Count == 0) { break; }

				CPartialData dd = dqueue.Peek() as CPartialData;
				bytes = dd.data;

				bool needstop = false;

				// fbytes_size grows to the full frame size (header, extended length, mask key,
				// payload). data_offset grows to the payload's start position.
				int first16bits_size = 2;
				int fbytes_size = 2;
				int data_offset = 2;

				if (bytes.Length < first16bits_size)
				{
					break;
				}

				#region ' Read 16 bits '

				// Example: the header bytes 0x81 0x85 give FIN set, opcode 1 (text), mask bit set
				// and a 7-bit length of 5. The frame is then 2 + 5 + 4 = 11 bytes, and the payload
				// starts at offset 6.
				int first8highbits = bytes[0];
				int first8lowbits = bytes[1];

				int b1FIN = first8highbits & 0x80;
				int b1RSV = first8highbits & 0x70;
				int b1OpCode = first8highbits & 0x0F;
				int b2Mask = first8lowbits & 0x80;
				int b2PayloadLenth7 = first8lowbits & 0x7F;

				// A frame with reserved bits set or an opcode other than continuation, text,
				// binary, close, ping or pong causes a shutdown of the socket. The rest of the
				// buffer is then left unparsed.
				if (b1RSV != 0)
				{
					needstop = true;
				}

				switch (b1OpCode)
				{
					case 0:
					case 1:
					case 2:
					case 8:
					case 9:
					case 10:
						break;
					default:
						needstop = true;
						break;
				}

				if (needstop)
				{
					m_TCP.SendShutdown(conn.sock);
					return EReadResult.None;
				}

				// Length values 126 and 127 mean a 2-byte or 8-byte big-endian length follows the
				// first two bytes. Only the header sizes are added here; the payload size is added
				// once the length has been read.
				switch (b2PayloadLenth7)
				{
					case 126:
						fbytes_size += 2;
						data_offset += 2;
						break;

					case 127:
						fbytes_size += 8;
						data_offset += 8;
						break;

					default:
						fbytes_size += b2PayloadLenth7;
						break;
				}

				if (b2Mask > 0)
				{
					fbytes_size += 4;
				}

				// Stops if even the header (plus mask key) is not complete yet. For short frames,
				// this check also covers the payload, because its length was already added.
				if (bytes.Length < fbytes_size)
				{
					break;
				}

				#endregion './Read 16 bits '

				#region ' Read Payload Data '

				int maskkey = 0;
				if (b2Mask > 0)
				{
					// The mask key is read and later turned back into bytes using the same
					// endianness, so the four key bytes are applied in the order they arrived.
					maskkey = BitConverter.ToInt32(bytes, data_offset);
					data_offset += 4;
				}

				long payload_len = 0;
				switch (b2PayloadLenth7)
				{
					// The network-order length is reversed on little-endian machines before
					// conversion. Example: the bytes 01 00 give 256, so a masked frame totals 2 +
					// 2 + 4 + 256 = 264 bytes.
					case 126:
						byte[] length16 = new byte[2];
						Array.Copy(bytes, 2, length16, 0, 2);
						if (BitConverter.IsLittleEndian)
						{
							byte b = length16[0];
							length16[0] = length16[1];
							length16[1] = b;
						}

						payload_len = BitConverter.ToUInt16(length16, 0);
						fbytes_size += (int)payload_len;
						break;

					case 127:
						byte[] length64 = new byte[8];
						Array.Copy(bytes, 2, length64, 0, 8);
						if (BitConverter.IsLittleEndian)
						{
							for (int bi = 0; bi < 4; bi++)
							{
								byte b = length64[bi];
								length64[bi] = length64[7 - bi];
								length64[7 - bi] = b;
							}
						}

						payload_len = BitConverter.ToInt64(length64, 0);
						fbytes_size += (int)payload_len;
						break;

					default:
						payload_len = b2PayloadLenth7;
						break;
				}



				// Rejects a negative 64-bit length, or one that could not fit in an int array
				// together with the header.
				if ((payload_len > int.MaxValue - data_offset) || (payload_len < 0))
				{
					m_TCP.SendShutdown(conn.sock);
					return EReadResult.None;
				}

				if (bytes.Length < fbytes_size)
				{
					break;
				}

				// The consumed frame is removed from the buffer: the entry is dequeued when the
				// buffer held exactly one frame, otherwise it is replaced by the bytes after the
				// frame. The local bytes variable still refers to the old array for the payload
				// copy below.
				if (bytes.Length == fbytes_size)
				{
					dqueue.Dequeue();
					conn.internal_CurrentDataLen -= dd.data.Length;
				}
				else
				{
					byte[] newbytes = new byte[bytes.Length - fbytes_size];
					Array.Copy(bytes, fbytes_size, newbytes, 0, newbytes.Length);
					dd.data = newbytes;
					conn.internal_CurrentDataLen -= fbytes_size;
				}

				byte[] data = new byte[payload_len];
				Array.Copy(bytes, data_offset, data, 0, (int)payload_len);

				// On the server side (connection not opened here), an unmasked frame from the
				// client causes a shutdown.
				if (!conn.IsMyConnection && b2Mask == 0)
				{
					m_TCP.SendShutdown(conn.sock);
					return EReadResult.None;
				}

				if (b2Mask > 0)
				{
					// decode payload
					byte[] mask = BitConverter.GetBytes(maskkey);
					for (int i = 0; i < data.Length; i++)
					{
						data[i] = (byte)(data[i] ^ mask[i % 4]);
					}
				}

				// A non-final frame with a data opcode starts a new fragmented message and
				// discards any earlier unfinished fragments. Non-final continuation frames are
				// appended. Neither is delivered yet.
				if ((b1FIN == 0) && (b1OpCode != 0))
				{
					conn.FragmentedMessage.Clear();
					conn.FragmentedMessage.Add(data);
					continue;
				}

				if ((b1FIN == 0) && (b1OpCode == 0))
				{
					// continion frame
					conn.FragmentedMessage.Add(data);
					continue;
				}

				// The final continuation frame completes the message. All fragments are
				// concatenated in arrival order into data, and it is then handled using this
				// frame's opcode of 0, so it goes straight to delivery.
				if ((b1FIN > 0) && (b1OpCode == 0))
				{
					conn.FragmentedMessage.Add(data);

					//рассчитываем общую длинну
					int len = 0;
					for (int i = 0; i < conn.FragmentedMessage.Count; i++)
					{
						byte[] x = conn.FragmentedMessage[i] as byte[];
						len += x.Length;
					}

					data = new byte[len];
					int pos = 0;
					for (int i = 0; i < conn.FragmentedMessage.Count; i++)
					{
						byte[] x = conn.FragmentedMessage[i] as byte[];
						Array.Copy(x, 0, data, pos, x.Length);
						pos += x.Length;
					}
					conn.FragmentedMessage.Clear();
				}

				#endregion './Read Dayta Load '

				// Close causes a socket shutdown. Ping is answered with a pong (opcode 10)
				// carrying the same payload. Pong is ignored. None of these reach the message
				// handlers.
				switch (b1OpCode)
				{
					case 8:
						m_TCP.SendShutdown(conn.sock);
						return EReadResult.None;

					case 9:
						#region '  ping '
						{
							Send_V8(10, true, data, Encoding.Default.GetString(data), conn);
							continue;
						}
						#endregion './Respond with pong '
					case 10:
						continue;
				}

				// pass data into receive Queue
				if (data != null)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.ModuleLogPoint = "WebSockConnector";
					tsi.Log = false;
					tsi.InvokerAlternative = new CommonHandler(this.QueryPerformFunc);
					tsi.InvokerParam = new object[] { conn.sock, conn, data };
					ResourceCounter.StartThread(tsi);

					if (m_LogDebug) tcpLog.TraceInformation("To Performer");
				}
			}
			return EReadResult.None;
		}


		

		#endregion './Read V8 '

		#region ' Perform '

		/// <summary>
		/// Thread entry point for a complete message: param is { socket, connection, payload bytes
		/// }. The payload is processed after the activity timestamp is updated.
		/// </summary>
		private void QueryPerformFunc(object[] param)
		{
			CWebSockConnection conn = param[1] as CWebSockConnection;
			byte[] bytes = param[2] as byte[];
			conn.LastMessageTick = (uint)Environment.TickCount;
			PerformIncomingMessage(conn, bytes);
		}
		/// <summary>
		/// Decodes UTF-8 text, parses it with the connection's format and passes the result on. A
		/// parse error or handler exception is logged together with the message and is not
		/// rethrown, so one bad message does not end the connection.
		/// </summary>
		private void PerformIncomingMessage(CWebSockConnection conn, byte[] bmessage)
		{
			string smessage = System.Text.Encoding.UTF8.GetString(bmessage);

			if (m_LogPackets) tcpLog.TraceInformation("recv <--- {0} {1} bytes\r\n{2}", conn.RemoteEP.ToString(), bmessage.Length + 2, smessage);

			try
			{
				Object obj = null;
				switch (conn.WSFormat)
				{
					case EWebSocketFormat.JSON:
						obj = lanvaria.Objects.ParserJSON.Parse(smessage);
						break;
					case EWebSocketFormat.XML:
						obj = lanvaria.Objects.ParserXML.Parse(smessage);
						break;
					default:
						throw new Exception(string.Format("'{0}' is incorrect protocol format for websocket packets", conn.WSProto));
				}

				PerformRecvPacket(obj, smessage, conn);
			}
			catch (Exception x)
			{
				log.TraceInformation(
					"Error reading incoming websocket message. {0}. Message was:\r\n{1}",
					x.ToString(), smessage);
				if (m_LogDebug) tcpLog.TraceInformation("<- Exception");
			}
		}


		/// <summary>
		/// Multipart pieces are consumed here and reach OnIncomingMessage only once reassembled.
		/// Every other parsed message is raised to the handlers directly.
		/// </summary>
		protected void PerformRecvPacket(object obj, string smessage, CWebSockConnection conn)
		{
			if (!CheckIsMultipart(obj, smessage, conn))
			{
				if (OnIncomingMessageHandler != null)
				{
					OnIncomingMessageHandler(obj, smessage, conn);
				}
			}
		}

		/// <summary>
		/// A multipart message is a list whose first element is the string "multipart" and whose
		/// second is a hashtable. Any other shape, or an exception while inspecting it, returns
		/// false so the message is delivered as usual.
		/// </summary>
		private bool CheckIsMultipart(object obj, string message, CWebSockConnection conn)
		{
			try
			{
				IList lst = obj as IList;
				if (lst == null) { return false; }
				if (lst.Count < 2) { return false; }
				string type = lst[0] as string;
				if (type == null) { return false; }
				switch (type)
				{
					case "multipart":
						Hashtable data = lst[1] as Hashtable;
						if (data == null) { return false; }

						return PerformRecv_Multipart(data, conn);

					default: return false;
				}
			}
			catch (Exception x)
			{
				log.TraceInformation(
					"Error on perform websock incoming message. {0}. Message was:\r\n{1}",
					x.ToString(), message);

				return false;
			}
		}


		/// <summary>
		/// Returns true in every path that does not throw, so even a piece with invalid fields is
		/// swallowed. The piece counters must be positive, packetcount must not be int.MaxValue,
		/// and packetnumber must not be negative or exceed packetcount.
		/// </summary>
		private bool PerformRecv_Multipart(Hashtable data, CWebSockConnection conn)
		{
			string msgid = (string)data["message-id"];
			object content_type = data["content-type"];
			string encoding = (string)data["content-transfer-encoding"];
			string content = (string)data["content"];
			int packcount = (int)data["packetcount"];
			int packnumber = (int)data["packetnumber"];
			if ((packcount <= 0) || (packcount == int.MaxValue) || (packnumber < 0) || (packnumber > packcount))
			{
				return true;
			}

			uint curtick = (uint)Environment.TickCount;

			CWSDataCollector dc = null;
			// Collectors are keyed by message-id per connection and created on the first piece. A
			// later piece declaring a different packetcount for the same id is ignored.
			lock (conn.MultipartCollectors.SyncRoot)
			{
				dc = conn.MultipartCollectors[msgid] as CWSDataCollector;
				if (dc == null)
				{
					dc = new CWSDataCollector();
					dc.MessageId = msgid;
					dc.Proto = conn.WSProto;
					dc.PacketCount = packcount;
					dc.TickFirstArrive = curtick;
					conn.MultipartCollectors[msgid] = dc;
				}
			}
			if (dc.PacketCount != packcount)
			{
				return true;
			}
			lock (dc)
			{
			dc.TickLastArrive = curtick;
			// Content is decoded from base64 or taken as "binary" through the default encoding. A
			// repeated piece number overwrites its slot and adds its length to the running total
			// again. Other encodings store nothing.
			switch (encoding)
			{
				case "base64":
					byte[] b64data = Convert.FromBase64String(content);
					dc.PacketsHash[packnumber] = b64data;
					dc.CurrentContentLength += b64data.Length;
					break;

				case "binary":
					byte[] bindata = Encoding.Default.GetBytes(content);
					dc.PacketsHash[packnumber] = bindata;
					dc.CurrentContentLength += bindata.Length;
					break;
			}

			// Completion is detected when the number of distinct piece numbers equals packetcount.
			// The collector is removed first, then pieces are joined in order 0..count-1 and the
			// result goes back through PerformIncomingMessage as a normal message.
			if (dc.PacketsHash.Count == dc.PacketCount)
			{
				lock (conn.MultipartCollectors.SyncRoot)
				{
					conn.MultipartCollectors.Remove(dc.MessageId);
				}

				byte[] data1 = new byte[dc.CurrentContentLength];
				int pos = 0;
				for (int i = 0; i < dc.PacketCount; i++)
				{
					byte[] bi = dc.PacketsHash[i] as byte[];
					if (bi != null)
					{
						Array.Copy(bi, 0, data1, pos, bi.Length);
						pos += bi.Length;
					}
				}

				PerformIncomingMessage(conn, data1);
			}
			}
			return true;
		}
		
		/// <summary>
		/// Runs at most once per 60 seconds per connection. Unsigned tick subtraction keeps the
		/// deltas correct across the wrap of Environment.TickCount. A collector is dropped if its
		/// last piece is over 60 s old or its first is over 3 minutes old.
		/// </summary>
		private void SeedTimeoutMultiparts(CWebSockConnection conn, uint nowtick)
		{
			if ((nowtick - conn.MultipartLastSeedTick) < 60 * 1000)
			{
				return;
			}

			conn.MultipartLastSeedTick = nowtick;

			DictionaryEntry[] dd = new DictionaryEntry[conn.MultipartCollectors.Count];
			conn.MultipartCollectors.CopyTo(dd, 0);
			for (int i = 0; i < dd.Length; i++)
			{
				CWSDataCollector dc = dd[i].Value as CWSDataCollector;
				uint newdeltalast = nowtick - dc.TickLastArrive;
				uint newdeltanow = nowtick - dc.TickFirstArrive;
				if ((newdeltalast > 60 * 1000) || (newdeltanow > 3 * 60 * 1000))
				{
					dc.PacketsHash.Clear();
					dc.Packets = null;
					conn.MultipartCollectors.Remove(dc.MessageId);
				}
			}
		}
		/// <summary>
		/// Sweeps every open connection while holding the connections lock, so the list cannot
		/// change during the loop.
		/// </summary>
		private void SeedAllMultiparts(uint tick)
		{
			lock (((ICollection)this.m_Connections).SyncRoot)
			{
				for (int i = 0; i < m_Connections.Count; i++)
				{
					CWebSockConnection conn = m_Connections[i] as CWebSockConnection;

					SeedTimeoutMultiparts(conn, tick);
				}
			}
		}

		
		#endregion './Perform '

		#region ' Send '

		/// <summary>
		/// Application-level splitting for v75/v76: the bytes are cut into chunks of m_MaxPackSize
		/// / 2, and each chunk is base64-encoded and sent as ["multipart", {...}] under a new id.
		/// Example: with m_MaxPackSize 1000 and 1200 bytes, packcount = 1199 / 500 + 1 = 3, and the
		/// chunks are 500, 500 and 200 bytes.
		/// </summary>
		private bool SendMultipart(byte[] bmessage, CWebSockConnection conn)
		{
			string msgid = Guid.NewGuid().ToString();
			int packcount = (bmessage.Length - 1) / ((m_MaxPackSize / 2)) + 1;
			int packnumber = 0;

			int pos = 0;
			bool totalSent = true;
			while (pos < bmessage.Length)
			{
				int clen = Math.Min(bmessage.Length - pos, (m_MaxPackSize / 2));

				Hashtable mpdata = new Hashtable();
				mpdata["message-id"] = msgid;
				mpdata["packetcount"] = packcount;
				mpdata["packetnumber"] = (packnumber++);
				mpdata["content-type"] = string.Format("text/{0}; charset={1}", conn.WSFormat.ToString().ToLower(), "utf-8");
				mpdata["content-transfer-encoding"] = "base64";
				string content = Convert.ToBase64String(bmessage, pos, clen);
				mpdata["content-length"] = content.Length;
				mpdata["content"] = content;

				object[] multipart = new object[] { "multipart", mpdata };

				pos += clen;


				// Each chunk gets one attempt plus up to four retries 500 ms apart. If the stop
				// event is set while waiting, or a chunk still fails, the remaining chunks are not
				// sent.
				int repeat = 4;
				bool sendres = SendMessage(multipart, conn);
				while (!sendres)
				{
					if (repeat-- <= 0)
					{
						break;
					}

					bool stopneed = m_TCP.StopEvent.WaitOne(500, false);
					if (stopneed)
					{
						return false;
					}

					sendres = SendMessage(multipart, conn);
				}
				totalSent &= sendres;
				if (!totalSent)
				{
					return false;
				}
			}
			return totalSent;
		}

		public bool Send(object obj, CWebSockConnection conn)
		{
			return SendMessage(obj, conn);
		}

		/// <param name="message">serialized message text</param>
		public bool SendDirect(string message, CWebSockConnection conn)
		{
			if (message == "") return false;

			if (m_UseQueuedSend)
			{
				if (!conn.Started) return false;
				m_SendQueue.RegisterMessage(new object[] {message, conn});
				return true;
			}

			return this.SendMessage(message, conn);
		}

		/// <summary>
		/// Serializes the object in the connection's format: JSON uses this instance's indent and
		/// escape options, and XML uses the connection's protocol version. An empty result is not
		/// sent. In queued mode, true means only that the message was queued.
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
				if (!conn.Started) return false;
				m_SendQueue.RegisterMessage(new object[] { message, conn });
				return true;
			}

			return SendMessage(message, conn);
		}

		/// <summary>
		/// Worker callback of the shared send queue. The result of sending is not reported back to
		/// the caller who queued the message.
		/// </summary>
		private void SendQueueFunc(object param)
		{
			object[] o = param as object[];
			string message = o[0] as string;
			CWebSockConnection conn = o[1] as CWebSockConnection;

			SendMessage(message, conn);
		}

		/// <summary>
		/// Encodes the text as UTF-8 and frames it by version. v75 and v76 share the 0x00…0xFF
		/// framing, and v7, v8 and v13 send a final text frame (opcode 1).
		/// </summary>
		private bool SendMessage(string smessage, CWebSockConnection conn)
		{
			if (!conn.Started) return false;

			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(smessage);

			switch (conn.WSVer)
			{
				case EWebSocketProtoVersion.v75:
					return Send_V76(bytes, smessage, conn);

				case EWebSocketProtoVersion.v76:
					return Send_V76(bytes, smessage, conn);

				case EWebSocketProtoVersion.v7:
				case EWebSocketProtoVersion.v8:
				case EWebSocketProtoVersion.v13rfc:
					return Send_V8(1, true, bytes, smessage, conn);

				default:
					return false;
			}
		}

		#region ' Send V76 '
		/// <summary>
		/// Messages that fit in one packet with the two marker bytes are sent whole. Larger ones go
		/// through SendMultipart when UseMultiframe is on. With multiframe off, a framed message
		/// larger than m_MaxPackSize throws BinaryTcpException.
		/// </summary>
		private bool Send_V76(byte[] bmessage, string smessage, CWebSockConnection conn)
		{
			if ((bmessage.Length < m_MaxPackSize - 2) || !m_UseMultiframe)
			{
				byte[] bpayload = new byte[bmessage.Length + 2];
				bpayload[0] = 0x00;
				bpayload[bpayload.Length - 1] = 0xFF;

				Array.Copy(bmessage, 0, bpayload, 1, bmessage.Length);

				if (bpayload.Length > m_MaxPackSize)
				{
					throw new BinaryTcpException(string.Format("Too much size of message for web-sock protocol: {0}, limit: {1}", bpayload.Length, m_MaxPackSize));
				}

				// Waits for the connection's socket to be set: up to 10 waits of 500 ms, stopping
				// early if the stop event fires.
				int waits = 0;
				while (conn.sock == null)
				{
					waits++;
					if (waits > 10)
					{
						return false;
					}
					bool stopneed = m_TCP.StopEvent.WaitOne(500, false);
					if (stopneed)
					{
						return false;
					}
				}

				bool res = SendPacket(bpayload, conn, 10000);

				if (m_LogPackets) tcpLog.TraceInformation("send ---> {0} {1} bytes\r\n{2}", conn.RemoteEP.ToString(), bpayload.Length, smessage);

				return res;
			}
			else
			{
				return SendMultipart(bmessage, conn);
			}
		}
		#endregion
		#region ' Send V8 '
		/// <summary>
		/// Builds an RFC-style frame. The length uses 7 bits below 126, otherwise a 16-bit or
		/// 64-bit big-endian field. Example: 300 bytes gives the length byte 126 followed by 1 (300
		/// / 256) and 44 (300 % 256).
		/// </summary>
		private bool Send_V8(int opCode, bool isFinal, byte[] bmessage, string smessage, CWebSockConnection conn)
		{
			byte[] data = bmessage;
			if ((data.Length < m_MaxPackSize - 8) || !m_UseMultiframe)
			{
				int len = data.Length;
				byte[] payload;

				if (len < 126)
				{
					payload = new byte[2];
					payload[1] = (byte)(len);
				}
				else if (len < 65536)
				{
					payload = new byte[4];
					payload[1] = 126;
					payload[2] = (byte)(len / 0x100); // if bigendian
					payload[3] = (byte)(len % 0x100);
				}
				else
				{
					payload = new byte[10];
					payload[1] = 127;

					long llen = len;
					byte[] bdata = BitConverter.GetBytes(llen);
					if (BitConverter.IsLittleEndian)
					{
						// reversed address
						for (int bi = 0; bi < 4; bi++)
						{
							byte b = bdata[bi];
							bdata[bi] = bdata[7 - bi];
							bdata[7 - bi] = b;
						}

					}
					Array.Copy(bdata, 0, payload, 2, 8);
				}


				byte FIN = (byte)(isFinal ? 0x80 : 0x00);
				payload[0] = (byte)(opCode | FIN);
				
				int maskkey = 0;
				int masklen = 0;
				// Frames sent on connections opened by this side are masked with a random non-zero
				// 4-byte key, and the mask bit is set in the length byte. Masking XORs the
				// caller's array in place, so bmessage no longer holds the plain bytes afterwards.
				if (conn.IsMyConnection)
				{
					RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider();
					byte[] rndbytes = new byte[4];
					while (maskkey == 0)
					{
						rnd.GetBytes(rndbytes);
						maskkey = BitConverter.ToInt32(rndbytes, 0);
					}
					payload[1] = (byte)(payload[1] | 0x80);
					masklen = 4;
					
					byte[] amask = BitConverter.GetBytes(maskkey);
					
					// mask data
					for (int i = 0; i < data.Length; i++)
					{
						data[i] = (byte)(data[i] ^ amask[i % 4]);
					}
				}



				byte[] bytesToSend = new byte[payload.Length + data.Length + masklen];
				int day = 0;
				Array.Copy(payload, 0, bytesToSend, day, payload.Length);
				day += payload.Length;

				if (maskkey != 0)
				{
					Array.Copy(BitConverter.GetBytes(maskkey), 0, bytesToSend, day, masklen);
					day += masklen;
				}

				Array.Copy(data, 0, bytesToSend, day, data.Length);
				day += data.Length;

				if (m_LogPackets) tcpLog.TraceInformation("send ---> {0} {1} bytes\r\n{2}", conn.RemoteEP.ToString(), bytesToSend.Length, smessage);



				return SendPacket(bytesToSend, conn, 10000);
			}
			else // multiframe
			{
				// Splits the message into frames of m_MaxPackSize / 2 bytes. The first frame
				// carries the original opcode, later ones are continuations (0), and only the last
				// has FIN. The per-connection lock keeps fragments of two concurrent messages from
				// interleaving.
				lock (conn.FragmentedSendLock)
				{
					int pos = 0;
					int id = 0;
					while (pos < data.Length)
					{
						int clen = Math.Min(data.Length - pos, (m_MaxPackSize / 2));
						int beg = pos;
						byte[] fragm = new byte[clen];
						Array.Copy(data, pos, fragm, 0, clen);
						pos += clen;

						int opcode = (id == 0) ? opCode : 0x00;
						bool isFin = (pos == data.Length);
						id++;

						bool res = Send_V8(opcode, isFin, fragm, string.Format("[Frame {0} ({1}-{2})]", id, beg, beg + clen - 1), conn);
						if (!res)
						{
							return false;
						}
					}
					return true;
				}
			}
		}



		#endregion
		/// <summary>
		/// Locking on the socket serializes writers, so frames from different threads are never
		/// mixed. Each pass waits up to 20 ms (Select takes microseconds) for writability and
		/// writes what the socket accepts. The loop gives up after timeout milliseconds and returns
		/// true only if every byte was written.
		/// </summary>
		private bool SendPacket(byte[] bytes, CWebSockConnection conn, int timeout)
		{
			lock (conn.sock)
			{
				uint tick = (uint)Environment.TickCount;
				int br = 0;
				int tobe = bytes.Length;
				while (br < tobe)
				{
					ArrayList ws = new ArrayList();
					ws.Add(conn.sock.GetRealSocket());
					Socket.Select(null, ws, null, 20000);
					if (ws.Count == 1)
					{
						int chunk = conn.sock.Send(bytes, br, tobe - br, SocketFlags.None);
						br += chunk;
						if (m_LogDebug) tcpLog.TraceInformation("## write {0} bytes, totalwritten {1}, towrite {2}", chunk, br, tobe);
					}
					if (Environment.TickCount - (int)tick > timeout)
					{
						break;
					}
				}
				if (br == tobe)
				{
					return true;
				}
				else
				{
					if (m_LogDebug) tcpLog.TraceInformation("## write returned by timeout");
					return false;
				}
			}
		}

		#endregion './Senddd '

		#region ' Timer '

		/// <summary>
		/// Global timer callback registered in the constructor. It sweeps expired multipart
		/// collectors on all connections, then raises OnTimer.
		/// </summary>
		private void Timer_Tick()
		{
			uint nowtick = (uint)Environment.TickCount;

			this.SeedAllMultiparts(nowtick);

			if (OnTimerHandler != null)
			{
				OnTimerHandler();
			}
		}

		#endregion
	}
}
