/*
 * Builds and tears down the GDI pens, brushes, fonts and bitmaps that the editor draws with, and
 * paints the objects and relation lines of the current level into the off-screen bitmap `bmp`. On
 * each paint of `pBox`, the scrolled part of that bitmap is copied to the screen. `RefreshLevel`
 * fills `m_LevelObjectList` and `m_LevelLineList`, which the drawing loops read. `RedrawFull`
 * recomputes extents, shifts and snaps objects, reroutes lines, resizes the scrollbars and
 * repaints everything through `RedrawObjects`. `CreateGDIObjects` has to run before any drawing,
 * because the drawing uses its pens and brushes. Paint clears the flags of XOR-drawn overlays,
 * since a repaint overwrites them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using lanvaria.Resources;
using lanvaria.Objects;
using galriTra.Controls;
using galriTra.Admin.Workplaces.Script;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl_test : System.Windows.Forms.UserControl,
		IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		private void CreateGDIObjects()
		{
			// Confines the mouse pointer to `CGraphic.ScreenBounds`, a setting that applies to the
			// whole process and not only this control.
			Cursor.Clip = CGraphic.ScreenBounds;
			pf = PixelFormat.Format32bppRgb;
			// `bmp` starts at `MaxX` x `MaxY`, and `RedrawFull` later replaces it. `bmpT` matches
			// the client size of `pBox` at the time of this call.
			bmp = new Bitmap(MaxX, MaxY, pf);
			bmpT = new Bitmap(pBox.ClientRectangle.Width, pBox.ClientRectangle.Height, pf);

			// Alpha 200 keeps `c_Back` mostly opaque behind text.
			c_UnderText = Color.FromArgb(200, c_Back);
			BackBrush = new SolidBrush(c_Back);

			// Each gradient runs vertically from `c_BackObj1` to `c_BackObj2` over a rectangle the
			// size of one object type, anchored at the origin.
			BrushBackObjectServer = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(0, 0, StaticWP.m_SizeServerX, StaticWP.m_SizeServerY), c_BackObj1, c_BackObj2, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
			BrushBackObjectComputer = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(0, 0, StaticWP.m_SizeComputerX, StaticWP.m_SizeComputerY), c_BackObj1, c_BackObj2, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
			BrushBackObjectAnalogPhone = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(0, 0, StaticWP.m_SizeAnalogPhoneX, StaticWP.m_SizeAnalogPhoneY), c_BackObj1, c_BackObj2, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
			BrushBackObjectUSBPhone = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(0, 0, StaticWP.m_SizeUSBPhoneX, StaticWP.m_SizeUSBPhoneY), c_BackObj1, c_BackObj2, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
			BrushBackObjectIPPhone = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(0, 0, StaticWP.m_SizeIPPhoneX, StaticWP.m_SizeIPPhoneY), c_BackObj1, c_BackObj2, System.Drawing.Drawing2D.LinearGradientMode.Vertical);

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
			// Dash lengths are multiples of the pen width. Logic lines draw 3 on and 4 off, USB
			// lines draw 3 on and 2 off, so both stand apart from the solid TCP, FXS and virtual
			// pens.
			PenLineLogic.DashPattern = new Single[] { 3, 4 };
			PenLineUSB.DashPattern = new Single[] { 3, 2 };

			TempPen = new Pen(Color.LightGreen, 1);
			m_TitleFnt = CGraphic.GetFont(8.0f);
			m_LineSignFnt = CGraphic.GetFont(7.0f);
			SFormat = new StringFormat();
			SFormat.Alignment = StringAlignment.Center;

			// With the API drawing path the colours are used as they are. Otherwise each colour is
			// XORed with `c_Back` beforehand, so an XOR-based reversible draw over a `c_Back` area
			// shows the intended colour. For example, RGB bits FFFFFF XOR 0000FF give FFFF00, and
			// XORing that onto FFFFFF yields 0000FF again. `c_rMovingLineIntervals` is set only in
			// this second branch.
			if (m_ApiRevers)
			{
				c_MTY = c_MovingTransferYes;
				c_MTN = c_MovingTransferNo;
				c_MOB = c_MovingObjectBorder;
			}
			else
			{
				c_MTY = Color.FromArgb(c_MovingTransferYes.ToArgb() ^ c_Back.ToArgb());
				c_MTN = Color.FromArgb(c_MovingTransferNo.ToArgb() ^ c_Back.ToArgb());
				c_MOB = Color.FromArgb(c_MovingObjectBorder.ToArgb() ^ c_Back.ToArgb());
				c_rMovingLineIntervals = Color.FromArgb(c_MovingLineIntervals.ToArgb() ^ c_Back.ToArgb());
			}
			// The `_rev` line colours are XORed with `c_Back` in both modes.
			c_LineTCP_rev = Color.FromArgb(c_LineTCP.ToArgb() ^ c_Back.ToArgb());
			c_LineFXS_rev = Color.FromArgb(c_LineFXS.ToArgb() ^ c_Back.ToArgb());
			c_LineLogic_rev = Color.FromArgb(c_LineLogic.ToArgb() ^ c_Back.ToArgb());
			c_LineUSB_rev = Color.FromArgb(c_LineUSB.ToArgb() ^ c_Back.ToArgb());
			c_LineVirtual_rev = Color.FromArgb(c_LineVirtual.ToArgb() ^ c_Back.ToArgb());
			MovingBorderPen = new Pen(c_MOB, 1);

			// The flag is set last, so it is true only once every object above exists.
			m_GDIcreated = true;
		}
		/// <summary>
		/// The null checks let this run even when `CreateGDIObjects` never ran or stopped partway.
		/// The fields are not set to null afterwards.
		/// </summary>
		private void DisposeGDIObjects()
		{
			if (bmp != null)
				bmp.Dispose();
			if (bmpT != null)
				bmpT.Dispose();

			if (TextureSelection != null)
				TextureSelection.Dispose();

			if (BackBrush != null)
				BackBrush.Dispose();
			if (BackTextBrush != null)
				BackTextBrush.Dispose();

			if (BrushBackObjectServer != null)
				BrushBackObjectServer.Dispose();
			if (BrushBackObjectComputer != null)
				BrushBackObjectComputer.Dispose();
			if (BrushBackObjectAnalogPhone != null)
				BrushBackObjectAnalogPhone.Dispose();
			if (BrushBackObjectUSBPhone != null)
				BrushBackObjectUSBPhone.Dispose();
			if (BrushBackObjectIPPhone != null)
				BrushBackObjectIPPhone.Dispose();

			if (SignBackBrush != null)
				SignBackBrush.Dispose();
			if (m_TitleFntBrush != null)
				m_TitleFntBrush.Dispose();
			if (m_LineSignFntBrush != null)
				m_LineSignFntBrush.Dispose();

			if (LineDefaultPen != null)
				LineDefaultPen.Dispose();
			if (LineTruePen != null)
				LineTruePen.Dispose();
			if (LineFalsePen != null)
				LineFalsePen.Dispose();
			if (LineMenuPen != null)
				LineMenuPen.Dispose();
			if (LineNormalPen != null)
				LineNormalPen.Dispose();
			if (BorderPen != null)
				BorderPen.Dispose();
			if (LineSignBorderPen != null)
				LineSignBorderPen.Dispose();
			if (SelectedPen != null)
				SelectedPen.Dispose();
			if (SelectedPen1 != null)
				SelectedPen1.Dispose();
			if (MovingBorderPen != null)
				MovingBorderPen.Dispose();
			if (TempPen != null)
				TempPen.Dispose();
			if (PenLineTCP != null)
				PenLineTCP.Dispose();
			if (PenLineFXS != null)
				PenLineFXS.Dispose();
			if (PenLineLogic != null)
				PenLineLogic.Dispose();
			if (PenLineUSB != null)
				PenLineUSB.Dispose();
			if (PenLineVirtual != null)
				PenLineVirtual.Dispose();

			if (m_TitleFnt != null)
				m_TitleFnt.Dispose();
			if (m_LineSignFnt != null)
				m_LineSignFnt.Dispose();
		}
		/// <summary>
		/// Every `Graphics` used here, off-screen and on-screen, gets the same settings, so the
		/// cached bitmap and direct drawing look alike. `TextContrast` accepts 0 to 12.
		/// </summary>
		private void SetRenderingForGraphics(Graphics G)
		{
			G.TextRenderingHint = CGraphic.TextRenderingHint;
			G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			G.TextContrast = 7;
		}
		/// <summary>
		/// Draws one fixed resource icon at its natural size in the top-left corner. Its size is
		/// read under a lock on the bitmap, the same pattern `DrawObject` uses.
		/// </summary>
		private void SchemeBox_Paint(object sender, PaintEventArgs e)
		{
			Bitmap bmp = XmlResource.GetImageByName("ICONS_hand1616");
			int bmpw = 0, bmph = 0;
			lock (bmp)
			{
				bmph = bmp.Height;
				bmpw = bmp.Width;
			}
			CGraphic.DrawResourceImage(e.Graphics, bmp, new System.Drawing.Rectangle(0, 0, bmpw, bmph));
		}

		/// <summary>
		/// The old bitmap is disposed first. Every path below assigns a new one, so `bmp` is never
		/// left null on return.
		/// </summary>
		private void RedrawFull()
		{
			if (bmp != null)
				bmp.Dispose();
			bmp = null;

			Graphics G = null;

			// Without a script, the result is a blank white bitmap the size of `pBox`. Extents and
			// scrollbars are left untouched.
			if (m_Script == null)
			{
				bmp = new Bitmap(pBox.ClientRectangle.Width, pBox.ClientRectangle.Height);
				G = Graphics.FromImage(bmp);
				G.FillRectangle(Brushes.White, this.ClientRectangle);
				G.Dispose();
				return;
			}

			// Starting minima at 10000 and maxima at 0 lets the first object set them. With no
			// objects on the level the values stay that way. Margins are 70 right, 60 below (room
			// for the title) and 10 left and top. For example, Left 5 and Width 32 give a max X of
			// 107 and a min X of -5.
			RealMinX = 10000;
			RealMinY = 10000;
			RealMaxX = 0;
			RealMaxY = 0;

			bool needNewTrans = false;
			int X;
			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP O = (CObjectWP)m_LevelObjectList[i];
				X = O.Left + O.Width + 70;
				if (RealMaxX < X)
					RealMaxX = X;
				X = O.Left - 10;
				if (RealMinX > X)
					RealMinX = X;
				int Y = O.Top + O.Height + 60;
				if (RealMaxY < Y)
					RealMaxY = Y;
				Y = O.Top - 10;
				if (RealMinY > Y)
					RealMinY = Y;
			}

			// The block is entered when the minimum Y is under 10, but objects shift only for
			// negative minima. All script objects move, not just this level's, so every level
			// stays aligned. For example, RealMinX -15 adds 15 to each Left and to RealMaxX.
			if (RealMinX < 0 || RealMinY - 10 < 0)
			{
				for (int i = 0; i < m_Script.ObjectList.Count; i++)
				{
					CObjectWP O = (CObjectWP)m_Script.ObjectList[i];
					if (RealMinX < 0)
						O.Left = O.Left - RealMinX;
					if (RealMinY < 0)
						O.Top = O.Top - RealMinY;
				}
				needNewTrans = true;
				if (RealMinX < 0)
				{
					RealMaxX = RealMaxX - RealMinX;
					RealMinX = 0;
				}
				if (RealMinY < 0)
				{
					RealMaxY = RealMaxY - RealMinY;
					RealMinY = 0;
				}
			}

			// Snaps positions to a 10-pixel grid. `Math.Round` rounds halves to even, so Left 25
			// becomes 20 while 35 becomes 40. Any movement marks the lines for rerouting.
			if (ArrangeIcons)
			{
				for (int i = 0; i < m_LevelObjectList.Count; i++)
				{
					CObjectWP O = (CObjectWP)m_LevelObjectList[i];
					int SL = O.Left;
					int ST = O.Top;
					O.Left = (int)Math.Round(O.Left / 10.0f, 0) * 10;
					O.Top = (int)Math.Round(O.Top / 10.0f, 0) * 10;
					if (SL != O.Left || ST != O.Top)
						needNewTrans = true;
				}
			}

			// Every line is routed again with `MoveRelationLine` after objects moved, so endpoints
			// follow their objects.
			if (needNewTrans)
			{
				for (int i = 0; i < m_Script.LineList.Count; i++)
				{
					CRelationLine CRL = (CRelationLine)m_Script.LineList[i];
					MoveRelationLine(CRL);
				}
			}
			// After a drag ends, lines of the selected objects are updated and the covering is
			// recomputed once.
			if (m_WasMoved && !m_IsMoving)
			{
				UpdateRelationLinesForSelected();
				m_NeedChangeCover = true;
			}
			if (m_NeedChangeCover)
			{
				UpdateCovering();
				m_NeedChangeCover = false;
			}

			// The scrollbars first grow to the content. When the content is smaller, they shrink,
			// but never below the area visible at the current offset. `LargeChange` is a page
			// minus 10 pixels in scroll units, for example (410-10)/10 = 40.
			if (ScrollH.Maximum < RealMaxX)
				ScrollH.Maximum = RealMaxX;
			if (ScrollV.Maximum < RealMaxY)
				ScrollV.Maximum = RealMaxY;

			Rectangle R1 = this.pBox.ClientRectangle;
			if (RealMaxX < ScrollH.Maximum)
			{
				ScrollH.Maximum = Math.Max(RealMaxX, offsX + R1.Width);
				ScrollH.LargeChange = (R1.Width - 10) / m_ScrollPixel;
			}
			if (RealMaxY < ScrollV.Maximum)
			{
				ScrollV.Maximum = Math.Max(RealMaxY, offsY + R1.Height);
				ScrollV.LargeChange = (R1.Height - 10) / m_ScrollPixel;
			}

			// The two extra pixels cover the +1 offset that `pBox_Paint` adds when copying from
			// the bitmap.
			bmp = new Bitmap(ScrollH.Maximum + 2, ScrollV.Maximum + 2, pf);
			G = Graphics.FromImage(bmp);
			SetRenderingForGraphics(G);
			RedrawObjects(G, true);
			G.Dispose();
		}
		/// <summary>
		/// Enlarges the bitmap to the larger of content and scroll range and keeps the old picture
		/// at the origin. The new area gets only the background, and nothing is redrawn. `bmp` must
		/// already exist.
		/// </summary>
		private void RedrawCopy()
		{
			Bitmap oldbmp = bmp;
			bmp = new Bitmap(Math.Max(RealMaxX, ScrollH.Maximum), Math.Max(RealMaxY, ScrollV.Maximum), pf);
			Graphics G = Graphics.FromImage(bmp);
			SetRenderingForGraphics(G);
			G.FillRectangle(BackBrush, 0, 0, bmp.Width, bmp.Height);
			G.DrawImageUnscaled(oldbmp, 0, 0);
			oldbmp.Dispose();
			oldbmp = null;

			G.Dispose();
		}

		/// <summary>
		/// Rebuilds the bitmap and then forces a synchronous repaint of the box.
		/// </summary>
		public void RedrawFullSelf()
		{
			RedrawFull();
			ShowBitmapSelf();
		}
		/// <summary>
		/// Draws in layers: regions and rooms, then lines, then other objects, then the selected
		/// line with its two end objects on top. The first loop stops at the first object that is
		/// not a region or room, so regions and rooms must lead `m_LevelObjectList`. When
		/// `DrawSelected` is false, selected objects are left out.
		/// </summary>
		private void RedrawObjects(Graphics G, bool DrawSelected)
		{
			G.FillRectangle(BackBrush, 0, 0, bmp.Width, bmp.Height);

			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP O = (CObjectWP)m_LevelObjectList[i];
				if (O.Type != EObjectWPType.wptypeRegion && O.Type != EObjectWPType.wptypeRoom)
				{
					break;
				}
				else if (DrawSelected || !O.Selected)
				{
					DrawObject(G, O, true);
				}
			}

			for (int i = 0; i < m_LevelLineList.Count; i++)
			{
				CRelationLine CRL = (CRelationLine)m_LevelLineList[i];
				DrawRelationLine(G, CRL);
			}

			for (int i = 0; i < m_LevelObjectList.Count; i++)
			{
				CObjectWP O = (CObjectWP)m_LevelObjectList[i];
				if (DrawSelected || !O.Selected)
				{
					if (O.Type != EObjectWPType.wptypeRegion && O.Type != EObjectWPType.wptypeRoom)
					{
						DrawObject(G, O, true);
					}
				}
			}
			// The selected line is drawn again only when one of its ends lies on this level. Its
			// objects follow without titles so they cover the highlighted line ends.
			if (SelectedLine != null)
				if (SelectedLine.Object1.Level == m_CurrentLevel || SelectedLine.Object2.Level == m_CurrentLevel)
				{
					DrawRelationLine(G, SelectedLine);
					DrawObject(G, SelectedLine.Object1, false);
					DrawObject(G, SelectedLine.Object2, false);
				}
		}
		/// <summary>
		/// Draws one object onto the existing bitmap and shows it at once, without a full redraw.
		/// </summary>
		private void DrawNewObject(CObjectWP obj)
		{
			Graphics G = Graphics.FromImage(bmp);
			SetRenderingForGraphics(G);

			int OLeft = obj.Left;
			int OTop = obj.Top;
			SizeF TSz = G.MeasureString(obj.Name, m_TitleFnt, m_MaxTitleWidth, SFormat);
			TSz.Width = TSz.Width + 1;
			TSz.Height = TSz.Height + 1;
			int TLeft = OLeft + obj.Width / 2 - (int)TSz.Width / 2;
			int TTop = OTop + obj.Height + 2;

			if (Math.Min(OLeft, TLeft) < 0)
			{
				OLeft -= Math.Min(OLeft, TLeft);
				TLeft -= Math.Min(OLeft, TLeft);
			}
			if (OTop < 1)
			{
				TTop = TTop - OTop + 1;
				OTop = OTop - OTop + 1;
			}
			if (Math.Max((float)(OLeft + obj.Width), TLeft + TSz.Width) > bmp.Width)
			{
				OLeft = OLeft - Math.Max(OLeft + obj.Width, TLeft + (int)TSz.Width) + bmp.Width;
				TLeft = TLeft - Math.Max(OLeft + obj.Width, TLeft + (int)TSz.Width) + bmp.Width;
			}
			if (Math.Max((float)(OTop + obj.Height), TTop + TSz.Height) > bmp.Height)
			{
				OTop = OTop - Math.Max(OTop + obj.Height, TTop + (int)TSz.Height) + bmp.Height;
				TTop = TTop - Math.Max(OTop + obj.Height, TTop + (int)TSz.Height) + bmp.Height;
			}

			// Passing `Selected` as true gives a region or room the selection frame. The icon
			// still follows `obj.Selected`.
			DrawObject(G, obj, true, true);

			ShowBitmapSelf();
			G.Dispose();
		}
		/// <summary>
		/// The selection look comes from either the current or the previous selection state.
		/// </summary>
		private void DrawObject(Graphics G, CObjectWP obj, bool DrawTitles)
		{
			DrawObject(G, obj, DrawTitles, obj.Selected || obj.PrevSelected);
		}
		/// <summary>
		/// Regions and rooms fill their whole rectangle with their own back colour. The selection
		/// frame is two 1-pixel rectangles, the second inset by one, forming a 2-pixel border
		/// inside the bounds. The icon is centred, so a 16x16 icon in a 48x48 object sits at offset
		/// 16,16.
		/// </summary>
		private void DrawObject(Graphics G, CObjectWP obj, bool DrawTitles, bool Selected)
		{
			if (obj.Type == EObjectWPType.wptypeRegion || obj.Type == EObjectWPType.wptypeRoom)
			{
				Color c = Color.Empty;
				if (obj.Type == EObjectWPType.wptypeRoom)
					c = (obj as CObjectWPRoom).BackColor;
				else
					c = (obj as CObjectWPRegion).BackColor;

				Brush back = new SolidBrush(c);
				G.FillRectangle(back, obj.Left, obj.Top, obj.Width, obj.Height);
				back.Dispose();
			}
			if (Selected)
			{
				if (obj.Type == EObjectWPType.wptypeRoom || obj.Type == EObjectWPType.wptypeRegion)
				{
					G.DrawRectangle(SelectedPen1, obj.Left, obj.Top, obj.Width, obj.Height);
					G.DrawRectangle(SelectedPen1, obj.Left + 1, obj.Top + 1, obj.Width - 2, obj.Height - 2);
				}
			}

			Bitmap bmp = GetIconByType(obj, obj.Type, obj.Selected);
			int bmpw = 0, bmph = 0;
			lock (bmp)
			{
				bmph = bmp.Height;
				bmpw = bmp.Width;
			}
			CGraphic.DrawResourceImage(G, bmp, new Rectangle(obj.Left + (obj.Width - bmpw) / 2, obj.Top + (obj.Height - bmph) / 2, bmpw, bmph));

			// The title is measured with `m_MaxTitleWidth` as a wrap limit and centred under the
			// object. For Left 100, Width 40 and a text width of 60, TLeft is 100 + 20 - 30 = 90.
			if (DrawTitles)
			{
				SizeF TSz = G.MeasureString(obj.Name, m_TitleFnt, m_MaxTitleWidth, SFormat);
				TSz.Width = TSz.Width + 1;
				TSz.Height = TSz.Height + 1;
				int TLeft = obj.Left + obj.Width / 2 - (int)TSz.Width / 2;
				int TTop = obj.Top + obj.Height + 1;

				bool back = false;
				bool Placed = false;
				// Region and room titles are drawn grey. When the text fits with margin, it moves
				// inside the bottom edge and gets no backing. Otherwise it stays below the shape.
				if (obj.Type == EObjectWPType.wptypeRegion || obj.Type == EObjectWPType.wptypeRoom)
				{
					Placed = true;
					if (obj.Width > TSz.Width + 4 && obj.Height > TSz.Height + 10)
					{
						TTop = obj.Top + obj.Height - 1 - (int)TSz.Height;
						back = true;
					}
				}

				RectangleF TRect = new RectangleF(TLeft, TTop, (int)TSz.Width, (int)TSz.Height);
				// Text outside a shape gets a translucent backing (alpha 100) in the parent room's
				// colour, or the control background, so it stays readable over lines.
				if (!back)
				{
					CObjectWPRoom parentRoom = obj.ParentRoom;
					Color clrBacked = Color.Empty;
					if (parentRoom != null)
						clrBacked = parentRoom.BackColor;
					else
						clrBacked = this.c_Back;
					Brush B = new SolidBrush(Color.FromArgb(100, clrBacked));
					G.FillRectangle(B, TRect);
					B.Dispose();
				}
				if (!Placed)
					G.DrawString(obj.Name, m_TitleFnt, m_TitleFntBrush, TRect, SFormat);
				else
					G.DrawString(obj.Name, m_TitleFnt, Brushes.Gray, TRect, SFormat);
			}
		}
		/// <summary>
		/// Picks the pen by relation type, with grey for any other type. The selected line is drawn
		/// 2 pixels wide in the selection colour, using a pen created per segment.
		/// </summary>
		private void DrawRelationLine(Graphics G, CRelationLine ln)
		{
			Pen RelPen;
			switch (ln.Type)
			{
				case ERelationType.rtypeTCP:
					RelPen = PenLineTCP;
					break;
				case ERelationType.rtypeFXS:
					RelPen = PenLineFXS;
					break;
				case ERelationType.rtypeUSB:
					RelPen = PenLineUSB;
					break;
				case ERelationType.rtypeLogic:
					RelPen = PenLineLogic;
					break;
				case ERelationType.rtypeVirtual:
					RelPen = PenLineVirtual;
					break;
				default:
					RelPen = Pens.Gray;
					break;
			}

			Point prev, curr;
			// Each pair of neighbouring points forms one segment, so a line with fewer than two
			// points draws no segment.
			for (int i = 1; i < ln.Points.Count; i++)
			{
				prev = (Point)ln.Points[i - 1];
				curr = (Point)ln.Points[i];
				if (SelectedLine != ln)
				{
					G.DrawLine(RelPen, prev, curr);
				}
				else
				{
					Pen B = new Pen(c_SelectedObjectBorder, 2);
					G.DrawLine(B, prev, curr);
					B.Dispose();
				}
			}

			// The shared pen is widened only for the 3x3 endpoint squares centred on the first and
			// last points. It is reset to 1, the width all these pens were created with, so later
			// lines drawn with it stay thin.
			if (ln.Points.Count > 0)
			{
				RelPen.Width = 2;
				prev = (Point)ln.Points[0];
				curr = (Point)ln.Points[ln.Points.Count - 1];
				G.DrawRectangle(RelPen, prev.X - 1, prev.Y - 1, 3, 3);
				G.DrawRectangle(RelPen, curr.X - 1, curr.Y - 1, 3, 3);
				RelPen.Width = 1;
			}
			// Bend points, meaning every point except the two ends, are shown as filled circles of
			// radius `StaticWP.m_PointRadius`, only on the selected line.
			if (ln.Points.Count > 2 && SelectedLine == ln)
			{
				Brush B = new SolidBrush(c_SelectedObjectBorder);
				int j;
				for (j = 1; j < ln.Points.Count - 1; j++)
				{
					Point p = (Point)ln.Points[j];
					float PRad = StaticWP.m_PointRadius;
					G.FillEllipse(B, p.X - PRad, p.Y - PRad, PRad * 2, PRad * 2);
				}
				B.Dispose();
			}
		}

		/// <summary>
		/// Copies the clip area from the bitmap, shifted by the scroll offsets plus one pixel.
		/// Painting covers any XOR overlays, so their flags are cleared; otherwise a later clear
		/// would XOR them back onto the screen.
		/// </summary>
		private void pBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			SetRenderingForGraphics(e.Graphics);
			e.Graphics.DrawImage(bmp, e.ClipRectangle, offsX + e.ClipRectangle.Left + 1, offsY + e.ClipRectangle.Top + 1, e.ClipRectangle.Width, e.ClipRectangle.Height, GraphicsUnit.Pixel);

			ReversFrameDrawn = false;
			MovingFrameDrawn = false;
			TransferDrawn = false;
			TransferSelectedDrawn = false;
			RegionFrameDrawn = false;
			RegionResizingFrameDrawn = false;
			MovingPointDrawn = false;
			LineNewIntervalDrawn = false;
			LineTransferResultDrawn = false;
			cbLevel.Refresh();

			if (this.DesignMode)
				e.Graphics.FillRectangle(Brushes.White, pBox.ClientRectangle);
		}

		/// <summary>
		/// `Invalidate` followed by `Update` paints right away instead of waiting for the message
		/// queue.
		/// </summary>
		private void ShowBitmapSelf()
		{
			this.pBox.Invalidate();
			this.pBox.Update();
		}

		/// <summary>
		/// The thread suspends itself. Each time it is resumed, it marshals one repaint to the UI
		/// thread and suspends again, looping without end.
		/// </summary>
		private void UpdateScreenThreadFunc()
		{
			while (true)
			{
				System.Threading.Thread.CurrentThread.Suspend();
				this.Invoke(new MethodInvoker(ShowBitmapSelf));
			}
		}


		/// <summary>
		/// Selects the combo entry equal to a `CObjectString` built from the current level;
		/// `IndexOf` gives -1 when none matches. Server objects appear on every level. A line that
		/// touches a server is kept when its other end is on this level. Any other line needs both
		/// ends on this level.
		/// </summary>
		private void RefreshLevel()
		{
			CObjectString COS = new CObjectString(m_CurrentLevel, "");
			int n = cbLevel.Properties.Items.IndexOf(COS);
			this.cbLevel.SelectedIndex = n;
			this.cbLevel.Refresh();
			m_LevelObjectList.Clear();
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				CObjectWP O = (CObjectWP)m_Script.ObjectList[i];
				if (O.Level == m_CurrentLevel || O.Type == EObjectWPType.wptypeServer)
					m_LevelObjectList.Add(O);
			}
			m_LevelLineList.Clear();
			for (int i = 0; i < m_Script.LineList.Count; i++)
			{
				CRelationLine CRL = (CRelationLine)m_Script.LineList[i];
				if (CRL.Object1.Type == EObjectWPType.wptypeServer)
				{
					if (CRL.Object2.Level != m_CurrentLevel)
						continue;
				}
				else
					if (CRL.Object2.Type == EObjectWPType.wptypeServer)
					{
						if (CRL.Object1.Level != m_CurrentLevel)
							continue;
					}
					else
						if (CRL.Object1.Level != m_CurrentLevel || CRL.Object2.Level != m_CurrentLevel)
							continue;
				m_LevelLineList.Add(CRL);
			}
		}

		/// <summary>
		/// With `m_ApiRevers`, lines go through `DrawReversible` at width 1; otherwise through
		/// `ControlPaint`. The colour passed must match the chosen path, as prepared in
		/// `CreateGDIObjects`.
		/// </summary>
		private void gDrawReversLine(Point pt1, Point pt2, Color color)
		{
			if (m_ApiRevers)
				DrawReversible.DrawLine(pt1, pt2, 1, color);
			else
				ControlPaint.DrawReversibleLine(pt1, pt2, color);
		}

		/// <summary>
		/// Frames always use `ControlPaint`, whatever `m_ApiRevers` says.
		/// </summary>
		private void gDrawReversFrame(Rectangle R, Color color, FrameStyle style)
		{
			ControlPaint.DrawReversibleFrame(R, color, style);
		}

		/// <summary>
		/// Each overlay is cleared only when its flag says it is on screen.
		/// </summary>
		private void ClearReversAll()
		{
			if (ReversFrameDrawn)
				ClearReversibleFrame();
			if (MovingFrameDrawn)
				ClearMovingFrame();
			if (TransferDrawn)
				ClearTransfer();
			if (TransferSelectedDrawn)
				ClearTransferSelected();
			if (RegionFrameDrawn)
				ClearRegionFrame();
			if (MovingPointDrawn)
				ClearMovingPointFrame();
			if (RegionResizingFrameDrawn)
				ClearRegionResizingFrame();
			if (LineTransferResultDrawn)
				ClearTransferSelectedLine();
			if (LineNewIntervalDrawn)
				ClearNewLineIntervalFrame();
			this.cbLevel.Refresh();
		}

		/// <summary>
		/// Moves segment endpoints that lie outside `R1` onto its edges along the line y = kx + b.
		/// For P1 (0,0), P2 (10,20) and Left 5, k is 2 and b is 0, so P1 becomes (5,10). X edges
		/// are checked before Y edges, each using the updated point.
		/// </summary>
		private void UpdateLinePoint(ref Point P1, ref Point P2, Rectangle R1)
		{
			if (P2.X != P1.X)
			{
				float k = (float)(P2.Y - P1.Y) / (P2.X - P1.X);
				float b = (float)P1.Y - (float)k * P1.X;
				// p1.x
				if (P1.X < R1.Left)
				{
					float _y = k * R1.Left + b;
					P1.X = R1.Left;
					P1.Y = (int)Math.Round(_y, 0);
				}
				// p1.y
				if (P1.Y < R1.Top)
				{
					float _x = ((float)R1.Top - b) / k;
					P1.X = (int)Math.Round(_x, 0);
					P1.Y = R1.Top;
				}
				// p1.x
				if (P1.X > R1.Right)
				{
					float _y = k * R1.Right + b;
					P1.X = R1.Right;
					P1.Y = (int)Math.Round(_y, 0);
				}
				// p1.y
				if (P1.Y > R1.Bottom)
				{
					float _x = ((float)R1.Bottom - b) / k;
					P1.X = (int)Math.Round(_x, 0);
					P1.Y = R1.Bottom;
				}

				// p2.x
				if (P2.X < R1.Left)
				{
					float _y = k * R1.Left + b;
					P2.X = R1.Left;
					P2.Y = (int)Math.Round(_y, 0);
				}
				// p2.y
				if (P2.Y < R1.Top)
				{
					float _x = ((float)R1.Top - b) / k;
					P2.X = (int)Math.Round(_x, 0);
					P2.Y = R1.Top;
				}
				// p2.x
				if (P2.X > R1.Right)
				{
					float _y = k * R1.Right + b;
					P2.X = R1.Right;
					P2.Y = (int)Math.Round(_y, 0);
				}
				// p2.y
				if (P2.Y > R1.Bottom)
				{
					float _x = ((float)R1.Bottom - b) / k;
					P2.X = (int)Math.Round(_x, 0);
					P2.Y = R1.Bottom;
				}
			}
			else
			{
				// A vertical segment keeps its X, and only its Y values are clamped to the
				// rectangle.
				if (P1.Y < R1.Top) P1.Y = R1.Top;
				if (P1.Y > R1.Bottom) P1.Y = R1.Bottom;
				if (P2.Y < R1.Top) P2.Y = R1.Top;
				if (P2.Y > R1.Bottom) P2.Y = R1.Bottom;
			}
		}
	}
}
