/*
 * Shows a message explaining why the phone cannot be used, chosen from an EReasons value and drawn
 * as text over the control's background. Setting Reason looks up the localized message for that
 * value and repaints at once. For TaskReserved it first fetches the reserved task's name and fills
 * it into the message. SetColors changes only the background.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using lanvaria;
using lanvaria.Objects;

namespace galriTra.Controls.PhoneSubcontrols {
	using Lang = lanvaria.Objects.Lang;

	public class Blocked : UserControl {
		/// <summary>
		///  Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private bool m_IsHeadset = false;
		private bool m_IsLocalDevice = false;
		private bool m_IsHoldState = false;

		/// <summary>
		/// Undefined has no case in the Reason setter, so the message stays whatever it was before;
		/// it starts empty, and then nothing is drawn.
		/// </summary>
		private EReasons m_Reason = EReasons.Undefined;
		private string m_LangPref = "cli.modules.phone.blocked.";
		private string m_ReasonText = "";
		private string m_ExtraString = "";

		public Blocked() 
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Opaque with AllPaintingInWmPaint skips background erasing, so Blocked_Paint fills
			// the clip area itself.
			this.SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			SetLanguage();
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
			this.SuspendLayout();
			// 
			// Blocked
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel, (byte)(204)); 
			this.Name = "Blocked";
			this.Size = new System.Drawing.Size(232, 136);
			this.SizeChanged += new System.EventHandler(this.Blocked_SizeChanged);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Blocked_Paint);
			this.ResumeLayout(false);
		}
		#endregion

		#region Custom
		private void SetLanguage() {
		}

		/// <summary>
		/// Color.Empty leaves the current background unchanged.
		/// </summary>
		public void SetColors(Color back) {
			if(back != Color.Empty) this.BackColor = back;
		}

		public bool IsHeadset { get { return m_IsHeadset; } }
		public bool IsLocalDevice { get { return m_IsLocalDevice; } }

		public void SetupProperties(bool isheadset, bool islocaldevice, bool isholdstate) {
			m_IsHeadset = isheadset;
			m_IsLocalDevice = islocaldevice;
			m_IsHoldState = isholdstate;
			// On a thread running a message loop ResizeButtons is called directly. Otherwise it is
			// queued to the parent control, and only when that control's handle exists.
			if(Application.MessageLoop) {
				ResizeButtons();
			} else {
				if(ClientStatic.GetParentCtrl(this).IsHandleCreated)
					ClientStatic.GetParentCtrl(this).BeginInvoke(new MethodInvoker(ResizeButtons));
			}
		}

		/// <summary>
		/// Setting Reason to TaskReserved overwrites this value with the reserved task name.
		/// </summary>
		public string ExtraString { get { return m_ExtraString; } set { m_ExtraString = value; } }
		public EReasons Reason {
			get { return m_Reason; }
			set {
				m_Reason = value;
				switch(m_Reason) {
					case EReasons.TaskReserved:
						// The fetched task name is kept in ExtraString. A non-null name fills the
						// {0} placeholder, and a null name falls back to the message without a
						// name.
						m_ExtraString = ClientStatic.CP.User_GetReservedTaskName();
						m_ReasonText = Lang.Get(m_LangPref + "reservedtaskname", "Вы зарезервированы на выполнение задачи «{0}»");
						if(m_ExtraString != null)
							m_ReasonText = String.Format(m_ReasonText, m_ExtraString);
						else
							m_ReasonText = Lang.Get(m_LangPref + "reservedtask", "Вы зарезервированы на выполнение задачи");
						break;
					case EReasons.Off:
						m_ReasonText = Lang.Get(m_LangPref + "off", "Состояние «Нет на месте».\nСмените состояние вручную.");
						break;
					case EReasons.Busy:
						m_ReasonText = Lang.Get(m_LangPref + "busy", "Состояние «Занят».\nДоступ к пользованию телефоном ограничен.");
						break;
					case EReasons.Disconnected:
						m_ReasonText = Lang.Get(m_LangPref + "disconnected", "Вы отключены от системы.\nДоступ к пользованию телефоном невозможен.");
						break;
					case EReasons.Reserved:
						m_ReasonText = Lang.Get(m_LangPref + "reserved", "Вы зарезервированы системой.\nДоступ к пользованию телефоном ограничен.");
						break;
				}
				// Refresh repaints immediately, so the new reason text appears at once.
				this.Refresh();
			}
		}

		public void SecondTick() { }

		public enum EReasons { Undefined = 0, TaskReserved = 1, Busy = 2, Off = 3, Disconnected = 4, Reserved = 5 };
		
		private void Blocked_Paint(object sender, PaintEventArgs e) {
			try {
				Brush b = new SolidBrush(BackColor);
				e.Graphics.FillRectangle(b, e.ClipRectangle);
				b.Dispose();
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

				// The text box keeps an 8-pixel margin at the left, right and top and leaves 32
				// pixels free at the bottom; at the designer size 232x136 it is 216 by 96.
				Rectangle rect = new Rectangle(8, 8, Width - 16, Height - 40);
				if(m_ReasonText != "") {
					int fs = 11;
					Font fnt = CGraphic.GetFontInPixel(fs);
					// Newlines in the messages split them into separate lines inside this box.
					e.Graphics.DrawString(m_ReasonText, fnt, Brushes.Black, rect, ClientStatic.SF_NearCenter);
					fnt.Dispose();
				}
			} catch(Exception ex) { ClientStatic.Log(ex); }
		}

		private void Blocked_SizeChanged(object sender, EventArgs e) {
			ResizeButtons();
		}
		private void ResizeButtons() {
		}
		#endregion
	}
}
