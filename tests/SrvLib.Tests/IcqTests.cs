using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using lanvaria.Objects.ICQ2;
using Xunit;

namespace SrvLib.Tests
{
	/// <summary>
	/// The ICQ (OSCAR) client against a loopback peer that plays the server with the client's own
	/// FLAP reader/writer and SNAC classes.
	/// </summary>
	public class IcqTests
	{
		sealed class OscarPeer : IDisposable
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			TcpClient peer;
			FlapReader reader;
			FlapWriter writer;
			SnacFactory factory = new SnacFactory();

			/// <summary>
			/// Connects the client, runs it, and answers its login FLAP (channel 1, version 1).
			/// </summary>
			public T Start<T>(Func<TcpClient, T> create) where T : AbstractSnacConnection
			{
				listener.Start();
				T conn = create(new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
				new Thread(conn.Run) { IsBackground = true }.Start();
				peer = listener.AcceptTcpClient();
				peer.GetStream().ReadTimeout = 10000;
				reader = new FlapReader(peer.GetStream(), false);
				writer = new FlapWriter(peer.GetStream(), false);
				Assert.Equal(FlapChannel.Login, reader.Read().Channel);
				writer.Write(FlapChannel.Login, new byte[] { 0, 0, 0, 1 });
				for (int i = 0; i < 100 && conn.State != ConnectionState.Active; i++)
					Thread.Sleep(100);
				Assert.Equal(ConnectionState.Active, conn.State);
				return conn;
			}

			public Snac Read()
			{
				Flap f = reader.Read();
				Assert.Equal(FlapChannel.Snac, f.Channel);
				return factory.CreateSnac(f.Data, 0, f.Data.Length);
			}

			public void Reply(Snac request, Snac answer)
			{
				answer.RequestID = request.RequestID;
				Send(answer);
			}

			public void Send(Snac snac)
			{
				MemoryStream ms = new MemoryStream();
				snac.WriteBytes(ms);
				writer.Write(FlapChannel.Snac, ms.ToArray());
			}

			public void Dispose()
			{
				if (peer != null) peer.Close();
				listener.Stop();
			}
		}

		/// <summary>
		/// FLAP frames carry the 0x2a marker, the channel, a rising sequence number and the length;
		/// a SNAC of a family the factory has no class for comes back as a DataSnac that writes the
		/// same bytes again, extra data (flag 0x8000) included.
		/// </summary>
		[Fact]
		public void FlapAndSnacRoundTrip()
		{
			byte[] snac = { 0x00, 0x99, 0x00, 0x01, 0x80, 0x00, 0x00, 0x00, 0x00, 0x07,
				0x00, 0x04, 0x00, 0x05, 0x00, 0x00, 0xAB, 0xCD };
			MemoryStream wire = new MemoryStream();
			FlapWriter w = new FlapWriter(wire, false);
			w.Write(FlapChannel.KeepAlive, new byte[0]);
			w.Write(FlapChannel.Snac, snac);
			byte[] bytes = wire.ToArray();
			Assert.Equal(new byte[] { 0x2a, 0x05, 0x00, 0x01, 0x00, 0x00, 0x2a, 0x02, 0x00, 0x02, 0x00, 18 },
				new ArraySegment<byte>(bytes, 0, 12));

			FlapReader r = new FlapReader(new MemoryStream(bytes));
			Assert.Equal(FlapChannel.KeepAlive, r.Read().Channel);
			Flap f = r.Read();
			Assert.Null(r.Read());
			Snac parsed = new SnacFactory().CreateSnac(f.Data, 0, f.Data.Length);
			Assert.IsType<DataSnac>(parsed);
			Assert.Equal(7u, parsed.RequestID);
			Assert.Equal(4, parsed.ExtraData.GetByteLength());
			MemoryStream again = new MemoryStream();
			parsed.WriteBytes(again);
			Assert.Equal(snac, again.ToArray());
		}

