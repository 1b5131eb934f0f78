using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using lanvaria;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Tcp.Binary;
#pragma warning disable 109

namespace lanvaria.Tcp
{
    /// <summary>
    /// Клиент/сервер на основе сокетов и объекта TcpAsyncClient
    /// </summary>
    public partial class TcpSocketProtocol
    {
        /// <summary>
        /// Ограничивать максимальный тайм-аут для отправок TCP пакетов
        /// </summary>
        private int m_Send64kTimeLimitMs = 5000;
        /// <summary>
        /// Нужно логирование готовых пакетов полученных из TCP соединения
        /// </summary>
        private bool m_LogDebug;
        /// <summary>
        /// Нужно логирование входящих TCP пакетов
        /// </summary>
        private bool m_LogTransport;
        /// <summary>
        /// Нужно логирование обработки сокетов TCP соединения
        /// </summary>
        private bool m_LogListener;
        /// <summary>
        /// Размер буфера для отладочного логирования TCP пакетов
        /// </summary>
        private uint m_DebugLogTcpBufferSize = 2147483647;
        /// <summary>
        /// Из каких методов выполнять запись в TCP socket
        /// </summary>
        private bool m_LogMethods;
        /// <summary>
        /// Хранит информацию о прерванных запросах
        /// </summary>
        private Hashtable m_StackLogHash;
        /// <summary>
        /// Параметры из файлов конфигураций будут начинаться с эта префикса
        /// </summary>
        protected string m_ConfigS = "OKTCP";

		#region init

		/// <summary>
		/// Объект серверного TCP сокета
		/// </summary>
		private TcpSocketListener m_Listener;

		/// <summary>
		/// Адрес локального интерфейса, через который работает TCP сервер
		/// </summary>
		private IPAddress m_IpInterface = IPAddress.Any;
		/// <summary>
		/// TCP порт, через который работает TCP сервер
		/// </summary>
		private ushort m_ListenerPort;
		/// <summary>
		/// Логировать создание и закрытие потоков
		/// </summary>
		private bool m_DoLogThreads;
		/// <summary>
		/// Серверный TCP сокет запущен
		/// </summary>
		private bool m_ListenerStarted;
		/// <summary>
		/// Клиент подключается/Сервер принимает соединения
		/// </summary>
		private TcpConnection m_TCP = new TcpConnection();
		/// <summary>
		/// Коллекция соединений COkTcpConnection
		/// </summary>
		private ArrayList m_Connections = new ArrayList();
		/// <summary>
		/// Хешированная коллекция соединений COkTcpConnection
		/// </summary>
		private Hashtable m_ConnectionsH = new Hashtable();
		/// <summary>
		/// Значение по умолчанию для таймаута отправляемых запросов. 
		/// В милисекундах.
		/// </summary>
		private int m_DefaultTimeout = 60000;
		/// <summary>
		/// Умолчательный размер стэка для буфера запросов
		/// </summary>
		private int m_MaxPackSize = 65536;
        /// <summary>
        /// После какого срока ожидания положительного ответа, запущенный запрос становится 
        /// зависшим. Для зависшего запроса, запускается 
        /// отдельный расчетный поток, который ожидалает с интервалом
        /// m_TimeoutIntervalRecheck положительныей ответ. 
        /// Если время m_TimeoutMaxQueryWaitSync будет превышено, возвращается False.
        /// Если ответ придет в течении ожидания, возвращается True.
        /// </summary>
        private int m_TimeoutMaxQueryWaitSync = 31500;
        /// <summary>
        /// Предельное время ожидания ответа половина
        /// </summary>
        private int m_TimeoutMaxQueryWaitSyncHalf = 31500 >> 1;
        /// <summary>
        /// Сколько ждать, перед первый проверкой не пришел ли ответ
        /// </summary>
        private int m_TimeoutIntervalStart = 250;
		/// <summary>
		/// Начальный интервал в милисекундах для проверки наступления ответа
		/// по запросу
		/// </summary>
		private int m_TimeoutIntervalRecheckStart = 1000;
		/// <summary>
		/// Предельный интервал в милисекундах для проверки наступления ответа
		/// по запросу
		/// </summary>
		private int m_TimeoutIntervalRecheckStop = 8000;
        /// <summary>
        /// Сколько нужно раз проверить, чтобы время ожидания было не меньше причем нужно учитывать постепенное выравнивание интервала
        /// </summary>
        private int m_MaxRecheckProblemCount = 5;
        /// <summary>
        /// Протокол инициализатора нового соединения
        /// Умолчательное значение
        /// </summary>
        private short m_DefaultInitProto = 8793;
        /// <summary>
        /// Фиксированный размер заголовка любого TCP пакета
        /// </summary>
        protected int m_PacketHeaderSize = 40;
        /// <summary>
        /// Режим потока синхронной отправки для одного сообщения
        /// </summary>
        private ESendSyncThreadMode m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
        /// <summary>
        /// Режим потока синхронной отправки для нескольких сообщений
        /// </summary>
        private ESendSyncThreadMode m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
        /// <summary>
        /// Размер приемного буфера сокета
        /// </summary>
        private int m_SocketRecvBuffer = 65536;
        /// <summary>
        /// Размер буфера отправки сокета
        /// </summary>
        private int m_SocketSendBuffer = 65536;
        /// <summary>
        /// Максимальное количество соединений на один qp поток
        /// </summary>
        private int m_MaxConnectionsOnThread = 64;
		/// <summary>
		/// Таймаут закрытия. Через какое время нужно принудительно закрывать
		/// завсевшее соединение, которое ничего не принимает больше
		/// </summary>
		private int m_ClearTimeout = 30000;
		/// <summary>
		/// Время жизни зависшего запроса
		/// </summary>
		private int m_HangLifeSpan;
		/// <summary>
		/// Время жизни выполненного запроса
		/// </summary>
		private int m_PerformedLifeSpan;
		/// <summary>
		/// Разрешено прерывать запросы
		/// </summary>
		private bool m_AllowAbortQueries;

