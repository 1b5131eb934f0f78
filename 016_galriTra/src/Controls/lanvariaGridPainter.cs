/*
 * Draws lanvariaGridView with its own border, headers, cell colors and grid lines. Settings on
 * each lanvariaGridColumn steer it: HighLighted tints a column's cells and its strip in the empty
 * area under the rows, and ShowVertLine false drops its vertical line. Colors come from the view's
 * BorderColor or, with UseColorGroup, from ClientColors tables indexed by (int)ColorGroup.
 * Vertical lines sit at Right - 1 in the headers and in the empty area, so they line up.
 */
using System;
using DevExpress.XtraGrid.Views.Grid.Drawing;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using System.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.Utils.Drawing;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid.Handler;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace galriTra.Controls
{
    public class lanvariaGridPainter:GridPainter
    {
        public lanvariaGridPainter(GridView view):base(view)
        {
        }

        /// <summary>
        /// The base draws the rows first, then DrawEmptyAreaLines paints over the blank area below
        /// the last row.
        /// </summary>
        protected override void DrawRows(GridViewDrawArgs e)
        {
            base.DrawRows(e);
            DrawEmptyAreaLines(e);
        }

        protected override void DrawBorder(ViewDrawArgs e, Rectangle r)
        {
            // A Simple border is drawn as a one-pixel rectangle in the view's BorderColor; other
            // styles fall through to the base.
            if(base.View.BorderStyle == BorderStyles.Simple)
            {
                // GDI+ DrawRectangle covers Width + 1 by Height + 1 pixels, so shrinking by one
                // keeps the right and bottom edges inside r.
                r.Width-=1;
                r.Height-=1;
                // The cast assumes the painter only serves lanvariaGridView.
                e.Graphics.DrawRectangle(e.Cache.GetPen(((lanvariaGridView)e.ViewInfo.View).BorderColor),r);
                return;
            }
            base.DrawBorder(e, r);
        }

        /// <summary>
        /// Continues the columns into the blank area under the last row: highlighted columns get a
        /// filled strip, and vertical lines follow the header rules.
        /// </summary>
        protected virtual void DrawEmptyAreaLines(GridViewDrawArgs e)
        {
            Rectangle er = e.ViewInfo.ViewRects.EmptyRows;
            if (er.IsEmpty)return;

            lanvariaGridView gridView = e.ViewInfo.View as lanvariaGridView;
            // This pen is created here rather than taken from the cache, so it is disposed at the
            // end.
            Pen p = new Pen(e.ViewInfo.PaintAppearance.VertLine.BackColor);
            // An unset VertLine color falls back to DimGray, the same fallback DrawColumnCore
            // uses.
            if (p.Color.Equals(Color.Empty)) p.Color = Color.DimGray;
            bool showVertLine;
            Color c;
            int rX;
            foreach (GridColumnInfoArgs ci in e.ViewInfo.ColumnsInfo)
            {
                showVertLine = true;
                if (ci.Column != null && ci.Column is lanvariaGridColumn)
                {
                    if ((ci.Column as lanvariaGridColumn).HighLighted)
                    {
                        c = Color.WhiteSmoke;
                        if (gridView.UseColorGroup) c = ClientColors.c_GridMainColumnBackColor[(int)gridView.ColorGroup];
                        e.Graphics.FillRectangle(e.Cache.GetSolidBrush(c), ci.Bounds.X, er.Top, ci.Bounds.Width, er.Bottom);
                    }
                    showVertLine = (ci.Column as lanvariaGridColumn).ShowVertLine;
                }
                if (this.View.OptionsView.ShowVertLines)
                {
                    if (showVertLine)
                    {
                        //Draw vert linies into empty space
                        if (ci.Type == GridColumnInfoType.Indent || (ci.Type == GridColumnInfoType.Data && ((ci.Column != null && ci != e.ViewInfo.ColumnsInfo.LastColumnInfo) || !gridView.OptionsView.ColumnAutoWidth)))
                        {
                            rX = ci.Bounds.Right - 1;
                            e.Graphics.DrawLine(p, rX, er.Top, rX, er.Bottom);
                        }
                    }
                }
            }
            p.Dispose();
        }

        protected override void DrawLines(ViewDrawArgs e, IndentInfoCollection indents)
        {
            base.DrawLines(e, indents);
        }

        /// <summary>
        /// Recolors vertical row lines before the base draws them: the line on the right edge of
        /// the first visible column with ShowVertLine false is painted white, or in the highlight
        /// color if that column is HighLighted.
        /// </summary>
        protected override void DrawLine(ViewDrawArgs e, IndentInfo indent)
        {
            if (indent.Appearance.Name.Equals("VertLine"))
            {
                lanvariaGridView gridView = e.ViewInfo.View as lanvariaGridView;
                GridViewInfo gridViewInfo = e.ViewInfo as GridViewInfo;

                lanvariaGridColumn clmn = null;
                // Every visible column is cast to lanvariaGridColumn, and the loop stops at the
                // first with ShowVertLine false, so only that column's line is recolored.
                foreach (lanvariaGridColumn clm in gridView.VisibleColumns)
                {
                    if (!clm.ShowVertLine)
                    {
                        clmn = clm;
                        break;
                    }
                }
                // Lines starting at or past ColumnPanelWidth return before base.DrawLine, so they
                // are not drawn at all.
                if (indent.Bounds.X >= (e.ViewInfo as lanvariaGridViewInfo).ViewRects.ColumnPanelWidth) return;

                // The color is set on every call, so lines not matched below get the view's own
                // VertLine color.
                indent.Appearance.BackColor = gridView.Appearance.VertLine.BackColor;
                if (clmn != null)
                {
                    int rX = gridViewInfo.ColumnsInfo[clmn].Bounds.Right - 1;
                    // Example: a column whose header bounds end at Right 120 matches an indent
                    // line at X 119.
                    if (rX == indent.Bounds.X)
                    {
                        indent.Appearance.BackColor = Color.White;
                        if (clmn.HighLighted)
                        {
                            if (gridView.UseColorGroup)
                                indent.Appearance.BackColor = ClientColors.c_GridMainColumnBackColor[(int)gridView.ColorGroup];
                            else
                                indent.Appearance.BackColor = Color.WhiteSmoke;
                        }
                    }
                }
           }
                base.DrawLine(e, indent);
        }

        /// <summary>
        /// Replaces header drawing: background (white when unset), caption, then for data columns
        /// the sort triangle, right line and bottom line.
        /// </summary>
        protected override void DrawColumnCore(GridViewDrawArgs e, GridColumnInfoArgs ci)
        {
            Color backColor = ci.Appearance.BackColor;
            lanvariaGridView gridView = e.ViewInfo.View as lanvariaGridView;
            if (backColor.Equals(Color.Empty)) backColor = Color.White;
            e.Graphics.FillRectangle(e.Cache.GetSolidBrush(backColor), ci.Bounds);

            //Draw caption
            if (ci.CaptionRect.Width > 0)
            {
                StringFormat af = new StringFormat();
                af.Trimming = StringTrimming.EllipsisCharacter;
                StringAlignment a = StringAlignment.Near;
                // HAlignment Far and Center map to the matching StringAlignment; any other value,
                // Default included, stays Near.
                if (ci.Appearance.TextOptions.HAlignment == HorzAlignment.Far) a = StringAlignment.Far;
                else if (ci.Appearance.TextOptions.HAlignment == HorzAlignment.Center) a = StringAlignment.Center;
                
                af.Alignment = a;
                // The hint applies only to this caption and goes back to SystemDefault afterwards,
                // leaving later drawing unaffected.
                e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
                e.Graphics.DrawString(ci.Caption, ci.Appearance.Font, e.Cache.GetSolidBrush(ci.Appearance.ForeColor), ci.CaptionRect, af);
                e.Graphics.TextRenderingHint = TextRenderingHint.SystemDefault;
                af.Dispose();
            }

            if (ci.Type == GridColumnInfoType.Data && ci.Column != null)
            {
                //sort triangle                
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                if (ci.Column.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending)
                {
                    // The triangle sits 20 pixels left of the right edge and 2 below the top;
                    // headers 20 pixels wide or narrower get none.
                    if (ci.Bounds.Width > 20)
                    {
                        // gridView is read before the null test on the next line, so the view must
                        // be a lanvariaGridView.
                        Color c = gridView.BorderColor;
                        if (gridView != null && gridView.UseColorGroup)
                            c = ClientColors.c_MainColor[(int)gridView.ColorGroup];

                        e.Graphics.TranslateTransform(ci.Bounds.Right - 20, ci.Bounds.Top + 2);
                        e.Graphics.DrawImage(CGraphic.GetTriangePicture(true, c), 0, 0);
                        e.Graphics.ResetTransform();
                    }
                }
                else if (ci.Column.SortOrder == DevExpress.Data.ColumnSortOrder.Descending)
                {
                    if (ci.Bounds.Width > 20)
                    {
                        Color c = gridView.BorderColor;
                        if (gridView != null && gridView.UseColorGroup)
                            c = ClientColors.c_MainColor[(int)gridView.ColorGroup];

                        e.Graphics.TranslateTransform(ci.Bounds.Right - 20, ci.Bounds.Top + 2);
                        e.Graphics.DrawImage(CGraphic.GetTriangePicture(false, c), 0, 0);
                        e.Graphics.ResetTransform();
                    }
                }
                e.Graphics.SmoothingMode = SmoothingMode.Default;

                lanvariaGridColumn clm = ci.Column as lanvariaGridColumn;
                bool showColumnVertLine = true;
                if (clm != null) showColumnVertLine = clm.ShowVertLine;
                if (e.ViewInfo.View.OptionsView.ShowVertLines)
                {
                    if (showColumnVertLine)
                    {
                        // With ColumnAutoWidth on, the last visible column gets no right line; for
                        // example, with 4 visible columns only indexes 0 to 2 draw one.
                        if (!gridView.OptionsView.ColumnAutoWidth || ci.Column.VisibleIndex < e.ViewInfo.View.VisibleColumns.Count-1)
                        {
                            Color c = e.ViewInfo.PaintAppearance.VertLine.BackColor;
                            if (c.Equals(Color.Empty)) c = Color.DimGray;
                            e.Graphics.DrawLine(e.Cache.GetPen(c), ci.Bounds.Right - 1, ci.Bounds.Top, ci.Bounds.Right - 1, ci.Bounds.Bottom);
                        }
                    }
                }

                if (e.ViewInfo.View.OptionsView.ShowHorzLines)
                {
                    Color c = Color.Black;
                    if (gridView != null)
                    {
                        c = gridView.BorderColor;
                    }
                    e.Graphics.DrawLine(e.Cache.GetPen(c), ci.Bounds.Left, ci.Bounds.Bottom - 1, ci.Bounds.Right - 1, ci.Bounds.Bottom - 1);
                }
            }
        }

        /// <summary>
        /// Sets the back color of cells in highlighted columns before the base draws them; cells in
        /// the focused row are left to the base.
        /// </summary>
        protected override void DrawRowCell(GridViewDrawArgs e, GridCellInfo cell)
        {
            lanvariaGridView gridView = e.ViewInfo.View as lanvariaGridView;
            lanvariaGridColumn clm = cell.Column as lanvariaGridColumn;
            if (clm != null && gridView != null && cell.RowHandle != gridView.FocusedRowHandle)
            {
                Color c = cell.Appearance.BackColor;
                if (clm.HighLighted)
                {
                    // Highlight tint: the group's column color when UseColorGroup is on, otherwise
                    // WhiteSmoke.
                    if (gridView.UseColorGroup) c = ClientColors.c_GridMainColumnBackColor[(int)gridView.ColorGroup];
                    else c = Color.WhiteSmoke;
                    // With MultiSelect, row state overrides the tint; Focused is tested after
                    // Selected, so a row in both states takes the FocusedRow color.
                    if (gridView.OptionsSelection.MultiSelect)
                    {
                        GridRowCellState select = cell.RowInfo.RowState;
                        if ((select & GridRowCellState.Selected) == GridRowCellState.Selected) c = gridView.Appearance.SelectedRow.BackColor;
                        if ((select & GridRowCellState.Focused) == GridRowCellState.Focused) c = gridView.Appearance.FocusedRow.BackColor;
                    }
                }
                cell.Appearance.BackColor = c;
            }
            base.DrawRowCell(e, cell);
        }

    }
}
