/*
 * Draws temporary overlays straight onto the pBox window: the rubber-band selection, region and
 * region-resize frames, moving-object outlines, transfer lines and highlights, a dragged spline
 * point, and a line being created. Each overlay has a Draw(Graphics) that paints in screen
 * coordinates (model coordinates shifted by -offsX/-offsY) and sets its own "drawn" flag. A
 * parameterless twin paints it through a Graphics taken from the window handle and clipped to the
 * client area. The matching Clear resets the flag and calls SmartInvalidate only if that flag was
 * set. The rest manages resizing, scroll bars and scroll offsets, plus geometry helpers for
 * clipping, parallel offsets and snapping points.
 */
#region Using Directives

using lanvaria;
using galriTra.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

#endregion

namespace galriTra.Admin.Workplaces.Drawing
{
    public partial class WPEditorControl : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        #region Внутренние методы

        #region UpdateLinePoint()

        /// <summary>
        /// Pulls both endpoints of segment P1–P2 onto rectangle R1 by sliding them along the line
        /// through them, and writes the results back through the ref parameters. Each endpoint is
        /// tested in the order left, top, right, bottom, and each test uses the point as the
        /// earlier tests left it. Example with R1 = (0,0,100,100), P1 = (-10,0), P2 = (10,20): a =
        /// 1, b = 10, and the left test moves P1 to (0,10).
        /// </summary>
        private void UpdateLinePoint(ref Point P1, ref Point P2, Rectangle R1)
        {
            // A vertical segment has no finite slope, so it goes to the else branch, where only Y
            // is clamped.
            if (P2.X != P1.X)
            {
                // Уравнение прямой: y = a*x+b;
                float a = (float)(P2.Y - P1.Y) / (P2.X - P1.X);
                // The slope and intercept come from the original endpoints and are reused for
                // every adjustment below, so each moved point stays on the same line.
                float b = P1.Y - a * P1.X;

                // Only Y is rounded here, because X takes the exact edge value.
                if (P1.X < R1.Left)
                {
                    // подставляем R1.Left вместо x
                    float y = a * R1.Left + b;
                    P1.X = R1.Left;
                    P1.Y = (int)Math.Round(y, 0);
                }

                // X is found by solving y = a*x + b for x at the top edge, so this step divides by
                // the slope.
                if (P1.Y < R1.Top)
                {
                    // подставляем R1.Top вместо y
                    float x = (R1.Top - b) / a;
                    P1.X = (int)Math.Round(x, 0);
                    P1.Y = R1.Top;
                }

                if (P1.X > R1.Right)
                {
                    // подставляем R1.Right вместо x
                    float y = a * R1.Right + b;
                    P1.X = R1.Right;
                    P1.Y = (int)Math.Round(y, 0);
                }

                if (P1.Y > R1.Bottom)
                {
                    // подставляем R1.Bottom вместо y
                    float x = (R1.Bottom - b) / a;
                    P1.X = (int)Math.Round(x, 0);
                    P1.Y = R1.Bottom;
                }

                // P2 goes through the same four tests, using a and b from the original segment.
                if (P2.X < R1.Left)
                {
                    // подставляем R1.Left вместо x
                    float y = a * R1.Left + b;
                    P2.X = R1.Left;
                    P2.Y = (int)Math.Round(y, 0);
                }

                if (P2.Y < R1.Top)
                {
                    // подставляем R1.Top вместо y
                    float x = (R1.Top - b) / a;
                    P2.X = (int)Math.Round(x, 0);
                    P2.Y = R1.Top;
                }

                if (P2.X > R1.Right)
                {
                    // подставляем R1.Right вместо x
                    float y = a * R1.Right + b;
                    P2.X = R1.Right;
                    P2.Y = (int)Math.Round(y, 0);
                }

                if (P2.Y > R1.Bottom)
                {
                    // подставляем R1.Bottom вместо y
                    float x = (R1.Bottom - b) / a;
                    P2.X = (int)Math.Round(x, 0);
                    P2.Y = R1.Bottom;
                }
            }
            else
            {
                // For a vertical segment X is left as it is, and Y is clamped to the top and
                // bottom edges of R1.
                if (P1.Y < R1.Top)
                {
                    P1.Y = R1.Top;
                }

                if (P1.Y > R1.Bottom)
                {
                    P1.Y = R1.Bottom;
                }

                if (P2.Y < R1.Top)
                {
                    P2.Y = R1.Top;
                }

                if (P2.Y > R1.Bottom)
                {
                    P2.Y = R1.Bottom;
                }
            }
        }

