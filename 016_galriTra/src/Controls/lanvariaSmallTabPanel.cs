using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The header of the client's dialog forms: a caption, a row of tabs under it and, on the
	/// right, a close cross (OnCrossClicked) with optional minimize and maximize buttons acting on
	/// the parent form. Dragging the header moves the (borderless) parent form.
	/// </summary>
	public partial class lanvariaSmallTabPanel : UserControl
	{
		private string m_Caption = "";
		private readonly StringCollection m_Tabs = new StringCollection();
		private readonly ArrayList m_Rects = new ArrayList();
		private int m_ActiveTabIndex = -1;
		private bool m_CenterText = false;
		private bool m_DrawLogo = false;
		private bool m_MaxButton = false;
		private bool m_MinButton = false;
		private bool m_AutoMakeTopDock = true;
		private int m_TabShift = 0;
		private Font m_FontCaption = CGraphic.GetFont(15f);
		private Font m_FontTabActive = CGraphic.GetFont(8.25f, FontStyle.Bold);
		private Font m_FontTabInactive = CGraphic.GetFont(8.25f, FontStyle.Underline);
		private Rectangle m_CrossRect, m_MaxRect, m_MinRect;
		private Point m_DragStart;
		private bool m_Dragging;

		public event EventHandler TabChange;
		public event EventHandler OnCrossClicked;

		public lanvariaSmallTabPanel()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = ClientColors.c_HeaderBack;
			ForeColor = ClientColors.c_HeaderText;
			Height = 50;
			Dock = DockStyle.Top;
		}

		#region Properties
		public string Caption { get { return m_Caption; } set { m_Caption = value ?? ""; Invalidate(); } }
		public bool CenterText { get { return m_CenterText; } set { m_CenterText = value; Invalidate(); } }
		public bool DrawLogo { get { return m_DrawLogo; } set { m_DrawLogo = value; Invalidate(); } }
		public bool MaxButton { get { return m_MaxButton; } set { m_MaxButton = value; Invalidate(); } }
		public bool MinButton { get { return m_MinButton; } set { m_MinButton = value; Invalidate(); } }
		public Font FontCaption { get { return m_FontCaption; } set { m_FontCaption = value; Invalidate(); } }
		public Font FontTabActive { get { return m_FontTabActive; } set { m_FontTabActive = value; Invalidate(); } }
		public Font FontTabInactive { get { return m_FontTabInactive; } set { m_FontTabInactive = value; Invalidate(); } }

		/// <summary>Whether the panel docks itself to the top of its parent.</summary>
		public bool AutoMakeTopDock
		{
			get { return m_AutoMakeTopDock; }
			set { m_AutoMakeTopDock = value; if (value) Dock = DockStyle.Top; }
		}

		public int TabCount { get { return m_Tabs.Count; } }

		public int ActiveTabIndex
		{
			get { return m_ActiveTabIndex; }
			set
			{
				m_ActiveTabIndex = value;
				Invalidate();
				if (TabChange != null) TabChange(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Tabs
		public void AddTab(string tabname)
		{
			m_Tabs.Add(tabname);
			if (m_ActiveTabIndex < 0) m_ActiveTabIndex = 0;
			Invalidate();
		}

		public void ClearTabs()
		{
			m_Tabs.Clear();
			m_ActiveTabIndex = -1;
			Invalidate();
		}

		/// <summary>Moves the tabs right of the logo when one is drawn.</summary>
		public void ShiftRects()
		{
			m_TabShift = m_DrawLogo ? 40 : 0;
			Invalidate();
		}
		#endregion

		#region Painting
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (m_AutoMakeTopDock) Dock = DockStyle.Top;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.TextRenderingHint = CGraphic.TextRenderingHint;
			using (SolidBrush back = new SolidBrush(BackColor)) g.FillRectangle(back, ClientRectangle);
			int left = 10;
			if (m_DrawLogo)
			{
				CGraphic.DrawLogo(this, g, 8, 6, 32);
				left += 36;
			}
			int buttons = 18 * (1 + (m_MaxButton ? 1 : 0) + (m_MinButton ? 1 : 0));
			using (SolidBrush fore = new SolidBrush(ForeColor))
			{
				bool tabs = m_Tabs.Count > 0;
				Rectangle capRect = new Rectangle(left, 2, Width - left - buttons - 8, tabs ? Height - 22 : Height - 4);
				StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
				sf.Alignment = m_CenterText ? StringAlignment.Center : StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				sf.Trimming = StringTrimming.EllipsisCharacter;
				g.DrawString(m_Caption, m_FontCaption, fore, capRect, sf);

				m_Rects.Clear();
				int x = left + m_TabShift;
				for (int i = 0; i < m_Tabs.Count; i++)
				{
					Font f = i == m_ActiveTabIndex ? m_FontTabActive : m_FontTabInactive;
					SizeF size = g.MeasureString(m_Tabs[i], f);
					Rectangle r = new Rectangle(x, Height - 19, (int)size.Width + 8, 18);
					if (i == m_ActiveTabIndex)
						using (SolidBrush b = new SolidBrush(Color.FromArgb(60, Color.White))) g.FillRectangle(b, r);
					g.DrawString(m_Tabs[i], f, fore, r.X + 4, r.Y + 2);
					m_Rects.Add(r);
					x = r.Right + 6;
				}

				using (Pen pen = new Pen(ForeColor, 2f))
				{
					m_CrossRect = new Rectangle(Width - 22, 4, 16, 16);
					g.DrawLine(pen, m_CrossRect.Left + 4, m_CrossRect.Top + 4, m_CrossRect.Right - 4, m_CrossRect.Bottom - 4);
					g.DrawLine(pen, m_CrossRect.Right - 4, m_CrossRect.Top + 4, m_CrossRect.Left + 4, m_CrossRect.Bottom - 4);
					int bx = m_CrossRect.Left - 18;
					m_MaxRect = m_MaxButton ? new Rectangle(bx, 4, 16, 16) : Rectangle.Empty;
					if (m_MaxButton) { g.DrawRectangle(pen, bx + 4, 8, 8, 8); bx -= 18; }
					m_MinRect = m_MinButton ? new Rectangle(bx, 4, 16, 16) : Rectangle.Empty;
					if (m_MinButton) g.DrawLine(pen, bx + 4, 16, bx + 12, 16);
				}
			}
			base.OnPaint(e);
		}
		#endregion

		#region Mouse
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left) return;
			Form form = FindForm();
			if (m_CrossRect.Contains(e.Location))
			{
				if (ActiveClose && OnCrossClicked != null) OnCrossClicked(this, EventArgs.Empty);
				return;
			}
			if (m_MaxRect.Contains(e.Location) && form != null)
			{
				form.WindowState = form.WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
				return;
			}
			if (m_MinRect.Contains(e.Location) && form != null)
			{
				form.WindowState = FormWindowState.Minimized;
				return;
			}
			for (int i = 0; i < m_Rects.Count; i++)
				if (((Rectangle)m_Rects[i]).Contains(e.Location))
				{
					if (i != m_ActiveTabIndex) ActiveTabIndex = i;
					return;
				}
			m_Dragging = form != null && form.FormBorderStyle == FormBorderStyle.None;
			m_DragStart = e.Location;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!m_Dragging) return;
			Form form = FindForm();
			form.Location = new Point(form.Left + e.X - m_DragStart.X, form.Top + e.Y - m_DragStart.Y);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			m_Dragging = false;
		}
		#endregion
	}
}
