using System;
using System.Collections;
using System.Drawing;

namespace galriTra.Controls
{
	public partial class OGrid2
	{
		public partial class CDataColumn
		{
			/// <summary>The kinds of text editor a column's cells may have.</summary>
			public enum ETextEditorStyle
			{
				Default,
				Text,
			}

			/// <summary>The kind of text editor of the column's cells (the admin lines tables set it).</summary>
			public ETextEditorStyle TextEditorStyle = ETextEditorStyle.Default;
		}

		public partial class GraphicsCache
		{
			/// <summary>A pen of the colour and width (not kept: the caller's drawing disposes nothing).</summary>
			public Pen GetPen(Color color, float width)
			{
				return new Pen(color, width);
			}
		}

		/// <summary>A colour laid over another by its alpha, as painting one on the other gives.</summary>
		public static Color ColorOver(Color over, Color under)
		{
			return lanvaria.UI.Classes.CStatic.ColorOver(over, under);
		}

		/// <summary>The height of the column header row.</summary>
		public int ColumnPanelRowHeight
		{
			get { return HeaderHeight; }
		}

		/// <summary>The place of a row among those shown (handles are in shown order).</summary>
		public int GetVisibleIndex(int handle)
		{
			return IsValidRowHandle(handle) ? handle : InvalidRowHandle;
		}

		/// <summary>The height of all rows, with their separators.</summary>
		public int GetRowsHeight()
		{
			return RowCount * (RowHeight + RowSeparatorHeight);
		}

		/// <summary>The height of the grid's row area that no row fills.</summary>
		public int GetEmptyRowsHeight()
		{
			return Math.Max(0, ClientSize.Height - 2 * BorderWidth - HeaderHeight - GetRowsHeight());
		}

		private string m_HiddenSortField = "";

		/// <summary>
		/// Puts the rows whose member field (of the row objects, shown in no column) is greatest
		/// first, keeping the column's sort within each value (a search's matches on top); an empty
		/// field goes back to the column's sort alone.
		/// </summary>
		public void SortByHiddenField(string field)
		{
			m_HiddenSortField = field ?? "";
			RefreshDataSource();
		}

		/// <summary>The order of SortByHiddenField over the column's sort (a stable sort).</summary>
		private void ApplyHiddenSort()
		{
			if (m_HiddenSortField.Length == 0) return;
			int n = m_View.Count;
			object[] keys = new object[n];
			bool found;
			for (int h = 0; h < n; h++) keys[h] = ReadMember(GetRow(h), m_HiddenSortField, out found);
			int[] order = new int[n];
			for (int i = 0; i < n; i++) order[i] = i;
			Array.Sort(order, (a, b) =>
			{
				int c = -CompareValues(keys[a], keys[b]);
				return c != 0 ? c : a.CompareTo(b);
			});
			ArrayList view = new ArrayList(n);
			foreach (int i in order) view.Add(m_View[i]);
			m_View = view;
		}
	}
}
