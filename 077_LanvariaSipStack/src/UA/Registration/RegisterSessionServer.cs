/*
 * Handles one incoming SIP REGISTER on the server side as a small state machine, with every
 * callback locking the dialog. The first request is stored, the account for its To URI is
 * requested, and a 30-second timer limits the wait. OnGetAccountCompleted then loads the account
 * and the stored nonce, opaque and realm, and runs ProcessLastRequest. ProcessLastRequest checks
 * the addressing and CSeq, then the requested lifetime, then the Digest credentials, and answers
 * 400, 423 or 401 when one fails. After a 401 the session waits, again under a timer, for a second
 * REGISTER; a 200 sets m_Registered, calls BeginSetRegState and ends the session.
 */
using System;
using System.Net;

using Lanvaria.Common.Logging;

using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transactions;
using Lanvaria.SipStack.Transport;

namespace Lanvaria.SipStack.UA.Registration
{
	public class RegisterSessionServer : RegisterSession
	{
		/// <summary>
		/// Both waits are 30 000 ms. When either runs out, OnTimerTick ends the session, and it
		/// sends a 408 only during the account wait.
		/// </summary>
		private const int WAIT_AUTH_RESPONSE_TIMEOUT	= 30 * 1000;	// таймаут ответа с аутентификацией
		private const int WAIT_ACCOUNT_TIMEOUT			= 30 * 1000;	// таймаут получения аккаунта из внешних источников

		/// <summary>
		/// Moves from NONE to WAITING_ACCOUNT, possibly to WAITING_AUTH_RESPONSE, then to DEAD.
		/// OnRequestReceived and OnTimerTick choose their branch from this value.
		/// </summary>
		private EServerRegState m_ServerRegState;
		/// <summary>
		/// Server transaction that the next response goes out on. SendResponse clears it after one
		/// send, and while it is set any further request is ignored.
		/// </summary>
		private ITransaction m_CurrentTransaction;

		/// <summary>
		/// Loaded from the registration state in OnGetAccountCompleted. The nonce and opaque go
		/// into each 401 challenge, and all of these are compared against the client's
		/// Authorization.
		/// </summary>
		private string m_Nonce			= "";
		/// <summary>
		/// Highest nc accepted so far; an Authorization must carry a larger value to pass.
		/// </summary>
		private uint m_NonceCount;		// параметры для аутентицирования и авторизации
		private string m_Realm			= "";
		private string m_Opaque			= "";

		/// <summary>
		/// Lifetime accepted by CheckExpires and reported by PrepareRegState.
		/// </summary>
		private uint m_Expires;			// запрошенное время жизни регистрации

		public RegisterSessionServer(Log log, ITransactionManager transactionManager,
			ITransportManager transportManager, Dialog dialog, IRegisterSessionUser user)
			: base(log, transactionManager, transportManager, dialog, user)
		{
		}

		#region Session Members

		/// <summary>
		/// Stops the timer and drops the transaction before marking DEAD, so a later timer tick or
		/// request finds nothing to act on. The lock on m_Dialog is re-entrant, so the checks below
		/// can call this while they already hold it.
		/// </summary>
		public override void Terminate()
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionServer.Terminate --");

				StopTimer();
				m_CurrentTransaction = null;
				m_ServerRegState = EServerRegState.DEAD;
				
