/*
 * Drives one INVITE session over a Dialog. Each public Send* call and each transaction callback
 * takes a lock on m_Dialog, branches on the dialog state (NONE, EARLY, CONFIRMED) and hands off to
 * a per-state handler. The handler updates m_InviteState or m_RequestState, the stored INVITE, 2xx
 * and ACK copies, and the current transactions. Handlers report through ref flags, so the
 * IInviteSessionUser is called only after the lock is released. Three GlobalTimer callbacks retake
 * the same lock: one resends the 2xx, one waits for an ACK and one guards a disconnect. Terminate
 * tears all of this down and is called on most failure paths.
 */
using System;
using System.Net;

using Lanvaria.Common.Logging;
using Lanvaria.Common.Timers;
using Lanvaria.Common.Utils;

using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transactions;
using Lanvaria.SipStack.Transport;

namespace Lanvaria.SipStack.UA.Invite
{
	/// <summary>
	/// INVITE сессия
	/// </summary>
	public class InviteSession : Session
	{
		/// <summary>
		/// Tracks the single INVITE exchange in progress. REQUEST_SENT and the two RECEIVED states
		/// belong to an INVITE this side sent; REQUEST_RECEIVED and the two SENT states belong to
		/// one it received. A new INVITE is sent or accepted only from NONE.
		/// </summary>
		private enum EInviteState 
		{ 
			NONE	= 0, 
			REQUEST_SENT	= 1, 
			RESPONSE_1XX_RECEIVED	= 2, 
			RESPONSE_2XX_RECEIVED	= 3, 
			REQUEST_RECEIVED	= 4, 
			RESPONSE_1XX_SENT	= 5, 
			RESPONSE_2XX_SENT	= 6, 
		}
		
		/// <summary>
		/// Same idea for the single other request of a confirmed dialog, sent through SendRequest
		/// or taken in by ReceivedRequest. There is no 2xx state because any final response, sent
		/// or received, returns it to NONE.
		/// </summary>
		private enum ERequestState 
		{
			NONE,
			REQUEST_SENT, 
			RESPONSE_1XX_RECEIVED, 
			REQUEST_RECEIVED, 
			RESPONSE_1XX_SENT 
		}

		/// <summary>
		/// These three objects carry no data. Each is only the key passed to GlobalTimer.StartTimer
		/// and StopTimer, so the session's three timers can be told apart.
		/// </summary>
		private object						m_2xxRetransmissionTimer = new object();
		private object						m_AckWaitingTimeout	     = new object();
		private object						m_DisconnectTimer		 = new object();
		private IInviteSessionUser			m_User;
		/// <summary>
		/// Set once an ACK for a 2xx is sent or received, and Terminate does not reset it. A
		/// disconnect in RESPONSE_2XX_SENT checks it to decide whether BYE may go out at once.
		/// </summary>
		private volatile bool				m_Established;

		private EInviteState				m_InviteState;
		private ITransaction				m_InviteTransaction;
		/// <summary>
		/// Copy of the INVITE being handled. Later CSeq checks, the CANCEL built by CancelInvite,
		/// and the responses built by CreateGeneralResponse all read from it.
		/// </summary>
		private SipMessage					m_LastInvite;
		/// <summary>
		/// Last 2xx for the INVITE. When this side sent it, On2xxRetransmissionTimer resends this
		/// exact copy through the transport.
		/// </summary>
		private SipMessage					m_Last2xx;
		/// <summary>
		/// Last ACK sent or received. In a confirmed dialog, a repeated 2xx that arrives with no
		/// INVITE pending is answered by resending this ACK.
		/// </summary>
		private SipMessage					m_LastAck;

		/// <summary>
		/// Each Started flag mirrors one GlobalTimer registration. The flags make Start and Stop
		/// idempotent, and a callback that fires after Stop sees its flag cleared and returns.
		/// </summary>
		private volatile bool				m_2xxTimerStarted;
		/// <summary>
		/// Current 2xx resend delay. It is reset to 500 whenever a 2xx is sent and doubled on each
		/// resend, up to 4000.
		/// </summary>
		private int							m_2xxRetransmissionInterval;
		private MethodInvokerSimple			m_2xxRetransmissionTimerCallback;
		private volatile bool				m_AckWaitngTimerStarted;
		private MethodInvokerSimple			m_AckWaitingTimerCallback;

		/// <summary>
		/// Transaction of the one request tracked by m_RequestState. While it is set, both
		/// SendRequest and ReceivedRequest refuse a new request.
		/// </summary>
		private ITransaction				m_RegularTransaction;
		private ERequestState				m_RequestState;

		/// <summary>
		/// Only Disconnect sets this flag, and Terminate leaves it set. Response handlers and
		/// timers check it to finish the call with CANCEL or BYE instead of reporting to the user.
		/// </summary>
		private volatile bool				m_Disconnecting;
		/// <summary>
		/// CANCEL transaction created by CancelInvite. The ResponseReceived handlers recognise its
		/// responses by comparing the transaction reference.
		/// </summary>
		private ITransaction				m_CancelTransaction;

		private volatile bool				m_DisconnectTimerStarted;
		private MethodInvokerSimple			m_DisconnectTimerCallback;

		/// <summary>
		/// Конструктор с инициализацией
		/// </summary>
		/// <param name="transactionManager">Менеджер транзакций</param>
		/// <param name="transportManager">Менеджер транспортов</param>
		/// <param name="dialog">Диалог</param>
		/// <param name="user">Пользователь INVITE сессии</param>
		public InviteSession( Log log, ITransactionManager transactionManager, ITransportManager transportManager, Dialog dialog, IInviteSessionUser user )
			: base( log, transactionManager, transportManager, dialog )
		{

			// Every notification goes to user, so a missing user is rejected before anything is
			// set up.
			if( user == null )
				throw new ArgumentNullException( "user" );


			m_User                   = user;
			// The callbacks are built once and reused, so every StartTimer call for a timer
			// registers the same delegate.
			m_2xxRetransmissionTimerCallback = new MethodInvokerSimple(On2xxRetransmissionTimer);
			m_AckWaitingTimerCallback        = new MethodInvokerSimple(OnAckWaitingTimeout);
			m_DisconnectTimerCallback        = new MethodInvokerSimple(OnDisconnectingTimer);
		}

		#region Методы публичного интерфейса

		/// <summary>
		/// Послать INVITE запрос
		/// </summary>
		/// <param name="invite">INVITE запрос</param>
		public bool SendInvite( SipMessage invite )
		{
			if( invite == null )
				throw new ArgumentNullException( "invite" );

			
			// All state changes in this class happen under the lock on m_Dialog, which the timer
			// callbacks also take.
			lock(m_Dialog)
			{
				if (m_Dialog.State == Dialog.EDialogState.NONE)
					return SendInvite_DialogStateNone(invite);
				if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					return SendInvite_DialogStateConfirmed(invite);
			}

			// Any other dialog state, such as EARLY or TERMINATED, means no INVITE is sent.
			return false;
		}

		/// <summary>
		/// Послать ACK
		/// </summary>
		/// <param name="ack">ACK</param>
		public bool SendAck( SipMessage ack )
		{
			if( ack == null )
				throw new ArgumentNullException( "ack" );

			
			lock(m_Dialog)
			{
				// An ACK is accepted only in a confirmed dialog. A received 2xx moves the dialog
				// there through CreateConfirmedAsUAC.
				if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					return SendAck_DialogStateConfirmed(ack);
			}

			return false;
		}

