/*
 * Draws a tilted, pseudo-3D pie chart with leader-line labels, a caption and a legend into an
 * offscreen bitmap, and shows it through a docked picture box that copies from that bitmap when
 * painting. CreateGDI sizes the bitmap to the picture box, RedrawPicture paints everything into
 * it, and both resizing and RefreshControl dispose, rebuild and redraw. Property setters only
 * store values, so callers call RefreshControl afterwards. A click is resolved by reading the
 * bitmap pixel colour and looking it up in two colour tables filled while drawing, searching
 * nearby pixels in a spiral when the exact pixel misses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using lanvaria;

namespace galriTra.Controls
{
	/// <summary>
	/// Hosts a single picture box; all drawing state lives in the fields below and is rebuilt as a
	/// unit by DisposeGDI and CreateGDI.
	/// </summary>
	public class lanvariaCircleDiagramm : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Orders items by Value so the label pass can place labels for larger slices first.
        /// </summary>
        private CDiagrammSortClass m_ItemComparer = new CDiagrammSortClass();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first because CreateGDI reads the picture box size, and the
		/// colour tables must exist before any redraw clears them.
		/// </summary>
		public lanvariaCircleDiagramm()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);
            FontText = this.Font;
            FontTextTitle = this.Font;
			this.m_Items = new lanvariaCircleDiagrammItemCollection();

			this.coloritems1 = new Hashtable();
			this.coloritems2 = new Hashtable();

			// Allocates the bitmap at the picture box's initial client size; nothing is drawn
			// until a resize or RefreshControl.
			this.CreateGDI();
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.PBox = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // PBox
            // 
            this.PBox.BackColor = System.Drawing.Color.Transparent;
            this.PBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PBox.Location = new System.Drawing.Point(0, 0);
            this.PBox.Name = "PBox";
            this.PBox.Size = new System.Drawing.Size(248, 208);
            this.PBox.TabIndex = 0;
            this.PBox.TabStop = false;
            this.PBox.Resize += new System.EventHandler(this.PBox_Resize);
            this.PBox.Paint += new System.Windows.Forms.PaintEventHandler(this.PBox_Paint);
            this.PBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PBox_MouseUp);
            this.PBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PBox_MouseMove);
            this.PBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PBox_MouseDown);
            // 
            // lanvariaCircleDiagramm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.PBox);
            this.Name = "lanvariaCircleDiagramm";
            this.Size = new System.Drawing.Size(248, 208);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
                    components.Dispose();
				// Empties and drops the item collection before the GDI objects are released.
				if (this.m_Items != null) this.m_Items.Clear();
				this.m_Items = null;

				this.DisposeGDI();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Degrees clockwise from the top; drawing starts at StartAngle-90 in GDI+ angles, where 0
		/// is at three o'clock, so the default 20 starts the first slice at -70.
		/// </summary>
		private float m_StartAngle=20;
		public float StartAngle
		{
			set { m_StartAngle = value; }
			get { return m_StartAngle; }
		}

		/// <summary>
		/// Also used for m_PenMain and as the frame colour whenever ColorBorder is Black.
		/// </summary>
		private Color m_ColorMain = Color.FromArgb(175,206,143);
		public Color ColorMain
		{
			set { m_ColorMain = value; }
			get { return m_ColorMain; }
		}

		private Color m_ColorBoxBorder = Color.DarkGray;
		public Color ColorBoxBorder
		{
			set { m_ColorBoxBorder = value; }
			get { return m_ColorBoxBorder; }
		}

		/// <summary>
		/// The frame is skipped when this is White or Empty.
		/// </summary>
		private Color m_ColorBorder = Color.Black;
		public Color ColorBorder
		{
			set { m_ColorBorder = value; }
			get { return m_ColorBorder; }
		}

		private Color m_ColorText = Color.Gray;
		public Color ColorText
		{
			set { m_ColorText = value; }
			get { return m_ColorText; }
		}

		private lanvariaCircleDiagrammItemCollection m_Items;
		public lanvariaCircleDiagrammItemCollection Items
		{
			set { m_Items = value; }
			get { return m_Items; }
		}

        private Font m_FontText;
        public Font FontText
		{
            get
            {
                // A null font falls back to the control font, so this getter never returns null
                // while Font is set.
                if (this.m_FontText == null) return this.Font;
                return this.m_FontText;
            }
            set { this.m_FontText = value; }
		}

        private Font m_FontTextTitle;
        public Font FontTextTitle
		{
            get
            {
                if (this.m_FontTextTitle == null) return this.Font;
                return this.m_FontTextTitle;
            }
            set { this.m_FontTextTitle = value; }
		}

		/// <summary>
		/// Tilt in degrees, clamped to 0..89. The ellipse height is width*sin(90-Z) and the side
		/// band thickness scales with sin(Z); the default 55 gives an ellipse about 57% as tall as
		/// wide.
		/// </summary>
		private float m_Z_Angle = 55;
		public float Z_Angle
		{
			set { if (value < 0) value = 0; if (value > 89) value = 89; m_Z_Angle = value; }
			get { return m_Z_Angle; }
		}

		/// <summary>
		/// Side band thickness as a fraction of the pie width, before the tilt factor is applied.
		/// </summary>
		private float m_DiscWidthCoef = 0.06f;
		public float DiscWidthCoef
		{
			set { m_DiscWidthCoef = value; }
			get { return m_DiscWidthCoef; }
		}

        /// <summary>
        /// Fraction of the shorter side of the pie area (control width minus legend, or height)
        /// used as the pie width.
        /// </summary>
        private float m_RadiusCoef = 0.6f;
		public float RadiusCoef
		{
			set { m_RadiusCoef = value; }
			get { return m_RadiusCoef; }
		}

        /// <summary>
        /// When empty and ShowCaption is true, a localised default title is drawn instead.
        /// </summary>
        private string m_CaptionText = "";
        public string CaptionText
        {
            set { this.m_CaptionText = value; }
            get { return this.m_CaptionText; }
        }

        private bool m_ShowPercents = true;
        [System.ComponentModel.DefaultValue(true)]
        public bool ShowPercents
        {
            set { this.m_ShowPercents = value; }
            get { return this.m_ShowPercents; }
        }

		/// <summary>
		/// The returned bitmap is disposed and replaced by every resize or RefreshControl.
		/// </summary>
		public Image Image
		{
			get { return m_Bitmap; }
		}

        private bool m_ShowLegend = true;
        public bool ShowLegend
        {
            set { this.m_ShowLegend = value; }
            get { return this.m_ShowLegend; }
        }

        private bool m_ShowSignatures = true;
        public bool ShowSignatures
        {
            set { this.m_ShowSignatures = value; }
            get { return this.m_ShowSignatures; }
        }

        private bool m_ShowCaption = true;
        public bool ShowCaption
        {
            set { this.m_ShowCaption = value; }
            get { return this.m_ShowCaption; }
        }

		/// <summary>
		/// Event that occurs when the user clicks the left button on the chart
		/// </summary>
        public event ItemSelected_handler OnItemClicked;

        /// <summary>
        /// Raised for a left-button double press over a slice, with the slice item and its index.
        /// </summary>
        public event ItemSelected_handler OnItemDblClicked;

		/// <summary>
		/// Offscreen buffer; m_Width and m_Height hold the size it was created with and bound all
		/// drawing.
		/// </summary>
		private Bitmap m_Bitmap;
		private int m_Width;
		private int m_Height;
		private System.Windows.Forms.PictureBox PBox;

		/// <summary>
		/// Centred format for slice labels; m_sfleft is used for the caption.
		/// </summary>
		private StringFormat m_sf = null;

		private StringFormat m_sfleft = null;

		private Pen m_PenMain;
		private Pen m_PenGray;

		private void CreateGDI()
		{
			m_Width = PBox.ClientRectangle.Width;
			m_Height = PBox.ClientRectangle.Height;
			m_Bitmap = new Bitmap(m_Width,m_Height);
			m_sf = new StringFormat();
			m_sf.Alignment = StringAlignment.Center;

			m_sfleft = new StringFormat();
			m_sfleft.Alignment = StringAlignment.Near;
			
			m_PenMain = new Pen(m_ColorMain);
			m_PenGray = new Pen(Color.Gray);
		}

		private void DisposeGDI()
		{
			if (m_Bitmap!=null)
				m_Bitmap.Dispose();
			m_Bitmap = null;

			if (m_PenMain!=null)
				m_PenMain.Dispose();
			m_PenMain = null;
			
			if (m_PenGray!=null)
				m_PenGray.Dispose();
			m_PenGray = null;
		}

		/// <summary>
		/// Copies only the invalidated clip region from the bitmap, pixel for pixel.
		/// </summary>
		private void PBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawImage(m_Bitmap, e.ClipRectangle, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width, e.ClipRectangle.Height, GraphicsUnit.Pixel);
		}


		/// <summary>
		/// Returns an unnormalised direction for an angle in GDI+ degrees: x is +100, or -100 for
		/// angles in the left half, and y = tan(angle)*x. At 45 this gives (100, 100) and at 135
		/// (-100, 100). At 90 and 270, where tan is undefined, x is 0 and y is 90 or -90.
		/// </summary>
		private void GetCoordinatePointOfAngleLeft0(float angle, out float x, out float y)
		{				 
			float k = (float)Math.Tan(angle*Math.PI/180);
			if (angle==90 || angle==270 || angle == 450 || angle == 630 || angle == -270 || angle == -90)
			{
				x = 0;
				y = 180-angle;
			}
			else
			{
				x = 100;
				if ( (angle>90 && angle<270) || (angle>(90+360) && angle<(270+360)) || (angle>(90-360) && angle<(270-360)) )
					x = -100;
				y = k*x;
			}
		}

		/// <summary>
		/// Scales that direction to the given radius, e.g. 45 degrees at radius 10: length 141.4,
		/// so both x and y are about 7.07.
		/// </summary>
		private void GetCoordinatePointOfAngleAndRadiusLeft0(float angle, float radius, out float x, out float y)
		{				 
			float x2, y2;
			GetCoordinatePointOfAngleLeft0(angle, out x2, out y2);
			float len = (float)Math.Sqrt(x2*x2+y2*y2);
			x = (x2 * radius) / len;
			y = (y2 * radius) / len;
		}

    /// <summary>
    /// coloritems1 maps each slice's face colour, and coloritems2 its darker band colour, to that
    /// slice's CZone. A colour used twice keeps only the later slice.
    /// </summary>
    private Hashtable coloritems1, coloritems2;
    /// <summary>
    /// Paints background, frame, pie, labels, caption and legend into m_Bitmap in that order; any
    /// exception is logged and leaves the bitmap partly drawn.
    /// </summary>
    private void RedrawPicture()
		{
			try
			{
      // Cleared so colours from a previous drawing cannot match a click.
      coloritems1.Clear();
      coloritems2.Clear();
      Graphics g = Graphics.FromImage(m_Bitmap);
      g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
      g.TextRenderingHint = CGraphic.TextRenderingHint;

      g.FillRectangle(Brushes.White, 0, 0, m_Width, m_Height);

      Color cBorder;

      if (m_ColorBorder != Color.White && m_ColorBorder != Color.Empty)
      {
        cBorder = m_ColorBorder;
        if (m_ColorBorder == Color.Black) cBorder = this.m_ColorMain;
        Pen p = new Pen(cBorder);
        g.DrawRectangle(p, 0, 0, m_Width - 1, m_Height - 1);
        p.Dispose();
      }

      int n = m_Items.Count;
      float sum = m_Items.SumValue();

      // Pixels reserved on the right for the legend when it is shown.
      int legendWidth = (m_ShowLegend ? 100 : 0);

      float currentangle=m_StartAngle-90;

      // Determine shortest side so that circle always sized relative to 
      // the control without being out of bounds.
      int idealW = m_Width - legendWidth;
      // Example: a 248x208 control with the legend gives idealW 148, w = 88.8, h = 88.8*sin35 =
      // 50.9 and dw = 88.8*0.06*sin55 = 4.36.
      int idealH = m_Height;
      float idealWH = Math.Min(idealW, idealH);
      float w = idealWH * m_RadiusCoef;
      float addh = (float)Math.Sin((90f - this.m_Z_Angle) * Math.PI 
			/180);
      float h = w * addh;
      float dw = w * this.m_DiscWidthCoef;
      addh = (float)Math.Sin((m_Z_Angle) * Math.PI/180);
			dw = dw * addh;
			// Keeps the flattened height within RadiusCoef of the control height, shrinking w in
			// proportion.
			if (h > (m_Height * m_RadiusCoef)) 
			{
        w = (w * m_Height * m_RadiusCoef) / h; 
				h = m_Height * m_RadiusCoef; 
			}
			

			float width = w;
			// Band thickness in circle units: the later y scaling by h/w shrinks it back, so
			// 4.36*(88.8/50.9) = 7.61 units appear as 4.36 pixels.
			float heigth = dw*(w/h);

			float diam = width / 2;

			// With no items, only a localised message is drawn, about 45% across and centred
			// vertically, and the method returns early.
			if (n==0)
			{
        string txt = lanvaria.Objects.Lang.Get("cli.controls.diagram.noelements", "Нет элементов для отображения");
        Font font = this.FontTextTitle;
        SizeF size = g.MeasureString(txt, font, this.PBox.Width);
        Size s = new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        Rectangle r = new Rectangle(
          (int)Math.Ceiling((this.PBox.Width - s.Width) 
          * 0.45f), (this.PBox.Height - s.Height) / 2, s.Width, s.Height);
        g.DrawString(txt, font, Brushes.DimGray, r);

        g.Dispose();
				return;
			}


			// Widest slice caption measured; this sets the legend width.
			float widthpage=0;

			// The origin moves to the centre of the pie area and y is flattened, so all pie
			// geometry below is drawn as a circle.
			g.TranslateTransform(idealW/2,m_Height/2);
			g.ScaleTransform(1, h/w);

			RectangleF rect = new RectangleF(-width/2, -width/2,  width, width);
			g.DrawArc(m_PenGray, rect, 0, 360);

			// Outline of the lower rim: the bottom half arc shifted down by the band thickness,
			// joined by two vertical edges.
			RectangleF bottomRect = new RectangleF(-width/2, -width/2+heigth,  width, width);
			g.DrawArc(m_PenGray, bottomRect, 0, 180);
			g.DrawLine(m_PenGray, -width/2, 0, -width/2, heigth);
			g.DrawLine(m_PenGray, width/2, 0, width/2, heigth);

			Color[] ColorArr = new Color[]{Color.FromArgb(250,250,135),
										 Color.FromArgb(194,221,146),
										 Color.FromArgb(230,129,122),
										 Color.FromArgb(152,197,225),
										 Color.FromArgb(194,221,102),
										 Color.FromArgb(233,182,197),
										 Color.FromArgb(79,123,182),
										 Color.FromArgb(237,195,92),
										 Color.FromArgb(131,195,105),
										 Color.FromArgb(196,148,179)};

			// Translucent white placed behind label text.
			Brush wb = new SolidBrush(Color.FromArgb(150,Color.White));

      for (int i=0; i < m_Items.Count; i++)
			{
				lanvariaCircleDiagrammItem item = m_Items[i];

				float val = item.Value;
				// Slice sweep in degrees; values 1 and 3 give 90 and 270. When the sum is 0 every
				// slice sweeps the full circle.
				float dangle = (sum == 0) ? 360 : (float)val/sum*360;
        if (item.ColorItem == Color.Empty)
        {
          // Cycles the palette; when the last item would reuse the first colour next to the first
          // slice, it takes the middle entry instead, e.g. with 11 items the 11th gets index 5.
          int itemindex = i % ColorArr.Length;
          if (i == m_Items.Count-1 && itemindex == 0)
            itemindex = ColorArr.Length / 2;
          Color color = ColorArr[itemindex];

          int r = color.R;
          int gg = color.G;
          int b = color.B;
          // Breaks the palette colour into a hue segment m (0..5), a position cc within it, a
          // whiteness maxr taken from min/max, and a darkness ming = 255-max.
          int maxc = Math.Max(r, Math.Max(gg, b));
          int minc = Math.Min(r, Math.Min(gg, b));
          int cc = 0, m = 0;
          if (r == maxc)
          {
            if (gg == minc)
            {
              cc = b;
              m = 0;
            }
            else
            {
              cc = gg;
              m = 5;
            }
          }
          else if (gg == maxc)
          {
            if (r == minc)
            {
              cc = b;
              m = 3;
            }
            else
            {
              cc = r;
              m = 4;
            }
          }
          else if (b == maxc)
          {
            if (r == minc)
            {
              cc = gg;
              m = 2;
            }
            else
            {
              cc = r;
              m = 1;
            }
          }
          int maxr = (int)Math.Round(((float)minc/maxc)*255, 0);
          int ming = 255 - maxc;
          cc = maxc - (int)Math.Round((255f * (maxc - cc)) / (255 - maxr), 0);
          cc = (int)Math.Round((255f * cc) / (255 - ming), 0);

          // Hue position on a 0..1535 wheel, jittered by -30..29 from the clock's milliseconds so
          // automatic colours differ between runs.
          int k = m*256 + (m % 2 == 0 ? cc : (255 - cc));
          k += DateTime.Now.Millisecond % 60 - 30;

          // Example: k = 300 gives segment 1 with offset 44, i.e. pure hue (211, 0, 255) before
          // lightening and darkening.
          m = k / 256;
          int offset = k % 256;

          switch (m)
          {
            case 0:
              r = 255;
              gg = 0;
              b = offset;
              break;
            case 1:
              r = 255 - offset;
              gg = 0;
              b = 255;
              break;
            case 2:
              r = 0;
              gg = offset;
              b = 255;
              break;
            case 3:
              r = 0;
              gg = 255;
              b = 255 - offset;
              break;
            case 4:
              r = offset;
              gg = 255;
              b = 0;
              break;
            case 5:
              r = 255;
              gg = 255 - offset;
              b = 0;
              break;
          }
          // Mixes the pure hue toward white by maxr, then toward black by ming, restoring the
          // original colour's lightness.
          r = (int)Math.Round((255 - r) / 255f * maxr + r, 0);
          gg = (int)Math.Round((255 - gg) / 255f * maxr + gg, 0);
          b = (int)Math.Round((255 - b) / 255f * maxr + b, 0);

          r = (int)Math.Round(r - r / 255f * ming, 0);
          gg = (int)Math.Round(gg - gg / 255f * ming, 0);
          b = (int)Math.Round(b - b / 255f * ming, 0);

          // Stored on the item, so later redraws reuse this colour and skip the jitter.
          item.ColorItem = Color.FromArgb(r, gg, b);
        }

        Color item_c = item.ColorItem;

        SolidBrush sb = new SolidBrush(item_c);
        // Fills the slice on the face and advances currentangle to the slice's end.
        g.FillPie(sb, rect.Left, rect.Top, rect.Width, rect.Height, currentangle, dangle);
        sb.Dispose();
        currentangle += dangle;

        float xx, yy;

        GetCoordinatePointOfAngleAndRadiusLeft0(currentangle, diam, out xx, out yy);

        Color th_c = item.ColorItem;
        // Draws the side band only for slices reaching the front half (0..180, the lower half on
        // screen), for a single item, or for one spanning it.
        if ( (currentangle > 0 && currentangle < 180)
          || (currentangle-dangle > 0 && currentangle-dangle < 180)
          || n == 1 || (currentangle-dangle < (0) && currentangle>(180)))
        {
          if (dw > 0)
          {
            float kk = 0.85f;
            // The band uses 85% of the face colour; a distinct colour also lets clicks on the band
            // be told apart.
            th_c = Color.FromArgb(
              (int)Math.Ceiling((item.ColorItem.R)*kk), 
              (int)Math.Ceiling((item.ColorItem.G)*kk), 
              (int)Math.Ceiling((item.ColorItem.B)*kk));
            Pen p = new Pen(th_c);
            // Builds the band by redrawing the front arc shifted down one unit at a time. Only the
            // first row is anti-aliased, and AntiAlias is restored after the loop.
            for (int k=1; k < heigth; k++)
            {
              if (k != 1) g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
              g.TranslateTransform(0, k);
              float ca1 = Math.Max(currentangle-dangle, 0);
              float ca2 = Math.Min(currentangle, 180) - ca1;
              g.DrawArc(p, rect, ca1, ca2);
              g.TranslateTransform(0, -k);
            }
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            p.Dispose();
          }
        }

				// Registers the slice under both colours for hit-testing.
				CZone z = new CZone(item.ColorItem, th_c, currentangle, currentangle + dangle, item, i);
				this.coloritems1[item.ColorItem] = z;
				this.coloritems2[th_c] = z;

        // сохраняем полный угол для сегмента
        float item_angle = (currentangle-dangle/2);
        if (item_angle > 360) item_angle = item_angle - 360;
        if (item_angle < 0) item_angle = 360 + item_angle;
        item.Tag = item_angle;
			}

      // сортирую массив, чтобы была умная отрисовка линий
      ArrayList ai = new ArrayList();
      // Sorted ascending and walked from the end, so larger slices claim label space first and
      // smaller ones lose it on overlap.
      ai.AddRange(this.m_Items);
      ai.Sort(this.m_ItemComparer);

      ArrayList added = new ArrayList();
      for (int i=ai.Count-1; i >= 0; i--)
      {
        lanvariaCircleDiagrammItem item = ai[i] as lanvariaCircleDiagrammItem;
        float val = item.Value;
        float currentangle2 = (float)item.Tag;
        float xx, yy;
        float x, y;
        // cs is 90 at the left and right (0, 180) and 0 at the top and bottom (90, 270); quater is
        // 1..4 by 90-degree steps of the midpoint.
        float cs = currentangle2; if (cs > 180) cs = cs - 180; cs -= 90; cs = Math.Abs(cs);
        int quater = currentangle2 < 90 ? 1 : currentangle2 < 180
          ? 2 : currentangle2 < 270 ? 3 : 4;
        GetCoordinatePointOfAngleAndRadiusLeft0(currentangle2, diam*0.87f, out xx, out yy);
        // Leader length factor: 1.05 radius at the sides, rising to w/h+0.35 at the top and bottom
        // (about 2.09 when w/h is 1.744), to offset the vertical flattening.
        float dQuater = (float)(1-Math.Sin(cs*Math.PI/180))/*0..1*/*(w/h-0.7f)+1.05f;
        GetCoordinatePointOfAngleAndRadiusLeft0(currentangle2, diam*dQuater, out x, out y);
        string the_text = item.Caption.ToString();
        // Percentage of the total; exactly 0 prints as "0" instead of a formatted number.
        float pc = (float)val/sum*100;
        string pc_text = "";
        if (pc == 0) pc_text = "0";
        else pc_text = galriTra.TextFunctions.GetValueDigitsAfterDot(pc, 2);
        pc_text = pc_text + "%";
        // Uses ValueStr when non-empty, otherwise the value with two decimals, with the percentage
        // appended when ShowPercents is set.
        string status_text = item.ValueStr != null && item.ValueStr != "" 
          ? item.ValueStr : galriTra.TextFunctions.GetValueDigitsAfterDot(item.Value, 2);
        if (m_ShowPercents)
          status_text = status_text + " (" + pc_text + ")";
        // Undoes the flattening so text is measured and drawn unsquashed; y*h/w converts positions
        // into this space.
        g.ScaleTransform(1, w/h);
        // Label text wraps at 60% of the pie width.
        SizeF fsize = g.MeasureString(the_text, this.FontText, (int)Math.Ceiling(width*0.6f), m_sf);
        SizeF ssize = g.MeasureString(status_text, this.FontTextTitle, (int)Math.Ceiling(width*0.6f), m_sf);
        if (widthpage < fsize.Width) widthpage = fsize.Width;

        float maxw = Math.Max(fsize.Width, ssize.Width);
        // End of the horizontal tail, extended left for quarters 2 and 3 and right otherwise, by
        // the wider text plus 10.
        float x2 = x + (quater == 2 || quater == 3 ? -1 : 1)*(maxw + 10);

        // Caption sits just above the tail line and status text just below, both centred along the
        // tail.
        RectangleF fr1 = new RectangleF(x + (x2 - x - fsize.Width)/2, y*h/w - fsize.Height - 2, fsize.Width+2, fsize.Height);
        RectangleF fr2 = new RectangleF(x + (x2 - x - ssize.Width)/2, y*h/w + 2, ssize.Width+2, ssize.Height);
        // boundingrectangle
        rect = new RectangleF(Math.Min(fr1.Left, fr2.Left) - 2, fr1.Top - 2, Math.Max(fr1.Width, fr2.Width)+2, fr1.Height+fr2.Height+2);
        // A label whose bounding box overlaps one already placed is skipped with its leader line.
        bool found = false;
        for (int k=0; k < added.Count; k++)
        {
          RectangleF rc = (RectangleF)added[k];
          if (rc.IntersectsWith(rect))
          {
            found = true;
            break;
          }
        }


        g.ScaleTransform(1, h/w);
				if (!found)
				{
					added.Add(rect);
					g.DrawLine(this.m_PenGray, xx, yy, x, y);
					SolidBrush sbg = new SolidBrush(this.m_PenGray.Color);
					// Anchor dot; its height is stretched by w/h so it looks round after
					// flattening.
					g.FillEllipse(sbg, xx - 2, yy - 2*w/h, 4, 4*w/h);
					sbg.Dispose();
				}

        if (!found)
        {
          g.ScaleTransform(1, w/h);
          // добавим белый фон
          g.FillRectangle(wb, fr1);
          g.DrawString(the_text, this.FontText, Brushes.Black, fr1, m_sf);
          g.FillRectangle(wb, fr2);
          g.DrawString(status_text, this.FontTextTitle, Brushes.Black, fr2, m_sf);
          g.ScaleTransform(1, h/w);
          g.DrawLine(m_PenGray, x, y, x2, y);
        }
      }
      added.Clear();
      ai.Clear();
      
      wb.Dispose();

      // Back to pixel coordinates for the caption and legend.
      g.ResetTransform();

      // заголовок
      string caption_text = m_CaptionText;
      // A non-empty CaptionText is drawn even when ShowCaption is false.
      if (caption_text == "" && m_ShowCaption)
        caption_text = lanvaria.Objects.Lang.Get("cli.controls.diagram.diagramname", "Диаграмма");
      SizeF csize = g.MeasureString(caption_text, this.FontTextTitle, m_Width - (m_ShowLegend ? 200 : 10), m_sfleft);
      g.DrawString(caption_text, this.FontTextTitle, Brushes.Gray, new RectangleF(2, 8, csize.Width, csize.Height+10), m_sfleft);

      // выводим легенду
      if (m_ShowLegend)
      {
        Brush LegendBackBrush = new SolidBrush(Color.FromArgb(200, Color.White));
        int szLegendElement = 16;
        int szLegendBrush = 10;
        // Legend is at most 160 wide and at most the picture height minus 50 tall, anchored at the
        // right edge 20 pixels down.
        int LegendWidth = Math.Min(160, (int)widthpage + szLegendBrush + 10);
        int LegendHeigth = Math.Min(PBox.Height - 50, m_Items.Count * szLegendElement);
        int LEGENDLEFT = PBox.ClientRectangle.Width - 2 - LegendWidth;
        int LEGENDTOP = 20;
        Rectangle LegendRectangle = new Rectangle(LEGENDLEFT, LEGENDTOP, LegendWidth, LegendHeigth);
        // фон для легенды
        g.FillRectangle(LegendBackBrush, LegendRectangle);
        LegendBackBrush.Dispose();
        
        // шрифт для отображения
        Font legFont = CGraphic.GetFont(6.5f);
        for(int i = 0; i < m_Items.Count; i++)
        {
          // Each row is 16 pixels high with a 10-pixel swatch centred in it; rows past the legend
          // bottom are not drawn.
          LegendRectangle = new Rectangle(LEGENDLEFT + 2, LEGENDTOP + 2 + i * szLegendElement + (szLegendElement - szLegendBrush) / 2, szLegendBrush, szLegendBrush);
          if (LegendRectangle.Bottom > (LEGENDTOP + LegendHeigth)) break; // вышло за границу
          LegendBackBrush = new SolidBrush(m_Items[i].ColorItem);
          g.FillRectangle(LegendBackBrush, LegendRectangle);
          g.DrawRectangle(  Pens.Gray, LegendRectangle );
          LegendBackBrush.Dispose();
          // The legend shows Caption.Name, while slice labels use Caption.ToString().
          string s = m_Items[i].Caption.Name;
          SizeF fsize = g.MeasureString(s, legFont, LegendWidth - 4 - szLegendBrush, galriTra.ClientStatic.SF_NearNear_dots);
          g.DrawString(s, legFont, Brushes.Gray, new Rectangle(LEGENDLEFT + 2 + szLegendBrush + 2, LEGENDTOP + 2 + i * szLegendElement + (szLegendElement - (int)fsize.Height) / 2 - 1, LegendWidth-4-szLegendBrush, (int)fsize.Height+1), galriTra.ClientStatic.SF_NearNear_dots);
        }
        legFont.Dispose();
      }
      g.Dispose();
      
			}
			catch (Exception ex)
			{
        galriTra.ClientStatic.Log(ex);      
			}
		}

		/// <summary>
		/// Redraws the bitmap and copies it straight to the picture box window instead of waiting
		/// for Paint.
		/// </summary>
		private void RedrawFullSelf()
		{
			Graphics g = Graphics.FromHwnd(PBox.Handle);
			RedrawPicture();

			g.DrawImage(m_Bitmap, PBox.ClientRectangle, 0, 0, m_Width, m_Height, GraphicsUnit.Pixel);

			g.Dispose();
		}

    /// <summary>
    /// Offsets x and y to the pos-th point of a square spiral around them. Positions 2..8 give
    /// (+1,-1), (+1,0), (+1,+1), (0,+1), (-1,+1), (-1,0), (-1,-1); 9 starts the next ring at
    /// (-1,-2).
    /// </summary>
    private void GetNextCoords(int pos, ref int x, ref int y)
    {
      int squaresize = (int)Math.Floor(Math.Sqrt(pos)); // так и округлится
      squaresize += squaresize % 2 - 1; // дополняем до нечетного
      // рядов таких: (N-1)/2.
      // каждый ряд содержит N уровней -> N(N-1)/2 всего точек

      int currentring = (pos - squaresize * squaresize) / (squaresize + 1);
      int currentoffset = (pos - squaresize * squaresize) % (squaresize + 1);

      switch (currentring)
      {
        case 0:
          y -= (squaresize + 1) / 2;
          x += -squaresize / 2 + currentoffset;
          break;
        case 1:
          x += (squaresize + 1) / 2;
          y += -squaresize / 2 + currentoffset;
          break;
        case 2:
          y += (squaresize + 1) / 2;
          x -= -squaresize / 2 + currentoffset;
          break;
        case 3:
          x -= (squaresize + 1) / 2;
          y -= -squaresize / 2 + currentoffset;
          break;
      }
    }

		/// <summary>
		/// Acts only on a left press with a subscriber for that click count; a blended edge pixel
		/// matches neither table, so up to 98 spiral neighbours (positions 2..99, about 5 pixels
		/// out) are tried.
		/// </summary>
		private void PBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ((OnItemClicked != null && e.Clicks == 1) ||
				(OnItemDblClicked != null && e.Clicks == 2) )
			{
				if (e.Button == MouseButtons.Left)
				{
					CZone z = null;
					int x = e.X;
					int y = e.Y;
					int angle = 1;
					while( z == null && angle < 100)
                    {

						// Points outside the bitmap read as Color.Empty and normally miss both
						// tables.
						Color pixelColor = (x >= 0 && y >= 0 && x < m_Bitmap.Width && y < m_Bitmap.Height)
							? m_Bitmap.GetPixel(x,y) : Color.Empty;
						// Face colours win over band colours.
						if (coloritems1.Contains(pixelColor))
							z = (CZone)coloritems1[pixelColor];
						else if (coloritems2.Contains(pixelColor))
							z = (CZone)coloritems2[pixelColor];
                        else
                        {
                            x = e.X; y = e.Y; angle++;
                            GetNextCoords(angle, ref x, ref y); // хоть одна за скольких-нибудь точек попадется, не может быть пропусков
                        }
					}

					if (z != null)
					{
						if (OnItemClicked != null && e.Clicks == 1)
						{
							this.OnItemClicked(z.ACDI, z.Index);
						}
						else if (OnItemDblClicked != null && e.Clicks == 2)
						{
							this.OnItemDblClicked(z.ACDI, z.Index);
						}
					}
				}
			}
		}

		private void PBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		private void PBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		/// <summary>
		/// Skipped at zero width or height, since no bitmap can be created at that size.
		/// </summary>
		private void PBox_Resize(object sender, System.EventArgs e)
		{
			Rectangle clr = PBox.ClientRectangle;
			if (clr.Width > 0 && PBox.ClientRectangle.Height > 0)
			{
				this.DisposeGDI();
				this.CreateGDI();

				this.RedrawFullSelf();
			}
		}

		/// <summary>
		/// Public redraw entry point with the same rebuild sequence as resizing.
		/// </summary>
		public void RefreshControl()
		{
			Rectangle clr = PBox.ClientRectangle;
			if (clr.Width > 0 && PBox.ClientRectangle.Height > 0)
			{
				this.DisposeGDI();
				this.CreateGDI();

				this.RedrawFullSelf();
			}
		}
	}

	/// <summary>
	/// Read-only record of one slice for hit-testing: face and band colours, angles, the item and
	/// its index.
	/// </summary>
	public class CZone
	{
		private System.Drawing.Color m_c1;
		public System.Drawing.Color C1
		{
			get { return m_c1; }
		}

		private System.Drawing.Color m_c2;
		public System.Drawing.Color C2
		{
			get { return m_c2; }
		}

		private double m_angle1 = 0;
		public double Angle1
		{
			get { return m_angle1; }
		}

		private double m_angle2 = 0;
		public double Angle2
		{
			get { return m_angle2; }
		}

        private int m_index = 0;
        public int Index
        {
            get { return m_index; }
        }

		private lanvariaCircleDiagrammItem m_acdi;
		public lanvariaCircleDiagrammItem ACDI
		{
			get { return m_acdi; }
		}

		public CZone(System.Drawing.Color c1, System.Drawing.Color c2, double angle1, double angle2, lanvariaCircleDiagrammItem acdi, int index)
		{
			m_c1 = c1;
			m_c2 = c2;
			m_angle1 = angle1;	
			m_angle2 = angle2;	
			m_acdi = acdi;
			m_index = index;
		}
	}
    /// <summary>
    /// Компаратор для сортировки по размеру угла
    /// </summary>
    public class CDiagrammSortClass : IComparer
    {
        #region IComparer Members
        /// <summary>
        /// Orders by Value ascending; both arguments must be lanvariaCircleDiagrammItem, since the
        /// cast yields null otherwise.
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            lanvariaCircleDiagrammItem left = x as lanvariaCircleDiagrammItem;
            lanvariaCircleDiagrammItem right = y as lanvariaCircleDiagrammItem;
            return left.Value.CompareTo(right.Value);
        }
        #endregion
    }
}
