/*
 * Draws a vertical list of strings, one row every 20 pixels starting at y 17, each optionally
 * preceded by a title label in its own colour. While painting, each row for which DrawStringDots
 * returns false gets a hover rectangle that carries that row's full string. OnMouseMove reads
 * those rectangles and shows the string as a tooltip. The link list is rebuilt on every paint, so
 * hover hits always match the last drawn layout.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public class AbonentList : Control
	{
		private CGraphic.StrMeasure mes = new CGraphic.StrMeasure();
		private ToolTip m_Hint = new ToolTip();

		private const int rectStep = 20;
		private const int rectStart = 17;

		private string[] m_Abonents = new string[] { "text", "text" };
		private string m_title = "Number";
		private Color m_TitleColor = Color.FromArgb(189, 189, 159);

		private ArrayList m_Links = new ArrayList();
		private string m_HintText = "";

		public AbonentList()
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.TabStop = false;
			this.ForeColor = Color.Gray;
		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (mes != null) mes.Dispose();
			if (m_Hint != null) m_Hint.Dispose();
		}

		public string[] Abonents
		{
			get { return m_Abonents; }
			set
			{
				// Null is rejected because OnPaint reads Length without a check. An empty array is
				// accepted and paints nothing.
				if (value == null) throw new ArgumentException();
				m_Abonents = value;
				Invalidate();
			}
		}

		public string NumberTitle
		{
			get { return m_title; }
			set
			{
				if (m_title != value)
				{
					m_title = value;
					Invalidate();
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			IntPtr hdc = e.Graphics.GetHdc();
			CGraphic.StrMeasure.SetBkMode(hdc, 0);

			// Links describe only the current paint, so the previous set is dropped before rows
			// are redrawn.
			m_Links.Clear();
			int titleWidth = 0;
			// Every label shares one width, measured once from the last index. With one entry it
			// measures "Number: ". With three entries it measures "Number 2: ". The remaining
			// Width is left for the strings.
			if (m_title != null && m_title != "") titleWidth = m_Abonents.Length == 1 ? (int)mes.StrLen(m_title + ": ") : (int)mes.StrLen(m_title + " " + (m_Abonents.Length - 1) + ": ");
			int abonentWidth = Width - titleWidth;

			for (int i = 0; i < m_Abonents.Length; i++)
			{
				// A single entry gets a bare "Number:" label, otherwise the label is numbered from
				// 1. For example, i = 2 is drawn as "Number 3:" at y 17 + 2*20 = 57.
				if (m_title != null && m_title != "") mes.DrawString(hdc, m_Abonents.Length == 1 ? m_title + ":" : (m_title + " " + (i + 1) + ":"), m_TitleColor, 0f, rectStart + i * rectStep);
				bool noLink = mes.DrawStringDots(hdc, m_Abonents[i], ForeColor, titleWidth, rectStart + i * rectStep, abonentWidth);
				// The hit box is 15 pixels high, so it stays inside its 20-pixel row and rows
				// never overlap.
				if (!noLink) m_Links.Add(new CLink(new Rectangle(titleWidth, rectStart + i * rectStep, abonentWidth, 15), m_Abonents[i]));
			}

			e.Graphics.ReleaseHdc(hdc);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			bool linkHover = false;
			for (int i = 0; i < m_Links.Count; i++)
			{
				CLink item = m_Links[i] as CLink;
				if (item.Rect.Contains(e.X, e.Y))
				{
					m_HintText = item.Hint;
					// The tooltip text is reset only when it differs, so moving within one row
					// doesn't restart the tooltip.
					if (m_Hint.GetToolTip(this) != m_HintText) m_Hint.SetToolTip(this, m_HintText);
					if (!m_Hint.Active) m_Hint.Active = true;
					linkHover = true;
				}
			}
			// The tooltip is switched off whenever the pointer is over no recorded row.
			if (!linkHover) m_Hint.Active = false;
		}

		public override Font Font
		{
			get { return base.Font; }
			set
			{
				base.Font = value;
				// The measuring object always uses size 11 and takes only the family and style
				// from the assigned font.
				mes.SetFont(value.FontFamily, 11, value.Style);
			}
		}

		public Color TitleColor
		{
			get { return m_TitleColor; }
			set
			{
				if (m_TitleColor != value)
				{
					m_TitleColor = value;
					this.Invalidate();
				}
			}
		}

		private class CLink
		{
			public Rectangle Rect;
			public string Hint = "";
			public CLink(Rectangle Rect, string Hint)
			{
				this.Rect = Rect;
				this.Hint = Hint;
			}
		}
	}
}
