using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Interfaces;
using lanvaria.Interfaces.ControlPanels;
using galriTra.Admin;
using galriTra.Admin.Workplaces.Objects;
using galriTra.Admin.WorkPlaces.Objects;
using Point = System.Drawing.Point;

namespace galriTra.Admin.Workplaces.Drawing
{
    ///<summary>
    ///Редактор карты рабочих мест
    ///</summary>
    public partial class WPEditorControl : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        #region ======================= Объявление полей =======================

        #region ======================= Константы логики =======================

        /// <summary>
        /// Множитель при скроллинге
        /// </summary>
        private int m_ScrollPixel = 15;
        ///<summary>
        ///Множитель при скроллинге
        ///</summary>
        public int ScrollPixel
        {
            // Pixels scrolled per step; scrolling a distance uses multiplier times steps plus
            // ScrollAdd.
            get { return m_ScrollPixel; }
            set { m_ScrollPixel = value; }
        }
        /// <summary>
        /// Множитель при скроллинге на малые расстояния
        /// </summary>
        private int m_ScrollSmall = 1;
        ///<summary>
        ///Множитель при скроллинге на малые расстояния
        ///</summary>
        public int ScrollSmall
        {
            // Small-step multiplier; the default of 1 moves one pixel per step.
            get { return m_ScrollSmall; }
            set { m_ScrollSmall = value; }
        }
        /// <summary>
        /// Добавка к расстоянию при скроллинге
        /// </summary>
        private int m_ScrollAdd = 0;
        ///<summary>
        ///Добавка к расстоянию при скроллинге
        ///</summary>
        public int ScrollAdd
        {
            // Fixed pixels added to every scroll distance; the default of 0 adds nothing.
            get { return m_ScrollAdd; }
            set { m_ScrollAdd = value; }
        }
    
        /// <summary>
        /// Long transfers are only meant for servers that support them, so this stays false unless
        /// the host turns it on.
        /// </summary>
        private bool m_TransferLong = false;
        ///<summary>
        ///Признак использования длинных переключений (на сервере 7.7+)
        ///</summary>
        public bool TransferLong
        {
            get { return m_TransferLong; }
            set { m_TransferLong = value; }
        }
        ///<summary>
        ///Выделение объекта
        ///</summary>
        private PropertiesClicked_handler m_PropertiesClicked;
        ///<summary>
        ///Выделение объекта
        ///</summary>
        public event PropertiesClicked_handler OnPropertiesClicked
        {
            // Subscribing and unsubscribing lock on the control instance, so handlers may be added
            // from other threads without losing updates to the delegate chain.
            add { lock (this) { m_PropertiesClicked += value; } }
            remove { lock (this) { m_PropertiesClicked -= value; } }
        }

        private bool ArrangeIcons = false;

        /// <summary>
        /// Список объектов, которые можно выделить
        /// </summary>
        protected ArrayList SelectedObjects = new ArrayList();
        /// <summary>
        /// Список линий, одна из которых выделена
        /// </summary>
        private CRelationLine SelectedLine = null;
        /// <summary>
        /// Точка выделенной линии
        /// </summary>
        private int SelectedLinePoint = 0;
        /// <summary>
        /// Hashtable объектов, где ключ - ТОЧКА (не прямоугольник)
        /// </summary>
        public Hashtable ObjectLineHash = new Hashtable();
        ///<summary>
        ///Список координат перемещаемых объектов
        ///</summary>
        private ArrayList PreviousCoordMoving = new ArrayList();
        ///<summary>
        ///Список объектов, участвующих в переключении
        ///</summary>
        private ArrayList TransferingObjects = new ArrayList();

        /// <summary>
        /// Максимальный Х (левый верхний угол, без учета ширины прямоугольника) всех объектов
        /// </summary>
        private int MaxX = -1;
        /// <summary>
        /// Максимальный Y (левый верхний угол, без учета высоты прямоугольника) всех объектов
        /// </summary>
        private int MaxY = -1;
        /// <summary>
        /// Максимальный Х + Ширина для всех объектов
        /// </summary>
        private int RealMaxX = -1;
        /// <summary>
        /// Максимальный Y + Высота для всех объектов
        /// </summary>
        private int RealMaxY = -1;
        /// <summary>
        /// Минимальный Х для всех объектов
        /// </summary>
        private int RealMinX = -1;
        /// <summary>
        /// Минимальный Y - для всех объектов
        /// </summary>
        private int RealMinY = -1;
        /// <summary>
        /// Смещение по Х (накручивается при скроллинге)
        /// </summary>
        private int offsX = 0;
        /// <summary>
        /// Смещение по Y (накручиваетс при скроллинге)
        /// </summary>
        private int offsY = 0;
        #endregion

        #region ============= Ширина, высота, допустимые переключения ===========

