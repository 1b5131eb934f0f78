// Stand-in for DevExpress (not served): XtraGrid's GridControl, the view registry and the columns,
// as the client uses them. The grid is a WinForms control that its main view paints and handles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    /// <summary>Shows the rows of DataSource (a list of objects, a DataTable or DataView) through its MainView.</summary>
    public class GridControl : Control, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = int.MinValue + 1;

        private readonly InfoCollection m_AvailableViews = new InfoCollection();
        private readonly ViewRepositoryCollection m_ViewCollection;
        private readonly ControlNavigator m_Navigator = new ControlNavigator();
        private readonly XtraEditors.VScrollBar m_VScroll = new XtraEditors.VScrollBar();
        private BaseView m_MainView;
        private object m_DataSource;
        private string m_DataMember = "";
        private int m_LockCount;

        public GridControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            m_ViewCollection = new ViewRepositoryCollection(this);
            RegisterAvailableViewsCore(m_AvailableViews);
            m_VScroll.Visible = false;
            m_VScroll.TabStop = false;
            m_VScroll.ValueChanged += delegate { if (m_MainView != null) m_MainView.OnVScroll(m_VScroll.Value); };
            Controls.Add(m_VScroll);
            Size = new Size(400, 200);
        }

        /// <summary>The views this grid can create by name.</summary>
        public InfoCollection AvailableViews { get { return m_AvailableViews; } }

        protected virtual void RegisterAvailableViewsCore(InfoCollection collection)
        {
            collection.Add(new GridInfoRegistrator());
        }

        protected virtual BaseView CreateDefaultView() { return CreateView("GridView"); }

        /// <summary>Creates a view through the registrator registered under viewName.</summary>
        public BaseView CreateView(string viewName)
        {
            BaseInfoRegistrator r = m_AvailableViews[viewName];
            return r == null ? null : r.CreateView(this);
        }

        [DefaultValue(null)]
        public BaseView MainView
        {
            get
            {
                if (m_MainView == null && !IsDisposed)
                {
                    BaseView v = CreateDefaultView();
                    if (m_MainView == null) MainView = v;
                }
                return m_MainView;
            }
            set
            {
                if (m_MainView == value) return;
                m_MainView = value;
                if (value != null)
                {
                    if (!m_ViewCollection.Contains(value)) m_ViewCollection.Add(value);
                    if (value.GridControl != this) value.GridControl = this;
                    value.OnDataSourceChanged();
                }
                Invalidate();
            }
        }

        public ViewRepositoryCollection ViewCollection { get { return m_ViewCollection; } }
        public ControlNavigator EmbeddedNavigator { get { return m_Navigator; } }

        /// <summary>A list of objects, a DataTable, DataView, DataSet (with DataMember) or IListSource.</summary>
        [DefaultValue(null)]
        public object DataSource
        {
            get { return m_DataSource; }
            set { m_DataSource = value; if (m_MainView != null || value != null) MainView.OnDataSourceChanged(); }
        }

        [DefaultValue("")]
        public string DataMember
        {
            get { return m_DataMember; }
            set { m_DataMember = value ?? ""; if (m_MainView != null) m_MainView.OnDataSourceChanged(); }
        }

        /// <summary>Reads the data source again.</summary>
        public void RefreshDataSource() { if (m_MainView != null) m_MainView.RefreshData(); }

        public void BeginUpdate() { m_LockCount++; }
        public void EndUpdate() { if (--m_LockCount <= 0) { m_LockCount = 0; Invalidate(); } }
        public bool IsUpdateLocked { get { return m_LockCount > 0; } }
        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); }

        internal XtraEditors.VScrollBar VScroll { get { return m_VScroll; } }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_LockCount == 0 && MainView != null) MainView.Draw(e.Graphics, ClientRectangle);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (CanFocus && !ContainsFocus) Focus();
            base.OnMouseDown(e);
            if (MainView != null) MainView.Handler.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); if (MainView != null) MainView.Handler.OnMouseUp(e); }
        protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); if (MainView != null) MainView.Handler.OnMouseMove(e); }
        protected override void OnMouseWheel(MouseEventArgs e) { base.OnMouseWheel(e); if (MainView != null) MainView.Handler.OnMouseWheel(e); }
        protected override void OnClick(EventArgs e) { base.OnClick(e); if (MainView != null) MainView.Handler.OnClick(e); }
        protected override void OnDoubleClick(EventArgs e) { base.OnDoubleClick(e); if (MainView != null) MainView.Handler.OnDoubleClick(e); }
        protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); if (!e.Handled && MainView != null) MainView.Handler.OnKeyDown(e); }
        protected override void OnKeyUp(KeyEventArgs e) { base.OnKeyUp(e); if (!e.Handled && MainView != null) MainView.Handler.OnKeyUp(e); }
        protected override void OnKeyPress(KeyPressEventArgs e) { base.OnKeyPress(e); if (!e.Handled && MainView != null) MainView.Handler.OnKeyPress(e); }
        protected override void OnResize(EventArgs e) { base.OnResize(e); if (m_MainView != null) m_MainView.LayoutChanged(); }
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right:
                case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }
    }

    /// <summary>The views a grid holds.</summary>
    public class ViewRepositoryCollection : CollectionBase
    {
        private readonly GridControl m_Grid;
        internal ViewRepositoryCollection(GridControl grid) { m_Grid = grid; }

        public BaseView this[int index] { get { return (BaseView)List[index]; } }
        public int Add(BaseView view) { int i = List.Add(view); if (view.GridControl != m_Grid) view.GridControl = m_Grid; return i; }
        public void AddRange(BaseView[] views) { foreach (BaseView v in views) if (!Contains(v)) Add(v); }
        public bool Contains(BaseView view) { return List.Contains(view); }
        public void Remove(BaseView view) { List.Remove(view); }
    }

    /// <summary>The grid's record navigator; the client only names it.</summary>
    public class ControlNavigator
    {
        public string Name { get; set; }
        public bool Visible { get; set; }
    }
}

