using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
// The socket members used here are the basic ones, so 081's sockets are served as well.
using SocketLike = Lanvaria.WebServerLibrary.Tcp.ISocketLike;

namespace lanvaria.Tcp
{
    /// <summary>
    /// Socket helpers shared by the HTTP engine and the binary and WebSocket protocols: HTTP status
    /// lines, reading a request and sending a response, the WebSocket handshakes on both sides,
    /// connecting directly or through a proxy, and the ways of closing a socket.
    /// </summary>
    public partial class TcpConnection
    {
        public const string http_ = "HTTP/";
        public const string https_ = "HTTPS/";

        public const string http_200OK = "HTTP/1.1 200 OK";
        public const string http_200Connected = "HTTP/1.1 200 Connection established";
        public const string http_206PartialContent = "HTTP/1.1 206 Partial Content";
        public const string http_301Moved = "HTTP/1.1 301 Moved Permanently";
        public const string http_304NotModified = "HTTP/1.1 304 Not Modified";
        public const string http_400BadRequest = "HTTP/1.1 400 Bad Request";
        public const string http_401Unauthorized = "HTTP/1.1 401 Unauthorized";
        public const string http_404NotFound = "HTTP/1.1 404 Not Found";
        public const string http_405NotAllowed = "HTTP/1.1 405 Method Not Allowed";
        public const string http_408RequestTimeout = "HTTP/1.1 408 Request Timeout";
        public const string http_413RequestEntityTooLarge = "HTTP/1.1 413 Request Entity Too Large";
        public const string http_416RangeNotSatisfiable = "HTTP/1.1 416 Requested Range Not Satisfiable";
        public const string http_500InternalError = "HTTP/1.1 500 Internal Server Error";

        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly ManualResetEvent m_StopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Signalled to abort waits on resolving and connecting.
        /// </summary>
        public ManualResetEvent StopEvent
        {
            get { return m_StopEvent; }
        }

        #region Closing

        /// <summary>
        /// Closes at once, dropping what is still unsent.
        /// </summary>
        public void SocketClosing(SocketLike sock)
        {
            try { sock.Shutdown(SocketShutdown.Both); } catch { }
            try { sock.Close(); } catch { }
        }

        /// <summary>
        /// Ends sending, so the peer reads the end of the stream; the socket stays open for reading.
        /// </summary>
        public void SendShutdown(SocketLike sock)
        {
            try { sock.Shutdown(SocketShutdown.Send); } catch { }
        }

        /// <summary>
        /// Our side ends the exchange: ends sending, waits up to 5 s for the peer to close, then
        /// closes.
        /// </summary>
        public void SocketGracefulClosing1(SocketLike sock)
        {
            SendShutdown(sock);
            try
            {
                Socket real = sock.GetRealSocket();
                byte[] waste = new byte[4096];
                uint start = (uint)Environment.TickCount;
                while ((uint)Environment.TickCount - start < 5000 && real.Poll(500000, SelectMode.SelectRead))
                {
                    if (sock.Receive(waste) <= 0)
                        break;
                }
            }
            catch { }
            try { sock.Close(); } catch { }
        }

        /// <summary>
        /// The peer has ended the exchange: end ours and close.
        /// </summary>
        public void SocketGracefulClosing2(SocketLike sock)
        {
            SendShutdown(sock);
            try { sock.Close(); } catch { }
        }

        /// <summary>
        /// Closes a served HTTP connection after its last answer, letting the answer reach the
        /// peer before the socket goes.
        /// </summary>
        public void SocketClosingProxy(SocketLike sock)
        {
            SocketGracefulClosing1(sock);
        }

        /// <summary>
        /// Closes a served connection on its own, once the answer has been sent.
        /// </summary>
        public void SocketAutoStop(SocketLike sock)
        {
            SocketGracefulClosing1(sock);
        }

        #endregion

        #region HTTP

