/*
 * Accepts TCP connections on one address and port, optionally over TLS, and passes each one to an
 * HTTP or WebSocket delegate linked from outside, such as by a WebServerHttpEngine. Every accepted
 * socket goes through HandleConnection and then the OnConnectRemoteEP filter. When both
 * configuration switches read in the constructor are on, the raw socket goes to the HTTP delegate
 * unread. Otherwise this class reads the first request itself, sends WebSocket upgrades to the
 * WebSocket delegate and other GET and POST requests to the HTTP one, and answers the rest itself.
 * Start, Stop, Ban and Unban pass through to the underlying TcpSocketListener.
 */
using System;
using System.Threading;
using System.Net;

using lanvaria.LogServer;
using lanvaria.Objects;

namespace lanvaria.Tcp.WSEngine
{
   public class WebServerListener
    {
        private TcpSocketListener m_TcpSocket;

        /// <summary>
        /// Kept here and copied to the socket listener both on set and in InitListener, so a value
        /// set before Start still takes effect.
        /// </summary>
        private volatile bool m_UseTls;
        [System.ComponentModel.DefaultValue(false)]
        public bool UseTls
        {
            get { return m_UseTls; }
            set
            {
                m_UseTls = value;
                if (m_TcpSocket != null)
                    m_TcpSocket.UseTls = value;
            }
        }

        private System.Security.Cryptography.X509Certificates.X509Certificate m_Certificate;
        /// <summary>
        /// Forwarded to the socket listener the same way as UseTls.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate Certificate
        {
            get { return m_Certificate; }
            set
            {
                m_Certificate = value;
                if (m_TcpSocket != null)
                    m_TcpSocket.Certificate = value;
            }
        }

        /// <summary>
        /// Reports 0 whenever the socket listener is not running.
        /// </summary>
        public int LocalPort
        {
            get
            {
                if (IsStarted && m_TcpSocket != null)
                    return m_TcpSocket.LocalPort;
                return 0;
            }
        }

        public bool IsAccepting
        {
            get
            {
                return IsStarted && m_TcpSocket != null && m_TcpSocket.IsAccepting;
            }
        }

        private WebConnectionFilter h_OnConnectRemoteEP;
        /// <summary>
        /// Same lock-free subscribe pattern as the engine's events; a subscriber returning true
        /// refuses the client, and only the last subscriber's answer counts.
        /// </summary>
        public event WebConnectionFilter OnConnectRemoteEP
        {
            add
            {
                WebConnectionFilter _origin;
                WebConnectionFilter _new;
                do
                {
                    _origin = h_OnConnectRemoteEP;
                    _new = (WebConnectionFilter)Delegate.Combine(_origin, value);
                } while (_origin != Interlocked.CompareExchange<WebConnectionFilter>(ref h_OnConnectRemoteEP, _new, _origin));
            }
            remove
            {
                WebConnectionFilter _origin;
                WebConnectionFilter _new;
                do
                {
                    _origin = h_OnConnectRemoteEP;
                    _new = (WebConnectionFilter)Delegate.Remove(_origin, value);
                } while (_origin != Interlocked.CompareExchange<WebConnectionFilter>(ref h_OnConnectRemoteEP, _new, _origin));
            }
        }

        /// <summary>
        /// Single slots: linking replaces any delegate set before, and a connection routed to an
        /// empty slot gets 400.
        /// </summary>
        private WebConnectionQueryInvoker m_HttpInvoker;
        private WebConnectionQueryInvoker m_WebSocketInvoker;
        private bool m_UseNewHttpEngine = true;

        public WebServerListener()
        {
            // Runs before CreateListener, so at this point the setter only stores the field.
            UseTls = false;

            // Both settings are read through Utils.IsNullBool with true as the second argument; if
            // either yields false, this listener parses the first request itself.
            m_UseNewHttpEngine = Utils.IsNullBool(Classes.AppConfiguration.AppSettings["WebServerUseMultiThreadReader"], true) && Utils.IsNullBool(Classes.AppConfiguration.AppSettings["WebServerWebSocketOverHttp"], true);

            CreateListener();
        }

       /// <summary>
       /// Starts listening right away, while the parameterless constructor leaves the socket
       /// listener created but not started.
       /// </summary>
       public WebServerListener(IPAddress ipinterface, int port) : this()
        {
            InitListener(ipinterface, port);
            StartListener();
        }

        private void CreateListener()
       {
           m_TcpSocket = new TcpSocketListener();
           // Every accepted socket is delivered to HandleConnection.
           m_TcpSocket.HandleClientConnInvoker = new HandleClientTcpConnectionInvoker(HandleConnection);
       }