		/// <summary>
		/// Инициализация
		/// </summary>
		public TcpSocketProtocol()
        {
            this.UseTls = false;
            // Every flag below is read from a key made of the m_ConfigS prefix plus a suffix, e.g.
            // "OKTCP_LogDebug"; a missing or unparsable value falls back to the given default.
            m_LogDebug = Utils.IsNullBool(AppConfiguration.AppSettings[String.Format("{0}_LogDebug", m_ConfigS)], false);
            // The key suffix is "LogTransform" although the field is m_LogTransport, so
            // configuration files must use that spelling.
            m_LogTransport = Utils.IsNullBool(AppConfiguration.AppSettings[String.Format("{0}_LogTransform", m_ConfigS)], false);
            m_LogMethods = Utils.IsNullBool(AppConfiguration.AppSettings[String.Format("{0}_LogMethods", m_ConfigS)], false);
            m_LogListener = Utils.IsNullBool(AppConfiguration.AppSettings[String.Format("{0}_LogListener", m_ConfigS)], false);

            m_Send64kTimeLimitMs = Utils.IsNullInt(AppConfiguration.AppSettings[String.Format("{0}_Send64kTimeLimitMs", m_ConfigS)], 5000);
            
            // The abort-stack table exists only while listener logging is on at construction time;
            // anything reading m_StackLogHash must expect null otherwise.
            if (m_LogListener)
            {
                m_StackLogHash = new Hashtable();
            }
            // The setting is in kilobytes and is multiplied by 1024 in int arithmetic before the
            // cast, so the default 0x1fffff KB gives 2147482624 bytes; values above 2097151 KB
            // overflow int and wrap before reaching the uint field.
            m_DebugLogTcpBufferSize = (uint)(Utils.IsNullInt(AppConfiguration.AppSettings["DebugLogTcpBufferSizeKB"], 0x1fffff)*1024);

	        // Header size and default protocol are reset here regardless of field initialisers, so
	        // the constructor is the single place that decides them.
	        m_PacketHeaderSize = 40;

	        m_DefaultInitProto = 8793;
	        // An empty or missing value keeps 8793; a value that is not a valid Int16, including
	        // numbers outside -32768..32767, is silently ignored and also keeps the default.
	        var sdefaultproto = AppConfiguration.AppSettings[String.Format("{0}_DefaultProto", m_ConfigS)];
	        if (sdefaultproto != null && sdefaultproto != "")
	        {
		        try
		        {
			        m_DefaultInitProto = Int16.Parse(sdefaultproto);
		        }
		        catch
		        {}
	        }

            m_MaxConnectionsOnThread = 64;
            // Same pattern for each numeric setting that follows: the hardcoded default is set
            // first, then overwritten only when the string parses; parse errors are swallowed so a
            // bad config never stops construction.
            string maxConnectionsOnThread = AppConfiguration.AppSettings[String.Format("{0}_MaxConnectionsOnThread", m_ConfigS)];
            if (maxConnectionsOnThread != null && maxConnectionsOnThread != "")
            {
                try
                {
                    m_MaxConnectionsOnThread = Int32.Parse(maxConnectionsOnThread);
                }
                catch
                {}
            }

            // The receive buffer default here is 512 KB (65536 * 8), eight times the field
            // initialiser, while the send buffer stays at 64 KB.
            m_SocketRecvBuffer = 65536 * 8;
            string socketRecvBuffer = AppConfiguration.AppSettings[String.Format("{0}_RecvBufferSize", m_ConfigS)];
            if (socketRecvBuffer != null && socketRecvBuffer != "")
            {
                try
                {
                    m_SocketRecvBuffer = Int32.Parse(socketRecvBuffer);
                }
                catch
                {
                }
            }

            m_SocketSendBuffer = 65536;
            string socketSendBuffer = AppConfiguration.AppSettings[String.Format("{0}_SendBufferSize", m_ConfigS)];
            if (socketSendBuffer != null && socketSendBuffer != "")
            {
                try
                {
                    m_SocketSendBuffer = Int32.Parse(socketSendBuffer);
                }
                catch
                {}
            }

            m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
            // Matching is exact and case-sensitive; any value not listed, e.g. "Writer", leaves
            // the mode at its default. Each mode accepts a digit, a short name or a name with a
            // "thread" suffix.
            var s1 = AppConfiguration.AppSettings[String.Format("{0}_SyncWriterMode1", m_ConfigS)];
	        if (s1 != null && s1 != "")
	        {
                switch (s1)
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
                }
	        }

