// Stand-in for DevExpress (not served): XtraGrid's GridView (a table view: header, rows, lines,
// scrolling, hit test, custom draw events), its options and appearances, as the client uses them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid.Drawing;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }

    /// <summary>Drawing of one column header; set Handled to skip the default drawing.</summary>
    public class ColumnHeaderCustomDrawEventArgs : EventArgs
    {
        public ColumnHeaderCustomDrawEventArgs(GraphicsCache cache, GridColumnInfoArgs info)
        {
            Cache = cache; Info = info;
        }
        public GraphicsCache Cache { get; private set; }
        public Graphics Graphics { get { return Cache.Graphics; } }
        public GridColumnInfoArgs Info { get; private set; }
        public GridColumn Column { get { return Info.Column; } }
        public Rectangle Bounds { get { return Info.Bounds; } }
        public AppearanceObject Appearance { get { return Info.Appearance; } }
        public bool Handled { get; set; }
    }
    public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);

    public class GridViewAppearances
    {
        private readonly GridView m_View;
        internal GridViewAppearances(GridView view)
        {
            m_View = view;
            FocusedRow = Make("FocusedRow"); FocusedCell = Make("FocusedCell"); SelectedRow = Make("SelectedRow");
            HideSelectionRow = Make("HideSelectionRow"); VertLine = Make("VertLine"); HorzLine = Make("HorzLine");
            Row = Make("Row"); Empty = Make("Empty");

            HeaderPanel = Make("HeaderPanel"); TopNewRow = Make("TopNewRow"); FocusedRowIndicator = Make("RowIndicator");
        }

        private AppearanceObject Make(string name)
        {
            AppearanceObject a = new AppearanceObject(name);
            if (m_View != null) a.Changed += delegate { m_View.Invalidate(); };
            return a;
        }

        public AppearanceObject FocusedRow { get; private set; }
        public AppearanceObject FocusedCell { get; private set; }
        public AppearanceObject SelectedRow { get; private set; }
        public AppearanceObject HideSelectionRow { get; private set; }
        public AppearanceObject VertLine { get; private set; }
        public AppearanceObject HorzLine { get; private set; }
        public AppearanceObject Row { get; private set; }
        public AppearanceObject Empty { get; private set; }
        public AppearanceObject HeaderPanel { get; private set; }
        public AppearanceObject TopNewRow { get; private set; }
        public AppearanceObject FocusedRowIndicator { get; private set; }

        /// <summary>These appearances over the standard look: what the painter uses.</summary>
        internal GridViewAppearances Combine()
        {
            GridViewAppearances d = new GridViewAppearances(null);
            d.Row.BackColor = SystemColors.Window; d.Row.ForeColor = SystemColors.WindowText;
            d.FocusedRow.BackColor = SystemColors.Highlight; d.FocusedRow.ForeColor = SystemColors.HighlightText;
            d.FocusedCell.BackColor = SystemColors.Highlight; d.FocusedCell.ForeColor = SystemColors.HighlightText;
            d.SelectedRow.BackColor = SystemColors.Highlight; d.SelectedRow.ForeColor = SystemColors.HighlightText;
            d.HideSelectionRow.BackColor = SystemColors.InactiveCaption; d.HideSelectionRow.ForeColor = SystemColors.InactiveCaptionText;
            d.VertLine.BackColor = SystemColors.ControlDark; d.HorzLine.BackColor = SystemColors.ControlDark;
            d.Empty.BackColor = SystemColors.Window;
            d.HeaderPanel.BackColor = SystemColors.Control; d.HeaderPanel.ForeColor = SystemColors.ControlText;
            d.FocusedRowIndicator.BackColor = SystemColors.Control; d.FocusedRowIndicator.ForeColor = SystemColors.ControlText;
            GridViewAppearances r = new GridViewAppearances(null);
            r.FocusedRow.Assign(AppearanceObject.Combine(FocusedRow, d.FocusedRow));
            r.FocusedCell.Assign(AppearanceObject.Combine(FocusedCell, d.FocusedCell));
            r.SelectedRow.Assign(AppearanceObject.Combine(SelectedRow, d.SelectedRow));
            r.HideSelectionRow.Assign(AppearanceObject.Combine(HideSelectionRow, d.HideSelectionRow));
            r.VertLine.Assign(AppearanceObject.Combine(VertLine, d.VertLine));
            r.HorzLine.Assign(AppearanceObject.Combine(HorzLine, d.HorzLine));
            r.Row.Assign(AppearanceObject.Combine(Row, d.Row));

            r.TopNewRow.Assign(TopNewRow);
            r.Empty.Assign(AppearanceObject.Combine(Empty, d.Empty));
            r.HeaderPanel.Assign(AppearanceObject.Combine(HeaderPanel, d.HeaderPanel));
            r.FocusedRowIndicator.Assign(AppearanceObject.Combine(FocusedRowIndicator, d.FocusedRowIndicator));
            return r;
        }
    }

    public abstract class GridOptionsBase
    {
        private readonly GridView m_View;
        internal GridOptionsBase(GridView view) { m_View = view; }
        public void BeginUpdate() { }
        public void EndUpdate() { m_View.LayoutChanged(); }
        protected void Changed() { m_View.LayoutChanged(); }
    }

    public class GridOptionsView : GridOptionsBase
    {
        private bool m_ShowIndicator = true, m_ShowHorzLines = true, m_ShowVertLines = true, m_ColumnAutoWidth = true, m_ShowColumnHeaders = true;
        internal GridOptionsView(GridView view) : base(view) { ShowGroupPanel = true; ShowDetailButtons = true; }
        public bool ShowIndicator { get { return m_ShowIndicator; } set { m_ShowIndicator = value; Changed(); } }
        public bool ShowHorzLines { get { return m_ShowHorzLines; } set { m_ShowHorzLines = value; Changed(); } }
        public bool ShowVertLines { get { return m_ShowVertLines; } set { m_ShowVertLines = value; Changed(); } }
        public bool ColumnAutoWidth { get { return m_ColumnAutoWidth; } set { m_ColumnAutoWidth = value; Changed(); } }
        public bool ShowColumnHeaders { get { return m_ShowColumnHeaders; } set { m_ShowColumnHeaders = value; Changed(); } }
        public bool ShowGroupPanel { get; set; }
        public bool ShowDetailButtons { get; set; }
        public bool ShowFilterPanel { get; set; }
    }

    public class GridOptionsCustomization : GridOptionsBase
    {
        internal GridOptionsCustomization(GridView view) : base(view) { AllowColumnMoving = true; AllowFilter = true; AllowGroup = true; AllowSort = true; AllowColumnResizing = true; }
        public bool AllowColumnMoving { get; set; }
        public bool AllowFilter { get; set; }
        public bool AllowGroup { get; set; }
        public bool AllowSort { get; set; }
        public bool AllowColumnResizing { get; set; }
    }

    public class GridOptionsMenu : GridOptionsBase
    {
        internal GridOptionsMenu(GridView view) : base(view) { EnableColumnMenu = true; EnableFooterMenu = true; EnableGroupPanelMenu = true; }
        public bool EnableColumnMenu { get; set; }
        public bool EnableFooterMenu { get; set; }
        public bool EnableGroupPanelMenu { get; set; }
    }

    public class GridOptionsDetail : GridOptionsBase
    {
        internal GridOptionsDetail(GridView view) : base(view) { ShowDetailTabs = true; AllowZoomDetail = true; }
        public bool ShowDetailTabs { get; set; }
        public bool AllowZoomDetail { get; set; }
    }

    /// <summary>A table of rows and columns with a header panel.</summary>
    public class GridView : ColumnView
    {
        private readonly GridViewAppearances m_Appearance;
        private int m_ColumnPanelRowHeight = -1, m_RowHeight = -1, m_TopRowIndex;

        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader;

        public GridView() : this(null) { }

        public GridView(GridControl grid) : base(grid)
        {
            m_Appearance = new GridViewAppearances(this);
            OptionsView = new GridOptionsView(this);
            OptionsCustomization = new GridOptionsCustomization(this);
            OptionsMenu = new GridOptionsMenu(this);
            OptionsDetail = new GridOptionsDetail(this);
            FocusRectStyle = DrawFocusRectStyle.CellFocus;
            // Joined last, so that a subclass reacting to the grid finds the appearances and options ready.
            if (grid != null) GridControl = grid;
        }

        protected override string ViewName { get { return "GridView"; } }

        public GridViewAppearances Appearance { get { return m_Appearance; } }
        public GridOptionsView OptionsView { get; private set; }
        public GridOptionsCustomization OptionsCustomization { get; private set; }
        public GridOptionsMenu OptionsMenu { get; private set; }
        public GridOptionsDetail OptionsDetail { get; private set; }
        public DrawFocusRectStyle FocusRectStyle { get; set; }

        /// <summary>Height of the header panel; -1 takes it from the font.</summary>
        public int ColumnPanelRowHeight { get { return m_ColumnPanelRowHeight; } set { m_ColumnPanelRowHeight = value; LayoutChanged(); } }
        /// <summary>Height of a row; -1 takes it from the font.</summary>
        public int RowHeight { get { return m_RowHeight; } set { m_RowHeight = value; LayoutChanged(); } }

        /// <summary>The first row shown.</summary>
        public int TopRowIndex
        {
            get { return m_TopRowIndex; }
            set
            {
                int v = Math.Max(0, Math.Min(value, Math.Max(0, RowCount - VisibleRowCapacity)));
                if (v == m_TopRowIndex) return;
                CloseEditor();
                m_TopRowIndex = v;
                LayoutChanged();
            }
        }

        internal int VisibleRowCapacity { get { GridViewInfo vi = (GridViewInfo)GetViewInfo(); return vi.RowCapacity; } }

        public override void MakeRowVisible(int rowHandle)
        {
            if (rowHandle < 0 || GridControl == null) return;
            int cap = Math.Max(1, VisibleRowCapacity);
            if (rowHandle < m_TopRowIndex) m_TopRowIndex = rowHandle;
            else if (rowHandle >= m_TopRowIndex + cap) m_TopRowIndex = rowHandle - cap + 1;
            LayoutChanged();
        }

        internal override void OnVScroll(int value) { TopRowIndex = value; }

        public override void LayoutChanged()
        {
            if (GridControl != null && !IsLockUpdate)
            {
                GridViewInfo vi = (GridViewInfo)GetViewInfo();
                if (m_TopRowIndex > Math.Max(0, RowCount - vi.RowCapacity)) { m_TopRowIndex = Math.Max(0, RowCount - vi.RowCapacity); vi = (GridViewInfo)GetViewInfo(); }
                XtraEditors.VScrollBar sb = GridControl.VScroll;
                sb.Bounds = vi.ViewRects.VScrollBar;
                sb.Visible = !vi.ViewRects.VScrollBar.IsEmpty;
                if (sb.Visible)
                {
                    sb.Minimum = 0;
                    sb.Maximum = Math.Max(0, RowCount - 1);
                    sb.LargeChange = Math.Max(1, vi.RowCapacity);
                    sb.Value = m_TopRowIndex;
                }
            }
            base.LayoutChanged();
        }

        internal override int GetColumnVisibleWidth(GridColumn column)
        {
            GridColumnInfoArgs ci = GridControl == null ? null : ((GridViewInfo)GetViewInfo()).ColumnsInfo[column];
            return ci == null ? column.Width : ci.Bounds.Width;
        }

        internal override Rectangle GetCellBounds(int rowHandle, GridColumn column)
        {
            GridCellInfo cell = ((GridViewInfo)GetViewInfo()).GetGridCellInfo(rowHandle, column);
            return cell == null ? Rectangle.Empty : cell.Bounds;
        }

        public GridHitInfo CalcHitInfo(Point pt) { return ((GridViewInfo)GetViewInfo()).CalcHitInfo(pt); }
        public GridHitInfo CalcHitInfo(int x, int y) { return CalcHitInfo(new Point(x, y)); }

        protected override ViewDrawArgs CreateDrawArgs(GraphicsCache cache, BaseViewInfo viewInfo, Rectangle bounds)
        {
            return new GridViewDrawArgs(cache, (GridViewInfo)viewInfo, bounds);
        }

        protected internal virtual void RaiseCustomDrawCell(RowCellCustomDrawEventArgs e) { if (CustomDrawCell != null) CustomDrawCell(this, e); }
        protected internal virtual void RaiseCustomDrawColumnHeader(ColumnHeaderCustomDrawEventArgs e) { if (CustomDrawColumnHeader != null) CustomDrawColumnHeader(this, e); }
    }
}
