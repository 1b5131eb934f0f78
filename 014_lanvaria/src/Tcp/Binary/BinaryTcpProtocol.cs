/*
 * Runs a binary packet protocol over TCP, both for connections this process opens and for ones a
 * listener accepts. Packet framing and handling are left to a subclass through abstract hooks such
 * as CheckHeader, CreateConnection and the GotPacket methods. StartHandleConnection registers
 * every connection in a list and in a handle-keyed table, then gives it a reader. An outgoing
 * connection gets its own thread that reads each packet with blocking receives, while an accepted
 * one joins a shared thread that polls many sockets per local endpoint and cuts packets from
 * queued chunks with CheckPacket. On end of stream or error, either reader removes the connection
 * from the tables, releases waiters through virtual hooks and marks it closed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using lanvaria.Objects;
using lanvaria.Objects.Static;
using lanvaria.Service;

namespace lanvaria.Tcp.Binary
{
	/// <summary>
	/// произвольный протокол для бинарного обмена пакетами по TCP поверх соединения
	/// с сервером системы
	/// </summary>
	public abstract class BinaryTcpProtocol
	{
		protected string m_ConfigS = "BINARYTCP";
		protected string m_Name = "";
		protected bool m_LogDebug;
		protected bool m_LogTransport;
		protected bool m_LogListener;
		protected bool m_LogPackets;
		protected TcpConnection m_TCP = new TcpConnection();
		/// <summary>
		/// Every registered connection, in order of registration; it is added and removed under its
		/// SyncRoot, and GetConnections hands out this same list.
		/// </summary>
		protected ArrayList m_Connections = new ArrayList();
		/// <summary>
		/// The same connections keyed by the integer socket handle taken in StartHandleConnection;
		/// GetConnection looks up by that key.
		/// </summary>
		protected Hashtable m_ConnectionsH = new Hashtable();

		protected int m_DefaultTimeout = 60000;

		/// <summary>
		/// Upper bound on a body length reported by CheckHeader; both readers treat a larger or a
		/// negative length as a wrong header.
		/// </summary>
		protected int m_MaxPackSize = 65536; // 64 килобайты

		// способ чтения/записи синхронизированных пакетов 1 и N
		protected ESendSyncThreadMode m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
		protected ESendSyncThreadMode m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
		
		/// <summary>
		/// Created on the first StartListener and reused after StopListener, so a restart keeps the
		/// same accept callback.
		/// </summary>
		protected TcpSocketListener m_Listener;
		protected ushort m_ListenerPort;
		protected bool m_DoLogThreads;
		protected bool m_ListenerStarted;

		/// <summary>
		/// Applied in StartHandleConnection to every socket as the receive and send buffer sizes;
		/// the constructor can override both from config.
		/// </summary>
		protected int m_SocketRecvBuffer = 65536;
		protected int m_SocketSendBuffer = 65536;
		
		protected short m_DefaultInitProto;
		/// <summary>
		/// Number of header bytes each reader gathers before asking CheckHeader for the body
		/// length; the constructor sets it to 0.
		/// </summary>
		protected int m_PacketHeaderSize;
		// долен стоять отступ при отсутствии данных на сокете
		protected int m_ClearTimeout = 30000;
		// маскимальное кол-во соединений на 1 точку приема
		protected int m_MaxConnectionsOnThread =
			64;

		// разрешена ли запись tcp лога (основную работу в лог все равно перекроет bAllow)
		protected bool m_AllowWriteTcp = true;
		// мультипоточные прослушивалки портов
		protected Hashtable m_MultiThreads =
			new Hashtable();

		public BinaryTcpProtocol() : this("BINARYTCP")
		{
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public BinaryTcpProtocol(string configs)
		{
			// Every setting below is read from AppSettings as the prefix, an underscore and a key,
			// so instances with different prefixes are configured apart; for example prefix
			// BINARYTCP and key DefaultProto read BINARYTCP_DefaultProto.
			m_ConfigS = configs;
			m_LogDebug = (lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_LogDebug", m_ConfigS)] == "1");
			m_LogTransport = (lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_LogTransform", m_ConfigS)] == "1");
			// Unlike the other flags, listener logging is switched on here unconditionally and is
			// not read from config.
			m_LogListener = true;
			m_LogPackets = (lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_LogPackets", m_ConfigS)] == "1");

			m_PacketHeaderSize = 0;
			m_DefaultInitProto = 0;
			string s = lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_DefaultProto",m_ConfigS)];
			// Numeric settings follow one pattern: a missing or empty value keeps the default, and
			// a value that fails to parse is swallowed by the empty catch, so the default stays as
			// well.
			if(s != null && s != "") 
			{
				try {
					m_DefaultInitProto = Int16.Parse(s);
				}
				catch {}
			}

			
			m_MaxConnectionsOnThread = 64;
			string s_MaxConnectionsOnThread = lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_MaxConnectionsOnThread",m_ConfigS)];
			if(s_MaxConnectionsOnThread != null && s_MaxConnectionsOnThread != "") 
			{
				try {
					m_MaxConnectionsOnThread = Int32.Parse(s_MaxConnectionsOnThread);
				}
				catch {}
			}

			m_SocketRecvBuffer = 65536;
			string s_RecvBufferSize = lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_RecvBufferSize",m_ConfigS)];
			if(s_RecvBufferSize != null && s_RecvBufferSize != "") 
			{
				try {
					m_SocketRecvBuffer = Int32.Parse(s_RecvBufferSize);
				}
				catch {}
			}

			m_SocketSendBuffer = 65536;
			string s_SendBufferSize = lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_SendBufferSize",m_ConfigS)];
			if(s_SendBufferSize != null && s_SendBufferSize != "") 
			{
				try {
					m_SocketSendBuffer = Int32.Parse(s_SendBufferSize);
				}
				catch {}
			}

			// Mode keys accept a digit, a short word or the word with "thread" appended; any other
			// text leaves the default, WriterThread for mode 1 and Async for mode N. Matching is
			// case-sensitive, so "Reader" is ignored.
			m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
			string sSyncThreadTypeWriter = lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_SyncWriterMode1",m_ConfigS)];
			if(sSyncThreadTypeWriter != null && sSyncThreadTypeWriter != "") 
			{
				switch(sSyncThreadTypeWriter)
				{
					case "0": m_SendSyncThreadMode1 = ESendSyncThreadMode.Reader; break;
					case "reader": m_SendSyncThreadMode1 = ESendSyncThreadMode.Reader; break;
					case "readerthread": m_SendSyncThreadMode1 = ESendSyncThreadMode.Reader; break;

					case "1": m_SendSyncThreadMode1 = ESendSyncThreadMode.Async; break;
					case "async": m_SendSyncThreadMode1 = ESendSyncThreadMode.Async; break;
					case "asyncthread": m_SendSyncThreadMode1 = ESendSyncThreadMode.Async; break;

					case "2": m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread; break;
					case "writer": m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread; break;
					case "writerthread": m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread; break;
				}
			}

			m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
			sSyncThreadTypeWriter = lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_SyncWriterModeN",m_ConfigS)];
			if(sSyncThreadTypeWriter != null && sSyncThreadTypeWriter != "") 
			{
				switch(sSyncThreadTypeWriter)
				{
					case "0": m_SendSyncThreadModeN = ESendSyncThreadMode.Reader; break;
					case "reader": m_SendSyncThreadModeN = ESendSyncThreadMode.Reader; break;
					case "readerthread": m_SendSyncThreadModeN = ESendSyncThreadMode.Reader; break;

					case "1": m_SendSyncThreadModeN = ESendSyncThreadMode.Async; break;
					case "async": m_SendSyncThreadModeN = ESendSyncThreadMode.Async; break;
					case "asyncthread": m_SendSyncThreadModeN = ESendSyncThreadMode.Async; break;

					case "2": m_SendSyncThreadModeN = ESendSyncThreadMode.WriterThread; break;
					case "writer": m_SendSyncThreadModeN = ESendSyncThreadMode.WriterThread; break;
					case "writerthread": m_SendSyncThreadModeN = ESendSyncThreadMode.WriterThread; break;
				}
			}

			// This default of 10 seconds replaces the 30-second field initializer before config
			// can override it.
			m_ClearTimeout = 10000;
			string s_ClearTimeout = lanvaria.Classes.AppConfiguration.AppSettings[
				String.Format("{0}_ClearTimeout",m_ConfigS)];
			if(s_ClearTimeout != null && s_ClearTimeout != "") 
			{
				try {
					m_ClearTimeout = Int32.Parse(s_ClearTimeout);
				}
				catch {}
			}
		}

		public bool LogDebug
		{
			get { return m_LogDebug; }
			set { m_LogDebug = value; }
		}

		public bool LogTransport
		{
			get { return m_LogTransport; }
			set { m_LogTransport = value; }
		}

		public bool LogListener
		{
			get { return m_LogListener; }
			set { m_LogListener = value; }
		}

		public bool LogPackets
		{
			get { return m_LogPackets; }
			set { m_LogPackets = value; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public ushort ListenerPort
		{
			// While the listener runs, the port is read back from the listener rather than from
			// the stored field.
			get { return (m_ListenerStarted)?(ushort)m_Listener.LocalPort:m_ListenerPort; }
			set { 
				// Setting the port while listening is silently ignored; stop the listener first,
				// and the new value is used at the next StartListener.
				if(m_ListenerStarted) return;
				m_ListenerPort = value;
			}
		}

		public bool DoLogThreads
		{
			get { return m_DoLogThreads; }
			set { m_DoLogThreads = value; }
		}

		public bool ListenerStarted
		{
			get { return m_ListenerStarted; }
		}

		public void StartListener()
		{
			// The listener hands accepted sockets to the subclass through TcpConnectionFunc; that
			// invoker is bound only once, here.
			if(m_Listener == null) 
			{
				m_Listener = new TcpSocketListener();
				m_Listener.HandleClientConnInvoker = new HandleClientTcpConnectionInvoker(TcpConnectionFunc);
			}
			// The stored port is copied into the listener on every start, so a port set between
			// Stop and Start takes effect.
			m_Listener.LocalPort = m_ListenerPort;
			m_Listener.Start();
			m_ListenerStarted = true;
		}

		public void StopListener()
		{
			// The flag is cleared before the listener stops, so ListenerPort at once stops reading
			// the listener's port and accepts new values.
			m_ListenerStarted = false;
			if(m_Listener != null) 
			{
				m_Listener.Stop();
			}
		}

		protected abstract void TcpConnectionFunc(System.Net.Sockets.Socket sock);
		
		protected bool m_FilterTargetInvocationException;
		public bool FilterTargetInvocationException
		{
			get { return m_FilterTargetInvocationException; }
			set { m_FilterTargetInvocationException = value; }
		}

		protected bool m_Silent;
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
		/// Returns the live list, not a copy; reader threads add and remove entries concurrently,
		/// so an enumerating caller should lock its SyncRoot.
		/// </summary>
		public ArrayList GetConnections()
		{
			return m_Connections;
		}

		/// <summary>
		/// Null when no connection has this handle or the stored entry is of another type, since
		/// the lookup uses "as".
		/// </summary>
		public CBinaryTcpConnection GetConnection(int handle)
		{
			return m_ConnectionsH[handle] as CBinaryTcpConnection;
		}

		public CBinaryTcpConnection GetFirstConnection()
		{
			if(m_Connections.Count > 0) 
			{
				return m_Connections[0] as CBinaryTcpConnection;
			}
			return null;
		}

		/// <summary>
		/// подконнект'иться к определнному хосту (адрес или имя хоста)
		/// </summary>
		/// <param name="address"></param>
		/// <param name="port"></param>
		/// <param name="queryhandler"></param>
		/// <returns></returns>
		public CBinaryTcpConnection ConnectToServer(string address, ushort port, object queryhandler)
		{
			string sHost = address;
			int iPort = port;
			int iTimeOut = 10000;
			uint iWaitedTime = 0;
			int iTimeOutActual = 0;
			uint iStart = (uint)Environment.TickCount;
			IPAddress ipAddress = null;
			IPEndPoint myend = null;
			IAsyncResult ar0 = null;
			WaitHandle[] waits = null;
			int iWaitRes = 0;
			try
			{
				// A literal IP address is used directly; any parse failure is taken to mean a host
				// name and leads to DNS resolution.
				ipAddress = IPAddress.Parse(address);
				// если мы сюда попали, значит адрес распаршен норм
			}
			catch
			{
				// Resolution runs asynchronously so it can be cut short: the wait below ends on
				// the DNS result, on the connection manager's stop event, or when the 10-second
				// budget runs out.
				ar0 = Dns.BeginGetHostEntry(sHost, null, null);
				iWaitedTime = (uint)Environment.TickCount-iStart;
				// The remaining budget is the 10-second total minus the time already spent,
				// clamped at zero; for example 300 ms spent leaves 9700 ms.
				iTimeOutActual = Math.Max(0, iTimeOut-(int)iWaitedTime);
				waits = new WaitHandle[2]{ ar0.AsyncWaitHandle, m_TCP.StopEvent };

				// Result 0 means the DNS handle fired, 1 means the stop event fired and 258 is
				// handled as the timeout; each failure surfaces as a plain Exception with a fixed
				// message.
				iWaitRes = ApiEvent.WaitForEventsCtrlAny(waits, iTimeOutActual);
				switch(iWaitRes)
				{
					case 0: // всё нормально
					{
						IPHostEntry r = null;
						try
						{
							r = Dns.EndGetHostEntry(ar0);
							ipAddress = Utils.GetHostAddress(r);
						}
						catch {}
						if(ipAddress == null) 
						{
							throw new Exception("Resolve Domain Error");
						}
						break;
					}
					case 1: // вырубили
					{
						throw new Exception("Aborted");							
					}
					case 258:
					{
						// TimeOut
						throw new Exception("Resolve Domain Timeout");
					}
				}
			}

			// Literal and resolved addresses both go through the IPEndPoint overload, which
			// applies its own fresh 10-second connect timeout.
			myend = new IPEndPoint(ipAddress, iPort);
			return ConnectToServer(myend, queryhandler);

		}

		/// <summary>
		/// подконнект'иться к определнному хосту
		/// </summary>
		/// <param name="remoteep"></param>
		/// <param name="queryhandler"></param>
		/// <returns></returns>
		public CBinaryTcpConnection ConnectToServer(IPEndPoint remoteep, object queryhandler)
		{
			// The connect timeout is fixed at 10 seconds and is not taken from DefaultTimeout.
			int iTimeOut = 10000;
			uint iWaitedTime = 0;
			int iTimeOutActual = 0;
			uint iStart = (uint)Environment.TickCount;

			IAsyncResult ar0 = null;
			WaitHandle[] waits = null;
			int iWaitRes = 0;

			Socket sock = null;
			// The socket is always an IPv4 stream socket, so the endpoint given to this overload
			// must be an IPv4 address.
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			ar0 = sock.BeginConnect(remoteep, null, null);
			iWaitedTime = (uint)Environment.TickCount-iStart;
			iTimeOutActual = Math.Max(0, iTimeOut-(int)iWaitedTime);
			waits = new WaitHandle[2]{ ar0.AsyncWaitHandle, m_TCP.StopEvent };

			iWaitRes = ApiEvent.WaitForEventsCtrlAny(waits, iTimeOutActual);
			switch(iWaitRes)
			{
				case 0: // всё нормально
				{
					// EndConnect reports the actual outcome of the connect; on failure the socket
					// is closed before the exception is thrown.
					try { sock.EndConnect(ar0); } 
					catch
					{
						sock.Close();
						throw new Exception("Sock Connect Error", new SocketException());
					}
					break;
				}
				case 1: // вырубили
				{
					sock.Close();
					throw new Exception("Aborted");							
				}
				case 258:
				{
					// TimeOut
					sock.Close();
					throw new Exception("Sock Connect Timeout");
				}
			}
			
			CHttpConnectionInfo info = new CHttpConnectionInfo();
			info.sockActive = sock;
			info.HostPage = "/";
			info.HostDomain = remoteep.Address.ToString();
			info.HostPort = (ushort)remoteep.Port;
			info.HostOrigin = String.Format("http://{0}", remoteep.Address.ToString());
			
			return StartHandleConnection(sock, true, info, queryhandler);
		}

		public CBinaryTcpConnection ConnectToServer(CHttpConnectionInfo hconn, object queryhandler, ref EHttpConnectionResult connectres)
		{
			// Socket setup is left to the TCP helper. Any result other than Success returns null
			// and leaves the reason in connectres; on success the socket the helper placed in
			// hconn.sockActive is used.
			connectres = m_TCP.PrepareConnection(hconn);
            if(connectres != EHttpConnectionResult.Success)
			{
				return null;
			}
			return StartHandleConnection(hconn.sockActive, true, hconn, queryhandler);
		}

		protected virtual CBinaryTcpConnection StartHandleConnection(Socket sock, bool myconnection, CHttpConnectionInfo hconn,
			object queryhandler)
		{
			// Buffer sizes are set before the connection object is created, so the subclass
			// already receives a tuned socket.
			sock.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveBuffer, m_SocketRecvBuffer);
			sock.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.SendBuffer, m_SocketSendBuffer);

			CBinaryTcpConnection conn = CreateConnection(sock, myconnection, hconn, 
				queryhandler);
			// When the subclass declines the socket by returning null, the socket is closed here
			// and nothing is registered.
			if(conn == null) 
			{
				m_TCP.SocketClosing(sock);
				return null;
			}
			conn.sock = sock;
			conn.endpointr = sock.RemoteEndPoint as IPEndPoint;
			conn.endpointl = sock.LocalEndPoint as IPEndPoint;
			// The handle becomes the key in m_ConnectionsH and in the tables of the multi-socket
			// readers, so every lookup by handle must use this same int value.
			conn.handle = sock.Handle.ToInt32();
			conn.IsMyConnection = myconnection;
			// Per-connection log flags are read fresh from config for each connection and forced
			// off when Silent is set; the key here ends in "_LogTransport", while the
			// constructor's protocol-level flag reads "_LogTransform".
			conn.LogPerformExceptions = (!m_Silent &&
				(lanvaria.Classes.AppConfiguration.AppSettings[String.Format("{0}_LogPerformExceptions",m_ConfigS)] == "1")
				);
			conn.LogTransport = (!m_Silent &&
				(lanvaria.Classes.AppConfiguration.AppSettings[String.Format("{0}_LogTransport",m_ConfigS)] == "1")
				);
			conn.LogTransportErrors = (!m_Silent &&
				(lanvaria.Classes.AppConfiguration.AppSettings[String.Format("{0}_LogTransportErrors",m_ConfigS)] == "1")
				);
			conn.LogDebug = (!m_Silent &&
				(lanvaria.Classes.AppConfiguration.AppSettings[String.Format("{0}_LogDebug",m_ConfigS)] == "1")
				);

			// The connection is registered before any reader starts, so a packet handler can
			// already find it by handle.
			lock(m_Connections.SyncRoot) m_Connections.Add(conn);
			lock(m_ConnectionsH.SyncRoot) m_ConnectionsH[conn.handle] = conn;
			ITcpConnectionHandler th = queryhandler as ITcpConnectionHandler;
			// регистрируем коннекшн
			if(th != null) th.RegisterConnection(conn);

			// Each outgoing connection gets a dedicated reader thread. Accepted connections share
			// reader threads grouped by local endpoint, with at most m_MaxConnectionsOnThread
			// sockets per thread.
			if(myconnection)
			{
				// если это мы инициировли коннекшн, то просто создаем
				// тред для процессинга сообщений
				ResourceCounter.CThreadStartInfo info = new ResourceCounter.CThreadStartInfo();
				info.ModuleLogPoint = String.Format("{0}Connection", m_ConfigS);
				info.Name = String.Format("{0}Connection", m_ConfigS);
				info.Log = m_DoLogThreads;
				info.InvokerAlternative = new CommonHandler(SockSingleReaderFunc);
				info.InvokerParam = new object[1]{ conn };
				info.Priority = ThreadPriority.Highest;
				ResourceCounter.StartThread(info);
			}
			else
			{
				// если соединение инициировал клиент, то конкурентный доступ
				// мультиплексируем
				if(conn.LogTransport) 
					TcpLogWrite(String.Format("Connection! Started in multithread. At start qn:{0}",conn.QueryNum));

				// The grouping key is the local endpoint the client reached; IPEndPoint compares
				// by value, so equal endpoints share one list.
				int iPort = conn.endpointl.Port;
				IPEndPoint iEP = conn.endpointl;

				ArrayList lstSocks = null;
				lock(m_MultiThreads.SyncRoot)
				{
					// The lookup-or-create runs under the outer table's lock, so two concurrent
					// accepts on the same endpoint end up with the same list.
					if((lstSocks = m_MultiThreads[iEP] as ArrayList) == null)
					{
						lstSocks = new ArrayList();
						m_MultiThreads[iEP] = lstSocks;
					}
				}
				// здесь перетирать больше не надо, мы только добавляем
				// это не разрывная последовательность
				lock(lstSocks.SyncRoot)
				{
					// The first thread with room wins; with a limit of 64 and threads holding 64
					// and 10 sockets, the new socket goes to the second.
					bool bFound = false;
					for(int i=0;i<lstSocks.Count;i++) 
					{
						MultiSockThreadInfo info = lstSocks[i] as MultiSockThreadInfo;
						lock(info.socksXX.SyncRoot) 
						{
							// A thread with no sockets is skipped, because its reader returns as
							// soon as its snapshot of the socket list is empty.
							if(info.socksXX.Count == 0) continue; // нам нужен только стартовавший
							if(info.socksXX.Count >= m_MaxConnectionsOnThread) continue; // нам нужен непереполнившийся
							info.socksXX.Add(sock);
							info.connsXX[conn.handle] = conn;
							info.datasXX[conn.handle] = new Queue();
							info.port = iPort;
							info.endpoint = iEP;
							bFound = true;
							// проверим список сокетов на них целостность
							Hashtable h = new Hashtable();
							// After the add, the tables of that thread are pruned: any connection
							// or data queue whose handle matches no socket in socksXX is dropped,
							// which clears entries left behind by sockets removed earlier.
							for(int j=0;j<info.socksXX.Count;j++)
							{
								Socket ts = info.socksXX[j] as Socket;
								h[ts.Handle.ToInt32()] = ts;
							}
							DictionaryEntry[] a = null;
							a = new DictionaryEntry[info.connsXX.Count];
							info.connsXX.CopyTo(a,0);
							for(int j=0;j<a.Length;j++)
							{
								if(!h.Contains(a[j].Key))
								{
									info.connsXX.Remove(a[j].Key);
								}
							}
							a = new DictionaryEntry[info.datasXX.Count];
							info.datasXX.CopyTo(a,0);
							for(int j=0;j<a.Length;j++)
							{
								if(!h.Contains(a[j].Key))
								{
									info.datasXX.Remove(a[j].Key);
								}
							}
							break;
						}
					}
					// No thread had room, so a new group entry is made for this socket and a new
					// multi-socket reader is started for it; the entry is listed before the thread
					// starts, so the next accept can already join it.
					if(!bFound)
					{
						MultiSockThreadInfo info = new MultiSockThreadInfo();
						info.socksXX.Add(sock);
						info.connsXX[conn.handle] = conn;
						info.datasXX[conn.handle] = new Queue();
						info.port = iPort;
						info.endpoint = iEP;
						lstSocks.Add(info);
						ResourceCounter.CThreadStartInfo nfo = new ResourceCounter.CThreadStartInfo();
						nfo.ModuleLogPoint = "TcpConnection";
						nfo.Name = "TcpConnection";
						nfo.Log = m_DoLogThreads;
						nfo.InvokerAlternative = new CommonHandler(SockMultiReaderFunc);
						nfo.InvokerParam = new object[1]{ info };
						nfo.Priority = ThreadPriority.Highest;
						ResourceCounter.StartThread(nfo);
					}
				}
			}
			return conn;
		}

		/// <summary>
		/// A connection this side opened gets a graceful close and the method returns; an accepted
		/// connection is closed directly.
		/// </summary>
		public virtual void StopConnection(CBinaryTcpConnection conn)
		{
			if(conn != null && conn.sock != null) 
			{
				if(conn.IsMyConnection) 
				{
					m_TCP.SocketGracefulClosing1(conn.sock);
					return;
				}
				else m_TCP.SocketClosing(conn.sock);
			}
		}

		public void StopConnection(Socket sock)
		{
			if(sock != null) 
			{
				m_TCP.SocketClosing(sock);
				return;
			}
		}

		public virtual void ShutdownConnection(CBinaryTcpConnection conn)
		{
			if (conn != null && conn.sock != null && conn.sock.Connected) 
			{
				m_TCP.SendShutdown(conn.sock);
			}
		}

		public void ShutdownConnection(Socket sock)
		{
			if (sock != null && sock.Connected) 
			{
				m_TCP.SendShutdown(sock);
			}
		}

		protected void TcpLogWrite(string s)
		{
			if(m_AllowWriteTcp) LogServer.TcpLog.Write(s);
		}

		/// <summary>
		/// Hooks for the single reader: the object returned by Started is passed to the ClearTick,
		/// GotPacket and Final calls, and the defaults do nothing and return null.
		/// </summary>
		protected virtual object SockSingleReaderThreadStarted(CBinaryTcpConnection conn)
		{
			return null;
		}

		protected virtual void
			SockSingleReaderThreadFinal(CBinaryTcpConnection conn, object threadinfo)
		{}

		protected virtual void
			SockSingleReaderClearTick(CBinaryTcpConnection conn, object threadinfo)
		{}

		/// <summary>
		/// Loop of the dedicated reader. It waits up to half a second for data, then reads exactly
		/// one packet with blocking receives, and only EReadResult.Return or an exception ends it.
		/// The finally block always deregisters the connection and marks it closed.
		/// </summary>
		protected void SockSingleReaderFunc(object[] param)
		{
			CBinaryTcpConnection conn = param[0] as CBinaryTcpConnection;
			if(conn.LogTransport || m_LogListener) 
				TcpLogWrite(String.Format("Connection on {0}! Started in own thread. At start qn:{1}",m_Name,conn.QueryNum));

			object th = SockSingleReaderThreadStarted(conn);
			TcpConnection t = new TcpConnection();
			Socket sock = conn.sock;
			// Tick values are kept as uint so that differences stay correct across a TickCount
			// wraparound; for example last 4294967000 and now 296 give an elapsed 592.
			uint lastClearTick = 0; // время последнего клирнутья
			uint lastlog = 0;
			Queue dqueue = new Queue(); // очередь пакетов
			try
			{
				while(true)
				{
					uint currtime = (uint)Environment.TickCount;
					if(m_LogListener)
					{
						uint iter = currtime - lastlog;
						if(iter > Consts.tt1sec && lastlog != 0) TcpLogWrite(String.Format("WARNING! Sock listener thread iteration over {0} ms",iter));
						lastlog = currtime;
					}

					// контроль нечитаемого на сокете
					if(((uint)(currtime-lastClearTick)) > m_ClearTimeout)
					{
						lastClearTick = currtime;
						SockSingleReaderClearTick(conn, th);
					}
		
					// ожидаем данные
					ArrayList sl = new ArrayList();
					// Select removes every socket that is not readable, so the list is built fresh
					// on each pass, and an empty list afterwards means the wait timed out.
					sl.Add(sock);
					Socket.Select(sl, null, null, 500000); // 0.5 sec
					if(sl.Count == 0) 
					{
						// таймаут - поэтому заново
					}
					else 
					{
						// вычитка и обработка пакетов
						EReadResult p = ReadSockFuncSingle(sock,conn,th,dqueue);
						// None, Break and Continue all just go round the loop again; only Return,
						// given on end of stream, leaves the thread.
						switch(p)
						{
							case EReadResult.None:
								continue;
							case EReadResult.Break:
								continue;
							case EReadResult.Continue:
								continue;
							case EReadResult.Return:
								return;
						}
					} // if(sl.Count == 0)
				} // while
			}
			catch(ObjectDisposedException) 
			{}
			catch(Exception ex)
			{
				// On an unexpected error the socket is closed and waiters get the real exception.
				// The finally block clears them again with a socket-error exception, so
				// ClearWaitersOnSocketFinish must tolerate being called twice.
				if(conn.LogTransportErrors || m_LogListener) 
					TcpLogWrite(String.Format("Sock listener exception: {0}",ex.ToString()));
				if(sock != null) 
				{
					t.SocketClosing(sock);
					sock = null;
				}
				ClearWaitersOnSocketFinish(conn, ex);
			}
			finally
			{
				// Normal returns and the swallowed ObjectDisposedException both reach this point
				// with the socket still set, so it is closed here for every path the general catch
				// did not handle.
				if(sock != null) 
				{
					t.SocketClosing(sock);
					sock = null;
				}

				SockSingleReaderThreadFinal(conn, th);
				lock(m_Connections.SyncRoot) m_Connections.Remove(conn);
				lock(m_ConnectionsH.SyncRoot) m_ConnectionsH.Remove(conn.handle);
				// Pending waiters are released with a SocketException that carries a fixed error
				// code, whatever actually ended the connection.
				SocketException xe = new SocketException(10053);
				ClearWaitersOnSocketFinish(conn, xe);
				ClearPerformersOnSocketFinish(conn);
				if(conn.LogTransport || m_LogListener) 
					TcpLogWrite(String.Format("Connection Finished on {0}. Sock listener thread stopped",m_Name));
				// Marking the connection closed is the last step, after it has left both tables
				// and waiters and performers were cleared.
				conn.MakeSocketClosed();
			}
		}

		protected virtual object 
			SockMultiReaderThreadStarted(MultiSockThreadInfo info)
		{
			return null;
		}

		protected virtual void 
			SockMultiReaderThreadFinal(MultiSockThreadInfo info, object threadinfo)
		{}

		protected virtual void 
			SockMultiReaderClearTick(MultiSockThreadInfo info, object threadinfo)
		{}

		/// <summary>
		/// State of one shared reader thread: its sockets, plus connections and data queues keyed
		/// by the same socket handle; this class changes all three under socksXX.SyncRoot.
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
		/// проверяет может ли дальше быть прочитан пакет из очереди
		/// </summary>
		/// <param name="header">выходная переменная с хидером</param>
		/// <param name="content">выходная переменная с телом</param>
		protected EPacketReceiveMode CheckPacket(CBinaryTcpConnection conn, Queue dqueue, ref byte[] header, ref byte[] content)
		{
			// Cuts one whole packet from the chunks queued for a connection, consuming exactly its
			// bytes and leaving any tail queued; internal_CurrentDataLen must equal the total
			// bytes in the queue. Example with header size 4: chunks of 2, 5 and 3 bytes (total
			// 10) and a body length of 5 need 9 bytes. The first chunk goes as header, the second
			// gives 2 header and 3 body bytes, and the third gives 2 body bytes and is cut to its
			// last byte, leaving a total of 1.
			byte[] ba = null;

			// получим размер записанных данных
			int iCurrDataSize = conn.internal_CurrentDataLen;

			// масимум мы ничего не сможем сделать
			if(iCurrDataSize < m_PacketHeaderSize) return EPacketReceiveMode.NoHeader;

			// ждем. не смысла пытаться читать
			if(conn.WaitPacketLen > 0 && iCurrDataSize < conn.WaitPacketLen) return EPacketReceiveMode.NoContent;

			// если верхний пакет меньше нужного размера, то скопируем его
			byte[] header2 = null;
			// If the first chunk is at least as long as the header, it serves as the header by
			// reference, so the header array can be longer than m_PacketHeaderSize and include
			// body bytes.
			int iCopied = 0;
			ba = ((CPartialData)(dqueue.Peek())).data;
			if(ba.Length >= m_PacketHeaderSize) 
			{
				header2 = ba; // ссылаемся: ссылка не занимает память
			}
			else 
			{
				// если временно не хватает байт заголовка, то придется собрать его из нескольких частей
				header2 = new byte[m_PacketHeaderSize];
				// Otherwise the header is stitched from the leading chunks; each chunk is dequeued
				// and re-enqueued once, a full rotation, so the queue ends in its original order.
				int c = dqueue.Count;
				for(int i=0;i<c;i++) 
				{
					CPartialData p = dqueue.Dequeue() as CPartialData;
					if(iCopied < m_PacketHeaderSize)
					{
						ba = p.data;
						int iRestBytes = Math.Min(m_PacketHeaderSize-iCopied, ba.Length);
						Array.Copy(ba, 0, header2, iCopied, iRestBytes);
						iCopied += iRestBytes;
					}
					dqueue.Enqueue(p); // обратно, положение актуально
				}
			}

			// далее проверка
			int iBodySize = 0; // читая заголовок, установим его требуемый размер
			// A length outside 0..m_MaxPackSize is rejected like a failed check; WrongHeader
			// leaves the queue untouched, and the caller decides what to drop.
			bool bCheck = CheckHeader(conn, header2, ref iBodySize);
			if(!bCheck || iBodySize < 0 || iBodySize > m_MaxPackSize) 
			{
				return EPacketReceiveMode.WrongHeader;
			}

			header = header2;
			int iMinPackSizeEnough = m_PacketHeaderSize+iBodySize;

			// если тут плохо и нужно еще подождать данных
			if(iCurrDataSize < iMinPackSizeEnough) 
			{
				// Storing the needed total lets later calls return NoContent early, without
				// rebuilding the header, until enough bytes have arrived; for example header 4 and
				// body 100 with 60 bytes buffered store 104.
				conn.WaitPacketLen = iMinPackSizeEnough;
				return EPacketReceiveMode.NoContent;
			}

			// начинаем клепать пакет
			int iOriginalSize = iBodySize; // размер, с которым забрали
			int iPackSize = iOriginalSize;
			content = new byte[iPackSize];
			iCopied = 0;
			int iHeaderRest = m_PacketHeaderSize;
			// Runs until the header bytes are skipped and the body is filled; the enough-data
			// check above guarantees that the queue holds at least that many bytes.
			while(iCopied < iPackSize || iHeaderRest > 0)
			{
				CPartialData p = dqueue.Peek() as CPartialData;
				ba = p.data;
				int iLen = ba.Length;
				// Per chunk, iMovedBytes counts header bytes skipped. iHeaderRestBytes first
				// counts the bytes after that header part and is then capped at what the body
				// still needs; whatever is left after both stays queued.
				int iHeaderRestBytes = Math.Max(0, iLen-iHeaderRest); // bytes in pack
				int iMovedBytes = Math.Min(iHeaderRest,iLen);
				iHeaderRest -= iMovedBytes;
				iHeaderRestBytes = Math.Min(iPackSize-iCopied, iHeaderRestBytes);
				if(iMovedBytes < iLen && iHeaderRestBytes > 0) // если заголовок (или его остатки) не затронут,
				{
					Array.Copy(ba, iMovedBytes, content, iCopied, iHeaderRestBytes);
					iCopied += iHeaderRestBytes;
				}

				// A partly used chunk is replaced at the front of the queue by a copy of its
				// unused tail, and a fully used chunk is dequeued; either way the running length
				// drops by the bytes consumed.
				int iRestBytes = iLen-iMovedBytes-iHeaderRestBytes; // bytes in dqueue
				if(iRestBytes > 0) // если остаточные
				{
					byte[] newba = new byte[iRestBytes];
					Array.Copy(ba, iLen-iRestBytes, newba, 0, iRestBytes);
					p.data = newba;
					conn.internal_CurrentDataLen -= iLen-iRestBytes;
				}
				else
				{
					dqueue.Dequeue();
					conn.internal_CurrentDataLen -= iLen;
				}
			}

			return EPacketReceiveMode.Ready;
		}

		/// <summary>
		/// Logs the error when enabled and releases waiters with it; the caller still has to call
		/// SockFinal to remove the socket.
		/// </summary>
		protected void SockCatch(Socket sock, CBinaryTcpConnection conn,
			TcpConnection tcp, Exception ex)
		{
			// пишем лог
			if(conn.LogTransportErrors) TcpLogWrite(ex.ToString());

			ClearWaitersOnSocketFinish(conn, ex);
		}

		/// <summary>
		/// очистка ресурсов
		/// </summary>
		protected virtual void SockFinal(Socket sock, CBinaryTcpConnection conn, 
			TcpConnection tcp,
			ArrayList socksXX, Hashtable connsXX, Hashtable datasXX)
		{
			// на пример может просто кончится ресурс сокета
			if(sock != null) 
			{
				// The three per-thread tables are changed under socksXX.SyncRoot, the lock the
				// reader takes for its snapshot. Monitor is reentrant, so a call from
				// FilterSocketsOnMultiThread, which already holds this lock, does not block.
				lock(socksXX.SyncRoot) 
				{
					socksXX.Remove(sock);
					connsXX.Remove(conn.handle);
					datasXX.Remove(conn.handle);
				}
			}
			else if(conn != null)
			{
				// если сокет уже не пришел, значит у нас попросту невалидный коннекшн
				lock(socksXX.SyncRoot) 
				{
					connsXX.Remove(conn.handle);
					datasXX.Remove(conn.handle);
				}
			}
			// The socket is closed only when one was passed; the null-socket path from
			// FilterSocketsOnMultiThread only deregisters. After that the connection leaves the
			// global tables, waiters and performers are cleared and it is marked closed, in the
			// same order as the single reader's finally block.
			if(sock != null)
			{
				tcp.SocketClosing(sock); // довольно жесткое "прощание"
			}
			sock = null;
			lock(m_Connections.SyncRoot) m_Connections.Remove(conn);
			lock(m_ConnectionsH.SyncRoot) m_ConnectionsH.Remove(conn.handle);
			SocketException xe = new SocketException(10053);
			ClearWaitersOnSocketFinish(conn, xe);
			ClearPerformersOnSocketFinish(conn);
			if(conn.LogTransport) TcpLogWrite("Connection! Finished");
			conn.MakeSocketClosed();
		}


		/// <summary>
		/// рекомендуется почистить все "подвешенные" в сокетах
		/// проблемные коннекшны
		/// </summary>
		protected void FilterSocketsOnMultiThread(
			TcpConnection tcp,
			ArrayList socksXX, Hashtable connsXX, Hashtable datasXX)
		{
			// Counts the sockets dropped for being null or no longer connected, for the summary
			// log line.
			int cc = 0;
			// если сразу не получится - в следующий раз уберем
			lock(socksXX.SyncRoot) 
			{
				// board - сравниваем хандлы
				Hashtable h = new Hashtable();
				for(int i=0;i<socksXX.Count;i++)
				{
					Socket ts = socksXX[i] as Socket;
					// Sockets that are null or no longer Connected are removed in place; i is
					// stepped back so that the element shifted into slot i is not skipped.
					if(ts != null && ts.Connected && !ts.Handle.Equals(-1)) h[ts.Handle.ToInt32()] = ts;
					else 
					{
						// убираем проблемные сразу
						socksXX.RemoveAt(i); i--;
						cc++;
					}
				}
				// Connections are scanned over a copy, because SockFinal removes entries from
				// connsXX during the loop.
				DictionaryEntry[] a = new DictionaryEntry[connsXX.Count];
				connsXX.CopyTo(a,0);
				for(int i=0;i<a.Length;i++)
				{
					CBinaryTcpConnection conn = a[i].Value as CBinaryTcpConnection;
					if(conn == null) break;
					if(!h.Contains(conn.handle))
					{
						// A connection missing from the surviving sockets is kept if its own
						// socket still reports Connected; otherwise it is finalized without its
						// socket being closed.
						if(conn.sock.Connected && !conn.sock.Handle.Equals(-1)) continue;
						if(m_LogListener) TcpLogWrite(
							String.Format("--- MultiSock listener finalized socket {0}", conn.endpointr.ToString()));
						SockFinal(null, conn, tcp, socksXX, connsXX, datasXX);
					}
				}
			}
			if(m_LogListener) TcpLogWrite(
				String.Format("<-- MultiSock listener removed {0} socks due to exception. Remain {1}/{2}",
				cc, socksXX.Count, connsXX.Count));
		}

		/// <summary>
		/// Loop of one shared reader. Each pass snapshots the socket list, waits up to half a
		/// second for any socket to become readable, and reads what each ready socket holds,
		/// sending end of stream and errors to SockFinal. It exits on an empty snapshot or on an
		/// exception outside the per-pass handler, and finally removes its own entry from
		/// m_MultiThreads.
		/// </summary>
		protected void SockMultiReaderFunc(object[] param)
		{
			MultiSockThreadInfo info = param[0] as MultiSockThreadInfo;

			IPEndPoint endpoint = null;
			if(m_LogListener) TcpLogWrite(
				String.Format("Started multisock listener thread on '{0}', ep {1}", 
				m_Name, info.endpoint));

			// устанавливаем то, что не нужно будет менять
			ArrayList socksXX = info.socksXX;
			Hashtable connsXX = info.connsXX;
			Hashtable datasXX = info.datasXX;
			endpoint = info.endpoint;
			TcpConnection tcp = new TcpConnection();

			object th = SockMultiReaderThreadStarted(info);
			// Holds the per-pass counters reported by the slow-iteration warnings, plus running
			// totals for the periodic summary.
			CReadStat stat = new CReadStat();
			try
			{
				while(true)
				{
					uint currtime = (uint)Environment.TickCount;
					if(m_LogListener)
					{
						uint iter = currtime - stat.lasttick;
						if(iter > Consts.tt1sec && stat.lasttick != 0) TcpLogWrite(
							String.Format("WARNING! MultiSock listener thread cycle iteration lasted {0} ms. ReadCnt {1}. Parts {2}. Packs {3}", 
							iter, stat.lastsockcnt, stat.lastparts, stat.lastpackets));
						stat.lasttick = currtime;
						stat.logtick = currtime;
					}

					stat.lastsockcnt = 0;
					stat.lastbytes = 0;
					stat.lastparts = 0;
					stat.lastpackets = 0;

					// контроль нечитаемого на сокете
					if(((uint)(currtime-stat.lastcleartick)) > m_ClearTimeout)
					{
						stat.lastcleartick = currtime;
						SockMultiReaderClearTick(info, th);
						if(m_LogListener) 
						{
							uint currtime2 = (uint)Environment.TickCount;
							uint iter = currtime2 - stat.logtick;
							if(iter > Consts.tt500ms) TcpLogWrite(
								String.Format("WARNING! MultiSock listener thread clear operation lasted {0} ms", iter));
							stat.logtick = currtime2;
						}
					}
		
					// перепись сокетов
					ArrayList lstSocks = new ArrayList();
					int tcstart = Environment.TickCount;
					bool bLocked=false;
					try
					{
						// The snapshot is taken under the shared lock, so StartHandleConnection
						// and SockFinal can change socksXX while Select works on the copy.
						Monitor.Enter(socksXX.SyncRoot, ref bLocked);
						for(int i=0;i<socksXX.Count;i++) 
						{
							Socket ss = socksXX[i] as Socket;
							lstSocks.Add(ss);
						}
					}
					finally
					{
						// освобождаем лок
						if(bLocked) Monitor.Exit(socksXX.SyncRoot);
					}

					if(m_LogListener) 
					{
						uint currtime2 = (uint)Environment.TickCount;
						uint iter = currtime2 - stat.logtick;
						if(iter > Consts.tt200ms) TcpLogWrite(
							String.Format("WARNING! MultiSock listener thread createlist operation lasted {0} ms", iter));
						stat.logtick = currtime2;
					}

					// список пуст - нужно удалить
					if(lstSocks.Count == 0)
					{
						// Zero sockets ends the thread; StartHandleConnection never joins a thread
						// whose socket list is empty, so a later accept starts a new thread
						// instead.
						if(m_LogListener) TcpLogWrite("MultiSock listener found 0 socks. Exit");
						return;
					}

					// The summary is written every 300000 ms, five minutes, whether or not
					// m_LogListener is set.
					if(currtime-stat.lastlog > 300000)
					{
						stat.lastlog = currtime;
						TcpLogWrite(String.Format("MultiSock info. Socks: {0}, Bytes: {1}, Packs: {2}",lstSocks.Count,stat.readbytes,stat.readpackets));
					}

					// ждем данных
					try
					{
						Socket.Select(lstSocks, null, null, 500000); // 0.5 sec
						if(m_LogListener)
						{
							uint currtime2 = (uint)Environment.TickCount;
							uint iter = currtime2 - stat.logtick;
							if(iter > Consts.tt600ms) TcpLogWrite(
								String.Format("WARNING! MultiSock listener thread select operation lasted {0} ms", iter));
							stat.logtick = currtime2;
						}

						stat.lastsockcnt = (uint)lstSocks.Count;


						// вычитка и обработка пакетов
						for(int i=0;i<lstSocks.Count;i++)
						{
							Socket sock = null;
							CBinaryTcpConnection conn = null;
							Queue dqueue = null;
							try
							{
								sock = lstSocks[i] as Socket;
								// The handle links the socket to its connection and queue; a
								// socket added only just now may lack one of these entries, which
								// leads to a prune and a skip.
								int iHandle = sock.Handle.ToInt32();
								conn = connsXX[iHandle] as CBinaryTcpConnection;
								dqueue = datasXX[iHandle] as Queue;

								// новый сокет еще только добавлили
								if(conn == null || dqueue == null)
								{
									FilterSocketsOnMultiThread(tcp,socksXX, connsXX, datasXX);
									continue;
								}

								// Only Return finalizes the socket; every other result keeps it
								// for the next pass.
								EReadResult p = ReadSockFuncMulti(sock,conn,th,dqueue,stat);
								switch(p)
								{
									case EReadResult.None:
										break;
									case EReadResult.Break:
										break;
									case EReadResult.Continue:
										break;
									case EReadResult.Return:
										SockFinal(sock, conn, tcp,
											socksXX, connsXX, datasXX);
										break;
								}
							}
							catch(ObjectDisposedException)
							{
								SockFinal(sock, conn, tcp,
									socksXX, connsXX, datasXX);
							}
							catch(Exception ex)
							{
								// An error before the connection is found leads to a prune of the
								// tables. With a known connection, waiters get the error and the
								// socket is finalized, so one bad socket does not end the thread.
								if(conn == null)
								{
									FilterSocketsOnMultiThread(tcp, socksXX, connsXX, datasXX);
								}
								else 
								{
									SockCatch(sock, conn, tcp, ex);
									SockFinal(sock, conn, tcp,
										socksXX, connsXX, datasXX);
								}
							}
						} // for(int i=0;i<lstSocks.Count;i++)
					}
					catch(Exception ex)
					{
						if(m_LogListener) TcpLogWrite(
							String.Format("MultiSock listener select exception: {0}", ex.ToString()));
						// A failure in Select itself is followed by a short pause and a prune, and
						// then the loop retries.
						Thread.Sleep(20);
						if(socksXX == null) return;
						FilterSocketsOnMultiThread(tcp, socksXX, connsXX, datasXX);
					}
				} // while
			}
			catch(Exception ex)
			{
				if(m_LogListener) TcpLogWrite(
					String.Format("MultiSock listener thread exception: {0}", ex.ToString()));
			}
			finally
			{
				// The thread removes its own entry from the endpoint's list, so
				// StartHandleConnection stops considering it; the list itself stays in
				// m_MultiThreads even when it is empty.
				ArrayList lstfnl = null;
				lock(m_MultiThreads.SyncRoot)
				{
					lstfnl = m_MultiThreads[endpoint] as ArrayList;
				}
				if(lstfnl != null) 
				{
					lock(lstfnl.SyncRoot)
					{
						lstfnl.Remove(info);
					}
				}

				SockMultiReaderThreadFinal(info, th);
				if(m_LogListener) TcpLogWrite("MultiSock listener thread stopped");
			}
		}

		/// <summary>
		/// Reads one packet with blocking receives. It loops until the header is complete, asks
		/// CheckHeader for the body length, loops until the body is complete and hands both to
		/// SockSingleReaderGotPacket. A zero-byte receive at any point means the peer closed and
		/// yields Return.
		/// </summary>
		protected virtual EReadResult ReadSockFuncSingle(Socket sock, CBinaryTcpConnection conn, object threadinfo,
			Queue dqueue)
		{
			// моноблок
			byte[] header = new byte[m_PacketHeaderSize];
			int curr = 0;
			while(curr < m_PacketHeaderSize)
			{
				int r = sock.Receive(header, curr, m_PacketHeaderSize-curr, SocketFlags.None);
				if(r == 0)
				{
					if(conn.LogDebug) TcpLogWrite("@<--- 0 received");
					return EReadResult.Return;
				}
				curr += r;
				if(conn.LogDebug) TcpLogWrite(String.Format("            read header cycle. read:{0}, totalread:{1}, toread:{2}",r,curr,40));
			}
			// Available is taken right after the header, so that a rejected header can discard
			// what has already arrived.
			int iAvail = sock.Available;

			int bodysize = 0;
			bool bHC = CheckHeader(conn, header, ref bodysize);
			if(!bHC || bodysize < 0 || bodysize > m_MaxPackSize)
			{
				// мусор дропаем
				byte[] buff = new byte[iAvail];
				// Only bytes already buffered are dropped; the next pass starts reading a header
				// from whatever follows.
				sock.Receive(buff);
				return EReadResult.Continue;
			}

			int iDataRest = bodysize;
			int iDataCurr = 0;
			byte[] body = new byte[iDataRest];
			while(iDataCurr < iDataRest) 
			{
				int r = sock.Receive(body, iDataCurr, iDataRest - iDataCurr, SocketFlags.None);
				if(r == 0) return EReadResult.Return;
				iDataCurr += r;
				if(conn.LogDebug) TcpLogWrite(String.Format("            read cycle. read:{0}, totalread:{1}, toread:{2}",r,iDataCurr,iDataRest));
			}
			SockSingleReaderGotPacket(conn, threadinfo, header, body);

			return EReadResult.None;
		}

		/// <summary>
		/// Reads everything Available in one Receive, appends it to the connection's chunk queue,
		/// then cuts as many packets as CheckPacket can produce. A readable socket with nothing
		/// available gives a zero-length receive, which is handled as end of stream.
		/// </summary>
		protected virtual EReadResult ReadSockFuncMulti(Socket sock, CBinaryTcpConnection conn, object threadinfo,
			Queue dqueue, CReadStat stat)
		{
			// если включен мультиплексинг в одном потоке
			int iAvail = sock.Available;
			byte[] buffer = new byte[iAvail];

			// читаем всё, что есть на сокете
			int iReaded = sock.Receive(buffer);
			if(iReaded == 0)
			{
				if(conn.LogDebug) TcpLogWrite("@<--- 0 received");
				return EReadResult.Return;
			}
			stat.lastbytes += (uint)iReaded;
			stat.readbytes += (uint)iReaded;
			if(conn.LogDebug) TcpLogWrite(String.Format("            read cycle. read:{0}",iReaded));

			// A short read is trimmed into a new array, so the length of each queued chunk equals
			// its real data, which internal_CurrentDataLen relies on.
			if(iReaded < iAvail)
			{
				// имеем проблемы с размером
				byte[] newbuffer = new byte[iReaded];
				Array.Copy(buffer, 0, newbuffer, 0, iReaded);
				buffer = newbuffer;
			}

			// add to queue
			dqueue.Enqueue(new CPartialData(buffer));
			conn.internal_CurrentDataLen += buffer.Length; // увеличили кол-во записанных данных

			// The loop lets one read that carries several packets deliver all of them; for example
			// three whole packets in one read give three Ready results, and the loop ends with an
			// empty queue.
			while(dqueue.Count > 0)
			{
				// попытаемся сформировать пакет
				byte[] new_header = null;
				byte[] new_body = null;
				EPacketReceiveMode rv = CheckPacket(conn, dqueue, ref new_header, ref new_body);
				stat.lastparts++;

				switch(rv)
				{
					// Too few bytes for a header: the wait mark is cleared and the socket waits
					// for more data.
					case EPacketReceiveMode.NoHeader:
						conn.WaitPacketLen = 0;
						return EReadResult.None; // надо читать
					// A bad header drops the whole first chunk, not just one byte, and parsing
					// retries with the next chunk at the front.
					case EPacketReceiveMode.WrongHeader:
					{
						conn.WaitPacketLen = 0;
						CPartialData pd = dqueue.Dequeue() as CPartialData;
						conn.internal_CurrentDataLen -= pd.data.Length; // уменьшили кол-во записанных данных
						break;
					}
					case EPacketReceiveMode.Ready:
					{
						conn.WaitPacketLen = 0;
						stat.lastpackets++;
						stat.readpackets++;
						// пакет готов!
						SockMultiReaderGotPacket(conn, threadinfo, new_header, new_body);
						break;
					}
					// NoContent lands here and keeps WaitPacketLen, so later reads skip parsing
					// until that many bytes are buffered.
					default:
						return EReadResult.None; // надо читать
				}
			}

			return EReadResult.None;
		}

		/// <summary>
		/// Writes the whole packet while holding the socket's monitor, so that sends from several
		/// threads do not interleave within a packet. Returns true once every byte is out, and
		/// throws on a socket error.
		/// </summary>
		protected virtual bool SendPacket(CBinaryTcpConnection conn, byte[] packetbytes) 
		{
			bool bLocked=false;
			Socket sLock = null;
			try
			{
				// The locked socket is kept in sLock, so the same object is released even if
				// conn.sock is replaced meanwhile.
				Monitor.Enter(sLock=conn.sock, ref bLocked);
		
				// цикл в блоке lock, т.к. может быть
				// низлежащий уровень, который не поддерживает большие пакеты
				int iCurrSended = 0;
				int iBufferSize = packetbytes.Length;
				while(iCurrSended < iBufferSize)
				{
					ArrayList lstReadSocks = new ArrayList();
					lstReadSocks.Add(conn.sock);
					ArrayList lstWriteSocks = new ArrayList();
					lstWriteSocks.Add(conn.sock);
					// Select receives the first list as the write-check set and the second as the
					// error-check set; after the call each one still holds the socket only if that
					// condition occurred.
					Socket.Select(null, lstReadSocks, lstWriteSocks, 100000); // 0.1 sec
					// When the socket is writable, as much as it accepts is sent and the offset
					// advances; for example 100000 bytes might leave as 65536 and then 34464 over
					// two passes. If neither list holds the socket, the wait timed out and the
					// loop tries again.
					if(lstReadSocks.Count == 1)
					{
						// можно послать сокету данные
						int w = conn.sock.Send(packetbytes, iCurrSended, iBufferSize-iCurrSended, SocketFlags.None);
						iCurrSended += w;
						if(conn.LogDebug) 
							TcpLogWrite(String.Format("            write cycle. sent:{0}, totalsent:{1}, tosend:{2}",w,iCurrSended,iBufferSize));
					}
					else if(lstWriteSocks.Count == 1)
					{
						// An error condition aborts the send with a BinaryTcpException; the
						// finally block still releases the lock.
						throw new BinaryTcpException("Sock error while sending");
					}
				} // while
			}
			finally
			{
				// освобождаем лок
				if(bLocked) Monitor.Exit(sLock);
			}
			return true;
		}

		/// <summary>
		/// очистить для потока ожидающих при неожиданном завершении потока
		/// </summary>
		protected virtual void ClearWaitersOnSocketFinish(CBinaryTcpConnection conn, Exception ex)
		{}

		/// <summary>
		/// очистить для потока чтения
		/// </summary>
		protected virtual void ClearPerformersOnSocketFinish(CBinaryTcpConnection conn)
		{}

		/// <summary>
		/// The subclass builds its connection object here; returning null rejects the socket, which
		/// StartHandleConnection then closes.
		/// </summary>
		protected abstract CBinaryTcpConnection CreateConnection(Socket sock, bool myconnection, CHttpConnectionInfo hconn, 
			object queryhandler);

		/// <summary>
		/// The subclass validates the header bytes and reports the body length; false, a negative
		/// length or a length above m_MaxPackSize rejects the header.
		/// </summary>
		protected abstract bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize);
		
		/// <summary>
		/// Delivery hooks for complete packets: the single hook runs on the connection's own
		/// thread, and the multi hook on the shared thread, where slow handling delays every socket
		/// on that thread.
		/// </summary>
		protected abstract void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body);

		protected abstract void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo,
			byte[] header, byte[] body);

	}
}