            m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
            s1 = AppConfiguration.AppSettings[String.Format("{0}_SyncWriterModeN", m_ConfigS)];
            if (s1 != null && s1 != "")
            {
                switch (s1)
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
                }
            }

            // The clear timeout default used in practice is 10000 ms, not the 30000 of the field
            // initialiser.
            m_ClearTimeout = 10000;
            var strClearTimeout = AppConfiguration.AppSettings[String.Format("{0}_ClearTimeout", m_ConfigS)];
            if (strClearTimeout != null && strClearTimeout != "")
            {
                try
                {
                    m_ClearTimeout = Int32.Parse(strClearTimeout);
                }
                catch
                {
                }
            }
            m_HangLifeSpan = 120000;
            var strHangLifeSpan = AppConfiguration.AppSettings[string.Format("{0}_HangLifeSpan", m_ConfigS)];
            if (strHangLifeSpan != null && strHangLifeSpan != "")
            {
                try
                {
                    m_HangLifeSpan = Int32.Parse(strHangLifeSpan);
                }
                catch
                {
                }
            }
            m_PerformedLifeSpan = 600000;
            var strPerformedLifeSpan = AppConfiguration.AppSettings[string.Format("{0}_PerformedLifeSpan", m_ConfigS)];
            if (strPerformedLifeSpan != null && strPerformedLifeSpan != "")
            {
                try
                {
                    m_PerformedLifeSpan = Int32.Parse(strPerformedLifeSpan);
                }
                catch
                {
                }
            }
            m_AllowAbortQueries = false;
            var strAbortQueries = AppConfiguration.AppSettings[string.Format("{0}_AllowAbortQueries", m_ConfigS)];
            if (strAbortQueries != null && strAbortQueries != "")
            {
                // Only the exact string "1" enables aborting; "true" or "yes" disable it.
                m_AllowAbortQueries = strAbortQueries == "1";
            }

