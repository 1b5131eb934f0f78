using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria;

namespace galriTra.Controls.PhoneSubcontrols
{
	public class VideoConferenceMini : UserControl, IClientControl
	{
		#region Constructor
		
		private System.ComponentModel.Container components = null;
		private static Brush backBrush = new SolidBrush(Color.FromArgb(240, 240, 250));

		private int curwidth;
		private string m_LangPref = "cli.modules.phone.videoconf.";
		private OVideoMain vMain = new OVideoMain();
		private Hashtable membersHash = new Hashtable();
		private Guid[] members = new Guid[0];
		private Guid m_UserID = Guid.Empty;
		private Hashtable m_UsersByID = new Hashtable();
		private Hashtable MutedUsers = new Hashtable();

		public VideoConferenceMini()
		{
			InitializeComponent();
			SetLanguage();
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			vMain.Control = this;
			vMain.Easy = true;
			vMain.VideoClick += new EventHandler(vMain_VideoClick);

			CVideoConf.EnterConferenceOk += new CVideoConf.EnterConferenceOkHandler(CVideoConf_EnterConferenceOk);
			CVideoConf.ExitConferenceOk += new CVideoConf.EnterConferenceFailedHandler(CVideoConf_ExitConferenceOk);
			CVideoConf.UserAdded += new CVideoConf.UserChangeHandler(CVideoConf_UserAdded);
			CVideoConf.UserRemoved += new CVideoConf.UserChangeHandler(CVideoConf_UserRemoved);
			CVideoConf.UserVisibleChanged += new CVideoConf.UserVisibleChangedEventHandler(CVideoConf_UserVisibleChanged);
			CVideoConf.UserMuted += new CVideoConf.UserChangeHandler(CVideoConf_UserMuted);
			CVideoConf.UserUnmuted += new CVideoConf.UserChangeHandler(CVideoConf_UserUnmuted);

			foreach (Guid g in CVideoConf.Members)
			{
				CVideoConf_UserAdded(Guid.Empty, g);
			}

		}
	
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				CVideoConf.EnterConferenceOk -= new CVideoConf.EnterConferenceOkHandler(CVideoConf_EnterConferenceOk);
				CVideoConf.ExitConferenceOk -= new CVideoConf.EnterConferenceFailedHandler(CVideoConf_ExitConferenceOk);
				CVideoConf.UserAdded -= new CVideoConf.UserChangeHandler(CVideoConf_UserAdded);
				CVideoConf.UserRemoved -= new CVideoConf.UserChangeHandler(CVideoConf_UserRemoved);
				CVideoConf.UserVisibleChanged -= new CVideoConf.UserVisibleChangedEventHandler(CVideoConf_UserVisibleChanged);
				CVideoConf.UserMuted -= new CVideoConf.UserChangeHandler(CVideoConf_UserMuted);
				CVideoConf.UserUnmuted -= new CVideoConf.UserChangeHandler(CVideoConf_UserUnmuted);
				CVideoConf.FrameReceived -= FrameReceivedHandler;
			}
			base.Dispose(disposing);
		}
		#region Designer

		/// <summary> 
		/// Designer support method. 
		/// Do not edit.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		private void SetLanguage()
		{
		}
		#endregion
		#endregion Constructor

		#region Layout
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			if (this.Width != curwidth)
			{
				curwidth = this.Width;
				this.Height = 10 + curwidth * 9 / 11;
			}
			vMain.Bounds = new Rectangle(0, 10, Width + 1, Height - 10); 
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.FillRectangle(backBrush, 0, 5, Width, Height - 5);
			base.OnPaint (e);
		}
		#endregion

		#region ComThread Events


		private void CVideoConf_EnterConferenceOk(Guid conferenceId)
		{
			CVideoConf_UserAdded(conferenceId, galriTra.ClientStatic.User.ID);
		}

		private void CVideoConf_ExitConferenceOk(Guid conferenceId, string error)
		{
			galriTra.ClientStatic.MainForm.BeginInvoke(ExitConferenceDelegate, new object[2]);
		}

		private void CVideoConf_FrameReceived(Guid userId, Bitmap bmp)
		{
			galriTra.ClientStatic.MainForm.BeginInvoke(
				FrameReceivedDelegate, 
				new object[] { userId, bmp });
		}

		private void CVideoConf_UserAdded(Guid conferenceId, Guid userId)
		{
			if (!CVideoConf.IsVisible(userId) && userId != UserID)
				return;
			SetUserByID(userId, galriTra.ClientStatic.CP.Messaging_GetUserName(userId));
			galriTra.ClientStatic.MainForm.BeginInvoke(
				UserAddedDelegate, 
				new object[] { conferenceId, userId });
		}

		private void CVideoConf_UserRemoved(Guid conferenceId, Guid userId)
		{
			galriTra.ClientStatic.MainForm.BeginInvoke(
				UserRemovedDelegate, 
				new object[] { userId });
		}

		private void CVideoConf_UserMuted(Guid conferenceId, Guid userId)
		{
			galriTra.ClientStatic.MainForm.BeginInvoke(
				UserMutedDelegate, 
				new object[] { userId });
		}

		private void CVideoConf_UserUnmuted(Guid conferenceId, Guid userId)
		{
			galriTra.ClientStatic.MainForm.BeginInvoke(
				UserUnmutedDelegate, 
				new object[] { userId });
		}

		private void CVideoConf_UserVisibleChanged(Guid userId, bool visible)
		{
			if (visible)
			{
				CVideoConf_UserAdded(Guid.Empty, userId);
			}
			else
			{
				CVideoConf_UserRemoved(Guid.Empty, userId);
			}
		}

		private delegate void UserChangedDelegate(Guid userId);
		#endregion

		#region Properties
		private Guid UserID
		{
			get
			{
				if (m_UserID == Guid.Empty)
				{
					m_UserID = galriTra.ClientStatic.User.ID;
				}
				return m_UserID;
			}
		}
		private string GetUserByID(Guid userid)
		{
			object name = m_UsersByID[userid];
			if (name != null)
				return name.ToString();
			return "";
		}

		private void SetUserByID(Guid userid, string username)
		{
			m_UsersByID[userid] = username;
		}
		#endregion

		#region Handlers
		private CVideoConf.FrameReceivedHandler m_FrameReceivedDelegate;
		private CVideoConf.UserChangeHandler m_UserAddedDelegate;
		private EventHandler m_ExitConferenceDelegate;
		private UserChangedDelegate m_UserRemovedDelegate;
		private UserChangedDelegate m_UserMutedDelegate;
		private UserChangedDelegate m_UserUnmutedDelegate;
		private CVideoConf.FrameReceivedHandler m_FrameReceivedHandler;
		
		private CVideoConf.FrameReceivedHandler FrameReceivedDelegate
		{
			get
			{
				if (m_FrameReceivedDelegate == null)
				{
					m_FrameReceivedDelegate = 
						new CVideoConf.FrameReceivedHandler(SelfFrameReceived);
				}
				return m_FrameReceivedDelegate;
			}
		}

		private void SelfFrameReceived(Guid userId, Bitmap bmp)
		{
			if (!membersHash.Contains(userId))
			{
				bmp.Dispose();
				return;
			}
			int i = (int)membersHash[userId];
			vMain.SetBitmap(i, bmp);
		}

		private CVideoConf.UserChangeHandler UserAddedDelegate
		{
			get
			{
				if (m_UserAddedDelegate == null)
				{
					m_UserAddedDelegate = new CVideoConf.UserChangeHandler(SelfUserAdded);
				}
				return m_UserAddedDelegate;
			}
		}

		private void SelfUserAdded(Guid conferenceId, Guid userId)
		{
			Guid myId = galriTra.ClientStatic.User.ID;
			if (userId == myId)
			{
				membersHash.Clear();
				Guid[] newmembers = members;
				members = new Guid[members.Length + 1]; 
				for (int i = 0; i < newmembers.Length; i++)
				{
					Guid g =newmembers[i];
					members[i] = g;
					membersHash[g] = i;
				}
				members[newmembers.Length]= userId;
				membersHash[userId] = newmembers.Length;
			}
			else
			{
				membersHash.Clear();
				Guid[] newmembers = members;
				members = new Guid[members.Length + 1]; 
				for (int i = 0; i < newmembers.Length; i++)
				{
					Guid g =newmembers[i];
					members[i + 1] = g;
					membersHash[g] = i + 1;
				}
				members[0]= userId;
				membersHash[userId] = 0;
			}
			vMain.SetBitmapCount(members.Length);
			for (int i = 0; i < members.Length; i++)
			{
				vMain.SetBitmap(i, null);
				vMain.SetTitle(i, GetUserByID(members[i]));
			}
			if (members[members.Length - 1] == UserID)
			{
				vMain.Myself = members.Length - 1;
				vMain.MyselfStarted = !CVideoConf.Muted;
			}
			else
				vMain.Myself = -1;
			vMain.CallMode = (members.Length == 2 && members[1] == UserID);
			UpdateMutedStates();
		}

		private EventHandler ExitConferenceDelegate
		{
			get
			{
				if (m_ExitConferenceDelegate == null)
				{
					m_ExitConferenceDelegate = new EventHandler(SelfExitConferenceOk);
				}
				return m_ExitConferenceDelegate;
			}
		}

		private void SelfExitConferenceOk(object sender, EventArgs e)
		{
			membersHash.Clear();
			members = new Guid[0];
			vMain.SetBitmapCount(0);
			CVideoConf.FrameReceived -= FrameReceivedHandler;
		}

		private UserChangedDelegate UserRemovedDelegate
		{
			get
			{
				if (m_UserRemovedDelegate == null)
				{
					m_UserRemovedDelegate = new UserChangedDelegate(SelfUserRemoved);
				}
				return m_UserRemovedDelegate;
			}
		}

		private void SelfUserRemoved(Guid userId)
		{
			if (!membersHash.Contains(userId))
				return;
			int num = (int)membersHash[userId];
			membersHash.Clear();
			Guid[] newmembers = members;
			members = new Guid[members.Length - 1];
			for (int i = 0; i < num; i++)
			{
				Guid g = newmembers[i];
				members[i] = g;
				membersHash[g] = i;
			}
			for (int i = num; i < members.Length; i++)
			{
				Guid g = newmembers[i + 1];
				members[i]= g;
				membersHash[g] = i;
			}
			for (int i = 0; i < members.Length; i++)
			{
				vMain.SetBitmap(i, null);
				vMain.SetTitle(i, GetUserByID(members[i]));
			}
			vMain.SetBitmapCount(members.Length);
			if (members.Length > 0 && members[members.Length - 1] == UserID)
			{
				vMain.Myself = members.Length - 1;
				vMain.MyselfStarted = !CVideoConf.Muted;
			}
			else
				vMain.Myself = -1;
			vMain.CallMode = (members.Length == 2 && members[1] == UserID);
			UpdateMutedStates();
		}

		private UserChangedDelegate UserMutedDelegate
		{
			get
			{
				if (m_UserMutedDelegate == null)
				{
					m_UserMutedDelegate = new UserChangedDelegate(SelfUserMuted);
				}
				return m_UserMutedDelegate;
			}
		}

		private void SelfUserMuted(Guid userID)
		{
			UpdateMutedStates();
		}

		private UserChangedDelegate UserUnmutedDelegate
		{
			get
			{
				if (m_UserUnmutedDelegate == null)
				{
					m_UserUnmutedDelegate = new UserChangedDelegate(SelfUserUnmuted);
				}
				return m_UserUnmutedDelegate;
			}
		}

		private void SelfUserUnmuted(Guid userID)
		{
			UpdateMutedStates();
		}

		private void UpdateMutedStates()
		{
			for (int i = 0; i < members.Length; i++)
			{
				vMain.SetPausedItems(i, CVideoConf.IsMuted(members[i]));
			}
		}
		#endregion

		#region Client
		#region IClientPanel Members
		
		public void ClientShow()
		{
 
		}

		public void ClientHide()
		{
 
		}
		#endregion

		protected override void CreateHandle()
		{
			base.CreateHandle();
			OnVisibleChanged(new EventArgs());
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			if (Visible)
			{
				CVideoConf.FrameReceived += FrameReceivedHandler;
				if (members.Length > 0 && members[members.Length - 1] == UserID)
				{
					vMain.Myself = members.Length - 1;
					vMain.MyselfStarted = !CVideoConf.Muted;
				}
			}
			else
			{
				CVideoConf.FrameReceived -= FrameReceivedHandler;
			}
		}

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
		private MethodInvoker df;
		public event MethodInvoker OnShowModule
		{
			add
			{
				df += value;
			}
			remove
			{
				df -= value;
			}
		}


		/// <summary>
		/// Вызывается по истечении секунды
		/// </summary>
		public void SecondTick()
		{
		}
		/// <summary>
		/// Устанавливает локальные параметры цветов
		/// в элементе
		/// </summary>
		/// <param name="back">Новый цвет 
		/// для заднего плана элемента</param>
		public void SetColors(Color back)
		{
			if (back != Color.Empty)
			{
				BackColor = back;

			}
		}
		public void Start()
		{
 
		}
		public void UpdateOwnVisible()
		{
 
		}


		private void vMain_VideoClick(object sender, EventArgs e)
		{
			if (df != null)
				df();
		}
		#endregion

		
	}
}