		/// <summary>
		/// Послать запрос
		/// </summary>
		/// <param name="request">Запрос</param>
		public bool SendRequest(SipMessage request )
		{
			if( request == null )
				throw new ArgumentNullException( "request" );

			
			lock(m_Dialog)
			{
				// Non-INVITE requests are allowed only inside a confirmed dialog.
				if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					return SendRequest_DialogStateConfirmed(request);
			}

			return false;
		}

		/// <summary>
		/// Послать ответ
		/// </summary>
		/// <param name="response">Ответ</param>
		public bool SendResponse(SipMessage response )
		{
			if( response == null )
				throw new ArgumentNullException("response");
			
			// The CSeq method decides whether the response answers the INVITE or the regular
			// request, so it must be present and non-empty.
			if (response.CSeq == null) 
				throw new ArgumentException( "response.CSeq is null" );
				
			if (response.CSeq.Method == "")
				throw new ArgumentException( "response.CSeq is empty" ); 
			
	

			
			lock(m_Dialog)
			{
				// Before the dialog is confirmed, only INVITE responses can be sent;
				// SendResponse_DialogStateNoneOrEarly returns false for any other method.
				if (m_Dialog.State == Dialog.EDialogState.NONE || m_Dialog.State == Dialog.EDialogState.EARLY)
					return SendResponse_DialogStateNoneOrEarly(response);
				if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					return SendResponse_DialogStateConfirmed(response);
			}

			return false;
		}

		/// <summary>
		/// Отключиться
		/// </summary>
		public void Disconnect()
		{

			lock(m_Dialog)
			{
				// The flag is set before branching so that handlers running later (a 1xx or 2xx
				// still on its way, a timer) see it, even when the branch below does nothing.
				m_Disconnecting = true;

				// Where a branch just returns, such as REQUEST_SENT, the response handlers finish
				// the disconnect later: CANCEL on a 1xx, BYE on a 2xx, Terminate on a failure.
				if (m_Dialog.State == Dialog.EDialogState.NONE)
					OutcomingDisconnect_DialogStateNone();
				else if (m_Dialog.State == Dialog.EDialogState.EARLY)
					OutcomingDisconnect_DialogStateEarly();
				else if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					OutcomingDisconnect_DialogStateConfirmed();
			}



		}

		/// <summary>
		/// Завершить сессию
		/// </summary>
		public override void Terminate()
		{

			// C# lock is re-entrant, so the many handlers that call Terminate while already
			// holding m_Dialog do not deadlock here.
			lock(m_Dialog)
			{
				// INVITE транзакция
				if (m_InviteTransaction != null)
				{
					// TransactionUser is cleared before each transaction is terminated, so this
					// session is no longer registered as its user.
					m_InviteTransaction.TransactionUser = null;
					m_InviteTransaction.Terminate();
					m_InviteTransaction = null;
				}

				m_InviteState       = EInviteState.NONE;
				m_LastInvite        = null;
				m_Last2xx			= null;
				m_LastAck			= null;

				// Stopping clears the Started flags, so a timer callback that is already queued
				// returns without acting.
				StopTimer2xxRetransmission();
				StopAckWaitingTimer();


				// Регулярная транзакция
				if (m_RegularTransaction != null)
				{
					m_RegularTransaction.TransactionUser = null;
					m_RegularTransaction.Terminate();
					m_RegularTransaction = null;
				}

				m_RequestState      = ERequestState.NONE;


				// CANCEL транзакция
				if (m_CancelTransaction != null)
				{
					m_CancelTransaction.TransactionUser = null;
					m_CancelTransaction.Terminate();
					m_CancelTransaction = null;
				}


				StopDisconnectingTimer();

				// The base session is torn down last, still inside the lock, so no handler sees a
				// half-cleared session.
				base.Terminate();
			}



		}


		#endregion

		#region Методы, определяющие поведение плагина

		/// <summary>
		/// Событие получения запрос от транзакции
		/// </summary>
		/// <param name="transaction">Транзакция, от которой получен запрос</param>
		/// <param name="request">Запрос</param>
		protected override void OnRequestReceived( ITransaction transaction, SipMessage request )
		{
			// Dispatch is by start-line method, and each handler takes the lock itself. Anything
			// other than INVITE, ACK, CANCEL or BYE goes to ReceivedRequest, which accepts it only
			// in a confirmed dialog.
			if( request.StartLine.Method == "INVITE" )
			{
				InviteReceived( transaction, request );
				return;
			}

			if( request.StartLine.Method == "ACK" )
			{
				AckReceived( transaction, request );
				return;
			}

			if( request.StartLine.Method == "CANCEL" )
			{
				CancelReceived( transaction, request );
				return;
			}

			if( request.StartLine.Method == "BYE" )
			{
				ByeReceived( transaction, request );
				return;
			}

			ReceivedRequest( transaction, request );
		}

		/// <summary>
		/// Событие получения ответа от транзакции
		/// </summary>
		/// <param name="transaction">Транзакция, от которой получен ответ</param>
		/// <param name="response">Ответ</param>
		protected override void OnResponseReceived( ITransaction transaction, SipMessage response )
		{
			// The state handler sets send and terminated under the lock. The user is called
			// afterwards, so its callback runs without holding m_Dialog.
			bool send = false;
			bool terminated = false;

			lock(m_Dialog)
			{
				if (m_Dialog.State == Dialog.EDialogState.NONE)
					ResponseReceived_DialogStateNone(transaction, response, ref send);
				else if (m_Dialog.State == Dialog.EDialogState.EARLY)
					ResponseReceived_DialogStateEarly(transaction, response, ref send);
				else if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					ResponseReceived_DialogStateConfirmed(transaction, response, ref send, ref terminated);
			}

			// terminated takes priority: a 481 or 408 in a confirmed dialog is reported as
			// termination instead of as the response itself.
			if (send)
			{
				if (terminated) 
					m_User.InviteSession_Terminated( this );
				else
					m_User.InviteSession_ReceivedResponse( this, response );
			}
		}

		/// <summary>
		/// Событие возникновения транспортной ошибки
		/// </summary>
		/// <param name="transaction">Транзакция, которая вызвала ошибку</param>
		protected override void OnTransportError(ITransaction transaction )
		{
			if (transaction == null)
				return;

			bool rightTransaction = false;

			lock (m_Dialog)
			{
				// Only the INVITE and regular transactions count here; a transport error on the
				// CANCEL or a BYE transaction leaves the session running.
				rightTransaction |= transaction == m_InviteTransaction;
				rightTransaction |= transaction == m_RegularTransaction;

				if (rightTransaction)
					Terminate();
			}

			if (rightTransaction)
				m_User.InviteSession_Terminated( this );
		}

		/// <summary>
		/// Событие истечения таймаута транзакции
		/// </summary>
		/// <param name="transaction">Транзакция, которая вызвала ошибку</param>
		protected override void OnTransactionTimeout(ITransaction transaction)
		{
			if (transaction == null)
				return;


			bool send				= false;
			bool rightTransaction   = false;
			
			lock (m_Dialog)
			{
				// Unlike the transport-error path, a timeout on the CANCEL transaction also ends
				// the session.
				rightTransaction |= transaction == m_InviteTransaction;
				rightTransaction |= transaction == m_RegularTransaction;
				rightTransaction |= transaction == m_CancelTransaction;

				
				if (rightTransaction)
				{
					// If a disconnect is in progress, the user is not told of this termination.
					send = !m_Disconnecting;
					Terminate();
				}
			}

			if (send)
				m_User.InviteSession_Terminated( this );
		}

