/*
 * Renders the script diagram: comment regions, transfer lines with arrowheads and titles, and
 * object boxes with icons and captions. The drawing target is either a window-sized back buffer
 * (m_BackBmp) or a caller's Graphics holding the whole field. CreateGDIObjects builds the shared
 * pens, brushes, fonts and bitmap that every drawing method uses, and DisposeGDIObjects releases
 * them. ShiftToZero moves all objects so the diagram's extent starts at 0,0, optionally snaps them
 * to a 10-pixel grid, and recomputes m_FieldRect and m_WindowRect. RedrawWindow and RedrawFull
 * then call internal_RedrawObjects, which draws in a fixed back-to-front order. In window mode,
 * each coordinate has offsX/offsY subtracted; in full mode, absolute coordinates are used.
 */
#region
using lanvaria;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using lanvaria.Objects;
using System.Linq;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;
using lanvaria.Service;

#endregion


namespace galriTra.Management.ScriptRedactors
{
	public partial class ScriptRedactor : UserControl, IRedactorProperties, IClientKeyDown, IgalriTraKeyUp
	{
		#region Графические объекты, цвета и прочее

		private void CreateGDIObjects()
		{
			// Confines the mouse pointer to the rectangle CGraphic reports as the screen bounds.
			Cursor.Clip = CGraphic.ScreenBounds;
            pf = PixelFormat.Format32bppRgb;
			m_FieldRect = new Rectangle(0, 0, MaxX, MaxY);

			int Width, Height;
			Rectangle rect = pBox.ClientRectangle;
			// Bitmap rejects a zero size, so a collapsed picture box still gets a 1x1 back buffer.
			Width  = Math.Max(rect.Width, 1);
			Height = Math.Max(pBox.ClientRectangle.Height, 1);
            m_BackBmp = new Bitmap(Width, Height, pf);

			// Caption backgrounds use the field colour at alpha 200, so lines under a caption show
			// through faintly.
			c_UnderText = Color.FromArgb(200, c_Back);

			BackBrush = new SolidBrush(c_Back);
			// The gradient spans exactly one object box; internal_DrawObject shifts its transform
			// to each box's position and back.
			BackObjectBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
				new Rectangle(0, 0, m_ObjectSizeX, m_ObjectSizeY), c_BackObj1, c_BackObj2,
				System.Drawing.Drawing2D.LinearGradientMode.Vertical
			);
			BackTextBrush   = new SolidBrush(c_UnderText);
			SignBackBrush   = new SolidBrush(c_LineSignBack);
			m_TitleFntBrush = new SolidBrush(c_TitleFont);
			m_LineSignFntBrush = new SolidBrush(c_LineSignFont);

			LineDefaultPen      = new Pen(c_LineDefault,      1);
			LineTruePen         = new Pen(c_LineTrue,         1);
			LineFalsePen        = new Pen(c_LineFalse,        1);
			LineNormalPen       = new Pen(c_LineNormal, 1);
			LineMenuPen = new Pen(c_LineMenu, 1);
			BorderPen           = new Pen(c_ObjectBorder,     1);
			LineSignBorderPen   = new Pen(c_LineSignBorder,   1);
			SelectedPen         = new Pen(c_SelectedObjectBorder, 3);
			TempPen = new Pen(Color.LightGreen, 1);

			m_TitleFnt = CGraphic.GetFont(8);
			m_LineSignFnt = CGraphic.GetFont(7);

			SFormat             = new StringFormat();
			SFormat.Alignment   = StringAlignment.Center;
		}

		private void DisposeGDIObjects()
		{
            // Each object is null-checked, so this can run even if CreateGDIObjects never
            // finished; the fields still hold the disposed objects afterwards.
            if (m_BackBmp != null)      m_BackBmp.Dispose();

			if (TextureSelection != null) TextureSelection.Dispose();
			if (BackBrush != null) BackBrush.Dispose();
			if (BackTextBrush != null) BackTextBrush.Dispose();
			if (BackObjectBrush != null) BackObjectBrush.Dispose();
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
			if (TempPen != null) TempPen.Dispose();

			if (m_TitleFnt != null) m_TitleFnt.Dispose();
			if (m_LineSignFnt != null) m_LineSignFnt.Dispose();
		}

