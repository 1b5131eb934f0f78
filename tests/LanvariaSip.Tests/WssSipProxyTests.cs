extern alias proxy;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using Lanvaria.SipStack.Protocol;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;
using WssSipProxyService = proxy::Lanvaria.WssSipProxy.WssSipProxyService;
using WssSipProxySettings = proxy::Lanvaria.WssSipProxy.WssSipProxySettings;

namespace LanvariaSip.Tests
{
    public class WssSipProxyTests
    {
        /// <summary>A plain WebSocket SIP peer (the PBX): answers each request 200 OK over its own Via.</summary>
        class Pbx : WebSocketBehavior
        {
            public static readonly BlockingCollection<SipMessage> Received = new BlockingCollection<SipMessage>();

            protected override void OnMessage(MessageEventArgs e)
            {
                var request = new SipMessage();
                Assert.True(request.Parse(e.Data));
                Received.Add(request);
                string via = Array.Find(e.Data.Split(new[] { "\r\n" }, StringSplitOptions.None), line => line.StartsWith("Via:"));
                Send("SIP/2.0 200 OK\r\n" + via +
                     "\r\nFrom: <sip:alice@127.0.0.1>;tag=1\r\nTo: <sip:alice@127.0.0.1>;tag=2\r\nCall-ID: " + request.CallID.HeaderValue +
                     "\r\nCSeq: 1 REGISTER\r\nContent-Length: 0\r\n\r\n");
            }
        }

