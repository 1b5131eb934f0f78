using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Classes;
using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Service;

namespace galriTra
{
	/// <summary>
	/// How the server to connect to is chosen (setting ServerSelectMode): from the list in the login
	/// window, the one chosen there last time, the base server directly, the last connected one, a
	/// random one, or the base server with the first reserve.
	/// </summary>
	public enum ESrvSelectMode
	{
		List = 0,
		Manual = 1,
		AutoDirect = 2,
		AutoLast = 3,
		Random = 4,
		RandomFrom2 = 5,
	}

	/// <summary>
	/// The start of the client (called by the starter), the server connection behind the login
	/// window, and the login window's handlers.
	/// </summary>
	public partial class LoginForm
	{
		#region Static state
		private static LoginForm LF;
		/// <summary>The main window of the session (the same as ClientStatic.MainForm).</summary>
		private static Form MainForm
		{
			get { return ClientStatic.MainForm; }
			set { ClientStatic.MainForm = value; }
		}
		/// <summary>The dialog shown by the start now (licence agreement, activation).</summary>
		private static Form CurrentForm;
		private static bool m_Exit;
		private static string m_LangPref = "cli.login.";
		private static ESrvSelectMode m_SrvSelectMode;
		/// <summary>The connection slot in use: 0 is the base server (NetConnectionName, LogicServerAddress…), n reads the settings with suffix _n.</summary>
		private static int ConnectionIdx;
		private static List<int> m_ConnectionIndexes = new List<int>();
		/// <summary>Set when live update has fetched new files: the start ends with code 5.</summary>
		private static ManualResetEvent LiveUpdateEvent = new ManualResetEvent(false);
		private static ManualResetEvent StopPingEvent = new ManualResetEvent(false);
		private static bool m_FinishPingThread;
		private static bool m_FinishCPThread;
		private static ManualResetEvent m_WaitBaseSrvEvent;
		private static uint m_LastBackPingTick;
		private static bool m_ServerLost;
		/// <summary>Set once the server has accepted the login: the provider thread's work is done.</summary>
		private static bool m_LoggedIn;
		private static Guid m_ServerLostNotify = Guid.Empty;
		/// <summary>What the last accepted login from the window was, for SaveLogins.</summary>
		private static string m_LoggedLogin = "";
		private static string m_LoggedPassword = "";
		private static bool m_LoggedFromForm;
		#endregion

		#region Start
		/// <summary>
		/// Runs the client: ApplicationFunc on an STA thread of its own; returns its code to the
		/// starter (0 end, 5 new files in LiveUpdate, other codes restart).
		/// </summary>
		public static int Perform()
		{
			MainThread = Thread.CurrentThread;
			m_ReturnCode = 0;
			m_FinishPingThread = false;
			m_FinishCPThread = false;
			m_ServerLost = false;
			m_LoggedIn = false;
			m_LoggedFromForm = false;
			LiveUpdateEvent.Reset();
			StopPingEvent.Reset();
			PingThread = null;
			ProviderThread = null;
			CP = null;
			ApplicationThread = new Thread(new ThreadStart(ApplicationFunc));
			ApplicationThread.Name = "Application thread";
			ApplicationThread.SetApartmentState(ApartmentState.STA);
			ApplicationThread.Start();
			ApplicationThread.Join();
			return m_ReturnCode;
		}

		/// <summary>
		/// The setting of the connection in use: key itself for the base server, key_n for slot n.
		/// </summary>
		public static string GetConfigSetting(string key)
		{
			if (ConnectionIdx == 0) return AppConfiguration.AppSettings[key];
			return AppConfiguration.AppSettings[key + "_" + ConnectionIdx];
		}

		/// <summary>Throws when the file can't be written.</summary>
		private static void CheckFileWrite(string path)
		{
			string dir = Path.GetDirectoryName(path);
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(path, "check");
			File.Delete(path);
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			ClientStatic.Log("Unhandled exception in the window thread", e.Exception);
			ClientStatic.Notify.ShowError(e.Exception.Message);
		}

		private static void Application_ApplicationExit(object sender, EventArgs e)
		{
			Log.Write("Application exit");
		}

