using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Data;
using lanvaria;
using lanvaria.Objects;

using galriTra;


namespace galriTra.Admin.Workplaces.Drawing 
{
    public partial class WPEditorControl_test : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        #region --- Создание дополнительных точек
        /// <summary>
        /// Builds two lines parallel to P1-P2, each one pixel away from it, and returns them
        /// through the ref points. P11-P12 is the +1 copy and P21-P22 is the -1 copy.
        /// </summary>
        private void GetExtraPoints(Point P1, Point P2, ref Point P11, ref Point P12, ref Point P21, ref Point P22)
        {
            // Both differences are cast to float before dividing. For a vertical segment the
            // result is therefore ±Infinity, or NaN when P1 equals P2, instead of an exception,
            // and both of those fall into the else branch.
            float angle = (float)((float)(P2.Y - P1.Y) / (float)(P2.X - P1.X));
            // Segments flatter than 45° are shifted vertically, steeper ones horizontally. For
            // example, P1=(0,0) and P2=(10,3) give a slope of 0.3, so P11=(0,1), P12=(10,4),
            // P21=(0,-1) and P22=(10,2).
            if (Math.Abs(angle) < 1.0)
            {
                P11.X = P1.X; P11.Y = P1.Y + 1;
                P12.X = P2.X; P12.Y = P2.Y + 1;
                P21.X = P1.X; P21.Y = P1.Y - 1;
                P22.X = P2.X; P22.Y = P2.Y - 1;
            }
            else
            {
                P11.X = P1.X - 1; P11.Y = P1.Y;
                P12.X = P2.X - 1; P12.Y = P2.Y;
                P21.X = P1.X + 1; P21.Y = P1.Y;
                P22.X = P2.X + 1; P22.Y = P2.Y;
            };
        }
        #endregion
        

