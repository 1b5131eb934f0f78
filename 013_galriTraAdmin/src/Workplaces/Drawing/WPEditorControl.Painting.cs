/*
 * Renders the workplace diagram through an off-screen bitmap that is copied to the picture box on
 * paint. CreateGDIObjects must run before any drawing, since every redraw path uses the pens,
 * brushes, fonts and back bitmap it creates; DisposeGDIObjects releases them. RefreshLevel first
 * fills the per-level object and line lists, and ShiftToZero then normalises coordinates and
 * computes the field and window rectangles. RedrawWindow draws the visible part into the back
 * bitmap and RedrawFull draws the whole field into a supplied Graphics, both through
 * internal_RedrawObjects. pBox_Paint blits the bitmap and then layers any active interactive
 * overlays, whose drawn flags are shared with ClearReversAll.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;
using galriTra.Admin.Workplaces;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        #region Drawing Tools

        /// <summary>
        /// Builds every GDI resource used by the painting code from the c_* colour fields, so those
        /// colours must be set before this runs. The brushes and pens hold their colour, so a later
        /// colour change only takes effect after the resources are disposed and recreated.
        /// </summary>
        private void CreateGDIObjects()
        {
            // Limits mouse movement to the rectangle reported by CGraphic.ScreenBounds for as long
            // as the clip stays in place.
            Cursor.Clip = CGraphic.ScreenBounds;

            pf = PixelFormat.Format32bppRgb;

            m_FieldRect = new Rectangle(0, 0, MaxX, MaxY);

            int runtimeW, runtimeH;

            // The Bitmap constructor rejects a zero width or height, so a collapsed picture box
            // still gets a 1x1 back buffer.
            runtimeW = Math.Max(pBox.ClientRectangle.Width, 1);
            runtimeH = Math.Max(pBox.ClientRectangle.Height, 1);

            m_BackBmp = new Bitmap(runtimeW, runtimeH, pf);
            Graphics gfx = Graphics.FromImage(m_BackBmp);
            gfx.FillRectangle(Brushes.White, pBox.ClientRectangle); // background for alpha
            gfx.Dispose();

            c_UnderText = Color.FromArgb(200, c_Back);
            BackBrush = new SolidBrush(c_Back);
            // Each object type gets its own vertical gradient brush sized to that type's icon box,
            // so the c_BackObj1 to c_BackObj2 blend spans exactly one object's height.
            BrushBackObjectServer = new LinearGradientBrush(new Rectangle(0, 0, StaticWP.m_SizeServerX, StaticWP.m_SizeServerY), c_BackObj1, c_BackObj2, LinearGradientMode.Vertical);
            BrushBackObjectComputer = new LinearGradientBrush(new Rectangle(0, 0, StaticWP.m_SizeComputerX, StaticWP.m_SizeComputerY), c_BackObj1, c_BackObj2, LinearGradientMode.Vertical);
            BrushBackObjectAnalogPhone = new LinearGradientBrush(new Rectangle(0, 0, StaticWP.m_SizeAnalogPhoneX, StaticWP.m_SizeAnalogPhoneY), c_BackObj1, c_BackObj2, LinearGradientMode.Vertical);
            BrushBackObjectUSBPhone = new LinearGradientBrush(new Rectangle(0, 0, StaticWP.m_SizeUSBPhoneX, StaticWP.m_SizeUSBPhoneY), c_BackObj1, c_BackObj2, LinearGradientMode.Vertical);
            BrushBackObjectIPPhone = new LinearGradientBrush(new Rectangle(0, 0, StaticWP.m_SizeIPPhoneX, StaticWP.m_SizeIPPhoneY), c_BackObj1, c_BackObj2, LinearGradientMode.Vertical);

            BackTextBrush = new SolidBrush(c_UnderText);
            SignBackBrush = new SolidBrush(c_LineSignBack);
            m_TitleFntBrush = new SolidBrush(c_TitleFont);
            m_LineSignFntBrush = new SolidBrush(c_LineSignFont);

            LineDefaultPen = new Pen(c_LineDefault, 1);
            LineTruePen = new Pen(c_LineTrue, 1);
            LineFalsePen = new Pen(c_LineFalse, 1);
            LineNormalPen = new Pen(c_LineNormal, 1);
            LineMenuPen = new Pen(c_LineMenu, 1);
            BorderPen = new Pen(c_ObjectBorder, 1);
            LineSignBorderPen = new Pen(c_LineSignBorder, 1);
            SelectedPen = new Pen(c_SelectedObjectBorder, 2);
            SelectedPen1 = new Pen(c_SelectedObjectBorder, 1);

            PenLineTCP = new Pen(c_LineTCP, 1);
            PenLineFXS = new Pen(c_LineFXS, 1);
            PenLineLogic = new Pen(c_LineLogic, 1);
            PenLineUSB = new Pen(c_LineUSB, 1);
            PenLineVirtual = new Pen(c_LineVirtual, 1);

            // Dash lengths are in multiples of the pen width: logic lines are 3 on and 4 off, USB
            // lines are 3 on and 2 off, so the two stay distinguishable.
            PenLineLogic.DashPattern = new float[2] { 3, 4 };
            PenLineUSB.DashPattern = new float[2] { 3, 2 };

            TempPen = new Pen(Color.LightGreen, 1);
            m_TitleFnt = CGraphic.GetFont(8);
            m_LineSignFnt = CGraphic.GetFont(7);
            SFormat = new StringFormat();
            SFormat.Alignment = StringAlignment.Center;

            c_MovingObjectBorder = Color.DodgerBlue;
            c_MovingLineIntervals = Color.DodgerBlue;

            // The reversed colours are the bitwise XOR of each line colour's ARGB value with the
            // background's ARGB value. They are computed here, so they follow the colours that
            // were current when the GDI objects were built.
            c_LineTCP_rev = Color.FromArgb(c_LineTCP.ToArgb() ^ c_Back.ToArgb());
            c_LineFXS_rev = Color.FromArgb(c_LineFXS.ToArgb() ^ c_Back.ToArgb());
            c_LineLogic_rev = Color.FromArgb(c_LineLogic.ToArgb() ^ c_Back.ToArgb());
            c_LineUSB_rev = Color.FromArgb(c_LineUSB.ToArgb() ^ c_Back.ToArgb());
            c_LineVirtual_rev = Color.FromArgb(c_LineVirtual.ToArgb() ^ c_Back.ToArgb());

            MovingBorderPen = new Pen(c_MOB, 1);

            // Marks that the resources above now exist.
            m_GDIcreated = true;
        }

        /// <summary>
        /// Frees every GDI object this painting code holds, including TextureSelection, which is
        /// not created in CreateGDIObjects. Each one is null-checked, so calling this before
        /// CreateGDIObjects has run does no harm. The fields keep their references afterwards.
        /// </summary>
        private void DisposeGDIObjects()
        {
            if (m_BackBmp != null) m_BackBmp.Dispose();
            if (TextureSelection != null) TextureSelection.Dispose();
            if (BackBrush != null) BackBrush.Dispose();
            if (BackTextBrush != null) BackTextBrush.Dispose();
            if (BrushBackObjectServer != null) BrushBackObjectServer.Dispose();
            if (BrushBackObjectComputer != null) BrushBackObjectComputer.Dispose();
            if (BrushBackObjectAnalogPhone != null) BrushBackObjectAnalogPhone.Dispose();
            if (BrushBackObjectUSBPhone != null) BrushBackObjectUSBPhone.Dispose();
            if (BrushBackObjectIPPhone != null) BrushBackObjectIPPhone.Dispose();
            if (SignBackBrush != null) SignBackBrush.Dispose();
            if (m_TitleFntBrush != null) m_TitleFntBrush.Dispose();
            if (m_LineSignFntBrush != null) m_LineSignFntBrush.Dispose();

            if (LineDefaultPen != null) LineDefaultPen.Dispose();
            if (LineTruePen != null) LineTruePen.Dispose();
            if (LineFalsePen != null) LineFalsePen.Dispose();
            if (LineMenuPen != null) LineMenuPen.Dispose();
            if (LineNormalPen != null) LineNormalPen.Dispose();
            if (BorderPen != null) BorderPen.Dispose();
            if (LineSignBorderPen != null) LineSignBorderPen.Dispose();
            if (SelectedPen != null) SelectedPen.Dispose();
            if (SelectedPen1 != null) SelectedPen1.Dispose();
            if (MovingBorderPen != null) MovingBorderPen.Dispose();
            if (TempPen != null) TempPen.Dispose();

            if (PenLineTCP != null) PenLineTCP.Dispose();
            if (PenLineFXS != null) PenLineFXS.Dispose();
            if (PenLineLogic != null) PenLineLogic.Dispose();
            if (PenLineUSB != null) PenLineUSB.Dispose();
            if (PenLineVirtual != null) PenLineVirtual.Dispose();

            if (m_TitleFnt != null) m_TitleFnt.Dispose();
            if (m_LineSignFnt != null) m_LineSignFnt.Dispose();
        }

        /// <summary>
        /// Applies the shared text hint, anti-aliasing and a text contrast of 7 (on GDI+'s 0 to 12
        /// scale). Every Graphics used for drawing goes through this, so the back bitmap and the
        /// direct paint overlays render alike.
        /// </summary>
        private void SetRenderingForGraphics(Graphics G)
        {
            G.TextRenderingHint = CGraphic.TextRenderingHint;
            G.SmoothingMode = SmoothingMode.AntiAlias;
            G.TextContrast = 7;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Paints the hand icon from the XML resources at its native size in the top-left corner.
        /// </summary>
        private void SchemeBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
            int scrh = 0;
            int scrw = 0;

            Bitmap bm = XmlResource.GetImageByName("ICONS_hand1616");
            // The icon's size is read under a lock on the bitmap, the same lock
            // internal_DrawObject takes when it reads icon sizes.
            lock (bm)
            {
                scrh = bm.Height;
                scrw = bm.Width;
            }

            CGraphic.DrawResourceImage(e.Graphics, bm, new Rectangle(0, 0, scrw, scrh));
		}

     
        /// <summary>
        /// Computes the bounding box of the current level's objects, with a margin of 10 on the
        /// left and top, 70 on the right and 60 on the bottom for titles. If the box starts left of
        /// or above the origin, every object in the script is moved so the box starts at 0. It can
        /// also snap objects to a 10-pixel grid. After any move it rebuilds all relation lines and
        /// stores the field and window rectangles.
        /// </summary>
        private void ShiftToZero()
        {
          
            RealMinX = Int32.MaxValue;
            RealMinY = Int32.MaxValue;                    
            RealMaxX = Int32.MinValue;
            RealMaxY = Int32.MinValue;
            bool bShifted = false;
            int tmp = 0;

            // Example: an object at Left -30 with Width 32 gives RealMinX = -40 and RealMaxX = -30
            // + 32 + 70 = 72.
            for (int i = 0; i < m_LevelObjectList.Count; i++)
            {
                CObjectWP obj = (CObjectWP)m_LevelObjectList[i];

                tmp = obj.Left + obj.Width + 70;
                if (RealMaxX < tmp) RealMaxX = tmp;

                tmp = obj.Left - 10;
                if (RealMinX > tmp) RealMinX = tmp;

                tmp = obj.Top + obj.Height + 60;
                if (RealMaxY < tmp) RealMaxY = tmp;

                tmp = obj.Top - 10;
                if (RealMinY > tmp) RealMinY = tmp;

            }

            // The Y test uses RealMinY - 10, so the block is also entered when RealMinY is between
            // 0 and 9. In that case no object moves, but bShifted is still set and the lines are
            // recomputed.
            if (RealMinX < 0 || RealMinY - 10 < 0)
            {
                // The bounds come from the current level only, but the shift is applied to every
                // object in the script, so all levels keep the same relative positions. With
                // RealMinX = -40, each Left grows by 40.
                for (int i = 0; i < m_Script.ObjectList.Count; i++)
                {
                    CObjectWP obj = (CObjectWP)m_Script.ObjectList[i];
                    if (RealMinX < 0)
                        obj.Left -= RealMinX;
                    if (RealMinY < 0)
                        obj.Top -= RealMinY;
                }
                bShifted = true;

                if (RealMinX < 0)
                {
                    // Moves the maximum by the same amount as the objects. In the example, 72
                    // becomes 112 and the minimum becomes 0.
                    RealMaxX -= RealMinX;
                    RealMinX = 0;
                }

                if (RealMinY < 0)
                {
                    RealMaxY -= RealMinY;
                    RealMinY = 0;
                }
            }

            // The field always starts at the origin, even when every object lies well inside
            // positive coordinates.
            RealMinX = 0;
            RealMinY = 0;

            if (ArrangeIcons)
            {
                for (int i = 0; i < m_LevelObjectList.Count; i++)
                {
                    CObjectWP obj = (CObjectWP)m_LevelObjectList[i];
                    int prev_x = obj.Left;
                    int prev_y = obj.Top;

                    // Rounds to the nearest multiple of 10 using Math.Round's default banker's
                    // rounding. 47 becomes 50, 55 becomes 60, but 45 becomes 40 because 4.5 rounds
                    // to the even value 4.
                    obj.Left = (int)Math.Round(obj.Left / 10f, 0) * 10;
                    obj.Top = (int)Math.Round(obj.Top / 10f, 0) * 10;

                    if (prev_x != obj.Left || prev_y != obj.Top)
                        bShifted = true;
                }
            }

            if (bShifted)
            {
                // shifted or snapped to grid, update lines
                for (int i = 0; i < m_Script.LineList.Count; i++)
                {
                    CRelationLine ln = (CRelationLine)m_Script.LineList[i];
                    // Line geometry depends on object positions, so every line in the script is
                    // rebuilt after a shift or snap.
                    MoveRelationLine(ln);
                }
            }

            if (m_WasMoved && !m_IsMoving)
            {
                // When a drag has finished (moved but no longer moving), the lines attached to the
                // selection are refreshed and the cover is flagged for change.
                UpdateRelationLinesForSelected();
                m_NeedChangeCover = true;
            }

            //calc field rect:
            m_FieldRect = new Rectangle(RealMinX, RealMinY, Math.Max(RealMaxX, offsX + pBox.Width) - RealMinX, Math.Max(RealMaxY, offsY + pBox.Height) - RealMinY);
            //calc window rect:
            m_WindowRect = new Rectangle(offsX, offsY, pBox.Width, pBox.Height);
        }

        /// <summary>
        /// Draws the whole field in field coordinates into a caller-supplied Graphics. The
        /// translate makes field point (Left, Top) land at pixel 0,0. This method disposes g, so
        /// the caller must not use it afterwards.
        /// </summary>
        private void RedrawFull(Graphics g)
        {            
            if (m_Script == null) return;
            g.FillRectangle(BackBrush, 0, 0, m_FieldRect.Width, m_FieldRect.Height);
            g.TranslateTransform(-m_FieldRect.Left, -m_FieldRect.Top);
            SetRenderingForGraphics(g);
            internal_RedrawObjects(g, true);
            g.Dispose();
        }

        /// <summary>
        /// Renders only what is visible into m_BackBmp. ShiftToZero runs first so the field
        /// rectangle, window rectangle and scroll ranges reflect current positions; nothing is
        /// pushed to the screen until the control is invalidated.
        /// </summary>
        private void RedrawWindow()
        {
            if (m_Script == null) return;
            ShiftToZero();

            Rectangle R = pBox.ClientRectangle;

            //update scroll:
            ScrollH.Minimum = m_FieldRect.Left;
            // The maximum reaches at least the current offset plus one client width, so a window
            // scrolled past the objects stays within range.
            ScrollH.Maximum = Math.Max(m_FieldRect.Right, offsX + R.Width + m_FieldRect.Left);
            // LargeChange is measured in m_ScrollPixel units and leaves a 10-pixel overlap. For
            // example, a client width of 810 with m_ScrollPixel = 10 gives 80.
            ScrollH.LargeChange = Math.Max(0, (R.Width - 10) / m_ScrollPixel);

            ScrollV.Minimum = m_FieldRect.Top;
            ScrollV.Maximum = Math.Max(m_FieldRect.Bottom, offsY + R.Height + m_FieldRect.Top);
            ScrollV.LargeChange = Math.Max(0, (R.Height - 10) / m_ScrollPixel);

            m_WindowRect = new Rectangle(offsX, offsY, pBox.Width, pBox.Height);

            Graphics g = Graphics.FromImage(m_BackBmp);
            g.FillRectangle(BackBrush, 0, 0, m_BackBmp.Width, m_BackBmp.Height);
            SetRenderingForGraphics(g);
            internal_RedrawObjects(g, false);
            g.Dispose();
        }

        /// <summary>
        /// Redraws the back buffer and then pushes it to the screen.
        /// </summary>
        public void RedrawWindowSelf()
        {
            RedrawWindow();
            SmartInvalidate();
        }


        /// <summary>
        /// Invalidate followed by Update paints the picture box synchronously. The flag blocks
        /// repeat requests until pBox_Paint clears it, so any calls in between are absorbed into
        /// one paint.
        /// </summary>
        public void SmartInvalidate()
        {
            if (m_SmartInvalidating) return;
            m_SmartInvalidating = true;
            pBox.Invalidate();
            pBox.Update();
        }

        /// <summary>
        /// Paints in layers: container regions and rooms first, then lines, then ordinary objects,
        /// and last the selected line with its two endpoint objects on top. When fullsize is false,
        /// items whose bounds miss m_WindowRect are skipped and the rest are drawn shifted by the
        /// scroll offset.
        /// </summary>
        private void internal_RedrawObjects(Graphics G, bool fullsize)
        {
            bool drawselected = true;

            //
            // Regions & Rooms
            //
            for (int i = 0; i < m_LevelObjectList.Count; i++)
            {
                CObjectWP obj = (CObjectWP)m_LevelObjectList[i];
                // The loop stops at the first object that is not a container, so this pass relies
                // on all regions and rooms coming first in m_LevelObjectList. Containers placed
                // later are skipped here, and the ordinary-object loop below excludes them too.
                if (obj.Type != EObjectWPType.wptypeRegion && obj.Type != EObjectWPType.wptypeRoom) break;
                if (drawselected || !obj.Selected)
                {
                    Rectangle rOBJ = new Rectangle(obj.Left, obj.Top, obj.Width, obj.Height);
                    if (fullsize || rOBJ.IntersectsWith(m_WindowRect))
                        internal_DrawObject(G, obj, true, fullsize);
                }
            }

            //
            // Lines
            //
            for (int i = 0; i < m_LevelLineList.Count; i++)
            {
                CRelationLine ln = (CRelationLine)m_LevelLineList[i];

                int _MinX = int.MaxValue;
                int _MinY = int.MaxValue;
                int _MaxX = int.MinValue;
                int _MaxY = int.MinValue;
                for (int j = 0; j < ln.Points.Count; j++)
                {
                    Point pLINE = (Point)ln.Points[j];
                    _MinX = Math.Min(_MinX, pLINE.X);
                    _MinY = Math.Min(_MinY, pLINE.Y);
                    _MaxX = Math.Max(_MaxX, pLINE.X);
                    _MaxY = Math.Max(_MaxY, pLINE.Y);
                }
                // The line's bounding box comes from its points. A perfectly horizontal or
                // vertical line produces a zero-height or zero-width rectangle in this test.
                Rectangle rLINE = new Rectangle(_MinX, _MinY, _MaxX - _MinX, _MaxY - _MinY);

                if (fullsize || rLINE.IntersectsWith(m_WindowRect))
                    internal_DrawRelationLine(G, ln, fullsize);
            }


            //
            // normal objects
            //
            for (int i = 0; i < m_LevelObjectList.Count; i++)
            {
                CObjectWP obj = (CObjectWP)m_LevelObjectList[i];
                if (drawselected || !obj.Selected)
                {
                    if (obj.Type != EObjectWPType.wptypeRegion && obj.Type != EObjectWPType.wptypeRoom)
                    {
                        // The test box is m_MaxTitleWidth wide, centred on the object, and 50
                        // pixels taller than the object, so an object whose icon is off-screen but
                        // whose title is visible still gets drawn.
                        Rectangle rOBJ = new Rectangle(obj.Left + (obj.Width - m_MaxTitleWidth) / 2, obj.Top, m_MaxTitleWidth, obj.Height + 50);
                        if (fullsize || rOBJ.IntersectsWith(m_WindowRect))
                            internal_DrawObject(G, obj, true, fullsize);
                    }
                }
            }

            //
            // in-top-most-level object
            //
            if (SelectedLine != null)
            {
                // The selected line and both of its end objects are drawn again without titles, so
                // the highlighted connection sits above everything else. This is done only when at
                // least one end is on the current level.
                if (SelectedLine.Object1.Level == m_CurrentLevel || SelectedLine.Object2.Level == m_CurrentLevel) // for server
                {
                    internal_DrawRelationLine(G, SelectedLine, fullsize);
                    internal_DrawObject(G, SelectedLine.Object1, false, fullsize);
                    internal_DrawObject(G, SelectedLine.Object2, false, fullsize);
                }
            }
        }

        /// <summary>
        /// Draws a single object straight into the back buffer in field coordinates, with its
        /// title, and pushes it to the screen. It does not run a full redraw.
        /// </summary>
        private void DrawNewObject(CObjectWP obj)
        {
            Graphics g = Graphics.FromImage(m_BackBmp);
            SetRenderingForGraphics(g);

            // The object and title origins are measured and bounded against m_FieldRect below, but
            // internal_DrawObject draws from obj.Left and obj.Top, not from these locals.
            int oLEFT = obj.Left;
            int oTOP = obj.Top;

            SizeF size = g.MeasureString(obj.Name, m_TitleFnt, m_MaxTitleWidth, SFormat);
            size.Width += 1;
            size.Height += 1;
            int tLEFT = oLEFT + obj.Width / 2 - (int)size.Width / 2;
            int tTOP = oTOP + obj.Height + 2;

            // check bounds
            if (Math.Min(oLEFT, tLEFT) < 0)
            {
                oLEFT -= Math.Min(oLEFT, tLEFT);
                tLEFT -= Math.Min(oLEFT, tLEFT);
            }

            if (oTOP < 1)
            {
                tTOP = tTOP - oTOP + 1;
                oTOP = oTOP - oTOP + 1;
            }

            if (Math.Max(oLEFT + obj.Width, tLEFT + size.Width) > m_FieldRect.Right)
            {
                oLEFT = oLEFT - Math.Max(oLEFT + obj.Width, tLEFT + (int)size.Width) + m_FieldRect.Right;
                tLEFT = tLEFT - Math.Max(oLEFT + obj.Width, tLEFT + (int)size.Width) + m_FieldRect.Right;
            }

            if (Math.Max(oTOP + obj.Height, tTOP + size.Height) > m_FieldRect.Bottom)
            {
                oTOP = oTOP - Math.Max(oTOP + obj.Height, tTOP + (int)size.Height) + m_FieldRect.Bottom;
                tTOP = tTOP - Math.Max(oTOP + obj.Height, tTOP + (int)size.Height) + m_FieldRect.Bottom;
            }

            internal_DrawObject(g, obj, true, true, false);
            SmartInvalidate();
            g.Dispose();
        }

        /// <summary>
        /// Treats an object as highlighted when it is currently selected or was selected before.
        /// </summary>
        private void internal_DrawObject(Graphics G, CObjectWP obj, bool DrawTitles, bool fullsize)
        {
            internal_DrawObject(G, obj, DrawTitles, obj.Selected || obj.PrevSelected, fullsize);
        }


        /// <summary>
        /// Draws one object in this order: the container fill, a double 1-pixel selection border
        /// for containers, the type icon centred in the object box, and optionally the title. The
        /// icon comes from obj.Selected, not from the Selected parameter.
        /// </summary>
        private void internal_DrawObject(Graphics G, CObjectWP obj, bool DrawTitles, bool Selected, bool fullsize)
        {
            System.Drawing.Color clr;
            System.Drawing.Brush brs;

            //
            // Regions & Rooms
            //
            if (obj.Type == EObjectWPType.wptypeRegion || obj.Type == EObjectWPType.wptypeRoom)
            {
                clr = Color.Empty;
                if(obj.Type == EObjectWPType.wptypeRoom)
                {
                    clr = (obj as CObjectWPRoom).BackColor;
                }
                else
                {
                    clr = (obj as CObjectWPRegion).BackColor;
                }

                brs = new SolidBrush(clr);
                Rectangle rOBJ1 = new Rectangle(obj.Left, obj.Top, obj.Width, obj.Height);
                // In window mode, field coordinates are converted to back-bitmap pixels by
                // subtracting the scroll offset.
                if (!fullsize) rOBJ1.Offset(-offsX, -offsY);
                G.FillRectangle(brs, rOBJ1);
                brs.Dispose();
            }
            if (Selected)
            {
                if (obj.Type == EObjectWPType.wptypeRoom || obj.Type == EObjectWPType.wptypeRegion)
                {
                    Rectangle rOBJ2, rOBJ3;
                    rOBJ2 = new Rectangle(obj.Left, obj.Top, obj.Width, obj.Height);

                    // The second rectangle is inset by one pixel on each side, so the two 1-pixel
                    // outlines form a 2-pixel border inside the container.
                    rOBJ3 = new Rectangle(obj.Left + 1, obj.Top + 1, obj.Width - 2, obj.Height - 2);
                    if (!fullsize)
                    {
                        rOBJ2.Offset(-offsX, -offsY);
                        rOBJ3.Offset(-offsX, -offsY);
                    }
                    G.DrawRectangle(SelectedPen1, rOBJ2);
                    G.DrawRectangle(SelectedPen1, rOBJ3);
                }
            }

            Bitmap spr = null;

            spr = GetIconByType(obj, obj.Type, obj.Selected);
            int sprw = 0;
            int sprh = 0;

            lock (spr)
            {
                sprh = spr.Height;
                sprw = spr.Width;
            }


            // Centres the icon in the object box. For example, a Width of 48 and an icon 32 wide
            // puts the icon 8 pixels in from Left.
            Rectangle rSPR = new Rectangle(obj.Left + (obj.Width - sprw) / 2, obj.Top + (obj.Height - sprh) / 2, sprw, sprh);
            if (!fullsize) rSPR.Offset(-offsX, -offsY);

            CGraphic.DrawResourceImage(G, spr, rSPR);


            if (DrawTitles)
            {
                // The title is measured with a layout width of m_MaxTitleWidth, so long names wrap
                // onto more lines instead of growing wider. The extra pixel avoids clipping the
                // last glyph.
                SizeF size = G.MeasureString(obj.Name, m_TitleFnt, m_MaxTitleWidth, SFormat);
                size.Width += 1;
                size.Height += 1;

                // By default the title is centred horizontally and placed one pixel below the
                // object's bottom edge.
                Point LT = new Point(obj.Left + obj.Width / 2 - (int)size.Width / 2, obj.Top + obj.Height + 1);
                if (!fullsize) LT.Offset(-offsX, -offsY);

                bool wasOffsetted = false;
                bool isContainer = false;

                if (obj.Type == EObjectWPType.wptypeRegion || obj.Type == EObjectWPType.wptypeRoom)
                {
                    isContainer = true;
                    // check for space
                    if (obj.Width > size.Width + 4 && obj.Height > size.Height + 10)
                    {
                        LT.Offset(0, -(int)size.Height - 2);
                        wasOffsetted = true;
                    }
                }

                RectangleF rSTRING = new RectangleF(LT, size);

                // Titles outside their object get a translucent backing (alpha 100) in the parent
                // room's colour, or in the field background when there is no parent room, so they
                // stay readable over lines.
                if (!wasOffsetted)
                {
                    // draw back
                    CObjectWPRoom r = obj.ParentRoom;
                    Color bg = Color.Empty;

                    if (r != null)
                    {
                        bg = r.BackColor;
                    }
                    else
                    {
                        bg = c_Back;
                    }

                    SolidBrush br = new SolidBrush(Color.FromArgb(100, bg));

                    G.FillRectangle(br, rSTRING);

                    br.Dispose();
                }

                if (!isContainer)
                    G.DrawString(obj.Name, m_TitleFnt, m_TitleFntBrush, rSTRING, SFormat);
                else
                    G.DrawString(obj.Name, m_TitleFnt, Brushes.Gray, rSTRING, SFormat);
            }
        }

        /// <summary>
        /// Chooses a pen by relation type and draws each segment between consecutive points. Small
        /// squares mark the first and last points. When this is the selected line, its segments use
        /// a 2-pixel selection pen and its interior bend points are drawn as dots.
        /// </summary>
        private void internal_DrawRelationLine(Graphics G, CRelationLine ln, bool fullsize)
        {
            Point p1, p2;
            Pen p;

            switch (ln.Type)
            {
                case ERelationType.rtypeTCP:
                    p = PenLineTCP;
                    break;
                case ERelationType.rtypeFXS:
                    p = PenLineFXS;
                    break;
                case ERelationType.rtypeUSB:
                    p = PenLineUSB;
                    break;
                case ERelationType.rtypeLogic:
                    p = PenLineLogic;
                    break;
                case ERelationType.rtypeVirtual:
                    p = PenLineVirtual;
                    break;
                default:
                    p = Pens.Gray;
                    break;
            }

            // A line with fewer than two points draws no segments.
            for (int n = 1; n < ln.Points.Count; n++)
            {
                p1 = (Point)ln.Points[n - 1];
                p2 = (Point)ln.Points[n];
                if (!fullsize)
                {
                    p1.Offset(-offsX, -offsY);
                    p2.Offset(-offsX, -offsY);
                }                
                if (SelectedLine != ln)
                    G.DrawLine(p, p1, p2);
                else
                {
                    Pen selp = new Pen(c_SelectedObjectBorder, 2);
                    G.DrawLine(selp, p1, p2);
                    selp.Dispose();
                }

            }

            if (ln.Points.Count > 0)
            {
                // The shared pen is widened to 2 only for the endpoint squares and then set back
                // to 1, so the other lines keep their width.
                p.Width = 2;
                p1 = (Point)ln.Points[0];
                p2 = (Point)ln.Points[ln.Points.Count - 1];
                if (!fullsize)
                {
                    p1.Offset(-offsX, -offsY);
                    p2.Offset(-offsX, -offsY);
                }
                // A 3x3 square starting one pixel up and left, which centres it on the point.
                G.DrawRectangle(p, p1.X - 1, p1.Y - 1, 3, 3);
                G.DrawRectangle(p, p2.X - 1, p2.Y - 1, 3, 3);
                p.Width = 1;
            }

            // Only a selected line with interior points shows them. Each point is drawn as a
            // filled circle of radius StaticWP.m_PointRadius centred on it.
            if (ln.Points.Count > 2)
                if (SelectedLine == ln)
                {
                    Brush brSel = new SolidBrush(c_SelectedObjectBorder);
                    for (int i = 1; i < ln.Points.Count - 1; i++)
                    {
                        Point pt = (Point)ln.Points[i];
                        if (!fullsize) pt.Offset(-offsX, -offsY);
                        float rr = (float)StaticWP.m_PointRadius;
                        G.FillEllipse(brSel, pt.X - rr, pt.Y - rr, rr * 2, rr * 2);
                    }
                    brSel.Dispose();
                }
        }

        /// <summary>
        /// Copies only the invalidated area from the back buffer. The overlays are then painted
        /// directly on the screen Graphics in a fixed order, so later overlays sit above earlier
        /// ones.
        /// </summary>
        private void pBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            SetRenderingForGraphics(e.Graphics);
            // Clearing the flag here allows the next SmartInvalidate to trigger another paint.
            m_SmartInvalidating = false;

            e.Graphics.DrawImage(m_BackBmp, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);

            // draw sel frame if needed
            if (m_SelectionFrameDrawn)
                DrawSelectionFrame(e.Graphics);

            if (m_MovingFrameDrawn)
                DrawMovingFrame(e.Graphics);

            if (m_TransferDrawn) DrawTransfer(e.Graphics);
            if (m_TransferSelectedDrawn) DrawTransferSelected(e.Graphics);

            if (m_RegionFrameDrawn) DrawRegionFrame(e.Graphics);

            if (m_RegionResizingFrameDrawn) DrawRegionResizingFrame(e.Graphics);

            if (m_MovingPointDrawn) DrawMovingPointFrame(e.Graphics);

            if (m_LineNewIntervalDrawn) DrawNewLineIntervalFrame(e.Graphics);

            if (m_LineTransferResultDrawn) DrawTransferSelectedLine(e.Graphics);

            cbLevel.Refresh();

            // In the designer, the whole client area is covered with white, hiding everything
            // painted above.
            if (this.DesignMode)
            {
                e.Graphics.FillRectangle(Brushes.White, pBox.ClientRectangle);
            }
        }

        /// <summary>
        /// Selects the current level in the combo box and rebuilds the per-level lists that the
        /// drawing and ShiftToZero work from. Server objects are included on every level.
        /// </summary>
        private void RefreshLevel() 
        {
            
            CObjectString LevelInfo = new CObjectString(m_CurrentLevel,"");

            // The combo entry is looked up with a new CObjectString built from the level number
            // and an empty string.
            int index = cbLevel.Properties.Items.IndexOf(LevelInfo);

            cbLevel.SelectedIndex = index;
            
            // redraw control for objectString due to display issues
            cbLevel.Refresh();

            m_LevelObjectList.Clear();
            for (int i = 0; i < m_Script.ObjectList.Count; i++)
            {
                CObjectWP tmp = (CObjectWP)m_Script.ObjectList[i];
                if (tmp.Level == m_CurrentLevel || tmp.Type == EObjectWPType.wptypeServer)
                {
                    m_LevelObjectList.Add(tmp); // for server
                }

            }

            m_LevelLineList.Clear();
            for (int i = 0; i < m_Script.LineList.Count; i++)
            {
                CRelationLine ln = (CRelationLine)m_Script.LineList[i];
                // A line attached to a server is shown when its other end is on the current level.
                // Any other line is shown only when both of its ends are on the current level.
                if (ln.Object1.Type == EObjectWPType.wptypeServer)
                {
                    if (ln.Object2.Level == m_CurrentLevel)
                        m_LevelLineList.Add(ln);
                }
                else
                    if (ln.Object2.Type == EObjectWPType.wptypeServer)
                    {
                        if (ln.Object1.Level == m_CurrentLevel)
                            m_LevelLineList.Add(ln);
                    }
                    else
                    {
                        if (ln.Object1.Level == m_CurrentLevel && ln.Object2.Level == m_CurrentLevel) // for server
                        {
                            m_LevelLineList.Add(ln);
                        }
                    }                
            }

        }

        /// <summary>
        /// Draws an XOR line that a second identical call erases. When m_ApiRevers is set, it uses
        /// the DrawReversible helper at 1-pixel width; otherwise it uses ControlPaint, which works
        /// in screen coordinates.
        /// </summary>
        private void gDrawReversLine(Point pt1, Point pt2, Color color)
        {
            if (m_ApiRevers)
            {
                // because there are problems with display
                DrawReversible.DrawLine(pt1.X, pt1.Y, pt2.X, pt2.Y, 1, color);
                return;
            }
            ControlPaint.DrawReversibleLine(pt1, pt2, color);
        }
        /// <summary>
        /// ControlPaint draws the frame in screen coordinates. Repeating the same call with the
        /// same rectangle restores the pixels underneath.
        /// </summary>
        private void gDrawReversFrame(Rectangle R, Color color, FrameStyle style)
        {
            ControlPaint.DrawReversibleFrame(R, color, style);
        }

        /// <summary>
        /// Erases every reversible overlay whose drawn flag is set, by calling the matching Clear
        /// method. Each one is XOR-drawn, so calling this when nothing is drawn does nothing, and
        /// no overlay is inverted twice.
        /// </summary>
        private void ClearReversAll()
        {
            // clear all draws in screen(picturebox)

            if (m_SelectionFrameDrawn)
                ClearSelectionFrame();

            if (m_MovingFrameDrawn)
                ClearMovingFrame();

            if (m_TransferDrawn) ClearTransfer();
            if (m_TransferSelectedDrawn) ClearTransferSelected();

            if (m_RegionFrameDrawn) ClearRegionFrame();

            if (m_MovingPointDrawn) ClearMovingPointFrame();

            if (m_RegionResizingFrameDrawn) ClearRegionResizingFrame();

            if (m_LineTransferResultDrawn) ClearTransferSelectedLine();

            if (m_LineNewIntervalDrawn) ClearNewLineIntervalFrame();
            
            // redraw control for objectString due to display issues
            cbLevel.Refresh();
        }
        #endregion        
    }
}