        /// <summary>A PBX that answers an INVITE first with 180 Ringing, then with 200 OK, over the same Via.</summary>
        class RingingPbx : WebSocketBehavior
        {
            protected override void OnMessage(MessageEventArgs e)
            {
                var request = new SipMessage();
                Assert.True(request.Parse(e.Data));
                string via = Array.Find(e.Data.Split(new[] { "\r\n" }, StringSplitOptions.None), line => line.StartsWith("Via:"));
                foreach (string status in new[] { "180 Ringing", "200 OK" })
                    Send("SIP/2.0 " + status + "\r\n" + via +
                         "\r\nFrom: <sip:alice@127.0.0.1>;tag=1\r\nTo: <sip:bob@127.0.0.1>;tag=2\r\nCall-ID: " + request.CallID.HeaderValue +
                         "\r\nCSeq: 1 INVITE\r\nContent-Length: 0\r\n\r\n");
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A self-signed test certificate made now with openssl, in a PFX that Mono reads.</summary>
        static string MakeTestCertificate()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wss-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string args in new[] {
                "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=127.0.0.1",
                "pkcs12 -export -out test.pfx -inkey key.pem -in cert.pem -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1" })
            {
                var openssl = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true });
                openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
                Assert.Equal(0, openssl.ExitCode);
            }
            return Path.Combine(dir, "test.pfx");
        }

        [Fact]
        public void RelaysSecureWebSocketSipClientToPeerWithViaTransportRewritten()
        {
            int pbxPort = FreePort(), proxyPort = FreePort();
            var pbx = new WebSocketServer(IPAddress.Loopback, pbxPort, false);
            pbx.AddWebSocketService<Pbx>("/", () => new Pbx { Protocol = "sip" });
            pbx.Start();
            var service = new WssSipProxyService();
            string certificate = MakeTestCertificate();
            try
            {
                var settings = new WssSipProxySettings
                {
                    LocalPort = proxyPort, RemoteUrl = "ws://127.0.0.1:" + pbxPort + "/",
                    CertificatePath = certificate, CertificatePassword = "test"
                };
                Assert.True(service.StartAsync(settings).Result);

                var answers = new BlockingCollection<string>();
                using (var client = new WebSocket("wss://127.0.0.1:" + proxyPort + "/", "sip"))
                {
                    client.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                    client.SslConfiguration.ServerCertificateValidationCallback = (sender, cert, chain, errors) => true;
                    client.OnMessage += (s, e) => answers.Add(e.Data);
                    client.Connect();
                    string branch = "z9hG4bK" + Guid.NewGuid().ToString("N");
                    client.Send("REGISTER sip:127.0.0.1 SIP/2.0\r\nVia: SIP/2.0/WSS df7jal23ls0d.invalid;branch=" + branch +
                                "\r\nFrom: <sip:alice@127.0.0.1>;tag=1\r\nTo: <sip:alice@127.0.0.1>\r\nCall-ID: " + Guid.NewGuid().ToString("N") +
                                "\r\nCSeq: 1 REGISTER\r\nContent-Length: 0\r\n\r\n");

                    SipMessage relayed;
                    Assert.True(Pbx.Received.TryTake(out relayed, TimeSpan.FromSeconds(10)));
                    Assert.Equal("WS", relayed.Via.TransportProtocol);
                    Assert.Equal(branch, relayed.Via.HeaderParams["branch"]);

                    string text;
                    Assert.True(answers.TryTake(out text, TimeSpan.FromSeconds(10)));
                    var answer = new SipMessage();
                    Assert.True(answer.Parse(text));
                    Assert.Equal(EStatusCode.CODE_200_OK, answer.StartLine.StatusCode);
                    Assert.Equal("WSS", answer.Via.TransportProtocol);
                }
            }
            finally
            {
                service.StopAsync().Wait();
                pbx.Stop();
                Directory.Delete(Path.GetDirectoryName(certificate), true);
            }
        }

        [Fact]
        public void FinalResponseAfterRingingKeepsClientTransport()
        {
            int pbxPort = FreePort(), proxyPort = FreePort();
            var pbx = new WebSocketServer(IPAddress.Loopback, pbxPort, false);
            pbx.AddWebSocketService<RingingPbx>("/", () => new RingingPbx { Protocol = "sip" });
            pbx.Start();
            var service = new WssSipProxyService();
            string certificate = MakeTestCertificate();
            try
            {
                var settings = new WssSipProxySettings
                {
                    LocalPort = proxyPort, RemoteUrl = "ws://127.0.0.1:" + pbxPort + "/",
                    CertificatePath = certificate, CertificatePassword = "test"
                };
                Assert.True(service.StartAsync(settings).Result);

                var answers = new BlockingCollection<string>();
                using (var client = new WebSocket("wss://127.0.0.1:" + proxyPort + "/", "sip"))
                {
                    client.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                    client.SslConfiguration.ServerCertificateValidationCallback = (sender, cert, chain, errors) => true;
                    client.OnMessage += (s, e) => answers.Add(e.Data);
                    client.Connect();
                    client.Send("INVITE sip:bob@127.0.0.1 SIP/2.0\r\nVia: SIP/2.0/WSS df7jal23ls0d.invalid;branch=z9hG4bK" + Guid.NewGuid().ToString("N") +
                                "\r\nFrom: <sip:alice@127.0.0.1>;tag=1\r\nTo: <sip:bob@127.0.0.1>\r\nCall-ID: " + Guid.NewGuid().ToString("N") +
                                "\r\nCSeq: 1 INVITE\r\nContent-Length: 0\r\n\r\n");

                    foreach (EStatusCode expected in new[] { EStatusCode.CODE_180_RINGING, EStatusCode.CODE_200_OK })
                    {
                        string text;
                        Assert.True(answers.TryTake(out text, TimeSpan.FromSeconds(10)));
                        var answer = new SipMessage();
                        Assert.True(answer.Parse(text));
                        Assert.Equal(expected, answer.StartLine.StatusCode);
                        Assert.Equal("WSS", answer.Via.TransportProtocol);
                    }
                }
            }
            finally
            {
                service.StopAsync().Wait();
                pbx.Stop();
                Directory.Delete(Path.GetDirectoryName(certificate), true);
            }
        }

        [Fact]
        public void StartsPlainListenerWithoutCertificatePassword()
        {
            var service = new WssSipProxyService();
            try
            {
                var settings = new WssSipProxySettings
                {
                    LocalPort = FreePort(), RemoteUrl = "ws://127.0.0.1:" + FreePort() + "/",
                    CertificatePath = "", CertificatePassword = null
                };
                Assert.True(service.StartAsync(settings).Result);
            }
            finally
            {
                service.StopAsync().Wait();
            }
        }
    }
}
