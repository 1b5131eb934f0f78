using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The client's owner-drawn grid. Rows are the objects of DataSource (an IList, or a DataTable
	/// through IListSource); each column shows the property, field or data column named by its
	/// FieldName, or an unbound value given by CustomUnboundColumnData. A row handle is the row's
	/// place in the shown (sorted) order. A click on a header sorts by that column, a click on a row
	/// focuses it, and a click on the focused cell opens its column's ColumnEdit (or the grid's plain
	/// text editor) in the cell; the value it leaves is written back to the row and raised as CellValueChanged.
	/// </summary>
	public partial class OGrid2 : UserControl
	{
		public const int InvalidRowHandle = -1;

		#region Nested types
		/// <summary>A column of the grid.</summary>
		public partial class CDataColumn
		{
			public string Caption = "";
			public string FieldName = "";
			public string Name = "";
			public float Width = 100;
			public bool Visible = true;
			public int VisibleIndex = -1;
			public StringAlignment Alignment = StringAlignment.Near;
			public bool AllowSort = true;
			/// <summary>The editor shows only while a cell is edited, not over every cell of the column.</summary>
			public bool HideEditor = false;
			/// <summary>The column's cells have the grid's HighLightColor as background.</summary>
			public bool HighLighted = false;
			/// <summary>The in-place editor of the column's cells; null edits them in the grid's plain text editor.</summary>
			public IRepositoryItem ColumnEdit = null;
			/// <summary>A format for String.Format ("{0:dd.MM.yyyy}", or "dd.MM.yyyy") applied to the cell value.</summary>
			public FormatInfo DisplayFormat = new FormatInfo();
			public object Tag = null;
			public bool FixedWidth = false;
			internal int ColumnHandle = -1;

			public CDataColumn()
			{
			}

			public CDataColumn(string caption, string fieldName)
			{
				Caption = caption;
				FieldName = fieldName;
			}

			public override string ToString()
			{
				return Caption;
			}
		}

		public enum RowState
		{
			Unselected,
			RowSelected,
			RowFocused,
			RowHovered
		}

		/// <summary>Drawing helpers shared by custom draw handlers.</summary>
		public partial class GraphicsCache
		{
			private readonly Hashtable m_Brushes = new Hashtable();
			private readonly Hashtable m_Pens = new Hashtable();

			public SolidBrush GetSolidBrush(Color color)
			{
				SolidBrush b = m_Brushes[color] as SolidBrush;
				if (b == null) m_Brushes[color] = b = new SolidBrush(color);
				return b;
			}

			public Pen GetPen(Color color)
			{
				Pen p = m_Pens[color] as Pen;
				if (p == null) m_Pens[color] = p = new Pen(color);
				return p;
			}

			public Font GetFont(Font font, FontStyle style)
			{
				return new Font(font, style);
			}
		}

		public class CellAppearance
		{
			public Color BackColor;
			public Color ForeColor;
			public Font Font;
		}

		public class CustomDrawEventArgs : EventArgs
		{
			public Graphics Graphics;
			public Rectangle Bounds;
			public Rectangle TextBounds;
			public CDataColumn Column;
			public int RowHandle;
			public object CellValue;
			public string DisplayText;
			public CellAppearance Appearance = new CellAppearance();
			public GraphicsCache Cache;
			public StringFormat StringFormat;
			public RowState RowState;
			public bool IsHeaderColumnCell;
			public bool Handled;
		}
		public delegate void CustomDrawHandler(object sender, CustomDrawEventArgs e);

		public class FocusedRowChangedEventArgs : EventArgs
		{
			public int FocusedRowHandle;
			public object RowValue;
			public FocusedRowChangedEventArgs(int handle, object row) { FocusedRowHandle = handle; RowValue = row; }
		}
		public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

		public class CellValueChangedEventArgs : EventArgs
		{
			public int RowHandle;
			public CDataColumn Column;
			public object CellValue;
			public object RowValue;
			public CellValueChangedEventArgs(int handle, CDataColumn column, object value, object row) { RowHandle = handle; Column = column; CellValue = value; RowValue = row; }
		}
		public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

		public class CustomColumnDisplayTextEventArgs : EventArgs
		{
			public int RowHandle;
			public object RowObject;
			public CDataColumn Column;
			public object Value;
			public string DisplayText;
		}
		public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

		/// <summary>Asks for (IsGetData) or hands on (IsSetData) the value of an unbound cell.</summary>
		public class CustomColumnDataEventArgs : EventArgs
		{
			public int RowHandle;
			public CDataColumn Column;
			public bool IsGetData;
			public bool IsSetData;
			public object Value;
		}
		public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

		public class RowObjectEventArgs : EventArgs
		{
			public int RowHandle;
			public object Row;
			public RowObjectEventArgs(int handle, object row) { RowHandle = handle; Row = row; }
		}
		public delegate void RowObjectEventHandler(object sender, RowObjectEventArgs e);

		public class CustomRowBackColorEventArgs : EventArgs
		{
			public int RowHandle;
			public RowState RowState;
			public Color BackColor;
		}
		public delegate void CustomRowBackColorEventHandler(object sender, CustomRowBackColorEventArgs e);

		/// <summary>Lets the owner say how a cell of an editable column looks (combo or button edit).</summary>
		public class CustomDefineEditorArgs : EventArgs
		{
			public CDataColumn Column;
			public object RowValue;
			public bool IsComboBox;
			public bool IsButtonEdit;
			public bool Handled;
		}
		public delegate void CustomDefineEditorHandler(object sender, CustomDefineEditorArgs e);

		public class GridHitInfo
		{
			public bool InHeader;
			public bool InRow;
			public bool InRowCell;
			public Point HitPoint;
			public int RowHandle = InvalidRowHandle;
			public CDataColumn Column;
		}

		public class GridCellInfo
		{
			public int RowHandle;
			public CDataColumn Column;
			public Rectangle Bounds;
		}
		#endregion

		#region Fields
		private CDataColumn[] m_Columns = new CDataColumn[0];
		private object m_DataSource;
		private IList m_List = new ArrayList();
		private ArrayList m_View = new ArrayList();
		private readonly ArrayList m_Selected = new ArrayList();
		private int m_Focused = InvalidRowHandle;
		private int m_Hover = InvalidRowHandle;
		private CDataColumn m_SortColumn;
		private bool m_SortAscending = true;
		private int m_UpdateCount;
		private int m_TopPixel;
		private int m_LeftPixel;
		private readonly VScrollBar m_VScroll = new VScrollBar();
		private readonly HScrollBar m_HScroll = new HScrollBar();
		private IRepositoryItem m_Editor;
		private ORepositoryItemTextBox m_TextEditor;
		private CDataColumn m_EditColumn;
		private int m_EditRow = InvalidRowHandle;
		private CDataColumn m_ResizeColumn;
		private int m_ResizeStartX;
		private float m_ResizeStartWidth, m_ResizeScale;
		private readonly GraphicsCache m_Cache = new GraphicsCache();
		private readonly ToolTip m_ToolTip = new ToolTip();
		private string m_ToolTipText = "";
		private readonly Hashtable m_MemberCache = new Hashtable();
		#endregion

		public OGrid2()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = Color.White;
			Font = CGraphic.GetFont(CGraphic.DefaultFontSize);
			m_VScroll.Dock = DockStyle.Right;
			m_VScroll.Visible = false;
			m_VScroll.ValueChanged += delegate { TopPixel = m_VScroll.Value; };
			m_HScroll.Dock = DockStyle.Bottom;
			m_HScroll.Visible = false;
			m_HScroll.ValueChanged += delegate { m_LeftPixel = m_HScroll.Value; CloseEditor(); Invalidate(); };
			Controls.Add(m_VScroll);
			Controls.Add(m_HScroll);
		}

		#region Appearance
		public Color BorderColor = Color.Gray;
		public Color SelectColor = Color.FromArgb(229, 239, 218);
		public Color HoverColor = Color.FromArgb(40, Color.Gray);
		public Color HeaderColor = Color.FromArgb(240, 240, 240);
		public Color HighLightColor = Color.FromArgb(248, 251, 245);
		public Color LineColor = Color.LightGray;
		public Color DisabledBackColor = Color.FromArgb(240, 240, 240);
		public Color DisabledForeColor = Color.Gray;
		public Color SplitterColor = Color.Transparent;
		public Color SplitterDownColor = Color.DimGray;
		public bool DrawLines = true;
		public bool AllowColumnResize = true;
		public bool AllowSort = true;
		public bool AllowToolTip = false;
		public bool MultiSelect = false;
		/// <summary>Column widths are kept in the registry under the grid's name.</summary>
		public bool LoadColumnWidthFromRegistry = false;
		public bool ScrollToFocusedRowAfterSort = true;
		public int RowSeparatorHeight = 0;

		private int m_BorderWidth = 1;
		private int m_HeaderHeight = 22;
		private int m_RowHeight = 18;
		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;

		public int BorderWidth { get { return m_BorderWidth; } set { m_BorderWidth = value; UpdateScroll(); Invalidate(); } }
		public int HeaderHeight { get { return m_HeaderHeight; } set { m_HeaderHeight = value; UpdateScroll(); Invalidate(); } }
		public int RowHeight { get { return m_RowHeight; } set { m_RowHeight = Math.Max(1, value); UpdateScroll(); Invalidate(); } }
		public EColorGroup ColorGroup { get { return m_ColorGroup; } set { m_ColorGroup = value; Invalidate(); } }
		#endregion

		#region Events
		public event EventHandler SelectedIndexChanged;
		/// <summary>Raised with SelectedIndexChanged, carrying the focused row.</summary>
		public event FocusedRowChangedEventHandler FocusedRowChanged;
		public event CellValueChangedEventHandler CellValueChanged;
		public event CustomDrawHandler CustomDrawCell;
		public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
		public event CustomColumnDataEventHandler CustomUnboundColumnData;
		public event CustomRowBackColorEventHandler CustomRowBackColor;
		public event CustomDefineEditorHandler CustomDefineEditor;
		public event RowObjectEventHandler RowUpdated;
		public event CancelEventHandler ShowingEditor;
		public event EventHandler ShownEditor;
		public event EventHandler HiddenEditor;
		public event EventHandler TopPixelChanged;
		public event EventHandler EndSorting;
		#endregion

		#region Columns and data
		public CDataColumn[] Columns
		{
			get { return m_Columns; }
			set
			{
				CloseEditor();
				m_Columns = value ?? new CDataColumn[0];
				for (int i = 0; i < m_Columns.Length; i++) m_Columns[i].ColumnHandle = i;
				LoadWidths();
				if (m_SortColumn != null && Array.IndexOf(m_Columns, m_SortColumn) < 0) m_SortColumn = null;
				RefreshDataSource();
			}
		}

		/// <summary>The shown columns, in VisibleIndex order (columns without one keep their place).</summary>
		protected CDataColumn[] VisibleColumns
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (CDataColumn c in m_Columns) if (c.Visible) list.Add(c);
				CDataColumn[] arr = (CDataColumn[])list.ToArray(typeof(CDataColumn));
				int[] keys = new int[arr.Length];
				for (int i = 0; i < arr.Length; i++) keys[i] = (arr[i].VisibleIndex >= 0 ? arr[i].VisibleIndex : i) * 1000 + i;
				Array.Sort(keys, arr);
				return arr;
			}
		}

		public object DataSource
		{
			get { return m_DataSource; }
			set
			{
				m_DataSource = value;
				if (value is IListSource) m_List = ((IListSource)value).GetList();
				else m_List = value as IList ?? new ArrayList();
				// A new list is shown at once, inside a data update too: the rows a caller then finds
				// and focuses (LocateByValue, FocusedRowHandle) are the new list's.
				int updates = m_UpdateCount;
				m_UpdateCount = 0;
				RefreshDataSource();
				m_UpdateCount = updates;
			}
		}

		/// <summary>Rebuilds the shown rows from DataSource, keeping the sort and the focused object.</summary>
		public void RefreshDataSource()
		{
			if (m_UpdateCount > 0) return;
			object focused = GetRow(m_Focused);
			ArrayList selected = new ArrayList();
			foreach (int h in m_Selected) selected.Add(GetRow(h));
			CloseEditor();
			m_View = new ArrayList();
			for (int i = 0; i < m_List.Count; i++) m_View.Add(i);
			ApplySort();
			ApplyHiddenSort();
			m_Selected.Clear();
			foreach (object o in selected) { int h = FindHandle(o); if (h >= 0) m_Selected.Add(h); }
			int oldFocused = m_Focused;
			m_Focused = focused != null ? FindHandle(focused) : Math.Min(m_Focused, m_View.Count - 1);
			if (m_Focused < 0 && m_View.Count > 0 && oldFocused >= 0) m_Focused = Math.Min(oldFocused, m_View.Count - 1);
			UpdateScroll();
			Invalidate();
			if (m_Focused != oldFocused || focused != GetRow(m_Focused)) RaiseFocusChanged();
		}

		public void BeginUpdate() { m_UpdateCount++; }
		public void EndUpdate() { if (m_UpdateCount > 0) m_UpdateCount--; RefreshDataSource(); }
		public void BeginDataUpdate() { BeginUpdate(); }
		public void EndDataUpdate() { EndUpdate(); }

		public int RowCount { get { return m_View.Count; } }

		public bool IsValidRowHandle(int handle)
		{
			return handle >= 0 && handle < m_View.Count;
		}

		public int GetDataSourceRowIndex(int handle)
		{
			return IsValidRowHandle(handle) ? (int)m_View[handle] : -1;
		}

		/// <summary>The handle of the row at the given index of DataSource.</summary>
		public int GetRowHandle(int dataSourceIndex)
		{
			return m_View.IndexOf(dataSourceIndex);
		}

		public object GetRow(int handle)
		{
			int i = GetDataSourceRowIndex(handle);
			return i >= 0 && i < m_List.Count ? m_List[i] : null;
		}

		public DataRow GetDataRow(int handle)
		{
			DataRowView v = GetRow(handle) as DataRowView;
			return v != null ? v.Row : GetRow(handle) as DataRow;
		}

		private int FindHandle(object row)
		{
			if (row == null) return InvalidRowHandle;
			for (int h = 0; h < m_View.Count; h++) if (ReferenceEquals(GetRow(h), row)) return h;
			for (int h = 0; h < m_View.Count; h++) if (row.Equals(GetRow(h))) return h;
			return InvalidRowHandle;
		}

		/// <summary>The value of a cell: the row's field, property or data column, else the unbound value.</summary>
		public object GetRowCellValue(int handle, CDataColumn column)
		{
			object row = GetRow(handle);
			if (row == null || column == null) return null;
			bool found;
			object value = ReadMember(row, column.FieldName, out found);
			if (!found && CustomUnboundColumnData != null)
			{
				CustomColumnDataEventArgs e = new CustomColumnDataEventArgs();
				e.RowHandle = handle; e.Column = column; e.IsGetData = true;
				CustomUnboundColumnData(this, e);
				value = e.Value;
			}
			else if (found && CustomUnboundColumnData != null && column.ColumnEdit != null)
			{
				// The owner may map the stored value to the item its editor lists.
				CustomColumnDataEventArgs e = new CustomColumnDataEventArgs();
				e.RowHandle = handle; e.Column = column; e.IsGetData = true; e.Value = value;
				CustomUnboundColumnData(this, e);
				value = e.Value;
			}
			return value;
		}

		public object GetFocusedRowCellValue(CDataColumn column)
		{
			return GetRowCellValue(m_Focused, column);
		}

		/// <summary>Writes a cell value into the row and raises CellValueChanged and RowUpdated.</summary>
		public void SetRowCellValue(int handle, CDataColumn column, object value)
		{
			object row = GetRow(handle);
			if (row == null || column == null) return;
			bool found;
			ReadMember(row, column.FieldName, out found);
			if (found && CustomUnboundColumnData != null && column.ColumnEdit != null)
			{
				// The owner may map its editor's item to the value the row stores, as GetRowCellValue asks it back.
				CustomColumnDataEventArgs e = new CustomColumnDataEventArgs();
				e.RowHandle = handle; e.Column = column; e.IsSetData = true; e.Value = value;
				CustomUnboundColumnData(this, e);
				value = e.Value;
			}
			if (!WriteMember(row, column.FieldName, value) && CustomUnboundColumnData != null)
			{
				CustomColumnDataEventArgs e = new CustomColumnDataEventArgs();
				e.RowHandle = handle; e.Column = column; e.IsSetData = true; e.Value = value;
				CustomUnboundColumnData(this, e);
			}
			if (CellValueChanged != null) CellValueChanged(this, new CellValueChangedEventArgs(handle, column, value, row));
			if (RowUpdated != null) RowUpdated(this, new RowObjectEventArgs(handle, row));
			InvalidateRow(handle);
		}

		private object ReadMember(object row, string name, out bool found)
		{
			found = false;
			if (string.IsNullOrEmpty(name)) return null;
			if (row is DataRowView)
			{
				DataRowView v = (DataRowView)row;
				if (!v.Row.Table.Columns.Contains(name)) return null;
				found = true;
				object o = v[name];
				return o == DBNull.Value ? null : o;
			}
			if (row is DataRow)
			{
				DataRow r = (DataRow)row;
				if (!r.Table.Columns.Contains(name)) return null;
				found = true;
				object o = r[name];
				return o == DBNull.Value ? null : o;
			}
			MemberInfo m = GetMember(row.GetType(), name);
			if (m == null) return null;
			found = true;
			return m is PropertyInfo ? ((PropertyInfo)m).GetValue(row, null) : ((FieldInfo)m).GetValue(row);
		}

		private bool WriteMember(object row, string name, object value)
		{
			if (string.IsNullOrEmpty(name)) return false;
			DataRow r = row is DataRowView ? ((DataRowView)row).Row : row as DataRow;
			if (r != null)
			{
				if (!r.Table.Columns.Contains(name)) return false;
				r[name] = value ?? DBNull.Value;
				return true;
			}
			MemberInfo m = GetMember(row.GetType(), name);
			if (m is PropertyInfo && ((PropertyInfo)m).CanWrite)
			{
				PropertyInfo p = (PropertyInfo)m;
				p.SetValue(row, ConvertTo(value, p.PropertyType), null);
				return true;
			}
			if (m is FieldInfo)
			{
				FieldInfo f = (FieldInfo)m;
				f.SetValue(row, ConvertTo(value, f.FieldType));
				return true;
			}
			return false;
		}

		private static object ConvertTo(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value)) return value;
			try { return Convert.ChangeType(value, type); }
			catch { return value; }
		}

		private MemberInfo GetMember(Type t, string name)
		{
			string key = t.FullName + "|" + name;
			if (m_MemberCache.ContainsKey(key)) return (MemberInfo)m_MemberCache[key];
			MemberInfo m = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			if (m == null) m = t.GetField(name, BindingFlags.Public | BindingFlags.Instance);
			m_MemberCache[key] = m;
			return m;
		}

		/// <summary>The text of a cell: the value through DisplayFormat, then CustomColumnDisplayText.</summary>
		public string GetDisplayText(int handle, CDataColumn column)
		{
			object value = GetRowCellValue(handle, column);
			string text;
			if (value == null) text = "";
			else if (!string.IsNullOrEmpty(column.DisplayFormat.FormatString))
			{
				string f = column.DisplayFormat.FormatString;
				try { text = f.Contains("{") ? string.Format(f, value) : string.Format("{0:" + f + "}", value); }
				catch { text = value.ToString(); }
			}
			else if (value is bool) text = "";
			else text = value.ToString();
			if (CustomColumnDisplayText != null)
			{
				CustomColumnDisplayTextEventArgs e = new CustomColumnDisplayTextEventArgs();
				e.RowHandle = handle; e.RowObject = GetRow(handle); e.Column = column; e.Value = value; e.DisplayText = text;
				CustomColumnDisplayText(this, e);
				text = e.DisplayText ?? "";
			}
			return text;
		}

		/// <summary>The first row from startRow on whose cell in the column equals the value, or -1.</summary>
		public int LocateByValue(int startRow, CDataColumn column, object value)
		{
			for (int h = Math.Max(0, startRow); h < m_View.Count; h++)
			{
				object v = GetRowCellValue(h, column);
				if (v == null ? value == null : v.Equals(value)) return h;
			}
			return InvalidRowHandle;
		}

		/// <summary>Removes the row from DataSource.</summary>
		public void DeleteRow(int handle)
		{
			int i = GetDataSourceRowIndex(handle);
			if (i < 0 || m_List.IsReadOnly || m_List.IsFixedSize) return;
			m_List.RemoveAt(i);
			RefreshDataSource();
		}
		#endregion

		#region Sorting
		public CDataColumn SortedColumn { get { return m_SortColumn; } }
		public bool SortAscending { get { return m_SortAscending; } }

		public void SortColumn(CDataColumn column, bool ascending)
		{
			m_SortColumn = column;
			m_SortAscending = ascending;
			RefreshDataSource();
			if (ScrollToFocusedRowAfterSort) MakeRowVisible(m_Focused);
		}

		public void SortColumn(int index, bool ascending)
		{
			if (index >= 0 && index < m_Columns.Length) SortColumn(m_Columns[index], ascending);
		}

		/// <summary>Back to DataSource order.</summary>
		public void ResetSort()
		{
			m_SortColumn = null;
			RefreshDataSource();
		}

		private void ApplySort()
		{
			if (m_SortColumn == null) return;
			int n = m_View.Count;
			object[] keys = new object[n];
			for (int h = 0; h < n; h++) keys[h] = GetRowCellValue(h, m_SortColumn);
			int[] order = new int[n];
			for (int i = 0; i < n; i++) order[i] = i;
			// A stable sort: equal values keep DataSource order.
			Array.Sort(order, (a, b) =>
			{
				int c = CompareValues(keys[a], keys[b]);
				if (!m_SortAscending) c = -c;
				return c != 0 ? c : a.CompareTo(b);
			});
			ArrayList view = new ArrayList(n);
			foreach (int i in order) view.Add(m_View[i]);
			m_View = view;
		}

		private static int CompareValues(object a, object b)
		{
			if (a == null) return b == null ? 0 : -1;
			if (b == null) return 1;
			if (a is IComparable && a.GetType() == b.GetType()) return ((IComparable)a).CompareTo(b);
			return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
		}
		#endregion

		#region Focus and selection
		public int FocusedRowHandle
		{
			get { return m_Focused; }
			set
			{
				int h = IsValidRowHandle(value) ? value : InvalidRowHandle;
				if (h == m_Focused) return;
				CloseEditor();
				m_Focused = h;
				if (!MultiSelect || !m_Selected.Contains(h)) { m_Selected.Clear(); if (h >= 0) m_Selected.Add(h); }
				Invalidate();
				RaiseFocusChanged();
			}
		}

		public CDataColumn FocusedColumn;

		public void SetFocusedRowHandleAndScroll(int handle)
		{
			FocusedRowHandle = handle;
			MakeRowVisible(m_Focused);
		}

		private void RaiseFocusChanged()
		{
			if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
			if (FocusedRowChanged != null) FocusedRowChanged(this, new FocusedRowChangedEventArgs(m_Focused, GetRow(m_Focused)));
		}

		public int[] GetSelectedRows()
		{
			if (m_Selected.Count == 0 && m_Focused >= 0) return new int[] { m_Focused };
			int[] arr = (int[])m_Selected.ToArray(typeof(int));
			Array.Sort(arr);
			return arr;
		}

		public int SelectedRowsCount { get { return GetSelectedRows().Length; } }

		public void SelectRow(int handle)
		{
			if (IsValidRowHandle(handle) && !m_Selected.Contains(handle)) m_Selected.Add(handle);
			Invalidate();
		}

		public void ClearSelection()
		{
			m_Selected.Clear();
			Invalidate();
		}
		#endregion

		#region Geometry and scrolling
		protected Rectangle DataArea
		{
			get
			{
				Rectangle r = ClientRectangle;
				r.Inflate(-m_BorderWidth, -m_BorderWidth);
				if (m_VScroll.Visible) r.Width -= m_VScroll.Width;
				if (m_HScroll.Visible) r.Height -= m_HScroll.Height;
				return r;
			}
		}

		private int RowStep { get { return m_RowHeight + RowSeparatorHeight; } }

		public int TopPixel
		{
			get { return m_TopPixel; }
			set
			{
				int max = Math.Max(0, m_View.Count * RowStep - (DataArea.Height - m_HeaderHeight));
				int v = Math.Max(0, Math.Min(value, max));
				if (v == m_TopPixel) return;
				m_TopPixel = v;
				CloseEditor();
				if (m_VScroll.Visible && m_VScroll.Value != v && v <= m_VScroll.Maximum) m_VScroll.Value = v;
				Invalidate();
				if (TopPixelChanged != null) TopPixelChanged(this, EventArgs.Empty);
			}
		}

		public int TopRowIndex
		{
			get { return m_TopPixel / RowStep; }
			set { TopPixel = value * RowStep; }
		}

		private int TotalColumnsWidth
		{
			get { float w = 0; foreach (CDataColumn c in VisibleColumns) w += c.Width; return (int)w; }
		}

		/// <summary>
		/// The factor the columns' widths are drawn at: callers give relative widths (10/20/7, or
		/// pixels that need not fill the grid), so they are stretched to fill its width; FixedWidth
		/// columns keep their pixels.
		/// </summary>
		private float WidthScale(CDataColumn[] cols)
		{
			float fixedWidth = 0, width = 0;
			foreach (CDataColumn c in cols) if (c.FixedWidth) fixedWidth += c.Width; else width += c.Width;
			return width > 0 ? Math.Max(1f, (DataArea.Width - fixedWidth) / width) : 1f;
		}

		private void UpdateScroll()
		{
			Rectangle r = ClientRectangle;
			r.Inflate(-m_BorderWidth, -m_BorderWidth);
			int content = m_View.Count * RowStep;
			bool v = content > r.Height - m_HeaderHeight;
			bool h = TotalColumnsWidth > r.Width - (v ? m_VScroll.Width : 0);
			if (h && !v) v = content > r.Height - m_HeaderHeight - m_HScroll.Height;
			m_VScroll.Visible = v;
			m_HScroll.Visible = h;
			Rectangle d = DataArea;
			if (v)
			{
				m_VScroll.Minimum = 0;
				m_VScroll.LargeChange = Math.Max(1, d.Height - m_HeaderHeight);
				m_VScroll.SmallChange = RowStep;
				m_VScroll.Maximum = content;
			}
			if (h)
			{
				m_HScroll.Minimum = 0;
				m_HScroll.LargeChange = Math.Max(1, d.Width);
				m_HScroll.Maximum = TotalColumnsWidth;
			}
			else m_LeftPixel = 0;
			TopPixel = m_TopPixel;
		}

		private void MakeRowVisible(int handle)
		{
			if (!IsValidRowHandle(handle)) return;
			int top = handle * RowStep;
			int height = DataArea.Height - m_HeaderHeight;
			if (top < m_TopPixel) TopPixel = top;
			else if (top + m_RowHeight > m_TopPixel + height) TopPixel = top + m_RowHeight - height;
		}

		/// <summary>The bounds of a column, including the header, in client coordinates.</summary>
		protected Rectangle ColumnBounds(CDataColumn column)
		{
			Rectangle d = DataArea;
			float x = d.Left - m_LeftPixel;
			CDataColumn[] cols = VisibleColumns;
			float scale = WidthScale(cols);
			for (int i = 0; i < cols.Length; i++)
			{
				float w = cols[i].FixedWidth ? cols[i].Width : cols[i].Width * scale;
				int left = (int)Math.Round(x), right = (int)Math.Round(x + w);
				// The last column fills what is left of the width.
				if (i == cols.Length - 1) right = Math.Max(right, d.Right);
				if (cols[i] == column) return new Rectangle(left, d.Top, right - left, d.Height);
				x += w;
			}
			return Rectangle.Empty;
		}

		public Rectangle GetCellBounds(int handle, CDataColumn column)
		{
			Rectangle c = ColumnBounds(column);
			Rectangle d = DataArea;
			return new Rectangle(c.X, d.Top + m_HeaderHeight + handle * RowStep - m_TopPixel, c.Width, m_RowHeight);
		}

		/// <summary>The cell of a row and a visible column (by its index), or null when there is none.</summary>
		public GridCellInfo GetGridCellInfo(int handle, int visibleColumnIndex)
		{
			CDataColumn[] cols = VisibleColumns;
			if (!IsValidRowHandle(handle) || visibleColumnIndex < 0 || visibleColumnIndex >= cols.Length) return null;
			GridCellInfo ci = new GridCellInfo();
			ci.RowHandle = handle;
			ci.Column = cols[visibleColumnIndex];
			ci.Bounds = GetCellBounds(handle, ci.Column);
			return ci;
		}

		public GridHitInfo CalcHitInfo(Point pt)
		{
			GridHitInfo hi = new GridHitInfo();
			hi.HitPoint = pt;
			Rectangle d = DataArea;
			if (!d.Contains(pt)) return hi;
			foreach (CDataColumn c in VisibleColumns)
				if (ColumnBounds(c).Contains(pt)) { hi.Column = c; break; }
			if (pt.Y < d.Top + m_HeaderHeight) { hi.InHeader = true; return hi; }
			int y = pt.Y - d.Top - m_HeaderHeight + m_TopPixel;
			int h = y / RowStep;
			if (IsValidRowHandle(h) && y % RowStep < m_RowHeight)
			{
				hi.InRow = true;
				hi.RowHandle = h;
				hi.InRowCell = hi.Column != null;
			}
			return hi;
		}

		/// <summary>Whether the rows need the vertical scroll bar.</summary>
		public bool IsScrollVisible()
		{
			return m_VScroll.Visible;
		}

		public void InvalidateRow(int handle)
		{
			Invalidate();
		}

		public void RefreshRow(int handle)
		{
			Invalidate();
		}
		#endregion

		#region Painting
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScroll();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.TextRenderingHint = CGraphic.TextRenderingHint;
			Rectangle d = DataArea;
			using (SolidBrush back = new SolidBrush(Enabled ? BackColor : DisabledBackColor)) g.FillRectangle(back, ClientRectangle);
			if (m_BorderWidth > 0)
				using (Pen p = new Pen(BorderColor, m_BorderWidth))
					g.DrawRectangle(p, m_BorderWidth / 2f, m_BorderWidth / 2f, Width - m_BorderWidth, Height - m_BorderWidth);
			g.SetClip(d);
			CDataColumn[] cols = VisibleColumns;
			int first = Math.Max(0, m_TopPixel / RowStep);
			for (int h = first; h < m_View.Count; h++)
			{
				int y = d.Top + m_HeaderHeight + h * RowStep - m_TopPixel;
				if (y > d.Bottom) break;
				PaintRow(g, h, y, cols);
			}
			if (m_HeaderHeight > 0) PaintHeader(g, d, cols);
			g.ResetClip();
			base.OnPaint(e);
		}

		private RowState GetRowState(int h)
		{
			if (h == m_Focused) return RowState.RowFocused;
			if (m_Selected.Contains(h)) return RowState.RowSelected;
			if (h == m_Hover) return RowState.RowHovered;
			return RowState.Unselected;
		}

		private void PaintRow(Graphics g, int h, int y, CDataColumn[] cols)
		{
			RowState state = GetRowState(h);
			Color rowBack = state == RowState.RowFocused || state == RowState.RowSelected ? SelectColor : BackColor;
			if (CustomRowBackColor != null)
			{
				CustomRowBackColorEventArgs re = new CustomRowBackColorEventArgs();
				re.RowHandle = h; re.RowState = state; re.BackColor = rowBack;
				CustomRowBackColor(this, re);
				rowBack = re.BackColor;
			}
			foreach (CDataColumn c in cols)
			{
				Rectangle cb = ColumnBounds(c);
				Rectangle r = new Rectangle(cb.X, y, cb.Width, m_RowHeight);
				CustomDrawEventArgs ce = new CustomDrawEventArgs();
				ce.Graphics = g; ce.Bounds = r; ce.Column = c; ce.RowHandle = h; ce.RowState = state; ce.Cache = m_Cache;
				ce.CellValue = GetRowCellValue(h, c);
				ce.DisplayText = GetDisplayText(h, c);
				ce.Appearance.BackColor = c.HighLighted && state == RowState.Unselected ? HighLightColor : rowBack;
				ce.Appearance.ForeColor = Enabled ? ForeColor : DisabledForeColor;
				ce.Appearance.Font = Font;
				ce.TextBounds = Rectangle.Inflate(r, -3, 0);
				ce.StringFormat = new StringFormat(StringFormatFlags.NoWrap);
				ce.StringFormat.Alignment = c.Alignment;
				ce.StringFormat.LineAlignment = StringAlignment.Center;
				ce.StringFormat.Trimming = StringTrimming.EllipsisCharacter;
				if (CustomDrawCell != null) CustomDrawCell(this, ce);
				if (!ce.Handled)
				{
					g.FillRectangle(m_Cache.GetSolidBrush(ce.Appearance.BackColor), r);
					if (ce.CellValue is bool && string.IsNullOrEmpty(ce.DisplayText))
						ControlPaint.DrawCheckBox(g, r.X + (r.Width - 13) / 2, r.Y + (r.Height - 13) / 2, 13, 13,
							(bool)ce.CellValue ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
					else
						g.DrawString(ce.DisplayText, ce.Appearance.Font, m_Cache.GetSolidBrush(ce.Appearance.ForeColor), ce.TextBounds, ce.StringFormat);
					if (c.ColumnEdit != null && !c.HideEditor && state == RowState.RowFocused) PaintEditorLook(g, c, h, r);
				}
				if (h == m_Hover && state == RowState.Unselected) g.FillRectangle(m_Cache.GetSolidBrush(HoverColor), r);
				if (DrawLines) g.DrawLine(m_Cache.GetPen(LineColor), r.Right - 1, r.Top, r.Right - 1, r.Bottom);
			}
			if (DrawLines)
			{
				Rectangle d = DataArea;
				g.DrawLine(m_Cache.GetPen(LineColor), d.Left, y + m_RowHeight - 1, d.Right, y + m_RowHeight - 1);
			}
		}

		/// <summary>A combo triangle or a button-edit box over the focused cell of an editable column.</summary>
		private void PaintEditorLook(Graphics g, CDataColumn c, int h, Rectangle r)
		{
			CustomDefineEditorArgs de = new CustomDefineEditorArgs();
			de.Column = c; de.RowValue = GetRow(h);
			de.IsComboBox = c.ColumnEdit is lanvariaComboBox2;
			if (CustomDefineEditor != null) CustomDefineEditor(this, de);
			if (de.IsComboBox)
				g.DrawImage(CGraphic.GetTriangePicture(false, BorderColor), r.Right - 16, r.Y + (r.Height - 16) / 2);
			else if (de.IsButtonEdit)
				g.DrawString("...", Font, m_Cache.GetSolidBrush(ForeColor), r.Right - 16, r.Y + 2);
		}

		private void PaintHeader(Graphics g, Rectangle d, CDataColumn[] cols)
		{
			Rectangle hr = new Rectangle(d.Left, d.Top, d.Width, m_HeaderHeight);
			g.FillRectangle(m_Cache.GetSolidBrush(BackColor), hr);
			g.FillRectangle(m_Cache.GetSolidBrush(HeaderColor), hr);
			StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
			sf.LineAlignment = StringAlignment.Center;
			sf.Trimming = StringTrimming.EllipsisCharacter;
			foreach (CDataColumn c in cols)
			{
				Rectangle cb = ColumnBounds(c);
				Rectangle r = new Rectangle(cb.X, d.Top, cb.Width, m_HeaderHeight);
				sf.Alignment = c.Alignment;
				Rectangle tr = Rectangle.Inflate(r, -3, 0);
				if (c == m_SortColumn) tr.Width -= 16;
				g.DrawString(TextFunctions.GetTextInWidth(g, c.Caption, Font, tr.Width), Font, m_Cache.GetSolidBrush(ForeColor), tr, sf);
				if (c == m_SortColumn)
					g.DrawImage(CGraphic.GetTriangePicture(m_SortAscending, BorderColor), r.Right - 17, r.Y + (r.Height - 16) / 2);
				Color split = m_ResizeColumn == c ? SplitterDownColor : (SplitterColor.A == 0 ? LineColor : SplitterColor);
				g.DrawLine(m_Cache.GetPen(split), r.Right - 1, r.Top + 3, r.Right - 1, r.Bottom - 3);
			}
			g.DrawLine(m_Cache.GetPen(BorderColor), d.Left, d.Top + m_HeaderHeight - 1, d.Right, d.Top + m_HeaderHeight - 1);
		}
		#endregion

		#region Mouse and keys
		private CDataColumn ColumnAtSplitter(Point pt)
		{
			if (!AllowColumnResize || pt.Y >= DataArea.Top + m_HeaderHeight) return null;
			foreach (CDataColumn c in VisibleColumns)
			{
				Rectangle b = ColumnBounds(c);
				if (!c.FixedWidth && Math.Abs(pt.X - b.Right) <= 3) return c;
			}
			return null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			if (e.Button != MouseButtons.Left) { SelectAt(e.Location, false); return; }
			CDataColumn split = ColumnAtSplitter(e.Location);
			if (split != null)
			{
				m_ResizeColumn = split;
				m_ResizeStartX = e.X;
				m_ResizeStartWidth = split.Width;
				m_ResizeScale = WidthScale(VisibleColumns);
				return;
			}
			GridHitInfo hi = CalcHitInfo(e.Location);
			if (hi.InHeader && hi.Column != null)
			{
				if (AllowSort && hi.Column.AllowSort)
				{
					// EndSorting tells of a user's sort (a screen sorts its rows before its own fields are set)
					SortColumn(hi.Column, m_SortColumn == hi.Column ? !m_SortAscending : true);
					if (EndSorting != null) EndSorting(this, EventArgs.Empty);
				}
				return;
			}
			if (!hi.InRow) return;
			bool wasFocusedCell = hi.RowHandle == m_Focused && hi.Column == FocusedColumn;
			SelectAt(e.Location, (ModifierKeys & Keys.Control) != 0);
			FocusedColumn = hi.Column;
			if (wasFocusedCell || (hi.Column != null && hi.Column.ColumnEdit is ORepositoryItemCheckEdit)) ShowEditor();
			// The press fell on the grid, not on the box shown after it: it ticks a check cell at once.
			ORepositoryItemCheckEdit check = m_Editor as ORepositoryItemCheckEdit;
			if (check != null && !check.Readonly) { check.Checked = !check.Checked; CloseEditor(); Focus(); }
		}

		private void SelectAt(Point pt, bool toggle)
		{
			GridHitInfo hi = CalcHitInfo(pt);
			if (!hi.InRow) return;
			if (MultiSelect && toggle)
			{
				if (m_Selected.Contains(hi.RowHandle)) m_Selected.Remove(hi.RowHandle);
				else m_Selected.Add(hi.RowHandle);
				Invalidate();
			}
			FocusedRowHandle = hi.RowHandle;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (m_ResizeColumn != null)
			{
				m_ResizeColumn.Width = Math.Max(10, m_ResizeStartWidth * m_ResizeScale + e.X - m_ResizeStartX) / m_ResizeScale;
				UpdateScroll();
				Invalidate();
				return;
			}
			Cursor = ColumnAtSplitter(e.Location) != null ? Cursors.VSplit : Cursors.Default;
			GridHitInfo hi = CalcHitInfo(e.Location);
			int hover = hi.InRow ? hi.RowHandle : InvalidRowHandle;
			if (hover != m_Hover) { m_Hover = hover; Invalidate(); }
			if (AllowToolTip)
			{
				string tip = hi.InRowCell ? GetDisplayText(hi.RowHandle, hi.Column) : "";
				if (tip != m_ToolTipText) { m_ToolTipText = tip; m_ToolTip.SetToolTip(this, tip); }
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (m_ResizeColumn != null)
			{
				SaveWidths();
				m_ResizeColumn = null;
				Invalidate();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (m_Hover != InvalidRowHandle) { m_Hover = InvalidRowHandle; Invalidate(); }
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			TopPixel -= e.Delta / 120 * RowStep * 3;
		}

		protected override bool IsInputKey(Keys keyData)
		{
			Keys k = keyData & Keys.KeyCode;
			return k == Keys.Up || k == Keys.Down || k == Keys.PageUp || k == Keys.PageDown || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled) return;
			int page = Math.Max(1, (DataArea.Height - m_HeaderHeight) / RowStep);
			switch (e.KeyCode)
			{
				case Keys.Up: SetFocusedRowHandleAndScroll(Math.Max(0, m_Focused - 1)); break;
				case Keys.Down: SetFocusedRowHandleAndScroll(Math.Min(m_View.Count - 1, m_Focused + 1)); break;
				case Keys.PageUp: SetFocusedRowHandleAndScroll(Math.Max(0, m_Focused - page)); break;
				case Keys.PageDown: SetFocusedRowHandleAndScroll(Math.Min(m_View.Count - 1, m_Focused + page)); break;
				case Keys.Home: if (e.Control) SetFocusedRowHandleAndScroll(0); break;
				case Keys.End: if (e.Control) SetFocusedRowHandleAndScroll(m_View.Count - 1); break;
				case Keys.F2:
				case Keys.Enter:
					if (FocusedColumn == null) foreach (CDataColumn c in VisibleColumns) if (c.ColumnEdit != null) { FocusedColumn = c; break; }
					ShowEditor();
					break;
			}
		}
		#endregion

		#region Editing
		public bool IsEditing { get { return m_Editor != null; } }

		/// <summary>Opens the column's editor over the focused cell, unless ShowingEditor cancels.</summary>
		public void ShowEditor()
		{
			CDataColumn column = FocusedColumn;
			if (column == null || !IsValidRowHandle(m_Focused) || m_Editor != null) return;
			if (ShowingEditor != null)
			{
				CancelEventArgs ce = new CancelEventArgs();
				ShowingEditor(this, ce);
				if (ce.Cancel) return;
			}
			// ShowingEditor may swap the column's editor; a column without one is edited as text.
			IRepositoryItem editor = column.ColumnEdit ?? (m_TextEditor ?? (m_TextEditor = new ORepositoryItemTextBox()));
			m_Editor = editor;
			m_EditColumn = column;
			m_EditRow = m_Focused;
			object value = GetRowCellValue(m_Focused, column);
			editor.Value = editor == m_TextEditor ? Convert.ToString(value) : value;
			editor.Parent = this;
			Rectangle r = GetCellBounds(m_Focused, column);
			editor.Bounds = r;
			editor.ColorGroup = m_ColorGroup;
			editor.Visible = true;
			editor.KeyDown += Editor_KeyDown;
			editor.ValueChanged += Editor_ValueChanged;
			((Control)editor).Leave += Editor_Leave;
			((Control)editor).Paint += Editor_Paint;
			editor.Focus();
			editor.SelectAll();
			if (ShownEditor != null) ShownEditor(this, new ShownEditorEventArgs(editor));
		}

		/// <summary>A box whose value is a list has no text of its own: it shows its cell as the owner draws it.</summary>
		private void Editor_Paint(object sender, PaintEventArgs e)
		{
			if (!(sender is PopupContainerEdit2) || !(((PopupContainerEdit2)sender).EditValue is ICollection) || CustomDrawCell == null) return;
			CustomDrawEventArgs ce = new CustomDrawEventArgs();
			ce.Graphics = e.Graphics; ce.Bounds = ((Control)sender).ClientRectangle; ce.Column = m_EditColumn; ce.RowHandle = m_EditRow; ce.RowState = RowState.RowFocused; ce.Cache = m_Cache;
			ce.CellValue = GetRowCellValue(m_EditRow, m_EditColumn);
			ce.Appearance.ForeColor = ForeColor; ce.Appearance.Font = Font;
			CustomDrawCell(this, ce);
		}

		private void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter) { e.Handled = true; CloseEditor(); Focus(); }
			else if (e.KeyCode == Keys.Escape) { e.Handled = true; AbortEditor(); Focus(); }
		}

		/// <summary>An editor raises ValueChanged when its value is committed (Enter, a pick).</summary>
		private void Editor_ValueChanged(object sender, EventArgs e)
		{
			if (sender == m_Editor) CloseEditor();
		}

		private void Editor_Leave(object sender, EventArgs e)
		{
			CloseEditor();
		}

		/// <summary>Writes the editor's value into the cell, when it changed, and hides the editor.</summary>
		public void CloseEditor()
		{
			HideEditorCore(true);
		}

		/// <summary>Hides the editor and drops its value.</summary>
		public void AbortEditor()
		{
			HideEditorCore(false);
		}

		private void HideEditorCore(bool save)
		{
			IRepositoryItem editor = m_Editor;
			if (editor == null) return;
			m_Editor = null;
			editor.KeyDown -= Editor_KeyDown;
			editor.ValueChanged -= Editor_ValueChanged;
			((Control)editor).Leave -= Editor_Leave;
			((Control)editor).Paint -= Editor_Paint;
			if (save && IsValidRowHandle(m_EditRow))
			{
				object old = GetRowCellValue(m_EditRow, m_EditColumn);
				if (editor == m_TextEditor) old = Convert.ToString(old);
				object value = editor.Value;
				if (ValidateEditor(ref value) && !(old == null ? value == null : old.Equals(value))) SetRowCellValue(m_EditRow, m_EditColumn, value);
			}
			editor.Visible = false;
			editor.Parent = null;
			if (HiddenEditor != null) HiddenEditor(this, EventArgs.Empty);
			Invalidate();
		}
		#endregion

		#region Registry widths and export
		private void LoadWidths()
		{
			if (!LoadColumnWidthFromRegistry || string.IsNullOrEmpty(Name)) return;
			foreach (CDataColumn c in m_Columns)
				c.Width = Convert.ToSingle(ClientStatic.Registry_Get("Grid_" + Name + "_" + c.Name, c.Width));
		}

		private void SaveWidths()
		{
			if (!LoadColumnWidthFromRegistry || string.IsNullOrEmpty(Name)) return;
			// The widths as drawn, in pixels: a relative width would lose its fraction.
			float scale = WidthScale(VisibleColumns);
			foreach (CDataColumn c in m_Columns)
				ClientStatic.Registry_Set("Grid_" + Name + "_" + c.Name, (int)Math.Round(c.FixedWidth ? c.Width : c.Width * scale));
		}

		/// <summary>Writes the shown rows and columns as text separated by semicolons.</summary>
		public void ExportToCsv(string fileName)
		{
			CDataColumn[] cols = VisibleColumns;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < cols.Length; i++) sb.Append(i > 0 ? ";" : "").Append(CsvField(cols[i].Caption));
			sb.AppendLine();
			for (int h = 0; h < m_View.Count; h++)
			{
				for (int i = 0; i < cols.Length; i++) sb.Append(i > 0 ? ";" : "").Append(CsvField(GetDisplayText(h, cols[i])));
				sb.AppendLine();
			}
			File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
		}

		private static string CsvField(string s)
		{
			s = s ?? "";
			return s.IndexOfAny(new char[] { ';', '"', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
		}
		#endregion
	}
}
