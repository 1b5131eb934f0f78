using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using lanvaria.Classes;
using lanvaria.Net.STUN;
using lanvaria.Net.STUN.Message;
using lanvaria.Objects;
using lanvaria.Tcp.FileServer;
using lanvaria.Tcp.SMPP;
using Xunit;

namespace SrvLib.Tests
{
	public class ProtocolTests
	{
		private static int ReadExactly(Stream s, byte[] buf, int count)
		{
			int pos = 0;
			while (pos < count)
			{
				int n = s.Read(buf, pos, count - pos);
				if (n <= 0) break;
				pos += n;
			}
			return pos;
		}

		/// <summary>
		/// A bind from the SMPP client reaches an SMSC on loopback as a bind_transceiver PDU with
		/// the login, and the SMSC's bind response puts the session into the bound state.
		/// </summary>
		[Fact]
		public void SmppSessionBindsWithSmsc()
		{
			TcpListener smsc = new TcpListener(IPAddress.Loopback, 0);
			smsc.Start();
			int port = ((IPEndPoint)smsc.LocalEndpoint).Port;
			SMPProtocol smpp = new SMPProtocol();
			smpp.UseAutoReconnect = false;
			try
			{
				IAsyncResult accept = smsc.BeginAcceptTcpClient(null, null);
				CSmppConnection conn = smpp.StartConnect(new CSmppConnectionInfo { Address = "127.0.0.1", Port = (ushort)port, Login = "esme", Password = "secret" });
				Assert.NotNull(conn);
				Assert.True(accept.AsyncWaitHandle.WaitOne(10000));
				using (TcpClient peer = smsc.EndAcceptTcpClient(accept))
				{
					NetworkStream s = peer.GetStream();
					s.ReadTimeout = 10000;
					byte[] head = new byte[16];
					Assert.Equal(16, ReadExactly(s, head, 16));
					int size = BitConverter.ToInt32(head, 0);
					Assert.Equal((uint)EPduType.bind_transceiver, BitConverter.ToUInt32(head, 4));
					uint seqno = BitConverter.ToUInt32(head, 12);
					byte[] body = new byte[size - 16];
					Assert.Equal(body.Length, ReadExactly(s, body, body.Length));
					Assert.StartsWith("esme\0secret\0", Encoding.ASCII.GetString(body));

					CSmppPdu resp = new CSmppPdu(EPduType.bind_transceiver_resp) { seqno = seqno };
					resp.standardparams.Add(new CSmppParam(ESmppParamType.pCString, "smsc"));
					byte[] bytes = resp.GetPDUBytes();
					s.Write(bytes, 0, bytes.Length);

					for (int i = 0; i < 100 && conn.Session.SessionState != ESmppSessionState.Binded; i++)
						Thread.Sleep(50);
					Assert.Equal(ESmppSessionState.Binded, conn.Session.SessionState);
				}
			}
			finally
			{
				smpp.StopConnection();
				smsc.Stop();
			}
		}

		/// <summary>
		/// A request the client does not handle, sent by the SMSC to a bound session, is answered
		/// with a generic_nack carrying the request's sequence number.
		/// </summary>
		[Fact]
		public void SmppSessionNacksUnhandledRequest()
		{
			TcpListener smsc = new TcpListener(IPAddress.Loopback, 0);
			smsc.Start();
			int port = ((IPEndPoint)smsc.LocalEndpoint).Port;
			SMPProtocol smpp = new SMPProtocol();
			smpp.UseAutoReconnect = false;
			try
			{
				IAsyncResult accept = smsc.BeginAcceptTcpClient(null, null);
				CSmppConnection conn = smpp.StartConnect(new CSmppConnectionInfo { Address = "127.0.0.1", Port = (ushort)port, Login = "esme", Password = "secret" });
				Assert.NotNull(conn);
				Assert.True(accept.AsyncWaitHandle.WaitOne(10000));
				using (TcpClient peer = smsc.EndAcceptTcpClient(accept))
				{
					NetworkStream s = peer.GetStream();
					s.ReadTimeout = 10000;
					byte[] head = new byte[16];
					Assert.Equal(16, ReadExactly(s, head, 16));
					byte[] body = new byte[BitConverter.ToInt32(head, 0) - 16];
					Assert.Equal(body.Length, ReadExactly(s, body, body.Length));
					CSmppPdu resp = new CSmppPdu(EPduType.bind_transceiver_resp) { seqno = BitConverter.ToUInt32(head, 12) };
					resp.standardparams.Add(new CSmppParam(ESmppParamType.pCString, "smsc"));
					byte[] bytes = resp.GetPDUBytes();
					s.Write(bytes, 0, bytes.Length);
					for (int i = 0; i < 100 && conn.Session.SessionState != ESmppSessionState.Binded; i++)
						Thread.Sleep(50);
					Assert.Equal(ESmppSessionState.Binded, conn.Session.SessionState);

					CSmppPdu cancel = new CSmppPdu(EPduType.cancel_sm) { seqno = 77 };
					bytes = cancel.GetPDUBytes();
					s.Write(bytes, 0, bytes.Length);
					Assert.Equal(16, ReadExactly(s, head, 16));
					Assert.Equal((uint)EPduType.generic_nack, BitConverter.ToUInt32(head, 4));
					Assert.Equal(77u, BitConverter.ToUInt32(head, 12));
				}
			}
			finally
			{
				smpp.StopConnection();
				smsc.Stop();
			}
		}

