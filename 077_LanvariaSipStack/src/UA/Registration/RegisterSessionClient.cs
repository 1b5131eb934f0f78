/*
 * Runs the client side of SIP registration: a REGISTER is built from the session's own copy of the
 * account, sent in a single tracked transaction, and the final response decides whether to arm a
 * refresh timer, answer a Digest challenge, retry after a delay or end the session. StartClient
 * arms the timer and OnTimerTick sends the REGISTER; the 2xx and non-2xx handlers then re-arm the
 * timer or resend. StopClient steers the flow toward a REGISTER with Expires 0 followed by
 * Terminate. The handlers share m_ClientRegState, m_CurrentTransaction, m_Registered and the nonce
 * fields, and the entry points and transaction callbacks lock the dialog object. Changes to
 * m_Registered are reported through BeginSetRegState, which publishes the snapshot built by
 * PrepareRegState.
 */
using System;
using System.Net;
using Lanvaria.Common.Logging;
using Lanvaria.SipStack.Transactions;
using Lanvaria.SipStack.Transport;
using Lanvaria.SipStack.Protocol;
using Authorization = Lanvaria.SipStack.Protocol.Authorization;

namespace Lanvaria.SipStack.UA.Registration
{
	public class RegisterSessionClient : RegisterSession
	{
		/* Attribute */

		private int RETRY_REGISTER_TIMEOUT = 60000;
		/// <summary>
		/// Floor in seconds for a nonzero interval granted by a 2xx; a grant of 10 is raised to 30,
		/// and 0 is left alone because it means not registered.
		/// </summary>
		private uint MIN_EXPIRES = 30;

		/// <summary>
		/// STANDBY waits on the timer between requests, REGISTERING and UNREGISTERING wait for a
		/// reply, and DEAD is set by Terminate.
		/// </summary>
		private EClientRegState m_ClientRegState;
		/// <summary>
		/// Set by StopClient and never cleared here, so once set it blocks further REGISTERs from
		/// the timer and keep-alive starts. It is volatile because OnTimerTick reads it.
		/// </summary>
		private volatile bool m_Stopping;
		/// <summary>
		/// The only transaction whose responses and errors are acted on. SendRequest refuses to
		/// start another while this is non-null, so every handler clears it before sending again.
		/// </summary>
		private ITransaction m_CurrentTransaction;
		/// <summary>
		/// Nonce from the last challenge; a different nonce restarts the nonce count.
		/// </summary>
		private string m_LastNonce = "";
		private uint m_LastNC;
		/// <summary>
		/// Client nonce created on the first qop challenge and reused for the rest of the session.
		/// </summary>
		private string m_CNonce = "";
		/// <summary>
		/// Interval in seconds granted by the last 2xx to a REGISTER; it drives the refresh timer
		/// and is reported in the registration state.
		/// </summary>
		private uint m_Expires;


		/* Enum */

		private enum EClientRegState
		{
			STANDBY,
			REGISTERING,
			UNREGISTERING,
			/// <summary>
			/// Stop was requested while a REGISTER was in flight; the unregister goes out when that
			/// REGISTER's reply arrives.
			/// </summary>
			UNREGISTERING_DELAYED,
			DEAD
		}


		/* Constructor */

		public RegisterSessionClient(Log log, ITransactionManager transactionManager, ITransportManager transportManager, Dialog dialog, IRegisterSessionUser user)
			: base(log, transactionManager, transportManager, dialog, user)
		{
		}

		/* Entry Points */

		public void StartClient(SipAccount account)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionClient.StartClient -- id = '{0}'", m_SessionID);

