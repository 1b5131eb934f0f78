/*
 * A WinForms user control that draws call-center tasks as rows of a three-column grid: task text,
 * a load bar, and squares for the operators and lines assigned to each task. The Operators, Lines
 * and Items setters fill hashtables keyed by Id. Each task's Val is an object array read by index.
 * DrawBackImage renders into an off-screen bitmap and records hit rectangles; pBox_Paint copies
 * that bitmap to the screen. Mouse, context-menu and drag-drop handlers look up clicked squares in
 * those rectangles, edit task arrays in place only after a host event accepts the change, then
 * redraw. A drag on the header resizes the first column, and the scroll bar sets the top offset
 * used by both drawing and hit tests.
 */
namespace galriTra.CallCenter.Resources
{
  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Windows.Forms;
  using lanvaria.Service.TaskManagerSpace;
  using galriTra;
  using galriTra.Controls;

  /// <summary>
  /// Summary description for TaskGrid.
  /// </summary>
  public class TaskGrid : System.Windows.Forms.UserControl, IoktellMouseWheel
  {
    /// <summary>
    /// Raised on mouse down when the selected square changes, with the source task id and the item
    /// id; the id is Guid.Empty when the click hit no square.
    /// </summary>
    public event handler_ClickedResourceItem OnItemClicked;
    /// <summary>
    /// Raised with the dragged item id just before DoDragDrop starts.
    /// </summary>
    public event handler_DragStart OnStartedDrag;
    /// <summary>
    /// Asked before a resource is removed from a task; the third argument is 1 for an operator and
    /// 2 for a line, and a false result leaves the local lists unchanged.
    /// </summary>
    public event handler_DragOutFromTaskExt OnDragOutFromTask;
    /// <summary>
    /// Same delegate type as OnDragOutFromTask, but asked with the destination task id before a
    /// resource is added to it.
    /// </summary>
    public event handler_DragOutFromTaskExt OnDragIntoTask;
    /// <summary>
    /// Asked with a task id and its new incoming-line count whenever a virtual line is dropped in
    /// or dragged out.
    /// </summary>
    public event handler_DragOutFromTaskVirtual OnDragTaskVirtual;

    /// <summary>
    /// Static, so it is shared by every instance; once the constructor sets it, the Font setter
    /// rebuilds each assigned font in this family.
    /// </summary>
    private static FontFamily m_family = null;
    /// <summary>
    /// Static size multiplier applied by the Font setter while m_family is set; the constructor
    /// reads it from language settings with 1 as the default.
    /// </summary>
    private static float m_sizecoef = 1.0f;
    private galriTra.Controls.PictureBoxMouseWheel HeaderBox;
    /// <summary>
    /// Index into the ClientColors arrays; every themed color lookup in this control goes through
    /// it.
    /// </summary>
    private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
    /// <summary>
    /// Prefix for every language key used here, e.g. m_LangPref + "commands.call".
    /// </summary>
    private string m_LangPref = "cli.modules.cc.resources.";

    //colors
    private Color с_SqBorder = Color.FromArgb(180, 180, 180);

    //локальные хэши
    private Hashtable m_TaskHash = new Hashtable();
    /// <summary>
    /// Tasks in display order. Each element is cast to CTaskResourceInfo, whose Val must be
    /// object[]: [0] double load, [1] int, [2] IList of operator ids, [3] either an ArrayList of
    /// line ids or an int incoming-line count, and [4] int.
    /// </summary>
    private System.Collections.ArrayList m_Items = new ArrayList();
    /// <summary>
    /// Operator records keyed by Id. Val holds a double load percent, where a negative value draws
    /// a gray cross, and Tag holds an int state code read by DrawElements and the context menu.
    /// </summary>
    private Hashtable m_OperatorsHash = new Hashtable();
    /// <summary>
    /// Line records keyed by Id; the record count also caps incoming-line counts in drawing and in
    /// drag-drop.
    /// </summary>
    private Hashtable m_LinesHash = new Hashtable();
    //dimension consts
    private int m_Column1Width = 180;
    /// <summary>
    /// Width of the load column; the resources column starts at m_Column1Width + m_Column2Width,
    /// which is 250 with the defaults.
    /// </summary>
    private int m_Column2Width = 70;
    /// <summary>
    /// Scroll position in pixels. With a large bitmap it shifts the copy source and hit-test
    /// points; otherwise DrawBackImage draws rows shifted up by it and skips rows outside the view.
    /// </summary>
    private int m_TopOffset;


    /// <summary>
    /// Cleared while DrawBackImage sets scroll-bar properties, so v_Scroll_Scroll ignores any
    /// Scroll events those assignments raise and does not overwrite m_TopOffset.
    /// </summary>
    private bool m_ChangeTopOffset = true;
    /// <summary>
    /// Extra indent before the first square; the count text drawn by DrawElements occupies this
    /// gap.
    /// </summary>
    private int m_ResourceXOffset = 20;
    /// <summary>
    /// Gap between the load column's border and the count text in the resources column.
    /// </summary>
    private int m_ResourceOffset = 8;
    /// <summary>
    /// Side length of a resource square in pixels.
    /// </summary>
    private int m_SquareSize = 16;
    /// <summary>
    /// Gap between squares; one grid step is m_SquareSize + m_SquareDistance = 24 pixels, used for
    /// both columns and rows.
    /// </summary>
    private int m_SquareDistance = 8;

    //selection settings
    private int m_SelectionWidth = 4;

    //resource colors
    private Color m_OperatorColor = CResourceDrawing.c_OperatorFill;
    /// <summary>
    /// Fill color for line squares and the line-count text; operators use m_OperatorColor.
    /// </summary>
    private Color m_LineColor = CResourceDrawing.c_LineFill;

    // selection fields
    private Guid m_SelectedItem = Guid.Empty;
    /// <summary>
    /// Task row that holds the selected square. The same id can appear in several tasks: every copy
    /// gets the selection frame, but only the copy in this task gets the tooltip.
    /// </summary>
    private Guid m_SelectedTaskId = Guid.Empty;


    //state drawing 
    private ArrayList m_ItemRectangles = new ArrayList(); // object[] { rec, id ,taskid}
    /// <summary>
    /// Both hit lists are cleared and refilled by each DrawBackImage. Their rectangles are in
    /// bitmap coordinates, so with a large bitmap the callers add m_TopOffset to points before
    /// testing them.
    /// </summary>
    private ArrayList m_TaskRectangles = new ArrayList(); // object[] { rec, id }

    /// <summary>
    /// Guids returned by ClientStatic.CursorSet; UpdateCursorBack clears each one and then empties
    /// the list.
    /// </summary>
    private ArrayList wcrcustom = new ArrayList(); //список строк системных курсоров, установленных разными контролами этого интерфейса. Здесь всё равно будет только один, но для дальнейшего развития проекта нужно

    /// <summary>
    /// Sentinel id for placeholder squares that stand for a count of incoming lines rather than a
    /// record in m_LinesHash.
    /// </summary>
    public static Guid idVirtualLine = new Guid("ffffffff-ffff-ffff-0000-ffffffffffff");

    //drag and drop
    private Guid m_DragId = Guid.Empty;
    /// <summary>
    /// Both drag fields are set on every mouse down in the resources column. The context-menu
    /// handlers also read them as the operator and task to act on.
    /// </summary>
    private Guid m_DragSrcTask = Guid.Empty;

    /// <summary>
    /// Vertical scroll bar whose Value drives m_TopOffset; DrawBackImage sets its range after every
    /// layout.
    /// </summary>
    private galriTra.Controls.lanvariaScrollV_up v_Scroll;
    /// <summary>
    /// Shows the bitmap and receives the grid's mouse and drag events; its size sets the bitmap
    /// size.
    /// </summary>
    private galriTra.Controls.PictureBoxMouseWheel pBox;

    #region картинка
    /// <summary>
    /// Set while the pointer is within 2 pixels of the column-1 border in the header; a mouse down
    /// then starts a resize.
    /// </summary>
    private bool m_PreparingResize = false;
    /// <summary>
    /// True from header mouse down until mouse up or mouse leave; while it is set, mouse moves only
    /// record m_CurrentSize.
    /// </summary>
    private bool m_Resizing = false;
    /// <summary>
    /// Width restored when the pointer leaves the header in the middle of a resize.
    /// </summary>
    private int m_StartResizeWidth = 0;
    /// <summary>
    /// Latest header x during a resize; it is clamped when the mouse button is released.
    /// </summary>
    private int m_CurrentSize = 0;
    #endregion картинка

    #region контекстное меню
    private System.Windows.Forms.ContextMenu Popup;
    private System.Windows.Forms.MenuItem miSend;
    private System.Windows.Forms.MenuItem miSendGroup;
    private System.Windows.Forms.MenuItem miScreen;
    private System.Windows.Forms.MenuItem miCall; 
    private System.Windows.Forms.MenuItem miGhost; 
    private System.Windows.Forms.MenuItem miTakeOffCC;

    private System.Windows.Forms.MenuItem miPutOnCCManual;
    private System.Windows.Forms.MenuItem miTakeOffCCManual;

    /// <summary>
    /// True when all rows fit in one bitmap under 1000 pixels tall that is taller than the view, so
    /// scrolling only moves the copy source. False when only the visible rows are drawn for the
    /// current offset.
    /// </summary>
    private bool m_LargeBitmap = false;
    /// <summary>
    /// Pen for square borders and the tooltip outline; SetColors either creates it or recolors it.
    /// </summary>
    private System.Drawing.Pen m_BorderPen; 


    #endregion контекстное меню

    #region Перетаскивание

    /// <summary>
    /// Armed by a left mouse down on a draggable square; the drag starts only once the pointer
    /// leaves m_NoDragRect.
    /// </summary>
    private bool m_WaitingDrag = false;
    /// <summary>
    /// A 10x10 box centred on the mouse-down point, in pBox client coordinates.
    /// </summary>
    private Rectangle m_NoDragRect = new Rectangle();

    #endregion Перетаскивание


    private System.ComponentModel.Container components = null;

    /// <summary>
    /// InitializeComponent must run first, because SetLanguage writes to the menu items and the
    /// color code below writes to the scroll bar it creates.
    /// </summary>
    public TaskGrid()
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();

      //установка текста
      SetLanguage();