        /// <summary>
        /// Reads bytes up to and including the empty line that ends a header block, one byte at a
        /// time so that nothing after the block is consumed. Null when the peer closed first.
        /// </summary>
        private static StringCollection ReadHeaderBlock(SocketLike sock, ref bool gotdata)
        {
            MemoryStream ms = new MemoryStream();
            byte[] one = new byte[1];
            int matched = 0;
            while (matched < 4)
            {
                if (sock.Receive(one, 0, 1, SocketFlags.None) <= 0)
                    return null;
                gotdata = true;
                ms.WriteByte(one[0]);
                if (one[0] == (matched % 2 == 0 ? (byte)'\r' : (byte)'\n'))
                    matched++;
                else
                    matched = one[0] == '\r' ? 1 : 0;
                if (ms.Length > 65536)
                    throw new InvalidDataException("header block too long");
            }
            StringCollection headers = new StringCollection();
            foreach (string line in Encoding.UTF8.GetString(ms.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line != "")
                    headers.Add(line);
            }
            return headers;
        }

        private static string GetHeader(StringCollection headers, string name)
        {
            string prefix = name.ToLower() + ":";
            for (int i = 1; i < headers.Count; i++)
            {
                if (headers[i].ToLower().StartsWith(prefix))
                    return headers[i].Substring(prefix.Length).Trim();
            }
            return null;
        }

        private static bool ReadExactly(SocketLike sock, byte[] buffer, int count)
        {
            int pos = 0;
            while (pos < count)
            {
                int n = sock.Receive(buffer, pos, count - pos, SocketFlags.None);
                if (n <= 0)
                    return false;
                pos += n;
            }
            return true;
        }