        #region --- рисование точной границы объекта
        /// <summary>
        /// Outlines obj with 3-pixel edges in c_Transfer. It draws the whole frame when obj lies
        /// inside the picture box's screen area, and only the uncut edges when obj is partly
        /// visible. The drawn edges are kept in TransferSelected so that ClearTransferSelected can
        /// repeat them.
        /// </summary>
        private void DrawTransferSelected(CObjectWP obj)
        {
            if (TransferSelectedDrawn) return;
            // TransferSelected stays null when obj is off screen or every edge is cut. In that
            // case ClearTransferSelected only resets the flag.
            TransferSelected = null;
            
            System.Drawing.Color c = c_Transfer;

            // The object rectangle is moved from document to client coordinates by the scroll
            // offsets, and its size is reduced by 2 before it is converted to screen coordinates.
            System.Drawing.Rectangle TransferingObjectScreenRectangle = new Rectangle(obj.Left - offsX, obj.Top - offsY, obj.Width - 2, obj.Height - 2);

            TransferingObjectScreenRectangle = pBox.RectangleToScreen(TransferingObjectScreenRectangle);
            
            Rectangle Scr = pBox.RectangleToScreen(pBox.ClientRectangle);
            // The flag is set even when nothing turns out to be visible, so later calls do nothing
            // until ClearTransferSelected runs.
            TransferSelectedDrawn = true;
            if (Scr.Contains(TransferingObjectScreenRectangle))
            {
                Point P1 = new Point(TransferingObjectScreenRectangle.Left, TransferingObjectScreenRectangle.Top);
                Point P2 = new Point(TransferingObjectScreenRectangle.Right, TransferingObjectScreenRectangle.Top);
                Point P3 = new Point(TransferingObjectScreenRectangle.Right, TransferingObjectScreenRectangle.Bottom);
                Point P4 = new Point(TransferingObjectScreenRectangle.Left, TransferingObjectScreenRectangle.Bottom);
                // Each corner is pulled one pixel inward, toward the rectangle's center.
                P1.Offset(1, 1); P2.Offset(-1, 1); P3.Offset(-1, -1); P4.Offset(1, -1);
                TransferSelected = new lanvaria.Objects.CLines4(P1, P2, P3, P4, true, true, true ,true);

                DrawReversible.DrawLineCapRect(P1, P2, 3, c);
                // The left and right edges run from 2 pixels below the top corner to 2 pixels
                // above the bottom corner. ClearTransferSelected uses the same offsets, and the
                // two must stay identical for the erase to hit the same pixels.
                DrawReversible.DrawLineCapRect(new Point(P2.X, P2.Y + 2), new Point(P3.X, P3.Y - 2), 3, c);
                DrawReversible.DrawLineCapRect(P3, P4, 3, c);
                DrawReversible.DrawLineCapRect(new Point(P4.X, P4.Y - 2), new Point(P1.X, P1.Y + 2), 3, c);
            }
            else  if (Scr.IntersectsWith(TransferingObjectScreenRectangle))
            {
                bool l1 = true;//l1.Up right
                bool l2 = true;
                bool l3 = true;
                bool l4 = true;
                // Each side that reaches or passes the screen border is cut back to that border,
                // and its edge flag is cleared. The left side maps to l4, the top to l1, the right
                // to l2 and the bottom to l3. For example, Left=90 and Width=50 with Scr.Left=100
                // give Width=40, then Offset(10,0) gives Left=100, so Right stays at 140.
                if (TransferingObjectScreenRectangle.Left <= Scr.Left)
                {
                    TransferingObjectScreenRectangle.Width = TransferingObjectScreenRectangle.Width - Scr.Left + TransferingObjectScreenRectangle.Left;
                    TransferingObjectScreenRectangle.Offset(Scr.Left - TransferingObjectScreenRectangle.Left, 0);
                    l4 = false;
                }
                if (TransferingObjectScreenRectangle.Top <= Scr.Top) { TransferingObjectScreenRectangle.Height = TransferingObjectScreenRectangle.Height - Scr.Top + TransferingObjectScreenRectangle.Top; TransferingObjectScreenRectangle.Offset(0, Scr.Top - TransferingObjectScreenRectangle.Top); l1 = false; }
                if (TransferingObjectScreenRectangle.Right >= Scr.Right) { TransferingObjectScreenRectangle.Width = TransferingObjectScreenRectangle.Width - TransferingObjectScreenRectangle.Right + Scr.Right; l2 = false; }
                if (TransferingObjectScreenRectangle.Bottom >= Scr.Bottom) { TransferingObjectScreenRectangle.Height = TransferingObjectScreenRectangle.Height - TransferingObjectScreenRectangle.Bottom + Scr.Bottom; l3 = false; }

                // When all four sides are cut, which happens when obj covers the whole view,
                // nothing is drawn and TransferSelected remains null.
                if (l1 || l2 || l3 || l4)
                {
                    Point P1 = new Point(TransferingObjectScreenRectangle.Left, TransferingObjectScreenRectangle.Top);
                    Point P2 = new Point(TransferingObjectScreenRectangle.Right, TransferingObjectScreenRectangle.Top);
                    Point P3 = new Point(TransferingObjectScreenRectangle.Right, TransferingObjectScreenRectangle.Bottom);
                    Point P4 = new Point(TransferingObjectScreenRectangle.Left, TransferingObjectScreenRectangle.Bottom);
                    P1.Offset(1, 1); P2.Offset(-1, 1); P3.Offset(-1, -1); P4.Offset(1, -1);

                    //l1.Up right
                    if (l1) DrawReversible.DrawLineCapRect(P1, P2, 3, c);
                    if (l2) DrawReversible.DrawLineCapRect(new Point(P2.X, P2.Y + 2), new Point(P3.X, P3.Y - 2), 3, c);
                    if (l3) DrawReversible.DrawLineCapRect(P3, P4, 3, c);
                    if (l4) DrawReversible.DrawLineCapRect(new Point(P4.X, P4.Y - 2), new Point(P1.X, P1.Y + 2), 3, c);
                    TransferSelected = new lanvaria.Objects.CLines4(P1, P2, P3, P4, l1, l2, l3, l4);
                };
            };
            TransferSelectedDrawn = true;
        }
        /// <summary>
        /// Takes the saved CLines4 and redraws only its flagged edges, with the same 2-pixel
        /// shortening as DrawTransferSelected. It nulls the field before drawing, so a later Draw
        /// starts from an empty state.
        /// </summary>
        private void ClearTransferSelected()
        {
            if (!TransferSelectedDrawn) return;

            TransferSelectedDrawn = false;
            
            System.Drawing.Color c = c_Transfer;

            CLines4 ln = TransferSelected;
            TransferSelected = null;
            if (ln == null) return;
            if (ln.l1) DrawReversible.DrawLineCapRect(ln.p1, ln.p2, 3, c);
            if (ln.l2) DrawReversible.DrawLineCapRect(new Point(ln.p2.X, ln.p2.Y + 2), new Point(ln.p3.X, ln.p3.Y - 2), 3, c);
            if (ln.l3) DrawReversible.DrawLineCapRect(ln.p3, ln.p4, 3, c);
            if (ln.l4) DrawReversible.DrawLineCapRect(new Point(ln.p4.X, ln.p4.Y - 2), new Point(ln.p1.X, ln.p1.Y + 2), 3, c);
        }
        #endregion

