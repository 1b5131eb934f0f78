/*
 * Shows person and group icons (CObjectPersonal) on a scrollable canvas and lets the user select,
 * drag, align and repack them, saving each position in the CPersonalSettings stored under the
 * object's NumberId. Drawing goes RedrawWindowSelf → RedrawWindow → ShiftToZero, which normalises
 * coordinates and computes m_FieldRect, → internal_RedrawObjects into the back buffer m_BackBmp.
 * pBox_Paint then copies that bitmap to the screen and draws the selection or moving frame on top.
 * MouseDown, MouseMove and MouseUp share the selection points and the
 * m_IsSelecting/m_IsMoving/m_WasMoved flags. State updates from other threads reach the UI thread
 * through UpdateState, and context-menu commands leave as integer codes through OnPopup.
 */
using System;
using System.Resources;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using lanvaria.Objects;
using lanvaria.Classes;
using galriTra.Controls;

namespace galriTra.Office.Personal
{
	public class PersonalViewControl : UserControl, IClientControl, IClientKeyDown, IPersonalViewControl
	{
		#region  parameters
		/// <summary>
		/// Width limit of the overview bitmap built in SchemeBox_MouseDown; SchemaMaxHeight limits
		/// its height, and the field's aspect ratio is kept.
		/// </summary>
		private int m_SchemaMaxWidth = 300;
		public int SchemaMaxWidth
		{
			get	{return m_SchemaMaxWidth;} 
			set	{m_SchemaMaxWidth = value;}
		}

		private int m_SchemaMaxHeight = 300;
		public int SchemaMaxHeight
		{
			get	{return m_SchemaMaxHeight;} 
			set	{m_SchemaMaxHeight = value;}
		}

		private int m_MaxTitleWidth = 150;
		public int MaxTitleWidth
		{
			get	{return m_MaxTitleWidth;} 
			set	{m_MaxTitleWidth = value;}
		}

		/// <summary>
		/// Pixels per scroll unit: SetScrollBarParams divides field bounds, LargeChange and offsets
		/// by it.
		/// </summary>
		private int m_ScrollPixel = 1;
		public int ScrollPixel
		{
			get	{return m_ScrollPixel;} 
			set	{m_ScrollPixel = value;}
		}

		/// <summary>
		/// SmallChange for both scrollbars. The mouse wheel scrolls by five of these steps, and
		/// edge autoscroll during a drag scrolls by one step per mouse move.
		/// </summary>
		private int m_ScrollSmall = 20;
		public int ScrollSmall
		{
			get	{return m_ScrollSmall;} 
			set	{m_ScrollSmall = value;}
		}

		/// <summary>
		/// Amount added to or removed from a scrollbar Maximum in editor mode when the user scrolls
		/// past the end or back towards the content.
		/// </summary>
		private int m_ScrollAdd = 100;
		public int ScrollAdd
		{
			get	{return m_ScrollAdd;} 
			set	{m_ScrollAdd = value;}
		}

		public int SelCount
		{
			get	{return SelectedObjects.Count;}
		}

		private ObjectPersonalItemCollection m_Objects = new ObjectPersonalItemCollection();
		public ObjectPersonalItemCollection Objects
		{
			get {return m_Objects;}
			// Assigning a collection clears the selection, recounts visible objects and redraws.
			// Every object's NumberId must already have an entry in ObjectSettingsHash, because
			// RefreshView reads its Visible flag.
			set {m_Objects = value;RefreshView();}
		}

		private Hashtable m_ObjectSettingsHash = new Hashtable();
		public Hashtable ObjectSettingsHash
		{
			get {return m_ObjectSettingsHash;}
			// A new settings table becomes the unmodified baseline, so IsModified reports only
			// moves made after this assignment.
			set {m_ObjectSettingsHash = value;m_IsModified = false;}
		}

		private bool m_IsModified = false;
		/// <summary>
		/// Set to true by MoveSelectedObjects; reset only by assigning ObjectSettingsHash.
		/// </summary>
		public bool IsModified
		{
			get {return m_IsModified;}
		}

		/// <summary>
		/// When true, ShiftToZero snaps every object to the cell grid and a finished drag rounds
		/// positions to multiples of 10. The View setter turns it off only for Free mode.
		/// </summary>
		private bool ArrangeIcons = true;

		public ArrayList Selected
		{
			get	{return SelectedObjects;}
		}

		/// <summary>
		/// Icon position of SelectedObjects[0] when a drag starts; the next field holds the canvas
		/// mouse point at that moment. Their difference is the grab offset that MouseMove uses for
		/// snapping.
		/// </summary>
		private Point m_MovingStartPoint = new Point();
		private Point m_MovingMouseStartPoint = new Point();

		private EPersonalTab m_Tab = EPersonalTab.Organization;
		public EPersonalTab Tab
		{
			get {return m_Tab;} 
			set {m_Tab = value;}
		}

		private EPersonalViewMode m_View = EPersonalViewMode.Free;
		public EPersonalViewMode View
		{
			get {return m_View;}
			// Free mode enables the Align submenu and turns off snapping. Every other mode
			// disables Align and turns snapping on, and ShiftToZero then repacks the icons through
			// RearrangeIcons. The setter adjusts the scrollbars but does not redraw.
			set 
			{
				m_View = value;
				UpdateScrolls();
				if ( m_View == EPersonalViewMode.Free )
				{
					menuArrange.Enabled = true;
					ArrangeIcons = false;
				}
				else
				{
					menuArrange.Enabled = false;
					ArrangeIcons = true;
				}
			}
		}

		private Color c_Back = Color.White;
		public Color ColorBack
		{
			get	{return c_Back;} 
			set	{c_Back = value;}
		}

		private Color c_ObjectBorder = Color.Black;
		public Color ColorObjectBorder
		{
			get	{return c_ObjectBorder;} 
			set	{c_ObjectBorder = value;}
		}
		
		private Color c_LineSignBorder = Color.Black;
		public Color ColorLineSign
		{
			get	{return c_LineSignBorder;} 
			set	{c_LineSignBorder = value;}
		}

		private Color c_NumberText = Color.Green;
		public Color ColorNumberText
		{
			get	{return c_NumberText;} 
			set	{c_NumberText = value;}
		}

		private Color c_DescriptionText = Color.Gray;
		public Color ColorDescriptionText
		{
			get {return c_DescriptionText;} 
			set {c_DescriptionText = value;}
		}

		private Color c_SelectedObjectBorder = Color.Gray;
		public Color ColorSelectedObjectBorder
		{
			get	{return c_SelectedObjectBorder;}
			set	{c_SelectedObjectBorder = value;}
		}

		private Color c_SelectionDashedRect = Color.Black;
		public Color ColorSelectionDashedRect
		{
			get	{return c_SelectionDashedRect;}
			set	{c_SelectionDashedRect = value;}
		}

		private Color c_MovingObjectBorder = Color.DodgerBlue;
		public Color ColorMovingObjectBorder
		{
			get	{return c_MovingObjectBorder;} 
			set	{c_MovingObjectBorder = value;}
		}

		private Color c_BackObj1 = Color.White;
		public Color ColorBackObjGrad1
		{
			get	{return c_BackObj1;}
			set	{c_BackObj1 = value;}
		}

		private Color c_BackObj2 = Color.White;
		public Color ColorBackObjGrad2
		{
			get	{return c_BackObj2;}
			set	{c_BackObj2 = value;}
		}

		private Color c_GroupText = Color.Black;
		public Color ColorGroupText
		{
			get	{return c_GroupText;}
			set	{c_GroupText = value;}
		}

		private Font f_Group = null;
		public Font FontGroup
		{
			// A null font falls back to the control's Font. CreateGDIObjects overwrites all three
			// fonts, and DisposeGDIObjects disposes whatever font is stored, including one
			// assigned through this setter.
			get	
			{
				if ( f_Group != null )
					return f_Group;
				else
					return Font;
			} 
			set	{f_Group = value;}
		}

		private Font f_Number = null;
		public Font FontNumber
		{
			get	
			{
				if ( f_Number != null )
					return f_Number;
				else
					return Font;
			}
			set	{f_Number = value;}
		}

		private Font f_Description = null;
		public Font FontDescription
		{
			get	
			{
				if ( f_Description != null )
					return f_Description;
				else
					return Font;
			} 
			set	{f_Description = value;}
		}

		private int PopupMouseX = -1;
		private int PopupMouseY = -1;

		/// <summary>
		/// Pixel format of the back buffer re-created on resize and of the overview bitmap.
		/// </summary>
		private PixelFormat pf = PixelFormat.Format32bppRgb;

		private Color c_MOB;

		/// <summary>
		/// Back buffer the size of pBox's client area. It holds only the visible window, already
		/// shifted by offsX/offsY.
		/// </summary>
		private Bitmap m_BackBmp;

		/// <summary>
		/// Whole canvas extent in canvas coordinates; it always covers at least the current window.
		/// m_WindowRect is the visible part, at (offsX, offsY).
		/// </summary>
		private Rectangle m_FieldRect = new Rectangle();
		private Rectangle m_WindowRect = new Rectangle();


		//================================
		//objects
		protected ArrayList SelectedObjects;
		private ArrayList PreviousCoordMoving;

		//================================
		//state flags
		private bool m_IsSelecting;
		private bool m_IsMoving;
		private bool m_WasMoved;

		//================================
		//frame selection
		private bool m_SelectionFrameDrawn = false;
		private bool m_MovingFrameDrawn = false;

		private object ReversFrameLock;
		private object MovingFrameLock;

		/// <summary>
		/// Canvas coordinates (mouse position plus scroll offset) of the drag start and current
		/// point. During a rubber band, TempStart/TempEnd hold its normalised min and max corners.
		/// During a move, TempStartSelection holds the current, possibly snapped, drag point.
		/// </summary>
		private Point StartSelection;
		private Point EndSelection;
		private Point TempStartSelection;
		private Point TempEndSelection;

		private Point LastReversibleFrameS;
		private Point LastReversibleFrameL;

		/// <summary>
		/// Autoscroll direction for the current mouse move: +20, -20 or 0. Only the sign matters,
		/// because MoveImage always scrolls by SmallChange.
		/// </summary>
		private int ShouldOffsetX = 0;
		private int ShouldOffsetY = 0;

		/// <summary>
		/// Number of objects whose settings are Visible, counted by RefreshView. UpdateScrolls uses
		/// it to decide whether the vertical bar is needed in grid views.
		/// </summary>
		private int visibleobjects;

		//================================
		//colors & pens & brushes
		private Brush BackBrush;
		private Brush b_NumberText, b_DescriptionText;
		private LinearGradientBrush BrushBackObject;
		private Pen MovingBorderPen;
		private Pen TempPen;
		//================================
		//string formats
		private StringFormat SFormat;

		//================================
		//scrolling:
		private int MaxX;
		private int MaxY;
		/// <summary>
		/// Bounding box of visible icons, computed by ShiftToZero. After coordinates are shifted
		/// the minimum is forced back to 0.
		/// </summary>
		private int RealMaxX;
		private int RealMaxY;
		private int RealMinX = 0;
		private int RealMinY = 0;
		/// <summary>
		/// Scroll offset in canvas pixels. A client point plus this offset gives the canvas point.
		/// </summary>
		private int offsX = 0;
		private int offsY = 0;
		private SchemeForm SchemeF;

		/// <summary>
		/// Set to true on Load. Until then, mouse move and up, keys and scrollbar growth are
		/// ignored.
		/// </summary>
		private bool m_Editor = false;
		private bool m_GDIcreated = false;

		private UpdateVisualStateHandler UpdateStateH;

