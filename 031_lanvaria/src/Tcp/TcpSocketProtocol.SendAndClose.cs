/*
 * Sends packets over query connections and tears down connection state when a socket ends.
 * SendPacket either writes a packet synchronously, polling with Select and closing the socket if
 * the send runs past a time limit, or hands it to AddPacketToAsyncSendQueue. Queued packets are
 * drained by one background thread, AsyncSendPacketThreadFunc, which scans m_Connections
 * round-robin, batches ready sockets into one Select call, sends one chunk per writable socket and
 * backs off from failing ones. On socket end, SockFinal drops the connection from every tracking
 * table, fails all waiters and may abort running query performers. SockWriterSyncFunc is a
 * separate worker loop that runs queued handlers until it dequeues an int.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using lanvaria.Service;

using lanvaria.Objects;
using lanvaria.LogServer;

namespace lanvaria.Tcp
{
	#region class TcpSocketProtocol
    public partial class TcpSocketProtocol
    {
        /// <summary>
        /// Groups a port and endpoint with a socket list and two tables of the same shape that
        /// SockFinal receives as socksXX, connsXX and datasXX.
        /// </summary>
        private class MultiSockThreadInfo
        {
            public int port;
            public IPEndPoint endpoint;
            public ArrayList socksXX = new ArrayList();
            public Hashtable connsXX = new Hashtable();
            public Hashtable datasXX = new Hashtable();
        }

        #region socket handle events

        /// <summary>
        /// Logs the exception only when transport error logging is on, but always wakes every
        /// waiter with it, so blocked callers get the actual failure.
        /// </summary>
        private void SockCatch(ISocketLike isock, COkTcpConnection conn, TcpConnection tcp, Exception ex)
        {
            if (conn.LogTransportErrors)
                TcpLog.Write(ex.ToString());
            ClearWaitersOnSocketFinish(conn, ex);
        }

        private void SockFinal(ISocketLike isock, COkTcpConnection conn, TcpConnection tcp, ArrayList socksXX, Hashtable connsXX, Hashtable datasXX)
        {
            // Both branches take the lock on socksXX.SyncRoot, which also guards connsXX and
            // datasXX; with a null isock, only the handle-keyed entries are removed.
            if (isock != null)
            {
                lock (socksXX.SyncRoot)
                {
                    socksXX.Remove(isock);
                    connsXX.Remove(conn.handle);
                    datasXX.Remove(conn.handle);
                }
            }
            else
            {
                lock (socksXX.SyncRoot)
                {
                    connsXX.Remove(conn.handle);
                    datasXX.Remove(conn.handle);
                }
            }

            if (isock != null) tcp.SocketClosing(isock);
            isock = null;

            // Removing the connection here, before its waiters are failed, stops the async send
            // thread and GetAsyncSendPacketsStat from picking it up again.
            lock (m_Connections.SyncRoot) m_Connections.Remove(conn);
            lock (m_ConnectionsH.SyncRoot) m_ConnectionsH.Remove(conn.handle);

            // Whatever caused the close, waiters still pending at this point receive a
            // ConnectionAborted error.
            SocketException sockex = new SocketException((int)SocketError.ConnectionAborted);
            ClearWaitersOnSocketFinish(conn, sockex);
            ClearPerformersOnSocketFinish(conn);
            if (conn.LogTransport)
                TcpLog.Write("Connection! Finished");
            conn.MakeSocketClosed();
        }

        // add new writter event for thread
        private void SockWriterSyncFunc(object[] param)
        {
            // param holds the event queue, the event that wakes this thread, and a flag that, ORed
            // with m_LogListener, turns on start and finish logging.
            Queue EventQueue = param[0] as Queue;
            ManualResetEvent ReaderEvent = param[1] as ManualResetEvent;

            bool logembeded = (bool)param[2];
            logembeded = m_LogListener | logembeded;

            if (logembeded) TcpLog.Write(String.Format("{0}. Writer thread started", m_ConfigS));
            try
            {
                for (; ; ) // for not breakable
                {
                    try
                    {
                        // sync queue
                        object nextEvent = null;
                        // The empty check and the Reset happen under the queue lock, so the event
                        // is only cleared while the queue is seen empty; WaitOne below then blocks
                        // until the event is set again.
                        lock (EventQueue.SyncRoot)
                        {
                            if (EventQueue.Count > 0)
                            {
                                nextEvent = EventQueue.Dequeue();
                            }
                            else ReaderEvent.Reset();
                        }

                        if (nextEvent != null)
                        {
                            // Queue items are either a CThreadStartInfo, whose InvokerAlternative
                            // runs on this thread with InvokerParam, or a boxed int, which ends
                            // the loop; any other object is dequeued and dropped.
                            ResourceCounter.CThreadStartInfo nextthreadinfo = nextEvent as ResourceCounter.CThreadStartInfo;
                            if (nextthreadinfo != null)
                            {
                                CommonHandler ch = nextthreadinfo.InvokerAlternative;
                                object[] prm = nextthreadinfo.InvokerParam;

                                ch(prm);
                            }
                            else if (nextEvent is int)
                            {
                                //quit
                                return;
                            }
                        }
                        else
                        {
                            // waiting signal then continue
                            ReaderEvent.WaitOne();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing handler is only logged, and the loop goes on with the next
                        // item.
                        TcpLog.Write(ex.ToString());
                    }
                }
            }
            finally
            {
                if (logembeded) TcpLog.Write("Writer thread finished");
            }
        }

        #endregion


        /// <summary>
        /// With limits off, the thread starts without a limit. Otherwise, Highest-priority threads
        /// count against a separate limit, named m_AsyncThreadLimitName plus "Highest" with
        /// m_AsyncThreadHighestLimitCount; all other threads share m_AsyncThreadLimitName and
        /// m_AsyncThreadLimitCount.
        /// </summary>
        private void StartThreadLimited(ResourceCounter.CThreadStartInfo tstartinfo)
        {
            if (!m_AsyncThreadLimitEnable)
            {
                ResourceCounter.StartThread(tstartinfo);
                return;
            }

            if (tstartinfo.Priority == ThreadPriority.Highest)
            {
                tstartinfo.LimitName = m_AsyncThreadLimitName + "Highest";
                tstartinfo.LimitCount = m_AsyncThreadHighestLimitCount;
            }
            else
            {
                tstartinfo.LimitName = m_AsyncThreadLimitName;
                tstartinfo.LimitCount = m_AsyncThreadLimitCount;
            }

            ResourceCounter.StartThreadLimited(tstartinfo);
        }


        /// <summary>
        /// In async mode the packet is only queued and this returns at once; otherwise the calling
        /// thread performs the whole write before returning.
        /// </summary>
        private void SendPacket(COkTcpConnection conn, byte[] packetbytes, int priorityindex)
        {
            if (m_UseAsyncSendPackets)
            {
                AddPacketToAsyncSendQueue(conn, packetbytes, priorityindex);
                return;
            }

            // Locking the socket keeps two threads from interleaving bytes of different packets on
            // the same connection.
            lock (conn.UnderlyingSocket)
            {
                uint stime = (uint)Environment.TickCount;

                int sentsumm = 0;
                int bytestosend = packetbytes.Length;
                while (sentsumm < bytestosend)
                {
                    Socket rsock = conn.UnderlyingSocket.GetRealSocket();

                    ArrayList writeCheck = new ArrayList();
                    writeCheck.Add(rsock);

                    ArrayList errorCheck = new ArrayList();
                    errorCheck.Add(rsock);

                    // Waits at most 100000 microseconds, that is 100 ms, for the socket to become
                    // writable or report an error; Select removes sockets that are not ready from
                    // each list.
                    Socket.Select(null, writeCheck, errorCheck, 100000);

                    int sent = 0;
                    if (writeCheck.Count == 1)
                    {
                        // Send can accept fewer bytes than asked. For example, for a 200000-byte
                        // packet of which 65536 are taken, the next pass sends from offset 65536
                        // with 134464 bytes left.
                        sent = conn.UnderlyingSocket.Send(packetbytes, sentsumm, bytestosend - sentsumm, SocketFlags.None);
                        sentsumm += sent;
                        if (conn.LogDebug)
                            TcpLog.Write(string.Format("            write cycle. sent:{0}, totalsent:{1}, tosend:{2}", sent, sentsumm, bytestosend));
                    }
                    else if (errorCheck.Count == 1)
                    {
                        TcpLog.Write(string.Format("Error on oktcp socket {0} while sending", conn.endpointr));
                        throw new lanvaria.Tcp.Binary.BinaryTcpException("Sock error while sending");
                    }

                    // When nothing went out, pauses up to 100 ms on StopEvent, so a stopping
                    // server ends the pause early.
                    if (sent == 0) m_TCP.StopEvent.WaitOne(100, false);

                    if (sentsumm < bytestosend)
                    {
                        // Unsigned subtraction gives the correct elapsed time even if TickCount
                        // wraps between the two reads. On timeout the socket is closed and the
                        // loop exits without throwing, leaving the packet partly sent.
                        uint scycletime = (uint)Environment.TickCount - stime;
                        if (scycletime > m_Send64kTimeLimitMs)
                        {
                            TcpLog.Write(string.Format("Forcely closing oktcp socket {0} due timeout ({1}ms for {2}KB of {3}KB)", conn.endpointr, scycletime, sentsumm, bytestosend));

                            CloseSocketOnError(conn);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a missing or already disconnected socket. A failing SocketClosing is
        /// tried once more, and a second failure is ignored.
        /// </summary>
        private void CloseSocketOnError(COkTcpConnection conn)
        {
            if (conn.UnderlyingSocket == null) return;
            if (!conn.UnderlyingSocket.Connected) return;

            try
            {
                m_TCP.SocketClosing(conn.UnderlyingSocket);
            }
            catch
            {
                try
                {
                    m_TCP.SocketClosing(conn.UnderlyingSocket);
                }
                catch { }
            }
        }

        /// <summary>
        /// Each table is copied under its lock and walked outside it, so no waiter is woken while
        /// the lock is held; entries are then removed one by one under the lock. Response waiters
        /// get a BinaryTcpException to rethrow, carrying the text of ex, or "[no info]" when ex is
        /// null. Sync waiters are marked Abort. Disposed waiters are removed without being
        /// signaled.
        /// </summary>
        private void ClearWaitersOnSocketFinish(COkTcpConnection conn, Exception ex)
        {
            DictionaryEntry[] entries = null;
            lock (conn.ResponseWaiters.SyncRoot)
            {
                entries = new DictionaryEntry[conn.ResponseWaiters.Count];
                conn.ResponseWaiters.CopyTo(entries,0);
            }
            for (int i = 0; i < entries.Length; i++)
            {
                object qnum = entries[i].Key;
                CResponseWaiter respwaiter = entries[i].Value as CResponseWaiter;

                lock (conn.ResponseWaiters.SyncRoot) conn.ResponseWaiters.Remove(qnum);

                if (respwaiter != null && !respwaiter.IsDisposed)
                {
                    respwaiter.ToThrow = new lanvaria.Tcp.Binary.BinaryTcpException("Socket error: " + (ex != null ? ex.ToString() : "[no info]"));
                    respwaiter.SetEvent();
                }
            }

            lock (conn.SyncWaiters.SyncRoot)
            {
                entries = new DictionaryEntry[conn.SyncWaiters.Count];
                conn.SyncWaiters.CopyTo(entries, 0);
            }
            for (int i = 0; i < entries.Length; i++)
            {
                object qnum = entries[i].Key;
                CSyncWaiter qwaiter = entries[i].Value as CSyncWaiter;

                lock (conn.SyncWaiters.SyncRoot) 
                    conn.SyncWaiters.Remove(qnum);

                if (qwaiter != null && !qwaiter.isDisposed)
                {
                    qwaiter.synctype = EQueryType.Abort;
                    qwaiter.SetEvent();
                }
            }
        }

        /// <summary>
        /// Uses the same copy-then-remove pattern as ClearWaitersOnSocketFinish. Performer threads
        /// are aborted only when m_AllowAbortQueries is set; otherwise the performers are just
        /// dropped from the table. Errors from Abort are swallowed.
        /// </summary>
        private void ClearPerformersOnSocketFinish(COkTcpConnection conn)
        {
            DictionaryEntry[] entries = null;
            lock(conn.QueryPerformers.SyncRoot)
            {
                entries = new DictionaryEntry[conn.QueryPerformers.Count];
                conn.QueryPerformers.CopyTo(entries, 0);
            }
            for (int i = 0; i < entries.Length; i++)
            {
                object qnum = entries[i].Key;
                CQueryPerformer qperformer = entries[i].Value as CQueryPerformer;

                lock (conn.QueryPerformers.SyncRoot) conn.QueryPerformers.Remove(qnum);

                if (qperformer != null && m_AllowAbortQueries)
                {
                    try
                    {
                        lock (qperformer)
                        {
                            if (qperformer.PerformerThread != null) qperformer.PerformerThread.Abort();
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Walks every connection under the m_Connections lock and each connection's AsyncSendLock;
        /// connections whose queues were never initialized are not counted.
        /// </summary>
        public string GetAsyncSendPacketsStat()
        {
            if (!m_UseAsyncSendPackets)
                return "async send not used";

            int sconns = 0;
            int spackets = 0;
            int sbytes = 0;
            lock (m_Connections.SyncRoot)
            {
                for (int i = 0; i < m_Connections.Count; i++)
                {
                    COkTcpConnection conn = m_Connections[i] as COkTcpConnection;
                    if(conn.AsyncSendPacketQueue!=null)
                    {
                        sconns++;
                        lock (conn.AsyncSendLock)
                        {
                            for (int pi = 0; pi < conn.AsyncSendPacketQueue.Count; pi++)
                            {
                                int l_count = conn.AsyncSendPacketQueue[pi].Count;
                                spackets += l_count;
                                // Dequeuing and re-enqueuing exactly Count items rotates the queue
                                // once, so it ends in its original order after each packet's size
                                // has been read.
                                for (int pii = 0; pii < l_count; pii++)
                                {
                                    byte[] packetbytes = conn.AsyncSendPacketQueue[pi].Dequeue();
                                    conn.AsyncSendPacketQueue[pi].Enqueue(packetbytes);
                                    sbytes += packetbytes.Length;
                                }
                            }
                            // The packet in progress counts in full, including bytes already sent.
                            if(conn.CurrentAsyncSendPacketBytes!=null)
                            {
                                spackets++;
                                sbytes += conn.CurrentAsyncSendPacketBytes.Length;
                            }
                        }
                    }
                }
            }
            return string.Format("conns={0}, packets={1}, kbytes={2}", sconns, spackets, sbytes);
        }

        #region async send

        /// <summary>
        /// A second start is a no-op. If an earlier send thread has not yet left its loop, clearing
        /// m_ExitSendPacketThread lets that thread keep running instead of a second one being
        /// started; it reads the new m_SendPacketEvent on its next pass.
        /// </summary>
        private void StartAsyncSendPacketThread()
        {
            if (m_IsAsyncSendPacketThreadStarted) return;

            m_IsAsyncSendPacketThreadStarted = true;
            m_ExitSendPacketThread = false;
            m_SendPacketEvent = ResourceCounter.CreateEvent(false);

            if (m_IsAsyncSendPacketThreadInside) return;

            ResourceCounter.StartThread(
                new ResourceCounter.CThreadStartInfo(){Priority=ThreadPriority.Highest, Invoker=new ThreadStart(AsyncSendPacketThreadFunc), ModuleLogPoint="OKTCP"}
            );
        }

        /// <summary>
        /// Sets the exit flag first and then signals the event, so a thread in its idle wait wakes
        /// at once and sees the flag at the top of its next pass. The field is cleared before the
        /// event is disposed.
        /// </summary>
        private void StopAsyncSendPacketThread()
        {
            if (!m_IsAsyncSendPacketThreadStarted) return;

            m_IsAsyncSendPacketThreadStarted = false;
            m_ExitSendPacketThread = true;

            m_SendPacketEvent.Set();
            ManualResetEvent evCopy = m_SendPacketEvent;
            m_SendPacketEvent = null;
            ResourceCounter.DisposeEvent(ref evCopy);
        }

        /// <summary>
        /// InitAsyncSendPacketQueue must already have run for conn. Priorities above 4 go to the
        /// lowest queue; for example, the CRemoteExecParam default of 5 becomes 4. When nothing is
        /// in progress, the packet skips the queues and becomes the current packet directly.
        /// </summary>
        private void AddPacketToAsyncSendQueue(COkTcpConnection conn, byte[] packetbytes, int priorityindex)
        {
            if(priorityindex > 4) priorityindex = 4;

            lock (conn.AsyncSendLock)
            {
                if (conn.CurrentAsyncSendPacketBytes == null)
                {
                    // is not sending this time, start immediatly
                    conn.CurrentAsyncSendPacketBytes = packetbytes;
                }
                else
                {
                    // adding to queue. will be sent later (async)
                    conn.AsyncSendPacketQueue[priorityindex].Enqueue(packetbytes);
                }
            }
            // Signaled after the lock is released, to wake the send thread from its idle wait.
            m_SendPacketEvent.Set();
        }

        /// <summary>
        /// Runs until m_ExitSendPacketThread is set. Each pass picks up to m_MaxConnectionsOnThread
        /// connections that have a packet in progress, are not already active and are not in
        /// backoff. It marks them active and sends once on each one that Select reports writable.
        /// </summary>
        private void AsyncSendPacketThreadFunc()
        {
            TcpLog.Write(string.Format("Started async send packet thread on {0}", m_ConfigS));
            m_IsAsyncSendPacketThreadInside = true;
            Hashtable threadConnections = new Hashtable();
            List<Socket> writeList = new List<Socket>();
            List<Socket> errorList = new List<Socket>();
            List<COkTcpConnection> pushedConnections = new List<COkTcpConnection>();

            int listindx = 0;
            uint tick_pass = 0;
            try
            {
                for (; ; )
                {
                    if (m_ExitSendPacketThread) return;

                    try
                    {
                        threadConnections.Clear();
                        writeList.Clear();
                        errorList.Clear();
                        pushedConnections.Clear();

                        uint start_tick = (uint)Environment.TickCount;
                        int sentBytes = 0;

                        tick_pass++;

                        // Reset happens before the scan, so a Set from AddPacketToAsyncSendQueue
                        // during the scan stays visible and the idle wait below returns at once.
                        m_SendPacketEvent.Reset();

                        int readyCount = 0;

                        lock (m_Connections.SyncRoot)
                        {
                            // Scans the list circularly from listindx. For example, with 10
                            // connections and listindx 7, i runs from 7 to 16 and curindx visits
                            // 7, 8, 9, 0, ..., 6.
                            if (listindx >= m_Connections.Count) listindx = 0;

                            for (int i = listindx; i < m_Connections.Count + listindx; i++)
                            {
                                int curindx = i;
                                if (curindx >= m_Connections.Count) curindx -= m_Connections.Count;

                                COkTcpConnection conn = m_Connections[curindx] as COkTcpConnection;
                                if (!conn.IsAsyncSendActive && conn.HasPacketsForSending())
                                {
                                    // Connections inside their backoff window are skipped; once
                                    // the window has passed, the mark is cleared.
                                    if (conn.AsyncSendErrorTick > 0)
                                    {
                                        if (start_tick < conn.AsyncSendErrorTick)
                                            continue;
                                        else
                                            conn.AsyncSendErrorTick = 0;
                                    }

                                    Socket rsock = conn.UnderlyingSocket.GetRealSocket();
                                    // Sockets are keyed by handle so that the lists Select trims
                                    // can be mapped back to their connections.
                                    int skey = rsock.Handle.ToInt32();
                                    threadConnections[skey] = conn;
                                    writeList.Add(rsock);
                                    errorList.Add(rsock);
                                    conn.IsAsyncSendActive = true;
                                    pushedConnections.Add(conn);
                                    readyCount++;

                                    // When the batch fills, the next pass resumes just after the
                                    // last connection taken, so later connections get their turn;
                                    // a pass that scans the whole list leaves listindx unchanged.
                                    if (readyCount >= m_MaxConnectionsOnThread)
                                    {
                                        listindx = curindx + 1;
                                        break;
                                    }
                                }
                            }
                        }
                        if (readyCount == 0) // no connections with packets, sleep per 0.5 sec
                        {
                            // A call to AddPacketToAsyncSendQueue ends this wait early.
                            m_SendPacketEvent.WaitOne(500);
                            continue;
                        }

                        // The timeout is 100 microseconds, so this call barely blocks.
                        Socket.Select(null, writeList, errorList, 100);

                        // sending..
                        for (int i = 0; i < writeList.Count; i++)
                        {
                            Socket wsock = null;
                            COkTcpConnection conn = null;
                            try
                            {
                                wsock = writeList[i];
                                int skey = wsock.Handle.ToInt32();
                                conn = threadConnections[skey] as COkTcpConnection;

                                byte[] pdata = null;
                                int pfrom = 0, ptolen = 0;

                                // Data and offset are read under the lock, but the send itself
                                // runs outside it, so AddPacketToAsyncSendQueue is not held up by
                                // a slow send.
                                lock (conn.AsyncSendLock)
                                {
                                    pdata = conn.CurrentAsyncSendPacketBytes;
                                    pfrom = conn.CurrentAsyncSendPacketFrom;
                                    ptolen = pdata.Length;
                                }

                                int sentLen = conn.UnderlyingSocket.Send(pdata, pfrom, ptolen - pfrom, SocketFlags.None);
                                sentBytes += sentLen;

                                if (sentLen == 0) // error on this socket, switch to next connection, retry in 200ms
                                {
                                    conn.AsyncSendErrorTick = start_tick + 200;
                                    continue;
                                }

                                // For example, a 10000-byte packet with 4000 bytes already sent
                                // and 3000 sent now leaves the offset at 7000. Once the offset
                                // reaches 10000, it goes back to 0 and the next queued packet, by
                                // priority, becomes current.
                                pfrom = (pfrom + sentLen);
                                lock (conn.AsyncSendLock)
                                {
                                    if (pfrom < ptolen)
                                    {
                                        conn.CurrentAsyncSendPacketFrom = pfrom;
                                    }
                                    else
                                    {
                                        conn.CurrentAsyncSendPacketFrom = 0;
                                        // Monitor locks are reentrant, so
                                        // PrepareNextPacketForSending taking AsyncSendLock again
                                        // here does not deadlock.
                                        conn.PrepareNextPacketForSending();
                                    }
                                }

                                if (conn.LogDebug)
                                    TcpLog.Write(string.Format("            write cycle. sent:{0}, totalsent:{1}, tosend:{2}", sentLen, pfrom, ptolen));
                            }
                            catch (Exception ex)
                            {
                                lanvaria.LogServer.Log.Write(ex.ToString());
                            }
                        }

                        // error states
                        for (int i = 0; i < errorList.Count; i++)
                        {
                            Socket wsock = null;
                            COkTcpConnection conn = null;
                            try
                            {
                                wsock = errorList[i];
                                int skey = wsock.Handle.ToInt32();
                                conn = threadConnections[skey] as COkTcpConnection;

                                // A socket reported in an error state is left alone for 3000 ms.
                                conn.AsyncSendErrorTick = start_tick + 3000;

                                if (conn.LogDebug)
                                    TcpLog.Write(string.Format("            error write on socket"));
                            }
                            catch (Exception ex)
                            {
                                lanvaria.LogServer.Log.Write(ex.ToString());
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        lanvaria.LogServer.Log.Write(ex.ToString());
                    }
                    finally
                    {
                        // releasing connections for sending
                        for (int i = 0; i < pushedConnections.Count; i++)
                        {
                            // Runs even when the pass threw, so no connection stays marked active
                            // and is skipped for good.
                            pushedConnections[i].IsAsyncSendActive = false;
                        }
                    }
                }
            }
            finally
            {
                // Cleared on exit so that StartAsyncSendPacketThread starts a fresh thread next
                // time.
                m_IsAsyncSendPacketThreadInside = false;
                TcpLog.Write(string.Format("Finished async send packet thread on {0}", m_ConfigS));
            }
        }
        #endregion
    }
	#endregion
}