        #region --- рисование переносимых объектов
        /// <summary>
        /// For every object in TransferingObjects, draws a 3-pixel line from the object's center to
        /// the cursor position EndSelection. Both points are given in screen coordinates, and each
        /// drawn pair is stored in TransferCoords. With an empty list nothing is drawn, but the
        /// flag is still set.
        /// </summary>
        private void DrawTransfer()
        {
            if (TransferDrawn) return;
            TransferCoords.Clear();

            System.Drawing.Color c = c_Transfer;
            Rectangle sRectScreen = pBox.RectangleToScreen(pBox.ClientRectangle);

            for (int index = 0; index < TransferingObjects.Count; index++)
            {
                CObjectWP obj = (CObjectWP)TransferingObjects[index];
                Point p = new Point(0, 0);
                // The center is taken one pixel up and left of half the size. For example, Left=10
                // and Width=20 give X = 10 + 10 - 1 = 19.
                p.X = obj.Left + obj.Width / 2 - 1;
                p.Y = obj.Top + obj.Height / 2 - 1;
                p.Offset(-offsX, -offsY);
                p = pBox.PointToScreen(p);
                Point p2 = new Point(0, 0);
                p2.X = EndSelection.X;
                p2.Y = EndSelection.Y;
                p2.Offset(-offsX, -offsY);
                p2 = pBox.PointToScreen(p2);
                // UpdateLinePoint receives both ends by ref together with the picture box's screen
                // rectangle. The line that is drawn and stored uses whatever points it leaves.
                UpdateLinePoint(ref p, ref p2, sRectScreen);

                DrawReversible.DrawLine(p, p2, 3, c);
                CTransfer tr = new CTransfer(p, p2);
                TransferCoords.Add(tr);
            }
            TransferDrawn = true;
        }
        /// <summary>
        /// Redraws every stored segment exactly as DrawTransfer kept it, then empties the list,
        /// which requires TransferCoords to be unchanged since the Draw.
        /// </summary>
        private void ClearTransfer()
        {
            if (!TransferDrawn) return;
            TransferDrawn = false;

            Color c = c_Transfer;

            for (int index = 0; index < TransferCoords.Count; index++)
            {
                CTransfer tr = (CTransfer)TransferCoords[index];
                DrawReversible.DrawLine(tr.p1, tr.p2, 3, c);
            }
            TransferCoords.Clear();
        }
        #endregion

        #region --- рисование движущихся объектов
        /// <summary>
        /// Draws a one-pixel c_MOB outline around each selected object and stores one CLines4 per
        /// drawn frame in PreviousCoordMoving. Objects that lie fully outside the view add no
        /// entry, so the list can be shorter than SelectedObjects.
        /// </summary>
        private void DrawMovingFrame()
        {
            if (MovingFrameDrawn) return;

            PreviousCoordMoving.Clear();
            for (int index = 0; index < SelectedObjects.Count; index++)
            {
                CObjectWP selObj = (CObjectWP)SelectedObjects[index];
                // Unlike the transfer border, this rectangle starts one pixel up and left of the
                // object and keeps the object's full size, with no inset.
                Rectangle sr = new Rectangle(selObj.Left - offsX - 1, selObj.Top - offsY - 1, selObj.Width, selObj.Height);
                sr = pBox.RectangleToScreen(sr);

                Rectangle scr = pBox.RectangleToScreen(pBox.ClientRectangle);
                if (scr.Contains(sr))
                {
                    Point p1 = new Point(sr.Left, sr.Top);
                    Point p2 = new Point(sr.Right, sr.Top);
                    Point p3 = new Point(sr.Right, sr.Bottom);
                    Point p4 = new Point(sr.Left, sr.Bottom);
                    gDrawReversLine(p1, p2, c_MOB);
                    gDrawReversLine(p2, p3, c_MOB);
                    gDrawReversLine(p3, p4, c_MOB);
                    gDrawReversLine(p4, p1, c_MOB);


                    CLines4 ln = new CLines4(p1, p2, p3, p4, true, true, true, true);
                    PreviousCoordMoving.Add(ln);
                }
                else if (scr.IntersectsWith(sr))
                {
                    bool l1 = true, l2 = true, l3 = true, l4 = true;

                    // The clipping uses the same rules as DrawTransferSelected: a side at or
                    // beyond the screen border is cut to that border, and its edge flag is cleared
                    // (left→l4, top→l1, right→l2, bottom→l3).
                    if (sr.Left <= scr.Left)
                    {
                        sr.Width = sr.Width - scr.Left + sr.Left;
                        sr.Offset(scr.Left - sr.Left, 0);
                        l4 = false;
                    }
                    if (sr.Top <= scr.Top)
                    {
                        sr.Height = sr.Height - scr.Top + sr.Top;
                        sr.Offset(0, scr.Top - sr.Top);
                        l1 = false;
                    }
                    if (sr.Right >= scr.Right) { sr.Width = sr.Width - sr.Right + scr.Right; l2 = false; }
                    if (sr.Bottom >= scr.Bottom) { sr.Height = sr.Height - sr.Bottom + scr.Bottom; l3 = false; };

                    if (l1 || l2 || l3 || l4)
                    {
                        Point p1 = new Point(sr.Left, sr.Top);
                        Point p2 = new Point(sr.Right, sr.Top);
                        Point p3 = new Point(sr.Right, sr.Bottom);
                        Point p4 = new Point(sr.Left, sr.Bottom);
                        if (l1) gDrawReversLine(p1, p2, c_MOB);
                        if (l2) gDrawReversLine(p2, p3, c_MOB);
                        if (l3) gDrawReversLine(p3, p4, c_MOB);
                        if (l4) gDrawReversLine(p4, p1, c_MOB);
                        CLines4 ln = new CLines4(p1, p2, p3, p4, l1, l2, l3, l4);
                        PreviousCoordMoving.Add(ln);
                    }
                };
            }
            MovingFrameDrawn = true;
        }
        /// <summary>
        /// Redraws the flagged edges of every stored frame in the same order they were drawn, then
        /// empties PreviousCoordMoving.
        /// </summary>
        private void ClearMovingFrame()
        {
            if (!MovingFrameDrawn) return;
            MovingFrameDrawn = false;


            for (int index = 0; index < PreviousCoordMoving.Count; index++)
            {
                CLines4 ln = (CLines4)PreviousCoordMoving[index];
                if (ln.l1) gDrawReversLine(ln.p1, ln.p2, c_MOB);
                if (ln.l2) gDrawReversLine(ln.p2, ln.p3, c_MOB);
                if (ln.l3) gDrawReversLine(ln.p3, ln.p4, c_MOB);
                if (ln.l4) gDrawReversLine(ln.p4, ln.p1, c_MOB);
                PreviousCoordMoving[index] = null;
            }
            PreviousCoordMoving.Clear();
        }
        #endregion

