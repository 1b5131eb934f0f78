/*
 * Routes SIP messages to four kinds of transaction and creates them on demand. Messages from the
 * transport arrive in Transport_MessageReceived, which looks up a matching transaction by branch
 * or, for requests without the z9hG4bK prefix, by Request-URI, tags, Call-ID, CSeq and Via.
 * Unmatched requests get a new server transaction, while unmatched ACKs and 2xx INVITE responses
 * go straight to the default user. Requests from the application become client transactions
 * through CreateTransaction, and every transaction receives the default user and SendMessage as
 * its transport callback.
 */
using System;
using System.Collections.Generic;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transport;


namespace Lanvaria.SipStack.Transactions
{
	public class TransactionManager: ITransactionManager, ITransportUser
	{
		private ITransactionUser			m_TransactionUser;
		private ITransportManager			m_TransportManager;

		/// <summary>
		/// Created once, so every transaction gets the same delegate into SendMessage.
		/// </summary>
		private Transaction.SendMessageCallback		m_sendMsgCallback;

		/// <summary>
		/// Each kind of transaction has its own list, locked on the list itself, so a lookup in one
		/// list never waits on another.
		/// </summary>
		private List<NISTransaction>		m_nist = new List<NISTransaction>();
		private List<ISTransaction>			m_ist = new List<ISTransaction>();

		private List<NICTransaction>		m_nict = new List<NICTransaction>();
		private List<ICTransaction>			m_ict = new List<ICTransaction>();

		public TransactionManager()
		{
			m_sendMsgCallback = new Transaction.SendMessageCallback( SendMessage );
		}

		public bool Init()
		{
			return true;
		}
		public void Dispose()
		{
		}

		public ITransaction CreateTransaction( SipMessage request, bool fromTransport )
		{
			// Responses and messages without a Via yield null, so nothing is created or
			// registered.
			if( request == null || !request.StartLine.IsRequest )
				return null;

			// должен быть заполнен заголовок Via
			if( request.Via == null )
				return null;

			// Only application requests must carry a branch starting with z9hG4bK; transport
			// requests are accepted either way and later matched by the older rules.
			if( !fromTransport )
			{
				// Прикладнушка должна формировать правильный заголовок branch
				string	branch = request.Via.HeaderParams[ "branch" ];
				if( branch == null || !branch.StartsWith( "z9hG4bK" ) )
					return null;
			}

			Transaction	trans = null;

			// A transport ACK reaching this point would become an NISTransaction whose
			// MessageReceived ignores ACK; Transport_MessageReceived avoids that by passing
			// unmatched ACKs straight to the user.
			if( fromTransport )
			{
				//Если метод запроса - INVITE 
					//создаем транзацию серверную, которая ожидает подтверждения
				//Если метод другой - создаем серверную не подтверждаться
				if( request.StartLine.Method == "INVITE" )
				{
					ISTransaction	ist = new ISTransaction( request, this );
					lock( m_ist )
						m_ist.Add( ist );
					trans = ist;
				}
				else
				{
					NISTransaction	nist = new NISTransaction( request, this );
					lock( m_nist )
						m_nist.Add( nist );
					trans = nist;
				}
			}
			else
			{
				//Если метод запроса - INVITE 
					//создаем клиентскую транзакцию, которая ожидает подтверждения и посылает ACK на ошибочный ответ
				//Если метод другой - создаем клиентскую транзакцию без подтверждения
				if( request.StartLine.Method == "INVITE" )
				{
					ICTransaction	ict = new ICTransaction( request, this );
					lock( m_ict )
						m_ict.Add( ict );
					trans = ict;
				}
				else
				{
					NICTransaction	nict = new NICTransaction( request, this );
					lock( m_nict )
						m_nict.Add( nict );
					trans = nict;
				}
			}

			// настраиваем
			if( trans != null )
			{
				// The user is copied at creation, so changing DefaultTransactionUser later affects
				// only transactions created afterwards.
				trans.TransactionUser = m_TransactionUser;
				trans.SetTransportCallback( m_sendMsgCallback );
			}
			
			return trans;
		}

