/*
 * Draws a 24-hour clock dial in a picture box and lets the user pick one time, or a start and end
 * time, by pointing at its ring of hour sectors. RedrawPicture renders the static dial into a back
 * bitmap. Hover and clear steps copy that into a front bitmap, add the hover arc and status text,
 * and the box paints from the front bitmap. The minute marker and the period wedge go straight to
 * the screen through DrawReversible. Right-click and the wheel enlarge one hour so its minutes can
 * be picked, which shifts every sector. Left clicks fill the start and end times and raise the
 * selection events, and most handlers log exceptions instead of throwing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public class lanvariaCalendarTimeCtrl : System.Windows.Forms.UserControl
	{
        //Задаваемые параметры
        private Color m_ColorDefault = Color.SteelBlue;
        /// <summary>
        /// Read only in ShowMinuteText, where a brush of this colour replaces the default text
        /// brush when its time comparison matches.
        /// </summary>
        private Color m_ColorCurrentMinuteArc = Color.Red;
        /// <summary>
        /// Left as White, CreateGDI replaces it with a tint derived from m_ColorDefault and
        /// m_HoverTransparency; any other colour is kept as set.
        /// </summary>
        private Color m_ColorSelectedSector = Color.White;
        /// <summary>
        /// White suppresses the frame in RedrawPicture, and Black is drawn with the translucent
        /// text brush instead of solid black.
        /// </summary>
        private Color m_ColorBorder = Color.Black;
        /// <summary>
        /// Degrees added to the position of hour 0. With no enlarged hour m_NewStartAngle equals
        /// this value, so 90 turns hour 0's opening divider from straight up to the right.
        /// </summary>
        private int m_StartDegree = 0;
        /// <summary>
        /// ctPeriod lets a second click set an end time; ctMoment makes every click replace the
        /// start and drop any end.
        /// </summary>
        private ECalendarType m_Type = ECalendarType.ctPeriod;

        /// <summary>
        /// Degrees the enlarged hour grows per step of m_SizedHourValue, on top of its 15° base.
        /// With 1 step and 120 the sector spans 135°, and the other 23 hours share 225°, about
        /// 9.78° each.
        /// </summary>
        private float m_SizingIdentityAngleChangeCoef = 120;
        /// <summary>
        /// Upper bound for m_SizedHourValue; with the default 1, right-click and the wheel switch
        /// between the even dial and one enlargement step.
        /// </summary>
        private int m_SizinghourMaxValue = 1;
        /// <summary>
        /// Alpha 0–255 for the hover pen, hover brush, status strip and minute label background,
        /// and an input to the derived selected-sector colour.
        /// </summary>
        private int m_HoverTransparency = 30;
        /// <summary>
        /// Pixel height of the bottom strip. A third of it is also taken off the height before the
        /// dial is sized and centred, and 0 turns off status text in UpdateStatus.
        /// </summary>
        private int m_StatusHeight = 24;

        //Получаемые значения
        private int m_ActiveYear = DateTime.Now.Year;
        /// <summary>
        /// Hour under the pointer as last computed by UpdateHover, -1 before any hover; click times
        /// and the minute ring read it.
        /// </summary>
        private int m_ActiveHour = -1;
        /// <summary>
        /// Minute parsed from the label in ShowMinuteText and set to 0 by ClearHover; click times
        /// use it only while an hour is enlarged.
        /// </summary>
        private int m_ActiveMinute = -1;
        /// <summary>
        /// Start and end of the choice. Only m_Date1Selected and m_Date2Selected say whether they
        /// hold a value, and clicks store them on 1 January 1900.
        /// </summary>
        private System.DateTime m_Date1 = DateTime.MinValue;
        private System.DateTime m_Date2 = DateTime.MinValue;

        //Промежуточные переменные для оптимизации times
        private int m_HourSelected = -1000;
        /// <summary>
        /// -1000 in this group marks "nothing hovered yet". UpdateHover compares new values against
        /// these to decide what to redraw, and ClearHover and InitVariables put the marker back.
        /// </summary>
        private int m_MinuteSelected = -1000;
        private float m_HourStartAngle = -1000;
        private float m_MinuteAngle = -1000;
        /// <summary>
        /// End points of the last minute marker relative to the dial centre, kept so the same line
        /// can be passed to DrawReversible again before the next one.
        /// </summary>
        private int m_minuteX1 = -1000;
        private int m_minuteY1 = -1000;
        private int m_minuteX2 = -1000;
        private int m_minuteY2 = -1000;
        /// <summary>
        /// Last period wedge in DrawArc degrees, start kept at or below stop; a redraw happens only
        /// when they change or the hour changes.
        /// </summary>
        private float m_StartSelectionArcAngle = -1000;
        private float m_StopSelectionArcAngle = -1000;
        /// <summary>
        /// Rotation totals at the two edges of the enlarged hour, written by RedrawPicture.
        /// </summary>
        private float m_StartLargehourAngle = -1000;
        private float m_StopLargehourAngle = -1000;
        /// <summary>
        /// Angle at which hour 0's sector begins once enlargement shifts the layout; UpdateHover
        /// subtracts it from the pointer angle.
        /// </summary>
        private float m_NewStartAngle = -1000;

        /// <summary>
        /// Index 0–23 of the enlarged hour, or -1 when every hour has the same 15° width.
        /// </summary>
        private int m_SizedHourIndx = -1;

        //Обобщающие координаты
        private float m_SmallHourAngle;
        private float m_LargeHourAngle;
        private float m_LargeMinuteAngle;
        /// <summary>
        /// Fractions of m_Size2, half the dial size: main ring at 0.6, hour labels at 0.7, minute
        /// label at 0.5, selection wedge at 0.35.
        /// </summary>
        private float m_RadiusMainCircleCoef = 0.6f;
        private float m_RadiusHourCoef = 0.7f;
        private float m_RadiusMinuteNum = 0.5f;
        private float m_RadiusSelectedSector = 0.35f;

        //Кисти, ручки и шрифты
        private Pen m_PenMainCircle;
        private Pen m_PenminuteArcDivider;
        private Pen m_PenminuteArc;
        private Pen m_PenHover;
        private Pen m_PenWhiteDivider;
        private Pen m_PenThickDefaultColor;
        /// <summary>
        /// The hover ring is centred at 0.6 + 0.03 of m_Size2 with a pen 0.24 of m_Size wide; the
        /// pen's half-width equals IsHover's ±0.24·m_Size2 band, so the drawn arc matches the hit
        /// area.
        /// </summary>
        private float m_HoverWidthCoef = 0.24f;
        private float m_HoverOffset = 0.03f;
        private float m_WidthMainCircleCoef = 0.02f;
        private float m_WidthDividerCoef = 0.00666f;
        
        private Font m_FontHour;
        private Font m_FontMiddle;
        private Font m_FontMiddle2;
        private Font m_FontThiner;

        /// <summary>
        /// Font sizes are pixels derived from m_Size: base 0.04, middle ×0.9, title and status
        /// ×0.85, thin ×0.7; at m_Size 280 the base font is about 11.2 px.
        /// </summary>
        private float m_FontSizeCoef = 0.04f;
        private float m_FontMiddleSizeDopCoef = 0.9f;
        private float m_FontMiddle2SizeDopCoef = 0.85f;
        private float m_FontRectHeightCoef = 0.05f;

        private Brush m_BrushColorText;
        private Brush m_BrushLighterText;
        private Brush m_BrushHover;

        private StringFormat m_sf;
        private StringFormat m_sfLeft;

        /// <summary>
        /// m_UnderBitmap holds the static dial from RedrawPicture. m_Bitmap is a copy of it plus
        /// hover arc and status text, and is what CBox_Paint shows. m_minuteBitmap backs the minute
        /// label.
        /// </summary>
        private Bitmap m_Bitmap;
        private Bitmap m_UnderBitmap;
        private Bitmap m_minuteBitmap;

        //Крестик закрытия формы
        private int m_CloseCrossCoordX = 4;
        /// <summary>
        /// Close cross offsets from the top-right corner and its size, in pixels.
        /// </summary>
        private int m_CloseCrossCoordY = 3;
        private int m_CloseCrossSize = 9;

        /// <summary>
        /// These flags, not the date values, decide what TimeStart and TimeStop return and what the
        /// status strip shows.
        /// </summary>
        private bool m_Date1Selected = false;
        private bool m_Date2Selected = false;

        private System.Globalization.Calendar m_Calendar;

        /// <summary>
        /// m_Size is 1.03 times the smaller of the width and the height minus a third of the status
        /// height, so the dial slightly overfills the box; m_Size2 is half of it.
        /// </summary>
        private float m_Size;
        private float m_Size2;
        private int m_Width;
        private int m_Height;
        /// <summary>
        /// Dial centre in CBox client pixels; mouse coordinates are made relative to it before hit
        /// tests.
        /// </summary>
        private int m_CenterX;
        private int m_CenterY;
        /// <summary>
        /// Enlargement steps, 0..m_SizinghourMaxValue. After RedrawPicture, 0 and an index of -1 go
        /// together.
        /// </summary>
        private int m_SizedHourValue = 0;

        /// <summary>
        /// CBox fills the control and shows the dial; MinuteBox floats over it with the hovered
        /// minute; CrossBox is the close button.
        /// </summary>
        private System.Windows.Forms.PictureBox CBox;
        private System.Windows.Forms.PictureBox MinuteBox;
		private System.ComponentModel.Container components = null;
        private Rectangle m_YearBoxRect;
        private Rectangle m_ToMinuteBoxRect;
        /// <summary>
        /// True while the pointer is over CrossBox; chooses its highlighted painting.
        /// </summary>
        private bool OverCross = false;
        private System.Windows.Forms.PictureBox CrossBox;

        /// <summary>
        /// Raised after a click that leaves only the start time chosen, or when no period handler
        /// is attached.
        /// </summary>
        public event SelectedFirstDate_handler OnSelectedFirstDate;

        /// <summary>
        /// Raised after a click that leaves both times chosen, with start not after end.
        /// </summary>
        public event SelectedPeriod_handler OnSelectedPeriod;

        /// <summary>
        /// Raised when the close cross is clicked.
        /// </summary>
        public event CloseCrossClicked_handler OnCloseCrossClicked;

        /// <summary>
        /// Builds the child boxes, sets the font through CGraphic.UpdateFont, and creates pens,
        /// fonts and bitmaps for the designer size before any resize happens.
        /// </summary>
        public lanvariaCalendarTimeCtrl()
		{
			InitializeComponent();
            m_Calendar = System.Globalization.CultureInfo.InvariantCulture.Calendar;

            this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);

            this.CreateGDI();

            // The wheel is hooked here rather than in the designer code; MinuteBox forwards its
            // own wheel events to the same handler.
            this.MouseWheel += new MouseEventHandler(lanvariaCalendarTimeCtrl_MouseWheel);
        }

        protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();

                    this.DisposeGDI();
                }
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout: CBox docks to fill and receives the dial's mouse events; the two small
		/// boxes start hidden until CreateGDI sizes and shows them.
		/// </summary>
		private void InitializeComponent()
		{
            this.CBox = new System.Windows.Forms.PictureBox();
            this.MinuteBox = new System.Windows.Forms.PictureBox();
            this.CrossBox = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // CBox
            // 
            this.CBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CBox.Location = new System.Drawing.Point(0, 0);
            this.CBox.Name = "CBox";
            this.CBox.Size = new System.Drawing.Size(272, 280);
            this.CBox.TabIndex = 0;
            this.CBox.TabStop = false;
            this.CBox.Resize += new System.EventHandler(this.CBox_Resize);
            this.CBox.VisibleChanged += new System.EventHandler(this.CBox_VisibleChanged);
            this.CBox.Paint += new System.Windows.Forms.PaintEventHandler(this.CBox_Paint);
            this.CBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CBox_MouseUp);
            this.CBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CBox_MouseMove);
            this.CBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CBox_MouseDown);
            // 
            // MinuteBox
            // 
            this.MinuteBox.BackColor = System.Drawing.Color.Transparent;
            this.MinuteBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MinuteBox.Location = new System.Drawing.Point(184, 8);
            this.MinuteBox.Name = "MinuteBox";
            this.MinuteBox.Size = new System.Drawing.Size(24, 16);
            this.MinuteBox.TabIndex = 2;
            this.MinuteBox.TabStop = false;
            this.MinuteBox.Visible = false;
            this.MinuteBox.Paint += new System.Windows.Forms.PaintEventHandler(this.MinuteBox_Paint);
            this.MinuteBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MinuteBox_MouseUp);
            this.MinuteBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MinuteBox_MouseMove);
            this.MinuteBox.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.MinuteBox_MouseWheel);
            this.MinuteBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MinuteBox_MouseDown);
            // 
            // CrossBox
            // 
            this.CrossBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CrossBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CrossBox.Location = new System.Drawing.Point(216, 8);
            this.CrossBox.Name = "CrossBox";
            this.CrossBox.Size = new System.Drawing.Size(8, 8);
            this.CrossBox.TabIndex = 3;
            this.CrossBox.TabStop = false;
            this.CrossBox.Visible = false;
            this.CrossBox.Click += new System.EventHandler(this.CrossBox_Click);
            this.CrossBox.Paint += new System.Windows.Forms.PaintEventHandler(this.CrossBox_Paint);
            this.CrossBox.MouseHover += new System.EventHandler(this.CrossBox_MouseHover);
            this.CrossBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CrossBox_MouseMove);
            this.CrossBox.MouseLeave += new System.EventHandler(this.CrossBox_MouseLeave);
            // 
            // lanvariaCalendarTimeCtrl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.CrossBox);
            this.Controls.Add(this.MinuteBox);
            this.Controls.Add(this.CBox);
            this.Name = "lanvariaCalendarTimeCtrl";
            this.Size = new System.Drawing.Size(272, 280);
            this.VisibleChanged += new System.EventHandler(this.lanvariaCalendarTimeCtrl_VisibleChanged);
            this.Load += new System.EventHandler(this.lanvariaCalendarTimeCtrl_Load);
            this.MouseLeave += new System.EventHandler(this.lanvariaCalendarTimeCtrl_MouseLeave);
            this.ResumeLayout(false);

		}

        /// <summary>
        /// Основной цвет
        /// </summary>
        public Color ColorDefault
        {
            get { return m_ColorDefault; }
            set 
            { 
                // Pens and brushes take this colour only in CreateGDI, so a change shows after the
                // next resize rebuilds them.
                m_ColorDefault = value; 
            }
        }

        /// <summary>
        /// Цвет текущей минутной дуги
        /// </summary>
        public Color ColorCurrentMinuteArc
        {
            get { return m_ColorCurrentMinuteArc; }
            set
            {
                m_ColorCurrentMinuteArc = value;
            }
        }
        
        /// <summary>
        /// Цвет выбранного сектора
        /// </summary>
        public Color ColorSelectedSector
        {
            get { return m_ColorSelectedSector; }
            set
            {
                // Any colour other than White set here bypasses the tint CreateGDI would derive.
                m_ColorSelectedSector = value;
            }
        }

        /// <summary>
        /// Цвет рамки
        /// </summary>
        public Color ColorBorder
        {
            get { return m_ColorBorder; }
            set
            {
                m_ColorBorder = value;
            }
        }

        /// <summary>
        /// Начальное смещение угла
        /// </summary>
        public int StartDegree
        {
            get { return m_StartDegree; }
            set 
            {
                // Read by RedrawPicture, so the rotation shows on the next redraw.
                m_StartDegree = value;
            }
        }

        /// <summary>
        /// Тип календаря
        /// </summary>
        public ECalendarType Type
        {
            get { return m_Type; }
            set 
            {
                // Unlike the other setters this redraws at once, so the caption switches between
                // range and single-time wording.
                m_Type = value;
                this.RedrawFullSelf();
            }
        }

        /// <summary>
        /// Размер часового сектора, занимаемого одним единичным значением
        /// </summary>
        public float SizinghourIdentityAngleChange
        {
            get { return m_SizingIdentityAngleChangeCoef; }
            set
            {
                // Takes effect at the next RedrawPicture, where steps times this coefficient set
                // the enlarged width.
                m_SizingIdentityAngleChangeCoef = value;
            }
        }

        /// <summary>
        /// Максимальное значение расширения часового сектора
        /// </summary>
        public int SizinghourMaxTimes
        {
            get { return m_SizinghourMaxValue; }
            set
            {
                // Lowering it does not shrink an already enlarged hour until the wheel or a
                // right-click clamps the value.
                m_SizinghourMaxValue = value;
            }
        }

        /// <summary>
        /// Прозрачность выделения сектора
        /// </summary>
        public int HoverSectorsTransparency
        {
            get { return m_HoverTransparency; }
            set
            {
                // Used only when CreateGDI builds the brushes and derives the selected-sector
                // tint.
                m_HoverTransparency = value;
            }
        }

        /// <summary>
        /// Высота статус-бара внизу ul календаря
        /// </summary>
        public int StatusBarHeight
        {
            get { return m_StatusHeight; }
            set
            {
                // Feeds layout in CreateGDI and the strip drawing, so set it before the control is
                // sized.
                m_StatusHeight = value;
            }
        }

        /// <summary>
        /// Время выбранной даты
        /// </summary>
        public DateTime TimeStart
        {
            get
            {
                // An unset start reads as DateTime.MinValue.
                if (m_Date1Selected)
                    return m_Date1;
                else
                    return DateTime.MinValue;
            }
            set 
            { 
                // DateTime.MinValue clears the start. Nothing is redrawn here, so the status strip
                // changes on the next redraw.
                m_Date1 = value;
                if (m_Date1 != DateTime.MinValue)
                    m_Date1Selected = true;
                else
                    m_Date1Selected = false;
            }
        }

        public DateTime TimeStop
        {
            get
            {
                // An unset end reads as DateTime.MaxValue, not MinValue.
                if (m_Date2Selected)
                    return m_Date2;
                else
                    return DateTime.MaxValue;
            }
            set 
            { 
                // Clears only on DateTime.MinValue, as TimeStart does; any other value, MaxValue
                // included, marks the end as chosen.
                m_Date2 = value;
                if (m_Date2 != DateTime.MinValue)
                    m_Date2Selected = true;
                else
                    m_Date2Selected = false;
            }
        }

        /// <summary>
        /// Derives every size from the picture box, so it must run again on resize. Errors are
        /// logged rather than thrown.
        /// </summary>
        private void CreateGDI()
        {
            try
            {
                // Example with a 272×280 client area and status height 24: m_Size = min(272,
                // 272)·1.03 = 280.16, m_Size2 = 140.08, centre (136, 136).
                m_Width = CBox.ClientRectangle.Width;
                m_Height = CBox.ClientRectangle.Height;
                m_Size = Math.Min(m_Width, m_Height - m_StatusHeight/3) * 1.03f;
                m_Size2 = m_Size / 2;
                m_CenterX = m_Width / 2;
                m_CenterY = (m_Height - m_StatusHeight/3) / 2;

                // Designer borders served only the layout; they are removed here and the boxes
                // shown.
                this.CBox.BorderStyle = BorderStyle.None;
                this.CBox.Visible = true;

                // MinuteBox follows the base font size: at m_Size 280.16 it is ceil(14.57) = 15 by
                // ceil(11.21) = 12 pixels.
                this.MinuteBox.Width = (int)Math.Ceiling(m_Size * m_FontSizeCoef * 1.3);
                this.MinuteBox.Height = (int)Math.Ceiling(m_Size * m_FontSizeCoef);
                this.MinuteBox.BorderStyle = BorderStyle.None;
                this.MinuteBox.Visible = true;

                //Крестик закрытия формы
                this.CrossBox.Width = m_CloseCrossSize + 6;
                this.CrossBox.Height = m_CloseCrossSize + 6;
                this.CrossBox.Left = m_Width - m_CloseCrossCoordX - CrossBox.Width;
                this.CrossBox.Top = m_CloseCrossCoordY;
                this.CrossBox.BorderStyle = BorderStyle.None;
                this.CrossBox.Visible = true;
                
                // Both rectangles are relative to the dial centre and centred horizontally. At
                // m_Size 280.16 the first is (-31, 20, 62, 10) and the second (-59, -31, 118, 30),
                // just above it.
                int xxx = (int)Math.Round(m_Size * 0.22, 0);
                int yyy = (int)Math.Round(m_Size * m_FontSizeCoef * m_FontMiddleSizeDopCoef, 0);
                this.m_YearBoxRect = new Rectangle( - xxx/2, - yyy/2 + (int)Math.Round(m_Size2 * 0.18, 0), xxx, yyy);

                int xxx2 = (int)Math.Round(m_Size * 0.42, 0);
                int yyy2 = (int)Math.Round(m_Size * m_FontSizeCoef * 2.7, 0);
                this.m_ToMinuteBoxRect = new Rectangle( - xxx2/2, m_YearBoxRect.Top - yyy2 - (int)Math.Round(m_Size2 * 0.15, 0), xxx2, yyy2);

                // The bitmaps match the CBox client size, so they have to be rebuilt whenever it
                // changes, as CBox_Resize does.
                m_Bitmap = new Bitmap(m_Width, m_Height);
                m_UnderBitmap = new Bitmap(m_Width, m_Height);
                m_minuteBitmap = new Bitmap(this.MinuteBox.Width, this.MinuteBox.Height);

                // Main ring width is 2% of m_Size, about 5.6 px at m_Size 280.
                m_PenMainCircle = new Pen(m_ColorDefault, m_Size*m_WidthMainCircleCoef);
                m_PenMainCircle.StartCap = System.Drawing.Drawing2D.LineCap.Flat;
                m_PenMainCircle.EndCap = System.Drawing.Drawing2D.LineCap.Flat;

                // Thin round-capped pen in the default colour; CrossBox_Paint clones it for the
                // cross.
                m_PenThickDefaultColor = new Pen(m_ColorDefault, m_Size*m_WidthDividerCoef);
                m_PenThickDefaultColor.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                m_PenThickDefaultColor.EndCap = System.Drawing.Drawing2D.LineCap.Round;

                float darkerIndex = 0.9f;
                // Each RGB channel is scaled by 0.9 and floored, giving a slightly darker shade of
                // the default colour.
                m_PenminuteArc = new Pen(Color.FromArgb((int)Math.Floor(m_ColorDefault.R * darkerIndex), (int)Math.Floor(m_ColorDefault.G * darkerIndex), (int)Math.Floor(m_ColorDefault.B * darkerIndex)), m_Size*m_WidthMainCircleCoef);
                m_PenminuteArc.StartCap = System.Drawing.Drawing2D.LineCap.Flat;
                m_PenminuteArc.EndCap = System.Drawing.Drawing2D.LineCap.Flat;
                m_PenminuteArc.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;

                m_PenminuteArcDivider = new Pen(Color.White, m_Size*m_WidthMainCircleCoef);
                m_PenminuteArcDivider.StartCap = System.Drawing.Drawing2D.LineCap.Square;
                m_PenminuteArcDivider.EndCap = System.Drawing.Drawing2D.LineCap.Square;

                // Thin white pen that draws the hour dividers over the ring, cutting it into
                // sectors.
                m_PenWhiteDivider = new Pen(Color.White, m_Size*m_WidthDividerCoef);

                m_FontHour = new Font("Arial", m_Size * m_FontSizeCoef, FontStyle.Regular, GraphicsUnit.Pixel);
                m_FontMiddle = new Font("Arial", m_Size * m_FontSizeCoef * m_FontMiddleSizeDopCoef, FontStyle.Regular, GraphicsUnit.Pixel);
                m_FontMiddle2 = new Font("Arial", m_Size * m_FontSizeCoef * m_FontMiddle2SizeDopCoef, FontStyle.Regular, GraphicsUnit.Pixel);
                m_FontThiner = new Font("Arial", m_Size * m_FontSizeCoef * 0.7f, FontStyle.Regular, GraphicsUnit.Pixel);

                m_BrushColorText = new SolidBrush(m_ColorDefault);

                // Alpha 70 makes the faint brush also used for a Black border and the close box
                // outline.
                m_BrushLighterText = new SolidBrush(Color.FromArgb(70, m_ColorDefault));

                // One translucent colour drives the hover pen, hover brush, status strip and
                // minute label background.
                Color hoverColor = Color.FromArgb(m_HoverTransparency, m_ColorDefault);
                m_PenHover = new Pen(hoverColor, (float)(m_Size*m_HoverWidthCoef));

                // Each channel becomes c + (256 − c)·(256 − alpha)/256, with integer division
                // before rounding. SteelBlue (70, 130, 180) at alpha 30 gives (234, 241, 247). The
                // field is overwritten, so later calls keep that result.
                if (m_ColorSelectedSector == Color.White)
                {
                    m_ColorSelectedSector = Color.FromArgb((int)Math.Round((double)(m_ColorDefault.R + (256 - m_ColorDefault.R) * (256 - m_HoverTransparency) / 256), 0), 
                                                           (int)Math.Round((double)(m_ColorDefault.G + (256 - m_ColorDefault.G) * (256 - m_HoverTransparency) / 256), 0), 
                                                           (int)Math.Round((double)(m_ColorDefault.B + (256 - m_ColorDefault.B) * (256 - m_HoverTransparency) / 256), 0));
                }

                m_BrushHover = new SolidBrush(hoverColor);

                // Centred format for hour and minute labels; near-aligned format for the title and
                // status text.
                m_sf = new StringFormat();
                m_sf.Alignment = StringAlignment.Center;

                m_sfLeft = new StringFormat();
                m_sfLeft.Alignment = StringAlignment.Near;
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }	
        }

        /// <summary>
        /// Null checks let it run before CreateGDI has built anything. The fields are not reset, so
        /// CreateGDI has to follow before the next draw.
        /// </summary>
        private void DisposeGDI()
        {
            if (m_Bitmap != null) m_Bitmap.Dispose();
            if (m_UnderBitmap != null) m_UnderBitmap.Dispose();
            if (m_minuteBitmap != null) m_minuteBitmap.Dispose();

            if (m_PenMainCircle != null) m_PenMainCircle.Dispose();
            if (m_PenminuteArcDivider != null) m_PenminuteArcDivider.Dispose();
            if (m_PenminuteArc != null) m_PenminuteArc.Dispose();
            if (m_PenHover != null) m_PenHover.Dispose();
            if (m_PenWhiteDivider != null) m_PenWhiteDivider.Dispose();
            if (m_PenThickDefaultColor != null) m_PenThickDefaultColor.Dispose();

            if (m_FontHour != null) m_FontHour.Dispose();
            if (m_FontMiddle != null) m_FontMiddle.Dispose();
            if (m_FontMiddle2 != null) m_FontMiddle2.Dispose();
            if (m_FontThiner != null) m_FontThiner.Dispose();

            if (m_BrushColorText != null) m_BrushColorText.Dispose();
            if (m_BrushLighterText != null) m_BrushLighterText.Dispose();
            if (m_BrushHover != null) m_BrushHover.Dispose();

            if (m_sf != null) m_sf.Dispose();
            if (m_sfLeft != null) m_sfLeft.Dispose();
        }

        /// <summary>
        /// HH is the 24-hour pattern, so 2:05 pm becomes 14:05:00.
        /// </summary>
        private string GetMyDate(DateTime date)
        {
            string result = "";
            result = date.ToString("HH:mm:ss");
            return result;
        }

        /// <summary>
        /// Keeps a running rotation within 0–360 with a single wrap, assuming |degree| &lt; 360:
        /// 350 + 20 gives 10, 10 − 20 gives 350, and exactly 360 stays 360.
        /// </summary>
        private void AddRotateDegree(int degree, ref int total)
        {
            total += degree;
            if (total > 360) total -= 360;
            if (total < 0) total += 360;
        }

        /// <summary>
        /// Float twin used for the sector and minute rotations.
        /// </summary>
        private void AddRotateDegree(float degree, ref float total)
        {
            total += degree;
            if (total > 360) total -= 360;
            if (total < 0) total += 360;
        }

        /// <summary>
        /// Copies only the invalidated part of m_Bitmap. Anything drawn into m_UnderBitmap stays
        /// unseen until it is copied into m_Bitmap.
        /// </summary>
        private void CBox_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawImage(m_Bitmap, e.ClipRectangle, e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Width, e.ClipRectangle.Height, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Renders the static dial into m_UnderBitmap: outer ring, dividers, hour labels, the
        /// minute ticks of an enlarged hour, frame, caption and status fill. It also sets
        /// m_LargeHourAngle, m_SmallHourAngle and m_NewStartAngle, which the hover and selection
        /// maths read, so it must run before UpdateHover after any layout change.
        /// </summary>
        private void RedrawPicture()
        {
            try
            {
                Graphics g = Graphics.FromImage(m_UnderBitmap);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.FillRectangle(Brushes.White, g.ClipBounds);
                // Origin moves to the dial centre; later rotations turn about it.
                g.TranslateTransform(m_CenterX, m_CenterY);
                
                //Если не выбран часовой сектор, устанавливаем его значения на значение 0
                if ((m_SizedHourIndx < 0) || (m_SizedHourValue <= 0))
                {
                    // Normalises a half-set state: an index without steps, or steps without an
                    // index, both mean no enlarged hour.
                    m_SizedHourIndx = -1;
                    m_SizedHourValue = 0;
                }
                
                //Внешний круг
                int m_MainCircleRadius = (int)Math.Round(m_Size2 * m_RadiusMainCircleCoef, 0);
                // Outer ring radius is 0.6 of m_Size2, about 84 px at m_Size2 140.
                g.DrawArc(m_PenMainCircle, -m_MainCircleRadius, -m_MainCircleRadius, m_MainCircleRadius * 2, m_MainCircleRadius * 2, 0, 360); 

                // With no enlargement both widths are 15°. With 1 step at 120 the enlarged hour
                // takes 135° and each other hour 225/23 ≈ 9.78°.
                m_LargeHourAngle = 15 + m_SizedHourValue*m_SizingIdentityAngleChangeCoef;
                m_SmallHourAngle = (float)(360 - m_LargeHourAngle) / 23;
                // Keeps the enlarged hour centred where it sat on the even dial. For hour 6 at
                // start 0, mid = 97.5 and m_NewStartAngle = 97.5 − 67.5 − 6·9.78 ≈ −28.7. With
                // index −1 it reduces to m_StartDegree.
                float midAngle = m_StartDegree + 15 * m_SizedHourIndx + 7.5f;
                m_NewStartAngle = midAngle - m_LargeHourAngle/2 - m_SmallHourAngle*m_SizedHourIndx;
                
                // Dividers are drawn straight up while the frame turns clockwise one sector at a
                // time; tStartAngle mirrors the total rotation within 0–360.
                g.RotateTransform(m_NewStartAngle);
                float tStartAngle = m_NewStartAngle;

                //Деления
                int i;
                // Dividers before the enlarged hour stop 10 px beyond the ring; the rest reach the
                // full half-size.
                for (i = 0; i < m_SizedHourIndx; i++)
                {
                    g.DrawLine(m_PenWhiteDivider, 0, 0, 0, -m_Size2*m_RadiusMainCircleCoef - 10);
                    g.RotateTransform(m_SmallHourAngle);
                    this.AddRotateDegree(m_SmallHourAngle, ref tStartAngle);
                }

                if (m_SizedHourIndx >= 0)
                {
                    m_StartLargehourAngle = tStartAngle;

                    // Divider at the enlarged hour's opening edge, then one rotation by the whole
                    // large width.
                    g.DrawLine(m_PenWhiteDivider, 0, 0, 0, -m_Size2);
                    g.RotateTransform(m_LargeHourAngle);
                    this.AddRotateDegree(m_LargeHourAngle, ref tStartAngle);

                    m_StopLargehourAngle = tStartAngle;
                }

                for (i = m_SizedHourIndx + 1; i < 24; i++)
                {
                    g.DrawLine(m_PenWhiteDivider, 0, 0, 0, -m_Size2);
                    g.RotateTransform(m_SmallHourAngle);
                    this.AddRotateDegree(m_SmallHourAngle, ref tStartAngle);
                }

                //Часы
                g.ResetTransform();
                // Labels are placed by computed coordinates rather than by the rotated frame, so
                // only the centre translation is kept.
                g.TranslateTransform(m_CenterX, m_CenterY);

                for (i = 0; i < m_SizedHourIndx; i++)
                {
                    // The −90 turns a rotation measured from straight up into an angle measured
                    // from the +X axis. Each label sits at the divider that opens its hour.
                    float curCoordsAngle = m_NewStartAngle + i * m_SmallHourAngle - 90;

                    int xxx, yyy;
                    DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0(curCoordsAngle,
                                                                           m_RadiusHourCoef * m_Size2,
                                                                           out xxx, out yyy); 

                    // Text is measured so the label box can be centred on the point. The box is
                    // m_Size·0.05 tall and starts m_Size2·0.05 above the point, so it is centred
                    // vertically too, shifted 1 px left.
                    SizeF sss = g.MeasureString(i.ToString(), m_FontHour, 100, m_sf);

                    RectangleF rt2 = new RectangleF(xxx - sss.Width / 2 - 1, yyy - m_Size2 * m_FontRectHeightCoef, sss.Width, m_Size * m_FontRectHeightCoef);
                    g.DrawString(i.ToString(), m_FontHour, m_BrushColorText, rt2, m_sf); 
                }

                if (m_SizedHourIndx >= 0)
                {
                    float curCoordsAngle = m_NewStartAngle + m_SizedHourIndx * m_SmallHourAngle - 90;

                    int tnx, tny;
                    DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0(curCoordsAngle,
                                                                           m_RadiusHourCoef * m_Size2,
                                                                           out tnx, out tny); 

                    SizeF sss = g.MeasureString(m_SizedHourIndx.ToString(), m_FontHour, 100, m_sf);

                    RectangleF rt2 = new RectangleF(tnx - sss.Width / 2 - 1, tny - m_Size2 * m_FontRectHeightCoef, sss.Width, m_Size * m_FontRectHeightCoef);
                    g.DrawString(m_SizedHourIndx.ToString(), m_FontHour, this.m_BrushColorText, rt2, m_sf); 
                }

                for (i = m_SizedHourIndx + 1; i < 24; i++)
                {
                    // Hours after the enlarged one move on by the extra width (large − small).
                    // With no enlargement that term is 0, and hour 7 at start 0 sits at 7·15 − 90
                    // = 15°.
                    float curCoordsAngle = m_NewStartAngle + i*m_SmallHourAngle + (m_LargeHourAngle - m_SmallHourAngle) - 90;

                    int xxx3, yyy3;
                    DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0(curCoordsAngle,
                                                                           m_RadiusHourCoef * m_Size2,
                                                                           out xxx3, out yyy3); 

                    SizeF sss3 = g.MeasureString(i.ToString(), m_FontHour, 100, m_sf);

                    RectangleF rt2 = new RectangleF(xxx3 - sss3.Width / 2 - 1, yyy3 - m_Size2 * m_FontRectHeightCoef, sss3.Width, m_Size * m_FontRectHeightCoef);
                    g.DrawString(i.ToString(), m_FontHour, m_BrushColorText, rt2, m_sf); 
                }

                //Минуты
                this.AddRotateDegree(180 + m_SmallHourAngle / 2, ref tStartAngle);
                g.RotateTransform(tStartAngle);

                if (m_SizedHourIndx >= 0)
                {
                    g.RotateTransform(90);
                    this.AddRotateDegree(90, ref tStartAngle);

                    int minutesInHour = 60;
                    // Each minute gets 1/60 of the enlarged sector, 135/60 = 2.25° by default.
                    m_LargeMinuteAngle = m_LargeHourAngle / minutesInHour; 
                    g.RotateTransform(m_SizedHourIndx * m_SmallHourAngle - m_SmallHourAngle / 2);
                    this.AddRotateDegree(m_SizedHourIndx * m_SmallHourAngle - m_SmallHourAngle / 2, ref tStartAngle); 

                    // The clones keep the ring's width and caps. The white one, 1 px wider, clears
                    // the enlarged stretch of ring before the minute segments are drawn over it.
                    Pen curPen = (Pen)m_PenMainCircle.Clone();
                    curPen.Brush = new SolidBrush(m_PenMainCircle.Color);

                    Pen curPen2 = (Pen)m_PenMainCircle.Clone();
                    curPen2.Brush = new SolidBrush(Color.White);
                    curPen2.Width += 1;

                    g.DrawArc(curPen2, -m_MainCircleRadius, -m_MainCircleRadius, m_MainCircleRadius * 2, m_MainCircleRadius * 2, 0, m_LargeHourAngle); 

                    for (int minute = 0; minute < minutesInHour; minute++)
                    {
                        DateTime curMinuteText = new DateTime(1900, 1, 1, m_ActiveHour, minute, 0);
                        Pen curCur = curPen;

                        // Each segment starts 0.5° in and sweeps 1° less than its slot, leaving a
                        // 1° white gap between minutes; at 2.25° per minute each tick is 1.25°
                        // long.
                        g.DrawArc(curCur, -m_MainCircleRadius, -m_MainCircleRadius, m_MainCircleRadius * 2, m_MainCircleRadius * 2, 0.5f, m_LargeMinuteAngle - 1);
                        g.RotateTransform(m_LargeMinuteAngle);
                        this.AddRotateDegree(m_LargeMinuteAngle, ref tStartAngle);
                    }

                    curPen.Dispose();
                    curPen2.Dispose();
                }
                
                //Рамка
                g.ResetTransform();
                // White means no frame; Black is softened to the translucent text brush.
                if (this.m_ColorBorder != Color.White)
                {
                    Pen curPen;
                    if (this.m_ColorBorder == Color.Black)
                        curPen = new Pen(m_BrushLighterText, 1);
                    else
                        curPen = new Pen(m_ColorBorder, 1);

                    // One-pixel frame on the bitmap's edge; width and height minus 1 keep the
                    // right and bottom lines inside.
                    g.DrawRectangle(curPen, 0, 0, this.m_UnderBitmap.Width - 1, this.m_UnderBitmap.Height - 1);
                    curPen.Dispose();
                }
                    
                //Заголовок
                string CapText1 = lanvaria.Objects.Lang.Get("cli.controls.calendar.timeintervalselection", "Выбор интервала времени");
                // Captions come from Lang.Get by key, with the literal as fallback. The text
                // rectangle stops 40 px short of the right edge, clear of the close cross.
                string CapText2 = lanvaria.Objects.Lang.Get("cli.controls.calendar.timeselection", "Выбор времени");
                g.DrawString(this.m_Type == ECalendarType.ctPeriod ? CapText1 : CapText2, m_FontMiddle2, m_BrushColorText, new Rectangle(4, 4, m_Width - 40, (int)Math.Round(m_FontMiddle2.Size, 0) + 1), this.m_sfLeft);

                g.TranslateTransform(m_CenterX, m_CenterY);
                
                g.ResetTransform();
                
                //Статус-бар
                g.TranslateTransform(0, m_Height - m_StatusHeight);
                // Fills the bottom strip with the hover tint; UpdateStatus copies this strip back
                // before writing its text.
                g.FillRectangle(this.m_BrushHover, 0, 0, m_Width, m_StatusHeight);
                g.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// Refreshes only the back bitmap; CBox keeps painting the old m_Bitmap until a hover or
        /// clear copies the new dial across, which is why callers follow it with CBox_MouseMove.
        /// </summary>
        private void RedrawSelf()
        {
            this.RedrawPicture();

            this.CBox.Refresh();
        }

        /// <summary>
        /// Full path: redraw the dial, copy it into m_Bitmap, add status text, then repaint the
        /// box.
        /// </summary>
        private void RedrawFullSelf()
        {
            this.RedrawPicture();

            Graphics midG = Graphics.FromImage(m_Bitmap);
            midG.DrawImageUnscaled(m_UnderBitmap, 0, 0, m_UnderBitmap.Width, m_UnderBitmap.Height);
            this.UpdateStatus(false);

            this.CBox.Refresh();

            midG.Dispose();
        }

        /// <summary>
        /// Takes pointer coordinates relative to the dial centre and works out the hour and minute
        /// under them. On an hour change it rebuilds m_Bitmap with the hover arc and moves
        /// MinuteBox. On any angle change it draws the minute marker and updates the minute label
        /// and, in period mode, the wedge. The previous values in the -1000 fields decide which
        /// steps run.
        /// </summary>
        private void UpdateHover(int X, int Y)
        {
            Control parent = this;
            // Walks up to the top-level control; the update is skipped only when neither it nor
            // this control is visible or focused.
            while (parent.Parent != null) { parent = parent.Parent; }
            if (!parent.Visible && !parent.Focused && !this.Visible && !this.Focused) return;

            try
            {
                // Angle from +X, clockwise because screen Y grows downward. atan gives −90..90 for
                // the right half, and 180 is added for the left half. X = 0 gives an infinite
                // ratio and so ±90. Example: (100, 0) gives 0 and (0, −100) gives −90.
                float tg = (float)Y / X;
                float angle = (float)(Math.Atan(tg) * 180 / Math.PI);
                if (X < 0) angle += 180;
                // Degrees from straight up, past the start of hour 0, wrapped once into 0–360;
                // with no enlargement and start 0, (100, 0) gives 90.
                float startAngle = (float)(angle + 90 - m_NewStartAngle);
                if (startAngle > 360) startAngle -= 360;
                if (startAngle < 0) startAngle += 360;

                int curHour = -1;
                // With an enlarged hour, walks the uneven sectors, adding widths until the sum
                // passes startAngle; the hour where it stops is the one under the pointer.
                if (m_SizedHourIndx >= 0)
                {
                    float curSumAngle = 0;
                    if (curHour < 0) for (int i = 0; i < m_SizedHourIndx; i++)
                    {
                        if (curSumAngle + m_SmallHourAngle < startAngle)
                        {
                            curSumAngle += m_SmallHourAngle;
                            continue;
                        }
                        curHour = i;
                        break;
                    }
                    if (curHour < 0)
                    {
                        if (curSumAngle + m_LargeHourAngle < startAngle)
                            curSumAngle += m_LargeHourAngle;
                        else
                            curHour = m_SizedHourIndx;
                    }

                    if (curHour < 0) for (int i = m_SizedHourIndx + 1; i < 24; i++)
                    {
                        if (curSumAngle + m_SmallHourAngle < startAngle)
                        {
                            curSumAngle += m_SmallHourAngle;
                            continue;
                        }
                        curHour = i;
                        break;
                    }
                }
                else
                {
                    // On the even dial each hour is 15°, so 90 gives hour 6.
                    curHour = (int)Math.Floor((float)(startAngle / 15));
                }
                // Reused as the hovered hour's opening edge in DrawArc degrees, with hours after
                // the enlarged one shifted by the extra width; hour 6 on the even start-0 dial
                // gives 6·15 − 90 = 0.
                startAngle = curHour * m_SmallHourAngle + m_NewStartAngle - 90 + (curHour > m_SizedHourIndx && m_SizedHourIndx >= 0 ? m_LargeHourAngle - m_SmallHourAngle : 0);
                m_ActiveHour = curHour;

                if (angle < 0) angle += 360;
                if (startAngle < 0) startAngle += 360;
                // Fraction of the hour the pointer has crossed, with 360 added when the pointer
                // lies past the 0/360 seam from the edge. Pointer at 10°, hour 6 edge at 0°, width
                // 15: 0.667, which gives minute 40.
                float mm = (float)(m_SizedHourIndx == this.m_ActiveHour ? (angle - startAngle) / m_LargeHourAngle : (angle - startAngle) / m_SmallHourAngle);
                if (mm < 0) mm = (float)(m_SizedHourIndx == this.m_ActiveHour ? (angle + 360 - startAngle) / m_LargeHourAngle : (angle + 360 - startAngle) / m_SmallHourAngle);

                // Keeps the hour used below within 0–23 and the minute within 0–59.
                if (curHour < 0) curHour = 0;
                if (curHour > 23) curHour = 23;

                int minutesInHour = 60;
                int curMinute = (int)Math.Floor((double)(mm * minutesInHour));
                if (curMinute >= minutesInHour) curMinute = minutesInHour - 1;
                if (curMinute < 0) curMinute = 0;

                if (curHour != m_HourSelected)
                {
                    // Hour changed: the label is hidden while it moves to the middle of the new
                    // sector.
                    this.MinuteBox.Visible = false;

                    //Остановочка для минут
                    float minuteCoordsAngle = startAngle + (m_SizedHourIndx == this.m_ActiveHour ? m_LargeHourAngle : m_SmallHourAngle) / 2;
                    float minuteRadius = m_Size2 * m_RadiusMinuteNum;
                    int XX;
                    int YY;
                    DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0(minuteCoordsAngle,
                                                                           minuteRadius,
                                                                           out XX, out YY); 
                    MinuteBox.Left = XX + m_CenterX - MinuteBox.Width/2;
                    MinuteBox.Top = YY + m_CenterY - MinuteBox.Height/2;

                    // Rebuilds m_Bitmap from the dial, status text and a wide translucent arc over
                    // the hour, then draws it straight into CBox's window instead of waiting for
                    // Paint.
                    Graphics g2 = Graphics.FromHwnd(this.CBox.Handle);
                    Graphics g = Graphics.FromImage(this.m_Bitmap);
                    g.DrawImage(m_UnderBitmap, 0, 0, m_UnderBitmap.Width, m_UnderBitmap.Height);
                    this.UpdateStatus(false);

                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.TranslateTransform(m_CenterX, m_CenterY);
                    // Hover arc radius is 0.63 of m_Size2, about 88 px at m_Size2 140.
                    int MainCircleRadius = (int)Math.Round(m_Size2 * (m_RadiusMainCircleCoef + m_HoverOffset), 0);
                    g.DrawArc(m_PenHover, -MainCircleRadius, -MainCircleRadius, MainCircleRadius * 2, MainCircleRadius * 2, startAngle, m_SizedHourIndx == m_ActiveHour ? m_LargeHourAngle : m_SmallHourAngle);

                    g2.DrawImageUnscaled(m_Bitmap, 0, 0, m_Bitmap.Width, m_Bitmap.Height);
                    
                    g.Dispose();
                    g2.Dispose();
                }

                // Pointer angle moved: the marker is a short red line across the ring at that
                // angle, from the ring radius minus to plus the ring width, in screen coordinates.
                if (angle != m_MinuteAngle)
                {
                    Point pt = CBox.PointToScreen(new Point(0, 0));
                    int xPicturePosition = pt.X + m_CenterX;
                    int yPicturePosition = pt.Y + m_CenterY;

                    float baseRadius = m_RadiusMainCircleCoef * m_Size2;
                    int phase = (int)Math.Round(m_Size * m_WidthMainCircleCoef, 0);

                    int tmp1;
                    int tmp2;
                    DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0(angle,
                                                                           baseRadius - phase,
                                                                           out tmp1, out tmp2); 
                    int tmp3;
                    int tmp4;
                    DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0(angle,
                                                                           baseRadius + phase,
                                                                           out tmp3, out tmp4); 

                    // Within the same hour the stored previous line is passed to DrawReversible
                    // again before the new one; after an hour change the blit above has already
                    // repainted the whole box.
                    if (curHour == m_HourSelected)
                        DrawReversible.DrawLine(xPicturePosition + m_minuteX1,
                                                yPicturePosition + m_minuteY1,
                                                xPicturePosition + m_minuteX2, 
                                                yPicturePosition + m_minuteY2, 
                                                (int)Math.Round(m_Size * m_WidthDividerCoef, 0), 
                                                Color.Red);

                    // Marker width is 0.666% of m_Size, about 2 px at 280.
                    DrawReversible.DrawLine(xPicturePosition + tmp1, 
                                            yPicturePosition + tmp2, 
                                            xPicturePosition + tmp3, 
                                            yPicturePosition + tmp4, 
                                            (int)Math.Round(m_Size * m_WidthDividerCoef, 0),
                                            Color.Red);

                    m_minuteX1 = tmp1;
                    m_minuteY1 = tmp2;
                    m_minuteX2 = tmp3;
                    m_minuteY2 = tmp4;

                    // Also sets m_ActiveMinute, which left clicks read.
                    this.ShowMinuteText(curMinute.ToString());

                    // Period mode with a start chosen: the wedge runs from the start time to the
                    // pointer, or between the two chosen times once both exist.
                    if ((m_Type == ECalendarType.ctPeriod) && (m_Date1Selected))
                    {
                        float bakStartAngle = m_StartSelectionArcAngle;
                        float bakStopAngle = m_StopSelectionArcAngle;

                        if (!m_Date2Selected)
                        {
                            // A pointer on the start minute itself gives an empty wedge.
                            if ((m_Date1.Hour == curHour) && (m_Date1.Minute == curMinute))
                            {
                                m_StartSelectionArcAngle = angle;
                                m_StopSelectionArcAngle = angle;
                            }
                            else
                            {
                                // Start time to DrawArc degrees: hours up to the enlarged one use
                                // small widths, later ones one small width less plus the large
                                // width. With index −1 every hour takes the second branch, and (h
                                // − 1)·15 + 15 = h·15; 3:30 at start 0 gives 45 + 7.5 − 90 =
                                // −37.5.
                                m_StartSelectionArcAngle = m_NewStartAngle + (m_Date1.Hour <= m_SizedHourIndx ? m_Date1.Hour * m_SmallHourAngle : (m_Date1.Hour - 1) * m_SmallHourAngle + m_LargeHourAngle);
                                m_StartSelectionArcAngle += (m_Date1.Hour != m_SizedHourIndx) ? m_Date1.Minute / 60f * m_SmallHourAngle : m_Date1.Minute / 60f * m_LargeHourAngle;
                                m_StartSelectionArcAngle -= 90;
                                
                                m_StopSelectionArcAngle = angle;

                                // If the start time lies after the pointer's time, the two angles
                                // are swapped through a sum and differences, so the wedge begins
                                // at the earlier one.
                                if ((m_Date1.Hour > curHour) || ((m_Date1.Hour == curHour) && (m_Date1.Minute > curMinute)))
                                {
                                    m_StartSelectionArcAngle += m_StopSelectionArcAngle;
                                    m_StopSelectionArcAngle = m_StartSelectionArcAngle - m_StopSelectionArcAngle;
                                    m_StartSelectionArcAngle -= m_StopSelectionArcAngle;
                                }

                                if (m_StartSelectionArcAngle > m_StopSelectionArcAngle) m_StopSelectionArcAngle += 360;
                                if (m_StartSelectionArcAngle > m_StopSelectionArcAngle) m_StopSelectionArcAngle += 360;
                            }
                        }
                        else
                        {
                            // With both times set, the wedge spans start to end whatever the
                            // pointer does.
                            m_StartSelectionArcAngle = m_NewStartAngle + (m_Date1.Hour <= m_SizedHourIndx ? m_Date1.Hour * m_SmallHourAngle : (m_Date1.Hour - 1) * m_SmallHourAngle + m_LargeHourAngle);
                            m_StartSelectionArcAngle += (m_Date1.Hour != m_SizedHourIndx) ? m_Date1.Minute / 60f * m_SmallHourAngle : m_Date1.Minute / 60f * m_LargeHourAngle;
                            m_StartSelectionArcAngle -= 90;

                            m_StopSelectionArcAngle = m_NewStartAngle + (m_Date2.Hour <= m_SizedHourIndx ? m_Date2.Hour * m_SmallHourAngle : (m_Date2.Hour - 1) * m_SmallHourAngle + m_LargeHourAngle);
                            m_StopSelectionArcAngle += (m_Date2.Hour != m_SizedHourIndx) ? m_Date2.Minute / 60f * m_SmallHourAngle : m_Date2.Minute / 60f * m_LargeHourAngle;
                            m_StopSelectionArcAngle -= 90;
                        }

                        // Adds up to two full turns so stop is not before start, then keeps them
                        // within one turn of each other and shifts negatives up; start 350 and
                        // stop 10 become 350 and 370.
                        if (m_StopSelectionArcAngle < m_StartSelectionArcAngle) m_StopSelectionArcAngle += 360;
                        if (m_StopSelectionArcAngle < m_StartSelectionArcAngle) m_StopSelectionArcAngle += 360;

                        if (m_StartSelectionArcAngle + 360 < m_StopSelectionArcAngle) m_StartSelectionArcAngle += 360;

                        if ((m_StartSelectionArcAngle < 0) || (m_StopSelectionArcAngle < 0))
                        {
                            m_StartSelectionArcAngle += 360;
                            m_StopSelectionArcAngle += 360;
                        }
                        
                        // Draws only when the wedge moved or the hour changed; the wedge radius is
                        // 0.35 of m_Size2.
                        if ((bakStartAngle != m_StartSelectionArcAngle) || (bakStopAngle != m_StopSelectionArcAngle) || (curHour != this.m_HourSelected))
                        {
                            int rtt = (int)Math.Round(m_Size2 * m_RadiusSelectedSector, 0);
                            // The old wedge is passed again first only within the same hour, and
                            // only once an old start exists above the -1000 marker.
                            if ((curHour == this.m_HourSelected) && (bakStartAngle > -1000))
                                DrawReversible.DrawPie(new RectangleF(xPicturePosition - rtt, yPicturePosition - rtt, 2 * rtt, 2 * rtt), bakStartAngle, bakStopAngle - bakStartAngle, this.m_ColorSelectedSector);
                            DrawReversible.DrawPie(new RectangleF(xPicturePosition - rtt, yPicturePosition - rtt, 2 * rtt, 2 * rtt), this.m_StartSelectionArcAngle, this.m_StopSelectionArcAngle - this.m_StartSelectionArcAngle, this.m_ColorSelectedSector);
                        }
                    }
                }

                // Saved for the next call's comparisons.
                m_HourSelected = curHour;
                m_MinuteSelected = curMinute;

                this.m_HourStartAngle = startAngle;
                m_MinuteAngle = angle;
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// Removes the hover. It copies the plain dial into m_Bitmap, adds status text and blits
        /// the result, then restores the -1000 markers so the next UpdateHover treats every hour
        /// and angle as new. It does nothing when nothing is hovered or there is no parent form.
        /// </summary>
        private void ClearHover()
        {
            Control parent = this.ParentForm;
            if (parent == null) return;
            if (!parent.Visible && !parent.Focused && !this.Visible && !this.Focused) return;

            try
            {
                if (m_HourSelected > -1000)
                {
                    this.MinuteBox.Visible = false;

                    Graphics g2 = Graphics.FromHwnd(this.CBox.Handle);
                    Graphics g = Graphics.FromImage(this.m_Bitmap);
                    g.DrawImageUnscaled(this.m_UnderBitmap, 0, 0, this.m_UnderBitmap.Width, this.m_UnderBitmap.Height);
                    this.UpdateStatus(false);
                    g2.DrawImageUnscaled(this.m_Bitmap, 0, 0, this.m_Bitmap.Width, this.m_Bitmap.Height);
                     
                    m_HourSelected = -1000;
                    m_MinuteSelected = -1000;
                    m_HourStartAngle = -1000;
                    m_MinuteAngle = -1000;
                    // The minute resets to 0, not −1.
                    m_ActiveMinute = 0;
                    g.Dispose();
                    g2.Dispose();
                }
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// A left click inside the ring records a time; a right click changes the enlargement of
        /// the hovered hour.
        /// </summary>
        private void CBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                try
                {
                    int XX = e.X - m_CenterX;
                    int YY = e.Y - m_CenterY;

                    if (this.IsHover(XX, YY))
                    {
                        System.DateTime curTime;
                        // Minutes count only while an hour is enlarged; on the even dial a click
                        // picks the whole hour.
                        if (m_SizedHourIndx != -1)
                            curTime = new DateTime(1900, 1, 1, m_ActiveHour, this.m_ActiveMinute, 0);
                        else
                            curTime = new DateTime(1900, 1, 1, m_ActiveHour, 0, 0);

                        // Click order: the first click, or any click in ctMoment, sets the start;
                        // the next sets the end; a third starts over with a new start.
                        if ((!m_Date1Selected) || (m_Type == ECalendarType.ctMoment))
                        {
                            m_Date1 = curTime;
                            this.m_Date1Selected = true;
                            this.m_Date2Selected = false;
                        }
                        else if (!m_Date2Selected)
                        {
                            m_Date2 = curTime;
                            this.m_Date2Selected = true;
                        }
                        else
                        {
                            this.m_Date1Selected = true;
                            m_Date1 = curTime;
                            this.m_Date2Selected = false;
                        }

                        if (m_Date2Selected)
                        {
                            // Keeps start not after end, whatever order the clicks came in.
                            if (m_Date2.CompareTo(m_Date1) < 0)
                            {
                                System.DateTime bakDate = m_Date1;
                                m_Date1 = m_Date2;
                                m_Date2 = bakDate;
                            }

                            //При выборе интервала без размытых ячеек часов
                            if (m_SizedHourIndx == -1)
                            {
                                // On the even dial the end hour is included: clicks on 3 then 7
                                // give 3:00–8:00. When the swap put the earlier click at the
                                // start, as with 3 then 1 giving 1:00–3:00, the end is kept. If
                                // the hovered hour and minute lie after it, the old end becomes
                                // the start and the hour after the hovered one becomes the end.
                                if (m_Date2 == curTime)
                                    m_Date2 = m_Date2.AddHours(1);
                                else
                                {
                                    System.DateTime curTime2 = new DateTime(1900, 1, 1, m_ActiveHour, m_ActiveMinute, 0);
                                    if (curTime2 > m_Date2)
                                    {
                                        m_Date1 = m_Date2;
                                        m_Date2 = new DateTime(1900, 1, 1, m_ActiveHour, 0, 0);
                                        m_Date2 = m_Date2.AddHours(1);
                                    }
                                }

                                // Any end in hour 0, such as 23:00 plus one hour rolling to 0:00
                                // the next day, becomes 23:59:59 on 1 January 1900.
                                if (m_Date2.Hour == 0)
                                    m_Date2 = new System.DateTime(1900, 1, 1, 23, 59, 59);
                            }
                        }

                        // One event per click: the period event when an end exists and has a
                        // handler; in every other case the first-date event is tried.
                        if ((m_Date2Selected) && (OnSelectedPeriod != null))
                            OnSelectedPeriod(this, m_Date1, m_Date2);
                        else
                            if (OnSelectedFirstDate != null) OnSelectedFirstDate(this, m_Date1);

                        // Pushes the new status text to the window at once.
                        this.UpdateStatus(true);
                    }
                }
                catch (Exception ex)
                {
                    OnCatchError(ex);
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                try
                {
                    int bakSizedHVal = this.m_SizedHourValue;
                    int bakSizedHIdn = this.m_SizedHourIndx;

                    // Acts only while an hour is hovered. On the enlarged hour it goes to the
                    // maximum, or collapses if already there; on another hour it moves the
                    // enlargement there at the maximum.
                    if (m_HourSelected >= 0)
                    {
                        if (this.m_ActiveHour == this.m_SizedHourIndx)
                        {
                            if (this.m_SizedHourValue == this.m_SizinghourMaxValue)
                            {
                                this.m_SizedHourIndx = -1;
                                this.m_SizedHourValue = 0;
                            }
                            else
                                this.m_SizedHourValue = this.m_SizinghourMaxValue;
                        }
                        else
                        {
                            this.m_SizedHourIndx = m_HourSelected;
                            this.m_SizedHourValue = m_SizinghourMaxValue;
                        }
                    }

                    // On a change: clear the hover (resetting its markers), rebuild the dial, then
                    // replay the move so UpdateHover rebuilds m_Bitmap for the new layout.
                    if ((bakSizedHVal != this.m_SizedHourValue) || (bakSizedHIdn != this.m_SizedHourIndx))
                    {
                        this.ClearHover();

                        this.RedrawSelf();

                        this.CBox_MouseMove(sender, e);
                    }
                }
                catch (Exception ex)
                {
                    OnCatchError(ex);
                }
            }
        }

        /// <summary>
        /// Wheel over a hovered hour changes the enlargement, then redraws the same way as a right
        /// click.
        /// </summary>
        private void lanvariaCalendarTimeCtrl_MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                int bakSizedHVal = this.m_SizedHourValue;
                int bakSizedHIdn = this.m_SizedHourIndx;

                if (m_HourSelected >= 0)
                {
                    // Over the enlarged hour, or when none is enlarged, it steps by one and clamps
                    // to 0..max, with 0 collapsing; with the default max 1, a forward turn over
                    // hour 5 enlarges it and a backward turn collapses it.
                    if ((this.m_ActiveHour == this.m_SizedHourIndx) || (this.m_SizedHourValue == 0))
                    {
                        if (e.Delta > 0) this.m_SizedHourValue += 1;
                        else this.m_SizedHourValue -= 1;
                        if (this.m_SizedHourValue > this.m_SizinghourMaxValue)
                            this.m_SizedHourValue = this.m_SizinghourMaxValue;
                        if (this.m_SizedHourValue <= 0)
                        {
                            this.m_SizedHourValue = 0;
                            this.m_SizedHourIndx = -1;
                        }
                        else
                            this.m_SizedHourIndx = this.m_ActiveHour;
                    }
                    else
                    {
                        // Over another hour it collapses the current enlargement, and with a
                        // maximum of 1 a forward turn moves it to the hovered hour.
                        this.m_SizedHourValue = 0;
                        this.m_SizedHourIndx = -1;
                        if ((e.Delta > 0) && (this.m_SizinghourMaxValue == 1))
                        {
                            this.m_SizedHourIndx = this.m_ActiveHour;
                            this.m_SizedHourValue = 1;
                        }
                    }
                    if ((bakSizedHVal != this.m_SizedHourValue) || (bakSizedHIdn != this.m_SizedHourIndx))
                    {
                        this.ClearHover();

                        this.RedrawSelf();

                        this.CBox_MouseMove(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// True inside the ring band 0.63 ± 0.24 of m_Size2, borders included, compared on squared
        /// distances; at m_Size2 140.08 that is about 54.6 to 121.9 px from the centre.
        /// </summary>
        private bool IsHover(int X, int Y)
        {
            float hoverCoef = m_RadiusMainCircleCoef + m_HoverOffset;
            float r1 = hoverCoef * m_Size2 - m_HoverWidthCoef * m_Size2; r1 *= r1;
            float r2 = hoverCoef * m_Size2 + m_HoverWidthCoef * m_Size2; r2 *= r2;

            return (!((X * X + Y * Y < r1) || (X * X + Y * Y > r2)));
        }

        /// <summary>
        /// Coordinates become centre-relative; inside the band the hover updates, outside it is
        /// cleared.
        /// </summary>
        private void CBox_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                int XX = e.X - m_CenterX;
                int YY = e.Y - m_CenterY;

                if (IsHover(XX, YY))
                {
                    this.UpdateHover(XX, YY);
                }
                else
                {
                    this.ClearHover();
                }
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        private void CBox_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// MinuteBox sits on top of CBox, so its events are mapped through screen coordinates into
        /// CBox coordinates and handed to the CBox handlers; hits under the label behave as on the
        /// dial.
        /// </summary>
        private void MinuteBox_MouseUp(object sender, MouseEventArgs e)
        {
            int XX = e.X;
            int YY = e.Y;
            Point pp = this.MinuteBox.PointToScreen(new Point(XX, YY));
            pp = this.CBox.PointToClient(pp);
            this.CBox_MouseUp(sender, new MouseEventArgs(e.Button, e.Clicks, pp.X, pp.Y, e.Delta));
        }

        /// <summary>
        /// Forwarded so a click on the label still picks the time beneath it.
        /// </summary>
        private void MinuteBox_MouseDown(object sender, MouseEventArgs e)
        {
            int XX = e.X;
            int YY = e.Y;
            Point pp = this.MinuteBox.PointToScreen(new Point(XX, YY));
            pp = this.CBox.PointToClient(pp);
            this.CBox_MouseDown(sender, new MouseEventArgs(e.Button, e.Clicks, pp.X, pp.Y, e.Delta));
        }

        private void MinuteBox_MouseMove(object sender, MouseEventArgs e)
        {
            int XX = e.X;
            int YY = e.Y;
            Point pp = this.MinuteBox.PointToScreen(new Point(XX, YY));
            pp = this.CBox.PointToClient(pp);
            this.CBox_MouseMove(sender, new MouseEventArgs(e.Button, e.Clicks, pp.X, pp.Y, e.Delta));
        }

        private void MinuteBox_MouseWheel(object sender, MouseEventArgs e)
        {
            int XX = e.X;
            int YY = e.Y;
            Point pp = this.MinuteBox.PointToScreen(new Point(XX, YY));
            // Mapped into this control's coordinates. The wheel handler reads only Delta, but
            // passes the point on to CBox_MouseMove.
            pp = this.PointToClient(pp);
            this.lanvariaCalendarTimeCtrl_MouseWheel(sender, new MouseEventArgs(e.Button, e.Clicks, pp.X, pp.Y, e.Delta));
        }

        /// <summary>
        /// Ignores sizes of 10 px or less, then rebuilds every size-dependent object and redraws;
        /// the label stays hidden until the next hover.
        /// </summary>
        private void CBox_Resize(object sender, EventArgs e)
        {
            try
            {
                if (CBox.Width <= 10) return;
                if (CBox.Height <= 10) return;
                this.DisposeGDI();
                this.CreateGDI();
                this.MinuteBox.Visible = false;
                RedrawFullSelf();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }
        
        private void lanvariaCalendarTimeCtrl_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Draws the minute number into m_minuteBitmap over the hover tint, blits it to MinuteBox
        /// and stores it in m_ActiveMinute. The box is shown only for non-empty text while an hour
        /// is enlarged, so on the even dial the label stays hidden.
        /// </summary>
        private void ShowMinuteText(string MinuteText)
        {
            try
            {
                MinuteBox.Visible = false;

                Graphics g2 = Graphics.FromHwnd(this.MinuteBox.Handle);
                Graphics g = Graphics.FromImage(this.m_minuteBitmap);
                g.Clear(Color.White);
                g.FillRectangle(Brushes.White, this.MinuteBox.ClientRectangle);
                g.FillRectangle(this.m_BrushHover, this.MinuteBox.ClientRectangle);
                
                if (MinuteText.Length > 0)
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    // Callers pass a number 0–59 from UpdateHover; empty text sets the minute to 0
                    // instead.
                    this.m_ActiveMinute = int.Parse(MinuteText);
                    Brush curBrush = this.m_BrushColorText;
                    DateTime curMinuteText = new DateTime(1900, 1, 1, this.m_ActiveHour, this.m_ActiveMinute, 0);
                    if (DateTime.Now.Date.CompareTo(curMinuteText) == 0)
                        curBrush = new SolidBrush(this.m_ColorCurrentMinuteArc);

                    RectangleF rtt = new RectangleF(this.MinuteBox.ClientRectangle.Left, this.MinuteBox.ClientRectangle.Top, this.MinuteBox.ClientRectangle.Width, this.MinuteBox.ClientRectangle.Height);
                    g.DrawString(MinuteText, this.m_FontMiddle, curBrush, rtt, this.m_sf); 
                }
                else
                    this.m_ActiveMinute = 0;

                g2.DrawImageUnscaled(m_minuteBitmap, this.MinuteBox.ClientRectangle);
                
                if ((MinuteText.Length > 0) && (m_SizedHourIndx != -1)) this.MinuteBox.Visible = true;
                g.Dispose();
                g2.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// Repaints from the last minute bitmap, so the label survives invalidation.
        /// </summary>
        private void MinuteBox_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                e.Graphics.DrawImageUnscaled(this.m_minuteBitmap, this.MinuteBox.ClientRectangle);
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        private void CrossBox_Click(object sender, EventArgs e)
        {
            if (OnCloseCrossClicked != null) OnCloseCrossClicked(this);
        }

        /// <summary>
        /// The normal state is white. The hovered state is the hover tint with a faint 1-px outline
        /// scaled to 95%. The cross is two 1.5-px diagonals from −4 to 4 around the centre for the
        /// default size 9.
        /// </summary>
        private void CrossBox_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                int dd = this.m_CloseCrossSize / 2;
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                if (!OverCross)
                {
                    e.Graphics.FillRectangle(Brushes.White, this.CrossBox.ClientRectangle);
                }
                else
                {
                    Pen curPen = new Pen(this.m_BrushLighterText, 1);
                    e.Graphics.FillRectangle(this.m_BrushHover, this.CrossBox.ClientRectangle);
                    e.Graphics.ScaleTransform(0.95f, 0.95f);
                    e.Graphics.DrawRectangle(curPen, this.CrossBox.ClientRectangle);
                    e.Graphics.ResetTransform();
                    curPen.Dispose();
                }
                e.Graphics.TranslateTransform(this.CrossBox.ClientRectangle.Width / 2, this.CrossBox.ClientRectangle.Height / 2);
                Pen curPen2 = (Pen)this.m_PenThickDefaultColor.Clone();
                curPen2.Width = 1.5f;
                e.Graphics.DrawLine(curPen2, -dd, -dd, dd, dd);
                e.Graphics.DrawLine(curPen2, dd, -dd, -dd, dd);
                curPen2.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        private void CrossBox_MouseHover(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any move over the box sets the hover flag and repaints it; leaving clears the flag.
        /// </summary>
        private void CrossBox_MouseMove(object sender, MouseEventArgs e)
        {
            this.OverCross = true;
            this.CrossBox.Refresh();
        }

        private void CrossBox_MouseLeave(object sender, EventArgs e)
        {
            this.OverCross = false;
            this.CrossBox.Refresh();
        }

        /// <summary>
        /// Restores the status strip in m_Bitmap from m_UnderBitmap, then writes the chosen time or
        /// range. With PutIntoControl it also blits just that strip to CBox's window; callers that
        /// blit the whole bitmap themselves pass false.
        /// </summary>
        private void UpdateStatus(bool PutIntoControl)
        {
            try
            {
                // A zero-height strip writes nothing and leaves m_Bitmap as it is.
                if (m_StatusHeight == 0) return;
                
                Graphics g2 = Graphics.FromHwnd(this.CBox.Handle);
                Graphics g = Graphics.FromImage(this.m_Bitmap);
                //Статус-бар
                g.DrawImage(m_UnderBitmap, new Rectangle(0, m_Height - m_StatusHeight, m_Width, m_StatusHeight), 0, m_Height - m_StatusHeight, m_Width, m_StatusHeight, GraphicsUnit.Pixel);
                //Текст
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                string str = "";

                if (m_Date1Selected)
                {
                    if (m_Type == ECalendarType.ctPeriod)
                    {
                        // The range text comes from Lang.Get by key with a literal fallback: {0}
                        // is the start and {1} the end, or empty while only the start is set.
                        // Times use the culture's short time pattern "t".
                        string XX = lanvaria.Objects.Lang.Get("cli.controls.calendar.periodformat", "с {0} по {1}");

                        string YY = "";
                        if (m_Date2Selected)
                            YY = m_Date2.ToString("t");

                        str = String.Format(XX, m_Date1.ToString("t"), YY);
                    }
                    else
                        str = m_Date1.ToString("t");
                }

                if (str.Length > 0)
                {
                    // The text row is centred in the strip: top = height − (strip + font)/2, and
                    // its height is the font size.
                    RectangleF rt = new RectangleF(4, m_Height - (m_StatusHeight + m_FontMiddle2.Size) / 2, m_Width, m_FontMiddle2.Size);
                    g.DrawString(str, m_FontMiddle2, m_BrushColorText, rt, m_sfLeft);
                }

                if (PutIntoControl) g2.DrawImage(m_Bitmap, new Rectangle(0, m_Height - m_StatusHeight, m_Width, m_StatusHeight), 0, m_Height - m_StatusHeight, m_Width, m_StatusHeight, GraphicsUnit.Pixel);
                g.Dispose();
                g2.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// Returns every state field to its starting value, including the -1000 markers, so the
        /// next hover redraws everything.
        /// </summary>
        private void InitVariables()
        {
            this.m_Date1Selected = false;
            this.m_Date2Selected = false;
            this.m_ActiveYear = DateTime.Now.Year;
            this.m_ActiveHour = -1;
            this.m_ActiveMinute = -1;
            this.m_SizedHourIndx = -1;
            this.m_SizedHourValue = 0;
            this.m_HourSelected = -1000;
            this.m_MinuteSelected = -1000;
            this.m_HourStartAngle = -1000;
            this.m_MinuteAngle = -1000;
            this.m_minuteX1 = -1000;
            this.m_minuteY1 = -1000;
            this.m_minuteX2 = -1000;
            this.m_minuteY2 = -1000;
            this.m_StartSelectionArcAngle = -1000;
            this.m_StopSelectionArcAngle = -1000;
            this.m_StartLargehourAngle = -1000;
            this.m_StopLargehourAngle = -1000;
            this.m_NewStartAngle = -1000;
            this.MinuteBox.Visible = false;
        }
        
        /// <summary>
        /// Clears state and redraws the whole dial.
        /// </summary>
        public void Restart()
        {
            this.InitVariables();
            RedrawFullSelf();
        }

        /// <summary>
        /// Caught exceptions go to ClientStatic.Log and are not rethrown.
        /// </summary>
        private void OnCatchError(Exception ex)
        {
            galriTra.ClientStatic.Log(ex);
        }

        /// <summary>
        /// Leaving the control removes the hover.
        /// </summary>
        private void lanvariaCalendarTimeCtrl_MouseLeave(object sender, EventArgs e)
        {
            this.ClearHover();
        }

        /// <summary>
        /// Drops the enlargement and selection without touching the hover markers or redrawing; the
        /// change shows on the next redraw.
        /// </summary>
        public void InitValues()
        {
            this.m_SizedHourIndx = -1;
            this.m_SizedHourValue = 0;
            this.m_Date1Selected = false;
            this.m_Date2Selected = false;
        }

        private void CBox_VisibleChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Redraws fully whenever the control becomes visible, picking up state changed while it
        /// was hidden.
        /// </summary>
        private void lanvariaCalendarTimeCtrl_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
                this.RedrawFullSelf();
        }
    }
}