        #region --- рисование/очистка фрейма (при выборе нескольких объектов мышью)
        /// <summary>
        /// Draws a dashed c_SelectionDashedRect rectangle from StartSelection to EndSelection for
        /// mouse multi-selection. The screen corners are kept in LastReversibleFrameS/L so that
        /// ClearReversibleFrame can rebuild the identical rectangle.
        /// </summary>
        private void DrawReversibleFrame()
        {
            // The flag is read before the lock is taken, so the lock only serializes the work
            // inside the block.
            if (ReversFrameDrawn) return;
            lock( ReversFrameLock )
            {
                // The offsets are subtracted after PointToScreen. This gives the same result as
                // subtracting them first, because both steps are plain translations.
                LastReversibleFrameS = pBox.PointToScreen( StartSelection );
                LastReversibleFrameL = pBox.PointToScreen( EndSelection );
                LastReversibleFrameS.X -= offsX;
                LastReversibleFrameS.Y -= offsY;
                LastReversibleFrameL.X -= offsX;
                LastReversibleFrameL.Y -= offsY;

                Rectangle ScreenRect = pBox.RectangleToScreen( pBox.ClientRectangle );

                // Only the start corner is clamped to the view; the end corner is used as it is.
                // For example, with ScreenRect.Left=200 and Width=300, S.X=150 becomes 200 and
                // S.X=600 becomes 500.
                if( LastReversibleFrameS.X < ScreenRect.Left ) LastReversibleFrameS.X = ScreenRect.Left;
                if( LastReversibleFrameS.Y < ScreenRect.Top ) LastReversibleFrameS.Y = ScreenRect.Top;
                if( LastReversibleFrameS.X > ScreenRect.Left + ScreenRect.Width ) LastReversibleFrameS.X = ScreenRect.Left + ScreenRect.Width;
                if( LastReversibleFrameS.Y > ScreenRect.Top + ScreenRect.Height ) LastReversibleFrameS.Y = ScreenRect.Top + ScreenRect.Height;

                // Width and height are taken as end minus start, so they are negative when the
                // mouse was dragged up or to the left of the start point.
                Rectangle nr = new Rectangle( LastReversibleFrameS.X, LastReversibleFrameS.Y , LastReversibleFrameL.X - LastReversibleFrameS.X  , LastReversibleFrameL.Y - LastReversibleFrameS.Y );
                
                gDrawReversFrame(nr, c_SelectionDashedRect, FrameStyle.Dashed);
                ReversFrameDrawn = true;
            };
        }
        /// <summary>
        /// Rebuilds the rectangle from the stored corners rather than from the current selection.
        /// This erases the old frame even if StartSelection, EndSelection or the offsets have
        /// changed since it was drawn.
        /// </summary>
        private void ClearReversibleFrame()
        {
            if (!ReversFrameDrawn) return;
            lock (ReversFrameLock)
            {
                ReversFrameDrawn = false;
                Rectangle nr = new Rectangle(LastReversibleFrameS.X, LastReversibleFrameS.Y, LastReversibleFrameL.X - LastReversibleFrameS.X, LastReversibleFrameL.Y - LastReversibleFrameS.Y);
                gDrawReversFrame(nr, c_SelectionDashedRect, FrameStyle.Dashed);
            }
        }
        #endregion

