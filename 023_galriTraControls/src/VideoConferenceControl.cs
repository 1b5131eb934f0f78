/*
 * Hosts a conference screen: a header, a strip with enter and exit buttons, and an OVideoConf view
 * below that fills the rest. The buttons call the static CVideoConf Enter and Exit. The conference
 * events, attached on first entry, forward member changes to the view, and the enter and exit
 * confirmations switch the buttons through SetEnter. Frames reach the view only while subscribed
 * between ClientShow and ClientHide. The view's mute, maximize and minimize requests go back to
 * CVideoConf, except that the local user's visibility is never changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls
{
	/// <summary>
	/// Конференция
	/// </summary>
	public class VideoConferenceControl : UserControl, IClientControl, IClientKeyDown
	{
		private System.ComponentModel.Container components = null;

		private EColorGroup m_ColorGroup = EColorGroup.Default;
		private string m_LangPref = "cli.modules.phone.videoconf.";
		private OVideoConf videoconf;
		private lanvariaTabPanel atpTop;
		private System.Windows.Forms.Panel pnlButtons;
		private lanvariaButton btnEnter;
		private lanvariaButton btnExit;
		private string title = "Конференция";

		private CVideoConf.FrameReceivedHandler m_FrameReceivedHandler;

		/// <summary>
		/// Written only by SetEnter, so it always matches which of the two buttons is enabled.
		/// </summary>
		private bool IsEnter = false;
		volatile private bool Muted = false;
		/// <summary>
		/// Static, so the value is shared by every instance of this control.
		/// </summary>
		private static bool m_IsSelector = true;
		private System.Guid m_UserID = System.Guid.Empty;

		/// <summary>
		/// Stays true until the first EnterConf attaches the conference event handlers.
		/// </summary>
		private bool first = true;

		public VideoConferenceControl()
		{
			InitializeComponent();
			SetLanguage();
			// The header colour comes from the colour table for the colour group, replacing the
			// colour set in the designer.
			atpTop.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			videoconf.MaximizeUser += new OVideoConf.MaximizeEventHandler(videoconf_MaximizeUser);
			videoconf.MinimizeUser += new OVideoConf.MaximizeEventHandler(videoconf_MinimizeUser);
			videoconf.Mute += new EventHandler(videoconf_Mute);
			videoconf.Unmute += new EventHandler(videoconf_Unmute);
			// Reads the user ID once at construction. If it is still empty then, the view gets
			// Guid.Empty.
			videoconf.UserID = UserID;

		}
	
		/// <summary> 
		/// Выполняет очистку используемых ресурсов.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Leaves the conference before the conference handlers are detached.
				ExitConf();
				CVideoConf.EnterConferenceOk -= new CVideoConf.EnterConferenceOkHandler(CVideoConf_EnterConferenceOk);
				CVideoConf.ExitConferenceOk -= new CVideoConf.EnterConferenceFailedHandler(CVideoConf_ExitConferenceOk);
				CVideoConf.UserAdded -= new CVideoConf.UserChangeHandler(CVideoConf_UserAdded);
				CVideoConf.UserRemoved -= new CVideoConf.UserChangeHandler(CVideoConf_UserRemoved);
				CVideoConf.UserMuted -= new CVideoConf.UserChangeHandler(CVideoConf_UserMuted);
				CVideoConf.UserUnmuted -= new CVideoConf.UserChangeHandler(CVideoConf_UserUnmuted);
			}
			base.Dispose( disposing );
		}
		#region Код, автоматически созданный конструктором компонентов

		/// <summary> 
		/// Обязательный метод для поддержки конструктора - не изменяйте 
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.atpTop = new lanvariaTabPanel();
			this.videoconf = new OVideoConf();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnEnter = new lanvariaButton();
			this.btnExit = new lanvariaButton();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// atpTop
			// 
			this.atpTop.ActiveTabIndex = -1;
			this.atpTop.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.atpTop.Caption = "#Конференция";
			this.atpTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.atpTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.atpTop.Location = new System.Drawing.Point(0, 0);
			this.atpTop.Name = "atpTop";
			this.atpTop.Size = new System.Drawing.Size(696, 84);
			this.atpTop.TabIndex = 1;
			// 
			// pnlButtons
			// 
			this.pnlButtons.BackColor = System.Drawing.Color.White;
			this.pnlButtons.Controls.Add(this.btnExit);
			this.pnlButtons.Controls.Add(this.btnEnter);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlButtons.Location = new System.Drawing.Point(0, 84);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(696, 40);
			this.pnlButtons.TabIndex = 3;
			// 
			// btnEnter
			// 
			this.btnEnter.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnEnter.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(220)), ((System.Byte)(200)));
			this.btnEnter.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnEnter.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnEnter.Location = new System.Drawing.Point(16, 8);
			this.btnEnter.Name = "btnEnter";
			this.btnEnter.Size = new System.Drawing.Size(150, 24);
			this.btnEnter.TabIndex = 4;
			this.btnEnter.Text = "#Войти в конференцию";
			this.btnEnter.Click += new System.EventHandler(this.btnEnter_Click);
			// 
			// btnExit
			// 
			this.btnExit.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnExit.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(220)), ((System.Byte)(200)));
			this.btnExit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnExit.Enabled = false;
			this.btnExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnExit.Location = new System.Drawing.Point(176, 8);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(150, 24);
			this.btnExit.TabIndex = 5;
			this.btnExit.Text = "#Выйти из конференции";
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// videoconf
			// 
			this.videoconf.BackColor = System.Drawing.Color.White;
			this.videoconf.Location = new System.Drawing.Point(0, 124);
			this.videoconf.Name = "videoconf";
			this.videoconf.Size = new System.Drawing.Size(696, 380);
			this.videoconf.TabIndex = 2;
			this.videoconf.TabStop = false;
			this.videoconf.UserID = new System.Guid("00000000-0000-0000-0000-000000000000");
			// 
			// VideoConferenceControl
			// 
			this.Controls.Add(this.videoconf);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.atpTop);
			this.Name = "VideoConferenceControl";
			this.Size = new System.Drawing.Size(696, 504);
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void SetLanguage()
		{
			// Each text is looked up under the shared key prefix, for example
			// "cli.modules.phone.videoconf.title". The Russian default is used when the key is
			// missing, replacing the '#'-marked designer texts.
			title = lanvaria.Objects.Lang.Get(m_LangPref + "title", "Конференция");
			atpTop.Caption = title;
			btnEnter.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnenter", "Войти в конференцию");
			btnExit.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnexit", "Выйти из конференции");
		}

		public static bool IsSelector
		{
			get
			{
				return m_IsSelector;
			}
			set
			{
				// Pushes the value to OVideoConf only when it actually changes.
				if (m_IsSelector != value)
				{
					m_IsSelector = value;
					OVideoConf.IsSelector = value;
				}
			}
		}

		#endregion

		#region Свойства

		private System.Guid UserID
		{
			get
			{
				// An empty cache is read again on every access until the client user has an ID.
				if (m_UserID == System.Guid.Empty)
				{
					m_UserID = galriTra.ClientStatic.User.ID;
				}
				return m_UserID;
			}
		}
 
		#endregion

		#region IClientPanel Members

		/// <summary>
		/// Each call adds one more subscription, so calls must pair with ClientHide or a frame is
		/// delivered more than once.
		/// </summary>
		public void ClientShow()
		{
			CVideoConf.FrameReceived += FrameReceivedHandler;
		}

		public void ClientHide()
		{
			CVideoConf.FrameReceived -= FrameReceivedHandler;
		}
		
		#endregion
		

		/// <summary>
		/// Cached so that ClientShow and ClientHide add and remove the same delegate instance.
		/// </summary>
		private CVideoConf.FrameReceivedHandler FrameReceivedHandler
		{
			get
			{
				if (m_FrameReceivedHandler == null)
				{
					m_FrameReceivedHandler = new CVideoConf.FrameReceivedHandler(CVideoConf_FrameReceived);
				}
				return m_FrameReceivedHandler;
			}
		}

		#region IClientKeyDown Members

		/// <summary>
		/// Keys forwarded from the main form are ignored here.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
		}
		#endregion

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// The video area fills everything below the header and its buttons, e.g. 504 - 124 = 380 px
			// high for the designer size.
			videoconf.SetNewBounds(new Rectangle(0, pnlButtons.Bottom, this.ClientRectangle.Width, this.ClientRectangle.Height - pnlButtons.Bottom)); 
		}

		private void btnEnter_Click(object sender, EventArgs e)
		{
			EnterConf();
		}

		private void btnExit_Click(object sender, EventArgs e)
		{
			ExitConf();
		}

		private void videoconf_Mute(object sender, EventArgs e)
		{
			CVideoConf.Mute();
		}

		private void videoconf_Unmute(object sender, EventArgs e)
		{
			CVideoConf.Unmute();
		}

		private void videoconf_MaximizeUser(object sender, Guid userID)
		{
			// The local user's own tile cannot be made visible or hidden through the view.
			if (userID != UserID)
			{
				CVideoConf.SetUserVisible(userID);
			}
		}

		private void videoconf_MinimizeUser(object sender, Guid userID)
		{
			if (userID != UserID)
			{
				CVideoConf.SetUserInvisible(userID);
			}
		}

		public void EnterConf()
		{
			// Handlers go on the static CVideoConf events only on the first entry, so re-entering
			// never attaches them twice. They are detached when the control is disposed.
			if (first)
			{
				first = false;
				CVideoConf.EnterConferenceOk += new CVideoConf.EnterConferenceOkHandler(CVideoConf_EnterConferenceOk);
				CVideoConf.ExitConferenceOk += new CVideoConf.EnterConferenceFailedHandler(CVideoConf_ExitConferenceOk);
				CVideoConf.UserAdded += new CVideoConf.UserChangeHandler(CVideoConf_UserAdded);
				CVideoConf.UserRemoved += new CVideoConf.UserChangeHandler(CVideoConf_UserRemoved);
				CVideoConf.UserMuted += new CVideoConf.UserChangeHandler(CVideoConf_UserMuted);
				CVideoConf.UserUnmuted += new CVideoConf.UserChangeHandler(CVideoConf_UserUnmuted);
			}
			// Clears the old tiles before entering. The local user is added back when
			// EnterConferenceOk arrives.
			videoconf.Clear();
			CVideoConf.Enter();
		}

		public void ExitConf()
		{
			CVideoConf.Exit();
		}

		private void CVideoConf_EnterConferenceOk(System.Guid conferenceId)
		{
			// The local user's tile is added first, then the buttons switch to the in-conference
			// state.
			videoconf.UserAdded(UserID);
			SetEnter(true);
		}
		private void CVideoConf_ExitConferenceOk(System.Guid conferenceId, string error)
		{
			// Leaving removes every tile and enables entering again.
			videoconf.Clear();
			SetEnter(false);
		}
		/// <summary>
		/// In the conference only leaving can be asked, out of it only entering (on the screen's thread).
		/// </summary>
		private void SetEnter(bool enter)
		{
			// When called off the UI thread, the call is re-posted with BeginInvoke and returns at
			// once, so the buttons change later on the UI thread.
			if (InvokeRequired) { BeginInvoke(new MethodInvoker(delegate { SetEnter(enter); })); return; }
			IsEnter = enter;
			btnEnter.Enabled = !IsEnter;
			btnExit.Enabled = IsEnter;
		}
		private void CVideoConf_FrameReceived(System.Guid userId, System.Drawing.Bitmap bmp)
		{
			// Frames are passed to the view unchanged, along with the sender's ID.
			videoconf.FrameReceived(userId, bmp);
		}
		private void CVideoConf_UserAdded(System.Guid conferenceId, System.Guid userId)
		{
			videoconf.UserAdded(userId);
		}
		private void CVideoConf_UserRemoved(System.Guid conferenceId, System.Guid userId)
		{
			videoconf.UserRemoved(userId);
		}
		private void CVideoConf_UserMuted(System.Guid conferenceId, System.Guid userId)
		{
			videoconf.UserMuted(userId);
		}
		private void CVideoConf_UserUnmuted(System.Guid conferenceId, System.Guid userId)
		{
			videoconf.UserUnmuted(userId);
		}
	}
}
