/*
 * Draws the editor's temporary overlays and keeps them on screen: the rubber-band selection frame,
 * the frames of objects being dragged, transfer lines, the highlighted transfer target and the
 * region frames. It also handles painting, resizing, scrolling, hit-testing and selection. Each
 * overlay has a draw method that takes a Graphics, a parameterless variant that draws straight
 * onto the picture box window, and a Clear method. Drawing sets a per-overlay flag; pBox_Paint
 * copies the back bitmap and then redraws every flagged overlay, and clearing resets the flag and
 * requests a repaint through SmartInvalidate. Positions are kept in field coordinates and shifted
 * by the scroll offsets offsX/offsY before drawing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Threading;
using System.Linq;

using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using Service = lanvaria.Service;

namespace galriTra.Management.ScriptRedactors {
public partial class ScriptRedactor : System.Windows.Forms.UserControl, IRedactorProperties, IClientKeyDown, IgalriTraKeyUp {
  /// <summary>
  /// Builds one label from the titles of all lines in links and draws it centred between the first
  /// and last point of the last line. Consecutive Call titles are joined with ", " on one row until
  /// the row would pass 20 characters, then wrap. Each other title gets its own row and ends the
  /// current row. Example: Call titles "A" and "B" give "A, B", because 1 + 1 + 2 = 4 is within 20.
  /// </summary>
  void internal_DrawCommonTransferDescription(Graphics G, ArrayList links, bool fullsize) {
    CTransferLine l = null;
    string roms = "";
    string prev = "";
    int maxlen = 0;

    for (int k = 0; k < links.Count; k++) {
      CTransferLine line = links[k] as CTransferLine;
      l = line;
      if (line.Sense == ETransferLineSense.Call) {
        if (k > 0) {
          if (prev != "") {

            // The 2 accounts for the ", " separator; prev holds only the current row, so its
            // length is the row's length.
            if ((prev.Length + line.Title.Length + 2) > 20) {
              roms += ",\n" + line.Title;
              prev = line.Title;
            } else {
              roms += ", " + line.Title;
              prev += ", " + line.Title;
            }

          } else {
            // An empty prev after the first entry means the previous line was not a Call, so a new
            // row is started.
            roms += "\n" + line.Title;
            prev = line.Title;
          }
        } else {
          roms += line.Title;
          prev = line.Title;
        }
      } else {
        if (k > 0)
          roms += "\n";
        roms += line.Title;
        // Clearing prev makes the next Call title start on a fresh row instead of joining this
        // one.
        prev = "";
      }


      SizeF Ss = G.MeasureString(line.Title, m_LineSignFnt, 100, SFormat);
      int w = (int)(Ss.Width) + 1;
      if (w > maxlen) {
        maxlen = w;
      }
    }

    // l is the last line in links; it stays null only for an empty list, and then nothing is
    // drawn.
    if (l != null) {
      Point P1 = (Point)l.Points[0];
      Point P2 = (Point)l.Points[l.Points.Count - 1];
      // Without fullsize the endpoints are moved into the scrolled view; with fullsize they stay
      // in field coordinates.
      if (!fullsize) {
        P1.Offset(-offsX, -offsY);
        P2.Offset(-offsX, -offsY);
      }

      int charWidth = 0;
      int charHeight = 0;
      // w and h are the box spanned by the endpoints less a 10 px margin; for a nearly flat or
      // steep line the short side is replaced by 100 below.
      int w = Math.Abs(P1.X - P2.X) - 10;
      int h = Math.Abs(P1.Y - P2.Y) - 10;

      int wx = w;
      int hy = h;
      if (w > h) {
        hy = 100;
      } else {
        wx = 100;
      }

      SizeF MaxSize = new SizeF(10000, 10000);

      // The first measurement uses an effectively unlimited box to get the text's natural size.
      SizeF CharSize = G.MeasureString(roms, m_LineSignFnt, MaxSize, ClientStatic.SF_CenterCenter,
        out charWidth, out charHeight);


      // Picks the label box: if the text fits in height, it keeps its natural width and gets
      // height h; if it fits in width, it gets width w and its natural height; otherwise it is
      // replaced by "...". Example: endpoints (0,0) and (200,50) give w=190 and h=40, so text
      // measuring 60x30 gets a box 61x40.
      if (CharSize.Height <= h) {
        wx = (int)CharSize.Width + 1;
        hy = h;
      } else if (CharSize.Width < w) {
        wx = w;
        hy = (int)CharSize.Height + 1;
      } else {
        if (w > h) {
          hy = 100;
        } else {
          wx = 100;
        }
        roms = "...";
      }

      MaxSize = new SizeF(wx, hy);
      // The second measurement in the chosen box also reports how many characters and lines
      // actually fit.
      CharSize = G.MeasureString(roms, m_LineSignFnt, MaxSize, ClientStatic.SF_CenterCenter,
        out charWidth, out charHeight);



      Size rz = new Size((int)(CharSize.Width + 1), (int)(CharSize.Height + 1));
      // The label is drawn only if a line and more than 5 characters fit, or if the ellipsis box
      // is at least 11x11.
      if ((charHeight > 0 && charWidth > 5) ||
        (roms == "..." && rz.Width >= 11 && rz.Height >= 11)) {
        int x = P1.X + (P2.X - P1.X) / 2 - rz.Width / 2 + 1;
        int y = P1.Y + (P2.Y - P1.Y) / 2 - rz.Height / 2 + 1;
        Rectangle rt = new Rectangle(x, y, rz.Width, rz.Height);
        //Draw backGround & border
        System.Drawing.Drawing2D.SmoothingMode P = G.SmoothingMode;
        // Antialiasing is turned off so that the fill and border stay on whole pixels, and it is
        // restored before the text is drawn.
        G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

        G.FillRectangle(SignBackBrush, rt);
        G.DrawRectangle(LineSignBorderPen, rt);
        G.SmoothingMode = P;
        G.DrawString(roms, m_LineSignFnt, m_LineSignFntBrush, rt, SFormat);
      }

    }
  }

  /// <summary>
  /// Draws a 1 px line that inverts the pixels under it, so drawing the same line again restores
  /// the screen. It uses DrawReversible when m_ApiRevers is set and ControlPaint, in screen
  /// coordinates, otherwise.
  /// </summary>
  void gDrawReversLine(Point pt1, Point pt2, Color color) {
    if (m_ApiRevers) {
      DrawReversible.DrawLine(pt1, pt2, 1, color);
      return;
    }
    ControlPaint.DrawReversibleLine(pt1, pt2, color);
  }


  /// <summary>
  /// Draws a 3 px reversible line as the line itself plus two copies shifted by 1 px. The copies
  /// are shifted vertically for shallow slopes and horizontally for steep ones.
  /// </summary>
  void gDrawReversLine3(Point P1, Point P2, Color color) {
    if (m_ApiRevers) {
      DrawReversible.DrawLine(P1, P2, 3, color);
      return;
    }
    Rectangle R = pBox.RectangleToScreen(pBox.ClientRectangle);

    Point P3 = new Point(0, 0);
    Point P4 = new Point(0, 0);
    Point P5 = new Point(0, 0);
    Point P6 = new Point(0, 0);

    // Slope and intercept of the line y = alfa*x + b through P1 and P2, used to slide P1 onto the
    // picture box edge.
    float alfa = (float)(P2.Y - P1.Y) / (P2.X - P1.X);
    float b = P1.Y - alfa * P1.X;

    // Each of the four checks moves P1 along the line onto the screen rectangle of the picture
    // box; P2 is not moved. Example: alfa=0.5, b=10, R.Left=100 and P1.X=50 give P1=(100,60).
    if (P1.X < R.Left) {
      float nx = alfa * R.Left + b;
      P1.X = R.Left;
      P1.Y = (int)Math.Round(nx, 0);
    }

    if (P1.Y < R.Top) {
      float ny = (R.Top - b) / alfa;
      P1.X = (int)Math.Round(ny, 0);
      P1.Y = R.Top;
    }

    if (P1.X > R.Right) {
      float nx = alfa * R.Right + b;
      P1.X = R.Right;
      P1.Y = (int)Math.Round(nx, 0);
    }

    if (P1.Y > R.Bottom) {
      float ny = (R.Bottom - b) / alfa;
      P1.X = (int)Math.Round(ny, 0);
      P1.Y = R.Bottom;
    }

    // With |slope| < 1 the line is mostly horizontal, so the copies above and below thicken it;
    // otherwise the copies left and right do.
    if (Math.Abs(alfa) < 1) {
      P3.X = P1.X;
      P3.Y = P1.Y + 1;
      P4.X = P2.X;
      P4.Y = P2.Y + 1;

      P5.X = P1.X;
      P5.Y = P1.Y - 1;
      P6.X = P2.X;
      P6.Y = P2.Y - 1;
    } else {
      P3.X = P1.X - 1;
      P3.Y = P1.Y;
      P4.X = P2.X - 1;
      P4.Y = P2.Y;

      P5.X = P1.X + 1;
      P5.Y = P1.Y;
      P6.X = P2.X + 1;
      P6.Y = P2.Y;
    }

    ControlPaint.DrawReversibleLine(P1, P2, color);
    ControlPaint.DrawReversibleLine(P3, P4, color);
    ControlPaint.DrawReversibleLine(P5, P6, color);
  }


  void gDrawReversFrame(Rectangle R, Color color, FrameStyle style) {
    ControlPaint.DrawReversibleFrame(R, color, style);
  }


  /// <summary>
  /// Normalises the rectangle from StartSelection to EndSelection, so dragging up or left still
  /// gives a positive size. Example: start (100,100) and end (40,70) give (40,70,60,30) before the
  /// scroll offset. The flag makes pBox_Paint draw the frame again after every repaint.
  /// </summary>
  void DrawSelectionFrame(Graphics g) {

    Rectangle R1 = new Rectangle(StartSelection.X, StartSelection.Y, EndSelection.X - StartSelection.X, EndSelection.Y - StartSelection.Y);
    R1.Offset(-offsX, -offsY);
    R1 = new Rectangle(Math.Min(R1.Left, R1.Right), Math.Min(R1.Top, R1.Bottom), Math.Abs(R1.Width), Math.Abs(R1.Height));
    g.DrawRectangle(Pens.DodgerBlue, R1);
    m_SelectionFrameDrawn = true;
  }


  /// <summary>
  /// Draws onto the window itself rather than the back bitmap, so the frame lasts until the next
  /// paint unless its flag is set. The clip keeps the frame inside the client area.
  /// </summary>
  void DrawSelectionFrame() {
    Graphics g = System.Drawing.Graphics.FromHwnd(pBox.Handle);
    g.SetClip(pBox.ClientRectangle);
    DrawSelectionFrame(g);
    g.Dispose();
  }

  /// <summary>
  /// Does nothing if the frame isn't shown, which avoids a repaint. The flag is reset before
  /// invalidating so that the paint leaves the frame out.
  /// </summary>
  void ClearSelectionFrame() {
    if (!m_SelectionFrameDrawn) {
      return;
    }
    m_SelectionFrameDrawn = false;
    SmartInvalidate();
  }

  /// <summary>
  /// Outlines the transfer target with a 3 px pen, inset by 1 px and sized by m_ObjectSizeX/Y.
  /// Colour: the default when m_TransferIdx &gt;= 0, otherwise the Yes colour for a left transfer
  /// and the No colour for a right one.
  /// </summary>
  void DrawTransferSelected(Graphics g) {
    CObject end = m_ObjTransferTo;
    if (end == null) {
      return;
    }
    Color color = c_MovingTransferDef;

    if (m_TransferIdx >= 0) {
      color = c_MovingTransferDef;
    } else if (m_IsTransferLeft) {
      color = c_MovingTransferYes;
    } else if (m_IsTransferRight) {
      color = c_MovingTransferNo;
    }

    Rectangle R = new Rectangle(end.Left + 1, end.Top + 1, m_ObjectSizeX - 1, m_ObjectSizeY - 1);
    R.Offset(-offsX, -offsY);
    Pen p = new Pen(color, 3);
    g.DrawRectangle(p, R);
    p.Dispose();
    m_TransferSelectedDrawn = true;
  }


  void DrawTransferSelected() {
    Graphics g = System.Drawing.Graphics.FromHwnd(pBox.Handle);
    g.SetClip(pBox.ClientRectangle);
    DrawTransferSelected(g);
    g.Dispose();
  }

  void ClearTransferSelected() {
    if (!m_TransferSelectedDrawn) {
      return;
    }
    m_TransferSelectedDrawn = false;
    SmartInvalidate();
  }


  /// <summary>
  /// Draws a 3 px line from near the centre of each transferring object to the current EndSelection
  /// point, coloured by the same rule as DrawTransferSelected.
  /// </summary>
  void DrawTransfer(Graphics g) {
    Color color = c_MovingTransferDef;

    if (m_TransferIdx >= 0) {
      color = c_MovingTransferDef;
    } else if (m_IsTransferLeft) {
      color = c_MovingTransferYes;
    } else if (m_IsTransferRight) {
      color = c_MovingTransferNo;
    }

    Pen p = new Pen(color, 3);
    for (int i = 0; i < m_TransferingObjects.Count; i++) {
      CObject obj = (CObject)m_TransferingObjects[i];
      Point point1 = new Point(0, 0);
      point1.X = obj.Left + m_ObjectSizeX / 2 - 1;
      point1.Y = obj.Top + m_ObjectSizeY / 2 - 1;
      point1.Offset(-offsX, -offsY);
      Point point2 = new Point(0, 0);
      point2.X = EndSelection.X;
      point2.Y = EndSelection.Y;
      point2.Offset(-offsX, -offsY);
      g.DrawLine(p, point1, point2);
    }
    p.Dispose();
    m_TransferDrawn = true;
  }




  void DrawTransfer() {
    Graphics g = System.Drawing.Graphics.FromHwnd(pBox.Handle);
    g.SetClip(pBox.ClientRectangle);

    DrawTransfer(g);

    g.Dispose();
  }

  void ClearTransfer() {
    if (!m_TransferDrawn) {
      return;
    }
    m_TransferDrawn = false;
    SmartInvalidate();
  }


  /// <summary>
  /// Outlines every selected object moved by the drag distance, pt_TempStartSelection minus
  /// m_MovingMouseStartPoint. Example: mouse start (50,50) and current (70,45) give dX=20 and
  /// dY=-5.
  /// </summary>
  void DrawMovingFrame(Graphics g) {
    Pen pn = new Pen(c_MovingObjectBorder, 1);
    for (int i = 0; i < SelectedObjects.Count; i++) {
      CObject obj = (CObject)SelectedObjects[i];
      int dX = pt_TempStartSelection.X - m_MovingMouseStartPoint.X;
      int dY = pt_TempStartSelection.Y - m_MovingMouseStartPoint.Y;
      Rectangle R = new Rectangle(obj.Left + dX, obj.Top + dY, obj.Width, obj.Height);
      R.Offset(-offsX, -offsY);
      g.DrawRectangle(pn, R);
    }
    pn.Dispose();
    m_MovingFrameDrawn = true;
  }


  void DrawMovingFrame() {
    Graphics g = System.Drawing.Graphics.FromHwnd(pBox.Handle);
    g.SetClip(pBox.ClientRectangle);
    DrawMovingFrame(g);
    g.Dispose();
  }

  void ClearMovingFrame() {
    if (!m_MovingFrameDrawn) {
      return;
    }
    m_MovingFrameDrawn = false;
    SmartInvalidate();
  }


  /// <summary>
  /// Same rectangle as the selection frame, but with its own flag, so each frame is shown and
  /// cleared separately.
  /// </summary>
  void DrawRegionFrame(Graphics g) {
    Rectangle R1 = new Rectangle(StartSelection.X, StartSelection.Y, EndSelection.X - StartSelection.X, EndSelection.Y - StartSelection.Y);
    R1.Offset(-offsX, -offsY);
    R1 = new Rectangle(Math.Min(R1.Left, R1.Right), Math.Min(R1.Top, R1.Bottom), Math.Abs(R1.Width), Math.Abs(R1.Height));
    g.DrawRectangle(Pens.DodgerBlue, R1);
    m_RegionFrameDrawn = true;
  }


  void DrawRegionFrame() {
    Graphics g = System.Drawing.Graphics.FromHwnd(pBox.Handle);
    g.SetClip(pBox.ClientRectangle);
    DrawRegionFrame(g);
    g.Dispose();
  }

  void ClearRegionFrame() {
    if (!m_RegionFrameDrawn) {
      return;
    }
    m_RegionFrameDrawn = false;
    SmartInvalidate();
  }


  /// <summary>
  /// Same rectangle again, tracked by the region-resizing flag.
  /// </summary>
  void DrawRegionResizingFrame(Graphics g) {
    Rectangle R1 = new Rectangle(StartSelection.X, StartSelection.Y, EndSelection.X - StartSelection.X, EndSelection.Y - StartSelection.Y);
    R1.Offset(-offsX, -offsY);
    R1 = new Rectangle(Math.Min(R1.Left, R1.Right), Math.Min(R1.Top, R1.Bottom), Math.Abs(R1.Width), Math.Abs(R1.Height));
    g.DrawRectangle(Pens.DodgerBlue, R1);
    m_RegionResizingFrameDrawn = true;
  }


  void DrawRegionResizingFrame() {
    Graphics g = System.Drawing.Graphics.FromHwnd(pBox.Handle);
    g.SetClip(pBox.ClientRectangle);
    DrawRegionResizingFrame(g);
    g.Dispose();
  }

  void ClearRegionResizingFrame() {
    if (!m_RegionResizingFrameDrawn) {
      return;
    }
    m_RegionResizingFrameDrawn = false;
    SmartInvalidate();
  }


  /// <summary>
  /// Merges repaint requests: once one is pending, later calls return until pBox_Paint clears the
  /// flag. Invalidate followed by Update makes the paint run at once instead of waiting in the
  /// message queue.
  /// </summary>
  void SmartInvalidate() {
    if (m_IsSmartInvalidating) {
      return;
    }
    m_IsSmartInvalidating = true;
    pBox.Invalidate();
    pBox.Update();
  }


  /// <summary>
  /// Copies only the invalid area from the back bitmap, then draws the script type and name in a
  /// semi-transparent white box at the top right. Finally it redraws each flagged overlay in a
  /// fixed order, so later overlays cover earlier ones.
  /// </summary>
  void pBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
    if (DesignMode) {
      return;
    }
    // Reset first so that calls made during this paint can request another one.
    m_IsSmartInvalidating = false;
    SetRenderingForGraphics(e.Graphics);
    e.Graphics.DrawImage(m_BackBmp, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);

    string tx = CScriptHandle.GetScriptTypeName(m_ScriptType) + ": " + ((CScript)m_ScriptH).Name;
    SizeF ss = e.Graphics.MeasureString(tx, this.Font, 10000);
    // The caption width is limited to the text, to the box width less 50, and to 400. Example: 250
    // px of text in a 300 px box gives ww=250 at x=45.
    int ww = Math.Min((int)ss.Width + 1, Math.Min(pBox.Width - 50, 400));
    Rectangle sr = new Rectangle(pBox.Width - ww - 5, 3, ww, (int)ss.Height + 1);
    Brush bbr = new SolidBrush(Color.FromArgb(200, 255, 255, 255));
    e.Graphics.FillRectangle(bbr, sr);
    e.Graphics.DrawString(tx, this.Font, Brushes.Gray, sr, ClientStatic.SF_NearNear);
    bbr.Dispose();
    if (m_SelectionFrameDrawn) {
      DrawSelectionFrame(e.Graphics);
    }
    if (m_MovingFrameDrawn) {
      DrawMovingFrame(e.Graphics);
    }
    if (m_TransferDrawn) {
      DrawTransfer(e.Graphics);
    }
    if (m_TransferSelectedDrawn) {
      DrawTransferSelected(e.Graphics);
    }
    if (m_RegionFrameDrawn) {
      DrawRegionFrame(e.Graphics);
    }
    if (m_RegionResizingFrameDrawn) {
      DrawRegionResizingFrame(e.Graphics);
    }
  }

  /// <summary>
  /// Loops forever: the thread suspends itself and, each time it is resumed, posts SmartInvalidate
  /// to the UI thread with BeginInvoke, then suspends again.
  /// </summary>
  void UpdateScreenThreadFunc() {
    while (true) {
      Thread.CurrentThread.Suspend();
      pBox.BeginInvoke(new MethodInvoker(SmartInvalidate));
    }
  }

  /// <summary>
  /// Replaces the back bitmap with one the size of the new client area, at least 1x1 because a
  /// Bitmap cannot be zero-sized, and disposes the old one. It then keeps the scroll offsets inside
  /// the field and updates the scroll bars. Errors are logged, not thrown.
  /// </summary>
  void pBox_Resize(object sender, System.EventArgs e) {
    try {
      Rectangle R = pBox.ClientRectangle;
      int X = Math.Max(pBox.ClientRectangle.Width, 1);
      int Y = Math.Max(pBox.ClientRectangle.Height, 1);

      Bitmap b_old = m_BackBmp;
      m_BackBmp = new Bitmap(X, Y, pf);
      if (b_old != null) {
        b_old.Dispose();
      }

      // If the view is wider than the field, the offset resets to 0; otherwise it is pulled back
      // so the view's right edge stays within the field. Example: field right 1000, view 400 and
      // offsX 700 give offsX=600.
      if (R.Width >= m_FieldRect.Width) {
        offsX = 0;
      } else {
        if (R.Width + offsX > m_FieldRect.Right) {
          offsX = m_FieldRect.Right - R.Width;
        }
      }

      if (R.Height >= m_FieldRect.Height) {
        offsY = 0;
      } else {
        if (R.Height + offsY > m_FieldRect.Bottom) {
          offsY = m_FieldRect.Bottom - R.Height;
        }
      }

      SetScrollBarParams(R);
      // Grows the field so that it covers at least the visible area.
      if (m_FieldRect.Right < (offsX + R.Width) || m_FieldRect.Bottom < (offsY + R.Height)) {
        m_FieldRect = new Rectangle(
          m_FieldRect.Left,
          m_FieldRect.Top,
          offsX + R.Width,
          offsY + R.Height
          );
      }
      RedrawWindowSelf();
    } catch (Exception ex) {
      ClientStatic.Log(ex.ToString());
    }
  }



  /// <summary>
  /// Sets both bars to start at 0, with ranges in m_ScrollPixel units taken only from the view
  /// size.
  /// </summary>
  void SetScrollBarParamsNew(Rectangle R) {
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

  /// <summary>
  /// The range covers the field, or at least one view height from the field's top, in m_ScrollPixel
  /// units. LargeChange is the view less 10 px and never negative. Example: with 1 px units, a
  /// field of 0..800, a 600 px view and offsY 100 give Max 800, Large 590 and Value 100.
  /// </summary>
  void SetScrollBarParams(Rectangle R) {
    ScrollV.Maximum = Math.Max(m_FieldRect.Bottom, R.Height + m_FieldRect.Top) / m_ScrollPixel;
    ScrollV.Minimum = m_FieldRect.Top / m_ScrollPixel;
    ScrollV.SmallChange = m_ScrollSmall;
    ScrollV.LargeChange = Math.Max(0, (R.Height - 10) / m_ScrollPixel);
    ScrollV.Value = offsY / m_ScrollPixel;

    ScrollH.Maximum = Math.Max(m_FieldRect.Right, R.Width + m_FieldRect.Left) / m_ScrollPixel;
    ScrollH.Minimum = m_FieldRect.Left / m_ScrollPixel;
    ScrollH.SmallChange = m_ScrollSmall;
    ScrollH.LargeChange = Math.Max(0, (R.Width - 10) / m_ScrollPixel);
    ScrollH.Value = offsX / m_ScrollPixel;
  }


  /// <summary>
  /// In editor mode, stepping right or jumping to the end near the limit extends the range by
  /// m_ScrollAdd, so the field can keep growing. Stepping left, jumping to the start, or any move
  /// left shrinks the range again while the view reaches more than 10 px past RealMaxX. Afterwards
  /// the view offset follows the bar value.
  /// </summary>
  void ScrollH_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e) {
    try {
      if (m_Editor) {
        if (e.Type == ScrollEventType.SmallIncrement || e.Type == ScrollEventType.Last) {
          // A WinForms scroll bar only reaches Maximum - LargeChange + 1, so this test fires
          // within two steps of the end. Example: Max 1000 and Large 590 fire from Value 409.
          if (ScrollH.Value >= (ScrollH.Maximum - ScrollH.LargeChange - 1)) {
            Rectangle R = pBox.ClientRectangle;
            ScrollH.Maximum += m_ScrollAdd;
            ScrollH.LargeChange = Math.Max(0, (R.Width - 10) / m_ScrollPixel);
          }
        } else if (e.Type == ScrollEventType.SmallDecrement || e.Type == ScrollEventType.First || e.NewValue < offsX) {
          Rectangle R = pBox.ClientRectangle;
          int N = 0;
          if (offsX + R.Width > (RealMaxX + 10) && m_FieldRect.Right >= (offsX + R.Width + m_ScrollAdd)) {
            // N counts how much has been removed, so the loop tests against the shrinking right
            // edge without changing m_FieldRect in the loop. Example: right edge 2000, view end
            // 1000, step 200: the loop removes 1000 and stops.
            while (offsX + R.Width > (RealMaxX + 10) && m_FieldRect.Right - N >= (offsX + R.Width + m_ScrollAdd)) {
              N += m_ScrollAdd;
              ScrollH.Maximum -= m_ScrollAdd;
              ScrollH.LargeChange = Math.Max(0, (R.Width - 10) / m_ScrollPixel);
            }
            m_FieldRect = new Rectangle(
              m_FieldRect.Left,
              m_FieldRect.Top,
              ScrollH.Maximum - m_FieldRect.Left,
              m_FieldRect.Height
              );
          }
        }
      }
      offsX = ScrollH.Value;
      RedrawWindowSelf();
    } catch (Exception ex) {
      ClientStatic.Log(ex.ToString());
    }
  }

  /// <summary>
  /// Vertical counterpart of ScrollH_Scroll, using offsY, RealMaxY and the field's bottom.
  /// </summary>
  void ScrollV_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e) {
    try {
      if (m_Editor) {
        if (e.Type == ScrollEventType.SmallIncrement || e.Type == ScrollEventType.Last) {
          if (ScrollV.Value >= (ScrollV.Maximum - ScrollV.LargeChange - 1)) {
            Rectangle R = pBox.ClientRectangle;
            ScrollV.Maximum += m_ScrollAdd;
            ScrollV.LargeChange = Math.Max(0, (R.Height - 10) / m_ScrollPixel);
          }
        } else if (e.Type == ScrollEventType.SmallDecrement || e.Type == ScrollEventType.First || e.NewValue < offsY) {
          Rectangle R = pBox.ClientRectangle;
          int N = 0;
          if (offsY + R.Height > (RealMaxY + 10) && m_FieldRect.Bottom >= (offsY + R.Height + m_ScrollAdd)) {
            while (offsY + R.Height > (RealMaxY + 10) && m_FieldRect.Bottom - N >= (offsY + R.Height + m_ScrollAdd)) {
              N += m_ScrollAdd;
              ScrollV.Maximum -= m_ScrollAdd;
              ScrollV.LargeChange = Math.Max(0, (R.Height - 10) / m_ScrollPixel);
            }
            m_FieldRect = new Rectangle(
              m_FieldRect.Left,
              m_FieldRect.Top,
              m_FieldRect.Width,
              ScrollV.Maximum - m_FieldRect.Top
              );
          }
        }
      }
      offsY = ScrollV.Value;
      RedrawWindowSelf();
    } catch (Exception ex) {
      ClientStatic.Log(ex.ToString());
    }
  }

  /// <summary>
  /// Raises the event only when it has handlers, then takes focus so this control gets the key
  /// handling; the following Make* methods do the same for their events.
  /// </summary>
  void MakeChangeSelection(CObject obj) {
    if (ChangeSelectionEvent != null) {
      ChangeSelectionEvent(obj);
    }
    Focus();
  }

  void MakeChangeSelectionArray(ArrayList selobjects) {
    if (ChangeSelectionEventArray != null)
      ChangeSelectionEventArray(selobjects);
    Focus();
  }



  void MakeChangeSelectionArrayForce(ArrayList selobjects) {
    if (ChangeSelectionEventArrayForce != null)
      ChangeSelectionEventArrayForce(selobjects);
    Focus();
  }



  void MakeDblClickedObject(CObject obj) {
    if (DblClickedObject != null) {
      DblClickedObject(obj);
    }
    Focus();
  }

  void MakeClickedObject(CObject obj) {
    if (ClickedObject != null) {
      ClickedObject(obj);
    }
    Focus();
  }

  /// <summary>
  /// Redraws the object on the back bitmap in its current state, then has the change painted to the
  /// screen.
  /// </summary>
  void Select(CObject obj) {
    Graphics g = System.Drawing.Graphics.FromImage(m_BackBmp);
    SetRenderingForGraphics(g);
    DrawObject(g, obj, false, false);
    SmartInvalidate();
    g.Dispose();
  }

  public void RedrawWindowSelf() {
    RedrawWindow();
    SmartInvalidate();
  }

  /// <summary>
  /// Objects of type DnSet trigger a full window redraw instead of redrawing just that object; the
  /// Graphics is disposed in both cases.
  /// </summary>
  void Unselect(CObject obj) {
    Graphics g = System.Drawing.Graphics.FromImage(m_BackBmp);
    Service.ScriptLogicSpace.CObjectH sc = (Service.ScriptLogicSpace.CObjectH)obj;
    if (sc.TypeH == Service.ScriptLogicSpace.EObjectH.DnSet) {
      RedrawWindowSelf();
    } else {
      SetRenderingForGraphics(g);
      DrawObject(g, obj, false, false);
      SmartInvalidate();
    }
    g.Dispose();
  }

  /// <summary>
  /// Walks ObjectList from its end and returns the first object whose box, shifted 1 px up and
  /// left, overlaps the rectangle from pt_TempStartSelection to pt_TempEndSelection. On each axis
  /// it checks whether the near edge lies in the range, the far edge lies in the range, or the
  /// object spans the range; start is taken as the low end. It sets OnObject and, for a selected
  /// object, InSelection. When nothing is hit, both refs stay as they were and it returns null.
  /// </summary>
  CObject ClickedOnObject(ref bool InSelection, ref bool OnObject) {
    CObject FoundObject = null;

    for (int i = ((CScript)m_ScriptH).ObjectList.Count - 1; i >= 0; i--) {
      CObject Obj = (CObject)((CScript)m_ScriptH).ObjectList[i];
      if (((Obj.Top - 1 >= pt_TempStartSelection.Y && Obj.Top - 1 <= pt_TempEndSelection.Y) ||
        (Obj.Top - 1 + Obj.Height >= pt_TempStartSelection.Y && Obj.Top - 1 + Obj.Height <= pt_TempEndSelection.Y)) ||
        (Obj.Top - 1 <= pt_TempStartSelection.Y && Obj.Top - 1 + Obj.Height >= pt_TempEndSelection.Y)) {
        if (((Obj.Left - 1 >= pt_TempStartSelection.X && Obj.Left - 1 <= pt_TempEndSelection.X) ||
          (Obj.Left - 1 + Obj.Width >= pt_TempStartSelection.X && Obj.Left - 1 + Obj.Width <= pt_TempEndSelection.X)) ||
          (Obj.Left - 1 <= pt_TempStartSelection.X && Obj.Left - 1 + Obj.Width >= pt_TempEndSelection.X)) {
          if (Obj.Selected) {
            InSelection = true;
            OnObject = true;
          }
          OnObject = true;
          FoundObject = Obj;
          break;
        }
      }
    }

    return FoundObject;
  }



  /// <summary>
  /// Point test at EndSelection with inclusive edges and the same 1 px shift, searching ObjectList
  /// from the end.
  /// </summary>
  CObject OverObject(ref bool InSelection, ref bool OnObject) {
    CObject FoundObject = null;

    for (int i = ((CScript)m_ScriptH).ObjectList.Count - 1; i >= 0; i--) {
      CObject Obj = (CObject)((CScript)m_ScriptH).ObjectList[i];
      if ((Obj.Top - 1 <= EndSelection.Y) && (Obj.Top - 1 + Obj.Height >= EndSelection.Y) &&
        (Obj.Left - 1 <= EndSelection.X) && (Obj.Left - 1 + Obj.Width >= EndSelection.X)) {
        if (Obj.Selected) {
          InSelection = true;
          OnObject = true;
        }
        OnObject = true;
        FoundObject = Obj;
        break;
      }
    }

    return FoundObject;
  }



  /// <summary>
  /// During a transfer it only returns the object under EndSelection and leaves the selection
  /// alone. A click without dragging on empty space clears the selection. Otherwise objects hit by
  /// the rectangle are added, or toggled on shift-click, and other selected objects are dropped. It
  /// then enters moving or selecting mode. It returns the clicked object, or null.
  /// </summary>
  CObject SelectObjects() {
    bool shiftkey = (ModifierKeys & Keys.Shift) == Keys.Shift;

    CObject clickedOnButLeft = null;

    try {

      bool InSelection = false;
      bool xor2 = false;
      bool ClickIfInSelection = false;
      bool ClickedOnObject2 = false;
      bool selfdraw = false;

      if (SelCount <= MaxElementCountSelfDrawnSelected) {
        selfdraw = true;
      }

      bool isstaticselection = StartSelection.X == EndSelection.X && StartSelection.Y == EndSelection.Y;

      if (isstaticselection) {
        selfdraw = true;
      }

      selfdraw = true;
      if (m_IsTransferLeft || m_IsTransferRight || m_TransferIdx >= 0) {
        clickedOnButLeft = OverObject(ref ClickIfInSelection, ref ClickedOnObject2);
        return clickedOnButLeft;
      }

      if (isstaticselection) {
        clickedOnButLeft = ClickedOnObject(ref ClickIfInSelection, ref ClickedOnObject2);
      }

      bool chg = false;
      if (!ClickedOnObject2 && isstaticselection != false) {
        UnselectObjects();
      } else {
        ArrayList a1 = new ArrayList();
        ArrayList a2 = new ArrayList();


        for (int i = ((CScript)m_ScriptH).ObjectList.Count - 1; i >= 0; i--) {
          CObject Obj = (CObject)((CScript)m_ScriptH).ObjectList[i];
          if (((Obj.Top - 1 >= pt_TempStartSelection.Y && Obj.Top - 1 <= pt_TempEndSelection.Y) ||
            (Obj.Top - 1 + Obj.Height >= pt_TempStartSelection.Y && Obj.Top - 1 + Obj.Height <= pt_TempEndSelection.Y)) ||
            (Obj.Top - 1 <= pt_TempStartSelection.Y && Obj.Top - 1 + Obj.Height >= pt_TempEndSelection.Y)) {
            if (((Obj.Left - 1 >= pt_TempStartSelection.X && Obj.Left - 1 <= pt_TempEndSelection.X) ||
            (Obj.Left - 1 + Obj.Width >= pt_TempStartSelection.X && Obj.Left - 1 + Obj.Width <= pt_TempEndSelection.X)) ||
              (Obj.Left - 1 <= pt_TempStartSelection.X && Obj.Left - 1 + Obj.Width >= pt_TempEndSelection.X)) {
              // For a click without dragging, InSelection is set after the first hit, so lower
              // objects under the same point go on to the deselect step below.
              if (!InSelection) {
                if (!shiftkey || !isstaticselection) {
                  if (!Obj.Selected && !InSelection) {
                    Obj.Selected = true;
                    chg = true;
                    SelectedObjects.Add(Obj);
                    if (selfdraw) {
                      a2.Add(Obj);
                    }

                    if (isstaticselection) {
                      InSelection = true;
                    }

                    continue;
                  } else {
                    if (isstaticselection) {
                      InSelection = true;
                    }

                    continue;
                  }
                } else {
                  // xor2 limits a shift-click toggle to the first hit object; later hits reach the
                  // continue and keep their state.
                  if (!xor2) {
                    if (Obj.Selected) {
                      Obj.Selected = false;
                      Obj.PrevSelected = false;
                      SelectedObjects.Remove(Obj);
                      chg = true;
                      if (selfdraw) {
                        a1.Add(Obj);
                      }
                    } else {
                      Obj.Selected = true;
                      chg = true;
                      SelectedObjects.Add(Obj);
                      if (selfdraw) {
                        a2.Add(Obj);
                      }
                    }
                  }
                  xor2 = true;
                  continue;
                }
              }
            }
          }
          // Objects that were not handled are deselected, unless the click landed inside the
          // existing selection. With shift held, objects whose PrevSelected is set are also kept.
          if (Obj.Selected && !ClickIfInSelection) {
            if (!Obj.PrevSelected || !shiftkey) {
              Obj.Selected = false;
              Obj.PrevSelected = false;
              chg = true;
              SelectedObjects.Remove(Obj);
              if (selfdraw) {
                a1.Add(Obj);
              }
            }
          }
        }
        // Deselected objects are repainted first and newly selected ones after them.
        for (int i = 0; i < a1.Count; i++) {
          Unselect((Service.ScriptLogicSpace.CObjectH)a1[i]);
        }

        for (int i = 0; i < a2.Count; i++) {
          Select((Service.ScriptLogicSpace.CObjectH)a2[i]);
        }

      }

      // A non-empty selection without shift starts a move, recording the first selected object's
      // position and the mouse start that DrawMovingFrame measures the drag from.
      if (SelCount > 0 && !m_IsSelecting && !shiftkey) {
        m_IsMoving = true;
        Service.ScriptLogicSpace.CObjectH oo = SelectedObjects[0] as Service.ScriptLogicSpace.CObjectH;
        m_MovingStartPoint.X = oo.Left;
        m_MovingStartPoint.Y = oo.Top;
        m_MovingMouseStartPoint.X = StartSelection.X;
        m_MovingMouseStartPoint.Y = StartSelection.Y;
      } else {
        m_IsSelecting = true;
      }

      if (!selfdraw) {
        if (chg) {
          RedrawWindowSelf();
        }
      }
    } catch (Exception ex) {
      ClientStatic.Log(ex.ToString());
    }
    return clickedOnButLeft;
  }

  /// <summary>
  /// Clears the flags of every object in SelectedObjects and empties the list. The change event is
  /// raised with null only if an object was actually selected, and the window is redrawn when
  /// redraw is true.
  /// </summary>
  void UnselectObjects(bool redraw) {
    bool changed = false;
    for (int i = 0; i < SelectedObjects.Count; i++) {
      CObject Obj = (CObject)SelectedObjects[i];
      if (Obj.Selected) {
        changed = true;
        Obj.Selected = false;
        Obj.PrevSelected = false;
      }
    }

    if (changed) {
      MakeChangeSelection(null);
    }

    SelectedObjects.Clear();

    if (redraw) {
      RedrawWindowSelf();
    }
  }

  void UnselectObjects() {
    UnselectObjects(true);
  }
}

}
