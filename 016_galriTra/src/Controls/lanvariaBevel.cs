/*
 * Draws one line along the edge chosen by BevelType, inset from both ends by LineMargin, with a
 * single pen kept for the control's lifetime whose colour and dash style are exposed as
 * properties.
 */
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public class lanvariaBevel : Control
	{
		private EBevelType m_BevelType = EBevelType.LineBottom;

		private Pen m_LinePen;
		private int m_LineMargin;

		public lanvariaBevel()
			: base()
		{
			SetStyle(ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer, true);
			this.Size = new Size(100, 100);

			m_LinePen = new Pen(Color.Black);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			switch (m_BevelType)
			{
				case EBevelType.LineBottom:
					// The last pixel row or column is Height - 1 or Width - 1, and the margin
					// shortens the line at both ends.
					e.Graphics.DrawLine(m_LinePen, m_LineMargin, this.Height - 1, this.Width - 1 - m_LineMargin, this.Height - 1);
					break;
				case EBevelType.LineTop:
					e.Graphics.DrawLine(m_LinePen, m_LineMargin, 0, this.Width - 1 - m_LineMargin, 0);
					break;
				case EBevelType.LineRight:
					e.Graphics.DrawLine(m_LinePen, this.Width - 1, m_LineMargin, this.Width - 1, this.Height - 1 - m_LineMargin);
					break;
				case EBevelType.LineLeft:
					e.Graphics.DrawLine(m_LinePen, 0, m_LineMargin, 0, this.Height - 1 - m_LineMargin);
					break;
			}
		}
		protected override void Dispose(bool disposing)
		{
			// The pen created in the constructor is released here.
			m_LinePen.Dispose();
			base.Dispose(disposing);
		}

		public EBevelType BevelType
		{
			get
			{
				return m_BevelType;
			}
			set
			{
				m_BevelType = value;
				this.Invalidate();
			}
		}

		public Color LineColor
		{
			get
			{
				return m_LinePen.Color;
			}
			set
			{
				m_LinePen.Color = value;
				this.Invalidate();
			}
		}
		public System.Drawing.Drawing2D.DashStyle LineDashStyle
		{
			get
			{
				return m_LinePen.DashStyle;
			}
			set
			{
				// Custom is stored as Solid; every other dash style is applied as given.
				if (value == System.Drawing.Drawing2D.DashStyle.Custom)
					m_LinePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
				else
					m_LinePen.DashStyle = value;
				this.Invalidate();
			}
		}
		public int LineMargin
		{
			get
			{
				return m_LineMargin;
			}
			set
			{
				m_LineMargin = value;
				this.Invalidate();
			}
		}
	}
}
