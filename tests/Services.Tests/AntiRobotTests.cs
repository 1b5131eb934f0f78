using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lanvaria.AntiRobot;
using Lanvaria.AntiRobot.Core;
using Lanvaria.AntiRobot.SIP;
using Lanvaria.Common.Utils;
using Lanvaria.SipStack.Protocol;
using Xunit;

namespace Services.Tests
{
	/// <summary>
	/// The anti-robot service started as its host starts it, with its settings file on free
	/// loopback ports, and a gateway (no registration) for the PBX on 127.0.0.1, added through the
	/// web API.
	/// </summary>
	public sealed class AntiRobotFixture : IDisposable
	{
		public readonly AntiRobotService Service = new AntiRobotService();
		public readonly int SipPort = FreeUdpPort();
		public readonly int WebPort = FreeTcpPort();
		public readonly UdpClient Pbx = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		public readonly UdpClient GatewaySip = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		public string SessionId;

		public AntiRobotFixture()
		{
			File.Delete(Path.Combine(FileSystem.StartupPath, "antirobot.sqlite.db"));
			File.WriteAllText(Path.Combine(FileSystem.StartupPath, "antirobot.json.cfg"),
				"{ \"sip\": { \"local_port\": " + SipPort + ", \"min_udp_port\": 30000, \"max_udp_port\": 30100, \"busy_response_code\": 486 },"
				+ " \"web\": { \"listener_port\": " + WebPort + " }, \"analysis\": { \"response_time_milliseconds\": 2000 } }");
			Service.Start();

			string login = Post("/api/auth/login", "{\"password\":\"" + Lanvaria.Common.Crypto.MD5Calculator.GetMD5_UTF8("123") + "\"}");
			SessionId = login.Split(new[] { "\"session_id\":\"" }, StringSplitOptions.None)[1].Split('"')[0];
			string added = Post("/api/gateway/add", "{\"session_id\":\"" + SessionId + "\",\"gateway\":{\"name\":\"gw\",\"type\":0,\"domain\":\"127.0.0.1:"
				+ Port(GatewaySip) + "\",\"pbx_address\":\"127.0.0.1:" + Port(Pbx) + "\"}}");
			Assert.Contains("\"result\":true", added);
		}

		public static int Port(UdpClient c) { return ((IPEndPoint)c.Client.LocalEndPoint).Port; }

		private static int FreeUdpPort()
		{
			using (UdpClient c = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				return Port(c);
		}

		private static int FreeTcpPort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public string Post(string page, string json)
		{
			using (WebClient web = new WebClient())
			{
				try
				{
					return web.UploadString("http://127.0.0.1:" + WebPort + page, "data=" + Uri.EscapeDataString(json));
				}
				catch (WebException ex) when (ex.Response != null)
				{
					return new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
				}
			}
		}

		public void Send(UdpClient from, string message, IPEndPoint to)
		{
			byte[] b = Encoding.UTF8.GetBytes(message);
			from.Send(b, b.Length, to);
		}

		/// <summary>
		/// The next SIP message on the socket whose first line starts with start.
		/// </summary>
		public string Receive(UdpClient on, string start, out IPEndPoint from)
		{
			on.Client.ReceiveTimeout = 10000;
			DateTime end = DateTime.Now.AddSeconds(10);
			while (DateTime.Now < end)
			{
				from = null;
				string m = Encoding.UTF8.GetString(on.Receive(ref from));
				if (m.StartsWith(start))
					return m;
			}
			throw new TimeoutException(start);
		}

		public string Invite(string callId, string user)
		{
			int pbx = Port(Pbx);
			return "INVITE sip:" + user + "@127.0.0.1:" + Port(GatewaySip) + " SIP/2.0\r\n"
				+ "Via: SIP/2.0/UDP 127.0.0.1:" + pbx + ";branch=z9hG4bK-" + callId + "\r\n"
				+ "Max-Forwards: 70\r\n"
				+ "From: <sip:pbx@127.0.0.1>;tag=pbx1\r\n"
				+ "To: <sip:" + user + "@127.0.0.1>\r\n"
				+ "Call-ID: " + callId + "\r\n"
				+ "CSeq: 1 INVITE\r\n"
				+ "Contact: <sip:pbx@127.0.0.1:" + pbx + ">\r\n"
				+ "Content-Length: 0\r\n\r\n";
		}

		public void Dispose()
		{
			Service.Stop();
			Pbx.Close();
			GatewaySip.Close();
		}
	}