      // установка цветов
      SetColors();

      // Scroll-bar colors come from the same color group as the rest of the grid.
      this.v_Scroll.ArrowColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
      this.v_Scroll.BarColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      this.v_Scroll.EmptyColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];

      //прокрутка
      v_Scroll.Maximum = 100;
      // These initial scroll values only last until the first DrawBackImage, which sets them from
      // the measured content height.
      v_Scroll.Minimum = 0;
      v_Scroll.LargeChange = 100;
      v_Scroll.SmallChange = 1;
      // Wheel events from both picture boxes share one handler, which scrolls by Delta/2.
      this.pBox.MouseWheelCustom += new MouseEventHandler(pBox_MouseWheelCustom);
      this.HeaderBox.MouseWheelCustom += new MouseEventHandler(pBox_MouseWheelCustom);

      // разрешение драга
      this.pBox.AllowDrop = true;

      // This assignment goes through the Font override. m_family and m_sizecoef are static, so an
      // earlier instance's values already apply here, while the first instance gets the plain
      // font.
      this.Font = CGraphic.UpdateFont(Font, CGraphic.DefaultFontSize);
      string fontfamily = lanvaria.Objects.Lang.Get("cli.font.fontfamily", "Microsoft Sans Serif");        
      // The language value is converted to a double, with 1 passed as the fallback.
      m_sizecoef = (float)lanvaria.Objects.Utils.IsNullDouble(lanvaria.Objects.Lang.Get("cli.font.sizecoef", "1"), 1);
      // A family is created only when the configured name differs from Microsoft Sans Serif
      // (ignoring case) or the coefficient is not 1; for example, family "Arial" with a
      // coefficient of 1 still sets m_family.
      if (fontfamily.ToLower() != "microsoft sans serif" || !m_sizecoef.Equals(1))
      {      
        // The FontFamily constructor throws ArgumentException for a family that is not installed,
        // and nothing in the constructor catches it.
        m_family = new FontFamily(fontfamily);          
      }
        
      }

    [DefaultValue(typeof(Font), "Microsoft Sans Serif, 11px")]
    public override Font Font
    {
      get
      {
        return base.Font;
      }
      set
      {
        // With m_family set, any non-null font is rebuilt in that family with its size scaled and
        // its style and unit kept; for example, 8 at a coefficient of 1.25 becomes 10. A null
        // value, or no family, passes through unchanged.
        if (m_family != null)
        {
          if (value != null)
          {
            base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
            return;
          }
        }
        base.Font = value;

      }
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Disposes designer components only on explicit disposal, not during finalization.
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
      this.HeaderBox = new galriTra.Controls.PictureBoxMouseWheel();
      this.v_Scroll = new galriTra.Controls.lanvariaScrollV_up();
      this.pBox = new galriTra.Controls.PictureBoxMouseWheel();
      this.Popup = new System.Windows.Forms.ContextMenu();
      this.miSend = new System.Windows.Forms.MenuItem();
      this.miSendGroup = new System.Windows.Forms.MenuItem();
      this.miScreen = new System.Windows.Forms.MenuItem();
      this.miCall = new System.Windows.Forms.MenuItem();
      this.miGhost = new System.Windows.Forms.MenuItem();
      this.miTakeOffCC = new System.Windows.Forms.MenuItem();
      this.miPutOnCCManual = new System.Windows.Forms.MenuItem();
      this.miTakeOffCCManual = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
      // 
      // HeaderBox
      // 
      this.HeaderBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.HeaderBox.Location = new System.Drawing.Point(1, 1);
      this.HeaderBox.Name = "HeaderBox";
      this.HeaderBox.Size = new System.Drawing.Size(473, 32);
      this.HeaderBox.TabIndex = 0;
      this.HeaderBox.TabStop = false;
      this.HeaderBox.Click += new System.EventHandler(this.HeaderBox_Click);
      this.HeaderBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HeaderBox_MouseUp);
      this.HeaderBox.Paint += new System.Windows.Forms.PaintEventHandler(this.HeaderBox_Paint);
      this.HeaderBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.HeaderBox_MouseMove);
      this.HeaderBox.MouseLeave += new System.EventHandler(this.HeaderBox_MouseLeave);
      this.HeaderBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.HeaderBox_MouseDown);
      // 
      // v_Scroll
      // 
      this.v_Scroll.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.v_Scroll.ArrowColor = System.Drawing.Color.Empty;
      this.v_Scroll.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(241)), ((System.Byte)(245)));
      this.v_Scroll.BarColor = System.Drawing.Color.Empty;
      this.v_Scroll.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
      this.v_Scroll.EmptyColor = System.Drawing.Color.Empty;
      this.v_Scroll.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(151)), ((System.Byte)(158)), ((System.Byte)(166)));
      this.v_Scroll.FramesPerSecond = 15;
      this.v_Scroll.Horizontal = false;
      this.v_Scroll.LargeChange = 100;
      this.v_Scroll.Location = new System.Drawing.Point(474, 1);
      this.v_Scroll.Maximum = 100;
      this.v_Scroll.Minimum = 0;
      this.v_Scroll.Name = "v_Scroll";
      this.v_Scroll.PageHeight = 100;
      this.v_Scroll.PageTop = 0;
      this.v_Scroll.ScreenHeight = 100;
      this.v_Scroll.ScrollBarAutoSize = true;
      this.v_Scroll.Size = new System.Drawing.Size(13, 318);
      this.v_Scroll.SmallChange = 1;
      this.v_Scroll.TabIndex = 1;
      this.v_Scroll.Value = 0;
      this.v_Scroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.v_Scroll_Scroll);
      // 
      // pBox
      // 
      this.pBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.pBox.Location = new System.Drawing.Point(1, 33);
      this.pBox.Name = "pBox";
      this.pBox.Size = new System.Drawing.Size(473, 286);
      this.pBox.TabIndex = 2;
      this.pBox.TabStop = false;
      this.pBox.Click += new System.EventHandler(this.pBox_Click);
      this.pBox.SizeChanged += new System.EventHandler(this.pBox_SizeChanged);
      this.pBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseUp);
      this.pBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pBox_Paint);
      this.pBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.pBox_DragDrop);
      this.pBox.DragOver += new System.Windows.Forms.DragEventHandler(this.pBox_DragOver);
      this.pBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseMove);
      this.pBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseDown);
      // 
      // Popup
      // 
      this.Popup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miSend,
            this.miSendGroup,
            this.miScreen,
            this.miCall,
            this.miGhost,
            this.miTakeOffCC,
            this.miPutOnCCManual,
            this.miTakeOffCCManual});
      // 
      // miSend
      // 
      this.miSend.Index = 0;
      this.miSend.Text = "#Отправить сообщение";
      this.miSend.Click += new System.EventHandler(this.miSend_Click);
      // 
      // miSendGroup
      // 
      this.miSendGroup.Index = 1;
      this.miSendGroup.Text = "#Отправить сообщение операторам задачи";
      this.miSendGroup.Click += new System.EventHandler(this.miSendGroup_Click);
      // 
      // miScreen
      // 
      this.miScreen.Index = 2;
      this.miScreen.Text = "#Посмотреть экран";
      this.miScreen.Click += new System.EventHandler(this.miScreen_Click);
      // 
      // miCall
      // 
      this.miCall.Index = 3;
      this.miCall.Text = "#Позвонить";
      this.miCall.Click += new System.EventHandler(this.miCall_Click);
      // 
      // miGhost
      // 
      this.miGhost.Index = 4;
      this.miGhost.Text = "#Подключиться к разговору";
      this.miGhost.Click += new System.EventHandler(this.miGhost_Click);
      // 
      // miTakeOffCC
      // 
      this.miTakeOffCC.Index = 5;
      this.miTakeOffCC.Text = "#Подключиться к разговору";
      this.miTakeOffCC.Click += new System.EventHandler(this.miTakeOffCC_Click);
      // 
      // miPutOnCCManual
      // 
      this.miPutOnCCManual.Index = 6;
      this.miPutOnCCManual.Text = "#Подключиться к разговору";
      this.miPutOnCCManual.Click += new System.EventHandler(this.miPutOnCCManual_Click);
      
      // miTakeOffCCManual
      // 
      this.miTakeOffCCManual.Index = 7;
      this.miTakeOffCCManual.Text = "#Подключиться к разговору";
      this.miTakeOffCCManual.Click += new System.EventHandler(this.miTakeOffCCManual_Click);
      
      // 
      // TaskGrid
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.pBox);
      this.Controls.Add(this.HeaderBox);
      this.Controls.Add(this.v_Scroll);
      this.Name = "TaskGrid";
      this.Size = new System.Drawing.Size(488, 320);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.TaskGrid_Paint);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Replaces the designer's placeholder texts with localized strings; each call passes a default
    /// text used when the key has no translation.
    /// </summary>
    private void SetLanguage()
    {
      miSend.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.sendmessage", "Отправить сообщение");
      miSendGroup.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.sendmessagetask", "Отправить сообщение операторам задачи");
      miScreen.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.screenshot", "Посмотреть экран");
      miCall.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.call", "Позвонить");
      miGhost.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.ghost", "Подключиться к разговору");
      miTakeOffCC.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.takeoffcc", "Вывести из call-центра");
      miTakeOffCCManual.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.takeoffccmanual", "Выключить ручной режим call-центра");
      miPutOnCCManual.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.putonccmanual", "Включить ручной режим call-центра");
    }

    /// <summary>
    /// Reads the square-border color from ClientColors and reuses m_BorderPen when it exists, so
    /// repeated calls do not leave extra pens.
    /// </summary>
    private void SetColors()
    {
      с_SqBorder = ClientColors.c_ResourceSquareBorderT;      
      if (m_BorderPen != null)
        {
        m_BorderPen.Color = с_SqBorder;
        }
      else
        m_BorderPen = new Pen(с_SqBorder);
    }

    /// <summary>
    /// Reading returns the live list. Assigning it rebuilds m_TaskHash and redraws at once.
    /// </summary>
    public ArrayList Items
    {
      get
      {
        return m_Items;
      }
      set
      {
        // The control keeps the caller's list itself rather than a copy, and drag-drop later
        // changes the Val arrays of those same task objects in place.
        m_Items = value;

        // Hashtable.Add throws on a duplicate Id, and an element that is not a CTaskResourceInfo
        // throws at inf.Id; either way the hash stays partly filled and RedrawFullSelf is not
        // reached.
        m_TaskHash.Clear();
        for (int i = 0; i < value.Count; i++)
        {
          CTaskResourceInfo inf = value[i] as CTaskResourceInfo;
          m_TaskHash.Add(inf.Id, inf);
        }

        // The redraw reads m_OperatorsHash and m_LinesHash, so those setters need to run before
        // this one for the new lookups to appear in this draw.
        RedrawFullSelf();
      }
    }

    /// <summary>
    /// Write-only. It fills the operator lookup without redrawing; the next draw uses it.
    /// </summary>
    public ArrayList Operators
    {
      set
      {
        m_OperatorsHash.Clear();
        for (int i = 0; i < value.Count; i++)
        {
          CTaskResourceInfo inf = value[i] as CTaskResourceInfo;
          m_OperatorsHash.Add(inf.Id, inf);
        }
      }
    }

    /// <summary>
    /// Write-only and does not redraw; besides lookups, the record count caps incoming-line counts
    /// in drawing and drag-drop.
    /// </summary>
    public ArrayList Lines
    {
      set
      {
        m_LinesHash.Clear();
        for (int i = 0; i < value.Count; i++)
        {
          CTaskResourceInfo inf = value[i] as CTaskResourceInfo;
          m_LinesHash.Add(inf.Id, inf);
        }
      }
    }
    #region Drawing
    /// <summary>
    /// Draws a one-pixel frame around the whole control; width and height are reduced by 1 so the
    /// right and bottom edges fall inside the client area.
    /// </summary>
    private void TaskGrid_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
      try
      {
        Pen bp = new Pen(ClientColors.c_MainColor[(int)m_ColorGroup], 1);
        Rectangle cr = ClientRectangle;
        cr.Width -= 1;
        cr.Height -= 1;
        e.Graphics.DrawRectangle(bp, cr);
        bp.Dispose();
      }
      catch (Exception exc)
      {
        if (!DesignMode)
        {
          ClientStatic.Log(exc);
        }
      }
    }

    /// <summary>
    /// Paints the header with the same column split as the body: a tinted first column, vertical
    /// lines at both column borders, and underlined localized titles.
    /// </summary>
    private void HeaderBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
      try
      {
        // очищаем панель
        e.Graphics.FillRectangle(Brushes.White,
          0, 0, HeaderBox.Width, HeaderBox.Height);

        // раскраска колонок
        Brush bh = new SolidBrush(ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup]);
        e.Graphics.FillRectangle(bh,
          0, 0, m_Column1Width, HeaderBox.Height);
        bh.Dispose();

        Pen p = new Pen(ClientColors.c_GridVertLineColor[(int)m_ColorGroup], 1);
        // These x positions match the lines DrawBackImage draws, so the header and body borders
        // line up after a column resize.
        e.Graphics.DrawLine(p, m_Column1Width, 0, m_Column1Width, HeaderBox.Height);
        e.Graphics.DrawLine(p, m_Column1Width + m_Column2Width, 0, m_Column1Width + m_Column2Width, HeaderBox.Height);
        e.Graphics.DrawLine(p, 0, HeaderBox.Height - 1, HeaderBox.Width, HeaderBox.Height - 1);


        p.Dispose();

        // текст
        Font fo = new Font(Font, FontStyle.Underline);
        e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
        int textxoffset = 4;
        string text = "";

        Rectangle rc = new Rectangle(textxoffset, 0, m_Column1Width, HeaderBox.Height);
        text = lanvaria.Objects.Lang.Get(m_LangPref + "table.projecttask", "Проект, Задача");
        e.Graphics.DrawString(text, fo, Brushes.Black, rc, ClientStatic.SF_NearCenter_dots);


        rc = new Rectangle(textxoffset + m_Column1Width, 0, m_Column2Width, HeaderBox.Height);
        text = lanvaria.Objects.Lang.Get(m_LangPref + "table.loadlevel", "Нагрузка");
        e.Graphics.DrawString(text, fo, Brushes.Black, rc, ClientStatic.SF_NearCenter_dots);

        // The third title takes whatever width is left after the first two columns.
        rc = new Rectangle(textxoffset + m_Column1Width + m_Column2Width, 0, HeaderBox.Width - m_Column1Width - m_Column2Width, HeaderBox.Height);
        text = lanvaria.Objects.Lang.Get(m_LangPref + "table.resources", "Ресурсы");
        e.Graphics.DrawString(text, fo, Brushes.Black, rc, ClientStatic.SF_NearCenter_dots);

        fo.Dispose();

      }
      catch (Exception exc)
      {
		ClientStatic.Log(exc);
      }
    }
    /// <summary>
    /// Squares per row in the resources column, recomputed by each DrawBackImage and used by the
    /// layout and hit math.
    /// </summary>
    private int m_ColCount;
    /// <summary>
    /// Off-screen image: either the full content height (large mode) or the size of pBox.
    /// </summary>
    private Bitmap backbmp;
    /// <summary>
    /// Copies only the invalidated clip rectangle from backbmp. In large mode the source is shifted
    /// down by m_TopOffset; for example, a clip of rows 0-100 with an offset of 150 copies bitmap
    /// rows 150-250.
    /// </summary>
    private void pBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
      if (!DesignMode)
      {
        try
        {
          if (m_LargeBitmap)
          {
            Rectangle source = e.ClipRectangle;
            source.Offset(0, m_TopOffset);
            e.Graphics.DrawImage(backbmp, e.ClipRectangle, source, GraphicsUnit.Pixel);
          }
          else
          {
            e.Graphics.DrawImage(backbmp, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
          }
        }
        catch (Exception exc)
        {
		  ClientStatic.Log(exc);
        }
      }
      else
      {
        // In the designer there is no cached image, so one is drawn fresh and stretched over a
        // white, framed box.
        DrawBackImage();
        e.Graphics.FillRectangle(Brushes.White, pBox.ClientRectangle);
        e.Graphics.DrawRectangle(Pens.Black, 0, 0, pBox.ClientRectangle.Width - 1, pBox.ClientRectangle.Height - 1);
        e.Graphics.DrawImage(backbmp, pBox.ClientRectangle);
      }
    }

    /// <summary>
    /// Works in two passes over m_Items: the first sums row heights to choose the bitmap size and
    /// scroll range, and the second draws each row and records its hit rectangles.
    /// </summary>
    private void DrawBackImage()
    {

      try
      {
        int bmpwidth = pBox.Width;
        int bmpheight = pBox.Height;
        int defbmpheight = bmpheight;

        // A zero-size box returns before the hit lists are cleared, so they keep the rectangles
        // from the previous draw.
        if (bmpwidth <= 0 || bmpheight <= 0)
        {
          return;
        }

        m_ItemRectangles.Clear();
        m_TaskRectangles.Clear();

        // подсчет необходимой высоты bitmap'а
        m_ColCount = (pBox.Width - m_Column1Width - m_Column2Width - 2 * m_ResourceOffset - m_ResourceXOffset) / (m_SquareSize + m_SquareDistance);
        bool showlines = lanvaria.Service.ServiceSettings.b_ResourceModuleShowLines;

        int heightcount = 0;
        // Base row height is 8 + 32 + 16 = 56 pixels, which holds two square rows: one for
        // operators and one for lines.
        int defclientheight = m_SquareDistance + 2 * m_SquareSize + 16;

        for (int i = 0; i < m_Items.Count; i++)
        {
          CTaskResourceInfo info = m_Items[i] as CTaskResourceInfo;

          // The measuring pass must compute heights exactly as the drawing pass below does, or the
          // scroll range would not match the drawn rows.
          object[] oarr = info.Val as object[];
          IList ops = (IList)oarr[2];
          ArrayList lines = null;
          int incomingcallcount = 0;
          if (oarr[3].GetType() == typeof(ArrayList))
          {
            lines = (ArrayList)oarr[3];
          }
          else
          {
            incomingcallcount = (int)oarr[3];
          }

          bool istexttask = (info.Type == ETaskResourceType.TextTask);
          // An incoming count is shown as at most one placeholder per known line; for example, 5
          // incoming with 3 lines gives 3.
          int usedlinecount = Math.Min(incomingcallcount, m_LinesHash.Count);
          int linecount = (lines == null ? usedlinecount : lines.Count);
          int clientheight = defclientheight;
          int colcount;
          // Operator rows: 10 operators at 7 per row give (10-1)/7+1 = 2, and an empty list still
          // takes 1 row.
          colcount = Math.Max(1, (ops.Count - 1) / m_ColCount + 1);
          if (!istexttask)
          {
            // Non-text tasks add line rows when lines are shown, or a single row for the
            // line-count text otherwise.
            if (showlines)
              colcount += Math.Max(1, (linecount - 1) / m_ColCount + 1);
            else
              colcount++;
          }

          // Rows beyond the two included in the base height add one grid step each; for example, 3
          // rows give 56 + 24 = 80 pixels.
          if (colcount > 2)
          {
            clientheight += (colcount - 2) * (m_SquareSize + m_SquareDistance);
          }

          heightcount += clientheight;
        }


        // Large mode needs content taller than the view but under 1000 pixels. Taller content is
        // redrawn per scroll with only the visible rows.
        if (heightcount < 1000 && heightcount > bmpheight)
        {
          m_LargeBitmap = true;
        }
        else
        {
          m_LargeBitmap = false;
        }
        defbmpheight = m_LargeBitmap ? heightcount : bmpheight;
        // The bitmap is replaced only when its size changes; otherwise it is cleared and reused.
        if (backbmp == null)
        {
          backbmp = new Bitmap(bmpwidth, defbmpheight);
        }
        else
        {
          if (backbmp.Height != defbmpheight || backbmp.Width != bmpwidth)
          {
            backbmp.Dispose();
            backbmp = new Bitmap(bmpwidth, defbmpheight);
          }
        }
        Graphics bg = Graphics.FromImage(backbmp);

        // очищаем задний фон, делаем фон первой колонки серым, заливаем промежутки сплошной линией
        bg.FillRectangle(Brushes.White, 0, 0, bmpwidth, defbmpheight);

        Brush b = new SolidBrush(ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup]);
        bg.FillRectangle(b, 0, 0, m_Column1Width, defbmpheight);
        b.Dispose();

        bg.SmoothingMode = SmoothingMode.AntiAlias;
        bg.TextRenderingHint = CGraphic.TextRenderingHint;

        // Guards the scroll-bar updates below, as described for m_ChangeTopOffset.
        m_ChangeTopOffset = false;
        // When everything fits, scrolling is disabled and the offset resets to 0.
        if (heightcount <= bmpheight)
        {
          m_TopOffset = 0;
          v_Scroll.Minimum = 0;
          v_Scroll.Maximum = heightcount;
          v_Scroll.SmallChange = 10;
          v_Scroll.LargeChange = heightcount;
          v_Scroll.Value = m_TopOffset;
          v_Scroll.Enabled = false;
        }
        else
        {
          // Keeps the offset within range after a resize or a smaller data set; for example, a
          // total of 1200 with a view of 286 caps it at 914.
          m_TopOffset = Math.Min(m_TopOffset, heightcount - bmpheight);
          v_Scroll.Minimum = 0;
          v_Scroll.Maximum = heightcount;
          v_Scroll.SmallChange = 10;
          v_Scroll.LargeChange = bmpheight;
          v_Scroll.Value = m_TopOffset;
          v_Scroll.Enabled = true;
        }
        m_ChangeTopOffset = true;

        Pen lp = new Pen(ClientColors.c_GridVertLineColor[(int)m_ColorGroup], 1);

        bg.DrawLine(lp, m_Column1Width, 0, m_Column1Width, defbmpheight);
        bg.DrawLine(lp, m_Column1Width + m_Column2Width, 0, m_Column1Width + m_Column2Width, defbmpheight);

        // Reset so the drawing pass rebuilds the same running heights as the measuring pass.
        heightcount = 0;

        for (int i = 0; i < m_Items.Count; i++)
        {
          CTaskResourceInfo info = m_Items[i] as CTaskResourceInfo;

          object[] oarr = info.Val as object[];
          string extendedname = info.ExtName;
          string name = info.Name;
          double done = (double)oarr[0];
          int queue = (int)oarr[1];
          IList ops = (IList)oarr[2];
          ArrayList lines = null;
          int incomingcallcount = 0;
          bool isoutput = true;
          bool istexttask = (info.Type == ETaskResourceType.TextTask);

          // Text tasks never read oarr[3]; they count as non-output and draw no line block.
          if (!istexttask)
          {
            if (oarr[3].GetType() == typeof(ArrayList))
            {
              lines = (ArrayList)oarr[3];
              isoutput = true;
            }
            else
            {
              incomingcallcount = (int)oarr[3];
              isoutput = false;
            }
          }
          else
          {
            isoutput = false;
          }

          // oarr[4] and oarr[1] are passed through to the text column unchanged.
          int currentlines = (int)oarr[4];


          int usedlinecount = Math.Min(incomingcallcount, m_LinesHash.Count);
          int linecount = (lines == null ? usedlinecount : lines.Count);

          int clientheight = defclientheight;
          int colcount;

          colcount = Math.Max(1, (ops.Count - 1) / m_ColCount + 1);
          if (!istexttask)
          {
            if (showlines)
              colcount += Math.Max(1, (linecount - 1) / m_ColCount + 1);
            else
              colcount++;
          }



          if (colcount > 2)
          {
            clientheight += (colcount - 2) * (m_SquareSize + m_SquareDistance);
          }

          int previousheightcount = heightcount;
          heightcount += clientheight;

          // In large mode rows are drawn at their absolute y; otherwise they are shifted up by the
          // offset into the view-sized bitmap.
          int tmpOffset = m_LargeBitmap ? 0 : -m_TopOffset;

          // Rows wholly outside the view are skipped and get no hit rectangles; for example, with
          // offset 300 and view 286, a row spanning 250-306 is drawn and a row spanning 600-656 is
          // not.
          if (!m_LargeBitmap)
          {
            if (heightcount - clientheight >= m_TopOffset + bmpheight ||
              heightcount <= m_TopOffset)
            {
              continue;
            }
          }

          // The drawing order matters: DrawColumn3 adds the square hit rectangles through
          // DrawElements, and the row rectangle is added after it.
          DrawColumn1(bg, previousheightcount + tmpOffset, extendedname, name, queue, currentlines, isoutput);
          DrawColumn2(bg, previousheightcount + tmpOffset, (double)done);
          DrawColumn3(bg, previousheightcount + tmpOffset, ops, istexttask, isoutput, lines, incomingcallcount, info.Id, showlines, usedlinecount);

          // A full-width row rectangle, which pBox_DragDrop uses to find the drop target task.
          Rectangle taskrect = new Rectangle(0, previousheightcount + tmpOffset, bmpwidth, clientheight);
          m_TaskRectangles.Add(new object[] { taskrect, info.Id });

          // Separator line under each row, at its bottom edge.
          bg.DrawLine(lp, 0, heightcount + tmpOffset, bmpwidth, heightcount + tmpOffset);

        }


        lp.Dispose();
        bg.Dispose();
      }
      catch (Exception e)
      {
        ClientStatic.Log(e);
      }
    }


    // света на каждый пункт
    private Color GetLighterColor075(Color basecolor, double val)
    {
      // Moves each channel toward white by 75% scaled by (1 - val/100): 0 gives the lightest color
      // and 100 gives basecolor; for example, channel 0 at val 40 becomes 0 + 255*0.75*0.6 = 114.
      // val is not range-checked, so values outside 0..100 can push a channel outside 0..255,
      // where Color.FromArgb throws.
      Color c1 = basecolor;
      double part = 0.75D;
      Color c = Color.FromArgb(
        (int)(c1.R + (255 - c1.R) * part * (1 - val / 100)),
        (int)(c1.G + (255 - c1.G) * part * (1 - val / 100)),
        (int)(c1.B + (255 - c1.B) * part * (1 - val / 100)));
      return c;
    }
    /// <summary>
    /// Draws the row's text 5 pixels below its top across the first column, passing the arguments
    /// straight to CResourceDrawing.DrawTaskText.
    /// </summary>
    private void DrawColumn1(Graphics g, int top, string project, string task, int done, int queue, bool isoutput)
    {
      CResourceDrawing.DrawTaskText(g, new Point(0, top + 5), 6, project, task, done, queue, isoutput, m_Column1Width, false, 0);
    }

    // света
    private Color GetLighterColor05(Color basecolor, double val)
    {
      // The same blend at half strength. Out-of-range input is logged and replaced by 50; for
      // example, channel 0 at val 50 becomes 0 + 255*0.5*0.5 = 63.
      Color c1 = basecolor;
      double part = 0.5D;
      double doneVal = val;
      if (doneVal > 100 || doneVal < 0)
      {
        doneVal = 50;
        ClientStatic.Log(" Wrong percent value ");
      }
      int red = (int)(c1.R + (255 - c1.R) * part * (1 - doneVal / 100));
      int green = (int)(c1.G + (255 - c1.G) * part * (1 - doneVal / 100));
      int blue = (int)(c1.B + (255 - c1.B) * part * (1 - doneVal / 100));
      return Color.FromArgb(red, green, blue);
    }

    /// <summary>
    /// Centers a 42-pixel bar in the load column: with the defaults, left = 180 + (70-42)/2 = 194,
    /// drawn 6 pixels below the row top.
    /// </summary>
    private void DrawColumn2(Graphics g, int top, double charge)
    {

      int width = 42;
      int left = m_Column1Width + (m_Column2Width - width) / 2;
      int y = top + 6;
      CResourceDrawing.DrawChargeBar(g, new Point(left, y), width, charge, 11);
    }



    /// <summary>
    /// Draws the item count, then one square per id wrapped at m_ColCount per row, starting at row
    /// top yt. Each square is recorded with its id and taskid for hit testing; a null list draws
    /// only a count of 0.
    /// </summary>
    private void DrawElements(Graphics g, int yt, IList items, Color c, Guid taskid)
    {
      int count = 0;
      if (items != null)
        count = items.Count;

      // упорядоченная нумерация столбцов, вывод количества операторов в колонке
      Font f = CGraphic.GetFont(8);
      Brush b = new SolidBrush(c);
      // The count text sits at the left edge of the resources column, in the indent before the
      // first square.
      g.DrawString(count.ToString(),
        f, b, new Rectangle(m_Column1Width + m_Column2Width + m_ResourceOffset,
                            yt,
                            200, m_SquareSize + 2),
        ClientStatic.SF_NearCenter);
      f.Dispose(); b.Dispose();

      Pen bp = new Pen(c, 1);

      // света на каждый пункт
      Color lightc = GetLighterColor075(c, 0.75D);
      Color lightborder = GetLighterColor075(m_BorderPen.Color, 0.75D);

      // Set only when dragging virtual lines is disabled and the list starts with a virtual line,
      // which is how incoming-line placeholder lists are built.
      bool copydenied = false;
      if (!lanvaria.Service.ServiceSettings.b_ClientResourcesCanDragVirtualLines)
      {
        if (count > 0)
        {
          if ((Guid)items[0] == idVirtualLine)
          {
            copydenied = true;
          }
        }
      }


      for (int i = 0; i < count; i++)
      {
        // Grid position: index 9 at 7 per row lands in row 1, column 2, at x = 250 + 8 + 20 + 48 =
        // 326.
        Guid id = (Guid)items[i];
        int row = i / m_ColCount;
        int col = i % m_ColCount;

        int x = m_Column1Width + m_Column2Width + m_ResourceOffset + m_ResourceXOffset + col * (m_SquareSize + m_SquareDistance);
        int y = yt + row * (m_SquareSize + m_SquareDistance);

        // An id is looked up among operators first, then among lines; an unknown id draws as an
        // empty square with load 0.
        CTaskResourceInfo door = m_OperatorsHash[id] as CTaskResourceInfo;
        if (door == null)
        {
          door = m_LinesHash[id] as CTaskResourceInfo;
        }
        double done = 0D;
        if (door != null)
        {
          done = (double)door.Val;
        }

        // оператор не в КЦ
        int opstate = 0;
        if (door != null)
        {
          opstate = lanvaria.Objects.Utils.IsNullInt(door.Tag, 0);
        }
        bool isNoDoneDraw = false;
        // A virtual line is a 5-pixel dot centred in its square, pale when copying is denied.
        if (id == idVirtualLine)
        {
          if (copydenied) b=new SolidBrush(lightc);
          else b = new SolidBrush(c);
          g.FillEllipse(b, x + m_SquareSize / 2 - 2.5f, y + m_SquareSize / 2 - 2.5f, 5, 5);
          b.Dispose();
        }
        else if (done >= 0)
        {
          // The fill rises from the bottom in proportion to the load: 50 gives 8 pixels. A small
          // non-zero load is bumped by one pixel, so 10 gives (int)1.6 = 1, then 2.
          Color c2 = GetLighterColor075(c, done);
          b = new SolidBrush(c2);
          int width = (int)((done) * m_SquareSize / 100);
          if ((width < m_SquareSize / 4) && (done > 0))
          {
            width = width + 1;
          }
          g.FillRectangle(b, x, y + m_SquareSize - width, m_SquareSize, width);
          b.Dispose();
        }
        else
        {
          // A negative load draws a gray cross and skips the state marks below.
          bp.Width = 1;
          bp.Color = Color.Gray;
          g.DrawLine(bp, x + 4, y + 4, x + m_SquareSize - 4, y + m_SquareSize - 4);
          g.DrawLine(bp, x + m_SquareSize - 4, y + 4, x + 4, y + m_SquareSize - 4);
          isNoDoneDraw = true;
        }

        // отметка состояния оператора
        if (!isNoDoneDraw)
        {

          // States 0-9 keep the load fill. States 10-14 cover it with white and a gray cross.
          // States 15-16 draw a yellow square, or a gold 6-pixel centre dot when the load is above
          // 0. States 19-20 draw a gray "M". Any other code leaves the fill alone.
          switch (opstate)
          {
            case 0: // "ok",
            case 1: // "READY",
            case 2: // "NOTREADY",
            case 3: // "OFF HOOK",
            case 4: // "DIALING",
            case 5: // "RING",
            case 6: // "BUSY",
            case 7: // "ONLINE",
            case 8: // "WRAPUP",
            case 9: // "OFFLINE"
              break;
            case 10: //"OpStateCALLING":
            case 11: //"OpStateCALLINGRING":
            case 12: //"OpStateCALLINGBUSY":
            case 13: //"OpStateWAITCALL":
            case 14: //"OpStateWAITCALLPAUSE":
              {
                g.FillRectangle(Brushes.White, x, y, m_SquareSize, m_SquareSize);
                bp.Width = 1;
                bp.Color = Color.Gray;
                g.DrawLine(bp, x + 4, y + 4, x + m_SquareSize - 4, y + m_SquareSize - 4);
                g.DrawLine(bp, x + m_SquareSize - 4, y + 4, x + 4, y + m_SquareSize - 4);
              }
              break;
            case 15: //"OpStateManualIn":
            case 16: //                "OpStateManualOut":
              {
                Brush brush = Brushes.Yellow;
                if (done > 0)
                {
                  brush = Brushes.Gold;
                  Rectangle rec = new Rectangle(x + (m_SquareSize - 6) / 2, y + (m_SquareSize - 6) / 2, 6, 6);
                  g.FillRectangle(brush, rec);
                  break;
                }

                Rectangle rec1 = new Rectangle(x, y, m_SquareSize, m_SquareSize);
                g.FillRectangle(brush, rec1);
                break;
              }
            case 19: //"OpStateManualInBusy":
            case 20: //"OpStateManualOutBusy":
              {
                Rectangle rectangle = new Rectangle(x, y + 1, m_SquareSize, m_SquareSize - 1);
                Font font = CGraphic.GetFontInPixel(15f, FontStyle.Regular);
                g.DrawString("M", font, Brushes.Gray, rectangle, ClientStatic.SF_CenterCenter);
                font.Dispose();
              }
              break;
          }
        }

        // выделение мышкой

        if (id == m_SelectedItem)
        {
          // The frame is drawn in every row that contains the selected id; the tooltip below
          // appears only in the row whose task matches m_SelectedTaskId.
          Pen p = new Pen(ClientColors.c_MainColor[(int)m_ColorGroup], m_SelectionWidth);
          g.DrawRectangle(p, x - m_SelectionWidth / 2, y - m_SelectionWidth / 2, m_SquareSize + m_SelectionWidth, m_SquareSize + m_SelectionWidth);
          p.Dispose();

          bool isselected = (taskid == m_SelectedTaskId);
          if (isselected)
          {
            if (door != null)
            {
              // The tooltip shows the load rounded to a whole percent, or an outside-call-center
              // label when the load is negative.
              string worktime = lanvaria.Objects.Lang.Get(m_LangPref + "label.loadlevel", "нагрузка") + " " + (int)Math.Round(done, 0) + "%";
              if (done < 0)
              {
                worktime = lanvaria.Objects.Lang.Get(m_LangPref + "label.outcc", "вне call-центра");
              }
              Font tooltipfont = CGraphic.GetFont(7.5f);
              // The name is shortened to fit the box width minus 110 pixels before it is measured.
              string dotname = TextFunctions.GetTextInWidth(g, door.Name, tooltipfont, pBox.Width - 110) + ", ";

              SizeF namesize = g.MeasureString(dotname, tooltipfont, pBox.Width - 100);
              SizeF workingtime = g.MeasureString(worktime, tooltipfont, 100);

              int pBoxWidth = pBox.Width;
              int xoffset = 4;
              int arrowsize = 7;
              Color lightlightborder = Color.FromArgb(255, ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup]);
              Brush loadresourcetooltip = new SolidBrush(lightlightborder);

              // The tooltip starts 4 pixels left of the square and is pulled left when it would
              // pass within 3 pixels of the right edge.
              Rectangle rec = new Rectangle(x - xoffset, y, (int)(namesize.Width + workingtime.Width + 4 * 2), (int)(workingtime.Height + 3));
              if (rec.Right > pBoxWidth - 3)
                rec.Offset(pBoxWidth - 3 - rec.Right, 0);
              bool isup = true;

              // It is placed above the square. If that leaves the top, it moves to the left of the
              // square with its top near the square's, and its left edge is clipped at x = 1.
              rec.Offset(0, -rec.Height - arrowsize);
              if (rec.Top < 0)
              {
                rec.Offset(-rec.Width - arrowsize + xoffset, rec.Height + arrowsize - xoffset);
                if (rec.Left <= 0)
                {
                  int lwidth = 1 - rec.Left;
                  rec = new Rectangle(1, rec.Top, rec.Width - lwidth, rec.Height);
                }

                isup = false;
              }

              g.FillRectangle(loadresourcetooltip, rec);
              g.DrawRectangle(m_BorderPen, rec);

              // The arrow points down to the square's top when the tooltip is above, or right to
              // its left side when the tooltip is beside it.
              Point[] pts = new Point[3];
              if (isup)
              {
                pts[0] = new Point(x + m_SquareSize / 3, y);
                pts[1] = new Point(x + (int)(m_SquareSize * 0.333f) - (int)(arrowsize * 0.5f), y - arrowsize);
                pts[2] = new Point(x + (int)(m_SquareSize * 0.333f) + (int)(arrowsize * 0.5f), y - arrowsize);
              }
              else
              {
                pts[0] = new Point(x, y + m_SquareSize / 3);
                pts[1] = new Point(x - arrowsize, y + (int)(m_SquareSize * 0.25f) - (int)(arrowsize * 0.5f));
                pts[2] = new Point(x - arrowsize, y + (int)(m_SquareSize * 0.25f) + (int)(arrowsize * 0.5f));

              }
              // The arrow is filled twice, white then the tooltip color, without antialiasing;
              // only its two slanted sides are outlined, so its base stays open toward the
              // tooltip.
              g.SmoothingMode = SmoothingMode.None;
              g.FillPolygon(Brushes.White, pts);
              g.FillPolygon(loadresourcetooltip, pts);
              g.SmoothingMode = SmoothingMode.AntiAlias;
              g.DrawLine(m_BorderPen, pts[0], pts[1]);
              g.DrawLine(m_BorderPen, pts[0], pts[2]);

              loadresourcetooltip.Dispose();



              StringFormat s = new StringFormat();
              s.Alignment = StringAlignment.Near;
              s.LineAlignment = StringAlignment.Center;
              Rectangle rdotname = new Rectangle(rec.Left + xoffset, rec.Top, (int)namesize.Width + 3, rec.Height - 1);
              g.DrawString(dotname + ",", tooltipfont, Brushes.Black, rdotname, s);

              Rectangle robjstate = new Rectangle(rec.Left + xoffset + rdotname.Width, rec.Top, (int)workingtime.Width + 2, rec.Height - 1);
              g.DrawString(worktime, tooltipfont, Brushes.Gray, robjstate, s);
              s.Dispose();

              tooltipfont.Dispose();

            }
          }

        }


        // рисуем рамку
        Rectangle tempRectangle = new Rectangle(x, y, m_SquareSize, m_SquareSize);
        // The border is pale when copying virtual lines is denied, and uses the normal border pen
        // otherwise.
        if (copydenied)
        {
          Pen p = new Pen(lightborder, 1);
          try
          {
            g.DrawRectangle(p, tempRectangle);
          }
          finally
          {
            if (p != null)
              p.Dispose();
          }

        }
        else
          g.DrawRectangle(m_BorderPen, tempRectangle);

        // Recorded in bitmap coordinates; GetClickedObject returns the first rectangle that
        // contains the point.
        m_ItemRectangles.Add(new object[] { tempRectangle, id, taskid });
      }

      bp.Dispose();

    }

    /// <summary>
    /// Operator squares start 8 pixels below the row top, and the line block starts one grid step
    /// below each operator row.
    /// </summary>
    private void DrawColumn3(Graphics g, int top, IList operators, bool istexttask, bool isoutput, ArrayList lines, int incomingcallcount, Guid taskid, bool showlines, int usedlinecount)
    {
      int height = top + 8;

      if (operators != null)
      {
        DrawElements(g, height, operators, m_OperatorColor, taskid);
      }

      int opscount = Math.Max(1, (operators.Count - 1) / m_ColCount + 1);

      // For example, 10 operators at 7 per row take 2 rows, so the line block starts 8 + 48 pixels
      // below the row top.
      height += (m_SquareSize + m_SquareDistance) * opscount;

      if (istexttask)
      {
        return; // элементы "линия" не выводим, кол-во = 0, - выводим таск в цельном виде
      }

      // A negative incoming count draws a text notice instead of squares.
      if (!isoutput && incomingcallcount < 0)
      { // неограниченное количество входящих ресурсов
        // The notice starts 3 pixels left of where the first square would be and runs to near the
        // right edge of the box.
        int xt1 = m_Column1Width + m_Column2Width + m_ResourceOffset + m_ResourceXOffset - 3;
        int yt1 = height;
        int xt2 = pBox.Width - xt1 - m_ResourceOffset;
        int yt2 = m_SquareSize;

        Rectangle trec = new Rectangle(xt1, yt1, xt2, yt2);
        string textforwarningreading = lanvaria.Objects.Lang.Get(m_LangPref + "label.linesunlimited", "Количество линий не ограничено");
        g.DrawString(textforwarningreading, Font, Brushes.Gray, trec, ClientStatic.SF_NearCenter_dots);
      }
      else
      {
        if (showlines)
        {
          if (isoutput)
          {
            DrawElements(g, height, lines, m_LineColor, taskid);
          }
          else
          {
            // Incoming lines are drawn as virtual-line dots, capped at the number of known lines;
            // for example, 5 incoming with 3 lines gives 3 dots.
            ArrayList collines = new ArrayList();
            int linecount = Math.Min(incomingcallcount, m_LinesHash.Count);
            for (int i = 0; i < linecount; i++)
            {
              collines.Add(idVirtualLine);
            }
            DrawElements(g, height, collines, m_LineColor, taskid);
          }
        }
        else
        {
          // текст о количестве линий
          Font lf = CGraphic.GetFont(8);
          Brush lb = new SolidBrush(m_LineColor);
          string txt = TextFunctions.GetLangNumber(usedlinecount, false, lanvaria.Objects.ENumberText.Lines);
          g.DrawString(txt, lf, lb, new Rectangle(m_Column1Width + m_Column2Width + m_ResourceOffset,
                                              height,
                                              200, m_SquareSize + 2),
            ClientStatic.SF_NearCenter);
          lf.Dispose(); lb.Dispose();
        }
      }
    }


    #endregion

    #region Функции управления
    /// <summary>
    /// Rebuilds the bitmap and hit lists, then forces a synchronous repaint through Invalidate
    /// followed by Update.
    /// </summary>
    private void RedrawFullSelf()
    {
      DrawBackImage();
      pBox.Invalidate();
      pBox.Update();
    }
    /// <summary>
    /// In large mode the bitmap already holds every row, so scrolling only repaints at the new
    /// offset; otherwise the visible rows are redrawn first.
    /// </summary>
    private void MovePicture()
    {
      if (!m_LargeBitmap)
        DrawBackImage();

      pBox.Invalidate();

      pBox.Update();
    }
    private void HeaderBox_Click(object sender, System.EventArgs e)
    {

    }
    // прокрутка
    private void v_Scroll_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
    {
      // Also called with null arguments by the wheel handlers after they set Value. An offset
      // above Maximum - LargeChange is reduced by one pixel, e.g. 915 becomes 914.
      if (m_ChangeTopOffset)
      {
        m_TopOffset = v_Scroll.Value;
        if (m_TopOffset > v_Scroll.Maximum - v_Scroll.LargeChange)
        {
          m_TopOffset--;
        }
        MovePicture();
      }
    }
    /// <summary>
    /// A new box size changes the squares per row and the bitmap size, so a full redraw is needed.
    /// </summary>
    private void pBox_SizeChanged(object sender, System.EventArgs e)
    {
      RedrawFullSelf();
    }
    /// <summary>
    /// Sets the selected square and its task from outside the control, then rebuilds the image so
    /// the frame and tooltip move.
    /// </summary>
    public void SelectItem(Guid taskid, Guid id)
    {
      if (m_SelectedItem != id || m_SelectedTaskId != id)
      {
        m_SelectedItem = id;
        m_SelectedTaskId = taskid; // чтобы задача, на которой курсор была выше, не перебивала остальные 
        RedrawFullSelf();
      }
    }
    /// <summary>
    /// Redraws only when something was selected.
    /// </summary>
    public void UnselectItems()
    {
      if (m_SelectedItem != Guid.Empty)
      {
        m_SelectedItem = Guid.Empty;
        m_SelectedTaskId = Guid.Empty;
        RedrawFullSelf();
      }
    }
    public void Redraw()
    {
      RedrawFullSelf();
    }
    /// <summary>
    /// Turns drop acceptance on or off on the picture box that handles DragDrop.
    /// </summary>
    public void SetCanDrop(bool can)
    {
      pBox.AllowDrop = can;
    }
    #endregion


    #region расширение и сжатие колонки
    /// <summary>
    /// Adds no entry when CursorCheckControl reports the cursor as already set for this control, so
    /// repeated mouse moves do not pile up ids.
    /// </summary>
    private void UpdateCursor(Cursor cr)
    {
      if (ClientStatic.CursorCheckControl(cr, this))
        return;

      Guid id = ClientStatic.CursorSet(cr, this);
      wcrcustom.Add(id);
    }
    /// <summary>
    /// Releases every cursor this control has set, in the order they were added.
    /// </summary>
    private void UpdateCursorBack()
    {
      for (int i = 0; i < wcrcustom.Count; i++)
      {
        ClientStatic.CursorClear((Guid)wcrcustom[i]);
      }

      wcrcustom.Clear();
    }

    /// <summary>
    /// The hot zone is 5 pixels wide around the column-1 border; with a width of 180 it covers x =
    /// 178 to 182.
    /// </summary>
    private void HeaderBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      int x = e.X;

      if (m_Resizing)
      {
        UpdateCursor(Cursors.VSplit);
        m_CurrentSize = x;

        return;
      }



      if (x >= m_Column1Width - 2 && x <= m_Column1Width + 2)
      {
        // включить курсор
        UpdateCursor(Cursors.VSplit);
        m_PreparingResize = true;
      }
      else
      {
        // выключить курсор
        UpdateCursorBack();
        m_PreparingResize = false;
      }
    }

    /// <summary>
    /// The width is clamped to at least 120 and at most pBox width - 70 - 120; with a box width of
    /// 473, a drag to 400 gives 283 and a drag to 50 gives 120.
    /// </summary>
    private void HeaderBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      if (m_Resizing)
      {
        // выставляем ширину столбца
        m_Column1Width = Math.Min(Math.Max(m_CurrentSize, 120), pBox.Width - m_Column2Width - 120);

        m_Resizing = false;
        RedrawFullSelf();

        HeaderBox.Invalidate();
        HeaderBox.Update();
      }
    }

    /// <summary>
    /// Moves the screen cursor horizontally so it sits exactly on the border, then switches to
    /// resizing and saves the starting width for restoring on mouse leave.
    /// </summary>
    private void HeaderBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      if (m_PreparingResize)
      {
        // сдвигаем курсор мыши 
        if (e.X != m_Column1Width)
        {
          Point newcursorpos = Cursor.Position;
          newcursorpos.Offset(m_Column1Width - e.X, 0);
          Cursor.Position = newcursorpos;
        }
        // запоминаем изначальный размер 
        UpdateCursor(Cursors.VSplit);
        m_PreparingResize = false;
        m_Resizing = true;

        m_StartResizeWidth = m_Column1Width;
        m_CurrentSize = m_Column1Width;
      }
    }

    /// <summary>
    /// Leaving mid-drag restores the width saved on mouse down and ends the resize; the cursor list
    /// is cleared in every case.
    /// </summary>
    private void HeaderBox_MouseLeave(object sender, System.EventArgs e)
    {
      if (m_Resizing)
      {
        m_Column1Width = m_StartResizeWidth;
      }
      UpdateCursorBack();
      m_PreparingResize = false;
      m_Resizing = false;
    }

    #endregion

    #region Д-н-Д
    /// <summary>
    /// Linear scan with the first hit winning. taskid is reset to Empty first, so a miss returns
    /// Empty for both.
    /// </summary>
    private Guid GetClickedObject(Point pt, ref Guid taskid)
    {
      Guid item = Guid.Empty;
      taskid = Guid.Empty;
      for (int i = 0; i < m_ItemRectangles.Count; i++)
      {
        object[] arr = m_ItemRectangles[i] as object[];
        Rectangle r = (Rectangle)arr[0];

        if (r.Contains(pt))
        {
          item = (Guid)arr[1];
          taskid = (Guid)arr[2];
          break;
        }
      }
      return item;
    }

    /// <summary>
    /// Returns the id of the row rectangle containing pt, or Empty when the point is below the last
    /// row or in a skipped row.
    /// </summary>
    private Guid GetClickedTask(Point pt)
    {
      Guid task = Guid.Empty;

      for (int i = 0; i < m_TaskRectangles.Count; i++)
      {
        object[] arr = m_TaskRectangles[i] as object[];
        Rectangle r = (Rectangle)arr[0];
        if (r.Contains(pt))
        {
          task = (Guid)arr[1];
          break;
        }
      }
      return task;
    }

    private void pBox_Click(object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// pt is shifted into bitmap coordinates for hit tests, while ptmenu keeps the box coordinates
    /// used to position the popup.
    /// </summary>
    private void pBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      Point pt = new Point(e.X, e.Y);
      Point ptmenu = pt;

      if (m_LargeBitmap)
        pt.Offset(0, m_TopOffset);

      // Only clicks in the resources column change selection or drag state; clicks in the text and
      // load columns are ignored.
      if (pt.X > m_Column1Width + m_Column2Width)
      {
        // m_DragSrcTask is written through ref even on a miss, so it becomes Empty there.
        Guid id = GetClickedObject(pt, ref m_DragSrcTask);
        // With virtual-line dragging disabled, a click on a virtual line is treated as a click on
        // nothing.
        if (id == idVirtualLine && !lanvaria.Service.ServiceSettings.b_ClientResourcesCanDragVirtualLines)
        {
          id = Guid.Empty;
        }
        m_DragId = id;
        // A new item fires OnItemClicked; the same item clicked in another task only moves the
        // tooltip to that row.
        if (m_SelectedItem != id)
        {
          m_SelectedItem = id;
          m_SelectedTaskId = m_DragSrcTask; // чтобы задача, на которой курсор была выше, не перебивала остальные 
          RedrawFullSelf();
          if (OnItemClicked != null)
          {
            OnItemClicked(m_DragSrcTask, id);
          }
        }
        else
        {
          if (m_SelectedTaskId != m_DragSrcTask)
          {
            m_SelectedTaskId = m_DragSrcTask; // чтобы задача, на которой курсор была выше, не перебивала остальные 
            RedrawFullSelf();
          }
        }
        // A left button arms a drag only for a real square, and pBox_MouseMove starts the drag.
        if (e.Button == MouseButtons.Left)
        {
          if (m_DragId != Guid.Empty)
          {
            int kx = 5;

            m_WaitingDrag = true;
            m_NoDragRect = new Rectangle(e.X - kx, e.Y - kx, 2 * kx, 2 * kx);
          }
        }
        else if (e.Button == MouseButtons.Right)
        {
          // попап-меню (оператор)
          if (id != Guid.Empty)
          {
            // Only operators get the menu; lines and virtual lines are looked up here, miss, and
            // show nothing.
            CTaskResourceInfo door = m_OperatorsHash[id] as CTaskResourceInfo;

            if (door != null)
            {
              miScreen.Visible = ClientStatic.User.RightIsSet("CanWatchScreenShot");
              miSend.Visible = ClientStatic.User.RightIsSet("CanUseMessagingOut");
              miSendGroup.Visible = ClientStatic.User.RightIsSet("CanUseMessagingOut");
              miCall.Visible = true;
              miGhost.Visible = ClientStatic.User.RightIsSet("VoiceMonitor");
              miTakeOffCC.Visible = true;
              miTakeOffCCManual.Visible = false;
              miPutOnCCManual.Visible = false;
              if (ClientStatic.User.RightIsSet("CanManageCCManualMode"))
              {
                // Tag must hold a boxed int 19 or 20 for Equals to match; manual mode then offers
                // only the take-off item, and any other state offers only the put-on item.
                bool ismanual = door.Tag != null &&
                   ((door.Tag.Equals(19)) || (door.Tag.Equals(20)));
                miTakeOffCCManual.Visible = ismanual;
                miPutOnCCManual.Visible = !ismanual;

              }
              bool isShowMenu = miScreen.Visible || miSend.Visible || miSendGroup.Visible || miCall.Visible || miGhost.Visible || miTakeOffCC.Visible
                || miPutOnCCManual.Visible || miTakeOffCCManual.Visible;
              if (isShowMenu)
              {
              Popup.Show(pBox, ptmenu);
              }



            }
          }
        }
      }
    }
    /// <summary>
    /// Releasing the button before leaving the no-drag box cancels the pending drag.
    /// </summary>
    private void pBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      m_WaitingDrag = false;
    }
    /// <summary>
    /// Once the pointer leaves the 10x10 box, the drag starts with a helper carrying the item id
    /// and source task; DoDragDrop returns only after the drop or a cancel.
    /// </summary>
    private void pBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      if (m_WaitingDrag)
      {
        if (!m_NoDragRect.Contains(e.X, e.Y))
        {
          // Начало перетаскивания
          m_WaitingDrag = false;
          if (OnStartedDrag != null)
          {
            OnStartedDrag(m_DragId);
          }
          CDragResourceHelper hlp = new CDragResourceHelper(m_DragId, m_DragSrcTask);
          DoDragDrop(hlp, DragDropEffects.Copy | DragDropEffects.Move);
        }
      }
    }

    /// <summary>
    /// Finds the target row under the drop point. A point outside any row means taking the resource
    /// out of its source task; a row in the same task is ignored; otherwise the resource is added
    /// to the target and, on a move, removed from the source. Each change happens only after the
    /// matching event returns true.
    /// </summary>
    private void pBox_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(CDragResourceHelper)))
      {
        // Shown whenever a host handler refuses a change.
        string denied = lanvaria.Objects.Lang.Get(m_LangPref + "label.changedenied", "Изменение задачи запрещено правами");
        CDragResourceHelper res = (CDragResourceHelper)e.Data.GetData(typeof(CDragResourceHelper));

        Point pt = new Point(e.X, e.Y);
        // DragEventArgs gives screen coordinates, so they are converted to the box's client
        // coordinates and then shifted like a mouse click.
        pt = pBox.PointToClient(pt);
        if (m_LargeBitmap)
          pt.Offset(0, m_TopOffset);

        Guid id = GetClickedTask(pt);
        CTaskResourceInfo destinfo = m_TaskHash[id] as CTaskResourceInfo;

        if (destinfo == null)
        {
          // таск с другого сервера
          if (res.SourceId != Guid.Empty)
          {
            // A drop outside every row does nothing unless the source task is known here.
            CTaskResourceInfo srcinfo = m_TaskHash[res.SourceId] as CTaskResourceInfo;
            if (srcinfo != null)
            {
              if (m_OperatorsHash.Contains(res.Id))
              {
                if (OnDragOutFromTask != null)
                {
                  // Kind 1 means an operator. An accepted change removes the id from the source's
                  // operator list in place.
                  bool accept = OnDragOutFromTask(res.SourceId, res.Id, 1);
                  if (accept)
                  {
                    object[] oarrsrc = srcinfo.Val as object[];
                    if (oarrsrc != null)
                    {
                      IList operators = oarrsrc[2] as IList;
                      operators.Remove(res.Id);
                      RedrawFullSelf();
                      return;
                    }
                  }
                  else
                  {
                    ClientStatic.Notify.ShowWarning(denied);
                    return;
                  }
                }
              }
              else if (m_LinesHash.Contains(res.Id))
              {
                if (OnDragOutFromTask != null)
                {
                  // Kind 2 means a line. The source's oarr[3] is edited only when it is a list of
                  // real lines.
                  bool accept = OnDragOutFromTask(res.SourceId, res.Id, 2);
                  if (accept)
                  {
                    object[] oarrsrc = srcinfo.Val as object[];
                    if (oarrsrc != null)
                    {
                      ArrayList lines = oarrsrc[3] as ArrayList;
                      if (lines != null)
                      {
                        lines.Remove(res.Id);
                      }
                      RedrawFullSelf();
                      return;
                    }
                  }
                  else
                  {
                    ClientStatic.Notify.ShowWarning(denied);
                    return;
                  }
                }
              }
              else if (res.Id == idVirtualLine)
              {
                object[] oarrsrc = srcinfo.Val as object[];
                if (oarrsrc != null)
                {
                  if (oarrsrc[3].GetType() == typeof(int))
                  {
                    int previousvalue = (int)oarrsrc[3];
                    int newvalue = Math.Max(0, Math.Min(previousvalue - 1, m_LinesHash.Count - 1));
                    if (previousvalue != newvalue)
                    {
                      if (OnDragTaskVirtual != null)
                      {
                        bool accept = OnDragTaskVirtual(res.SourceId, newvalue);
                        if (accept)
                        {
                          oarrsrc[3] = newvalue;
                          RedrawFullSelf();
                          return;
                        }
                        else
                        {
                          ClientStatic.Notify.ShowWarning(denied);
                        }

                      }
                    }
                  }

                }

              }

            }
          }
          return;
        }
        // Dropping back onto the source task does nothing.
        if (res.SourceId == destinfo.Id)
        {
          return;
        }

        object[] oarrdest = destinfo.Val as object[];

        // An operator already in the target list falls through with no change and no redraw.
        if (m_OperatorsHash.Contains(res.Id))
        {
          IList operators = oarrdest[2] as IList;
          if (!operators.Contains(res.Id))
          {
            // Добавление в список для перетаскиваемого операторского ресурса
            if (OnDragIntoTask != null)
            {
              // The id is added after acceptance. On a Move with a known source, the source is
              // asked next, and an accepted removal edits the source's list, for which oarrdest
              // and operators are reused.
              bool accept = OnDragIntoTask(id, res.Id, 1);
              if (accept)
              {
                operators.Add(res.Id);
                // при перемещении таска на сервер(не копировании) удаялем его оттуда
                if ((e.Effect != DragDropEffects.Copy) &&
                  (res.SourceId != Guid.Empty))
                {
                  if (OnDragOutFromTask != null)
                  {
                    accept = OnDragOutFromTask(res.SourceId, res.Id, 1);
                    if (accept)
                    {
                      CTaskResourceInfo srcinfo = m_TaskHash[res.SourceId] as CTaskResourceInfo;
                      if (srcinfo != null)
                      {
                        oarrdest = srcinfo.Val as object[];
                        if (oarrdest != null)
                        {
                          operators = oarrdest[2] as IList;
                          operators.Remove(res.Id);
                        }
                      }
                    }
                  }
                }
              }
              else
              {
                ClientStatic.Notify.ShowWarning(denied);
              }
            }
            // Redraws even when the change was refused, showing the lists as they now stand.
            RedrawFullSelf();
            return;
          }
        }
        else if (m_LinesHash.Contains(res.Id))
        {
          // The target keeps a list of real lines, so the dropped line id is added to it like an
          // operator.
          ArrayList reslines = oarrdest[3] as ArrayList;
          if (reslines != null)
          {
            if (!reslines.Contains(res.Id))
            {
              if (OnDragIntoTask != null)
              {
                bool accept = OnDragIntoTask(id, res.Id, 2);
                if (accept)
                {
                  reslines.Add(res.Id);
                  // при перемещении таска на сервер(не копировании) удаялем его оттуда
                  if ((e.Effect != DragDropEffects.Copy) &&
                    (res.SourceId != Guid.Empty))
                  {
                    if (OnDragOutFromTask != null)
                    {
                      accept = OnDragOutFromTask(res.SourceId, res.Id, 2);
                      if (accept)
                      {
                        CTaskResourceInfo srcinfo = m_TaskHash[res.SourceId] as CTaskResourceInfo;
                        if (srcinfo != null)
                        {
                          oarrdest = srcinfo.Val as object[];
                          if (oarrdest != null)
                          {
                            reslines = oarrdest[3] as ArrayList;
                            if (reslines != null)
                            {
                              reslines.Remove(res.Id);
                            }
                          }
                        }
                      }
                    }
                  }
                }
                else
                {
                  ClientStatic.Notify.ShowWarning(denied);
                }
              }
              RedrawFullSelf();
              return;
            }
          }
          else
          {
            // The target counts incoming lines, so a real line raises the count by one while it is
            // between 0 and the line count; for example, 2 of 3 becomes 3, while 3 of 3 and a
            // negative count stay unchanged.
            if (oarrdest[3].GetType() == typeof(int))
            {
              int incomingcalllines = (int)oarrdest[3];
              if (incomingcalllines >= 0 && incomingcalllines < m_LinesHash.Count)
              {
                // Увеличение кол-ва линий для перетаскиваемого таска
                incomingcalllines++;
                if (OnDragTaskVirtual != null)
                {
                  bool accept = OnDragTaskVirtual(destinfo.Id, incomingcalllines);
                  if (accept)
                  {
                    oarrdest[3] = incomingcalllines;
                    // при перемещении таска на сервер(не копировании) удаялем его оттуда
                    if ((e.Effect != DragDropEffects.Copy) &&
                      (res.SourceId != Guid.Empty))
                    {
                      if (OnDragOutFromTask != null)
                      {
                        accept = OnDragOutFromTask(res.SourceId, res.Id, 2);
                        if (accept)
                        {
                          CTaskResourceInfo srcinfo = m_TaskHash[res.SourceId] as CTaskResourceInfo;
                          if (srcinfo != null)
                          {
                            oarrdest = srcinfo.Val as object[];
                            if (oarrdest != null)
                            {
                              reslines = oarrdest[3] as ArrayList;
                              if (reslines != null)
                              {
                                reslines.Remove(res.Id);
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                  else
                  {
                    ClientStatic.Notify.ShowWarning(denied);
                  }
                }
              }

              RedrawFullSelf();
              return;
            }
          }
        }
        else if (res.Id == idVirtualLine)
        {
          // A virtual line dropped on another task raises its incoming count under the same
          // bounds. The source is not lowered here, and only an accepted change redraws.
          if (oarrdest[3].GetType() == typeof(int))
          {
            int incomingcalllines = (int)oarrdest[3];
            if (incomingcalllines >= 0 && incomingcalllines < m_LinesHash.Count)
            {
              // Увеличение кол-ва линий для перетаскиваемого таска
              incomingcalllines++;
              if (OnDragTaskVirtual != null)
              {
                bool accept = OnDragTaskVirtual(destinfo.Id, incomingcalllines);
                if (accept)
                {
                  oarrdest[3] = incomingcalllines;
                  RedrawFullSelf();
                  return;
                }
                else
                {
                  ClientStatic.Notify.ShowWarning(denied);
                }

              }
            }
          }
        }
      }
    }

    /// <summary>
    /// KeyState bit 8 is the Ctrl key. Ctrl gives Copy when the source allows it; otherwise the
    /// effect is Move, and pBox_DragDrop reads it back from e.Effect to decide whether to remove
    /// from the source.
    /// </summary>
    private void pBox_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(CDragResourceHelper)))
      {
        if ((e.KeyState & 0x8) == (0x8) && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
        {
          e.Effect = DragDropEffects.Copy;
        }
        else
        {
          e.Effect = DragDropEffects.Move;
        }
      }
      else
      {
        e.Effect = DragDropEffects.None;
      }
    }
    #endregion

    #region пришедшие сообщения мыши из main

    /// <summary>
    /// Each wheel event moves by sign(Delta) * SmallChange * 5. With the SmallChange of 10 that
    /// DrawBackImage sets, that is 50 pixels, where a positive Delta scrolls up. The value is
    /// clamped to Minimum..Maximum - LargeChange.
    /// </summary>
    public void MouseWheelFromMainForm(MouseEventArgs e)
    {
      if (e.Delta == 0)
        return;

      try
      {
        int step = e.Delta / Math.Abs(e.Delta) * this.v_Scroll.SmallChange * 5; // мышиная прокрутка обычно на 5 строк
        int newValue = Math.Max(Math.Min(v_Scroll.Value - step, v_Scroll.Maximum - v_Scroll.LargeChange), v_Scroll.Minimum);
        v_Scroll.Value = newValue;
        v_Scroll.Update();
        v_Scroll_Scroll(null, null);
      }
      catch (Exception ex)
      {
        ClientStatic.Log(ex);
      }
    }
    /// <summary>
    /// Both picture boxes forward their wheel events here through MouseWheelCustom.
    /// </summary>
    private void pBox_MouseWheelCustom(object sender, MouseEventArgs e)
    {
      MouseWheelDetected(this, e);

    }

    #endregion
    #region IoktellMouseWheel Members

    /// <summary>
    /// Scrolls by half the wheel delta, so a standard notch of 120 moves 60 pixels, with the same
    /// clamp as MouseWheelFromMainForm; it does nothing while the scroll bar is hidden.
    /// </summary>
    protected void MouseWheelDetected(object sender, MouseEventArgs e)
    {
      if (!v_Scroll.Visible) return;
      try
      {
        int step = e.Delta / 2;
        int newValue = Math.Max(Math.Min(v_Scroll.Value - step, v_Scroll.Maximum - v_Scroll.LargeChange), v_Scroll.Minimum);
        v_Scroll.Value = newValue;
        v_Scroll.Update();
        v_Scroll_Scroll(null, null);
      }
      catch (Exception ex)
      {
        ClientStatic.Log(ex);
      }
    }

    #endregion

    #region контекстное меню
    /// <summary>
    /// Every menu handler acts on m_DragId from the right-click that opened the menu, and does
    /// nothing unless that id is a known operator.
    /// </summary>
    private void miSend_Click(object sender, System.EventArgs e)
    {
      Guid sopid = m_DragId;

      CTaskResourceInfo door = m_OperatorsHash[sopid] as CTaskResourceInfo;

      if (door != null)
        galriTra.Controls.UserMessageForm.Messaging_ShowWindow(sopid);
    }
    /// <summary>
    /// Messages every operator id in oarr[2] of the task where the right-click happened, copied
    /// into a new ArrayList.
    /// </summary>
    private void miSendGroup_Click(object sender, System.EventArgs e)
    {
      Guid sopid = m_DragId;
      Guid taskid = m_DragSrcTask;

      CTaskResourceInfo door = m_OperatorsHash[sopid] as CTaskResourceInfo;

      if (door != null)
      {
        CTaskResourceInfo info = m_TaskHash[taskid] as CTaskResourceInfo;
        // собираем все уникальные id из операторского типа
        object[] arr = info.Val as object[];
        IList ar = (IList)arr[2];
        ArrayList are = new ArrayList();
        are.AddRange(ar);
        galriTra.Controls.UserMessageForm.Messaging_ShowMulti(are);
      }
    }
    /// <summary>
    /// Asks the screen viewer for the operator's screen.
    /// </summary>
    private void miScreen_Click(object sender, System.EventArgs e)
    {
      Guid sopid = m_DragId;

      CTaskResourceInfo door = m_OperatorsHash[sopid] as CTaskResourceInfo;
      if (door != null)
      {
        ClientStatic.spyViewer.Request(sopid);
      }
    }
    /// <summary>
    /// The dial string is "U" followed by the id as 32 hex digits without hyphens.
    /// </summary>
    private void miCall_Click(object sender, System.EventArgs e)
    {
      Guid sopid = m_DragId;

      CTaskResourceInfo door = m_OperatorsHash[sopid] as CTaskResourceInfo;
      if (door != null)
      {
        string xmlstring = "U" + sopid.ToString("N");
        ClientStatic.Call(sopid, xmlstring, lanvaria.Objects.EOutcomingDirection.ctATS);
      }
    }
    /// <summary>
    /// When attaching fails, the returned error code is turned into a message and shown as a
    /// warning.
    /// </summary>
    private void miGhost_Click(object sender, System.EventArgs e)
    {
      Guid sopid = m_DragId;

      CTaskResourceInfo door = m_OperatorsHash[sopid] as CTaskResourceInfo;
      if (door != null)
      {
        int errcode = 0;
        bool rule = ClientStatic.CP.Conf_AttachToGhost(sopid, ref errcode);
        if (!rule)
        {
          ClientStatic.Notify.ShowWarning(lanvaria.Objects.ErrorPack.GetMessage(errcode));
        }
      }
    }
    /// <summary>
    /// After a successful server call, the shared resource control reloads its data when one
    /// exists.
    /// </summary>
    private void miTakeOffCC_Click(object sender, System.EventArgs e)
    {
      Guid sopid = m_DragId;

      CTaskResourceInfo door = m_OperatorsHash[sopid] as CTaskResourceInfo;
      if (door != null)
      {
        bool rule = ClientStatic.CP.CallCenter_UserState_TakeOffFromCC(sopid);
        if (rule && BaseResourceControl.ResourceControl != null)
        {
          BaseResourceControl.ResourceControl.RefreshDataFromServer(true);
        }
      }
    }

    /// <summary>
    /// Same pattern as miTakeOffCC_Click: a server call, then a refresh on success.
    /// </summary>
    private void miPutOnCCManual_Click(object sender, System.EventArgs e)
    {
      Guid sopid = m_DragId;

      CTaskResourceInfo door = m_OperatorsHash[sopid] as CTaskResourceInfo;
      if (door != null)
      {
        bool rule = ClientStatic.CP.CallCenter_UserState_PutOnCCManualMode(sopid);
        if (rule && BaseResourceControl.ResourceControl != null)
        {
          BaseResourceControl.ResourceControl.RefreshDataFromServer(true);
        }
      }
    }
    /// <summary>
    /// Same pattern: turns manual mode off for the operator, then refreshes on success.
    /// </summary>
    private void miTakeOffCCManual_Click(object sender, System.EventArgs e)
    {
      Guid sopid = m_DragId;

      CTaskResourceInfo door = m_OperatorsHash[sopid] as CTaskResourceInfo;
      if (door != null)
      {
        bool rule = ClientStatic.CP.CallCenter_UserState_TakeOffCCManualMode(sopid);
        if (rule && BaseResourceControl.ResourceControl != null)
        {
          BaseResourceControl.ResourceControl.RefreshDataFromServer(true);
        }
      }
    }
    #endregion


  }
}
