using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lanvaria.Common.ResourceManagement;
using System.Collections;
using System.Resources;
using System.Diagnostics;
using Lanvaria.Common.Utils;

namespace Lanvaria.WebServerLibrary.Tcp.Binary
{
	/// <summary>
	/// Общий абстрактный класс, реализующий бинарный обмен пакетами по tcp.
	/// Основные функции:
	///   a) ConnectToServer
	///   b) StartListener, StopListener
	///   c) StopConnection, ShutdownConnection
	/// <example>
	/// Соединение с внешней слушалкой
	/// protocol.LogTransport = true;
	/// CBinaryTcpConnection conn = protocol.ConnectToServer("127.0.0.1", 5000, null);
	/// </example>
	/// </summary>
	public abstract class BinaryTcpProtocol
		{
		/// <summary>
		/// общирное логгирование
		/// </summary>
		protected bool m_LogDebug = false;
		/// <summary>
		/// логгинг отдельных сообщений
		/// </summary>
		protected bool m_LogTransport = false;
		/// <summary>
		/// логги тредовых листенеров
		/// </summary>
		protected bool m_LogListener = false;
		/// <summary>
		/// логги данных в сообщениях
		/// </summary>
		protected bool m_LogPackets = false;
		/// <summary>
		/// exceptions при обработке запросов
		/// </summary>
		protected bool m_LogPerformExceptions = false;
		/// <summary>
		/// exceptions во время связей
		/// </summary>
		protected bool m_LogTransportErrors = false;
		/// <summary>
		/// Свойство - логгинг отладочной информации
		/// </summary>
		public bool LogDebug
			{
			get { return m_LogDebug; }
			set { m_LogDebug = value; }
			}
		/// <summary>
		/// Свойство - логгинг отдельных сообщений
		/// </summary>
		public bool LogTransport
			{
			get { return m_LogTransport; }
			set { m_LogTransport = value; }
			}
		/// <summary>
		/// Свойство - логгинг тредовых листенеров
		/// </summary>
		public bool LogListener
			{
			get { return m_LogListener; }
			set { m_LogListener = value; }
			}
		/// <summary>
		/// Свойство - логги данных в сообщениях
		/// </summary>
		public bool LogPackets
			{
			get { return m_LogPackets; }
			set { m_LogPackets = value; }
			}
		/// <summary>
		/// Свойство - логгинг exceptions при обработке запросов
		/// </summary>
		public bool LogPerformExceptions
			{
			get { return m_LogPerformExceptions; }
			set { m_LogPerformExceptions = value; }
			}
		/// <summary>
		/// Свойство - логгинг exceptions, возникающих во время трансфера
		/// </summary>
		public bool LogTransportErrors
			{
			get { return m_LogTransportErrors; }
			set { m_LogTransportErrors = value; }
			}
		/// <summary>
		/// Имя протокола (для логгинга)
		/// </summary>
		protected string m_ConfigS = "BINARYTCP";
		/// <summary>
		/// Имя протокола (для логгинга)
		/// </summary>
		protected string m_Name = "";
		/// <summary>
		/// Слушалка и коннекции
		/// </summary>
		protected TcpConnection m_TCP = new TcpConnection();
		/// <summary>
		/// Свойство - имя протокола (для логгинга)
		/// </summary>
		public string Name { get { return m_Name; } set { m_Name = value; } }
		/// <summary>
		/// Tcp-слушатель
		/// </summary>
		protected TcpSocketListener m_Listener;
		/// <summary>
		/// Желаемый порт слушателя
		/// </summary>
		protected ushort m_ListenerPort;
		/// <summary>
		/// Свойство - порт слушателя. Пока слушатель запущен, возвращается его фактический порт, а изменение игнорируется.
		/// </summary>
		public ushort ListenerPort
			{
			get 
				{
				if (m_ListenerStarted) return (ushort)m_Listener.LocalPort;
				return m_ListenerPort;
				}
			set
				{
				if (m_ListenerStarted) return;
				m_ListenerPort = value;
				}
			}
		/// <summary>
		/// Признак использования Tls для слушателя
		/// </summary>
		protected bool m_useTLS;

		/// <summary>
		/// Свойство - использовать ли защищённое Tls-соединение для слушателя
		/// </summary>
		public bool UseTls
			{
			get
				{
				return m_useTLS;
				}
			set
				{
				m_useTLS = value;
				}
			}
		/// <summary>
		/// Свойство - сертификат для слушателя
		/// </summary>
		public System.Security.Cryptography.X509Certificates.X509Certificate Certificate
			{
			get;
			set;
			}
		/// <summary>
		/// Список существующих на данный момент коннекций
		/// </summary>
		protected List<CBinaryTcpConnection> m_Connections = new List<CBinaryTcpConnection>();
		/// <summary>
		/// Список существующих на данный момент коннекций
		/// </summary>
		protected Dictionary<int, CBinaryTcpConnection> m_ConnectionsH = new Dictionary<int, CBinaryTcpConnection>();
		/// <summary>
		/// Таймаут по умолчанию для ожидания ответа на запросы
		/// </summary>
		protected int m_DefaultTimeout = 60 * 1000;
		/// <summary>
		/// Размер буфер
		/// </summary>
		protected int m_MaxPackSize = 65536;

		/// <summary>
		/// Логгировать ли действия с тредами.
		/// </summary>
		protected bool m_DoLogThreads = false;

		/// <summary>
		/// Свойство - логгировать ли действия с тредами.
		/// </summary>
		public bool DoLogThreads
			{
			get { return m_DoLogThreads; }
			set { m_DoLogThreads = value; }
			}
		/// <summary>
		/// Режим создания Join потока для выполнения действий писателя при создании нового сообщений в режиме записи в один поток (по умолчанию WriterThread)
		/// </summary>
		protected ESendSyncThreadMode m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
		/// <summary>
		/// Режим создания Join потока для выполнения действий писателя при создании нового сообщений в режиме записи в разные потоки (по умолчанию Async)
		/// </summary>
		protected ESendSyncThreadMode m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
		
		/// <summary>
		/// Размер буфера на чтение для сокета
		/// </summary>
		protected int m_SocketRecvBuffer = 64 * 1024;
		/// <summary>
		/// Размер буфера на запись для сокета (TWriteRequest)
		/// </summary>
		protected int m_SocketSendBuffer = 64 * 1024;
		/// <summary>
		/// таймаут включения зачистки
		/// </summary>
		protected int m_ClearTimeout = 30 * 1000;

		/// <summary>
		/// Кол-во соединений у 1 потока
		/// </summary>
		protected int m_MaxConnectionsOnThread = 64;
		/// <summary>
		/// Проверка, запущен ли слушатель в настоящее время
		/// </summary>
		protected bool m_ListenerStarted;

		/// <summary>
		/// Свойство - запущен ли слушатель в настоящее время
		/// </summary>
		public bool ListenerStarted
			{
			get { return m_ListenerStarted; }
			}
		/// <summary>
		/// Размер заголовка пакета
		/// </summary>
		protected int m_PacketHeaderSize;
		/// <summary>
		/// Признак фильтрации TargetInvocationException
		/// </summary>
		protected bool m_FilterTargetInvocationException;