        #endregion

        #region GetExtraPoints()

        /// <summary>
        /// Produces two segments parallel to P1–P2, one pixel to each side: P11–P12 and P21–P22.
        /// Shallow lines are offset up and down, and steep lines left and right. Either way, the
        /// three segments together render as a line three pixels thick.
        /// </summary>
        private void GetExtraPoints(Point P1, Point P2, ref Point P11, ref Point P12, ref Point P21, ref Point P22)
        {
            // The numerator is a float, so this is float division. A vertical segment gives an
            // infinite slope, and identical points give NaN. Neither compares below 1, so both
            // take the horizontal-offset branch.
            float a = (float)(P2.Y - P1.Y) / (P2.X - P1.X);

            // Example: P1 = (0,0), P2 = (10,3) gives a = 0.3, so the copies are shifted one pixel
            // in Y, to y + 1 and y - 1.
            if (Math.Abs(a) < 1)
            {
                P11.X = P1.X;
                P11.Y = P1.Y + 1;
                P12.X = P2.X;
                P12.Y = P2.Y + 1;
                P21.X = P1.X;
                P21.Y = P1.Y - 1;
                P22.X = P2.X;
                P22.Y = P2.Y - 1;
            }
            else
            {
                P11.X = P1.X - 1;
                P11.Y = P1.Y;
                P12.X = P2.X - 1;
                P12.Y = P2.Y;
                P21.X = P1.X + 1;
                P21.Y = P1.Y;
                P22.X = P2.X + 1;
                P22.Y = P2.Y;
            }
        }

        #endregion

        #region Выделение

        #region DrawSelectionFrame()

        /// <summary>
        /// Rubber-band rectangle between StartSelection and EndSelection, drawn with a thin blue
        /// pen.
        /// </summary>
        private void DrawSelectionFrame(Graphics g)
        {
            // The width and height are negative when the drag runs up or to the left of the start
            // point.
            Rectangle R = new Rectangle(StartSelection.X, StartSelection.Y,
              EndSelection.X - StartSelection.X, EndSelection.Y - StartSelection.Y);

            R.Offset(-offsX, -offsY);

            // Normalizes the rectangle so DrawRectangle gets a positive size. Example: start
            // (50,50) and end (20,30) give (50,50,-30,-20), which becomes (20,30,30,20).
            R = new Rectangle(Math.Min(R.Left, R.Right), Math.Min(R.Top, R.Bottom),
                Math.Abs(R.Width), Math.Abs(R.Height));

            g.DrawRectangle(Pens.DodgerBlue, R);
            // The frame exists only on screen, so this flag is what tells ClearSelectionFrame that
            // a repaint is needed to erase it.
            m_SelectionFrameDrawn = true;
        }

        /// <summary>
        /// Paints directly onto the window instead of into the back bitmap, so the frame lasts only
        /// until the next repaint. The Graphics is disposed here because it is created here.
        /// </summary>
        private void DrawSelectionFrame()
        {
            Graphics g = Graphics.FromHwnd(pBox.Handle);
            g.SetClip(pBox.ClientRectangle);
            DrawSelectionFrame(g);
            g.Dispose();
        }

        #endregion

        #region ClearSelectionFrame()

        /// <summary>
        /// Repeated calls stay cheap: a repaint is requested only once per drawn frame.
        /// </summary>
        private void ClearSelectionFrame()
        {
            if (!m_SelectionFrameDrawn)
            {
                return;
            }

            m_SelectionFrameDrawn = false;
            SmartInvalidate();
        }

        #endregion

        #endregion

        #region Трансфер

        #region DrawTransferSelected()

        /// <summary>
        /// Outlines the object currently targeted by a transfer (m_TransferToObj) with a 3-pixel
        /// pen in the transfer-result colour.
        /// </summary>
        private void DrawTransferSelected(Graphics g)
        {
            CObjectWP obj = m_TransferToObj;

            // With no target, nothing is drawn and the flag is reset.
            if (obj == null)
            {
                m_TransferSelectedDrawn = false;
                return;
            }

            // The frame starts one pixel inside the top-left corner, while its right and bottom
            // edges stay where the object's are.
            Rectangle SelectionFrame = new Rectangle(obj.Left + 1, obj.Top + 1, obj.Width - 1, obj.Height - 1);
            SelectionFrame.Offset(-offsX, -offsY);

            Color c = c_TransferObjectResult;

            Pen p = new Pen(c, 3);
            g.DrawRectangle(p, SelectionFrame);
            p.Dispose();

            m_TransferSelectedDrawn = true;
        }

