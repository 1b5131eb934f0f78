using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>
	/// The core of the script editor's surface: its fields, its constructor and controls, its
	/// drawing settings (IRedactorProperties), the objects it creates and the transfer lines it
	/// builds between them. The painting, the mouse, the keys and the file work are in the other
	/// ScriptRedactor files.
	/// </summary>
	public partial class ScriptRedactor : UserControl, IRedactorProperties, IClientKeyDown, IgalriTraKeyUp
	{
		#region IRedactorProperties

		private Color c_Back = Color.White;
		private Color c_ObjectBorder = Color.FromArgb(140, 138, 94);
		private Color c_LineSign = Color.Gray;
		private Color c_LineSignBack = Color.White;
		private Color c_LineSignBorder = Color.Gray;
		private Color c_TitleFont = Color.Black;
		private Color c_LineSignFont = Color.Black;
		private Color c_SelectedObjectBorder = Color.FromArgb(72, 93, 110);
		private Color c_SelectionDashedRect = Color.Gray;
		private Color c_MovingObjectBorder = Color.DodgerBlue;
		private Color c_MovingTransferYes = Color.ForestGreen;
		private Color c_MovingTransferNo = Color.IndianRed;
		private Color c_MovingTransferDef = Color.DodgerBlue;
		private Color c_LineDefault = Color.Gray;
		private Color c_LineTrue = Color.Gray;
		private Color c_LineFalse = Color.Gray;
		private Color c_LineNormal = Color.Gray;
		private Color c_LineMenu = Color.Gray;
		private Color c_BackObj1 = Color.White;
		private Color c_BackObj2 = Color.FromArgb(246, 246, 232);
		private Color c_UnderText;
		// The largest size of the overview window (SchemeForm).
		private int m_SchemaMaxWidth = 600;
		private int m_SchemaMaxHeight = 400;
		private int m_MaxTitleWidth = 120;
		private int m_ObjectSizeX = 32;
		private int m_ObjectSizeY = 32;
		private Font m_TitleFnt;
		private Font m_LineSignFnt;
		private ETransferLineType m_DefaultLineType = ETransferLineType.Line;

		public Color ColorBack { get { return c_Back; } set { c_Back = value; UpdateGDI(); } }
		public Color ColorObjectBorder { get { return c_ObjectBorder; } set { c_ObjectBorder = value; UpdateGDI(); } }
		public Color ColorLineSign { get { return c_LineSign; } set { c_LineSign = value; c_LineSignBorder = value; UpdateGDI(); } }
		public Color ColorLineSignBack { get { return c_LineSignBack; } set { c_LineSignBack = value; UpdateGDI(); } }
		public Color ColorTitleFont { get { return c_TitleFont; } set { c_TitleFont = value; UpdateGDI(); } }
		public Color ColorLineSignFont { get { return c_LineSignFont; } set { c_LineSignFont = value; UpdateGDI(); } }
		public Color ColorSelectedObjectBorder { get { return c_SelectedObjectBorder; } set { c_SelectedObjectBorder = value; UpdateGDI(); } }
		public Color ColorSelectionDashedRect { get { return c_SelectionDashedRect; } set { c_SelectionDashedRect = value; } }
		public Color ColorMovingObjectBorder { get { return c_MovingObjectBorder; } set { c_MovingObjectBorder = value; } }
		public Color ColorMovingTransferYes { get { return c_MovingTransferYes; } set { c_MovingTransferYes = value; } }
		public Color ColorMovingTransferNo { get { return c_MovingTransferNo; } set { c_MovingTransferNo = value; } }
		/// <summary>The colour of a transfer line being drawn over no object.</summary>
		public Color ColorMovingTransferDef { get { return c_MovingTransferDef; } set { c_MovingTransferDef = value; } }
		public Color ColorLineDefault { get { return c_LineDefault; } set { c_LineDefault = value; UpdateGDI(); } }
		public Color ColorLineTrue { get { return c_LineTrue; } set { c_LineTrue = value; UpdateGDI(); } }
		public Color ColorLineFalse { get { return c_LineFalse; } set { c_LineFalse = value; UpdateGDI(); } }
		public Color ColorLineNormal { get { return c_LineNormal; } set { c_LineNormal = value; UpdateGDI(); } }
		public Color ColorLineMenu { get { return c_LineMenu; } set { c_LineMenu = value; UpdateGDI(); } }
		public Color ColorBackObjGrad1 { get { return c_BackObj1; } set { c_BackObj1 = value; UpdateGDI(); } }
		public Color ColorBackObjGrad2 { get { return c_BackObj2; } set { c_BackObj2 = value; UpdateGDI(); } }
		public int SchemaMaxWidth { get { return m_SchemaMaxWidth; } set { m_SchemaMaxWidth = value; } }
		public int SchemaMaxHeight { get { return m_SchemaMaxHeight; } set { m_SchemaMaxHeight = value; } }
		public int MaxTitleWidth { get { return m_MaxTitleWidth; } set { m_MaxTitleWidth = value; } }
		public int ObjectSizeX { get { return m_ObjectSizeX; } set { m_ObjectSizeX = value; UpdateGDI(); } }
		public int ObjectSizeY { get { return m_ObjectSizeY; } set { m_ObjectSizeY = value; UpdateGDI(); } }
		public Font TitleFont { get { return m_TitleFnt; } set { m_TitleFnt = value; } }
		public Font LineSignFont { get { return m_LineSignFnt; } set { m_LineSignFnt = value; } }
		public ETransferLineType DefaultLineType { get { return m_DefaultLineType; } set { m_DefaultLineType = value; } }

		#endregion

		#region Fields

		private string m_LangPref = "cli.modules.admin.scripts.";
		private EColorGroup m_ColorGroup;
		private CScriptHandle m_ScriptH = new lanvaria.Service.ScriptLogicSpace.Talk.CTalkScript();
		private EScriptType m_ScriptType = EScriptType.Talk;
		/// <summary>Whether the scheme is edited (the redactor stands in an editor) or only viewed.</summary>
		private bool m_Editor;
		private bool m_ApiRevers;
		private bool m_Modified;

		// The scheme: its extent, the view's offset into it, the scroll steps.
		private Rectangle m_FieldRect;
		private Rectangle m_WindowRect;
		private int offsX, offsY;
		private int RealMinX, RealMinY, RealMaxX, RealMaxY;
		private int MaxX = 2000, MaxY = 2000;
		private int m_ScrollPixel = 1;
		private int m_ScrollAdd = 200;
		private int m_ScrollSmall = 20;
		private int m_ShouldOffsetX, m_ShouldOffsetY;

		// Selection, moving, transfers and frames.
		private ArrayList SelectedObjects = new ArrayList();
		private Hashtable ObjectLineHash = new Hashtable();
		private Point StartSelection, EndSelection, pt_TempStartSelection, pt_TempEndSelection;
		private Point m_MovingMouseStartPoint, m_MovingStartPoint;
		private Hashtable m_MovingOrigins = new Hashtable();
		private bool m_IsSelecting, m_IsMoving, m_WasMoved, m_IsCopying;
		private bool m_IsTransferLeft, m_IsTransferRight;
		private int m_TransferIdx = -1;
		private ArrayList m_TransferingObjects = new ArrayList();
		private CObject m_ObjTransferTo;
		private bool m_IsCreatingRegion, m_IsResizing, m_CanResize;
		private bool m_SelectionFrameDrawn, m_MovingFrameDrawn, m_TransferDrawn, m_TransferSelectedDrawn;
		private bool m_RegionFrameDrawn, m_RegionResizingFrameDrawn;
		private bool m_IsSmartInvalidating;
		private bool MBLeft, MBRight;
		private bool KeyInt0, KeyInt1, KeyInt2, KeyInt3, KeyInt4, KeyInt5, KeyInt6, KeyInt7, KeyInt8, KeyInt9;
		private int PopupMouseX = -1, PopupMouseY = -1;
		private bool CutEn, CopyEn, PasteEn;
		/// <summary>Whether objects snap to a 10-pixel grid when they are drawn.</summary>
		private bool ArrangeIcons;
		/// <summary>Up to how many selected objects a change is drawn object by object (more: the whole scheme).</summary>
		private int MaxElementCountSelfDrawnSelected = 20;

		// The copy buffers (the parent's, shared by its redactors) and the undo states.
		private ArrayList Buffer = new ArrayList();
		private ArrayList Buffer2 = new ArrayList();
		private ArrayList BufferLine = new ArrayList();
		private CBufferOffset BufferOffset = new CBufferOffset();
		private ArrayList BufferForMouseCopying = new ArrayList(50);
		private ArrayList m_UndoStates = new ArrayList();
		private Guid m_IdNotifySave = Guid.Empty;

		// Drawing.
		private Bitmap m_BackBmp;
		private PixelFormat pf = PixelFormat.Format32bppRgb;
		private Brush BackBrush, BackTextBrush, SignBackBrush, m_TitleFntBrush, m_LineSignFntBrush;
		private System.Drawing.Drawing2D.LinearGradientBrush BackObjectBrush;
		private TextureBrush TextureSelection;
		private Pen LineDefaultPen, LineTruePen, LineFalsePen, LineNormalPen, LineMenuPen, BorderPen, LineSignBorderPen, SelectedPen, TempPen;
		private StringFormat SFormat;
		private Hashtable m_BackObjectBrushes = new Hashtable();

		// Controls.
		private PictureBox pBox;
		private HScrollBar ScrollH;
		private VScrollBar ScrollV;
		private PictureBox SchemeBox;
		private SchemeForm SchemeF;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem menuCut, menuCopy, menuPaste, menuDel, menuUndo, menuSaveImage, menuPlay, menuPlayLine;

		#endregion

		#region Events

		/// <summary>An object was clicked.</summary>
		public event ClickedObject_handler ClickedObject;
		/// <summary>An object was double-clicked.</summary>
		public event DblClickedObject_handler DblClickedObject;
		/// <summary>The selection changed to one object (or none).</summary>
		public event ChangeSelection_handler ChangeSelectionEvent;
		/// <summary>The name the reports' views subscribe to the selection's change under.</summary>
		public event ChangeSelection_handler OnChangeSelection { add { ChangeSelectionEvent += value; } remove { ChangeSelectionEvent -= value; } }
		/// <summary>The selection changed.</summary>
		public event ChangeSelectionArray_handler ChangeSelectionEventArray;
		/// <summary>The selection is to be shown again though it did not change (a transfer was drawn).</summary>
		public event ChangeSelectionArray_handler ChangeSelectionEventArrayForce;

		#endregion

		public ScriptRedactor(EColorGroup cg)
		{
			m_ColorGroup = cg;
			InitializeComponent();
			m_TitleFnt = CGraphic.GetFont(8);
			m_LineSignFnt = CGraphic.GetFont(7);
			m_FieldRect = new Rectangle(0, 0, MaxX, MaxY);
			UpdateGDI();
		}

		private void InitializeComponent()
		{
			pBox = new PictureBox();
			ScrollH = new HScrollBar();
			ScrollV = new VScrollBar();
			SchemeBox = new PictureBox();
			SchemeF = new SchemeForm();
			contextMenu = new ContextMenuStrip();
			menuCut = new ToolStripMenuItem(Lang.Get(m_LangPref + "menu.cut", "Вырезать"));
			menuCopy = new ToolStripMenuItem(Lang.Get(m_LangPref + "menu.copy", "Копировать"));
			menuPaste = new ToolStripMenuItem(Lang.Get(m_LangPref + "menu.paste", "Вставить"));
			menuDel = new ToolStripMenuItem(Lang.Get(m_LangPref + "menu.delete", "Удалить"));
			menuUndo = new ToolStripMenuItem(Lang.Get(m_LangPref + "menu.undo", "Отменить"));
			menuSaveImage = new ToolStripMenuItem(Lang.Get(m_LangPref + "menu.saveimage", "Сохранить как изображение..."));
			menuPlay = new ToolStripMenuItem(Lang.Get(m_LangPref + "menu.play", "Прослушать файл"));
			menuPlayLine = new ToolStripMenuItem(Lang.Get(m_LangPref + "menu.playline", "Прослушать в линию"));
			menuCut.Click += new EventHandler(menuCut_Click);
			menuCopy.Click += new EventHandler(menuCopy_Click);
			menuPaste.Click += new EventHandler(menuPaste_Click);
			menuDel.Click += new EventHandler(menuDel_Click);
			menuUndo.Click += new EventHandler(menuUndo_Click);
			menuSaveImage.Click += new EventHandler(menuSaveImage_Click);
			menuPlay.Click += new EventHandler(menuPlay_Click);
			menuPlayLine.Click += new EventHandler(menuPlay_Click);
			contextMenu.Items.AddRange(new ToolStripItem[] { menuCut, menuCopy, menuPaste, menuDel, new ToolStripSeparator(), menuUndo, menuSaveImage, menuPlay, menuPlayLine });

			SuspendLayout();
			ScrollH.Dock = DockStyle.Bottom;
			ScrollH.Scroll += new ScrollEventHandler(ScrollH_Scroll);
			ScrollV.Dock = DockStyle.Right;
			ScrollV.Scroll += new ScrollEventHandler(ScrollV_Scroll);
			SchemeBox.Size = new Size(ScrollV.Width, ScrollH.Height);
			SchemeBox.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			SchemeBox.Cursor = Cursors.Hand;
			SchemeBox.Paint += new PaintEventHandler(SchemeBox_Paint);
			SchemeBox.MouseDown += new MouseEventHandler(SchemeBox_MouseDown);
			SchemeBox.MouseUp += new MouseEventHandler(SchemeBox_MouseUp);
			pBox.Dock = DockStyle.Fill;
			pBox.BackColor = Color.White;
			pBox.Paint += new PaintEventHandler(pBox_Paint);
			pBox.Resize += new EventHandler(pBox_Resize);
			pBox.MouseDown += new MouseEventHandler(pBox_MouseDown);
			pBox.MouseMove += new MouseEventHandler(pBox_MouseMove);
			pBox.MouseUp += new MouseEventHandler(pBox_MouseUp);
			pBox.MouseWheel += new MouseEventHandler(ScriptRedactor_MouseWheel);
			Controls.Add(pBox);
			Controls.Add(ScrollV);
			Controls.Add(ScrollH);
			Controls.Add(SchemeBox);
			SchemeBox.BringToFront();
			Name = "ScriptRedactor";
			Size = new Size(400, 300);
			Load += new EventHandler(RedactorControl_Load);
			KeyDown += new KeyEventHandler(RedactorControl_KeyDown);
			KeyUp += new KeyEventHandler(RedactorControl_KeyUp);
			Resize += delegate { SchemeBox.Location = new Point(ClientSize.Width - SchemeBox.Width, ClientSize.Height - SchemeBox.Height); };
			ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeGDIObjects();
				if (SchemeF != null) SchemeF.Dispose();
				if (contextMenu != null) contextMenu.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Properties

		/// <summary>The script shown (the reports' read-only views start with none).</summary>
		public CScriptHandle ScriptH { get { return m_ScriptH; } set { m_ScriptH = value; } }

		/// <summary>Who edits the script (the reports' views name a default user).</summary>
		public string ActiveUserName { get; set; } = "";

		/// <summary>The scroll bars' unit in pixels, the step of a scroll at the edge, a small step.</summary>
		public int ScrollPixel { get { return m_ScrollPixel; } set { m_ScrollPixel = value; } }
		public int ScrollAdd { get { return m_ScrollAdd; } set { m_ScrollAdd = value; } }
		public int ScrollSmall { get { return m_ScrollSmall; } set { m_ScrollSmall = value; } }

		/// <summary>The kind of the script shown.</summary>
		public EScriptType ScriptType { get { return m_ScriptType; } set { m_ScriptType = value; } }

		public EScriptType CurrentScriptType { get { return m_ScriptType; } }

		/// <summary>Whether the script was changed since it was opened or saved.</summary>
		public bool Modified { get { return m_Modified; } set { m_Modified = value; } }

		public bool ModifiedFlag
		{
			get { return m_Modified; }
			set { m_Modified = value; }
		}

		private int SelCount { get { return SelectedObjects.Count; } }

		/// <summary>Whether objects are being moved, selected or joined by a transfer just now.</summary>
		public bool IsBusy { get { return m_IsMoving || m_IsSelecting || m_IsTransferLeft || m_IsTransferRight || m_IsCreatingRegion || m_IsResizing; } }

		#endregion

		/// <summary>Makes the redactor edit a new empty script of a kind.</summary>
		public void InitScript(EScriptType type)
		{
			if (m_ScriptH != null) m_ScriptH.Dispose();
			switch (type)
			{
				case EScriptType.IVR: m_ScriptH = new lanvaria.Service.ScriptLogicSpace.IVR.CIVRScript(); break;
				case EScriptType.SVC: m_ScriptH = new lanvaria.Service.ScriptLogicSpace.SVC.CSVCScript(); break;
				default: m_ScriptH = new lanvaria.Service.ScriptLogicSpace.Talk.CTalkScript(); break;
			}
			m_ScriptType = type;
			m_UndoStates.Clear();
			InitProperties(type);
			ClearTemp();
			m_Modified = false;
			RedrawWindowSelf();
		}

		#region Icons, GDI and flags

		/// <summary>The icon of an object kind (the client's resources: REDACTOR_&lt;kind&gt;).</summary>
		public static Bitmap GetIconByType(EObjectH type)
		{
			return XmlResource.GetImageByName("REDACTOR_" + ((int)type).ToString());
		}

		/// <summary>Makes the brushes, pens and fonts again for the current colours and size.</summary>
		private void UpdateGDI()
		{
			if (pBox == null) return;
			DisposeGDIObjects();
			m_BackObjectBrushes.Clear();
			CreateGDIObjects();
		}

		private void ResetFlags()
		{
			m_IsSelecting = false;
			m_IsMoving = false;
			m_WasMoved = false;
			m_IsCopying = false;
			m_IsTransferLeft = false;
			m_IsTransferRight = false;
			m_TransferIdx = -1;
			m_TransferingObjects.Clear();
			m_ObjTransferTo = null;
			m_IsCreatingRegion = false;
			m_IsResizing = false;
			m_CanResize = false;
			m_MovingOrigins.Clear();
		}

		private void ClearDigitalKeys()
		{
			KeyInt0 = KeyInt1 = KeyInt2 = KeyInt3 = KeyInt4 = KeyInt5 = KeyInt6 = KeyInt7 = KeyInt8 = KeyInt9 = false;
		}

		/// <summary>Stops what the mouse is doing (moving, selecting, drawing a transfer or a frame); false when it does nothing.</summary>
		private bool CancelOperation()
		{
			if (!IsBusy) return false;
			if (m_IsMoving && m_WasMoved)
			{
				foreach (DictionaryEntry de in m_MovingOrigins)
				{
					CObject o = (CObject)de.Key;
					Point p = (Point)de.Value;
					o.Left = p.X;
					o.Top = p.Y;
				}
				UpdateTransferLines();
			}
			ResetFlags();
			MBLeft = MBRight = false;
			ClearSelectionFrame();
			ClearTransfer();
			ClearTransferSelected();
			ClearMovingFrame();
			ClearRegionFrame();
			ClearRegionResizingFrame();
			Cursor.Clip = CGraphic.ScreenBounds;
			RedrawWindowSelf();
			return true;
		}

		#endregion

		#region Selecting, moving, scrolling

		/// <summary>
		/// A press of the mouse on the scheme: on an object it is selected (Shift adds it) and
		/// moving starts; on an empty place the selection frame starts. Gives the object pressed.
		/// </summary>
		private CObject MouseSingleSelection(object sender, MouseEventArgs e)
		{
			bool shift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
			Point p = new Point(e.X + offsX, e.Y + offsY);
			pt_TempStartSelection = p;
			pt_TempEndSelection = p;
			bool inselection = false, onobject = false;
			CObject o = ClickedOnObject(ref inselection, ref onobject);
			if (o != null)
			{
				if (!inselection)
				{
					if (!shift) UnselectObjects(false);
					o.Selected = true;
					o.PrevSelected = true;
					if (!SelectedObjects.Contains(o)) SelectedObjects.Add(o);
				}
				else if (shift)
				{
					o.Selected = false;
					o.PrevSelected = false;
					SelectedObjects.Remove(o);
				}
				m_IsMoving = m_Editor;
				m_WasMoved = false;
				m_MovingMouseStartPoint = p;
				m_MovingStartPoint = new Point(o.Left, o.Top);
				m_MovingOrigins.Clear();
				foreach (CObject so in SelectedObjects)
					m_MovingOrigins[so] = new Point(so.Left, so.Top);
				RedrawWindowSelf();
				return o;
			}
			if (!shift) UnselectObjects(false);
			m_IsSelecting = m_Editor;
			StartSelection = p;
			EndSelection = p;
			RedrawWindowSelf();
			return null;
		}

		/// <summary>Moves the selected objects by the mouse's way since moving started (final: the move is done).</summary>
		private void MoveSelectedObjects(bool final)
		{
			int dx = pt_TempStartSelection.X - m_MovingMouseStartPoint.X;
			int dy = pt_TempStartSelection.Y - m_MovingMouseStartPoint.Y;
			if (!m_WasMoved && (dx != 0 || dy != 0)) SaveUndoState();
			if (dx != 0 || dy != 0) m_WasMoved = true;
			foreach (CObject o in SelectedObjects)
			{
				if (!m_MovingOrigins.Contains(o)) m_MovingOrigins[o] = new Point(o.Left, o.Top);
				Point p0 = (Point)m_MovingOrigins[o];
				o.Left = Math.Max(m_FieldRect.Left, p0.X + dx);
				o.Top = Math.Max(m_FieldRect.Top, p0.Y + dy);
				if (ArrangeIcons && final)
				{
					o.Left = (int)Math.Round(o.Left / 10f) * 10;
					o.Top = (int)Math.Round(o.Top / 10f) * 10;
				}
			}
			UpdateTransferLines();
			if (final) m_MovingOrigins.Clear();
			RedrawWindowSelf();
		}

		/// <summary>Scrolls the view by dx, dy (while the mouse drags at the edge).</summary>
		private void MoveImage(int dx, int dy)
		{
			offsX = Math.Max(m_FieldRect.Left, offsX + dx);
			offsY = Math.Max(m_FieldRect.Top, offsY + dy);
			if (offsX + pBox.Width > m_FieldRect.Right || offsY + pBox.Height > m_FieldRect.Bottom)
				m_FieldRect = Rectangle.Union(m_FieldRect, new Rectangle(offsX, offsY, pBox.Width, pBox.Height));
			UpdateRedactorSizes();
			RedrawWindowSelf();
		}

		#endregion

		#region Objects and transfers

		/// <summary>Puts a new object of a kind at a point of the view; it becomes the selection.</summary>
		private CObject CreateNewObject(int type2, int x, int y)
		{
			CObject o = CScriptHandle.static_GetObjectByType(type2);
			if (o == null) return null;
			SaveUndoState();
			o.Id = GetEmptyId(type2 == (int)EObjectH.Start && FindObjectById(type2) == null ? type2 : 0);
			o.Name = GetName(type2, "");
			o.Width = m_ObjectSizeX;
			o.Height = m_ObjectSizeY;
			o.Left = Math.Max(0, x + offsX - m_ObjectSizeX / 2);
			o.Top = Math.Max(0, y + offsY - m_ObjectSizeY / 2);
			o.Layer = GetNextLayer();
			o.Selected = true;
			o.PrevSelected = true;
			m_ScriptH.ObjectList.Add(o);
			ModifiedFlag = true;
			RedrawWindowSelf();
			return o;
		}

		/// <summary>Puts a new comment frame (region) over the scheme.</summary>
		private CObject CreateNewRegion(int type2, int x, int y, int width, int height)
		{
			CObject o = CScriptHandle.static_GetObjectByType(type2);
			if (o == null) return null;
			SaveUndoState();
			o.Id = GetEmptyId(0);
			o.Name = GetName(type2, "");
			o.Left = x;
			o.Top = y;
			o.Width = width;
			o.Height = height;
			o.Layer = GetNextLayer();
			// Frames lie under the objects: they are drawn first.
			m_ScriptH.ObjectList.Insert(0, o);
			ModifiedFlag = true;
			RedrawWindowSelf();
			return o;
		}

		private CObject FindObjectById(int id)
		{
			foreach (CObject o in m_ScriptH.ObjectList)
				if (o.Id == id) return o;
			return null;
		}

		/// <summary>
		/// A copy of an object as a new object of the script (new id and name, the same values; the
		/// objects it goes on to are left to the caller); offset: put it 20 pixels aside.
		/// </summary>
		private CObject CopyObject(CObject src, bool offset)
		{
			CObject o = CopyObjectValues(src);
			o.Id = GetEmptyId(0);
			o.Name = GetName(o.Type2, src.Name);
			if (offset)
			{
				o.Left += 20;
				o.Top += 20;
			}
			o.Layer = GetNextLayer();
			m_ScriptH.ObjectList.Add(o);
			return o;
		}

		/// <summary>A new object of the same kind with the same place and values (objects it goes on to kept as they are).</summary>
		private static CObject CopyObjectValues(CObject src)
		{
			CObject o = CScriptHandle.static_GetObjectByType(src.Type2);
			o.Id = src.Id;
			o.Name = src.Name;
			o.Left = src.Left;
			o.Top = src.Top;
			o.Width = src.Width;
			o.Height = src.Height;
			foreach (System.Reflection.PropertyInfo pi in src.GetType().GetProperties())
			{
				if (pi.GetCustomAttributes(typeof(InspectorParams), true).Length == 0 || !pi.CanWrite) continue;
				object v = pi.GetValue(src, null);
				if (v is CObject || v == null || v is string || v.GetType().IsValueType)
					pi.SetValue(o, v, null);
				else if (v is CMenuPairArray)
				{
					CMenuPairArray a = new CMenuPairArray();
					foreach (CMenuPair mp in ((CMenuPairArray)v).Arr)
						a.Arr.Add(new CMenuPair(CArgument.GetAnotherExample(mp.Argument), mp.Object, mp.Index));
					pi.SetValue(o, a, null);
				}
				else if (v is lanvaria.Service.ScriptLogicSpace.Talk.CRadioPairArray)
				{
					lanvaria.Service.ScriptLogicSpace.Talk.CRadioPairArray a = new lanvaria.Service.ScriptLogicSpace.Talk.CRadioPairArray();
					foreach (lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair rp in ((lanvaria.Service.ScriptLogicSpace.Talk.CRadioPairArray)v).Arr)
						a.Arr.Add(new lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair(rp.RadioLabel, rp.RadioObject));
					pi.SetValue(o, a, null);
				}
				else
					pi.SetValue(o, v.GetAnotherExample(), null);
			}
			return o;
		}

		/// <summary>The properties of an object that hold the objects it goes on to, in their order.</summary>
		private static System.Collections.Generic.List<System.Reflection.PropertyInfo> GetTransferProperties(CObject obj)
		{
			System.Collections.Generic.List<System.Reflection.PropertyInfo> l = new System.Collections.Generic.List<System.Reflection.PropertyInfo>();
			foreach (System.Reflection.PropertyInfo pi in obj.GetType().GetProperties())
			{
				if (!ScriptClientApp.CanViewPropertyOnApp(pi, EClientApp.Redactor)) continue;
				object[] a = pi.GetCustomAttributes(typeof(InspectorParams), true);
				if (a.Length > 0 && ((InspectorParams)a[0]).FillEditType == EFillEditType.InspectorComboBoxTransfer)
					l.Add(pi);
			}
			// "Transfer" (the way on by default) first.
			l.Sort(delegate(System.Reflection.PropertyInfo a, System.Reflection.PropertyInfo b)
			{
				if (a.Name == b.Name) return 0;
				if (a.Name == "Transfer") return -1;
				if (b.Name == "Transfer") return 1;
				return 0;
			});
			return l;
		}

		/// <summary>The caption of a transfer of a sense out of an object of a kind.</summary>
		private string GetTransferTitle(ETransferLineSense sense, int type2)
		{
			switch (sense)
			{
				case ETransferLineSense.TransferTrue: return Lang.Get(m_LangPref + "transfers.true", "да");
				case ETransferLineSense.TransferFalse: return Lang.Get(m_LangPref + "transfers.false", "нет");
				case ETransferLineSense.TransferBusy: return Lang.Get(m_LangPref + "transfers.busy", "занято");
				case ETransferLineSense.TransferNotRespond: return Lang.Get(m_LangPref + "transfers.notrespond", "не отвечает");
				case ETransferLineSense.TransferTimeout: return Lang.Get(m_LangPref + "transfers.timeout", "тайм-аут");
				case ETransferLineSense.TransferError: return Lang.Get(m_LangPref + "transfers.error", "ошибка");
				case ETransferLineSense.TransferMaxCountExceed: return Lang.Get(m_LangPref + "transfers.maxcount", "превышено");
				case ETransferLineSense.TransferOutPeriod: return Lang.Get(m_LangPref + "transfers.outperiod", "вне периода");
				case ETransferLineSense.TransferOutTimeTable: return Lang.Get(m_LangPref + "transfers.outtimetable", "вне расписания");
				case ETransferLineSense.TransferTaskNotFound: return Lang.Get(m_LangPref + "transfers.tasknotfound", "нет задачи");
				case ETransferLineSense.TransferParameters: return Lang.Get(m_LangPref + "transfers.parameters", "параметры");
			}
			return "";
		}

		/// <summary>The sense and caption of the transfer a property of an object stands for.</summary>
		private void GetTransferTitle(System.Reflection.PropertyInfo prop, CObject obj, ref ETransferLineSense sense, ref string title)
		{
			if (obj == null) return;
			sense = Redactor.GetTransferSenseByName(prop.Name);
			title = GetTransferTitle(sense, obj.Type2);
		}

		/// <summary>Joins obj1 to obj2 by a transfer line of a sense standing for the property propname of obj1.</summary>
		public CTransferLine BuildTransferLine(CObject obj1, CObject obj2, ETransferLineSense sense, string title, string propname)
		{
			// A line of no sense is its property's, as the opening of the file finds it (else it is drawn twice).
			if (sense == ETransferLineSense.Unknown) sense = Redactor.GetTransferSenseByName(propname);
			CTransferLine line = new CTransferLine(obj1, obj2, sense, title, propname);
			line.Type = m_DefaultLineType;
			if (Parent is IRedactorChangeParent)
			{
				ETransferLineType t = (ETransferLineType)((IRedactorChangeParent)Parent).GetCurrentLineType();
				if (t == ETransferLineType.Line || t == ETransferLineType.Curved) line.Type = t;
			}
			MoveTransferLine(ref line);
			m_ScriptH.LineList.Add(line);
			AddLineToHash(line);
			return line;
		}

		private void AddLineToHash(CTransferLine line)
		{
			foreach (CObject o in new CObject[] { line.object1, line.object2 })
			{
				if (o == null) continue;
				ArrayList al = ObjectLineHash[o.Id] as ArrayList;
				if (al == null) ObjectLineHash[o.Id] = al = new ArrayList(50);
				if (!al.Contains(line)) al.Add(line);
			}
		}

		private void RemoveLine(CTransferLine line)
		{
			m_ScriptH.LineList.Remove(line);
			foreach (CObject o in new CObject[] { line.object1, line.object2 })
			{
				if (o == null) continue;
				ArrayList al = ObjectLineHash[o.Id] as ArrayList;
				if (al != null) al.Remove(line);
			}
		}

		private void RebuildLineHash()
		{
			ObjectLineHash.Clear();
			foreach (CTransferLine l in m_ScriptH.LineList) AddLineToHash(l);
		}

		/// <summary>The points of a transfer line: from the edge of its first object to the edge of its second.</summary>
		private void MoveTransferLine(ref CTransferLine line)
		{
			line.Points.Clear();
			if (line.object1 == null || line.object2 == null) return;
			Point c1 = new Point(line.object1.Left + line.object1.Width / 2, line.object1.Top + line.object1.Height / 2);
			Point c2 = new Point(line.object2.Left + line.object2.Width / 2, line.object2.Top + line.object2.Height / 2);
			Point p1 = EdgePoint(line.object1, c1, c2);
			Point p2 = EdgePoint(line.object2, c2, c1);
			line.Points.Add(p1);
			if (line.Type == ETransferLineType.Line && p1.X != p2.X && p1.Y != p2.Y)
			{
				// A broken line: along the longer way first, then across.
				if (Math.Abs(c2.X - c1.X) >= Math.Abs(c2.Y - c1.Y))
				{
					line.Points.Add(new Point((p1.X + p2.X) / 2, p1.Y));
					line.Points.Add(new Point((p1.X + p2.X) / 2, p2.Y));
				}
				else
				{
					line.Points.Add(new Point(p1.X, (p1.Y + p2.Y) / 2));
					line.Points.Add(new Point(p2.X, (p1.Y + p2.Y) / 2));
				}
			}
			else if (line.Type == ETransferLineType.Curved)
			{
				line.Points.Add(new Point((p1.X + p2.X) / 2 + (p2.Y - p1.Y) / 6, (p1.Y + p2.Y) / 2 - (p2.X - p1.X) / 6));
			}
			line.Points.Add(p2);
		}

		/// <summary>Where the way from the centre c of an object towards a point leaves the object's box.</summary>
		private static Point EdgePoint(CObject o, Point c, Point towards)
		{
			int dx = towards.X - c.X, dy = towards.Y - c.Y;
			if (dx == 0 && dy == 0) return c;
			double hw = o.Width / 2.0 + 2, hh = o.Height / 2.0 + 2;
			double k = Math.Min(dx == 0 ? double.MaxValue : hw / Math.Abs(dx), dy == 0 ? double.MaxValue : hh / Math.Abs(dy));
			return new Point(c.X + (int)(dx * k), c.Y + (int)(dy * k));
		}

		/// <summary>Moves the lines of the selected objects with them.</summary>
		private void UpdateTransferLines()
		{
			foreach (CTransferLine l in m_ScriptH.LineList)
			{
				if (SelectedObjects.Contains(l.object1) || SelectedObjects.Contains(l.object2))
				{
					CTransferLine line = l;
					MoveTransferLine(ref line);
				}
			}
		}

		/// <summary>Starts drawing a transfer from the selected objects (left: the default way; idx: the idx-th way).</summary>
		private void StartTransfer(bool left, int idx)
		{
			m_IsMoving = false;
			m_WasMoved = false;
			m_IsTransferLeft = left && idx <= 0;
			m_IsTransferRight = !left && idx <= 0;
			m_TransferIdx = idx;
			m_TransferingObjects.Clear();
			m_TransferingObjects.AddRange(SelectedObjects);
			m_ObjTransferTo = null;
			if (SelectedObjects.Count > 0)
			{
				CObject o = (CObject)SelectedObjects[0];
				StartSelection = new Point(o.Left + o.Width / 2, o.Top + o.Height / 2);
				EndSelection = StartSelection;
			}
		}

		/// <summary>
		/// Ends drawing a transfer: each object drawn from goes on to the object the mouse is over,
		/// by its default way (left button), its second way (right button) or its idx-th way (a
		/// digit key held); a menu gets a new choice with the next number.
		/// </summary>
		private void StopTransfer()
		{
			CObject to = m_ObjTransferTo;
			bool left = m_IsTransferLeft;
			int idx = m_TransferIdx;
			ClearTransfer();
			ClearTransferSelected();
			if (to != null)
			{
				SaveUndoState();
				foreach (CObject from in m_TransferingObjects)
				{
					if (from == to || from is CObjectH_Comment) continue;
					CObjectHMenu menu = from as CObjectHMenu;
					if (menu != null && (left || idx > 0))
					{
						CArgument arg = new CArgument();
						arg.Value = (idx > 0 ? idx % 10 : menu.Pairs.Arr.Count + 1).ToString();
						menu.Pairs.Arr.Add(new CMenuPair(arg, to as CObjectH, menu.Pairs.Arr.Count));
						BuildTransferLine(from, to, ETransferLineSense.MenuPair, arg.ToString(), "Pairs");
						continue;
					}
					System.Collections.Generic.List<System.Reflection.PropertyInfo> props = GetTransferProperties(from);
					if (props.Count == 0) continue;
					System.Reflection.PropertyInfo prop = props[0];
					if (idx > 0) prop = props[Math.Min(idx, props.Count) - 1];
					else if (!left && props.Count > 1) prop = props[1];
					// The way out replaces what it went on to before.
					ArrayList al = ObjectLineHash[from.Id] as ArrayList;
					if (al != null)
						foreach (CTransferLine l in (ArrayList)al.Clone())
							if (l.object1 == from && l.PropertyName == prop.Name) RemoveLine(l);
					prop.SetValue(from, to, null);
					ETransferLineSense sense = ETransferLineSense.Transfer;
					string title = "";
					GetTransferTitle(prop, from, ref sense, ref title);
					BuildTransferLine(from, to, sense, title, prop.Name);
				}
				ModifiedFlag = true;
			}
			ResetFlags();
			RedrawWindowSelf();
		}

		/// <summary>Clears every way out of other objects that goes to obj.</summary>
		private void ClearReferencesTo(CObject obj)
		{
			foreach (CObject o in m_ScriptH.ObjectList)
			{
				foreach (System.Reflection.PropertyInfo pi in GetTransferProperties(o))
					if (pi.GetValue(o, null) == obj) pi.SetValue(o, null, null);
				CObjectHMenu menu = o as CObjectHMenu;
				if (menu != null)
					for (int i = menu.Pairs.Arr.Count - 1; i >= 0; i--)
						if (((CMenuPair)menu.Pairs.Arr[i]).Object == obj) menu.Pairs.Arr.RemoveAt(i);
				CObjectHDlgRadio radio = o as CObjectHDlgRadio;
				if (radio != null)
					foreach (lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair rp in radio.RadioPairs.Arr)
						if (rp.RadioObject == obj) rp.RadioObject = null;
			}
		}

		/// <summary>Drops the lines of a menu object's choices (they are drawn again from its pairs).</summary>
		public CObject ClearTransferLinesForMenuObject(CObjectHMenu obj)
		{
			ArrayList al = ObjectLineHash[obj.Id] as ArrayList;
			if (al != null)
				foreach (CTransferLine l in (ArrayList)al.Clone())
					if (l.object1 == obj && l.Sense == ETransferLineSense.MenuPair) RemoveLine(l);
			foreach (CMenuPair mp in obj.Pairs.Arr)
				if (mp.Object != null)
					BuildTransferLine(obj, mp.Object, ETransferLineSense.MenuPair, mp.Argument == null ? "" : mp.Argument.ToString(), "Pairs");
			RedrawWindowSelf();
			return obj;
		}

		#endregion

		#region Copy, paste, delete, undo

		private void OperationCopyObject()
		{
			if (SelectedObjects.Count == 0) return;
			Buffer.Clear();
			BufferLine.Clear();
			// The first item says which kind of script the objects come from.
			Buffer.Add(m_ScriptType);
			int minx = int.MaxValue, miny = int.MaxValue;
			foreach (CObject o in SelectedObjects)
			{
				Buffer.Add(CopyObjectValues(o));
				minx = Math.Min(minx, o.Left);
				miny = Math.Min(miny, o.Top);
			}
			foreach (CTransferLine l in m_ScriptH.LineList)
				if (SelectedObjects.Contains(l.object1) && SelectedObjects.Contains(l.object2))
					BufferLine.Add(new object[] { l.object1.Id, l.object2.Id, l.Sense, l.Title, l.PropertyName });
			BufferOffset.X = minx;
			BufferOffset.Y = miny;
			menuPaste.Enabled = PasteEn = true;
			if (Parent is IRedactorChangeParent) ((IRedactorChangeParent)Parent).EnableButtons();
		}

		private void OperationCutObject()
		{
			OperationCopyObject();
			OperationDeleteObject();
		}

		/// <summary>Puts copies of the buffer's objects at the mouse (or 20 pixels aside from where they were), with their lines.</summary>
		private void OperationPasteObject()
		{
			if (!m_Editor || Buffer.Count < 2 || !(Buffer[0] is EScriptType) || (EScriptType)Buffer[0] != m_ScriptType) return;
			SaveUndoState();
			int dx = 20, dy = 20;
			if (PopupMouseX >= 0 && PopupMouseY >= 0)
			{
				dx = PopupMouseX + offsX - BufferOffset.X;
				dy = PopupMouseY + offsY - BufferOffset.Y;
			}
			UnselectObjects(false);
			Hashtable map = new Hashtable();
			for (int i = 1; i < Buffer.Count; i++)
			{
				CObject src = (CObject)Buffer[i];
				CObject o = CopyObject(src, false);
				o.Left = src.Left + dx;
				o.Top = src.Top + dy;
				o.Selected = o.PrevSelected = true;
				SelectedObjects.Add(o);
				map[src.Id] = o;
			}
			// The pasted objects go on to each other as the copied ones did; ways out to objects not copied are dropped.
			foreach (CObject o in SelectedObjects)
			{
				foreach (System.Reflection.PropertyInfo pi in GetTransferProperties(o))
				{
					CObject t = pi.GetValue(o, null) as CObject;
					if (t != null) pi.SetValue(o, map[t.Id] as CObject, null);
				}
				CObjectHMenu menu = o as CObjectHMenu;
				if (menu != null)
					foreach (CMenuPair mp in menu.Pairs.Arr)
						if (mp.Object != null) mp.Object = map[mp.Object.Id] as CObjectH;
			}
			foreach (object[] l in BufferLine)
			{
				CObject o1 = map[(int)l[0]] as CObject, o2 = map[(int)l[1]] as CObject;
				if (o1 != null && o2 != null) BuildTransferLine(o1, o2, (ETransferLineSense)l[2], (string)l[3], (string)l[4]);
			}
			ModifiedFlag = true;
			RedrawWindowSelf();
			MakeChangeSelectionArray(SelectedObjects);
		}

		private void OperationDeleteObject()
		{
			if (!m_Editor || SelectedObjects.Count == 0) return;
			SaveUndoState();
			foreach (CObject o in (ArrayList)SelectedObjects.Clone())
			{
				ArrayList al = ObjectLineHash[o.Id] as ArrayList;
				if (al != null)
					foreach (CTransferLine l in (ArrayList)al.Clone()) RemoveLine(l);
				ObjectLineHash.Remove(o.Id);
				m_ScriptH.ObjectList.Remove(o);
				ClearReferencesTo(o);
			}
			SelectedObjects.Clear();
			ModifiedFlag = true;
			RedrawWindowSelf();
			MakeChangeSelection(null);
		}

		/// <summary>Keeps the script as it is now, for an undo.</summary>
		private void SaveUndoState()
		{
			try
			{
				m_UndoStates.Add(m_ScriptH.GetJson(m_ScriptH.LastWriteUser));
				if (m_UndoStates.Count > 50) m_UndoStates.RemoveAt(0);
			}
			catch (Exception ex)
			{
				ClientStatic.Log("ScriptRedactor SaveUndoState", ex);
			}
		}

		/// <summary>Puts the script back as it was before the last change.</summary>
		private void OperationUndo()
		{
			if (!m_Editor || m_UndoStates.Count == 0) return;
			object state = m_UndoStates[m_UndoStates.Count - 1];
			m_UndoStates.RemoveAt(m_UndoStates.Count - 1);
			SelectedObjects.Clear();
			m_ScriptH.ParseJson(state);
			foreach (CObject o in m_ScriptH.ObjectList)
			{
				if (o.Type2 == (int)EObjectH.Comment || o.Type2 == (int)EObjectH.MSPlugin) continue;
				o.Width = m_ObjectSizeX;
				o.Height = m_ObjectSizeY;
			}
			RebuildLineHash();
			RebuildAllLines();
			ModifiedFlag = true;
			MakeChangeSelection(null);
		}

		#endregion
	}

	/// <summary>Lines drawn over the screen by inverting it (drawn again, they are gone).</summary>
	internal static class DrawReversible
	{
		public static void DrawLine(Point p1, Point p2, int width, Color color)
		{
			for (int i = 0; i < Math.Max(1, width); i++)
				ControlPaint.DrawReversibleLine(new Point(p1.X + i, p1.Y), new Point(p2.X + i, p2.Y), color);
		}
	}
}
