/*
 * Splits a serialized payload into packets and sends it over a connection as a query or an answer,
 * driving a resend loop from per-query sync messages. internal_SendQuery takes a fresh query
 * number and registers a sync waiter (plus a response waiter when an answer is expected) in the
 * connection's tables under that number. It then sends packets and waits for sync signals that
 * confirm delivery, list missed packets to resend, or abort, before waiting for the answer under a
 * protocol-specific policy. internal_SendAnswer runs the same packet and resend loop for a reply
 * under the query's number. ExecRemoteProperty builds a property get or set on top of
 * internal_SendQuery, and the small helpers at the end each send one sync message of a fixed type.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp
{
    public partial class TcpSocketProtocol
    {
        /// <summary>
        /// Reads or writes a named remote property: getset true asks for a get, false for a set,
        /// and val always travels as the single element of the argument array, even on a get. The
        /// answer is always awaited, and timeout becomes timeoutwaitresponse. A positive finite
        /// value gives a plain timed wait for the answer. 0 or int.MaxValue selects the protocol's
        /// sync-based waiting. Returns the remote ResponseObject.
        /// </summary>
        private object ExecRemoteProperty(string propname, bool getset, object val, COkTcpConnection conn, int timeout)
        {
            var param = new CRemoteExecParam();
            param.querytype = getset ? EQueryType.PropertyQueryGet : EQueryType.PropertyQuerySet;
            param.conn = conn;
            param.method = propname;
            // methodparams stays null, so internal_SendQuery has no array to copy returned
            // parameters into; only ResponseObject comes back.
            param.methodparams = null;
            // waitresponse true with oneway false means internal_SendQuery never takes its early
            // fire-and-forget return and always reaches the answer handling.
            param.waitresponse = true;
            param.oneway = false;
            param.timeoutwaitresponse = timeout;
            // The wire arguments are the query type as an int, the property name, and a
            // one-element array holding val; this array is what internal_Serialize turns into the
            // payload bytes.
            var methodparams_ = new object[] { (int)param.querytype, propname, new object[] { val } };
            var methodparams = methodparams_;
            param.seriaziled = internal_Serialize(methodparams, conn, propname, false);
            // msgtype None ends up in header byte 30 of every packet of this query.
            param.msgtype = ETcpMsgType.None;
            return internal_SendQuery(param);
        }
        /// <summary>
        /// Sends one query and, depending on waitresponse, oneway and timeoutwaitresponse, waits
        /// for sync messages and then for the answer. The outer loop makes one pass per attempt:
        /// send all packets, only the missed ones, or none, then wait. It leaves only by return or
        /// throw, and a finally block always unregisters and disposes both waiters.
        /// </summary>
        private object internal_SendQuery(CRemoteExecParam e)
        {
            // Fields are copied into locals; reassigning the local serialized during compression
            // below does not change e.seriaziled.
            var querytype = e.querytype;
            var conn = e.conn;
            var method = e.method;
            var serialized = e.seriaziled;
            var methodparams = e.methodparams;
            var waitresponse = e.waitresponse;
            var oneway = e.oneway;
            var timeoutwaitresponse = e.timeoutwaitresponse;
            var msgtype = e.msgtype;
            if (m_LogMethods)
            {
                // The size is whole kilobytes by integer division of the uncompressed length, so
                // payloads under 1024 bytes log as 0 KB.
                lanvaria.LogServer.TcpLog.Write(string.Format(
                     "Send {0} KB to {1}. {2}: '{3}'"
                    , serialized.Length / 1024, conn.endpointr.ToString(), querytype, method
                ));
            }
            // The archive flag is written into header byte 29 of every packet; all sizes and
            // counts below are computed from the compressed bytes when compression is on.
            byte UseArchive_ = 0;
            if (conn.UseArchive)
            {
                UseArchive_ = 1;
                serialized = lanvaria.Objects.ArrayCompressor.Encode(serialized);
            }
            // Interlocked.Increment gives each query on this connection a distinct number even
            // when several threads send at once; the number keys both waiter tables and goes into
            // every packet header.
            long querynum = Interlocked.Increment(ref conn.QueryNum);
            // Each packet is the payload slice plus a 40-byte header. Example with m_MaxPackSize
            // 1040 and a 2500-byte payload: psize_max is min(1040, 2540) = 1040 and pusefulsize is
            // 1000. A 100-byte payload gives min(1040, 140) = 140, so one packet carries
            // everything.
            int psize_max = Math.Min(m_MaxPackSize, serialized.Length + 40);
            int pusefulsize = psize_max - 40;
            // Ceiling division: (2500 - 1) / 1000 + 1 = 3 packets. The payload must be non-empty,
            // since a zero length makes pusefulsize zero and this division throws.
            int packscount = ((serialized.Length - 1) / pusefulsize) + 1;
            if (conn.LogDebug)
            {
                lanvaria.LogServer.TcpLog.Write(string.Format("### ---> Query. qn:{0}, type:{1}, qsize:{2}, packs:{3}, method:{4}.", querynum, querytype, serialized.Length, packscount, method));
            }
            // A zero OppositeProto falls back to m_DefaultInitProto; the chosen value decides the
            // header hash, whether Final syncs are sent and which waiting policy applies.
            short clientproto = conn.OppositeProto;
            if (clientproto == 0) clientproto = m_DefaultInitProto;
            // The sync waiter is registered under querynum before any packet is sent; everything
            // below that reacts to sync reads its mresync event, synctype, syncdata and tickstart.
            CSyncWaiter syncwaiter;
            syncwaiter = new CSyncWaiter();
            syncwaiter.QueryNum = querynum;
            lock (conn.SyncWaiters.SyncRoot)
            {
                conn.SyncWaiters[querynum] = syncwaiter;
            }
            CResponseWaiter answerwaiter = null;
            try
            {
                // A response waiter exists only when an answer is expected; QuerySize records the
                // length actually sent, which is the compressed length when compression is on.
                if (waitresponse)
                {
                    answerwaiter = new CResponseWaiter();
                    answerwaiter.QueryNum = querynum;
                    answerwaiter.QuerySize = (uint)serialized.Length;
                    lock (conn.ResponseWaiters.SyncRoot)
                    {
                        conn.ResponseWaiters[querynum] = answerwaiter;
                    }
                }
                // missedrange null means every packet is sent on the next pass, otherwise it holds
                // only the indices to resend; skipSendQuery true makes the next pass send nothing
                // and just wait again; timeout_wait is the current sync wait interval.
                Hashtable missedrange = null;
                bool skipSendQuery = false;
                int timeout_wait = m_TimeoutIntervalStart;
                int iteration = 0;
                // Each pass sends packets, sends QueryFinal on retries, then waits for sync;
                // continue starts another pass and the loop ends only by return, throw or
                // propagated exception.
                for (; ; )
                {
                    // iteration counts every pass, including ones that resend nothing; it goes
                    // into header byte 28, and once above 100 a sync timeout gives up.
                    iteration++;
                    if (!skipSendQuery)
                    {
                        for (int i = 0; i < packscount; i++)
                        {
                            // Hashtable keys are boxed ints compared by value, so Contains(i)
                            // matches the indices parsed from syncdata.
                            if (missedrange == null || missedrange.Contains(i))
                            {
                                // send packet
                                int usefulpacksize_ = Math.Min(pusefulsize, serialized.Length - i * pusefulsize);
                                // The last packet carries the remainder: with 2500 bytes and 1000
                                // per packet, i = 2 gives min(1000, 2500 - 2000) = 500 useful
                                // bytes and a 540-byte packet.
                                int psize_ = usefulpacksize_ + 40;
                                byte[] vz = new byte[psize_];
                                // BitConverter writes in machine byte order. Bytes 0–1 hold the
                                // protocol, 2–5 the packet size, 6–9 the packet index, 10–13 the
                                // packet count, 14–17 the total payload length and 18–25 the query
                                // number.
                                Array.Copy(BitConverter.GetBytes(clientproto), 0, vz, 0, 2);
                                Array.Copy(BitConverter.GetBytes(psize_), 0, vz, 2, 4);
                                Array.Copy(BitConverter.GetBytes(i), 0, vz, 6, 4);
                                Array.Copy(BitConverter.GetBytes(packscount), 0, vz, 10, 4);
                                Array.Copy(BitConverter.GetBytes(serialized.Length), 0, vz, 14, 4);
                                Array.Copy(BitConverter.GetBytes(querynum), 0, vz, 18, 8);
                                // Bytes 26–30 are single-byte fields: query type, the sending
                                // thread's priority, iteration, archive flag and msgtype.
                                vz[26] = (byte)querytype;
                                byte ThreadPriority_ = (byte)System.Threading.Thread.CurrentThread.Priority;
                                vz[27] = ThreadPriority_;
                                // The cast keeps only the low byte, so an iteration of 257 is
                                // written as 1.
                                vz[28] = (byte)iteration;
                                vz[29] = UseArchive_;
                                vz[30] = (byte)msgtype;
                                // Bytes 31 to 35 are set to zero, completing the 36-byte region
                                // that the header hash covers.
                                Array.Copy(BitConverter.GetBytes(0L), 0, vz, 31, 5);
                                uint HeaderHash_ = 0;
                                // Protocol 8793 hashes header bytes 0–35 with MD5 and keeps the
                                // first four bytes of the digest; 8794 and every other value use
                                // CRC32 over the same bytes. The payload itself is not hashed.
                                switch (clientproto)
                                {
                                    case 8793:
                                        byte[] hm = Objects.Crypt.GetMD5Bytes(vz, 0, 36);
                                        HeaderHash_ = BitConverter.ToUInt32(hm, 0);
                                        break;
                                    case 8794:
                                        HeaderHash_ = Objects.Crypt.GetCRC32(vz, 0, 36);
                                        break;
                                    default:
                                        HeaderHash_ = Objects.Crypt.GetCRC32(vz, 0, 36);
                                        break;
                                }
                                // The hash fills bytes 36–39, so the payload always starts at
                                // offset 40.
                                Array.Copy(BitConverter.GetBytes(HeaderHash_), 0, vz, 36, 4);
                                // Packet i carries payload bytes starting at i * pusefulsize, so
                                // indices listed in a missed sync map directly back to the same
                                // slices.
                                Array.Copy(serialized, i * pusefulsize, vz, 40, usefulpacksize_);
                                // After every tenth packet (i = 9, 19, ...) sending pauses up to 5
                                // ms on the stop event; if that event is set the wait returns at
                                // once and sending still continues.
                                if (i % 10 == 9) m_TCP.StopEvent.WaitOne(5, false);
                                if (conn.LogDebug)
                                {
                                    lanvaria.LogServer.TcpLog.Write(string.Format(
                                          "      --->@ Query sent. proto:{0}, query:{1}, iter:{2}, qsize:{3}, pack:{4}, psize:{5}, packs:{6}."
                                        , clientproto, querynum, iteration, serialized.Length, i, psize_, packscount
                                    ));
                                }
                                SendPacket(conn, vz);
                            }
                        }
                    }
                    // Fire-and-forget: with no answer expected and oneway set, nothing waits for
                    // sync and the finally block unregisters the sync waiter.
                    if (!waitresponse && oneway) return null;
                    // On passes after the first, protocols other than 8793 send a QueryFinal sync
                    // with empty data and the current iteration; 8793 sends nothing extra.
                    switch (clientproto)
                    {
                        case 8793:
                            break;
                        default:
                            if (iteration > 1)
                            {
                                byte[] bz = new byte[0];
                                internal_SendSync_QueryFinal(conn, querynum, iteration, bz);
                            }
                            break;
                    }
                    skipSendQuery = false;
                    // Only the first completed send pass stamps TickQuerySent; later passes leave
                    // it unchanged.
                    if (waitresponse && answerwaiter.TickQuerySent == 0) answerwaiter.TickQuerySent = (uint)Environment.TickCount;
                    // Sync waiting happens only for protocols other than 8793 and only when
                    // timeoutwaitresponse is not a positive finite value, that is when it is 0,
                    // negative or int.MaxValue. Otherwise control falls straight to break_waiting.
                    // For 8793 sync handling is folded into the answer wait.
                    if (clientproto != 8793
                        && !(timeoutwaitresponse > 0 && timeoutwaitresponse < int.MaxValue)
                    )
                    {
                        // The interval doubles before each wait until it reaches the half cap.
                        // Example: start 300 and cap 4000 give 600, 1200, 2400, 4800, after which
                        // it stays 4800 because the check precedes the doubling.
                        if (timeout_wait < m_TimeoutMaxQueryWaitSyncHalf) timeout_wait *= 2;
                        WaitHandle[] sync_and_response;
                        // Including the answer event lets an answer that arrives before any sync
                        // also end this wait.
                        if (waitresponse)
                        {
                            sync_and_response = new WaitHandle[]
                            {
                                syncwaiter.mresync, answerwaiter.mre
                            };
                        }
                        else
                        {
                            sync_and_response = new WaitHandle[]
                            {
                                syncwaiter.mresync
                            };
                        }
                        if (conn.LogDebug)
                        {
                            lanvaria.LogServer.TcpLog.Write(string.Format("    Now waiting for sync (new)... Sync[{0}], Answ[{1}], {2}", lanvaria.Objects.Utils.GetWaitHandle(sync_and_response[0]).ToInt32(), sync_and_response.Length > 1 ? lanvaria.Objects.Utils.GetWaitHandle(sync_and_response[1]).ToInt32().ToString() : "X", timeout_wait));
                        }
                        // WaitAny returns 0 for sync, 1 for the answer, or WaitHandle.WaitTimeout
                        // when the interval passes with neither set.
                        int waitsyncresult = WaitHandle.WaitAny(sync_and_response, timeout_wait, false);
                        switch (waitsyncresult)
                        {
                            case 0: // sync подтвердила получение: пропал вопрос/ответ, всё полностью получено или что-то пропущено
                                {
                                    // The event is reset first so the same signal cannot satisfy
                                    // the next wait; synctype and syncdata are read after the
                                    // reset.
                                    syncwaiter.mresync.Reset();

                                    switch (syncwaiter.synctype)
                                    {
                                        // A normal sync breaks out of both switches and falls
                                        // through to break_waiting to wait for the answer.
                                        case EQueryType.SyncQueryNormal:
                                            if (conn.LogDebug)
                                            {
                                                lanvaria.LogServer.TcpLog.Write(string.Format("    Got Sync normal (query) [{0}], qn:{1}", lanvaria.Objects.Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), querynum));
                                            }
                                            break;
                                        // A missed sync restarts the interval and rebuilds
                                        // missedrange from syncdata as consecutive 4-byte packet
                                        // indices; continue starts a pass resending only those.
                                        // Example: 8 bytes holding 2 and 5 resend packets 2 and 5.
                                        // Fewer than 4 bytes set missedrange to null, so the whole
                                        // query is resent. Trailing bytes beyond a multiple of
                                        // four are ignored.
                                        case EQueryType.SyncQueryMissed:
                                            {
                                                if (conn.LogDebug)
                                                {
                                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Got Sync missed (query) [{0}], qn:{1}", lanvaria.Objects.Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), querynum));
                                                }
                                                timeout_wait = m_TimeoutIntervalStart;
                                                if (missedrange == null) missedrange = new Hashtable();
                                                missedrange.Clear();
                                                byte[] fmt3 = syncwaiter.syncdata;
                                                int fmt3count = fmt3.Length / 4;
                                                if (fmt3count > 0)
                                                {
                                                    for (int i = 0; i < fmt3count; i++)
                                                    {
                                                        int curpack = BitConverter.ToInt32(fmt3, i * 4);
                                                        missedrange[curpack] = curpack;
                                                    }
                                                }
                                                else missedrange = null;
                                            }
                                            continue;
                                        // Abort ends sync waiting and goes on to the answer
                                        // handling below.
                                        case EQueryType.Abort:
                                            if (conn.LogDebug)
                                            {
                                                lanvaria.LogServer.TcpLog.Write(string.Format("    Got Abort, qn:{0}", querynum));
                                            }
                                            goto break_waiting;
                                        // Any other sync type triggers a pass without resending;
                                        // since this block only runs for protocols other than
                                        // 8793, that pass sends a QueryFinal and waits again.
                                        default:
                                            if (conn.LogDebug)
                                            {
                                                lanvaria.LogServer.TcpLog.Write(string.Format("    Got error sync (query) [{0}]: {1}, qn:{2}", lanvaria.Objects.Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), syncwaiter.synctype, querynum));
                                            }
                                            skipSendQuery = true;
                                            continue;
                                    }
                                }
                                break;
                            // An answer that arrives before any sync ends sync waiting directly.
                            case 1: // answer
                                {
                                    if (conn.LogDebug)
                                    {
                                        lanvaria.LogServer.TcpLog.Write(string.Format("    Got Answer, qn:{0}", querynum));
                                    }
                                    goto break_waiting;
                                }
                            default: // timeout
                                {
                                    // Any WaitAny result other than a timeout is treated like an
                                    // answer and leaves for break_waiting.
                                    if (waitsyncresult != WaitHandle.WaitTimeout) goto break_waiting;
                                    if (conn.LogDebug)
                                    {
                                        lanvaria.LogServer.TcpLog.Write(string.Format("    Got Timeout Sync (query), qn:{0}, iter:{1}", querynum, iteration));
                                    }
                                    // && binds tighter than ||: give up when iteration exceeds
                                    // 100, or when the interval has reached the half cap and the
                                    // time since tickstart exceeds m_TimeoutMaxQueryWaitSync. The
                                    // unchecked uint subtraction survives TickCount wrapping.
                                    // Example: interval 4800, cap 4000, 31000 ms elapsed against a
                                    // 30000 limit throws.
                                    if (iteration > 100 || timeout_wait >= m_TimeoutMaxQueryWaitSyncHalf && unchecked((uint)Environment.TickCount - syncwaiter.tickstart) > m_TimeoutMaxQueryWaitSync)
                                    {
                                        throw new BinaryTcpException(
                                            string.Format(
                                            "Timeout waiting sync response on query '{3}' N{4} [:{0} <-> {1}:{2}]",
                                            (conn.sock.LocalEndPoint as System.Net.IPEndPoint).Port,
                                            (conn.sock.RemoteEndPoint as System.Net.IPEndPoint).Address,
                                            (conn.sock.RemoteEndPoint as System.Net.IPEndPoint).Port,
                                            method, querynum
                                            ));
                                    }
                                    else
                                    {
                                        // Retry without resending: the next pass sends only a
                                        // QueryFinal (iteration is now above 1) and waits with the
                                        // doubled interval.
                                        skipSendQuery = true;
                                        goto continue_waiting;
                                    }
                                }
                        }
                    }
                // Reached after a normal sync, an abort, an answer, a non-timeout wait result, or
                // directly when sync waiting was skipped.
                break_waiting:
                    if (waitresponse)
                    {
                        bool success = true;
                        // 0 or int.MaxValue selects protocol-specific waiting with no overall
                        // timeout; any other value gets a single timed wait on the answer event.
                        if (timeoutwaitresponse == 0 || timeoutwaitresponse == int.MaxValue)
                        {
                            switch (clientproto)
                            {
                                // Protocol 8793 waits with no timeout for sync or answer: only
                                // Abort or an answer ends the wait, other syncs are reset and
                                // ignored, and success stays true.
                                case 8793:
                                    {
                                        for (;;)
                                        {
                                            WaitHandle[] sync_and_response = { syncwaiter.mresync, answerwaiter.mre };
                                            // WaitAny without a timeout blocks until one of the
                                            // two events is set.
                                            int wsync = WaitHandle.WaitAny(sync_and_response);
                                            switch (wsync)
                                            {
                                                case 0:
                                                    {
                                                        syncwaiter.mresync.Reset();
                                                        switch (syncwaiter.synctype)
                                                        {
                                                            case EQueryType.Abort:
                                                                if (conn.LogDebug)
                                                                {
                                                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Got Abort, qn:{0}", querynum));
                                                                }
                                                                goto break_recv_waiting;
                                                            default:
                                                                if (conn.LogDebug)
                                                                {
                                                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Continue waiting, qn:{0}", querynum));
                                                                }
                                                                break;
                                                        }
                                                    }
                                                    break;
                                                case 1: // answer
                                                    {
                                                        if (conn.LogDebug)
                                                        {
                                                            lanvaria.LogServer.TcpLog.Write(string.Format("    Got Answer, qn:{0}", querynum));
                                                        }
                                                        goto break_recv_waiting;
                                                    }
                                                default:
                                                    goto break_recv_waiting;
                                            }
                                        }
                                    }
                                // Protocol 8794 waits in growing intervals and, when an interval
                                // passes silently, sends a check query; the peer's OK or Err reply
                                // decides whether waiting goes on.
                                case 8794:
                                    {
                                        timeout_wait = m_TimeoutIntervalRecheckStart;
                                        // current_sync_wait_time is the time left in the current
                                        // interval, with 0 meaning start a new one.
                                        // current_recheck_iteration counts check queries sent,
                                        // problem_checkquery_times counts unanswered checks in a
                                        // row, and check_sent marks a check awaiting its reply.
                                        int current_sync_wait_time = 0;
                                        int current_recheck_iteration = 0;
                                        int problem_checkquery_times = 0;
                                        bool check_sent = false;
                                        for (; ; ) // wait multiple syncs
                                        {
                                            // Clears any earlier signal before each wait.
                                            syncwaiter.mresync.Reset();
                                            WaitHandle[] sync_and_answer = {syncwaiter.mresync, answerwaiter.mre};
                                            int tickcount = Environment.TickCount;
                                            if (current_sync_wait_time == 0)
                                            {
                                                if (timeout_wait <  m_TimeoutIntervalRecheckStop)
                                                {
                                                    timeout_wait *= 2;
                                                }
                                                current_sync_wait_time = timeout_wait;
                                                if (conn.LogDebug)
                                                {
                                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Now waiting for response (new)... Sync[{0}], Answ[{1}], {2}", lanvaria.Objects.Utils.GetWaitHandle(sync_and_answer[0]).ToInt32(), lanvaria.Objects.Utils.GetWaitHandle(sync_and_answer[1]).ToInt32(), current_sync_wait_time));
                                                }
                                            }
                                            else
                                            {
                                                if (conn.LogDebug)
                                                {
                                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Continue waiting for response (new)... Sync[{0}], Answ[{1}], {2}", lanvaria.Objects.Utils.GetWaitHandle(sync_and_answer[0]).ToInt32(), lanvaria.Objects.Utils.GetWaitHandle(sync_and_answer[1]).ToInt32(), current_sync_wait_time));
                                                }
                                            }
                                            // current_sync_wait_time is zeroed so that a timeout
                                            // starts a fresh, doubled interval on the next pass.
                                            int waited_time = current_sync_wait_time;
                                            current_sync_wait_time = 0;
                                            var wasyncoranswer = WaitHandle.WaitAny(sync_and_answer, waited_time, false);
                                            switch (wasyncoranswer)
                                            {
                                                case 0: // sync
                                                    {
                                                        // A sync that ends the wait early leaves the rest of
                                                        // the interval for the next pass instead of
                                                        // restarting it. Example: a 4000 ms interval and a
                                                        // sync after 1500 ms give a next wait of 2500 ms
                                                        // with no doubling. When elapsed time reaches or
                                                        // exceeds the interval, Math.Max yields 0 and a new
                                                        // interval starts.
                                                        int tickcount2 = Environment.TickCount;
                                                        var setlong = unchecked((uint)tickcount2 - (uint)tickcount);
                                                        current_sync_wait_time = Math.Max(0, waited_time - (int)setlong);
                                                        syncwaiter.mresync.Reset();
                                                        switch (syncwaiter.synctype)
                                                        {
                                                            // An OK reply clears the problem count and
                                                            // check_sent, so the next silent interval sends a
                                                            // fresh check instead of counting as a failure.
                                                            case EQueryType.SyncCheckAnswerOk:
                                                                problem_checkquery_times = 0;
                                                                check_sent = false;
                                                                if (conn.LogDebug)
                                                                {
                                                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Got OK Sync (checkquery) [{0}], qn:{1}", lanvaria.Objects.Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), querynum));
                                                                }
                                                                break;
                                                            // An Err reply ends waiting with success false,
                                                            // which raises the answer-timeout exception below.
                                                            case EQueryType.SyncCheckAnswerErr:
                                                                {
                                                                    if (conn.LogDebug)
                                                                    {
                                                                        lanvaria.LogServer.TcpLog.Write(string.Format("    Got ERR Sync (checkquery) [{0}]. Break waiting. qn:{1}", lanvaria.Objects.Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), querynum));
                                                                    }
                                                                    success = false;
                                                                    goto break_recv_waiting;
                                                                }
                                                            // Abort ends waiting with success still true, so the
                                                            // answer waiter's ToThrow or ResponseObject is used
                                                            // as it stands.
                                                            case EQueryType.Abort:
                                                                if (conn.LogDebug)
                                                                {
                                                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Got Abort, qn:{0}", querynum));
                                                                }
                                                                goto break_recv_waiting;
                                                            // Other sync types are ignored and waiting continues
                                                            // for the rest of the interval.
                                                            default:
                                                                if (conn.LogDebug)
                                                                {
                                                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Got error sync (checkquery) [{0}]: {1}, qn:{2}", lanvaria.Objects.Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), syncwaiter.synctype, querynum));
                                                                }
                                                                break;
                                                        }
                                                    }
                                                    break;
                                                case 1: // answer
                                                    {
                                                        if (conn.LogDebug)
                                                        {
                                                            lanvaria.LogServer.TcpLog.Write(string.Format("    Got Answer, qn:{0}", querynum));
                                                        }
                                                        goto break_recv_waiting;
                                                    }
                                                default: // timeout
                                                    {
                                                        // Any WaitAny result other than a timeout ends
                                                        // waiting as if an answer came.
                                                        if (wasyncoranswer != WaitHandle.WaitTimeout) goto break_recv_waiting;
                                                        // A check was sent and its reply did not come within
                                                        // the interval. Example with
                                                        // m_MaxRecheckProblemCount 3: the first silent
                                                        // interval sends a check, the next two send further
                                                        // checks with the count at 1 and 2, and the fourth
                                                        // reaches 3 and fails.
                                                        if (check_sent)
                                                        {
                                                            if (conn.LogDebug)
                                                            {
                                                                lanvaria.LogServer.TcpLog.Write(string.Format("    Got Timeout Sync (checkquery), qn:{0}, xiter:{1}", querynum, current_recheck_iteration));
                                                            }
                                                            problem_checkquery_times++;
                                                            if (problem_checkquery_times < m_MaxRecheckProblemCount)
                                                            {
                                                                goto send_check_query;
                                                            }
                                                            else
                                                            {
                                                                if (conn.LogDebug)
                                                                {
                                                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Lost sync (checkquery) {0} times. Break waiting. qn:{1}", m_MaxRecheckProblemCount, querynum));
                                                                }
                                                                success = false;
                                                            }
                                                            // Reached only once the limit is hit, because a
                                                            // retry jumps to send_check_query; waiting ends with
                                                            // success false.
                                                            goto break_recv_waiting;
                                                        }
                                                        else
                                                        {
                                                            // No check is pending, so this first silent interval
                                                            // leads to sending one.
                                                            if (conn.LogDebug)
                                                            {
                                                                lanvaria.LogServer.TcpLog.Write(string.Format("    Time to checkquery, qn:{0}, xiter:{1}", querynum, current_recheck_iteration + 1));
                                                            }
                                                        }
                                                    // Sends SyncCheckQuery with empty data and the
                                                    // incremented recheck counter as its iteration; the
                                                    // next pass waits a new, doubled interval for the OK
                                                    // or Err reply.
                                                    send_check_query:
                                                        current_recheck_iteration++;
                                                        var bz = new byte[0];
                                                        internal_SendSync_QueryCheck(conn, querynum, current_recheck_iteration, bz);
                                                        check_sent = true;
                                                        break;
                                                    }
                                            }
                                        }
                                    }
                                // Other protocols do no waiting here and go straight to result
                                // handling with success true.
                                default:
                                    goto break_recv_waiting;
                            }
                        }
                        else
                        {
                            // Only the answer event is watched in this timed wait; sync signals
                            // are not consulted, and success reflects whether the answer came in
                            // time.
                            success = answerwaiter.mre.WaitOne(timeoutwaitresponse);
                            if (!success)
                            {
                                if (conn.LogDebug)
                                {
                                    lanvaria.LogServer.TcpLog.Write(string.Format("    Got Timeout Answer, qn:{0}", querynum));
                                }
                            }
                        }
                    // All answer-wait paths meet here; the response waiter is unregistered before
                    // its result is read, and the finally block removes it again as well.
                    break_recv_waiting:
                        if (m_LogMethods)
                        {
                            lanvaria.LogServer.TcpLog.Write(string.Format("Recv X KB from {0}. {1}: '{2}' "
                                , conn.endpointr.ToString()
                                , querytype, method));
                        }
                        lock (conn.ResponseWaiters.SyncRoot)
                        {
                            conn.ResponseWaiters.Remove(querynum);
                        }
                        if (success)
                        {
                            // A ToThrow set on the waiter is rethrown here, so a failure reported
                            // by the remote side surfaces as an exception in the caller's thread.
                            if (answerwaiter.ToThrow != null)
                            {
                                // Read exception from back-side to current
                                throw answerwaiter.ToThrow;
                            }
                            else
                            {
                                // Returned parameters are copied element by element only when both
                                // arrays exist and their lengths match; otherwise the caller's
                                // array is left unchanged. The local shares the array with
                                // e.methodparams, so the copies are visible to the caller.
                                if (answerwaiter.ResponseParams != null && methodparams != null)
                                {
                                    if (answerwaiter.ResponseParams.Length == methodparams.Length)
                                    {
                                        for (int i = 0; i < methodparams.Length; i++)
                                        {
                                            methodparams[i] = answerwaiter.ResponseParams[i];
                                        }
                                    }
                                }
                                return answerwaiter.ResponseObject;
                            }
                        }
                        else
                        {
                            // success is false after an Err check reply, after too many unanswered
                            // checks, or when the timed answer wait expired; the message names
                            // local port, remote address and port, method and query number.
                            throw new BinaryTcpException(
                                   string.Format(
                                    "Timeout waiting answer on query '{3}' N{4} [:{0} <-> {1}:{2}]",
                                    (conn.sock.LocalEndPoint as System.Net.IPEndPoint).Port,
                                    (conn.sock.RemoteEndPoint as System.Net.IPEndPoint).Address,
                                    (conn.sock.RemoteEndPoint as System.Net.IPEndPoint).Port,
                                    method, querynum
                                   )
                               );
                        }
                    }
                    else return null;
                // Target of the sync-timeout retry; continue starts the next pass of the outer
                // loop.
                continue_waiting:
                    continue;
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                // On thread abort the peer is sent a QueryAbort sync for this query before the
                // exception propagates.
                if (conn.LogDebug)
                {
                    lanvaria.LogServer.TcpLog.Write(string.Format("### ---> Aborting query. qn:{0}", querynum));
                }
                internal_SendSync_QueryAbort(conn, querynum);
                throw ex;
            }
            catch (SocketException ex)
            {
                // Socket errors are wrapped in BinaryTcpException, while BinaryTcpException thrown
                // inside the try passes through unchanged.
                throw new BinaryTcpException(ex);
            }
            finally
            {
                // Runs on every exit, including returns, thrown exceptions and thread abort, so
                // neither table keeps an entry for this query number.
                lock (conn.SyncWaiters.SyncRoot)
                {
                    conn.SyncWaiters.Remove(querynum);
                }
                if (answerwaiter != null)
                {
                    lock (conn.ResponseWaiters.SyncRoot)
                    {
                        conn.ResponseWaiters.Remove(querynum);
                    }
                }
                // syncwaiter is always set by this point; answerwaiter is null when no answer was
                // expected.
                if (syncwaiter != null) syncwaiter.Dispose();
                if (answerwaiter != null) answerwaiter.Dispose();
            }
        }
        /// <summary>
        /// Convenience overload that packs the arguments with msgtype None and delegates to the
        /// parameter-object version.
        /// </summary>
        private void internal_SendAnswer(COkTcpConnection conn, long querynum, short proto, string method, byte[] bytes)
        {
            var args = new CRemoteAnswerParam();
            args.conn = conn;
            args.querynum = querynum;
            args.proto = proto;
            args.method = method;
            args.serialized = bytes;
            args.msgtype = ETcpMsgType.None;
            internal_SendAnswer(args);
        }
        /// <summary>
        /// Sends an answer under the query's own number and the given protocol, using the same
        /// packet format and resend loop as a query, with type Answer in byte 26. It then waits for
        /// the receiving side's sync before finishing. There is no response waiter and no early
        /// return. For protocol 8793 a single pass is made with no waiting.
        /// </summary>
        private void internal_SendAnswer(CRemoteAnswerParam e)
        {
            var conn = e.conn;
            var querynum = e.querynum;
            var proto = e.proto;
            var method = e.method;
            var serialized = e.serialized;
            var msgtype = e.msgtype;
            if (m_LogMethods)
            {
                lanvaria.LogServer.TcpLog.Write(string.Format(
                    "Send {0} KB to {1}. {2}: '{3}'"
                    , serialized.Length / 1024, conn.endpointr.ToString(), "Answer", method
                ));
            }
            // The answer's sync waiter goes into the same SyncWaiters table as query waiters,
            // keyed by the query number being answered.
            CSyncWaiter syncwaiter;
            syncwaiter = new CSyncWaiter();
            syncwaiter.QueryNum = querynum;
            lock (conn.SyncWaiters.SyncRoot)
            {
                conn.SyncWaiters[querynum] = syncwaiter;
            }

            try
            {
                // Compression happens inside the try, so the waiter registered above is still
                // removed if encoding throws.
                byte UseArchive_ = 0;
                if (conn.UseArchive)
                {
                    UseArchive_ = 1;
                    serialized = lanvaria.Objects.ArrayCompressor.Encode(serialized);
                }
                // отправка
                int psize_max = Math.Min(m_MaxPackSize, serialized.Length + 40);
                // Same split as for queries: ceiling division of the possibly compressed length
                // into pusefulsize slices, each behind a 40-byte header. A non-empty payload is
                // required here too.
                int pusefulsize = psize_max - 40;
                int packscount = ((serialized.Length - 1) / pusefulsize) + 1;

                if (conn.LogDebug)
                {
                    lanvaria.LogServer.TcpLog.Write(string.Format(
                       "$$$ ---> Answer. qn:{0}, qsize:{1}, packs:{2}."
                        , querynum, serialized.Length, packscount
                    ));
                }
                // Same loop state as in internal_SendQuery: missedrange limits resends,
                // skipSendQuery makes a pass wait only, and timeout_wait grows toward the half
                // cap.
                Hashtable missedrange = null;
                bool skipSendQuery = false;
                int timeout_wait = m_TimeoutIntervalStart;
                int iteration = 0;
                for (; ; )
                {
                    iteration++;
                    if (!skipSendQuery)
                    {
                        for (int i = 0; i < packscount; i++)
                        {
                            if (missedrange == null || missedrange.Contains(i))
                            {
                                // send packet
                                int usefulpacksize_ = Math.Min(pusefulsize, serialized.Length - i * pusefulsize);
                                int psize_ = usefulpacksize_ + 40;
                                byte[] vz = new byte[psize_];
                                // Header layout matches the query header; the protocol is the one
                                // passed in, not the connection's OppositeProto.
                                Array.Copy(BitConverter.GetBytes(proto), 0, vz, 0, 2);
                                Array.Copy(BitConverter.GetBytes(psize_), 0, vz, 2, 4);
                                Array.Copy(BitConverter.GetBytes(i), 0, vz, 6, 4);
                                Array.Copy(BitConverter.GetBytes(packscount), 0, vz, 10, 4);
                                Array.Copy(BitConverter.GetBytes(serialized.Length), 0, vz, 14, 4);
                                Array.Copy(BitConverter.GetBytes(querynum), 0, vz, 18, 8);
                                EQueryType QueryType_ = EQueryType.Answer;
                                vz[26] = (byte)QueryType_;
                                byte ThreadPriority_ = (byte)System.Threading.Thread.CurrentThread.Priority;
                                vz[27] = ThreadPriority_;
                                vz[28] = (byte)iteration;
                                vz[29] = UseArchive_;
                                vz[30] = (byte)msgtype;
                                Array.Copy(BitConverter.GetBytes(0L), 0, vz, 31, 5);
                                uint HeaderHash_ = 0;
                                switch (proto)
                                {
                                    case 8793:
                                        byte[] hm = Objects.Crypt.GetMD5Bytes(vz, 0, 36);
                                        HeaderHash_ = BitConverter.ToUInt32(hm, 0);
                                        break;
                                    case 8794:
                                        HeaderHash_ = Objects.Crypt.GetCRC32(vz, 0, 36);
                                        break;
                                    default:
                                        HeaderHash_ = Objects.Crypt.GetCRC32(vz, 0, 36);
                                        break;
                                }
                                Array.Copy(BitConverter.GetBytes(HeaderHash_), 0, vz, 36, 4);
                                Array.Copy(serialized, i * pusefulsize, vz, 40, usefulpacksize_);
                                // Same pacing as for queries: every tenth packet waits up to 5 ms
                                // on the stop event.
                                if (i % 10 == 9) m_TCP.StopEvent.WaitOne(5, false);
                                if (conn.LogDebug)
                                {
                                    // Logs the first and last four bytes of the packet; for
                                    // packets shorter than 44 bytes startint is read from the
                                    // header hash field at 36 instead of the payload.
                                    var startint = BitConverter.ToUInt32(vz, 36);
                                    if (vz.Length >= 44) startint = BitConverter.ToUInt32(vz, 40);
                                    var endint = BitConverter.ToUInt32(vz, vz.Length - 4);
                                    lanvaria.LogServer.TcpLog.Write(string.Format(
                                        "        --->@ Answer sent. proto:{0}, qn:{1}, iter:{2}, qsize:{3}, pack:{4}, psize:{5}, packs:{6}. StartInt:{7}, EndInt:{8}"
                                        , proto, querynum, iteration, serialized.Length, i, psize_, packscount, startint, endint
                                    ));
                                }
                                SendPacket(conn, vz);
                            }
                        }
                    }
                    // On passes after the first, protocols other than 8793 send an AnswerFinal
                    // sync with empty data and the iteration number.
                    switch (proto)
                    {
                        case 8793:
                            break;
                        default:
                            if (iteration > 1)
                            {
                                byte[] bz = new byte[0];
                                internal_SendSync_AnswerFinal(conn, querynum, iteration, bz);
                            }
                            break;
                    }
                    skipSendQuery = false;
                    // ждем финального подтверждения от клиента
                    switch (proto)
                    {
                        // Protocol 8793 waits for nothing; the break below ends the loop after
                        // this single pass.
                        case 8793:
                            break;
                        default:
                            {
                                // Same doubling toward m_TimeoutMaxQueryWaitSyncHalf as in the
                                // query loop.
                                if (timeout_wait < m_TimeoutMaxQueryWaitSyncHalf) timeout_wait *= 2;
                                // Only the sync event is watched; an answer sender has no response
                                // event to wait on.
                                if (syncwaiter.mresync.WaitOne(timeout_wait, false))
                                {
                                    syncwaiter.mresync.Reset();

                                    switch (syncwaiter.synctype)
                                    {
                                        // Abort and a normal sync both finish sending.
                                        case EQueryType.Abort:
                                            goto break_waiting;
                                        case EQueryType.SyncAnswerNormal:
                                            if (conn.LogDebug)
                                            {
                                                lanvaria.LogServer.TcpLog.Write(string.Format("    Got Sync normal (answer) [{0}], qn:{1}", lanvaria.Objects.Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), querynum));
                                            }
                                            goto break_waiting;
                                        // Same handling as a missed query: the interval restarts
                                        // and the listed 4-byte indices are resent, or everything
                                        // when syncdata holds fewer than 4 bytes.
                                        case EQueryType.SyncAnswerMissed:
                                            if (conn.LogDebug)
                                            {
                                                lanvaria.LogServer.TcpLog.Write(string.Format("    Got Sync missed (answer) [{0}], qn:{1}", lanvaria.Objects.Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), querynum));
                                            }
                                            timeout_wait = m_TimeoutIntervalStart;
                                            if (missedrange == null) missedrange = new Hashtable();
                                            missedrange.Clear();
                                            byte[] fmt3 = syncwaiter.syncdata;
                                            int fmt3count = fmt3.Length / 4;
                                            if (fmt3count > 0)
                                            {
                                                for (int i = 0; i < fmt3count; i++)
                                                {
                                                    int curpack = BitConverter.ToInt32(fmt3, i * 4);
                                                    missedrange[curpack] = curpack;
                                                }
                                            }
                                            else missedrange = null;
                                            continue;
                                        // Any other sync type leads to a pass without resending,
                                        // which sends an AnswerFinal and waits again.
                                        default:
                                            if (conn.LogDebug)
                                            {
                                                lanvaria.LogServer.TcpLog.Write(string.Format("    Got error sync (answer) [{0}]: {1}, qn:{2}", lanvaria.Objects.Utils.GetWaitHandle(syncwaiter.mresync).ToInt32(), syncwaiter.synctype, querynum));
                                            }
                                            skipSendQuery = true;
                                            continue;
                                    }

                                }
                                else
                                {
                                    if (conn.LogDebug)
                                    {
                                        lanvaria.LogServer.TcpLog.Write(string.Format("    Got Timeout Sync (answer), qn:{0}, iter:{1}", querynum, iteration));
                                    }
                                    // Same give-up rule as for queries: more than 100 passes, or
                                    // the half cap reached with total elapsed time beyond
                                    // m_TimeoutMaxQueryWaitSync.
                                    if (iteration > 100 || timeout_wait >= m_TimeoutMaxQueryWaitSyncHalf && unchecked((uint)Environment.TickCount - syncwaiter.tickstart) > m_TimeoutMaxQueryWaitSync)
                                    {
                                        throw new BinaryTcpException(
                                            string.Format(
                                            "Timeout waiting sync response on answer (query was: '{3}' N{4}) [:{0} <-> {1}:{2}]",
                                            (conn.sock.LocalEndPoint as System.Net.IPEndPoint).Port,
                                            (conn.sock.RemoteEndPoint as System.Net.IPEndPoint).Address,
                                            (conn.sock.RemoteEndPoint as System.Net.IPEndPoint).Port,
                                            method, querynum
                                            )
                                        );
                                    }
                                    else
                                    {
                                        // Retry without resending; the next pass sends AnswerFinal
                                        // because iteration is above 1.
                                        skipSendQuery = true;
                                        goto continue_sending;
                                    }
                                }
                            }
                    }


                    // Reached only for protocol 8793, since every other branch above ends in goto,
                    // continue or throw.
                    break; // выход из цикла
                // Target for Abort and normal sync; leaves the loop.
                break_waiting:
                    break; // выход из цикла
                // Target for a sync timeout within limits; starts the next pass.
                continue_sending:
                    continue;
                } // for

                // все отправлено
                // проставляем тик

                var curseries = conn.PerformedQueries[querynum] as CSeriesInfo;
                // Only after a completed send: a missing entry or one that is not a CSeriesInfo
                // yields null and is skipped. Otherwise ticklastping is set m_PerformedLifeSpan -
                // 2000 ms into the past. Example: TickCount 100000 and lifespan 60000 give 42000,
                // an entry that looks 58000 ms old.
                if (curseries != null)
                {
                    curseries.ticklastping = unchecked((uint)(Environment.TickCount - m_PerformedLifeSpan + 2000));
                }


            }
            finally
            {
                // Runs on normal completion and on exceptions alike, unregistering and disposing
                // the answer's sync waiter.
                lock (conn.SyncWaiters.SyncRoot)
                {
                    conn.SyncWaiters.Remove(querynum);
                }
                if (syncwaiter != null) syncwaiter.Dispose();
            }
        }
        /// <summary>
        /// Each helper here sends one sync message of a fixed EQueryType through internal_SendSync,
        /// passing the query number, an iteration value and a payload.
        /// </summary>
        private void internal_SendSync_GotNormalQuery(COkTcpConnection conn, long querynum, int iteration, byte[] bytes)
        {
            internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncQueryNormal);
        }
        /// <summary>
        /// Sync type SyncQueryMissed; the query loop above reads this type's syncdata as
        /// consecutive 4-byte packet indices.
        /// </summary>
        private void internal_SendSync_GotMissedQuery(COkTcpConnection conn, long querynum, int iteration, byte[] bytes)
        {
            internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncQueryMissed);
        }
        /// <summary>
        /// Sync type SyncAnswerNormal, the type that ends the answer loop's waiting.
        /// </summary>
        private void internal_SendSync_GotNormalAnswer(COkTcpConnection conn, long querynum, int iteration, byte[] bytes)
        {
            internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncAnswerNormal);
        }
        /// <summary>
        /// Sync type SyncAnswerMissed; the answer loop reads its syncdata as 4-byte packet indices
        /// to resend.
        /// </summary>
        private void internal_SendSync_GotMissedAnswer(COkTcpConnection conn, long querynum, int iteration, byte[] bytes)
        {
            internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncAnswerMissed);
        }
        /// <summary>
        /// internal_SendQuery sends this on every pass after the first for protocols other than
        /// 8793, with an empty payload.
        /// </summary>
        private void internal_SendSync_QueryFinal(COkTcpConnection conn, long querynum, int iteration, byte[] bytes)
        {
            internal_SendSync(conn, querynum, iteration, bytes, EQueryType.QueryFinal);
        }
        /// <summary>
        /// internal_SendAnswer sends this on every pass after the first for protocols other than
        /// 8793, with an empty payload.
        /// </summary>
        private void internal_SendSync_AnswerFinal(COkTcpConnection conn, long querynum, int iteration, byte[] bytes)
        {
            internal_SendSync(conn, querynum, iteration, bytes, EQueryType.AnswerFinal);
        }
        /// <summary>
        /// The protocol 8794 wait loop sends this when an interval passes silently, with the
        /// recheck counter as the iteration and an empty payload.
        /// </summary>
        private void internal_SendSync_QueryCheck(COkTcpConnection conn, long querynum, int iteration, byte[] bytes)
        {
            internal_SendSync(conn, querynum, iteration, bytes, EQueryType.SyncCheckQuery);
        }
    }
}
