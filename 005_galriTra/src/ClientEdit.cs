/*
 * Edits one client record in a WinForms user control: its name, its category, a grid of contacts
 * and a grid of group memberships. Assigning ClientInfo runs RefreshInfo, which loads the record
 * into the controls and reloads the group list and contact types from ClientStatic.CP. The add
 * buttons, the type popup and the group combo then change the record's collections in place.
 * CheckClient has to run before the record is saved: it writes the trimmed name back and drops
 * contacts and groups that no longer exist on the server. On resize, the height left below the
 * fixed header area is split between the two grids.
 */
using System;

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;



using galriTra.Controls;
using static galriTra.Controls.CProperties;
using static galriTra.Controls.OGrid2;


namespace galriTra
{
	public class ClientEdit : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The constructor applies this group to every themed control and turns UseColorGroup on,
		/// replacing the fixed colours set in InitializeComponent.
		/// </summary>
		private const EColorGroup m_ColorGroup = EColorGroup.Green;

		private lanvariaBevel bvl1;
		private lanvariaTextEdit2 txeName;
		private lanvariaButton btnAddContact;
		private lanvariaButton btnDeleteContact;
		private lanvariaButton btnAddGroup;
		private lanvariaButton btnDeleteGroup;
		private lanvariaComboBox2 cbxClientCategory;
		private lanvariaLabel lblClientInfo;
		private lanvariaLabel lblName;
		private lanvariaLabel lblCategory;
		private lanvariaLabel lblContacts;
		private lanvariaLabel lblGroups;
		private lanvariaGridUI gridPhones;
		private lanvariaGridUI gridGroups;

		private System.ComponentModel.Container components = null;
		private ORepositoryItemTextBox txtContent;
		private ORepositoryItemButtonEdit btnType;
		private ORepositoryItemCheckEdit chkDefault;
		private CDataColumn colContent;
		private CDataColumn colType;
		private CDataColumn colDefault;
		private ORepositoryItemComboBox cbxGroupNames;
		private CDataColumn colGroupId;
		private CDataColumn colGroupName;

		/// <summary>
		/// Null means nothing is loaded: RefreshInfo clears the controls, and the add buttons and
		/// CheckClient do nothing.
		/// </summary>
		private CClientInfo m_ClientInfo = null;
		/// <summary>
		/// Loaded in RefreshInfo and reloaded in CheckClient. GetPhoneContact searches it and
		/// appends any phone type it has to create.
		/// </summary>
		private ClientContactTypeCollection contactTypeColl = null;
		/// <summary>
		/// Filled by RefreshGroups and used as the group combo's items. CheckClient removes from it
		/// every group the client already belongs to.
		/// </summary>
		private ClientGroupCollection m_Groups = null;

		/// <summary>
		/// Created on the first press of the type button and reused after that.
		/// </summary>
		private ClientContactTypesPopupForm m_ContactTypesPopup = null;
		
		#region Init and UnInit

		/// <summary>
		/// InitializeGridControl must run before SetLanguage and before the colour setup, because
		/// both use the columns and editors it creates.
		/// </summary>
		public ClientEdit()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			InitializeGridControl();

			SetLanguage();
			
			bvl1.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			
			gridPhones.ColorGroup = m_ColorGroup;
			gridGroups.ColorGroup = m_ColorGroup;

			btnAddContact.UseColorGroup = true;
			btnAddContact.ColorGroup = m_ColorGroup;
			
			btnDeleteContact.UseColorGroup = true;
			btnDeleteContact.ColorGroup = m_ColorGroup;

			btnAddGroup.UseColorGroup = true;
			btnAddGroup.ColorGroup = m_ColorGroup;

			btnDeleteGroup.UseColorGroup = true;
			btnDeleteGroup.ColorGroup = m_ColorGroup;



			txtContent.ColorGroup = m_ColorGroup;
			btnType.UseColorGroup = true;
			btnType.ColorGroup = m_ColorGroup;
			

			cbxGroupNames.UseColorGroup = true;
			cbxGroupNames.ColorGroup = m_ColorGroup;

			txeName.UseColorGroup = true;
			txeName.ColorGroup = m_ColorGroup;