		#endregion

		#region Обработка событий InviteSessionUser

		/// <summary>
		/// Checks the outgoing INVITE before creating anything. From and To must have a user and
		/// host, Call-ID must be non-empty, the dialog side must still be NONE, and both endpoints
		/// must have a concrete address and a non-zero port. Any failed check returns false with no
		/// state changed.
		/// </summary>
		private bool SendInvite_DialogStateNone(SipMessage invite)
		{
			// Проверим состояние INVITE
			if (m_InviteState != EInviteState.NONE)
				return false;


			if (m_Dialog.Side != Dialog.EDialogSide.NONE)
				return false;


			// Проверим заголовок "From"
			if( invite.From == null )
				return false;

			if ( invite.From.Uri.User == "" )
				return false;

			if ( invite.From.Uri.Host == "" )
				return false;


			// Проверим заголовок "To"
			if (invite.To == null)
				return false;

			if ( invite.To.Uri.User == "" )
				return false;

			if ( invite.To.Uri.Host == "" )
				return false;


			// Проверим заголовок "Call-ID"
			if( invite.CallID == null )
				return false;

			if( invite.CallID.HeaderValue == "" )
			    return false;


			// Проверим, что локальный адрес задан
			if (invite.LocalPoint.Address.Equals(IPAddress.Any))
				return false;

			if (invite.LocalPoint.Port == 0)
				return false;


			// Проверим, что удалённый адрес задан
			if (invite.RemotePoint.Address.Equals(IPAddress.Any))
				return false;

			if (invite.RemotePoint.Port == 0)
				return false;


			// Подготовим запрос
			invite.StartLine.Method = "INVITE";

			CreateGeneralRequestOutsideDialog(invite);

			
			// Создать транзакцию
			m_InviteTransaction = m_TransactionManager.CreateTransaction(invite, false);
			// If no transaction is created, m_InviteState stays NONE, so a later SendInvite can
			// try again.
			if (m_InviteTransaction == null)
				return false;


			// Послать запрос
			m_InviteTransaction.TransactionUser = this;

			if (!m_InviteTransaction.SendMessage( invite ))
			{
				// Terminate clears the transaction just created and resets the base session as
				// well.
				Terminate();
				return false;
			}

			// Скопируем запрос
			m_LastInvite = new SipMessage();
			// The copy is taken after the headers were set, so it carries the CSeq that went out.
			// Later CANCEL and response CSeq checks rely on that.
			m_LastInvite.CopyFrom(invite);

			// Подготовить как UAC
			m_Dialog.PrepareAsUAC(invite);

			// Изменить состояние
			m_InviteState = EInviteState.REQUEST_SENT;
			

			return true;
		}

		/// <summary>
		/// Sends a re-INVITE. It follows the same flow, but headers come from the dialog, addresses
		/// are not checked and the dialog stays CONFIRMED.
		/// </summary>
		private bool SendInvite_DialogStateConfirmed(SipMessage invite) 
		{
			// Проверим состояние INVITE
			if (m_InviteState != EInviteState.NONE)
				return false;


			// Установить заголовоки
			CreateGeneralRequestInsideDialog(invite);

			
			// Создать транзакцию
			m_InviteTransaction = m_TransactionManager.CreateTransaction(invite, false);
			if (m_InviteTransaction == null)
				return false;


			// Послать запрос
			m_InviteTransaction.TransactionUser = this;

			if (!m_InviteTransaction.SendMessage( invite ))
			{
				Terminate();
				return false;
			}


			m_InviteState = EInviteState.REQUEST_SENT;
			
		
			// Скопируем запрос
			m_LastInvite = new SipMessage();
			m_LastInvite.CopyFrom(invite);

			// Сбросим 2xx и ACK
			m_Last2xx	= null;
			// The previous exchange's 2xx and ACK are dropped, so neither is resent for the new
			// INVITE.
			m_LastAck	= null;


			return true;
		}

		private bool SendAck_DialogStateConfirmed(SipMessage ack)
		{
			// An ACK goes out only after this side received a 2xx. It is sent straight through the
			// transport manager, because an ACK to a 2xx has no transaction of its own.
			if( m_InviteState == EInviteState.RESPONSE_2XX_RECEIVED )
			{
				ack.StartLine.Method = "ACK";

				CreateGeneralRequestInsideDialog(ack);
				// The ACK reuses the INVITE's CSeq number whatever
				// CreateGeneralRequestInsideDialog assigned. Example: an INVITE sent with CSeq 7
				// gets an ACK with CSeq 7.
				ack.CSeq.Sequence = m_LastInvite.CSeq.Sequence;

				if (!m_TransportManager.SendMessage( ack ))
				{
					Terminate();
					return false;
				}


				// After the ACK the INVITE exchange is finished, so the state returns to NONE and
				// a re-INVITE becomes possible.
				m_InviteState = EInviteState.NONE;
				m_LastAck = new SipMessage();
				m_LastAck.CopyFrom(ack);

				m_Established = true;

				return true;
			}
			
			return false;
		}


		private bool SendResponse_DialogStateNoneOrEarly(SipMessage response)
		{			
			// Answers a received INVITE while no dialog or only an early one exists. It needs the
			// server transaction and a state of REQUEST_RECEIVED or RESPONSE_1XX_SENT.
			if( response.CSeq.Method == "INVITE" )
			{
				// Проверить транзакцию
				if( m_InviteTransaction == null )
					return false;


				// Проверить состояние
				if (m_InviteState != EInviteState.REQUEST_RECEIVED && m_InviteState != EInviteState.RESPONSE_1XX_SENT) 
					return false;
				

				// Установить заголовоки
				CreateGeneralResponse( m_LastInvite, response );
								

				// Проверять To
				if (m_Dialog.LocalTag != "")
					response.To.HeaderParams["tag"] = m_Dialog.LocalTag;


				// Отослать сообщение
				if (!m_InviteTransaction.SendMessage( response ))
				{
					Terminate();
					return false;
				}
		
				
				// Установить новое состояние
				if (response.StartLine.Is1xxResponse)
				{
					// Нужно создавать диалог, ну или вроде того
					if (m_Dialog.State == Dialog.EDialogState.NONE)
					{
						// 100 Trying does not create an early dialog. Any other 1xx does, but only
						// while the dialog is still NONE.
						if (response.StartLine.StatusCode != EStatusCode.CODE_100_TRYING)
						{
							m_Dialog.CreateEarlyAsUAS(response);
						}
					}

					// Подтверждание INVITE
					m_InviteState = EInviteState.RESPONSE_1XX_SENT;
				}
				else if (response.StartLine.Is2xxResponse)
				{
					// Нужно создать диалог
					m_Dialog.CreateConfirmedAsUAS(response);

					// Скопировать ответ
					m_Last2xx = new SipMessage();
					m_Last2xx.CopyFrom(response);
					
					m_InviteState = EInviteState.RESPONSE_2XX_SENT;
					// The transaction reference is dropped once the 2xx is sent. From then on the
					// session's own timer resends the stored copy through the transport manager.
					m_InviteTransaction = null;

					// Старт 2xx ретрансмиссии
					m_2xxRetransmissionInterval = 500;
					// Resends come after 500, 1000, 2000, 4000, 4000 and so on, until an ACK with
					// the right CSeq arrives or the ACK wait expires.
					StartTimer2xxRetransmission();

					// Старт ожидания ACK
					StartAckWaitingTimer();
				} 
				else 
				{
					// Отклонение INVITE
					Terminate();
				}


				// Returns true for 1xx, 2xx and rejections alike. It returns false only for a
				// wrong method or state, or a failed send.
				return true;
			}
			
			return false;
		}

