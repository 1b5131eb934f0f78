/*
 * Shows a list of rule objects as a two-column table: each row's name sits on the left, and its
 * time period appears on the right as a bar over a scale of equal-width ticks. The user can edit a
 * period with the mouse and widen the name column by dragging its divider. All drawing goes into
 * an off-screen bitmap through m_Gr, and the Paint handler only copies the invalidated area of
 * that bitmap to the screen. The SizeChanged handler is the point where geometry gets rebuilt, in
 * this order: row area, scroll bar, column clamp, bitmap and full redraw. The add and delete
 * methods call it again because the row count decides whether the scroll bar is shown. CHitInfo
 * maps mouse points to header, body, row and tick indexes using the rectangles and offsets stored
 * in the table.
 */
#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.UI;
using galriTra.Controls;

#endregion

namespace galriTra.Admin.Numbers.Sub.Controls
{
    /// <summary>
    /// The header is m_HeaderHeight pixels tall, and each row below it is m_ObjectHeight tall. The
    /// right column is split into m_Ticks ticks, and each tick covers m_TimeStep units of rule
    /// time, so tick i spans times i*2 up to (i+1)*2 with the defaults.
    /// </summary>
    public class NumberRulesTable : UserControl
    {
        /// <summary>
        /// Prefix for the Lang.Get keys used for the header captions.
        /// </summary>
        private static readonly string m_LangPref = "cli.modules.admin.numbers.";
        private Container components;
        private Bitmap m_Bmp;
        private Graphics m_Gr;

        private Rectangle m_ColumnHeaderRect1;
        private Rectangle m_ColumnHeaderRect2;
        private Rectangle m_BodyRect1;
        private Rectangle m_BodyRect2;

        /// <summary>
        /// Computes rows and ticks from the rectangles below. HitTest also stores the last hit row,
        /// which the mouse handlers read afterwards.
        /// </summary>
        private CHitInfo m_HitInfo;
        private Brush m_TickBrush;

        /// <summary>
        /// Set by a left press inside the body and cleared on every left release; a drag only edits
        /// a period while it is set.
        /// </summary>
        private bool m_ClickOnBody;
        /// <summary>
        /// Becomes true on the first drag move onto a different tick, switching from "click"
        /// handling to "draw a new period" handling until the button is released.
        /// </summary>
        private bool m_NewPeriod;
        private lanvariaScrollV_up vScroll;
        private SolidBrush m_ObjectBrush;

        private int m_VisibleRowCount;

        /// <summary>
        /// m_PreparingResize means the cursor is hovering within 2 pixels of the column divider in
        /// the header. m_Resizing means a divider drag is in progress.
        /// </summary>
        private bool m_PreparingResize;
        private bool m_Resizing;
        private int m_StartResizeWidth;

        /// <summary>
        /// m_CurrentSize is the divider position tracked during a drag. m_RememberColumnWidth is
        /// the last width the user chose, which gets re-clamped against each new control width.
        /// </summary>
        private int m_CurrentSize;
        private int m_RememberColumnWidth;

        /// <summary>
        /// Vertical scroll offset of the rows, always zero or negative: it is the negated scroll
        /// bar value, and it is added to every row's y position.
        /// </summary>
        private int m_TopDrawPix;
        /// <summary>
        /// Size of the drawing bitmap; the width leaves out the scroll bar when the bar is shown.
        /// </summary>
        private int m_ImageWidth;
        private int m_ImageHeight;

        private EColorGroup m_ColorGroup = EColorGroup.Blue;

        private ArrayList m_Objects = new ArrayList();
        /// <summary>
        /// Default width of the name column; the constructor overrides it with the value stored in
        /// the registry.
        /// </summary>
        private int m_ColumnWidth = 100;
        private int m_ObjectHeight = 18;
        private int m_HeaderHeight = 20;
        private Font m_HeaderFont = CGraphic.GetFont(8, FontStyle.Underline);
        private Font m_ObjectFont = CGraphic.GetFont(8);
        private Font m_HeaderNumbers = CGraphic.GetFont(6);

        /// <summary>
        /// Each tick stands for 2 time units and there are 45 ticks, so the scale covers times 0 to
        /// 90. Labels and darker lines appear where the tick end time is a multiple of 10.
        /// </summary>
        private int m_TimeStep = 2;
        private int m_Ticks = 45;

        private Color m_LinesColor = Color.Empty;

        /// <summary>
        /// Where the last body press landed relative to the period of the row under it; set by
        /// TicksClick and read by the drag and release handlers.
        /// </summary>
        private ETickClickState m_tcs = ETickClickState.None;
        /// <summary>
        /// Tick index under the last press, or -1 if the press was outside the scale. During a drag
        /// it becomes the anchor tick that the new period always includes.
        /// </summary>
        private int m_LastClickedTick = -1;
        /// <summary>
        /// Active row before the last press. A release only edits a period when this equals
        /// m_ActiveRow, so the first click on a row just selects it.
        /// </summary>
        private int m_LastActiveRow = -1;
        private int m_ActiveRow = -1;

        /// <summary>
        /// Row background colours, chosen in DrawObject by the address type of the row's rule
        /// record.
        /// </summary>
        private Color m_UserColor = Color.FromArgb(246, 240, 202);
        private Color m_LineColor = Color.FromArgb(216, 231, 198);
        private Color m_NumberColor = Color.FromArgb(213, 223, 231); // 0xD5DFE7
        private Color m_StreamColor = Color.FromArgb(232, 218, 230); // 0xE8DAE6
        private Color m_ExternalColor = Color.FromArgb(218, 218, 218);
        /// <summary>
        /// Windows message id for a mouse-wheel event, handled in WndProc.
        /// </summary>
        private int WM_MOUSEWHEEL = 0x20a;