		private static void OnMainformLoad()
		{
			ClientStatic.Log("Main form is shown");
			m_LastBackPingTick = (uint)Environment.TickCount;
		}
		#endregion

		#region Server connection
		/// <summary>Starts the thread that connects to the server of ConnectionIdx.</summary>
		private static void StartProviderThread()
		{
			m_FinishCPThread = false;
			ProviderThread = new Thread(new ThreadStart(ProviderFunc));
			ProviderThread.IsBackground = true;
			ProviderThread.Name = "Provider thread";
			ProviderThread.Start();
		}

		/// <summary>
		/// Connects to the chosen server, retrying every 3 s; on the first connection looks for
		/// live update files. Until the login it connects again when the connection is changed in
		/// the window; after it the provider keeps the connection itself.
		/// </summary>
		private static void ProviderFunc()
		{
			bool updatechecked = false;
			while (!m_FinishCPThread && !m_LoggedIn)
			{
				if (ClientStatic.CP == null)
				{
					string addr = Utils.IsNullString(GetConfigSetting("LogicServerAddress"), "127.0.0.1");
					int port = Utils.IsNullInt(GetConfigSetting("LogicServerPort"), 4050);
					bool direct = Utils.IsNullBool(AppConfiguration.AppSettings["DirectEventing"], true);
					SCProvider_B cp = new SCProvider_B(addr, (ushort)port, direct);
					try
					{
						cp.PingAsync();
						Log.Write(String.Format("Connected to {0}:{1}", addr, port));
						if (!updatechecked)
						{
							updatechecked = true;
							bool updated = false;
							CheckLiveUpdate(cp, ref updated);
							if (updated)
							{
								cp.Disconnect();
								return;
							}
						}
						ClientStatic.CurrentServerMark = addr + "_" + port;
						CP = cp;
						ClientStatic.SetClientProvider(cp);
					}
					catch (Exception ex)
					{
						Log.Write(String.Format("No connection to {0}:{1}. {2}", addr, port, ex.Message));
					}
				}
				for (int i = ClientStatic.CP == null ? 30 : 5; i > 0 && !m_FinishCPThread; i--) Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Looks for live update files on the server (LoginForm.Update.cs, built with 022's Updater);
		/// updated is set when new files were fetched and the start ends for the starter to apply them.
		/// </summary>
		static partial void CheckLiveUpdate(SCProvider_B cp, ref bool updated);

		/// <summary>Waits up to ms for the connection; null when there is none or live update ends the start.</summary>
		private static ICPInternal WaitProvider(int ms, bool doevents)
		{
			int start = Environment.TickCount;
			while (ClientStatic.CP == null && Environment.TickCount - start < ms)
			{
				if (LiveUpdateEvent.WaitOne(0, false)) return null;
				if (doevents) Application.DoEvents();
				Thread.Sleep(100);
			}
			return ClientStatic.CP;
		}

		/// <summary>
		/// Logs in with the first of the passwords the server accepts. 0 when logged in, otherwise
		/// the refusal code with its message.
		/// </summary>
		private static int LoginToServer(ELoginMode mode, string login, string[] passwords, string domain, bool doevents, out string message)
		{
			message = "";
			ICPInternal cp = WaitProvider(Utils.IsNullInt(AppConfiguration.AppSettings["ServerWaitTimeout"], 30) * 1000, doevents);
			if (cp == null)
			{
				message = Lang.Get(m_LangPref + "noserver", "Нет связи с сервером");
				return -1;
			}
			CUser user = null;
			CWorkPlace wp = null;
			LoginData data = null;
			int rv = 1;
			try
			{
				foreach (string pass in passwords)
				{
					if (pass == null || (pass == "" && passwords.Length > 1)) continue;
					rv = cp.Login(mode, login, pass, domain, ClientStatic.TerminalAddress, ref user, ref wp, ref data);
					if (rv == 0) break;
				}
			}
			catch (SocketException ex)
			{
				Log.Write("Login: " + ex.Message);
				message = Lang.Get(m_LangPref + "noserver", "Нет связи с сервером");
				return -1;
			}
			if (rv != 0)
			{
				Log.Write("Login refused, code " + rv);
				switch (rv)
				{
					case 1: message = Lang.Get(m_LangPref + "wrongpassword", "Неверное имя пользователя или пароль"); break;
					case 2: message = Lang.Get(m_LangPref + "emptylogin", "Введите имя пользователя"); break;
					default: message = String.Format(Lang.Get(m_LangPref + "refused", "Сервер отказал во входе (код {0})"), rv); break;
				}
				return rv;
			}
			m_User = user;
			m_WorkPlace = wp ?? new CWorkPlace();
			m_LoginData = data ?? new LoginData();
			ClientStatic.User = m_User;
			ClientStatic.WorkPlace = m_WorkPlace;
			ClientStatic.MergeSettings();
			m_LoggedIn = true;
			Log.Write("Logged in as " + login);
			StartPingThread();
			return 0;
		}

		/// <summary>
		/// Logs in with the values saved for autologin. A refused login opens the login window with
		/// the reason; 0 when logged in.
		/// </summary>
		private static int LoginToServerAuto(ELoginMode mode, string login, string pass, string pass2, string pass3, string domain)
		{
			string message;
			int rv = LoginToServer(mode, login, new string[] { pass3, pass2, pass }, domain, false, out message);
			if (rv == 0) return 0;
			if (LiveUpdateEvent.WaitOne(0, false)) return 1;
			LF.InitAutoLog();
			LF.LoginEdit.Text = login;
			LF.PasswordEdit.Text = "";
			LF.StatusText.Text = message;
			LF.BeforeShow();
			return LF.ShowDialog() == DialogResult.OK ? 0 : 1;
		}

		private static void StartPingThread()
		{
			if (PingThread != null) return;
			m_FinishPingThread = false;
			PingThread = new Thread(new ThreadStart(PingFunc));
			PingThread.IsBackground = true;
			PingThread.Name = "Ping thread";
			PingThread.Start();
		}

		/// <summary>
		/// Pings the server every PingPeriod seconds (5 by default): a failed ping shows that the
		/// server is lost, the next good one (the provider logs in again) that it is back.
		/// </summary>
		private static void PingFunc()
		{
			int period = Utils.IsNullInt(AppConfiguration.AppSettings["PingPeriod"], 5) * 1000;
			while (!m_FinishPingThread && !StopPingEvent.WaitOne(period, false))
			{
				SCProvider_B cp = ClientStatic.CP as SCProvider_B;
				if (cp == null) continue;
				try
				{
					cp.PingAsync();
					if (m_ServerLost) ServerRestored();
				}
				catch (Exception ex)
				{
					ServerLost("Ping: " + ex.Message);
				}
			}
		}

		/// <summary>Shows that the server is lost; the ping thread goes on trying it.</summary>
		private static void ServerLost(string reason)
		{
			Log.Write("Server lost. " + reason);
			if (m_ServerLost) return;
			m_ServerLost = true;
			string m = Lang.Get(m_LangPref + "serverlost", "Потеряна связь с сервером. Ожидается восстановление подключения...");
			m_ServerLostNotify = ClientStatic.Notify.ShowError(m, false);
		}

		/// <summary>The server answers again: the events of the session are asked for anew.</summary>
		private static void ServerRestored()
		{
			m_ServerLost = false;
			Log.Write("Server connection restored");
			ClientStatic.Notify.Hide(m_ServerLostNotify);
			ClientStatic.Notify.ShowInfo(Lang.Get(m_LangPref + "serverrestored", "Связь с сервером восстановлена"));
			SrvCallback cb = ClientStatic.Callback;
			if (cb == null || ClientStatic.CP == null) return;
			foreach (EMessageFromServerToClient type in new ArrayList(cb.internal_GetCodeHash().Keys))
			{
				ClientStatic.CP.Callback_HandleEvent(type);
			}
		}

		/// <summary>
		/// While connected to a reserve server: tries the base server every BaseServerCheckPeriod
		/// seconds (30 by default); once it answers, the client ends with code 1 and the starter
		/// starts it again on the base server.
		/// </summary>
		private static void WaitBaseServerFunc()
		{
			string addr = Utils.IsNullString(AppConfiguration.AppSettings["LogicServerAddress"], "127.0.0.1");
			int port = Utils.IsNullInt(AppConfiguration.AppSettings["LogicServerPort"], 4050);
			int period = Utils.IsNullInt(AppConfiguration.AppSettings["BaseServerCheckPeriod"], 30) * 1000;
			ManualResetEvent ev = m_WaitBaseSrvEvent;
			while (ev != null && !ev.WaitOne(period, false))
			{
				try
				{
					using (TcpClient c = new TcpClient())
					{
						c.Connect(addr, port);
					}
				}
				catch (Exception)
				{
					continue;
				}
				Log.Write("Base. Base server is available, reconnecting");
				ClientStatic.Notify.ShowInfo(Lang.Get(m_LangPref + "basesrvavailable", "Основной сервер снова доступен. Выполняется переподключение..."));
				ClientStatic.Registry_Set("LastConnectedIndex", 0);
				Form mf = MainForm;
				if (mf != null && mf.IsHandleCreated)
				{
					mf.BeginInvoke(new MethodInvoker(delegate()
					{
						if (mf is IoktellMainForm) ((IoktellMainForm)mf).ReturnCode = 1;
						if (mf is IStateMainForm) ((IStateMainForm)mf).CloseApp(); else mf.Close();
					}));
				}
				return;
			}
		}

		private static void CP_OnPing(object[] param)
		{
			m_LastBackPingTick = (uint)Environment.TickCount;
		}

		/// <summary>
		/// The server asks for a log file of this client (param: request id, path, relative to the
		/// work folder or full, date, start and stop time): read by Log_Obtain and handed back with
		/// Log_ObtainResult, or the error that stopped it.
		/// </summary>
		private static void CP_LogObtain(object[] param)
		{
			Guid id = (Guid)param[0];
			ClientStatic.Log("The server asks for the client's log " + param[1]);
			string filename = null, error = null;
			DateTime lastwrite = DateTime.MinValue;
			byte[] data = null;
			try
			{
				LF.Log_Obtain(Path.Combine(LanvariaApp.WorkDirectory, (string)param[1]), (DateTime)param[2], (DateTime)param[3], (DateTime)param[4], out filename, out lastwrite, out data);
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
				error = ex.Message;
			}
			ClientStatic.CP.Log_ObtainResult(id, filename, lastwrite, data, error);
		}

		/// <summary>The component centre changed the plugins: this client takes the server's plugin archives again.</summary>
		private static void CP_Plugins(object[] param)
		{
			ArrayList ids = null;
			bool ok = Updater.UpdatePluginsFull(ref ids);
			ClientStatic.Log(String.Format("Component center event: plugins updated {0}, {1} archive(s)", ok, ids.Count));
		}

		/// <summary>Reads the log file: its lines of the day date between the times tstart and tstop when they are set (cut as SrvLib's LogObtainer does), else whole.</summary>
		public long Log_Obtain(string filepath, DateTime date, DateTime tstart, DateTime tstop, out String filename, out DateTime lastwritetime, out byte[] byteArray)
		{
			filename = Path.GetFileName(filepath);
			lastwritetime = File.GetLastWriteTime(filepath);
			string part = tstart == DateTime.MinValue || tstop == DateTime.MinValue ? filepath : Path.GetTempFileName();
			try
			{
				if (part != filepath && !LogObtainer.Obtain(filepath, part, date.Date + tstart.TimeOfDay, date.Date + tstop.TimeOfDay))
					throw new FileNotFoundException("No log file " + filepath, filepath);
				using (FileStream fs = new FileStream(part, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					byteArray = new byte[fs.Length];
					int n = 0;
					while (n < byteArray.Length)
					{
						int r = fs.Read(byteArray, n, byteArray.Length - n);
						if (r <= 0) break;
						n += r;
					}
				}
			}
			finally
			{
				if (part != filepath) File.Delete(part);
			}
			return byteArray.Length;
		}
		#endregion

		#region Licence steps (the server keeps the licence and the agreement)
		/// <summary>1 when the licence agreement is accepted.</summary>
		private static int System_CheckLicenseAgreementSimple()
		{
			return ClientStatic.CP.System_CheckLicenseAgreement();
		}

		private static int System_CheckLicenseAgreement()
		{
			return ClientStatic.CP.System_CheckLicenseAgreement();
		}

		private static string System_GetLicenseAgreementText()
		{
			return ClientStatic.CP.System_GetLicenseAgreementText() ?? "";
		}

		private static void System_SetLicenseAgree()
		{
			ClientStatic.CP.System_SetLicenseAgree();
		}

		/// <summary>Takes the licence edit lock; false with the user who holds it.</summary>
		private static bool System_LicKey_EditStart(ref string user)
		{
			return ClientStatic.CP.System_LicKey_EditStart(ref user);
		}

		private static void System_LicKey_EditStop()
		{
			ClientStatic.CP.System_LicKey_EditStop();
		}

		/// <summary>More than 0 when the server's licence file needs activation.</summary>
		private static int System_CheckLicFile()
		{
			return ClientStatic.CP.System_CheckLicFile();
		}
		#endregion

		#region Saved logins
		private const string PasswordMask = "[password]";

		/// <summary>Fills the login list with the logins used before, the last one chosen.</summary>
		private void LoadLogins()
		{
			m_Loading = true;
			string[] logins = ClientStatic.Registry_GetString("logins", "").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			LoginEdit.Properties.Items.Clear();
			foreach (string l in logins) LoginEdit.Properties.Items.Add(l);
			LoginEdit.Text = ClientStatic.Registry_GetString("lastlogin", "");
			m_Loading = false;
		}

		/// <summary>
		/// After a login from the window: the login goes first in the list, and with "save password"
		/// the login and password are kept for autologin; without it the kept password goes.
		/// </summary>
		private void SaveLogins()
		{
			if (!m_LoggedFromForm) return;
			List<string> logins = new List<string>(ClientStatic.Registry_GetString("logins", "").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
			logins.Remove(m_LoggedLogin);
			logins.Insert(0, m_LoggedLogin);
			if (logins.Count > 10) logins.RemoveRange(10, logins.Count - 10);
			ClientStatic.Registry_Set("logins", String.Join("\n", logins.ToArray()));
			ClientStatic.Registry_Set("lastlogin", m_LoggedLogin);
			ClientStatic.Registry_Set("autologin_authmode", (int)m_AuthorizationMode);
			ClientStatic.Registry_Set("autologin_savepass", boxSavePass.Checked ? 1 : 0);
			if (boxSavePass.Checked && m_AuthorizationMode == ELoginMode.Lanvaria)
			{
				ClientStatic.Registry_Set("autologin_login", m_LoggedLogin);
				ClientStatic.Registry_Set("autologin_Pass", EncryptPassword(m_LoggedPassword));
			}
			else
			{
				DeleteSavedPasswords();
			}
		}

		/// <summary>The stored form of a password, as InitAutoLog reads it back.</summary>
		private static string EncryptPassword(string pass)
		{
			return Convert.ToBase64String(Encoding.GetEncoding(1250).GetBytes(Crypt.RSAEncrypt3(pass)));
		}

		private static void DeleteSavedPasswords()
		{
			ClientStatic.Registry_DeleteValue("autologin_pass");
			ClientStatic.Registry_DeleteValue("autologin_Pass");
			ClientStatic.Registry_DeleteValue("autologin_PassPlain");
		}
		#endregion

		#region Window
		/// <summary>Set when the server has accepted the login made from the window.</summary>
		private bool m_Accepted;

		/// <summary>
		/// Some runtimes close a dialog as soon as a button with a result is pressed, before its
		/// Click: OK closes only once the server has accepted the login, and Cancel during the
		/// autologin countdown only stops the countdown.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if ((DialogResult == DialogResult.OK && !m_Accepted) || (DialogResult == DialogResult.Cancel && bar.Started)) e.Cancel = true;
			base.OnFormClosing(e);
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			// The window closes with OK only when the server accepts the login.
			m_Accepted = false;
			DialogResult = DialogResult.None;
			StopAutoLog();
			string login = LoginEdit.Text.Trim();
			string[] passwords;
			if (PasswordEdit.Text == PasswordMask) passwords = new string[] { m_HiddenPasswordPlain, m_HiddenPassword, m_HiddenPasswordLow };
			else passwords = new string[] { PasswordEdit.Text };
			string domain = "";
			if (m_AuthorizationMode == ELoginMode.Windows)
			{
				domain = ClientStatic.ADCurrentDomain;
				login = ClientStatic.ADCurrentUsername;
				passwords = new string[] { "ad###" + ClientStatic.ADCurrentSID };
			}
			else if (login == "")
			{
				StatusText.Text = Lang.Get(m_LangPref + "emptylogin", "Введите имя пользователя");
				LoginEdit.Focus();
				return;
			}
			btnOk.Enabled = false;
			StatusText.Text = Lang.Get(m_LangPref + "connecting", "Подключение к серверу...");
			StatusText.Refresh();
			string message;
			int rv = LoginToServer(m_AuthorizationMode, login, passwords, domain, true, out message);
			btnOk.Enabled = true;
			if (rv != 0)
			{
				StatusText.Text = message;
				PasswordEdit.Focus();
				return;
			}
			m_LoggedFromForm = true;
			m_LoggedLogin = login;
			m_LoggedPassword = passwords[0];
			foreach (string p in passwords) if (!String.IsNullOrEmpty(p)) { m_LoggedPassword = p; break; }
			StatusText.Text = "";
			m_Accepted = true;
			DialogResult = DialogResult.OK;
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			// While the autologin countdown runs, Cancel only stops it.
			if (bar.Started)
			{
				DialogResult = DialogResult.None;
				StopAutoLog();
			}
		}

		private void ConnectionEdit_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_Loading || ConnectionEdit.SelectedIndex < 0 || ConnectionEdit.SelectedIndex >= m_ConnectionIndexes.Count) return;
			int idx = m_ConnectionIndexes[ConnectionEdit.SelectedIndex];
			ClientStatic.Registry_Set("ConnectionIndex", idx);
			if (idx == ConnectionIdx) return;
			// Another server: the provider thread connects to it.
			ConnectionIdx = idx;
			ClientStatic.SetClientProvider(null);
			CP = null;
		}

		private void LoginEdit_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_Loading) return;
			// Another user: the kept password is not theirs.
			m_HiddenPassword = m_HiddenPasswordLow = m_HiddenPasswordPlain = "";
			PasswordEdit.Text = "";
		}