		private void SetRenderingForGraphics(Graphics g)
		{
			g.TextRenderingHint = CGraphic.TextRenderingHint;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.TextContrast = 7;
		}

		private void SchemeBox_Paint(object sender, PaintEventArgs e)
		{
			var bmp = XmlResource.GetImageByName("ICONS_hand1616");
			int cx = 0;
			int cy = 0;
			// The size is read under a lock on the shared resource bitmap, the same way
			// internal_DrawObject reads icon sizes.
			lock (bmp)
			{
				cy = bmp.Height;
				cx = bmp.Width;
			}
			// Draws the icon at its natural size in the top-left corner of the control.
			CGraphic.DrawResourceImage(e.Graphics, bmp,
				new Rectangle(0, 0, cx, cy));
		}

		#endregion


		#region Прорисовка схемы


		/// <summary>
		/// Bounds include margins for captions: for Left 100, Width 32, m_MaxTitleWidth 120, the
		/// right extent is max(116+60-10, 132+20) = 166 and the left is min(116-60+10, 100-20) =
		/// 66.
		/// </summary>
		private void ShiftToZero()
		{
			// сдвигаем так, чтобы все было видно
			RealMinX = int.MaxValue;
			RealMinY = int.MaxValue;
			RealMaxX = int.MinValue;
			RealMaxY = int.MinValue;

			bool needShift = false;

			int x;
			for (int i = 0; i < m_ScriptH.ObjectList.Count; i++)
			{
				CObject o = (CObject)m_ScriptH.ObjectList[i];
				x = Math.Max(o.Left + o.Width/2 + m_MaxTitleWidth/2 - 10, o.Left + o.Width + 20);
				if (RealMaxX < x)
					RealMaxX = x;
				x = Math.Min(o.Left + o.Width/2 - m_MaxTitleWidth/2 + 10, o.Left - 20);
				if (RealMinX > x)
					RealMinX = x;

				x = o.Top + o.Height + 30;
				if (RealMaxY < x)
					RealMaxY = x;
				x = o.Top - 20;
				if (RealMinY > x)
					RealMinY = x;
			}

			// Any nonzero minimum, positive or negative, moves every object, so the leftmost and
			// topmost extents land on 0.
			if (RealMinX != 0 || RealMinY != 0)
			{
				for (int i = 0; i < m_ScriptH.ObjectList.Count; i++)
				{
					CObject o = (CObject)m_ScriptH.ObjectList[i];
					if (RealMinX != 0)
						o.Left -= RealMinX;
					if (RealMinY != 0)
						o.Top -= RealMinY;
				}
				needShift = true;
				if (RealMinX != 0)
				{
					RealMaxX -= RealMinX;
					RealMinX = 0;
				}
				if (RealMinY != 0)
				{
					RealMaxY -= RealMinY;
					RealMinY = 0;
				}
			}
			// Both minima end at 0 whether or not a shift happened, so the field rectangle always
			// starts at the origin.
			RealMinY = 0;
			RealMinX = 0;

			if (ArrangeIcons)
			{
				// приводим объекты к сетке
				for (int i = 0; i < m_ScriptH.ObjectList.Count; i++)
				{
					CObject o = (CObject)m_ScriptH.ObjectList[i];
					int x_, y_;
					x_ = o.Left;
					y_ = o.Top;
					// Snaps to the nearest multiple of 10 with Math.Round's banker's rounding: 37
					// becomes 40, and 25 (2.5) becomes 20.
					o.Left = (int)Math.Round(o.Left / (float)(10)) * 10;
					o.Top = (int)Math.Round(o.Top / (float)(10)) * 10;
					if ((x_ != o.Left) || (y_ != o.Top))
						needShift = true;
				}
			}

			// Line routes hold absolute points, so they must be recomputed whenever any object
			// moved or snapped.
			if (needShift)
			{
				for (int i = 0; i < m_ScriptH.LineList.Count; i++)
				{
					CTransferLine line = (CTransferLine)m_ScriptH.LineList[i];
					MoveTransferLine(ref line);
				}
			}

			if ((m_WasMoved) && (!m_IsMoving))
				UpdateTransferLines();

			// The field is at least large enough to contain the visible window at the current
			// scroll offset, even when the diagram is smaller.
			m_FieldRect = new Rectangle(RealMinX, RealMinY,
										Math.Max(RealMaxX, offsX + pBox.Width) - RealMinX,
										Math.Max(RealMaxY, offsY + pBox.Height) - RealMinY);
			m_WindowRect = new Rectangle(offsX, offsY, pBox.Width, pBox.Height);

		}

