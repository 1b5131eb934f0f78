/*
 * Runs the HTTP request loop for connections handed over by linked WebServerListener instances,
 * and lets subscribers filter clients and answer requests through three events. Linking a listener
 * gives it this engine's single query delegate, which calls wsl_OnWebHttpConnection with the
 * socket, an optional already-parsed first request and the TcpConnection helper. That method
 * filters the remote endpoint, then reads requests one after another. It answers bad or
 * unsupported requests itself and passes good ones to OnRequestContent or, when that has no
 * subscribers, to OnRequestMulti. Each connection keeps its own id and cache across its requests,
 * and the socket is closed when the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading;

using lanvaria.LogServer;
using lanvaria.Objects;

namespace lanvaria.Tcp.WSEngine
{
   public class WebServerHttpEngine
    {
        /// <summary>
        /// Backing delegate for OnRequestContent, read directly by the request loop, so null means
        /// no content handler is subscribed.
        /// </summary>
        private WebRequestContentInvoker h_OnRequestContent;
        /// <summary>
        /// Adds and removes subscribers without a lock. Each pass builds a new combined delegate
        /// from a snapshot and stores it only if the field still holds that snapshot, retrying when
        /// another thread changed it in between. Delegates are immutable, so a request reading the
        /// field during an update sees either the whole old list or the whole new one.
        /// </summary>
        public event WebRequestContentInvoker OnRequestContent
        {
            add
            {
                WebRequestContentInvoker _origin;
                WebRequestContentInvoker _new;
                do
                {
                    _origin = h_OnRequestContent;
                    _new = (WebRequestContentInvoker)Delegate.Combine(_origin, value);
                } while (_origin != Interlocked.CompareExchange<WebRequestContentInvoker>(ref h_OnRequestContent, _new, _origin));
            }
            remove
            {
                WebRequestContentInvoker _origin;
                WebRequestContentInvoker _new;
                do
                {
                    _origin = h_OnRequestContent;
                    _new = (WebRequestContentInvoker)Delegate.Remove(_origin, value);
                } while (_origin != Interlocked.CompareExchange<WebRequestContentInvoker>(ref h_OnRequestContent, _new, _origin));
            }
        }

        private WebRequestMultiInvoker h_OnRequestMulti;
        /// <summary>
        /// Same compare-and-swap pattern as OnRequestContent; subscribers here are called only when
        /// OnRequestContent has none.
        /// </summary>
        public event WebRequestMultiInvoker OnRequestMulti
        {
            add
            {
                WebRequestMultiInvoker _origin;
                WebRequestMultiInvoker _new;
                do
                {
                    _origin = h_OnRequestMulti;
                    _new = (WebRequestMultiInvoker)Delegate.Combine(_origin, value);
                } while (_origin != Interlocked.CompareExchange<WebRequestMultiInvoker>(ref h_OnRequestMulti, _new, _origin));
            }
            remove
            {
                WebRequestMultiInvoker _origin;
                WebRequestMultiInvoker _new;
                do
                {
                    _origin = h_OnRequestMulti;
                    _new = (WebRequestMultiInvoker)Delegate.Remove(_origin, value);
                } while (_origin != Interlocked.CompareExchange<WebRequestMultiInvoker>(ref h_OnRequestMulti, _new, _origin));
            }
        }

        private WebConnectionFilter h_OnConnectRemoteEP;
        /// <summary>
        /// Same compare-and-swap pattern; a subscriber returns true to refuse a client endpoint.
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
        /// Detaches every current subscriber of the three events. Each invocation list is a
        /// snapshot taken before removal, and each entry goes through the event's own remove
        /// accessor, so the compare-and-swap rules still hold; a handler added after the snapshot
        /// stays attached.
        /// </summary>
        public void CleanupEvents()
        {
            if (h_OnRequestContent != null)
            {
                Delegate[] _dlgs = h_OnRequestContent.GetInvocationList();
                for (int i = _dlgs.Length - 1; i >= 0; i--)
                {
                    OnRequestContent -= (WebRequestContentInvoker)_dlgs[i];
                }
            }

            if (h_OnRequestMulti != null)
            {
                Delegate[] _dlgs = h_OnRequestMulti.GetInvocationList();
                for (int i = _dlgs.Length - 1; i >= 0; i--)
                {
                    OnRequestMulti -= (WebRequestMultiInvoker)_dlgs[i];
                }
            }

            if (h_OnConnectRemoteEP != null)
            {
                Delegate[] _dlgs = h_OnConnectRemoteEP.GetInvocationList();
                for (int i = _dlgs.Length - 1; i >= 0; i--)
                {
                    OnConnectRemoteEP -= (WebConnectionFilter)_dlgs[i];
                }
            }
        }

       /// <summary>
       /// The one delegate this engine hands to every listener; creating it once in the constructor
       /// lets link and unlink pass the same instance.
       /// </summary>
       private WebConnectionQueryInvoker h_Query;
       private List<WebServerListener> m_Listeners;

       public WebServerHttpEngine()
       {
           m_Listeners = new List<WebServerListener>();
           h_Query = new WebConnectionQueryInvoker(wsl_OnWebHttpConnection);
       }

        /// <summary>
        /// Registers a listener at most once: one already in the list is neither linked again nor
        /// added a second time.
        /// </summary>
        public void LinkToWebServerListener(WebServerListener wsl)
       {
           if (!m_Listeners.Contains(wsl))
           {
               wsl.LinkHttp(h_Query);
               m_Listeners.Add(wsl);
           }
       }

       public void UnlinkWebServerListener(WebServerListener wsl)
       {
            // Walks backwards so RemoveAt does not shift an unvisited entry into the current
            // index; every entry equal to wsl is unlinked and removed.
            for (int i = m_Listeners.Count - 1; i >= 0; i--)
	        {
                if (m_Listeners[i] == wsl)
                {
                    m_Listeners[i].UnlinkHttp(h_Query);
                    m_Listeners.RemoveAt(i);
                }
	        }
       }

       /// <summary>
       /// Unlinks each listener before clearing, so none keeps calling this engine after the list
       /// is emptied.
       /// </summary>
       public void UnlinkAllWebServerListeners()
       {
           for (int i = 0; i < m_Listeners.Count; i++)
           {
               m_Listeners[i].UnlinkHttp(h_Query);
           }
           m_Listeners.Clear();
       }

       public List<WebServerListener> GetCurrentWebServerListeners()
       {
           // Returns the engine's own list rather than a copy, so a caller changing it changes
           // which listeners Ban, Unban and the unlink methods reach.
           return m_Listeners;
       }

       /// <summary>
       /// Asks every linked listener to ban the address and returns true if at least one reports
       /// success; with no listeners it returns false. The |= lets the loop continue after a
       /// success, so all listeners are reached.
       /// </summary>
       public bool Ban(IPAddress remote)
       {
           bool _res = false;
           for (int i = 0; i < m_Listeners.Count; i++)
           {
               _res |= m_Listeners[i].Ban(remote);
           }
           return _res;
       }

       /// <summary>
       /// Mirror of Ban: every listener is asked, and the result is true if any one of them reports
       /// the address unbanned.
       /// </summary>
       public bool Unban(IPAddress remote)
       {
           bool _res = false;
           for (int i = 0; i < m_Listeners.Count; i++)
           {
               _res |= m_Listeners[i].Unban(remote);
           }
           return _res;
       }

       //====

       private bool FilterRemoteEP(IPEndPoint remoteep)
        {
            // True means the client is refused. With no subscribers every endpoint is allowed;
            // with several, the delegate call returns only the last subscriber's result.
            return h_OnConnectRemoteEP != null && h_OnConnectRemoteEP(remoteep);
        }

        /// <summary>
        /// Serves one connection until it closes. hinfo1 and rcvcontent1 carry a request the
        /// listener already read, or are null when the listener passed the raw socket; tcp is the
        /// helper used for every read, send and close on isock.
        /// </summary>
        private void wsl_OnWebHttpConnection(WebServerListener sender, ISocketLike isock, TcpHeaderInfo hinfo1, CHttpContent rcvcontent1, TcpConnection tcp)
        {
            IPEndPoint _remoteep;
            try
            {
                // A disconnected socket ends the call at once, before any of the loop's log lines
                // are written.
                if (!isock.Connected)
                    return;

                // This check uses the engine's own OnConnectRemoteEP subscribers, separate from
                // the listener's filter.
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
                // Any exception while reading the endpoint or filtering is logged, and the method
                // returns before the request loop starts.
                Log.Write(ex.ToString());
                return;
            }

            // Budget of read passes. Each pass takes one, and a pass that hands a request to a
            // handler and keeps the connection open gives it back. So only passes answered here
            // with 200 Connected, 400 or 405 use it up: a CONNECT followed by four malformed
            // requests brings it to 0 and ends the loop.
            int _requestchanceleft = 5;
            int _iter = 0;

            // Both stay fixed for the whole connection and go to OnRequestMulti subscribers,
            // letting them tie several requests on one socket together and keep data between them
            // in the Hashtable.
            Guid _connectionid = Guid.NewGuid();
            Hashtable htcache = new Hashtable();

            IPEndPoint _serverep = isock.LocalEndPoint as IPEndPoint;
            // Used only in log lines and as WebRequestParam.listenerport; 0 when the local
            // endpoint is not an IPEndPoint.
            int _serverport = _serverep != null ? _serverep.Port : 0;

            string _logline = " @@@ ---------------------------------------------------------------  ";

            try
            {
                TcpLog.Write(String.Format("-> TCP Listener {0}. Start reading... \n{1}", _serverport, _logline));


                // Starts true and is examined only after a handler's response has been sent.
                bool _keepalive = true;
                do
                {
                    TcpLog.Write("...Waiting for data from socket...");
                    _requestchanceleft--;
                    _iter++;
                    bool _responsed = false; //если уже послали свой ответ, то ошибки обработки продолжения коннекта просто игнорируем


                    System.Collections.Specialized.StringCollection _inheaders = new System.Collections.Specialized.StringCollection();
                    TcpHeaderInfo _hinfo = null;
                    CHttpContent _rcvcontent = null;
                    EHttpConnectionResult _rres = EHttpConnectionResult.Success;

                    // The request the listener already parsed serves the first pass only; clearing
                    // both parameters makes every later pass read from the socket.
                    if (hinfo1 != null)
                    {
                        _hinfo = hinfo1;
                        _rcvcontent = rcvcontent1;
                        _inheaders = _hinfo.Headers;
                        hinfo1 = null;
                        rcvcontent1 = null;
                    }
                    else
                    {
                        // Waits for the next request, with 30000 as the timeout argument, and
                        // fills headers and body. A closed socket or a timeout ends the method
                        // here, and the finally block still writes the closing log line.
                        _rres = tcp.Sock_ReadHttpDataAsync(isock, 30000, out _inheaders, out _rcvcontent);
                        switch (_rres)
                        {
                            case EHttpConnectionResult.SockWasClosed: //stop connection
                                TcpLog.Write("Received 0. Stop connection asked.");
                                tcp.SocketGracefulClosing2(isock);
                                return;
                            case EHttpConnectionResult.ReceiveTimeout:
                                TcpLog.Write("Receive Timeout. Closing");
                                // A timeout here uses SocketAutoStop, while the listener's own
                                // reader calls SocketClosing for the same result.
                                tcp.SocketAutoStop(isock);
                                return;
                            case EHttpConnectionResult.Success:
                                {
                                    _hinfo = TcpHeaderInfo.ParseHeaders(_inheaders);
                                    if (_hinfo != null)
                                    {
                                        // Methods are matched case-insensitively after ToUpper. A
                                        // branch that answers on its own sets _responsed after a
                                        // successful send and returns at once when the send fails.
                                        switch (_hinfo.Method.ToUpper())
                                        {
                                            case "CONNECT":
                                                TcpLog.Write("CONNECT. Proxy connect. Responsing 200 Connected");
                                                // A tunnel request gets 200 Connected and no handler
                                                // call; the next pass reads from the same socket.
                                                if (tcp.Sock_HttpSendResponse(isock, TcpConnection.http_200Connected))
                                                {
                                                    _responsed = true;
                                                    break;
                                                }
                                                return;

                                            case "GET":
                                                {
                                                    // A GET carries its data in the query string, so
                                                    // that string, UTF-8 encoded, becomes the content
                                                    // the handlers receive; an empty query gives empty
                                                    // content.
                                                    _rcvcontent = new CHttpContent(System.Text.Encoding.UTF8.GetBytes(_hinfo.Parameters));
                                                    break;
                                                }
                                            case "POST":
                                                {
                                                    // A POST with no body gets 400 and sets
                                                    // _responsed, so the handler stage is skipped for
                                                    // this pass.
                                                    if (_rcvcontent == null || _rcvcontent.ContentLen == 0)
                                                    {
                                                        TcpLog.Write("POST. Receive Error. Responsing 400 Bad Request");
                                                        if (tcp.Sock_HttpSendResponse(isock, TcpConnection.http_400BadRequest))
                                                        {
                                                            _responsed = true;
                                                            break;
                                                        }
                                                        else
                                                            return;
                                                    }
                                                    break;
                                                }
                                            default:
                                                {
                                                    TcpLog.Write(string.Format("Unknown method query: {0}. Responsing 405 Method Not Allowed", _hinfo.Method));
                                                    // The 405 also sets _responsed, so the handler is
                                                    // not called after the refusal has been sent.
                                                    if (!tcp.Sock_HttpSendResponse(isock, TcpConnection.http_405NotAllowed))
                                                        return;
                                                    _responsed = true;
                                                    break;
                                                }
                                        }
                                    }
                                    break;
                                }

                            // ReceiveError and any other result are answered with 400, which uses
                            // up a pass, and the loop then reads again.
                            case EHttpConnectionResult.ReceiveError:
                            default:
                                {
                                    TcpLog.Write("Receive Error. Responsing 400 Bad Request");
                                    if (tcp.Sock_HttpSendResponse(isock, TcpConnection.http_400BadRequest))
                                    {
                                        _responsed = true;
                                        break;
                                    }
                                    else
                                        return;
                                }
                        }
                    }

                    //DONE! Обработана промежуточная TCP-часть.Пошли на сервера для исполнения запроса. 
                    // Промежуточная сторона закончена.............................................
                    if (!_responsed)
                    {
                        String _reqpagefull = _hinfo.PageFull;
                        String _reqpage = _hinfo.Page;

                        // Logs at most the first 250 characters of the first 1200 bytes of the
                        // body, then the full byte length: a 3000-byte body shows 250 characters
                        // followed by '... [3000]'.
                        string _textcontent = UTF8Encoding.UTF8.GetString(_rcvcontent.GetFirstBytes(1200));
                        string _textcontentShown = _textcontent.Substring(0, Math.Min(250, _textcontent.Length));
                        if (_textcontentShown.Length < _textcontent.Length) _textcontentShown += String.Format("... [{0}]", _rcvcontent.ContentLen);
                        TcpLog.Write(String.Format("Read content: {0}{1}", "\n\t", _textcontentShown));

                        // Drains whatever the socket still holds beyond the parsed request and
                        // logs it the same way; these bytes are only logged, never passed to the
                        // handlers.
                        byte[] _leftoverBytes = tcp.Sock_ReadToEnd(isock);
                        if (_leftoverBytes != null)
                        {
                            string _leftoverText = UTF8Encoding.UTF8.GetString(_leftoverBytes);
                            string _leftoverShown = _leftoverText.Substring(0, Math.Min(250, _leftoverText.Length));
                            if (_leftoverShown.Length < _leftoverText.Length) _leftoverShown += String.Format("... [{0}]", _leftoverText.Length);
                            TcpLog.Write(String.Format("Read after: {0}{1}", "\n\t", _leftoverShown));
                        }

                        // Only the lowercased Connection header is tested, by substring.
                        // keep-alive is checked first, so a value naming both takes that branch,
                        // and a value naming neither leaves _keepalive unchanged.
                        string _reqconnection = _hinfo.Connection.ToLower();
                        if (_reqconnection.IndexOf("keep-alive") >= 0)
                            _keepalive = false;
                        else
                            if (_reqconnection.IndexOf("close") >= 0)
                                _keepalive = true;

                        // Both handler branches overwrite this default. If neither event has
                        // subscribers nothing is sent, _responsed stays false and the socket is
                        // closed below.
                        string _outfirstheader = TcpConnection.http_200OK;
                        byte[] _outcontentbytes = null;

                        System.Collections.Specialized.StringCollection _outHeaders = null;
                        bool waitrepeatrequest = false;
                        bool closeconnection = false;

                        // Guarantees non-null content for the GetFirstBytes calls that follow.
                        if (_rcvcontent == null)
                            _rcvcontent = new CHttpContent();

                        // The handler gets the page, the full page and at most the first 64 KB of
                        // content. It returns the status line and may supply a body through the
                        // ref argument.
                        if (h_OnRequestContent != null)
                        {
                            _outfirstheader = h_OnRequestContent(_reqpage, _reqpagefull, _rcvcontent.GetFirstBytes(64 * 1024), ref _outcontentbytes);
                            // With no body, only the status line and a CORS header are sent. With
                            // a body, the type is fixed to UTF-8 HTML whatever the bytes are, and
                            // Int32.MaxValue is passed as the last send argument.
                            if (_outcontentbytes == null)
                            {
                                System.Collections.Specialized.StringCollection _outcontentheaders = new System.Collections.Specialized.StringCollection();
                                _outcontentheaders.Add("Access-Control-Allow-Origin: *");
                                _responsed = tcp.Sock_HttpSendResponse(isock, _outfirstheader, _outcontentheaders, null);
                            }
                            else
                            {
                                System.Collections.Specialized.StringCollection _outcontentheaders = new System.Collections.Specialized.StringCollection();
                                _outcontentheaders.Add("Content-Type: text/html; charset=UTF-8");
                                _outcontentheaders.Add("Access-Control-Allow-Origin: *");
                                CHttpContent _outcontent = new CHttpContent(_outcontentbytes);
                                _responsed = tcp.Sock_HttpSendResponse(isock, _outfirstheader, _outcontentheaders, _outcontent, Int32.MaxValue);
                            }
                        }
                        else
                            if (h_OnRequestMulti != null)
                            {
                                // Bundles everything about this request and connection for the
                                // handler, which answers by setting response fields on the same
                                // object; these are read back after the call.
                                WebRequestParam _multiwebrequest = new WebRequestParam();

                                _multiwebrequest.listenerport = _serverport; ;
                                _multiwebrequest.page = _reqpage;
                                _multiwebrequest.pagefull = _reqpagefull;
                                _multiwebrequest.inheaders = _inheaders;
                                _multiwebrequest.incontent = _rcvcontent;
                                _multiwebrequest.incontentbytes = _rcvcontent.GetFirstBytes(64 * 1024);
                                _multiwebrequest.readiteration = _iter;
                                _multiwebrequest.connectionid = _connectionid;
                                _multiwebrequest.UnderlyingSocket = isock;
                                _multiwebrequest.remoteep = isock.RemoteEndPoint as IPEndPoint;
                                _multiwebrequest.cache = htcache;
                                _multiwebrequest.pageparameters = _hinfo.Parameters;
                                _multiwebrequest.Listener = sender;

                                {
                                    // Parameters come from the query string when it is present,
                                    // otherwise from a form-encoded body.
                                    string _tmpcontent = _multiwebrequest.pageparameters;

                                    Encoding _parencoding = Encoding.UTF8;

                                    // Only an exactly empty query string leads to the body path.
                                    if (_tmpcontent == "")
                                    {
                                        string _tmpcontenttype = "";
                                        // The first Content-Type header wins; its name is matched
                                        // case-insensitively while its value keeps the client's
                                        // case.
                                        for (int i = 0; i < _inheaders.Count; i++)
                                        {
                                            if (_inheaders[i].ToLower().StartsWith("content-type:"))
                                            {
                                                _tmpcontenttype = _inheaders[i].Remove(0, "CONTENT-TYPE:".Length).Trim();
                                                break;
                                            }
                                        }

                                        // Accepts x-www-form-urlencoded and the same type without
                                        // the x- prefix, alone or followed by parameters. The
                                        // match is case-sensitive, and any other type leaves
                                        // _tmpcontent empty, so the split below yields no
                                        // parameters.
                                        if (_tmpcontenttype.Equals("application/www-form-urlencoded") ||
                                            _tmpcontenttype.StartsWith("application/www-form-urlencoded;") ||
                                            _tmpcontenttype.Equals("application/x-www-form-urlencoded") ||
                                            _tmpcontenttype.StartsWith("application/x-www-form-urlencoded;"))
                                        {
                                            // The body is read as UTF-8 only to find the
                                            // separators; the declared charset applies when each
                                            // value is URL-decoded.
                                            _tmpcontent = System.Text.Encoding.UTF8.GetString(_multiwebrequest.incontentbytes);

                                            //parse charset
                                            int _charsetpos = _tmpcontenttype.IndexOf("charset=");
                                            if (_charsetpos >= 0)
                                            {
                                                // Takes the text after 'charset=' up to the next
                                                // semicolon, so 'application/x-www-form-urlencoded;
                                                // charset=windows-1251; x=1' gives 'windows-1251',
                                                // passed to Utils.DefineCharset with UTF-8 as the
                                                // fallback argument.
                                                string _charsetstr = _tmpcontenttype.Remove(0, _charsetpos + 8);
                                                _charsetpos = _charsetstr.IndexOf(";");
                                                if (_charsetpos >= 0)
                                                    _charsetstr = _charsetstr.Substring(0, _charsetpos);

                                                _parencoding = Utils.DefineCharset(_charsetstr, UTF8Encoding.UTF8);
                                            }

                                        }
                                    }

                                    // Pairs that do not split into exactly two parts are skipped:
                                    // 'a=1&flag&b=x=y' yields only a. Keys are trimmed and
                                    // lowercased, and values are trimmed and URL-decoded. For a
                                    // repeated key paramhash keeps the last value, while paramlist
                                    // keeps every pair in order.
                                    String[] _params = _tmpcontent.Split(new char[] { '&' });
                                    _multiwebrequest.paramhash = new Hashtable();
                                    _multiwebrequest.paramlist = new ArrayList();

                                    for (int i = 0; i < _params.Length; i++)
                                    {
                                        String[] _parkeyvalue = _params[i].Split(new char[] { '=' });
                                        if (_parkeyvalue.Length == 2)
                                        {
                                            string _key = _parkeyvalue[0].Trim().ToLower();
                                            string _val = _parkeyvalue[1].Trim();
                                            _val = Crypt.FromUrlEncode(_val, _parencoding);

                                            _multiwebrequest.paramhash[_key] = _val;
                                            _multiwebrequest.paramlist.Add(new string[] { _key, _val });
                                        }
                                    }

                                    // An empty status returned by the handler falls back to the
                                    // response field it set on the request object.
                                    _outfirstheader = h_OnRequestMulti(_multiwebrequest);
                                    if (_outfirstheader == "") _outfirstheader = _multiwebrequest.response;
                                    _outHeaders = _multiwebrequest.outheaders;
                                    _outcontentbytes = _multiwebrequest.outcontentbytes;
                                    // Handler flags that decide below whether the connection stays
                                    // open.
                                    waitrepeatrequest = _multiwebrequest.waitrepeatrequest;
                                    closeconnection = _multiwebrequest.closeconnection;

                                    // A ready CHttpContent from the handler is preferred;
                                    // otherwise the raw output bytes are wrapped, null included.
                                    CHttpContent _outcontent = _multiwebrequest.outcontent ?? new CHttpContent(_outcontentbytes);
                                    // With no headers and an empty body only the status line is
                                    // sent. Otherwise a UTF-8 HTML Content-Type is added whenever
                                    // the handler's headers, compared case-insensitively, lack
                                    // one.
                                    if (_outHeaders == null && _outcontent.ContentLen == 0)
                                    {
                                        _responsed = tcp.Sock_HttpSendResponse(isock, _outfirstheader);
                                    }
                                    else
                                    {
                                        if (_outHeaders == null)
                                            _outHeaders = new System.Collections.Specialized.StringCollection();

                                        bool _contenttypesetted = false;
                                        for (int i = 0; i < _outHeaders.Count; i++)
                                        {
                                            if (_outHeaders[i].ToLower().StartsWith("content-type:"))
                                            {
                                                _contenttypesetted = true;
                                            }
                                        }
                                        if (!_contenttypesetted)
                                        {
                                            _outHeaders.Add("Content-Type: text/html; charset=UTF-8");
                                        }

                                        _responsed = tcp.Sock_HttpSendResponse(isock, _outfirstheader, _outHeaders, _outcontent, Int32.MaxValue);
                                    }
                                }
                            }

                        TcpLog.Write(String.Format("Sending '{0}'", _outfirstheader));

                        // Once a response is sent, the loop ends when _keepalive is true and the
                        // handler did not ask to wait for another request, or when it asked to
                        // close. Otherwise the pass is given back and the next request is read.
                        if (_responsed)
                        {
                            if ((_keepalive && !waitrepeatrequest) || closeconnection)
                            {
                                break;
                            }
                            else
                            {
                                _requestchanceleft++;
                            }
                        }
                        else
                        {
                            //error - broke connection
                            tcp.SocketClosing(isock);
                            return;
                        }
                    }

                } while (_requestchanceleft > 0);

                // Normal end of the loop, reached by the break above or by running out of passes.
                tcp.SocketClosingProxy(isock);
               
            }
            catch (Exception ex)
            {
                // Any exception in the loop is written to both logs, and the socket is closed.
                Log.Write(ex.ToString());

                TcpLog.Write("Error on TCP socket. " + ex.Message);
                tcp.SocketClosing(isock);
            }
            finally
            {
                // Runs on every exit from this try, including the early returns after a close.
                TcpLog.Write(String.Format("<- TCP Listener {0}. Socket finished -------------------", _serverport.ToString()));
            }
        }

    }
}