		#endregion

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox SchemeBox;
		private galriTra.Controls.lanvariaScrollH_up ScrollH;
		private galriTra.Controls.lanvariaScrollV_up ScrollV;
		private System.Windows.Forms.PictureBox pBox;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem menuCall;
		private System.Windows.Forms.MenuItem menuSwitch;
		private System.Windows.Forms.MenuItem menuIntercept;
		private System.Windows.Forms.MenuItem menuInConf;
		private System.Windows.Forms.MenuItem menuLine1;
		private System.Windows.Forms.MenuItem menuMessages;
		private System.Windows.Forms.MenuItem menuMessageSend;
		private System.Windows.Forms.MenuItem menuMessageHistory;
		private System.Windows.Forms.MenuItem menuScreenshot;
		private System.Windows.Forms.MenuItem menuGhost;
		private System.Windows.Forms.MenuItem menuLine2;
		private System.Windows.Forms.MenuItem menuLine3;
		private System.Windows.Forms.MenuItem menuMyList;
		private System.Windows.Forms.MenuItem menuProperties;
		private System.Windows.Forms.MenuItem menuArrange;
		private System.Windows.Forms.MenuItem menuHor;
		private System.Windows.Forms.MenuItem menuVert;
		private System.Windows.Forms.MenuItem menuOrder;
		private System.ComponentModel.Container components = null;

