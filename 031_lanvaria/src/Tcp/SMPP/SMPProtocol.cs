/*
 * Implements SMPP framing and dispatch on top of BinaryTcpProtocol. CheckHeader sizes each packet
 * from its 16-byte header, and GotPacket turns header and body into a CSmppIncomingPdu.
 * RegisterIncomingPdu queues that PDU on the reader thread's CReaderThreadInfo and starts a
 * manager thread on demand, which hands each PDU to its connection's CSmppSession.
 * CreateConnection builds each CSmppConnection with its session. StartConnect and StopConnection
 * open and close outgoing links, coordinated through the m_IsConnecting and m_UseAutoReconnect
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;

using lanvaria.Service;
using lanvaria.Tcp.Binary;
using lanvaria.Tcp;
using lanvaria.Objects;

namespace lanvaria.Tcp.SMPP
{
	public class SMPProtocol : BinaryTcpProtocol
	{
		#region Constructors
		public SMPProtocol()
			: base( "SMPP" )
		{
			// Every PDU starts with the 16-byte header that CheckHeader reads.
			m_PacketHeaderSize = 16;

		}
		#endregion
		#region Properties
		public bool UseAutoReconnect
		{
			get
			{
				return m_UseAutoReconnect;
			}
			set
			{
				m_UseAutoReconnect = value;
			}
		}
		#endregion
		#region Fields
		protected object m_QueryHandlerObject;
		protected volatile bool m_IsConnecting;
		protected volatile bool m_UseAutoReconnect = true;
		#endregion

		/// <summary>
		/// Accepted inbound socket: if the handler object is a connection factory, each connection
		/// gets its own handler; otherwise all share the same object.
		/// </summary>
		protected override void TcpConnectionFunc( TcpSocketListener sender, ISocketLike isock )
		{
			object qhandler = m_QueryHandlerObject;
			ITcpConnectionFabrique fabr = m_QueryHandlerObject as ITcpConnectionFabrique;
			if( fabr != null )
			{
				// The socket handle doubles as the connection id passed to the factory.
				int iConnID = isock.Handle.ToInt32();
				qhandler = fabr.CreateObject( iConnID, isock.RemoteEndPoint as System.Net.IPEndPoint );
			}

			this.StartHandleConnection( isock, false, null, qhandler, null );
		}

		/// <summary>
		/// m_IsConnecting marks a connect in progress so StopConnection waits for it; the finally
		/// block clears it on every return path.
		/// </summary>
		public CSmppConnection StartConnect( CSmppConnectionInfo info )
		{
			m_IsConnecting = true;
			try
			{
				if( m_UseAutoReconnect )
					return null;

				CBinaryTcpConnection bconn = this.ConnectToServer( info.Address, info.Port, null );
				CSmppConnection conn = bconn as CSmppConnection;
				if( conn == null )
					return conn;

				conn.ConnectionInfo = info;
				conn.Session.Bind();
				if( conn.UnderlyingSocket != null )
					return conn;
				return null;
			}
			finally
			{
				m_IsConnecting = false;
			}
		}

		/// <summary>
		/// Turns off auto reconnect, waits in 100 ms steps while a StartConnect is running, then
		/// stops the first connection if there is one.
		/// </summary>
		public void StopConnection()
		{
			m_UseAutoReconnect = false;
			while( m_IsConnecting )
				m_TCP.StopEvent.WaitOne( 100, false );

			CBinaryTcpConnection conn = GetFirstConnection();
			if( conn != null )
				base.StopConnection( conn );
		}

		/// <summary>
		/// Every explicit stop also disables auto reconnect before closing the socket.
		/// </summary>
		public override void StopConnection( CBinaryTcpConnection conn )
		{
			m_UseAutoReconnect = false;
			base.StopConnection( conn );
		}

		protected override CBinaryTcpConnection StartHandleConnection( ISocketLike isock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler, object stateobj )
		{
			CBinaryTcpConnection bconn = base.StartHandleConnection( isock, myconnection, hconn, queryhandler, stateobj );
			return bconn as CSmppConnection;
		}

		/// <summary>
		/// Builds the connection with the default timeout, the handler and this manager, then
		/// attaches a new session, which subscribes to the socket's closure.
		/// </summary>
		protected override CBinaryTcpConnection CreateConnection( ISocketLike isock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler, object stateobj )
		{
			CSmppConnection conn = new CSmppConnection();

			conn.TimeoutWaitResponse = m_DefaultTimeout;
			conn.QueryObject = queryhandler;
			conn.ProtoManager = this;
			conn.RemoteEP = isock.RemoteEndPoint as System.Net.IPEndPoint;

			conn.Session = new CSmppSession( conn );

			return conn;
		}

		protected override bool CheckHeader( CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize )
		{
			// The first four bytes hold the total length including the 16-byte header, read with
			// BitConverter in machine byte order. For example, 16 gives an empty body and 100
			// gives a body of 84; totals under 16 or of 65551 and above are rejected.
			bodysize = System.BitConverter.ToInt32( headerbytes, 0 ) - 16;

			if( bodysize >= 0 && bodysize < 65535 )
				return true;
			return false;
		}

		protected void GotPacket( CBinaryTcpConnection bconn, object threadinfo, byte[] header, byte[] body )
		{
			// Header layout after the length: command id at byte 4, status at byte 8, sequence
			// number at byte 12.
			uint msgid = System.BitConverter.ToUInt32( header, 4 );
			uint status = System.BitConverter.ToUInt32( header, 8 );
			uint seqno = System.BitConverter.ToUInt32( header, 12 );

			CReaderThreadInfo info = threadinfo as CReaderThreadInfo;
			CSmppIncomingPdu pdu = new CSmppIncomingPdu();
			// Stamped on receipt; the session uses it as its activity tick.
			pdu.arrivaltick = (uint)System.Environment.TickCount;
			pdu.conn = bconn as CSmppConnection;
			pdu.msgid = msgid;
			pdu.status = status;
			pdu.seqno = seqno;
			pdu.body = body;

			this.RegisterIncomingPdu( pdu, info );
		}

		/// <summary>
		/// Called once per reader thread. The returned info comes back as threadinfo to GotPacket
		/// and to the Final callback of that thread.
		/// </summary>
		protected object StartParallelThreads()
		{
			CReaderThreadInfo info = new CReaderThreadInfo();

			if( (m_LogDebug == true) || (m_LogListener == true) )
				lanvaria.LogServer.TcpLog.Write( "Starting smpp manager thread..." );

			info.iManagerQueue = new System.Collections.Queue();
			info.iManagerEvent = lanvaria.Service.ResourceCounter.CreateEvent( false );
			info.iManagerThreadIsRunning = false;
			info.iManagerAbort = false;

			return info;
		}

		protected void StopParallelThreads( CReaderThreadInfo info )
		{
			if( info == null )
				return;
			// Only raises the abort flag; the manager thread sees it on its next pass under the
			// queue lock.
			info.iManagerAbort = true;
		}

		/// <summary>
		/// The enqueue and the running check share the queue lock with ManagerThreadFunc, which
		/// clears iManagerThreadIsRunning inside that same lock when it finds the queue empty. A
		/// PDU queued just as the thread exits therefore starts a new thread.
		/// </summary>
		protected void RegisterIncomingPdu( CSmppIncomingPdu pdu, CReaderThreadInfo info )
		{
			lock (info.iManagerQueue.SyncRoot)
			{
				CSmppIncomingPdu inpdu = pdu;
				info.iManagerQueue.Enqueue( inpdu );
				info.iManagerEvent.Set();

				if( info.iManagerThreadIsRunning == false )
				{
					lanvaria.Service.ResourceCounter.StartThread( new lanvaria.Service.ResourceCounter.CThreadStartInfo()
					{
						ModuleLogPoint = "TcpConnection",
						Name = "SmppManager",
						Log = m_DoLogThreads,
						InvokerAlternative = new CommonHandler( this.ManagerThreadFunc ),
						InvokerParam = new object[] { info, m_LogDebug }
					} );

					info.iManagerThreadIsRunning = true;
				}
			}
		}

		/// <summary>
		/// Drains the queue one PDU at a time and handles each PDU outside the lock, so new PDUs
		/// can be queued meanwhile. An exception is logged and the loop goes on with the next PDU.
		/// </summary>
		protected void ManagerThreadFunc( object[] param )
		{
			CReaderThreadInfo info = param[0] as CReaderThreadInfo;
			bool dolog = (bool)param[1];
			Queue queue = info.iManagerQueue;
			ManualResetEvent doev = info.iManagerEvent;

			while( true )
			{
				try
				{
					object objo = null;
					bool exitflg = false;

					#region queue section
					lock (queue.SyncRoot)
					{
						if( info.iManagerAbort )
						{
							info.iManagerThreadIsRunning = false;
							break;
						}

						if( queue.Count > 0 )
						{
							objo = queue.Dequeue();
						}
						else
						{
							info.iManagerThreadIsRunning = false;
							exitflg = true;
						}
					}
					#endregion

					if( exitflg )
						break;

					this.HandleIncomingPdu( objo as CSmppIncomingPdu );
				}
				catch( Exception ex )
				{
					lanvaria.LogServer.Log.Write( "SMPP", ex.ToString() );
				}
			}
		}

		/// <summary>
		/// The single-reader and multi-reader variants share the same per-thread setup, teardown
		/// and packet path.
		/// </summary>
		protected override object SockSingleReaderThreadStarted( CBinaryTcpConnection conn )
		{
			return this.StartParallelThreads();
		}

		protected override void SockSingleReaderThreadFinal( CBinaryTcpConnection conn, object threadinfo )
		{
			this.StopParallelThreads( threadinfo as CReaderThreadInfo );
		}

		protected override void SockSingleReaderClearTick( CBinaryTcpConnection conn, object threadinfo )
		{ }

		protected override void SockSingleReaderGotPacket( CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body )
		{
			this.GotPacket( conn, threadinfo, header, body );
		}

		protected override object SockMultiReaderThreadStarted( MultiSockThreadInfo info )
		{
			return this.StartParallelThreads();
		}

		protected override void SockMultiReaderThreadFinal( MultiSockThreadInfo info, object threadinfo )
		{
			this.StopParallelThreads( threadinfo as CReaderThreadInfo );
		}

		protected override void SockMultiReaderClearTick( MultiSockThreadInfo info, object threadinfo )
		{ }

		protected override void SockMultiReaderGotPacket( CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body )
		{
			this.GotPacket( conn, threadinfo, header, body );
		}

		protected void HandleIncomingPdu( CSmppIncomingPdu pdu )
		{
			CSmppConnection conn = pdu.conn;
			conn.Session.HandleIncomingPdu( pdu );
		}

		public bool SendPDU( CSmppConnection conn, CSmppPdu pdu )
		{
			byte[] body = pdu.GetPDUBytes();
			return SendPacket( conn, body );
		}

		protected override bool SendPacket( CBinaryTcpConnection conn, byte[] packetbytes )
		{
			// The calling thread runs at Highest priority during the send; the finally block
			// restores its previous priority.
			System.Threading.ThreadPriority tprior = System.Threading.Thread.CurrentThread.Priority;
			try
			{
				if( tprior != System.Threading.ThreadPriority.Highest )
					System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;

				return base.SendPacket( conn, packetbytes );
			}
			catch
			{
				// Any exception from the send is reported as false.
				return false;
			}
			finally
			{
				if( tprior != System.Threading.ThreadPriority.Highest )
					System.Threading.Thread.CurrentThread.Priority = tprior;
			}
		}

		protected override void ClearWaitersOnSocketFinish( CBinaryTcpConnection bconn, Exception ex )
		{ }

		protected override void ClearPerformersOnSocketFinish( CBinaryTcpConnection conn )
		{ }
	}
}
