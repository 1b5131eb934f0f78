using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.CallCenter.Resources
{
	/// <summary>
	/// The table of the Abonents tab of the resources board: a row for each operator of the task
	/// (Items, CGuidString), a column for each abonent state (States, CIntString), and in each cell
	/// how many of the task's abonents the operator has in that state (CrossValues: operator id →
	/// state id → count). Where CanDragDrop, a cell dragged onto another operator's row moves
	/// those abonents to him: OnMoveAbonents gets {from operator, to operator, state, count}.
	/// </summary>
	public class OperAbonentGrid : UserControl
	{
		private const int RowHeight = 22, NameWidth = 200, CellWidth = 90, HeaderHeight = 40;

		private ArrayList m_Items = new ArrayList();
		private ArrayList m_States = new ArrayList();
		private Hashtable m_CrossValues = new Hashtable();
		private string m_Caption = "";
		private Color m_BaseColor = Color.SteelBlue;
		private Point m_DragFrom = Point.Empty;
		private bool m_Dragging;

		public event CommonHandler OnMoveAbonents;

		public OperAbonentGrid()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			AutoScroll = true;
			BackColor = Color.White;
		}

		public string Caption { get { return m_Caption; } set { m_Caption = value ?? ""; Invalidate(); } }
		public Color BaseColor { get { return m_BaseColor; } set { m_BaseColor = value; Invalidate(); } }
		/// <summary>How many abonents the task has in the states shown.</summary>
		public int TotalCount { get; set; }
		/// <summary>Whether abonents may be moved between operators (a task that hands each operator his own abonents).</summary>
		public bool CanDragDrop { get; set; }

		/// <summary>The operators (CGuidString), a row each.</summary>
		public ArrayList Items { get { return m_Items; } set { m_Items = value ?? new ArrayList(); UpdateSize(); } }

		/// <summary>The abonent states (CIntString), a column each.</summary>
		public ArrayList States { get { return m_States; } set { m_States = value ?? new ArrayList(); UpdateSize(); } }

		/// <summary>Operator id → (state id → count of abonents).</summary>
		public Hashtable CrossValues { get { return m_CrossValues; } set { m_CrossValues = value ?? new Hashtable(); Invalidate(); } }

		/// <summary>How many abonents of the state the operator of the row has.</summary>
		public int GetCount(int row, int column)
		{
			Hashtable h = m_CrossValues[((CGuidString)m_Items[row]).Id] as Hashtable;
			object v = h == null ? null : h[((CIntString)m_States[column]).Id];
			return v is int ? (int)v : 0;
		}

		private void UpdateSize()
		{
			AutoScrollMinSize = new Size(NameWidth + CellWidth * m_States.Count, HeaderHeight + RowHeight * m_Items.Count);
			Invalidate();
		}

		/// <summary>The row and column of the point of the control (-1 outside).</summary>
		private Point CellAt(Point p)
		{
			int x = p.X - AutoScrollPosition.X, y = p.Y - AutoScrollPosition.Y;
			int row = y < HeaderHeight ? -1 : (y - HeaderHeight) / RowHeight;
			int col = x < NameWidth ? -1 : (x - NameWidth) / CellWidth;
			return new Point(col >= 0 && col < m_States.Count ? col : -1, row >= 0 && row < m_Items.Count ? row : -1);
		}

		/// <summary>Moves the abonents of the state (column) of one operator's row to another's.</summary>
		private void MoveAbonents(int fromrow, int torow, int column)
		{
			if (!CanDragDrop || fromrow == torow || fromrow < 0 || torow < 0 || column < 0) return;
			int count = GetCount(fromrow, column);
			if (count <= 0 || OnMoveAbonents == null) return;
			OnMoveAbonents(new object[] { m_Items[fromrow], m_Items[torow], m_States[column], count });
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Point c = CellAt(e.Location);
			m_Dragging = CanDragDrop && c.X >= 0 && c.Y >= 0;
			m_DragFrom = c;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!m_Dragging) return;
			m_Dragging = false;
			MoveAbonents(m_DragFrom.Y, CellAt(e.Location).Y, m_DragFrom.X);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
			using (Pen line = new Pen(Color.FromArgb(220, 220, 220)))
			using (SolidBrush bar = new SolidBrush(m_BaseColor))
			{
				g.DrawString(m_Caption, Font, Brushes.Gray, new RectangleF(4, 0, NameWidth - 8, HeaderHeight), ClientStatic.SF_NearCenter_dots);
				for (int c = 0; c < m_States.Count; c++)
					g.DrawString(((CIntString)m_States[c]).Name, Font, Brushes.Black, new RectangleF(NameWidth + c * CellWidth + 2, 0, CellWidth - 4, HeaderHeight), ClientStatic.SF_CenterCenter_dots);
				for (int r = 0; r < m_Items.Count; r++)
				{
					int y = HeaderHeight + r * RowHeight;
					g.DrawLine(line, 0, y, NameWidth + CellWidth * m_States.Count, y);
					g.DrawString(((CGuidString)m_Items[r]).Name, Font, Brushes.Black, new RectangleF(4, y, NameWidth - 8, RowHeight), ClientStatic.SF_NearCenter_dots);
					for (int c = 0; c < m_States.Count; c++)
					{
						int n = GetCount(r, c);
						if (n <= 0) continue;
						Rectangle cell = new Rectangle(NameWidth + c * CellWidth + 4, y + 4, CellWidth - 8, RowHeight - 8);
						if (TotalCount > 0) g.FillRectangle(bar, cell.X, cell.Y, Math.Max(1, cell.Width * n / TotalCount), cell.Height);
						g.DrawString(n.ToString(), Font, Brushes.Black, cell, ClientStatic.SF_CenterCenter_dots);
					}
				}
			}
		}
	}
}
