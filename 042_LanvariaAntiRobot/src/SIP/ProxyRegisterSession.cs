/*
 * Relays a client's SIP REGISTER exchange to a server through a gateway route, rewriting
 * addresses, Contact, Via and Expires in both directions, and tracks the resulting registration
 * state. HandleRequest forwards each REGISTER and keeps a copy of it. HandleResponse acts only on
 * responses whose CSeq matches that copy: it records the server-side contact, forwards the
 * response, and moves the state machine, arming an expiry timer on success. Expiry, transaction
 * timeout and transport errors all end in Terminate, which stops the timers and, only when still
 * registered, sends an unregister built from the stored REGISTER.
 */
using System;
using System.Net;
using Lanvaria.Common.Utils;
using Lanvaria.Common.Timers;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transactions;
using Lanvaria.SipStack.Transport;
using Lanvaria.AntiRobot.Core;

namespace Lanvaria.AntiRobot.SIP
{
    public class ProxyRegisterSession : ProxyBaseSession
    {
        /// <summary>
        /// Fixed payload that KeepAliveTimerCallback sends unchanged to both the server side and
        /// the client side of the route.
        /// </summary>
        static byte[] m_KeepAliveData = new byte[] { 0x0D, 0x0A, 0x0D, 0x0A };

        /// <summary>
        /// Highest CSeq seen from the client, so that SendUnregister can use a number above it; for
        /// example, after a client CSeq of 5 the unregister goes out with 6.
        /// </summary>
        uint m_CurrentCSeq = 1;
        EGatewayRegState m_RegState;
        /// <summary>
        /// Copy of the last REGISTER that was forwarded. Responses are matched against its CSeq,
        /// and SendUnregister uses it as a template.
        /// </summary>
        SipMessage m_RegisterMessage;
        /// <summary>
        /// Set after the first 401/407 and cleared by a 2xx or another error, so a second challenge
        /// in a row counts as failed authorization.
        /// </summary>
        bool m_AuthorizationSent;

        /// <summary>
        /// Non-null only while the keep-alive timer runs; the same object is the handle passed to
        /// GlobalTimer to stop it.
        /// </summary>
        object m_KeepAliveTimerContext;
        MethodInvokerSimple m_KeepAliveTimerCallback;


        #region Public methods

        public ProxyRegisterSession(GatewayRoute route, string callId)
            : base(route, callId)
        {
            m_KeepAliveTimerCallback = new MethodInvokerSimple(KeepAliveTimerCallback);
        }

        public override void Terminate()
        {
            try
            {
                lock (m_Lock)
                {
                    // Makes repeated calls harmless. Handlers and the timer tick may each reach
                    // Terminate, sometimes after it has already run.
                    if (m_Terminated)
                        return;

                    LogWrite("ProxyRegisterSession.Terminate --");

                    StopTimer();
                    StopKeepAliveTimer();

                    // An unregister is sent only from REGISTERED. Callers that set IDLE first,
                    // such as the expiry tick or a transaction timeout, skip it.
                    if (m_RegState == EGatewayRegState.REGISTERED)
                    {
                        SendUnregister();
                        m_RegState = EGatewayRegState.IDLE;
                    }

                    base.Terminate();
                }
            }
            catch (Exception ex)
            {
                LogError("ProxyRegisterSession.Terminate -- {0}", ex);
            }
        }

        public EGatewayRegState GetRegState()
        {
            EGatewayRegState result = EGatewayRegState.IDLE;
            // After termination the stored state is hidden and IDLE is reported, whatever
            // m_RegState last held.
            lock (m_Lock)
            {
                if (!m_Terminated)
                    result = m_RegState;
            }

            return result;
        }

        #endregion

        #region Protected methods

        protected override bool HandleRequest(ITransaction transaction, SipMessage request)
        {
            LogWrite("ProxyRegisterSession.HandleRequest -- register: '{0}', remote: {1}, local: {2}", request.StartLine, request.RemotePoint, request.LocalPoint);

            // Raises the counter to the highest sequence forwarded, so later unregisters never
            // reuse a number the server has seen.
            if (request.CSeq != null && m_CurrentCSeq < request.CSeq.Sequence)
                m_CurrentCSeq = request.CSeq.Sequence;

            // Collapses all expiry sources into one Expires header. The precedence order is
            // described at GetExpires.
            uint expires = GetExpires(request);
            request.ExpiresList.Clear();
            request.Expires = new Expires();
            request.Expires.UintValue = expires;

            ReplaceAddresses(request);
            ReplaceContact(request);
            ReplaceVia(transaction, request);

            if (!TransmitRequest(transaction, request))
            {
                LogError("ProxyRegisterSession.HandleRequest -- TransmitRequest() failed");
                return false;
            }

            // The copy is taken only after a successful transmit, so it reflects the rewritten
            // REGISTER exactly as the server got it.
            if (m_RegisterMessage == null)
                m_RegisterMessage = new SipMessage();

            m_RegisterMessage.CopyFrom(request);
            
            return true;
        }

