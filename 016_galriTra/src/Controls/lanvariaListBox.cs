using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The owner-drawn list of lanvariaComboBox2's popup. PageTop is the scroll offset in pixels;
	/// a click on an item asks ItemSelecting (which may cancel), then selects it and raises ItemSelect.
	/// </summary>
	public class lanvariaListBox : Control
	{
		public static StringFormat StringFormat = CreateFormat();
		public ArrayList Items = new ArrayList();
		private int m_ItemHeight = 17;
		private int m_SelectedItem = -1;
		private int m_Hover = -1;
		private int m_PageTop = 0;
		private Color m_MainColor = Color.Black;

		public event EventHandler ItemSelect;
		public event lanvariaComboBox2.CancelEventHandler ItemSelecting;
		public event EventHandler PageTopChanged;

		private static StringFormat CreateFormat()
		{
			StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
			sf.LineAlignment = StringAlignment.Center;
			sf.Trimming = StringTrimming.EllipsisCharacter;
			return sf;
		}

		public lanvariaListBox()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
			Font = CGraphic.GetFont(CGraphic.DefaultFontSize);
		}

		public int ItemHeight { get { return m_ItemHeight; } set { m_ItemHeight = Math.Max(1, value); Invalidate(); } }
		public Color MainColor { get { return m_MainColor; } set { m_MainColor = value; Invalidate(); } }

		/// <summary>The index of the selected item, -1 for none.</summary>
		public int SelectedItem
		{
			get { return m_SelectedItem; }
			set
			{
				m_SelectedItem = value;
				if (value >= 0)
				{
					if (value * m_ItemHeight < m_PageTop) PageTop = value * m_ItemHeight;
					else if ((value + 1) * m_ItemHeight > m_PageTop + Height) PageTop = (value + 1) * m_ItemHeight - Height;
				}
				Invalidate();
			}
		}

		public int PageTop
		{
			get { return m_PageTop; }
			set
			{
				int v = Math.Max(0, Math.Min(value, Items.Count * m_ItemHeight - Height));
				if (v == m_PageTop) return;
				m_PageTop = v;
				Invalidate();
				if (PageTopChanged != null) PageTopChanged(this, EventArgs.Empty);
			}
		}

		private int IndexAt(int y)
		{
			int i = (y + m_PageTop) / m_ItemHeight;
			return i >= 0 && i < Items.Count ? i : -1;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.TextRenderingHint = CGraphic.TextRenderingHint;
			using (SolidBrush back = new SolidBrush(BackColor)) g.FillRectangle(back, ClientRectangle);
			using (SolidBrush sel = new SolidBrush(Color.FromArgb(60, m_MainColor)))
			using (SolidBrush hover = new SolidBrush(Color.FromArgb(25, m_MainColor)))
			using (SolidBrush fore = new SolidBrush(ForeColor))
				for (int i = m_PageTop / m_ItemHeight; i < Items.Count; i++)
				{
					Rectangle r = new Rectangle(0, i * m_ItemHeight - m_PageTop, Width, m_ItemHeight);
					if (r.Top > Height) break;
					if (i == m_SelectedItem) g.FillRectangle(sel, r);
					else if (i == m_Hover) g.FillRectangle(hover, r);
					r.Inflate(-3, 0);
					g.DrawString(Items[i] == null ? "" : Items[i].ToString(), Font, fore, r, StringFormat);
				}
			base.OnPaint(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int i = IndexAt(e.Y);
			if (i != m_Hover) { m_Hover = i; Invalidate(); }
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			m_Hover = -1;
			Invalidate();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			PageTop -= e.Delta / 120 * m_ItemHeight * 3;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button != MouseButtons.Left) return;
			int i = IndexAt(e.Y);
			if (i < 0) return;
			if (ItemSelecting != null)
			{
				lanvariaComboBox2.CancelEventArgs ce = new lanvariaComboBox2.CancelEventArgs(m_SelectedItem, i, false);
				ItemSelecting(this, ce);
				if (ce.Cancel) return;
			}
			SelectedItem = i;
			if (ItemSelect != null) ItemSelect(this, EventArgs.Empty);
		}
	}
}