        /// <summary>
        /// Default schema size in pixels; with the scroll fields it bounds how far the map can be
        /// scrolled.
        /// </summary>
        private int m_SchemaMaxWidth = 642;
        ///<summary>
        ///Максимальная ширина схемы
        ///</summary>
        public int SchemaMaxWidth {
            get {return m_SchemaMaxWidth;}
            set { m_SchemaMaxWidth = value; }
        }
        private int m_SchemaMaxHeight = 482;
        ///<summary>
        ///Максимальная высота схемы
        ///</summary>
        public int SchemaMaxHeight
        {
            get { return m_SchemaMaxHeight; }
            set { m_SchemaMaxHeight = value; }
        }

        /// <summary>
        /// Titles wider than this are assumed to be cut to fit the object box.
        /// </summary>
        private int m_MaxTitleWidth = 93;
        ///<summary>
        ///Максимальная ширина заголовка
        ///</summary>
        public int MaxTitleWidth
        {
            get { return m_MaxTitleWidth; }
            set { m_MaxTitleWidth = value; }
        }
        /// <summary>
        /// Ширина объекта на схеме при старте.
        /// </summary>
        private int m_ObjectSizeX
            = (int)CWPConsts.ObjectStandard.Width;
        ///<summary>
        /// Ширина объекта на схеме при старте
        ///</summary>
        public int ObjectSizeX
        {
            // Applies to objects placed after the change; existing objects keep their size.
            get { return m_ObjectSizeX; }
            set { m_ObjectSizeX = value; }
        }
        /// <summary>
        /// Высота объекта на схеме при старте
        /// </summary>
        private int m_ObjectSizeY =
            (int)CWPConsts.ObjectStandard.Height;
        ///<summary>
        /// Высота объекта на схеме при старте
        ///</summary>
        public int ObjectSizeY
        {
            get { return m_ObjectSizeY; }
            set { m_ObjectSizeY = value; }
        }
        #endregion

        #region ======================= Переключения ==========================
        /// <summary>
        /// Выделено ли
        /// </summary>
        private bool m_IsSelecting = false;
        /// <summary>
        /// Перемещается схема?
        /// </summary>
        private bool m_IsMoving = false;
        /// <summary>
        /// Перемещаются объекты для переключения
        /// </summary>
        private bool m_IsTransferLeft = false;
        ///<summary>
        ///Долгое ли переключение
        ///</summary>
        private bool m_IsLongTransfer = false;
        /// <summary>
        /// Выделенная группа объектов
        /// </summary>
        private bool m_IsCreatingRegion = false;
        /// <summary>
        /// Перемещается точка на линии
        /// </summary>
        private bool m_IsMovingPoint = false;
        /// <summary>
        /// Объекты выделенного региона изменяются
        /// </summary>
        private bool m_IsResizing = false;
        /// <summary>
        /// Может ли выделенный регион изменять размер
        /// </summary>
        private bool m_CanResize = false;
        /// <summary>
        /// Сдвигался ли регион с прошлого отпускания клавиши мыши?
        /// </summary>
        private bool m_WasMoved = false;
        /// <summary>
        /// Надо ли перерисовать схему
        /// </summary>
        private bool m_NeedChangeCover = false;

        #region ============= Служебные флаги для корректной отрисовки ==========

        /// <summary>
        /// Выделен регион
        /// </summary>
        private bool m_SelectionFrameDrawn = false;
        /// <summary>
        /// Перемещается регион
        /// </summary>
        private bool m_MovingFrameDrawn = false;
        /// <summary>
        /// Переключение (серая стрелка от объекта к объекту)
        /// </summary>
        private bool m_TransferDrawn = false;
        /// <summary>
        /// Переключение выделенных объетов
        /// </summary>
        private bool m_TransferSelectedDrawn = false;
        /// <summary>
        /// Перемещение точки линии
        /// </summary>
        private bool m_MovingPointDrawn = false;
        /// <summary>
        /// Выделенный регион
        /// </summary>
        private bool m_RegionFrameDrawn = false;
        /// <summary>
        /// Выделенный регион при изменении его размера
        /// </summary>
        private bool m_RegionResizingFrameDrawn = false;
        /// <summary>
        /// Новый интервал линии
        /// </summary>
        private bool m_LineNewIntervalDrawn = false;
        /// <summary>
        /// Результат переключения объекта
        /// </summary>
        private bool m_LineTransferResultDrawn = false;
        #endregion

        /// <summary>
        /// Кго куда будем переключаться
        /// </summary>
        private object TransferTo = null;
        #endregion
        #region =========================== Разное (что-то устарело - можно удалять) =======================

        /// <summary>
        /// Lock objects for the frame and transfer drawing states; each guards its matching
        /// "...Drawn" flag.
        /// </summary>
        private object MovingFrameLock = new object();
        private object TransferLock = new object();
        private object TransferSelectedLock = new object();
        private object RegionFrameLock = new object();
        private object RegionResizingFrameLock = new object();
        private int PopupMouseX = 0;
        private int PopupMouseY = 0;
        #endregion