		public void DestroyTransaction( ITransaction trans )
		{
			// Matched by runtime type; any other ITransaction, including null, is ignored.
			if( trans is NISTransaction )
			{
				NISTransaction	nist = (NISTransaction)trans;
				lock( m_nist )
					m_nist.Remove( nist );
			}
			else if( trans is ISTransaction )
			{
				ISTransaction	ist = (ISTransaction)trans;
				lock( m_ist )
					m_ist.Remove( ist );
			}
			else if( trans is NICTransaction )
			{
				NICTransaction	nict = (NICTransaction)trans;
				lock( m_nict )
					m_nict.Remove( nict );
			}
			else if( trans is ICTransaction )
			{
				ICTransaction	ict = (ICTransaction)trans;
				lock( m_ict )
					m_ict.Remove( ict );
			}
		}

		public ITransaction FindTransaction( SipMessage msg )
		{
			if( msg == null )
				return null;

			if( msg.Via == null )
				return null;

			// найдем соответствующую транзакцию
			Transaction		trans = null;
			// Example: a BYE whose Via branch is z9hG4bK-prefixed goes to FindNISTransationNew,
			// the same BYE without the prefix to FindNISTransationOld; INVITE and ACK go to the
			// INVITE server list either way.
			if( msg.StartLine.IsRequest )
			{
				string branch = msg.Via.HeaderParams[ "branch" ];
				if( branch != null && branch.StartsWith( "z9hG4bK" ) )
				{
					if( msg.StartLine.Method == "INVITE" || msg.StartLine.Method == "ACK" )
						trans = FindISTransationNew( msg );
					else
						trans = FindNISTransationNew( msg );
				}
				else
				{
					if( msg.StartLine.Method == "INVITE" || msg.StartLine.Method == "ACK" )
						trans = FindISTransationOld( msg );
					else
						trans = FindNISTransationOld( msg );
				}
			}
			else
			{
				// Responses are matched by branch only, so one without the prefix is never given
				// to a transaction; the non-INVITE client list is searched first, then the INVITE
				// one.
				string branch = msg.Via.HeaderParams[ "branch" ];
				if( branch == null || !branch.StartsWith( "z9hG4bK" ) )
					return null;

				trans = FindNICTransation( msg );
				if( trans == null )
					trans = FindICTransation( msg );
			}
			return trans;
		}


		public ITransactionUser DefaultTransactionUser
		{
			get { return m_TransactionUser; }
			set { m_TransactionUser = value; }
		}

		public ITransportManager TransportManager
		{
			get { return m_TransportManager; }
			set { m_TransportManager = value; }
		}

		public void Transport_MessageReceived( SipMessage msg )
		{
			Transaction	trans = (Transaction)FindTransaction( msg );

			// если не нашли транзакцию, то создадим новую
			if( trans == null )
			{
				// Unmatched ACKs and 2xx responses to INVITE are handed to the default user with a
				// null transaction instead of creating one.
				bool	processAlone = false;

				if( !processAlone )
					processAlone |= msg.StartLine.Method == "ACK";
				if( !processAlone )
					processAlone |= msg.StartLine.Is2xxResponse && msg.CSeq != null && msg.CSeq.Method == "INVITE";

				if( processAlone )
				{
					ITransactionUser	transactionUser = m_TransactionUser;
					if( transactionUser != null )
						transactionUser.Transaction_MessageReceived( null, msg );
				}
				else
					trans = (Transaction)CreateTransaction( msg, true );
			}
				
			// A new server transaction starts IDLE, so this first MessageReceived stores the
			// request and notifies its user; for an unmatched non-2xx response CreateTransaction
			// returns null and the message is dropped.
			if( trans != null )
				trans.MessageReceived( msg );
		}


