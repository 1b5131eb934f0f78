/*
 * Holds the state and setup of a Windows Forms editor control that draws objects and relation
 * lines on switchable levels, with selection, moving, transfer and region flags, colors, pens and
 * brushes, scrolling offsets and an attached CWPScript. The constructor first builds the child
 * controls, then styles them, creates the GDI objects, sizes the scrollbars and allocates the
 * working collections and lock objects. Assigning Script clears ModifiedFlag, rebuilds levels and
 * may redraw. Changing CurrentLevel resets scrolling before redrawing. Dispose releases
 * components, GDI objects and the script.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl : System.Windows.Forms.UserControl,IClientControl,IClientKeyDown,IgalriTraKeyUp
	{	
		#region TransferLong
		/// <summary>
		/// Defaults to true; the property only stores and returns the flag, with no side effects.
		/// </summary>
		private bool m_TransferLong=true;

		public bool TransferLong
		{
			get{return m_TransferLong;}
			set{m_TransferLong=value;}
		}
		/// <summary>
		/// Size limits default to 300 by 300 with a title width of 150; the setters do no range
		/// checks, so zero or negative values are stored as given.
		/// </summary>
		private int m_SchemaMaxWidth=300;
		private int m_SchemaMaxHeight=300;
		private int m_MaxTitleWidth=150;

		public int SchemaMaxWidth
		{
			get{return m_SchemaMaxWidth;}
			set{m_SchemaMaxWidth=value;}
		}

		public int SchemaMaxHeight
		{
			get{return m_SchemaMaxHeight;}
			set{m_SchemaMaxHeight=value;}
		}

		public int MaxTitleWidth
		{
			get{return m_MaxTitleWidth;}
			set{m_MaxTitleWidth=value;}
		}
		#endregion

		#region ObjectSize
		/// <summary>
		/// Objects default to a 32 by 32 cell; like the other size properties, the setters accept
		/// any integer.
		/// </summary>
		private int m_ObjectSizeX=32;

		public int ObjectSizeX
		{
			get{return m_ObjectSizeX;}
			set{m_ObjectSizeX=value;}
		}
		private int m_ObjectSizeY=32;

		public int ObjectSizeY
		{
			get{return m_ObjectSizeY;}
			set{m_ObjectSizeY=value;}
		}
		#endregion

		#region Scrolling
		/// <summary>
		/// Three scroll step sizes default to 1, 20 and 100 pixels; nothing here enforces their
		/// order or sign.
		/// </summary>
		private int m_ScrollPixel=1;
		private int m_ScrollSmall=20;
		private int m_ScrollAdd=100;

		public int ScrollPixel
		{
			get{return m_ScrollPixel;}
			set{m_ScrollPixel=value;}
		}

		public int ScrollSmall
		{
			get{return m_ScrollSmall;}
			set{m_ScrollSmall=value;}
		}

		public int ScrollAdd
		{
			get{return m_ScrollAdd;}
			set{m_ScrollAdd=value;}
		}
		#endregion

        #region Selection and SelectedObject
		/// <summary>
		/// Working selection state; SelectedLinePoint and both popup mouse coordinates start at -1
		/// rather than 0.
		/// </summary>
		private bool ArrangeIcons;
		protected System.Collections.ArrayList SelectedObjects;
		private CRelationLine SelectedLine;
		private int SelectedLinePoint=-1;
		private int PopupMouseX=-1;
		private int PopupMouseY=-1;
		private ERelationType ActiveRelation=ERelationType.rtypeTCP;
		/// <summary>
		/// Reads SelectedObjects.Count directly, so it depends on the constructor having allocated
		/// SelectedObjects; a null list would make it throw.
		/// </summary>
		public int SelCount{get{return SelectedObjects.Count;}}
        #endregion

		#region State
		/// <summary>
		/// Allocated in the constructor with initial capacities of 50 and 20, which are only
		/// starting sizes since ArrayList grows as needed.
		/// </summary>
		private System.Collections.ArrayList PreviousCoordMoving;
		private System.Collections.ArrayList TransferingObjects;
		/// <summary>
		/// MaxX and MaxY start as the pBox client size in the constructor, while the RealMax values
		/// and both offsets start at zero.
		/// </summary>
		private int MaxX;
		private int MaxY;
		private int RealMaxX;
		private int RealMaxY;
		private int RealMinX;
		private int RealMinY;
		/// <summary>
		/// offsX and offsY are set back to zero both in the constructor and whenever CurrentLevel
		/// changes to a different value.
		/// </summary>
		private int offsX;
		private int offsY;
		/// <summary>
		/// Mode and drawn-state flags are not initialized explicitly, so all start as false.
		/// </summary>
		private bool m_IsSelecting;
		private bool m_IsMoving;
		private bool m_IsTransferLeft;
		private bool m_IsLongTransfer;
		private bool m_IsCreatingRegion;
		private bool m_IsMovingPoint;
		private bool m_IsResizing;
		private bool m_CanResize;
		private bool m_WasMoved;
		private bool m_NeedChangeCover;
		private bool m_SelectionFrameDrawn;
		private bool m_MovingFrameDrawn;
		private bool m_TransferDrawn;
		private bool m_TransferSelectedDrawn;
		private bool m_MovingPointDrawn;
		private bool m_RegionFrameDrawn;
		private bool m_RegionResizingFrameDrawn;
		private bool m_LineNewIntervalDrawn;
		private bool m_LineTransferResultDrawn;
		/// <summary>
		/// These five plain objects are created in the constructor and are not set anywhere else
		/// here.
		/// </summary>
		private object TransferTo;
		private object MovingFrameLock;
		private object TransferLock;
		private object TransferSelectedLock;
		private object RegionFrameLock;
		private object RegionResizingFrameLock;
		private Point StartSelection;
		private Point EndSelection;
		private Point TempStartSelection;
		private Point TempEndSelection;
		private Point LastReversibleFrameS;
		private int ShouldOffsetX;
		private int ShouldOffsetY;
		private bool m_Editor;
		private lanvaria.Objects.CLines4 TransferSelected;
		private bool m_SmartInvalidating;
		private CObjectWP m_TransferToObj;
		private CRelationLine m_TransferToLine;
		private int m_SearchNext;
		private bool m_ErrorMap;
		private bool m_LevelBordered;
		private bool m_LevelHovered;
		private bool m_LevelPopup;
		private bool m_LevelFocused;
		/// <summary>
		/// Starts at DateTime.MinValue until something assigns a real time.
		/// </summary>
		private DateTime m_LoadSaveTime=DateTime.MinValue;
		/// <summary>
		/// Created inline, so it exists even before the constructor body runs.
		/// </summary>
		private System.Collections.Hashtable m_HashMiIndex=new System.Collections.Hashtable();
		#endregion

		#region colors
		/// <summary>
		/// Default palette; fields without an initializer, such as c_MOB and c_UnderText, start as
		/// Color.Empty because that is the default Color value.
		/// </summary>
		private Color c_Back=Color.White;
		private Color c_ObjectBorder=Color.Black;
		private Color c_LineSignBorder=Color.Black;
		private Color c_LineSignBack=Color.LightYellow;
		private Color c_TitleFont=Color.Gray;
		private Color c_LineSignFont=Color.Black;
		private Color c_SelectedObjectBorder=Color.Gray;
		private Color c_SelectionDashedRect=Color.Black;
		private Color c_MovingObjectBorder=Color.Navy;
		private Color c_MovingTransferYes=Color.Green;
		private Color c_MovingTransferNo=Color.Red;
		private Color c_TransferObjectResult=Color.Green;
        private Color c_LineDefault = Color.Gray;
        private Color c_LineTrue = Color.DarkGreen;
        private Color c_LineFalse = Color.DarkRed;
        private Color c_LineNormal = Color.Gray;
        private Color c_LineMenu = Color.Gray;
        private Color c_BackObj1 = Color.White;
        private Color c_BackObj2 = Color.LightSteelBlue;
        private Color c_MovingLineIntervals = Color.Gray;
		private Color c_LineTCP =Color.LightSteelBlue ;
		/// <summary>
		/// Each reverse line color defaults to Color.Empty, unlike the forward colors, which have
		/// visible defaults.
		/// </summary>
		private Color c_LineTCP_rev =Color.Empty ;
		private Color c_LineFXS =Color.LightGreen ;
		private Color c_LineFXS_rev =Color.Empty ;
		private Color c_LineLogic =Color.Silver ;
		private Color c_LineLogic_rev =Color.Empty ;
		private Color c_LineUSB =Color.LightSteelBlue ;
		private Color c_LineUSB_rev =Color.Empty ;
        private Color c_LineVirtual = Color.LightGray;
        private Color c_LineVirtual_rev = Color.Empty;

        private Color c_Transfer_rev = Color.Empty;
        private Color c_Transfer = Color.Empty;

		private Color c_MOB;
		private Color c_MTY;
		private Color c_MTN;
		private Color c_UnderText;

		/// <summary>
		/// These setters only store the color; none of them rebuilds the pens or brushes declared
		/// below.
		/// </summary>
		public Color ColorBack {get{return c_Back;} set {c_Back=value;}}
		public Color ColorObjectBorder {get{return c_ObjectBorder;} set {c_ObjectBorder=value;}}
		public Color ColorLineSign {get{return c_LineSignBorder;} set {c_LineSignBorder=value;}}
		public Color ColorLineSignBack {get{return c_LineSignBack;} set {c_LineSignBack=value;}}
		public Color ColorTitleFont {get{return c_TitleFont;} set {c_TitleFont=value;}}
		public Color ColorLineSignFont {get{return c_LineSignFont;} set {c_LineSignFont=value;}}
		public Color ColorSelectedObjectBorder {get{return c_SelectedObjectBorder;} set {c_SelectedObjectBorder=value;}}
		public Color ColorSelectionDashedRect {get{return c_SelectionDashedRect;} set {c_SelectionDashedRect=value;}}
		public Color ColorMovingObjectBorder {get{return c_MovingObjectBorder;} set {c_MovingObjectBorder=value;}}
		public Color ColorMovingTransferYes {get{return c_MovingTransferYes;} set {c_MovingTransferYes=value;}}
		public Color ColorMovingTransferNo {get{return c_MovingTransferNo;} set {c_MovingTransferNo=value;}}
        public Color ColorLineDefault { get { return c_LineDefault; } set { c_LineDefault = value; } }
        public Color ColorLineTrue { get { return c_LineTrue; } set { c_LineTrue = value; } }
        public Color ColorLineFalse { get { return c_LineFalse; } set { c_LineFalse = value; } }
        public Color ColorLineNormal { get { return c_LineNormal; } set { c_LineNormal = value; } }
        public Color ColorLineMenu { get { return c_LineMenu; } set { c_LineMenu = value; } }
        /// <summary>
        /// The two gradient colors default to white and LightSteelBlue.
        /// </summary>
        public Color ColorBackObjGrad1 {get{return c_BackObj1;} set {c_BackObj1=value;}}
        public Color ColorBackObjGrad2 {get{return c_BackObj2;} set {c_BackObj2=value;}}
        public Color MovingLineIntervals { get { return c_MovingLineIntervals; } set { c_MovingLineIntervals = value; } }
		public Color LineTCP {get{return c_LineTCP;}set{c_LineTCP=value;}}
		public Color LineFXS {get{return c_LineFXS;}set{c_LineFXS=value;}}
		public Color LineLogic {get{return c_LineLogic;}set{c_LineLogic=value;}}
		public Color LineUSB {get{return c_LineUSB;}set{c_LineUSB=value;}}
		/// <summary>
		/// Only the forward line colors are exposed; the _rev colors have no public property.
		/// </summary>
		public Color LineVirtual {get{return c_LineVirtual;}set{c_LineVirtual=value;}}

        private bool m_ApiRevers = true;

        /// <summary>
        /// Defaults to a 32 bits per pixel RGB format with no alpha channel.
        /// </summary>
        private PixelFormat pf = PixelFormat.Format32bppRgb;
        #endregion

		#region GDI objects
		/// <summary>
		/// Pens, brushes and formats here are created by CreateGDIObjects from the constructor and
		/// released by DisposeGDIObjects from Dispose.
		/// </summary>
		private Rectangle m_FieldRect;
		private Rectangle m_WindowRect;
		private Bitmap m_BackBmp;
		private Image TextureSelection;
		private Brush BackBrush;
		private Brush BackTextBrush;
		private Brush SignBackBrush;
		private Brush m_TitleFntBrush;
		private Brush m_LineSignFntBrush;
		private LinearGradientBrush BrushBackObjectServer;
		private LinearGradientBrush BrushBackObjectComputer;
		private LinearGradientBrush BrushBackObjectAnalogPhone;
		private LinearGradientBrush BrushBackObjectUSBPhone;
		private LinearGradientBrush BrushBackObjectIPPhone;
		private Pen BorderPen;
		private Pen SelectedPen;
		private Pen SelectedPen1;
		private Pen MovingBorderPen;
		private Pen TempPen;
		private Pen LineDefaultPen;
		private Pen LineNormalPen;
		private Pen LineTruePen;
		private Pen LineFalsePen;
		private Pen LineMenuPen;
		private Pen LineSignBorderPen;
		private Pen PenLineTCP;
		private Pen PenLineFXS;
		private Pen PenLineLogic;
		private Pen PenLineUSB;
		private Pen PenLineVirtual;
		private StringFormat SFormat;
		private bool m_GDIcreated;
		#endregion

		#region Levels
		/// <summary>
		/// Both level lists are created inline, so they are never null after construction.
		/// </summary>
		private System.Collections.ArrayList m_LevelObjectList=new System.Collections.ArrayList();
		private System.Collections.ArrayList m_LevelLineList=new System.Collections.ArrayList();

		/// <summary>
		/// Public and created in the constructor with an initial capacity of 200.
		/// </summary>
		public System.Collections.Hashtable ObjectLineHash;

		#endregion

		#region Font
		
		private Font m_TitleFnt;
		/// <summary>
		/// Falls back to the control's Font while no title font is set; assigning null restores
		/// that fallback.
		/// </summary>
		public Font TitleFont {get {if(m_TitleFnt!=null) return m_TitleFnt; else return this.Font;} set{m_TitleFnt=value;}}

		private Font m_LineSignFnt;
		/// <summary>
		/// Uses the same fallback rule as TitleFont, returning this.Font until a font is assigned.
		/// </summary>
		public Font LineSignFont {get {if(m_LineSignFnt!=null) return m_LineSignFnt; else return this.Font;} set{m_LineSignFnt=value;}}

		#endregion
		#region Script
		private CWPScript m_Script;
		private int m_CurrentLevel;

		/// <summary>
		/// Order matters: the script is stored before ModifiedFlag is cleared and
		/// UpdateLevelsOnLoad runs. A redraw happens only when the control is visible and pBox is
		/// wider and taller than 32 pixels; for example, a 30 by 200 pBox skips it.
		/// </summary>
		public CWPScript Script{get{return m_Script;} set{
		                           	m_Script=value; 
		                           	this.ModifiedFlag=false;
		                           	this.UpdateLevelsOnLoad();
		                           	if(this.Visible && pBox.Width>32 && pBox.Height>32) RedrawWindowSelf();
		                           }}
		/// <summary>
		/// Calls RefreshLevel and RedrawWindowSelf on every assignment. Scrolling is reset only
		/// when the level actually changes, so setting level 2 while already on level 2 refreshes
		/// and redraws but keeps the scroll position.
		/// </summary>
		public int CurrentLevel{get{return m_CurrentLevel;}
								set{
									int oldLevel=m_CurrentLevel;
                                	m_CurrentLevel=value;
                                	RefreshLevel();
                                	if(oldLevel!=value)
                                	{
                                		// Both scrollbars and both drawing offsets are zeroed
                                		// together, so the view and the scrollbar values stay in
                                		// step for the new level.
                                		this.ScrollH.Value=0;
                                		this.ScrollV.Value=0;
                                		offsX=0;offsY=0;
                                		ScrollH.Refresh();
                                		ScrollV.Refresh();
                                	}
                                	this.RedrawWindowSelf();
                                   }
                                	
		}
		
		#endregion

		#region PlugIns and SchemeEditor

        private string m_ActiveUserName = "#Администратор";
        public string ActiveUserName { get { return m_ActiveUserName; } set { m_ActiveUserName = value; } }

        /// <summary>
        /// Plain flag; the Script setter clears it when a new script is assigned.
        /// </summary>
        public bool ModifiedFlag{get{return m_ModifiedFlag;} set{m_ModifiedFlag=value;}}
		/// <summary>
		/// Created inline and starts empty.
		/// </summary>
		private System.Collections.ArrayList RelationTypesAllowed=new System.Collections.ArrayList();
		/// <summary>
		/// Created in the constructor, so it exists before any Script is assigned.
		/// </summary>
		private galriTra.Office.Personal.SchemeForm SchemeF;
        private bool m_ModifiedFlag = false;
        /// <summary>
        /// Attachment while moving is on by default, with a depth of 10 and a creation cell of 10.
        /// </summary>
        private bool m_AttachMovingPosition=true; 
        private int m_AttachDepth=10;
        private int m_ArrangeCreatingCell=10;

        public bool AttachMovingPosition {get {return m_AttachMovingPosition;} set{m_AttachMovingPosition=value;}}
        public int AttachDepth {get {return m_AttachDepth;} set{m_AttachDepth=value;}}
        public int ArrangeCreatingCell {get { return m_ArrangeCreatingCell; } set { m_ArrangeCreatingCell = value; } }

        #endregion

        #region Controls
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox SchemeBox;
		private galriTra.Controls.lanvariaScrollH_up ScrollH;
		private galriTra.Controls.lanvariaScrollV_up ScrollV;
		private System.Windows.Forms.PictureBox pBox;
		private galriTra.Controls.lanvariaComboBox2 cbLevel;
		private System.Windows.Forms.ContextMenu context;
		private System.Windows.Forms.MenuItem miSaveImage;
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
		private System.Windows.Forms.MenuItem miImportSettings;
		private System.Windows.Forms.MenuItem miExportMapSettings;
		private System.Windows.Forms.MenuItem miExportMapJSON;
		private System.Windows.Forms.MenuItem miExportMapCSV;
		private System.Windows.Forms.MenuItem miExportLevelSettings;
		private System.Windows.Forms.MenuItem miExportLevelJSON;
		private System.Windows.Forms.MenuItem miExportLevelCSV;
		private System.ComponentModel.Container components;
        #endregion

        #region MovingVars

        /// <summary>
        /// Both lists are created inline and start empty.
        /// </summary>
        System.Collections.ArrayList m_CreatingPoints=new System.Collections.ArrayList();
        System.Collections.ArrayList m_CreatingLineDrawn=new System.Collections.ArrayList();
        /// <summary>
        /// Saved at the start of a move, together with the mouse position below.
        /// </summary>
        Point m_MovingStartPoint=new Point(); //point for first clicked object
        Point m_MovingMouseStartPoint=new Point(); //mouse position for first clicked object
        #endregion

        #region SelectVars
         /// <summary>
         /// Starts empty rather than null, so it can be compared or measured without a null check.
         /// </summary>
         private string m_SearchString="";
        System.Collections.ArrayList m_SearchObjects=new System.Collections.ArrayList();
        #endregion

		public WPEditorControl()
		{
			// Must run first, because the rest of the constructor uses ScrollH, ScrollV, cbLevel
			// and pBox, which it creates.
			InitializeComponent();
            SetLanguage();
            ObjectForm = null;
            // Opaque, AllPaintingInWmPaint and DoubleBuffer together let all painting happen in
            // the buffered paint pass, without a separate background erase.
            SetStyle( System.Windows.Forms.ControlStyles.Opaque | System.Windows.Forms.ControlStyles.Selectable | System.Windows.Forms.ControlStyles.UserMouse |
            System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.DoubleBuffer , true);

            // Wheel input goes to WPEditorControl_MouseWheel, added alongside the designer-built
            // handlers.
            this.MouseWheel+=new MouseEventHandler(WPEditorControl_MouseWheel);
            ScrollH.ColorGroup=galriTra.Controls.EColorGroup.Light;
            ScrollV.ColorGroup=galriTra.Controls.EColorGroup.Light;
            cbLevel.UseColorGroup=true;
            cbLevel.ColorGroup=galriTra.Controls.EColorGroup.Light;
            cbLevel.Properties.Appearance.BorderColor=Color.White;
            cbLevel.Properties.Appearance.ForeColor=Color.Gray;

            Font FntOld=cbLevel.Font;
            // The underlined font is built from the old font before the old one is disposed;
            // disposing it first would mean constructing from a disposed font.
            cbLevel.Font=new Font(cbLevel.Font,FontStyle.Underline);FntOld.Dispose();
            cbLevel.Location=new Point(8,8);
                                    
            cbLevel.GotFocus+=new EventHandler(cbLevel_GotFocus);
            cbLevel.LostFocus+=new EventHandler(cbLevel_LostFocus);
            
            // The height is set after the font change, so the new font does not leave a different
            // height.
            cbLevel.Height=19;
            
            // The starting field extents come from the pBox client area at construction time.
            Rectangle bounds=pBox.ClientRectangle;
            MaxX=bounds.Width;
            MaxY=bounds.Height;
            RealMaxX=0;RealMaxY=0;
            offsX=0;offsY=0;
            // Runs before SetScrollBarParamsNew, which is given the same bounds used for MaxX and
            // MaxY.
            CreateGDIObjects();
            SetScrollBarParamsNew(bounds);
            StartSelection=new Point(0,0);
            EndSelection=new Point(0,0);
            TempStartSelection=new Point(0,0);
            TempEndSelection=new Point(0,0);
            SchemeF=new galriTra.Office.Personal.SchemeForm();
            // The working collections and locks are allocated after CreateGDIObjects and
            // SetScrollBarParamsNew, so those two calls run while these fields are still null.
            SelectedObjects=new ArrayList(50);
            ObjectLineHash=new Hashtable(200);
            PreviousCoordMoving=new System.Collections.ArrayList(50);
            TransferingObjects=new ArrayList(20);
            MovingFrameLock=new object();
            TransferLock=new object();
            TransferSelectedLock=new object();
            RegionFrameLock=new object();
            RegionResizingFrameLock=new object();
		}

        /// <summary>
        /// Declared here but not raised in this part of the class.
        /// </summary>
        public event PropertiesClicked_handler OnPropertiesClicked;
        

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed resources are released only when disposing is true; the finalizer path skips
			// straight to base.Dispose.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

                // Releases the pens, brushes and other GDI objects created by CreateGDIObjects in
                // the constructor.
                DisposeGDIObjects();
                
                // The script is disposed and then set to null, so later reads of Script return
                // null instead of a disposed object.
                if(m_Script!=null) m_Script.Dispose();
                m_Script=null;
			}
			// Called in both paths, so the base control always releases its own handle.
			base.Dispose( disposing );
		}
	}
}