        #region ========================= Штуки для выделения группы объектов =======================
        /// <summary>
        /// Start and end of the rubber-band selection in control coordinates; the Temp points keep
        /// the previous frame so it can be erased before the new one is drawn.
        /// </summary>
        private Point StartSelection = new Point();
        private Point EndSelection = new Point();
        private Point TempStartSelection = new Point();
        private Point TempEndSelection = new Point();
        private Point LastReversibleFrameS = new Point();
        /// <summary>
        /// Offsets still to apply to the view after a drag scrolls the schema, kept apart from
        /// offsX/offsY until applied.
        /// </summary>
        private int ShouldOffsetX = 0;
        private int ShouldOffsetY = 0;
        private ERelationType ActiveRelation = ERelationType.Destination;

        /// <summary>
        /// Количество объектов в регионе (выделенное)
        /// </summary>
        public int SelCount
        {
            // Counts selected objects only; a selected line lives in SelectedLine and is not
            // included.
            get { return SelectedObjects.Count; }
        }
        #endregion

        #region ======================= Конфигурация редактора рабочих мест ====================
        #region ======================= Цвета для различных элементов схемы =========
        ///<summary>
        ///Цвет фона рабочей области (не видна при заполнении объектами)
        ///</summary>
        private Color c_Back = Color.Black;
        ///<summary>
        ///Цвет фона рабочей области (не видна при заполнении объектами)
        ///</summary>
        public Color ColorBack
        {
            get { return c_Back; }
            set { c_Back = value; }
        }
        ///<summary>
        ///Цвет границы объекта
        ///</summary>
        private Color c_ObjectBorder = Color.Silver;
        ///<summary>
        ///Цвет границы объекта
        ///</summary>
        public Color ColorObjectBorder
        {
            get { return c_ObjectBorder; }
            set { c_ObjectBorder = value; }
        }

        ///<summary>
        ///Цвет границы информационного поля (подписи направления переключения)
        ///</summary>
        private Color c_LineSignBorder = Color.FromArgb(70, 70, 100);
        ///<summary>
        ///Цвет границы информационного поля (подписи направления переключения)
        ///</summary>
        public Color ColorLineSign
        {
            get { return c_LineSignBorder; }
            set { c_LineSignBorder = value; }
        }
        ///<summary>
        ///Цвет фона информационного поля (подписи направления переключения)
        ///</summary>
        private Color c_LineSignBack = Color.Transparent;
        ///<summary>
        ///Цвет фона информационного поля (подписи направления переключения)
        ///</summary>
        public Color ColorLineSignBack
        {
            get { return c_LineSignBack; }
            set { c_LineSignBack = value; }
        }
        ///<summary>
        ///Цвет текста заголовка
        ///</summary>
        private Color c_TitleFont = Color.White;
        ///<summary>
        ///Цвет текста заголовка
        ///</summary>
        public Color ColorTitleFont
        {
            get { return c_TitleFont; }
            set { c_TitleFont = value; }
        }
        ///<summary>
        ///Цвет текста информационного поля (подписи направления переключения)
        ///</summary>
        private Color c_LineSignFont = Color.White;
        ///<summary>
        ///Цвет текста информационного поля (подписи направления переключения)
        ///</summary>
        public Color ColorLineSignFont
        {
            get { return c_LineSignFont; }
            set { c_LineSignFont = value; }
        }
        ///<summary>
        ///Цвет границ выделенного объекта
        ///</summary>
        private Color c_SelectedObjectBorder = Color.Gold;

