/*
 * Runs one listener thread over a shared group of accepted sockets. Each pass of an endless loop
 * may purge stale reassembly state, copies the socket list under its lock, waits up to half a
 * second in Socket.Select, and drains each readable socket into a per-socket queue that
 * CheckPacket splits into 40-byte headers and bodies. Each packet is routed by its query type to a
 * sync waiter, to a check handler, or to a collector that gathers a numbered series. Handlers run
 * inline, on a new thread, or through a writer-thread queue, as m_SendSyncThreadModeN selects; on
 * exit the thread deregisters itself and signals that queue.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Tcp.Binary;
using CThreadStartInfo = lanvaria.Service.ResourceCounter.CThreadStartInfo;

namespace lanvaria.Tcp
{
	public partial class TcpSocketProtocol
	{
        /// <summary>
        /// Thread body for one multi-socket listener. param[0] is expected to be a
        /// MultiSockThreadInfo that carries the endpoint, the port and the three shared tables. The
        /// method returns when a pass finds no sockets, when the shared list is null after a select
        /// failure, or when an exception escapes the loop, and the finally block runs on each of
        /// these exits.
        /// </summary>
        private void SockListenerFunc2(object[] param)
		{
            // sockinfo is also the item this thread removes from its endpoint's list in
            // m_MultiThreads when it stops, so the same instance must stay registered there while
            // the thread runs.
            MultiSockThreadInfo sockinfo = param[0] as MultiSockThreadInfo;
			// Assigned only once the try block starts; the finally block uses it as the key into
			// m_MultiThreads.
			IPEndPoint listenerendpoint = null;
			// Listener tracing, including every timing warning below, depends on m_LogListener;
			// per-packet detail depends on the separate debug flags.
			if (m_LogListener)
			{
				lanvaria.LogServer.TcpLog.Write(string.Format("Started multisock listener thread on ep {0}", sockinfo.endpoint));
			}            
			// Queue and event shared with the writer thread. Both stay null unless writer-thread
			// mode is active, and the finally block checks for null before it signals.
			Queue 
				sendqueuesync = null;
			ManualResetEvent 
				mresetsync = null;
			// In writer-thread mode one dedicated writer is started per listener. Packet handlers
			// are later enqueued as CThreadStartInfo objects, and the event is set to wake the
			// writer.
			if (m_SendSyncThreadModeN == ESendSyncThreadMode.WriterThread)
			{
				if (m_LogListener)
				{
					lanvaria.LogServer.TcpLog.Write("Starting writer thread...");
				}
				// Created only in this branch, so a non-null queue in the finally block means a
				// writer thread was started.
				sendqueuesync = new Queue();
				mresetsync = lanvaria.Service.ResourceCounter.CreateEvent(false);
                CThreadStartInfo syncstartinfo = new CThreadStartInfo();
                syncstartinfo.ModuleLogPoint = "TcpConnection";
                syncstartinfo.Name = "OktcpWriter";
                syncstartinfo.Log = m_DoLogThreads;
                // The writer runs SockWriterSyncFunc through CommonHandler, receiving the
                // InvokerParam array below as its object[] argument.
                syncstartinfo.InvokerAlternative = new CommonHandler(SockWriterSyncFunc);
                // The writer gets the same queue and event instances this listener enqueues into,
                // plus the debug-log flag.
                syncstartinfo.InvokerParam = new object[] { sendqueuesync, mresetsync, m_LogDebug };
                // The writer runs at the Highest level, while per-query threads take their level
                // from the priority byte of each packet header.
                syncstartinfo.Priority = ThreadPriority.Highest;
                StartThreadLimited(syncstartinfo);
			}
			try
			{
				ArrayList
					socksXX = sockinfo.socksXX;
				Hashtable
					connsXX = sockinfo.connsXX;
				Hashtable
					datasXX = sockinfo.datasXX;
				int
					current_port = sockinfo.port;
				listenerendpoint = sockinfo.endpoint;
				// One uninitialised connection object is created up front and handed to every
				// SockFinal, SockCatch and FilterSocketsOnMultiThread call made by this thread.
				TcpConnection 
					temp_conn_noinit = new TcpConnection();
				// All tick fields are uint so differences such as ticknow - cleartick stay correct
				// across the wrap of Environment.TickCount: with cleartick 4294967291 and ticknow
				// 5 the difference is 10. cnt_bytes and cnt_packs run for the thread's whole life,
				// while the other cnt_ fields are reset each pass.
				uint 
					cleartick = 0,
					loginfotick = 0,
					logtick = 0,
					cnt_readcycle = 0,
					cnt_Header = 0,
					cnt_readbytes = 0,
					cnt_Packet = 0,
					infologtick = 0,
					cnt_bytes = 0,
					cnt_packs = 0;
				while (true)
				{
					// Casting the signed tick count to uint keeps every later subtraction in
					// unsigned arithmetic, so a negative TickCount becomes a large value rather
					// than breaking the comparisons.
					uint 
						ticknow = (uint)Environment.TickCount;
					if (m_LogListener) 
					{
						uint 
							difftick = ticknow - loginfotick;
						// loginfotick is 0 before the first pass, so no warning fires then.
						// Afterwards a gap over 1000 ms between pass starts is logged with the
						// previous pass's read, header and packet counters, which are reset just
						// below.
						if (difftick > 1000 && loginfotick != 0)
						{
							lanvaria.LogServer.TcpLog.Write(string.Format("WARNING! MultiSock listener thread cycle iteration lasted {0} ms. ReadCnt {1}. Parts {2}. Packs {3}", difftick, cnt_readcycle, cnt_Header, cnt_Packet));
						}
						loginfotick = ticknow;
						// logtick marks the start of the timed section; the clear, list-copy and
						// select warnings below each measure from it and then move it forward.
						logtick = ticknow;
					}
					// Per-pass counters restart here, after the slow-pass warning has reported the
					// previous pass's values.
					cnt_readcycle = 0;
					cnt_Header = 0;
					cnt_readbytes = 0;
					cnt_Packet = 0;
					// Cleanup runs when more than m_ClearTimeout ms have passed since the last
					// one. Because cleartick starts at 0, the first pass runs it unless the tick
					// count is still at or below the timeout.
					if ((ticknow - cleartick) > m_ClearTimeout)
					{
						cleartick = ticknow;
						if (m_LogDebug)
						{
							lanvaria.LogServer.TcpLog.Write(string.Format("-> Checking old series... sockcount:{0}", socksXX.Count));
						}
						// Walks the shared socket list by index without taking its lock; entries
						// that are not sockets, or have no connection in connsXX, are skipped.
						for (int sock_i = 0; sock_i < socksXX.Count; sock_i++)
						{
							Socket
								checksocktogc = socksXX[sock_i] as Socket;
							if (checksocktogc != null)
							{
								// connsXX and datasXX are keyed by the socket handle truncated to
								// int, the same key the read path below uses.
								COkTcpConnection
									checkconngc = connsXX[checksocktogc.Handle.ToInt32()] as COkTcpConnection;
								if (checkconngc != null)
								{
									if (m_LogDebug)
									{
										lanvaria.LogServer.TcpLog.Write(string.Format("---- Checking old collectors... querycount:{0}, responsecount:{1}", checkconngc.QueryCollectors.Count, checkconngc.ResponseCollectors.Count));
									}
									else if (m_LogListener)
									{
										// Outside debug logging, collector counts are reported
										// only when either table holds more than 10000 entries.
										if (checkconngc.QueryCollectors.Count > 10000 || checkconngc.ResponseCollectors.Count > 10000)
										{
											lanvaria.LogServer.TcpLog.Write(string.Format("---- Too much old collectors... querycount:{0}, responsecount:{1}", checkconngc.QueryCollectors.Count, checkconngc.ResponseCollectors.Count));
										}
									}
									DictionaryEntry[] 
										arr_Q = null;
									// Entries are copied into an array first because removing keys
									// from a Hashtable while enumerating it throws; scanning the
									// copy lets each stale key be removed from the live table
									// during the loop.
									arr_Q = new DictionaryEntry[checkconngc.QueryCollectors.Count];
									checkconngc.QueryCollectors.CopyTo(arr_Q, 0);
									for (int j = 0; j < arr_Q.Length; j++)
									{
										DictionaryEntry
											curr_dic = arr_Q[j];
										CDataCollector
											backdata = curr_dic.Value as CDataCollector;
										uint
											difftick = ticknow - backdata.TickLastArrive;
										// A partly assembled collector is dropped when its last
										// packet arrived more than m_HangLifeSpan ms ago. For
										// example, with a span of 30000, a last arrival at tick
										// 100000 and ticknow 130500, the difference 30500 exceeds
										// it and the collector is removed.
										if (difftick > m_HangLifeSpan)
										{
											checkconngc.QueryCollectors.Remove(curr_dic.Key);
										}
									}
									// The same array variable is reused for the response
									// collectors, which age out by the same rule.
									arr_Q = new DictionaryEntry[checkconngc.ResponseCollectors.Count];
									checkconngc.ResponseCollectors.CopyTo(arr_Q, 0);
									for (int j = 0; j < arr_Q.Length; j++)
									{
										DictionaryEntry
											curr_dic = arr_Q[j];
										CDataCollector
											backdata = curr_dic.Value as CDataCollector;
										uint
											difftick = ticknow - backdata.TickLastArrive;
										if (difftick > m_HangLifeSpan)
										{
											checkconngc.ResponseCollectors.Remove(curr_dic.Key);
										}
									}
									if (m_LogDebug)
									{
										lanvaria.LogServer.TcpLog.Write(string.Format("---- Checking old performed... querycount:{0}, responsecount:{1}", checkconngc.PerformedQueries.Count, checkconngc.PerformedResponses.Count));
									}
									else if (m_LogListener)
									{
										if (checkconngc.PerformedQueries.Count > 10000 || checkconngc.PerformedResponses.Count > 10000)
										{
											lanvaria.LogServer.TcpLog.Write(string.Format("---- Too much old performed... querycount:{0}, responsecount:{1}", checkconngc.PerformedQueries.Count, checkconngc.PerformedResponses.Count));
										}
									}
									// Completed-series records let later packets of a delivered
									// query be recognised by the isPreperformed check below. They
									// are removed only when no query is in process for them and
									// their last ping is older than m_PerformedLifeSpan.
									arr_Q = new DictionaryEntry[checkconngc.PerformedQueries.Count];
									checkconngc.PerformedQueries.CopyTo(arr_Q, 0);
									for (int j = 0; j < arr_Q.Length; j++)
									{
										DictionaryEntry
											curr_dic = arr_Q[j];
										CSeriesInfo
											backdata = curr_dic.Value as CSeriesInfo;
										// Records still marked as in process are kept however old
										// they are.
										if (backdata.queryinprocess == false)
										{
											uint
												difftick = ticknow - backdata.ticklastping;
											if (difftick > m_PerformedLifeSpan)
											{
												// Hashtable keys are boxed; the key is unboxed as
												// long, which matches the long querynumber used when
												// the record was stored.
												long 
													key = (long)curr_dic.Key;
												checkconngc.PerformedQueries.Remove(key);
											}
										}
									}
									arr_Q = new DictionaryEntry[checkconngc.PerformedResponses.Count];
									checkconngc.PerformedResponses.CopyTo(arr_Q, 0);
									for (int j = 0; j < arr_Q.Length; j++)
									{
										DictionaryEntry
											curr_dic = arr_Q[j];
										CSeriesInfo
											backdata = curr_dic.Value as CSeriesInfo;
										if (backdata.queryinprocess == false)
										{
											uint
												difftick = ticknow - backdata.ticklastping;
											if (difftick > m_PerformedLifeSpan)
											{
												long 
													key = (long)curr_dic.Key;
												checkconngc.PerformedResponses.Remove(key);
											}
										}
									}
								}
							}
						}
						if (m_LogDebug)
						{
							lanvaria.LogServer.TcpLog.Write("<- Old series checked");
						}
						// Warns when the cleanup pass took more than 500 ms, then restarts the
						// timed section.
						if (m_LogListener) 
						{
							uint 
								ticknow1 = (uint)Environment.TickCount,
								difftick1 = ticknow1 - logtick;
							if (difftick1 > 500)
							{
								lanvaria.LogServer.TcpLog.Write(string.Format("WARNING! MultiSock listener thread clear operation lasted {0} ms", difftick1));
							}
							logtick = ticknow1;
						}
					}
					// A fresh copy is built every pass because Socket.Select removes non-readable
					// sockets from the list it is given; passing socksXX itself would strip the
					// shared list.
					ArrayList
						conn_socks_checkRead = new ArrayList();
					// The copy is taken under the list's SyncRoot, so other threads adding or
					// removing sockets under the same lock cannot change it mid-copy.
					lock (socksXX.SyncRoot)
					{
						for (int i = 0; i < socksXX.Count; i++)
						{
							Socket
								currconn_check = socksXX[i] as Socket;
							conn_socks_checkRead.Add(currconn_check);
						}
					}
					// Warns if copying the socket list, including any wait for its lock, took over
					// 200 ms.
					if (m_LogListener)
					{
						uint 
							ticknow1 = (uint)Environment.TickCount,
							difftick1 = ticknow1 - logtick;
						if (difftick1 > 200)
						{
							lanvaria.LogServer.TcpLog.Write(string.Format("WARNING! MultiSock listener thread createlist operation lasted {0} ms", difftick1));
						}
						logtick = ticknow1;
					}
					// An empty group ends the thread; the finally block then deregisters it and
					// signals the writer.
					if (conn_socks_checkRead.Count == 0)
					{
						if (m_LogListener)
						{
							lanvaria.LogServer.TcpLog.Write("MultiSock listener found 0 socks. Exit");
						}
						return;
					}
					uint
						infotick = ticknow;
					// Emits a summary at most once per 300000 ms (five minutes) with the lifetime
					// byte and packet totals. infologtick starts at 0, so the first pass logs once
					// the tick count exceeds that interval.
					if (infotick - infologtick > 300000)
					{
						infologtick = infotick;
						lanvaria.LogServer.TcpLog.Write(string.Format("MultiSock info. Socks: {0}, Bytes: {1}, Packs: {2}", conn_socks_checkRead.Count,  cnt_bytes, cnt_packs));
					}
					try
					{
						// Waits at most 500000 microseconds, half a second, for any socket to
						// become readable. On return the list holds only the readable sockets, or
						// none on timeout, in which case the loop below does nothing.
						Socket.Select(conn_socks_checkRead, null, null, 500000);
						if (m_LogListener) 
						{
							uint 
								ticknow1 = (uint)Environment.TickCount,
								difftick1 = ticknow1 - logtick;
							// Select may wait the full 500 ms, so only sections above 600 ms are
							// flagged.
							if (difftick1 > 600)
							{
								lanvaria.LogServer.TcpLog.Write(string.Format("WARNING! MultiSock listener thread select operation lasted {0} ms", difftick1));
							}
							logtick = ticknow1;
						}
						// Number of sockets Select reported readable in this pass.
						cnt_readcycle = (uint)conn_socks_checkRead.Count;
						for (int i = 0; i < conn_socks_checkRead.Count; i++)
						{
							Socket 
								currconn = null;
							COkTcpConnection
								currconnX = null;
							Queue 
								currdataX = null;
							try
							{
								currconn = conn_socks_checkRead[i] as Socket;
								// The handle key selects both this socket's connection object and
								// its pending-data queue.
								int
									hashInd = currconn.Handle.ToInt32();
								currconnX = connsXX[hashInd] as COkTcpConnection;
								currdataX = datasXX[hashInd] as Queue;
								// A socket missing from either table cannot be read into; the
								// shared tables are handed to FilterSocketsOnMultiThread and this
								// socket is skipped for the pass.
								if (currconnX == null || currdataX == null)
								{
									FilterSocketsOnMultiThread(temp_conn_noinit, socksXX, connsXX, datasXX);
									continue;
								}
								bool
									keepUsingSocket = true;
								{
									if (keepUsingSocket)
									{
										int
											avalLen = currconn.Available;
										// The buffer is sized to what the socket reports as
										// available. When that is 0 the buffer is empty, Receive
										// returns 0 and the socket is finalised just like a closed
										// connection.
										byte[]
											byteBuf = new byte[avalLen];
										// Receive returns the number of bytes copied, which can be
										// less than the buffer length.
										int
											rCount = currconn.Receive(byteBuf);
										cnt_readbytes += (uint)rCount;
										cnt_bytes += (uint)rCount;
										// A zero-byte receive is treated as the peer closing the
										// connection: SockFinal gets the socket, its connection
										// and the shared tables.
										if (rCount == 0)
										{
											if (currconnX.LogDebug)
											{
												lanvaria.LogServer.TcpLog.Write("@<--- 0 received");
											}
											SockFinal(currconn, currconnX, temp_conn_noinit, socksXX, connsXX, datasXX);
										}
										else
										{
											if (currconnX.LogDebug)
											{
												lanvaria.LogServer.TcpLog.Write(string.Format("            read cycle. read:{0}", rCount));
											}
											// Receive may return fewer bytes than Available
											// reported; the buffer is then trimmed so the queued
											// chunk holds only real data. For example, 100
											// available and 60 read gives a 60-byte copy.
											if (rCount < avalLen)
											{
												byte[]
													redBuf = new byte[rCount];
												Array.Copy(byteBuf, 0, redBuf, 0, rCount);
												byteBuf = redBuf;
											}
											// Raw chunks accumulate in the per-socket queue; the
											// loop below asks CheckPacket for packets until it
											// reports no complete header or the queue empties.
											currdataX.Enqueue(new CPartialData(byteBuf));
											// internal_CurrentDataLen tracks the bytes held in the
											// queue and is reduced when a chunk is discarded
											// below.
											currconnX.internal_CurrentDataLen += byteBuf.Length;
											// Extracts as many packets as the queued data allows.
											// A plain break leaves the switch and tries again,
											// continue inside the Ready case also moves on to the
											// next extraction, and goto break2 abandons this
											// socket until it is readable again.
											while (currdataX.Count > 0)
											{
												byte[]
													packetHeader = null,
													packetBody = null;
												// CheckPacket fills packetHeader and packetBody
												// through ref parameters; every attempt, whatever
												// its result, is counted in cnt_Header.
												EPacketReceiveMode
													packetType = CheckPacket(currconnX, currdataX, ref packetHeader, ref packetBody);
												cnt_Header += 1;
												switch (packetType)
												{
													// Not enough data for a header yet: extraction stops
													// and the queued bytes wait for the next read.
													case EPacketReceiveMode.NoHeader:
														currconnX.WaitPacketLen = 0;
														goto break2;
													// For a bad header the oldest queued chunk is
													// discarded, its length is subtracted from the
													// tracked total, and extraction is retried on what
													// remains.
													case EPacketReceiveMode.WrongHeader:
														currconnX.WaitPacketLen = 0;
														CPartialData
															stored = currdataX.Dequeue() as CPartialData;
														currconnX.internal_CurrentDataLen -= stored.data.Length;
														break;
													// A whole packet is available; both the lifetime and
													// the per-pass packet counters are increased before
													// the header is decoded.
													case EPacketReceiveMode.Ready:
														currconnX.WaitPacketLen = 0;
														cnt_packs += 1;
														cnt_Packet += 1;
														//receive all pkt
														//reading header
														{
															byte[]
																headerBytes = packetHeader;
															// Header layout, read in host byte order by
															// BitConverter: offset 0 protocol id (2 bytes), 2
															// packet size, 6 packet index, 10 packet count, 14
															// query size (4 bytes each), 18 query number (8
															// bytes), single bytes at 26 to 31 for type,
															// priority, iteration, archive flag, message type
															// and packet id, a 4-byte field at 32, and the
															// stored checksum at 36.
															short
																protocol_id = BitConverter.ToInt16(headerBytes, 0);
															int
																packet_size = BitConverter.ToInt32(headerBytes, 2),
																packet_num = BitConverter.ToInt32(headerBytes, 6),
																packets = BitConverter.ToInt32(headerBytes, 10),
																querysize = BitConverter.ToInt32(headerBytes, 14);
															// The unsigned 64-bit query number is reinterpreted
															// as long; values above long.MaxValue become
															// negative but still map one to one onto keys.
															long
																querynumber = (long)BitConverter.ToUInt64(headerBytes, 18);
															// The type byte is cast without a range check;
															// values with no named member fall to the default
															// case of the routing switch below.
															EQueryType
																querytype = (EQueryType)headerBytes[26];
															byte
																querypriority = headerBytes[27];
															// iteration is a single byte widened to int, so it
															// ranges 0 to 255 and is compared with
															// CSeriesInfo.iterationsync further down.
															int
																iteration = headerBytes[28];
															byte
																queryarchivate = headerBytes[29];
															ETcpMsgType
																msgtype = (ETcpMsgType)headerBytes[30];
															byte
																pkt_id = headerBytes[31];
															int
																fill_pkt_1 = BitConverter.ToInt32(headerBytes, 32);
															uint
																headerCheckSum = BitConverter.ToUInt32(headerBytes, 36);
															uint
																bodyCheckSum = 0;
															// The check code is computed over the first 36
															// header bytes, those before the stored checksum:
															// protocol 8793 takes the first four bytes of an MD5
															// digest, any other value uses CRC32. On this path
															// the result only goes into the debug log.
															switch (protocol_id)
															{
																case 8793:
																	byte[]
																		headerMD5 = Crypt.GetMD5Bytes(headerBytes, 0, 36);
																	bodyCheckSum = BitConverter.ToUInt32(headerMD5, 0);
																	break;
																default:
																	bodyCheckSum = Crypt.GetCRC32(headerBytes, 0, 36);
																	break;
															}
															// Body length excludes the 40-byte header, e.g.
															// packet_size 1064 gives 1024. toRead only feeds the
															// debug log here.
															int
																realPacketLen = packet_size - 40,
																toRead = realPacketLen;
															// One tick value stamps the collector, the packet
															// entry and any new series record for this packet.
															uint
																tickpacket = (uint)Environment.TickCount;
															if (currconnX.LogDebug)
															{
																lanvaria.LogServer.TcpLog.Write(string.Format("        @<--- Pack received. proto:{0}, qn:{1}, type:{2}, qsize:{3}, pack:{4}, psize:{5}, packs:{6}. Available:{7}, toread:{8}. CheckSum:{9}, CheckCode:{10}", protocol_id, querynumber, querytype, querysize, packet_num, packet_size, packets, avalLen, toRead, headerCheckSum, bodyCheckSum));
															}

															// The switch picks the per-connection tables a
															// packet belongs to, and flags for how it is
															// handled: queries and their finals use the query
															// tables, answers and their finals the response
															// tables.
															Hashtable
																usecollectors = null,
																useperformed = null;
															bool
																isUnknownCollector = false,
																isCheck = false,
																isFinal = false,
																isPerformed = false;
															switch (querytype)
															{
																case EQueryType.Method:
																case EQueryType.Get:
																case EQueryType.Set:
																case EQueryType.MethodOneWay:
																	usecollectors = currconnX.QueryCollectors;
																	useperformed = currconnX.PerformedQueries;
																	// isPerformed marks the last packet of a series by
																	// index; with packets 4, the packet numbered 3 sets
																	// it.
																	isPerformed = packet_num == (packets - 1);
																	break;
																case EQueryType.Answer:
																	usecollectors = currconnX.ResponseCollectors;
																	useperformed = currconnX.PerformedResponses;
																	isPerformed = packet_num == (packets - 1);
																	break;
																// Sync packets bypass the collectors entirely and go
																// to a waiter registered under the query number.
																case EQueryType.SyncQueryNormal:
																case EQueryType.SyncQueryMissed:
																case EQueryType.SyncAnswerNormal:
																case EQueryType.SyncAnswerMissed:
																case EQueryType.SyncCheckAnswerOk:
																case EQueryType.SyncCheckAnswerErr:
																	isUnknownCollector = true;
																	break;
																// Check and abort packets look up the
																// completed-query record and go to QueryCheckFunc.
																case EQueryType.SyncCheckQuery:
																case EQueryType.QueryAbort:
																	useperformed = currconnX.PerformedQueries;
																	isUnknownCollector = true;
																	isCheck = true;
																	break;
																// A final packet adds no data to a collector; it
																// only triggers the completeness check on whatever
																// was already collected.
																case EQueryType.QueryFinal:
																	usecollectors = currconnX.QueryCollectors;
																	useperformed = currconnX.PerformedQueries;
																	isFinal = true;
																	break;
																case EQueryType.AnswerFinal:
																	usecollectors = currconnX.ResponseCollectors;
																	useperformed = currconnX.PerformedResponses;
																	isFinal = true;
																	break;
																// An unrecognised type is logged and skipped;
																// continue resumes the extraction loop with the next
																// queued packet.
																default:
																	if (currconnX.LogTransportErrors)
																	{
																		lanvaria.LogServer.TcpLog.Write(string.Format("          Unknown packet type: {0}. qn:{1}", querytype, querynumber));
																	}
																	continue;
															}
															// checkPacketData is the body returned by
															// CheckPacket; it becomes either the stored packet
															// bytes or the sync waiter's payload.
															byte[]
																checkPacketData = packetBody;
															// Sync and check packets are fully handled in this
															// block and never reach the collector code below.
															if (isUnknownCollector)
															{
																if (isCheck)
																{
																	// checkseries is null when no completed record
																	// exists for this query number; it is passed on as
																	// it is.
																	CSeriesInfo
																		checkseries = useperformed[querynumber] as CSeriesInfo;
																	CAsyncThreadParam
																		checkparam = new CAsyncThreadParam();
                                                                    checkparam.conn = currconnX;
																	checkparam.querytype = querytype;
																	checkparam.querynum = querynumber;
																	checkparam.iteration = iteration;
																	checkparam.coll = null;
																	checkparam.serinfo = checkseries;
																	checkparam.priority = querypriority;
																	checkparam.archivator = queryarchivate;
																	checkparam.msgtype = msgtype;
																	if (currconnX.LogDebug)
																	{
																		lanvaria.LogServer.TcpLog.Write("    To Check");
																	}
																	// The three-way dispatch used for every handler:
																	// Reader calls it on this thread, so reading waits
																	// until it returns; Async starts a new thread
																	// through StartThreadLimited; WriterThread enqueues
																	// the start info for the writer thread and sets the
																	// event.
																	switch (m_SendSyncThreadModeN)
																	{
																		case ESendSyncThreadMode.Reader:
																			QueryCheckFunc(new object[] { checkparam });
																			break;
																		case ESendSyncThreadMode.Async:
                                                                            CThreadStartInfo async_checkstartinfo = new CThreadStartInfo();
                                                                            async_checkstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                            async_checkstartinfo.Name = "TcpConnectionQuery";
                                                                            async_checkstartinfo.Log = m_DoLogThreads;
                                                                            async_checkstartinfo.InvokerAlternative = new CommonHandler(QueryCheckFunc);
                                                                            async_checkstartinfo.InvokerParam = new object[] { checkparam };
                                                                            // The header's priority byte is cast straight to
                                                                            // ThreadPriority, whose defined values run from
                                                                            // Lowest (0) to Highest (4).
                                                                            async_checkstartinfo.Priority = (ThreadPriority)querypriority;
                                                                            StartThreadLimited(async_checkstartinfo);
																			break;
																		case ESendSyncThreadMode.WriterThread:
                                                                            CThreadStartInfo sync_checkstartinfo = new CThreadStartInfo();
                                                                            sync_checkstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                            sync_checkstartinfo.Name = "TcpConnectionQuery";
                                                                            sync_checkstartinfo.Log = m_DoLogThreads;
                                                                            sync_checkstartinfo.InvokerAlternative = new CommonHandler(QueryCheckFunc);
                                                                            sync_checkstartinfo.InvokerParam = new object[] { checkparam };
                                                                            sync_checkstartinfo.Priority = (ThreadPriority)querypriority;
                                                                            // Enqueue and Set happen under the queue's SyncRoot,
                                                                            // the same lock the finally block takes when it
                                                                            // inserts its stop marker.
                                                                            lock (sendqueuesync.SyncRoot)
																			{
                                                                                sendqueuesync.Enqueue(sync_checkstartinfo);
																				mresetsync.Set();
																			}
																			break;
																	}
																}
																else
																{
																	try
																	{
																		// A sync reply fills the waiter's type and data
																		// fields before setting its event, so the woken
																		// thread finds the payload in place. A missing or
																		// disposed waiter makes the packet be dropped.
																		CSyncWaiter
																			wait = currconnX.SyncWaiters[querynumber] as CSyncWaiter;
																		if (wait == null || wait.isDisposed)
																		{
																			continue;
																		}
																		wait.synctype = querytype;
																		wait.syncdata = checkPacketData;
																		wait.SetEvent();
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write(string.Format("    SyncWaiter.Set [{0}], qn:{1}", Utils.GetWaitHandle(wait.mresync).ToInt32(), querynumber));
																		}
																	}
																	catch (Exception ex)
																	{
																		// Failures while signalling a waiter are logged only
																		// in debug mode and do not close the connection.
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write(ex.ToString());
																		}
																	}
																}
																// Sync and check packets are finished at this point;
																// continue moves to the next queued packet without
																// touching any collector.
																continue;
															}
															CDataCollector
																collectorused = null;
															// collectorused is the in-progress series for this
															// query number, perfused the completed record if the
															// series was already delivered.
															collectorused = usecollectors[querynumber] as CDataCollector;
															CSeriesInfo
																perfused = useperformed[querynumber] as CSeriesInfo;
															// A completed record means the query number was
															// already delivered, so its packets are not
															// collected again.
															bool isPreperformed = perfused != null;
															// Only data packets of a series not yet completed
															// are stored. The collector is created on the first
															// packet seen and takes the series' packet count,
															// size, priority and protocol from that packet's
															// header.
															if (!isFinal && !isPreperformed)
															{
																if (collectorused == null)
																{
																	collectorused = new CDataCollector();
																	collectorused.PacketCount = packets;
																	collectorused.QueryNum = querynumber;
																	collectorused.QuerySize = querysize;
																	collectorused.QueryPriority = querypriority;
																	collectorused.TickFirstArrive = tickpacket;
																	collectorused.Proto = protocol_id;
																	usecollectors[querynumber] = collectorused;
																}
																// TickLastArrive is refreshed on every stored
																// packet; the periodic cleanup ages collectors
																// against m_HangLifeSpan by this value.
																collectorused.TickLastArrive = tickpacket;

																CDataPacket
																	oneitem = new CDataPacket();
																oneitem.PacketNum = packet_num;
																oneitem.PacketSize = realPacketLen;
																oneitem.TickArrive = tickpacket;
																oneitem.QueryNum = querynumber;
																oneitem.Bytes = checkPacketData;
																// The packet is appended to Packets and indexed by
																// number in PacketsHash. A repeated number replaces
																// the hash entry but is appended again, so numbers
																// 0, 1, 1 give a list of 3 and a hash count of 2.
																collectorused.Packets.Add(oneitem);
																collectorused.PacketsHash[packet_num] = oneitem;
															}
															if (currconnX.LogDebug)
															{
																lanvaria.LogServer.TcpLog.Write(string.Format("          collnull:{0}, hashfull:{1}, islast:{2}, isfinal:{3}, isperf:{4}", collectorused == null ? true : false, collectorused != null ? (collectorused.PacketsHash.Count == collectorused.PacketCount) : false, isPerformed, isFinal, isPreperformed));
															}
															// One parameter object carries the connection, the
															// header fields, the collector and the series record
															// to whichever handler runs next.
															CAsyncThreadParam
																sendparam = new CAsyncThreadParam();
                                                            sendparam.conn = currconnX;
															sendparam.querytype = querytype;
															sendparam.querynum = querynumber;
															sendparam.iteration = iteration;
															sendparam.coll = collectorused;
															sendparam.serinfo = perfused;
															sendparam.priority = querypriority;
															sendparam.archivator = queryarchivate;
															sendparam.msgtype = msgtype;
															// No collector here means either the series was
															// already completed, or a final packet arrived for a
															// query that has nothing collected.
															if (collectorused == null)
															{
																// For a completed series only a newer iteration is
																// acted on: iterationsync records the highest seen,
																// so iteration 2 after 1 runs QueryNormalFunc once,
																// and a repeat of 2 is only logged as Away.
																if (isPreperformed)
																{
																	//just filling packet hash
																	if (perfused.iterationsync < iteration)
																	{
																		perfused.iterationsync = iteration;
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write("    To Normal X");
																		}
																		switch (m_SendSyncThreadModeN)
																		{
																			case ESendSyncThreadMode.Reader:
																				QueryNormalFunc(new object[] { sendparam });
																				break;
																			case ESendSyncThreadMode.Async:
                                                                                CThreadStartInfo async_normalstartinfo = new CThreadStartInfo();
                                                                                async_normalstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                                async_normalstartinfo.Name = "TcpConnectionQuery";
                                                                                async_normalstartinfo.Log = m_DoLogThreads;
                                                                                async_normalstartinfo.InvokerAlternative = new CommonHandler(QueryNormalFunc);
                                                                                async_normalstartinfo.InvokerParam = new object[] { sendparam };
                                                                                async_normalstartinfo.Priority = (ThreadPriority)querypriority;
                                                                                StartThreadLimited(async_normalstartinfo);
																				break;
																			case ESendSyncThreadMode.WriterThread:
                                                                                CThreadStartInfo sync_normalstartinfo = new CThreadStartInfo();
                                                                                sync_normalstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                                sync_normalstartinfo.Name = "TcpConnectionQuery";
                                                                                sync_normalstartinfo.Log = m_DoLogThreads;
                                                                                sync_normalstartinfo.InvokerAlternative = new CommonHandler(QueryNormalFunc);
                                                                                sync_normalstartinfo.InvokerParam = new object[] { sendparam };
                                                                                sync_normalstartinfo.Priority = (ThreadPriority)querypriority;
                                                                                lock (sendqueuesync.SyncRoot)
																				{
                                                                                    sendqueuesync.Enqueue(sync_normalstartinfo);
																					mresetsync.Set();
																				}
																				break;
																		}
																	}
																	else
																	{
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write("    Away");
																		}
																	}
																}
																else
																{
																	//new series but nonfull
																	if (currconnX.LogDebug)
																	{
																		lanvaria.LogServer.TcpLog.Write("    To Misser X");
																	}
																	// Reached only for a final packet with neither a
																	// collector nor a completed record, so the whole
																	// series is handed to QueryMissFunc.
																	switch (m_SendSyncThreadModeN)
																	{
																		case ESendSyncThreadMode.Reader:
																			QueryMissFunc(new object[] { sendparam });
																			break;
																		case ESendSyncThreadMode.Async:
                                                                            CThreadStartInfo async_missstartinfo = new CThreadStartInfo();
                                                                            async_missstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                            async_missstartinfo.Name = "TcpConnectionQuery";
                                                                            async_missstartinfo.Log = m_DoLogThreads;
                                                                            async_missstartinfo.InvokerAlternative = new CommonHandler(QueryMissFunc);
                                                                            async_missstartinfo.InvokerParam = new object[] { sendparam };
                                                                            async_missstartinfo.Priority = (ThreadPriority)querypriority;
                                                                            StartThreadLimited(async_missstartinfo);
																			break;
																		case ESendSyncThreadMode.WriterThread:
                                                                            CThreadStartInfo sync_missstartinfo = new CThreadStartInfo();
                                                                            sync_missstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                            sync_missstartinfo.Name = "TcpConnectionQuery";
                                                                            sync_missstartinfo.Log = m_DoLogThreads;
                                                                            sync_missstartinfo.InvokerAlternative = new CommonHandler(QueryMissFunc);
                                                                            sync_missstartinfo.InvokerParam = new object[] { sendparam };
                                                                            sync_missstartinfo.Priority = (ThreadPriority)querypriority;
                                                                            lock (sendqueuesync.SyncRoot)
																			{
                                                                                sendqueuesync.Enqueue(sync_missstartinfo);
																				mresetsync.Set();
																			}
																			break;
																	}
																}
															}
															else
															{
																// The series is complete when the number of distinct
																// packet numbers equals the count taken from its
																// first header. The collector is then removed, a
																// completed-series record replaces it in the
																// performed table, and QueryPusherFunc is called
																// directly on this thread in every dispatch mode.
																if (collectorused.PacketsHash.Count == collectorused.PacketCount)
																{
																	//full pkt
																	usecollectors.Remove(querynumber);
																	// The new record starts with this packet's tick and
																	// iteration; later packets for the same query then
																	// take the isPreperformed path.
																	perfused = new CSeriesInfo(querynumber, tickpacket, iteration);
																	useperformed[querynumber] = perfused;
																	sendparam.serinfo = perfused;
																	// QueryPusherFunc receives the record through
																	// sendparam.serinfo, which was still null when
																	// sendparam was built for this new series.
																	QueryPusherFunc(sendparam);
																	if (currconnX.LogDebug)
																	{
																		lanvaria.LogServer.TcpLog.Write("    To Performer");
																	}
																}
																else
																{
																	// An incomplete series goes to QueryMissFunc only on
																	// its last-numbered packet or on a final packet;
																	// earlier packets just wait for more data.
																	if (isFinal || isPerformed)
																	{
																		//lost not full pkt
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write("    To Misser N");
																		}
																		switch (m_SendSyncThreadModeN)
																		{
																			case ESendSyncThreadMode.Reader:
																				QueryMissFunc(new object[] { sendparam });
																				break;
																			case ESendSyncThreadMode.Async:
                                                                                CThreadStartInfo async_missstartinfo = new CThreadStartInfo();
                                                                                async_missstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                                async_missstartinfo.Name = "TcpConnectionQuery";
                                                                                async_missstartinfo.Log = m_DoLogThreads;
                                                                                async_missstartinfo.InvokerAlternative = new CommonHandler(QueryMissFunc);
                                                                                async_missstartinfo.InvokerParam = new object[] { sendparam };
                                                                                async_missstartinfo.Priority = (ThreadPriority)querypriority;
                                                                                StartThreadLimited(async_missstartinfo);
                                                                                break;
																			case ESendSyncThreadMode.WriterThread:
                                                                                CThreadStartInfo sync_missstartinfo = new CThreadStartInfo();
                                                                                sync_missstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                                sync_missstartinfo.Name = "TcpConnectionQuery";
                                                                                sync_missstartinfo.Log = m_DoLogThreads;
                                                                                sync_missstartinfo.InvokerAlternative = new CommonHandler(QueryMissFunc);
                                                                                sync_missstartinfo.InvokerParam = new object[] { sendparam };
                                                                                sync_missstartinfo.Priority = (ThreadPriority)querypriority;
                                                                                lock (sendqueuesync.SyncRoot)
																				{
                                                                                    sendqueuesync.Enqueue(sync_missstartinfo);
																					mresetsync.Set();
																				}
																				break;
																		}
																	}
                                                                }
															}
														}
														break;
													// Any other result ends extraction for this socket
													// until it is readable again.
													default:
														goto break2;
												}
											}
										}
									}
									else
									{
										// In this branch the header is read straight from the
										// socket into a 40-byte buffer and the body after it,
										// without using the per-socket queue.
										int
											avalLen = currconn.Available,
											rCount = 0;
										byte[]
											byteBuf = new byte[40];
										rCount = currconn.Receive(byteBuf);
										if (rCount == 0)
										{
											if (currconnX.LogDebug)
											{
												lanvaria.LogServer.TcpLog.Write("@<--- 0 received");
											}
											SockFinal(currconn, currconnX, temp_conn_noinit, socksXX, connsXX, datasXX);
										}
										else
										{
											avalLen -= rCount;
											if (rCount < 40)
											{
												continue;
											}
											//reading header
											{
												short
													protocol_id = BitConverter.ToInt16(byteBuf, 0);
												int
													packet_size = BitConverter.ToInt32(byteBuf, 2),
													packet_num = BitConverter.ToInt32(byteBuf, 6),
													packets = BitConverter.ToInt32(byteBuf, 10),
													querysize = BitConverter.ToInt32(byteBuf, 14);
												long
													querynumber = (long)BitConverter.ToUInt64(byteBuf, 18);
												EQueryType
													querytype = (EQueryType)byteBuf[26];
												byte
													querypriority = byteBuf[27];
												int
													iteration = byteBuf[28];
												byte
													queryarchivate = byteBuf[29];
												ETcpMsgType
													msgtype = (ETcpMsgType)byteBuf[30];
												byte
													pkt_id = byteBuf[31];
												int
													fill_pkt_1 = BitConverter.ToInt32(byteBuf, 32);
												uint
													headerCheckSum = BitConverter.ToUInt32(byteBuf, 36);
												uint
													bodyCheckSum = 0;
												switch (protocol_id)
												{
													case 8793:
														byte[]
															headerMD5 = Crypt.GetMD5Bytes(byteBuf, 0, 36);
														bodyCheckSum = BitConverter.ToUInt32(headerMD5, 0);
														break;
													default:
														bodyCheckSum = Crypt.GetCRC32(byteBuf, 0, 36);
														break;
												}
												int
													realPacketLen = packet_size - 40,
													toRead = realPacketLen;
												if (currconnX.LogDebug)
												{
													lanvaria.LogServer.TcpLog.Write(string.Format("        @<--- Pack received. proto:{0}, qn:{1}, type:{2}, qsize:{3}, pack:{4}, psize:{5}, packs:{6}. Available:{7}, toread:{8}. CheckSum:{9}, CheckCode:{10}", protocol_id, querynumber, querytype, querysize, packet_num, packet_size, packets, avalLen, toRead, headerCheckSum, bodyCheckSum));
												}
												switch (protocol_id)
												{
													default:
														if (currconnX.LogTransportErrors)
														{
															lanvaria.LogServer.TcpLog.Write(string.Format("          Proto invalid. qn:{0}", querynumber));
														}
														byteBuf = new byte[avalLen];
														currconn.Receive(byteBuf);
														continue;
													case 8794:
													case 8793:
														// Here the computed check code is compared with the
														// checksum stored in the header; on a mismatch, the
														// bytes reported as available are read and
														// discarded.
														if (headerCheckSum != bodyCheckSum)
														{
															if (currconnX.LogTransportErrors)
															{
																lanvaria.LogServer.TcpLog.Write(string.Format("          CheckSum invalid. qn:{0}", querynumber));
															}
															byteBuf = new byte[avalLen];
															currconn.Receive(byteBuf);
															continue;
														}
														{
															// The protocol id of an accepted header is recorded
															// on the connection as OppositeProto.
															currconnX.OppositeProto = protocol_id;
															int
																readed = 0,
																totalread = 0;
															{
																byteBuf = new byte[realPacketLen];
																// The body is read until realPacketLen bytes have
																// arrived, since Receive may return fewer per call;
																// a zero return finalises the socket and abandons it
																// for this pass.
																while (totalread < realPacketLen)
																{
																	readed = currconn.Receive(byteBuf, totalread, realPacketLen - totalread, SocketFlags.None);
																	if (readed == 0)
																	{
																		SockFinal(currconn, currconnX, temp_conn_noinit, socksXX, connsXX, datasXX);
																		goto break2;
																	}
																	totalread += readed;
																	if (currconnX.LogDebug)
																	{
																		lanvaria.LogServer.TcpLog.Write(string.Format("            read cycle. read:{0}, totalread:{1}, toread:{2}", readed, totalread, packet_size - 40));
																	}
																}
															}
															if (currconnX.LogDebug)
															{
																if (packet_size - 40 > 0)
																{
																	uint
																		start = 0,
																		end = 0;
																	if (byteBuf.Length >= 4)
																	{
																		start = BitConverter.ToUInt32(byteBuf, 0);
																	}
																	if (byteBuf.Length >= 4)
																	{
																		end = BitConverter.ToUInt32(byteBuf, byteBuf.Length - 4);
																	}
																	lanvaria.LogServer.TcpLog.Write(string.Format("          read packet: {0} bytes. qn:{1}, pack:{2}. StartInt:{3}, EndInt:{4}", totalread, querynumber, packet_num, start, end));
																}
															}
															uint
																tickpacket = (uint)Environment.TickCount;
															Hashtable
																usecollectors = null,
																useperformed = null;
															bool
																isUnknownCollector = false,
																isCheck = false,
																isFinal = false,
																isPerformed = false;
															switch (querytype)
															{
																case EQueryType.Method:
																case EQueryType.Get:
																case EQueryType.Set:
																case EQueryType.MethodOneWay:
																	usecollectors = currconnX.QueryCollectors;
																	useperformed = currconnX.PerformedQueries;
																	isPerformed = packet_num == (packets - 1);
																	break;
																case EQueryType.Answer:
																	usecollectors = currconnX.ResponseCollectors;
																	useperformed = currconnX.PerformedResponses;
																	isPerformed = packet_num == (packets - 1);
																	break;
																case EQueryType.SyncQueryNormal:
																case EQueryType.SyncQueryMissed:
																case EQueryType.SyncAnswerNormal:
																case EQueryType.SyncAnswerMissed:
																case EQueryType.SyncCheckAnswerOk:
																case EQueryType.SyncCheckAnswerErr:
																	isUnknownCollector = true;
																	break;
																case EQueryType.SyncCheckQuery:
																case EQueryType.QueryAbort:
																	useperformed = currconnX.PerformedQueries;
																	isUnknownCollector = true;
																	isCheck = true;
																	break;
																case EQueryType.QueryFinal:
																	usecollectors = currconnX.QueryCollectors;
																	useperformed = currconnX.PerformedQueries;
																	isFinal = true;
																	break;
																case EQueryType.AnswerFinal:
																	usecollectors = currconnX.ResponseCollectors;
																	useperformed = currconnX.PerformedResponses;
																	isFinal = true;
																	break;
																default:
																	if (currconnX.LogTransportErrors)
																	{
																		lanvaria.LogServer.TcpLog.Write(string.Format("          Unknown packet type: {0}. qn:{1}", querytype, querynumber));
																	}
																	continue;
															}
															if (isUnknownCollector)
															{
																if (isCheck)
																{
																	CSeriesInfo
																		checkseries = useperformed[querynumber] as CSeriesInfo;
																	CAsyncThreadParam
																		checkparam = new CAsyncThreadParam();
                                                                    checkparam.conn = currconnX;
																	checkparam.querytype = querytype;
																	checkparam.querynum = querynumber;
																	checkparam.iteration = iteration;
																	checkparam.coll = null;
																	checkparam.serinfo = checkseries;
																	checkparam.priority = querypriority;
																	checkparam.archivator = queryarchivate;
																	checkparam.msgtype = msgtype;
																	if (currconnX.LogDebug)
																	{
																		lanvaria.LogServer.TcpLog.Write("    To Check");
																	}
																	switch (m_SendSyncThreadModeN)
																	{
																		case ESendSyncThreadMode.Reader:
																			QueryCheckFunc(new object[] { checkparam });
																			break;
																		case ESendSyncThreadMode.Async:
                                                                            CThreadStartInfo async_checkstartinfo = new CThreadStartInfo();
                                                                            async_checkstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                            async_checkstartinfo.Name = "TcpConnectionQuery";
                                                                            async_checkstartinfo.Log = m_DoLogThreads;
                                                                            async_checkstartinfo.InvokerAlternative = new CommonHandler(QueryCheckFunc);
                                                                            async_checkstartinfo.InvokerParam = new object[] { checkparam };
                                                                            async_checkstartinfo.Priority = (ThreadPriority)querypriority;
                                                                            StartThreadLimited(async_checkstartinfo);
																			break;
																		case ESendSyncThreadMode.WriterThread:
                                                                            CThreadStartInfo sync_checkstartinfo = new CThreadStartInfo();
                                                                            sync_checkstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                            sync_checkstartinfo.Name = "TcpConnectionQuery";
                                                                            sync_checkstartinfo.Log = m_DoLogThreads;
                                                                            sync_checkstartinfo.InvokerAlternative = new CommonHandler(QueryCheckFunc);
                                                                            sync_checkstartinfo.InvokerParam = new object[] { checkparam };
                                                                            sync_checkstartinfo.Priority = (ThreadPriority)querypriority;
                                                                            lock (sendqueuesync.SyncRoot)
																			{
                                                                                sendqueuesync.Enqueue(sync_checkstartinfo);
																				mresetsync.Set();
																			}
																			break;
																	}
																}
																else
																{
																	try
																	{
																		CSyncWaiter
																			wait = currconnX.SyncWaiters[querynumber] as CSyncWaiter;
																		if (wait == null || wait.isDisposed)
																		{
																			continue;
																		}
																		wait.synctype = querytype;
																		wait.syncdata = byteBuf;
																		wait.SetEvent();
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write(string.Format("    SyncWaiter.Set [{0}], qn:{1}", Utils.GetWaitHandle(wait.mresync).ToInt32(), querynumber));
																		}
																	}
																	catch (Exception ex)
																	{
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write(ex.ToString());
																		}
																	}
																}
																continue;
															}
															CDataCollector
																collectorused = null;
															collectorused = usecollectors[querynumber] as CDataCollector;
															CSeriesInfo
																perfused = useperformed[querynumber] as CSeriesInfo;
															bool isPreperformed = perfused != null;
															if (!isFinal && !isPreperformed)
															{
																if (collectorused == null)
																{
																	collectorused = new CDataCollector();
																	collectorused.PacketCount = packets;
																	collectorused.QueryNum = querynumber;
																	collectorused.QuerySize = querysize;
																	collectorused.QueryPriority = querypriority;
																	collectorused.TickFirstArrive = tickpacket;
																	collectorused.Proto = protocol_id;
																	usecollectors[querynumber] = collectorused;
																}
																collectorused.TickLastArrive = tickpacket;

																CDataPacket
																	oneitem = new CDataPacket();
																oneitem.PacketNum = packet_num;
																oneitem.PacketSize = realPacketLen;
																oneitem.TickArrive = tickpacket;
																oneitem.QueryNum = querynumber;
																oneitem.Bytes = byteBuf;
																collectorused.Packets.Add(oneitem);
																collectorused.PacketsHash[packet_num] = oneitem;
															}
															if (currconnX.LogDebug)
															{
																lanvaria.LogServer.TcpLog.Write(string.Format("          collnull:{0}, hashfull:{1}, islast:{2}, isfinal:{3}, isperf:{4}", collectorused == null ? true : false, collectorused != null ? (collectorused.PacketsHash.Count == collectorused.PacketCount) : false, isPerformed, isFinal, isPreperformed));
															}
															CAsyncThreadParam
																sendparam = new CAsyncThreadParam();
                                                            sendparam.conn = currconnX;
															sendparam.querytype = querytype;
															sendparam.querynum = querynumber;
															sendparam.iteration = iteration;
															sendparam.coll = collectorused;
															sendparam.serinfo = perfused;
															sendparam.priority = querypriority;
															sendparam.archivator = queryarchivate;
															sendparam.msgtype = msgtype;
															if (collectorused == null)
															{
																if (isPreperformed)
																{
																	//just filling packet hash
																	if (perfused.iterationsync < iteration)
																	{
																		perfused.iterationsync = iteration;
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write("    To Normal X");
																		}
																		switch (m_SendSyncThreadModeN)
																		{
																			case ESendSyncThreadMode.Reader:
																				QueryNormalFunc(new object[] { sendparam });
																				break;
																			case ESendSyncThreadMode.Async:
                                                                                CThreadStartInfo async_normalstartinfo = new CThreadStartInfo();
                                                                                async_normalstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                                async_normalstartinfo.Name = "TcpConnectionQuery";
                                                                                async_normalstartinfo.Log = m_DoLogThreads;
                                                                                async_normalstartinfo.InvokerAlternative = new CommonHandler(QueryNormalFunc);
                                                                                async_normalstartinfo.InvokerParam = new object[] { sendparam };
                                                                                async_normalstartinfo.Priority = (ThreadPriority)querypriority;
                                                                                StartThreadLimited(async_normalstartinfo);
																				break;
																			case ESendSyncThreadMode.WriterThread:
                                                                                CThreadStartInfo sync_normalstartinfo = new CThreadStartInfo();
                                                                                sync_normalstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                                sync_normalstartinfo.Name = "TcpConnectionQuery";
                                                                                sync_normalstartinfo.Log = m_DoLogThreads;
                                                                                sync_normalstartinfo.InvokerAlternative = new CommonHandler(QueryNormalFunc);
                                                                                sync_normalstartinfo.InvokerParam = new object[] { sendparam };
                                                                                sync_normalstartinfo.Priority = (ThreadPriority)querypriority;
                                                                                lock (sendqueuesync.SyncRoot)
																				{
                                                                                    sendqueuesync.Enqueue(sync_normalstartinfo);
																					mresetsync.Set();
																				}
																				break;
																		}
																	}
																	else
																	{
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write("    Away");
																		}
																	}
																}
																else
																{
																	//new series but nonfull
																	if (currconnX.LogDebug)
																	{
																		lanvaria.LogServer.TcpLog.Write("    To Misser X");
																	}
																	switch (m_SendSyncThreadModeN)
																	{
																		case ESendSyncThreadMode.Reader:
																			QueryMissFunc(new object[] { sendparam });
																			break;
																		case ESendSyncThreadMode.Async:
                                                                            CThreadStartInfo async_missstartinfo = new CThreadStartInfo();
                                                                            async_missstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                            async_missstartinfo.Name = "TcpConnectionQuery";
                                                                            async_missstartinfo.Log = m_DoLogThreads;
                                                                            async_missstartinfo.InvokerAlternative = new CommonHandler(QueryMissFunc);
                                                                            async_missstartinfo.InvokerParam = new object[] { sendparam };
                                                                            async_missstartinfo.Priority = (ThreadPriority)querypriority;
                                                                            StartThreadLimited(async_missstartinfo);
																			break;
																		case ESendSyncThreadMode.WriterThread:
                                                                            CThreadStartInfo sync_missstartinfo = new CThreadStartInfo();
                                                                            sync_missstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                            sync_missstartinfo.Name = "TcpConnectionQuery";
                                                                            sync_missstartinfo.Log = m_DoLogThreads;
                                                                            sync_missstartinfo.InvokerAlternative = new CommonHandler(QueryMissFunc);
                                                                            sync_missstartinfo.InvokerParam = new object[] { sendparam };
                                                                            sync_missstartinfo.Priority = (ThreadPriority)querypriority;
                                                                            lock (sendqueuesync.SyncRoot)
																			{
                                                                                sendqueuesync.Enqueue(sync_missstartinfo);
																				mresetsync.Set();
																			}
																			break;
																	}
																}
															}
															else
															{
																if (collectorused.PacketsHash.Count == collectorused.PacketCount)
																{
																	//full pkt
																	usecollectors.Remove(querynumber);
																	perfused = new CSeriesInfo(querynumber, tickpacket, iteration);
																	useperformed[querynumber] = perfused;
																	sendparam.serinfo = perfused;
																	QueryPusherFunc(sendparam);
																	if (currconnX.LogDebug)
																	{
																		lanvaria.LogServer.TcpLog.Write("    To Performer");
																	}
																}
																else
																{
																	if (isFinal || isPerformed)
																	{
																		//lost not full pkt
																		if (currconnX.LogDebug)
																		{
																			lanvaria.LogServer.TcpLog.Write("    To Misser N");
																		}
																		switch (m_SendSyncThreadModeN)
																		{
																			case ESendSyncThreadMode.Reader:
																				QueryMissFunc(new object[] { sendparam });
																				break;
																			case ESendSyncThreadMode.Async:
                                                                                CThreadStartInfo async_missstartinfo = new CThreadStartInfo();
                                                                                async_missstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                                async_missstartinfo.Name = "TcpConnectionQuery";
                                                                                async_missstartinfo.Log = m_DoLogThreads;
                                                                                async_missstartinfo.InvokerAlternative = new CommonHandler(QueryMissFunc);
                                                                                async_missstartinfo.InvokerParam = new object[] { sendparam };
                                                                                async_missstartinfo.Priority = (ThreadPriority)querypriority;
                                                                                StartThreadLimited(async_missstartinfo);
                                                                                break;
																			case ESendSyncThreadMode.WriterThread:
                                                                                CThreadStartInfo sync_missstartinfo = new CThreadStartInfo();
                                                                                sync_missstartinfo.ModuleLogPoint = "TcpConnectionQuery";
                                                                                sync_missstartinfo.Name = "TcpConnectionQuery";
                                                                                sync_missstartinfo.Log = m_DoLogThreads;
                                                                                sync_missstartinfo.InvokerAlternative = new CommonHandler(QueryMissFunc);
                                                                                sync_missstartinfo.InvokerParam = new object[] { sendparam };
                                                                                sync_missstartinfo.Priority = (ThreadPriority)querypriority;
                                                                                lock (sendqueuesync.SyncRoot)
																				{
                                                                                    sendqueuesync.Enqueue(sync_missstartinfo);
																					mresetsync.Set();
																				}
																				break;
																		}
																	}
                                                                }
															}
														}
														break;
												}
											}
										}
									}
								}
							}
							catch (ObjectDisposedException)
							{
								// A socket disposed elsewhere while being read is finalised
								// without logging.
								SockFinal(currconn, currconnX, temp_conn_noinit, socksXX, connsXX, datasXX);
							}
							catch (Exception ex)
							{
								// If the failure happened before the connection was found, the
								// tables are filtered instead of finalising one socket; otherwise
								// SockCatch receives the exception before the socket is finalised.
								if (currconnX == null)
								{
									FilterSocketsOnMultiThread(temp_conn_noinit, socksXX, connsXX, datasXX);
								}
								else
								{
									SockCatch(currconn, currconnX, temp_conn_noinit, ex);
									SockFinal(currconn, currconnX, temp_conn_noinit, socksXX, connsXX, datasXX);
								}
							}
						// Label reached by goto break2 from the nested loops and switches; it
						// moves on to the next readable socket.
						break2:
							continue;
						}
					}
					catch (Exception ex)
					{
						// Failures outside the per-socket try, such as Select rejecting a disposed
						// socket in the copied list, land here and do not end the thread.
						if (m_LogListener)
						{
							lanvaria.LogServer.TcpLog.Write(string.Format("MultiSock listener select exception: {0}", ex.ToString()));
						}

						// A short pause before filtering the tables and retrying keeps a
						// persistent failure from spinning the loop at full speed.
						Thread.Sleep(20);
						// A null shared list ends the thread; otherwise the tables are filtered
						// and the loop starts a new pass.
						if (socksXX == null)
						{
							return;
						}
						FilterSocketsOnMultiThread(temp_conn_noinit, socksXX, connsXX, datasXX);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception that escapes the loop, including one from the cleanup pass, ends
				// the thread after being logged.
				if (m_LogListener)
				{
					lanvaria.LogServer.TcpLog.Write(string.Format("MultiSock listener thread exception: {0}", ex.ToString()));
				}
			}
			finally
			{
				ArrayList
					threadlist = null;
				// m_MultiThreads maps an endpoint to the list of listener infos serving it; the
				// outer table and the inner list are each locked separately.
				lock (m_MultiThreads.SyncRoot)
				{
					threadlist = m_MultiThreads[listenerendpoint] as ArrayList;
				}
				// With no list for the endpoint there is nothing to remove.
				if (threadlist != null)
				{
					lock (threadlist.SyncRoot)
					{
						threadlist.Remove(sockinfo);
					}
				}
				// Only in writer-thread mode: a marker 0 is enqueued and the previously pending
				// items are rotated behind it, so it becomes the next item the writer dequeues.
				// With [A, B] pending, the enqueue gives [A, B, 0] and two rotations give [0, A,
				// B]; the event is then set to wake the writer.
				if (sendqueuesync != null)
				{
					lock (sendqueuesync.SyncRoot)
					{
						int
							alllen = sendqueuesync.Count;
						sendqueuesync.Enqueue(0);
						for (int i = 0; i < alllen; i++)
						{
							sendqueuesync.Enqueue(sendqueuesync.Dequeue());
						}
						mresetsync.Set();
					}
				}
				// Logged after deregistration and writer signalling, so it marks the very end of
				// the thread's work.
				if (m_LogListener)
				{
					lanvaria.LogServer.TcpLog.Write(string.Format("MultiSock listener thread stopped"));
				}
			}
		}
    }
}