        private void DrawTransferSelected()
        {
            Graphics g = Graphics.FromHwnd(pBox.Handle);
            g.SetClip(pBox.ClientRectangle);
            DrawTransferSelected(g);
            g.Dispose();
        }

        #endregion

        #region ClearTransferSelected()

        private void ClearTransferSelected()
        {
            if (!m_TransferSelectedDrawn)
            {
                return;
            }

            m_TransferSelectedDrawn = false;
            SmartInvalidate();
        }

        #endregion

        #region DrawTransfer()

        /// <summary>
        /// Draws a line from each object in TransferingObjects to the cursor point EndSelection.
        /// </summary>
        private void DrawTransfer(Graphics g)
        {
            // Once drawn, this overlay is not drawn again until ClearTransfer resets the flag.
            if (m_TransferDrawn)
            {
                return;
            }

            Color c = c_Transfer;

            Pen p = new Pen(c, 3);

            for (int i = 0; i < TransferingObjects.Count; i++)
            {
                // Each element of TransferingObjects must be a CObjectWP, or this cast throws.
                CObjectWP obj = (CObjectWP)TransferingObjects[i];

                Point p1 = new Point(0, 0);
                // The line starts from a point computed from m_ObjectSizeX/Y rather than the
                // object's own size. Example: Left 100 with m_ObjectSizeX 40 gives x = 119.
                p1.X = obj.Left + (m_ObjectSizeX) / 2 - 1;
                p1.Y = obj.Top + (m_ObjectSizeY) / 2 - 1;
                p1.Offset(-offsX, -offsY);

                Point p2 = new Point(0, 0);
                p2.X = EndSelection.X;
                p2.Y = EndSelection.Y;
                p2.Offset(-offsX, -offsY);

                g.DrawLine(p, p1, p2);
            }

            p.Dispose();

            m_TransferDrawn = true;
        }

        private void DrawTransfer()
        {
            Graphics g = Graphics.FromHwnd(pBox.Handle);
            g.SetClip(pBox.ClientRectangle);
            DrawTransfer(g);
            g.Dispose();
        }

        #endregion

        #region ClearTransfer()

        private void ClearTransfer()
        {
            if (!m_TransferDrawn)
            {
                return;
            }

            m_TransferDrawn = false;
            SmartInvalidate();
        }

        #endregion

        #endregion

        #region Двигание

        #region DrawMovingFrame()

        /// <summary>
        /// Outlines every selected object at the position it would take if dropped now, using the
        /// pen colour c_MovingObjectBorder.
        /// </summary>
        private void DrawMovingFrame(Graphics g)
        {
            Pen pen = new Pen(c_MovingObjectBorder, 1);

            for (int i = 0; i < SelectedObjects.Count; i++)
            {
                CObjectWP obj = (CObjectWP)SelectedObjects[i];

                // The drag delta is the same for every object: it is the offset of
                // TempStartSelection from the point where the move started. Example: move start
                // (10,10) and current (25,5) give delta (15,-5), so an object at (100,100) is
                // outlined at (115,95) before scrolling is applied.
                int deltaX = TempStartSelection.X - m_MovingMouseStartPoint.X;
                int deltaY = TempStartSelection.Y - m_MovingMouseStartPoint.Y;

                Rectangle DrawFrame = new Rectangle(obj.Left + deltaX, obj.Top + deltaY, obj.Width, obj.Height);
                DrawFrame.Offset(-offsX, -offsY);
                g.DrawRectangle(pen, DrawFrame);
            }

            pen.Dispose();
            m_MovingFrameDrawn = true;
        }

        private void DrawMovingFrame()
        {
            Graphics g = Graphics.FromHwnd(pBox.Handle);
            g.SetClip(pBox.ClientRectangle);
            DrawMovingFrame(g);
            g.Dispose();
        }

        #endregion

        #region ClearMovingFrame()

