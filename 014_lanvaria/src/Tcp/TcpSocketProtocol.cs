/*
 * Holds the settings and connection setup for a TCP query protocol. The constructor reads
 * "OKTCP_"-prefixed application settings over built-in defaults, then builds eleven thread-limited
 * queues that all feed QueryPusherThreadFunc. A socket enters in one of two ways. StartListener
 * accepts incoming sockets through TcpConnectionFunc, and ConnectToServer dials out within a
 * ten-second budget. Both paths call StartQueueThreads, which starts the answer and ping threads
 * while their event fields are null, and then hand the socket to StartHandleConnection. The
 * listener port and interface are fixed while the listener runs, and the queue thread caps are
 * recomputed whenever a limit property changes.
 */
using System;
using System.Collections;
using System.Threading;

using System.Net;
using System.Net.Sockets;

using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Objects.Static;
using lanvaria.Service;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp {
public partial class TcpSocketProtocol
{
	#region Fields
	bool m_LogDebug;
	/// <summary>
	/// Set from the "_LogTransform" settings key, as the constructor shows.
	/// </summary>
	bool m_LogTransport;
	/// <summary>
	/// Forced to true by the constructor, whatever the settings hold.
	/// </summary>
	bool m_LogListener;
	bool m_LogMethods;

	TcpSocketListener m_Listener;

	IPAddress m_IpInterface = IPAddress.Any;
	ushort m_ListenerPort;

	/// <summary>
	/// The constructor overwrites this starting value with the kilobyte setting converted to bytes.
	/// </summary>
	uint m_DebugLogTcpBufferSize = 2147483647;

	bool m_DoLogThreads;

	bool m_ListenerStarted;

	#endregion

	/// <summary>
	/// Prefix for every per-protocol settings key read by the constructor, e.g.
	/// "OKTCP_RecvBufferSize".
	/// </summary>
	protected string m_ConfigS = "OKTCP";

	public TcpSocketProtocol() {
		m_LogDebug = AppConfiguration.AppSettings[string.Format("{0}_LogDebug", m_ConfigS)] == "1";
		m_LogTransport = AppConfiguration.AppSettings[string.Format("{0}_LogTransform", m_ConfigS)] == "1";

		m_LogMethods = AppConfiguration.AppSettings[string.Format("{0}_LogMethods", m_ConfigS)] == "1";

		m_LogListener = true;

		// Falls back to 2097151 KB when the setting is absent, and 2097151 × 1024 = 2147482624
		// bytes, just under int.MaxValue.
		m_DebugLogTcpBufferSize = (uint)(Utils.IsNullInt(AppConfiguration.AppSettings["DebugLogTcpBufferSizeKB"], 2097151) * 1024);

		// These two assignments repeat the field initializers, so the values hold even if the
		// initializers change.
		m_PacketHeaderSize = 40;
		m_DefaultInitProto = 0x2259;

		string rstr;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_DefaultProto", m_ConfigS)];
		// Each optional setting follows this pattern: null or empty text keeps the default, and
		// text that fails to parse is swallowed, keeping the default too.
		if (rstr != null && rstr != "") {
			try {
				// Int16.Parse reads decimal text only, so the default 0x2259 must be configured as
				// 8793; hex text fails to parse and the default stays.
				m_DefaultInitProto = Int16.Parse(rstr);
			} catch {
			}
		}

		m_MaxConnectionsOnThread = 64;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_MaxConnectionsOnThread", m_ConfigS)];
		if (rstr != null && rstr != "") {
			try {
				m_MaxConnectionsOnThread = Int32.Parse(rstr);
			} catch {
			}
		}

		// The constructor default of 512 KB replaces the 64 KB field initializer.
		m_SocketRecvBuffer = 512 * 1024;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_RecvBufferSize", m_ConfigS)];
		if (rstr != null && rstr != "") {
			try {
				m_SocketRecvBuffer = Int32.Parse(rstr);
			} catch {
			}
		}

		m_SocketSendBuffer = 64 * 1024;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_SendBufferSize", m_ConfigS)];
		if (rstr != null && rstr != "") {
			try {
				m_SocketSendBuffer = Int32.Parse(rstr);
			} catch {
			}
		}

		// The two writer modes are read separately, with defaults WriterThread and Async; text
		// outside the listed spellings leaves the default in place.
		m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_SyncWriterMode1", m_ConfigS)];
		if (rstr != null && rstr != "") {
			switch (rstr) {
				case "reader": case "readerthread": case "0":
					m_SendSyncThreadMode1 = ESendSyncThreadMode.Reader;
					break;
				case "async": case "asyncthread": case "1":
					m_SendSyncThreadMode1 = ESendSyncThreadMode.Async;
					break;
				case "writer": case "writerthread": case "2":
					m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
					break;
			}
		}
		m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_SyncWriterModeN", m_ConfigS)];
		if (rstr != null && rstr != "") {
			switch (rstr) {
				case "reader": case "readerthread": case "0":
					m_SendSyncThreadModeN = ESendSyncThreadMode.Reader;
					break;
				case "async": case "asyncthread": case "1":
					m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
					break;
				case "writer": case "writerthread": case "2":
					m_SendSyncThreadModeN = ESendSyncThreadMode.WriterThread;
					break;
			}
		}

		// 10 seconds here overrides the 30-second field initializer.
		m_ClearTimeout = 10 * 1000;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_ClearTimeout", m_ConfigS)];
		if (rstr != null && rstr != "") {
			try {
				m_ClearTimeout = Int32.Parse(rstr);
			} catch {
			}
		}

		// Defaults are 120000 ms for a hung item and 600000 ms for a performed one.
		m_HangLifeSpan = 2 * 60 * 1000;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_HangLifeSpan", m_ConfigS)];
		if (rstr != null && rstr != "") {
			try {
				m_HangLifeSpan = Int32.Parse(rstr);
			} catch {
			}
		}

		m_PerformedLifeSpan = 10 * 60 * 1000;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_PerformedLifeSpan", m_ConfigS)];
		if (rstr != null && rstr != "") {
			try {
				m_PerformedLifeSpan = Int32.Parse(rstr);
			} catch {
			}
		}

		m_AllowAbortQueries = false;
		rstr = AppConfiguration.AppSettings[string.Format("{0}_AllowAbortQueries", m_ConfigS)];
		if (rstr != null && rstr != "") {
			// Any text other than "1" turns aborting off.
			m_AllowAbortQueries = (rstr == "1");
		}

		// Must run in the constructor because every limit property setter calls
		// _UpdateMaxThreadCount, which dereferences the individual queue fields.
		InitTQueue();
	}

	/// <summary>
	/// While the listener runs, the getter reports the listener's own port and a set is silently
	/// ignored; once StopListener clears the flag, the port can be changed again for the next
	/// start.
	/// </summary>
	public ushort ListenerPort {
		get {
			return m_ListenerStarted ? (ushort)m_Listener.LocalPort : m_ListenerPort;
		}
		set {
			if (m_ListenerStarted) {
				return;
			}
			m_ListenerPort = value;
		}
	}

	/// <summary>
	/// Same rule as ListenerPort: writes are dropped while the listener is started.
	/// </summary>
	public IPAddress IpInterface {
		get {
			return m_ListenerStarted ? m_Listener.IpInterface : m_IpInterface;
		}
		set {
			if (m_ListenerStarted) {
				return;
			}
			m_IpInterface = value;
		}
	}

	public bool DoLogThreads {
		get {
			return m_DoLogThreads;
		}
		set {
			m_DoLogThreads = value;
		}
	}

	public bool ListenerStarted {
		get {
			return m_ListenerStarted;
		}
	}

	#region ------ <Server> ------

	object m_QueryHandlerObject;
	public object QueryHandlerObject {
		set {
			m_QueryHandlerObject = value;
		}
	}

	public event CommonHandler OnIncomingMessage;

	/// <summary>
	/// The listener object is created once and reused across restarts, with port and interface
	/// reapplied on each start. The started flag is set only after Start returns, so a throwing
	/// Start leaves the setters usable.
	/// </summary>
	public void StartListener() {
		if (m_Listener == null) {
			m_Listener = new TcpSocketListener();
			m_Listener.HandleClientConnInvoker = new HandleClientTcpConnectionInvoker(TcpConnectionFunc);
		}
		m_Listener.LocalPort = m_ListenerPort;
		m_Listener.IpInterface = m_IpInterface;

		m_Listener.Start();

		m_ListenerStarted = true;

		StartQueueThreads();
	}

	/// <summary>
	/// Needs a prior StartListener, since m_Listener is created only there.
	/// </summary>
	public void StopListener() {
		m_ListenerStarted = false;

		m_Listener.Stop();
	}

	/// <summary>
	/// Reads the handler field once per socket. A handler implementing ITcpConnectionFabrique
	/// yields a new object per connection, keyed by the socket handle; any other handler object is
	/// shared by every accepted connection.
	/// </summary>
	void TcpConnectionFunc(Socket sock) {
		object queryhandler = m_QueryHandlerObject;
		if (queryhandler is ITcpConnectionFabrique) {
			IntPtr sock_handle = sock.Handle;
			int sock_h = sock_handle.ToInt32();
			queryhandler = (queryhandler as ITcpConnectionFabrique).CreateObject(sock_h);
		}

		// Accepted sockets pass false here, while outgoing connections from ConnectToServer pass
		// true.
		StartHandleConnection(sock, false, queryhandler);
	}
	#endregion

	#region ------ <Socket Options> ------
	public int SocketRecvBuffer {
		get {
			return m_SocketRecvBuffer;
		}
		set {
			m_SocketRecvBuffer = value;
		}
	}

	public int SocketSendBuffer {
		get {
			return m_SocketSendBuffer;
		}
		set {
			m_SocketSendBuffer = value;
		}
	}
	#endregion

	#region ------ <redirect> ------
	/// <summary>
	/// Maps a method name to a message type; setting the same name again replaces the earlier type.
	/// </summary>
	Hashtable m_RedirectHash = new Hashtable();
	public void SetupRedirect(string methodname, ETcpMsgType newtype) {
		m_RedirectHash[methodname] = newtype;
	}
	#endregion

	#region ------ <ThreadPool> ------
	/// <summary>
	/// The per-queue counts below take effect only while this flag is true; otherwise
	/// _UpdateMaxThreadCount applies fixed caps.
	/// </summary>
	bool m_AsyncThreadLimitEnable = false;
	string m_AsyncThreadLimitName = "";

	int m_AsyncThreadLimitCount = 100;
	int m_AsyncThreadHighestLimitCount = 10;
	int m_AsyncThreadDataLimitCount = 10;
	int m_AsyncThreadDownloadLimitCount = 5;
	int m_AsyncThreadSetupLimitCount = 5;
	int m_AsyncThreadLiveupdateLimitCount = 2;
	int m_AsyncThreadX1LimitCount = 1;
	int m_AsyncThreadX2LimitCount = 1;
	int m_AsyncThreadX3LimitCount = 1;
	int m_AsyncThreadX4LimitCount = 1;
	int m_AsyncThreadX5LimitCount = 1;

	public bool AsyncThreadLimitEnable {
		get {
			return m_AsyncThreadLimitEnable;
		}
		set {
			m_AsyncThreadLimitEnable = value;
			_UpdateMaxThreadCount();
		}
	}

	public string AsyncThreadLimitName {
		get {
			return m_AsyncThreadLimitName;
		}
		set {
			m_AsyncThreadLimitName = value;
			_UpdateLimitName();
		}
	}

	public int AsyncThreadLimitCount {
		get {
			return m_AsyncThreadLimitCount;
		}
		set {
			m_AsyncThreadLimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadHighestLimitCount {
		get {
			return m_AsyncThreadHighestLimitCount;
		}
		set {
			m_AsyncThreadHighestLimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadDataLimitCount {
		get {
			return m_AsyncThreadDataLimitCount;
		}
		set {
			m_AsyncThreadDataLimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadDownloadLimitCount {
		get {
			return m_AsyncThreadDownloadLimitCount;
		}
		set {
			m_AsyncThreadDownloadLimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadSetupLimitCount {
		get {
			return m_AsyncThreadSetupLimitCount;
		}
		set {
			m_AsyncThreadSetupLimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadLiveupdateLimitCount {
		get {
			return m_AsyncThreadLiveupdateLimitCount;
		}
		set {
			m_AsyncThreadLiveupdateLimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadX1LimitCount {
		get {
			return m_AsyncThreadX1LimitCount;
		}
		set {
			m_AsyncThreadX1LimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadX2LimitCount {
		get {
			return m_AsyncThreadX2LimitCount;
		}
		set {
			m_AsyncThreadX2LimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadX3LimitCount {
		get {
			return m_AsyncThreadX3LimitCount;
		}
		set {
			m_AsyncThreadX3LimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadX4LimitCount {
		get {
			return m_AsyncThreadX4LimitCount;
		}
		set {
			m_AsyncThreadX4LimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	public int AsyncThreadX5LimitCount {
		get {
			return m_AsyncThreadX5LimitCount;
		}
		set {
			m_AsyncThreadX5LimitCount = value;
			_UpdateMaxThreadCount();
		}
	}

	/// <summary>
	/// Starts empty so _UpdateLimitName loops over nothing until InitTQueue fills it.
	/// </summary>
	ThreadedSubscribedQueue[] m_QueueTs = new ThreadedSubscribedQueue[0];
	ThreadedSubscribedQueue m_QueueTNormal;
	ThreadedSubscribedQueue m_QueueTHighest;
	ThreadedSubscribedQueue m_QueueTData;
	ThreadedSubscribedQueue m_QueueTDownload;
	ThreadedSubscribedQueue m_QueueTSetup;
	ThreadedSubscribedQueue m_QueueTLiveupdate;
	ThreadedSubscribedQueue m_QueueTX1;
	ThreadedSubscribedQueue m_QueueTX2;
	ThreadedSubscribedQueue m_QueueTX3;
	ThreadedSubscribedQueue m_QueueTX4;
	ThreadedSubscribedQueue m_QueueTX5;

	/// <summary>
	/// Builds eleven queues that all subscribe QueryPusherThreadFunc under Guid.Empty, so they
	/// differ only in constructor argument, log name and thread priority. The six general queues
	/// get 1000 and X1–X5 get 1. Download reuses the "GetData" log name of the Data queue.
	/// </summary>
	void InitTQueue() {
		m_QueueTNormal = new ThreadedSubscribedQueue(1000, false);
		m_QueueTNormal.SetLogInfo("OkTcp", "Normal", false);
		m_QueueTNormal.tPriority = ThreadPriority.Normal;
		m_QueueTNormal.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTHighest = new ThreadedSubscribedQueue(1000, false);
		m_QueueTHighest.SetLogInfo("OkTcp", "Highest", false);
		m_QueueTHighest.tPriority = ThreadPriority.Highest;
		m_QueueTHighest.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTData = new ThreadedSubscribedQueue(1000, false);
		m_QueueTData.SetLogInfo("OkTcp", "GetData", false);
		m_QueueTData.tPriority = ThreadPriority.BelowNormal;
		m_QueueTData.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTDownload = new ThreadedSubscribedQueue(1000, false);
		m_QueueTDownload.SetLogInfo("OkTcp", "GetData", false);
		m_QueueTDownload.tPriority = ThreadPriority.BelowNormal;
		m_QueueTDownload.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTSetup = new ThreadedSubscribedQueue(1000, false);
		m_QueueTSetup.SetLogInfo("OkTcp", "Setup", false);
		m_QueueTSetup.tPriority = ThreadPriority.Normal;
		m_QueueTSetup.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTLiveupdate = new ThreadedSubscribedQueue(1000, false);
		m_QueueTLiveupdate.SetLogInfo("OkTcp", "LU", false);
		m_QueueTLiveupdate.tPriority = ThreadPriority.Normal;
		m_QueueTLiveupdate.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTX1 = new ThreadedSubscribedQueue(1, false);
		m_QueueTX1.SetLogInfo("OkTcp", "X1", false);
		m_QueueTX1.tPriority = ThreadPriority.Normal;
		m_QueueTX1.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTX2 = new ThreadedSubscribedQueue(1, false);
		m_QueueTX2.SetLogInfo("OkTcp", "X2", false);
		m_QueueTX2.tPriority = ThreadPriority.Normal;
		m_QueueTX2.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTX3 = new ThreadedSubscribedQueue(1, false);
		m_QueueTX3.SetLogInfo("OkTcp", "X3", false);
		m_QueueTX3.tPriority = ThreadPriority.Normal;
		m_QueueTX3.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTX4 = new ThreadedSubscribedQueue(1, false);
		m_QueueTX4.SetLogInfo("OkTcp", "X4", false);
		m_QueueTX4.tPriority = ThreadPriority.Normal;
		m_QueueTX4.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTX5 = new ThreadedSubscribedQueue(1, false);
		m_QueueTX5.SetLogInfo("OkTcp", "X5", false);
		m_QueueTX5.tPriority = ThreadPriority.Normal;
		m_QueueTX5.Subscribe(Guid.Empty, new MethodInvokerObject(QueryPusherThreadFunc));

		m_QueueTs = new ThreadedSubscribedQueue[] {
			m_QueueTNormal,
			m_QueueTHighest,
			m_QueueTData,
			m_QueueTDownload,
			m_QueueTSetup,
			m_QueueTLiveupdate,
			m_QueueTX1,
			m_QueueTX2,
			m_QueueTX3,
			m_QueueTX4,
			m_QueueTX5
		};

		// Applies the current limit name and thread caps to the fresh queues, so values set before
		// construction completed are not lost.
		_UpdateLimitName();
		_UpdateMaxThreadCount();
	}

	void _UpdateLimitName() {
		for (int i = 0; i < m_QueueTs.Length; ++i) {
			ThreadedSubscribedQueue q = m_QueueTs[i];
			// Keeps each queue's own name and log flag and replaces only the category, e.g. limit
			// name "pool1" gives "OkTcp:pool1".
			q.SetLogInfo(string.Format("OkTcp:{0}", m_AsyncThreadLimitName), q.Name, q.DoLogThreads);
		}
	}

	/// <summary>
	/// With limits off, each queue gets the same number its constructor received: 1000 for the
	/// general queues and 1 for X1–X5, so each X queue keeps one thread either way unless its count
	/// is raised while limits are on.
	/// </summary>
	void _UpdateMaxThreadCount() {
		if (m_AsyncThreadLimitEnable) {
			m_QueueTNormal.SetMaxThreadCount(m_AsyncThreadLimitCount);
			m_QueueTHighest.SetMaxThreadCount(m_AsyncThreadHighestLimitCount);
			m_QueueTData.SetMaxThreadCount(m_AsyncThreadDataLimitCount);
			m_QueueTDownload.SetMaxThreadCount(m_AsyncThreadDownloadLimitCount);
			m_QueueTSetup.SetMaxThreadCount(m_AsyncThreadSetupLimitCount);
			m_QueueTLiveupdate.SetMaxThreadCount(m_AsyncThreadLiveupdateLimitCount);
			m_QueueTX1.SetMaxThreadCount(m_AsyncThreadX1LimitCount);
			m_QueueTX2.SetMaxThreadCount(m_AsyncThreadX2LimitCount);
			m_QueueTX3.SetMaxThreadCount(m_AsyncThreadX3LimitCount);
			m_QueueTX4.SetMaxThreadCount(m_AsyncThreadX4LimitCount);
			m_QueueTX5.SetMaxThreadCount(m_AsyncThreadX5LimitCount);
		} else {
			m_QueueTNormal.SetMaxThreadCount(1000);
			m_QueueTHighest.SetMaxThreadCount(1000);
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

	bool m_FilterTargetInvocationException = false;
	public bool FilterTargetInvocationException {
		get {
			return m_FilterTargetInvocationException;
		}
		set {
			m_FilterTargetInvocationException = value;
		}
	}

	bool m_Silent;
	public bool Silent {
		get {
			return m_Silent;
		}
		set {
			m_Silent = value;
		}
	}

	#region options

	int m_DefaultTimeout = 60000;
	public int DefaultTimeout {
		get {
			return m_DefaultTimeout;
		}
		set {
			m_DefaultTimeout = value;
		}
	}

	int m_MaxPackSize = 64 * 1024;
	/// <summary>
	/// 31500 ms, with the half precomputed as 15750.
	/// </summary>
	int m_TimeoutMaxQueryWaitSync = 31000 + 500;
	int m_TimeoutMaxQueryWaitSyncHalf = (31000 + 500) / 2;
	int m_TimeoutIntervalStart = 250;
	int m_TimeoutIntervalRecheckStart = 1000;
	int m_TimeoutIntervalRecheckStop = 8 * 1000;
	int m_MaxRecheckProblemCount = 5;

	/// <summary>
	/// The setter also derives the recheck budget. Intervals double from 1000 to 8000 ms, so
	/// intCountRecheck = ceil(log2(8)) = 3. With the default 31500 ms: 31500 / (1000 × 8) = 3, then
	/// 3 + 3 − 1 = 5, matching the field initializer.
	/// </summary>
	public int TimeoutMaxQueryWaitSync {
		get {
			return m_TimeoutMaxQueryWaitSync;
		}
		set {
			m_TimeoutMaxQueryWaitSync = value;
			// The right shift halves a non-negative value, e.g. 31500 >> 1 = 15750.
			m_TimeoutMaxQueryWaitSyncHalf = value >> 1;

			int intCountRecheck = (int)Math.Ceiling(Math.Log(((double)m_TimeoutIntervalRecheckStop / m_TimeoutIntervalRecheckStart), 2));
			m_MaxRecheckProblemCount = m_TimeoutMaxQueryWaitSync / (m_TimeoutIntervalRecheckStart * (1 << intCountRecheck)) + intCountRecheck - 1;
		}
	}

	/// <summary>
	/// The constructor may replace this with the "_DefaultProto" setting.
	/// </summary>
	short m_DefaultInitProto = unchecked((short) 0x2259);
	public short DefaultInitProto {
		get {
			return m_DefaultInitProto;
		}
		set {
			m_DefaultInitProto = value;
		}
	}

	protected int m_PacketHeaderSize = 40;

	ESendSyncThreadMode m_SendSyncThreadMode1 = ESendSyncThreadMode.WriterThread;
	ESendSyncThreadMode m_SendSyncThreadModeN = ESendSyncThreadMode.Async;
	/// <summary>
	/// The constructor replaces the receive default with 512 KB and may override both sizes from
	/// settings.
	/// </summary>
	int m_SocketRecvBuffer = 64 * 1024;
	int m_SocketSendBuffer = 64 * 1024;
	int m_ClearTimeout = 30 * 1000;
	int m_HangLifeSpan;
	int m_PerformedLifeSpan;
	bool m_AllowAbortQueries;
	#endregion

	#region Transport
	/// <summary>
	/// Supplies the StopEvent that aborts pending resolves and connects, and PrepareConnection for
	/// the HTTP-info overload.
	/// </summary>
	TcpConnection m_TCP = new TcpConnection();
	/// <summary>
	/// The list keeps connection order for GetFirstConnection; the hashtable indexes the same
	/// connections by handle.
	/// </summary>
	ArrayList m_Connections = new ArrayList();
	Hashtable m_ConnectionsH = new Hashtable();

	/// <summary>
	/// Returns the internal list itself, so callers see later changes and any edit they make alters
	/// the protocol's own list.
	/// </summary>
	public ArrayList GetConnections() {
		return m_Connections;
	}

	/// <summary>
	/// Yields null when the handle is absent or the stored value is not a COkTcpConnection.
	/// </summary>
	public COkTcpConnection GetConnection(int handle) {
		return m_ConnectionsH[handle] as COkTcpConnection;
	}

	public COkTcpConnection GetFirstConnection() {
		if (m_Connections.Count > 0) {
			return m_Connections[0] as COkTcpConnection;
		}
		return null;
	}

	/// <summary>
	/// DNS resolution and connecting share one 10-second budget measured from dw_tick_begin. If
	/// resolving takes 3000 ms, the connect wait gets 7000 ms; once the budget is spent, the wait
	/// timeout is 0.
	/// </summary>
	public COkTcpConnection ConnectToServer(string address, ushort port, object queryhandler) {
		string hostNameOrAddress = address;
		int localport = port;
		const int iterc_timeout = 10 * 1000;
		uint dw_tick_begin = (uint)Environment.TickCount;
		int do_comm_timeout = 0;
		uint dw_tick_curr = 0;
		System.Net.IPAddress iaInterface = null;

		System.Net.IPEndPoint epInterface;
		IAsyncResult asrConnect = null;
		IAsyncResult asrGetHostEntry = null;
		WaitHandle[] h_arr_wait = null;

		int wefc_res = 0;

		Socket sockMain = null;
		try {
			// A literal address skips DNS entirely; only parse failure leads to the asynchronous
			// lookup.
			iaInterface = System.Net.IPAddress.Parse(address);
		} catch {

			asrGetHostEntry = Dns.BeginGetHostEntry(hostNameOrAddress, null, null);

			// Unsigned unchecked subtraction keeps the elapsed time correct across a TickCount
			// wrap, e.g. begin 4294967000 and now 200 give 496 ms.
			dw_tick_curr = unchecked((uint)Environment.TickCount - dw_tick_begin);
			do_comm_timeout = Math.Max(0, iterc_timeout - (int)dw_tick_curr);

			h_arr_wait = new WaitHandle[] { asrGetHostEntry.AsyncWaitHandle, m_TCP.StopEvent };

			// The result is the index of the signalled handle, 0 for the operation and 1 for the
			// stop event, or 258 on timeout, as the case labels show.
			wefc_res = ApiEvent.WaitForEventsCtrlAny(h_arr_wait, do_comm_timeout);
			switch (wefc_res) {
				case 0: {// Connect.Event

					IPHostEntry ihe = null;
					// Lookup errors are swallowed so that a failed lookup and a result with no
					// usable address both raise the same "Resolve Domain Error".
					try {
						ihe = Dns.EndGetHostEntry(asrGetHostEntry);
						iaInterface = Utils.GetHostAddress(ihe);
					} catch {
					}

					if (iaInterface == null) {
						throw new Exception("Resolve Domain Error");
					}
					break;
				}

				case 1: { // StopEvent
					throw new Exception("Aborted");
				}

				case 258: { // Timeout Error
					throw new Exception("Resolve Domain Timeout");
				}
			}
		}


		epInterface = new IPEndPoint(iaInterface, localport);
		sockMain = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

		asrConnect = sockMain.BeginConnect(epInterface, null, null);

		dw_tick_curr = unchecked((uint)Environment.TickCount - dw_tick_begin);
		do_comm_timeout = Math.Max(0, iterc_timeout - (int)dw_tick_curr);

		h_arr_wait = new WaitHandle[] { asrConnect.AsyncWaitHandle, m_TCP.StopEvent };

		wefc_res = ApiEvent.WaitForEventsCtrlAny(h_arr_wait, do_comm_timeout);
		switch (wefc_res) {
			case 0: { // Connect.Event
				// EndConnect surfaces the connect failure; the socket is closed before rethrowing
				// so it is not left open.
				try {
					sockMain.EndConnect(asrConnect);
				} catch {
					sockMain.Close();
					throw new Exception("Sock Connect Error", new SocketException());
				}
			} break;

			case 1: { // StopEvent
				// Every failure exit closes sockMain before throwing, since no caller receives the
				// socket on these paths.
				sockMain.Close();
				throw new Exception("Aborted");
			}

			case 258: { // Timeout Error
				sockMain.Close();
				throw new Exception("Sock Connect Timeout");
			}
		}

		// The answer and ping threads must be running before the connection is handed over.
		StartQueueThreads();

		return StartHandleConnection(sockMain, true, queryhandler);
	}

	/// <summary>
	/// Each thread starts only while its event field is null. Both run at Highest priority under
	/// the name "TcpConnection", and DoLogThreads is read here, so it must be set before the first
	/// start to affect them.
	/// </summary>
	protected void StartQueueThreads() {
		if (m_AnswerQueueEvent == null) {
			ResourceCounter.CThreadStartInfo tsi2 = new ResourceCounter.CThreadStartInfo();
			tsi2.ModuleLogPoint = "TcpConnection";
			tsi2.Name = "TcpConnection";
			tsi2.Log = m_DoLogThreads;
			tsi2.InvokerAlternative = new CommonHandler(QueryAnswerThreadFunc);
			tsi2.InvokerParam = null;
			tsi2.Priority = ThreadPriority.Highest;
			ResourceCounter.StartThread(tsi2);
		}

		if (m_PingQueueEvent == null) {
			ResourceCounter.CThreadStartInfo tsi3 = new ResourceCounter.CThreadStartInfo();
			tsi3.ModuleLogPoint = "TcpConnection";
			tsi3.Name = "TcpConnection";
			tsi3.Log = m_DoLogThreads;
			tsi3.InvokerAlternative = new CommonHandler(QueryPingThreadFunc);
			tsi3.InvokerParam = null;
			tsi3.Priority = ThreadPriority.Highest;
			ResourceCounter.StartThread(tsi3);
		}
	}

	/// <summary>
	/// The ref result is written before anything else, so callers learn why no connection came
	/// back; only Success starts threads and returns a connection, and every other result returns
	/// null.
	/// </summary>
	public COkTcpConnection ConnectToServer(CHttpConnectionInfo hconn, object queryhandler, ref EHttpConnectionResult connectres) {
		connectres = m_TCP.PrepareConnection(hconn);
		switch (connectres) {
			case EHttpConnectionResult.Success: {
				StartQueueThreads();
				return StartHandleConnection(hconn.sockActive, true, queryhandler);
			}
		}
		return null;
	}

	#endregion

	#region Ping-Answer

	/// <summary>
	/// A null event means its thread has not been started, which is the check StartQueueThreads
	/// relies on.
	/// </summary>
	ManualResetEvent m_PingQueueEvent;
	ManualResetEvent m_AnswerQueueEvent;
	Queue m_PingQueue = new Queue();
	Queue m_AnswerQueue = new Queue();

	Hashtable m_MultiThreads = new Hashtable();
	/// <summary>
	/// The constructor may override this from the "_MaxConnectionsOnThread" setting.
	/// </summary>
	int m_MaxConnectionsOnThread = 64;

	#endregion
}

}
