using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls
{
	/// <summary>The button sets of lanvariaMB.</summary>
	public enum StyleType
	{
		mbsNone = 0,
		mbsOk = 1,
		mbsOkCancel = 2,
		mbsYesNo = 3,
		mbsYesNoCancel = 4,
		mbsAccept = 5,
		mbsInput = 6,
		mbsOther = 7,
		mbsOtherInput = 8,
		mbsLocalServer = 9,
		mbsLocalServerCancel = 10
	}

	/// <summary>The icons of lanvariaMB.</summary>
	public enum IconStyleType
	{
		mbisNone = 0,
		mbisError = 1,
		mbisQuestion = 2,
		mbisInfo = 3,
		mbisAlert = 4,
		mbisCoffee = 5
	}

	/// <summary>
	/// The client's message box: a modal window with the client's header, an icon, the message
	/// and the buttons of its style; it returns the button pressed (Enter and Escape press the
	/// default and cancelling buttons). The input styles add a text box whose text is NewValue.
	/// </summary>
	public class lanvariaMB
	{
		public static string NewValue = "";
		public static string TextValue { get { return NewValue; } }

		private static MsgBox currentMB = null;

		/// <summary>Closes the box now shown, whatever its style.</summary>
		public static void CloseDialog()
		{
			MsgBox mb = currentMB;
			if (mb == null) return;
			mb.CanClose = true;
			if (mb.InvokeRequired) mb.BeginInvoke(new MethodInvoker(mb.Close)); else mb.Close();
		}

		private static DialogResult Run(string text, StyleType style, IconStyleType icon, string def, bool keepValue)
		{
			using (MsgBox mb = new MsgBox(text, style, icon, def))
			{
				currentMB = mb;
				try { mb.ShowDialog(); }
				finally { currentMB = null; }
				if (keepValue) NewValue = mb.Value;
				return mb.DialogResult;
			}
		}

		public static DialogResult ShowAlert(string Text) { return Run(Text, StyleType.mbsOk, IconStyleType.mbisAlert, "", false); }
		public static DialogResult ShowError(string Text) { return Run(Text, StyleType.mbsOk, IconStyleType.mbisError, "", false); }
		public static DialogResult ShowInfo(string Text) { return Run(Text, StyleType.mbsOk, IconStyleType.mbisInfo, "", false); }
		public static DialogResult ShowQuestion(string Text, StyleType Type) { return Run(Text, Type, IconStyleType.mbisQuestion, "", false); }
		public static DialogResult ShowQuestion(string Text) { return ShowQuestion(Text, StyleType.mbsYesNo); }
		public static DialogResult ShowInput(string Text, string Default) { return Run(Text, StyleType.mbsInput, IconStyleType.mbisQuestion, Default, true); }
		public static DialogResult ShowInput(string Text) { return ShowInput(Text, ""); }

		/// <summary>The typed text goes to ReturnValue only; NewValue keeps its value.</summary>
		public static DialogResult ShowInput(string Text, string Default, ref string ReturnValue)
		{
			string keep = NewValue;
			DialogResult r = ShowInput(Text, Default);
			ReturnValue = NewValue;
			NewValue = keep;
			return r;
		}

		public static DialogResult Show(string Text, StyleType Type, IconStyleType IconType, string Default) { return Run(Text, Type, IconType, Default, true); }
		public static DialogResult Show(string Text, StyleType Type, IconStyleType IconType) { return Show(Text, Type, IconType, ""); }

		/// <summary>The window of lanvariaMB.</summary>
		public class MsgBox : lanvariaForm
		{
			private readonly StyleType m_Style;
			private readonly PictureBox m_Icon = new PictureBox();
			private readonly lanvariaLabel m_Label = new lanvariaLabel();
			private readonly TextBox m_Input = new TextBox();
			private readonly Panel m_Header = new Panel();
			public bool CanClose = false;

			public MsgBox(string text, StyleType style, IconStyleType icon, string def)
			{
				m_Style = style;
				Width = 494;
				ShowInTaskbar = false;
				KeyPreview = true;
				Text = CGraphic.GetAppName();
				m_Header.Bounds = new Rectangle(0, 0, Width, 60);
				m_Header.BackColor = ClientColors.c_HeaderBack;
				Controls.Add(m_Header);

				Icon ico = icon == IconStyleType.mbisError ? SystemIcons.Error
					: icon == IconStyleType.mbisQuestion ? SystemIcons.Question
					: icon == IconStyleType.mbisAlert ? SystemIcons.Warning
					: icon == IconStyleType.mbisNone ? null : SystemIcons.Information;
				int left = 24;
				if (ico != null)
				{
					m_Icon.Image = ico.ToBitmap();
					m_Icon.SizeMode = PictureBoxSizeMode.CenterImage;
					m_Icon.Bounds = new Rectangle(24, 80, 64, 64);
					Controls.Add(m_Icon);
					left = 112;
				}
				m_Label.Text = text;
				m_Label.Bounds = new Rectangle(left, 80, Width - left - 24, 20);
				using (Graphics g = CreateGraphics())
					m_Label.Height = (int)g.MeasureString(text, m_Label.Font, m_Label.Width).Height + 4;
				Controls.Add(m_Label);
				int bottom = Math.Max(m_Label.Bottom, ico != null ? m_Icon.Bottom : 0);
				if (style == StyleType.mbsInput || style == StyleType.mbsOtherInput)
				{
					m_Input.Text = def ?? "";
					m_Input.Bounds = new Rectangle(left, m_Label.Bottom + 12, Width - left - 24, 20);
					Controls.Add(m_Input);
					bottom = Math.Max(bottom, m_Input.Bottom);
				}

				ArrayList buttons = new ArrayList();
				switch (style)
				{
					case StyleType.mbsOk: buttons.Add(DialogResult.OK); break;
					case StyleType.mbsOkCancel:
					case StyleType.mbsInput:
					case StyleType.mbsOtherInput: buttons.Add(DialogResult.OK); buttons.Add(DialogResult.Cancel); break;
					case StyleType.mbsYesNo:
					case StyleType.mbsLocalServer: buttons.Add(DialogResult.Yes); buttons.Add(DialogResult.No); break;
					case StyleType.mbsYesNoCancel:
					case StyleType.mbsLocalServerCancel: buttons.Add(DialogResult.Yes); buttons.Add(DialogResult.No); buttons.Add(DialogResult.Cancel); break;
					case StyleType.mbsAccept: buttons.Add(DialogResult.Yes); buttons.Add(DialogResult.Ignore); buttons.Add(DialogResult.Abort); break;
					case StyleType.mbsOther: buttons.Add(DialogResult.OK); break;
				}
				bool local = style == StyleType.mbsLocalServer || style == StyleType.mbsLocalServerCancel;
				int top = bottom + 16;
				int x = Width / 2 - (100 * buttons.Count) / 2 + 6;
				foreach (DialogResult r in buttons)
				{
					lanvariaButton b = new lanvariaButton();
					b.Text = Caption(r, local);
					b.DialogResult = r;
					b.Bounds = new Rectangle(x, top, 88, 24);
					b.Name = "btn" + r;
					Controls.Add(b);
					x += 100;
				}
				Height = buttons.Count > 0 ? top + 24 + 16 : top;
				BackColor = Color.White;
			}

			private static string Caption(DialogResult r, bool local)
			{
				switch (r)
				{
					case DialogResult.Yes: return local ? Lang.Get("cli.buttons.fromlocal", "Локальный") : Lang.Get("cli.buttons.yes", "Да");
					case DialogResult.No: return local ? Lang.Get("cli.buttons.fromserver", "Серверный") : Lang.Get("cli.buttons.no", "Нет");
					case DialogResult.Cancel: return Lang.Get("cli.buttons.cancel", "Отмена");
					case DialogResult.Ignore: return Lang.Get("cli.buttons.skip", "Пропустить");
					case DialogResult.Abort: return Lang.Get("cli.buttons.delete", "Удалить");
					default: return "OK";
				}
			}

			public string Value { get { return m_Input.Text; } }

			protected override void OnKeyDown(KeyEventArgs e)
			{
				base.OnKeyDown(e);
				if (e.KeyCode == Keys.Enter)
				{
					if (m_Style == StyleType.mbsOk || m_Style == StyleType.mbsOkCancel || m_Style == StyleType.mbsInput) DialogResult = DialogResult.OK;
					else if (m_Style == StyleType.mbsYesNo || m_Style == StyleType.mbsYesNoCancel || m_Style == StyleType.mbsAccept) DialogResult = DialogResult.Yes;
				}
				else if (e.KeyCode == Keys.Escape)
				{
					if (m_Style == StyleType.mbsOkCancel || m_Style == StyleType.mbsYesNoCancel || m_Style == StyleType.mbsInput) DialogResult = DialogResult.Cancel;
					else if (m_Style == StyleType.mbsYesNo) DialogResult = DialogResult.No;
				}
			}

			/// <summary>A box without buttons closes only once CanClose is set.</summary>
			protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
			{
				if (m_Style == StyleType.mbsNone && !CanClose) e.Cancel = true;
				base.OnClosing(e);
			}
		}
	}
}
