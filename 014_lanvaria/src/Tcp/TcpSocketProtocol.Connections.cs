/*
 * Turns a connected socket into a registered COkTcpConnection and gives it to a listener thread.
 * An outgoing connection gets its own thread. An incoming one shares a thread with other sockets
 * accepted on the same local endpoint. The file also holds the close and shutdown helpers and the
 * senders of sync replies: a normal acknowledgement, a missed-packet list, and a check or abort
 * reply. Two queues, ping and answer, each paired with an event, are drained by worker loops that
 * hand items to QueryPusherThreadFunc. QueryPusherFunc is the entry that routes each message
 * either to one of those two queues or to a typed queue chosen by message type.
 */
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lanvaria.Service;
using lanvaria.Classes;
using System;
using lanvaria.Objects;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp
{
    /// <summary>
    /// Работа с протоколом OKTCP
    /// </summary>
    public partial class TcpSocketProtocol
    {
		#region ЛОГИКА
        /// <summary>
        /// Начать прослушивание сокета
        /// </summary>
        /// <param name="sock"></param>
        private COkTcpConnection StartHandleConnection(Socket sock, bool myconnection, object queryhandler)
        {
            //устаналиваем опции для сокета 
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, m_SocketRecvBuffer);
            // Buffer sizes come from instance fields and are applied before the connection is
            // built or registered, so any listener thread started below already reads with these
            // sizes.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, m_SocketSendBuffer);
            //выбираем удаленную и локальную точки
            COkTcpConnection conn = new COkTcpConnection();
            conn.sock = sock;
            // The "as" casts give null for a non-IP endpoint; the incoming branch below reads
            // endpointl.Port without a null check, so it relies on an IP local endpoint.
            conn.endpointr = sock.RemoteEndPoint as IPEndPoint;
            conn.endpointl = sock.LocalEndPoint as IPEndPoint;
            //получаем уникальный номер соединения
            conn.handle = sock.Handle.ToInt32();
            //устанавливаем таймаут получения ответа
            conn.TimeoutWaitResponse = m_DefaultTimeout;
            //устанавливаем обработчика запросов
            conn.QueryObject = queryhandler;
            //устанавливаем индикатор того что это наш исходящий сокет
            conn.IsMyConnection = myconnection;
            //устанавливаем возможность логирования исключения при вызове метода
            conn.LogPerformExceptions = (!m_Silent && lanvaria.Classes.AppConfiguration.AppSettings["OKTCP_LogPerformExceptions"] == "1");
            // Each flag is on only when its setting is exactly "1". A missing or different value
            // turns it off, and m_Silent turns off all four regardless of settings.
            conn.LogTransport = !m_Silent && lanvaria.Classes.AppConfiguration.AppSettings["OKTCP_LogTransform"] == "1";
            conn.LogTransportErrors = !m_Silent && lanvaria.Classes.AppConfiguration.AppSettings["OKTCP_LogTransportErrors"] == "1";
            conn.LogDebug = !m_Silent && lanvaria.Classes.AppConfiguration.AppSettings["OKTCP_LogDebug"] == "1";
            //сохраняем сам сокет и его данные
            lock (m_Connections.SyncRoot)
            {
                // The list and the handle table have separate locks taken one after the other,
                // never nested. Between them another thread can see the connection in the list but
                // not yet in the table.
                m_Connections.Add(conn);
            }
            //добавляем в хэш
            lock (m_ConnectionsH.SyncRoot)
            {
                // The table is keyed by the socket handle value, so a later connection with the
                // same handle value replaces the earlier entry.
                m_ConnectionsH[conn.handle] = conn;
            }
            // Привязать соединение к обработчику дополнительных запросов
            var connectionHandler = queryhandler as ITcpConnectionHandler;

            // Only query handlers that implement ITcpConnectionHandler are told about the
            // connection. This happens before any listener thread is started for it.
            if (connectionHandler != null)
            {
                connectionHandler.RegisterConnection(conn);
            }
            
            //стартуем поток который будет ждать соединений асинхронно
            if (myconnection)
            {
                // An outgoing connection gets a dedicated highest-priority thread running
                // SockListenerFunc1, with the connection as the only element of its parameter
                // array.
                ResourceCounter.CThreadStartInfo startinfo;
                
                startinfo = new ResourceCounter.CThreadStartInfo();
                startinfo.ModuleLogPoint = "TcpConnection";
                startinfo.Name = "TcpConnection";
                startinfo.Log = m_DoLogThreads;

                startinfo.InvokerAlternative = new CommonHandler(this.SockListenerFunc1);
                startinfo.InvokerParam = new object[] { conn };
                startinfo.Priority = ThreadPriority.Highest;
                ResourceCounter.StartThread(startinfo);
            }
			else
			{
				if ( conn.LogTransport )
				{
                    // Logs the query number the connection holds at the moment it joins a shared
                    // thread.
                    LogServer.TcpLog.Write(string.Format("Connection! Started in multithread. At start qn:{0}", conn.QueryNum));
				}
                // Incoming sockets are grouped by their local endpoint, so all connections
                // accepted on one listening address share the groups stored under that key.
                int port = conn.endpointl.Port;
                IPEndPoint endp = conn.endpointl;
				ArrayList sockets = null;
				lock ( m_MultiThreads.SyncRoot )
				{
					// m_MultiThreads maps an endpoint to an ArrayList of MultiSockThreadInfo
					// groups, created on first use under the table lock. That lock is released
					// before the list's own lock is taken, so the two are never held together.
					sockets = m_MultiThreads[endp] as ArrayList;
					if ( sockets == null )
					{
						sockets = new ArrayList();
						m_MultiThreads[endp] = sockets;
					}

				}

		        lock ( sockets.SyncRoot )
		        {
                    bool founded = false;
			        for ( int i=0; i<sockets.Count; i++ )
                    {
                        // Scans the groups for the first one with room, under that group's
                        // socket-list lock so its listener cannot change the list mid-check.
                        MultiSockThreadInfo socknfo = sockets[i] as MultiSockThreadInfo;
                        lock ( socknfo.socksXX.SyncRoot )
                        {
                            // A group with no sockets is never reused, and a full group is
                            // skipped. Example with m_MaxConnectionsOnThread = 64 and group counts
                            // 0, 64, 10: the third group is chosen and grows to 11.
                            if ( socknfo.socksXX.Count == 0 )
                                continue;
                            if ( socknfo.socksXX.Count >= m_MaxConnectionsOnThread )
                                continue;
                            
                            // The socket, its connection and a fresh data queue are added
                            // together, with the connection and queue keyed by the same handle.
                            socknfo.socksXX.Add(sock);
                            socknfo.connsXX[conn.handle] = conn;
                            socknfo.datasXX[conn.handle] = new Queue();
                            socknfo.port = port;
                            socknfo.endpoint = endp;
                            founded = true;

                            // Builds the set of handles of sockets still in the group. Connection
                            // and queue entries whose handle is not in that set are then removed,
                            // so the two tables match socksXX.
                            Hashtable fnds = new Hashtable();
                            
                            for ( int f = 0; f < socknfo.socksXX.Count; f++ )
                            {
                                Socket s = socknfo.socksXX[f] as Socket;
                                fnds[s.Handle.ToInt32()] = s;
                            }

                            DictionaryEntry[] dddd = null;

                            dddd = new DictionaryEntry[socknfo.connsXX.Count];
                            // Entries are copied into an array first because a Hashtable cannot be
                            // modified while it is being enumerated.
                            socknfo.connsXX.CopyTo(dddd, 0);

                            for (int k = 0; k < dddd.Length; k++)
                            {
                                if (!fnds.Contains(dddd[k].Key))
                                    socknfo.connsXX.Remove(dddd[k].Key);
                            }

                            dddd = new DictionaryEntry[socknfo.datasXX.Count];
                            socknfo.datasXX.CopyTo(dddd, 0);

                            for (int k = 0; k < dddd.Length; k++)
                            {
                                if (!fnds.Contains(dddd[k].Key))
                                    socknfo.datasXX.Remove(dddd[k].Key);
                            }

                            // Stops at the first group that accepted the socket, so a connection
                            // joins exactly one group.
                            break;
                        }
			        }
			        // No group had room, so a new one is built around this socket. It is added to
			        // the endpoint's list while the list lock is still held, so a concurrent
			        // caller for the same endpoint finds it instead of creating another. Its
			        // thread runs SockListenerFunc2 with the group as parameter.
			        if ( !founded )
			        {
				        // Инфо по потоку
				        MultiSockThreadInfo socknfo = new MultiSockThreadInfo();
				        socknfo.socksXX.Add(sock);
				        socknfo.connsXX[conn.handle] = conn;
                        socknfo.datasXX[conn.handle] = new Queue();
                        socknfo.port = port;
                        socknfo.endpoint = endp;

				        // Регистрация потока
				        sockets.Add(socknfo);

                        ResourceCounter.CThreadStartInfo startinfo;

                        startinfo = new ResourceCounter.CThreadStartInfo();
                        startinfo.ModuleLogPoint = "TcpConnection";
                        startinfo.Name = "TcpConnection";
                        startinfo.Log = m_DoLogThreads;

                        startinfo.InvokerAlternative = new CommonHandler(this.SockListenerFunc2);
                        startinfo.InvokerParam = new object[] { socknfo };
                        startinfo.Priority = ThreadPriority.Highest;
                        ResourceCounter.StartThread(startinfo);
				        // Был создан новый поток, к которому необходимо привязать соединение
			        }
			    }
			}
            //возвращаем соединение во вне
            return conn;
        }

        /// <summary>
        /// Остановить прослушивание сокета
        /// </summary>
        /// <param name="conn"></param>
        public void StopConnection(COkTcpConnection conn)
        {
            // A null connection or socket is ignored. Outgoing connections are closed through the
            // graceful path and incoming ones through the direct path.
            if (conn != null && conn.sock != null)
            {
				if (conn.IsMyConnection)
                    m_TCP.SocketGracefulClosing1(conn.sock);
				else
					m_TCP.SocketClosing(conn.sock);
            }
        }
        /// <summary>
        /// Остановить прослушивание сокета
        /// </summary>
        /// <param name="sock"></param>
        public void StopConnection(Socket sock)
        {
            // The socket overload cannot tell direction, so it always uses the direct closing
            // path.
            if (sock != null)
            {
                m_TCP.SocketClosing(sock);
            }
        }

    	/// <summary>
        /// Остановить прослушивание указанный сокет
        /// </summary>
        /// <param name="conn"></param>
        public virtual void ShutdownConnection(COkTcpConnection conn)
        {
            // Shutdown is sent only while the socket reports itself connected; otherwise the call
            // does nothing. The method is virtual, so derived classes may replace it.
            if (conn != null && conn.sock != null && conn.sock.Connected)
            {
            	m_TCP.SendShutdown(conn.sock);
            }
		}
    	/// <summary>
        /// Остановить прослушивание указанный сокет
        /// </summary>
        /// <param name="sock"></param>
        public virtual void ShutdownConnection(Socket sock)
        {
            if (sock != null && sock.Connected)
            {
                m_TCP.SendShutdown(sock);
            }
		}
		
        /// <summary>
        /// функция отправки синхронного подтверждения о получении последнего полного нормального пакета
        /// </summary>
        /// <param name="param">
        /// conn - соединение куда отправляется подтверждение
        /// cmd - команда (SyncAnswerNormal или SyncQueryNormal)
        /// querynum - номер запроса
        /// num - порядковый номер подтверждения соединения (но в самом соединении есть счетчик который сам его сбрасывает после прихода сообщения QueryFinal или AnswerFinal)
        /// </param>
        /// <returns></returns>
        private void QueryNormalFunc(object [] param)
        {
            // The single argument arrives as the first element of the parameter array, as with the
            // other thread functions here.
            CAsyncThreadParam asyncparam = param[0] as CAsyncThreadParam;
            try
            {
                // The normal acknowledgement carries an empty payload. The query number and
                // iteration identify what is being confirmed.
                byte[] data = new byte[0];
                // Query-side types are acknowledged as a query and Answer/AnswerFinal as an
                // answer. Any other type falls through the switch and nothing is sent.
                switch (asyncparam.querytype)
                {
                    case EQueryType.Set:
                    case EQueryType.MethodOneWay:
                    case EQueryType.Get:
                    case EQueryType.Method:
                    case EQueryType.QueryFinal:
                        internal_SendSync_GotNormalQuery(asyncparam.conn, asyncparam.querynum, asyncparam.iteration, data);
                        break;
                    case EQueryType.AnswerFinal:
                    case EQueryType.Answer:
                        internal_SendSync_GotNormalAnswer(asyncparam.conn, asyncparam.querynum, asyncparam.iteration, data);
                        break;

                }
            }
            catch (System.Exception err3)
            {
                // Send failures are swallowed; they are written to the TCP log only when the
                // connection has transport-error logging on.
                if (asyncparam.conn.LogTransportErrors)
                {
                    lanvaria.LogServer.TcpLog.Write(err3.ToString());
                }
            }
        }

        /// <summary>
        /// функция отправки подтверждения о том что был получен неполный пакет
        /// </summary>
        /// <param name="param">
        /// conn - соединение куда отправляется подтверждение
        /// cmd - команда (SyncAnswerMissed или SyncQueryMissed)
        /// querynum - номер запроса
        /// </param>
        /// <returns></returns>
        private void QueryMissFunc(object[] param)
        {
            CAsyncThreadParam asyncparam = param[0] as CAsyncThreadParam;
            try
            {
                // Without a packet collection the missed reply carries an empty payload, so no
                // packet indices are listed.
                if (asyncparam.coll == null)
                {
                    byte[] data = new byte[0];

                    switch (asyncparam.querytype)
                    {
                        case EQueryType.Set:
                        case EQueryType.MethodOneWay:
                        case EQueryType.Get:
                        case EQueryType.Method:
                        case EQueryType.QueryFinal:
                            internal_SendSync_GotMissedQuery(asyncparam.conn, asyncparam.querynum, asyncparam.iteration, data);
                            break;
                        case EQueryType.AnswerFinal:
                        case EQueryType.Answer:
                            internal_SendSync_GotMissedAnswer(asyncparam.conn, asyncparam.querynum, asyncparam.iteration, data);
                            break;
                    }
                }
                else
                {
                    // Missing count is total packets minus received ones, floored at 0. Example:
                    // PacketCount 5 with packets 0, 1 and 3 in PacketsHash gives cnt 2, an 8-byte
                    // buffer, and indices 2 then 4 written at offsets 0 and 4.
                    int cnt = Math.Max(0, asyncparam.coll.PacketCount - asyncparam.coll.PacketsHash.Count);
					int share = 0;
                	
                    byte[] data = new byte[cnt*4];
                    for ( int i=0; i<asyncparam.coll.PacketCount; i++ )
                    {
	                    CDataPacket pkt = asyncparam.coll.PacketsHash[i] as CDataPacket;
	                    if ( pkt == null )
	                    {
	      					// Each missing index is written as a 4-byte int by BitConverter in the
	      					// platform's byte order, with share counting the slots already filled.
	      					Array.Copy(BitConverter.GetBytes(i), 0, data, share*4, 4);
							
							share++;
	                    }
						
                    }
                    
					// Отправляем только пропущенные пакеты
                    if ( asyncparam.conn.LogDebug )
                    {
                    	// Debug log shows the query number and how many of the total packets are
                    	// being asked for again.
                    	lanvaria.LogServer.TcpLog.Write(string.Format("    Send missed sync. qn:{0}. skipcount:{1}/{2}", asyncparam.querynum, cnt, asyncparam.coll.PacketCount));
                    }


                    // The index list goes out with the same query/answer split as the
                    // empty-payload case above.
                    switch (asyncparam.querytype)
                    {
                        case EQueryType.Set:
                        case EQueryType.MethodOneWay:
                        case EQueryType.Get:
                        case EQueryType.Method:
                        case EQueryType.QueryFinal:
                            internal_SendSync_GotMissedQuery(asyncparam.conn, asyncparam.querynum, asyncparam.iteration, data);
                            break;
                        case EQueryType.AnswerFinal:
                        case EQueryType.Answer:
                            internal_SendSync_GotMissedAnswer(asyncparam.conn, asyncparam.querynum, asyncparam.iteration, data);
                            break;
                    }
                    
                }
            }
            catch(System.Exception err4)
        	{
				if ( asyncparam.conn.LogTransportErrors )
				{
					lanvaria.LogServer.TcpLog.Write(err4.ToString());
				}
        		
        	}
        }

        /// <summary>
        /// функция проверки состояния запроса. 
        /// </summary>
        /// <param name="param">
        /// cmd - SyncCheckQuery или QueryAbort
        /// serinfo - информация о серии запросов
        /// conn - соединение откуда пришла команда
        /// querynum - номер запроса
        /// num - номер ответа в соединении (сбрасывается после пакета QueryFinal или AnswerFinal)
        /// </param>
        /// <returns></returns>
        private void QueryCheckFunc(object[] param)
        {
            CAsyncThreadParam asyncparam = param[0] as CAsyncThreadParam;
            try
            {
                // Check and abort replies also carry no payload.
                byte[] data = new byte[0];
                switch (asyncparam.querytype)
                {
                    // A known series has its last-ping tick refreshed to the current TickCount and
                    // gets an OK reply. An unknown series gets an ERR reply, which tells the peer
                    // the query no longer exists here.
                    case EQueryType.SyncCheckQuery:
                        if (asyncparam.serinfo != null)
                        {
                            asyncparam.serinfo.ticklastping = (uint)System.Environment.TickCount;
                            
                            internal_SendSync_QueryAnswerOK(asyncparam.conn, asyncparam.querynum, asyncparam.iteration, data);
                        }
                        else
                        {
                            internal_SendSync_QueryAnswerERR(asyncparam.conn, asyncparam.querynum, asyncparam.iteration, data);
                        }
                        break;
                    // Abort sends no reply. It acts only on a known series whose query is still in
                    // process and has a thread recorded, and only when m_AllowAbortQueries is set;
                    // otherwise it just logs the skip.
                    case EQueryType.QueryAbort:
                        if (asyncparam.serinfo != null)
                        {
                            // Locks the series object itself, so the in-process check and the
                            // abort are not interleaved with other code holding the same lock.
                            lock (asyncparam.serinfo)
                            {
                                var queryinprocess = asyncparam.serinfo.queryinprocess;
                                
                                if (queryinprocess
                                    && asyncparam.serinfo.thread != null)
                                {
                                    if (m_AllowAbortQueries)
                                    {
                                        if (asyncparam.conn.LogDebug)
                                        {
                                            lanvaria.LogServer.TcpLog.Write(string.Format("     $$$ Aborting method on thread {0}. qn:{1}", asyncparam.serinfo.threadid, asyncparam.querynum));
                                        }
                                        // The aborted flag is set before Thread.Abort is called on
                                        // the series thread.
                                        asyncparam.serinfo.isaborted = true;
                                        asyncparam.serinfo.thread.Abort();
                                        
                                    }
                                    else
                                    {
                                        if (asyncparam.conn.LogDebug)
                                        {
                                            lanvaria.LogServer.TcpLog.Write(string.Format("     $$$ Skip aborting method on thread {0}. qn:{1}", asyncparam.serinfo.threadid, asyncparam.querynum));
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (System.Exception err5)
            {
                if (asyncparam.conn.LogTransportErrors)
                {
                    lanvaria.LogServer.TcpLog.Write(err5.ToString());
                }
            }
        }


        /// <summary>
        /// Очередь отправки статусов соединения
        /// </summary>
        /// <param name="asyncparam"></param>
        private void QueryPingFunc(CAsyncThreadParam asyncparam)
        {
            // Monitor.Enter with a ref flag lets the finally block release the lock only if it was
            // really taken.
            bool gotlock = false;

			try
			{
				System.Threading.Monitor.Enter(m_PingQueue.SyncRoot, ref gotlock);
				m_PingQueue.Enqueue(asyncparam);
				// The event is read into a local and may be null before the worker has created it
				// or after it has disposed it. The item is still queued, and a running worker
				// finds it on its next pass.
				ManualResetEvent ev = m_PingQueueEvent;
				if ( ev != null ) ev.Set();
			}
			finally
			{
				if ( gotlock ) System.Threading.Monitor.Exit(m_PingQueue.SyncRoot);
			}
        }


        /// <summary>
        /// Очередь отправки статусов соединения
        /// </summary>
        /// <param name="param"></param>
        private void QueryPingThreadFunc(object[] param)
        {
        	// The worker creates the event its producers signal, and stoptick records when the
        	// worker started.
        	m_PingQueueEvent = ResourceCounter.CreateEvent(false);
            uint stoptick = (uint)System.Environment.TickCount;

          	try
          	{
		        // Runs while the listener is started, while any connection remains, or within 3000
		        // ms of stoptick. The uint cast keeps the elapsed time right across TickCount
		        // wrap: TickCount -2147483000 after wrap minus stoptick 2147483000 gives 1296.
		        while ( m_ListenerStarted || this.m_Connections.Count > 0 || (uint)(System.Environment.TickCount - stoptick) < 3000 )
		        {
					// Ожидаем события ожидания задания
					try
					{
						// Any exception from one item is swallowed so the loop keeps serving the
						// queue.
						Object item = null;
                        lock (m_PingQueue.SyncRoot)
                        {
							// The Reset happens under the same lock producers hold when they
							// enqueue and Set. A Set therefore cannot slip in between the empty
							// check and the Reset and be lost.
							if ( m_PingQueue.Count > 0 )
							{
                                item = m_PingQueue.Dequeue();
							}
							else
							{
								m_PingQueueEvent.Reset();
							}
                        }
						// With nothing queued the worker waits at most 5 seconds, so the loop
						// condition is rechecked regularly even with no traffic. Items are
						// processed outside the lock so producers are not blocked.
						if ( item == null )
							m_PingQueueEvent.WaitOne(5000, false);
						else
							this.QueryPusherThreadFunc( item );
					}
					catch
					{}
				}
          	}
          	finally
          	{
          		// On exit the event is disposed and the queue cleared under the queue lock, so a
          		// producer holding that lock sees either a live event or null.
          		lock (m_PingQueue.SyncRoot)
          		{
          			ResourceCounter.DisposeEvent(ref m_PingQueueEvent);
          			m_PingQueue.Clear();
          		}
          	}
        }

        /// <summary>
        /// Очередь отправки ответов
        /// </summary>
        /// <param name="asyncparam"></param>
        private void QueryAnswerFunc(CAsyncThreadParam asyncparam)
        {
            // Same enqueue-and-signal pattern as the ping queue, but over the answer queue and its
            // event.
            bool gotlock = false;

			try
			{
				System.Threading.Monitor.Enter(m_AnswerQueue.SyncRoot, ref gotlock);
				m_AnswerQueue.Enqueue(asyncparam);
				ManualResetEvent ev = m_AnswerQueueEvent;
				if ( ev != null ) ev.Set();
			}
			finally
			{
				if ( gotlock ) System.Threading.Monitor.Exit(m_AnswerQueue.SyncRoot);
			}
        }


        /// <summary>
        /// Очередь отправки ответов
        /// </summary>
        /// <param name="param"></param>
        private void QueryAnswerThreadFunc(object[] param)
        {
        	// Answer worker, built like the ping worker: it creates its own event and records its
        	// start tick.
        	m_AnswerQueueEvent = ResourceCounter.CreateEvent(false);
            uint stoptick = (uint)System.Environment.TickCount;

          	try
          	{
		        // Same lifetime rule as the ping loop: listener started, any connection open, or
		        // under 3000 ms since start.
		        while ( m_ListenerStarted || this.m_Connections.Count > 0 || (uint)(System.Environment.TickCount - stoptick) < 3000 )
		        {
					// Ожидаем события ожидания задания
					try
					{
						Object item = null;
                        lock (m_AnswerQueue.SyncRoot)
                        {
							// Same Reset-under-lock rule as the ping loop, so a Set from
							// QueryAnswerFunc is not lost.
							if ( m_AnswerQueue.Count > 0 )
							{
                                item = m_AnswerQueue.Dequeue();
							}
							else
							{
								m_AnswerQueueEvent.Reset();
							}
                        }
						// Items are handed one at a time to the same QueryPusherThreadFunc the
						// ping worker uses, with a 5-second wait when the queue is empty.
						if ( item == null )
							m_AnswerQueueEvent.WaitOne(5000, false);
						else
							this.QueryPusherThreadFunc( item );
					}
					catch
					{}
				}
          	}
          	finally
          	{
          		// Disposes the answer event and drops any remaining answers under the queue lock.
          		lock (m_AnswerQueue.SyncRoot)
          		{
          			ResourceCounter.DisposeEvent(ref m_AnswerQueueEvent);
          			m_AnswerQueue.Clear();
          		}
          	}
        }

        /// <summary>
        /// Обработчик очереди запросов
        /// </summary>
        /// <param name="p"></param>
        private void QueryPusherFunc(CAsyncThreadParam p)
        {
            // Ping is checked first by message type, so a ping is queued as a ping even when its
            // query type is Answer. Answers go next to the answer queue, and all other messages
            // are routed by message type.
            if (p.msgtype == ETcpMsgType.Ping)
            {
                QueryPingFunc(p);
            }
			else if (p.querytype == EQueryType.Answer)
			{
				QueryAnswerFunc(p);
			}
			else
			{
                switch (p.msgtype)
                {
                    case ETcpMsgType.None:
                        // Untyped messages with priority 4 or more go to the highest queue; lower
                        // priorities go to the normal queue.
                        if (p.priority >= 4) p.tqueue = m_QueueTHighest;
						else p.tqueue = m_QueueTNormal;
                        break;
                    case ETcpMsgType.Upload:
                    case ETcpMsgType.Download:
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
				// A message type not listed in the switch leaves p.tqueue unchanged. If it is
				// null, the message is not registered with any queue.
				if (p.tqueue != null)
				{
					p.tqueue.RegisterMessageFor(Guid.Empty, p);
				}
            }
        }
        #endregion
    }
}
