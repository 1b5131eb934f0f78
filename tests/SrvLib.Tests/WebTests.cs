using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using lanvaria.Objects;
using lanvaria.Tcp;
using lanvaria.Tcp.WSEngine;
using lanvaria.Tcp.WebSocket;
using Xunit;
using EHttpConnectionResult = Lanvaria.WebServerLibrary.Tcp.EHttpConnectionResult;

namespace SrvLib.Tests
{
	public class WebTests
	{
		private static string Get(ushort port, string page, out HttpStatusCode code)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(string.Format("http://127.0.0.1:{0}{1}", port, page));
			req.Proxy = null;
			req.Timeout = 10000;
			HttpWebResponse resp;
			try { resp = (HttpWebResponse)req.GetResponse(); }
			catch (WebException ex) when (ex.Response != null) { resp = (HttpWebResponse)ex.Response; }
			using (resp)
			using (StreamReader r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
			{
				code = resp.StatusCode;
				return r.ReadToEnd();
			}
		}

		[Fact]
		public void HttpServerAnswersRequest()
		{
			ushort port = Loopback.FreePort();
			WebServerListener wsl = new WebServerListener();
			HttpProtocol http = new HttpProtocol();
			http.OnRequestMulti += p =>
			{
				p.outcontentbytes = Encoding.UTF8.GetBytes(string.Format("{0}:{1}", p.page, p.paramhash["name"]));
				return TcpConnection.http_200OK;
			};
			http.LinkToWebServerListener(wsl);
			wsl.Start(IPAddress.Loopback, port);
			try
			{
				HttpStatusCode code = 0;
				string body = Loopback.Retry(() => Get(port, "/hello?name=world", out code));
				Assert.Equal(HttpStatusCode.OK, code);
				Assert.Contains("hello", body);
				Assert.EndsWith(":world", body);
			}
			finally
			{
				wsl.Stop();
			}
		}

		private static Hashtable RunWebRequest(string url, string addcookies = "", string responseencoding = null)
		{
			Hashtable result = null;
			ManualResetEvent done = new ManualResetEvent(false);
			new CWebRequestNet().Start(new Hashtable { { "url", url }, { "additionalcookies", addcookies }, { "responseencoding", responseencoding } }, h => { result = h; done.Set(); });
			done.WaitOne(10000);
			return result;
		}

		[Fact]
		public void WebRequestReportsRefusedConnectionAsError()
		{
			Hashtable result = RunWebRequest(string.Format("http://127.0.0.1:{0}/", Loopback.FreePort()));
			Assert.NotNull(result);
			Assert.Equal(2, result["resultcode"]);
		}

		/// <summary>
		/// Serves two runs of two requests: /a sets the cookie s and redirects to /b?v=a%26b%3Dc, and
		/// each answer's body is the Cookie header it was sent, then '|' and the query value v.
		/// </summary>
		private static HttpListener ServeCookies(ushort port, string cookie)
		{
			HttpListener web = new HttpListener();
			web.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			web.Start();
			new Thread(() =>
			{
				try
				{
					for (int i = 0; i < 4; i++)
					{
						HttpListenerContext c = web.GetContext();
						if (c.Request.Url.AbsolutePath == "/a")
						{
							c.Response.StatusCode = 302;
							c.Response.AddHeader("Set-Cookie", "s=" + cookie + "; path=/");
							c.Response.AddHeader("Location", "/b?v=a%26b%3Dc");
						}
						byte[] body = Encoding.UTF8.GetBytes((c.Request.Headers["Cookie"] ?? "") + "|" + c.Request.QueryString["v"]);
						c.Response.OutputStream.Write(body, 0, body.Length);
						c.Response.Close();
					}
				}
				catch (Exception)
				{
					// The listener was closed before all requests came.
				}
			}) { IsBackground = true }.Start();
			return web;
		}

		[Fact]
		public void WebRequestSendsWholeCookiesSetOnRedirectHop()
		{
			ushort port = Loopback.FreePort();
			HttpListener web = ServeCookies(port, "YQ==");
			try
			{
				Hashtable result = RunWebRequest(string.Format("http://127.0.0.1:{0}/a", port), "k=Yg==");
				Assert.NotNull(result);
				Assert.Equal("s=YQ==; k=Yg==|a&b=c", Crypt.FromB64((string)result["responsecontent"]));
				// A response encoding that has no name is reported as an error, not waited on.
				result = RunWebRequest(string.Format("http://127.0.0.1:{0}/a", port), "", "no-such-charset");
				Assert.NotNull(result);
				Assert.Equal(2, result["resultcode"]);
			}
			finally
			{
				web.Close();
			}
		}