        /// <summary>
        /// Reads one HTTP request: its header lines (the request line first) and its body of
        /// Content-Length bytes. SockWasClosed when the peer closed before sending anything,
        /// ReceiveTimeout when nothing came within timeout ms.
        /// </summary>
        public EHttpConnectionResult Sock_ReadHttpDataAsync(SocketLike sock, int timeout, out StringCollection headers, out CHttpContent content)
        {
            headers = new StringCollection();
            content = null;
            bool gotdata = false;
            Socket real = sock.GetRealSocket();
            int oldtimeout = real.ReceiveTimeout;
            try
            {
                real.ReceiveTimeout = timeout;
                StringCollection block = ReadHeaderBlock(sock, ref gotdata);
                if (block == null)
                    return gotdata ? EHttpConnectionResult.ReceiveError : EHttpConnectionResult.SockWasClosed;
                if (block.Count == 0)
                    return EHttpConnectionResult.ReceiveError;
                foreach (string h in block)
                    headers.Add(h);

                int len = lanvaria.Objects.Utils.IsNullInt(GetHeader(block, "Content-Length"), 0);
                byte[] body = new byte[Math.Max(len, 0)];
                if (!ReadExactly(sock, body, body.Length))
                    return EHttpConnectionResult.ReceiveError;
                content = new CHttpContent(body);
                return EHttpConnectionResult.Success;
            }
            catch (SocketException ex)
            {
                if (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
                    return gotdata ? EHttpConnectionResult.ReceiveError : EHttpConnectionResult.ReceiveTimeout;
                return gotdata ? EHttpConnectionResult.ReceiveError : EHttpConnectionResult.SockWasClosed;
            }
            catch (Exception)
            {
                return EHttpConnectionResult.ReceiveError;
            }
            finally
            {
                try { real.ReceiveTimeout = oldtimeout; } catch { }
            }
        }

        /// <summary>
        /// Reads and returns whatever is already waiting on the socket, or null when nothing is.
        /// </summary>
        public byte[] Sock_ReadToEnd(SocketLike sock)
        {
            int available = sock.Available;
            if (available <= 0)
                return null;
            byte[] buffer = new byte[available];
            int read = sock.Receive(buffer, 0, available, SocketFlags.None);
            if (read <= 0)
                return null;
            if (read < available)
                Array.Resize(ref buffer, read);
            return buffer;
        }

        private static bool SendAll(SocketLike sock, byte[] bytes)
        {
            try
            {
                int pos = 0;
                while (pos < bytes.Length)
                {
                    int n = sock.Send(bytes, pos, bytes.Length - pos, SocketFlags.None);
                    if (n <= 0)
                        return false;
                    pos += n;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the status line alone, with an empty body.
        /// </summary>
        public bool Sock_HttpSendResponse(SocketLike sock, string answer)
        {
            return Sock_HttpSendResponse(sock, answer, null, null, Int32.MaxValue);
        }

        public bool Sock_HttpSendResponse(SocketLike sock, string answer, StringCollection headers, CHttpContent content)
        {
            return Sock_HttpSendResponse(sock, answer, headers, content, Int32.MaxValue);
        }

        /// <summary>
        /// Sends the status line, the headers and at most maxlen bytes of the body. Content-Length
        /// is added unless the headers already carry one.
        /// </summary>
        public bool Sock_HttpSendResponse(SocketLike sock, string answer, StringCollection headers, CHttpContent content, int maxlen)
        {
            byte[] body = content == null ? new byte[0] : content.GetFirstBytes(maxlen);
            StringBuilder sb = new StringBuilder();
            sb.Append(answer).Append("\r\n");
            bool haslength = false;
            if (headers != null)
            {
                foreach (string h in headers)
                {
                    if (h.ToLower().StartsWith("content-length:"))
                        haslength = true;
                    sb.Append(h).Append("\r\n");
                }
            }
            if (!haslength)
                sb.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            sb.Append("\r\n");

            byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
            byte[] all = new byte[head.Length + body.Length];
            Array.Copy(head, all, head.Length);
            Array.Copy(body, 0, all, head.Length, body.Length);
            return SendAll(sock, all);
        }

        #endregion

        #region WebSocket handshake

        private static string Base64Sha1(string s)
        {
            using (SHA1 sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(s)));
        }

        /// <summary>
        /// Key of the draft-76 handshake: its digits as a number, divided by its count of spaces,
        /// as 4 big-endian bytes.
        /// </summary>
        private static byte[] Key76Bytes(string key)
        {
            long digits = 0;
            int spaces = 0;
            foreach (char c in key)
            {
                if (c >= '0' && c <= '9') digits = digits * 10 + (c - '0');
                else if (c == ' ') spaces++;
            }
            uint val = spaces == 0 ? 0 : (uint)(digits / spaces);
            return new byte[] { (byte)(val >> 24), (byte)(val >> 16), (byte)(val >> 8), (byte)val };
        }

        private static byte[] Challenge76(string key1, string key2, byte[] key3)
        {
            byte[] all = new byte[16];
            Array.Copy(Key76Bytes(key1), 0, all, 0, 4);
            Array.Copy(Key76Bytes(key2), 0, all, 4, 4);
            Array.Copy(key3, 0, all, 8, 8);
            using (MD5 md5 = MD5.Create())
                return md5.ComputeHash(all);
        }

        private static string BasicAuthHeader(string name, string login, string password)
        {
            return string.Format("{0}: Basic {1}", name, Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password)));
        }

        /// <summary>
        /// Server side of the handshake, for the RFC versions (wsver "07", "08", "13") and the
        /// drafts 76 and 75. With Basic auth set, a request without those credentials is answered
        /// 401, and wsver "repeathandshake" asks the caller to wait for the client's next try.
        /// </summary>
        public bool Sock_WebSock_WaitForInit(SocketLike sock, int timeout, CWebSocketServerHandshakeContext ctx)
        {
            string proto = ctx.Proto, wsver = ctx.WebSocketVersion;
            bool res = Sock_WebSock_WaitForInit(sock, timeout, ctx, ctx.AllowedProtos, ref proto, ref wsver, ctx.AuthMode);
            ctx.Proto = proto;
            ctx.WebSocketVersion = wsver;
            return res;
        }

        /// <summary>
        /// The same with no context: the headers are read from the socket.
        /// </summary>
        public bool Sock_WebSock_WaitForInit(SocketLike sock, int timeout, string[] protos, ref string proto, ref string wsver, CHttpAuth auth)
        {
            return Sock_WebSock_WaitForInit(sock, timeout, new CWebSocketServerHandshakeContext(auth, protos, wsver, proto), protos, ref proto, ref wsver, auth);
        }

        /// <summary>
        /// The headers the HTTP listener has already read (ctx.ReceivedHeaders) are used instead of
        /// reading them. When ctx asks to move the client to TLS, RedirectLocation gets the wss
        /// address, and with RedirectThrough301Moved the client is answered 301 instead.
        /// </summary>
        private bool Sock_WebSock_WaitForInit(SocketLike sock, int timeout, CWebSocketServerHandshakeContext ctx, string[] protos, ref string proto, ref string wsver, CHttpAuth auth)
        {
            StringCollection headers = null;
            Socket real = sock.GetRealSocket();
            try
            {
                real.ReceiveTimeout = timeout;
                bool gotdata = false;
                headers = ctx.ReceivedHeaders != null && ctx.ReceivedHeaders.Count > 0 ? ctx.ReceivedHeaders : ReadHeaderBlock(sock, ref gotdata);
                ctx.ReceivedHeaders = null;
                if (headers == null || headers.Count == 0)
                    return false;

                string upgrade = GetHeader(headers, "Upgrade");
                if (upgrade == null || upgrade.ToLower() != "websocket")
                {
                    Sock_HttpSendResponse(sock, http_400BadRequest);
                    return false;
                }

                if (auth != null && auth.authMode != CHttpAuth.EMode.None)
                {
                    string given = GetHeader(headers, "Authorization");
                    if (given != BasicAuthHeader("Authorization", auth.username, auth.password).Substring(15))
                    {
                        StringCollection h = new StringCollection();
                        h.Add("WWW-Authenticate: Basic realm=\"websocket\"");
                        Sock_HttpSendResponse(sock, http_401Unauthorized, h, null);
                        wsver = "repeathandshake";
                        return false;
                    }
                }

                string offered = GetHeader(headers, "Sec-WebSocket-Protocol") ?? GetHeader(headers, "WebSocket-Protocol") ?? "";
                proto = "";
                foreach (string p in offered.Split(','))
                {
                    string pt = p.Trim();
                    if (pt != "" && (protos == null || Array.IndexOf(protos, pt) >= 0))
                    {
                        proto = pt;
                        break;
                    }
                }

                string[] requestline = headers[0].Split(' ');
                string path = requestline.Length > 1 ? requestline[1] : "/";
                string host = GetHeader(headers, "Host") ?? "";
                string origin = GetHeader(headers, "Origin") ?? GetHeader(headers, "Sec-WebSocket-Origin") ?? "";
                string version = GetHeader(headers, "Sec-WebSocket-Version");
                string key1 = GetHeader(headers, "Sec-WebSocket-Key1");
                if (ctx.IsRedirectToTls)
                {
                    int colon = host.LastIndexOf(':');
                    ctx.RedirectLocation = string.Format("wss://{0}:{1}{2}", colon > 0 ? host.Substring(0, colon) : host, ctx.RedirectTlsPort, path);
                    if (ctx.RedirectThrough301Moved)
                    {
                        StringCollection h = new StringCollection();
                        h.Add("Location: " + ctx.RedirectLocation);
                        Sock_HttpSendResponse(sock, http_301Moved, h, null);
                        return false;
                    }
                }
                StringBuilder sb = new StringBuilder();
                byte[] tail = new byte[0];

                if (version != null)
                {
                    wsver = version.Trim().PadLeft(2, '0');
                    sb.Append("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n");
                    sb.AppendFormat("Sec-WebSocket-Accept: {0}\r\n", Base64Sha1(GetHeader(headers, "Sec-WebSocket-Key") + WebSocketGuid));
                    if (proto != "") sb.AppendFormat("Sec-WebSocket-Protocol: {0}\r\n", proto);
                }
                else if (key1 != null)
                {
                    byte[] key3 = new byte[8];
                    if (!ReadExactly(sock, key3, 8))
                        return false;
                    wsver = "76";
                    sb.Append("HTTP/1.1 101 WebSocket Protocol Handshake\r\nUpgrade: WebSocket\r\nConnection: Upgrade\r\n");
                    sb.AppendFormat("Sec-WebSocket-Origin: {0}\r\nSec-WebSocket-Location: ws://{1}{2}\r\n", origin, host, path);
                    if (proto != "") sb.AppendFormat("Sec-WebSocket-Protocol: {0}\r\n", proto);
                    tail = Challenge76(key1, GetHeader(headers, "Sec-WebSocket-Key2") ?? "", key3);
                }
                else
                {
                    wsver = "75";
                    sb.Append("HTTP/1.1 101 Web Socket Protocol Handshake\r\nUpgrade: WebSocket\r\nConnection: Upgrade\r\n");
                    sb.AppendFormat("WebSocket-Origin: {0}\r\nWebSocket-Location: ws://{1}{2}\r\n", origin, host, path);
                    if (proto != "") sb.AppendFormat("WebSocket-Protocol: {0}\r\n", proto);
                }
                sb.Append("\r\n");

                byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
                byte[] all = new byte[head.Length + tail.Length];
                Array.Copy(head, all, head.Length);
                Array.Copy(tail, 0, all, head.Length, tail.Length);
                return SendAll(sock, all);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                try { real.ReceiveTimeout = 0; } catch { }
            }
        }

        /// <summary>
        /// Sends the client's request and reads the server's answer; the answer must be 101.
        /// </summary>
        private StringCollection ClientHandshake(SocketLike sock, CHttpConnectionInfo hconn, int timeout, string request, byte[] tail)
        {
            Socket real = sock.GetRealSocket();
            try
            {
                real.ReceiveTimeout = timeout;
                byte[] head = Encoding.UTF8.GetBytes(request);
                byte[] all = new byte[head.Length + tail.Length];
                Array.Copy(head, all, head.Length);
                Array.Copy(tail, 0, all, head.Length, tail.Length);
                if (!SendAll(sock, all))
                    return null;
                bool gotdata = false;
                StringCollection headers = ReadHeaderBlock(sock, ref gotdata);
                if (headers == null || headers.Count == 0)
                    return null;
                string[] status = headers[0].Split(' ');
                if (status.Length < 2 || status[1] != "101")
                    return null;
                return headers;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                try { real.ReceiveTimeout = 0; } catch { }
            }
        }

        private static string ClientRequestStart(CHttpConnectionInfo hconn, CHttpAuth auth)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("GET {0} HTTP/1.1\r\n", hconn.HostPage == "" ? "/" : hconn.HostPage);
            sb.AppendFormat("Host: {0}:{1}\r\n", hconn.HostDomain, hconn.HostPort);
            if (auth != null && auth.authMode != CHttpAuth.EMode.None)
                sb.Append(BasicAuthHeader("Authorization", auth.username, auth.password)).Append("\r\n");
            else if (hconn.HostUseBaseAuth)
                sb.Append(BasicAuthHeader("Authorization", hconn.HostLogin, hconn.HostPass)).Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Client handshake of draft 75.
        /// </summary>
        public bool Sock_WebSock_Init1(SocketLike sock, CHttpConnectionInfo hconn, int timeout, string proto, CHttpAuth auth)
        {
            StringBuilder sb = new StringBuilder(ClientRequestStart(hconn, auth));
            sb.Append("Upgrade: WebSocket\r\nConnection: Upgrade\r\n");
            sb.AppendFormat("Origin: {0}\r\n", hconn.HostOrigin);
            if (!string.IsNullOrEmpty(proto)) sb.AppendFormat("WebSocket-Protocol: {0}\r\n", proto);
            sb.Append("\r\n");
            return ClientHandshake(sock, hconn, timeout, sb.ToString(), new byte[0]) != null;
        }

        /// <summary>
        /// Client handshake of draft 76: two keys and 8 bytes, answered with their MD5 challenge.
        /// </summary>
        public bool Sock_WebSock_Init2(SocketLike sock, CHttpConnectionInfo hconn, int timeout, string proto, CHttpAuth auth)
        {
            Random rnd = new Random();
            string key1 = MakeKey76(rnd), key2 = MakeKey76(rnd);
            byte[] key3 = new byte[8];
            rnd.NextBytes(key3);

            StringBuilder sb = new StringBuilder(ClientRequestStart(hconn, auth));
            sb.Append("Upgrade: WebSocket\r\nConnection: Upgrade\r\n");
            sb.AppendFormat("Origin: {0}\r\n", hconn.HostOrigin);
            sb.AppendFormat("Sec-WebSocket-Key1: {0}\r\nSec-WebSocket-Key2: {1}\r\n", key1, key2);
            if (!string.IsNullOrEmpty(proto)) sb.AppendFormat("Sec-WebSocket-Protocol: {0}\r\n", proto);
            sb.Append("\r\n");
            if (ClientHandshake(sock, hconn, timeout, sb.ToString(), key3) == null)
                return false;

            byte[] answer = new byte[16];
            try
            {
                sock.GetRealSocket().ReceiveTimeout = timeout;
                if (!ReadExactly(sock, answer, 16))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                try { sock.GetRealSocket().ReceiveTimeout = 0; } catch { }
            }
            return Convert.ToBase64String(answer) == Convert.ToBase64String(Challenge76(key1, key2, key3));
        }

        private static string MakeKey76(Random rnd)
        {
            int spaces = rnd.Next(1, 12);
            long number = (long)rnd.Next(0, int.MaxValue / spaces) * spaces;
            StringBuilder sb = new StringBuilder(number.ToString());
            for (int i = 0; i < spaces; i++)
                sb.Insert(rnd.Next(1, sb.Length), ' ');
            sb.Insert(rnd.Next(0, sb.Length + 1), (char)rnd.Next('a', 'z' + 1));
            return sb.ToString();
        }

        /// <summary>
        /// Client handshake of the RFC versions; version is "7", "8" or "13".
        /// </summary>
        public bool Sock_WebSock_Init3(SocketLike sock, CHttpConnectionInfo hconn, int timeout, string proto, CHttpAuth auth, string version)
        {
            byte[] nonce = new byte[16];
            new Random().NextBytes(nonce);
            string key = Convert.ToBase64String(nonce);

            StringBuilder sb = new StringBuilder(ClientRequestStart(hconn, auth));
            sb.Append("Upgrade: websocket\r\nConnection: Upgrade\r\n");
            sb.AppendFormat("Sec-WebSocket-Key: {0}\r\nSec-WebSocket-Version: {1}\r\n", key, version);
            sb.AppendFormat("{0}: {1}\r\n", version == "13" ? "Origin" : "Sec-WebSocket-Origin", hconn.HostOrigin);
            if (!string.IsNullOrEmpty(proto)) sb.AppendFormat("Sec-WebSocket-Protocol: {0}\r\n", proto);
            sb.Append("\r\n");
            StringCollection headers = ClientHandshake(sock, hconn, timeout, sb.ToString(), new byte[0]);
            return headers != null && GetHeader(headers, "Sec-WebSocket-Accept") == Base64Sha1(key + WebSocketGuid);
        }

        #endregion

        #region Connecting

        /// <summary>
        /// Opens hconn.sockActive to the host: directly, through an HTTP proxy's CONNECT, or
        /// through a SOCKS5 proxy, then wrapped in TLS when UseSsl is set.
        /// </summary>
        public EHttpConnectionResult PrepareConnection(CHttpConnectionInfo hconn)
        {
            hconn.TickStart = (uint)Environment.TickCount;
            bool viaproxy = hconn.ProxyMode != CHttpConnectionInfo.EProxyMode.None;
            string domain = viaproxy ? hconn.ProxyDomain : hconn.HostDomain;
            int port = viaproxy ? hconn.ProxyPort : hconn.HostPort;

            IPAddress ip;
            if (!IPAddress.TryParse(domain, out ip))
            {
                IAsyncResult ar = Dns.BeginGetHostEntry(domain, null, null);
                switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, m_StopEvent }, hconn.Timeout, false))
                {
                    case 0:
                        try { ip = lanvaria.Objects.Utils.GetHostAddress(Dns.EndGetHostEntry(ar)); }
                        catch { }
                        if (ip == null) return EHttpConnectionResult.ResolveDomainError;
                        break;
                    case 1:
                        return EHttpConnectionResult.Aborted;
                    default:
                        return EHttpConnectionResult.ResolveDomainTimeout;
                }
            }

