/*
 * Edits the column layout and the row data of one call-center task list: a property grid lists
 * each column's name, data type, role and description, and a data grid below shows the rows of a
 * single DataTable. Setting ListInfo decides whether the list is local and editable, and whether
 * Save is enabled. ClientShow runs RefreshData, which on the first show loads or queries the
 * table, builds one CColumnProperty per column, assigns roles from the list info and builds both
 * grids. Adding, renaming, deleting and importing columns must keep m_Columns,
 * m_ColumnsSyncronized, table.Columns and the Tag of each gridData column in step. ClientHide and
 * ApplyChanges call FillColumns to write the roles and SQL types back into ListInfo, and
 * m_EditMode stops reloading until Save, Cancel or a different ListInfo resets it.
 */
namespace galriTra.CallCenter.Lists
{

    using System;
    using System.Data;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    //
    using lanvaria.Objects;
    using galriTra.Controls;
    using galriTra.CallCenter.Lists.Forms;

    /// <summary>
    /// The host forwards key presses through KeyDownFromMainForm and show/hide transitions through
    /// ClientShow and ClientHide; all editing happens on the private table field, which the caller
    /// reads back through ListDataTable.
    /// </summary>
    public class CCListDataExtended : System.Windows.Forms.UserControl, 
                                                                        IClientKeyDown, 
                                                                        IClientControl
    {
        /// <summary>
        /// Cast to int in the constructor to index the ClientColors arrays, and passed to
        /// EditColumnForm so the dialog uses the same colour group.
        /// </summary>
        private const galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.cgCallcenter;

        #region Контролы

        /// <summary>
        /// The right buttons are Save (tag 1, F2) and Cancel (tag 2, Esc), added once in the
        /// constructor; the left buttons, Import (tag 11) and Delete row (tag 12), are rebuilt by
        /// RefreshData and only exist for local lists.
        /// </summary>
        private galriTra.Controls.lanvariaButtonBar buttonBar;

        /// <summary>
        /// Order matters: an index here equals the matching row of gridColumns, and RefreshData
        /// keeps it equal to the index in its columnNames list while roles are assigned.
        /// </summary>
        private ArrayList m_Columns = new ArrayList(); //используется как источник для grvColumns
        /// <summary>
        /// Keyed by lower-cased column name; SortedList.Add throws on a duplicate key, so the add
        /// paths check the name against existing columns first, and rename removes and re-adds the
        /// entry under the new key.
        /// </summary>
        private SortedList m_ColumnsSyncronized = new SortedList(); //используется для проверки на допустимость дубликатов столбцов

        /// <summary>
        /// Snapshot of m_Columns taken at the end of a load, and only for local lists; ApplyChanges
        /// compares the current columns against it.
        /// </summary>
        private ArrayList m_ListColumns = new ArrayList(); // массива столбцов на момент загрузки

        private galriTra.Controls.lanvariaLabel lblColProps;
        private System.ComponentModel.Container components = null;
        private galriTra.Controls.lanvariaBevel lanvariaBevel1;
        private galriTra.Controls.lanvariaButton btnAddColumn;
        private galriTra.Controls.lanvariaButton btnRenameColumn;
        private galriTra.Controls.lanvariaButton btnDeleteColumn;
        private galriTra.Controls.lanvariaLabel lblData;
        /// <summary>
        /// Bound to m_Columns; each row is one CColumnProperty, edited in place through the combo
        /// boxes created in InitializeGridControl.
        /// </summary>
        private galriTra.Controls.lanvariaGridUI gridColumns;
        /// <summary>
        /// Bound to table; each of its columns carries the matching CColumnProperty in Tag, which
        /// is how SetChangedColumn and btnDeleteColumn_Click find it.
        /// </summary>
        private galriTra.Controls.StandardGrid gridData;
        /// <summary>
        /// Attached to gridData only for local lists, so export, import and row deletion from the
        /// menu are not offered for query or external data.
        /// </summary>
        private System.Windows.Forms.ContextMenu contextMenu;
        private System.Windows.Forms.MenuItem menuExport;
        private System.Windows.Forms.MenuItem menuImport;
        private System.Windows.Forms.MenuItem menuAbortSort;
        private System.Windows.Forms.MenuItem mniExportToCsv;
        private System.Windows.Forms.MenuItem mniExportToHtml;
        private System.Windows.Forms.MenuItem mniExportToText;
        private System.Windows.Forms.MenuItem mniDeleteAll;
        private System.Windows.Forms.MenuItem mniDeleteEmptyRows;
        private System.Windows.Forms.MenuItem mniDeleteRow;
        private System.Windows.Forms.MenuItem menuItem3;
        #endregion
        /// <summary>
        /// Assigning a different object clears m_EditMode so the next RefreshData reloads
        /// everything; assigning the same object again keeps the current edits. Null counts as a
        /// local list with Save disabled.
        /// </summary>
        public lanvaria.Objects.CTaskListInfo ListInfo
        {
            get
            {
                return m_ListInfo;
            }
            set
            {
                // если меняется задача, то форма заново загружается в первый раз
                if (m_ListInfo != value)
                    m_EditMode = false;
                m_ListInfo = value;

                bool bJustCreated = false;
                bool bHasPrivilege = false;

                if (m_ListInfo != null)
                {
                    // A list that was just created may always be saved; otherwise saving requires
                    // the call-list edit privilege in UserPrivileges.
                    bJustCreated = m_ListInfo.IsJustCreated;
                    if (m_ListInfo.UserPrivileges != null)
                        bHasPrivilege = m_ListInfo.UserPrivileges.Contains(PolicyConstants.PrivilegeId_CalllistEdit);
                }

                bool bEnable = bJustCreated || bHasPrivilege;

                // Tag 1 is the Save button added in the constructor; the handler also disables and
                // re-enables it around each press.
                buttonBar.ChangeButtonEnable(1, bEnable);

                // Starts true so that a null ListInfo leaves the control in local mode; otherwise
                // only TableLocal, TableJoin and Exchange lists are local.
                m_IsLocalList = true;
                if (m_ListInfo != null)
                    m_IsLocalList = (m_ListInfo.Type == ETaskListType.TableLocal || m_ListInfo.Type == ETaskListType.TableJoin || m_ListInfo.Type == ETaskListType.Exchange);
            }
        }
        /// <summary>
        /// Raised from buttonBar_OnButtonPressed with a null sender and null arguments, so handlers
        /// must not rely on either.
        /// </summary>
        public event EventHandler CancelClick;
        public event EventHandler SaveClick;

        /// <summary>
        /// For non-local lists the getter returns null even though table holds the query result, so
        /// callers only get data back that the user could edit. The setter replaces the table
        /// without reloading; the next RefreshData decides by TableName whether to refill it.
        /// </summary>
        public System.Data.DataTable ListDataTable
        {
            get
            {
                if (m_IsLocalList)
                {
                    return table;
                }
                return null;
            }
            set { table = value; }
        }

        /// <summary>
        /// Write-only count used for the data label. Negative input is clamped, e.g. -5 is stored
        /// as 0; counts above 10 switch the external-data labels to the "first 10 rows" wording.
        /// </summary>
        public int TotalRowCount
        {
            set
            {
                m_TotalRowCount = Math.Max(0, value);
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it show up in
        /// gridColumns after its next refresh.
        /// </summary>
        public ArrayList Columns
        {
            get
            {
                return m_Columns;
            }
        }

        public galriTra.Controls.lanvariaGridUI GrvColumns
        {
            get { return gridColumns; }
        }

        /// <summary>
        /// Returns null when no row is focused or the handle is invalid, for example when the grid
        /// is empty.
        /// </summary>
        internal CColumnProperty GetCurrentColumnProperty()
        {
            int nSelectedRowNum = gridColumns.FocusedRowHandle;
            if (!gridColumns.IsValidRowHandle(nSelectedRowNum))
                return null;

            return gridColumns.GetRow(nSelectedRowNum) as CColumnProperty;
        }

        /// <summary>
        /// Set by RefreshData from the column count of table before any clearing or querying, so it
        /// reports whether the caller supplied a table that already had columns.
        /// </summary>
        public bool ExistLocalTable
        {
            get { return m_bExistLocalTable; }
        }

        #region Данные
        
        private CTaskListInfo m_ListInfo;
        
        /// <summary>
        /// False until the first full RefreshData completes; while true, RefreshData only updates
        /// button and menu state and leaves the loaded columns and edits alone.
        /// </summary>
        private bool m_EditMode;
        private bool m_bExistLocalTable;
        private bool m_IsLocalList = true;
        /// <summary>
        /// The one table that gridData shows and that every column operation and import changes.
        /// </summary>
        private DataTable table = new System.Data.DataTable();

        private int m_TotalRowCount;

        private galriTra.Controls.ORepositoryItemTextBox txtEdit;
        private galriTra.Controls.ORepositoryItemComboBox cbxTypData;
        private galriTra.Controls.ORepositoryItemComboBox cbxType;
        private galriTra.Controls.OGrid2.CDataColumn colName;
        private galriTra.Controls.OGrid2.CDataColumn colTypData;
        private galriTra.Controls.OGrid2.CDataColumn colType;
        private galriTra.Controls.OGrid2.CDataColumn colDescr;
        /// <summary>
        /// One dialog shared by add and rename; each click sets Caption, IsEditNew, CanSetDefault
        /// and Type before PrepareShowing and ShowDialog.
        /// </summary>
        private EditColumnForm FormEdit;

        /// <summary>
        /// Prefix joined to every localisation key this control asks Lang.Get for.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.lists.";
        #endregion
        public CCListDataExtended()
        {
            // InitializeComponent must run first because it creates buttonBar, the grids and the
            // menus that the later steps configure.
            InitializeComponent();

            // Creates the grid columns before SetLanguage runs, since SetLanguage writes their
            // captions and would otherwise hit null fields.
            InitializeGridControl();
            SetLanguage();

            //String - это значения ButtonProperty.Text 
            //(на данный момент они зарезервированы в коде в виде строк)
            string sButtonText = "";
            sButtonText = Lang.Get("cli.buttons.save", "Сохранить");
            // Tag 1 must match ChangeButtonEnable(1, ...) in the ListInfo setter and case 1 in
            // buttonBar_OnButtonPressed.
            buttonBar.RightButtons.Add(new ButtonProperty(sButtonText, "F2", Keys.F2, 1));
            sButtonText = Lang.Get("cli.buttons.cancel", "Отмена");
            buttonBar.RightButtons.Add(new ButtonProperty(sButtonText, "Esc", Keys.Escape, 2));
            // The colour group enum value doubles as the index into every ClientColors array used
            // below.
            int nGrpIndex = (int)m_ColorGroup;

            this.buttonBar.ColorGroup = EColorGroup.cgCallcenter;

            this.gridData.ColorGroup = EColorGroup.cgCallcenter;

            this.gridColumns.ColorGroup = EColorGroup.cgCallcenter;

            this.txtEdit.ColorGroup = EColorGroup.cgCallcenter;

            this.cbxType.UseColorGroup = true;
            this.cbxType.ColorGroup = EColorGroup.cgCallcenter;

            this.cbxTypData.UseColorGroup = true;
            this.cbxTypData.ColorGroup = EColorGroup.cgCallcenter;

            // Overwrites the fixed colours set by the designer with the colour group's palette;
            // the designer sets UseColorGroup to false on these buttons, so the colours are set
            // one by one here.
            this.btnRenameColumn.BackColor = ClientColors.c_ButtonBackColor[nGrpIndex];
            this.btnRenameColumn.BackColor2 = ClientColors.c_ButtonBackTopColor[nGrpIndex];
            this.btnRenameColumn.BackColor3 = ClientColors.c_ButtonBackTopDownColor[nGrpIndex];
            this.btnRenameColumn.BorderColor = ClientColors.c_ButtonBorderColor[nGrpIndex];

            this.btnAddColumn.BackColor = ClientColors.c_ButtonBackColor[nGrpIndex];
            this.btnAddColumn.BackColor2 = ClientColors.c_ButtonBackTopColor[nGrpIndex];
            this.btnAddColumn.BackColor3 = ClientColors.c_ButtonBackTopDownColor[nGrpIndex];
            this.btnAddColumn.BorderColor = ClientColors.c_ButtonBorderColor[nGrpIndex];

            this.btnDeleteColumn.BackColor = ClientColors.c_ButtonBackColor[nGrpIndex];
            this.btnDeleteColumn.BackColor2 = ClientColors.c_ButtonBackTopColor[nGrpIndex];
            this.btnDeleteColumn.BackColor3 = ClientColors.c_ButtonBackTopDownColor[nGrpIndex];
            this.btnDeleteColumn.BorderColor = ClientColors.c_ButtonBorderColor[nGrpIndex];

            this.lanvariaBevel1.LineColor = ClientColors.c_MainColor[nGrpIndex];
            // Created last, after the colour setup, and given this control as its owner argument.
            FormEdit = new EditColumnForm(m_ColorGroup, this);
        }

        /// <summary>
        /// Builds the four columns of the property grid and hooks the editor events; the "#"
        /// captions are placeholders that SetLanguage replaces.
        /// </summary>
        private void InitializeGridControl()
        {
            txtEdit = new galriTra.Controls.ORepositoryItemTextBox();
            cbxTypData = new galriTra.Controls.ORepositoryItemComboBox();
            cbxTypData.EditValueChanged += new System.EventHandler(this.cbxTypData_EditValueChanged);
            cbxType = new galriTra.Controls.ORepositoryItemComboBox();

            // FieldName binds each column to a CColumnProperty property: Name, DataType, Type and
            // Description. The name column has no ColumnEdit, because renaming goes through the
            // dialog.
            this.colName = new galriTra.Controls.OGrid2.CDataColumn();
            this.colName.Caption = "#Столбец";
            this.colName.FieldName = "Name";
            this.colName.Name = "colName";
            this.colName.HighLighted = true;
            
            this.colTypData = new galriTra.Controls.OGrid2.CDataColumn();
            this.colTypData.Caption = "#Тип данных";
            this.colTypData.FieldName = "DataType";
            this.colTypData.Name = "colTypData";
            // Data type and role are chosen from combo boxes whose items gridColumns_ShowingEditor
            // rebuilds each time an editor opens, so the choices depend on the focused row.
            this.colTypData.ColumnEdit = cbxTypData;
            this.colTypData.HideEditor = true;

            this.colType = new galriTra.Controls.OGrid2.CDataColumn();
            this.colType.Caption = "#Назначение";
            this.colType.FieldName = "Type";
            this.colType.Name = "colType";
            this.colType.ColumnEdit = cbxType;
            this.colType.HideEditor = true;

            this.colDescr = new galriTra.Controls.OGrid2.CDataColumn();
            this.colDescr.Caption = "#Описание";
            this.colDescr.FieldName = "Description";
            this.colDescr.Name = "colDescr";
            this.colDescr.ColumnEdit = txtEdit;

			// Turns sorting off, replacing the designer's true; gridColumns_CellValueChanged
			// indexes Columns by the focused row handle, which only matches while rows stay in
			// m_Columns order.
			this.gridColumns.AllowSort = false;
            this.gridColumns.Columns = new OGrid2.CDataColumn[] { colName, 
                                                                        colTypData, 
                                                                        colType, 
                                                                        colDescr};
			this.gridColumns.TabIndex = 2;
            // ShownEditor and HiddenEditor track m_ShownCellEditor for Escape handling;
            // ShowingEditor filters the combo items or cancels the edit; CellValueChanged applies
            // role and type changes to the table.
            this.gridColumns.ShownEditor += new System.EventHandler(this.gridColumns_ShownEditor);
            this.gridColumns.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridColumns_ShowingEditor);
            this.gridColumns.CellValueChanged += new OGrid2.CellValueChangedEventHandler(this.gridColumns_CellValueChanged);	
			this.gridColumns.HiddenEditor += new System.EventHandler(this.gridColumns_HiddenEditor);
			// Focus changes enable or disable the rename button depending on the focused column's
			// role.
			this.gridColumns.FocusedRowChanged += new OGrid2.FocusedRowChangedEventHandler(this.gridColumns_SelectedIndexChanged);
			// A high tab index keeps the data grid after the column editors in tab order.
			this.gridData.TabIndex = 100;
		}

		/// <summary>
		/// Only the designer container is disposed here; child controls are disposed by the base
		/// UserControl.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CCListDataExtended));
			this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
			this.lblColProps = new galriTra.Controls.lanvariaLabel();
			this.btnRenameColumn = new galriTra.Controls.lanvariaButton();
			this.btnAddColumn = new galriTra.Controls.lanvariaButton();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.lblData = new galriTra.Controls.lanvariaLabel();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuExport = new System.Windows.Forms.MenuItem();
			this.mniExportToCsv = new System.Windows.Forms.MenuItem();
			this.mniExportToHtml = new System.Windows.Forms.MenuItem();
			this.mniExportToText = new System.Windows.Forms.MenuItem();
			this.menuImport = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuAbortSort = new System.Windows.Forms.MenuItem();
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
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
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
			this.lblColProps.Size = new System.Drawing.Size(115, 13);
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
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.LineBottom;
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
			this.lblData.Size = new System.Drawing.Size(239, 13);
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
																						this.mniExportToCsv,
																						this.mniExportToHtml,
																						this.mniExportToText});
			this.menuExport.Text = "#Экспорт данных";
			// 
			// mniExportToCsv
			// 
			this.mniExportToCsv.Index = 0;
			this.mniExportToCsv.Text = "CSV";
			this.mniExportToCsv.Click += new System.EventHandler(this.mniExport_Click);
			// 
			// mniExportToHtml
			// 
			this.mniExportToHtml.Index = 1;
			this.mniExportToHtml.Text = "HTML";
			this.mniExportToHtml.Click += new System.EventHandler(this.mniExport_Click);
			// 
			// mniExportToText
			// 
			this.mniExportToText.Index = 2;
			this.mniExportToText.Text = "Text";
			this.mniExportToText.Click += new System.EventHandler(this.mniExport_Click);
			// 
			// menuImport
			// 
			this.menuImport.Index = 1;
			this.menuImport.Text = "#Импортировать из файла";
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
			this.gridData.ColorGroup = galriTra.Controls.EColorGroup.cgCallcenter;
			this.gridData.FocusedRowHandle = -1;
			this.gridData.Location = new System.Drawing.Point(16, 208);
			this.gridData.Name = "gridData";
			this.gridData.ReadOnly = false;
			this.gridData.Size = new System.Drawing.Size(608, 205);
			this.gridData.TabIndex = 18;
			// 
			// gridColumns
			// 
			this.gridColumns.AllowColumnResize = true;
			this.gridColumns.AllowSort = true;
			this.gridColumns.AllowToolTip = false;
			this.gridColumns.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gridColumns.BackColor = System.Drawing.Color.White;
			this.gridColumns.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridColumns.BorderWidth = 1;
			this.gridColumns.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.gridColumns.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridColumns.DataSource = null;
			this.gridColumns.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.gridColumns.DisabledForeColor = System.Drawing.Color.Gray;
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
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Lang.Get takes a key and the fallback text shown when no translation exists.
		/// </summary>
		private void SetLanguage()
		{
			lblColProps.Text = Lang.Get(m_LangPref+"label.columnproperties", "Свойства столбцов:");
			colName.Caption = Lang.Get(m_LangPref+"table.column", "Столбец");
			colTypData.Caption = Lang.Get(m_LangPref+"table.datatype", "Тип данных");
			colType.Caption = Lang.Get(m_LangPref+"table.sensetype", "Назначение");
			colDescr.Caption = Lang.Get(m_LangPref+"table.description", "Описание");
            this.btnRenameColumn.Text = Lang.Get(m_LangPref + "commands.btnchangecol", "Изменить столбец");
			this.btnAddColumn.Text = Lang.Get(m_LangPref+"commands.btnaddcol", "Добавить");
			this.btnDeleteColumn.Text = Lang.Get(m_LangPref+"commands.btnremovecol", "Удалить");			
			this.mniDeleteRow.Text = Lang.Get(m_LangPref+"commands.btnremoverow", "Удалить строку");			
			lblData.Text = Lang.Get(m_LangPref+"label.resultsetexttable", "Результат выполнения запроса:");
			menuExport.Text = Lang.Get(m_LangPref+"commands.export", "Экспорт данных");
			menuImport.Text = Lang.Get(m_LangPref+"commands.importfile", "Импортировать из файла");
			menuAbortSort.Text = Lang.Get(m_LangPref+"commands.abortsort", "Отменить сортировку");
			mniDeleteAll.Text = Lang.Get(m_LangPref+"commands.deleteall", "Удалить все");
			mniDeleteEmptyRows.Text = Lang.Get(m_LangPref+"commands.deleteempty", "Удалить пустые строки");

			// These are static, so the role names are shared by every CColumnProperty and every
			// instance of this control; the Type combo in gridColumns_ShowingEditor offers exactly
			// these strings.
			CColumnProperty.IdString = Lang.Get(m_LangPref+"colsensetypes.id", "Идентификатор");
			CColumnProperty.PhoneString = Lang.Get(m_LangPref+"colsensetypes.phone", "Телефон");
			CColumnProperty.NameString = Lang.Get(m_LangPref+"colsensetypes.name", "Наименование");
			CColumnProperty.InfoString = Lang.Get(m_LangPref+"colsensetypes.info", "Информационное поле");
			CColumnProperty.OperatorString = Lang.Get(m_LangPref+"colsensetypes.operator", "Закрепленный оператор");
            CColumnProperty.SkillTagsString = Lang.Get(m_LangPref + "colsensetypes.skilltags", "Skill-тэги");
        }