	public class AntiRobotTests : IClassFixture<AntiRobotFixture>
	{
		private readonly AntiRobotFixture m_Fixture;

		public AntiRobotTests(AntiRobotFixture fixture)
		{
			m_Fixture = fixture;
		}

		/// <summary>
		/// With no licence (product 108) the service grants no lines: the PBX's INVITE to the
		/// gateway gets 100 Trying and then 402 Payment Required, and nothing reaches the gateway.
		/// </summary>
		[Fact]
		public void Invite_IsRefusedByLicence()
		{
			IPEndPoint proxy = new IPEndPoint(IPAddress.Loopback, m_Fixture.SipPort);
			m_Fixture.Send(m_Fixture.Pbx, m_Fixture.Invite("lic-1@test", "100"), proxy);
			IPEndPoint from;
			m_Fixture.Receive(m_Fixture.Pbx, "SIP/2.0 100", out from);
			Assert.Contains("Call-ID: lic-1@test", m_Fixture.Receive(m_Fixture.Pbx, "SIP/2.0 402", out from));
			m_Fixture.GatewaySip.Client.ReceiveTimeout = 500;
			Assert.Throws<SocketException>(() => m_Fixture.GatewaySip.Receive(ref from));
		}

		/// <summary>
		/// The web API's activation page: the service reports it is not activated, and an
		/// activation with a registration number and password does not go through.
		/// </summary>
		[Fact]
		public void WebActivation_ReportsNotActivated_AndRefuses()
		{
			string status = m_Fixture.Post("/api/activation/get_status", "{\"session_id\":\"" + m_Fixture.SessionId + "\"}");
			Assert.Contains("\"result\":false", status);
			Assert.Contains("not activated.", status);

			string set = m_Fixture.Post("/api/activation/set", "{\"session_id\":\"" + m_Fixture.SessionId + "\",\"reg_number\":\"1234567\",\"password\":\"ABCDEF012345\"}");
			Assert.Contains("\"result\":false", set);
			Assert.Contains("not activated.", m_Fixture.Post("/api/activation/get_status", "{\"session_id\":\"" + m_Fixture.SessionId + "\"}"));
		}