       /// <summary>
       /// Refuses to reconfigure a running socket listener. The name is built from the port, so
       /// port 8080 gives ':8080(wsrvl)'.
       /// </summary>
       private void InitListener(IPAddress ipinterface, int port)
        {
            if (m_TcpSocket == null)
                throw new ArgumentNullException("TcpSocket is null");
            if (m_TcpSocket.IsRunning)
                throw new InvalidOperationException("TcpSocket is already running");

            m_TcpSocket.LocalPort = port;
            m_TcpSocket.IpInterface = ipinterface;
            m_TcpSocket.Name = String.Format(":{0}(wsrvl)", port);
            m_TcpSocket.UseTls = UseTls;
            m_TcpSocket.Certificate = Certificate;
        }

        private void StartListener()
        {
            if (m_TcpSocket == null)
                throw new ArgumentNullException("TcpSocket is null");
            m_TcpSocket.Start();
        }

        private void StopListener()
        {
            if (m_TcpSocket == null)
                throw new ArgumentNullException("TcpSocket is null");
            m_TcpSocket.Stop();
        }

        public void LinkHttp(WebConnectionQueryInvoker invoker)
        {
            m_HttpInvoker = invoker;
        }

        public void UnlinkHttp(WebConnectionQueryInvoker invoker)
        {
            m_HttpInvoker = null;
        }

        public void LinkWebSocket(WebConnectionQueryInvoker invoker)
        {
            m_WebSocketInvoker = invoker;
        }

        public void UnlinkWebSocket(WebConnectionQueryInvoker invoker)
        {
            m_WebSocketInvoker = null;
        }

        /// <summary>
        /// Does nothing when already running, so a second Start with another port is ignored rather
        /// than rebinding.
        /// </summary>
        public void Start(IPAddress ipinterface, int port)
       {
           if (m_TcpSocket != null && m_TcpSocket.IsRunning)
               return;
           if (m_TcpSocket == null)
               throw new ArgumentNullException("TcpSocket is null");

           if (m_TcpSocket.IsRunning)
               return;

            InitListener(ipinterface, port);
            StartListener();
        }

       /// <summary>
       /// Stopping a listener that is not running does nothing; only a missing socket listener
       /// throws.
       /// </summary>
       public void Stop()
        {
            if (m_TcpSocket == null)
                throw new ArgumentNullException("TcpSocket is null");

            if (!m_TcpSocket.IsRunning)
                return;

            StopListener();
        }

        public bool IsStarted
       {
           get
           {
               if (m_TcpSocket == null)
                   return false;
               return m_TcpSocket.IsRunning;
           }
       }

        /// <summary>
        /// Returns true whenever a socket listener exists, whatever its own Ban did, whereas Unban
        /// passes on the socket listener's result.
        /// </summary>
        public bool Ban(IPAddress remote)
        {
            if (m_TcpSocket == null)
                return false;

            m_TcpSocket.Ban(remote);
            return true;
        }

        public bool Unban(IPAddress remote)
        {
            if (m_TcpSocket == null) 
                return false;
            
            return m_TcpSocket.Unban(remote);
        }

        private void HandleConnection(TcpSocketListener sender, ISocketLike isock)
        {
            // Wraps the socket in an object array, the form internal_HandleClientConnection takes.
            internal_HandleClientConnection(new object[] { isock });
        }

        private bool FilterRemoteEP(IPEndPoint remoteep)
        {
            return h_OnConnectRemoteEP != null && h_OnConnectRemoteEP(remoteep);
        }