namespace DevExpress.XtraGrid.Registrator
{
    using DevExpress.XtraGrid.Views.Base.Handler;
    using DevExpress.XtraGrid.Views.Base.ViewInfo;
    using DevExpress.XtraGrid.Views.Grid.Drawing;
    using DevExpress.XtraGrid.Views.Grid.Handler;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;

    /// <summary>Creates a view kind and its view info, input handler and painter.</summary>
    public abstract class BaseInfoRegistrator
    {
        public abstract string ViewName { get; }
        public abstract BaseView CreateView(GridControl grid);
        public abstract BaseViewInfo CreateViewInfo(BaseView view);
        public abstract BaseViewHandler CreateHandler(BaseView view);
        public abstract BaseViewPainter CreatePainter(BaseView view);
    }

    public class GridInfoRegistrator : BaseInfoRegistrator
    {
        public override string ViewName { get { return "GridView"; } }
        public override BaseView CreateView(GridControl grid) { return new GridView(grid); }
        public override BaseViewInfo CreateViewInfo(BaseView view) { return new GridViewInfo((GridView)view); }
        public override BaseViewHandler CreateHandler(BaseView view) { return new GridHandler((GridView)view); }
        public override BaseViewPainter CreatePainter(BaseView view) { return new GridPainter((GridView)view); }
    }

    public class InfoCollection : CollectionBase
    {
        public BaseInfoRegistrator this[int index] { get { return (BaseInfoRegistrator)List[index]; } }

        public BaseInfoRegistrator this[string viewName]
        {
            get
            {
                foreach (BaseInfoRegistrator r in List) if (r.ViewName == viewName) return r;
                return null;
            }
        }

        /// <summary>A registrator for a view name already present replaces it.</summary>
        public void Add(BaseInfoRegistrator registrator)
        {
            BaseInfoRegistrator old = this[registrator.ViewName];
            if (old != null) List.Remove(old);
            List.Add(registrator);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public OptionsColumn() { AllowEdit = true; ShowCaption = true; AllowSort = true; AllowFocus = true; }
        public bool AllowEdit { get; set; }
        public bool ReadOnly { get; set; }
        public bool ShowCaption { get; set; }
        public bool AllowSort { get; set; }
        public bool AllowFocus { get; set; }
        public bool FixedWidth { get; set; }
        public bool ShowInCustomizationForm { get; set; }
    }

    public class OptionsColumnFilter
    {
        public OptionsColumnFilter() { AllowFilter = true; AllowAutoFilter = true; }
        public bool AllowFilter { get; set; }
        public bool AllowAutoFilter { get; set; }
        public bool ImmediateUpdateAutoFilter { get; set; }
    }

    /// <summary>One column: the field it shows, its caption, width, visibility, sort and editor.</summary>
    public class GridColumn : Component
    {
        private string m_FieldName = "", m_Caption = "";
        private int m_Width = 75;
        private int m_PendingVisibleIndex = -1;
        internal ColumnSortOrder m_SortOrder = ColumnSortOrder.None;
        private readonly AppearanceObject m_AppearanceHeader = new AppearanceObject("HeaderPanel");
        private readonly OptionsColumn m_OptionsColumn = new OptionsColumn();
        internal GridColumnCollection Collection;

