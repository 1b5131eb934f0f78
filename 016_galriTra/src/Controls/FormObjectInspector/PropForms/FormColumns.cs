/*
 * A dialog for editing a list of grid column definitions. Each row has a caption, a width, a
 * visible flag and a database field, and the rows live in a GridColumnsColection that the caller
 * supplies. The caller sets ItemCollection, Caption and ScriptH, then calls PrepareShowing to bind
 * the collection to the grid. The Add, Delete, Up and Down buttons change that same collection in
 * place and then rebind the grid. CustomUnboundColumnData and ValidatingEditor convert between
 * cell values and item values. The caption cell's button opens a shared ArgumentForm, where the
 * user picks a constant, expression or query argument.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using lanvaria.Objects;
using galriTra;
using galriTra.Controls.FormObjectInspector;
using galriTra.Controls.FormObjectInspector.PropForms;

using static galriTra.Controls.OGrid2;
namespace galriTra.Controls.FormObjectInspector.PropForms
{
    /// <summary>
    /// Summary description for FormColumns.
    /// </summary>
    public class FormColumns : PropertyForm
    {
        private lanvariaLabel lblJournal;
        private lanvariaButton btnAdd;
        private lanvariaButton btnDelete;
        private lanvariaButton btnDown;
        private lanvariaButton btnUp;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Colour scheme passed to the constructor. The constructor applies it to the tab, the
        /// buttons, the grid and the editors, overriding the designer's cgOffice and UseColorGroup
        /// false.
        /// </summary>
        private EColorGroup m_eColorGroup;

        /// <summary>
        /// The collection being edited, set through ItemCollection. Rows are added, removed and
        /// swapped directly in it, so the caller sees the changes without any copy-back step.
        /// </summary>
        private GridColumnsColection m_ItemCollection;
        /// <summary>
        /// Заголовок формы
        /// </summary>
        protected string m_sCaption;
        /// <summary>
        /// Скрипт
        /// </summary>
        protected CScriptHandle m_Script;

        /// <summary>
        /// Created in InitializeComponent, so it must exist before InitializeGridControl adds
        /// columns and event handlers to it.
        /// </summary>
        private lanvariaGridUI m_Grid;
        /// <summary>
        /// A single argument dialog reused for every caption pick. ShowArgumentForm reconfigures it
        /// before each display.
        /// </summary>
        private ArgumentForm m_ArgForm;
        private ORepositoryItemTextBox txtWidth;
        private ORepositoryItemTextBox txtField;
        private ORepositoryItemButtonEdit btnName;
        private ORepositoryItemComboBox cbxVisible;
        /// <summary>
        /// Row-number column. Its value is computed in CustomUnboundColumnData rather than read
        /// from the item.
        /// </summary>
        private OGrid2.CDataColumn clnNumber;
        private OGrid2.CDataColumn clnCaption;
        private OGrid2.CDataColumn clnWidth;
        private OGrid2.CDataColumn clnVisible;
        private OGrid2.CDataColumn clnDatabaseField;
        /// <summary>
        /// Коллекция своиств
        /// </summary>
        public GridColumnsColection ItemCollection
        {
            set { this.m_ItemCollection = value; }
        }

        /// <summary>
        ///  заголовок формы
        /// </summary>
        public string Caption
        {
            set { this.m_sCaption = value; }
        }

        /// <summary>
        ///  скрипт
        /// </summary>
        public CScriptHandle ScriptH
        {
            set { this.m_Script = value; }
        }
        /// <summary>
        /// Prefix for the localisation keys that SetLanguage, ShowArgumentForm and ValidatingEditor
        /// pass to Lang.Get.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.tablecolumns.";

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="eColorGroup">цветовая схема</param>
        public FormColumns(EColorGroup eColorGroup)
        {
            // The order of these steps matters. InitializeComponent creates m_Grid, which
            // InitializeGridControl needs. InitializeGridControl creates the columns and
            // cbxVisible, which SetLanguage fills with text.
            m_ArgForm = new ArgumentForm(eColorGroup);
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();
            m_eColorGroup = eColorGroup;


            this.Tab.BackColor = ClientColors.c_MainColor[(int)this.m_eColorGroup];

            this.BtnOk.UseColorGroup = true;
            this.BtnOk.ColorGroup = this.m_eColorGroup;

            this.BtnCancel.UseColorGroup = true;
            this.BtnCancel.ColorGroup = this.m_eColorGroup;

            this.btnAdd.UseColorGroup = true;
            this.btnAdd.ColorGroup = this.m_eColorGroup;

            this.btnDelete.UseColorGroup = true;
            this.btnDelete.ColorGroup = this.m_eColorGroup;

            this.btnDown.UseColorGroup = true;
            this.btnDown.ColorGroup = this.m_eColorGroup;

            this.btnUp.UseColorGroup = true;
            this.btnUp.ColorGroup = this.m_eColorGroup;

            m_Grid.ColorGroup = m_eColorGroup;

                                             
            this.btnName.ColorGroup = m_eColorGroup;
            this.btnName.UseColorGroup = true;

            this.cbxVisible.ColorGroup = m_eColorGroup;
            this.cbxVisible.UseColorGroup = true;
           

            UpdateSizes();
        }
        /// <summary>
        /// Builds the cell editors and the five columns, replacing the empty column array the
        /// designer set. The second argument of each column names the field it is bound to.
        /// </summary>
        private void InitializeGridControl()
        {
            this.txtWidth = new ORepositoryItemTextBox();
            txtField = new ORepositoryItemTextBox();
            btnName = new ORepositoryItemButtonEdit();
            // Pressing the button in a caption cell opens the argument dialog through
            // btnName_ButtonPressed.
            btnName.ButtonPressed += new ButtonPressedEventHandler(btnName_ButtonPressed);

            cbxVisible = new ORepositoryItemComboBox();
            

            

            // The "№" header is the only header that is not localised. The other columns start
            // with empty captions and get their text in SetLanguage.
            clnNumber = new OGrid2.CDataColumn("№", "Number");
            clnNumber.Width = 30;

            clnCaption = new OGrid2.CDataColumn("", "Name");
            clnCaption.ColumnEdit = btnName;
            clnCaption.Width = 80;

            clnWidth = new OGrid2.CDataColumn("", "Width");
            clnWidth.ColumnEdit = txtWidth;
            clnWidth.Width = 60;

            clnVisible = new OGrid2.CDataColumn("", "Visible");
            clnVisible.ColumnEdit = cbxVisible;
            clnVisible.Width = 40;

            clnDatabaseField = new OGrid2.CDataColumn("", "Field");
            clnDatabaseField.ColumnEdit = txtField;
            clnDatabaseField.Width = 70;

            // The designer enabled sorting, and this line turns it off. The displayed order then
            // stays the collection order, which the Up and Down buttons rearrange and the number
            // column counts.
            m_Grid.AllowSort = false;
            m_Grid.Columns =
                    new OGrid2.CDataColumn[] { clnNumber, clnCaption, clnWidth, clnVisible, clnDatabaseField };
            m_Grid.ResetSort();

            // These handlers convert cell values and write caption edits back into the row's
            // CArgument.
            m_Grid.ValidatingEditor += new BaseContainerValidateEditorEventHandler(m_Grid_ValidatingEditor);
            m_Grid.CustomUnboundColumnData += new CustomColumnDataEventHandler(m_Grid_CustomUnboundColumnData);
            m_Grid.CellValueChanged += new CellValueChangedEventHandler(m_Grid_CellValueChanged);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. The colours, texts and ColorGroup values set here are later replaced by
        /// the constructor and SetLanguage.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblJournal = new galriTra.Controls.lanvariaLabel();
            this.btnAdd = new galriTra.Controls.lanvariaButton();
            this.btnDelete = new galriTra.Controls.lanvariaButton();
            this.btnDown = new galriTra.Controls.lanvariaButton();
            this.btnUp = new galriTra.Controls.lanvariaButton();
            this.m_Grid = new galriTra.Controls.lanvariaGridUI();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Size = new System.Drawing.Size(518, 48);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(290, 401);
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(406, 401);
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(16, 382);
            this.BVL.Size = new System.Drawing.Size(480, 2);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.btnDelete);
            this.MainPanel.Controls.Add(this.btnAdd);
            this.MainPanel.Controls.Add(this.btnDown);
            this.MainPanel.Controls.Add(this.btnUp);
            this.MainPanel.Controls.Add(this.m_Grid);
            this.MainPanel.Controls.Add(this.lblJournal);
            this.MainPanel.Size = new System.Drawing.Size(522, 326);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Size = new System.Drawing.Size(518, 446);
            // 
            // lblJournal
            // 
            this.lblJournal.AutoSize = true;
            this.lblJournal.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblJournal.Location = new System.Drawing.Point(24, 16);
            this.lblJournal.Name = "lblJournal";
            this.lblJournal.Size = new System.Drawing.Size(99, 13);
            this.lblJournal.TabIndex = 4;
            this.lblJournal.Text = "#Набор столбцов:";
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
            this.btnAdd.BackColor3 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
            this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.btnAdd.ColorGroup = EColorGroup.cgOffice;
            this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnAdd.Image = null;
            this.btnAdd.Location = new System.Drawing.Point(416, 32);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.ShowFocusRect = true;
            this.btnAdd.Size = new System.Drawing.Size(80, 24);
            this.btnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnAdd.TabIndex = 5;
            this.btnAdd.Text = "#Добавить";
            this.btnAdd.UseColorGroup = false;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
            this.btnDelete.BackColor3 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
            this.btnDelete.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnDelete.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnDelete.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.btnDelete.ColorGroup = EColorGroup.cgOffice;
            this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnDelete.Image = null;
            this.btnDelete.Location = new System.Drawing.Point(416, 72);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.ShowFocusRect = true;
            this.btnDelete.Size = new System.Drawing.Size(80, 24);
            this.btnDelete.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnDelete.TabIndex = 28;
            this.btnDelete.Text = "#Удалить";
            this.btnDelete.UseColorGroup = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnDown
            // 
            this.btnDown.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.btnDown.BackColor2 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
            this.btnDown.BackColor3 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
            this.btnDown.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnDown.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnDown.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnDown.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.btnDown.ColorGroup = EColorGroup.cgOffice;
            this.btnDown.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnDown.Image = null;
            this.btnDown.Location = new System.Drawing.Point(416, 286);
            this.btnDown.Name = "btnDown";
            this.btnDown.ShowFocusRect = true;
            this.btnDown.Size = new System.Drawing.Size(80, 24);
            this.btnDown.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnDown.TabIndex = 28;
            this.btnDown.Text = "#Вниз";
            this.btnDown.UseColorGroup = false;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnUp
            // 
            this.btnUp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.btnUp.BackColor2 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
            this.btnUp.BackColor3 = System.Drawing.Color.FromArgb(((byte)(250)), ((byte)(240)), ((byte)(220)));
            this.btnUp.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnUp.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnUp.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnUp.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.btnUp.ColorGroup = EColorGroup.cgOffice;
            this.btnUp.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnUp.Image = null;
            this.btnUp.Location = new System.Drawing.Point(416, 246);
            this.btnUp.Name = "btnUp";
            this.btnUp.ShowFocusRect = true;
            this.btnUp.Size = new System.Drawing.Size(80, 24);
            this.btnUp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnUp.TabIndex = 28;
            this.btnUp.Text = "#Вверх";
            this.btnUp.UseColorGroup = false;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // m_Grid
            // 
            this.m_Grid.AllowColumnResize = true;
            this.m_Grid.AllowSort = true;
            this.m_Grid.AllowToolTip = false;
            this.m_Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_Grid.BackColor = System.Drawing.Color.White;
            this.m_Grid.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.m_Grid.BorderWidth = 1;
            this.m_Grid.ColorGroup = EColorGroup.cgOffice;
            this.m_Grid.Columns = new OGrid2.CDataColumn[0];
            this.m_Grid.DataSource = null;
            this.m_Grid.DisabledBackColor = System.Drawing.Color.FromArgb(((byte)(235)), ((byte)(240)), ((byte)(220)));
            this.m_Grid.DisabledForeColor = System.Drawing.Color.Gray;
            this.m_Grid.DrawLines = false;
            this.m_Grid.FocusedColumn = null;
            this.m_Grid.HeaderColor = System.Drawing.Color.FromArgb(((byte)(15)), ((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.m_Grid.HeaderHeight = 22;
            this.m_Grid.HighLightColor = System.Drawing.Color.FromArgb(((byte)(248)), ((byte)(251)), ((byte)(245)));
            this.m_Grid.HoverColor = System.Drawing.Color.FromArgb(((byte)(40)), ((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.m_Grid.LineColor = System.Drawing.Color.FromArgb(((byte)(235)), ((byte)(240)), ((byte)(220)));
            this.m_Grid.LoadColumnWidthFromRegistry = true;
            this.m_Grid.Location = new System.Drawing.Point(24, 32);
            this.m_Grid.MultiSelect = false;
            this.m_Grid.Name = "m_Grid";
            this.m_Grid.SelectColor = System.Drawing.Color.FromArgb(((byte)(229)), ((byte)(239)), ((byte)(218)));
            this.m_Grid.Size = new System.Drawing.Size(376, 278);
            this.m_Grid.SplitterColor = System.Drawing.Color.FromArgb(((byte)(0)), ((byte)(0)), ((byte)(0)), ((byte)(0)));
            this.m_Grid.SplitterDownColor = System.Drawing.Color.FromArgb(((byte)(51)), ((byte)(0)), ((byte)(0)), ((byte)(0)));
            this.m_Grid.TabIndex = 29;
            this.m_Grid.Text = "oGrid1";
            this.m_Grid.TopPixel = 0;
            this.m_Grid.TopRowIndex = 0;
            // 
            // FormColumns
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(518, 446);
            this.Name = "FormColumns";
            this.MainPanel.ResumeLayout(false);
            this.MainPanel.PerformLayout();
            this.FormPanelMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Установка языка
        /// </summary>
        private void SetLanguage()
        {
            // Each Lang.Get call takes a key built from m_LangPref and a fallback text.
            clnCaption.Caption = Lang.Get(m_LangPref + "colcaption", "Подпись");
            clnWidth.Caption = Lang.Get(m_LangPref + "colwidth", "Ширина");
            clnDatabaseField.Caption = Lang.Get(m_LangPref + "colisdbfield", "Поле БД");
            clnVisible.Caption = Lang.Get(m_LangPref + "colisviewed", "Видимый");

            // The list is cleared and then "yes" is placed at index 0 and "no" at index 1.
            // CustomUnboundColumnData relies on these positions, with index 0 meaning visible.
            cbxVisible.Properties.Items.Clear();
            cbxVisible.Properties.Items.AddRange(
                new object[]{ Lang.Get(m_LangPref + "colisviewed_yes", "да"), Lang.Get(m_LangPref + "colisviewed_no", "нет")} );

            lblJournal.Text = Lang.Get(m_LangPref + "lblcolumnlist", "Набор столбцов:");
            btnAdd.Text = Lang.Get("cli.buttons.add", "Добавить");
            btnDelete.Text = Lang.Get("cli.buttons.delete", "Удалить");
            btnUp.Text = Lang.Get("cli.buttons.up", "Вверх");
            btnDown.Text = Lang.Get("cli.buttons.down", "Вниз");
        }

        /// <summary>
        /// Подготовка формы к показу заполнение из коллекции
        /// </summary>
        /// 
        public void PrepareShowing()
        {
            // Without a collection, the method returns before setting the tab caption or binding
            // anything.
            if (m_ItemCollection == null)
                return;

            this.Tab.Caption = this.m_sCaption;
            
            try
            {
                // EndDataUpdate sits in a finally block, so the grid leaves update mode even if
                // assigning DataSource throws.
                m_Grid.BeginDataUpdate();
                m_Grid.DataSource = this.m_ItemCollection;
            }
            finally
            {
                m_Grid.EndDataUpdate();
            }
        }

        /// <summary>
        /// Rebinds the same collection so that items appended by btnAdd_Click show up. Unlike
        /// PrepareShowing, it does not use try/finally.
        /// </summary>
        private void RefreshGrid()
        {
            m_Grid.BeginUpdate();
            m_Grid.DataSource = this.m_ItemCollection;
            m_Grid.EndUpdate();
        }

        // Удалить строку из грида
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            // The designer set MultiSelect to false, so this array normally holds at most one
            // handle.
            int[] SelectedRowsAr = this.m_Grid.GetSelectedRows();
            if (SelectedRowsAr != null && SelectedRowsAr.Length > 0)
            {
                int oldhandle = m_Grid.FocusedRowHandle;

                // Rows are removed from the highest selected handle down, so removing one item
                // does not shift the collection indexes of rows still to be removed.
                for (int RowIndex = SelectedRowsAr.Length - 1; RowIndex >= 0; RowIndex--)
                {
                    int rowhandle = SelectedRowsAr[RowIndex];
                    int sourceindex = m_Grid.GetDataSourceRowIndex(rowhandle);
                    // If the focused handle points one past the last item, it is pulled back onto
                    // the last existing row before the removal.
                    if (m_Grid.FocusedRowHandle == m_ItemCollection.Count)
                        m_Grid.FocusedRowHandle = m_ItemCollection.Count - 1;

                    m_ItemCollection.RemoveAt(sourceindex);
                }
                m_Grid.DataSource = this.m_ItemCollection;
                // Focus moves to the row above the one that was focused before. For example,
                // deleting focused row 3 leaves row 2 focused.
                m_Grid.FocusedRowHandle = oldhandle - 1;
            }
        }

        // добавить строку в грид
        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            // A new row starts with an empty constant string as its caption argument.
            CArgument arg = new CArgument();
            arg.ArgType = EArgumentType.ctConstant;
            arg.VarType = EVarType.D_STRING;
            arg.Value = "";

            GridColumnItem Journal = new GridColumnItem(arg);

            this.m_ItemCollection.Add(Journal);
            RefreshGrid();
            // Focuses the appended row. With 4 items after adding, focus goes to handle 3.
            m_Grid.FocusedRowHandle = this.m_ItemCollection.Count - 1;
        }

        /// <summary>
        /// Выбор Значения-Выражения
        /// </summary>
        /// <param name="sender">объект, вызвавший выбор</param>
        /// <param name="SelectedArgument">выбранный элемент</param>
        /// <returns>Признак успешно выбрано - не выбрано</returns>
        private bool ShowArgumentForm(
            object sender,
            ref CArgument SelectedArgument)
        {
            // Configures the shared dialog on every call. It allows constant, expression and query
            // arguments of memo, string or integer type, scoped to m_Script. ShowDialog is modal,
            // so the selection is read only after the user closes the dialog.
            bool bSelected = false;
            this.m_ArgForm.Caption = Lang.Get(m_LangPref + "valuechoice", "Подстановка значения");
            this.m_ArgForm.ScriptType = EScriptType.st_JOURNAL;
            this.m_ArgForm.allowarg =
                EArgumentType.ctConstant | EArgumentType.ctExpression | EArgumentType.ctQuery;
            this.m_ArgForm.allowvar = EVarType.D_MEMO | EVarType.D_STRING | EVarType.D_INTEGER;
            this.m_ArgForm.ScriptH = m_Script;
            this.m_ArgForm.SelectedArgument = SelectedArgument;
            this.m_ArgForm.ShowQueryField = false;
            this.m_ArgForm.PrepareShowing();
            this.m_ArgForm.ShowDialog(this.Owner);

            // Only a confirmed choice is applied. It is written to the ref parameter and to the
            // editor passed as sender, which feeds it into the caption cell. The method returns
            // true only on this path.
            if (this.m_ArgForm.IsSelected)
            {
                try
                {
                    SelectedArgument = m_ArgForm.SelectedArgument;
                    ((IRepositoryItem)sender).Value = SelectedArgument;
                    bSelected = true;
                }
                catch (Exception exc)
                {
                    // A failure while applying the choice, such as sender not being an
                    // IRepositoryItem, is logged and the method returns false.
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_DataSource", exc);
                }
            }
            return bSelected;
        }

        private int GetOrderedNumber()
        {
            // The count is also the index that the next appended item will take.
            return m_ItemCollection.Count;
        }

        // переместить наверх по внутренним правилам расположения
        private void btnUp_Click(object sender, System.EventArgs e)
        {
            int rowhandle = m_Grid.FocusedRowHandle;
            // Row 0 has no row above it, and an invalid handle has no item, so in both cases
            // nothing is moved.
            if (rowhandle == 0 || !m_Grid.IsValidRowHandle(rowhandle)) // нечего перемещать
                return;
            try
            {


                // Swaps the item with the one before it in the collection. A row at source index 2
                // trades places with index 1.
                int sourceindex = m_Grid.GetDataSourceRowIndex(rowhandle);
                GridColumnItem currentItem = m_ItemCollection[sourceindex] as GridColumnItem;
                m_ItemCollection[sourceindex] = m_ItemCollection[sourceindex - 1];
                m_ItemCollection[sourceindex - 1] = currentItem;
                m_Grid.DataSource = this.m_ItemCollection;
                // Focus follows the moved item. Math.Min keeps the handle within the collection's
                // range.
                m_Grid.FocusedRowHandle = Math.Min(rowhandle - 1, m_ItemCollection.Count - 1);
            }
            catch (Exception error)
            {
                // Any exception during the swap is logged and not rethrown, so the grid keeps its
                // previous binding.
                ClientStatic.Log("_Designer, Inspector, FormColumns, btnUp_Click", error);
            }
        }


        // переместить вниз по внутренним правилам расположения
        private void btnDown_Click(object sender, System.EventArgs e)
        {
            try
            {
                int rowhandle = m_Grid.FocusedRowHandle;
                // The last row has nothing below it to swap with. Here the check runs inside the
                // try block, unlike in btnUp_Click.
                if (rowhandle == m_Grid.RowCount - 1 || !m_Grid.IsValidRowHandle(rowhandle)) // нечего перемещать
                    return;
                int sourceindex = m_Grid.GetDataSourceRowIndex(rowhandle);
                GridColumnItem currentItem = m_ItemCollection[sourceindex] as GridColumnItem;
                // Swaps the item with the one after it. Source index 1 trades places with index 2,
                // and focus then moves to handle 2.
                m_ItemCollection[sourceindex] = m_ItemCollection[sourceindex + 1];
                m_ItemCollection[sourceindex + 1] = currentItem;
                m_Grid.DataSource = this.m_ItemCollection;
                m_Grid.FocusedRowHandle = rowhandle + 1;
            }
            catch (Exception error)
            {
                ClientStatic.Log("_Designer, Inspector, FormColumns, btnDown_Click", error);
            }
        }






        /// <summary>
        /// Leave с текстового поля для колонки ImportField
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtField_Leave(object sender, System.EventArgs e)
        {
            // The focused row handle is used directly as the collection index.
            int cursel = m_Grid.FocusedRowHandle;
            ORepositoryItemTextBox txt = sender as ORepositoryItemTextBox;
            try
            {
                (m_ItemCollection[cursel] as GridColumnItem).Field = txt.Text;
                // Writes the editor text into the item's Field and rebinds the grid.
                RefreshGrid();
            }
            catch
            {
                // If writing fails, the editor text is reset to the item's current Field value.
                txt.Text = (m_ItemCollection[cursel] as GridColumnItem).Field;
            }

        }

        /// <summary>
        /// The grid calls this method both to read and to write cell values. IsGetData and
        /// IsSetData tell which direction the current call is.
        /// </summary>
        private void m_Grid_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            // в зависимости от пользовательской колонки, производят операции с элементом
            if (e.Column == clnNumber)
            {
                // Numbering is 1-based, so the row at handle 0 shows 1.
                e.Value = e.RowHandle + 1;
            }
            else if (e.Column == clnCaption)
            {
                if (e.IsSetData)
                {
                    // A CArgument arrives when the value comes from the argument dialog or from
                    // ValidatingEditor. It passes through unchanged. When reading, caption values
                    // are also left as they are.
                    if (e.Value is CArgument)
                    {
                        return;
                    }
                    else
                    {
                        // Plain text, or null turned into an empty string, is wrapped in a new
                        // constant string argument before it is stored.
                        string cap =  e.Value == null ? "" : e.Value.ToString();
                    e.Value = new CArgument()
                                  {
                                      ArgType = EArgumentType.ctConstant,
                                      VarType = EVarType.D_STRING,
                                      Value = cap
                                  };
                        return;
                    }  

                }
            }else if(e.Column == clnVisible)
            {
                if (e.IsGetData)
                {
                    // When reading, only a CTrueFalse holding false maps to "no". Any other value,
                    // including a missing one, is shown as "yes".
                    int cond = 0;
                    if (e.Value is CTrueFalse)
                    {
                        if ((e.Value as CTrueFalse).Value.Equals(false))
                            cond = 1;
                    }
                    e.Value = cbxVisible.Properties.Items[cond];

                }
                else  
                if (e.IsSetData)
                {
                    // When writing, only the entry at index 0 ("yes") becomes true. "No" gives 1,
                    // and text not in the list gives -1; both store false.
                    int cond = cbxVisible.Properties.Items.IndexOf(e.Value);
                    e.Value = new CTrueFalse(cond == 0);
                }
            }
            else if (e.Column == clnWidth)
            {
                if (e.IsSetData)
                {
                    try
                    {
                        // Typed widths are stored as integers. "120" becomes 120, and text that
                        // cannot be converted, such as "abc", falls back to 50.
                        e.Value = Convert.ToInt32(e.Value);
                    }
                    catch
                    {
                        e.Value = 50;
                    }
                }
            }

        }

        /// <summary>
        /// Only edits in the caption column are handled here. All other columns pass through to
        /// CustomUnboundColumnData unchanged.
        /// </summary>
        private void m_Grid_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            if (m_Grid.FocusedColumn != clnCaption)
                return;
            // The focused row handle is used directly as the collection index.
            GridColumnItem row = m_ItemCollection[m_Grid.FocusedRowHandle] as GridColumnItem;
            CArgument oldarg = row.Name;
            // This is the combined flag value. An argument whose type equals the whole combination
            // is treated the same as a plain constant.
            EArgumentType conArg = EArgumentType.ctConstant | EArgumentType.ctExpression | EArgumentType.ctQuery;
            object value = e.Value;
            if (value == null)
                value = "";
            try
            {
                // For constants, the typed text replaces the value of the row's existing CArgument
                // in place. That same object is returned as the editor value, so the caption
                // converter passes it through.
                if (oldarg.ArgType == EArgumentType.ctConstant || oldarg.ArgType == conArg)
                {
                    oldarg.ArgType = EArgumentType.ctConstant;
                    oldarg.VarType = EVarType.D_STRING;
                    oldarg.Value = value;
                    e.Valid = true;
                    e.Value = oldarg;
                }
                else if (oldarg.ArgType == EArgumentType.ctQuery)
                {
                    {
                        // For query arguments, the typed text becomes the query string, and the
                        // argument keeps its query type.
                        oldarg.QueryString = value.ToString();
                        e.Valid = true;
                        e.Value = oldarg;
                    }
                }
                else if (oldarg.ArgType == EArgumentType.ctExpression)
                {
                    // For expression arguments, the typed text is not applied. Error text is set,
                    // but the edit is accepted with the unchanged argument.
                    string tempstr =
                        "Некорректное значение для переменной";
                    tempstr = Lang.Get(m_LangPref + "incorrectvalue", tempstr);
                    e.ErrorText = tempstr;
                    e.Valid = true;
                    e.Value = oldarg;
                }
            }
            catch
            {
            }


        }

        private void m_Grid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the argument dialog with the focused row's current caption argument. The sender is
        /// the caption editor, so a confirmed choice lands in the cell. An invalid row handle is
        /// ignored.
        /// </summary>
        private void btnName_ButtonPressed(object sender,
            ButtonPressedEventArgs e)
        {
            int rowhandle = m_Grid.FocusedRowHandle;
            if (!m_Grid.IsValidRowHandle(rowhandle))
                return;
            GridColumnItem from = m_Grid.GetRow(rowhandle) as GridColumnItem;

            CArgument arg = from.Name;
            ShowArgumentForm(sender, ref arg);

        }



    }
}