            Socket sock = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            IAsyncResult car = sock.BeginConnect(new IPEndPoint(ip, port), null, null);
            int remain = Math.Max(0, hconn.Timeout - (int)((uint)Environment.TickCount - hconn.TickStart));
            switch (WaitHandle.WaitAny(new WaitHandle[] { car.AsyncWaitHandle, m_StopEvent }, remain, false))
            {
                case 0:
                    try { sock.EndConnect(car); }
                    catch
                    {
                        sock.Close();
                        return viaproxy ? EHttpConnectionResult.ProxyConnectionError : EHttpConnectionResult.SockConnectError;
                    }
                    break;
                case 1:
                    sock.Close();
                    return EHttpConnectionResult.Aborted;
                default:
                    sock.Close();
                    return EHttpConnectionResult.SockConnectTimeout;
            }

            ISocketLike isock = new SocketWrapper(sock);
            EHttpConnectionResult res = EHttpConnectionResult.Success;
            if (hconn.ProxyMode == CHttpConnectionInfo.EProxyMode.UseSocks5 || hconn.ProxyMode == CHttpConnectionInfo.EProxyMode.UseSocks5BaseAuth)
                res = Socks5Connect(isock, hconn);
            else if (viaproxy)
                res = HttpProxyConnect(isock, hconn);
            if (res != EHttpConnectionResult.Success)
            {
                SocketClosing(isock);
                return res;
            }