		/// <summary>
		/// Disposes the Graphics it is given, so the caller must not use it afterwards.
		/// </summary>
		private void RedrawFull(Graphics g)
		{
			if (m_ScriptH == null) return;

			g.FillRectangle(BackBrush, 0, 0, m_FieldRect.Width, m_FieldRect.Height);
			// Translating by the field origin lets every draw call use absolute diagram
			// coordinates.
			g.TranslateTransform(-m_FieldRect.Left, -m_FieldRect.Top);

			SetRenderingForGraphics(g);

			internal_RedrawObjects(g, true);

			g.Dispose();
		}

		private void RedrawWindow()
		{
			if (m_ScriptH == null) return;

			var rect = pBox.ClientRectangle;

			var prev_FieldMaxY = m_FieldRect.Bottom;
			var prev_FieldMaxX = m_FieldRect.Right;

			// The field only grows here; it never shrinks to fit, so scrolling past the content
			// enlarges it.
			int FieldMaxX = Math.Max(prev_FieldMaxX, offsX + rect.Width);
			int FieldMaxY = Math.Max(prev_FieldMaxY, offsY + rect.Height);

			ScrollH.Minimum = m_FieldRect.Left;
			ScrollH.Maximum = FieldMaxX;
			// LargeChange is the visible size minus 10, in scroll units: a 410-pixel-wide view
			// with m_ScrollPixel 10 gives 40.
			ScrollH.LargeChange = Math.Max(0, (rect.Width - 10)/m_ScrollPixel);

			ScrollV.Minimum = m_FieldRect.Top;
			ScrollV.Maximum = FieldMaxY;
			ScrollV.LargeChange = Math.Max(0, (rect.Height - 10)/m_ScrollPixel);

			// толщина меняется только меняется в большую сторону
			m_FieldRect = new Rectangle(m_FieldRect.Left, m_FieldRect.Top, FieldMaxX - m_FieldRect.Left, FieldMaxY - m_FieldRect.Top);
			m_WindowRect = new Rectangle(offsX, offsY, pBox.Width, pBox.Height);


			Graphics g = Graphics.FromImage(m_BackBmp);

			g.FillRectangle(BackBrush, 0, 0, m_BackBmp.Width, m_BackBmp.Height);

			SetRenderingForGraphics(g);


			// Draws only what intersects m_WindowRect, shifted by offsX/offsY, into the
			// window-sized back buffer.
			internal_RedrawObjects(g, false);

			g.Dispose();

		}