		#region поиск транзакций (четыре штуки)

		/// <summary>
		/// Returns the first server transaction whose initial request has the same branch, Via host
		/// (compared by ParserTools.StringsAreEqual), Via port and method.
		/// </summary>
		private NISTransaction FindNISTransationNew( SipMessage msg )
		{
			string branch = msg.Via.HeaderParams[ "branch" ];
			lock( m_nist )
			{
				foreach( NISTransaction nist in m_nist )
				{
					SipMessage	req = nist.InitialRequest;
					if( req.Via == null )
						continue;
					string reqBranch = req.Via.HeaderParams[ "branch" ];
					if( branch != reqBranch )
						continue;

					if( !ParserTools.StringsAreEqual( false, msg.Via.Host, req.Via.Host ) )
						continue;
					if( msg.Via.Port != req.Via.Port )
						continue;

					if( msg.StartLine.Method != req.StartLine.Method )
						continue;					
		
					return nist;
				}
			}		
			return null;
		}

		/// <summary>
		/// For requests without the prefixed branch, Request-URI, To and From tags, Call-ID, the
		/// whole CSeq and Via must all equal the initial request's; a header missing in msg returns
		/// null at once, one missing in a stored request only skips that entry.
		/// </summary>
		private NISTransaction FindNISTransationOld( SipMessage msg )
		{
			if( msg.To == null )
				return null;
			if( msg.From == null )
				return null;
			if( msg.CallID == null )
				return null;
			if( msg.CSeq == null )
				return null;

			lock( m_nist )
			{
				foreach( NISTransaction nist in m_nist )
				{
					SipMessage	req = nist.InitialRequest;

					if( !msg.StartLine.RequestUri.IsEqualTo( req.StartLine.RequestUri ) )
						continue;
					if( req.To == null )
						continue;
					// Tags are compared with !=, so two absent tags count as equal and a request
					// without a To tag matches a stored one without it.
					string msgToTag = msg.To.HeaderParams[ "tag" ];
					string reqToTag = req.To.HeaderParams[ "tag" ];
					if( msgToTag != reqToTag )
						continue;

					if( req.From == null )
						continue;
					string msgFromTag = msg.From.HeaderParams[ "tag" ];
					string reqFromTag = req.From.HeaderParams[ "tag" ];
					if( msgFromTag != reqFromTag )
						continue;

					if( req.CallID == null )
						continue;
					if( msg.CallID.HeaderValue != req.CallID.HeaderValue )
						continue;

					if( req.CSeq == null )
						continue;
					if( !msg.CSeq.IsEqualTo( req.CSeq ) )
						continue;

					if( req.Via == null )
						continue;
					if( !msg.Via.IsEqualTo( req.Via ) )
						continue;
		
					return nist;
				}
			}			
			return null;
		}

		private ISTransaction FindISTransationNew( SipMessage msg )
		{
			string branch = msg.Via.HeaderParams[ "branch" ];
			lock( m_ist )
			{
				foreach( ISTransaction ist in m_ist )
				{
					SipMessage	req = ist.InitialRequest;
					if( req.Via == null )
						continue;
					string reqBranch = req.Via.HeaderParams[ "branch" ];
					if( branch != reqBranch )
						continue;

					if( !ParserTools.StringsAreEqual( false, msg.Via.Host, req.Via.Host ) )
						continue;
					if( msg.Via.Port != req.Via.Port )
						continue;

					// An ACK matches a transaction whose initial request is INVITE; any other
					// method must equal the stored method.
					if( msg.StartLine.Method == "ACK" )
					{
						if( req.StartLine.Method != "INVITE" )
							continue;
					}
					else
					{
						if( msg.StartLine.Method != req.StartLine.Method )
							continue;
					}
		
					return ist;
				}
			}
			return null;
		}