        protected override bool HandleResponse(ITransaction transaction, SipMessage response)
        {
            LogWrite("ProxyRegisterSession.HandleResponse -- response: '{0}', remote: {1}, local: {2}", response.StartLine, response.RemotePoint, response.LocalPoint);

            // Responses are returned as handled but not forwarded when they are for another
            // method, arrive before any REGISTER, or carry a stale CSeq.
            if (response.CSeq.Method != SipMethod.REGISTER)
            {
                LogWarning("ProxyRegisterSession.HandleResponse -- unexpected method: '{0}'", response.CSeq.Method);
                return true; //SIP - игнорировать
            }

            if (m_RegisterMessage == null)
            {
                LogWarning("ProxyRegisterSession.HandleResponse -- unexpected response, request was not sent");
                return true; //SIP - игнорировать
            }

            if (response.CSeq.Sequence != m_RegisterMessage.CSeq.Sequence)
            {
                LogWarning("ProxyRegisterSession.HandleResponse -- unexpected sequence number {0}, expected {1}",
                    response.CSeq.Sequence, m_RegisterMessage.CSeq.Sequence);
                return true; //SIP - игнорировать
            }

            uint expires = 0;

            // When the stored REGISTER asked for expiry 0, the response's own value is ignored and
            // 0 is kept, so a 2xx later ends the session.
            if (m_RegisterMessage.Expires.UintValue != 0)
                expires = GetExpires(response);

 	        response.ExpiresList.Clear();
            
            if (response.StartLine.Is2xxResponse)
            {
                response.Expires = new Expires();
                response.Expires.UintValue = expires;
            }

            if (response.StartLine.Is2xxResponse)
            {
                // This runs before ReplaceContact overwrites the response Contact, so the server's
                // contact is recorded first. If the response has no Contact, the one from the
                // forwarded REGISTER is used.
                Contact contact = response.Contact != null ? response.Contact : m_RegisterMessage.Contact;
                m_Route.SetContactForServer(contact.Uri);
            }

            //заменить адреса
            ReplaceAddresses(response);
            ReplaceContact(response);
            ReplaceVia(transaction, response);

            if (!TransmitResponse(transaction, response))
            {
                LogError("ProxyRegisterSession.HandleResponse -- TransmitResponse() failed");
                return false;
            }

            // Starts at most once, after the first response forwarded with any status.
            StartKeepAliveTimer();

            if (response.StartLine.Is2xxResponse)
            {
                m_AuthorizationSent = false;

                if (expires != 0)
                {
                    m_RegState = EGatewayRegState.REGISTERED;
                    StopTimer();
                    // Allows 15 seconds past the granted expiry for a refresh. For example, an
                    // expiry of 3600 gives a 3,615,000 ms timer; if it fires first, TimerTick ends
                    // the session.
                    StartTimer((int)(expires + 15) * 1000);
                }
                else
                {
                    m_RegState = EGatewayRegState.IDLE;
                    // The state is set to IDLE before Terminate, so no extra unregister is sent
                    // after a 2xx that granted expiry 0.
                    Terminate();
                }
            }
            else if (response.StartLine.IsNegativeResponse)
            {
                if ((int)response.StartLine.StatusCode == 401 || (int)response.StartLine.StatusCode == 407)
                {
                    // The first challenge leaves the state and timers alone, waiting for the
                    // client's next REGISTER.
                    if (!m_AuthorizationSent)
                    {
                        m_AuthorizationSent = true;
                        //keep registering
                    }
                    else
                    {
                        StopTimer();
                        m_RegState = EGatewayRegState.AUTORIZATION_FAILED;
                    }
                }
                else
                {
                    StopTimer();
                    m_RegState = EGatewayRegState.SERVICE_ERROR;
                    m_AuthorizationSent = false;
                }
            }

            return true;
        }

        protected override bool HandleTransactionExpired(ITransaction transaction)
        {
            LogWrite("ProxyRegisterSession.HandleTransactionExpired -- initial request: '{0}', remote: {1}, local: {2}", transaction.InitialRequest.StartLine, transaction.InitialRequest.RemotePoint, transaction.InitialRequest.LocalPoint);

            m_RegState = EGatewayRegState.IDLE;
            Terminate();

            return true;
        }