		private void PasswordEdit_EditValueChanged(object sender, EventArgs e)
		{
			if (m_Loading || PasswordEdit.Text == PasswordMask) return;
			m_HiddenPassword = m_HiddenPasswordLow = m_HiddenPasswordPlain = "";
		}

		private void TabPB_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			using (Font f = CGraphic.GetFont(16))
				e.Graphics.DrawString(CGraphic.GetAppName(), f, Brushes.White, 16, (TabPB.Height - f.Height) / 2);
		}

		private void LoginForm_Load(object sender, EventArgs e)
		{
			CurrentForm = this;
		}

		private void LoginForm_Activated(object sender, EventArgs e)
		{
			if (bar.Started) return;
			if (LoginEdit.Visible && LoginEdit.Text == "") LoginEdit.Focus();
			else if (PasswordEdit.Visible) PasswordEdit.Focus();
		}

		private void LoginForm_Closed(object sender, EventArgs e)
		{
			bar.Stop();
			CurrentForm = null;
		}

		private void rAuth_CheckedChanged(object sender, EventArgs e)
		{
			if (m_Loading || m_rAuthSelfChanged) return;
			m_rAuthSelfChanged = true;
			// The two boxes act as one choice.
			if (sender == rAuthWindows) rAuthLanvaria.Checked = !rAuthWindows.Checked;
			else rAuthWindows.Checked = !rAuthLanvaria.Checked;
			m_rAuthSelfChanged = false;
			m_AuthorizationMode = rAuthWindows.Checked ? ELoginMode.Windows : ELoginMode.Lanvaria;
			UpdateFormHeight();
		}

