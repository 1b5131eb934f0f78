using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public partial class OVerticalGrid
	{
		public partial class CDataColumn
		{
			/// <summary>The column's name (GetColumn finds it by this).</summary>
			public string Name = "";
			/// <summary>A hidden field takes no row.</summary>
			public bool Visible = true;
			/// <summary>The font of the column's cells in the header row.</summary>
			public Font HeaderFont;
		}

		public enum HitInfoTypeEnum
		{
			None,
			HeaderRow,
			HeaderColumn,
			Cell,
		}

		/// <summary>What lies under a point: a record's cell of a field, a header, or nothing.</summary>
		public class HitInfo
		{
			public HitInfoTypeEnum HitInfoType = HitInfoTypeEnum.None;
			/// <summary>The record (-1 for the header column).</summary>
			public int RowIndex = -1;
			/// <summary>The field's index in Columns (-1 for the header row).</summary>
			public int ColumnIndex = -1;
		}

		/// <summary>Raised when a cell is clicked; FocusedRowIndex and FocusedColumnIndex tell which.</summary>
		public event EventHandler CellSelected;

		/// <summary>The focused record.</summary>
		public int FocusedRowIndex { get; set; }
		/// <summary>The focused field, as its index in Columns.</summary>
		public int FocusedColumnIndex { get; set; } = -1;

		/// <summary>The number of records (the columns shown).</summary>
		public int RecordCount
		{
			get { return m_Data == null ? 0 : m_Data.Rows.Count; }
		}

		public bool IsValidRowIndex(int index)
		{
			return index >= 0 && index < RecordCount;
		}

		public bool IsValidColumnIndex(int index)
		{
			return Columns != null && index >= 0 && index < Columns.Length;
		}

		/// <summary>The value of a record's field.</summary>
		public object GetCellValue(int rowindex, int columnindex)
		{
			if (!IsValidRowIndex(rowindex) || !IsValidColumnIndex(columnindex)) return null;
			object v = m_Data.Rows[rowindex][Columns[columnindex].FieldName];
			return v is DBNull ? null : v;
		}

		public CDataColumn GetColumn(string name)
		{
			if (Columns != null)
				foreach (CDataColumn c in Columns)
					if (c.Name == name) return c;
			return null;
		}

		public void RefreshGrid()
		{
			Invalidate();
		}

		/// <summary>Where the point falls: the rows are the visible fields (but the header one) under the header row, the records stand side by side after the header column.</summary>
		public HitInfo CalcHitInfo(Point p)
		{
			HitInfo hi = new HitInfo();
			if (p.X < 0 || p.Y < 0 || Columns == null) return hi;
			int record = p.X < HeaderColumnWidth ? -1 : (p.X - HeaderColumnWidth) / Math.Max(1, ColumnWidth);
			if (record >= RecordCount) return hi;
			hi.RowIndex = record;
			if (p.Y < HeaderRowHeight)
			{
				hi.HitInfoType = HitInfoTypeEnum.HeaderRow;
				return hi;
			}
			int y = HeaderRowHeight;
			for (int i = 0; i < Columns.Length; i++)
			{
				CDataColumn c = Columns[i];
				if (c == HeaderColumn || !c.Visible) continue;
				if (p.Y < y + c.RowHeight)
				{
					hi.ColumnIndex = i;
					hi.HitInfoType = record < 0 ? HitInfoTypeEnum.HeaderColumn : HitInfoTypeEnum.Cell;
					return hi;
				}
				y += c.RowHeight;
			}
			return new HitInfo();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			HitInfo hi = CalcHitInfo(e.Location);
			if (hi.HitInfoType != HitInfoTypeEnum.Cell) return;
			FocusedRowIndex = hi.RowIndex;
			FocusedColumnIndex = hi.ColumnIndex;
			Invalidate();
			if (CellSelected != null) CellSelected(this, EventArgs.Empty);
		}
	}
}