        ///<summary>
        ///Цвет границ выделенного объекта
        ///</summary>
        public Color ColorSelectedObjectBorder
        {
            get { return c_SelectedObjectBorder; }
            set { c_SelectedObjectBorder = value; }
        }
        ///<summary>
        ///Цвет выделяющей пунктирной рамки
        ///</summary>
        private Color c_SelectionDashedRect = Color.Orange;
        ///<summary>
        ///Цвет выделяющей пунктирной рамки
        ///</summary>
        public Color ColorSelectionDashedRect
        {
            get { return c_SelectionDashedRect; }
            set { c_SelectionDashedRect = value; }
        }
        ///<summary>
        ///Цвет перемещаемого объекта
        ///</summary>
        private Color c_MOB = Color.White;
        private Color c_MovingObjectBorder = Color.White;
        ///<summary>
        ///Цвет перемещаемого объекта
        ///</summary>
        public Color ColorMovingObjectBorder
        {
            get { return c_MovingObjectBorder; }
            set { c_MovingObjectBorder = value; }
        }
        ///<summary>
        ///Цвет разрешения переключения
        ///</summary>
        private Color c_MTY = Color.Lime;
        private Color c_MovingTransferYes = Color.Lime;
        ///<summary>
        ///Цвет разрешения переключения
        ///</summary>
        public Color ColorMovingTransferYes
        {
            get { return c_MovingTransferYes; }
            set { c_MovingTransferYes = value; }
        }
        ///<summary>
        ///Цвет запрета переключения
        ///</summary>
        private Color c_MTN = Color.Red;
        private Color c_MovingTransferNo = Color.Red;
        ///<summary>
        ///Цвет запрета переключения
        ///</summary>
        public Color ColorMovingTransferNo
        {
            get { return c_MovingTransferNo; }
            set { c_MovingTransferNo = value; }
        }
        ///<summary>
        ///Цвет объекта, внедряемого в уже имеющуюся линию как промежуточный
        ///ОБЪЕКТ
        ///</summary>
        private Color c_TransferObjectResult = Color.FromArgb(50, 205, 50);
        ///<summary>
        ///Цвет линии, на которую положили объект (переключение)
        ///</summary>
        private Color c_LineDefault = Color.Gold;
        ///<summary>
        ///Цвет линии связи по умолчанию = результат transfer-а объекта
        ///</summary>
        public Color ColorLineDefault
        {
            get { return c_LineDefault; }
            set { c_LineDefault = value; }
        }
        ///<summary>
        ///Цвет линии автопереключения по неответу (по умолчанию)
        ///</summary>
        private Color c_LineTrue = Color.Blue;
        ///<summary>
        ///Цвет линии автопереключения по неответу (по умолчанию)
        ///</summary>
        public Color ColorLineTrue
        {
            get { return c_LineTrue; }
            set { c_LineTrue = value; }
        }
        ///<summary>
        ///Цвет линии кнопочного переключения (по умолчанию)
        ///</summary>
        private Color c_LineFalse = Color.Magenta;
        ///<summary>
        ///Цвет линии кнопочного переключения (по умолчанию)
        ///</summary>
        public Color ColorLineFalse
        {
            get { return c_LineFalse; }
            set { c_LineFalse = value; }
        }
        ///<summary>
        ///Цвет обычной линии связи
        ///</summary>
        private Color c_LineNormal = Color.FromArgb(50, 50, 50);
        ///<summary>
        ///Цвет обычной линии связи
        ///</summary>
        public Color ColorLineNormal
        {
            get { return c_LineNormal; }
            set { c_LineNormal = value; }
        }
        ///<summary>
        ///Цвет линии меню (gray-линия)
        ///</summary>
        private Color c_LineMenu = Color.FromArgb(50, 50, 50);
        ///<summary>
        ///Цвет линии меню (gray-линия)
        ///</summary>
        public Color ColorLineMenu
        {
            get { return c_LineMenu; }
            set { c_LineMenu = value; }
        }

        ///<summary>
        ///Цвет (градиент)
        ///</summary>
        private Color c_BackObj1 = Color.FromArgb(221, 196, 255);
        ///<summary>
        ///Цвет objects (градиент)
        ///</summary>
        public Color ColorBackObjGrad1
        {
            get { return c_BackObj1; }
            set { c_BackObj1 = value; }
        }
        ///<summary>
        ///Цвет subject (градиент)
        ///</summary>
        private Color c_BackObj2 = Color.FromArgb(255, 220, 180);
        ///<summary>
        ///Цвет subject (градиент)
        ///</summary>
        public Color ColorBackObjGrad2
        {
            get { return c_BackObj2; }
            set { c_BackObj2 = value; }
        }
        /// <summary>
        /// Цвет текста в редакторе
        /// </summary>
        private Color c_UnderText = Color.Silver;

        ///<summary>
        ///Цвет перемещаемых интервалов линии, цвет новой линии интервалов
        ///</summary>
        private Color c_MovingLineIntervals = Color.WhiteSmoke;

        ///<summary>
        ///Цвет перемещаемых интервалов линии, цвет новой линии интервалов
        ///</summary>
        public Color MovingLineIntervals
        {
            get { return c_MovingLineIntervals; }
            set { c_MovingLineIntervals = value; }
        }

        ///<summary>
        ///Цвет линии переключения TCP
        ///</summary>
        private Color c_LineTCP = Color.MediumVioletRed;

        ///<summary>
        ///Цвет линии переключения TCP
        ///</summary>
        public Color LineTCP
        {
            get { return c_LineTCP; }
            set { c_LineTCP = value; }
        }
        ///<summary>
        ///Цвет линии переключения FXS
        ///</summary>
        private Color c_LineFXS = Color.LimeGreen;

        ///<summary>
        ///Цвет линии переключения FXS
        ///</summary>
        public Color LineFXS
        {
            get { return c_LineFXS; }
            set { c_LineFXS = value; }
        }

        ///<summary>
        ///Цвет линии переключения Logic
        ///</summary>
        private Color c_LineLogic = Color.Blue;

        ///<summary>
        ///Цвет линии переключения Logic
        ///</summary>
        public Color LineLogic
        {
            get { return c_LineLogic; }
            set { c_LineLogic = value; }
        }
        ///<summary>
        ///Цвет линии переключения USB
        ///</summary>
        private Color c_LineUSB = Color.Blue;

        ///<summary>
        ///Цвет линии переключения USB
        ///</summary>
        public Color LineUSB
        {
            get { return c_LineUSB; }
            set { c_LineUSB = value; }
        }
        ///<summary>
        ///Цвет линии переключения Virtual
        ///</summary>
        private Color c_LineVirtual = Color.Blue;