		private void EditorMouseDown(object sender, MouseEventArgs e)
		{
			StopAutoLog();
		}

		private void TxtChanged(object sender, EventArgs e)
		{
			StopAutoLog();
		}

		/// <summary>The autologin countdown is over: log in.</summary>
		private void bar_Finish(lanvariaTimerProgressBar sender)
		{
			if (InvokeRequired) { BeginInvoke(new MethodInvoker(delegate() { bar_Finish(sender); })); return; }
			bar.Visible = false;
			ControlsActivate();
			OkButton_Click(btnOk, EventArgs.Empty);
			if (DialogResult == DialogResult.None) SetLanguage();
		}

		/// <summary>Stops the autologin countdown, if it runs, and gives the window back to the user.</summary>
		private void StopAutoLog()
		{
			if (!bar.Started) return;
			bar.Stop();
			bar.Visible = false;
			LoginEdit.MouseDown -= EditorMouseDown;
			PasswordEdit.MouseDown -= EditorMouseDown;
			ConnectionEdit.MouseDown -= EditorMouseDown;
			rAuthLanvaria.MouseDown -= EditorMouseDown;
			rAuthWindows.MouseDown -= EditorMouseDown;
			LoginEdit.TextChanged -= TxtChanged;
			PasswordEdit.TextChanged -= TxtChanged;
			ConnectionEdit.TextChanged -= TxtChanged;
			ControlsActivate();
			SetLanguage();
		}

