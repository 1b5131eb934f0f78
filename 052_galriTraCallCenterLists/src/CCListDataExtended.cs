/*
 * Lets a user define the columns of a call-center task list and view or edit its rows: an upper
 * grid edits CColumnProperty entries (name, data type, role, description) and a lower grid shows
 * the DataTable those entries describe. ClientShow runs RefreshData, which rebuilds the property
 * list from the table and from CTaskListInfo, while ClientHide and ApplyChanges write the
 * properties back into CTaskListInfo through FillColumns. Three structures must stay in step:
 * m_Columns (ordered, bound to gridColumns), m_ColumnsSyncronized (keyed by lowercased name) and
 * the table's DataColumns, and the add, rename, delete and import handlers each update all three.
 * Column editing, import and paste are offered only for local lists, and m_EditMode stops
 * RefreshData from reloading again until Save, Cancel or a new ListInfo.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Lists
{
	/// <summary>
	/// The host reaches this control through KeyDownFromMainForm, ClientShow, ClientHide and the
	/// ListInfo, ListDataTable and TotalRowCount properties; ListInfo and TotalRowCount must be set
	/// before ClientShow because RefreshData reads both and does nothing while ListInfo is null.
	/// </summary>
	public class CCListDataExtended : UserControl, IClientKeyDown, IClientControl
	{
		// Fields ...................................................................................
		private System.ComponentModel.Container components = null;
		
		// Controls ------------------------
		private lanvariaButtonBar buttonBar;
		private lanvariaLabel lblColProps;
		private lanvariaBevel lanvariaBevel1;

		private lanvariaButton btnAddColumn;
		private lanvariaButton btnRenameColumn;
		private lanvariaButton btnDeleteColumn;
		
		private lanvariaLabel lblData;
		private ContextMenu contextMenu;
		private MenuItem menuExport;
		private MenuItem menuImport;
		private MenuItem menuAbortSort;
		private MenuItem mniExportToExcel;
		private MenuItem mniExportToHtml;
		private MenuItem mniExportToText;
		private MenuItem mniDeleteAll;
		private MenuItem mniDeleteEmptyRows;

		private StandardGrid gridData;
		
		private const EColorGroup m_ColorGroup = EColorGroup.Green;
		/// <summary>
		/// Ordered column properties bound to gridColumns; after RefreshData, index n here matches
		/// table column n, with a generated Id column appended last when one is created.
		/// </summary>
		private ArrayList m_Columns = new ArrayList();
		/// <summary>
		/// The same CColumnProperty objects keyed by lowercased name, so FillColumns and
		/// ReCreateColumn find a DataColumn's property regardless of case; SortedList.Add throws on
		/// a duplicate key, which is why the add and rename handlers check names first.
		/// </summary>
		private SortedList m_ColumnsSyncronized = new SortedList();
		/// <summary>
		/// Snapshot of m_Columns taken at the end of RefreshData for local lists; ApplyChanges
		/// compares against it by reference to pick out columns added since.
		/// </summary>
		private ArrayList m_ListColumns = new ArrayList();
		private CTaskListInfo m_ListInfo = null;
		/// <summary>
		/// Set once RefreshData has loaded; while true, RefreshData only refreshes buttons and
		/// skips the reload, so unsaved edits survive a hide/show round. Cleared by Save, Cancel or
		/// assigning a different ListInfo.
		/// </summary>
		private bool m_EditMode = false;
		/// <summary>
		/// True for Local, LocalQuery and FullPathQuery lists and while ListInfo is null; it
		/// decides whether columns and rows are editable.
		/// </summary>
		private bool m_IsLocalList = true;
		/// <summary>
		/// Whether the table already had columns when RefreshData began; only then are property
		/// data types inferred from the DataColumn types.
		/// </summary>
		private bool m_bExistLocalTable = false;
		/// <summary>
		/// Rows shown in gridData; a table named "Table1" is emptied and refilled by RefreshData, a
		/// table with any other name is used as supplied.
		/// </summary>
		private DataTable table = new DataTable();
		private MenuItem mniDeleteRow;
		private MenuItem menuItem3;
		private Forms.EditColumnForm FormEdit;
		private EventHandler m_CancelClick = null;
		private EventHandler m_SaveClick = null;
		private lanvariaGridUI gridColumns;
		private ORepositoryItemTextBox txtEdit;
		private ORepositoryItemComboBox cbxTypData;
		private ORepositoryItemComboBox cbxType;
		private galriTra.Controls.OGrid2.CDataColumn colName;
		private galriTra.Controls.OGrid2.CDataColumn colTypData;
		private galriTra.Controls.OGrid2.CDataColumn colType;
		private galriTra.Controls.OGrid2.CDataColumn colDescr;

		/// <summary>
		/// Used only to build the record count shown in lblData.
		/// </summary>
		private int m_TotalRowCount = 0;
		
		/// <summary>
		/// Prefix for every Lang.Get key built from m_LangPref in this control.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.lists.";
		/// <summary>
		/// True while a gridColumns cell editor is open, so the first Escape closes the editor
		/// instead of reaching the button bar's Cancel.
		/// </summary>
		private bool m_ShownCellEditor = false;

		
		// Properties .................................................................................
		public CTaskListInfo ListInfo
		{
			get { return m_ListInfo; }
			// Assigning a different list drops edit mode so the next RefreshData reloads from
			// scratch; reassigning the same object keeps edit mode. The local flag is recomputed
			// on every assignment.
			set { if (m_ListInfo != value) {m_EditMode = false;} m_ListInfo = value; m_IsLocalList = true;
				if (m_ListInfo != null) { m_IsLocalList = (m_ListInfo.Type == ETaskListType.Local) || (m_ListInfo.Type == ETaskListType.LocalQuery) || (m_ListInfo.Type == ETaskListType.FullPathQuery); } }
		}

		public event System.EventHandler CancelClick { add {m_CancelClick +=value;} remove {m_CancelClick -= value;} }
		public event System.EventHandler SaveClick { add {m_SaveClick +=value;} remove {m_SaveClick -= value;} }

		public DataTable ListDataTable
		{
			// Non-local lists return null, so callers get the table only when its data is editable
			// here.
			get { return m_IsLocalList ? table : null; }
			set { table = value; }
		}

		public int TotalRowCount
		{
			// Negative counts are clamped to 0 before they reach the label text.
			set { m_TotalRowCount = Math.Max(0, value); }
		}

		public ArrayList Columns
		{
			get { return m_Columns; }
		}

		public lanvariaGridUI GrvColumns
		{
			get { return gridColumns; }
		}

		internal CColumnProperty GetCurrentColumnProperty()
		{
			// Returns null when no valid row is focused, e.g. on an empty property grid.
			int n = gridColumns.FocusedRowHandle;
			if (!gridColumns.IsValidRowHandle(n))
				return null;
			else
				return gridColumns.GetRow(n) as CColumnProperty;
		}


		/// <summary>
		/// Meaningful only after RefreshData has run for the current list.
		/// </summary>
		public bool ExistLocalTable		{ get { return m_bExistLocalTable; } }



		#region Конструкторы и деструкторы

		public CCListDataExtended()
		{
			// InitializeGridControl must run before SetLanguage, which overwrites the captions of
			// the columns created there.
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();
			
			string LabText;

			// Save (tag 1) appears only for users with the save right; Cancel (tag 2) is always
			// added. The tags are the cases handled in buttonBar_OnButtonPressed.
			if(ClientStatic.User.RightIsSet("CCLists_Save"))
			{
				LabText = Lang.Get("cli.buttons.save", "Сохранить");
				this.buttonBar.RightButtons.Add(new ButtonProperty(LabText, "F2", Keys.F2, 1));				
			}

			LabText = Lang.Get("cli.buttons.cancel", "Отмена");
			this.buttonBar.RightButtons.Add(new ButtonProperty(LabText, "Esc", Keys.Escape, 2));			
			
			// The same nInd index picks every button and bevel color from the ClientColors arrays,
			// replacing the colors set in InitializeComponent.
			int nInd = 1;
			this.buttonBar.ColorGroup = EColorGroup.Green;
			gridData.ColorGroup = EColorGroup.Green;
			gridColumns.ColorGroup = EColorGroup.Green;
			txtEdit.ColorGroup = EColorGroup.Green;
			cbxType.UseColorGroup = true;
			cbxType.ColorGroup = EColorGroup.Green;
			cbxTypData.UseColorGroup = true;
			cbxTypData.ColorGroup = EColorGroup.Green;
			
			this.btnRenameColumn.BackColor = ClientColors.c_ButtonBackColor[nInd];
			this.btnRenameColumn.BackColor2 = ClientColors.c_ButtonBackTopColor[nInd];
			this.btnRenameColumn.BackColor3 = ClientColors.c_ButtonBackTopDownColor[nInd];
			this.btnRenameColumn.BorderColor = ClientColors.c_ButtonBorderColor[nInd];

			this.btnAddColumn.BackColor = ClientColors.c_ButtonBackColor[nInd];
			this.btnAddColumn.BackColor2 = ClientColors.c_ButtonBackTopColor[nInd];
			this.btnAddColumn.BackColor3 = ClientColors.c_ButtonBackTopDownColor[nInd];
			this.btnAddColumn.BorderColor = ClientColors.c_ButtonBorderColor[nInd];

			this.btnDeleteColumn.BackColor = ClientColors.c_ButtonBackColor[nInd];
			this.btnDeleteColumn.BackColor2 = ClientColors.c_ButtonBackTopColor[nInd];
			this.btnDeleteColumn.BackColor3 = ClientColors.c_ButtonBackTopDownColor[nInd];
			this.btnDeleteColumn.BorderColor = ClientColors.c_ButtonBorderColor[nInd];

			this.lanvariaBevel1.LineColor = ClientColors.c_MainColor[nInd];

			// One edit dialog is created here and reused by both the add and rename handlers,
			// which reconfigure it before each ShowDialog.
			FormEdit = new Forms.EditColumnForm(EColorGroup.Green, this);

		}

		
		/// <summary>
		/// Creates the four property-grid columns, bound by FieldName to the CColumnProperty
		/// members Name, DataType, Type and Description; the captions set here are overwritten by
		/// SetLanguage.
		/// </summary>
		private void InitializeGridControl()
		{
			this.txtEdit = new ORepositoryItemTextBox();
			this.cbxTypData = new ORepositoryItemComboBox();
			this.cbxTypData.EditValueChanged += new EventHandler(cbxTypData_EditValueChanged);
			this.cbxType = new ORepositoryItemComboBox();

			colName				= new galriTra.Controls.OGrid2.CDataColumn();
			colName.Caption		= "#Столбец";	// "Столбец"
			colName.FieldName	= "Name";
			colName.Name		= "colName";
			colName.HighLighted = true;			
			
			colTypData			= new galriTra.Controls.OGrid2.CDataColumn();
			colTypData.Caption	= "#Тип данных";	// "Тип данных";
			colTypData.FieldName= "DataType";
			colTypData.Name		= "colTypData";
			colTypData.ColumnEdit = cbxTypData;
			colTypData.HideEditor = true;			
			
			colType				= new galriTra.Controls.OGrid2.CDataColumn();
			colType.Caption		= "#Назначение"; // "Назначение";
			colType.FieldName	= "Type";
			colType.Name		= "colType";			
			colType.ColumnEdit	= cbxType;
			colType.HideEditor	= true;			
			
			colDescr			= new galriTra.Controls.OGrid2.CDataColumn();
			colDescr.Caption	= "#Описание"; // "Описание";
			colDescr.FieldName	= "Description";
			colDescr.Name		= "colDescr";
			colDescr.ColumnEdit = txtEdit;
			
			// Таблица с полями выборки
			gridColumns.AllowSort = false;
			// Sorting is switched off after InitializeComponent turned it on; handlers below look
			// rows up by row handle, and one indexes m_Columns with the focused handle directly.
			gridColumns.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {colName, colTypData, colType, colDescr};

			gridColumns.TabIndex = 2;
			// ShowingEditor fills the combo box items for the focused cell, ShownEditor and
			// HiddenEditor track m_ShownCellEditor, and CellValueChanged applies role and data
			// type edits.
			gridColumns.ShownEditor += new EventHandler(gridColumns_ShownEditor);
			gridColumns.ShowingEditor += new CancelEventHandler(gridColumns_ShowingEditor);
			gridColumns.CellValueChanged += new galriTra.Controls.OGrid2.CellValueChangedEventHandler(gridColumns_CellValueChanged);
			gridColumns.HiddenEditor += new EventHandler(gridColumns_HiddenEditor);

			// таблица с данными
			gridData.TabIndex = 100;
		}
		
		
		/// <summary> Освободить все используемые ресурсы. </summary>
		protected override void Dispose( bool disposing )
		{
			// Only disposes the designer container; base.Dispose handles child controls.
			if (disposing && (components != null)) 
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		#endregion Конструкторы и деструкторы
		
		#region Windows Form Code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
			this.lblColProps = new galriTra.Controls.lanvariaLabel();
			this.btnRenameColumn = new galriTra.Controls.lanvariaButton();
			this.btnAddColumn = new galriTra.Controls.lanvariaButton();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.lblData = new galriTra.Controls.lanvariaLabel();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuExport = new System.Windows.Forms.MenuItem();
			this.menuImport = new System.Windows.Forms.MenuItem();
			this.menuAbortSort = new System.Windows.Forms.MenuItem();
			this.mniExportToExcel = new System.Windows.Forms.MenuItem();
			this.mniExportToHtml = new System.Windows.Forms.MenuItem();
			this.mniExportToText = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.mniDeleteRow = new System.Windows.Forms.MenuItem();
			this.mniDeleteEmptyRows = new System.Windows.Forms.MenuItem();
			this.mniDeleteAll = new System.Windows.Forms.MenuItem();
			this.btnDeleteColumn = new galriTra.Controls.lanvariaButton();
			this.gridData = new galriTra.Controls.StandardGrid();
			this.gridColumns = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// buttonBar
			// 
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Location = new System.Drawing.Point(0, 421);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(640, 59);
			this.buttonBar.TabIndex = 0;
			this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
			// 
			// lblColProps
			// 
			this.lblColProps.AutoSize = true;
			this.lblColProps.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblColProps.Location = new System.Drawing.Point(16, 16);
			this.lblColProps.Name = "lblColProps";
			this.lblColProps.Size = new System.Drawing.Size(116, 16);
			this.lblColProps.TabIndex = 1;
			this.lblColProps.Text = "#Свойства столбцов:";
			// 
			// btnRenameColumn
			// 
			this.btnRenameColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRenameColumn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
			this.btnRenameColumn.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
			this.btnRenameColumn.BackColor3 = System.Drawing.Color.White;
			this.btnRenameColumn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnRenameColumn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnRenameColumn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnRenameColumn.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
			this.btnRenameColumn.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.btnRenameColumn.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnRenameColumn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnRenameColumn.Image = null;
			this.btnRenameColumn.Location = new System.Drawing.Point(504, 64);
			this.btnRenameColumn.Name = "btnRenameColumn";
			this.btnRenameColumn.ShowFocusRect = true;
			this.btnRenameColumn.Size = new System.Drawing.Size(120, 24);
			this.btnRenameColumn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnRenameColumn.TabIndex = 12;
			this.btnRenameColumn.Text = "#Изменить столбец";
			this.btnRenameColumn.UseColorGroup = false;
			this.btnRenameColumn.Click += new System.EventHandler(this.btnRenameColumn_Click);
			// 
			// btnAddColumn
			// 
			this.btnAddColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddColumn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
			this.btnAddColumn.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
			this.btnAddColumn.BackColor3 = System.Drawing.Color.White;
			this.btnAddColumn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAddColumn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAddColumn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAddColumn.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
			this.btnAddColumn.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.btnAddColumn.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAddColumn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAddColumn.Image = null;
			this.btnAddColumn.Location = new System.Drawing.Point(504, 32);
			this.btnAddColumn.Name = "btnAddColumn";
			this.btnAddColumn.ShowFocusRect = true;
			this.btnAddColumn.Size = new System.Drawing.Size(120, 24);
			this.btnAddColumn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAddColumn.TabIndex = 13;
			this.btnAddColumn.Text = "#Добавить столбец";
			this.btnAddColumn.UseColorGroup = false;
			this.btnAddColumn.Click += new System.EventHandler(this.btnAddColumn_Click);
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Vertical;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 176);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(608, 8);
			this.lanvariaBevel1.TabIndex = 14;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// lblData
			// 
			this.lblData.AutoSize = true;
			this.lblData.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblData.Location = new System.Drawing.Point(16, 192);
			this.lblData.Name = "lblData";
			this.lblData.Size = new System.Drawing.Size(244, 16);
			this.lblData.TabIndex = 15;
			this.lblData.Text = "#Pезультат выборки по введенному запросу:";
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuExport,
																						this.menuImport,
																						this.menuItem3,
																						this.menuAbortSort,
																						this.mniDeleteRow,
																						this.mniDeleteEmptyRows,
																						this.mniDeleteAll});
			// 
			// menuExport
			// 
			this.menuExport.Index = 0;
			this.menuExport.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mniExportToExcel,
																					   this.mniExportToHtml,
																					   this.mniExportToText});
			this.menuExport.Text = "#Экспорт данных";
			// 
			// mniExportToExcel
			// 
			this.mniExportToExcel.Index = 0;
			this.mniExportToExcel.Text = "Microsoft Excel";
			this.mniExportToExcel.Click += new System.EventHandler(this.mniExportToExcel_Click);
			// 
			// mniExportToHtml
			// 
			this.mniExportToHtml.Index = 1;
			this.mniExportToHtml.Text = "Html";
			this.mniExportToHtml.Click += new System.EventHandler(this.mniExportToExcel_Click);
			// 
			// mniExportToText
			// 
			this.mniExportToText.Index = 2;
			this.mniExportToText.Text = "Text";
			this.mniExportToText.Click += new System.EventHandler(this.mniExportToExcel_Click);
			// 
			// menuImport
			// 
			this.menuImport.Index = 1;
			this.menuImport.Text = "#Импортировать из Excel";
			this.menuImport.Click += new System.EventHandler(this.menuImport_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "-";
			// 
			// menuAbortSort
			// 
			this.menuAbortSort.Index = 3;
			this.menuAbortSort.Text = "#Отменить сортировку";
			this.menuAbortSort.Click += new System.EventHandler(this.menuAbortSort_Click);
			// 
			// mniDeleteRow
			// 
			this.mniDeleteRow.Index = 4;
			this.mniDeleteRow.Text = "#Удалить строку";
			this.mniDeleteRow.Click += new System.EventHandler(this.mniDeleteRow_Click);
			// 
			// mniDeleteEmptyRows
			// 
			this.mniDeleteEmptyRows.Index = 5;
			this.mniDeleteEmptyRows.Text = "#Удалить пустые строки";
			this.mniDeleteEmptyRows.Click += new System.EventHandler(this.mniDeleteEmptyRows_Click);
			// 
			// mniDeleteAll
			// 
			this.mniDeleteAll.Index = 6;
			this.mniDeleteAll.Text = "#Удалить все";
			this.mniDeleteAll.Click += new System.EventHandler(this.mniDeleteAll_Click);
			// 
			// btnDeleteColumn
			// 
			this.btnDeleteColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDeleteColumn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
			this.btnDeleteColumn.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
			this.btnDeleteColumn.BackColor3 = System.Drawing.Color.White;
			this.btnDeleteColumn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDeleteColumn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDeleteColumn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDeleteColumn.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
			this.btnDeleteColumn.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.btnDeleteColumn.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDeleteColumn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDeleteColumn.Image = null;
			this.btnDeleteColumn.Location = new System.Drawing.Point(504, 96);
			this.btnDeleteColumn.Name = "btnDeleteColumn";
			this.btnDeleteColumn.ShowFocusRect = true;
			this.btnDeleteColumn.Size = new System.Drawing.Size(120, 24);
			this.btnDeleteColumn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDeleteColumn.TabIndex = 17;
			this.btnDeleteColumn.Text = "#Удалить столбец";
			this.btnDeleteColumn.UseColorGroup = false;
			this.btnDeleteColumn.Click += new System.EventHandler(this.btnDeleteColumn_Click);
			// 
			// gridData
			// 
			this.gridData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gridData.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.gridData.DataSource = null;
			this.gridData.FocusedRowHandle = -1;
			this.gridData.Location = new System.Drawing.Point(16, 208);
			this.gridData.Name = "gridData";
			this.gridData.ReadOnly = false;
			this.gridData.Size = new System.Drawing.Size(608, 200);
			this.gridData.TabIndex = 18;
			// 
			// gridColumns
			// 
			this.gridColumns.AllowColumnResize = true;
			this.gridColumns.AllowSort = true;
			this.gridColumns.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gridColumns.BackColor = System.Drawing.Color.White;
			this.gridColumns.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridColumns.BorderWidth = 1;
			this.gridColumns.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.gridColumns.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridColumns.DataSource = null;
			this.gridColumns.DrawLines = false;
			this.gridColumns.FocusedColumn = null;
			this.gridColumns.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridColumns.HeaderHeight = 22;
			this.gridColumns.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridColumns.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridColumns.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.gridColumns.LoadColumnWidthFromRegistry = true;
			this.gridColumns.Location = new System.Drawing.Point(16, 32);
			this.gridColumns.MultiSelect = false;
			this.gridColumns.Name = "gridColumns";
			this.gridColumns.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridColumns.Size = new System.Drawing.Size(480, 136);
			this.gridColumns.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridColumns.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridColumns.TabIndex = 23;
			this.gridColumns.TopPixel = 0;
			this.gridColumns.TopRowIndex = 0;
			// 
			// CCListDataExtended
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.gridColumns);
			this.Controls.Add(this.gridData);
			this.Controls.Add(this.btnDeleteColumn);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.btnAddColumn);
			this.Controls.Add(this.btnRenameColumn);
			this.Controls.Add(this.buttonBar);
			this.Controls.Add(this.lblColProps);
			this.Controls.Add(this.lblData);
			this.Name = "CCListDataExtended";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);

		}

		#endregion Windows Form Code


		// Methtods - support .........................................................................
		private void SetLanguage()
		{
			// Each Lang.Get takes a key under m_LangPref and a Russian fallback text used when no
			// translation exists.
			lblColProps.Text					= Lang.Get(m_LangPref + "label.columnproperties", "Свойства столбцов:");

			colName.Caption						= Lang.Get(m_LangPref + "table.column", "Столбец");
			colTypData.Caption					= Lang.Get(m_LangPref + "table.datatype", "Тип данных");
			colType.Caption						= Lang.Get(m_LangPref + "table.sensetype", "Назначение");
			colDescr.Caption					= Lang.Get(m_LangPref + "table.description", "Описание");

			btnRenameColumn.Text				= Lang.Get(m_LangPref + "commands.btnchangecol", "Изменить столбец");
			btnAddColumn.Text					= Lang.Get(m_LangPref + "commands.btnaddcol", "Добавить");
			btnDeleteColumn.Text				= Lang.Get(m_LangPref + "commands.btnremovecol", "Удалить");
			mniDeleteRow.Text					= Lang.Get(m_LangPref + "commands.btnremoverow", "Удалить строку");

			lblData.Text						= Lang.Get(m_LangPref + "label.resultsetexttable", "Результат выполнения запроса:");

			menuExport.Text						= Lang.Get(m_LangPref + "commands.export", "Экспорт данных");
			menuImport.Text						= Lang.Get(m_LangPref + "commands.import", "Импортировать из Excel");
			menuAbortSort.Text					= Lang.Get(m_LangPref + "commands.abortsort", "Отменить сортировку");

			mniDeleteAll.Text					= Lang.Get(m_LangPref + "commands.deleteall", "Удалить все");
			mniDeleteEmptyRows.Text				= Lang.Get(m_LangPref + "commands.deleteempty", "Удалить пустые строки");

			// These role strings are static on CColumnProperty, so setting them affects every
			// instance and supplies the item texts for the role combo built in
			// gridColumns_ShowingEditor.
			CColumnProperty.IdString			= Lang.Get(m_LangPref + "colsensetypes.id", "Идентификатор");
			CColumnProperty.PhoneString			= Lang.Get(m_LangPref + "colsensetypes.phone", "Телефон");
			CColumnProperty.NameString			= Lang.Get(m_LangPref + "colsensetypes.name", "Наименование");
			CColumnProperty.InfoString			= Lang.Get(m_LangPref + "colsensetypes.info", "Информационное поле");
		}


		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// The first Escape while a cell editor is open only clears the flag and is swallowed,
			// so the Escape-bound Cancel button does not fire; the next Escape reaches the button
			// bar.
			if ((e.KeyCode == Keys.Escape) && m_ShownCellEditor)
			{
				m_ShownCellEditor = false;
				return;
			}

			// KeyData must equal exactly Ctrl+V, so Ctrl+Shift+V falls through to the button bar.
			if (e.KeyData == (Keys.Control | Keys.V))	// Ctrl+V
			{
				PasteFromExcel();
			}
			else
			{
				buttonBar.KeyDownFromMainForm(e);
			}
		}


		// Methods ....................................................................................
		private void RefreshData()
		{
			// Rebuilds both grids for the current ListInfo: button and menu state first, then
			// (unless already in edit mode) the property list, roles, data types, Id column, grid
			// columns and the record label. Errors from the server query are shown after the grids
			// are built.
			if (m_ListInfo != null)
			{
				// Column buttons, row editing and the context menu all follow the local flag, so
				// non-local lists are read-only here.
				btnAddColumn.Enabled = m_IsLocalList;
				btnDeleteColumn.Enabled = btnAddColumn.Enabled;
				btnRenameColumn.Enabled = btnAddColumn.Enabled;
				gridData.ReadOnly = !m_IsLocalList;

				if (m_IsLocalList)
				{
					gridData.ContextMenu = contextMenu;
				}
				else
				{
					gridData.ContextMenu = null;
				}

				// Left buttons are rebuilt on each call so switching between local and non-local
				// lists leaves no stale buttons; tags 11 and 12 map to Import and DeleteRows.
				buttonBar.LeftButtons.Clear();
				string LabText;

				if (m_IsLocalList)
				{
					LabText = "";
					LabText = Lang.Get(m_LangPref + "buttons.import", "Импортировать");
					buttonBar.LeftButtons.Add( new ButtonProperty(LabText, "Ctrl+I", Keys.Control | Keys.I, 11) );				
					LabText = Lang.Get(m_LangPref + "buttons.deleterow", "Удалить запись");
					buttonBar.LeftButtons.Add( new ButtonProperty(LabText, "Ctrl+Del", Keys.Control | Keys.Delete, 12) );				
				}

				mniDeleteAll.Visible = m_IsLocalList;
				mniDeleteEmptyRows.Visible = m_IsLocalList;

				// Когда мы получили список, то заново ничего не перегружаем.
				if (m_EditMode)
					return;

				// Computed before any refetch below, so it reflects the table as it was handed in
				// through ListDataTable.
				m_bExistLocalTable = !(table.Columns.Count == 0);

				Exception exc = null;

				// BeginUpdate is paired with EndUpdate in the finally block so the grid is never
				// left suspended when a parse below throws.
				gridColumns.BeginUpdate();
				try
				{
					// Clearing and refreshing before rebuilding drops rows that point at
					// properties about to be replaced.
					m_Columns.Clear();
					m_ColumnsSyncronized.Clear();
					gridColumns.RefreshDataSource();

					bool bIdExists = false;

					// Очистка и получение данных из запроса
					if (table.TableName.Equals("Table1"))
					{
						// Only a table named "Table1" is emptied of rows and columns and
						// refetched; any other table keeps its columns and rows.
						table.Clear();
						table.Columns.Clear();

						// если есть доп. поля или запрос
						bool IsJoinExists = m_ListInfo.JoinedTable != "" && m_ListInfo.Type != ETaskListType.FullPath && (m_ListInfo.Type != ETaskListType.FullPathQuery);
						bool IsQueryExists = (m_ListInfo.Type == ETaskListType.FullPathQuery || m_ListInfo.Type == ETaskListType.FullPath) && m_ListInfo.Query != string.Empty;

						// A refetch happens when a joined table is set for a list that is neither
						// FullPath nor FullPathQuery, or when a FullPath/FullPathQuery list has a
						// non-empty query; otherwise the table stays without columns. Errors come
						// back through exc, checked after the grids are rebuilt.
						if ( IsJoinExists || IsQueryExists )
						{
							ClientStatic.CP.CallCenter_List_GetQuery(m_ListInfo, ref table, ref exc );
						}
					}					

					// сохранение названий столбцов до преобразования для сравнений
					ArrayList columnNames = new ArrayList();

					m_Columns.Clear();
					m_ColumnsSyncronized.Clear();

					// проставляем свойства для каждого существующего столбца
					for (int n = 0; n < table.Columns.Count; n++)
					{
						DataColumn clmn = table.Columns[n];
						// Lowercased, trimmed captions kept in table order, so an index found in
						// columnNames is also the index into m_Columns and table.Columns.
						columnNames.Add(clmn.Caption.ToLower().Trim());

						CColumnProperty prop = new CColumnProperty(clmn.Caption);
						m_Columns.Add(prop);
						// FillColumns later looks properties up by ColumnName, so this relies on
						// caption and column name agreeing apart from case; DataColumn.Caption
						// defaults to ColumnName when none is set.
						m_ColumnsSyncronized.Add(clmn.Caption.ToLower(), prop);

						// тип и размер столбца из локального описания
						if (m_ListInfo.ColumnsSqlTypeSize.Count > n &&
							m_ListInfo.ColumnsSqlTypeSize[n] != string.Empty)
						{
							// Stored types and sizes are matched by position n, assuming the
							// column order FillColumns wrote. int.Parse and Enum.Parse throw on
							// text that is not a number or an EColumnDataType name; "-1", written
							// for a size of -1, parses back to -1.
							prop.DataTypeSize = int.Parse(m_ListInfo.ColumnsSqlTypeSize[n]);
						}
						if (m_ListInfo.ColumnsSqlType.Count > n &&
							m_ListInfo.ColumnsSqlType[n] != string.Empty)
						{
							prop.СolumnDataType = (EColumnDataType)Enum.Parse(typeof(EColumnDataType), m_ListInfo.ColumnsSqlType[n]);
						}

						// если был загружен существующий список и таблица есть
						if (!m_EditMode && m_bExistLocalTable && m_IsLocalList)
						{
							if (clmn.DataType == typeof(int) )
							{
								prop.СolumnDataType = EColumnDataType.Int;
								if (clmn.AutoIncrement)
								{
									prop.ColumnType = EColumnType.Id;
									// This flag is set only here, so an Id role assigned just from
									// ColumnId below does not count as an existing Id column.
									bIdExists = true;
								}
							}
							else if (clmn.DataType == typeof(double) )
							{
								prop.СolumnDataType = EColumnDataType.Float;
							}
							else if (clmn.DataType == typeof(string) && clmn.MaxLength <= 4000)
							{
								prop.СolumnDataType = EColumnDataType.NVarchar;
								prop.DataTypeSize = clmn.MaxLength;
							}
							else if (clmn.DataType == typeof(string) && clmn.MaxLength > 4000)
							{
								prop.СolumnDataType = EColumnDataType.NText;
							}
							else if (clmn.DataType == typeof(Guid) )
							{
								prop.СolumnDataType = EColumnDataType.Uniqueidentifier;
							}
							else if (clmn.DataType == typeof(bool) )
							{
								prop.СolumnDataType = EColumnDataType.Bit;
							}
							else if (clmn.DataType == typeof(DateTime) )
							{
								prop.СolumnDataType = EColumnDataType.Datetime;
							}
						}
					}

					// инф поля
					for (int i = 0; i < m_ListInfo.ColumnsViewed.Count; i++)
					{
						// Viewed columns are matched by name; names not in the table are skipped,
						// and each description comes from the parallel list at the same index i.
						string columnName = m_ListInfo.ColumnsViewed[i].ToLower().Trim();
						int colInd = columnNames.IndexOf(columnName);
						if (colInd >= 0)
						{
							CColumnProperty conline = m_Columns[colInd] as CColumnProperty;
							conline.ColumnType = EColumnType.Information;
							conline.Description =  m_ListInfo.ColumnsViewedDescription[i];
						}
					}

					// id - поле
					if (m_ListInfo.ColumnId != string.Empty)
					{
						// Roles are applied in the order Information, Id, Name, Phone, so a column
						// listed in several ends with the last one; a column both viewed and phone
						// ends as Phone but keeps its description.
						int indInQuery = columnNames.IndexOf(m_ListInfo.ColumnId.ToLower().Trim());
						if (indInQuery >= 0)
						{
							(m_Columns[indInQuery] as CColumnProperty).ColumnType = EColumnType.Id;
						}
					}

					// name - поле
					if (m_ListInfo.ColumnName != string.Empty)
					{
						int indInQuery = columnNames.IndexOf(m_ListInfo.ColumnName.ToLower().Trim());
						if (indInQuery >= 0)
						{
							(m_Columns[indInQuery] as CColumnProperty).ColumnType = EColumnType.Name;
						}
					}
				
					// phone - поля
					foreach (string columnName in m_ListInfo.ColumnsPhone)
					{
						int indInQuery = columnNames.IndexOf(columnName.ToLower().Trim());
						if (indInQuery >= 0)
						{
							(m_Columns[indInQuery] as CColumnProperty).ColumnType = EColumnType.Phone;
						}
					}

					// Создаем колонку идентификаторов если нет ни одной (если таблица новая)
					if (columnNames.Count == 0 || !bIdExists)
					{
						// Reached for an empty table or when no auto-increment int column was
						// found above; only local lists get a generated column.
						if (m_IsLocalList)
						{
							// Tries "Id", "_Id", "__Id", "___Id", then appends an underscore and a
							// 32-hex-digit Guid in "N" format; with "Id" and "_Id" present the
							// result is "__Id".
							string colName = "Id";
							if (table.Columns.Contains(colName)) colName = "_" + colName;
							if (table.Columns.Contains(colName)) colName = "_" + colName;
							if (table.Columns.Contains(colName)) colName = "_" + colName;
							if (table.Columns.Contains(colName)) colName = colName + "_" + Guid.NewGuid().ToString("N");
							CColumnProperty colProp = new CColumnProperty(colName, EColumnDataType.Int, EColumnType.Id, "");
							m_Columns.Add(colProp);
							m_ColumnsSyncronized.Add(colProp.Name.ToLower(), colProp);

							// Seed and step of 1 number new rows 1, 2, 3 and so on.
							DataColumn column = table.Columns.Add(colName, typeof(int) );
							column.AutoIncrement = true;
							column.AutoIncrementSeed = column.AutoIncrementStep = 1;
						}
					}

					// сохраняем список колонок для сравнения
					m_ListColumns.Clear();
					// The same property objects are added, so later edits to a property show in
					// both lists; only membership can differ.
					if (m_IsLocalList)
					{
						foreach (CColumnProperty c in m_Columns)
						{
							m_ListColumns.Add(c);
						}
					}

					// установка источника данных таблице свойств
					gridColumns.DataSource = m_Columns;

					// The data type column is hidden for Ini and FullPath lists and shown for all
					// others.
					if (m_ListInfo.Type == ETaskListType.Ini || m_ListInfo.Type == ETaskListType.FullPath)
					{
						colTypData.Visible = false;
					}
					else
					{
						colTypData.Visible = true;
					}
				}
				finally
				{
					gridColumns.EndUpdate();
				}

				// Grid columns are rebuilt from m_Columns; each Tag holds its property, which
				// SetChangedColumn and btnDeleteColumn_Click use to find the column again.
				gridData.ClearColumns();
				// создаем колонки в гриде
				foreach (CColumnProperty c in m_Columns)
				{
					StandardGrid.CDataColumn col = gridData.AddColumn(c.Name);
					col.Caption = c.Name;
					col.Tag = c;
					// The Id column is hidden only on local lists; non-local lists show every
					// column.
					col.Visible = (c.ColumnType != EColumnType.Id || !m_IsLocalList);
				}

				if (exc == null)
				{
					// заполняем грид данными
					gridData.DataSource = table;
					// BuildSpecifiedColumns runs after DataSource is set so the grid uses the
					// columns defined above.
					gridData.BuildSpecifiedColumns();

					LabText = "";

					// Non-local labels switch at 10 rows: a total of 10 uses the plain result
					// text, 11 or more the "first 10" text; the count itself comes from
					// m_TotalRowCount, not the table.
					if (m_IsLocalList)
					{
						LabText = "Записи локальной таблицы ({0}):";
						LabText = Lang.Get(m_LangPref + "label.resultsetlocal", LabText);
						LabText = string.Format(LabText, TextRuler.GetLangNumber(m_TotalRowCount, false, ENumberText.RecordsAR));
					}
					else
					{
						if (m_ListInfo.Type == ETaskListType.FullPath)
						{
							if (m_TotalRowCount <= 10)
							{
								LabText = "Результат выполнения запроса ({0}):";
								LabText = Lang.Get(m_LangPref + "label.resultsetextquery", LabText);
								LabText = string.Format(LabText, TextRuler.GetLangNumber(m_TotalRowCount, false, ENumberText.RecordsAR));
							}
							else
							{
								LabText = "Первые 10 записей результата выполнения запроса ({0}):";
								LabText = Lang.Get(m_LangPref + "label.resultsetextquery10", LabText);
								LabText = string.Format(LabText, TextRuler.GetLangNumber(m_TotalRowCount, false, ENumberText.RecordsAR));
							}

						}
						else
						{
							if (m_TotalRowCount <= 10)
							{
								LabText = "Записи прикрепленной таблицы ({0}):";
								LabText = Lang.Get(m_LangPref + "label.resultsetexttable", LabText);
								LabText = string.Format(LabText, TextRuler.GetLangNumber(m_TotalRowCount, false, ENumberText.RecordsAR));
							}
							else
							{
								LabText = "Первые 10 записей прикрепленной таблицы ({0}):";
								LabText = Lang.Get(m_LangPref + "label.resultsetexttable10", LabText);
								LabText = string.Format(LabText, TextRuler.GetLangNumber(m_TotalRowCount, false, ENumberText.RecordsAR));
							}
						}
					}

					lblData.Text = LabText;
				}
				else
				{
					// On a query error the message is shown and a generic label set; gridData
					// keeps its new columns but no DataSource is bound in this pass.
					string sMessage = "Ошибка при выполнении запроса \n{0}";
					sMessage = Lang.Get(m_LangPref + "notify.queryerror", sMessage);
					sMessage = string.Format(sMessage, exc.Message);

					lanvariaMB.ShowError(sMessage);
					lblData.Text = Lang.Get(m_LangPref + "label.resultseterror", "Данные:");
				}

				// Set in both the success and error paths, so later calls skip the reload until
				// edit mode is cleared.
				m_EditMode = true;
			}
		}


		public bool ApplyChanges()
		{
			// Writes roles back into ListInfo, then returns false with an alert when columns exist
			// but none has a role; an empty column list passes.
			int nNum = 0;

			FillColumns(ref nNum);

			if (m_Columns.Count > 0)
			{
				if (nNum == 0)
				{
					string sMessage = "Не назначены свойства столбцов";
					sMessage = Lang.Get(m_LangPref + "notify.colpropsnotset", sMessage);
					lanvariaMB.ShowAlert(sMessage);
					return false;
				}
			}

			if (m_IsLocalList)
			{
				// ArrayList.Contains compares with Equals, so a column counts as new when its
				// property object is not in the RefreshData snapshot.
				ArrayList alNewCols = new ArrayList();
				ArrayList alNewColNames = new ArrayList();
				ArrayList alChangedCols = new ArrayList();


				foreach (CColumnProperty col in m_Columns)
				{
					if (!m_ListColumns.Contains(col))
					{
						alNewCols.Add(col);
					}
				}
			}

			return true;
		}

		
		
		private void FillColumns(ref int typedColumnsCount)
		{
			// Every role and type list in ListInfo is cleared first, so the result holds only the
			// current properties; the loop walks table.Columns in table order so the positional
			// type lists line up with columns for the next RefreshData.
			m_ListInfo.ColumnId = string.Empty;
			m_ListInfo.ColumnName = string.Empty;
			m_ListInfo.ColumnsPhone.Clear();
			m_ListInfo.ColumnsViewed.Clear();
			m_ListInfo.ColumnsViewedDescription.Clear();
			m_ListInfo.ColumnsLanvariaType.Clear();
			m_ListInfo.ColumnsSqlType.Clear();
			m_ListInfo.ColumnsSqlTypeSize.Clear();

			typedColumnsCount = 0;

			foreach(DataColumn column in table.Columns)
			{
				// Relies on every table column having an entry under its lowercased ColumnName in
				// m_ColumnsSyncronized.
				CColumnProperty prop = m_ColumnsSyncronized[column.ColumnName.ToLower()] as CColumnProperty;

				if (prop.ColumnType != EColumnType.NoType)
				{
					// This count decides in ApplyChanges whether any column has a role.
					typedColumnsCount++;
					switch(prop.ColumnType)
					{
						case EColumnType.Id:
							// ColumnId and ColumnName hold one value each, so when several columns
							// share the Id or Name role the last one in table order wins.
							m_ListInfo.ColumnId = prop.Name;
							break;
						case EColumnType.Name:
							m_ListInfo.ColumnName = prop.Name;
							break;
						case EColumnType.Phone:
							m_ListInfo.ColumnsPhone.Add(prop.Name);
							break;
						case EColumnType.Information:
							m_ListInfo.ColumnsViewed.Add(prop.Name);
							// An Information column with no description uses its name, e.g. "City"
							// with empty description is stored with description "City".
							m_ListInfo.ColumnsViewedDescription.Add((prop.Description == string.Empty ? prop.Name : prop.Description));
							break;
					}

					// A non-Information column with a description is also listed as viewed, so a
					// Phone column described as "Mobile" appears in both ColumnsPhone and
					// ColumnsViewed.
					if (prop.ColumnType != EColumnType.Information && prop.Description != string.Empty)
					{
						m_ListInfo.ColumnsViewed.Add(prop.Name);
						m_ListInfo.ColumnsViewedDescription.Add(prop.Description);
					}
				}
				
				// The three type lists get one entry per table column, untyped ones included,
				// keeping positions aligned; a size of -1 is stored as "-1".
				m_ListInfo.ColumnsLanvariaType.Add(prop.ColumnType.ToString());
				m_ListInfo.ColumnsSqlType.Add(prop.СolumnDataType.ToString());
				m_ListInfo.ColumnsSqlTypeSize.Add(Convert.ToString(prop.DataTypeSize));
			}
		}

		
		public void ClientShow()
		{
				// Reloads only when not in edit mode; otherwise just refreshes buttons and menus.
				RefreshData();
		}


		public void ClientHide()
		{
			try
			{
				int nNum = 0;
				// Closes any open cell editor before FillColumns reads the properties.
				gridColumns.CloseEditor();

				FillColumns(ref nNum);
			}
			catch(Exception exc)
			{ 
				// Exceptions are logged and not rethrown, so hiding the page does not fail.
				ClientStatic.Log(exc);
			}
		}		
		
		
		// Некоторые мелочи GUI ---------------------------------------------------------------------
		private void btnAddColumn_Click(object sender, System.EventArgs e)
		{
			{
				// The dialog is put into new-column mode with a default value allowed and the list
				// type passed, then PrepareShowing is called before ShowDialog.
				string sCaption = Lang.Get(m_LangPref + "editcolform.addheader", "Новый столбец");
				FormEdit.Caption = sCaption;
				FormEdit.IsEditNew = true;
				FormEdit.CanSetDefault = true;
				FormEdit.Type = m_ListInfo.Type;
				FormEdit.PrepareShowing();
				if (FormEdit.ShowDialog() == DialogResult.OK)
				{
					string name = FormEdit.CtrlEdit.ColName;
					// An empty name closes the dialog without adding anything.
					if (name == "") return;

					foreach (CColumnProperty c in m_Columns)
					{
						// The case-insensitive check matches the lowercased keys of
						// m_ColumnsSyncronized, so Add below cannot hit a duplicate key.
						if (c.Name.ToLower().Equals(name.ToLower()))
						{
							string sMessage = "Столбец с таким именем уже существует";
							sMessage = Lang.Get(m_LangPref + "notify.colnameexists", sMessage);
							lanvariaMB.ShowAlert(sMessage);
							return;
						}
					}
					CColumnProperty newProp = new CColumnProperty(name, FormEdit.CtrlEdit.ColumnDataType, FormEdit.CtrlEdit.ColumnType, FormEdit.CtrlEdit.ColDataSize, FormEdit.CtrlEdit.ColDefaultValue, string.Empty);
					m_Columns.Add(newProp);
					m_ColumnsSyncronized.Add(name.ToLower(), newProp);
					
					// обновляем источник данных, ТОЛЬКО после обновляем выделение
					gridColumns.DataSource = m_Columns;
					// The new property is last in m_Columns, so with 5 columns after adding, the
					// focus moves to handle 4.
					gridColumns.FocusedRowHandle = m_Columns.Count - 1;

					// добавляем и в таблицу данных
					StandardGrid.CDataColumn col = gridData.AddColumn(name);
					col.Caption = name;
					// The Tag is the same property object, so later searches by Equals find this
					// column.
					col.Tag = m_Columns[m_Columns.Count - 1];
					col.Visible = true;

					// Creates a table column of the matching CLR type; a default value that fails
					// conversion is ignored, so "abc" for an Int column leaves the column without
					// a default.
					switch (FormEdit.CtrlEdit.ColumnDataType) 
					{
						case EColumnDataType.Int: 
							this.table.Columns.Add(name, typeof(int) ); 
							try {table.Columns[name].DefaultValue = Convert.ToInt32(FormEdit.CtrlEdit.ColDefaultValue);} catch {}
							break;
						case EColumnDataType.Float: 
							this.table.Columns.Add(name, typeof(double));
							try {table.Columns[name].DefaultValue = Convert.ToDouble(FormEdit.CtrlEdit.ColDefaultValue);} catch {}
							break;
						case EColumnDataType.NVarchar: 
						case EColumnDataType.NText:
							this.table.Columns.Add(name, typeof(string) );
							try {table.Columns[name].DefaultValue = Convert.ToString(FormEdit.CtrlEdit.ColDefaultValue);} catch {}
							break;
						case EColumnDataType.Uniqueidentifier: 
							this.table.Columns.Add(name, typeof(Guid) );
							try {table.Columns[name].DefaultValue = new Guid(Convert.ToString(FormEdit.CtrlEdit.ColDefaultValue));} catch {}
							break;
						case EColumnDataType.Bit: 
							this.table.Columns.Add(name, typeof(bool) );
							try {table.Columns[name].DefaultValue = Convert.ToBoolean(FormEdit.CtrlEdit.ColDefaultValue); } catch {}
							break;
						case EColumnDataType.Datetime: 
							this.table.Columns.Add(name, typeof(DateTime) );
							try {table.Columns[name].DefaultValue = Convert.ToDateTime(FormEdit.CtrlEdit.ColDefaultValue);} catch {}
							break;
					}

					// Rebuilds the grid columns now that the table has the new DataColumn.
					gridData.BuildSpecifiedColumns();
				}
			}
		}

		private void btnRenameColumn_Click(object sender, System.EventArgs e)
		{
			// Nothing happens unless a valid property row is focused.
			int n = gridColumns.FocusedRowHandle;
			if (gridColumns.IsValidRowHandle(n))
			{
				{
					string sCaption = Lang.Get(m_LangPref + "editcolform.editheader", "Редактирование столбца");
					FormEdit.Caption = sCaption;
					FormEdit.Type = m_ListInfo.Type;
					FormEdit.IsEditNew = false;
					// Editing mode: no default value can be set, and the list type is passed for
					// the dialog.
					FormEdit.CanSetDefault = false;
					FormEdit.PrepareShowing();
					if (FormEdit.ShowDialog() == DialogResult.OK)
					{
						CColumnProperty cp = gridColumns.GetRow(n) as CColumnProperty;

						// A name already used by another column is refused; the own name is
						// compared lowercased, so a case-only rename such as "id" to "ID" passes.
						if( m_ColumnsSyncronized.ContainsKey(FormEdit.CtrlEdit.ColName.ToLower()) &&
							cp.Name.ToLower() != FormEdit.CtrlEdit.ColName.ToLower() )
						{
							string sMessage = "Столбец с таким именем уже существует";
							sMessage = Lang.Get(m_LangPref + "notify.colnameexists", sMessage);
							lanvariaMB.ShowAlert(sMessage);
							return;
						}

						bool bRecreate = false;

						string sColName = FormEdit.CtrlEdit.ColName;

						if (cp.Name != sColName)
						{
							// The key moves to the new lowercased name while the same property
							// object stays in both collections.
							CColumnProperty tcp = m_ColumnsSyncronized[cp.Name.ToLower()] as CColumnProperty;
							m_ColumnsSyncronized.Remove(cp.Name.ToLower());
							m_ColumnsSyncronized.Add(sColName.ToLower(), tcp);
							bRecreate = true;

							// cp.Name changes here; SetChangedColumn then renames the DataColumn
							// and grid column to match.
							cp.Name = sColName;
						}

						// The role is always copied, while only a changed data type forces the
						// column to be recreated.
						cp.ColumnType = FormEdit.CtrlEdit.ColumnType;
						
						if (cp.СolumnDataType != FormEdit.CtrlEdit.ColumnDataType)
						{
							bRecreate = true;
							cp.СolumnDataType = FormEdit.CtrlEdit.ColumnDataType;
						}

						cp.DataTypeSize		= FormEdit.CtrlEdit.ColDataSize;
						cp.DefaultValue		= FormEdit.CtrlEdit.ColDefaultValue;

						// bRecreate is true after a rename or a type change; a rename alone
						// recreates the column with its current type.
						SetChangedColumn(n, bRecreate);

						gridColumns.RefreshRow(n);
					}
				}
			}
		}

		private void SetChangedColumn(int nSelectedRowNum, bool bNeedRecreateColumn)
		{
			// Finds the grid column whose Tag is this property, renames it and its DataColumn,
			// then recreates or adjusts the DataColumn to match the property.
			CColumnProperty prop = gridColumns.GetRow(nSelectedRowNum) as CColumnProperty;

			StandardGrid.CDataColumn fCol = null;
			
			// Поиск ColumnIndex и его смещение в списке видимых колонок, так как просто 
			// выбрать данные по координатам не получится, когда колонка была скрыта
			for (int n=0; n<gridData.Columns.Count;n++)
			{
				StandardGrid.CDataColumn col = (gridData.Columns[n] as StandardGrid.CDataColumn);
				// Matching by Tag works whether or not the column is currently visible.
				if ( (col.Tag as CColumnProperty).Equals(prop) )
				{
					// The table column is renamed before col.ColumnName changes, because the
					// lookup uses the grid column's old name.
					table.Columns[col.ColumnName].ColumnName = prop.Name;
					col.ColumnName = prop.Name;
					col.Caption = prop.Name;
					fCol = col;
					break;
				}
			}

			// Если колонка найдена выбрать данные по её Name
			if (fCol != null)
			{
				// Type changes go through ReCreateColumn, since a DataColumn's type cannot be
				// changed once the table holds data.
				if (bNeedRecreateColumn)
				{
					string sColName = prop.Name;
					switch (prop.СolumnDataType) 
					{
						case EColumnDataType.Int		: ReCreateColumn(table.Columns[sColName], typeof(int)); break;
						case EColumnDataType.Float		: ReCreateColumn(table.Columns[sColName], typeof(double)); break;
						case EColumnDataType.NVarchar	:
						case EColumnDataType.NText		: ReCreateColumn(table.Columns[sColName], typeof(string)); break;
						case EColumnDataType.Uniqueidentifier: ReCreateColumn(table.Columns[sColName], typeof(Guid)); break;
						case EColumnDataType.Bit		: ReCreateColumn(table.Columns[sColName], typeof(bool)); break;
						case EColumnDataType.Datetime	: ReCreateColumn(table.Columns[sColName], typeof(DateTime)); break;
					}
				}

				// Any exception while adjusting the column is swallowed and the grid is rebuilt
				// anyway.
				try
				{
					// применяем новые параметры варчара - обрезка
					if ( prop.СolumnDataType == EColumnDataType.NVarchar )
					{
						// DataTypeSize is applied as MaxLength; -1, set when the type is picked in
						// the grid, means no length limit.
						this.table.Columns[prop.Name].MaxLength = prop.DataTypeSize;
					}

					// An Id column gets auto-increment from 1 by 1 and is hidden; any other role
					// turns auto-increment off and shows the column.
					if (prop.ColumnType == EColumnType.Id)
					{
						table.Columns[prop.Name].AutoIncrement = true;
						table.Columns[prop.Name].AutoIncrementSeed = 1;
						table.Columns[prop.Name].AutoIncrementStep = 1;
						fCol.Visible = false;
					}
					else
					{
						table.Columns[prop.Name].AutoIncrement = false;
						fCol.Visible = true;
					}
				}
				catch	{ }

				gridData.BuildSpecifiedColumns();
				
			}
		}

		private void ReCreateColumn( DataColumn col, Type type)
		{
			// Changes a column's type by adding a new column named name plus "_", copying values,
			// removing the old column and giving the new one the old name.
			string colName = col.ColumnName;
			DataColumn dc1 = this.table.Columns[colName];
			DataColumn dc2 = this.table.Columns.Add(colName + "_", type);

			// The property already holds the new type and size, so an NVarchar target gets its
			// length limit before values are copied.
			CColumnProperty pr = m_ColumnsSyncronized[colName.ToLower()] as CColumnProperty;
			if ( pr.СolumnDataType == EColumnDataType.NVarchar )
			{
				dc2.MaxLength = pr.DataTypeSize;
			}

			bool bResetData = false;

			foreach( DataRow dr in this.table.Rows)
			{
				try
				{
					// Copying stops at the first value that cannot be converted, e.g. "abc" into
					// an int column.
					dr[dc2] = dr[dc1];
				}
				catch
				{
					bResetData = true;
					break;
				}
			}

			// All table constraints are cleared so Remove is not blocked by a constraint on the
			// old column.
			this.table.Constraints.Clear();
			this.table.Columns.Remove(colName);
			this.table.Columns[colName + "_"].ColumnName = colName;
			
			// After a failed copy every row's value in the new column is set to null, including
			// rows copied before the failure, and a warning names the column.
			if ( bResetData )
			{
				foreach( DataRow dr in this.table.Rows)
				{
					dr[dc2] = DBNull.Value;
				}

				string sMessage = "Смена типа столбца {0} приведет к потере содержащихся в нем данных !";
				sMessage = Lang.Get(m_LangPref + "notify.coltypechanged", sMessage);
				sMessage = string.Format(sMessage, colName);
				ClientStatic.Notify.ShowWarning(sMessage);
			}

			// The data grid is refreshed so it binds to the replaced column.
			gridData.RefreshDataSource();
		}

		private void btnDeleteColumn_Click(object sender, System.EventArgs e)
		{
			int n = gridColumns.FocusedRowHandle;
			if (gridColumns.IsValidRowHandle(n))
			{
				if (m_IsLocalList)
				{
					// On local lists the Id column cannot be deleted; the check runs before
					// anything is removed.
					if ((gridColumns.GetRow(n) as CColumnProperty).ColumnType == EColumnType.Id)
					{
						string sMessage = "Удаление столбца типа «Идентификатор» запрещено!";
						sMessage = Lang.Get(m_LangPref + "notify.colidremovedenied", sMessage);
						ClientStatic.Notify.ShowError(sMessage);
						return;
					}
				}

				// Maps the row handle to the index in m_Columns used by RemoveAt below.
				int nDSInd = gridColumns.GetDataSourceRowIndex(n);
				CColumnProperty prop = gridColumns.GetRow(n) as CColumnProperty;
				
				// ищем столбец в гриде и, если он найден, удаляем его вместе со столбцом таблицы
				for(int i = 0; i<gridData.Columns.Count; i++)
				{
					StandardGrid.CDataColumn col = gridData.Columns[i] as StandardGrid.CDataColumn;
					if ( (col.Tag).Equals(prop) )
					{
						// Sorting is cleared before removing the column, which may be the sort
						// field.
						gridData.SetSortField("");
						gridData.Columns.RemoveAt(i);
						gridData.BuildSpecifiedColumns();
						this.table.Columns.Remove(prop.Name);
						break;
					}
				}
				
				// The property is removed from both collections even when no grid column with it
				// was found.
				m_Columns.RemoveAt(nDSInd);
				m_ColumnsSyncronized.Remove(prop.Name.ToLower());

				gridColumns.RefreshDataSource();
				// Focus stays on the same handle or moves to the last row, e.g. deleting handle 4
				// of 5 leaves 4 columns and focus on 3.
				gridColumns.FocusedRowHandle = n > m_Columns.Count - 1 ? m_Columns.Count - 1 : n;
			}
		}


		
		private void buttonBar_OnButtonPressed(object Tag)
		{
			try
			{
				// The pressed button is disabled while its action runs and re-enabled in finally,
				// even after an exception. Tags: 1 Save, 2 Cancel, 11 Import, 12 delete rows.
				buttonBar.ChangeButtonEnable((int)Tag, false);
				switch((int)Tag)
				{
					case 1:
						if (m_SaveClick != null)
						{
							// Subscribers receive null sender and null arguments.
							m_SaveClick(null, null);
						}
						// Edit mode is dropped so the next ClientShow reloads from the list.
						m_EditMode = false;
						break;

					case 2:
						if (m_CancelClick != null)
						{
							m_CancelClick(null, null);
						}
						m_EditMode = false;
						break;

					case 12:
						DeleteRows();
						break;

					case 11:
						Import();
						break;
				}
			}
			catch(Exception exc)
			{
				// Exceptions from the actions are logged and not rethrown.
				ClientStatic.Log(exc);
			}
			finally
			{
				buttonBar.ChangeButtonEnable((int)Tag, true);
			}
		}

		private void mniExportToExcel_Click(object sender, EventArgs e)
		{
			// Shared by the three export items and picks the format by sender; an empty table
			// exports nothing.
			if (table.Rows.Count > 0)
			{
				if (sender == mniExportToExcel)
				{
					Export(EExportType.Excell);
				}
				else if (sender == mniExportToHtml)
				{
					Export(EExportType.Html);
				}
				else if (sender == mniExportToText)
				{
					Export(EExportType.Text);
				}
			}
		}
		
		private void menuImport_Click(object sender, EventArgs e)
		{
			Import();
		}

		private void Import()
		{
			ExcelImportForm f = new ExcelImportForm();
			
			// The imported table is read only on OK, and the form is disposed either way.
			if(f.ShowDialog() == DialogResult.OK)
			{
				ImportFromExcel(f.Table);
			}
			f.Dispose();
			f = null;
		}

		private void menuAbortSort_Click(object sender, EventArgs e)
		{
			// An empty field name clears the grid's sort.
			gridData.SetSortField("");
		}

		private void mniDeleteRow_Click(object sender, EventArgs e)
		{
			gridData.DeleteSelectedRows();
		}

		private void mniDeleteAll_Click(object sender, EventArgs e)
		{
			gridData.DeleteAllRows();
		}

		private void mniDeleteEmptyRows_Click(object sender, EventArgs e)
		{
			if (table.Rows.Count > 0)
			{
				// Walks backwards because Delete removes newly added rows from the collection
				// outright, which would shift indexes not yet visited.
				for(int nRow = table.Rows.Count - 1; nRow >= 0; nRow--)
				{
					// Already deleted rows are skipped since reading their values throws.
					if (table.Rows[nRow].RowState != DataRowState.Deleted)
					{
						bool bEmpty = true;
						// Column 0 is not checked, so a row with a value only in column 0 is still
						// deleted.
						for(int nCol = 1; nCol<table.Columns.Count; nCol++)
						{
							object val = table.Rows[nRow].ItemArray[nCol];
							// Null, DBNull and "" count as empty; a value of only spaces keeps the
							// row.
							if (val != null && val != DBNull.Value && !val.Equals(string.Empty) )
							{
								bEmpty = false;
								break;
							}
						}

						if (bEmpty) table.Rows[nRow].Delete();
					}
				}

				gridData.RefreshDataSource();
			}
		}
		
		private void DeleteRows()
		{
			gridData.DeleteSelectedRows();
		}

		private void gridColumns_CellValueChanged(object sender, galriTra.Controls.OGrid2.CellValueChangedEventArgs e)
		{
			// Choosing the Information role fills an empty description with the column name.
			if (e.Column == colType)
			{
				CColumnProperty prop = gridColumns.GetRow(e.RowHandle) as CColumnProperty;
				if (prop.ColumnType == EColumnType.Information)
				{
					if (prop.Description == String.Empty)
					{
						prop.Description = prop.Name;
					}
					gridColumns.RefreshRow(e.RowHandle);
				}

			}

			// The combo items are EColumnDataType names, so the selected text parses back to the
			// enum; the size resets to -1 (no limit) and the table column is recreated with the
			// new type.
			if (e.Column == colTypData)
			{
				ORepositoryItemComboBox cb = gridColumns.ActiveEditor as ORepositoryItemComboBox;

				int n = gridColumns.FocusedRowHandle;
				CColumnProperty prop = Columns[n] as CColumnProperty;
				prop.СolumnDataType = (EColumnDataType) Enum.Parse(typeof(EColumnDataType), cb.SelectedItem.ToString() );
				prop.DataTypeSize = -1;
				
				gridColumns.RefreshRow(e.RowHandle);
				
				SetChangedColumn(n, true);
			}
		}

		private void gridColumns_ShownEditor(object sender, EventArgs e)
		{
			m_ShownCellEditor = true;
		}

		private void gridColumns_ShowingEditor(object sender, CancelEventArgs e)
		{
			// On local lists the role of the Id column cannot be edited; the editor is cancelled
			// before any items are built.
			if (m_IsLocalList && gridColumns.FocusedColumn == colType && (gridColumns.GetRow(gridColumns.FocusedRowHandle) as CColumnProperty).ColumnType == EColumnType.Id)
			{
				e.Cancel = true;
			}

			if (e.Cancel)
				return;

			// Id is offered only when no column has it yet or this one does, and the same holds
			// for Name; Phone, Information and an empty entry are always offered.
			if (gridColumns.FocusedColumn == colType)
			{
				ORepositoryItemComboBox icms = cbxType;
				icms.Properties.BeginUpdate();
				try
				{
					int n = gridColumns.FocusedRowHandle;
					CColumnProperty prop = gridColumns.GetRow(n) as CColumnProperty;
				
					icms.Properties.Items.Clear();

					bool bIdExists = false;
					bool bNameExists = false;

					foreach (CColumnProperty cp in m_Columns)
					{
						if (cp.ColumnType == EColumnType.Id)
						{
							bIdExists = true;
						}
						if (cp.ColumnType == EColumnType.Name)
						{
							bNameExists = true;
						}
					}

					if (!bIdExists || prop.ColumnType == EColumnType.Id)
					{
						icms.Properties.Items.Add(CColumnProperty.IdString);
					}

					if (!bNameExists || prop.ColumnType == EColumnType.Name)
					{
						icms.Properties.Items.Add(CColumnProperty.NameString);
					}
					
					icms.Properties.Items.Add(CColumnProperty.PhoneString);
					icms.Properties.Items.Add(CColumnProperty.InfoString);
					icms.Properties.Items.Add("");
				}
				finally
				{
					icms.Properties.EndUpdate();
				}
			}
			else if (gridColumns.FocusedColumn == colTypData)
			{
				ORepositoryItemComboBox icms = cbxTypData;
				icms.Properties.BeginUpdate();
				try
				{
					icms.Properties.Items.Clear();

					int n = gridColumns.FocusedRowHandle;
					CColumnProperty prop = gridColumns.GetRow(n) as CColumnProperty;
				
					// Type items are filtered by role: Id allows only Int, Name only NVarchar and
					// NText, Phone NVarchar, NText and Int; other roles get every type name.
					foreach (string s in Enum.GetNames(typeof(EColumnDataType)))
					{
						if ((s=="Int" || prop.ColumnType != EColumnType.Id) &&
							((s=="NVarchar" || s=="NText") || prop.ColumnType != EColumnType.Name) &&
							((s=="NVarchar" || s=="NText" || s=="Int") || prop.ColumnType != EColumnType.Phone) )
						{
							icms.Properties.Items.Add(s);
						}
					}
				}
				finally
				{
					icms.Properties.EndUpdate();
				}
			}

		}

		private void gridColumns_HiddenEditor(object sender, EventArgs e)
		{
			m_ShownCellEditor = false;
		}

		private void cbxTypData_EditValueChanged(object sender, EventArgs e)
		{

		}

		private void PasteFromExcel()
		{
			// Paste works only on local lists; clipboard content that does not parse to a
			// two-dimensional array is ignored.
			if (m_IsLocalList)
			{
				CCListDataPasteMasterForm f = new CCListDataPasteMasterForm();
				object[,] arr = XMLparser.ParseClipboardFromExcel() as object[,];
				if (arr != null)
				{
					// The wizard writes into the table directly, after which the grid refreshes.
					f.ShowWizard(arr, table, m_ListInfo);
					gridData.RefreshDataSource();
				}
			}

		}


		private void ImportFromExcel(DataTable t)
		{
			// Null or empty imports are ignored.
			if (t != null && t.Rows.Count > 0 && t.Columns.Count > 0)
			{
				ArrayList colNames = new ArrayList();
				// Names are lowercased in table order, so an index found here is also the table
				// column index.
				foreach (DataColumn column in table.Columns)
				{
					colNames.Add(column.ColumnName.ToLower());
				}

				try
				{
					ArrayList indexes = new ArrayList();
					foreach (DataColumn column in t.Columns)
					{
						// indexes maps each imported column to a table column; a table [Name,
						// Phone, Id] with import [phone, City] gives [1, 3], City being added as a
						// string column at 3.
						int ind = colNames.IndexOf(column.ColumnName.ToLower());
						if (ind >= 0)
						{
							column.ColumnName = table.Columns[ind].ColumnName;
							indexes.Add(ind);
						}
						else
						{
							// A new column gets a property with no role and an empty-string
							// default.
							CColumnProperty prop = new CColumnProperty(column.ColumnName);
							m_Columns.Add(prop);
							m_ColumnsSyncronized.Add(column.ColumnName.ToLower(), prop);
							gridColumns.DataSource = m_Columns;

							StandardGrid.CDataColumn col = gridData.AddColumn(column.ColumnName);
							col.Caption = column.ColumnName;
							col.Tag = m_Columns[m_Columns.Count - 1];
							
							DataColumn c = this.table.Columns.Add(column.ColumnName, typeof(string) );
							
							c.DefaultValue = "";
							indexes.Add(this.table.Columns.Count - 1);
						}
					}
						
					// Sorting is cleared and the grid detached while rows are added, then rebound
					// in finally.
					gridData.SetSortField("");
					gridData.DataSource = null;
						
					foreach (DataRow r in t.Rows)
					{
						DataRow row = table.NewRow();
						for (int n=0; n<t.Columns.Count; n++)
						{
							// Values go to the mapped table column; a value that does not fit the
							// column type throws, and the finally block still rebuilds both grids.
							row[(int)indexes[n]] = r[n];
						}
						table.Rows.Add(row);
					}
				}
				finally
				{
					gridColumns.RefreshDataSource();

					// Rebuilds the data grid columns as RefreshData does, including hiding the Id
					// column on local lists.
					gridData.ClearColumns();
					foreach (CColumnProperty c in m_Columns)
					{
						StandardGrid.CDataColumn col = gridData.AddColumn(c.Name);
						col.Caption = c.Name;
						col.Tag = c;
						col.Visible = (c.ColumnType != EColumnType.Id || !m_IsLocalList);
					}

					gridData.DataSource = table;
					gridData.BuildSpecifiedColumns();
				}
			}
		}

		
		private void Export(EExportType type)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			// The dialog starts in LanvariaApp.Root.
			saveFileDialog.InitialDirectory = LanvariaApp.Root;
			
			string SaveFilesTitle = "";
			string DefaultFilter = "";
			string DefaultExtension = "";

			switch (type)
			{
				case EExportType.Excell:
					SaveFilesTitle = Lang.Get("cli.inside.exporttoexcel", "Экспорт в файл Microsoft Excel");
					DefaultFilter = Lang.Get("cli.inside.exportfiles", "Файлы экспорта данных");
					// The Excel choice writes a .csv file.
					DefaultExtension = ".csv";
					break;

				case EExportType.Html:
					SaveFilesTitle = Lang.Get("cli.inside.exporttohtml", "Экспорт в документ HTML");
					DefaultFilter = Lang.Get("cli.inside.htmlfiles", "HTML документы");
					DefaultExtension = ".htm";
					break;

				case EExportType.Text:
					SaveFilesTitle = Lang.Get("cli.inside.exporttotext", "Экспорт в текстовый файл");
					DefaultFilter = Lang.Get("cli.inside.textfiles", "Текстовые файлы");
					DefaultExtension = ".txt";
					break;
			}
			
			saveFileDialog.Title = SaveFilesTitle;
			saveFileDialog.Filter = DefaultFilter + " (*" + DefaultExtension + ")|*" + DefaultExtension; 
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.RestoreDirectory = true;
			saveFileDialog.CheckFileExists = false;
			saveFileDialog.CheckPathExists = true;
			
			// Strips the dot: ".csv" gives "csv", ".htm" "htm", ".txt" "txt".
			saveFileDialog.DefaultExt = DefaultExtension.Substring(1, 3);
			if( saveFileDialog.ShowDialog() == DialogResult.OK )
			{
				string sFileName = saveFileDialog.FileName;
				// The extension is appended when missing, compared case-insensitively, so "report"
				// becomes "report.csv".
				if (!saveFileDialog.FileName.ToLower().EndsWith(DefaultExtension) )
				{
					sFileName += DefaultExtension;
				}

				// A temporary grid bound to the table does the export, so output comes from the
				// table, not from gridData's visible columns; the grid is disposed afterwards.
				galriTra.Controls.OGrid2 g = new galriTra.Controls.OGrid2();
				g.DataSource = table;
				g.PopulateColumns();
				switch (type)
				{
					case EExportType.Excell:
						g.ExportToExcel( sFileName );
						break;

					case EExportType.Html:
						g.ExportToHtml( sFileName );
						break;

					case EExportType.Text:
						g.ExportToText( sFileName );
						break;
				}
				g.Dispose();
			}
		}

	} // end of class CCListDataExtended
}