            if (hconn.UseSsl)
            {
                try
                {
                    SslStream ssl = new SslStream(new NetworkStream(sock), false, (s, c, ch, e) => true);
                    ssl.AuthenticateAsClient(hconn.HostDomain);
                    isock = new SSLStreamWrapper(sock, ssl);
                }
                catch
                {
                    SocketClosing(isock);
                    return EHttpConnectionResult.HostConnectionError;
                }
            }

            hconn.iSockActive = isock;
            hconn.epLocal = sock.LocalEndPoint;
            hconn.epRemote = sock.RemoteEndPoint;
            return EHttpConnectionResult.Success;
        }

        private EHttpConnectionResult HttpProxyConnect(SocketLike sock, CHttpConnectionInfo hconn)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\n", hconn.HostDomain, hconn.HostPort);
            if (hconn.ProxyLogin != "")
                sb.Append(BasicAuthHeader("Proxy-Authorization", hconn.ProxyLogin, hconn.ProxyPass)).Append("\r\n");
            sb.Append("\r\n");
            if (!SendAll(sock, Encoding.ASCII.GetBytes(sb.ToString())))
                return EHttpConnectionResult.ProxySendError;

            Socket real = sock.GetRealSocket();
            try
            {
                real.ReceiveTimeout = hconn.Timeout;
                bool gotdata = false;
                StringCollection headers = ReadHeaderBlock(sock, ref gotdata);
                if (headers == null || headers.Count == 0)
                    return EHttpConnectionResult.ProxyReceiveError;
                string[] status = headers[0].Split(' ');
                if (status.Length > 1 && status[1] == "407")
                    return EHttpConnectionResult.ProxyAuthError;
                if (status.Length < 2 || status[1] != "200")
                    return EHttpConnectionResult.ProxyConnectionError;
                return EHttpConnectionResult.Success;
            }
            catch (SocketException)
            {
                return EHttpConnectionResult.ProxyReceiveTimeout;
            }
            finally
            {
                try { real.ReceiveTimeout = 0; } catch { }
            }
        }

        private EHttpConnectionResult Socks5Connect(SocketLike sock, CHttpConnectionInfo hconn)
        {
            bool useauth = hconn.ProxyMode == CHttpConnectionInfo.EProxyMode.UseSocks5BaseAuth;
            Socket real = sock.GetRealSocket();
            try
            {
                real.ReceiveTimeout = hconn.Timeout;
                byte[] reply = new byte[2];
                if (!SendAll(sock, useauth ? new byte[] { 5, 1, 2 } : new byte[] { 5, 1, 0 }))
                    return EHttpConnectionResult.ProxySendError;
                if (!ReadExactly(sock, reply, 2))
                    return EHttpConnectionResult.ProxyReceiveError;
                if (reply[0] != 5)
                    return EHttpConnectionResult.ProxySocks_NonSocks5;
                if (reply[1] == 0xFF)
                    return EHttpConnectionResult.ProxySocks_NotSupportMethods;
                if (reply[1] == 2)
                {
                    byte[] login = Encoding.UTF8.GetBytes(hconn.ProxyLogin);
                    byte[] pass = Encoding.UTF8.GetBytes(hconn.ProxyPass);
                    MemoryStream auth = new MemoryStream();
                    auth.WriteByte(1);
                    auth.WriteByte((byte)login.Length);
                    auth.Write(login, 0, login.Length);
                    auth.WriteByte((byte)pass.Length);
                    auth.Write(pass, 0, pass.Length);
                    if (!SendAll(sock, auth.ToArray()))
                        return EHttpConnectionResult.ProxySendError;
                    if (!ReadExactly(sock, reply, 2))
                        return EHttpConnectionResult.ProxyReceiveError;
                    if (reply[1] != 0)
                        return EHttpConnectionResult.ProxyAuthError;
                }

                byte[] host = Encoding.ASCII.GetBytes(hconn.HostDomain);
                MemoryStream req = new MemoryStream();
                req.Write(new byte[] { 5, 1, 0, 3, (byte)host.Length }, 0, 5);
                req.Write(host, 0, host.Length);
                req.WriteByte((byte)(hconn.HostPort >> 8));
                req.WriteByte((byte)hconn.HostPort);
                if (!SendAll(sock, req.ToArray()))
                    return EHttpConnectionResult.ProxySendError;

                byte[] head = new byte[4];
                if (!ReadExactly(sock, head, 4))
                    return EHttpConnectionResult.ProxyReceiveError;
                if (head[1] != 0)
                    return head[1] <= 8 ? (EHttpConnectionResult)(41 + head[1]) : EHttpConnectionResult.ProxySocks5_ErrorOther;
                int addrlen = head[3] == 1 ? 4 : head[3] == 4 ? 16 : -1;
                if (addrlen < 0)
                {
                    if (!ReadExactly(sock, reply, 1))
                        return EHttpConnectionResult.ProxyReceiveError;
                    addrlen = reply[0];
                }
                byte[] bound = new byte[addrlen + 2];
                if (!ReadExactly(sock, bound, bound.Length))
                    return EHttpConnectionResult.ProxyReceiveError;
                return EHttpConnectionResult.Success;
            }
            catch (SocketException)
            {
                return EHttpConnectionResult.ProxyReceiveTimeout;
            }
            finally
            {
                try { real.ReceiveTimeout = 0; } catch { }
            }
        }

        #endregion
    }
}
