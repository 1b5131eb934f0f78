/*
 * Implements a WebSocket endpoint on top of the binary TCP base class, serving both accepted
 * server-side connections and outgoing client connections. A socket arrives from a plain TCP
 * listener or a linked web server listener and goes through CreateConnection, where the handshake
 * runs, the version and the JSON or XML format are fixed, and the connection is subscribed to the
 * receive and send queues under its Id. Incoming bytes pass through Read into either the 0x00…0xFF
 * delimited framing (versions 75/76) or the length-prefixed frames (7, 8, 13). Complete messages
 * are queued, parsed, reassembled if they are multipart envelopes and raised through
 * OnIncomingMessage. Outgoing objects are serialized, routed through a shared queue, a
 * per-connection queue or an immediate send, framed per version and written by SendPacket. A
 * ten-second timer sweeps stale multipart collectors, and the final callbacks clear per-connection
 * state, raise OnConnectionLost and unsubscribe the queues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml.XPath;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;

using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;

using lanvaria.Service;
using lanvaria.Objects;
using lanvaria.Tcp.Binary;
using lanvaria.Tcp.WebSocket;
using lanvaria.Tcp.WSEngine;
using lanvaria.Classes;
using lanvaria.LogServer;

namespace lanvaria.Tcp
{
    public class WebSockProtocol:BinaryTcpProtocol
    {
        /// <summary>
        /// Construction settings in which an empty string or -1 means "not set". FillInitInfo
        /// replaces such values with defaults, but only the parameterless constructor calls it; the
        /// constructor taking an InitInfo passes the values to Init as they are, so for example
        /// UseTls -1 ends up as false and a thread count of -1 reaches the queue unchanged.
        /// </summary>
        public class InitInfo
        {
            public string LoggedProto = "";
            public string ConfigS = "";
            public string SendQueueLogInfo = "";
            public string RecvQueueLogInfo = "";
            public int MaxThreadCountSend = -1;
            public int MaxThreadCountRecv = -1;
            public int UseTls = -1;
            
            public int UseJsonIndents = -1;
            public int UseUnicodeEscape = -1;
            
        }

        /// <summary>
        /// Either the handler object handed to each new connection as its QueryObject, or, when it
        /// implements ITcpConnectionFabrique, a factory asked for a fresh handler per socket.
        /// </summary>
        protected object m_QueryHandlerObject;

        /// <summary>
        /// Version, subprotocol string and format used when this side opens the connection:
        /// HandshakeAsClient picks its handshake by m_WSVer and CreateConnection copies these three
        /// onto the client connection. Server-side connections take theirs from the handshake
        /// instead.
        /// </summary>
        protected EWebSocketProtoVersion m_WSVer = EWebSocketProtoVersion.v75;
        public EWebSocketProtoVersion WSVer
        {
            get { return m_WSVer; }
            set { m_WSVer = value; }
        }

        protected EWebSocketFormat m_WSFormat = EWebSocketFormat.JSON;
        public EWebSocketFormat WSFormat
        {
            get { return m_WSFormat; }
            set { m_WSFormat = value; }
        }

        protected string m_WSProto = "";
        public string WSProto
        {
            get { return m_WSProto; }
            set { m_WSProto = value; }
        }

        /// <summary>
        /// When true, messages too large for one packet are split: into multipart envelopes for
        /// versions 75/76 and into continuation frames for 7, 8 and 13. When false, Send_V76 throws
        /// for oversize messages and Send_V8 sends one frame of any size.
        /// </summary>
        protected bool m_UseMultiframe = true;
        public bool UseMultiframe
        {
            get { return m_UseMultiframe; }
            set { m_UseMultiframe = value; }
        }


        protected bool m_UseJsonIndents = false;
        public bool UseJsonIndents
        {
            get { return m_UseJsonIndents; }
            set { m_UseJsonIndents = value; }
        }

        protected bool m_UseJsonUhex = false;
        public bool UseJsonUhex
        {
            get { return m_UseJsonUhex; }
            set { m_UseJsonUhex = value; }
        }



        /// <summary>
        /// Receive side: each complete message is registered under its connection's Id, and the
        /// subscribed invoker RecvQueueFunc later parses and dispatches it.
        /// </summary>
        protected MethodInvokerObject m_RecvQueueInvoker;
        protected ThreadedSubscribedQueue m_RecvQueue;

        /// <summary>
        /// Send side has two modes. With queued send on, every outgoing message goes into the
        /// shared m_SendQueue; otherwise each connection is subscribed to m_SendQueueS under its
        /// Id. Both end in SendQueueFunc.
        /// </summary>
        protected MethodInvokerObject m_SendQueueInvoker;
        protected ThreadedQueue m_SendQueue;
        protected ThreadedSubscribedQueue m_SendQueueS;
        protected volatile bool m_UseQueuedSend = false;
        public bool UseQueuedSend
        {
            get { return m_UseQueuedSend; }
            // Switching modes empties the queue that will no longer be used: turning queued send
            // on drops pending per-connection messages and all subscriptions; turning it off drops
            // the shared queue's pending messages. Connections subscribe to m_SendQueueS only in
            // CreateConnection, and only while queued send is off.
            set 
            { 
                m_UseQueuedSend = value;
                if (value)
                {
                    m_SendQueueS.ClearQueue();
                    m_SendQueueS.UnsubscribeAll();
                }
                else
                {
                    m_SendQueue.ClearQueue();
                }
            }
        }

        /// <summary>
        /// Authentication template for handshakes. Each handshake works on GetCopy() of it, or on a
        /// fresh CHttpAuth when none is set, so the stored instance is never handed to a handshake
        /// directly.
        /// </summary>
        protected CHttpAuth m_AuthMode = null;
        public CHttpAuth AuthMode
        {
            get { return m_AuthMode; }
            set { m_AuthMode = value; }
        }






        /// <summary>
        /// OnConnectionEstablished fires at the end of CreateConnection, OnIncomingMessage for each
        /// parsed non-multipart message, OnConnectionLost from OnFinal, and OnTimer every ten
        /// seconds from Timer_Tick.
        /// </summary>
        public event IncomingWebSockMessageInvoker OnIncomingMessage;
        public event WebSockConnectionStateInvoker OnConnectionEstablished;
        public event WebSockConnectionStateInvoker OnConnectionLost;
        public event MethodInvokerSimple OnTimer;






        /// <summary>
        /// Builds defaults with FillInitInfo before Init, so log names, config prefix, thread
        /// limits and JSON options all get values.
        /// </summary>
        public WebSockProtocol()
        {
            InitInfo i = new InitInfo();
            FillInitInfo(i);
            Init(i);
        }

        /// <summary>
        /// Uses the given settings without filling defaults; see InitInfo for how unset values
        /// behave here.
        /// </summary>
        public WebSockProtocol(InitInfo initinfo)
        {
            Init(initinfo);
        }

        /// <summary>
        /// Fills only fields still at their "unset" value. Thread limits come from app settings
        /// WebSockSend_ThreadCountLimit and WebSockRecv_ThreadCountLimit, falling back to 20 when
        /// the setting is absent or unparsable; JSON options inherit ParserJSON's global flags.
        /// </summary>
        private void FillInitInfo(InitInfo initinfo)
        {
            if (String.IsNullOrEmpty(initinfo.LoggedProto))
            {
                initinfo.LoggedProto = "(websockp)";
            }

            if (String.IsNullOrEmpty(initinfo.ConfigS))
            {
                initinfo.ConfigS = "WSTCP";
            }

            if (String.IsNullOrEmpty(initinfo.SendQueueLogInfo))
            {
                initinfo.SendQueueLogInfo = "WebSockProtoS";
            }

            if (String.IsNullOrEmpty(initinfo.RecvQueueLogInfo))
            {
                initinfo.RecvQueueLogInfo = "WebSockProtoR";
            }

            if (initinfo.MaxThreadCountSend < 0)
            {
                initinfo.MaxThreadCountSend = Utils.IsNullInt(AppConfiguration.AppSettings["WebSockSend_ThreadCountLimit"], 20);
            }

            if (initinfo.MaxThreadCountRecv < 0)
            {
                initinfo.MaxThreadCountRecv = Utils.IsNullInt(AppConfiguration.AppSettings["WebSockRecv_ThreadCountLimit"], 20);
            }

            // TLS defaults to off; Init treats only values above zero as on.
            if (initinfo.UseTls < 0)
            {
                initinfo.UseTls = 0;
            }

            if (initinfo.UseJsonIndents < 0)
            {
                initinfo.UseJsonIndents = ParserJSON.UseIndents ? 1 : 0;
            }

            if (initinfo.UseUnicodeEscape < 0)
            {
                initinfo.UseUnicodeEscape = ParserJSON.UseUnicodeEscape ? 1 : 0;
            }

        }

        /// <summary>
        /// Wires up handlers, the timer and the three queues. The order matters only in that the
        /// queues and h_Query must exist before any listener or connection uses them, which is why
        /// this runs from both constructors.
        /// </summary>
        private void Init(InitInfo init)
        {
            m_LoggedProto = init.LoggedProto;
            m_ConfigS = init.ConfigS;

            UseTls = (init.UseTls > 0);

            // The same delegate instance is used to link and unlink web server listeners, so
            // UnlinkWebSocket can match what LinkWebSocket registered.
            h_Query = new WebConnectionQueryInvoker(wsl_OnWebHttpConnection);
            m_Listeners = new List<WebServerListener>();


            // Registers Timer_Tick every 10 000 ms, keyed by this instance; the finalizer stops it
            // by the same key.
            MethodInvokerSimple ti = new MethodInvokerSimple(Timer_Tick);
            GlobalTimer.StartTimer(this, 10 * 1000, ti, false);


            m_SendQueueInvoker = new MethodInvokerObject(SendQueueFunc);
            m_SendQueue = new ThreadedQueue(m_SendQueueInvoker);
            m_SendQueue.SetLogInfo(init.SendQueueLogInfo, "", false);

            // The per-connection send queue is built with its thread limit and true as second
            // argument, the receive queue with false; their meaning lives in
            // ThreadedSubscribedQueue.
            m_SendQueueS = new ThreadedSubscribedQueue(init.MaxThreadCountSend, true);
            m_SendQueueS.SetLogInfo(init.SendQueueLogInfo, "", false);
    
            m_RecvQueueInvoker = new MethodInvokerObject(RecvQueueFunc);
            m_RecvQueue = new ThreadedSubscribedQueue(init.MaxThreadCountRecv, false);
            m_RecvQueue.SetLogInfo(init.RecvQueueLogInfo, "", false);

            m_UseJsonIndents = (init.UseJsonIndents > 0);
            m_UseJsonUhex = (init.UseUnicodeEscape > 0);

        }




        /// <summary>
        /// Stops the ten-second timer registered in Init.
        /// </summary>
        ~WebSockProtocol()
        {
            GlobalTimer.StopTimer(this);
        }



#region Listener functions

        /// <summary>
        /// Web server listeners that forward WebSocket upgrade requests to wsl_OnWebHttpConnection;
        /// also consulted for TLS redirects and for banning.
        /// </summary>
        private List<WebServerListener> m_Listeners = null;

        /// <summary>
        /// Set together through SetupWebServerMode. When the mode is HttpsWss, plain connections
        /// are redirected to TLS; m_CurrentTlsPorts is a space, comma or semicolon separated list
        /// whose first entry is the fallback redirect port. m_CurrentRedirectThrough301 selects
        /// whether the handshake context does a 301 redirect instead of the in-band redirect
        /// message.
        /// </summary>
        private EWebServerMode m_CurrentWebServerMode = EWebServerMode.None;
        private bool m_CurrentRedirectThrough301 = false;
        private string m_CurrentTlsPorts = "";

        /// <summary>
        /// Adding the same listener twice is ignored, so the handler is linked only once per
        /// listener.
        /// </summary>
        public void LinkToWebServerListener(WebServerListener wsl)
        {
            if (!m_Listeners.Contains(wsl))
            {
                wsl.LinkWebSocket(h_Query);
                m_Listeners.Add(wsl);
            }
        }
        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries not yet checked; removes every
        /// occurrence.
        /// </summary>
        public void UnlinkWebServerListener(WebServerListener wsl)
        {
            for (int fi = m_Listeners.Count - 1; fi >= 0; fi--)
            {
                if (m_Listeners[fi] == wsl)
                {
                    m_Listeners[fi].UnlinkWebSocket(h_Query);
                    m_Listeners.RemoveAt(fi);
                }
            }
        }
        /// <summary>
        /// Unlinks each listener first, then empties the list.
        /// </summary>
        public void UnlinkAllWebServerListeners()
        {
            for (int fi = 0; fi < m_Listeners.Count; fi++)
            {
                m_Listeners[fi].UnlinkWebSocket(h_Query);
            }
            m_Listeners.Clear();
        }

        public void SetupWebServerMode(EWebServerMode mode, string tlsPorts)
        {
            m_CurrentWebServerMode = mode;
            m_CurrentTlsPorts = tlsPorts;
        }

        /// <summary>
        /// Можно вызывать в функции OnConnectionLost из обработчика. Возвращает слушающий порт и слушающий хни-сок
        /// </summary>
        /// <returns></returns>
        public WebServerListener GetActiveListener()
        {
            // Picks the best listener by priority: started beats not started, then accepting beats
            // not accepting, then TLS beats plain. Ties keep the earlier one. Example: [A stopped,
            // B started accepting plain, C started accepting TLS] gives A, then B, then C. With an
            // empty list the result is null.
            WebServerListener currener = null;
            for (int fi = 0; fi < m_Listeners.Count; fi++)
            {
                WebServerListener curwsl = m_Listeners[fi];
                int fportc = curwsl.LocalPort;
                bool faccc = curwsl.IsAccepting;
                bool fstac = curwsl.IsStarted;
                bool fHTTPS = curwsl.UseTls;

                if (currener == null)
                {
                    currener = curwsl;
                }
                else if (curwsl.IsStarted)
                {
                    if (!currener.IsStarted)
                    {
                        currener = curwsl;
                    }
                    else if (curwsl.IsAccepting) // живые порты - приоритет
                    {
                        if ( !currener.IsAccepting )
                        {
                            currener = curwsl;
                        }
                        else if (curwsl.UseTls && !currener.UseTls)
                        {
                            currener = curwsl;
                        }
                    }
                }
            }
            return currener;
        }

        /// <summary>
        /// Delegate registered on web server listeners; created once in Init.
        /// </summary>
        private WebConnectionQueryInvoker h_Query;
        /// <summary>
        /// Entry point for upgrade requests coming through a web server listener. It differs from
        /// TcpConnectionFunc only in packing the already-read HTTP header, content and TCP object
        /// into a SockListenerContext, which HandshakeAsServer uses as the received request.
        /// </summary>
        private void wsl_OnWebHttpConnection(WebServerListener sender, ISocketLike isock, TcpHeaderInfo hinfo1, CHttpContent rcvcontent1, TcpConnection tcp)
        {
            object handlerobj = m_QueryHandlerObject;
            ITcpConnectionFabrique fabrique = (m_QueryHandlerObject as ITcpConnectionFabrique);
            if (fabrique != null)
            {
                // A factory handler is asked for a per-socket object using the native handle and
                // remote endpoint.
                int handle = isock.Handle.ToInt32();
                handlerobj = fabrique.CreateObject(handle, isock.RemoteEndPoint as IPEndPoint);
            }
            SockListenerContext stateobj = new SockListenerContext(hinfo1, rcvcontent1, tcp);
            CBinaryTcpConnection conn = StartHandleConnection(isock, false, null, handlerobj, stateobj);
            // A null connection means the handshake failed or the connection was redirected; a
            // handler created for it is disposed here because nothing else holds it.
            if (conn == null)
            {
                if (handlerobj is IDisposable)
                {
                    (handlerobj as IDisposable).Dispose();
                }
            }
        }

        /// <summary>
        /// Applies the ban in the base class and on every listener. The result is true if any
        /// listener reported true; the base call's return value does not enter it.
        /// </summary>
        public override bool Ban(IPAddress remote)
        {
            base.Ban(remote);
            bool result = false;
            for (int li = 0; li < m_Listeners.Count; li++)
            {
                result |= m_Listeners[li].Ban(remote);
            }

            return result;
        }

        /// <summary>
        /// Mirror of Ban: lifts the ban in the base class and on each listener, returning true if
        /// any listener reported true.
        /// </summary>
        public override bool Unban(IPAddress remote)
        {
            base.Unban(remote);
            bool result = false;
            for (int li = 0; li < m_Listeners.Count; li++)
            {
                result |= m_Listeners[li].Unban(remote);
            }

            return result;
        }

#endregion


        /// <summary>
        /// Runs the client side of the handshake with a 10 000 ms timeout. Versions 7, 8 and 13
        /// share Sock_WebSock_Init3 and differ only in the version string sent; any other m_WSVer
        /// value leaves the result false.
        /// </summary>
        protected bool HandshakeAsClient(ISocketLike isock, CHttpConnectionInfo hconn)
        {
            bool hsresult = false;

            CHttpAuth authm = m_AuthMode != null ? m_AuthMode.GetCopy() : new CHttpAuth();
            
            switch (m_WSVer)
            {
            case EWebSocketProtoVersion.v75:
                hsresult = m_TCP.Sock_WebSock_Init1(isock, hconn, 10000, m_WSProto, authm);
                break;
            case EWebSocketProtoVersion.v76:
                hsresult = m_TCP.Sock_WebSock_Init2(isock, hconn, 10000, m_WSProto, authm);
                break;
            case EWebSocketProtoVersion.v7:
                hsresult = m_TCP.Sock_WebSock_Init3(isock, hconn, 10000, m_WSProto, authm, "7");
                break;
            case EWebSocketProtoVersion.v8:
                hsresult = m_TCP.Sock_WebSock_Init3(isock, hconn, 10000, m_WSProto, authm, "8");
                break;
            case EWebSocketProtoVersion.v13rfc:
                hsresult = m_TCP.Sock_WebSock_Init3(isock, hconn, 10000, m_WSProto, authm, "13");
                break;
            }

            return hsresult;
        }


        /// <summary>
        /// Runs the server side of the handshake and reports back through the ref parameters the
        /// negotiated version string, the subprotocol and, when a TLS redirect was prepared, the
        /// redirect location. Returns false when the handshake fails, including after too many
        /// repeat requests.
        /// </summary>
        protected virtual bool HandshakeAsServer(ISocketLike isock, object stateobj, ref string wsver, ref string proto, ref string redirectlocation)
        {
            // stateobj is a SockListenerContext only for connections from a web server listener;
            // for plain TCP connections it is null and the handshake reads the request from the
            // socket itself.
            SockListenerContext sockctx = (stateobj as SockListenerContext);

            bool hsresult = false;

            string[] auths = null;
            CHttpAuth authm = m_AuthMode != null ? m_AuthMode.GetCopy() : new CHttpAuth();

            CWebSocketServerHandshakeContext hscontext = new CWebSocketServerHandshakeContext(authm, auths, wsver, proto);

            if (sockctx != null)
            {
                hscontext.ReceivedHeaders = sockctx.HeaderInfo.Headers;
                hscontext.ReceivedContent = sockctx.Content;
            }

            bool needredirecttotls = false;

            WebServerListener wsl;

            // A TLS redirect is prepared only when listeners exist, the web server mode is
            // HttpsWss and this socket is not already TLS.
            if (m_Listeners.Count > 0 && // have listeners
                m_CurrentWebServerMode == EWebServerMode.HttpsWss && // really seeting up https mode
                !isock.IsTls // only if now not is ssl stream
                )
            {
                needredirecttotls = true;
                hscontext.IsRedirectToTls = true;
                hscontext.RedirectThrough301Moved = m_CurrentRedirectThrough301;

                // Prefers the port of the active listener when it is TLS and accepting. Otherwise
                // the first configured TLS port is used: "443, 8443" trims and splits into ["443",
                // "", "8443"], giving "443".
                wsl = GetActiveListener();
                if (wsl != null && wsl.UseTls && wsl.IsAccepting)
                {
                    hscontext.RedirectTlsPort = wsl.LocalPort.ToString();
                }
                else
                {
                    // если все-таки нет слушателей, которые щас работают - уже не исправить 
                    // возьмем первый из настроенных портов https
                    hscontext.RedirectTlsPort = m_CurrentTlsPorts.Trim().Split(new char[] { ' ', ',', ';' })[0];
                }

            }

            // Waits up to 10 seconds for the client's request and answers it; the context returns
            // the negotiated subprotocol and version.
            hsresult = m_TCP.Sock_WebSock_WaitForInit(isock, 10 * 1000, hscontext);

            proto = hscontext.Proto;
            wsver = hscontext.WebSocketVersion;
            if (needredirecttotls)
            {
                redirectlocation = hscontext.RedirectLocation;
            }

            // A version of "repeathandshake" asks for another handshake round on the same socket
            // with a fresh context. The counter check allows four retries: after the fifth failed
            // check the socket is closed gracefully and the false result is returned.
            int repeatcount = 0;
            while (!hsresult && wsver == "repeathandshake")
            {
                if (repeatcount++ > 3)
                {
                    m_TCP.SocketGracefulClosing1(isock);
                    break;
                }

                hscontext = new CWebSocketServerHandshakeContext(authm, auths, wsver, proto);

                hsresult = m_TCP.Sock_WebSock_WaitForInit(isock, 10 * 1000, hscontext);
                proto = hscontext.Proto;
                wsver = hscontext.WebSocketVersion;
            }



            return hsresult;
        }


        /// <summary>
        /// Returns false for every header; WebSocket framing is parsed by Read rather than by the
        /// base class's header and body mechanism.
        /// </summary>
        protected override bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize)
        {
            return false;
        }

        /// <summary>
        /// Both packet callbacks are left empty because complete messages are delivered through
        /// OnReadNewMessage instead.
        /// </summary>
        protected override void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
        {

        }

        protected override void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
        {

        }


        /// <summary>
        /// Entry point for connections from a plain TCP listener; no HTTP request has been read
        /// yet, so null state is passed and HandshakeAsServer reads it from the socket.
        /// </summary>
        protected override void TcpConnectionFunc(TcpSocketListener sender, ISocketLike isock)
        {
            object handlerobj = m_QueryHandlerObject;
            ITcpConnectionFabrique fabrique = (m_QueryHandlerObject as ITcpConnectionFabrique);
            if (fabrique != null)
            {
                int handle = isock.Handle.ToInt32();
                handlerobj = fabrique.CreateObject(handle, isock.RemoteEndPoint as IPEndPoint);
            }

            CBinaryTcpConnection conn = StartHandleConnection(isock, false, null, handlerobj, null);
            if (conn == null)
            {
                if (handlerobj is IDisposable)
                {
                    (handlerobj as IDisposable).Dispose();
                }
            }
        }


        /// <summary>
        /// Builds the connection object and runs the handshake. For outgoing connections
        /// (myconnection true) it uses this instance's version, protocol and format. For accepted
        /// ones it derives them from the server handshake and may answer with an in-band TLS
        /// redirect. Returns null when the handshake fails or a redirect was sent.
        /// </summary>
        protected override CBinaryTcpConnection CreateConnection(ISocketLike isock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler, object stateobj)
        {


            CWebSockConnection wsc = new CWebSockConnection();
            wsc.QueryObject = queryhandler;
            wsc.ProtoManager = this;
            wsc.RemoteEP = isock.RemoteEndPoint as IPEndPoint;
            // LastMessageTick starts at creation so inactivity is measured from here until the
            // first message arrives.
            wsc.LastMessageTick = (uint)Environment.TickCount;

            wsc.UnderlyingSocket = isock;
            wsc.endpointr = isock.RemoteEndPoint as IPEndPoint;
            wsc.endpointl = isock.LocalEndPoint as IPEndPoint;
            wsc.handle = isock.Handle.ToInt32();

            wsc.IsMyConnection = myconnection;

            // Each logging flag is on only when not silent and the app setting "<ConfigS>_<flag>"
            // equals "1"; with ConfigS "WSTCP", debug logging reads WSTCP_LogDebug.
            wsc.LogPerformExceptions = !m_Silent && (AppConfiguration.AppSettings[String.Format("{0}_LogPerformExceptions", m_ConfigS)]) == "1";
            wsc.LogTransport = !m_Silent && (AppConfiguration.AppSettings[String.Format("{0}_LogTransport", m_ConfigS)]) == "1";
            wsc.LogTransportErrors = !m_Silent && (AppConfiguration.AppSettings[String.Format("{0}_LogTransportErrors", m_ConfigS)]) == "1";
            wsc.LogDebug = !m_Silent && (AppConfiguration.AppSettings[String.Format("{0}_LogDebug", m_ConfigS)]) == "1";
           

            

            if (myconnection)
            {
                if (!HandshakeAsClient(isock, hconn))
                {
                    return null;
                }

                wsc.WSProto = m_WSProto;
                wsc.WSVer = m_WSVer;
                wsc.WSFormat = m_WSFormat;
                wsc.WSProtoVer = 0;
                wsc.Started = true;
            }
            else
            {
                // Filled by HandshakeAsServer; redirectlocation stays empty unless a TLS redirect
                // was prepared.
                string wsver = "";
                string proto = "";
                string redirectlocation = "";

                if (!HandshakeAsServer(isock, stateobj, ref wsver, ref proto, ref redirectlocation))
                {
                    return null;
                }

                string format = "";


                // The format comes from the subprotocol name, case-insensitively: "chat.JSON"
                // gives json, "app-xml" gives xml, and an empty or unrecognized name falls back to
                // json. A name containing both matches json first.
                if (String.IsNullOrWhiteSpace(proto))
                {
                    format = "json";
                }
                else if (proto.ToLower().IndexOf("json") >= 0)
                {
                    format = "json";
                }
                else if (proto.ToLower().IndexOf("xml") >= 0)
                {
                    format = "xml";
                }
                else
                {
                    format = "json";
                }

                // Maps the handshake's version string to the enum; any other string leaves WSVer
                // at the value the connection object already had.
                switch (wsver)
                {
                case "75":
                    wsc.WSVer = EWebSocketProtoVersion.v75;
                    break;
                case "76":
                    wsc.WSVer = EWebSocketProtoVersion.v76;
                    break;
                case "07":
                    wsc.WSVer = EWebSocketProtoVersion.v7;
                    break;
                case "08":
                    wsc.WSVer = EWebSocketProtoVersion.v8;
                    break;
                case "13":
                    wsc.WSVer = EWebSocketProtoVersion.v13rfc;
                    break;
                }

                wsc.WSProto = proto;
                wsc.WSProtoVer = 0;

                switch (format)
                {
                case "json":
                    wsc.WSFormat = EWebSocketFormat.JSON;
                    break;
                case "xml":
                    wsc.WSFormat = EWebSocketFormat.XML;
                    break;
                }

                wsc.Started = true;

                // The in-band redirect repeats the conditions from HandshakeAsServer and runs only
                // when the 301 option is off; with it on, the option was handed to the handshake
                // context instead.
                if (redirectlocation != "" && // если нужно заредиректить, и ... 
                    !m_CurrentRedirectThrough301 && // not to ignore redirect
                    m_Listeners.Count > 0 && // have listeners
                    m_CurrentWebServerMode == EWebServerMode.HttpsWss && // really seeting up https mode
                    !isock.IsTls // only if now not is ssl stream
                    ) 
                {
                    // Sends ["websocketredirect", {"location": ...}] in the connection's format,
                    // waits 500 ms, closes gracefully and returns null so no queues are
                    // subscribed.
                    ArrayList ar = new ArrayList();
                    Hashtable data = new Hashtable();

                    ar.Add("websocketredirect");
                    ar.Add(data);
                    data["location"] = redirectlocation;

                    Thread.Sleep(30);

                    // With an empty Id, SendMessage skips the per-connection queue (it has no
                    // subscription yet) and writes immediately, unless queued send is on.
                    wsc.Id = Guid.Empty;

                    Send(ar, wsc);
                    Thread.Sleep(500);

                    m_TCP.SocketGracefulClosing1(isock);

                    return null;
                }
            }

            // Subscriptions are keyed by Id and must exist before messages arrive, because
            // OnReadNewMessage and the send paths register messages under that Id.
            m_RecvQueue.Subscribe(wsc.Id, m_RecvQueueInvoker);

            if (!m_UseQueuedSend)
            {
                m_SendQueueS.Subscribe(wsc.Id, m_SendQueueInvoker);
            }

            // Fires after the queues are ready, so a handler may send on the new connection
            // straight away.
            if (OnConnectionEstablished != null)
            {
                OnConnectionEstablished(wsc);
            }

            return wsc;
        }


        /// <summary>
        /// Marks the connection stopped before base cleanup so SendMessage and SendDirect in queued
        /// mode refuse new sends, then runs OnFinal on a separate thread.
        /// </summary>
        protected override void SockFinal(ISocketLike isock, CBinaryTcpConnection conn, TcpConnection tcp, ArrayList socksXX, Hashtable connsXX, Hashtable datasXX)
        {
            CWebSockConnection wsc = (conn as CWebSockConnection);
            wsc.Started = false;

            base.SockFinal(isock, conn, tcp, socksXX, connsXX, datasXX);

            ResourceCounter.StartThread(new CommonHandler(OnFinal), new object[] { conn });
        }

        /// <summary>
        /// Same shutdown sequence as SockFinal, for the single-reader thread's exit.
        /// </summary>
        protected override void SockSingleReaderThreadFinal(CBinaryTcpConnection conn, object threadinfo)
        {
            CWebSockConnection wsc = (conn as CWebSockConnection);
            wsc.Started = false;

            base.SockSingleReaderThreadFinal(conn, threadinfo);

            ResourceCounter.StartThread(new CommonHandler(OnFinal), new object[] { conn });
        }


        /// <summary>
        /// Final cleanup for one connection. OnConnectionLost is raised before the queue
        /// subscriptions are removed, and per-connection state is cleared first.
        /// </summary>
        private void OnFinal(object[] param)
        {
            CWebSockConnection wsc = param[0] as CWebSockConnection;
            // The shared send queue is emptied only when no connections remain, since it holds
            // messages for all connections.
            if (m_UseQueuedSend)
            {
                if (m_Connections.Count == 0)
                {
                    m_SendQueue.ClearQueue();
                }
            }
            // Multipart collectors are guarded by their SyncRoot elsewhere too, so the clear takes
            // the same lock; fragment buffers are dropped as well.
            lock (wsc.MultipartCollectors.SyncRoot)
            {
                wsc.MultipartCollectors.Clear();
            }
            wsc.FragmentedMessage.Clear();

            if (OnConnectionLost != null)
            {
                OnConnectionLost(wsc);
            }

            m_RecvQueue.Unsubscribe(wsc.Id);

            if (!m_UseQueuedSend)
            {
                m_SendQueueS.Unsubscribe(wsc.Id);
            }
        }


        /// <summary>
        /// The single-reader path has no caller statistics, so a throwaway CReadStat is used.
        /// </summary>
        protected override EReadResult ReadSockFuncSingle(ISocketLike isock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue)
        {
            CReadStat stat = new CReadStat();
            return Read(isock, conn, threadinfo, dqueue, stat);
        }

        protected override EReadResult ReadSockFuncMulti(ISocketLike isock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
        {
            return Read(isock, conn, threadinfo, dqueue, stat);
        }

        /// <summary>
        /// Reads what the socket reports as available and hands it to the parser for the
        /// connection's framing version.
        /// </summary>
        protected EReadResult Read(ISocketLike isock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
        {
            int available = isock.Available;

            byte[] bytes = new byte[available];
            int actread = isock.Receive(ref bytes, 0, available, System.Net.Sockets.SocketFlags.None);

            stat.readbytes += (uint)actread;

            // Zero bytes read returns EReadResult.Return to the caller instead of parsing.
            if (actread == 0)
            {
                if (m_LogDebug)
                {
                    TcpLog.Write("@<--- 0 received");
                }
                return EReadResult.Return;
            }

            if (m_LogDebug) TcpLog.Write(String.Format("## read {0} bytes, available {1}", actread, available));

            CWebSockConnection wconn = (conn as CWebSockConnection);

            // Versions 75 and 76 use delimited framing; 7, 8 and 13 use length-prefixed frames. An
            // unknown version returns None without parsing.
            switch (wconn.WSVer)
            {
            case EWebSocketProtoVersion.v75:
            case EWebSocketProtoVersion.v76:
                return Read_V76(bytes, actread, wconn, dqueue, stat);
            case EWebSocketProtoVersion.v7:
            case EWebSocketProtoVersion.v8:
            case EWebSocketProtoVersion.v13rfc:
                return Read_V8(bytes, actread, wconn, dqueue, stat);
            }

            return EReadResult.None;
        }

        /// <summary>
        /// Parses 0x00 … 0xFF delimited messages, carrying incomplete data across reads in dqueue
        /// as CPartialData chunks and counting buffered bytes in internal_CurrentDataLen. Example
        /// in one read: 00 68 69 FF gives startpack 0, endpack 3 and a two-byte message "hi". Split
        /// over reads: 00 61 62 saves "ab"; the next read 63 FF joins it to "abc".
        /// </summary>
        private EReadResult Read_V76(byte[] bytes, int readlen, CWebSockConnection conn, Queue dqueue, CReadStat stat)
        {
            int startpack = -1;
            int endpack = -1;
            int lastbyte = -1;

            for (int bi = 0; bi < readlen; bi++)
            {
                switch (bytes[bi])
                {
                // A start byte discards any buffered partial data, so a new message always begins
                // clean.
                case 0x00:
                    startpack = bi;
                    dqueue.Clear();
                    conn.internal_CurrentDataLen = 0;
                    break;

                case 0xFF:
                    {
                        endpack = bi;
                        lastbyte = bi;

                        byte[] pdata = null;

                        // Start and end in the same read: the payload is the bytes strictly
                        // between them, size endpack − startpack − 1.
                        if (startpack >= 0)
                        {
                            int actualsize = (endpack - startpack) - 1;
                            pdata = new byte[actualsize];
                            Array.Copy(bytes, startpack + 1, pdata, 0, actualsize);
                            dqueue.Clear();
                            conn.internal_CurrentDataLen = 0;
                        }
                        else if (dqueue.Count > 0)
                        {
                            // End without a start in this read: the message is all buffered chunks
                            // in order followed by the bytes before the 0xFF.
                            pdata = new byte[conn.internal_CurrentDataLen + endpack];
                            int ctridx = 0;

                            for (var qi = dqueue.Count; 0 < qi--; )
                            {
                                var pd = dqueue.Dequeue() as CPartialData;
                                conn.internal_CurrentDataLen -= pd.data.Length;

                                byte[] b = pd.data;
                                int blen = b.Length;
                                Array.Copy(b, 0, pdata, ctridx, blen);

                                ctridx += blen;
                            }

                            Array.Copy(bytes, 0, pdata, ctridx, endpack);
                        }

                        // Counts every end byte as a packet, even when there was nothing to
                        // deliver.
                        stat.readpackets++;

                        dqueue.Clear();
                        conn.internal_CurrentDataLen = 0;
                        startpack = -1;
                        endpack = -1;

                        if (pdata != null)
                        {
                            OnReadNewMessage(conn, pdata);
                        }
                    }
                    break;
                }
            }

            // Saves leftover data when a start byte was seen without its end, or when no end byte
            // appeared in this read at all.
            if (startpack != -1 || lastbyte == -1)
            {
                if (m_LogDebug) TcpLog.Write(String.Format("** found is partial. {0} bytes saved", readlen - startpack - 1));

                // With no start byte in this read the whole buffer is a middle piece and is queued
                // as is; otherwise only the bytes after the start byte are kept.
                if (startpack == -1 && bytes.Length == readlen)
                {
                    dqueue.Enqueue(new CPartialData(bytes));
                    conn.internal_CurrentDataLen += bytes.Length;
                }
                else
                {
                    int nlen = readlen - startpack - 1;
                    byte[] b = new byte[nlen];
                    Array.Copy(bytes, startpack + 1, b, 0, nlen);

                    dqueue.Enqueue(new CPartialData(b));
                    conn.internal_CurrentDataLen += nlen;
                }
            }

            return EReadResult.None;
        }

        /// <summary>
        /// Parses length-prefixed frames. All unparsed bytes are kept in one CPartialData at the
        /// head of dqueue, new reads are appended to it, and the loop consumes whole frames from
        /// its front until too few bytes remain. Example frame 81 85 + 4 mask bytes + 5 payload
        /// bytes: FIN set, text opcode, masked, length 5, so onlyHeadSize ends at 6 and minHeadSize
        /// at 11.
        /// </summary>
        private EReadResult Read_V8(byte[] ibytes, int readlen, CWebSockConnection conn, Queue dqueue, CReadStat stat)
        {
            if (readlen == 0) return EReadResult.None;

            // Trims the read buffer to the bytes actually received before appending.
            var bytes = ibytes;
            if (readlen < bytes.Length)
            {
                byte[] ab = new byte[readlen];
                Array.Copy(bytes, 0, ab, 0, readlen);

                bytes = ab;
            }


            if (dqueue.Count > 0)
            {
                CPartialData pd = dqueue.Peek() as CPartialData;
                byte[] b1 = pd.data;

                byte[] b = new byte[b1.Length + bytes.Length];
                Array.Copy(b1, 0, b, 0, b1.Length);
                Array.Copy(bytes, 0, b, b1.Length, bytes.Length);

                pd.data = b;
                conn.internal_CurrentDataLen += bytes.Length;
            }
            else
            {
                dqueue.Enqueue(new CPartialData(bytes));
                conn.internal_CurrentDataLen += bytes.Length;
            }

            while (true)
            {
                if (dqueue.Count == 0)
                {
                    return EReadResult.None;
                }

                // Each pass re-reads the head buffer because the previous frame's bytes were cut
                // off it.
                CPartialData pp = dqueue.Peek() as CPartialData;
                bytes = pp.data;

                bool hasCloseError = false;

                int minHeadSize = 2;
                int onlyHeadSize = 2;

                if (bytes.Length < minHeadSize)
                {
                    return EReadResult.None;
                }

                // Splits the first two bytes into FIN, reserved bits, opcode, mask flag and the
                // 7-bit length code.
                int b1 = bytes[0];
                int b2 = bytes[1];

                int opFIN = b1 & 0x80;
                int opRSV = b1 & 0x70;
                int opCODE = b1 & 0x0F;
                int opMASK = b2 & 0x80;
                int opPAYLOAD = b2 & 0x7F;

                // Non-zero reserved bits or an opcode outside data, continuation, close, ping and
                // pong close the connection.
                if (opRSV > 0) hasCloseError = true;

                switch (opCODE)
                {
                case 0x0: // data part of fragmented message
                case 0x1: // text frame
                case 0x2: // binary frame
                case 0x8: // close frame
                    break;

                case 0x9: // ping
                case 0xA: // pong
                    break;

                default:
                    hasCloseError = true;
                    break;
                }

                if (hasCloseError)
                {
                    CloseSocketOnError(conn);
                    return EReadResult.None;
                }

                // minHeadSize grows to the full frame size in steps, while onlyHeadSize is the
                // offset where the payload starts. Length codes 126 and 127 mean a 2- or 8-byte
                // extended length follows; smaller codes are the payload length itself.
                switch (opPAYLOAD)
                {
                case 126:
                    minHeadSize += 2;
                    onlyHeadSize += 2;
                    break;

                case 127:
                    minHeadSize += 8;
                    onlyHeadSize += 8;
                    break;

                default:
                    minHeadSize += opPAYLOAD;
                    break;
                }

                if (opMASK > 0)
                {
                    minHeadSize += 4;
                }


                // Returning None here leaves the buffer untouched, so parsing resumes on the next
                // read once more bytes arrive.
                if (bytes.Length < minHeadSize)
                {
                    return EReadResult.None;
                }

                // The mask key is read as Int32 and turned back into bytes with GetBytes later,
                // which restores the wire byte order on the same machine.
                int maskkey = 0;
                if (opMASK > 0)
                {
                    maskkey = BitConverter.ToInt32(bytes, onlyHeadSize);
                    onlyHeadSize += 4;
                }

                Int64 paysize = 0;
                switch (opPAYLOAD)
                {
                case 126:
                    {
                        byte[] ukey = new byte[2];
                        Array.Copy(bytes, 2, ukey, 0, 2);
                        // Extended lengths are big-endian on the wire and are byte-reversed on
                        // little-endian machines before conversion. Example: 01 2C becomes 300.
                        if (BitConverter.IsLittleEndian)
                        {
                            byte by = ukey[0];
                            ukey[0] = ukey[1];
                            ukey[1] = by;
                        }

                        paysize = BitConverter.ToUInt16(ukey, 0);
                        minHeadSize += (int)paysize;
                    }
                    break;
                case 127:
                    {
                        byte[] ukey = new byte[8];
                        Array.Copy(bytes, 2, ukey, 0, 8);
                        if (BitConverter.IsLittleEndian)
                        {
                            for (int ai = 0; ai < 8 / 2; ai++)
                            {
                                byte by = ukey[ai];
                                ukey[ai] = ukey[7 - ai];
                                ukey[7 - ai] = by;
                            }
                        }

                        paysize = BitConverter.ToInt64(ukey, 0);
                        minHeadSize += (int)paysize;
                    }
                    break;

                default:
                    paysize = opPAYLOAD;
                    break;
                }

                // A negative 64-bit length or one that would not fit in an int together with the
                // header closes the connection.
                if (paysize > Int32.MaxValue - onlyHeadSize || paysize < 0)
                {
                    CloseSocketOnError(conn);
                    return EReadResult.None;
                }


                if (bytes.Length < minHeadSize)
                {
                    return EReadResult.None;
                }

                // A frame filling the buffer exactly removes the entry; otherwise the remaining
                // bytes become the new head buffer and the byte count drops by the frame size.
                if (bytes.Length == minHeadSize)
                {
                    dqueue.Dequeue();
                    conn.internal_CurrentDataLen -= pp.data.Length;
                }
                else
                {
                    byte[] dataleft = new byte[bytes.Length - minHeadSize];
                    Array.Copy(bytes, minHeadSize, dataleft, 0, dataleft.Length);
                    pp.data = dataleft;
                    conn.internal_CurrentDataLen -= minHeadSize;
                }
                byte[] pdata = new byte[paysize];
                Array.Copy(bytes, onlyHeadSize, pdata, 0, (int)paysize);

                // On accepted connections an unmasked frame closes the connection; frames on our
                // own outgoing connections may be unmasked.
                if (!conn.IsMyConnection && opMASK == 0)
                {
                    CloseSocketOnError(conn);
                    return EReadResult.None;
                }

                // Unmasks by XOR with the key bytes in rotation: payload byte i uses key byte i %
                // 4.
                if (opMASK > 0)
                {
                    byte[] mb = BitConverter.GetBytes(maskkey);

                    for (int fi = 0; fi < pdata.Length; fi++)
                    {
                        pdata[fi] = (byte)(pdata[fi] ^ mb[fi % 4]);
                    }
                }


                // Four cases from FIN and opcode: a final non-continuation frame is complete; a
                // non-final one starts a new fragment list; a non-final continuation appends; a
                // final continuation appends and joins all fragments. The joined message keeps
                // opcode 0, so it reaches the default case below and is delivered as a message.
                if (opFIN > 0 && opCODE != 0x0) // одиночный фрейм, или последний в серии фрагментированного сообщения
                {
                    // дата сет полностью - обработаем
                }
                else if (opFIN == 0 && opCODE != 0x0) // первый фрейм серии фрагментированного сообщения
                {
                    // Starting a new fragmented message discards any fragments left from an
                    // unfinished one.
                    conn.FragmentedMessage.Clear();
                    conn.FragmentedMessage.Add(pdata);
                    continue; // это не полностью данные - продолжим
                }
                else if (opFIN == 0 && opCODE == 0x0) // фрагмент серии фрагментированного сообщения
                {
                    conn.FragmentedMessage.Add(pdata);
                    continue; // это не полностью данные - продолжим
                }
                else if (opFIN > 0 && opCODE == 0x0) // последний фрагмент серии фрагментированного сообщения
                {
                    // Joins fragments in arrival order: sizes are summed first, then each is
                    // copied to its offset. Example: 500, 500 and 200 bytes give one 1200-byte
                    // message.
                    conn.FragmentedMessage.Add(pdata);

                    int msize = 0;
                    for (int fi = 0; fi < conn.FragmentedMessage.Count; fi++)
                    {
                        byte[] bb = conn.FragmentedMessage[fi] as byte[];
                        msize += bb.Length;
                    }

                    pdata = new byte[msize];
                    int cidx = 0;
                    for (int fi = 0; fi < conn.FragmentedMessage.Count; fi++)
                    {
                        byte[] bb = conn.FragmentedMessage[fi] as byte[];
                        Array.Copy(bb, 0, pdata, cidx, bb.Length);
                        cidx += bb.Length;
                    }
                    conn.FragmentedMessage.Clear();
                }

                switch (opCODE)
                {
                case 0x8: // close
                    // A close frame shuts the socket down and stops parsing; bytes after it in the
                    // buffer are not processed.
                    m_TCP.SendShutdown(conn.UnderlyingSocket);
                    return EReadResult.None;

                case 0x9: // ping
                    {
                        // Answers a ping with a final pong carrying the same payload; the string
                        // form is only used for logging. If the pong cannot be sent the connection
                        // is closed.
                        string pong = Encoding.Default.GetString(pdata);
                        if (!Send_V8(0xA, true, pdata, pong, conn))
                        {
                            CloseSocketOnError(conn);
                            return EReadResult.None;
                        }
                    }
                    break;

                case 0xA: // pong
                    break;

                default:
                    if (pdata != null)
                    {
                        OnReadNewMessage(conn, pdata);
                    }
                    break;
                }

            }
        }



        /// <summary>
        /// Hands a complete message to the receive queue under the connection's Id as [socket,
        /// connection, bytes]; parsing happens later on the queue's thread.
        /// </summary>
        private void OnReadNewMessage(CWebSockConnection conn, byte[] message)
        {
            object[] param = new object[] { conn.UnderlyingSocket, conn, message };
            m_RecvQueue.RegisterMessageFor(conn.Id, param);
        }


        /// <summary>
        /// Receive queue callback; unpacks the array built in OnReadNewMessage.
        /// </summary>
        private void RecvQueueFunc(object message)
        {
            QueryPerformFunc(message as object[]);
        }

        /// <summary>
        /// Expects the layout [socket, connection, message bytes] and ignores the socket entry.
        /// </summary>
        private void QueryPerformFunc(object[] param)
        {
            CWebSockConnection conn = param[1] as CWebSockConnection;

            byte[] bmessage = param[2] as byte[];

            // Records activity and counts the message atomically, since several queue threads may
            // process messages.
            conn.LastMessageTick = (uint)Environment.TickCount;
            Interlocked.Increment(ref conn.RecvMessageCount);

            PerformIncomingMessage(conn, bmessage);
        }


        /// <summary>
        /// Shortens text for logs. Example: 5000 characters with count 2000 and adddots gives the
        /// first 2000 characters plus "..."; text of at most count characters is returned
        /// unchanged.
        /// </summary>
        private string GetFirstBytes(string text, int count, bool adddots)
        {
            if (text.Length <= count)
            {
                return text;
            }

            if (adddots)
            {
                return String.Format("{0}...", text.Substring(0, count));
            }
            else
            {
                return text.Substring(0, count);
            }
        }


        /// <summary>
        /// Decodes the message as UTF-8, parses it in the connection's format and passes the result
        /// on. Also re-entered by PerformRecv_Multipart with a reassembled payload.
        /// </summary>
        private void PerformIncomingMessage(CWebSockConnection conn, byte[] bmessage)
        {
            string smessage = Encoding.UTF8.GetString(bmessage);
            // The logged byte count is the payload length plus two.
            if (m_LogPackets) TcpLog.Write(String.Format("recv <--- {0} {1} bytes\r\n{2}", conn.RemoteEP.ToString(), bmessage.Length + 2, GetFirstBytes(smessage, 2000, true)));


            // Parse failures and exceptions from handlers are logged with the full message text
            // and not rethrown, so one bad message does not stop the queue.
            try
            {
                object recvobj = null;

                switch (conn.WSFormat)
                {
                case EWebSocketFormat.JSON:
                    recvobj = ParserJSON.Parse(smessage);
                    break;

                case EWebSocketFormat.XML:
                    recvobj = ParserXML.Parse(smessage);
                    break;

                default:
                    throw new Exception(String.Format("'{0}' is incorrect protocol format for websocket packets", conn.WSProto));
                }

                PerformRecvPacket(recvobj, smessage, conn);


            }
            catch (Exception e)
            {
                Log.Write(String.Format("Error reading incoming websocket message. {0}. Message was:\r\n{1}", e.ToString(), smessage));
                if (m_LogDebug) TcpLog.Write("<- Exception");
            }



        }

        /// <summary>
        /// Multipart envelopes are consumed here and never reach OnIncomingMessage; their
        /// reassembled payload arrives later as an ordinary message.
        /// </summary>
        protected void PerformRecvPacket(object obj, string smessage, CWebSockConnection conn)
        {
            if (CheckIsMultipart(obj, smessage, conn))
            {
                return;
            }

            if (OnIncomingMessage != null)
            {
                OnIncomingMessage(obj, smessage, conn);
            }

        }

        /// <summary>
        /// Recognizes ["multipart", {hashtable}]: a list of at least two items whose first is
        /// exactly the string "multipart" and whose second is a Hashtable. Any other shape returns
        /// false and is delivered normally.
        /// </summary>
        private bool CheckIsMultipart(object obj, string message, CWebSockConnection conn)
        {
            try
            {
                IList li = obj as IList;
                if (li == null)
                {
                    return false;
                }

                if (li.Count < 2)
                {
                    return false;
                }

                string mp = li[0] as string;
                if (mp == null)
                {
                    return false;
                }

                switch (mp)
                {
                case "multipart":
                    Hashtable mpdata = li[1] as Hashtable;
                    if (mpdata == null)
                    {
                        return false;
                    }
                    return PerformRecv_Multipart(mpdata, conn);

                default:
                    return false;
                }
            }
            catch (Exception e)
            {
                // An exception while handling a multipart part is logged and returns false, so the
                // envelope itself is then delivered to OnIncomingMessage.
                Log.Write(String.Format("Error on perform websock incoming message. {0}. Message was:\r\n{1}", e.ToString(), message));
                return false;
            }



        }

        /// <summary>
        /// Stores one part in the collector for its message-id and, when the last part arrives,
        /// joins and re-parses the whole. The casts assume message-id, content type, encoding and
        /// content are strings and packetcount and packetnumber are ints. Returns true whenever the
        /// envelope was taken, complete or not.
        /// </summary>
        private bool PerformRecv_Multipart(Hashtable data, CWebSockConnection conn)
        {
            string msgid = (string)data["message-id"];
            string ctype = (string)data["content-type"];
            string ctenc = (string)data["content-transfer-encoding"];
            string mpart = (string)data["content"];
            int mpartscount = (int)data["packetcount"];
            int mpartsnumber = (int)data["packetnumber"];

            // A part number above the announced count is dropped, but still reported as handled.
            if (mpartsnumber > mpartscount)
            {
                return true;
            }

            uint recvtick = (uint)Environment.TickCount;

            CWSDataCollector mpdc = null;

            // Finds or creates the collector under the lock so parts arriving on several threads
            // share one collector; the first part fixes PacketCount.
            lock (conn.MultipartCollectors.SyncRoot)
            {
                mpdc = conn.MultipartCollectors[msgid] as CWSDataCollector;
                if (mpdc == null)
                {
                    mpdc = new CWSDataCollector();
                    mpdc.MessageId = msgid;
                    mpdc.Proto = conn.WSProto;
                    mpdc.PacketCount = mpartscount;
                    mpdc.TickFirstArrive = recvtick;

                    conn.MultipartCollectors[msgid] = mpdc;
                }
            }

            mpdc.TickLastArrive = recvtick;

            // Content is decoded from base64 or taken as bytes in the default encoding for
            // "binary"; any other encoding stores nothing for this part.
            switch (ctenc)
            {
            case "base64":
                {
                    byte[] bcontent = Convert.FromBase64String(mpart);
                    mpdc.PacketsHash[mpartsnumber] = bcontent;
                    mpdc.CurrentContentLength += bcontent.Length;
                }
                break;

            case "binary":
                {
                    byte[] bcontent = Encoding.Default.GetBytes(mpart);
                    mpdc.PacketsHash[mpartsnumber] = bcontent;
                    mpdc.CurrentContentLength += bcontent.Length;
                }
                break;
            }


            // Completion is counted by distinct part numbers, so a repeated part number overwrites
            // rather than adds. The collector is removed before joining so later parts with the
            // same id start a new one.
            if (mpdc.PacketsHash.Count == mpdc.PacketCount)
            {
                lock (conn.MultipartCollectors.SyncRoot)
                {
                    conn.MultipartCollectors.Remove(mpdc.MessageId);
                }

                // Joins parts in number order 0 … PacketCount−1, skipping missing numbers; the
                // buffer was sized from the running content length.
                byte[] docombinecontent = new byte[mpdc.CurrentContentLength];
                int cscope = 0;

                for (int fi = 0; fi < mpdc.PacketCount; fi++)
                {
                    byte[] p = mpdc.PacketsHash[fi] as byte[];
                    if (p != null)
                    {
                        Array.Copy(p, 0, docombinecontent, cscope, p.Length);
                        cscope += p.Length;
                    }
                }

                // Re-enters normal processing, so the joined payload is parsed in the connection's
                // format and may itself be a multipart envelope.
                PerformIncomingMessage(conn, docombinecontent);
            }


            return true;
        }

        /// <summary>
        /// Runs at most once a minute per connection, using uint tick differences so the
        /// Environment.TickCount wraparound still yields the elapsed time. A collector is dropped
        /// when its last part is over 1 minute old or its first part over 3 minutes old; example:
        /// first part at 0, last at 150 000, sweep at 190 000 gives 40 000 and 190 000, both within
        /// limits.
        /// </summary>
        private void SeedTimeoutMultiparts(CWebSockConnection conn, uint nowtick)
        {
            // порядка 1 раза в минуту смахнем устаревшие прерванные коллекции 

            if (nowtick - conn.MultipartLastSeedTick < 1 * 60 * 1000)
            {
                return;
            }

            conn.MultipartLastSeedTick = nowtick;

            // Copies entries to an array so collectors can be removed while iterating.
            DictionaryEntry[] mptstoseed = new DictionaryEntry[conn.MultipartCollectors.Count];
            conn.MultipartCollectors.CopyTo(mptstoseed, 0);

            for (int fi = 0; fi < mptstoseed.Length; fi++)
            {
                CWSDataCollector mpdc = mptstoseed[fi].Value as CWSDataCollector;
                uint mpintervalarrive = nowtick - mpdc.TickLastArrive;
                uint mpintervalstart = nowtick - mpdc.TickFirstArrive;
                if (mpintervalarrive > 1 * 60 * 1000 ||
                    mpintervalstart > 3 * 60 * 1000)
                {
                    mpdc.PacketsHash.Clear();
                    mpdc.Packets = null;

                    conn.MultipartCollectors.Remove(mpdc.MessageId);
                }
            }
        }

        /// <summary>
        /// Called from Timer_Tick; holds the connections lock for the whole sweep.
        /// </summary>
        private void SeedAllMultiparts(uint tick)
        {
            lock (m_Connections.SyncRoot)
            {
                for (int fi = 0; fi < m_Connections.Count; fi++)
                {
                    CWebSockConnection conn = m_Connections[fi] as CWebSockConnection;

                    SeedTimeoutMultiparts(conn, tick);
                }
            }
        }





        /// <summary>
        /// Splits a payload into base64 multipart envelopes of at most m_MaxPackSize / 2 raw bytes
        /// each, all sharing a new GUID as message-id. Example with m_MaxPackSize 1000 and 1201
        /// bytes: chunks 500, 500, 201, packetcount (1200 / 500) + 1 = 3, numbers 0 to 2.
        /// </summary>
        private bool SendMultipart(byte[] bmessage, CWebSockConnection conn)
        {
            string msgid = System.Guid.NewGuid().ToString();
            int mpartscount = ((bmessage.Length - 1) / (m_MaxPackSize / 2)) + 1;
            int mpartsnumber = 0;
            int cpos = 0;

            bool resultsend = true;
            while (cpos < bmessage.Length)
            {
                // Base64 grows each chunk by a third, so a chunk of half the limit encodes to
                // about two thirds of it, leaving room for the envelope.
                int csize = Math.Min(bmessage.Length - cpos, m_MaxPackSize / 2);

                Hashtable data = new Hashtable();
                data["message-id"] = msgid;
                data["packetcount"] = mpartscount;
                data["packetnumber"] = mpartsnumber++;
                data["content-type"] = String.Format("text/{0}; charset={1}", conn.WSFormat.ToString().ToLower(), "utf-8");
                data["content-transfer-encoding"] = "base64";

                string scontent = System.Convert.ToBase64String(bmessage, cpos, csize);
                data["content-length"] = scontent.Length;
                data["content"] = scontent;

                object[] item = new object[] { "multipart", data };

                cpos += csize;

                // Each part gets up to four retries 500 ms apart; a signalled stop event aborts
                // with false, and any part still failing stops the whole send.
                int cnt = 4;
                bool sendresult = SendMessage(item, conn);
                while (!sendresult && cnt-- > 0)
                {
                    if (m_TCP.StopEvent.WaitOne(500, false))
                    {
                        return false;
                    }

                    sendresult = SendMessage(item, conn);
                }

                resultsend &= sendresult;
                if (!resultsend)
                {
                    return false;
                }
            }

            return resultsend;
        }


        /// <summary>
        /// Serializes the object in the connection's format and sends or queues it; see
        /// SendMessage.
        /// </summary>
        public bool Send(object obj, CWebSockConnection conn)
        {
            return SendMessage(obj, conn);
        }

        /// <summary>
        /// Sends already serialized text, bypassing the serializer but using the same routing as
        /// SendMessage: shared queue, immediate send for an empty Id, otherwise the connection's
        /// queue. An empty string returns false.
        /// </summary>
        public bool SendDirect(string message, CWebSockConnection conn)
        {
            if (message == "")
            {
                return false;
            }

            if (m_UseQueuedSend)
            {
                if (!conn.Started)
                {
                    return false;
                }
                m_SendQueue.RegisterMessage(new object[] { message, conn });
                return true;
            }

            if (conn.Id == Guid.Empty)
            {
                return SendMessage(message, conn);
            }

            m_SendQueueS.RegisterMessageFor(conn.Id, new object[] { message, conn });
            return true;
        }


        /// <summary>
        /// Serializes then routes. A true result from a queued path means only that the message was
        /// queued, not that it was written.
        /// </summary>
        private bool SendMessage(object obj, CWebSockConnection conn)
        {
            string smessage = "";

            switch (conn.WSFormat)
            {
            case EWebSocketFormat.JSON:
                smessage = ParserJSON.GetString(obj, m_UseJsonIndents, m_UseJsonUhex);
                break;

            case EWebSocketFormat.XML:
                smessage = ParserXML.GetString(obj, conn.WSProtoVer);
                break;

            default:
                return false;
            }

            // Serialization yielding an empty string counts as failure.
            if (smessage == "")
            {
                return false;
            }

            // In queued mode a stopped connection is refused immediately rather than leaving stale
            // messages in the shared queue.
            if (m_UseQueuedSend)
            {
                if (!conn.Started)
                {
                    return false;
                }
                m_SendQueue.RegisterMessage(new object[] { smessage, conn });
                return true;
            }

            // An empty Id has no queue subscription (see the redirect in CreateConnection), so the
            // text is written at once.
            if (conn.Id == Guid.Empty)
            {
                return SendMessage(smessage, conn);
            }

            m_SendQueueS.RegisterMessageFor(conn.Id, new object[] { smessage, conn });

            return true;
        }


        /// <summary>
        /// Callback for both send queues; always writes directly through the string overload.
        /// </summary>
        private void SendQueueFunc(object param)
        {
            object[] data = param as object[];
            string smessage = data[0] as string;
            CWebSockConnection conn = data[1] as CWebSockConnection;

            SendMessage(smessage, conn);
        }



        public static int SentMessageCount = 0; // fortest

        /// <summary>
        /// Sends pre-encoded bytes like the string SendMessage overload but without log text,
        /// counting each call in the static SentMessageCount first.
        /// </summary>
        public bool TestSendMessage(byte[] bmessage, CWebSockConnection conn)
        {
            Interlocked.Increment(ref SentMessageCount);

            if (!conn.Started || !conn.UnderlyingSocket.Connected)
            {
                return false;
            }


            bool sendresult = false;

            try
            {
                switch (conn.WSVer)
                {
                case EWebSocketProtoVersion.v75:
                case EWebSocketProtoVersion.v76:
                    sendresult = Send_V76(bmessage, "", conn);
                    break;
                case EWebSocketProtoVersion.v7:
                case EWebSocketProtoVersion.v8:
                case EWebSocketProtoVersion.v13rfc:
                    sendresult = Send_V8(0x1, true, bmessage, "", conn);
                    break;
                default:
                    sendresult = false;
                    break;
                }
            }
            catch (Exception e)
            {
                if (m_LogDebug) TcpLog.Write("## write error. " + e.Message);
                sendresult = false;
            }

            if (sendresult)
            {
                return sendresult;
            }

            CloseSocketOnError(conn);
            return false;
        }


        /// <summary>
        /// Performs the actual write for the connection's version. A stopped or disconnected
        /// connection returns false without closing anything; a failed or throwing write closes the
        /// socket.
        /// </summary>
        private bool SendMessage(string smessage, CWebSockConnection conn)
        {
            if (!conn.Started || !conn.UnderlyingSocket.Connected)
            {
                return false;
            }

            bool sendresult = false;
            try
            {
                byte[] bmessage = Encoding.UTF8.GetBytes(smessage);

                switch (conn.WSVer)
                {
                case EWebSocketProtoVersion.v75:
                case EWebSocketProtoVersion.v76:
                    sendresult = Send_V76(bmessage, smessage, conn);
                    break;
                case EWebSocketProtoVersion.v7:
                case EWebSocketProtoVersion.v8:
                case EWebSocketProtoVersion.v13rfc:
                    sendresult = Send_V8(0x1, true, bmessage, smessage, conn);
                    break;
                default:
                    sendresult = false;
                    break;
                }
            }
            catch (Exception e)
            {
                if (m_LogDebug) TcpLog.Write("## write error. " + e.Message);
                sendresult = false;
            }

            if (sendresult)
            {
                return sendresult;
            }

            CloseSocketOnError(conn);
            return false;
        }


        /// <summary>
        /// Frames a message as 0x00, payload, 0xFF. Example: "hi" becomes 00 68 69 FF. Messages at
        /// or above m_MaxPackSize − 2 go through SendMultipart while multiframe is on; with it off,
        /// an oversized frame throws BinaryTcpException, which SendMessage turns into a closed
        /// connection.
        /// </summary>
        private bool Send_V76(byte[] bmessage, string smessage, CWebSockConnection conn)
        {
            if (bmessage.Length < m_MaxPackSize - 2 || !m_UseMultiframe)
            {
                var buffer = new byte[bmessage.Length + 2];
                buffer[0] = 0;
                buffer[buffer.Length - 1] = 0xFF;


                Array.Copy(bmessage, 0, buffer, 1, bmessage.Length);

                if (buffer.Length > m_MaxPackSize)
                {
                    throw new BinaryTcpException(
                        String.Format("Too much size of message for web-sock protocol: {0}, limit: {1}",
                                      buffer.Length, m_MaxPackSize));
                }

                // Waits for a missing socket at most ten times 500 ms, giving up earlier if the
                // stop event is signalled.
                int c = 0;
                while (conn.UnderlyingSocket == null)
                {
                    c++;
                    if (c > 10)
                    {
                        return false;
                    }

                    if (m_TCP.StopEvent.WaitOne(500, false))
                    {
                        return false;
                    }

                }

                bool sendresult = SendPacket(buffer, conn, 10000);
                if (m_LogPackets)
                {
                    if (sendresult)
                    {
                        TcpLog.Write(String.Format("send ---> {0} {1} bytes\r\n{2}", conn.RemoteEP.ToString(), buffer.Length, smessage));
                    }
                }

                return sendresult;
            }
            else
            {
                return SendMultipart(bmessage, conn);
            }
        }


        /// <summary>
        /// Control frames (close, ping, pong) are always sent whole and without the lock. Data
        /// below m_MaxPackSize − 8, or any data with multiframe off, goes out as one frame. Larger
        /// data is split into m_MaxPackSize / 2 chunks: example with limit 1000 and 1200 bytes
        /// gives frames (opcode, 500), (0x0, 500), (0x0, 200, FIN).
        /// </summary>
        private bool Send_V8(int opCode, bool isFinal, byte[] bmessage, string smessage, CWebSockConnection conn)
        {
            switch (opCode)
            {
            case 0x8: // close
            case 0x9: // ping
            case 0xA: // pong
                return Send_V8_Frame(opCode, isFinal, bmessage, smessage, conn);
            }

            // Holding FragmentedSendLock keeps the frames of one fragmented message together
            // relative to other senders that take this lock; the inner lock on the same object is
            // re-entered by the same thread.
            lock (conn.FragmentedSendLock)
            {
                byte[] d = bmessage;
                if (d.Length < m_MaxPackSize - 8 || !m_UseMultiframe)
                {
                    return Send_V8_Frame(opCode, isFinal, bmessage, smessage, conn);
                }

                lock (conn.FragmentedSendLock)
                {
                    if (m_LogPackets)
                    {
                        TcpLog.Write(String.Format("send ---> {0} {1} bytes\r\n{2}", conn.RemoteEP.ToString(), d.Length, GetFirstBytes(smessage, 2000, true)));
                    }

                    int cpos = 0;
                    int cframe = 0;

                    while (cpos < d.Length)
                    {
                        int csize = Math.Min(d.Length - cpos, m_MaxPackSize / 2);

                        int stpos = cpos;
                        byte[] bframe = new byte[csize];
                        Array.Copy(d, cpos, bframe, 0, csize);

                        cpos += csize;

                        // Only the first frame carries the real opcode, later ones are
                        // continuations, and FIN is set only on the frame that reaches the end of
                        // the data.
                        int copCode = cframe == 0 ? opCode : 0x0;
                        bool cfinal = cpos == d.Length;

                        cframe++;

                        bool resultsend = Send_V8_Frame(copCode, cfinal, bframe, String.Format("[Frame {0} ({1}-{2})]", cframe, stpos, stpos + csize - 1), conn);

                        if (!resultsend)
                        {
                            return false;
                        }
                    }

                    return true;
                }

            }
        }

        /// <summary>
        /// Builds and writes one frame. Lengths under 126 fit in the second byte; up to 65535 use
        /// code 126 plus two big-endian bytes, example 300 gives 7E 01 2C; larger use code 127 plus
        /// eight big-endian bytes.
        /// </summary>
        private bool Send_V8_Frame(int opCode, bool isFinal, byte[] bmessage, string smessage, CWebSockConnection conn)
        {
            byte[] d = bmessage;

            int dLen = d.Length;
            byte[] head;

            if (dLen < 126)
            {
                head = new byte[2];
                head[1] = (byte)dLen;
            }
            else if (dLen < 65536)
            {
                head = new byte[4];
                head[1] = 126;
                head[2] = (byte)(dLen / 256);
                head[3] = (byte)(dLen % 256);
            }
            else
            {
                head = new byte[10];
                head[1] = 127;
                var llen = (Int64)dLen;
                var bdata = BitConverter.GetBytes(llen);
                if (BitConverter.IsLittleEndian)
                {
                    for (int di = 0; di < 4; di++)
                    {
                        byte by = bdata[di];
                        bdata[di] = bdata[7 - di];
                        bdata[7 - di] = by;
                    }
                }
                Array.Copy(bdata, 0, head, 2, 8); // из contentle64
            }

            // The first byte combines FIN (0x80) with the opcode.
            byte fin = (byte)(isFinal ? 0x80 : 0x00);

            head[0] = (byte)(opCode | fin);

            int maskKey = 0; // for packet written

            int sizeDataMasked = 0;

            // Frames on our own outgoing connections are masked: a random non-zero key is drawn,
            // the mask bit set and the payload XORed in place, so the caller's array holds masked
            // bytes afterwards. A zero key is redrawn because zero below means "unmasked".
            if (conn.IsMyConnection)
            {
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    byte[] rb = new byte[4];
                    while (maskKey == 0)
                    {
                        rng.GetBytes(rb);
                        maskKey = BitConverter.ToInt32(rb, 0);
                    }
                }

                head[1] = (byte)(head[1] | 0x80);

                sizeDataMasked = 4;

                byte[] maskKeyBytes = BitConverter.GetBytes(maskKey);
                for (var i = 0; i < d.Length; i++)
                {
                    d[i] = (byte)(d[i] ^ maskKeyBytes[i % 4]);
                }
            }



            // Layout is header, then the 4 key bytes when masked, then the payload.
            byte[] data = new byte[head.Length + d.Length + sizeDataMasked];

            int ctrpos = 0;

            Array.Copy(head, 0, data, ctrpos, head.Length);
            ctrpos += head.Length;

            if (maskKey != 0)
            {
                Array.Copy(BitConverter.GetBytes(maskKey), 0, data, ctrpos, 4);
                ctrpos += 4;
            }

            Array.Copy(d, 0, data, ctrpos, d.Length);
            ctrpos += d.Length;

            if (m_LogPackets) TcpLog.Write(String.Format("send ---> {0} {1} bytes\r\n{2}", conn.RemoteEP.ToString(), data.Length, GetFirstBytes(smessage, 2000, true)));

            return SendPacket(data, conn, 10000);
        }


        /// <summary>
        /// Writes all bytes under a lock on the socket, so frames from different threads are not
        /// interleaved. Each pass waits up to 20 ms (Select takes microseconds) for writability,
        /// adds the bytes accepted and pauses 100 ms after a zero-byte send. It stops once timeout
        /// milliseconds have passed and returns true only if every byte went out.
        /// </summary>
        private bool SendPacket(byte[] bytes, CWebSockConnection conn, int timeout)
        {
            lock (conn.UnderlyingSocket)
            {
                uint tstart = (uint)Environment.TickCount;
                bool zerosent = false;

                int total = 0;
                int len = bytes.Length;
                while (total < len)
                {
                    var g = conn.UnderlyingSocket.GetRealSocket();
                    ArrayList lr = new ArrayList();
                    lr.Add(g);

                    Socket.Select(null, lr, null, 20000);

                    if (lr.Count == 1)
                    {
                        int cnt = conn.UnderlyingSocket.Send(bytes, total, len - total, SocketFlags.None);
                        total += cnt;

                        // Debug logging skips repeated zero-byte writes so a stalled socket
                        // produces one log line, not one per pass.
                        if (m_LogDebug)
                        {
                            if (cnt > 0 || !zerosent)
                            {
                                TcpLog.Write(String.Format("## write {0} bytes, totalwritten {1}, towrite {2}", cnt, total, len));
                            }
                            zerosent = false;

                            if (cnt == 0)
                            {
                                zerosent = true;
                            }
                        }

                        if (cnt == 0)
                        {
                            m_TCP.StopEvent.WaitOne(100, false);
                        }
                    }

                    // Elapsed time uses uint subtraction of tick values so TickCount wraparound
                    // does not end the loop early.
                    if ((uint)(Environment.TickCount - (int)tstart) > timeout)
                    {
                        break;
                    }

                }

                if (total == len)
                {
                    return true;
                }

                if (m_LogDebug) TcpLog.Write(String.Format("## write timeout"));
                return false;

            }
        }


        /// <summary>
        /// Closes the socket after a protocol or write error. An already closed or missing socket
        /// is skipped; a failing close is tried once more and a second failure is ignored.
        /// </summary>
        private void CloseSocketOnError(CWebSockConnection conn)
        {
            if (m_LogDebug) TcpLog.Write(String.Format("## closing ws conn by error"));

            if (conn.UnderlyingSocket == null || !conn.UnderlyingSocket.Connected)
            {
                return;
            }

            try
            {
                m_TCP.SocketClosing(conn.UnderlyingSocket);
            }
            catch
            {
                try
                {
                    m_TCP.SocketClosing(conn.UnderlyingSocket);
                }
                catch { }
            }
        }

        /// <summary>
        /// Starts an orderly shutdown and schedules AutoCloseConnection after 3000 ms to force the
        /// close if the peer has not finished by then.
        /// </summary>
        public void ShutdownConnectionAutoStop(CWebSockConnection conn)
        {
            if (conn == null)
            {
                return;
            }

            if (conn.UnderlyingSocket != null && conn.UnderlyingSocket.Connected)
            {
                ShutdownConnection(conn);

                Action<CWebSockConnection> report = AutoCloseConnection;
                GlobalTimer.StartTimerSilent(conn, 3000, report, new object[] { conn });
            }
            else
            {
                if (m_LogDebug) TcpLog.Write(String.Format("## found ws conn closed"));
            }
        }

        /// <summary>
        /// Forces the close only when the connection is still started and connected; exceptions
        /// from closing are ignored.
        /// </summary>
        private void AutoCloseConnection(CWebSockConnection conn)
        {
            if (conn == null || !conn.Started || conn.UnderlyingSocket == null || !conn.UnderlyingSocket.Connected)
            {
                return;
            }

            try
            {
                m_TCP.SocketClosing(conn.UnderlyingSocket);
            }
            catch
            {

            }

        }


        /// <summary>
        /// Runs every ten seconds: sweeps stale multipart collectors, then raises OnTimer.
        /// </summary>
        private void Timer_Tick()
        {
            uint now = (uint)Environment.TickCount;

            SeedAllMultiparts(now);

            if (OnTimer != null)
            {
                OnTimer();
            }
        }
    }
}