		/// <summary>
		/// Login: the client asks for a key, answers with MD5(key, password, client string) and
		/// gets the BOS address and cookie from the authentication response.
		/// </summary>
		[Fact]
		public void LoginSendsPasswordHashAndGetsBosCookie()
		{
			using (OscarPeer peer = new OscarPeer())
			{
				SimpleConnection conn = peer.Start(c => new SimpleConnection(c));
				AuthenticationSequence login = new AuthenticationSequence(conn);
				AuthenticationResponseSnac result = null;
				ManualResetEvent done = new ManualResetEvent(false);
				login.Completed += (s, e) => { result = e.Snac as AuthenticationResponseSnac; done.Set(); };
				login.Start("123456", "secret");

				KeyRequestSnac keyRequest = Assert.IsType<KeyRequestSnac>(peer.Read());
				Assert.Equal("123456", keyRequest.ScreenName);
				byte[] key = Encoding.ASCII.GetBytes("4187654321");
				peer.Reply(keyRequest, new KeyResponseSnac(key));

				AuthenticationRequestSnac auth = Assert.IsType<AuthenticationRequestSnac>(peer.Read());
				byte[] hash = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("4187654321secretAOL Instant Messenger (SM)"));
				Assert.Equal(hash, auth.EncryptedPass);
				byte[] cookie = { 1, 2, 3, 4 };
				peer.Reply(auth, new AuthenticationResponseSnac("123456", "127.0.0.1:5190", cookie, "u@example.org", 3, 0, ""));

				Assert.True(done.WaitOne(10000));
				Assert.Equal("127.0.0.1:5190", result.Server);
				Assert.Equal(cookie, result.Cookie);
				conn.Close();
			}
		}

		/// <summary>
		/// Version negotiation: the server's family list is answered with the versions the client
		/// speaks (unknown families left out), and the server's versions are kept.
		/// </summary>
		[Fact]
		public void NegotiationAnswersServerFamiliesAndKeepsServerVersions()
		{
			using (OscarPeer peer = new OscarPeer())
			{
				ProtocolNegotiationSequence negotiation = null;
				SimpleConnection conn = peer.Start(c =>
				{
					SimpleConnection sc = new SimpleConnection(c);
					negotiation = new ProtocolNegotiationSequence(sc);
					return sc;
				});
				ManualResetEvent done = new ManualResetEvent(false);
				negotiation.Completed += (o, e) => done.Set();
				peer.Send(new ServerReadySnac(new ushort[] { 0x0001, 0x0013, 0x0099 }));
				ClientVersionsSnac versions = Assert.IsType<ClientVersionsSnac>(peer.Read());
				Assert.Equal(new[] { "1:4", "19:3" }, versions.Versions.Select(v => v.Family + ":" + v.Version));
				peer.Send(new ServerVersionsSnac(new FamilyVersion[] { new FamilyVersion(1, 4), new FamilyVersion(0x13, 4) }));
				Assert.True(done.WaitOne(10000));
				Assert.Equal(2, conn.Data.ServerVersions.Length);
				conn.Close();
			}
		}

