using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The client's owner-drawn button: a rounded body with a vertical gradient from BackColor2 (top)
	/// to BackColor3 (bottom) and a BorderColor frame; pressed, it is drawn with the
	/// BackColorPressed* colours. With UseColorGroup the colours come from ClientColors for ColorGroup.
	/// </summary>
	public class lanvariaButton : Button
	{
		protected Color m_BackColor2 = Color.FromArgb(244, 249, 255);
		protected Color m_BackColor3 = Color.FromArgb(214, 220, 226);
		protected Color m_BackColorPressedTop = Color.FromArgb(155, 180, 191);
		protected Color m_BackColorPressedBottom = Color.FromArgb(196, 208, 216);
		protected Color m_BackColorPressedBorder = Color.FromArgb(120, 133, 144);
		protected Color m_BorderColor = Color.FromArgb(109, 129, 141);
		protected EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		protected bool m_UseColorGroup = false;
		protected bool m_ShowFocusRect = true;
		protected bool m_ShowPressed = true;
		protected SmoothingMode m_SmoothingMode = SmoothingMode.AntiAlias;
		protected TextRenderingHint m_TextRender = CGraphic.TextRenderingHint;

		protected bool m_Pressed = false;
		protected GraphicsPath path = null;
		protected Brush m_BodyBrush = null;
		protected Pen m_BorderPen = null;

		public lanvariaButton()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
			Font = CGraphic.GetFont(CGraphic.DefaultFontSize);
			BackColor = Color.Transparent;
		}

		#region Properties
		public Color BackColor2 { get { return m_BackColor2; } set { m_BackColor2 = value; Invalidate(); } }
		public Color BackColor3 { get { return m_BackColor3; } set { m_BackColor3 = value; Invalidate(); } }
		public Color BackColorPressedTop { get { return m_BackColorPressedTop; } set { m_BackColorPressedTop = value; Invalidate(); } }
		public Color BackColorPressedBottom { get { return m_BackColorPressedBottom; } set { m_BackColorPressedBottom = value; Invalidate(); } }
		public Color BackColorPressedBorder { get { return m_BackColorPressedBorder; } set { m_BackColorPressedBorder = value; Invalidate(); } }
		public Color BorderColor { get { return m_BorderColor; } set { m_BorderColor = value; Invalidate(); } }
		public bool ShowFocusRect { get { return m_ShowFocusRect; } set { m_ShowFocusRect = value; Invalidate(); } }
		/// <summary>Whether a press is drawn with the pressed colours.</summary>
		/// <summary>Shows the button pressed (the phone panel lights the key of a digit typed elsewhere), or released.</summary>
		public void ShowPressed(bool pressed) { m_Pressed = pressed; Invalidate(); }
		public SmoothingMode SmoothingMode { get { return m_SmoothingMode; } set { m_SmoothingMode = value; Invalidate(); } }
		public TextRenderingHint TextRender { get { return m_TextRender; } set { m_TextRender = value; Invalidate(); } }

		public EColorGroup ColorGroup
		{
			get { return m_ColorGroup; }
			set { m_ColorGroup = value; ApplyColorGroup(); }
		}

		public bool UseColorGroup
		{
			get { return m_UseColorGroup; }
			set { m_UseColorGroup = value; ApplyColorGroup(); }
		}
		#endregion

		/// <summary>Takes the button colours of the colour group from ClientColors.</summary>
		protected void ApplyColorGroup()
		{
			if (m_UseColorGroup)
			{
				int i = (int)m_ColorGroup;
				m_BorderColor = ClientColors.c_ButtonBorderColor[i];
				m_BackColor2 = ClientColors.c_ButtonBackTopColor[i];
				m_BackColor3 = ClientColors.c_ButtonBackColor[i];
				m_BackColorPressedTop = ClientColors.c_ButtonBackTopDownColor[i];
				m_BackColorPressedBottom = ClientColors.c_ButtonBackColor[i];
				m_BackColorPressedBorder = ClientColors.c_ButtonBorderColor[i];
			}
			Invalidate();
		}

		#region Drawing
		protected void CreatePensBrushes()
		{
			Rectangle r = ClientRectangle;
			r.Width -= 1; r.Height -= 1;
			path = RoundRect(r, 3);
			bool pressed = m_Pressed && m_ShowPressed;
			Color top = pressed ? m_BackColorPressedTop : m_BackColor2;
			Color bottom = pressed ? m_BackColorPressedBottom : m_BackColor3;
			Color border = pressed ? m_BackColorPressedBorder : m_BorderColor;
			if (!Enabled)
			{
				top = CGraphic.GetLighterColor(top, 0.5f);
				bottom = CGraphic.GetLighterColor(bottom, 0.5f);
				border = CGraphic.GetLighterColor(border, 0.5f);
			}
			m_BodyBrush = new LinearGradientBrush(new Rectangle(0, 0, Math.Max(1, Width), Math.Max(1, Height)), top, bottom, LinearGradientMode.Vertical);
			m_BorderPen = new Pen(border, 1f);
		}

		protected void DisposePensBrushes()
		{
			if (path != null) { path.Dispose(); path = null; }
			if (m_BodyBrush != null) { m_BodyBrush.Dispose(); m_BodyBrush = null; }
			if (m_BorderPen != null) { m_BorderPen.Dispose(); m_BorderPen = null; }
		}

		private static GraphicsPath RoundRect(Rectangle r, int radius)
		{
			GraphicsPath p = new GraphicsPath();
			int d = radius * 2;
			if (r.Width <= d || r.Height <= d)
			{
				p.AddRectangle(r);
				return p;
			}
			p.AddArc(r.X, r.Y, d, d, 180, 90);
			p.AddArc(r.Right - d, r.Y, d, d, 270, 90);
			p.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90);
			p.AddArc(r.X, r.Bottom - d, d, d, 90, 90);
			p.CloseFigure();
			return p;
		}

		/// <summary>Handlers drawing over the button, raised once it is drawn (the base button draws nothing of its own).</summary>
		public new event PaintEventHandler Paint;

		/// <summary>Raises the Paint event for handlers drawing over the button.</summary>
		protected void GenerateOnPaint(PaintEventArgs pe)
		{
			if (Paint != null) Paint(this, pe);
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			if (Parent != null)
				using (SolidBrush b = new SolidBrush(Parent.BackColor)) pevent.Graphics.FillRectangle(b, ClientRectangle);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			pe.Graphics.SmoothingMode = m_SmoothingMode;
			DisposePensBrushes();
			CreatePensBrushes();
			pe.Graphics.FillPath(Brushes.White, path);
			pe.Graphics.FillPath(m_BodyBrush, path);
			pe.Graphics.DrawPath(m_BorderPen, path);
			pe.Graphics.TextRenderingHint = m_TextRender;

			Rectangle rect = ClientRectangle;
			rect.Inflate(-3, 0);
			if (Image != null)
			{
				int w = Image.Width, h = Image.Height;
				Rectangle rimg = Text == "" ? new Rectangle((Width - w) / 2, (Height - h) / 2, w, h)
					: new Rectangle(rect.Left + 2, (Height - h) / 2, w, h);
				CGraphic.DrawResourceImage(pe.Graphics, Image, rimg);
				if (Text != "") { rect.X += w + 4; rect.Width -= w + 4; }
			}
			using (SolidBrush sbru = new SolidBrush(Enabled ? ForeColor : Color.FromArgb(100, ForeColor)))
				pe.Graphics.DrawString(TextFunctions.GetTextInWidth(pe.Graphics, Text, Font, rect.Width), Font, sbru, rect, ClientStatic.SF_CenterCenter_dots);

			if (m_ShowFocusRect && Focused)
			{
				pe.Graphics.SmoothingMode = SmoothingMode.None;
				using (Pen pen = new Pen(ControlPaint.Light(m_BorderColor), 1.0f))
				{
					pen.DashStyle = DashStyle.Dot;
					pe.Graphics.DrawRectangle(pen, 2, 2, Width - 5, Height - 5);
				}
			}
			GenerateOnPaint(pe);
		}
		#endregion

		#region Mouse
		protected override void OnMouseDown(MouseEventArgs mevent)
		{
			if (mevent.Button == MouseButtons.Left) { m_Pressed = true; Invalidate(); }
			base.OnMouseDown(mevent);
		}

		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			m_Pressed = false;
			Invalidate();
			base.OnMouseUp(mevent);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			m_Pressed = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			Invalidate();
			base.OnEnabledChanged(e);
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing) DisposePensBrushes();
			base.Dispose(disposing);
		}
	}
}