            // Must run last: the queues copy m_LogListener into UseLogCaching, so it has to be
            // read from configuration first.
            InitTQueue();
        }
	    #endregion

		#region init

		/// <summary>
		/// Номер TCP порта, через который работает TCP сервер
		/// </summary>
		public ushort ListenerPort
		{
			get
			{
				// While running, the port comes from the listener itself, which can differ from
				// the stored value, e.g. when port 0 was requested and the system picked one.
				if (m_ListenerStarted)
				{
					return (ushort)m_Listener.LocalPort;
				}
				return m_ListenerPort;

			}
			set
			{
				// Changes while the listener runs are silently ignored rather than rejected, so
				// callers must stop the listener first for a new port to take effect.
				if (m_ListenerStarted)
				{
					// Если сервер запущен, то изменить порт нельзя!
					return;
				}
				m_ListenerPort = value;
				if (m_Listener != null)
				{
					// This name lacks the "(tsp)" suffix that StartListener sets; StartListener
					// overwrites it on every start anyway.
					m_Listener.Name = String.Format(":{0}", m_ListenerPort);
				}
			}
		}

		/// <summary>
		/// Адрес локального интерфейса, через который работает TCP сервер
		/// </summary>
		public IPAddress IpInterface
		{
			get
			{
				if (m_ListenerStarted)
				{
					return m_Listener.IpInterface;
				}
				return m_IpInterface;
			}
			set
			{
				if (m_ListenerStarted)
				{
					// Если сервер запущен, то изменить локальный интерфейс нельзя!
					return;
				}
				m_IpInterface = value;
			}
		}

		/// <summary>
		/// Логировать создание и закрытие потоков
		/// </summary>
		public bool DoLogThreads
		{
			get { return m_DoLogThreads; }
			set { m_DoLogThreads = value; }
		}

		/// <summary>
		/// Серверный TCP сокет запущен?
		/// </summary>
		public bool ListenerStarted
		{
			get { return m_ListenerStarted; }
		}

		#endregion

		#region standart events

		/// <summary>
		/// Объект для обработки входящих запросов
		/// </summary>
		private object m_QueryHandlerObject = null;
		/// <summary>
		/// Задать объект - обработчик входящих запросов 
		/// </summary>
		public object QueryHandlerObject
		{
			set
			{
				m_QueryHandlerObject = value;
			}
		}

        /// <summary>
        /// Событие вызывается при поступлении сообщения
        /// </summary>
        public event CommonHandler OnIncomingMessage;

	    /// <summary>
        /// Событие вызывается когда клиент закрывает ТСР канал ПОСЛЕ того как TcpSocketProtocol закрыл свою часть (то есть после обработки Dispose).
        /// Работает также если клиент не отправил Close.
	    /// </summary>
	    public event Action<TcpSocketProtocol, COkTcpConnection> ConnectionClosed;

        /// <summary>
        /// Событие вызывается когда завершается инициализация ОкПротокола для нового подключения
        /// </summary>
        public event Action<TcpSocketProtocol, COkTcpConnection> ConnectionEstablished;

	    #endregion

		#region listener public functions

		/// <summary>
		/// Запуск серверного TCP сокета
		/// </summary>
		public void StartListener()
		{
			if (m_Listener == null)
			{
				m_Listener = new TcpSocketListener();
				// The listener and its connection callback are created once and reused across stop
				// and start; only the endpoint and TLS settings are reapplied on each start.
				m_Listener.HandleClientConnInvoker = TcpConnectionFunc;
			}
            m_Listener.LocalPort = m_ListenerPort;
            m_Listener.Name = string.Format(":{0}(tsp)", m_ListenerPort);
			m_Listener.IpInterface = m_IpInterface;
            // TLS settings are copied at start time, so changing UseTls or Certificate afterwards
            // affects only the next start.
            m_Listener.UseTls = UseTls;
            m_Listener.Certificate = Certificate;
			m_Listener.Start();
			// The flag is set only after Start returns, so if Start throws the port and interface
			// stay editable.
			m_ListenerStarted = true;
            // Queue worker threads are started only for the server role, after the socket is
            // listening.
            StartQueueThreads();
        }

		/// <summary>
		/// Остановка серверного TCP сокета
		/// </summary>
		public void StopListener()
		{
			// The flag is cleared before stopping so the port and interface properties stop
			// reading from the listener first; calling this before StartListener fails because
			// m_Listener is still null.
			m_ListenerStarted = false;
			m_Listener.Stop();
		}

        /// <summary>
        /// Создает новое TCP подключение из tcp сокета и стартует 
        /// асинхронную обработку
        /// </summary>
        /// <param name="sock"></param>
        private void TcpConnectionFunc(TcpSocketListener sender, ISocketLike sock)
        {
            var queryHandlerObject = m_QueryHandlerObject;
            // If the handler object is a factory, each connection gets its own handler created
            // from the socket handle and remote endpoint; otherwise all connections share the one
            // handler object.
            var fabrique = (m_QueryHandlerObject as Binary.ITcpConnectionFabrique);
            if (fabrique != null)
            {
                // The handle is narrowed to 32 bits for the factory call.
                var handle = sock.Handle.ToInt32();
                queryHandlerObject = fabrique.CreateObject(handle, sock.RemoteEndPoint as IPEndPoint);
            }

            StartHandleConnection(sock, false, queryHandlerObject);
        }

		#endregion

		#region Асинхронная работа по отправке пакетов

		/// <summary>
		/// Флаг с условием: Асинхронная отправка TCP пакетов включена
		/// или всё должно работать последовательно
		/// 0 - нет, все пакеты записываются из потока обработки ответа. 
		/// 1 - Запись в TCP перенесена в отдельный поток с асинхронной записью в сокет
		/// </summary>
		private bool m_UseAsyncSendPackets = false;
		/// <summary>
		/// Событие для потока отправки пакетов
		/// </summary>
		private ManualResetEvent m_SendPacketEvent;
        /// <summary>
        /// Однин поток на обработку всех ответов и запись ответов в соединения
        /// </summary>
		private ManualResetEvent m_AnswerQueueEvent;
        /// <summary>
        /// Однин поток на обработку всех запросов и запись запросов в соединения
        /// </summary>
		private ManualResetEvent m_PingQueueEvent;
		/// <summary>
		/// Поток асинхронной отправки пакетов запущен
		/// </summary>
		private volatile bool m_IsAsyncSendPacketThreadStarted;
		/// <summary>
		/// Поток асинхронной отправки пакетов находится внутри цикла
		/// </summary>
		private volatile bool m_IsAsyncSendPacketThreadInside;
		/// <summary>
		/// Признак выхода из потока отправки пакетов
		/// </summary>
		private volatile bool m_ExitSendPacketThread;
		/// <summary>
		/// Перенаправления типов сообщений по имени метода
		/// </summary>
		private Hashtable m_RedirectHash = new Hashtable();
		/// <summary>
		/// Очередь запросов
		/// </summary>
		private Queue m_PingQueue = new Queue();
		/// <summary>
		/// Очередь ответов
		/// </summary>
		private Queue m_AnswerQueue = new Queue();
		/// <summary>
		/// Потоки обработки
		/// </summary>
		private Hashtable m_MultiThreads = new Hashtable();
        /// <summary>
        /// Используются QTest потоки или один для записи запросов/ответов в соединении
        /// </summary>
        private bool m_AsyncThreadLimitEnable = false;

		/// <summary>
		/// Асинхронная отправка TCP пакетов включена
		/// </summary>
		public bool UseAsyncSendPackets
		{
			get { return m_UseAsyncSendPackets; }
			set
			{
				// The flag is stored before the thread start or stop so that the thread sees the
				// new value when it begins or checks it.
				m_UseAsyncSendPackets = value;
				if (value)
					StartAsyncSendPacketThread();
				else
					StopAsyncSendPacketThread();
			}
		}

		/// <summary>
		/// Размер приемного буфера сокета
		/// </summary>
		public int SocketRecvBuffer
		{
			get { return m_SocketRecvBuffer; }
			set { m_SocketRecvBuffer = value; }
		}

		/// <summary>
		/// Размер буфера отправки сокета
		/// </summary>
		public int SocketSendBuffer
		{
			get { return m_SocketSendBuffer; }
			set { m_SocketSendBuffer = value; }
		}

		/// <summary>
		/// Задать перенаправление типа сообщения для метода
		/// </summary>
		public void SetupRedirect(string methodname, ETcpMsgType newtype)
		{
			m_RedirectHash[methodname] = newtype;
		}

        /// <summary>
        /// Используются QTest потоки или один для записи запросов/ответов в соединении
        /// </summary>
        public bool AsyncThreadLimitEnable
	    {
            get { return m_AsyncThreadLimitEnable; }
            set
            {
                // Every limit setter reapplies all queue limits at once, so the order in which
                // limits are assigned does not matter.
                m_AsyncThreadLimitEnable = value; 
                UpdateMaxThreadCount();
            }
	    }

        /// <summary>
        /// Имя для всех потоков, для идентификации
        /// </summary>
        private string m_AsyncThreadLimitName = "";
        /// <summary>
        /// Имя для всех потоков, для идентификации
        /// </summary>
        public string AsyncThreadLimitName
        {
            get { return m_AsyncThreadLimitName; }
            set
            {
                m_AsyncThreadLimitName = value;
                UpdateLimitName();
            }
        }

        /// <summary>
        /// Сколько может быть одновременных операций с регулярными записями
        /// </summary>
        private int m_AsyncThreadLimitCount = 100;
        /// <summary>
        /// Сколько может быть одновременных операций с регулярными записями
        /// </summary>
        public int AsyncThreadLimitCount
        {
            get { return m_AsyncThreadLimitCount; }
            set
            {
                m_AsyncThreadLimitCount = value;
                UpdateMaxThreadCount();
            }
        }

        /// <summary>
        /// Сколько может быть одновременных операций с канала
        /// </summary>
        private int m_AsyncThreadHighestLimitCount = 10;
        /// <summary>
        /// Сколько может быть одновременных операций с канала
        /// </summary>
        public int AsyncThreadHighestLimitCount
        {
            get { return m_AsyncThreadHighestLimitCount; }
            set
            {
                m_AsyncThreadHighestLimitCount = value;
                UpdateMaxThreadCount();
            }
        }

        /// <summary>
        /// Сколько может быть одновременных операций GetData
        /// </summary>
        private int m_AsyncThreadDataLimitCount = 10;
        /// <summary>
        /// Сколько может быть одновременных операций GetData
        /// </summary>
        public int AsyncThreadDataLimitCount
        {
            get { return m_AsyncThreadDataLimitCount; }
            set
            {
                m_AsyncThreadDataLimitCount = value;
                UpdateMaxThreadCount();
            }
        }

        /// <summary>
        /// Сколько может быть одновременных операций загрузки
        /// </summary>
        private int m_AsyncThreadDownloadLimitCount = 5;
        /// <summary>
        /// Сколько может быть одновременных операций загрузки
        /// </summary>
        public int AsyncThreadDownloadLimitCount
        {
            get { return m_AsyncThreadDownloadLimitCount; }
            set
            {
                m_AsyncThreadDownloadLimitCount = value;
                UpdateMaxThreadCount();
            }
        }

        /// <summary>
        /// Сколько может быть специальных и установочных
        /// </summary>
        private int m_AsyncThreadSetupLimitCount = 5;
        /// <summary>
        /// Сколько может быть специальных и установочных
        /// </summary>
        public int AsyncThreadSetupLimitCount
        {
            get { return m_AsyncThreadSetupLimitCount; }
            set
            {
                m_AsyncThreadSetupLimitCount = value;
                UpdateMaxThreadCount();
            }
        }

        /// <summary>
        /// Сколько может быть запросов на liveupdate
        /// </summary>
        private int m_AsyncThreadLiveupdateLimitCount = 2;
        /// <summary>
        /// Сколько может быть запросов на liveupdate
        /// </summary>
        public int AsyncThreadLiveupdateLimitCount
        {
            get { return m_AsyncThreadLiveupdateLimitCount; }
            set
            {
                m_AsyncThreadLiveupdateLimitCount = value;
                UpdateMaxThreadCount();
            }
        }

        /// <summary>
        /// Сколько может быть запросов Общего назначения 1
        /// </summary>
        private int m_AsyncThreadX1LimitCount = 1;
        /// <summary>
        /// Сколько может быть запросов Общего назначения 1
        /// </summary>
        public int AsyncThreadX1LimitCount
        {
            get { return m_AsyncThreadX1LimitCount; }
            set
            {
                m_AsyncThreadX1LimitCount = value;
                UpdateMaxThreadCount();
            }
        }
        /// <summary>
        /// Сколько может быть запросов Общего назначения 2
        /// </summary>
        private int m_AsyncThreadX2LimitCount = 1;
        /// <summary>
        /// Сколько может быть запросов Общего назначения 2
        /// </summary>
        public int AsyncThreadX2LimitCount
        {
            get { return m_AsyncThreadX2LimitCount; }
            set
            {
                m_AsyncThreadX2LimitCount = value;
                UpdateMaxThreadCount();
            }
        }
        /// <summary>
        /// Сколько может быть запросов Общего назначения 3
        /// </summary>
        private int m_AsyncThreadX3LimitCount = 1;
        /// <summary>
        /// Сколько может быть запросов Общего назначения 3
        /// </summary>
        public int AsyncThreadX3LimitCount
        {
            get { return m_AsyncThreadX3LimitCount; }
            set
            {
                m_AsyncThreadX3LimitCount = value;
                UpdateMaxThreadCount();
            }
        }
        /// <summary>
        /// Сколько может быть запросов Общего назначения 4
        /// </summary>
        private int m_AsyncThreadX4LimitCount = 1;
        /// <summary>
        /// Сколько может быть запросов Общего назначения 4
        /// </summary>
        public int AsyncThreadX4LimitCount
        {
            get { return m_AsyncThreadX4LimitCount; }
            set
            {
                m_AsyncThreadX4LimitCount = value;
                UpdateMaxThreadCount();
            }
        }
        /// <summary>
        /// Сколько может быть запросов Общего назначения 5
        /// </summary>
        private int m_AsyncThreadX5LimitCount = 1;
        /// <summary>
        /// Сколько может быть запросов Общего назначения 5
        /// </summary>
        public int AsyncThreadX5LimitCount
        {
            get { return m_AsyncThreadX5LimitCount; }
            set
            {
                m_AsyncThreadX5LimitCount = value;
                UpdateMaxThreadCount();
            }
        }

        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTNormal;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTHighest;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTLowest;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTData;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTDownload;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTSetup;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTLiveupdate;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTX1;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTX2;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTX3;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTX4;
        /// <summary>
        /// Потоки
        /// </summary>
        private ThreadedSubscribedQueue m_QueueTX5;
        /// <summary>
        /// Список всех очередей потоков
        /// </summary>
        private ThreadedSubscribedQueue[] m_QueueTs = new ThreadedSubscribedQueue[] { };

        /// <summary>
        /// Запуск потоков на обработку запросов и записи ответо на сервере
        /// </summary>
        private void InitTQueue()
        {
            // Each queue is built with its upper thread bound and then has its real limit set by
            // UpdateMaxThreadCount at the end of this method; all queues feed the same
            // QueryPusherThreadFunc and differ only in limit and thread priority.
            m_QueueTNormal = new ThreadedSubscribedQueue(1000, false);
            m_QueueTNormal.SetLogInfo("OkTcp", "Normal", false);
            m_QueueTNormal.tPriority = ThreadPriority.Normal;
            m_QueueTNormal.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTNormal.UseLogCaching = m_LogListener;

            m_QueueTHighest = new ThreadedSubscribedQueue(1000, false);
            m_QueueTHighest.SetLogInfo("OkTcp", "Highest", false);
            m_QueueTHighest.tPriority = ThreadPriority.Highest;
            m_QueueTHighest.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTHighest.UseLogCaching = m_LogListener;

            // The Lowest queue is capped at 10 threads in both modes of UpdateMaxThreadCount and
            // has no adjustable limit.
            m_QueueTLowest = new ThreadedSubscribedQueue(10, false);
            m_QueueTLowest.SetLogInfo("OkTcp", "Lowest", false);
            m_QueueTLowest.tPriority = ThreadPriority.Lowest;
            m_QueueTLowest.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTLowest.UseLogCaching = m_LogListener;

            m_QueueTData = new ThreadedSubscribedQueue(1000, false);
            m_QueueTData.SetLogInfo("OkTcp", "GetData", false);
            m_QueueTData.tPriority = ThreadPriority.BelowNormal;
            m_QueueTData.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTData.UseLogCaching = m_LogListener;

            m_QueueTDownload = new ThreadedSubscribedQueue(1000, false);
            m_QueueTDownload.SetLogInfo("OkTcp", "Download", false);
            m_QueueTDownload.tPriority = ThreadPriority.BelowNormal;
            m_QueueTDownload.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTDownload.UseLogCaching = m_LogListener;

            m_QueueTSetup = new ThreadedSubscribedQueue(1000, false);
            m_QueueTSetup.SetLogInfo("OkTcp", "Setup", false);
            m_QueueTSetup.tPriority = ThreadPriority.Normal;
            m_QueueTSetup.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTSetup.UseLogCaching = m_LogListener;

            m_QueueTLiveupdate = new ThreadedSubscribedQueue(1000, false);
            m_QueueTLiveupdate.SetLogInfo("OkTcp", "LU", false);
            m_QueueTLiveupdate.tPriority = ThreadPriority.Normal;
            m_QueueTLiveupdate.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTLiveupdate.UseLogCaching = m_LogListener;

            // The X queues are single-threaded by default, which serialises the requests routed to
            // them unless limits are enabled and raised.
            m_QueueTX1 = new ThreadedSubscribedQueue(1, false);
            m_QueueTX1.SetLogInfo("OkTcp", "X1", false);
            m_QueueTX1.tPriority = ThreadPriority.Normal;
            m_QueueTX1.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTX1.UseLogCaching = m_LogListener;

            m_QueueTX2 = new ThreadedSubscribedQueue(1, false);
            m_QueueTX2.SetLogInfo("OkTcp", "X2", false);
            m_QueueTX2.tPriority = ThreadPriority.Normal;
            m_QueueTX2.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTX2.UseLogCaching = m_LogListener;

            m_QueueTX3 = new ThreadedSubscribedQueue(1, false);
            m_QueueTX3.SetLogInfo("OkTcp", "X3", false);
            m_QueueTX3.tPriority = ThreadPriority.Normal;
            m_QueueTX3.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTX3.UseLogCaching = m_LogListener;

            m_QueueTX4 = new ThreadedSubscribedQueue(1, false);
            m_QueueTX4.SetLogInfo("OkTcp", "X4", false);
            m_QueueTX4.tPriority = ThreadPriority.Normal;
            m_QueueTX4.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTX4.UseLogCaching = m_LogListener;

            m_QueueTX5 = new ThreadedSubscribedQueue(1, false);
            m_QueueTX5.SetLogInfo("OkTcp", "X5", false);
            m_QueueTX5.tPriority = ThreadPriority.Normal;
            m_QueueTX5.Subscribe(Guid.Empty, QueryPusherThreadFunc);
            m_QueueTX5.UseLogCaching = m_LogListener;

            // The array order is used only for bulk updates; a queue added above must also be
            // added here or it misses name updates.
            m_QueueTs = new ThreadedSubscribedQueue[] {m_QueueTNormal, m_QueueTHighest, m_QueueTLowest, m_QueueTData, m_QueueTDownload, m_QueueTSetup, m_QueueTLiveupdate,
            m_QueueTX1, m_QueueTX2, m_QueueTX3, m_QueueTX4, m_QueueTX5};

            // The log name is set twice per queue: the short name above becomes q.Name, and this
            // call prefixes it with the limit name while keeping that short name.
            UpdateLimitName();
            UpdateMaxThreadCount();
        }

        /// <summary>
        /// Обновить имена у потоков
        /// </summary>
        private void UpdateLimitName()
        {
            // Called from the AsyncThreadLimitName setter as well, so each queue's Name must stay
            // the short name passed in SetLogInfo or the prefix would accumulate.
            for (int i = 0; i < m_QueueTs.Length; i++)
            {
                var q = m_QueueTs[i];
                q.SetLogInfo(String.Format("OkTcp:{0}", m_AsyncThreadLimitName), q.Name, q.DoLogThreads);
            }
        }
        /// <summary>
        /// Обновить список потоков
        /// </summary>
        private void UpdateMaxThreadCount()
        {
            // With limits enabled each queue uses its configurable count; otherwise the large
            // queues get 1000 threads and the X queues stay at one thread each.
            if (m_AsyncThreadLimitEnable)
            {
                //потоков сколько нужно
                m_QueueTNormal.SetMaxThreadCount(m_AsyncThreadLimitCount);
                m_QueueTHighest.SetMaxThreadCount(m_AsyncThreadHighestLimitCount);
                m_QueueTLowest.SetMaxThreadCount(10);
                m_QueueTData.SetMaxThreadCount(m_AsyncThreadDataLimitCount);
                m_QueueTDownload.SetMaxThreadCount(m_AsyncThreadDownloadLimitCount);
                m_QueueTSetup.SetMaxThreadCount(m_AsyncThreadSetupLimitCount);
                m_QueueTLiveupdate.SetMaxThreadCount(m_AsyncThreadLiveupdateLimitCount);
                m_QueueTX1.SetMaxThreadCount(m_AsyncThreadX1LimitCount);
                m_QueueTX2.SetMaxThreadCount(m_AsyncThreadX2LimitCount);
                m_QueueTX3.SetMaxThreadCount(m_AsyncThreadX3LimitCount);
                m_QueueTX4.SetMaxThreadCount(m_AsyncThreadX4LimitCount);
                m_QueueTX5.SetMaxThreadCount(m_AsyncThreadX5LimitCount);
            }
            else
            {
                //потоков сколько угодно
                m_QueueTNormal.SetMaxThreadCount(1000);
                m_QueueTHighest.SetMaxThreadCount(1000);
                m_QueueTLowest.SetMaxThreadCount(10);
                m_QueueTData.SetMaxThreadCount(1000);
                m_QueueTDownload.SetMaxThreadCount(1000);
                m_QueueTSetup.SetMaxThreadCount(1000);
                m_QueueTLiveupdate.SetMaxThreadCount(1000);
                m_QueueTX1.SetMaxThreadCount(1);
                m_QueueTX2.SetMaxThreadCount(1);
                m_QueueTX3.SetMaxThreadCount(1);
                m_QueueTX4.SetMaxThreadCount(1);
                m_QueueTX5.SetMaxThreadCount(1);
            }
        }

		#endregion

		#region Исключения делелата (которые не так интересны)

		/// <summary>
		/// Intercpt TargetInvocationException для более кратких сообщений об ошибках
		/// с дотнет компонентов
		/// </summary>
		private bool m_FilterTargetInvocationException = false;
		/// <summary>The Data key marking an exception the peer sent back in its answer.</summary>
		public const string RemoteExceptionKey = "lanvaria.Tcp.RemoteException";
		/// <summary>
		/// Intercpt TargetInvocationException для более кратких сообщений об ошибках
		/// с дотнет компонентов
		/// </summary>
		public bool FilterTargetInvocationException
		{
			get
			{
				return m_FilterTargetInvocationException;
			}
			set
			{
				m_FilterTargetInvocationException = value;
			}
		}

		/// <summary>
		/// Тихий режим
		/// </summary>
		private bool m_Silent = false;
		/// <summary>
		/// Тихий режим
		/// </summary>
		public bool Silent
		{
			get
			{
				return m_Silent;
			}
			set
			{
				m_Silent = value;
			}
		}

		#endregion
		#region error handling

		/// <summary>
		/// Значение по умолчанию для таймаута отправляемых запросов. 
		/// В милисекундах.
		/// </summary>
		public int DefaultTimeout
		{
			get
			{
				return m_DefaultTimeout;
			}
			set
			{
				m_DefaultTimeout = value;
			}
		}
		/// <summary>
		/// Для синхронного запроса после какого срока 
		/// ожидания положительного ответа, запущенный запрос становится 
		/// зависшим. Для зависшего запроса, запускается 
		/// отдельный расчетный поток, который ожидалает с интервалом
		/// m_TimeoutIntervalRecheck положительныей ответ. 
		/// Если время m_TimeoutMaxQueryWaitSync будет превышено, возвращается False.
		/// Если ответ придет в течении ожидания, возвращается True.
		/// </summary>
		public int TimeoutMaxQueryWaitSync
		{
			get
			{
				return m_TimeoutMaxQueryWaitSync;
			}
			set
			{
				m_TimeoutMaxQueryWaitSync = value;
				// Half of the limit is kept alongside it and must be updated together with it; a
				// shift by one rounds odd values down, e.g. 31501 gives 15750.
				m_TimeoutMaxQueryWaitSyncHalf = value >> 1;
				// Ratio of the largest to the first recheck interval; RecheckStart must stay above
				// zero or the ratio becomes infinite and the log below meaningless.
				double exp = (double)m_TimeoutIntervalRecheckStop / m_TimeoutIntervalRecheckStart;
				// Number of doublings needed to grow the interval from start to stop, rounded up
				// so a ratio that is not a power of two still reaches the limit, e.g. ratio 6
				// gives 3.
				int plusexp = (int)Math.Ceiling(Math.Log(exp, 2));
				// Recheck count derived from the wait limit: the interval doubles from
				// RecheckStart up to RecheckStop in plusexp steps, then the remaining time is
				// covered by checks at the full doubled interval. Example with 1000 and 8000: exp
				// = 8, plusexp = 3, step = 8000, so a wait of 31500 gives 31500 / 8000 + 3 - 1 = 3
				// + 2 = 5, matching the field default. Only recomputed here, so changing
				// RecheckStart or RecheckStop later leaves this count stale.
				m_MaxRecheckProblemCount = m_TimeoutMaxQueryWaitSync / (m_TimeoutIntervalRecheckStart * (1 << plusexp)) + plusexp - 1;
			}
		}

		/// <summary>
		/// Протокол инициализатора нового соединения
		/// </summary>
		public short DefaultInitProto
		{
			get { return m_DefaultInitProto; }
			set { m_DefaultInitProto = value; }
		}


		#endregion

		#region connections

		/// <summary>
		/// Все соединения
		/// </summary>
		public ArrayList GetConnections()
		{
			// Returns the live list itself, not a copy, so callers iterating it can see changes
			// made by connection threads.
			return m_Connections;
		}

		/// <summary>
		/// Соединение по дескриптору сокета
		/// </summary>
		public COkTcpConnection GetConnection(int handle)
		{
			// Keys are socket handles as int; a handle not present returns null rather than
			// throwing.
			return m_ConnectionsH[handle] as COkTcpConnection;
		}

		/// <summary>
		/// Первое соединение из списка
		/// </summary>
		public COkTcpConnection GetFirstConnection()
		{
			if (m_Connections.Count > 0)
			{
				return m_Connections[0] as COkTcpConnection;
			}
			return null;
		}

		/// <summary>
		/// Использовать TLS
		/// </summary>
		public bool UseTls { get; set; }

		/// <summary>
		/// Сертификат для TLS
		/// </summary>
		public X509Certificate Certificate { get; set; }

		#endregion
    }
}
