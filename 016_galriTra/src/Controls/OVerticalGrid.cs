using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// A grid turned on its side: each field of the data (a Columns entry) is a row, each record a
	/// column. The header row shows the values of HeaderColumn, the header column the fields'
	/// captions, and Caption sits in the corner. Cells can be drawn by the owner (CustomDrawCell).
	/// </summary>
	public partial class OVerticalGrid : UserControl
	{
		/// <summary>A field of the data, shown as a row.</summary>
		public partial class CDataColumn
		{
			public string FieldName = "";
			public string Caption = "";
			public int RowHeight = 20;
		}

		/// <summary>The drawing helpers of OGrid2, with pens of a width.</summary>
		public class GraphicsCache : OGrid2.GraphicsCache
		{
			public Pen GetPen(Color color, int width)
			{
				Pen p = GetPen(color);
				p.Width = width;
				return p;
			}
		}

		public class CustomDrawEventArgs : EventArgs
		{
			public Rectangle Bounds;
			public Rectangle TextBounds;
			public CDataColumn Column;
			public int RecordIndex;
			public object CellValue;
			public string DisplayText;
			public Color BackColor;
			public Color ForeColor;
			public Font Font;
			public StringFormat StringFormat;
			public bool IsHeaderRowCell;
			public bool IsHeaderColumnCell;
		}
		public delegate void CustomDrawHandler(object sender, CustomDrawEventArgs e);

		public event CustomDrawHandler CustomDrawCell;

		private DataTable m_Data;
		private int m_UpdateCount;
		private readonly GraphicsCache m_Cache = new GraphicsCache();

		public OVerticalGrid()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
			Columns = new CDataColumn[0];
		}

		private CDataColumn[] m_Columns;
		/// <summary>The fields, a row each; set to null, none (a view empties its grid so before it fills it again).</summary>
		public CDataColumn[] Columns { get { return m_Columns; } set { m_Columns = value ?? new CDataColumn[0]; } }
		/// <summary>The field whose values head the records' columns.</summary>
		public CDataColumn HeaderColumn { get; set; }
		public string Caption { get; set; } = "";
		public int HeaderColumnWidth { get; set; } = 120;
		public int HeaderRowHeight { get; set; } = 24;
		public int ColumnWidth { get; set; } = 80;
		public bool DrawBorder { get; set; } = true;
		public EColorGroup ColorGroup { get; set; }
		public GraphicsCache Cache { get { return m_Cache; } }

		/// <summary>A DataTable, or null.</summary>
		public object DataSource
		{
			get { return m_Data; }
			set { m_Data = value as DataTable; RefreshDataSource(); }
		}

		/// <summary>One row a field of the data.</summary>
		public void PopulateColumns()
		{
			List<CDataColumn> res = new List<CDataColumn>();
			if (m_Data != null)
				foreach (DataColumn c in m_Data.Columns)
					res.Add(new CDataColumn() { FieldName = c.ColumnName, Caption = c.Caption });
			Columns = res.ToArray();
		}

		public void BeginUpdate() { m_UpdateCount++; }
		public void EndUpdate() { if (m_UpdateCount > 0) m_UpdateCount--; RefreshDataSource(); }
		public void RefreshDataSource() { if (m_UpdateCount == 0) Invalidate(); }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Columns == null) return;
			Graphics g = e.Graphics;
			Color line = ClientColors.c_MainColor[(int)ColorGroup];
			Pen pen = m_Cache.GetPen(Color.FromArgb(80, line));
			int records = m_Data == null ? 0 : m_Data.Rows.Count;
			Cell(g, new Rectangle(0, 0, HeaderColumnWidth, HeaderRowHeight), null, -1, Caption, Caption, false, false, pen);
			for (int r = 0; r < records; r++)
			{
				object head = HeaderColumn == null ? null : m_Data.Rows[r][HeaderColumn.FieldName];
				Cell(g, new Rectangle(HeaderColumnWidth + r * ColumnWidth, 0, ColumnWidth, HeaderRowHeight), HeaderColumn, r, head, Convert.ToString(head), true, false, pen);
			}
			int y = HeaderRowHeight;
			foreach (CDataColumn c in Columns)
			{
				if (c == HeaderColumn || !c.Visible) continue;
				Cell(g, new Rectangle(0, y, HeaderColumnWidth, c.RowHeight), c, -1, c.Caption, c.Caption, false, true, pen);
				for (int r = 0; r < records; r++)
				{
					object v = m_Data.Rows[r][c.FieldName];
					Cell(g, new Rectangle(HeaderColumnWidth + r * ColumnWidth, y, ColumnWidth, c.RowHeight), c, r, v, Convert.ToString(v), false, false, pen);
				}
				y += c.RowHeight;
			}
			if (DrawBorder) g.DrawRectangle(m_Cache.GetPen(line), 0, 0, Width - 1, Height - 1);
		}

		private void Cell(Graphics g, Rectangle bounds, CDataColumn column, int record, object value, string text, bool headerrow, bool headercolumn, Pen pen)
		{
			CustomDrawEventArgs a = new CustomDrawEventArgs()
			{
				Bounds = bounds, TextBounds = bounds, Column = column, RecordIndex = record, CellValue = value,
				DisplayText = text ?? "", BackColor = headerrow || headercolumn ? Color.FromArgb(245, 245, 245) : BackColor,
				ForeColor = ForeColor, Font = Font, StringFormat = new StringFormat() { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter },
				IsHeaderRowCell = headerrow, IsHeaderColumnCell = headercolumn,
			};
			if (CustomDrawCell != null && record >= -1 && column != null) CustomDrawCell(this, a);
			g.FillRectangle(m_Cache.GetSolidBrush(a.BackColor), a.Bounds);
			g.DrawRectangle(pen, a.Bounds);
			g.DrawString(a.DisplayText, a.Font, m_Cache.GetSolidBrush(a.ForeColor), a.TextBounds, a.StringFormat);
		}
	}
}