				base.Terminate();
			}
		}

		#endregion

		#region Transport callback functions

		/// <summary>
		/// A request arriving in NONE starts the account lookup, and one arriving in
		/// WAITING_AUTH_RESPONSE is the client's retry with credentials. In DEAD, or while a
		/// transaction is still open, this session does not answer the request.
		/// </summary>
		protected override void OnRequestReceived(ITransaction transaction, SipMessage request)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionServer.OnRequestReceived --\n{0}", request);

				if (m_CurrentTransaction != null)
				{
					m_Log.Warning("RegisterSessionServer.OnRequestReceived -- already have active transaction");
					return;
				}

				m_Log.Write("RegisterSessionServer.OnRequestReceived -- state = {0}", m_ServerRegState);

				if (m_ServerRegState == EServerRegState.NONE)
				{
					m_CurrentTransaction = transaction;
					if (m_LastRequest == null)
					{
						m_LastRequest = new SipMessage();
					}
					// The request is copied because all later checks and responses work from
					// m_LastRequest after this call returns, including those run from
					// OnGetAccountCompleted.
					m_LastRequest.CopyFrom(request);
					m_ServerRegState = EServerRegState.WAITING_ACCOUNT;
					m_Dialog.PrepareAsUAS(request);
					// The lookup finishes in OnGetAccountCompleted. The timer is armed here so
					// that a lookup that never completes still ends in a 408.
					BeginGetAccount(request.To.Uri);

					StartTimer(WAIT_ACCOUNT_TIMEOUT);
				}
				else if (m_ServerRegState == EServerRegState.WAITING_AUTH_RESPONSE)
				{
					// The timer is stopped first so it cannot end the session while the retry is
					// being checked.
					StopTimer();

					m_CurrentTransaction = transaction;
					if (m_LastRequest == null)
					{
						m_LastRequest = new SipMessage();
					}
					m_LastRequest.CopyFrom(request);
					ProcessLastRequest();
				}
			}
		}

		protected override void OnResponseReceived(ITransaction transaction, SipMessage response)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionServer.OnResponseReceived --\n{0}", response);
				// услышать ответ не должен
			}
		}

		/// <summary>
		/// Transport failures and transaction timeouts are only logged; the session timers decide
		/// when the session ends.
		/// </summary>
		protected override void OnTransportError(ITransaction transaction)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionServer.OnTransportError -- state = '{0}'", m_ServerRegState);
			}
		}

		protected override void OnTransactionTimeout(ITransaction transaction)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionServer.OnTransactionTimeout -- state = '{0}'", m_ServerRegState);
			}
		}

		#endregion

		#region Private functions

		// Вызывается как только нам приходит Request в соответствующем состоянии.
		private void ProcessLastRequest()
		{
			// Each check sends its own error response and returns false. All of them terminate the
			// session first, except CheckAuthorization on a first 401, which leaves the session
			// waiting for the retry.
			m_Log.Write("RegisterSessionServer.ProcessLastRequest --");

			if (m_LastRequest == null)
			{
				m_Log.Error("RegisterSessionServer.ProcessLastRequest -- request is null");
				return;
			}

			if (!CheckValidity())
			{
				m_Log.Error("RegisterSessionServer.ProcessLastRequest -- CheckValidity() failed");
				return;
			}
			if (!CheckExpires())
			{
				m_Log.Error("RegisterSessionServer.ProcessLastRequest -- CheckExpires() failed");
				return;
			}
			if (!CheckAuthorization())
			{
				m_Log.Error("RegisterSessionServer.ProcessLastRequest -- CheckAuthorization() failed");
				return;
			}

			// Every check passed, so the 200 is built from the stored request. The session ends
			// after it whether or not the send worked, and m_Registered is set only when the
			// response went out.
			SipMessage response = new SipMessage();
			response.StartLine.StatusCode = EStatusCode.CODE_200_OK;
			CreateGeneralResponse(m_LastRequest, response);
			
			if (SendResponse(response))
			{
				m_Registered = true;
				BeginSetRegState();
			}
			else
			{
				m_Log.Error("RegisterSessionServer.ProcessLastRequest -- SendResponse() failed");
			}

			Terminate();
		}

		private bool CheckValidity()
		{
			m_Log.Write("RegisterSessionServer.CheckValidity --");

			// A request is rejected with 400 if any of these holds: the request URI has a user
			// (RFC 3261 10.2 names only the domain there), From and To users differ, the hosts
			// differ, or the CSeq is not above the dialog's local CSeq.
			if (m_LastRequest.StartLine.RequestUri.User != ""
				|| (m_LastRequest.From.Uri.User != m_LastRequest.To.Uri.User)
				|| (m_LastRequest.StartLine.RequestUri.Host != m_LastRequest.To.Uri.Host)
				|| (m_LastRequest.From.Uri.Host != m_LastRequest.To.Uri.Host)
				|| (m_Dialog.LocalCSeq >= m_LastRequest.CSeq.Sequence))
			{
				// With a dialog LocalCSeq of 5, a CSeq of 5 or lower lands here and a CSeq of 6
				// passes. The session ends even when the 400 could not be sent.
				SipMessage response = new SipMessage();
				response.StartLine.StatusCode = EStatusCode.CODE_400_BAD_REQUEST;
				CreateGeneralResponse(m_LastRequest, response);

				if (!SendResponse(response))
				{
					m_Log.Error("RegisterSessionServer.CheckValidity -- SendResponse() failed");
				}
				Terminate();
				return false;
			}

			return true;
		}

		private bool CheckExpires()
		{
			m_Log.Write("RegisterSessionServer.CheckExpires --");

			// notValid becomes true once a lifetime has been found. The Contact expires parameter
			// takes priority over the Expires header, and 3600 is used when neither gives a value;
			// a Contact value that does not parse as uint is skipped and the header is tried
			// instead.
			bool notValid = false;
			uint expires = 0;

			if (m_LastRequest.Contact != null)
			{
				string value = m_LastRequest.Contact.HeaderParams["expires"];
				if ((value != null) && uint.TryParse(value, out expires))
				{
					notValid = true;
				}
			}
			if (!notValid && (m_LastRequest.Expires != null))
			{
				expires = m_LastRequest.Expires.UintValue;
				notValid = true;
			}
			if (!notValid)
			{
				// rfc recommended value
				expires = 3600;
			}

			// Zero is always accepted, since in SIP it asks to remove the binding. For example,
			// with MinIncomingExpires 60, expires 30 gets a 423 carrying Min-Expires 60, while 0
			// or 120 are stored in m_Expires.
			if ((expires >= m_Account.MinIncomingExpires) || (expires == 0))
			{
				m_Expires = expires;
				return true;
			}

			SipMessage response = new SipMessage();
			response.StartLine.StatusCode = EStatusCode.CODE_423_INTERVAL_TOO_BRIEF;
			response.MinExpires = new MinExpires();
			response.MinExpires.UintValue = m_Account.MinIncomingExpires;
			CreateGeneralResponse(m_LastRequest, response);

			if (!SendResponse(response))
			{
				m_Log.Error("RegisterSessionServer.CheckExpires -- SendResponse() failed");
			}
			Terminate();
			return false;
		}

		private bool CheckAuthorization()
		{
			m_Log.Write("RegisterSessionServer.CheckAuthorization --");

			// stale is set only when all the other fields match but the nonce differs, and it adds
			// stale=TRUE to the 401.
			bool stale = false;

			// Every Digest parameter is required, and values are trimmed of spaces and quotes
			// before they are compared. A missing parameter, another scheme or any mismatch falls
			// through to a new 401.
			if ((m_LastRequest.Authorization != null) && (m_LastRequest.Authorization.AuthScheme == "Digest"))
			{
				string username		= m_LastRequest.Authorization.AuthParams["username"];
				string uri			= m_LastRequest.Authorization.AuthParams["uri"];
				string realm		= m_LastRequest.Authorization.AuthParams["realm"];
				string nonce		= m_LastRequest.Authorization.AuthParams["nonce"];
				string algorithm	= m_LastRequest.Authorization.AuthParams["algorithm"];
				string opaque		= m_LastRequest.Authorization.AuthParams["opaque"];
				string qop			= m_LastRequest.Authorization.AuthParams["qop"];
				string cnonce		= m_LastRequest.Authorization.AuthParams["cnonce"];
				string nc			= m_LastRequest.Authorization.AuthParams["nc"];
				string response		= m_LastRequest.Authorization.AuthParams["response"];

				if ((username != null) && (uri != null) && (realm != null) && (nonce != null))
				{
					username = username.Trim(' ', '"');
					uri = uri.Trim(' ', '"');
					realm = realm.Trim(' ', '"');
					nonce = nonce.Trim(' ', '"');
				
					if ((qop != null) && (opaque != null) && (nc != null) && (response != null)
						&& (cnonce != null) && (algorithm != null))
					{
						opaque = opaque.Trim(' ', '"');
						qop = qop.Trim(' ', '"');
						cnonce = cnonce.Trim(' ', '"');
						nc = nc.Trim(' ', '"');
						response = response.Trim(' ', '"');
						algorithm = algorithm.Trim(' ', '"');

						// The uri parameter must equal the Request-URI text, and opaque and realm
						// must equal the values loaded with the account.
						if ((username == m_Account.UserName)
							&& (uri == m_LastRequest.StartLine.RequestUri.ToString())
							&& (opaque == m_Opaque)
							&& (realm == m_Realm))
						{
							if (nonce != m_Nonce)
							{
								stale = true;
							}
							else if (algorithm.ToLower() == "md5")
							{
								// проверим nonce-count
								int count = 0;
								// nc is hexadecimal, so "0000000a" gives 10; if it does not parse,
								// count stays 0 and can never exceed the stored count. For
								// example, with m_NonceCount 3, nc 00000004 is checked and becomes
								// the new count if the digest matches, while a replayed 00000003
								// is refused.
								int.TryParse(nc, System.Globalization.NumberStyles.HexNumber, null, out count);
								if (count > m_NonceCount)
								{
									// The expected digest is computed from the received
									// Authorization, the account password and the request method,
									// and it must equal the client's response string exactly.
									string auth_resp = SipAuthentication.CreateDigestResponse(m_LastRequest.Authorization,
										m_Account.Password, m_LastRequest.StartLine.Method);
									if (auth_resp == response)
									{
										m_NonceCount = (uint)count;
										return true;
									}
								}
							}
						}
					}
				}
			}

			// SendResponse sets m_LastResponse, so if a response was already sent in this session
			// (the earlier 401), this second 401 is followed by Terminate and the client is not
			// given another wait.
			bool needTerminate = (m_LastResponse != null);

			if (RespondWithUnauthorized(stale))
			{
				// The state and timer are set only when the 401 went out. OnRequestReceived then
				// treats the next REGISTER as the credential retry.
				m_ServerRegState = EServerRegState.WAITING_AUTH_RESPONSE;
				StartTimer(WAIT_AUTH_RESPONSE_TIMEOUT);
			}
			else
			{
				m_Log.Error("RegisterSessionServer.CheckAuthorization -- RespondWithUnauthorized() failed");
				needTerminate = true;
			}

			if (needTerminate)
			{
				Terminate();
			}
			return false;
		}
	
		/// <summary>
		/// The challenge advertises the account Domain as realm, with the stored nonce and opaque,
		/// MD5 and qop auth. CheckAuthorization trims these quotes off again when the client echoes
		/// the values.
		/// </summary>
		private bool RespondWithUnauthorized(bool stale)
		{
			m_Log.Write("RegisterSessionServer.RespondWithUnauthorized -- stale = {0}", stale);

			SipMessage response = new SipMessage();
			response.StartLine.StatusCode = EStatusCode.CODE_401_UNAUTHORIZED;
			CreateGeneralResponse(m_LastRequest, response);
			response.WWWAuthenticate = new WWWAuthenticate();
			response.WWWAuthenticate.AuthScheme = "Digest";
			response.WWWAuthenticate.AuthParams["realm"] = string.Format("\"{0}\"", m_Account.Domain);
			response.WWWAuthenticate.AuthParams["nonce"] = string.Format("\"{0}\"", m_Nonce);
			response.WWWAuthenticate.AuthParams["opaque"] = string.Format("\"{0}\"", m_Opaque);
			response.WWWAuthenticate.AuthParams["algorithm"] = "MD5";
			response.WWWAuthenticate.AuthParams["qop"] = string.Format("\"{0}\"", "auth");
			if (stale)
			{
				response.WWWAuthenticate.AuthParams["stale"] = "TRUE";
			}

			if (!SendResponse(response))
			{
				m_Log.Error("RegisterSessionServer.RespondWithUnauthorized -- SendResponse() failed");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false when there is no transaction or the send fails. On success it detaches
		/// this session from the transaction and clears m_CurrentTransaction, so each transaction
		/// carries one response and the next request can be accepted.
		/// </summary>
		private bool SendResponse(SipMessage response)
		{
			m_Log.Write("RegisterSessionServer.SendResponse --");

			if (m_CurrentTransaction == null)
			{
				m_Log.Error("RegisterSessionServer.SendResponse -- no active transactions");
				return false;
			}

			m_Log.Write("RegisterSessionServer.SendResponse -- sending:\n{0}", response);

			if (!m_CurrentTransaction.SendMessage(response))
			{
				m_Log.Error("RegisterSessionServer.SendResponse -- transaction.SendMessage() failed");
				return false;
			}
			m_CurrentTransaction.TransactionUser = null;
			m_CurrentTransaction = null;

			// A copy of the response is kept; CheckAuthorization uses its presence to tell a retry
			// from a first attempt.
			m_LastResponse = new SipMessage();
			m_LastResponse.CopyFrom(response);

			return true;
		}

		/// <summary>
		/// In WAITING_ACCOUNT the REGISTER is still open, so it gets a 408. In
		/// WAITING_AUTH_RESPONSE the 401 has already closed the transaction, so the session just
		/// ends.
		/// </summary>
		protected override void OnTimerTick()
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionServer.OnTimerTick -- state = {0}", m_ServerRegState);
				if (m_ServerRegState == EServerRegState.WAITING_ACCOUNT)
				{
					if (m_LastRequest != null)
					{
						SipMessage response = new SipMessage();
						response.StartLine.StatusCode = EStatusCode.CODE_408_REQUEST_TIMEOUT;
						CreateGeneralResponse(m_LastRequest, response);
						if (!SendResponse(response))
						{
							m_Log.Error("RegisterSessionServer.OnTimerTick -- SendResponse() failed");
						}
					}
					Terminate();
				}
				else if (m_ServerRegState == EServerRegState.WAITING_AUTH_RESPONSE)
				{
					Terminate();
				}
			}
		}

		/// <summary>
		/// Both expiry fields take the accepted lifetime. The contacts come from every Contact
		/// header of the stored request, and the addresses come from its local and remote end
		/// points.
		/// </summary>
		protected override SipRegistrationState PrepareRegState()
		{
			m_Log.Write("RegisterSessionServer.PrepareRegState --");

			SipRegistrationState regState = new SipRegistrationState();
			regState.Registered = m_Registered;
			regState.CallID = m_LastRequest.CallID.HeaderValue;
			foreach (Contact contact in m_LastRequest.ContactList)
			{
				regState.Contacts.Add(contact.Uri);
			}
			regState.ExpiresEstablished = regState.ExpiresActual = m_Expires;
			regState.Nonce = m_Nonce;
			regState.NonceCount = m_NonceCount;
			regState.LocalAddress = m_LastRequest.LocalPoint.Address;
			regState.LocalPort = m_LastRequest.LocalPoint.Port;
			regState.RemoteAddress = m_LastRequest.RemotePoint.Address;
			regState.RemotePort = m_LastRequest.RemotePoint.Port;
			regState.Stopping = false;

			return regState;
		}

		protected override void OnSetRegStateCompleted(bool completed)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionServer.PrepareRegState -- completed = {0}", completed);
			}
		}

		/// <summary>
		/// A failed lookup gets a 500, and so does a result arriving after the state has left
		/// WAITING_ACCOUNT, for example after the timer ended the session. In that late case
		/// Terminate has already cleared the transaction, so SendResponse fails and only the error
		/// is logged.
		/// </summary>
		protected override void OnGetAccountCompleted(bool completed, SipAccount account, SipRegistrationState regState)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionServer.OnGetRegStateCompleted -- completed = {0}. state = {1}",
					completed, m_ServerRegState);

				StopTimer();

				if ((completed == false) || (m_ServerRegState != EServerRegState.WAITING_ACCOUNT))
				{
					SipMessage response = new SipMessage();
					response.StartLine.StatusCode = EStatusCode.CODE_500_SERVER_INTERNAL_ERROR;
					m_Log.Write("RegisterSessionServer.OnGetRegStateCompleted -- sending '{0}'", response.StartLine);
					CreateGeneralResponse(m_LastRequest, response);

					if (!SendResponse(response))
					{
						m_Log.Error("RegisterSessionServer.OnGetRegStateCompleted -- SendResponse() failed");
					}
					Terminate();
					return;
				}

				// A completed lookup that returns no account means the To user is unknown, so the
				// answer is 404.
				if (account == null)
				{
					SipMessage response = new SipMessage();
					response.StartLine.StatusCode = EStatusCode.CODE_404_NOT_FOUND;
					m_Log.Write("RegisterSessionServer.OnGetRegStateCompleted -- account is null, sending '{0}'", response.StartLine);
					CreateGeneralResponse(m_LastRequest, response);

					if (!SendResponse(response))
					{
						m_Log.Error("RegisterSessionServer.OnGetRegStateCompleted -- SendResponse() failed");
					}
					Terminate();
					return;
				}

				// The account and the stored nonce values are loaded before ProcessLastRequest,
				// because the checks read them.
				if (m_Account == null)
				{
					m_Account = new SipAccount();
				}
				m_Account.CopyFrom(account);

				m_Nonce = regState.Nonce;
				m_NonceCount = regState.NonceCount;
				m_Opaque = regState.Opaque;
				m_Realm = regState.Realm;

				ProcessLastRequest();
			}
		}

		#endregion

		#region Inner Classes

		/// <summary>
		/// Terminate sets DEAD, and no path in this class leaves that state.
		/// </summary>
		private enum EServerRegState
		{
			NONE,						// начальное состояние
			WAITING_ACCOUNT,			// запрос отправлен клиенту, ожидаем аккаунт
			WAITING_AUTH_RESPONSE,		// запрос отправлен клиенту, ожидаем ответ с авторизацией
			DEAD						// conversation должен быть сброшен
		}

		#endregion
	}
}
