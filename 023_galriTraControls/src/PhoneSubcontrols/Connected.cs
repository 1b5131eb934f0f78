using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls.PhoneSubcontrols
{
	/// <summary>
	/// The phone panel while the phone talks: the other side, the talk time and whether the call
	/// is held; hang up and hold/resume. The buttons go out with the caller as the extra.
	/// </summary>
	public class Connected : UserControl
	{
		public enum ECmdButtons
		{
			Hookdown = 1,
			Hold = 2,
			Unhold = 3,
		}

		string m_LangPref = "cli.modules.phone.connected.";
		string m_TxtTalk = "";
		string m_TxtHold = "";

		lanvariaButtonImage btnHookdown;
		lanvariaButtonImage btnHold;
		CAbonentInfo m_Caller;
		bool m_IsHoldState;
		uint m_StartTick;
		int m_MiddleX;

		public event ConnectedButtonPressedInvoker OnButtonClicked;

		public Connected()
		{
			SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			btnHookdown = new lanvariaButtonImage();
			btnHookdown.ResourceImage = "ICON_phone_hangup";
			btnHookdown.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			btnHookdown.Click += new EventHandler(btnHookdown_Click);
			btnHold = new lanvariaButtonImage();
			btnHold.ResourceImage = "ICON_phone_hold";
			btnHold.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			btnHold.Click += new EventHandler(btnHold_Click);
			Controls.Add(btnHookdown);
			Controls.Add(btnHold);
			Height = 64;
			SetLanguage();
			Paint += new PaintEventHandler(Connected_Paint);
		}

		void SetLanguage()
		{
			m_TxtTalk = Lang.Get(m_LangPref + "talk", "Разговор");
			m_TxtHold = Lang.Get(m_LangPref + "hold", "Удержание");
			btnHookdown.Text = Lang.Get(m_LangPref + "btnhookdown", "Положить трубку");
			UpdateView();
		}

		public CAbonentInfo Caller
		{
			get { return m_Caller; }
			set { m_Caller = value; Invalidate(); }
		}

		/// <summary>Starts the talk time anew.</summary>
		public void StartTime()
		{
			m_StartTick = (uint)Environment.TickCount;
			Invalidate();
		}

		public bool IsHoldState
		{
			get { return m_IsHoldState; }
			set { m_IsHoldState = value; UpdateView(); }
		}

		void UpdateView()
		{
			btnHold.Text = m_IsHoldState ? Lang.Get(m_LangPref + "btnunhold", "Вернуть") : Lang.Get(m_LangPref + "btnhold", "Удержать");
			Invalidate();
		}

		public void SecondTick()
		{
			Invalidate();
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			if (btnHold == null) return;
			int right = PhoneVisualControl.RightMargin;
			int bw = Width - PhoneVisualControl.OffsetBtnLeft - right;
			int cmd = bw * PhoneVisualControl.BtnCmdSizeCoef / (PhoneVisualControl.BtnCmdSizeCoef + PhoneVisualControl.BtnDigitSizeCoef * 3);
			m_MiddleX = Width - right - cmd;
			btnHookdown.Bounds = new Rectangle(m_MiddleX, PhoneVisualControl.TopButtonMargin, cmd, 24);
			btnHold.Bounds = new Rectangle(m_MiddleX, PhoneVisualControl.TopButtonMargin + 28, cmd, 24);
		}

		void Connected_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				using (Brush b = new SolidBrush(BackColor))
					e.Graphics.FillRectangle(b, e.ClipRectangle);
				int top = PhoneVisualControl.TopMargin, left = PhoneVisualControl.LeftMargin, width = m_MiddleX - left - 8;
				uint sec = ((uint)Environment.TickCount - m_StartTick) / 1000;
				string header = (m_IsHoldState ? m_TxtHold : m_TxtTalk) + " " + TimeSpan.FromSeconds(sec).ToString();
				using (Font f = CGraphic.GetFontInPixel(PhoneVisualControl.SizeHeader))
					e.Graphics.DrawString(header, f, Brushes.Gray, new Rectangle(left, top, width, PhoneVisualControl.SizeHeader + 2), ClientStatic.SF_NearNear_dots);
				top += PhoneVisualControl.SizeHeader + PhoneVisualControl.OffsetHeaderAbonent;
				using (Font f = CGraphic.GetFontInPixel(PhoneVisualControl.SizeAbonent))
					e.Graphics.DrawString(PhoneVisualControl.GetAbonentText(m_Caller), f, Brushes.Black, new Rectangle(left, top, width, PhoneVisualControl.SizeAbonent + 2), ClientStatic.SF_NearNear_dots);
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		void btnHookdown_Click(object sender, EventArgs e)
		{
			if (OnButtonClicked != null)
				OnButtonClicked(ECmdButtons.Hookdown, m_Caller);
		}

		void btnHold_Click(object sender, EventArgs e)
		{
			if (OnButtonClicked != null)
				OnButtonClicked(m_IsHoldState ? ECmdButtons.Unhold : ECmdButtons.Hold, m_Caller);
		}
	}
}
