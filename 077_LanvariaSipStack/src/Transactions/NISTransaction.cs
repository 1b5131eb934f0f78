/*
 * Runs the server side of a non-INVITE request exchange as a small state machine. The first
 * request moves it from IDLE to TRYING and is handed to the transaction user. Responses sent
 * through SendMessage move it to PROCEEDING (1xx) or COMPLETED (final), and retransmitted requests
 * in PROCEEDING or COMPLETED cause the stored response to be resent. Entering COMPLETED starts
 * timer J, whose expiry calls Terminate. State changes happen under m_lock, and a failed send
 * terminates the transaction and is reported to the user after the lock is released.
 */
using System;
using Lanvaria.SipStack.Protocol;
using Lanvaria.Common.Utils;
using Lanvaria.Common.Timers;

namespace Lanvaria.SipStack.Transactions
{
	internal class NISTransaction: Transaction
	{
		private enum EState
		{
			IDLE,
			TRYING,
			PROCEEDING,
			COMPLETED,
			TERMINATED
		}

		/// <summary>
		/// Requests arriving in TRYING match no branch in MessageReceived and are dropped, since no
		/// response exists yet to resend.
		/// </summary>
		private EState		m_state = EState.IDLE;

		// Таймер J
		private volatile bool				m_jStarted;
		private MethodInvokerSimple			m_jCallback;
		/// <summary>
		/// Used only as the key by which GlobalTimer.StartTimer and StopTimer identify this
		/// transaction's timer.
		/// </summary>
		private object						m_jTimer = new object();


		public NISTransaction( SipMessage initialRequest, ITransactionManager manager )
		{
			if( initialRequest == null )
				throw new ArgumentNullException( "initialRequest" );

			if( manager == null )
				throw new ArgumentNullException( "manager" );

			SaveRequest( initialRequest );
			this.m_TransactionManager = manager;

			m_jCallback = new MethodInvokerSimple( OnTimerJ );
		}

		public override void MessageReceived( SipMessage msg )
		{
			if( msg == null )
				throw new ArgumentNullException( "msg" );

			// игнорируем неправильные запросы
			if( !msg.StartLine.IsRequest )
				return;
			if( msg.StartLine.Method == "INVITE" || msg.StartLine.Method == "ACK" )
				return;

			bool	idleMsg		= false;
			bool	transportError	= false;
			ITransactionUser	transactionUser = null;

			// The user is copied under the lock and called only after it is released, so the
			// callback runs without holding m_lock.
			lock( m_lock )
			{
				transactionUser = m_TransactionUser;

				if( m_state == EState.IDLE )
				{
					// IdleMessageReceived always returns true, so a first request never reports a
					// transport error.
					transportError = !IdleMessageReceived( msg );
					idleMsg = true;
				}
				else if( m_state == EState.PROCEEDING )
				{
					transportError = !ProceedingMessageReceived( msg );
				}
				else if( m_state == EState.COMPLETED )
				{
					transportError = !CompletedMessageReceived( msg );
				}
			}

			if( transactionUser != null )
			{
				// Only the first request is passed up; retransmissions are absorbed, and the user
				// hears of them only if resending the stored response fails.
				if( transportError )
					transactionUser.Transaction_TransportError( this );
				else if( idleMsg )
					transactionUser.Transaction_MessageReceived( this, msg );
			}
		}

		public override bool SendMessage( SipMessage msg )
		{
			if( msg == null )
				throw new ArgumentNullException( "msg" );

			// нужно отправлять ответ
			if( msg.StartLine.IsRequest )
				return false;

			lock( m_lock )
			{
				if( m_state == EState.TRYING )
				{
					return TryingSendMessage( msg );
				}
				else if( m_state == EState.PROCEEDING )
				{
					return ProceedingSendMessage( msg );
				}
				else
				{
					// игнорирум такой посыл
					return false;
				}
			}
		}

		public override void Terminate()
		{
			lock( m_lock )
			{
				// террминальное состояние
				if( m_state != EState.TERMINATED )
				{
					// The state is set first, so a nested Terminate on the same thread (lock is
					// reentrant, e.g. from OnTimerJ) returns at the check above.
					m_state = EState.TERMINATED;
					StopTimerJ();
					base.Terminate();
				}
			}
		}


		private bool IdleMessageReceived( SipMessage msg )
		{
			SaveRequest( msg );
			m_state = EState.TRYING;
			return true;
		}
		private bool ProceedingMessageReceived( SipMessage msg )
		{
			// Resends the last stored response for a retransmitted request; msg itself is not
			// used.
			if( !SendToTransport( m_response ) )
			{
				Terminate();
				return false;
			}
			return true;
		}
		private bool CompletedMessageReceived( SipMessage msg )
		{
			if( !SendToTransport( m_response ) )
			{
				Terminate();
				return false;
			}
			return true;
		}

		private bool TryingSendMessage( SipMessage msg )
		{
			bool	result = true;

			// сохраняем в любом случае
			SaveResponse( msg );

			if( msg.StartLine.Is1xxResponse )
			{
				if( SendToTransport( msg ) )
				{
					m_state = EState.PROCEEDING;
				}
				else
				{
					result = false;
					Terminate();
				}
			}
			else
			{
				if( SendToTransport( msg ) )
				{
					// m_reliable chooses the interval: 0 for a reliable transport, 32000
					// otherwise, so COMPLETED lasts longer where retransmissions can still arrive.
					m_state = EState.COMPLETED;
					// запустим таймер J. Интервал разный для разных транспортов.
					StartTimerJ( m_reliable ? 0 : 32000 );
				}
				else
				{
					result = false;
					Terminate();
				}
			}

			return result;
		}
		private bool ProceedingSendMessage( SipMessage msg )
		{
			bool	result = true;

			if( msg.StartLine.Is1xxResponse )
			{
				if( SendToTransport( msg ) )
				{
					// Unlike the TRYING path, the response is stored only after a successful send.
					SaveResponse( msg );
				}
				else
				{
					result = false;
					Terminate();
				}
			}
			else
			{
				if( SendToTransport( msg ) )
				{
					SaveResponse( msg );
					m_state = EState.COMPLETED;
					// запустим таймер J. Интервал разный для разных транспортов.
					StartTimerJ( m_reliable ? 0 : 32000 );
				}
				else
				{
					result = false;
					Terminate();
				}
			}

			return result;
		}

		private void StartTimerJ( int interval )
		{
			// Prevents a second start; once set, further StartTimerJ calls do nothing until
			// StopTimerJ or the callback clears the flag.
			if( !m_jStarted )
			{
				GlobalTimer.StartTimer( m_jTimer, interval, m_jCallback );
				m_jStarted = true;
			}
		}
		private void StopTimerJ()
		{
			if( m_jStarted )
			{
				GlobalTimer.StopTimer( m_jTimer );
				m_jStarted = false;
			}
		}
		private void OnTimerJ()
		{
			lock( m_lock )
			{
				// If StopTimerJ already ran under the lock, the flag is false and a late callback
				// does nothing; clearing it first makes Terminate's StopTimerJ skip stopping a
				// timer that has already fired.
				if( m_jStarted )
				{
					m_jStarted = false;
					Terminate();
				}
			}
		}
	}
}
