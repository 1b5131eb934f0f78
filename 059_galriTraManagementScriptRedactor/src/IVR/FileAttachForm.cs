/*
 * Dialog for choosing the file that an IVR script element works with, offered in two ways. Tab 0
 * copies a file into the script's _StaticAttach folder and picks it by name. Tab 1 describes a
 * file found at run time: a folder kind (local category, global category, absolute path, or path
 * inside the name) plus a script variable that holds the file name. The caller sets ScriptH and
 * ArgForm, then assigns SelectedAttachedFile, which stores the object returned by
 * GetAnotherExample and fills the controls through UpdateSelection. The control event handlers
 * then write each user choice into that stored object, and reading SelectedAttachedFile stamps
 * AddressType from the active tab before returning it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using lanvaria.Service.ScriptLogicSpace.IVR;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
namespace galriTra.Management.ScriptRedactors.IVR
{
    /// <summary>
    /// Tab, BtnOk, BtnCancel, BVL, MainPanel and FormPanelMain are inherited from PropertyForm;
    /// this class only positions and colours them.
    /// </summary>
    public class FileAttachForm : galriTra.Controls.PropertyForm
    {
        /// <summary>
        /// Controls split by tab: LBLtop1, LblBrowse, LblBrowse2, FileNameCombo and BtnBrowse
        /// belong to tab 0, the rest to tab 1; Tab_TabChange shows one group and hides the other.
        /// </summary>
        private galriTra.Controls.lanvariaLabel LblBrowse;
        private galriTra.Controls.lanvariaButton BtnBrowse;
        private galriTra.Controls.lanvariaComboBox2 FileNameCombo;
        private galriTra.Controls.lanvariaLabel LblBrowse2;
        private lanvariaComboBox2 GlobalCatEdit;
        private lanvariaComboBox2 LocalCatEdit;
        private lanvariaButtonEdit2 AbsolutePathEdit;
        private galriTra.Controls.ORadioGroup FolderTypeGroup;
        private lanvariaButtonEdit2 VarFileNameEdit;
        private lanvariaLabel lblVariable;
        private lanvariaLabel lblFolder;
        private lanvariaLabel LBLtop;
        private lanvariaLabel LBLbottom;
        private lanvariaLabel LBLtop1;

        /// <summary>
        /// Shared variable picker; it must be assigned before the variable button is pressed, and
        /// its settings are overwritten on every use.
        /// </summary>
        public ArgumentForm ArgForm = null;
        /// <summary>
        /// Only LocalAddress is read: its directory locates _StaticAttach, and that directory's own
        /// name selects the local category folder.
        /// </summary>
        public CScriptHandle ScriptH = null;
        /// <summary>
        /// Working object that every handler edits; it is null until SelectedAttachedFile is
        /// assigned a non-null value.
        /// </summary>
        private CAttachedFile m_AttachedFile = null;
        /// <summary>
        /// Prefix for Lang.Get keys; the second argument of each call is the fallback text.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.fileattach.";
        /// <summary>
        /// True only while the setter runs UpdateSelection, so FolderTypeGroup_SelectedIndexChanged
        /// does not reset PathNameType and FilePath of the object being loaded.
        /// </summary>
        private bool notchange = false;
        /// <summary>
        /// The getter needs a non-null file, because it writes AddressType on m_AttachedFile
        /// directly: tab 0 gives IsSelfOwned and any other tab gives IsLinked.
        /// </summary>
        public CAttachedFile SelectedAttachedFile
        {
            get
            {
                if (Tab.ActiveTabIndex == 0)
                {
                    m_AttachedFile.AddressType = EFileAddressType.IsSelfOwned;

                }
                else
                {
                    m_AttachedFile.AddressType = EFileAddressType.IsLinked;
                }
                return m_AttachedFile;
            }
            set
            {
                // A null value leaves the field null and UpdateSelection resets the controls;
                // otherwise edits go to the object GetAnotherExample returns.
                m_AttachedFile = value;
                if(value != null)
                {
                    m_AttachedFile = (CAttachedFile)value.GetAnotherExample();
                }

                notchange = true;
                UpdateSelection();
                notchange = false;
            }
        }
        /// <summary>
        /// Used as an index into the ClientColors arrays, so every control of the form uses the
        /// same colour set.
        /// </summary>
        protected EColorGroup m_ColorGroup;

        #region Дизайнерский код
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Steps run in a fixed order: controls are created, SetLanguage replaces the '#'
        /// placeholder texts, then the tabs are added. Tab 0 is attach and tab 1 is link, and the
        /// getter, Tab_TabChange and UpdateSelection all depend on that order.
        /// </summary>
        public FileAttachForm(EColorGroup cg)
        {
            
            InitializeComponent();

            SetLanguage();

            Tab.Caption = Lang.Get(m_LangPref + "header", "Выбор файла");

            string lang = "";
            lang = lanvaria.Objects.Lang.Get(m_LangPref + "tabattach", "Прикрепить");
            Tab.AddTab(lang);
            lang = lanvaria.Objects.Lang.Get(m_LangPref + "tablink", "Сформировать имя");
            Tab.AddTab(lang);

            //Раскраски
            m_ColorGroup = cg;

            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            BtnOk.BorderColor= ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            BtnOk.BackColor= ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            BtnOk.BackColor2= ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
            BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

            BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
            BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

            FileNameCombo.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            BtnBrowse.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            BtnBrowse.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            BtnBrowse.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
            BtnBrowse.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            LocalCatEdit.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            GlobalCatEdit.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            AbsolutePathEdit.ColorGroup = m_ColorGroup;
            AbsolutePathEdit.UseColorGroup = true;
            VarFileNameEdit.ColorGroup = m_ColorGroup;
            VarFileNameEdit.UseColorGroup = true;

            UpdateSizes();
        }

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows с изменениями

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое данного метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.FileNameCombo = new galriTra.Controls.lanvariaComboBox2();
            this.LblBrowse = new galriTra.Controls.lanvariaLabel();
            this.BtnBrowse = new galriTra.Controls.lanvariaButton();
            this.LblBrowse2 = new galriTra.Controls.lanvariaLabel();
            this.GlobalCatEdit = new galriTra.Controls.lanvariaComboBox2();
            this.LocalCatEdit = new galriTra.Controls.lanvariaComboBox2();
            this.AbsolutePathEdit = new galriTra.Controls.lanvariaButtonEdit2();
            this.FolderTypeGroup = new galriTra.Controls.ORadioGroup();
            this.lblVariable = new galriTra.Controls.lanvariaLabel();
            this.VarFileNameEdit = new galriTra.Controls.lanvariaButtonEdit2();
            this.lblFolder = new galriTra.Controls.lanvariaLabel();
            this.LBLtop = new galriTra.Controls.lanvariaLabel();
            this.LBLbottom = new galriTra.Controls.lanvariaLabel();
            this.LBLtop1 = new galriTra.Controls.lanvariaLabel();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            //
            // Tab
            //
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(510, 50);

            //
            // BtnOk
            //
            this.BtnOk.Location = new System.Drawing.Point(402-126, 337+10);
            this.BtnOk.Name = "BtnOk";
            //
            // BtnCancel
            //
            this.BtnCancel.Location = new System.Drawing.Point(402-14, 337+10);
            this.BtnCancel.Name = "BtnCancel";
            //
            // BVL
            //
            this.BVL.Location = new System.Drawing.Point(0, 330); this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(510, 1);
            //
            // MainPanel
            //
            this.MainPanel.Controls.Add(this.BtnBrowse);
            this.MainPanel.Controls.Add(this.GlobalCatEdit);
            this.MainPanel.Controls.Add(this.LocalCatEdit);
            this.MainPanel.Controls.Add(this.AbsolutePathEdit);
            this.MainPanel.Controls.Add(this.VarFileNameEdit);
            this.MainPanel.Controls.Add(this.FileNameCombo);

            this.MainPanel.Controls.Add(this.lblVariable);
            this.MainPanel.Controls.Add(this.LblBrowse);
            this.MainPanel.Controls.Add(this.lblFolder);
            this.MainPanel.Controls.Add(this.LBLtop);
            this.MainPanel.Controls.Add(this.LBLbottom);
            this.MainPanel.Controls.Add(this.LBLtop1);
            this.MainPanel.Controls.Add(this.LblBrowse2);
            this.MainPanel.Controls.Add(this.FolderTypeGroup);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(506, 280);
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(510, 325+65);
            // 
            // FileNameCombo
            // 
            this.FileNameCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.FileNameCombo.AutoSize = false;
            this.FileNameCombo.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.FileNameCombo.DisabledBackColor = System.Drawing.Color.Empty;
            this.FileNameCombo.DisabledBorderColor = System.Drawing.Color.Empty;
            this.FileNameCombo.DisabledForeColor = System.Drawing.Color.Empty;
            this.FileNameCombo.EditValue = null;
            this.FileNameCombo.ForeColor = System.Drawing.Color.Black;
            this.FileNameCombo.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            this.FileNameCombo.Location = new System.Drawing.Point(40, 56);
            this.FileNameCombo.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.FileNameCombo.Name = "FileNameCombo";
            this.FileNameCombo.SelectedIndex = -1;
            this.FileNameCombo.SelectedItem = null;
            this.FileNameCombo.SelectedText = "";
            this.FileNameCombo.SelectionLength = 0;
            this.FileNameCombo.SelectionStart = 0;
            this.FileNameCombo.Size = new System.Drawing.Size(352, 19);
            this.FileNameCombo.TabIndex = 0;
            this.FileNameCombo.UseLeftDots = false;
            this.FileNameCombo.SelectedIndexChanged += new System.EventHandler(this.beFileName_SelectedIndexChanged);
            // 
            // LblBrowse
            // 
            this.LblBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LblBrowse.Location = new System.Drawing.Point(40, 40);
            this.LblBrowse.Name = "LblBrowse";
            this.LblBrowse.Size = new System.Drawing.Size(344, 16);
            this.LblBrowse.TabIndex = 1;
            this.LblBrowse.Text = "#Файл:";
            // 
            // BtnBrowse
            // 
            this.BtnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnBrowse.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.BtnBrowse.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.BtnBrowse.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnBrowse.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnBrowse.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnBrowse.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.BtnBrowse.ColorGroup = galriTra.Controls.EColorGroup.Greenish;
            this.BtnBrowse.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.BtnBrowse.Image = null;
            this.BtnBrowse.Location = new System.Drawing.Point(400, 56);
            this.BtnBrowse.Name = "BtnBrowse";
            this.BtnBrowse.ShowFocusRect = true;
            this.BtnBrowse.Size = new System.Drawing.Size(80, 19);
            this.BtnBrowse.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.BtnBrowse.TabIndex = 2;
            this.BtnBrowse.Text = "#Обзор";
            this.BtnBrowse.UseColorGroup = false;
            this.BtnBrowse.Click += new System.EventHandler(this.BrowseBtn_Click);
            // 
            // LblBrowse2
            // 
            this.LblBrowse2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.LblBrowse2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LblBrowse2.ForeColor = System.Drawing.SystemColors.GrayText;
            this.LblBrowse2.Location = new System.Drawing.Point(40, 80);
            this.LblBrowse2.Name = "LblBrowse2";
            this.LblBrowse2.Size = new System.Drawing.Size(360, 64);
            this.LblBrowse2.TabIndex = 1;
            this.LblBrowse2.Text = "#Выберите файл из списка уже присоединенных к сценарию файлов...";
            // 
            // GlobalCatEdit
            // 
            this.GlobalCatEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.GlobalCatEdit.AutoSize = false;
            this.GlobalCatEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.GlobalCatEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.GlobalCatEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.GlobalCatEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.GlobalCatEdit.EditValue = null;
            this.GlobalCatEdit.ForeColor = System.Drawing.Color.Black;
            this.GlobalCatEdit.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
            this.GlobalCatEdit.Location = new System.Drawing.Point(224, 87);
            this.GlobalCatEdit.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.GlobalCatEdit.Name = "GlobalCatEdit";
            this.GlobalCatEdit.SelectedIndex = -1;
            this.GlobalCatEdit.SelectedItem = null;
            this.GlobalCatEdit.SelectedText = "";
            this.GlobalCatEdit.SelectionLength = 0;
            this.GlobalCatEdit.SelectionStart = 0;
            this.GlobalCatEdit.Size = new System.Drawing.Size(256, 19);
            this.GlobalCatEdit.TabIndex = 21;
            this.GlobalCatEdit.UseLeftDots = false;
            this.GlobalCatEdit.EditValueChanged += new System.EventHandler(this.GlobalCatEdit_Properties_EditValueChanged);
            // 
            // LocalCatEdit
            // 
            this.LocalCatEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.LocalCatEdit.AutoSize = false;
            this.LocalCatEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.LocalCatEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.LocalCatEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.LocalCatEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.LocalCatEdit.EditValue = null;
            this.LocalCatEdit.ForeColor = System.Drawing.Color.Black;
            this.LocalCatEdit.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
            this.LocalCatEdit.Location = new System.Drawing.Point(224, 62);
            this.LocalCatEdit.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.LocalCatEdit.Name = "LocalCatEdit";
            this.LocalCatEdit.SelectedIndex = -1;
            this.LocalCatEdit.SelectedItem = null;
            this.LocalCatEdit.SelectedText = "";
            this.LocalCatEdit.SelectionLength = 0;
            this.LocalCatEdit.SelectionStart = 0;
            this.LocalCatEdit.Size = new System.Drawing.Size(256, 19);
            this.LocalCatEdit.TabIndex = 20;
            this.LocalCatEdit.UseLeftDots = false;
            this.LocalCatEdit.EditValueChanged += new System.EventHandler(this.LocalCatEdit_Properties_EditValueChanged);
            // 
            // AbsolutePathEdit
            // 
            this.AbsolutePathEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.AbsolutePathEdit.AutoSize = false;
            this.AbsolutePathEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.AbsolutePathEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.AbsolutePathEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.AbsolutePathEdit.EditValue = "";
            this.AbsolutePathEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.AbsolutePathEdit.ForeColor = System.Drawing.Color.Black;
            this.AbsolutePathEdit.Location = new System.Drawing.Point(224, 112);
            this.AbsolutePathEdit.MainColor = System.Drawing.Color.Black;
            this.AbsolutePathEdit.Name = "AbsolutePathEdit";
            this.AbsolutePathEdit.SelectionLength = 0;
            this.AbsolutePathEdit.SelectionStart = 0;
            this.AbsolutePathEdit.Size = new System.Drawing.Size(256, 19);
            this.AbsolutePathEdit.TabIndex = 19;
            this.AbsolutePathEdit.EditValueChanged += new System.EventHandler(this.AbsolutePathEdit_Properties_EditValueChanged);
            this.AbsolutePathEdit.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.AbsolutePathEdit_Properties_ButtonPressed);
            // 
            // FolderTypeGroup
            // 
            this.FolderTypeGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.FolderTypeGroup.EditValue = 3;
            this.FolderTypeGroup.Location = new System.Drawing.Point(40, 56);
            this.FolderTypeGroup.Name = "FolderTypeGroup";
            this.FolderTypeGroup.SelectedIndex = 3;
            this.FolderTypeGroup.Size = new System.Drawing.Size(402, 108);
            this.FolderTypeGroup.Items.AddRange(new galriTra.Controls.ORadioGroup.CRadioGroupItem[] {
                        new galriTra.Controls.ORadioGroup.CRadioGroupItem(0, "#Локальная категория"),
                        new galriTra.Controls.ORadioGroup.CRadioGroupItem(1, "#Глобальная категория"),
                        new galriTra.Controls.ORadioGroup.CRadioGroupItem(2, "#Абсолютный путь"),
                        new galriTra.Controls.ORadioGroup.CRadioGroupItem(3, "#Путь содержится в имени")});
            this.FolderTypeGroup.TabIndex = 18;
            this.FolderTypeGroup.SelectedIndexChanged += new System.EventHandler(this.FolderTypeGroup_SelectedIndexChanged);
            // 
            // lblVariable
            // 
            this.lblVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblVariable.Location = new System.Drawing.Point(40, 208);
            this.lblVariable.Name = "lblVariable";
            this.lblVariable.Size = new System.Drawing.Size(432, 16);
            this.lblVariable.TabIndex = 17;
            this.lblVariable.Text = "#Переменная, содержащая имя файла:";
            // 
            // VarFileNameEdit
            // 
            this.VarFileNameEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.VarFileNameEdit.AutoSize = false;
            this.VarFileNameEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.VarFileNameEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.VarFileNameEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.VarFileNameEdit.EditValue = "";
            this.VarFileNameEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.VarFileNameEdit.ForeColor = System.Drawing.Color.Black;
            this.VarFileNameEdit.Location = new System.Drawing.Point(40, 224);
            this.VarFileNameEdit.MainColor = System.Drawing.Color.Black;
            this.VarFileNameEdit.Name = "VarFileNameEdit";
            this.VarFileNameEdit.ReadOnly = true;
            this.VarFileNameEdit.SelectionLength = 0;
            this.VarFileNameEdit.SelectionStart = 0;
            this.VarFileNameEdit.Size = new System.Drawing.Size(440, 19);
            this.VarFileNameEdit.TabIndex = 16;
            this.VarFileNameEdit.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.VarFileNameEdit_Properties_ButtonPressed);
            // 
            // lblFolder
            // 
            this.lblFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFolder.Location = new System.Drawing.Point(40, 40);
            this.lblFolder.Name = "lblFolder";
            this.lblFolder.Size = new System.Drawing.Size(352, 16);
            this.lblFolder.TabIndex = 1;
            this.lblFolder.Text = "#Выберите каталог, где размещается файл:";
            // 
            // LBLtop
            // 
            this.LBLtop.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LBLtop.Location = new System.Drawing.Point(24, 16);
            this.LBLtop.Name = "LBLtop";
            this.LBLtop.Size = new System.Drawing.Size(448, 16);
            this.LBLtop.TabIndex = 1;
            this.LBLtop.Text = "#Формирование каталога";
            // 
            // LBLbottom
            // 
            this.LBLbottom.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LBLbottom.Location = new System.Drawing.Point(24, 184);
            this.LBLbottom.Name = "LBLbottom";
            this.LBLbottom.Size = new System.Drawing.Size(456, 16);
            this.LBLbottom.TabIndex = 1;
            this.LBLbottom.Text = "#Формирование имени файла";
            // 
            // LBLtop1
            // 
            this.LBLtop1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LBLtop1.Location = new System.Drawing.Point(24, 16);
            this.LBLtop1.Name = "LBLtop1";
            this.LBLtop1.Size = new System.Drawing.Size(456, 16);
            this.LBLtop1.TabIndex = 1;
            this.LBLtop1.Text = "#Статически прикрепляемый файл";
            // 
            // FileAttachForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(510, 325+65); this.Name = "FileAttachForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Radio item indices 0 to 3 match the cases in FolderTypeGroup_SelectedIndexChanged, and
        /// UpdateSelection casts PathNameType straight to this index, so the item order must not
        /// change.
        /// </summary>
        private void SetLanguage()
        {
            LblBrowse.Text = Lang.Get(m_LangPref + "file", "Файл:");
            BtnBrowse.Text = Lang.Get(m_LangPref + "browse", "Обзор");
            LblBrowse2.Text = Lang.Get(m_LangPref + "selectfile", "Выберите файл из списка уже присоединенных к сценарию файлов или нажмите кнопку обзор.");

            FolderTypeGroup.Items[0].Description = Lang.Get(m_LangPref + "foldertype.local", "Локальная категория");
            FolderTypeGroup.Items[1].Description = Lang.Get(m_LangPref + "foldertype.global", "Глобальная категория");
            FolderTypeGroup.Items[2].Description = Lang.Get(m_LangPref + "foldertype.absolute", "Абсолютный путь");
            FolderTypeGroup.Items[3].Description = Lang.Get(m_LangPref + "foldertype.infile", "Путь содержится в имени");

            
            lblVariable.Text = Lang.Get(m_LangPref + "variable", "Переменная, содержащая имя файла:");
            lblFolder.Text = Lang.Get(m_LangPref + "folder", "Выберите каталог, где размещается файл:");
            LBLtop.Text = Lang.Get(m_LangPref + "formfolder", "Формирование каталога");
            LBLbottom.Text = Lang.Get(m_LangPref + "formfile", "Формирование имени файла");
            LBLtop1.Text = Lang.Get(m_LangPref + "staticfile", "Статически прикрепляемый файл");
            
        }
    

        #endregion

        #region Методы: вызываемые при действиях пользователя или приложения
        /// <summary>
        /// In tab 1 the three folder editors follow the radio choice, so at most one is visible;
        /// index 3 shows none.
        /// </summary>
        protected override void Tab_TabChange(object sender, System.EventArgs e)
        {
            switch(Tab.ActiveTabIndex)
            {
                case 0:
                    LBLtop1.Visible = true;
                    LblBrowse.Visible = true;
                    LblBrowse2.Visible = true;
                    FileNameCombo.Visible = true;
                    BtnBrowse.Visible = true;

                    LBLtop.Visible = false;
                    LBLbottom.Visible = false;
                    lblFolder.Visible = false;
                    lblVariable.Visible = false;
                    FolderTypeGroup.Visible = false;
                    VarFileNameEdit.Visible = false;
                    LocalCatEdit.Visible = false;
                    GlobalCatEdit.Visible = false;
                    AbsolutePathEdit.Visible = false;
                    break;
                case 1:
                    LBLtop.Visible = true;
                    LBLbottom.Visible = true;
                    lblFolder.Visible = true;
                    lblVariable.Visible = true;
                    FolderTypeGroup.Visible = true;
                    VarFileNameEdit.Visible = true;
                    LocalCatEdit.Visible = FolderTypeGroup.SelectedIndex == 0;
                    GlobalCatEdit.Visible = FolderTypeGroup.SelectedIndex == 1;
                    AbsolutePathEdit.Visible = FolderTypeGroup.SelectedIndex == 2;

                    LBLtop1.Visible = false;
                    LblBrowse.Visible = false;
                    LblBrowse2.Visible = false;
                    FileNameCombo.Visible = false;
                    BtnBrowse.Visible = false;

                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Copies the chosen file into &lt;script folder&gt;\_StaticAttach, creating the folder if
        /// needed and overwriting a file with the same name. It then adds the bare name to the
        /// combo only if it is absent and selects it. Any failure, including a null ScriptH or
        /// m_AttachedFile, is logged with the paths rather than raised.
        /// </summary>
        private void BrowseBtn_Click(object sender, System.EventArgs e)
        {
            string filepath = "";
            try
            {
                OpenFileDialog w = new OpenFileDialog();
                w.Title = lanvaria.Objects.Lang.Get(m_LangPref + "ofdheader", "Выберите файл");
                w.ReadOnlyChecked = true;
                w.Multiselect = false;

                string allfiles = lanvaria.Objects.Lang.Get(m_LangPref + "allfiles", "Все Файлы");

                w.Filter = allfiles + " (*.*)|*.*";

                if (w.ShowDialog(this) == DialogResult.OK)
                {
                    filepath = w.FileName;


                    string filename = Path.GetFileName(filepath);
                    // For a script whose LocalAddress is ...\Menu\menu.xml this gives ...\Menu, so
                    // the copy lands in ...\Menu\_StaticAttach.
                    string scriptdir = Path.GetDirectoryName(ScriptH.LocalAddress);

                    if (!Directory.Exists(scriptdir + "\\_StaticAttach"))
                    {
                        Directory.CreateDirectory(scriptdir + "\\_StaticAttach");
                    }
                    File.Copy(filepath, scriptdir + "\\_StaticAttach\\" + filename, true);

                    m_AttachedFile.SelfOwnedFileName = filename;

                    if (!FileNameCombo.Properties.Items.Contains(filename))
                    {
                        FileNameCombo.Properties.Items.Add(filename);
                    }
                    FileNameCombo.SelectedIndex = FileNameCombo.Properties.Items.IndexOf(filename);
                }

            }
            catch (Exception ex)
            {
                ClientStatic.Log(
                    "FileAttachForm BrowseBtn_Click,\n" +
                    "filepath = " + filepath+ "\n" +
                    "scriptpath = " + ScriptH.LocalAddress + "\n",
                    ex);
            }
        }
        /// <summary>
        /// Keeps SelfOwnedFileName equal to the selected combo text; index -1 clears it to "". It
        /// does nothing while no file is assigned.
        /// </summary>
        private void beFileName_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_AttachedFile != null)
            {
                if (FileNameCombo.SelectedIndex >= 0)
                {
                    m_AttachedFile.SelfOwnedFileName = (string)FileNameCombo.Properties.Items[FileNameCombo.SelectedIndex];
                }
                else
                {
                    m_AttachedFile.SelfOwnedFileName = "";
                }
            }
        }
        /// <summary>
        /// Each case shows the matching editor and blanks its text. Unless notchange is set, it
        /// also switches PathNameType and clears FilePath, because a path from another folder kind
        /// no longer applies.
        /// </summary>
        private void FolderTypeGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (FolderTypeGroup.SelectedIndex)
            {
                case 0:
                    ShowEditors(true, false, false);
                    LocalCatEdit.Text = "";
                    if (m_AttachedFile != null && !notchange)
                    {
                        m_AttachedFile.PathNameType = EPathNameType.IsLocalCfg;
                        m_AttachedFile.FilePath = "";
                    }
                    break;
                case 1:
                    ShowEditors(false, true, false);
                    GlobalCatEdit.Text = "";
                    if (m_AttachedFile != null && !notchange)
                    {
                        m_AttachedFile.PathNameType = EPathNameType.IsGlobalCfg;
                        m_AttachedFile.FilePath = "";
                    }
                    break;
                case 2:
                    ShowEditors(false, false, true);
                    AbsolutePathEdit.Text = "";
                    if (m_AttachedFile != null && !notchange)
                    {
                        m_AttachedFile.PathNameType = EPathNameType.IsAbsolute;
                        m_AttachedFile.FilePath = "";
                    }
                    break;
                case 3:
                    ShowEditors(false, false, false);
                    if (m_AttachedFile != null && !notchange)
                    {
                        m_AttachedFile.PathNameType = EPathNameType.IsFileName;
                        m_AttachedFile.FilePath = "";
                    }
                    break;
                // Any other index, such as -1, is forced to 3. That assignment can re-enter this
                // handler as case 3, and this branch writes to the file even when notchange is
                // set.
                default:
                    ShowEditors(false, false, false);
                    if (m_AttachedFile != null)
                    {
                        m_AttachedFile.PathNameType = EPathNameType.IsFileName;
                        m_AttachedFile.FilePath = "";
                    }
                    FolderTypeGroup.SelectedIndex = 3;
                    break;
            }
        }
        /// <summary>
        /// обновить видимость редакторов
        /// </summary>
        private void ShowEditors(bool local, bool global, bool absolute)
        {
            LocalCatEdit.Visible = local;
            GlobalCatEdit.Visible = global;
            AbsolutePathEdit.Visible = absolute;
            LocalCatEdit.BringToFront();
            GlobalCatEdit.BringToFront();
            AbsolutePathEdit.BringToFront();
        }
        #endregion

        #region Методы: вызываемые другими сущностями программы
        /// <summary>
        /// Clears every editor and rebuilds all three lists. The file list comes from the local
        /// _StaticAttach folder on disk. The category lists come from Files_ShowDirectory under the
        /// project IVR path, keeping only the last part of each directory name.
        /// </summary>
        private void FillCategoryAndFileComboboxes()
        {
            // Resetting the selection to -1 can clear SelfOwnedFileName through
            // beFileName_SelectedIndexChanged, which is why UpdateSelection saves that name before
            // this call and restores it afterwards.
            FileNameCombo.SelectedIndex = -1;
            FileNameCombo.SelectedText = "";
            LocalCatEdit.Text = "";
            GlobalCatEdit.Text = "";
            AbsolutePathEdit.Text = "";
            VarFileNameEdit.Text = "";

            string path = Path.GetDirectoryName(ScriptH.LocalAddress);
            
            //Файлы, прикрепленные к сценарию
            path += "\\_StaticAttach";
            FileNameCombo.Properties.Items.Clear();
            if (Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path, "*.*");
                foreach (string file in files)
                {
                    string filename = Path.GetFileName(file);
                    FileNameCombo.Properties.Items.Add(filename);
                }
            }


            //категории
            {
                // For ...\Menu\menu.xml this gives "Menu", so the local categories are read from
                // <IVR path>\Menu\_LocalCategory.
                string localsc = Path.GetFileName(Path.GetDirectoryName(ScriptH.LocalAddress));
                path = StaticFunctions.GetProjectIvrPath() + "\\" + localsc + "\\_LocalCategory";
                LocalCatEdit.Properties.Items.Clear();
                // When the result is null or has no Directories, the list stays empty and the user
                // can only type a name.
                CDirInfo dirinfo = ClientStatic.CP.Files_ShowDirectory(path, true, false, true, "");
                if (dirinfo != null && dirinfo.Directories != null)
                {
                    for (int i = 0; i < dirinfo.Directories.Length; i++)
                    {
                        string dir = Path.GetFileName(dirinfo.Directories[i]);
                        LocalCatEdit.Properties.Items.Add(dir);
                    }
                }

                path = StaticFunctions.GetProjectIvrPath() + "\\_GlobalCategory";
                GlobalCatEdit.Properties.Items.Clear();
                dirinfo = ClientStatic.CP.Files_ShowDirectory(path, true, false, true, "");
                if (dirinfo != null && dirinfo.Directories != null)
                {
                    for (int i = 0; i < dirinfo.Directories.Length; i++)
                    {
                        string dir = Path.GetFileName(dirinfo.Directories[i]);
                        GlobalCatEdit.Properties.Items.Add(dir);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes m_AttachedFile into the controls. With no file it shows tab 0 with empty fields
        /// and "path in name" selected. Otherwise it refills the lists and opens the tab chosen by
        /// AddressType; any other AddressType leaves the tab unchanged. Exceptions are logged and
        /// not raised.
        /// </summary>
        private void UpdateSelection()
        {


            try
            {
                if (m_AttachedFile == null)
                {
                    Tab.ActiveTabIndex = 0;

                    FileNameCombo.SelectedIndex = -1;
                    FileNameCombo.SelectedText = "";
                    LocalCatEdit.Text = "";
                    GlobalCatEdit.Text = "";
                    AbsolutePathEdit.Text = "";
                    VarFileNameEdit.Text = "";
                    FolderTypeGroup.SelectedIndex = 3;
                }
                else
                {
                    string savedSelfOwnedName = m_AttachedFile.SelfOwnedFileName;
                    FillCategoryAndFileComboboxes();
                    m_AttachedFile.SelfOwnedFileName = savedSelfOwnedName;

                    switch (m_AttachedFile.AddressType)
                    {
                        case EFileAddressType.IsSelfOwned:
                            Tab.ActiveTabIndex = 0;
                            // IndexOf returns -1 when the saved name is no longer in
                            // _StaticAttach, so nothing is selected.
                            FileNameCombo.SelectedIndex = FileNameCombo.Properties.Items.IndexOf(m_AttachedFile.SelfOwnedFileName);

                            FolderTypeGroup.SelectedIndex = 3;
                            break;
                        case EFileAddressType.IsLinked:
                            Tab.ActiveTabIndex = 1;
                            // This relies on the PathNameType values matching the radio item order
                            // 0 to 3.
                            FolderTypeGroup.SelectedIndex = (int)m_AttachedFile.PathNameType;
                            // Called directly so editor visibility is refreshed whether or not the
                            // index assignment raised the event; notchange keeps it from clearing
                            // FilePath.
                            FolderTypeGroup_SelectedIndexChanged(FolderTypeGroup, new EventArgs());
                            switch (m_AttachedFile.PathNameType)
                            {
                                case EPathNameType.IsLocalCfg:
                                    LocalCatEdit.Text = m_AttachedFile.FilePath;
                                    break;
                                case EPathNameType.IsGlobalCfg:
                                    GlobalCatEdit.Text = m_AttachedFile.FilePath;
                                    break;
                                case EPathNameType.IsAbsolute:
                                    AbsolutePathEdit.Text = m_AttachedFile.FilePath;
                                    break;
                                case EPathNameType.IsFileName:
                                    break;
                            }
                            // Shows the variable's ToString text, or an empty field when no
                            // variable is set.
                            VarFileNameEdit.Text = (m_AttachedFile.FileNameVariable != null)? m_AttachedFile.FileNameVariable.ToString() : "";
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ClientStatic.Log("FileAttachForm UpdateSelection", ex);
            }
        }

        /// <summary>
        /// Opens a folder browser starting at LanvariaApp.Root and stores the chosen folder without
        /// a trailing backslash; a drive root such as "D:\" becomes "D:".
        /// </summary>
        private void AbsolutePathEdit_Properties_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.SelectedPath = lanvaria.Objects.LanvariaApp.Root;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string path = dlg.SelectedPath;
                if (path.EndsWith("\\"))
                {
                    path = path.Substring(0, path.Length - 1);
                }
                AbsolutePathEdit.Text = path;
                m_AttachedFile.FilePath = path;
            }
        }

        /// <summary>
        /// The Visible check stops text resets, such as the blanking in
        /// FillCategoryAndFileComboboxes, from overwriting FilePath while another folder kind is
        /// active. A trailing backslash is trimmed, so "Prompts\" is stored as "Prompts".
        /// </summary>
        private void LocalCatEdit_Properties_EditValueChanged(object sender, EventArgs e)
        {
            if(LocalCatEdit.Visible)
            {
                string path = LocalCatEdit.Text;

                if (path.EndsWith("\\"))
                {
                    path = path.Substring(0, path.Length - 1);
                }

                m_AttachedFile.FilePath = path;
            }
        }

        /// <summary>
        /// Same rule as the local category handler: FilePath is written only while this editor is
        /// visible, with one trailing backslash trimmed.
        /// </summary>
        private void GlobalCatEdit_Properties_EditValueChanged(object sender, EventArgs e)
        {
            if (GlobalCatEdit.Visible)
            {
                string path = GlobalCatEdit.Text;

                if (path.EndsWith("\\"))
                {
                    path = path.Substring(0, path.Length - 1);
                }

                m_AttachedFile.FilePath = path;

            }
        }

        /// <summary>
        /// Also handles text typed by hand, not only a folder picked with the button, using the
        /// same visibility guard and backslash trim.
        /// </summary>
        private void AbsolutePathEdit_Properties_EditValueChanged(object sender, EventArgs e)
        {
            if (AbsolutePathEdit.Visible)
            {
                string path = AbsolutePathEdit.Text;

                if (path.EndsWith("\\"))
                {
                    path = path.Substring(0, path.Length - 1);
                }

                m_AttachedFile.FilePath = path;
            }

        }

        /// <summary>
        /// Preloads ArgForm with a variable-type argument that holds the current variable,
        /// restricts it to variables of EVarType.notService, and shows it modally. The result is
        /// stored only when a choice was made and it is still a variable. VarFileNameEdit is
        /// read-only, so this is the only way to set the name variable.
        /// </summary>
        private void VarFileNameEdit_Properties_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)
        {
            CArgument arg = new CArgument();
            arg.ArgType = EArgumentType.IsVariable;
            arg.Variable = m_AttachedFile.FileNameVariable;

            ArgForm.Caption = Lang.Get(m_LangPref + "variablechoice", "Выбор переменной");
            ArgForm.allowarg = EArgumentType.IsVariable;
            ArgForm.allowvar = EVarType.notService;
            ArgForm.ScriptH = ScriptH;
            ArgForm.SelectedArgument = arg;
            
            ArgForm.PrepareShowing();

            ArgForm.ShowDialog(this);

            if (ArgForm.IsSelected)
            {
                try
                {

                    arg = ArgForm.SelectedArgument;

                    if (arg.ArgType == EArgumentType.IsVariable)
                    {
                        VarFileNameEdit.Text = arg.Variable.ToString();
                        m_AttachedFile.FileNameVariable = arg.Variable;
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("FileAttachForm VarFileNameEdit_Properties_ButtonPressed", ex);
                }
            }
        }

        #endregion
    }
}