		private bool SendResponse_DialogStateConfirmed(SipMessage response)
		{	
			
			// Answers a received re-INVITE. It follows the same rules as before the dialog
			// existed, but no early dialog is created and the To tag is left as
			// CreateGeneralResponse sets it.
			if( response.CSeq.Method == "INVITE" )
			{
				// Проверить транзакцию
				if( m_InviteTransaction == null )
					return false;


				// Проверить состояние
				if (m_InviteState != EInviteState.REQUEST_RECEIVED && m_InviteState != EInviteState.RESPONSE_1XX_SENT) 
					return false;
				

				// Установить заголовоки
				CreateGeneralResponse( m_LastInvite, response );

				
				// Послать сообщение
				if (!m_InviteTransaction.SendMessage( response ))
				{
					Terminate();
					return false;
				}


				// Установить новое состояние
				if (response.StartLine.Is1xxResponse)
				{
					// Подтвердить INVITE
					m_InviteState = EInviteState.RESPONSE_1XX_SENT;
				}
				else if (response.StartLine.Is2xxResponse)
				{
					// Скопировать ответ
					m_Last2xx = new SipMessage();
					m_Last2xx.CopyFrom(response);

					m_InviteState = EInviteState.RESPONSE_2XX_SENT;
					m_InviteTransaction = null;

					// Старт 2xx ретрансмиссии
					m_2xxRetransmissionInterval = 500;
					StartTimer2xxRetransmission();

					// Старт ожидания ACK
					StartAckWaitingTimer();
				} 
				else 
				{
					// Переидём в состояние NONE, так как сессия обновлена
					m_InviteState = EInviteState.NONE;
					// Rejecting a re-INVITE keeps the dialog; only the INVITE exchange returns to
					// NONE.
					m_InviteTransaction = null;
				}


				return true;
			}
			
			// Any other method answers the regular request, with headers taken from that
			// transaction's InitialRequest.
			if (m_RegularTransaction == null)
				return false;
				

			if (m_RequestState != ERequestState.REQUEST_RECEIVED && m_RequestState != ERequestState.RESPONSE_1XX_SENT) 
				return false;				
	
			
			// Установить заголовоки
			CreateGeneralResponse( m_RegularTransaction.InitialRequest, response );

			
			// Послать сообщение
			if (!m_RegularTransaction.SendMessage( response ))
			{
				Terminate();
				return false;
			}

			if (response.StartLine.Is1xxResponse) {
				m_RequestState = ERequestState.RESPONSE_1XX_SENT;
			} else {
				m_RequestState = ERequestState.NONE;

				m_RegularTransaction.TransactionUser = null;
				m_RegularTransaction                 = null;

				// A 481 or 408 sent on the regular request also ends the whole session.
				if (response.StartLine.StatusCode		 == EStatusCode.CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST ||
					response.StartLine.StatusCode	     == EStatusCode.CODE_408_REQUEST_TIMEOUT)
				{
					Terminate();
				}
			}

			return true;
		}

		private bool SendRequest_DialogStateConfirmed(SipMessage request)
		{	
			// Only one regular request can be open at a time, in either direction, so both the
			// transaction slot and m_RequestState must be free.
			if (m_RegularTransaction == null && m_RequestState == ERequestState.NONE)
			{
				CreateGeneralRequestInsideDialog(request);


				// Создать транзакцию
				m_RegularTransaction = m_TransactionManager.CreateTransaction(request, false);
				if (m_RegularTransaction == null)
					return false;


				// Послать запрос
				m_RegularTransaction.TransactionUser = this;

				if (!m_RegularTransaction.SendMessage( request ))
				{
					Terminate();
					return false;
				}


				m_RequestState = ERequestState.REQUEST_SENT;
				return true;
			}

			return false;
		}

		#endregion

		#region Обработка исходящих событий

		private void OutcomingDisconnect_DialogStateNone()
		{
			if (m_InviteState == EInviteState.NONE)
			{
				Terminate();
				return;
			}
				

			// No CANCEL is sent before a 1xx arrives. ResponseReceived_DialogStateNone sends it
			// when the first 1xx comes in, because m_Disconnecting is now set.
			if (m_InviteState == EInviteState.REQUEST_SENT)
			{
				return;
			}
							

			if (m_InviteState == EInviteState.RESPONSE_1XX_RECEIVED)
			{
				// The disconnect timer (32*1000) limits how long the session waits for the CANCEL
				// and the INVITE's final response. OnDisconnectingTimer ends the session if they
				// do not arrive in time.
				CancelInvite();
				StartDisconnectingTimer();
				return;
			}
							

			// Here the session waits for the ACK: AckReceived_DialogStateConfirmed or
			// OnAckWaitingTimeout sends BYE later.
			if (m_InviteState == EInviteState.RESPONSE_2XX_SENT)
			{
				return;
			}


			if (m_InviteState == EInviteState.REQUEST_RECEIVED)
			{
				// An unanswered incoming INVITE is rejected with 480, and the session ends at
				// once.
				RejectInvite(EStatusCode.CODE_480_TEMPORARILY_UNAVAILABLE);
				Terminate();
				return;
			}


			if (m_InviteState == EInviteState.RESPONSE_1XX_SENT)
			{
				RejectInvite(EStatusCode.CODE_480_TEMPORARILY_UNAVAILABLE);
				Terminate();
				return;
			}

			
			if (m_InviteState == EInviteState.RESPONSE_2XX_RECEIVED)
			{
				return;
			}
		}

		/// <summary>
		/// Follows the same rules as the no-dialog case, except that NONE and REQUEST_RECEIVED
		/// simply return.
		/// </summary>
		private void OutcomingDisconnect_DialogStateEarly()
		{
			if (m_InviteState == EInviteState.NONE)
			{
				return;
			}
				

			if (m_InviteState == EInviteState.REQUEST_SENT)
			{
				return;
			}
							

			if (m_InviteState == EInviteState.RESPONSE_1XX_RECEIVED)
			{
				CancelInvite();
				StartDisconnectingTimer();
				return;
			}
							

			if (m_InviteState == EInviteState.RESPONSE_2XX_SENT)
			{
				return;
			}


			if (m_InviteState == EInviteState.REQUEST_RECEIVED)
			{
				return;
			}


			if (m_InviteState == EInviteState.RESPONSE_1XX_SENT)
			{
				RejectInvite(EStatusCode.CODE_480_TEMPORARILY_UNAVAILABLE);
				Terminate();
				return;
			}

							
			if (m_InviteState == EInviteState.RESPONSE_2XX_RECEIVED)
			{
				return;
			}
		}