        #region --- рисование/очистка фрейма выделения области
        /// <summary>
        /// Computes the same rectangle as DrawReversibleFrame but draws it with FrameStyle.Thick
        /// and uses its own flag and lock. It writes the same LastReversibleFrameS/L fields.
        /// </summary>
        private void DrawRegionFrame()
        {
            
            if (RegionFrameDrawn) return;
            
            lock( RegionFrameLock )
            {
                LastReversibleFrameS = pBox.PointToScreen( StartSelection );
                LastReversibleFrameL = pBox.PointToScreen( EndSelection );
                LastReversibleFrameS.X -= offsX;
                LastReversibleFrameS.Y -= offsY;
                LastReversibleFrameL.X -= offsX;
                LastReversibleFrameL.Y -= offsY;

                Rectangle ScreenRect = pBox.RectangleToScreen( pBox.ClientRectangle );

                if( LastReversibleFrameS.X < ScreenRect.Left ) LastReversibleFrameS.X = ScreenRect.Left;
                if( LastReversibleFrameS.Y < ScreenRect.Top ) LastReversibleFrameS.Y = ScreenRect.Top;
                if( LastReversibleFrameS.X > ScreenRect.Left + ScreenRect.Width ) LastReversibleFrameS.X = ScreenRect.Left + ScreenRect.Width;
                if( LastReversibleFrameS.Y > ScreenRect.Top + ScreenRect.Height ) LastReversibleFrameS.Y = ScreenRect.Top + ScreenRect.Height;

                Rectangle nr = new Rectangle( LastReversibleFrameS.X, LastReversibleFrameS.Y , LastReversibleFrameL.X - LastReversibleFrameS.X  , LastReversibleFrameL.Y - LastReversibleFrameS.Y );
                
                gDrawReversFrame(nr, c_SelectionDashedRect, FrameStyle.Thick);
                RegionFrameDrawn = true;
            };
        }
        /// <summary>
        /// Repeats the Thick frame from the shared corner fields, which therefore must not have
        /// been overwritten by another Draw since DrawRegionFrame.
        /// </summary>
        private void ClearRegionFrame()
        {
            if (!RegionFrameDrawn) return;

            lock (RegionFrameLock)
            {
                RegionFrameDrawn = false;
                Rectangle nr = new Rectangle(LastReversibleFrameS.X, LastReversibleFrameS.Y, LastReversibleFrameL.X - LastReversibleFrameS.X, LastReversibleFrameL.Y - LastReversibleFrameS.Y);
                gDrawReversFrame(nr, c_SelectionDashedRect, FrameStyle.Thick);
            }
        }
        #endregion

        #region --- рисование области создания сигнальной системы
        /// <summary>
        /// Behaves like DrawRegionFrame, with its own flag and lock and the same shared corner
        /// fields.
        /// </summary>
        private void DrawRegionResizingFrame()
        {
            if (RegionResizingFrameDrawn) return;
            lock( RegionResizingFrameLock )
            {
                LastReversibleFrameS = pBox.PointToScreen( StartSelection );
                LastReversibleFrameL = pBox.PointToScreen( EndSelection );
                LastReversibleFrameS.X -= offsX;
                LastReversibleFrameS.Y -= offsY;
                LastReversibleFrameL.X -= offsX;
                LastReversibleFrameL.Y -= offsY;

                Rectangle ScreenRect = pBox.RectangleToScreen( pBox.ClientRectangle );

                if( LastReversibleFrameS.X < ScreenRect.Left ) LastReversibleFrameS.X = ScreenRect.Left;
                if( LastReversibleFrameS.Y < ScreenRect.Top ) LastReversibleFrameS.Y = ScreenRect.Top;
                if( LastReversibleFrameS.X > ScreenRect.Left + ScreenRect.Width ) LastReversibleFrameS.X = ScreenRect.Left + ScreenRect.Width;
                if( LastReversibleFrameS.Y > ScreenRect.Top + ScreenRect.Height ) LastReversibleFrameS.Y = ScreenRect.Top + ScreenRect.Height;

                Rectangle nr = new Rectangle( LastReversibleFrameS.X, LastReversibleFrameS.Y , LastReversibleFrameL.X - LastReversibleFrameS.X  , LastReversibleFrameL.Y - LastReversibleFrameS.Y );
                
                gDrawReversFrame(nr, c_SelectionDashedRect, FrameStyle.Thick);
                RegionResizingFrameDrawn = true;
            };
        }
        /// <summary>
        /// Repeats the Thick frame from LastReversibleFrameS/L.
        /// </summary>
        private void ClearRegionResizingFrame()
        {
            if (!RegionResizingFrameDrawn) return;
            lock (RegionResizingFrameLock)
            {
                RegionResizingFrameDrawn = false;
                Rectangle nr = new Rectangle(LastReversibleFrameS.X, LastReversibleFrameS.Y, LastReversibleFrameL.X - LastReversibleFrameS.X, LastReversibleFrameL.Y - LastReversibleFrameS.Y);
                gDrawReversFrame(nr, c_SelectionDashedRect, FrameStyle.Thick);
            }
        }
        #endregion

