/*
 * A borderless form that the user can resize by dragging its edges. FormPanelMain is inset by
 * BorderWidth, which exposes a strip of the form itself around it. OnMouseMove uses GetDirection
 * to map the pointer in that strip to a Win32 hit-test code and sets a matching cursor. When the
 * left button is held, it hands the drag to Windows by sending WM_NCLBUTTONDOWN (0xA1) with that
 * code, so the system runs its native sizing loop.
 */
using System;

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using galriTra;

namespace galriTra.Controls
{
	/// <summary>
	/// Form, которую можно шире делать
	/// </summary>
	public class lanvariaResizableForm : lanvariaForm
	{
		//
		// размеры рамок
		//
		protected int m_BorderWidth = 3;
		/// <summary>
		/// Within this distance of a corner along any edge, the drag resizes diagonally instead of
		/// along one side.
		/// </summary>
		protected int m_CornerSize = 12;

		protected bool m_CanResize = true;

		/*
		 * 
		 *       topleft      top      topright
		 * 
		 *            +---------------+
		 *            !               !
		 *      left  !               !  right
		 *            !               !
		 *            +---------------+
		 * 
		 *      bottomleft    bottom   bottomright
		 * 
		 * */
		private const uint HTLEFT = 10;
		/// <summary>
		/// These values are the Win32 hit-test codes, which Windows reads from the wParam of the
		/// message sent in OnMouseMove.
		/// </summary>
		private const uint HTRIGHT = 11;
		private const uint HTTOP = 12;
		private const uint HTTOPLEFT = 13;
		private const uint HTTOPRIGHT = 14;
		private const uint HTBOTTOM = 15;
		private const uint HTBOTTOMLEFT = 16;
		private const uint HTBOTTOMRIGHT = 17;

		[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
		private static extern uint SendMessage(IntPtr handle, uint uMsg, uint wParam, uint lParam);

		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();

		public int BorderWidth
		{
			get
			{
				return m_BorderWidth;
			}
			set
			{
				// The setter dereferences FormPanelMain, so it can only run after
				// InitializeComponent. With a width of 584 and a border of 3, the panel sits at
				// (3,3) with a width of 578.
				m_BorderWidth = value;

				FormPanelMain.Left = m_BorderWidth;
				FormPanelMain.Top = m_BorderWidth;

				FormPanelMain.Width = this.Width - m_BorderWidth * 2;
				FormPanelMain.Height = this.Height - m_BorderWidth * 2;
			}
		}

		public int CornerSize
		{
			get
			{
				return m_CornerSize;
			}
			set
			{
				m_CornerSize = value;
			}
		}

		/// <summary>
		/// можно изменить размер мышью или нет
		/// </summary>
		public bool CanResize
		{
			get
			{
				return m_CanResize;
			}
			set
			{
				m_CanResize = value;
			}
		}

		private System.ComponentModel.Container components;

		protected System.Windows.Forms.Panel FormPanelMain;

		/// <summary>
		/// конструктор
		/// </summary>
		public lanvariaResizableForm()
		{
			InitializeComponent();
			// This overrides the designer's (4,4) placement, and it must follow
			// InitializeComponent because the setter uses FormPanelMain.
			this.BorderWidth = 3;

			this.Icon = CGraphic.GetAppIcon();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Методы для изменения размера формы за края


		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(lanvariaResizableForm));
			this.FormPanelMain = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.FormPanelMain.BackColor = System.Drawing.Color.White;
			this.FormPanelMain.Location = new System.Drawing.Point(4, 4);
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(576, 390);
			this.FormPanelMain.TabIndex = 0;
			// 
			// lanvariaResizableForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Gainsboro;
			this.ClientSize = new System.Drawing.Size(584, 398);
			this.Controls.Add(this.FormPanelMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "lanvariaResizableForm";
			this.Text = "lanvariaResizableForm";
			this.MouseEnter += new System.EventHandler(this.lanvariaResizableForm_MouseEnter);
			this.MouseLeave += new System.EventHandler(this.lanvariaResizableForm_MouseLeave);
			this.ResumeLayout(false);

		}

		private uint GetDirection(MouseEventArgs e)
		{
			// The right and left strips are checked before the top and bottom ones, so in a corner
			// the side strip decides. With Width 584, border 3 and CornerSize 12, X 582 and Y 5
			// give HTTOPRIGHT. Inside all four strips the method returns 0.
			if(e.X > Width - m_BorderWidth)
			{
				if(e.Y < m_CornerSize)
					return HTTOPRIGHT;
				if(e.Y > Height - m_CornerSize)
					return HTBOTTOMRIGHT;
				return HTRIGHT;
			}

			if(e.X < m_BorderWidth)
			{
				if(e.Y < m_CornerSize)
					return HTTOPLEFT;
				if(e.Y > Height - m_CornerSize)
					return HTBOTTOMLEFT;
				return HTLEFT;
			}

			if(e.Y < m_BorderWidth)
			{
				if(e.X < m_CornerSize)
					return HTTOPLEFT;
				if(e.X > Width - m_CornerSize)
					return HTTOPRIGHT;
				return HTTOP;
			}

			if(e.Y > Height-m_BorderWidth)
			{
				if(e.X < m_CornerSize)
					return HTBOTTOMLEFT;
				if(e.X > Width - m_CornerSize)
					return HTBOTTOMRIGHT;
				return HTBOTTOM;
			}

			return 0;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// This early return also skips base.OnMouseMove, so MouseMove subscribers receive
			// nothing while CanResize is false.
			if(!m_CanResize)
				return;

			uint dir = GetDirection(e);
			switch(dir)
			{
				case HTLEFT: case HTRIGHT:
					galriTra.ClientStatic.CursorSetToControl(Cursors.SizeWE, this);
					break;
				case HTTOP: case HTBOTTOM:
					galriTra.ClientStatic.CursorSetToControl(Cursors.SizeNS, this);
					break;
				case HTTOPRIGHT: case HTBOTTOMLEFT:
					galriTra.ClientStatic.CursorSetToControl(Cursors.SizeNESW, this);
					break;
				case HTTOPLEFT: case HTBOTTOMRIGHT:
					galriTra.ClientStatic.CursorSetToControl(Cursors.SizeNWSE, this);
					break;
			}

			if((e.Button & MouseButtons.Left) != 0)
			{
				// A code of 0 matched no cursor case above, and here it means no drag is started.
				if(dir == 0) return;
				// The mouse capture is released first so that the system's sizing loop started by
				// the sent message can take the mouse.
				this.Capture = false;
				ReleaseCapture();
				SendMessage(Handle, 0xA1, dir, 0);
			}

			base.OnMouseMove(e);
		}
		#endregion

		private void lanvariaResizableForm_MouseEnter(object sender, System.EventArgs e)
		{
		}

		private void lanvariaResizableForm_MouseLeave(object sender, System.EventArgs e)
		{
			// This resets the cursor that OnMouseMove set while the pointer was over the border
			// strip.
			galriTra.ClientStatic.CursorClearToControl(this);
		}
	}
}//end of namespace
