/*
 * Accepts TCP connections through a TcpSocketListener and answers HTTP requests on each one by
 * passing the parsed request to subscribers of the request events. One WebServerEngine instance is
 * created by Init and reached through WS. Start and Stop create, configure, start or stop the
 * listener, whose connection callback is HandleConnection. Each connection is served in a loop:
 * read headers and content, parse them into a TcpHeaderInfo, answer CONNECT, malformed and
 * unsupported requests directly, otherwise run the first subscribed kind of request event and send
 * its result. The loop ends when the connection should close, a read or send fails, or the pass
 * budget runs out.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Specialized;

using lanvaria.Timing;
using lanvaria.LogServer;
using lanvaria.Objects;

using lanvaria.Threading;

namespace lanvaria.Tcp.WSEngine {
    // Основной класс движка обработки запросов
    public class WebServerEngine {

        /// <summary>
        /// Синглтон
        /// </summary>
        private static WebServerEngine m_WS;
        /// <summary>
        /// Stays null until one of the Init overloads has run. The first Init call wins, so a later
        /// Init with a different address or port is ignored.
        /// </summary>
        public static WebServerEngine WS { get { return m_WS; } }

        /// <summary>
        /// Created by CreateListener and replaced by each Start that finds no running listener.
        /// Null after the parameterless Init until Start is called.
        /// </summary>
        private TcpSocketListener m_TcpSocket;

        /// <summary>
        /// Creates the instance without a listener. The server does not listen until Start is
        /// called.
        /// </summary>
        public static void Init() {
            if (m_WS == null) m_WS = new WebServerEngine();
        }

        /// <summary>
        /// Установить порт прослушивания входящих запросов
        /// </summary>
        public static void Init(IPAddress ipinterface, Int32 port) {
            // Unlike the parameterless overload, this path builds and starts the listener at once
            // through the private constructor.
            if (m_WS == null) m_WS = new WebServerEngine( ipinterface, port );
        }

        /// <summary>
        /// Обработка HTTP, параметры которых заданы строками в командной строке URL (GET)
        /// WebRequestInvoker. Параметры: URL, полный URL, содержимое запроса
        /// </summary>
        public event WebRequestInvoker OnRequest;              

        /// <summary>
        /// Обработка с возвратом контента WebRequestContentInvoker.
        /// входные параметры: URL, полный URL, уже полученный контент
        /// выходные параметры: байтовый html контент  (null - не обрабатывается)
        /// </summary>
        public event WebRequestContentInvoker OnRequestContent;

        /// <summary>
        /// Обработка входящих запросов с подконтрольной заголовочной частью на входе и выходе
        ///  WebRequestContentHeadersInvoker 
        /// входные параметры: URL, 
        ///                    полный URL, 
        ///                    заголовки, 
        ///                    контент, 
        /// выходные параметры: StringCollection заголовков на выходе - дополнительные (могут быть null)
        ///                     байтовый контент (может быт null)
        ///     если все параметры: header == null and content == null -результат обработки отсылается
        /// </summary>
        public event WebRequestContentHeadersInvoker OnRequestContentHeaders;         


        /// <summary>
        /// WebRequestMultiInvoker
        /// Обработка с полным набором параметров запроса (WebRequestParam)
        /// </summary>
        public event WebRequestMultiInvoker OnRequestMulti;

        /// <summary>
        /// Cобытие, вызываемое при обработке каждого входящего соединения WebConnectionFilter
        /// Если результатом обработки является true - соединение будет закрыто
        /// </summary>
        public event WebConnectionFilter OnConnectRemoteEP;

        /// <summary>
        /// Walks each event's invocation list from the last delegate to the first and unsubscribes
        /// each one, so every event is null afterwards. Removing from the end matches how delegate
        /// removal picks the last matching entry, so duplicate subscriptions are also cleared.
        /// </summary>
        public void CleanupEvents() {
            if (OnRequest != null) {
                System.Delegate[] list = OnRequest.GetInvocationList();            
                for (int i = list.Length - 1; i >= 0; i--)
                    OnRequest -= (WebRequestInvoker)list[i];            
            }
            if (OnRequestContent != null) {
                System.Delegate[] list = OnRequestContent.GetInvocationList();
                for (int i = list.Length - 1; i >= 0; i--)
                    OnRequestContent -= (WebRequestContentInvoker)list[i];                
            }
            if (OnRequestContentHeaders != null) {
                System.Delegate[] list = OnRequestContentHeaders.GetInvocationList();
                for (int i = list.Length - 1; i >= 0; i--)
                    OnRequestContentHeaders -= (WebRequestContentHeadersInvoker)list[i];               
            }
            if (OnRequestMulti != null) {
                System.Delegate[] list = OnRequestMulti.GetInvocationList();
                for (int i = list.Length - 1; i >= 0; i--)
                    OnRequestMulti -= (WebRequestMultiInvoker)list[i];                
            }
            if (OnConnectRemoteEP != null) {
                System.Delegate[] list = OnConnectRemoteEP.GetInvocationList();
                for (int i = list.Length - 1; i >= 0; i--)
                    OnConnectRemoteEP -= (WebConnectionFilter)list[i];                
            }
        }

        /// <summary>
        /// Запрет экземпляров
        /// </summary>
        private WebServerEngine() {
        }

        /// <summary>
        /// Runs the same create, configure and start sequence as Start, so the instance is
        /// listening as soon as Init returns.
        /// </summary>
        private WebServerEngine( IPAddress ipinterface, Int32 port) {
            CreateListener();
            InitListener(ipinterface, port);
            StartListener();
        }

        /// <summary>
        /// Создать слушатель и назначить обработчик входящих соединений
        /// </summary>
        private void CreateListener() {
            m_TcpSocket = new TcpSocketListener();
            // Every accepted socket is handed to HandleConnection. This must be set before Start,
            // because a fresh listener has no callback otherwise.
            m_TcpSocket.HandleClientConnInvoker = HandleConnection;
        }

        /// <summary>
        /// инициализация листенеров локальным айпи адресом и портом
        /// </summary>               
        private void InitListener( IPAddress ipinterface, Int32 port ) {
            // Precondition: CreateListener must have run first. Start and the private constructor
            // keep this order.
            if (m_TcpSocket == null)
                throw new ArgumentNullException("TcpSocket is null");
            m_TcpSocket.LocalPort = port;
            m_TcpSocket.IpInterface = ipinterface;
            // The name is the port prefixed by a colon, e.g. port 8080 gives ":8080".
            m_TcpSocket.Name = String.Format(":{0}",port);
        }

        private void StartListener() {
            if (m_TcpSocket == null)
                throw new ArgumentNullException("TcpSocket is null");
            m_TcpSocket.Start();            
        }

        private void StopListener() {
            if (m_TcpSocket == null)
                throw new ArgumentNullException("TcpSocket is null");
            m_TcpSocket.Stop();            
        }

        /// <summary>
        /// Запустить сервер
        /// Пересоздает слушатель
        /// </summary>
        public void Start(IPAddress ipinterface, Int32 port)   {
            // A listener that is already running is kept. Otherwise a new listener replaces the
            // previous one.
            if (m_TcpSocket != null && m_TcpSocket.IsRunning) return;
            // The stopped or missing listener is discarded and a new one with the HandleConnection
            // callback takes its place, so the address and port are applied to a fresh object.
            CreateListener();

           
            if (m_TcpSocket == null) throw new ArgumentNullException("TcpSocket is null");
            if (m_TcpSocket.IsRunning) return;
            InitListener(ipinterface, port);
            StartListener();
        }

        public void Stop() {
            // Throws when no listener was ever created, e.g. after the parameterless Init with no
            // Start call. Calling Stop on a listener that is already stopped does nothing.
            if (m_TcpSocket == null) throw new ArgumentNullException("TcpSocket is null");

            if (m_TcpSocket.IsRunning) StopListener();
        }

        public Boolean IsStarted {
            get {
                // False before any listener exists, so it is safe to query right after the
                // parameterless Init.
                if (m_TcpSocket == null) return false;
                return m_TcpSocket.IsRunning;
            }
        }

        #region Обработка соединений
        /// <summary>
        /// Обработчик входящего соединения
        /// </summary>
        private void HandleConnection(Socket sock) {

            // Wraps the socket in the one-element array that HandleClientConnectionAsync reads
            // from index 0. The whole connection is then served on the thread that invoked this
            // callback.
            Object[] param = new Object[1] { sock };
            HandleClientConnectionAsync(param);
        }


        /// <summary>
        /// Фильтровать входящие соединения
        /// </summary>
        private Boolean FilterRemoteEP(IPEndPoint remoteep) {
            // With several subscribers, invoking the multicast delegate returns the value of the
            // last one. True means the connection is refused and closed.
            if (OnConnectRemoteEP != null)
                return OnConnectRemoteEP(remoteep);
            return false;
        }


        /// <summary>
        /// Returns null when there are no header lines. Otherwise the first line supplies the
        /// method and URL, and the remaining "name: value" lines fill the known fields; any line
        /// that is not recognised is skipped.
        /// </summary>
        private TcpHeaderInfo ParseHeaders(StringCollection headers) {
            if (headers == null || headers.Count == 0)
                return null;
            // Разбираем первую строку заголовка
            TcpHeaderInfo retheader = new TcpHeaderInfo();
            String line1 = headers[0];
            // Empty tokens from repeated spaces are skipped. A token that starts with
            // TcpConnection.http_ (compared case-insensitively) ends the scan. The counter is not
            // advanced after the URL, so a further token before that point would replace the URL.
            String[] arr = line1.Split(' ');
            int i = 0;
            for (int j = 0; j < arr.Length; j++) {
                String s1 = arr[j].Trim();
                if (s1 == "") continue;
                if (s1.ToUpper().StartsWith(TcpConnection.http_.ToUpper())) break;
                switch (i) {
                    case 0: // первый parameter - метод
                        retheader.Method = s1;
                        i++;
                        break;
                    case 1: // второй параметр - url
                        retheader.PageFull = s1;
                        retheader.Page = s1;
                        // Splits at the first '?'. For example, "/a?x=1&y=2" gives Page "/a" and
                        // Parameters "x=1&y=2". Without '?', Parameters stays "".
                        int k = s1.IndexOf("?");
                        if (k >= 0) {
                            retheader.Page = s1.Substring(0, k);
                            retheader.Parameters = s1.Substring(k + 1, s1.Length - k - 1);
                        }
                        break;
                }
            }
            // Разбираем остальные строки заголовка
            String[] arrBaseAtuh = null;
            for (int ih = 1; ih < headers.Count; ih++) {
                String s = headers[ih];
                // Lines without ':' are ignored. The name is compared lower-cased but not trimmed,
                // while the value is trimmed. When a header repeats, the later line overwrites the
                // earlier one.
                int k = s.IndexOf(":");
                if (k >= 0) {
                    String ss1 = s.Substring(0, k);
                    String ss2 = s.Substring(k + 1, s.Length - k - 1).Trim();

                    switch (ss1.ToLower()) {
                        case "connection":
                            // Set when the value contains "keep-alive" in any case, e.g.
                            // "Keep-Alive, Upgrade" gives true.
                            retheader.KeepAlive = ss2.ToLower().IndexOf("keep-alive") >= 0;
                            break;
                        case "host":
                            retheader.Host = ss2;
                            break;
                        case "user-agent":
                            retheader.UserAgent = ss2;
                            break;
                        case "content-type":
                            retheader.ContentType = ss2;
                            break;

                        case "te":
                            retheader.TE = ss2;
                            break;

                        // Получили от хоста что нам нужна авторизация
                        case "authorization":
                        case "www-authenticate":
                            // Only the "Basic <base64>" form is decoded. Both header names fill
                            // the same host credential fields, and credentials are kept only when
                            // the decoded text contains a ':'.
                            arrBaseAtuh = ss2.Split(' ');
                            if (arrBaseAtuh.Length >= 2) {
                                if (arrBaseAtuh[0].ToLower() == "basic") {
                                    String sss = Crypt.FromB64(arrBaseAtuh[1]);
                                    // The decoded text is split at the first ':' only, so a
                                    // password keeps any colons it contains.
                                    String[] arrss = sss.Split(new char[] { ':' }, 2);
                                    if (arrss.Length >= 2) {
                                        retheader.HostBaseAuth = true;
                                        retheader.HostLogin = arrss[0];
                                        retheader.HostPassword = arrss[1];
                                    }
                                }
                            }
                            break;

                        // Получили от прокси что нам нужна авторизация
                        case "proxy-authorization":
                            // The same Basic decoding as for the host credentials, stored in the
                            // proxy fields instead.
                            arrBaseAtuh = ss2.Split(' ');
                            if (arrBaseAtuh.Length >= 2) {
                                if (arrBaseAtuh[0].ToLower() == "basic") {
                                    String sss = Crypt.FromB64(arrBaseAtuh[1]);
                                    String[] arrss = sss.Split(new char[] { ':' }, 2);
                                    if (arrss.Length >= 2) {
                                        retheader.ProxyBaseAuth = true;
                                        retheader.ProxyLogin = arrss[0];
                                        retheader.ProxyPassword = arrss[1];
                                    }
                                }
                            }
                            break;

                        case "cookie":
                            retheader.Cookie = ss2;
                            // Each ';'-separated pair is split on '=', and only the first two
                            // parts are used, so "a=b=c" yields value "b". Names are matched
                            // exactly and are case-sensitive.
                            String[] arrcookie = ss2.Split(';');
                            for (int ic = 0; ic < arrcookie.Length; ic++) {
                                String ssc = arrcookie[ic].Trim();
                                string[] cookieparam = ssc.Split('=');
                                if (cookieparam.Length >= 2) {
                                    string cookieparam0 = cookieparam[0].Trim();
                                    string cookieparam1 = cookieparam[1].Trim();
                                    switch (cookieparam0) {
                                        case "OktZyxSessionId":
                                            retheader.CookieSession = cookieparam1.Trim();
                                            break;
                                        case "OktZyxService":
                                            retheader.CookieService = cookieparam1.Trim();
                                            break;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            return retheader;
        }

        /// <summary>
        /// Обработка соединения на одном сокетном объекте.
        /// В одном сокетном объекте возможен обмен
        /// любым числом сообщений - слушателем ведется счетчик обмена
        /// и если он истекает - закрывается соединение. 
        /// Обработка (любого числа) сообщений идет в одном потоке
        /// </summary>
        private void HandleClientConnectionAsync(Object[] param) {
            // Serves any number of requests on one socket. Each pass reads one request, answers
            // it, and then decides whether to wait for the next one.
            Socket sock = param[0] as Socket;
            TcpConnection conn = new TcpConnection();
            IPEndPoint remep;
            try {
                // A socket that has already disconnected is dropped without calling any close
                // routine.
                if (!sock.Connected) return;

                remep = sock.RemoteEndPoint as IPEndPoint;
                // Игнорировать подключение
                if (FilterRemoteEP(remep)) {
                    TcpLog.Write("WebServer connection denied (" + remep.ToString() + ")");
                    // A refused peer gets no HTTP reply; the socket is closed straight away.
                    conn.SocketClosing(sock);
                    return;
                }

            } catch (Exception ee) { Log.Write(ee.ToString()); return; }



            // Starts at 5 and drops by one on every pass, but each successfully sent response adds
            // one back. So only passes that end without a handler response (the CONNECT reply, the
            // 400 and 405 replies) use up the budget: five such passes in a row end the loop and close
            // the connection.
            int IterCounter = 5;
            // Counts read passes from 1 upward and is passed to OnRequestMulti subscribers as
            // readiteration.
            int ReadIterator = 0;

            // One identifier per connection, the same for every request read on this socket.
            Guid ConnectionId = Guid.NewGuid();

            // Shared by every OnRequestMulti call on this connection, so a handler can keep state
            // between requests on the same socket.
            Hashtable cache = new Hashtable();
            string lineend = " @@@ ---------------------------------------------------------------  ";

            try {
                TcpLog.Write("-> TCP Listener " + (m_TcpSocket.LocalPort).ToString() + ". Start reading... \n" + lineend);

                // Starts as true and is updated only from a request's Connection header. It lives
                // across passes, so a request without that header keeps the previous request's
                // choice.
                bool firstclose = true;
                do {
                    TcpLog.Write("...Waiting for data from socket...");
                    IterCounter--;
                    ReadIterator++;

                    // Set when a reply has already been sent in this pass, so the request handlers
                    // below are skipped.
                    bool bomb = false;

                    StringCollection retheaders = new StringCollection();
                    TcpHeaderInfo headerinfo = null;
                    CHttpContent incontent = null;

                    // Blocks until headers and content arrive or the read ends. The value 30000 is
                    // passed as the timeout.
                    EHttpConnectionResult readres = conn.Sock_ReadHttpDataAsync(sock,
                        30000,
                        out retheaders, out incontent);

                    switch (readres) {
                        case EHttpConnectionResult.SockWasClosed:
                            TcpLog.Write("Received 0. Stop connection asked.");
                            // The peer closed its side, so the socket is closed with the graceful
                            // routine and no reply is sent.
                            conn.SocketGracefulClosing2(sock);
                            return;

                        case EHttpConnectionResult.ReceiveTimeout:
                            TcpLog.Write("Receive Timeout. Closing");
							conn.SocketClosing ( sock );
                            return;
                        case EHttpConnectionResult.Success:
                            // Заголовки и содержимое получены
                            headerinfo = ParseHeaders(retheaders);

                            if (headerinfo != null) {
                                // The method is compared in upper case. An empty Method, the
                                // default when the request line had no tokens, falls to the 405
                                // branch.
                                switch (headerinfo.Method.ToUpper()) {

                                    case "CONNECT":
                                        TcpLog.Write("CONNECT. Proxy connect. Responsing 200 Connected");
                                        // After the 200 reply the loop reads again on the same
                                        // socket. A failed send ends the connection without
                                        // further closing here.
                                        if (conn.Sock_HttpSendResponse(sock, TcpConnection.http_200Connected))
                                            bomb = true;
                                        else return;
                                        break;

                                    case "GET":
                                        // For GET, the query string replaces any read content.
                                        // Handlers therefore receive the parameters as the content
                                        // bytes, and an empty query gives zero-length content.
                                        incontent = new CHttpContent(UTF8Encoding.UTF8.GetBytes(headerinfo.Parameters));
                                        break;

                                    case "POST":
                                        // After the 400 is sent, bomb is set, so the handlers
                                        // do not run for this request.
                                        if (incontent == null || incontent.ContentLen == 0) {
                                            TcpLog.Write("POST. Receive Error. Responsing 400 Bad Request");
                                            if (!conn.Sock_HttpSendResponse(sock, TcpConnection.http_400BadRequest)) return;
                                            bomb = true;
                                        }
                                        break;

                                    default:
                                        TcpLog.Write("Unknown method query: " + headerinfo.Method + ". Responsing 405 Method Not Allowed");
                                        // As with the POST error, the handlers do not run after
                                        // the 405.
                                        if (!conn.Sock_HttpSendResponse(sock, TcpConnection.http_405NotAllowed)) return;
                                        bomb = true;
                                        break;
                                }
                            }
                            break;
                        case EHttpConnectionResult.ReceiveError:
                        default:
                            // Any read result other than the ones above is answered with 400. Like
                            // the other direct replies, it consumes one unit of the pass budget.
                            TcpLog.Write("Receive Error. Responsing 400 Bad Request");
                            if (conn.Sock_HttpSendResponse(sock, TcpConnection.http_400BadRequest))
                                bomb = true;
                            else
                                return;
                            break;
                    }

                    if (!bomb) {
                        String sUrlFull = headerinfo.PageFull; //полный url вместе с параметрами командной строки
                        String sUrlCut = headerinfo.Page; //url без параметров командной строки

                        // Only the first 1200 bytes are decoded for logging, and the log shows at
                        // most 250 characters. For example, a 1000-byte ASCII body logs 250
                        // characters followed by "... [1000]".
                        string 
                        incontentstring = UTF8Encoding.UTF8.GetString(incontent.GetFirstBytes(1200));
                        string incontentstringshort = incontentstring.Substring(0, Math.Min(250, incontentstring.Length));
                        if (incontentstringshort.Length < incontentstring.Length)
                            incontentstringshort += String.Format("... [{0}]", incontent.ContentLen);

                        TcpLog.Write("Read content: " + "\n\t" + incontentstringshort);

                        // Any bytes still waiting on the socket are read here and used only for
                        // the log. They are not passed to the handlers.
                        byte[] afterheaders = conn.Sock_ReadToEnd(sock);
                        if (afterheaders != null) {
                            string afterheadersstring = UTF8Encoding.UTF8.GetString(afterheaders);
                            string afterheadersshort = afterheadersstring.Substring(0, Math.Min(250, afterheadersstring.Length));
                            if (afterheadersshort.Length < afterheadersstring.Length)
                                afterheadersshort += String.Format("... [{0}]", afterheadersstring.Length);
                            TcpLog.Write("Read after: " + "\n\t" + afterheadersshort);
                        }

                        // A Connection value containing "keep-alive" keeps the socket open after
                        // the reply, and one containing "close" ends it. Other values leave
                        // firstclose unchanged.
                        for (int i = 0; i < retheaders.Count; i++) {
                            String header = retheaders[i];
                            int hi = header.IndexOf(":");
                            if (hi >= 0) {
                                String hname = retheaders[i].Substring(0, hi).Trim();
                                String hval = retheaders[i].Remove(0, hi + 1).Trim();
                                switch (hname.ToLower()) {
                                    case "connection":
                                        if (hval.ToLower().IndexOf("keep-alive") >= 0) {
                                            firstclose = false;
                                        } else
                                            if (hval.ToLower().IndexOf("close") >= 0) {
                                                firstclose = true;
                                            }
                                        break;
                                }
                            }
                        }

                        // This status is used only if no handler overwrites it. The handler's
                        // returned string is what gets sent as the response.
                        String either = TcpConnection.http_200OK;
                        Byte[] retcontent = null;
                        StringCollection retadditionalheaders = null;
                        Boolean RepeatConnectionAsked = false;
                        Boolean CloseConnectionAsked = false;
                        Boolean sended = false;

                        // Guarantees a content object for the GetFirstBytes calls below. Every
                        // handler receives at most the first 65536 bytes.
                        if (incontent == null) incontent = new CHttpContent();

                        #region отработать обработчики WS     
                        // The branches form an else-if chain, so only the first event kind that
                        // has subscribers runs, in this order. If none has subscribers, sended
                        // stays false and the connection is closed below.
                        if (OnRequest != null) {
                            either = OnRequest(sUrlCut, sUrlFull, incontent.GetFirstBytes(65536));
                            sended = conn.Sock_HttpSendResponse(sock, either);

                        } else if (OnRequestContent != null) {
                            either = OnRequestContent(sUrlCut, sUrlFull, incontent.GetFirstBytes(65536), out retcontent);
                            // A null content sends the bare response. Otherwise the content is
                            // sent with an HTML UTF-8 Content-Type header.
                            if (retcontent == null) {
                                sended = conn.Sock_HttpSendResponse(sock, either);
                            } else {
                                StringCollection addheaders = new StringCollection();
                                addheaders.Add("Content-Type: text/html; charset=UTF-8");
                                CHttpContent TempContent = new CHttpContent(retcontent);
                                sended = conn.Sock_HttpSendResponse(sock, either, addheaders, TempContent, Int32.MaxValue);
                            }

                        } else if (OnRequestContentHeaders != null) {
                            either = OnRequestContentHeaders(sUrlCut, sUrlFull, retheaders, incontent.GetFirstBytes(65536), out retcontent, out retadditionalheaders);

                            // When both out values are null, the bare response is sent. Otherwise,
                            // missing headers are replaced by the default HTML UTF-8 Content-Type.
                            if (retadditionalheaders == null && retcontent == null) {
                                sended = conn.Sock_HttpSendResponse(sock, either);
                            } else {
                                if (retadditionalheaders == null) {
                                    retadditionalheaders = new StringCollection();
                                    retadditionalheaders.Add("Content-Type: text/html; charset=UTF-8");

                                }
                                CHttpContent TempContent = new CHttpContent(retcontent);
                                sended = conn.Sock_HttpSendResponse(sock, either, retadditionalheaders, TempContent, Int32.MaxValue);
                            }
                        } else if (OnRequestMulti != null) {
                            WebRequestParam wrp = new WebRequestParam();
                            wrp.page = sUrlCut;
                            wrp.pagefull = sUrlFull;
                            wrp.inheaders = retheaders;
                            wrp.incontent = incontent;
                            wrp.incontentbytes = incontent.GetFirstBytes(65536);



                            wrp.readiteration = ReadIterator;
                            wrp.connectionid = ConnectionId;
                            wrp.sock = sock;
                            wrp.remoteep = sock.RemoteEndPoint as IPEndPoint;

                            wrp.cache = cache;


                            wrp.pageparameters = headerinfo.Parameters;
                            String pageparameters = wrp.pageparameters;
                            // Parameters come from the URL query. Only when the query is empty and
                            // the body is form-urlencoded (ignoring anything after ';') is the
                            // body used instead.
                            if (pageparameters == "") {
                                String contenttype = "";
                                for (int i = 0; i < retheaders.Count; i++) {
                                    if (retheaders[i].ToLower().StartsWith("content-type:")) {
                                        // 13 is the length of "content-type:". Parameters after
                                        // ';' such as "; charset=UTF-8" are ignored in the
                                        // comparison below.
                                        contenttype = retheaders[i].Remove(0, 13).Trim();
                                        break;
                                    }
                                }
                                if (contenttype.Split(';')[0].Trim() == "application/x-www-form-urlencoded")
                                    pageparameters = UTF8Encoding.UTF8.GetString(wrp.incontentbytes);
                            }

                            // Only pieces with exactly one '=' are kept. Names are trimmed and
                            // lower-cased, and values are trimmed and URL-decoded. For example,
                            // "A=1&b=2&a=3&x" gives paramhash a=3, b=2, while paramlist keeps
                            // [a,1],[b,2],[a,3] in order; "x" is dropped.
                            String[] presparams = pageparameters.Split('&');
                            wrp.paramhash = new Hashtable();
                            wrp.paramlist = new ArrayList();
                            for (int i = 0; i < presparams.Length; i++) {
                                String sparam = presparams[i];
                                String[] presparamnameval = sparam.Split('=');
                                if (presparamnameval.Length == 2) {
                                    String presparamname = presparamnameval[0].Trim().ToLower();
                                    String presparamval = presparamnameval[1].Trim();
                                    presparamval = Crypt.FromUrlEncodeUTF8(presparamval);
                                    wrp.paramhash[presparamname] = presparamval;
                                    wrp.paramlist.Add(new String[] { presparamname, presparamval });
                                }
                            }
                            either = OnRequestMulti(wrp);
                            // An empty return string lets the handler supply the response through
                            // wrp.response instead.
                            if (either == "")
                                either = wrp.response;
                            retadditionalheaders = wrp.outheaders;
                            retcontent = wrp.outcontentbytes;
                            RepeatConnectionAsked = wrp.waitrepeatrequest;
                            CloseConnectionAsked = wrp.closeconnection;



                            // A ready CHttpContent in outcontent takes priority over
                            // outcontentbytes.
                            CHttpContent TempContent = wrp.outcontent;
                            if (TempContent == null)
                                TempContent = new CHttpContent(retcontent);
                            // With no extra headers and zero-length content, the bare response is
                            // sent. Otherwise the HTML UTF-8 Content-Type is added when the
                            // handler gave no headers.
                            if (retadditionalheaders == null && TempContent.ContentLen == 0) {
                                sended = conn.Sock_HttpSendResponse(sock, either);
                            } else {
                                if (retadditionalheaders == null) {
                                    retadditionalheaders = new StringCollection();
                                    retadditionalheaders.Add("Content-Type: text/html; charset=UTF-8");

                                }
                                sended = conn.Sock_HttpSendResponse(sock, either, retadditionalheaders, TempContent, Int32.MaxValue);
                            }
                        }

                        #endregion

                        TcpLog.Write("Sending '" + either + "'");

                        if (sended) {
                            // Wait next client request and/or close connection
                            if (firstclose && !RepeatConnectionAsked || CloseConnectionAsked) break;

                            // Gives back the unit taken at the start of the pass, so successful
                            // replies never use up the budget.
                            IterCounter++;

                        } else {
                            // Reached when a send failed or when no request event had subscribers.
                            conn.SocketClosing(sock);
                            return;
                        }

                    }
                } while (IterCounter > 0);
                // Reached when the loop breaks after a reply or when the pass budget reaches zero.
                conn.SocketClosingProxy(sock);

            } catch (Exception ee) {
                Log.Write(ee.ToString());
                TcpLog.Write("Error on TCP socket. " + ee.Message);
                // Any exception during the exchange is logged and the socket is closed. The
                // finally block still writes the end-of-connection log line.
                conn.SocketClosing(sock);
            } finally {

                TcpLog.Write("<- TCP Listener " + (m_TcpSocket.LocalPort).ToString() + ". Socket finished -------------------");
            }
        }
        #endregion

        /// <summary>
        /// Holds the parsed request line and known headers. Every string starts as "", so a header
        /// that is absent leaves "" rather than null.
        /// </summary>
        public class TcpHeaderInfo {
            public bool HostBaseAuth = false;
            public bool ProxyBaseAuth = false;

            /// <summary>
            /// Set from the Connection header. The connection loop reads the raw headers itself to
            /// decide whether to keep the socket open.
            /// </summary>
            public bool KeepAlive = false;

            public string Method = "";
            public string PageFull = "";
            public string Page = "";
            public string Parameters = "";
            public string Host = "";
            public string UserAgent = "";
            public string HostLogin = "";
            public string HostPassword = "";
            public string ProxyLogin = "";
            public string ProxyPassword = "";
            public string TE = "";
            public string ContentType = "";
            public string Cookie = "";
            public string CookieSession = "";
            public string CookieService = "";
        }
    }

    /// <summary>
    /// Each delegate returns the response that is sent back. The content-returning delegates also
    /// report the body, and optionally the headers, through out parameters.
    /// </summary>
    public delegate String WebRequestInvoker(String sPage, String sFullPage, Byte[] postcontent);
    public delegate String WebRequestContentInvoker(String sPage, String sFullPage, Byte[] postcontent, out Byte[] content);
    public delegate String WebRequestContentHeadersInvoker(String sPage, String sFullPage, StringCollection headerscoll, Byte[] incontent, out Byte[] outcontent, out StringCollection outheaders);
    public delegate String WebRequestMultiInvoker(WebRequestParam wrp);
    /// <summary>
    /// Returning true refuses the remote endpoint, and the socket is closed without a reply.
    /// </summary>
    public delegate Boolean WebConnectionFilter(IPEndPoint remoteep);




    /// <summary>
    /// Carries one request to OnRequestMulti subscribers and carries their answer back. The engine
    /// fills the incoming fields before the call and reads the outgoing fields afterwards.
    /// </summary>
    public class WebRequestParam {
        ///
        ///incoming parameters
        ///
        public StringCollection inheaders;

        /// <summary>
        /// Holds at most the first 65536 bytes of incontent.
        /// </summary>
        public Byte[] incontentbytes;
        public CHttpContent incontent;

        /// <summary>
        /// paramhash keeps the last value for each lower-cased name, while paramlist keeps every
        /// name/value pair in request order.
        /// </summary>
        public Hashtable paramhash;
        public ArrayList paramlist;

        /// <summary>
        /// Starts at 1 for the first read on a connection.
        /// </summary>
        public Int32 readiteration;

        public Socket sock;
        public IPEndPoint remoteep;

        public Guid connectionid = Guid.Empty;

        /// <summary>
        /// The same Hashtable object for every request on one connection. A new one is made for
        /// each connection.
        /// </summary>
        public Hashtable cache;
        ///
        ///outgoing parameters
        ///
        public StringCollection outheaders;
        public Byte[] outcontentbytes;
        public CHttpContent outcontent;
        /// <summary>
        /// Sent when the handler returns an empty string.
        /// </summary>
        public String response = "";
        /// <summary>
        /// Keeps the connection open for another request even when the client did not ask for
        /// keep-alive.
        /// </summary>
        public Boolean waitrepeatrequest;
        /// <summary>
        /// Ends the connection after this reply, whatever the other settings say.
        /// </summary>
        public Boolean closeconnection;



        public String page = "";
        public String pagefull = "";
        public String pageparameters = "";

        public WebRequestParam() {
        }
    }
}
