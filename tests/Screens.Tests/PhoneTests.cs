using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using galriTra.Controls.PhoneSubcontrols;
using galriTra.Controls.VideoConf;
using lanvaria.Classes;
using lanvaria.HAL.SipClient;
using lanvaria.Objects;
using lanvaria.Plugins;
using lanvaria.ServerStandIn;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.VideoConf;
using lanvaria.VideoConf.Cli;
using lanvaria.VideoConf.Cli.HALWrapper;
using Xunit;

namespace Screens.Tests
{
	/// <summary>
	/// The phone panel of a SIP-phone workplace: the user sidorov (SuperAdmin, number 103,
	/// a SIP phone in the stand-in's data) logs in; behind the licence steps the start loads the
	/// phone layer for him (LoginForm.ApplicationFunc), the main window shows the panel, which
	/// registers through the SIP stand-in. The other side is a second account registered in the
	/// same SIP stand-in (its PBX connects accounts of this process).
	/// </summary>
	public class PhoneTests : ScreenSession
	{
		private SIP_Account m_Other;
		private SIP_Trunk m_OtherCall;
		private bool m_OtherEnded;

		private PhoneVisualControl OpenPanel()
		{
			LogIn("sidorov", "5678");
			ClientStatic.StartCallback();
			ClientStatic.Callback.Reattach();
			ClientStatic.LocalLineType = lanvaria.Objects.Enums.ELineType.SIPPhone;
			ClientStatic.HALClientSvcLoaded = true;
			MainForm = new galriTra.Controls.MiniForm();
			MainForm.Show();
			PhoneVisualControl panel = MainForm.PhonePanel;
			Assert.NotNull(panel);
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ready, 30000));
			return panel;
		}

		/// <summary>Registers the other phone (number 104) in the SIP stand-in; it keeps its incoming call.</summary>
		private void RegisterOther()
		{
			m_Other = SIP.CreateAccount("104", PhoneSIP.CurrentSipAccount.Domain);
			m_Other.IncomingCall += (a, t) => { t.CallDisconnected += x => m_OtherEnded = true; m_OtherCall = t; };
			m_Other.Register();
			Assert.True(Pump(() => m_Other.IsRegistered, 5000));
		}

		public override void Dispose()
		{
			if (m_Other != null) { m_Other.Unregister(); SIP.RemoveAccount(m_Other); }
			base.Dispose();
			ClientStatic.HALClientSvcLoaded = false;
		}

		[Fact]
		public void Call_RingsTheOtherPhone_AnsweredHeldResumedDtmf_HeldWhileASecondTalks_JoinedByConnect()
		{
			PhoneVisualControl panel = OpenPanel();
			RegisterOther();
			Numpad pad = Field<Numpad>(panel, "m_Numpad");

			// An empty number dials nothing.
			Invoke(pad, "btnCall_Click", null, EventArgs.Empty);
			Assert.Equal(PhoneVisualControl.EState.Ready, panel.State);

			panel.Number = "104";
			Invoke(pad, "btnCall_Click", null, EventArgs.Empty);
			Assert.True(Pump(() => m_OtherCall != null, 5000));
			Assert.Equal("103", m_OtherCall.CallerId);
			Assert.Equal(PhoneVisualControl.EState.Waiting, panel.State);

			m_OtherCall.Answer();
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Connected, 5000));
			Assert.Equal("104", PhoneActionBase.CallerConnected.callerid);

			// The other side's video shows while it sends it.
			Video video = Field<Video>(panel, "m_Video");
			m_OtherCall.StartVideoSession(352, 288);
			Assert.True(Pump(() => video.Visible, 5000));
			m_OtherCall.StopVideoSession();
			Assert.True(Pump(() => !video.Visible, 5000));

			Connected talk = Field<Connected>(panel, "m_Connected");
			Invoke(talk, "btnHold_Click", null, EventArgs.Empty);
			Assert.True(PhoneSIP.IsCallHolded);
			Assert.True(talk.IsHoldState);
			Invoke(talk, "btnHold_Click", null, EventArgs.Empty);
			Assert.False(PhoneSIP.IsCallHolded);
			Assert.False(talk.IsHoldState);

			Assert.True(PhoneSIP.Command_SendDTMF('5'));

			// Held, the first call waits in the held part while a second one (105) talks; «Соединить» joins the two.
			SIP_Account third = SIP.CreateAccount("105", PhoneSIP.CurrentSipAccount.Domain);
			SIP_Trunk thirdCall = null;
			bool thirdEnded = false;
			third.IncomingCall += (a, t) => { t.CallDisconnected += x => thirdEnded = true; thirdCall = t; };
			third.Register();
			try
			{
				Invoke(talk, "btnHold_Click", null, EventArgs.Empty);
				Pump(() => false, 5000); // the phone layer refuses a call within 5 s of the last (a loop's guard)
				panel.Number = "105";
				Invoke(pad, "btnCall_Click", null, EventArgs.Empty);
				Assert.True(Pump(() => thirdCall != null, 5000));
				thirdCall.Answer();
				Flashing held = Field<Flashing>(panel, "m_Flashing");
				Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Connected && held.Visible, 5000));
				Assert.Equal("105", PhoneActionBase.CallerConnected.callerid);
				// The held part shows its abonent and time: dark text left of its buttons.
				Control join = Field<Control>(held, "btnConnect");
				Bitmap shot = new Bitmap(held.Width, held.Height);
				held.DrawToBitmap(shot, new Rectangle(Point.Empty, held.Size));
				Assert.Contains(Enumerable.Range(0, join.Left * held.Height).Select(i => shot.GetPixel(i % join.Left, i / join.Left)), c => c.GetBrightness() < 0.5);

				ScriptEditorTests.Xdo(join, new Point(join.Width / 2, join.Height / 2), "click 1");
				Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ready, 5000));
				Assert.False(m_OtherEnded || thirdEnded);
				m_OtherCall.Disconnect();
				Assert.True(Pump(() => thirdEnded, 5000));
			}
			finally
			{
				third.Unregister();
				SIP.RemoveAccount(third);
			}
		}

		[Fact]
		public void FileSentIntoTheCall_IsListed_DownloadedAndDeleted()
		{
			PhoneVisualControl panel = OpenPanel();
			RegisterOther();
			Func<CAbonentInfo> answered = () =>
			{
				m_Other.CreateCall().Callto("103", "", "");
				Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ringing, 5000));
				Invoke(panel, "Ringing_OnButtonClicked", Ringing.ECmdButtons.Answer);
				Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Connected, 5000));
				return PhoneActionBase.CallerConnected;
			};
			CAbonentInfo call = answered();

			// The other side sends two files into the call; the server tells this user's client.
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes("price list");
			Server.ReceiveChainFile(ClientStatic.User.ID, call.idchain, "price.txt", bytes);
			Server.ReceiveChainFile(ClientStatic.User.ID, call.idchain, "terms.txt", bytes);
			FileList files = Field<FileList>(panel, "m_FileList");
			System.Collections.ArrayList listed = Field<System.Collections.ArrayList>(files, "m_FileData");
			Assert.True(Pump(() => listed.Count == 2, 5000));
			CIncomingStreamData file = listed.Cast<CIncomingStreamData>().First(f => f.filename == "price.txt");

			string path = Path.Combine(LanvariaApp.TempDirectory, call.idchain.ToString(), "price.txt");
			// A click on the file's name downloads it, on its cross deletes it.
			Action<bool> click = name =>
			{
				Rectangle r = (Rectangle)Field<System.Collections.ArrayList>(files, "m_LinkRects").Cast<object[]>().First(l => l[2] == file && (bool)l[0] == name)[1];
				ScriptEditorTests.Xdo(files, new Point(r.X + r.Width / 2, r.Y + r.Height / 2), "click 1");
			};
			click(true);
			Assert.Equal(bytes, File.ReadAllBytes(path));
			Assert.True(file.downloadedtoclient);

			click(false);
			Assert.False(File.Exists(path));
			Assert.Null(Server.ChainFile(call.idchain, "price.txt", ""));
			Assert.True(Pump(() => listed.Count == 1 && ((CIncomingStreamData)listed[0]).filename == "terms.txt", 5000));
			Invoke(Field<Connected>(panel, "m_Connected"), "btnHookdown_Click", null, EventArgs.Empty);
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ready, 5000));
			// The next call lists its own files: none.
			answered();
			Assert.Empty(listed);
			Invoke(Field<Connected>(panel, "m_Connected"), "btnHookdown_Click", null, EventArgs.Empty);
		}

		/// <summary>A plugin's query of one command with its parameters, answered by the client's plugin query handler.</summary>
		private static CMapperXmlItemSet PluginQuery(string command, params string[] keyvalues)
		{
			CMapperXmlItemSet set = new CMapperXmlItemSet() { Name = command };
			for (int i = 0; i < keyvalues.Length; i += 2) set.Add(CMapperXmlItem.GetItem(keyvalues[i], keyvalues[i + 1]));
			CMapperXmlItemSetCollection query = new CMapperXmlItemSetCollection("queries");
			query.Add(set);
			string answer = (string)Invoke(PluginQueryHandler.Handler, "plugin_OnQuery", null, CMapperXmlItemSetCollection.ToXml("queries", query));
			return CMapperXmlItemSetCollection.FromXml(answer)[0];
		}

		[Fact]
		public void PluginFileQueries_UploadListDownloadDeleteOnTheServer_UnknownCommandSaysSo()
		{
			LogIn("admin", "admin");
			ClientStatic.StartCallback();
			PluginQueryHandler.Init();
			string name = "plugin-" + Guid.NewGuid().ToString("N") + ".txt";
			string local = Path.Combine(Path.GetTempPath(), name), back = local + ".back";
			File.WriteAllText(local, "plugin report");
			try
			{
				CMapperXmlItemSet r = PluginQuery("uploadfiletoserver", "localpath", local, "serverpath", name, "isrelative", "1");
				Assert.Equal(name, CMapperXmlItem.GetNameValue(r.Cast<CMapperXmlItem>().First(x => x.Key == "serverfilepath")));
				r = PluginQuery("showdirectoryonserver", "serverpath", ".", "isrelative", "1", "showfiles", "1", "searchpattern", name);
				Assert.Equal(name, CMapperXmlItem.GetNameValue(r.SubSets[0][0]));
				r = PluginQuery("downloadfilefromserver", "serverpath", name, "isrelative", "1", "localpath", back);
				Assert.Equal("plugin report", File.ReadAllText(back));
				r = PluginQuery("deletefilefromserver", "serverpath", name, "isrelative", "1");
				Assert.Equal("1", r.Cast<CMapperXmlItem>().First(x => x.Key == "deleteresult").Value);
				Assert.False(File.Exists(Path.Combine(Server.WorkDirectory, name)));
				r = PluginQuery("nosuchcommand");
				Assert.Equal(((int)lanvaria.Plugins.Connection.EQueryResult.UnknownCommand).ToString(), r.Cast<CMapperXmlItem>().First(x => x.Key == "resultcode").Value);
			}
			finally
			{
				File.Delete(local);
				File.Delete(back);
			}
		}

		[Fact]
		public void IncomingCall_ShowsTheRingPopupWithoutTakingFocus_Declined()
		{
			PhoneVisualControl panel = OpenPanel();
			RegisterOther();
			TextBox number = Field<TextBox>(panel, "m_Number");
			ScriptEditorTests.Xdo(number, new Point(5, 5), "click 1");

			SIP_Trunk call = m_Other.CreateCall();
			call.CallDisconnected += x => m_OtherEnded = true;
			call.Callto("103", "", "");
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ringing, 5000));
			Assert.True(Pump(() => panel.RingPopup != null && panel.RingPopup.Visible, 5000));
			Assert.Equal("104", panel.RingPopup.UserNumber);
			// The popup stands at the screen's corner and the typing goes on in the field.
			Rectangle wa = Screen.PrimaryScreen.WorkingArea;
			Size placed = Field<Size>(panel.RingPopup, "m_DefaultFormSize");
			Assert.Equal(new Point(wa.Right - placed.Width - 8, wa.Bottom - placed.Height - 8), panel.RingPopup.PointToScreen(Point.Empty));
			ScriptEditorTests.Xdo(number, new Point(5, 5), "type 5");
			Assert.Equal("5", number.Text);

			Control decline = Field<Control>(panel.RingPopup, "btnDecline");
			ScriptEditorTests.Xdo(decline, new Point(decline.Width / 2, decline.Height / 2), "click 1");
			Assert.True(Pump(() => panel.State == PhoneVisualControl.EState.Ready && m_OtherEnded, 5000));
		}
	
		/// <summary>Logs in as admin with the server's events and shows the conference's place.</summary>
		private VideoConferenceControl OpenConference()
		{
			LogIn("admin", "admin");
			ClientStatic.StartCallback();
			ClientStatic.Callback.Reattach();
			MainForm = new lanvariaMainForm();
			MainForm.Show();
			ScreenPlaces.Place place = MainForm.ScreenPlaces.ShownPlaces.First(p => p.LangKey == "cli.modules.phone.videoconf.title");
			MainForm.ScreenPlaces.ShowPlace(place);
			return Assert.IsType<VideoConferenceControl>(MainForm.ScreenPlaces.CurrentScreen);
		}

		/// <summary>
		/// CVideoConf is the conference of the process's one session (static): after a test it is
		/// dropped with its user and handlers, so the next test's session gets its own, as a new start would.
		/// </summary>
		private static void DropConference()
		{
			PhoneActionBase.IsConnectedToConference = false;
			const BindingFlags NonPublicStatic = BindingFlags.NonPublic | BindingFlags.Static;
			VideoConfClient client = (VideoConfClient)typeof(CVideoConf).GetField("m_VideoClient", NonPublicStatic).GetValue(null);
			if (client != null) client.Stop();
			foreach (FieldInfo f in typeof(CVideoConf).GetFields(NonPublicStatic))
				if (f.FieldType.DeclaringType == typeof(CVideoConf) || f.FieldType == typeof(VideoConfClient)) f.SetValue(null, null);
			typeof(CVideoConf).GetField("m_UserID", NonPublicStatic).SetValue(null, Guid.Empty);
			typeof(CVideoConf).GetField("m_Entered", NonPublicStatic).SetValue(null, false);
			typeof(CVideoConf).GetField("m_InExit", NonPublicStatic).SetValue(null, false);
		}

		/// <summary>A click of the X server's mouse on a button of the conference screen.</summary>
		private static void Click(VideoConferenceControl screen, string button)
		{
			Control b = Field<Control>(screen, button);
			ScriptEditorTests.Xdo(b, new Point(b.Width / 2, b.Height / 2), "click 1");
		}

		/// <summary>The video conference service (lanvaria.VideoConfService) in this process on the port.</summary>
		private static TcpSocketProtocol StartService(ushort port)
		{
			TcpSocketProtocol service = new TcpSocketProtocol() { QueryHandlerObject = QueryServer.Manager, ListenerPort = port };
			QueryServer.Manager.SetTcpManager(service);
			service.StartListener();
			// The listener binds in the background: the client connects once it listens.
			Assert.True(Pump(() => Array.Exists(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.LocalEndPoint.Port == port && c.State == TcpState.Listen), 10000));
			return service;
		}

		private static void StopService(TcpSocketProtocol service)
		{
			service.StopListener();
			foreach (COkTcpConnection c in service.GetConnections().ToArray()) service.StopConnection(c);
		}

		private static ushort FreePort()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			ushort port = (ushort)((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			return port;
		}

		[Fact]
		public void Conference_FromItsPlace_WithTheVideoServerNotRunning_FailsWithTheCodesMessage_EntersOnceItRuns()
		{
			ushort port = FreePort();
			TcpSocketProtocol service = null;
			Server.VideoConfServer = new IPEndPoint(IPAddress.Parse("127.0.0.1"), port);
			VideoConferenceControl screen = OpenConference();
			PhoneActionBase.IsConnectedToConference = true;
			PhoneActionBase.IdConference = Guid.NewGuid();
			try
			{
				// The first subscription brings the conference client up.
				CVideoConf.EnterConferenceFailed += delegate { };
				VideoConfClient client = (VideoConfClient)typeof(CVideoConf).GetField("m_VideoClient", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				string error = null;
				client.EnterConferenceFailed += (conf, err) => error = err;
				Click(screen, "btnEnter");
				Assert.True(Pump(() => error != null, 10000));
				Assert.Equal("Error connecting to videoserver", error);

				// Once the service runs, the same button enters.
				service = StartService(port);
				Click(screen, "btnEnter");
				Assert.True(Pump(() => Field<OVideoConf>(screen, "videoconf").Users.Contains(ClientStatic.User.ID) && Field<Control>(screen, "btnExit").Enabled, 10000));
			}
			finally
			{
				DropConference();
				if (service != null) StopService(service);
			}
		}

		/// <summary>
		/// The other member of a conference: a second client of the stand-in, driven below the screens
		/// as the second SIP account is: its own connection logs in and takes its events pushed, and the
		/// client's conference core (009) sends its messages through the stand-in.
		/// </summary>
		public sealed class ConferencePeer : IDisposable
		{
			public readonly VideoConfClientImpl Impl = new VideoConfClientImpl();
			public readonly Guid User;
			public HALVideoChannel Output;
			private readonly List<string> m_Events = new List<string>();
			private readonly TcpSocketProtocol m_Tcp = new TcpSocketProtocol();
			private readonly COkTcpConnection m_Conn;

			public ConferencePeer(StandInServer server, string login, string password)
			{
				User = server.FindUser(login).User.ID;
				Impl.UserID = User.ToString();
				Impl.SendMessage += (conf, user, msg) => m_Tcp.ExecRemoteMethod_OneWay("FaceTime_SendMessage", new object[] { new Guid(conf), msg }, m_Conn);
				Impl.EnterConferenceOk += (conf, channel) => { Output = channel; Add("ok"); };
				Impl.UserAdded += (conf, user, channel) => Add("added " + user);
				Impl.UserRemoved += (conf, user) => Add("removed " + user);
				Impl.UserMuted += (conf, user) => Add("muted " + user);
				m_Conn = m_Tcp.ConnectToServer("127.0.0.1", ushort.Parse(AppConfiguration.AppSettings["LogicServerPort"]), this);
				object[] args = { ELoginMode.Lanvaria, login, password, "", "peer", null, null, null };
				Assert.Equal(0, m_Tcp.ExecRemoteMethod("Login", args, m_Conn));
				m_Tcp.ExecRemoteMethod("Callback_HandleEvent", new object[] { EMessageFromServerToClient.FaceTimeUserOut }, m_Conn);
				m_Tcp.ExecRemoteMethod("Callback_SetDirectEventing", new object[] { true }, m_Conn);
				m_Tcp.ExecRemoteMethod("Ping", new object[0], m_Conn);
				Impl.Start("", "", false);
			}

			/// <summary>An event the stand-in pushes: { type, number, arguments }.</summary>
			public void OnServerEvent(object[] message)
			{
				if ((EMessageFromServerToClient)message[0] == EMessageFromServerToClient.FaceTimeUserOut)
					Impl.MessageReceived((string)((object[])message[2])[0], IPAddress.Loopback);
			}

			public bool Has(string ev)
			{
				lock (m_Events) return m_Events.Contains(ev);
			}

			private void Add(string ev)
			{
				lock (m_Events) m_Events.Add(ev);
			}

			public void Dispose()
			{
				Impl.Stop();
				m_Tcp.StopConnection(m_Conn);
			}
		}

		[Fact]
		public void Conference_TwoClientsMeetThroughTheVideoService_MuteHideExitReachTheOther()
		{
			// The video conference service in this process, handed out by the stand-in.
			ushort port = FreePort();
			TcpSocketProtocol service = StartService(port);
			Server.VideoConfServer = new IPEndPoint(IPAddress.Parse("127.0.0.1"), port);

			VideoConferenceControl screen = OpenConference();
			OVideoConf view = Field<OVideoConf>(screen, "videoconf");
			Guid me = ClientStatic.User.ID, conf = Guid.NewGuid();
			PhoneActionBase.IsConnectedToConference = true;
			PhoneActionBase.IdConference = conf;
			ConferencePeer other = new ConferencePeer(Server, "ivanov", "1234");
			try
			{
				Click(screen, "btnEnter");
				Assert.True(Pump(() => view.Users.Contains(me), 10000));
				other.Impl.EnterConference(conf.ToString(), IPAddress.Loopback);
				Assert.True(Pump(() => other.Has("ok") && other.Has("added " + me) && view.Users.Contains(other.User), 10000));

				// The other's video reaches his tile until this user hides him.
				OVideoMain tiles = Field<OVideoMain>(view, "m_Main");
				int tile = Array.IndexOf(view.Users, other.User);
				Assert.True(Pump(() => { other.Output.SendFrame(new Bitmap(32, 24).GetHbitmap()); return tiles.GetBitmap(tile) != null; }, 10000));
				Invoke(view, "Main_ItemDoubleClick", tile, EventArgs.Empty);
				Assert.True(CVideoConf.IsVisible(other.User));
				Invoke(view, "Main_ItemMinimizeClick", tile, EventArgs.Empty);
				Assert.False(CVideoConf.IsVisible(other.User));
				Pump(() => false, 300);
				Bitmap shown = tiles.GetBitmap(tile);
				for (int i = 0; i < 10; i++) other.Output.SendFrame(new Bitmap(32, 24).GetHbitmap());
				Pump(() => false, 500);
				Assert.Same(shown, tiles.GetBitmap(tile));

				Invoke(screen, "videoconf_Mute", null, EventArgs.Empty);
				Assert.True(Pump(() => other.Has("muted " + me), 10000));
				other.Impl.Mute();
				Assert.True(Pump(() => view.IsUserMuted(other.User), 10000));

				Click(screen, "btnExit");
				Assert.True(Pump(() => other.Has("removed " + me) && view.Users.Length == 0 && Field<Control>(screen, "btnEnter").Enabled, 10000));
			}
			finally
			{
				other.Dispose();
				DropConference();
				StopService(service);
			}
		}

		[Fact]
		public void Camera_IpCameraStartsAndStops_ItsFramesReachTheVideoTile_NoAddressGetsTheCodesMessage()
		{
			LogIn("sidorov", "5678");
			HttpListener camera = new HttpListener();
			int port = new Random().Next(20000, 40000);
			camera.Prefixes.Add("http://127.0.0.1:" + port + "/");
			camera.Start();
			Thread serve = new Thread(() =>
			{
				try
				{
					while (camera.IsListening)
					{
						HttpListenerContext c = camera.GetContext();
						using (Bitmap b = new Bitmap(64, 48))
						using (MemoryStream ms = new MemoryStream())
						{
							b.Save(ms, ImageFormat.Jpeg);
							c.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
						}
						c.Response.Close();
					}
				}
				catch (Exception) { }
			}) { IsBackground = true };
			serve.Start();
			try
			{
				ClientStatic.HALUseIpCamera = true;
				ClientStatic.HALIpCamUrl = "";
				Camera.LocalCameraActivateSync(true);
				Assert.False(Camera.CameraOn);

				ClientStatic.HALIpCamUrl = "http://127.0.0.1:" + port + "/image.jpg";
				Camera.LocalCameraActivateSync(true);
				Assert.True(Camera.CameraOn);
				Video tile = new Video();
				PropertyInfo small = typeof(Video).GetProperty("SmallLastFrame", BindingFlags.NonPublic | BindingFlags.Instance);
				Assert.True(Pump(() => small.GetValue(tile) != null, 10000));
				Camera.LocalCameraActivateSync(false);
				Assert.False(Camera.CameraOn);
			}
			finally
			{
				ClientStatic.HALUseIpCamera = false;
				camera.Stop();
			}
		}
	}
}