		/// <summary>
		/// Свойство - признак фильтрации TargetInvocationException
		/// </summary>
		public bool FilterTargetInvocationException
			{
			get { return m_FilterTargetInvocationException; }
			set { m_FilterTargetInvocationException = value; }
			}

		/// <summary>
		/// Заглушить ошибки и логгировние
		/// </summary>
		protected bool m_Silent;

		/// <summary>
		/// Свойство - заглушить ошибки и логгировние
		/// </summary>
		public bool Silent
			{
			get { return m_Silent; }
			set { m_Silent = value; }
			}

		/// <summary>
		/// Внутренний класс, содержит инфо (сокеты и хендлы), обслуживаемые одним потоком приема.
		/// </summary>
		protected class MultiSockThreadInfo
			{
			/// <summary>
			/// Порт, совместно с ip образуют endpoint
			/// </summary>
			public int port;
			/// <summary>
			/// Локальный EndPoint соединений потока
			/// </summary>
			public IPEndPoint endpoint;
			/// <summary>
			/// Список сокетов, обслуживаемых потоком
			/// </summary>
			public List<ISocketLike> socksXX = new List<ISocketLike>();
			/// <summary>
			/// Список Соответственно соединений к сокетам, что в списке выше.
			/// </summary>
			public Dictionary<int, CBinaryTcpConnection> connsXX = new Dictionary<int, CBinaryTcpConnection>();
			/// <summary>
			/// Список буферов принятых данных к сокетам.
			/// </summary>
			public Dictionary<int, Queue> datasXX = new Dictionary<int, Queue>();
			}
		/// <summary>
		/// Свойство - таймаут по умолчанию для ожидания ответа на запросы
		/// <example>
		/// По умолчанию устанавливается 60 секунд
		/// </example>
		/// </summary>
		public int DefaultTimeout { get { return m_DefaultTimeout; } set { m_DefaultTimeout = value; } }
		/// <summary>
		/// Декларация функции-обработчика входящих tcp соединений
		/// </summary>
		/// <param name="sock"></param>
		protected abstract void TcpConnectionFunc(ISocketLike sock);
		/// <summary>
		/// Создать экземпляр связи
		/// </summary>
		/// <param name="sock"></param>
		/// <param name="myconnection"></param>
		/// <param name="hconn"></param>
		/// <returns></returns>
		protected abstract CBinaryTcpConnection CreateConnection(ISocketLike sock, bool myconnection, CHttpConnectionInfo hconn ,object queryhandler);
		/// <summary>
		/// Проверить заголовок пакета и получить размер тела
		/// </summary>
		/// <param name="conn">соединение</param>
		/// <param name="headerbytes">байты заголовка</param>
		/// <param name="bodysize">размер тела пакета</param>
		/// <returns>корректен ли заголовок</returns>
		protected abstract bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize);
		/// <summary>
		/// Обработка принятого пакета в потоке отдельного соединения
		/// </summary>
		/// <param name="conn">соединение</param>
		/// <param name="threadinfo">инфо, возвращенное в SockSingleReaderThreadStarted</param>
		/// <param name="header">заголовок</param>
		/// <param name="body">тело</param>
		protected abstract void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body);
		/// <summary>
		/// Обработка принятого пакета в потоке нескольких соединений
		/// </summary>
		/// <param name="conn">соединение</param>
		/// <param name="threadinfo">инфо, возвращенное в SockMultiReaderThreadStarted</param>
		/// <param name="header">заголовок</param>
		/// <param name="body">тело</param>
		protected abstract void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body);
		/// <summary>
		/// Создать экземпляр протокола
		/// </summary>
		/// <param name="config">конфигурация</param>
		public BinaryTcpProtocol(BinaryTcpProtocolConfig config)
			: this("BINARYTCP", config)
			{
			}
		/// <summary>
		/// Создать экземпляр протокола
		/// </summary>
		/// <param name="configs"></param>
		/// <param name="config"></param>
		public BinaryTcpProtocol(string configs, BinaryTcpProtocolConfig config)
			{
			m_LogDebug = config.LogDebug;
			m_LogTransport = config.LogTransport;
			m_LogListener = config.LogListener;
			m_LogPackets = config.LogPackets;
			m_LogPerformExceptions = config.LogPerformExceptions;
			m_LogTransportErrors = config.LogTransportErrors;
			m_PacketHeaderSize = 0;
			m_DefaultInitProto = config.DefaultProto;
			m_MaxConnectionsOnThread = config.MaxConnectionsOnThread;
			m_SocketRecvBuffer = config.RecvBufferSize;
			m_SocketSendBuffer = config.SendBufferSize;
			m_SendSyncThreadMode1 = config.SyncWriterMode1;
			m_SendSyncThreadModeN = config.SyncWriterModeN;
			m_ClearTimeout = config.ClearTimeout;
			}

		/// <summary>
		/// Протокол по умолчанию
		/// </summary>
		protected short m_DefaultInitProto;
		/// <summary>
		/// Свойство - протокол по умолчанию
		/// </summary>
		public short DefaultInitProto { get { return m_DefaultInitProto; } set { m_DefaultInitProto = value; } }

		private static TraceSource tcpLog = new TraceSource("tcplog");

		/// <summary>
		/// Запустить слушатель. До запуска слушателя установите ListenerPort.
		/// </summary>
 		public void StartListener()
			{
			if (m_Listener == null)
				{
				m_Listener = new TcpSocketListener();
				// Every accepted socket is passed to the derived TcpConnectionFunc.
				m_Listener.HandleClientConnInvoker = new HandleClientTcpConnectionInvoker(TcpConnectionFunc);
				m_Listener.UseTls = UseTls;
				m_Listener.Certificate = Certificate;
				}
			// Port 0 lets the system choose the port; while started, ListenerPort reports the
			// actual port.
			m_Listener.LocalPort = m_ListenerPort;
			m_Listener.Start();
			m_ListenerStarted = true;

			}
		/// <summary>
		/// Остановить слушатель
		/// </summary>
		public void StopListener()
			{
			// The flag is cleared before stopping, so ListenerPort no longer reads the listener's
			// port during shutdown.
			m_ListenerStarted = false;
			if (m_Listener != null)
				{
				m_Listener.Stop();
				}
			}

		/// <summary>
		/// Получить список соединений
		/// </summary>
		/// <returns>Лист из объектов активных соединений</returns>
		public List<CBinaryTcpConnection> GetConnections() { return m_Connections; }
		/// <summary>
		/// Получить соединение
		/// </summary>
		/// <param name="handle"></param>
		/// <returns>Соединение из объектов активного соединения</returns>
		public CBinaryTcpConnection GetConnection(int handle) { return m_ConnectionsH[handle]; }
		/// <summary>
		/// Получить первый из активных соединений
		/// </summary>
		/// <returns></returns>
		public CBinaryTcpConnection GetFirstConnection()
			{
			if (m_Connections.Count > 0) return m_Connections[0];
			return null;
			}

		/// <summary>
		/// Установить соединение со слушателем-сервером
		/// </summary>
		/// <param name="address">Адрес сервера (ip или домен)</param>
		/// <param name="port">Порт сервера</param>
		/// <param name="queryhandler">Обработчик возможных входящих запросов</param>
		/// <returns>Объект соединения</returns>
		public CBinaryTcpConnection ConnectToServer(string address, ushort port, object queryhandler)
			{
			int timeout = 10000;
			uint elapsed = 0;
			int timeoutres = 0;
			uint ticks = (uint)Environment.TickCount;
			IPAddress ip = null;
			IPEndPoint ep = null;
			IAsyncResult ar = null;
			WaitHandle[] wait_handles = null;
			int waitres = 0;
			try
				{
				// попытка трактовать, как ip
				ip = IPAddress.Parse(address);
				}
			catch
				{
				// конвертирование address в ip через dns
				ar = Dns.BeginGetHostEntry(address, null, null);

				elapsed = (uint)Environment.TickCount - ticks;
				// Remaining time left in the 10 s budget, never negative.
				timeoutres = Math.Max(0, timeout - (int)elapsed);

				wait_handles = new WaitHandle[] { ar.AsyncWaitHandle, m_TCP.StopEvent };
				waitres = WaitHandle.WaitAny(wait_handles, timeoutres, false);
				switch (waitres)
					{
					case 0:
						{
						IPHostEntry he = null;
						try
							{
							he = Dns.EndGetHostEntry(ar);
							ip = Lanvaria.Common.Objects.Utils.GetHostAddress(he);
							}
						catch
							{
							}
						if (ip == null)
							{
							throw new Exception("Resolve Domain Error");
							}
						break;
						}
					case 1:
						{
						throw new Exception("Aborted");
						}
					case WaitHandle.WaitTimeout:
						{
						throw new Exception("Resolve Domain Timeout");
						}
					}
				}

			ep = new IPEndPoint(ip, port);
			return ConnectToServer(ep, queryhandler);
			}

		/// <summary>
		/// Соединение с сервером
		/// </summary>
		/// <param name="remoteep">адрес, как точка соединения для сервера</param>
		/// <param name="queryhandler">обработчик запросов от сервера через это соединение (для full-duplex)</param>
		/// <returns>соединение</returns>
		public CBinaryTcpConnection ConnectToServer(IPEndPoint remoteep, object queryhandler)
			{
			int timeout = 10000;
			uint elapsed = 0;
			int timeoutres = 0;
			uint ticks = (uint)Environment.TickCount;
			IAsyncResult ar = null;
			WaitHandle[] wait_handles = null;
			int waitres = 0;

			Socket sock = null;

			// создание сокета
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			ar = sock.BeginConnect(remoteep, null, null);

			elapsed = (uint)Environment.TickCount - ticks;
			timeoutres = Math.Max(0, timeout - (int)elapsed);

			wait_handles = new WaitHandle[] { ar.AsyncWaitHandle, m_TCP.StopEvent };
			waitres = WaitHandle.WaitAny(wait_handles, timeoutres, false);
			switch (waitres)
				{
				case 0:
					{
					try
						{
						sock.EndConnect(ar);
						}
					catch
						{
						sock.Close();
						// The socket is closed before throwing, so a failed connect leaves no
						// handle open.
						throw new Exception("Sock Connect Error", new System.Net.Sockets.SocketException());
						}
					break;
					}
				case 1:
					{
					sock.Close();
					throw new Exception("Aborted");
					}
				case WaitHandle.WaitTimeout:
					{
					sock.Close();
					throw new Exception("Sock Connect Timeout");
					}
				}

			CHttpConnectionInfo hconn = new CHttpConnectionInfo();
			hconn.iSockActive = new lanvaria.Tcp.SocketWrapper(sock);
			hconn.HostPage = "/";
			hconn.HostDomain = remoteep.Address.ToString();
			hconn.HostPort = (ushort)remoteep.Port;
			hconn.HostOrigin = string.Format("http://{0}", remoteep.Address.ToString());

			// Outgoing connections are marked as our own, which gives each one a dedicated reader
			// thread.
			return StartHandleConnection(hconn.iSockActive, true, hconn, queryhandler);
			}

		/// <summary>
		/// Соединение с сервером
		/// </summary>
		/// <param name="hconn"></param>
		/// <param name="queryhandler"></param>
		/// <param name="connectres"></param>
		/// <returns></returns>
		public CBinaryTcpConnection ConnectToServer(CHttpConnectionInfo hconn, object queryhandler, ref EHttpConnectionResult connectres)
			{
			connectres = m_TCP.PrepareConnection(hconn);
			if (connectres != EHttpConnectionResult.Success) return null;
			return StartHandleConnection(hconn.iSockActive, true, hconn, queryhandler);
			}
		/// <summary>
		/// Начать обработку соединения
		/// </summary>
		/// <param name="sock"></param>
		/// <param name="myconnection"></param>
		/// <param name="hconn"></param>
		/// <param name="queryhandler"></param>
		/// <returns></returns>
		protected virtual CBinaryTcpConnection StartHandleConnection(ISocketLike sock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler)
			{
			// The buffer sizes are applied before the connection object is created, so every
			// connection starts with the configured sizes.
			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, m_SocketRecvBuffer);
			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, m_SocketSendBuffer);

			CBinaryTcpConnection conn = CreateConnection(sock, myconnection, hconn, queryhandler);
			// When the derived class declines the connection, the socket is closed and the
			// connection is never registered.
			if (conn == null)
				{
				m_TCP.SocketClosing(sock);
				return null;
				}
			conn.sock = sock;
			conn.endpointr = sock.RemoteEndPoint as IPEndPoint;
			conn.endpointl = sock.LocalEndPoint as IPEndPoint;
			// The OS socket handle is the key into m_ConnectionsH and into the per-thread
			// dictionaries; a reused handle value overwrites the older entry.
			conn.handle = sock.Handle.ToInt32();
			conn.IsMyConnection = myconnection;
			conn.LogPerformExceptions = !m_Silent && m_LogPerformExceptions;
			conn.LogTransport = !m_Silent && m_LogTransport;
			conn.LogTransportErrors = !m_Silent && m_LogTransportErrors;
			conn.LogDebug = !m_Silent && m_LogDebug;

			lock (((ICollection)m_Connections).SyncRoot) m_Connections.Add(conn);
			lock (((ICollection)m_ConnectionsH).SyncRoot) m_ConnectionsH[conn.handle] = conn;

			ITcpConnectionHandler handler = queryhandler as ITcpConnectionHandler;
			if (handler != null) handler.RegisterConnection(conn);

			// Our own connections get a dedicated reader thread; accepted ones share multi-socket
			// threads grouped by local endpoint.
			if (myconnection)
				{
				ResourceCounter.CThreadStartInfo tinfo = new ResourceCounter.CThreadStartInfo();
				tinfo.ModuleLogPoint = string.Format("{0}Connection", m_ConfigS);
				tinfo.Name = string.Format("{0}Connection", m_ConfigS);
				tinfo.Log = m_DoLogThreads;
				tinfo.InvokerAlternative = new Lanvaria.Common.Utils.CommonHandler(SockSingleReaderFunc);
				tinfo.InvokerParam = new object[] { conn };
				tinfo.Priority = ThreadPriority.Highest;
				ResourceCounter.StartThread(tinfo);
				}
			else
				{
				if (conn.LogTransport) TcpLogWrite(string.Format("Connection! Started in multithread. At start qn:{0}", conn.QueryNum));

				int port = conn.endpointl.Port;
				IPEndPoint ep = conn.endpointl;

				List<MultiSockThreadInfo> infos = null;
				lock (((ICollection)m_MultiThreads).SyncRoot)
					{
					try
						{
						// The first connection on an endpoint creates its list of thread infos;
						// KeyNotFoundException serves as the missing-key check.
						infos = m_MultiThreads[ep];
						}
					catch (KeyNotFoundException)
						{
						infos = new List<MultiSockThreadInfo>();
						m_MultiThreads[ep] = infos;
						}
					}

				lock (((ICollection)infos).SyncRoot)
					{
					bool found = false;
					for (int i = 0; i < infos.Count; i++)
						{
						MultiSockThreadInfo info = infos[i];
						lock (((ICollection)info.socksXX).SyncRoot)
							{
							// возможна ситуация, когда на любое число elm-ов список socks у info обнулится
							// этот проход исключает такую ситуацию
							if (info.socksXX.Count == 0) continue;

							// Each shared thread serves at most m_MaxConnectionsOnThread sockets;
							// a full thread is skipped.
							if (info.socksXX.Count >= m_MaxConnectionsOnThread) continue;
							info.socksXX.Add(sock);
							info.connsXX[conn.handle] = conn;
							info.datasXX[conn.handle] = new Queue();

							info.port = port;
							info.endpoint = ep;

							found = true;

							// зачистка старых соединений и данных

							Dictionary<int, ISocketLike> socksDL = new Dictionary<int, ISocketLike>();
							// While the lock is held, entries whose handles no longer match a
							// listed socket are pruned from connsXX and datasXX.
							foreach (ISocketLike sockE in info.socksXX)
								{
								socksDL[sockE.Handle.ToInt32()] = sockE;
								}
							int[] our_handles = null;
							our_handles = new int[info.connsXX.Count];
							info.connsXX.Keys.CopyTo(our_handles, 0);
							foreach (int curhandle in our_handles)
								{
								if (!socksDL.ContainsKey(curhandle))
									{
									info.connsXX.Remove(curhandle);
									}
								}

							our_handles = new int[info.datasXX.Count];
							info.datasXX.Keys.CopyTo(our_handles, 0);
							foreach (int curhandle in our_handles)
								{
								if (!socksDL.ContainsKey(curhandle))
									{
									info.datasXX.Remove(curhandle);
									}
								}
							break;
							}
						}
					// если свободного потока не появилось
					if (!found)
						{
						MultiSockThreadInfo info = new MultiSockThreadInfo();
						info.socksXX.Add(sock);
						info.connsXX[conn.handle] = conn;
						info.datasXX[conn.handle] = new Queue();

						info.port = port;
						info.endpoint = ep;

						infos.Add(info);

						// запускаем новый поток приема для этого набора соединений
						ResourceCounter.CThreadStartInfo tinfo = new ResourceCounter.CThreadStartInfo();
						tinfo.ModuleLogPoint = string.Format("TcpConnection");
						tinfo.Name = string.Format("TcpConnection");
						tinfo.Log = m_DoLogThreads;
						tinfo.InvokerAlternative = new Lanvaria.Common.Utils.CommonHandler(SockMultiReaderFunc);
						tinfo.InvokerParam = new object[] { info };
						tinfo.Priority = ThreadPriority.Highest;
						ResourceCounter.StartThread(tinfo);
						}
					}
				}
			return conn;
			}
		/// <summary>
		/// Остановка соединения с закрытием сокетов (даже, если в очереди еще есть данные).
		/// </summary>
		/// <param name="conn"></param>
		public virtual void StopConnection(CBinaryTcpConnection conn)
			{
			if (conn != null && conn.sock != null)
				{
				// Our own connections are closed with the graceful path; accepted ones are closed
				// at once.
				if (conn.IsMyConnection) // если это наше соединение, закроем его self-КВИТИРУЮЩИМ способом
					{
					m_TCP.SocketGracefulClosing1(conn.sock);
					}
				else
					{
					m_TCP.SocketClosing(conn.sock);
					}
				}
			}
		/// <summary>
		/// Остановка соединения с закрытием сокетов (даже, если в очереди еще есть данные).
		/// </summary>
		/// <param name="sock"></param>
		public void StopConnection(ISocketLike sock)
			{
			if (sock != null)
				{
				m_TCP.SocketClosing(sock);
				}
			}
		/// <summary>
		/// Остановка соединения с записью в сокет признака окончания
		/// </summary>
		/// <param name="conn"></param>
		public virtual void ShutdownConnection(CBinaryTcpConnection conn)
			{
			// Does nothing when the socket is already disconnected.
			if (conn != null && conn.sock != null && conn.sock.Connected)
				{
				m_TCP.SendShutdown(conn.sock);
				}
			}
		/// <summary>
		/// Остановка соединения с записью в сокет признака окончания
		/// </summary>
		/// <param name="sock"></param>
		public void ShutdownConnection(ISocketLike sock)
			{
			if (sock != null && sock.Connected)
				{
				m_TCP.SendShutdown(sock);
				}
			}

		/// <summary>
		/// Флаг, определяющий, будем ли мы выводить инфо в лог
		/// </summary>
		protected bool m_AllowWriteTcp = true;

		/// <summary>
		/// Список двусторонних соединений на общем tcp-порту для мультисокет-потоков
		/// </summary>
		protected Dictionary<IPEndPoint, List<MultiSockThreadInfo>> m_MultiThreads = new Dictionary<IPEndPoint, List<MultiSockThreadInfo>>();

		/// <summary>
		/// Вывод отладочной информации
		/// </summary>
		/// <param name="s"></param>
		protected void TcpLogWrite(string s)
			{
			if (m_AllowWriteTcp) tcpLog.TraceInformation(s);
			}

		/// <summary>
		/// Колбэк-функция, вызываемая до начала работы тредов-обработчиков соединений с выделенными сокетами.
		/// </summary>
		/// <param name="conn">соединение</param>
		/// <returns>параметры</returns>
		protected virtual object SockSingleReaderThreadStarted(CBinaryTcpConnection conn)
			{
			return null;
			}
		/// <summary>
		/// Коллбэк-функция, вызываемая после работы тредов-обработчиков соединений с выделенными сокетами.
		/// </summary>
		/// <param name="conn">соединение</param>
		/// <param name="threadinfo">инфо, возвращенное в SockSingleReaderThreadStarted</param>
		protected virtual void SockSingleReaderThreadFinal(CBinaryTcpConnection conn, object threadinfo)
			{
			}
		/// <summary>
		/// Коллбэк-функция, вызываемая периодически (по таймауту зачистки) при обработке сообщений.
		/// </summary>
		/// <param name="conn">соединение</param>
		/// <param name="threadinfo">инфо, возвращенное в SockSingleReaderThreadStarted</param>
		protected virtual void SockSingleReaderClearTick(CBinaryTcpConnection conn, object threadinfo)
			{
			}

		/// <summary>
		/// Основная обработчик работы тредов при обработке отдельных соединений
		/// </summary>
		/// <param name="param">параметры (0-соединение)</param>
		protected void SockSingleReaderFunc(object[] param)
			{
			Socket sock = null;

			CBinaryTcpConnection conn = param[0] as CBinaryTcpConnection;
			if (conn.LogTransport || m_LogListener) TcpLogWrite(string.Format("Connection on {0}! Started in own thread. At start qn:{1}", m_Name, conn.QueryNum));

			object threadinfo = SockSingleReaderThreadStarted(conn);

			TcpConnection tcp = new TcpConnection();
			sock = conn.sock.GetRealSocket();
			uint lastClearTick = 0;
			uint iterationTime = 0;
			uint lastIterationTick = 0;
			Queue dqueue = new Queue();
			try
				{
				while (true)
					{
					uint now = (uint)Environment.TickCount;

					if (m_LogListener)
						{
						iterationTime = now - lastIterationTick;
						if (iterationTime > 1000)
							{
							if(lastIterationTick != 0) TcpLogWrite(string.Format("WARNING! Sock listener thread iteration over {0} ms", iterationTime));
							}
						lastIterationTick = now;
						}

					// Runs the clear callback at most once per m_ClearTimeout; because lastClearTick starts
					// at 0, it also runs on the first pass.
					if (now - lastClearTick > m_ClearTimeout)
						{
						lastClearTick = now;
						SockSingleReaderClearTick(conn, threadinfo);
						}
					ArrayList readList = new ArrayList();
					readList.Add(sock);
					// A 500 ms Select timeout lets the loop reach the clear tick and the timing
					// checks even when the socket is idle.
					Socket.Select(readList, null, null, 500000);

					if (readList.Count > 0)
						{
						EReadResult res;
						res = ReadSockFuncSingle(conn.sock, conn, threadinfo, dqueue);
						switch (res)
							{
							case EReadResult.None: { break; }
							case EReadResult.Break: { break; }
							case EReadResult.Continue: { continue; }
							case EReadResult.Return: { return; }
							}
						}
					}
				}
			catch (ObjectDisposedException)
				{
				}
			catch (Exception e)
				{
				// On an error, waiters receive the actual exception first; the finally block then
				// notifies them again with code 10053.
				if (conn.LogTransportErrors || m_LogListener) TcpLogWrite(string.Format("Sock listener exception: {0}", e.ToString()));
				if (sock != null)
					{
					tcp.SocketClosing(conn.sock);
					sock = null;
					}
				ClearWaitersOnSocketFinish(conn, e);
				}
			finally
				{
				if (sock != null)
					{
					tcp.SocketClosing(conn.sock);
					sock = null;
					}

				SockSingleReaderThreadFinal(conn, threadinfo);

				// The connection is unregistered before waiters and performers are cleared, so
				// lookups by handle no longer find a connection that is finishing.
				lock (((ICollection)m_Connections).SyncRoot) m_Connections.Remove(conn);
				lock (((ICollection)m_ConnectionsH).SyncRoot) m_ConnectionsH.Remove(conn.handle);

				// 10053 is the Winsock code for a connection aborted by the local host
				// (WSAECONNABORTED).
				System.Net.Sockets.SocketException se = new System.Net.Sockets.SocketException(10053);
				ClearWaitersOnSocketFinish(conn, se);
				ClearPerformersOnSocketFinish(conn);
				if (conn.LogTransport || m_LogListener) TcpLogWrite(string.Format("Connection Finished on {0}. Sock listener thread stopped", m_Name));
				conn.MakeSocketClosed();
				}
			}

		/// <summary>
		/// Колбэк-функция, вызываемая до начала работы тредов-обработчиков нескольких соединений с общим сокетом.
		/// </summary>
		/// <param name="info">инфо потока</param>
		/// <returns>параметры</returns>
		protected virtual object SockMultiReaderThreadStarted(MultiSockThreadInfo info)
			{
			return null;
			}
		/// <summary>
		/// Коллбэк-функция, вызываемая после работы тредов-обработчиков нескольких соединений с общим сокетом.
		/// </summary>
		/// <param name="info">инфо потока</param>
		/// <param name="threadinfo">инфо, возвращенное в SockMultiReaderThreadStarted</param>
		protected virtual void SockMultiReaderThreadFinal(MultiSockThreadInfo info, object threadinfo)
			{
			}
		/// <summary>
		/// Коллбэк-функция, вызываемая периодически (по таймауту зачистки) при обработке сообщений.
		/// </summary>
		/// <param name="info">инфо потока</param>
		/// <param name="threadinfo">инфо, возвращенное в SockMultiReaderThreadStarted</param>
		protected virtual void SockMultiReaderClearTick(MultiSockThreadInfo info, object threadinfo)
			{
			}


		/// <summary>
		/// Заполнить полный пакет
		/// </summary>
		/// <param name="conn"></param>
		/// <param name="dqueue"></param>
		/// <param name="header"></param>
		/// <param name="content"></param>
		/// <returns></returns>
		protected EPacketReceiveMode CheckPacket(CBinaryTcpConnection conn, Queue dqueue, ref byte[] header, ref byte[] content)
			{
			byte[] chunk = null;

			int curlen = conn.internal_CurrentDataLen;

			// The multi-socket path accumulates received chunks in dqueue, and
			// internal_CurrentDataLen is their total byte count; nothing is parsed until at least
			// a full header is buffered.
			if (curlen < m_PacketHeaderSize) return EPacketReceiveMode.NoHeader;
			// WaitPacketLen is set once a header has announced the full packet size, so later
			// calls skip re-parsing the header until that many bytes are buffered; zero means no
			// packet size is known yet.
			if (conn.WaitPacketLen > 0 && curlen < conn.WaitPacketLen) return EPacketReceiveMode.NoContent;

			byte[] headerbytes = null;
			int dpos = 0;

			// собираем пакет
			chunk = (dqueue.Peek() as CPartialData).data;
			// When the first chunk already holds the whole header, that chunk is passed to
			// CheckHeader as is, so headerbytes may be longer than m_PacketHeaderSize and may
			// carry body bytes after the header.
			if (chunk.Length >= m_PacketHeaderSize)
				{
				headerbytes = chunk;
				}
			else
				{
				headerbytes = new byte[m_PacketHeaderSize];
				// Rotates through every chunk exactly once, dequeuing and re-enqueuing each, so
				// the queue ends in its original order while the first header bytes are copied
				// out. Example: header 8, chunks of 3 and 10 bytes give 3 bytes from the first
				// chunk and 5 from the second.
				for (int i = 0, chunkCount = dqueue.Count; i < chunkCount; i++)
					{
					CPartialData curdata = dqueue.Dequeue() as CPartialData;
					if (dpos < m_PacketHeaderSize)
						{
						chunk = curdata.data;
						int needlen = Math.Min(m_PacketHeaderSize - dpos, chunk.Length);

						Array.Copy(chunk, 0, headerbytes, dpos, needlen);
						dpos += needlen;
						}
					dqueue.Enqueue(curdata);
					}
				}

			int bodysize = 0;
			bool headeris = CheckHeader(conn, headerbytes, ref bodysize);
			// A header that is rejected, or that announces a negative body or one larger than
			// m_MaxPackSize, is reported as WrongHeader; the caller then drops the front chunk.
			if (!headeris || bodysize < 0 || bodysize > m_MaxPackSize) return EPacketReceiveMode.WrongHeader;
			header = headerbytes;

			int fullsize = m_PacketHeaderSize + bodysize;
			// Not enough bytes yet: remember the full size so the next call returns NoContent
			// cheaply until that many bytes have arrived.
			if (curlen < fullsize)
				{
				conn.WaitPacketLen = fullsize;
				return EPacketReceiveMode.NoContent;
				}
			// все, что накопилось, должно составлять тело
			int finalbodysize = bodysize;
			content = new byte[finalbodysize];
			dpos = 0;

			// bodypos starts as the number of header bytes still to skip; the loop first eats the
			// header from the front chunks, then copies body bytes, and stops only when both the
			// header is skipped and the body is filled.
			int bodypos = m_PacketHeaderSize;
			while (dpos < finalbodysize || bodypos > 0)
				{
				CPartialData curdata = dqueue.Peek() as CPartialData;
				chunk = curdata.data;
				int curdata_total = chunk.Length;
				// все пакеты суммарно на bodypos больше
				int curfreedata = Math.Max(0, curdata_total - bodypos);
				int neednow = Math.Min(bodypos, curdata_total);
				bodypos -= neednow;

				// Never copy more than the body still needs, so bytes of the next packet stay in
				// the queue.
				curfreedata = Math.Min(finalbodysize - dpos, curfreedata);
				if (neednow < curdata_total && curfreedata > 0)
					{
					Array.Copy(chunk, neednow, content, dpos, curfreedata);
					dpos += curfreedata;
					}
				// Bytes left over after the header and body parts belong to the next packet; the
				// chunk is trimmed to them and stays at the front of the queue. Example: chunk 20,
				// header 8, body 5 leaves 7 bytes.
				int left_data = curdata_total - neednow - curfreedata;
				if (left_data > 0)
					{
					// можно запрашивать body только пакетом
					byte[] rest = new byte[left_data];
					Array.Copy(chunk, curdata_total - left_data, rest, 0, left_data);
					curdata.data = rest;
					// Only the consumed bytes are subtracted, so internal_CurrentDataLen keeps
					// matching the total size of the queued chunks.
					conn.internal_CurrentDataLen -= (curdata_total - left_data);
					}
				else
					{
					// A fully consumed chunk is removed and its whole length is subtracted.
					dqueue.Dequeue();
					conn.internal_CurrentDataLen -= (curdata_total);
					}
				}

			return EPacketReceiveMode.Ready;
			}

		/// <summary>
		/// Обработчки исключений приема
		/// </summary>
		/// <param name="sock"></param>
		/// <param name="conn"></param>
		/// <param name="tcp"></param>
		/// <param name="ex"></param>
		protected void SockCatch(ISocketLike sock, CBinaryTcpConnection conn, TcpConnection tcp, Exception ex)
			{
			if (conn.LogTransportErrors) TcpLogWrite(ex.ToString());
			// скинем все ожидания
			ClearWaitersOnSocketFinish(conn, ex);
			return;
			}
		/// <summary>
		/// Завершение работы с сокетом
		/// </summary>
		/// <param name="sock"></param>
		/// <param name="conn"></param>
		/// <param name="tcp"></param>
		/// <param name="socksXX"></param>
		/// <param name="connsXX"></param>
		/// <param name="datasXX"></param>
		protected virtual void SockFinal(ISocketLike sock, CBinaryTcpConnection conn, TcpConnection tcp, List<ISocketLike> socksXX, Dictionary<int, CBinaryTcpConnection> connsXX, Dictionary<int, Queue> datasXX)
			{
			// если обработанное уже не открыто (напр., мы же его закрыли),
			// уберем его из списка
			if (sock != null)
				{
				// The same lock that StartHandleConnection uses guards the three per-thread
				// collections, so a socket being added concurrently cannot be lost.
				lock (((ICollection)socksXX).SyncRoot)
					{
					socksXX.Remove(sock);
					connsXX.Remove(conn.handle);
					datasXX.Remove(conn.handle);
					}
				}
			else if (conn != null)
				{
				lock (((ICollection)socksXX).SyncRoot)
					{
					connsXX.Remove(conn.handle);
					datasXX.Remove(conn.handle);
					}
				}

			if (sock != null)
				{
				tcp.SocketClosing(sock);
				}
			sock = null;

			lock (((ICollection)m_Connections).SyncRoot)
				{
				m_Connections.Remove(conn);
				}
			lock (((ICollection)m_ConnectionsH).SyncRoot)
				{
				m_ConnectionsH.Remove(conn.handle);
				}

			System.Net.Sockets.SocketException connectionAborted = new System.Net.Sockets.SocketException(10053);
			ClearWaitersOnSocketFinish(conn, connectionAborted);
			ClearPerformersOnSocketFinish(conn);

			if (conn.LogTransport) TcpLogWrite(string.Format("Connection! Finished"));
			conn.MakeSocketClosed();
			}

		/// <summary>
		/// Очистка списка сокетов от отработанных и разрывов
		/// </summary>
		/// <param name="socksXX"></param>
		protected void FilterSocketsOnMultiThread(TcpConnection tcp, List<ISocketLike> socksXX, Dictionary<int, CBinaryTcpConnection> connsXX, Dictionary<int, Queue> datasXX)
			{
			int fcnt = 0;
			lock (((ICollection)socksXX).SyncRoot)
				{
				Dictionary<int, ISocketLike> socksDL = new Dictionary<int, ISocketLike>();

				for (int j = 0; j < socksXX.Count; j++)
					{
					ISocketLike csock = socksXX[j];
					// Drops null, disconnected or invalid-handle sockets; j is decremented so the
					// element that shifts into place is not skipped.
					if (csock != null && csock.Connected && !csock.Handle.Equals(-1))
						{
						}
					else
						{
						socksXX.RemoveAt(j);
						fcnt++;
						j--;
						continue;
						}
					socksDL[csock.Handle.ToInt32()] = csock;
					}
				Dictionary<int, CBinaryTcpConnection> connsDup = new Dictionary<int, CBinaryTcpConnection>(connsXX);
				foreach (CBinaryTcpConnection conn in connsDup.Values)
					{
					if (conn == null) break;
					if (!socksDL.ContainsKey(conn.handle))
						{
						// A connection whose socket is still alive is kept, even though its handle
						// is not in the list.
						if (conn.sock.Connected && !conn.sock.Handle.Equals(-1)) continue;
						if (m_LogListener) TcpLogWrite(string.Format("--- MultiSock listener finalized socket {0}", conn.endpointr.ToString()));
						SockFinal(null, conn, tcp, socksXX, connsXX, datasXX);
						}
					}
				}
			if (m_LogListener) TcpLogWrite(string.Format("<-- MultiSock listener removed {0} socks due to exception. Remain {1}/{2}", fcnt, socksXX.Count, connsXX.Count));
			}

		/// <summary>
		/// Обработчик потока, выполняющий прием сообщении от сразу нескольких соединений
		/// </summary>
		/// <param name="param">параметры (0-MultiSockThreadInfo)</param>
		protected void SockMultiReaderFunc(object[] param)
			{
			MultiSockThreadInfo info = param[0] as MultiSockThreadInfo;
			IPEndPoint ep = null;
			if (m_LogListener) TcpLogWrite(string.Format("Started multisock listener thread on '{0}', ep {1}", m_Name, info.endpoint));

			object threadinfo = SockMultiReaderThreadStarted(info);
			try
				{
				List<ISocketLike> socksXX = info.socksXX;
				Dictionary<int, CBinaryTcpConnection> connsXX = info.connsXX;
				Dictionary<int, Queue> datasXX = info.datasXX;

				ep = info.endpoint;
				TcpConnection tcp = new TcpConnection();

				CReadStat stat = new CReadStat();

				while (true)
					{
					uint cycleStart = (uint)Environment.TickCount;

					if (m_LogListener)
						{
						uint statdx = cycleStart - stat.lasttick;
						if (statdx > 1000 && stat.lasttick != 0)
							{
							TcpLogWrite(string.Format("WARNING! MultiSock listener thread cycle iteration lasted {0} ms. ReadCnt {1}. Parts {2}. Packs {3}", statdx, stat.lastsockcnt, stat.lastparts, stat.lastpackets));
							}
						stat.lasttick = cycleStart;
						stat.logtick = cycleStart;
						}

					stat.lastsockcnt = 0;
					stat.lastbytes = 0;
					stat.lastparts = 0;
					stat.lastpackets = 0;

					if (cycleStart - stat.lastcleartick > m_ClearTimeout)
						{
						stat.lastcleartick = cycleStart;
						SockMultiReaderClearTick(info, threadinfo);
						if (m_LogListener)
							{
							uint now = (uint)Environment.TickCount;
							uint statdx = now - stat.logtick;
							if (statdx > 500)
								{
								TcpLogWrite(string.Format("WARNING! MultiSock listener thread clear operation lasted {0} ms", statdx));
								}
							stat.logtick = now;
							}
						}

					ArrayList listXX = new ArrayList();

					lock (((ICollection)socksXX).SyncRoot)
						{
						for (int i = 0; i < socksXX.Count; i++)
							{
							ISocketLike csock = socksXX[i];
							listXX.Add(csock.GetRealSocket());
							}
						}

					if (m_LogListener)
						{
						uint now = (uint)Environment.TickCount;
						uint statdx = now - stat.logtick;
						if (statdx > 200)
							{
							TcpLogWrite(string.Format("WARNING! MultiSock listener thread createlist operation lasted {0} ms", statdx));
							}
						stat.logtick = now;
						}

					// When every socket has gone, the thread ends; StartHandleConnection never
					// adds to an empty list, so no socket is stranded.
					if (listXX.Count == 0)
						{
						if (m_LogListener) TcpLogWrite("MultiSock listener found 0 socks. Exit");
						return;
						}

					// A summary line is written every 5 minutes whether or not listener logging is
					// on.
					if (cycleStart - stat.lastlog > 5 * 60 * 1000)
						{
						stat.lastlog = cycleStart;
						TcpLogWrite(string.Format("MultiSock info. Socks: {0}, Bytes: {1}, Packs: {2}", listXX.Count, stat.readbytes, stat.readpackets));
						}

					// блокирует на таймаут, если есть что прочитать, возвратит ненулевой результат
					try
						{
						Socket.Select(listXX, null, null, 500000);

						if (m_LogListener)
							{
							uint now = (uint)Environment.TickCount;
							uint statdx = now - stat.logtick;
							if (statdx > 600)
								{
								TcpLogWrite(string.Format("WARNING! MultiSock listener thread select operation lasted {0} ms", statdx));
								}
							stat.logtick = now;
							}

						stat.lastsockcnt = (uint)listXX.Count;

						for (int i = 0; i < listXX.Count; i++)
							{
							Socket curSockR = null;
							CBinaryTcpConnection conn = null;
							Queue dqueue = null;
							try
								{
								curSockR = listXX[i] as Socket;
								int csockh = curSockR.Handle.ToInt32();
								// A handle missing from the dictionaries throws
								// KeyNotFoundException; conn stays null, so the catch filters the
								// socket lists instead of finalizing a connection.
								conn = connsXX[csockh];
								dqueue = datasXX[csockh];

								if (conn == null || dqueue == null)
									{
									FilterSocketsOnMultiThread(tcp, socksXX, connsXX, datasXX);
									}
								else
									{
									EReadResult res = ReadSockFuncMulti(conn.sock, conn, threadinfo, dqueue, stat);
									switch (res)
										{
										case EReadResult.None: { break; }
										case EReadResult.Return:
											{
											SockFinal(conn.sock, conn, tcp, socksXX, connsXX, datasXX);
											break;
											}
										}
									}
								}
							catch (ObjectDisposedException)
								{
								SockFinal(conn.sock, conn, tcp, socksXX, connsXX, datasXX);
								}
							catch (Exception e)
								{
								if (conn == null)
									{
									FilterSocketsOnMultiThread(tcp, socksXX, connsXX, datasXX);
									}
								else
									{
									SockCatch(conn.sock, conn, tcp, e);
									SockFinal(conn.sock, conn, tcp, socksXX, connsXX, datasXX);
									}
								}
							}
						// конец списка сокетов
						}
					catch (Exception e)
						{
						if (m_LogListener) TcpLogWrite(string.Format("MultiSock listener select exception: {0}", e.ToString()));
						Thread.Sleep(20);
						// After a Select failure, which can come from a socket closed by another
						// thread, the thread pauses 20 ms and prunes dead sockets rather than
						// exiting.
						if (socksXX == null) return;
						FilterSocketsOnMultiThread(tcp, socksXX, connsXX, datasXX);
						}
					// функция завершилась до закрытия сессии по ошибке, продолжаем
					}
				}
			catch (Exception e)
				{
				if (m_LogListener) TcpLogWrite(string.Format("MultiSock listener thread exception: {0}", e.ToString()));
				}
			finally
				{
				List<MultiSockThreadInfo> infosX = null;
				lock (((ICollection)m_MultiThreads).SyncRoot)
					{
					// The thread removes its own info so StartHandleConnection no longer offers it
					// for new sockets.
					infosX = m_MultiThreads[ep];
					}
				if (infosX != null) lock (((ICollection)infosX).SyncRoot) infosX.Remove(info);

				SockMultiReaderThreadFinal(info, threadinfo);
				if (m_LogListener) TcpLogWrite(string.Format("MultiSock listener thread stopped"));
				}
			}

		/// <summary>
		/// Прием одного пакета из сокета отдельного соединения
		/// </summary>
		/// <param name="sock"></param>
		/// <param name="conn"></param>
		/// <param name="threadinfo"></param>
		/// <param name="dqueue"></param>
		/// <returns></returns>
		protected virtual EReadResult ReadSockFuncSingle(ISocketLike sock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue)
			{
			// The dedicated-thread path reads straight from the socket: first the exact header
			// length, blocking until it is complete.
			byte[] headerbytes = new byte[m_PacketHeaderSize];
			int headerpos = 0;
			while (headerpos < m_PacketHeaderSize)
				{
				int readres = sock.Receive(headerbytes, headerpos, m_PacketHeaderSize - headerpos, SocketFlags.None);
				// A zero-byte read means the peer has closed its side; Return ends the reader
				// thread, which then closes and finalizes the connection.
				if (readres == 0)
					{
					if (conn.LogDebug) TcpLogWrite(string.Format("@<--- 0 received"));
					return EReadResult.Return;
					}
				headerpos += readres;
				if (conn.LogDebug) TcpLogWrite(string.Format("            read header cycle. read:{0}, totalread:{1}, toread:{2}", readres, headerpos, 40));
				}
			// Captured before CheckHeader, so a rejected header discards only the bytes already
			// available at that moment.
			int sizeleft = sock.Available;
			int bodysize = 0;
			bool headeris = CheckHeader(conn, headerbytes, ref bodysize);
			if (!headeris || bodysize < 0 || bodysize > m_MaxPackSize)
				{
				// грязные байты, пропускаем их все
				byte[] waste = new byte[sizeleft];
				sock.Receive(waste);
				return EReadResult.Continue;
				}
			int datacnt = bodysize;
			int bodypos = 0;
			byte[] databytes = new byte[datacnt];
			while (bodypos < datacnt)
				{
				int readres = sock.Receive(databytes, bodypos, datacnt - bodypos, SocketFlags.None);
				if (readres == 0)
					{
					return EReadResult.Return;
					}
				bodypos += readres;
				if (conn.LogDebug) TcpLogWrite(string.Format("            read cycle. read:{0}, totalread:{1}, toread:{2}", readres, bodypos, datacnt));
				}
			SockSingleReaderGotPacket(conn, threadinfo, headerbytes, databytes);

			return EReadResult.None;
			}
		/// <summary>
		/// Прием порции данных из сокета: блок многопоточности
		/// </summary>
		/// <param name="sock"></param>
		/// <param name="conn"></param>
		/// <param name="threadinfo"></param>
		/// <param name="dqueue"></param>
		/// <param name="stat"></param>
		/// <returns></returns>
		protected virtual EReadResult ReadSockFuncMulti(ISocketLike sock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
			{
			// Reads exactly what the socket reports as available, so this never blocks longer than
			// Select promised; the chunk is then handed to CheckPacket for framing.
			int sizeleft = sock.Available;
			byte[] headerbytes = new byte[sizeleft];
			int readres = sock.Receive(headerbytes);

			stat.lastbytes += (uint)readres;
			stat.readbytes += (uint)readres;

			if (readres == 0)
				{
				if (conn.LogDebug) TcpLogWrite(string.Format("@<--- 0 received"));
				return EReadResult.Return;
				}
			if (conn.LogDebug) TcpLogWrite(string.Format("            read cycle. read:{0}", readres));

			// Receive may return fewer bytes than Available; the buffer is trimmed so the queued
			// chunk lengths match internal_CurrentDataLen.
			if (readres < sizeleft)
				{
				byte[] headerbytes1 = new byte[readres];
				Array.Copy(headerbytes, 0, headerbytes1, 0, readres);

				headerbytes = headerbytes1;
				}

			dqueue.Enqueue(new CPartialData(headerbytes));
			conn.internal_CurrentDataLen += headerbytes.Length;

			// Several packets may sit in one read, so packets are extracted until CheckPacket
			// reports that more data is needed.
			while (dqueue.Count > 0)
				{
				byte[] headerbytes1 = null;
				byte[] databytes1 = null;
				EPacketReceiveMode mode = CheckPacket(conn, dqueue, ref headerbytes1, ref databytes1);
				stat.lastparts++;
				switch (mode)
					{
					case EPacketReceiveMode.NoHeader:
						{
						// не дождались заголовка
						// вырубаем оптимизацию необходимого объема приема
						conn.WaitPacketLen = 0;
						return EReadResult.None;
						}
					case EPacketReceiveMode.WrongHeader:
						{
						conn.WaitPacketLen = 0;
						// A bad header is dropped one whole chunk at a time, and the loop tries
						// again from the next chunk.
						CPartialData pdata = dqueue.Dequeue() as CPartialData;
						conn.internal_CurrentDataLen -= pdata.data.Length;
						break;
						}
					case EPacketReceiveMode.Ready:
						{
						conn.WaitPacketLen = 0;
						stat.lastpackets++;
						stat.readpackets++;
						SockMultiReaderGotPacket(conn, threadinfo, headerbytes1, databytes1);
						break;
						}
					default: { return EReadResult.None; }
					}
				}
			return EReadResult.None;
			}
		/// <summary>
		/// Отправка сообщения
		/// </summary>
		/// <param name="conn"></param>
		/// <param name="packetbytes"></param>
		/// <returns></returns>
		protected virtual bool SendPacket(CBinaryTcpConnection conn, byte[] packetbytes)
			{
			// Locking on the socket wrapper keeps packets from different threads from interleaving
			// on the same connection.
			lock (conn.sock)
				{
				int curpos = 0;
				int toall = packetbytes.Length;
				while (curpos < toall)
					{
					ArrayList writeList = new ArrayList();
					writeList.Add(conn.sock.GetRealSocket());
					ArrayList errorList = new ArrayList();
					errorList.Add(conn.sock.GetRealSocket());
					// Waits up to 100 ms for writability or an error; when neither happens the
					// loop simply retries, so a stalled peer keeps this thread waiting inside the
					// lock.
					Socket.Select(null, writeList, errorList, 100000);
					if (writeList.Count == 1)
						{
						// Send may accept only part of the buffer, so the position advances by the
						// count actually sent.
						int recvcnt = conn.sock.Send(packetbytes, curpos, toall - curpos, SocketFlags.None);
						curpos += recvcnt;
						if (conn.LogDebug) TcpLogWrite(string.Format("            write cycle. sent:{0}, totalsent:{1}, tosend:{2}", recvcnt, curpos, toall));
						}
					else if (errorList.Count == 1)
						{
						throw new BinaryTcpException("Sock error while sending");
						}
					}
				}
			return true;
			}
		/// <summary>
		/// Возврат ошибки на все ожидания
		/// </summary>
		/// <param name="conn"></param>
		/// <param name="ex"></param>
		protected virtual void ClearWaitersOnSocketFinish(CBinaryTcpConnection conn, Exception ex)
			{
			}
		/// <summary>
		/// при закрывании сокета - вызвать все исполнения и закрыть сокеты
		/// </summary>
		/// <param name="conn"></param>
		protected virtual void ClearPerformersOnSocketFinish(CBinaryTcpConnection conn)
			{
			}


		}
	}