		/// <summary>
		/// Drawing order is comment regions, then lines, then line titles, then shared group
		/// descriptions, then ordinary objects, so objects stay on top of lines.
		/// </summary>
		private void internal_RedrawObjects(Graphics G, bool fullsize)
		{
			// объекты "комментарий"
			int i;
			CObjectH obj;
			for (i = 0; i < m_ScriptH.ObjectList.Count; i++)
			{
				obj = (CObjectH)m_ScriptH.ObjectList[i];
				// Stops at the first non-comment object, so only comments at the start of
				// ObjectList are drawn in this pass.
				if (obj.TypeH != EObjectH.Comment)
					break;
				Rectangle rect = new Rectangle(obj.Left, obj.Top, obj.Width, obj.Height);
				if (fullsize || rect.IntersectsWith(m_WindowRect))
					DrawObject(G, obj, true, fullsize);
			}
			Hashtable hashObjectsGroups = new Hashtable();
			ArrayList objectsGroupsList = new ArrayList();
			Hashtable dynamicTitleGroups = new Hashtable();
			for (int j = 0; j < m_ScriptH.LineList.Count; j++)
			{
				CTransferLine ln = (CTransferLine)m_ScriptH.LineList[j];
				// Culling uses the box spanned by the first and last points only, so bends outside
				// that box do not count.
				Point startPoint = (Point)ln.Points[0];
				Point endPoint = (Point)ln.Points[ln.Points.Count - 1];
				Rectangle rect = new Rectangle(
						Math.Min(startPoint.X, endPoint.X),
						Math.Min(startPoint.Y, endPoint.Y),
						Math.Abs(endPoint.X - startPoint.X),
						Math.Abs(endPoint.Y - startPoint.Y)
					);

				if (fullsize || rect.IntersectsWith(m_WindowRect))
				{
					internal_DrawTransferLine(G, ln, fullsize);

					// объединение линий по переходам
					if (ln.Title != "")
					{
						int firstObjectX = ln.object1.Left;
						int secondObjectX = ln.object2.Left;
						int firstObjectY = ln.object1.Top;
						int secondObjectY = ln.object2.Top;
						// Titled lines are grouped by the positions of their two end objects;
						// lines between the same pair of positions share one key.
						string hashCode = String.Format("{0};{1};{2};{3}",
							firstObjectX, firstObjectY, secondObjectX, secondObjectY);
						ArrayList transferLines = hashObjectsGroups[hashCode] as ArrayList;
						if (transferLines == null)
						{
							transferLines = new ArrayList();
							hashObjectsGroups[hashCode] = transferLines;
						}
						else
						{
							// From the second line with a key onward, the key is recorded, and
							// titles for that group are drawn together later instead of one by
							// one.
							objectsGroupsList.Add(hashCode);
							dynamicTitleGroups[hashCode] = true;
						}
						transferLines.Add(ln);
					}
				}
			}
			// заголовки блоков переходов вычисляются только после того, как отрисованы все переходы,
			// чтобы можно было определить есть ли переходы под блоком
			for (int j = 0; j < m_ScriptH.LineList.Count; j++)
			{
				CTransferLine ln = (CTransferLine)m_ScriptH.LineList[j];
				Point startPoint = (Point)ln.Points[0];
				Point endPoint = (Point)ln.Points[ln.Points.Count - 1];
				Rectangle rect = new Rectangle(
						Math.Min(startPoint.X, endPoint.X),
						Math.Min(startPoint.Y, endPoint.Y),
						Math.Abs(endPoint.X - startPoint.X),
						Math.Abs(endPoint.Y - startPoint.Y)
					);

				if (fullsize || rect.IntersectsWith(m_WindowRect))
				{
					// объединение линий по переходам
					if (ln.Title != "")
					{
						int firstObjectX = ln.object1.Left;
						int secondObjectX = ln.object2.Left;
						int firstObjectY = ln.object1.Top;
						int secondObjectY = ln.object2.Top;
						string hashCode = String.Format("{0};{1};{2};{3}",
							firstObjectX, firstObjectY, secondObjectX, secondObjectY);
						// Only lines whose key never repeated get their own title here.
						if (!dynamicTitleGroups.Contains(hashCode))
						{
							internal_DrawTransferTitle(G, ln, fullsize);
						}
					}
				}
			}

			for (int i1 = 0; i1 < objectsGroupsList.Count; i1++)
			{
				string hashCode = (string)objectsGroupsList[i1];
				ArrayList transferLines = hashObjectsGroups[hashCode] as ArrayList;
				internal_DrawCommonTransferDescription(G, transferLines, fullsize);
			}

			// обычные объекты
			for (i = 0; i < m_ScriptH.ObjectList.Count; i++)
			{
				obj = (CObjectH)m_ScriptH.ObjectList[i];
				if (obj.TypeH != EObjectH.Comment)
				{
					Rectangle rect = new Rectangle(
						obj.Left + ((obj.Width - m_MaxTitleWidth) / 2),
						obj.Top, m_MaxTitleWidth, obj.Height + 50);
					if (fullsize || rect.IntersectsWith(m_WindowRect))
						DrawObject(G, obj, true, fullsize);
				}
			}

		}