		/// <summary>
		/// In a confirmed dialog, every state ends with BYE and Terminate, except RESPONSE_2XX_SENT
		/// before the session was established. A pending incoming re-INVITE is first rejected with
		/// 480.
		/// </summary>
		private void OutcomingDisconnect_DialogStateConfirmed()
		{
			if (m_InviteState == EInviteState.NONE)
			{
				SendBye();
				Terminate();
				return;
			}
				

			if (m_InviteState == EInviteState.REQUEST_SENT)
			{
				SendBye();
				Terminate();
				return;
			}
							

			if (m_InviteState == EInviteState.RESPONSE_1XX_RECEIVED)
			{
				SendBye();
				Terminate();
				return;
			}
							

			if (m_InviteState == EInviteState.RESPONSE_2XX_SENT)
			{
				// Until an ACK has ever been exchanged, BYE is held back and sent after the ACK or
				// its timeout. If an earlier exchange already set m_Established, BYE goes out
				// immediately.
				if (!m_Established)
					return;


				if (m_Established)
				{
					SendBye();
					Terminate();
					return;
				}
			}


			if (m_InviteState == EInviteState.REQUEST_RECEIVED)
			{
				RejectInvite(EStatusCode.CODE_480_TEMPORARILY_UNAVAILABLE);
				SendBye();
				Terminate();
				return;
			}


			if (m_InviteState == EInviteState.RESPONSE_1XX_SENT)
			{
				RejectInvite(EStatusCode.CODE_480_TEMPORARILY_UNAVAILABLE);
				SendBye();
				Terminate();
				return;
			}

			
			if (m_InviteState == EInviteState.RESPONSE_2XX_RECEIVED)
			{
				SendBye();
				Terminate();
				return;
			}
		}

		/// <summary>
		/// The BYE transaction is a local variable and is not stored, so the session does not track
		/// its outcome. If no transaction can be created, the BYE is skipped silently.
		/// </summary>
		private void SendBye()
		{

			SipMessage Bye = new SipMessage();
			Bye.StartLine.Method = "BYE";


			CreateGeneralRequestInsideDialog(Bye);

			
			ITransaction byeTransaction = m_TransactionManager.CreateTransaction( Bye, false );
			if (byeTransaction == null)
				return;

			byeTransaction.TransactionUser = this;

			if (!byeTransaction.SendMessage( Bye ))
			{
				Terminate();
			}


		}


		/// <summary>
		/// CreateCancelRequest builds the CANCEL from the stored INVITE copy. If no copy exists,
		/// nothing is sent, and the disconnect timer armed by the caller still ends the session.
		/// </summary>
		private void CancelInvite()
		{
			// Проверка наличия INVITE
			if (m_LastInvite == null)
				return;
			
			SipMessage cancel = new SipMessage();
			CreateCancelRequest(m_LastInvite, cancel);
			

			// Создать транзакцию
			m_CancelTransaction = m_TransactionManager.CreateTransaction(cancel, false);
			if (m_CancelTransaction == null)
				return;


			// Послать запрос
			m_CancelTransaction.TransactionUser = this;

			if (!m_CancelTransaction.SendMessage( cancel ))
			{
				Terminate();
			}


		}

		#endregion


		/// <summary>
		/// Отклонить INVITE
		/// </summary>
		/// <param name="code">Код</param>
		private void RejectInvite(EStatusCode code) 
		{
			// Проверка состояния
			if (m_InviteState == EInviteState.REQUEST_RECEIVED ||
				m_InviteState == EInviteState.RESPONSE_1XX_SENT)
			{
				// Needs both the stored INVITE and its server transaction. m_InviteState is set to
				// NONE after the send whether it succeeded or not.
				if (m_LastInvite != null && m_InviteTransaction != null) {
					// Подготовить ответ
					SipMessage response = new SipMessage();
					response.StartLine.StatusCode = code;
					CreateGeneralResponse( m_LastInvite, response);

					// Отослать 
					if (!m_InviteTransaction.SendMessage( response ))
					{
						Terminate();
					}


					// Изменить состояние
					m_InviteState = EInviteState.NONE;
					m_InviteTransaction = null;
				}
			}
		}

		#region Методы обработки событий от транзакций

		private void InviteReceived( ITransaction transaction, SipMessage invite ) 
		{
			// Нужно извещение
			bool notifyUser = false;

			lock(m_Dialog) 
			{			
				// An INVITE arriving while the dialog is EARLY or TERMINATED matches no branch and
				// is ignored without notifying the user.
				if (m_Dialog.State == Dialog.EDialogState.NONE)
					InviteReceived_DialogStateNone(transaction, invite, ref notifyUser);
				else if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					InviteReceived_DialogStateConfirmed(transaction, invite, ref notifyUser);
			}

			// Уведомить пользователя
			if( notifyUser )
				m_User.InviteSession_ReceivedInvite( this, invite );
		}

		/// <summary>
		/// Takes in a new incoming call. The dialog is prepared as UAS, and the server transaction
		/// is kept for the responses the user later sends through SendResponse.
		/// </summary>
		private void InviteReceived_DialogStateNone(ITransaction transaction, SipMessage invite, ref bool notifyUser)
		{
			notifyUser = false;

			if (m_InviteState != EInviteState.NONE)
				return;

			
			// Подготовить как UAS
			m_Dialog.PrepareAsUAS(invite);


			// Изменить состояние
			m_InviteState       = EInviteState.REQUEST_RECEIVED;
			m_InviteTransaction = transaction;

			// Запомнить запрос
			m_LastInvite = new SipMessage();
			m_LastInvite.CopyFrom(invite);

			// Отправить notify
			notifyUser = true;
		}

		/// <summary>
		/// Takes in a re-INVITE only when no INVITE exchange is in progress. The earlier 2xx and
		/// ACK are cleared, so they cannot be resent or matched against the new CSeq.
		/// </summary>
		private void InviteReceived_DialogStateConfirmed(ITransaction transaction, SipMessage invite, ref bool notifyUser)
		{
			notifyUser = false;

			if (transaction == null)
				return;

			
			if (m_InviteState != EInviteState.NONE)
				return;


			// Отправим notify
			notifyUser = true;

		
			// Перейдём в REQUEST_RECEIVED
			m_InviteTransaction = transaction;
			m_InviteState = EInviteState.REQUEST_RECEIVED;

			// Запомним запрос
			m_LastInvite = new SipMessage();
			m_LastInvite.CopyFrom(invite);

			// Сбросим 2xx и ACK
			m_Last2xx	= null;
			m_LastAck	= null;
		}

		private void AckReceived( ITransaction transaction, SipMessage ack )
		{
			bool notifyUser = false;

			lock(m_Dialog)
			{			
				if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					AckReceived_DialogStateConfirmed(transaction, ack, ref notifyUser);
			}

			if( notifyUser )
				m_User.InviteSession_ReceivedAck( this, ack );
		}

		private void AckReceived_DialogStateConfirmed(ITransaction transaction, SipMessage ack, ref bool notifyUser)
		{
			notifyUser = false;
			

			// Проверим CSeq
			if( m_InviteState == EInviteState.RESPONSE_2XX_SENT && m_LastInvite != null && ack.CSeq.Sequence == m_LastInvite.CSeq.Sequence ) 
			{
				notifyUser           = true;
				m_InviteState		 = EInviteState.NONE;
				m_LastAck			 = new SipMessage();
				m_LastAck.CopyFrom(ack);

				// Остановить таймеры
				StopTimer2xxRetransmission();
				StopAckWaitingTimer();


				// Сессия установлена
				m_Established = true;


				// Если ентим отключаемся, то нужно отпрвить ACK, BYE
				if (m_Disconnecting)
				{
					// A pending disconnect is completed here with BYE, and the user is not told of
					// the ACK.
					notifyUser = false;
					SendBye();

					Terminate();
				}
			}
		}