        ///<summary>
        ///Цвет линии переключения TCP (reverse)
        ///</summary>
        private Color c_LineTCP_rev = Color.MediumVioletRed;
        ///<summary>
        ///Цвет линии переключения Virtual
        ///</summary>
        public Color LineVirtual
        {
            get { return c_LineVirtual; }
            set { c_LineVirtual = value; }
        }

        ///<summary>
        ///Цвет линии переключения FXS (reverse)
        ///</summary>
        private Color c_LineFXS_rev = Color.LimeGreen;
        ///<summary>
        ///Цвет линии переключения Logic (reverse)
        ///</summary>
        private Color c_LineLogic_rev = Color.Blue;
        ///<summary>
        ///Цвет линии переключения USB (reverse)
        ///</summary>
        private Color c_LineUSB_rev = Color.Blue;
        ///<summary>
        ///Цвет линии переключения Virtual (reverse)
        ///</summary>
        private Color c_LineVirtual_rev = Color.Blue;
        ///<summary>
        ///Цвет линии, на которую положен объект-переключение (reverse)
        ///</summary>
        private Color c_Transfer_rev = Color.Gold;
        ///<summary>
        ///Цвет линии, на которую положен объект-переключение
        ///</summary>
        private Color c_Transfer = Color.Magenta;
        #endregion ================ endregion ------------- (Цвета для различных элементов схемы)
        #endregion ==================== endregion

        #region ============================ Штуки для перехвата API ==================================
        ///<summary>
        ///Нужно ли перехватывать API BeginPaint и написать свою реализацию
        ///Это нужно для Win95
        ///</summary>
        private bool m_ApiRevers = false;
        #endregion

        #region ============================== Штуки для отрисовки =======================================
        #region ========================= Прямоугольные области (видимая chema, all)=================
        /// <summary>
        /// Прямоугольник, в котором можно рисовать
        /// </summary>
        private Rectangle m_FieldRect;
        /// <summary>
        /// Видимая область
        /// </summary>
        private Rectangle m_WindowRect;
        #endregion ============================== (-------------------------)
        #region =============================== звездочка для Select (IntPtr.Zero) =====================
        /// <summary>
        /// Картинка-текстура для выделения рабочей области
        /// </summary>
        private Image TextureSelection = new Bitmap(galriTra.Admin.Resource.star);
        #endregion ==================== (--------------------------)
        #region ======================== black bitmap для сохранения отрисовки ===================
        /// <summary>
        /// Канва
        /// </summary>
        private Bitmap m_BackBmp;
        #endregion 
        #region ================================== Кисти для отрисовки ====================================
        /// <summary>
        /// Color.Black
        /// </summary>
        private Brush BackBrush = Brushes.Black;
        /// <summary>
        /// Color.Black
        /// </summary>
        private Brush BackTextBrush = Brushes.Black;
        /// <summary>
        /// Color.FromArgb(70, 70, 100);
        /// </summary>
        private Brush SignBackBrush = new SolidBrush(Color.FromArgb(70, 70, 100));
        /// <summary>
        /// Цвет
        /// </summary>
        private Brush m_TitleFntBrush = Brushes.White;
        /// <summary>
        /// Цвет
        /// </summary>
        private Brush m_LineSignFntBrush = Brushes.White;
        /// <summary>
        /// Color.FromArgb(150, 50, 200);
        /// </summary>
        private LinearGradientBrush BrushBackObjectServer
            = new LinearGradientBrush(new Point(0, 0),
              new Point(0, (int)CWPConsts.ObjectStandard.Height),
              Color.FromArgb(150, 50, 200),
              Color.FromArgb(255, 220, 180));
        /// <summary>
        /// Color.FromArgb(135, 213, 74);
        /// </summary>
        private LinearGradientBrush BrushBackObjectComputer
            = new LinearGradientBrush(new Point(0, 0), 
              new Point(0, (int)CWPConsts.ObjectStandard.Height),
              Color.FromArgb(135, 213, 74),
              Color.FromArgb(255, 220, 180));
        /// <summary>
        /// Color.FromArgb(55, 113, 210);
        /// </summary>
        private LinearGradientBrush BrushBackObjectAnalogPhone
            = new LinearGradientBrush(new Point(0, 0),
              new Point(0, (int)CWPConsts.ObjectStandard.Height),
              Color.FromArgb(55, 113, 210),
              Color.FromArgb(255, 220, 180));
        /// <summary>
        /// Color.FromArgb(255, 113, 113);
        /// </summary>
        private LinearGradientBrush BrushBackObjectUSBPhone
            = new LinearGradientBrush(new Point(0, 0),
              new Point(0, (int)CWPConsts.ObjectStandard.Height),
              Color.FromArgb(255, 113, 113),
              Color.FromArgb(255, 220, 180));
        /// <summary>
        /// Color.FromArgb(255, 213, 74);
        /// </summary>
        private LinearGradientBrush BrushBackObjectIPPhone
            = new LinearGradientBrush(new Point(0, 0),
              new Point(0, (int)CWPConsts.ObjectStandard.Height),
              Color.FromArgb(255, 213, 74),
              Color.FromArgb(255, 220, 180));
        #endregion ==================== endregion
        #region ============================ Перья для отрисовки ===============================
        /// <summary>
        /// Color.Silver
        /// </summary>
        private Pen BorderPen = new Pen(Color.Silver);
        /// <summary>
        /// Color.Gold
        /// </summary>
        private Pen SelectedPen = new Pen(Color.Gold);
        /// <summary>
        /// Color.Gold, 
        /// float.Parse("1.5"), 
        /// System.Drawing.Drawing2D.DashStyle.Dot)
        /// </summary>
        private Pen SelectedPen1 = 
            new Pen(Color.Gold, float.Parse("1.5", CultureInfo.InvariantCulture), 
                    System.Drawing.Drawing2D.DashStyle.Dot);
        /// <summary>
        /// Color.White
        /// </summary>
        private Pen MovingBorderPen = new Pen(Color.White);
        /// <summary>
        /// Color.White, 
        /// float.Parse("1.5"), 
        /// DashStyle.Custom)
        /// </summary>
        private Pen TempPen = new Pen(Color.White,
                                      float.Parse("1.5", CultureInfo.InvariantCulture),
                                      DashStyle.Custom);

