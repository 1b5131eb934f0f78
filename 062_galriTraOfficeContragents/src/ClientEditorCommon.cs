/*
 * Edits a counterparty's code, name, keywords and contact list in a user control, and
 * CContragentContactRow wraps each contact so it can be shown in the grid. Contragent must be
 * assigned before the control becomes visible, because the VisibleChanged handler then runs
 * RefreshData once. RefreshData loads all keywords from ClientStatic.CP into the check combo and
 * two lookup tables, and wraps the counterparty's contacts into rows bound to the grid. Add, Edit
 * and Delete change that row list through one reused EditForm dialog, and leaving the control
 * turns typed, unknown keywords into new checked entries. Save and Cancel on the button bar only
 * invoke the host's delegates, and Clear resets the fields and re-arms the one-time refresh.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Office.Contragents
{
    /// <summary>
    /// Описание типа контактных данных
    /// </summary>
    public class CContragentContactRow
    {
        #region Конструкторы
        /// <summary>
        /// Создает новый экземпляр класса CContragentContactRow
        /// </summary>
        public CContragentContactRow()
        {
        }

        /// <summary>
        /// Создает новый экземпляр класса CContragentContactRow
        /// </summary>
        /// <param name="contact">Обрабатываемый объект</param>
        public CContragentContactRow(CContragentContact contact)
        {
            // The row keeps the given contact by reference, so later edits through the properties
            // change that same object.
            m_Contact = contact;
        }
        
        /// <summary>
        /// Создает новый экземпляр класса CContragentContactRow
        /// </summary>
        /// <param name="caption">Подпись контактных данных</param>
        /// <param name="number">Номер контактных данных</param>
        /// <param name="type">Тип контактных данных</param>
        /// <param name="isDefault">Признак установки по умолчанию</param>
        public CContragentContactRow(string caption, string number, CContragentContact.ContactType type, bool isDefault)
        {
            // Each of these setters goes through Contact, so the first one creates a fresh contact
            // with a new Guid before any value is stored.
            Caption = caption;
            Number = number;
            Type = type;
            IsDefalut = isDefault;
            // Only this constructor marks the row as new; rows built around an existing contact
            // keep false.
            m_bIsNew = true;
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Тип контактных данных
        /// </summary>
        public CContragentContact.ContactType Type
        {
            set
            {
                Contact.Type = value;
            }
            get { return Contact.Type; }
        }


        /// <summary>
        /// Подпись к контактной информации
        /// </summary>
        public string Caption
        {
            set
            {
                Contact.Caption = value;
            }
            get { return Contact.Caption; }
        }


        /// <summary>
        /// Number text of the contact, read and written straight through Contact.
        /// </summary>
        public string Number
        {
            set
            {
                Contact.Number = value;
            }
            get { return Contact.Number; }
        }


        /// <summary>
        /// Признак того что контакт является дефолтным
        /// </summary>
        public bool IsDefalut
        {
            set
            {
                Contact.Default = value;
            }
            get { return Contact.Default; }
        }


        /// <summary>
        /// Признак того что объект только что создан
        /// </summary>
        public bool IsNew
        {
            get { return m_bIsNew; }
        }

        /// <summary>
        /// Created lazily with a new Guid on first access, so a row made by the parameterless
        /// constructor still has a contact and the properties never see null.
        /// </summary>
        public CContragentContact Contact
        {
            get {
                if (m_Contact == null)
                {
                    m_Contact = new CContragentContact(Guid.NewGuid());
                }
                return m_Contact; 
            }
        }
        #endregion

        private CContragentContact m_Contact;

        private bool m_bIsNew = false;
   }

    /// <summary>
    /// Отображение полной информации о контрагенте
    /// </summary>
    public class ClientEditorCommon : System.Windows.Forms.UserControl, IContragentEditor, IContragentPage
    {
        #region InternalControls
        private galriTra.Controls.lanvariaLabel lanvariaLabel3;
        private galriTra.Controls.lanvariaLabel lanvariaLabel1;
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private galriTra.Controls.lanvariaLabel lanvariaLabel2;
        private galriTra.Controls.lanvariaLabel lanvariaLabel4;
        private galriTra.Controls.lanvariaBevel lanvariaBevel1;
        private galriTra.Controls.lanvariaLabel ResultLabel;
        private galriTra.Controls.lanvariaButton btnAdd;
        private galriTra.Controls.lanvariaButton btnEdit;
        private galriTra.Controls.lanvariaButton btnDelete;
        private galriTra.Controls.lanvariaTextEdit txtCode;
        private galriTra.Controls.lanvariaTextEdit txtName;
        private galriTra.Controls.lanvariaGridControl grdContacts;
        private galriTra.Controls.lanvariaGridColumn ColumnContactType;
        private galriTra.Controls.lanvariaGridColumn ColumnSubscription;
        private galriTra.Controls.lanvariaGridColumn ColumnNumber;
        private galriTra.Controls.lanvariaGridView grvContacts;
        private galriTra.Controls.lanvariaComboCheckSet cbxKeyWords;
        #endregion

        #region Свойства
        /// <summary>
        /// Both read the text boxes at the time of the call, not the counterparty object.
        /// </summary>
        public string Code { get { return txtCode.Text; } }

        public string ClientName { get { return txtName.Text; } }
        

        /// <summary>
        /// Maps keyword id to its combo item for every loaded or typed keyword, checked or not; the
        /// Checked flag of each item tells which apply.
        /// </summary>
        public Hashtable KeyWords { get { return m_htKeyWords; } }
        

        /// <summary>
        /// Holds CContragentContactRow objects and is the grid's data source; Delete removes only
        /// from this list.
        /// </summary>
        public ArrayList Contacts { get { return alContacts; } }
        #endregion
        //--------------------
        //      Поля
        //--------------------
        private bool m_bIsNew;
        /// <summary>
        /// True until RefreshData completes, so repeated show and hide do not reload; Clear sets it
        /// back.
        /// </summary>
        private bool m_bNeedRefresh;

        private EColorGroup m_eColorGroup;

        /// <summary>
        /// Set by the Contragent property; null means a new counterparty with empty fields.
        /// </summary>
        private lanvaria.Objects.CContragent m_Contragent;

        private ArrayList alContacts = new ArrayList();

        /// <summary>
        /// One dialog instance is shared by Add and Edit; PrepareShowing fills it before each
        /// ShowDialog.
        /// </summary>
        private EditForm m_FormEdit;

        /// <summary>
        /// Keyword id to combo item; ids come from the server rows or from Guid.NewGuid for typed
        /// words.
        /// </summary>
        private Hashtable m_htKeyWords;
        /// <summary>
        /// Keyword name to id, used on Leave to tell typed words already known from new ones.
        /// </summary>
        private Hashtable m_htKeyWordNames;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Raised from OnRowDblClick with the focused row after a left double-click on a row; null
        /// means nobody listens.
        /// </summary>
        public ContragentContactEventHandler grdDoubleClick = null;

        /// <summary>
        /// Set on any edit of the keyword combo and consumed by the Leave handler, so parsing
        /// happens only after a change.
        /// </summary>
        private bool m_bNeedResetKeyWordsCombo = false;

        private EventHandler m_SaveClick;
        private EventHandler m_CancelClick;

        public ClientEditorCommon() : this(EColorGroup.Blue)
        {
        }


        public ClientEditorCommon(EColorGroup eColorGroup)
        {
            m_eColorGroup = eColorGroup;
            m_bNeedRefresh = true;
            // Controls are created here, so the color setup below must follow this call.
            InitializeComponent();

            m_FormEdit = new EditForm(m_eColorGroup);

            txtName.ColorGroup = txtCode.ColorGroup = cbxKeyWords.ColorGroup = grvContacts.ColorGroup = m_eColorGroup;
            txtName.UseColorGroup = txtCode.UseColorGroup = true;
            btnAdd.ColorGroup = btnEdit.ColorGroup = btnDelete.ColorGroup = m_eColorGroup;
            btnAdd.UseColorGroup = btnEdit.UseColorGroup = btnDelete.UseColorGroup = true;

            ButtonBar.ColorGroup = btnAdd.ColorGroup = btnEdit.ColorGroup = btnDelete.ColorGroup = m_eColorGroup;
            grvContacts.UseColorGroup = true;

            // The last argument is the tag that ButtonBar_OnButtonPressed switches on: 1 for save,
            // 2 for cancel.
            ButtonBar.RightButtons.Add(new ButtonProperty("Сохранить", "F2", Keys.F2, 1));
            ButtonBar.RightButtons.Add(new ButtonProperty("Отмена", "Esc", Keys.Escape, 2));
            ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);

            m_htKeyWords = new Hashtable();
            m_htKeyWordNames = new Hashtable();

            // The grid is bound to the same list object that Add, Edit and Delete change, so those
            // handlers only need to refresh it.
            grdContacts.DataSource = alContacts;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.txtCode = new galriTra.Controls.lanvariaTextEdit();
            this.lanvariaLabel3 = new galriTra.Controls.lanvariaLabel();
            this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
            this.txtName = new galriTra.Controls.lanvariaTextEdit();
            this.lanvariaLabel4 = new galriTra.Controls.lanvariaLabel();
            this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
            this.grdContacts = new galriTra.Controls.lanvariaGridControl();
            this.grvContacts = new galriTra.Controls.lanvariaGridView();
            this.ColumnContactType = new galriTra.Controls.lanvariaGridColumn();
            this.ColumnSubscription = new galriTra.Controls.lanvariaGridColumn();
            this.ColumnNumber = new galriTra.Controls.lanvariaGridColumn();
            this.ResultLabel = new galriTra.Controls.lanvariaLabel();
            this.btnAdd = new galriTra.Controls.lanvariaButton();
            this.btnEdit = new galriTra.Controls.lanvariaButton();
            this.btnDelete = new galriTra.Controls.lanvariaButton();
            this.cbxKeyWords = new galriTra.Controls.lanvariaComboCheckSet();
            ((System.ComponentModel.ISupportInitialize)(this.txtCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdContacts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grvContacts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxKeyWords.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // txtCode
            // 
            this.txtCode.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.txtCode.EditValue = "";
            this.txtCode.Location = new System.Drawing.Point(130, 41);
            this.txtCode.MainColor = System.Drawing.Color.Empty;
            this.txtCode.Name = "txtCode";
            this.txtCode.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txtCode.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.txtCode.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtCode.Properties.Appearance.Options.UseBackColor = true;
            this.txtCode.Properties.Appearance.Options.UseBorderColor = true;
            this.txtCode.Properties.Appearance.Options.UseFont = true;
            this.txtCode.Properties.AutoHeight = false;
            this.txtCode.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.txtCode.Size = new System.Drawing.Size(160, 19);
            this.txtCode.TabIndex = 19;
            this.txtCode.UseColorGroup = true;
            // 
            // lanvariaLabel3
            // 
            this.lanvariaLabel3.AutoSize = true;
            this.lanvariaLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel3.ForeColor = System.Drawing.Color.DimGray;
            this.lanvariaLabel3.Location = new System.Drawing.Point(28, 43);
            this.lanvariaLabel3.Name = "lanvariaLabel3";
            this.lanvariaLabel3.Size = new System.Drawing.Size(73, 16);
            this.lanvariaLabel3.TabIndex = 18;
            this.lanvariaLabel3.Text = "Код клиента:";
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.AutoSize = true;
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel1.Location = new System.Drawing.Point(16, 16);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(133, 16);
            this.lanvariaLabel1.TabIndex = 17;
            this.lanvariaLabel1.Text = "Общие данные клиента:";
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 16;
            // 
            // lanvariaLabel2
            // 
            this.lanvariaLabel2.AutoSize = true;
            this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel2.ForeColor = System.Drawing.Color.DimGray;
            this.lanvariaLabel2.Location = new System.Drawing.Point(28, 78);
            this.lanvariaLabel2.Name = "lanvariaLabel2";
            this.lanvariaLabel2.Size = new System.Drawing.Size(45, 16);
            this.lanvariaLabel2.TabIndex = 18;
            this.lanvariaLabel2.Text = "Клиент:";
            // 
            // txtName
            // 
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.txtName.EditValue = "";
            this.txtName.Location = new System.Drawing.Point(130, 76);
            this.txtName.MainColor = System.Drawing.Color.Empty;
            this.txtName.Name = "txtName";
            this.txtName.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txtName.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.txtName.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtName.Properties.Appearance.Options.UseBackColor = true;
            this.txtName.Properties.Appearance.Options.UseBorderColor = true;
            this.txtName.Properties.Appearance.Options.UseFont = true;
            this.txtName.Properties.AutoHeight = false;
            this.txtName.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.txtName.Size = new System.Drawing.Size(492, 19);
            this.txtName.TabIndex = 19;
            this.txtName.UseColorGroup = true;
            // 
            // lanvariaLabel4
            // 
            this.lanvariaLabel4.AutoSize = true;
            this.lanvariaLabel4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel4.ForeColor = System.Drawing.Color.DimGray;
            this.lanvariaLabel4.Location = new System.Drawing.Point(28, 113);
            this.lanvariaLabel4.Name = "lanvariaLabel4";
            this.lanvariaLabel4.Size = new System.Drawing.Size(96, 16);
            this.lanvariaLabel4.TabIndex = 18;
            this.lanvariaLabel4.Text = "Ключевые слова:";
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.bsInset;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.Black;
            this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel1.LineMargin = 0;
            this.lanvariaBevel1.Location = new System.Drawing.Point(8, 146);
            this.lanvariaBevel1.Name = "lanvariaBevel1";
            this.lanvariaBevel1.Size = new System.Drawing.Size(614, 8);
            this.lanvariaBevel1.TabIndex = 33;
            this.lanvariaBevel1.Text = "lanvariaBevel1";
            // 
            // grdContacts
            // 
            this.grdContacts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdContacts.EmbeddedNavigator.Name = "";
            this.grdContacts.Location = new System.Drawing.Point(18, 192);
            this.grdContacts.MainView = this.grvContacts;
            this.grdContacts.Name = "grdContacts";
            this.grdContacts.Size = new System.Drawing.Size(486, 220);
            this.grdContacts.TabIndex = 47;
            this.grdContacts.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.grvContacts});
            // 
            // grvContacts
            // 
            this.grvContacts.Appearance.FocusedCell.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(235)))), ((int)(((byte)(245)))));
            this.grvContacts.Appearance.FocusedCell.Options.UseBackColor = true;
            this.grvContacts.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(235)))), ((int)(((byte)(245)))));
            this.grvContacts.Appearance.FocusedRow.Options.UseBackColor = true;
            this.grvContacts.Appearance.HeaderPanel.BackColor = System.Drawing.Color.White;
            this.grvContacts.Appearance.HeaderPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.grvContacts.Appearance.HeaderPanel.Options.UseBackColor = true;
            this.grvContacts.Appearance.HeaderPanel.Options.UseFont = true;
            this.grvContacts.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(235)))), ((int)(((byte)(245)))));
            this.grvContacts.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.grvContacts.Appearance.SelectedRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(235)))), ((int)(((byte)(245)))));
            this.grvContacts.Appearance.SelectedRow.Options.UseBackColor = true;
            this.grvContacts.Appearance.TopNewRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(235)))), ((int)(((byte)(245)))));
            this.grvContacts.Appearance.TopNewRow.Options.UseBackColor = true;
            this.grvContacts.Appearance.VertLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.grvContacts.Appearance.VertLine.Options.UseBackColor = true;
            this.grvContacts.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.grvContacts.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.grvContacts.ColumnPanelRowHeight = 20;
            this.grvContacts.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.ColumnContactType,
            this.ColumnSubscription,
            this.ColumnNumber});
            this.grvContacts.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
            this.grvContacts.GridControl = this.grdContacts;
            this.grvContacts.Name = "grvContacts";
            this.grvContacts.OptionsBehavior.Editable = false;
            this.grvContacts.OptionsCustomization.AllowColumnMoving = false;
            this.grvContacts.OptionsCustomization.AllowFilter = false;
            this.grvContacts.OptionsCustomization.AllowGroup = false;
            this.grvContacts.OptionsMenu.EnableColumnMenu = false;
            this.grvContacts.OptionsMenu.EnableFooterMenu = false;
            this.grvContacts.OptionsMenu.EnableGroupPanelMenu = false;
            this.grvContacts.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.grvContacts.OptionsSelection.EnableAppearanceHideSelection = false;
            this.grvContacts.OptionsView.ShowDetailButtons = false;
            this.grvContacts.OptionsView.ShowFilterPanel = false;
            this.grvContacts.OptionsView.ShowGroupPanel = false;
            this.grvContacts.OptionsView.ShowHorzLines = false;
            this.grvContacts.OptionsView.ShowIndicator = false;
            this.grvContacts.PaintStyleName = "Flat";
            this.grvContacts.RowHeight = 18;
            this.grvContacts.DoubleClick += new System.EventHandler(this.grvContacts_DoubleClick);
            // 
            // ColumnContactType
            // 
            this.ColumnContactType.Caption = "Тип контакта";
            this.ColumnContactType.FieldName = "ContactType";
            this.ColumnContactType.Name = "ColumnContactType";
            this.ColumnContactType.OptionsColumn.AllowEdit = false;
            this.ColumnContactType.OptionsColumn.AllowFocus = false;
            this.ColumnContactType.OptionsColumn.ReadOnly = true;
            this.ColumnContactType.OptionsColumn.ShowInCustomizationForm = false;
            this.ColumnContactType.OptionsFilter.AllowAutoFilter = false;
            this.ColumnContactType.OptionsFilter.AllowFilter = false;
            this.ColumnContactType.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.ColumnContactType.Visible = true;
            this.ColumnContactType.VisibleIndex = 0;
            this.ColumnContactType.Width = 90;
            // 
            // ColumnSubscription
            // 
            this.ColumnSubscription.AppearanceHeader.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ColumnSubscription.AppearanceHeader.Options.UseBackColor = true;
            this.ColumnSubscription.Caption = "Подпись";
            this.ColumnSubscription.FieldName = "Subscription";
            this.ColumnSubscription.HighLighted = true;
            this.ColumnSubscription.Name = "ColumnSubscription";
            this.ColumnSubscription.OptionsColumn.AllowEdit = false;
            this.ColumnSubscription.OptionsColumn.AllowFocus = false;
            this.ColumnSubscription.OptionsColumn.ReadOnly = true;
            this.ColumnSubscription.OptionsColumn.ShowInCustomizationForm = false;
            this.ColumnSubscription.OptionsFilter.AllowAutoFilter = false;
            this.ColumnSubscription.OptionsFilter.AllowFilter = false;
            this.ColumnSubscription.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.ColumnSubscription.Visible = true;
            this.ColumnSubscription.VisibleIndex = 1;
            this.ColumnSubscription.Width = 220;
            // 
            // ColumnNumber
            // 
            this.ColumnNumber.Caption = "Номер";
            this.ColumnNumber.FieldName = "Number";
            this.ColumnNumber.Name = "ColumnNumber";
            this.ColumnNumber.OptionsColumn.AllowEdit = false;
            this.ColumnNumber.OptionsColumn.AllowFocus = false;
            this.ColumnNumber.OptionsColumn.ReadOnly = true;
            this.ColumnNumber.OptionsColumn.ShowInCustomizationForm = false;
            this.ColumnNumber.OptionsFilter.AllowAutoFilter = false;
            this.ColumnNumber.OptionsFilter.AllowFilter = false;
            this.ColumnNumber.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.ColumnNumber.Visible = true;
            this.ColumnNumber.VisibleIndex = 2;
            this.ColumnNumber.Width = 188;
            // 
            // ResultLabel
            // 
            this.ResultLabel.AutoSize = true;
            this.ResultLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ResultLabel.Location = new System.Drawing.Point(16, 176);
            this.ResultLabel.Name = "ResultLabel";
            this.ResultLabel.Size = new System.Drawing.Size(159, 16);
            this.ResultLabel.TabIndex = 46;
            this.ResultLabel.Text = "Контактные данные клиента:";
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(223)))), ((int)(((byte)(224)))));
            this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
            this.btnAdd.BackColor3 = System.Drawing.Color.White;
            this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnAdd.Image = null;
            this.btnAdd.Location = new System.Drawing.Point(512, 192);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(110, 24);
            this.btnAdd.TabIndex = 50;
            this.btnAdd.Text = "Добавить";
            this.btnAdd.UseColorGroup = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEdit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(223)))), ((int)(((byte)(224)))));
            this.btnEdit.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
            this.btnEdit.BackColor3 = System.Drawing.Color.White;
            this.btnEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.btnEdit.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.btnEdit.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnEdit.Image = null;
            this.btnEdit.Location = new System.Drawing.Point(512, 226);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(110, 24);
            this.btnEdit.TabIndex = 49;
            this.btnEdit.Text = "Изменить";
            this.btnEdit.UseColorGroup = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(223)))), ((int)(((byte)(224)))));
            this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
            this.btnDelete.BackColor3 = System.Drawing.Color.White;
            this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnDelete.Image = null;
            this.btnDelete.Location = new System.Drawing.Point(512, 260);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(110, 24);
            this.btnDelete.TabIndex = 48;
            this.btnDelete.Text = "Удалить";
            this.btnDelete.UseColorGroup = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // cbxKeyWords
            // 
            this.cbxKeyWords.AutoWidth = true;
            this.cbxKeyWords.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.cbxKeyWords.EditValue = "";
            this.cbxKeyWords.Location = new System.Drawing.Point(130, 111);
            this.cbxKeyWords.Name = "cbxKeyWords";
            this.cbxKeyWords.PopupWindowHeight = 150;
            this.cbxKeyWords.Properties.AllowFocused = false;
            this.cbxKeyWords.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxKeyWords.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.cbxKeyWords.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxKeyWords.Properties.Appearance.Options.UseFont = true;
            this.cbxKeyWords.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxKeyWords.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxKeyWords.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxKeyWords.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxKeyWords.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxKeyWords.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxKeyWords.Properties.AutoHeight = false;
            this.cbxKeyWords.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.cbxKeyWords.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbxKeyWords.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.cbxKeyWords.Properties.PopupBorderStyle = DevExpress.XtraEditors.Controls.PopupBorderStyles.NoBorder;
            this.cbxKeyWords.Properties.PopupFormWidth = 200;
            this.cbxKeyWords.Properties.PopupSizeable = false;
            this.cbxKeyWords.Properties.ShowPopupCloseButton = false;
            this.cbxKeyWords.Properties.ShowPopupShadow = false;
            this.cbxKeyWords.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            this.cbxKeyWords.ShouldUpdateText = true;
            this.cbxKeyWords.Size = new System.Drawing.Size(492, 19);
            this.cbxKeyWords.TabIndex = 51;
            this.cbxKeyWords.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            this.cbxKeyWords.EditValueChanged += new System.EventHandler(this.cbxKeyWords_EditValueChanged);
            // 
            // ClientEditorCommon
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbxKeyWords);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.grdContacts);
            this.Controls.Add(this.ResultLabel);
            this.Controls.Add(this.lanvariaBevel1);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.lanvariaLabel3);
            this.Controls.Add(this.lanvariaLabel1);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.lanvariaLabel2);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lanvariaLabel4);
            this.Name = "ClientEditorCommon";
            this.Size = new System.Drawing.Size(640, 480);
            this.VisibleChanged += new System.EventHandler(this.ClientEditorCommon_VisibleChanged);
            this.Load += new System.EventHandler(this.ClientEditorCommon_Load);
            this.Leave += new System.EventHandler(this.ClientEditorCommon_Leave);
            ((System.ComponentModel.ISupportInitialize)(this.txtCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdContacts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grvContacts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxKeyWords.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Методы
        private void RefreshData()
        {
            // Nothing loads without a data provider, in the designer, or when the data was already
            // loaded since the last Clear.
            if (ClientStatic.CP == null || DesignMode || !m_bNeedRefresh)
                return;

            // With no counterparty assigned, only the keyword list is loaded and the text fields
            // and grid stay as they are.
            m_bIsNew = (m_Contragent == null);

            #region Загрузка ключевых слов
            ArrayList alKeyWords = null;
            // The provider fills the list; each element is read as an object array of id and name.
            ClientStatic.CP.OfficeContragents_GetKeyWords(ref alKeyWords);

            // Combo items and both tables are rebuilt from scratch, dropping any keywords typed
            // before.
            cbxKeyWords.Items.Clear();
            m_htKeyWords.Clear();
            m_htKeyWordNames.Clear();
            cbxKeyWords.Redraw();
            for (int i = 0; i < alKeyWords.Count; i++)
            {
                object[] oKeyWord = alKeyWords[i] as object[];
                TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                item.ParentTree = cbxKeyWords.BoxTree;
                item.Parent = null;
                // Keyword rows are {id, name}. The tag holds the raw oKeyWord[0], the same value
                // that keys m_htKeyWords; keywords typed by the user get a Guid key and tag.
                item.Tag = oKeyWord[0];
                item.Text = Convert.ToString(oKeyWord[1]);
                cbxKeyWords.Items.Add(item);
                // Hashtable.Add throws on a repeated key, so an id or a name appearing twice in
                // the server list stops the load.
                m_htKeyWords.Add(oKeyWord[0], item);
                m_htKeyWordNames.Add(oKeyWord[1], oKeyWord[0]);
            }
            // Sorting happens once after all items are added, then one redraw shows the result.
            cbxKeyWords.Items.SortByName();
            cbxKeyWords.Redraw();
            #endregion

            if (!m_bIsNew)
            {
                txtCode.Text = m_Contragent.Code;
                txtName.Text = m_Contragent.Name;
                TreeSimpleItemInfo item;
                // Keys of the counterparty's keyword table are looked up as Guid ids in
                // m_htKeyWords and the matching combo items are checked.
                foreach (Guid key in m_Contragent.KeyWords.Keys)
                {
                    item = m_htKeyWords[key] as TreeSimpleItemInfo;
                    item.Checked = true;
                }

                #region Отображение списка контактов
                CContragentContactRow row;
                try
                {
                    // The row list is rebuilt in place so the grid, bound to this same list, keeps
                    // its source object.
                    alContacts.Clear();
                    foreach (CContragentContact contact in m_Contragent.Contacts)
                    {
                        row = new CContragentContactRow(contact);
                        alContacts.Add(row);
                    }
                    grvContacts.BeginUpdate();
                    try
                    {
                        // The source is detached and re-attached between refreshes inside
                        // BeginUpdate and EndUpdate; this also re-binds the grid after Clear left
                        // its source null.
                        grdContacts.RefreshDataSource();
                        grdContacts.DataSource = null;
                        grdContacts.DataSource = alContacts;
                        grdContacts.RefreshDataSource();
                    }
                    finally
                    {
                        grvContacts.EndUpdate();
                    }
                }
                catch (Exception ex)
                {
                    // Errors while building contact rows are logged, not rethrown, and the refresh
                    // flag below is still cleared.
                    ClientStatic.Log(ex);
                }
                #endregion
            }

            m_bNeedRefresh = false;
        }

        private void ClientEditorCommon_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Loading is deferred to the moment the control is shown, so Contragent must be set before
        /// it becomes visible.
        /// </summary>
        private void ClientEditorCommon_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                RefreshData();
            }
        }
        #endregion

        private void ClientEditorCommon_Leave(object sender, EventArgs e)
        {
            // Runs only if the combo text changed since the last leave.
            if (!m_bNeedResetKeyWordsCombo)
                return;
            m_bNeedResetKeyWordsCombo = false;

            string str = cbxKeyWords.Text.Trim();
            // Words are split on comma, semicolon or space with empties dropped; e.g. "red; blue
            // red" gives red, blue, red.
            string[] s = str.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            bool needRefresh = false;
            Guid gid;
            TreeSimpleItemInfo item;
            foreach (string key in s)
            {
                // The name lookup is exact, and a word added earlier in this loop is found on its
                // next occurrence, so "red" in the example above is added only once.
                if (!m_htKeyWordNames.ContainsKey(key))
                {
                    needRefresh = true;
                    // A typed keyword gets a fresh Guid both as its key and as the item tag, and
                    // is checked at once.
                    gid = Guid.NewGuid();

                    item = new TreeSimpleItemInfo();
                    item.ParentTree = cbxKeyWords.BoxTree;
                    item.Parent = null;
                    item.Tag = gid;
                    item.Text = key;
                    item.Checked = true;
                    cbxKeyWords.Items.Add(item);
                    m_htKeyWords.Add(gid, item);
                    m_htKeyWordNames.Add(key, gid);
                }
            }
            if(needRefresh)
                cbxKeyWords.Redraw();
        }

        private void cbxKeyWords_EditValueChanged(object sender, EventArgs e)
        {
            m_bNeedResetKeyWordsCombo = true;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            m_FormEdit.Caption = "Новый контакт";
            m_FormEdit.IsEditNew = true;
            // Passing null prepares an empty form for a new contact.
            m_FormEdit.PrepareShowing(null);
            if (m_FormEdit.ShowDialog() == DialogResult.OK)
            {
                // The four-argument constructor creates a new contact with its own Guid and marks
                // the row IsNew.
                alContacts.Add( new CContragentContactRow(m_FormEdit.CtrlEdit.Caption,
                                                          m_FormEdit.CtrlEdit.Number,
                                                          m_FormEdit.CtrlEdit.ContactType,
                                                          m_FormEdit.CtrlEdit.IsDefault));
                // Clear sets the grid source to null, so when the first row appears the list is
                // attached again before refreshing.
                if (alContacts.Count == 1)
                {
                    grdContacts.DataSource = null;
                    grdContacts.DataSource = alContacts;
                }
                grdContacts.RefreshDataSource();
                // Focus moves to the added row; e.g. with three rows the new one has index 3,
                // which is count minus one.
                grvContacts.FocusedRowHandle = alContacts.Count - 1;
            }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            m_FormEdit.Caption = "Новый контакт";
            m_FormEdit.IsEditNew = true;

            // The row handle is mapped to a list index; no focused row or a stale handle gives an
            // index outside the list and the handler returns.
            int nIndex = grvContacts.GetDataSourceRowIndex(grvContacts.FocusedRowHandle);
            if (nIndex < 0 || nIndex >= alContacts.Count)
                return;
            CContragentContactRow row = alContacts[nIndex] as CContragentContactRow;
            m_FormEdit.PrepareShowing(row);

            if (m_FormEdit.ShowDialog() == DialogResult.OK)
            {
                // These setters write through to the wrapped contact, which for loaded rows is the
                // same object as in the counterparty's Contacts.
                row.Caption = m_FormEdit.CtrlEdit.Caption;
                row.Number = m_FormEdit.CtrlEdit.Number;
                row.Type = m_FormEdit.CtrlEdit.ContactType;
                row.IsDefalut = m_FormEdit.CtrlEdit.IsDefault;

                grvContacts.RefreshRow(grvContacts.FocusedRowHandle);
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // The handle is kept to put focus back near the same position after removal.
            int nCurHandle = grvContacts.FocusedRowHandle;
            int nCurIndex = grvContacts.GetDataSourceRowIndex(nCurHandle);
            if (nCurIndex < 0 || nCurIndex >= alContacts.Count)
                return;
            // Only the list row goes; the contact stays in the counterparty object.
            alContacts.RemoveAt(nCurIndex);
            grdContacts.RefreshDataSource();
            // Focus stays at the same handle unless it is now past the end; e.g. deleting the last
            // of four rows at handle 3 leaves three rows and focus moves to 2, while an empty list
            // gives -1.
            grvContacts.FocusedRowHandle = (nCurHandle > alContacts.Count - 1) ? alContacts.Count - 1 : nCurHandle;            
        }

        /// <summary>
        /// Tag is the number given to each ButtonProperty in the constructor.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            switch ((int)Tag)
            {
                    // сохранить
                case 1:
                    // The host's handlers get null for sender and arguments.
                    if (SaveClick != null) SaveClick(null, null);
                    break;
                // cancel
                case 2:
                    if (CancelClick != null) CancelClick(null, null);
                    break;
            }
        }

        private void grvContacts_DoubleClick(object sender, EventArgs e)
        {
            if ((e as MouseEventArgs).Button == MouseButtons.Left)
            {
                // The screen position of the cursor is turned into grid coordinates for the hit
                // test.
                Point pt = grdContacts.PointToClient(Control.MousePosition);
                DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hi = grvContacts.CalcHitInfo(pt);
                // Double-clicks on the header or empty area are ignored; only a click on a data
                // row raises the event.
                if (hi.InRow)
                {
                    // The row passed on is taken from the focused row handle, not from the hit
                    // info.
                    OnRowDblClick(alContacts[grvContacts.GetDataSourceRowIndex(grvContacts.FocusedRowHandle)] as CContragentContactRow);
                }
            }
        }

        private void OnRowDblClick(CContragentContactRow ContactRow)
        {
            if (grdDoubleClick != null)
                grdDoubleClick(ContactRow);
        }


        #region IContragentEditor Members

        public EventHandler SaveClick
        {
            get
            {
                return m_SaveClick;
            }
            set
            {
                m_SaveClick = value;
            }
        }

        public EventHandler CancelClick
        {
            get
            {
                return m_CancelClick;
            }
            set
            {
                m_CancelClick = value;
            }
        }

        /// <summary>
        /// Resets the visible fields and the contact list; the Contragent reference is not reset.
        /// </summary>
        public void Clear()
        {
            txtCode.Text = txtName.Text = cbxKeyWords.Text = string.Empty;
            alContacts.Clear();
            // Unbinding the grid here is why Add rebinds when its list reaches one row.
            grdContacts.DataSource = null;
            // The next time the control becomes visible, RefreshData loads again.
            m_bNeedRefresh = true;
        }

        #endregion

        /// <summary>
        /// These explicit interface setters forward to the control's own Dock, Parent and Visible;
        /// setting Visible to true triggers RefreshData through VisibleChanged.
        /// </summary>
        DockStyle IContragentPage.Dock
        {
            set
            {
                this.Dock = value;
            }
        }
        Control IContragentPage.Parent
        {
            set
            {
                this.Parent = value;
            }
        }
        bool IContragentPage.Visible
        {
            set
            {
                this.Visible = value;
            }
        }

        /// <summary>
        /// Assigning does not reload by itself; the data shows when the control next becomes
        /// visible with a pending refresh.
        /// </summary>
        public lanvaria.Objects.CContragent Contragent
        {
            get { return m_Contragent; }
            set { m_Contragent = value; }
        }
    }
}