        protected override bool HandleTransportError(ITransaction transaction)
        {
            // Unlike expiry and timeout, this path leaves m_RegState unchanged, so a REGISTERED
            // session still sends an unregister inside Terminate.
            LogWrite("ProxyRegisterSession.HandleTransportError -- initial request: '{0}', remote: {1}, local: {2}", transaction.InitialRequest.StartLine, transaction.InitialRequest.RemotePoint, transaction.InitialRequest.LocalPoint);

            Terminate();

            return true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The Contact 'expires' parameter wins if it parses as an unsigned integer, then the
        /// Expires header, then the default. For example, Contact ';expires=600' with Expires 3600
        /// yields 600, while a non-numeric parameter falls through to 3600.
        /// </summary>
        private uint GetExpires(SipMessage message)
        {
            //сначала проверяем contact
            if (message.Contact != null)
            {
                string expiresStr = message.Contact.HeaderParams.Get("expires");
                if (expiresStr != null)
                {
                    uint expires = 0;
                    if (UInt32.TryParse(expiresStr, out expires))
                        return expires;
                }
            }

            //потом проверяем expires
            if (message.Expires != null)
                return message.Expires.UintValue;

            //0xE10 = 1 час
            return 0xE10;
        }

        private void ReplaceContact(SipMessage message)
        {
            if (message.StartLine.IsRequest)
            {
                // A wildcard Contact with expiry 0 is left as it is.
                if (message.Contact != null
                    && message.Contact.Uri.Host == "*"
                    && GetExpires(message) == 0) //все равно, что не передавать контакт вообще
                {
                    return;
                }

                // Any other request Contact is replaced by the route's contact for the server.
                message.ContactList.Clear();
                message.Contact = new Contact();
                message.Contact.Uri.CopyFrom(m_Route.GetContactForServer());
            }
            else
            {
                //удаляем контакт
                message.ContactList.Clear();
                // Responses lose the server's contacts. Only a 2xx with a nonzero expiry gets the
                // client-facing contact from the route.
                if (message.StartLine.Is2xxResponse && GetExpires(message) != 0)
                {
                    message.Contact = new Contact();
                    message.Contact.Uri.CopyFrom(m_Route.GetClientContact());
                }
            }
        }
        
        private void SendUnregister()
        {
            if (m_RegisterMessage != null)
            {
                SipMessage unregMessage = new SipMessage();
                unregMessage.CopyFrom(m_RegisterMessage);
                // A fresh branch makes this a new transaction instead of a retransmission of the
                // stored REGISTER.
                unregMessage.Via.HeaderParams["branch"] = "z9hG4bK-" + RandomString.Generate();
                unregMessage.ContactList.Clear();
                unregMessage.Contact = new Contact();
                unregMessage.Contact.Uri.CopyFrom(m_Route.GetContactForServer());
                unregMessage.Expires = new Expires();
                unregMessage.Expires.UintValue = 0;
                unregMessage.CSeq = new CSeq();
                unregMessage.CSeq.Method = SipMethod.REGISTER;
                unregMessage.CSeq.Sequence = ++m_CurrentCSeq;

                ITransaction transaction = GlobalStorage.SipStorage.TransactionManager.CreateTransaction(unregMessage, false);
                // Registers this session as the transaction user, so the unregister's outcome
                // comes back through this session's handlers.
                transaction.TransactionUser = this;

                if (!transaction.SendMessage(unregMessage))
                    LogError("ProxyRegisterSession.SendUnregister -- transaction.SendMessage() failed");
            }
        }
        
        
        
        protected override void TimerTick()
        {
            LogWrite("ProxyRegisterSession.TimerTick --");

            // The expiry passed with no successful refresh. Setting IDLE first means Terminate
            // sends no unregister.
            m_RegState = EGatewayRegState.IDLE;
            Terminate();
        }

        #endregion

        #region KeepAlive methods

        private void StartKeepAliveTimer()
        {
            if (m_KeepAliveTimerContext == null)
            {
                m_KeepAliveTimerContext = new Object();
                // KeepAliveInterval is multiplied by 1000, so it is taken as seconds.
                GlobalTimer.StartTimer(m_KeepAliveTimerContext, GlobalStorage.SipStorage.KeepAliveInterval * 1000, m_KeepAliveTimerCallback, false);
            }
        }

        private void StopKeepAliveTimer()
        {
            if (m_KeepAliveTimerContext != null)
            {
                GlobalTimer.StopTimer(m_KeepAliveTimerContext);
                m_KeepAliveTimerContext = null;
            }
        }

        private void KeepAliveTimerCallback()
        {
            // With no transport manager the tick is skipped. It is only logged, not treated as
            // fatal.
            ITransportManager tm = GlobalStorage.SipStorage.TransportManager;
            if (tm == null)
            {
                LogWarning("ProxyRegisterSession.KeepAliveTimerCallback -- TransportManager is null.");
                return;
            }

            // The delay reported by SendMessage is not used.
            double delay = 0;

            IPEndPoint ep = m_Route.GetServerLocalPoint();
            IPEndPoint rp = m_Route.GetServerRemotePoint();

            if (!tm.SendMessage(m_KeepAliveData, ep, rp, out delay))
                LogWarning("ProxyRegisterSession.KeepAliveTimerCallback -- TransportManager.SendMessage() failed.");

            // A failed send to the server is only logged, so the client side still gets its
            // keep-alive.
            ep = m_Route.GetClientLocalPoint();
            rp = m_Route.GetClientRemotePoint();

            if (!tm.SendMessage(m_KeepAliveData, ep, rp, out delay))
                LogWarning("ProxyRegisterSession.KeepAliveTimerCallback -- TransportManager.SendMessage() failed.");
        }

        #endregion
    }
}
