using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Resources
{
	/// <summary>
	/// The table of the Operators and Lines tabs of the resources board: a row for each resource
	/// (Items), a column for each task (Tasks), and in each cell the share of the resource's work
	/// the task takes, in percent (CrossValues: task id → resource id → share), drawn as a bar of
	/// BaseColor.
	/// </summary>
	public class TaskResourceGrid : UserControl, IoktellMouseWheel
	{
		private const int RowHeight = 22, NameWidth = 200, CellWidth = 90, HeaderHeight = 40;

		private ArrayList m_Items = new ArrayList();
		private ArrayList m_Tasks = new ArrayList();
		private Hashtable m_CrossValues = new Hashtable();
		private string m_Caption = "";
		private Color m_BaseColor = Color.Green;

		public TaskResourceGrid()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			AutoScroll = true;
			BackColor = Color.White;
		}

		/// <summary>The caption of the resources' column.</summary>
		public string Caption { get { return m_Caption; } set { m_Caption = value ?? ""; Invalidate(); } }
		public Color BaseColor { get { return m_BaseColor; } set { m_BaseColor = value; Invalidate(); } }

		/// <summary>The resources (CTaskResourceInfo), a row each.</summary>
		public ArrayList Items { get { return m_Items; } set { m_Items = value ?? new ArrayList(); UpdateSize(); } }

		/// <summary>The tasks (CTaskResourceInfo), a column each.</summary>
		public ArrayList Tasks { get { return m_Tasks; } set { m_Tasks = value ?? new ArrayList(); UpdateSize(); } }

		/// <summary>Task id → (resource id → share in percent).</summary>
		public Hashtable CrossValues { get { return m_CrossValues; } set { m_CrossValues = value ?? new Hashtable(); Invalidate(); } }

		/// <summary>The share of the resource's work in the task, in percent (0 when it does not serve the task).</summary>
		public double GetCross(Guid idtask, Guid idresource)
		{
			Hashtable h = m_CrossValues[idtask] as Hashtable;
			return h != null && h[idresource] is double ? (double)h[idresource] : 0;
		}

		private void UpdateSize()
		{
			AutoScrollMinSize = new Size(NameWidth + CellWidth * m_Tasks.Count, HeaderHeight + RowHeight * m_Items.Count);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
			using (Pen line = new Pen(Color.FromArgb(220, 220, 220)))
			using (SolidBrush bar = new SolidBrush(m_BaseColor))
			{
				g.DrawString(m_Caption, Font, Brushes.Gray, new RectangleF(4, 0, NameWidth - 8, HeaderHeight), ClientStatic.SF_NearCenter_dots);
				for (int c = 0; c < m_Tasks.Count; c++)
				{
					CTaskResourceInfo task = (CTaskResourceInfo)m_Tasks[c];
					g.DrawString(task.Name, Font, Brushes.Black, new RectangleF(NameWidth + c * CellWidth + 2, 0, CellWidth - 4, HeaderHeight), ClientStatic.SF_CenterCenter_dots);
				}
				for (int r = 0; r < m_Items.Count; r++)
				{
					CTaskResourceInfo res = (CTaskResourceInfo)m_Items[r];
					int y = HeaderHeight + r * RowHeight;
					g.DrawLine(line, 0, y, NameWidth + CellWidth * m_Tasks.Count, y);
					g.DrawString(res.Name, Font, Brushes.Black, new RectangleF(4, y, NameWidth - 8, RowHeight), ClientStatic.SF_NearCenter_dots);
					for (int c = 0; c < m_Tasks.Count; c++)
					{
						double v = GetCross(((CTaskResourceInfo)m_Tasks[c]).Id, res.Id);
						if (v <= 0) continue;
						Rectangle cell = new Rectangle(NameWidth + c * CellWidth + 4, y + 4, CellWidth - 8, RowHeight - 8);
						g.FillRectangle(bar, cell.X, cell.Y, (int)(cell.Width * Math.Min(v, 100) / 100), cell.Height);
						g.DrawString(Math.Round(v) + "%", Font, Brushes.Black, cell, ClientStatic.SF_CenterCenter_dots);
					}
				}
			}
		}

		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			AutoScrollPosition = new Point(-AutoScrollPosition.X, Math.Max(0, -AutoScrollPosition.Y - e.Delta / 120 * RowHeight * 3));
		}
	}
}
