/*
 * Edits one list column's name, data type, size, default value and role in a user control, reading
 * and writing them through typed properties over the editor controls. PrepareShowing fills the
 * controls, either from the parent's current column or with defaults for a new one, so IsEditNew
 * must be set before it is called. The role and data-type combos restrict each other. A role
 * change rebuilds the data-type list through PrepareSQlTypeList. A data-type change rebuilds the
 * role list through PrepareLanvariaTypeList, which also hides single-use roles already held by
 * other columns of the parent. The size box shows "auto" for an automatic size.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Lists.Forms
{
	public class CtrlEdit : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.Container components;
        private galriTra.Controls.lanvariaLabel lblInfo;
        private galriTra.Controls.lanvariaLabel lblName;
        private galriTra.Controls.lanvariaLabel lblDefaultValue;
        private galriTra.Controls.lanvariaLabel lblSize;
        private galriTra.Controls.lanvariaLabel lblSense;
        private galriTra.Controls.lanvariaLabel lblDataType;
        private lanvariaTextEdit2 txtColumnName;
        private lanvariaTextEdit2 txtColumnDefaultValue;
        private lanvariaTextEdit2 txtColumnDataTypeSize;
        private lanvariaComboBox2 cbxColumnLanvariaType;
        private lanvariaComboBox2 cbxColumnDataType;

        /// <summary>
        /// Returns the trimmed name. When it starts with "[", every bracket is removed, so "[First
        /// Name]" becomes "First Name", undoing the wrapping done by
        /// txtColumnName_EditValueChanged.
        /// </summary>
        public string ColName
        {
            get 
            {
                string sColName = txtColumnName.Text.Trim();
                if (sColName.StartsWith("["))
                {
                    sColName = sColName.Replace("[", string.Empty).Replace("]", string.Empty);
                }
                return sColName; 
            }
            // The raw value is kept so PrepareLanvariaTypeList can skip this column's own role when
            // it counts occupied roles. Setting "" for a new column means no existing column is
            // skipped.
            set { m_ColNameEdited = value; txtColumnName.Text = value; }
        }
        
        /// <summary>
        /// The getter maps the role combo's text back to the enum by comparing it with the
        /// CColumnProperty role strings; blank or unmatched text gives None. The setter selects the
        /// matching string, which reaches cbxColumnLanvariaType_SelectedIndexChanged when the
        /// selection changes.
        /// </summary>
        public EColumnType ColumnType
        {
            get  
            {
                if (cbxColumnLanvariaType.Text == CColumnProperty.IdString)
                    return EColumnType.Id;
                if (cbxColumnLanvariaType.Text == CColumnProperty.NameString)
                    return EColumnType.Name;
                if (cbxColumnLanvariaType.Text == CColumnProperty.PhoneString)
                    return EColumnType.Phone;
                if (cbxColumnLanvariaType.Text == CColumnProperty.InfoString)
                    return EColumnType.Information;
                if (cbxColumnLanvariaType.Text == CColumnProperty.OperatorString)
                    return EColumnType.Operator;
                if (cbxColumnLanvariaType.Text == CColumnProperty.SkillTagsString)
                    return EColumnType.SkillTags;
              return EColumnType.None;
                
            }
            set 
            {
                switch (value)
                {

                    case EColumnType.Id:
                            cbxColumnLanvariaType.SelectedItem = CColumnProperty.IdString;
                    break;


                    case EColumnType.Name:
                            cbxColumnLanvariaType.SelectedItem = CColumnProperty.NameString;
                    break;

                    case EColumnType.Phone:
                            cbxColumnLanvariaType.SelectedItem = CColumnProperty.PhoneString;
                    break;

                    case EColumnType.Information:
                            cbxColumnLanvariaType.SelectedItem = CColumnProperty.InfoString;
                    break;

                    case EColumnType.Operator:
                            cbxColumnLanvariaType.SelectedItem = CColumnProperty.OperatorString;
                    break;

                    case EColumnType.SkillTags:
                            cbxColumnLanvariaType.SelectedItem = CColumnProperty.SkillTagsString;
                    break;

                    
                    // An empty string selects the blank entry that PrepareLanvariaTypeList always
                    // adds first.
                    default: cbxColumnLanvariaType.SelectedItem= string.Empty;break;
                }
            }
        }
        public EColumnDataType ColumnDataType
        {
            // Parses the combo text as an enum name. When parsing fails, as with blank text, Int
            // is returned instead.
            get 
            {
                EColumnDataType eDataType = EColumnDataType.Int;
                try
                {
                    eDataType = (EColumnDataType)(Enum.Parse(typeof(EColumnDataType), cbxColumnDataType.Text));
                }
                catch
                {
                }
                return eDataType; 
            }
            // Selects the entry whose text equals the enum name, so PrepareSQlTypeList must
            // already have put that name in the list.
            set { cbxColumnDataType.SelectedItem = Convert.ToString(value); }
        }

        /// <summary>
        /// Returns the size box as a number, or -1 when it does not parse. Both the "auto" text and
        /// blank text give -1, the same value PrepareShowing turns back into "auto".
        /// </summary>
        public int ColDataSize
        {
            get 
            {
                int iSize = 0;
                try
                {
                    iSize = Convert.ToInt32(txtColumnDataTypeSize.Text);
                }
                catch
                {
                    iSize = -1;
                }
                return iSize; 
            }
            set { txtColumnDataTypeSize.Text = Convert.ToString(value); }
        }
       
        public string ColDefaultValue
        {
            get { return txtColumnDefaultValue.Text;}
            set { txtColumnDefaultValue.Text = value;}
        }

        /// <summary>
        /// True, the default, makes PrepareShowing start a blank new column, and false makes it
        /// load the parent's current column. It also decides whether a role change may toggle the
        /// default-value row.
        /// </summary>
        private bool m_bIsEditNew = true;

        public bool IsEditNew
        {
            get 
            {
                return m_bIsEditNew;
            }
            set { m_bIsEditNew = value; }
        }
    

        /// <summary>
        /// Write-only switch that shows or hides the default-value box together with its label.
        /// </summary>
        public bool CanSetDefault
        {
            set 
            {
                txtColumnDefaultValue.Visible =
                lblDefaultValue.Visible = value;
            }
        }
       
        /// <summary>
        /// Shown in the size box instead of a number; ColDataSize reads it as -1.
        /// </summary>
        private const string m_csAutoText = "auto";
        private string m_ColNameEdited = "";
        /// <summary>
        /// Key prefix for the label texts fetched in SetLanguage.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.lists.editcolform.";
        /// <summary>
        /// Supplies the column list scanned for occupied roles and the current column loaded by
        /// PrepareShowing. It must be set before either of them runs.
        /// </summary>
        private CCListDataExtended m_Parent;
        /// <summary>
        /// Index into ClientColors.c_MainColor for the border colors set in the constructor.
        /// </summary>
        protected EColorGroup m_ColorGroup = 0;
    		
		/// <summary>
		/// Builds the designer controls and replaces the label texts. It then paints the border of
		/// every editor, and the drop-down border of both combos, in the main color of the given
		/// group.
		/// </summary>
		public CtrlEdit(EColorGroup eColorGroup, CCListDataExtended Parent)
		{
			InitializeComponent();

            SetLanguage();

            m_Parent = Parent;

            m_ColorGroup = eColorGroup;

            txtColumnName.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            cbxColumnLanvariaType.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            cbxColumnLanvariaType.Properties.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            cbxColumnDataType.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            cbxColumnDataType.Properties.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            txtColumnDataTypeSize.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            txtColumnDefaultValue.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

           
		}


		/// <summary>
		/// Clean up any resources being used.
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


        /// <summary>
        /// Designer layout. The "#" label texts set here are overwritten by SetLanguage, and the
        /// handlers wired here drive the combo and size-box rules further down.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInfo = new galriTra.Controls.lanvariaLabel();
            this.lblName = new galriTra.Controls.lanvariaLabel();
            this.txtColumnName = new galriTra.Controls.lanvariaTextEdit2();
            this.txtColumnDefaultValue = new galriTra.Controls.lanvariaTextEdit2();
            this.lblDefaultValue = new galriTra.Controls.lanvariaLabel();
            this.lblSize = new galriTra.Controls.lanvariaLabel();
            this.txtColumnDataTypeSize = new galriTra.Controls.lanvariaTextEdit2();
            this.cbxColumnLanvariaType = new galriTra.Controls.lanvariaComboBox2();
            this.lblSense = new galriTra.Controls.lanvariaLabel();
            this.lblDataType = new galriTra.Controls.lanvariaLabel();
            this.cbxColumnDataType = new galriTra.Controls.lanvariaComboBox2();
            ((System.ComponentModel.ISupportInitialize)(this.cbxColumnLanvariaType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxColumnDataType.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblInfo.Location = new System.Drawing.Point(24, 16);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(121, 16);
            this.lblInfo.TabIndex = 2;
            this.lblInfo.Text = "#Параметры столбца:";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblName.Location = new System.Drawing.Point(40, 48);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(111, 16);
            this.lblName.TabIndex = 2;
            this.lblName.Text = "#Название столбца:";
            // 
            // txtColumnName
            // 
            this.txtColumnName.AutoSize = false;
            this.txtColumnName.BorderColor = System.Drawing.Color.Gray;
            this.txtColumnName.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.txtColumnName.EditValue = "";
            this.txtColumnName.Location = new System.Drawing.Point(200, 45);
            this.txtColumnName.MainColor = System.Drawing.Color.Empty;
            this.txtColumnName.Name = "txtColumnName";
            this.txtColumnName.SelectionLength = 0;
            this.txtColumnName.SelectionStart = 0;
            this.txtColumnName.Size = new System.Drawing.Size(288, 19);
            this.txtColumnName.TabIndex = 0;
            this.txtColumnName.UseColorGroup = false;
            this.txtColumnName.EditValueChanged += new System.EventHandler(this.txtColumnName_EditValueChanged);
            // 
            // txtColumnDefaultValue
            // 
            this.txtColumnDefaultValue.AutoSize = false;
            this.txtColumnDefaultValue.BorderColor = System.Drawing.Color.Gray;
            this.txtColumnDefaultValue.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.txtColumnDefaultValue.EditValue = "";
            this.txtColumnDefaultValue.Location = new System.Drawing.Point(200, 150);
            this.txtColumnDefaultValue.MainColor = System.Drawing.Color.Empty;
            this.txtColumnDefaultValue.Name = "txtColumnDefaultValue";
            this.txtColumnDefaultValue.SelectionLength = 0;
            this.txtColumnDefaultValue.SelectionStart = 0;
            this.txtColumnDefaultValue.Size = new System.Drawing.Size(288, 19);
            this.txtColumnDefaultValue.TabIndex = 4;
            this.txtColumnDefaultValue.UseColorGroup = false;
            // 
            // lblDefaultValue
            // 
            this.lblDefaultValue.AutoSize = true;
            this.lblDefaultValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblDefaultValue.Location = new System.Drawing.Point(40, 153);
            this.lblDefaultValue.Name = "lblDefaultValue";
            this.lblDefaultValue.Size = new System.Drawing.Size(143, 16);
            this.lblDefaultValue.TabIndex = 2;
            this.lblDefaultValue.Text = "#Значение по умолчанию:";
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblSize.Location = new System.Drawing.Point(384, 83);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(54, 16);
            this.lblSize.TabIndex = 2;
            this.lblSize.Text = "#Размер:";
            // 
            // txtColumnDataTypeSize
            // 
            this.txtColumnDataTypeSize.AutoSize = false;
            this.txtColumnDataTypeSize.BorderColor = System.Drawing.Color.Gray;
            this.txtColumnDataTypeSize.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.txtColumnDataTypeSize.EditValue = "";
            this.txtColumnDataTypeSize.Location = new System.Drawing.Point(448, 80);
            this.txtColumnDataTypeSize.MainColor = System.Drawing.Color.Empty;
            this.txtColumnDataTypeSize.Name = "txtColumnDataTypeSize";
            this.txtColumnDataTypeSize.SelectionLength = 0;
            this.txtColumnDataTypeSize.SelectionStart = 0;
            this.txtColumnDataTypeSize.Size = new System.Drawing.Size(40, 19);
            this.txtColumnDataTypeSize.TabIndex = 2;
            this.txtColumnDataTypeSize.UseColorGroup = false;
            this.txtColumnDataTypeSize.Enter += new System.EventHandler(this.txtColumnDataTypeSize_Enter);
            this.txtColumnDataTypeSize.EditValueChanged += new System.EventHandler(this.txtColumnDataTypeSize_EditValueChanged);
            this.txtColumnDataTypeSize.Leave += new System.EventHandler(this.txtColumnDataTypeSize_Leave);
            // 
            // cbxColumnLanvariaType
            // 
            this.cbxColumnLanvariaType.EditValue = "";
            this.cbxColumnLanvariaType.HighLightColor = System.Drawing.Color.Empty;
            this.cbxColumnLanvariaType.Location = new System.Drawing.Point(200, 115);
            this.cbxColumnLanvariaType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxColumnLanvariaType.Name = "cbxColumnLanvariaType";
            this.cbxColumnLanvariaType.Properties.AllowFocused = false;
            this.cbxColumnLanvariaType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxColumnLanvariaType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxColumnLanvariaType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxColumnLanvariaType.Properties.Appearance.Options.UseFont = true;
            this.cbxColumnLanvariaType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxColumnLanvariaType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxColumnLanvariaType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxColumnLanvariaType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxColumnLanvariaType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxColumnLanvariaType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxColumnLanvariaType.Properties.AutoHeight = false;
            this.cbxColumnLanvariaType.Properties.DropDownRows = 20;
            this.cbxColumnLanvariaType.Properties.ShowPopupShadow = false;
            this.cbxColumnLanvariaType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxColumnLanvariaType.Size = new System.Drawing.Size(288, 19);
            this.cbxColumnLanvariaType.TabIndex = 3;
            this.cbxColumnLanvariaType.UseLeftDots = false;
            this.cbxColumnLanvariaType.SelectedIndexChanged += new System.EventHandler(this.cbxColumnLanvariaType_SelectedIndexChanged);
            this.cbxColumnLanvariaType.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxColumnLanvariaType_QueryPopUp);
            // 
            // lblSense
            // 
            this.lblSense.AutoSize = true;
            this.lblSense.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblSense.Location = new System.Drawing.Point(40, 118);
            this.lblSense.Name = "lblSense";
            this.lblSense.Size = new System.Drawing.Size(78, 16);
            this.lblSense.TabIndex = 2;
            this.lblSense.Text = "#Назначение:";
            // 
            // lblDataType
            // 
            this.lblDataType.AutoSize = true;
            this.lblDataType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblDataType.Location = new System.Drawing.Point(40, 83);
            this.lblDataType.Name = "lblDataType";
            this.lblDataType.Size = new System.Drawing.Size(75, 16);
            this.lblDataType.TabIndex = 2;
            this.lblDataType.Text = "#Тип данных:";
            // 
            // cbxColumnDataType
            // 
            this.cbxColumnDataType.EditValue = "";
            this.cbxColumnDataType.HighLightColor = System.Drawing.Color.Empty;
            this.cbxColumnDataType.Location = new System.Drawing.Point(200, 80);
            this.cbxColumnDataType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxColumnDataType.Name = "cbxColumnDataType";
            this.cbxColumnDataType.Properties.AllowFocused = false;
            this.cbxColumnDataType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxColumnDataType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxColumnDataType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxColumnDataType.Properties.Appearance.Options.UseFont = true;
            this.cbxColumnDataType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxColumnDataType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxColumnDataType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxColumnDataType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxColumnDataType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxColumnDataType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxColumnDataType.Properties.AutoHeight = false;
            this.cbxColumnDataType.Properties.DropDownRows = 20;
            this.cbxColumnDataType.Properties.ShowPopupShadow = false;
            this.cbxColumnDataType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxColumnDataType.Size = new System.Drawing.Size(168, 19);
            this.cbxColumnDataType.TabIndex = 1;
            this.cbxColumnDataType.UseLeftDots = false;
            this.cbxColumnDataType.SelectedIndexChanged += new System.EventHandler(this.cbxColumnDataType_SelectedIndexChanged);
            this.cbxColumnDataType.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxColumnDataType_QueryPopUp);
            // 
            // CtrlEdit
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblDefaultValue);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.lblSense);
            this.Controls.Add(this.lblDataType);
            this.Controls.Add(this.cbxColumnLanvariaType);
            this.Controls.Add(this.txtColumnName);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.txtColumnDefaultValue);
            this.Controls.Add(this.txtColumnDataTypeSize);
            this.Controls.Add(this.cbxColumnDataType);
            this.Name = "CtrlEdit";
            this.Size = new System.Drawing.Size(514, 264);
            ((System.ComponentModel.ISupportInitialize)(this.cbxColumnLanvariaType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxColumnDataType.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        
        /// <summary>
        /// Each label text comes from Lang.Get with m_LangPref plus a short key, for example
        /// m_LangPref + "size", and a second text argument.
        /// </summary>
        private void SetLanguage()
        {
            lblInfo.Text = lanvaria.Objects.Lang.Get(m_LangPref + "colinfo", "Параметры столбца:");
            lblName.Text = lanvaria.Objects.Lang.Get(m_LangPref + "name", "Название столбца:");
            lblDefaultValue.Text = lanvaria.Objects.Lang.Get(m_LangPref + "defaultvalue", "Значение по умолчанию:");
            lblSize.Text = lanvaria.Objects.Lang.Get(m_LangPref + "size", "Размер:");
            lblSense.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sense", "Назначение:");
            lblDataType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "datatype", "Тип данных:");
        }


        /// <summary>
        /// Same string-to-role mapping as the ColumnType getter, but for any text, so the handlers
        /// and PrepareLanvariaTypeList can classify a combo text without reading the property.
        /// </summary>
        private EColumnType GetType(string s)
        {
            if (s == CColumnProperty.IdString)
                return EColumnType.Id;
            if (s == CColumnProperty.NameString)
                return EColumnType.Name;
            if (s == CColumnProperty.PhoneString)
                return EColumnType.Phone;
            if (s == CColumnProperty.InfoString)
                return EColumnType.Information;
            if (s == CColumnProperty.OperatorString)
                return EColumnType.Operator;
            if (s == CColumnProperty.SkillTagsString)
                return EColumnType.SkillTags;
            return EColumnType.None;   
        }
        /// <summary>
        /// This mirrors the role rules in PrepareLanvariaTypeList: it limits data types to those
        /// allowed for the given role. None allows every type.
        /// </summary>
        private void PrepareSQlTypeList(EColumnType fieldtype)
        {
            // Updates are suspended while the list is rebuilt and resumed in the finally block, so
            // the combo is unlocked even if building throws.
            cbxColumnDataType.Properties.BeginUpdate();

            
            EColumnType eColType = fieldtype;
            // The current choice is saved before Clear and reselected at the end. For example,
            // with role Phone and a previous choice of Int, the list becomes only the Int and
            // NVarchar entries in the enum's order, and Int stays selected.
            string sSelectedDataType = (cbxColumnDataType.Text != null ? cbxColumnDataType.Text : "");
            try
            {

                cbxColumnDataType.Properties.Items.Clear();

                string[] sDataTypeNamesArr = Enum.GetNames(typeof(EColumnDataType));

                foreach (string sName in sDataTypeNamesArr)
                {

                    // Добавляем для Id только тип Int
                    if (sName != EColumnDataType.Int.ToString() && eColType == EColumnType.Id)
                        continue;

                    // Добавляем для Наименования только строковые типы
                    if (sName != EColumnDataType.NVarchar.ToString() && sName != EColumnDataType.NText.ToString() && eColType == EColumnType.Name)
                        continue;

                    // Добавляем для Телефона только типы Int и Nvarchar
                    if (sName != EColumnDataType.NVarchar.ToString() && sName != EColumnDataType.Int.ToString() && eColType == EColumnType.Phone)
                        continue;
        
                    // Добавляем для Operator только типы Guid
                    if (sName != EColumnDataType.Uniqueidentifier.ToString() && eColType == EColumnType.Operator)
                        continue;

                    // Добавляем для Skill только строковые типы
                    if (sName != EColumnDataType.NVarchar.ToString() && sName != EColumnDataType.NText.ToString() && eColType == EColumnType.SkillTags)
                        continue;

                    // Добавляем про остальные столбцы любой тип

                        cbxColumnDataType.Properties.Items.Add(sName);

                }
            
            }
            finally
            {
                cbxColumnDataType.Properties.EndUpdate();
            }
            cbxColumnDataType.SelectedItem = sSelectedDataType;
        }

        /// <summary>
        /// Rebuilds the role list for the given data-type name. A role held by another column is
        /// left out unless the current selection already is that role, and each role is offered
        /// only for its data types; a blank data type offers every free role. Entries come in a
        /// fixed order: blank, Id, Name, Operator, SkillTags, Phone, Info.
        /// </summary>
        private void PrepareLanvariaTypeList(string datatype)
        {
            cbxColumnLanvariaType.Properties.BeginUpdate();
            
            // Read before the list is cleared and reselected at the end. It also serves as
            // fieldtype, so a role already chosen here stays offered even when it counts as
            // occupied.
            string sColLanvariaType = (cbxColumnLanvariaType.Text != null ? cbxColumnLanvariaType.Text : "");

            EColumnType fieldtype = GetType(sColLanvariaType);
            
            string sDataType = datatype;

            try
            {
                cbxColumnLanvariaType.Properties.Items.Clear();

                bool bIdOccupied       = false;
                bool bNameOccupied     = false;
                bool bOperatorOccupied = false;
                bool bSkillOccupied  = false;

                // Only Id, Name, Operator and SkillTags are marked occupied; Phone and Information
                // may appear on any number of columns.
                foreach (CColumnProperty col in m_Parent.Columns)
                {
                    if (col.Name == m_ColNameEdited) //редактируем свойство колонки -> пропускай себя
                       continue;

                    switch (col.ColumnType)
                    {
                        case EColumnType.Id: bIdOccupied = true; break;
                        case EColumnType.Name: bNameOccupied = true; break;
                        case EColumnType.Operator: bOperatorOccupied = true; break;
                        case EColumnType.SkillTags: bSkillOccupied = true; break;
                        default: break;
                    }
                }
                cbxColumnLanvariaType.Properties.Items.Add(string.Empty);
                {
                    bool bEmptyType = false;

                    if (sDataType == "")
                        bEmptyType = true;

                    // Example: data type Int, another column already Id, current role blank. Id is
                    // skipped, and the list ends as blank, Phone, Info.
                    if (!bIdOccupied || fieldtype == EColumnType.Id)
                        {
                            if (bEmptyType || sDataType == EColumnDataType.Int.ToString())
                                cbxColumnLanvariaType.Properties.Items.Add(CColumnProperty.IdString);
                        }

                    if (!bNameOccupied || fieldtype == EColumnType.Name)
                    {
                        if (bEmptyType || sDataType == EColumnDataType.NVarchar.ToString() || sDataType == EColumnDataType.NText.ToString())
                            cbxColumnLanvariaType.Properties.Items.Add(CColumnProperty.NameString);
                    }
                    if (!bOperatorOccupied || fieldtype == EColumnType.Operator)
                    {
                        if (bEmptyType || sDataType == EColumnDataType.Uniqueidentifier.ToString())
                            cbxColumnLanvariaType.Properties.Items.Add(CColumnProperty.OperatorString);
                    }
                    if (!bSkillOccupied || fieldtype == EColumnType.SkillTags)
                    {
                        if (bEmptyType || sDataType == EColumnDataType.NVarchar.ToString() || sDataType == EColumnDataType.NText.ToString())
                            cbxColumnLanvariaType.Properties.Items.Add(CColumnProperty.SkillTagsString);
                    }
                    if (bEmptyType || sDataType == EColumnDataType.Int.ToString() || sDataType == EColumnDataType.NVarchar.ToString())
                        cbxColumnLanvariaType.Properties.Items.Add(CColumnProperty.PhoneString);

                    cbxColumnLanvariaType.Properties.Items.Add(CColumnProperty.InfoString);
                }

            }
            finally
            {
                cbxColumnLanvariaType.Properties.EndUpdate();
            }

            cbxColumnLanvariaType.SelectedItem = sColLanvariaType ;
        }


        /// <summary>
        /// Resets all editors, then fills them. The combo items are rebuilt before any value is
        /// selected, since selection works by matching an item text.
        /// </summary>
        public void PrepareShowing()
        {
            txtColumnName.Text = txtColumnDataTypeSize.Text = txtColumnDefaultValue.Text = string.Empty;

            cbxColumnLanvariaType.SelectedIndex = cbxColumnDataType.SelectedIndex = -1;

            // Fetched in both branches but only read when editing an existing column.
            CColumnProperty prop = m_Parent.GetCurrentColumnProperty();
            if (!m_bIsEditNew)
            {

                // Also sets m_ColNameEdited, so the occupied-role scan skips this column.
                this.ColName = prop.Name;

                // Clearing both selections first makes the lists below build from a blank state:
                // the role list gets no current role, and the data-type list is built
                // unrestricted.
                cbxColumnDataType.SelectedItem = "";
                cbxColumnLanvariaType.SelectedItem = "";

                this.PrepareLanvariaTypeList(prop.DataType);
                this.PrepareSQlTypeList(EColumnType.None);

                // Selecting the data type goes through cbxColumnDataType_SelectedIndexChanged when
                // the selection changes, which rebuilds the role list for that type and resets the
                // size box to auto. Selecting the role then narrows the data-type list.
                this.ColumnDataType = prop.СolumnDataType;
                this.ColumnType = prop.ColumnType;
                //там может лежать int
                this.ColDefaultValue = Convert.ToString(prop.DefaultValue);
 
            }
            //new Column
            else
            {
                // An empty name means no existing column is skipped in the role scan, and None
                // selects the blank role entry.
                this.ColName = "";
                this.ColumnType = EColumnType.None;
                
                // NVarchar is preselected for a new column; the Contains check leaves the
                // selection unchanged if the list lacks it.
                string sDefaultDataType = EColumnDataType.NVarchar.ToString();

                this.PrepareLanvariaTypeList(sDefaultDataType);
                this.PrepareSQlTypeList(EColumnType.None);

                if (cbxColumnDataType.Properties.Items.Contains(sDefaultDataType))
                  cbxColumnDataType.SelectedItem = sDefaultDataType;
                   
            }
            // The size is written last because selecting a data type above resets the size box to
            // auto through the data-type handler. A stored -1 shows as auto, and 50 shows as 50.
            if (!m_bIsEditNew)
            {
                if (prop.DataTypeSize == -1)
                {
                    this.txtColumnDataTypeSize.Text = m_csAutoText;
                }
                else
                {
                    this.ColDataSize = prop.DataTypeSize;
                }
            }
        }
        
        
        #region event handlers

        private void cbxColumnDataType_QueryPopUp(object sender, CancelEventArgs e)
        {
        }

        private void cbxColumnLanvariaType_QueryPopUp(object sender, CancelEventArgs e)
        {

        }
        /// <summary>
        /// Narrows the data-type list to the types allowed for the chosen role. For a new column,
        /// the default-value row is hidden while the role is Id and shown otherwise. For an
        /// existing column, its visibility is left to CanSetDefault.
        /// </summary>
        private void cbxColumnLanvariaType_SelectedIndexChanged(object sender, EventArgs e)
        {
            EColumnType type = (cbxColumnLanvariaType.Text != null ? GetType(cbxColumnLanvariaType.Text) : EColumnType.None);

            PrepareSQlTypeList(type);

            if (m_bIsEditNew)
            {
                this.txtColumnDefaultValue.Visible = 
                    this.lblDefaultValue.Visible =(
                    cbxColumnLanvariaType.Text != CColumnProperty.IdString);
                    
            }
        }
        /// <summary>
        /// Rebuilds the role list for the chosen type, then resets the size box to auto. Only
        /// NVarchar leaves the box enabled for a typed size; every other type disables it.
        /// </summary>
        private void cbxColumnDataType_SelectedIndexChanged(object sender, EventArgs e)
        {
           PrepareLanvariaTypeList(cbxColumnDataType.Text);
           EColumnDataType eColumnDataType = this.ColumnDataType;

           this.txtColumnDataTypeSize.Text = m_csAutoText;

            switch (eColumnDataType)
            {
                case EColumnDataType.NVarchar: this.txtColumnDataTypeSize.Enabled = true; break;
                default:this.txtColumnDataTypeSize.Enabled = false; break;
            }
        }

        /// <summary>
        /// Keeps the size box numeric. Any text that Convert.ToInt32 rejects, for example "12x", is
        /// replaced by auto, while empty text is left for the Leave handler.
        /// </summary>
        private void txtColumnDataTypeSize_EditValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (txtColumnDataTypeSize.Text != string.Empty )
                    Convert.ToInt32(txtColumnDataTypeSize.Text);
            }
            catch
            {
                this.txtColumnDataTypeSize.Text = m_csAutoText;
            }
        }

        /// <summary>
        /// Clears auto on entry so the user types a number into an empty box.
        /// </summary>
        private void txtColumnDataTypeSize_Enter(object sender, EventArgs e)
        {
            if (this.txtColumnDataTypeSize.Text == m_csAutoText)
                this.txtColumnDataTypeSize.Text = string.Empty;

        }

        /// <summary>
        /// Puts auto back when the user leaves the box empty, so ColDataSize reads -1.
        /// </summary>
        private void txtColumnDataTypeSize_Leave(object sender, EventArgs e)
        {
            if (this.txtColumnDataTypeSize.Text == string.Empty)
                this.txtColumnDataTypeSize.Text = m_csAutoText;

        }

        /// <summary>
        /// Wraps a name containing a space in brackets, so "First Name" becomes "[First Name]". The
        /// new text starts with "[", so if this assignment raises the event again, the check stops
        /// a second wrapping.
        /// </summary>
        private void txtColumnName_EditValueChanged(object sender, EventArgs e)
        {
            if (!this.txtColumnName.Text.StartsWith("[") && this.txtColumnName.Text.IndexOf(" ")!=-1)
                this.txtColumnName.Text = "[" + txtColumnName.Text + "]";

        }
        #endregion
    }
}
