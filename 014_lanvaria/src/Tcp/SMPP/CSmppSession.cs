/*
 * Drives an SMPP session over one connection. It binds with the connection's login, matches
 * incoming responses to pending requests by sequence number, and moves through the Opened, Binded,
 * Unbound and Closed states. Entering Binded starts an enquire_link timer that also checks for
 * inactivity. Failed binds, unbinds and socket closure lead to a reconnect, either at once or
 * after a delay.
 */
using System;

using lanvaria.Objects;
using lanvaria.Service;

namespace lanvaria.Tcp.SMPP
{
	public class CSmppSession
	{
		/// <summary>
		/// All intervals are in milliseconds, since they are compared with differences of
		/// Environment.TickCount.
		/// </summary>
		public static uint TimerInterval_SessionInit
		{
			get
			{
				return 10 * 1000;
			}
		}

		public static uint TimerInterval_EnquireLink
		{
			get
			{
				return 20 * 1000;
			}
		}

		public static uint TimerInterval_Inactivity
		{
			get
			{
				return 60 * 1000;
			}
		}

		public static uint TimerInterval_Response
		{
			get
			{
				return 5 * 1000;
			}
		}

		private bool m_IsESME = true;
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

		private ESmppSessionState m_SessionState = ESmppSessionState.Opened;
		public ESmppSessionState SessionState
		{
			get
			{
				return m_SessionState;
			}
		}

		private CSmppConnection m_Connection = null;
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

		/// <summary>
		/// Holds the pending requests, keyed by sequence number; Hashtable.Synchronized serializes
		/// writes to it.
		/// </summary>
		private System.Collections.Hashtable m_Messages = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
		public System.Collections.Hashtable Messages
		{
			get
			{
				return m_Messages;
			}
		}

		private uint m_LastEnquireTick = 0;
		/// <summary>
		/// This is the arrival tick of the latest incoming PDU of any kind, and EnquireLink_Elapsed
		/// measures inactivity against it.
		/// </summary>
		private uint m_ActivityTick = 0;

		private object m_EnquireObj = new object();
		private object m_ReconnectObj = new object();

		public CSmppSession(CSmppConnection conn)
		{
			this.m_Connection = conn;
			this.m_SessionState = ESmppSessionState.Opened;
			// When the socket closes, conn_SocketClosed runs, which closes the session and may
			// reconnect.
			conn.SocketClosed += new System.Threading.ThreadStart(conn_SocketClosed);
		}

		public void Bind()
		{
			
			// A bind is sent only on a connection flagged IsMyConnection, and only from the Opened
			// state.
			if (m_Connection.IsMyConnection)
			{
				if ( m_SessionState != ESmppSessionState.Opened)
				{
					return;
				}

				string login = m_Connection.ConnectionInfo.Login;
				string passwd = m_Connection.ConnectionInfo.Password;
				SendPdu_BindTransceiver(login, passwd);
			}
		}

		public void HandleIncomingPdu( CSmppIncomingPdu pdu)
		{
			byte[] body = pdu.body;
			uint msgid = pdu.msgid;
			uint status = pdu.status;
			uint seqno = pdu.seqno;
			this.m_ActivityTick = pdu.arrivaltick;
			
			#region switch (msgid)
			// The listed response ids and generic_nack take the response path; every other id is
			// handled as a request from the peer.
			switch ((EPduType) msgid)
			{
				case EPduType.bind_transceiver_resp:
				case EPduType.unbind_resp:
				case EPduType.query_sm_resp:
				case EPduType.submit_sm_resp:
				case EPduType.data_sm_resp:
				case EPduType.enquire_link_resp:

				case EPduType.generic_nack:
					HandlePdu_Response(msgid, status, seqno, pdu);
					break;

				default:
					HandlePdu_Request(msgid, status, seqno, pdu);
					break;
			}
			#endregion


		}