		/// <summary>
		/// Converts the window-relative drop point to field coordinates, keeps the box and its
		/// caption inside the field, and draws a selected preview into the back buffer.
		/// </summary>
		private void DrawNewObject(int obj, string name, ref int X, ref int Y)
		{
			Graphics g = Graphics.FromImage(m_BackBmp);
			SetRenderingForGraphics(g);
			X = offsX + X - 2;
			Y = offsY + Y - 2;

			SizeF sz = g.MeasureString(name, m_TitleFnt, m_MaxTitleWidth, SFormat);
			sz.Width += 1;
			sz.Height += 1;
			int X1 = X + m_ObjectSizeX / 2 - (int)sz.Width / 2;
			int Y1 = Y + m_ObjectSizeY + 2;

			// Pushes the object right when the box or its caption would start left of 0.
			if (Math.Min(X, X1) < 0)
			{
				X = X - Math.Min(X, X1);
				X1 -= Math.Min(X, X1);
			}
			if (Y < 1)
			{
				Y1 = Y1 - Y + 1;
				Y = Y - Y + 1;
			}
			// Pulls the object back when the box or its caption would pass the field's right or
			// bottom edge.
			if (Math.Max(X + m_ObjectSizeX, (float)(X1 + sz.Width)) > m_FieldRect.Right)
			{
				X = X - Math.Max(X + m_ObjectSizeX, X1 + (int)sz.Width) + m_FieldRect.Right;
				X1 = X1 - Math.Max(X + m_ObjectSizeX, X1 + (int)sz.Width) + m_FieldRect.Right;
			}
			if (Math.Max(Y + m_ObjectSizeY, (float)(Y1 + sz.Height)) > m_FieldRect.Bottom)
			{
				Y = Y - Math.Max(Y + m_ObjectSizeY, Y1 + (int)sz.Height) + m_FieldRect.Bottom;
				Y1 = Y1 - Math.Max(Y + m_ObjectSizeY, Y1 + (int)sz.Height) + m_FieldRect.Bottom;
			}

			if (ArrangeIcons)
			{
				X = (int)Math.Round(X / (float)(10)) * 10;
				Y = (int)Math.Round(Y / (float)(10)) * 10;
				// After snapping, the caption position is recomputed from the snapped point.
				X1 = X + m_ObjectSizeX / 2 - (int)sz.Width / 2;
				Y1 = Y + m_ObjectSizeY + 2;
			}

			// Draws with a caption and the selection frame, in window mode, so offsX/offsY are
			// subtracted again.
			internal_DrawObject(g, obj, X, Y, true, name, true, false);
			SmartInvalidate();
			g.Dispose();
		}

		private void DrawObject(Graphics G, CObject obj, bool DrawTitles, bool fullsize)
		{
			if (((CObjectH)obj).TypeH == EObjectH.Comment)
			{
				// A comment is drawn as a coloured region and is framed as selected if it is
				// either Selected or PrevSelected.
				internal_DrawRegion(G, (CObjectH)obj, obj.Selected || obj.PrevSelected, fullsize);
				return;
			}
			internal_DrawObject(G, obj.Type2, obj.Left, obj.Top, DrawTitles, obj.Name,
				obj.Selected || obj.PrevSelected, fullsize);
		}

		private Brush GetBackObjectBrushByType(int objType)
		{
			// Brushes are cached per object type in m_BackObjectBrushes, so each type's colour is
			// resolved by reflection only once.
			Brush brush = m_BackObjectBrushes[objType] as Brush;
			if (brush == null)
			{
				Color color = Color.White;
				CObject obj = CScriptHandle.static_GetObjectByType(objType);
				if (obj != null)
				{
					Type objInstance = obj.GetType();
					object[] attributes = objInstance.GetCustomAttributes(typeof(ScriptObjectTypes), true);
					if (attributes.Length > 0)
					{
						ScriptObjectTypes soTypes = attributes[0] as ScriptObjectTypes;
						// ColorCode is packed 0xRRGGBB: 16711680 gives red 255, green 0, blue 0; a
						// type without the attribute stays white.
						color = Color.FromArgb(
							soTypes.ColorCode / (256 * 256) % 256,
							soTypes.ColorCode / 256 % 256,
							soTypes.ColorCode % 256);
					}
				}
				brush = new SolidBrush(color);
				m_BackObjectBrushes[objType] = brush;
			}
			return brush;
		}