				// Starts only from a fresh dialog in STANDBY, so a second call, or a call after
				// Terminate set DEAD, only logs a warning.
				if (m_Dialog.State == Dialog.EDialogState.NONE && m_ClientRegState == EClientRegState.STANDBY)
				{
                    // The session works on its own SipAccount instance, so raising
                    // OutcomingExpires after a 423 changes this copy and not the caller's object.
                    m_Account = new SipAccount();
                    m_Account.CopyFrom(account);
				    m_Registered = false;

					// Nothing is sent here; the first REGISTER goes out from OnTimerTick once this
					// short timer fires.
					StartTimer(10);
				}
				else
				{
					m_Log.Warning("RegisterSessionClient.StartClient -- already started");
				}
			}
		}

		public void StopClient()
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionClient.StopClient -- state = {0}", m_ClientRegState);
				// Makes repeated calls no-ops; the flag also stops OnTimerTick from sending.
				if (!m_Stopping)
				{
					m_Stopping = true;
					// Both timers are stopped first so that no refresh or keep-alive fires while
					// the session winds down.
					StopTimer();
					StopKeepAliveTimer();

					// In STANDBY with a live registration, an unregister is sent and Terminate is
					// left to its reply handlers; if nothing was registered or the send fails, the
					// session ends at once.
					if (m_ClientRegState == EClientRegState.STANDBY)
					{
						bool terminate = true;
						if (m_Registered)
						{
							if (RegisterSimple(true))
							{
								terminate = false;
							}
						} 

						if (terminate)
						{
							m_Registered = false;
							BeginSetRegState();

							Terminate();
						}
					}
					else if (m_ClientRegState == EClientRegState.REGISTERING)
					{
						// A second transaction can't start while one is pending, so the state is
						// only marked. ReceivedResponse2xx or ReceivedResponse4xx sends the
						// unregister or ends the session later. UNREGISTERING and DEAD need
						// nothing here.
						m_ClientRegState = EClientRegState.UNREGISTERING_DELAYED;
					}
				}
			}
		}

		/// <summary>
		/// Разрываем сессию (это остановка проссесса регистрации)
		/// </summary>
		public override void Terminate()
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionClient.Terminate --");

				StopTimer();

				if (m_CurrentTransaction != null)
				{
					m_Log.Write("RegisterSessionClient.Terminate -- terminating transaction");
					// The user is detached before the transaction ends so its later events no
					// longer reach this session.
					m_CurrentTransaction.TransactionUser = null;
					m_CurrentTransaction.Terminate();
					m_CurrentTransaction = null;
				}

				// DEAD is set before the base class ends the session.
				m_ClientRegState = EClientRegState.DEAD;

				base.Terminate();
			}
		}

		protected override void OnRequestReceived(ITransaction transaction, SipMessage request)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionClient.OnRequestReceived --\n{0}", request);
			}
		}

		protected override void OnResponseReceived(ITransaction transaction, SipMessage response)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionClient.OnResponseReceived --\n{0}", response);

				if (m_Dialog.Side == Dialog.EDialogSide.Server)
				{
					m_Log.Warning("RegisterSessionClient.OnResponseReceived -- response in server session");
					return;
				}

				// Responses from earlier, abandoned transactions are dropped.
				if (transaction != m_CurrentTransaction)
				{
					m_Log.Write("RegisterSessionClient.OnResponseReceived -- unknown transaction");
					return;
				}

				// Provisional responses are ignored; all other final responses, not only 4xx, go
				// to ReceivedResponse4xx.
				if (response.StartLine.Is2xxResponse)
				{
					ReceivedResponse2xx(response);
				}
				else if (!response.StartLine.Is1xxResponse)
				{
					ReceivedResponse4xx(response);
				}
			}
		}

		protected override void OnTransportError(ITransaction transaction)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionClient.OnTransportError -- state = {0}", m_ClientRegState);

				if (transaction != m_CurrentTransaction)
				{
					m_Log.Warning("RegisterSessionClient.OnTransportError -- unknown transaction");
					return;
				}

				// A failed REGISTER schedules a retry. A failed unregister is treated as done and
				// the session dies. STANDBY and DEAD are ignored.
				if (m_ClientRegState == EClientRegState.REGISTERING)
				{
					m_Registered = false;
					BeginSetRegState();
					TryLater();
				}
				else if (m_ClientRegState == EClientRegState.UNREGISTERING ||
					m_ClientRegState == EClientRegState.UNREGISTERING_DELAYED)
				{
					m_Registered = false;
					m_ClientRegState = EClientRegState.DEAD;
					BeginSetRegState();
					Terminate();
				}
			}
		}

		protected override void OnTransactionTimeout(ITransaction transaction)
		{
			lock (m_Dialog)
			{
				m_Log.Write("RegisterSessionClient.OnTransactionTimeout -- state = {0}", m_ClientRegState);

				if (transaction != m_CurrentTransaction)
				{
					m_Log.Warning("RegisterSessionClient.OnTransactionTimeout -- unknown transaction");
					return;
				}

				// Handled the same way as a transport error: REGISTERING retries later, and both
				// unregistering states end the session.
				if (m_ClientRegState == EClientRegState.REGISTERING)
				{
					m_Registered = false;
					BeginSetRegState();
					TryLater();
				}
				else if (m_ClientRegState == EClientRegState.UNREGISTERING ||
					m_ClientRegState == EClientRegState.UNREGISTERING_DELAYED)
				{
					m_Registered = false;
					m_ClientRegState = EClientRegState.DEAD;
					BeginSetRegState();
					Terminate();
				}
			}
		}

		/* Support Methods */

		private bool RegisterSimple(bool unregister)
		{
			// Sends a REGISTER without credentials, with Expires 0 when unregister is set. Returns
			// false with the state unchanged if building or sending fails, and leaves the next
			// step to the caller.
			m_Log.Write("RegisterSessionClient.RegisterSimple -- unregister = {0}", unregister);

			SipMessage register = new SipMessage();

			if (!PrepareRegister(register, unregister))
			{
				m_Log.Error("RegisterSessionClient.RegisterSimple -- PrepareRegister() failed");
				return false;
			}

			if (!SendRequest(register))
			{
				m_Log.Error("RegisterSessionClient.RegisterSimple -- SendRequest() failed");
				return false;
			}

			// Keep-alive restarts with each successful send, but not while stopping.
			if (!m_Stopping && m_Account.KeepAliveEnabled)
			{
				StartKeepAliveTimer(m_Account.KeepAliveInterval);
			}

			if (!unregister)
			{
				m_ClientRegState = EClientRegState.REGISTERING;
			}
			else
			{
				m_ClientRegState = EClientRegState.UNREGISTERING;
			}

            // While the dialog is still NONE, the sent request is used to prepare it as UAC.
            if (m_Dialog.State == Dialog.EDialogState.NONE)
            {
                m_Dialog.PrepareAsUAC(register);
            }

			return true;
		}

		private bool RegisterAuth(bool unregister)
		{
			m_Log.Write("RegisterSessionClient.RegisterAuth -- unregister = {0}", unregister);

			SipMessage register = new SipMessage();

			if (!PrepareRegister(register, unregister))
			{
				m_Log.Error("RegisterSessionClient.RegisterAuth -- PrepareRegister() failed");
				return false;
			}

			// The challenge comes from the response that ReceivedResponse4xx stored just before
			// calling this.
			if (m_LastResponse == null)
			{
				m_Log.Error("RegisterSessionClient.RegisterAuth -- last response is null");
				return false;
			}

			AuthHeader authRequest = null;
			// Status 401 reads WWW-Authenticate and 407 reads Proxy-Authenticate; for other codes
			// authRequest stays null.
			if (m_LastResponse.StartLine.StatusCode == EStatusCode.CODE_401_UNAUTHORIZED)
			{
				if (m_LastResponse.WWWAuthenticate == null)
				{
					m_Log.Error("RegisterSessionClient.RegisterAuth -- header WWW-Authenticate is null");
					return false;
				}
				authRequest = m_LastResponse.WWWAuthenticate;
			}
			else if (m_LastResponse.StartLine.StatusCode == EStatusCode.CODE_407_PROXY_AUTHENTICATION_REQUIRED)
			{
				if (m_LastResponse.ProxyAuthenticate == null)
				{
					m_Log.Error("RegisterSessionClient.RegisterAuth -- header Proxy-Authenticate is null");
					return false;
				}
				authRequest = m_LastResponse.ProxyAuthenticate;
			}

			if (!PrepareAuthResponse(authRequest, register))
			{
				m_Log.Error("RegisterSessionClient.RegisterAuth -- PrepareAuthResponse() failed");
				return false;
			}

			if (!SendRequest(register))
			{
				m_Log.Error("RegisterSessionClient.RegisterAuth -- SendRequest() failed");
				return false;
			}

			if (!unregister)
			{
				m_ClientRegState = EClientRegState.REGISTERING;
			}
			else
			{
				m_ClientRegState = EClientRegState.UNREGISTERING;
			}

            if (m_Dialog.State == Dialog.EDialogState.NONE)
            {
                m_Dialog.PrepareAsUAC(register);
            }

			return true;
		}

		private bool PrepareRegister(SipMessage register, bool unregister)
		{
			m_Log.Write("RegisterSessionClient.PrepareRegister -- unregister = {0}", unregister);

			// Outside a dialog the domain is resolved, the first address is taken and the local
			// interface is chosen for it. The ports come from the account.
			if (m_Dialog.State == Dialog.EDialogState.NONE)
			{
				m_Log.Write("RegisterSessionClient.PrepareRegister -- resolving '{0}'", m_Account.Domain);

				// Из проксика или Name Query
				IPAddress[] addrList = m_TransportManager.Resolve(m_Account.Domain, -1);
				if (addrList == null || addrList.Length == 0)
				{
					m_Log.Error("RegisterSessionClient.PrepareRegister -- Resolve('{0}') failed", m_Account.Domain);
					return false;
				}

				IPAddress remoteAddress = addrList[0];
				m_Log.Write("RegisterSessionClient.PrepareRegister -- get interface for {0}", remoteAddress);

				// Наша точка отправки. По алгоритму SIP-Stack'а оно выберет сетевой интерфейс
				IPAddress localAddress = m_TransportManager.GetBestLocalAddress(remoteAddress);
				if (localAddress == null)
				{
					m_Log.Error("RegisterSessionClient.PrepareRegister -- GetBestLocalAddress({0}) failed", remoteAddress);
					return false;
				}

				m_Log.Write("RegisterSessionClient.PrepareRegister -- local interface: {0}", localAddress);

				register.RemotePoint = new IPEndPoint(remoteAddress, m_Account.DomainPort);
				register.LocalPoint = new IPEndPoint(localAddress, m_Account.LocalPort);
			}
			else
			{
				// Эта регистрационная сессия
				register.RemotePoint = new IPEndPoint(m_Dialog.RemoteRecvPoint.Address, m_Dialog.RemoteRecvPoint.Port);
				register.LocalPoint = new IPEndPoint(m_Dialog.LocalSendPoint.Address, m_Dialog.LocalSendPoint.Port);
			}

			register.StartLine.Method = "REGISTER";
			register.StartLine.RequestUri.Host = m_Account.Domain;

			register.To = new To();
			register.To.Uri.User = m_Account.UserName;
			register.To.Uri.Host = m_Account.Domain;

			register.From = new From();
			register.From.Uri.User = m_Account.UserName;
			register.From.Uri.Host = m_Account.Domain;

			register.CallID = new SipHeader();
			// Refreshes reuse the dialog's Call-ID; an empty one means no dialog yet, so a new one
			// is generated.
			if (m_Dialog.CallID != "")
			{
				register.CallID.HeaderValue = m_Dialog.CallID;
			}
			else
			{
				register.CallID.HeaderValue = GenerateCallID();
			}

			register.Expires = new Expires();
			// The account's requested interval is used; unregister overwrites it with 0 below.
			register.Expires.UintValue = m_Account.OutcomingExpires;

			if (m_Dialog.State != Dialog.EDialogState.NONE)
			{
				CreateGeneralRequestInsideDialog(register);
				// Any tag on the To header is removed.
				register.To.HeaderParams.Remove("tag");
			}
			else
			{
				CreateGeneralRequestOutsideDialog(register);
				// The dialog's CSeq is advanced and used, e.g. LocalCSeq 4 becomes 5 in both the
				// dialog and the request.
				register.CSeq.Sequence = m_Dialog.LocalCSeq = m_Dialog.LocalCSeq + 1;
			}

			if (unregister)
			{

				register.Expires.UintValue = 0;

				// The Contact expires parameter is zeroed only if it is already present; none is
				// added.
				if (register.Contact != null &&
				    register.Contact.HeaderParams.Contains("expires"))
				{
					register.Contact.HeaderParams["expires"] = "0";
				}
			}

			return true;
		}

		private bool PrepareAuthResponse(AuthHeader authRequest, SipMessage register)
		{
			m_Log.Write("RegisterSessionClient.PrepareAuthResponse --");

			// Only Digest is answered; any other scheme fails the request.
			if (authRequest.AuthScheme != "Digest")
			{
				m_Log.Error("RegisterSessionClient.PrepareAuthResponse -- unknown authentication scheme: '{0}'",
				            authRequest.AuthScheme);
				return false;
			}

			AuthHeader authResponse = null;
			// A WWW-Authenticate challenge is answered with Authorization and a Proxy-Authenticate
			// challenge with Proxy-Authorization.
			if (authRequest is WWWAuthenticate)
			{
				register.Authorization = new Authorization();
				authResponse = register.Authorization;
			}
			else if (authRequest is ProxyAuthenticate)
			{
				register.ProxyAuthorization = new ProxyAuthorization();
				authResponse = register.ProxyAuthorization;
			}

			authResponse.AuthScheme = "Digest";

			string realm = authRequest.AuthParams["realm"];
			string nonce = authRequest.AuthParams["nonce"];
			string algorithm = authRequest.AuthParams["algorithm"];
			string opaque = authRequest.AuthParams["opaque"];
			string qop = authRequest.AuthParams["qop"];
			string stale = authRequest.AuthParams["stale"];

			// A stale nonce or a new nonce restarts the count, so the next nc sent is 00000001.
			if (stale != null && stale.ToLower() == "true")
			{
				m_LastNC = 0;
			}

			if (nonce != m_LastNonce)
			{
				m_LastNC = 0;
			}
			m_LastNonce = nonce;

			bool qopPresented = false;
			if (qop != null)
			{
				// Example: "auth,auth-int" in quotes is trimmed to auth,auth-int and split; "auth"
				// matches and qop becomes "auth" in quotes. Without an auth entry the challenge is
				// refused.
				string[] qopList = qop.Trim(new char[] { '"', ' ' }).Split(new char[] { ',' });
				foreach (string qopItem in qopList)
				{
					if (qopItem.Trim() == "auth")
					{
						qopPresented = true;
						qop = string.Format("\"{0}\"", "auth");
					}
				}

				// qop=auth-int not supported
				if (!qopPresented)
				{
					return false;
				}
			}

			// A missing algorithm is accepted; any value other than MD5 is refused.
			if (algorithm != null && algorithm != "MD5")
			{
				return false;
			}

			// The uri and username are quoted here; realm, nonce, algorithm and opaque are copied
			// exactly as the challenge sent them.
			authResponse.AuthParams["uri"] = string.Format("\"{0}\"", register.StartLine.RequestUri.ToString());
			authResponse.AuthParams["username"] = string.Format("\"{0}\"", m_Account.UserName);
			authResponse.AuthParams["realm"] = realm;
			authResponse.AuthParams["nonce"] = nonce;
			authResponse.AuthParams["algorithm"] = algorithm;
			authResponse.AuthParams["opaque"] = opaque;

			if (qopPresented)
			{
				authResponse.AuthParams["qop"] = qop;
				if (m_CNonce.Length == 0)
				{
					m_CNonce = SipMessage.GenerateHashString();
				}

				authResponse.AuthParams["cnonce"] = string.Format("\"{0}\"", m_CNonce);
				// The count is incremented before use and formatted as 8 hex digits: 0 becomes 1,
				// sent as 00000001.
				authResponse.AuthParams["nc"] = string.Format("{0:X8}", m_LastNC = m_LastNC + 1);
			}

			// The digest is computed from the header filled above, the account password and the
			// method REGISTER.
			string response = SipAuthentication.CreateDigestResponse(authResponse, m_Account.Password, register.StartLine.Method);
			authResponse.AuthParams["response"] = string.Format("\"{0}\"", response);

			return true;
		}

		private bool SendRequest(SipMessage register)
		{
			m_Log.Write("RegisterSessionClient.SendRequest --");

			// One request at a time; callers must clear m_CurrentTransaction first.
			if (m_CurrentTransaction != null)
			{
				m_Log.Error("RegisterSessionClient.SendRequest -- already have active transaction");
				return false;
			}

			m_Log.Write("RegisterSessionClient.SendRequest -- creating transaction");
			ITransaction transaction = m_TransactionManager.CreateTransaction(register, false);
			if (transaction == null)
			{
				m_Log.Error("RegisterSessionClient.SendRequest -- manager.CreateTransaction() failed");
				return false;
			}

			// The session is the transaction's user before the send, so an answer that comes at
			// once reaches it (and waits for the dialog lock held here) instead of the default user.
			transaction.TransactionUser = this;
			m_Log.Write("RegisterSessionClient.SendRequest -- sending:\n{0}", register);
			if (!transaction.SendMessage(register))
			{
				m_Log.Error("RegisterSessionClient.SendRequest -- transaction.SendMessage() failed");
				return false;
			}

			// The transaction is recorded only after a successful send. The copy in m_LastRequest
			// lets ReceivedResponse4xx see whether credentials were already sent.
			m_CurrentTransaction = transaction;

			m_LastRequest = new SipMessage();
			m_LastRequest.CopyFrom(register);

			return true;
		}

		private void TryLater()
		{
			m_Log.Write("RegisterSessionClient.TryLater --");

			// The transaction is abandoned without Terminate; detaching it and clearing the field
			// makes its later events unknown.
			if (m_CurrentTransaction != null)
			{
				m_CurrentTransaction.TransactionUser = null;
				m_CurrentTransaction = null;
			}

			// Back in STANDBY, OnTimerTick sends a fresh REGISTER after the retry delay.
			m_ClientRegState = EClientRegState.STANDBY;
			StartTimer(RETRY_REGISTER_TIMEOUT);
		}

		private void ReceivedResponse2xx(SipMessage response)
		{
			m_Log.Write("RegisterSessionClient.ReceivedResponse2xx -- state = {0}", m_ClientRegState);

			// Cleared first so that the RegisterSimple call below can open a new transaction.
			if (m_CurrentTransaction != null)
			{
				m_CurrentTransaction.TransactionUser = null;
				m_CurrentTransaction = null;
			}

			m_LastResponse = new SipMessage();
			m_LastResponse.CopyFrom(response);

			if (m_Dialog.State != Dialog.EDialogState.CONFIRMED)
			{
				m_Dialog.CreateConfirmedAsUAC(response);
			}

			if (m_ClientRegState == EClientRegState.REGISTERING)
			{
				// The interval is taken from the Contact expires parameter if present, then from
				// the Expires header, else 3600; an unparsable parameter also gives 3600.
				if (response.Contact != null && response.Contact.HeaderParams.Contains("expires"))
				{
					string expiresStr = response.Contact.HeaderParams["expires"];
					if (!uint.TryParse(expiresStr, out m_Expires))
					{
						m_Expires = 3600;
					}
				}
				else if (response.Expires != null)
				{
					m_Expires = response.Expires.UintValue;
				}
				else
				{
					m_Expires = 3600;
				}

				if (m_Expires > 0 && m_Expires < MIN_EXPIRES)
				{
					m_Log.Warning("RegisterSessionClient.ReceivedResponse2xx -- too short expires interval: {0}", m_Expires);
					m_Expires = MIN_EXPIRES;
				}

				// Zero means the server dropped the binding, so the session counts as
				// unregistered.
				m_Registered = m_Expires != 0;

				if (m_Registered)
				{
					m_Log.Write("RegisterSessionClient.ReceivedResponse2xx -- registered for {0} seconds", m_Expires);
					m_ClientRegState = EClientRegState.STANDBY;
					// The refresh fires shortly before expiry: 3600 gives (3600-20)*1000 =
					// 3580000, while 60 gives (60-10)*1000 = 50000, and the 30 floor gives 20000.
					if (m_Expires > 120)
					{
						StartTimer((int)(m_Expires-20)*1000);
					}
					else
					{
						StartTimer((int)(m_Expires - 10) * 1000);
					}

                   BeginSetRegState();
				}
				else
				{
					// A grant of zero goes to the same retry path as a failure.
					m_Log.Warning("RegisterSessionClient.ReceivedResponse2xx -- unregistered (expires = 0)");
                  BeginSetRegState();
					TryLater();
				}
			}
			else if (m_ClientRegState == EClientRegState.UNREGISTERING)
			{
				m_Registered = false;
				m_ClientRegState = EClientRegState.DEAD;
				BeginSetRegState();
				Terminate();
			}
			else if (m_ClientRegState == EClientRegState.UNREGISTERING_DELAYED && !RegisterSimple(true))
			{
				m_Registered = false;
				BeginSetRegState();
                Terminate();
			}
		}

		private void ReceivedResponse4xx(SipMessage response)
		{
			m_Log.Write("RegisterSessionClient.ReceivedResponse4xx -- state = {0}", m_ClientRegState);

			if (m_CurrentTransaction != null)
			{
				m_CurrentTransaction.TransactionUser = null;
				m_CurrentTransaction = null;
			}

			m_LastResponse = new SipMessage();
			m_LastResponse.CopyFrom(response);

			// A failure before any dialog still creates an early dialog from the response.
			if (m_Dialog.State == Dialog.EDialogState.NONE)
			{
				m_Dialog.CreateEarlyAsUAC(response);
			}

			if (m_ClientRegState == EClientRegState.REGISTERING)
			{
				// Stays true when no follow-up request goes out; that case ends in a retry after
				// the delay.
				bool retock = true;

				// For 423, the interval is raised to Min-Expires and the REGISTER is resent, e.g.
				// 60 with Min-Expires 120 becomes 120. It resends only if Min-Expires is larger
				// than the current value.
				if (response.StartLine.StatusCode == EStatusCode.CODE_423_INTERVAL_TOO_BRIEF &&
				    response.MinExpires != null &&
				    response.MinExpires.UintValue > 0 &&
						m_Account.OutcomingExpires < response.MinExpires.UintValue)
				{
					retock = false;
					m_Account.OutcomingExpires = response.MinExpires.UintValue;

					if (!RegisterSimple(false))
					{
						m_Registered = false;
						BeginSetRegState();
						TryLater();
					}
				}

				if (response.StartLine.StatusCode == EStatusCode.CODE_401_UNAUTHORIZED ||
				    response.StartLine.StatusCode == EStatusCode.CODE_407_PROXY_AUTHENTICATION_REQUIRED)
				{
					// A challenge is answered only when the last request had no credentials, so a
					// second 401 or 407 after an authenticated REGISTER falls through to retry
					// later.
					if (m_LastRequest.Authorization == null &&
					    m_LastRequest.ProxyAuthorization == null)
					{
						if (response.StartLine.StatusCode == EStatusCode.CODE_401_UNAUTHORIZED &&
						    response.WWWAuthenticate != null)
						{
							retock = false;

							if (!RegisterAuth(false))
							{
								m_Registered = false;
								BeginSetRegState();
								TryLater();
							}
						}
						else if (response.StartLine.StatusCode == EStatusCode.CODE_407_PROXY_AUTHENTICATION_REQUIRED &&
						         response.ProxyAuthenticate != null)
						{
							retock = false;

							if (!RegisterAuth(false))
							{
								m_Registered = false;
                                BeginSetRegState();
								TryLater();
							}

						}
					}
				}

				if (retock)
				{
					m_Log.Warning("RegisterSessionClient.ReceivedResponse4xx -- unclear situation. will try later.");
					m_Registered = false;
                   BeginSetRegState();
					TryLater();
                	return;
				}
			}
			else if (m_ClientRegState == EClientRegState.UNREGISTERING)
			{
				// Stays true when no authenticated unregister is sent; the session then assumes it
				// is unregistered and dies.
				bool uncertain = true;

				if (m_LastRequest.Authorization == null &&
					m_LastRequest.ProxyAuthorization == null)
				{
					if (response.StartLine.StatusCode == EStatusCode.CODE_401_UNAUTHORIZED &&
						response.WWWAuthenticate != null)
					{
						uncertain = false;
						// если авторизация провалилась, то мы всё равно забиваем на регистрацию
						if (!RegisterAuth(true))
						{
							m_Registered = false;
							BeginSetRegState();
							Terminate();
						}
					}
					else if (response.StartLine.StatusCode == EStatusCode.CODE_407_PROXY_AUTHENTICATION_REQUIRED &&
							 response.ProxyAuthenticate != null)
					{
						uncertain = false;
						if (!RegisterAuth(true))
						{
							m_Registered = false;
							BeginSetRegState();
							Terminate();
						}
					}
				}

				if (uncertain)
				{
					m_Log.Warning("RegisterSessionClient.ReceivedResponse4xx -- unclear situation. assume that unregistered.");
					m_Registered = false;
					m_ClientRegState = EClientRegState.DEAD;
					BeginSetRegState();
					Terminate();
					return;
				}
			}
			else if (m_ClientRegState == EClientRegState.UNREGISTERING_DELAYED)
			{
				// When nothing was registered there is nothing to remove, so the session ends. A
				// challenge to the REGISTER is answered with an authenticated unregister instead.
				bool dieNow = true;

				if (m_Registered)
				{
					if (response.StartLine.StatusCode == EStatusCode.CODE_401_UNAUTHORIZED &&
						response.WWWAuthenticate != null)
					{
						if (m_LastRequest.Authorization == null &&
							m_LastRequest.ProxyAuthorization == null)
						{
							if (RegisterAuth(true))
							{
								dieNow = false;
							}
						}
					}
					else if (response.StartLine.StatusCode == EStatusCode.CODE_407_PROXY_AUTHENTICATION_REQUIRED &&
						response.ProxyAuthenticate != null)
					{
						if (m_LastRequest.Authorization == null &&
							m_LastRequest.ProxyAuthorization == null)
						{
							if (RegisterAuth(true))
							{
								dieNow = false;
							}
						}
					}
				}

				if (dieNow)
				{
					m_Registered = false;
					BeginSetRegState();
					Terminate();
				}
			}
		}

		protected override void OnTimerTick()
		{
			// Exceptions are caught and logged here so they don't escape the timer callback.
			try
			{
				m_Log.Warning("RegisterSessionClient.OnTimerTick --");

				// Used for the first REGISTER and for every refresh or retry; a failed send
				// schedules another retry.
				if (!m_Stopping && !RegisterSimple(false))
				{
					m_Registered = false;
                   BeginSetRegState();
					TryLater();
				}
			}
			catch (Exception ex)
			{
				m_Log.Error("RegisterSessionClient.OnTimerTick -- {0}", ex);
			}
		}

		protected override SipRegistrationState PrepareRegState()
		{
			m_Log.Write("RegisterSessionClient.PrepareRegState --");

			SipRegistrationState regState = new SipRegistrationState();

			regState.CallID = m_Dialog.CallID;
			regState.Registered = m_Registered;
			regState.Stopping = m_Stopping;
			regState.Nonce = m_LastNonce;
			regState.NonceCount = m_LastNC;

			// The dialog's local contact is reported as the only contact.
			regState.Contacts.Add(m_Dialog.LocalContact);
			
			// Both the established and actual intervals report the same last granted value.
			regState.ExpiresEstablished = regState.ExpiresActual = m_Expires;

			regState.LocalAddress = m_Dialog.LocalSendPoint.Address;
			regState.LocalPort = m_Dialog.LocalSendPoint.Port;

			regState.RemoteAddress = m_Dialog.RemoteRecvPoint.Address;
			regState.RemotePort = m_Dialog.RemoteRecvPoint.Port;

			return regState;
		}

		protected override void OnSetRegStateCompleted(bool completed)
		{
			// Only logs; the result of publishing the state changes nothing in the session.
			m_Log.Write("RegisterSessionClient.OnSetRegStateCompleted -- completed = {0}", completed);
		}

        protected override void OnGetAccountCompleted(bool completed, SipAccount account, SipRegistrationState regState)
        {
            // Only logs; the account and state passed in are not used.
            m_Log.Write("RegisterSessionClient.OnGetAccountCompleted --");
        }
    }
}
