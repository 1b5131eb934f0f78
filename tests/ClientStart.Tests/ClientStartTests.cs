using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using galriTra.Controls.UserMessages;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.ServerStandIn;
using lanvaria.Service;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientStart.Tests
{
	/// <summary>
	/// The client's start (LoginForm) and main windows against the server stand-in on 127.0.0.1.
	/// </summary>
	public class ClientStartTests : IDisposable
	{
		private const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		private readonly ushort m_Port = FreePort();
		private readonly string m_Config = Path.Combine(Path.GetTempPath(), "clientstart-" + Guid.NewGuid().ToString("N") + ".config");
		private StandInServer m_Server;

		public ClientStartTests()
		{
			m_Server = StartServer();
			File.WriteAllText(m_Config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
				+ "<add key=\"NetConnectionName\" value=\"test\" />"
				+ "<add key=\"LogicServerAddress\" value=\"127.0.0.1\" />"
				+ "<add key=\"LogicServerPort\" value=\"" + m_Port + "\" />"
				+ "<add key=\"PingPeriod\" value=\"1\" />"
				+ "<add key=\"BaseServerCheckPeriod\" value=\"1\" />"
				+ "<add key=\"ProcessPriority\" value=\"0\" />"
				+ "</appSettings></configuration>");
			AppConfiguration.Init(m_Config);
			ClientStatic.TerminalAddress = "clientstart-" + Guid.NewGuid().ToString("N");
			ClientStatic.Init();
			Set("PingThread", null);
			Set("ProviderThread", null);
			Set("ConnectionIdx", 0);
			Set("m_WaitBaseSrvEvent", null);
			Set("m_LoggedIn", false);
			Set("m_ServerLost", false);
			ClientStatic.MainForm = null;
			((ManualResetEvent)Get("StopPingEvent")).Reset();
		}

		public void Dispose()
		{
			Set("m_FinishCPThread", true);
			Set("m_FinishPingThread", true);
			((ManualResetEvent)Get("StopPingEvent")).Set();
			foreach (string t in new[] { "ProviderThread", "PingThread" })
				if (Get(t) != null) ((Thread)Get(t)).Join(5000);
			ClientStatic.Notify.Stop();
			ClientStatic.ExitCallback();
			ClientStatic.SetClientProvider(null);
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\lanvaria\" + ClientStatic.TerminalAddress, false);
			m_Server.Stop();
			AppConfiguration.Init();
			File.Delete(m_Config);
		}

		#region helpers
		private StandInServer StartServer()
		{
			StandInServer s = new StandInServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lanvaria.ServerStandIn.data.txt"), 300);
			s.Start(IPAddress.Loopback, m_Port);
			Pump(delegate
			{
				try { using (TcpClient probe = new TcpClient()) probe.Connect(IPAddress.Loopback, m_Port); return true; }
				catch (SocketException) { return false; }
			}, 5000);
			return s;
		}

		private static ushort FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			ushort port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		private static object Get(string field) { return typeof(LoginForm).GetField(field, Any).GetValue(null); }
		private static void Set(string field, object value) { typeof(LoginForm).GetField(field, Any).SetValue(null, value); }
		private static T Ctl<T>(LoginForm lf, string field) { return (T)typeof(LoginForm).GetField(field, Any).GetValue(lf); }
		private static object Call(object target, string method, params object[] args) { return typeof(LoginForm).GetMethod(method, Any).Invoke(target, args); }

		/// <summary>Runs the window messages until done or ms have passed.</summary>
		private static bool Pump(Func<bool> done, int ms)
		{
			int start = Environment.TickCount;
			while (!done())
			{
				if (Environment.TickCount - start > ms) return false;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>Connects as the start does and logs in (behind the login window).</summary>
		private static void LogIn(string login, string password)
		{
			// As the start does, on the window thread (the test's) before it connects.
			ClientStatic.Notify.Start();
			if (Get("ProviderThread") == null) Call(null, "StartProviderThread");
			object[] args = { ELoginMode.Lanvaria, login, new[] { password }, "", false, null };
			Assert.Equal(0, Call(null, "LoginToServer", args));
		}

		private static bool Shown(string text)
		{
			return ClientStatic.Notify.Records.Any(r => r.TextInfo.StartsWith(text));
		}
		#endregion

		[Fact]
		public void LoginWindow_RefusesAWrongPasswordWithItsMessage_AndLogsInWithTheRightOne()
		{
			using (LoginForm lf = new LoginForm())
			{
				Call(null, "StartProviderThread");
				Ctl<Control>(lf, "LoginEdit").Text = "admin";
				Ctl<Control>(lf, "PasswordEdit").Text = "wrong";
				Call(lf, "OkButton_Click", lf, EventArgs.Empty);
				Assert.Equal("Неверное имя пользователя или пароль", Ctl<Control>(lf, "StatusText").Text);
				Assert.Equal(DialogResult.None, lf.DialogResult);
				Assert.Null(ClientStatic.User);

				Ctl<Control>(lf, "PasswordEdit").Text = "admin";
				Call(lf, "OkButton_Click", lf, EventArgs.Empty);
				Assert.Equal(DialogResult.OK, lf.DialogResult);
				Assert.Equal("admin", ClientStatic.User.Login);
			}
		}

		[Fact]
		public void Perform_LogsInWithTheSavedValues_StopsAtTheLicenceAgreement_AndReturnsItsCode()
		{
			string rootkey = "TerminalAddress_" + LanvariaApp.StartupDirectory;
			ClientStatic.Registry_SetRoot(rootkey, ClientStatic.TerminalAddress);
			ClientStatic.Registry_Set("login", "admin");
			ClientStatic.Registry_Set("PassPlain", Convert.ToBase64String(Encoding.GetEncoding(1250).GetBytes(Crypt.RSAEncrypt3("admin"))));
			try
			{
				Assert.Equal(0, LoginForm.Perform());
			}
			finally
			{
				using (RegistryKey root = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\__root"))
					root.DeleteValue(rootkey, false);
			}
			Assert.Equal("admin", ClientStatic.User.Login);
			// The stand-in has no agreement text: the agreement stays unaccepted, the licence lock was given back.
			Assert.False(m_Server.LicenseAgreed);
			SCProvider_B other = new SCProvider_B("127.0.0.1", m_Port, false);
			CUser u = null; CWorkPlace wp = null; LoginData ld = null;
			Assert.Equal(0, other.Login(ELoginMode.Lanvaria, "ivanov", "1234", "", "other", ref u, ref wp, ref ld));
			string holder = "";
			Assert.True(other.System_LicKey_EditStart(ref holder));
			other.Disconnect();
		}

		[Fact]
		public void SavePassword_KeepsTheLogin_AndTheNextWindowLogsInWithItAfterItsCountdown()
		{
			using (LoginForm lf = new LoginForm())
			{
				Call(null, "StartProviderThread");
				Ctl<Control>(lf, "LoginEdit").Text = "admin";
				Ctl<Control>(lf, "PasswordEdit").Text = "admin";
				Ctl<CheckBox>(lf, "boxSavePass").Checked = true;
				Call(lf, "OkButton_Click", lf, EventArgs.Empty);
				Assert.Equal(DialogResult.OK, lf.DialogResult);
				Call(lf, "SaveLogins");
			}
			Assert.Equal(1, ClientStatic.Registry_GetInt("autologin_savepass", 0));
			Assert.Equal("admin", ClientStatic.Registry_GetString("autologin_login", ""));
			Assert.NotEqual("", ClientStatic.Registry_GetString("autologin_Pass", ""));
			Assert.NotEqual("admin", ClientStatic.Registry_GetString("autologin_Pass", ""));

			using (LoginForm lf = new LoginForm())
			{
				Call(lf, "LoadLogins");
				Call(lf, "InitAutoLog");
				lanvariaTimerProgressBar bar = Ctl<lanvariaTimerProgressBar>(lf, "bar");
				Assert.Equal("admin", Ctl<Control>(lf, "LoginEdit").Text);
				Assert.Equal("[password]", Ctl<Control>(lf, "PasswordEdit").Text);
				Assert.True(bar.Started);
				Call(lf, "bar_Finish", bar);
				Assert.Equal(DialogResult.OK, lf.DialogResult);
			}
		}

		[Fact]
		public void MainWindows_FullForAdministrators_MiniFormForOperators_PlacesByRights_StatesThroughIStateMainForm()
		{
			LogIn("admin", "admin");
			lanvariaMainForm mf = new lanvariaMainForm();
			mf.Show();
			Assert.Equal(new[] { ERoleRights.ViewOffice, ERoleRights.ViewCallCenter, ERoleRights.ViewPlugins, ERoleRights.ViewAdmin },
				mf.ScreenPlaces.ShownPlaces.Where(p => ScreenPlaces.Groups.Contains(p)).Select(p => p.Right).ToArray());
			// The lowest place's button, below the window as it opens, is reached with the navigation's scroll bar (a click low on it, as often as needed).
			Panel nav = (Panel)typeof(ScreenPlaces).GetField("m_Nav", Any).GetValue(mf.ScreenPlaces);
			Button last = (Button)nav.Controls[nav.Controls.Count - 1];
			Assert.True(last.Bottom > nav.ClientSize.Height);
			ScrollBar bar = (ScrollBar)typeof(ScrollableControl).GetField("vscrollbar", Any).GetValue(nav);
			for (int i = 0; i < 20 && last.Bottom > nav.ClientSize.Height; i++)
				foreach (string m in new[] { "OnMouseDown", "OnMouseUp" })
					typeof(ScrollBar).GetMethod(m, Any).Invoke(bar, new object[] { new MouseEventArgs(MouseButtons.Left, 1, bar.Width / 2, bar.Height - 20, 0) });
			Assert.InRange(last.Bottom, 0, nav.ClientSize.Height);
			last.PerformClick();
			Assert.IsType<galriTra.Admin.ClientForms.ClientFormsControl>(mf.ScreenPlaces.CurrentScreen);
			IStateMainForm st = mf;
			// Minimize and Maximize are the window manager's to carry out; under Xvfb there is none.
			Assert.True(st.MakeLarge());
			Assert.Equal(Screen.FromControl(mf).Bounds, mf.Bounds);
			Assert.False(st.MakeSmallToField());
			Assert.Equal(Screen.FromControl(mf).WorkingArea, mf.Bounds);
			st.CloseApp();
			Assert.True(mf.IsDisposed);

			LogIn("ivanov", "1234");
			ClientStatic.User.Rights.Add("ViewOffice");
			ClientStatic.User.Rights.Add("ViewAdmin");
			using (MiniForm mini = new MiniForm())
			{
				mini.Show();
				Assert.Equal(new[] { ERoleRights.ViewOffice }, mini.ScreenPlaces.ShownPlaces.Where(p => ScreenPlaces.Groups.Contains(p)).Select(p => p.Right).ToArray());
			}
		}

		[Fact]
		public void ServerShutdownEvent_ReachesTheMainWindow_WhichClosesWithTheRestartCode()
		{
			LogIn("admin", "admin");
			ClientStatic.StartCallback();
			ClientStatic.Callback.Reattach();
			lanvariaMainForm mf = new lanvariaMainForm();
			mf.Show();
			m_Server.RaiseEvent(EMessageFromServerToClient.Shutdown, new object[] { true }, null);
			Assert.True(Pump(() => mf.IsDisposed, 10000));
			Assert.Equal(1, mf.ReturnCode);
		}

		[Fact]
		public void LostServer_IsShown_AndTheClientGoesOnWhenItIsBack()
		{
			LogIn("admin", "admin");
			m_Server.Stop();
			Assert.True(Pump(() => Shown("Потеряна связь с сервером"), 10000));

			m_Server = StartServer();
			Assert.True(Pump(() => Shown("Связь с сервером восстановлена"), 15000));
			Assert.False(Shown("Потеряна связь с сервером"));
			Assert.Equal("", ClientStatic.CP.AfterLoginMsg());
		}

		[Fact]
		public void OnAReserveServer_TheBaseServerAnswering_ClosesTheMainWindowForARestart()
		{
			LogIn("admin", "admin");
			lanvariaMainForm mf = new lanvariaMainForm();
			mf.Show();
			ClientStatic.MainForm = mf;
			Set("m_WaitBaseSrvEvent", new ManualResetEvent(false));
			Thread t = new Thread(() => Call(null, "WaitBaseServerFunc"));
			t.Start();
			Assert.True(Pump(() => mf.IsDisposed, 10000));
			Assert.Equal(1, mf.ReturnCode);
			t.Join(5000);
		}

		[Fact]
		public void LoginWindow_InListMode_ShowsAndUsesTheConnectionChosenLastTime()
		{
			File.WriteAllText(m_Config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
				+ "<add key=\"ServerSelectMode\" value=\"0\" />"
				+ "<add key=\"NetConnectionName\" value=\"base\" />"
				+ "<add key=\"NetConnectionName_1\" value=\"reserve\" />"
				+ "<add key=\"LogicServerAddress\" value=\"127.0.0.1\" />"
				+ "<add key=\"LogicServerPort\" value=\"" + m_Port + "\" />"
				+ "<add key=\"LogicServerAddress_1\" value=\"127.0.0.1\" />"
				+ "<add key=\"LogicServerPort_1\" value=\"" + m_Port + "\" />"
				+ "</appSettings></configuration>");
			AppConfiguration.Init(m_Config);
			ClientStatic.Registry_Set("ConnectionIndex", 1);
			using (LoginForm lf = new LoginForm())
			{
				Assert.Equal("reserve", Ctl<lanvariaComboBox2>(lf, "ConnectionEdit").Text);
				Assert.Equal(1, Get("ConnectionIdx"));
			}
		}

		[Fact]
		public void LoginWindow_ConnectsAgainFromItsMessageLoop_AfterTheConnectionWasLost()
		{
			using (LoginForm lf = new LoginForm())
			{
				Call(null, "StartProviderThread");
				Assert.True(Pump(() => ClientStatic.CP != null, 10000));
				m_Server.Stop();
				Assert.True(Pump(() => !((SCProvider_B)ClientStatic.CP).IsConnected, 10000));
				m_Server = StartServer();
				Ctl<Control>(lf, "LoginEdit").Text = "admin";
				Ctl<Control>(lf, "PasswordEdit").Text = "admin";
				// OK is pressed inside the window's own message loop, where the connect waits.
				lf.Shown += delegate { lf.BeginInvoke(new MethodInvoker(() => Call(lf, "OkButton_Click", lf, EventArgs.Empty))); };
				System.Windows.Forms.Timer stop = new System.Windows.Forms.Timer() { Interval = 20000 };
				stop.Tick += delegate { stop.Stop(); lf.Close(); };
				stop.Start();
				lf.ShowDialog();
				stop.Stop();
				Assert.Equal("", Ctl<Control>(lf, "StatusText").Text);
				Assert.Equal(DialogResult.OK, lf.DialogResult);
				Assert.Equal("admin", ClientStatic.User.Login);
			}
		}

		[Fact]
		public void Messages_OneUserSendsTwoToAnother_WhoGetsTheNoticesAndReadsBothInTheHistory()
		{
			LogIn("admin", "admin");
			SCProvider_B admin = (SCProvider_B)ClientStatic.CP;
			CUser adminuser = ClientStatic.User;
			ClientStatic.StartCallback();
			ClientStatic.Callback.Reattach();
			UserMessageForm.HandleEvent();

			// Anna writes from her message window (her client's provider in place of this one's).
			SCProvider_B anna = new SCProvider_B("127.0.0.1", m_Port, false);
			CUser u = null; CWorkPlace wp = null; LoginData ld = null;
			Assert.Equal(0, anna.Login(ELoginMode.Lanvaria, "petrova", "4321", "", "anna", ref u, ref wp, ref ld));
			ClientStatic.CP = anna;
			ClientStatic.User = u;
			UserMessageForm.Messaging_ShowWindow(adminuser.ID);
			UserMessageForm form = (UserMessageForm)typeof(UserMessageForm).GetField("m_Form", Any).GetValue(null);
			SingleMsgControl page = (SingleMsgControl)typeof(UserMessageForm).GetField("m_Single", Any).GetValue(form);
			foreach (string text in new[] { "Call the client back", "He is waiting" })
			{
				page.EditorText = text;
				typeof(SingleMsgControl).GetMethod("BtnSend_Click", Any).Invoke(page, new object[] { page, EventArgs.Empty });
			}
			Assert.Equal("", page.EditorText);
			ClientStatic.CP = admin;
			ClientStatic.User = adminuser;
			form.Close();

			Assert.True(Pump(() => ClientStatic.Notify.Records.Count(r => r.LogType == ENotifyLogType.nltUserSent && r.TextSender == "Anna Petrova") == 2, 10000));
			HistoryForm history = new HistoryForm();
			history.Show();
			history.SelectedUser = u.ID;
			typeof(HistoryForm).GetMethod("btnFind_Click", Any).Invoke(history, new object[] { history, EventArgs.Empty });
			string shown = ((lanvariaRichEdit)typeof(HistoryForm).GetField("MessageHistory", Any).GetValue(history)).Editor.Text;
			Assert.True(shown.IndexOf("Call the client back") >= 0 && shown.IndexOf("Call the client back") < shown.IndexOf("He is waiting"));
			ClientStatic.SessionEnding = true;
			history.Close();
			ClientStatic.SessionEnding = false;
			anna.Disconnect();
		}

		/// <summary>Logs in and takes the server's event as the start does, with the login window's handler.</summary>
		private void HandleAsTheStart(EMessageFromServerToClient type, string handler)
		{
			LogIn("admin", "admin");
			ClientStatic.StartCallback();
			ClientStatic.Callback.Reattach();
			ClientStatic.Callback.HandleEvent(type, (CommonHandler)Delegate.CreateDelegate(typeof(CommonHandler), typeof(LoginForm).GetMethod(handler, Any)));
		}

		[Fact]
		public void ServerLogRequest_IsAnsweredWithTheClientsLogFile_OrItsError()
		{
			HandleAsTheStart(EMessageFromServerToClient.LogObtain, "CP_LogObtain");
			Set("LF", new LoginForm());
			string rel = Path.Combine("Log", "clientstart-" + Guid.NewGuid().ToString("N") + ".log");
			string path = Path.Combine(LanvariaApp.WorkDirectory, rel);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, "12:00:00:000 started");
			try
			{
				CFileData f = m_Server.ObtainClientLog(ClientStatic.User.ID, rel, DateTime.Today, DateTime.MinValue, DateTime.MinValue, 10000);
				Assert.Equal(Path.GetFileName(rel), f.Name);
				Assert.Equal("12:00:00:000 started", Encoding.UTF8.GetString(f.Bytes));
				Assert.Throws<IOException>(() => m_Server.ObtainClientLog(ClientStatic.User.ID, rel + ".none", DateTime.Today, DateTime.MinValue, DateTime.MinValue, 10000));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ComponentCentreEvent_FetchesAndUnpacksTheServersPluginArchives()
		{
			string srvdir = Path.Combine(Path.GetTempPath(), "clientstart-plug-" + Guid.NewGuid().ToString("N"));
			string id = "[" + Guid.NewGuid() + "]";
			string content = Path.Combine(srvdir, "content");
			Directory.CreateDirectory(Path.Combine(srvdir, id, "Arch"));
			Directory.CreateDirectory(content);
			File.WriteAllText(Path.Combine(content, "plugin.txt"), "plugin");
			ZipLib.Zip(Path.Combine(srvdir, id, "Arch", "plugin.zip"), content);
			m_Server.PluginDirectory = srvdir;
			string unpacked = Path.Combine(LanvariaApp.PluginDirectory, id, "Files", "plugin.txt");
			try
			{
				HandleAsTheStart(EMessageFromServerToClient.Plugins, "CP_Plugins");
				m_Server.RaiseEvent(EMessageFromServerToClient.Plugins, new object[0], null);
				Assert.True(Pump(() => File.Exists(unpacked), 10000));
				Assert.Equal("plugin", File.ReadAllText(unpacked));
			}
			finally
			{
				Directory.Delete(srvdir, true);
				Directory.Delete(Path.Combine(LanvariaApp.PluginDirectory, id), true);
			}
		}

		[Fact]
		public void Updater_FindsNoUpdateWhenTheFilesMatch_AndPutsAChangedOneInPlaceThroughLiveUpdate()
		{
			string srvdir = Path.Combine(Path.GetTempPath(), "clientstart-lu-" + Guid.NewGuid().ToString("N"));
			string name = "clientstart-update.txt";
			string local = Path.Combine(LanvariaApp.AssemblyDirectory, name);
			Directory.CreateDirectory(srvdir);
			m_Server.LiveUpdateDirectory = srvdir;
			File.WriteAllText(Path.Combine(srvdir, name), "one");
			File.WriteAllText(local, "one");
			try
			{
				SCProvider_B cp = new SCProvider_B("127.0.0.1", m_Port, false);
				Assert.False(Updater.CheckUpdates(cp, "test"));

				File.WriteAllText(Path.Combine(srvdir, name), "two");
				Assert.True(Updater.CheckUpdates(cp, "test"));
				Assert.True(Updater.GetUpdates());
				// Fetched into LiveUpdate, then moved in place with the old file kept as *.old.
				Assert.Equal("two", File.ReadAllText(local));
				Assert.Equal("one", File.ReadAllText(local + ".old"));
				Assert.False(File.Exists(Path.Combine(Path.Combine(LanvariaApp.WorkDirectory, "LiveUpdate"), name)));
				cp.Disconnect();
			}
			finally
			{
				foreach (string f in new[] { local, local + ".old", Path.Combine(LanvariaApp.AssemblyDirectory, "versions._f"), Path.Combine(LanvariaApp.AssemblyDirectory, "versions._f.old") })
					File.Delete(f);
				Directory.Delete(srvdir, true);
			}
		}
	}
}