		private void CancelReceived( ITransaction transaction, SipMessage cancel )
		{
			// Нужно извещение
			bool notifyUser = false;

			// Сессия завершена
			bool terminated = false;

			lock (m_Dialog) 
			{
				if (m_Dialog.State == Dialog.EDialogState.NONE)
					CancelReceived_DialogStateNone(transaction, cancel, ref notifyUser, ref terminated);
				else if (m_Dialog.State == Dialog.EDialogState.EARLY)
					CancelReceived_DialogStateEarly(transaction, cancel, ref notifyUser, ref terminated);
				else if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					CancelReceived_DialogStateConfirmed(transaction, cancel, ref notifyUser, ref terminated);
			}

			// Уведомляем
			if (notifyUser)
			{
				if (terminated)
					m_User.InviteSession_Terminated( this );
				else
					m_User.InviteSession_ReceivedCancel( this, cancel );
			}
		}

		/// <summary>
		/// acceptCancel becomes true when the CANCEL cannot apply: there is no INVITE transaction,
		/// the INVITE already has a final answer, there is no stored INVITE or CSeq, or the CSeq
		/// numbers differ. Each check runs only if the earlier ones passed, so CSeq is never read
		/// from a null message.
		/// </summary>
		private void CancelReceived_DialogStateNone(ITransaction transaction, SipMessage cancel, ref bool notifyUser, ref bool terminated)
		{
			notifyUser = false;
			terminated = false;

			bool acceptCancel = false;
	
			acceptCancel |= m_InviteTransaction == null;
			if (!acceptCancel)
			{
				acceptCancel |= m_InviteState != EInviteState.REQUEST_RECEIVED && m_InviteState != EInviteState.RESPONSE_1XX_SENT;
			}


			// Проверить последний INVITE
			if (!acceptCancel)
			{
				acceptCancel |= m_LastInvite == null;
			}

			if (!acceptCancel)
			{
				acceptCancel |= m_LastInvite.CSeq == null;
			}


			// Проверить CANCEL
			if (!acceptCancel) 
			{
				acceptCancel |= cancel.CSeq == null;
			}

			if (!acceptCancel) 
			{
				acceptCancel |= cancel.CSeq.Sequence != m_LastInvite.CSeq.Sequence;
			}

			
			// Отправить сообщение
			if (acceptCancel && transaction != null)
			{
				SipMessage response = new SipMessage();
				response.StartLine.StatusCode = EStatusCode.CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST;

				CreateGeneralResponse(cancel, response);

				if (!transaction.SendMessage(response))
				{
					notifyUser = true;
					terminated = true;

					Terminate();
					return;
				}		
				return;
			}


			// Отклонить INVITE
			RejectInvite( EStatusCode.CODE_487_REQUEST_TERMINATED );


			// Создать ответ
			SipMessage cancelResponse = new SipMessage();
			cancelResponse.StartLine.StatusCode = EStatusCode.CODE_200_OK;

			CreateGeneralResponse(cancel, cancelResponse);
			transaction.SendMessage(cancelResponse);

			Terminate();


			notifyUser = true;
			terminated = true;
		}

		/// <summary>
		/// Uses the same checks and answers as the no-dialog handler.
		/// </summary>
		private void CancelReceived_DialogStateEarly(ITransaction transaction, SipMessage cancel, ref bool notifyUser, ref bool terminated)
		{
			notifyUser = false;
			terminated = false;

			bool acceptCancel = false;
	
			acceptCancel |= m_InviteTransaction == null;
			if (!acceptCancel)
			{
				acceptCancel |= m_InviteState != EInviteState.REQUEST_RECEIVED && m_InviteState != EInviteState.RESPONSE_1XX_SENT;
			}


			// Проверить последний INVITE
			if (!acceptCancel)
			{
				acceptCancel |= m_LastInvite == null;
			}

			if (!acceptCancel)
			{
				acceptCancel |= m_LastInvite.CSeq == null;
			}


			// Проверить CANCEL
			if (!acceptCancel) 
			{
				acceptCancel |= cancel.CSeq == null;
			}

			if (!acceptCancel) 
			{
				acceptCancel |= cancel.CSeq.Sequence != m_LastInvite.CSeq.Sequence;
			}

			
			// Отправить сообщение
			if (acceptCancel && transaction != null)
			{
				SipMessage response = new SipMessage();
				response.StartLine.StatusCode = EStatusCode.CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST;

				CreateGeneralResponse(cancel, response);

				if (!transaction.SendMessage(response))
				{
					notifyUser = true;
					terminated = true;

					Terminate();
					return;
				}
				return;
			}


			// Отклонить INVITE
			RejectInvite( EStatusCode.CODE_487_REQUEST_TERMINATED );


			// Создать ответ
			SipMessage cancelResponse = new SipMessage();
			cancelResponse.StartLine.StatusCode = EStatusCode.CODE_200_OK;

			CreateGeneralResponse(cancel, cancelResponse);
			transaction.SendMessage(cancelResponse);

			Terminate();


			notifyUser = true;
			terminated = true;
		}

		private void CancelReceived_DialogStateConfirmed(ITransaction transaction, SipMessage cancel, ref bool notifyUser, ref bool terminated)
		{
			notifyUser = false;
			terminated = false;

			bool acceptCancel = false;
	
			// Проверить последний INVITE
			if (m_LastInvite != null && m_LastInvite.CSeq.Sequence == cancel.CSeq.Sequence && m_InviteTransaction != null)
			{
				if (m_InviteState == EInviteState.REQUEST_RECEIVED || m_InviteState == EInviteState.RESPONSE_1XX_SENT)
				{
					acceptCancel = true;
					notifyUser   = true;

					RejectInvite( EStatusCode.CODE_487_REQUEST_TERMINATED );
					Terminate();
					terminated = true;
				}
			}
	

			// Отправить ответ
			if (acceptCancel)
			{
				if (transaction != null)
				{
					SipMessage cancelResponse = new SipMessage();
					cancelResponse.StartLine.StatusCode = EStatusCode.CODE_200_OK;

					CreateGeneralResponse(cancel, cancelResponse);
					
					if (!transaction.SendMessage(cancelResponse))
					{
						notifyUser = true;
						terminated = true;

						Terminate();
						return;
					}
				}
			}
			else
			{
				if (transaction != null)
				{
					SipMessage cancelResponse = new SipMessage();
					cancelResponse.StartLine.StatusCode = EStatusCode.CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST;

					CreateGeneralResponse(cancel, cancelResponse);

					if (!transaction.SendMessage(cancelResponse))
					{
						notifyUser = true;
						terminated = true;

						Terminate();
					}
				}
			}
		}

		private void ByeReceived( ITransaction transaction, SipMessage bye )
		{
			bool notifyUser = false;

			lock (m_Dialog) 
			{
				// Создадим ответ
				SipMessage Response = new SipMessage();
				// BYE is answered 200 at once. Any incoming INVITE or regular request that is
				// still unanswered then gets 487 before the session is torn down.
				Response.StartLine.StatusCode = EStatusCode.CODE_200_OK;

				CreateGeneralResponse(bye, Response);
				transaction.SendMessage(Response);


				// INVITE транзакция
				if (m_InviteTransaction != null) 
				{
					if (m_InviteState == EInviteState.REQUEST_RECEIVED || m_InviteState == EInviteState.RESPONSE_1XX_SENT)
					{
						Response = new SipMessage();
						Response.StartLine.StatusCode = EStatusCode.CODE_487_REQUEST_TERMINATED;
						CreateGeneralResponse(m_LastInvite, Response);
						m_InviteTransaction.SendMessage(Response);

						m_InviteTransaction = null;
					}
				}

				// Регулярная транзакция
				if (m_RegularTransaction != null)
				{
					if (m_RequestState == ERequestState.REQUEST_RECEIVED || m_RequestState == ERequestState.RESPONSE_1XX_SENT)
					{
						Response = new SipMessage();
						Response.StartLine.StatusCode = EStatusCode.CODE_487_REQUEST_TERMINATED;
						CreateGeneralResponse(m_RegularTransaction.InitialRequest, Response);
						m_RegularTransaction.SendMessage(Response);

						m_RegularTransaction = null;
					}
				}

				// notifyUser is read before Terminate, so the user is told only if the dialog was
				// not already TERMINATED.
				notifyUser = m_Dialog.State != Dialog.EDialogState.TERMINATED;
				Terminate();
			}

			// Уведомляем пользователя
			if (notifyUser)
				m_User.InviteSession_Terminated( this );
		}