        ///<summary>
        /// Цвет линии связи по умолчанию
        ///</summary>
        private Pen LineDefaultPen = new Pen(Color.Gold);
        /// <summary>
        /// Color.FromArgb(50, 50, 50)
        /// </summary>
        private Pen LineNormalPen = new Pen(Color.FromArgb(50, 50, 50), 2.0f);
        /// <summary>
        /// Цвет линии переключения по неответу (по умолчанию) (true)
        /// </summary>
        private Pen LineTruePen = new Pen(Color.Blue);
        /// <summary>
        /// Цвет линии кнопочного переключения (по умолчанию) (false)
        /// </summary>
        private Pen LineFalsePen = new Pen(Color.Magenta);
        /// <summary>
        /// Цвет линии Меню
        /// </summary>
        private Pen LineMenuPen = new Pen(Color.FromArgb(50, 50, 50), 2.0f);
        /// <summary>
        /// Цвет границы информационного поля ещё & Silver
        /// </summary>
        private Pen LineSignBorderPen = new Pen(Color.Silver);

        ///<summary>
        ///Цвет линии переключения TCP
        ///</summary>
        private Pen PenLineTCP = new Pen(Color.MediumVioletRed);
        ///<summary>
        ///Цвет линии переключения FXS
        ///</summary>
        private Pen PenLineFXS = new Pen(Color.LimeGreen);
        ///<summary>
        ///Цвет линии переключения Logic
        ///</summary>
        private Pen PenLineLogic = new Pen(Color.Blue);
        ///<summary>
        ///Цвет линии переключения USB
        ///</summary>
        private Pen PenLineUSB = new Pen(Color.Blue);
        ///<summary>
        ///Цвет линии переключения Virtual
        ///</summary>
        private Pen PenLineVirtual = new Pen(Color.Blue);
        #endregion ======== endregion
        #region ============================ Шрифты =========================================
        /// <summary>
        /// System.Drawing.Font("Tahoma", Convert.ToSingle(11))
        /// </summary>
        private Font m_TitleFnt = new Font("Tahoma", Convert.ToSingle(11));
        /// <summary>
        /// System.Drawing.Font("Tahoma", Convert.ToSingle(9))
        /// </summary>
        private Font m_LineSignFnt = new Font("Tahoma", Convert.ToSingle(9));
        /// <summary>
        /// Шрифт заголовка объекта (если не задан - шрифт контрола)
        /// </summary>
        public Font TitleFont
        {
            get
            {
                // A null font falls back to the control font, so setting TitleFont to null
                // restores the default rather than breaking drawing.
                if (m_TitleFnt != null)
                    return m_TitleFnt;
                return this.Font;
            }
            set { m_TitleFnt = value; }
        }
        /// <summary>
        /// Шрифт подписи линии (если не задан - шрифт контрола)
        /// </summary>
        public Font LineSignFont
        {
            get
            {
                // Same fallback as TitleFont: null means use the control font.
                if (m_LineSignFnt != null)
                    return m_LineSignFnt;
                return this.Font;
            }
            set { m_LineSignFnt = value; }
        }
        #endregion ======================= endregion
        #region ======================== Штуки для изменения размера =====================
        /// <summary>
        /// SFormat = StringFormat.GenericTypographic;
        /// </summary>
        private StringFormat SFormat 
            = StringFormat.GenericTypographic;
        /// <summary>
        /// Формат bmp
        /// </summary>
        private PixelFormat pf = new lanvariaSettings().PixelFormatOS;
        #endregion ========== endregion
        #endregion