		/// <summary>
		/// A gateway (no registration) whose PBX is given by host name: the PBX's INVITE from that
		/// host finds the gateway and goes on to the licence check (402), not 403 Forbidden.
		/// </summary>
		[Fact]
		public void Invite_FromPbxGivenByHostName_FindsItsGateway()
		{
			using (UdpClient pbx = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			using (UdpClient gatewaySip = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				string added = m_Fixture.Post("/api/gateway/add", "{\"session_id\":\"" + m_Fixture.SessionId + "\",\"gateway\":{\"name\":\"gw-named\",\"type\":0,\"domain\":\"127.0.0.1:"
					+ AntiRobotFixture.Port(gatewaySip) + "\",\"pbx_address\":\"localhost:" + AntiRobotFixture.Port(pbx) + "\"}}");
				Assert.Contains("\"result\":true", added);

				string invite = "INVITE sip:100@127.0.0.1:" + AntiRobotFixture.Port(gatewaySip) + " SIP/2.0\r\n"
					+ "Via: SIP/2.0/UDP 127.0.0.1:" + AntiRobotFixture.Port(pbx) + ";branch=z9hG4bK-named-1\r\n"
					+ "Max-Forwards: 70\r\nFrom: <sip:pbx@127.0.0.1>;tag=pbx1\r\nTo: <sip:100@127.0.0.1>\r\n"
					+ "Call-ID: named-1@test\r\nCSeq: 1 INVITE\r\nContact: <sip:pbx@127.0.0.1:" + AntiRobotFixture.Port(pbx) + ">\r\nContent-Length: 0\r\n\r\n";
				m_Fixture.Send(pbx, invite, new IPEndPoint(IPAddress.Loopback, m_Fixture.SipPort));
				IPEndPoint from;
				m_Fixture.Receive(pbx, "SIP/2.0 100", out from);
				Assert.StartsWith("SIP/2.0 402", m_Fixture.Receive(pbx, "SIP/2.0 4", out from));
			}
		}

		// 425 Hz busy tone, on 350 ms, off 350 ms
		private static short BusyTone(int n)
		{
			return (short)((n % 5600) < 2800 ? 8000 * Math.Sin(2 * Math.PI * 425 * n / 8000.0) : 0);
		}

		// A voice-band sweep that is no tone of the etalons
		private static short Speech(int n)
		{
			return (short)(6000 * Math.Sin(2 * Math.PI * (300 + n % 8000 / 4) * n / 8000.0));
		}

		private static byte ToPcmu(short s)
		{
			int sign = s < 0 ? 0x80 : 0, v = Math.Min(Math.Abs((int)s), 32635) + 0x84, exp = 7;
			for (int mask = 0x4000; (v & mask) == 0 && exp > 0; mask >>= 1) exp--;
			return (byte)~(sign | exp << 4 | (v >> (exp + 3)) & 0x0F);
		}

		/// <summary>
		/// A stored Busy etalon (3 s of busy tone), analyzed by the etalon manager.
		/// </summary>
		private static void EnsureBusyEtalon()
		{
			EtalonManager etalons = GlobalStorage.SoundStorage.EtalonManager;
			if (etalons.GetAnalyzedEtalons().Count > 0)
				return;
			string wav = Path.Combine(Path.GetTempPath(), "busy-" + Guid.NewGuid().ToString("N") + ".wav");
			MemoryStream pcm = new MemoryStream();
			for (int n = 0; n < 3 * 8000; n++)
				pcm.Write(BitConverter.GetBytes(BusyTone(n)), 0, 2);
			using (BinaryWriter w = new BinaryWriter(File.Create(wav)))
			{
				w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + (int)pcm.Length); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
				w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
				w.Write(Encoding.ASCII.GetBytes("data")); w.Write((int)pcm.Length); w.Write(pcm.ToArray());
			}
			Assert.True(etalons.AddEtalon(new Etalon { FriendlyName = "busy", Type = Etalon.EType.Busy, FilePath = wav }));
			for (int i = 0; i < 100 && etalons.GetAnalyzedEtalons().Count == 0; i++)
				Thread.Sleep(100);
			Assert.NotEmpty(etalons.GetAnalyzedEtalons());
		}

		/// <summary>
		/// Behind the licence check (the session is created and handed the PBX's transactions as
		/// the user agent does once a line is granted): the PBX's INVITE goes on to the gateway with
		/// the proxy as contact; the gateway answers 183 with SDP, the analyzer's stream pings its
		/// media port, and the gateway sends 2.5 s of audio there.
		/// </summary>
		private ProxyInviteSession CallWithEarlyMedia(string callId, Func<int, short> audio, out string gatewayHeaders, out IPEndPoint proxyToGateway)
		{
			EnsureBusyEtalon();
			IPEndPoint proxy = new IPEndPoint(IPAddress.Loopback, m_Fixture.SipPort), from;
			IPEndPoint pbx = new IPEndPoint(IPAddress.Loopback, AntiRobotFixture.Port(m_Fixture.Pbx));
			Gateway gateway = GlobalStorage.ProxyUserAgent.WS_GetGateways().Single(g => g.Name == "gw");
			GatewayRoute route = new GatewayRoute(gateway, "200");
			route.SetClientLocalPoint(proxy);
			route.SetClientRemotePoint(pbx);
			route.SetServerLocalPoint(proxy);
			route.SetServerRemotePoint(new IPEndPoint(IPAddress.Loopback, AntiRobotFixture.Port(m_Fixture.GatewaySip)));
			route.SetContactForServer(new SipUri("sip", "200", "127.0.0.1", m_Fixture.SipPort));
			route.SetContactForClient(new SipUri("sip", "200", "127.0.0.1", m_Fixture.SipPort));
			route.SetClientContact(new SipUri("sip", "pbx", "127.0.0.1", pbx.Port));

			ProxyInviteSession session = new ProxyInviteSession(route, callId);
			GlobalStorage.SipStorage.TransactionManager.DefaultTransactionUser = session;
			try
			{
				m_Fixture.Send(m_Fixture.Pbx, m_Fixture.Invite(callId, "200"), proxy);
				string sent = m_Fixture.Receive(m_Fixture.GatewaySip, "INVITE ", out proxyToGateway);
				Assert.Contains("Contact: <sip:200@127.0.0.1:" + m_Fixture.SipPort, sent);
				gatewayHeaders = string.Join("\r\n", sent.Split(new[] { "\r\n" }, StringSplitOptions.None)
					.Where(l => l.StartsWith("Via:") || l.StartsWith("From:") || l.StartsWith("Call-ID:") || l.StartsWith("CSeq:")))
					+ "\r\nTo: <sip:200@127.0.0.1>;tag=gw1\r\nContact: <sip:200@127.0.0.1:" + AntiRobotFixture.Port(m_Fixture.GatewaySip) + ">\r\n";
			}
			finally
			{
				GlobalStorage.SipStorage.TransactionManager.DefaultTransactionUser = GlobalStorage.ProxyUserAgent;
			}

			using (UdpClient rtp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio " + AntiRobotFixture.Port(rtp) + " RTP/AVP 0\r\n";
				m_Fixture.Send(m_Fixture.GatewaySip, "SIP/2.0 183 Session Progress\r\n" + gatewayHeaders + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp, proxyToGateway);
				m_Fixture.Receive(m_Fixture.Pbx, "SIP/2.0 183", out from);

				rtp.Client.ReceiveTimeout = 5000;
				IPEndPoint stream = null;
				rtp.Receive(ref stream);
				for (int p = 0; p < 125; p++)
				{
					byte[] pkt = new byte[12 + 160];
					pkt[0] = 0x80; pkt[3] = (byte)p;
					for (int i = 0; i < 160; i++)
						pkt[12 + i] = ToPcmu(audio(p * 160 + i));
					rtp.Send(pkt, pkt.Length, stream);
					Thread.Sleep(5);
				}
			}
			return session;
		}