		private void internal_DrawObject(Graphics G, int objType, int left, int top,
			bool DrawTitles, string Title, bool Selected, bool fullsize)
		{
			Brush brush = GetBackObjectBrushByType(objType);
			// фон объекта
			if (fullsize)
			{
				// The gradient brush is shifted and then shifted back by the same amount, leaving
				// its transform unchanged; the box itself is filled with the per-type brush.
				BackObjectBrush.TranslateTransform(left, top, System.Drawing.Drawing2D.MatrixOrder.Append);

				G.FillRectangle(brush, left, top, m_ObjectSizeX, m_ObjectSizeY);

				BackObjectBrush.TranslateTransform(-left, -top, System.Drawing.Drawing2D.MatrixOrder.Append);
			}
			else
			{
				BackObjectBrush.TranslateTransform(left - offsX, top - offsY, System.Drawing.Drawing2D.MatrixOrder.Append);

				G.FillRectangle(brush,
					left - offsX, top - offsY, m_ObjectSizeX, m_ObjectSizeY);

				BackObjectBrush.TranslateTransform(-left + offsX, -top + offsY, System.Drawing.Drawing2D.MatrixOrder.Append);
			}

			if (Selected)
			{
				// The 3-pixel selection pen is drawn inset by one pixel so it stays mostly within
				// the box.
				Rectangle rect = new Rectangle(left + 1, top + 1, m_ObjectSizeX - 2, m_ObjectSizeY - 2);
				if (!fullsize)
					rect.Offset(-offsX, -offsY);
				G.DrawRectangle(SelectedPen, rect);
			}
			else
			{
				Rectangle rect = new Rectangle(left, top, m_ObjectSizeX, m_ObjectSizeY);
				if (!fullsize)
					rect.Offset(-offsX, -offsY);
				G.DrawRectangle(BorderPen, rect);
			}

			// иконка объекта
			Bitmap icn = null;
			icn = GetIconByType((EObjectH)objType);
			int W = 0;
			int H = 0;
			lock (icn)
			{
				H = icn.Height;
				W = icn.Width;
			}
			// Centres the icon in the box: a 16-pixel icon in a 40-pixel box is placed 12 pixels
			// in.
			Rectangle iconRect = new Rectangle(left + (m_ObjectSizeX - W) / 2,
				top + (m_ObjectSizeY - H) / 2, W, H);
			if (!fullsize)
				iconRect.Offset(-offsX, -offsY);
			CGraphic.DrawResourceImage(G, icn, iconRect);

			// подпись объекта
			if (DrawTitles)
			{
				// The caption wraps at m_MaxTitleWidth, is centred under the box one pixel below
				// it, and sits on a translucent background.
				SizeF size = G.MeasureString(Title, m_TitleFnt, m_MaxTitleWidth, SFormat);
				size.Width += 1;
				size.Height += 1;
				Point DrawText = new Point(left + m_ObjectSizeX / 2 - (int)size.Width / 2,
				                    top + m_ObjectSizeY + 1);
				if (!fullsize)
					DrawText.Offset(-offsX, -offsY);

				RectangleF rectT = new RectangleF(DrawText, size);
				G.FillRectangle(BackTextBrush, rectT);
				G.DrawString(Title, m_TitleFnt, m_TitleFntBrush, rectT, SFormat);
			}
		}