		[Fact]
		public void StunMessageEncodesAndDecodes()
		{
			STUN_Message m = new STUN_Message();
			m.Type = STUN_MessageType.BindingResponse;
			m.MappedAddress = new IPEndPoint(IPAddress.Parse("192.0.2.7"), 40000);
			m.ChangedAddress = new IPEndPoint(IPAddress.Parse("198.51.100.1"), 3479);
			m.ChangeRequest = new STUN_t_ChangeRequest(false, true);
			m.ErrorCode = new STUN_t_ErrorCode(420, "Unknown attribute");
			byte[] bytes = m.ToByteData();
			Assert.Equal(0, bytes.Length % 4);
			Assert.Equal(bytes.Length - 20, (bytes[2] << 8) | bytes[3]);

			STUN_Message back = new STUN_Message();
			back.Parse(bytes);
			Assert.Equal(STUN_MessageType.BindingResponse, back.Type);
			Assert.Equal(m.TransactionID, back.TransactionID);
			Assert.Equal(m.MappedAddress, back.MappedAddress);
			Assert.Equal(m.ChangedAddress, back.ChangedAddress);
			Assert.False(back.ChangeRequest.ChangeIP);
			Assert.True(back.ChangeRequest.ChangePort);
			Assert.Equal(420, back.ErrorCode.Code);
			Assert.Equal("Unknown attribute", back.ErrorCode.ReasonText);

			byte[] cut = new byte[bytes.Length - 4];
			Array.Copy(bytes, cut, cut.Length);
			Assert.Throws<ArgumentException>(() => new STUN_Message().Parse(cut));
		}

		/// <summary>
		/// A STUN server on loopback answers every binding request with the address it came
		/// from: Stun finds that address as the external one.
		/// </summary>
		[Fact]
		public void StunFindsExternalAddress()
		{
			using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
				Thread t = new Thread(() =>
				{
					try
					{
						while (true)
						{
							IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
							byte[] req = server.Receive(ref from);
							STUN_Message q = new STUN_Message();
							q.Parse(req);
							STUN_Message a = new STUN_Message { Type = STUN_MessageType.BindingResponse, TransactionID = q.TransactionID, MappedAddress = from };
							byte[] ans = a.ToByteData();
							server.Send(ans, ans.Length, from);
						}
					}
					catch (Exception) { }
				});
				t.IsBackground = true;
				t.Start();
				Assert.Equal(IPAddress.Loopback, new Stun().GetExternalIp("127.0.0.1", (ushort)port));
			}
		}

		/// <summary>
		/// The file-server manager, set up by its FileServer_ setting, connects to a file service on
		/// loopback and asks it over the FSTCP protocol whether a file exists.
		/// </summary>
		[Fact]
		public void FileServerManagerQueriesFileService()
		{
			ushort port = Loopback.FreePort();
			FileServerTCPClient service = new FileServerTCPClient();
			service.ListenerPort = port;
			string asked = null;
			service.OnIncomingMessage += param =>
			{
				CFileServerConnection conn = (CFileServerConnection)param[0];
				byte[] q = (byte[])param[1];
				int qid = BitConverter.ToInt32(q, 0);
				int op = BitConverter.ToUInt16(q, 4);
				int from = BitConverter.ToUInt16(q, 6);
				Hashtable h = (Hashtable)ParserJSON.Parse(Encoding.UTF8.GetString(q, 20, from - 20));
				Hashtable answer = new Hashtable();
				if (op == (int)FileServerManager.EOperation.FileCheckExists)
				{
					asked = (string)h["path"];
					answer["exists"] = asked == "rec/a.wav";
				}
				byte[] hb = Encoding.UTF8.GetBytes(ParserJSON.GetString(answer));
				byte[] reply = new byte[20 + hb.Length];
				BitConverter.GetBytes(qid).CopyTo(reply, 0);
				BitConverter.GetBytes((ushort)op).CopyTo(reply, 4);
				BitConverter.GetBytes((ushort)(20 + hb.Length)).CopyTo(reply, 6);
				hb.CopyTo(reply, 20);
				service.Send(conn, reply);
			};
			service.StartListener();

			using (TestSettings.Use("FileServer_srvlibtest", "127.0.0.1:" + port))
			{
				FileServerManager fs = new FileServerManager("srvlibtest");
				Assert.True(fs.IsConfigured);
				fs.Start();
				try
				{
					for (int i = 0; i < 100 && !fs.IsConnected; i++)
						Thread.Sleep(100);
					Assert.True(fs.IsConnected);
					Assert.True(fs.Check_FileExists("rec/a.wav"));
					Assert.Equal("rec/a.wav", asked);
					Assert.False(fs.Check_FileExists("rec/b.wav"));
				}
				finally
				{
					fs.Stop();
					service.StopListener();
				}
			}
		}

