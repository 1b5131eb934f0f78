using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls.PopupMessaging
{
	/// <summary>Extended window styles of the popup (Win32 WS_EX_*).</summary>
	[Flags]
	public enum EWindowStyle
	{
		WS_EX_TOPMOST = 0x00000008,
		WS_EX_TOOLWINDOW = 0x00000080,
		WS_EX_LAYERED = 0x00080000,
		WS_EX_NOACTIVATE = 0x08000000,
	}

	/// <summary>
	/// The popup's colour and picture of a notice type: entry i+1 of ClientColors.c_PopupMessageTypes
	/// is the type of bit i (nltIVR = 1, nltControlEvent = 2 … nltApplicationErr = 13); 0 for none.
	/// The modifiers nltColor and nltFocus are not types.
	/// </summary>
	public static class NotifyTypeMapper
	{
		public static int GetColorIndex(ENotifyLogType type)
		{
			int bits = (int)(type & ~(ENotifyLogType.nltColor | ENotifyLogType.nltFocus));
			for (int i = 0; i < 31; i++)
				if ((bits & (1 << i)) != 0) return i + 1;
			return 0;
		}
	}

	/// <summary>
	/// Places the notice popups (lanvariaPopupForm) stacked up from the bottom right of the working
	/// area, each in the lowest free place; a hidden popup frees its place and is used again. All
	/// calls run on the thread that owns the popups (ClientNotify's).
	/// </summary>
	public static class PopupManager
	{
		private const int PopupWidth = 300, Gap = 2;
		private const double TimeShow = 2000, TimeHold = 7000, TimeHide = 1000;
		private static readonly List<lanvariaPopupForm> m_Forms = new List<lanvariaPopupForm>();
		private static readonly List<Rectangle> m_Places = new List<Rectangle>();

		/// <summary>The popups shown now.</summary>
		public static List<lanvariaPopupForm> Shown
		{
			get { return m_Forms.FindAll(f => f.Visible && !f.IsDisposed); }
		}

		/// <summary>Shows the notice in a popup of its type.</summary>
		public static lanvariaPopupForm Show(CNotifyLogRecord rec)
		{
			lanvariaPopupForm f = m_Forms.Find(x => !x.Visible && !x.IsDisposed);
			if (f == null)
			{
				f = new lanvariaPopupForm(m_Forms.Count + 1);
				m_Forms.Add(f);
			}
			f.Prepare();
			f.LogRecord = rec;
			f.InnerColor = Color.Empty;
			f.InnerType = rec.LogType;
			f.InnerText = rec.TextInfo;
			f.SenderName = rec.TextSender;
			f.InnerDT = rec.NotifyDateTime;
			f.AutoHide = rec.AutoHide;

			Rectangle wa = Screen.PrimaryScreen.WorkingArea;
			int h = f.GetHeightByText(PopupWidth, rec.TextInfo, rec.LogType) + f.BorderWidth * 2;
			h = Math.Max(f.MinimumSize.Height, Math.Min(h, wa.Height / 3));
			Rectangle r = new Rectangle(wa.Right - PopupWidth - Gap, wa.Bottom - h - Gap, PopupWidth, h);
			while (r.Top > wa.Top && m_Places.Exists(p => p.IntersectsWith(r)))
			{
				Rectangle over = m_Places.Find(p => p.IntersectsWith(r));
				r.Y = over.Top - h - Gap;
			}
			m_Places.Add(r);
			f.Bounds = r;
			f.HashedRect = r;
			f.ShowNoActive();
			f.Start(TimeShow, TimeHold, TimeHide, 0);
			return f;
		}

		/// <summary>The popup gives back the place it held.</summary>
		public static void FreePlace(int position, Rectangle rect, lanvariaPopupForm form)
		{
			m_Places.Remove(rect);
		}

		/// <summary>The popup was resized: it holds its new bounds instead of the old ones.</summary>
		public static void ChangePlace(int position, Rectangle oldrect, Rectangle newrect, lanvariaPopupForm form)
		{
			m_Places.Remove(oldrect);
			m_Places.Add(newrect);
		}

		/// <summary>Hides the popups like the notice: same type and sender.</summary>
		public static void Hide(CNotifyLogRecord rec)
		{
			foreach (lanvariaPopupForm f in Shown)
				if (rec == null || (f.LogRecord != null && f.LogRecord.LogType == rec.LogType && f.LogRecord.TextSender == rec.TextSender))
					f.Close();
		}

		/// <summary>Hides every popup.</summary>
		public static void Hide()
		{
			Hide(null);
		}

		/// <summary>Hides the popup of the notice with this id.</summary>
		public static void Hide(Guid id)
		{
			foreach (lanvariaPopupForm f in Shown)
				if (f.LogRecord != null && f.LogRecord.Id == id) f.Close();
		}

		/// <summary>Closes every popup for good (the end of the client).</summary>
		public static void DisposeAll()
		{
			foreach (lanvariaPopupForm f in m_Forms.ToArray())
				if (!f.IsDisposed) f.StopToDispose();
			m_Forms.Clear();
			m_Places.Clear();
		}
	}
}