		[Fact]
		public void WebRequestReportsTimedOutChunkedPortion()
		{
			// The server takes the chunked request but reads nothing, so once the socket buffers are
			// full a portion times out. It lets go of the connection later, as Mono's Close of the
			// request stream waits for that.
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Server.ReceiveBufferSize = 2048;
			server.Start();
			int port = ((IPEndPoint)server.LocalEndpoint).Port;
			new Thread(() => { using (Socket s = server.AcceptSocket()) Thread.Sleep(13000); }) { IsBackground = true }.Start();
			try
			{
				Hashtable result = null;
				ManualResetEvent done = new ManualResetEvent(false);
				CWebRequestNet web = new CWebRequestNet();
				web.Start(new Hashtable { { "url", string.Format("http://127.0.0.1:{0}/up", port) }, { "method", "POST" }, { "sendchunked", true } }, h => { result = h; done.Set(); });
				for (int i = 0; i < 100 && !web.Chunked_IsReady(); i++)
					Thread.Sleep(100);
				Assert.True(web.Chunked_IsReady());
				for (int i = 0; i < 128; i++)
					web.Chunked_WritePortion(new byte[65536]);
				Assert.True(done.WaitOne(30000));
				Assert.Equal(663, result["errorcode"]);
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void WebSocketExchangesMessage()
		{
			ushort port = Loopback.FreePort();
			WebSockProtocol server = new WebSockProtocol();
			server.ListenerPort = port;
			server.OnIncomingMessage += (obj, text, conn) =>
			{
				Hashtable h = (Hashtable)obj;
				server.Send(new ArrayList { "echo", h["text"] }, conn);
			};
			server.StartListener();

			WebSockProtocol client = new WebSockProtocol();
			string reply = null;
			ManualResetEvent got = new ManualResetEvent(false);
			client.OnIncomingMessage += (obj, text, conn) => { reply = text; got.Set(); };
			try
			{
				CWebSockConnection conn = Loopback.Retry(() =>
				{
					CHttpConnectionInfo hconn = new CHttpConnectionInfo { HostDomain = "127.0.0.1", HostPort = port, HostPage = "/", HostOrigin = "http://127.0.0.1" };
					EHttpConnectionResult res = EHttpConnectionResult.Success;
					return client.ConnectToServer(hconn, null, ref res) as CWebSockConnection;
				});
				Assert.NotNull(conn);
				Assert.True(client.Send(new Hashtable { { "text", "привет" } }, conn));
				Assert.True(got.WaitOne(10000));
				Assert.Equal(new ArrayList { "echo", "привет" }, (ArrayList)ParserJSON.Parse(reply));
				client.StopConnection(conn);
			}
			finally
			{
				server.StopListener();
			}
		}

		[Fact]
		public void ParseUrlTakesAtSignInQueryAsParameter()
		{
			CUrlData url = CUrlData.ParseUrl("http://example.org:8080/send?mail=a@b.c");
			Assert.Equal("example.org", url.Domain);
			Assert.Equal("8080", url.Port);
			Assert.Equal("send", url.Page);
			Assert.Equal("mail=a@b.c", url.Parameters);
			CUrlData auth = CUrlData.ParseUrl("http://user:pw@example.org/x");
			Assert.Equal("user", auth.Login);
			Assert.Equal("pw", auth.Password);
			Assert.Equal("example.org", auth.Domain);
		}

		[Fact]
		public void BasicAuthPasswordKeepsItsColons()
		{
			// Basic credentials are split at the first colon only, for the host and the proxy.
			System.Collections.Specialized.StringCollection headers = new System.Collections.Specialized.StringCollection();
			headers.Add("GET / HTTP/1.1");
			headers.Add("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pa:ss")));
			headers.Add("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("px:a:b")));
			TcpHeaderInfo info = TcpHeaderInfo.ParseHeaders(headers);
			Assert.Equal("user", info.HostLogin);
			Assert.Equal("pa:ss", info.HostPassword);
			Assert.Equal("px", info.ProxyLogin);
			Assert.Equal("a:b", info.ProxyPassword);
		}

		[Fact]
		public void ProxyKeyTellsConnectProxyUsersApart()
		{
			// Two users of the same CONNECT proxy with basic auth get different pool keys.
			CHttpConnectionInfo a = new CHttpConnectionInfo { ProxyMode = CHttpConnectionInfo.EProxyMode.UseHttpConnectBaseAuth, ProxyDomain = "px", ProxyPort = 8080, ProxyLogin = "ann", ProxyPass = "1" };
			CHttpConnectionInfo b = a.GetClone();
			b.ProxyLogin = "bob";
			b.ProxyPass = "2";
			Assert.NotEqual(a.GetProxyHashKey(), b.GetProxyHashKey());
		}
	}
}
