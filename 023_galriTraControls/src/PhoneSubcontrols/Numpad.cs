using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls.PhoneSubcontrols
{
	/// <summary>
	/// The phone panel's keypad: the twelve dial keys and the call key beside them. Digits go out
	/// with the key's character as the parameter.
	/// </summary>
	public class Numpad : UserControl
	{
		public enum ECmdButtons
		{
			Digit = 1,
			Call = 2,
		}

		string m_LangPref = "cli.modules.phone.numpad.";
		const string Keys = "123456789*0#";

		lanvariaButton[] m_Digits = new lanvariaButton[12];
		lanvariaButtonImage btnCall;

		public event NumpadButtonPressedInvoker OnButtonClicked;

		public Numpad()
		{
			for (int i = 0; i < m_Digits.Length; i++)
			{
				lanvariaButton b = new lanvariaButton();
				b.Text = Keys[i].ToString();
				b.Tag = Keys[i];
				b.Font = CGraphic.GetFontInPixel(PhoneVisualControl.SizeAbonent);
				b.Click += new EventHandler(Digit_Click);
				m_Digits[i] = b;
				Controls.Add(b);
			}
			btnCall = new lanvariaButtonImage();
			btnCall.ResourceImage = "ICON_phone_call";
			btnCall.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			btnCall.Click += new EventHandler(btnCall_Click);
			Controls.Add(btnCall);
			SetLanguage();
			Height = 4 * 28 + PhoneVisualControl.TopMargin;
		}

		void SetLanguage()
		{
			btnCall.Text = Lang.Get(m_LangPref + "call", "Позвонить");
		}

		/// <summary>Whether the state of the phone lets a call be placed.</summary>
		public bool CanCall
		{
			set { btnCall.Enabled = value; }
		}

		/// <summary>Lights the key of the digit PhoneAUX reports.</summary>
		public void LightenBtn(string command)
		{
			for (int i = 0; i < m_Digits.Length; i++)
				if (m_Digits[i].Text == command) m_Digits[i].Focus();
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			if (btnCall == null) return;
			int left = PhoneVisualControl.LeftMargin, top = PhoneVisualControl.TopMargin;
			int bw = Width - left - PhoneVisualControl.RightMargin - 8;
			int cmd = bw * PhoneVisualControl.BtnCmdSizeCoef / (PhoneVisualControl.BtnCmdSizeCoef + PhoneVisualControl.BtnDigitSizeCoef * 3);
			int dig = (bw - cmd) / 3;
			int h = Math.Max(20, (Height - top) / 4 - 4);
			for (int i = 0; i < m_Digits.Length; i++)
				m_Digits[i].Bounds = new Rectangle(left + (i % 3) * dig, top + (i / 3) * (h + 4), dig - 4, h);
			int x = left + dig * 3 + 8;
			btnCall.Bounds = new Rectangle(x, top, cmd, h);
		}

		void Digit_Click(object sender, EventArgs e)
		{
			if (OnButtonClicked != null)
				OnButtonClicked(ECmdButtons.Digit, ((Control)sender).Tag);
		}

		void btnCall_Click(object sender, EventArgs e)
		{
			if (OnButtonClicked != null)
				OnButtonClicked(ECmdButtons.Call, null);
		}
	}
}