		/// <summary>
		/// Sign-on to the BOS server: the connection's initialization asks for ICBM parameters,
		/// rates, location rights, SSI rights and the SSI list (sent in two parts), then sends the
		/// rate ack, SSI activation and client ready; the list fills the BuddyManager, and a new
		/// group goes to the server as an SSI create whose ack runs the callback.
		/// </summary>
		[Fact]
		public void SignOnLoadsBuddyListAndSendsEdits()
		{
			using (OscarPeer peer = new OscarPeer())
			{
				OscarConnection conn = peer.Start(c => new OscarConnection(new FlapConnection(c)));
				var seen = new System.Collections.Generic.List<Type>();
				Snac s;
				while (!((s = peer.Read()) is ClientReadySnac))
				{
					seen.Add(s.GetType());
					if (s is IcbmRequestParameterInfoSnac)
						peer.Reply(s, new IcbmParameterInfoSnac(new IcbmParameterInfo()));
					else if (s is RateInfoRequestSnac)
						peer.Reply(s, new RateInfoSnac(new RateClassInfo[] { new RateClassInfo(1, 80, 2500, 2000, 1500, 800, 3000, 6000) },
							new RateClassCommand[] { new RateClassCommand(1, new FamilyType[0]) }));
					else if (s is LocationRightsRequestSnac)
						peer.Reply(s, new LocationRightsSnac(1000));
					else if (s is SsiRightsRequestSnac)
						peer.Reply(s, new SsiRightsSnac(new byte[0]));
					else if (s is SsiDataRequestSnac)
					{
						SsiDataSnac first = new SsiDataSnac(new SsiItem[] {
							new SsiItem("Friends", 1, 0, SsiItemType.BuddyGroup),
							new SsiItem("111111", 1, 10, SsiItemType.Buddy) }, DateTime.Now);
						first.MoreFollowing = true;
						peer.Reply(s, first);
						peer.Reply(s, new SsiDataSnac(new SsiItem[] { new SsiItem("222222", 7, 11, SsiItemType.Buddy) }, DateTime.Now));
					}
				}
				Assert.Contains(typeof(RateAckSnac), seen);
				Assert.Contains(typeof(ActivateSsiSnac), seen);
				Assert.Equal(1000, conn.Data.MaxLocationInfoLength);
				Assert.Equal(3, conn.Data.SsiManager.ItemCount);

				BuddyManager buddies = new BuddyManager(conn.Data.SsiManager);
				BuddyGroup friends = Assert.Single(buddies.Groups.Cast<BuddyGroup>());
				Assert.Equal("Friends", friends.Name);
				Assert.Equal("111111", Assert.Single(friends.Buddies.Cast<Buddy>()).Name);
				Assert.Equal("222222", Assert.Single(buddies.GrouplessBuddies.Cast<Buddy>()).Name);

				ManualResetEvent added = new ManualResetEvent(false);
				buddies.Groups.Add(new BuddyGroup("Work"), (o, e) => added.Set());
				SsiCreateItemsSnac create = Assert.IsType<SsiCreateItemsSnac>(peer.Read());
				SsiItem item = Assert.Single(create.Items);
				Assert.Equal("Work", item.Name);
				Assert.Equal(SsiItemType.BuddyGroup, item.Type);
				peer.Reply(create, new SsiAckSnac(new SsiAckSnacResult[] { 0 }));
				Assert.True(added.WaitOne(10000));
				Assert.Equal(4, conn.Data.SsiManager.ItemCount);
				conn.Close();
			}
		}

		static MemoryStream Reply(IcqMetaResponseSubType subType)
		{
			MemoryStream ms = new MemoryStream();
			ms.Write(BitConverter.GetBytes((ushort)subType), 0, 2);
			ms.WriteByte(0x0A);
			return ms;
		}

		/// <summary>
		/// User details: a meta-information request for a UIN is answered with the basic info and
		/// the notes, which the sequence reads into its result.
		/// </summary>
		[Fact]
		public void GetDetailsReadsMetaInformationReplies()
		{
			using (OscarPeer peer = new OscarPeer())
			{
				SimpleConnection conn = peer.Start(c => new SimpleConnection(c));
				IcqGetDetailsSequence details = new IcqGetDetailsSequence(conn);
				ManualResetEvent done = new ManualResetEvent(false);
				details.Completed += (o, e) => done.Set();
				details.Start(123456, 654321);

				IcqMetaInfoRequestSnac request = Assert.IsType<IcqMetaInfoRequestSnac>(peer.Read());
				Assert.Equal(IcqMetaRequestSubType.GetDetailsByUin, request.InfoSubType);
				Assert.Equal(123456, request.OwnerUin);
				Assert.Equal(BitConverter.GetBytes(654321), request.InfoData);

				// The client writes requests only: a response's subtype goes at the head of its data.
				MemoryStream basic = Reply(IcqMetaResponseSubType.UserBasicInfoReply);
				new IcqBasicUserInformation("nick", "First", "Last").WriteBytes(basic);
				IcqMetaInfoResponseSnac first = new IcqMetaInfoResponseSnac(123456, IcqMetaInfoType.MetaInformationResponse, basic.ToArray());
				first.MoreFollowing = true;
				peer.Reply(request, first);
				MemoryStream notes = Reply(IcqMetaResponseSubType.UserNotesInfoReply);
				MirabilisTlv.EncodeString(notes, "a note");
				peer.Reply(request, new IcqMetaInfoResponseSnac(123456, IcqMetaInfoType.MetaInformationResponse, notes.ToArray()));

				Assert.True(done.WaitOne(10000));
				Assert.Equal(654321, details.Result.Uin);
				Assert.Equal("nick", details.Result.Basic.Nickname);
				Assert.Equal("Last", details.Result.Basic.LastName);
				Assert.Equal("a note", details.Result.Notes);
				conn.Close();
			}
		}