		private ISTransaction FindISTransationOld( SipMessage msg )
		{
			if( msg.To == null )
				return null;
			if( msg.From == null )
				return null;
			if( msg.CallID == null )
				return null;
			if( msg.CSeq == null )
				return null;

			lock( m_ist )
			{
				foreach( ISTransaction ist in m_ist )
				{
					SipMessage	req = ist.InitialRequest;

					if( !msg.StartLine.RequestUri.IsEqualTo( req.StartLine.RequestUri ) )
						continue;
					if( req.From == null )
						continue;
					string msgFromTag = msg.From.HeaderParams[ "tag" ];
					string reqFromTag = req.From.HeaderParams[ "tag" ];
					if( msgFromTag != reqFromTag )
						continue;

					if( req.CallID == null )
						continue;
					if( msg.CallID.HeaderValue != req.CallID.HeaderValue )
						continue;

					if( req.Via == null )
						continue;
					if( !msg.Via.IsEqualTo( req.Via ) )
						continue;

					// A retransmitted INVITE must match the CSeq and To tag of the initial INVITE;
					// an ACK compares only the CSeq sequence number, since its CSeq method
					// differs, and checks its To tag against ist.ResponseToTag instead of the
					// request.
					if( msg.StartLine.Method == "INVITE" )
					{
						if( req.CSeq == null || !msg.CSeq.IsEqualTo( req.CSeq ) )
							continue;
						if( req.To == null )
							continue;
						string msgToTag = msg.To.HeaderParams[ "tag" ];
						string reqToTag = req.To.HeaderParams[ "tag" ];
						if( msgToTag != reqToTag )
							continue;
					}
					else
					{
						if( req.CSeq == null || msg.CSeq.Sequence != req.CSeq.Sequence )
							continue;
						string	to = msg.To.HeaderParams[ "tag" ];
						if( to != ist.ResponseToTag )
							continue;
					}

					return ist;
				}
			}			
			return null;
		}

		/// <summary>
		/// Compares the response branch with the request's and the CSeq method with the request
		/// method; Via host and port are not checked. Example: a 200 with branch z9hG4bKx and CSeq
		/// method REGISTER matches the REGISTER transaction sent with that branch.
		/// </summary>
		private NICTransaction FindNICTransation( SipMessage msg )
		{
			if( msg.CSeq == null )
				return null;
			string branch = msg.Via.HeaderParams[ "branch" ];
			lock( m_nict )
			{
				foreach( NICTransaction nict in m_nict )
				{
					SipMessage	req = nict.InitialRequest;
					if( req.Via == null )
						continue;
					string reqBranch = req.Via.HeaderParams[ "branch" ];
					if( branch != reqBranch )
						continue;

					if( msg.CSeq.Method != req.StartLine.Method )
						continue;					
		
					return nict;
				}
			}		
			return null;
		}

		private ICTransaction FindICTransation( SipMessage msg )
		{
			if( msg.CSeq == null )
				return null;
			string branch = msg.Via.HeaderParams[ "branch" ];
			lock( m_ict )
			{
				foreach( ICTransaction ict in m_ict )
				{
					SipMessage	req = ict.InitialRequest;
					if( req.Via == null )
						continue;
					string reqBranch = req.Via.HeaderParams[ "branch" ];
					if( branch != reqBranch )
						continue;

					if( msg.CSeq.Method != req.StartLine.Method )
						continue;					
		
					return ict;
				}
			}		
			return null;
		}

		#endregion

		/// <summary>
		/// Посылает сообщение канальному уровню
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		private bool SendMessage( SipMessage msg )
		{
			// отсылаем прижидшее сообщение на транспортный уровень
			ITransportManager	transport = m_TransportManager;
			// The manager is read into a local once, so the null check and the call see the same
			// value; with none set the send reports failure, and an NISTransaction then
			// terminates.
			if( transport == null )
				return false;
			return transport.SendMessage( msg );
		}
	}
}
