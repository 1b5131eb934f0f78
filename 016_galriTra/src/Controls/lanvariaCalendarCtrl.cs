/*
 * Draws a whole year as a ring of twelve month arcs inside a WinForms user control and lets the
 * user pick one date or a date range with the mouse. Drawing is layered. RedrawPicture renders the
 * static picture into m_UnderBitmap. That picture is copied into m_Bitmap together with the
 * status-bar text. Hover effects are then painted straight onto the screen: the hover arc, the
 * DayBox popup, the day mark and the range pie. UpdateHover turns the cursor position into an
 * angle and maps it to a month and day. It does this through the angle fields that RedrawPicture
 * fills (m_NewJanuaryStartAngle, m_SmallMonthAngle, m_LargeMonthAngle), so those fields must be
 * recomputed before any hover handling. A right-click or the wheel widens one month so its days
 * are drawn separately, and a left click updates m_Date1/m_Date2 and raises the selection events.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using lanvaria.Objects;

namespace galriTra.Controls
{
    /// <summary>
    /// Контрол календаря.
    /// </summary>
    public class lanvariaCalendarCtrl : System.Windows.Forms.UserControl, ICalendarControl
    {

        #region Variables and Components

        /// <summary>
        /// CBox is docked to fill the control and shows the composed bitmap. DayBox is a small
        /// child placed over the hovered month that shows the day number and weekday. CrossBox is
        /// the close button and is visible only while UseSelfView is on.
        /// </summary>
        private System.Windows.Forms.PictureBox CBox;
        private System.Windows.Forms.PictureBox DayBox;
        private System.Windows.Forms.PictureBox CrossBox;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Значение выставленной в календаре даты.
        /// </summary>
        private DateTime m_SetDate = DateTime.Now;
        public void SetSelectedDate(DateTime date)
        {
            m_SetDate = date;
        }

        /// <summary>
        /// Разрешена ли смена года на календаре.
        /// </summary>
        private bool m_YearEnable = true;

        /// <summary>
        /// Событие при выборе первой даты.
        /// </summary>
        #region SelectedFirstDate
        public event SelectedFirstDate_handler OnSelectedFirstDate;
        #endregion SelectedFirstDate

        /// <summary>
        /// Событие при выборе интервала.
        /// </summary>
        #region SelectedPeriod
        public event SelectedPeriod_handler OnSelectedPeriod;
        #endregion SelectedPeriod

        /// <summary>
        /// Событие нажатия на крестик закрытия.
        /// </summary>
        #region CloseCrossClicked
        public event CloseCrossClicked_handler OnCloseCrossClicked;
        #endregion CloseCrossClicked

        /// <summary>
        /// Событие выбора даты или интервала.
        /// </summary>
        #region Selected
        public event Selected_handler OnSelected;
        #endregion Selected

        /// <summary>
        /// CreateGDI reads these colours when it builds pens and brushes. RedrawPicture rebuilds
        /// all of them on every call, so a colour change made through the property setters only
        /// shows after the next full redraw; the setters themselves do not repaint.
        /// </summary>
        private Color m_ColorDefault = Color.SteelBlue; // основной цвет
        private Color m_ColorNowMonthArc = Color.LightSteelBlue; // цвет текущего месяца
        private Color m_ColorTodayArc = Color.Red; // цвет дня сегодня
        private Color m_ColorSelectedSector = Color.White; // цвет выбранного участка
        private Color m_ColorBorder = Color.Black; // цвет границы

        /// <summary>
        /// In ctSingle mode each left click replaces m_Date1. In ctPeriod mode clicks fill m_Date1
        /// and then m_Date2. The mode also chooses the status-bar format, the header label and
        /// whether UpdateHover draws the range pie.
        /// </summary>
        private ECalendarType m_Type = ECalendarType.ctPeriod; // тип

        private bool m_UseSelfView = false; // выводить ли шапку, куда выводиться текущая выбранная дата
        /// <summary>
        /// The rotation, in GDI+ degrees, at which January begins when no month is widened. The
        /// drawing frame's "up" direction marks each month start, so 0 puts the start of January at
        /// the top of the ring.
        /// </summary>
        private int m_JanuaryDegree; // какой градус начала января

        /// <summary>
        /// Each step of m_SizedMonthValue adds this many degrees to the widened month. With the
        /// defaults (max 1, coefficient 120) the widened month spans 30 + 120 = 150 degrees, and
        /// the other eleven share 210, about 19.09 each.
        /// </summary>
        private float m_SizingIdentityAngleChangeCoef = 120; // идентификатор изменения угла в долях месяца
        private int m_SizingMonthMaxValue = 1; // максимальное значение идентификатора

        /// <summary>
        /// Alpha from 0 to 255 applied to m_ColorDefault. The result is used by the hover arc, the
        /// status-strip fill, the DayBox background and the year highlight, and CreateGDI also uses
        /// it when blending the selected-sector colour.
        /// </summary>
        private int m_HoverTransparency = 30;// прозрачность выделения при наведении
        /// <summary>
        /// Height of the strip at the bottom of CBox that holds the selected dates. A value of 0
        /// makes UpdateStatus return at once. A third of this height is also removed from the space
        /// used to size the ring.
        /// </summary>
        private int m_StatusHeight = 24; // высота статусбара
        /// <summary>
        /// m_ActiveYear is the year being drawn. m_ActiveMonth is the 1-based month under the
        /// cursor, set by UpdateHover. m_ActiveDay is set by ShowDayText, and 0 means no day is
        /// under the cursor; a left click picks a date only while it is above 0.
        /// </summary>
        private int m_ActiveYear = DateTime.Now.Year; // активный год
        private int m_ActiveMonth; // активный месяц
        private int m_ActiveDay; // активный день

        /// <summary>
        /// The boolean flags, not the DateTime values, decide whether a date counts as chosen.
        /// MouseDown swaps the two dates whenever the second is earlier, so m_Date1 &lt;= m_Date2
        /// holds once both are chosen.
        /// </summary>
        private DateTime m_Date1 = DateTime.MinValue; // дата1
        private DateTime m_Date2 = DateTime.MinValue; // дата2
        private bool m_Date1Selected; // выбрана ли дата1
        private bool m_Date2Selected; // выбрана ли дата2

        /// <summary>
        /// The value -1000 is the "nothing hovered or drawn yet" sentinel for these fields.
        /// UpdateHover compares the current month with m_MonthSelected to decide whether to repaint
        /// the hover frame. ClearHover only acts when m_MonthSelected is above -1000.
        /// </summary>
        private int m_MonthSelected = -1000; // индекс позиции месяца, включая и большой
        private int m_DaySelected = -1000; // тоже, только день
        private float m_MonthStartAngle = -1000; // угол позиции месяца включая большой месяц
        private float m_DayAngle = -1000; // угол позиции дня, это середина клетки
        /// <summary>
        /// End points, relative to the ring centre, of the last day mark drawn on screen. They are
        /// kept so the same line can be passed to DrawReversible.DrawLine again before the next
        /// mark is drawn.
        /// </summary>
        private int m_DayX1 = -1000; // координаты точки на большом круге, где мы выбрали день
        private int m_DayY1 = -1000;
        private int m_DayX2 = -1000;
        private int m_DayY2 = -1000;


        /// <summary>
        /// Start and end of the range pie in GDI+ degrees. After normalization the stop angle may
        /// exceed 360, so the sweep Stop − Start stays positive even when the range crosses the
        /// January start.
        /// </summary>
        private float m_StartSelectionArcAngle = -1000; // начало выбираемого участка
        private float m_StopSelectionArcAngle = -1000; // конец выбираемого участка

        /// <summary>
        /// Set in RedrawPicture to the accumulated rotation at the start and end of the widened
        /// month. They stay -1000 until a month is widened.
        /// </summary>
        private float m_StartLargeMonthAngle = -1000; // углы для большого месяца
        private float m_StopLargeMonthAngle = -1000;

        /// <summary>
        /// The GDI+ rotation where January begins after widening. UpdateHover subtracts it from the
        /// cursor angle, so RedrawPicture must have run before any hover is handled.
        /// </summary>
        private float m_NewJanuaryStartAngle = -1000; // угол нового начала января

        /// <summary>
        /// m_SizedMonthIndx is the 0-based widened month, with -1 meaning none. m_SizedMonthValue
        /// counts widening steps from 0 to m_SizingMonthMaxValue. RedrawPicture resets both to -1/0
        /// if either one says "none".
        /// </summary>
        private int m_SizedMonthIndx = -1; // индекс месяца, расширенного до ширины квартала
        private int m_SizedMonthValue; // текущее значение идентификатора расширения

        /// <summary>
        /// All three are filled by RedrawPicture. With no widening the large and small month angles
        /// are both 30. m_LargeDayAngle is the large month's angle divided by its day count.
        /// </summary>
        private float m_SmallMonthAngle; // угол обычного месяца
        private float m_LargeMonthAngle; // угол расширенного месяца
        private float m_LargeDayAngle; // угол дня в расширенном месяце

        /// <summary>
        /// Every radius, pen width and font size below is a coefficient times m_Size or m_Size2, so
        /// the whole picture scales with the CBox client area.
        /// </summary>
        private float m_Size; // размер квадрата, в который вписан круг
        private float m_Size2; // половина размера
        private int m_Width; // ширина пикчербокса
        private int m_Height; // высота пикчербокса
        private int m_CenterX; // координаты центра
        private int m_CenterY;

        private Rectangle m_YearBoxRect; // область вывода года
        private Rectangle m_TodayBoxRect; // область вывода сегодняшней даты

        /// <summary>
        /// Pens, fonts, brushes and string formats built by CreateGDI and released by DisposeGDI.
        /// They are recreated on every RedrawPicture and resize, so any reference to them is only
        /// valid until the next redraw.
        /// </summary>
        private Pen m_PenMainCircle;
        private Pen m_PenDayArcDivider;
        private Pen m_PenDayArc;
        private Pen m_PenHover;
        private Pen m_PenWhiteDivider;
        private Pen m_PenThickDefaultColor;
        private Font m_FontMonth;
        private Font m_FontMiddle;
        private Font m_FontMiddle2;
        private Font m_FontThiner;
        private Brush m_BrushColorText;
        private Brush m_BrushLighterText;
        private Brush m_BrushHover;
        private StringFormat m_sf;
        private StringFormat m_sfLeft;
        /// <summary>
        /// m_UnderBitmap holds the picture without hover effects. m_Bitmap is that picture plus
        /// status text and the hover arc, and it is what CBox_Paint shows. m_DayBitmap backs
        /// DayBox.
        /// </summary>
        private Bitmap m_Bitmap; // итоговая картинка
        private Bitmap m_UnderBitmap; // подложка без подсветки
        private Bitmap m_DayBitmap; // картинка окошка дня

        /// <summary>
        /// These radii are fractions of m_Size2. With m_Size2 = 140.08 the main circle radius is
        /// round(91.05) = 91, month names sit about 77 px out, the day popup centre is 113.5 px out
        /// and the range pie radius is about 49.
        /// </summary>
        private float m_RadiusMainCircleCoef = 0.65f; // коэффициент относительно максимального радиуса (1), на котором рисуются месяца и дни
        private float m_RadiusMonthCoef = 0.55f; // коэффициент относительно максимального радиуса (1), на котором располагаются названия месяцев
        private float m_RadiusDayNum = 0.81f; // коэффициент относительно максимального радиуса (1), на котором располагается число дня для текущей даты
        private float m_RadiusSelectedSector = 0.35f; // коэффициент относительно максимального радиуса (1), на котором находится сектор, выделенной датой

        /// <summary>
        /// The hover pen width is 0.27 × m_Size, about 75.6 px when m_Size = 280.16. It is centred
        /// on radius (0.65 + 0.03) × m_Size2. CBox_MouseMove uses exactly that band (±0.27 ×
        /// m_Size2) as the area where hover is tracked.
        /// </summary>
        private float m_HoverWidthCoef = 0.27f; // коэффициент, зависящий от максимального размера, толщина подсветки
        private float m_HoverOffset = 0.03f; // коэффициент, сдвига от радиуса основного влево

        /// <summary>
        /// The main ring's width is 0.033 × m_Size, about 9.2 px in the 280.16 example. The same
        /// value sets the day-mark half length in UpdateHover.
        /// </summary>
        private float m_WidthMainCircleCoef = 0.033f; // коэффициент, зависящий от макс размера, толщина главного круга
        private float m_WidthDividerCoef = 0.00666f; // коэффициент, зависящий от макс размера, толщина границ месяцев

        private float m_FontSizeCoef = 0.04f; // коэффициент, зависящий от макс размера для базового шрифта
        private float m_FontMiddleSizeDopCoef = 0.9f; // доп множитель к базовому размеру шрифта для шрифта обычного размера
        private float m_FontMiddle2SizeDopCoef = 0.85f; // доп множитель к базовому размеру шрифта для шрифта менее обычного размера
        private float m_FontRectHeightCoef = 0.05f; // коэффициент, зависящий от макс размера, высота прямоугольника, в котором рисуется текст дат

        /// <summary>
        /// Offsets of the close box from the top-right corner of CBox. CreateGDI sizes CrossBox to
        /// m_CloseCrossSize + 6 and places it there.
        /// </summary>
        private int m_CloseCrossCoordX = 4; // коорд х правой границы крестика
        private int m_CloseCrossCoordY = 3; // коорд у верхней границы крестика
        private int m_CloseCrossSize = 9; // размер крестика

        #endregion Variables and Components

        #region Constructors, Controls Setup, Open Free Drawing Objects
    
        /// <summary>
        /// Конструктор.
        /// </summary>
        public lanvariaCalendarCtrl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The invariant-culture calendar is used only by DateIsHoliday to get the weekday.
            m_Calendar = CultureInfo.InvariantCulture.Calendar;

            // The assignment goes through the overridden Font setter, so any family and
            // coefficient already set by SetLongFont apply here. CreateGDI runs right after this
            // and derives every size-based object, so nothing can be drawn before it.
            this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);

            //создаем графические объекты
            CreateGDI();

            // Keeps the close box in step with m_UseSelfView, because CreateGDI sets the same
            // visibility again on every rebuild.
            CrossBox.Visible = m_UseSelfView;

            // The wheel is subscribed on the user control itself. DayBox forwards its own wheel
            // events here after translating coordinates.
            MouseWheel += new MouseEventHandler(this.lanvariaCalendarCtrl_MouseWheel);
        }

        /// <summary>
        /// Метод для задачи параметров лонгшрифтов. Нужно вызвать перед инициализацией компонента.
        /// </summary>
        /// <param name="family">Специальный шрифт</param>
        /// <param name="sizecoef">Коэффициент к размеру шрифта стандартного</param>
        public static void SetLongFont(FontFamily family, float sizecoef)
        {
            // A coefficient of 0 or less is treated as 1. Both values are static, so they affect
            // every instance whose Font is assigned later, including in the constructor; that is
            // why this must run before construction.
            m_sizecoef = sizecoef > 0 ? sizecoef : 1;
            m_family = family;
        }

        /// <summary>
        /// Используем специальный шрифт и коэффициент размера.
        /// </summary>
        [System.ComponentModel.DefaultValue(typeof(System.Drawing.Font), "Microsoft Sans Serif, 11px")]
        public override System.Drawing.Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // When a family is set, the new font keeps the style and unit and scales the size.
                // For example, 11 px with coefficient 1.2 becomes 13.2 px. Without a family the
                // value is passed through unchanged.
                if (m_family != null && value != null)
                {
                    base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
                }
                else
                {
                    base.Font = value;
                }
            }
        }

        /// <summary>
        /// Shared by all instances and written only by SetLongFont.
        /// </summary>
        private static FontFamily m_family = null;
        private static float m_sizecoef = 1;

        /// <summary>
        /// Уничтожение.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    DisposeGDI();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// DayBox and CrossBox are added to Controls before CBox. In WinForms the earlier child is
        /// in front, so both float above the docked CBox.
        /// </summary>
        private void InitializeComponent()
        {
            this.CBox = new System.Windows.Forms.PictureBox();
            this.DayBox = new System.Windows.Forms.PictureBox();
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
            // DayBox
            // 
            this.DayBox.BackColor = System.Drawing.Color.Transparent;
            this.DayBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DayBox.Location = new System.Drawing.Point(184, 8);
            this.DayBox.Name = "DayBox";
            this.DayBox.Size = new System.Drawing.Size(24, 16);
            this.DayBox.TabIndex = 2;
            this.DayBox.TabStop = false;
            this.DayBox.Visible = false;
            this.DayBox.Paint += new System.Windows.Forms.PaintEventHandler(this.DayBox_Paint);
            this.DayBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DayBox_MouseUp);
            this.DayBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DayBox_MouseMove);
            this.DayBox.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.DayBox_MouseWheel);
            this.DayBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DayBox_MouseDown);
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
            // lanvariaCalendarCtrl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.CrossBox);
            this.Controls.Add(this.DayBox);
            this.Controls.Add(this.CBox);
            this.Name = "lanvariaCalendarCtrl";
            this.Size = new System.Drawing.Size(272, 280);
            this.VisibleChanged += new System.EventHandler(this.lanvariaCalendarCtrl_VisibleChanged);
            this.Load += new System.EventHandler(this.lanvariaCalendarCtrl_Load);
            this.MouseLeave += new System.EventHandler(this.lanvariaCalendarCtrl_MouseLeave);
            this.ResumeLayout(false);
        }

        #endregion Constructors, Controls Setup, Open Free Drawing Objects

        #region Свойства - граф объекты, цвета, и прочие


        /// <summary>
        /// Указывает, выводить ли шапку, куда выводиться текущая выбранная дата.
        /// </summary>
        public bool UseSelfView
        {
            get { return m_UseSelfView; }
            set
            {
                // Shows or hides the close box at once. The header label drawn when this is true
                // only appears after the next RedrawPicture.
                m_UseSelfView = value;
                CrossBox.Visible = m_UseSelfView;
            }
        }
        public bool YearEnable
        {
            get { return m_YearEnable; }
            set
            {
                // Only ChangeYear reads this flag. When it is false the year arrows are still
                // drawn and highlighted, but clicks and wheel on them leave the year unchanged.
                m_YearEnable = value;
            }
        }

        /// <summary>
        /// Основной цвет.
        /// </summary>
        public Color ColorDefault
        {
            get { return m_ColorDefault; }
            set { m_ColorDefault = value; }
        }

        /// <summary>
        /// Цвет текущего месяца.
        /// </summary>
        public Color ColorNowMonthArc
        {
            get { return m_ColorNowMonthArc; }
            set { m_ColorNowMonthArc = value; }
        }

        /// <summary>
        /// Цвет дня сегодня.
        /// </summary>
        public Color ColorTodayArc
        {
            get { return m_ColorTodayArc; }
            set { m_ColorTodayArc = value; }
        }

        /// <summary>
        /// Цвет выбранного участка.
        /// </summary>
        public Color ColorSelectedSector
        {
            get { return m_ColorSelectedSector; }
            set { m_ColorSelectedSector = value; }
        }

        /// <summary>
        /// Цвет границ.
        /// </summary>
        public Color ColorBorder
        {
            get { return m_ColorBorder; }
            set { m_ColorBorder = value; }
        }

        /// <summary>
        /// Какой градус начала января.
        /// </summary>
        public int JanuaryDegree
        {
            // No redraw is triggered; the new rotation is used by the next RedrawPicture.
            get { return m_JanuaryDegree; }
            set { m_JanuaryDegree = value; }
        }

        /// <summary>
        /// Тип.
        /// Устаноавливается будет именно тот, который задается, т.е если в вашей проге не указывается интервал дат, вы должны указывать ECalendarType.ctSingle
        /// </summary>
        public ECalendarType Type
        {
            get { return m_Type; }
            set
            {
                // Redraws everything so the header label and status format match the new mode.
                // Dates already chosen are kept.
                m_Type = value;
                RedrawFullSelf();
            }
        }

        /// <summary>
        /// Идентификатор изменения ширины.
        /// </summary>
        public float SizingMonthIdentityAngleChange
        {
            // The other eleven months share 360 − (30 + value × this) degrees. The product with
            // SizingMonthMaxTimes must stay below 330 for them to keep a positive width; 1 × 120
            // leaves 210.
            get { return m_SizingIdentityAngleChangeCoef; }
            set { m_SizingIdentityAngleChangeCoef = value; }
        }

        /// <summary>
        /// Максимальное значение идентификатора.
        /// </summary>
        public int SizingMonthMaxTimes
        {
            // A right-click jumps straight to this many steps, while the wheel moves one step per
            // notch and clamps at this value.
            get { return m_SizingMonthMaxValue; }
            set { m_SizingMonthMaxValue = value; }
        }

        /// <summary>
        /// Прозрачность выделения.
        /// </summary>
        public int HoverSectorsTransparency
        {
            get { return m_HoverTransparency; }
            set { m_HoverTransparency = value; }
        }

        /// <summary>
        /// Высота статусбара.
        /// </summary>
        public int StatusBarHeight
        {
            get { return m_StatusHeight; }
            set { m_StatusHeight = value; }
        }

        /// <summary>
        /// Дата 1.
        /// </summary>
        public DateTime DateStart
        {
            get
            {
                // Returns DateTime.MinValue while no first date is chosen, so callers can treat
                // the range start as open.
                if (m_Date1Selected)
                {
                    return m_Date1;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
            set
            {
                // Assigning DateTime.MinValue clears the first date. No event fires and nothing is
                // redrawn; the status strip shows the change at the next redraw.
                m_Date1 = value;
                if (m_Date1 != DateTime.MinValue)
                {
                    m_Date1Selected = true;
                }
                else
                {
                    m_Date1Selected = false;
                }
            }
        }

        /// <summary>
        /// Дата 2.
        /// </summary>
        public DateTime DateStop
        {
            get
            {
                if (m_Date2Selected)
                {
                    return m_Date2;
                }
                else
                {
                    return DateTime.MaxValue;
                }
            }
            set
            {
                // Assigning DateTime.MinValue clears the second date. The getter then reports
                // DateTime.MaxValue, which makes the range end open.
                m_Date2 = value;
                if (m_Date2 != DateTime.MinValue)
                {
                    m_Date2Selected = true;
                }
                else
                {
                    m_Date2Selected = false;
                }
            }
        }

        #endregion Свойства - граф объекты, цвета, и прочие

        #region Отрисовка

        #region Инициализация граф объектов, шрифтов, отрисовка их и отрисовка на них элементов, вне календаря

        /// <summary>
        /// Создание графических объектов.
        /// </summary>
        private void CreateGDI()
        {
            // Derives every size-dependent value from the CBox client rectangle. It must run
            // before RedrawPicture and UpdateHover, both of which read m_Size, the centre, the
            // rectangles and the pens it creates.
            try
            {
                //размер пикчербокса
                m_Width = CBox.ClientRectangle.Width;
                m_Height = CBox.ClientRectangle.Height;

                // минимальный размер нам подходит, потому как круг наш вписывается в квадрат
                m_Size = Math.Min(m_Width, m_Height - (m_StatusHeight / 3)) * 1.03f; //для симметрии
                // Example with client area 272 × 280 and status height 24: min(272, 280 − 8) ×
                // 1.03 = 280.16, so m_Size2 = 140.08. The extra 3 % lets the ring slightly exceed
                // the square.
                m_Size2 = m_Size / 2;

                //координаты панельки - центра квадрата
                //точка привязки на m_LeftBorder высоте, т.к там уже нет 4-го штриха, из-за чего углы разные получаются, и вырисовывается круг неправильный
                m_CenterX = m_Width / 2;
                // The centre is placed in the height left after removing a third of the status
                // strip. In the example it is (136, 136).
                m_CenterY = (m_Height - (m_StatusHeight / 3)) / 2;

                //инициализация картинки
                CBox.BorderStyle = BorderStyle.None;
                // Restores the normal look after the designer's border setting. The ring is drawn
                // without a frame.
                CBox.Visible = true;

                
                // DayBox scales with the ring. In the 280.16 example it is ceil(17.93) = 18 wide
                // and ceil(23.53) = 24 high.
                DayBox.Width = (int)Math.Ceiling(m_Size * m_FontSizeCoef * 1.6);

                DayBox.Height = (int)Math.Ceiling(m_Size * m_FontSizeCoef * 2.1);

                DayBox.BorderStyle = BorderStyle.None;
                DayBox.Visible = true;

                //координаты крестика
                CrossBox.Width = m_CloseCrossSize + 6;
                CrossBox.Height = m_CloseCrossSize + 6;
                // The box is right-aligned against m_CloseCrossCoordX. With width 272 its left
                // edge is 272 − 4 − 15 = 253.
                CrossBox.Left = m_Width - m_CloseCrossCoordX - CrossBox.Width;
                CrossBox.Top = m_CloseCrossCoordY;

                CrossBox.BorderStyle = BorderStyle.None;
                CrossBox.Visible = m_UseSelfView;


                
                // The year box is centred horizontally and placed 18 % of the radius below centre.
                // Example: width round(61.64) = 62, height round(10.09) = 10, so the rectangle is
                // (−31, 20, 62, 10) relative to the centre.
                int YearBoxWidth = (int)Math.Round(m_Size * 0.22, 0);
                int YearBoxHeight = (int)Math.Round((m_Size * m_FontSizeCoef * m_FontMiddleSizeDopCoef), 0);
                m_YearBoxRect = new Rectangle(-YearBoxWidth / 2, -YearBoxHeight / 2 + (int)Math.Round(m_Size2 * 0.18, 0), YearBoxWidth, YearBoxHeight);

                // The today box sits above the year box with a gap of 15 % of the radius. Example:
                // width 118, height round(30.26) = 30, top 20 − 30 − 21 = −31, so it spans −31 to
                // −1, just above the centre.
                int TodayBoxWidth = (int)Math.Round(m_Size * 0.42, 0);
                int TodayBoxHeight = (int)Math.Round(m_Size * m_FontSizeCoef * 2.7, 0);
                m_TodayBoxRect = new Rectangle(-TodayBoxWidth / 2, m_YearBoxRect.Top - TodayBoxHeight - (int)Math.Round(m_Size2 * 0.15, 0), TodayBoxWidth, TodayBoxHeight);

                

                // Both full-size bitmaps match the CBox client area, so copies between them, and
                // onto CBox at (0, 0), line up pixel for pixel.
                m_Bitmap = new Bitmap(m_Width, m_Height);
                m_UnderBitmap = new Bitmap(m_Width, m_Height);
                

                m_DayBitmap = new Bitmap(DayBox.Width, DayBox.Height);

                // Flat caps keep arc ends exactly on the computed angles. Clones of this pen draw
                // month highlights and day arcs.
                m_PenMainCircle = new Pen(m_ColorDefault, m_Size * m_WidthMainCircleCoef);
                m_PenMainCircle.StartCap = LineCap.Flat;
                m_PenMainCircle.EndCap = LineCap.Flat;

                
                m_PenThickDefaultColor = new Pen(m_ColorDefault, m_Size * m_WidthDividerCoef);
                m_PenThickDefaultColor.StartCap = LineCap.Round;
                m_PenThickDefaultColor.EndCap = LineCap.Round;

                float procent = .9f;
                // Each RGB channel is scaled to 90 % and floored. For SteelBlue (70, 130, 180)
                // that gives (63, 117, 162).
                m_PenDayArc = new Pen(Color.FromArgb((int)Math.Floor(m_ColorDefault.R * procent), (int)Math.Floor(m_ColorDefault.G * procent), (int)Math.Floor(m_ColorDefault.B * procent)), m_Size * m_WidthMainCircleCoef);
                m_PenDayArc.StartCap = LineCap.Flat;
                m_PenDayArc.EndCap = LineCap.Flat;
                m_PenDayArc.Alignment = PenAlignment.Inset;

                m_PenDayArcDivider = new Pen(Color.White, m_Size * m_WidthMainCircleCoef);
                m_PenDayArcDivider.StartCap = LineCap.Square;
                m_PenDayArcDivider.EndCap = LineCap.Square;

                m_PenWhiteDivider = new Pen(Color.White, m_Size * m_WidthDividerCoef);


                // Sizes are in pixels, so text scales with the ring. With m_Size 280.16 the month
                // font is about 11.2 px and the thinner font about 7.8 px.
                m_FontMonth = new Font(this.Font.FontFamily,m_Size * m_FontSizeCoef, FontStyle.Regular, GraphicsUnit.Pixel);
                m_FontMiddle = new Font(this.Font.FontFamily, m_Size * m_FontSizeCoef * m_FontMiddleSizeDopCoef, FontStyle.Regular, GraphicsUnit.Pixel);
                m_FontMiddle2 = new Font(this.Font.FontFamily, m_Size * m_FontSizeCoef * m_FontMiddle2SizeDopCoef, FontStyle.Regular, GraphicsUnit.Pixel);
                m_FontThiner = new Font(this.Font.FontFamily, m_Size * m_FontSizeCoef * 0.7f, FontStyle.Regular, GraphicsUnit.Pixel);

                m_BrushColorText = new SolidBrush(m_ColorDefault);
                m_BrushLighterText = new SolidBrush(Color.FromArgb(70, m_ColorDefault));


                // The default colour at the hover alpha. It is shared by the hover arc pen and by
                // m_BrushHover.
                Color framecolor = Color.FromArgb(m_HoverTransparency, m_ColorDefault);
                m_PenHover = new Pen(framecolor, (float)(m_Size * m_HoverWidthCoef));
                // White means "not set". The default colour is then pushed toward white by (256 −
                // alpha) / 256 using integer division. For SteelBlue and alpha 30 the red channel
                // is 70 + 186 × 226 / 256 = 234, giving (234, 241, 247). After the first run the
                // colour is no longer white, so later calls keep it.
                if (m_ColorSelectedSector == Color.White)
                {
                    m_ColorSelectedSector = Color.FromArgb((int)Math.Round((float)m_ColorDefault.R + ((256 - m_ColorDefault.R) * (256 - m_HoverTransparency) / 256), 0), (int)Math.Round((float)m_ColorDefault.G + ((256 - m_ColorDefault.G) * (256 - m_HoverTransparency) / 256), 0), (int)Math.Round((float)m_ColorDefault.B + ((256 - m_ColorDefault.B) * (256 - m_HoverTransparency) / 256), 0));
                }
                m_BrushHover = new SolidBrush(framecolor);

                m_sf = new StringFormat();
                m_sf.Alignment = StringAlignment.Center;

                m_sfLeft = new StringFormat();
                m_sfLeft.Alignment = StringAlignment.Near;
            }
            catch (Exception e)
            {
                // Errors are only logged. Objects created before the failure stay assigned, and
                // later ones keep their previous references.
                OnCatchError(e);
            }
        }

        private void DisposeGDI()
        {
            // Releases everything CreateGDI creates. RedrawPicture and CBox_Resize call it right
            // before CreateGDI, so the old objects are freed before they are replaced.
            if (m_Bitmap != null) m_Bitmap.Dispose();
            if (m_UnderBitmap != null) m_UnderBitmap.Dispose();
            if (m_DayBitmap != null) m_DayBitmap.Dispose();
            if (m_PenMainCircle != null) m_PenMainCircle.Dispose();
            if (m_PenDayArcDivider != null) m_PenDayArcDivider.Dispose();
            if (m_PenDayArc != null) m_PenDayArc.Dispose();
            if (m_PenHover != null) m_PenHover.Dispose();
            if (m_PenWhiteDivider != null) m_PenWhiteDivider.Dispose();
            if (m_PenThickDefaultColor != null) m_PenThickDefaultColor.Dispose();
            if (m_FontMonth != null) m_FontMonth.Dispose();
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
        /// Получает строку, описывающую текущую дату.
        /// </summary>
        /// <param name="date">Дата</param>
        /// <returns>Строка</returns>
        private string GetMyDate(DateTime date)
        {
            // Builds "day, genitive month name, year" separated by spaces. It is used for the
            // today label under the top text.
            string MyDate = "";
            MyDate = date.Day.ToString() + " ";
            MyDate += GetMonthFullNameGenitive(date.Month) + " ";
            MyDate += date.Year.ToString();
            return MyDate;
        }
        /// <summary>
        /// Получает имя малыми буквами от 3-х, переведенное на русский язык.
        /// </summary>
        /// <param name="i">индекс месяца от 1</param>
        /// <returns>Имя на русском</returns>
        private string GetMonthName(int i)
        {
            // Months above 12 are wrapped back once, so 13 maps to January. Any value outside 1–24
            // reaches the default case and returns an empty string.
            int month = i;
            if (month > 12)
            {
                month = month - 12;
            }

            string pf = "cli.enums.monthsshort.";

            // Each case passes a lookup key and a Russian fallback text to Lang.Get. The key
            // prefix selects the short-name set.
            switch (month)
            {
                case 1:
                    return Lang.Get(pf + "jan", "Янв");
                case 2:
                    return Lang.Get(pf + "feb", "Фев");
                case 3:
                    return Lang.Get(pf + "mar", "Мар");
                case 4:
                    return Lang.Get(pf + "apr", "Апр");
                case 5:
                    return Lang.Get(pf + "may", "Май");
                case 6:
                    return Lang.Get(pf + "jun", "Июн");
                case 7:
                    return Lang.Get(pf + "jul", "Июл");
                case 8:
                    return Lang.Get(pf + "aug", "Авг");
                case 9:
                    return Lang.Get(pf + "sep", "Сен");
                case 10:
                    return Lang.Get(pf + "oct", "Окт");
                case 11:
                    return Lang.Get(pf + "nov", "Нбр");
                case 12:
                    return Lang.Get(pf + "dec", "Дек");
                default: 
                    return "";
            }
        }

        /// <summary>
        /// Получает полное имя, переведенное на русский язык.
        /// </summary>
        /// <param name="i">индекс месяца от 1</param>
        /// <returns>Имя на русском</returns>
        private string GetMonthFullNameGenitive(int i)
        {
            int month = i;
            if (month > 12)
            {
                month = month - 12;
            }

            string pf = "cli.enums.monthsgencapital.";

            switch (month)
            {
                case 1:
                    return Lang.Get(pf + "jan", "ЯНВАРЯ");
                case 2:
                    return Lang.Get(pf + "feb", "ФЕВРАЛЯ");
                case 3:
                    return Lang.Get(pf + "mar", "МАРТА");
                case 4:
                    return Lang.Get(pf + "apr", "АПРЕЛЯ");
                case 5:
                    return Lang.Get(pf + "may", "МАЯ");
                case 6:
                    return Lang.Get(pf + "jun", "ИЮНЯ");
                case 7:
                    return Lang.Get(pf + "jul", "ИЮЛЯ");
                case 8:
                    return Lang.Get(pf + "aug", "АВГУСТА");
                case 9:
                    return Lang.Get(pf + "sep", "СЕНТЯБРЯ");
                case 10:
                    return Lang.Get(pf + "oct", "ОКТЯБРЯ");
                case 11:
                    return Lang.Get(pf + "nov", "НОЯБРЯ");
                case 12:
                    return Lang.Get(pf + "dec", "ДЕКАБРЯ");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Получает имя дня недели в краткой записи.
        /// </summary>
        /// <param name="i">индекс дня недели от 0 (воскресенье)</param>
        /// <returns>Имя на русском</returns>
        private string GetWeekDayNameShort(int i)
        {
            // The index follows the integer values of DayOfWeek, with Sunday as 0. ShowDayText
            // passes (int)date.DayOfWeek directly.
            string p = "cli.enums.dowh.";

            switch (i)
            {
                case 0:
                    return Lang.Get(p + "sun", "Вс");
                case 1:
                    return Lang.Get(p + "mon", "Пн");
                case 2:
                    return Lang.Get(p + "tue", "Вт");
                case 3:
                    return Lang.Get(p + "wed", "Ср");
                case 4:
                    return Lang.Get(p + "thu", "Чт");
                case 5:
                    return Lang.Get(p + "fri", "Пт");
                case 6:
                    return Lang.Get(p + "sat", "Сб");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Проверяет, не является ли дата выходным днем.
        /// </summary>
        private bool DateIsHoliday(DateTime date)
        {
            // Only Saturday and Sunday count. RedrawPicture gives such days the translucent pen
            // unless the day is today.
            DayOfWeek d = m_Calendar.GetDayOfWeek(date);
            if (d == DayOfWeek.Saturday || d == DayOfWeek.Sunday)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Добавляет к текущей степени градус и следит, чтобы угол не кочился больше 360 градусов в другую сторону.
        /// </summary>
        /// <param name="degree">градус</param>
        /// <param name="total">текущий угол</param>
        private void AddRotateDegree(int degree, ref int total)
        {
            // Wraps by one turn only. For example, 350 + 30 = 380 becomes 20. A step larger than
            // 360 can leave the value outside 0–360, and exactly 360 is left as is.
            total += degree;
            if (total > 360)
            {
                total -= 360;
            }
            else if (total < 0)
            {
                total += 360;
            }
        }

        /// <summary>
        /// Добавляет к текущей степени градус и следит, чтобы угол не кочился больше 360 градусов в другую сторону.
        /// </summary>
        /// <param name="degree">градус</param>
        /// <param name="total">текущий угол</param>
        private void AddRotateDegree(float degree, ref float total)
        {
            // Float twin of the method above. RedrawPicture uses it to track AngleAccumulated
            // alongside every RotateTransform, so the two must always be called together.
            total += degree;
            if (total > 360)
            {
                total -= 360;
            }
            else if (total < 0)
            {
                total += 360;
            }
        }

        /// <summary>
        /// Рисование.
        /// </summary>
        private void CBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            //вывод результата
            e.Graphics.DrawImage(m_Bitmap, e.ClipRectangle, e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Width, e.ClipRectangle.Height, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Отрисовка картинки.
        /// </summary>
        private void RedrawPicture()
        {
            // Rebuilds the static picture in m_UnderBitmap. It also fills the angle fields
            // (m_NewJanuaryStartAngle, m_SmallMonthAngle, m_LargeMonthAngle, m_LargeDayAngle) that
            // the hover and selection code depend on.
            try
            {
                // The GDI objects are recreated on every redraw, so new colours and the current
                // CBox size are picked up. This also replaces m_Bitmap with a new empty bitmap
                // that the callers refill.
                DisposeGDI();
                CreateGDI();

                Graphics UnderBitmapGraphics = System.Drawing.Graphics.FromImage(m_UnderBitmap);

                UnderBitmapGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                UnderBitmapGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                // The whole bitmap is cleared to white first. Every later layer assumes a white
                // background.
                UnderBitmapGraphics.FillRectangle(Brushes.White, UnderBitmapGraphics.ClipBounds);

                //переходим в точку привязки квадрата
                UnderBitmapGraphics.TranslateTransform(m_CenterX, m_CenterY);

                // Either field saying "none" cancels the widening, so a stale index with value 0
                // cannot skew the angle formulas below.
                if (m_SizedMonthIndx < 0 || m_SizedMonthValue <= 0)
                {
                    m_SizedMonthIndx = -1;
                    m_SizedMonthValue = 0;
                }

                // Example: round(140.08 × 0.65) = 91. The full ring is drawn first in the default
                // colour, and month and day arcs are painted over it.
                int BigRadius = (int)Math.Round(m_Size2 * m_RadiusMainCircleCoef, 0);

                //большой круг
                UnderBitmapGraphics.DrawArc(m_PenMainCircle, -BigRadius, -BigRadius, BigRadius * 2, BigRadius * 2, 0, 360);

                //угол большого месяца
                m_LargeMonthAngle = (1 * 360 / 12.0f) + (m_SizedMonthValue * m_SizingIdentityAngleChangeCoef);
                //угол маленького
                m_SmallMonthAngle = (360 - m_LargeMonthAngle) / (12.0f - 1);

                //новый начальный градус января
                float StartJanuaryDegree = m_JanuaryDegree + (30 * m_SizedMonthIndx) + 15;
                // The widened month keeps its centre where it would sit unwidened. For March
                // (index 2) with 150/19.09 degrees: StartJanuaryDegree = J + 75, January start = J
                // + 75 − 75 − 38.18 = J − 38.18. March then begins at J and its centre stays at J
                // + 75. With no widening the result is exactly J.
                m_NewJanuaryStartAngle = StartJanuaryDegree - (m_LargeMonthAngle / 2.0f) - (m_SmallMonthAngle * (m_SizedMonthIndx));

                // After this rotation the frame's "up" direction points at the start of January.
                // The arcs drawn from 270 degrees below therefore begin at the current month
                // start.
                UnderBitmapGraphics.RotateTransform(m_NewJanuaryStartAngle);
                
                // AngleAccumulated mirrors the total rotation applied so far, wrapped to 0–360.
                // The label passes use it to tell the upper half of the ring from the lower half.
                float AngleAccumulated = m_NewJanuaryStartAngle;

                // Shared by the loops that run over the months before the widened one (index below
                // m_SizedMonthIndx) and those after it. With no widening the first loop runs zero
                // times and the second covers all twelve.
                int i;
                //до расширенного месяца
                for (i = 0; i < m_SizedMonthIndx; i++)
                {
                    // When this month of the active year is the current month, its arc is
                    // repainted in the now-month colour one pixel wider. A one-day red tick is
                    // then placed at today's position.
                    DateTime Now = DateTime.Now;
                    if (Now.Month == i + 1 && Now.Year == m_ActiveYear)
                    {
                        Pen PenNowMonth = (Pen)m_PenMainCircle.Clone();
                        PenNowMonth.Brush = new SolidBrush(m_ColorNowMonthArc);
                        PenNowMonth.Width += 1;
                        UnderBitmapGraphics.DrawArc(PenNowMonth, -BigRadius, -BigRadius, BigRadius * 2, BigRadius * 2, 270f, m_SmallMonthAngle);

                        PenNowMonth.Brush.Dispose();
                        PenNowMonth.Brush = new SolidBrush(m_ColorTodayArc);
                        // The fraction of the month already passed. For day 16 of a 30-day month
                        // it is 15/30 = 0.5, so the tick starts 15 degrees into a 30-degree arc
                        // and is 1 degree wide.
                        float ratio = ((float)(Now.Day - 1) / DateTime.DaysInMonth(Now.Year, Now.Month));
                        UnderBitmapGraphics.DrawArc(PenNowMonth, -BigRadius, -BigRadius, BigRadius * 2, BigRadius * 2, 270f + (m_SmallMonthAngle * ratio), m_SmallMonthAngle / DateTime.DaysInMonth(Now.Year, Now.Month));

                        PenNowMonth.Dispose();
                    }
                    // A white divider from the centre marks the month start.
                    UnderBitmapGraphics.DrawLine(m_PenWhiteDivider, 0, 0, 0, (-m_Size2) * m_RadiusMainCircleCoef - 10);

                    // Rotates to the next month start and keeps AngleAccumulated in step.
                    UnderBitmapGraphics.RotateTransform(m_SmallMonthAngle);
                    AddRotateDegree(m_SmallMonthAngle, ref AngleAccumulated);
                }

                //расширенный месяц
                if (m_SizedMonthIndx >= 0)
                {
                    // The widened month gets only a divider here. Its per-day arcs, including
                    // today's mark, are drawn in the day section further down.
                    m_StartLargeMonthAngle = AngleAccumulated;

                    UnderBitmapGraphics.DrawLine(m_PenWhiteDivider, 0, 0, 0, -m_Size2);
                    UnderBitmapGraphics.RotateTransform(m_LargeMonthAngle);
                    AddRotateDegree(m_LargeMonthAngle, ref AngleAccumulated);

                    // The end of the widened month is stored as the accumulated angle after its
                    // sweep.
                    m_StopLargeMonthAngle = AngleAccumulated;
                }

                //после расширенного месяца
                for (i = m_SizedMonthIndx + 1; i < 12; i++)
                {
                    DateTime Now = DateTime.Now;
                    if (Now.Month == i + 1 && Now.Year == m_ActiveYear)
                    {
                        Pen PenNowMonth = (Pen)m_PenMainCircle.Clone();
                        PenNowMonth.Brush = new SolidBrush(m_ColorNowMonthArc);
                        PenNowMonth.Width += 1;
                        UnderBitmapGraphics.DrawArc(PenNowMonth, -BigRadius, -BigRadius, BigRadius * 2, BigRadius * 2, 270f, m_SmallMonthAngle);

                        PenNowMonth.Brush.Dispose();
                        PenNowMonth.Brush = new SolidBrush(m_ColorTodayArc);
                        float ratio = ((float)(Now.Day - 1) / DateTime.DaysInMonth(Now.Year, Now.Month));
                        UnderBitmapGraphics.DrawArc(PenNowMonth, -BigRadius, -BigRadius, BigRadius * 2, BigRadius * 2, 270f + (m_SmallMonthAngle * ratio), m_SmallMonthAngle / DateTime.DaysInMonth(Now.Year, Now.Month));

                        PenNowMonth.Dispose();
                    }
                    UnderBitmapGraphics.DrawLine(m_PenWhiteDivider, 0, 0, 0, -m_Size2);

                    UnderBitmapGraphics.RotateTransform(m_SmallMonthAngle);
                    AddRotateDegree(m_SmallMonthAngle, ref AngleAccumulated);
                }


                // A half-month rotation moves the frame to the centre of January, where its label
                // belongs.
                UnderBitmapGraphics.RotateTransform(m_SmallMonthAngle / 2f);
                AddRotateDegree(m_SmallMonthAngle / 2f, ref AngleAccumulated);



                //вывод названий месяцев
                for (i = 0; i < m_SizedMonthIndx; i++)
                {
                    // Labels are drawn only when the frame's "up" lies within 90 degrees of screen
                    // up, so text in the upper half is never upside down. The lower half is
                    // handled by the pass after the 180-degree turn.
                    if (AngleAccumulated > 270 || AngleAccumulated < 90)
                    {
                        UnderBitmapGraphics.DrawString(GetMonthName(i + 1), m_FontMonth, m_BrushColorText, new RectangleF(-m_Size2, (float)(-m_Size2 * m_RadiusMonthCoef) - (m_Size * m_FontRectHeightCoef) / 2, m_Size, m_Size * m_FontRectHeightCoef), m_sf);
                    }
                    UnderBitmapGraphics.RotateTransform(m_SmallMonthAngle);
                    AddRotateDegree(m_SmallMonthAngle, ref AngleAccumulated);
                }

                if (m_SizedMonthIndx >= 0)
                {
                    // For the widened month the frame first turns half the extra width to reach
                    // its centre. It then turns the remaining half plus half a small month to
                    // reach the next small month's centre. The sum equals the large angle, so the
                    // cycle closes.
                    UnderBitmapGraphics.RotateTransform((m_LargeMonthAngle - m_SmallMonthAngle) / 2f);
                    AddRotateDegree((m_LargeMonthAngle - m_SmallMonthAngle) / 2f, ref AngleAccumulated);

                    if (AngleAccumulated > 270 || AngleAccumulated < 90)
                    {
                        UnderBitmapGraphics.DrawString(GetMonthName(m_SizedMonthIndx + 1), m_FontMonth, m_BrushColorText, new RectangleF(-m_Size2, (float)(-m_Size2 * m_RadiusMonthCoef) - (m_Size * m_FontRectHeightCoef) / 2, m_Size, m_Size * m_FontRectHeightCoef), m_sf);
                    }

                    UnderBitmapGraphics.RotateTransform((m_LargeMonthAngle + m_SmallMonthAngle) / 2f);
                    AddRotateDegree((m_LargeMonthAngle + m_SmallMonthAngle) / 2f, ref AngleAccumulated);
                }

                for (i = m_SizedMonthIndx + 1; i < 12; i++)
                {
                    if (AngleAccumulated > 270 || AngleAccumulated < 90)
                    {
                        UnderBitmapGraphics.DrawString(GetMonthName(i + 1), m_FontMonth, m_BrushColorText, new RectangleF(-m_Size2, (float)(-m_Size2 * m_RadiusMonthCoef) - (m_Size * m_FontRectHeightCoef) / 2, m_Size, m_Size * m_FontRectHeightCoef), m_sf);
                    }
                    UnderBitmapGraphics.RotateTransform(m_SmallMonthAngle);
                    AddRotateDegree(m_SmallMonthAngle, ref AngleAccumulated);
                }




                // The frame is turned half a turn and the labels are drawn at a positive offset.
                // The text lands on the same radius, and the lower-half months are now the ones
                // that pass the upper-half test, so they read upright.
                UnderBitmapGraphics.RotateTransform(180);
                AddRotateDegree(180, ref AngleAccumulated);

                // Same walk as the first label pass, mirrored.
                for (i = 0; i < m_SizedMonthIndx; i++)
                {
                    if (AngleAccumulated > 270 || AngleAccumulated < 90)
                    {
                        UnderBitmapGraphics.DrawString(GetMonthName(i + 1), m_FontMonth, m_BrushColorText, new RectangleF(-m_Size2, (float)((m_Size2 * m_RadiusMonthCoef)) - (m_Size * m_FontRectHeightCoef) / 2, m_Size, m_Size * m_FontRectHeightCoef), m_sf);
                    }
                    UnderBitmapGraphics.RotateTransform(m_SmallMonthAngle);
                    AddRotateDegree(m_SmallMonthAngle, ref AngleAccumulated);
                }

                if (m_SizedMonthIndx >= 0)
                {
                    UnderBitmapGraphics.RotateTransform((m_LargeMonthAngle - m_SmallMonthAngle) / 2f);
                    AddRotateDegree((m_LargeMonthAngle - m_SmallMonthAngle) / 2f, ref AngleAccumulated);

                    if (AngleAccumulated > 270 || AngleAccumulated < 90)
                    {
                        UnderBitmapGraphics.DrawString(GetMonthName(m_SizedMonthIndx + 1), m_FontMonth, m_BrushColorText, new RectangleF(-m_Size2, (float)((m_Size2 * m_RadiusMonthCoef)) - (m_Size * m_FontRectHeightCoef) / 2, m_Size, m_Size * m_FontRectHeightCoef), m_sf);
                    }

                    UnderBitmapGraphics.RotateTransform((m_LargeMonthAngle + m_SmallMonthAngle) / 2f);
                    AddRotateDegree((m_LargeMonthAngle + m_SmallMonthAngle) / 2f, ref AngleAccumulated);
                }

                for (i = m_SizedMonthIndx + 1; i < 12; i++)
                {
                    if (AngleAccumulated > 270 || AngleAccumulated < 90)
                    {
                        UnderBitmapGraphics.DrawString(GetMonthName(i + 1), m_FontMonth, m_BrushColorText, new RectangleF(-m_Size2, (float)((m_Size2 * m_RadiusMonthCoef)) - (m_Size * m_FontRectHeightCoef) / 2, m_Size, m_Size * m_FontRectHeightCoef), m_sf);
                    }
                    UnderBitmapGraphics.RotateTransform(m_SmallMonthAngle);
                    AddRotateDegree(m_SmallMonthAngle, ref AngleAccumulated);
                }






                //если есть расширенный месяц - рисуем дни внутри него
                if (m_SizedMonthIndx >= 0)
                {
                    // The 90 degrees from here, added to the 180 turned before, brings the total
                    // extra rotation back to a full turn. Arc angle 0 then lies along the frame's
                    // +x axis, and the next rotation moves it onto the widened month's start.
                    UnderBitmapGraphics.RotateTransform(90);
                    AddRotateDegree(90, ref AngleAccumulated);

                    // Day arcs use the sized month's own index, not the hovered month.
                    int days = DateTime.DaysInMonth(m_ActiveYear, m_SizedMonthIndx + 1);
                    // For example, a 150-degree March with 31 days gives about 4.84 degrees per
                    // day.
                    m_LargeDayAngle = m_LargeMonthAngle / days;

                    // Worked out against AngleAccumulated, this rotation puts arc angle 0 exactly
                    // at m_NewJanuaryStartAngle + index × small − 90, which is the widened month's
                    // start in GDI+ terms.
                    UnderBitmapGraphics.RotateTransform(m_SizedMonthIndx * m_SmallMonthAngle - m_SmallMonthAngle / 2f);
                    AddRotateDegree(m_SizedMonthIndx * m_SmallMonthAngle - m_SmallMonthAngle / 2f, ref AngleAccumulated);



                    // Local clones let the day arcs use different colours without changing the
                    // shared main pen. All four are disposed after the loop.
                    Pen PenDayCenter = (Pen)m_PenMainCircle.Clone();
                    // The days of the widened month are drawn in the now-month colour when it is
                    // the current month of the current year, and in the main pen colour otherwise.
                    PenDayCenter.Brush = new SolidBrush((m_ActiveYear == DateTime.Now.Year && m_SizedMonthIndx + 1 == DateTime.Now.Month) ? m_ColorNowMonthArc : m_PenMainCircle.Color);

                    Pen PenToday = (Pen)m_PenMainCircle.Clone();
                    PenToday.Brush = new SolidBrush(m_ColorTodayArc);
                    Pen PenHolyday = (Pen)m_PenMainCircle.Clone();
                    // Weekend days use the day colour with alpha 100.
                    PenHolyday.Brush = new SolidBrush(Color.FromArgb(100, PenDayCenter.Color));
                    // The white pen, one pixel wider, erases the ring under the whole widened
                    // month. The gaps between day arcs therefore show white rather than the ring
                    // colour.
                    Pen PenSelected = (Pen)m_PenMainCircle.Clone();
                    PenSelected.Brush = new SolidBrush(Color.White);
                    PenSelected.Width += 1;

                    // Sweeps the full large-month angle from the month start.
                    UnderBitmapGraphics.DrawArc(PenSelected, -BigRadius, -BigRadius, BigRadius * 2, BigRadius * 2, 0, m_LargeMonthAngle);

                    // Each day arc starts 0.5 degrees in and spans one degree less than the day
                    // angle, leaving a 1-degree white gap. For example, about 3.84 of 4.84 degrees
                    // is coloured.
                    for (int dayIndex = 0; dayIndex < days; dayIndex++)
                    {
                        DateTime dt = new DateTime(m_ActiveYear, m_SizedMonthIndx + 1, dayIndex + 1);
                        bool holyday = DateIsHoliday(dt);
                        bool today = DateTime.Now.Date.CompareTo(dt) == 0;

                        Pen penday = PenDayCenter;

                        // Today takes priority over the weekend colour.
                        if (today)
                        {
                            penday = PenToday;
                        }
                        else if (holyday)
                        {
                            penday = PenHolyday;
                        }

                        //рисуем засечку и сам результат
                        UnderBitmapGraphics.DrawArc(penday, -BigRadius, -BigRadius, BigRadius * 2, BigRadius * 2, 0.5f, m_LargeDayAngle - 1);
                        // Moves to the next day start and keeps the accumulated angle in step.
                        UnderBitmapGraphics.RotateTransform(m_LargeDayAngle);
                        AddRotateDegree(m_LargeDayAngle, ref AngleAccumulated);

                    }

                    // Releases the cloned pens; the brushes assigned to them are not released
                    // here.
                    PenDayCenter.Dispose();
                    PenHolyday.Dispose();
                    PenSelected.Dispose();
                    PenToday.Dispose();

                }
                // Drops all rotations before the screen-aligned elements are drawn.
                UnderBitmapGraphics.ResetTransform();

                // In self-view mode a header at the top-left names the current mode. 40 px on the
                // right are left for the close box.
                if (m_UseSelfView)
                {
                    string datereqtext = Lang.Get("cli.controls.calendar.dateintervalselection", "Выбор интервала дат");
                    string daterektext = Lang.Get("cli.controls.calendar.dateselection", "Выбор даты");
                    UnderBitmapGraphics.DrawString(m_Type == ECalendarType.ctPeriod ? datereqtext : daterektext, m_FontMiddle2, m_BrushColorText, new Rectangle(4, 4, (m_Width - 40), (int)(Math.Round((float)m_FontMiddle2.Size, 0)) + 1), m_sfLeft);
                }
                //переходим в точку привязки квадрата
                UnderBitmapGraphics.TranslateTransform(m_CenterX, m_CenterY);


                // The today box is split in halves. The upper half holds a label in the thin font
                // and the lower half holds today's date from GetMyDate.
                Rectangle r = new Rectangle(m_TodayBoxRect.Left, m_TodayBoxRect.Top, m_TodayBoxRect.Width, m_TodayBoxRect.Height / 2);
                string txt = Lang.Get("cli.controls.calendar.today", "СЕГОДНЯ");
                UnderBitmapGraphics.DrawString(txt, m_FontThiner, m_BrushColorText, r, m_sf);
                r = new Rectangle(m_TodayBoxRect.Left, m_TodayBoxRect.Top + m_TodayBoxRect.Height / 2, m_TodayBoxRect.Width, m_TodayBoxRect.Height / 2);
                UnderBitmapGraphics.DrawString(GetMyDate(DateTime.Now), m_FontMonth, m_BrushColorText, r, m_sf);


                // The year is centred in m_YearBoxRect, between the two arrows.
                UnderBitmapGraphics.DrawString(m_ActiveYear.ToString(), m_FontMiddle, m_BrushColorText, m_YearBoxRect, m_sf);

                // The left arrow is a triangle one box-height wide, with its tip at the left
                // middle. The right arrow below mirrors it. Both use the lighter brush;
                // DrawHoverYearChange repaints one in full colour on hover.
                Point[] pnts = new Point[3];
                pnts[0] = new Point(m_YearBoxRect.Left, m_YearBoxRect.Top + m_YearBoxRect.Height / 2);
                pnts[1] = new Point(m_YearBoxRect.Left + m_YearBoxRect.Height, m_YearBoxRect.Top);
                pnts[2] = new Point(m_YearBoxRect.Left + m_YearBoxRect.Height, m_YearBoxRect.Top + m_YearBoxRect.Height);
                UnderBitmapGraphics.FillPolygon(m_BrushLighterText, pnts, FillMode.Alternate);

                // The right-arrow points mirror the left ones around the box.
                pnts[0] = new Point(m_YearBoxRect.Right, m_YearBoxRect.Top + m_YearBoxRect.Height / 2);
                pnts[1] = new Point(m_YearBoxRect.Right - m_YearBoxRect.Height, m_YearBoxRect.Top);
                pnts[2] = new Point(m_YearBoxRect.Right - m_YearBoxRect.Height, m_YearBoxRect.Top + m_YearBoxRect.Height);
                UnderBitmapGraphics.FillPolygon(m_BrushLighterText, pnts, FillMode.Alternate);

                // Returns to the untransformed frame for the status strip.
                UnderBitmapGraphics.ResetTransform();





                // The status strip is a translucent band at the bottom. UpdateStatus copies this
                // band back before writing new text, which erases the previous text.
                UnderBitmapGraphics.TranslateTransform(0, m_Height - m_StatusHeight);
                UnderBitmapGraphics.FillRectangle(m_BrushHover, 0, 0, m_Width, m_StatusHeight);

                // This Graphics is disposed only when drawing finishes; if an exception is thrown
                // it is only logged.
                UnderBitmapGraphics.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// Отрисовка всех элементов календаря, без какого-либо курсора, и нескольких трюков.
        /// </summary>
        private void RedrawSelf()
        {
            // Only refreshes CBox with the new m_Bitmap, which RedrawPicture leaves empty. Callers
            // follow up with CBox_MouseMove so UpdateHover or ClearHover copies the under picture
            // back in.
            RedrawPicture();

            CBox.Refresh();
        }

        /// <summary>
        /// Отрисовка всего рисунка.
        /// </summary>
        /// <remarks>
        /// Вывод, как обычно на дваждыбуфферинговый битмап, потом доп элементы, потом его на контрол.
        /// Именно после вывода memBmp с картинкой идет дополнительное рисование элементов
        /// </remarks>
        private void RedrawFullSelf()
        {
            // Full repaint: rebuild the static picture, copy it into m_Bitmap, add the status text
            // and refresh CBox. A failure in RedrawPicture is logged and composing continues.
            try
            {
                RedrawPicture();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
            // m_Bitmap can be null only if CreateGDI never got that far.
            if (m_Bitmap != null)
            {
                Graphics g = System.Drawing.Graphics.FromImage(m_Bitmap);
                // Copies the complete under picture, which removes any earlier hover arc from
                // m_Bitmap.
                g.DrawImageUnscaled(m_UnderBitmap, 0, 0, m_UnderBitmap.Width, m_UnderBitmap.Height);

                // false writes the status text into the bitmap only. The Refresh that follows puts
                // it on screen.
                UpdateStatus(false);

                CBox.Refresh();

                g.Dispose();
            }
        }

        #endregion Инициализация граф объектов, шрифтов, отрисовка их и отрисовка на них элементов, вне календаря

        #region Подсветка при наведении курсора на квартал, или назад

        /// <summary>
        /// Рисует подсветку курсора, если нужно.
        /// </summary>
        /// <param name="X">Координата Х относительно центра</param>
        /// <param name="Y">Координата У относительно центра</param>
        private void UpdateHover(int X, int Y)
        {
            // Walks up to the top-level parent and skips hover drawing while it and this control
            // are both hidden and unfocused.
            System.Windows.Forms.Control m_Parent = this.Parent;
            for (; m_Parent.Parent != null; m_Parent = m_Parent.Parent) { }

            if (!m_Parent.Visible && !m_Parent.Focused && !this.Visible && !this.Focused)
            {
                return;
            }
            try
            {
                // Converts the centre-relative position to a GDI+ angle, measured clockwise from
                // +x with Y pointing down. For X = 0 the division gives ±infinity and Atan returns
                // ±90. For negative X, 180 is added to cover the left half.
                float radR = (float)Y / X;
                float angleR = (float)(Math.Atan(radR) * 180 / Math.PI);

                if (X < 0)
                {
                    angleR += 180;
                }
                // The angle offset from January's start, measured clockwise. Example with J = 0
                // and the cursor straight above the centre: angleR = −90, so angleA = −90 + 90 − 0
                // = 0, which is January.
                float angleA = (float)(angleR + 90 - m_NewJanuaryStartAngle);

                if (angleA > 360)
                {
                    angleA -= 360;
                }
                if (angleA < 0)
                {
                    angleA += 360;
                }

                // −1 means no month found yet.
                int Indx = -1;

                // With a widened month the boundaries are uneven. The small months before it are
                // walked first, then the large one, then the small months after it, until the
                // accumulated width first reaches angleA.
                if (m_SizedMonthIndx >= 0)
                {
                    float accumulated = 0;
                    for (int i = 0; i < m_SizedMonthIndx; i++)
                    {
                        if (accumulated + m_SmallMonthAngle < angleA)
                        {
                            accumulated += m_SmallMonthAngle;
                            continue;
                        }
                        else
                        {
                            Indx = i;
                            break;
                        }
                    }
                    // Not in an earlier month, so the widened month is tested.
                    if (Indx < 0)
                    {
                        if (accumulated + m_LargeMonthAngle < angleA)
                        {
                            accumulated += m_LargeMonthAngle;
                        }
                        else
                        {
                            Indx = m_SizedMonthIndx;
                        }
                    }
                    // Past the widened month, so the remaining small months are searched.
                    if (Indx < 0)
                    {
                        for (int i = m_SizedMonthIndx + 1; i < 12; i++)
                        {
                            if (accumulated + m_SmallMonthAngle < angleA)
                            {
                                accumulated += m_SmallMonthAngle;
                                continue;
                            }
                            else
                            {
                                Indx = i;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Without widening the months are an even 30 degrees each (360 / 12 in integer
                    // arithmetic).
                    Indx = (int)Math.Floor(angleA / (360 / 12));
                }

                //рисуем анимацию
                angleA = (Indx * m_SmallMonthAngle) + m_NewJanuaryStartAngle - 90 + ((Indx > m_SizedMonthIndx && m_SizedMonthIndx >= 0) ? m_LargeMonthAngle - m_SmallMonthAngle : 0);
                // Set before the clamp below. It is the month ShowDayText and MouseDown build
                // dates from.
                m_ActiveMonth = Indx + 1;

                // Both angles are shifted into positive range so the difference below measures the
                // cursor's distance into the month. In the example, angleA becomes 270 after it is
                // recomputed as the month's start, angleR becomes 270, and the difference is 0.
                if (angleR < 0)
                {
                    angleR += 360;
                }
                if (angleA < 0)
                {
                    angleA += 360;
                }

                // The position inside the month as a fraction of that month's width, using the
                // large angle only for the widened month. If the difference is negative, the next
                // line adds a full turn.
                float idayf = (float)(m_SizedMonthIndx + 1 == m_ActiveMonth ? (float)(angleR - angleA) / m_LargeMonthAngle : (float)(angleR - angleA) / m_SmallMonthAngle);
                if (idayf < 0)
                {
                    idayf = (float)(m_SizedMonthIndx + 1 == m_ActiveMonth ? (float)(angleR + 360 - angleA) / m_LargeMonthAngle : (float)(angleR + 360 - angleA) / m_SmallMonthAngle);
                }
                // Keeps the index a valid month for DaysInMonth.
                if (Indx < 0)
                {
                    Indx = 0;
                }
                if (Indx > 11)
                {
                    Indx = 11;
                }
                int days = DateTime.DaysInMonth(m_ActiveYear, Indx + 1);
                // Maps the fraction to a 1-based day. For example, 0.5 of a 30-day month gives
                // floor(15) + 1 = 16. The result is clamped to 1–days.
                int iday = (int)(Math.Floor(idayf * days)) + 1;

                if (iday > days)
                {
                    iday = days;
                }
                if (iday < 1)
                {
                    iday = 1;
                }

                // When the hovered month changes, the hover arc is redrawn on a fresh copy of the
                // under picture.
                if (Indx != m_MonthSelected) //если нужно перерисовать рамку
                {
                    // DayBox is hidden while it moves, so it never shows the old day at the new
                    // place.
                    DayBox.Visible = false;

                    // DispAngle is the month's middle angle. A point at ±100 on x with y =
                    // x·tan(angle) is normalised to radius m_RadiusDayNum × m_Size2. The sign of x
                    // is chosen from the half-plane, because tan alone cannot tell opposite
                    // directions apart.
                    float DispAngle = angleA + (m_SizedMonthIndx + 1 == m_ActiveMonth ? m_LargeMonthAngle : m_SmallMonthAngle) / 2;
                    float BigRadius = m_Size2 * m_RadiusDayNum;
                    float x = 100;
                    if (DispAngle > 90 && DispAngle < 270)
                    {
                        x = -100;
                    }
                    float y = (float)(x * Math.Tan(DispAngle * Math.PI / 180));
                    float r1 = (float)(Math.Sqrt(x * x + y * y));

                    int X1 = (int)Math.Round(x * BigRadius / r1, 0);
                    int Y1 = (int)Math.Round(y * BigRadius / r1, 0);

                    // DayBox is centred on that point in CBox coordinates.
                    DayBox.Left = X1 + m_CenterX - DayBox.Width / 2;
                    DayBox.Top = Y1 + m_CenterY - DayBox.Height / 2;

                    // Graphics.FromHwnd draws straight onto the visible CBox. m_Bitmap is composed
                    // first, so a later Paint shows the same hover arc.
                    Graphics toCBox = Graphics.FromHwnd(CBox.Handle);
                    Graphics g = System.Drawing.Graphics.FromImage(m_Bitmap);


                    // Restoring the under picture removes the previous hover arc before the new
                    // one is drawn.
                    g.DrawImage(m_UnderBitmap, 0, 0, m_UnderBitmap.Width, m_UnderBitmap.Height);

                    UpdateStatus(false);

                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    g.TranslateTransform(m_CenterX, m_CenterY);

                    // The hover arc sits slightly outside the ring (0.68 of the radius). It spans
                    // exactly the hovered month's angle from its start.
                    int BigRadius1 = (int)Math.Round(m_Size2 * (m_RadiusMainCircleCoef + m_HoverOffset), 0);
                    g.DrawArc(m_PenHover, -BigRadius1, -BigRadius1, BigRadius1 * 2, BigRadius1 * 2, angleA, (m_SizedMonthIndx + 1 == m_ActiveMonth ? m_LargeMonthAngle : m_SmallMonthAngle));

                    // Copies the composed bitmap to the screen in one step.
                    toCBox.DrawImageUnscaled(m_Bitmap, 0, 0, m_Bitmap.Width, m_Bitmap.Height);

                    g.Dispose();
                    toCBox.Dispose();
                }

                // The day mark and day popup are updated whenever the cursor angle changes.
                if (angleR != m_DayAngle)
                {
                    //рисуем засечку и сам результат
                    Point screenpoint = CBox.PointToScreen(new Point(0, 0));
                    // DrawReversible works in screen coordinates, so the ring centre is converted
                    // from CBox client coordinates.
                    int CenterAbsoluteX = screenpoint.X + m_CenterX;
                    int CenterAbsoluteY = screenpoint.Y + m_CenterY;

                    // The mark runs across the ring from radius R − Wid to R + Wid, where Wid is
                    // the ring's pen width.
                    float R = m_RadiusMainCircleCoef * m_Size2;
                    int Wid = (int)Math.Round(m_Size * m_WidthMainCircleCoef, 0);

                    int oldX, oldY;
                    DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0(angleR, R - Wid, out oldX, out oldY);

                    int newX, newY;
                    DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0(angleR, R + Wid, out newX, out newY);

                    // When the month is unchanged, the previous mark is passed to
                    // DrawReversible.DrawLine again before the new one. After a month change the
                    // whole bitmap was just copied onto CBox, so the old mark is not passed again.
                    if (Indx == m_MonthSelected)
                    {
                        DrawReversible.DrawLine(CenterAbsoluteX + m_DayX1, CenterAbsoluteY + m_DayY1, CenterAbsoluteX + m_DayX2, CenterAbsoluteY + m_DayY2, (int)Math.Round(m_Size * m_WidthDividerCoef, 0), Color.Red);
                    }

                    DrawReversible.DrawLine(CenterAbsoluteX + oldX, CenterAbsoluteY + oldY, CenterAbsoluteX + newX, CenterAbsoluteY + newY, (int)Math.Round(m_Size * m_WidthDividerCoef, 0), Color.Red);

                    // Stored so the next call can pass this mark again.
                    m_DayX1 = oldX;
                    m_DayY1 = oldY;
                    m_DayX2 = newX;
                    m_DayY2 = newY;
                    
                    // ShowDayText also sets m_ActiveDay, which is what makes a left click pick
                    // this day.
                    ShowDayText(iday.ToString());

                    // In period mode with only the first date chosen, the pie previews the range
                    // from that date to the cursor. With both dates chosen it shows the fixed
                    // range.
                    if (m_Type == ECalendarType.ctPeriod && m_Date1Selected) //интервал дат
                    {
                        // The previous angles are kept so an unchanged pie is not drawn twice.
                        float oldStart = m_StartSelectionArcAngle;
                        float oldStop = m_StopSelectionArcAngle;

                        if (!m_Date2Selected)
                        {
                            // If the first date is in an earlier year, the pie runs from the
                            // January start to the cursor. If it is in a later year, it runs from
                            // the cursor to the January start.
                            if (m_Date1.Year < m_ActiveYear)
                            {
                                m_StartSelectionArcAngle = m_NewJanuaryStartAngle - 90;
                                m_StopSelectionArcAngle = angleR;
                            }
                            else if (m_Date1.Year > m_ActiveYear)
                            {
                                m_StartSelectionArcAngle = angleR;
                                m_StopSelectionArcAngle = m_NewJanuaryStartAngle - 90;
                            }
                            else if (m_Date1.Month - 1 == Indx && m_Date1.Day == iday)
                            {
                                // The cursor is on the first date itself, so the pie has zero
                                // width.
                                m_StartSelectionArcAngle = angleR;
                                m_StopSelectionArcAngle = angleR;
                            }
                            else
                            {
                                // The first date's GDI+ angle is the January start, plus the
                                // widths of the months before it (using the large width once if
                                // the widened month is among them), plus the day fraction of its
                                // own month's width, minus 90 to turn "up"-based rotation into a
                                // GDI+ angle.
                                m_StartSelectionArcAngle = m_NewJanuaryStartAngle + (m_Date1.Month - 1 > m_SizedMonthIndx ? (m_Date1.Month - 2) * m_SmallMonthAngle + m_LargeMonthAngle : (m_Date1.Month - 1) * m_SmallMonthAngle);
                                m_StartSelectionArcAngle += (m_Date1.Month - 1 != m_SizedMonthIndx ? ((float)(m_Date1.Day - 1) / DateTime.DaysInMonth(m_Date1.Year, m_Date1.Month) * m_SmallMonthAngle) : ((float)(m_Date1.Day - 1) / DateTime.DaysInMonth(m_Date1.Year, m_Date1.Month) * m_LargeMonthAngle));
                                m_StartSelectionArcAngle -= 90;

                                m_StopSelectionArcAngle = angleR;
                                // If the first date is after the hovered day, start and stop are
                                // swapped in place by sum and difference.
                                if (m_Date1.Month > Indx + 1 || (m_Date1.Month == Indx + 1 && m_Date1.Day > iday))
                                {
                                    m_StartSelectionArcAngle += m_StopSelectionArcAngle;
                                    m_StopSelectionArcAngle = m_StartSelectionArcAngle - m_StopSelectionArcAngle;
                                    m_StartSelectionArcAngle -= m_StopSelectionArcAngle;
                                }

                                // Adding up to two full turns makes the stop angle no smaller than
                                // the start, so the sweep stays positive.
                                if (m_StartSelectionArcAngle > m_StopSelectionArcAngle)
                                {
                                    m_StopSelectionArcAngle += 360;
                                }
                                if (m_StartSelectionArcAngle > m_StopSelectionArcAngle)
                                {
                                    m_StopSelectionArcAngle += 360;
                                }
                            }
                        }
                        else
                        {
                            // Both ends come from the chosen dates, using the same month and day
                            // formula as above.
                            m_StartSelectionArcAngle = m_NewJanuaryStartAngle + (m_Date1.Month - 1 > m_SizedMonthIndx ? (m_Date1.Month - 2) * m_SmallMonthAngle + m_LargeMonthAngle : (m_Date1.Month - 1) * m_SmallMonthAngle);
                            m_StartSelectionArcAngle += (m_Date1.Month - 1 != m_SizedMonthIndx ? ((float)(m_Date1.Day - 1) / DateTime.DaysInMonth(m_Date1.Year, m_Date1.Month) * m_SmallMonthAngle) : ((float)(m_Date1.Day - 1) / DateTime.DaysInMonth(m_Date1.Year, m_Date1.Month) * m_LargeMonthAngle));
                            m_StartSelectionArcAngle -= 90;

                            m_StopSelectionArcAngle = m_NewJanuaryStartAngle + (m_Date2.Month - 1 > m_SizedMonthIndx ? (m_Date2.Month - 2) * m_SmallMonthAngle + m_LargeMonthAngle : (m_Date2.Month - 1) * m_SmallMonthAngle);
                            m_StopSelectionArcAngle += (m_Date2.Month - 1 != m_SizedMonthIndx ? ((float)(m_Date2.Day - 1) / DateTime.DaysInMonth(m_Date2.Year, m_Date2.Month) * m_SmallMonthAngle) : ((float)(m_Date2.Day - 1) / DateTime.DaysInMonth(m_Date2.Year, m_Date2.Month) * m_LargeMonthAngle));
                            m_StopSelectionArcAngle -= 90;

                            // If the active year lies outside the chosen years, the pie collapses
                            // to zero width at the January start.
                            if (m_ActiveYear < m_Date1.Year || m_ActiveYear > m_Date2.Year)
                            {
                                m_StartSelectionArcAngle = m_NewJanuaryStartAngle - 90;
                                m_StopSelectionArcAngle = m_NewJanuaryStartAngle - 90;
                            }
                            else
                            {
                                // For a range starting in an earlier year, the pie starts 1 degree
                                // after the January start. For one ending in a later year, it
                                // stops 1 degree before. After normalization this gives an almost
                                // full circle.
                                if (m_ActiveYear > m_Date1.Year)
                                {
                                    m_StartSelectionArcAngle = m_NewJanuaryStartAngle + 1 - 90;
                                }
                                if (m_ActiveYear < m_Date2.Year)
                                {
                                    m_StopSelectionArcAngle = m_NewJanuaryStartAngle - 1 - 90;
                                }
                            }
                        }

                        // Normalization: the stop angle is raised to at least the start, the start
                        // is raised if the gap exceeds a full turn, and both are shifted up if
                        // either is negative.
                        if (m_StopSelectionArcAngle < m_StartSelectionArcAngle)
                        {
                            m_StopSelectionArcAngle += 360;
                        }
                        if (m_StopSelectionArcAngle < m_StartSelectionArcAngle)
                        {
                            m_StopSelectionArcAngle += 360;
                        }
                        if (m_StartSelectionArcAngle + 360 < m_StopSelectionArcAngle)
                        {
                            m_StartSelectionArcAngle += 360;
                        }

                        if (m_StartSelectionArcAngle < 0 || m_StopSelectionArcAngle < 0)
                        {
                            m_StartSelectionArcAngle += 360;
                            m_StopSelectionArcAngle += 360;
                        }

                        // The pie is drawn only when its angles or the month changed.
                        if (oldStart != m_StartSelectionArcAngle || oldStop != m_StopSelectionArcAngle || Indx != m_MonthSelected) //если нужно перерисовать отрезок
                        {
                            int SRadius = (int)Math.Round((m_Size2 * m_RadiusSelectedSector), 0);

                            // As with the day mark, the old pie is passed to DrawReversible again
                            // only when the month is unchanged and an earlier pie exists (start
                            // above the −1000 sentinel).
                            if (Indx == m_MonthSelected && oldStart > -1000)
                            {
                                DrawReversible.DrawPie(new RectangleF(CenterAbsoluteX - SRadius, CenterAbsoluteY - SRadius, 2 * SRadius, 2 * SRadius), oldStart, oldStop - oldStart, m_ColorSelectedSector);
                            }

                            DrawReversible.DrawPie(new RectangleF(CenterAbsoluteX - SRadius, CenterAbsoluteY - SRadius, 2 * SRadius, 2 * SRadius), m_StartSelectionArcAngle, m_StopSelectionArcAngle - m_StartSelectionArcAngle, m_ColorSelectedSector);
                        }
                    }
                }

                // Stored for the comparisons on the next mouse move.
                m_MonthSelected = Indx;
                m_DaySelected = iday;
                m_MonthStartAngle = angleA;
                m_DayAngle = angleR;
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// Очищает бэк, когда курсор уходит с календаря.
        /// </summary>
        private void ClearHover()
        {
            // Restores the screen to the under picture plus status when the cursor leaves the
            // ring, and resets the hover sentinels.
            if (this.ParentForm == null)
            {
                return;
            }
            if (!this.ParentForm.Visible && !this.ParentForm.Focused && !this.Visible && !this.Focused)
            {
                return;
            }
            try
            {
                // Runs only when something is hovered, so repeated leave events do no drawing.
                if (m_MonthSelected > -1000)
                {
                    DayBox.Visible = false;
                    Graphics toCBox = Graphics.FromHwnd(CBox.Handle);
                    Graphics toBitMap = Graphics.FromImage(m_Bitmap);

                    // Removes the hover arc from m_Bitmap and rewrites the status text into it.
                    toBitMap.DrawImageUnscaled(m_UnderBitmap, 0, 0, m_UnderBitmap.Width, m_UnderBitmap.Height);

                    UpdateStatus(false);

                    toCBox.DrawImageUnscaled(m_Bitmap, 0, 0, m_Bitmap.Width, m_Bitmap.Height);

                    // Resetting m_ActiveDay to 0 stops a later left click from picking a stale
                    // day.
                    m_MonthSelected = -1000;
                    m_DaySelected = -1000;
                    m_MonthStartAngle = -1000;
                    m_DayAngle = -1000;
                    m_ActiveDay = 0;

                    toBitMap.Dispose();
                    toCBox.Dispose();
                }
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        #endregion Подсветка при наведении курсора на квартал, или назад

        #endregion Отрисовка

        #region Обработчики событий

        /// <summary>
        /// Обработка нажатия кнопки мыши на календаре.
        /// </summary>
        private void CBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A left click picks a date, picks today, or changes the year. A right click toggles
            // the month widening.
            if (e.Button == MouseButtons.Left)
            {
                try
                {
                    // A day is under the cursor, as set by the last ShowDayText call.
                    if (m_ActiveDay > 0)
                    {
                        DateTime Date = new DateTime(m_ActiveYear, m_ActiveMonth, m_ActiveDay);

                        // Selection cycle in period mode: first click sets date 1, second sets
                        // date 2, third starts over with date 1. In single mode every click
                        // replaces date 1 and clears date 2.
                        if (!m_Date1Selected || (m_Type == ECalendarType.ctSingle))
                        {
                            m_Date1 = Date;
                            m_Date1Selected = true;
                            m_Date2Selected = false;
                        }
                        else if (!m_Date2Selected)
                        {
                            m_Date2 = Date;
                            m_Date2Selected = true;

                        }
                        else
                        {
                            m_Date1Selected = true;
                            m_Date1 = Date;
                            m_Date2Selected = false;
                        }

                        // Keeps m_Date1 <= m_Date2. For example, picking the 20th and then the 5th
                        // leaves the 5th as the first date.
                        if (m_Date2Selected && m_Date2.CompareTo(m_Date1) < 0) //неправильный промежуток
                        {
                            DateTime t = m_Date1;
                            m_Date1 = m_Date2;
                            m_Date2 = t;
                        }

                        // OnSelectedPeriod fires when both dates exist and it has subscribers.
                        // Otherwise OnSelectedFirstDate fires with date 1, including when a period
                        // exists but only the first-date event is subscribed.
                        if (m_Date2Selected && null != OnSelectedPeriod)
                        {
                            OnSelectedPeriod(this, m_Date1, m_Date2);
                        }
                        else if (null != OnSelectedFirstDate)
                        {
                            OnSelectedFirstDate(this, m_Date1);
                        }

                        UpdateStatus(true);
                    }
                    else if (CheckTodayClick(e.X, e.Y)) //если не на календарной дате, то заодно проверяем клик на сегодняшней дате
                    {
                        // A click on the today box follows the same cycle with DateTime.Today.
                        if (m_Type == ECalendarType.ctSingle)
                        {
                            m_Date1 = DateTime.Today;
                            m_Date1Selected = true;
                            m_Date2Selected = false;
                        }
                        else if (m_Type == ECalendarType.ctPeriod)
                        {
                            if (!m_Date1Selected)
                            {
                                m_Date1 = DateTime.Today;
                                m_Date1Selected = true;
                                m_Date2Selected = false;
                            }
                            else if (!m_Date2Selected)
                            {
                                m_Date2 = DateTime.Today;
                                m_Date2Selected = true;

                            }
                            else
                            {
                                m_Date1Selected = true;
                                m_Date1 = DateTime.Today;
                                m_Date2Selected = false;
                            }
                        }

                        if (m_Date2Selected && m_Date2.CompareTo(m_Date1) < 0) //неправильный промежуток
                        {
                            DateTime t = m_Date1;
                            m_Date1 = m_Date2;
                            m_Date2 = t;
                        }

                        if (m_Date2Selected && null != OnSelectedPeriod)
                        {
                            OnSelectedPeriod(this, m_Date1, m_Date2);
                        }
                        else if (null != OnSelectedFirstDate)
                        {
                            OnSelectedFirstDate(this, m_Date1);
                        }

                        UpdateStatus(true);
                    }
                    else //если не нужно не на календарной, ни на сегодняшней дате, то проверяем попадание не в числа года
                    {
                        // Neither a day nor today was hit, so the year arrows are tested: −1 means
                        // the previous year, 1 the next one.
                        int YearChanging = CheckCoordsForYearChanging(e.X, e.Y);
                        if (YearChanging == -1)
                        {
                            ChangeYear(m_ActiveYear - 1);
                        }
                        else if (YearChanging == 1)
                        {
                            ChangeYear(m_ActiveYear + 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnCatchError(ex);
                }
            }
            else if (e.Button == MouseButtons.Right)    //расширение, расширено
            {
                try
                {
                    // The old values are kept so a redraw happens only when the widening actually
                    // changed.
                    int OldSize = m_SizedMonthValue;
                    int OldIndx = m_SizedMonthIndx;
                    if (m_MonthSelected >= 0)
                    {
                        // Right-clicking the widened month collapses it if it is already at
                        // maximum width, and otherwise widens it to maximum. Right-clicking any
                        // other month makes that month the widened one at maximum width.
                        if (m_ActiveMonth == m_SizedMonthIndx + 1)
                        {
                            if (m_SizedMonthValue == m_SizingMonthMaxValue)
                            {
                                m_SizedMonthIndx = -1;
                                m_SizedMonthValue = 0;
                            }
                            else
                            {
                                m_SizedMonthValue = m_SizingMonthMaxValue;
                            }
                        }
                        else
                        {
                            m_SizedMonthIndx = m_MonthSelected;
                            m_SizedMonthValue = m_SizingMonthMaxValue;
                        }
                    }
                    // The geometry changed, so the hover is cleared, the picture is rebuilt, and
                    // the move handler is replayed. The replay recomputes the hover at the cursor
                    // and restores m_Bitmap.
                    if (OldSize != m_SizedMonthValue || OldIndx != m_SizedMonthIndx)
                    {
                        ClearHover();
                        RedrawSelf();
                        CBox_MouseMove(sender, e);
                    }
                }
                catch (Exception ex)
                {
                    OnCatchError(ex);
                }
            }
        }

        /// <summary>
        /// Обработчик прокрутки колесика.
        /// </summary>
        private void lanvariaCalendarCtrl_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The wheel resizes the hovered month while over the ring, and changes the year while
            // over the year box.
            try
            {
                int OldSize = m_SizedMonthValue;
                int OldIndx = m_SizedMonthIndx;
                if (m_MonthSelected >= 0)
                {
                    // Steps the widening of the hovered month when it is the widened one or
                    // nothing is widened. For example, with max 1, one notch up on April sets
                    // index 3 and value 1, while a notch down at value 1 removes the widening.
                    if (m_ActiveMonth == m_SizedMonthIndx + 1 || m_SizedMonthValue == 0)
                    {
                        if (e.Delta > 0)
                        {
                            m_SizedMonthValue += 1;
                        }
                        else
                        {
                            m_SizedMonthValue -= 1;
                        }
                        if (m_SizedMonthValue > m_SizingMonthMaxValue)
                        {
                            m_SizedMonthValue = m_SizingMonthMaxValue;
                        }
                        if (m_SizedMonthValue <= 0)
                        {
                            m_SizedMonthValue = 0;
                            m_SizedMonthIndx = -1;
                        }
                        else
                        {
                            m_SizedMonthIndx = m_ActiveMonth - 1;
                        }
                    }
                    else
                    {
                        // Scrolling over a month other than the widened one drops the widening.
                        // With a maximum of 1, a notch up then widens the hovered month instead.
                        m_SizedMonthValue = 0;
                        m_SizedMonthIndx = -1;
                        if (e.Delta > 0 && m_SizingMonthMaxValue == 1)
                        {
                            m_SizedMonthIndx = m_ActiveMonth - 1;
                            m_SizedMonthValue = 1;
                        }
                    }
                    if (OldSize != m_SizedMonthValue || OldIndx != m_SizedMonthIndx)
                    {
                        ClearHover();
                        RedrawSelf();
                        CBox_MouseMove(sender, e);
                    }
                }
                else
                {
                    // The coordinates are made centre-relative and tested against the whole year
                    // box, arrows included, with strict bounds.
                    float X = e.X - m_CenterX;
                    float Y = e.Y - m_CenterY;
                    float H = m_YearBoxRect.Height;
                    float W = m_YearBoxRect.Width;
                    float T = m_YearBoxRect.Top;
                    float L = m_YearBoxRect.Left;

                    if (X > L && X < L + W && Y > T && Y < T + H)
                    {
                        if (e.Delta > 0)
                        {
                            ChangeYear(m_ActiveYear + 1);
                        }
                        else if (e.Delta < 0)
                        {
                            ChangeYear(m_ActiveYear - 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// Обработка перемещения мыши над календарем.
        /// </summary>
        private void CBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Centre-relative coordinates shared by the ring test and UpdateHover.
                int X = e.X - m_CenterX;
                int Y = e.Y - m_CenterY;

                float radius = (m_RadiusMainCircleCoef + m_HoverOffset) * m_Size2;

                float inRadius = radius - m_HoverWidthCoef * m_Size2;
                float outRadius = radius + m_HoverWidthCoef * m_Size2;

                // Compares squared distances with the hover band. In the 280.16 example that band
                // runs from about 57 to 133 px from the centre.
                if (((X * X + Y * Y) < (inRadius * inRadius)) || ((X * X + Y * Y) > (outRadius * outRadius))) //если не на кольце
                {
                    ClearHover();
                }
                else
                {
                    UpdateHover(X, Y);
                }

                // Arrow highlighting is redrawn only when the hovered arrow (−1, 0 or 1) differs
                // from m_HoveredYearIndx, so repeated moves do not repaint.
                int YearChanging = CheckCoordsForYearChanging(e.X, e.Y);
                if (YearChanging != 0)
                {
                    if (m_HoveredYearIndx != YearChanging)
                    {
                        DrawHoverYearChange(YearChanging);
                    }
                }
                else if (m_HoveredYearIndx != YearChanging)
                {
                    DrawHoverYearChange(YearChanging);
                }

                // The year number highlight is also drawn only on a change of state. The number
                // area includes the two arrows.
                if (CheckCoordsForHoveringYearNumber(e.X, e.Y))
                {
                    if (!m_HoveredYear)
                    {
                        DrawHoverYearNumber(true);
                    }
                }
                else
                {
                    if (m_HoveredYear)
                    {
                        DrawHoverYearNumber(false);
                    }
                }

            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        private void CBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        /// <summary>
        /// DayBox sits over CBox, so its mouse events are converted through screen coordinates into
        /// CBox coordinates and forwarded. The ring and hover logic then behaves as if the cursor
        /// were on CBox.
        /// </summary>
        private void DayBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int X = e.X;
            int Y = e.Y;
            Point newp = DayBox.PointToScreen(new Point(X, Y));
            newp = CBox.PointToClient(newp);
            CBox_MouseUp(sender, new MouseEventArgs(e.Button, e.Clicks, newp.X, newp.Y, e.Delta));
        }

        private void DayBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int X = e.X;
            int Y = e.Y;
            Point newp = DayBox.PointToScreen(new Point(X, Y));
            newp = CBox.PointToClient(newp);
            CBox_MouseDown(sender, new MouseEventArgs(e.Button, e.Clicks, newp.X, newp.Y, e.Delta));
        }

        private void DayBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int X = e.X;
            int Y = e.Y;
            Point newp = DayBox.PointToScreen(new Point(X, Y));
            newp = CBox.PointToClient(newp);
            CBox_MouseMove(sender, new MouseEventArgs(e.Button, e.Clicks, newp.X, newp.Y, e.Delta));
        }
        private void DayBox_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int X = e.X;
            int Y = e.Y;
            Point newp = DayBox.PointToScreen(new Point(X, Y));
            // The wheel handler works in the user control's own client coordinates, so the point
            // is converted relative to this control rather than CBox.
            newp = this.PointToClient(newp);
            lanvariaCalendarCtrl_MouseWheel(sender, new MouseEventArgs(e.Button, e.Clicks, newp.X, newp.Y, e.Delta));
        }

        /// <summary>
        /// Изменение размеров пикчербокса.
        /// </summary>
        private void CBox_Resize(object sender, System.EventArgs e)
        {
            try
            {
                // Tiny sizes (10 px or less) are ignored. The GDI objects are rebuilt for the new
                // size, and DayBox is hidden because its old position no longer matches.
                if (CBox.Width > 10 && CBox.Height > 10)
                {
                    DisposeGDI();
                    CreateGDI();

                    DayBox.Visible = false;
                    RedrawFullSelf();
                }
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }


        /// <summary>
        /// Загрузка.
        /// </summary>
        private void lanvariaCalendarCtrl_Load(object sender, System.EventArgs e)
        {
            //и не обрабатывается, т.к. при свойствах - видимость: спрятать, загрузка происходит. при запуске GF_MAIN - грузиться, а видимость сокрывается после отображения.
        }

        #endregion Обработчики событий

        #region Доп окно с текстом текущего дня на календарной клетке

        /// <summary>
        /// Отображение дополнительного целого окна с текстом в текущей календарной клетке.
        /// </summary>
        /// <remarks>Обязательно при смене поля в календарной клетке нужно уничтожать старый окошко, поэтому просто при любой отрисовке дополнительного окна, будет в начале сокрытие старого окна дополнительного окна</remarks>
        private void ShowDayText(string DayText)
        {
            // Redraws the DayBox popup for the given day of m_ActiveYear/m_ActiveMonth and records
            // that day in m_ActiveDay.
            try
            {
                // Hidden first so the old text is not visible while the bitmap is rebuilt.
                DayBox.Visible = false;
                Graphics toCBox = Graphics.FromHwnd(DayBox.Handle);
                Graphics toDayBox = Graphics.FromImage(m_DayBitmap);

                // White under the translucent hover brush gives the popup an opaque tinted
                // background.
                toDayBox.Clear(Color.White);
                toDayBox.FillRectangle(Brushes.White, DayBox.ClientRectangle);
                toDayBox.FillRectangle(m_BrushHover, DayBox.ClientRectangle);

                if (DayText.Length > 0)
                {
                    toDayBox.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                    // The text is always a number produced by UpdateHover. Parsing it back sets
                    // the day that a left click will select.
                    m_ActiveDay = int.Parse(DayText);
                    Brush b = m_BrushColorText;
                    DateTime date = new DateTime(m_ActiveYear, m_ActiveMonth, m_ActiveDay);

                    // Today's day is drawn in the today colour.
                    if (DateTime.Now.Date.CompareTo(date) == 0)
                    {
                        b = new SolidBrush(m_ColorTodayArc);
                    }

                    // The top 45 % holds the day number and the bottom half holds the short
                    // weekday name.
                    RectangleF r = new RectangleF(DayBox.ClientRectangle.Left, DayBox.ClientRectangle.Top, DayBox.ClientRectangle.Width, DayBox.ClientRectangle.Height * 0.45f);
                    toDayBox.DrawString(DayText, m_FontMiddle, b, r, m_sf);

                    r = new RectangleF(DayBox.ClientRectangle.Left, DayBox.ClientRectangle.Top + DayBox.ClientRectangle.Height / 2, DayBox.ClientRectangle.Width, DayBox.ClientRectangle.Height * 0.55f);
                    toDayBox.DrawString(GetWeekDayNameShort((int)date.DayOfWeek), m_FontMiddle, b, r, m_sf);
                }
                else
                {
                    m_ActiveDay = 0;
                }
                // The popup is painted directly, and m_DayBitmap stays available for DayBox_Paint.
                toCBox.DrawImageUnscaled(m_DayBitmap, DayBox.ClientRectangle);
                // An empty text leaves the popup hidden and m_ActiveDay at 0.
                if (DayText.Length > 0)
                {
                    DayBox.Visible = true;
                }
                toDayBox.Dispose();
                toCBox.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// Рисование.
        /// </summary>
        private void DayBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                // Repaints the popup from its stored bitmap whenever Windows invalidates DayBox.
                e.Graphics.DrawImageUnscaled(m_DayBitmap, DayBox.ClientRectangle);
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        #endregion Доп окно с текстом текущего дня на календарной клетке

        #region Крестик

        /// <summary>
        /// Нажатие на крестик.
        /// </summary>
        private void CrossBox_Click(object sender, System.EventArgs e)
        {
            // Raises OnCloseCrossClicked only when it has subscribers.
            if (null != OnCloseCrossClicked)
            {
                OnCloseCrossClicked(this);
            }
        }

        /// <summary>
        /// Отрисовка крестика.
        /// </summary>
        private void CrossBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                // The half size is an integer, 9 / 2 = 4, so each stroke spans 8 px around the box
                // centre.
                int CloseCrossRadius = m_CloseCrossSize / 2;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // OverCross, set by the mouse move and leave handlers, selects the tinted
                // background with a frame instead of plain white.
                if (!OverCross)
                {
                    e.Graphics.FillRectangle(Brushes.White, CrossBox.ClientRectangle);
                }
                else
                {
                    Pen framepen = new Pen(m_BrushLighterText, 1);
                    e.Graphics.FillRectangle(m_BrushHover, CrossBox.ClientRectangle);
                    e.Graphics.ScaleTransform(0.95f, 0.95f);
                    e.Graphics.DrawRectangle(framepen, CrossBox.ClientRectangle);
                    e.Graphics.ResetTransform();
                    framepen.Dispose();
                }
                e.Graphics.TranslateTransform(CrossBox.ClientRectangle.Width / 2, CrossBox.ClientRectangle.Height / 2);
                
                // A clone of the divider pen at 1.5 px keeps the round caps and the default
                // colour.
                Pen pen = (Pen)m_PenThickDefaultColor.Clone(); ;
                pen.Width = 1.5f;
                e.Graphics.DrawLine(pen, -CloseCrossRadius, -CloseCrossRadius, CloseCrossRadius, CloseCrossRadius);
                e.Graphics.DrawLine(pen, CloseCrossRadius, -CloseCrossRadius, -CloseCrossRadius, CloseCrossRadius);
                pen.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }
        private void CrossBox_MouseHover(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Every move over the box sets the flag and repaints. Leaving clears it, so the highlight
        /// follows the cursor.
        /// </summary>
        private void CrossBox_MouseMove(object sender, MouseEventArgs e)
        {
            OverCross = true;
            CrossBox.Refresh();
        }
        private bool OverCross = false;
        private void CrossBox_MouseLeave(object sender, EventArgs e)
        {
            OverCross = false;
            CrossBox.Refresh();
        }

        #endregion Крестик

        #region Смена года, по координатам не попадающая на основные элементы

        /// <summary>
        /// Действия при смене года - перерисовка и ди.
        /// </summary>
        private void ChangeYear(int newyear)
        {
            // Does nothing while YearEnable is false.
            if (m_YearEnable)
            {
                try
                {
                    // After the full redraw, both hover states are reapplied. The copy of m_Bitmap
                    // onto CBox replaced the highlighted arrow and year number that had been drawn
                    // straight onto the screen.
                    m_ActiveYear = newyear;
                    RedrawFullSelf();
                    CBox.Refresh();
                    DrawHoverYearChange(m_HoveredYearIndx);
                    DrawHoverYearNumber(m_HoveredYear);
                }
                catch (Exception ex)
                {
                    OnCatchError(ex);
                }
            }
        }

        /// <summary>
        /// Проверка, лежит ли точка ниже прямой.
        /// </summary>
        private bool PointIsLowerThanLine(float X, float Y, float x1, float y1, float x2, float y2)
        {
            // Compares Y with the line's Y at X, where Y grows downward. A true result means the
            // point is on or above the line on screen. A vertical line (x1 == x2) always gives
            // false.
            try
            {
                float k = 0;
                if (x2 - x1 != 0)
                {
                    k = (y2 - y1) / (x2 - x1);
                }
                else
                {
                    k = 100000000;//1e8
                    return false;
                }
                float b = y1 - (k * x1);
                // Example: for the line from (−31, 25) to (−21, 30), k = 0.5 and b = 40.5, so at X
                // = −23 the line's Y is 29. A point with Y = 25 passes.
                if ((k * X + b) >= Y)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
            return false;
        }

        /// <summary>
        /// Проверка, лежит ли точка выше прямой.
        /// </summary>
        private bool PointIsHigherThanLine(float X, float Y, float x1, float y1, float x2, float y2)
        {
            // Mirror of the previous test. It is true when Y is at least the line's Y at X, which
            // on screen means on or below the line.
            try
            {
                float k = 0;
                if (x2 - x1 != 0)
                {
                    k = (y2 - y1) / (x2 - x1);
                }
                else
                {
                    k = 100000000;//1e8
                    return false;
                }
                float b = y1 - (k * x1);
                if ((k * X + b) <= Y)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
            return false;
        }

        /// <summary>
        /// Проверяет, является ли клик по координатам за пределами текущего года кликом по сегодняшней дате.
        /// </summary>
        private bool CheckTodayClick(float X, float Y)
        {
            // Converts a CBox point to centre-relative coordinates and tests it against
            // m_TodayBoxRect. Points below the centre are rejected first, since the today box sits
            // above the year box.
            try
            {
                if (Y > m_CenterY)
                {
                    return false;
                }

                float SelfX = X - m_CenterX;
                float SelfY = Y - m_CenterY;
                if (m_TodayBoxRect.Contains(new Point((int)SelfX, (int)SelfY)))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
            return false;
        }

        /// <summary>
        /// Проверяет, лежит ли координата в трекугольничке для перемены года.
        /// </summary>
        private int CheckCoordsForYearChanging(float X, float Y)
        {
            // Returns −1 inside the left arrow triangle, 1 inside the right one, and 0 elsewhere.
            // The row is tested first, then the square at each end, then the two edges of the
            // triangle.
            try
            {
                float x = X - m_CenterX;
                float y = Y - m_CenterY;
                float h = m_YearBoxRect.Height;
                float w = m_YearBoxRect.Width;
                float t = m_YearBoxRect.Top;
                float l = m_YearBoxRect.Left;

                if (y >= t && y <= (t + h))
                {
                    if (x >= l && x <= (l + h))
                    {
                        // Example with the year box (−31, 20, 62, 10): the left triangle is (−31,
                        // 25), (−21, 20), (−21, 30). The point (−23, 25) lies below the upper edge
                        // (line Y 21) and above the lower edge (line Y 29), so the result is −1.
                        if (PointIsHigherThanLine(x, y, l + h, t, l, t + (h / 2.0f))
                            &&
                        PointIsLowerThanLine(x, y, l, t + (h / 2.0f), l + h, t + h))
                        {
                            return -1;
                        }
                    }
                    else if (x >= (l + w - h) && x <= (l + w))
                    {
                        if (PointIsHigherThanLine(x, y, l + w - h, t, l + w, t + (h / 2.0f))
                            &&
                        PointIsLowerThanLine(x, y, l + w, t + (h / 2.0f), l + w - h, t + h))
                        {
                            return 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
            return 0;
        }

        /// <summary>
        /// Подсветка стороны, куда наводим.
        /// </summary>
        private int m_HoveredYearIndx = 0;
        /// <summary>
        /// Paints year arrows directly on CBox. The previously highlighted arrow
        /// (m_HoveredYearIndx) goes back to the lighter brush, and arrow k is filled in full
        /// colour. Each triangle's square is painted white first so the old fill is covered.
        /// </summary>
        private void DrawHoverYearChange(int k)
        {
            try
            {
                Graphics g = Graphics.FromHwnd(CBox.Handle);
                g.TranslateTransform(m_CenterX, m_CenterY);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;


                Point[] pnts = new Point[3];

                if (m_HoveredYearIndx == -1)
                {
                    pnts[0] = new Point(m_YearBoxRect.Left, m_YearBoxRect.Top + m_YearBoxRect.Height / 2);
                    pnts[1] = new Point(m_YearBoxRect.Left + m_YearBoxRect.Height, m_YearBoxRect.Top);
                    pnts[2] = new Point(m_YearBoxRect.Left + m_YearBoxRect.Height, m_YearBoxRect.Top + m_YearBoxRect.Height);

                    g.FillRectangle(Brushes.White, m_YearBoxRect.Left, m_YearBoxRect.Top, m_YearBoxRect.Height, m_YearBoxRect.Height);
                    g.FillPolygon(m_BrushLighterText, pnts, FillMode.Alternate);
                }
                else if (m_HoveredYearIndx == 1)
                {
                    pnts[0] = new Point(m_YearBoxRect.Right, m_YearBoxRect.Top + m_YearBoxRect.Height / 2);
                    pnts[1] = new Point(m_YearBoxRect.Right - m_YearBoxRect.Height, m_YearBoxRect.Top);
                    pnts[2] = new Point(m_YearBoxRect.Right - m_YearBoxRect.Height, m_YearBoxRect.Top + m_YearBoxRect.Height);

                    g.FillRectangle(Brushes.White, m_YearBoxRect.Left + m_YearBoxRect.Width - m_YearBoxRect.Height, m_YearBoxRect.Top, m_YearBoxRect.Height, m_YearBoxRect.Height);
                    g.FillPolygon(m_BrushLighterText, pnts, FillMode.Alternate);
                }

                // The field is reset before the new arrow is drawn and set to k at the end. It
                // always reflects what is on screen.
                m_HoveredYearIndx = 0;

                if (k == -1)
                {
                    pnts[0] = new Point(m_YearBoxRect.Left, m_YearBoxRect.Top + m_YearBoxRect.Height / 2);
                    pnts[1] = new Point(m_YearBoxRect.Left + m_YearBoxRect.Height, m_YearBoxRect.Top);
                    pnts[2] = new Point(m_YearBoxRect.Left + m_YearBoxRect.Height, m_YearBoxRect.Top + m_YearBoxRect.Height);

                    g.FillRectangle(Brushes.White, m_YearBoxRect.Left, m_YearBoxRect.Top, m_YearBoxRect.Height, m_YearBoxRect.Height);
                    g.FillPolygon(m_BrushColorText, pnts, FillMode.Alternate);
                }
                else if (k == 1)
                {
                    pnts[0] = new Point(m_YearBoxRect.Right, m_YearBoxRect.Top + m_YearBoxRect.Height / 2);
                    pnts[1] = new Point(m_YearBoxRect.Right - m_YearBoxRect.Height, m_YearBoxRect.Top);
                    pnts[2] = new Point(m_YearBoxRect.Right - m_YearBoxRect.Height, m_YearBoxRect.Top + m_YearBoxRect.Height);

                    g.FillRectangle(Brushes.White, m_YearBoxRect.Left + m_YearBoxRect.Width - m_YearBoxRect.Height, m_YearBoxRect.Top, m_YearBoxRect.Height, m_YearBoxRect.Height);
                    g.FillPolygon(m_BrushColorText, pnts, FillMode.Alternate);
                }

                m_HoveredYearIndx = k;

                g.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        /// <summary>
        /// Проверяет, принадлежит ли координата к числу года.
        /// </summary>
        private bool CheckCoordsForHoveringYearNumber(float X, float Y)
        {
            try
            {
                float x = X - m_CenterX;
                float y = Y - m_CenterY;
                float h = m_YearBoxRect.Height;
                float w = m_YearBoxRect.Width;
                float t = m_YearBoxRect.Top;
                float l = m_YearBoxRect.Left;

                // Inside the strip between the two arrows, or on an arrow itself, this counts as
                // hovering the year.
                if (x > l + h && x < (l + w - h) && y > t && y < (t + h))
                {
                    return true;
                }
                else if (CheckCoordsForYearChanging(X, Y) != 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
            return false;
        }

        /// <summary>
        /// Подсветка года, по наведению на номер года.
        /// </summary>
        private bool m_HoveredYear = false;
        private void DrawHoverYearNumber(bool ToDrawAndNotToClear)
        {
            try
            {
                Graphics g = Graphics.FromHwnd(CBox.Handle);
                g.TranslateTransform(m_CenterX, m_CenterY);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                float h = m_YearBoxRect.Height;
                float w = m_YearBoxRect.Width;
                float t = m_YearBoxRect.Top;
                float l = m_YearBoxRect.Left;

                // The highlight is a tinted rectangle with a thin frame between the arrows.
                // Clearing paints a slightly larger white area, from 4 px above to 4 px below, so
                // the frame drawn from t − 1 with height h + 3 is covered. Either way the year
                // number is drawn again on top.
                if (ToDrawAndNotToClear)
                {
                    Pen p = new Pen(m_BrushLighterText, 1);
                    g.FillRectangle(m_BrushHover, l + h + 2, t - 1, w - 2 * h - 4, h + 2);
                    g.DrawRectangle(p, l + h + 2, t - 1, w - 2 * h - 4, h + 3);
                    p.Dispose();

                    m_HoveredYear = true;
                }
                else
                {
                    g.FillRectangle(Brushes.White, l + h, t - 4, w - 2 * h, h + 8);
                    m_HoveredYear = false;
                }

                g.DrawString(m_ActiveYear.ToString(), m_FontMiddle, m_BrushColorText, m_YearBoxRect, m_sf);

                g.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        #endregion Смена года, по координатам не попадающая на основные элементы

        #region Обновление текстовых подписей в статусбаре

        /// <summary>
        /// Обновление текстов в статусбаре, когда выбрали дату.
        /// </summary>
        /// <param name="PutIntoControl">Выводить ли результат в контрол, а не в память</param>
        private void UpdateStatus(bool PutIntoControl)
        {
            try
            {

                // With no status strip there is nothing to draw.
                if (m_StatusHeight == 0)
                {
                    return;
                }
                Graphics g = Graphics.FromHwnd(CBox.Handle);
                Graphics mb = Graphics.FromImage(m_Bitmap);

                // Restores the strip background from the under picture into m_Bitmap, which wipes
                // the previous text.
                mb.DrawImage(m_UnderBitmap, new Rectangle(0, m_Height - m_StatusHeight, m_Width, m_StatusHeight),
                                0, m_Height - m_StatusHeight, m_Width, m_StatusHeight, System.Drawing.GraphicsUnit.Pixel);

                mb.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                string res = "";
                if (m_Date1Selected)
                {
                    if (m_Type == ECalendarType.ctPeriod)
                    {
                        // The period pattern from Lang.Get receives date 1 and, once it is chosen,
                        // date 2 in dd.MM.yyyy form. Until then the second slot is an empty
                        // string.
                        string pattern = Lang.Get("cli.controls.calendar.periodformat", "с {0} по {1}");
                        string tempDate2 = "";
                        if (m_Date2Selected)
                        {
                            tempDate2 = m_Date2.ToString("dd.MM.yyyy");
                        }
                        res = String.Format(pattern, m_Date1.ToString("dd.MM.yyyy"), tempDate2);
                    }
                    else
                    {
                        res = m_Date1.ToString("dd.MM.yyyy");
                    }
                }
                if (res.Length > 0)
                {
                    // The text is centred vertically in the strip. For example, with height 280,
                    // strip 24 and a 9.53 px font, the top is at 280 − 16.76 = 263.24.
                    RectangleF r = new RectangleF(4, m_Height - (m_StatusHeight + m_FontMiddle2.Size) / 2, m_Width, m_FontMiddle2.Size);
                    mb.DrawString(res, m_FontMiddle2, m_BrushColorText, r, m_sfLeft);
                }

                // true also copies just the strip from m_Bitmap to the screen. Callers that
                // refresh CBox themselves pass false.
                if (PutIntoControl)
                {
                    g.DrawImage(m_Bitmap, new Rectangle(0, m_Height - m_StatusHeight, m_Width, m_StatusHeight),
                        0, m_Height - m_StatusHeight, m_Width, m_StatusHeight, System.Drawing.GraphicsUnit.Pixel);
                }

                g.Dispose();
                mb.Dispose();
            }
            catch (Exception ex)
            {
                OnCatchError(ex);
            }
        }

        #endregion Обновление текстовых подписей в статусбаре

        #region Доп функции

        /// <summary>
        /// Resets selection, widening and all hover sentinels to their starting values without
        /// redrawing.
        /// </summary>
        private void InitVariables()
        {
            m_Date1Selected = false;
            m_Date2Selected = false;

            m_ActiveYear = DateTime.Now.Year;
            m_ActiveMonth = 0;
            m_ActiveDay = 0;

            m_SizedMonthIndx = -1;
            m_SizedMonthValue = 0;

            m_MonthSelected = -1000;
            m_DaySelected = -1000;
            m_MonthStartAngle = -1000;
            m_DayAngle = -1000;
            m_DayX1 = -1000;
            m_DayY1 = -1000;
            m_DayX2 = -1000;
            m_DayY2 = -1000;

            m_StartSelectionArcAngle = -1000;
            m_StopSelectionArcAngle = -1000;

            m_StartLargeMonthAngle = -1000;
            m_StopLargeMonthAngle = -1000;

            m_NewJanuaryStartAngle = -1000;

            m_HoveredYearIndx = 0;

            DayBox.Visible = false;
        }

        /// <summary>
        /// перезапуск календаря.
        /// </summary>
        public void Restart() //public
        {
            // Restart clears the selected dates as well as the view, then repaints. Repaint below
            // keeps the dates.
            InitVariables();

            RedrawFullSelf();
        }

        private Calendar m_Calendar;

        /// <summary>
        /// Вывод катча.
        /// </summary>
        private void OnCatchError(Exception ex)
        {
            // Every caught exception in this class is passed to the application log instead of
            // being rethrown.
            galriTra.ClientStatic.Log(ex);
        }

        private void lanvariaCalendarCtrl_MouseLeave(object sender, System.EventArgs e)
        {
            ClearHover();
        }

        private void lanvariaCalendarCtrl_VisibleChanged(object sender, EventArgs e)
        {
            // Redraws on becoming visible, so a control that was hidden during a resize or a
            // property change still shows current content.
            if (this.Visible)
            {
                RedrawFullSelf();
            }
        }

        #endregion Доп функции

        /// <summary>
        /// Переход на сегодняшний день и месяц.
        /// </summary>
        public void Repaint() //public
        {
            // Moves the view back to the current year and clears widening and hover state while
            // keeping the chosen dates, then repaints.
            m_ActiveYear = DateTime.Now.Year;
            m_ActiveMonth = 0;
            m_ActiveDay = 0;

            m_SizedMonthIndx = -1;
            m_SizedMonthValue = 0;

            m_MonthSelected = -1000;
            m_DaySelected = -1000;
            m_MonthStartAngle = -1000;
            m_DayAngle = -1000;
            m_DayX1 = -1000;
            m_DayY1 = -1000;
            m_DayX2 = -1000;
            m_DayY2 = -1000;

            m_StartSelectionArcAngle = -1000;
            m_StopSelectionArcAngle = -1000;

            m_StartLargeMonthAngle = -1000;
            m_StopLargeMonthAngle = -1000;

            m_NewJanuaryStartAngle = -1000;

            m_HoveredYearIndx = 0;

            DayBox.Visible = false;

            RedrawFullSelf();
        }

        /// <summary>
        /// Сброс состояния.
        /// </summary>
        public void InitValues() //public
        {
            // Clears the widening and the selection flags without redrawing. The change shows at
            // the next RedrawFullSelf.
            m_SizedMonthIndx = -1;
            m_SizedMonthValue = 0;
            m_Date1Selected = false;
            m_Date2Selected = false;
        }

        private void CBox_VisibleChanged(object sender, EventArgs e)
        {
        }

        public void Hover(DateTime DateLeft, DateTime DateRight)
        {
        }


        /// <summary>
        /// The explicit ICalendarControl members each forward to the matching Control member.
        /// </summary>
        System.Windows.Forms.Control ICalendarControl.Parent
        {
            get
            {
                return this.Parent;
            }
            set
            {
                this.Parent = value;
            }
        }

        Rectangle ICalendarControl.Bounds
        {
            get { return this.Bounds; }
            set
            {
                this.Bounds = value;
            }
        }

        bool ICalendarControl.Focus()
        {
            return this.Focus();
        }

        void ICalendarControl.Show()
        {
            this.Show();
        }

        void ICalendarControl.Hide()
        {
            this.Hide();
        }
    }

}