			cbxClientCategory.UseColorGroup = true;
			cbxClientCategory.ColorGroup = m_ColorGroup;
			// Only users with the common-groups right can change the category, and the change
			// handler checks the same right.
			cbxClientCategory.Enabled = ClientStatic.User.RightIsSet("OfficeClients_CommonGroups");
		}



		/// <summary>
		/// Builds the grid columns in code. Contacts bind Content, Type and IsDefault; groups bind
		/// a hidden Id and a Name that is edited through a combo of known groups.
		/// </summary>
		private void InitializeGridControl()
		{
			txtContent = new ORepositoryItemTextBox();
			txtContent.Name = "txtContent";


			btnType = new ORepositoryItemButtonEdit();
			btnType.Name = "btnType";
			// The type cell cannot be typed into; the only way to change it is the button, which
			// opens the popup.
			btnType.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			btnType.ButtonPressed +=new ButtonPressedEventHandler(btnType_ButtonPressed);


			chkDefault = new ORepositoryItemCheckEdit();
			chkDefault.Name = "chkDefault";


			colContent = new CDataColumn();
			colContent.Caption = "#Контакт"; 
			colContent.FieldName = "Content";
			colContent.Name = "colContent";
			colContent.ColumnEdit = txtContent;
			colContent.Width = 137;


			colType = new CDataColumn();
			colType.Caption = "#Тип"; 
			colType.FieldName = "Type";
			colType.Name = "colType";
			colType.ColumnEdit = btnType;
			colType.Width = 155;


			colDefault = new CDataColumn();
			colDefault.Caption = "#По умолчанию"; 
			colDefault.FieldName = "IsDefault";
			colDefault.Name = "colDefault";
			colDefault.ColumnEdit = chkDefault;
			colDefault.Width = 82;
			colDefault.AllowSort = false;

			
			gridPhones.AllowSort = false;
			gridPhones.Columns = new CDataColumn[] {colContent, colType, colDefault};
			// With sorting off, rows stay in collection order, which lets btnAddContact_Click
			// focus the new contact by its position Count - 1.
			gridPhones.ResetSort();


			cbxGroupNames = new ORepositoryItemComboBox();
			cbxGroupNames.Name = "cbxGroupNames";


			colGroupId = new CDataColumn();
			colGroupId.Caption = "colGroupId"; 
			colGroupId.FieldName = "Id";
			colGroupId.Name = "colGroupId";
			colGroupId.Visible = false;


			colGroupName = new CDataColumn();
			colGroupName.Caption = "lanvariaGridColumn1"; 
			colGroupName.FieldName = "Name";
			colGroupName.Name = "colGroupName";
			colGroupName.ColumnEdit = cbxGroupNames;


			gridGroups.AllowSort = false;
			gridGroups.Columns = new CDataColumn[] {colGroupId, colGroupName};
			gridGroups.ResetSort();
			// The header is hidden, so the group column's caption is never shown.
			gridGroups.HeaderHeight = 0;

			gridGroups.ValidatingEditor += new BaseContainerValidateEditorEventHandler(gridGroups_ValidatingEditor);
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
			#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblClientInfo = new galriTra.Controls.lanvariaLabel();
			this.lblName = new galriTra.Controls.lanvariaLabel();
			this.lblCategory = new galriTra.Controls.lanvariaLabel();
			this.txeName = new galriTra.Controls.lanvariaTextEdit2();
			this.bvl1 = new galriTra.Controls.lanvariaBevel();
			this.lblContacts = new galriTra.Controls.lanvariaLabel();
			this.btnAddContact = new galriTra.Controls.lanvariaButton();
			this.btnDeleteContact = new galriTra.Controls.lanvariaButton();
			this.lblGroups = new galriTra.Controls.lanvariaLabel();
			this.btnAddGroup = new galriTra.Controls.lanvariaButton();
			this.btnDeleteGroup = new galriTra.Controls.lanvariaButton();
			this.cbxClientCategory = new galriTra.Controls.lanvariaComboBox2();
			this.gridPhones = new galriTra.Controls.lanvariaGridUI();
			this.gridGroups = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// lblClientInfo
			// 
			this.lblClientInfo.AutoSize = true;
			this.lblClientInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblClientInfo.Location = new System.Drawing.Point(16, 16);
			this.lblClientInfo.Name = "lblClientInfo";
			this.lblClientInfo.Size = new System.Drawing.Size(138, 16);
			this.lblClientInfo.TabIndex = 14;
			this.lblClientInfo.Text = "#Информация о клиенте:";
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblName.ForeColor = System.Drawing.Color.Gray;
			this.lblName.Location = new System.Drawing.Point(28, 43);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(36, 16);
			this.lblName.TabIndex = 13;
			this.lblName.Text = "#Имя:";
			// 
			// lblCategory
			// 
			this.lblCategory.AutoSize = true;
			this.lblCategory.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblCategory.ForeColor = System.Drawing.Color.Gray;
			this.lblCategory.Location = new System.Drawing.Point(28, 71);
			this.lblCategory.Name = "lblCategory";
			this.lblCategory.Size = new System.Drawing.Size(68, 16);
			this.lblCategory.TabIndex = 12;
			this.lblCategory.Text = "#Категория:";
			// 
			// txeName
			// 
			this.txeName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txeName.AutoSize = false;
			this.txeName.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.txeName.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.txeName.EditValue = "";
			this.txeName.ForeColor = System.Drawing.Color.Black;
			this.txeName.Location = new System.Drawing.Point(128, 40);
			this.txeName.MainColor = System.Drawing.Color.Empty;
			this.txeName.Name = "txeName";
			this.txeName.SelectionLength = 0;
			this.txeName.SelectionStart = 0;
			this.txeName.Size = new System.Drawing.Size(376, 19);
			this.txeName.TabIndex = 3;
			this.txeName.UseColorGroup = false;
			// 
			// bvl1
			// 
			this.bvl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.bvl1.BevelType = galriTra.Controls.EBevelType.LineTop;
			this.bvl1.LineColor = System.Drawing.Color.Black;
			this.bvl1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bvl1.LineMargin = 0;
			this.bvl1.Location = new System.Drawing.Point(16, 100);
			this.bvl1.Name = "bvl1";
			this.bvl1.Size = new System.Drawing.Size(608, 1);
			this.bvl1.TabIndex = 11;
			// 
			// lblContacts
			// 
			this.lblContacts.AutoSize = true;
			this.lblContacts.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblContacts.Location = new System.Drawing.Point(16, 112);
			this.lblContacts.Name = "lblContacts";
			this.lblContacts.Size = new System.Drawing.Size(108, 16);
			this.lblContacts.TabIndex = 9;
			this.lblContacts.Text = "#Список контактов:";
			// 
			// btnAddContact
			// 
			this.btnAddContact.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddContact.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnAddContact.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnAddContact.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAddContact.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAddContact.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAddContact.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnAddContact.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnAddContact.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAddContact.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAddContact.Image = null;
			this.btnAddContact.Location = new System.Drawing.Point(520, 112);
			this.btnAddContact.Name = "btnAddContact";
			this.btnAddContact.ShowFocusRect = true;
			this.btnAddContact.Size = new System.Drawing.Size(104, 24);
			this.btnAddContact.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAddContact.TabIndex = 2;
			this.btnAddContact.Text = "#Добавить";
			this.btnAddContact.UseColorGroup = false;
			this.btnAddContact.Click += new System.EventHandler(this.btnAddContact_Click);
			// 
			// btnDeleteContact
			// 
			this.btnDeleteContact.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDeleteContact.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnDeleteContact.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnDeleteContact.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDeleteContact.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDeleteContact.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDeleteContact.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnDeleteContact.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnDeleteContact.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDeleteContact.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDeleteContact.Image = null;
			this.btnDeleteContact.Location = new System.Drawing.Point(520, 144);
			this.btnDeleteContact.Name = "btnDeleteContact";
			this.btnDeleteContact.ShowFocusRect = true;
			this.btnDeleteContact.Size = new System.Drawing.Size(104, 24);
			this.btnDeleteContact.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDeleteContact.TabIndex = 0;
			this.btnDeleteContact.Text = "#Удалить";
			this.btnDeleteContact.UseColorGroup = false;
			this.btnDeleteContact.Click += new System.EventHandler(this.btnDeleteContact_Click);
			// 
			// lblGroups
			// 
			this.lblGroups.AutoSize = true;
			this.lblGroups.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblGroups.Location = new System.Drawing.Point(16, 264);
			this.lblGroups.Name = "lblGroups";
			this.lblGroups.TabIndex = 16;
			this.lblGroups.Text = "#Входит в группы:";
			// 
			// btnAddGroup
			// 
			this.btnAddGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddGroup.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnAddGroup.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnAddGroup.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAddGroup.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAddGroup.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAddGroup.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnAddGroup.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnAddGroup.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAddGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAddGroup.Image = null;
			this.btnAddGroup.Location = new System.Drawing.Point(520, 264);
			this.btnAddGroup.Name = "btnAddGroup";
			this.btnAddGroup.ShowFocusRect = true;
			this.btnAddGroup.Size = new System.Drawing.Size(104, 24);
			this.btnAddGroup.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAddGroup.TabIndex = 18;
			this.btnAddGroup.Text = "#Добавить";
			this.btnAddGroup.UseColorGroup = false;
			this.btnAddGroup.Click += new System.EventHandler(this.btnAddGroup_Click);
			// 
			// btnDeleteGroup
			// 
			this.btnDeleteGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDeleteGroup.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnDeleteGroup.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnDeleteGroup.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDeleteGroup.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDeleteGroup.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDeleteGroup.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnDeleteGroup.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnDeleteGroup.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDeleteGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDeleteGroup.Image = null;
			this.btnDeleteGroup.Location = new System.Drawing.Point(520, 296);
			this.btnDeleteGroup.Name = "btnDeleteGroup";
			this.btnDeleteGroup.ShowFocusRect = true;
			this.btnDeleteGroup.Size = new System.Drawing.Size(104, 24);
			this.btnDeleteGroup.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDeleteGroup.TabIndex = 19;
			this.btnDeleteGroup.Text = "#Удалить";
			this.btnDeleteGroup.UseColorGroup = false;
			this.btnDeleteGroup.Click += new System.EventHandler(this.btnDeleteGroup_Click);
			// 
			// cbxClientCategory
			// 
			this.cbxClientCategory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxClientCategory.AutoSize = false;
			this.cbxClientCategory.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));

			this.cbxClientCategory.EditValue = null;
			this.cbxClientCategory.ForeColor = System.Drawing.Color.Black;
			this.cbxClientCategory.HighLightColor = System.Drawing.Color.Empty;
			this.cbxClientCategory.Location = new System.Drawing.Point(128, 68);
			this.cbxClientCategory.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxClientCategory.Name = "cbxClientCategory";
			this.cbxClientCategory.ReadOnly = true;
			this.cbxClientCategory.SelectedIndex = -1;
			this.cbxClientCategory.SelectedItem = null;
			this.cbxClientCategory.SelectedText = "";
			this.cbxClientCategory.SelectionLength = 0;
			this.cbxClientCategory.SelectionStart = 0;
			this.cbxClientCategory.Size = new System.Drawing.Size(376, 19);
			this.cbxClientCategory.TabIndex = 20;
			this.cbxClientCategory.UseLeftDots = false;
			this.cbxClientCategory.ViewOnly = true;
			this.cbxClientCategory.SelectedIndexChanged += new System.EventHandler(this.cbxClientCategory_SelectedIndexChanged);

			// 
			// gridPhones
			// 
			this.gridPhones.AllowColumnResize = true;
			this.gridPhones.AllowSort = true;
			this.gridPhones.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gridPhones.BackColor = System.Drawing.Color.White;
			this.gridPhones.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridPhones.BorderWidth = 1;
			this.gridPhones.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.gridPhones.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridPhones.DataSource = null;
			this.gridPhones.DrawLines = false;
			this.gridPhones.FocusedColumn = null;
			this.gridPhones.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridPhones.HeaderHeight = 22;
			this.gridPhones.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridPhones.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridPhones.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.gridPhones.LoadColumnWidthFromRegistry = true;
			this.gridPhones.Location = new System.Drawing.Point(128, 112);
			this.gridPhones.MultiSelect = false;
			this.gridPhones.Name = "gridPhones";
			this.gridPhones.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridPhones.Size = new System.Drawing.Size(376, 136);
			this.gridPhones.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridPhones.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridPhones.TabIndex = 23;
			this.gridPhones.TopPixel = 0;
			this.gridPhones.TopRowIndex = 0;			
			// 
			// gridGroups
			// 
			this.gridGroups.AllowColumnResize = true;
			this.gridGroups.AllowSort = true;
			this.gridGroups.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gridGroups.BackColor = System.Drawing.Color.White;
			this.gridGroups.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridGroups.BorderWidth = 1;
			this.gridGroups.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.gridGroups.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridGroups.DataSource = null;
			this.gridGroups.DrawLines = false;
			this.gridGroups.FocusedColumn = null;
			this.gridGroups.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridGroups.HeaderHeight = 22;
			this.gridGroups.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridGroups.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridGroups.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.gridGroups.LoadColumnWidthFromRegistry = true;
			this.gridGroups.Location = new System.Drawing.Point(128, 264);
			this.gridGroups.MultiSelect = false;
			this.gridGroups.Name = "gridGroups";
			this.gridGroups.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridGroups.Size = new System.Drawing.Size(376, 136);
			this.gridGroups.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridGroups.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridGroups.TabIndex = 24;
			this.gridGroups.TopPixel = 0;
			this.gridGroups.TopRowIndex = 0;			
			// 
			// ClientEdit
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.gridGroups);
			this.Controls.Add(this.gridPhones);
			this.Controls.Add(this.cbxClientCategory);			
			this.Controls.Add(this.btnDeleteGroup);
			this.Controls.Add(this.btnAddGroup);
			this.Controls.Add(this.btnDeleteContact);
			this.Controls.Add(this.btnAddContact);
			this.Controls.Add(this.bvl1);
			this.Controls.Add(this.txeName);
			this.Controls.Add(this.lblCategory);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblClientInfo);	
			this.Controls.Add(this.lblContacts);
			this.Controls.Add(this.lblGroups);
			this.Name = "ClientEdit";
			this.Size = new System.Drawing.Size(640, 480);
			this.Resize += new System.EventHandler(this.ClientEdit_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		private void SetLanguage()
		{
			lblClientInfo.Text	= Lang.Get("cli.modules.office.contacts.infolabel", "Информация о клиенте:");
			lblName.Text		= Lang.Get("cli.modules.office.contacts.namelabel", "Имя:");
			lblCategory.Text	= Lang.Get("cli.modules.office.contacts.catlabel", "Категория:");
			lblContacts.Text	= Lang.Get("cli.modules.office.contacts.listlabel", "Список контактов:");

			colContent.Caption	= Lang.Get("cli.modules.office.contacts.contact", "Контакт");
			colType.Caption		= Lang.Get("cli.modules.office.contacts.type", "Тип");
			colDefault.Caption	= Lang.Get("cli.modules.office.contacts.default",  "По умолчанию");

			btnAddContact.Text		= Lang.Get("cli.modules.office.contacts.addcontact", "Добавить");
			btnDeleteContact.Text	= Lang.Get("cli.modules.office.contacts.deletecontact",  "Удалить");

			lblGroups.Text		= Lang.Get("cli.modules.office.contacts.grouplabel", "Входит в группы:");
			btnAddGroup.Text	= Lang.Get("cli.modules.office.contacts.addgroup", "Добавить");
			btnDeleteGroup.Text	= Lang.Get("cli.modules.office.contacts.deletegroup", "Удалить");


			// Index 0 is personal and index 1 is common. RefreshInfo and
			// cbxClientCategory_SelectedIndexChanged both rely on this order.
			cbxClientCategory.Properties.Items.Clear();
			cbxClientCategory.Properties.Items.AddRange(new object[] { 
				Lang.Get("cli.modules.office.contacts.personal", "Личная"),
				Lang.Get("cli.modules.office.contacts.common", "Общая")});
		}



		#region Properties

		public CClientInfo ClientInfo 
		{
			get { 
				return m_ClientInfo; 
			}
			set {
				// Every assignment reloads the whole control; assigning null clears it.
				m_ClientInfo = value;
				RefreshInfo();
			}
		}

		#endregion

		#region Other methods

		/// <summary>
		/// Draws a 14x14 box: a white square outlined in the first main colour, with a 2-pixel
		/// cross from 3.25 to 9.75 when x is 1.
		/// </summary>
		Image GetPicture(int x)
		{
			Bitmap bmp = new Bitmap(14, 14);
			Graphics g = Graphics.FromImage(bmp);
			Rectangle r = new Rectangle(0,0,13,13);
			g.FillRectangle(Brushes.White, r);

			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			Pen p = new Pen(ClientColors.c_MainColor[0]);
			
			g.DrawRectangle(p, r);

			if(x == 1)
			{
				p.Width = 2;
				g.DrawLine(p, 3.25f, 3.25f, 9.75f, 9.75f);
				g.DrawLine(p, 3.25f, 9.75f, 9.75f, 3.25f);
			}

			p.Dispose();
			g.Dispose();

			return bmp;
		}

		void RefreshInfo()
		{
			// Both grids are frozen here and released in finally, so they are redrawn even if
			// loading throws.
			gridPhones.BeginUpdate();
			gridGroups.BeginUpdate();
			try
			{
				if(m_ClientInfo == null)
				{
					txeName.Text = "";
					cbxClientCategory.SelectedIndex = -1;
					gridPhones.DataSource = null;
					gridGroups.DataSource = null;
				}
				else
				{
					txeName.Text = m_ClientInfo.Name;
					// The flag is cleared so that setting the index here does not write
					// OwnerUserId back. An empty owner selects index 1 (common); any other owner
					// selects 0 (personal).
					b_NeedComboRefresh = false;
					cbxClientCategory.SelectedIndex = (m_ClientInfo.OwnerUserId == Guid.Empty)? 1: 0;
					b_NeedComboRefresh = true;
					gridPhones.DataSource = m_ClientInfo.Contacts;
					gridGroups.DataSource = m_ClientInfo.Groups;
				}

				RefreshGroups();

				// A failed load is logged and swallowed, and contactTypeColl keeps whatever value
				// it had before.
				try
				{
					// типы контактов
					contactTypeColl = ClientStatic.CP.OfficeClients_ContactType_GetAll();
				}
				catch(Exception ex)
				{
					ClientStatic.Log("ClientEdit", ex);
				}
			}
			finally
			{
				gridPhones.EndUpdate();
				gridGroups.EndUpdate();
			}
		}

		/// <summary>
		/// Adds a contact with a new id and the phone type, then focuses its Content cell on the
		/// last row and opens the editor.
		/// </summary>
		private void btnAddContact_Click(object sender, System.EventArgs e)
		{
			if(m_ClientInfo != null)
			{
				CClientContactInfo newContact = new CClientContactInfo();
				newContact.Id = Guid.NewGuid();
				newContact.Type = GetPhoneContact();

				m_ClientInfo.Contacts.Add(newContact);
				gridPhones.RefreshDataSource();
				gridPhones.Focus();
				gridPhones.FocusedRowHandle = gridPhones.GetRowHandle(m_ClientInfo.Contacts.Count - 1);
				gridPhones.FocusedColumn = colContent;
				gridPhones.ShowEditor();
			}
		}

		private void btnDeleteContact_Click(object sender, System.EventArgs e)
		{
			int rh = gridPhones.FocusedRowHandle;
			// Does nothing when no valid row has focus.
			if(gridPhones.IsValidRowHandle(rh))
			{
				gridPhones.DeleteRow(rh);
			}
		}

		private void btnAddGroup_Click(object sender, System.EventArgs e)
		{
			// Runs before the null check, so the combo items are refreshed even when no record is
			// loaded.
			RefreshGroups();
			if(m_ClientInfo == null)
				return;
			// The new group is empty; gridGroups_ValidatingEditor fills it in when the user picks
			// a group in the combo.
			m_ClientInfo.Groups.Add(new CClientGroupInfo());
			gridGroups.RefreshDataSource();
			gridGroups.FocusedRowHandle = gridGroups.GetRowHandle(m_ClientInfo.Groups.Count - 1);
		}

		private void btnDeleteGroup_Click(object sender, System.EventArgs e)
		{
			int rh = gridGroups.FocusedRowHandle;
			if(gridGroups.IsValidRowHandle(rh))
			{
				gridGroups.DeleteRow(rh);
			}
		}

		/// <summary>
		/// Looks for a phone type whose name equals the localized phone name, so the match depends
		/// on the UI language. A type saved under the name from one language is not found under
		/// another, and a second one is created. A type it creates is added to contactTypeColl, so
		/// later adds reuse it.
		/// </summary>
		private CClientContactType GetPhoneContact()
		{
			string cname = Lang.Get("cli.modules.office.contacts.phonecontactname", "Телефон");
			CClientContactType cct = null;
			foreach(CClientContactType contactType in contactTypeColl)
			{
				if(contactType.IsPhone && contactType.Name == cname)
				{
					cct = contactType;
					break;
				}
			}
			// тип контакта "телефон" может не создаться при первоначальной инициализации
			if(cct == null)
			{
				// пора создавать
				cct = new CClientContactType();
				cct.Id = Guid.NewGuid();
				cct.Name = cname;
				cct.IsPhone = true;
				// The new type is saved only when CP exists, but it is added to the local
				// collection in either case.
				if(ClientStatic.CP != null)
					ClientStatic.CP.OfficeClients_ContactType_Save(cct);
				contactTypeColl.Add(cct);
			}
			return cct;
		}

		/// <summary>
		/// Does nothing when CP is null. Items are cleared before the fetch, so if the fetch fails
		/// the combo is left empty. Without the common-groups right, groups with an empty owner
		/// (common groups) are removed, walking backwards so RemoveAt does not skip entries.
		/// </summary>
		private void RefreshGroups()
		{
			if(ClientStatic.CP != null)
			{
				cbxGroupNames.Properties.BeginUpdate();
				try
				{
					cbxGroupNames.Properties.Items.Clear();
					m_Groups = ClientStatic.CP.OfficeClients_Group_GetAll();
					if (!ClientStatic.User.RightIsSet("OfficeClients_CommonGroups"))
					{
						for(int i = m_Groups.Count - 1; i >= 0; i--)
						{
							if (m_Groups[i].OwnerUserId == Guid.Empty)
							{
								m_Groups.RemoveAt(i);
							}
						}

					}
					m_Groups.Sort();
					cbxGroupNames.Properties.Items.AddRange(m_Groups);
				}
				catch(Exception ex)
				{
					ClientStatic.Log("ClientEdit", ex);
				}
				finally
				{
					cbxGroupNames.Properties.EndUpdate();
				}
			}
		}

		private void ChangeControlsLayout()
		{
			this.SuspendLayout();
			try
			{
				// With a height of 480, h = (480 - 144) / 2 = 168. Both grids become 168 high, the
				// groups section starts at 304, and the delete-group button sits at 336. Integer
				// division drops an odd pixel.
				int h = (Height-144)/2;
				lblGroups.Top = 136+h;
				gridGroups.Top = 136+h;
				gridGroups.Height = h;
				gridPhones.Height = h;
				btnAddGroup.Top = 136+h;
				btnDeleteGroup.Top = 136+h+32;
			}
			finally
			{
				this.ResumeLayout();
			}
		}

		private void ClientEdit_Resize(object sender, System.EventArgs e)
		{
			// A height of zero is skipped, because h would be negative. Layout is redone only when
			// the height has actually changed.
			if(Height > 0)
			{	
				if(m_Height != Height)
					ChangeControlsLayout();
				m_Height = Height;
			}
		}

		/// <summary>
		/// Called by the popup when a type is chosen. It closes the cell editor, sets the type on
		/// the contact at the focused row's data index, and redraws that row. A null choice is
		/// ignored.
		/// </summary>
		private void m_ContactTypesPopup_ContactTypeSelected(CClientContactType cct)
		{
			if(cct != null)
			{
				int rh = gridPhones.FocusedRowHandle;
				int idx = gridPhones.GetDataSourceRowIndex(rh);
				gridPhones.CloseEditor();
				m_ClientInfo.Contacts[idx].Type = cct;
				gridPhones.RefreshRow(rh);
			}
		}

		private void riContactType_Click(object sender, System.EventArgs e)
		{
		}
		#endregion

		#region Public methodss
		/// <summary>
		/// Проверка введенных полей перед сохранением
		/// </summary>
		/// <returns></returns>
		public bool CheckClient()
		{
			if (m_ClientInfo == null) 
				return false;

			m_ClientInfo.Name = txeName.Text.Trim();
			if(m_ClientInfo.Name == string.Empty)
			{
				string msg = "Не задано имя клиента";
				msg = Lang.Get("cli.modules.office.contacts.notify.namemissed", msg);
				ClientStatic.Notify.ShowWarning(msg);
				return false;
			}


			// убрать телефоны с неверным типом контакта 
			try
			{
				contactTypeColl = ClientStatic.CP.OfficeClients_ContactType_GetAll();
			}
			catch(Exception ex)
			{
				ClientStatic.Log("ClientEdit", ex);
			}

			for(int i = m_ClientInfo.Contacts.Count - 1; i >= 0; i--)
			{
				// Removes every contact whose type id is not in the freshly loaded type
				// collection. The loop runs backwards so removals do not shift the entries still
				// to be checked.
				if(!contactTypeColl.Contains(m_ClientInfo.Contacts[i].Type.Id))
				{
					// удалить
					m_ClientInfo.Contacts.RemoveAt(i);
				}
			}


			RefreshGroups();
			// For example, if the record has groups A and X and m_Groups holds A and B, X is
			// removed from the record and A from m_Groups, leaving B.
			for(int i = m_ClientInfo.Groups.Count - 1; i >= 0; i--)
			{
				CClientGroupInfo cgi = m_Groups.GetById(m_ClientInfo.Groups[i].Id);
				if(cgi == null)
				{
					// нет группы для такого индификатора - вон из коллекции
					m_ClientInfo.Groups.RemoveAt(i);
				}
				else
				{
					// уже в группе - не добавлять
					m_Groups.RemoveAt(m_Groups.IndexOf(cgi));
				}
			}			
			return true;
		}
		#endregion

		private void cbxClientCategory_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!ClientStatic.User.RightIsSet("OfficeClients_CommonGroups"))
			{
				return;
			}
			if(b_NeedComboRefresh && cbxClientCategory.SelectedIndex > -1 && m_ClientInfo != null)
			{
				// Index 0 makes the current user the owner (personal); index 1 sets Guid.Empty
				// (common). This is skipped while RefreshInfo sets the index, and for users
				// without the right.
				m_ClientInfo.OwnerUserId = (cbxClientCategory.SelectedIndex == 0)? ClientStatic.User.ID: Guid.Empty;
			}
		}

		/// <summary>
		/// Returns Rectangle.Empty when the grid has no cell info for that position.
		/// </summary>
		Rectangle GetCellRect(lanvariaGridUI grid, int rowHandle, int colHandle)
		{
			GridCellInfo gci = grid.GetGridCellInfo(rowHandle, colHandle);
			if(gci != null)
				return gci.Bounds;
			return Rectangle.Empty;
		}

		private void btnType_ButtonPressed(object sender, ButtonPressedEventArgs e)
		{
			// Pressing the button while the popup is open closes it; otherwise the popup opens.
			if(m_ContactTypesPopup == null)
			{
				m_ContactTypesPopup = new ClientContactTypesPopupForm();
				m_ContactTypesPopup.ContactTypeSelected += new ContactTypeSelectHandler(m_ContactTypesPopup_ContactTypeSelected);
			}

			if(m_ContactTypesPopup.Visible)
			{
				m_ContactTypesPopup.Hide();
				return;
			}

			// The grid's top-left is converted to screen coordinates and offset by column 1's cell
			// rectangle, so the popup opens under the right edge of the focused type cell. If
			// there is no cell rectangle it opens at the grid's corner.
			Point pt = new Point(gridPhones.Left, gridPhones.Top);
			pt = this.PointToScreen(pt);
			Rectangle r = GetCellRect(gridPhones, gridPhones.FocusedRowHandle, 1);
			m_ContactTypesPopup.ShowAt(pt.X + r.Right, pt.Y + r.Bottom, r.Height);

		}

		/// <summary>
		/// The last non-zero height; ClientEdit_Resize compares against it.
		/// </summary>
		int m_Height = 0;

		/// <summary>
		/// When the focused row maps to a valid index, a picked CClientGroupInfo replaces the
		/// record's group at that index. The editor value becomes its trimmed name, and the edit is
		/// accepted. Out-of-range rows are left unchanged.
		/// </summary>
		private void gridGroups_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
		{
			int rh = gridGroups.FocusedRowHandle;
			int idx = gridGroups.GetDataSourceRowIndex(rh);
			
			if(idx >= 0 && idx < m_ClientInfo.Groups.Count)
			{	
				CClientGroupInfo cgi = e.Value as CClientGroupInfo;
				if(cgi != null)
				{
					m_ClientInfo.Groups[idx] = cgi;
					e.Value = cgi.Name.Trim();
				}
				e.Valid = true;			
			}
		}
		/// <summary>
		/// Starts false and is set true only after RefreshInfo loads a record, so category changes
		/// before that are not written back.
		/// </summary>
		bool b_NeedComboRefresh = false;

	}
}
