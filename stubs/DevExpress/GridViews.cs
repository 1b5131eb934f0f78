// Stand-in for DevExpress (not served): XtraGrid's BaseView and ColumnView (rows read from the data
// source, sorted, focused, edited) and their event types, as the client uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base.Handler;
using DevExpress.XtraGrid.Views.Base.ViewInfo;

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle; FocusedRowHandle = focusedRowHandle;
        }
        public int PrevFocusedRowHandle { get; private set; }
        public int FocusedRowHandle { get; private set; }
    }
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value) { RowHandle = rowHandle; Column = column; Value = value; }
        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object Value { get; private set; }
    }
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(int rowHandle, GridColumn column, object value, string displayText)
        {
            RowHandle = rowHandle; Column = column; Value = value; DisplayText = displayText;
        }
        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object Value { get; private set; }
        public string DisplayText { get; set; }
    }
    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

    /// <summary>Drawing of one cell; set Handled to skip the default drawing.</summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(Utils.Drawing.GraphicsCache cache, Rectangle bounds, AppearanceObject appearance,
            int rowHandle, GridColumn column, object cellValue, string displayText)
        {
            Cache = cache; Bounds = bounds; Appearance = appearance; RowHandle = rowHandle; Column = column;
            CellValue = cellValue; DisplayText = displayText;
        }
        public Utils.Drawing.GraphicsCache Cache { get; private set; }
        public Graphics Graphics { get { return Cache.Graphics; } }
        public Rectangle Bounds { get; private set; }
        public AppearanceObject Appearance { get; private set; }
        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object CellValue { get; private set; }
        public string DisplayText { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    /// <summary>Draws a view's view info; created by the view's registrator.</summary>
    public abstract class BaseViewPainter
    {
        protected BaseViewPainter(BaseView view) { View = view; }
        public BaseView View { get; private set; }
        public abstract void Draw(ViewDrawArgs e);
    }

    /// <summary>A view of a grid: finds its view info, handler and painter through the grid's registry.</summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        private GridControl m_GridControl;
        private BaseViewInfo m_ViewInfo;
        private BaseViewHandler m_Handler;
        private BaseViewPainter m_Painter;
        private BorderStyles m_BorderStyle = BorderStyles.Default;
        private int m_LockCount;

        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;

        protected BaseView() { PaintStyleName = "Default"; }

        protected virtual string ViewName { get { return "BaseView"; } }
        public string Name { get; set; }
        public object Tag { get; set; }
        public string PaintStyleName { get; set; }
        public BorderStyles BorderStyle { get { return m_BorderStyle; } set { m_BorderStyle = value; LayoutChanged(); } }
        public bool ActiveFilterEnabled { get; set; }

        public GridControl GridControl
        {
            get { return m_GridControl; }
            set
            {
                if (m_GridControl == value) return;
                GridControl prev = m_GridControl;
                m_GridControl = value;
                m_ViewInfo = null; m_Handler = null; m_Painter = null;
                if (value != null && !value.ViewCollection.Contains(this)) value.ViewCollection.Add(this);
                OnGridControlChanged(prev);
            }
        }

        protected virtual void OnGridControlChanged(GridControl prevControl) { }

        /// <summary>The registrator of this view kind: the grid's, else the standard grid view's.</summary>
        protected BaseInfoRegistrator Registrator
        {
            get
            {
                BaseInfoRegistrator r = m_GridControl == null ? null : m_GridControl.AvailableViews[ViewName];
                return r ?? new GridInfoRegistrator();
            }
        }

        public BaseViewInfo ViewInfo { get { return m_ViewInfo ?? (m_ViewInfo = Registrator.CreateViewInfo(this)); } }
        public BaseViewHandler Handler { get { return m_Handler ?? (m_Handler = Registrator.CreateHandler(this)); } }
        public BaseViewPainter Painter { get { return m_Painter ?? (m_Painter = Registrator.CreatePainter(this)); } }

        /// <summary>The view info, laid out for the grid's current size.</summary>
        public BaseViewInfo GetViewInfo()
        {
            BaseViewInfo vi = ViewInfo;
            vi.Calc(m_GridControl == null ? Rectangle.Empty : m_GridControl.ClientRectangle);
            return vi;
        }

        internal void Draw(Graphics g, Rectangle bounds)
        {
            BaseViewInfo vi = ViewInfo;
            vi.Calc(bounds);
            using (Utils.Drawing.GraphicsCache cache = new Utils.Drawing.GraphicsCache(g))
                Painter.Draw(CreateDrawArgs(cache, vi, bounds));
        }

        protected virtual ViewDrawArgs CreateDrawArgs(Utils.Drawing.GraphicsCache cache, BaseViewInfo viewInfo, Rectangle bounds)
        {
            return new ViewDrawArgs(cache, viewInfo, bounds);
        }

        public void Invalidate() { if (m_GridControl != null && m_LockCount == 0) m_GridControl.Invalidate(); }
        public virtual void LayoutChanged() { Invalidate(); }
        public virtual void BeginUpdate() { m_LockCount++; }
        public virtual void EndUpdate() { if (--m_LockCount <= 0) { m_LockCount = 0; LayoutChanged(); } }
        public bool IsLockUpdate { get { return m_LockCount > 0; } }
        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); }

        internal virtual void OnDataSourceChanged() { }
        public virtual void RefreshData() { Invalidate(); }
        internal virtual void OnVScroll(int value) { }

        protected internal virtual void RaiseClick(EventArgs e) { if (Click != null) Click(this, e); }
        protected internal virtual void RaiseDoubleClick(EventArgs e) { if (DoubleClick != null) DoubleClick(this, e); }
        protected internal virtual void RaiseKeyDown(KeyEventArgs e) { if (KeyDown != null) KeyDown(this, e); }
        protected internal virtual void RaiseKeyUp(KeyEventArgs e) { if (KeyUp != null) KeyUp(this, e); }
        protected internal virtual void RaiseKeyPress(KeyPressEventArgs e) { if (KeyPress != null) KeyPress(this, e); }
        protected internal virtual void RaiseMouseDown(MouseEventArgs e) { if (MouseDown != null) MouseDown(this, e); }
        protected internal virtual void RaiseMouseUp(MouseEventArgs e) { if (MouseUp != null) MouseUp(this, e); }
        protected internal virtual void RaiseMouseMove(MouseEventArgs e) { if (MouseMove != null) MouseMove(this, e); }
    }

    /// <summary>A view with columns: reads, sorts, focuses and edits the rows of the grid's data source.</summary>
    public abstract class ColumnView : BaseView
    {
        private readonly GridColumnCollection m_Columns;
        private readonly GridColumnSortInfoCollection m_SortInfo;
        private readonly List<GridColumn> m_VisibleOrder = new List<GridColumn>();
        private readonly List<int> m_Order = new List<int>();
        private readonly HashSet<int> m_Selected = new HashSet<int>();
        private IList m_List;
        private IBindingList m_Bound;
        private PropertyDescriptorCollection m_Properties;
        private int m_FocusedRowHandle = GridControl.InvalidRowHandle;
        private GridColumn m_FocusedColumn;

        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event CellValueChangedEventHandler CellValueChanged;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event CancelEventHandler ShowingEditor;
        public event EventHandler ShownEditor;
        public event EventHandler HiddenEditor;

        protected ColumnView(GridControl grid)
        {
            m_Columns = CreateColumnCollection();
            m_SortInfo = new GridColumnSortInfoCollection(this);
            OptionsBehavior = new ColumnViewOptionsBehavior(this);
            OptionsSelection = new ColumnViewOptionsSelection(this);
            ShowButtonMode = ShowButtonModeEnum.Default;
        }

        protected virtual GridColumnCollection CreateColumnCollection() { return new GridColumnCollection(this); }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridColumnCollection Columns { get { return m_Columns; } }
        public GridColumnSortInfoCollection SortInfo { get { return m_SortInfo; } }
        public ColumnViewOptionsBehavior OptionsBehavior { get; private set; }
        public ColumnViewOptionsSelection OptionsSelection { get; private set; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }

        public GridColumnReadOnlyCollection VisibleColumns { get { return new GridColumnReadOnlyCollection(m_VisibleOrder); } }

        // ----- columns -----

        internal int GetColumnVisibleIndex(GridColumn column) { return m_VisibleOrder.IndexOf(column); }

        internal void SetColumnVisibleIndex(GridColumn column, int index)
        {
            m_VisibleOrder.Remove(column);
            if (index >= 0 && m_Columns.Contains(column)) m_VisibleOrder.Insert(Math.Min(index, m_VisibleOrder.Count), column);
            LayoutChanged();
        }

        internal virtual int GetColumnVisibleWidth(GridColumn column) { return column.Width; }

        internal void OnColumnAdded(GridColumn column)
        {
            if (column.PendingVisibleIndex >= 0 && !m_VisibleOrder.Contains(column))
                m_VisibleOrder.Insert(Math.Min(column.PendingVisibleIndex, m_VisibleOrder.Count), column);
            if (column.m_SortOrder != ColumnSortOrder.None && column.m_PendingSortIndex >= 0) m_SortInfo.SetColumnIndex(column, column.m_PendingSortIndex);
            else if (column.m_SortOrder != ColumnSortOrder.None) m_SortInfo.SetColumnOrder(column, column.m_SortOrder);
            LayoutChanged();
        }

        internal void OnColumnRemoved(GridColumn column)
        {
            m_VisibleOrder.Remove(column);
            m_SortInfo.RemoveColumn(column);
            if (m_FocusedColumn == column) m_FocusedColumn = null;
            LayoutChanged();
        }

        public GridColumn FocusedColumn
        {
            get { return m_FocusedColumn; }
            set
            {
                if (m_FocusedColumn == value) return;
                m_FocusedColumn = value;
                Invalidate();
            }
        }

        // ----- data -----

        internal override void OnDataSourceChanged()
        {
            if (m_Bound != null) m_Bound.ListChanged -= Bound_ListChanged;
            m_List = null; m_Bound = null; m_Properties = null;
            object ds = GridControl == null ? null : GridControl.DataSource;
            if (ds != null)
            {
                m_List = ListBindingHelper.GetList(ds, GridControl.DataMember) as IList;
                if (m_List == null && ds is IEnumerable)
                {
                    ArrayList copy = new ArrayList();
                    foreach (object o in (IEnumerable)ds) copy.Add(o);
                    m_List = copy;
                }
                m_Properties = m_List == null ? null : ListBindingHelper.GetListItemProperties(m_List);
                m_Bound = m_List as IBindingList;
                if (m_Bound != null) m_Bound.ListChanged += Bound_ListChanged;
                if (m_Columns.Count == 0 && OptionsBehavior.AutoPopulateColumns) PopulateColumns();
            }
            m_Selected.Clear();
            BuildOrder();
            m_FocusedRowHandle = GridControl.InvalidRowHandle;
            SetFocusedRowCore(RowCount > 0 ? 0 : GridControl.InvalidRowHandle);
            LayoutChanged();
        }

        private void Bound_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded || e.ListChangedType == ListChangedType.PropertyDescriptorDeleted
                || e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
                m_Properties = ListBindingHelper.GetListItemProperties(m_List);
            RefreshData();
        }

        /// <summary>Creates a visible column for each field of the data source.</summary>
        public virtual void PopulateColumns()
        {
            if (m_Properties == null) return;
            BeginUpdate();
            m_Columns.Clear();
            foreach (PropertyDescriptor p in m_Properties) m_Columns.AddField(p.Name).Caption = p.DisplayName;
            EndUpdate();
        }

        /// <summary>Reads the rows again, keeping the focused row where it can.</summary>
        public override void RefreshData()
        {
            // A list that was empty when bound has its fields read once it holds rows.
            if (m_List != null && (m_Properties == null || m_Properties.Count == 0)) m_Properties = ListBindingHelper.GetListItemProperties(m_List);
            object focused = GetFocusedRow();
            BuildOrder();
            int h = focused == null ? GridControl.InvalidRowHandle : GetRowHandleOfObject(focused);
            if (h == GridControl.InvalidRowHandle && RowCount > 0) h = Math.Max(0, Math.Min(m_FocusedRowHandle, RowCount - 1));
            m_FocusedRowHandle = GridControl.InvalidRowHandle;
            SetFocusedRowCore(h);
            LayoutChanged();
        }

        public void RefreshRow(int rowHandle) { Invalidate(); }

        internal void OnSortChanged()
        {
            if (m_List == null) { LayoutChanged(); return; }
            object focused = GetFocusedRow();
            BuildOrder();
            int h = focused == null ? m_FocusedRowHandle : GetRowHandleOfObject(focused);
            m_FocusedRowHandle = GridControl.InvalidRowHandle;
            SetFocusedRowCore(h);
            LayoutChanged();
        }

        private void BuildOrder()
        {
            m_Order.Clear();
            if (m_List == null) return;
            for (int i = 0; i < m_List.Count; i++) m_Order.Add(i);
            if (m_SortInfo.Count == 0) return;
            List<GridColumnSortInfo> keys = new List<GridColumnSortInfo>(m_SortInfo);
            m_Order.Sort((a, b) =>
            {
                foreach (GridColumnSortInfo k in keys)
                {
                    int c = CompareValues(GetValue(m_List[a], k.Column.FieldName), GetValue(m_List[b], k.Column.FieldName));
                    if (c != 0) return k.SortOrder == ColumnSortOrder.Descending ? -c : c;
                }
                return a.CompareTo(b);
            });
        }

        private static int CompareValues(object x, object y)
        {
            bool xn = x == null || x is DBNull, yn = y == null || y is DBNull;
            if (xn || yn) return xn == yn ? 0 : xn ? -1 : 1;
            if (x.GetType() == y.GetType() && x is IComparable) return ((IComparable)x).CompareTo(y);
            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
        }

        private PropertyDescriptor FindProperty(string fieldName)
        {
            if (m_Properties == null || string.IsNullOrEmpty(fieldName)) return null;
            return m_Properties.Find(fieldName, false) ?? m_Properties.Find(fieldName, true);
        }

        /// <summary>The field of a row: the list's property, or the row's own when the row is of another type.</summary>
        private PropertyDescriptor FindProperty(object row, string fieldName)
        {
            PropertyDescriptor p = FindProperty(fieldName);
            if (row == null || string.IsNullOrEmpty(fieldName) || (p != null && (row is ICustomTypeDescriptor || p.ComponentType.IsInstanceOfType(row)))) return p;
            PropertyDescriptorCollection own = TypeDescriptor.GetProperties(row);
            return own.Find(fieldName, false) ?? own.Find(fieldName, true);
        }

        private object GetValue(object row, string fieldName)
        {
            PropertyDescriptor p = FindProperty(row, fieldName);
            return p == null ? null : p.GetValue(row);
        }

        public object DataSource { get { return m_List; } }
        public int RowCount { get { return m_Order.Count; } }

        public bool IsValidRowHandle(int rowHandle) { return rowHandle >= 0 && rowHandle < m_Order.Count; }

        /// <summary>The index in the data source of the row at a handle, or -1.</summary>
        public int GetDataSourceRowIndex(int rowHandle) { return IsValidRowHandle(rowHandle) ? m_Order[rowHandle] : -1; }

        /// <summary>The row handle of a data source index, or InvalidRowHandle.</summary>
        public int GetRowHandle(int dataSourceIndex)
        {
            int h = m_Order.IndexOf(dataSourceIndex);
            return h >= 0 ? h : GridControl.InvalidRowHandle;
        }

        public int GetVisibleIndex(int rowHandle) { return IsValidRowHandle(rowHandle) ? rowHandle : -1; }
        public int GetVisibleRowHandle(int visibleIndex) { return IsValidRowHandle(visibleIndex) ? visibleIndex : GridControl.InvalidRowHandle; }

        // The row is read from the list as it is now: a row the list no longer holds (a plain list the
        // caller emptied since the last refresh) is none, as the grid's data controller answers.
        public object GetRow(int rowHandle) { return IsValidRowHandle(rowHandle) && m_Order[rowHandle] < m_List.Count ? m_List[m_Order[rowHandle]] : null; }
        public object GetFocusedRow() { return GetRow(m_FocusedRowHandle); }
        public DataRow GetDataRow(int rowHandle) { DataRowView v = GetRow(rowHandle) as DataRowView; return v == null ? null : v.Row; }

        private int GetRowHandleOfObject(object row)
        {
            for (int h = 0; h < m_Order.Count; h++) if (Equals(m_List[m_Order[h]], row)) return h;
            return GridControl.InvalidRowHandle;
        }

        public object GetRowCellValue(int rowHandle, GridColumn column) { return column == null ? null : GetRowCellValue(rowHandle, column.FieldName); }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            object row = GetRow(rowHandle);
            return row == null ? null : GetValue(row, fieldName);
        }

        public object GetFocusedRowCellValue(GridColumn column) { return GetRowCellValue(m_FocusedRowHandle, column); }
        public object GetFocusedRowCellValue(string fieldName) { return GetRowCellValue(m_FocusedRowHandle, fieldName); }

        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            object v = GetRowCellValue(rowHandle, column);
            string text = v == null || v is DBNull ? "" : v.ToString();
            if (CustomColumnDisplayText != null)
            {
                CustomColumnDisplayTextEventArgs a = new CustomColumnDisplayTextEventArgs(rowHandle, column, v, text);
                CustomColumnDisplayText(this, a);
                text = a.DisplayText ?? "";
            }
            return text;
        }

        /// <summary>Writes a cell's value into its row, converted to the field's type, and raises CellValueChanged.</summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            object row = GetRow(rowHandle);
            PropertyDescriptor p = column == null ? null : FindProperty(row, column.FieldName);
            if (row == null || p == null || p.IsReadOnly) return;
            object converted = ConvertTo(value, p.PropertyType);
            IEditableObject edit = row as IEditableObject;
            if (edit != null) edit.BeginEdit();
            p.SetValue(row, converted);
            if (edit != null) edit.EndEdit();
            if (CellValueChanged != null) CellValueChanged(this, new CellValueChangedEventArgs(rowHandle, column, converted));
            Invalidate();
        }

        public void SetRowCellValue(int rowHandle, string fieldName, object value) { SetRowCellValue(rowHandle, m_Columns[fieldName], value); }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : (type == typeof(object) ? value : null);
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(value)) return value;
            if (value is string && ((string)value).Length == 0 && Nullable.GetUnderlyingType(type) != null) return null;
            TypeConverter tc = TypeDescriptor.GetConverter(t);
            if (tc.CanConvertFrom(value.GetType())) return tc.ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, value);
            return Convert.ChangeType(value, t, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>The first row whose field holds the value, or InvalidRowHandle.</summary>
        public int LocateByValue(string fieldName, object value)
        {
            for (int h = 0; h < m_Order.Count; h++)
            {
                object v = GetValue(m_List[m_Order[h]], fieldName);
                if (Equals(v, value) || (v != null && value != null && v.ToString() == value.ToString())) return h;
            }
            return GridControl.InvalidRowHandle;
        }

        public int LocateByValue(int startRowHandle, GridColumn column, object value)
        {
            int h = LocateByValue(column.FieldName, value);
            return h >= startRowHandle ? h : GridControl.InvalidRowHandle;
        }

        // ----- focus and selection -----

        public int FocusedRowHandle
        {
            get { return m_FocusedRowHandle; }
            set { SetFocusedRowCore(value); }
        }

        private void SetFocusedRowCore(int value)
        {
            if (RowCount == 0) value = GridControl.InvalidRowHandle;
            else if (value != GridControl.InvalidRowHandle) value = Math.Max(0, Math.Min(RowCount - 1, value));
            if (value == m_FocusedRowHandle) return;
            CloseEditor();
            int prev = m_FocusedRowHandle;
            m_FocusedRowHandle = value;
            if (!OptionsSelection.MultiSelect) { m_Selected.Clear(); if (value >= 0) m_Selected.Add(value); }
            MakeRowVisible(value);
            if (FocusedRowChanged != null) FocusedRowChanged(this, new FocusedRowChangedEventArgs(prev, value));
            Invalidate();
        }

        public virtual void MakeRowVisible(int rowHandle) { }

        public bool IsRowSelected(int rowHandle) { return m_Selected.Contains(rowHandle); }

        public int[] GetSelectedRows()
        {
            List<int> r = new List<int>(m_Selected);
            r.Sort();
            return r.ToArray();
        }

        public void SelectRow(int rowHandle) { if (IsValidRowHandle(rowHandle) && m_Selected.Add(rowHandle)) OnSelectionChanged(); }
        public void UnselectRow(int rowHandle) { if (m_Selected.Remove(rowHandle)) OnSelectionChanged(); }
        public void ClearSelection() { if (m_Selected.Count > 0) { m_Selected.Clear(); OnSelectionChanged(); } }

        public void SelectRange(int startRowHandle, int endRowHandle)
        {
            for (int h = Math.Min(startRowHandle, endRowHandle); h <= Math.Max(startRowHandle, endRowHandle); h++)
                if (IsValidRowHandle(h)) m_Selected.Add(h);
            OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            Invalidate();
        }

        // ----- in-place editing -----

        private Repository.GridInplaceEditor m_Editor;

        public bool IsEditing { get { return m_Editor != null; } }
        public Control ActiveEditor { get { return m_Editor == null ? null : m_Editor.Control; } }

        /// <summary>Whether the focused cell may be edited now.</summary>
        protected bool CanEditFocusedCell()
        {
            GridColumn c = m_FocusedColumn;
            if (!OptionsBehavior.Editable || OptionsBehavior.ReadOnly || c == null || !IsValidRowHandle(m_FocusedRowHandle)) return false;
            if (!c.OptionsColumn.AllowEdit || c.OptionsColumn.ReadOnly) return false;
            PropertyDescriptor p = FindProperty(GetRow(m_FocusedRowHandle), c.FieldName);
            return p != null && !p.IsReadOnly;
        }

        /// <summary>Opens an editor over the focused cell (after ShowingEditor, which may cancel).</summary>
        public virtual void ShowEditor()
        {
            if (m_Editor != null || GridControl == null || !CanEditFocusedCell()) return;
            CancelEventArgs ce = new CancelEventArgs();
            if (ShowingEditor != null) ShowingEditor(this, ce);
            if (ce.Cancel) return;
            Rectangle r = GetCellBounds(m_FocusedRowHandle, m_FocusedColumn);
            if (r.IsEmpty) return;
            PropertyDescriptor p = FindProperty(GetRow(m_FocusedRowHandle), m_FocusedColumn.FieldName);
            m_Editor = new Repository.GridInplaceEditor(this, m_FocusedColumn, p.PropertyType, GetRowCellValue(m_FocusedRowHandle, m_FocusedColumn));
            m_Editor.Show(GridControl, r);
            if (ShownEditor != null) ShownEditor(this, EventArgs.Empty);
        }

        internal bool CanEditFocusedCellInternal() { return CanEditFocusedCell(); }

        internal void TypeIntoEditor(char c) { if (m_Editor != null) m_Editor.Type(c); }

        internal virtual Rectangle GetCellBounds(int rowHandle, GridColumn column) { return Rectangle.Empty; }

        /// <summary>Writes the editor's value into the cell and closes it.</summary>
        public void CloseEditor() { CloseEditorCore(true); }
        public void HideEditor() { CloseEditorCore(false); }

        internal void CloseEditorCore(bool post)
        {
            Repository.GridInplaceEditor ed = m_Editor;
            if (ed == null) return;
            m_Editor = null;
            int row = m_FocusedRowHandle;
            GridColumn col = ed.Column;
            object value = ed.Value;
            bool changed = ed.Modified;
            bool hadFocus = ed.Control.ContainsFocus;
            ed.Dispose();
            if (hadFocus && GridControl != null) GridControl.Focus();
            if (post && changed)
            {
                try { SetRowCellValue(row, col, value); }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException || e is NotSupportedException) { }
            }
            if (HiddenEditor != null) HiddenEditor(this, EventArgs.Empty);
            Invalidate();
        }
    }

    public class ColumnViewOptionsBehavior
    {
        private readonly ColumnView m_View;
        private bool m_Editable = true, m_ReadOnly;
        internal ColumnViewOptionsBehavior(ColumnView view) { m_View = view; AutoPopulateColumns = true; AutoSelectAllInEditor = true; }
        public bool Editable { get { return m_Editable; } set { m_Editable = value; if (!value) m_View.CloseEditor(); } }
        public bool ReadOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public bool AutoPopulateColumns { get; set; }
        public bool AutoSelectAllInEditor { get; set; }
        public bool AutoUpdateTotalSummary { get; set; }
        public void BeginUpdate() { }
        public void EndUpdate() { m_View.LayoutChanged(); }
    }

    public class ColumnViewOptionsSelection
    {
        private readonly ColumnView m_View;
        internal ColumnViewOptionsSelection(ColumnView view) { m_View = view; EnableAppearanceFocusedCell = true; EnableAppearanceFocusedRow = true; EnableAppearanceHideSelection = true; }
        public bool MultiSelect { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; }
        public bool EnableAppearanceFocusedRow { get; set; }
        public bool EnableAppearanceHideSelection { get; set; }
        public void BeginUpdate() { }
        public void EndUpdate() { m_View.LayoutChanged(); }
    }
}