		/// <summary>
		/// Early media that matches the Busy etalon ends the call: the PBX gets 486 Busy Here, the
		/// gateway a CANCEL for its INVITE, and the call is counted as busy.
		/// </summary>
		[Fact]
		public void EarlyMediaMatchingBusyEtalon_EndsCallBusy()
		{
			string gatewayHeaders;
			IPEndPoint proxyToGateway, from;
			ProxyInviteSession session = CallWithEarlyMedia("ar-busy@test", BusyTone, out gatewayHeaders, out proxyToGateway);

			Assert.Contains("Call-ID: ar-busy@test", m_Fixture.Receive(m_Fixture.Pbx, "SIP/2.0 486", out from));
			string cancel = m_Fixture.Receive(m_Fixture.GatewaySip, "CANCEL ", out from);
			Assert.Contains("CSeq: 1 CANCEL", cancel);
			Assert.Contains(gatewayHeaders.Split(new[] { "\r\n" }, StringSplitOptions.None)[0], cancel);
			Assert.Equal(GatewayCall.ECallState.Terminated, session.GetCallState().State);
			Assert.True(GlobalStorage.CallStatManager.GetStatisticByDays(1)[0].BusyCalls >= 1);
		}

		/// <summary>
		/// Early media that matches no etalon leaves the call alone: the gateway's 200 OK reaches
		/// the PBX with the proxy as contact, and the call is talking.
		/// </summary>
		[Fact]
		public void EarlyMediaMatchingNoEtalon_LetsCallThrough()
		{
			string gatewayHeaders;
			IPEndPoint proxyToGateway, from;
			ProxyInviteSession session = CallWithEarlyMedia("ar-talk@test", Speech, out gatewayHeaders, out proxyToGateway);
			for (int i = 0; i < 50 && session.GetCallState().State == GatewayCall.ECallState.Analyzing; i++)
				Thread.Sleep(100);
			Assert.Equal(GatewayCall.ECallState.Talking, session.GetCallState().State);

			m_Fixture.Send(m_Fixture.GatewaySip, "SIP/2.0 200 OK\r\n" + gatewayHeaders + "Content-Length: 0\r\n\r\n", proxyToGateway);
			string ok = m_Fixture.Receive(m_Fixture.Pbx, "SIP/2.0 200", out from);
			Assert.Contains("Contact: <sip:200@127.0.0.1:" + m_Fixture.SipPort, ok);
			Assert.Equal("200", session.GetCallState().Target);
			session.Terminate();
		}
	}
}
