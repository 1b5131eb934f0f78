/*
 * Edits a weekly schedule at one-minute resolution and converts it to and from CTimePeriods lists.
 * Two bool arrays of 7×24×60 entries hold two separate selections, and a minute index is day*1440
 * + hour*60 + minute, where day 0 is Monday and day 6 is Sunday. SetPeriodsN fills an array
 * through SetMinutes, and GetPeriodsN rebuilds a list from it through SetPeriods. Drawing runs in
 * two steps: DrawBackImage paints the grid, the fills and the optional zoomed-hour panel into
 * backbmp, DrawImage copies that into topbmp, and the Paint handler copies topbmp to the screen.
 * Mouse handlers let the user drag rectangles to set, clear or toggle minutes, zoom into one hour
 * with a right-click, and pick which array is written.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls
{
    /// <summary>
    /// A Windows Forms user control that fills itself with a single docked PictureBox. All drawing
    /// and mouse handling go through that PictureBox.
    /// </summary>
    public class PreciseTimetableControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.Container components;
        private System.Windows.Forms.PictureBox pBox;
        private Bitmap backbmp;
        private Bitmap topbmp;
        /// <summary>
        /// When false, a right-click does not open the zoomed-hour panel, so edits are limited to
        /// whole hours.
        /// </summary>
        private bool m_WithMinutes = true;
        public bool WithMinutes
        {
            get { return m_WithMinutes; }
            set { m_WithMinutes = value; }
        }
        /// <summary>
        /// Used as the grid background instead of ColorBack while the control is disabled.
        /// </summary>
        private Color m_ColorDisabledBack = Color.White;
        public Color ColorDisabledBack
        {
            get { return m_ColorDisabledBack; }
            set { m_ColorDisabledBack = value; }
        }
        private Color m_ColorBack = Color.White;
        public Color ColorBack
        {
            get { return m_ColorBack; }
            set { m_ColorBack = value; }
        }
        private Color m_ColorMain = Color.SteelBlue;
        public Color ColorMain
        {
            get { return m_ColorMain; }
            set { m_ColorMain = value; }
        }
        private Color m_ColorGrid = Color.LightSteelBlue;
        public Color ColorGrid
        {
            get { return m_ColorGrid; }
            set { m_ColorGrid = value; }
        }
        private Color m_ColorFill1 = Color.Teal;
        public Color ColorFill1
        {
            get { return m_ColorFill1; }
            set { m_ColorFill1 = value; }
        }
        private Color m_ColorFill2 = Color.Yellow;
        public Color ColorFill2
        {
            get { return m_ColorFill2; }
            set { m_ColorFill2 = value; }
        }
        private Color m_ColorHeader = Color.Azure;
        public Color ColorHeader
        {
            get { return m_ColorHeader; }
            set { m_ColorHeader = value; }
        }
        private Color m_ColorText = Color.Gray;
        public Color ColorText
        {
            get { return m_ColorText; }
            set { m_ColorText = value; }
        }
        /// <summary>
        /// Only read by the ColorGroup setter. Set this to true before assigning ColorGroup,
        /// because turning it on later does not re-apply the group colors.
        /// </summary>
        private bool m_UseColorGroup = false;
        public bool UseColorGroup
        {
            get
            {
                return m_UseColorGroup;
            }
            set
            {
                m_UseColorGroup = value;
            }
        }
        private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
        public EColorGroup ColorGroup
        {
            get
            {
                return m_ColorGroup;
            }
            set
            {
                // The enum's integer value indexes each ClientColors table. Like the other color
                // setters, this does not redraw, so call Redraw afterwards.
                m_ColorGroup = value;
                if (m_UseColorGroup)
                {
                    m_ColorMain = ClientColors.c_MainColor[(int)m_ColorGroup];
                    m_ColorGrid = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                    m_ColorFill1 = ClientColors.c_WeekGridFillColor[(int)m_ColorGroup];
                    m_ColorFill2 = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
                    m_ColorHeader = ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup];
                    m_ColorDisabledBack = ClientColors.c_DisabledColor[(int)m_ColorGroup];
                    m_ColorText = Color.Black;
                }
            }
        }
        /// <summary>
        /// Holds the list built by the last SetPeriods1 or GetPeriods1 call. The minute array below
        /// is what drawing and editing actually use.
        /// </summary>
        private CTimePeriods m_Periods1 = null;
        /// <summary>
        /// Selection 1, one flag per minute of the week. Drawing paints selection 2 over selection
        /// 1 where both are set.
        /// </summary>
        private bool[] m_Minutes1 = new bool[60 * 24 * 7];
        private CTimePeriods m_Periods2 = null;
        private bool[] m_Minutes2 = new bool[60 * 24 * 7];
        /// <summary>
        /// The period list is copied with ArrayList.Clone, so adding or removing items in the
        /// caller's list later does not affect this control. The minute array is then rebuilt from
        /// it. The control is not redrawn here.
        /// </summary>
        public void SetPeriods1(lanvaria.Objects.CTimePeriods value)
        {
            m_Periods1 = new lanvaria.Objects.CTimePeriods((System.Collections.ArrayList)value.PeriodArray.Clone());
            SetMinutes(m_Periods1, m_Minutes1);
        }
        /// <summary>
        /// Builds a fresh list from m_Minutes1 on each call. When UseFill2 and Fill2In1 are both
        /// on, every minute of selection 2 is first ORed into m_Minutes1 itself, so those minutes
        /// stay in selection 1 after the call.
        /// </summary>
        public CTimePeriods GetPeriods1()
        {
            m_Periods1 = new lanvaria.Objects.CTimePeriods();
            if (m_UseFill2 && m_Fill2In1)
            {
                for (int i = 0; i < 7; i++)
                {
                    for (int h = 0; h < 24; h++)
                    {
                        for (int m = 0; m < 60; m++)
                        {
                            // Minute-of-week index. For example, day 1 (Tuesday) at 09:30 gives
                            // 1440 + 540 + 30 = 2010.
                            int a = i * 60 * 24 + h * 60 + m;
                            if (m_Minutes2[a])
                            {
                                m_Minutes1[a] = true;
                            }
                        }
                    }
                }
            }
            SetPeriods(m_Periods1, m_Minutes1);
            return m_Periods1;
        }
        public void SetPeriods2(lanvaria.Objects.CTimePeriods value)
        {
            m_Periods2 = new lanvaria.Objects.CTimePeriods((System.Collections.ArrayList)value.PeriodArray.Clone());
            SetMinutes(m_Periods2, m_Minutes2);
        }
        public CTimePeriods GetPeriods2()
        {
            m_Periods2 = new lanvaria.Objects.CTimePeriods();
            SetPeriods(m_Periods2, m_Minutes2);
            return m_Periods2;
        }
        /// <summary>
        /// Turns each maximal run of true minutes within a day into one TimePeriod. Runs never
        /// cross midnight. start0 is midnight of DateTime's first date, so only the time of day
        /// matters. stop is exclusive: a run covering minutes 540..599 on w=0 becomes Monday
        /// 09:00–10:00.
        /// </summary>
        private void SetPeriods(CTimePeriods periods, bool[] minutes)
        {
            DateTime start0 = new DateTime(1, 1, 1, 0, 0, 0);
            for (int w = 0; w < 7; w++)
            {
                DateTime start = start0;
                DateTime stop = start0;
                bool adding = false;
                // Row w=0 maps to DayOfWeek.Monday (1), and w=6 wraps to DayOfWeek.Sunday (0).
                DayOfWeek Weekday = (DayOfWeek)((w + 1) % 7);
                for (int i = 0; i < 60 * 24; i++)
                {
                    int a = w * 60 * 24 + i;
                    if (adding)
                    {
                        if (minutes[a])
                        {
                            // Keeps stop one minute past the last true minute, so it is already
                            // correct when the run ends.
                            stop = start0.AddMinutes(i + 1);
                        }
                        else
                        {
                            // This is the first false minute after a run, so stop equals this
                            // minute's start time and is added as the period's end.
                            periods.PeriodAdd(
                                new TimePeriod(Weekday, start, stop)
                            );
                            adding = false;
                        }
                    }
                    else
                    {
                        if (minutes[a])
                        {
                            adding = true;
                            start = start0.AddMinutes(i);
                            stop = start0.AddMinutes(i + 1);
                        }
                    }
                }
                // A run still open at the end of the loop reached the day's last minute.
                if (adding)
                {
                    // A run ending at 24:00 makes stop land at 00:00 of the next date. Taking off
                    // one second turns it into 23:59:59 of the same day, which SetMinutes treats
                    // as 24:00 again when reading it back.
                    if (stop.TimeOfDay.TotalSeconds == 0)
                    {
                        periods.PeriodAdd(
                            new TimePeriod(
                                Weekday,
                                start,
                                stop.AddSeconds(-1)
                            )
                        );
                    }
                    else
                    {
                        periods.PeriodAdd(
                            new TimePeriod(Weekday, start, stop)
                        );
                    }
                }
            }
        }
        /// <summary>
        /// Clears the array, then marks minutes from each period's start up to but not including
        /// its finish. Seconds are dropped by the int cast. For example, a Tuesday 09:00–10:30
        /// period sets indices 1440+540 through 1440+629. A period whose finish is not after its
        /// start marks nothing, and overlapping periods simply mark the same minutes again.
        /// </summary>
        private void SetMinutes(CTimePeriods periods, bool[] minutes)
        {
            for (int i = 0; i < 7 * 24 * 60; i++)
            {
                minutes[i] = false;
            }
            for (int w = 0; w < periods.PeriodArray.Count; w++)
            {
                TimePeriod period = periods.PeriodArray[w] as TimePeriod;
                // Converts DayOfWeek (Sunday = 0) to the control's row order: Sunday becomes -1
                // and then 6, and Monday becomes 0.
                int day = (int)period.WeekDay - 1;
                if (day < 0) day += 7;
                int m1, m2;
                m1 = (int)period.StartTime.TimeOfDay.TotalMinutes;
                m2 = (int)period.FinishTime.TimeOfDay.TotalMinutes;
                //при незаполненных границах периоды 
                //пытаются быть в 00:00-23:59:59, а должны быть до 24:00
                if (period.FinishTime.TimeOfDay.TotalSeconds > 23 * 3600 + 59 * 60 + 50)
                {
                    m2 = 24 * 60;
                }
                // Since m2 is at most 1440, writes stay inside the given day's slice of the array.
                for (int i = m1; i < m2; i++)
                {
                    minutes[i + day * 24 * 60] = true;
                }
            }
        }
        /// <summary>
        /// Turning this on shows the two colour swatches in the top-left corner and makes selection
        /// 1 the active target again. While it is off, every drag writes to selection 1.
        /// </summary>
        private bool m_UseFill2 = false;
        public bool UseFill2
        {
            get
            {
                return m_UseFill2;
            }
            set
            {
                m_UseFill2 = value;
                m_ActiveFillPen = 1;
            }
        }
        /// <summary>
        /// Only read by GetPeriods1, where it decides whether selection 2 is merged into selection
        /// 1.
        /// </summary>
        private bool m_Fill2In1 = true;
        public bool Fill2In1
        {
            get
            {
                return m_Fill2In1;
            }
            set
            {
                m_Fill2In1 = value;
            }
        }
        /// <summary>
        /// Pixel size of the weekday column and the hour header row. Every grid coordinate in
        /// drawing, hit-testing and selection is offset by these two values.
        /// </summary>
        private int m_ColHeaderWidth = 30;
        private int m_RowHeaderHeight = 20;

        private bool m_IsEnlarged = false;
        [Browsable(false)]
        public bool IsEnlarged
        {
            get
            {
                return m_IsEnlarged;
            }
        }
        /// <summary>
        /// Row (0 = Monday) and hour (0..23) of the zoomed cell. Both are -1 when no cell is
        /// zoomed.
        /// </summary>
        private int m_EnlargedDay = -1;
        private int m_EnlargedHour = -1;
        /// <summary>
        /// The zoomed panel and its 60-minute strip, in PictureBox coordinates. They are set only
        /// by DrawBackImage while zoomed, and mouse hit-tests and selection rely on them.
        /// </summary>
        private Rectangle m_rEnlargedCtrl;
        private Rectangle m_rEnlargedSpot;

        private bool m_IsSelecting = false;
        /// <summary>
        /// Drag anchor and current end point, in PictureBox client coordinates.
        /// </summary>
        private int m_SelStartX, m_SelStartY, m_SelStopX, m_SelStopY;
        /// <summary>
        /// DrawReversibleFrame inverts screen pixels, so drawing the same frame twice erases it.
        /// This flag records whether a frame is currently visible and needs erasing before the next
        /// one is drawn.
        /// </summary>
        private bool m_IsReversDrawn = false;

        /// <summary>
        /// Selects which minute array a completed drag writes to: 1 means m_Minutes1 and 2 means
        /// m_Minutes2.
        /// </summary>
        private int m_ActiveFillPen = 1;

        public PreciseTimetableControl()
        {
            InitializeComponent();
            // Replaces the control font with the shared default size before any layout or drawing.
            Font = CGraphic.UpdateFont(Font, CGraphic.DefaultFontSize);
            m_Periods1 = new CTimePeriods();
            m_Periods2 = new CTimePeriods();
            m_Minutes1 = new bool[60 * 24 * 7];
            m_Minutes2 = new bool[60 * 24 * 7];
            for (int i = 0; i < 7 * 24 * 60; i++)
            {
                m_Minutes1[i] = false;
                m_Minutes2[i] = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.pBox = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // pBox
            // 
            this.pBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pBox.Location = new System.Drawing.Point(0, 0);
            this.pBox.Name = "pBox";
            this.pBox.Size = new System.Drawing.Size(344, 192);
            this.pBox.TabIndex = 0;
            this.pBox.TabStop = false;
            this.pBox.SizeChanged += new System.EventHandler(this.pBox_SizeChanged);
            this.pBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pBox_Paint);
            this.pBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseUp);
            this.pBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseMove);
            this.pBox.MouseLeave += new System.EventHandler(this.pBox_MouseLeave);
            this.pBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseDown);
            // 
            // PreciseTimetableControl
            // 
            this.Controls.Add(this.pBox);
            this.Name = "PreciseTimetableControl";
            this.Size = new System.Drawing.Size(344, 192);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Takes an index in DayOfWeek order (0 = Sunday) and passes Lang.Get a key built from the
        /// prefix plus a short Russian abbreviation. Grid rows are converted with (row + 1) % 7
        /// before calling this. Any other index returns an empty string.
        /// </summary>
        private string GetWeekdayName(int i)
        {
            string prefix = "cli.enums.dowh.";
            switch (i)
            {
                case 0: return Lang.Get(prefix + "sun", "Вс");
                case 1: return Lang.Get(prefix + "mon", "Пн");
                case 2: return Lang.Get(prefix + "tue", "Вт");
                case 3: return Lang.Get(prefix + "wed", "Ср");
                case 4: return Lang.Get(prefix + "thu", "Чт");
                case 5: return Lang.Get(prefix + "fri", "Пт");
                case 6: return Lang.Get(prefix + "sat", "Сб");
            }
            return "";
        }
        /// <summary>
        /// Renders the whole static picture into backbmp. The bitmap is reused while the PictureBox
        /// size is unchanged and recreated when it changes. Nothing is drawn while the PictureBox
        /// has zero width or height.
        /// </summary>
        private void DrawBackImage()
        {
            try
            {
                if (pBox.Width <= 0 || pBox.Height <= 0) return;
                int nWidth = pBox.Width;
                int nHeight = pBox.Height;
                if (backbmp == null)
                {
                    backbmp = new Bitmap(nWidth, nHeight);
                }
                if (backbmp.Size != pBox.Size)
                {
                    backbmp.Dispose();
                    backbmp = new Bitmap(nWidth, nHeight);
                }
                Graphics g = Graphics.FromImage(backbmp);
                Pen penMain = new Pen(m_ColorMain, 1);
                Pen penLine = new Pen(m_ColorGrid, 1);
                Pen penBorder = new Pen(Color.Black, 2);
                Brush brushText = new SolidBrush(m_ColorText);
                Brush brushFill1 = new SolidBrush(m_ColorFill1);
                Brush brushFill2 = new SolidBrush(m_ColorFill2);
                Brush brushHeader = new SolidBrush(m_ColorHeader);
                // The background depends on Enabled at draw time, so changing Enabled shows up
                // only after the next redraw.
                Brush brushBack = new SolidBrush(this.Enabled ? m_ColorBack : m_ColorDisabledBack);

                StringFormat sfCenter = new StringFormat();
                sfCenter.Alignment = StringAlignment.Center;
                sfCenter.LineAlignment = StringAlignment.Center;
                sfCenter.FormatFlags |= StringFormatFlags.NoWrap;

                StringFormat sfLeft = new StringFormat();
                sfLeft.Alignment = StringAlignment.Near;
                sfLeft.LineAlignment = StringAlignment.Center;
                sfLeft.FormatFlags |= StringFormatFlags.NoWrap;

                g.FillRectangle(brushBack, 0, 0, nWidth, nHeight);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = CGraphic.TextRenderingHint;

                int x, y;

                #region Rows & cols headers
                Rectangle rHeaderCol = new Rectangle(0, 0, m_ColHeaderWidth, nHeight);
                g.FillRectangle(brushHeader, rHeaderCol);
                Rectangle rHeaderRow = new Rectangle(0, 0, nWidth, m_RowHeaderHeight);
                g.FillRectangle(brushHeader, rHeaderRow);

                // The header corner is split into two swatches, fill 1 on the left and fill 2 on
                // the right. A black dot marks the active one, and the dot is hidden while the
                // control is disabled.
                if (m_UseFill2)
                {
                    g.FillRectangle(brushFill1, 0, 0, m_ColHeaderWidth / 2, m_RowHeaderHeight);
                    g.FillRectangle(brushFill2, m_ColHeaderWidth / 2, 0, m_ColHeaderWidth / 2, m_RowHeaderHeight);
                    // An 8×8 dot centred in the left half of the corner. For pen 2 it is moved by
                    // half the header width into the right half.
                    Rectangle rc = new Rectangle(m_ColHeaderWidth / 4 - 4, m_RowHeaderHeight / 2 - 4, 8, 8);
                    if (m_ActiveFillPen == 2)
                    {
                        rc.Offset(m_ColHeaderWidth / 2, 0);
                    }
                    if (this.Enabled)
                    {
                        g.FillEllipse(Brushes.Black, rc);
                    }
                }
                #endregion

                #region Grid & selection
                y = m_RowHeaderHeight;
                for (int r = 0; r < 7; r++)
                {
                    // Dividing the remaining height by the remaining number of rows spreads the
                    // leftover pixels over the last rows. Rows differ by at most one pixel.
                    // GetIndexByCoordinate and the GetGridCoordinate helpers assume exactly this
                    // split.
                    int dy = (nHeight - y) / (7 - r);
                    y += dy;
                    int x1 = m_ColHeaderWidth;
                    for (int c = 0; c < 24; c++)
                    {
                        // Same split for columns. With width 344 and header 30, the 314 pixels
                        // give 22 columns of 13 px and then 2 of 14 px.
                        int dx = (nWidth - x1) / (24 - c);
                        x1 += dx;
                        RectangleF rect = new RectangleF(x1 - dx, y - dy, dx, dy);
                        int mutemps = r * 60 * 24 + c * 60;
                        int muteme = r * 60 * 24 + (c + 1) * 60;
                        for (int i = mutemps; i < muteme; i++)
                        {
                            bool selm1 = m_Minutes1[i];
                            bool selm2 = m_Minutes2[i];
                            if (selm1 || selm2)
                            {
                                // Each minute is a vertical strip one sixtieth of the hour cell
                                // wide. Selection 2 takes precedence over selection 1 when both
                                // are set.
                                float deltax = (i - mutemps) * (float)rect.Width / 60.0f;
                                float minwidth = (float)rect.Width / 60.0f;
                                RectangleF rfminute = new RectangleF(rect.Left + deltax, rect.Top, minwidth, rect.Height);
                                if (selm2)
                                {
                                    g.FillRectangle(brushFill2, rfminute);
                                }
                                else if (selm1)
                                {
                                    g.FillRectangle(brushFill1, rfminute);
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Rows & cols
                // Lines and labels are drawn after the fills so they stay visible on top of them.
                g.DrawLine(penMain, 0, m_RowHeaderHeight, nWidth, m_RowHeaderHeight);
                y = m_RowHeaderHeight;
                for (int r = 0; r < 7; r++)
                {
                    int hy = (nHeight - y) / (7 - r);
                    y += hy;
                    g.DrawLine(penLine, 0, y, nWidth, y);
                    // Row r shows the weekday for DayOfWeek (r + 1) % 7, so the top row is Monday.
                    string strWeekday = GetWeekdayName((r + 1) % 7);
                    // Inflate(-2, 0) followed by Offset(4, 0) leaves the label box starting 6 px
                    // in, with a width 4 px less than the header width.
                    Rectangle rectIdx15 = new Rectangle(0, y - hy, m_ColHeaderWidth, hy);
                    rectIdx15.Inflate(-2, 0);
                    rectIdx15.Offset(4, 0);
                    g.DrawString(strWeekday, Font, brushText, rectIdx15, sfLeft);
                }
                g.DrawLine(penMain, m_ColHeaderWidth, 0, m_ColHeaderWidth, nHeight);
                x = m_ColHeaderWidth;
                for (int r = 0; r < 24; r++)
                {
                    int hx = (nWidth - x) / (24 - r);
                    x += hx;
                    g.DrawLine(penLine, x, 0, x, nHeight);
                    string strHour = r.ToString();
                    Rectangle rectIdx01 = new Rectangle(x - hx, 0, hx, m_RowHeaderHeight);
                    g.DrawString(strHour, Font, brushText, rectIdx01, sfLeft);
                }
                Rectangle rClient = new Rectangle(0, 0, nWidth - 1, nHeight - 1);
                g.DrawRectangle(penMain, rClient);
                #endregion

                #region Enlarged
                // The zoomed panel shows the chosen hour as one strip of 60 minutes, with a title
                // above and minute labels below. It is positioned over the zoomed cell.
                if (m_IsEnlarged)
                {
                    const int cello = 24;
                    const int celli = 8;
                    int cellmax = (nHeight - m_RowHeaderHeight) / 7;
                    // Preferred strip width is 14×30 = 420 px plus 24 px margins on each side. If
                    // that does not fit, it falls back to 360, 300 and then 240 px, and finally it
                    // is clamped to the available width.
                    int ctrlw = 14 * 30 + cello * 2;
                    // Height is a 16 px title, two 8 px inner margins, one grid row of strip, and
                    // 16 px for the minute labels.
                    int ctrlh = cellmax + 16 + celli * 2 + 16;
                    // The available width lets the panel reach 20 px into the weekday column,
                    // matching the left limit applied below.
                    int availw = nWidth + 20 - m_ColHeaderWidth - 1;
                    if (ctrlw > availw)
                    {
                        ctrlw = 12 * 30 + cello * 2;
                    }
                    if (ctrlw > availw)
                    {
                        ctrlw = 10 * 30 + cello * 2;
                    }
                    if (ctrlw > availw)
                    {
                        ctrlw = 8 * 30 + cello * 2;
                    }
                    ctrlw = Math.Min(ctrlw, availw);
                    int bgx = GetCenterCoordinateByIndex(m_ColHeaderWidth, 24, nWidth, m_EnlargedHour);
                    int bgy = GetCenterCoordinateByIndex(m_RowHeaderHeight, 7, nHeight, m_EnlargedDay);
                    Rectangle r = new Rectangle(
                        bgx - ctrlw / 2,
                        bgy - ctrlh / 2,
                        ctrlw,
                        ctrlh
                    );
                    // First the panel is moved left and up so it stays inside the picture. Then it
                    // is moved right and down so its left edge is no further left than 20 px
                    // before the grid and its top no higher than 10 px above it. The second move
                    // wins when both conflict.
                    r.Offset(-Math.Max(0, r.Right - nWidth + 1), -Math.Max(0, r.Bottom - nHeight + 1));
                    r.Offset(Math.Max(0, m_ColHeaderWidth - 20 - r.Left), Math.Max(0, m_RowHeaderHeight - 10 - r.Top));
                    g.FillRectangle(brushHeader, r);
                    g.DrawRectangle(Pens.Black, r);
                    Rectangle rSpot = new Rectangle(
                        r.Left + cello,
                        r.Top + 16 + celli,
                        r.Width - cello * 2,
                        cellmax
                    );
                    g.FillRectangle(brushBack, rSpot);
                    // Saved for mouse handling: clicks outside m_rEnlargedCtrl close the panel,
                    // and drags inside m_rEnlargedSpot edit minutes.
                    m_rEnlargedCtrl = r;
                    m_rEnlargedSpot = rSpot;
                    Rectangle rHeader = new Rectangle(
                        r.Left + cello,
                        r.Top + celli,
                        r.Width - cello * 2,
                        16
                    );
                    int hour2 = m_EnlargedHour + 1;
                    // For example, day 0 and hour 9 gives the Monday name followed by ",
                    // 09:00-10:00".
                    string str = GetWeekdayName((m_EnlargedDay + 1) % 7) + ", " + m_EnlargedHour.ToString("00") + ":00-" + hour2.ToString("00") + ":00";
                    g.DrawString(str, Font, brushText, rHeader);
                    Font font7 = CGraphic.GetFont(7);
                    // Draws labels 0, 5, …, 60 under the strip at the matching minute positions,
                    // using a 7-point font.
                    for (int i = 0; i < 13; i++)
                    {
                        int sec = i * 5;
                        string sstr = sec.ToString();
                        int sax = (int)Math.Round(rSpot.Left + rSpot.Width / 60f * sec, 0);
                        Rectangle srect = new Rectangle(sax - 6, rSpot.Bottom + 2, 20, 16);
                        g.DrawString(sstr, font7, brushText, srect, sfLeft);
                    }
                    int mutemps = m_EnlargedDay * 60 * 24 + m_EnlargedHour * 60;
                    int muteme = m_EnlargedDay * 60 * 24 + (m_EnlargedHour + 1) * 60;
                    for (int i = mutemps; i < muteme; i++)
                    {
                        bool selm1 = m_Minutes1[i];
                        bool selm2 = m_Minutes2[i];
                        if (selm1 || selm2)
                        {
                            float deltax = (float)(i - mutemps) * rSpot.Width / 60.0f;
                            float minwidth = rSpot.Width / 60.0f;
                            RectangleF rfminute = new RectangleF(rSpot.Left + deltax, rSpot.Top, minwidth, rSpot.Height);
                            if (selm2)
                            {
                                g.FillRectangle(brushFill2, rfminute);
                            }
                            else if (selm1)
                            {
                                g.FillRectangle(brushFill1, rfminute);
                            }
                        }
                    }
                    x = 0;
                    // Draws the 59 inner minute dividers with the same integer split that
                    // StopSelection uses to hit-test minutes. After step i, x is the right edge of
                    // minute i, so i % 5 == 4 gives a stronger line after every fifth minute.
                    for (int i = 0; i < 59; i++)
                    {
                        int sdx = (rSpot.Width - x) / (60 - i);
                        x += sdx;
                        if (i % 5 == 4)
                        {
                            g.DrawLine(penMain, rSpot.Left + x, rSpot.Top, rSpot.Left + x, rSpot.Bottom);
                        }
                        else
                        {
                            g.DrawLine(penLine, rSpot.Left + x, rSpot.Top, rSpot.Left + x, rSpot.Bottom);
                        }
                    }
                    g.DrawRectangle(penMain, rSpot);
                }
                #endregion

                brushText.Dispose();
                brushHeader.Dispose();
                brushFill1.Dispose();
                brushFill2.Dispose();
                brushBack.Dispose();
                penBorder.Dispose();
                penLine.Dispose();
                penMain.Dispose();
                sfCenter.Dispose();
                sfLeft.Dispose();
                g.Dispose();
            }
            catch (Exception e)
            {
                // Any drawing exception is shown in a message box instead of being thrown to the
                // caller.
                MessageBox.Show(e.ToString());
            }
        }
        /// <summary>
        /// Copies the finished backbmp onto topbmp, which the Paint handler uses as its source. It
        /// must run after DrawBackImage has created backbmp. topbmp is recreated when the
        /// PictureBox size changes.
        /// </summary>
        private void DrawImage(int x, int y)
        {
            try
            {
                if (pBox.Width <= 0 || pBox.Height <= 0) return;
                int nWidth = pBox.Width;
                int nHeight = pBox.Height;
                if (topbmp == null)
                {
                    topbmp = new Bitmap(nWidth, nHeight);
                }
                if (topbmp.Size != pBox.Size)
                {
                    topbmp.Dispose();
                    topbmp = new Bitmap(nWidth, nHeight);
                }
                Graphics g = Graphics.FromImage(topbmp);
                g.DrawImage(backbmp, 0, 0, nWidth, nHeight);
                g.Dispose();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        /// <summary>
        /// The order matters: rebuild the static image, copy it, then invalidate and call Update so
        /// Paint runs at once instead of waiting for the message queue.
        /// </summary>
        private void RedrawFullSelf()
        {
            DrawBackImage();
            DrawImage(0, 0);
            pBox.Invalidate();
            pBox.Update();
        }
        /// <summary>
        /// Closes any zoomed panel and repaints. Call this after SetPeriods1, SetPeriods2 or any
        /// color or flag change, because none of them redraw by themselves.
        /// </summary>
        public void Redraw()
        {
            m_IsEnlarged = false;
            m_EnlargedHour = -1;
            m_EnlargedDay = -1;
            RedrawFullSelf();
        }

        /// <summary>
        /// Inverts the layout split: the first cnt - mod cells are cell px wide and the last mod
        /// cells are cell + 1 wide. For example, with offs 30, cnt 24 and dim 344, x = 100 gives 70
        /// / 13 = 5, and x = 320 gives 22 + (290 - 286) / 14 = 22. Results are not clamped to
        /// 0..cnt-1.
        /// </summary>
        private int GetIndexByCoordinate(int offs, int cnt, int dim, int curpos)
        {
            int cell = (dim - offs) / cnt;
            int mod = dim - offs - cell * cnt;
            int res;
            if ((cnt - mod) * cell > curpos - offs)
            {
                res = (curpos - offs) / cell;
            }
            else
            {
                res = (cnt - mod) + (curpos - offs - ((cnt - mod) * cell)) / (cell + 1);
            }
            return res;
        }
        /// <summary>
        /// Returns the left or top edge of the cell containing curpos. idx * cell is increased by
        /// one pixel for each wider cell before idx. In the example above, idx 23 gives 30 + 299 +
        /// 1 = 330.
        /// </summary>
        private int GetGridCoordinateLow(int offs, int cnt, int dim, int curpos)
        {
            int cell = (dim - offs) / cnt;
            int mod = dim - offs - cell * cnt;
            int idx;
            if ((cnt - mod) * cell > curpos - offs)
            {
                idx = (curpos - offs) / cell;
            }
            else
            {
                idx = (cnt - mod) + (curpos - offs - ((cnt - mod) * cell)) / (cell + 1);
            }
            return offs + idx * cell + Math.Max(0, idx - cnt + mod);
        }
        /// <summary>
        /// Returns the far edge of the cell containing curpos, which is the low edge of the next
        /// cell. In the same example, idx 23 gives 30 + 312 + 2 = 344, the full width.
        /// </summary>
        private int GetGridCoordinateHigh(int offs, int cnt, int dim, int curpos)
        {
            int cell = (dim - offs) / cnt;
            int mod = dim - offs - cell * cnt;
            int idx;
            if ((cnt - mod) * cell > curpos - offs)
            {
                idx = (curpos - offs) / cell;
            }
            else
            {
                idx = (cnt - mod) + (curpos - offs - ((cnt - mod) * cell)) / (cell + 1);
            }
            return offs + (idx + 1) * cell + Math.Max(0, idx + 1 - cnt + mod);
        }
        /// <summary>
        /// Returns the pixel centre of cell idx, using the same edge formula as
        /// GetGridCoordinateLow plus half a narrow cell.
        /// </summary>
        private int GetCenterCoordinateByIndex(int offs, int cnt, int dim, int idx)
        {
            int cell = (dim - offs) / cnt;
            int mod = dim - offs - cell * cnt;
            return offs + idx * cell + Math.Max(0, idx - cnt + mod) + cell / 2;
        }
        /// <summary>
        /// Orders each pair so that the first value is the smaller one. This lets a drag in any
        /// direction produce a rectangle with non-negative width and height.
        /// </summary>
        private void UpdatePoints(int x1, int x2, int y1, int y2, out int tempx1, out int tempx2, out int tempy1, out int tempy2)
        {
            tempx1 = x1;
            tempx2 = x2;
            tempy1 = y1;
            tempy2 = y2;
            if (tempx1 > tempx2)
            {
                int t = tempx1;
                tempx1 = tempx2; tempx2 = t;
            }
            if (tempy1 > tempy2)
            {
                int t = tempy1;
                tempy1 = tempy2; tempy2 = t;
            }
        }

        /// <summary>
        /// Only records the anchor. Minutes change when the mouse is released.
        /// </summary>
        private void StartSelection(int x, int y)
        {
            m_IsSelecting = true;
            m_SelStartX = x;
            m_SelStartY = y;
        }

        /// <summary>
        /// Commits a drag to the array chosen by type. Ctrl clears the covered minutes, Shift
        /// toggles them, and otherwise they are set. The reversible frame is erased first because
        /// RedrawFullSelf repaints the picture underneath it.
        /// </summary>
        private void StopSelection(int x, int y, int type)
        {
            ClearReversible();
            m_IsSelecting = false;
            m_SelStopX = x;
            m_SelStopY = y;
            bool KeyCtrl = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            bool KeyShift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
            int tmp1x, tmp2x, tmp1y, tmp2y;
            UpdatePoints(m_SelStartX, m_SelStopX, m_SelStartY, m_SelStopY, out tmp1x, out tmp2x, out tmp1y, out tmp2y);
            if (m_IsEnlarged)
            {
                // The end point here is the raw mouse-up position. Rectangle.IntersectsWith needs
                // a strict overlap, so a click without a drag still marks the minute under the
                // pointer unless it lands exactly on a divider.
                Rectangle rMark = new Rectangle(tmp1x, tmp1y, tmp2x - tmp1x, tmp2y - tmp1y);
                int mutemps = m_EnlargedDay * 1440 + m_EnlargedHour * 60;
                int muteme = m_EnlargedDay * 1440 + (m_EnlargedHour + 1) * 60;
                bool[] selm = m_Minutes1;
                if (type == 2)
                {
                    selm = m_Minutes2;
                }
                int px = 0;
                for (int a = mutemps; a < muteme; a++)
                {
                    // Rebuilds each minute's pixel span with the same remainder split used to draw
                    // the dividers, so the minutes hit match the strips shown.
                    int dx = (m_rEnlargedSpot.Width - px) / (60 - (a - mutemps));
                    px += dx;
                    Rectangle rMinute = new Rectangle(m_rEnlargedSpot.Left + px - dx, m_rEnlargedSpot.Top, dx, m_rEnlargedSpot.Height);
                    if (rMark.IntersectsWith(rMinute))
                    {
                        if (KeyCtrl)
                        {
                            selm[a] = false;
                        }
                        else if (KeyShift)
                        {
                            selm[a] = !selm[a];
                        }
                        else
                        {
                            selm[a] = true;
                        }
                    }
                }
            }
            else
            {
                // Without the zoom, edits work on whole hours: every cell the mark touches has all
                // 60 of its minutes changed.
                Rectangle rMark = new Rectangle(tmp1x, tmp1y, tmp2x - tmp1x, tmp2y - tmp1y);
                int nWidth = pBox.Width;
                int nHeight = pBox.Height;
                y = m_RowHeaderHeight;
                for (int r = 0; r < 7; r++)
                {
                    int dy = (nHeight - y) / (7 - r);
                    y += dy;
                    x = m_ColHeaderWidth;
                    for (int c = 0; c < 24; c++)
                    {
                        int dx = (nWidth - x) / (24 - c);
                        x += dx;
                        Rectangle xy = new Rectangle(x - dx, y - dy, dx, dy);
                        int mutemps = r * 60 * 24 + c * 60;
                        int muteme = r * 60 * 24 + (c + 1) * 60;
                        bool[] selm = m_Minutes1;
                        if (type == 2)
                        {
                            selm = m_Minutes2;
                        }
                        if (rMark.IntersectsWith(xy))
                        {
                            for (int a = mutemps; a < muteme; a++)
                            {
                                if (KeyCtrl)
                                {
                                    selm[a] = false;
                                }
                                else if (KeyShift)
                                {
                                    selm[a] = !selm[a];
                                }
                                else
                                {
                                    selm[a] = true;
                                }
                            }
                        }
                    }
                }
            }
            RedrawFullSelf();
        }
        /// <summary>
        /// Erases the previous frame while m_SelStop still holds the old point, then draws the
        /// frame for the new point.
        /// </summary>
        private void UpdateSelection(int x, int y)
        {
            ClearReversible();
            m_SelStopX = x;
            m_SelStopY = y;
            this.DrawReversible();
            m_IsReversDrawn = true;
        }

        /// <summary>
        /// Draws the same frame again to cancel the inversion, then marks the frame as gone.
        /// </summary>
        private void ClearReversible()
        {
            if (m_IsReversDrawn)
            {
                this.DrawReversible();
            }
            m_IsReversDrawn = false;
        }

        /// <summary>
        /// Clamps the stop point to the strip or the grid, then snaps the rectangle outward to
        /// whole cells so the frame shows what StopSelection will change. Clamping writes back into
        /// m_SelStopX and m_SelStopY but repeats the same result, so a second call erases the frame
        /// exactly. DrawReversibleFrame works in screen coordinates, hence RectangleToScreen.
        /// </summary>
        private void DrawReversible()
        {
            if (m_IsEnlarged)
            {
                if (m_SelStopX < m_rEnlargedSpot.Left) m_SelStopX = m_rEnlargedSpot.Left;
                if (m_SelStopX > m_rEnlargedSpot.Right) m_SelStopX = m_rEnlargedSpot.Right;
                if (m_SelStopY < m_rEnlargedSpot.Top) m_SelStopY = m_rEnlargedSpot.Top;
                if (m_SelStopY > m_rEnlargedSpot.Bottom) m_SelStopY = m_rEnlargedSpot.Bottom;
                int tmp1x, tmp2x, tmp1y, tmp2y;
                UpdatePoints(m_SelStartX, m_SelStopX, m_SelStartY, m_SelStopY, out tmp1x, out tmp2x, out tmp1y, out tmp2y);

                // The helpers take the far edge as an absolute coordinate, so the strip's left
                // edge plus its width is passed as dim. In the zoomed view the frame always spans
                // the full strip height.
                tmp1x = GetGridCoordinateLow(m_rEnlargedSpot.Left, 60, m_rEnlargedSpot.Width + m_rEnlargedSpot.Left, tmp1x);
                tmp1y = m_rEnlargedSpot.Top;
                tmp2x = GetGridCoordinateHigh(m_rEnlargedSpot.Left, 60, m_rEnlargedSpot.Width + m_rEnlargedSpot.Left, tmp2x);
                tmp2y = m_rEnlargedSpot.Bottom;
                if (tmp2x > m_rEnlargedSpot.Right)
                {
                    tmp2x = m_rEnlargedSpot.Right;
                }
                if (tmp2y > m_rEnlargedSpot.Bottom)
                {
                    tmp2y = m_rEnlargedSpot.Bottom;
                }

                // Inset by one pixel so the dashed frame sits inside the strip border rather than
                // on it.
                Rectangle rRev = new Rectangle(tmp1x + 1, tmp1y + 1, tmp2x - tmp1x - 1, tmp2y - tmp1y - 1);
                rRev = pBox.RectangleToScreen(rRev);
                ControlPaint.DrawReversibleFrame(rRev, Color.White, FrameStyle.Dashed);
                return;
            }
            if (m_SelStopX < m_ColHeaderWidth) m_SelStopX = m_ColHeaderWidth;
            if (m_SelStopX > pBox.Width) m_SelStopX = pBox.Width;
            if (m_SelStopY < m_RowHeaderHeight) m_SelStopY = m_RowHeaderHeight;
            if (m_SelStopY > pBox.Height) m_SelStopY = pBox.Height;
            int tmp1x2, tmp2x2, tmp1y2, tmp2y2;
            UpdatePoints(m_SelStartX, m_SelStopX, m_SelStartY, m_SelStopY, out tmp1x2, out tmp2x2, out tmp1y2, out tmp2y2);

            int nWidth = pBox.Width;
            int nHeight = pBox.Height;

            tmp1x2 = GetGridCoordinateLow(m_ColHeaderWidth, 24, nWidth, tmp1x2);
            tmp1y2 = GetGridCoordinateLow(m_RowHeaderHeight, 7, nHeight, tmp1y2);
            tmp2x2 = GetGridCoordinateHigh(m_ColHeaderWidth, 24, nWidth, tmp2x2);
            tmp2y2 = GetGridCoordinateHigh(m_RowHeaderHeight, 7, nHeight, tmp2y2);
            if (tmp2x2 > nWidth)
            {
                tmp2x2 = nWidth;
            }
            if (tmp2y2 > nHeight)
            {
                tmp2y2 = nHeight;
            }

            Rectangle rRev2 = new Rectangle(tmp1x2, tmp1y2, tmp2x2 - tmp1x2, tmp2y2 - tmp1y2);
            rRev2 = pBox.RectangleToScreen(rRev2);
            ControlPaint.DrawReversibleFrame(rRev2, Color.White, FrameStyle.Dashed);
        }

        /// <summary>
        /// Converts the right-clicked point to an hour column and a weekday row. The redraw then
        /// computes the panel rectangles that the mouse handlers need.
        /// </summary>
        private void Enlarge(int x, int y)
        {
            m_IsEnlarged = true;
            int nWidth = pBox.Width;
            int nHeight = pBox.Height;
            m_EnlargedHour = GetIndexByCoordinate(m_ColHeaderWidth, 24, nWidth, x);
            m_EnlargedDay = GetIndexByCoordinate(m_RowHeaderHeight, 7, nHeight, y);
            RedrawFullSelf();
        }
        /// <summary>
        /// Same as Redraw: clears the zoom state and repaints.
        /// </summary>
        public void StopEnlarge()
        {
            m_IsEnlarged = false;
            m_EnlargedHour = -1;
            m_EnlargedDay = -1;
            RedrawFullSelf();
        }

        private void pBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A left click in the header corner, when swatches are shown, only changes the active
            // selection. The picture is redrawn only if the choice actually changed, so the dot
            // moves.
            if (m_UseFill2 && e.X < m_ColHeaderWidth && e.Y < m_RowHeaderHeight && e.Button == MouseButtons.Left)
            {
                int m_OldFillPen = m_ActiveFillPen;
                if (e.X < m_ColHeaderWidth / 2)
                {
                    m_ActiveFillPen = 1;
                }
                else
                {
                    m_ActiveFillPen = 2;
                }
                if (m_OldFillPen != m_ActiveFillPen)
                {
                    RedrawFullSelf();
                }
                return;
            }
            if (e.Button == MouseButtons.Left)
            {
                if (m_IsEnlarged)
                {
                    // A click outside the panel or a double-click closes it. A click on the
                    // panel's title or labels does nothing, and only the strip starts a drag.
                    if (!m_rEnlargedCtrl.Contains(e.X, e.Y) || e.Clicks > 1)
                    {
                        StopEnlarge();
                    }
                    else if (m_rEnlargedSpot.Contains(e.X, e.Y))
                    {
                        StartSelection(e.X, e.Y);
                    }
                }
                else if (e.X > m_ColHeaderWidth && e.Y > m_RowHeaderHeight)
                {
                    StartSelection(e.X, e.Y);
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (m_IsEnlarged)
                {
                    StopEnlarge();
                }
                else if (e.X > m_ColHeaderWidth && e.Y > m_RowHeaderHeight && WithMinutes)
                {
                    Enlarge(e.X, e.Y);
                }
            }
        }

        /// <summary>
        /// The frame follows the pointer only while a drag is active. Both branches behave the
        /// same.
        /// </summary>
        private void pBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_IsEnlarged)
            {
                if (m_IsSelecting)
                {
                    UpdateSelection(e.X, e.Y);
                }
            }
            else
            {
                if (m_IsSelecting)
                {
                    UpdateSelection(e.X, e.Y);
                }
            }
        }

        /// <summary>
        /// Releasing the button commits the drag to whichever selection is active at that moment.
        /// </summary>
        private void pBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (m_IsEnlarged)
            {
                if (m_IsSelecting)
                {
                    StopSelection(e.X, e.Y, m_ActiveFillPen);
                }
            }
            else
            {
                if (m_IsSelecting)
                {
                    StopSelection(e.X, e.Y, m_ActiveFillPen);
                }
            }
        }

        /// <summary>
        /// Only the frame is erased. The drag stays active, so moving back in draws it again.
        /// </summary>
        private void pBox_MouseLeave(object sender, EventArgs e)
        {
            ClearReversible();
        }

        /// <summary>
        /// At run time, the frame is erased before painting because repainting overwrites the
        /// inverted pixels and would leave m_IsReversDrawn wrong. Only the clip region of topbmp is
        /// copied. In the designer both images are rebuilt on every paint.
        /// </summary>
        private void pBox_Paint(object sender, PaintEventArgs e)
        {
            if (!DesignMode)
            {
                try
                {
                    ClearReversible();
                    e.Graphics.DrawImage(topbmp, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            else
            {
                DrawBackImage();
                DrawImage(0, 0);
                e.Graphics.FillRectangle(Brushes.White, pBox.ClientRectangle);
                e.Graphics.DrawRectangle(Pens.Black, 0, 0, pBox.ClientRectangle.Width - 1, pBox.ClientRectangle.Height - 1);
                e.Graphics.DrawImage(topbmp, pBox.ClientRectangle);
            }
        }
        /// <summary>
        /// Rebuilds both bitmaps at the new size, since the cell sizes and the zoomed panel depend
        /// on the PictureBox dimensions.
        /// </summary>
        private void pBox_SizeChanged(object sender, System.EventArgs e)
        {
            RedrawFullSelf();
        }
    }
}
