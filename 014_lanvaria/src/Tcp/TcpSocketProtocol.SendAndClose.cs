/*
 * Handles connection teardown and sending for TcpSocketProtocol. SockFinal removes a finished
 * connection from the reader's socket tables and the protocol-wide lists, notifies the
 * TcpConnection, releases all response and sync waiters and clears query performers, then marks
 * the connection closed. SockCatch logs a transport error and releases waiters the same way.
 * SendPacket writes a whole packet under a lock on the socket, using Socket.Select to wait until
 * it is writable. SockWriterSyncFunc runs queued work items on one writer thread, and
 * StartThreadLimited starts threads under per-priority limits when limiting is enabled.
 */
namespace lanvaria.Tcp {
    using lanvaria.LogServer;
    using lanvaria.Service;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using lanvaria;
    using lanvaria.Objects;

    public partial class TcpSocketProtocol
    {
        /// <summary>
        /// Releases waiters but leaves table cleanup to SockFinal; transport errors are logged only
        /// when the connection asks for it.
        /// </summary>
        private void SockCatch(System.Net.Sockets.Socket sock, COkTcpConnection conn, TcpConnection tcp, Exception ex)
        {
            if (conn.LogTransportErrors)
            {
                TcpLog.Write(ex.ToString());
            }
            this.ClearWaitersOnSocketFinish(conn, ex);
        }

        /// <summary>
        /// The three reader tables are guarded by socksXX.SyncRoot alone, so code touching connsXX
        /// or datasXX must take that same lock.
        /// </summary>
        private void SockFinal(Socket sock, COkTcpConnection conn, TcpConnection tcp, ArrayList socksXX, Hashtable connsXX, Hashtable datasXX)
        {
            if (sock != null)
            {
                System.Threading.Monitor.Enter(socksXX.SyncRoot);
                try
                {
                    socksXX.Remove(sock);
                    connsXX.Remove(conn.handle);
                    datasXX.Remove(conn.handle);
                }
                finally
                {
                    System.Threading.Monitor.Exit(socksXX.SyncRoot);
                }
            }
            else
            {
                // Without a socket only the entries keyed by the connection handle are removed.
                System.Threading.Monitor.Enter(socksXX.SyncRoot);
                try
                {
                    connsXX.Remove(conn.handle);
                    datasXX.Remove(conn.handle);
                }
                finally
                {
                    System.Threading.Monitor.Exit(socksXX.SyncRoot);
                }
            }
            if (sock != null)
            {
                // SocketClosing is called only for a real socket, after it has left the tables.
                tcp.SocketClosing(sock);
            }
            sock = null;
            System.Threading.Monitor.Enter(this.m_Connections.SyncRoot);
            try
            {
                this.m_Connections.Remove(conn);
            }
            finally
            {
                System.Threading.Monitor.Exit(this.m_Connections.SyncRoot);
            }
            System.Threading.Monitor.Enter(this.m_ConnectionsH.SyncRoot);
            try
            {
                this.m_ConnectionsH.Remove(conn.handle);
            }
            finally
            {
                System.Threading.Monitor.Exit(this.m_ConnectionsH.SyncRoot);
            }
            // Waiters released here get a SocketException built from this fixed code; ones already
            // released by SockCatch were removed then, so they are not signalled again.
            SocketException ex = new SocketException(0x2745);
            this.ClearWaitersOnSocketFinish(conn, ex);
            this.ClearPerformersOnSocketFinish(conn);
            if (conn.LogTransport)
            {
                TcpLog.Write("Connection! Finished");
            }
            // Marked closed last, after waiters and performers have been cleared.
            conn.MakeSocketClosed();
        }