        private void ClearMovingFrame()
        {
            if (!m_MovingFrameDrawn)
            {
                return;
            }

            m_MovingFrameDrawn = false;
            SmartInvalidate();
        }

        #endregion

        #endregion

        #region Область фронт-деск - структура

        #region DrawRegionFrame()

        /// <summary>
        /// Same normalized rubber band as the selection frame, but tracked by its own flag so the
        /// region overlay can be cleared on its own.
        /// </summary>
        private void DrawRegionFrame(Graphics g)
        {
            Rectangle SelectionFrame = new Rectangle(StartSelection.X, StartSelection.Y,
              EndSelection.X - StartSelection.X, EndSelection.Y - StartSelection.Y);

            SelectionFrame.Offset(-offsX, -offsY);

            SelectionFrame = new Rectangle(Math.Min(SelectionFrame.Left, SelectionFrame.Right), Math.Min(SelectionFrame.Top, SelectionFrame.Bottom),
                Math.Abs(SelectionFrame.Width), Math.Abs(SelectionFrame.Height));

            g.DrawRectangle(Pens.DodgerBlue, SelectionFrame);
            m_RegionFrameDrawn = true;
        }

        private void DrawRegionFrame()
        {
            Graphics g = Graphics.FromHwnd(pBox.Handle);
            g.SetClip(pBox.ClientRectangle);
            DrawRegionFrame(g);
            g.Dispose();
        }

        #endregion

        #region ClearRegionFrame()

        private void ClearRegionFrame()
        {
            if (!m_RegionFrameDrawn)
            {
                return;
            }

            m_RegionFrameDrawn = false;
            SmartInvalidate();
        }

        #endregion

        #region DrawRegionResizingFrame()

        /// <summary>
        /// Frame drawn while a region is being resized. Its geometry matches DrawRegionFrame, and
        /// it has a separate flag and Clear.
        /// </summary>
        private void DrawRegionResizingFrame(Graphics g)
        {
            Rectangle SelectionFrame = new Rectangle(StartSelection.X, StartSelection.Y,
              EndSelection.X - StartSelection.X, EndSelection.Y - StartSelection.Y);

            SelectionFrame.Offset(-offsX, -offsY);

            SelectionFrame = new Rectangle(Math.Min(SelectionFrame.Left, SelectionFrame.Right), Math.Min(SelectionFrame.Top, SelectionFrame.Bottom),
                Math.Abs(SelectionFrame.Width), Math.Abs(SelectionFrame.Height));

            g.DrawRectangle(Pens.DodgerBlue, SelectionFrame);
            m_RegionResizingFrameDrawn = true;
        }

        private void DrawRegionResizingFrame()
        {
            Graphics g = Graphics.FromHwnd(pBox.Handle);
            g.SetClip(pBox.ClientRectangle);
            DrawRegionResizingFrame(g);
            g.Dispose();
        }

        #endregion

        #region ClearRegionResizingFrame()

        private void ClearRegionResizingFrame()
        {
            if (!m_RegionResizingFrameDrawn)
            {
                return;
            }

            m_RegionResizingFrameDrawn = false;
            SmartInvalidate();
        }

        #endregion

        #endregion

        #region Перемещение точки сплайна

        #region DrawMovingPointFrame()

        /// <summary>
        /// Shows a spline point being dragged: the two segments from its neighbours to the cursor,
        /// drawn with a 3-pixel pen. A negative SelectedLinePoint means no point is selected, so
        /// nothing is drawn and the flag is left unchanged.
        /// </summary>
        private void DrawMovingPointFrame(Graphics g)
        {
            if (SelectedLinePoint >= 0)
            {
                Point P3 = EndSelection;
                P3.Offset(-offsX, -offsY);

                // The selected point must have a neighbour on each side, meaning it is an interior
                // point. Otherwise these index reads fall outside Points.
                Point P1 = (Point)SelectedLine.Points[SelectedLinePoint - 1];
                Point P5 = (Point)SelectedLine.Points[SelectedLinePoint + 1];
                P1.Offset(-offsX, -offsY);
                P5.Offset(-offsX, -offsY);

                Pen p = new Pen(c_MovingLineIntervals, 3);
                g.DrawLine(p, P1, P3);
                g.DrawLine(p, P5, P3);
                p.Dispose();

                m_MovingPointDrawn = true;
            }
        }

