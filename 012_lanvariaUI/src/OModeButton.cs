using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace lanvaria.UI
{
	/// <summary>
	/// Draws a row of ButtonCount equal segments, each with an optional picture and tooltip, inside
	/// a rounded outline. Mouse events track which segment is hovered and whether the left button
	/// is held, and OnPaint uses that state to choose normal, hover or pressed gradients. Releasing
	/// the left button over a segment other than the current one makes it the pressed segment and
	/// raises ItemSelect with its index.
	/// </summary>
	public class OModeButton : Control
	{
		ToolTip hint;
		/// <summary>
		/// Index of the selected segment; -1 means none. Starts at 0, so the first segment begins
		/// selected.
		/// </summary>
		int m_PressedButton;
		public delegate void ItemSelectHandler(int index);
		/// <summary>
		/// Rebuilt by AfterResize on every size change; used both to fill the background and to
		/// draw the border.
		/// </summary>
		GraphicsPath gPath = new GraphicsPath();
		static StringFormat gSFCenter;
		/// <summary>
		/// Index of the segment under the cursor, or -1 when the cursor is outside every segment.
		/// </summary>
		int mouseHover = -1;
		bool mouseDown;
		int m_ButtonCount = 2;
		Color m_Color1 = Color.FromArgb(255, 255, 255);
		Color m_Color2 = Color.FromArgb(222, 226, 229);
		Color m_DownColor1 = Color.FromArgb(222, 226, 229);
		Color m_DownColor2 = Color.FromArgb(255, 255, 255);
		Color m_HoverColor1 = Color.FromArgb(255, 255, 238);
		Color m_HoverColor2 = Color.FromArgb(223, 227, 213);
		Color m_BorderColor = Color.Gray;
		public OModeButton()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			Size = new Size(88, 24);
			ForeColor = Color.FromArgb(56, 52, 49);
			Font = new Font("MIcrosoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            if (gSFCenter == null)
			{
				gSFCenter = new StringFormat();
				gSFCenter.Alignment = StringAlignment.Center;
				gSFCenter.LineAlignment = StringAlignment.Center;
				gSFCenter.FormatFlags = StringFormatFlags.NoWrap;
				gSFCenter.Trimming = StringTrimming.EllipsisCharacter;
			}
			AfterResize();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (gPath!=null)
				{
					gPath.Dispose();
				}
			}
			if (hint != null)
			{
				hint.Dispose();
				hint = null;
			}
			base.Dispose (disposing);
		}
		public int PressedButtonIndex
		{
			get
			{
				return m_PressedButton;
			}
			set
			{
				m_PressedButton = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Uses gPath twice: first for an eight-point polygon with clipped corners that becomes the
		/// control's Region, then reset and refilled with four arcs as the rounded outline OnPaint
		/// fills and strokes. The Region is created before the reset, so it keeps the polygon. For
		/// 88 by 24 the polygon runs (1,0),(87,0),(88,1),(88,22),(86,24),(2,24),(0,22),(0,1).
		/// </summary>
		void AfterResize()
		{
			int w = Width;
			int h = Height;
			Point[] borders = new Point[] { new Point(1, 0), new Point(w - 1, 0), new Point(w, 1), new Point(w, h - 2), new Point(w - 2, h), new Point(2, h), new Point(0, h - 2), new Point(0, 1) };
			gPath.Reset();
			gPath.AddLines(borders);
			gPath.CloseFigure();
			Region = new Region(gPath);
			float curvesize = 2.6f;
			gPath.Reset();
			gPath.AddArc(0, 0, 2 * curvesize, 2 * curvesize, 180, 90);
			gPath.AddArc(w - 2 * curvesize - 1, 0, 2 * curvesize, 2 * curvesize, 270, 90);
			gPath.AddArc(w - 2 * curvesize - 2, h - 2 * curvesize - 2, 2 * curvesize + 1, 2 * curvesize + 1, 0, 90);
			gPath.AddArc(0, h - 2 * curvesize - 2, 2 * curvesize + 1, 2 * curvesize + 1, 90, 90);
			gPath.CloseFigure();
		}
		public event ItemSelectHandler ItemSelect;

		protected override void OnPaint(PaintEventArgs e)
		{
			Color color1;
			Color color2;
			if (Enabled)
			{
				color1 = Color1;
				color2 = Color2;
			}
			else
			{
				// A disabled control is drawn with the same colours at alpha 100.
				color1 = Color.FromArgb(100, Color1);
				color2 = Color.FromArgb(100, Color2);
			}
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			using (LinearGradientBrush backPath = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), color1, color2))
			{
				e.Graphics.FillPath(backPath, gPath);
			}
			Color borderColor = Enabled ? m_BorderColor : Color.FromArgb(100, m_BorderColor);
			using (Pen p = new Pen(borderColor, 1))
			{
				for (int i = 1; i < m_ButtonCount; i++)
				{
					// Dividers sit at round(i*(Width-1)/ButtonCount). With Width 88 and two
					// segments, 87/2 = 43.5 rounds to 44; with three segments they fall at 29 and
					// 58.
					int x = (int)Math.Round((float)i * (Width - 1) / m_ButtonCount);
					e.Graphics.DrawLine(p, x, 0, x, Height - 1);
				}

				if (m_PressedButton != -1)
				{
					int x1 = (int)Math.Round((float)m_PressedButton * (Width - 1) / m_ButtonCount);
					int x2 = (int)Math.Round((float)(m_PressedButton + 1) * (Width - 1) / m_ButtonCount);
					using (LinearGradientBrush pressedBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), DownColor1, DownColor2))
					{
						// The half-pixel offset and reduced width keep the fill inside the
						// dividers on each side of the segment.
						e.Graphics.FillRectangle(pressedBrush, new RectangleF(x1 + 0.5f, 0.5f, x2 - x1 - 1, Height - 2));
					}
				}
				// While the left button is held, the hovered segment is drawn pressed as well.
				if (mouseDown)
				{
					int x1 = (int)Math.Round((float)mouseHover * (Width - 1) / m_ButtonCount);
					int x2 = (int)Math.Round((float)(mouseHover + 1) * (Width - 1) / m_ButtonCount);
					using (LinearGradientBrush pressedBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), DownColor1, DownColor2))
					{
						e.Graphics.FillRectangle(pressedBrush, new RectangleF(x1 + 0.5f, 0.5f, x2 - x1 - 1, Height - 2));
					}
				}
				else
					if (mouseHover != -1)
					{
						int x1 = (int)Math.Round((float)mouseHover * (Width - 1) / m_ButtonCount);
						int x2 = (int)Math.Round((float)(mouseHover + 1) * (Width - 1) / m_ButtonCount);
						// Hovering the already selected segment keeps its pressed look instead of
						// the hover colours.
						if (mouseHover == m_PressedButton)
						{
							using (LinearGradientBrush pressedBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), DownColor1, DownColor2))
							{
								e.Graphics.FillRectangle(pressedBrush, new RectangleF(x1 + 0.5f, 0.5f, x2 - x1 - 1, Height - 2));
							}
						}
						else
						{
							using (LinearGradientBrush hoverBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), HoverColor1, HoverColor2))
							{
								e.Graphics.FillRectangle(hoverBrush, new RectangleF(x1 + 0.5f, 0.5f, x2 - x1 - 1, Height - 2));
							}
						}
					}
				if (m_Pictures != null && m_Pictures.Length > 0)
				{
					for (int i = 0; i < m_Pictures.Length; i++)
					{
						Bitmap bmp = m_Pictures[i];
						if (bmp!=null)
						{
							int x1 = (int)Math.Round((float)i * (Width - 1) / m_ButtonCount);
							int x2 = (int)Math.Round((float)(i + 1) * (Width - 1) / m_ButtonCount);
							int w = bmp.Width;
							int h = bmp.Height;
							// Centers the picture in its segment: with x1 0, x2 44 and a 16 by 16
							// bitmap on a height of 24, x = 28/2+1 = 15 and y = 9/2 = 4.
							int x = (x2 + x1 - w) / 2 + 1;
							int y = (Height - h + 1) / 2;
							// The selected segment, and the one being pressed, shift their picture
							// one pixel right and down.
							if (i == m_PressedButton || (mouseDown && i == mouseHover))
							{
								x++;
								y++;
							}
							// Serializes drawing with any other code that locks the same Bitmap.
							lock (bmp)
							{
								e.Graphics.DrawImage(bmp, x, y, w, h);
							}
						}
					}
				}
				// The outline is stroked last so it lies over every fill.
				e.Graphics.DrawPath(p, gPath);
			}
		}
		protected override void OnSizeChanged(EventArgs e)
		{
			AfterResize();
			Invalidate();
			base.OnSizeChanged(e);
		}
		protected override void OnMouseDown(MouseEventArgs mevent)
		{
			if (mevent.Button == MouseButtons.Left)
			{
				if (!mouseDown)
				{
					mouseDown = true;
					Invalidate();
				}
			}
			else
			{
				// Right and middle presses never select; they only refresh the hover state.
				OnMouseMove(mevent);
			}
			base.OnMouseDown (mevent);
		}
		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			if (mouseDown)
			{
				// Releasing over the segment that is already selected changes nothing and raises
				// no event.
				if ((mouseHover != -1) && (m_PressedButton != mouseHover))
				{
					m_PressedButton = mouseHover;
					if (ItemSelect != null)
					{
                        ItemSelect(m_PressedButton);
					}
				}
				mouseDown = false;
				Invalidate();
			}
			base.OnMouseUp (mevent);
		}
		protected override void OnMouseMove(MouseEventArgs mevent)
		{

			int newmouseOver = -1;
			if (ClientRectangle.Contains(mevent.X, mevent.Y))
			{
				for (int i = 0; i < m_ButtonCount; i++)
				{
					// Hit test: the first segment whose right divider is at or past the cursor.
					// With Width 88 and two segments, X 44 hits segment 0 and X 45 hits segment 1.
					int x = (int)Math.Round((float)(i + 1) * (Width - 1) / m_ButtonCount);
					if (mevent.X <= x)
					{
						newmouseOver = i;
						break;
					}
				}
			}
			if (mouseHover != newmouseOver)
			{
				string hintText = "";
				// The tooltip is only touched when the hovered segment changes; turning it off and
				// back on makes the new text take effect. Segments beyond the HintTexts array just
				// hide it.
				if (HintTexts != null && HintTexts.Length > newmouseOver && newmouseOver >= 0)
				{
					if (hint == null)
					{
						hint = new ToolTip();
					}
					hint.Active = false;
					hintText = HintTexts[newmouseOver];
					hint.SetToolTip(this, hintText);
					hint.Active = true;
				}
				else if (hint != null)
				{
					hint.Active = false;
				}
				mouseHover = newmouseOver;
				Invalidate();
			}
			base.OnMouseMove (mevent);
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			// Leaving with the button held over a segment clears mouseDown, so a later mouse-up
			// selects nothing.
			if (!mouseDown || mouseHover != -1)
			{
				mouseDown = false;
				mouseHover = -1;
				Invalidate();
			}
			base.OnMouseLeave (e);
		}
		protected override void OnBackColorChanged(EventArgs e)
		{
			Invalidate();
			base.OnBackColorChanged (e);
		}
		protected override void OnEnabledChanged(EventArgs e)
		{
			Invalidate();
			base.OnEnabledChanged (e);
		}
		/// <summary>
		/// At least two segments are required; a smaller value throws and leaves the old count.
		/// PressedButtonIndex is not adjusted to fit the new count.
		/// </summary>
		public int ButtonCount
		{
			get
			{
				return m_ButtonCount;
			}
			set
			{
                if (value < 2)
				{
					throw new ArgumentException();
				}
				m_ButtonCount = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Element i is drawn in segment i; null elements leave their segment blank.
		/// </summary>
		public Bitmap[] Pictures
		{
			get
			{
				return m_Pictures;
			}
			set
			{
				m_Pictures = value;
				Invalidate();
			}
		}
		public string[] HintTexts
		{
			get
			{
				return m_HintTexts;
			}
			// No repaint is triggered; new texts appear the next time the hovered segment changes.
			set
			{
				m_HintTexts = value;
			}
		}
		[Category("Appearance")]
		public Color Color1
		{
			get
			{
				return m_Color1;
			}
			set
			{
				m_Color1 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color Color2
		{
			get
			{
				return m_Color2;
			}
			set
			{
				m_Color2 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color DownColor1
		{
			get
			{
				return m_DownColor1;
			}
			set
			{
				m_DownColor1 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color DownColor2
		{
			get
			{
				return m_DownColor2;
			}
			set
			{
				m_DownColor2 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color HoverColor1
		{
			get
			{
				return m_HoverColor1;
			}
			set
			{
				m_HoverColor1 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color HoverColor2
		{
			get
			{
				return m_HoverColor2;
			}
			set
			{
				m_HoverColor2 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color BorderColor
		{
			get
			{
				return m_BorderColor;
			}
			set
			{
				m_BorderColor = value;
				Invalidate();
			}
		}

		bool m_Focused;
		protected override void OnGotFocus(EventArgs e)
		{
			if (!m_Focused)
			{
				m_Focused = true;
				Invalidate();
			}
			base.OnGotFocus(e);
		}
		protected override void OnLostFocus(EventArgs e)
		{
			if (m_Focused)
			{
				m_Focused = false;
				Invalidate();
			}
			base.OnLostFocus(e);
		}
		Bitmap[] m_Pictures;
		string[] m_HintTexts;
	}

}
