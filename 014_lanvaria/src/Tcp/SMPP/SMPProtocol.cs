/*
 * Adapts the binary TCP protocol layer to SMPP: it frames packets by a length header, creates
 * CSmppConnection objects with a CSmppSession, and hands each received PDU to that session. Each
 * reader thread of the base class gets a CReaderThreadInfo from StartParallelThreads. GotPacket
 * turns a header and body into a CSmppIncomingPdu, and RegisterIncomingPdu queues it and starts a
 * manager thread on demand. That thread handles the queue in arrival order and exits when it is
 * empty or aborted. StartConnect opens and binds an outgoing connection, and StopConnection turns
 * off auto-reconnect and waits for a pending connect before closing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using lanvaria.Objects;
using lanvaria.LogServer;
using System.Security;
using lanvaria.Data;
using lanvaria;
using lanvaria.Tcp.Binary;
using lanvaria.Service;

namespace lanvaria.Tcp.SMPP
{
    public class SMPProtocol : BinaryTcpProtocol
    {
        /// <summary>
        /// Handler given to each connection; when it implements ITcpConnectionFabrique, a new
        /// handler object is created per incoming socket instead.
        /// </summary>
        protected object m_QueryHandlerObject;

        /// <summary>
        /// True while StartConnect runs; StopConnection waits for it to fall before closing the
        /// first connection.
        /// </summary>
        protected volatile bool m_IsConnecting;
        protected volatile bool m_UseAutoReconnect = true;

        public SMPProtocol()
            : base("SMPP")
        {
        }

        /// <summary>
        /// Usued for outgoing connections only
        /// </summary>
        public bool UseAutoReconnect
        {
            get { return m_UseAutoReconnect; }
            set { m_UseAutoReconnect = value; }
        }

        // runs on some free thread for new incoming connections
        protected override void TcpConnectionFunc(Socket sock)
        {
            // Defaults to the shared handler; a factory instead creates one object per socket,
            // keyed by the socket handle as an int.
            object threadhandler = m_QueryHandlerObject;

            // preinitialization
            // start handle connection
            ITcpConnectionFabrique factory = m_QueryHandlerObject as ITcpConnectionFabrique;
            if (factory != null)
            {
                int hash = sock.Handle.ToInt32();
                threadhandler = factory.CreateObject(hash);
            }
            StartHandleConnection(sock, false, null, threadhandler);
        }

        public CSmppConnection StartConnect(CSmppConnectionInfo info)
        {
            m_IsConnecting = true;
            try
            {
                // With auto-reconnect on, StartConnect opens nothing and returns null; a
                // connection is made here only when it is off.
                if (m_UseAutoReconnect)
                {
                    // no connection started at all
                    return null;
                }
                else
                {
                    //  no SMPP specific parameters set here
                    CBinaryTcpConnection bconn = ConnectToServer(info.Address, info.Port, null);
                    // Null when the base layer made no connection or one that is not SMPP, and
                    // that null is returned.
                    CSmppConnection sconn = bconn as CSmppConnection;
                    if (sconn == null) return sconn;

                    sconn.ConnectionInfo = info;
                    // Bind runs before the socket check below; a null sock afterwards makes the
                    // method return null.
                    sconn.Session.Bind();

                    if (sconn.sock == null) return null;
                    else return sconn;
                }
            }
            finally
            {
                // Cleared in finally so an exception in ConnectToServer or Bind cannot leave
                // StopConnection waiting forever.
                m_IsConnecting = false;
            }
        }

        public void StopConnection()
        {
            // Cleared first so no reconnect starts while this method waits and closes.
            m_UseAutoReconnect = false;

            // Polls the TCP stop event in 100 ms steps until any StartConnect in progress has
            // finished.
            while (m_IsConnecting)
            {
                m_TCP.StopEvent.WaitOne(100, false);
            }

            // Only the first connection is stopped.
            CBinaryTcpConnection bconn = GetFirstConnection();
            if (bconn != null)
            {
                base.StopConnection(bconn);
            }
        }

        public override void StopConnection(CBinaryTcpConnection conn)
        {
            // Stopping any single connection also turns off auto-reconnect for this protocol
            // object.
            m_UseAutoReconnect = false;
            base.StopConnection(conn);
        }

        protected override CBinaryTcpConnection StartHandleConnection(Socket sock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler)
        {
            CBinaryTcpConnection bconn = base.StartHandleConnection(sock, myconnection, hconn, queryhandler);
            CSmppConnection sconn = bconn as CSmppConnection;
            // The cast yields null for a connection that is not a CSmppConnection.
            return sconn;
        }

        protected override CBinaryTcpConnection CreateConnection(Socket sock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler)
        {
            // create new connection entity
            CSmppConnection conn = new CSmppConnection();

            // common setup
            conn.TimeoutWaitResponse = m_DefaultTimeout;
            conn.QueryObject = queryhandler;
            conn.ProtoManager = this;
            // Null when the socket's remote endpoint is not an IPEndPoint.
            conn.RemoteEP = sock.RemoteEndPoint as IPEndPoint;

            // smpp-specific setup
            conn.Session = new CSmppSession(conn);

            return conn;
        }

        protected override bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize)
        {
            // The first four header bytes hold the whole packet length, 16 of which are header, so
            // the body is the rest; e.g. a length of 40 gives a 24-byte body.
            int ps = BitConverter.ToInt32(headerbytes, 0) - 16;
            bodysize = ps;
            // Bodies of 0 to 65534 bytes are accepted; a negative size or one of 65535 or more
            // marks the header invalid.
            if (ps < 0 || ps >= 65535) return false;

            return true;
        }

        /// <summary>
        /// Reads command id, status and sequence number from header offsets 4, 8 and 12, the length
        /// having been checked in CheckHeader.
        /// </summary>
        protected void GotPacket(CBinaryTcpConnection bconn, object threadinfo, byte[] header, byte[] body)
        {
            // handle received pdu
            uint cmdId = BitConverter.ToUInt32(header, 4);
            uint status = BitConverter.ToUInt32(header, 8);
            uint seqno = seqno = BitConverter.ToUInt32(header, 12);

            CReaderThreadInfo rinfo = threadinfo as CReaderThreadInfo;

            CSmppIncomingPdu pdu = new CSmppIncomingPdu();
            // Taken before queueing, so it records when the PDU was read rather than when it is
            // handled.
            pdu.arrivaltick = (uint)Environment.TickCount;
            pdu.conn = bconn as CSmppConnection;
            pdu.msgid = cmdId;
            pdu.status = status;
            pdu.seqno = seqno;
            pdu.body = body;

            RegisterIncomingPdu(pdu, rinfo);
        }

        protected object StartParallelThreads()
        {
            // Per-reader-thread state: a PDU queue, its event and the flags shared with the
            // manager thread; no thread starts until the first PDU arrives.
            CReaderThreadInfo info = new CReaderThreadInfo();

            if (m_LogDebug || m_LogListener)
                TcpLog.Write("Starting smpp manager thread...");

            info.iManagerQueue = new Queue();
            info.iManagerEvent = ResourceCounter.CreateEvent(false);
            info.iManagerThreadIsRunning = false;
            info.iManagerAbort = false;
            return info;
        }

        protected void StopParallelThreads(CReaderThreadInfo info)
        {
            if (info == null) return;

            // Only raises the flag; the manager thread sees it on its next lock and exits, leaving
            // any queued PDUs unhandled.
            info.iManagerAbort = true;
        }

        protected void RegisterIncomingPdu(CSmppIncomingPdu pdu, CReaderThreadInfo info)
        {
            // Enqueue, the running check and the flag update share one lock with the manager's
            // dequeue-or-exit step, so a PDU queued just as the manager finds the queue empty
            // starts a new manager thread.
            lock (info.iManagerQueue.SyncRoot)
            {
                info.iManagerQueue.Enqueue(pdu);
                info.iManagerEvent.Set();
                if (!info.iManagerThreadIsRunning)
                {
                    ResourceCounter.CThreadStartInfo tstartinf = new ResourceCounter.CThreadStartInfo();
                    tstartinf.ModuleLogPoint = "TcpConnection";
                    tstartinf.Name = "SmppManager";
                    tstartinf.Log = m_DoLogThreads;
                    tstartinf.InvokerAlternative = ManagerThreadFunc;
                    // ManagerThreadFunc unpacks these by position: the shared info first, then the
                    // debug flag.
                    tstartinf.InvokerParam = new object[] { info, m_LogDebug };
                    ResourceCounter.StartThread(tstartinf);
                    info.iManagerThreadIsRunning = true;
                }
            }
        }

        /// <summary>
        /// Takes PDUs one at a time under the lock and handles each outside it so readers can keep
        /// queueing. It clears iManagerThreadIsRunning and ends when the queue is empty or
        /// iManagerAbort is set.
        /// </summary>
        protected void ManagerThreadFunc(object[] param)
        {
            CReaderThreadInfo info = param[0] as CReaderThreadInfo;
            bool LogDebug = (bool)param[1];

            Queue queue = info.iManagerQueue;
            ManualResetEvent adding = info.iManagerEvent;

            while (true)
            {
                try
                {
                    object qobj = null;
                    lock (queue.SyncRoot)
                    {
                        if (info.iManagerAbort)
                        {
                            info.iManagerThreadIsRunning = false;
                            break;
                        }

                        if (queue.Count > 0)
                        {
                            qobj = queue.Dequeue();
                        }
                        else
                        {
                            info.iManagerThreadIsRunning = false;
                            break;
                        }
                    }

                    CSmppIncomingPdu pdu = qobj as CSmppIncomingPdu;
                    HandleIncomingPdu(pdu);
                }
                catch (Exception e)
                {
                    // An exception from one PDU is logged and the loop goes on with the next.
                    Log.Write("SMPP", e.ToString());
                }
            }
        }

        #region threading share call-backs

        /// <summary>
        /// Each single-socket reader thread gets its own queue and manager state.
        /// </summary>
        protected override object SockSingleReaderThreadStarted(CBinaryTcpConnection conn)
        {
            return StartParallelThreads();
        }

        protected override void SockSingleReaderThreadFinal(CBinaryTcpConnection conn, object threadinfo)
        {
            StopParallelThreads(threadinfo as CReaderThreadInfo);
        }

        protected override void SockSingleReaderClearTick(CBinaryTcpConnection conn, object threadinfo)
        {
        }

        protected override void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
        {
            GotPacket(conn, threadinfo, header, body);
        }

        /// <summary>
        /// Each multi-socket reader thread gets one state object, passed back as threadinfo for its
        /// packets.
        /// </summary>
        protected override object SockMultiReaderThreadStarted(MultiSockThreadInfo info)
        {
            return StartParallelThreads();
        }

        protected override void SockMultiReaderThreadFinal(MultiSockThreadInfo info, object threadinfo)
        {
            StopParallelThreads(threadinfo as CReaderThreadInfo);
        }

        protected override void SockMultiReaderClearTick(MultiSockThreadInfo info, object threadinfo)
        {
        }

        protected override void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
        {
            GotPacket(conn, threadinfo, header, body);
        }

        #endregion

        protected void HandleIncomingPdu(CSmppIncomingPdu pdu)
        {
            CSmppConnection sconn = pdu.conn;
            // Runs on the manager thread, so the PDUs queued by one reader are handled one after
            // another in arrival order.
            sconn.Session.HandleIncomingPdu(pdu);
        }

        public bool SendPDU(CSmppConnection conn, CSmppPdu pdu)
        {
            // Serialises the PDU and sends it through the SendPacket override below.
            byte[] pduBytes = pdu.GetPDUBytes();
            return SendPacket(conn, pduBytes);
        }

        protected override bool SendPacket(CBinaryTcpConnection conn, byte[] packetbytes)
        {
            // Raises the calling thread to Highest for the send and restores the saved priority in
            // finally; a thread already at Highest is left untouched.
            ThreadPriority savePriority = Thread.CurrentThread.Priority;
            try
            {
                if (savePriority != ThreadPriority.Highest)
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;

                return base.SendPacket(conn, packetbytes);
            }
            catch
            {
                // Any exception during the send is reported to the caller as false.
                return false;
            }
            finally
            {
                if (savePriority != ThreadPriority.Highest)
                    Thread.CurrentThread.Priority = savePriority;
            }
        }

        // socket finalizer call-backs

        protected override void ClearWaitersOnSocketFinish(CBinaryTcpConnection bconn, Exception ex)
        {
        }

        /// <summary>
        /// Both socket-finish callbacks are left empty here, so SMPP connections skip this cleanup
        /// when their socket finishes.
        /// </summary>
        protected override void ClearPerformersOnSocketFinish(CBinaryTcpConnection conn)
        {
        }
    }
}
