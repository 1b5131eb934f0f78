/*
 * Opens outgoing TCP connections, registers every new connection with the protocol's tables and
 * listener threads, closes or shuts them down, and routes incoming queries to worker queues.
 * ConnectToServer parses or resolves the address and connects within one shared 10-second budget
 * that m_TCP.StopEvent can cut short. It then starts the ping and answer queue threads and hands
 * the socket to StartHandleConnection. That method configures the socket, stores the
 * COkTcpConnection in m_Connections and m_ConnectionsH, and gives connections opened here their
 * own listener thread; other connections are packed onto shared listener threads per local
 * endpoint. QueryPusherFunc sends pings and answers to two single-thread queues and all other
 * messages to typed queues, and the Query*Func methods send the matching sync replies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Objects.Static;
using lanvaria.Service;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp
{
	public partial class TcpSocketProtocol
	{
		/// <summary>
		/// Throws on resolve failure, abort or timeout. DNS and connect share one 10000 ms budget:
		/// if resolving takes 4000 ms, the connect wait gets 6000 ms, and once the budget is spent
		/// the wait gets 0.
		/// </summary>
		public COkTcpConnection ConnectToServer(string address, ushort port, object queryhandler)
		{
			var saddress = address;
			var sport = port;
			int timeout = 10000;

			uint dt = 0;
			int newtimeout = 0;
			// Ticks are kept as uint and subtracted unchecked, so the elapsed time stays correct
			// when Environment.TickCount wraps past int.MaxValue.
			uint tickbegin = unchecked((uint)Environment.TickCount);

			IPAddress ip = null;
			IPEndPoint ipep = null;

			IAsyncResult resiar = null;
			IAsyncResult connectiar = null;

			WaitHandle[] handles = null;
			int waitres = 0;

			Socket sock = null;

			try
			{
				// A string that is not an IP literal makes Parse throw, and the catch block
				// resolves it through DNS instead.
				ip = IPAddress.Parse(address);
			}
			catch
			{
				resiar = Dns.BeginGetHostEntry(saddress, null, null);

				dt = unchecked((uint)Environment.TickCount - tickbegin);
				newtimeout = Math.Max(0, timeout - (int)dt);

				handles = new WaitHandle[2] { resiar.AsyncWaitHandle, m_TCP.StopEvent };
				// Index 0 means the first handle (the DNS result) was signalled, 1 means the stop
				// event, and 258 is handled as the timeout result.
				waitres = ApiEvent.WaitForEventsCtrlAny(handles, newtimeout);

				switch (waitres)
				{
					case 0:
						IPHostEntry hentry = null;
						try
						{
							hentry = Dns.EndGetHostEntry(resiar);
							// Utils.GetHostAddress picks the address from the host entry; any
							// failure here leaves ip null, which is reported as a resolve error
							// just below.
							ip = Utils.GetHostAddress(hentry);
						}
						catch
						{
						}

						if (ip == null)
							throw new Exception("Resolve Domain Error");
						break;

					case 1:
						throw new Exception("Aborted");

					case 258:
						throw new Exception("Resolve Domain Timeout");
				}
			}

			ipep = new IPEndPoint(ip, sport);
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			connectiar = sock.BeginConnect(ipep, null, null);

			dt = unchecked((uint)Environment.TickCount - tickbegin);
			// The remaining budget is recomputed from the same start tick, so the time spent on
			// DNS is subtracted from the connect wait.
			newtimeout = Math.Max(0, timeout - (int)dt);

			handles = new WaitHandle[2] { connectiar.AsyncWaitHandle, m_TCP.StopEvent };
			waitres = ApiEvent.WaitForEventsCtrlAny(handles, newtimeout);

			switch (waitres)
			{
				case 0:
					// EndConnect reports the connect outcome; on failure the socket is closed
					// before the exception is rethrown, so no half-open socket is left behind.
					try
					{
						sock.EndConnect(connectiar);
					}
					catch (Exception ex)
					{
						sock.Close();
						throw ex;
					}
					break;

				case 1:
					sock.Close();
					throw new Exception("Aborted");

				case 258:
					sock.Close();
					throw new Exception("Sock Connect Timeout");
			}

			// Queue threads are started before the connection is handled, so the ping and answer
			// queues have consumers once traffic arrives.
			StartQueueThreads();

			var wrapper = new SocketWrapper(sock);
			return StartHandleConnection(wrapper, true, queryhandler);
		}

		/// <summary>
		/// Lets m_TCP prepare the connection described by hconn. Only EHttpConnectionResult.Success
		/// produces a connection on hconn.iSockActive; any other result returns null and is passed
		/// back through connectres.
		/// </summary>
		public COkTcpConnection ConnectToServer(CHttpConnectionInfo hconn, object queryhandler, ref EHttpConnectionResult connectres)
		{
			connectres = m_TCP.PrepareConnection(hconn);
			switch (connectres)
			{
				case EHttpConnectionResult.Success:
					StartQueueThreads();
					return StartHandleConnection(hconn.iSockActive, true, queryhandler);
			}
			return null;
		}

		protected void StartQueueThreads()
		{
			if (m_AnswerQueueEvent == null)
			{
				ResourceCounter.StartThread(
						new ResourceCounter.CThreadStartInfo()
						{
							ModuleLogPoint = "TcpConnection",
							Name = "TcpConnection",
							Log = m_DoLogThreads,
							InvokerAlternative = new CommonHandler(QueryAnswerThreadFunc),
							InvokerParam = null,
							Priority = ThreadPriority.Highest,
						});
			}

			if (m_PingQueueEvent == null)
			{
				ResourceCounter.StartThread(
						new ResourceCounter.CThreadStartInfo()
						{
							ModuleLogPoint = "TcpConnection",
							Name = "TcpConnection",
							Log = m_DoLogThreads,
							InvokerAlternative = new CommonHandler(QueryPingThreadFunc),
							InvokerParam = null,
							Priority = ThreadPriority.Highest,
						});
			}
		}

		/// <summary>
		/// Sets buffer sizes, builds the connection record and registers it, raises
		/// ConnectionEstablished, then starts reading. myconnection selects a dedicated listener
		/// thread (true) or a shared multi-socket thread (false).
		/// </summary>
		private COkTcpConnection StartHandleConnection(ISocketLike isock, bool myconnection, object queryhandler)
		{
			isock.SetSocketOption(
					SocketOptionLevel.Socket,
					SocketOptionName.ReceiveBuffer,
					m_SocketRecvBuffer);
			isock.SetSocketOption(
					SocketOptionLevel.Socket,
					SocketOptionName.SendBuffer,
					m_SocketSendBuffer);
			var conn = new COkTcpConnection()
			{
				UnderlyingSocket = isock,
				endpointr = isock.RemoteEndPoint as IPEndPoint,
				endpointl = isock.LocalEndPoint as IPEndPoint,
				handle = isock.Handle.ToInt32(),
			};

			conn.TimeoutWaitResponse = m_DefaultTimeout;
			conn.QueryObject = queryhandler;
			conn.IsMyConnection = myconnection;
			// Each logging flag is read from the app settings when the connection is created and
			// is on only for the value "1"; m_Silent turns all of them off.
			conn.LogPerformExceptions = !m_Silent && AppConfiguration.AppSettings["OKTCP_LogPerformExceptions"] == "1";
			conn.LogTransport = !m_Silent && AppConfiguration.AppSettings["OKTCP_LogTransform"] == "1";
			conn.LogTransportErrors = !m_Silent && AppConfiguration.AppSettings["OKTCP_LogTransportErrors"] == "1";
			conn.LogDebug = !m_Silent && AppConfiguration.AppSettings["OKTCP_LogDebug"] == "1";
			// In async-send mode the connection gets its send queue and the real socket is
			// switched to non-blocking.
			if (m_UseAsyncSendPackets)
			{
				conn.InitAsyncSendPacketQueue();
				isock.GetRealSocket().Blocking = false;
			}

			lock (m_Connections.SyncRoot)
			{
				m_Connections.Add(conn);
			}

			// m_ConnectionsH is keyed by socket handle; a new connection with a handle already in
			// the table replaces the old entry.
			lock (m_ConnectionsH.SyncRoot)
			{
				m_ConnectionsH[conn.handle] = conn;
			}

			// A query handler that implements ITcpConnectionHandler is told about the connection
			// before any event is raised or any reading starts.
			var binaryporthandler = queryhandler as ITcpConnectionHandler;
			if (binaryporthandler != null)
				binaryporthandler.RegisterConnection(conn);

			// The close handler is attached before the connect callback runs, so a close raised
			// from inside that callback still reaches ConnectionClosed.
			conn.SocketClosed += conn_SocketClosed;

			// ConnectionEstablished runs on the caller's thread, before any listener thread for
			// this connection exists.
			if (ConnectionEstablished != null)
				ConnectionEstablished(this, conn);

			if (myconnection)
			{
				ResourceCounter.StartThread(
						new ResourceCounter.CThreadStartInfo()
						{
							ModuleLogPoint = "TcpConnection",
							Name = "TcpConnection",
							Log = m_DoLogThreads,
							InvokerAlternative = new CommonHandler(SockListenerFunc1),
							InvokerParam = new object[] { conn },
							Priority = ThreadPriority.Highest,
						});
			}
			else
			{
				if (conn.LogTransport)
					LogServer.TcpLog.Write(String.Format("Connection! Started in multithread. At start qn:{0}", conn.QueryNum));

				// Shared listener threads are grouped by local endpoint: m_MultiThreads maps each
				// endpoint to an ArrayList of MultiSockThreadInfo.
				int port = conn.endpointl.Port;
				IPEndPoint ep = conn.endpointl;

				ArrayList threadlist = null;
				lock (m_MultiThreads.SyncRoot)
				{
					threadlist = m_MultiThreads[ep] as ArrayList;
					if (threadlist == null)
					{
						threadlist = new ArrayList();
						m_MultiThreads[ep] = threadlist;
					}
				}

				lock (threadlist.SyncRoot)
				{
					bool done = false;
					// Looks for a thread that already holds between 1 and m_MaxConnectionsOnThread
					// - 1 sockets. Entries with 0 sockets are skipped, so an emptied thread never
					// receives new sockets.
					for (int i = 0; i < threadlist.Count; i++)
					{
						var mstinfo = threadlist[i] as MultiSockThreadInfo;
						lock (mstinfo.socksXX.SyncRoot)
						{
							if (mstinfo.socksXX.Count == 0)
								continue;

							if (mstinfo.socksXX.Count >= m_MaxConnectionsOnThread)
								continue;

							mstinfo.socksXX.Add(isock);
							mstinfo.connsXX[conn.handle] = conn;
							mstinfo.datasXX[conn.handle] = new Queue();
							mstinfo.port = port;
							mstinfo.endpoint = ep;
							done = true;

							// After the add, the handles still in socksXX are collected, and
							// connsXX and datasXX entries whose handle is no longer among them are
							// removed. Each table is copied to an array first because a Hashtable
							// cannot be changed while it is being enumerated.
							var hash = new Hashtable();
							for (int x = 0; x < mstinfo.socksXX.Count; x++)
							{
								var s = mstinfo.socksXX[x] as ISocketLike;
								hash[s.Handle.ToInt32()] = s;
							}

							DictionaryEntry[] array = null;

							array = new DictionaryEntry[mstinfo.connsXX.Count];
							mstinfo.connsXX.CopyTo(array, 0);
							for (int x = 0; x < array.Length; x++)
							{
								if (!hash.Contains(array[x].Key))
									mstinfo.connsXX.Remove(array[x].Key);
							}

							array = new DictionaryEntry[mstinfo.datasXX.Count];
							mstinfo.datasXX.CopyTo(array, 0);
							for (int x = 0; x < array.Length; x++)
							{
								if (!hash.Contains(array[x].Key))
									mstinfo.datasXX.Remove(array[x].Key);
							}

							break;
						}
					}

					// If every thread is empty or full (for example, with a maximum of 64, threads
					// holding 64 and 0 sockets), a new MultiSockThreadInfo is created and served
					// by a new SockListenerFunc2 thread.
					if (!done)
					{
						MultiSockThreadInfo mstinfo = new MultiSockThreadInfo();
						mstinfo.socksXX.Add(isock);
						mstinfo.connsXX[conn.handle] = conn;
						mstinfo.datasXX[conn.handle] = new Queue();
						mstinfo.port = port;
						mstinfo.endpoint = ep;
						threadlist.Add(mstinfo);

						ResourceCounter.StartThread(
								new ResourceCounter.CThreadStartInfo()
								{
									ModuleLogPoint = "TcpConnection",
									Name = "TcpConnection",
									Log = m_DoLogThreads,
									InvokerAlternative = new CommonHandler(SockListenerFunc2),
									InvokerParam = new object[] { mstinfo },
									Priority = ThreadPriority.Highest,
								});
					}
				}
			}

			return conn;
		}

		/// <summary>
		/// Passes a socket close on to ConnectionClosed, with this protocol as the sender.
		/// </summary>
		private void conn_SocketClosed(CBinaryTcpConnection obj)
		{
			var conn = obj as COkTcpConnection;
			if (ConnectionClosed != null)
				ConnectionClosed(this, conn);
		}

		/// <summary>
		/// Null connections or sockets are ignored. Connections opened here are closed with
		/// SocketGracefulClosing1 and all others with SocketClosing.
		/// </summary>
		public void StopConnection(COkTcpConnection conn)
		{
			if (conn != null)
			{
				if (conn.UnderlyingSocket != null)
				{
					if (conn.IsMyConnection)
						m_TCP.SocketGracefulClosing1(conn.UnderlyingSocket);
					else
						m_TCP.SocketClosing(conn.UnderlyingSocket);
				}
			}
		}

		public void StopConnection(ISocketLike isock)
		{
			if (isock != null)
				m_TCP.SocketClosing(isock);
		}

		/// <summary>
		/// A shutdown is sent only while the socket reports Connected.
		/// </summary>
		public virtual void ShutdownConnection(COkTcpConnection conn)
		{
			if (conn != null)
			{
				if (conn.UnderlyingSocket != null)
				{
					if (conn.UnderlyingSocket.Connected)
						m_TCP.SendShutdown(conn.UnderlyingSocket);
				}
			}
		}

		public virtual void ShutdownConnection(ISocketLike isock)
		{
			if (isock != null)
			{
				if (isock.Connected)
					m_TCP.SendShutdown(isock);
			}
		}

		#region (methodstarter)
		/// <summary>
		/// Acknowledges a normally received query or answer by sending an empty payload. Sync
		/// message types get no reply, and errors are logged only when LogTransportErrors is set.
		/// </summary>
		private void QueryNormalFunc(object[] param)
		{
			var p = param[0] as CAsyncThreadParam;

			try
			{
				var data = new byte[0];

				switch (p.querytype)
				{
					case EQueryType.SyncQueryNormal:
					case EQueryType.SyncQueryMissed:
					case EQueryType.SyncAnswerNormal:
					case EQueryType.SyncAnswerMissed:
						break;

					case EQueryType.Method:
					case EQueryType.Get:
					case EQueryType.Set:
					case EQueryType.QueryFinal:
					case EQueryType.MethodOneWay:
						internal_SendSync_GotNormalQuery(p.conn, p.querynum, p.iteration, data);
						break;

					case EQueryType.Answer:
					case EQueryType.AnswerFinal:
						internal_SendSync_GotNormalAnswer(p.conn, p.querynum, p.iteration, data);
						break;
				}
			}
			catch (Exception ex)
			{
				if (p.conn.LogTransportErrors)
					LogServer.TcpLog.Write(ex.ToString());
			}
		}

		/// <summary>
		/// Reports which packets of a query or answer were not received. With no packet collection,
		/// an empty list is sent.
		/// </summary>
		private void QueryMissFunc(object[] param)
		{
			var p = param[0] as CAsyncThreadParam;

			try
			{
				if (p.coll == null)
				{
					var nodata = new byte[0];

					switch (p.querytype)
					{
						case EQueryType.SyncQueryNormal:
						case EQueryType.SyncQueryMissed:
						case EQueryType.SyncAnswerNormal:
						case EQueryType.SyncAnswerMissed:
							break;

						case EQueryType.Method:
						case EQueryType.Get:
						case EQueryType.Set:
						case EQueryType.QueryFinal:
						case EQueryType.MethodOneWay:
							internal_SendSync_GotMissedQuery(p.conn, p.querynum, p.iteration, nodata);
							break;

						case EQueryType.Answer:
						case EQueryType.AnswerFinal:
							internal_SendSync_GotMissedAnswer(p.conn, p.querynum, p.iteration, nodata);
							break;
					}

					return;
				}

				// The payload is the index of each missing packet as 4 bytes from BitConverter.
				// For example, PacketCount 5 with packets 0, 1 and 3 present gives missed_count 2
				// and 8 bytes holding 2 and then 4.
				var missed_count = Math.Max(0, p.coll.PacketCount - p.coll.PacketsHash.Count);
				var mi = 0;
				var data = new byte[missed_count * 4];
				for (var i = 0; i < p.coll.PacketCount; i++)
				{
					var point = p.coll.PacketsHash[i] as CDataPacket;
					if (point == null)
					{
						Array.Copy(BitConverter.GetBytes(i), 0, data, mi * 4, 4);
						mi++;
					}
				}

				if (p.conn.LogDebug)
					LogServer.TcpLog.Write(String.Format("    Send missed sync. qn:{0}. skipcount:{1}/{2}", p.querynum, missed_count, p.coll.PacketCount));

				switch (p.querytype)
				{
					case EQueryType.SyncQueryNormal:
					case EQueryType.SyncQueryMissed:
					case EQueryType.SyncAnswerNormal:
					case EQueryType.SyncAnswerMissed:
						break;

					case EQueryType.Method:
					case EQueryType.Get:
					case EQueryType.Set:
					case EQueryType.QueryFinal:
					case EQueryType.MethodOneWay:
						internal_SendSync_GotMissedQuery(p.conn, p.querynum, p.iteration, data);
						break;

					case EQueryType.Answer:
					case EQueryType.AnswerFinal:
						internal_SendSync_GotMissedAnswer(p.conn, p.querynum, p.iteration, data);
						break;
				}
			}
			catch (Exception ex)
			{
				if (p.conn.LogTransportErrors)
					LogServer.TcpLog.Write(ex.ToString());
			}
		}

		/// <summary>
		/// For SyncCheckQuery it replies OK and refreshes the series' ping tick when the series is
		/// known, and ERR otherwise. For QueryAbort it may abort the thread running the series.
		/// </summary>
		private void QueryCheckFunc(object[] param)
		{
			var p = param[0] as CAsyncThreadParam;

			byte[] data;

			try
			{
				data = new byte[0];

				switch (p.querytype)
				{
					case EQueryType.SyncCheckQuery:
						if (p.serinfo != null)
						{
							p.serinfo.ticklastping = unchecked((uint)Environment.TickCount);
							internal_SendSync_QueryAnswerOK(p.conn, p.querynum, p.iteration, data);
						}
						else
						{
							internal_SendSync_QueryAnswerERR(p.conn, p.querynum, p.iteration, data);
						}
						break;

					case EQueryType.QueryAbort:
						if (p.serinfo != null)
						{
							var lockhit = false;
							CSeriesInfo csi = null;
							try
							{
								// Monitor.Enter with the ref flag means Exit in the finally block
								// runs only if the lock was really taken.
								Monitor.Enter(csi = p.serinfo, ref lockhit);

								if (p.serinfo.queryinprocess && p.serinfo.thread != null)
								{
									if (m_AllowAbortQueries)
									{
										if (p.conn.LogDebug)
											LogServer.TcpLog.Write(String.Format("     $$$ Aborting method on thread {0}. qn:{1}", p.serinfo.threadid, p.querynum));
										// isaborted is set while the series lock is held, before
										// Thread.Abort is called; nothing is aborted unless
										// m_AllowAbortQueries is set and the series has a query in
										// process with a thread.
										p.serinfo.isaborted = true;
										p.serinfo.thread.Abort();
									}
									else
									{
										if (p.conn.LogDebug)
											LogServer.TcpLog.Write(String.Format("     $$$ Skip aborting method on thread {0}. qn:{1}", p.serinfo.threadid, p.querynum));
									}
								}
							}
							finally
							{
								if (lockhit)
									Monitor.Exit(csi);
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				if (p.conn.LogTransportErrors)
					LogServer.TcpLog.Write(ex.ToString());
			}
		}
		#endregion

		#region (ping/answer queues)
		/// <summary>
		/// Enqueues under the queue lock and signals the ping thread. If that thread has not
		/// created its event yet, the item simply waits in the queue until it does.
		/// </summary>
		private void QueryPingFunc(CAsyncThreadParam asyncparam)
		{
			var gotlock = false;
			try
			{
				Monitor.Enter(m_PingQueue.SyncRoot, ref gotlock);

				m_PingQueue.Enqueue(asyncparam);
				var ev = m_PingQueueEvent;
				if (ev != null)
					ev.Set();
			}
			finally
			{
				if (gotlock)
					Monitor.Exit(m_PingQueue.SyncRoot);
			}
		}

		/// <summary>
		/// Single consumer of m_PingQueue. It runs while the listener is started or connections
		/// exist, and always for at least 3000 ms after it starts.
		/// </summary>
		private void QueryPingThreadFunc(object[] param)
		{
			m_PingQueueEvent = ResourceCounter.CreateEvent(false);

			var tickend = unchecked((uint)Environment.TickCount);

			try
			{
				while (
						m_ListenerStarted ||
						m_Connections.Count > 0 ||
						unchecked((uint)(Environment.TickCount - (int)tickend)) < 3000)
				{
					try
					{
						object pool = null;

						var gotlock = false;
						try
						{
							Monitor.Enter(m_PingQueue.SyncRoot, ref gotlock);

							// The event is reset under the same lock that producers take to
							// enqueue and Set. A Set that comes after this Reset is therefore
							// never lost, and the wait returns at once.
							if (m_PingQueue.Count > 0)
								pool = m_PingQueue.Dequeue();
							else
								m_PingQueueEvent.Reset();
						}
						finally
						{
							if (gotlock)
								Monitor.Exit(m_PingQueue.SyncRoot);
						}

						// The 5000 ms wait limit makes the loop condition get checked again even
						// when nothing arrives.
						if (pool == null)
							m_PingQueueEvent.WaitOne(5000, false);
						else
							QueryPusherThreadFunc(pool);
					}
					catch
					{
					}
				}
			}
			finally
			{
				// On exit the event is disposed and any queued items are dropped, under the queue
				// lock.
				lock (m_PingQueue.SyncRoot)
				{
					ResourceCounter.DisposeEvent(ref m_PingQueueEvent);
					m_PingQueue.Clear();
				}
			}
		}


		/// <summary>
		/// Same pattern as QueryPingFunc, for answers.
		/// </summary>
		private void QueryAnswerFunc(CAsyncThreadParam asyncparam)
		{
			var gotlock = false;
			try
			{
				Monitor.Enter(m_AnswerQueue.SyncRoot, ref gotlock);

				m_AnswerQueue.Enqueue(asyncparam);
				var ev = m_AnswerQueueEvent;
				if (ev != null)
					ev.Set();
			}
			finally
			{
				if (gotlock)
					Monitor.Exit(m_AnswerQueue.SyncRoot);
			}
		}

		/// <summary>
		/// Consumer of m_AnswerQueue, with the same lifetime rule and the same reset-then-wait
		/// protocol as QueryPingThreadFunc.
		/// </summary>
		private void QueryAnswerThreadFunc(object[] param)
		{
			m_AnswerQueueEvent = ResourceCounter.CreateEvent(false);

			var tickend = unchecked((uint)Environment.TickCount);

			try
			{
				while (
						m_ListenerStarted ||
						m_Connections.Count > 0 ||
						unchecked((uint)(Environment.TickCount - (int)tickend)) < 3000)
				{
					try
					{
						object pool = null;

						var gotlock = false;
						try
						{
							Monitor.Enter(m_AnswerQueue.SyncRoot, ref gotlock);

							if (m_AnswerQueue.Count > 0)
								pool = m_AnswerQueue.Dequeue();
							else
								m_AnswerQueueEvent.Reset();
						}
						finally
						{
							if (gotlock)
								Monitor.Exit(m_AnswerQueue.SyncRoot);
						}

						if (pool == null)
							m_AnswerQueueEvent.WaitOne(5000, false);
						else
							QueryPusherThreadFunc(pool);
					}
					catch
					{
					}
				}
			}
			finally
			{
				lock (m_AnswerQueue.SyncRoot)
				{
					ResourceCounter.DisposeEvent(ref m_AnswerQueueEvent);
					m_AnswerQueue.Clear();
				}
			}
		}
		#endregion

		#region (query pusher)

		/// <summary>
		/// The ping check comes before the answer check, so a ping whose querytype is Answer still
		/// goes to the ping queue. Messages of any other type go to a thread queue chosen by
		/// msgtype.
		/// </summary>
		private void QueryPusherFunc(CAsyncThreadParam p)
		{
			if (p.msgtype == ETcpMsgType.Ping)
			{
				QueryPingFunc(p);
				return;
			}

			if (p.querytype == EQueryType.Answer)
			{
				QueryAnswerFunc(p);
				return;
			}

			switch (p.msgtype)
			{
				case ETcpMsgType.None:
					{
						// Priority 4 or more goes to the highest queue, 0 or less to the lowest,
						// and 1 to 3 to the normal queue.
						if (p.priority >= 4)
							p.tqueue = m_QueueTHighest;
						else if (p.priority <= 0)
							p.tqueue = m_QueueTLowest;
						else
							p.tqueue = m_QueueTNormal;
					}
					break;

				case ETcpMsgType.Download:
				case ETcpMsgType.Upload:
					p.tqueue = m_QueueTDownload;
					break;

				case ETcpMsgType.GetDataLarge:
				case ETcpMsgType.GetData:
					p.tqueue = m_QueueTData;
					break;

				case ETcpMsgType.Setup:
					p.tqueue = m_QueueTSetup;
					break;

				case ETcpMsgType.LiveUpdate:
					p.tqueue = m_QueueTLiveupdate;
					break;

				case ETcpMsgType.X1:
					p.tqueue = m_QueueTX1;
					break;

				case ETcpMsgType.X2:
					p.tqueue = m_QueueTX2;
					break;

				case ETcpMsgType.X3:
					p.tqueue = m_QueueTX3;
					break;

				case ETcpMsgType.X4:
					p.tqueue = m_QueueTX4;
					break;

				case ETcpMsgType.X5:
					p.tqueue = m_QueueTX5;
					break;
			}

			// A message type not matched above leaves tqueue as it was, and the message is
			// registered only if a queue is set.
			if (p.tqueue != null)
				p.tqueue.RegisterMessageFor(Guid.Empty, p);

			if (m_LogListener)
			{
				var msgqcnt = p.tqueue.CurrentQueueLength;
				var curthr = p.tqueue.CurrentThreadCount;
				var maxthr = p.tqueue.GetCurrentMaxThreadCount();
				// Warns when every allowed thread is busy, more than 10 messages are waiting and
				// more than one thread is allowed.
				if ((maxthr <= curthr) && (msgqcnt > 10) && (maxthr > 1))
					LogServer.TcpLog.Write(String.Format("{0}. query queue {1}: qlen={2}, curthr={3}, maxthr={4}", m_ConfigS, p.msgtype, msgqcnt, curthr, maxthr));

				if (msgqcnt > 10)
				{
					var ticknow = unchecked((uint)Environment.TickCount);
					// Running-thread stacks are dumped at most once every 10000 ms per message
					// type. The last dump tick is kept in m_StackLogHash (0 if there is no entry
					// yet), and the difference is taken unsigned so it survives tick wraparound.
					int tickell = Utils.IsNullInt(m_StackLogHash[p.msgtype], 0);
					if (unchecked((uint)((int)ticknow - tickell)) > 10000)
					{
						m_StackLogHash[p.msgtype] = unchecked((int)ticknow);
						var s = p.tqueue.GetRunningThreadStack();
						LogServer.TcpLog.Write(String.Format("{0}. query queue {1}. {2}", m_ConfigS, p.msgtype, s));
					}
				}
			}
		}

		#endregion
	}
}
