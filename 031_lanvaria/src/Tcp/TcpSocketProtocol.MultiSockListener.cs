/*
 * Runs one listener thread that serves many sockets at once: it polls them with Socket.Select,
 * reads the bytes each has available, cuts them into framed packets per connection and routes each
 * packet by its query type. The sockets, the connections and the per-socket byte queues come from
 * the MultiSockThreadInfo passed in, and connections and queues are both keyed by the integer
 * socket handle. A full query or answer series goes to QueryPusherFunc, and gaps or repeats go to
 * QueryMissFunc or QueryNormalFunc. Check and abort packets go to QueryCheckFunc, and these
 * handlers run inline, on a new thread or through a writer thread, as m_SendSyncThreadModeN
 * chooses. Sync packets wake a waiting CSyncWaiter instead. On a timer the loop drops stale
 * collectors and series, and on exit it unregisters itself from m_MultiThreads and signals the
 * writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Collections;
using lanvaria.Objects;
using lanvaria.LogServer;
using lanvaria.Tcp.Binary;
using lanvaria.Service;
using static lanvaria.Service.ResourceCounter;

using System.ServiceModel;
using System.ServiceModel.Channels;


#pragma warning disable CA2213

namespace lanvaria.Tcp
{
	public partial class TcpSocketProtocol
	{
		#region ================> Thread functions for multisock technology
		/// <summary>
		/// Thread body for one listening endpoint. It loops until the socket list is empty or an
		/// exception escapes the inner handlers, and cleanup always runs in the finally block.
		/// param[0] must be a MultiSockThreadInfo; any other value leaves tfi null, and the first
		/// field read fails into the outer catch.
		/// </summary>
		private void SockListenerFunc2(object[] param)
		{
			// The shared collections below are read through tfi, so other threads that add or
			// remove sockets change what this loop sees on its next pass.
			MultiSockThreadInfo tfi = param[0] as MultiSockThreadInfo;

			// arr holds ISocketLike objects. hash_conns maps a handle to a COkTcpConnection and
			// hash_quset maps a handle to a Queue of CPartialData.
			ArrayList arr = tfi.socksXX;
			Hashtable hash_conns = tfi.connsXX;
			Hashtable hash_quset = tfi.datasXX;
			int listenport = tfi.port;
			IPEndPoint listenep = tfi.endpoint;
			uint curtick;

			// m_LogListener gates all timing and lifecycle messages in this method. m_LogDebug and
			// conn.LogDebug gate the more detailed ones.
			if (m_LogListener) TcpLog.Write(String.Format("{0}. Started multisock listener thread on ep {1}",
				m_ConfigS, tfi.endpoint));

			// СОЗДАНИЕ ПОТОКА ДЛЯ ОТПРАВОК ............
			Queue queue = null;
			// The queue and its event exist only in WriterThread mode. The writer thread started
			// here receives both, and every later WriterThread dispatch enqueues a
			// CThreadStartInfo under queue.SyncRoot and sets the event.
			ManualResetEvent queueevent = null;
			if (m_SendSyncThreadModeN == ESendSyncThreadMode.WriterThread)
			{
				if (m_LogListener) TcpLog.Write(String.Format("{0}. Starting writer thread...", m_ConfigS));
				queue = new Queue();
				// The event is created with false, so it starts unsignalled and the writer waits
				// until the first Set.
				queueevent = ResourceCounter.CreateEvent(false);
				CThreadStartInfo writertsi = new CThreadStartInfo();
				writertsi.ModuleLogPoint = "TcpConnection";
				writertsi.Name = "OktcpWriter";
				writertsi.Log = m_DoLogThreads;
				writertsi.InvokerAlternative = new CommonHandler(this.SockWriterSyncFunc);
				writertsi.InvokerParam = new object[] { queue, queueevent, m_LogDebug };
				writertsi.Priority = ThreadPriority.Highest;
				StartThreadLimited(writertsi);
			}
			// ПОТОК СОЗДАН ..................
			uint ntickFirst = 0;
			// All tick values are uint copies of Environment.TickCount, so differences stay
			// correct across wrap-around. For example, with ntickCycle = 4294967000 and curtick =
			// 200, curtick - ntickCycle gives 496.
			uint ntickCycle = 0;
			uint ntickClear = 0;
			uint nloopCount = 0;
			// nloopCount, nparCount and npacCount count ready sockets, CheckPacket calls and
			// complete packets for a single pass. dataRecieved and packsReceived grow for the life
			// of the thread and feed the minute log.
			uint nparCount = 0;
			uint npacCount = 0;
			uint loglimit = 0;
			uint dLen = 0;
			uint dataRecieved = 0;
			uint packsReceived = 0;
			try
			{
				// packer is handed only to the socket cleanup helpers (FilterSocketsOnMultiThread,
				// SockFinal, SockCatch). It carries no packet state in this method.
				TcpConnection packer = new TcpConnection();

				while (true)
				{
					// One tick snapshot per pass serves the slow-cycle warning, the clear timer,
					// the minute log and the stale-entry ages.
					curtick = (uint)Environment.TickCount;

					// ПЕРИОДИЧЕСКИЙ ЛОГ .........

					if (m_LogListener)
					{
						// This measures the time since the previous pass began. The ntickCycle !=
						// 0 test skips the warning on the first pass, when no earlier pass exists.
						uint diff = curtick - ntickCycle;

						if (diff > 1000 && ntickCycle!=0)
						{
							TcpLog.Write(String.Format("{0}. WARNING! MultiSock listener thread cycle iteration lasted {1} ms. ReadCnt {2}. Parts {3}. Packs {4}",
							m_ConfigS, diff, nloopCount, nparCount, npacCount));
						}
						ntickCycle = curtick;
						// loglimit marks the start of each timed phase. The clear, createlist and
						// select warnings each measure from it and then move it forward.
						loglimit = curtick;
					}

					// ОЧИСТКА УСТАРЕВШИХ ДАННЫХ ...........

					nloopCount = 0;
					// Per-pass counters are reset here, after the slow-cycle warning has reported
					// the previous pass's values.
					dLen = 0;
					nparCount = 0;
					npacCount = 0;

					// The clear pass runs at most once per m_ClearTimeout milliseconds. Because
					// ntickClear starts at 0, the first pass runs it as soon as curtick exceeds
					// the timeout.
					if ((curtick - ntickClear) > (ulong)m_ClearTimeout)
					{
						ntickClear = curtick;
						if (m_LogDebug)
						{
							TcpLog.Write(String.Format("{0}. -> Checking old series... sockcount:{1}", 
								m_ConfigS, arr.Count));
						}
						// ЗАПУСК С ОЧИСТКОЙ .............
						for (int i = 0; i < arr.Count; i++)
						{
							ISocketLike sock = arr[i] as ISocketLike;
							if (sock != null)
							{
								
								// Connections are found by the integer handle, the same key the
								// read loop uses. Sockets with no entry in hash_conns are skipped
								// here.
								COkTcpConnection conn = hash_conns[sock.Handle.ToInt32()] as COkTcpConnection;

								if (conn != null)
								{
									if (m_LogDebug)
									{
										TcpLog.Write(String.Format("{0}. ---- Checking old collectors... querycount:{1}, responsecount:{2}", 
											m_ConfigS, conn.QueryCollectors.Count, conn.ResponseCollectors.Count));
									}
									else
									{
										if (m_LogListener && (conn.QueryCollectors.Count>10000 || conn.ResponseCollectors.Count>10000))
										{
											TcpLog.Write(String.Format("{0}. ---- Too much old collectors... querycount:{1}, responsecount:{2}",
												m_ConfigS, conn.QueryCollectors.Count, conn.ResponseCollectors.Count));
										}
									}
									// Each table is first copied into an array, because removing
									// keys from a Hashtable while enumerating it throws. Removal
									// then works from the snapshot.
									DictionaryEntry[] queries = null;
									queries = new DictionaryEntry[conn.QueryCollectors.Count];
									conn.QueryCollectors.CopyTo(queries, 0);
									for (int j = 0; j < queries.Length; j++)
									{
										DictionaryEntry de = queries[j];
										CDataCollector coll = de.Value as CDataCollector;
										uint ticksec;
										ticksec = curtick - coll.TickLastArrive;
										// A collector whose last packet arrived more than
										// m_HangLifeSpan ms ago is dropped. For example, with a
										// lifespan of 30000, a collector last fed 31000 ms ago is
										// removed and its partial packets are discarded.
										if (ticksec > m_HangLifeSpan)
										{
											conn.QueryCollectors.Remove(de.Key);
										}
									}
									queries = new DictionaryEntry[conn.ResponseCollectors.Count];
									conn.ResponseCollectors.CopyTo(queries, 0);
									for (int j = 0; j < queries.Length; j++)
									{
										DictionaryEntry de = queries[j];
										CDataCollector coll = de.Value as CDataCollector;

										uint ticksec;
										ticksec = curtick - coll.TickLastArrive;
										if (ticksec > m_HangLifeSpan)
										{
											conn.ResponseCollectors.Remove(de.Key);
										}
									}
									if (m_LogDebug)
									{
										TcpLog.Write(String.Format("{0}. ---- Checking old performed... querycount:{1}, responsecount:{2}", 
											m_ConfigS, conn.PerformedQueries.Count, conn.PerformedResponses.Count));
									}
									else
									{
										if (m_LogListener && (conn.PerformedQueries.Count > 10000 || conn.PerformedResponses.Count > 10000))
										{
											TcpLog.Write(String.Format("{0}. ---- Too much old performed... querycount:{1}, responsecount:{2}",
												m_ConfigS, conn.PerformedQueries.Count, conn.PerformedResponses.Count));
										}
									}
									// Performed series are kept so that late or repeated packets
									// of an already completed query can still be recognised. They
									// expire after m_PerformedLifeSpan since their last ping.
									queries = new DictionaryEntry[conn.PerformedQueries.Count];
									conn.PerformedQueries.CopyTo(queries, 0);
									for (int j = 0; j < queries.Length; j++)
									{
										DictionaryEntry de = queries[j];
										CSeriesInfo seri = de.Value as CSeriesInfo;

										// A series still marked queryinprocess is never expired
										// here, however old its last ping is.
										if (!seri.queryinprocess)
										{
											uint ticksec;
											ticksec = curtick - seri.ticklastping;
											if (ticksec > m_PerformedLifeSpan)
											{
												long nqueryNum = (long)de.Key;
												conn.PerformedQueries.Remove(nqueryNum);
											}
										}
									}
									queries = new DictionaryEntry[conn.PerformedResponses.Count];
									conn.PerformedResponses.CopyTo(queries, 0);
									for (int j = 0; j < queries.Length; j++)
									{
										DictionaryEntry de = queries[j];
										CSeriesInfo seri = de.Value as CSeriesInfo;
										if (!seri.queryinprocess)
										{
											uint ticksec;
											ticksec = curtick - seri.ticklastping;
											if (ticksec > m_PerformedLifeSpan)
											{
												long nqueryNum = (long)de.Key;
												conn.PerformedResponses.Remove(nqueryNum);
											}
										}
									}
								}
							}
						}
						// ЛОГ ..... КОНЕЦ ОЧИСТКИ .......
						if (m_LogDebug)
						{
							TcpLog.Write(String.Format("{0}. <- Old series checked", m_ConfigS));
						}
						if (m_LogListener)
						{
							// The clear phase's duration is taken from a fresh tick, because
							// curtick is now stale. The phase counts as slow above 500 ms.
							uint newlimit = (uint)Environment.TickCount;
							uint limitdiff = newlimit - loglimit;
							if (limitdiff > 500)
							{
								TcpLog.Write(String.Format("{0}. WARNING! MultiSock listener thread clear operation lasted {1} ms",
									m_ConfigS, limitdiff));
							}
							loglimit = newlimit;
						}
					}

					// СОЗДАНИЕ СЛИПСПИСКА ....................

					ArrayList readsocks = new ArrayList();

					// СОЗДАНИЕ СЛИПСПИСКА .................

					lock (arr.SyncRoot)
					{
						// The list handed to Select holds the underlying Socket objects, not the
						// ISocketLike wrappers. It is built under arr.SyncRoot so that concurrent
						// additions or removals cannot change arr mid-copy.
						for (int i = 0; i < arr.Count; i++)
						{
							ISocketLike sock = arr[i] as ISocketLike;
							readsocks.Add(sock.GetRealSocket());
						}
					}

					// ЛОГ ..... СЛИПСПИСОК СОЗДАН .............

					if (m_LogListener)
					{
						uint newlimit = (uint)Environment.TickCount;
						uint limitdiff = newlimit - loglimit;
						if (limitdiff > 200)
						{
							TcpLog.Write(String.Format("{0}. WARNING! MultiSock listener thread createlist operation lasted {1} ms",
								m_ConfigS, limitdiff));
						}
						loglimit = newlimit;
					}

					// An empty socket list ends the thread. The finally block still unregisters it
					// and signals the writer.
					if (readsocks.Count == 0)
					{
						if (m_LogListener) TcpLog.Write(
							String.Format("{0}. MultiSock listener found 0 socks. Exit", m_ConfigS));
						return;
					}

					// ИНФО-ЛОГ .............
					
					if (curtick - ntickFirst > 60000)
					{
						// Once per minute the socket count and the running byte and packet totals
						// are logged regardless of the log flags. Since ntickFirst starts at 0,
						// the first log appears as soon as curtick exceeds 60000.
						ntickFirst = curtick;
						TcpLog.Write(String.Format("MultiSock info. Socks: {0}, Bytes: {1}, Packs: {2}",
							readsocks.Count, dataRecieved, packsReceived));
					}

					// ОРЕЖ .........................

					try
					{
						// The timeout is in microseconds, so 500000 waits at most half a second.
						// Select trims readsocks down to the sockets that are readable, including
						// closed ones, so the loop below touches only those.
						Socket.Select(readsocks, null, null, 500000);

						// ЛОГ ..... СЕЛЕКТ ЗАВЕРШЕН .............

						if (m_LogListener)
						{
							uint newlimit = (uint)Environment.TickCount;
							uint limitdiff = newlimit - loglimit;
							if (limitdiff > 600)
							{
								TcpLog.Write(String.Format("{0}. WARNING! MultiSock listener thread select operation lasted {1} ms",
									m_ConfigS, limitdiff));
							}
							loglimit = newlimit;
						}

						// After Select, readsocks.Count is the number of ready sockets, which the
						// slow-cycle warning reports as ReadCnt.
						nloopCount = (uint)readsocks.Count;


						// ОБРАБОТКА ПАКЕТОВ ....................

						for (int i = 0; i < readsocks.Count; i++)
						{
							// These locals are declared outside the try, so the catch blocks can
							// pass the current socket and connection to cleanup. conn stays null
							// if the lookup itself failed.
							Socket socket = null;
							int resharedata = 0;
							ISocketLike sock = null;
							COkTcpConnection conn = null;
							Queue queuedata = null;
							try
							{
								socket = readsocks[i] as Socket;
								// The handle is converted to an int to form the lookup key shared
								// by hash_conns, hash_quset and the clear pass.
								int socketIntegerHandle = socket.Handle.ToInt32();
								conn = hash_conns[socketIntegerHandle] as COkTcpConnection;

								queuedata = hash_quset[socketIntegerHandle] as Queue;

								// ПРОВЕРКА НА НЕПРАВИЛЬНОЕ ЗАДАНИЕ .........

								if (conn == null || queuedata == null)
								{
									// A ready socket without a connection or byte queue is
									// inconsistent state. FilterSocketsOnMultiThread is handed the
									// shared tables, and the socket is skipped for this pass.
									FilterSocketsOnMultiThread(packer, arr, hash_conns, hash_quset);
									continue;
								}

								// ОБРАБОТКА .....................

								sock = conn.UnderlyingSocket;
								// Reads are made through conn.UnderlyingSocket, the wrapper, using
								// its Available count as the buffer size, so one call drains what
								// is already buffered.
								resharedata = sock.Available;
								byte[] b_req = new byte[resharedata];
								int resgetdata = sock.Receive(b_req);
								dLen += (uint)resgetdata;
								dataRecieved += (uint)resgetdata;
								// A readable socket that yields 0 bytes is treated as closed, and
								// SockFinal tears down the connection and its table entries.
								if (resgetdata == 0)
								{
									if (conn.LogDebug)
									{
										TcpLog.Write("@<--- 0 received");
									}
									SockFinal(sock, conn, packer, arr, hash_conns, hash_quset);
									continue;
								}
								else
								{
									if (conn.LogDebug)
									{
										TcpLog.Write(String.Format("            read cycle. read:{0}", resgetdata));
									}
									// If fewer bytes arrived than Available reported, the buffer
									// is trimmed so the queued part holds no trailing zeros. For
									// example, with Available = 100 and 60 read, a 60-byte copy is
									// queued.
									if (resgetdata < resharedata)
									{
										byte[] bx = new byte[resgetdata];
										Array.Copy(b_req, 0, bx, 0, resgetdata);
										b_req = bx;
									}
									// internal_CurrentDataLen tracks the total bytes waiting in
									// this connection's queue. It rises here and falls when a bad
									// part is dropped.
									queuedata.Enqueue(new CPartialData(b_req));
									conn.internal_CurrentDataLen += b_req.Length;
								}
								// ЦИКЛ ОБРАБОТКИ ОЧЕРЕДИ .................
								bool stopqueue = false;
								// The queue is drained packet by packet until CheckPacket reports
								// that no full header is present, or returns a mode with no
								// handler. Several packets from one read are therefore all
								// processed in this pass.
								while (!stopqueue && queuedata.Count > 0)
								{
									byte[] data = null;
									byte[] arrire = null;

									// CheckPacket consumes queued parts. On Ready it returns the
									// 40-byte-based header in data and the payload in arrire,
									// which is assigned to data once the header fields have been
									// read.
									EPacketReceiveMode res = CheckPacket(conn, queuedata, ref data, ref arrire);
									nparCount += 1;
									
									switch (res)
									{
										// On NoHeader the remaining bytes stay queued and are read
										// again after the next receive adds to them.
										case EPacketReceiveMode.NoHeader:
											conn.WaitPacketLen = 0;
											stopqueue = true;
											break;
										// On WrongHeader the front part is discarded and its
										// length subtracted, and the loop tries again from the
										// next part.
										case EPacketReceiveMode.WrongHeader:
											conn.WaitPacketLen = 0;
											CPartialData wrongpart = queuedata.Dequeue() as CPartialData;
											conn.internal_CurrentDataLen -= wrongpart.data.Length;
											break;
										// Each case that ends with continue (an unknown type, a
										// sync packet, or a collector-less packet) skips the rest
										// of this block and resumes the queue loop, the same as
										// the break at its end.
										case EPacketReceiveMode.Ready:
											{
												conn.WaitPacketLen = 0;

												npacCount += 1;
												packsReceived += 1;

												// ОБРАБОТКА ПАКЕТА ........................
												byte[] bin = data;
												// Header fields are read at fixed offsets defined by
												// EBytePacketInfo, using BitConverter in the
												// machine's byte order.
												short proto = BitConverter.ToInt16(bin, (int)EBytePacketInfo.Proto);
												int pksize = BitConverter.ToInt32(bin, (int)EBytePacketInfo.TotalPacketSize);
												int pknum = BitConverter.ToInt32(bin, (int)EBytePacketInfo.PacketNum);
												int pkcount = BitConverter.ToInt32(bin, (int)EBytePacketInfo.PacketCount);
												int qsize = BitConverter.ToInt32(bin, (int)EBytePacketInfo.QuerySize);
												long queryNum = (long)BitConverter.ToUInt64(bin, (int)EBytePacketInfo.QueryNum);
												EQueryType strType = (EQueryType)bin[(int)EBytePacketInfo.QueryType];
												byte qpriority = bin[(int)EBytePacketInfo.Priority];
												int iteration = bin[(int)EBytePacketInfo.Iteration];
												byte archivator = bin[(int)EBytePacketInfo.Archivator];
												ETcpMsgType msgtype = (ETcpMsgType)bin[(int)EBytePacketInfo.MsgType];
												byte reserved3 = bin[31];
												int qid1 = BitConverter.ToInt32(bin, 32);
												uint nCheckSum = BitConverter.ToUInt32(bin, (int)EBytePacketInfo.CheckSum);
												// nCheckCode is computed from bytes 0–35. For proto
												// 8793 it is the first four bytes of
												// Crypt.GetMD5Bytes, otherwise Crypt.GetCRC32. Here
												// it is written only to the debug log, beside
												// nCheckSum.
												uint nCheckCode = 0;
												switch (proto)
												{
													case 8793:
														byte[] md5 = Crypt.GetMD5Bytes(bin, 0, 36);
														nCheckCode = BitConverter.ToUInt32(md5, 0);
														break;
													default:
														nCheckCode = Crypt.GetCRC32(bin, 0, 36);
														break;
												}

												// ДЛИНА В ПАКЕТЕ ХРАНИТСЯ БЕЗ ЛИШНИХ 40 БАЙТ
												int partlength = pksize - 40;
												// pksize counts the 40-byte header, so partlength is
												// the payload size. For example, pksize 1064 gives
												// partlength 1024.
												uint getTickCount = (uint)Environment.TickCount;
												if (conn.LogDebug)
												{
													TcpLog.Write(string.Format("        @<--- Pack received. proto:{0}, qn:{1}, type:{2}, qsize:{3}, pack:{4}, psize:{5}, packs:{6}. Available:{7}, toread:{8}. CheckSum:{9}, CheckCode:{10}",
														proto, queryNum, strType, qsize, pknum, pksize, pkcount, resharedata, partlength, nCheckSum, nCheckCode));
												}
												Hashtable hashselect = null;
												Hashtable hashperform = null;
												bool synctype = false;
												bool performonly = false;
												bool performnew = false;
												bool finalpacket = false;
												// The switch selects the collector table
												// (hashselect) and the performed-series table
												// (hashperform) for the packet. It also sets flags
												// for the sync path (synctype), check-only handling
												// (performonly) and final-marker packets
												// (performnew).
												switch (strType)
												{
													// Unknown types leave the tables unset, so the
													// packet is dropped.
													default:
														if (conn.LogTransportErrors)
														{
															TcpLog.Write(String.Format("          Unknown packet type: {0}. qn:{1}", strType, queryNum));
														}
														continue;
													// finalpacket is true for the last numbered part of
													// the series. For example, with pkcount = 5 the
													// parts are numbered 0 to 4, and pknum 4 is final.
													case EQueryType.Method:
													case EQueryType.Get:
													case EQueryType.Set:
													case EQueryType.MethodOneWay:
														hashselect = conn.QueryCollectors;
														hashperform = conn.PerformedQueries;
														finalpacket = (pknum == pkcount - 1);
														break;
													case EQueryType.Answer:
														hashselect = conn.ResponseCollectors;
														hashperform = conn.PerformedResponses;
														finalpacket = (pknum == pkcount - 1);
														break;
													// Sync packets use no collector. They are handed to
													// the thread waiting on the same query number.
													case EQueryType.SyncQueryNormal:
													case EQueryType.SyncQueryMissed:
													case EQueryType.SyncAnswerNormal:
													case EQueryType.SyncAnswerMissed:
													case EQueryType.SyncCheckAnswerOk:
													case EQueryType.SyncCheckAnswerErr:
														// СИНХРОНИЗАЦИЯ ЗАПРОСОВ ..................
														synctype = true;
														break;
													// Check and abort packets consult only
													// PerformedQueries. Their handler gets the series
													// info, which may be null, and no collector.
													case EQueryType.SyncCheckQuery:
													case EQueryType.QueryAbort:
														// ОБРАБОТКА ПАКЕТА ПРОВЕРКИ НА СУЩЕСТВОВАНИЕ ЗАПРОСА ..........
														hashperform = conn.PerformedQueries;
														synctype = true;
														performonly = true;
														break;
													// QueryFinal and AnswerFinal carry no payload part
													// to store. They set performnew, which stops
													// collector creation and forces a completeness
													// decision.
													case EQueryType.QueryFinal:
														// ОБРАБОТКА ФИНАЛЬНОГО ПАКЕТА ЗАПРОСА .......
														hashselect = conn.QueryCollectors;
														hashperform = conn.PerformedQueries;
														performnew = true;
														break;
													case EQueryType.AnswerFinal:
														// ОБРАБОТКА ФИНАЛЬНОГО ПАКЕТА ОТВЕТА ..........
														hashselect = conn.ResponseCollectors;
														hashperform = conn.PerformedResponses;
														performnew = true;
														break;
													
												}

												// From here on, data holds the payload rather than
												// the header.
												data = arrire;

												if (synctype)
												{
													// ЕСЛИ НАДО ПЕРЕДАТЬ СИНХРОНИЗИРОВАННОМУ ПОТОКУ .................

													if (performonly)
													{
														// ЕСЛИ БОЛЬШЕ НИЧЕГО ДЕЛАТЬ НЕ НАДО - НЕМЕДЛЕННЫЙ ВЫЗОВ ПРОВЕРКИ И ОТВЕТА НА ЗАПРОС ...........

														CSeriesInfo serinfo = hashperform[queryNum] as CSeriesInfo;

														// aHsync carries everything QueryCheckFunc needs,
														// taken from the header just parsed.
														CAsyncThreadParam aHsync = new CAsyncThreadParam();
														aHsync.conn = conn;
														aHsync.querytype = strType;
														aHsync.querynum = queryNum;
														aHsync.iteration = iteration;
														aHsync.coll = null;
														aHsync.serinfo = serinfo;
														aHsync.priority = qpriority;
														aHsync.archivator = archivator;
														aHsync.msgtype = msgtype;

														if (conn.LogDebug)
															TcpLog.Write("    To Check");

														// This dispatch pattern repeats below. Reader runs
														// the handler on this thread and delays reading the
														// other sockets. Async starts a limited thread at
														// the packet's priority. WriterThread queues the
														// start info for the writer created at the top.
														switch (m_SendSyncThreadModeN)
														{
															case ESendSyncThreadMode.Reader:
																QueryCheckFunc(new object[] { aHsync });
																break;
															case ESendSyncThreadMode.Async:
																{
																	CThreadStartInfo threadC = new CThreadStartInfo();
																	threadC.ModuleLogPoint = "TcpConnectionQuery";
																	threadC.Name = "TcpConnectionQuery";
																	threadC.Log = m_DoLogThreads;
																	threadC.InvokerAlternative = new CommonHandler(QueryCheckFunc);
																	threadC.InvokerParam = new object[] { aHsync };
																	// The packet's priority byte is cast straight to
																	// ThreadPriority, so its value is used as a
																	// ThreadPriority member.
																	threadC.Priority = (ThreadPriority)qpriority;
																	StartThreadLimited(threadC);
																	break;
																}
															case ESendSyncThreadMode.WriterThread:
																{
																	CThreadStartInfo threadC = new CThreadStartInfo();
																	threadC.ModuleLogPoint = "TcpConnectionQuery";
																	threadC.Name = "TcpConnectionQuery";
																	threadC.Log = m_DoLogThreads;
																	threadC.InvokerAlternative = new CommonHandler(QueryCheckFunc);
																	threadC.InvokerParam = new object[] { aHsync };
																	threadC.Priority = (ThreadPriority)qpriority;
																	// Enqueue and Set happen under the same lock the
																	// finally block uses, so the stop marker cannot be
																	// interleaved with a new item.
																	lock (queue.SyncRoot)
																	{
																		queue.Enqueue(threadC);
																		queueevent.Set();
																	}
																	break;
																}
														}
													}
													else
													{
														// ТУТ ДЕЛАЕТСЯ ПОИСК ОЖИДАТЕЛЯ СИНХРОННОГО ЗАПРОСА И ПЕРЕДАЧА ЕМУ ПРИДЕШЕГО ПАКЕТА ..............
														try
														{
															// A missing waiter yields null, and the packet is
															// dropped. A disposed waiter is also skipped, so a
															// waiter that has already given up gets no data.
															CSyncWaiter syncex = conn.SyncWaiters[queryNum] as CSyncWaiter;

															// The type and data are stored before SetEvent, so
															// the woken thread reads this packet's values.
															if (syncex != null && !syncex.isDisposed)
															{
																syncex.synctype = strType;
																syncex.syncdata = data;
																syncex.SetEvent();
																if (conn.LogDebug) TcpLog.Write(
																	String.Format("    SyncWaiter.Set [{0}], qn:{1}", Utils.GetWaitHandle(syncex.mresync).ToInt32(), queryNum));
															}

														}
														catch (Exception ex)
														{
															if (conn.LogDebug)
																TcpLog.Write(ex.ToString());
														}
													}
													// Sync packets never reach the collector logic
													// below.
													continue; // ОБРАБОТКА ПАКЕТА НЕ ТРЕБУЕТСЯ
												}

												// ОБРАБОТКА ПАКЕТА ЗАПРОСА И ОТВЕТА .................

												// ОБРАБОТКА НА НЕГО ВЫДЕЛЕННОГО ЗАПРОСА

												CDataCollector coll = null;
												// coll is the in-progress collector for this query
												// number, if any. thisseries is the completed-series
												// record, if the query was already fully received.
												coll = hashselect[queryNum] as CDataCollector;

												// ОБРАБОТКА НА КЛЮЧЕВОЙ ХЭШ

												CSeriesInfo thisseries = hashperform[queryNum] as CSeriesInfo;
												bool wasperformed = (thisseries != null);




												// Payload parts are stored only for series that are
												// neither already performed nor final markers. Parts
												// of a completed series are not collected again.
												if (!performnew && !wasperformed)
												{
													// СОЗДАНИЕ И ВКЛЮЧЕНИЕ В ХЭШ КОЛЛЕКТОРА

													if (coll == null)
													{
														// The first arriving part creates the collector, so
														// PacketCount, QuerySize, priority and Proto all
														// come from that part's header.
														coll = new CDataCollector();
														coll.PacketCount = pkcount;
														coll.QueryNum = queryNum;
														coll.QuerySize = qsize;
														coll.QueryPriority = qpriority;
														coll.TickFirstArrive = getTickCount;
														coll.Proto = proto;
														hashselect[queryNum] = coll;
													}

													// ЗАПОЛНЕНИЕ КОЛЛЕКТОРА БЕЗ ПРОВЕРКИ

													coll.TickLastArrive = getTickCount;
													// Each part is added to the Packets list and also
													// indexed by pknum. A repeated pknum is appended to
													// the list again but only replaces its hash entry,
													// so completeness counts distinct part numbers.
													CDataPacket singlepacket = new CDataPacket();
													singlepacket.PacketNum = pknum;
													singlepacket.PacketSize = partlength;
													singlepacket.TickArrive = getTickCount;
													singlepacket.QueryNum = queryNum;
													singlepacket.Bytes = data;
													coll.Packets.Add(singlepacket);
													coll.PacketsHash[pknum] = singlepacket;
												}

												// ЛОГ ...............

												if (conn.LogDebug)
												{
													TcpLog.Write(String.Format("          collnull:{0}, hashfull:{1}, islast:{2}, isfinal:{3}, isperf:{4}",
														coll == null, (coll != null) ? (coll.PacketsHash.Count == coll.PacketCount) : false, finalpacket, performnew, wasperformed));
												}

												// aH is shared by every handler chosen below.
												// serinfo is replaced when this packet completes the
												// series.
												CAsyncThreadParam aH = new CAsyncThreadParam();
												aH.conn = conn;
												aH.querytype = strType;
												aH.querynum = queryNum;
												aH.iteration = iteration;
												aH.coll = coll;
												aH.serinfo = thisseries;
												aH.priority = qpriority;
												aH.archivator = archivator;
												aH.msgtype = msgtype;

												// ПРОВЕРКА ВЫБРАННОГО ЗАПРОСА НА ПОЛНОТУ ...............				

												// ЕСЛИ ЗАПРОС НЕ ПОЛУЧИЛ НИ ОДНОГО ПАКЕТА ...............

												if (coll == null)
												{
													// ПОДСЧЕТ ВЫСЛАННЫХ ДОПОЛНИТЕЛЬНЫХ ЗАПРОСОВ ADRESING INITIATION ...........
													if (thisseries != null)
													{
														// ЕСЛИ В ПРОИЗВОДИМЫЕ УЖЕ ВХОДИТ КАКОЙ-ТО ЗАПРОС С ЭТИМ НОМЕРОМ ............
														if (thisseries.iterationsync < iteration)
														{
															// With no collector but a known series, a packet is
															// acted on only when its iteration is higher than
															// any seen before. For example, after iterationsync
															// = 2, iteration 3 is handled and iteration 2 is
															// ignored.
															thisseries.iterationsync = iteration;

															if (conn.LogDebug)
																TcpLog.Write("    To Normal X");

															switch (m_SendSyncThreadModeN)
															{
																case ESendSyncThreadMode.Reader:
																	QueryNormalFunc(new object[] { aH });
																	break;
																case ESendSyncThreadMode.Async:
																	{
																		CThreadStartInfo threadC = new CThreadStartInfo();
																		threadC.ModuleLogPoint = "TcpConnectionQuery";
																		threadC.Name = "TcpConnectionQuery";
																		threadC.Log = m_DoLogThreads;
																		threadC.InvokerAlternative = new CommonHandler(QueryNormalFunc);
																		threadC.InvokerParam = new object[] { aH };
																		threadC.Priority = (ThreadPriority)qpriority;
																		StartThreadLimited(threadC);
																		break;
																	}
																case ESendSyncThreadMode.WriterThread:
																	{
																		CThreadStartInfo threadC = new CThreadStartInfo();
																		threadC.ModuleLogPoint = "TcpConnectionQuery";
																		threadC.Name = "TcpConnectionQuery";
																		threadC.Log = m_DoLogThreads;
																		threadC.InvokerAlternative = new CommonHandler(QueryNormalFunc);
																		threadC.InvokerParam = new object[] { aH };
																		threadC.Priority = (ThreadPriority)qpriority;
																		lock (queue.SyncRoot)
																		{
																			queue.Enqueue(threadC);
																			queueevent.Set();
																		}
																		break;
																	}
															}

														}
														// ЕСЛИ ЭТО КАКОЕ-ТО ИНОЕ СОСТОЯНИЕ, ТО ПРОСТО ИДЕТ МИМО обработки.
														else
														{
															if (conn.LogDebug) TcpLog.Write("    Away");
														}
														continue;
													}
													// Reaching here means no collector and no performed
													// series, for example a final marker for a query
													// none of whose parts arrived, so the miss handler
													// is invoked.
													if (conn.LogDebug)
														TcpLog.Write("    To Misser X");

													switch (m_SendSyncThreadModeN)
													{
														case ESendSyncThreadMode.Reader:
															QueryMissFunc(new object[] { aH });
															break;
														case ESendSyncThreadMode.Async:
															{
																CThreadStartInfo threadC = new CThreadStartInfo();
																threadC.ModuleLogPoint = "TcpConnectionQuery";
																threadC.Name = "TcpConnectionQuery";
																threadC.Log = m_DoLogThreads;
																threadC.InvokerAlternative = new CommonHandler(QueryMissFunc);
																threadC.InvokerParam = new object[] { aH };
																threadC.Priority = (ThreadPriority)qpriority;
																StartThreadLimited(threadC);
																break;
															}
														case ESendSyncThreadMode.WriterThread:
															{
																CThreadStartInfo threadC = new CThreadStartInfo();
																threadC.ModuleLogPoint = "TcpConnectionQuery";
																threadC.Name = "TcpConnectionQuery";
																threadC.Log = m_DoLogThreads;
																threadC.InvokerAlternative = new CommonHandler(QueryMissFunc);
																threadC.InvokerParam = new object[] { aH };
																threadC.Priority = (ThreadPriority)qpriority;
																lock (queue.SyncRoot)
																{
																	queue.Enqueue(threadC);
																	queueevent.Set();
																}
																break;
															}
													}


													continue;
												}

												// ПРОВЕРКА НА ПОЛНОТУ .............

												if (coll.PacketsHash.Count == coll.PacketCount)
												{
													// ЕСЛИ ЗАПРОС ПОЛУЧЕН НА СВОЙ ПОЛНЫЙ ............
													hashselect.Remove(queryNum);
													// A complete series moves from the collector table
													// to the performed table, with the current tick and
													// iteration, before the pusher runs. Later repeats
													// of this query then find it as performed.
													thisseries = new CSeriesInfo(queryNum, getTickCount, iteration);
													hashperform[queryNum] = thisseries;
													aH.serinfo = thisseries;

													// QueryPusherFunc is called directly in every send
													// mode, not through the mode switch used for the
													// other handlers.
													QueryPusherFunc(aH);

													if (conn.LogDebug)
														TcpLog.Write("    To Performer");

												}
												else
												{

													// ЕСЛИ ЗАПРОС ПОЛУЧЕН НА СВОЙ ЧАСТИЧНЫЙ

													if (finalpacket || performnew)
													{
														// ЕСЛИ ПРИШЕЛ ЗАПРОС, ЧТО ЭТО ПОСЛЕДНИЙ ПАКЕТ, И ХЭШ НЕ СООТВЕТСТВУЕТ ......

														if (conn.LogDebug) TcpLog.Write("    To Misser N");

														// An incomplete collector triggers QueryMissFunc
														// only on the last numbered part or on a final
														// marker. For example, if 3 of 5 parts have arrived
														// and part 4 arrives, the miss handler runs, while
														// earlier parts just wait.
														switch (m_SendSyncThreadModeN)
														{
															case ESendSyncThreadMode.Reader:
																QueryMissFunc(new object[] { aH });
																break;
															case ESendSyncThreadMode.Async:
																{
																	CThreadStartInfo threadC = new CThreadStartInfo();
																	threadC.ModuleLogPoint = "TcpConnectionQuery";
																	threadC.Name = "TcpConnectionQuery";
																	threadC.Log = m_DoLogThreads;
																	threadC.InvokerAlternative = new CommonHandler(QueryMissFunc);
																	threadC.InvokerParam = new object[] { aH };
																	threadC.Priority = (ThreadPriority)qpriority;
																	StartThreadLimited(threadC);
																	break;
																}
															case ESendSyncThreadMode.WriterThread:
																{
																	CThreadStartInfo threadC = new CThreadStartInfo();
																	threadC.ModuleLogPoint = "TcpConnectionQuery";
																	threadC.Name = "TcpConnectionQuery";
																	threadC.Log = m_DoLogThreads;
																	threadC.InvokerAlternative = new CommonHandler(QueryMissFunc);
																	threadC.InvokerParam = new object[] { aH };
																	threadC.Priority = (ThreadPriority)qpriority;
																	lock (queue.SyncRoot)
																	{
																		queue.Enqueue(threadC);
																		queueevent.Set();
																	}
																	break;
																}
														}
													}

												}

												// Leaving the switch resumes the queue loop for the
												// next packet in this connection's bytes.
												break;
											}
										// Any other CheckPacket result stops draining, and the
										// bytes left in the queue wait for the next read.
										default:
											stopqueue = true;
											break;
									} // ЗАВЕРШЕНИЕ ОБРАБОТКИ ОЧЕРЕДИ ............
								}
							}
							catch (ObjectDisposedException)
							{
								// A disposed socket during read or dispatch is treated as a closed
								// connection.
								SockFinal(sock, conn, packer, arr, hash_conns, hash_quset);
							}
							catch (Exception ex)
							{
								// Without a connection there is nothing to report through
								// SockCatch, so only the shared tables are filtered. Otherwise the
								// error goes to SockCatch and then the connection is finalised.
								if (conn == null)
								{
									FilterSocketsOnMultiThread(packer, arr, hash_conns, hash_quset);
								}
								else
								{
									SockCatch(sock, conn, packer, ex);
									SockFinal(sock, conn, packer, arr, hash_conns, hash_quset);
								}
							}
						} // ЗАВЕРШЕНИЕ ЦИКЛА ПРОХОДА ПО ВСЕЙ СОКЕТАМ ................

					}
					catch (Exception ex)
					{
						if (m_LogListener) TcpLog.Write(String.Format("{0}. MultiSock listener select exception: {1}", m_ConfigS, ex.ToString()));
						// Errors from Select itself, or any not caught per socket, pause the loop
						// for 20 ms before the tables are filtered and the loop repeats.
						Thread.Sleep(20);
						if (arr == null) return;
						FilterSocketsOnMultiThread(packer, arr, hash_conns, hash_quset);
					}
				} // КОНЕЦ ЦИКЛА WHILE ................

			}
			catch (Exception ex)
			{
				// Reaching this catch ends the thread, because the while loop has no other exit
				// besides the empty-list return.
				if (m_LogListener)
					TcpLog.Write(String.Format("{0}. MultiSock listener thread exception: {1}", m_ConfigS, ex.ToString()));
			}
			finally
			{
				// The thread removes its own MultiSockThreadInfo from the list registered for its
				// endpoint in m_MultiThreads. Each list is locked separately from the outer table.
				ArrayList multisockniche = null;
				lock (m_MultiThreads.SyncRoot)
				{
					multisockniche = m_MultiThreads[listenep] as ArrayList ;
				}
				if (multisockniche!=null)
				lock (multisockniche.SyncRoot)
				{
					multisockniche.Remove(tfi);
				}
				if (queue != null)
				{
					lock (queue.SyncRoot)
					{
						int len = queue.Count;
						// The integer 0 is placed at the head of the writer queue. It is appended,
						// and then each of the len older items is moved from the front to the
						// back. For example, [A, B] becomes [A, B, 0] and then [0, A, B].
						queue.Enqueue(0);
						for (int ij = 0; ij < len; ij++)
						{
							queue.Enqueue(queue.Dequeue());
						}
						// The event is set inside the lock, so the writer wakes only after the
						// reordered queue is in place.
						queueevent.Set();
					}
				}
				if (m_LogListener) TcpLog.Write(String.Format("{0}. MultiSock listener thread stopped", m_ConfigS));
			}
			return;
		}
		#endregion
	}
}