        public NumberRulesTable()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            SetLanguage();

            // Opaque and AllPaintingInWmPaint skip background erasing; every pixel comes from the
            // bitmap in pb_Paint, so the bitmap must cover the whole area.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.Selectable |
                     ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            m_HitInfo = new CHitInfo(this);
            m_ObjectBrush = new SolidBrush(m_UserColor);
            // At this point m_ImageWidth and m_ImageHeight are still zero, so this returns without
            // creating a bitmap. The bitmap is first made when SizeChanged sets the image size.
            CreateGraphicObj();

            // The stored width is loaded with 100 as the default and kept as the remembered width,
            // so later resizes can restore it after clamping.
            m_ColumnWidth = ClientStatic.Registry_GetInt("IntNumbersCol1Width", m_ColumnWidth);
            m_RememberColumnWidth = m_ColumnWidth;
            m_TopDrawPix = 0;
            // With no graphics object yet, the draw steps return early and only the invalidate and
            // refresh take effect.
            DrawControl();

            MouseWheel += NumberRulesTable_MouseWheel;
            vScroll.ColorGroup = m_ColorGroup;
            m_LinesColor = ClientColors.c_MainColor[(int) m_ColorGroup];
            m_TickBrush = new SolidBrush(ClientColors.c_ButtonShortCutColor[(int) m_ColorGroup]);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.vScroll = new galriTra.Controls.lanvariaScrollV_up();
            this.SuspendLayout();
            // 
            // vScroll
            // 
            this.vScroll.ArrowColor = System.Drawing.Color.Empty;
            this.vScroll.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            this.vScroll.BarColor = System.Drawing.Color.Empty;
            this.vScroll.ColorGroup = galriTra.Controls.EColorGroup.Orange;
            this.vScroll.Dock = System.Windows.Forms.DockStyle.Right;
            this.vScroll.EmptyColor = System.Drawing.Color.Empty;
            this.vScroll.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(151)))), ((int)(((byte)(158)))), ((int)(((byte)(166)))));
            this.vScroll.FramesPerSecond = 15;
            this.vScroll.Horizontal = false;
            this.vScroll.LargeChange = 10;
            this.vScroll.Location = new System.Drawing.Point(387, 0);
            this.vScroll.Maximum = 100;
            this.vScroll.Minimum = 0;
            this.vScroll.Name = "vScroll";
            this.vScroll.PageHeight = 100;
            this.vScroll.PageTop = 0;
            this.vScroll.ScreenHeight = 10;
            this.vScroll.ScrollBarAutoSize = true;
            this.vScroll.Size = new System.Drawing.Size(13, 300);
            this.vScroll.SmallChange = 1;
            this.vScroll.TabIndex = 1;
            this.vScroll.Value = 0;
            this.vScroll.Visible = false;
            this.vScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScroll_Scroll);
            // 
            // NumberRulesTable
            // 
            this.Controls.Add(this.vScroll);
            this.Name = "NumberRulesTable";
            this.Size = new System.Drawing.Size(400, 300);
            this.SizeChanged += new System.EventHandler(this.NumberRulesTable_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.pb_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pb_MouseDown);
            this.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pb_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pb_MouseUp);
            this.ResumeLayout(false);
        }
        #endregion

        private void SetLanguage()
        {
        }

        #region Properties, Methods, Events
        /// <summary>
        /// New rows go directly after the focused row and take the focus. With no focus, or with
        /// the focus on the last row, they are appended instead. For example, with 3 rows and row 0
        /// focused, the new row becomes index 1 and is focused.
        /// </summary>
        public void AddRuleObject(CRuleObject ro)
        {
            if (m_ActiveRow == -1 || m_Objects.Count - 1 == m_ActiveRow)
            {
                m_Objects.Add(ro);
                m_ActiveRow = m_Objects.Count - 1;
            }
            else
            {
                m_Objects.Insert(m_ActiveRow + 1, ro);
                m_ActiveRow++;
            }

            // The row count has changed, so the scroll bar visibility, its range and the bitmap
            // width are recomputed before redrawing.
            NumberRulesTable_SizeChanged(null, EventArgs.Empty);
            DrawControl();
        }

        /// <summary>
        /// Index of the focused row, or -1 for none. The setter redraws the old row, which covers
        /// its black frame with the row fill, then draws the new row and the lines that frame it.
        /// </summary>
        public int FocusedRowIndex
        {
            get
            {
                return m_ActiveRow;
            }
            set
            {
                DrawObject(m_ActiveRow);
                m_ActiveRow = value;
                DrawObject(m_ActiveRow);
                DrawLines(true);
                Invalidate();
            }
        }

        /// <summary>
        /// Indexes out of range are ignored. The focus index itself is not shifted, so the row that
        /// moves into the deleted slot becomes focused, and the focus moves to the new last row (or
        /// -1) when the old index falls off the end.
        /// </summary>
        public void DeleteRuleObject(int index)
        {
            if (index >= 0 && index < m_Objects.Count)
            {
                m_Objects.RemoveAt(index);
                if (m_ActiveRow >= m_Objects.Count)
                {
                    m_ActiveRow = m_Objects.Count - 1;
                }
                NumberRulesTable_SizeChanged(null, EventArgs.Empty);
                DrawControl();
            }
        }

        /// <summary>
        /// Empties the list, drops the focus and redraws; the scroll bar state is left as it was.
        /// </summary>
        public void Clear()
        {
            m_Objects.Clear();
            m_ActiveRow = -1;
            DrawControl();
        }

        /// <summary>
        /// Returns the internal list itself. Changes made through it are not redrawn and do not
        /// update the scroll bar until one of this control's own methods redraws.
        /// </summary>
        public ArrayList RuleObjects
        {
            get
            {
                return m_Objects;
            }
        }
        #endregion

        #region Graphic methods & properties
        /// <summary>
        /// Recreates the drawing bitmap at the current image size. Zero sizes are skipped, so the
        /// previous bitmap, if any, is kept until a real size is known.
        /// </summary>
        private void CreateGraphicObj()
        {
            if (Width <= 0 || Height <= 0)
            {
                return;
            }
            if (m_ImageWidth <= 0 || m_ImageHeight <= 0)
            {
                return;
            }

            if (m_Bmp != null)
            {
                m_Bmp.Dispose();
            }
            if (m_Gr != null)
            { 
                m_Gr.Dispose();
            }

            m_Bmp = new Bitmap(m_ImageWidth, m_ImageHeight);
            m_Gr = Graphics.FromImage(m_Bmp);

            CalcRectangles();

            m_Gr.TextRenderingHint = CGraphic.TextRenderingHint;
        }

        /// <summary>
        /// Lays out four areas with a 1-pixel gap at x = m_ColumnWidth and y = m_HeaderHeight,
        /// where the divider and header lines are drawn. With width 400, column 100 and height 300,
        /// body 2 is at (101, 21) with size 299 x 279.
        /// </summary>
        private void CalcRectangles()
        {
            m_ColumnHeaderRect1 = new Rectangle(0, 0, m_ColumnWidth, m_HeaderHeight);
            m_ColumnHeaderRect2 = new Rectangle(m_ColumnWidth + 1, 0, m_ImageWidth - m_ColumnWidth - 1, m_HeaderHeight);
            m_BodyRect1 = new Rectangle(0, m_HeaderHeight + 1, m_ColumnWidth, m_ImageHeight - m_HeaderHeight - 1);
            m_BodyRect2 = new Rectangle(m_ColumnWidth + 1, m_HeaderHeight + 1, m_ImageWidth - m_ColumnWidth - 1, m_ImageHeight - m_HeaderHeight - 1);
        }

        /// <summary>
        /// Clamps the width to at least 100 and at most the image width minus 250, then saves it to
        /// the registry. The upper bound is applied last and wins: with an image width of 400 the
        /// range is 100 to 150, and below 350 the result drops under 100.
        /// </summary>
        private void UpdateColumnWidth(int newsize)
        {
            m_ColumnWidth = Math.Min(Math.Max(newsize, 100), m_ImageWidth - 250);
            ClientStatic.Registry_Set("IntNumbersCol1Width", m_ColumnWidth);
        }

        /// <summary>
        /// While a divider drag is active, only the cursor x is recorded; the table is redrawn with
        /// the new width on release.
        /// </summary>
        private void HeaderBox_MouseMove(object sender, MouseEventArgs e)
        {
            int x = e.X;
            int y = e.Y;

            if (m_Resizing)
            {
                Cursor.Current = Cursors.VSplit;
                m_CurrentSize = x;
                return;
            }

            // The grab zone is 5 pixels wide, centred on the divider, and only inside the header.
            if (y < m_HeaderHeight && (x >= (m_ColumnWidth - 2) && x <= (m_ColumnWidth + 2)))
            {
                Cursor.Current = Cursors.VSplit;
                m_PreparingResize = true;
                return;
            }

            Cursor.Current = Cursors.Default;
            m_PreparingResize = false;
        }

        private void HeaderBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (m_Resizing)
            {
                UpdateColumnWidth(m_CurrentSize);
                m_RememberColumnWidth = m_ColumnWidth;
                m_Resizing = false;
                DrawControl();
            }
        }

        /// <summary>
        /// Starts a divider drag only when the cursor was already over the grab zone. The screen
        /// cursor is moved by the difference so that it sits exactly on the divider.
        /// </summary>
        private void HeaderBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (m_PreparingResize)
            {
                // курсор установлен между колонкой и разделителем
                if (e.X != m_ColumnWidth)
                {
                    Point p = Cursor.Position;
                    p.Offset(m_ColumnWidth - e.X, 0);
                    Cursor.Position = p;
                }
                Cursor.Current = Cursors.VSplit;

                m_PreparingResize = false;
                m_Resizing = true;

                // The starting width is saved so that leaving the control mid-drag can restore it.
                m_StartResizeWidth = m_ColumnWidth;
                m_CurrentSize = m_ColumnWidth;
            }
        }

        /// <summary>
        /// Leaving the control cancels any divider drag and puts back the width it started from,
        /// without redrawing or saving.
        /// </summary>
        private void HeaderBox_MouseLeave(object sender, EventArgs e)
        {
            if (m_Resizing)
            {
                m_ColumnWidth = m_StartResizeWidth;
            }
            Cursor.Current = Cursors.Default;
            m_PreparingResize = false;
            m_Resizing = false;
        }

        /// <summary>
        /// Rectangles are recomputed first because the column width may have changed. The body is
        /// filled before the header and lines so that the grid and frame are drawn on top; Refresh
        /// then repaints right away.
        /// </summary>
        private void DrawControl()
        {
            CalcRectangles();

            DrawBody();
            DrawHeader();
            DrawLines(true);
            Invalidate();
            Refresh();
        }

        private void DrawHeader()
        {
            if (m_Gr == null)
            {
                return;
            }

            string s = "";

            m_Gr.SmoothingMode = SmoothingMode.None;
            m_Gr.FillRectangle(Brushes.White, m_ColumnHeaderRect1);
            m_Gr.SmoothingMode = SmoothingMode.AntiAlias;

            RectangleF r = new RectangleF(m_ColumnHeaderRect1.X, m_ColumnHeaderRect1.Y,
                m_ColumnHeaderRect1.Width, m_ColumnHeaderRect1.Height);
            r.Inflate(-2, -2);

            s = Lang.Get(m_LangPref + "object", "Объект");
            m_Gr.DrawString(s, m_HeaderFont, Brushes.Black, r, ClientStatic.SF_NearCenter_dots);

            m_Gr.SmoothingMode = SmoothingMode.None;
            m_Gr.FillRectangle(Brushes.White, m_ColumnHeaderRect2);
            m_Gr.SmoothingMode = SmoothingMode.AntiAlias;

            r = new RectangleF(m_ColumnHeaderRect2.X, m_ColumnHeaderRect2.Y,
                m_ColumnHeaderRect2.Width, m_ColumnHeaderRect2.Height);
            r.Inflate(-2, -2);

            s = Lang.Get(m_LangPref + "timeperiod", "Временной интервал");
            m_Gr.DrawString(s, m_HeaderFont, Brushes.Black, r, ClientStatic.SF_NearCenter_dots);

            if (m_Objects.Count > 0)
            {
                // Pixel width of the "time period" caption; scale numbers are only drawn to the
                // right of it so they do not overlap the text.
                int sw = Convert.ToInt32(m_Gr.MeasureString(s, m_HeaderFont).Width) + 1; // ширина текста заголовка
                int t = 0;
                int st;
                // Each tick gets the remaining width divided by the remaining tick count, which
                // spreads the rounding remainder over later ticks. For example, width 10 with 4
                // ticks gives boundaries at 2, 4 and 7, and the last tick runs to 10. The loop
                // stops one tick short because the last boundary is the right edge.
                for (int i = 0; i < m_Ticks - 1; i++)
                {
                    st = (m_BodyRect2.Width - t) / (m_Ticks - i);
                    t += st;

                    // With step 2 this labels every fifth boundary: 10, 20, up to 80. Each number
                    // is placed 4 pixels left of the boundary, near the bottom of the header.
                    if (((i + 1) * m_TimeStep) % 10 == 0 && i + 1 > 0 && (sw + 4) < t)
                    {
                        m_Gr.DrawString(((i + 1) * m_TimeStep).ToString(), m_HeaderNumbers, Brushes.DimGray, m_ColumnHeaderRect2.X + t - 4, m_HeaderHeight - 10);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the area inside the outer border and redraws only the rows whose top or bottom
        /// falls inside the visible body height, counting them in m_VisibleRowCount.
        /// </summary>
        private void DrawBody()
        {
            if (m_Gr == null)
            {
                return;
            }

            m_Gr.SmoothingMode = SmoothingMode.None;
            Rectangle ar = new Rectangle(1, m_HeaderHeight + 1, m_ImageWidth - 1, m_ImageHeight - m_HeaderHeight - 2);
            m_Gr.FillRectangle(Brushes.White, ar);
            m_Gr.SmoothingMode = SmoothingMode.AntiAlias;

            m_VisibleRowCount = 0;
            int objectTop;
            for (int i = 0; i < m_Objects.Count; i++)
            {
                objectTop = m_TopDrawPix + i * m_ObjectHeight;
                int objectBottom = objectTop + m_ObjectHeight;
                if ((objectTop > 0 && objectTop < m_BodyRect2.Height) || (objectBottom > 0 && objectBottom <= m_BodyRect2.Height))
                {
                    DrawObject(i);
                    m_VisibleRowCount++;
                }
            }
        }

        /// <summary>
        /// With drawAll, draws the outer border, the header line, the column divider and the
        /// vertical tick lines from the header down to the last row's bottom. Otherwise it only
        /// redraws the divider and tick lines over the focused row, after DrawObject has repainted
        /// that row.
        /// </summary>
        private void DrawLines(bool drawAll)
        {
            if (m_Gr == null)
            {
                return;
            }

            Pen p = new Pen(m_LinesColor, 1.0f);
            m_Gr.SmoothingMode = SmoothingMode.None;

            int y1 = m_HeaderHeight + 1;
            // The lines stop at the last row, or at the bitmap bottom when the rows are taller
            // than the visible area.
            int y2 = Math.Min(m_HeaderHeight + m_ObjectHeight * m_Objects.Count, m_ImageHeight - 1);
            if (drawAll)
            {
                m_Gr.DrawRectangle(p, 0, 0, m_ImageWidth - 1, m_ImageHeight - 1);
                m_Gr.DrawLine(p, 1, m_HeaderHeight, m_ImageWidth - 2, m_HeaderHeight);
                m_Gr.DrawLine(p, m_ColumnWidth, 0, m_ColumnWidth, m_ImageHeight - 2);
            }
            else
            {
                y1 = m_TopDrawPix + m_HeaderHeight + 1 + (m_ActiveRow * m_ObjectHeight);
                y2 = y1 + m_ObjectHeight - 2;

                m_Gr.DrawLine(p, m_ColumnWidth, y1, m_ColumnWidth, y2);
            }

            Pen p2 = new Pen(ControlPaint.Dark(m_LinesColor));
            if (m_Objects.Count > 0)
            {
                int t = 0;
                int st;
                for (int i = 0; i < m_Ticks - 1; i++)
                {
                    st = (m_BodyRect2.Width - t) / (m_Ticks - i);
                    t += st;

                    // Same boundary spacing as DrawHeader and DrawObject, so the lines match the
                    // labels and the bars. The multiples of 10 are drawn in a darker shade of the
                    // line colour.
                    if (((i + 1) * m_TimeStep) % 10 == 0 && i + 1 > 0)
                    {
                        m_Gr.DrawLine(p2, m_BodyRect2.X + t, y1, m_BodyRect2.X + t, y2);
                    }
                    else
                    {
                        m_Gr.DrawLine(p, m_BodyRect2.X + t, y1, m_BodyRect2.X + t, y2);
                    }
                }
            }
            p2.Dispose();

            // линии по горизонтали
            int ty;
            // A line under each row, skipping any that scroll above the header or below the
            // bitmap.
            for (int i = 1; i <= m_Objects.Count; i++)
            {
                ty = m_TopDrawPix + m_HeaderHeight + (i * m_ObjectHeight);
                if (ty > m_HeaderHeight && ty < m_ImageHeight)
                {
                    m_Gr.DrawLine(p, 1, ty, m_ImageWidth - 1, ty);
                }
            }

            // рамка
            if (m_ActiveRow > -1)
            {
                // t and tn are the top and bottom of the focused row's frame; t1 and th are the
                // top and bottom of the visible body.
                int t1 = m_HeaderHeight + 1;
                int t = m_TopDrawPix + m_HeaderHeight + (m_ActiveRow * m_ObjectHeight) + 1;
                int th = m_HeaderHeight + m_BodyRect2.Height - 1;
                int tn = t + m_ObjectHeight - 2;

                // A row that is fully visible gets a whole rectangle. A row that is partly
                // scrolled out only gets its sides clipped to the body, plus whichever of its top
                // and bottom edges lie in view.
                if (t > t1 && tn < th)
                {
                    Rectangle f = new Rectangle(1, t, m_ImageWidth - 3, tn - t);
                    m_Gr.DrawRectangle(Pens.Black, f);
                }
                else
                {
                    int tb = Math.Max(t1, t);
                    int te = Math.Min(th, tn);
                    if (te > tb)
                    {
                        m_Gr.DrawLine(Pens.Black, 1, tb, 1, te);
                        m_Gr.DrawLine(Pens.Black, m_ImageWidth - 2, tb, m_ImageWidth - 2, te);
                    }
                    if (tb == t && tb <= th)
                    {
                        m_Gr.DrawLine(Pens.Black, 1, tb, m_ImageWidth - 2, tb);
                    }
                    if (te == tn && te >= t1)
                    {
                        m_Gr.DrawLine(Pens.Black, 1, te, m_ImageWidth - 2, te);
                    }
                }
            }
            p.Dispose();
            m_Gr.SmoothingMode = SmoothingMode.AntiAlias;
        }

        /// <summary>
        /// Paints one row into the bitmap: the background coloured by address type, the name in the
        /// left column, and a bar over the ticks of its period. Negative indexes are ignored, so
        /// this can be called with "no focus" without checking.
        /// </summary>
        private void DrawObject(int index)
        {
            if (index < 0 || m_Objects.Count == 0)
            {
                return;
            }

            CRuleObject ro = m_Objects[index] as CRuleObject;

            Rectangle r = new Rectangle(1, m_TopDrawPix + m_HeaderHeight + 1 + index * m_ObjectHeight,
                m_ImageWidth - 2, m_ObjectHeight);

            switch (ro.RuleRecord.AddrType)
            {
                case EInnerPhAddress.User:
                    m_ObjectBrush.Color = m_UserColor;
                    break;
                case EInnerPhAddress.Phone:
                    m_ObjectBrush.Color = m_LineColor;
                    break;
                case EInnerPhAddress.VPN:
                    m_ObjectBrush.Color = m_NumberColor;
                    break;
                case EInnerPhAddress.Stream:
                    m_ObjectBrush.Color = m_StreamColor;
                    break;
                case EInnerPhAddress.External:
                    m_ObjectBrush.Color = m_ExternalColor;
                    break;
                default:
                    m_ObjectBrush.Color = Color.Silver;
                    break;
            }
            m_Gr.SmoothingMode = SmoothingMode.None;
            m_Gr.FillRectangle(m_ObjectBrush, r);
            m_Gr.SmoothingMode = SmoothingMode.AntiAlias;

            RectangleF r3 = new RectangleF(m_BodyRect1.X + 2, m_TopDrawPix + m_BodyRect1.Y + index * m_ObjectHeight + 2,
                m_BodyRect2.X - m_BodyRect1.X - 3, m_ObjectHeight);
            // The name is clipped to the left column with trailing dots, using the format the
            // ClientStatic member name suggests.
            m_Gr.DrawString(ro.Name, m_ObjectFont, Brushes.Black, r3, ClientStatic.SF_NearNear_dots);

            r = m_BodyRect2;
            r.Y = m_TopDrawPix + m_BodyRect2.Y + index * m_ObjectHeight;
            r.Height = m_ObjectHeight;

            int t = 0;
            int st;
            // Bars cover ticks StartTime/step up to (StartTime+Length)/step, not including the
            // end. With StartTime 10 and Length 6 that is ticks 5, 6 and 7. Earlier ticks are
            // still stepped through so that t reaches the same x positions as the grid lines.
            for (int i = 0; i < (ro.StartTime + ro.Length) / m_TimeStep; i++)
            {
                st = (m_BodyRect2.Width - t) / (m_Ticks - i);
                if (i >= ro.StartTime / m_TimeStep)
                {
                    // The bar is inset 4 pixels from the row top and is 9 pixels shorter than the
                    // row.
                    m_Gr.FillRectangle(m_TickBrush, m_BodyRect2.X + t, r.Y + 4, st, r.Height - 9);
                }

                t += st;
            }
        }

        #endregion

        #region Event - Mouse
        /// <summary>
        /// While the left button is held after a body press on a focused row, the first move onto
        /// another tick starts a new period. Later moves set the period to span the anchor tick and
        /// the tick under the cursor, both included. The header resize logic runs on every move.
        /// </summary>
        private void pb_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_ClickOnBody && m_ActiveRow > -1 && e.Button == MouseButtons.Left)
            {
                int tickIndex = m_HitInfo.CalcTickIndex(e.X);

                CRuleObject ro = m_Objects[m_ActiveRow] as CRuleObject;

                if (!m_NewPeriod) // проверку на создание нового периода
                {
                    if (m_LastClickedTick != tickIndex && tickIndex > -1)
                    {
                        m_NewPeriod = true;
                        // A drag that starts on the period's first tick anchors at its last tick,
                        // and one that starts on the last tick anchors at the first. This lets the
                        // user drag either end; any other starting point keeps the pressed tick as
                        // the anchor.
                        if (m_tcs == ETickClickState.Start)
                        {
                            m_LastClickedTick = (ro.StopTime / m_TimeStep) - 1;
                        }
                        else if (m_tcs == ETickClickState.End)
                        {
                            m_LastClickedTick = ro.StartTime / m_TimeStep;
                        }
                    }
                }
                else // пересчет периода под курсором
                {
                    // пересчет
                    if (tickIndex != -1)
                    {
                        // Anchor 5 with cursor on tick 8 gives StartTime 10 and StopTime 18;
                        // cursor on tick 3 gives StartTime 6 and StopTime 12. A -1 anchor, from a
                        // press outside the scale, is treated as tick 0.
                        if (m_LastClickedTick < tickIndex)
                        {
                            if (m_LastClickedTick == -1)
                            {
                                m_LastClickedTick = 0;
                            }
                            ro.StartTime = m_LastClickedTick * m_TimeStep;
                            ro.StopTime = (tickIndex + 1) * m_TimeStep;
                        }
                        else
                        {
                            ro.StartTime = tickIndex * m_TimeStep;
                            ro.StopTime = (m_LastClickedTick + 1) * m_TimeStep;
                        }
                    }

                    // Only the row's area is invalidated, because the drag changes nothing outside
                    // it.
                    DrawObject(m_ActiveRow);
                    DrawLines(false);
                    Rectangle r = new Rectangle(1, m_TopDrawPix + m_HeaderHeight + 1 + m_ActiveRow * m_ObjectHeight,
                        m_ImageWidth - 2, m_ObjectHeight);
                    Invalidate(r);
                }
            }
            HeaderBox_MouseMove(sender, e);
        }

        /// <summary>
        /// Routes a press by hit area. Header hits go to the resize logic, and body hits change the
        /// focused row and, for the left button, record the press tick and how it relates to the
        /// period. Presses on the divider outside the header rectangles still reach the resize
        /// logic when they are in the header band.
        /// </summary>
        private void pb_MouseDown(object sender, MouseEventArgs e)
        {
            if (m_HitInfo == null)
            {
                return;
            }
            int hit = m_HitInfo.HitTest(e.X, e.Y);
            switch (hit)
            {
                case 0:
                    HeaderBox_MouseDown(sender, e);
                    break;
                case 1:
                    if (e.Button == MouseButtons.Left)
                    {
                        m_ClickOnBody = true;

                        // HitTest has just run, so TicksClick classifies the tick against the row
                        // under the cursor.
                        m_tcs = TicksClick(e.X);
                        m_LastClickedTick = m_HitInfo.CalcTickIndex(e.X);
                    }

                    // The focus changes for any button, including right clicks. The old row is
                    // redrawn to remove its frame; if the press was below the last row, the focus
                    // becomes -1.
                    m_LastActiveRow = m_ActiveRow;
                    m_ActiveRow = m_HitInfo.RowIndex;

                    DrawObject(m_LastActiveRow);
                    DrawObject(m_ActiveRow);
                    DrawLines(true);
                    Invalidate();
                    break;
                case 2:
                    break;
                case 3:
                    if (e.Y < m_HeaderHeight)
                    {
                        HeaderBox_MouseDown(sender, e);
                    }
                    break;
                default:
                    if (e.Y < m_HeaderHeight)
                    {
                        HeaderBox_MouseDown(sender, e);
                    }
                    break;
            }
        }

        /// <summary>
        /// Classifies the pressed tick against the row's period. With StartTime 10, StopTime 20 and
        /// step 2: tick 4 gives BeforeStart, tick 5 Start, ticks 6 and 7 BeforeMiddle, tick 8
        /// AfterMiddle, tick 9 End and tick 10 AfterEnd. Outside the scale, or off any row, the
        /// result is None.
        /// </summary>
        private ETickClickState TicksClick(int x)
        {
            ETickClickState etcs = ETickClickState.None;

            if (m_HitInfo.RowIndex > -1)
            {
                int tickIndex = m_HitInfo.CalcTickIndex(x);
                if (tickIndex == -1)
                {
                    return ETickClickState.None;
                }
                CRuleObject ro = m_Objects[m_HitInfo.RowIndex] as CRuleObject;
                int xx = tickIndex * m_TimeStep;

                if (ro.StartTime > xx)
                {
                    etcs = ETickClickState.BeforeStart;
                }
                else if (ro.StartTime == xx)
                {
                    etcs = ETickClickState.Start;
                }
                else if (ro.StartTime + ro.StopTime > 2 * xx)
                {
                    etcs = ETickClickState.BeforeMiddle;
                }
                else if (ro.StopTime == xx + m_TimeStep)
                {
                    etcs = ETickClickState.End;
                }
                else if (ro.StopTime > xx + m_TimeStep)
                {
                    etcs = ETickClickState.AfterMiddle;
                }
                else if (ro.StopTime < xx + m_TimeStep)
                {
                    etcs = ETickClickState.AfterEnd;
                }

            }
            return etcs;
        }

        /// <summary>
        /// A left click without a drag, on a row that was already focused, moves the nearer end of
        /// the period to the released tick. A click before the middle sets the start; a click after
        /// the middle sets the stop to that tick's end. Clicks on the first or last tick leave it
        /// unchanged. The drag state is always reset afterwards.
        /// </summary>
        private void pb_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (m_ClickOnBody && m_ActiveRow > -1 && !m_NewPeriod &&
                m_LastActiveRow == m_ActiveRow && m_HitInfo.CalcTickIndex(e.X) > -1)
            {
                CRuleObject ro = m_Objects[m_ActiveRow] as CRuleObject;

                switch (m_tcs)
                {
                    case ETickClickState.BeforeStart:
                    case ETickClickState.BeforeMiddle:
                        // The stop time is read before the start is changed and written back
                        // after, so it keeps the value it had before this edit.
                        int se = ro.StopTime;
                        ro.StartTime = m_HitInfo.CalcTickIndex(e.X) * m_TimeStep;
                        ro.StopTime = se;
                        break;
                    case ETickClickState.AfterMiddle:
                    case ETickClickState.AfterEnd:
                        ro.StopTime = (m_HitInfo.CalcTickIndex(e.X) + 1) * m_TimeStep;
                        break;
                }

                DrawObject(m_ActiveRow);
                DrawLines(false);
                Invalidate();
            }
            HeaderBox_MouseUp(sender, e);
            m_ClickOnBody = false;
            m_NewPeriod = false;
            m_tcs = ETickClickState.None;
        }

        private void pb_MouseLeave(object sender, EventArgs e)
        {
            HeaderBox_MouseLeave(sender, e);
        }

        /// <summary>
        /// Shows the scroll bar only when the rows are taller than the body area. Visibility is
        /// only re-evaluated once the control is visible and has an image height. The bar's range
        /// is the content height, and one page is the visible body height.
        /// </summary>
        private void RefreshScroll()
        {
            bool oldVisible = vScroll.Visible;
            if (Visible && m_ImageHeight > 0)
            {
                vScroll.Visible = (m_Objects.Count * m_ObjectHeight) > m_BodyRect2.Height;
            }
            if (vScroll.Visible)
            {
                // The bitmap narrows by the scroll bar width so the bar, docked on the right, does
                // not cover the rows.
                m_ImageWidth = ClientRectangle.Width - vScroll.Width;
                vScroll.Maximum = m_Objects.Count * m_ObjectHeight;
                vScroll.LargeChange = m_BodyRect2.Height;
                vScroll.SmallChange = m_ObjectHeight;

                // A bar that has just appeared starts at the top. An existing one keeps its
                // position, clamped to the new maximum scroll: with 20 rows of 18 pixels and a
                // 279-pixel body, that is 360 - 279 = 81.
                if (!oldVisible)
                {
                    vScroll.Value = 0;
                    m_TopDrawPix = 0;
                }
                else
                {
                    vScroll.Value = Math.Min(vScroll.Value, vScroll.Maximum - vScroll.LargeChange);
                    m_TopDrawPix = -vScroll.Value;
                }
            }
            else
            {
                m_ImageWidth = ClientRectangle.Width;
                m_TopDrawPix = 0;
            }
        }

        /// <summary>
        /// Ignores sizes below 50 x 10. The order matters: rectangles use the new height before
        /// RefreshScroll reads the body height, the column width is re-clamped once the image width
        /// is known, and the bitmap is rebuilt before the full redraw.
        /// </summary>
        private void NumberRulesTable_SizeChanged(object sender, EventArgs e)
        {
            if (Width < 50 || Height < 10)
            {
                return;
            }

            m_ImageHeight = ClientRectangle.Height;
            CalcRectangles();
            RefreshScroll();
            UpdateColumnWidth(m_RememberColumnWidth);
            CreateGraphicObj();
            DrawControl();
        }

        /// <summary>
        /// Turns the scroll bar value into the negative row offset and redraws everything at that
        /// offset.
        /// </summary>
        private void vScroll_Scroll(object sender, ScrollEventArgs e)
        {
            m_TopDrawPix = -e.NewValue;
            DrawControl();
        }

        /// <summary>
        /// Wheel messages are handled here and not passed to the base window procedure, so the
        /// wheel only scrolls through MouseWheelDetected.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_MOUSEWHEEL)
            {
                int delta;
                if (IntPtr.Size == 8)
                {
                    // The wheel delta is the signed high word of the low 32 bits of wParam. The
                    // arithmetic shift keeps its sign, giving values such as 120 or -120.
                    delta = (int)m.WParam.ToInt64() >> 16;
                }
                else
                {
                    delta = m.WParam.ToInt32() >> 16;
                }
                Point p = new Point((int)m.LParam.ToInt64());
                MouseEventArgs e = new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, delta);
                MouseWheelDetected(this, e);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        private void NumberRulesTable_MouseWheel(object sender, MouseEventArgs e)
        {
            MouseWheelDetected(sender, e);
        }

        /// <summary>
        /// Scrolls three rows per wheel notch when the scroll bar is shown: a positive delta moves
        /// up, a negative one moves down. For example, with 18-pixel rows, value 100 and delta
        /// +120, the value becomes 46. The result is clamped between the minimum and the maximum
        /// minus one page.
        /// </summary>
        private void MouseWheelDetected(object sender, MouseEventArgs e)
        {
            if (e.Delta == 0)
            {
                return;
            }
            if (!vScroll.Visible)
            {
                return; // если не видим скрол, то не скролим
            }

            try
            {
                int scrollAmount = Math.Sign(e.Delta) * vScroll.SmallChange * 3;  // по 3 лина за раз
                int newValue = Math.Max(Math.Min(vScroll.Value - scrollAmount,
                                    vScroll.Maximum - vScroll.LargeChange),
                                vScroll.Minimum);
                vScroll.Value = newValue;
                vScroll.Update();

                ScrollEventType st = (scrollAmount > 0) ? ScrollEventType.SmallDecrement : ScrollEventType.SmallIncrement;
                ScrollEventArgs sa = new ScrollEventArgs(st, newValue);
                // Setting Value here does not shift the drawing by itself; the scroll handler is
                // called directly to update the row offset and redraw.
                vScroll_Scroll(vScroll, sa);
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        /// <summary>
        /// Copies just the clipped area from the bitmap at the same coordinates. Nothing is drawn
        /// before the first bitmap exists, and errors are logged, not thrown.
        /// </summary>
        private void pb_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                if (m_Bmp != null)
                {
                    e.Graphics.DrawImage(m_Bmp, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }
        #endregion

        #region ----  c l a s s  CHitInfo  -----
        /// <summary>
        /// Hit-testing helper that reads the table's private layout fields. Each HitTest call
        /// resets and then sets ColumnIndex and RowIndex.
        /// </summary>
        private class CHitInfo
        {
            private NumberRulesTable m_RulesTable;
            private int m_ColumnIndex = -1;
            private int m_RowIndex = -1;

            public CHitInfo(NumberRulesTable t)
            {
                m_RulesTable = t;
            }

            /// <summary>
            /// Returns 0 for either header cell, 1 for either body cell (with the row set), 2 for
            /// the header's bottom line, 3 for the divider column outside the cells, and -1
            /// otherwise. The 1-pixel gaps between the rectangles are what make results 2 and 3
            /// reachable.
            /// </summary>
            public int HitTest(int x, int y)
            {
                if (m_RulesTable == null)
                {
                    return -1;
                }

                Point p = new Point(x, y);

                m_ColumnIndex = -1;
                m_RowIndex = -1;

                Rectangle r;

                r = m_RulesTable.m_ColumnHeaderRect1;
                if (r.Contains(p))
                {
                    m_ColumnIndex = 0;
                    return 0; // seek column
                }
                r = m_RulesTable.m_ColumnHeaderRect2;
                if (r.Contains(p))
                {
                    m_ColumnIndex = 1;
                    return 0; // seek column
                }
                r = m_RulesTable.m_BodyRect1;
                if (r.Contains(p))
                {
                    m_ColumnIndex = 0;
                    m_RowIndex = CalcRow(y);
                    return 1; // seek row
                }
                r = m_RulesTable.m_BodyRect2;
                if (r.Contains(p))
                {
                    m_ColumnIndex = 1;
                    m_RowIndex = CalcRow(y);
                    return 1; // seek row
                }
                if (y == m_RulesTable.m_HeaderHeight)
                {
                    return 2; // seek lower header border for resizing
                }
                if (x == m_RulesTable.m_ColumnWidth)
                {
                    return 3; // seek between columns (not in body)
                }

                return -1; // seek nothing
            }

            public int ColumnIndex
            {
                get
                {
                    return m_ColumnIndex;
                }
            }

            public int RowIndex
            {
                get
                {
                    return m_RowIndex;
                }
            }

            /// <summary>
            /// Removes the scroll offset and the header, then divides by the row height. With
            /// header 20, row height 18 and no scrolling, y = 40 gives (40 - 22) / 18 = row 1.
            /// Positions past the last row give -1.
            /// </summary>
            private int CalcRow(int y)
            {
                y -= m_RulesTable.m_TopDrawPix;
                int row = (y - m_RulesTable.m_HeaderHeight - 2) / m_RulesTable.m_ObjectHeight;
                if (row > m_RulesTable.m_Objects.Count - 1)
                {
                    row = -1;
                }
                return row;
            }

            /// <summary>
            /// Определяет, на какое деление шкалы указывает точка
            /// </summary>
            /// <param name="x">позиция по горизонтали</param>
            /// <returns></returns>
            public int CalcTickIndex(int x)
            {
                int tickIndex = -1;

                Rectangle dr = m_RulesTable.m_BodyRect2;

                x = x - dr.X;

                int tWidth = 0;
                // Steps through the tick boundaries with the same remaining-width split as the
                // drawing code, but over one pixel less width. It returns the first tick whose
                // right boundary is at or past x, or -1 when x is at or left of the body edge or
                // past the last boundary.
                for (int i = 0; i < m_RulesTable.m_Ticks; i++)
                {
                    int t = (dr.Width - tWidth - 1) / (m_RulesTable.m_Ticks - i);
                    tWidth += t;

                    if (x <= tWidth && x > 0)
                    {
                        tickIndex = i;
                        break;
                    }
                }
                return tickIndex;
            }
        }
        #endregion

        #region ---- e n u m  ----

        /// <summary>
        /// None is the idle state between presses; the other values place a pressed tick relative
        /// to the period, in left-to-right order.
        /// </summary>
        private enum ETickClickState
        {
            BeforeStart,
            Start,
            BeforeMiddle,
            AfterMiddle,
            End,
            AfterEnd,
            None
        }

        #endregion
    }
}