        #region ======================= Обязательные вещи =========================
        /// <summary>
        /// Скрипт
        /// </summary>
        private CWPScript m_Script = null;
        /// <summary>
        /// Скрипт
        /// </summary>
        public CWPScript Script
        {
            get { return m_Script; }
            set 
            {
                // Assigning a script resets the modified flag: a freshly loaded script counts as
                // unchanged even if the previous one had edits.
                m_Script = value;
                ModifiedFlag = false;

                // Levels are rebuilt from the new script before any drawing, because the redraw
                // below reads the current level's objects and lines.
                UpdateLevelsOnLoad();
                // Redraw only when the control is shown and the picture box is larger than 32 by
                // 32 pixels; a hidden or collapsed box has no usable canvas yet.
                if (Visible && 
                    pBox.Width > 32 && 
                    pBox.Height > 32)
                {
                    RedrawWindowSelf();
                }
            }
        }
        /// <summary>
        /// Текущий уровень
        /// </summary>
        private int m_CurrentLevel = 0;
        /// <summary>
        /// Текущий уровень
        /// </summary>
        public int CurrentLevel
        {
            get { return m_CurrentLevel; }
            set 
            {
                // The old level is kept so that scroll state is reset only on a real change;
                // setting the same level again keeps the scroll position and only reloads and
                // redraws.
                int old = m_CurrentLevel;
                m_CurrentLevel = value;
                // The level lists are refreshed before the scroll reset, so the redraw below works
                // on the new level's objects.
                RefreshLevel();
                if (old != value)
                {
                    // Each level has its own map, so the view returns to the top-left corner;
                    // scrollbar values and offsX/offsY are reset together to stay in step.
                    ScrollH.Value = 0;
                    ScrollV.Value = 0;

                    offsX = 0; offsY = 0;
                    ScrollH.Refresh();
                    ScrollV.Refresh();
                }
                // Always redraws, also when the level did not change, so a refresh can be forced
                // by assigning the current level.
                RedrawWindowSelf();
            }
        }
        /// <summary>
        /// Список объектов текущего уровня
        /// </summary>
        private ArrayList m_LevelObjectList = new ArrayList();
        /// <summary>
        /// Список линий текущего уровня
        /// </summary>
        private ArrayList m_LevelLineList = new ArrayList();
        /// <summary>
        /// User name
        /// </summary>
        private string m_ActiveUserName = null;
        /// <summary>
        /// User name
        /// </summary>
        public string ActiveUserName
        {
            get { return m_ActiveUserName; }
            set { m_ActiveUserName = value; }
        }
        /// <summary>
        /// Форма схемы
        /// </summary>
        private SchemeForm SchemeF;
        /// <summary>
        /// Флаг модификации скрипта
        /// </summary>
        private bool m_ModifiedFlag = false;
        /// <summary>
        /// Флаг модификации скрипта
        /// </summary>
        public bool ModifiedFlag
        {
            // Set by editing operations and cleared when a new script is assigned.
            get { return m_ModifiedFlag; }
            set { m_ModifiedFlag = value; }
        }

        /// <summary>
        /// Редактируем или исполняем (0 - редактируем)
        /// </summary>
        private bool m_Editor = false;
        #endregion

        #region ======================== Для переключения номеров объектов =================
        private CLines4 TransferSelected = null;
        private ArrayList RelationTypesAllowed = new ArrayList();
        #endregion


        #region ======================= Вспомогательные штучки ==================
        
        /// <summary>
        /// Следует ли присоединить объект к положению определенному в момент 
        /// последней перерисовки схемы
        /// </summary>
        private bool m_AttachMovingPosition = false;
        /// <summary>
        /// Следует ли присоединить объект к положению определенному в момент 
        /// последней перерисовки схемы
        /// </summary>
        public bool AttachMovingPosition 
        {
            // When set, a moved object is placed at the position computed during the last redraw
            // instead of the raw mouse position.
            get { return m_AttachMovingPosition; }
            set { m_AttachMovingPosition = value; }
        }

        /// <summary>
        /// До какого числа в сетке прикреплять объекты при их перемещении
        /// </summary>
        private int m_AttachDepth = 10;
        /// <summary>
        /// До какого числа в сетке прикреплять объекты при их перемещении
        /// </summary>
        public int AttachDepth { 
            // Grid snapping depth in pixels: with the default of 10, a coordinate within the snap
            // distance is pulled to the nearest multiple of 10.
            get{ return m_AttachDepth;}
            set { m_AttachDepth = value; }
        }

        /// <summary>
        /// В какую клетку засовывать новый объект
        /// </summary>
        private int m_ArrangeCreatingCell = -1;
        /// <summary>
        /// В какую клетку засовывать новый объект
        /// </summary>
        public int ArrangeCreatingCell
        {
            // -1 means no cell is reserved and the new object goes to its default position.
            get { return m_ArrangeCreatingCell; }
            set { m_ArrangeCreatingCell = value; }
        }
        #endregion

        #region ================================== Для создания линий ====================================
        /// <summary>
        /// Points collected while a new line is being drawn, plus the segments already drawn so
        /// they can be erased.
        /// </summary>
        private ArrayList m_CreatingPoints;
        private ArrayList m_CreatingLineDrawn;
        /// <summary>
        /// Where the drag started, in schema and mouse coordinates; the move delta is the current
        /// mouse position minus the mouse start, added to the schema start.
        /// </summary>
        private Point m_MovingStartPoint;
        private Point m_MovingMouseStartPoint;
        #endregion

