// Stand-in for DevExpress (not served): the GridView's layout (view info, hit test), its painter,
// its input handler and the in-place cell editor, as the client's subclasses use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.Handler;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum GridColumnInfoType { Column, Indicator, Indent, Data, EmptyColumn }

    [Flags]
    public enum GridRowCellState { Default = 0, Focused = 1, Selected = 2, FocusedCell = 4, GridFocused = 8, FocusedAndGridFocused = Focused | GridFocused }

    public enum GridHitTest { None, Column, ColumnPanel, RowCell, RowIndicator, Row, EmptyRow, VScrollBar, Border }

    /// <summary>One header cell (a column's header or the indicator's corner).</summary>
    public class GridColumnInfoArgs : ObjectInfoArgs
    {
        public GridColumnInfoArgs(GridColumn column) { Column = column; Type = column == null ? GridColumnInfoType.Indicator : GridColumnInfoType.Data; Caption = ""; }
        public GridColumn Column { get; private set; }
        public GridColumnInfoType Type { get; set; }
        public string Caption { get; set; }
        public Rectangle CaptionRect { get; set; }
        public AppearanceObject Appearance { get; set; }
    }

    public class GridColumnsInfo : IEnumerable<GridColumnInfoArgs>
    {
        private readonly List<GridColumnInfoArgs> m_Items = new List<GridColumnInfoArgs>();
        internal void Add(GridColumnInfoArgs info) { m_Items.Add(info); }
        public int Count { get { return m_Items.Count; } }
        public GridColumnInfoArgs this[int index] { get { return m_Items[index]; } }
        public GridColumnInfoArgs this[GridColumn column] { get { return column == null ? null : m_Items.Find(c => c.Column == column); } }
        /// <summary>The header of the last data column, or null.</summary>
        public GridColumnInfoArgs LastColumnInfo { get { return m_Items.FindLast(c => c.Type == GridColumnInfoType.Data); } }
        public IEnumerator<GridColumnInfoArgs> GetEnumerator() { return m_Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Items.GetEnumerator(); }
    }

    public class GridDataRowInfo
    {
        internal GridDataRowInfo(int rowHandle, Rectangle bounds, GridRowCellState state) { RowHandle = rowHandle; Bounds = bounds; RowState = state; Cells = new List<GridCellInfo>(); }
        public int RowHandle { get; private set; }
        public Rectangle Bounds { get; private set; }
        public Rectangle IndicatorRect { get; internal set; }
        public GridRowCellState RowState { get; private set; }
        public List<GridCellInfo> Cells { get; private set; }
    }

    /// <summary>One cell of a row: its bounds, value, text and the appearance it is painted with.</summary>
    public class GridCellInfo
    {
        internal GridCellInfo(GridDataRowInfo row, GridColumnInfoArgs columnInfo, Rectangle bounds)
        {
            RowInfo = row; ColumnInfo = columnInfo; Bounds = bounds;
        }
        public GridDataRowInfo RowInfo { get; private set; }
        public GridColumnInfoArgs ColumnInfo { get; private set; }
        public GridColumn Column { get { return ColumnInfo.Column; } }
        public int RowHandle { get { return RowInfo.RowHandle; } }
        public Rectangle Bounds { get; private set; }
        public Rectangle CellValueRect { get { Rectangle r = Bounds; r.Inflate(-2, 0); return r; } }
        public AppearanceObject Appearance { get; set; }
        public object CellValue { get; internal set; }
        public string DisplayText { get; internal set; }
        public GridRowCellState State { get; internal set; }
    }

    /// <summary>A grid line: its appearance (named "VertLine" or "HorzLine") and bounds.</summary>
    public class IndentInfo
    {
        public IndentInfo(AppearanceObject appearance, Rectangle bounds) { Appearance = appearance; Bounds = bounds; }
        public AppearanceObject Appearance { get; private set; }
        public Rectangle Bounds { get; private set; }
    }

    public class IndentInfoCollection : CollectionBase
    {
        public IndentInfo this[int index] { get { return (IndentInfo)List[index]; } }
        public int Add(IndentInfo info) { return List.Add(info); }
    }

    public class GridViewRects
    {
        public Rectangle Bounds { get; internal set; }
        public Rectangle Client { get; internal set; }
        public Rectangle ColumnPanel { get; internal set; }
        public Rectangle Rows { get; internal set; }
        /// <summary>The blank area under the last row; empty when the rows fill the view.</summary>
        public Rectangle EmptyRows { get; internal set; }
        public Rectangle VScrollBar { get; internal set; }
        public int IndicatorWidth { get; internal set; }
        /// <summary>Width of the header row: indicator plus all visible columns.</summary>
        public int ColumnPanelWidth { get; internal set; }
    }

    public class GridHitInfo
    {
        public GridHitTest HitTest { get; internal set; }
        public Point HitPoint { get; internal set; }
        public int RowHandle { get; internal set; }
        public GridColumn Column { get; internal set; }
        public bool InRow { get { return HitTest == GridHitTest.RowCell || HitTest == GridHitTest.RowIndicator || HitTest == GridHitTest.Row; } }
        public bool InRowCell { get { return HitTest == GridHitTest.RowCell; } }
        public bool InColumn { get { return HitTest == GridHitTest.Column; } }
    }

    /// <summary>Lays out a GridView: border, header, indicator, rows, cells, lines and scroll bar.</summary>
    public class GridViewInfo : BaseViewInfo
    {
        public const int IndicatorDefaultWidth = 14;
        public const int ScrollBarWidth = 17;

        public GridViewInfo(GridView view) : base(view)
        {
            ViewRects = new GridViewRects();
            ColumnsInfo = new GridColumnsInfo();
            RowsInfo = new List<GridDataRowInfo>();
            Lines = new IndentInfoCollection();
        }

        public new GridView View { get { return (GridView)base.View; } }
        public GridViewAppearances PaintAppearance { get; private set; }
        public GridViewRects ViewRects { get; private set; }
        public GridColumnsInfo ColumnsInfo { get; private set; }
        public List<GridDataRowInfo> RowsInfo { get; private set; }
        public IndentInfoCollection Lines { get; private set; }
        public int ColumnRowHeight { get; private set; }
        public int RowHeight { get; private set; }
        /// <summary>How many whole rows fit.</summary>
        public int RowCapacity { get; private set; }

        public override void Calc(Rectangle bounds)
        {
            base.Calc(bounds);
            GridView v = View;
            PaintAppearance = v.Appearance.Combine();
            ViewRects = new GridViewRects();
            ColumnsInfo = new GridColumnsInfo();
            RowsInfo = new List<GridDataRowInfo>();
            Lines = new IndentInfoCollection();

            int bw = v.BorderStyle == BorderStyles.NoBorder ? 0 : 1;
            Rectangle client = bounds;
            client.Inflate(-bw, -bw);
            if (client.Width < 0) client.Width = 0;
            if (client.Height < 0) client.Height = 0;
            ViewRects.Bounds = bounds;

            Font headerFont = PaintAppearance.HeaderPanel.Font, rowFont = PaintAppearance.Row.Font;
            ColumnRowHeight = !v.OptionsView.ShowColumnHeaders ? 0 : v.ColumnPanelRowHeight > 0 ? v.ColumnPanelRowHeight : headerFont.Height + 6;
            RowHeight = v.RowHeight > 0 ? v.RowHeight : rowFont.Height + 4;
            int rowsHeight = Math.Max(0, client.Height - ColumnRowHeight);
            RowCapacity = Math.Max(1, rowsHeight / RowHeight);
            if (v.RowCount > rowsHeight / RowHeight && client.Width > ScrollBarWidth && rowsHeight > 0)
            {
                ViewRects.VScrollBar = new Rectangle(client.Right - ScrollBarWidth, client.Top, ScrollBarWidth, client.Height);
                client.Width -= ScrollBarWidth;
            }
            ViewRects.Client = client;

            // Header: indicator corner, then the visible columns.
            int indW = v.OptionsView.ShowIndicator ? IndicatorDefaultWidth : 0;
            ViewRects.IndicatorWidth = indW;
            int x = client.Left;
            if (indW > 0)
            {
                GridColumnInfoArgs ind = new GridColumnInfoArgs(null);
                ind.Bounds = new Rectangle(x, client.Top, indW, ColumnRowHeight);
                ind.Appearance = AppearanceObject.Combine(PaintAppearance.HeaderPanel);
                ColumnsInfo.Add(ind);
                x += indW;
            }
            GridColumnReadOnlyCollection cols = v.VisibleColumns;
            int[] widths = new int[cols.Count];
            int sum = 0;
            for (int i = 0; i < cols.Count; i++) { widths[i] = cols[i].Width; sum += widths[i]; }
            int avail = client.Right - x;
            if (v.OptionsView.ColumnAutoWidth && sum > 0 && avail > 0)
            {
                int used = 0;
                for (int i = 0; i < cols.Count; i++)
                {
                    widths[i] = i == cols.Count - 1 ? avail - used : (int)((long)avail * widths[i] / sum);
                    used += widths[i];
                }
            }
            for (int i = 0; i < cols.Count; i++)
            {
                GridColumn c = cols[i];
                GridColumnInfoArgs ci = new GridColumnInfoArgs(c);
                ci.Bounds = new Rectangle(x, client.Top, widths[i], ColumnRowHeight);
                ci.Caption = c.Caption;
                ci.Appearance = AppearanceObject.Combine(c.AppearanceHeader, PaintAppearance.HeaderPanel);
                Rectangle cap = ci.Bounds;
                cap.Inflate(-4, 0);
                if (c.SortOrder != ColumnSortOrder.None) cap.Width -= 16;
                if (cap.Width < 0) cap.Width = 0;
                ci.CaptionRect = cap;
                ci.State = ObjectState.Normal;
                ColumnsInfo.Add(ci);
                x += widths[i];
            }
            ViewRects.ColumnPanelWidth = x - client.Left;
            ViewRects.ColumnPanel = new Rectangle(client.Left, client.Top, client.Width, ColumnRowHeight);

            // Rows from the top row down, the last one possibly cut.
            int top = client.Top + ColumnRowHeight;
            ViewRects.Rows = new Rectangle(client.Left, top, client.Width, Math.Max(0, client.Bottom - top));
            bool gridFocused = v.GridControl != null && v.GridControl.ContainsFocus;
            int y = top;
            int rowWidth = Math.Max(ViewRects.ColumnPanelWidth, 0);
            for (int h = v.TopRowIndex; h < v.RowCount && y < client.Bottom; h++)
            {
                GridRowCellState state = GridRowCellState.Default;
                if (h == v.FocusedRowHandle) state |= GridRowCellState.Focused;
                if (v.IsRowSelected(h)) state |= GridRowCellState.Selected;
                if (gridFocused) state |= GridRowCellState.GridFocused;
                GridDataRowInfo row = new GridDataRowInfo(h, new Rectangle(client.Left, y, rowWidth, RowHeight), state);
                if (indW > 0) row.IndicatorRect = new Rectangle(client.Left, y, indW, RowHeight);
                int cellH = RowHeight - (v.OptionsView.ShowHorzLines ? 1 : 0);
                foreach (GridColumnInfoArgs ci in ColumnsInfo)
                {
                    if (ci.Type != GridColumnInfoType.Data) continue;
                    int cellW = ci.Bounds.Width - (v.OptionsView.ShowVertLines ? 1 : 0);
                    GridCellInfo cell = new GridCellInfo(row, ci, new Rectangle(ci.Bounds.X, y, Math.Max(0, cellW), cellH));
                    cell.CellValue = v.GetRowCellValue(h, ci.Column);
                    cell.DisplayText = v.GetRowCellDisplayText(h, ci.Column);
                    bool focusedCell = (state & GridRowCellState.Focused) != 0 && ci.Column == v.FocusedColumn;
                    cell.State = state | (focusedCell ? GridRowCellState.FocusedCell : GridRowCellState.Default);
                    cell.Appearance = CellAppearance(v, cell.State, ci.Column, gridFocused);
                    row.Cells.Add(cell);
                }
                RowsInfo.Add(row);
                if (v.OptionsView.ShowHorzLines)
                    Lines.Add(new IndentInfo(AppearanceObject.Combine(PaintAppearance.HorzLine), new Rectangle(client.Left + indW, y + RowHeight - 1, rowWidth - indW, 1)));
                y += RowHeight;
            }
            int lastBottom = Math.Min(y, client.Bottom);
            if (v.OptionsView.ShowVertLines && lastBottom > top)
            {
                foreach (GridColumnInfoArgs ci in ColumnsInfo)
                    Lines.Add(new IndentInfo(AppearanceObject.Combine(PaintAppearance.VertLine), new Rectangle(ci.Bounds.Right - 1, top, 1, lastBottom - top)));
            }
            ViewRects.EmptyRows = lastBottom < client.Bottom ? new Rectangle(client.Left, lastBottom, client.Width, client.Bottom - lastBottom) : Rectangle.Empty;
        }

        private AppearanceObject CellAppearance(GridView v, GridRowCellState state, GridColumn column, bool gridFocused)
        {
            List<AppearanceObject> layers = new List<AppearanceObject>();
            bool focused = (state & GridRowCellState.Focused) != 0;
            if ((state & GridRowCellState.FocusedCell) != 0 && v.OptionsSelection.EnableAppearanceFocusedCell && gridFocused)
                layers.Add(PaintAppearance.FocusedCell);
            if (focused && v.OptionsSelection.EnableAppearanceFocusedRow)
                layers.Add(!gridFocused && v.OptionsSelection.EnableAppearanceHideSelection ? PaintAppearance.HideSelectionRow : PaintAppearance.FocusedRow);
            else if ((state & GridRowCellState.Selected) != 0 && v.OptionsSelection.MultiSelect)
                layers.Add(gridFocused || !v.OptionsSelection.EnableAppearanceHideSelection ? PaintAppearance.SelectedRow : PaintAppearance.HideSelectionRow);
            layers.Add(PaintAppearance.Row);
            return AppearanceObject.Combine(layers.ToArray());
        }

        /// <summary>The cell of a row and column as last laid out, or null when it is not on screen.</summary>
        public GridCellInfo GetGridCellInfo(int rowHandle, GridColumn column)
        {
            foreach (GridDataRowInfo r in RowsInfo)
                if (r.RowHandle == rowHandle)
                    foreach (GridCellInfo c in r.Cells) if (c.Column == column) return c;
            return null;
        }

        /// <summary>The cell of a row and of the column with an absolute index, or null.</summary>
        public GridCellInfo GetGridCellInfo(int rowHandle, int columnAbsoluteIndex)
        {
            if (columnAbsoluteIndex < 0 || columnAbsoluteIndex >= View.Columns.Count) return null;
            return GetGridCellInfo(rowHandle, View.Columns[columnAbsoluteIndex]);
        }

        public GridHitInfo CalcHitInfo(Point pt)
        {
            GridHitInfo hi = new GridHitInfo { HitPoint = pt, RowHandle = GridControl.InvalidRowHandle };
            if (!ViewRects.VScrollBar.IsEmpty && ViewRects.VScrollBar.Contains(pt)) { hi.HitTest = GridHitTest.VScrollBar; return hi; }
            if (!ViewRects.Client.Contains(pt)) { hi.HitTest = Bounds.Contains(pt) ? GridHitTest.Border : GridHitTest.None; return hi; }
            if (ViewRects.ColumnPanel.Contains(pt))
            {
                hi.HitTest = GridHitTest.ColumnPanel;
                foreach (GridColumnInfoArgs ci in ColumnsInfo)
                    if (ci.Type == GridColumnInfoType.Data && ci.Bounds.Contains(pt)) { hi.HitTest = GridHitTest.Column; hi.Column = ci.Column; }
                return hi;
            }
            foreach (GridDataRowInfo r in RowsInfo)
            {
                if (pt.Y < r.Bounds.Top || pt.Y >= r.Bounds.Bottom) continue;
                hi.RowHandle = r.RowHandle;
                if (!r.IndicatorRect.IsEmpty && r.IndicatorRect.Contains(pt)) { hi.HitTest = GridHitTest.RowIndicator; return hi; }
                foreach (GridColumnInfoArgs ci in ColumnsInfo)
                    if (ci.Type == GridColumnInfoType.Data && pt.X >= ci.Bounds.Left && pt.X < ci.Bounds.Right) { hi.HitTest = GridHitTest.RowCell; hi.Column = ci.Column; return hi; }
                hi.HitTest = GridHitTest.Row;
                return hi;
            }
            hi.HitTest = GridHitTest.EmptyRow;
            return hi;
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.Drawing
{
    public class GridViewDrawArgs : ViewDrawArgs
    {
        public GridViewDrawArgs(GraphicsCache cache, GridViewInfo viewInfo, Rectangle bounds) : base(cache, viewInfo, bounds) { }
        public new GridViewInfo ViewInfo { get { return (GridViewInfo)base.ViewInfo; } }
    }

    /// <summary>Paints a GridView: background, header, rows (raising the custom draw events), lines, border.</summary>
    public class GridPainter : BaseViewPainter
    {
        public GridPainter(GridView view) : base(view) { }

        public new GridView View { get { return (GridView)base.View; } }

        public override void Draw(ViewDrawArgs e)
        {
            GridViewDrawArgs ge = e as GridViewDrawArgs ?? new GridViewDrawArgs(e.Cache, (GridViewInfo)e.ViewInfo, e.Bounds);
            GridViewInfo vi = ge.ViewInfo;
            Graphics g = e.Graphics;
            System.Drawing.Drawing2D.GraphicsState saved = g.Save();
            g.SetClip(vi.ViewRects.Client);
            g.FillRectangle(e.Cache.GetSolidBrush(vi.PaintAppearance.Empty.BackColor), vi.ViewRects.Client);
            DrawColumns(ge);
            g.SetClip(vi.ViewRects.Rows);
            DrawRows(ge);
            DrawLines(e, vi.Lines);
            DrawFocusRect(ge);
            g.Restore(saved);
            DrawBorder(e, vi.Bounds);
        }

        protected virtual void DrawColumns(GridViewDrawArgs e)
        {
            foreach (GridColumnInfoArgs ci in e.ViewInfo.ColumnsInfo)
            {
                ci.Cache = e.Cache;
                if (ci.Type == GridColumnInfoType.Data)
                {
                    ColumnHeaderCustomDrawEventArgs a = new ColumnHeaderCustomDrawEventArgs(e.Cache, ci);
                    View.RaiseCustomDrawColumnHeader(a);
                    if (a.Handled) continue;
                }
                DrawColumnCore(e, ci);
            }
        }

        /// <summary>Draws one header cell: back colour, caption, sort arrow, right and bottom edges.</summary>
        protected virtual void DrawColumnCore(GridViewDrawArgs e, GridColumnInfoArgs ci)
        {
            Graphics g = e.Graphics;
            Rectangle r = ci.Bounds;
            g.FillRectangle(e.Cache.GetSolidBrush(ci.Appearance.BackColor), r);
            Pen edge = e.Cache.GetPen(SystemColors.ControlDark);
            g.DrawLine(edge, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
            g.DrawLine(edge, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            if (ci.Column == null) return;
            if (ci.Column.OptionsColumn.ShowCaption && ci.CaptionRect.Width > 0)
                XtraGrid.Drawing.GridDrawUtils.DrawText(e.Cache, ci.Caption, ci.Appearance, ci.CaptionRect);
            if (ci.Column.SortOrder != ColumnSortOrder.None && r.Width > 16)
            {
                int cx = r.Right - 10, cy = r.Top + r.Height / 2;
                Point[] p = ci.Column.SortOrder == ColumnSortOrder.Ascending
                    ? new[] { new Point(cx - 4, cy + 2), new Point(cx + 4, cy + 2), new Point(cx, cy - 2) }
                    : new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) };
                g.FillPolygon(e.Cache.GetSolidBrush(ci.Appearance.ForeColor), p);
            }
        }

        protected virtual void DrawRows(GridViewDrawArgs e)
        {
            foreach (GridDataRowInfo row in e.ViewInfo.RowsInfo)
            {
                if (!row.IndicatorRect.IsEmpty) DrawRowIndicator(e, row);
                foreach (GridCellInfo cell in row.Cells) DrawRowCell(e, cell);
            }
        }

        protected virtual void DrawRowIndicator(GridViewDrawArgs e, GridDataRowInfo row)
        {
            Rectangle r = row.IndicatorRect;
            AppearanceObject a = e.ViewInfo.PaintAppearance.FocusedRowIndicator;
            e.Graphics.FillRectangle(e.Cache.GetSolidBrush(a.BackColor), r);
            if ((row.RowState & GridRowCellState.Focused) != 0)
            {
                int cx = r.Left + r.Width / 2, cy = r.Top + r.Height / 2;
                e.Graphics.FillPolygon(e.Cache.GetSolidBrush(a.ForeColor), new[] { new Point(cx - 2, cy - 4), new Point(cx + 2, cy), new Point(cx - 2, cy + 4) });
            }
        }

        /// <summary>Raises CustomDrawCell, then (unless handled) fills the cell and draws its text.</summary>
        protected virtual void DrawRowCell(GridViewDrawArgs e, GridCellInfo cell)
        {
            RowCellCustomDrawEventArgs a = new RowCellCustomDrawEventArgs(e.Cache, cell.Bounds, cell.Appearance, cell.RowHandle, cell.Column, cell.CellValue, cell.DisplayText);
            View.RaiseCustomDrawCell(a);
            if (a.Handled) return;
            Graphics g = e.Graphics;
            g.FillRectangle(e.Cache.GetSolidBrush(a.Appearance.BackColor), cell.Bounds);
            if (cell.CellValue is bool)
            {
                Rectangle box = new Rectangle(cell.Bounds.Left + (cell.Bounds.Width - 13) / 2, cell.Bounds.Top + (cell.Bounds.Height - 13) / 2, 13, 13);
                ControlPaint.DrawCheckBox(g, box, (bool)cell.CellValue ? ButtonState.Checked | ButtonState.Flat : ButtonState.Normal | ButtonState.Flat);
                return;
            }
            XtraGrid.Drawing.GridDrawUtils.DrawText(e.Cache, a.DisplayText, a.Appearance, cell.CellValueRect);
        }

        protected virtual void DrawLines(ViewDrawArgs e, IndentInfoCollection indents)
        {
            foreach (IndentInfo i in indents) DrawLine(e, i);
        }

        protected virtual void DrawLine(ViewDrawArgs e, IndentInfo indent)
        {
            if (indent.Appearance.BackColor.IsEmpty) return;
            e.Graphics.FillRectangle(e.Cache.GetSolidBrush(indent.Appearance.BackColor), indent.Bounds);
        }

        protected virtual void DrawFocusRect(GridViewDrawArgs e)
        {
            GridView v = View;
            if (v.FocusRectStyle == DrawFocusRectStyle.None || v.GridControl == null || !v.GridControl.ContainsFocus) return;
            foreach (GridDataRowInfo row in e.ViewInfo.RowsInfo)
            {
                if ((row.RowState & GridRowCellState.Focused) == 0) continue;
                Rectangle r = row.Bounds;
                if (v.FocusRectStyle == DrawFocusRectStyle.CellFocus)
                {
                    GridCellInfo c = e.ViewInfo.GetGridCellInfo(row.RowHandle, v.FocusedColumn);
                    if (c == null) return;
                    r = c.Bounds;
                }
                ControlPaint.DrawFocusRectangle(e.Graphics, r);
            }
        }

        protected virtual void DrawBorder(ViewDrawArgs e, Rectangle r)
        {
            if (View.BorderStyle == BorderStyles.NoBorder) return;
            r.Width -= 1; r.Height -= 1;
            e.Graphics.DrawRectangle(e.Cache.GetPen(SystemColors.ControlDark), r);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.Handler
{
    /// <summary>Mouse and keys of a GridView: focus and select rows, sort by a header click, scroll, edit cells.</summary>
    public class GridHandler : BaseViewHandler
    {
        private GridHitInfo m_DownHit;
        private MouseEventArgs m_LastDown;

        public GridHandler(GridView view) : base(view) { }

        public new GridView View { get { return (GridView)base.View; } }

        public override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            m_LastDown = e;
            GridView v = View;
            GridHitInfo hi = v.CalcHitInfo(e.Location);
            m_DownHit = hi;
            if (!hi.InRow) { if (hi.HitTest == GridHitTest.Column || hi.HitTest == GridHitTest.EmptyRow) v.CloseEditor(); return; }
            bool wasFocusedCell = hi.RowHandle == v.FocusedRowHandle && hi.Column != null && hi.Column == v.FocusedColumn;
            v.CloseEditor();
            if (v.OptionsSelection.MultiSelect && (Control.ModifierKeys & Keys.Control) != 0)
            {
                if (v.IsRowSelected(hi.RowHandle)) v.UnselectRow(hi.RowHandle); else v.SelectRow(hi.RowHandle);
            }
            else if (v.OptionsSelection.MultiSelect && (Control.ModifierKeys & Keys.Shift) != 0 && v.FocusedRowHandle >= 0)
            {
                v.ClearSelection();
                v.SelectRange(v.FocusedRowHandle, hi.RowHandle);
            }
            else if (v.OptionsSelection.MultiSelect && e.Button == MouseButtons.Left)
            {
                v.ClearSelection();
                v.SelectRow(hi.RowHandle);
            }
            v.FocusedRowHandle = hi.RowHandle;
            if (hi.Column != null) v.FocusedColumn = hi.Column;
            if (e.Button != MouseButtons.Left || hi.Column == null) return;
            if (v.GetRowCellValue(hi.RowHandle, hi.Column) is bool) { ToggleFocusedBool(); return; }
            if (wasFocusedCell) v.ShowEditor();
        }

        /// <summary>A check cell flips its value at once.</summary>
        private void ToggleFocusedBool()
        {
            GridView v = View;
            if (!v.CanEditFocusedCellInternal()) return;
            object val = v.GetRowCellValue(v.FocusedRowHandle, v.FocusedColumn);
            if (val is bool) v.SetRowCellValue(v.FocusedRowHandle, v.FocusedColumn, !(bool)val);
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            GridView v = View;
            GridHitInfo down = m_DownHit;
            m_DownHit = null;
            if (down == null || !down.InColumn || e.Button != MouseButtons.Left) return;
            GridHitInfo up = v.CalcHitInfo(e.Location);
            GridColumn c = down.Column;
            if (up.Column != c || !v.OptionsCustomization.AllowSort || !c.OptionsColumn.AllowSort) return;
            ColumnSortOrder order = c.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            v.BeginUpdate();
            if ((Control.ModifierKeys & Keys.Control) == 0)
                foreach (GridColumn other in v.Columns) if (other != c && other.SortOrder != ColumnSortOrder.None) other.SortOrder = ColumnSortOrder.None;
            c.SortOrder = order;
            v.EndUpdate();
        }

        public override void OnDoubleClick(EventArgs e)
        {
            MouseEventArgs me = e as MouseEventArgs;
            if (me == null && View.GridControl != null)
            {
                Point p = View.GridControl.PointToClient(Control.MousePosition);
                me = new MouseEventArgs(m_LastDown != null ? m_LastDown.Button : MouseButtons.Left, 2, p.X, p.Y, 0);
            }
            base.OnDoubleClick(me ?? e);
            if (me != null && me.Button == MouseButtons.Left && View.CalcHitInfo(me.Location).InRowCell) View.ShowEditor();
        }

        public override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            View.TopRowIndex -= Math.Sign(e.Delta) * 3;
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            GridView v = View;
            int page = Math.Max(1, v.VisibleRowCapacity - 1);
            switch (e.KeyCode)
            {
                case Keys.Down: Move(v.FocusedRowHandle < 0 ? 0 : v.FocusedRowHandle + 1, e); break;
                case Keys.Up: Move(Math.Max(0, v.FocusedRowHandle - 1), e); break;
                case Keys.PageDown: Move(v.FocusedRowHandle + page, e); break;
                case Keys.PageUp: Move(Math.Max(0, v.FocusedRowHandle - page), e); break;
                case Keys.Home: if (e.Control) Move(0, e); else MoveColumn(int.MinValue, e); break;
                case Keys.End: if (e.Control) Move(v.RowCount - 1, e); else MoveColumn(int.MaxValue, e); break;
                case Keys.Left: MoveColumn(-1, e); break;
                case Keys.Right: MoveColumn(1, e); break;
                case Keys.F2:
                case Keys.Enter: v.ShowEditor(); e.Handled = v.IsEditing; break;
                case Keys.Space:
                    if (v.FocusedColumn != null && v.GetRowCellValue(v.FocusedRowHandle, v.FocusedColumn) is bool) { ToggleFocusedBool(); e.Handled = true; }
                    break;
            }
        }

        private void Move(int rowHandle, KeyEventArgs e)
        {
            View.FocusedRowHandle = rowHandle;
            if (View.OptionsSelection.MultiSelect && !e.Shift) { View.ClearSelection(); View.SelectRow(View.FocusedRowHandle); }
            else if (View.OptionsSelection.MultiSelect) View.SelectRow(View.FocusedRowHandle);
            e.Handled = true;
        }

        private void MoveColumn(int delta, KeyEventArgs e)
        {
            GridColumnReadOnlyCollection cols = View.VisibleColumns;
            if (cols.Count == 0) return;
            int i = View.FocusedColumn == null ? 0 : cols.IndexOf(View.FocusedColumn);
            i = delta == int.MinValue ? 0 : delta == int.MaxValue ? cols.Count - 1 : Math.Max(0, Math.Min(cols.Count - 1, i + delta));
            View.FocusedColumn = cols[i];
            e.Handled = true;
        }

        public override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            GridView v = View;
            if (e.Handled || char.IsControl(e.KeyChar) || e.KeyChar == ' ' && v.FocusedColumn != null && v.GetRowCellValue(v.FocusedRowHandle, v.FocusedColumn) is bool) return;
            v.ShowEditor();
            if (v.IsEditing) { v.TypeIntoEditor(e.KeyChar); e.Handled = true; }
        }
    }
}

namespace DevExpress.XtraGrid.Repository
{
    /// <summary>
    /// The editor a grid view opens over a cell: a combo for a combo column, else a text editor. Enter
    /// or leaving it writes the value back; Escape drops it.
    /// </summary>
    public class GridInplaceEditor : IDisposable
    {
        private readonly ColumnView m_View;
        private readonly TextEdit m_Edit;

        public GridInplaceEditor(ColumnView view, GridColumn column, Type valueType, object value)
        {
            m_View = view;
            Column = column;
            RepositoryItemComboBox combo = column.ColumnEdit as RepositoryItemComboBox;
            if (combo != null)
            {
                ComboBoxEdit c = new ComboBoxEdit();
                foreach (object item in combo.Items) c.Properties.Items.Add(item);
                c.Properties.TextEditStyle = combo.TextEditStyle;
                c.Properties.DropDownRows = combo.DropDownRows;
                m_Edit = c;
            }
            else
            {
                m_Edit = new TextEdit();
                RepositoryItemTextEdit te = column.ColumnEdit as RepositoryItemTextEdit;
                if (te != null) { m_Edit.Properties.PasswordChar = te.PasswordChar; m_Edit.Properties.MaxLength = te.MaxLength; }
            }
            m_Edit.Properties.BorderStyle = BorderStyles.NoBorder;
            m_Edit.EditValue = value;
            m_Edit.IsModified = false;
            m_Edit.EditValueChanged += delegate { Modified = true; };
            m_Edit.KeyDown += Edit_KeyDown;
            m_Edit.Leave += delegate { if (m_View.ActiveEditor == m_Edit) m_View.CloseEditor(); };
        }

        public GridColumn Column { get; private set; }
        public Control Control { get { return m_Edit; } }
        public object Value { get { return m_Edit.EditValue; } }
        public bool Modified { get; private set; }

        public void Show(Control parent, Rectangle bounds)
        {
            m_Edit.Bounds = bounds;
            parent.Controls.Add(m_Edit);
            m_Edit.BringToFront();
            m_Edit.Focus();
            if (m_View.OptionsBehavior.AutoSelectAllInEditor) m_Edit.SelectAll();
        }

        /// <summary>Replaces the text with a typed character, as typing on a cell does.</summary>
        public void Type(char c)
        {
            m_Edit.Text = c.ToString();
            m_Edit.SelectionStart = m_Edit.Text.Length;
        }

        private void Edit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) { e.Handled = true; m_View.CloseEditor(); }
            else if (e.KeyCode == Keys.Escape) { e.Handled = true; m_View.HideEditor(); }
        }

        public void Dispose()
        {
            if (m_Edit.Parent != null) m_Edit.Parent.Controls.Remove(m_Edit);
            m_Edit.Dispose();
        }
    }
}

namespace DevExpress.XtraGrid.Drawing
{
    /// <summary>Text drawing shared by grid painters.</summary>
    public static class GridDrawUtils
    {
        public static void DrawText(GraphicsCache cache, string text, AppearanceObject appearance, Rectangle bounds)
        {
            using (StringFormat sf = appearance.TextOptions.GetStringFormat())
                cache.Graphics.DrawString(text ?? "", appearance.Font, cache.GetSolidBrush(appearance.ForeColor), bounds, sf);
        }
    }
}