namespace DevExpress.XtraGrid.Views.Base.ViewInfo
{
    /// <summary>Layout of a view for given bounds.</summary>
    public abstract class BaseViewInfo
    {
        protected BaseViewInfo(BaseView view) { View = view; }
        public BaseView View { get; private set; }
        public Rectangle Bounds { get; protected set; }
        public virtual void Calc(Rectangle bounds) { Bounds = bounds; }
    }

    public class ViewDrawArgs
    {
        public ViewDrawArgs(Utils.Drawing.GraphicsCache cache, BaseViewInfo viewInfo, Rectangle bounds) { Cache = cache; ViewInfo = viewInfo; Bounds = bounds; }
        public Utils.Drawing.GraphicsCache Cache { get; private set; }
        public Graphics Graphics { get { return Cache.Graphics; } }
        public BaseViewInfo ViewInfo { get; private set; }
        public Rectangle Bounds { get; private set; }
    }
}

namespace DevExpress.XtraGrid.Views.Base.Handler
{
    /// <summary>Turns the grid's mouse and keyboard input into view actions.</summary>
    public class BaseViewHandler
    {
        public BaseViewHandler(BaseView view) { View = view; }
        public BaseView View { get; private set; }

        public virtual void OnMouseDown(MouseEventArgs e) { View.RaiseMouseDown(e); }
        public virtual void OnMouseUp(MouseEventArgs e) { View.RaiseMouseUp(e); }
        public virtual void OnMouseMove(MouseEventArgs e) { View.RaiseMouseMove(e); }
        public virtual void OnMouseWheel(MouseEventArgs e) { }
        public virtual void OnClick(EventArgs e) { View.RaiseClick(e); }
        public virtual void OnDoubleClick(EventArgs e) { View.RaiseDoubleClick(e); }
        public virtual void OnKeyDown(KeyEventArgs e) { View.RaiseKeyDown(e); }
        public virtual void OnKeyUp(KeyEventArgs e) { View.RaiseKeyUp(e); }
        public virtual void OnKeyPress(KeyPressEventArgs e) { View.RaiseKeyPress(e); }
    }
}
