/*
 * Runs the receive loop for one TCP connection on its own thread. It reads framed packets from the
 * connection's socket and verifies each 40-byte header. Multi-packet queries and answers are
 * reassembled in collectors held on the connection, and completed, incomplete and sync-related
 * work is handed to handler methods. Depending on m_SendSyncThreadMode1, those handlers run
 * inline, on new limited threads, or through a queue consumed by a dedicated writer thread.
 * Between reads the loop purges stale collectors and performed-series records. When the loop ends,
 * the finally block tears the connection down and fails whatever was still waiting on it.
 */
using System;
using System.Collections;
using System.Security.Permissions;
using System.Net.Sockets;
using System.Threading;

using lanvaria.Objects;
using lanvaria.Service;
using static lanvaria.Service.ResourceCounter;

using lanvaria.LogServer;
using lanvaria.Tcp.Binary;


namespace lanvaria.Tcp
{
	/// <summary>
	/// TCP протокол
	/// </summary>
	public partial class TcpSocketProtocol
	{
		#region SockListenerFunc1

		/// <summary>
		/// Listener thread body; param[0] must be the COkTcpConnection whose socket is read. It
		/// returns only when the peer closes the stream (a zero-byte receive) or an exception ends
		/// the loop, and in both cases the finally block performs the full connection teardown.
		/// </summary>
		private void SockListenerFunc1(object[] param)
		{

			Socket sock = null;
			ISocketLike isock = null;


			COkTcpConnection conn = (COkTcpConnection)param[0];
			if (conn.LogTransport || this.m_LogListener)
			{
				TcpLog.Write(string.Format("{0}. Connection! Started in own thread. At start qn:{1}", this.m_ConfigS, conn.QueryNum));
			}

			// Allocated only in WriterThread mode. The listener enqueues CThreadStartInfo items
			// here and signals writerevent, and at shutdown it puts a 0 marker at the front.
			Queue writerqueue = null;
			ManualResetEvent writerevent = null;
			if (this.m_SendSyncThreadMode1 == ESendSyncThreadMode.WriterThread)
			{
				if (conn.LogDebug || this.m_LogListener)
				{
					TcpLog.Write(string.Format("{0}. Starting writer thread...", this.m_ConfigS));
				}
				writerqueue = new Queue();
				writerevent = ResourceCounter.CreateEvent(false);
				CThreadStartInfo sockwriterinfo = new CThreadStartInfo();
				sockwriterinfo.ModuleLogPoint = "TcpConnection";
				sockwriterinfo.Name = "OktcpWriter";
				sockwriterinfo.Log = this.m_DoLogThreads;
				sockwriterinfo.InvokerAlternative = new CommonHandler(SockWriterSyncFunc);
				// The writer thread receives this same queue and event, which is why every access
				// to writerqueue below happens under writerqueue.SyncRoot.
				sockwriterinfo.InvokerParam = new object[3] { writerqueue, writerevent, conn.LogDebug };
				sockwriterinfo.Priority = System.Threading.ThreadPriority.Highest;
				StartThreadLimited(sockwriterinfo);
			}



			TcpConnection tcp = new TcpConnection();
			isock = conn.UnderlyingSocket;
			// All reads go through the ISocketLike wrapper; the raw Socket is needed only for
			// Socket.Select.
			sock = isock.GetRealSocket();


			// Tick of the last stale-entry sweep. Because it starts at 0, the first sweep runs as
			// soon as the tick count exceeds m_ClearTimeout.
			uint tickchecked = 0;

			uint tickcycle;
			uint cycletimediff;
			// Despite its name, this holds the tick of the previous iteration. It stays 0 until
			// the first logged iteration, which suppresses the warning on that pass.
			uint maxcycletimediff = 0;

			try
			{

				while (true)
				{
					tickcycle = (uint)Environment.TickCount;
					if (this.m_LogListener)
					{
						// Unsigned subtraction keeps the elapsed time correct across the wrap of
						// Environment.TickCount. For example, a previous tick of 4294967000 and a
						// current tick of 200 give 496 ms.
						cycletimediff = tickcycle - maxcycletimediff;
						if (cycletimediff > 1000 && maxcycletimediff != 0)
						{
							TcpLog.Write(string.Format("{0}. WARNING! Sock listener thread iteration over {1} ms", this.m_ConfigS, cycletimediff));
						}
						maxcycletimediff = tickcycle;
					}

					// The same wrap-safe test. The sweep runs at most once per m_ClearTimeout ms,
					// and because Select waits at most half a second, an idle socket still brings
					// the loop back here regularly.
					if ((tickcycle - tickchecked) > this.m_ClearTimeout)
					{
						tickchecked = tickcycle;

						if (this.m_LogDebug)
						{
							TcpLog.Write("-> Checking old series...");
						}
						if (this.m_LogDebug)
						{
							TcpLog.Write(string.Format("{0}. ---- Checking old collectors... querycount:{1}, responsecount:{2}", this.m_ConfigS, conn.QueryCollectors.Count, conn.ResponseCollectors.Count));
						}
						else if (this.m_LogListener)
						{
							// Outside debug logging, table sizes are reported only when a table
							// grows past 10000 entries.
							if (conn.QueryCollectors.Count > 10000 || conn.ResponseCollectors.Count > 10000)
							{
								TcpLog.Write(string.Format("{0}. ---- Too much old collectors... querycount:{1}, responsecount:{2}", this.m_ConfigS, conn.QueryCollectors.Count, conn.ResponseCollectors.Count));
							}
						}

						DictionaryEntry[] col = null;

						// Each table is copied into an array before any removal, because removing
						// keys from a Hashtable while enumerating it throws
						// InvalidOperationException.
						col = new DictionaryEntry[conn.QueryCollectors.Count];
						conn.QueryCollectors.CopyTo(col, 0);
						for (int i = 0; i < col.Length; i++)
						{
							DictionaryEntry entry = col[i];
							CDataCollector datacoll = (CDataCollector)entry.Value;
							uint diff = tickcycle - datacoll.TickLastArrive;
							// An incomplete collector is dropped once no packet for its query
							// number has arrived within m_HangLifeSpan ms of TickLastArrive.
							if (diff > this.m_HangLifeSpan)
							{
								conn.QueryCollectors.Remove(entry.Key);
							}
						}


						// Response collectors are aged by the same rule as query collectors.
						col = new DictionaryEntry[conn.ResponseCollectors.Count];
						conn.ResponseCollectors.CopyTo(col, 0);
						for (int i = 0; i < col.Length; i++)
						{
							DictionaryEntry entry = col[i];
							CDataCollector datacoll = (CDataCollector)entry.Value;
							uint diff = tickcycle - datacoll.TickLastArrive;
							if (diff > this.m_HangLifeSpan)
							{
								conn.ResponseCollectors.Remove(entry.Key);
							}
						}



						if (this.m_LogDebug)
						{
							TcpLog.Write(string.Format("{0}. ---- Checking old performed... querycount:{1}, responsecount:{2}", this.m_ConfigS, conn.PerformedQueries.Count, conn.PerformedResponses.Count));
						}
						else if (this.m_LogListener)
						{
							if (conn.PerformedQueries.Count > 10000 || conn.PerformedResponses.Count > 10000)
							{
								TcpLog.Write(string.Format("{0}. ---- Too much old performed... querycount:{1}, responsecount:{2}", this.m_ConfigS, conn.PerformedQueries.Count, conn.PerformedResponses.Count));
							}
						}



						col = new DictionaryEntry[conn.PerformedQueries.Count];
						conn.PerformedQueries.CopyTo(col, 0);
						for (int i = 0; i < col.Length; i++)
						{
							DictionaryEntry entry = col[i];
							CSeriesInfo seriesinfo = (CSeriesInfo)entry.Value;
							// Series still being processed are kept regardless of age; others are
							// removed once ticklastping is older than m_PerformedLifeSpan. After
							// removal, a late packet for that query number starts a new collector
							// instead of being treated as belonging to a performed series.
							if (!seriesinfo.queryinprocess)
							{
								uint diff = tickcycle - seriesinfo.ticklastping;
								if (diff > this.m_PerformedLifeSpan)
								{
									long key = (long)entry.Key;
									conn.PerformedQueries.Remove(key);
								}
							}
						}

						// Performed responses are aged exactly like performed queries.
						col = new DictionaryEntry[conn.PerformedResponses.Count];
						conn.PerformedResponses.CopyTo(col, 0);
						for (int i = 0; i < col.Length; i++)
						{
							DictionaryEntry entry = col[i];
							CSeriesInfo seriesinfo = (CSeriesInfo)entry.Value;
							if (!seriesinfo.queryinprocess)
							{
								uint diff = tickcycle - seriesinfo.ticklastping;
								if (diff > this.m_PerformedLifeSpan)
								{
									long key = (long)entry.Key;
									conn.PerformedResponses.Remove(key);
								}
							}
						}

						if (this.m_LogDebug)
						{
							TcpLog.Write("<- Old series checked");
						}

					} // Вычищаем старые

					ArrayList lst = new ArrayList();
					lst.Add(sock);
					// Select trims lst to the sockets that are readable, waiting at most 500000 µs
					// (0.5 s). An empty list means a timeout, and the loop goes back to the sweep
					// check.
					Socket.Select(lst, null, null, 500000);

					if (lst.Count > 0)
					{
						
						int totalread;
						int read;
						// Every packet starts with a fixed 40-byte header. Partial receives are
						// accumulated until all 40 bytes are present.
						byte[] header = new byte[40];
						totalread = 0;
						while (totalread < 40)
						{
							read = isock.Receive(header, totalread, 40 - totalread, SocketFlags.None);
							// A zero-byte receive means the peer closed the connection. Returning
							// here runs the teardown in the finally block.
							if (read == 0)
							{
								if (conn.LogDebug) TcpLog.Write("@<--- 0 received");
								return;
							}
							totalread = totalread + read;
							if (conn.LogDebug)
							{
								TcpLog.Write(string.Format("            read header cycle. read:{0}, totalread:{1}, toread:{2}", read, totalread, 40));
							}
						}
						

						if (header.Length >= 40)
						{
							// Fields are decoded with BitConverter at the offsets named by
							// EBytePacketInfo, so they use the machine's byte order. querynum is
							// read unsigned and reinterpreted as long.
							short proto = BitConverter.ToInt16(header, (int)EBytePacketInfo.Proto);
							int totalpacketsize = BitConverter.ToInt32(header, (int)EBytePacketInfo.TotalPacketSize);
							int packetnum = BitConverter.ToInt32(header, (int)EBytePacketInfo.PacketNum);
							int packetcount = BitConverter.ToInt32(header, (int)EBytePacketInfo.PacketCount);
							int querysize = BitConverter.ToInt32(header, (int)EBytePacketInfo.QuerySize);
							long querynum = (long)BitConverter.ToUInt64(header, (int)EBytePacketInfo.QueryNum);
							EQueryType querytype = (EQueryType)header[(int)EBytePacketInfo.QueryType];
							byte priority = header[(int)EBytePacketInfo.Priority];
							byte iteration = header[(int)EBytePacketInfo.Iteration];
							byte archivator = header[(int)EBytePacketInfo.Archivator];
							ETcpMsgType msgtype = (ETcpMsgType)header[(int)EBytePacketInfo.MsgType];
							int undef1 = BitConverter.ToInt32(header, (int)EBytePacketInfo.Undefined1);
							uint checksum = BitConverter.ToUInt32(header, (int)EBytePacketInfo.CheckSum);

							uint checkedcode = 0;
							// The check code covers the first 36 header bytes: protocol 8793 uses
							// the first four bytes of their MD5 hash, and any other value uses
							// CRC32. It is computed before the protocol is validated, but it is
							// compared only for 8793 and 8794.
							switch (proto)
							{
								case 8793:
									byte[] check = Crypt.GetMD5Bytes(header, 0, 36);
									checkedcode = BitConverter.ToUInt32(check, 0);
									break;
								default:
									checkedcode = Crypt.GetCRC32(header, 0, 36);
									break;
							}

							// This is the payload length after the header. A totalpacketsize of
							// 1064 gives 1024 payload bytes, while a value below 40 gives a
							// negative count that is rejected below.
							int toread = totalpacketsize - 40;
							// Snapshot of the bytes already buffered. The rejection paths below
							// read and discard exactly this many bytes.
							int avail = isock.Available;

							if (conn.LogDebug)
							{
								TcpLog.Write(string.Format("        @<--- Pack received. proto:{0}, qn:{1}, type:{2}, iter:{3}, qsize:{4}, pack:{5}, psize:{6}, packs:{7}. Available:{8}, toread:{9}. CheckSum:{10}, CheckCode:{11}"
									, proto, querynum, querytype, iteration, querysize, packetnum, totalpacketsize, packetcount, avail, toread, checksum, checkedcode));
							}
							// Only protocols 8793 and 8794 are accepted; any other value is logged
							// and its buffered bytes are dropped.
							switch (proto)
							{
								default:
									{
										if (conn.LogTransportErrors)
										{
											TcpLog.Write(string.Format("          Proto invalid. qn:{0}", querynum));
										}

										header = new byte[avail];
										isock.Receive(header);
										break;
									}
								case 8793:
								case 8794:
									{
										if (checksum != checkedcode)
										{
											if (conn.LogTransportErrors)
											{
												TcpLog.Write(string.Format("          CheckSum invalid. qn:{0}", querynum));
											}

											header = new byte[avail];
											isock.Receive(header);
										}
										else if (toread < 0)
										{
											if (conn.LogTransportErrors)
											{
												TcpLog.Write(string.Format("          Packet size invalid. qn:{0}, psize:{1}", querynum, totalpacketsize));
											}

											header = new byte[avail];
											isock.Receive(header);
										}
										else
										{
											// Records the protocol variant of the peer's most
											// recent packet that passed the checksum and size
											// checks.
											conn.OppositeProto = proto;

											// The buffer starts at no more than 65536 bytes and
											// doubles only when full, capped at toread. For toread
											// 200000 it grows 65536, then 131072, then 200000.
											// With toread 0 no receive happens at all.
											int pktread = 0;
											// буфер растёт по мере фактического поступления данных
											byte[] PacketData = new byte[Math.Min(toread, 65536)];

											while (pktread < toread)
											{
												if (pktread == PacketData.Length)
												{
													Array.Resize(ref PacketData, (int)Math.Min(toread, (long)PacketData.Length * 2));
												}
												read = isock.Receive(PacketData, pktread, PacketData.Length - pktread, SocketFlags.None);
												// The peer closed mid-payload. The partial packet is
												// discarded and the finally block tears the
												// connection down.
												if (read == 0)
												{
													return;
												}
												pktread = pktread + read;
												if (conn.LogDebug)
												{
													TcpLog.Write(string.Format("            read cycle. read:{0}, totalread:{1}, toread:{2}", read, pktread, toread));
												}
											}

											if (conn.LogDebug && toread > 0)
											{
												// For tracing, the first and last four payload bytes
												// are logged as uints; with fewer than four bytes
												// both stay 0.
												uint startint = 0;
												uint endint = 0;
												if (PacketData.Length >= 4)
												{
													startint = BitConverter.ToUInt32(PacketData, 0);
												}
												if (PacketData.Length >= 4)
												{
													endint = BitConverter.ToUInt32(PacketData, PacketData.Length - 4);
												}
												TcpLog.Write(string.Format("          read packet: {0} bytes. qn:{1}, pack:{2}. StartInt:{3}, EndInt:{4}"
													, pktread, querynum, packetnum, startint, endint));
											}

											uint tick = (uint)Environment.TickCount;


											Hashtable querystorage_coll = null;
											Hashtable querystorage_seriesinfo = null;

											bool allow = false;
											bool tocheck = false;
											bool storefinished = false;
											bool shorthyphened = false;
											// The query type selects the collector and
											// performed-series tables and what follows. Ordinary
											// query and answer packets are collected, and sync
											// replies go straight to a waiter. SyncCheckQuery and
											// QueryAbort are checked against performed queries,
											// and QueryFinal/AnswerFinal packets are never stored.
											switch (querytype)
											{
												case EQueryType.Method:
												case EQueryType.Get:
												case EQueryType.Set:
												case EQueryType.MethodOneWay:
													{
														querystorage_coll = conn.QueryCollectors;
														querystorage_seriesinfo = conn.PerformedQueries;
														// Flags the highest-numbered packet, for example
														// packet 4 when packetcount is 5. It later triggers
														// the miss handler if earlier packets are still
														// absent.
														shorthyphened = packetnum == packetcount - 1;
														break;
													}
												case EQueryType.Answer:
													{
														querystorage_coll = conn.ResponseCollectors;
														querystorage_seriesinfo = conn.PerformedResponses;
														shorthyphened = packetnum == packetcount - 1;
														break;
													}
												case EQueryType.SyncQueryNormal:
												case EQueryType.SyncQueryMissed:
												case EQueryType.SyncAnswerNormal:
												case EQueryType.SyncAnswerMissed:
												case EQueryType.SyncCheckAnswerOk:
												case EQueryType.SyncCheckAnswerErr:
													{
														allow = true;
														break;
													}
												case EQueryType.SyncCheckQuery:
												case EQueryType.QueryAbort:
													{
														querystorage_seriesinfo = conn.PerformedQueries;
														allow = true;
														tocheck = true;
														break;
													}
												case EQueryType.QueryFinal:
													{
														querystorage_coll = conn.QueryCollectors;
														querystorage_seriesinfo = conn.PerformedQueries;
														storefinished = true;
														break;
													}
												case EQueryType.AnswerFinal:
													{
														querystorage_coll = conn.ResponseCollectors;
														querystorage_seriesinfo = conn.PerformedResponses;
														storefinished = true;
														break;
													}
												default:
													{
														if (conn.LogTransportErrors)
														{
															TcpLog.Write(string.Format("          Unknown packet type: {0}. qn:{1}", querytype, querynum));
														}
														// continue resumes the outer while loop and skips
														// dispatch. The payload was already consumed, so the
														// next read starts at the next header.
														continue;
													}
											}

											if (allow)
											{
												if (tocheck)
												{
													// The Hashtable indexer yields null for an unknown
													// query number, so the check handler may receive a
													// null serinfo.
													CSeriesInfo seriesinfo = (CSeriesInfo)querystorage_seriesinfo[querynum];
													CAsyncThreadParam threadparam = new CAsyncThreadParam
													{
														conn = conn,
														querytype = querytype,
														querynum = querynum,
														iteration = iteration,
														coll = null,
														serinfo = seriesinfo,
														priority = priority,
														archivator = archivator,
														msgtype = msgtype
													};
													if (conn.LogDebug)
													{
														TcpLog.Write(string.Format("    To Check"));
													}
													// Reader runs the handler on this thread, delaying
													// the next socket read until it returns. Async
													// starts a limited thread whose priority is the
													// header's priority byte cast to ThreadPriority.
													// WriterThread passes the start info to the writer
													// thread through its queue. Each later dispatch
													// switch follows the same three-way pattern.
													switch (this.m_SendSyncThreadMode1)
													{
														case ESendSyncThreadMode.Reader:
															{
																this.QueryCheckFunc(new object[] { threadparam });
																break;
															}
														case ESendSyncThreadMode.Async:
															{
																CThreadStartInfo qs = new CThreadStartInfo();
																qs.ModuleLogPoint = "TcpConnectionQuery";
																qs.Name = "TcpConnectionQuery";
																qs.Log = this.m_DoLogThreads;
																qs.InvokerAlternative = new CommonHandler(QueryCheckFunc);
																qs.InvokerParam = new object[] { threadparam };
																qs.Priority = (ThreadPriority)priority;
																StartThreadLimited(qs);
																break;
															}
														case ESendSyncThreadMode.WriterThread:
															{	
																CThreadStartInfo qs = new CThreadStartInfo();
																qs.ModuleLogPoint = "TcpConnectionQuery";
																qs.Name = "TcpConnectionQuery";
																qs.Log = this.m_DoLogThreads;
																qs.InvokerAlternative = new CommonHandler(QueryCheckFunc);
																qs.InvokerParam = new object[] { threadparam };
																qs.Priority = (ThreadPriority)priority;
																lock (writerqueue.SyncRoot)
																{
																	writerqueue.Enqueue(qs);
																	writerevent.Set();
																}
																break;
															}
													}
												}
												else
												{
													CSyncWaiter waiter = null;
													try
													{
														// A sync reply goes to the waiter registered under
														// its query number; the type and payload are stored
														// before SetEvent so the woken side finds them. A
														// missing or disposed waiter means the reply is
														// dropped, and exceptions are only logged so the
														// loop keeps reading.
														waiter = (CSyncWaiter)conn.SyncWaiters[querynum];
														if (waiter != null && !waiter.isDisposed)
														{
															waiter.synctype = querytype;
															waiter.syncdata = PacketData;
															waiter.SetEvent();
															if (conn.LogDebug)
															{
																TcpLog.Write(string.Format("    SyncWaiter.Set [{0}], qn:{1}", Utils.GetWaitHandle(waiter.mresync).ToInt32(), querynum));
															}
														}
													}
													catch(Exception ex)
													{
														if (conn.LogDebug)
														{
															TcpLog.Write(ex.ToString());
														}
													}
												}

											}
											else
											{
												CDataCollector coll = null;
												// Both lookups return null for query numbers not
												// present in their tables.
												coll = (CDataCollector)querystorage_coll[querynum];
												CSeriesInfo seriesinfo = (CSeriesInfo)querystorage_seriesinfo[querynum];

												// A series record exists once this query number was
												// fully assembled earlier, so later packets for it
												// are not collected again.
												bool serperformed = seriesinfo != null;

												if (!storefinished && !serperformed)
												{

													// The first packet of a query number creates its
													// collector, taking packet count, query size,
													// priority and protocol from that packet's header.
													if (coll == null)
													{
														coll = new CDataCollector();
														coll.PacketCount = packetcount;
														coll.QueryNum = querynum;
														coll.QuerySize = querysize;
														coll.QueryPriority = priority;
														coll.TickFirstArrive = tick;
														coll.Proto = proto;

														querystorage_coll[querynum] = coll;
													}

													coll.TickLastArrive = tick;

													CDataPacket pack = new CDataPacket();
													pack.PacketNum = packetnum;
													pack.PacketSize = toread;
													pack.TickArrive = tick;
													pack.QueryNum = querynum;
													pack.Bytes = PacketData;

													// The list keeps every arrival, but completion is
													// judged by the hash keyed on packet number, where a
													// repeated packet replaces its own entry. With
													// packetcount 3, arrivals 0, 1, 1, 2 complete the
													// series on the fourth arrival, not the third.
													coll.Packets.Add(pack);
													coll.PacketsHash[packetnum] = pack;
												}

												if (conn.LogDebug)
												{
													TcpLog.Write(string.Format("          collnull:{0}, hashfull:{1}, islast:{2}, isfinal:{3}, isperf:{4}", coll == null, coll!=null?coll.PacketsHash.Count == coll.PacketCount:false, shorthyphened, storefinished, serperformed));
												}

												CAsyncThreadParam threadparam = new CAsyncThreadParam
												{
													conn = conn,
													querytype = querytype,
													querynum = querynum,
													iteration = iteration,
													coll = coll,
													serinfo = seriesinfo,
													priority = priority,
													archivator = archivator,
													msgtype = msgtype
												};
												// coll is null when no collector exists for the
												// query number. This method creates one only for
												// data packets of a series that has not been
												// performed.
												if (coll == null)
												{
													if (serperformed)
													{													
														// Only a newer iteration re-runs the normal handler.
														// If iterationsync is 1, a packet with iteration 2
														// is dispatched and raises it to 2, and a further
														// packet with iteration 2 is ignored ("Away").
														if (seriesinfo.iterationsync < iteration)
														{
															seriesinfo.iterationsync = iteration;
															if (conn.LogDebug)
															{
																TcpLog.Write(string.Format("    To Normal X"));
															}
															switch (this.m_SendSyncThreadMode1)
															{
																case ESendSyncThreadMode.Reader:
																	{
																		this.QueryNormalFunc(new object[] { threadparam });
																		break;
																	}
																case ESendSyncThreadMode.Async:
																	{
																		CThreadStartInfo qn = new CThreadStartInfo();
																		qn.ModuleLogPoint = "TcpConnectionQuery";
																		qn.Name = "TcpConnectionQuery";
																		qn.Log = this.m_DoLogThreads;
																		qn.InvokerAlternative = new CommonHandler(QueryNormalFunc);
																		qn.InvokerParam = new object[] { threadparam };
																		qn.Priority = (ThreadPriority)priority;
																		StartThreadLimited(qn);
																		break;
																	}
																case ESendSyncThreadMode.WriterThread:
																	{
																		CThreadStartInfo qn = new CThreadStartInfo();
																		qn.ModuleLogPoint = "TcpConnectionQuery";
																		qn.Name = "TcpConnectionQuery";
																		qn.Log = this.m_DoLogThreads;
																		qn.InvokerAlternative = new CommonHandler(QueryNormalFunc);
																		qn.InvokerParam = new object[] { threadparam };
																		qn.Priority = (ThreadPriority)priority;
																		lock (writerqueue.SyncRoot)
																		{
																			writerqueue.Enqueue(qn);
																			writerevent.Set();
																		}
																		break;
																	}
															}
														}
														else
														{
															if (conn.LogDebug)
															{
																TcpLog.Write(string.Format("    Away"));
															}
														}
													}
													else
													{
														// With no collector and no performed record, this
														// can only be a final marker for a series with no
														// collected packets, so it goes to the miss handler.
														if (conn.LogDebug)
														{
															TcpLog.Write(string.Format("    To Misser X"));
														}
														switch (this.m_SendSyncThreadMode1)
														{
															case ESendSyncThreadMode.Reader:
															{	
																this.QueryMissFunc(new object[] { threadparam });
																break;
															}
															case ESendSyncThreadMode.Async:
															{
																CThreadStartInfo qm = new CThreadStartInfo();
																qm.ModuleLogPoint = "TcpConnectionQuery";
																qm.Name = "TcpConnectionQuery";
																qm.Log = this.m_DoLogThreads;
																qm.InvokerAlternative = new CommonHandler(QueryMissFunc);
																qm.InvokerParam = new object[] { threadparam };
																qm.Priority = (ThreadPriority)priority;
																StartThreadLimited(qm);
																break;
															}
															case ESendSyncThreadMode.WriterThread:
															{
																CThreadStartInfo qm = new CThreadStartInfo();
																qm.ModuleLogPoint = "TcpConnectionQuery";
																qm.Name = "TcpConnectionQuery";
																qm.Log = this.m_DoLogThreads;
																qm.InvokerAlternative = new CommonHandler(QueryMissFunc);
																qm.InvokerParam = new object[] { threadparam };
																qm.Priority = (ThreadPriority)priority;
																lock (writerqueue.SyncRoot)
																{
																	writerqueue.Enqueue(qm);
																	writerevent.Set();
																}
																break;
															}
														}
													}
												}

												else if (coll.PacketsHash.Count == coll.PacketCount)
												{
													// All packets are in. The collector is removed and a
													// series record stamped with this tick and iteration
													// marks the query number as performed.
													// QueryPusherFunc then runs on this thread in every
													// dispatch mode.
													querystorage_coll.Remove(querynum);

													seriesinfo = new CSeriesInfo(querynum, tick, iteration);
													querystorage_seriesinfo[querynum] = seriesinfo;

													threadparam.serinfo = seriesinfo;
													QueryPusherFunc(threadparam);

													if (conn.LogDebug)
													{
														TcpLog.Write(string.Format("    To Performer"));
													}
												}
												else
												{
													// Packets are still missing. The miss handler is
													// invoked only when the last-numbered packet or a
													// final marker arrives; intermediate packets simply
													// wait.
													if (storefinished || shorthyphened)
													{
														if (conn.LogDebug)
														{
															TcpLog.Write(string.Format("    To Misser N"));
														}
														switch (this.m_SendSyncThreadMode1)
														{
															case ESendSyncThreadMode.Reader:
															{
																this.QueryMissFunc(new object[] { threadparam });
																break;
															}
															case ESendSyncThreadMode.Async:
															{
																CThreadStartInfo qm = new CThreadStartInfo();
																qm.ModuleLogPoint = "TcpConnectionQuery";
																qm.Name = "TcpConnectionQuery";
																qm.Log = this.m_DoLogThreads;
																qm.InvokerAlternative = new CommonHandler(QueryMissFunc);
																qm.InvokerParam = new object[] { threadparam };
																qm.Priority = (ThreadPriority)priority;
																StartThreadLimited(qm);
																break;
															}
															case ESendSyncThreadMode.WriterThread:
															{
																CThreadStartInfo qm = new CThreadStartInfo();
																qm.ModuleLogPoint = "TcpConnectionQuery";
																qm.Name = "TcpConnectionQuery";
																qm.Log = this.m_DoLogThreads;
																qm.InvokerAlternative = new CommonHandler(QueryMissFunc);
																qm.InvokerParam = new object[] { threadparam };
																qm.Priority = (ThreadPriority)priority;
																lock (writerqueue.SyncRoot)
																{
																	writerqueue.Enqueue(qm);
																	writerevent.Set();
																}
																break;
															}
														}
													}
												}
											
											}

										} // внутри самих данных

									}
									break;
							}

						}

					}
				}
			}
			catch (ObjectDisposedException)
			{
			}
			catch(Exception ex)
			{
				// An ObjectDisposedException ends the loop with no logging or cleanup here. Any
				// other failure is logged, the socket is closed, and isock is cleared so the
				// finally block does not close it a second time. Waiters are then failed with the
				// actual exception.
				if (conn.LogTransportErrors || this.m_LogListener)
				{
					TcpLog.Write(string.Format("{0}. Sock listener exception: {1}", this.m_ConfigS, ex.ToString()));
				}

				if (isock != null)
				{
					tcp.SocketClosing(isock);
					isock = null;
				}

				ClearWaitersOnSocketFinish(conn, ex);
			}
			finally
			{
				if (isock != null)
				{
					tcp.SocketClosing(isock);
					isock = null;
				}


				if (writerqueue != null)
				{
					// The terminating 0 is moved to the head by enqueuing it and rotating the
					// older items behind it. A queue holding a, b becomes a, b, 0, then b, 0, a,
					// and finally 0, a, b.
					lock (writerqueue.SyncRoot)
					{
						// признак завершения (0) перемещается в начало очереди
						int count = writerqueue.Count;
						writerqueue.Enqueue(0); 
						for (int i = 0; i < count; i++)
						{
							writerqueue.Enqueue(writerqueue.Dequeue());
						}
						
						writerevent.Set();
					}
				}

				// The connection is removed from both registries, each under its own SyncRoot
				// lock.
				lock (m_Connections.SyncRoot)
				{
					m_Connections.Remove(conn);
				}

				lock (m_ConnectionsH.SyncRoot)
				{
					m_ConnectionsH.Remove(conn.handle);
				}

				// Pending waiters are failed with ConnectionAborted here, including on the
				// exception path where the catch block already gave them the original exception.
				// Performers are cleared next, and the connection is marked closed last.
				var socketexc = new SocketException((int)SocketError.ConnectionAborted);
				ClearWaitersOnSocketFinish(conn, socketexc);
				ClearPerformersOnSocketFinish(conn);

				if (conn.LogTransport || this.m_LogListener)
				{
					TcpLog.Write(string.Format("{0}. Connection! Finished. Sock listener thread stopped", this.m_ConfigS));
				}

				conn.MakeSocketClosed();

			} // try .. finally


		}

		#endregion

	}
}