		private void boxSavePass_CheckedChanged(object sender, EventArgs e)
		{
			ClientStatic.Registry_Set("autologin_savepass", boxSavePass.Checked ? 1 : 0);
			if (!boxSavePass.Checked) DeleteSavedPasswords();
		}

		private void ControlsActivate()
		{
			SetControlsEnabled(true);
		}

		private void ControlsDeactivate()
		{
			SetControlsEnabled(false);
		}

		private void SetControlsEnabled(bool enabled)
		{
			ConnectionEdit.Enabled = enabled;
			LoginEdit.Enabled = enabled;
			PasswordEdit.Enabled = enabled;
			rAuthLanvaria.Enabled = enabled;
			rAuthWindows.Enabled = enabled && ClientStatic.ADHasSID;
			boxSavePass.Enabled = enabled;
		}

		/// <summary>Windows sign-in is offered only to a Windows account with a security id.</summary>
		private void UpdateCurrentWindowsUser()
		{
			rAuthWindows.Enabled = ClientStatic.ADHasSID;
			if (ClientStatic.ADHasSID) rAuthWindows.Text += " (" + ClientStatic.ADCurrentUsername + ")";
		}

		/// <summary>How far the login rows stand from their place in the designer.</summary>
		private int m_RowsShift;

		/// <summary>
		/// Shows the rows the window needs: the server row in the list modes, the sign-in choice
		/// when the Windows account can sign in, the login and password rows for the product's
		/// account. The login rows go under the sign-in choice, or up in its place when it is
		/// hidden; the window's height follows.
		/// </summary>
		private void UpdateFormHeight()
		{
			bool choice = m_ConnectionIndexes.Count > 0 && (m_SrvSelectMode == ESrvSelectMode.List || m_SrvSelectMode == ESrvSelectMode.Manual);
			bool authrows = ClientStatic.ADHasSID;
			bool own = m_AuthorizationMode != ELoginMode.Windows;
			lblConnection.Visible = ConnectionEdit.Visible = choice;
			lblAuthMode.Visible = rAuthWindows.Visible = rAuthLanvaria.Visible = authrows;
			lblUser.Visible = LoginEdit.Visible = own;
			lblPassword.Visible = PasswordEdit.Visible = boxSavePass.Visible = own;
			int shift = authrows ? rAuthLanvaria.Bottom + 6 - (lblUser.Top - m_RowsShift) : lblAuthMode.Top - (lblUser.Top - m_RowsShift);
			int delta = shift - m_RowsShift;
			if (delta == 0) return;
			m_RowsShift = shift;
			foreach (Control c in new Control[] { lblUser, LoginEdit, lblPassword, PasswordEdit, boxSavePass, bar }) c.Top += delta;
			ClientSize = new Size(ClientSize.Width, ClientSize.Height + delta);
		}
		#endregion
	}
}