        private void DrawMovingPointFrame()
        {
            Graphics g = Graphics.FromHwnd(pBox.Handle);
            g.SetClip(pBox.ClientRectangle);
            DrawMovingPointFrame(g);
            g.Dispose();
        }

        #endregion

        #region ClearMovingPointFrame()

        private void ClearMovingPointFrame()
        {
            if (!m_MovingPointDrawn)
            {
                return;
            }

            m_MovingPointDrawn = false;
            SmartInvalidate();
        }

        #endregion

        #endregion

        #region Трансфер линии

        #region DrawTransferSelectedLine()

        /// <summary>
        /// Highlights every segment of the line targeted by a transfer (m_TransferToLine) in the
        /// transfer-result colour.
        /// </summary>
        private void DrawTransferSelectedLine(Graphics g)
        {
            CRelationLine line = m_TransferToLine;
            if (line == null)
            {
                m_LineTransferResultDrawn = false;
                return;
            }

            // A line with fewer than two points draws no segments, but the flag is still set.
            Color c = c_TransferObjectResult;
            // рисование выделения одной линии
            for (int i = 0; i < line.Points.Count - 1; i++)
            {
                Point P1 = (Point)line.Points[i];
                Point P3 = (Point)line.Points[i + 1];
                P1.Offset(-offsX, -offsY);
                P3.Offset(-offsX, -offsY);

                Pen p = new Pen(c, 3);
                g.DrawLine(p, P1, P3);
                p.Dispose();
            }

            m_LineTransferResultDrawn = true;
        }

        private void DrawTransferSelectedLine()
        {
            Graphics g = Graphics.FromHwnd(pBox.Handle);
            g.SetClip(pBox.ClientRectangle);
            DrawTransferSelectedLine(g);
            g.Dispose();
        }

        #endregion

        #region ClearTransferSelectedLine()

        private void ClearTransferSelectedLine()
        {
            if (!m_LineTransferResultDrawn)
            {
                return;
            }

            m_LineTransferResultDrawn = false;
            SmartInvalidate();
        }

        #endregion

        #endregion

        #region Новая линия

        #region DrawNewLineIntervalFrame()

        /// <summary>
        /// Preview of a line being created. It has three parts: lines from an anchor to the centre
        /// of each transferring object, the polyline through the points placed so far, and a
        /// rubber-band segment from the last placed point to the cursor.
        /// </summary>
        private void DrawNewLineIntervalFrame(Graphics g)
        {
            Color c = c_Transfer;

            Pen p = new Pen(c, 3);

            // The anchor is the first placed point. Before any point is placed, the cursor is used
            // instead.
            Point P1;
            if (m_CreatingPoints.Count > 0)
            {
                P1 = (Point)m_CreatingPoints[0];
            }
            else
            {
                P1 = new Point(EndSelection.X, EndSelection.Y);
            }

            P1.Offset(-offsX, -offsY);

            // Unlike DrawTransfer, the object centre here uses each object's own Width and Height.
            // The `as` cast yields null for an element that is not a CObjectWP, and reading its
            // fields then throws.
            for (int i = 0; i < TransferingObjects.Count; i++)
            {
                Point p1 = new Point(P1.X, P1.Y);

                CObjectWP obj = TransferingObjects[i] as CObjectWP;

                Point p2 = new Point(obj.Left + obj.Width / 2, obj.Top + obj.Height / 2);
                p2.Offset(-offsX, -offsY);

                g.DrawLine(p, p1, p2);
            }

            // Joins consecutive placed points. With one or no points this loop draws nothing.
            for (int i = 0; i < m_CreatingPoints.Count - 1; i++)
            {
                Point p1 = (Point)m_CreatingPoints[i];
                Point p2 = (Point)m_CreatingPoints[i + 1];
                p1.Offset(-offsX, -offsY);
                p2.Offset(-offsX, -offsY);
                g.DrawLine(p, p1, p2);
            }

            // Links the last placed point to the live cursor position, so the preview follows the
            // mouse.
            if (m_CreatingPoints.Count > 0)
            {
                Point p1 = (Point)m_CreatingPoints[m_CreatingPoints.Count - 1];
                Point p2 = new Point(EndSelection.X, EndSelection.Y);
                p1.Offset(-offsX, -offsY);
                p2.Offset(-offsX, -offsY);
                g.DrawLine(p, p1, p2);
            }

            m_LineNewIntervalDrawn = true;
        }