        private void internal_HandleClientConnection(object[] param)
        {
            ISocketLike isock = param[0] as ISocketLike;

            // Each connection gets its own TcpConnection helper, which is handed on to whichever
            // delegate serves the socket.
            TcpConnection tcp = new TcpConnection();

            IPEndPoint _remoteep;
            try
            {
                if (!isock.Connected)
                    return;

                _remoteep = isock.RemoteEndPoint as IPEndPoint;
                if (FilterRemoteEP(_remoteep))
                {
                    TcpLog.Write(String.Format("WebServer connection denied ({0})", _remoteep.ToString()));
                    tcp.SocketClosing(isock);
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                return;
            }

            // Null header info tells the HTTP delegate to read the first request from the socket
            // itself.
            if (m_UseNewHttpEngine)
            {
                GotoWebHttp(isock, null, null, tcp);
                return;
            }

            // Only passes that send 200 Connected, 405 or a 400 for a read error stay in this
            // loop, and five of them end it with SocketClosingProxy. Every routed request leaves
            // the method, and the delegate handles the socket from then on.
            int _requestchanceleft = 5;
            int _iter = 0;

            try
            {
                do
                {
                    _requestchanceleft--;
                    _iter++;


                    System.Collections.Specialized.StringCollection _inheaders = new System.Collections.Specialized.StringCollection();
                    TcpHeaderInfo _hinfo = null;
                    CHttpContent _rcvcontent = null;
                    EHttpConnectionResult _rres = tcp.Sock_ReadHttpDataAsync(isock, 30000, out _inheaders, out _rcvcontent);
                    switch (_rres)
                    {
                        case EHttpConnectionResult.Success:
                            {
                                _hinfo = TcpHeaderInfo.ParseHeaders(_inheaders);

                                if (_hinfo != null)
                                {
                                    switch (_hinfo.Method.ToUpper())
                                    {
                                        case "CONNECT":
                                            TcpLog.Write("CONNECT. Proxy connect. Responsing 200 Connected");
                                            if (tcp.Sock_HttpSendResponse(isock, TcpConnection.http_200Connected))
                                            {
                                                break;
                                            }
                                            else
                                                return;

                                        case "GET":
                                            {
                                                _rcvcontent = new CHttpContent(System.Text.Encoding.UTF8.GetBytes(_hinfo.Parameters));

                                                // Upgrade is detected by substring on the lowercased
                                                // headers, so 'Upgrade: websocket' with 'Connection:
                                                // keep-alive, Upgrade' goes to the WebSocket
                                                // delegate, with the query string as content.
                                                if (_hinfo.Upgrade.ToLower().IndexOf("websocket") >= 0 && _hinfo.Connection.ToLower().IndexOf("upgrade") >= 0)
                                                {
                                                    GotoWebsocket(isock, _hinfo, _rcvcontent, tcp);
                                                    return;
                                                }
                                                else
                                                {
                                                    GotoWebHttp(isock, _hinfo, _rcvcontent, tcp);
                                                    return;
                                                }
                                            }
                                        case "POST":
                                            {
                                                // An empty POST gets 400 and the method returns; the
                                                // socket is closed only if that send succeeded.
                                                if (_rcvcontent == null || _rcvcontent.ContentLen == 0)
                                                {
                                                    TcpLog.Write("POST. Receive Error. Responsing 400 Bad Request");
                                                    if (tcp.Sock_HttpSendResponse(isock, TcpConnection.http_400BadRequest))
                                                        tcp.SocketClosing(isock);
                                                    return;
                                                }
                                                GotoWebHttp(isock, _hinfo, _rcvcontent, tcp);
                                                return;
                                            }
                                        default:
                                            {
                                                TcpLog.Write(string.Format("Unknown method query: {0}. Responsing 405 Method Not Allowed", _hinfo.Method));
                                                if (!tcp.Sock_HttpSendResponse(isock, TcpConnection.http_405NotAllowed))
                                                    return;
                                                break;
                                            }
                                    }
                                }
                                break;
                            }

                        case EHttpConnectionResult.SockWasClosed: //stop connection
                            TcpLog.Write("Received 0. Stop connection asked.");
                            tcp.SocketGracefulClosing2(isock);
                            return;

                        case EHttpConnectionResult.ReceiveTimeout:
                            TcpLog.Write("Receive Timeout. Closing");
                            tcp.SocketClosing(isock);
                            return;

                        case EHttpConnectionResult.ReceiveError:
                        default:
                            {
                                TcpLog.Write("Receive Error. Responsing 400 Bad Request");
                                if (tcp.Sock_HttpSendResponse(isock, TcpConnection.http_400BadRequest))
                                {
                                    break;
                                }
                                else
                                    return;
                            }
                    }

                } while (_requestchanceleft > 0);

                tcp.SocketClosingProxy(isock);
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());

                TcpLog.Write("Error on TCP socket. " + ex.Message);
                tcp.SocketClosing(isock);
            }

            return;
        }

        /// <summary>
        /// Without a linked WebSocket delegate the client gets 400, and the socket is closed
        /// through SocketClosingProxy only when that send worked.
        /// </summary>
        private void GotoWebsocket(ISocketLike isock, TcpHeaderInfo hinfo, CHttpContent rcvcontent, TcpConnection tcp)
        {
            if (m_WebSocketInvoker != null)
            {
                m_WebSocketInvoker(this, isock, hinfo, rcvcontent, tcp);
            }
            else
            {
                if (tcp.Sock_HttpSendResponse(isock, TcpConnection.http_400BadRequest))
                    tcp.SocketClosingProxy(isock);
            }
        }

        private void GotoWebHttp(ISocketLike isock, TcpHeaderInfo hinfo, CHttpContent rcvcontent, TcpConnection tcp)
        {
            if (m_HttpInvoker != null)
            {
                 m_HttpInvoker(this, isock, hinfo, rcvcontent, tcp);
            }
            else
            {
                if (tcp.Sock_HttpSendResponse(isock, TcpConnection.http_400BadRequest)) 
                    tcp.SocketClosingProxy(isock);
            }

        }

        /// <summary>
        /// Lets the HTTP side pass an already-read request to the WebSocket delegate, with the same
        /// 400 fallback when none is linked.
        /// </summary>
        public void PushFromHttpToWebsocket(ISocketLike isock, TcpHeaderInfo hinfo, CHttpContent rcvcontent, TcpConnection tcp)
        {
            GotoWebsocket(isock, hinfo, rcvcontent, tcp);
        }

    }
}