		private void internal_DrawRegion(Graphics G, CObjectH obj, bool Selected, bool fullsize)
		{
			CObjectH_Comment com = obj as CObjectH_Comment;

			Rectangle rect = new Rectangle(obj.Left, obj.Top, obj.Width, obj.Height);
			if (!fullsize)
				rect.Offset(-offsX, -offsY);

			// Fill and border brushes are made per call from the comment's own colours and are
			// disposed right away.
			Brush brush = new SolidBrush(com.BackColor.Colour);
			G.FillRectangle(brush, rect);
			brush.Dispose();

			if (Selected)
			{
				rect = new Rectangle(obj.Left + 1, obj.Top + 1, obj.Width - 2, obj.Height - 2);
				if (!fullsize)
					rect.Offset(-offsX, -offsY);
				G.DrawRectangle(SelectedPen, rect);
			}
			else
			{
				// An unselected region gets a border 0.2 darker than its fill colour.
				Pen pen = new Pen(CGraphic.GetDarkerColor(com.BackColor.Colour, .2));
				G.DrawRectangle(pen, rect);
				pen.Dispose();
			}

			// Text is inset 4 pixels from the border and drawn from the top-left.
			rect.Inflate(-4, -4);
			brush = new SolidBrush(com.ForeColor.Colour);
			G.DrawString(com.Text, m_TitleFnt, brush, rect, ClientStatic.SF_NearNear);
			brush.Dispose();
		}

		private void internal_DrawTransferLine(Graphics G, CTransferLine ln, bool fullsize)
		{
			// линия
			Point pt1, pt2;
			Pen pen;
			// The pen colour follows the line's sense; unknown values fall back to the default
			// pen.
			switch (ln.Sense)
			{
				case ETransferLineSense.NoCondition: pen = LineDefaultPen; break;
				case ETransferLineSense.False: pen = LineFalsePen; break;
				case ETransferLineSense.Menu: pen = LineMenuPen; break;
				case ETransferLineSense.Normal: pen = LineNormalPen; break;
				case ETransferLineSense.True: pen = LineTruePen; break;
				default: pen = LineDefaultPen; break;
			}
			for (int i = 1; i < ln.Points.Count; i++)
			{
				pt1 = (Point)ln.Points[i - 1];
				pt2 = (Point)ln.Points[i];
				if (!fullsize)
				{
					pt1.Offset(-offsX, -offsY);
					pt2.Offset(-offsX, -offsY);
				}
				G.DrawLine(pen, pt1, pt2);
			}

			if (ln.Points.Count > 0)
			{
				// The shared pen is widened for the end markers and set back to width 1 below,
				// since other lines reuse it.
				pen.Width = 2;

				#region Рисуем треугольник
				pt1 = (Point)ln.Points[0];
				// With a single point, both indices fall on the same point.
				pt2 = (Point)ln.Points[Math.Min(1, ln.Points.Count - 1)];
				if (!fullsize)
				{
					pt1.Offset(-offsX, -offsY);
					pt2.Offset(-offsX, -offsY);
				}

				// квадратик у источника линии
				G.DrawRectangle(pen, pt1.X - 1, pt1.Y - 1, 3, 3);

				// треугольник на приемнике линии
				pt1 = (Point)ln.Points[Math.Max(0, ln.Points.Count - 2)];
				pt2 = (Point)ln.Points[ln.Points.Count - 1];
				if (!fullsize)
				{
					pt1.Offset(-offsX, -offsY);
					pt2.Offset(-offsX, -offsY);
				}
				int sX = 0;
				int sY = 0;
				int sX2 = 0;
				int sY2 = 0;

				// Угол поворота
				double AngleRotation = 0.0;
				int TempX = 0;
				int TempY = 0;
				// For a vertical end, the base sits 3 pixels back: from (50,10) to (50,40) gives
				// the triangle (50,40), (51,37), (49,37).
				if (pt1.X == pt2.X)
				{
					sX = pt2.X + 1;
					sY = pt2.Y - 3 * Math.Sign(pt2.Y - pt1.Y);
					sX2 = pt2.X - 1;
					sY2 = pt2.Y - 3 * Math.Sign(pt2.Y - pt1.Y);
				}
				else if (pt1.Y == pt2.Y)
				{
					sX = pt2.X - 3 * Math.Sign(pt2.X - pt1.X);
					sY = pt2.Y - 1;
					sX2 = pt2.X - 3 * Math.Sign(pt2.X - pt1.X);
					sY2 = pt2.Y + 1;
				}
				else
				{
					// A diagonal end is drawn in a frame rotated by the segment's slope around the
					// tip; Atan lies within ±90°, so the sign of the x difference sets which way
					// the head points.
					float fk = (float)(pt2.Y - pt1.Y) / (pt2.X - pt1.X);
					AngleRotation = Math.Atan(fk);
					AngleRotation = AngleRotation * 180 / Math.PI;

					G.TranslateTransform(pt2.X, pt2.Y);
					G.RotateTransform((float)AngleRotation);
					TempX = pt2.X;
					TempY = pt2.Y;
					pt2.X = 0;
					pt2.Y = 0;
					sX = pt2.X - 3 * Math.Sign(TempX - pt1.X);
					sY = pt2.Y - 1;
					sX2 = pt2.X - 3 * Math.Sign(TempX - pt1.X);
					sY2 = pt2.Y + 1;
				}
				Point[] tr = new Point[3];
				tr[0] = new Point(pt2.X, pt2.Y);
				tr[1] = new Point(sX, sY);
				tr[2] = new Point(sX2, sY2);
				G.DrawPolygon(pen, tr);

				pen.Width = 1;
				// The rotation is undone in reverse order. A diagonal always has a nonzero slope,
				// so this runs exactly when a rotation was applied.
				if (AngleRotation != 0.0)
				{

					G.RotateTransform((float)(-AngleRotation));
					G.TranslateTransform(-TempX, -TempY);
				}
				#endregion
			}
		}