		#region HandlePdu_Response
		private void HandlePdu_Response(uint msgid, uint status, uint seqno, CSmppIncomingPdu pdu)
		{
			// The entry is removed before any check, so a duplicate response finds nothing and is
			// ignored, as is a reply to an expired request.
			CSmppPdu request = this.m_Messages[seqno] as CSmppPdu;
			this.m_Messages.Remove(seqno);
			if (request == null)
			{
				return;
			}

			GlobalTimer.StopTimer(request);

			if ( msgid == (uint) EPduType.generic_nack)
			{
				PduGenericNack(request, pdu, msgid, status);
				return;
			}

			// A response id must equal the request id with the generic_nack bits set; a mismatched
			// reply is dropped.
			if (((uint) request.msgid | (uint) EPduType.generic_nack) != msgid)
			{
				return;
			}

			if ( status != (uint) EFailure.ESME_rOk )
			{
				PduErrorStatus(request, pdu, msgid, status);
				return;
			}

			#region switch (msgid)
			switch ( (EPduType) msgid)
			{
				case EPduType.bind_transceiver_resp:
					// The move from Opened to Binded runs OnStateChanged, which starts the
					// enquire_link timer.
					if (SetStateIf(ESmppSessionState.Opened, ESmppSessionState.Binded))
					{
						SetStateIf(ESmppSessionState.Opened, ESmppSessionState.Binded);
					}
					break;

				case EPduType.unbind_resp:
					if (SetStateIf(ESmppSessionState.Binded, ESmppSessionState.Unbound))
					{
						CloseAndReconnect(0);
					}
					break;

				case EPduType.enquire_link_resp:
					switch ( (EFailure) status)
					{
						case EFailure.ESME_rOk:
							this.m_LastEnquireTick = pdu.arrivaltick;
							break;

						case EFailure.ESME_rNoBindd:
						case EFailure.ESME_rInvBndSts:
						default:
							GlobalTimer.StopTimer(m_EnquireObj);
							break;
					}
					break;
			}
			#endregion


		}
		#endregion

		#region HandlePdu_Request
		private void HandlePdu_Request(uint msgid, uint status, uint seqno, CSmppIncomingPdu pdu)
		{
			switch ( (EPduType) msgid)
			{
				case EPduType.unbind:
					break;
				case EPduType.enquire_link:
					break;
				case EPduType.data_sm:
					break;

				case EPduType.deliver_sm:
					break;
					
				case EPduType.outbind:
					break;

				default:							// These are treated as errors
					// An unknown command id is answered with generic_nack, which carries the
					// incoming sequence number.
					SendPdu_GenericNack(seqno, EFailure.ESME_rInvCmdId);
					break;
			}
		}
		#endregion

		public void PduExpired(CSmppPdu pdu)
		{
			// The request's slot is freed first, so a reply that arrives later is ignored in
			// HandlePdu_Response.
			this.m_Messages.Remove(pdu.seqno);

			switch (pdu.msgid)
			{

				case EPduType.bind_transceiver:
					// If a bind times out while the session is still Opened, the connection is
					// closed and a retry follows after 30 000 ms.
					if (SetStateIf(ESmppSessionState.Opened, ESmppSessionState.Unbound))
					{
						CloseAndReconnect(30 * 1000);
					}
					break;

				case EPduType.enquire_link:
					if (m_SessionState != ESmppSessionState.Binded)
					{
						break;
					}
					// The unsigned subtraction keeps the elapsed time correct across a TickCount
					// wrap. If the unanswered enquire_link was sent, say, 5000 ms ago, another is
					// sent at once; at 20 000 ms or more, nothing is sent here.
					uint dt = (uint) Environment.TickCount - pdu.senttick;
					if (dt >= TimerInterval_EnquireLink)
					{
						break;
					}
					EnquireLink();
					break;

				case EPduType.unbind:
					if (SetStateIf(ESmppSessionState.Binded, ESmppSessionState.Unbound))
					{
						CloseAndReconnect(0);
					}
					break;

			}
		}