		public PersonalViewControl()
		{
			// SetLanguage must run after InitializeComponent, since it overwrites the captions the
			// layout code sets.
			InitializeComponent();
			SetLanguage();

			UpdateStateH = new UpdateVisualStateHandler(UpdateStateInControlThread);

			// Opaque plus AllPaintingInWmPaint skips background erasing, which avoids flicker;
			// painting relies fully on the back buffer.
			SetStyle( ControlStyles.Opaque| ControlStyles.Selectable | ControlStyles.UserMouse | 
				ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );

			MouseWheel += new MouseEventHandler(PersonalViewControl_MouseWheel);

			ScrollH.ColorGroup = EColorGroup.Common;
			ScrollV.ColorGroup = EColorGroup.Common;

			// The layout-time client size only seeds the scroll ranges. RedrawWindow and
			// SetScrollBarParams replace them from m_FieldRect later.
			Rectangle R = pBox.ClientRectangle;

			// get params
			MaxX = R.Width;
			MaxY = R.Height;

			RealMaxX = 0;
			RealMaxY = 0;

			offsX = 0;
			offsY = 0;

			SetScrollBarParamsNew(R);

			// init params

			StartSelection = new Point(0, 0);
			EndSelection = new Point(0, 0);
			TempStartSelection = new Point(0, 0);
			TempEndSelection = new Point(0, 0);

			// One overview dialog is created here and reused by every click on SchemeBox.
			SchemeF = new SchemeForm();

			SelectedObjects = new ArrayList(50);
			PreviousCoordMoving = new ArrayList(50);

			ReversFrameLock = new object();
			MovingFrameLock = new object();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Releases the back buffer, fonts, brushes and pens made by CreateGDIObjects.
				DisposeGDIObjects();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the layout: pBox fills the control, ScrollH docks at the bottom, and panel1 on
		/// the right holds ScrollV above the 17x17 SchemeBox that opens the overview. The menu
		/// captions set here are replaced by SetLanguage.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.ScrollV = new galriTra.Controls.lanvariaScrollV_up();
			this.SchemeBox = new System.Windows.Forms.PictureBox();
			this.ScrollH = new galriTra.Controls.lanvariaScrollH_up();
			this.pBox = new System.Windows.Forms.PictureBox();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuCall = new System.Windows.Forms.MenuItem();
			this.menuSwitch = new System.Windows.Forms.MenuItem();
			this.menuIntercept = new System.Windows.Forms.MenuItem();
			this.menuInConf = new System.Windows.Forms.MenuItem();
			this.menuLine1 = new System.Windows.Forms.MenuItem();
			this.menuMessages = new System.Windows.Forms.MenuItem();
			this.menuMessageSend = new System.Windows.Forms.MenuItem();
			this.menuMessageHistory = new System.Windows.Forms.MenuItem();
			this.menuScreenshot = new System.Windows.Forms.MenuItem();
			this.menuGhost = new System.Windows.Forms.MenuItem();
			this.menuLine2 = new System.Windows.Forms.MenuItem();
			this.menuOrder = new System.Windows.Forms.MenuItem();
			this.menuArrange = new System.Windows.Forms.MenuItem();
			this.menuHor = new System.Windows.Forms.MenuItem();
			this.menuVert = new System.Windows.Forms.MenuItem();
			this.menuLine3 = new System.Windows.Forms.MenuItem();
			this.menuMyList = new System.Windows.Forms.MenuItem();
			this.menuProperties = new System.Windows.Forms.MenuItem();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this.ScrollV);
			this.panel1.Controls.Add(this.SchemeBox);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel1.Location = new System.Drawing.Point(617, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(17, 430);
			this.panel1.TabIndex = 13;
			// 
			// ScrollV
			// 
			this.ScrollV.ArrowColor = System.Drawing.Color.Empty;
			this.ScrollV.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(241)), ((System.Byte)(245)));
			this.ScrollV.BarColor = System.Drawing.Color.Empty;
			this.ScrollV.ColorGroup = galriTra.Controls.EColorGroup.Common;
			this.ScrollV.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ScrollV.EmptyColor = System.Drawing.Color.Empty;
			this.ScrollV.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(151)), ((System.Byte)(158)), ((System.Byte)(166)));
			this.ScrollV.FramesPerSecond = 15;
			this.ScrollV.Horizontal = false;
			this.ScrollV.LargeChange = 10;
			this.ScrollV.Location = new System.Drawing.Point(0, 0);
			this.ScrollV.Maximum = 100;
			this.ScrollV.Minimum = 0;
			this.ScrollV.Name = "ScrollV";
			this.ScrollV.PageHeight = 100;
			this.ScrollV.PageTop = 0;
			this.ScrollV.ScreenHeight = 10;
			this.ScrollV.ScrollBarAutoSize = true;
			this.ScrollV.Size = new System.Drawing.Size(17, 413);
			this.ScrollV.SmallChange = 1;
			this.ScrollV.TabIndex = 14;
			this.ScrollV.Value = 0;
			this.ScrollV.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollV_Scroll);
			// 
			// SchemeBox
			// 
			this.SchemeBox.BackColor = System.Drawing.Color.Transparent;
			this.SchemeBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.SchemeBox.Location = new System.Drawing.Point(0, 413);
			this.SchemeBox.Name = "SchemeBox";
			this.SchemeBox.Size = new System.Drawing.Size(17, 17);
			this.SchemeBox.TabIndex = 13;
			this.SchemeBox.TabStop = false;
			this.SchemeBox.Paint += new System.Windows.Forms.PaintEventHandler(this.SchemeBox_Paint);
			this.SchemeBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SchemeBox_MouseUp);
			this.SchemeBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SchemeBox_MouseDown);
			// 
			// ScrollH
			// 
			this.ScrollH.ArrowColor = System.Drawing.Color.Empty;
			this.ScrollH.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(241)), ((System.Byte)(245)));
			this.ScrollH.BarColor = System.Drawing.Color.Empty;
			this.ScrollH.ColorGroup = galriTra.Controls.EColorGroup.Common;
			this.ScrollH.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ScrollH.EmptyColor = System.Drawing.Color.Empty;
			this.ScrollH.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(151)), ((System.Byte)(158)), ((System.Byte)(166)));
			this.ScrollH.FramesPerSecond = 15;
			this.ScrollH.Horizontal = true;
			this.ScrollH.LargeChange = 10;
			this.ScrollH.Location = new System.Drawing.Point(0, 413);
			this.ScrollH.Maximum = 100;
			this.ScrollH.Minimum = 0;
			this.ScrollH.Name = "ScrollH";
			this.ScrollH.PageHeight = 100;
			this.ScrollH.PageTop = 0;
			this.ScrollH.ScreenHeight = 10;
			this.ScrollH.ScrollBarAutoSize = true;
			this.ScrollH.Size = new System.Drawing.Size(617, 17);
			this.ScrollH.SmallChange = 1;
			this.ScrollH.TabIndex = 14;
			this.ScrollH.Value = 0;
			this.ScrollH.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollH_Scroll);
			// 
			// pBox
			// 
			this.pBox.BackColor = System.Drawing.Color.Transparent;
			this.pBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pBox.Location = new System.Drawing.Point(0, 0);
			this.pBox.Name = "pBox";
			this.pBox.Size = new System.Drawing.Size(617, 413);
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
																						this.menuIntercept,
																						this.menuInConf,
																						this.menuLine1,
																						this.menuMessages,
																						this.menuScreenshot,
																						this.menuGhost,
																						this.menuLine2,
																						this.menuOrder,
																						this.menuArrange,
																						this.menuLine3,
																						this.menuMyList,
																						this.menuProperties});
			this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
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
			// menuIntercept
			// 
			this.menuIntercept.Index = 2;
			this.menuIntercept.Text = "#Перехватить вызов";
			this.menuIntercept.Click += new System.EventHandler(this.menuIntercept_Click);
			// 
			// menuInConf
			// 
			this.menuInConf.Index = 3;
			this.menuInConf.Text = "#В конференцию";
			this.menuInConf.Click += new System.EventHandler(this.menuInConf_Click);
			//
			// menuLine1
			//
			this.menuLine1.Index = 4;
			this.menuLine1.Text = "-";
			//
			// menuMessages
			//
			this.menuMessages.Index = 5;
			this.menuMessages.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
			{
				this.menuMessageSend,
				this.menuMessageHistory
			});
			this.menuMessages.Text = "#Сообщения";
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
			// menuScreenshot 
			// 
			this.menuScreenshot.Index = 6;
			this.menuScreenshot.Text = "#Посмотреть экран";
			this.menuScreenshot.Visible = false;
			this.menuScreenshot.Click += new System.EventHandler(this.menuScreenshot_Click);
			// 
			// menuGhost 
			// 
			this.menuGhost.Index = 7;
			this.menuGhost.Text = "#Подключиться к разговору";
			this.menuGhost.Click += new System.EventHandler(this.menuGhost_Click);
			// 
			// menuLine2 
			// 
			this.menuLine2.Index = 8;
			this.menuLine2.Text = "-";
			// 
			// menuOrder 
			// 
			this.menuOrder.Index = 9;
			this.menuOrder.Text = "#Упорядочить";
			this.menuOrder.Click += new System.EventHandler(this.menuOrder_Click);
			// 
			// menuArrange 
			// 
			this.menuArrange.Index = 10;
			this.menuArrange.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuHor,
																						 this.menuVert});
			this.menuArrange.Text = "#Выровнять";
			// 
			// menuHor 
			// 
			this.menuHor.Index = 0;
			this.menuHor.Text = "#По горизонтали";
			this.menuHor.Click += new System.EventHandler(this.menuHor_Click);
			// 
			// menuVert 
			// 
			this.menuVert.Index = 1;
			this.menuVert.Text = "#По вертикали";
			this.menuVert.Click += new System.EventHandler(this.menuVert_Click);
			// 
			// menuLine3 
			// 
			this.menuLine3.Index = 11;
			this.menuLine3.Text = "-";
			// 
			// menuMyList 
			// 
			this.menuMyList.Index = 12;
			this.menuMyList.Text = "#В мой список";
			this.menuMyList.Click += new System.EventHandler(this.menuMyList_Click);
			// 
			// menuProperties 
			// 
			this.menuProperties.Index = 13;
			this.menuProperties.Text = "#Свойства";
			this.menuProperties.Visible = false;
			this.menuProperties.Click += new System.EventHandler(this.menuProperties_Click);
			// 
			// PersonalViewControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pBox);
			this.Controls.Add(this.ScrollH);
			this.Controls.Add(this.panel1);
			this.Name = "PersonalViewControl";
			this.Size = new System.Drawing.Size(634, 430);
			this.Load += new System.EventHandler(this.PersonalViewControl_Load);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.PersonalViewControl_KeyUp);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PersonalViewControl_KeyDown);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#region language
		/// <summary>
		/// Sets each context-menu caption from Lang.Get, passing a resource key and a default text.
		/// </summary>
		private void SetLanguage()
		{
			menuProperties.Text		= Lang.Get("cli.modules.office.personal.commands.properties", "Свойства");
			menuArrange.Text		= Lang.Get("cli.modules.office.personal.commands.arrange", "Выровнять");
			menuHor.Text			= Lang.Get("cli.modules.office.personal.commands.horizontal", "По горизонтали");
			menuVert.Text			= Lang.Get("cli.modules.office.personal.commands.vertical", "По вертикали");
			menuCall.Text			= Lang.Get("cli.modules.office.personal.commands.call", "Позвонить");
			menuMyList.Text			= Lang.Get("cli.modules.office.personal.commands.inmylist", "В мой список");
			menuOrder.Text			= Lang.Get("cli.modules.office.personal.commands.build", "Выстроить");
			menuSwitch.Text			= Lang.Get("cli.modules.office.personal.commands.switch", "Переключить");
			menuIntercept.Text		= Lang.Get("cli.modules.office.personal.commands.intercept", "Перехватить вызов");
			menuMessages.Text		= Lang.Get("cli.modules.office.personal.commands.messages", "Сообщения");
			menuMessageSend.Text	= Lang.Get("cli.modules.office.personal.commands.send", "Отправить");
			menuMessageHistory.Text	= Lang.Get("cli.modules.office.personal.commands.history", "История");
			menuScreenshot.Text		= Lang.Get("cli.modules.office.personal.commands.screenshot", "Посмотреть экран");
			menuInConf.Text			= Lang.Get("cli.modules.office.personal.commands.invitetoconf", "В конференцию");
			menuGhost.Text			= Lang.Get("cli.modules.office.personal.commands.connecttoghost", "Подключиться к разговору");
		}
		#endregion
		#region utils
		/// <summary>
		/// Builds a resource image name from the object kind and state; for example, a selected
		/// non-group user in Busy state gives "PERSONAL_fullbusy_sel". Busy and FullBusy share one
		/// image, Robot groups reuse the fast-connect image, and Queue and Route groups pick an
		/// image by state. Person groups and unlisted states keep the name "null".
		/// </summary>
		private Bitmap GetIconByState(bool isgroup, int grouptype, EUserState ustate, bool selected)
		{
			string resname = "null";

			if (isgroup)
			{
				EPersonalGroupType t = (EPersonalGroupType) grouptype;
				switch (t)
				{
					case EPersonalGroupType.Person:
						break; 
					case EPersonalGroupType.FastConnect:
						resname = "PERSONAL_fast"; 
						break; 
					case EPersonalGroupType.IVR:
						resname = "PERSONAL_ivr";
						break; 
					case EPersonalGroupType.Robot:
						resname = "PERSONAL_fast";
						break;
					case EPersonalGroupType.Queue:
					case EPersonalGroupType.Route:
						EUserState us = ustate;
						switch (us)
						{
							case EUserState.Disconnected:
								resname = "PERSONAL_group_disconnected";
								break;
							case EUserState.FullBusy:
								resname = "PERSONAL_group_fullbusy";
								break;
							case EUserState.Lunch:
								resname = "PERSONAL_group_lunch";
								break;
							case EUserState.Off:
								resname = "PERSONAL_group_off";
								break;
							case EUserState.Ready:
								resname = "PERSONAL_group_ready";
								break;
							case EUserState.WoPhone:
								resname = "PERSONAL_group_wophone";
								break;
							case EUserState.Busy:
								resname = "PERSONAL_group_fullbusy";
								break;
						} break;
					default: break;
				}
			}
			else
			{
				EUserState us = ustate;
				switch (us)
				{
					case EUserState.Disconnected:
						resname = "PERSONAL_disconnected";
						break;
					case EUserState.FullBusy:
						resname = "PERSONAL_fullbusy";
						break;
					case EUserState.Lunch:
						resname = "PERSONAL_lunch";
						break;
					case EUserState.Off:
						resname = "PERSONAL_off";
						break;
					case EUserState.Ready:
						resname = "PERSONAL_ready";
						break;
					case EUserState.WoPhone:
						resname = "PERSONAL_wophone";
						break;
					case EUserState.Busy:
						resname = "PERSONAL_fullbusy";
						break;
				}
			}

			if (selected)
				resname += "_sel";

			return XmlResource.GetImageByName(resname);
		}
		#endregion
		#region GDI

		/// <summary>
		/// Re-creates all drawing resources so changed colours take effect. The caller still has to
		/// redraw afterwards.
		/// </summary>
		public void UpdateGDI()
		{
			DisposeGDIObjects();
			CreateGDIObjects();
		}

		// creates brushes, fonts, pens etc
		private void CreateGDIObjects()
		{
			// Releases any cursor clipping left over from a drag.
			Cursor.Clip = CGraphic.ScreenBounds;

			pf = PixelFormat.Format32bppRgb;

			// A zero-sized Bitmap constructor throws, so each size is at least 1 even when pBox is
			// collapsed.
			int W = Math.Max(pBox.ClientRectangle.Width, 1);
			int H = Math.Max(pBox.ClientRectangle.Height, 1);

			m_BackBmp = new Bitmap(W, H);
			BackBrush = new SolidBrush(c_Back);
			b_NumberText = new SolidBrush(c_NumberText);
			b_DescriptionText = new SolidBrush(c_DescriptionText);
			// The gradient spans exactly one icon box, from top to bottom.
			BrushBackObject = new LinearGradientBrush(new Rectangle(0, 0, StaticPView.m_SizeLargeIconX, StaticPView.m_SizeLargeIconY), c_BackObj1, c_BackObj2, LinearGradientMode.Vertical);
			TempPen = new Pen(Color.LightGreen, 1);
			// These calls replace any fonts assigned through FontNumber, FontGroup or
			// FontDescription.
			f_Number = CGraphic.GetFont(9);
			f_Description = CGraphic.GetFont(7);
			f_Group = CGraphic.GetFont(8);

			SFormat = new StringFormat();
			SFormat.Alignment = StringAlignment.Center;

			c_MOB = Color.FromArgb(c_MovingObjectBorder.ToArgb() ^ c_Back.ToArgb());
			MovingBorderPen = new Pen(c_MOB, 1);

			// Tells Load that resources already exist, for example after an earlier UpdateGDI
			// call.
			m_GDIcreated = true;
		}

		/// <summary>
		/// Disposes without setting fields to null, so CreateGDIObjects must run before the next
		/// drawing. UpdateGDI pairs the two calls.
		/// </summary>
		private void DisposeGDIObjects()
		{
			if (m_BackBmp != null)
			{
				m_BackBmp.Dispose();
			}
			if (f_Group != null)
			{
				f_Group.Dispose();
			}
			if (f_Number != null)
			{
				f_Number.Dispose();
			}
			if (f_Description != null)
			{
				f_Description.Dispose();
			}
			if (BackBrush != null)
			{
				BackBrush.Dispose();
			}
			if (b_NumberText != null)
			{
				b_NumberText.Dispose();
			}
			if (b_DescriptionText != null)
			{
				b_DescriptionText.Dispose();
			}
			if (BrushBackObject != null)
			{
				BrushBackObject.Dispose();
			}
			if (MovingBorderPen != null)
			{
				MovingBorderPen.Dispose();
			}
			if (TempPen != null)
			{
				TempPen.Dispose();
			}
		}

		private void SetRenderingForGraphics(Graphics G)
		{
			G.TextRenderingHint = CGraphic.TextRenderingHint;
			G.SmoothingMode = SmoothingMode.AntiAlias;
			G.TextContrast = 7;
		}
		#endregion
		#region Scheme picture
		private void SchemeBox_Paint(object sender, PaintEventArgs e)
		{
			// Draws the hand icon at its natural size. Like internal_DrawObject, it reads the
			// shared bitmap's size under a lock on the bitmap.
			Bitmap B = XmlResource.GetImageByName("ICONS_hand1616");
			int W = 0, H = 0; 
			lock( B ) 
			{
				H = B.Height;
				W = B.Width;
			}

			CGraphic.DrawResourceImage(e.Graphics, B, new Rectangle(0, 0, W, H));
		}

		#endregion 

		#region initializing data

		/// <summary>
		/// Packs visible objects row by row into grid cells, keeping the reading order of the cells
		/// they snap to now. It proceeds only if the first settings entry has the current view
		/// mode, or if the table is empty. Hidden objects keep their positions and take no slot.
		/// </summary>
		private void RearrangeIcons()
		{
			if (pBox.Width <= 0)
				return;

			// Only the first entry is examined: a match breaks out and continues, anything else
			// returns.
			foreach (DictionaryEntry entry in m_ObjectSettingsHash)
			{
				if ((entry.Value as CPersonalSettings).View == (int)m_View)
					break;
				return;
			}

			ArrayList positions = new ArrayList();
			Hashtable obj_pos = new Hashtable();

			// Number of columns that fit across pBox.
			int delta_x = pBox.Width / StaticPView.m_CellX;
			int x00;
			// Horizontal distance from an object's Left to the left edge of its cell; it centres
			// the icon box inside a wider cell.
			x00 = (StaticPView.m_SizeLargeIconX - StaticPView.m_CellX) / 2 - StaticPView.m_OffsetX;

			int newpos;
			Point p, pd;
			ArrayList al;
			CObjectPersonal o;
			for (int i = 0; i < m_Objects.Count; i++)
			{
				o = m_Objects[i];
				p = new Point(o.Left, o.Top);
				pd = GetPointArrangedCreating(p);

				// Row-major sort key. With CellX 80 and CellY 80, a snapped point (240,160) gives
				// 3 + 2*1000 = 2003, so every cell of row 2 sorts after row 1 as long as there are
				// fewer than 1000 columns.
				newpos = pd.X/StaticPView.m_CellX +
					pd.Y/StaticPView.m_CellY * 1000;
				positions.Add(newpos);
				if (!obj_pos.Contains(newpos))
				{
					obj_pos.Add(newpos, new ArrayList());
				}
				al = obj_pos[newpos] as ArrayList;
				al.Add(o);
			}

			positions.Sort();

			int LastPos = -1;
			int real_pos = 0;
			int cury;
			CPersonalSettings cps;
			for (int i = 0; i < positions.Count; i++)
			{
				cury = (int)positions[i];
				// positions holds one key per object, so duplicates appear. LastPos makes each
				// shared cell's object list get placed only once, and in insertion order.
				if (LastPos < cury)
				{
					LastPos = cury;
					al = obj_pos[cury] as ArrayList;
					for (int j = 0; j < al.Count; j++)
					{
						o = al[j] as CObjectPersonal;
						cps = m_ObjectSettingsHash[o.NumberId] as CPersonalSettings;
						if (cps.Visible)
						{
							// Slot number to grid cell: with 5 columns, real_pos 7 becomes row 1,
							// column 2. The result is also written back to the settings.
							o.Top = real_pos / delta_x *
								StaticPView.m_CellY + StaticPView.m_OffsetY;
							o.Left = real_pos % delta_x *
								StaticPView.m_CellX - x00;
							cps.X = o.Left;
							cps.Y = o.Top;

							real_pos++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the bounding box of visible icons, allowing 35 px under each icon for captions. If
		/// any edge is negative, it moves every object so the minimum becomes 0. It then snaps or
		/// repacks according to the view mode, and finally rebuilds m_FieldRect and m_WindowRect.
		/// RedrawWindow calls it before every repaint.
		/// </summary>
		private void ShiftToZero()
		{
			// Sentinel values: when no object is visible the minimum stays positive and nothing is
			// shifted.
			RealMinX = 10000;
			RealMinY = 10000;

			RealMaxX = 0;
			RealMaxY = 0;

			CObjectPersonal o;
			int top, bottom, left, right;
			int x00;
			x00 = (StaticPView.m_SizeLargeIconX - StaticPView.m_CellX) / 2 - StaticPView.m_OffsetX;
			CPersonalSettings cps;
			for (int i = 0; i < m_Objects.Count; i++)
			{
				o = m_Objects[i];
				cps = m_ObjectSettingsHash[o.NumberId] as CPersonalSettings;
				if (cps.Visible)
				{
					right = o.Left + (StaticPView.m_SizeLargeIconX + StaticPView.m_CellX)/2 + StaticPView.m_OffsetX;
					if (RealMaxX < right) RealMaxX = right;
					left = o.Left + x00;
					if (RealMinX > left) RealMinX = left;
					bottom = o.Top + StaticPView.m_SizeLargeIconY + 35;
					if (RealMaxY < bottom) RealMaxY = bottom;
					top = o.Top - StaticPView.m_OffsetY;
					if (RealMinY > top) RealMinY = top;
				}
			}

			// The shift applies to hidden objects too. For example, RealMinX -40 adds 40 to every
			// Left and to RealMaxX, and the settings X/Y are updated to match.
			if (RealMinX < 0 || RealMinY < 0)
			{
				for (int i = 0; i < m_Objects.Count; i++)
				{
					o = m_Objects[i];
					if (RealMinX < 0)
						o.Left -= RealMinX;
					if (RealMinY < 0)
						o.Top -= RealMinY;
					
					cps = m_ObjectSettingsHash[o.NumberId] as CPersonalSettings;
					cps.X = o.Left;
					cps.Y = o.Top;
				}

				if (RealMinX < 0)
				{
					RealMaxX -= RealMinX;
					RealMinX = 0;
				}
				if (RealMinY < 0)
				{
					RealMaxY -= RealMinY;
					RealMinY = 0;
				}
			}

			// The field always starts at canvas origin 0, even when the leftmost icon lies further
			// right.
			RealMinX = 0;
			RealMinY = 0;

			CObjectPersonal o2;

			if (ArrangeIcons)
			{
				for (int i = 0; i < m_Objects.Count; i++)
				{
					o2 = m_Objects[i];

					// Snaps Left so that Left + x00 is a multiple of CellX. With CellX 80 and x00
					// 10, Left 75 gives round(85/80)=1, so Left becomes 70. Math.Round sends exact
					// halves to the even neighbour.
					o2.Left = (int)Math.Round((float)(o2.Left + x00)/StaticPView.m_CellX , 0) * StaticPView.m_CellX - x00;
					o2.Top = (int)Math.Round((float)(o2.Top)/StaticPView.m_CellY , 0) * StaticPView.m_CellY + StaticPView.m_OffsetY;
				}
			}

			if (m_View != EPersonalViewMode.Free)
			{
				RearrangeIcons();
			}

			// The field reaches at least to the window's far edge, so the current scroll offset
			// always stays inside the scroll range.
			m_FieldRect = new Rectangle(RealMinX, RealMinY, 
				Math.Max(RealMaxX, offsX + pBox.Width) - RealMinX, 
				Math.Max(RealMaxY, offsY + pBox.Height) - RealMinY);

			m_WindowRect = new Rectangle(offsX, offsY, pBox.Width, pBox.Height);
		}
		
		/// <summary>
		/// Renders every object, without culling, in canvas coordinates into a Graphics the caller
		/// supplies; SchemeBox_MouseDown passes a scaled one. This method disposes the Graphics, so
		/// the caller must not draw with it afterwards.
		/// </summary>
		private void RedrawFull(Graphics g)
		{
			if (m_Objects == null || BackBrush == null)
				return;

			g.FillRectangle(BackBrush, 0, 0, m_FieldRect.Width, m_FieldRect.Height);
			g.TranslateTransform(-m_FieldRect.Left, -m_FieldRect.Top);
			SetRenderingForGraphics(g);
			internal_RedrawObjects(g, true, true);
			g.Dispose();
		}

		private void RedrawWindow()
		{
			if (m_Objects == null || BackBrush == null)
				return;

			// Layout is normalised on every redraw, so any change to positions, view or offsets
			// takes effect here.
			ShiftToZero();

			Rectangle R = pBox.ClientRectangle;

			// get params
			ScrollH.Minimum = m_FieldRect.Left;
			// The range extends to the window's far edge as well as the content, so the current
			// offset stays valid.
			ScrollH.Maximum = Math.Max(m_FieldRect.Right, offsX + R.Width + m_FieldRect.Left);
			ScrollH.LargeChange = (R.Width - 10) / m_ScrollPixel;

			ScrollV.Minimum = m_FieldRect.Top;
			ScrollV.Maximum = Math.Max(m_FieldRect.Bottom, offsY + R.Height + m_FieldRect.Top);
			ScrollV.LargeChange = (R.Height - 10) / m_ScrollPixel;

			m_WindowRect = new Rectangle(offsX, offsY, pBox.Width, pBox.Height);
			

			Graphics g = Graphics.FromImage(m_BackBmp);

			g.FillRectangle(BackBrush, 0, 0, m_BackBmp.Width, m_BackBmp.Height);

			SetRenderingForGraphics(g);

			// fullsize=false culls objects outside m_WindowRect and shifts the rest by the scroll
			// offset. RedrawWindow updates only the bitmap; RedrawWindowSelf also invalidates.
			internal_RedrawObjects(g, true, false);
			g.Dispose();
		}

		public void RedrawWindowSelf()
		{
			try
			{
				// Exceptions are logged rather than thrown, so event handlers that call this keep
				// running.
				RedrawWindow();
				SmartInvalidate();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// True between an invalidate request and the next pBox_Paint. Calls made in between return
		/// at once, which coalesces repeated requests from mouse moves.
		/// </summary>
		private volatile bool m_SmartInvalidating = false;

		private void SmartInvalidate()
		{
			if (m_SmartInvalidating)
			{
				return;
			}
			m_SmartInvalidating = true;
			pBox.Invalidate();
			// Update paints synchronously, and that paint normally clears the flag before this
			// method returns.
			pBox.Update();
		}
		
		private void internal_RedrawObjects(Graphics G, bool DrawSelected, bool fullsize)
		{
			CObjectPersonal o;
			Rectangle R;
			for (int i = 0; i < m_Objects.Count; i++)
			{
				o = m_Objects[i];
				if (DrawSelected == true || o.Selected == false)
				{
					// Hit area used for culling: one cell wide starting at the icon top, icon
					// height plus 50 px for the captions, in canvas coordinates.
					R = new Rectangle(o.Left + (StaticPView.m_SizeLargeIconX - StaticPView.m_CellX)/2, o.Top, 
						StaticPView.m_CellX, StaticPView.m_SizeLargeIconY + 50);
					if (fullsize || R.IntersectsWith(m_WindowRect))
					{
						internal_DrawObject(G, o, true, fullsize);
					}
				}
			}
		}

		private void internal_DrawObject(Graphics G, CObjectPersonal obj, bool DrawTitles, bool fullsize)
		{
			internal_DrawObject(G, obj, DrawTitles, obj.Selected || obj.PrevSelected, fullsize);
		}

		private void internal_DrawObject(Graphics G, CObjectPersonal obj, bool DrawTitles, bool Selected, bool fullsize)
		{
			CPersonalSettings cps;
			// Only the MyList tab skips objects whose settings are not Visible; in other tabs
			// every object is drawn.
			if (m_Tab == EPersonalTab.MyList)
			{
				cps = m_ObjectSettingsHash[obj.NumberId] as CPersonalSettings;
				if (!cps.Visible)
				{
					return;
				}
			}

			string sTitle = obj.Number.Name;
			string sSubTitle = obj.SelfDescription == string.Empty ? obj.Description : obj.SelfDescription;
			bool inSearch = false;
			if (m_SearchValue != string.Empty)
			{
				// inSearch is true when a search is active and neither the title nor the subtitle
				// contains the search text, ignoring case. Such objects are covered with 170-alpha
				// white so matches stand out.
				inSearch = sTitle.ToLower().IndexOf(m_SearchValue.ToLower()) < 0 && sSubTitle.ToLower().IndexOf(m_SearchValue.ToLower()) < 0;
			}

			Color c = Color.FromArgb(170, 255, 255, 255);
			Brush b = new SolidBrush(c);

			Bitmap B = null;
			B = GetIconByState(obj.IsGroup, obj.GroupType, obj.UserState, obj.Selected);

            int W = 0, H = 0;
			lock(B)
            {
                H = B.Height;
                W = B.Width;
            }

			// Centres the image inside the large-icon box; a 32 px image in a 48 px box is placed
			// 8 px in.
			Rectangle RIcon = new Rectangle(obj.Left + (StaticPView.m_SizeLargeIconX - W)/2, 
				obj.Top + (StaticPView.m_SizeLargeIconY - H)/2, W, H);

			// Full-size drawing stays in canvas coordinates; window drawing subtracts the scroll
			// offset.
			if (!fullsize)
				RIcon.Offset(-offsX, -offsY);

			CGraphic.DrawResourceImage(G, B, RIcon);
			if (inSearch)
			{
				RIcon.Inflate(1, 1);
				G.FillRectangle(b, RIcon);
			}

			if (DrawTitles)
			{
				//title
				string tt = TextFunctions.GetTextInWidth(G, sTitle, f_Number, 
					StaticPView.m_CellX - 2);
				SizeF szf = G.MeasureString(tt, f_Number, StaticPView.m_CellX - 2, ClientStatic.SF_CenterNear_dots);
				Point p = new Point(obj.Left + (StaticPView.m_SizeLargeIconX - (StaticPView.m_CellX - 2))/2, 
					obj.Top + StaticPView.m_SizeLargeIconY + 1);

				if (!fullsize)
					p.Offset(-offsX, -offsY);

				RectangleF RF = new RectangleF(p.X, p.Y, StaticPView.m_CellX - 2, szf.Height);

				G.DrawString(tt, f_Number, b_NumberText, RF, ClientStatic.SF_CenterNear_dots);
				if (inSearch)
				{
					G.FillRectangle(b, RF);
				}

				tt = 
					TextFunctions.GetTextInWidthLines(G, sSubTitle, f_Description, 
						StaticPView.m_CellX - 2, 2);
				SizeF szd = G.MeasureString(tt, f_Description, StaticPView.m_CellX - 2, SFormat);
				p = new Point(obj.Left + (int)((StaticPView.m_SizeLargeIconX - szd.Width)/2) , 
					obj.Top + StaticPView.m_SizeLargeIconY + (int)szf.Height + 1);
				if (!fullsize)
					p.Offset(-offsX, -offsY);

				RF = new RectangleF(p, szd);

				G.DrawString(tt, f_Description, b_DescriptionText, RF, SFormat);
				if (inSearch)
				{
					G.FillRectangle(b, RF);
				}
			}
			b.Dispose();
		}
		#endregion 
		#region drawing stuff
		//================================
		//picBox
		//  ____paint____
		private void pBox_Paint(object sender, PaintEventArgs e)
		{
			// Clears the SmartInvalidate flag first, so invalidations requested during this paint
			// are not lost.
			m_SmartInvalidating = false;
			SetRenderingForGraphics(e.Graphics);
			// Copies only the clip area from the back buffer; the frames are drawn on top each
			// time because they are not stored in it.
			e.Graphics.DrawImage(m_BackBmp, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
			if (m_SelectionFrameDrawn)
				DrawSelectionFrame(e.Graphics);
			if (m_MovingFrameDrawn)
				DrawMovingFrame(e.Graphics);

			if (DesignMode)
				e.Graphics.FillRectangle(Brushes.White, pBox.ClientRectangle);
		}

		//================================
		//MOVING
		private void DrawMovingFrame(Graphics g)
		{
			Rectangle rect;
			Pen p = new Pen(c_MovingObjectBorder, 1);
			CObjectPersonal o;
			for( int i=0; i<SelectedObjects.Count; i++ )
			{
				o = (CObjectPersonal)SelectedObjects[i];
				int deltaX = TempStartSelection.X - m_MovingMouseStartPoint.X;
				int deltaY = TempStartSelection.Y - m_MovingMouseStartPoint.Y;

				rect = new Rectangle(o.Left + deltaX, o.Top + deltaY, StaticPView.m_SizeLargeIconX, StaticPView.m_SizeLargeIconY);
				rect.Offset(-offsX, -offsY);
				g.DrawRectangle(p, rect);
			}
			p.Dispose();
			m_MovingFrameDrawn = true;
		}

		/// <summary>
		/// Draws the frame directly on pBox's window right away, clipped to its client area,
		/// instead of waiting for a paint.
		/// </summary>
		private void DrawMovingFrame()
		{
			Graphics G = Graphics.FromHwnd(pBox.Handle);
			G.SetClip(pBox.ClientRectangle);
			DrawMovingFrame(G);
			G.Dispose();

		}

		private void ClearMovingFrame()
		{
			// Clearing the flag before repainting makes the next paint leave the frame out.
			if (!m_MovingFrameDrawn) return;

			m_MovingFrameDrawn = false;
			SmartInvalidate();
		}

		//================================
		//SELECTION FRAME
		private void DrawSelectionFrame(Graphics g)
		{
			// Width or height can be negative when dragging up or left. The next lines normalise
			// the rectangle: start (100,100) and end (60,80) give (60,80,40,20).
			Rectangle R = new Rectangle(StartSelection.X, StartSelection.Y, EndSelection.X - StartSelection.X, EndSelection.Y - StartSelection.Y);
			R.Offset(-offsX, -offsY);
			R = new Rectangle(Math.Min(R.Left, R.Right), Math.Min(R.Top, R.Bottom), Math.Abs(R.Width), Math.Abs(R.Height));
			g.DrawRectangle(Pens.DodgerBlue, R);
			m_SelectionFrameDrawn = true;
		}

		private void DrawSelectionFrame()
		{
			Graphics G = Graphics.FromHwnd(pBox.Handle);
			G.SetClip(pBox.ClientRectangle);

			DrawSelectionFrame(G);
			G.Dispose();

		}

		private void ClearSelectionFrame()
		{
			if (!m_SelectionFrameDrawn) return;

			m_SelectionFrameDrawn = false;
			SmartInvalidate();
		}

		#endregion // end of part - drawing 
		#region scrolling, resizing, recreating
		//================================
		//SCROLLS
		private void UpdateScrolls()
		{
			// Free mode always shows both bars. Grid modes reset horizontal scrolling, hide
			// ScrollH, and hide the vertical panel too when the grid has more cells than visible
			// objects.
			if (m_View == EPersonalViewMode.Free)
			{
				panel1.Width = 17;
				panel1.Visible = true;
				ScrollH.Height = 17;
				ScrollH.Visible = true;
			}
			else
			{
				ScrollH.Value = 0;
				offsX = 0;
				ScrollH.Visible = false;
				ScrollH.Height = 0;
				int cx = Width;
				int cy = Height;
				int CellX = StaticPView.m_CellX;
				int CellY = StaticPView.m_CellY;

				int objinx = (cx - StaticPView.m_OffsetX)/CellX;
				int objiny = (cy - StaticPView.m_OffsetY)/CellY;
				// Strictly more cells are required: 8 columns × 5 rows = 40 cells hides the bar
				// for 39 objects but keeps it for 40.
				if (objinx*objiny > visibleobjects)
				{
					ScrollV.Value = 0;
					offsY = 0;
					panel1.Visible = false;

					int w = panel1.Width;
					panel1.Width = 0;
					pBox.Width += w;

				}
				else
				{
					panel1.Width = 17;
					panel1.Visible = true;
				}
			}
		}

		private void pBox_Resize(object sender, EventArgs e)
		{
			try
			{
				Rectangle R = pBox.ClientRectangle;

				int W = Math.Max(pBox.ClientRectangle.Width, 1);
				int H = Math.Max(pBox.ClientRectangle.Height, 1);

				// The new buffer is made before the old one is disposed, so m_BackBmp never refers
				// to a disposed bitmap.
				Bitmap bb = m_BackBmp;
				m_BackBmp = new Bitmap(W, H, pf);

				if (bb != null)
				{
					bb.Dispose();
				}

				// Keeps the offset inside the field. With a field 1000 wide, a window 400 wide and
				// offsX 700, the right edge 1100 passes 1000, so offsX becomes 600. A window wider
				// than the field resets the offset to 0.
				if (R.Width >= m_FieldRect.Width)
				{
					offsX = 0;
				}
				else
				{
					if (R.Width + offsX > m_FieldRect.Right)
					{
						offsX = m_FieldRect.Right - R.Width;
					}
				}
				if (R.Height >= m_FieldRect.Height)
				{
					offsY = 0;
				}
				else
				{
					if (R.Height + offsY > m_FieldRect.Bottom)
					{
						offsY = m_FieldRect.Bottom - R.Height;
					}
				}

				SetScrollBarParams(R);

				if (m_FieldRect.Right < offsX + R.Width ||
					m_FieldRect.Bottom < offsY + R.Height)
				{
					// Grows the field so it still covers the window after the resize.
					m_FieldRect = new Rectangle(m_FieldRect.Left, m_FieldRect.Top,
						offsX + R.Width, offsY + R.Height);
				}

				RedrawWindowSelf();
			}
			catch (Exception ex)
			{
				ClientStatic.Log( ex.ToString() );
			}
		}

		//================================
		private void SetScrollBarParamsNew(Rectangle R)
		{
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
		/// Ranges span the field, or at least the window, in scroll units. Values come from the
		/// current offsets.
		/// </summary>
		private void SetScrollBarParams(Rectangle R)
		{
			ScrollV.Maximum = Math.Max(m_FieldRect.Bottom, R.Height + m_FieldRect.Top) / m_ScrollPixel;
			ScrollV.Minimum = m_FieldRect.Top / m_ScrollPixel;
			ScrollV.SmallChange = m_ScrollSmall;
			ScrollV.LargeChange = (R.Height - 10) / m_ScrollPixel;
			ScrollV.Value = offsY / m_ScrollPixel;

			ScrollH.Maximum = Math.Max(m_FieldRect.Right, R.Width + m_FieldRect.Left) / m_ScrollPixel;
			ScrollH.Minimum = m_FieldRect.Left / m_ScrollPixel;
			ScrollH.SmallChange = m_ScrollSmall;
			ScrollH.LargeChange = (R.Width - 10) / m_ScrollPixel;
			ScrollH.Value = offsX / m_ScrollPixel;
		}

		private void ScrollH_Scroll(object sender, ScrollEventArgs e)
		{
			try
			{
				if (m_Editor)
				{
					// In editor mode, scrolling right near the end grows Maximum by m_ScrollAdd so
					// the canvas can extend. With Maximum 600 and LargeChange 190, a value of 409
					// or more raises Maximum to 700.
					if (e.Type == ScrollEventType.SmallIncrement || e.Type == ScrollEventType.Last)
					{
						if (ScrollH.Value >= ScrollH.Maximum - ScrollH.LargeChange - 1)
						{
							Rectangle R = pBox.ClientRectangle;

							ScrollH.Maximum = ScrollH.Maximum + m_ScrollAdd;
							ScrollH.LargeChange = (R.Width - 10) / m_ScrollPixel;
						}
					}
					else if (e.Type == ScrollEventType.SmallDecrement || 
						e.Type == ScrollEventType.First || e.NewValue < offsX)
					{
						Rectangle R = pBox.ClientRectangle;
						int delta = 0;
						// When scrolling back, Maximum shrinks in m_ScrollAdd steps while the
						// window's right edge is more than 10 px past the content and the field
						// still reaches one step past the window. delta counts the steps taken
						// against m_FieldRect.
						if (offsX + R.Width > RealMaxX + 10 &&
							m_FieldRect.Right >= offsX + R.Width + m_ScrollAdd)
						{
							while (offsX + R.Width > RealMaxX + 10 && 
								m_FieldRect.Right - delta >= offsX + R.Width + m_ScrollAdd)
							{
								delta += m_ScrollAdd;
								ScrollH.Maximum = ScrollH.Maximum - m_ScrollAdd;
								ScrollH.LargeChange = (R.Width - 10) / m_ScrollPixel;
							}
						}
					}
				}
				// The following redraw recomputes Maximum from m_FieldRect. ShiftToZero widens the
				// field to include offsX plus the window width, so the area scrolled to becomes
				// part of the canvas.
				offsX = ScrollH.Value;
				RedrawWindowSelf();
			}
			catch (Exception ex)
			{
				ClientStatic.Log( ex.ToString() );
			}
		}
		
		private void ScrollV_Scroll(object sender, ScrollEventArgs e)
		{
			try
			{
				// Vertical counterpart of ScrollH_Scroll: grows Maximum near the bottom, shrinks
				// it towards the content, then applies the value as offsY.
				if (m_Editor)
				{
					if (e.Type == ScrollEventType.SmallIncrement || e.Type == ScrollEventType.Last)
					{
						if (ScrollV.Value >= ScrollV.Maximum - ScrollV.LargeChange - 1)
						{
							Rectangle R = pBox.ClientRectangle;

							ScrollV.Maximum = ScrollV.Maximum + m_ScrollAdd;
							ScrollV.LargeChange = (R.Height - 10) / m_ScrollPixel;
						}
					}
					else if (e.Type == ScrollEventType.SmallDecrement || 
						e.Type == ScrollEventType.First || e.NewValue < offsY)
					{
						Rectangle R = pBox.ClientRectangle;
						int delta = 0;
						if (offsY + R.Height > RealMaxY + 10 &&
							m_FieldRect.Bottom >= offsY + R.Height + m_ScrollAdd)
						{
							while (offsY + R.Height > RealMaxY + 10 && 
								m_FieldRect.Bottom - delta >= offsY + R.Height + m_ScrollAdd)
							{
								delta += m_ScrollAdd;
								ScrollV.Maximum = ScrollV.Maximum - m_ScrollAdd;
								ScrollV.LargeChange = (R.Height - 10) / m_ScrollPixel;
							}
						}
					}
				}
				offsY = ScrollV.Value;
				RedrawWindowSelf();
			}
			catch (Exception ex)
			{
				ClientStatic.Log( ex.ToString() );
			}
		}
		#endregion scrolls & resize
		#region selection rectangle 
		/// <summary>
		/// Limits a Ctrl-drag to horizontal, 45° diagonal or vertical from ptprev, using tan30 and
		/// tan60 as slope limits. From (0,0): (100,40) has slope 0.4 and becomes (100,0); (100,90)
		/// has slope 0.9 and becomes (100,100); (20,100) has slope 5 and becomes (0,100).
		/// </summary>
		private Point GetPointArranged(Point ptcur, Point ptprev)
		{
			Point newptcur = new Point(ptcur.X, ptcur.Y);

			if (ptcur.X != ptprev.X)
			{
				float range = (float)(ptcur.Y - ptprev.Y)/(ptcur.X - ptprev.X);
				if (Math.Abs(range) < Math.Tan(Math.PI/6)) //30 degree
				{
					newptcur.Y = ptprev.Y; //horizontal
				}
				else if (Math.Abs(range) < Math.Tan(Math.PI/3)) // 60 degree
				{
					// The diagonal branch is reached only with |slope| ≥ tan30, so the Y
					// difference is never 0 here. Its sign times |dx| places the point on the 45°
					// line.
					newptcur.Y = ptprev.Y + (ptcur.Y - ptprev.Y)/
						Math.Abs(ptcur.Y - ptprev.Y) * 
						Math.Abs(ptcur.X - ptprev.X);
				}
				else // vertical
				{
					newptcur.X = ptprev.X;
				}
			}

			return newptcur;
		}

		/// <summary>
		/// Snaps a point to the nearest cell origin, where X + x00 is a multiple of CellX and Y -
		/// OffsetY is a multiple of CellY. With CellX 80 and x00 10: X 75 gives remainder 5, so X
		/// becomes 70; X 120 gives 50 &gt; 40, so rl becomes -30 and X becomes 150. For a negative
		/// sum, C# % returns a negative remainder that is left as is, so the point moves to the
		/// multiple nearer zero.
		/// </summary>
		private Point GetPointArrangedCreating(Point ptcur)
		{
			int x00 = (StaticPView.m_SizeLargeIconX - StaticPView.m_CellX) / 2 - StaticPView.m_OffsetX;
			int y00 = -StaticPView.m_OffsetY;

			Point ptnew = new Point(ptcur.X, ptcur.Y);

			ptnew.Offset(x00, y00);

			int rl = (ptcur.X + x00) % StaticPView.m_CellX;
			if (rl > StaticPView.m_CellX/2)
			{
				rl -= StaticPView.m_CellX;
			}

			int rt = (ptcur.Y + y00) % StaticPView.m_CellY;
			if (rt > StaticPView.m_CellY/2)
			{
				rt -= StaticPView.m_CellY;
			}

			ptnew.Offset(-rl, -rt);
			ptnew.Offset(-x00, -y00);
			return ptnew;
		}

		//================================
		//
		private void pBox_MouseDown(object sender, MouseEventArgs e)
		{
			// Takes focus so Escape reaches the KeyDown handler.
			Focus();
			try
			{
				bool
					ctrl  = (ModifierKeys & Keys.Control) == Keys.Control,
					shift = (ModifierKeys & Keys.Shift) == Keys.Shift,
					alt   = (ModifierKeys & Keys.Alt) == Keys.Alt;

				CObjectPersonal Obj = null;
				if (e.Button == MouseButtons.Left) //left button pressed
				{
					int n = SelCount;
					// Sets all selection points to the click and runs SelectObjects. That call
					// either selects the hit object and sets m_IsMoving, or starts a rubber band
					// with m_IsSelecting.
					Obj = MouseSingleSelection(sender, e);
					if (Obj == null) // if mouse is not over object
					{
						if (m_IsSelecting) // if & we've already begun rectangle selection process
						{
							if (!m_SelectionFrameDrawn) 
							{
								DrawSelectionFrame();
							}
							SmartInvalidate();
							// Confines the cursor to pBox during the rubber band; MouseUp releases
							// it.
							Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
						}
						else if (m_IsMoving) // if & we've already begun tree-move process
						{
						}
					}
				}
				else if (e.Button == MouseButtons.Right) // right button pressed
				{
					// A right click first selects the object under the cursor, so the menu acts on
					// it. It then cancels any drag state that SelectObjects started.
					MouseSingleSelection(sender, e);
					m_IsMoving = false;
					m_IsSelecting = false;
					PopupMouseX = e.X; 
					PopupMouseY = e.Y;
					string inMyList = Lang.Get("cli.modules.office.personal.commands.inmylist", "В мой список");
					string outMyList = Lang.Get("cli.modules.office.personal.commands.frommylist", "Удалить из моего списка");
					menuMyList.Text = m_Tab == EPersonalTab.MyList ? outMyList : inMyList;
					// contextMenu_Popup runs when the menu opens and sets menuInConf visibility
					// again, adding the selection condition.
					menuInConf.Visible = PhoneActionBase.IsConnectedToConference;
					contextMenu.Show(
						ParentForm,
						ParentForm.PointToClient(pBox.PointToScreen(new Point(e.X, e.Y))));
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void pBox_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				if (!m_Editor)
				{
					return;
				}
				bool
					ctrl  = (ModifierKeys & Keys.Control) == Keys.Control,
					alt   = (ModifierKeys & Keys.Alt) == Keys.Alt;

				if (m_IsSelecting || m_IsMoving)
				{
					Rectangle R = pBox.ClientRectangle;

					ShouldOffsetX = 0;
					ShouldOffsetY = 0;
					// Within 10 px of an edge, the view scrolls toward that edge. The left and top
					// checks run last, so they win in windows narrower than 20 px, and scrolling
					// back stops at offset 0.
					if (e.X > R.Width - 10 && ScrollH.Visible)
					{
						ShouldOffsetX = 20;
					}
					if (e.Y > R.Height - 10 && ScrollV.Visible)
					{
						ShouldOffsetY = 20;
					}
					if (e.X < 10 && ScrollH.Visible)
					{
						ShouldOffsetX = -20;
					}
					if (e.Y < 10 && ScrollV.Visible)
					{
						ShouldOffsetY = -20;
					}

					if (ShouldOffsetX < 0 && offsX <= 0)
						ShouldOffsetX = 0;
					if (ShouldOffsetY < 0 && offsY <= 0)
						ShouldOffsetY = 0;

					if (ShouldOffsetX != 0 || ShouldOffsetY != 0)
					{
						MoveImage(ShouldOffsetX, ShouldOffsetY);
					}
				}

				if (m_IsSelecting)
				{
					Point p = new Point(EndSelection.X, EndSelection.Y);
					// The end point is in canvas coordinates, so the band stays correct while
					// autoscroll changes the offset.
					EndSelection.X = e.X + offsX;
					EndSelection.Y = e.Y + offsY;
					TempStartSelection.X = Math.Min(StartSelection.X, EndSelection.X);
					TempStartSelection.Y = Math.Min(StartSelection.Y, EndSelection.Y);
					TempEndSelection.X = Math.Max(StartSelection.X, EndSelection.X);
					TempEndSelection.Y = Math.Max(StartSelection.Y, EndSelection.Y);
					SelectObjects();
					if (!m_SelectionFrameDrawn)
					{
						DrawSelectionFrame();
					}
					SmartInvalidate();
					return;
				}

				if (m_IsMoving)
				{
					Point newPoint = new Point(e.X + offsX, e.Y + offsY);
					if (ctrl)
					{
						CObjectPersonal cop = 
							(CObjectPersonal)SelectedObjects[0];
						// Ctrl limits the direction relative to the drag start point.
						newPoint = GetPointArranged(newPoint, m_MovingMouseStartPoint);
					}

					if (!alt)
					{
						// Unless Alt is held, the drag is snapped so the first selected object
						// lands on a cell origin. The grab offset is removed, the icon position is
						// snapped, and the offset is added back: with offset (15,12), mouse
						// (215,172) gives icon (200,160) before snapping.
						Point ptdelta = new Point(m_MovingMouseStartPoint.X - m_MovingStartPoint.X, m_MovingMouseStartPoint.Y - m_MovingStartPoint.Y);
						Point ptdeltares = new Point(newPoint.X - ptdelta.X, newPoint.Y - ptdelta.Y);
						ptdeltares = GetPointArrangedCreating(ptdeltares);
						newPoint.X = ptdeltares.X + ptdelta.X;
						newPoint.Y = ptdeltares.Y + ptdelta.Y;
					}


					// The frame is redrawn only when the snapped point changes, so mouse moves
					// inside one cell cost nothing.
					if (TempStartSelection != newPoint)
					{
						TempStartSelection = newPoint;
						MoveSelectedObjects(false);
					}
					return;
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void pBox_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				// Releases the cursor clip first, including outside editor mode.
				Cursor.Clip = CGraphic.ScreenBounds;

				if (!m_Editor) 
					return;

				if (e.Button == MouseButtons.Left)
				{
					// A drag is committed only if the mouse actually moved. Pressing on an icon
					// and releasing leaves positions unchanged.
					if (m_IsMoving && m_WasMoved)
					{
						m_MovingFrameDrawn = false;
						m_IsMoving = false;
						if (SelectedObjects.Count > 0)
						{
							MoveSelectedObjects(true);
						}
						RedrawWindowSelf();
						m_WasMoved = false;
						Cursor.Clip = CGraphic.ScreenBounds;
					}
					else if (m_IsSelecting)
					{
						SmartInvalidate();
						ClearSelectionFrame();
						Cursor.Clip = CGraphic.ScreenBounds;
					}

					CObjectPersonal cobj;
					// Marking the current selection as PrevSelected keeps it during a later Shift
					// rubber band. SelectObjects never removes PrevSelected objects that fall
					// outside the band.
					for (int i = 0; i < m_Objects.Count; i++)
					{
						cobj = m_Objects[i];
						if (cobj.Selected)
							cobj.PrevSelected = true;
					}

					ShouldOffsetX = 0;
					ShouldOffsetY = 0;
					m_IsSelecting = false;
					m_IsMoving = false;
					StartSelection.X = 0;
					StartSelection.Y = 0;
					EndSelection.X = 0;
					EndSelection.Y = 0;
					SmartInvalidate();
					// The second press of a double click also opens a call through
					// pBox_DoubleClick.
					if (e.Clicks > 1)
					{
						pBox_DoubleClick(sender, e);
					}
				}

				ClearMovingFrame();
				ClearSelectionFrame();

				Cursor.Clip = CGraphic.ScreenBounds;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void pBox_DoubleClick(object sender, EventArgs e)
		{
			// The setting "0" turns the feature off. Otherwise, with exactly one object selected,
			// it sends code 0, the same command as the Call menu item.
			if (AppConfiguration.AppSettings["CallByDblClick"] == "0")
				return;

			try
			{
				if (SelCount == 1)
				{
					Point PBP = new Point(MousePosition.X, MousePosition.Y);
					PBP = pBox.PointToClient(PBP);
					CObjectPersonal cop = (CObjectPersonal)SelectedObjects[0];
					MenuItem_Click(0);
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void Select(CObjectPersonal obj)
		{

		}

		private void Unselect(CObjectPersonal obj)
		{

		}

		/// <summary>
		/// Handles both click and drag. Start equal to end (set by MouseSingleSelection) means a
		/// click; anything else means a rubber-band update. It returns the object hit by a click,
		/// or null.
		/// </summary>
		private object SelectObjects()
		{
			bool shift = (ModifierKeys & Keys.Shift) == Keys.Shift;
			object o = null;
			bool InSelection = false;
			bool selChanged = false;
			bool OnObject = false;
			bool onlyClickedObject = false;

			int n = SelCount;

			// if click
			if (StartSelection.X == EndSelection.X && StartSelection.Y == EndSelection.Y)
			{
				o = ClickedOnObject(ref InSelection, ref OnObject);
				if (o is CObjectPersonal) 
				{
					CObjectPersonal co = o as CObjectPersonal;
					// Shift toggles the clicked object. A plain click on an unselected object
					// replaces the selection. A plain click on an already selected object keeps
					// the whole selection, so a group can be dragged.
					if (shift)
					{
						if (co.Selected)
						{
							co.Selected = false;
							SelectedObjects.Remove(co);
						}
						else
						{
							co.Selected = true;
							SelectedObjects.Add(co);
						}

						selChanged = true;
					}
					else
					{
						if (!SelectedObjects.Contains(co)) // not selected
						{
							UnselectObjects(false);
							co.Selected = true;
							SelectedObjects.Add(co);
							selChanged = true;
						}
					}
				}
				// Selecting an object that does not match the search clears the search.
				AnalyseFreeSearch();
				if (selChanged)
				{
					RedrawWindowSelf();
				}
				if (o != null)
				{
					// The drag anchor is SelectedObjects[0], which is the first object selected
					// and not necessarily the one clicked.
					if (SelCount > 0 && !shift)
					{
						m_IsMoving = true;
						CObjectPersonal cobj = 
							(CObjectPersonal)SelectedObjects[0];
						m_MovingStartPoint.X = cobj.Left;
						m_MovingStartPoint.Y = cobj.Top;
						m_MovingMouseStartPoint.X = StartSelection.X;
						m_MovingMouseStartPoint.Y = StartSelection.Y;
					}
					return o;
				}
				// A click on empty space clears the search. Without Shift it also clears the
				// selection, and then a rubber band starts.
				FreeSearch();
				if (!shift)
				{
					if (n > 0) // if selection existed unselect all items
					{
						UnselectObjects(true);
					}
				}
				m_IsSelecting = true;
				return null;
			}

			int index;

			CObjectPersonal cop;
			CPersonalSettings cps;
			// Objects fully inside the band are added. Objects outside are removed unless
			// PrevSelected, so Shift+drag adds to the earlier selection, while a plain click has
			// already cleared PrevSelected through UnselectObjects.
			for( index = m_Objects.Count - 1; index>=0; index-- )
			{
				cop = m_Objects[index];
				cps = m_ObjectSettingsHash[cop.NumberId] as CPersonalSettings;
				if (!cps.Visible)
				{
					continue;
				}
				if ( cop.InSelectionFull( 1, 1, 
					TempStartSelection.X, TempStartSelection.Y, 
					TempEndSelection.X, TempEndSelection.Y, StaticPView.m_SizeLargeIconX, StaticPView.m_SizeLargeIconY ) ) // if screen object is in the selection
				{
					if ( !cop.Selected ) //if object is not selected
					{
						cop.Selected = true;
						SelectedObjects.Add( cop );
						selChanged = true;

						if (onlyClickedObject)
							Select(cop);
					}
				}
				else // if object is NOT in the selection
				{
					if ( cop.Selected && !cop.PrevSelected) // if object is selected
					{
						cop.Selected = false;
						SelectedObjects.Remove( cop );
						selChanged = true;
						if (onlyClickedObject)
							Unselect(cop);
					}
				}
			}

			AnalyseFreeSearch();
			if (selChanged)
			{
				RedrawWindowSelf();
			}

			return o;
		}

		private void UnselectObjects(bool redraw)
		{
			// Clears both flags on every selected object and empties the list.
			for( int i=0; i<m_Objects.Count; i++ )
			{
				CObjectPersonal cop = m_Objects[i];
				if ( cop.Selected )
				{
					cop.Selected = false;
					cop.PrevSelected = false;
				}
			}
			SelectedObjects.Clear();

			if (redraw)
				RedrawWindowSelf();
		}

		//================================
		//
		private void GetNextCoords(int pos, ref int x, ref int y)
		{
			int k = (int)Math.Floor(Math.Sqrt(pos));
			k = k + k % 2 - 1;
			int seg = (pos - k*k)/(k + 1);
			int inseg = (pos - k*k)%(k + 1);
			switch (seg)
			{
				case 0:
					y = y - (k/2 + 1);
					x = x + (-k/2 + inseg);
					break;
				case 1:
					x = x + (k/2 + 1);
					y = y + (-k/2 + inseg);
					break;
				case 2:
					y = y + (k/2 + 1);
					x = x - (-k/2 + inseg);
					break;
				case 3:
					x = x - (k/2 + 1);
					y = y - (-k/2 + inseg);
					break;
			}
		}

		private object ClickedOnObject(ref bool InSelection, ref bool OnObject)
		{
			object o = null;
			CObjectPersonal cop;
			CPersonalSettings cps;
			// Scans from the end of the list, which is the object drawn last and shown on top, and
			// skips hidden objects. InSelection reports whether the hit object was already
			// selected.
			for (int i = m_Objects.Count - 1; i >= 0; i--)
			{
				cop = m_Objects[i];
				cps = m_ObjectSettingsHash[cop.NumberId] as CPersonalSettings;
				if (!cps.Visible)
				{
					continue;
				}
				if (cop.InSelection(1, 1, 
					TempStartSelection.X, TempStartSelection.Y, TempEndSelection.X, TempEndSelection.Y, StaticPView.m_SizeLargeIconX, StaticPView.m_SizeLargeIconY))
				{
					if (cop.Selected)
					{
						InSelection = true;
						OnObject = true;
					}

					OnObject = true;
					o = cop;

					break;
				}
			}

			return o;
		}

		private CObjectPersonal OverObject(ref bool InSelection, ref bool OnObject)
		{
			CObjectPersonal retp = null;
			CObjectPersonal cop;
			CPersonalSettings cps;
			for (int i = m_Objects.Count - 1; i>=0; i--)
			{
				cop = m_Objects[i];
				cps = m_ObjectSettingsHash[cop.NumberId] as CPersonalSettings;
				if (!cps.Visible)
				{
					continue;
				}
				if (cop.InSelection(1, 1, EndSelection.X, EndSelection.Y, StaticPView.m_SizeLargeIconX, StaticPView.m_SizeLargeIconY))
				{
					if (cop.Selected)
					{
						InSelection = true;
						OnObject = true;
					}
	
					OnObject = true;
					retp = cop;

					break;
				}
			}

			return retp;
		}

		private bool ClickedOnSelection()
		{
			bool ret = false;
			CObjectPersonal cop;
			for (int i = SelectedObjects.Count - 1; i>=0; i--)
			{
				cop = (CObjectPersonal)SelectedObjects[i];
				if (cop.InSelection(1, 1, 
					EndSelection.X, EndSelection.Y, StaticPView.m_SizeLargeIconX, StaticPView.m_SizeLargeIconY))
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		private CObjectPersonal MouseSingleSelection(object sender, MouseEventArgs e)
		{
			CObjectPersonal o = null;
			// Setting all four points to the same canvas point makes SelectObjects treat the event
			// as a click.
			StartSelection.X = EndSelection.X = TempStartSelection.X = TempEndSelection.X = e.X + offsX;
			StartSelection.Y = EndSelection.Y = TempStartSelection.Y = TempEndSelection.Y = e.Y + offsY;
			o = SelectObjects() as CObjectPersonal;

			return o;
		}

		private void MoveSelectedObjects(bool final)
		{
			// The first call of a drag confines the cursor and sets m_WasMoved, which MouseUp
			// checks before committing.
			if (!m_WasMoved)
			{
				Cursor.Clip = pBox.RectangleToScreen(pBox.ClientRectangle);
				m_WasMoved = true;
				SmartInvalidate();
			}

			m_IsModified = true;

			if (final)
			{
				// Committed objects move to the start of m_Objects. Drawing runs from the start
				// and hit-testing from the end, so they are drawn first and hit-tested last.
				if (m_Objects.Count > 1)
				{
					for (int i = 0; i < SelectedObjects.Count; i++)
					{
						CObjectPersonal cobj = (CObjectPersonal)SelectedObjects[i];
						m_Objects.Remove(cobj);
						m_Objects.Insert(0, cobj);
					}
				}

				for (int i = 0; i < SelectedObjects.Count; i++)
				{
					CObjectPersonal cobj = (CObjectPersonal)SelectedObjects[i];

					int deltaX = TempStartSelection.X - m_MovingMouseStartPoint.X;
					int deltaY = TempStartSelection.Y - m_MovingMouseStartPoint.Y;

					cobj.Left += deltaX;
					cobj.Top += deltaY;

					if (ArrangeIcons)
					{
						// Rounds to multiples of 10 when snapping is on: 147 gives 150, and 145
						// gives 140 because an exact half goes to the even neighbour.
						cobj.Left = (int)Math.Round((float)(cobj.Left) / 10, 0) * 10;
						cobj.Top = (int)Math.Round((float)(cobj.Top) / 10, 0) * 10;
					}

					CPersonalSettings cps =
						m_ObjectSettingsHash[cobj.NumberId] as CPersonalSettings;

					// Objects without settings still move, but nothing is saved for them.
					if (cps != null)
					{
						cps.X = cobj.Left;
						cps.Y = cobj.Top;
					}
				}
			}
			else
			{
				// Before a commit, only the preview frame is drawn; the paint it triggers draws
				// the frame at the current offset.
				if (!m_MovingFrameDrawn) 
				{
					DrawMovingFrame();
				}
				SmartInvalidate();
			}

		}

		//
		//================================
		//
		private void MoveImage(int x, int y)
		{
			ScrollEventArgs args;
			if (x != 0)
			{
				// Each call scrolls by one SmallChange whatever the size of x or y. The handler
				// then runs with SmallIncrement, which can grow Maximum in editor mode, and
				// redraws.
				if (x > 0)
				{
					ScrollH.Value += ScrollH.SmallChange;
				}
				else
				{
					ScrollH.Value -= ScrollH.SmallChange;
				}
				args = new ScrollEventArgs(ScrollEventType.SmallIncrement, ScrollH.Value);
				ScrollH_Scroll(this, args);
			}
			if (y != 0)
			{
				if (y > 0)
				{
					ScrollV.Value += ScrollV.SmallChange;
				}
				else
				{
					ScrollV.Value -= ScrollV.SmallChange;
				}
				args = new ScrollEventArgs(ScrollEventType.SmallIncrement, ScrollH.Value);
				ScrollV_Scroll(this, args);
			}
		}

		//=================================
		// OPERATIONS
		private void AbortMoving()
		{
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
		/// Lets the host form forward key presses; the sender is null.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			PersonalViewControl_KeyDown(null, e);
		}

		private bool CancelOperation()
		{
			// Only a drag can be cancelled. The return value tells whether anything was aborted.
			if (m_IsMoving)
			{
				AbortMoving();
				return true;
			}
			return false;
		}

		private void OperationUndo()
		{
			if (!m_Editor)
				return;
		}
		#endregion
		#region keyboard input
		private void PersonalViewControl_KeyUp(object sender, KeyEventArgs e)
		{
			if (!m_Editor)
				return;
		}

		private void PersonalViewControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (!m_Editor)
				return;

			// KeyData includes modifier keys, so Shift+Escape or Ctrl+arrow does not match these
			// cases.
			switch (e.KeyData)
			{
				case Keys.Left:
				case Keys.Up:
				case Keys.Right:
				case Keys.Down:
					MessageBox.Show(e.KeyData.ToString());
					break;
				case Keys.Escape:
					CancelOperation();
					break;
			}
		}
		#endregion
		#region context
		private void contextMenu_Popup(object sender, EventArgs e)
		{
			// Selection-specific commands appear only when something is selected. Messaging,
			// screenshot and monitoring items also need the user's rights, and the separator
			// before them is shown only if one of them is.
			bool select = SelectedObjects.Count > 0;

			menuCall.Visible = select;
			menuSwitch.Visible = select;
			menuIntercept.Visible = select;
			menuInConf.Visible = select && PhoneActionBase.IsConnectedToConference;
			menuMyList.Visible = select;
			menuLine1.Visible = select;
			menuLine3.Visible = select;
			bool r = select && ClientStatic.User.RightIsSet("CanUseMessagingOut");
			menuMessages.Visible = r;
			menuMessageSend.Visible = r;
			menuMessageHistory.Visible = r;

			bool r2 = select && ClientStatic.User.RightIsSet("CanWatchScreenShot");
			menuScreenshot.Visible = r2;

			bool r3 = select && ClientStatic.User.RightIsSet("VoiceMonitor");
			menuGhost.Visible = r3;

			menuLine2.Visible = r || r2 || r3;
		}
		
		#endregion
		#region delegates
		//================================
		//Event_MenuItemClicked_CALLBACK 
		private PopupClickedBtn OnPopupDelegate;

		public event PopupClickedBtn OnPopup
		{
			// Custom accessors combine the handlers into the private delegate that MenuItem_Click
			// invokes.
			add	{OnPopupDelegate = (PopupClickedBtn)Delegate.Combine(OnPopupDelegate, value);}
			remove	{OnPopupDelegate = (PopupClickedBtn)Delegate.Remove(OnPopupDelegate, value);}
		}

		/// <summary>
		/// Sends a command code to the OnPopup subscribers: 0 call, 1 my list, 2 switch, 3 send
		/// message, 4 message history, 6 screenshot, 10 conference, 11 intercept, 15 connect to
		/// call. Exceptions from handlers are logged.
		/// </summary>
		private void MenuItem_Click(int code)
		{
			if (OnPopupDelegate == null)
				return;
            try
			{
				OnPopupDelegate(code); 
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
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

		private void menuIntercept_Click(object sender, EventArgs e)
		{
			MenuItem_Click(11);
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

		private void menuOrder_Click(object sender, EventArgs e)
		{
			// Repacks only when the first settings entry matches the current view mode; see
			// RearrangeIcons.
			RearrangeIcons();
			RedrawWindowSelf();
		}

		private void menuHor_Click(object sender, EventArgs e)
		{
			if (SelCount <= 0) return;

			// maxY ends up holding the average vertical centre of the selection. Tops 100 and 140
			// with a 48 px icon give centres 124 and 164, average 144, so both tops become 120;
			// integer division rounds down.
			int maxY = 0;
			for (int i = 0; i < SelCount; i ++)
			{
				CObjectPersonal o = (CObjectPersonal)SelectedObjects[i];
				maxY += o.Top + StaticPView.m_SizeLargeIconY/2;
			}
			maxY = maxY / SelCount;

			for (int i = 0; i < SelCount; i ++)
			{
				CObjectPersonal o = (CObjectPersonal)SelectedObjects[i];
				o.Top = maxY - StaticPView.m_SizeLargeIconY/2;

				CPersonalSettings cps = m_ObjectSettingsHash[o.NumberId] as CPersonalSettings;

				cps.Y = o.Top;
			}
			RedrawWindowSelf();
		}

		private void menuVert_Click(object sender, EventArgs e)
		{
			if (SelCount <= 0) return;

			// Same as menuHor_Click on the X axis: every selected icon is centred on the average
			// horizontal centre.
			int maxX = 0;
			for (int i = 0; i < SelCount; i ++)
			{
				CObjectPersonal o = (CObjectPersonal)SelectedObjects[i];
				maxX += o.Left + StaticPView.m_SizeLargeIconX/2;
			}
			maxX = maxX / SelCount;

			for (int i = 0; i < SelCount; i ++)
			{
				CObjectPersonal o = (CObjectPersonal)SelectedObjects[i];
				o.Left = maxX - StaticPView.m_SizeLargeIconX/2;

				CPersonalSettings cps = m_ObjectSettingsHash[o.NumberId] as CPersonalSettings;

				cps.X = o.Left;
			}
			RedrawWindowSelf();

		}
		#endregion
		#region scheme
		private void SchemeBox_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				Point PBP = SchemeBox.PointToScreen(new Point(e.X, e.Y));

				// Fits the field into the overview limits while keeping its aspect ratio. A
				// 1200x600 field with limits 300x300 gives 300x150 and a ratio of 0.25; a tall
				// field is limited by height instead.
				int resW = m_SchemaMaxWidth;
				int resH = resW * m_FieldRect.Height / m_FieldRect.Width;

				if (resH > m_SchemaMaxHeight)
				{
					resH = m_SchemaMaxHeight;
					resW = resH * m_FieldRect.Width / m_FieldRect.Height;
				}
				float ratio = (float)resW / m_FieldRect.Width;

				Bitmap bmp = new Bitmap(resW, resH, pf);
				Graphics graph = Graphics.FromImage(bmp);
				SetRenderingForGraphics(graph);
				graph.ScaleTransform(ratio, ratio);

				RedrawFull(graph);
				graph.Dispose();

				Rectangle R = pBox.ClientRectangle;

				// The visible window and the offsets are scaled by resW / field width, which is
				// the same factor on both axes because the aspect ratio is kept.
				int wvis = resW * R.Width / m_FieldRect.Width;
				int hvis = resW * R.Height / m_FieldRect.Width;

				int offx = resW * offsX / m_FieldRect.Width;
				int offy = resW * offsY / m_FieldRect.Width;

				SchemeF.SchemeBitmap = bmp;
				SchemeF.VisWidth = wvis;
				SchemeF.VisHeight = hvis;
				SchemeF.OffsetX = offx;
				SchemeF.OffsetY = offy;
				SchemeF.SetSize(resW, resH);
				// Centres the dialog on the click, then pushes it back inside the screen's working
				// area if it would extend past the right or bottom edge.
				SchemeF.Left = PBP.X - SchemeF.Width / 2;
				SchemeF.Top = PBP.Y - SchemeF.Height / 2;

				Rectangle workRect = Screen.GetWorkingArea(PBP);
				if (SchemeF.Left + SchemeF.Width > workRect.Right)
				{
					SchemeF.Left = workRect.Right - SchemeF.Width;
				}
				if (SchemeF.Top + SchemeF.Height > workRect.Bottom)
				{
					SchemeF.Top = workRect.Bottom - SchemeF.Height;
				}
				Form form = null;
				// Finds the first Form among the ancestors above the immediate parent and makes it
				// topmost while the modal overview is open.
				Control c = this.Parent;
				while (c.Parent != null)
				{
					c = c.Parent;
					if (c is Form)
					{
						form = c as Form;
						break;
					}
				}
				if (form != null)
				{
					if (form.MdiParent != null)
					{
						form.MdiParent.TopMost = false;
					}
					form.TopMost = true;
				}
				SchemeF.ShowDialog(this);
				Cursor.Position = PBP;
				Cursor.Clip = CGraphic.ScreenBounds;

				// If the user moved the viewport in the dialog, its position is converted back to
				// canvas pixels and applied to the offsets and scrollbars.
				if (offx != SchemeF.OffsetX)
				{
					offsX = m_FieldRect.Left + SchemeF.OffsetX * m_FieldRect.Width / resW;
					ScrollH.Value = offsX;
				}
				if (offy != SchemeF.OffsetY)
				{
					offsY = m_FieldRect.Top + SchemeF.OffsetY * m_FieldRect.Width / resW;
					ScrollV.Value = offsY;
				}
				RedrawWindowSelf();
				bmp.Dispose();
				bmp = null;
				if (form != null)
				{
					form.Focus();
					form.TopMost = false;
					if (form.MdiParent != null)
					{
						form.MdiParent.TopMost = false;
					}
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex.ToString());
			}
		}

		private void SchemeBox_MouseUp(object sender, MouseEventArgs e)
		{
		}
		#endregion
		#region private form stuff
		private void PersonalViewControl_Load(object sender, EventArgs e)
		{
			// Drawing resources are created here unless UpdateGDI made them already. RedrawWindow
			// draws nothing while BackBrush is null.
			if (!m_GDIcreated)
			{
				CreateGDIObjects();
			}
			if (!DesignMode)
			{
				Dock = DockStyle.Fill;
			}
			// Turns on mouse editing, key handling and scroll growth.
			m_Editor = true;
			RedrawWindow();
		}
		#endregion
		#region interface implementing
		private object lockobj = new object();
		private object lockobjbi = new object();
		/// <summary>
		/// Can be called from any thread. BeginInvoke queues the redraw on the UI thread and
		/// returns at once; if the control has no window handle yet it throws, and the exception is
		/// logged.
		/// </summary>
		public void UpdateState(Guid numid, EUserState nstate)
		{
			try
			{
				lock (lockobjbi)
				{
					BeginInvoke(UpdateStateH, new object[]{numid,nstate});
				}
			}
			catch ( Exception ex )
			{
				ClientStatic.Log( ex );
			}
		}

		public void UpdateStateInControlThread(Guid numid, EUserState nstate)
		{
			CObjectPersonal cob = m_Objects.GetById(numid);
			if (cob == null)
				return;

			// An object being dragged is not redrawn, so its icon does not appear at its old
			// position in the middle of the drag.
			if (m_IsMoving && SelectedObjects.Contains(cob))
				return;

			lock(lockobj)
			{
				CObjectPersonal cop = cob;
				Rectangle r = new Rectangle(cop.Left + (StaticPView.m_SizeLargeIconX - StaticPView.m_CellX)/2, cop.Top, 
					StaticPView.m_CellX, StaticPView.m_SizeLargeIconY + 50);

				// Only the icon is redrawn, without captions or clearing, directly into the back
				// buffer and only if it is visible. Off-screen objects show their state at the
				// next full redraw.
				if (r.IntersectsWith(m_WindowRect))
				{
					Graphics g = Graphics.FromImage(m_BackBmp);

					SetRenderingForGraphics(g);

					internal_DrawObject(g, cop, false, cop.Selected || cop.PrevSelected, false);

					g.Dispose();

					SmartInvalidate();
				}
			}
		}

		/// <summary>
		/// Clears the selection, recounts visible objects, adjusts scrollbars for the view mode and
		/// redraws. The Objects setter calls it.
		/// </summary>
		public void RefreshView()
		{
			for (int i = 0; i < SelectedObjects.Count; i ++)
			{
				CObjectPersonal cp = SelectedObjects[i] as CObjectPersonal;
				cp.Selected = false;
				cp.PrevSelected = false;
			}
			SelectedObjects.Clear();

			visibleobjects = m_Objects.Count;
			for (int i = 0; i < m_Objects.Count; i ++)
			{
				CObjectPersonal co = m_Objects[i];
				CPersonalSettings cps = m_ObjectSettingsHash[co.NumberId] as CPersonalSettings;

				if (!cps.Visible)
					visibleobjects --;
			}

			UpdateScrolls();
			RedrawWindowSelf();
		}
		public void ClientShow()
		{
			RedrawWindowSelf();
		}
		public void ClientHide()
		{}
		#endregion
		#region un-used part
		private void PersonalViewControl_MouseWheel(object sender, MouseEventArgs e)
		{
			if (e.Delta == 0)
				return;

			Point p = new Point(e.X, e.Y);
			Form form = ParentForm;
			p = form.PointToScreen(p);
			p = ScrollH.PointToClient(p);
			bool ctrl = (ModifierKeys & Keys.Control) == Keys.Control;
			int delta;
			ScrollEventArgs args;
			// The wheel scrolls horizontally over ScrollH or with Ctrl held, and vertically
			// otherwise. Each notch moves sign(Delta)*SmallChange*5, which is 100 px with
			// defaults; a positive Delta scrolls back. The result is clamped: value 50 with Delta
			// +120 gives -50, clamped to Minimum 0.
			if (ScrollH.ClientRectangle.Contains(p) || ctrl)
			{
				if (!ScrollH.Visible)
					return;
				delta = e.Delta / Math.Abs(e.Delta) * ScrollH.SmallChange * 5;
				int Val = Math.Max(Math.Min(ScrollH.Value - delta, ScrollH.Maximum - 
					ScrollH.LargeChange), ScrollH.Minimum);
				ScrollH.Value = Val;
				ScrollH.Update();
				args = new ScrollEventArgs(ScrollEventType.ThumbPosition, Val);
				ScrollH_Scroll(null, args);
			}
			else
			{
				if (!ScrollV.Visible)
					return;
				delta = e.Delta / Math.Abs(e.Delta) * ScrollV.SmallChange * 5;
				int Val = Math.Max(Math.Min(ScrollV.Value - delta, ScrollV.Maximum - 
					ScrollV.LargeChange), ScrollV.Minimum);
				ScrollV.Value = Val;
				ScrollV.Update();
				args = new ScrollEventArgs(ScrollEventType.ThumbPosition, Val);
				ScrollV_Scroll(null, args);
			}
		}
		private EColorGroup m_ColorGroup;
		#endregion
		#region free search
		private string m_SearchValue = "";

		/// <summary>
		/// Sets the filter text, clears the selection and redraws. Objects that do not match are
		/// dimmed by internal_DrawObject, and an empty string turns the filter off.
		/// </summary>
		public void Search(string s)
		{
			m_SearchValue = s;

			UnselectObjects(false);
			RedrawWindowSelf();
		}

		private MethodInvoker OnSearchFreeDelegate;
		public event MethodInvoker OnSearchFree
		{
			add {OnSearchFreeDelegate = (MethodInvoker)Delegate.Combine(OnSearchFreeDelegate, value);}
			remove {OnSearchFreeDelegate = (MethodInvoker)Delegate.Remove(OnSearchFreeDelegate, value);}
		}

		/// <summary>
		/// Clears the search as soon as any selected object does not match it, so selecting a
		/// dimmed object ends the search.
		/// </summary>
		private void AnalyseFreeSearch()
		{
			bool inSearch = false;

			if (m_SearchValue != string.Empty)
			{
				for (int i = 0; i < SelectedObjects.Count; i++)
				{
					CObjectPersonal cop = SelectedObjects[i] as CObjectPersonal;
					string sTitle = cop.Number.Name;
					string sSubTitle = cop.SelfDescription == string.Empty ? cop.Description : cop.SelfDescription;
					inSearch = sTitle.ToLower().IndexOf(m_SearchValue.ToLower()) < 0 && sSubTitle.ToLower().IndexOf(m_SearchValue.ToLower()) < 0;
					if (inSearch)
					{
						break;
					}
				}
			}

			if (inSearch)
				FreeSearch();
		}

		/// <summary>
		/// Resets the filter and notifies OnSearchFree subscribers. It does not redraw; the
		/// callers' later redraws remove the dimming.
		/// </summary>
		private void FreeSearch()
		{
			m_SearchValue = "";
			if (OnSearchFreeDelegate != null)
			{
				OnSearchFreeDelegate();
			}
		}
		#endregion
	}
}
