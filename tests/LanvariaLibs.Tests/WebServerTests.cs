using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Lanvaria.WebServerLibrary;
using Lanvaria.WebServerLibrary.Tcp;
using Lanvaria.WebServerLibrary.Tcp.Binary;
using Lanvaria.WebServerLibrary.Tcp.WebSocket;
using Lanvaria.WebServerLibrary.Tcp.WSEngine;
using CHttpConnectionInfo = lanvaria.Tcp.CHttpConnectionInfo;
using TcpConnection = lanvaria.Tcp.TcpConnection;
using Xunit;

namespace LanvariaLibs.Tests
{
    public class WebServerTests
    {
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string Get(int port, string path, out HttpStatusCode code)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (true)
            {
                try
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(string.Format("http://127.0.0.1:{0}{1}", port, path));
                    req.KeepAlive = false;
                    using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                    using (var reader = new System.IO.StreamReader(resp.GetResponseStream()))
                    {
                        code = resp.StatusCode;
                        return reader.ReadToEnd();
                    }
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    code = ((HttpWebResponse)ex.Response).StatusCode;
                    return "";
                }
                catch (WebException) when (DateTime.Now < until)
                {
                    Thread.Sleep(100); // the listener thread is still binding
                }
            }
        }

        [Fact]
        public void WSDispatcher_RoutesByRegexAndAnswers()
        {
            var table = new List<Tuple<Regex, WebRequestHandler>>
            {
                Tuple.Create(new Regex("^/hello$"), new WebRequestHandler(p =>
                {
                    p.outcontentbytes = Encoding.UTF8.GetBytes("hi " + p.paramhash["name"]);
                    return TcpConnection.http_200OK;
                })),
                Tuple.Create(new Regex("^/missing"), new WebRequestHandler(p => TcpConnection.http_404NotFound)),
            };
            WSDispatcher.ListenerPort = FreePort();
            WSDispatcher.Init(table);
            Assert.True(WSDispatcher.IsInitialized);
            WSDispatcher.Start();
            try
            {
                HttpStatusCode code;
                Assert.Equal("hi Ann B", Get(WSDispatcher.ListenerPort, "/hello?Name=Ann%20B", out code));
                Assert.Equal(HttpStatusCode.OK, code);
                Get(WSDispatcher.ListenerPort, "/missing/page", out code);
                Assert.Equal(HttpStatusCode.NotFound, code);
                Get(WSDispatcher.ListenerPort, "/other", out code);
                Assert.Equal(HttpStatusCode.InternalServerError, code);
            }
            finally
            {
                WSDispatcher.Stop();
            }
        }

        [Fact]
        public void WSDispatcher_WithWebsocket_HandsTextMessagesOnFromItsOwnPort()
        {
            WSDispatcher.ListenerPort = FreePort();
            WSDispatcher.WebsocketPort = FreePort();
            WSDispatcher.Init(new List<Tuple<Regex, WebRequestHandler>>(), false, true);
            string message = null;
            ManualResetEvent got = new ManualResetEvent(false);
            lanvaria.Tcp.WSEngine.WebServerEngine.WS.WebsocketOnMessage = (obj, text, c) => { message = text; got.Set(); };
            WSDispatcher.Start();
            var client = new lanvaria.Tcp.WebSockProtocol();
            try
            {
                lanvaria.Tcp.WebSocket.CWebSockConnection conn = null;
                for (DateTime until = DateTime.Now.AddSeconds(10); conn == null && DateTime.Now < until; Thread.Sleep(100))
                {
                    EHttpConnectionResult res = EHttpConnectionResult.Success;
                    conn = client.ConnectToServer(new CHttpConnectionInfo { HostDomain = "127.0.0.1", HostPort = (ushort)WSDispatcher.WebsocketPort, HostPage = "/", HostOrigin = "http://127.0.0.1" }, null, ref res) as lanvaria.Tcp.WebSocket.CWebSockConnection;
                }
                Assert.True(client.Send(new ArrayList { "ping" }, conn));
                Assert.True(got.WaitOne(5000));
                Assert.Equal(new ArrayList { "ping" }, (ArrayList)lanvaria.Objects.ParserJSON.Parse(message));
                client.StopConnection(conn);
            }
            finally
            {
                WSDispatcher.Stop();
                WSDispatcher.Init(new List<Tuple<Regex, WebRequestHandler>>(), false, false);
            }
        }

        private static string Exchange(NetworkStream stream, string request)
        {
            byte[] req = Encoding.ASCII.GetBytes(request);
            stream.Write(req, 0, req.Length);
            StringBuilder sb = new StringBuilder();
            byte[] one = new byte[1];
            while (!sb.ToString().EndsWith("\r\n\r\n") && stream.Read(one, 0, 1) == 1)
                sb.Append((char)one[0]);
            Match len = Regex.Match(sb.ToString(), "Content-Length: (\\d+)");
            byte[] body = new byte[len.Success ? int.Parse(len.Groups[1].Value) : 0];
            for (int pos = 0; pos < body.Length;)
                pos += stream.Read(body, pos, body.Length - pos);
            return sb.ToString().Split('\r')[0] + "|" + Encoding.UTF8.GetString(body);
        }

        [Fact]
        public void HttpEngine_KeepsConnectionAlive_AndRefusesBadRequests()
        {
            var table = new List<Tuple<Regex, WebRequestHandler>>
            {
                Tuple.Create(new Regex("^/sum$"), new WebRequestHandler(p =>
                {
                    p.outcontentbytes = Encoding.UTF8.GetBytes((int.Parse((string)p.paramhash["a"]) + int.Parse((string)p.paramhash["b"])).ToString());
                    return TcpConnection.http_200OK;
                })),
            };
            WSDispatcher.ListenerPort = FreePort();
            WSDispatcher.Init(table);
            WSDispatcher.Start();
            try
            {
                HttpStatusCode code;
                Get(WSDispatcher.ListenerPort, "/sum?a=1&b=1", out code);
                using (TcpClient client = new TcpClient("127.0.0.1", WSDispatcher.ListenerPort))
                {
                    NetworkStream stream = client.GetStream();
                    // A form body is read as parameters when the URL has none.
                    Assert.Equal("HTTP/1.1 200 OK|5", Exchange(stream, "POST /sum HTTP/1.1\r\nConnection: keep-alive\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: 7\r\n\r\na=2&b=3"));
                    Assert.Equal("HTTP/1.1 200 OK|30", Exchange(stream, "GET /sum?a=10&b=20 HTTP/1.1\r\n\r\n"));
                    Assert.StartsWith("HTTP/1.1 400", Exchange(stream, "POST /sum HTTP/1.1\r\nContent-Length: 0\r\n\r\n"));
                    Assert.StartsWith("HTTP/1.1 405", Exchange(stream, "PUT /sum HTTP/1.1\r\n\r\n"));
                }
            }
            finally
            {
                WSDispatcher.Stop();
            }
        }

        [Fact]
        public void WSDispatcher_StartedTwice_StopFreesThePort()
        {
            WSDispatcher.ListenerPort = FreePort();
            WSDispatcher.Init(new List<Tuple<Regex, WebRequestHandler>>());
            WSDispatcher.Start();
            HttpStatusCode code;
            Get(WSDispatcher.ListenerPort, "/any", out code);
            WSDispatcher.Start();
            WSDispatcher.Stop();
            // After Stop the port is free again, so a later start can bind it.
            TcpListener l = new TcpListener(IPAddress.Any, WSDispatcher.ListenerPort);
            l.Start();
            l.Stop();
        }

        [Theory]
        [InlineData(EWebSocketProtoVersion.v75)]
        [InlineData(EWebSocketProtoVersion.v76)]
        [InlineData(EWebSocketProtoVersion.v13rfc)]
        public void WebSocket_ClientAndServerExchangeMessages(EWebSocketProtoVersion version)
        {
            ushort port = (ushort)FreePort();
            WebSockProtocol server = new WebSockProtocol(new BinaryTcpProtocolConfig());
            server.ListenerPort = port;
            server.OnIncomingMessage += (obj, text, conn) =>
            {
                Hashtable h = (Hashtable)obj;
                server.Send(new ArrayList { "echo", h["text"] }, conn);
            };
            server.StartListener();

            WebSockProtocol client = new WebSockProtocol(new BinaryTcpProtocolConfig());
            client.WSVer = version;
            string reply = null;
            ManualResetEvent got = new ManualResetEvent(false);
            client.OnIncomingMessage += (obj, text, conn) => { reply = text; got.Set(); };
            try
            {
                CWebSockConnection conn = null;
                DateTime until = DateTime.Now.AddSeconds(10);
                while (conn == null && DateTime.Now < until)
                {
                    CHttpConnectionInfo hconn = new CHttpConnectionInfo { HostDomain = "127.0.0.1", HostPort = port, HostPage = "/", HostOrigin = "http://127.0.0.1" };
                    EHttpConnectionResult res = EHttpConnectionResult.Success;
                    conn = client.ConnectToServer(hconn, null, ref res) as CWebSockConnection;
                    if (conn == null) Thread.Sleep(100);
                }
                Assert.NotNull(conn);
                Assert.True(client.Send(new Hashtable { { "text", "привет" } }, conn));
                Assert.True(got.WaitOne(5000));
                Assert.Equal(new ArrayList { "echo", "привет" }, (ArrayList)lanvaria.Objects.ParserJSON.Parse(reply));
                client.StopConnection(conn);
            }
            finally
            {
                server.StopListener();
            }
        }

        /// <summary>
        /// Packets of a 4-byte big-endian length and a body.
        /// </summary>
        private class LengthPrefixedProtocol : BinaryTcpProtocol
        {
            public readonly List<string> Received = new List<string>();
            public readonly AutoResetEvent Got = new AutoResetEvent(false);
            public CBinaryTcpConnection Accepted;

            public LengthPrefixedProtocol() : base(new BinaryTcpProtocolConfig()) { m_PacketHeaderSize = 4; }

            public bool Send(CBinaryTcpConnection conn, string text)
            {
                byte[] body = Encoding.UTF8.GetBytes(text);
                byte[] packet = new byte[4 + body.Length];
                packet[0] = (byte)(body.Length >> 24); packet[1] = (byte)(body.Length >> 16);
                packet[2] = (byte)(body.Length >> 8); packet[3] = (byte)body.Length;
                Array.Copy(body, 0, packet, 4, body.Length);
                return SendPacket(conn, packet);
            }

            protected override void TcpConnectionFunc(ISocketLike sock) { Accepted = StartHandleConnection(sock, false, null, null); }
            protected override CBinaryTcpConnection CreateConnection(ISocketLike sock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler) { return new CBinaryTcpConnection(); }
            protected override bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize)
            {
                bodysize = (headerbytes[0] << 24) | (headerbytes[1] << 16) | (headerbytes[2] << 8) | headerbytes[3];
                return true;
            }
            protected override void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body) { Keep(body); }
            protected override void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body) { Keep(body); }
            private void Keep(byte[] body) { lock (Received) Received.Add(Encoding.UTF8.GetString(body)); Got.Set(); }
        }

        [Fact]
        public void BinaryTcpProtocol_SendsAPacketBothWays()
        {
            ushort port = (ushort)FreePort();
            LengthPrefixedProtocol server = new LengthPrefixedProtocol();
            server.ListenerPort = port;
            server.StartListener();
            LengthPrefixedProtocol client = new LengthPrefixedProtocol();
            try
            {
                CBinaryTcpConnection conn = null;
                DateTime until = DateTime.Now.AddSeconds(10);
                while (conn == null)
                {
                    try { conn = client.ConnectToServer("127.0.0.1", port, null); }
                    catch (Exception) when (DateTime.Now < until) { Thread.Sleep(100); }
                }

                Assert.True(client.Send(conn, "to server"));
                Assert.True(server.Got.WaitOne(5000));
                Assert.Equal(new[] { "to server" }, server.Received);

                Assert.True(server.Send(server.Accepted, "to client"));
                Assert.True(client.Got.WaitOne(5000));
                Assert.Equal(new[] { "to client" }, client.Received);
                client.StopConnection(conn);
            }
            finally
            {
                server.StopListener();
            }
        }

        // A throw-away certificate in the PKCS#12 form Mono reads, and a TLS listener on a free port.
        private static TcpSocketListener StartTlsListener(HandleClientTcpConnectionInvoker handler, out int port)
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tls-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            foreach (string args in new[] {
                "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=127.0.0.1",
                "pkcs12 -export -out test.pfx -inkey key.pem -in cert.pem -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1" })
            {
                var psi = new System.Diagnostics.ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
                using (var p = System.Diagnostics.Process.Start(psi)) { p.StandardError.ReadToEnd(); p.WaitForExit(); }
            }
            TcpSocketListener listener = new TcpSocketListener();
            listener.LocalPort = port = FreePort();
            listener.IpInterface = IPAddress.Loopback;
            listener.UseTls = true;
            listener.Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(System.IO.Path.Combine(dir, "test.pfx"), "test");
            System.IO.Directory.Delete(dir, true);
            listener.HandleClientConnInvoker = handler;
            listener.Start();
            return listener;
        }

        private static System.Net.Security.SslStream TlsConnect(TcpClient client)
        {
            var ssl = new System.Net.Security.SslStream(client.GetStream(), false, (a, b, c, d) => true);
            ssl.AuthenticateAsClient("127.0.0.1", null, System.Security.Authentication.SslProtocols.Tls12, false);
            return ssl;
        }

        [Fact]
        public void TcpSocketListener_Tls_ASilentClientDoesNotHoldUpTheNext()
        {
            int port;
            ManualResetEvent served = new ManualResetEvent(false);
            TcpSocketListener listener = StartTlsListener(s => served.Set(), out port);
            try
            {
                // A client that connects and has not started its handshake yet.
                TcpClient silent = new TcpClient();
                DateTime until = DateTime.Now.AddSeconds(10);
                while (!silent.Connected)
                {
                    try { silent.Connect(IPAddress.Loopback, port); }
                    catch (SocketException) when (DateTime.Now < until) { Thread.Sleep(100); }
                }
                using (silent)
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    var ssl = new System.Net.Security.SslStream(client.GetStream(), false, (a, b, c, d) => true);
                    IAsyncResult auth = ssl.BeginAuthenticateAsClient("127.0.0.1", null, System.Security.Authentication.SslProtocols.Tls12, false, null, null);
                    Assert.True(served.WaitOne(10000));
                    Assert.True(auth.AsyncWaitHandle.WaitOne(10000));
                    ssl.EndAuthenticateAsClient(auth);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void TcpSocketListener_Tls_ClosingTheConnectionClosesTheSocket()
        {
            int port;
            TcpSocketListener listener = StartTlsListener(s => s.Close(), out port);
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    DateTime until = DateTime.Now.AddSeconds(10);
                    while (!client.Connected)
                    {
                        try { client.Connect(IPAddress.Loopback, port); }
                        catch (SocketException) when (DateTime.Now < until) { Thread.Sleep(100); }
                    }
                    var ssl = TlsConnect(client);
                    client.Client.ReceiveTimeout = 10000;
                    int n;
                    try { n = ssl.Read(new byte[16], 0, 16); }
                    catch (System.IO.IOException ex) when (!(ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)) { n = 0; }
                    Assert.Equal(0, n); // the server's close reaches the client, no wait for a timeout
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Translit_SpellsCyrillicInLatinAndKeepsTheRest()
        {
            Assert.Equal("SHCHi, YOzh!", Lanvaria.WebServerLibrary.Objects.Translit.TranslitString("Щи, Ёж!"));
        }
    }
}