		public void PduErrorStatus(CSmppPdu outpdu, CSmppIncomingPdu inpdu, uint msgid, uint status)
		{
			EPduType pdu = outpdu.msgid;
			EFailure error = (EFailure) status;

			switch (pdu)
			{
				case EPduType.bind_transceiver:
					// A rejected bind waits 60 000 ms before reconnecting, and SetStateIf ensures
					// that only one path closes the connection.
					if (SetStateIf(ESmppSessionState.Opened, ESmppSessionState.Unbound))
					{
						CloseAndReconnect(60 * 1000);
					}
					break;

				case EPduType.enquire_link:
					break;

				case EPduType.unbind:
					break;

			}
		}

		public void PduGenericNack(CSmppPdu outpdu, CSmppIncomingPdu inpdu, uint msgid, uint status)
		{
			EFailure error = (EFailure) status;

			if (error == EFailure.ESME_rOk)
			{
				return;
			}

			PduErrorStatus(outpdu, inpdu, msgid, status);
		}

		private CSmppPdu PrepareRequestPdu(EPduType type)
		{
			CSmppPdu pdu = new CSmppPdu(type);
			pdu.session = this;

			// QueryNum is shared across the connection, so Interlocked.Increment gives each
			// request a distinct number; the cast keeps the low 32 bits.
			long lq = System.Threading.Interlocked.Increment(ref m_Connection.QueryNum);
			pdu.seqno = (uint) lq;
			// The request is registered before sending, so a response that arrives quickly already
			// finds it.
			m_Messages[pdu.seqno] = pdu;

			return pdu;
		}

		private CSmppPdu PrepareResponsePdu(EPduType type, uint seqno)
		{
			CSmppPdu pdu = new CSmppPdu(type);
			pdu.session = this;
			pdu.seqno = seqno;

			return pdu;
		}

		#region SendPdu_BindTransceiver
		private void SendPdu_BindTransceiver(string login, string password)
		{
			CSmppPdu pdu = PrepareRequestPdu(EPduType.bind_transceiver);
			CSmppParam param = null;

			// Standard parameters are written in list order, so this order is the field order on
			// the wire.
			param = new CSmppParam(ESmppParamType.pCString); pdu.standardparams.Add(param); param.Val = login;				//system_id
			param = new CSmppParam(ESmppParamType.pCString); pdu.standardparams.Add(param); param.Val = password;			//password
			param = new CSmppParam(ESmppParamType.pCString); pdu.standardparams.Add(param); param.Val = null;				//system_type
			param = new CSmppParam(ESmppParamType.pInt1); pdu.standardparams.Add(param); param.Val = 80;					//interface_version
			// These three have no value, so the two one-byte fields encode as 0 and the string as
			// a single zero byte.
			param = new CSmppParam(ESmppParamType.pInt1); pdu.standardparams.Add(param); 
			param = new CSmppParam(ESmppParamType.pInt1); pdu.standardparams.Add(param); 
			param = new CSmppParam(ESmppParamType.pCString); pdu.standardparams.Add(param); 

			bool ret = SendPdu(pdu);
			if (!ret)
			{
				return;
			}
			// The response timer starts only after the PDU was handed off successfully.
			pdu.StartTimer_WaitResponse((int) TimerInterval_Response);
		}
		#endregion

		#region SendPdu_GenericNack
		private void SendPdu_GenericNack(uint seqno, EFailure status)
		{
			CSmppPdu pdu = PrepareResponsePdu(EPduType.generic_nack, seqno);
			pdu.status = status;

			SendPdu(pdu);
		}
		#endregion

		#region SendPdu_EnquireLink
		private void SendPdu_EnquireLink()
		{
			CSmppPdu pdu = PrepareRequestPdu(EPduType.enquire_link);

			SendPdu(pdu);
		}
		#endregion

		#region SendPdu_Unbind
		private void SendPdu_Unbind()
		{
			CSmppPdu pdu = PrepareRequestPdu(EPduType.unbind);

			SendPdu(pdu);
		}
		#endregion

