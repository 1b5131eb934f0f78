/*
 * Holds the state and settings of a Windows Forms user control that edits a drawn schema of
 * objects and relation lines spread over levels. The fields track search progress, selection,
 * moving, resizing and transfer modes, scroll offsets, and which temporary frames are on screen.
 * Colors, brushes, pens and fonts are kept as fields, and most settings are plain properties that
 * store a value with no checks. Setting Script or CurrentLevel reloads or refreshes the levels and
 * then redraws. Dispose releases the child components, the GDI objects and the script.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

using lanvaria.Objects;
using lanvaria.Schema;
using lanvaria.HALSvc;
using lanvaria.Common;
using lanvaria.Script;

using galriTra.Admin.Assistants;
using galriTra.Controls;
using galriTra.Admin.Controls;

namespace galriTra.Admin.Workplaces.Drawing
{
	public partial class WPEditorControl_test : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
	{
		#region members
		/// <summary>
		/// Search state kept between calls. It starts at index 0, with no search string and no
		/// object list.
		/// </summary>
		private int m_SearchNext=0;
		private string m_SearchString=null;
		private ArrayList m_SearchObjects=null;

		private DateTime m_LoadSaveTime;
		private bool m_ErrorMap;
		private bool m_LevelBordered;
		private bool m_LevelHovered;
		private bool m_LevelPopup;
		private bool m_LevelFocused;
		private Hashtable m_HashMiIndex;

		/// <summary>
		/// Delegate field behind OnPropertiesClicked. It stays null until a handler is added.
		/// </summary>
		private PropertiesClicked_handler m_PropertiesClicked;
		public event PropertiesClicked_handler OnPropertiesClicked
		{
			// On an instance accessor, MethodImplOptions.Synchronized locks on the control itself,
			// so adding and removing handlers cannot overlap with each other or with any other
			// Synchronized member.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_PropertiesClicked+=value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				// Removing the last handler sets the field back to null, so code that raises the
				// event has to check for null first.
				m_PropertiesClicked-=value;
			}
		}
		private bool m_TransferLong=false;
		public bool TransferLong
		{
			get
			{
				return m_TransferLong;
			}
			set
			{
				m_TransferLong=value;
			}
		}

		private bool ArrangeIcons=false;
		/// <summary>
		/// The default schema bounds are 3000 by 3000. The setters accept any value, including zero
		/// or negative ones.
		/// </summary>
		private int m_SchemaMaxWidth=3000;
		public int SchemaMaxWidth
		{
			get
			{
				return m_SchemaMaxWidth;
			}
			set
			{
				m_SchemaMaxWidth=value;
			}
		}
		private int m_SchemaMaxHeight=3000;
		public int SchemaMaxHeight
		{
			get
			{
				return m_SchemaMaxHeight;
			}
			set
			{
				m_SchemaMaxHeight=value;
			}
		}
		private int m_MaxTitleWidth=30;
		public int MaxTitleWidth
		{
			get
			{
				return m_MaxTitleWidth;
			}
			set
			{
				m_MaxTitleWidth=value;
			}
		}
		/// <summary>
		/// The default object size is 100 by 50, and titles default to 30.
		/// </summary>
		private int m_ObjectSizeX=100;
		public int ObjectSizeX
		{
			get
			{
				return m_ObjectSizeX;
			}
			set
			{
				m_ObjectSizeX=value;
			}
		}
		private int m_ObjectSizeY=50;
		public int ObjectSizeY
		{
			get
			{
				return m_ObjectSizeY;
			}
			set
			{
				m_ObjectSizeY=value;
			}
		}

		/// <summary>
		/// Scroll step defaults are 10, 100 and 300. The setters store them without any check.
		/// </summary>
		private int m_ScrollPixel = 10;
		public int ScrollPixel
		{
			get
			{
				return m_ScrollPixel;
			}
			set
			{
				m_ScrollPixel = value;
			}
		}

		private int m_ScrollSmall = 100;
		public int ScrollSmall
		{
			get
			{
				return m_ScrollSmall;
			}
			set
			{
				m_ScrollSmall = value;
			}
		}
		private int m_ScrollAdd = 300;
		public int ScrollAdd
		{
			get
			{
				return m_ScrollAdd;
			}
			set
			{
				m_ScrollAdd = value;
			}
		}

		protected System.Collections.ArrayList SelectedObjects;
		/// <summary>
		/// SelCount reads SelectedObjects.Count directly. SelectedObjects has no initializer, so it
		/// must be assigned before SelCount is read, or a NullReferenceException is thrown.
		/// </summary>
		public int SelCount
		{
			get
			{
				return SelectedObjects.Count;
			}
		}
		/// <summary>
		/// The currently selected relation line and the index of its chosen point.
		/// </summary>
		private CRelationLine SelectedLine;
		private int SelectedLinePoint;
		public Hashtable ObjectLineHash;

		/// <summary>
		/// Flags for the mouse interaction modes. All of them start false.
		/// </summary>
		private bool m_IsSelecting=false;
		private bool m_IsMoving=false;
		private bool m_IsTransferLeft=false;
		private bool m_IsLongTransfer=false;
		private bool m_IsCreatingRegion=false;
		private bool m_IsMovingPoint=false;
		private bool m_IsResizing=false;
		private bool m_CanResize=false;
		private bool m_WasMoved=false;

		private bool m_NeedChangeCover=false;

		private ArrayList PreviousCoordMoving;
		private ArrayList TransferCoords;
		private ArrayList TransferingObjects;

		/// <summary>
		/// Each ...Drawn flag below records whether a temporary frame is currently on screen. Each
		/// one has a lock object with a matching name further down.
		/// </summary>
		private bool ReversFrameDrawn=false;
		private bool MovingFrameDrawn=false;
		private bool TransferDrawn=false;
		private bool TransferSelectedDrawn=false;
		private bool MovingPointDrawn=false;
		private bool RegionFrameDrawn=false;
		private bool RegionResizingFrameDrawn=false;
		private bool LineNewIntervalDrawn=false;
		private bool LineTransferResultDrawn=false;

		private object TransferTo=null;

		/// <summary>
		/// One lock object per temporary frame kind, each paired by name with a ...Drawn flag
		/// above.
		/// </summary>
		private object ReversFrameLock=new object();
		private object MovingFrameLock=new object();
		private object TransferLock = new object();
		private object TransferSelectedLock = new object();
		private object RegionFrameLock = new object();
		private object RegionResizingFrameLock = new object();
		private object MovingPointFrameLock = new object();
		private object LineNewIntervalFrameLock = new object();
		private object LineTransferResultFrameLock = new object();

		private int MaxX;
		private int MaxY;

		/// <summary>
		/// Real extents of the content, kept apart from MaxX and MaxY.
		/// </summary>
		private int RealMaxX;
		private int RealMaxY;
		private int RealMinX;
		private int RealMinY;

		/// <summary>
		/// Scroll offsets in pixels. The CurrentLevel setter resets them to 0 together with the
		/// scrollbar values.
		/// </summary>
		private int offsX=0;
		private int offsY=0;

		private int PopupMouseX;
		private int PopupMouseY;

		private Point StartSelection;
		private Point EndSelection;
		private Point TempStartSelection;
		private Point TempEndSelection;
		private Point LastReversibleFrameS;
		private Point LastReversibleFrameL;

		private int LastSelectedLinePoint;

		private int ShouldOffsetX=0;
		private int ShouldOffsetY=0;

		/// <summary>
		/// The relation type in use, starting at RT_DEFAULT.
		/// </summary>
		private ERelationType ActiveRelation=ERelationType.RT_DEFAULT;

		#region Colors
		/// <summary>
		/// Only some of these color fields are exposed through the properties below. The rest, such
		/// as the _rev variants and c_MOB, have no accessor here.
		/// </summary>
		private Color c_Back;
		private Color c_ObjectBorder;
		private Color c_LineSignBorder;
		private Color c_LineSignBack;
		private Color c_TitleFont;
		private Color c_LineSignFont;
		private Color c_SelectedObjectBorder;
		private Color c_SelectionDashedRect;
		private Color c_MOB;
		private Color c_MovingObjectBorder;
		private Color c_MTY;
		private Color c_MovingTransferYes;
		private Color c_MTN;
		private Color c_MovingTransferNo;
		private Color c_TransferObjectResult;
		private Color c_LineDefault;
		private Color c_LineTrue;
		private Color c_LineFalse;
		private Color c_LineNormal;
		private Color c_LineMenu;
		private Color c_BackObj1;
		private Color c_BackObj2;
		private Color c_UnderText;
		private Color c_MovingLineIntervals;
		private Color c_rMovingLineIntervals;

		private Color c_LineTCP;
		private Color c_LineTCP_rev;
		private Color c_LineFXS_rev;
		private Color c_LineFXS;
		private Color c_LineLogic;
		private Color c_LineLogic_rev;
		private Color c_LineUSB;
		private Color c_LineUSB_rev;
		private Color c_LineVirtual;
		private Color c_LineVirtual_rev;
		private Color c_Transfer_rev;
		private Color c_Transfer;

		/// <summary>
		/// Color setters only store the value. Brushes and pens are separate fields, so this setter
		/// does not touch them.
		/// </summary>
		public Color ColorBack
		{
			get
			{
				return c_Back;
			}
			set
			{
				c_Back=value;
			}
		}
		public Color ColorObjectBorder
		{
			get
			{
				return c_ObjectBorder;
			}
			set
			{
				c_ObjectBorder=value;
			}
		}
		/// <summary>
		/// ColorLineSign reads and writes c_LineSignBorder, while ColorLineSignBack uses
		/// c_LineSignBack.
		/// </summary>
		public Color ColorLineSign
		{
			get
			{
				return c_LineSignBorder;
			}
			set
			{
				c_LineSignBorder=value;
			}
		}
		public Color ColorLineSignBack
		{
			get
			{
				return c_LineSignBack;
			}
			set
			{
				c_LineSignBack=value;
			}
		}
		public Color ColorTitleFont
		{
			get
			{
				return c_TitleFont;
			}
			set
			{
				c_TitleFont=value;
			}
		}
		public Color ColorLineSignFont
		{
			get
			{
				return c_LineSignFont;
			}
			set
			{
				c_LineSignFont=value;
			}
		}
		public Color ColorSelectedObjectBorder
		{
			get
			{
				return c_SelectedObjectBorder;
			}
			set
			{
				c_SelectedObjectBorder=value;
			}
		}
		public Color ColorSelectionDashedRect
		{
			get
			{
				return c_SelectionDashedRect;
			}
			set
			{
				c_SelectionDashedRect=value;
			}
		}
		public Color ColorMovingObjectBorder
		{
			get
			{
				return c_MovingObjectBorder;
			}
			set
			{
				c_MovingObjectBorder=value;
			}
		}
		public Color ColorMovingTransferYes
		{
			get
			{
				return c_MovingTransferYes;
			}
			set
			{
				c_MovingTransferYes=value;
			}
		}
		public Color ColorMovingTransferNo
		{
			get
			{
				return c_MovingTransferNo;
			}
			set
			{
				c_MovingTransferNo=value;
			}
		}
		public Color ColorLineDefault
		{
			get
			{
				return c_LineDefault;
			}
			set
			{
				c_LineDefault=value;
			}
		}
		public Color ColorLineTrue
		{
			get
			{
				return c_LineTrue;
			}
			set
			{
				c_LineTrue=value;
			}
		}
		public Color ColorLineFalse
		{
			get
			{
				return c_LineFalse;
			}
			set
			{
				c_LineFalse=value;
			}
		}
		public Color ColorLineNormal
		{
			get
			{
				return c_LineNormal;
			}
			set
			{
				c_LineNormal=value;
			}
		}
		public Color ColorLineMenu
		{
			get
			{
				return c_LineMenu;
			}
			set
			{
				c_LineMenu=value;
			}
		}
		public Color ColorBackObjGrad1
		{
			get
			{
				return c_BackObj1;
			}
			set
			{
				c_BackObj1=value;
			}
		}
		public Color ColorBackObjGrad2
		{
			get
			{
				return c_BackObj2;
			}
			set
			{
				c_BackObj2=value;
			}
		}
		/// <summary>
		/// This property has no Color prefix, unlike its neighbours, but it stores the
		/// c_MovingLineIntervals color in the same way.
		/// </summary>
		public Color MovingLineIntervals
		{
			get
			{
				return c_MovingLineIntervals;
			}
			set
			{
				c_MovingLineIntervals=value;
			}
		}
		public Color LineTCP
		{
			get
			{
				return c_LineTCP;
			}
			set
			{
				c_LineTCP=value;
			}
		}
		public Color LineFXS
		{
			get
			{
				return c_LineFXS;
			}
			set
			{
				c_LineFXS=value;
			}
		}
		public Color LineLogic
		{
			get
			{
				return c_LineLogic;
			}
			set
			{
				c_LineLogic=value;
			}
		}
		public Color LineUSB
		{
			get
			{
				return c_LineUSB;
			}
			set
			{
				c_LineUSB=value;
			}
		}
		public Color LineVirtual
		{
			get
			{
				return c_LineVirtual;
			}
			set
			{
				c_LineVirtual=value;
			}
		}
		#endregion Colors
		
		#region Brushes and Pens
		/// <summary>
		/// GDI resources owned by the control. Dispose releases them through DisposeGDIObjects.
		/// </summary>
		private bool m_ApiRevers=false;
		private Bitmap bmp;
		private Bitmap bmpT;
		private Image TextureSelection;

		private Brush BackBrush;
		private Brush BackTextBrush;
		private Brush SignBackBrush;
		private Brush m_TitleFntBrush;
		private Brush m_LineSignFntBrush;

		private System.Drawing.Drawing2D.LinearGradientBrush BrushBackObjectServer;
		private System.Drawing.Drawing2D.LinearGradientBrush BrushBackObjectComputer;
		private System.Drawing.Drawing2D.LinearGradientBrush BrushBackObjectAnalogPhone;
		private System.Drawing.Drawing2D.LinearGradientBrush BrushBackObjectUSBPhone;
		private System.Drawing.Drawing2D.LinearGradientBrush BrushBackObjectIPPhone;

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

		private Font m_TitleFnt;
		private Font m_LineSignFnt;
		private StringFormat SFormat;
		private System.Drawing.Imaging.PixelFormat pf;

		/// <summary>
		/// Falls back to the control's own Font when no title font is set. Setting null brings the
		/// fallback back.
		/// </summary>
		public Font TitleFont
		{
			get
			{
				if(m_TitleFnt!=null)
					return m_TitleFnt;
				return this.Font;
			}
			set
			{
				m_TitleFnt=value;
			}
		}
		/// <summary>
		/// Uses the same fallback as TitleFont: it returns the control's Font while m_LineSignFnt
		/// is null.
		/// </summary>
		public Font LineSignFont
		{
			get
			{
				if(m_LineSignFnt!=null)
					return m_LineSignFnt;
				return this.Font;
			}
			set
			{
				m_LineSignFnt=value;
			}
		}
		#endregion Brushes and Pens
		private CWPScript m_Script;
		public CWPScript Script
		{
			get
			{
				return m_Script;
			}
			// The order matters. The script is stored first, so UpdateLevelsOnLoad and the redraw
			// see the new one. ModifiedFlag is cleared, so a freshly assigned script counts as
			// unmodified. Setting null runs the same steps.
			set
			{
				m_Script=value;

				ModifiedFlag=false;
				UpdateLevelsOnLoad();
				// The redraw is skipped while the control is hidden or pBox is 32 pixels or less
				// in either dimension. For example, a 32x500 box is not redrawn.
				if(Visible && pBox.Width>32 && pBox.Height>32)
					RedrawFullSelf();
			}
		}

		private int m_CurrentLevel=0;
		public int CurrentLevel
		{
			get
			{
				return m_CurrentLevel;
			}
			set
			{
				// RefreshLevel and RedrawFullSelf run even when the value is unchanged. Only the
				// scroll reset depends on a real change, for example going from level 0 to 1.
				int old=m_CurrentLevel;
				m_CurrentLevel=value;
				RefreshLevel();
				if(old!=value)
				{
					// The scrollbars and offsets go back to the origin before RedrawFullSelf, so
					// the new level is drawn from its top-left corner.
					ScrollH.Value=0;
					ScrollV.Value=0;
					offsX=0;
					offsY=0;
					ScrollH.Refresh();
					ScrollV.Refresh();
				}
				RedrawFullSelf();
			}
		}

		/// <summary>
		/// Objects and lines belonging to the current level.
		/// </summary>
		private ArrayList m_LevelObjectList;
		private ArrayList m_LevelLineList;

		private string m_ActiveUserName;
		public string ActiveUserName
		{
			get
			{
				return m_ActiveUserName;
			}
			set
			{
				m_ActiveUserName=value;
			}
		}

		/// <summary>
		/// Created when the control is constructed, through the field initializer.
		/// </summary>
		private SchemeForm SchemeF=new SchemeForm();
		private System.Threading.Thread UpdateScreenThread;

		private bool m_ModifiedFlag;
		/// <summary>
		/// A plain flag. The Script setter clears it.
		/// </summary>
		public bool ModifiedFlag
		{
			get
			{
				return m_ModifiedFlag;
			}
			set
			{
				m_ModifiedFlag=value;
			}
		}

		private bool m_Editor=false;

		/// <summary>
		/// The transfer target line that is currently selected, starting as null.
		/// </summary>
		private lanvaria.Objects.CLines4 TransferSelected=null;

		private ArrayList RelationTypesAllowed=new ArrayList();

		/// <summary>
		/// Position-attach settings, defaulting to off with a depth of 0.
		/// </summary>
		private bool m_AttachMovingPosition=false;
		public bool AttachMovingPosition
		{
			get
			{
				return m_AttachMovingPosition;
			}
			set
			{
				m_AttachMovingPosition=value;
			}
		}
		private int m_AttachDepth=0;
		public int AttachDepth
		{
			get
			{
				return m_AttachDepth;
			}
			set
			{
				m_AttachDepth=value;
			}
		}

		private int m_ArrangeCreatingCell=0;
		public int ArrangeCreatingCell
		{
			get
			{
				return m_ArrangeCreatingCell;
			}
			set
			{
				m_ArrangeCreatingCell=value;
			}
		}

		/// <summary>
		/// Temporary point lists and start points used while creating or moving lines and objects.
		/// </summary>
		private ArrayList m_TransferResultLine;
		private ArrayList m_CreatingPoints;
		private ArrayList m_CreatingLineDrawn;
		private Point m_MovingStartPoint;
		private System.Drawing.Point m_MovingMouseStartPoint;

		/// <summary>
		/// Records whether the GDI objects above have been created.
		/// </summary>
		private bool m_GDIcreated=false;
		#endregion members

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

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region construct/dispose
		/// <summary>
		/// Managed resources are released only when disposing is true. The finalizer path touches
		/// none of them and goes straight to the base.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
				DisposeGDIObjects();
				// m_Script can still be null if Script was never assigned or was set to null.
				// Afterwards it is cleared, so Script returns null once the control is disposed.
				if(m_Script!=null)
					m_Script.Dispose();
				m_Script=null;
			}
			// The base Dispose runs last, after this control's own resources are released.
			base.Dispose( disposing );
		}
		#endregion construct/dispose
	}
}