        public GridColumn()
        {
            m_AppearanceHeader.Changed += delegate { Changed(); };
        }

        public ColumnView View { get { return Collection == null ? null : Collection.View; } }
        public string Name { get; set; }
        public object Tag { get; set; }
        public string FieldName { get { return m_FieldName; } set { m_FieldName = value ?? ""; Changed(); } }
        public string Caption { get { return m_Caption.Length > 0 ? m_Caption : m_FieldName; } set { m_Caption = value ?? ""; Changed(); } }
        public string ToolTip { get; set; }
        public int Width { get { return m_Width; } set { m_Width = Math.Max(1, value); Changed(); } }
        public RepositoryItem ColumnEdit { get; set; }
        public AppearanceObject AppearanceHeader { get { return m_AppearanceHeader; } }
        public OptionsColumn OptionsColumn { get { return m_OptionsColumn; } }
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        /// <summary>The column's index in its view's Columns.</summary>
        public int ColumnHandle { get { return AbsoluteIndex; } }
        public int AbsoluteIndex { get { return Collection == null ? -1 : Collection.IndexOf(this); } }

        /// <summary>The width the column takes on screen (after auto width).</summary>
        public int VisibleWidth { get { return View == null ? m_Width : View.GetColumnVisibleWidth(this); } }

        /// <summary>Position among the visible columns; -1 hides the column.</summary>
        public int VisibleIndex
        {
            get { return View == null ? m_PendingVisibleIndex : View.GetColumnVisibleIndex(this); }
            set { if (View == null) m_PendingVisibleIndex = value; else View.SetColumnVisibleIndex(this, value); }
        }

        public bool Visible
        {
            get { return VisibleIndex >= 0; }
            set
            {
                if (value == Visible) return;
                VisibleIndex = value ? int.MaxValue : -1;
            }
        }

        public ColumnSortOrder SortOrder
        {
            get { return m_SortOrder; }
            set
            {
                if (View != null) View.SortInfo.SetColumnOrder(this, value);
                else m_SortOrder = value;
            }
        }

        /// <summary>Position among the sort columns; -1 drops the column from the sort.</summary>
        public int SortIndex
        {
            get { return View == null ? (m_SortOrder == ColumnSortOrder.None ? -1 : m_PendingSortIndex) : View.SortInfo.IndexOf(this); }
            set
            {
                m_PendingSortIndex = value;
                if (View != null) View.SortInfo.SetColumnIndex(this, value);
                else if (value < 0) m_SortOrder = ColumnSortOrder.None;
            }
        }

        internal int m_PendingSortIndex = -1;

        internal int PendingVisibleIndex { get { return m_PendingVisibleIndex; } }

        private void Changed() { if (View != null) View.LayoutChanged(); }

        public override string ToString() { return Caption; }
    }

    /// <summary>The columns of a view; new columns come from CreateColumn.</summary>
    public class GridColumnCollection : CollectionBase, IEnumerable<GridColumn>
    {
        private readonly ColumnView m_View;

        public GridColumnCollection(ColumnView view) { m_View = view; }

        public ColumnView View { get { return m_View; } }

        protected virtual GridColumn CreateColumn() { return new GridColumn(); }

        public GridColumn this[int index] { get { return (GridColumn)List[index]; } }

        public GridColumn this[string fieldName] { get { return ColumnByFieldName(fieldName); } }