        #region --- рисование области перемещения точки
        /// <summary>
        /// While a vertex of SelectedLine is being dragged, draws two segments from its
        /// neighbouring points to the cursor. When SelectedLinePoint is negative, nothing is drawn
        /// and the flag stays false.
        /// </summary>
        private void DrawMovingPointFrame()
        {
            if (MovingPointDrawn) return;
            if (SelectedLinePoint >= 0)
            {
                lock( MovingPointFrameLock )
                {
                    LastReversibleFrameL = pBox.PointToScreen( EndSelection );
                    LastReversibleFrameL.Offset(-offsX, -offsY);
                    // The index is saved because ClearMovingPointFrame looks up the same
                    // neighbours. The vertex needs a point on both sides (1 ≤ index ≤ Count-2),
                    // otherwise the index-1 or index+1 lookup goes out of range.
                    LastSelectedLinePoint = SelectedLinePoint;

                    //двигаемая точка
                    Point pt1 = (Point)SelectedLine.Points[LastSelectedLinePoint - 1];
                    Point pt = (Point)SelectedLine.Points[LastSelectedLinePoint];
                    Point pt2 = (Point)SelectedLine.Points[LastSelectedLinePoint + 1];
                    pt1.Offset( -offsX, - offsY );
                    pt2.Offset( -offsX, - offsY );
                    pt1 = pBox.PointToScreen(pt1);
                    pt2 = pBox.PointToScreen(pt2);

                    Rectangle sRectScreen = pBox.RectangleToScreen(pBox.ClientRectangle);
                    // LastReversibleFrameL is passed by ref to both calls, so the second call sees
                    // whatever the first call left in it.
                    UpdateLinePoint(ref pt1, ref LastReversibleFrameL, sRectScreen);
                    UpdateLinePoint(ref pt2, ref LastReversibleFrameL, sRectScreen);



                    gDrawReversLine(pt1, LastReversibleFrameL, c_rMovingLineIntervals);
                    gDrawReversLine(pt2, LastReversibleFrameL, c_rMovingLineIntervals);
                    MovingPointDrawn = true;
                }
            }
        }
        /// <summary>
        /// Does not store the segments. It rebuilds them from SelectedLine.Points,
        /// LastSelectedLinePoint, the current offsets and LastReversibleFrameL, so the line's
        /// points and the scroll position must be unchanged since the Draw for the erase to land on
        /// the same pixels.
        /// </summary>
        private void ClearMovingPointFrame()
        {
            if (!MovingPointDrawn) return;
            lock( MovingPointFrameLock )
            {
                MovingPointDrawn = false;
                //двигаемая точка
                System.Drawing.Point pt1 = (System.Drawing.Point)SelectedLine.Points[LastSelectedLinePoint - 1];
                System.Drawing.Point pt = (System.Drawing.Point)SelectedLine.Points[LastSelectedLinePoint];
                System.Drawing.Point pt2 = (System.Drawing.Point)SelectedLine.Points[LastSelectedLinePoint + 1];
                pt1.Offset( -offsX, - offsY );
                pt2.Offset( -offsX, - offsY );
                pt1 = pBox.PointToScreen(pt1);
                pt2 = pBox.PointToScreen(pt2);
                // The index is reset only after the neighbours have been read with it.
                LastSelectedLinePoint = -1;

                Rectangle sRectScreen = pBox.RectangleToScreen(pBox.ClientRectangle);
                UpdateLinePoint(ref pt1, ref LastReversibleFrameL, sRectScreen);
                UpdateLinePoint(ref pt2, ref LastReversibleFrameL, sRectScreen);



                gDrawReversLine(pt1, LastReversibleFrameL, c_rMovingLineIntervals);
                gDrawReversLine(pt2, LastReversibleFrameL, c_rMovingLineIntervals);
            }
        }
        #endregion

