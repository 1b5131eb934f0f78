/*
 * Provides the shared machinery for a binary TCP protocol: subclasses define how a connection
 * object is created and how a header is checked, and they receive the complete packets. Settings
 * are read from application settings whose keys start with a prefix. Inbound sockets arrive
 * through a TcpSocketListener, and outbound ones are opened here, with timed DNS resolution and
 * retries while the subclass marks a "301" redirect. StartHandleConnection registers each
 * connection it creates in a list and in a table keyed by handle. It then gives an outbound
 * connection its own reader thread, while accepted connections share pooled reader threads per
 * local endpoint. Both kinds of reader split the bytes into header and body before calling the
 * subclass. On teardown they unregister the connection, close its socket and call the waiter and
 * performer cleanup hooks.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Objects.Static;
using lanvaria.Service;
using SyncTask = System.Threading.Tasks.Task;
using lanvaria.LogServer;

namespace lanvaria.Tcp.Binary
{
	/// <summary>
	/// Subclasses supply the five abstract members. They may also override the thread start,
	/// clear-tick and final hooks, the read functions, SendPacket and the two cleanup hooks.
	/// Configuration lives in protected fields so that subclasses can adjust it after construction.
	/// </summary>
	public abstract class BinaryTcpProtocol
	{
		/// <summary>
		/// The result that ApiEvent.WaitForEventsCtrlAny returns when no handle is signalled in
		/// time. The resolve and connect switches turn it into a timeout exception.
		/// </summary>
		private const int WaitTimeoutResult = 258;

		/// <summary>
		/// OKTCP packet protocol whose header checksum is the first 4 bytes of an MD5 (the default; the
		/// other value, 8794, uses CRC32 and acknowledges packets).
		/// </summary>
		public const short ProtoVersionMD5 = 8793;

		// configs
		protected bool m_LogDebug = false;
		protected bool m_LogTransport = false;
		protected bool m_LogListener = false;
		protected bool m_LogPackets = false;
		protected string m_LoggedProto = "(bp)";
		protected string m_ConfigS = "BINARYTCP";
		protected string m_Name = "";
		/// <summary>
		/// This shared instance supplies StopEvent, which aborts any pending resolve or connect
		/// wait, and it also prepares and closes sockets. Each reader thread creates its own
		/// TcpConnection for closing.
		/// </summary>
		protected TcpConnection m_TCP = new TcpConnection();
		/// <summary>
		/// Together with m_ConnectionsH, this holds the same live connections: this one in
		/// registration order, the other keyed by the Int32 socket handle. Each is locked on its
		/// own SyncRoot. Entries are added in StartHandleConnection and removed by SockFinal, by
		/// the single reader's finally block or by DetachConnection.
		/// </summary>
		protected ArrayList m_Connections = new ArrayList();
		protected Hashtable m_ConnectionsH = new Hashtable();
		protected int m_DefaultTimeout = 60000;
		protected int m_MaxPackSize = 65536;
		/// <summary>
		/// Parsed from the _SyncWriterMode1 setting, with WriterThread as the default. The setting
		/// named _SyncWriterModeN feeds the next field, whose default is Async.
		/// </summary>
		protected ESendSyncThreadMode m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
		protected ESendSyncThreadMode m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
		protected int m_SocketRecvBuffer = 65536;
		protected int m_SocketSendBuffer = 65536;
		/// <summary>
		/// Milliseconds between calls to the clear-tick hooks in each reader loop. InitFromConfig
		/// replaces this value and uses 10000 when the setting is missing.
		/// </summary>
		protected int m_ClearTimeout = 30000;
		/// <summary>
		/// The most sockets one pooled reader thread accepts. Once every existing thread for an
		/// endpoint is full or empty, a new thread is started.
		/// </summary>
		protected int m_MaxConnectionsOnThread = 64;
		protected bool m_AllowWriteTcp = true;
		/// <summary>
		/// Maps a local IPEndPoint to an ArrayList of MultiSockThreadInfo. Locks are taken in this
		/// order: this table briefly, then that list, then each info's socksXX.
		/// </summary>
		protected Hashtable m_MultiThreads = new Hashtable();
		// listener
		protected TcpSocketListener m_Listener;
		protected ushort m_ListenerPort;

		/// <summary>
		/// Copied into the listener when it is created and forwarded to it by the UseTls setter
		/// after that.
		/// </summary>
		private volatile bool m_UseTls = false;
		private X509Certificate m_Certificate;

		public bool LogDebug { get { return m_LogDebug; } set { m_LogDebug = value; } }
		public bool LogTransport { get { return m_LogTransport; } set { m_LogTransport = value; } }
		public bool LogListener { get { return m_LogListener; } set { m_LogListener = value; } }
		public bool LogPackets { get { return m_LogPackets; } set { m_LogPackets = value; } }
		public string LoggedProto { get { return m_LoggedProto; } set { m_LoggedProto = value; } }
		public string Name { get { return m_Name; } set { m_Name = value; } }
		protected bool m_DoLogThreads = false;
		protected bool m_ListenerStarted = false;
		protected short m_DefaultInitProto = 0;
		/// <summary>
		/// The number of bytes that make up a fixed packet header. InitFromConfig resets it to 0,
		/// so any value assigned before the settings are loaded is lost.
		/// </summary>
		protected int m_PacketHeaderSize = 0;
		protected bool m_FilterTargetInvocationException = false;
		protected bool m_Silent = false;
		

		// abstract for protocol implementation
		protected abstract void TcpConnectionFunc(TcpSocketListener sender, ISocketLike isock);
		/// <summary>
		/// When this returns null, StartHandleConnection closes the socket and returns null itself.
		/// A subclass that sets hconn.TagResponse to "301" before returning null makes an outbound
		/// connect retry.
		/// </summary>
		protected abstract CBinaryTcpConnection CreateConnection(ISocketLike isock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler, object stateobj);
		/// <summary>
		/// Returns whether the header is acceptable and writes the body length to bodysize. Callers
		/// also reject a negative length or one above m_MaxPackSize.
		/// </summary>
		protected abstract bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize);
		/// <summary>
		/// Called on a connection's own thread. When a packet comes through the queued path, the
		/// header array can be the whole first received chunk, which is longer than
		/// m_PacketHeaderSize.
		/// </summary>
		protected abstract void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body);
		/// <summary>
		/// Called on the pooled reader thread that owns the connection. The same note about the
		/// header array applies here.
		/// </summary>
		protected abstract void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body);

		/// <summary>
		/// Chains to the prefix constructor with "BINARYTCP", then turns TLS off.
		/// </summary>
		public BinaryTcpProtocol()
			: this("BINARYTCP")
		{
            UseTls = false;
		}

		public BinaryTcpProtocol(string configs)
		{
			// The first call reads keys under the field's initial prefix "BINARYTCP". The second
			// call reads under configs and assigns every field again, so the values that last are
			// those found under configs, or the defaults.
			InitFromConfig();
			m_ConfigS = configs;
			InitFromConfig();
		}

		protected void InitFromConfig()
		{
			// Each flag is on only when its setting is exactly "1". Keys are formed as prefix plus
			// suffix, for example BINARYTCP_LogDebug. The transport flag is read from the
			// _LogTransform key.
			m_LogDebug = lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_LogDebug", m_ConfigS)] == "1";
			m_LogTransport = lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_LogTransform", m_ConfigS)] == "1";
			m_LogListener = lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_LogListener", m_ConfigS)] == "1";
			m_LogPackets = lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_LogPackets", m_ConfigS)] == "1";

			m_PacketHeaderSize = 0;

			m_DefaultInitProto = (short)lanvaria.Objects.Utils.IsNullInt(lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_DefaultProto", m_ConfigS)], 0);

			m_MaxConnectionsOnThread = Utils.IsNullInt(lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_MaxConnectionsOnThread", m_ConfigS)], 64);
			m_SocketRecvBuffer = Utils.IsNullInt(lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_RecvBufferSize", m_ConfigS)], 65536);
			m_SocketSendBuffer = Utils.IsNullInt(lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_SendBufferSize", m_ConfigS)], 65536);

			m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
			// Accepts a digit, a short word or the word with "thread" added. An empty value, a
			// missing value or any other value keeps WriterThread.
			string syncmode = lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_SyncWriterMode1", m_ConfigS)];
			if (syncmode != null && syncmode != "")
			{
				switch (syncmode)
				{
					case "0":
					case "reader":
					case "readerthread":
						m_SendSyncThreadMode1 = ESendSyncThreadMode.Reader;
						break;
					case "1":
					case "async":
					case "asyncthread":
						m_SendSyncThreadMode1 = ESendSyncThreadMode.Async;
						break;
					case "2":
					case "writer":
					case "writerthread":
						m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
						break;
					default:
						break;
				}
			}
			m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
			// The same spellings as above are accepted. Anything else keeps Async.
			syncmode = lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_SyncWriterModeN", m_ConfigS)];
			if (syncmode != null && syncmode != "")
			{
				switch (syncmode)
				{
					case "0":
					case "reader":
					case "readerthread":
						m_SendSyncThreadModeN = ESendSyncThreadMode.Reader;
						break;
					case "1":
					case "async":
					case "asyncthread":
						m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
						break;
					case "2":
					case "writer":
					case "writerthread":
						m_SendSyncThreadModeN = ESendSyncThreadMode.WriterThread;
						break;
					default:
						break;
				}
			}

			m_ClearTimeout = Utils.IsNullInt(lanvaria.Classes.AppConfiguration.AppSettings[string.Format("{0}_ClearTimeout", m_ConfigS)], 10000);
		}

		/// <summary>
		/// After start this reports the listener's LocalPort, and before start the configured
		/// value. Assignments are ignored while the listener is running.
		/// </summary>
		public ushort ListenerPort
		{
			get
			{
				if (m_ListenerStarted)
					return (ushort)m_Listener.LocalPort;
				else
					return m_ListenerPort;
			}
			set
			{
				if (m_ListenerStarted)
					return;

				m_ListenerPort = value;
				if (m_Listener != null)
					m_Listener.Name = string.Format(":{0}", m_ListenerPort);
			}
		}

		public bool UseTls { 
			get {
				return m_UseTls; 
			}
			set {
				m_UseTls = value;
				if (m_Listener != null)
					m_Listener.UseTls = value;
            }
		}

		public X509Certificate Certificate
		{
			get
			{ 
				return m_Certificate; 
			}
			set { 
				m_Certificate = value;
				if (m_Listener != null)
					m_Listener.Certificate = value;
			}
		}

		public bool DoLogThreads
		{
			get { return m_DoLogThreads; }
			set { m_DoLogThreads = value; }
		}

		public bool ListenerStarted { get { return m_ListenerStarted; } }

		/// <summary>
		/// Creates the listener only the first time, so a restart reuses it and keeps its TLS and
		/// certificate values. Port and name are refreshed on every start; port 5000 with the
		/// default LoggedProto gives the name ":5000(bp)".
		/// </summary>
		public void StartListener()
		{
			if (m_Listener == null)
			{
				m_Listener = new TcpSocketListener();
				m_Listener.HandleClientConnInvoker = new HandleClientTcpConnectionInvoker(TcpConnectionFunc);
				m_Listener.UseTls = UseTls;
				m_Listener.Certificate = Certificate;
            }
			m_Listener.LocalPort = m_ListenerPort;
			m_Listener.Name = string.Format(":{0}{1}", m_ListenerPort, m_LoggedProto);
			m_Listener.Start();

			m_ListenerStarted = true;
		}

		public void StopListener()
		{
			// Cleared first, so that ListenerPort reverts to the configured value even while Stop
			// is running.
			m_ListenerStarted = false;
			if (m_Listener != null)
			{
				m_Listener.Stop();
			}
		}

		/// <summary>
		/// Returns false only when no listener has ever been created. Otherwise the ban is passed
		/// on to it.
		/// </summary>
		public virtual bool Ban(IPAddress remote)
		{
			if (m_Listener == null)
			{
				return false;
			}
			m_Listener.Ban(remote);
			return true;
		}

		public virtual bool Unban(IPAddress remote)
		{
			if (m_Listener == null)
			{
				return false;
			}
			m_Listener.Unban(remote);
			return true;
		}

		public bool FilterTargetInvocationException
		{
			get { return m_FilterTargetInvocationException; }
			set { m_FilterTargetInvocationException = value; }
		}

		public bool Silent
		{
			get { return m_Silent; }
			set { m_Silent = value; }
		}

		public int DefaultTimeout
		{
			get { return m_DefaultTimeout; }
			set { m_DefaultTimeout = value; }
		}

		public short DefaultInitProto
		{
			get { return m_DefaultInitProto; }
			set { m_DefaultInitProto = value; }
		}

		/// <summary>
		/// Returns the live list, not a copy. Reader threads remove entries from it while holding
		/// its SyncRoot.
		/// </summary>
		public ArrayList GetConnections()
		{
			return m_Connections;
		}

		/// <summary>
		/// The key is the Int32 socket handle assigned in StartHandleConnection. Returns null for
		/// an unknown handle.
		/// </summary>
		public CBinaryTcpConnection GetConnection(int handle)
		{
			return m_ConnectionsH[handle] as CBinaryTcpConnection;
		}

		public CBinaryTcpConnection GetFirstConnection()
		{
			if (m_Connections.Count > 0)
			{
				return (CBinaryTcpConnection)m_Connections[0];
			}

			return null;
		}

		/// <summary>
		/// Treats address as a literal IP first. If parsing throws, it starts an async DNS lookup
		/// and waits up to 10 seconds on the lookup and on m_TCP.StopEvent. Index 0 means resolved,
		/// 1 means aborted, and WaitTimeoutResult means timed out.
		/// </summary>
		public CBinaryTcpConnection ConnectToServer(string address, ushort port, object queryhandler)
		{
			string saddress = address;
			int sport = port;

			int resolvetimeout = 10000;
			uint resolvebegintime = 0;
			int resolvepasstime = 0;
			uint resolvebegin = (uint)Environment.TickCount;

			IPAddress remotehost = null;
			IPEndPoint epremote = null;

			IAsyncResult ard = null;
			WaitHandle[] wh_array = null;
			int evt_n = 0;
			try
			{
				remotehost = IPAddress.Parse(address);
			}
			catch
			{
				// like domain name
				ard = Dns.BeginGetHostEntry(saddress, null, null);

				// Unsigned subtraction keeps the elapsed time correct across TickCount wraparound:
				// begin 4294967290 and now 4 give 10 ms. Max clamps the remaining budget at 0.
				resolvebegintime = (uint)Environment.TickCount - resolvebegin;
				resolvepasstime = Math.Max(0, resolvetimeout - (int)resolvebegintime);

				wh_array = new[] { ard.AsyncWaitHandle, m_TCP.StopEvent };
				evt_n = ApiEvent.WaitForEventsCtrlAny(wh_array, resolvepasstime);
				switch (evt_n)
				{
					case 0:
						IPHostEntry hostdnse = null;

						// A failure in EndGetHostEntry or in picking an address leaves remotehost
						// null. That case is reported as a resolve error.
						try
						{
							hostdnse = Dns.EndGetHostEntry(ard);
							remotehost = Utils.GetHostAddress(hostdnse);
						}
						catch
						{
						}

						if (null == remotehost)
						{
							throw new Exception("Resolve Domain Error");
						}

						break;

					case 1:
						throw new Exception("Aborted");

					case WaitTimeoutResult:
						throw new Exception("Resolve Domain Timeout");

					default:
						// never
						break;
				}
			}

			epremote = new IPEndPoint(remotehost, sport);
			return ConnectToServer(epremote, queryhandler);
		}

		/// <summary>
		/// Connects an IPv4 stream socket, waiting up to 10 seconds or until StopEvent is
		/// signalled. The socket is closed on each failure path before the exception is thrown. On
		/// success it is wrapped in a CHttpConnectionInfo and handed to StartHandleConnection as an
		/// own connection.
		/// </summary>
		public CBinaryTcpConnection ConnectToServer(IPEndPoint remoteep, object queryhandler)
		{
			int connecttimeout = 10000;
			uint connectbegintime = 0;
			int connectpasstime = 0;
			uint connectbegin = (uint)Environment.TickCount;

			IAsyncResult ardc = null;
			WaitHandle[] wh_array = null;
			int evt_n = 0;

			Socket sock = null;
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			ardc = sock.BeginConnect(remoteep, null, null);

			connectbegintime = (uint)Environment.TickCount - connectbegin;
			connectpasstime = Math.Max(0, connecttimeout - (int)connectbegintime);

			wh_array = new[] { ardc.AsyncWaitHandle, m_TCP.StopEvent };
			evt_n = ApiEvent.WaitForEventsCtrlAny(wh_array, connectpasstime);
			switch (evt_n)
			{
				case 0:
					try
					{
						sock.EndConnect(ardc);
					}
					catch
					{
						// The caught exception is discarded, and a newly constructed
						// SocketException is attached as the inner exception.
						sock.Close();
						throw new Exception("Sock Connect Error", new SocketException());
					}
					break;

				case 1:
					sock.Close();
					throw new Exception("Aborted");
				case WaitTimeoutResult:
					sock.Close();
					throw new Exception("Sock Connect Timeout");

				default:
					// never
					break;
			}

			// The HTTP-style fields are filled in so that a "301" retry through PrepareConnection
			// can reuse this info for the same host and port.
			CHttpConnectionInfo hconn = new CHttpConnectionInfo();
			hconn.iSockActive = new SocketWrapper(sock);
			hconn.HostPage = "/";
			hconn.HostDomain = remoteep.Address.ToString();
			hconn.HostPort = (ushort)remoteep.Port;
			hconn.HostOrigin = "http://" + remoteep.Address.ToString();

			// not failed here and connect successfull - do handle connection
			CBinaryTcpConnection conn = StartHandleConnection(hconn.iSockActive, true, hconn, queryhandler, null);
			if (conn != null)
			{
				// succeed connection
				return conn;
			}
			else
			{
				// connection failed. check if redirect or not

				if (hconn.TagResponse == "301")
				{
					// redirect
					// retry connect
					hconn.TagResponse = "";
					EHttpConnectionResult _tmpconnectres = EHttpConnectionResult.Success;
					return ConnectToServer(hconn, queryhandler, ref _tmpconnectres);
				}
				else
				{
					// really failed
					return null;
				}
			}
		}

		/// <summary>
		/// Makes up to 10 attempts. A result other than Success from PrepareConnection is returned
		/// unchanged through connectres. A "301" tag uses up one attempt, and any other null
		/// connection sets ProxyConnectionError. After 10 redirects it returns null with connectres
		/// still at Success.
		/// </summary>
		public CBinaryTcpConnection ConnectToServer(CHttpConnectionInfo hconn, object queryhandler, ref EHttpConnectionResult connectres)
		{
			int conn_tries = 10;
			while (conn_tries > 0)
			{
				connectres = m_TCP.PrepareConnection(hconn);

				if (connectres != EHttpConnectionResult.Success)
				{
					return null;
				}

				// not failed here and connect successfull - do handle connection
				CBinaryTcpConnection conn = StartHandleConnection(hconn.iSockActive, true, hconn, queryhandler, null);
				if (conn != null)
				{
					// succeed connection
					return conn;
				}
				else
				{
					// connection failed. check if redirect or not

					if (hconn.TagResponse == "301")
					{
						// redirect
						// retry connect
						hconn.TagResponse = "";
						conn_tries--;
					}
					else
					{
						// really failed
						connectres = EHttpConnectionResult.ProxyConnectionError;
						return null;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Sets the buffer sizes, creates the connection and records its socket, endpoints, handle
		/// and log flags, which are forced off when Silent is set. It registers the connection
		/// globally and with a queryhandler that implements ITcpConnectionHandler, then starts the
		/// reader. Own connections get a dedicated thread, and accepted ones get a pooled thread.
		/// </summary>
		protected virtual CBinaryTcpConnection StartHandleConnection(ISocketLike isock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler, object stateobj)
		{
			// preform socket parameters
			isock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, m_SocketRecvBuffer);
			isock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, m_SocketSendBuffer);

			CBinaryTcpConnection conn = CreateConnection(isock, myconnection, hconn, queryhandler, stateobj);
			if (conn == null)
			{
				m_TCP.SocketClosing(isock);
				return null;
			}
			conn.UnderlyingSocket = isock;
			conn.endpointr = isock.RemoteEndPoint as IPEndPoint;
			conn.endpointl = isock.LocalEndPoint as IPEndPoint;

			// set up handle
			conn.handle = isock.Handle.ToInt32();
			conn.IsMyConnection = myconnection;

			conn.LogPerformExceptions = !m_Silent && lanvaria.Classes.AppConfiguration.AppSettings[m_ConfigS + "_LogPerformExceptions"] == "1";

			conn.LogTransport = !m_Silent && lanvaria.Classes.AppConfiguration.AppSettings[m_ConfigS + "_LogTransport"] == "1";
			conn.LogTransportErrors = !m_Silent && lanvaria.Classes.AppConfiguration.AppSettings[m_ConfigS + "_LogTransportErrors"] == "1";
			conn.LogDebug = !m_Silent && lanvaria.Classes.AppConfiguration.AppSettings[m_ConfigS + "_LogDebug"] == "1";

			// The connection is registered before any reader starts, so lookups by handle succeed
			// from the first packet on.
			lock (m_Connections.SyncRoot)
			{
				m_Connections.Add(conn);
			}

			lock (m_ConnectionsH.SyncRoot)
			{
				m_ConnectionsH[conn.handle] = conn;
			}

			ITcpConnectionHandler hd = queryhandler as ITcpConnectionHandler;
			if (hd != null)
			{
				hd.RegisterConnection(conn);
			}

			if (myconnection)
			{
				ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo
				{
					ModuleLogPoint = string.Format("{0}Connection", m_ConfigS),
					Name = string.Format("{0}Connection", m_ConfigS),
					Log = m_DoLogThreads,
					InvokerAlternative = new CommonHandler(SockSingleReaderFunc),
					InvokerParam = new object[] { conn },
					Priority = ThreadPriority.Highest
				});
			}
			else
			{
				if (conn.LogTransport)
					TcpLogWrite(string.Format("Connection! Started in multithread. At start qn:{0}", conn.QueryNum));

				// Pools are keyed by local endpoint, so connections accepted on different
				// listeners never share a reader thread.
				int listenerport = conn.endpointl.Port;
				IPEndPoint listenerep = conn.endpointl;

				ArrayList threads = null;
				lock (m_MultiThreads.SyncRoot)
				{
					threads = m_MultiThreads[listenerep] as ArrayList;
					if (threads == null)
					{
						threads = new ArrayList();
						m_MultiThreads[listenerep] = threads;
					}
				}

				lock (threads.SyncRoot)
				{
					bool setToThread = false;
					// Takes the first pooled thread whose socket list is non-empty and below
					// m_MaxConnectionsOnThread. An empty list is skipped because its thread exits
					// once it finds zero sockets, so a socket added there would never be read.
					for (int itx = 0; itx < threads.Count; itx++)
					{
						MultiSockThreadInfo info = threads[itx] as MultiSockThreadInfo;
						lock (info.socksXX.SyncRoot)
						{
							if (info.socksXX.Count == 0)
								continue;
							if (info.socksXX.Count >= m_MaxConnectionsOnThread)
								continue;

							info.socksXX.Add(isock);
							info.connsXX[conn.handle] = conn;
							info.datasXX[conn.handle] = new Queue();
							info.port = listenerport;
							info.endpoint = listenerep;
							setToThread = true;

							// After adding the socket, connsXX and datasXX entries whose handle
							// has no socket in socksXX are pruned. For example, with sockets {A,B}
							// and connections {A,B,C}, entry C is removed from both tables.
							Hashtable hsocks = new Hashtable();
							for (int itxx = 0; itxx < info.socksXX.Count; itxx++)
							{
								ISocketLike sx = info.socksXX[itxx] as ISocketLike;
								hsocks[sx.Handle.ToInt32()] = sx;
							}

							DictionaryEntry[] cs = null;
							cs = new DictionaryEntry[info.connsXX.Count];
							info.connsXX.CopyTo(cs, 0);
							for (int itxx = 0; itxx < cs.Length; itxx++)
							{
								if (!hsocks.Contains(cs[itxx].Key))
								{
									info.connsXX.Remove(cs[itxx].Key);
								}
							}

							cs = new DictionaryEntry[info.datasXX.Count];
							info.datasXX.CopyTo(cs, 0);
							for (int itxx = 0; itxx < cs.Length; itxx++)
							{
								if (!hsocks.Contains(cs[itxx].Key))
								{
									info.datasXX.Remove(cs[itxx].Key);
								}
							}

							break;
						}
					}
					// No thread had room, so a new info is created holding just this socket. It is
					// added to the list before its thread starts, so the next accepted connection
					// can join it.
					if (!setToThread)
					{
						MultiSockThreadInfo info = new MultiSockThreadInfo();
						info.socksXX.Add(isock);
						info.connsXX[conn.handle] = conn;
						info.datasXX[conn.handle] = new Queue();
						info.port = listenerport;
						info.endpoint = listenerep;
						threads.Add(info);

						ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo
						{
							ModuleLogPoint = "TcpConnection",
							Name = "TcpConnection",
							Log = m_DoLogThreads,
							InvokerAlternative = new CommonHandler(SockMultiReaderFunc),
							InvokerParam = new object[] { info },
							Priority = ThreadPriority.Highest
						});
					}
				}
			}

			return conn;
		}

		/// <summary>
		/// Own connections are closed through the graceful path and accepted ones through
		/// SocketClosing. Nothing is unregistered here.
		/// </summary>
		public virtual void StopConnection(CBinaryTcpConnection conn)
		{
			if (conn != null && conn.UnderlyingSocket != null)
			{
				if (conn.IsMyConnection)
				{
					m_TCP.SocketGracefulClosing1(conn.UnderlyingSocket);
				}
				else
				{
					m_TCP.SocketClosing(conn.UnderlyingSocket);
				}
			}
		}

		public void StopConnection(ISocketLike isock)
		{
			if (isock != null)
			{
				m_TCP.SocketClosing(isock);
			}
		}

		/// <summary>
		/// Sends a shutdown only while the socket is still connected. The connection stays
		/// registered.
		/// </summary>
		public virtual void ShutdownConnection(CBinaryTcpConnection conn)
		{
			if (conn != null && conn.UnderlyingSocket != null)
			{
				if (conn.UnderlyingSocket.Connected)
				{
					m_TCP.SendShutdown(conn.UnderlyingSocket);
				}
			}
		}

		public void ShutdownConnection(ISocketLike isock)
		{
			if (isock != null)
			{
				if (isock.Connected)
				{
					m_TCP.SendShutdown(isock);
				}
			}
		}

		#region Sock Reader

		/// <summary>
		/// Every log line in this class passes through here and is dropped when m_AllowWriteTcp is
		/// false.
		/// </summary>
		protected void TcpLogWrite(string s) { if (m_AllowWriteTcp) lanvaria.LogServer.TcpLog.Write(s); }

		protected virtual object SockSingleReaderThreadStarted(CBinaryTcpConnection conn)
		{
			return null;
		}

		protected virtual void SockSingleReaderThreadFinal(CBinaryTcpConnection conn, object threadinfo)
		{
		}

		protected virtual void SockSingleReaderClearTick(CBinaryTcpConnection conn, object threadinfo)
		{
		}

		/// <summary>
		/// Loops forever: it runs the clear tick every m_ClearTimeout ms, then waits up to 500000
		/// µs (0.5 s) for readability so that ticks still run on an idle socket. A readable socket
		/// goes to ReadSockFuncSingle, and a Return result ends the thread. The finally block
		/// always unregisters and tears down.
		/// </summary>
		protected void SockSingleReaderFunc(object[] param)
		{
			Socket sock = null;
			CBinaryTcpConnection conn = param[0] as CBinaryTcpConnection;

			if (conn.LogTransport || m_LogListener)
			{
				TcpLogWrite(string.Format("Connection on {0}! Started in own thread. At start qn:{1}", m_Name, conn.QueryNum));
			}

			object singleInfo = SockSingleReaderThreadStarted(conn);

			TcpConnection tcp = new TcpConnection();

			ISocketLike isock = conn.UnderlyingSocket;
			sock = isock.GetRealSocket();

			uint lastclear = 0;
			uint lastlog = 0;
			Queue dqueue = new Queue();

			try
			{
				while (true)
				{
					uint nowt = (uint)Environment.TickCount;
					if (m_LogListener)
					{
						// Warns when one iteration took over a second. The check is skipped on the
						// first pass, while lastlog is still 0.
						uint thrWhilePass = nowt - lastlog;
						if (thrWhilePass > 1000 && lastlog != 0)
						{
							TcpLogWrite(string.Format("WARNING! Sock listener thread iteration over {0} ms", thrWhilePass));
						}
						lastlog = nowt;
					}

					// lastclear starts at 0, so the first clear tick normally fires on the first
					// iteration.
					if (nowt - lastclear > m_ClearTimeout)
					{
						lastclear = nowt;
						SockSingleReaderClearTick(conn, singleInfo);
					}

					ArrayList lookread = new ArrayList();
					lookread.Add(sock);
					Socket.Select(lookread, null, null, 500000);
					if (lookread.Count > 0)
					{
						EReadResult readstat = ReadSockFuncSingle(isock, conn, singleInfo, dqueue);
						switch (readstat)
						{
							case EReadResult.Return:
								return;
						}
					}
				}
			}
			catch (ObjectDisposedException)
			{
				// end
			}
			catch (Exception e)
			{
				if (conn.LogTransportErrors || m_LogListener)
				{
					TcpLogWrite(string.Format("Sock listener exception: {0}", e.ToString()));
				}

				// stop socket
				if (isock != null)
				{
					// The socket is closed and nulled here so that the finally block does not
					// close it again. The waiters first receive the real exception, then the fixed
					// socket error in finally.
					tcp.SocketClosing(isock);
					isock = null;
				}

				// clear waiters
				ClearWaitersOnSocketFinish(conn, e);
			}
			finally
			{
				if (isock != null)
				{
					tcp.SocketClosing(isock);
					isock = null;
				}

				// Teardown order: close the socket, run the subclass final hook, unregister from
				// both tables, clear waiters and performers, and mark the connection closed last.
				SockSingleReaderThreadFinal(conn, singleInfo);

				lock (m_Connections.SyncRoot)
				{
					m_Connections.Remove(conn);
				}

				lock (m_ConnectionsH.SyncRoot)
				{
					m_ConnectionsH.Remove(conn.handle);
				}

				SocketException oldex = new SocketException(10053);
				ClearWaitersOnSocketFinish(conn, oldex);

				ClearPerformersOnSocketFinish(conn);

				if (conn.LogTransport || m_LogListener)
				{
					TcpLogWrite(string.Format("Connection Finished on '{0}' {1}. Sock listener thread stopped", m_Name, conn.endpointr));
				}
				conn.MakeSocketClosed();
			}
		}

		protected virtual object SockMultiReaderThreadStarted(MultiSockThreadInfo info)
		{
			return null;
		}

		protected virtual void SockMultiReaderThreadFinal(MultiSockThreadInfo info, object threadinfo)
		{
		}

		protected virtual void SockMultiReaderClearTick(MultiSockThreadInfo info, object threadinfo)
		{
		}

		/// <summary>
		/// Works on a queue of received chunks, with conn.internal_CurrentDataLen as the total
		/// number of queued bytes. It returns NoHeader when fewer than the header bytes are queued,
		/// NoContent when the known packet length is not yet present, and WrongHeader when
		/// CheckHeader rejects the header. Ready means it has consumed exactly the header plus the
		/// body.
		/// </summary>
		protected EPacketReceiveMode CheckPacket(CBinaryTcpConnection conn, Queue dqueue, ref byte[] header, ref byte[] content)
		{
			byte[] bt = null;

			int alllength = conn.internal_CurrentDataLen;

			// < packetheadersize? wait for more data - no way we have any client with small data and big headers (bigger than content)
			if (alllength < m_PacketHeaderSize)
			{
				return EPacketReceiveMode.NoHeader;
			}

			// do not have all packet size?
			if (conn.WaitPacketLen > 0 && alllength < conn.WaitPacketLen)
			{
				return EPacketReceiveMode.NoContent;
			}

			////////////////////
			// read packet
			byte[] headerbytes = null;
			int readheadersize = 0;

			// If the first chunk holds the whole header, it is used in place. Otherwise the header
			// is assembled from successive chunks. Each chunk is dequeued and enqueued again, so
			// after the full rotation the queue is back in its original order.
			bt = (dqueue.Peek() as CPartialData).data;
			if (bt.Length >= m_PacketHeaderSize)
			{
				headerbytes = bt;
			}
			else
			{
				// must copy few arrays
				headerbytes = new byte[m_PacketHeaderSize];
				int d = dqueue.Count;
				for (int i = 0; i < d; i++)
				{
					CPartialData rp = dqueue.Dequeue() as CPartialData;
					if (readheadersize < m_PacketHeaderSize)
					{
						bt = rp.data;
						int copylen = Math.Min(m_PacketHeaderSize - readheadersize, bt.Length);
						Array.Copy(bt, 0, headerbytes, readheadersize, copylen);
						readheadersize += copylen;
					}
					dqueue.Enqueue(rp);
				}
			}
			////////////////////
			//header is there!

			int contentlen = 0;
			bool checkheaderok = this.CheckHeader(conn, headerbytes, ref contentlen) && contentlen >= 0 && contentlen <= m_MaxPackSize;

			if (!checkheaderok)
			{
				return EPacketReceiveMode.WrongHeader;
			}

			header = headerbytes;

			// Example: an 8-byte header with content 100 gives 108. With only 50 bytes queued,
			// WaitPacketLen becomes 108 and the result is NoContent.
			int packetsize = m_PacketHeaderSize + contentlen;

			if (alllength < packetsize)
			{
				conn.WaitPacketLen = packetsize;
				return EPacketReceiveMode.NoContent;
			}

			int bodysize = contentlen;
			// let's read body
			byte[] contentbytes = new byte[bodysize];
			int readbodysize = 0;

			// bodyleft counts header bytes still to skip. Example with header 8, body 100 and
			// chunks 60 and 80: the first chunk skips 8, copies 52 and is dequeued. The second
			// copies 48 and is replaced by its last 32 bytes, which stay at the head of the queue.
			// In total 108 bytes are subtracted from the queued length.
			int bodyleft = m_PacketHeaderSize;

			while ((readbodysize < bodysize) || (bodyleft > 0))
			{
				CPartialData dpart = dqueue.Peek() as CPartialData;
				bt = dpart.data;

				int dlen = bt.Length;

				// how many bytes should left
				int do_body_left = Math.Max(0, dlen - bodyleft);

				// odd len
				int chunklen = Math.Min(bodyleft, dlen);
				bodyleft -= chunklen;

				do_body_left = Math.Min(bodysize - readbodysize, do_body_left);

				if (chunklen < dlen && do_body_left > 0)
				{
					Array.Copy(bt, chunklen, contentbytes, readbodysize, do_body_left);
					readbodysize += do_body_left;
				}

				// do we have any ?
				int postpone_left = dlen - chunklen - do_body_left;

				if (postpone_left > 0)
				{
					byte[] bleft = new byte[postpone_left];
					Array.Copy(bt, dlen - postpone_left, bleft, 0, postpone_left);

					dpart.data = bleft;

					// Only the bytes consumed from this chunk are subtracted. The leftover tail is
					// still counted as queued.
					conn.internal_CurrentDataLen -= dlen - postpone_left;
				}
				else
				{
					dqueue.Dequeue();
					conn.internal_CurrentDataLen -= dlen;
				}
			}

			content = contentbytes;
			return EPacketReceiveMode.Ready;
		}

		/// <summary>
		/// Logs only when LogTransportErrors is set, then hands the original exception to the
		/// waiter hook.
		/// </summary>
		protected void SockCatch(ISocketLike isock, CBinaryTcpConnection conn, TcpConnection tcp, Exception ex)
		{
			// do silent here
			if (conn.LogTransportErrors)
			{
				TcpLogWrite(ex.ToString());
			}

			// clear waiters
			ClearWaitersOnSocketFinish(conn, ex);
		}

		/// <summary>
		/// Removes one connection from its pooled thread and from the global lists, and closes its
		/// socket.
		/// </summary>
		protected virtual void SockFinal(ISocketLike isock, CBinaryTcpConnection conn, TcpConnection tcp, ArrayList socksXX, Hashtable connsXX, Hashtable datasXX)
		{
			// remove from tcp and other connections
			if (isock != null)
			{
				lock (socksXX.SyncRoot)
				{
					socksXX.Remove(isock);

					connsXX.Remove(conn.handle);
					datasXX.Remove(conn.handle);
				}
			}
			else if (conn != null)
			{
				lock (socksXX.SyncRoot)
				{
					connsXX.Remove(conn.handle);
					datasXX.Remove(conn.handle);
				}
			}

			if (isock != null)
			{
				tcp.SocketClosing(isock);
			}
			isock = null;

			lock (m_Connections.SyncRoot)
			{
				m_Connections.Remove(conn);
			}

			lock (m_ConnectionsH.SyncRoot)
			{
				m_ConnectionsH.Remove(conn.handle);
			}

			// Waiters are cleared with this fixed socket error even after SockCatch has already
			// passed them the real exception.
			SocketException oldex = new SocketException(10053);
			ClearWaitersOnSocketFinish(conn, oldex);

			ClearPerformersOnSocketFinish(conn);

			if (conn.LogTransport)
			{
				TcpLogWrite("Connection! Finished");
			}
			conn.MakeSocketClosed();
		}

		/// <summary>
		/// Drops null, disconnected or handle -1 entries from socksXX, stepping the index back
		/// after RemoveAt so the next entry is not skipped. It then finalizes each connection whose
		/// handle is gone from socksXX and whose own socket is not connected. The connection table
		/// is copied first because SockFinal removes entries from it. SockFinal takes the socksXX
		/// lock again on the same thread, which Monitor allows.
		/// </summary>
		protected void FilterSocketsOnMultiThread(TcpConnection tcp, ArrayList socksXX, Hashtable connsXX, Hashtable datasXX)
		{
			int removed = 0;

			lock (socksXX.SyncRoot)
			{
				Hashtable hsocks = new Hashtable();
				for (int i = 0; i < socksXX.Count; i++)
				{
					ISocketLike s = socksXX[i] as ISocketLike;
					if (null == s || !s.Connected || s.Handle.Equals(-1))
					{
						socksXX.RemoveAt(i);
						i--;
						removed++;
						continue;
					}
					hsocks[s.Handle.ToInt32()] = s;
				}

				DictionaryEntry[] cs = new DictionaryEntry[connsXX.Count];
				connsXX.CopyTo(cs, 0);
				for (int i = 0; i < cs.Length; i++)
				{
					CBinaryTcpConnection conn = cs[i].Value as CBinaryTcpConnection;
					// A value that is not a connection ends the scan.
					if (conn == null)
						break;

					if (!hsocks.Contains(conn.handle))
					{
						if (!(conn.UnderlyingSocket.Connected && !conn.UnderlyingSocket.Handle.Equals(-1)))
						{
							if (m_LogListener)
							{
								TcpLogWrite(string.Format("--- MultiSock listener finalized socket {0}", conn.endpointr.ToString()));
							}
							SockFinal(null, conn, tcp, socksXX, connsXX, datasXX);
						}
					}
				}
			}

			if (m_LogListener)
			{
				// The removed count covers only entries dropped from socksXX, not connections
				// finalized above.
				TcpLogWrite(string.Format("<-- MultiSock listener removed {0} socks due to exception. Remain {1}/{2}", removed, socksXX.Count, connsXX.Count));
			}
		}

		/// <summary>
		/// Removes the connection from its pooled thread's tables and from both global tables
		/// without closing the socket, then sleeps 500 ms. The pool is found by local endpoint, and
		/// the search stops at the first thread that holds the handle.
		/// </summary>
		protected void DetachConnection(CBinaryTcpConnection conn)
		{
			ISocketLike isock = conn.UnderlyingSocket;

			// remove from tcp and other connections
			ArrayList multi_threads = null;
			lock (m_MultiThreads.SyncRoot)
			{
				multi_threads = m_MultiThreads[conn.endpointl] as ArrayList;
			}

			lock (multi_threads.SyncRoot)
			{
				for (int itx = 0; itx < multi_threads.Count; itx++)
				{
					MultiSockThreadInfo info = multi_threads[itx] as MultiSockThreadInfo;
					lock (info.socksXX.SyncRoot)
					{
						if (info.connsXX.ContainsKey(conn.handle))
						{
							if (isock != null)
							{
								info.socksXX.Remove(isock);
								info.connsXX.Remove(conn.handle);
								info.datasXX.Remove(conn.handle);
							}
							else
							{
								info.connsXX.Remove(conn.handle);
								info.datasXX.Remove(conn.handle);
							}
							break;
						}
					}
				}
			}

			lock (m_Connections.SyncRoot)
			{
				m_Connections.Remove(conn);
			}
			lock (m_ConnectionsH.SyncRoot)
			{
				m_ConnectionsH.Remove(conn.handle);
			}

			if (conn.LogTransport)
			{
				TcpLogWrite("Connection! Detached");
			}
			Thread.Sleep(500);
		}

		/// <summary>
		/// socksXX holds ISocketLike entries. connsXX and datasXX map the Int32 handle to the
		/// connection and to its Queue of CPartialData. All three are guarded by socksXX.SyncRoot.
		/// </summary>
		protected class MultiSockThreadInfo
		{
			public int port;
			public IPEndPoint endpoint;
			public ArrayList socksXX = new ArrayList();
			public Hashtable connsXX = new Hashtable();
			public Hashtable datasXX = new Hashtable();
		}

		/// <summary>
		/// Each cycle takes a snapshot of the socket list under its lock, exits when the list is
		/// empty, and waits up to 0.5 s in Select. Each readable socket is matched to its
		/// connection by handle. A missing mapping triggers filtering, and a Return result or an
		/// exception finalizes that connection. If Select itself throws, the thread sleeps 20 ms
		/// and filters.
		/// </summary>
		protected void SockMultiReaderFunc(object[] param)
		{
			MultiSockThreadInfo info = param[0] as MultiSockThreadInfo;
			IPEndPoint listenerep = null;

			if (m_LogListener)
			{
				TcpLogWrite(string.Format("Started multisock listener thread on '{0}', ep {1}", m_Name, info.endpoint));
			}

			object multiInfo = SockMultiReaderThreadStarted(info);
			try
			{
				ArrayList socksXX = info.socksXX;
				Hashtable connsXX = info.connsXX;
				Hashtable datasXX = info.datasXX;
				listenerep = info.endpoint;

				TcpConnection tcp = new TcpConnection();
				CReadStat stat = new CReadStat();
				while (true)
				{
					uint begintick = (uint)Environment.TickCount;
					if (m_LogListener)
					{
						// lasttick and logtick change only while m_LogListener is on. They feed
						// the slow-step warnings below.
						uint beginpass = begintick - stat.lasttick;
						if (beginpass > 1000 && stat.lasttick != 0)
						{
							TcpLogWrite(string.Format("WARNING! MultiSock listener thread cycle iteration lasted {0} ms. ReadCnt {1}. Parts {2}. Packs {3}", beginpass, stat.lastsockcnt, stat.lastparts, stat.lastpackets));
						}
						stat.lasttick = begintick;
						stat.logtick = begintick;
					}

					stat.lastsockcnt = 0;
					stat.lastbytes = 0;
					stat.lastparts = 0;
					stat.lastpackets = 0;

					if (begintick - stat.lastcleartick > m_ClearTimeout)
					{
						stat.lastcleartick = begintick;
						SockMultiReaderClearTick(info, multiInfo);
						if (m_LogListener)
						{
							uint clearok = (uint)Environment.TickCount;
							uint cleardiff = clearok - stat.logtick;
							if (cleardiff > 500)
							{
								TcpLogWrite(string.Format("WARNING! MultiSock listener thread clear operation lasted {0} ms", cleardiff));
							}
							stat.logtick = clearok;
						}
					}

					ArrayList lookread = new ArrayList();

					lock (socksXX.SyncRoot)
					{
						for (int itx = 0; itx < socksXX.Count; itx++)
						{
							ISocketLike iisock = socksXX[itx] as ISocketLike;
							lookread.Add(iisock.GetRealSocket());
						}
					}
					if (m_LogListener)
					{
						uint createret = (uint)Environment.TickCount;
						uint lockdiff = createret - stat.logtick;
						if (lockdiff > 200)
						{
							TcpLogWrite(string.Format("WARNING! MultiSock listener thread createlist operation lasted {0} ms", lockdiff));
						}
						stat.logtick = createret;
					}


					// This empty exit is why StartHandleConnection never places a new socket on a
					// thread whose list is empty.
					if (lookread.Count == 0)
					{
						if (m_LogListener)
						{
							TcpLogWrite("MultiSock listener found 0 socks. Exit");
						}
						// meet empty thread - finish if empty
						return;
					}

					// Every 60 seconds this logs socket, byte and packet totals, even when
					// m_LogListener is off.
					if (begintick - stat.lastlog > 60000)
					{
						stat.lastlog = begintick;
						TcpLogWrite(string.Format("MultiSock info. Socks: {0}, Bytes: {1}, Packs: {2}", lookread.Count, stat.readbytes, stat.readpackets));
					}


					try
					{
						// Select trims lookread down to the readable sockets, so the loop below
						// visits only those.
						Socket.Select(lookread, null, null, 500000);

						if (m_LogListener)
						{
							uint pollok = (uint)Environment.TickCount;
							uint polldiff = pollok - stat.logtick;
							if (polldiff > 600)
							{
								TcpLogWrite(string.Format("WARNING! MultiSock listener thread select operation lasted {0} ms", polldiff));
							}
							stat.logtick = pollok;
						}

						stat.lastsockcnt = (uint)lookread.Count;
						for (int itx = 0; itx < lookread.Count; itx++)
						{
							ISocketLike isock = null;
							CBinaryTcpConnection conn = null;
							Queue dqueue = null;
							try
							{
								Socket s = lookread[itx] as Socket;
								int sHandle = s.Handle.ToInt32();

								conn = connsXX[sHandle] as CBinaryTcpConnection;
								dqueue = datasXX[sHandle] as Queue;

								if (null == conn || null == dqueue)
								{
									FilterSocketsOnMultiThread(tcp, socksXX, connsXX, datasXX);
									continue;
								}

								isock = conn.UnderlyingSocket;

								EReadResult readstat = ReadSockFuncMulti(isock, conn, multiInfo, dqueue, stat);

								if (EReadResult.Return == readstat)
								{
									SockFinal(isock, conn, tcp, socksXX, connsXX, datasXX);
								}
							}
							catch (ObjectDisposedException)
							{
								// final selected socket
								SockFinal(isock, conn, tcp, socksXX, connsXX, datasXX);
							}
							catch (System.Exception e)
							{
								if (conn == null)
								{
									FilterSocketsOnMultiThread(tcp, socksXX, connsXX, datasXX);
								}
								else
								{
									SockCatch(isock, conn, tcp, e);
									SockFinal(isock, conn, tcp, socksXX, connsXX, datasXX);
								}
							}
						}
					}
					catch (System.Exception e)
					{
						if (m_LogListener)
						{
							TcpLogWrite(string.Format("MultiSock listener select exception: {0}", e.ToString()));
						}

						Thread.Sleep(20);
						// lost all sockets, meet conditions and filter all
						if (socksXX == null)
						{
							return;
						}
						FilterSocketsOnMultiThread(tcp, socksXX, connsXX, datasXX);
					}
				}
			}
			catch (Exception e)
			{
				if (m_LogListener)
				{
					TcpLogWrite(string.Format("MultiSock listener thread exception: {0}", e.ToString()));
				}
			}
			finally
			{
				// remove from thread group without locking list
				ArrayList arrx = null;
				lock (m_MultiThreads.SyncRoot)
				{
					arrx = m_MultiThreads[listenerep] as ArrayList;
				}
				if (arrx != null)
				{
					lock (arrx.SyncRoot)
					{
						arrx.Remove(info);
					}
				}

				SockMultiReaderThreadFinal(info, multiInfo);
				if (m_LogListener)
				{
					TcpLogWrite("MultiSock listener thread stopped");
				}
			}
		}

		/// <summary>
		/// TLS sockets use the queued path. Plain sockets block until exactly the header bytes and
		/// then exactly the body bytes have arrived. Zero bytes at any point is treated as the peer
		/// closing and returns Return.
		/// </summary>
		protected virtual EReadResult ReadSockFuncSingle(ISocketLike isock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue)
		{
			if (isock.IsTls)
			{
				return ReadSockFuncX(isock, conn, threadinfo, dqueue, null, false);
			}

			byte[] readbytes = new byte[m_PacketHeaderSize];
			int readbytesoffset = 0;
			int readcnt;

			while (readbytesoffset < m_PacketHeaderSize)
			{
				readcnt = isock.Receive(ref readbytes, readbytesoffset, m_PacketHeaderSize - readbytesoffset, SocketFlags.None);

				if (readcnt == 0)
				{
					if (conn.LogDebug)
					{
						TcpLogWrite("@<--- 0 received");
					}

					return EReadResult.Return;
				}

				readbytesoffset += readcnt;
				if (conn.LogDebug)
				{
					TcpLogWrite(string.Format("            read header cycle. read:{0}, totalread:{1}, toread:{2}", readcnt, readbytesoffset, 40));
				}
			}

			// Measured before CheckHeader. On rejection, only that many bytes are discarded, and
			// the next call reads a fresh header from whatever follows.
			int available = isock.Available;

			int bodylen = 0;
			bool checkheaderok = this.CheckHeader(conn, readbytes, ref bodylen) && bodylen >= 0 && bodylen <= m_MaxPackSize;
			byte[] skiplost;

			if (!checkheaderok)
			{
				skiplost = new byte[available];
				isock.Receive(ref skiplost);
				return EReadResult.Continue;
			}

			int bodysize = bodylen;
			int bodybytesoffset = 0;
			byte[] bodybytes = new byte[bodysize];

			while (bodybytesoffset < bodysize)
			{
				int rr = isock.Receive(ref bodybytes, bodybytesoffset, bodysize - bodybytesoffset, SocketFlags.None);

				if (rr == 0)
				{
					return EReadResult.Return;
				}

				bodybytesoffset += rr;
				if (conn.LogDebug)
				{
					TcpLogWrite(string.Format("            read cycle. read:{0}, totalread:{1}, toread:{2}", rr, bodybytesoffset, bodysize));
				}
			}

			SockSingleReaderGotPacket(conn, threadinfo, readbytes, bodybytes);

			return EReadResult.None;
		}

		/// <summary>
		/// Pooled readers always take the queued path, so partial packets wait in the connection's
		/// queue between Select cycles.
		/// </summary>
		protected virtual EReadResult ReadSockFuncMulti(ISocketLike isock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
		{
			return ReadSockFuncX(isock, conn, threadinfo, dqueue, stat, true);
		}

		/// <summary>
		/// Reads exactly the bytes currently Available. A readable socket with nothing available
		/// reads 0 here, which is treated as closed. The chunk is queued, and as many whole packets
		/// as the queue holds are delivered.
		/// </summary>
		protected virtual EReadResult ReadSockFuncX(ISocketLike isock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat, bool multi)
		{
			int av = isock.Available;

			byte[] buffer = new byte[av];
			int rr = isock.Receive(ref buffer);

			if (stat != null)
			{
				stat.lastbytes += (uint)rr;
				stat.readbytes += (uint)rr;
			}

			if (rr == 0)
			{
				if (conn.LogDebug)
				{
					TcpLogWrite("@<--- 0 received");
				}

				return EReadResult.Return;
			}

			if (conn.LogDebug)
			{
				TcpLogWrite(string.Format("            read cycle. read:{0}", rr));
			}

			// The buffer is trimmed so that the queued chunk length and internal_CurrentDataLen
			// count only the bytes actually received.
			if (rr < av)
			{
				byte[] rrb = new byte[rr];
				Array.Copy(buffer, 0, rrb, 0, rr);
				buffer = rrb;
			}

			dqueue.Enqueue(new CPartialData(buffer));

			conn.internal_CurrentDataLen += buffer.Length;

			while (dqueue.Count > 0)
			{
				byte[] cheadb = null;
				byte[] contb = null;

				EPacketReceiveMode check = CheckPacket(conn, dqueue, ref cheadb, ref contb);
				if (stat != null)
				{
					stat.lastparts++;
				}

				switch (check)
				{
					case EPacketReceiveMode.NoHeader:
						conn.WaitPacketLen = 0;
						return EReadResult.None;

					// A rejected header drops the whole first chunk, not just one byte, and
					// parsing resumes at the next chunk.
					case EPacketReceiveMode.WrongHeader:
						conn.WaitPacketLen = 0;
						CPartialData p = dqueue.Dequeue() as CPartialData;
						conn.internal_CurrentDataLen -= p.data.Length;
						break;

					case EPacketReceiveMode.Ready:
						// call with lock
						conn.WaitPacketLen = 0;
						if (stat != null)
						{
							stat.lastpackets++;
							stat.readpackets++;
						}
						if (multi)
						{
							SockMultiReaderGotPacket(conn, threadinfo, cheadb, contb);
						}
						else
						{
							SockSingleReaderGotPacket(conn, threadinfo, cheadb, contb);
						}
						break;

					// NoContent lands here and keeps WaitPacketLen, so later calls can return
					// early until the full packet is queued.
					default:
						// ignore all packets
						return EReadResult.None;
				}
			}

			return EReadResult.None;
		}

		#endregion

		/// <summary>
		/// Locks on the socket object, so concurrent senders on one connection cannot interleave
		/// their bytes. Each pass waits up to 100 ms for writability and sends what it can. The
		/// loop repeats until every byte is out or the socket reports an error, which throws
		/// BinaryTcpException.
		/// </summary>
		protected virtual bool SendPacket(CBinaryTcpConnection conn, byte[] packetbytes)
		{
			int offset = 0;
			int total = packetbytes.Length;

			lock (conn.UnderlyingSocket)
			{
				while (offset < total)
				{
					Socket sox = conn.UnderlyingSocket.GetRealSocket();
					ArrayList sendok = new ArrayList();
					sendok.Add(sox);
					ArrayList senderr = new ArrayList();
					senderr.Add(sox);
					Socket.Select(null, sendok, senderr, 100000);
					if (sendok.Count == 1)
					{
						int sent = conn.UnderlyingSocket.Send(packetbytes, offset, total - offset, SocketFlags.None);
						offset += sent;
						if (conn.LogDebug)
						{
							TcpLogWrite(string.Format("            write cycle. sent:{0}, totalsent:{1}, tosend:{2}", sent, offset, total));
						}
					}
					else if (senderr.Count == 1)
					{
						throw new BinaryTcpException("Sock error while sending");
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Hook called at teardown with the exception that ended the connection. The base version
		/// does nothing.
		/// </summary>
		protected virtual void ClearWaitersOnSocketFinish(CBinaryTcpConnection conn, Exception ex)
		{
		}

		/// <summary>
		/// Hook called once per teardown, after the waiters are cleared. The base version does
		/// nothing.
		/// </summary>
		protected virtual void ClearPerformersOnSocketFinish(CBinaryTcpConnection conn)
		{
		}

	}
}