        public GridColumn ColumnByFieldName(string fieldName)
        {
            foreach (GridColumn c in List) if (string.Equals(c.FieldName, fieldName, StringComparison.Ordinal)) return c;
            foreach (GridColumn c in List) if (string.Equals(c.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }

        public int Add(GridColumn column) { return List.Add(column); }

        public GridColumn Add()
        {
            GridColumn c = CreateColumn();
            List.Add(c);
            return c;
        }

        /// <summary>Adds a visible column bound to a field.</summary>
        public GridColumn AddField(string fieldName)
        {
            GridColumn c = CreateColumn();
            c.FieldName = fieldName;
            List.Add(c);
            c.Visible = true;
            return c;
        }

        public void AddRange(GridColumn[] columns) { foreach (GridColumn c in columns) if (c != null) List.Add(c); }
        public void Insert(int index, GridColumn column) { List.Insert(index, column); }
        public void Remove(GridColumn column) { List.Remove(column); }
        public int IndexOf(GridColumn column) { return List.IndexOf(column); }
        public bool Contains(GridColumn column) { return List.Contains(column); }

        protected override void OnInsertComplete(int index, object value)
        {
            GridColumn c = (GridColumn)value;
            c.Collection = this;
            if (m_View != null) m_View.OnColumnAdded(c);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            GridColumn c = (GridColumn)value;
            if (m_View != null) m_View.OnColumnRemoved(c);
            c.Collection = null;
        }

        protected override void OnClear()
        {
            foreach (GridColumn c in List) if (m_View != null) m_View.OnColumnRemoved(c);
        }

        protected override void OnClearComplete()
        {
            if (m_View != null) m_View.LayoutChanged();
        }

        IEnumerator<GridColumn> IEnumerable<GridColumn>.GetEnumerator()
        {
            foreach (GridColumn c in List) yield return c;
        }
    }

    /// <summary>The visible columns, in their visible order.</summary>
    public class GridColumnReadOnlyCollection : ReadOnlyCollectionBase
    {
        internal GridColumnReadOnlyCollection(IEnumerable<GridColumn> columns) { foreach (GridColumn c in columns) InnerList.Add(c); }
        public GridColumn this[int index] { get { return (GridColumn)InnerList[index]; } }
        public int IndexOf(GridColumn column) { return InnerList.IndexOf(column); }
        public bool Contains(GridColumn column) { return InnerList.Contains(column); }
    }

    public class GridColumnSortInfo
    {
        public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder) { Column = column; SortOrder = sortOrder; }
        public GridColumn Column { get; private set; }
        public ColumnSortOrder SortOrder { get; internal set; }
    }

    /// <summary>The sort columns of a view, first one first; every change re-sorts the rows.</summary>
    public class GridColumnSortInfoCollection : IEnumerable<GridColumnSortInfo>
    {
        private readonly ColumnView m_View;
        private readonly List<GridColumnSortInfo> m_Items = new List<GridColumnSortInfo>();

        internal GridColumnSortInfoCollection(ColumnView view) { m_View = view; }

        public int Count { get { return m_Items.Count; } }
        public GridColumnSortInfo this[int index] { get { return m_Items[index]; } }

        public int IndexOf(GridColumn column) { return m_Items.FindIndex(s => s.Column == column); }

        public void Add(GridColumnSortInfo info) { AddCore(info); m_View.OnSortChanged(); }
        public void AddRange(GridColumnSortInfo[] infos) { foreach (GridColumnSortInfo i in infos) AddCore(i); m_View.OnSortChanged(); }

        public void Clear()
        {
            foreach (GridColumnSortInfo i in m_Items) i.Column.m_SortOrder = ColumnSortOrder.None;
            m_Items.Clear();
            m_View.OnSortChanged();
        }

        /// <summary>Sorts by one more column, or changes or drops the order of a sorted one.</summary>
        internal void SetColumnOrder(GridColumn column, ColumnSortOrder order)
        {
            int i = IndexOf(column);
            if (order == ColumnSortOrder.None) { if (i >= 0) m_Items.RemoveAt(i); column.m_SortOrder = order; }
            else AddCore(new GridColumnSortInfo(column, order));
            m_View.OnSortChanged();
        }

        /// <summary>Moves a column to a place in the sort (ascending if it was not sorted); a negative index drops it.</summary>
        internal void SetColumnIndex(GridColumn column, int index)
        {
            int i = IndexOf(column);
            if (index < 0) { if (i >= 0) m_Items.RemoveAt(i); column.m_SortOrder = ColumnSortOrder.None; m_View.OnSortChanged(); return; }
            GridColumnSortInfo info = i >= 0 ? m_Items[i] : new GridColumnSortInfo(column, column.m_SortOrder == ColumnSortOrder.None ? ColumnSortOrder.Ascending : column.m_SortOrder);
            if (i >= 0) m_Items.RemoveAt(i);
            m_Items.Insert(Math.Min(index, m_Items.Count), info);
            column.m_SortOrder = info.SortOrder;
            m_View.OnSortChanged();
        }

        private void AddCore(GridColumnSortInfo info)
        {
            if (info.Column == null) return;
            int i = IndexOf(info.Column);
            if (info.SortOrder == ColumnSortOrder.None) { if (i >= 0) m_Items.RemoveAt(i); }
            else if (i >= 0) m_Items[i].SortOrder = info.SortOrder;
            else m_Items.Add(info);
            info.Column.m_SortOrder = info.SortOrder;
        }

        internal void RemoveColumn(GridColumn column)
        {
            int i = IndexOf(column);
            if (i >= 0) m_Items.RemoveAt(i);
        }

        public IEnumerator<GridColumnSortInfo> GetEnumerator() { return m_Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Items.GetEnumerator(); }
    }
}
