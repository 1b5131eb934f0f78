/*
 * Sends a serialized query or answer to the peer of a connection as a series of packets with fixed
 * headers, then runs the acknowledgement handshake that follows. internal_SendQuery numbers the
 * query and may compress it. It publishes a sync waiter and a response waiter keyed by that number
 * in the connection's shared tables and sends every fragment. It then loops, resending only the
 * fragments the peer reports missing, until a normal sync, an abort, an answer or a timeout ends
 * the send phase; after that it blocks for the answer and returns its object or rethrows its
 * exception. internal_SendAnswer runs the same send-and-resend loop for a reply under the query's
 * number, without waiting for a response, while ExecRemoteProperty and the internal_SendSync_*
 * helpers only fill parameters and forward. Both senders remove the waiters they added in finally
 * blocks, so those entries do not outlive the call.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lanvaria.Objects;
using lanvaria.LogServer;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp {
/// <summary>
/// Представляет TCP-протокол, реализованный поверх базового TCP-протокола
/// </summary>
public partial class TcpSocketProtocol {

    /// <summary>
    /// Performs a remote property get (getset false) or set (getset true) on the peer of conn and
    /// returns the answer object. The timeout follows internal_SendQuery. A value of 0 or
    /// Int32.MaxValue waits without limit. A positive value other than Int32.MaxValue bounds the
    /// wait for the answer, and expiry raises BinaryTcpException.
    /// </summary>
    private Object ExecRemoteProperty(string propname, bool getset, object val, COkTcpConnection conn, int timeout) {        
        CRemoteExecParam e =  new CRemoteExecParam();

        e.querytype = getset ? EQueryType.Set : EQueryType.Get;
        e.conn = conn;
        e.method = propname;
        // With no parameter array, the copy-back of ResponseParams at the end of
        // internal_SendQuery is skipped.
        e.methodparams = null;
        // Always a two-way call: the sender waits for an answer, so the early return for one-way
        // queries never applies here.
        e.waitresponse = true;
        e.oneway = false;
        e.timeoutwaitresponse = timeout;

        // The wire payload is the query type as an int, the property name and a one-element array
        // holding val; for a get, val travels as the caller passed it.
        object[] oo = new object[] {(int)e.querytype, propname, new object[] { val }};
        e.seriaziled = internal_Serialize(oo, conn, propname, false);
        // Every packet of this query will carry None in its MsgType header byte.
        e.msgtype = ETcpMsgType.None;

        return internal_SendQuery(e);
    }
    
    /// <summary>
    /// Sends the query described by e. When e.waitresponse is set, it blocks until the answer
    /// arrives and then returns its ResponseObject or rethrows the exception stored in ToThrow; a
    /// timeout throws BinaryTcpException. Queries sent without waiting return null. The fields of e
    /// are copied to locals once, so later changes to e have no effect on this call.
    /// </summary>
    private Object internal_SendQuery(CRemoteExecParam e) {
        EQueryType querytype = e.querytype;
        COkTcpConnection conn = e.conn;
        string method = e.method;
        byte[] bytes = e.seriaziled;
        Object[] methodparams = e.methodparams;
        bool waitresponse = e.waitresponse;
        bool oneway = e.oneway;
        int timeoutwaitresponse = e.timeoutwaitresponse;
        ETcpMsgType msgtype = e.msgtype;
        
        // определяем приоритет ввода-вывода запроса
        ThreadPriority prty = Thread.CurrentThread.Priority;
        // I/O priority passed to SendPacket. It is 0 when the calling thread runs at Highest.
        // Otherwise it is e.priorityindex if that is at most 4, else 3 for payloads over 1000
        // bytes and 2 for smaller ones. The size test uses the uncompressed length: a
        // Normal-priority thread with priorityindex 7 and a 1500-byte payload gets 3.
        int priorityinoutcurr = prty == ThreadPriority.Highest ? 
                                0 : 
                                (e.priorityindex <= 4 ? e.priorityindex : (bytes.Length > 1000 ? 3 : 2));                
        
        // Interlocked.Increment gives each query on this connection a distinct number even when
        // several threads send at once; the number keys both waiter tables and every packet
        // header.
        long querynum = Interlocked.Increment(ref conn.QueryNum);
    
        // Sizes in this log line are whole kilobytes of the uncompressed payload, so anything
        // under 1024 bytes shows as 0.
        if (m_LogMethods) {
            LogServer.TcpLog.Write(String.Format("Send {0} KB to {1}. {2}='{3}' (qn={4})", bytes.Length / 1024, conn.endpointr.ToString(), querytype, method, querynum));
        }
              
        // сжимаем массив        
        byte archived = 0;

        // With compression on, the payload is replaced by its compressed form and the header flag
        // is set to 1. Every size computed below refers to the compressed bytes, including qsize
        // in the header and QuerySize in the response waiter.
        if (conn.UseArchive) {
            archived = 1;    
            bytes = lanvaria.Objects.ArrayCompressor.Encode(bytes);
        }

        // размер сообщения (total size)
        int maxpacksize = Math.Min(m_MaxPackSize, bytes.Length + 40);

        // размер фрагмента сообщения (fragment size)              
        int maxpacksizef = maxpacksize - 40;

        // количество пакетов, на которое делится сообщение
        int packs = (bytes.Length-1) / maxpacksizef + 1;        

        // A fragment holds at most m_MaxPackSize minus the 40-byte header, and a short payload
        // gets one exact-sized packet. Example with m_MaxPackSize 1040 and a 2500-byte payload:
        // maxpacksize = 1040, fragment size 1000, packs = 2499 / 1000 + 1 = 3, so the fragments
        // hold 1000, 1000 and 500 bytes. A 100-byte payload gives maxpacksize 140 and one packet.
        if (conn.LogDebug) {
            LogServer.TcpLog.Write(String.Format("### ---> Query. qn:{0}, type:{1}, qsize:{2}, packs:{3}, method:{4}.", querynum, querytype, bytes.Length, packs, method));
        }
                
        // формируем "нормальную" пачку фрагментов для отправки
        
        // -- HEADER --
        // proto	        uint16	        2 байта    	00..01
        // length	        uint32	        4 байта    	02..05
        // start	        uint32	        4 байта    	06..09
        // packs	        uint32	        4 байта    	10..13
        // qsize	        uint32	        4 байта    	14..17
        // querynum	        uint64	        8 байт     	18..25
        // querytype	    uint8	        1 байт      26
        // priority	        byte	        1 байт      27
        // iteration	    byte	        1 байт      28
        // compression	    bool (byte)	    1 байт      29
        // msgtype	        byte	        1 байт      30
        // reserved         byte            5 байт      31..35 (обнуляем)
        // checksum         uint32          4 байта     36..39 


        short proto = conn.OppositeProto;
        // A connection whose peer protocol is not yet known (OppositeProto 0) sends with
        // m_DefaultInitProto. The chosen value decides the checksum algorithm and whether any sync
        // handshake follows the send.
        if (proto == 0) proto = m_DefaultInitProto;

        // связываем текущий поток с входящей очередью синхронизаций данного соединения

        CSyncWaiter waiter = null;
        // The sync waiter is created and published under the table lock before any packet goes
        // out, so an entry keyed by this query number exists before the peer can react; the
        // finally block removes it again.
        waiter = new CSyncWaiter();
        waiter.QueryNum = querynum;
            
        lock (conn.SyncWaiters.SyncRoot) {
            conn.SyncWaiters[querynum] = waiter;
        }

        CResponseWaiter responsewaiter = null;
        
        try {        

            // The response waiter is published the same way. One-way calls that expect no response
            // register none, so responsewaiter stays null and the finally block skips it.
            if (waitresponse) {
                responsewaiter = new CResponseWaiter();                
                responsewaiter.QueryNum = querynum;
                responsewaiter.QuerySize = (uint)bytes.Length;
                lock (conn.ResponseWaiters.SyncRoot) {
                    conn.ResponseWaiters[querynum] = responsewaiter;
                }   
            }

            // Pack indices the peer reported missing; null means every pack is sent on the next
            // pass.
            Hashtable syncs = null;
            // When set, the last wait ended without usable progress, so the next pass sends no
            // fragments and only repeats the FINAL sync and the wait.
            bool wasincomplete = false;
            // Sync wait interval. It is doubled after each pass until it reaches
            // m_TimeoutMaxQueryWaitSyncHalf, and reset to the start value whenever the peer
            // reports missing packs.
            int waitsync = m_TimeoutIntervalStart;
            // Pass counter, written into each packet's Iteration byte and into FINAL syncs; on a
            // timeout, more than 100 passes abort the query.
            int iteration = 0;

            // Each pass sends fragments and then waits for a sync. The loop ends only through goto
            // SyncFinished, the one-way return or an exception.
            for (;;) {

                iteration++;

                // ------------------------------------
                // ОТПРАВКА ПАКЕТОВ
                // ------------------------------------

                if (!wasincomplete) {

                    for (int pack=0; pack<packs; pack++) {                

                        // On the first pass, and after an empty missed list, every pack is sent;
                        // otherwise only the indices present in syncs.
                        if (syncs==null || syncs.Contains(pack)) {                                                                                    
                    
                            // размер фрагмента (fragment size)
                            int size = Math.Min(maxpacksizef, bytes.Length - pack*maxpacksizef);

                            // размер фрагмента (total size)
                            int sizet = size + 40;

                            // Each packet is a 40-byte header followed by its fragment, laid out
                            // as in the table above; the header integers use BitConverter's
                            // machine byte order.
                            byte[] pp = new byte[sizet];                        

                            Array.Copy(BitConverter.GetBytes(proto), 0, pp, 0, 2); 
                            Array.Copy(BitConverter.GetBytes(sizet), 0, pp, (int)EBytePacketInfo.TotalPacketSize, 4);
                            Array.Copy(BitConverter.GetBytes(pack), 0, pp, (int)EBytePacketInfo.PacketNum, 4);
                            Array.Copy(BitConverter.GetBytes(packs), 0, pp, (int)EBytePacketInfo.PacketCount, 4);
                            Array.Copy(BitConverter.GetBytes(bytes.Length), 0, pp, (int)EBytePacketInfo.QuerySize, 4);
                            // Pack count, total size and query number are repeated in every
                            // fragment; within one pass only the pack index and sizet differ
                            // between packets.
                            Array.Copy(BitConverter.GetBytes(querynum), 0, pp, (int)EBytePacketInfo.QueryNum, 8);                    

                            pp[(int)EBytePacketInfo.QueryType] = (byte)querytype;
                            // This header byte holds the raw ThreadPriority value of the sending
                            // thread, not the I/O priority index used for SendPacket.
                            byte prbyte = (byte)prty;
                            pp[(int)EBytePacketInfo.Priority] = prbyte;
                            pp[(int)EBytePacketInfo.Iteration] = (byte)iteration;                    
                            pp[(int)EBytePacketInfo.Archivator] = archived;
                            pp[(int)EBytePacketInfo.MsgType] = (byte)msgtype;

                            long reserved = 0;
                            // Copies five zero bytes into the reserved range 31..35.
                            Array.Copy(BitConverter.GetBytes(reserved), 0, pp, 31, 5);
                    
                            // checksum для всего, перед ним
                            uint checksum = 0;                    
                    
                            // The checksum covers only the 36 header bytes before it; the fragment
                            // data is copied in afterwards and is not part of it. ProtoVersionMD5
                            // uses the first four bytes of the MD5 digest, and every other
                            // protocol value uses CRC32.
                            switch (proto) {
                                case lanvaria.Tcp.Binary.BinaryTcpProtocol.ProtoVersionMD5:
                                    byte[] md5bytes = Crypt.GetMD5Bytes(pp, 0, 36);
                                    checksum = BitConverter.ToUInt32(md5bytes,0);
                                    break;                            
                                default:
                                    checksum = Crypt.GetCRC32(pp, 0, 36);
                                    break;
                            }

                            Array.Copy(BitConverter.GetBytes(checksum), 0, pp, (int)EBytePacketInfo.CheckSum, 4);
              
                            // данные
                            Array.Copy(bytes, pack * maxpacksizef, pp, 40, size);          

                            // After every tenth packet (indices 9, 19, 29…) the sender pauses up
                            // to 5 ms on the stop event; a signalled stop event ends the pause at
                            // once.
                            if (pack % 10 == 9) m_TCP.StopEvent.WaitOne(5, false);
                    
                            if (conn.LogDebug) {
                                LogServer.TcpLog.Write(String.Format("      --->@ Query sent. proto:{0}, query:{1}, iter:{2}, qsize:{3}, pack:{4}, psize:{5}, packs:{6}.", proto, querynum, iteration, bytes.Length, pack, sizet, packs));
                            }

                            // The finished packet goes out with the I/O priority computed at the
                            // start of the call.
                            SendPacket(conn, pp, priorityinoutcurr);
                        }
                    }
                }

                // One-way queries that want no response return right after the first pass, with no
                // syncs and no FINAL; the finally block still removes the sync waiter.
                if (!waitresponse && oneway) return null;

                switch (proto) {
                    case lanvaria.Tcp.Binary.BinaryTcpProtocol.ProtoVersionMD5:
                        // для MD5 отправляем без перепроверки на FINAL
                        break;
                    default:                                                                                                        
                        // From the second pass on, CRC32-style connections follow each pass with a
                        // QueryFinal sync carrying the pass number and no data. This also happens
                        // on passes that resent nothing after a timeout.
                        if (iteration > 1) {
                            // для CRC32 (iter > 1) отправляем FINAL (без перепроверки)
                            byte[] bb = new byte[0];
                            internal_SendSync_QueryFinal(conn, querynum, iteration, bb);
                        }
                        break;
                }

                // Cleared here so that a flag set by the previous wait suppresses sending for one
                // pass only.
                wasincomplete = false;

                // дожидаемся подтверждения                

                if (waitresponse && responsewaiter.TickQuerySent == 0)
                    responsewaiter.TickQuerySent = (uint)Environment.TickCount;

                // TickQuerySent keeps the tick of the first completed pass only. MD5 connections
                // leave the sync phase after one pass and go straight to waiting for the answer.
                switch (proto) {
                    case lanvaria.Tcp.Binary.BinaryTcpProtocol.ProtoVersionMD5:
                        // MD5 - одна попытка
                        goto SyncFinished;
                    default:
                        // With a finite response timeout, a CRC32-style query skips the sync
                        // handshake after the first pass and only waits for the answer. Otherwise
                        // the interval doubles before the wait: with a start of 100 and a
                        // half-limit of 1600, the waits are 200, 400, 800, 1600, 1600…
                        if (timeoutwaitresponse > 0 && timeoutwaitresponse < Int32.MaxValue) goto SyncFinished;
                        if (waitsync < m_TimeoutMaxQueryWaitSyncHalf)
                            waitsync *= 2;
                        break;
                }

                WaitHandle[] twaits = null;

                // When an answer is expected, its event is waited on too, so an answer that
                // arrives before any sync ends the sync phase.
                if (waitresponse) {
                    WaitHandle[] syncresponsewaiting = new WaitHandle[2] { waiter.mresync, responsewaiter.mre };
                    twaits = syncresponsewaiting;
                } else {
                    WaitHandle[] syncwaiting = new WaitHandle[1] { waiter.mresync };
                    twaits = syncwaiting;
                }

                if (conn.LogDebug) {
                    LogServer.TcpLog.Write(String.Format("    Now waiting for sync (new)... Sync[{0}], Answ[{1}], {2}", Utils.GetWaitHandle(twaits[0]).ToInt32(), twaits.Length > 1 ? Utils.GetWaitHandle(twaits[1]).ToInt32().ToString() : "X", waitsync));
                }

                // Index 0 means a sync from the peer, index 1 the answer, and WaitTimeout means
                // neither came within waitsync.
                int r = WaitHandle.WaitAny(twaits, waitsync, false);

                switch(r) {                                        

                    case 0:
                        break;

                    case 1:
                        // answer recieved

                        if (conn.LogDebug) {
                            LogServer.TcpLog.Write(String.Format("    Got Answer, qn:{0}", querynum));
                        }
                        goto SyncFinished;

                    // On timeout the query is aborted after more than 100 passes, or once the
                    // interval has reached its half-limit and more than m_TimeoutMaxQueryWaitSync
                    // ms have passed since waiter.tickstart. && binds tighter than ||, and the
                    // unchecked uint subtraction keeps the elapsed time right across the
                    // Environment.TickCount wrap.
                    case WaitHandle.WaitTimeout:
                        // InValid wait

                        if (conn.LogDebug) {
                            LogServer.TcpLog.Write(String.Format("    Got Timeout Sync (query), qn:{0}, iter:{1}", querynum, iteration));
                        }

                        // слишком долго пытаемся достучаться до другой  стороны.
                        if (iteration > 100 || waitsync >= m_TimeoutMaxQueryWaitSyncHalf && unchecked((uint)Environment.TickCount - waiter.tickstart) > m_TimeoutMaxQueryWaitSync) { 
                            ISocketLike flow = conn.UnderlyingSocket;

                            throw new BinaryTcpException(String.Format("Timeout waiting sync response on query '{3}' N{4} [:{0} <-> {1}:{2}]",
	                            ((IPEndPoint)flow.LocalEndPoint).Port, 
	                            ((IPEndPoint)flow.RemoteEndPoint).Address, 
	                            ((IPEndPoint)flow.RemoteEndPoint).Port,
	                            method,
                                querynum
	                         ));
                        }

                        // Otherwise the next pass resends nothing; for CRC32-style connections it
                        // sends FINAL, then waits again with a larger interval.
                        wasincomplete = true;
                        continue;

                    default:
                        goto SyncFinished;
                }

                // The sync event is cleared before synctype is read; otherwise the next WaitAny
                // would return at once for the same sync.
                waiter.mresync.Reset();

                switch(waiter.synctype) {

                    // A normal sync ends the send phase.
                    case EQueryType.SyncQueryNormal:

                        if (conn.LogDebug) {
                            LogServer.TcpLog.Write(String.Format("    Got Sync normal (query) [{0}], qn:{1}", Utils.GetWaitHandle(waiter.mresync).ToInt32(), querynum));
                        }
                    
                        goto SyncFinished;

                    // A missed sync lists pack indices to resend. The interval restarts at
                    // m_TimeoutIntervalStart, so the resend is followed by a short wait again.
                    case EQueryType.SyncQueryMissed:

                        if (conn.LogDebug) {
                            LogServer.TcpLog.Write(String.Format("    Got Sync missed (query) [{0}], qn:{1}", Utils.GetWaitHandle(waiter.mresync).ToInt32(), querynum));
                        }

                        // нужно отправить недостающие пакеты
                        waitsync = m_TimeoutIntervalStart;
                        if (syncs == null) syncs = new Hashtable();
                        syncs.Clear();                                    
                    
                        // распаковываем запрашиваемые пакеты
                        byte[] abts = waiter.syncdata;
                        // syncdata is read as consecutive 4-byte Int32 pack indices. Trailing
                        // bytes beyond a multiple of four are ignored, and duplicate indices
                        // collapse into one Hashtable key. Example: 8 bytes holding 2 and 5 make
                        // the next pass send only packs 2 and 5.
                        int packcount = abts.Length / 4;

                        if (packcount > 0) {
                            for(int pc=0; pc<packcount; pc++) {
                                int sack = BitConverter.ToInt32(abts, pc*4);
                                syncs[sack] = sack;
                            }
                        } else {
                            // An empty list sets syncs back to null, so the next pass resends
                            // every pack.
                            syncs = null;
                        }

                        break;

                    // An abort from the peer ends the send phase; with waitresponse, the answer
                    // wait below still follows.
                    case EQueryType.Abort:

                        if (conn.LogDebug) {
                            LogServer.TcpLog.Write(String.Format("    Got Abort, qn:{0}", querynum));
                        }
                    
                        goto SyncFinished;

                    // Any other sync type is logged and ignored: the next pass sends nothing and
                    // then waits again.
                    default :
                        
                        if (conn.LogDebug) {
                            LogServer.TcpLog.Write(String.Format("    Got error sync (query) [{0}]: {1}, qn:{2}", Utils.GetWaitHandle(waiter.mresync).ToInt32(), waiter.synctype, querynum));
                        }

                        wasincomplete = true;
                        
                        break;
                }
            }

        // From here only the answer matters; queries without waitresponse skip to the final return
        // null.
        SyncFinished:

            if (waitresponse) {

                bool result = true;

                // A timeout of 0 or Int32.MaxValue means waiting without limit, handled per
                // protocol; a finite timeout is a single bounded wait on the answer event.
                if (timeoutwaitresponse == 0 || timeoutwaitresponse == Int32.MaxValue) {
                    // "вечное" ожидание

                    switch(proto) {
                        case lanvaria.Tcp.Binary.BinaryTcpProtocol.ProtoVersionMD5:

                            // MD5 - одна попытка
                            for (;;) {
                            
                                // waiting for Answer or re-query                        
                    
                                WaitHandle[] syncwaiting = new WaitHandle[2] { waiter.mresync, responsewaiter.mre };

                                // MD5 waits with no timeout on the sync and answer events. Syncs
                                // other than Abort are reset and ignored, so only the answer, an
                                // abort or an unexpected WaitAny result ends this loop.
                                int r = WaitHandle.WaitAny(syncwaiting);

                                switch(r) {        
                                    case 0:
                                        break;

                                    case 1:
                                        // got answer

                                        if (conn.LogDebug) {
                                            LogServer.TcpLog.Write(String.Format("    Got Answer, qn:{0}", querynum));
                                        }        

                                        goto ResponseFinished;

                                    default:
                                        goto ResponseFinished;
                                }

                                waiter.mresync.Reset();

                                // An abort leaves result true, so ResponseFinished returns
                                // whatever ResponseObject the response waiter holds.
                                if (waiter.synctype == EQueryType.Abort) {

                                    if (conn.LogDebug) {
                                        LogServer.TcpLog.Write(String.Format("    Got Abort, qn:{0}", querynum));
                                    }

                                    goto ResponseFinished;
                                }

                                if (conn.LogDebug) {
                                    LogServer.TcpLog.Write(String.Format("    Continue waiting, qn:{0}", querynum));
                                }
                            }

                        // For this protocol value the wait is split into intervals. After a silent
                        // interval the sender sends a QueryCheck sync and expects
                        // SyncCheckAnswerOk or SyncCheckAnswerErr back; it gives up after
                        // m_MaxRecheckProblemCount checks go unanswered.
                        case 8794:
                            // CRC32

                            waitsync = m_TimeoutIntervalRecheckStart;

                            // rct_problemcounter counts checks that got no OK before the next
                            // interval ran out, and rct_iteration numbers the checks sent.
                            // rct_timesync is the time left of an interval cut short by a
                            // non-answer sync, where 0 means start a new one. rct_spoken is set
                            // while a check awaits its reply.
                            int rct_problemcounter = 0;
                            int rct_iteration = 0;                        
                            int rct_timesync = 0;
                            bool rct_spoken = false;

                            for(;;) {

                                // Start tick of this round, used to work out how much of the
                                // interval was left when a sync interrupts it. The sync event is
                                // reset next, so only syncs arriving during this wait count.
                                uint rct_tickstart = (uint)Environment.TickCount;

                                // дожидаемся ответа
                                waiter.mresync.Reset();

                                WaitHandle[] syncwaiting = new WaitHandle[2] { waiter.mresync, responsewaiter.mre };                            

                                // A new interval doubles waitsync first, so the first wait is
                                // twice m_TimeoutIntervalRecheckStart; doubling stops once
                                // waitsync reaches m_TimeoutIntervalRecheckStop. A resumed
                                // interval reuses the remaining time instead.
                                if (rct_timesync == 0) {

                                    if (waitsync < m_TimeoutIntervalRecheckStop)
                                        waitsync *= 2;

                                    rct_timesync = waitsync;

                                    if (conn.LogDebug) {
                                        LogServer.TcpLog.Write(String.Format("    Now waiting for response (new)... Sync[{0}], Answ[{1}], {2}", Utils.GetWaitHandle(syncwaiting[0]).ToInt32(), Utils.GetWaitHandle(syncwaiting[1]).ToInt32(), rct_timesync));
                                    }

                                } else {

                                    if (conn.LogDebug) {
                                        LogServer.TcpLog.Write(String.Format("    Continue waiting for response (new)... Sync[{0}], Answ[{1}], {2}", Utils.GetWaitHandle(syncwaiting[0]).ToInt32(), Utils.GetWaitHandle(syncwaiting[1]).ToInt32(), rct_timesync));
                                    }

                                }

                                // The remaining time is used up here; unless a sync sets it again,
                                // the next round starts a fresh interval.
                                int rct_tts = rct_timesync;
                                rct_timesync = 0;

                                int r = WaitHandle.WaitAny(syncwaiting, rct_tts, false);

                                switch(r) {                                        
                        
                                    // A timeout while a check is pending counts as a problem, and
                                    // reaching m_MaxRecheckProblemCount sets result false, which
                                    // ends in a BinaryTcpException. The first timeout after
                                    // silence or after an OK only triggers a check.
                                    case WaitHandle.WaitTimeout:
                                        // InValid wait

                                        if (rct_spoken) {

                                            if (conn.LogDebug) {
                                                LogServer.TcpLog.Write(String.Format("    Got Timeout Sync (checkquery), qn:{0}, xiter:{1}", querynum, rct_iteration));
                                            }

                                            rct_problemcounter ++;
                                            if (rct_problemcounter >= m_MaxRecheckProblemCount) {
                                                if (conn.LogDebug) {                                            
                                                    LogServer.TcpLog.Write(String.Format("    Lost sync (checkquery) {0} times. Break waiting. qn:{1}", m_MaxRecheckProblemCount, querynum));
                                                }
                                                result = false;
                                                goto ResponseFinished;
                                            }

                                        } else {

                                            if (conn.LogDebug) {
                                                LogServer.TcpLog.Write(String.Format("    Time to checkquery, qn:{0}, xiter:{1}", querynum, rct_iteration+1));
                                            }

                                        }

                                        // Every timeout that does not give up sends one QueryCheck
                                        // with a growing check number and marks it as pending.
                                        rct_iteration++;

                                        byte[] emp = new byte[0];
                                        internal_SendSync_QueryCheck(conn, querynum, rct_iteration, emp);
                                        
                                        rct_spoken = true;

                                        break;

                                    case 0:                        
                                        // got: SyncOk или SyncBad, или любые другие сообщения

                                        uint tickdelta = (uint)Environment.TickCount - rct_tickstart;
                                        // Keeps the unused part of the interval so that non-answer
                                        // syncs do not restart it. Example: an 800 ms wait
                                        // interrupted after 300 ms resumes with 500 ms; if the
                                        // whole interval had already passed, the value is 0 and a
                                        // new interval starts.
                                        rct_timesync = Math.Max(0, rct_tts - (int)tickdelta);

                                        waiter.mresync.Reset();

                                        switch(waiter.synctype) {
                                            // An OK to a check clears the problem count and the
                                            // pending flag, and waiting continues.
                                            case EQueryType.SyncCheckAnswerOk:
                                                // все было прекрасно
                                                rct_problemcounter = 0;
                                                rct_spoken = false;

                                                if (conn.LogDebug) {
                                                    LogServer.TcpLog.Write(String.Format("    Got OK Sync (checkquery) [{0}], qn:{1}", Utils.GetWaitHandle(waiter.mresync).ToInt32(), querynum));
                                                }

                                                break;
                                            // An ERR to a check sets result false, which ends the
                                            // call with a BinaryTcpException.
                                            case EQueryType.SyncCheckAnswerErr:

                                                // нас тут не ждут, клиент отвалился

                                                if (conn.LogDebug) {
                                                    LogServer.TcpLog.Write(String.Format("    Got ERR Sync (checkquery) [{0}]. Break waiting. qn:{1}", Utils.GetWaitHandle(waiter.mresync).ToInt32(), querynum));
                                                }

                                                result = false;
                                                goto ResponseFinished;
                                            case EQueryType.Abort:

                                                if (conn.LogDebug) {
                                                    LogServer.TcpLog.Write(String.Format("    Got Abort, qn:{0}", querynum));
                                                }

                                                goto ResponseFinished;
                                            // Any other sync type is logged, and waiting continues
                                            // without touching the counters.
                                            default :
                                    
                                                if (conn.LogDebug) {
                                                    LogServer.TcpLog.Write(String.Format("    Got error sync (checkquery) [{0}]: {1}, qn:{2}", Utils.GetWaitHandle(waiter.mresync).ToInt32(), waiter.synctype, querynum));
                                                }
                                                break;

                                        }

                                        break;

                                    case 1:
                                        // got answer

                                        if (conn.LogDebug) {
                                            LogServer.TcpLog.Write(String.Format("    Got Answer, qn:{0}", querynum));
                                        }                        

                                        goto ResponseFinished;

                                    default:
                                        goto ResponseFinished;
                                }
                            }

                        // Any other protocol value skips the unlimited wait and goes on with
                        // result true.
                        default:
                            break;
                    }

                } else {

                    // A bounded wait on the answer event only; syncs are not read here, and false
                    // leads to the timeout exception below.
                    result = responsewaiter.mre.WaitOne(timeoutwaitresponse, false);

                    if (!result && conn.LogDebug) {                        
                        LogServer.TcpLog.Write(String.Format("    Got Timeout Answer, qn:{0}", querynum));
                    }

                }

            ResponseFinished:

                if (m_LogMethods) {
                    LogServer.TcpLog.Write(String.Format("Recv X KB from {0}. {1}='{2}' (qn={3}) ", conn.endpointr.ToString(), querytype, method, querynum));                    
                }

                // The response waiter leaves the table here, before the result is read.
                lock (conn.ResponseWaiters.SyncRoot) {
                    conn.ResponseWaiters.Remove(querynum);
                }

                if (result) {
            
                    // An exception stored in the response waiter is rethrown in the calling
                    // thread.
                    if (responsewaiter.ToThrow != null) {                    
                        throw responsewaiter.ToThrow;
                    }

                    // Response parameters are copied back into the caller's methodparams array
                    // element by element, but only when both arrays exist and have the same
                    // length; otherwise the caller's array is left as it is.
                    if (responsewaiter.ResponseParams!=null && methodparams!=null && responsewaiter.ResponseParams.Length == methodparams.Length) {
                        for(int o=0; o<methodparams.Length; o++)
                            methodparams[o] = responsewaiter.ResponseParams[o];
                    }

                    return responsewaiter.ResponseObject;

                } else {

                    // result is false after a finite timeout, an ERR to a check or too many
                    // unanswered checks. It becomes a BinaryTcpException naming the local port,
                    // the remote endpoint, the method and the query number.
                    ISocketLike flow = conn.UnderlyingSocket;

                    throw new BinaryTcpException(String.Format("Timeout waiting answer on query '{3}' N{4} [:{0} <-> {1}:{2}]",
	                    ((IPEndPoint)flow.LocalEndPoint).Port, 
	                    ((IPEndPoint)flow.RemoteEndPoint).Address, 
	                    ((IPEndPoint)flow.RemoteEndPoint).Port,
	                    method,
                        querynum
	                 ));

                }

            }

            // Reached only by queries that wait for no response, once the sync phase is over.
            return null;
        }
        catch (ThreadAbortException bae) {

            // If the sending thread is aborted, the peer is told with a QueryAbort sync before the
            // exception continues.
            if (conn.LogDebug) {
                LogServer.TcpLog.Write(String.Format("### ---> Aborting query. qn:{0}", querynum));
            }
            internal_SendSync_QueryAbort(conn, querynum);

            throw bae;
        }
        catch (System.Net.Sockets.SocketException sex) when (!sex.Data.Contains(RemoteExceptionKey)) {
            // Socket errors are wrapped in BinaryTcpException unless their Data already holds
            // RemoteExceptionKey; those pass through unchanged.
            throw new BinaryTcpException(sex);            
        }
        finally {

            // Runs on every exit path, so no waiter for this query number stays in the connection
            // tables, and both waiters are disposed.
            lock (conn.SyncWaiters.SyncRoot) {
                conn.SyncWaiters.Remove(querynum);
            }
            if (responsewaiter != null) {
                lock (conn.ResponseWaiters.SyncRoot) {
                    conn.ResponseWaiters.Remove(querynum);
                }
            }
            if (waiter != null) waiter.Dispose();
            if (responsewaiter != null) responsewaiter.Dispose();            
        }


    }

     
    /// <summary>
    /// Sends bytes as the answer to query querynum with MsgType None, using the given protocol
    /// value instead of the connection's.
    /// </summary>
    private void internal_SendAnswer(COkTcpConnection conn, long querynum, short proto, string method, byte[] bytes) {
        
        CRemoteAnswerParam e = new CRemoteAnswerParam();

        e.conn = conn;
        e.querynum = querynum;
        e.proto = proto;
        e.method = method;
        e.serialized = bytes;
        e.msgtype = ETcpMsgType.None;

        internal_SendAnswer(e);
    }

    /// <summary>
    /// Sends an answer under the query's number with the same fragmentation, header and checksum as
    /// internal_SendQuery. For non-MD5 protocols it then waits for a sync and resends missing packs
    /// until a normal sync or an abort arrives. It returns nothing, and timeouts end in
    /// BinaryTcpException.
    /// </summary>
    private void internal_SendAnswer(CRemoteAnswerParam e) {
        COkTcpConnection conn = e.conn;
        long querynum = e.querynum;
        short proto = e.proto;
        string method = e.method;
        byte[] bytes = e.serialized;
        ETcpMsgType msgtype = e.msgtype;

        // определяем приоритет ввода-вывода сервера
        ThreadPriority prty = Thread.CurrentThread.Priority;
        // Answers get I/O priority 0 on a Highest-priority thread, else 4 for payloads over 1000
        // bytes before compression and 2 otherwise; the caller cannot choose it.
        int priorityinoutcurr = prty == ThreadPriority.Highest ? 0 : bytes.Length > 1000 ? 4 : 2;
                                            
        if (m_LogMethods) {
            LogServer.TcpLog.Write(String.Format("Send {0} KB to {1}. {2}='{3}' (qn={4})", bytes.Length/1024, conn.endpointr.ToString(), EQueryType.Answer, method, querynum));
        }

        CSyncWaiter syncwaiter = null;

        // Registered before sending, like the query's sync waiter, and removed in finally.
        syncwaiter = new CSyncWaiter();
        syncwaiter.QueryNum = querynum;

        
        lock (conn.SyncWaiters.SyncRoot) {
           conn.SyncWaiters[querynum] = syncwaiter;
        }

        try {
  
            // сжимаем массив

            byte archived = 0;

            // Compression and packet sizing follow internal_SendQuery: with m_MaxPackSize 1040, a
            // 2500-byte compressed answer goes out as packets carrying 1000, 1000 and 500 bytes.
            if (conn.UseArchive) {
                archived = 1;
                bytes = lanvaria.Objects.ArrayCompressor.Encode(bytes);
            }

            // размер сообщения (total size)
            int maxpacksize = Math.Min(m_MaxPackSize, bytes.Length + 40);

            // размер фрагмента сообщения (fragment size)              
            int maxpacksizef = maxpacksize - 40;

            // количество пакетов, на которое делится сообщение
            int packs = (bytes.Length-1) / maxpacksizef + 1;
                      
            if (conn.LogDebug) {
                LogServer.TcpLog.Write(String.Format("$$$ ---> Answer. qn:{0}, qsize:{1}, packs:{2}.", querynum, bytes.Length, packs));
            }
            
            // формируем "нормальную" пачку фрагментов для отправки

            // -- HEADER --
            // proto	        uint16	        2 байта    	00..01
            // length	        uint32	        4 байта    	02..05
            // pack             uint32(opt)	    4 байта     06..09
            // packs            uint32(opt)	    4 байта     10..13
            // qsize            uint32(opt)	    4 байта     14..17
            // querynum	        uint64	        8 байт     	18..25
            // querytype	    uint8	        1 байт      26
            // priority	        byte	        1 байт      27
            // iteration	    byte(opt)	    1 байт      28
            // compression	    bool (byte)	    1 байт      29
            // msgtype	        byte	        1 байт      30
            // reserved         byte            5 байт      31..35 (обнуляем)
            // checksum         uint32          4 байта     36..39


            Hashtable syncs = null;

            // Same roles as in internal_SendQuery: syncs lists the packs to resend (null for all),
            // and wasincomplete suppresses sending for one pass.
            bool wasincomplete = false;

            // Doubled before each wait until it reaches m_TimeoutMaxQueryWaitSyncHalf, so the
            // first wait is twice m_TimeoutIntervalStart.
            int itimeout = m_TimeoutIntervalStart;
            int iteration = 0;

            // Each pass sends fragments and waits for a sync; the loop ends only through goto
            // AnswerFinished or an exception.
            for(;;) {

                iteration ++;

                // ------------------------------------
                // ОТПРАВКА ПАКЕТОВ
                // ------------------------------------

                if (!wasincomplete) {

                    for (int pack=0; pack<packs; pack++) {                

                        if (syncs==null || syncs.Contains(pack)) {
                            // нужно отправить пакет

                            // размер фрагмента (fragment size)
                            int size = Math.Min(maxpacksizef, bytes.Length - pack*maxpacksizef);

                            // размер фрагмента (total size)
                            int sizet = size + 40;
                        
                            byte[] pp = new byte[sizet];                        

                            Array.Copy(BitConverter.GetBytes(proto), 0, pp, 0, 2); 
                            Array.Copy(BitConverter.GetBytes(sizet), 0, pp, (int)EBytePacketInfo.TotalPacketSize, 4);
                            Array.Copy(BitConverter.GetBytes(pack), 0, pp, (int)EBytePacketInfo.PacketNum, 4);
                            Array.Copy(BitConverter.GetBytes(packs), 0, pp, (int)EBytePacketInfo.PacketCount, 4);
                            Array.Copy(BitConverter.GetBytes(bytes.Length), 0, pp, (int)EBytePacketInfo.QuerySize, 4);
                            Array.Copy(BitConverter.GetBytes(querynum), 0, pp, (int)EBytePacketInfo.QueryNum, 8);                    

                            // The query type is always Answer here; the rest of the header matches
                            // the query layout.
                            pp[(int)EBytePacketInfo.QueryType] = (byte)EQueryType.Answer;
                            byte prbyte = (byte)prty;
                            pp[(int)EBytePacketInfo.Priority] = prbyte;
                            pp[(int)EBytePacketInfo.Iteration] = (byte)iteration;
                            pp[(int)EBytePacketInfo.Archivator] = archived;
                            pp[(int)EBytePacketInfo.MsgType] = (byte)msgtype;

                            long reserved = 0;
                            Array.Copy(BitConverter.GetBytes(reserved), 0, pp, 31, 5);
                    
                            // checksum для всего, перед ним
                            uint checksum = 0;                    
                    
                            // The checksum covers the 36 header bytes only: MD5-based for
                            // ProtoVersionMD5 and CRC32 for every other value.
                            switch (proto) {
                                case lanvaria.Tcp.Binary.BinaryTcpProtocol.ProtoVersionMD5:
                                    byte[] md5bytes = Crypt.GetMD5Bytes(pp, 0, 36);
                                    checksum = BitConverter.ToUInt32(md5bytes,0);
                                    break;                            
                                    
                                default:
                                    checksum = Crypt.GetCRC32(pp, 0, 36);
                                    break;
                            }
                        
                            Array.Copy(BitConverter.GetBytes(checksum), 0, pp, (int)EBytePacketInfo.CheckSum, 4);

                            // данные
                            Array.Copy(bytes, pack * maxpacksizef, pp, 40, size);          

                            if (pack % 10 == 9) m_TCP.StopEvent.WaitOne(5, false);
                        
                            if (conn.LogDebug) {
                                              
                                // Debug only: StartInt is the first four payload bytes when the
                                // packet has at least 44 bytes, else the checksum; EndInt is the
                                // last four bytes of the packet.
                                uint staint = BitConverter.ToUInt32(pp, 36);
                                if (pp.Length >= 44) {
                                    staint = BitConverter.ToUInt32(pp, 40);                            
                                }
                                uint endint = BitConverter.ToUInt32(pp, pp.Length - 4);

                                LogServer.TcpLog.Write(String.Format("        --->@ Answer sent. proto:{0}, qn:{1}, iter:{2}, qsize:{3}, pack:{4}, psize:{5}, packs:{6}. StartInt:{7}, EndInt:{8}", proto, querynum, iteration, bytes.Length, pack, sizet, packs, staint, endint));
                            }
                        
                            SendPacket(conn, pp, priorityinoutcurr);
                        }
                    }
                }

                // From the second pass on, non-MD5 answers are followed by an AnswerFinal sync
                // carrying the pass number.
                switch (proto) {
                    case lanvaria.Tcp.Binary.BinaryTcpProtocol.ProtoVersionMD5:
                        // без подтверждений для MD5
                        break;
                    default:                    
                        if ( iteration > 1 ) {
                            // для CRC32 (iter > 1) отправляем FINAL (без перепроверки)
                            byte[] bb = new byte[0];
                            internal_SendSync_AnswerFinal(conn, querynum, iteration, bb);
                        }
                        break;
                }

                wasincomplete = false;
                // MD5 answers are sent once with no acknowledgement; other protocols wait on the
                // sync event.
                switch (proto) {
                    case lanvaria.Tcp.Binary.BinaryTcpProtocol.ProtoVersionMD5:
                        // MD5 - одна попытка
                        goto AnswerFinished;

                    default:

                        if (itimeout < m_TimeoutMaxQueryWaitSyncHalf)
                            itimeout *= 2;

                        // A sync ends the wait early; the event is reset before synctype is read
                        // so that a later wait blocks again.
                        if (syncwaiter.mresync.WaitOne(itimeout, false)) {                        
                            // answer recieved
                            syncwaiter.mresync.Reset();
                            switch(syncwaiter.synctype) {
                                // An abort or a normal sync ends the answer.
                                case EQueryType.Abort:

                                    goto AnswerFinished;
                                
                                case EQueryType.SyncAnswerNormal:

                                    if (conn.LogDebug) {
                                        LogServer.TcpLog.Write(String.Format("    Got Sync normal (answer) [{0}], qn:{1}", Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), querynum));
                                    }

                                    goto AnswerFinished;      // выходим из внешнего цикла

                                // Missed packs are decoded as in internal_SendQuery: 4-byte
                                // indices go into syncs, an empty list means resend all, and the
                                // interval restarts.
                                case EQueryType.SyncAnswerMissed:

                                    if (conn.LogDebug) {
                                        LogServer.TcpLog.Write(String.Format("    Got Sync missed (answer) [{0}], qn:{1}", Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), querynum));
                                    }

                                    // отправить запрашиваемые пакеты                                    
                                    itimeout = m_TimeoutIntervalStart;
                                    if (syncs == null) syncs = new Hashtable();
                                    syncs.Clear();

                                    // распаковываем запрашиваемые пакеты
                                    byte[] abts = syncwaiter.syncdata;
                                    int packcount = abts.Length / 4;

                                    if (packcount > 0) {
                                        for(int pc=0; pc<packcount; pc++) {
                                            int sack = BitConverter.ToInt32(abts, pc*4);
                                            syncs[sack] = sack;
                                        }
                                    } else {
                                        syncs = null;                                    
                                    }

                                    break;

                                // Unknown sync types are ignored: the next pass sends nothing but
                                // AnswerFinal and then waits again.
                                default :

                                    if (conn.LogDebug) {
                                        LogServer.TcpLog.Write(String.Format("    Got error sync (answer) [{0}]: {1}, qn:{2}", Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), syncwaiter.synctype, querynum));
                                    }

                                    wasincomplete = true;
                                    break;
                            }
                           
                        } else {
                            // InValid wait

                            if (conn.LogDebug) {
                                LogServer.TcpLog.Write(String.Format("    Got Timeout Sync (answer), qn:{0}, iter:{1}", querynum, iteration));
                            }

                            // слишком долго пытаемся достучаться до другой  стороны.
                            if (iteration > 100 || itimeout >= m_TimeoutMaxQueryWaitSyncHalf && unchecked((uint)Environment.TickCount - syncwaiter.tickstart) > m_TimeoutMaxQueryWaitSync) { 
                                // Reached on a timeout after more than 100 passes, or once the
                                // interval has hit its half-limit and over
                                // m_TimeoutMaxQueryWaitSync ms have passed since
                                // syncwaiter.tickstart. Otherwise the next pass resends nothing
                                // and waits longer.
                                ISocketLike flow = conn.UnderlyingSocket;

                                throw new BinaryTcpException(String.Format("Timeout waiting sync response on answer (query was: '{3}' N{4}) [:{0} <-> {1}:{2}]",
	                                ((IPEndPoint)flow.LocalEndPoint).Port, 
	                                ((IPEndPoint)flow.RemoteEndPoint).Address, 
	                                ((IPEndPoint)flow.RemoteEndPoint).Port,
	                                method,
                                    querynum
	                             ));
                            }

                            wasincomplete = true;
                        }

                        break;


                }
            }


        // Reached for MD5 after the single pass, and for other protocols after a normal sync or an
        // abort.
        AnswerFinished:

            CSeriesInfo si = conn.PerformedQueries[querynum] as CSeriesInfo;
            // The performed-query record, if any, gets ticklastping set m_PerformedLifeSpan minus
            // 2000 ms in the past, so measured against m_PerformedLifeSpan it has about two
            // seconds left. Example: TickCount 1,000,000 and a lifespan of 60,000 give 942,000, an
            // age of 58,000 ms.
            if (si != null) {
                si.ticklastping = unchecked((uint)(Environment.TickCount - m_PerformedLifeSpan + 2000));
            }

        }
        finally {
            lock (conn.SyncWaiters.SyncRoot) {
                conn.SyncWaiters.Remove(querynum);
            }
            // The sync waiter is removed from the table and disposed on every exit, including
            // exceptions.
            if (syncwaiter != null) syncwaiter.Dispose();
        }

    }


    /// <summary>
    /// Each internal_SendSync_* helper forwards to internal_SendSync with a fixed sync type; this
    /// one sends SyncQueryNormal.
    /// </summary>
    private void internal_SendSync_GotNormalQuery(COkTcpConnection conn, long querynum, int iteration, byte[] bytes) {
        internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncQueryNormal);
    }

    /// <summary>
    /// Sends SyncQueryMissed with the given bytes.
    /// </summary>
    private void internal_SendSync_GotMissedQuery(COkTcpConnection conn, long querynum, int iteration, byte[] bytes) {
        internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncQueryMissed);
    }    

    /// <summary>
    /// Sends SyncAnswerNormal with the given bytes.
    /// </summary>
    private void internal_SendSync_GotNormalAnswer(COkTcpConnection conn, long querynum, int iteration, byte[] bytes) {
        internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncAnswerNormal);
    }

    
    /// <summary>
    /// Sends SyncAnswerMissed with the given bytes.
    /// </summary>
    private void internal_SendSync_GotMissedAnswer(COkTcpConnection conn, long querynum, int iteration, byte[] bytes) {
        internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncAnswerMissed);
    }
    

    /// <summary>
    /// Sends QueryFinal; internal_SendQuery calls it with an empty array after every pass beyond
    /// the first on non-MD5 connections.
    /// </summary>
    private void internal_SendSync_QueryFinal(COkTcpConnection conn, long querynum, int iteration, byte[] bytes) {
        internal_SendSync(conn, querynum, iteration, bytes, EQueryType.QueryFinal);
    }

    /// <summary>
    /// Sends AnswerFinal; internal_SendAnswer calls it with an empty array after every pass beyond
    /// the first on non-MD5 connections.
    /// </summary>
    private void internal_SendSync_AnswerFinal(COkTcpConnection conn, long querynum, int iteration, byte[] bytes) {
        internal_SendSync(conn, querynum, iteration, bytes, EQueryType.AnswerFinal);
    }

}    
}
