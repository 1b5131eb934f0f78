/*
 * Shows a scheme bitmap in a topmost tool window and lets the user drag a black frame of VisWidth
 * by VisHeight over it with the mouse. Callers set SchemeBitmap, VisWidth, VisHeight and the
 * offsets before the form loads. Load then confines the cursor and centres it on the frame. Each
 * mouse move redraws the bitmap and frame through TempBitmap. Mouse release drops the bitmap and
 * hides the form, leaving the last frame position in OffsetX and OffsetY.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using lanvaria.Objects;

namespace galriTra.Office.Personal
{
	public class SchemeForm : galriTra.Controls.lanvariaForm
	{
		private PictureBox Scheme;
		private galriTra.Controls.PictureBoxMovingForm HeaderBox;


		public Bitmap SchemeBitmap = null;
		public Bitmap TempBitmap = null;
		/// <summary>
		/// Frame size in scheme pixels; OffsetX and OffsetY hold the frame's top-left corner.
		/// </summary>
		public int VisWidth = 0;
		public int VisHeight = 0;
		public int OffsetX = 0;
		public int OffsetY = 0;

		Pen RectPen = null;

		private System.ComponentModel.Container components = null;

		public SchemeForm()
		{
			InitializeComponent();	
			RectPen = new Pen(Color.Black, 1);
            this.HeaderBox.BackColor = ClientColors.c_HeaderBack;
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
				if( RectPen != null)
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
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "SchemeForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.Load += new System.EventHandler(this.SchemeForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void Scheme_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			SchemeBitmap= null;
			// TempBitmap is created in Load, so releasing before Load has run would fail here.
			TempBitmap.Dispose();
			this.Hide();
		}

		private void SchemeForm_Load(object sender, System.EventArgs e)
		{
			// The cursor marks the frame's centre, so it is kept half a frame from each edge. For
			// a 218x136 area and a 60x40 frame this gives (30,20,158,96), and the frame stays
			// fully inside.
			Rectangle rect = new Rectangle(VisWidth / 2, VisHeight/2,Scheme.ClientRectangle.Width-VisWidth,Scheme.ClientRectangle.Height-VisHeight);
			// A frame as large as the area would give a zero or negative rectangle, so at least
			// one pixel is kept.
			if(rect.Width<1)
				rect.Width = 1;
			if(rect.Height<1)
				rect.Height=1;

			Cursor.Clip = Scheme.RectangleToScreen(rect);
			Cursor.Position= Scheme.PointToScreen(new Point(OffsetX+VisWidth/2,OffsetY+VisHeight/2));
			TempBitmap = new Bitmap(this.SchemeBitmap.Width,this.SchemeBitmap.Height,System.Drawing.Imaging.PixelFormat.Format32bppRgb);
		}

		private void Scheme_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// The scheme and frame are drawn into TempBitmap first, then copied to the screen in
			// one call.
			Graphics g = Graphics.FromImage(TempBitmap);
			g.DrawImageUnscaled(SchemeBitmap,0,0,SchemeBitmap.Width,SchemeBitmap.Height);
			g.DrawRectangle(RectPen,OffsetX,OffsetY,VisWidth,VisHeight);
			e.Graphics.DrawImageUnscaled(TempBitmap,0,0,TempBitmap.Width,TempBitmap.Height);
			g.Dispose();
		}

		private void Scheme_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Centres the frame on the cursor.
			OffsetX = e.X - VisWidth/2;
			OffsetY = e.Y - VisHeight/2;
			Graphics g = Graphics.FromImage(TempBitmap);
			g.DrawImageUnscaled(SchemeBitmap,0,0,SchemeBitmap.Width,SchemeBitmap.Height);
			g.DrawRectangle(RectPen,OffsetX,OffsetY,VisWidth,VisHeight);
			g.Dispose();
            // Draws straight onto the control's window instead of waiting for a Paint event.
            g = Graphics.FromHwnd(this.Scheme.Handle);
            g.DrawImageUnscaled(TempBitmap, 0, 0, TempBitmap.Width, TempBitmap.Height);
			g.Dispose();
		}

        private void HeaderBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = galriTra.Controls.CGraphic.TextRenderingHint;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Font OFont = galriTra.Controls.CGraphic.GetFont(8);
            string OText = Lang.Get("cli.modules.office.personal.browse", " Обзор");
            // Leaves 30 pixels of header width spare.
            OText = TextFunctions.GetTextInWidth(e.Graphics, OText, this.Font, this.HeaderBox.Width - 30); 
            StringFormat OFormat = new StringFormat();
            OFormat.Alignment = StringAlignment.Near; OFormat.LineAlignment = StringAlignment.Center;
            e.Graphics.DrawString(OText, OFont, Brushes.White, this.HeaderBox.ClientRectangle, OFormat);
            OFormat.Dispose(); OFont.Dispose(); 
        }
		
		public void SetSize(int width, int height)
		{
			// wl and hl are the form's border and header sizes, so the picture box ends up exactly
			// width by height.
			int wl = this.Width - this.Scheme.Width;
			int hl = this.Height - this.Scheme.Height;
			this.Size = new Size(width+wl, height+hl);
		}
	}
}