		/// <summary>
		/// A reply of 65520 bytes, whose packet with the header passes 65535 bytes, goes out with
		/// the long header and its full length.
		/// </summary>
		[Fact]
		public void FileServerSendsLongHeaderForPacketOver65535()
		{
			ushort port = Loopback.FreePort();
			FileServerTCPClient service = new FileServerTCPClient();
			service.ListenerPort = port;
			service.OnIncomingMessage += param => service.Send((CFileServerConnection)param[0], new byte[65520]);
			service.StartListener();
			try
			{
				using (TcpClient peer = Loopback.Retry(() => new TcpClient("127.0.0.1", port)))
				{
					NetworkStream s = peer.GetStream();
					s.ReadTimeout = 10000;
					byte[] query = new byte[24];
					query[0] = 0xff;
					query[1] = 0xff;
					BitConverter.GetBytes((ushort)query.Length).CopyTo(query, 2);
					s.Write(query, 0, query.Length);

					byte[] head = new byte[20];
					Assert.Equal(20, ReadExactly(s, head, 20));
					Assert.Equal(0xfe, head[1]);
					Assert.Equal(65540, BitConverter.ToInt32(head, 2));
				}
			}
			finally
			{
				service.StopListener();
			}
		}

		/// <summary>
		/// A connection the TLS listener hands over tells by Length, as a plain one does, that the
		/// client's bytes are waiting, and they then read as the client's text.
		/// </summary>
		[Fact]
		public void TlsListenerConnectionReportsWaitingBytesByLength()
		{
			string dir = Path.Combine(Path.GetTempPath(), "tls-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string args in new[] {
				"req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=127.0.0.1",
				"pkcs12 -export -out test.pfx -inkey key.pem -in cert.pem -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1" })
			{
				var psi = new System.Diagnostics.ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
				using (var p = System.Diagnostics.Process.Start(psi)) { p.StandardError.ReadToEnd(); p.WaitForExit(); }
			}
			lanvaria.Tcp.TcpSocketListener listener = new lanvaria.Tcp.TcpSocketListener();
			listener.LocalPort = Loopback.FreePort();
			listener.IpInterface = IPAddress.Loopback;
			listener.UseTls = true;
			listener.Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(dir, "test.pfx"), "test");
			Directory.Delete(dir, true);
			string got = null;
			Exception error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			listener.HandleClientConnInvoker = (sender, sock) =>
			{
				try
				{
					for (int i = 0; i < 100 && sock.Length == 0; i++)
						Thread.Sleep(50);
					byte[] buf = new byte[16];
					got = Encoding.ASCII.GetString(buf, 0, sock.Receive(buf));
				}
				catch (Exception e) { error = e; }
				done.Set();
			};
			listener.Start();
			try
			{
				using (TcpClient client = Loopback.Retry(() => new TcpClient("127.0.0.1", listener.LocalPort)))
				{
					var ssl = new System.Net.Security.SslStream(client.GetStream(), false, (a, b, c, d) => true);
					ssl.AuthenticateAsClient("127.0.0.1", null, System.Security.Authentication.SslProtocols.Tls12, false);
					ssl.Write(Encoding.ASCII.GetBytes("hello"));
					Assert.True(done.WaitOne(10000));
					Assert.Null(error);
					Assert.Equal("hello", got);
				}
			}
			finally
			{
				listener.Stop();
			}
		}

		/// <summary>
		/// A C-string parameter given its value in the constructor is written with that value.
		/// </summary>
		[Fact]
		public void SmppParamFromConstructorWritesItsString()
		{
			CSmppParam p = new CSmppParam(ESmppParamType.pCString, "smsc");
			Assert.Equal(5u, p.GetSize());
			byte[] bytes = new byte[5];
			Assert.Equal(5, p.ToBytes(bytes, 0));
			Assert.Equal("smsc\0", Encoding.ASCII.GetString(bytes));
		}
	}
}
