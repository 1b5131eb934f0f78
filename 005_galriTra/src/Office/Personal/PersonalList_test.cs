/*
 * Shows a set of personal contact objects as a grid of icons in a scrollable picture box, and lets
 * the user select, drag, sort, search and resize the grid columns. The caller sets Objects and
 * ObjectSettingsHash, with one CPersonalSettings per object NumberId. RefreshView then works out
 * the width of the number column, sorts, and calls RedrawFull, which snaps positions to the grid,
 * sizes the scroll ranges and renders everything into the off-screen bitmap bmp. pBox_Paint copies
 * the part of bmp at (offsX, offsY) to the screen. Mouse handlers move objects and draw XOR frames
 * over the screen. UpdateState marshals single-object redraws from other threads onto the UI
 * thread.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using lanvaria.Classes;
using lanvaria.Controls;
using lanvaria.Data;
using lanvaria.Objects;

using galriTra;
using galriTra.Controls;
using galriTra.UserCtl;
using galriTra.Office.Controls;
using galriTra.Office.Contact;
using galriTra.Office.Monitor;
using System.Drawing.Imaging;
using lanvaria.UI;
using lanvaria.BaseLib.Geometry;
using System.Threading;

namespace galriTra.Office.Personal
{
    /// <summary>
    /// Implements the client interfaces; all drawing goes through bmp, so GDI objects must exist
    /// (CreateGDIObjects) before any Redraw* or DrawObject call.
    /// </summary>
    public class PersonalList_test : UserControl, IClientControl, IClientKeyDown, IPersonalViewControl
    {
        #region Ширина селекции, уложенной в новосозданный блок
        /// <summary>
        /// При создании нового элемента посроения элементы укладываются в его рамки
        /// Здесь храним ширину прямоугольника, в котором оно укладывается
        /// </summary>
        private int MaxX = 0;

        #endregion

		#region Максимальная высота селекции, уложенной в новосозданный блок

        // При создании нового элемента посроения элементы укладываются в его рамки
        // Здесь храним высоту прямоугольника, в котором оно укладывается
        private int MaxY = 0;

		#endregion

		#region Реальная максимальный размер всех схем по ширине и высоте

		// При создании нового элемента посроения элементы укладываются в его рамки
		// Здесь храним высоту прямоугольника, в котором оно укладывается
		private int RealMaxX = 0;
		/// <summary>
		/// RealMaxY is the bottom extent of the visible objects: the lowest Top plus icon height
		/// plus a 35-pixel margin, recomputed on every RedrawFull.
		/// </summary>
		private int RealMaxY = 0;
		/// <summary>
		/// RealMinX and RealMinY start at a 10000 sentinel in RedrawFull, and go below zero only
		/// when an object sits left of or above the grid offset; RedrawFull then shifts every
		/// object back.
		/// </summary>
		private int RealMinX = 0;
		private int RealMinY = 0;

		#endregion

		#region TEMP

		/// <summary>
		/// Current scroll offset in bitmap pixels. Adding it to a pBox mouse point gives bitmap
		/// coordinates, and pBox_Paint subtracts it when it copies bmp to the screen.
		/// </summary>
		private int offsX = 0;
		private int offsY = 0;

		#endregion

		#region состояния рамки

		/// <summary>
		/// Курсор находится над рамкой (изменения размера)?
		/// </summary>
		private bool m_IsRewidthCursor = false;
		/// <summary>
		/// Изменение размера рамки в данный момент?
		/// </summary>
		private bool m_IsRewidthing = false;

		/// <summary>
		/// Рамка выделения нарисована?
		/// </summary>
		private bool ReversFrameDrawn = false;

		/// <summary>
		/// Фрейм перемещения объектов нарисован?
		/// </summary>
		private bool MovingFrameDrawn = false;

		/// <summary>
		/// Линия размера рамки нарисована?
		/// </summary>
		private bool ResizeLineDrawn = false;

		/// <summary>
		/// Monitor object taken by the selection-frame and resize-line draw and clear methods
		/// around each ControlPaint call.
		/// </summary>
		private object ReversFrameLock;
		private object MovingFrameLock;

		/// <summary>
		/// X-координата левого верхнего угла рамки
		/// </summary>
		private int XW = 0;

		#endregion

		#region Selection

		/// <summary>
		/// Список выбранных объектов
		/// </summary>
		protected ArrayList SelectedObjects;
		/// <summary>
		/// Список объектов в предыдущей позиции
		/// </summary>
		private ArrayList PreviousCoordMoving;
		/// <summary>
		/// Точка начала выделения прямоугольной области
		/// </summary>
		private Point StartSelection = new Point(0, 0);
		/// <summary>
		/// Точка окончания выделения прямоугольной области
		/// </summary>
		private Point EndSelection = new Point(0, 0);

		/// <summary>
		/// Временная точка начала выделения прямоугольной области
		/// </summary>
		private Point TempStartSelection = new Point(0, 0);
		/// <summary>
		/// Временная точка окончания выделения прямоугольной области
		/// </summary>
		private Point TempEndSelection = new Point(0, 0);

		/// <summary>
		/// Последняя выделенная область
		/// </summary>
		private Point LastReversibleFrameS = new Point(0, 0);
		/// <summary>
		/// Последняя выделенная область
		/// </summary>
		private Point LastReversibleFrameL = new Point(0, 0);

		/// <summary>
		/// смещение, которое надо по идее применить в экрану
		/// </summary>
		private int ShouldOffsetX = 0;
		/// <summary>
		/// смещение, которое надо по идее применить в экрану
		/// </summary>
		private int ShouldOffsetY = 0;

		#endregion

		#region Состояние и ресурсы

		/// <summary>
		/// Set by SelectObjects when a click lands on empty space; while set, mouse moves stretch
		/// the dashed rubber-band rectangle.
		/// </summary>
		private bool m_IsSelecting;
		/// <summary>
		/// Set by SelectObjects when a click without Shift lands on an object and something is
		/// selected; while set, mouse moves drag the selection.
		/// </summary>
		private bool m_IsMoving;
		/// <summary>
		/// Set by the first MoveSelectedObjects call of a drag; pBox_MouseUp rebuilds the bitmap
		/// only when both this and m_IsMoving are set.
		/// </summary>
		private bool m_WasMoved;
		/// <summary>
		/// Mouse X at the start of a column resize; the width being dragged is measured from this
		/// point.
		/// </summary>
		private int m_RewidthStartX;
		private int m_RewidthSizeX;
		private bool m_IsModified;
		private EPersonalTab m_Tab;
		private EPersonalViewMode m_View;
		/// <summary>
		/// Number of objects whose settings are Visible, counted in RefreshView; UpdateScrolls
		/// compares it with the grid capacity.
		/// </summary>
		private int visibleobjects;
		private EColorGroup m_ColorGroup;
		/// <summary>
		/// XOR of the moving-border colour and the background, computed in CreateGDIObjects and
		/// passed to the reversible line calls.
		/// </summary>
		private Color c_MOB;
		/// <summary>
		/// Off-screen image of the whole layout. RedrawFull sizes it to the scroll maxima plus 2
		/// and RedrawCopy resizes it while keeping its pixels.
		/// </summary>
		private Bitmap bmp;
		/// <summary>
		/// Viewport-sized scratch bitmap, filled by RefreshTempBitmap and the DrawMovement
		/// overloads.
		/// </summary>
		private Bitmap bmpT;
		private Brush BackBrush;
		private Brush b_DescriptionText;
		private Brush b_Selected;
		private LinearGradientBrush BrushBackObject;
		private Pen MovingBorderPen;
		private Pen TempPen;
		private Font f_Group;
		private Font f_Number;
		private Font f_Description;
		private StringFormat SFormat;
		private SchemeForm SchemeF;
		/// <summary>
		/// Set true in PersonalList_Load. Mouse move, mouse up, key handling and the scroll-range
		/// growth in the scroll handlers all return early or are skipped while it is false.
		/// </summary>
		private bool m_Editor;
		/// <summary>
		/// Delegate passed to BeginInvoke by UpdateState, so that UpdateStateInControlThread runs
		/// on the UI thread.
		/// </summary>
		private UpdateVisualStateHandler UpdateStateH;
		/// <summary>
		/// Set once CreateGDIObjects has run; the View setter, pBox_Resize and PersonalList_Load
		/// create the objects only when it is false.
		/// </summary>
		private bool m_GDIcreated;
		/// <summary>
		/// Sort direction flags toggled by the sort menu items; they start false, so the first
		/// click of either item sorts ascending.
		/// </summary>
		private bool sortnameasc;
		private bool sortdescrasc;
		/// <summary>
		/// Number of state updates queued by UpdateState and not yet handled. It is incremented on
		/// the caller's thread and decremented on the UI thread.
		/// </summary>
		private int updatingnow;

		#endregion

		/// <summary>
		/// Максимальная ширина картинки с представлением схемы
		/// </summary>
		public int SchemaMaxWidth
		{
			get { return m_SchemaMaxWidth; }
			set { m_SchemaMaxWidth = value; }
		}
		/// <summary>
		/// Максимальная высота картинки с представлением схемы
		/// </summary>
		public int SchemaMaxHeight
		{
			get { return m_SchemaMaxHeight; }
			set { m_SchemaMaxHeight = value; }
		}
		/// <summary>
		/// Максимальная видимая ширина текста, чтобы некрасиво не шевелилось, когда
		/// при скроллинге скролл то дергается, то выскакивает
		/// </summary>
		public int MaxTitleWidth
		{
			get { return m_MaxTitleWidth; }
			set { m_MaxTitleWidth = value; }
		}
		/// <summary>
		/// Количество пикселов по вертикали или горизонтали, составлющих одно деление прокрутки
		/// </summary>
		public int ScrollPixel
		{
			get { return m_ScrollPixel; }
			set { m_ScrollPixel = value; }
		}
		/// <summary>
		/// Малое изменение прокрутки
		/// </summary>
		public int ScrollSmall
		{
			get { return m_ScrollSmall; }
			set { m_ScrollSmall = value; }
		}
		/// <summary>
		/// Величина, на которую надо увеличить максимум прокрутки 
		/// при достижении нижнего лимита прокрутки
		/// </summary>
		public int ScrollAdd
		{
			get { return m_ScrollAdd; }
			set { m_ScrollAdd = value; }
		}

		/// <summary>
		/// Count of the live SelectedObjects list, which the mouse handlers keep in step with each
		/// object's Selected flag.
		/// </summary>
		public int SelCount
		{
			get
			{
				return SelectedObjects.Count;
			}
		}

		public ObjectPersonalItemCollection Objects
		{
			get { return m_Objects; }
			set
			{ 
				// RefreshView reads the settings entry of every object, so ObjectSettingsHash must
				// already hold an entry for each NumberId before this setter runs.
				m_Objects = value;
                RefreshView();    
			}
		}

		public Hashtable ObjectSettingsHash
		{
			get { return m_ObjectSettingsHash; }
			set
			{
				m_ObjectSettingsHash = value;
				// Assigning a new settings table clears the modified flag; MoveSelectedObjects
				// sets it again when objects are dragged.
				m_IsModified = false;
			}
		}

		public bool IsModified
		{
			get { return m_IsModified; }
		}

		/// <summary>
		/// Выделенные объекты
		/// </summary>
		public ArrayList Selected
		{
			// Returns the internal list itself, so any change a caller makes to it changes the
			// control's selection directly.
			get { return SelectedObjects; }
		}

		public EPersonalTab Tab
		{
			get { return m_Tab; }
			set { m_Tab = value; }
		}

        public EPersonalViewMode View
        {
            get
            {
                return m_View;
            }
            set
            {
                // Switching view mode creates GDI objects on first use, recomputes scrollbar
                // visibility, and asks the next RedrawFull to snap icons; it does not redraw by
                // itself.
                m_View = value;
                if (!m_GDIcreated)
                    CreateGDIObjects();
                UpdateScrolls();
                ArrangeIcons = true;
            }
        }

		#region Цвета

		public Color ColorBack
		{
			get { return c_Back; }
			set { c_Back = value; }
		}
		public Color ColorObjectBorder
		{
			get { return c_ObjectBorder; }
			set { c_ObjectBorder = value; }
		}
		public Color ColorLineSign
		{
			get { return c_LineSignBorder; }
			set { c_LineSignBorder = value; }
		}
		public Color ColorDescriptionText
		{
			get { return c_DescriptionText; }
			set { c_DescriptionText = value; }
		}
		public Color ColorSelectedField
		{
			get { return c_SelectedField; }
			set { c_SelectedField = value; }
		}
		public Color ColorSelectedObjectBorder
		{
			get { return c_SelectedObjectBorder; }
			set { c_SelectedObjectBorder = value; }
		}
		public Color ColorSelectionDashedRect
		{
			get { return c_SelectionDashedRect; }
			set { c_SelectionDashedRect = value; }
		}
		public Color ColorMovingObjectBorder
		{
			get { return c_MovingObjectBorder; }
			set { c_MovingObjectBorder = value; }
		}
		public Color ColorBackObjGrad1
		{
			get { return c_BackObj1; }
			set { c_BackObj1 = value; }
		}
		public Color ColorBackObjGrad2
		{
			get { return c_BackObj2; }
			set { c_BackObj2 = value; }
		}
		public Color ColorGroupText
		{
			get { return c_GroupText; }
			set { c_GroupText = value; }
		}

		#endregion

		#region Шрифты

		public Font FontGroup
		{
			get
			{
				// Falls back to the control's Font until a font is assigned. Whatever font is
				// assigned is replaced by CreateGDIObjects and disposed by DisposeGDIObjects.
				if (f_Group != null)
					return f_Group;
				else
					return this.Font;
			}
			set { f_Group = value; }
		}
		public Font FontNumber
		{
			get
			{
				if (f_Number != null)
					return f_Number;
				else
					return this.Font;
			}
			set { f_Number = value; }
		}
		public Font FontDescription
        {
			get
			{
                if (f_Description != null)
                    return f_Description;
                else
                    return this.Font;
            }
			set { f_Description = value; }
		}

		#endregion

		#region локальные поля

		// устанавливается, если при переходе обновляемся с массива юсеров
		private bool ArrangeIcons = true;

		/// <summary>
		/// Максимальная ширина ожидаемой картинки с представлением схемы
		/// </summary>
		private int m_SchemaMaxWidth = 300;

		/// <summary>
		/// Максимальная высота ожидаемой картинки с представлением схемы
		/// </summary>
		private int m_SchemaMaxHeight = 300;


		/// <summary>
		/// Максимальная видимая ширина текста, чтобы некрасиво не шевелилось, когда
		/// при скроллинге скролл то дергается, то выскакивает
		/// </summary>
		private int m_MaxTitleWidth = 150;

		/// <summary>
		/// Количество пикселов по вертикали или горизонтали, составлющих одно деление прокрутки
		/// </summary>
		private int m_ScrollPixel = 1;

		/// <summary>
		/// Малое изменение прокрутки
		/// </summary>
		private int m_ScrollSmall = 20;

		/// <summary>
		/// Величина, на которую надо увеличить максимум прокрутки 
		/// при достижении нижнего лимита прокрутки в процессе редактирования схем. 
		/// При просмотре не используется.
		/// </summary>
		private int m_ScrollAdd = 100;

        /// <summary>
        /// Координаты указателя мыши, когда было выведенно контекстное меню.
        /// </summary>
        private int PopupMouseX = -1;
        /// <summary>
        /// Координаты указателя мыши, когда было выведенно контекстное меню.
        /// </summary>
        private int PopupMouseY = -1;

		/// <summary>
		/// Массив объектов
		/// </summary>
		private ObjectPersonalItemCollection m_Objects = new ObjectPersonalItemCollection();
		/// <summary>
		/// Массив видимости+координат объектов
		/// </summary>
		private Hashtable m_ObjectSettingsHash = new Hashtable();

		#region Переменные-цвета

		/// <summary>
		/// Used for BackBrush, which fills bmp and unselected cells, and as the second operand of
		/// the XOR that gives c_MOB.
		/// </summary>
		private Color c_Back = Color.White;
		private Color c_ObjectBorder = Color.Black;
		private Color c_LineSignBorder = Color.Black;
		private Color c_DescriptionText = Color.Gray;
		/// <summary>
		/// Fill colour for the cells of selected and previously selected objects (b_Selected).
		/// </summary>
		private Color c_SelectedField = ClientColors.c_GridFocusedRowBackColor[0];
		private Color c_SelectedObjectBorder = Color.Gray;
		private Color c_SelectionDashedRect = Color.Black;
		private Color c_MovingObjectBorder = Color.Navy;
		private Color c_BackObj1 = Color.White;
		private Color c_BackObj2 = Color.White;
		private Color c_GroupText = Color.Black;

		#endregion

		/// <summary>
		/// Точка начала перемещения (для объекта)
		/// </summary>
		private Point m_MovingStartPoint = new Point();
		/// <summary>
		/// Точка начала перемещения (для курсора мыши)
		/// </summary>
		private Point m_MovingMouseStartPoint = new Point();

        /// <summary>
        /// lockobj guards the drawing into bmp in UpdateStateInControlThread; lockobjbi guards the
        /// BeginInvoke call in UpdateState.
        /// </summary>
        object lockobj = new object();
        object lockobjbi = new object();

        /// <summary>
        /// Empty means no filter. Otherwise DrawObject fades every object whose number and
        /// description both lack this text, ignoring case.
        /// </summary>
        private string m_SearchValue = "";

		#endregion

		/// <summary>
		/// InitializeComponent must run first: SetLanguage, the scrollbar setup and the pBox size
		/// read below all use the child controls it creates. GDI objects are not created here but
		/// later, on Load, resize or a View change.
		/// </summary>
		public PersonalList_test()
		{
			InitializeComponent();

            SetLanguage();

            UpdateStateH = new UpdateVisualStateHandler(UpdateStateInControlThread);

			// Opaque with AllPaintingInWmPaint means the control never erases its own background;
			// pBox_Paint covers the area from bmp instead.
			this.SetStyle(ControlStyles.DoubleBuffer | 
				ControlStyles.UserMouse | 
				ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.Selectable |
                ControlStyles.Opaque, true);

            this.MouseWheel += new MouseEventHandler(PersonalList_MouseWheel);

            ScrollH.ColorGroup = EColorGroup.Blue;
            ScrollV.ColorGroup = EColorGroup.Blue;

			// The initial viewport size becomes MaxX/MaxY, which CreateGDIObjects uses for the
			// first bmp before RedrawFull replaces it.
			Rectangle R = pBox.ClientRectangle;
			MaxX = R.Width;
			MaxY = R.Height;

			RealMaxX = 0;
			RealMaxY = 0;

			offsX = 0;
			offsY = 0;

			SetScrollBarParamsNew(R);

			StartSelection = new Point(0, 0);
			EndSelection = new Point(0, 0);

			TempStartSelection = new Point(0, 0);
			TempEndSelection = new Point(0, 0);

			SchemeF = new SchemeForm();
			SelectedObjects = new ArrayList(50);
			PreviousCoordMoving = new ArrayList(50);

			ReversFrameLock = new object();
			MovingFrameLock = new object();
		}

		#region DESIGN FUNCTIONS

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox SchemeBox;
		private lanvariaScrollH_up ScrollH;
		private lanvariaScrollV_up ScrollV;
		private System.Windows.Forms.PictureBox pBox;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem menuCall;
		private System.Windows.Forms.MenuItem menuSwitch;
		private System.Windows.Forms.MenuItem menuInConf;
		private System.Windows.Forms.MenuItem menuMessages;
		private System.Windows.Forms.MenuItem menuScreenshot;
		private System.Windows.Forms.MenuItem menuGhost;
		private System.Windows.Forms.MenuItem menuSort;
		private System.Windows.Forms.MenuItem menuMyList;
		private System.Windows.Forms.MenuItem menuProperties;
		private System.Windows.Forms.MenuItem menuMessageSend;
		private System.Windows.Forms.MenuItem menuMessageHistory;
		private System.Windows.Forms.MenuItem menuByName;
		private System.Windows.Forms.MenuItem menuByDescr;
		private System.Windows.Forms.MenuItem menuLine1;
		private System.Windows.Forms.MenuItem menuLine2;
		private System.Windows.Forms.MenuItem menuLine3;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Managed cleanup, the GDI objects included, runs only when disposing is true.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
				DisposeGDIObjects();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.ScrollH = new lanvariaScrollH_up();
			this.SchemeBox = new System.Windows.Forms.PictureBox();
			this.ScrollV = new lanvariaScrollV_up();
			this.pBox = new System.Windows.Forms.PictureBox();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuCall = new System.Windows.Forms.MenuItem();
			this.menuSwitch = new System.Windows.Forms.MenuItem();
			this.menuInConf = new System.Windows.Forms.MenuItem();
			this.menuLine1 = new System.Windows.Forms.MenuItem();
			this.menuMessages = new System.Windows.Forms.MenuItem();
			this.menuScreenshot = new System.Windows.Forms.MenuItem();
			this.menuGhost = new System.Windows.Forms.MenuItem();
			this.menuLine2 = new System.Windows.Forms.MenuItem();
			this.menuSort = new System.Windows.Forms.MenuItem();
			this.menuMyList = new System.Windows.Forms.MenuItem();
			this.menuProperties = new System.Windows.Forms.MenuItem();
			this.menuMessageSend = new System.Windows.Forms.MenuItem();
			this.menuMessageHistory = new System.Windows.Forms.MenuItem();
			this.menuByName = new System.Windows.Forms.MenuItem();
			this.menuByDescr = new System.Windows.Forms.MenuItem();
			this.menuLine3 = new System.Windows.Forms.MenuItem();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this.ScrollH);
			this.panel1.Controls.Add(this.SchemeBox);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 417);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(689, 17);
			this.panel1.TabIndex = 13;
			// 
			// ScrollH
			// 
			this.ScrollH.ArrowColor = System.Drawing.Color.Empty;
			this.ScrollH.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.ScrollH.BarColor = System.Drawing.Color.Empty;
			this.ScrollH.ColorGroup = EColorGroup.Blue;
			this.ScrollH.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ScrollH.EmptyColor = System.Drawing.Color.Empty;
			this.ScrollH.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(151)))), ((int)(((byte)(158)))), ((int)(((byte)(166)))));
			this.ScrollH.FramesPerSecond = 15;
			this.ScrollH.Horizontal = true;
			this.ScrollH.LargeChange = 10;
			this.ScrollH.Location = new System.Drawing.Point(0, 0);
			this.ScrollH.Maximum = 100;
			this.ScrollH.Minimum = 0;
			this.ScrollH.Name = "ScrollH";
			this.ScrollH.PageHeight = 100;
			this.ScrollH.PageTop = 0;
			this.ScrollH.ScreenHeight = 10;
			this.ScrollH.ScrollBarAutoSize = true;
			this.ScrollH.Size = new System.Drawing.Size(672, 17);
			this.ScrollH.SmallChange = 1;
			this.ScrollH.TabIndex = 14;
			this.ScrollH.Value = 0;
			this.ScrollH.Scroll += new ScrollEventHandler(this.ScrollH_Scroll);
			// 
			// SchemeBox
			// 
			this.SchemeBox.BackColor = System.Drawing.Color.Transparent;
			this.SchemeBox.Dock = System.Windows.Forms.DockStyle.Right;
			this.SchemeBox.Location = new System.Drawing.Point(672, 0);
			this.SchemeBox.Name = "SchemeBox";
			this.SchemeBox.Size = new System.Drawing.Size(17, 17);
			this.SchemeBox.TabIndex = 13;
			this.SchemeBox.TabStop = false;
			this.SchemeBox.Paint += new System.Windows.Forms.PaintEventHandler(this.SchemeBox_Paint);
			this.SchemeBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SchemeBox_MouseUp);
			this.SchemeBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SchemeBox_MouseDown);
			// 
			// ScrollV
			// 
			this.ScrollV.ArrowColor = System.Drawing.Color.Empty;
			this.ScrollV.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.ScrollV.BarColor = System.Drawing.Color.Empty;
			this.ScrollV.ColorGroup = EColorGroup.Blue;
			this.ScrollV.Dock = System.Windows.Forms.DockStyle.Right;
			this.ScrollV.EmptyColor = System.Drawing.Color.Empty;
			this.ScrollV.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(151)))), ((int)(((byte)(158)))), ((int)(((byte)(166)))));
			this.ScrollV.FramesPerSecond = 15;
			this.ScrollV.Horizontal = false;
			this.ScrollV.LargeChange = 10;
			this.ScrollV.Location = new System.Drawing.Point(672, 0);
			this.ScrollV.Maximum = 100;
			this.ScrollV.Minimum = 0;
			this.ScrollV.Name = "ScrollV";
			this.ScrollV.PageHeight = 100;
			this.ScrollV.PageTop = 0;
			this.ScrollV.ScreenHeight = 10;
			this.ScrollV.ScrollBarAutoSize = true;
			this.ScrollV.Size = new System.Drawing.Size(17, 417);
			this.ScrollV.SmallChange = 1;
			this.ScrollV.TabIndex = 14;
			this.ScrollV.Value = 0;
			this.ScrollV.Scroll += new ScrollEventHandler(this.ScrollV_Scroll);
			// 
			// pBox
			// 
			this.pBox.BackColor = System.Drawing.Color.Transparent;
			this.pBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pBox.Location = new System.Drawing.Point(0, 0);
			this.pBox.Name = "pBox";
			this.pBox.Size = new System.Drawing.Size(672, 417);
			this.pBox.TabIndex = 15;
			this.pBox.TabStop = false;
			this.pBox.Resize += new System.EventHandler(this.pBox_Resize);
			this.pBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pBox_Paint);
			this.pBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseUp);
			this.pBox.DoubleClick += new System.EventHandler(this.pBox_DoubleClick);
			this.pBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseMove);
			this.pBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseDown);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuCall,
            this.menuSwitch,
            this.menuInConf,
            this.menuLine1,
            this.menuMessages,
            this.menuScreenshot,
            this.menuGhost,
            this.menuLine2,
            this.menuSort,
            this.menuLine3,
            this.menuMyList,
            this.menuProperties});
			this.contextMenu.Popup += new EventHandler(this.contextMenu_Popup);
			// 
			// menuCall
			// 
			this.menuCall.Index = 0;
			this.menuCall.Text = "#Позвонить";
			this.menuCall.Click += new System.EventHandler(this.menuCall_Click);
			// 
			// menuSwitch
			// 
			this.menuSwitch.Index = 1;
			this.menuSwitch.Text = "#Переключить";
			this.menuSwitch.Click += new System.EventHandler(this.menuSwitch_Click);
			// 
			// menuInConf
			// 
			this.menuInConf.Index = 2;
			this.menuInConf.Text = "#В конференцию";
			this.menuInConf.Click += new System.EventHandler(this.menuInConf_Click);
			// 
			// menuLine1
			// 
			this.menuLine1.Index = 3;
			this.menuLine1.Text = "-";
			// 
			// menuMessages
			// 
			this.menuMessages.Index = 4;
			this.menuMessages.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuMessageSend,
            this.menuMessageHistory});
			this.menuMessages.Text = "#Сообщения";
			// 
			// menuScreenshot
			// 
			this.menuScreenshot.Index = 5;
			this.menuScreenshot.Text = "#Посмотреть экран";
			this.menuScreenshot.Visible = false;
			this.menuScreenshot.Click += new System.EventHandler(this.menuScreenshot_Click);
			// 
			// menuGhost
			// 
			this.menuGhost.Index = 6;
			this.menuGhost.Text = "#Подключиться к разговору";
			this.menuGhost.Click += new System.EventHandler(this.menuGhost_Click);
			// 
			// menuLine2
			// 
			this.menuLine2.Index = 7;
			this.menuLine2.Text = "-";
			// 
			// menuSort
			// 
			this.menuSort.Index = 8;
			this.menuSort.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuByName,
            this.menuByDescr});
			this.menuSort.Text = "#Сортировать";
			// 
			// menuMyList
			// 
			this.menuMyList.Index = 10;
			this.menuMyList.Text = "#В мой список";
			this.menuMyList.Click += new System.EventHandler(this.menuMyList_Click);
			// 
			// menuProperties
			// 
			this.menuProperties.Index = 11;
			this.menuProperties.Text = "#Свойства";
			this.menuProperties.Visible = false;
			this.menuProperties.Click += new System.EventHandler(this.menuProperties_Click);
			// 
			// menuMessageSend
			// 
			this.menuMessageSend.Index = 0;
			this.menuMessageSend.Text = "#Отправить";
			this.menuMessageSend.Click += new System.EventHandler(this.menuMessageSend_Click);
			// 
			// menuMessageHistory
			// 
			this.menuMessageHistory.Index = 1;
			this.menuMessageHistory.Text = "#История";
			this.menuMessageHistory.Click += new System.EventHandler(this.menuMessageHistory_Click);
			// 
			// menuByName
			// 
			this.menuByName.Index = 0;
			this.menuByName.Text = "#По номеру";
			this.menuByName.Click += new System.EventHandler(this.menuByName_Click);
			// 
			// menuByDescr
			// 
			this.menuByDescr.Index = 1;
			this.menuByDescr.Text = "#По наименованию";
			this.menuByDescr.Click += new System.EventHandler(this.menuByDescr_Click);
			// 
			// menuLine3
			// 
			this.menuLine3.Index = 9;
			this.menuLine3.Text = "-";
			// 
			// PersonalList
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pBox);
			this.Controls.Add(this.ScrollV);
			this.Controls.Add(this.panel1);
			this.Name = "PersonalList";
			this.Size = new System.Drawing.Size(689, 434);
			this.Load += new EventHandler(this.PersonalList_Load);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.PersonalList_KeyUp);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PersonalList_KeyDown);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}


        /// <summary>
        /// Replaces the '#'-prefixed designer texts with localized strings; the second argument of
        /// Lang.Get is the fallback text.
        /// </summary>
        private void SetLanguage()
        {
            menuProperties.Text = Lang.Get("cli.modules.office.personal.commands.properties", "Свойства");
            menuCall.Text = Lang.Get("cli.modules.office.personal.commands.call", "Позвонить");
            menuMyList.Text = Lang.Get("cli.modules.office.personal.commands.inmylist", "В мой список");
            menuSort.Text = Lang.Get("cli.modules.office.personal.commands.sort", "Сортировать");
            menuByName.Text = Lang.Get("cli.modules.office.personal.commands.bynumber", "По номеру");
            menuByDescr.Text = Lang.Get("cli.modules.office.personal.commands.byname", "По наименованию");
            menuSwitch.Text = Lang.Get("cli.modules.office.personal.commands.switch", "Переключить");
            menuMessages.Text = Lang.Get("cli.modules.office.personal.commands.messages", "Сообщения");
            menuMessageSend.Text = Lang.Get("cli.modules.office.personal.commands.send", "Отправить");
            menuMessageHistory.Text = Lang.Get("cli.modules.office.personal.commands.history", "История");
            menuScreenshot.Text = Lang.Get("cli.modules.office.personal.commands.screenshot", "Посмотреть экран");
            menuInConf.Text = Lang.Get("cli.modules.office.personal.commands.invitetoconf", "В конференцию");
            menuGhost.Text = Lang.Get("cli.modules.office.personal.commands.connecttoghost", "Подключиться к разговору");
        }



		/// <summary>
		/// Picks an icon resource name from the group type, then the user state. The name stays
		/// "null" for EIntNumberType.None and for any state not listed. Example: a Personal group
		/// that is Ready gets the group green icon, and a Dovel or RP group gets the fast icon
		/// whatever its state.
		/// </summary>
		private Bitmap GetIconByState(bool isgroup, int grouptype, EUserState ustate, bool selected)
		{
			string sname = "null";

			if(isgroup)
			{
				switch((EIntNumberType)grouptype)
				{
                    case EIntNumberType.None:
						break;
					case EIntNumberType.Dovel:
                        sname = "ICON_personal_small_fast";
						break;
					case EIntNumberType.IVR:
                        sname = "ICON_personal_small_ivr";
						break;
					case EIntNumberType.RP:
                        sname = "ICON_personal_small_fast";
						break;
					case EIntNumberType.Customer:
					case EIntNumberType.Personal:
						switch(ustate)
						{
							case EUserState.Offline:
								sname = "ICON_personal_small_group_cross";
								break;
							case EUserState.Dialing:
								sname = "ICON_personal_small_group_red";
								break;
							case EUserState.DND:
								sname = "ICON_personal_small_group_yellow";
								break;
							case EUserState.Away:
								sname = "ICON_personal_small_group_gray";
								break;
							case EUserState.Ready:
								sname = "ICON_personal_small_group_green";
								break;
                            case EUserState.Busy:
                                sname = "ICON_personal_small_group_greencross";
                                break;
                            case EUserState.InConference:
                                sname = "ICON_personal_small_group_red";
                                break;
						}
						break;
				}
			}
			else
			{
				switch(ustate)
				{
					case EUserState.Offline:
						sname = "ICON_personal_small_cross";
						break;
					case EUserState.Dialing:
						sname = "ICON_personal_small_red";
						break;
					case EUserState.DND:
						sname = "ICON_personal_small_yellow";
						break;
					case EUserState.Away:
						sname = "ICON_personal_small_gray";
						break;
					case EUserState.Ready:
						sname = "ICON_personal_small_green";
						break;
                    case EUserState.Busy:
                        sname = "ICON_personal_small_greencross";
                        break;
                    case EUserState.InConference:
                        sname = "ICON_personal_small_red";
                        break;
				}
			}
			return XmlResource.GetImageByName(sname);
        }

		/// <summary>
		/// Groups are always drawn black. Individuals are coloured by state, with DarkGray for
		/// Offline, Away and Busy; DrawObject relies on that exact brush to tell these states
		/// apart.
		/// </summary>
		private Brush GetBrushByState(bool isgroup, EUserState ustate, bool selected)
		{
			Brush B = Brushes.Black;

			if(isgroup)
			{
				B = Brushes.Black;
			}
			else
			{
				switch(ustate)
				{
					case EUserState.Offline:
						B = Brushes.DarkGray;
						break;
					case EUserState.Dialing:
						B = Brushes.Red;
						break;
					case EUserState.DND:
						B = Brushes.Gold;
						break;
					case EUserState.Away:
						B = Brushes.DarkGray;
						break;
					case EUserState.Ready:
						B = Brushes.Black;
						break;
                    case EUserState.Busy:
                        B = Brushes.DarkGray;
                        break;
                    case EUserState.InConference:
                        B = Brushes.Red;
                        break;
				}
			}

			return B;
		}

		#endregion
		
		/// <summary>
		/// Setting a colour or font property does not rebuild brushes or pens, so this must be
		/// called afterwards for the change to show.
		/// </summary>
		public void UpdateGDI()
		{
			DisposeGDIObjects();
			CreateGDIObjects();
		}

		#region Create / Dispose / Set GDI

		/// <summary>
		/// Builds every brush, pen, font and bitmap the drawing code uses and sets m_GDIcreated.
		/// The Math.Max calls below keep bitmap sizes at least 1x1, because a zero-sized Bitmap
		/// cannot be constructed.
		/// </summary>
		private void CreateGDIObjects()
		{
			// Releases any cursor confinement left over from a selection or drag.
			Cursor.Clip = CGraphic.ScreenBounds;

			int width = Math.Max(MaxX, 1);
			int height = Math.Max(MaxY, 1);

			bmp = new Bitmap(width, height);

			Rectangle r = pBox.ClientRectangle;

			width = Math.Max(r.Width, 1);
			height = Math.Max(pBox.ClientRectangle.Height, 1);

			bmpT = new Bitmap(width, height);

			BackBrush = new SolidBrush(c_Back);
			b_DescriptionText = new SolidBrush(c_DescriptionText);
			b_Selected = new SolidBrush(c_SelectedField);
			// The gradient spans exactly one icon cell, StaticPView.m_ListSizeIconX by
			// m_ListSizeIconY.
			BrushBackObject = new LinearGradientBrush(new Rectangle(0, 0, StaticPView.m_ListSizeIconX, StaticPView.m_ListSizeIconY), c_BackObj1, c_BackObj2, LinearGradientMode.Vertical);
			TempPen = new Pen(Color.LightGreen);

			f_Number = CGraphic.GetFont(8.0f);
			f_Description = CGraphic.GetFont(8.0f);
			f_Group = CGraphic.GetFont(8.0f);

			SFormat = new StringFormat();

			SFormat.Alignment = StringAlignment.Center;
		
			// With the default Navy (FF000080) and White (FFFFFFFF) the XOR gives 00FFFF7F.
			c_MOB = Color.FromArgb(c_MovingObjectBorder.ToArgb() ^ c_Back.ToArgb());
			MovingBorderPen = new Pen(c_MOB, 1.0f);

			m_GDIcreated = true;
		}

		/// <summary>
		/// Disposes each object that exists but neither clears the fields nor resets m_GDIcreated;
		/// UpdateGDI recreates them straight away.
		/// </summary>
		private void DisposeGDIObjects()
		{
			if(bmp != null)
				bmp.Dispose();
			if(bmpT != null)
				bmpT.Dispose();
			if(f_Group != null)
				f_Group.Dispose();
			if(f_Number != null)
				f_Number.Dispose();
			if(f_Description != null)
				f_Description.Dispose();
			if(BackBrush != null)
				BackBrush.Dispose();
			if(b_DescriptionText != null)
				b_DescriptionText.Dispose();
			if(b_Selected != null)
				b_Selected.Dispose();
			if(BrushBackObject != null)
				BrushBackObject.Dispose();	
			if(MovingBorderPen != null)
				MovingBorderPen.Dispose();
			if(TempPen != null)
				TempPen.Dispose();
		}

		/// <summary>
		/// Applied to every Graphics that draws into bmp, bmpT, the thumbnail or the screen, so
		/// text renders the same everywhere.
		/// </summary>
		private void SetRenderingForGraphics(Graphics G)
		{
			G.TextRenderingHint = CGraphic.TextRenderingHint;
			G.SmoothingMode = SmoothingMode.AntiAlias;
			G.TextContrast = 7;
		}

		#endregion

		/// <summary>
		/// Draws the hand icon at its native size. The icon object is locked while its size is
		/// read, the same pattern DrawObject uses.
		/// </summary>
		private void SchemeBox_Paint(object sender, PaintEventArgs e)
		{
			Bitmap IConSchema = XmlResource.GetImageByName("ICONS_hand1616");
			int width = 17;
			int height = 17;
			bool lockTaken = false;
			Bitmap thisLock = IConSchema;
			try
			{
				System.Threading.Monitor.Enter(thisLock, ref lockTaken);
				height = IConSchema.Height;
				width = IConSchema.Width;
			}
			finally
			{
				if(lockTaken) System.Threading.Monitor.Exit(thisLock);
			}
			CGraphic.DrawResourceImage(e.Graphics, IConSchema, new Rectangle(0, 0, width, height));	
		}

        /// <summary>
        /// Уложить иконки в сетку по возрастанию или убыванию номера (type != 1) или наименования (type == 1)
        /// </summary>
		private void SortIcons(int type, bool ascending)
		{
			// alKeys gets one entry per object, so a key shared by several objects appears several
			// times, while htHash maps each distinct key to all of its objects. Type 1 keys on the
			// description (SelfDescription when set), and any other type keys on NumberPrefix.
			ArrayList alKeys = new ArrayList();
			// ключ - номер или наименование, значение - список объектов с этим ключом
			Hashtable htHash = new Hashtable();
			int nPix = pBox.Width / StaticPView.m_ListCellX;
			// Rows per column: the box height minus the top and bottom offsets, divided by the
			// cell height. Example: height 434, offset 5 and cell 20 give 424 / 20 = 21 rows.
			int nPiy = (pBox.Height - StaticPView.m_ListOffsetY * 2) / StaticPView.m_ListCellY;
			int nOx = StaticPView.m_ListOffsetX;
			int nOy = -StaticPView.m_ListOffsetY;

			for(int i = 0; i < m_Objects.Count; i++)
			{
				CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
				string key = "";
				if(type == 1)
					key = (Obj.SelfDescription == "" ? Obj.Description : Obj.SelfDescription);
				else
					key = Obj.NumberPrefix;

				alKeys.Add(key);
				if(!htHash.Contains(key))
				{
					htHash.Add(key, new ArrayList());
				}
				ArrayList AL = htHash[key] as ArrayList;
				AL.Add(Obj);
			}
			// ArrayList.Sort compares the strings with the default comparer, and CompareTo below
			// uses the same ordering, so the duplicate checks match the sort.
			alKeys.Sort();

			string oldvalue = "";
			int track = 0;
			for(int i = 0; i < alKeys.Count; i++)
			{
				string key = "";
				if(ascending)
					key = (string)alKeys[i];
				else
					key = (string)alKeys[alKeys.Count - 1 - i];

				// A repeated key is skipped because the first time it appeared its whole htHash
				// list was laid out. Example: keys A, A, B ascending: A places both A objects, the
				// second A fails oldvalue < key and is skipped, then B is placed.
				if(i > 0)
				{
					// одинаковые ключи уже уложены
					if(ascending)
					{
						if(oldvalue.CompareTo(key) >= 0)
							continue;
					}
					else
					{
						if(oldvalue.CompareTo(key) <= 0)
							continue;
					}
				}
				oldvalue = key;

				ArrayList AL = htHash[key] as ArrayList;
				for(int j = 0; j < AL.Count; j++)
				{
					CObjectPersonal Obj = AL[j] as CObjectPersonal;
					// Hidden objects keep their coordinates and do not take up a grid cell.
					CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
					if(psetting.Visible)
					{
						// Cells fill column-major: track / nPiy is the column and track % nPiy is
						// the row. Example: with nPiy = 5, track 7 lands in column 1, row 2. If
						// the box is shorter than one cell plus both offsets, nPiy is kept at 1,
						// so each column holds one row.
						if(nPiy < 1)
							nPiy = 1;
						Obj.Left = (track / nPiy) * StaticPView.m_ListCellX + StaticPView.m_ListOffsetX;
						// nOy holds the negative top offset, so subtracting it adds m_ListOffsetY:
						// Top = row * cell height + offset.
						Obj.Top = (track % nPiy) * StaticPView.m_ListCellY - nOy;
						psetting.X = Obj.Left;
						psetting.Y = Obj.Top;
						track++;
					}
				}
			}
        }

        /// <summary>
        /// Расположить иконки 'по сетке' в соответствии с местом их создания
        /// </summary>
		private void RearrangeIcons(bool cellwidthchanged)
		{
			// Re-lays visible objects column-major with no gaps. After a column-width change it
			// keeps their current left-to-right, top-to-bottom order. Otherwise it keeps the order
			// of the grid cell each object snaps to, so two objects snapping to one cell land in
			// neighbouring cells.
			ArrayList alArrangeX = new ArrayList();
			ArrayList alFreeX = new ArrayList();
			// hash-table, where key is value from alArrangeX
			// and value is array list of CObjectPersonals
			// with specified key.
			Hashtable htHash = new Hashtable();
			int nPix = pBox.Width / StaticPView.m_ListCellX;
			int nPiy = (pBox.Height - StaticPView.m_ListOffsetY * 2) / StaticPView.m_ListCellY;
			int nOx = StaticPView.m_ListOffsetX;
			int nOy = -StaticPView.m_ListOffsetY;
			if(nPiy < 1)
				nPiy = 1;
			// PointComparer orders by Left, then Top, so columns are refilled in their previous
			// reading order.
			if(cellwidthchanged)
			{
				ArrayList SortedObjects = new ArrayList();
				for(int i = 0; i < m_Objects.Count; i++)
				{
					SortedObjects.Add(m_Objects[i]);
				}
				SortedObjects.Sort(new PointComparer());
				int cur = 0;
				for(int i = 0; i < SortedObjects.Count; i++)
				{
					CObjectPersonal Obj = SortedObjects[i] as CObjectPersonal;
					CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
					if(psetting.Visible)
					{
						Obj.Left = (cur / nPiy) * StaticPView.m_ListCellX + StaticPView.m_ListOffsetX;
						Obj.Top = (cur % nPiy) * StaticPView.m_ListCellY - nOy;
						psetting.X = Obj.Left;
						psetting.Y = Obj.Top;
						cur++;
					}
				}
				return;
			}

			#region arrange coordinates
			// collect data
			for(int i = 0; i < m_Objects.Count; i++)
			{
				CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
				Point ptprev = new Point(Obj.Left, Obj.Top);

				// Snaps the current position to the nearest grid cell, and the key below is built
				// from that cell.
				Point ptcur = GetPointArrangedCreating(ptprev);

				// The key is row + column * 1000, so a numeric sort orders by column first and row
				// second. Example: column 2, row 5 gives 2005, which sorts after column 1, row 40
				// (1040).
				int kkxx = (int)(ptcur.Y / StaticPView.m_ListCellY) + (int)(ptcur.X / StaticPView.m_ListCellX) * 1000;
				alArrangeX.Add(kkxx);
				if(!htHash.Contains(kkxx))
				{
					htHash.Add(kkxx, new ArrayList());
				}
				ArrayList AL = htHash[kkxx] as ArrayList;
				AL.Add(Obj);
			}
			alArrangeX.Sort();
			int oldvalue = -1;
			int track = 0;
			for(int i = 0; i < alArrangeX.Count; i++)
			{
				int kkzz = (int)alArrangeX[i];
				// The keys are sorted ascending, so a repeat of the previous key fails this test
				// and its objects, already placed from the htHash list, are not placed again.
				if(oldvalue < kkzz) 
				{
					oldvalue = kkzz;

					// get X and Y from value
					ArrayList AL = htHash[kkzz] as ArrayList;
					for(int j = 0; j < AL.Count; j++)
					{
						CObjectPersonal Obj = AL[j] as CObjectPersonal;
						CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
						if(psetting.Visible)
						{
							Obj.Left = (track / nPiy) * StaticPView.m_ListCellX + StaticPView.m_ListOffsetX;
							Obj.Top = (track % nPiy) * StaticPView.m_ListCellY - nOy;
							psetting.X = Obj.Left;
							psetting.Y = Obj.Top;
							track++;
						}
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Перерисовка всего массива объектов
		/// с корректировкой позиции на странице 
		/// </summary>
		private void RedrawFull()
		{
			// Rebuilds bmp from scratch. It measures the extents, shifts objects off negative
			// coordinates, optionally snaps them to the grid, compacts them outside Free view,
			// sets the scroll ranges, and then paints every object. It does not repaint the
			// screen; RedrawFullSelf does both.
			if(m_Objects == null)
				return;
			if(bmp != null)
				bmp.Dispose();
			bmp = null;

			#region Определяем максимальные размеры по X и Y
			RealMinX = 10000;
			RealMinY = 10000;

			RealMaxX = 0;
			RealMaxY = 0;
			
			int cX = -StaticPView.m_ListOffsetX;
			int x = 0;
			for(int i = 0; i < m_Objects.Count; i++)
			{
				CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
				CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
				if(psetting.Visible)
				{
					// Right extent is the cell's left edge plus a full cell and the side offset;
					// left extent is the left edge minus the offset.
					x = Obj.Left + StaticPView.m_ListCellX + StaticPView.m_ListOffsetX;
					if(RealMaxX < x)
						RealMaxX = x;
					x = Obj.Left - StaticPView.m_ListOffsetX;
					if(RealMinX > x)
						RealMinX = x;

					x = Obj.Top + StaticPView.m_ListSizeIconY + 35;
					if(RealMaxY < x)
						RealMaxY = x;
					x = Obj.Top - StaticPView.m_ListOffsetY;
					if(RealMinY > x)
						RealMinY = x;
				}
			}

			// When any visible object lies above or left of the offset, every object, hidden ones
			// included, is shifted by the overhang and its settings updated. Example: RealMinX =
			// -30 moves each Left right by 30 and raises RealMaxX by 30.
			if(RealMinX < 0 || RealMinY < 0)
			{
				for(int i = 0; i < m_Objects.Count; i++)
				{
					CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
					if(RealMinX < 0)
						Obj.Left -= RealMinX;
					if(RealMinY < 0)
						Obj.Top -= RealMinY;
					CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
					psetting.X = Obj.Left;
					psetting.Y = Obj.Top;
				}
				if(RealMinX < 0)
				{
					RealMaxX -= RealMinX;
					RealMinX = 0;
				}
				if(RealMinY < 0)
				{
					RealMaxY -= RealMinY;
					RealMinY = 0;
				}
			}

            #region Расположение иконок по сетке
            // arrange icons
            if (ArrangeIcons)
            {
                for (int i = 0; i < m_Objects.Count; i++)
                {
                    CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
                    // Rounds Left to the nearest column after removing the side offset, then adds
                    // the offset back. Example: offset 10, cell 150, Left 240: (240 - 10) / 150 =
                    // 1.53, which rounds to 2, giving 310. Math.Round rounds an exact .5 to the
                    // even neighbour.
                    Obj.Left = (int)Math.Round(((float)(Obj.Left + cX) / StaticPView.m_ListCellX), 0) * StaticPView.m_ListCellX - cX;
                    // Top is rounded on the raw value and then shifted by the top offset. Example:
                    // cell 20, offset 5, Top 47: 2.35 rounds to 2, giving 45.
                    Obj.Top = (int)Math.Round(((float)Obj.Top / StaticPView.m_ListCellY), 0) * StaticPView.m_ListCellY + StaticPView.m_ListOffsetY;
                }
            }
            #endregion

			#region Подвинем все остальные иконки так, чтобы они не накладывались на новую группу
			// Outside Free view the grid is compacted, so the extents are measured again and the
			// scroll maxima set to whichever is larger, the content or the end of the current
			// viewport.
			if(m_View != EPersonalViewMode.Free)
			{
				RearrangeIcons(false);

				RealMaxX = 0;
				RealMaxY = 0;
				for(int i = 0; i < m_Objects.Count; i++)
				{
					CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
					CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
					if(psetting.Visible)
					{
						x = Obj.Left + StaticPView.m_ListCellX + StaticPView.m_ListOffsetX;
						if(RealMaxX < x)
							RealMaxX = x;
						
						x = Obj.Top + StaticPView.m_ListSizeIconY + 35;
						if(RealMaxY < x)
							RealMaxY = x;
					}
				}

				if(ScrollH.Maximum < RealMaxX)
					ScrollH.Maximum = RealMaxX;
				if(ScrollV.Maximum < RealMaxY)
					ScrollV.Maximum = RealMaxY;

				Rectangle _newrect = pBox.ClientRectangle;
				ScrollH.Maximum = Math.Max(RealMaxX, offsX + _newrect.Width);
				// LargeChange is one viewport in scroll units; with m_ScrollPixel = 1 it equals
				// the viewport width in pixels.
				ScrollH.LargeChange = _newrect.Width / m_ScrollPixel;
				ScrollV.Maximum = Math.Max(RealMaxY, offsY + _newrect.Height);
				ScrollV.LargeChange = _newrect.Height / m_ScrollPixel;
			}
			else
			{
				// In Free view the maxima are first raised to the content size, then lowered to
				// the larger of the content and the viewport end when the content is smaller.
				if(ScrollH.Maximum < RealMaxX)
					ScrollH.Maximum = RealMaxX;
				if(ScrollV.Maximum < RealMaxY)
					ScrollV.Maximum = RealMaxY;

				Rectangle _newrect = pBox.ClientRectangle;
				if(RealMaxX < ScrollH.Maximum)
				{
					ScrollH.Maximum = Math.Max(RealMaxX, offsX + _newrect.Width);
					ScrollH.LargeChange = _newrect.Width / m_ScrollPixel;
				}
				if(RealMaxY < ScrollV.Maximum)
				{
					ScrollV.Maximum = Math.Max(RealMaxY, offsY + _newrect.Height);
					ScrollV.LargeChange = _newrect.Height / m_ScrollPixel;
				}
			}
			#endregion
			#endregion

			#region Создание новой картинки
			// The 2 spare pixels cover the 1-pixel shift pBox_Paint applies when it reads from
			// bmp.
			bmp = new Bitmap(ScrollH.Maximum + 2, ScrollV.Maximum + 2);
			Graphics G = Graphics.FromImage(bmp);
			SetRenderingForGraphics(G);

			RedrawObjects(G, true);

			// Draws a small three-line tick at the top, at the first column border that
			// pBox_MouseMove treats as a resize handle (cell end minus 8 pixels).
			int ConstremX = StaticPView.m_ListOffsetX + StaticPView.m_ListCellX - 7;

			G.DrawLine(Pens.LightGray, ConstremX-1, 0, ConstremX, 5);
            G.DrawLine(Pens.LightGray, ConstremX, 0, ConstremX, 5);
			G.DrawLine(Pens.LightGray, ConstremX+1, 0, ConstremX, 5);

			G.Dispose();
			#endregion
		}

		/// <summary>
		/// Resizes bmp to the larger of content extent and scroll maximum, fills it with the
		/// background and copies the old image to its top-left corner, so earlier drawing survives
		/// without redrawing objects.
		/// </summary>
		private void RedrawCopy()
		{
			Bitmap oldbmp = bmp;
			bmp = new Bitmap(Math.Max(RealMaxX, ScrollH.Maximum), Math.Max(RealMaxY, ScrollV.Maximum));
			Graphics bitG = Graphics.FromImage(bmp);
			SetRenderingForGraphics(bitG);
			bitG.FillRectangle(BackBrush, 0, 0, bmp.Width, bmp.Height);
			bitG.DrawImageUnscaled(oldbmp, 0,  0);
			oldbmp.Dispose();
			oldbmp = null;
			bitG.Dispose();
		}

		/// <summary>
		/// Exceptions from the rebuild or repaint are logged and swallowed, so a failure leaves the
		/// previous screen content.
		/// </summary>
		public void RedrawFullSelf()
		{
			try
			{
				RedrawFull();
				ShowBitmapSelf();
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}

		}

		/// <summary>
		/// Нарисовать объекты в контексте G
		/// </summary>
		/// <param name="DrawSelected">Нарисовать выделенные?</param>
		/// <param name="G">Контекст</param>
		private void RedrawObjects(Graphics G, bool DrawSelected)
		{
			// Clears the whole bitmap first, so objects removed since the last draw disappear.
			// Objects are drawn in list order, so later objects paint over earlier ones.
			G.FillRectangle(BackBrush, 0, 0, bmp.Width, bmp.Height);
			for(int i = 0; i < m_Objects.Count; i++)
			{
				CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
				if(!DrawSelected && Obj.Selected)
					continue;
				
				DrawObject(G, Obj, true);
			}
		}

		/// <summary>
		/// Нарисовать объект в текущую сессию контекста bmpG
		/// </summary>
		/// <param name="obj">Объект</param>
		/// <param name="DrawTitles">Рисовать надпись?</param>
		private void DrawObject(Graphics G, CObjectPersonal obj, bool DrawTitles)
		{
			// An object counts as highlighted when it is selected now or was kept selected from an
			// earlier operation (PrevSelected).
			DrawObject(G, obj, DrawTitles, obj.Selected || obj.PrevSelected);
		}

		/// <summary>
		/// Нарисовать объект в текущую сессию контекста bmpG
		/// </summary>
		/// <param name="obj">Объект</param>
		/// <param name="DrawTitles">Рисовать надпись?</param>
		private void DrawObject(Graphics G, CObjectPersonal obj, bool DrawTitles, bool Selected)
		{
			// Hidden objects are skipped here only on the MyList tab.
			if(m_Tab == EPersonalTab.MyList)
			{
				CPersonalSettings psetting = m_ObjectSettingsHash[obj.NumberId] as CPersonalSettings;
				if(!psetting.Visible)
					return;
			}

            string number = obj.Number.Name;
            string description = (obj.SelfDescription == string.Empty ? 
                obj.Description : obj.SelfDescription);

            bool tofade = false;
            // An object fades when neither its number nor its description contains the search
            // text, ignoring case. Example: search "12" leaves number "1205" unfaded.
            if (m_SearchValue != string.Empty)
            {
                tofade = number.ToLower().IndexOf(m_SearchValue.ToLower()) < 0 &&
                          description.ToLower().IndexOf(m_SearchValue.ToLower()) < 0;
            }

            // White at alpha 170 of 255; painting it over the icon and texts washes them out
            // without hiding them.
            Color cc = Color.FromArgb(170, 255, 255, 255);

            Brush bb = new SolidBrush(cc);

			Bitmap IConSchema = null;
			IConSchema = GetIconByState(obj.IsGroup, obj.GroupType, obj.UserState, obj.Selected);

			int height = 0;
			int width = 0;
            bool lockTaken = false;
            Bitmap thisLock = IConSchema;
            try
            {
                System.Threading.Monitor.Enter(thisLock, ref lockTaken);
                height = IConSchema.Height;
                width = IConSchema.Width;
			}
			finally
			{
                if (lockTaken) System.Threading.Monitor.Exit(thisLock);
             }

			Brush iBrush = GetBrushByState(obj.IsGroup, obj.UserState, obj.Selected);
			// Text for Offline, Away and Busy stays gray; for all other states the description is
			// black and only the number carries the state colour.
			Brush T_iBrush = iBrush == Brushes.DarkGray ? iBrush : Brushes.Black;

			Brush BackBrush;
			if(obj.Selected || obj.PrevSelected)
				BackBrush = b_Selected;
			else
				BackBrush = this.BackBrush;

            // Repaints the cell background first, so a single object can be redrawn into bmp over
            // its old image.
            G.FillRectangle(BackBrush, obj.Left, obj.Top, StaticPView.m_ListSizeIconX + 2, StaticPView.m_ListSizeIconY);

            // The icon is placed 2 pixels from the left and centred vertically. Example: cell
            // height 20 and icon height 16 put it 2 pixels below Top.
            Rectangle r = new Rectangle(obj.Left + 2, obj.Top + (StaticPView.m_ListSizeIconY - height) / 2, width, height);
            CGraphic.DrawResourceImage(G, IConSchema, r);
            if (tofade) {
                r.Inflate(1, 1);
                G.FillRectangle(bb, r);
            }

			if(DrawTitles)
			{
				#region Рисуем НОМЕР
				// The number gets the icon width minus the 18 pixels kept for the state icon, with
				// an ellipsis when it does not fit.
				SizeF sz = G.MeasureString(number, f_Number, StaticPView.m_ListSizeIconX - 18, ClientStatic.SF_NearNear_dots);
                float _x = obj.Left + 18;
                float _y = obj.Top + (StaticPView.m_ListSizeIconY - sz.Height) / 2;
				RectangleF _r = new RectangleF(_x, _y, sz.Width, sz.Height);

				G.DrawString(number, f_Number, iBrush, _r, ClientStatic.SF_NearNear_dots);

                if (tofade) {
                    G.FillRectangle(bb, _r);
                }
				#endregion

				// Descriptions start after the wider of this number and the shared
				// m_ListMaxNumberWidth from RefreshView, so they line up across cells unless a
				// number is unusually long.
				int wd1 = (int)Math.Ceiling(sz.Width);
 				int wd2 = StaticPView.m_ListMaxNumberWidth;
				int wd = Math.Max(wd1, wd2);

				#region Рисуем ПОДПИСЬ
				SizeF sz2 = G.MeasureString(description, f_Description, StaticPView.m_ListSizeIconX - 18 - 5 - wd, ClientStatic.SF_NearNear_dots);
                _x = obj.Left + 18 + wd + 5;
				_y = obj.Top + (StaticPView.m_ListSizeIconY - sz2.Height) / 2;
				_r = new RectangleF(_x, _y, StaticPView.m_ListSizeIconX - 18 - 5 - wd, sz2.Height);

                Brush T_Selected = Brushes.White;
                Brush T_BackSelected = new SolidBrush(ClientColors.c_WeekGridFillColor[0]);
                // Draws the description with any occurrences of the search text highlighted in
                // white on the week-grid fill colour.
                CGraphic.DrawHighlightedText(G, description, m_SearchValue, f_Description, _r, T_iBrush, T_Selected, T_BackSelected, ClientStatic.SF_NearNear_dots);
                T_BackSelected.Dispose();

                if (tofade) {
                    G.FillRectangle(bb, _r);
                }

				#endregion
			}
		}

		#region Events
		/// <summary>
		/// Copies the clip rectangle from bmp, shifted by the scroll offsets and one pixel.
		/// Example: clip (0, 0, 100, 50) with offsets (200, 40) reads bmp from (201, 41).
		/// </summary>
		private void pBox_Paint(object sender, PaintEventArgs e)
		{
			SetRenderingForGraphics(e.Graphics);

			Rectangle R_S = new Rectangle(
				e.ClipRectangle.Left + 1 + offsX,
				e.ClipRectangle.Top + 1 + offsY,
				e.ClipRectangle.Width, e.ClipRectangle.Height);
			Rectangle R = e.ClipRectangle;
			e.Graphics.DrawImage(bmp, R, R_S, GraphicsUnit.Pixel);	

			// NO FRAMES! THE DRAWING AREA IS INVALIDATED!
			ReversFrameDrawn = false;
			MovingFrameDrawn = false;
			ResizeLineDrawn = false;

			// At design time the picture box is painted plain white over the copied image.
			if(this.DesignMode) e.Graphics.FillRectangle(Brushes.White, pBox.ClientRectangle);
		}

		/// <summary>
		/// Invalidate followed by Update makes the repaint happen synchronously, before the caller
		/// continues.
		/// </summary>
		private void ShowBitmapSelf()
		{
			pBox.Invalidate();
			pBox.Update();
		}

		#endregion

		#region DRAGGING FUNCTIONS

		#region Draw / Clear LOCKED

		/// <summary>
		/// Draw dynamic selection frame for objects.
		/// </summary>
		private void DrawMovingFrame()
		{
			// Draws XOR outlines of the selected objects directly on the screen, in screen
			// coordinates, and records each drawn side in PreviousCoordMoving so ClearMovingFrame
			// can erase exactly those lines by drawing them again. Objects entirely outside the
			// viewport get no outline.
			if(MovingFrameDrawn)
				return;

			PreviousCoordMoving.Clear();
			for(int i = 0; i < SelectedObjects.Count; i++)
			{
				CObjectPersonal Obj = (CObjectPersonal)SelectedObjects[i];
				
				Rectangle Rct = new Rectangle(Obj.Left - offsX - 1, Obj.Top - offsY - 1, StaticPView.m_ListSizeIconX, StaticPView.m_ListSizeIconY);
				Rct = pBox.RectangleToScreen(Rct);
				Rectangle ScrR = pBox.RectangleToScreen(pBox.ClientRectangle);

				// An outline fully inside the viewport gets all four sides.
				if(ScrR.Contains(Rct))
				{
					Point P1 = new Point(Rct.Left, Rct.Top);
					Point P2 = new Point(Rct.Right, Rct.Top);
					Point P3 = new Point(Rct.Right, Rct.Bottom);
					Point P4 = new Point(Rct.Left, Rct.Bottom);

					ControlPaint.DrawReversibleLine(P1, P2, c_MOB);
					ControlPaint.DrawReversibleLine(P2, P3, c_MOB);
					ControlPaint.DrawReversibleLine(P3, P4, c_MOB);
					ControlPaint.DrawReversibleLine(P4, P1, c_MOB);

					lanvaria.Objects.CLines4 L4l = new lanvaria.Objects.CLines4(P1, P2, P3, P4, true, true, true, true);						
					PreviousCoordMoving.Add(L4l);					
				}
				else if(ScrR.IntersectsWith(Rct))
				{
					// A partly visible outline is clipped to the viewport, and every side lying on
					// or past a viewport edge is dropped. Example: an outline starting left of the
					// viewport is cut at its left edge, and its left side (P4 to P1) is not drawn.
					bool l1 = true, l2 = true, l3 = true, l4 = true;

					if(Rct.Left <= ScrR.Left)
					{
						Rct.Width = Rct.Width - ScrR.Left + Rct.Left;
						Rct.Offset(ScrR.Left - Rct.Left, 0);
						l4 = false;
					}
					if(Rct.Top <= ScrR.Top)
					{
						Rct.Height = Rct.Height - ScrR.Top + Rct.Top;
						Rct.Offset(0, ScrR.Top - Rct.Top);
						l1 = false;
					}
					if(Rct.Right >= ScrR.Right)
					{
						Rct.Width = Rct.Width - Rct.Right + ScrR.Right;
						l2 = false;
					}
					if(Rct.Bottom >= ScrR.Bottom)
					{
						Rct.Height = Rct.Height - Rct.Bottom + ScrR.Bottom;
						l3 = false;
					}
					if(l1 || l2 || l3 || l4)
					{
						Point P1 = new Point(Rct.Left, Rct.Top);
						Point P2 = new Point(Rct.Right, Rct.Top);
						Point P3 = new Point(Rct.Right, Rct.Bottom);
						Point P4 = new Point(Rct.Left, Rct.Bottom);

						if(l1)
							ControlPaint.DrawReversibleLine(P1, P2, c_MOB);
						if(l2)
							ControlPaint.DrawReversibleLine(P2, P3, c_MOB);
						if(l3)
							ControlPaint.DrawReversibleLine(P3, P4, c_MOB);
						if(l4)
							ControlPaint.DrawReversibleLine(P4, P1, c_MOB);

						lanvaria.Objects.CLines4 L4l = new lanvaria.Objects.CLines4(P1, P2, P3, P4, l1, l2, l3, l4);						
						PreviousCoordMoving.Add(L4l);
					}
				}
			}

			MovingFrameDrawn = true;
		}

		/// <summary>
		/// Clear dynamic selection frame for objects.
		/// </summary>
		private void ClearMovingFrame()
		{
			// Drawing the recorded lines again with the same XOR colour restores the pixels
			// underneath. The flag is cleared first, so a second call does nothing.
			if(!MovingFrameDrawn)
				return;

			MovingFrameDrawn = false;
			for(int i = 0; i < PreviousCoordMoving.Count; i++)
			{
				lanvaria.Objects.CLines4 L4l = PreviousCoordMoving[i] as lanvaria.Objects.CLines4;
				if(L4l.l1)
					ControlPaint.DrawReversibleLine(L4l.p1, L4l.p2, c_MOB);
				if(L4l.l2)
					ControlPaint.DrawReversibleLine(L4l.p2, L4l.p3, c_MOB);
				if(L4l.l3)
					ControlPaint.DrawReversibleLine(L4l.p3, L4l.p4, c_MOB);
				if(L4l.l4)
					ControlPaint.DrawReversibleLine(L4l.p4, L4l.p1, c_MOB);

				PreviousCoordMoving[i] = null;				
			}

			PreviousCoordMoving.Clear();
		}

		/// <summary>
		/// Draw dynamic selection frame.
		/// </summary>
		private void DrawReversibleFrame()
		{
			#region LOCKEDcode
			// Converts the selection corners from bitmap coordinates to screen coordinates and
			// clamps the start corner to the viewport. The rectangle is kept in
			// LastReversibleFrameS/L so the clear call can XOR exactly the same frame.
			if(ReversFrameDrawn)
				return;

			bool lockTaken = false;
			object thisLock = ReversFrameLock;

			try
			{
				System.Threading.Monitor.Enter(thisLock, ref lockTaken);

				// PointToScreen gives screen coordinates of the bitmap point as if unscrolled;
				// subtracting the offsets below makes the point match what is on screen.
				LastReversibleFrameS = pBox.PointToScreen(StartSelection);
				LastReversibleFrameL = pBox.PointToScreen(EndSelection);

				LastReversibleFrameS.X -= offsX;
				LastReversibleFrameS.Y -= offsY;
				LastReversibleFrameL.X -= offsX;
				LastReversibleFrameL.Y -= offsY;
				Rectangle r = pBox.RectangleToScreen(pBox.ClientRectangle);

				if(LastReversibleFrameS.X < r.Left)
					LastReversibleFrameS.X = r.Left;
				if(LastReversibleFrameS.Y < r.Top)
					LastReversibleFrameS.Y = r.Top;
				if(LastReversibleFrameS.X > r.Left + r.Width)
					LastReversibleFrameS.X = r.Left + r.Width;
				if(LastReversibleFrameS.Y > r.Top + r.Height)
					LastReversibleFrameS.Y = r.Top + r.Height;

				Rectangle R = new Rectangle(
					LastReversibleFrameS.X, LastReversibleFrameS.Y,
					LastReversibleFrameL.X-LastReversibleFrameS.X,
					LastReversibleFrameL.Y-LastReversibleFrameS.Y);
				ControlPaint.DrawReversibleFrame(R, c_SelectionDashedRect, FrameStyle.Dashed);

				ReversFrameDrawn = true;
			}
			finally
			{
				// Ensure that the lock is released.
				if(lockTaken)
					System.Threading.Monitor.Exit(thisLock);
			}
			#endregion
		}

		/// <summary>
		/// Clears dynamic selection frame.
		/// </summary>
		private void ClearReversibleFrame()
		{
			#region LOCKEDcode
			// XORs the stored rectangle a second time, which erases the dashed frame drawn by
			// DrawReversibleFrame.
			if(!ReversFrameDrawn)
				return;

			bool lockTaken = false;
			object thisLock = ReversFrameLock;

			try
			{
				System.Threading.Monitor.Enter(thisLock, ref lockTaken);

				ReversFrameDrawn = false;

				Rectangle R_new = new Rectangle(
					LastReversibleFrameS.X, LastReversibleFrameS.Y, 
					LastReversibleFrameL.X-LastReversibleFrameS.X, 
					LastReversibleFrameL.Y-LastReversibleFrameS.Y);
				ControlPaint.DrawReversibleFrame(R_new, c_SelectionDashedRect, FrameStyle.Dashed);
			}
			finally
			{
				// Ensure that the lock is released.
				if(lockTaken)
					System.Threading.Monitor.Exit(thisLock);
			}	
			#endregion
		}

		/// <summary>
		/// Draw dynamic ruler for resizing icons grid
		/// </summary>
		private void DrawResizeLine()
		{
			#region LOCKEDcode
			// Draws the column-resize guide as a dashed frame 2 pixels wide and the full pBox
			// height at X = XW. It reuses LastReversibleFrameS/L, so ClearResizeLine erases this
			// exact rectangle.
			if(ResizeLineDrawn)
				return;

			bool lockTaken = false;
			object thisLock = ReversFrameLock;

			try
			{
				System.Threading.Monitor.Enter(thisLock, ref lockTaken);

				Point L1 = pBox.PointToScreen(new Point(XW, 0));
				Point L2 = pBox.PointToScreen(new Point(XW, pBox.Height));

				Point L21 = new Point(L2.X + 1, L2.Y);

				Point L12 = new Point(L1.X - 1, L1.Y);

				LastReversibleFrameS = L12;
				LastReversibleFrameL = L21;

				
				Rectangle R_new = new Rectangle(
					LastReversibleFrameS.X, LastReversibleFrameS.Y, 
					LastReversibleFrameL.X - LastReversibleFrameS.X, 
					LastReversibleFrameL.Y - LastReversibleFrameS.Y);
				ControlPaint.DrawReversibleFrame(R_new, c_SelectionDashedRect, FrameStyle.Dashed);
			}
			finally
			{
				// Ensure that the lock is released.
				if(lockTaken)
					System.Threading.Monitor.Exit(thisLock);
			}
			ResizeLineDrawn = true;
			#endregion
		}

		/// <summary>
		/// Clears dynamic selection frame.
		/// </summary>
		private void ClearResizeLine()
		{
			#region LOCKEDcode
			// XORs the stored guide rectangle again to remove it.
			if(!ResizeLineDrawn)
				return;

			ResizeLineDrawn = false;

			bool lockTaken = false;
			object thisLock = ReversFrameLock;

			try
			{
				System.Threading.Monitor.Enter(thisLock, ref lockTaken);

				ReversFrameDrawn = false;

				Rectangle R_new = new Rectangle(
					LastReversibleFrameS.X, LastReversibleFrameS.Y, 
					LastReversibleFrameL.X-LastReversibleFrameS.X, 
					LastReversibleFrameL.Y-LastReversibleFrameS.Y);
				ControlPaint.DrawReversibleFrame(R_new, c_SelectionDashedRect, FrameStyle.Dashed);
			}
			finally
			{
				// Ensure that the lock is released.
				if(lockTaken)
					System.Threading.Monitor.Exit(thisLock);
			}	
			#endregion
		}

		#endregion

		/// <summary>
		/// m_SelfUpdate stops reentry, because changing panel and pBox sizes below can raise
		/// pBox_Resize, which calls UpdateScrolls again.
		/// </summary>
		private bool m_SelfUpdate = false;
		private void  UpdateScrolls()
		{
			if(m_SelfUpdate)
				return;
			m_SelfUpdate = true;

			// The vertical bar is always hidden and reset here. Icons fill each column down to the
			// box height before starting a new column, so content grows only to the right.
			ScrollV.Value = 0;
			offsY = 0;
			ScrollV.Visible = false;
			ScrollV.Width = 0;			
            
			int width = this.Width;
			int height = this.Height;
			int cont_x = StaticPView.m_ListCellX;
			int cont_y = StaticPView.m_ListCellY;
            // Compares grid capacity, columns times rows, with the number of visible objects,
            // using the control's own size. Example: width 689, offset 10 and cell 150 give 4
            // columns; height 434, offset 5 and cell 20 give 21 rows; 84 cells for 50 objects
            // hides the horizontal bar.
            if ((width - StaticPView.m_ListOffsetX) / cont_x * ((height - StaticPView.m_ListOffsetY * 2) / cont_y) > visibleobjects)
            {
                ScrollH.Value = 0;
                offsX = 0;
                panel1.Visible = false;
                // The freed strip is given to pBox so the grid uses the full height.
                int dif = panel1.Height;
                panel1.Height = 0;
                pBox.Height += dif;
            }
            else
            {
                panel1.Height = 17;
                panel1.Visible = true;
            }

			m_SelfUpdate = false;
		}

		/// <summary>
		/// Изменился соразмер - перегенерируем эскиз для прокрутки и перерисуем поле еще раз
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pBox_Resize(object sender, System.EventArgs e)
		{
			
			// Skips resizes while the box is hidden or has zero width.
			if(!pBox.Visible || pBox.ClientRectangle.Width == 0)
				return;

			if(!m_GDIcreated)
			{
				CreateGDIObjects();
			}

			UpdateScrolls();

			RedrawFullSelf();			
		}

        /// <summary>
        /// Initial scroll ranges cover exactly one viewport, with value 0 and small steps of
        /// m_ScrollSmall.
        /// </summary>
        private void SetScrollBarParamsNew(Rectangle R)
        {
			ScrollV.Maximum = R.Height / m_ScrollPixel;
			ScrollV.Minimum = 0;
			ScrollV.SmallChange = m_ScrollSmall;
			ScrollV.LargeChange = (R.Height + 1) / m_ScrollPixel;
			ScrollV.Value = 0;
			ScrollH.Maximum = R.Width / m_ScrollPixel;
			ScrollH.Minimum = 0;
			ScrollH.SmallChange = m_ScrollSmall;
			ScrollH.LargeChange = (R.Width + 1) / m_ScrollPixel ;
			ScrollH.Value = 0;
        }

		/// <summary>
		/// Sets the ranges from the larger of bitmap and viewport, and the values from the current
		/// offsets, all divided by m_ScrollPixel.
		/// </summary>
		private void SetScrollBarParams(Rectangle R)
		{
			ScrollV.Maximum = Math.Max(bmp.Height, R.Height) / m_ScrollPixel;
			ScrollV.Minimum = 0;
			ScrollV.SmallChange = m_ScrollSmall;
			ScrollV.LargeChange = R.Height / m_ScrollPixel;
			ScrollV.Value = offsY / m_ScrollPixel;
			ScrollH.Maximum = Math.Max(bmp.Width, R.Width) / m_ScrollPixel;
			ScrollH.Minimum = 0;
			ScrollH.SmallChange = m_ScrollSmall;
			ScrollH.LargeChange = R.Width / m_ScrollPixel ;
			ScrollH.Value = offsX / m_ScrollPixel;
		}

		/// <summary>
		/// ScrollH_Scroll
		/// </summary>
		private void ScrollH_Scroll(object sender, ScrollEventArgs e)
		{
			// In editor mode the horizontal range grows and shrinks with scrolling. The bitmap is
			// resized by RedrawCopy to match, and the offset is always taken from the bar's final
			// value.
			if(m_Editor)
			{
				// Скроллинг вправо
				if(e.Type == ScrollEventType.SmallIncrement)
				{
					// место прокрутки заканчивается
					if(ScrollH.Value >= ScrollH.Maximum - ScrollH.LargeChange + 1)
					{
						// Reached when the thumb is at the end (Value >= Maximum - LargeChange +
						// 1). The range grows by m_ScrollAdd, e.g. 100 pixels, and bmp is widened
						// to match.
						Rectangle R = pBox.ClientRectangle;
						ScrollH.Maximum = ScrollH.Maximum + m_ScrollAdd;
						ScrollH.LargeChange = R.Width / m_ScrollPixel;

						RedrawCopy();
					}
				}
				// Скроллинг влево
				else if(e.Type == ScrollEventType.SmallDecrement || e.NewValue < offsX)
				{
					Rectangle R = pBox.ClientRectangle;
					int i = 0;

					// The range shrinks in steps of m_ScrollAdd while the viewport end stays more
					// than 10 pixels past the content and the bitmap keeps at least m_ScrollAdd
					// spare beyond it. Example: offset 0, width 672, content 400, bitmap 900
					// shrinks once, then 800 fails 800 >= 772 + 100... and stops.
					if(offsX + R.Width > RealMaxX + 10 && bmp.Width >= offsX + R.Width + m_ScrollAdd + 0)
					{
						while(offsX + R.Width > RealMaxX + 10 && bmp.Width - i >= offsX + R.Width + m_ScrollAdd + 0)
						{
							i += m_ScrollAdd;
							ScrollH.Maximum = ScrollH.Maximum - m_ScrollAdd;
							ScrollH.LargeChange = R.Width / m_ScrollPixel;
						}
						RedrawCopy();
					}
				}
			}

			offsX = ScrollH.Value;
			ShowBitmapSelf();
		}

		/// <summary>
		/// ScrollV_Scroll
		/// </summary>
		private void ScrollV_Scroll(object sender, ScrollEventArgs e)
		{
			// Same growth and shrink rules as ScrollH_Scroll, applied to heights.
			if(m_Editor)
			{
				// Скроллинг вниз
				if(e.Type == ScrollEventType.SmallIncrement)
				{
					// место прокрутки заканчивается
					if(ScrollV.Value >= ScrollV.Maximum - ScrollV.LargeChange + 1)
					{
						Rectangle R = pBox.ClientRectangle;
						ScrollV.Maximum = ScrollV.Maximum + m_ScrollAdd;
						ScrollV.LargeChange = R.Height / m_ScrollPixel;

						RedrawCopy();
					}
				}
				// Скроллинг вверх
				else if(e.Type == ScrollEventType.SmallDecrement || e.NewValue < offsY)
				{
					Rectangle R = pBox.ClientRectangle;
					int i = 0;

					if(offsY + R.Height > RealMaxY + 10 && bmp.Height >= offsY + R.Height + m_ScrollAdd + 0)
					{
						while(offsY + R.Height > RealMaxY + 10 && bmp.Height - i >= offsY + R.Height + m_ScrollAdd + 0)
						{
							i += m_ScrollAdd;
							ScrollV.Maximum = ScrollV.Maximum - m_ScrollAdd;
							ScrollV.LargeChange = R.Height / m_ScrollPixel;
						}
						RedrawCopy();
					}
				}
			}

			offsY = ScrollV.Value;
			ShowBitmapSelf();
		}
		#endregion

		#region CLICK, DOUBLECLICK, MOVE, KEYS, RESIZE, POPUP, SORT BUTTONS
		
		/// <summary>
		/// Constrains a drag direction to horizontal, a 45-degree diagonal or vertical, using tan
		/// 30° ≈ 0.577 and tan 60° ≈ 1.732 as boundaries. Example from (0, 0): (10, 3) has slope
		/// 0.3 and becomes (10, 0); (10, 8) has 0.8 and becomes (10, 10); (2, 10) has 5 and becomes
		/// (0, 10). When the X values are equal the point is returned unchanged.
		/// </summary>
		private Point GetPointArranged(Point ptcur, Point ptprev)
		{
			Point ptres = new Point(ptcur.X, ptcur.Y);
            if (ptcur.X != ptprev.X)
            {
                float tg = (float)(ptcur.Y - ptprev.Y) / (float)(ptcur.X - ptprev.X);

                if (Math.Abs(tg) < Math.Tan(Math.PI / 6))
                {
                    ptres.Y = ptprev.Y;
                }
                else
                    if (Math.Abs(tg) < Math.Tan(Math.PI / 3))
                    {
                        // The sign of the Y difference times the X distance gives an exact
                        // 45-degree step; this branch only runs when the Y difference is non-zero,
                        // since slope 0 takes the first branch.
                        ptres.Y = ptprev.Y + (ptcur.Y - ptprev.Y) / 	Math.Abs(ptcur.Y - ptprev.Y) * Math.Abs(ptcur.X - ptprev.X);
                    }
                    else
                    {
                        ptres.X = ptprev.X;
                    }
            }
			return ptres;
		}

		/// <summary>
		/// Snaps a point to the nearest cell corner of the grid whose origin is at the side and top
		/// offsets.
		/// </summary>
		private Point GetPointArrangedCreating(Point ptcur)
		{
			int cX = -StaticPView.m_ListOffsetX;
			int cY = -StaticPView.m_ListOffsetY;
			Point ptres = new Point(ptcur.X, ptcur.Y);
			ptres.Offset(cX, cY);

			//верхнюю левую точку сетки принимаем за нуль
			//и оотсчитываем ячейку.
			int Rasn_x = (ptcur.X + cX) % StaticPView.m_ListCellX;
			// A remainder above half a cell means the next cell is closer. Example: offset 10,
			// cell 150, X 240: (240 - 10) % 150 = 80, which is over 75, becomes -70, and X snaps
			// to 310.
			if(Rasn_x > StaticPView.m_ListCellX / 2)
				Rasn_x -= StaticPView.m_ListCellX;
			int Rasn_y = (ptcur.Y + cY) % StaticPView.m_ListCellY;
			if(Rasn_y > StaticPView.m_ListCellY / 2)
				Rasn_y -= StaticPView.m_ListCellY;
			// Subtracting the signed remainders moves the point onto the cell corner in
			// offset-relative coordinates; the next line restores absolute coordinates.
			ptres.Offset(-Rasn_x, -Rasn_y);

			ptres.Offset(-cX, -cY);
			return ptres;
		}

		/// <summary>
		/// MouseDown
		/// </summary>
		private void pBox_MouseDown(object sender, MouseEventArgs e)
		{
			// Немедленное снятие фокуса с других элементов 
			// формы обеспечиваем путем назначения фокуса
			// непосредственно на PictureBox.
			// Таким образом обеспечивается однозначное 
			// выполнение действий.
			this.Focus();

			// A left press either starts a column resize, when hovering a border, or runs click
			// selection, which may enter moving or rubber-band mode. A right press selects under
			// the cursor, cancels every mode and opens the context menu.
			try
			{
				CObjectPersonal Obj = null;

				if(e.Button == MouseButtons.Left)
				{
					// m_IsRewidthCursor was set by pBox_MouseMove while the cursor hovered a
					// column border.
					if(m_IsRewidthCursor)
					{
						m_IsRewidthing = true;
						m_RewidthSizeX = StaticPView.m_ListCellX;
						m_RewidthStartX = e.X;
						XW = e.X;
						Cursor.Current = Cursors.SizeWE;

						DrawResizeLine();
					}
					else
					{
						Obj = MouseSingleSelection(sender, e);

                        if (Obj == null)
                        {
                            // Empty space was clicked: the rubber band starts at the click point
                            // and the cursor is confined to the picture box until mouse up.
                            if (m_IsSelecting)
                            {
                                DrawReversibleFrame();
                                Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
                            }
                        }
					}
				}
				else if(e.Button == MouseButtons.Right)
				{
					// Right-clicking an unselected object makes it the only selection, so the menu
					// acts on it; a right click on a selected object keeps the group.
					Obj = MouseSingleSelection(sender, e);

					m_IsMoving = false;
					m_IsSelecting = false;
					m_IsRewidthCursor = false;
					m_IsRewidthing = false;

					Cursor.Current = Cursors.Default;

                    PopupMouseX = e.X;
                    PopupMouseY = e.Y;

                    string sAdd = lanvaria.Objects.Lang.Get("cli.modules.office.personal.commands.inmylist", "В мой список");
                    string sRemove = lanvaria.Objects.Lang.Get("cli.modules.office.personal.commands.frommylist", "Удалить из моего списка");

					// popup menu stuff
					menuMyList.Text = m_Tab == EPersonalTab.MyList ? sRemove : sAdd;

                    menuInConf.Visible = PhoneActionBase.IsConnectedToConference;

                    // The menu position is converted from pBox coordinates to screen, then to the
                    // parent form's client area where the menu is shown.
                    contextMenu.Show((Control)this.ParentForm, this.ParentForm.PointToClient(pBox.PointToScreen(new Point(e.X, e.Y))));
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// MouseMove
		/// </summary>
		private void pBox_MouseMove(object sender, MouseEventArgs e)
		{
			// Outside editor mode the mouse only selects and opens menus; movement does nothing.
			try
			{
				if(!m_Editor)
					return;

				bool CtrlPressed = (ModifierKeys & Keys.Control) == Keys.Control;
				bool AltPressed = (ModifierKeys & Keys.Alt) == Keys.Alt;

				// Every XOR overlay is erased before anything moves or scrolls, and only the
				// overlay for the current mode is drawn again below.
				if(ReversFrameDrawn)
					ClearReversibleFrame();
				if(MovingFrameDrawn)
					ClearMovingFrame();
				if(ResizeLineDrawn)
					ClearResizeLine();

				if(m_IsRewidthing)
				{
					// The new cell width is the start width plus the drag distance, kept within 70
					// to 500 pixels. Example: cell 150, press at 300, cursor at 380 gives 230 and
					// the guide at 380; a cursor at 100 gives 70 and the guide at 220.
					m_RewidthSizeX = e.X - m_RewidthStartX + StaticPView.m_ListCellX;
					if(m_RewidthSizeX < 70)
						m_RewidthSizeX = 70;
					else if(m_RewidthSizeX > 500)
						m_RewidthSizeX = 500;

					Cursor.Current = Cursors.SizeWE;
					XW = m_RewidthStartX - StaticPView.m_ListCellX + m_RewidthSizeX;
					DrawResizeLine();
				}
				else if(m_IsSelecting || m_IsMoving)
				{
					// прокрутка поля при приближении курсора к краю
					Rectangle R = pBox.ClientRectangle;
					// Auto-scroll: within 10 pixels of an edge the view moves by one small step,
					// but only when that bar is visible and, going back, only when the offset is
					// above 0.
					ShouldOffsetX = 0;
					ShouldOffsetY = 0;
					if(e.X > R.Width - 10 && ScrollH.Visible)
						ShouldOffsetX = 20;
					if(e.Y > R.Height - 10 && ScrollV.Visible)
						ShouldOffsetY = 20;
					if(e.X < 10 && ScrollH.Visible)
						ShouldOffsetX = -20;
					if(e.Y < 10 && ScrollV.Visible)
						ShouldOffsetY = -20;
					if(ShouldOffsetX < 0 && offsX <= 0)
						ShouldOffsetX = 0;
					if(ShouldOffsetY < 0 && offsY <= 0)
						ShouldOffsetY = 0;
					if(ShouldOffsetX != 0 || ShouldOffsetY != 0)
						MoveImage(ShouldOffsetX, ShouldOffsetY);

					if(m_IsSelecting)
					{
						// The end point is stored in bitmap coordinates; the Temp points hold the
						// same rectangle with its corners ordered, which SelectObjects tests
						// against.
						EndSelection.X = e.X + offsX;
						EndSelection.Y = e.Y + offsY;

						TempStartSelection.X = Math.Min(StartSelection.X, EndSelection.X);
						TempStartSelection.Y = Math.Min(StartSelection.Y, EndSelection.Y);
						TempEndSelection.X = Math.Max(StartSelection.X, EndSelection.X);
						TempEndSelection.Y = Math.Max(StartSelection.Y, EndSelection.Y);

						SelectObjects();
						DrawReversibleFrame();
					}
					else if(m_IsMoving)
					{
						// Moving: the cursor is turned into bitmap coordinates; with Ctrl the drag
						// is constrained to horizontal, vertical or diagonal from the press point.
						Point ptMouse = new Point(e.X + offsX, e.Y + offsY);
						if(CtrlPressed)
						{
							ptMouse = GetPointArranged(ptMouse, m_MovingMouseStartPoint);
						}
						// Unless Alt is held, the top-left of the object the drag started on is
						// snapped to the grid and the cursor point is moved by the same amount, so
						// the whole selection moves in whole cells.
						if(!AltPressed)
						{
							// привязка к сетке
							Point ptShift = new Point(m_MovingMouseStartPoint.X - m_MovingStartPoint.X, m_MovingMouseStartPoint.Y - m_MovingStartPoint.Y);
							// ptShift is the gap between the press point and that object's
							// original corner, so subtracting it gives where the object would be.
							Point ptObj = new Point(ptMouse.X - ptShift.X, ptMouse.Y - ptShift.Y);
							ptObj = GetPointArrangedCreating(ptObj);
							ptMouse.X = ptObj.X + ptShift.X;
							ptMouse.Y = ptObj.Y + ptShift.Y;
						}

						// Objects move by the change since the previous event; TempStartSelection
						// holds the last applied point and starts at the press point set in
						// MouseSingleSelection.
						MoveSelectedObjects(ptMouse.X - TempStartSelection.X, ptMouse.Y - TempStartSelection.Y);
						TempStartSelection.X = ptMouse.X;
						TempStartSelection.Y = ptMouse.Y;
					}
				}
				else
				{
					// курсор над границей колонок?
					int column = (e.X - StaticPView.m_ListOffsetX) / StaticPView.m_ListCellX;
					// Column borders are taken 8 pixels before each cell end. Example: offset 10,
					// cell 150, X 151: column 0, right border 152, distance 1, so the resize
					// cursor is shown.
					int leftBorder = StaticPView.m_ListOffsetX + column * StaticPView.m_ListCellX - 8;
					int rightBorder = StaticPView.m_ListOffsetX + (column + 1) * StaticPView.m_ListCellX - 8;
					int distance = Math.Min(e.X - leftBorder, rightBorder - e.X);
					// Within 2 pixels of a border the next left press starts a column resize.
					if(Math.Abs(distance) < 2)
					{
						Cursor.Current = Cursors.SizeWE;
						m_IsRewidthCursor = true;
					}
					else
					{
						Cursor.Current = Cursors.Default;
						m_IsRewidthCursor = false;
					}
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// MouseUp
		/// </summary>
		private void pBox_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				// The cursor is unconfined on every button release, before the editor check.
				Cursor.Clip = CGraphic.ScreenBounds;

				if(!m_Editor)
					return;

				if(e.Button == MouseButtons.Left)
				{
					// A finished drag triggers a full rebuild, which also snaps the moved icons to
					// the grid and updates the scroll ranges.
					if(m_IsMoving && m_WasMoved)
					{
						MovingFrameDrawn = false;
						m_IsMoving = false;
						RedrawFullSelf();
						m_WasMoved = false;
						Cursor.Clip = CGraphic.ScreenBounds;
					}
					else if(m_IsSelecting)
					{
						ShowBitmapSelf();
						ClearReversibleFrame();
						Cursor.Clip = CGraphic.ScreenBounds;
					}
					else if(m_IsRewidthing)
					{
						ResizeLineDrawn = false;
						m_IsRewidthing = false;
						// The new width is stored in the shared view settings and the registry;
						// icon width is cell width minus padding, and icons are re-laid in their
						// current order before redrawing.
						StaticPView.m_ListCellX = m_RewidthSizeX;
						StaticPView.m_ListSizeIconX = m_RewidthSizeX - StaticPView.m_ListPaddingX;
						ClientStatic.Registry_Set("PersonalListCellWidth", m_RewidthSizeX);
						RearrangeIcons(true);
						RedrawFull();
					}

					// Objects still selected are marked PrevSelected, so a later rubber band with
					// Shift does not drop them when they fall outside its rectangle.
					for(int i = 0; i < m_Objects.Count; i++)
					{
						CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
						if(Obj.Selected)
							Obj.PrevSelected = true;
					}

					ShouldOffsetX = 0;
					ShouldOffsetY = 0;
					m_IsSelecting = false;
					m_IsMoving = false;
					m_IsRewidthing = false;
					m_IsRewidthCursor = false;
					Cursor.Current = Cursors.Default;

					// Collapsing the selection points makes the next press start a fresh click or
					// rectangle.
					StartSelection.X = 0;
					StartSelection.Y = 0;
					EndSelection.X = 0;
					EndSelection.Y = 0;

					ShowBitmapSelf();

					if(e.Clicks > 1)
						pBox_DoubleClick(sender, e);
				}

				Cursor.Clip = CGraphic.ScreenBounds;
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

        #region PopupMenu

        /// <summary>
        /// Subscribers receive a command code: 0 call, 1 my list, 2 switch, 3 send message, 4
        /// message history, 6 screenshot, 10 conference, 15 voice connect.
        /// </summary>
        public event PopupClickedBtn OnPopup;
        /// <summary>
        /// Exceptions thrown by subscribers are logged so a failing handler does not break the
        /// menu.
        /// </summary>
        private void MenuItem_Click(int code)
        {
            if (OnPopup != null)
            {
                try
                {
                    OnPopup(code);
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }
        }

        private void menuCall_Click(object sender, EventArgs e)
        {
            MenuItem_Click(0);
        }
        private void menuSwitch_Click(object sender, EventArgs e)
        {
            MenuItem_Click(2);
        }

        private void menuInConf_Click(object sender, EventArgs e)
        {
            MenuItem_Click(10);
        }
        private void menuMessageSend_Click(object sender, EventArgs e)
        {
            MenuItem_Click(3);
        }
        private void menuMessageHistory_Click(object sender, EventArgs e)
        {
            MenuItem_Click(4);
        }
        private void menuScreenshot_Click(object sender, EventArgs e)
        {
            MenuItem_Click(6);
        }
        private void menuGhost_Click(object sender, EventArgs e)
        {
            MenuItem_Click(15);
        }

        private void menuMyList_Click(object sender, EventArgs e)
        {
            MenuItem_Click(1);
        }
        private void menuProperties_Click(object sender, EventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Runs when the menu opens and sets item visibility from the selection and the current
        /// user's rights, after the settings made in pBox_MouseDown. The second separator shows
        /// only when at least one message, screen or voice item is visible.
        /// </summary>
        private void contextMenu_Popup(object sender, EventArgs e)
        {
            bool hasobj = SelectedObjects.Count > 0;

            menuCall.Visible = hasobj;
            menuSwitch.Visible = hasobj;
            menuInConf.Visible = hasobj;
            menuMyList.Visible = hasobj;
            menuLine1.Visible = hasobj;
            menuLine3.Visible = hasobj;

            bool canwrite = hasobj && ClientStatic.User.RightIsSet("CanUseMessagingOut");
            menuMessages.Visible = canwrite;
            menuMessageSend.Visible = canwrite;
            menuMessageHistory.Visible = canwrite;
            bool canmonscreen = hasobj && ClientStatic.User.RightIsSet("CanWatchScreenShot");
            menuScreenshot.Visible = canmonscreen;
            bool canmonvoice = hasobj && ClientStatic.User.RightIsSet("VoiceMonitor");
            menuGhost.Visible = canmonvoice;
            menuLine2.Visible = canwrite || canmonscreen || canmonvoice;
        }

		/// <summary>
		/// Double click - call the selected number
		/// </summary>
		private void pBox_DoubleClick(object sender, EventArgs e)
		{
			// An AppSettings value of "0" turns off calling by double click.
			if(lanvaria.Classes.AppConfiguration.AppSettings["CallByDblClick"] == "0")
				return;

			try
			{
				// A double click sends the call command only when exactly one object is selected.
				if(SelCount == 1)
				{
                    MenuItem_Click(0);
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Creates and disposes a Graphics on bmp and repaints pBox from the current bitmap; the
		/// object itself is not drawn here.
		/// </summary>
		private void Select(CObjectPersonal obj)
		{
			Graphics bmpG = Graphics.FromImage(bmp);
			SetRenderingForGraphics(bmpG);

			ShowBitmapSelf();
			bmpG.Dispose();
		}

		/// <summary>
		/// Same as Select: repaints pBox from bmp without drawing the object.
		/// </summary>
		private void Unselect(CObjectPersonal obj)
		{
			Graphics bmpG = Graphics.FromImage(bmp);
			SetRenderingForGraphics(bmpG);

			ShowBitmapSelf();
			bmpG.Dispose();
		}

        /// <summary>
        /// A click, where start and end are equal, either toggles the object under the cursor
        /// (Shift), makes it the sole selection, or keeps an existing selection so it can be
        /// dragged. A drag rectangle selects the visible objects fully inside it. Returns the
        /// clicked object, or null.
        /// </summary>
        private object SelectObjects()
        {
            bool shift = (ModifierKeys & Keys.Shift) == Keys.Shift;
            bool needredraw = false;

            bool inSelection = false;
            bool ClickedOn = false;

            int firstselcnt = SelCount;

            object ClickedOnObj = null;
            // Start equal to end means a plain click, set up by MouseSingleSelection.
            if (StartSelection.X == EndSelection.X && StartSelection.Y == EndSelection.Y)
            {
                ClickedOnObj = ClickedOnObject(ref inSelection, ref ClickedOn);
                if (ClickedOnObj is CObjectPersonal)
                {
                    CObjectPersonal blah = ClickedOnObj as CObjectPersonal;
                    // With Shift the clicked object toggles, and a removed object loses
                    // PrevSelected too so later rectangles can drop it.
                    if (shift)
                    {
                        if (blah.Selected)
                        {
                            blah.Selected = false;
                            blah.PrevSelected = false;
                            SelectedObjects.Remove(blah);
                        }
                        else
                        {
                            blah.Selected = true;
                            SelectedObjects.Add(blah);
                        }
                        needredraw = true;
                    }
                    else
                    {
                        // Clicking an object that is already selected changes nothing, so the
                        // whole group can be dragged together.
                        if (!SelectedObjects.Contains(blah))
                        {
                            UnselectObjects(false);
                            blah.Selected = true;
                            SelectedObjects.Add(blah);
                            needredraw = true;
                        }
                    }
                }

                AnalyseFreeSearch();

                if (needredraw)
                {
                    RedrawFullSelf();
                }

                // A click on an object prepares a drag unless Shift is held; the first selected
                // object's position and the press point are saved for grid snapping and for
                // AbortMoving.
                if (ClickedOnObj != null)
                {
                    if (SelCount > 0 && !shift)
                    {
                        m_IsMoving = true;
                        CObjectPersonal Obj = SelectedObjects[0] as CObjectPersonal;

                        m_MovingStartPoint.X = Obj.Left;
                        m_MovingStartPoint.Y = Obj.Top;
                        m_MovingMouseStartPoint.X = StartSelection.X;
                        m_MovingMouseStartPoint.Y = StartSelection.Y;
                    }

                    return ClickedOnObj;
                }

                // Clicking empty space clears the search filter, drops the selection unless Shift
                // is held, and starts a rubber band.
                FreeSearch();

                if (!shift && firstselcnt > 0)
                {
                    UnselectObjects(true);
                }
                m_IsSelecting = true;
                return null;
            }
            else
                for (int i = m_Objects.Count - 1; i >= 0; i--)
                {
                    // Visible objects are scanned; hidden ones are neither added nor removed.
                    CObjectPersonal CurObj = m_Objects[i] as CObjectPersonal;

                    CPersonalSettings psetting = m_ObjectSettingsHash[CurObj.NumberId] as CPersonalSettings;
                    if (psetting.Visible)
                    {
                        // InSelectionFull is used for rectangles, while ClickedOnObject uses
                        // InSelection for clicks.
                        if (CurObj.InSelectionFull(1, 1,
                            TempStartSelection.X, TempStartSelection.Y,
                            TempEndSelection.X, TempEndSelection.Y,
                            StaticPView.m_ListSizeIconX, StaticPView.m_ListSizeIconY))
                        {
                            if (!CurObj.Selected)
                            {
                                CurObj.Selected = true;
                                SelectedObjects.Add(CurObj);
                                needredraw = true;
                            }

                            if (inSelection)
                            {
                                Select(CurObj);

                            }
                        }
                        else
                        {
                            // Objects leaving the rectangle are deselected only when they were not
                            // selected before this operation.
                            if (CurObj.Selected && !CurObj.PrevSelected) // НЕ снимаем селекцию с тем объектов, которые 
                            // были изначально select-ы до начала операции
                            {
                                CurObj.Selected = false;
                                SelectedObjects.Remove(CurObj);
                                needredraw = true;
                                if (inSelection)
                                {
                                    Unselect(CurObj);
                                }
                            }
                        }
                    }
                }

            AnalyseFreeSearch();
            if (needredraw)
            {
                RedrawFullSelf();
            }
            return ClickedOnObj;
        }

		/// <summary>
		/// Clears Selected and PrevSelected on every object and empties the list; the bitmap is
		/// rebuilt only when redraw is true.
		/// </summary>
		private void UnselectObjects(bool redraw)
		{
			for(int i = 0; i < m_Objects.Count; i++)
			{
				CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
				if(Obj.Selected)
				{
					Obj.Selected = false;
					Obj.PrevSelected = false;
				}
			}
			SelectedObjects.Clear();
			if(redraw)
			{
			    RedrawFullSelf();
			}
		}

        /// <summary>
        /// Gives the pos-th cell of a square spiral around (x, y), adding the step to x and y in
        /// place. Ring dy holds positions dy² to (dy + 2)² - 1, four sides of dy + 1 cells each.
        /// Example from (0, 0): pos 1 to 8 give (0, -1), (1, -1), (1, 0), (1, 1), (0, 1), (-1, 1),
        /// (-1, 0), (-1, -1). pos must be at least 1: for 0, dy becomes -1 and the divisor dy + 1
        /// is zero.
        /// </summary>
        private void GetNextCoords(int pos, ref int x, ref int y)
        {
            // Largest odd number not above √pos: an even floor is reduced by 1. Example: pos 5
            // gives 2, then 1.
            int dy = (int)Math.Floor(Math.Sqrt((double)pos));
            dy += dy % 2 - 1;

            int index = (pos - dy * dy) / (dy + 1);
            int nextpos = (pos - dy * dy) % (dy + 1);

            // Side 0 is the row above the ring, 1 the column to the right, 2 the row below
            // (walking left) and 3 the column to the left (walking up).
            switch (index)
            {
                case 0:
                    y -= dy / 2 + 1;
                    x += -dy / 2 + nextpos;
                    break;
                case 1:
                    x += dy / 2 + 1;
                    y += -dy / 2 + nextpos;
                    break;
                case 2:
                    y += dy / 2 + 1;
                    x -= -dy / 2 + nextpos;
                    break;
                case 3:
                    x -= dy / 2 + 1;
                    y -= -dy / 2 + nextpos;
                    break;
            }
        }

		/// <summary>
		/// Были ли ткнуты на какой-нибудь объект
		/// </summary>
		/// <returns>Объект или null</returns>
		private object ClickedOnObject(ref bool InSelection, ref bool OnObject)
		{
			// Scans from the end of the list, the objects drawn last and therefore on top, and
			// returns the first visible object under the click. InSelection is set only when that
			// object is already selected.
			object res = null;
			for(int i = m_Objects.Count - 1; i >= 0; i--)
			{
				CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
				CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
				if(psetting.Visible)
				{
					if(Obj.InSelection(1, 1, TempStartSelection.X, TempStartSelection.Y, TempEndSelection.X, TempEndSelection.Y, 
					StaticPView.m_ListSizeIconX, StaticPView.m_ListSizeIconY))
					{
						if(Obj.Selected)
						{
							InSelection = true;
							OnObject = true;
						}
					    OnObject = true;
						res = Obj;
						break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Объект, над которым находится конечная точка выделения
		/// </summary>
		private CObjectPersonal OverObject(ref bool InSelection, ref bool OnObject)
		{
			// Same search as ClickedOnObject, but for the current selection end point.
			CObjectPersonal res = null;
			for(int i = m_Objects.Count-1; i >= 0; i--)
			{
				CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
				CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
				if(psetting.Visible)
				{
					if(Obj.InSelection(1, 1, EndSelection.X, EndSelection.Y,
						StaticPView.m_ListSizeIconX, StaticPView.m_ListSizeIconY))
					{
						if(Obj.Selected)
						{
							InSelection = true;
							OnObject = true;
						}
						OnObject = true;
						res = Obj;
						break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// True when the selection end point lies over one of the selected objects.
		/// </summary>
		private bool ClickedOnSelection()
		{
			bool yes = false;
			for(int i = SelectedObjects.Count-1; i >= 0; i--)
			{
				CObjectPersonal Obj = (CObjectPersonal)SelectedObjects[i];
				if(Obj.InSelection(1, 1, EndSelection.X, EndSelection.Y, 
					StaticPView.m_ListSizeIconX, StaticPView.m_ListSizeIconY))
				{
					yes = true;
					break;
				}
			}
			return yes;
		}

        /// <summary>
        /// Выделение объекта в точке нажатия мыши
        /// </summary>
		private CObjectPersonal MouseSingleSelection(object sender, MouseEventArgs e)
		{
			// Puts all four selection points on the click in bitmap coordinates, so SelectObjects
			// takes its click branch.
			CObjectPersonal Obj = null;

			StartSelection.X = EndSelection.X = TempStartSelection.X = TempEndSelection.X = e.X + offsX;
			StartSelection.Y = EndSelection.Y = TempStartSelection.Y = TempEndSelection.Y = e.Y + offsY;

			Obj = SelectObjects() as CObjectPersonal;

			return Obj;
		}
		
		/// <summary>
		/// Copies the visible part of bmp at the current offsets into the viewport-sized bmpT.
		/// </summary>
		private void RefreshTempBitmap()
		{
			Graphics G = Graphics.FromImage(bmpT);
			SetRenderingForGraphics(G);

			G.DrawImage(bmp, 
				new Rectangle(0, 0, bmpT.Width, bmpT.Height),
				offsX, offsY, bmpT.Width, bmpT.Height, 
				GraphicsUnit.Pixel);

			G.Dispose();
		}

		/// <summary>
		/// Outlines one object in bmpT at its viewport position with the moving-border pen.
		/// </summary>
		private void DrawMovement(CObjectPersonal obj)
		{
			Graphics G_T = Graphics.FromImage(bmpT);
			SetRenderingForGraphics(G_T);

			G_T.DrawRectangle(MovingBorderPen, 
				obj.Left - offsX, 
				obj.Top - offsY, 
				StaticPView.m_ListSizeIconX, 
				StaticPView.m_ListSizeIconY);

			G_T.Dispose();
		}

		/// <summary>
		/// Outlines every selected object in bmpT.
		/// </summary>
		private void DrawMovement()
		{
			Graphics G_T = Graphics.FromImage(bmpT);
			SetRenderingForGraphics(G_T);

			for(int i = 0; i < m_Objects.Count; i++)
			{
				CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
				if(Obj.Selected)
					G_T.DrawRectangle(MovingBorderPen, 
						Obj.Left - offsX, 
						Obj.Top - offsY, 
						StaticPView.m_ListSizeIconX, 
						StaticPView.m_ListSizeIconY);
			}

			G_T.Dispose();
		}
		
		/// <summary>
		/// Update runs before Invalidate, so any paint already pending is handled first and the new
		/// request is processed later.
		/// </summary>
		private void UpdateScreenByTempBitmap()
		{
			pBox.Update();

			pBox.Invalidate();
		}

		/// <summary>
		/// Draws the visible part of bmp straight onto pBox without a Paint event; unlike
		/// pBox_Paint it applies no 1-pixel shift.
		/// </summary>
		private void UpdateScreen()
		{
			Graphics G = Graphics.FromHwnd(pBox.Handle);
			SetRenderingForGraphics(G);

			Rectangle R = pBox.ClientRectangle;
			int left = R.Left + offsX;
			int top = R.Top + offsY;
			int Width = R.Width;
			int Height = R.Height;

			G.DrawImage(bmp, R, left, top, Width, Height, GraphicsUnit.Pixel);
			G.Dispose();
		}

		/// <summary>
		/// Move selected objects with its own movement
		/// </summary>
		private void MoveSelectedObjects(int X, int Y)
		{
			// The first move of a drag confines the cursor to the picture box and repaints once,
			// before any outline is drawn.
			if(!m_WasMoved)
			{
				Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
				m_WasMoved = true;
				ShowBitmapSelf();
			}

			// Each selected object is taken out and reinserted at index 0, in selection order,
			// which changes the drawing order and the top-down search order of the hit tests.
			if(m_Objects.Count > 1)
			{
				// Перенесем вперед выбранные объекты в порядке возрастания Z
				for(int i = 0; i < SelectedObjects.Count; i++)
				{
					CObjectPersonal Obj = (CObjectPersonal)SelectedObjects[i];
					m_Objects.Remove(Obj);
					m_Objects.Insert(0, Obj);
				}
			}

			for(int i = 0; i < SelectedObjects.Count; i++)
			{
				CObjectPersonal Obj = (CObjectPersonal)SelectedObjects[i];

				Obj.Left += X;
				Obj.Top += Y;

				CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
				// Unlike the other lookups in this control, a missing settings entry is tolerated
				// here.
				if(psetting != null)
				{
					psetting.X = Obj.Left;
					psetting.Y = Obj.Top;
				}
			}
			
			m_IsModified = true;
			// The outline is drawn only when no outline is currently shown; pBox_MouseMove erases
			// the previous one before calling this method.
			DrawMovingFrame();
		}
        
        /// <summary>
        /// Прокрутить поле на шаг прокрутки в направлении x и y
        /// </summary>
		private void MoveImage(int x, int y)
		{
			// Scrolls one small step in the direction of each non-zero argument, then calls the
			// scroll handler directly with SmallIncrement, so editor-mode range growth can run.
			if(x != 0)
			{
				if(x > 0)
					ScrollH.Value += ScrollH.SmallChange;
				else
					ScrollH.Value -= ScrollH.SmallChange;
				ScrollEventArgs arg = new ScrollEventArgs(ScrollEventType.SmallIncrement, ScrollH.Value);
				ScrollH_Scroll(this, arg);
			}
			if(y != 0)
			{
				if(y > 0)
					ScrollV.Value += ScrollV.SmallChange;
				else
					ScrollV.Value -= ScrollV.SmallChange;
				ScrollEventArgs arg = new ScrollEventArgs(ScrollEventType.SmallIncrement, ScrollH.Value);
				ScrollV_Scroll(this, arg);
			}
		}

		/// <summary>
		/// Moves the selection back by the distance between the first selected object and its
		/// position at the start of the drag. This needs a non-empty selection, which holds
		/// whenever m_IsMoving was set by SelectObjects. The second ClearMovingFrame removes the
		/// outline MoveSelectedObjects drew.
		/// </summary>
		private void AbortMoving()
		{
			ClearMovingFrame();
			CObjectPersonal obj = SelectedObjects[0] as CObjectPersonal;
			MoveSelectedObjects(m_MovingStartPoint.X - obj.Left, m_MovingStartPoint.Y - obj.Top);
			ClearMovingFrame();
			ResetFlags();
			Cursor.Clip = CGraphic.ScreenBounds;
		}

		private void ResetFlags()
		{
			m_IsMoving = false;
			m_IsSelecting = false;
			m_WasMoved = false;
		}

		/// <summary>
		/// Returns true only when a drag was in progress and has been undone.
		/// </summary>
		private bool CancelOperation()
		{
			if(m_IsMoving)
			{
				AbortMoving();
				return true;
			}
			return false;
		}

		private void OperationUndo()
		{
			if(!m_Editor)
				return;

		}

        /// <summary>
        /// Lets the main form forward keys when this control lacks focus; the handler is called
        /// with a null sender.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            PersonalList_KeyDown(null, e);
        }

		private void PersonalList_KeyUp(object sender, KeyEventArgs e)
		{
			if(!m_Editor)
				return;
		}

		/// <summary>
		/// KeyData includes modifiers, so only the bare arrow keys match; they currently show the
		/// key name in a message box.
		/// </summary>
		private void PersonalList_KeyDown(object sender, KeyEventArgs e)
		{
			if(!m_Editor)
				return;

            switch(e.KeyData)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    MessageBox.Show(e.KeyData.ToString());
                    break;
            }
		}

		#endregion

        #region Sorting

        /// <summary>
        /// The registry value holds the sort kind as its magnitude and the direction as its sign;
        /// the default 2 sorts by number ascending. Example: -1 sorts by description, descending. A
        /// stored 0 sorts by number, descending.
        /// </summary>
        public void SortSelected()
        {
            int ret = ClientStatic.Registry_GetInt("personallistsort", 2);
            int abt = Math.Abs(ret);
            bool asc = ret > 0 ? true : false;
            SortIcons(abt, asc);
        }

		#region Кнопки сортировки
		/// <summary>
		/// Toggles direction, saves it as ±2, re-lays the icons by number and redraws.
		/// </summary>
		private void menuByName_Click(object sender, EventArgs e)
		{
			sortnameasc = !sortnameasc;
            int local = sortnameasc ? 2 : -2;
            ClientStatic.Registry_Set("personallistsort", local);
			SortIcons(2, sortnameasc);
			RedrawFullSelf();
		}
		
		/// <summary>
		/// Toggles direction, saves it as ±1, re-lays the icons by description and redraws.
		/// </summary>
		private void menuByDescr_Click(object sender, EventArgs e)
		{
			sortdescrasc = !sortdescrasc;
            int local = sortdescrasc ? 1 : -1;
            ClientStatic.Registry_Set("personallistsort", local);
			SortIcons(1, sortdescrasc);
			RedrawFullSelf();
		}
        #endregion

		#endregion

		#region SCHEME BUTTON COMONENTS

		/// <summary>
		/// Builds a thumbnail of the whole bitmap that fits m_SchemaMaxWidth by m_SchemaMaxHeight
		/// with the aspect ratio kept, shows it modally around the button, and then scrolls to the
		/// offset chosen there. Example: bmp 1200x400 with max 300x300 gives a 300x100 thumbnail.
		/// </summary>
		private void SchemeBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Point btn_p = SchemeBox.PointToScreen(new Point(e.X, e.Y));

			int schempWidth = m_SchemaMaxWidth;
			// Height is first derived from the maximum width; when it exceeds the maximum height,
			// width is recomputed from the height instead.
			int schempHeight = schempWidth * bmp.Height / bmp.Width;

			if(schempHeight > m_SchemaMaxHeight)
			{
				schempHeight = m_SchemaMaxHeight;
				schempWidth = schempHeight * bmp.Width / bmp.Height;
			}

			Bitmap Scheme = new Bitmap(schempWidth, schempHeight);
			Graphics schemeG = Graphics.FromImage(Scheme);

			SetRenderingForGraphics(schemeG);
			schemeG.DrawImage(bmp, 
				new Rectangle(0, 0, schempWidth, schempHeight),
				0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel);

			//rectangle
			Rectangle R = pBox.ClientRectangle;
			// The viewport rectangle and offsets are scaled into thumbnail pixels. Example: with
			// thumbnail width 300 and bitmap width 1200, a 672-pixel viewport becomes 168.
			int schempVisWidth = schempWidth * R.Width / (bmp.Width);
			int schempVisHeight = schempWidth * R.Height / (bmp.Width);

			int schempVisOffsX = schempWidth * offsX / (bmp.Width);
			int schempVisOffsY = schempWidth * offsY / (bmp.Width);

			SchemeF.SchemeBitmap = Scheme;

			SchemeF.VisWidth = schempVisWidth;
			SchemeF.VisHeight = schempVisHeight;
			SchemeF.OffsetX = schempVisOffsX;
			SchemeF.OffsetY = schempVisOffsY;

			SchemeF.Height = schempHeight + 24;
			SchemeF.Width = schempWidth + 6;
			SchemeF.Left = btn_p.X - SchemeF.Width / 2;
			SchemeF.Top = btn_p.Y - SchemeF.Height / 2;

			Rectangle R0 = Screen.GetWorkingArea(btn_p);
			if(SchemeF.Left + SchemeF.Width > R0.Right)
				SchemeF.Left = R0.Right - SchemeF.Width;
			if(SchemeF.Top + SchemeF.Height > R0.Bottom)
				SchemeF.Top = R0.Bottom - SchemeF.Height;

			Form ParentForm = null;
			Control ControlP = this.Parent;
			// Walks up the parent chain to a Form, which is made topmost while the dialog is open
			// and set back afterwards.
			while(ControlP.Parent != null)
			{
				ControlP = ControlP.Parent;
				if(ControlP is Form)
				{
					ParentForm = ControlP as Form;
					break;
				}
			}
			
			if(ParentForm != null)
			{
				if(ParentForm.MdiParent != null)
					ParentForm.MdiParent.TopMost = false;
				ParentForm.TopMost = true;
			}

			SchemeF.ShowDialog(this);

			Cursor.Position = btn_p;
			Cursor.Clip = CGraphic.ScreenBounds;

			// Maps the offset chosen in the thumbnail back to bitmap pixels with the same ratio,
			// then moves both bars and repaints.
			offsX = SchemeF.OffsetX * bmp.Width / schempWidth;
			offsY = SchemeF.OffsetY * bmp.Width / schempWidth;

			ScrollH.Value = offsX;
			ScrollV.Value = offsY;
			ShowBitmapSelf();

			Scheme.Dispose();
			Scheme = null;

			if(ParentForm != null)
			{
				ParentForm.Focus();
				ParentForm.TopMost = false;
				if(ParentForm.MdiParent != null)
					ParentForm.MdiParent.TopMost = false;
			}

			schemeG.Dispose();
		}

		private void SchemeBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{

		}

		#endregion

		/// <summary>
		/// Creates GDI objects if needed, fills the parent outside the designer, turns on editor
		/// mode and renders the first bitmap; the next Paint shows it.
		/// </summary>
		private void PersonalList_Load(object sender, EventArgs e)
		{
			if(!m_GDIcreated)
				CreateGDIObjects();

			if(!this.DesignMode)
				this.Dock = DockStyle.Fill;

			m_Editor = true;

			RedrawFull();
		}

        #region Invokers

        /// <summary>
        /// Can be called from any thread. The pending counter rises before BeginInvoke queues the
        /// redraw, which needs the control's window handle to exist.
        /// </summary>
        public void UpdateState(Guid numid, EUserState nstate)
        {
            Interlocked.Increment(ref updatingnow);
            bool lockTaken = false;
            object thisLock = lockobjbi;
            try
            {
                System.Threading.Monitor.Enter(thisLock, ref lockTaken);
                BeginInvoke(UpdateStateH, new object[2] { numid, nstate });
            }
            finally
            {
                // Ensure that the lock is released.
                if (lockTaken) System.Threading.Monitor.Exit(thisLock);
            }
        }

        /// <summary>
        /// Redraws one object in place in bmp and repaints only when its decrement brings the
        /// pending counter to zero, so a burst of updates causes one repaint. Example: three queued
        /// updates give counts 2, 1, 0, and only the third repaints.
        /// </summary>
        public void 
            
            UpdateStateInControlThread(Guid numid, EUserState nstate)
        {
            int Retured = 0;

            try
            {
                // An unknown id, or an object being dragged, only lowers the counter; the finally
                // block still repaints when that was the last pending update.
                CObjectPersonal NeedObj = m_Objects.GetById(numid);
                if (NeedObj == null) 
                {
                    Retured = Interlocked.Decrement(ref updatingnow);
                    return;
                }

                // Redrawing a dragged object at its new coordinates would paint it in bmp before
                // the drag ends.
                if (m_IsMoving && SelectedObjects.Contains(NeedObj))
                {	// do not update in selection while moving it
                    Retured = Interlocked.Decrement(ref updatingnow);
                    return;
                }

                bool lockTaken = false;
                object thisLock = lockobj;
                try
                {
                    System.Threading.Monitor.Enter(thisLock, ref lockTaken);

                    Graphics G = Graphics.FromImage(bmp);
                    SetRenderingForGraphics(G);
                    DrawObject(G, NeedObj, true, NeedObj.Selected || NeedObj.PrevSelected);

                    G.Dispose();

                    // The decremented value decides the repaint in the finally block below.
                    Retured = Interlocked.Decrement(ref updatingnow);
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (lockTaken)
                        System.Threading.Monitor.Exit(thisLock);
                }
            }
            catch (Exception ex)
            {
                Interlocked.Decrement(ref updatingnow);
                ClientStatic.Log(ex);
            }
            finally
            {
                // The catch branch leaves Retured at its earlier value, 0 unless the decrement had
                // already run, so a failed update usually still repaints.
                if (Retured == 0) ShowBitmapSelf();
            }
        }

        #endregion

		#region IClientControl

        /// <summary>
        /// Orders objects by Left, then Top. It never reports two objects equal (equal positions
        /// compare as 1), and anything not a CObjectPersonal compares as 0.
        /// </summary>
        private class PointComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                if (x is CObjectPersonal && y is CObjectPersonal)
                {
                    CObjectPersonal obj1 = x as CObjectPersonal;
                    CObjectPersonal obj2 = y as CObjectPersonal;
                    Point p1 = new Point(obj1.Left, obj1.Top);
                    Point p2 = new Point(obj2.Left, obj2.Top);
                    if (p1.X < p2.X || p1.X == p2.X && p1.Y < p2.Y) return -1;
                    return 1;
                }
                return 0;
            }
        }


		/// <summary>
		/// View contact list
		/// </summary>
		public void RefreshView()
		{
            // Clears the selection, counts visible objects, and sizes the shared number column.
            // Then it updates the scrollbars, applies the saved sort and rebuilds the bitmap.
            for (int i = 0; i < SelectedObjects.Count; i++)
            {
                CObjectPersonal CurObj = SelectedObjects[i] as CObjectPersonal;
                CurObj.Selected = false;
                CurObj.PrevSelected = false;
            }
			SelectedObjects.Clear();

			ObjectPersonalItemCollection list = new ObjectPersonalItemCollection();
			// Every settings entry is read here, so each object needs one in m_ObjectSettingsHash.
			visibleobjects = m_Objects.Count;
			for(int i = 0; i < m_Objects.Count; i++)
			{
				CObjectPersonal Obj = m_Objects[i] as CObjectPersonal;
				CPersonalSettings psetting = m_ObjectSettingsHash[Obj.NumberId] as CPersonalSettings;
				if(!psetting.Visible)
				{
					visibleobjects--;
				}
				else
				{
					list.Add(Obj);
				}
			}

            Bitmap nloc = new Bitmap(1, 1);
            Graphics gloc = Graphics.FromImage(nloc);

            // Histogram of NumberPrefix lengths among visible objects; prefixes of 100 characters
            // or more are not counted.
            int[] FreshTailLengths = new int[100];
            for (int i = 0; i < list.Count; i++)
            {
                CObjectPersonal Obj = list[i];
                int bllc_length = Obj.NumberPrefix.Length;

                if (bllc_length >= 100) continue;

                FreshTailLengths[bllc_length]++;
            }

            // The column is sized for the shortest length that covers at least 90% of the visible
            // objects. Example: 10 objects, 9 of length 3 and 1 of length 4, give margin 9 and
            // length 3. With no objects the margin is 0 and the length 0.
            int margin = (int)Math.Ceiling((double)(list.Count * 0.9f));
            int temp = 0;
            int newlength = 100;
            for (int i = 0; i < FreshTailLengths.Length; i++)
            {
                temp += FreshTailLengths[i];
                if (temp >= margin)
                {
                    newlength = i;
                    break;
                }
            }

            // Short lengths are widened by one when every remaining object is exactly one
            // character longer. In the example above, 9 + 1 = 10 covers all objects, so the length
            // becomes 4.
            if (newlength < 5 && temp < list.Count && temp + FreshTailLengths[newlength + 1] == list.Count) newlength++;

            // The width is that many '9' characters measured in f_Number within
            // m_ListAdmissibleNumberWidth, so CreateGDIObjects must have run.
            StaticPView.m_ListMaxNumberWidth = (int)Math.Ceiling(gloc.MeasureString(new string('9', newlength), f_Number, StaticPView.m_ListAdmissibleNumberWidth).Width);
            
            nloc.Dispose();

            list.Clear();

			UpdateScrolls();
            
            SortSelected();

			RedrawFullSelf();			

            gloc.Dispose();
		}

		/// <summary>
		/// Re-applies the saved sort and rebuilds the bitmap each time the control is shown.
		/// </summary>
		public void ClientShow()
		{
            SortSelected();
			RedrawFullSelf();
		}

		public void ClientHide()
		{
		}
		
		/// <summary>
		/// Over the horizontal bar, or with Ctrl held, the wheel scrolls horizontally; otherwise it
		/// scrolls vertically. Each notch moves five small steps, 100 pixels with the default 20,
		/// and wheel up lowers the value. The value is clamped to Minimum..Maximum - LargeChange,
		/// and a hidden bar ignores the wheel.
		/// </summary>
		private void PersonalList_MouseWheel(object sender, MouseEventArgs e)
		{
			if(e.Delta == 0)
				return;				
			
			Point p = new Point(e.X, e.Y);

			Form f = ParentForm as Form;

			p = f.PointToScreen(p);

			p = ScrollH.PointToClient(p);
			if(ScrollH.ClientRectangle.Contains(p) || (ModifierKeys & Keys.Control) == Keys.Control)
			{
				if(!ScrollH.Visible)
					return;
				// e.Delta / |e.Delta| reduces any delta to +1 or -1, so a high-resolution wheel
				// moves the same amount per event.
				int Offset = e.Delta / Math.Abs(e.Delta) * ScrollH.SmallChange * 5;
				int newvalue = Math.Max(Math.Min(ScrollH.Value - Offset, ScrollH.Maximum - ScrollH.LargeChange), ScrollH.Minimum);
				ScrollH.Value = newvalue;
				ScrollH.Update();

				ScrollEventArgs args = new ScrollEventArgs(ScrollEventType.ThumbPosition, newvalue);
				ScrollH_Scroll(null, args);							
			}
			else
			{
				if(!ScrollV.Visible)
					return;
				int Offset = e.Delta / Math.Abs(e.Delta) * ScrollV.SmallChange * 5;
				int newvalue = Math.Max(Math.Min(ScrollV.Value - Offset, ScrollV.Maximum - ScrollV.LargeChange), ScrollV.Minimum);
				ScrollV.Value = newvalue;
				ScrollV.Update();

				ScrollEventArgs args = new ScrollEventArgs(ScrollEventType.ThumbPosition, newvalue);
				ScrollV_Scroll(null, args);					
				return;		
			}
		}

        /// <summary>
        /// Sets the filter, drops the selection and rebuilds the bitmap so non-matching objects are
        /// drawn faded.
        /// </summary>
        public void Search(string s)
        {
            m_SearchValue = s;
            UnselectObjects(false);
            RedrawFullSelf();
        }

        public event MethodInvoker OnSearchFree;
        /// <summary>
        /// If any selected object does not match the active search, the search is cleared, so
        /// selecting a faded object ends the filter.
        /// </summary>
        private void AnalyseFreeSearch()
        {
            bool tofree = false;

            if (m_SearchValue != string.Empty)
            {
                for (int i = 0; i < SelectedObjects.Count; i++)
                {
                    CObjectPersonal obj = SelectedObjects[i] as CObjectPersonal;
                    string number = obj.Number.Name;
                    string description = (obj.SelfDescription == string.Empty ?
                        obj.Description : obj.SelfDescription);

                    bool tofade = number.ToLower().IndexOf(m_SearchValue.ToLower()) < 0 &&
                              description.ToLower().IndexOf(m_SearchValue.ToLower()) < 0;

                    if (tofade)
                    {
                        tofree = true;
                        break;
                    }
                }
            }

            if (tofree)
                FreeSearch();
        }

        /// <summary>
        /// Clears the filter and notifies OnSearchFree subscribers; it does not redraw, and its
        /// callers redraw afterwards.
        /// </summary>
        private void FreeSearch()
        {
            m_SearchValue = "";
            if (OnSearchFree != null)
                OnSearchFree();
        }

        #endregion

    }
}
