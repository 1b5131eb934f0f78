/*
 * Shows an auto-dial status panel: a localized header plus the current caller's name and number,
 * drawn as text lines stacked upward from the button row, over a Hookup and an Abort button.
 * Clicks on either button raise OnButtonClicked with the matching ECmdButtons value.
 * SetupProperties stores the device flags and lays out the buttons again, and size changes do the
 * same. The Hookup button is shown only when the headset flag is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using lanvaria;
using lanvaria.Objects;
using galriTra;

namespace galriTra.Controls.PhoneSubcontrols {
	using Lang = lanvaria.Objects.Lang;

	public class Autocall : UserControl {
		lanvariaButtonImage btnAbort;
		lanvariaButtonImage btnHookup;
		/// <summary>
		///  Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Caller whose name and number are painted; when it is null only the header is drawn.
		/// </summary>
		private CAbonentInfo m_Caller = null;

		private bool m_IsHeadset = false;
		private bool m_IsLocalDevice = false;
		private bool m_IsHoldState = false;

		/// <summary>
		/// Key prefix for Lang.Get lookups; SetLanguage appends each item name to it.
		/// </summary>
		string m_LangPref = "cli.modules.phone.autocall.";
		string m_TxtHeader = "";

		public Autocall() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Opaque with AllPaintingInWmPaint means the control does not erase its own
			// background, so Autocall_Paint fills the clip area itself; double buffering keeps the
			// repaint from flickering.
			this.SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			// Replaces the designer placeholder texts with localized ones; the icon and color
			// settings below then override the designer colors.
			SetLanguage();
			btnHookup.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			btnHookup.ResourceImage = "ICON_phone_call";
			btnAbort.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			btnAbort.ResourceImage = "ICON_phone_hangup";

			btnHookup.BorderColor = ClientColors.c_PhoneBtnCmdBorder;
			btnHookup.BackColor = ClientColors.c_PhoneBtnCmd1;
			btnHookup.BackColor2 = ClientColors.c_PhoneBtnCmd2;
			btnHookup.BackColor3 = ClientColors.c_PhoneBtnCmd3;
			btnHookup.ForeColor = ClientColors.c_PhoneBtnCmdFore;

			btnAbort.BorderColor = ClientColors.c_PhoneBtnCmdBorder;
			btnAbort.BackColor = ClientColors.c_PhoneBtnCmd1;
			btnAbort.BackColor2 = ClientColors.c_PhoneBtnCmd2;
			btnAbort.BackColor3 = ClientColors.c_PhoneBtnCmd3;
			btnAbort.ForeColor = ClientColors.c_PhoneBtnCmdFore;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.btnAbort = new lanvariaButtonImage();
			this.btnHookup = new lanvariaButtonImage();
			this.SuspendLayout();
			// 
			// btnAbort
			// 
			this.btnAbort.BackColor2 = Color.FromArgb(250, 240, 220);
			this.btnAbort.BackColor3 = Color.FromArgb(230, 220, 200);
			this.btnAbort.BorderColor = Color.FromArgb(152, 192, 109);
			this.btnAbort.ColorGroup = EColorGroup.Default;
			this.btnAbort.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAbort.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
			this.btnAbort.Image = null;
			this.btnAbort.Location = new System.Drawing.Point(120, 104);
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.ResourceImage = "";
			this.btnAbort.ResourceImageHeight = 0;
			this.btnAbort.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			this.btnAbort.ResourceImageWidth = 0;
			this.btnAbort.Size = new System.Drawing.Size(78, 24);
			this.btnAbort.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAbort.TabIndex = 2;
			this.btnAbort.Text = "#Отменить";
			this.btnAbort.UseColorGroup = false;
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// btnHookup
			// 
			this.btnHookup.BackColor2 = Color.FromArgb(250, 240, 220);
			this.btnHookup.BackColor3 = Color.FromArgb(230, 220, 200);
			this.btnHookup.BorderColor = Color.FromArgb(152, 192, 109);
			this.btnHookup.ColorGroup = EColorGroup.Default;
			this.btnHookup.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnHookup.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
			this.btnHookup.Image = null;
			this.btnHookup.Location = new System.Drawing.Point(32, 104);
			this.btnHookup.Name = "btnHookup";
			this.btnHookup.ResourceImage = "";
			this.btnHookup.ResourceImageHeight = 0;
			this.btnHookup.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			this.btnHookup.ResourceImageWidth = 0;
			this.btnHookup.Size = new System.Drawing.Size(78, 24);
			this.btnHookup.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnHookup.TabIndex = 1;
			this.btnHookup.Text = "#Поднять";
			this.btnHookup.UseColorGroup = false;
			this.btnHookup.Click += new System.EventHandler(this.btnHookup_Click);
			// 
			// Autocall
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnAbort);
			this.Controls.Add(this.btnHookup);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel, (byte)(204)); 
			this.Name = "Autocall";
			this.Size = new System.Drawing.Size(232, 136);
			this.SizeChanged += new System.EventHandler(this.Autocall_SizeChanged);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Autocall_Paint);
			this.ResumeLayout(false);
		}
		#endregion

		#region Custom
		/// <summary>
		/// Выставить язык, согласно текущему языку
		/// </summary>
		private void SetLanguage() {
			btnAbort.Text = Lang.Get(m_LangPref + "btncancel", "Отменить");
			btnHookup.Text = Lang.Get(m_LangPref + "btnhookup", "Поднять");
			m_TxtHeader = Lang.Get(m_LangPref + "header", "Идет автодозвон");
		}

		/// <summary>
		/// Any argument equal to Color.Empty leaves that property as it is, and each other button
		/// color is applied to both buttons alike.
		/// </summary>
		public void SetColors(Color back, Color bcborder, Color bcfore, Color bcb1, Color bcb2, Color bcb3) {
			if(back != Color.Empty) this.BackColor = back;
			if(bcb1 != Color.Empty) {
				btnAbort.BackColor = btnHookup.BackColor = bcb1;
			}
			if(bcb2 != Color.Empty) {
				btnAbort.BackColor2 = btnHookup.BackColor2 = bcb2;
			}
			if(bcb3 != Color.Empty) {
				btnAbort.BackColor3 = btnHookup.BackColor3 = bcb3;
			}
			if(bcborder != Color.Empty) {
				btnAbort.BorderColor = btnHookup.BorderColor = bcborder;
			}
			if(bcfore != Color.Empty) {
				btnAbort.ForeColor = btnHookup.ForeColor = bcfore;
			}
		}

		public CAbonentInfo Caller {
			get { return m_Caller; }
			set {
				m_Caller = value;
				// Refresh repaints at once, so the new caller's text shows without waiting for the
				// next paint.
				this.Refresh();
			}
		}

		public bool IsHeadset { get { return m_IsHeadset; } }
		public bool IsLocalDevice { get { return m_IsLocalDevice; } }

		public void SetupProperties(bool isheadset, bool islocaldevice, bool isholdstate) {
			m_IsHeadset = isheadset;
			m_IsLocalDevice = islocaldevice;
			m_IsHoldState = isholdstate;
			// On a thread running a message loop the layout is done directly. Otherwise it is
			// queued to the parent control through BeginInvoke, and it is skipped when that
			// control has no handle yet.
			if(Application.MessageLoop) {
				ResizeButtons();
			} else {
				if(ClientStatic.GetParentCtrl(this).IsHandleCreated)
					ClientStatic.GetParentCtrl(this).BeginInvoke(new MethodInvoker(ResizeButtons));
			}
		}

		public enum ECmdButtons { Abort = 1, Hookup = 2 };
		/// <summary>
		/// Backing delegate for OnButtonClicked; the custom accessors combine handlers into it and
		/// remove them, and it stays null when none are attached.
		/// </summary>
		AutocallButtonPressedInvoker aw;
		public event AutocallButtonPressedInvoker OnButtonClicked {
			add { aw = (AutocallButtonPressedInvoker)Delegate.Combine(aw, value); }
			remove { aw = (AutocallButtonPressedInvoker)Delegate.Remove(aw, value); }
		}

		private void Autocall_Paint(object sender, PaintEventArgs e) {
			try {
				Brush b = new SolidBrush(BackColor);
				e.Graphics.FillRectangle(b, e.ClipRectangle);
				b.Dispose();
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

				string TextInfo = m_TxtHeader;
				// Text lines are laid from the bottom up: h starts 20 above the buttons (104 - 20
				// = 84 with the designer layout), and each drawn line lowers it by its font size
				// plus a gap, so the next line sits above.
				int h = btnHookup.Top - 20;
				int pad = 5;
				if(m_Caller != null) {
					// The name line is skipped when it is empty or equal to the number, so the
					// number is never shown twice.
					if(m_Caller.callername != "" && m_Caller.callername != m_Caller.callerid) {
						int fs = PhoneVisualControl.SizeCallingInfo;
						Font fnt = CGraphic.GetFontInPixel(fs);
						Rectangle rect = new Rectangle(8, h - fs, Width - 16, fs + pad);
						e.Graphics.DrawString(m_Caller.callername, fnt, Brushes.Black, rect, ClientStatic.SF_CenterCenter_dots);
						h -= fs + 4;
						fnt.Dispose();
					}
					if(m_Caller.callerid != "") {
						int fs = PhoneVisualControl.SizeCallingNumber;
						Font fnt = CGraphic.GetFontInPixel(fs, FontStyle.Bold);
						Rectangle rect = new Rectangle(8, h - fs, Width - 16, fs + pad);
						e.Graphics.DrawString(m_Caller.callerid, fnt, Brushes.Black, rect, ClientStatic.SF_CenterCenter_dots);
						h -= fs + 8;
						fnt.Dispose();
					}
				}
				// The header is drawn last, so it ends up topmost, above the name and number.
				if(TextInfo != "") {
					int fs = PhoneVisualControl.SizeCallingInfo;
					Font fnt = CGraphic.GetFontInPixel(fs);
					Rectangle rect = new Rectangle(8, h - fs, Width - 16, fs + pad);
					e.Graphics.DrawString(TextInfo, fnt, Brushes.Gray, rect, ClientStatic.SF_CenterCenter_dots);
					h -= fs + 8;
					fnt.Dispose();
				}
			} catch(Exception ex) { ClientStatic.Log(ex); }
		}

		private void Autocall_SizeChanged(object sender, EventArgs e) {
			ResizeButtons();
		}
		/// <summary>
		/// Both branches use 88-pixel buttons when they fit with an 8-pixel margin on each side,
		/// and otherwise stretch the buttons to fill the width.
		/// </summary>
		private void ResizeButtons() {
			this.SuspendLayout();
			int pad = 12;
			int min = 88;
			if(m_IsHeadset) {
				btnHookup.Visible = true;
				if(Width > 8 + min * 2 + pad + 8) {
					btnHookup.Width = min;
					btnAbort.Width = min;
					// Centers the pair: at Width 232 the pair spans 2*88+12 = 188, so Hookup sits
					// at 22 and Abort at 22+88+12 = 122.
					btnHookup.Left = (Width - (min * 2 + pad)) / 2;
					btnAbort.Left = btnHookup.Right + pad;
				} else {
					// Narrow case: at Width 200 each button gets (200-8-16)/2 = 88, with Hookup at
					// 8 and Abort at 8+88+8 = 104.
					btnHookup.Width = btnAbort.Width = (Width - 8 - 16) / 2;
					btnHookup.Left = 8;
					btnAbort.Left = btnHookup.Right + 8;
				}
			} else {
				btnHookup.Visible = false;
				// Without a headset only Abort remains, centered: at Width 232 it sits at
				// (232-88)/2 = 72.
				if(Width > 8 + min + 8) {
					btnAbort.Width = min;
					btnAbort.Left = (Width - min) / 2;
				} else {
					btnAbort.Width = Width - 16;
					btnAbort.Left = 8;
				}
			}
			this.ResumeLayout();
		}
		private void btnHookup_Click(object sender, EventArgs e) {
			// Handlers receive which button was pressed; with no subscriber the click does
			// nothing.
			if(aw != null) aw(ECmdButtons.Hookup);
		}
		private void btnAbort_Click(object sender, EventArgs e) {
			if(aw != null) aw(ECmdButtons.Abort);
		}
		#endregion
	}
}