        /// <summary>
        /// Shows whether the GDI objects have been created, so they are made once and not disposed
        /// when they were never made.
        /// </summary>
        private bool m_GDIcreated = false;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox SchemeBox;
        private galriTra.Controls.lanvariaScrollH_up ScrollH;
        private galriTra.Controls.lanvariaScrollV_up ScrollV;
        private System.Windows.Forms.PictureBox pBox;
        private galriTra.Controls.lanvariaComboBox2 cbLevel;
        private System.Windows.Forms.ContextMenu context;
        private System.Windows.Forms.MenuItem miUndo;
        private System.Windows.Forms.MenuItem miObjects;
        private System.Windows.Forms.MenuItem miObjectAdd;
        private System.Windows.Forms.MenuItem miObjectDelete;
        private System.Windows.Forms.MenuItem miObjectDeleteGroup;
        private System.Windows.Forms.MenuItem miLines;
        private System.Windows.Forms.MenuItem miPointAdd;
        private System.Windows.Forms.MenuItem miPointDelete;
        private System.Windows.Forms.MenuItem miLevels;
        private System.Windows.Forms.MenuItem miLevelCreate;
        private System.Windows.Forms.MenuItem miLevelRename;
        private System.Windows.Forms.MenuItem miLevelDelete;
        private System.Windows.Forms.MenuItem miHoriz;
        private System.Windows.Forms.MenuItem miVert;
        private System.Windows.Forms.MenuItem miProperties;
        private System.Windows.Forms.MenuItem miTest;
        private System.Windows.Forms.MenuItem miRebuild;
        private System.Windows.Forms.MenuItem miByDevice;
        private System.Windows.Forms.MenuItem miByPlace;
        private System.Windows.Forms.MenuItem miByRoom;
        private System.Windows.Forms.MenuItem miAddSrv;
        private System.Windows.Forms.MenuItem miAddGate;
        private System.Windows.Forms.MenuItem miAddComp;
        private System.Windows.Forms.MenuItem miAddFxs;
        private System.Windows.Forms.MenuItem miAddSip;
        private System.Windows.Forms.MenuItem miAddUsb;
        private System.Windows.Forms.MenuItem miAddVirt;
        private System.Windows.Forms.MenuItem miArrange;
        private System.Windows.Forms.MenuItem miLevelDeleteSimple;
        private System.Windows.Forms.MenuItem miMoveToLevel;
        private System.Windows.Forms.MenuItem miL1;
        private System.Windows.Forms.MenuItem miL3;
        private System.Windows.Forms.MenuItem miL2;
        private System.ComponentModel.Container components = null;


        #region ========================= ИСПОЛЬЗУЕТСЯ ТОЛЬКО для ДРУГИХ ПРОГРАММ (OutCall) =================
        /// <summary>
        /// Used only when the editor is embedded in another program; the transfer target object and
        /// line are then set from outside.
        /// </summary>
        private bool m_SmartInvalidating = false;
        /// <summary>
        /// снаружи только
        /// </summary>
        private CObjectWP m_TransferToObj;
        /// <summary>
        /// снаружи только
        /// </summary>
        private CRelationLine m_TransferToLine;
        #endregion
        #region ============================== для поиска ============== null ==================

        /// <summary>
        /// Search state: the matched objects, the text that produced them and the index of the next
        /// hit, so repeated searches step through the matches.
        /// </summary>
        private int m_SearchNext = 0;
        private string m_SearchString = null;
        private ArrayList m_SearchObjects = null;
        #endregion

        /// <summary>
        /// Time of the last load or save, kept to tell whether the script changed since then.
        /// </summary>
        private DateTime m_LoadSaveTime;

        private bool m_ErrorMap;

        /// <summary>
        /// Hover, focus and popup state of the level selector, used to draw its border.
        /// </summary>
        private bool m_LevelBordered = false;
        private bool m_LevelHovered = false;
        private bool m_LevelPopup = false;
        private bool m_LevelFocused = false;
        #endregion =============== endregion ------------------------ (Объявление полей)

        /// <summary>
        /// Хэш-таблица соответствия направления и его пункта меню
        /// </summary>
        private Hashtable m_HashMiIndex = new Hashtable();

        /// <summary>
        ///  Уничтожение (редактора)
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Managed cleanup runs only when called from Dispose(); on the finalizer path only the
            // base class is told, since other managed objects may already be finalized.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();

                // GDI pens, brushes, fonts and bitmaps are released after the designer components,
                // before the script is dropped.
                DisposeGDIObjects();
                if (m_Script != null)
                {
                    // The editor disposes the script assigned through Script, so a caller must not
                    // keep using that script after the control is disposed.
                    m_Script.Dispose();
                }
                // Cleared even when it was already null, so a second Dispose call does not dispose
                // the script again.
                m_Script = null;
            }
            base.Dispose( disposing );
        }
    }
}
