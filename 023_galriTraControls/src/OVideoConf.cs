using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The video view of the conference screen (VideoConferenceControl): a tile for each member,
	/// drawn by OVideoMain, this user's own tile first added. A double click on a member's tile
	/// maximizes (shows) him, the cross of a tile minimizes (hides) him; the own tile's button
	/// mutes and unmutes this user. The conference's events may come from any thread: they are
	/// carried over to the view's.
	/// </summary>
	public class OVideoConf : UserControl
	{
		public delegate void MaximizeEventHandler(object sender, Guid userID);

		public event MaximizeEventHandler MaximizeUser;
		public event MaximizeEventHandler MinimizeUser;
		public new event EventHandler Mute;
		public event EventHandler Unmute;

		/// <summary>Whether the members' tiles can be picked (maximized and minimized).</summary>
		public static bool IsSelector = true;

		private readonly OVideoMain m_Main = new OVideoMain();
		private readonly List<Guid> m_Users = new List<Guid>();
		private Guid m_UserID = Guid.Empty;

		public OVideoConf()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			m_Main.Control = this;
			m_Main.Mute += delegate(object s, EventArgs e) { if (Mute != null) Mute(this, e); };
			m_Main.Unmute += delegate(object s, EventArgs e) { if (Unmute != null) Unmute(this, e); };
			m_Main.ItemDoubleClick += new EventHandler(Main_ItemDoubleClick);
			m_Main.ItemMinimizeClick += new EventHandler(Main_ItemMinimizeClick);
		}

		/// <summary>This user: his tile is "you", with the mute button.</summary>
		public Guid UserID
		{
			get { return m_UserID; }
			set { m_UserID = value; m_Main.Myself = m_Users.IndexOf(value); }
		}

		/// <summary>The members shown, in the order of their tiles.</summary>
		public Guid[] Users { get { return m_Users.ToArray(); } }

		/// <summary>Whether the member's tile shows him muted.</summary>
		public bool IsUserMuted(Guid userId)
		{
			int i = m_Users.IndexOf(userId);
			return i >= 0 && m_Main.GetPausedItems(i);
		}

		public void SetNewBounds(Rectangle bounds)
		{
			Bounds = bounds;
			m_Main.Bounds = ClientRectangle;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			m_Main.Bounds = ClientRectangle;
		}

		/// <summary>Runs the change on the view's thread (at once when on it, or before the handle exists).</summary>
		private void OnViewThread(MethodInvoker change)
		{
			if (InvokeRequired) BeginInvoke(change);
			else change();
		}

		public void Clear()
		{
			OnViewThread(delegate
			{
				m_Users.Clear();
				m_Main.SetBitmapCount(0);
				m_Main.Myself = -1;
			});
		}

		public void UserAdded(Guid userId)
		{
			OnViewThread(delegate
			{
				if (m_Users.Contains(userId)) return;
				m_Users.Add(userId);
				int i = m_Users.Count - 1;
				m_Main.SetBitmapCount(m_Users.Count);
				m_Main.SetTitle(i, userId == m_UserID ? "" : ClientStatic.CP.Messaging_GetUserName(userId));
				if (userId == m_UserID)
				{
					m_Main.Myself = i;
					m_Main.MyselfStarted = true;
				}
			});
		}

		public void UserRemoved(Guid userId)
		{
			OnViewThread(delegate
			{
				int i = m_Users.IndexOf(userId);
				if (i < 0) return;
				// The tiles after the removed one move up by one.
				for (int j = i; j < m_Users.Count - 1; j++)
				{
					m_Main.SetBitmap(j, m_Main.GetBitmap(j + 1));
					m_Main.SetTitle(j, m_Main.GetTitle(j + 1));
					m_Main.SetPausedItems(j, m_Main.GetPausedItems(j + 1));
				}
				m_Users.RemoveAt(i);
				m_Main.SetBitmap(m_Users.Count, null);
				m_Main.SetBitmapCount(m_Users.Count);
				m_Main.Myself = m_Users.IndexOf(m_UserID);
			});
		}

		public void UserMuted(Guid userId)
		{
			SetPaused(userId, true);
		}

		public void UserUnmuted(Guid userId)
		{
			SetPaused(userId, false);
		}

		private void SetPaused(Guid userId, bool paused)
		{
			OnViewThread(delegate
			{
				int i = m_Users.IndexOf(userId);
				if (i >= 0) m_Main.SetPausedItems(i, paused);
			});
		}

		public void FrameReceived(Guid userId, Bitmap bmp)
		{
			OnViewThread(delegate
			{
				int i = m_Users.IndexOf(userId);
				if (i >= 0) m_Main.SetBitmap(i, bmp);
			});
		}

		private void Main_ItemDoubleClick(object sender, EventArgs e)
		{
			int i = (int)sender;
			if (IsSelector && i >= 0 && i < m_Users.Count && MaximizeUser != null) MaximizeUser(this, m_Users[i]);
		}

		private void Main_ItemMinimizeClick(object sender, EventArgs e)
		{
			int i = (int)sender;
			if (IsSelector && i >= 0 && i < m_Users.Count && MinimizeUser != null) MinimizeUser(this, m_Users[i]);
		}
	}
}
