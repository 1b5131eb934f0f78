/*
 * Runs the SMPP session state machine for one connection. Incoming PDUs arrive through
 * HandleIncomingPdu, and responses are matched to pending requests in m_Messages by sequence
 * number. The outcome moves the state between Opened, Binded, Unbound and Closed through the
 * SetState helpers. Entering Binded starts a periodic enquire_link, which also checks for
 * inactivity and sends unbind. Rejections, unanswered requests handled in PduExpired, and socket
 * closure end in CloseAndReconnect or ReconnectNow, which re-dial under fixed conditions.
 */
using System;
using System.Collections.Generic;

using lanvaria.Objects;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp.SMPP
{
	public class CSmppSession
	{
		#region Constructors
		/// <summary>
		/// Starts in Opened and subscribes to the connection's SocketClosed, so a dropped socket
		/// moves the session to Closed.
		/// </summary>
		public CSmppSession( CSmppConnection conn )
		{
			m_Connection = conn;
			m_SessionState = ESmppSessionState.Opened;
			conn.SocketClosed += new Action<CBinaryTcpConnection>( conn_SocketClosed );
		}
		#endregion
		#region Properties
		public bool IsESME
		{
			get
			{
				return m_IsESME;
			}
			set
			{
				m_IsESME = value;
			}
		}
		public ESmppSessionState SessionState
		{
			get
			{
				return m_SessionState;
			}
		}
		public CSmppConnection Connection
		{
			get
			{
				return m_Connection;
			}
			set
			{
				m_Connection = value;
			}
		}
		public System.Collections.Hashtable Messages
		{
			get
			{
				return m_Messages;
			}
		}
		#endregion
		#region Fields
		ESmppSessionState m_SessionState;
		CSmppConnection m_Connection;
		bool m_IsESME = true;
		/// <summary>
		/// Arrival tick of the last enquire_link_resp that carried an OK status.
		/// </summary>
		uint m_LastEnquireTick;
		/// <summary>
		/// Arrival tick of the most recent PDU of any kind; EnquireLink_Elapsed compares it with
		/// TimerInterval_Inactivity.
		/// </summary>
		uint m_ActivityTick;
		/// <summary>
		/// Outstanding requests keyed by sequence number, wrapped with Hashtable.Synchronized so
		/// several threads can add and remove entries.
		/// </summary>
		System.Collections.Hashtable m_Messages = System.Collections.Hashtable.Synchronized( new System.Collections.Hashtable() );
		/// <summary>
		/// Key objects for the global timer: one for the periodic enquire_link and one for a
		/// delayed reconnect.
		/// </summary>
		object m_EnquireObj = new object();
		object m_ReconnectObj = new object();
		#endregion

		#region Public methods
		/// <summary>
		/// Sends bind_transceiver only on connections this side opened and only while still Opened,
		/// so a call after binding does nothing.
		/// </summary>
		public void Bind()
		{
			if( m_Connection.IsMyConnection )
			{
				if( m_SessionState != ESmppSessionState.Opened )
					return;

				string login = m_Connection.ConnectionInfo.Login;
				string password = m_Connection.ConnectionInfo.Password;
				this.SendPdu_BindTransceiver( login, password );
			}
		}

		/// <summary>
		/// Every incoming PDU first updates the activity tick, so even ignored requests postpone
		/// the inactivity unbind. The listed ids are routed as responses and all others as
		/// requests.
		/// </summary>
		public void HandleIncomingPdu( CSmppIncomingPdu pdu )
		{
			byte[] body = pdu.body;
			uint msgid = pdu.msgid;
			uint status = pdu.status;
			uint seqno = pdu.seqno;

			m_ActivityTick = pdu.arrivaltick;

			switch( (EPduType)msgid )
			{
				case EPduType.generic_nack:
				case EPduType.query_sm_resp:
				case EPduType.submit_sm_resp:
				case EPduType.unbind_resp:
				case EPduType.bind_transceiver_resp:
				case EPduType.data_sm_resp:
				case EPduType.enquire_link_resp:
					HandlePdu_Response( msgid, status, seqno, pdu );
					break;

				default:
					HandlePdu_Request( msgid, status, seqno, pdu );
					break;
			}
		}

		void HandlePdu_Response( uint msgid, uint status, uint seqno, CSmppIncomingPdu pdu )
		{
			// The entry is removed before the null check, so a duplicate or late response finds
			// nothing and is dropped.
			CSmppPdu reqpdu = m_Messages[seqno] as CSmppPdu;
			m_Messages.Remove( seqno );

			if( reqpdu == null )
			{
				return;
			}

			// Stops the response timer that was started for this request.
			lanvaria.Service.GlobalTimer.StopTimer( reqpdu );

			if( msgid == (uint)EPduType.generic_nack )
			{
				PduGenericNack( reqpdu, pdu, msgid, status );
				return;
			}

			// A response id is its request id with the top bit set: request 0x00000004 must be
			// answered by 0x80000004. A mismatching response is ignored.
			if( ( (uint)reqpdu.msgid | 0x80000000 ) != msgid )
			{
				return;
			}

			if( status != (uint)EFailure.ESME_rOk )
			{
				PduErrorStatus( reqpdu, pdu, msgid, status );
				return;
			}

			switch( (EPduType)msgid )
			{
				case EPduType.unbind_resp:
					// Unbind confirmed: move from Binded to Unbound, then close and re-dial at
					// once.
					bool haveunbound = SetStateIf( ESmppSessionState.Binded, ESmppSessionState.Unbound );
					if( haveunbound )
						CloseAndReconnect( 0 );
					break;

				case EPduType.bind_transceiver_resp:
					bool havebinded = SetStateIf( ESmppSessionState.Opened, ESmppSessionState.Binded );
					if( havebinded )
						SetStateIf( ESmppSessionState.Opened, ESmppSessionState.Binded );
					break;

				case EPduType.enquire_link_resp:
					switch( (EFailure)status )
					{
						case EFailure.ESME_rOk:
							// Records when the link was last confirmed alive.
							m_LastEnquireTick = pdu.arrivaltick;
							break;

						default:
							lanvaria.Service.GlobalTimer.StopTimer( m_EnquireObj );
							break;
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Known request ids are accepted without a reply. Any other id gets a generic_nack with
		/// ESME_rInvCmdId that echoes the incoming sequence number.
		/// </summary>
		void HandlePdu_Request( uint msgid, uint status, uint seqno, CSmppIncomingPdu pdu )
		{
			switch( (EPduType)msgid )
			{
				case EPduType.enquire_link:
				case EPduType.unbind:
				case EPduType.deliver_sm:
				case EPduType.data_sm:
				case EPduType.outbind:
					break;

				default:
					SendPdu_GenericNack( seqno, EFailure.ESME_rInvCmdId );
					break;
			}
		}

		/// <summary>
		/// Forgets the unanswered request. A bind timeout closes the session and retries after 30
		/// s, and an unbind timeout closes it and re-dials at once.
		/// </summary>
		public void PduExpired( CSmppPdu pdu )
		{
			m_Messages.Remove( pdu.seqno );
			switch( pdu.msgid )
			{
				case EPduType.bind_transceiver:
					bool haveinit = SetStateIf( ESmppSessionState.Opened, ESmppSessionState.Unbound );
					if( haveinit )
						CloseAndReconnect( 30000 );
					break;

				case EPduType.enquire_link:
					if( m_SessionState == ESmppSessionState.Binded )
					{
						// Unsigned subtraction stays correct across TickCount wrap-around. For
						// example, sent at 1000 and now 6000 gives 5000, which is under 20000, so
						// another enquire_link is sent.
						uint dt = (uint)System.Environment.TickCount - pdu.senttick;
						if( dt < TimerInterval_EnquireLink )
							EnquireLink();
					}
					break;

				case EPduType.unbind:
					bool haveexp = SetStateIf( ESmppSessionState.Binded, ESmppSessionState.Unbound );
					if( haveexp )
						CloseAndReconnect( 0 );
					break;
			}
		}

		/// <summary>
		/// Only a rejected bind_transceiver is acted on: the session closes and retries after 60 s.
		/// Errors on other requests change no state.
		/// </summary>
		public void PduErrorStatus( CSmppPdu outpdu, CSmppIncomingPdu inpdu, uint msgid, uint status )
		{
			switch( outpdu.msgid )
			{
				case EPduType.bind_transceiver:
					EFailure err = (EFailure)status;

					bool haveerr = SetStateIf( ESmppSessionState.Opened, ESmppSessionState.Unbound );
					if( haveerr )
						CloseAndReconnect( 60000 );
					break;
			}
		}

		public void PduGenericNack( CSmppPdu outpdu, CSmppIncomingPdu inpdu, uint msgid, uint status )
		{
			// A generic_nack carrying an OK status is ignored; any other status is treated as a
			// rejection of the original request.
			EFailure err = (EFailure)status;
			if( err == EFailure.ESME_rOk )
				return;

			this.PduErrorStatus( outpdu, inpdu, msgid, status );
		}
		#endregion

		#region Prepare Pdu
		CSmppPdu PrepareRequestPdu( EPduType type )
		{
			CSmppPdu pdu = new CSmppPdu( type );
			pdu.session = this;

			// Sequence numbers come from the connection's counter, incremented atomically and
			// truncated to 32 bits. The request is registered before sending so its response can
			// be matched.
			long iseqno = System.Threading.Interlocked.Increment( ref m_Connection.QueryNum );
			pdu.seqno = (uint)iseqno;
			m_Messages[pdu.seqno] = pdu;
			return pdu;
		}

		/// <summary>
		/// Responses reuse the peer's sequence number and are not tracked in m_Messages.
		/// </summary>
		CSmppPdu PrepareResponsePdu( EPduType type, uint seqno )
		{
			CSmppPdu pdu = new CSmppPdu( type );
			pdu.session = this;
			pdu.seqno = seqno;
			return pdu;
		}
		#endregion
		#region Send Pdu
		void SendPdu_BindTransceiver( string login, string password )
		{
			CSmppPdu pdu = PrepareRequestPdu( EPduType.bind_transceiver );

			#region Params
			CSmppParam param = null;
			param = new CSmppParam( ESmppParamType.pCString );
			pdu.standardparams.Add( param );	//	system_id
			param.Val = login;

			param = new CSmppParam( ESmppParamType.pCString );
			pdu.standardparams.Add( param );	//	password
			param.Val = password;

			param = new CSmppParam( ESmppParamType.pCString );
			pdu.standardparams.Add( param );	//	system_type
			param.Val = null;

			param = new CSmppParam( ESmppParamType.pInt1 );
			pdu.standardparams.Add( param );	//	interface version
			// 0x50 is the SMPP interface version 5.0.
			param.Val = 0x50;

			param = new CSmppParam( ESmppParamType.pInt1 );
			pdu.standardparams.Add( param );	//	addr_ton

			param = new CSmppParam( ESmppParamType.pInt1 );
			pdu.standardparams.Add( param );	//	addr_npi

			param = new CSmppParam( ESmppParamType.pCString );
			pdu.standardparams.Add( param );	//	address_range
			#endregion

			// The response timer is armed only when the send succeeded.
			bool haveok = this.SendPdu( pdu );
			if( !haveok )
				return;

			pdu.StartTimer_WaitResponse( (int)TimerInterval_Response );
		}

		void SendPdu_GenericNack( uint seqno, EFailure status )
		{
			CSmppPdu pdu = PrepareResponsePdu( EPduType.generic_nack, seqno );
			pdu.status = status;

			SendPdu( pdu );
		}

		void SendPdu_EnquireLink()
		{
			CSmppPdu pdu = PrepareRequestPdu( EPduType.enquire_link );
			SendPdu( pdu );
		}

		void SendPdu_Unbind()
		{
			CSmppPdu pdu = PrepareRequestPdu( EPduType.unbind );
			SendPdu( pdu );
		}

		bool SendPdu( CSmppPdu pdu )
		{
			return m_Connection.ProtoManager.SendPDU( m_Connection, pdu );
		}
		#endregion
		#region State
		/// <summary>
		/// The state is written under lock(this); OnStateChanged runs after the lock is released
		/// and reads whatever state is current then.
		/// </summary>
		void SetState( ESmppSessionState newstate )
		{
			lock (this)
			{
				m_SessionState = newstate;
			}
			this.OnStateChanged();
		}

		/// <summary>
		/// Compare-and-set: changes the state only from the expected one and reports whether it
		/// did, so two competing paths such as an expiry and a response trigger only one
		/// transition.
		/// </summary>
		bool SetStateIf( ESmppSessionState state, ESmppSessionState newstate )
		{
			lock (this)
			{
				if( m_SessionState != state )
					return false;
				m_SessionState = newstate;
			}
			this.OnStateChanged();
			return true;
		}

		/// <summary>
		/// Changes to newstate unless the current state is notstate; returns false only in that
		/// case.
		/// </summary>
		bool SetStateIfNot( ESmppSessionState notstate, ESmppSessionState newstate )
		{
			lock (this)
			{
				if( m_SessionState == notstate )
					return false;
				m_SessionState = newstate;
			}
			this.OnStateChanged();
			return true;
		}

		void OnStateChanged()
		{
			switch( m_SessionState )
			{
				case ESmppSessionState.Binded:
					Lanvaria.Common.Utils.MethodInvokerSimple mth = new Lanvaria.Common.Utils.MethodInvokerSimple( EnquireLink_Elapsed );
					// Entering Binded starts the enquire_link timer and leaving through Unbound
					// or Closed stops it.
					lanvaria.Service.GlobalTimer.StartTimer( m_EnquireObj, TimerInterval_EnquireLink, mth, false );
					break;

				case ESmppSessionState.Unbound:
				case ESmppSessionState.Closed:
					lanvaria.Service.GlobalTimer.StopTimer( m_EnquireObj );
					break;

			}
		}
		#endregion

		#region Timers
		public static uint TimerInterval_SessionInit
		{
			get
			{
				return 10000;	//	My = 10 sec, параметр протокола System inactivity timers (10 - 60 сек)
			}
		}

		public static uint TimerInterval_EnquireLink
		{
			get
			{
				return 20000;	//	My = 20 sec, параметр протокола Inactivity timer (5-10 minitues)
			}
		}

		public static uint TimerInterval_Inactivity
		{
			get
			{
				return 60000;	//	My = 1 min, параметр протокола ESME inactivity timer (2-4 minutes)
			}
		}

		public static uint TimerInterval_Response
		{
			get
			{
				return 5000;	//	5 sec, параметр протокола Response timer (5 - 60 сек)
			}
		}

		void EnquireLink_Elapsed()
		{
			this.EnquireLink();

			// Unsigned tick difference since the last received PDU; silence longer than 60000 ms
			// sends unbind.
			uint idelta = (uint)System.Environment.TickCount - m_ActivityTick;
			if( idelta > TimerInterval_Inactivity )
				this.Inactivity_Elapsed();
		}
		#endregion
		#region Timer handlers
		void EnquireLink()
		{
			this.SendPdu_EnquireLink();
		}

		void Inactivity_Elapsed()
		{
			this.SendPdu_Unbind();
		}

		/// <summary>
		/// Stops the connection, marks the session Closed, and then re-dials after timeout
		/// milliseconds, or immediately when timeout is 0.
		/// </summary>
		void CloseAndReconnect( int timeout )
		{
			m_Connection.ProtoManager.StopConnection( m_Connection );
			this.SetState( ESmppSessionState.Closed );

			if( timeout > 0 )
			{
				MethodInvokerSimple mth = new MethodInvokerSimple( Reconnect_Elapsed );
				lanvaria.Service.GlobalTimer.StartTimer( m_ReconnectObj, timeout, mth );
			}
			else
			{
				this.ReconnectNow();
			}
		}

		void Reconnect_Elapsed()
		{
			this.ReconnectNow();
		}

		/// <summary>
		/// Re-dials only when still Closed, when the connection was opened by this side, and when
		/// the protocol allows auto reconnect.
		/// </summary>
		void ReconnectNow()
		{
			if( m_SessionState != ESmppSessionState.Closed )
				return;

			if( m_Connection.IsMyConnection == false )
				return;

			if( m_Connection.ProtoManager.UseAutoReconnect == false )
				return;

			m_Connection.ProtoManager.StartConnect( m_Connection.ConnectionInfo );
		}
		#endregion
		#region Socket Handlers
		/// <summary>
		/// A socket closure moves any state except Reserved to Closed and then tries ReconnectNow;
		/// in Reserved it is ignored.
		/// </summary>
		void conn_SocketClosed( CBinaryTcpConnection conn )
		{
			if( SetStateIfNot( ESmppSessionState.Reserved, ESmppSessionState.Closed ) )
			{
				SetState( ESmppSessionState.Closed );
			}
			else
			{
				return;
			}

			ReconnectNow();
		}
		#endregion
	}
}