        #region --- рисование контуров переносимого объекта из созаднного в доступный
        /// <summary>
        /// Draws every segment of ln's polyline with 3-pixel c_SelectedObjectBorder lines in screen
        /// coordinates, and stores each drawn pair in m_TransferResultLine. For example, 4 points
        /// give 3 segments, while fewer than 2 points draw nothing but still set the flag.
        /// </summary>
        private void DrawTransferSelectedLine(CRelationLine ln)
        {
            if (LineTransferResultDrawn) return;

            m_TransferResultLine.Clear();

            Rectangle sRectScreen = pBox.RectangleToScreen(pBox.ClientRectangle);

            Color c = c_SelectedObjectBorder;

            for (int index = 0; index < ln.Points.Count - 1; index++)
            {
                Point p1 = (Point)ln.Points[index];
                Point p2 = (Point)ln.Points[index + 1];
                p1.Offset(-offsX, -offsY);
                p2.Offset(-offsX, -offsY);
                p1 = pBox.PointToScreen(p1);
                p2 = pBox.PointToScreen(p2);
                UpdateLinePoint(ref p1, ref p2, sRectScreen);
                DrawReversible.DrawLine(p1, p2, 3, c);
                Point[] tmp = new Point[2];
                tmp[0] = p1; tmp[1] = p2;
                m_TransferResultLine.Add(tmp);
            }
            LineTransferResultDrawn = true;
        }
        /// <summary>
        /// Redraws the stored segment pairs and empties the list.
        /// </summary>
        private void ClearTransferSelectedLine()
        {
            if (!LineTransferResultDrawn) return;
            LineTransferResultDrawn = false;

            Color c = c_SelectedObjectBorder;
            for (int index = 0; index < m_TransferResultLine.Count; index++)
            {
                Point[] arPt = m_TransferResultLine[ index ] as Point[];
                Point p1 = arPt[0];
                Point p2 = arPt[1];
                DrawReversible.DrawLine(p1, p2, 3, c);
            }
            m_TransferResultLine.Clear();
        }
        #endregion

        #region --- рисование контуров создания интервалов для изменения линии
        /// <summary>
        /// Draws the polyline being built: lines from its anchor to the center of each object in
        /// TransferingObjects, the segments between the points in m_CreatingPoints, and a final
        /// segment from the last point to the cursor. Every drawn pair is appended to
        /// m_CreatingLineDrawn. For example, 3 points and 2 objects give 2 + 2 + 1 = 5 segments.
        /// </summary>
        private void DrawNewLineIntervalFrame()
        {
            if (LineNewIntervalDrawn) return;

            lock(LineNewIntervalFrameLock)
            {
                // This rectangle is in client coordinates, not screen coordinates. That matches
                // the calls below, which run UpdateLinePoint before PointToScreen.
                Rectangle sRectScreen = pBox.ClientRectangle;

                Color c = c_Transfer;
                Point P1 = new Point();
                Point P2 = new Point();
                Point P3 = new Point();

                // The anchor is the first created point, or the cursor when no points exist yet.
                // In that case only the object lines are drawn.
                if (m_CreatingPoints.Count > 0)
                    P1 = (Point)m_CreatingPoints[0];
                else
                    P1 = new Point(EndSelection.X, EndSelection.Y);
                P1.Offset(-offsX, -offsY);

                for (int index = 0; index < TransferingObjects.Count; index++)
                {
                    P2.X = P1.X;
                    P2.Y = P1.Y;
                    CObjectWP obj = TransferingObjects[index] as CObjectWP;
                    P3 = new Point(obj.Left + obj.Width / 2, obj.Top + obj.Height / 2);
                    P3.Offset(-offsX, -offsY);
                    UpdateLinePoint(ref P2, ref P3, sRectScreen);
                    P2 = pBox.PointToScreen(P2);
                    P3 = pBox.PointToScreen(P3);
                    // m_CreatingLineDrawn is not cleared here, only in ClearNewLineIntervalFrame.
                    // The flag guarantees that each Draw follows a Clear, so the list starts
                    // empty.
                    m_CreatingLineDrawn.Add(new Point[2] { P2, P3 });
                    DrawReversible.DrawLine(P2, P3, 3, c);
                }

                // рисуем линию из созданных
                for (int index = 0; index < m_CreatingPoints.Count - 1; index++)
                {
                    P2 = (Point)m_CreatingPoints[index];
                    P3 = (Point)m_CreatingPoints[index + 1];
                    P2.Offset(-offsX, -offsY);
                    P3.Offset(-offsX, -offsY);
                    UpdateLinePoint(ref P2, ref P3, sRectScreen);
                    P2 = pBox.PointToScreen(P2);
                    P3 = pBox.PointToScreen(P3);
                    m_CreatingLineDrawn.Add(new Point[2] { P2, P3 });
                    DrawReversible.DrawLine(P2, P3, 3, c);
                }

                // рисуем линию до мыши
                if (m_CreatingPoints.Count > 0)
                {
                    P2 = (Point)m_CreatingPoints[m_CreatingPoints.Count - 1];
                    P3 = new Point(EndSelection.X, EndSelection.Y);
                    P2.Offset(-offsX, -offsY);
                    P3.Offset(-offsX, -offsY);
                    UpdateLinePoint(ref P2, ref P3, sRectScreen);
                    P2 = pBox.PointToScreen(P2);
                    P3 = pBox.PointToScreen(P3);
                    m_CreatingLineDrawn.Add(new Point[2] { P2, P3 });
                    DrawReversible.DrawLine(P2, P3, 3, c);
                }

                LineNewIntervalDrawn = true;
            }
        }
        /// <summary>
        /// Redraws all stored segments in c_Transfer and empties m_CreatingLineDrawn, which must
        /// hold exactly what the last Draw added.
        /// </summary>
        private void ClearNewLineIntervalFrame()
        {
            if (!LineNewIntervalDrawn) return;
            lock( LineNewIntervalFrameLock )
            {
                LineNewIntervalDrawn = false;
                Color c = c_Transfer;
                for( int index = 0; index < m_CreatingLineDrawn.Count; index ++)
                {
                    Point[] arPt = m_CreatingLineDrawn[ index ] as Point[];
                    Point p1 = arPt[0];
                    Point p2 = arPt[1];
                    DrawReversible.DrawLine(p1, p2, 3, c);
                }
                m_CreatingLineDrawn.Clear();
            }
        }
        #endregion

