/*
 * Acts as a SIP proxy between PBX-side clients and configured servers, keeping its routing state
 * in memory and handing each message to a per-call or per-registration session. Start loads
 * gateways from the database, creates and links the transaction and transport managers in
 * GlobalStorage, subscribes to network changes, adds transports for current interfaces and starts
 * a periodic state log. The transaction layer hands every message to Transaction_MessageReceived.
 * REGISTER requests go to a register session on a per-account route, other requests go to an
 * existing or new invite or common session, and 2xx INVITE responses go to the matching invite
 * session. Gateways, their routes and the invite-session table are guarded by m_Lock through
 * HighPriorityLock, which also raises thread priority while the lock is held. The WS_ methods let
 * an outside caller read and edit gateways, tearing down routes when connection settings change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Lanvaria.AntiRobot.Core;
using Lanvaria.SipStack;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transactions;
using Lanvaria.SipStack.Transport;
using Lanvaria.Common.Utils;
using System.Threading;
using Lanvaria.Network.NetHelp;
using Lanvaria.Network.IPHelp;

namespace Lanvaria.AntiRobot.SIP
{
    /// <summary>
    /// Start makes this object the transaction manager's default transaction user, so the three
    /// ITransactionUser callbacks below receive the stack's incoming messages, transport errors and
    /// timer expiries.
    /// </summary>
    public class ProxyUserAgent : ITransactionUser
    {        
        #region Fields

        /// <summary>
        /// Single monitor for m_Started, m_Gateways, every gateway's Routes dictionary and
        /// m_InviteSessions; the code takes it through HighPriorityLock, and because Monitor is
        /// re-entrant, nested takes on one thread (for example CheckLocalNetInterfaces calling
        /// OnInterfaceLost) do not block.
        /// </summary>
        private object m_Lock = new object();

        /// <summary>
        /// Known local address list handed to NetMonitor.CheckInterfaces on every check, together
        /// with fresh added and lost lists; this class never edits it itself.
        /// </summary>
        private List<IPAddress> m_CurrentInterfaces = new List<IPAddress>();
        /// <summary>
        /// Held in a field so Start and Stop subscribe and unsubscribe the same delegate on
        /// NetMonitor.NetworkChanged.
        /// </summary>
        private MethodInvokerSimple m_NetChangedCallback;

        /// <summary>
        /// In-memory gateways loaded from the database in Start; each gateway owns a Routes
        /// dictionary keyed by account, and every route lookup below walks this list in order, so
        /// the first matching gateway wins.
        /// </summary>
        private List<Gateway> m_Gateways = new List<Gateway>();
        /// <summary>
        /// Invite sessions keyed by the "Call-ID | From-tag" string from
        /// GetCallIdForNonRegisterSession; each entry also sits in its route's InviteSessions and
        /// holds one license call count, released when it leaves this table.
        /// </summary>
        private Dictionary<string, ProxyInviteSession> m_InviteSessions = new Dictionary<string, ProxyInviteSession>();

        /// <summary>
        /// Makes Start and Stop run only once per state change, and makes OnNetworkChanged ignore
        /// events while stopped.
        /// </summary>
        private bool m_Started = false;
        /// <summary>
        /// Only an identity key for GlobalTimer; null means no timer is running.
        /// </summary>
        private object m_Timer = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Only binds the network callback; the SIP stack, gateways and transports are created in
        /// Start, not here.
        /// </summary>
        public ProxyUserAgent()
        {            
            m_NetChangedCallback = OnNetworkChanged;
        }

        #endregion

        #region Public

        /// <summary>
        /// Does nothing if already started; any exception is logged and swallowed, so the caller
        /// never sees a failure.
        /// </summary>
        public void Start()
        {
            try
            {
                using (HighPriorityLock plock = new HighPriorityLock(m_Lock))
                {
                    if (!m_Started)
                    {
                        m_Started = true;
                        // Gateways are loaded before the stack exists, so the first incoming
                        // message already has routing data to match against.
                        m_Gateways.AddRange(GlobalStorage.DBStorage.DBProvider.GetGateways());

                        // Инициализируем стек
                        GlobalStorage.SipStorage.TransactionManager = new TransactionManager();
                        // The transport manager logs through GlobalStorage.TransportLog, separate
                        // from the main log used in this class.
                        GlobalStorage.SipStorage.TransportManager = new TransportManager(GlobalStorage.TransportLog);
                        // Makes this object receive the messages the transaction manager accepts;
                        // without it Transaction_MessageReceived would not be called.
                        GlobalStorage.SipStorage.TransactionManager.DefaultTransactionUser = this;
                        // Links transport to transaction manager and back, so received packets
                        // flow transport → transaction manager → this class, and outgoing messages
                        // flow the other way.
                        GlobalStorage.SipStorage.TransportManager.TransportUser = GlobalStorage.SipStorage.TransactionManager as TransactionManager;
                        GlobalStorage.SipStorage.TransactionManager.TransportManager = GlobalStorage.SipStorage.TransportManager;
                        // Подписываемся на инфо о изменениях в сети
                        Network.NetHelp.NetMonitor.Instance.NetworkChanged += m_NetChangedCallback;
                        // Must follow the manager wiring, because handling added addresses calls
                        // TransportManager.AddTransport for each local port.
                        CheckLocalNetInterfaces();

                        // Starts a 60 s timer whose tick writes a summary of gateways, routes and
                        // sessions to the log.
                        StartTimer();
                    }
                }
            }
            catch (Exception exc)
            {
                GlobalStorage.Log.Error("ProxyUserAgent.Start -- {0}", exc);
            }
        }
        
        /// <summary>
        /// Tears down in order: routes and their sessions, then transport and transaction managers,
        /// then the network subscription and timer, then a 2 s pause. All of it runs inside m_Lock,
        /// so message handlers and network events on other threads wait until Stop returns.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        public void Stop()
        {
            try
            {
                using (HighPriorityLock plock = new HighPriorityLock(m_Lock))
                {
                    if (m_Started)
                    {                        
                        {
                            // Destroying routes first terminates invite and register sessions and
                            // releases license call counts while the stack is still there to carry
                            // their messages.
                            GlobalStorage.Log.Write("ProxyUserAgent.Stop -- destroying gateways...");
                            foreach (Gateway gate in m_Gateways)
                            {
                                foreach (KeyValuePair<string, GatewayRoute> item in gate.Routes)
                                {
                                    DestroyGatewayRoute(item.Value);
                                }                                
                                gate.Routes.Clear();
                            }
                            // Only the in-memory list is cleared; the database rows stay, so the
                            // next Start loads the same gateways again.
                            m_Gateways.Clear();
                            GlobalStorage.Log.Write("ProxyUserAgent.Stop -- ok.");

                            GlobalStorage.Log.Write("ProxyUserAgent.Stop -- destroying sip...");
                            // Transport is disposed before the transaction layer that sits above
                            // it; both are then set to null in GlobalStorage.
                            if (GlobalStorage.SipStorage.TransportManager != null)
                                GlobalStorage.SipStorage.TransportManager.Dispose();
                            if (GlobalStorage.SipStorage.TransactionManager != null)
                                GlobalStorage.SipStorage.TransactionManager.Dispose();

                            GlobalStorage.SipStorage.TransportManager = null;
                            GlobalStorage.SipStorage.TransactionManager = null;

                            GlobalStorage.Log.Write("ProxyUserAgent.Stop -- ok.");
                        }                        
                        // Unsubscribed only after the stack is gone; an event already waiting on
                        // m_Lock will find m_Started false once Stop releases the lock and return
                        // without acting.
                        Network.NetHelp.NetMonitor.Instance.NetworkChanged -= m_NetChangedCallback;

                        StopTimer();

                        {
                            // The sleep runs while m_Lock is still held, so any thread that needs
                            // the lock is blocked for at least these 2000 ms.
                            int sleeptimeout = 2000;
                            GlobalStorage.Log.Write("ProxyUserAgent.Stop -- just sleeping for {0} ms ...", sleeptimeout);
                            Thread.Sleep(sleeptimeout);
                            GlobalStorage.Log.Write("ProxyUserAgent.Stop -- ok.");
                        }
                        
                        // Cleared last, so a Start racing on another thread waits for the lock and
                        // then sees a fully stopped state.
                        m_Started = false;
                    }
                }
            }
            catch (Exception exc)
            {
                GlobalStorage.Log.Error("ProxyUserAgent.Stop -- {0}", exc);
            }
        }

        /// <summary>
        /// Returns detached copies of the gateways, so callers cannot change the shared objects;
        /// routes are not copied. RegState is computed from the register sessions of the gateway's
        /// routes. For a registration gateway, any REGISTERED route makes it REGISTERED at once.
        /// Otherwise AUTORIZATION_FAILED takes precedence over SERVICE_ERROR whatever the order:
        /// routes reporting SERVICE_ERROR then AUTORIZATION_FAILED, or the reverse, both give
        /// AUTORIZATION_FAILED. Gateways without registration, or with no register sessions, stay
        /// IDLE.
        /// </summary>
        public List<Gateway> WS_GetGateways()
        {
            GlobalStorage.Log.Write("ProxyUserAgent.WS_GetGateways -->");
            List<Gateway> result = new List<Gateway>();
            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                foreach (Gateway gateway in m_Gateways)
                {
                    Gateway newgate = new Gateway();
                    newgate.PbxAddress = gateway.PbxAddress;
                    newgate.PbxPort = gateway.PbxPort;
                    newgate.ID = gateway.ID;
                    newgate.Name = gateway.Name;
                    newgate.PbxLocation = gateway.PbxLocation;
                    newgate.ProxyDomain = gateway.ProxyDomain;
                    newgate.ProxyPort = gateway.ProxyPort;
                    newgate.ServerDomain = gateway.ServerDomain;
                    newgate.ServerPort = gateway.ServerPort;
                    newgate.UseProxy = gateway.UseProxy;
                    newgate.UseRegistration = gateway.UseRegistration;
                    newgate.RegState = EGatewayRegState.IDLE;
                    if (newgate.UseRegistration)
                    {
                        foreach (KeyValuePair<string, GatewayRoute> item in gateway.Routes)
                        {
                            if (item.Value.RegisterSession != null)
                            {
                                EGatewayRegState state = item.Value.RegisterSession.GetRegState();
                                if (state == EGatewayRegState.REGISTERED)
                                {
                                    newgate.RegState = EGatewayRegState.REGISTERED;
                                    break;
                                }
                                else if (state == EGatewayRegState.AUTORIZATION_FAILED)
                                {
                                    newgate.RegState = EGatewayRegState.AUTORIZATION_FAILED;
                                }
                                else if (state == EGatewayRegState.SERVICE_ERROR)
                                {
                                    // SERVICE_ERROR is only set over IDLE, so it never overwrites
                                    // an AUTORIZATION_FAILED seen earlier.
                                    if (newgate.RegState == EGatewayRegState.IDLE)
                                        newgate.RegState = EGatewayRegState.SERVICE_ERROR;
                                }
                            }
                        }
                    }

                    result.Add(newgate);
                }
            }
            GlobalStorage.Log.Write("ProxyUserAgent.WS_GetGateways <-- count = {0}", result.Count);
            return result;
        }

        /// <summary>
        /// Creates a fresh gateway from the given fields with a new ID: a Guid string with its
        /// dashes removed, 32 hex characters. The ID is also written back into the caller's object.
        /// The copy is saved to the database first, outside the lock, and is added to m_Gateways
        /// only if the save succeeds, so a failed save leaves memory unchanged and returns false.
        /// No routes exist yet; they appear when traffic arrives.
        /// </summary>
        public bool WS_AddGateway(Gateway newgateway)
        {
            Gateway newgate = new Gateway();
            newgate.ID = newgateway.ID = Guid.NewGuid().ToString().Replace("-", "");
            newgate.Name = newgateway.Name;
            newgate.PbxAddress = newgateway.PbxAddress;
            newgate.PbxLocation = newgateway.PbxLocation;
            newgate.PbxPort = newgateway.PbxPort;
            newgate.ProxyDomain = newgateway.ProxyDomain;
            newgate.ProxyPort = newgateway.ProxyPort;
            newgate.ServerDomain = newgateway.ServerDomain;
            newgate.ServerPort = newgateway.ServerPort;
            newgate.UseProxy = newgateway.UseProxy;
            newgate.UseRegistration = newgateway.UseRegistration;

            if (!GlobalStorage.DBStorage.DBProvider.SaveGateway(newgate))
                return false;

            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                m_Gateways.Add(newgate);
            }

            return true;
        }

        /// <summary>
        /// Finds the gateway by ID, saves the edited values to the database, and only then updates
        /// the live object in place. Returns false if no gateway has that ID or the save fails; in
        /// both cases memory is unchanged. Routes are destroyed when a setting they depend on
        /// changes. Example: on a registration gateway, changing only PbxAddress keeps routes,
        /// because only proxy settings are compared there. On a gateway without registration, the
        /// same change destroys them. A rename alone never destroys routes.
        /// </summary>
        public bool WS_SaveGateway(Gateway edited)
        {
            bool result = false;

            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                foreach (Gateway g in m_Gateways)
                {
                    if (g.ID != edited.ID)
                        continue;

                    // The database write happens inside the lock and before any comparison, so a
                    // failed save returns false with the live gateway and its routes untouched.
                    if (!GlobalStorage.DBStorage.DBProvider.SaveGateway(edited))
                        return false;

                    // Параметры регистрации
                    bool bNeedToDie = false;
                    bool bRegAllowed = edited.UseRegistration;
                    if (bRegAllowed != g.UseRegistration)
                        bNeedToDie = true;
                    if (!bNeedToDie)
                    {
                        // Сервер
                        if (edited.ServerDomain != g.ServerDomain)
                            bNeedToDie = true;
                        else if (edited.ServerPort != g.ServerPort)
                            bNeedToDie = true;
                        else
                        {
                            // g.UseRegistration equals edited.UseRegistration here, because any
                            // difference already set bNeedToDie above.
                            if (g.UseRegistration)
                            {
                                // Прокси
                                if (edited.UseProxy != g.UseProxy)
                                    bNeedToDie = true;
                                else if (edited.ProxyDomain != g.ProxyDomain)
                                    bNeedToDie = true;
                                else if (edited.ProxyPort != g.ProxyPort)
                                    bNeedToDie = true;
                            }
                            else
                            {
                                // Адрес таксофона
                                if (edited.PbxAddress != g.PbxAddress)
                                    bNeedToDie = true;
                                else if (edited.PbxPort != g.PbxPort)
                                    bNeedToDie = true;
                            }
                        }
                    }

                    // Параметры направления звонка
                    if (!bNeedToDie)
                    {
                        // PbxLocation is checked for every gateway type; a change also forces the
                        // routes to be rebuilt.
                        if (edited.PbxLocation != g.PbxLocation) bNeedToDie = true;
                    }

                    if (bNeedToDie)
                    {
                        // Убиваем маршруты
                        foreach (KeyValuePair<string, GatewayRoute> item in g.Routes)
                        {
                            // DestroyGatewayRoute does not remove the route from the dictionary;
                            // the Clear below does that.
                            DestroyGatewayRoute(item.Value);
                        }
                        g.Routes.Clear();
                        g.RegState = EGatewayRegState.IDLE;
                    }

                    // Fields are copied into the existing object rather than swapping in the
                    // edited one, so routes and sessions that reference g see the new values; ID
                    // and routes stay as they were.
                    g.Name = edited.Name;
                    g.PbxAddress = edited.PbxAddress;
                    g.PbxLocation = edited.PbxLocation;
                    g.PbxPort = edited.PbxPort;
                    g.ProxyDomain = edited.ProxyDomain;
                    g.ProxyPort = edited.ProxyPort;
                    g.ServerDomain = edited.ServerDomain;
                    g.ServerPort = edited.ServerPort;
                    g.UseProxy = edited.UseProxy;
                    g.UseRegistration = edited.UseRegistration;
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Destroys the gateway's routes and removes it from memory, then removes it from the
        /// database; the result is true once it leaves memory, whatever the database call does.
        /// Returns false when no gateway has the ID.
        /// </summary>
        public bool WS_RemoveGateway(string id)
        {
            bool result = false;
            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                for (int i = 0; i < m_Gateways.Count; i++)
                {
                    Gateway gateway = m_Gateways[i];
                    if (gateway.ID == id)
                    {
                        foreach (KeyValuePair<string, GatewayRoute> item in gateway.Routes)
                        {
                            DestroyGatewayRoute(item.Value);
                        }
                        m_Gateways.RemoveAt(i);
                        result = true;
                        GlobalStorage.DBStorage.DBProvider.RemoveGateway(id);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a snapshot of every active invite session, stamping each with its route's gateway
        /// ID; the lock is held while each session reports its state.
        /// </summary>
        public List<GatewayCall> WS_GetCurrentCalls()
        {
            List<GatewayCall> result = new List<GatewayCall>();
            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                foreach (ProxyInviteSession sess in m_InviteSessions.Values)
                {
                    GatewayCall c = sess.GetCallState();
                    c.GatewayID = sess.Route.Gateway.ID;
                    result.Add(c);
                }
            }
            return result;
        }

        #endregion

        #region ITransactionUser

        // Стек принял сообщение
        public void Transaction_MessageReceived(ITransaction transaction, SipMessage message)
        {
            // Rejects messages lacking Via, From, To, a non-empty Call-ID or CSeq. They are only
            // logged and dropped, with no error response. The handlers below rely on these headers
            // being present, for example when building session keys from Call-ID and From. Any
            // exception from the handlers is caught here, so one bad message does not escape into
            // the transaction layer.
            try
            {
                GlobalStorage.Log.Write("ProxyUserAgent.Transaction_MessageReceived -- '{0}' from {1} to {2}", message.StartLine.ToString(), message.RemotePoint, message.LocalPoint);

                if (message.Via == null)
                {
                    GlobalStorage.Log.Error("ProxyUserAgent.Transaction_MessageReceived -- empty via");
                    return;
                }
                if (message.From == null)
                {
                    GlobalStorage.Log.Error("ProxyUserAgent.Transaction_MessageReceived -- empty from");
                    return;
                }
                if (message.To == null)
                {
                    GlobalStorage.Log.Error("ProxyUserAgent.Transaction_MessageReceived -- empty to");
                    return;
                }
                if (message.CallID == null || message.CallID.HeaderValue.Length == 0)
                {
                    GlobalStorage.Log.Error("ProxyUserAgent.Transaction_MessageReceived -- empty callid");
                    return;
                }
                if (message.CSeq == null)
                {
                    GlobalStorage.Log.Error("ProxyUserAgent.Transaction_MessageReceived -- empty CSeq");
                    return;
                }

                // REGISTER is handled apart from other requests because it can create a
                // per-account route and register session.
                if (message.StartLine.IsRequest)
                {
                    if (message.StartLine.Method == "REGISTER")
                    {
                        HandleRegister(transaction, message);
                    }
                    else
                    {
                        HandleRequest(transaction, message);
                    }
                }
                else
                {
                    HandleResponse(transaction, message);
                }
            }
            catch (Exception exc)
            {
                GlobalStorage.Log.Error("ProxyUserAgent.Transaction_MessageReceived -- {0}", exc);
            }
        }

        // Ошибка передачи запроса.
        public void Transaction_TransportError(ITransaction transaction)
        {
            // Only logs the initial request of the failed transaction; no session is told or
            // removed from here.
            GlobalStorage.Log.Write("ProxyUserAgent.Transaction_TransportError -- initial request: '{0}' from {1} to {2}",
                transaction.InitialRequest.StartLine.ToString(),
                transaction.InitialRequest.RemotePoint,
                transaction.InitialRequest.LocalPoint);
        }

        // Истек таймер. (Например, донести до пользователя не получилось в течении таймаута)
        public void Transaction_TimerExpired(ITransaction transaction)
        {
            // Only logs; sessions are not told or removed from here either.
            GlobalStorage.Log.Write("ProxyUserAgent.Transaction_TimerExpired -- initial request: '{0}' from {1} to {2}",
                transaction.InitialRequest.StartLine.ToString(),
                transaction.InitialRequest.RemotePoint,
                transaction.InitialRequest.LocalPoint);
        }

        #endregion
        #region Handlers
        // ----------------------- Handle REGISTER
        private void HandleRegister(ITransaction transaction, SipMessage register)
        {
            // Gateway and route lookups, which may create a new route and register session, run
            // under m_Lock. The 403 replies are also sent under it. The session's own handling
            // runs after the lock is released.
            ProxyRegisterSession session = null;

            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                // No gateway matching the To host with registration enabled means the REGISTER is
                // refused with 403 Forbidden.
                Gateway gateway = FindGatewayForRegister(register);
                if (gateway == null)
                {
                    GlobalStorage.Log.Warning("ProxyUserAgent.HandleRegister -- FindGatewayForRegister() failed");
                    EStatusCode scode = EStatusCode.CODE_403_FORBIDDEN;
                    string str = SipTypes.StatusCodeToText(scode);
                    SendBaseResponse(transaction, register, scode, str);
                    return;
                }
                GlobalStorage.Log.Write("ProxyUserAgent.HandleRegister -- found gateway with id '{0}'", gateway.ID);

                GatewayRoute route = FindRouteForRegister(gateway, register);
                if (route == null)
                {
                    GlobalStorage.Log.Warning("ProxyUserAgent.HandleRegister -- FindRouteForRegister() failed");
                    EStatusCode scode = EStatusCode.CODE_403_FORBIDDEN;
                    string str = SipTypes.StatusCodeToText(scode);
                    SendBaseResponse(transaction, register, scode, str);
                    return;
                }

                // Routes created through the REGISTER path always get a register session in
                // FindRouteForRegister.
                session = route.RegisterSession;
            }

            // Called outside m_Lock, so the session's work does not block other messages or
            // web-service calls.
            session.Transaction_MessageReceived(transaction, register);
        }
        // ----------------------- Handle REGISTER

        // ----------------------- Handle REQUEST
        private void HandleRequest(ITransaction transaction, SipMessage request)
        {
            // Every INVITE gets 100 Trying before any lookup, even one that is later refused with
            // 403, 402 or another status.
            if (request.StartLine.Method == "INVITE")
            {
                // Шлем на всякий случай 100trying
                SendBaseResponse(transaction, request, EStatusCode.CODE_100_TRYING, SipTypes.StatusCodeToText(EStatusCode.CODE_100_TRYING));
            }

            // Поиск сессии
            ProxyBaseSession session = null;

            // Tries the key built from the From tag first, then the one built from the To tag. A
            // request sent by the other party of an existing call carries the tags swapped, so its
            // To tag equals the From tag of the INVITE that created the session.
            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                string callid = GetCallIdForNonRegisterSession(request);
                session = FindInviteSessionByCallID(callid);
                if (session == null)
                {
                    string callid2 = GetCallIdForNonRegisterAndNonInviteSession(request);
                    if ((session = FindInviteSessionByCallID(callid2)) != null)
                    {
                        // callid only takes the To-tag form when that lookup found a session, so a
                        // new session below is always keyed by the From-tag form.
                        callid = callid2;
                    }
                }

                if (session != null)
                {
                    GlobalStorage.Log.Write("ProxyUserAgent.HandleRequest -- found invite session with callid '{0}'. gateway = '{1}'", callid, session.Route.Gateway.ID);
                }
                else
                {
                    // -------------------------------------- Если session == null надо завести новую сессию
                    if (request.StartLine.Method == "BYE")
                    {
                        // Каковы шансы на starting BYE?
                        GlobalStorage.Log.Warning("ProxyUserAgent.HandleRequest -- invite-session not found for 'BYE'.");
                        // A BYE that matches no session cannot start anything, so it is answered
                        // 481 rather than routed.
                        EStatusCode scode = EStatusCode.CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST;
                        string str = SipTypes.StatusCodeToText(scode);
                        SendBaseResponse(transaction, request, scode, str);
                        return;
                    }

                    // No session exists, so the request needs a gateway and route; if either is
                    // missing it is refused with 403.
                    Gateway gateway = FindGatewayForRequest(request);
                    if (gateway == null)
                    {
                        GlobalStorage.Log.Warning("ProxyUserAgent.HandleRequest -- FindGatewayForRequest() failed");
                        EStatusCode scode = EStatusCode.CODE_403_FORBIDDEN;
                        string str = SipTypes.StatusCodeToText(scode);
                        SendBaseResponse(transaction, request, scode, str);
                        return;
                    }
                    GlobalStorage.Log.Write("ProxyUserAgent.HandleRequest -- found gateway with id '{0}'", gateway.ID);

                    // For a gateway without registration this may create a new route; for a
                    // registration gateway only existing routes can match.
                    GatewayRoute route = FindRouteForRequest(gateway, request);
                    if (route == null)
                    {
                        GlobalStorage.Log.Warning("ProxyUserAgent.HandleRequest -- FindRouteForRequest() failed");
                        EStatusCode scode = EStatusCode.CODE_403_FORBIDDEN;
                        string str = SipTypes.StatusCodeToText(scode);
                        SendBaseResponse(transaction, request, scode, str);
                        return;
                    }

                    // Сессии

                    if (request.StartLine.Method == "INVITE")
                    {
                        // Only INVITE creates a stored session; other dialog-less requests get a
                        // throwaway common session below.
                        GlobalStorage.Log.Write("ProxyUserAgent.HandleRequest -- creating new invite session with callid '{0}'", callid);

                        // Each successful increment is paired with exactly one DecrementCallCount,
                        // made when the session leaves m_InviteSessions, either in
                        // InviteSession_SessionTerminated or in DestroyGatewayRoute. If the
                        // license refuses, the call gets 402 and no session is made.
                        if (!GlobalStorage.ActivationStorage.ActivationManager.IncrementCallCount())
                        {
                            GlobalStorage.Log.Warning("ProxyUserAgent.HandleRequest -- call forbidden by license.");
                            EStatusCode scode = EStatusCode.CODE_402_PAYMENT_REQUIRED;
                            string str = SipTypes.StatusCodeToText(scode);
                            SendBaseResponse(transaction, request, scode, str);
                            return;
                        }

                        ProxyInviteSession isession = new ProxyInviteSession(route, callid);
                        isession.SessionTerminated += InviteSession_SessionTerminated;
                        // Add cannot hit a duplicate key here: the lookup for this key failed
                        // under the same lock a moment ago.
                        m_InviteSessions.Add(callid, isession);
                        // The route keeps its own table so DestroyGatewayRoute can terminate that
                        // route's calls without scanning m_InviteSessions.
                        route.InviteSessions.Add(callid, isession);

                        session = isession;
                    }
                    else
                    {
                        GlobalStorage.Log.Write("ProxyUserAgent.HandleRequest -- creating new common session with callid '{0}'", callid);
                        ProxyCommonSession csession = new ProxyCommonSession(route, callid);
                        // This session is kept in no collection of this class; each such request
                        // gets a new one.
                        session = csession;
                    }
                }
            }

            // Runs outside m_Lock with whichever session was found or created.
            session.Transaction_MessageReceived(transaction, request);

        }

        // ----------------------- Handle RESPONSE
        private void HandleResponse(ITransaction transaction, SipMessage response)
        {
            // Only 2xx answers to INVITE are passed on; every other response is dropped with a
            // warning and no session sees it.
            if (response.CSeq.Method != "INVITE")
            {
                GlobalStorage.Log.Warning("ProxyUserAgent.HandleResponse -- non-INVITE response");
                return;
            }

            if (!response.StartLine.Is2xxResponse)
            {
                GlobalStorage.Log.Warning("ProxyUserAgent.HandleResponse -- non-2xx response");
                return;
            }

            ProxyInviteSession session = null;
            // A response carries the From tag of its request, so this yields the same key the
            // INVITE session was stored under; only that key form is tried.
            string callid = GetCallIdForNonRegisterSession(response);
            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                // The lock is held for the lookup only; the session handles the response after it
                // is released.
                session = FindInviteSessionByCallID(callid);
            }

            if (session == null)
            {
                GlobalStorage.Log.Warning("ProxyUserAgent.HandleResponse -- invite session with callid '{0}' not found", callid);
                return;
            }

            GlobalStorage.Log.Write("ProxyUserAgent.HandleResponse -- found invite session with callid '{0}', gateway = '{1}'", session.CallID, session.Route.Gateway.ID);

            session.Transaction_MessageReceived(transaction, response);
        }
        
        // ----------------------- Handle Misc
        private Gateway FindGatewayForRegister(SipMessage register)
        {
            // По хосту регистрации
            string reghost = register.To.Uri.Host.ToLower();
            // Compares the To host with ServerDomain, ignoring case. A match on a gateway with
            // registration disabled logs a warning and the search goes on to later gateways.
            // Returns null when nothing fits.
            foreach (Gateway gateway in m_Gateways)
            {
                if (gateway.ServerDomain.ToLower() == reghost)
                {
                    GlobalStorage.Log.Write("ProxyUserAgent.FindGatewayForRegister -- found by To's host.");
                    if (!gateway.UseRegistration)
                        GlobalStorage.Log.Warning("ProxyUserAgent.FindGatewayForRegister -- registration not allowed.");
                    else
                        return gateway;
                }
            }

            return null;
        }
        /// <summary>
        /// Picks the route whose Account equals the To user (exact, case-sensitive), or creates
        /// one. When a route exists but this REGISTER has a different Call-ID from its register
        /// session, endpoints are recomputed and only the changed ones are replaced. The existing
        /// register session and its Call-ID stay in place. If endpoints cannot be computed, null is
        /// returned and the caller answers 403.
        /// </summary>
        private GatewayRoute FindRouteForRegister(Gateway gateway, SipMessage register)
        {
            // The To user is the account key for the route, both for lookup and for the new entry
            // in gateway.Routes.
            string account = register.To.Uri.User;
            
            GatewayRoute result = null;

            foreach (GatewayRoute route in gateway.Routes.Values)
            {
                if (route.Account == account)
                {
                    result = route;
                    break;
                }
            }

            #region
            // Line for identification
            string lineForIdent = GetCallIdForRegisterSession(register);

            // GetCallIdForRegisterSession returns the raw Call-ID, which is the key a register
            // session is created with below.
            if (result != null)
            {
                IPEndPoint cliLocal = result.GetClientLocalPoint();
                IPEndPoint cliRemote = result.GetClientRemotePoint();
                IPEndPoint srvLocal = result.GetServerLocalPoint();
                IPEndPoint srvRemote = result.GetServerRemotePoint();

                GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRegister -- found. account '{0}', client {1} - {2}, server {3} - {4}", account, cliRemote, cliLocal, srvLocal, srvRemote);

                if (result.RegisterSession.CallID != lineForIdent)
                {
                    GlobalStorage.Log.Warning("ProxyUserAgent.FindRouteForRegister -- new callid: '{0}'. expected: '{1}'", lineForIdent, result.RegisterSession.CallID);

                    IPEndPoint new_cliLocal = null;
                    IPEndPoint new_cliRemote = null;
                    IPEndPoint new_srvLocal = null;
                    IPEndPoint new_srvRemote = null;

                    if (!ComputeRouteAddresses(gateway, register, out new_cliLocal, out new_cliRemote, out new_srvLocal, out new_srvRemote))
                    {
                        GlobalStorage.Log.Error("ProxyUserAgent.FindRouteForRegister -- ComputeRouteAddresses() failed");
                        return null;
                    }
                    else
                    {
                        // Each endpoint is replaced only when it differs, so unchanged addresses
                        // are left alone.
                        if (!cliLocal.Equals(new_cliLocal))
                            result.SetClientLocalPoint(new_cliLocal);
                        if (!cliRemote.Equals(new_cliRemote))
                            result.SetClientRemotePoint(new_cliRemote);
                        if (!srvLocal.Equals(new_srvLocal))
                            result.SetServerLocalPoint(new_srvLocal);
                        if (!srvRemote.Equals(new_srvRemote))
                            result.SetServerRemotePoint(new_srvRemote);
                    }
                }
            }
            else
            {
                GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRegister -- creating new route with new register session...");

                // А эндпоинты, откуда берем?
                IPEndPoint cliLocal = null;
                // A new route needs four endpoints: the client pair is the REGISTER's own socket
                // pair, and the server pair comes from resolving the server or proxy domain.
                IPEndPoint cliRemote = null;
                IPEndPoint srvLocal = null;
                IPEndPoint srvRemote = null;

                if (!ComputeRouteAddresses(gateway, register, out cliLocal, out cliRemote, out srvLocal, out srvRemote))
                {
                    GlobalStorage.Log.Error("ProxyUserAgent.FindRouteForRegister -- ComputeRouteAddresses() failed");
                    return null;
                }

                // Each side is given a contact that points at this host's own address on that
                // side: the server sees srvLocal and the client sees cliLocal, both with the
                // account as user.
                SipUri newSrvContact = new SipUri("sip", account, srvLocal.Address.ToString(), srvLocal.Port);
                SipUri newCliContact = new SipUri("sip", account, cliLocal.Address.ToString(), cliLocal.Port);

                SipUri newClientContact = null;
                // The client contact comes from the REGISTER's Contact URI with the scheme forced
                // to sip; without a Contact header it is the address the REGISTER came from.
                if (register.Contact != null)
                {
                    newClientContact = new SipUri("sip",
                        register.Contact.Uri.User,
                        register.Contact.Uri.Host,
                        register.Contact.Uri.Port);
                }
                else
                {
                    newClientContact = new SipUri("sip", account, cliRemote.Address.ToString(), cliRemote.Port);
                }

                result = new GatewayRoute(gateway, account);
                result.SetClientLocalPoint(cliLocal);
                result.SetClientRemotePoint(cliRemote);
                result.SetServerLocalPoint(srvLocal);
                result.SetServerRemotePoint(srvRemote);
                result.SetContactForClient(newCliContact);
                result.SetContactForServer(newSrvContact);

                result.SetClientContact(newClientContact);


                // Keyed by account, matching the lookup above, so the next REGISTER for this
                // account finds this route.
                gateway.Routes.Add(account, result);
                GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRegister -- new route: account '{0}', client {1} - {2}, server {3} - {4}", account, cliRemote, cliLocal, srvLocal, srvRemote);

                string newCallid = GetCallIdForRegisterSession(register);
                GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRegister -- created new register session with key '{0}'", newCallid);
                // The register session is keyed by the raw Call-ID; its termination handler drops
                // this route from the gateway again.
                result.RegisterSession = new ProxyRegisterSession(result, newCallid);
                result.RegisterSession.SessionTerminated += RegisterSession_SessionTerminated;
            }
            #endregion

            return result;
        }
        private Gateway FindGatewayForRequest(SipMessage request)
        {
            // По хосту To
            string byhost = request.To.Uri.Host.ToLower();
            // A registration gateway whose ServerDomain matches is returned at once, whatever the
            // sender address.
            foreach (Gateway gateway in m_Gateways)
            {
                if (gateway.ServerDomain.ToLower() == byhost)
                {
                    if (!gateway.UseRegistration)
                    {
                        string rmt = request.RemotePoint.ToString();
                        string rgt = String.Format("{0}:{1}", gateway.PbxAddress, gateway.PbxPort == 0 ? 5060 : gateway.PbxPort);
                        if (!rgt.Equals(rmt) && !IsPbxEndPoint(gateway, request.RemotePoint)) continue;

                        GlobalStorage.Log.Write("ProxyUserAgent.FindGatewayForRequest -- found by noreg gate.");
                        return gateway;
                    }

                    GlobalStorage.Log.Write("ProxyUserAgent.FindGatewayForRequest -- found by To's host.");
                    return gateway;
                }
            }

            // По хосту Request-Uri
            byhost = request.StartLine.RequestUri.Host.ToLower();
            // Same test as above, but on the Request-URI host, for requests whose To host names no
            // gateway.
            foreach (Gateway gateway in m_Gateways)
            {
                if (gateway.ServerDomain.ToLower() == byhost)
                {
                    if (!gateway.UseRegistration)
                    {
                        string rmt = request.RemotePoint.ToString();
                        string rgt = String.Format("{0}:{1}", gateway.PbxAddress, gateway.PbxPort == 0 ? 5060 : gateway.PbxPort);
                        if (!rgt.Equals(rmt) && !IsPbxEndPoint(gateway, request.RemotePoint)) continue;

                        GlobalStorage.Log.Write("ProxyUserAgent.FindGatewayForRequest -- found by noreg gate.");
                        return gateway;
                    }

                    GlobalStorage.Log.Write("ProxyUserAgent.FindGatewayForRequest -- found by Request-Uri's host.");
                    return gateway;
                }
            }

            // По контактам
            foreach (Gateway gateway in m_Gateways)
            {
                // Falls back to requests aimed at a contact this proxy handed out on some route.
                GatewayRoute route = FindRouteByContact(gateway, request);
                if (route != null)
                {
                    GlobalStorage.Log.Write("ProxyUserAgent.FindGatewayForRequest -- FindRouteByContact() succeed.");
                    return gateway;
                }
            }

            // По сорсам
            foreach (Gateway gateway in m_Gateways)
            {
                // Last resort: a route whose recorded socket pair matches the one this request
                // arrived on.
                GatewayRoute route = FindRouteByEndpoints(gateway, request);
                if (route != null)
                {
                    GlobalStorage.Log.Write("ProxyUserAgent.FindGatewayForRequest -- FindRouteByEndpoints() succeed.");
                    return gateway;
                }
            }

            return null;
        }
        /// <summary>
        /// Looks for a route in stages: the account from the To, Request-URI and From URIs in that
        /// order, each only when that URI's host equals ServerDomain, then by contact, then by
        /// endpoints. If nothing matches and the gateway has no registration, a new route is made.
        /// Its account is the user of the last URI whose host matched, or "" when none did.
        /// Example: To host matches with user 100 and no route exists, the Request-URI host
        /// differs, and the From host matches with user 200; the new route's account is 200.
        /// </summary>
        private GatewayRoute FindRouteForRequest(Gateway gateway, SipMessage request)
        {
            // Со сравнением по хосту
            string serverdomain = gateway.ServerDomain.ToLower();
            // account keeps the last value assigned below and becomes the key of any route created
            // at the end.
            string account = "";

            if (serverdomain == request.To.Uri.Host.ToLower())
            {
                account = request.To.Uri.User;
                foreach (GatewayRoute route in gateway.Routes.Values)
                {
                    if (route.Account == account)
                    {
                        GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRequest -- found by To-Uri.");
                        return route;
                    }
                }
            }

            if (serverdomain == request.StartLine.RequestUri.Host.ToLower())
            {
                account = request.StartLine.RequestUri.User;
                foreach (GatewayRoute route in gateway.Routes.Values)
                {
                    if (route.Account == account)
                    {
                        GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRequest -- found by Request-Uri");
                        return route;
                    }
                }
            }

            if (serverdomain == request.From.Uri.Host.ToLower())
            {
                account = request.From.Uri.User;
                foreach (GatewayRoute route in gateway.Routes.Values)
                {
                    if (route.Account == account)
                    {
                        GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRequest -- found by From-Uri.");
                        return route;
                    }
                }
            }

            // --- Маршруты со сравнением по контакту -----------------------------
            GatewayRoute routeByContact = FindRouteByContact(gateway, request);
            // Catches requests aimed at a contact URI this proxy gave out on one of the gateway's
            // routes.
            if (routeByContact != null)
            {
                GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRequest -- FindRouteByContact() succeed.");
                return routeByContact;
            }
            // --- Маршруты со сравнением по сорсам -------------------------------
            GatewayRoute routeByEndpoints = FindRouteByEndpoints(gateway, request);
            // Catches requests on a socket pair already recorded for a route.
            if (routeByEndpoints != null)
            {
                GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRequest -- FindRouteByEndpoints() succeed.");
                return routeByEndpoints;
            }

            // Registration gateways get routes only from REGISTER, so for them a miss here returns
            // null and the caller answers 403.
            if (!gateway.UseRegistration)
            {
                // try create route
                GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRequest -- creating new route.");
                // All four endpoints are set on both branches below before the contacts use them.
                IPEndPoint cliLocal = null;
                IPEndPoint cliRemote = null;
                IPEndPoint srvLocal = null;
                IPEndPoint srvRemote = null;
                // A request from the PBX makes the PBX the client: the client pair is this
                // request's socket pair and the server side is resolved from ServerDomain or
                // ProxyDomain.
                if (IsClientMessage(gateway, request))
                {
                    GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRequest -- considered as client message.");
                    if (!ComputeRouteAddresses(gateway, request, out cliLocal, out cliRemote, out srvLocal, out srvRemote))
                    {
                        GlobalStorage.Log.Error("ProxyUserAgent.FindRouteForRequest -- ComputeRouteAddresses() failed.");
                        return null;
                    }
                }
                else
                {
                    // Otherwise the request came from the server side. The server pair is this
                    // request's socket pair, and the client side points at the PBX's first
                    // resolved address, on PbxPort or 5060 when PbxPort is 0.
                    GlobalStorage.Log.Write("ProxyUserAgent.FindRouteForRequest -- considered as server message.");
                    var rh = GlobalStorage.ResolveCache.Resolve(gateway.PbxAddress);
                    if (rh == null || rh.ReachInfos.Length == 0)
                    {
                        GlobalStorage.Log.Error("ProxyUserAgent.FindRouteForRequest -- unable to resolve '{0}'", gateway.PbxAddress);
                        return null;
                    }

                    // Keeps the arriving local port if this host listens on it, otherwise falls
                    // back to the first entry of LocalPorts.
                    int portlocal = request.LocalPoint.Port;
                    if (!GlobalStorage.SipStorage.LocalPorts.Contains(portlocal))
                    {
                        portlocal = GlobalStorage.SipStorage.LocalPorts[0];
                    }

                    // The first resolved entry supplies both the local interface used to reach the
                    // PBX and the PBX address itself.
                    cliLocal = new IPEndPoint(rh.ReachInfos[0].LocalInterface, portlocal);
                    cliRemote = new IPEndPoint(rh.ReachInfos[0].Destination, gateway.PbxPort != 0 ? gateway.PbxPort : 5060);
                    srvLocal = request.LocalPoint;
                    srvRemote = request.RemotePoint;
                }

                // Contacts all carry the chosen account. The server sees this host's server-side
                // address, the client sees its client-side address, and the client contact points
                // at the PBX endpoint.
                SipUri newSrvContact = new SipUri("sip", account, srvLocal.Address.ToString(), srvLocal.Port);
                SipUri newCliContact = new SipUri("sip", account, cliLocal.Address.ToString(), cliLocal.Port);
                SipUri newClientContact = new SipUri("sip", account, cliRemote.Address.ToString(), cliRemote.Port);

                GatewayRoute newRoute = new GatewayRoute(gateway, account);
                newRoute.SetClientLocalPoint(cliLocal);
                newRoute.SetClientRemotePoint(cliRemote);
                newRoute.SetServerLocalPoint(srvLocal);
                newRoute.SetServerRemotePoint(srvRemote);
                newRoute.SetContactForServer(newSrvContact);
                newRoute.SetContactForClient(newCliContact);
                newRoute.SetClientContact(newClientContact);
                gateway.Routes.Add(account, newRoute);

                return newRoute;
            }
            
            return null;
        }
        /// <summary>
        /// Matches the Request-URI against the contacts a route gives to the server and to the
        /// client: host ignoring case, user and port exactly. The first matching route is returned;
        /// null when none.
        /// </summary>
        private GatewayRoute FindRouteByContact(Gateway gateway, SipMessage request)
        {
            string reqhost = request.StartLine.RequestUri.Host.ToLower();
            string requser = request.StartLine.RequestUri.User;
            int reqport = request.StartLine.RequestUri.Port;

            foreach (GatewayRoute route in gateway.Routes.Values)
            {
                SipUri contactToServer = route.GetContactForServer();
                SipUri contactToClient = route.GetContactForClient();
                if (contactToServer.Host.ToLower() == reqhost)
                {
                    if (contactToServer.User != requser || contactToServer.Port != reqport)
                        continue;
                    GlobalStorage.Log.Write("ProxyUserAgent.FindRouteByContact -- found by contact for server.");
                    return route;
                }
                else if (contactToClient.Host.ToLower() == reqhost)
                {
                    if (contactToClient.User != requser || contactToClient.Port != reqport)
                        continue;
                    GlobalStorage.Log.Write("ProxyUserAgent.FindRouteByContact -- found by contact for client.");
                    return route;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first route whose client pair or server pair equals the request's local and
        /// remote endpoints, address and port both; null otherwise.
        /// </summary>
        private GatewayRoute FindRouteByEndpoints(Gateway gateway, SipMessage request)
        {
            foreach (GatewayRoute route in gateway.Routes.Values)
            {
                IPEndPoint cliLocal = route.GetClientLocalPoint();
                IPEndPoint cliRemote = route.GetClientRemotePoint();
                if (request.LocalPoint.Equals(cliLocal) && request.RemotePoint.Equals(cliRemote))
                {
                    GlobalStorage.Log.Write("ProxyUserAgent.FindRouteByEndpoints -- taken first available by client endpoints.");
                    return route;
                }
                IPEndPoint srvLocal = route.GetServerLocalPoint();
                IPEndPoint srvRemote = route.GetServerRemotePoint();
                if (request.LocalPoint.Equals(srvLocal) && request.RemotePoint.Equals(srvRemote))
                {
                    GlobalStorage.Log.Write("ProxyUserAgent.FindRouteByEndpoints -- taken first available by server endpoints.");
                    return route;
                }
            }

            return null;
        }

        /// <summary>
        /// Plain TryGetValue lookup that returns null on a miss; the keys passed in come from
        /// String.Format and are never null.
        /// </summary>
        private ProxyInviteSession FindInviteSessionByCallID(string callid)
        {
            ProxyInviteSession fs = null;
            if (m_InviteSessions.TryGetValue(callid, out fs))
            {
                return fs;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True only when the sender's port equals PbxPort, or 5060 when PbxPort is 0, and its
        /// address is among the resolved PBX destinations. A failed resolution gives false.
        /// </summary>
        private bool IsPbxEndPoint(Gateway gateway, IPEndPoint remote)
        {
            int pbxport = gateway.PbxPort == 0 ? 5060 : gateway.PbxPort;
            if (remote.Port != pbxport)
                return false;
            var rh = GlobalStorage.ResolveCache.Resolve(gateway.PbxAddress);
            if (rh == null)
                return false;
            foreach (ResolvedHost.ReachInfo ri in rh.ReachInfos)
            {
                if (remote.Address.Equals(ri.Destination))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// For a gateway with registration, asks each route whether it sees the request as coming
        /// from its client. Without registration, the sender's address must be among the resolved
        /// PBX destinations. Its port must equal PbxPort, though any port passes when PbxPort is 0.
        /// Example: PbxPort 0 and a sender on a resolved address at port 5070; this returns true,
        /// while IsPbxEndPoint returns false because it expects 5060.
        /// </summary>
        private bool IsClientMessage(Gateway gateway, SipMessage request)
        {
            if (gateway.UseRegistration)
            {
                foreach (GatewayRoute route in gateway.Routes.Values)
                {
                    if (route.IsClientMessage(request))
                        return true;
                }
            }
            else
            {
                bool found = false;
                var resolvehost = GlobalStorage.ResolveCache.Resolve(gateway.PbxAddress);
                if (resolvehost != null)
                {
                    foreach (ResolvedHost.ReachInfo ri in resolvehost.ReachInfos)
                    {
                        if (request.RemotePoint.Address.Equals(ri.Destination))
                        {
                            found = true;
                            break;
                        }
                    }
                }
                if (found)
                {
                    if (gateway.PbxPort == 0)
                        return true;
                    if (request.RemotePoint.Port.Equals(gateway.PbxPort))
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Fills the four route endpoints from a request and the gateway settings and returns false
        /// when the target host does not resolve. Every out value is set to null first, so a
        /// failure leaves them all null.
        /// </summary>
        private bool ComputeRouteAddresses( Gateway gateway, SipMessage request, 
            out IPEndPoint cliLocal, out IPEndPoint cliRemote, out IPEndPoint srvLocal, out IPEndPoint srvRemote)
        {
            srvRemote = null;
            cliLocal = cliRemote = srvLocal = null;

            // With a proxy, the proxy domain is resolved instead of the server domain; only the
            // first resolved entry is used below.
            string hosttoresolve = gateway.UseProxy ? gateway.ProxyDomain : gateway.ServerDomain;
            var resolvehost = GlobalStorage.ResolveCache.Resolve(hosttoresolve);
            if (resolvehost == null || resolvehost.ReachInfos.Length == 0)
            {
                GlobalStorage.Log.Error("ProxyUserAgent.ComputeRouteAddresses -- unable to resolve '{0}'", hosttoresolve);
                return false;
            }

            // Порт srvRemote
            int port = 5060;
            // Port choice: with a proxy, ProxyPort unless it is 0 or 5060; without one, the
            // Request-URI port unless it is 0 or 5060; 5060 in every other case. Example: a
            // REGISTER to a Request-URI on port 5080 with no proxy gives a server remote port of
            // 5080.
            if (gateway.UseProxy)
            {
                if (gateway.ProxyPort != 0 && gateway.ProxyPort != 5060)
                    port = gateway.ProxyPort;
            }
            else
            {
                if (request.StartLine.RequestUri.Port != 0 && request.StartLine.RequestUri.Port != 5060)
                    port = request.StartLine.RequestUri.Port;
            }

            // cliLocal & clisRemote
            cliLocal = new IPEndPoint(request.LocalPoint.Address, request.LocalPoint.Port);
            // The client pair is copied into new IPEndPoint objects from the request's local and
            // remote endpoints.
            cliRemote = new IPEndPoint(request.RemotePoint.Address, request.RemotePoint.Port);
            
            // srvLocal
            int localport = request.LocalPoint.Port;
            // The server-side local port must be a port this host listens on; otherwise the first
            // entry of LocalPorts is used.
            if (!GlobalStorage.SipStorage.LocalPorts.Contains(localport))
            {
                localport = GlobalStorage.SipStorage.LocalPorts[0];
            }
            // The local interface comes from resolution, the address this host uses to reach the
            // server or proxy, not the interface the request arrived on.
            srvLocal = new IPEndPoint(resolvehost.ReachInfos[0].LocalInterface, localport);

            // srvRemote
            srvRemote = new IPEndPoint(resolvehost.ReachInfos[0].Destination, port);

            return true;
        }
        /// <summary>
        /// Builds a header-only reply from a copy of the request. The start line becomes the given
        /// status and reason, the Content-* headers are cleared and the body is empty. The reply is
        /// sent on the same transaction; a failed send is only logged.
        /// </summary>
        private void SendBaseResponse(ITransaction transaction, SipMessage request, EStatusCode code, string text)
        {
            SipMessage response = new SipMessage();
            response.CopyFrom(request);
            response.StartLine.Clear();
            response.StartLine.StatusCode = code;
            response.StartLine.ReasonPhrase = text;
            response.ContentDispositionList.Clear();
            response.ContentEncodingList.Clear();
            response.ContentLanguageList.Clear();
            response.ContentLengthList.Clear();
            response.ContentTypeList.Clear();
            response.MessageBody = "";
            // 100 Trying is sent without adding a To tag; any other status gets a generated tag
            // when the request's To has none.
            if (response.StartLine.StatusCode != EStatusCode.CODE_100_TRYING)
                if (!response.To.HeaderParams.Contains("tag"))
                    response.To.HeaderParams["tag"] = SipMessage.GenerateHashString();

            if (!transaction.SendMessage(response))
            {
                GlobalStorage.Log.Error("ProxyUserAgent.SendBaseResponse -- Transaction.SendMessage() failed");
            }
        }

        // ------------------- Session events
        private void InviteSession_SessionTerminated(object obj)
        {
            // Runs when an invite session ends. It removes the session from both tables and
            // releases its license count.
            ProxyInviteSession session = (ProxyInviteSession)obj;
            GatewayRoute route = session.Route;

            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                // The count is released only if this call actually removed the entry. A session
                // already taken out by DestroyGatewayRoute, which released its count there, is not
                // released twice.
                if (m_InviteSessions.Remove(session.CallID))
                {
                    GlobalStorage.Log.Write("ProxyUserAgent.InviteSession_SessionTerminated -- session with callid '{0}' removed", session.CallID);

                    GlobalStorage.ActivationStorage.ActivationManager.DecrementCallCount();
                }
                else
                {
                    GlobalStorage.Log.Warning("ProxyUserAgent.InviteSession_SessionTerminated -- session with callid '{0}' not found", session.CallID);
                }

                // Removed from the route's table whether or not the global entry was still there.
                route.InviteSessions.Remove(session.CallID);
            }
        }
        /// <summary>
        /// Runs when a register session ends. If the route still holds this session, the route is
        /// detached from its gateway by account; otherwise only a warning is logged. The route's
        /// invite sessions are not terminated here.
        /// </summary>
        private void RegisterSession_SessionTerminated(object obj)
        {
            ProxyRegisterSession session = (ProxyRegisterSession)obj;
            GatewayRoute route = session.Route;
            Gateway gateway = route.Gateway;

            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                // Checking identity keeps a stale session from removing a route that now belongs
                // to a newer one.
                if (route.RegisterSession == session)
                {
                    route.RegisterSession = null;
                    gateway.Routes.Remove(route.Account);
                    GlobalStorage.Log.Write("ProxyUserAgent.RegisterSession_SessionTerminated -- session with callid '{0}' removed", session.CallID);
                }
                else
                {
                    GlobalStorage.Log.Warning("ProxyUserAgent.RegisterSession_SessionTerminated -- session with callid '{0}' not found", session.CallID);
                }
            }
        }

        // Уничтожение маршрута
        private void DestroyGatewayRoute(GatewayRoute route)
        {
            // Every caller holds m_Lock. This method does not remove the route from
            // gateway.Routes; each caller does that itself, by clearing, removing the gateway, or
            // removing the key.
            Gateway gateway = route.Gateway;
            IPEndPoint cliLocal = route.GetClientLocalPoint();
            IPEndPoint cliRemote = route.GetClientRemotePoint();
            IPEndPoint srvLocal = route.GetServerLocalPoint();
            IPEndPoint srvRemote = route.GetServerRemotePoint();
            GlobalStorage.Log.Write(
                    "ProxyUserAgent.DestroyGatewayRoute -- route:\r\n   gateway = '{0}'\r\n   account = '{1}'\r\n   client local = {2}\r\n   client remote = {3}\r\n   server local = {4}\r\n   server remote = {5}",
                    gateway.ID, route.Account, cliLocal, cliRemote, srvLocal, srvRemote);
            // Each call is removed from the global table and its license count released before
            // Terminate. If Terminate raises SessionTerminated on this thread, the handler
            // re-enters m_Lock, finds nothing to remove and releases no second count.
            foreach (ProxyInviteSession sess in route.InviteSessions.Values)
            {
                if (m_InviteSessions.Remove(sess.CallID))
                    GlobalStorage.ActivationStorage.ActivationManager.DecrementCallCount();
                sess.Terminate();
            }

            // Terminating the register session normally leads to
            // RegisterSession_SessionTerminated, which detaches the route from its gateway if it
            // still owns this session.
            if (route.RegisterSession != null)
            {
                route.RegisterSession.Terminate();
            }
        }
        #endregion

        #region Событие смены конфигурации сети
        // Пришло сообщение о смене конфигурации сети
        private void OnNetworkChanged()
        {
            // Network events arrive on NetMonitor's thread; the check runs under m_Lock and only
            // while started.
            try
            {
                using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
                {
                    if (m_Started)
                    {
                        GlobalStorage.Log.Write("ProxyUserAgent.OnNetworkChanged --");
                        CheckLocalNetInterfaces();
                    }
                }
            }
            catch (Exception exc)
            {
                GlobalStorage.Log.Error("ProxyUserAgent.OnNetworkChanged -- {0}", exc);
            }
        }

        // Проверяет текущую конфигурацию сети. Обязательно лочить перед вызовом.
        private void CheckLocalNetInterfaces()
        {
            // NetMonitor compares the interfaces against m_CurrentInterfaces and fills the added
            // and lost lists. Each list is logged, then lost addresses are handled before added
            // ones.
            List<IPAddress> added = new List<IPAddress>();
            List<IPAddress> lost = new List<IPAddress>();
            NetMonitor.Instance.CheckInterfaces(m_CurrentInterfaces, added, lost);

            if (added.Count > 0)
            {
                StringBuilder log = new StringBuilder();
                log.Append("ProxyUserAgent.CheckLocalNetInterfaces -- added interfaces:\n");
                foreach (IPAddress item in added)
                {
                    log.Append('\t');
                    log.Append(item.ToString());
                    log.Append('\n');
                }                
                GlobalStorage.Log.Write(log.ToString());
            }

            if (lost.Count > 0)
            {
                StringBuilder log = new StringBuilder();
                log.Append("ProxyUserAgent.CheckLocalNetInterfaces -- lost interfaces:\n");
                foreach (IPAddress item in lost)
                {
                    log.Append('\t');
                    log.Append(item.ToString());
                    log.Append('\n');
                }
                GlobalStorage.Log.Write(log.ToString());
            }

            // Transports and routes for lost addresses are removed before transports for new
            // addresses are created.
            foreach (IPAddress lostaddr in lost)
            {
                OnInterfaceLost(lostaddr);
            }

            foreach (IPAddress newaddr in added)
            {
                OnInterfaceAdded(newaddr);
            }
        }

        /// <summary>
        /// Removes the transport for every local port on the lost address. It then destroys routes
        /// whose client-side and server-side local addresses both equal it; routes with only one
        /// side on that address are kept.
        /// </summary>
        private void OnInterfaceLost(IPAddress addr)
        {
            // Уничтожаем сервера
            foreach (int port in GlobalStorage.SipStorage.LocalPorts)
            {
                // No exception handling here, unlike OnInterfaceAdded; an exception from
                // RemoveTransport ends this call and the rest of the interface check, reaching the
                // caller's handler.
                IPEndPoint ipep = new IPEndPoint(addr, port);
                GlobalStorage.SipStorage.TransportManager.RemoveTransport(ipep);
            }

            {
                // m_Lock is already held by the caller; Monitor's re-entrancy lets this nested
                // take succeed on the same thread.
                using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
                {
                    foreach (Gateway gate in m_Gateways)
                    {
                        // Keys are collected and removed after the loop because removing from a
                        // dictionary while iterating it with foreach throws.
                        List<string> removed = new List<string>();
                        foreach (KeyValuePair<string, GatewayRoute> item in gate.Routes)
                        {
                            GatewayRoute route = item.Value;

                            if (route.GetClientLocalPoint().Address.Equals(addr) && route.GetServerLocalPoint().Address.Equals(addr))
                            {
                                DestroyGatewayRoute(route);
                                removed.Add(item.Key);
                            }
                        }
                        foreach (string item in removed)
                        {
                            gate.Routes.Remove(item);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds a transport for each local port on the new address. Each port has its own
        /// try/catch, so one failing port is logged and the rest are still tried.
        /// </summary>
        private void OnInterfaceAdded(IPAddress addr)
        {
            //  Появился новый интерфейс, в котором возможно, мы сможем восстановиться
            foreach (int port in GlobalStorage.SipStorage.LocalPorts)
            {
                try
                {
                    IPEndPoint ep = new IPEndPoint(addr, port);
                    if (!GlobalStorage.SipStorage.TransportManager.AddTransport(ep))
                    {
                        GlobalStorage.Log.Warning("ProxyUserAgent.OnInterfaceAdded -- TransportManager.AddTransport({0}) failed", ep);
                    }
                }
                catch (Exception exc)
                {
                    GlobalStorage.Log.Error("ProxyUserAgent.OnInterfaceAdded -- {0}", exc);
                }
            }
        }
        #endregion

        #region Connectivity Check Timer
        /// <summary>
        /// Starts only when no timer exists, using a fresh object as the key; the period is 60 *
        /// 1000 = 60000 ms.
        /// </summary>
        private void StartTimer()
        {
            if (m_Timer == null)
            {
                m_Timer = new object();
                GlobalTimer.StartTimer(m_Timer, 60 * 1000, new MethodInvokerSimple(TimerTick), false);
            }
        }
        /// <summary>
        /// Stops the timer by its key and clears it, so StartTimer can start a new one later.
        /// </summary>
        private void StopTimer()
        {
            if (m_Timer != null)
            {
                GlobalTimer.StopTimer(m_Timer);
                m_Timer = null;
            }
        }
        /// <summary>
        /// Exceptions are caught and logged so nothing escapes into GlobalTimer's callback.
        /// </summary>
        private void TimerTick()
        {
            try
            {
                PrintState();
            }
            catch (Exception exc)
            {
                GlobalStorage.Log.Error("ProxyUserAgent.TimerTick -- {0}", exc);
            }
        }
        /// <summary>
        /// Counts gateways, per-gateway routes and route sessions, and total invite sessions under
        /// m_Lock. The license counters are read after the lock is released, and everything goes
        /// into one log entry.
        /// </summary>
        private void PrintState()
        {
            StringBuilder sb = new StringBuilder();
            int gcount = 0;
            int scount = 0;

            using (HighPriorityLock guard = new HighPriorityLock(m_Lock))
            {
                gcount = m_Gateways.Count;
                scount = m_InviteSessions.Count;
                foreach (Gateway g in m_Gateways)
                {
                    int sesscount = 0;
                    foreach (GatewayRoute route in g.Routes.Values)
                    {
                        sesscount += route.InviteSessions.Count;
                    }

                    sb.AppendFormat("gateway '{0}', routes = {1}, sessions = {2}\r\n", g.ID, g.Routes.Count, sesscount);
                }
            }
            {
                // GetCurrentCallCount fills both values by reference; they start at 0.
                int currentcallcount = 0;
                int maxcallcount = 0;
                GlobalStorage.ActivationStorage.ActivationManager.GetCurrentCallCount(ref currentcallcount, ref maxcallcount);
                GlobalStorage.Log.Write("ProxyUserAgent.PrintState -- gateways = {0}\r\n{1}sessions = {2}, current = {3}, max = {4}", gcount, sb.ToString(), scount, currentcallcount, maxcallcount);
            }
        }
        #endregion

        #region CallID construction

        /// <summary>
        /// Register sessions are keyed by the raw Call-ID only, so a REGISTER with a different
        /// Call-ID does not match an existing register session's CallID.
        /// </summary>
        private string GetCallIdForRegisterSession(SipMessage message)
        {
            return message.CallID.HeaderValue;
        }
        /// <summary>
        /// Dialog key from Call-ID and From tag, with an empty tag when From has none. Example:
        /// Call-ID "abc@host" and tag "77" give "abc@host | 77"; no tag gives "abc@host | ".
        /// </summary>
        private string GetCallIdForNonRegisterSession(SipMessage message)
        {
            return String.Format("{0} | {1}", message.CallID.HeaderValue, message.From.HeaderParams.Get("tag") ?? "");
        }
        /// <summary>
        /// Same format, built from the To tag instead; used to find a session when the other party
        /// sends the request.
        /// </summary>
        private string GetCallIdForNonRegisterAndNonInviteSession(SipMessage message)
        {
            return String.Format("{0} | {1}", message.CallID.HeaderValue, message.To.HeaderParams.Get("tag") ?? "");
        }

        #endregion

        #region Nested type: HighPriorityLock

        /// <summary>
        /// Disposable lock that raises the current thread to Highest priority for as long as it
        /// holds the monitor; used in using blocks so Dispose always runs.
        /// </summary>
        private class HighPriorityLock : IDisposable
        {
            private object m_Resource;
            private ThreadPriority m_PreviousPriority = ThreadPriority.Normal;

            /// <summary>
            /// The priority is raised before Monitor.Enter, so the thread waits for the lock
            /// already at Highest priority.
            /// </summary>
            public HighPriorityLock(object resource)
            {
                m_Resource = resource;
                // Saving the previous priority makes nested use restore correctly. Example: the
                // outer lock saves Normal and the inner one saves Highest; the inner Dispose
                // restores Highest and the outer one restores Normal.
                m_PreviousPriority = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                Monitor.Enter(m_Resource);
            }
            /// <summary>
            /// Releases the monitor first, then restores the priority saved in the constructor.
            /// </summary>
            public void Dispose()
            {
                Monitor.Exit(m_Resource);
                Thread.CurrentThread.Priority = m_PreviousPriority;
            }
        }

        #endregion
    }
}