		private bool SendPdu(CSmppPdu pdu)
		{
			return this.m_Connection.ProtoManager.SendPDU(m_Connection, pdu);
		}

		#region SetState
		private void SetState(ESmppSessionState newstate)
		{
			lock(this)
			{
				this.m_SessionState = newstate;
			}

			OnStateChanged();
		}

		/// <summary>
		/// The check and the update happen under one lock, so when two events race only one caller
		/// gets true and runs the follow-up, such as CloseAndReconnect. OnStateChanged runs outside
		/// the lock and reads whatever state is current at that moment.
		/// </summary>
		private bool SetStateIf(ESmppSessionState state, ESmppSessionState newstate)
		{
			lock(this)
			{
				if ( m_SessionState != state )
				{
					return false;
				}
				this.m_SessionState = newstate;
			}

			OnStateChanged();

			return true;
		}

		private bool SetStateIfNot(ESmppSessionState notstate, ESmppSessionState newstate)
		{
			lock(this)
			{
				if ( m_SessionState == notstate )
				{
					return false;
				}
				this.m_SessionState = newstate;
			}

			OnStateChanged();

			return true;
		}

		private void OnStateChanged()
		{
			switch ( m_SessionState )
			{
				case ESmppSessionState.Binded:
					MethodInvokerSimple mi = new MethodInvokerSimple (EnquireLink_Elapsed);
					// Schedules EnquireLink_Elapsed under m_EnquireObj; moving to Unbound or
					// Closed stops it.
					GlobalTimer.StartTimer(m_EnquireObj, (double) TimerInterval_EnquireLink, mi, false);
					break;

				case ESmppSessionState.Unbound:
				case ESmppSessionState.Closed:
					GlobalTimer.StopTimer(m_EnquireObj);
					break;
			}
		}
		#endregion

		#region Timer events
		//==================================EnquireLink
		private void EnquireLink_Elapsed()
		{
			EnquireLink();

			// If no PDU has arrived for more than 60 000 ms, for example 61 000 ms since the last
			// one, the session sends unbind.
			uint dt = (uint) Environment.TickCount - m_ActivityTick;
			if ( dt > TimerInterval_Inactivity)
			{
				Inactivity_Elapsed();
			}

		}

		private void EnquireLink()
		{
			SendPdu_EnquireLink();
		}

		//==================================Inactivity
		private void Inactivity_Elapsed()
		{
			SendPdu_Unbind();
		}
		#endregion

		#region Reconnect
		private void CloseAndReconnect(int timeout)
		{
			m_Connection.ProtoManager.StopConnection(m_Connection);

			// Setting Closed also stops the enquire timer through OnStateChanged.
			SetState(ESmppSessionState.Closed);

			if ( timeout > 0)
			{
				MethodInvokerSimple mi = new MethodInvokerSimple (Reconnect_Elapsed);
				GlobalTimer.StartTimer(m_ReconnectObj, (double) timeout, mi);
			}
			else
			{
				ReconnectNow();
			}

		}

		private void Reconnect_Elapsed()
		{
			ReconnectNow();
		}

		private void ReconnectNow()
		{
			// A state change during the reconnect delay cancels the reconnect here. So does a
			// connection not flagged IsMyConnection, or auto-reconnect being off.
			if ( m_SessionState != ESmppSessionState.Closed)
			{
				return;
			}

			if ( !m_Connection.IsMyConnection )
			{
				return;
			}

			if ( ! m_Connection.ProtoManager.UseAutoReconnect)
			{
				return;
			}
			m_Connection.ProtoManager.StartConnect(m_Connection.ConnectionInfo);
		}
		#endregion

		#region conn_SocketClosed
		private void conn_SocketClosed()
		{
			// A Reserved session is left as it is and does not reconnect; any other state becomes
			// Closed.
			if ( SetStateIfNot(ESmppSessionState.Reserved, ESmppSessionState.Closed) )
			{
				SetState(ESmppSessionState.Closed);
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