		private void internal_DrawTransferTitle(Graphics G, CTransferLine ln, bool fullsize)
		{
			#region Подпись к переходу
			if (ln.Points.Count <= 0) return;

			if (ln.Title != null && ln.Title != "")
			{
				Point start = (Point)ln.Points[0];
				Point end = (Point)ln.Points[ln.Points.Count - 1];
				if (!fullsize)
				{
					start.Offset(-offsX, -offsY);
					end.Offset(-offsX, -offsY);
				}
				Point p0, p1;
				// Four-point routes put the caption at the midpoint of the middle segment; other
				// routes use the midpoint between the ends.
				if (ln.Points.Count == 4)
				{
					p0 = (Point)ln.Points[1];
					p1 = (Point)ln.Points[2];
					if (!fullsize)
					{
						p0.Offset(-offsX, -offsY);
						p1.Offset(-offsX, -offsY);
					}
				}
				else
				{
					p0 = start;
					p1 = end;
				}
				int w = Math.Abs(start.X - end.X) - 10;
				int h = Math.Abs(start.Y - end.Y) - 10;
				SizeF sz = G.MeasureString(ln.Title, m_LineSignFnt, 100, SFormat);
				Size size = new Size((int)sz.Width + 1, (int)sz.Height + 1);
				// The caption is drawn only if the line is long enough. For a line from (0,0) to
				// (30,200), w is 20 and h is 190, so a 40x14 caption fits through the h >= w
				// branch.
				if ((w > size.Width) || (h > size.Height && h >= w) ||
					(h - 20 > size.Height && h < w))
				{
					//подпись прорисовывается только при достаточном размере стрелки

					//вычисление координат подписи
					int x = p0.X + (p1.X - p0.X) / 2 - size.Width / 2;
					int y = p0.Y + (p1.Y - p0.Y) / 2 - size.Height / 2;
					//прорисовка ограничивающего прямоугольника
					//и подписи в центре него
					Rectangle LineSign = new Rectangle(x, y, size.Width, size.Height);
					System.Drawing.Drawing2D.SmoothingMode sm = G.SmoothingMode;
					// Antialiasing is switched off for the caption box so its edges stay crisp,
					// then restored before the text is drawn.
					G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
					G.FillRectangle(SignBackBrush, LineSign);
					G.DrawRectangle(LineSignBorderPen, LineSign);
					G.SmoothingMode = sm;
					G.DrawString(ln.Title, m_LineSignFnt, m_LineSignFntBrush, LineSign, SFormat);
				}
			}
			#endregion
		}

		#endregion

	}
}
