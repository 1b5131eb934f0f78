/*
 * Relays one SIP call between a client side and a server side by pairing the transaction a message
 * arrived on with a new transaction created to forward it. Transaction callbacks take m_Lock,
 * ignore events once the session is terminated, copy the message and pass it to the abstract
 * handlers. When a handler returns false, the message is answered with a 500 and the pair is
 * dropped. Subclass handlers rewrite messages with ReplaceAddresses and ReplaceVia.
 * TransmitRequest then records a new pair, while TransmitResponse relays on the paired transaction
 * and drops the pair on a final response. Each session has one one-shot timer, and a counter makes
 * stale ticks get ignored.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Lanvaria.Common.ResourceManagement;
using Lanvaria.Common.Timers;
using Lanvaria.Common.Utils;
using Lanvaria.AntiRobot.Core;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transactions;

namespace Lanvaria.AntiRobot.SIP
{
    public abstract class ProxyBaseSession : ITransactionUser
    {
        /// <summary>
        /// Links the client-side and server-side transactions of one relayed exchange; whichever
        /// one receives a message, the other one is where the relayed message or the error answer
        /// goes.
        /// </summary>
        protected class TransactionPair
        {
            public ITransaction ClientTransaction;
            public ITransaction ServerTransaction;
        }
        
        /// <summary>
        /// Identity of one started timer; the tick callback compares its Counter with the current
        /// context, so a tick from a stopped or replaced timer is ignored.
        /// </summary>
        protected class TimerContext
        {
            public uint Counter;

            public TimerContext(uint counter)
            {
                Counter = counter;
            }
        }

        /// <summary>
        /// Guards all session state; transaction callbacks, timer ticks, StartTimer and StopTimer
        /// take it, so subclass handlers and TimerTick always run while it is held.
        /// </summary>
        protected object m_Lock = new object();
        private MethodInvokerObject m_SessionTerminated;
        /// <summary>
        /// Set once by Terminate; every callback checks it under the lock and does nothing
        /// afterwards.
        /// </summary>
        protected volatile bool m_Terminated;
        private List<Via> m_ClientViaList = new List<Via>();
        private List<Via> m_ServerViaList = new List<Via>();
        private List<RecordRoute> m_ClientRecordRouteList = new List<RecordRoute>();
        private List<RecordRoute> m_ServerRecordRouteList = new List<RecordRoute>();
        private List<Route> m_ClientRouteList = new List<Route>();
        private List<Route> m_ServerRouteList = new List<Route>();
        protected GatewayRoute m_Route;
        /// <summary>
        /// Pairs still in progress: TransmitRequest adds them, final responses and handling errors
        /// remove them, Terminate empties the list.
        /// </summary>
        protected List<TransactionPair> m_CurrentTransactions = new List<TransactionPair>();
        private TimerContext m_TimerContext;
        /// <summary>
        /// Incremented on every start, stop and accepted tick, so each new TimerContext gets a
        /// number no earlier context had.
        /// </summary>
        private uint m_TimerCounter;
        /// <summary>
        /// Bound once in the constructor, so the same delegate is handed to GlobalTimer on every
        /// start.
        /// </summary>
        private MethodInvokerObject m_TimerCallback;
        private static IPEndPoint m_EmptyIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
        
        #region Abstract methods

        /// <summary>
        /// Returning false makes Transaction_MessageReceived answer with a 500 and drop the
        /// transaction pair.
        /// </summary>
        protected abstract bool HandleRequest(ITransaction transaction, SipMessage request);
        protected abstract bool HandleResponse(ITransaction transaction, SipMessage response);
        protected abstract bool HandleTransportError(ITransaction transaction);
        protected abstract bool HandleTransactionExpired(ITransaction transaction);
        
        #endregion

        #region Constructor

        public ProxyBaseSession(GatewayRoute route, string callId)
        {
            CallID = callId;
            m_Route = route;
            m_TimerCallback = TimerTickCallback;
        }

        #endregion

        #region Methods - Public

        /// <summary>
        /// Runs only once; later calls stop at the terminated check.
        /// </summary>
        public virtual void Terminate()
        {
            try
            {
                lock (m_Lock)
                {
                    if (m_Terminated)
                        return;

                    LogWrite("ProxyBaseSession.Terminate --");

                    if (m_CurrentTransactions.Count != 0)
                    {
                        //
                        // Destroy transactions after N seconds, rather then
                        // immedeately, to give a change to process delayed retransmissions.
                        //
                        List<ITransaction> transactions = new List<ITransaction>();

                        foreach (var th in m_CurrentTransactions)
                        {
                            transactions.Add(th.ClientTransaction);
                            transactions.Add(th.ServerTransaction);
                        }

                        // Pairs are forgotten at once, so lookups stop finding them, while the
                        // transactions themselves live until the timer below fires.
                        m_CurrentTransactions.Clear();

                        // A fresh object is the timer key, so this 60 s timer is separate from the
                        // session timer and can't be stopped by StopTimer.
                        GlobalTimer.StartTimer(new object(), 60000, new Action<List<ITransaction>>(DestroyTransactions), transactions);
                    }

                    // Subscribers are handed to the resource pool's thread pool with this session
                    // as argument rather than called inline under m_Lock.
                    if (m_SessionTerminated != null)
                        ResourcePool.Instance.ThreadPool.BeginInvoke(m_SessionTerminated, this);

                    m_Terminated = true;
                }
            }
            catch (Exception ex)
            {
                LogError("ProxyBaseSession.Terminate -- {0}", ex);
            }
        }

        public event MethodInvokerObject SessionTerminated
        {
            add { m_SessionTerminated += value; }
            remove { m_SessionTerminated -= value; }
        }

        public string CallID
        {
            get;
            private set;
        }

        public GatewayRoute Route
        {
            get { return m_Route; }
        }

        #endregion

        #region Methods - Transaction events

        /// <summary>
        /// Entry point from the transaction layer for messages on transactions whose user is this
        /// session.
        /// </summary>
        public void Transaction_MessageReceived(ITransaction transaction, SipMessage message)
        {
            try
            {
                lock (m_Lock)
                {
                    if (m_Terminated)
                        return;

                    // Handlers receive a copy they may rewrite freely; the error paths still get
                    // the message as received.
                    SipMessage request = new SipMessage();
                    request.CopyFrom(message);

                    if (message.StartLine.IsRequest)
                    {
                        if (!HandleRequest(transaction, request))
                            OnRequestHandlingError(transaction, message);
                    }
                    else
                    {
                        if (!HandleResponse(transaction, request))
                            OnResponseHandlingError(transaction, message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ProxyBaseSession.Transaction_MessageReceived -- {0}", ex);
            }
        }

        /// <summary>
        /// The handler's return value is ignored here, unlike for messages.
        /// </summary>
        public void Transaction_TransportError(ITransaction transaction)
        {
            try
            {
                lock (m_Lock)
                {
                    if (m_Terminated)
                        return;

                    HandleTransportError(transaction);
                }
            }
            catch (Exception ex)
            {
                LogError("ProxyBaseSession.Transaction_TransportError -- {0}", ex);
            }
        }

        public void Transaction_TimerExpired(ITransaction transaction)
        {
            try
            {
                lock (m_Lock)
                {
                    if (m_Terminated)
                        return;

                    HandleTransactionExpired(transaction);
                }
            }
            catch (Exception ex)
            {
                LogError("ProxyBaseSession.Transaction_TimerExpired -- {0}", ex);
            }
        }

        /// <summary>
        /// Runs from the timer set in Terminate; each Terminate call is tried on its own and
        /// exceptions are swallowed, so one failing transaction does not stop the rest.
        /// </summary>
        private static void DestroyTransactions(List<ITransaction> transactions)
        {
            foreach (var transaction in transactions)
            {
                try
                {
                    transaction.Terminate();
                }
                catch
                {
                }
            }
        }

        #endregion

        #region Methods - Protected

        protected void LogWrite(string message, params object[] args)
        {
            GlobalStorage.Log.Write(LogMessageWithId(message, args));
        }

        protected void LogWarning(string message, params object[] args)
        {
            GlobalStorage.Log.Warning(LogMessageWithId(message, args));
        }

        protected void LogError(string message, params object[] args)
        {
            GlobalStorage.Log.Error(LogMessageWithId(message, args));
        }

        /// <summary>
        /// Prefixes the formatted text with the call id; CallID "abc", message "x = {0}" and
        /// argument 5 give "('abc')   x = 5". The builder capacity is only a size hint.
        /// </summary>
        private string LogMessageWithId(string message, params object[] args)
        {
            StringBuilder sb = new StringBuilder(message.Length * 3);

            sb.Append("('");
            sb.Append(CallID);
            sb.Append("')   ");
            sb.AppendFormat(message, args);

            return sb.ToString();
        }

        /// <summary>
        /// Starts from a full copy of the request, then clears the start line and all body headers,
        /// so headers not cleared here, such as Via and To, stay as in the request.
        /// </summary>
        protected SipMessage CreateResponse(SipMessage request, EStatusCode code, string reasonPhrase)
        {
            SipMessage response = new SipMessage();
            response.CopyFrom(request);

            response.StartLine.Clear();
            response.StartLine.StatusCode = code;
            response.StartLine.ReasonPhrase = reasonPhrase;
            response.ContentDispositionList.Clear();
            response.ContentEncodingList.Clear();
            response.ContentLanguageList.Clear();
            response.ContentLengthList.Clear();
            response.ContentTypeList.Clear();
            response.MessageBody = "";

            // A To tag is added only to non-100 responses that lack one, so an existing tag is
            // kept and 100 Trying goes out untagged.
            if (response.StartLine.StatusCode != EStatusCode.CODE_100_TRYING && !response.To.HeaderParams.Contains("tag"))
                response.To.HeaderParams["tag"] = SipMessage.GenerateHashString();

            return response;
        }

        /// <summary>
        /// Answers a request the subclass failed to handle with a 500 on the transaction it arrived
        /// on.
        /// </summary>
        protected void OnRequestHandlingError(ITransaction transaction, SipMessage request)
        {
            if (transaction == null)
                return;

            SipMessage response = CreateResponse(request, EStatusCode.CODE_500_SERVER_INTERNAL_ERROR, SipTypes.StatusCodeToText(EStatusCode.CODE_500_SERVER_INTERNAL_ERROR));

            if (!transaction.SendMessage(response))
                LogError("ProxyBaseSession.OnRequestHandlingError -- Transaction.SendMessage() failed");

            // A pair exists only if TransmitRequest registered one for this transaction; then both
            // transactions are detached from this session and the pair is dropped.
            TransactionPair pair = FindTransactionPair(transaction);

            if (pair != null)
            {
                pair.ClientTransaction.TransactionUser = null;
                pair.ClientTransaction = null;
                pair.ServerTransaction.TransactionUser = null;
                pair.ServerTransaction = null;

                m_CurrentTransactions.Remove(pair);
            }
        }

        /// <summary>
        /// The 500 is built from the other side's initial request and is sent on that other
        /// transaction.
        /// </summary>
        protected void OnResponseHandlingError(ITransaction transaction, SipMessage response)
        {
            if (transaction == null)
                return;

            // Without a pair there is no opposite request to answer, so nothing is sent.
            TransactionPair pair = FindTransactionPair(transaction);

            if (pair == null)
                return;

            ITransaction otherTransaction = transaction == pair.ClientTransaction ? pair.ServerTransaction : pair.ClientTransaction;

            SipMessage srvResponse = CreateResponse(otherTransaction.InitialRequest, EStatusCode.CODE_500_SERVER_INTERNAL_ERROR, SipTypes.StatusCodeToText(EStatusCode.CODE_500_SERVER_INTERNAL_ERROR));

            if (!otherTransaction.SendMessage(srvResponse))
                LogError("ProxyBaseSession.OnResponseHandlingError -- Transaction.SendMessage() failed");

            pair.ClientTransaction.TransactionUser = null;
            pair.ClientTransaction = null;
            pair.ServerTransaction.TransactionUser = null;
            pair.ServerTransaction = null;

            m_CurrentTransactions.Remove(pair);
        }

        /// <summary>
        /// Linear search; a transaction matches either member of a pair, and the first match is
        /// returned.
        /// </summary>
        protected TransactionPair FindTransactionPair(ITransaction transaction)
        {
            foreach (var th in m_CurrentTransactions)
            {
                if (th.ClientTransaction == transaction || th.ServerTransaction == transaction)
                    return th;
            }

            return null;
        }

        /// <summary>
        /// Points the message at the opposite side: a message from the client leaves through the
        /// server-side endpoints, and any other message leaves through the client-side endpoints.
        /// </summary>
        protected void ReplaceAddresses(SipMessage message)
        {
            bool fromClient = m_Route.IsClientMessage(message);

            if (fromClient)
            {
                message.LocalPoint = m_Route.GetServerLocalPoint();
                message.RemotePoint = m_Route.GetServerRemotePoint();
            }
            else
            {
                message.LocalPoint = m_Route.GetClientLocalPoint();
                message.RemotePoint = m_Route.GetClientRemotePoint();
            }
        }

        /// <summary>
        /// Requests get a single new Via for this proxy's local endpoint, so the next hop answers
        /// the proxy; responses get the Via list of the request received on the paired transaction.
        /// </summary>
        protected void ReplaceVia(ITransaction transaction, SipMessage message)
        {
            if (message.StartLine.IsRequest)
            {
                // Relies on ReplaceAddresses having run first, because the Via host and port come
                // from LocalPoint.
                message.ViaList.Clear();

                message.Via = new Via();
                message.Via.TransportProtocol = "UDP";
                message.Via.Host = message.LocalPoint.Address.ToString();
                message.Via.Port = message.LocalPoint.Port;
                // A new random branch starting with the z9hG4bK prefix makes every forwarded
                // request a new transaction.
                message.Via.HeaderParams["branch"] = "z9hG4bK-" + RandomString.Generate();
            }
            else
            {
                // With no transaction or no pair, the response keeps its Via list unchanged.
                if (transaction != null)
                {
                    TransactionPair pair = FindTransactionPair(transaction);

                    if (pair != null)
                    {
                        ITransaction otherTransaction = transaction == pair.ClientTransaction ? pair.ServerTransaction : pair.ClientTransaction;

                        message.ViaList.Clear();
                        message.ViaList.AddRange(otherTransaction.InitialRequest.ViaList);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a request on a new transaction toward the other side and records it paired with
        /// the one it arrived on; m_Route decides which member is the client side.
        /// </summary>
        protected bool TransmitRequest(ITransaction transaction, SipMessage request)
        {
            LogWrite("ProxyBaseSession.TransmitRequest -- request: '{0}', local: {1}, remote: to {2}", request.StartLine, request.LocalPoint, request.RemotePoint);

            if (transaction != null)
            {
                TransactionPair pair = new TransactionPair();
                ITransaction sendTrans = null;

                if (m_Route.IsClientMessage(request))
                {
                    pair.ClientTransaction = transaction;
                    pair.ServerTransaction = sendTrans = GlobalStorage.SipStorage.TransactionManager.CreateTransaction(request, false);
                }
                else
                {
                    pair.ServerTransaction = transaction;
                    pair.ClientTransaction = sendTrans = GlobalStorage.SipStorage.TransactionManager.CreateTransaction(request, false);
                }

                if (sendTrans == null)
                {
                    LogError("ProxyBaseSession.TransmitRequest -- TransactionManager.CreateTransaction() failed");
                    return false;
                }

                // From here both transactions report to this session, so retransmissions on the
                // receiving side and responses on the sending side come back through
                // Transaction_MessageReceived.
                pair.ClientTransaction.TransactionUser = this;
                pair.ServerTransaction.TransactionUser = this;

                // On a failed send, both users are cleared and the pair is never added.
                if (!sendTrans.SendMessage(request))
                {
                    pair.ClientTransaction.TransactionUser = null;
                    pair.ServerTransaction.TransactionUser = null;
                    LogError("ProxyBaseSession.TransmitRequest -- Transaction.SendMessage() failed");

                    return false;
                }

                m_CurrentTransactions.Add(pair);
            }
            else
            {
                // Without a transaction, only ACK is sent, straight through the transport.
                if (request.StartLine.Method != "ACK")
                {
                    LogError("ProxyBaseSession.TransmitRequest -- transaction is null");
                    return false;
                }

                if (!GlobalStorage.SipStorage.TransportManager.SendMessage(request))
                {
                    LogError("ProxyBaseSession.TransmitRequest -- TransportManager.SendMessage() failed");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Relays a response on the transaction paired with the one it arrived on.
        /// </summary>
        protected bool TransmitResponse(ITransaction transaction, SipMessage response)
        {
            LogWrite("ProxyBaseSession.TransmitResponse -- response: '{0}', local: {1}, remote: to {2}", response.StartLine, response.LocalPoint, response.RemotePoint);

            if (transaction != null)
            {
                //
                // Use corresponding transaction to deliver the response
                //
                TransactionPair pair = FindTransactionPair(transaction);

                if (pair == null)
                {
                    LogError("ProxyBaseSession.TransmitResponse -- transaction pair not found");
                    return false;
                }

                ITransaction otherTransaction = transaction == pair.ClientTransaction ? pair.ServerTransaction : pair.ClientTransaction;

                if (!otherTransaction.SendMessage(response))
                {
                    LogError("ProxyBaseSession.TransmitResponse -- Transaction.SendMessage() failed");
                    return false;
                }

                // A provisional response keeps the pair open for further responses. A final one
                // removes the pair and detaches the receiving transaction. For INVITE, the other
                // transaction stays attached to this session.
                if (!response.StartLine.Is1xxResponse)
                {
                    m_CurrentTransactions.Remove(pair);

                    transaction.TransactionUser = null;

                    if (response.CSeq.Method != "INVITE")
                        otherTransaction.TransactionUser = null;
                }
            }
            else
            {
                //
                // Only 2xx responses to an INVITE request may be sent without a transaction.
                //
                if (response.CSeq.Method != "INVITE")
                {
                    LogError("ProxyBaseSession.TransmitRequest -- transaction is null for INVITE response");
                    return false;
                }

                if (!response.StartLine.Is2xxResponse)
                {
                    LogError("ProxyBaseSession.TransmitRequest -- transaction is null for non-2xx-response");
                    return false;
                }

                if (!GlobalStorage.SipStorage.TransportManager.SendMessage(response))
                {
                    LogError("ProxyBaseSession.TransmitRequest -- TransportManager.SendMessage() failed");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Does nothing while a timer is running, so a new interval needs StopTimer first.
        /// </summary>
        protected void StartTimer(int ms)
        {
            lock (m_Lock)
            {
                if (m_TimerContext == null)
                {
                    // Counter 4 becomes 5 and the context gets id 5; the context serves both as
                    // the GlobalTimer key and as the callback argument.
                    m_TimerContext = new TimerContext(++m_TimerCounter);

                    LogWrite("ProxyBaseSession.StartTimer -- interval = {0} ms, id = {1}", ms, m_TimerCounter);

                    GlobalTimer.StartTimer(m_TimerContext, ms, m_TimerCallback, m_TimerContext);
                }
            }
        }

        protected void StopTimer()
        {
            lock (m_Lock)
            {
                if (m_TimerContext != null)
                {
                    LogWrite("ProxyBaseSession.StopTimer -- id = {0}", m_TimerContext.Counter);

                    GlobalTimer.StopTimer(m_TimerContext);

                    m_TimerContext = null;
                    // Bumping the counter here means a restart gets a new id, so a late tick of
                    // the stopped context fails the check.
                    m_TimerCounter++;
                }
            }
        }

        /// <summary>
        /// Accepts a tick only for the running context. Start with id 5, stop (counter 6), start
        /// again: the context now has id 7, so a late tick with id 5 is rejected as invalid.
        /// </summary>
        private void TimerTickCallback(object context)
        {
            lock (m_Lock)
            {
                if (m_Terminated)
                    return;

                TimerContext timerContext = (TimerContext)context;

                LogWrite("ProxyBaseSession.TimerTickCallback -- id = {0}", timerContext.Counter);

                if (m_TimerContext == null)
                {
                    LogWarning("ProxyBaseSession.TimerTickCallback -- timer not started");
                    return;
                }

                if (m_TimerContext.Counter != timerContext.Counter)
                {
                    LogWarning("ProxyBaseSession.TimerTickCallback -- invalid context");
                    return;
                }

                // Clearing the context makes the timer one-shot and lets TimerTick call StartTimer
                // again.
                m_TimerCounter++;
                m_TimerContext = null;

                TimerTick();
            }
        }

        /// <summary>
        /// Runs under m_Lock after an accepted tick; subclasses override it to act on the timeout.
        /// </summary>
        protected virtual void TimerTick()
        {
            LogWarning("ProxyBaseSession.TimerTick -- pure virtual call");
        }

        #endregion
    }
}
