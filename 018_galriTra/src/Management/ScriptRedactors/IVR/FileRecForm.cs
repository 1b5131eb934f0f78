/*
 * Edits the folder and file-name settings of a recorded-file object for a script. The folder comes
 * from a local category, a global category, an absolute path, or the file name itself. The name is
 * fixed, generated, or taken from a script argument. Setting SelectedRecFile stores the object
 * returned by GetAnotherExample and loads its values into the controls while notchange is true, so
 * the radio-group handlers only switch editors and do not overwrite the loaded values. After
 * loading, each user edit writes straight back into that object. ScriptH must be set before a
 * non-null file is assigned, and ArgForm must be set before the variable button is used.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.IVR;
using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors.IVR
{
	//Форма настройки файла для записи
	public class FileRecForm : PropertyForm
	{
		/// <summary>
		/// Combo of folder names found under the shared global category directory.
		/// </summary>
		private lanvariaComboBox2 GlobalCatEdit;//Выбор глобальной категории
        /// <summary>
        /// Combo of folder names under the current project's local category directory.
        /// </summary>
        private lanvariaComboBox2 LocalCatEdit;//Выбор локальной категории
		private lanvariaButtonEdit2 AbsolutePathEdit;//Ввод абсолютного пути
		/// <summary>
		/// Items 0 to 3 match the EPathNameType values by integer cast: local, global, absolute,
		/// and path in name.
		/// </summary>
		private ORadioGroup FolderTypeGroup;
		private lanvariaButtonEdit2 VarFileNameEdit;//Выбор переменной с именем файла
		private lanvariaLabel lblVariable;//Переменная, содержащая имя файла
		private lanvariaLabel lblFormFolder;
		private lanvariaLabel lblFormFile;

        public ArgumentForm ArgForm;

		public CScriptHandle ScriptH;

		/// <summary>
		/// The form edits this instance, not the reference passed to the setter.
		/// </summary>
		private CRecordedFile m_RecFile;//Запись
        public CRecordedFile SelectedRecFile
        {
            set
            {
                m_RecFile = value;
                if (value != null)
                {
                    // Replaced by the object from GetAnotherExample, so the getter returns that
                    // object rather than the caller's one.
                    m_RecFile = (CRecordedFile)value.GetAnotherExample();
                }
                // Marks the load so the radio handlers leave the object's PathNameType, FilePath
                // and name fields untouched while UpdateSelection pushes them into the controls.
                notchange = true;
                UpdateSelection();
                notchange = false;
            }
            get { return m_RecFile; }
        }

		/// <summary>
		/// Each Lang.Get key is this prefix plus a suffix such as "header" or "foldertype.local".
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.filerec.";
		private lanvariaTextEdit2 FixNameEdit;
		/// <summary>
		/// Items 0 to 2 match EFileNameType by integer cast: constant, generate, and from_var.
		/// </summary>
		private ORadioGroup NameTypeGroup;
		private lanvariaLabel lblFolder;
		private lanvariaLabel GenNameLabel;
		protected EColorGroup m_ColorGroup;
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Builds the controls and replaces their placeholder texts with localized ones. It then
        /// adds the name tab and colors the tab, buttons and editors from the ClientColors arrays
        /// indexed by cg.
        /// </summary>
        public FileRecForm(EColorGroup cg)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Must follow InitializeComponent, because it overwrites the "#" placeholder texts the
            // designer assigns to the radio items and labels.
            SetLanguage();
            Tab.Caption = Lang.Get(m_LangPref + "header", "Выбор файла для записи");
			string sTabName = Lang.Get(m_LangPref + "tabformname", "Сформировать имя");           
			Tab.AddTab(sTabName);

            m_ColorGroup = cg;
			this.Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			
			this.BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			this.BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			this.BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			this.BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			this.BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			this.BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			this.BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			this.BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			LocalCatEdit.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];			
			GlobalCatEdit.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			AbsolutePathEdit.ColorGroup = m_ColorGroup;
            AbsolutePathEdit.UseColorGroup = true;
			VarFileNameEdit.ColorGroup = m_ColorGroup;
            VarFileNameEdit.UseColorGroup = true;
			FixNameEdit.Properties.Appearance.BorderColor =  ClientColors.c_MainColor[(int)m_ColorGroup];
			UpdateSizes();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
            this.GlobalCatEdit = new galriTra.Controls.lanvariaComboBox2();
            this.LocalCatEdit = new galriTra.Controls.lanvariaComboBox2();
            this.AbsolutePathEdit = new galriTra.Controls.lanvariaButtonEdit2();
            this.FolderTypeGroup = new galriTra.Controls.ORadioGroup();
            this.lblVariable = new galriTra.Controls.lanvariaLabel();
            this.VarFileNameEdit = new galriTra.Controls.lanvariaButtonEdit2();
            this.lblFormFolder = new galriTra.Controls.lanvariaLabel();
            this.lblFormFile = new galriTra.Controls.lanvariaLabel();
            this.FixNameEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.NameTypeGroup = new galriTra.Controls.ORadioGroup();
            this.lblFolder = new galriTra.Controls.lanvariaLabel();
            this.GenNameLabel = new galriTra.Controls.lanvariaLabel();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(502, 48);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(268, 339);
            this.BtnOk.Name = "BtnOk";
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(380, 339);
            this.BtnCancel.Name = "BtnCancel";
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(0, 322);
            this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(502, 1);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.GenNameLabel);
            this.MainPanel.Controls.Add(this.VarFileNameEdit);
            this.MainPanel.Controls.Add(this.FixNameEdit);
            this.MainPanel.Controls.Add(this.GlobalCatEdit);
            this.MainPanel.Controls.Add(this.LocalCatEdit);
            this.MainPanel.Controls.Add(this.AbsolutePathEdit);
            this.MainPanel.Controls.Add(this.NameTypeGroup);
            this.MainPanel.Controls.Add(this.FolderTypeGroup);
            this.MainPanel.Controls.Add(this.lblVariable);
            this.MainPanel.Controls.Add(this.lblFolder);
            this.MainPanel.Controls.Add(this.lblFormFolder);
            this.MainPanel.Controls.Add(this.lblFormFile);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(498, 264);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(502, 382);
            // 
            // GlobalCatEdit
            // 
            this.GlobalCatEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GlobalCatEdit.AutoSize = false;
            this.GlobalCatEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.GlobalCatEdit.EditValue = "";
            this.GlobalCatEdit.ForeColor = System.Drawing.Color.Black;
            this.GlobalCatEdit.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(187)), ((System.Byte)(194)), ((System.Byte)(200)));
            this.GlobalCatEdit.Location = new System.Drawing.Point(216, 63);
            this.GlobalCatEdit.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.GlobalCatEdit.Name = "GlobalCatEdit";
            this.GlobalCatEdit.SelectedIndex = -1;
            this.GlobalCatEdit.SelectedItem = null;
            this.GlobalCatEdit.SelectedText = "";
            this.GlobalCatEdit.SelectionLength = 0;
            this.GlobalCatEdit.SelectionStart = 0;
            this.GlobalCatEdit.Size = new System.Drawing.Size(256, 19);
            this.GlobalCatEdit.TabIndex = 21;
            this.GlobalCatEdit.UseLeftDots = false;
            this.GlobalCatEdit.EditValueChanged += new System.EventHandler(this.GlobalCatEdit_EditValueChanged);
            // 
            // LocalCatEdit
            // 
            this.LocalCatEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LocalCatEdit.AutoSize = false;
            this.LocalCatEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.LocalCatEdit.EditValue = "";
            this.LocalCatEdit.ForeColor = System.Drawing.Color.Black;
            this.LocalCatEdit.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(187)), ((System.Byte)(194)), ((System.Byte)(200)));
            this.LocalCatEdit.Location = new System.Drawing.Point(216, 38);
            this.LocalCatEdit.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.LocalCatEdit.Name = "LocalCatEdit";
            this.LocalCatEdit.SelectedIndex = -1;
            this.LocalCatEdit.SelectedItem = null;
            this.LocalCatEdit.SelectedText = "";
            this.LocalCatEdit.SelectionLength = 0;
            this.LocalCatEdit.SelectionStart = 0;
            this.LocalCatEdit.Size = new System.Drawing.Size(256, 19);
            this.LocalCatEdit.TabIndex = 20;
            this.LocalCatEdit.UseLeftDots = false;
            this.LocalCatEdit.EditValueChanged += new System.EventHandler(this.LocalCatEdit_EditValueChanged);
            // 
            // AbsolutePathEdit
            // 
            this.AbsolutePathEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.AbsolutePathEdit.AutoSize = false;
            this.AbsolutePathEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.AbsolutePathEdit.EditValue = "";
            this.AbsolutePathEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.AbsolutePathEdit.ForeColor = System.Drawing.Color.Black;
            this.AbsolutePathEdit.Location = new System.Drawing.Point(216, 88);
            this.AbsolutePathEdit.MainColor = System.Drawing.Color.Black;
            this.AbsolutePathEdit.Name = "AbsolutePathEdit";
            this.AbsolutePathEdit.SelectionLength = 0;
            this.AbsolutePathEdit.SelectionStart = 0;
            this.AbsolutePathEdit.Size = new System.Drawing.Size(256, 19);
            this.AbsolutePathEdit.TabIndex = 19;
            this.AbsolutePathEdit.EditValueChanged += new System.EventHandler(this.AbsolutePathEdit_EditValueChanged);
            this.AbsolutePathEdit.ButtonPressed += new ButtonPressedEventHandler(this.AbsolutePathEdit_Properties_ButtonPressed);
            // 
            // FolderTypeGroup
            // 
            this.FolderTypeGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FolderTypeGroup.EditValue = 3;
            this.FolderTypeGroup.Location = new System.Drawing.Point(32, 32);
            this.FolderTypeGroup.Name = "FolderTypeGroup";
            this.FolderTypeGroup.Items.AddRange(new galriTra.Controls.ORadioGroup.CRadioGroupItem[] {
                                                                                                            new galriTra.Controls.ORadioGroup.CRadioGroupItem(0, "#Локальная категория"),
                                                                                                            new galriTra.Controls.ORadioGroup.CRadioGroupItem(1, "#Глобальная категория"),
                                                                                                            new galriTra.Controls.ORadioGroup.CRadioGroupItem(2, "#Абсолютный путь"),
                                                                                                            new galriTra.Controls.ORadioGroup.CRadioGroupItem(3, "#Путь содержится в имени")});
            this.FolderTypeGroup.Size = new System.Drawing.Size(442, 108);
            this.FolderTypeGroup.TabIndex = 18;
            this.FolderTypeGroup.SelectedIndexChanged += new System.EventHandler(this.FolderTypeGroup_SelectedIndexChanged);
            // 
            // lblVariable
            // 
            this.lblVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblVariable.Location = new System.Drawing.Point(64, 208);
            this.lblVariable.Name = "lblVariable";
            this.lblVariable.Size = new System.Drawing.Size(320, 16);
            this.lblVariable.TabIndex = 17;
            this.lblVariable.Text = "#Переменная, содержащая имя файла:";
            // 
            // VarFileNameEdit
            // 
            this.VarFileNameEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.VarFileNameEdit.AutoSize = false;
            this.VarFileNameEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.VarFileNameEdit.EditValue = "";
            this.VarFileNameEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.VarFileNameEdit.ForeColor = System.Drawing.Color.Black;
            this.VarFileNameEdit.Location = new System.Drawing.Point(216, 230);
            this.VarFileNameEdit.MainColor = System.Drawing.Color.Black;
            this.VarFileNameEdit.Name = "VarFileNameEdit";
            this.VarFileNameEdit.ReadOnly = true;
            this.VarFileNameEdit.SelectionLength = 0;
            this.VarFileNameEdit.SelectionStart = 0;
            this.VarFileNameEdit.Size = new System.Drawing.Size(256, 19);
            this.VarFileNameEdit.TabIndex = 16;
            this.VarFileNameEdit.ButtonPressed += new ButtonPressedEventHandler(this.VarFileNameEdit_Properties_ButtonPressed);
            // 
            // lblFormFolder
            // 
            this.lblFormFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFormFolder.Location = new System.Drawing.Point(24, 16);
            this.lblFormFolder.Name = "lblFormFolder";
            this.lblFormFolder.Size = new System.Drawing.Size(456, 16);
            this.lblFormFolder.TabIndex = 1;
            this.lblFormFolder.Text = "#Формирование каталога";
            // 
            // lblFormFile
            // 
            this.lblFormFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFormFile.Location = new System.Drawing.Point(24, 160);
            this.lblFormFile.Name = "lblFormFile";
            this.lblFormFile.Size = new System.Drawing.Size(456, 16);
            this.lblFormFile.TabIndex = 1;
            this.lblFormFile.Text = "#Формирование имени файла";
            // 
            // FixNameEdit
            // 
            this.FixNameEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FixNameEdit.AutoSize = false;
            this.FixNameEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.FixNameEdit.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.FixNameEdit.EditValue = "";
            this.FixNameEdit.ForeColor = System.Drawing.Color.Black;
            this.FixNameEdit.Location = new System.Drawing.Point(216, 182);
            this.FixNameEdit.MainColor = System.Drawing.Color.Empty;
            this.FixNameEdit.Name = "FixNameEdit";
            this.FixNameEdit.SelectionLength = 0;
            this.FixNameEdit.SelectionStart = 0;
            this.FixNameEdit.Size = new System.Drawing.Size(256, 19);
            this.FixNameEdit.TabIndex = 23;
            this.FixNameEdit.UseColorGroup = false;
            this.FixNameEdit.EditValueChanged += new System.EventHandler(this.FixNameEdit_EditValueChanged);
            // 
            // NameTypeGroup
            // 
            this.NameTypeGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.NameTypeGroup.EditValue = 1;
            this.NameTypeGroup.Location = new System.Drawing.Point(32, 176);
            this.NameTypeGroup.Name = "NameTypeGroup";
            this.NameTypeGroup.Items.AddRange(new galriTra.Controls.ORadioGroup.CRadioGroupItem[] {
                                                                                                          new galriTra.Controls.ORadioGroup.CRadioGroupItem(0, "#Фиксированное"),
                                                                                                          new galriTra.Controls.ORadioGroup.CRadioGroupItem(1, "#Генерировать"),
                                                                                                          new galriTra.Controls.ORadioGroup.CRadioGroupItem(2, "#Из переменной")});
            this.NameTypeGroup.Size = new System.Drawing.Size(442, 80);
            this.NameTypeGroup.TabIndex = 22;
            this.NameTypeGroup.SelectedIndexChanged += new System.EventHandler(this.NameTypeGroup_SelectedIndexChanged);
            // 
            // lblFolder
            // 
            this.lblFolder.BackColor = System.Drawing.Color.White;
            this.lblFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFolder.Location = new System.Drawing.Point(64, 48);
            this.lblFolder.Name = "lblFolder";
            this.lblFolder.Size = new System.Drawing.Size(248, 16);
            this.lblFolder.TabIndex = 1;
            this.lblFolder.Text = "#Выберите каталог, где размещается файл:";
            // 
            // GenNameLabel
            // 
            this.GenNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GenNameLabel.AutoSize = true;
            this.GenNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.GenNameLabel.Location = new System.Drawing.Point(160, 208);
            this.GenNameLabel.Name = "GenNameLabel";
            this.GenNameLabel.Size = new System.Drawing.Size(0, 16);
            this.GenNameLabel.TabIndex = 24;
            // 
            // FileRecForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(510, 390);
            this.Name = "FileRecForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// True only while UpdateSelection runs; the handlers check it before changing m_RecFile.
		/// </summary>
		private bool notchange = false;

		//Первоначальная установка языковых параметров
		private void SetLanguage()
		{						
            AbsolutePathEdit.EditValue = "";
            FolderTypeGroup.Items[0].Description = Lang.Get(m_LangPref + "foldertype.local", "Локальная категория");
            FolderTypeGroup.Items[1].Description = Lang.Get(m_LangPref + "foldertype.global", "Глобальная категория");
            FolderTypeGroup.Items[2].Description = Lang.Get(m_LangPref + "foldertype.absolute", "Абсолютный путь");
            FolderTypeGroup.Items[3].Description = Lang.Get(m_LangPref + "foldertype.infile", "Путь содержится в имени");
            lblVariable.Text = Lang.Get(m_LangPref + "variable", "Переменная, содержащая имя файла:");
            lblFolder.Text = Lang.Get(m_LangPref + "folder", "Выберите каталог, где размещается файл:");
            NameTypeGroup.Items[0].Description = Lang.Get(m_LangPref + "nametype.fixed", "Фиксированное");
            NameTypeGroup.Items[1].Description = Lang.Get(m_LangPref + "nametype.generate", "Генерировать");
            NameTypeGroup.Items[2].Description = Lang.Get(m_LangPref + "nametype.variable", "Из переменной");
            lblFormFolder.Text = Lang.Get(m_LangPref + "formfolder", "Формирование каталога");
            lblFormFile.Text = Lang.Get(m_LangPref + "formfile", "Формирование имени файла");
		}

		/// <summary>
		/// Only tab 0 is handled; other tab indexes leave visibility as it was. Editor visibility
		/// repeats the radio choices, e.g. folder index 3 hides all three folder editors.
		/// </summary>
		protected override void Tab_TabChange(object sender, System.EventArgs e)
		{
			int ind = Tab.ActiveTabIndex;
			switch (ind)
			{
				case 0:		//Формирование каталога и имени файла
					lblFormFolder.Visible = true;
					lblFormFile.Visible = true;
					FolderTypeGroup.Visible = true;
					NameTypeGroup.Visible = true;
					LocalCatEdit.Visible = FolderTypeGroup.SelectedIndex == 0;
					GlobalCatEdit.Visible = FolderTypeGroup.SelectedIndex == 1;
					AbsolutePathEdit.Visible = FolderTypeGroup.SelectedIndex == 2;
					FixNameEdit.Visible = NameTypeGroup.SelectedIndex == 0;
					GenNameLabel.Visible = NameTypeGroup.SelectedIndex == 1;
					VarFileNameEdit.Visible = NameTypeGroup.SelectedIndex == 2;					
					break;
			}
		}

		//Обновление выбранных элементов
		private void UpdateSelection()
		{
            try
            {
                // With no file, the defaults are folder index 3 and name index 1, the same values
                // the designer sets as EditValue.
                if (m_RecFile == null)
                {
                    Tab.ActiveTabIndex = 0;
                    FolderTypeGroup.SelectedIndex = 3;
                    LocalCatEdit.Text = "";
                    GlobalCatEdit.Text = "";
                    AbsolutePathEdit.Text = "";
                    NameTypeGroup.SelectedIndex = 1;
                    VarFileNameEdit.Text = "";
                    FixNameEdit.Text = "";
                }
                else
                {
                    // Clears every editor and reloads both category lists, which needs ScriptH.
                    FillCategoryAndFileComboboxes();
                    FolderTypeGroup.SelectedIndex = (int)m_RecFile.PathNameType;
                    // The handler is called explicitly so the matching editor is shown. It runs
                    // before the path text is filled, because it clears that editor's text.
                    FolderTypeGroup_SelectedIndexChanged(FolderTypeGroup, new EventArgs());
                    switch (m_RecFile.PathNameType)
                    {
                        case EPathNameType.local_category:
                            LocalCatEdit.Text = m_RecFile.FilePath;
                            break;
                        case EPathNameType.global_category:
                            GlobalCatEdit.Text = m_RecFile.FilePath;
                            break;
                        case EPathNameType.absolute_link:
                            AbsolutePathEdit.Text = m_RecFile.FilePath;
                            break;
                    }
                    NameTypeGroup.SelectedIndex = (int)m_RecFile.FileNameType;
                    // Likewise shows the name editor before its text is filled from the object.
                    NameTypeGroup_SelectedIndexChanged(NameTypeGroup, new EventArgs());
                    switch (m_RecFile.FileNameType)
                    {
                        case EFileNameType.constant:
                            FixNameEdit.Text = m_RecFile.FileNameConst;
                            break;
                        case EFileNameType.from_var:
                            // An unset argument shows as an empty field.
                            VarFileNameEdit.Text = m_RecFile.FileNameArg != null ? m_RecFile.FileNameArg.ToString() : "";
                            break;

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is only logged, leaving the controls partly filled.
                ClientStatic.Log("SoundFilePlayForm UpdateSelection", e);
            }
		}
	

		/// <summary>
		/// Each case shows its one editor and clears its text. Outside a load, it also sets the
		/// object's path type and blanks FilePath, so a type switch drops the old path.
		/// </summary>
		private void FolderTypeGroup_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			switch (FolderTypeGroup.SelectedIndex)
			{
				case 0:
                    ShowEditors(true, false, false);
					LocalCatEdit.Text = "";					
					if (m_RecFile != null && !notchange)
					{
						m_RecFile.PathNameType = EPathNameType.local_category;
						m_RecFile.FilePath = "";
					}
					break;
				case 1:
					ShowEditors(false, true, false);
					GlobalCatEdit.Text = "";										
                    if (m_RecFile != null && !notchange)
                    {
                        m_RecFile.PathNameType = EPathNameType.global_category;
                        m_RecFile.FilePath = "";
                    }
                    break;
				case 2:
					ShowEditors(false, false, true);
					AbsolutePathEdit.Text = "";					
                    if (m_RecFile != null && !notchange)
                    {
                        m_RecFile.PathNameType = EPathNameType.absolute_link;
                        m_RecFile.FilePath = "";
                    }
                    break;
				case 3:
                    ShowEditors(false, false, false);
                    if (m_RecFile != null && !notchange)
                    {
                        m_RecFile.PathNameType = EPathNameType.filename_path;
                        m_RecFile.FilePath = "";
                    } 
					break;
				// An index outside 0 to 3, such as -1, resets the object to filename_path even
				// during a load and forces the selection to 3.
				default:
					ShowEditors(false, false, false);
					
					if (m_RecFile != null)
					{
						m_RecFile.PathNameType = EPathNameType.filename_path;
						m_RecFile.FilePath = "";
					}
					FolderTypeGroup.SelectedIndex = 3;
					break;
			}
		}

		/// <summary>
		/// Bringing the editors to the front keeps them above FolderTypeGroup, whose area (32,32 to
		/// 474,140) covers their positions at y 38, 63 and 88.
		/// </summary>
		private void ShowEditors(bool local,bool global,bool absolute)
		{
			LocalCatEdit.Visible = local;
			GlobalCatEdit.Visible = global;
			AbsolutePathEdit.Visible = absolute;
			
			LocalCatEdit.BringToFront();
			GlobalCatEdit.BringToFront();
			AbsolutePathEdit.BringToFront();
		}

		//Заполнение списков категорий и файлов
		private void FillCategoryAndFileComboboxes()
		{
			//Очищаем редактирующие поля
			LocalCatEdit.Text = "";
			GlobalCatEdit.Text = "";			
			AbsolutePathEdit.Text = "";			
			VarFileNameEdit.Text = "";			
			FixNameEdit.Text = "";			         

            //Локальные категории
            string currProj = Path.GetFileName(Path.GetDirectoryName(ScriptH.LocalAddress));
            // The project name is the folder holding the script. For LocalAddress
            // "...\Proj\main.x", currProj is "Proj" and the path becomes
            // IvrPath\Proj\_LocalCategory.
            string pathLocCat = StaticFunctions.GetProjectIvrPath()+ @"\" + currProj + @"\_LocalCategory";
			LocalCatEdit.Properties.Items.Clear();
            // A null result or null Directories leaves the list empty.
            lanvaria.Objects.CDirInfo ddd = ClientStatic.CP.Files_ShowDirectory(pathLocCat, true, false, true, "");
			if (ddd != null)
                if (ddd.Directories != null)
					for (int i=0; i<ddd.Directories.Length; i++)
                    {
                        // Only the last path segment is listed, so the stored FilePath is a
                        // category folder name, not a full path.
                        string sFolder = Path.GetFileName(ddd.Directories[i]);
						LocalCatEdit.Properties.Items.Add(sFolder);
					}
			// Global categories come from one folder shared by all projects.
			string pathGlobCat = StaticFunctions.GetProjectIvrPath()+ @"\_GlobalCategory";
			GlobalCatEdit.Properties.Items.Clear();
            ddd = ClientStatic.CP.Files_ShowDirectory(pathGlobCat, true, false, true, "");
			if (ddd != null)
                if (ddd.Directories != null)
					for (int i=0; i<ddd.Directories.Length; i++)
                    {
                        string sFolder = Path.GetFileName(ddd.Directories[i]);
						GlobalCatEdit.Properties.Items.Add(sFolder);
					}          
		}				
		

		//Выбор абсолютного пути
		private void AbsolutePathEdit_Properties_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)	
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			// The dialog starts at the application root.
			fbd.SelectedPath = LanvariaApp.Root;

			if (fbd.ShowDialog() == DialogResult.OK)
			{
				string sFolder = fbd.SelectedPath;
				// A trailing backslash is trimmed, so "D:\" is stored as "D:".
				if (sFolder.EndsWith("\\"))
					sFolder = sFolder.Substring(0, sFolder.Length-1);
				AbsolutePathEdit.Text = sFolder;
				if (m_RecFile != null)
					m_RecFile.FilePath = sFolder;
			}
		}		

		private void LocalCatEdit_EditValueChanged(object sender, System.EventArgs e)
		{
			// The visibility check stops text changes on a hidden editor, such as the clearing
			// during loads, from overwriting FilePath.
			if (LocalCatEdit.Visible && m_RecFile != null)
			{
				string folder = LocalCatEdit.Text;
				if (folder.EndsWith("\\"))
					folder = folder.Substring(0, folder.Length-1);
				m_RecFile.FilePath = folder;
			}			
		}

		private void GlobalCatEdit_EditValueChanged(object sender, System.EventArgs e)
		{
			// Same trimming as for local categories, applied only while this editor is visible.
			if (GlobalCatEdit.Visible)
			{
				string folder = GlobalCatEdit.Text;
				if (folder.EndsWith("\\"))
					folder = folder.Substring(0, folder.Length-1);
				m_RecFile.FilePath = folder;
			}			
		}

		private void AbsolutePathEdit_EditValueChanged(object sender, System.EventArgs e)
		{
			// Typed paths are trimmed the same way as paths chosen in the folder dialog.
			if (AbsolutePathEdit.Visible && m_RecFile != null)
			{
				string folder = AbsolutePathEdit.Text;
				if (folder.EndsWith("\\"))
					folder = folder.Substring(0, folder.Length-1);
				m_RecFile.FilePath = folder;
			}			
		}

		//Выбор переменной, содержащей имя файла
		private void VarFileNameEdit_Properties_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)	
		{
			//Если открываем существующее значение
			CArgument arg = CArgument.GetAnotherExample(m_RecFile != null ? m_RecFile.FileNameArg : null);

			// Limits the choice to string constants or string variables of this script.
			ArgForm.Caption = Lang.Get(m_LangPref + "filenamechoice","Выбор имени файла");
			ArgForm.allowarg = EArgumentType.allow_const | EArgumentType.allow_var;
			ArgForm.allowvar =  EVarType.String;
			ArgForm.ScriptH = ScriptH;

			ArgForm.SelectedArgument = arg;
			// An existing argument is prepared as is; with none, the overload taking 1 is used.
			if (arg != null)
				ArgForm.PrepareShowing();
			else
				ArgForm.PrepareShowing(1);
			ArgForm.ShowDialog(this);
			// The result is applied only when the dialog reports a selection; a failure is logged
			// and leaves the object unchanged.
			if (ArgForm.IsSelected)
			{
				try
				{
					arg = ArgForm.SelectedArgument;
					if (this.m_RecFile != null)
						this.m_RecFile.FileNameArg = arg;
					VarFileNameEdit.Text = arg.ToString();
				}
				catch (Exception exc)
				{
					ClientStatic.Log("SoundFileRecForm VarNameEdit_Properties_ButtonPressed",exc);
				}				
			}
		}

		/// <summary>
		/// Every keystroke updates FileNameConst while the fixed-name editor is visible.
		/// </summary>
		private void FixNameEdit_EditValueChanged(object sender, System.EventArgs e)
		{
			if (FixNameEdit.Visible && this.m_RecFile != null)
				this.m_RecFile.FileNameConst = FixNameEdit.Text;
		}

		/// <summary>
		/// Outside a load, each case sets FileNameType and clears the name fields it does not use.
		/// Index 1 and any unknown index share the generate branch.
		/// </summary>
		private void NameTypeGroup_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			switch (NameTypeGroup.SelectedIndex)
			{
				case 0:
					ShowEditors2(true, false, false);
					FixNameEdit.Text = "";
					if (m_RecFile != null && !notchange)
					{
						m_RecFile.FileNameType = EFileNameType.constant;
						m_RecFile.FileNameConst = "";
					}
					break;
				case 2:
					ShowEditors2(false, false, true);
					VarFileNameEdit.Text = "";
					if (m_RecFile != null && !notchange)
					{
						m_RecFile.FileNameType = EFileNameType.from_var;
						m_RecFile.FileNameArg = null;
					}
					break;
				case 1:
				default:
					ShowEditors2(false, true, false);
					// Shows a sample name from GenFileName_Rec, so the user sees what a generated
					// name looks like.
					GenNameLabel.Text = string.Format("{0}",lanvaria.Service.Recording.RecordManager.GenFileName_Rec("17103"));
					// Right-aligns the auto-sized label near the editors' right edge. With
					// AbsolutePathEdit.Right 472 (216+256) and a 100-pixel label, Left becomes
					// 382.
					GenNameLabel.Left =  AbsolutePathEdit.Right - GenNameLabel.Width+10;
					if (m_RecFile != null && !notchange)
					{
						m_RecFile.FileNameType = EFileNameType.generate;
						m_RecFile.FileNameConst = "";
						m_RecFile.FileNameArg = null;
					}
					break;
			}
		}

		/// <summary>
		/// Name editors do not overlap NameTypeGroup's items the way the folder editors need, so no
		/// BringToFront is done here.
		/// </summary>
		private void ShowEditors2(bool FixName, bool GenName, bool VarName)
		{
			FixNameEdit.Visible = FixName;
			GenNameLabel.Visible = GenName;
			VarFileNameEdit.Visible = VarName;
		}
	}
}