		private void ReceivedRequest( ITransaction transaction, SipMessage request ) 
		{
			bool notifyUser = false;

			lock(m_Dialog) 
			{
				if (m_Dialog.State == Dialog.EDialogState.CONFIRMED)
					ReceivedRequest_DialogStateConfirmed(transaction, request, ref notifyUser);
			}

			// Уведомить пользователя
			if( notifyUser )
				m_User.InviteSession_ReceivedRequest( this, request );
		}

		private void ReceivedRequest_DialogStateConfirmed(ITransaction transaction, SipMessage request, ref bool notifyUser)
		{
			notifyUser = false;

			// If a regular request is already open, a second one is ignored without notifying the
			// user.
			if (m_RegularTransaction != null)
				return;

			if (m_RequestState != ERequestState.NONE)
				return;

			
			// Перейти в REQUEST_RECEIVED
			m_RegularTransaction = transaction;
			// The incoming transaction becomes the regular transaction, with this session as its
			// user, so SendResponse can answer it later.
			m_RegularTransaction.TransactionUser = this;

			m_RequestState = ERequestState.REQUEST_RECEIVED;


			// Отправим notify
			notifyUser = true;
		}

		private void ResponseReceived_DialogStateNone(ITransaction transaction, SipMessage response, ref bool notifyUser)
		{
			notifyUser = false;
			
			// Responses are matched by transaction reference. The INVITE transaction drives the
			// call state; the CANCEL transaction matters only during a disconnect.
			if (transaction == m_InviteTransaction)
			{
				// Проверим состояние INVITE
				if (m_InviteState != EInviteState.REQUEST_SENT && m_InviteState != EInviteState.RESPONSE_1XX_RECEIVED)
					return;


				// 1xx response
				if (response.StartLine.Is1xxResponse)
				{
					// Both kinds of 1xx move to RESPONSE_1XX_RECEIVED, but only a 1xx other than
					// 100 Trying creates the early dialog.
					if (response.StartLine.StatusCode == EStatusCode.CODE_100_TRYING)
					{
						// Переход в состояние ожидания ответа
						m_InviteState = EInviteState.RESPONSE_1XX_RECEIVED;

						notifyUser = true;
					}
					else
					{
						// Создать ранний диалог как UAC
						m_InviteState = EInviteState.RESPONSE_1XX_RECEIVED;
						m_Dialog.CreateEarlyAsUAC(response);

						// Уведомить пользователя
						notifyUser = true;
					}

					// The first 1xx is when a CANCEL becomes possible for an INVITE that
					// Disconnect found in REQUEST_SENT.
					if (m_Disconnecting) 
					{
						CancelInvite();
						StartDisconnectingTimer();

						notifyUser = false;
						return;
					}
				}
				// 2xx response
				else if (response.StartLine.Is2xxResponse) 
				{
					m_InviteState = EInviteState.RESPONSE_2XX_RECEIVED;
					// The INVITE transaction is released. The ACK is sent only when the user calls
					// SendAck, which requires RESPONSE_2XX_RECEIVED.
					m_InviteTransaction = null;


					// Изменить состояние диалога
					m_Dialog.CreateConfirmedAsUAC(response);


					// Сохранить 2xx
					m_Last2xx = new SipMessage();
					m_Last2xx.CopyFrom(response);


					// Остановить таймер
					if (!response.StartLine.Is1xxResponse)
						StopDisconnectingTimer();

					notifyUser = true;

					// If disconnecting, BYE follows the 2xx at once and the session ends; this
					// path sends no ACK.
					if (m_Disconnecting) 
					{
						SendBye();
						Terminate();

						notifyUser = false;
						return;
					}


				}
				else
				{
					// Any final non-2xx ends the session. The user gets the response through
					// InviteSession_ReceivedResponse unless a disconnect is in progress.
					notifyUser = true;
					Terminate();

					if (m_Disconnecting)
					{
						notifyUser = false;
						return;
					}
				}
			}
			else if (transaction == m_CancelTransaction)
			{
				// During a disconnect, a final CANCEL response clears the CANCEL transaction. A
				// non-2xx stops the disconnect timer; a 2xx leaves it running until the INVITE's
				// final response terminates the session or the timer fires. A 408 ends the session
				// at once.
				if (m_Disconnecting && !response.StartLine.Is1xxResponse)
				{
					m_CancelTransaction = null;

					if (!response.StartLine.Is2xxResponse) 
						StopDisconnectingTimer();

					if (response.StartLine.StatusCode == EStatusCode.CODE_408_REQUEST_TIMEOUT)
						Terminate();
				}
			}
		}

		private void ResponseReceived_DialogStateEarly(ITransaction transaction, SipMessage response, ref bool notifyUser)
		{
			notifyUser = false;
			
			if (transaction == m_InviteTransaction)
			{
				// Проверим состояние INVITE
				if (m_InviteState != EInviteState.REQUEST_SENT && m_InviteState != EInviteState.RESPONSE_1XX_RECEIVED)
					return;


				// 1xx response
				if (response.StartLine.Is1xxResponse)
				{
					// Переход в состояние ожидания ответа
					m_InviteState = EInviteState.RESPONSE_1XX_RECEIVED;

					if (m_Disconnecting) 
					{
						CancelInvite();
						StartDisconnectingTimer();

						notifyUser = false;
						return;
					}


					// Уведомить пользователя
					notifyUser = true;
				}
				// 2xx response
				else if (response.StartLine.Is2xxResponse) 
				{
					m_InviteState = EInviteState.RESPONSE_2XX_RECEIVED;
					m_InviteTransaction = null;


					// Сохранить 2xx
					m_Last2xx = new SipMessage();
					m_Last2xx.CopyFrom(response);


					// Изменить состояние диалога
					m_Dialog.CreateConfirmedAsUAC(response);


					// Остановить таймер
					if (!response.StartLine.Is1xxResponse)
						StopDisconnectingTimer();


					notifyUser = true;
					if (m_Disconnecting) 
					{
						// In the early dialog a 2xx received during a disconnect is answered with
						// BYE, and the session is terminated.
						SendBye();
						Terminate();

						notifyUser = false;
						return;
					}


				}
				else
				{
					notifyUser = true;
					Terminate();

					if (m_Disconnecting)
					{
						notifyUser = false;
						return;
					}
				}
			}
			else if (transaction == m_CancelTransaction)
			{
				if (m_Disconnecting && !response.StartLine.Is1xxResponse)
				{
					m_CancelTransaction = null;

					if (!response.StartLine.Is2xxResponse) 
						StopDisconnectingTimer();

					if (response.StartLine.StatusCode == EStatusCode.CODE_408_REQUEST_TIMEOUT)
						Terminate();
					
				}
			}
		}