        /// <summary>
        /// Writer loop: runs each queued CThreadStartInfo's InvokerAlternative on this thread in
        /// queue order, stops when it dequeues an int, and drops other objects. On an empty queue
        /// it resets the event and blocks until a producer sets it.
        /// </summary>
        private void SockWriterSyncFunc(object[] param)
        {
            Queue queue = param[0] as Queue;
            ManualResetEvent event2 = param[1] as ManualResetEvent;
            bool flag = (bool) param[2];
            flag |= this.m_LogListener;
            if (flag)
            {
                TcpLog.Write("Writer thread started");
            }
            try
            {
                while (true)
                {
                    try
                    {
                        object nextEvent;
                        System.Threading.Monitor.Enter(queue.SyncRoot);
                        try
                        {
                            if (queue.Count > 0)
                            {
                                nextEvent = queue.Dequeue();
                            }
                            else
                            {
                                nextEvent = null;
                                // Reset while holding the queue lock, so a producer that enqueues
                                // and sets the event under the same lock cannot have its wake-up
                                // lost before the WaitOne.
                                event2.Reset();
                            }
                        }
                        finally
                        {
                            System.Threading.Monitor.Exit(queue.SyncRoot);
                        }
                        if (nextEvent != null)
                        {
                            ResourceCounter.CThreadStartInfo info = nextEvent as ResourceCounter.CThreadStartInfo;
                            if (info != null)
                            {
                                CommonHandler invokerAlternative = info.InvokerAlternative;
                                object[] invokerParam = info.InvokerParam;
                                invokerAlternative(invokerParam);
                            }
                            else
                            {
                                if (nextEvent is int)
                                {
                                    // An int in the queue is the stop signal; return still runs
                                    // the finally block's logging.
                                    return;
                                }
                            }
                        }
                        else
                        {
                            event2.WaitOne();
                        }
                    }
                    catch (Exception exception)
                    {
                        // An exception from one item is logged and the loop continues with the
                        // next.
                        TcpLog.Write(exception.ToString());
                    }
                }
            }
            finally
            {
                if (flag)
                {
                    TcpLog.Write("Writer thread finished");
                }
            }
        }

        /// <summary>
        /// With limiting on, Highest-priority threads count against a separate limit whose name
        /// adds the suffix Highest, and all others against the base name and count.
        /// </summary>
        private void StartThreadLimited(ResourceCounter.CThreadStartInfo tstartinfo)
        {
            if (!this.m_AsyncThreadLimitEnable)
            {
                ResourceCounter.StartThread(tstartinfo);
            }
            else
            {
                if (tstartinfo.Priority == ThreadPriority.Highest)
                {
                    tstartinfo.LimitName = this.m_AsyncThreadLimitName + "Highest";
                    tstartinfo.LimitCount = this.m_AsyncThreadHighestLimitCount;
                }
                else
                {
                    tstartinfo.LimitName = this.m_AsyncThreadLimitName;
                    tstartinfo.LimitCount = this.m_AsyncThreadLimitCount;
                }
                ResourceCounter.StartThreadLimited(tstartinfo);
            }
        }

