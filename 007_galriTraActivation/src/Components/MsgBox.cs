/*
 * Builds a modal message box whose icon, buttons, optional input box and height are chosen at run
 * time rather than in the designer. The caller sets Style, IconStyle, Message and DefaultValue,
 * plus AddButton entries for the custom styles, before the form loads, because Load runs Draw once
 * to apply them. Each visible button closes the form with its preset DialogResult. Enter and
 * Escape map to those results too. In the mbsNone style the box cannot be closed until CanClose is
 * set.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;


namespace galriTra.Activation.Components
{
	public partial class MsgBox : Form
	{
		private StyleType mbStyle;
		private IconStyleType mbIconStyle;
		private string mbMessage = "";
		private string mbDefaultValue = "";
		private string mbValue = "";
		private bool mbCanClose;
		/// <summary>
		/// Maps a DialogResult key to the caption of a custom button; only the mbsOther and
		/// mbsOtherInput styles read it.
		/// </summary>
		private Hashtable spButton = new Hashtable();
		public static string NewValue = "";

		public MsgBox()
		{
			this.AutoScaleMode = AutoScaleMode.None;
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.InitializeComponent();
			this.SetLanguage();
			this.Font = CGraphicA.GetFont(CGraphicA.DefaultFontSize);
			// These results let each button close the modal form and report which one was pressed;
			// they are set here, after InitializeComponent, because the designer sets them to
			// None.
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnYes.DialogResult = DialogResult.Yes;
			this.btnNo.DialogResult = DialogResult.No;
			this.btnSkip.DialogResult = DialogResult.Ignore;
			this.btnRemove.DialogResult = DialogResult.Abort;
			HeaderBox.BackColor = ClientColors.c_HeaderBack;
		}

		/// <summary>
		/// Replaces the designer's placeholder captions with localized text, using the second
		/// argument as the fallback; the OK caption is left as designed.
		/// </summary>
		private void SetLanguage()
		{
			btnYes.Text = Lang.Get("cli.buttons.yes", "Да");
			btnNo.Text = Lang.Get("cli.buttons.no", "Нет");
			btnCancel.Text = Lang.Get("cli.buttons.cancel", "Отмена");
			btnSkip.Text = Lang.Get("cli.buttons.skip", "Пропустить");
			btnRemove.Text = Lang.Get("cli.buttons.delete", "Удалить");
		}

		public StyleType Style
		{
			get { return mbStyle; }
			set { mbStyle = value; }
		}

		public IconStyleType IconStyle
		{
			get { return mbIconStyle; }
			set { mbIconStyle = value; }
		}

		public string Message
		{
			get { return mbMessage; }
			set { mbMessage = value; }
		}

		public string DefaultValue
		{
			get { return mbDefaultValue; }
			set { mbDefaultValue = value; }
		}

		public string Value
		{
			// Reads the text box directly, so after the dialog closes this returns whatever the
			// user typed over DefaultValue.
			get { return txtInput.Text; }
			set { mbValue = value; }
		}

		public bool CanClose
		{
			get { return mbCanClose; }
			set { mbCanClose = value; }
		}

		public void AddButton(string Text, DialogResult Type)
		{
			// Assigning the same result twice replaces the earlier caption, so each result gives
			// at most one button.
			spButton[Type] = Text;
		}

		/// <summary>
		/// Must run before the form is shown, because buttons start hidden and the height is only
		/// computed here.
		/// </summary>
		public void Draw()
		{
			switch (mbIconStyle)
			{
				case IconStyleType.mbisError:
					IconBox.Image = pbError.Image;
					break;
				case IconStyleType.mbisQuestion:
					IconBox.Image = pbQuestion.Image;
					break;
				case IconStyleType.mbisInfo:
					IconBox.Image = pbInfo.Image;
					break;
				case IconStyleType.mbisAlert:
					IconBox.Image = pbAlert.Image;
					break;
				case IconStyleType.mbisCoffee:
					IconBox.Image = pbCoffee.Image;
					break;
			}

			// The count drives centering. mbsNone leaves it at 0 and shows no buttons.
			Int32 ButtonCount = 0;
			switch (mbStyle)
			{
				case StyleType.mbsOk:
					ButtonCount = 1;
					break;
				case StyleType.mbsOkCancel:
					ButtonCount = 2;
					break;
				case StyleType.mbsYesNo:
					ButtonCount = 2;
					break;
				case StyleType.mbsYesNoCancel:
					ButtonCount = 3;
					break;
				case StyleType.mbsInput:
					ButtonCount = 2;
					break;
				case StyleType.mbsAccept:
					ButtonCount = 3;
					break;
				case StyleType.mbsOther:
					ButtonCount = spButton.Count;
					break;
				case StyleType.mbsOtherInput:
					ButtonCount = spButton.Count;
					break;
				case StyleType.mbsLocalServer:
					ButtonCount = 2;
					break;
				case StyleType.mbsLocalServerCancel:
					ButtonCount = 3;
					break;
			}
			if (mbStyle == StyleType.mbsNone)
				Height = 200;
			if (mbStyle == StyleType.mbsOk
			    || mbStyle == StyleType.mbsOkCancel)
			{
				// Buttons sit in 100-pixel slots (88 wide plus a 12 gap), centered on the form.
				// With a 500-pixel width and two buttons: 250 - 200/2 + 12 = 162 for slot 0 and
				// 262 for slot 1. With three buttons, 300/2 = 150, giving 112, 212 and 312.
				btnOk.Left = Width/2 - ((btnOk.Width + 12)*ButtonCount/2) + 12;
				btnOk.Visible = true;
			}
			if (mbStyle == StyleType.mbsYesNoCancel
			    || mbStyle == StyleType.mbsOkCancel
			    || mbStyle == StyleType.mbsLocalServerCancel)
			{
				btnCancel.Left = Width/2 - ((btnOk.Width + 12)*ButtonCount/2) + 12 + ((btnOk.Width + 12)*(ButtonCount - 1));
				btnCancel.Visible = true;
			}
			if (mbStyle == StyleType.mbsYesNoCancel
			    || mbStyle == StyleType.mbsYesNo
			    || mbStyle == StyleType.mbsAccept)
			{
				btnYes.Text = Lang.Get("cli.buttons.yes", "Да");
				btnYes.Left = Width/2 - ((btnOk.Width + 12)*ButtonCount/2) + 12;
				btnYes.Visible = true;
			}
			if (mbStyle == StyleType.mbsYesNoCancel
			    || mbStyle == StyleType.mbsYesNo)
			{
				btnNo.Text = Lang.Get("cli.buttons.no", "Нет");
				btnNo.Left = Width/2 - ((btnOk.Width + 12)*ButtonCount/2) + 12 + (btnOk.Width + 12);
				btnNo.Visible = true;
			}
			if (mbStyle == StyleType.mbsLocalServer
			    || mbStyle == StyleType.mbsLocalServerCancel)
			{
				// The local/server styles reuse the Yes and No buttons with other captions, so
				// callers receive Yes or No for them.
				btnYes.Text = Lang.Get("cli.buttons.fromlocal", "Локальный");
				btnYes.Left = Width/2 - ((btnOk.Width + 12)*ButtonCount/2) + 12;
				btnYes.Visible = true;
			}
			if (mbStyle == StyleType.mbsLocalServer
			    || mbStyle == StyleType.mbsLocalServerCancel)
			{
				btnNo.Text = Lang.Get("cli.buttons.fromserver", "Серверный");
				btnNo.Left = Width/2 - ((btnOk.Width + 12)*ButtonCount/2) + 12 + (btnOk.Width + 12);
				btnNo.Visible = true;
			}
			if (mbStyle == StyleType.mbsAccept)
			{
				btnSkip.Left = Width/2 - ((btnOk.Width + 12)*ButtonCount/2) + 12 + (btnOk.Width + 12);
				btnSkip.Visible = true;
			}
			if (mbStyle == StyleType.mbsAccept)
			{
				btnRemove.Left = Width/2 - ((btnOk.Width + 12)*ButtonCount/2) + 12 + ((btnOk.Width + 12)*(ButtonCount - 1));
				btnRemove.Visible = true;
			}

			if (mbStyle == StyleType.mbsInput)
			{
				// Input style right-aligns OK and Cancel in 104-pixel slots: OK at Width - 208,
				// Cancel at Width - 104.
				btnOk.Left = Width - ((btnOk.Width + 16)*ButtonCount);
				btnOk.Visible = true;
				btnCancel.Left = Width - (btnOk.Width + 16);
				btnCancel.Visible = true;
			}
			if (mbStyle == StyleType.mbsOther
			    || mbStyle == StyleType.mbsOtherInput)
			{
				int I = 0;
				// Hashtable enumeration order decides the slot of each custom button, so it need
				// not match the order of AddButton calls.
				foreach (DictionaryEntry de in spButton)
				{
					OButton MsgButton = new OButton();
					// Keys are DialogResult values, and their enum names pick the matching
					// predefined button. Any other key gets a new OButton that is not added to the
					// form, yet it still takes a slot.
					if (de.Key.ToString() == "OK")
						MsgButton = btnOk;
					else if (de.Key.ToString() == "Cancel")
						MsgButton = btnCancel;
					else if (de.Key.ToString() == "Yes")
						MsgButton = btnYes;
					else if (de.Key.ToString() == "No")
						MsgButton = btnNo;
					else if (de.Key.ToString() == "Ignore")
						MsgButton = btnSkip;
					else if (de.Key.ToString() == "Abort")
						MsgButton = btnRemove;
					MsgButton.Text = de.Value.ToString();
					MsgButton.Left = Width/2 - ((btnOk.Width + 12)*ButtonCount/2) + 12 + ((btnOk.Width + 12)*I);
					MsgButton.Visible = true;
					I = I + 1;
				}

			}
			// With no icon the label and text box take the full width, leaving a 12-pixel margin
			// on each side.
			if (mbIconStyle == IconStyleType.mbisNone)
			{
				IconBox.Visible = false;
				lblMessage.Left = 12;
				lblMessage.Width = Width - 24;
				txtInput.Left = 12;
				txtInput.Width = Width - 24;
			}
			lblMessage.Text = mbMessage;
			SizeF MsgSizeF = new SizeF();
			Graphics g = lblMessage.CreateGraphics();
			// Measuring with the label width wraps the text, so the label grows to fit every line,
			// and the text box goes 12 pixels below it.
			MsgSizeF = g.MeasureString(lblMessage.Text, lblMessage.Font, lblMessage.Width);
			lblMessage.Height = (int) MsgSizeF.Height;
			txtInput.Top = lblMessage.Top + lblMessage.Height + 12;
			g.Dispose();
			if (mbStyle == StyleType.mbsInput
			    || mbStyle == StyleType.mbsOtherInput)
			{
				txtInput.Text = mbDefaultValue;
				txtInput.Visible = true;
			}
			// The body ends at whichever is lower, the label or the icon, which ends at 144. A
			// 40-pixel label ends at 120, so 144 is used, plus 56 for the button row, giving 200.
			// An 88-pixel label ends at 168, plus 26 and then 56, giving 250.
			int MsgHeight = 0;
			if ((lblMessage.Top + lblMessage.Height) >
			    (IconBox.Top + IconBox.Height))
			{
				MsgHeight = lblMessage.Top + lblMessage.Height + 14 + 12;
			}
			else
			{
				MsgHeight = IconBox.Top + IconBox.Height;
			}
			MsgHeight = MsgHeight + 24 + 16 + 16;
			if (txtInput.Visible)
				MsgHeight = MsgHeight + txtInput.Height;
			// mbsNone has no button row, so 48 is taken back.
			if (mbStyle == StyleType.mbsNone)
				MsgHeight = MsgHeight - 24 - 24;
			Height = MsgHeight;
		}

		private void MsgBox_Load(object sender, EventArgs e)
		{
			Draw();
		}

		private void HeaderBox_Paint(object sender, PaintEventArgs e)
		{
			Brush br = new SolidBrush(ClientColors.c_HeaderBack);
			e.Graphics.FillRectangle(br, 0, 0, HeaderBox.Width, HeaderBox.Height);
			br.Dispose();
		}

		private void MsgBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// KeyPreview is on in the designer, so these keys reach the form even when a button or
			// the text box has focus. Setting DialogResult closes the modal form. Styles not
			// listed ignore Enter and Escape.
			if (e.KeyChar == '\r')
			{
				if (Style == StyleType.mbsOkCancel
				    || Style == StyleType.mbsOk
				    || Style == StyleType.mbsInput)
				{
					DialogResult = DialogResult.OK;
				}
				else if (Style == StyleType.mbsYesNo
				         || Style == StyleType.mbsYesNoCancel
				         || Style == StyleType.mbsAccept)
				{
					DialogResult = DialogResult.Yes;
				}
			}
			else if (e.KeyChar == 27)
			{
				if (Style == StyleType.mbsOkCancel
				    || Style == StyleType.mbsYesNoCancel
				    || Style == StyleType.mbsInput)
				{
					DialogResult = DialogResult.Cancel;
				}
				else if (Style == StyleType.mbsYesNo)
				{
					DialogResult = DialogResult.No;
				}
			}
		}

		private void MsgBox_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// This also blocks closing caused by a DialogResult, so code must set CanClose before
			// closing an mbsNone box.
			if (mbStyle == StyleType.mbsNone && !mbCanClose)
				e.Cancel = true;
		}
	}
}
