/*
 * Shows an overview window of a whole scheme picture with a black frame marking the visible
 * viewport, which the user drags by moving the mouse. Before the window loads, the caller must
 * fill SchemeBitmap, VisWidth, VisHeight and the starting OffsetX and OffsetY. Load confines the
 * cursor and centres it on the frame. Each mouse move recomputes the offsets and redraws the frame
 * into TempBitmap, and releasing the button closes the window, leaving the last offsets in the
 * public fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PictureBoxMovingForm = galriTra.Controls.PictureBoxMovingForm;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Management.ScriptRedactors
{
	public class SchemeForm : Form
	{
		private PictureBox Scheme;
		/// <summary>
		/// Full scheme image supplied by the caller; it is redrawn unchanged under the frame on
		/// every update.
		/// </summary>
		public Bitmap SchemeBitmap;
		/// <summary>
		/// Off-screen buffer of the same size as SchemeBitmap, created in Load, where the picture
		/// and frame are drawn before being copied to the screen.
		/// </summary>
		public Bitmap TempBitmap;
		Pen RectPen;
		/// <summary>
		/// Viewport frame size in picture pixels; half of each value is the margin kept between the
		/// cursor and the picture edges.
		/// </summary>
		public int VisWidth;
		public int VisHeight;
		/// <summary>
		/// Top-left corner of the viewport frame within the picture.
		/// </summary>
		public int OffsetX;
		public int OffsetY;
		// The cursor's clip (client coordinates), set in Load.
		private Rectangle m_Clip;
		
		private PictureBoxMovingForm HeaderBox;
		private System.ComponentModel.Container components = null;
        private string m_LangPref = "cli.modules.admin.scripts.forms.scheme.";

		public SchemeForm()
		{
			AutoScaleMode = AutoScaleMode.None;
			InitializeComponent();
            SetLanguage();

			RectPen = new Pen(Color.Black, 1);
			HeaderBox.BackColor = ClientColors.c_HeaderBack;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if (RectPen != null)
					RectPen.Dispose();

			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Scheme = new System.Windows.Forms.PictureBox();
			this.HeaderBox = new galriTra.Controls.PictureBoxMovingForm();
			this.SuspendLayout();
			// 
			// Scheme
			// 
			this.Scheme.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Scheme.Location = new System.Drawing.Point(0, 24);
			this.Scheme.Name = "Scheme";
			this.Scheme.Size = new System.Drawing.Size(218, 136);
			this.Scheme.TabIndex = 0;
			this.Scheme.TabStop = false;
			this.Scheme.Paint += new System.Windows.Forms.PaintEventHandler(this.Scheme_Paint);
			this.Scheme.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Scheme_MouseUp);
			this.Scheme.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Scheme_MouseMove);
			// 
			// HeaderBox
			// 
			this.HeaderBox.CanDragForm = true;
			this.HeaderBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.HeaderBox.Location = new System.Drawing.Point(0, 0);
			this.HeaderBox.Name = "HeaderBox";
			this.HeaderBox.Size = new System.Drawing.Size(218, 24);
			this.HeaderBox.TabIndex = 1;
			this.HeaderBox.TabStop = false;
			this.HeaderBox.Paint += new System.Windows.Forms.PaintEventHandler(this.HeaderBox_Paint);
			// 
			// SchemeForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(218, 160);
			this.ControlBox = false;
			this.Controls.Add(this.Scheme);
			this.Controls.Add(this.HeaderBox);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "SchemeForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.Load += new System.EventHandler(this.SchemeForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

        #region SetLanguage
        private void SetLanguage()
        {
        }
        #endregion
		private void Scheme_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Ends the session by dropping both bitmaps and closing the dialog (under Mono only a close,
			// not a hide, enables the owner windows again).
			SchemeBitmap = null;
			TempBitmap.Dispose();
			this.Close();
		}
		private void SchemeForm_Load(object sender, System.EventArgs e)
		{
			// The clip holds the allowed positions of the frame's centre, so the whole frame stays
			// inside the picture. For example, with a 218x136 picture and a 60x40 viewport, the
			// clip is (30, 20, 158, 96).
			Rectangle clip = new Rectangle(VisWidth / 2, VisHeight / 2, Scheme.ClientRectangle.Width - VisWidth, Scheme.ClientRectangle.Height - VisHeight);
			// When the viewport is larger than the picture the width or height would be zero or
			// negative, so it is raised to 1 and the centre is fixed on that axis.
			if (clip.Width < 1)
				clip.Width = 1;
			if (clip.Height < 1)
				clip.Height = 1;

			m_Clip = clip;
			Cursor.Clip = Scheme.RectangleToScreen(clip);
			Cursor.Position = Scheme.PointToScreen(new Point(OffsetX + VisWidth / 2, OffsetY + VisHeight / 2));
			// Requires SchemeBitmap to be set before the window loads.
			TempBitmap = new Bitmap(SchemeBitmap.Width, SchemeBitmap.Height, PixelFormat.Format32bppRgb);
		}
		private void Scheme_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(TempBitmap);
			g.DrawImageUnscaled(SchemeBitmap, 0, 0, SchemeBitmap.Width, SchemeBitmap.Height);

			g.DrawRectangle(RectPen, OffsetX, OffsetY, VisWidth, VisHeight);
			e.Graphics.DrawImageUnscaled(TempBitmap, 0, 0, TempBitmap.Width, TempBitmap.Height);
			g.Dispose();
		}

		private void Scheme_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Offsets give the frame's top-left corner, centred on the cursor. The cursor is kept within
			// its clip as Windows keeps it (Mono's Cursor.Clip does nothing).
			OffsetX = Math.Max(m_Clip.Left, Math.Min(e.X, m_Clip.Right - 1)) - VisWidth / 2;
			OffsetY = Math.Max(m_Clip.Top, Math.Min(e.Y, m_Clip.Bottom - 1)) - VisHeight / 2;
			Graphics g = Graphics.FromImage(TempBitmap);
			g.DrawImageUnscaled(SchemeBitmap, 0, 0, SchemeBitmap.Width, SchemeBitmap.Height);
			g.DrawRectangle(RectPen, OffsetX, OffsetY, VisWidth, VisHeight);
			g.Dispose();

			// Draws straight onto the control's window instead of invalidating it, so the frame
			// follows the mouse without waiting for a Paint message.
			g = Graphics.FromHwnd(Scheme.Handle);
			g.DrawImageUnscaled(TempBitmap, 0, 0, TempBitmap.Width, TempBitmap.Height);

			g.Dispose();
		}

		private void HeaderBox_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			Font font = CGraphic.GetFont(8);

			string caption = " " + Lang.Get(m_LangPref + "header", "Обзор");
			// The caption is cut to fit the header width minus 30 pixels.
			string agentstr = TextFunctions.GetTextInWidth(e.Graphics, caption, Font, HeaderBox.Width - 30);

			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Near;
			format.LineAlignment = StringAlignment.Center;
            e.Graphics.DrawString(agentstr, font, Brushes.White, HeaderBox.ClientRectangle, format);
			format.Dispose();
			font.Dispose();
		}
		/// <summary>
		/// Resizes the window so that the picture area becomes width by height. The current gap
		/// between the window and picture sizes, taken up by the header and border, is added back
		/// on.
		/// </summary>
		public void SetSize(int width, int height)
		{
			int HDiff = this.Width - Scheme.Width;
			int VDiff = this.Height - Scheme.Height;
			this.Size = new Size(width + HDiff, height + VDiff);
		}
	}
}