		/// <summary>
		/// Escape while a cell editor is open only clears the flag and is not passed on, so it
		/// closes the editor instead of reaching the Cancel button (tag 2). Ctrl+V pastes rows into
		/// local lists, and any other key goes to buttonBar, which maps the button shortcuts.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape && m_ShownCellEditor)
			{
				m_ShownCellEditor = false;
			}else if (e.KeyData == (Keys.V | Keys.Control)) // ctrl-V
				PasteFromExcel();
			else if (buttonBar != null)
				buttonBar.KeyDownFromMainForm(e);
		}

        /// <summary>
        /// Runs on every ClientShow. The first part always reapplies local/remote UI state; the
        /// load part runs only when m_EditMode is false, then sets it to true.
        /// </summary>
        private void RefreshData()
        {
            // Without list info there is nothing to load, and the buttons keep their previous
            // state.
            if (m_ListInfo == null)
                return;

            // Column editing, row editing and the context menu are available only for local lists.
            btnAddColumn.Enabled = m_IsLocalList;
            btnDeleteColumn.Enabled = btnAddColumn.Enabled;
            btnRenameColumn.Enabled = btnAddColumn.Enabled;
            gridData.ReadOnly = !m_IsLocalList;
            gridData.ContextMenu = m_IsLocalList ? contextMenu : null;

            // Cleared every time so that switching from a local list to a remote one removes the
            // Import and Delete row buttons.
            buttonBar.LeftButtons.Clear();
            if (m_IsLocalList)
            {
                string sButtonText = Lang.Get(m_LangPref + "buttons.import", "Импортировать");
                buttonBar.LeftButtons.Add(new ButtonProperty(sButtonText, "Ctrl+I", Keys.I | Keys.Control, 11));
                sButtonText = Lang.Get(m_LangPref + "buttons.deleterow", "Удалить запись");
                buttonBar.LeftButtons.Add(new ButtonProperty(sButtonText, "Ctrl+Del", Keys.Delete | Keys.Control, 12));
            }
            mniDeleteAll.Visible = m_IsLocalList;
            mniDeleteEmptyRows.Visible = m_IsLocalList;

            // в режиме редактирования данные повторно не загружаются
            if (m_EditMode)
                return;

            // Taken before the table is cleared below, so it reflects the table the caller passed
            // in through ListDataTable.
            m_bExistLocalTable = table.Columns.Count != 0;
            // Filled by reference by the query call; a non-null value makes the method show an
            // error instead of binding the table.
            Exception queryError = null;
            // BeginUpdate is paired with EndUpdate in finally so the grid is not left frozen if
            // loading throws.
            gridColumns.BeginUpdate();
            try
            {
                // Unbinds the old column list before rebuilding, so the grid never shows
                // properties that no longer exist.
                m_Columns.Clear();
                m_ColumnsSyncronized.Clear();
                gridColumns.RefreshDataSource();

                bool bIdExists = false;
                // Only a table named "Table1" is emptied and refilled from the server; a table
                // with any other name is used as it is.
                if (table.TableName.Equals("Table1"))
                {
                    table.Clear();
                    table.Columns.Clear();
                    // Example: a TableLocal list with a non-empty JoinedTable counts as joined; a
                    // Query list with an empty Query string is neither, so the table stays empty.
                    bool bJoined = m_ListInfo.JoinedTable != "" && m_ListInfo.Type != ETaskListType.Query && m_ListInfo.Type != ETaskListType.Exchange;
                    bool bQuery = (m_ListInfo.Type == ETaskListType.Exchange || m_ListInfo.Type == ETaskListType.Query) && m_ListInfo.Query != "";
                    if (bJoined || bQuery)
                        ClientStatic.CP.CallCenter_List_GetQuery(m_ListInfo, ref table, ref queryError);
                }

                // Lower-cased, trimmed captions in table order; the list index equals the
                // m_Columns index, and the role lookups below rely on that.
                ArrayList columnNames = new ArrayList();
                m_Columns.Clear();
                m_ColumnsSyncronized.Clear();
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    DataColumn column = table.Columns[i];
                    columnNames.Add(column.Caption.ToLower().Trim());
                    CColumnProperty cp = new CColumnProperty(column.Caption);
                    m_Columns.Add(cp);
                    // The key is the lower-cased caption, so two captions differing only in case
                    // would hit SortedList's duplicate-key rule here.
                    m_ColumnsSyncronized.Add(column.Caption.ToLower(), cp);

                    // Sizes are saved by position, so entry i belongs to the i-th table column;
                    // int.Parse throws on any non-numeric entry.
                    if (m_ListInfo.ColumnsSqlTypeSize.Count > i && m_ListInfo.ColumnsSqlTypeSize[i] != string.Empty)
                        cp.DataTypeSize = int.Parse(m_ListInfo.ColumnsSqlTypeSize[i]);

                    // For external tables and queries the type comes from the result column's .NET
                    // type, e.g. long gives Int, decimal gives Float, and any unlisted type such
                    // as byte[] falls back to NVarchar.
                    if (m_ListInfo.Type == ETaskListType.TableExternal || m_ListInfo.Type == ETaskListType.Query)
                    {
                        // тип данных определяется по типу столбца полученной таблицы
                        Type type = column.DataType;
                        if (type == typeof(Guid))
                            cp.СolumnDataType = EColumnDataType.Uniqueidentifier;
                        else if (type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong)
                            || type == typeof(short) || type == typeof(ushort) || type == typeof(byte))
                            cp.СolumnDataType = EColumnDataType.Int;
                        else if (type == typeof(string))
                            cp.СolumnDataType = EColumnDataType.NVarchar;
                        else if (type == typeof(bool))
                            cp.СolumnDataType = EColumnDataType.Bit;
                        else if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
                            cp.СolumnDataType = EColumnDataType.Float;
                        else if (type == typeof(DateTime))
                            cp.СolumnDataType = EColumnDataType.Datetime;
                        else
                            cp.СolumnDataType = EColumnDataType.NVarchar;
                    }
                    else if (m_ListInfo.ColumnsSqlType.Count > i && m_ListInfo.ColumnsSqlType[i] != string.Empty)
                    {
                        // The saved string must be the exact name of an EColumnDataType member,
                        // because Enum.Parse throws otherwise; FillColumns writes these names with
                        // ToString, so a round trip matches.
                        cp.СolumnDataType = (EColumnDataType)Enum.Parse(typeof(EColumnDataType), m_ListInfo.ColumnsSqlType[i]);
                    }

                    // For a local table supplied by the caller, the real DataColumn type overrides
                    // the saved type. An auto-increment int column becomes the Id; strings with
                    // MaxLength up to 4000 become NVarchar carrying that size, which includes the
                    // unlimited default of -1, and longer strings become NText.
                    if (!m_EditMode && m_bExistLocalTable && m_IsLocalList)
                    {
                        if (column.DataType == typeof(int))
                        {
                            cp.СolumnDataType = EColumnDataType.Int;
                            if (column.AutoIncrement)
                            {
                                cp.ColumnType = EColumnType.Id;
                                bIdExists = true;
                            }
                        }
                        else if (column.DataType == typeof(double))
                            cp.СolumnDataType = EColumnDataType.Float;
                        else if (column.DataType == typeof(string) && column.MaxLength <= 4000)
                        {
                            cp.СolumnDataType = EColumnDataType.NVarchar;
                            cp.DataTypeSize = column.MaxLength;
                        }
                        else if (column.DataType == typeof(string))
                            cp.СolumnDataType = EColumnDataType.NText;
                        else if (column.DataType == typeof(Guid))
                            cp.СolumnDataType = EColumnDataType.Uniqueidentifier;
                        else if (column.DataType == typeof(bool))
                            cp.СolumnDataType = EColumnDataType.Bit;
                        else if (column.DataType == typeof(DateTime))
                            cp.СolumnDataType = EColumnDataType.Datetime;
                    }
                }

                // Roles are applied in a fixed order: Information, Id, Name, Operator, SkillTags,
                // Phone. A later match overwrites an earlier one, so a column listed both as
                // viewed and as phone ends up as Phone but keeps its description.
                // ColumnsViewedDescription is read at the same index, so it must be at least as
                // long as ColumnsViewed.
                for (int i = 0; i < m_ListInfo.ColumnsViewed.Count; i++)
                {
                    int index = columnNames.IndexOf(m_ListInfo.ColumnsViewed[i].ToLower().Trim());
                    if (index >= 0)
                    {
                        CColumnProperty cp = m_Columns[index] as CColumnProperty;
                        cp.ColumnType = EColumnType.Information;
                        cp.Description = m_ListInfo.ColumnsViewedDescription[i];
                    }
                }

                // A saved Id column is honoured only if its data type is Int; a name that matches
                // no column is ignored.
                if (m_ListInfo.ColumnId != string.Empty)
                {
                    int index = columnNames.IndexOf(m_ListInfo.ColumnId.ToLower().Trim());
                    if (index >= 0)
                    {
                        CColumnProperty cp = m_Columns[index] as CColumnProperty;
                        if (cp.СolumnDataType == EColumnDataType.Int)
                            cp.ColumnType = EColumnType.Id;
                    }
                }

                // A name column must hold text, so it is taken only when the column is NVarchar or
                // NText.
                if (m_ListInfo.ColumnName != string.Empty)
                {
                    int index = columnNames.IndexOf(m_ListInfo.ColumnName.ToLower().Trim());
                    if (index >= 0)
                    {
                        CColumnProperty cp = m_Columns[index] as CColumnProperty;
                        if (cp.СolumnDataType == EColumnDataType.NVarchar || cp.СolumnDataType == EColumnDataType.NText)
                            cp.ColumnType = EColumnType.Name;
                    }
                }

                // The operator column must be Uniqueidentifier; any other type leaves the role
                // unset.
                if (m_ListInfo.ColumnOperator != string.Empty)
                {
                    int index = columnNames.IndexOf(m_ListInfo.ColumnOperator.ToLower().Trim());
                    if (index >= 0)
                    {
                        CColumnProperty cp = m_Columns[index] as CColumnProperty;
                        if (cp.СolumnDataType == EColumnDataType.Uniqueidentifier)
                            cp.ColumnType = EColumnType.Operator;
                    }
                }

                // Skill tags need a text type, the same rule as for the name column.
                if (m_ListInfo.ColumnSkillTags != string.Empty)
                {
                    int index = columnNames.IndexOf(m_ListInfo.ColumnSkillTags.ToLower().Trim());
                    if (index >= 0)
                    {
                        CColumnProperty cp = m_Columns[index] as CColumnProperty;
                        if (cp.СolumnDataType == EColumnDataType.NVarchar || cp.СolumnDataType == EColumnDataType.NText)
                            cp.ColumnType = EColumnType.SkillTags;
                    }
                }

                // Several phone columns are allowed, each either NVarchar or Int.
                foreach (string phoneColumn in m_ListInfo.ColumnsPhone)
                {
                    int index = columnNames.IndexOf(phoneColumn.ToLower().Trim());
                    if (index >= 0)
                    {
                        CColumnProperty cp = m_Columns[index] as CColumnProperty;
                        if (cp.СolumnDataType == EColumnDataType.NVarchar || cp.СolumnDataType == EColumnDataType.Int)
                            cp.ColumnType = EColumnType.Phone;
                    }
                }

                //-- в локальной таблице обязателен столбец-идентификатор
                if ((columnNames.Count == 0 || !bIdExists) && m_IsLocalList)
                {
                    // bIdExists is set only by the auto-increment check above, so a local list
                    // without such a column gets a new one. The name tries Id, _Id, __Id and
                    // ___Id, then adds "_" and a 32-digit GUID; for example, with Id and _Id taken
                    // the result is __Id.
                    string idName = "Id";
                    for (int attempt = 0; attempt < 3 && table.Columns.Contains(idName); attempt++)
                        idName = "_" + idName;
                    if (table.Columns.Contains(idName))
                        idName = idName + "_" + Guid.NewGuid().ToString("N");

                    CColumnProperty idProperty = new CColumnProperty(idName, EColumnDataType.Int, EColumnType.Id, "");
                    m_Columns.Add(idProperty);
                    m_ColumnsSyncronized.Add(idProperty.Name.ToLower(), idProperty);
                    // The column is auto-increment starting at 1 with step 1, which is what makes
                    // it an Id here and hides it in gridData.
                    DataColumn idColumn = table.Columns.Add(idName, typeof(int));
                    idColumn.AutoIncrement = true;
                    idColumn.AutoIncrementSeed = 1;
                    idColumn.AutoIncrementStep = 1;
                }

                // The snapshot holds the same property objects, not copies, so later edits to a
                // property are visible through both lists.
                m_ListColumns.Clear();
                if (m_IsLocalList)
                    m_ListColumns.AddRange(m_Columns);

                gridColumns.DataSource = m_Columns;
                // Data types of external tables and queries come from the result set, so the data
                // type column is hidden for them.
                colTypData.Visible = !(m_ListInfo.Type == ETaskListType.TableExternal || m_ListInfo.Type == ETaskListType.Query);
            }
            finally
            {
                gridColumns.EndUpdate();
            }

            //------- грид
            gridData.ClearColumns();
            // Rebuilds the data grid from m_Columns in order; each column's Tag links back to its
            // property, and Id columns are hidden only for local lists.
            foreach (CColumnProperty cp in m_Columns)
            {
                galriTra.Controls.StandardGrid.CDataColumn dataColumn = gridData.AddColumn(cp.Name);
                dataColumn.Caption = cp.Name;
                dataColumn.Tag = cp;
                dataColumn.Visible = cp.ColumnType != EColumnType.Id || !m_IsLocalList;
            }

            // Labels: local lists show the local-record text; otherwise, counts above 10 use the
            // "first 10" wording. For example, a query with m_TotalRowCount 25 gets the first-10
            // text with 25 filled into {0}.
            if (queryError == null)
            {
                gridData.DataSource = table;
                gridData.BuildSpecifiedColumns();

                string text;
                if (m_IsLocalList)
                    text = Lang.Get(m_LangPref + "label.resultsetlocal", "Записи локальной таблицы ({0}):");
                else if (m_ListInfo.Type == ETaskListType.Query)
                    text = m_TotalRowCount <= 10
                        ? Lang.Get(m_LangPref + "label.resultsetextquery", "Результат выполнения запроса ({0}):")
                        : Lang.Get(m_LangPref + "label.resultsetextquery10", "Первые 10 записей результата выполнения запроса ({0}):");
                else
                    text = m_TotalRowCount <= 10
                        ? Lang.Get(m_LangPref + "label.resultsetexttable", "Записи прикрепленной таблицы ({0}):")
                        : Lang.Get(m_LangPref + "label.resultsetexttable10", "Первые 10 записей прикрепленной таблицы ({0}):");
                lblData.Text = string.Format(text, TextRuler.GetLangNumber(m_TotalRowCount, false, ENumberText.Rows));
            }
            else
            {
                // On a query error the table is not bound to gridData; the columns built above
                // stay, and the label falls back to a plain caption.
                string message = "Ошибка при выполнении запроса \n{0}";
                message = Lang.Get(m_LangPref + "notify.queryerror", message);
                message = string.Format(message, queryError.Message);
                lanvariaMB.ShowError(message);
                lblData.Text = Lang.Get(m_LangPref + "label.resultseterror", "Данные:");
            }
            // Set even after an error, so the next show does not repeat the query until Save,
            // Cancel or a new ListInfo resets it.
            m_EditMode = true;
        }
        
		/// <summary>
		/// Writes the column roles back through FillColumns, then refuses with an alert when
		/// columns exist but none has a role. An empty column list passes and returns true.
		/// </summary>
		public bool ApplyChanges()
		{
            int typedColumnsCount = 0;
			FillColumns(out typedColumnsCount);

			if (m_Columns.Count > 0 && typedColumnsCount == 0)
			{
                string message = "Не назначены свойства столбцов";
                message = Lang.Get(m_LangPref + "notify.colpropsnotset", message);
                lanvariaMB.ShowAlert(message);
				return false;
			}

			if (m_IsLocalList)
			{													
				// Collects the properties added since the load by comparing against the
				// m_ListColumns snapshot with ArrayList.Contains.
				ArrayList newColumns = new ArrayList();
				ArrayList columnIds = new ArrayList();
				ArrayList columnPhones = new ArrayList();

				foreach (CColumnProperty newColumn in m_Columns)
				{
					if (!m_ListColumns.Contains(newColumn))
						newColumns.Add(newColumn);
				}				
			}
            return true;
		}

        /// <summary>
        /// Clears every role field of ListInfo and refills it from table.Columns in table order,
        /// looking each column up by its lower-cased ColumnName. Every table column needs an entry
        /// in m_ColumnsSyncronized. The three type lists get one entry per column, which keeps them
        /// parallel to the table and matches the positional reads in RefreshData.
        /// </summary>
        private void FillColumns(out int typedColumnsCount)
        {           
            m_ListInfo.ColumnId = "";
            m_ListInfo.ColumnName = "";
            m_ListInfo.ColumnOperator = "";
            m_ListInfo.ColumnSkillTags = "";
            m_ListInfo.ColumnsPhone.Clear();
            m_ListInfo.ColumnsViewed.Clear();
            m_ListInfo.ColumnsViewedDescription.Clear();
            m_ListInfo.ColumnsLanvariaType.Clear();
            m_ListInfo.ColumnsSqlType.Clear();
            m_ListInfo.ColumnsSqlTypeSize.Clear();

            typedColumnsCount = 0;
            CColumnProperty cp;            
            // typedColumnsCount counts columns with any role other than None; ApplyChanges uses it
            // to decide whether any role was set.
            foreach (DataColumn column in table.Columns)
            {
                cp = this.m_ColumnsSyncronized[column.ColumnName.ToLower()] as CColumnProperty;
                if (cp.ColumnType != EColumnType.None)
                {
                    ++typedColumnsCount;

                    switch (cp.ColumnType)
                    {
                        // The single-valued roles keep only one name, so if two columns share a
                        // role, the later column in table order wins.
                        case EColumnType.Id:
                            m_ListInfo.ColumnId = cp.Name;
                            break;
                        case EColumnType.Name:
                            m_ListInfo.ColumnName = cp.Name;
                            break;
                        case EColumnType.Operator:
                            m_ListInfo.ColumnOperator = cp.Name;
                            break;
                        case EColumnType.SkillTags:
                            m_ListInfo.ColumnSkillTags = cp.Name;
                            break;
                        case EColumnType.Phone:
                            m_ListInfo.ColumnsPhone.Add(cp.Name);
                            break;
                        // An Information column with no description stores its own name as the
                        // description, so the two viewed lists stay the same length.
                        case EColumnType.Information:
                            m_ListInfo.ColumnsViewed.Add(cp.Name);
                            m_ListInfo.ColumnsViewedDescription.Add(cp.Description == string.Empty ? cp.Name : cp.Description);
                            break;
                    }

                    // Any other typed column with a description is also added to the viewed list.
                    // For example, Phone column "tel" described as "Mobile" goes into ColumnsPhone
                    // and into ColumnsViewed with "Mobile".
                    if (cp.ColumnType != EColumnType.Information && cp.Description != string.Empty)
                    {
                        m_ListInfo.ColumnsViewed.Add(cp.Name);
                        m_ListInfo.ColumnsViewedDescription.Add(cp.Description);
                    }
                }

                // Written for every column, including ones with no role, so index i always
                // describes table column i.
                m_ListInfo.ColumnsLanvariaType.Add(cp.ColumnType.ToString());
                m_ListInfo.ColumnsSqlType.Add(cp.СolumnDataType.ToString());
                m_ListInfo.ColumnsSqlTypeSize.Add(Convert.ToString(cp.DataTypeSize));
            }
        }

        #region Переходы между формами

		/// <summary>
		/// Showing the control reloads only when m_EditMode is false; otherwise it just refreshes
		/// the button state.
		/// </summary>
		public void ClientShow()
		{
			this.RefreshData();
		}

		public void ClientHide()
		{
            // CloseEditor first commits any open cell edit so FillColumns sees it; any exception
            // is logged and the control still hides.
            try
            {
                int tmp;
                this.gridColumns.CloseEditor();
                this.FillColumns(out tmp);
            }
            catch (Exception ex) { ClientStatic.Log(ex); }
		}

        #endregion

		#region CRUD Столбцов

        /// <summary>
        /// Adds a new column from the dialog to the property list, the key index, the data grid and
        /// the table, in that order. The table column's .NET type follows the chosen data type.
        /// </summary>
        private void btnAddColumn_Click(object sender, EventArgs e)
        {
            string columnName;
            string message;
            string text = Lang.Get(m_LangPref + "editcolform.addheader", "Новый столбец");
            FormEdit.Caption = text; 
            FormEdit.IsEditNew = true;
            FormEdit.CanSetDefault = true;
            FormEdit.Type = m_ListInfo.Type;
            FormEdit.PrepareShowing();
            if (FormEdit.ShowDialog() == DialogResult.OK)
            {                
                columnName = FormEdit.CtrlEdit.ColName;
                // An empty name closes the dialog without adding anything.
                if (columnName == "")
                    return;
                // The duplicate check ignores case, matching the lower-cased keys of
                // m_ColumnsSyncronized, whose Add would otherwise throw.
                foreach (CColumnProperty columnProperty in m_Columns)
                {
                    if (columnProperty.Name.ToLower().Equals(columnName.ToLower()))
                    {                        
                        message = "Столбец с таким именем уже существует";
                        message = Lang.Get(m_LangPref + "notify.colnameexists", message);
                        lanvariaMB.ShowAlert(message);
                        return;
                    }
                }

                EColumnDataType colDataType = FormEdit.CtrlEdit.ColumnDataType;
                int size = FormEdit.CtrlEdit.ColDataSize;
                EColumnType dataType = FormEdit.CtrlEdit.ColumnType;
                string dValue = FormEdit.CtrlEdit.ColDefaultValue;
                    
                
                CColumnProperty newProperty = new CColumnProperty(columnName, colDataType, dataType, size, dValue, string.Empty);
                m_Columns.Add(newProperty);
                m_ColumnsSyncronized.Add(columnName.ToLower(), newProperty);
                // The DataSource is set again so the grid picks up the new row, then focus moves
                // to that last row.
                this.gridColumns.DataSource = m_Columns;
                this.gridColumns.FocusedRowHandle = m_Columns.Count - 1;
                
                //-- добавляем в датагрид
                galriTra.Controls.StandardGrid.CDataColumn dataColumn = gridData.AddColumn(columnName);
                dataColumn.Caption = columnName;
                dataColumn.Tag = m_Columns[m_Columns.Count - 1];
                dataColumn.Visible = true;

                // Each default value is converted to the column type; if conversion fails, the
                // error is swallowed and the column has no default. For example, "abc" for an Int
                // column or a malformed string for a Uniqueidentifier leaves the default unset.
                switch (FormEdit.CtrlEdit.ColumnDataType)
                {
                    case EColumnDataType.Int:
                        {
                            table.Columns.Add(columnName, typeof (int));
                            try { table.Columns[columnName].DefaultValue = Convert.ToInt32(FormEdit.CtrlEdit.ColDefaultValue); }
                            catch { }
                            break;
                        }
                    case EColumnDataType.Float:
                        {
                            table.Columns.Add(columnName, typeof (double));
                            try { table.Columns[columnName].DefaultValue = Convert.ToDouble(FormEdit.CtrlEdit.ColDefaultValue); }
                            catch { }
                            break;
                        }
                    case EColumnDataType.NVarchar:
                    case EColumnDataType.NText:
                        {
                            table.Columns.Add(columnName, typeof(string));
                            try { table.Columns[columnName].DefaultValue = Convert.ToString(FormEdit.CtrlEdit.ColDefaultValue); }
                            catch { }
                            break;
                        }
                    case EColumnDataType.Uniqueidentifier:
                        {
                            table.Columns.Add(columnName, typeof (Guid));
                            try { table.Columns[columnName].DefaultValue = new Guid(Convert.ToString(FormEdit.CtrlEdit.ColDefaultValue)); }
                            catch { }
                            break;
                        }
                    case EColumnDataType.Bit:
                        {
                            table.Columns.Add(columnName, typeof (bool));
                            try { table.Columns[columnName].DefaultValue = Convert.ToBoolean(FormEdit.CtrlEdit.ColDefaultValue); }
                            catch { }
                            break;
                        }
                    case EColumnDataType.Datetime:
                    {
                        table.Columns.Add(columnName, typeof (DateTime));
                        try { table.Columns[columnName].DefaultValue = Convert.ToDateTime(FormEdit.CtrlEdit.ColDefaultValue); }
                        catch { }
                        break;
                    }
                }
                // Rebuilds the data grid's visible columns so the column added above appears.
                this.gridData.BuildSpecifiedColumns();
            }
        }

        /// <summary>
        /// Applies the dialog's name, role, data type, size and default to the focused property and
        /// then to the table through SetChangedColumn. Nothing happens without a valid focused row.
        /// </summary>
        private void btnRenameColumn_Click(object sender, EventArgs e)
        {
            int nSelectedRowNum = gridColumns.FocusedRowHandle;
            if (!gridColumns.IsValidRowHandle(nSelectedRowNum))
                return;            

            string text = Lang.Get(m_LangPref + "editcolform.editheader", "Редактирование столбца");
            FormEdit.Caption = text;
            FormEdit.Type = m_ListInfo.Type;
            FormEdit.IsEditNew = false; FormEdit.CanSetDefault = false;
            FormEdit.PrepareShowing();
            if (FormEdit.ShowDialog() == DialogResult.OK)
            {
                // The property is read after the dialog closes, from the row handle captured
                // before it opened.
                CColumnProperty cp = gridColumns.GetRow(nSelectedRowNum) as CColumnProperty;
                string message;
                //если меняем имя используемого столбца или выбранному столбцу назначаем иное имя столбца, 
                //имя которого уже есть в списке используемых - вывод об ошибке и возврат в окно редактирования 
                if (m_ColumnsSyncronized.ContainsKey(FormEdit.CtrlEdit.ColName.ToLower()) 
                    && cp.Name.ToLower() != FormEdit.CtrlEdit.ColName.ToLower())
                {                    
                    // The new name clashes if it already exists as a key and belongs to another
                    // column; changing only the case of the column's own name passes, because the
                    // comparison is lower-cased.
                    message = "Столбец с таким именем уже существует";
                    message = Lang.Get(m_LangPref + "notify.colnameexists", message);
                    lanvariaMB.ShowAlert(message);
                    return;
                }
                //если столбец был переименован - в ObjectGrid идет обновление источника имен столбцов m_ColumnsSyncronized
                bool recreateColumn = false;
                string newName = FormEdit.CtrlEdit.ColName;
                if (cp.Name != newName)
                {                    
                    // Renaming re-keys the same property object under its new lower-cased name;
                    // the DataTable column is renamed later, in SetChangedColumn.
                    CColumnProperty columnProperty = m_ColumnsSyncronized[cp.Name.ToLower()] as CColumnProperty;
                    m_ColumnsSyncronized.Remove(cp.Name.ToLower());
                    m_ColumnsSyncronized.Add(newName.ToLower(), columnProperty);
                    recreateColumn = true;
                    cp.Name = newName;
                }

                // A change of role alone does not rebuild the column; only a new name or a new
                // data type sets recreateColumn.
                cp.ColumnType = FormEdit.CtrlEdit.ColumnType;
                if (cp.СolumnDataType != FormEdit.CtrlEdit.ColumnDataType)
                {
                    recreateColumn = true;
                    cp.СolumnDataType = FormEdit.CtrlEdit.ColumnDataType;
                }
                cp.DataTypeSize = FormEdit.CtrlEdit.ColDataSize;
                cp.DefaultValue = FormEdit.CtrlEdit.ColDefaultValue;

                this.SetChangedColumn(nSelectedRowNum, recreateColumn);
                gridColumns.RefreshRow(nSelectedRowNum);
            }
        }

        /// <summary>
        /// Finds the data grid column whose Tag is this property, renames the DataTable column to
        /// the property's name, and, if asked, rebuilds the column with the .NET type of the new
        /// data type. Called after a rename in the dialog and after a data type change in the grid.
        /// </summary>
        private void SetChangedColumn(int nSelectedRowNum, bool bNeedRecreateColumn)
        {
            CColumnProperty cp = gridColumns.GetRow(nSelectedRowNum) as CColumnProperty;
            galriTra.Controls.StandardGrid.CDataColumn dataColumn = null;
            for (int i = 0; i < gridData.Columns.Count; ++i)
            {
                galriTra.Controls.StandardGrid.CDataColumn column = (galriTra.Controls.StandardGrid.CDataColumn)gridData.Columns[i];
                if (column.Tag.Equals(cp))
                {
                    // The grid column still has the old name here, so the table column is looked
                    // up by it and renamed before the grid column itself is renamed.
                    table.Columns[column.ColumnName].ColumnName = cp.Name;
                    column.ColumnName = cp.Name;
                    column.Caption = cp.Name;
                    dataColumn = column;
                    break;
                }
            }
            // If no data grid column is tagged with this property, the table is left unchanged.
            if (dataColumn != null)
            {
                if (bNeedRecreateColumn)
                {
                    string columnName = cp.Name;
                    switch (cp.СolumnDataType)
                    {
                        case EColumnDataType.Int:
                            ReCreateColumn(table.Columns[columnName], typeof(int));
                            break;
                        case EColumnDataType.Float:
                            ReCreateColumn(table.Columns[columnName], typeof(double));
                            break;
                        case EColumnDataType.NVarchar:
                        case EColumnDataType.NText:
                            ReCreateColumn(table.Columns[columnName], typeof(string));
                            break;
                        case EColumnDataType.Uniqueidentifier:
                            ReCreateColumn(table.Columns[columnName], typeof(Guid));
                            break;
                        case EColumnDataType.Bit:
                            ReCreateColumn(table.Columns[columnName], typeof(bool));
                            break;
                        case EColumnDataType.Datetime:
                            ReCreateColumn(table.Columns[columnName], typeof(DateTime));
                            break;
                    }
                }

                //-- обновляем параметры столбца таблицы
                try
                {                    
                    // Exceptions from these settings are swallowed, for example when MaxLength is
                    // set below the length of a value already stored. An Id role makes the column
                    // auto-increment from 1 and hides it; any other role turns auto-increment off
                    // and shows the column.
                    if (cp.СolumnDataType == EColumnDataType.NVarchar)
                        table.Columns[cp.Name].MaxLength = cp.DataTypeSize;
                    if (cp.ColumnType == EColumnType.Id)
                    {
                        table.Columns[cp.Name].AutoIncrement = true;
                        table.Columns[cp.Name].AutoIncrementSeed = 1;
                        table.Columns[cp.Name].AutoIncrementStep = 1;
                        dataColumn.Visible = false;
                    }
                    else
                    {
                        table.Columns[cp.Name].AutoIncrement = false;
                        dataColumn.Visible = true;
                    }
                }
                catch { }
                this.gridData.BuildSpecifiedColumns();
            }
        }

        /// <summary>
        /// Replaces a table column with one of a new type under the same name. A temporary column
        /// named with a trailing "_" is added, values are copied row by row, the old column is
        /// removed and the temporary one takes its name, so the table must not already hold a
        /// column with that temporary name.
        /// </summary>
        private void ReCreateColumn(DataColumn col, Type type)
        {            
            string columnName = col.ColumnName;
            DataColumn column = table.Columns[columnName];
            DataColumn newColumn = table.Columns.Add(columnName + "_", type);
            // The property is found under the column's current name, so a rename must already have
            // re-keyed m_ColumnsSyncronized.
            CColumnProperty cp = m_ColumnsSyncronized[columnName.ToLower()] as CColumnProperty;
            if (cp.СolumnDataType == EColumnDataType.NVarchar)
            {
                newColumn.MaxLength = cp.DataTypeSize;
            }
            
            //--заполняем по умолчанию
            bool error = false;
            // The DataRow setter converts each value to the new type; the first value that fails
            // stops the copy. For example, converting NVarchar to Int with "12" then "x": "12"
            // copies and "x" sets error.
            foreach (DataRow row in table.Rows)
            {
                try
                {
                    row[newColumn] = row[column];
                }
                catch
                {
                    error = true;
                    break;
                }
            }

            // All constraints of the table are dropped, not just this column's, because ADO.NET
            // refuses to remove a column that takes part in a constraint.
            table.Constraints.Clear();
            table.Columns.Remove(columnName);
            table.Columns[columnName + "_"].ColumnName = columnName;
            // After a failed conversion every row of the new column is set to DBNull, including
            // rows copied before the failure, and the user is warned that the data was lost.
            if (error)
            {
                foreach (DataRow row in table.Rows)
                {
                    row[newColumn] = DBNull.Value;
                }

                string message = "Смена типа столбца {0} приведет к потере содержащихся в нем данных !";
                message = Lang.Get(m_LangPref + "notify.coltypechanged", message);
                message = string.Format(message, columnName);
                ClientStatic.Notify.ShowWarning(message);
            }
            gridData.RefreshDataSource();
        }

        /// <summary>
        /// Removes the focused column from the data grid, the table, m_Columns and the key index.
        /// In local lists the Id column cannot be deleted.
        /// </summary>
        private void btnDeleteColumn_Click(object sender, EventArgs e)
        {
            int nSelectedRowNum = gridColumns.FocusedRowHandle;
            if (!gridColumns.IsValidRowHandle(nSelectedRowNum))
                return;

            if (m_IsLocalList && (gridColumns.GetRow(nSelectedRowNum) as CColumnProperty).ColumnType == EColumnType.Id)
            {
                string message = "Удаление столбца типа «Идентификатор» запрещено!";
                message = Lang.Get(m_LangPref + "notify.colidremovedenied", message);
                ClientStatic.Notify.ShowError(message);
                return;
            }

            // Converts the grid row handle into the m_Columns index used for RemoveAt below.
            int nSelectedDataSourceRowNum = this.gridColumns.GetDataSourceRowIndex(nSelectedRowNum);
					
            CColumnProperty cp = gridColumns.GetRow(nSelectedRowNum) as CColumnProperty;
            for (int i = 0; i < gridData.Columns.Count; ++i)
            {
                galriTra.Controls.StandardGrid.CDataColumn column = (galriTra.Controls.StandardGrid.CDataColumn)gridData.Columns[i];
                if (column.Tag.Equals(cp))
                {
                    // The sort is cleared before the column is removed from the grid and the
                    // table.
                    this.gridData.SetSortField("");
                    gridData.Columns.RemoveAt(i);
                    gridData.BuildSpecifiedColumns();
                    table.Columns.Remove(cp.Name);
                    break;
                }
            }
            m_Columns.RemoveAt(nSelectedDataSourceRowNum);
            m_ColumnsSyncronized.Remove(cp.Name.ToLower());

            gridColumns.RefreshDataSource();
            // Keeps focus on the same position or on the new last row. For example, deleting
            // handle 4 of 5 rows leaves 4 rows with focus on 3; an empty list gives -1.
            this.gridColumns.FocusedRowHandle = (nSelectedRowNum > m_Columns.Count - 1) ? m_Columns.Count - 1 : nSelectedRowNum;

        }
		#endregion

		#region Обработчики
        
        /// <summary>
        /// The pressed button is disabled while its action runs and re-enabled in finally, which
        /// blocks a second press during a modal dialog. Exceptions are logged rather than passed
        /// on.
        /// </summary>
        private void buttonBar_OnButtonPressed(object Tag)
        {            
            try
            {
                buttonBar.ChangeButtonEnable((int)Tag, false);
                switch ((int)Tag)
                {
                    case 1: //Сохранить
                        if (SaveClick != null)
                            SaveClick(null, null);
                        // Save and Cancel both clear m_EditMode, so the next show reloads from
                        // ListInfo instead of keeping the edits.
                        m_EditMode = false;
                        break;
                    case 2: // Отмена
                        if (CancelClick != null)
                            CancelClick(null, null);
                        m_EditMode = false;
                        break;
                    //section управление строками данных
                    case 12:
                        DeleteRows();
                        break;
                    case 11:
                        Import();
                        break;
                }
            }
            catch (Exception ex) { ClientStatic.Log(ex); }
            finally { buttonBar.ChangeButtonEnable((int)Tag, true); }
        }

        /// <summary>
        /// Does nothing on an empty table; the clicked menu item decides the export format.
        /// </summary>
        private void mniExport_Click(object sender, EventArgs e)
        {
            if (table.Rows.Count > 0)
            {
                if (sender == mniExportToCsv)
                    Export(EExportType.Csv);
                else if (sender == mniExportToHtml)
                    Export(EExportType.Html);
                else if (sender == mniExportToText)
                    Export(EExportType.Text);
            }
        }

        private void menuImport_Click(object sender, EventArgs e)
        {
            Import();
        }
        /// <summary>
        /// The import dialog is disposed after its Table has been copied into this control's table.
        /// </summary>
        private void Import()
        {
            ExcelImportForm frm = new ExcelImportForm();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                ImportFromExcel(frm.Table);
            }
            frm.Dispose();
        }
        /// <summary>
        /// An empty field name removes the data grid's sort order.
        /// </summary>
        private void menuAbortSort_Click(object sender, EventArgs e)
        {
            gridData.SetSortField("");
        }

        private void mniDeleteRow_Click(object sender, EventArgs e)
        {
            gridData.DeleteSelectedRows();
        }
        /// <summary>
        /// Above 500 rows the user must confirm first; answering anything but Yes keeps the rows.
        /// </summary>
        private void mniDeleteAll_Click(object sender, EventArgs e)
        {
            if (gridData.RowCount > 500)
            {
                string message = "Операция удаления строк может занять значительное время.\r\nВ случае большого объема данных эффективнее удалить и воссоздать таблицу заново. Или выполнить запрос на очистку таблицы на сервере баз данных, после чего открыть заново.\r\n\r\nПродолжить?";
                message = Lang.Get(m_LangPref + "notify.deletebigdata", message);
                if (lanvariaMB.ShowQuestion(message) != DialogResult.Yes)
                    return;
            }
            gridData.DeleteAllRows();
        }
        /// <summary>
        /// Deletes rows whose values are all null, DBNull or an empty string; a row holding only "
        /// " is kept.
        /// </summary>
        private void mniDeleteEmptyRows_Click(object sender, EventArgs e)
        {
            if (table.Rows.Count > 0)
            {
                bool delete;
                // Walks backwards because Delete removes rows still in the Added state from the
                // collection at once, which would shift any index not yet visited.
                for (int i = table.Rows.Count - 1; i >= 0; i--)
                {
                    // Rows already marked deleted are skipped, since their values can no longer be
                    // read.
                    if (table.Rows[i].RowState != DataRowState.Deleted)
                    {
                        delete = true;
                        // The check starts at index 1, so the value in the first column never
                        // keeps a row.
                        for (int j = 1; j < table.Columns.Count; j++)
                        {
                            object obj = table.Rows[i].ItemArray[j];
                            if (obj != null && obj != System.DBNull.Value && !obj.Equals(string.Empty))
                            {
                                delete = false;
                                break;
                            }
                        }
                        if (delete)
                            table.Rows[i].Delete();
                    }
                }
                // A single refresh after the whole loop instead of one per deleted row.
                gridData.RefreshDataSource();
            }
        }           
        
        private void DeleteRows()
        {
            gridData.DeleteSelectedRows();
        }

        /// <summary>
        /// Reacts to edits made in the property grid's own combo boxes, as opposed to changes made
        /// through the dialog.
        /// </summary>
        private void gridColumns_CellValueChanged(object sender, OGrid2.CellValueChangedEventArgs e)
        {
            if (e.Column == colType)
            {
                CColumnProperty cpr = gridColumns.GetRow(e.RowHandle) as CColumnProperty;
                // Choosing Information for a column with no description fills in the column name,
                // the same default FillColumns writes.
                if (cpr.ColumnType == EColumnType.Information)
                {
                    if (cpr.Description == string.Empty)
                        cpr.Description = cpr.Name;
                    gridColumns.RefreshRow(e.RowHandle);
                }
            }
            if (e.Column == colTypData)
            {
                // The new data type is read from the open combo editor's text and parsed into the
                // enum; the size goes back to -1 and the table column is rebuilt with the new
                // type.
                ORepositoryItemComboBox activeEditor = gridColumns.ActiveEditor as ORepositoryItemComboBox;
                int selectedIndex = gridColumns.FocusedRowHandle;
                CColumnProperty cr = Columns[selectedIndex] as CColumnProperty;
                cr.СolumnDataType = (EColumnDataType) Enum.Parse(typeof (EColumnDataType), activeEditor.SelectedItem.ToString());
                cr.DataTypeSize = -1;
                gridColumns.RefreshRow(e.RowHandle);
                SetChangedColumn(selectedIndex, true);
            }
        }

        /// <summary>
        /// True between ShownEditor and HiddenEditor; KeyDownFromMainForm reads it to decide
        /// whether Escape belongs to the editor.
        /// </summary>
        bool m_ShownCellEditor = false;

        private void gridColumns_ShownEditor(object sender, EventArgs e)
        {
            m_ShownCellEditor = true;
        }

        /// <summary>
        /// Rebuilds the combo items each time an editor opens, so only choices that fit the focused
        /// column are offered. In local lists the role of the Id column cannot be edited.
        /// </summary>
        private void gridColumns_ShowingEditor(object sender, CancelEventArgs e)
        {
            CColumnProperty cp = gridColumns.GetRow(gridColumns.FocusedRowHandle) as CColumnProperty;
            if (m_IsLocalList && gridColumns.FocusedColumn == colType && cp.ColumnType == EColumnType.Id)
            {
                e.Cancel = true;
            }
            if (e.Cancel) return;
            if (gridColumns.FocusedColumn == this.colType)
            {
                ORepositoryItemComboBox cbxItem = this.cbxType;
                cbxItem.Properties.BeginUpdate();
                try
                {
                    cbxItem.Properties.Items.Clear();
                    bool bIdExists = false;
                    bool bOperatorExists = false;
                    bool bNameExists = false;
                    bool bSkillTagsExists = false;
                    // Counts which single-use roles are already taken by any column, the focused
                    // one included.
                    foreach (CColumnProperty colProp in this.m_Columns)
                    {
                        switch (colProp.ColumnType)
                        {
                            case EColumnType.Id:
                                bIdExists = true;
                                break;
                            case EColumnType.Name:
                                bNameExists = true;
                                break;
                            case EColumnType.Operator:
                                bOperatorExists = true;
                                break;
                            case EColumnType.SkillTags:
                                bSkillTagsExists = true;
                                break;
                        }
                    }
                    // The empty item lets the user clear the role.
                    cbxItem.Properties.Items.Add("");
                    // Single-use roles are offered only if free or already held by this column,
                    // and only for a matching type: Id needs DataType "Int", Name and SkillTags
                    // need NVarchar or NText, and Operator needs Uniqueidentifier. For example, an
                    // NVarchar column while another column is Name gets the empty item, SkillTags
                    // if free, Phone and Information.
                    if (!bIdExists || cp.ColumnType == EColumnType.Id)
                    {
                        if (cp.DataType == "Int")
                            cbxItem.Properties.Items.Add(CColumnProperty.IdString);
                    }
                    if (!bNameExists || cp.ColumnType == EColumnType.Name)
                    {
                        if (cp.СolumnDataType == EColumnDataType.NVarchar || cp.СolumnDataType == EColumnDataType.NText)
                            cbxItem.Properties.Items.Add(CColumnProperty.NameString);
                    }
                    if (!bOperatorExists || cp.ColumnType == EColumnType.Operator)
                    {
                        if (cp.СolumnDataType == EColumnDataType.Uniqueidentifier)
                            cbxItem.Properties.Items.Add(CColumnProperty.OperatorString);
                    }
                    if (!bSkillTagsExists || cp.ColumnType == EColumnType.SkillTags)
                    {
                        if (cp.СolumnDataType == EColumnDataType.NVarchar || cp.СolumnDataType == EColumnDataType.NText)
                            cbxItem.Properties.Items.Add(CColumnProperty.SkillTagsString);
                    }
                    // Phone may repeat, so it depends only on the type; Information is always
                    // offered.
                    if (cp.СolumnDataType == EColumnDataType.NVarchar || cp.СolumnDataType == EColumnDataType.Int)
                        cbxItem.Properties.Items.Add(CColumnProperty.PhoneString);
                    cbxItem.Properties.Items.Add(CColumnProperty.InfoString);
                }
                finally
                {
                    cbxItem.Properties.EndUpdate();
                }
            }
            else if (gridColumns.FocusedColumn == this.colTypData)
            {
                ORepositoryItemComboBox cbxItem = this.cbxTypData;
                cbxItem.Properties.BeginUpdate();
                try
                {
                    cbxItem.Properties.Items.Clear();
                    // Lists every EColumnDataType name except those the current role forbids,
                    // matching the type checks RefreshData applies when it assigns roles; columns
                    // without a role, and Information columns, see every name.
                    string[] values = Enum.GetNames(typeof (EColumnDataType));
                    foreach (string value in values)
                    {
                        if (value != "Int" && cp.ColumnType == EColumnType.Id)
                            continue;
                        if ((value != "NVarchar" && value != "NText") && cp.ColumnType == EColumnType.Name)
                            continue;
                        if ((value != "NVarchar" && value != "Int") && cp.ColumnType == EColumnType.Phone)
                            continue;
                        if (value != "Uniqueidentifier" && cp.ColumnType == EColumnType.Operator)
                            continue;
                        if ((value != "NVarchar" && value != "NText") && cp.ColumnType == EColumnType.SkillTags)
                            continue;
                        cbxItem.Properties.Items.Add(value);
                    }
                }
                finally
                {
                    cbxItem.Properties.EndUpdate();
                }
            }
        }

	    private void gridColumns_HiddenEditor(object sender, EventArgs e)
	    {
	        m_ShownCellEditor = false;
	    }

        /// <summary>
        /// In local lists the Id column cannot be renamed, so the button is disabled when an Id row
        /// gets focus; other list types keep it enabled.
        /// </summary>
        private void gridColumns_SelectedIndexChanged(object sender, OGrid2.FocusedRowChangedEventArgs e)
        {
            CColumnProperty cp = gridColumns.GetRow(e.FocusedRowHandle) as CColumnProperty;
            switch (ListInfo.Type)
            {
                case (ETaskListType.TableLocal):
                case (ETaskListType.Exchange):
                case (ETaskListType.TableJoin):
                    {
                        btnRenameColumn.Enabled = cp.ColumnType != EColumnType.Id;
                    } break;               
                default:
                    if (!btnRenameColumn.Enabled)
                        btnRenameColumn.Enabled = true;
                    break;
            }
        }

        private void cbxTypData_EditValueChanged(object sender, EventArgs e)
        {
            CColumnProperty cp = gridColumns.GetRow(gridColumns.FocusedRowHandle) as CColumnProperty;
        }
        #endregion

        /// <summary>
        /// Only local lists accept pasted rows. A clipboard that XMLparser cannot turn into a
        /// two-dimensional array is ignored; otherwise the wizard writes into table using the list
        /// info, and the grid is refreshed afterwards.
        /// </summary>
        private void PasteFromExcel()
        {
            if (m_IsLocalList)
            {
                CCListDataPasteMasterForm wizard = new CCListDataPasteMasterForm();
                object[,] obj = XMLparser.ParseClipboardFromExcel() as object[,];
                if (obj != null)
                {
                    wizard.ShowWizard(obj, table, m_ListInfo);
                    gridData.RefreshDataSource();
                }
            }
        }
        /// <summary>
        /// Appends the rows of an imported table. Each imported column is matched to an existing
        /// one by case-insensitive name; unmatched ones become new string columns with an empty
        /// default and no role. Null, empty or column-less input is ignored.
        /// </summary>
        private void ImportFromExcel(DataTable t)
        {
            if (t != null && t.Rows.Count > 0 && t.Columns.Count > 0)
            {
                ArrayList columnsDataTable = new ArrayList();
                foreach (DataColumn col in table.Columns)
                {
                    columnsDataTable.Add(col.ColumnName.ToLower());
                }
                try
                {
                    ArrayList columnsImportedTable = new ArrayList();
                    int index;
                    foreach (DataColumn column in t.Columns)
                    {
                        // Possible because columnsDataTable was filled from table.Columns in
                        // order, so a position in it is also the table column index.
                        index = columnsDataTable.IndexOf(column.ColumnName.ToLower());
                        if (index >= 0)
                        {
                            // The imported column takes the existing column's exact name;
                            // columnsImportedTable maps each imported column position to its
                            // target table index.
                            column.ColumnName = table.Columns[index].ColumnName;
                            columnsImportedTable.Add(index);
                            continue;
                        }
                        // For example, importing [name, Phone] into [Id, Name] maps name to index
                        // 1 and adds Phone as a new column at index 2.
                        CColumnProperty newColumnProperty = new CColumnProperty(column.ColumnName);
                        m_Columns.Add(newColumnProperty);
                        m_ColumnsSyncronized.Add(column.ColumnName.ToLower(), newColumnProperty);
                        this.gridColumns.DataSource = m_Columns;

                        //for grid only
                        galriTra.Controls.StandardGrid.CDataColumn dataColumn = gridData.AddColumn(column.ColumnName);
                        dataColumn.Caption = column.ColumnName;
                        dataColumn.Tag = m_Columns[m_Columns.Count - 1];
                        //for datatable
                        DataColumn col = table.Columns.Add(column.ColumnName, typeof(string));
                        col.DefaultValue = "";
                        columnsImportedTable.Add(table.Columns.Count - 1);
                    }

                    // Sorting is cleared and the grid unbound while rows are added, so the grid
                    // does not update once per row.
                    this.gridData.SetSortField("");
                    gridData.DataSource = null;
                    foreach (DataRow row in t.Rows)
                    {
                        // Each imported row becomes a new row; target columns that were not
                        // imported get their defaults, such as the next value of an auto-increment
                        // Id.
                        DataRow r = table.NewRow();
                        for (int i = 0; i < t.Columns.Count; i++)
                        {
                            r[(int)columnsImportedTable[i]] = row[i];
                        }
                        table.Rows.Add(r);
                    }
                }
                finally
                {
                    // Runs even if the import throws, so both grids are rebuilt from m_Columns and
                    // bound to the table again, with the same column rules as RefreshData.
                    gridColumns.RefreshDataSource();
                    //------- грид
                    gridData.ClearColumns();
                    foreach (CColumnProperty cp in m_Columns)
                    {
                        galriTra.Controls.StandardGrid.CDataColumn dataColumn = gridData.AddColumn(cp.Name);
                        dataColumn.Caption = cp.Name;
                        dataColumn.Tag = cp;
                        dataColumn.Visible = cp.ColumnType != EColumnType.Id || !m_IsLocalList;
                    }
                    gridData.DataSource = table;
                    gridData.BuildSpecifiedColumns();
                }
            }
        }
        /// <summary>
        /// Asks for a file name, then exports the whole table in the chosen format. The dialog
        /// starts in LanvariaApp.Root and offers a single filter for the format's extension.
        /// </summary>
        private void Export(EExportType type)
        {
            SaveFileDialog _SaveFileDialog = new SaveFileDialog();
            _SaveFileDialog.InitialDirectory = LanvariaApp.Root;
            string title = "";
            string filter = "";
            string dfext = "";
            switch (type)
            {
                case EExportType.Csv:
                    title = Lang.Get("cli.inside.exporttocsv", "Экспорт в файл данных (csv)");
                    filter = Lang.Get("cli.inside.exportfiles", "Файлы экспорта данных");
                    dfext = ".csv";
                    break;
                case EExportType.Html:
                    title = Lang.Get("cli.inside.exporttohtml", "Экспорт в документ HTML");
                    filter = Lang.Get("cli.inside.htmlfiles", "HTML документы");
                    dfext = ".htm";
                    break;
                case EExportType.Text:
                    title = Lang.Get("cli.inside.exporttotext", "Экспорт в текстовый файл");
                    filter = Lang.Get("cli.inside.textfiles", "Текстовые файлы");
                    dfext = ".txt";
                    break;
            }
            _SaveFileDialog.Title = title;
            // The filter has the form text (*.csv)|*.csv, with text and extension taken from the
            // switch above.
            _SaveFileDialog.Filter = filter + " (*" + dfext + ")|*" + dfext;
            _SaveFileDialog.FilterIndex = 1;
            _SaveFileDialog.RestoreDirectory = true;
            _SaveFileDialog.CheckFileExists = false;
            _SaveFileDialog.CheckPathExists = true;
            // Substring drops the leading dot, e.g. ".htm" becomes "htm".
            _SaveFileDialog.DefaultExt = dfext.Substring(1, 3);
            if (_SaveFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = _SaveFileDialog.FileName;
                // The check ignores case, so "Report.CSV" is kept as it is and "report" becomes
                // "report.csv".
                if (!_SaveFileDialog.FileName.ToLower().EndsWith(dfext))
                    fileName += dfext;
                // A temporary grid is bound to the table and its columns are populated from the
                // table itself, not copied from gridData; it is disposed after the export.
                OGrid2 grid = new OGrid2();
                grid.DataSource = table;
                grid.PopulateColumns();
                switch (type)
                {
                    case EExportType.Csv:
                        grid.ExportToCsv(fileName);
                        break;
                    case EExportType.Html:
                        grid.ExportToHtml(fileName);
                        break;
                    case EExportType.Text:
                        grid.ExportToText(fileName);
                        break;
                }
                grid.Dispose();
            }
        }
    }
}