        #region --- обработчики событий
        /// <summary>
        /// Recreates the client-sized bitmap bmpT and clamps the scroll offsets so the view does
        /// not extend past bmp. It then updates the scroll bars, redraws when the client area is
        /// larger than bmp, and shows the bitmap.
        /// </summary>
        private void pBox_Resize(object sender, EventArgs e)
        {
            Rectangle r = pBox.ClientRectangle;
            // The GDI objects are created first so that bmpT exists before it is disposed.
            if (!m_GDIcreated) CreateGDIObjects();
            bmpT.Dispose();
            
            int w = pBox.ClientRectangle.Width;
            int h = pBox.ClientRectangle.Height;
            // Bitmap rejects a zero width or height, and a minimized or collapsed control can
            // report zero, so both sizes are held at 1 or more.
            if( w < 1 ) w = 1; if( h < 1 ) h = 1;
            bmpT = new System.Drawing.Bitmap( w, h, pf );
            // For example, with bmp.Width=1000, a client width of 400 and offsX=700, the sum 1100
            // exceeds 1000, so offsX becomes 600. A client width of 1000 or more resets offsX to
            // 0.
            if( r.Width >= bmp.Width ) offsX = 0; else if( r.Width + offsX > bmp.Width ) offsX = bmp.Width - r.Width;
            if( r.Height >= bmp.Height ) offsY = 0; else if( r.Height + offsY > bmp.Height ) offsY = bmp.Height - r.Height;
            
            SetScrollBarParams(r);
            // After the clamping above, this condition holds only when the client area is wider or
            // taller than bmp, with the offset then 0.
            if( bmp.Width < offsX + r.Width || bmp.Height < offsY + r.Height ) RedrawCopy();
            ShowBitmapSelf();
        }
		#endregion

        #region --- установка параметров полос прокрутки
        /// <summary>
        /// Sizes both scroll bars in units of m_ScrollPixel and resets their positions to 0.
        /// m_ScrollPixel must be non-zero.
        /// </summary>
        private void SetScrollBarParamsNew(Rectangle R)
        {
            // Integer division is used. For example, Height=410 and m_ScrollPixel=10 give
            // Maximum=41 and LargeChange=(410-10)/10=40. LargeChange must not come out negative,
            // because ScrollBar rejects negative values.
            ScrollV.Maximum = R.Height / m_ScrollPixel;
            ScrollV.Minimum = 0;
            ScrollV.SmallChange = m_ScrollSmall;
            ScrollV.LargeChange = (R.Height - 10) / m_ScrollPixel;
            ScrollV.Value = 0;

            ScrollH.Maximum = R.Width / m_ScrollPixel;
            ScrollH.Minimum = 0;
            ScrollH.SmallChange = m_ScrollSmall;
            ScrollH.LargeChange = (R.Width - 10) / m_ScrollPixel;
            ScrollH.Value = 0;
        }
        #endregion
    }//class WPEditorControl_test    
}//ns