        /// <summary>
        /// Sends the whole buffer, looping over partial sends, while holding the socket's monitor
        /// so concurrent senders cannot interleave their bytes.
        /// </summary>
        private void SendPacket(COkTcpConnection conn, byte[] packetbytes)
        {
            System.Threading.Monitor.Enter(conn.sock);
            try
            {
                int offset = 0;
                int length = packetbytes.Length;
                while (offset < length)
                {
                    ArrayList list = new ArrayList();
                    list.Add(conn.sock);
                    ArrayList checkError = new ArrayList();
                    checkError.Add(conn.sock);
                    // Waits up to 0x186a0 microseconds (100 ms) for the socket to become writable
                    // or report an error; Select trims each list to ready sockets, so a count of 1
                    // means ready.
                    Socket.Select(null, list, checkError, 0x186a0);
                    if (list.Count == 1)
                    {
                        // Send may write fewer bytes than asked, so offset advances by the count
                        // actually sent.
                        int sent = conn.sock.Send(packetbytes, offset, length - offset, SocketFlags.None);
                        offset += sent;
                        if (conn.LogDebug)
                        {
                            TcpLog.Write($"            write cycle. sent:{sent}, totalsent:{offset}, tosend:{length}");
                        }
                    }
                    else
                    {
                        // Neither writable nor in error means the wait timed out, and the loop
                        // tries again.
                        if (checkError.Count == 1)
                        {
                            throw new lanvaria.Tcp.Binary.BinaryTcpException("Sock error while sending");
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(conn.sock);
            }
        }

        /// <summary>
        /// Snapshots each table under its lock, then removes and signals entries one at a time, so
        /// woken threads never run while this method holds the table lock.
        /// </summary>
        private void ClearWaitersOnSocketFinish(COkTcpConnection conn, Exception ex)
        {
            DictionaryEntry[] entryArray = null;
            System.Threading.Monitor.Enter(conn.ResponseWaiters.SyncRoot);
            try
            {
                entryArray = new DictionaryEntry[conn.ResponseWaiters.Count];
                conn.ResponseWaiters.CopyTo(entryArray, 0);
            }
            finally
            {
                System.Threading.Monitor.Exit(conn.ResponseWaiters.SyncRoot);
            }
            for (int i = 0; i < entryArray.Length; i++)
            {
                object key = entryArray[i].Key;
                CResponseWaiter waiter = entryArray[i].Value as CResponseWaiter;
                System.Threading.Monitor.Enter(conn.ResponseWaiters.SyncRoot);
                try
                {
                    conn.ResponseWaiters.Remove(key);
                }
                finally
                {
                    System.Threading.Monitor.Exit(conn.ResponseWaiters.SyncRoot);
                }
                if ((waiter != null) && !waiter.IsDisposed)
                {
                    // Response waiters wake with an exception to throw carrying ex's text, or "[no
                    // info]" when ex is null.
                    waiter.ToThrow = new lanvaria.Tcp.Binary.BinaryTcpException($"Socket error: {ex?.ToString() ?? "[no info]"}");
                    waiter.SetEvent();
                }
            }
            System.Threading.Monitor.Enter(conn.SyncWaiters.SyncRoot);
            try
            {
                entryArray = new DictionaryEntry[conn.SyncWaiters.Count];
                conn.SyncWaiters.CopyTo(entryArray, 0);
            }
            finally
            {
                System.Threading.Monitor.Exit(conn.SyncWaiters.SyncRoot);
            }
            for (int j = 0; j < entryArray.Length; j++)
            {
                object qnum = entryArray[j].Key;
                CSyncWaiter waiter2 = entryArray[j].Value as CSyncWaiter;
                System.Threading.Monitor.Enter(conn.SyncWaiters.SyncRoot);
                try
                {
                    conn.SyncWaiters.Remove(qnum);
                }
                finally
                {
                    System.Threading.Monitor.Exit(conn.SyncWaiters.SyncRoot);
                }
                if ((waiter2 != null) && !waiter2.isDisposed)
                {
                    // Sync waiters wake with the Abort query type instead of an exception.
                    waiter2.synctype = EQueryType.Abort;
                    waiter2.SetEvent();
                }
            }
        }

        /// <summary>
        /// Removes every query performer; their running threads are aborted only when
        /// m_AllowAbortQueries is set, under the performer's monitor, with any exception ignored.
        /// </summary>
        private void ClearPerformersOnSocketFinish(COkTcpConnection conn)
        {
            DictionaryEntry[] entryArray = null;
            System.Threading.Monitor.Enter(conn.QueryPerformers.SyncRoot);
            try
            {
                entryArray = new DictionaryEntry[conn.QueryPerformers.Count];
                conn.QueryPerformers.CopyTo(entryArray, 0);
            }
            finally
            {
                System.Threading.Monitor.Exit(conn.QueryPerformers.SyncRoot);
            }
            for (int i = 0; i < entryArray.Length; i++)
            {
                object key = entryArray[i].Key;
                CQueryPerformer performer = entryArray[i].Value as CQueryPerformer;
                System.Threading.Monitor.Enter(conn.QueryPerformers.SyncRoot);
                try
                {
                    conn.QueryPerformers.Remove(key);
                }
                finally
                {
                    System.Threading.Monitor.Exit(conn.QueryPerformers.SyncRoot);
                }
                if ((performer != null) && this.m_AllowAbortQueries)
                {
                    try
                    {
                        System.Threading.Monitor.Enter(performer);
                        try
                        {
                            if (performer.PerformerThread != null)
                            {
                                performer.PerformerThread.Abort();
                            }
                        }
                        finally
                        {
                            System.Threading.Monitor.Exit(performer);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Per-thread state of a multi-socket reader: the sockets it serves plus, keyed by
        /// connection handle, their connection and data entries, which SockFinal removes together
        /// under socksXX's lock.
        /// </summary>
        private class MultiSockThreadInfo
        {
            public int port;
            public System.Net.IPEndPoint endpoint;
            public ArrayList socksXX = new ArrayList();
            public Hashtable connsXX = new Hashtable();
            public Hashtable datasXX = new Hashtable();
            public MultiSockThreadInfo()
            {
            }
        }
    }
}