        private void DrawNewLineIntervalFrame()
        {
            Graphics g = Graphics.FromHwnd(pBox.Handle);
            g.SetClip(pBox.ClientRectangle);
            DrawNewLineIntervalFrame(g);
            g.Dispose();
        }

        #endregion

        #region ClearNewLineIntervalFrame()

        private void ClearNewLineIntervalFrame()
        {
            if (!m_LineNewIntervalDrawn)
            {
                return;
            }

            m_LineNewIntervalDrawn = false;
            SmartInvalidate();
        }

        #endregion

        #endregion

        #region pBox_Resize()

        /// <summary>
        /// Recreates the back bitmap at the new client size, keeps the scroll offsets inside the
        /// field, updates the scroll bars, grows the field if the view now reaches past it, and
        /// redraws. Any exception is logged and swallowed, so a failed resize leaves the control
        /// running.
        /// </summary>
        private void pBox_Resize(object sender, System.EventArgs e)
        {
            try
            {
                Rectangle r = pBox.ClientRectangle;

                // Bitmap rejects a zero width or height, and a client area can be empty, for
                // example when the window is minimized. Hence the 1-pixel minimum.
                int w = Math.Max(pBox.ClientRectangle.Width, 1);
                int h = Math.Max(pBox.ClientRectangle.Height, 1);

                // The new bitmap is assigned before the old one is disposed, so m_BackBmp never
                // refers to a disposed bitmap.
                Bitmap BackBmpOld = m_BackBmp;
                m_BackBmp = new Bitmap(w, h, pf);

                if (BackBmpOld != null)
                {
                    BackBmpOld.Dispose();
                }

                Graphics g = Graphics.FromImage(m_BackBmp);
                g.FillRectangle(Brushes.White, pBox.ClientRectangle);
                g.Dispose();

                // If the view is at least as wide as the field, horizontal scrolling is reset.
                // Otherwise the offset is pulled back so the view does not run past the field's
                // right edge. Example: Right 1000, view width 300 and offsX 800 give 1100 > 1000,
                // so offsX becomes 700.
                if (r.Width >= this.m_FieldRect.Width)
                {
                    offsX = 0;
                }
                else if ((r.Width + offsX) > this.m_FieldRect.Right)
                {
                    offsX = this.m_FieldRect.Right - r.Width;
                }

                if (r.Height >= m_FieldRect.Height)
                {
                    offsY = 0;
                }
                else
                {
                    if ((r.Height + offsY) > m_FieldRect.Bottom)
                    {
                        offsY = m_FieldRect.Bottom - r.Height;
                    }
                }

                SetScrollBarParams(r);

                // Needed when the view still extends past the field, for example after an offset
                // was reset to 0 for a field smaller than the view. The field is extended to cover
                // the visible area.
                if (this.m_FieldRect.Right < (offsX + r.Width) || this.m_FieldRect.Bottom < (offsY + r.Height))
                {
                    this.m_FieldRect = new Rectangle(this.m_FieldRect.Left, this.m_FieldRect.Top,
                        offsX + r.Width, offsY + r.Height);
                }

                RedrawWindowSelf();
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex.ToString());
            }
        }

        #endregion

        #region SetScrollBarParamsNew()

        /// <summary>
        /// Sizes both scroll bars from rectangle R alone and scrolls them back to 0. Scroll units
        /// are m_ScrollPixel pixels each.
        /// </summary>
        private void SetScrollBarParamsNew(Rectangle R)
        {
            ScrollV.Maximum = R.Height / m_ScrollPixel;
            ScrollV.Minimum = 0;
            ScrollV.SmallChange = m_ScrollSmall;
            ScrollV.LargeChange = Math.Max(0, (R.Height - 10) / m_ScrollPixel);
            ScrollV.Value = 0;

            ScrollH.Maximum = R.Width / m_ScrollPixel;
            ScrollH.Minimum = 0;
            ScrollH.SmallChange = m_ScrollSmall;
            ScrollH.LargeChange = Math.Max(0, (R.Width - 10) / m_ScrollPixel);
            ScrollH.Value = 0;
        }

        #endregion

        #region SetScrollBarParams()

        /// <summary>
        /// Sets both scroll bars from the field rectangle and the view size R, and sets their
        /// positions from the current offsets, converted to scroll units.
        /// </summary>
        private void SetScrollBarParams(Rectangle R)
        {
            // The range covers the whole field, and at least one view height from the field top,
            // so the bar stays usable when the field is shorter than the view.
            ScrollV.Maximum = Math.Max(this.m_FieldRect.Bottom, (R.Height + this.m_FieldRect.Top)) / m_ScrollPixel;
            ScrollV.Minimum = this.m_FieldRect.Top / m_ScrollPixel;
            ScrollV.SmallChange = m_ScrollSmall;
            // A page is the view size less 10 pixels. It is clamped at 0 because ScrollBar rejects
            // a negative LargeChange. Example with m_ScrollPixel 1: field 0–2000 and view height
            // 500 give Maximum 2000 and LargeChange 490, and the user can reach Value 1511
            // (Maximum - LargeChange + 1).
            ScrollV.LargeChange = Math.Max(0, (R.Height - 10) / m_ScrollPixel);
            // Value must lie between Minimum and Maximum, or the ScrollBar setter throws. In
            // pBox_Resize that exception is caught and logged.
            ScrollV.Value = offsY / m_ScrollPixel;

            ScrollH.Maximum = Math.Max(this.m_FieldRect.Right, (R.Width + this.m_FieldRect.Left)) / m_ScrollPixel;
            ScrollH.Minimum = this.m_FieldRect.Left / m_ScrollPixel;
            ScrollH.SmallChange = m_ScrollSmall;
            ScrollH.LargeChange = Math.Max(0, (R.Width - 10) / m_ScrollPixel);
            ScrollH.Value = offsX / m_ScrollPixel;
        }

        #endregion

        #region ScrollH_Scroll()

        /// <summary>
        /// Outside editor mode this only applies the bar's position to offsX and redraws. In editor
        /// mode it grows or shrinks the horizontal range before that.
        /// </summary>
        private void ScrollH_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                if (m_Editor == true)
                {
                    // Stepping right, or jumping to the end, while within one page of the end adds
                    // m_ScrollAdd to Maximum. This lets the editor scroll beyond the current
                    // field.
                    if (e.Type == ScrollEventType.SmallIncrement || e.Type == ScrollEventType.Last)
                    {
                        if (ScrollH.Value >= ScrollH.Maximum - ScrollH.LargeChange - 1)
                        {
                            Rectangle r = pBox.ClientRectangle;
                            ScrollH.Maximum = ScrollH.Maximum + m_ScrollAdd;
                            ScrollH.LargeChange = (r.Width - 10) / m_ScrollPixel;
                        }
                    }
                    else if (e.Type == ScrollEventType.SmallDecrement || e.Type == ScrollEventType.First || e.NewValue < offsX)
                    {
                        // When scrolling left, surplus range is removed in m_ScrollAdd steps while
                        // the view extends more than 10 pixels beyond RealMaxX and the field still
                        // covers the view plus one step.
                        Rectangle r = pBox.ClientRectangle;
                        int Diff = 0;

                        if ((offsX + r.Width) > (RealMaxX + 10))
                        {
                            if (m_FieldRect.Right >= (offsX + r.Width + m_ScrollAdd))
                            {
                                // The first condition does not change inside the loop, so the loop
                                // ends through Diff. Example: Right 1000, offsX 0, width 300, step
                                // 100 and RealMaxX 50 run 7 times (1000 down to 400 ≥ 400), so
                                // Maximum drops by 700. m_FieldRect itself is not changed.
                                while ((offsX + r.Width) > (RealMaxX + 10) &&
                                    (m_FieldRect.Right - Diff) >= (offsX + r.Width + m_ScrollAdd))
                                {
                                    Diff += m_ScrollAdd;
                                    ScrollH.Maximum = ScrollH.Maximum - m_ScrollAdd;
                                    ScrollH.LargeChange = (r.Width - 10) / m_ScrollPixel;
                                }
                            }
                        }
                    }
                }

                // The offset is taken straight from the bar's Value, with no conversion by
                // m_ScrollPixel, and the view is then repainted.
                offsX = ScrollH.Value;
                RedrawWindowSelf();
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex.ToString());
            }
        }

        #endregion

        #region ScrollV_Scroll()

        /// <summary>
        /// Vertical twin of ScrollH_Scroll. It grows or shrinks the range by m_ScrollAdd against
        /// m_FieldRect.Bottom and RealMaxY, then applies ScrollV.Value to offsY.
        /// </summary>
        private void ScrollV_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                if (m_Editor == true)
                {
                    if (e.Type == ScrollEventType.SmallIncrement || e.Type == ScrollEventType.Last)
                    {
                        if (ScrollV.Value >= ScrollV.Maximum - ScrollV.LargeChange - 1)
                        {
                            Rectangle r = pBox.ClientRectangle;
                            ScrollV.Maximum = ScrollV.Maximum + m_ScrollAdd;
                            ScrollV.LargeChange = (r.Height - 10) / m_ScrollPixel;
                        }
                    }
                    else if (e.Type == ScrollEventType.SmallDecrement || e.Type == ScrollEventType.First || e.NewValue < offsY)
                    {
                        Rectangle r = pBox.ClientRectangle;
                        int Diff = 0;

                        if ((offsY + r.Height) > (RealMaxY + 10))
                        {
                            if (m_FieldRect.Bottom >= (offsY + r.Height + m_ScrollAdd))
                            {
                                while ((offsY + r.Height) > (RealMaxY + 10) &&
                                    (m_FieldRect.Bottom - Diff) >= (offsY + r.Height + m_ScrollAdd))
                                {
                                    Diff += m_ScrollAdd;
                                    ScrollV.Maximum = ScrollV.Maximum - m_ScrollAdd;
                                    ScrollV.LargeChange = (r.Height - 10) / m_ScrollPixel;
                                }
                            }
                        }
                    }
                }

                offsY = ScrollV.Value;
                RedrawWindowSelf();
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex.ToString());
            }
        }

        #endregion

        #region GetPointArranged

        /// <summary>
        /// Snaps ptcur so that the segment from ptprev becomes horizontal, vertical, or at 45°,
        /// whichever is closest to its current direction. Equal X coordinates already give a
        /// vertical segment, so the point is returned unchanged.
        /// </summary>
        private Point GetPointArranged(Point ptcur, Point ptprev)
        {
            Point P = new Point(ptcur.X, ptcur.Y);

            if (ptcur.X != ptprev.X)
            {
                float a = (float)(ptcur.Y - ptprev.Y) / (ptcur.X - ptprev.X);
                // Slopes below tan 30° (about 0.577) are flattened to horizontal. Slopes below tan
                // 60° (about 1.732) become 45°. Anything steeper becomes vertical.
                if (Math.Abs(a) < Math.Tan(30 * Math.PI / 180))
                {
                    P.Y = ptprev.Y;
                }
                else if (Math.Abs(a) < Math.Tan(60 * Math.PI / 180))
                {
                    // Here the Y difference cannot be zero, because |a| is at least tan 30°, so
                    // dividing by its absolute value yields ±1. Example: prev (0,0) and cur (10,8)
                    // give a = 0.8, so the result is (10,10).
                    P.Y = ptprev.Y +  //стартовая точка
                          ((ptcur.Y - ptprev.Y) / Math.Abs(ptcur.Y - ptprev.Y)) * //напрвление (1 или -1)
                          Math.Abs(ptcur.X - ptprev.X); // смещение
                }
                else
                {
                    P.X = ptprev.X;
                }
            }

            return P;
        }

        #endregion

        #region GetPointArrangedCreating

        /// <summary>
        /// Snaps a point to the nearest multiple of m_ArrangeCreatingCell in each axis, using the
        /// remainder of each coordinate.
        /// </summary>
        private Point GetPointArrangedCreating(Point ptcur)
        {
            Point pt = new Point(ptcur.X, ptcur.Y);

            // A remainder above half a cell rounds up to the next multiple, and one at or below
            // half rounds down. Example with cell 10: 17 has remainder 7, which becomes -3, so 17
            // snaps to 20. 14 snaps to 10, and 15 (exactly half) also snaps to 10.
            int surplusX = ptcur.X % m_ArrangeCreatingCell;
            if (surplusX > m_ArrangeCreatingCell / 2)
            {
                surplusX -= m_ArrangeCreatingCell;
            }

            int surplusY = ptcur.Y % m_ArrangeCreatingCell;
            if (surplusY > m_ArrangeCreatingCell / 2)
            {
                surplusY -= m_ArrangeCreatingCell;
            }

            // Subtracting the adjusted remainders moves the point onto the grid.
            pt.Offset(-surplusX, -surplusY);

            return pt;
        }

        #endregion

        #endregion
    }
}