		private void ResponseReceived_DialogStateConfirmed(ITransaction transaction, SipMessage response, ref bool notifyUser, ref bool terminated)
		{
			notifyUser = false;
			terminated = false;

			// Responses to a re-INVITE are matched by CSeq number, not by transaction.
			if( response.CSeq.Method == "INVITE" )
			{
				// Провека транзакции
				if( m_LastInvite == null )
					return;


				// Проверка CSeq
				if (response.CSeq.Sequence != m_LastInvite.CSeq.Sequence)
					return;

				
				// Состояние, когда диалог подтвержден, а INVITE сессия NONE
				if (m_InviteState == EInviteState.NONE)
				{
					// A repeated 2xx that arrives after the exchange finished (state NONE, same
					// CSeq) is answered by resending the stored ACK.
					if (m_LastAck == null)
						return;

					if (!m_TransportManager.SendMessage(m_LastAck))
					{
						Terminate();

						notifyUser = true;
						terminated = true;
					}

					return;
				}

				// Ответ на отправленный INVITE
				if( m_InviteState == EInviteState.REQUEST_SENT || m_InviteState == EInviteState.RESPONSE_1XX_RECEIVED )
				{
					if( response.StartLine.Is1xxResponse )
					{

						notifyUser = true;

						// Не обрабатываем дальнейшие 1xx
						m_InviteTransaction = null;
						m_InviteState       = EInviteState.RESPONSE_1XX_RECEIVED;
					}
					else if( response.StartLine.Is2xxResponse ) 
					{
						notifyUser = true;

						m_Last2xx = new SipMessage();
						m_Last2xx.CopyFrom(response);

						m_InviteTransaction = null;
						// The state stays RESPONSE_2XX_RECEIVED until the user calls SendAck.
						m_InviteState       = EInviteState.RESPONSE_2XX_RECEIVED;
					}
					else 
					{
						notifyUser = true;

						m_InviteTransaction = null;
						m_InviteState       = EInviteState.NONE;

						// A 481 or 408 on a re-INVITE ends the whole session; any other failure
						// ends only the re-INVITE.
						if (response.StartLine.StatusCode		 == EStatusCode.CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST ||
							response.StartLine.StatusCode	     == EStatusCode.CODE_408_REQUEST_TIMEOUT)
						{
							Terminate();
							terminated = true;
						}
					}
				}
			}
			else 
			{	
				
				if (m_RegularTransaction == null)
					return;


				// Only responses on the regular transaction itself count, so responses to a BYE
				// sent by SendBye are ignored here.
				if (transaction != m_RegularTransaction)
					return;



				if (m_RequestState != ERequestState.REQUEST_SENT && m_RequestState != ERequestState.RESPONSE_1XX_RECEIVED) 
					return;
				
				
				if (response.StartLine.Is1xxResponse) 
				{
					m_RequestState = ERequestState.RESPONSE_1XX_RECEIVED;
					notifyUser = true;
				} else {
					m_RequestState = ERequestState.NONE;

					m_RegularTransaction.TransactionUser = null;
					m_RegularTransaction                 = null;

					notifyUser = true;

					if (response.StartLine.StatusCode		 == EStatusCode.CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST ||
						response.StartLine.StatusCode	     == EStatusCode.CODE_408_REQUEST_TIMEOUT)
					{
						Terminate();
						terminated = true;
					}
				}
			}
		}

		#endregion

		#region Работа с таймерами

		private void StartTimer2xxRetransmission() 
		{
			if(!m_2xxTimerStarted)
			{
				// The interval is read at each start, so the callback's doubled value applies to
				// the next resend.
				GlobalTimer.StartTimer(m_2xxRetransmissionTimer, m_2xxRetransmissionInterval, m_2xxRetransmissionTimerCallback);
				m_2xxTimerStarted = true;
			}
		}

		private void StopTimer2xxRetransmission()
		{
			if(m_2xxTimerStarted)
			{
				GlobalTimer.StopTimer(m_2xxRetransmissionTimer);
				m_2xxTimerStarted = false;
			}
		}

		private void StartAckWaitingTimer() 
		{
			if(!m_AckWaitngTimerStarted)
			{
				// 32*1000 uses the same unit as the 500 starting resend delay. If no ACK arrives
				// in that time, OnAckWaitingTimeout ends the call.
				GlobalTimer.StartTimer(m_AckWaitingTimeout, 32*1000, m_AckWaitingTimerCallback);
				m_AckWaitngTimerStarted = true;
			}
		}

		private void StopAckWaitingTimer()
		{
			if(m_AckWaitngTimerStarted)
			{
				GlobalTimer.StopTimer(m_AckWaitingTimeout);
				m_AckWaitngTimerStarted = false;
			}
		}

		private void On2xxRetransmissionTimer() 
		{
			lock(m_Dialog)
			{
				// A cleared flag means the timer was stopped after the callback was queued, so it
				// does nothing.
				if(!m_2xxTimerStarted)
					return;

				m_2xxTimerStarted = false;

				if (m_Last2xx == null)
					return;

				
				// A failed resend ends the session at once, without notifying the user.
				if (!m_TransportManager.SendMessage(m_Last2xx))
				{
					Terminate();
					return;
				}
				
				
				// The delay doubles up to a cap: 500, 1000, 2000, 4000, after which it stays at
				// 4000. The callback re-arms the timer itself by calling StartTimer again.
				if( m_2xxRetransmissionInterval < 4000 )
					m_2xxRetransmissionInterval *= 2;
				else
					m_2xxRetransmissionInterval = 4000;

				StartTimer2xxRetransmission();
			}


		}

		/// <summary>
		/// Gives up on the ACK: it stops resending the 2xx, sends BYE and terminates. The user is
		/// notified unless Disconnect already asked for the end.
		/// </summary>
		private void OnAckWaitingTimeout() 
		{
			bool send = false;

			lock(m_Dialog) 
			{
				if(!m_AckWaitngTimerStarted)
					return;

				m_AckWaitngTimerStarted = false;
		
				StopTimer2xxRetransmission();


				// Уведомить пользователя, если не в режиме отключения
				send = !m_Disconnecting;

				// Послать BYE
				SendBye();


				Terminate();
			}


			if (send)
				m_User.InviteSession_Terminated( this );
		}

		private void StartDisconnectingTimer()
		{
			if (!m_DisconnectTimerStarted)
			{
				m_DisconnectTimerStarted = true;
				GlobalTimer.StartTimer(m_DisconnectTimer, 32*1000, m_DisconnectTimerCallback);
			}
		}

		private void StopDisconnectingTimer()
		{
			if (m_DisconnectTimerStarted)
			{
				GlobalTimer.StopTimer(m_DisconnectTimer);
				m_DisconnectTimerStarted = false;
			}
		}

		/// <summary>
		/// Ends the session when a CANCEL or a final response did not finish the disconnect in
		/// time. The flag check discards a callback that fires after StopDisconnectingTimer.
		/// </summary>
		private void OnDisconnectingTimer()
		{
			bool send = false;

			lock(m_Dialog) 
			{
				if (m_DisconnectTimerStarted)
				{
					m_DisconnectTimerStarted = false;

					// Уведомить пользователя, если мы не в состоянии дисконнекта
					send = !m_Disconnecting;
					// Terminate also stops the other timers and clears the stored transactions.
					// The user is notified only if no disconnect was in progress.
					Terminate();
				}
			}
		

			if (send)
				m_User.InviteSession_Terminated( this );

		}


		#endregion		
	}
}