		/// <summary>
		/// Saving one's own details sends one meta request per block set and completes when each
		/// is acknowledged with its success reply.
		/// </summary>
		[Fact]
		public void SaveInformationSendsEachBlockAndCompletesOnAcks()
		{
			using (OscarPeer peer = new OscarPeer())
			{
				SimpleConnection conn = peer.Start(c => new SimpleConnection(c));
				IcqSaveInformationSequence save = new IcqSaveInformationSequence(conn);
				ManualResetEvent done = new ManualResetEvent(false);
				save.Completed += (o, e) => done.Set();
				IcqUserInformationSet info = new IcqUserInformationSet(123456);
				info.Basic = new IcqBasicUserInformation("nick", "First", "Last");
				info.Notes = "a note";
				save.Start(info);

				IcqMetaInfoRequestSnac basic = Assert.IsType<IcqMetaInfoRequestSnac>(peer.Read());
				Assert.Equal(IcqMetaRequestSubType.SaveSelfBasicInfo, basic.InfoSubType);
				Assert.Equal("nick", MirabilisTlv.DecodeString(basic.InfoData));
				IcqMetaInfoRequestSnac notes = Assert.IsType<IcqMetaInfoRequestSnac>(peer.Read());
				Assert.Equal(IcqMetaRequestSubType.SaveSelfNotesInfo, notes.InfoSubType);
				peer.Reply(basic, new IcqMetaInfoResponseSnac(123456, IcqMetaInfoType.MetaInformationResponse, Reply(IcqMetaResponseSubType.SelfBasicInfoReply).ToArray()));
				Assert.False(done.WaitOne(300));
				peer.Reply(notes, new IcqMetaInfoResponseSnac(123456, IcqMetaInfoType.MetaInformationResponse, Reply(IcqMetaResponseSubType.SelfNotesInfoReply).ToArray()));
				Assert.True(done.WaitOne(10000));
				conn.Close();
			}
		}

		/// <summary>
		/// Offline messages: the request is answered with the stored messages, which the sequence
		/// collects, and after the last one the client asks the server to delete them.
		/// </summary>
		[Fact]
		public void OfflineMessagesAreCollectedThenDeleted()
		{
			using (OscarPeer peer = new OscarPeer())
			{
				SimpleConnection conn = peer.Start(c => new SimpleConnection(c));
				GetOfflineMessagesSequence offline = new GetOfflineMessagesSequence(conn);
				ManualResetEvent done = new ManualResetEvent(false);
				offline.Completed += (o, e) => done.Set();
				offline.Start(123456);

				IcqMetaInfoRequestSnac request = Assert.IsType<IcqMetaInfoRequestSnac>(peer.Read());
				Assert.Equal(IcqMetaInfoType.OfflineMessageRequest, request.InfoType);
				MemoryStream message = new MemoryStream();
				new IcqOfflineMessage(654321, 2024, 5, 6, 7, 8, 1, 0, "hello").WriteBytes(message);
				IcqMetaInfoResponseSnac first = new IcqMetaInfoResponseSnac(123456, IcqMetaInfoType.OfflineMessageResponse, message.ToArray());
				first.MoreFollowing = true;
				peer.Reply(request, first);
				peer.Reply(request, new IcqMetaInfoResponseSnac(123456, (IcqMetaInfoType)0x0042, new byte[] { 0 }));

				Assert.True(done.WaitOne(10000));
				IcqOfflineMessage got = Assert.IsType<IcqOfflineMessage>(Assert.Single(offline.Messages));
				Assert.Equal(654321u, got.SenderUin);
				Assert.Equal("hello", got.Message);
				IcqMetaInfoRequestSnac delete = Assert.IsType<IcqMetaInfoRequestSnac>(peer.Read());
				Assert.Equal(IcqMetaInfoType.DeleteOfflineMessageRequest, delete.InfoType);
				conn.Close();
			}
		}
	}
}
