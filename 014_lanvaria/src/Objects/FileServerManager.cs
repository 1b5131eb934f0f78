/*
 * Connects this program to a remote file server over TCP and exposes file and directory operations
 * that run there, with a fallback to the local disk when no server is configured. Two shared
 * instances, Log and Record, are built from the settings "FileServer_Log" and "FileServer_Record".
 * Both become one instance when their address and port match. Each instance keeps a connection
 * through a worker queue and a periodic check timer, and it replays its registered special
 * directories after every reconnect. Requests are framed by Send. SendQuery registers a query id
 * and blocks for up to 30 seconds until TcpManager_OnIncomingMessage matches the reply by that id,
 * while SendCommand sends without waiting for a reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using lanvaria.Tcp.FileServer;
using System.Collections;
using System.Threading;
using lanvaria.Service;
using System.IO;
using lanvaria.LogServer;
using lanvaria.Classes;
using System.Net;
using lanvaria.Tcp;
using System.Net.Sockets;

namespace lanvaria.Objects
{
	public class FileServerManager
	{
		/// <summary>
		/// Shared instance for log files. Reinit replaces it, and the Configure_Log and
		/// Reconfigure_Log methods drive it.
		/// </summary>
		private static FileServerManager m_LogFS;
		/// <summary>
		/// Shared instance for recorded files. It may refer to the same object as m_LogFS.
		/// </summary>
		private static FileServerManager m_RecordFS;

		static FileServerManager()
		{
			// The global timer is initialised before Reinit because Start, reached later through
			// the Configure methods, schedules the check timer on it.
			GlobalTimer.Init();
			Reinit();
		}

		public static FileServerManager Log
		{
			get { return m_LogFS; }
		}

		public static FileServerManager Record
		{
			get { return m_RecordFS; }
		}

		public static void Reinit()
		{
			// The local debug log is muted only when the setting is exactly "0". A missing setting
			// leaves it audible.
			LocalLog.Silent = AppConfiguration.AppSettings["FS_Debug"] == "0";
			
			// Old instances are stopped only if they were configured, because only a configured
			// instance can have been started.
			if (m_LogFS != null && m_LogFS.IsConfigured) { m_LogFS.Stop(); }
			if (m_RecordFS != null && m_RecordFS.IsConfigured) { m_RecordFS.Stop(); }
			m_LogFS = new FileServerManager("Log");
			m_RecordFS = new FileServerManager("Record");
			// When both endpoints match, Record shares the Log instance, so one connection serves
			// both. This also happens when neither is configured, because both then hold "" and
			// port 0.
			if (m_RecordFS.Address == m_LogFS.Address && m_RecordFS.Port == m_LogFS.Port)
			{ m_RecordFS = m_LogFS; }
		}

		public static void Configure_Log()
		{
			Configure_Log(true);
		}

		public static void Reconfigure_Log()
		{
			Reconfigure_Log(true);
		}

		/// <summary>
		/// The lock makes the first caller do the setup, and later callers return at once.
		/// Reconfigure_Log skips this guard and always runs the full sequence.
		/// </summary>
		public static void Configure_Log(bool mainsrv)
		{
			if (m_LogFS == null) { return; }

			lock (m_LogFS)
			{
				if (m_LogFS.m_IsConfigureDone) { return; }
				else { m_LogFS.m_IsConfigureDone = true; }
			}

			Reconfigure_Log(mainsrv);
		}

		public static void Reconfigure_Log(bool mainsrv)
		{
			if (m_LogFS == null) { return; }
			m_LogFS.m_IsConfigureDone = true;
			m_LogFS.m_MainSrv = mainsrv;

			// A running instance is stopped before the settings are read again, because
			// internal_Configure replaces the TCP client.
			if (Volatile.Read(ref m_LogFS).IsStarted)
			{ m_LogFS.Stop(); }

			m_LogFS.internal_Configure();

			if (m_LogFS.IsConfigured)
			{

				bool startlocallog = false;
				// Stop above has just cleared the started flag, so this branch runs every time the
				// settings hold a valid endpoint. TCP and server logging stay silent until the
				// directories are registered.
				if (!m_LogFS.IsStarted)
				{
					startlocallog = true;
					TcpLog.Silent = true;
					LogServer.Log.Silent = true;
					m_LogFS.Start();
				}
				if (startlocallog)
				{
					LogServer.Log.Write("Подключение к файловому серверу лог журналов...");
				}

				// Polls every 10 ms for about one second. The unsigned subtraction keeps working
				// when TickCount wraps: with a start value of 4294967290 and a current value of 5,
				// the elapsed time is 11.
				uint now = (uint)Environment.TickCount;
				while (m_LogFS.IsConfigured && !m_LogFS.IsConnected)
				{
					Thread.Sleep(10);
					if (((uint)Environment.TickCount - now) > 1000)
					{ break; }
				}

				// Init returns early while no connection exists and leaves the instance
				// uninitialised. In that case Connect performs the initialisation once the socket
				// is up.
				lock (m_LogFS.m_InitLock)
				{
					if (!m_LogFS.IsInitialized)
					{
						m_LogFS.Init(mainsrv);
					}
				}

				// The log folder defaults to WorkDirectory\LOG, and a non-empty "LOG_root" setting
				// overrides it. The server subfolder uses only the last path segment:
				// "C:\app\LOG\" is trimmed to "C:\app\LOG" and gives "Log\LOG".
				string logpath = Path.Combine(LanvariaApp.WorkDirectory, "LOG");
				string logroot = AppConfiguration.AppSettings["LOG_root"];
				if (logroot != null && logroot != "")
				{ logpath = Path.Combine(LanvariaApp.WorkDirectory, logroot); }
				string subdir = string.Format("Log\\{0}", Path.GetFileName(logpath.TrimEnd('\\')).Trim(' ', '\\'));
				// The inactivity timeout is 3600000 * 24 ms, which is 24 hours.
				m_LogFS.UpdateSpecialDirectories(logpath, subdir, 3600000 * 24);

				// Temp entries use a 600000 ms (10 minute) inactivity timeout.
				m_LogFS.UpdateSpecialDirectories(LanvariaApp.TempDirectory, "Temp", 600000);

				if (startlocallog)
				{ 
					LogServer.Log.Silent = false;
					TcpLog.Silent = false;
				}

			}
		}

		/// <summary>
		/// Unlike Configure_Log, this method has no null check and no run-once guard. It waits up
		/// to 10 seconds for a connection before it registers the recording folder.
		/// </summary>
		public static void Configure_Record(string path)
		{
			if (m_RecordFS.IsConfigured)
			{
				m_RecordFS.m_IsConfigureDone = true;

				if (!Volatile.Read(ref m_RecordFS).IsStarted)
				{
					LogServer.Log.Write("Подключение к файловому серверу записей...");
					m_RecordFS.Start();
				}

				uint now = (uint)Environment.TickCount;
				while (m_RecordFS.IsConfigured && !m_RecordFS.IsConnected)
				{
					Thread.Sleep(10);
					if (((uint)Environment.TickCount - now) > 10000)
					{ break; }
				}

			}

			// Init() sends mainsrv = true. If there is still no connection it does nothing, and
			// Connect initialises later.
			if (!m_RecordFS.IsInitialized)
			{
				m_RecordFS.Init();
			}

			// Registered even when offline, because UpdateSpecialDirectories stores the entry for
			// replay on the next connect. The timeout is 10 * 60 * 1000 = 600000 ms.
			string subdir = string.Format("RecordedFiles\\{0}", Path.GetFileName(path.TrimEnd('\\')).Trim(' ', '\\'));
			m_RecordFS.UpdateSpecialDirectories(path, subdir, 10 * 60 * 1000);
		}
 
		/// <summary>
		/// Selects the "FileServer_" setting this instance reads and labels its worker queue.
		/// </summary>
		private string m_Suffix = "";
		private FileServerTCPClient m_Manager;
		private CFileServerConnection m_Conn;
		private volatile bool m_IsConfigureDone;

		/// <summary>
		/// Becomes true only after both m_isReadyByUpdate (set at the end of Connect) and
		/// m_isReadyByIncoming (set by the first reply) are set. Each side copies the other flag
		/// when it sets its own.
		/// </summary>
		private volatile bool m_IsReady;
		private volatile bool m_isReadyByUpdate;
		private volatile bool m_isReadyByIncoming;

		private volatile bool m_IsStarted;
		private volatile bool m_IsConfigured;
		private volatile bool m_IsInitialized;

		/// <summary>
		/// Set when a closed socket triggers a reconnect.
		/// </summary>
		private volatile bool m_IsRestoredConnection;

		private volatile bool m_MainSrv = true;
		private object m_InitLock = new object();

		/// <summary>
		/// Period in ms of the connection check timer. Timer_CheckConnected also uses it to reject
		/// ticks that arrive too early or too late.
		/// </summary>
		private int m_CheckInterval = 5000;

		private volatile bool m_IsConnecting;
		/// <summary>
		/// Tick of the last Connect attempt. The check timer measures its pause and escalation
		/// windows from this value.
		/// </summary>
		private volatile uint m_LastConnectAttemptTick;
		private volatile uint m_LastCheckTimerTick;
		private object m_ConnectTimerObj = new object();

		/// <summary>
		/// Worker queue that hands the "connect" and "disconnect" strings to ConnectQueueFunc.
		/// </summary>
		private ThreadedQueue m_ConnectorQueue;

		private string m_Address = "";
		private ushort m_Port = 0;

		private object m_CheckTimerObj = new object();

		/// <summary>
		/// Reset on each Connect so that only the first nine replies after a connect are logged.
		/// </summary>
		private uint m_IncomingCounter;

		/// <summary>
		/// Numeric codes sent as a ushort in every request frame. Replies are matched by query id,
		/// not by these codes.
		/// </summary>
		public enum EOperation : int
		{
			None = 0,

			Init = 11,
			SetDirType = 12,

			FileCreateNew = 101,
			FileOpenAppend = 102,
			FileOpenRW = 103,
			FileOpenR = 104,
			FileClose = 105,

			FileWrite = 111,
			FileWriteAt = 112,

			FileDelete = 121,
			FileRename = 122,
			FileCopy = 123,

			FileChangePos = 131,

			FileCheckExists = 142,
			FileGetSize = 141,
			FileGetData = 143,
			FileGetLWTime = 144,
			FileGetCreationTime = 145,

			FileSetAttribs = 151,
			FileGetAttribs = 152,

			DirectoryCheckExists = 161,
			DirectoryGetFileCount = 162,
			DirectoryGetDirCount = 163,
			DirectoryGetFiles = 164,
			DirectoryGetDirs = 165,
			DirectoryDelete = 166,
			DirectoryRename = 167,
			DirectoryCopy = 168,
			DirectoryGetCreationTime = 169,
			DirectoryCreate = 170,

			RecordMix = 201,
			
			LogObtain = 301
		}

		private int m_QueryId;
		/// <summary>
		/// State for one pending request. The sender waits on mre, and the incoming handler fills
		/// the other fields and signals mre.
		/// </summary>
		private class QueryData
		{
			public int qid;
			public uint tick;

			public ManualResetEvent mre;

			public Hashtable paramhash;

			/// <summary>
			/// Set once the sender stops waiting, so a late reply does not signal an event that is
			/// being disposed.
			/// </summary>
			public volatile bool isDisposed;

			public volatile bool isEvented;
			public volatile bool isError;
			public string errorText = "";

			public string header = "";
			public byte[] content;
			/// <summary>
			/// Offset in content where the payload after the JSON header begins.
			/// </summary>
			public int datastartidx;

			public EOperation operation;

			public QueryData() { tick = (uint)Environment.TickCount; }
		}

		/// <summary>
		/// Maps query id to QueryData. It uses a synchronized wrapper because both SendQuery and
		/// the incoming handler access it.
		/// </summary>
		private Hashtable m_RegisteredQueries = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Keyed by local path, with object[] { path, subdir, timeout } as the value. Connect
		/// replays these entries after each connect.
		/// </summary>
		private Hashtable m_SpecialDirs = new Hashtable();

		public FileServerManager(string suffix)
		{
			m_Suffix = suffix;
			internal_Configure();
		}

		/// <summary>
		/// Each call creates a new TCP client and subscribes the reply handler. The worker queue is
		/// created only once and reused across reconfigurations.
		/// </summary>
		private void internal_Configure()
		{
			m_Manager = new FileServerTCPClient();
			m_Manager.OnIncomingMessage += TcpManager_OnIncomingMessage;

			MethodInvokerObject mi = new MethodInvokerObject(ConnectQueueFunc);
			if (m_ConnectorQueue == null)
			{
				m_ConnectorQueue = new ThreadedQueue(mi);
				m_ConnectorQueue.SetLogInfo("FileServerManager", m_Suffix, false);
			}

			// Expects "host:port", for example "host:8000", which gives address "host" and port
			// 8000. Without a colon the method returns and keeps the previous endpoint and
			// configured state. A bad port is caught and ignored.
			string connectString = AppConfiguration.AppSettings["FileServer_" + m_Suffix];
			if (connectString != null)
			{
				int idx = connectString.IndexOf(":");
				if (idx < 0) { return; }
				try
				{
					m_Address = connectString.Substring(0, idx);
					m_Port = Convert.ToUInt16(connectString.Remove(0, idx + 1));
				}
				catch { }
			}

			// An empty address or a port of 0 leaves the instance unconfigured, and every Check_*
			// method then falls back to the local disk.
			if (m_Address != "" && m_Port != 0)
			{ m_IsConfigured = true; }
			else
			{ m_IsConfigured = false; }
		}

		public string Address
		{ get { return m_Address; } }

		public ushort Port
		{ get { return m_Port; } }

		/// <summary>
		/// Starts the periodic check before queueing the first connect, so failed or dropped
		/// connections are retried by the timer.
		/// </summary>
		public void Start()
		{
			LocalLog.Write("FS started 1");
			if (!m_IsConfigured) { return; }
			if (m_IsStarted) { return; }
			LocalLog.Write("FS started 2");
			m_IsStarted = true;
			MethodInvokerSimple m = new MethodInvokerSimple(Timer_CheckConnected);
			GlobalTimer.StartTimer(m_CheckTimerObj, m_CheckInterval, m, false);
			BeginConnect();
		}

		/// <summary>
		/// Clears m_IsStarted before queueing the disconnect. Connect checks this flag, so a
		/// connect still waiting in the queue does nothing.
		/// </summary>
		public void Stop()
		{
			LocalLog.Write("FS stopped");
			LocalLog.Write("FS stopped\r\n" + ResourceCounter.GetThreadStackTrace(Thread.CurrentThread));
			GlobalTimer.StopTimer(m_CheckTimerObj);
			m_IsStarted = false;
			EndConnect();
		}

		private void BeginConnect()
		{
			m_ConnectorQueue.RegisterMessage("connect");
		}

		private void EndConnect()
		{
			m_ConnectorQueue.RegisterMessage("disconnect");
		}

		/// <summary>
		/// Runs every m_CheckInterval ms and decides whether to queue a reconnect. It skips the
		/// tick while stopped, unconfigured, connecting, or within 3000 ms of the last attempt.
		/// </summary>
		private void Timer_CheckConnected()
		{
			uint tick = (uint)Environment.TickCount;
			uint prev = m_LastCheckTimerTick;
			m_LastCheckTimerTick = tick;

			if (!m_IsStarted) 
			{
				LocalLog.Write("FS-Check. Return. Not started");
				return; 
			}
			
			if (!m_IsConfigured)
			{ 
				LocalLog.Write("FS-Check. Return. Not configured");
				return; 
			}
			
			if (m_IsConnecting) 
			{ 
				LocalLog.Write("FS-Check. Return. Connecting");
				return; 
			}

			// Wraps correctly in unsigned arithmetic because both ticks are uint.
			uint passedsince = tick - m_LastConnectAttemptTick;
			if (passedsince < 3000)
			{
				LocalLog.Write("FS-Check. Return. Pause after connect attempt");
				return; 
			}

			// A socket that is connected but has not yet received any reply is treated as possibly
			// stuck.
			if (m_Conn != null && m_Conn.UnderlyingSocket != null && m_Conn.UnderlyingSocket.Connected)
			{
				if (m_IsReady)
				{ 
					LocalLog.Write("FS-Check. Return. Ready");
					return; 
				}
				else if (!m_isReadyByIncoming)
				{
					// Only ticks 4000–6000 ms after the previous tick are trusted. After a stall,
					// for example a tick 9000 ms later, the decision waits for the next tick.
					uint passed = m_LastCheckTimerTick - prev;
					if (passed < m_CheckInterval - 1000 || passed > m_CheckInterval + 1000)
					{
						LocalLog.Write("FS-Check. Return. Timeout is not correct. Waiting next tick");
						return;
					}

					// Escalation is measured from the last attempt: 30–40 s shuts the connection
					// down, 40–50 s stops it, and past 50 s it stops it and then queues a new
					// connect. At 30 s or less nothing is done here, and the code falls through to
					// BeginConnect.
					if (passedsince > 30000)
					{
						if (passedsince < 40000)
						{
						m_Manager.ShutdownConnection(m_Conn);
						LocalLog.Write("FS-Check. Return. ShutdownConnection");
						return;
						}
						if (passedsince < 50000)
						{
						m_Manager.StopConnection(m_Conn);
						LocalLog.Write("FS-Check. Return. StopConnection");
						return;
						}
						
						m_Manager.StopConnection(m_Conn);
					}
				}
			}

			LocalLog.Write("FS-Check. BeginConnect");
			// If the socket is still connected, the queued Connect logs "already connected" and
			// returns.
			BeginConnect();
		}
	
		/// <summary>
		/// Runs for each message the worker queue delivers. Connects and disconnects are therefore
		/// handled one at a time on the queue's worker rather than on the caller's thread.
		/// </summary>
		private void ConnectQueueFunc(object obj)
		{
			string state = obj as string;
			if (state == null) { return; }

			switch (state)
			{
				case "connect":
					Connect();
					break;
				case "disconnect":
					Disconnect();
					break;
			}
		}

		private void Connect()
		{
			if (!m_IsStarted) { return; /*запрет после метода Stop*/}

			if (m_Conn != null && m_Conn.UnderlyingSocket != null && m_Conn.UnderlyingSocket.Connected)
			{
				TcpLog.Write(string.Format("FS. FileServer '{0}' already connected", m_Suffix));
				LocalLog.Write(string.Format("FS. FileServer '{0}' already connected", m_Suffix));
				return; 
			}

			try
			{
				m_IsConnecting = true;
				// Recorded before the attempt, so the check timer's 3-second pause covers the
				// connection timeout as well.
				m_LastConnectAttemptTick = (uint)Environment.TickCount;

				CHttpConnectionInfo httpinfo = new CHttpConnectionInfo();
				httpinfo.HostDomain = m_Address;
				httpinfo.HostPort = m_Port;
				httpinfo.Timeout = 10000;

				TcpLog.Silent = true;

				m_IncomingCounter = 0;

				EHttpConnectionResult connectionresult = EHttpConnectionResult.Aborted;
				m_Conn = m_Manager.ConnectToServer(httpinfo, null, ref connectionresult) as CFileServerConnection;
				LocalLog.Write("FS-Conn. Connect returned. " + connectionresult.ToString());

				// Stop may have run while ConnectToServer was blocking. In that case the new
				// connection is closed at once.
				if (!m_IsStarted && m_Conn != null)
				{
					Disconnect();
					return;
				}

				if (connectionresult != EHttpConnectionResult.Success)
				{
					// On failure a retry is scheduled on the connect timer after 1000 ms.
					LocalLog.Write("FS-Conn. Connect timer activated");
					MethodInvokerSimple m = new MethodInvokerSimple(BeginConnect);
					GlobalTimer.StartTimer(m_ConnectTimerObj, 1000, m, true);
				}
				else
				{
					LocalLog.Write("FS-Conn. Connect success");
					// A closed socket clears readiness and, while started, queues a reconnect.
					m_Conn.SocketClosed += c => Conn_SocketClosed();

					LocalLog.Write("FS-Conn. Initializing");
					lock (m_InitLock)
					{
						if (!m_IsInitialized)
						{
							Init(m_MainSrv);
						}
					}

					// The entries are copied to an array first, because UpdateSpecialDirectories
					// writes back into m_SpecialDirs and would otherwise change the Hashtable
					// while it is being enumerated.
					DictionaryEntry[] dv = new DictionaryEntry[m_SpecialDirs.Count];
					m_SpecialDirs.CopyTo(dv, 0);
					for (int i = 0; i < dv.Length; i++)
					{
						object[] ov = dv[i].Value as object[];
						UpdateSpecialDirectories((string)ov[0], (string)ov[1], (int)ov[2]);
					}

					

				}

				// Set after every attempt, whether it succeeded or not.
				m_isReadyByUpdate = true;
				m_IsReady = m_isReadyByIncoming;
				
			}
			finally
			{
				TcpLog.Silent = false;
				m_IsConnecting = false;
			}

		}

		private void Disconnect()
		{
			if (m_Conn == null) { return; }

			m_Manager.StopConnection(m_Conn);
			m_Conn = null;
		}

		/// <summary>
		/// Called when the connection's socket closes. Clearing all three readiness flags makes
		/// IsReady false until a new connect and a new reply have both happened.
		/// </summary>
		private void Conn_SocketClosed()
		{
			m_IsReady = false;
			m_isReadyByUpdate = false;
			m_isReadyByIncoming = false;

			LocalLog.Write("FS-Check. Sock closed event!");

			if (!m_IsStarted) { return; }

			m_IsRestoredConnection = true;
			BeginConnect();
		}

		public bool IsConnected
		{
			get
			{
				if (m_IsStarted && m_Conn != null && m_Conn.UnderlyingSocket != null && m_Conn.UnderlyingSocket.Connected)
				{ return true; }
				return false;
			}
		}

		public bool IsReady
		{ get { return m_IsReady; } }

		public bool IsStarted
		{ get { return m_IsStarted; } }

		public bool IsConfigured
		{ get { return m_IsConfigured; } }

		public bool IsInitialized
		{ get { return m_IsInitialized; } }

		public void Init()
		{ Init(true); }

		/// <summary>
		/// Sends a host, application name and executable path string plus the mainsrv flag. The
		/// initialised flag is set before the query, so a failed or timed-out reply is not retried.
		/// </summary>
		public void Init(bool mainsrv)
		{
			if (!IsConnected) { return; }

			m_IsInitialized = true;
			Hashtable h = new Hashtable();
			byte[] bytes = null;

			h["im"] = string.Format(
				"host='{0}', appname='{1}', execpath='{2}'",
				Dns.GetHostName(),
				LanvariaApp.ApplicationName,
				LanvariaApp.ExecutablePath);

			h["mainsrv"] = mainsrv;

			LocalLog.Write("FS-Conn. -> Initializing");
			QueryData qu = null;
			SendQuery(EOperation.Init, h, bytes, ref qu);
			LocalLog.Write("FS-Conn. <- Initializing, query is " + (qu == null?"null":"not null"));
		}

		/// <summary>
		/// The entry is stored before the connection check. An offline call therefore still takes
		/// effect, through replay in Connect after the next connect.
		/// </summary>
		public void UpdateSpecialDirectories(string path, string sub, int inactivetimeout)
		{
			if (!m_IsConfigured) { return; }

			m_SpecialDirs[path] = new object[] { path, sub, inactivetimeout };

			if (!IsConnected) { return; }

			Hashtable h = new Hashtable();
			h["path"] = path;
			h["subdir"] = sub;
			h["inactivetimeout"] = inactivetimeout;

			byte[] bytes = null;
			QueryData qu = null;
			SendQuery(EOperation.SetDirType, h, bytes, ref qu);
		}


		/// <summary>
		/// Each folder maps to "RecordedFiles\&lt;last segment&gt;". For example, "D:\Rec\Line1\"
		/// gives "RecordedFiles\Line1", with a 10-minute timeout.
		/// </summary>
		public void UpdateSpecialDirectories_RecDirs(string[] recdirs)
		{
			for (int i = 0; i < recdirs.Length; i++)
			{
				string s = recdirs[i];
				string subdir = string.Format("RecordedFiles\\{0}", Path.GetFileName(s.TrimEnd('\\')).Trim(' ', '\\'));
				UpdateSpecialDirectories(s, subdir, 10 * 60 * 1000);
			}
		}
		
		/// <summary>
		/// Returns the server's handle string for the new file, or "" when no reply came within 30
		/// seconds or the server reported an error. The handle is what the _hash variants expect.
		/// </summary>
		public string FileCreate(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileCreateNew, h, null, ref qu);

			if (!qu.isEvented) { return ""; }
			if (qu.isError) { return ""; }

			return (string)qu.paramhash["hash"];
		}

		public string FileOpenAppend(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileOpenAppend, h, null, ref qu);

			if (!qu.isEvented) { return ""; }
			if (qu.isError) { return ""; }

			return (string)qu.paramhash["hash"];
		}

		public string FileOpenR(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileOpenR, h, null, ref qu);

			if (!qu.isEvented) { return ""; }
			if (qu.isError) { return ""; }

			return (string)qu.paramhash["hash"];
		}

		public string FileOpenRW(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileOpenRW, h, null, ref qu);

			if (!qu.isEvented) { return ""; }
			if (qu.isError) { return ""; }

			return (string)qu.paramhash["hash"];
		}

		/// <summary>
		/// Sent without waiting. Any reply is dropped because its query id is never registered.
		/// </summary>
		public void FileClose_hash(string hash)
		{
			Hashtable h = new Hashtable();
			h["hash"] = hash;
			SendCommand(EOperation.FileClose, h, null);
		}

		public void FileClose_path(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			SendCommand(EOperation.FileClose, h, null);
		}

		public void FileWrite_hash(string hash, byte[] bytes)
		{
			Hashtable h = new Hashtable();
			h["hash"] = hash;
			SendCommand(EOperation.FileWrite, h, bytes);
		}
		/// <summary>
		/// Identifies the file by path instead of by handle. Like the hash variant, it does not
		/// wait for a reply.
		/// </summary>
		public void FileWrite_path(string path, byte[] bytes)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			SendCommand(EOperation.FileWrite, h, bytes);
		}

		public bool FileDelete(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileDelete, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return true;
		}

		public bool FileRename(string path1, string path2)
		{
			Hashtable h = new Hashtable();
			h["path1"] = path1;
			h["path2"] = path2;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileRename, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return true;
		}

		public bool FileCopy(string path1, string path2)
		{
			Hashtable h = new Hashtable();
			h["path1"] = path1;
			h["path2"] = path2;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileCopy, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return true;
		}

		public bool FileChangePos(string path, int offset, SeekOrigin seekorigin)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			h["offset"] = offset;
			h["seekorigin"] = (int)seekorigin;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileChangePos, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return true;
		}

		/// <summary>
		/// Returns -1 when there is no reply or the server reports an error. Otherwise it returns
		/// the server's "totalfound".
		/// </summary>
		public int DirectoryGetFileCount(string path, string pattern)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			h["pattern"] = pattern;
			QueryData qu = new QueryData();
			SendQuery(EOperation.DirectoryGetFileCount, h, null, ref qu);

			if (!qu.isEvented) { return -1; }
			if (qu.isError) { return -1; }

			return (int)qu.paramhash["totalfound"];
		}

		public int DirectoryGetDirCount(string path, string pattern)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			h["pattern"] = pattern;
			QueryData qu = new QueryData();
			SendQuery(EOperation.DirectoryGetDirCount, h, null, ref qu);

			if (!qu.isEvented) { return -1; }
			if (qu.isError) { return -1; }

			return (int)qu.paramhash["totalfound"];
		}

		/// <summary>
		/// Pages through the server's listing. Each request starts at the offset after the previous
		/// page: a page reporting 1000 entries from 0 makes the next request start at 1000. The
		/// loop ends when a page has no entries, or when one page holds all entries (partcount
		/// equal to totalfound).
		/// </summary>
		public string[] DirectoryGetFiles(string path, string pattern)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			h["pattern"] = pattern;

			
			Hashtable hh = new Hashtable();
			
			ArrayList listF = new ArrayList();

			int count = 0;
			int partfrom = 0;
			int partcount = 0;
			int partactual = 0;

			// Returned names are joined to the path without its trailing backslash: "C:\data\" and
			// "a.txt" give "C:\data\a.txt".
			string s = path.TrimEnd('\\');

			do
			{
				h["partfrom"] = partfrom;
				h["partcount"] = int.MaxValue;
				QueryData qu = new QueryData();
				SendQuery(EOperation.DirectoryGetFiles, h, null, ref qu);

				// On a missing or failed reply the loop stops and the entries gathered so far are
				// returned.
				if (!qu.isEvented) { break; }
				if (qu.isError) { break; }

				count = (int)qu.paramhash["totalfound"];
				partcount = (int)qu.paramhash["partcount"];
				partactual = (int)qu.paramhash["partfrom"];
				ArrayList listR = qu.paramhash["files"] as ArrayList;

				partfrom = partactual + partcount;
				
				for (int i = 0; i < listR.Count; i++)
				{
					string tt = string.Format("{0}\\{1}", s, (string)listR[i]);
					// The set hh drops names repeated across overlapping pages, while listF keeps
					// the order of first appearance.
					if (!hh.Contains(tt)) { hh[tt] = true; listF.Add(tt); }
				}

			} while (partcount > 0 && partcount < count);

			string[] ss = new string[listF.Count];
			listF.CopyTo(ss, 0);
			return ss;
		}

		/// <summary>
		/// Uses the same paging and de-duplication as DirectoryGetFiles but reads the "directories"
		/// key.
		/// </summary>
		public string[] DirectoryGetDirs(string path, string pattern)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			h["pattern"] = pattern;


			Hashtable hh = new Hashtable();

			ArrayList listF = new ArrayList();

			int count = 0;
			int partfrom = 0;
			int partcount = 0;
			int partactual = 0;

			string s = path.TrimEnd('\\');

			do
			{
				h["partfrom"] = partfrom;
				h["partcount"] = int.MaxValue;
				QueryData qu = new QueryData();
				SendQuery(EOperation.DirectoryGetDirs, h, null, ref qu);

				if (!qu.isEvented) { break; }
				if (qu.isError) { break; }

				count = (int)qu.paramhash["totalfound"];
				partcount = (int)qu.paramhash["partcount"];
				partactual = (int)qu.paramhash["partfrom"];
				ArrayList listR = qu.paramhash["directories"] as ArrayList;

				partfrom = partactual + partcount;

				for (int i = 0; i < listR.Count; i++)
				{
					string tt = string.Format("{0}\\{1}", s, (string)listR[i]);
					if (!hh.Contains(tt)) { hh[tt] = true; listF.Add(tt); }
				}

			} while (partcount > 0 && partcount < count);

			string[] ss = new string[listF.Count];
			listF.CopyTo(ss, 0);
			return ss;
		}

		public bool DirectoryDelete(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.DirectoryDelete, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return true;
		}

		public bool DirectoryCopy(string path1, string path2)
		{
			Hashtable h = new Hashtable();
			h["path1"] = path1;
			h["path2"] = path2;
			QueryData qu = new QueryData();
			SendQuery(EOperation.DirectoryCopy, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return true;
		}

		public bool DirectoryRename(string path1, string path2)
		{
			Hashtable h = new Hashtable();
			h["path1"] = path1;
			h["path2"] = path2;
			QueryData qu = new QueryData();
			SendQuery(EOperation.DirectoryRename, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return true;
		}

		/// <summary>
		/// Success means the reply contains a "hash" key, not just that no error was reported.
		/// </summary>
		public bool DirectoryCreate(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.DirectoryCreate, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return qu.paramhash.Contains("hash");
		}

		public bool DirectoryCheckExists(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.DirectoryCheckExists, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return (bool)qu.paramhash["exists"];
		}

		/// <summary>
		/// The date format is sent to the server and then used to parse its "lwt" value, so the two
		/// sides agree. DateTime.MinValue signals failure.
		/// </summary>
		public DateTime DirectoryGetCreationTime(string path)
		{
			string dtformat = "dd.MM.yyyy HH:mm:ss.fff";
			Hashtable h = new Hashtable();
			h["path"] = path;
			h["dtformat"] = dtformat;
			QueryData qu = new QueryData();
			SendQuery(EOperation.DirectoryGetCreationTime, h, null, ref qu);

			if (!qu.isEvented) { return DateTime.MinValue; }
			if (qu.isError) { return DateTime.MinValue; }

			return DateTime.ParseExact((string)qu.paramhash["lwt"], dtformat, null);
		}

		/// <summary>
		/// Returns -1 on a missing or failed reply.
		/// </summary>
		public long FileGetSize(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileGetSize, h, null, ref qu);

			if (!qu.isEvented) { return -1; }
			if (qu.isError) { return -1; }

			return (int)qu.paramhash["size"];
		}

		public bool FileCheckExists(string path)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileCheckExists, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return (bool)qu.paramhash["exists"];
		}

		public DateTime FileGetLWTime(string path)
		{
			string dtformat = "dd.MM.yyyy HH:mm:ss.fff";
			Hashtable h = new Hashtable();
			h["path"] = path;
			h["dtformat"] = dtformat;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileGetLWTime, h, null, ref qu);

			if (!qu.isEvented) { return DateTime.MinValue; }
			if (qu.isError) { return DateTime.MinValue; }

			return DateTime.ParseExact((string)qu.paramhash["lwt"], dtformat, null);
		}

		public DateTime FileGetCreationTime(string path)
		{
			string dtformat = "dd.MM.yyyy HH:mm:ss.fff";
			Hashtable h = new Hashtable();
			h["path"] = path;
			h["dtformat"] = dtformat;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileGetCreationTime, h, null, ref qu);

			if (!qu.isEvented) { return DateTime.MinValue; }
			if (qu.isError) { return DateTime.MinValue; }

			return DateTime.ParseExact((string)qu.paramhash["lwt"], dtformat, null);
		}

		/// <summary>
		/// The payload starts at datastartidx. The result holds the smallest of the requested
		/// length, the server's reported length and the bytes actually present. For example, a
		/// request of 4096 with a reported 1000 and 980 bytes after the header returns 980 bytes.
		/// </summary>
		public byte[] FileGetData(string path, int from, int length)
		{
			Hashtable h = new Hashtable();
			h["path"] = path;
			h["offset"] = from;
			h["length"] = length;
			h["seekorigin"] = 0;
			QueryData qu = new QueryData();
			SendQuery(EOperation.FileGetData, h, null, ref qu);

			if (!qu.isEvented) { return null; }
			if (qu.isError) { return null; }

			int needed = Math.Min(length, (int)qu.paramhash["length"]);
			int maxposs = Math.Min(needed, qu.content.Length - qu.datastartidx);

			byte[] result = new byte[maxposs];
			Array.Copy(qu.content, qu.datastartidx, result, 0, maxposs);

			return result;
		}

		/// <summary>
		/// Downloads in blocks of Int16.MaxValue (32767) bytes. Each block resumes at the server's
		/// reported start plus the bytes written, and the loop ends when the server reports a
		/// length of 0.
		/// </summary>
		public bool FileDownload(string remotepath, string localpath)
		{
			bool success = false;

			FileStream fs = null;

			int from = 0;
			int block = Int16.MaxValue;

			int howgot = 0;
			int totalneeded = 0;
			int maxposs = 0;

			try
			{
				Hashtable h = new Hashtable();
				h["path"] = remotepath;
				h["seekorigin"] = 0;

				from = 0;
				block = Int16.MaxValue;


				do
				{



					h["offset"] = from;
					h["length"] = block;
					QueryData qu = new QueryData();
					SendQuery(EOperation.FileGetData, h, null, ref qu);

					if (!qu.isEvented) { return false; }
					if (qu.isError) { return false; }

					howgot = (int)qu.paramhash["from"];
					totalneeded = Math.Min(block, (int)qu.paramhash["length"]);
					maxposs = Math.Min(totalneeded, qu.content.Length - qu.datastartidx);

					from = howgot + maxposs;

					// The local file and its folder are created only after the first successful
					// reply, so a server that does not answer leaves nothing on disk.
					if (fs == null)
					{
						string dir = Path.GetDirectoryName(localpath);
						if (!Directory.Exists(dir))
						{ Directory.CreateDirectory(dir); }
						fs = new FileStream(localpath, FileMode.Create, FileAccess.Write);
					}

					fs.Write(qu.content, qu.datastartidx, maxposs);
					fs.Flush();

				} while (totalneeded > 0);

				success = true;
				// The close command reuses the path header, so the file is identified by path.
				SendCommand(EOperation.FileClose, h, null);

				return true;
			}
			catch(Exception ex)
			{ 
				LogServer.Log.Write(ex.ToString());
				
				return false; 
			}
			finally
			{
				if (fs != null) { fs.Close(); }
				// Any early return or exception leaves success false, and the partial local file
				// is then removed.
				if (!success) 
				{ try { File.Delete(localpath); } catch { } }
			}

			
		}

		/// <summary>
		/// Creates the remote file to get a handle, then streams the local file as fire-and-forget
		/// FileWrite commands and closes the handle. A 70000-byte file is sent as 32767, 32767 and
		/// 2466 bytes, and an empty file as one empty write.
		/// </summary>
		public bool FileUpload(string remotepath, string localpath)
		{
			if (!File.Exists(localpath)) { return false; }

			bool success = false;

			FileStream fs = null;

			Hashtable h = null;

			try
			{
				h = new Hashtable();
				h["path"] = remotepath;

				// CreateNew file
				QueryData qu = new QueryData();
				SendQuery(EOperation.FileCreateNew, h, null, ref qu);

				if (!qu.isEvented) { return false; }
				if (qu.isError) { return false; }

				string hash = (string)qu.paramhash["hash"];

				h = new Hashtable();
				h["hash"] = hash;

				fs = new FileStream(localpath, FileMode.Open, FileAccess.Read);
				long size = fs.Length;

				int bytessent = 0;

				do
				{
					byte[] chunk = new byte[Math.Min(Int16.MaxValue, size - bytessent)];
					int bytesread = fs.Read(chunk, 0, chunk.Length);
					bytessent += bytesread;
					SendCommand(EOperation.FileWrite, h, chunk);
				}
				while (bytessent < size);

				success = true;
				SendCommand(EOperation.FileClose, h, null);
					
				return true;
			}
			catch (Exception ex)
			{
				LogServer.Log.Write(ex.ToString());

				return false;
			}
			finally
			{
				if (fs != null) { fs.Close(); }
				// On failure after the create reply, h holds the handle hash, so only the file
				// created here is deleted.
				if (!success && h != null && h.Contains("hash")) 
				{ try { SendCommand(EOperation.FileDelete, h, null); } catch { } }
			}


		}

		/// <summary>
		/// Both times are formatted with the same format string that is sent to the server. The
		/// result is the server's "result" flag.
		/// </summary>
		public bool LogObtain(string filesrc, string filedest, DateTime tstart, DateTime tstop)
		{
			string dtformat = "dd.MM.yyyy HH:mm:ss.fff";
			Hashtable h = new Hashtable();
			h["path1"] = filesrc;
			h["path2"] = filedest;
			h["dtformat"] = dtformat;
			h["tstart"] = tstart.ToString(dtformat);
			h["tstop"] = tstop.ToString(dtformat);
			QueryData qu = new QueryData();
			SendQuery(EOperation.LogObtain, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return (bool)qu.paramhash["result"];
		}

		/// <summary>
		/// The sources are wrapped in an ArrayList so the JSON serializer writes them as an array.
		/// mixmode and mixcodec are passed through unchanged.
		/// </summary>
		public bool RecordMix(string target, string[] sources, int mixmode, int mixcodec)
		{
			Hashtable h = new Hashtable();
			h["targetpath"] = target;
			ArrayList al = new ArrayList();
			al.AddRange(sources);
			h["sourcepaths"] = al;
			h["mixmode"] = mixmode;
			h["mixcodec"] = mixcodec;

			QueryData qu = new QueryData();
			SendQuery(EOperation.RecordMix, h, null, ref qu);

			if (!qu.isEvented) { return false; }
			if (qu.isError) { return false; }

			return true;
		}
	
		//==========end commands==========


		private void TcpManager_OnIncomingMessage(object[] param)
		{
			// The counter limits the debug output to the first nine replies after each Connect.
			m_IncomingCounter++;
			if (m_IncomingCounter < 10)
			{
				LocalLog.Write("FS-Incoming.");
			}

			IPEndPoint P_From = param[0] as IPEndPoint;
			byte[] bytes = param[1] as byte[];

			// Any reply counts as proof that the link works. It marks the incoming side as ready
			// and combines that with the update side.
			m_isReadyByIncoming = true;
			m_IsReady = m_isReadyByUpdate;

			int qid = BitConverter.ToInt32(bytes, 0);
			// The first four bytes carry the query id. Replies to commands, or to queries whose
			// sender has stopped waiting, are not registered and are ignored.
			QueryData qu = m_RegisteredQueries[qid] as QueryData;
			if (qu == null) { return; }

			if (m_IncomingCounter < 10)
			{
				LocalLog.Write("FS-Incoming found query. " + qid.ToString() + " " + qu.operation.ToString());
			}

			qu.isEvented = true;
			// A ushort at offset 6 gives the payload start, limited to the reply length. The byte
			// at offset 8 is the error flag, and the JSON header occupies bytes 20 up to the
			// payload start.
			qu.datastartidx = BitConverter.ToUInt16(bytes, 6);
			if (qu.datastartidx > bytes.Length) { qu.datastartidx = bytes.Length; }
			qu.isError = (bytes[8] > 0);
			qu.header = Encoding.UTF8.GetString(bytes, 20, qu.datastartidx - 20);
			qu.content = bytes;

			object o = ParserJSON.Parse(qu.header);
			qu.paramhash = o as Hashtable;
			// A header that does not parse as an object is treated as an error even when the error
			// flag is clear.
			if (qu.paramhash == null)
			{
				qu.isError = true;
				qu.errorText = "JSON header format error";
			}
			else
			{
				if (qu.isError) { qu.errorText = qu.paramhash["errormsg"] as string; }
			}

			// If the sender has already given up, the event is not signalled because it is being
			// disposed.
			if (!qu.isDisposed)
			{ qu.mre.Set(); }
		}

		/// <summary>
		/// Registers the query before sending so that even an immediate reply finds it, then waits
		/// up to 30 seconds. Callers decide success from isEvented and isError, not from the wait
		/// result.
		/// </summary>
		private void SendQuery(EOperation operation, Hashtable header, byte[] data, ref QueryData query)
		{
			string headerstring = ParserJSON.GetString(header);
			byte[] headerbytes = Encoding.UTF8.GetBytes(headerstring);

			ManualResetEvent mre = ResourceCounter.CreateEvent(false);
			// Interlocked.Increment gives concurrent callers distinct ids.
			int qid = Interlocked.Increment(ref m_QueryId);

			try
			{
				if (query == null) { query = new QueryData(); }
				query.qid = qid;
				query.operation = operation;
				query.mre = mre;
				m_RegisteredQueries[qid] = query;

				Send(qid, (int)operation, headerbytes, data);

				bool isok = query.mre.WaitOne(30000, false);

				if (query.operation == EOperation.Init)
				{ 
					query.operation = EOperation.Init;
				}

				query.isDisposed = true;
				// A reply that arrived just as the wait timed out gets 10 ms for the handler to
				// finish filling the fields before the caller reads them.
				if (query.isEvented && !isok)
				{
					Thread.Sleep(10);
				}

			}
			finally
			{
				// Runs on every path, so an abandoned query never stays in m_RegisteredQueries and
				// its event is always disposed.
				query.mre = null;
				ResourceCounter.DisposeEvent(ref mre);
				m_RegisteredQueries.Remove(qid);
			}
		}

		/// <summary>
		/// Uses a fresh id but does not register it and does not wait, so any reply is discarded by
		/// the incoming handler.
		/// </summary>
		private void SendCommand(EOperation operation, Hashtable header, byte[] data)
		{
			string headerstring = ParserJSON.GetString(header);
			byte[] headerbytes = Encoding.UTF8.GetBytes(headerstring);

			int qid = Interlocked.Increment(ref m_QueryId);

			Send(qid, (int)operation, headerbytes, data);
		}

		/// <summary>
		/// Builds a frame of 40 bytes plus header plus data. The field at offset 26 holds 20 plus
		/// the header length. For example, a 60-byte header and 100 bytes of data give a 200-byte
		/// frame whose offset-26 value is 80.
		/// </summary>
		private void Send(int queryid, int operation, byte[] headerbytes, byte[] data)
		{
			int size = 40 + headerbytes.Length;
			if (data != null) { size += data.Length; }
			byte[] bytes = new byte[size];

			// Frames over 65535 bytes use the marker FF FE with a 4-byte length at offset 2.
			// Smaller frames use FF FF with a 2-byte length. All integers use BitConverter's
			// machine byte order.
			if (bytes.Length > ushort.MaxValue)
			{
				bytes[0] = 0xFF;
				bytes[1] = 0xFE;
				byte[] blen = BitConverter.GetBytes(bytes.Length);
				Array.Copy(blen, 0, bytes, 2, blen.Length);
			}
			else
			{
				bytes[0] = 0xFF;
				bytes[1] = 0xFF;
				byte[] blen = BitConverter.GetBytes((ushort)bytes.Length);
				Array.Copy(blen, 0, bytes, 2, blen.Length);
			}
			
			//21 queryid
			byte[] bytes24 = BitConverter.GetBytes((uint)queryid);
			Array.Copy(bytes24, 0, bytes, 20, bytes24.Length);
			//25 command
			byte[] bytes30 = BitConverter.GetBytes((ushort)operation);
			Array.Copy(bytes30, 0, bytes, 24, bytes30.Length);
			//27 from
			byte[] bytes32 = BitConverter.GetBytes((ushort)(20 + headerbytes.Length));
			Array.Copy(bytes32, 0, bytes, 26, bytes32.Length);
			//29 error
			bytes[28] = 0x00;
			//30 0x00
			bytes[29] = 0x00;

			// The header starts at the fixed offset 40, and the raw data follows it directly.
			// Unwritten bytes stay zero.
			Array.Copy(headerbytes, 0, bytes, 40, headerbytes.Length);
			if (data != null) { Array.Copy(data, 0, bytes, 40 + headerbytes.Length, data.Length); }
			
			m_Manager.SendRaw(m_Conn, bytes);
		}

		/// <summary>
		/// Each Check_ method runs the operation on the server when this instance is configured and
		/// on the local file system otherwise. Callers can use one call for both setups.
		/// </summary>
		public bool Check_FileExists(string path)
		{
			if (IsConfigured) { return FileCheckExists(path); }
			return File.Exists(path);
		}

		public long Check_FileGetSize(string path)
		{
			if (IsConfigured) { return FileGetSize(path); }
			return FileOperator.GetFileSize(path);
		}

		public DateTime Check_FileGetLastWriteTime(string path)
		{
			if (IsConfigured) { return FileGetLWTime(path); }
			return File.GetLastWriteTime(path);	
		}

		public DateTime Check_FileGetCreationTime(string path)
		{
			if (IsConfigured) { return FileGetCreationTime(path); }
			return File.GetCreationTime(path);
		}

		public bool Check_FileDelete(string path)
		{
			if (IsConfigured) { return FileDelete(path); }
			File.Delete(path);
			return true;
		}

		public bool Check_FileMove(string source, string destination)
		{
			if (IsConfigured) { return FileRename(source, destination); }
			File.Move(source, destination);
			return true;
		}

		public DateTime Check_DirectoryGetCreationTime(string path)
		{
			if (IsConfigured) { return DirectoryGetCreationTime(path); }
			return Directory.GetCreationTime(path);
		}

		public bool Check_DirectoryExists(string path)
		{
			if (IsConfigured) { return DirectoryCheckExists(path); }
			return Directory.Exists(path);
		}

		public bool Check_DirectoryCreate(string path)
		{
			if (IsConfigured) { return DirectoryCreate(path); }
			DirectoryInfo dinf = Directory.CreateDirectory(path);
			return (dinf != null);
		}

		public bool Check_DirectoryDelete(string path)
		{
			if (IsConfigured) { return DirectoryDelete(path); }
			Directory.Delete(path);
			return true;
		}

		public bool Check_DirectoryDelete(string path, bool recursive)
		{
			if (IsConfigured) { return DirectoryDelete(path); }
			Directory.Delete(path, recursive);
			return true;
		}

		public string[] Check_DirectoryGetFiles(string path, string pattern)
		{
			if (IsConfigured) { return DirectoryGetFiles(path, pattern); }
			return Directory.GetFiles(path, pattern);
		}

		public string[] Check_DirectoryGetFiles(string path)
		{
			// An empty pattern is sent when no pattern is given.
			if (IsConfigured) { return DirectoryGetFiles(path, ""); }
			return Directory.GetFiles(path);
		}

		public string[] Check_DirectoryGetDirectories(string path, string pattern)
		{
			if (IsConfigured) { return DirectoryGetDirs(path, pattern); }
			return Directory.GetDirectories(path, pattern);
		}

		public string[] Check_DirectoryGetDirectories(string path)
		{
			if (IsConfigured) { return DirectoryGetDirs(path, ""); }
			return Directory.GetDirectories(path);
		}

		/// <summary>
		/// Downloads the remote file into a unique TempDirectory\RecFiles\&lt;guid&gt; folder,
		/// reads it with FileOperator and deletes the copy. Any exception is logged and null is
		/// returned.
		/// </summary>
		public CFileData Check_GetFileFromPath(string path)
		{
			if (IsConfigured)
			{
				CFileData data = null;
				try
				{

					string tempdir = LanvariaApp.TempDirectory;
					string tf = string.Format("RecFiles\\{0}", Guid.NewGuid().ToString());
					string dirpath = Path.Combine(tempdir, tf);

					string filepath = Path.Combine(dirpath, Path.GetFileName(path));

					Directory.CreateDirectory(dirpath);
					FileDownload(path, filepath);
					data = FileOperator.GetFileFromPath(filepath);
					File.Delete(filepath);
					FileOperator.DirectoryDelete(dirpath);

				}
				catch (Exception ex)
				{
					LogServer.Log.Write(ex.ToString());
				}
				return data;
			}

			return FileOperator.GetFileFromPath(path);
		}

		public CFileDataStore Check_GetFileFromPath_PartialTemp(string path)
		{
			if (IsConfigured)
			{
				CFileDataStore data = null;
				try
				{
					string tempdir = LanvariaApp.TempDirectory;
					string tf = string.Format("RecFiles\\{0}", Guid.NewGuid().ToString());
					string dirpath = Path.Combine(tempdir, tf);

					string filepath = Path.Combine(dirpath, Path.GetFileName(path));

					Directory.CreateDirectory(dirpath);
					FileDownload(path, filepath);
					// Unlike Check_GetFileFromPath, the downloaded copy is kept, and its folder is
					// recorded in DirectoryForDelete for removal later.
					data = FileOperator.GetFileFromPath_PartialTemp_Server(filepath, true, 10 * 60 * 1000);
					data.DirectoryForDelete = dirpath;
				}
				catch (Exception ex)
				{
					LogServer.Log.Write(ex.ToString());
				}
				return data;
			}

			return FileOperator.GetFileFromPath_PartialTemp_Server(path, false, 0);

		}

		/// <summary>
		/// The server writes the extracted log to filedest on its side, and that file is then
		/// downloaded to the same path locally. The remote copy is deleted in finally whether or
		/// not either step succeeded.
		/// </summary>
		public bool Check_LogObtain(string filesrc, string filedest, DateTime tstart, DateTime tstop)
		{
			if (IsConfigured)
			{
				bool success = false;
				try
				{
					success = LogObtain(filesrc, filedest, tstart, tstop);
					if (!success) { return false; }
					success = FileDownload(filedest, filedest);
					return success;
				}
				finally
				{
					FileDelete(filedest);
				}
			}

			return LogObtainer.Obtain(filesrc, filedest, tstart, tstop);
		}
		
	}
}
