/*
 * A dialog edits a CRecordedFile that says where a recording is saved: the folder is either an
 * absolute path or part of the name, and the file name is fixed, generated, or taken from a script
 * variable. Assigning SelectedRecFile stores the object returned by GetAnotherExample, then
 * UpdateSelection loads its fields into the radio groups and editors while notchange is set. That
 * way the change handlers only switch editor visibility instead of resetting the file. Later user
 * edits are written straight into that stored object, which the caller reads back through
 * SelectedRecFile. ScriptH and ArgForm must be assigned by the caller before a file is loaded or
 * the variable button is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Service;
using lanvaria.Service.Recording;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Objects;
using lanvaria.UI;

namespace galriTra.Management.ScriptRedactors.Common
{
	/// <summary>
	/// Модуль предназначен для выбора файла для сохранения
	/// </summary >
	public class FileSaveForm : galriTra.Controls.PropertyForm
	{
		private galriTra.Controls.lanvariaButtonEdit2 AbsolutePathEdit;
		private galriTra.Controls.ORadioGroup FolderTypeGroup;
		private galriTra.Controls.lanvariaButtonEdit2 VarFileNameEdit;
		private galriTra.Controls.lanvariaLabel lblVariable;
		private galriTra.Controls.lanvariaLabel LBLtop;
		private galriTra.Controls.lanvariaLabel LBLbottom;
		/// <summary>
		/// Assigned from outside; the variable picker button configures and shows it as a modal
		/// dialog.
		/// </summary>
		public galriTra.Controls.ArgumentForm ArgForm;
		/// <summary>
		/// Its LocalAddress is read when a non-null file is loaded, and it is handed to ArgForm so
		/// the variable list belongs to this script.
		/// </summary>
		public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH;
		/// <summary >
		/// Указатель на ссылку к файлу
		/// </summary >
		private lanvaria.Service.ScriptLogicSpace.CRecordedFile m_RecFile;
		/// <summary >
		/// Указатель на ссылку к файлу
		/// </summary >
		public lanvaria.Service.ScriptLogicSpace.CRecordedFile SelectedRecFile
		{
			get { return m_RecFile; }
			set
			{
				m_RecFile = value;
				if (value != null)
				{
					// The form keeps the object returned by GetAnotherExample rather than the one
					// passed in, so all edits below go to that returned object.
					m_RecFile = value.GetAnotherExample() as lanvaria.Service.ScriptLogicSpace.CRecordedFile;
				}
				// While notchange is true the type handlers leave m_RecFile alone; without it,
				// loading would overwrite FilePath, FileNameConst and FileNameArg with empty
				// values.
				notchange = true;
				UpdateSelection();
				notchange = false;
			}
		}
		private galriTra.Controls.lanvariaTextEdit2 FixNameEdit;
		private galriTra.Controls.ORadioGroup NameTypeGroup;
		private galriTra.Controls.lanvariaLabel lblFolder;
		private galriTra.Controls.lanvariaLabel GenNameLabel;
		protected galriTra.Controls.EColorGroup m_ColorGroup;
		/// <summary>
		/// Raised only around UpdateSelection in the SelectedRecFile setter.
		/// </summary>
		private bool notchange;
		/// <summary>
		/// Языковой префикс
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.filesave.";
		/// <summary >
		/// Конструктор
		/// </summary >
		public FileSaveForm(galriTra.Controls.EColorGroup cg)
			: base()
		{
			InitializeComponent();
			SetLanguage();
			Tab.Caption = Lang.Get(m_LangPref + "header", "Выбор файла для сохранения");
			string tabname = Lang.Get(m_LangPref + "tabformname", "Сформировать имя");
			Tab.AddTab(tabname);
			//Colors
			m_ColorGroup = cg;
			// Every palette array is indexed by the color group enum cast to int, so cg must be a
			// valid index into each array.
			Tab.BackColor = ClientColors.c_MainColor[(int)(m_ColorGroup)];
			BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)(m_ColorGroup)];
			BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)(m_ColorGroup)];
			BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)(m_ColorGroup)];
			BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)(m_ColorGroup)];
			BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)(m_ColorGroup)];
			BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)(m_ColorGroup)];
			BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)(m_ColorGroup)];
			BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)(m_ColorGroup)];
			AbsolutePathEdit.ColorGroup = m_ColorGroup;
			AbsolutePathEdit.UseColorGroup = true;
			VarFileNameEdit.ColorGroup = m_ColorGroup;
			VarFileNameEdit.UseColorGroup = true;
			FixNameEdit.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)(m_ColorGroup)];
			UpdateSizes();
		}

		/// <summary>
		/// Методы, генерированые Windows Form Desiginer
		/// </summary>
		#region Windows Form Desiginer generated code
		/// <summary>
		/// Сделать ресурсы недоступными
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Контейнер компонентов
		/// </summary>
		private System.ComponentModel.Container components = null;
		private void InitializeComponent()
		{
			this.AbsolutePathEdit = new galriTra.Controls.lanvariaButtonEdit2();
			this.FolderTypeGroup = new galriTra.Controls.ORadioGroup();
			this.lblVariable = new galriTra.Controls.lanvariaLabel();
			this.VarFileNameEdit = new galriTra.Controls.lanvariaButtonEdit2();
			this.LBLtop = new galriTra.Controls.lanvariaLabel();
			this.LBLbottom = new galriTra.Controls.lanvariaLabel();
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
			this.MainPanel.Controls.Add(this.AbsolutePathEdit);
			this.MainPanel.Controls.Add(this.NameTypeGroup);
			this.MainPanel.Controls.Add(this.FolderTypeGroup);
			this.MainPanel.Controls.Add(this.lblVariable);
			this.MainPanel.Controls.Add(this.lblFolder);
			this.MainPanel.Controls.Add(this.LBLtop);
			this.MainPanel.Controls.Add(this.LBLbottom);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(498, 272);
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(502, 382);
			// 
			// AbsolutePathEdit
			// 
			this.AbsolutePathEdit.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			this.AbsolutePathEdit.AutoSize = false;
			this.AbsolutePathEdit.BorderColor = Color.FromArgb(120, 133, 144);
			this.AbsolutePathEdit.EditValue = "123";
			this.AbsolutePathEdit.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.AbsolutePathEdit.ForeColor = Color.Black;
			this.AbsolutePathEdit.Location = new Point(224, 40);
			this.AbsolutePathEdit.MainColor = Color.Black;
			this.AbsolutePathEdit.Name = "AbsolutePathEdit";
			this.AbsolutePathEdit.SelectionLength = 0;
			this.AbsolutePathEdit.SelectionStart = 0;
			this.AbsolutePathEdit.Size = new Size(248, 19);
			this.AbsolutePathEdit.TabIndex = 19;
			this.AbsolutePathEdit.Text = "123";
			this.AbsolutePathEdit.EditValueChanged += new EventHandler(this.AbsolutePathEdit_EditValueChanged);
			this.AbsolutePathEdit.ButtonPressed += new Controls.ButtonPressedEventHandler(this.AbsolutePathEdit_Properties_ButtonPressed);
			// 
			// FolderTypeGroup
			// 
			this.FolderTypeGroup.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			this.FolderTypeGroup.EditValue = 3;
			this.FolderTypeGroup.Location = new Point(40, 32);
			this.FolderTypeGroup.Name = "FolderTypeGroup";
			Controls.ORadioGroup.CRadioGrupItemCollection FolderTypeGroup_Items = this.FolderTypeGroup.Items;
			Controls.ORadioGroup.CRadioGroupItem[] items = new Controls.ORadioGroup.CRadioGroupItem[] { new Controls.ORadioGroup.CRadioGroupItem(2, "#Абсолютный путь"), new Controls.ORadioGroup.CRadioGroupItem(3, "#Путь содержится в имени") };
			FolderTypeGroup_Items.AddRange(items);
			this.FolderTypeGroup.Size = new Size(424, 64);
			this.FolderTypeGroup.TabIndex = 18;
			this.FolderTypeGroup.SelectedIndexChanged += new EventHandler(this.FolderTypeGroup_SelectedIndexChanged);
			// 
			// lblVariable
			// 
			this.lblVariable.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblVariable.Location = new Point(64, 184);
			this.lblVariable.Name = "lblVariable";
			this.lblVariable.Size = new System.Drawing.Size(320, 16);
			this.lblVariable.TabIndex = 17;
			this.lblVariable.Text = "#Переменная, содержащая имя файла:";
			// 
			// VarFileNameEdit
			// 
			this.VarFileNameEdit.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			this.VarFileNameEdit.AutoSize = false;
			this.VarFileNameEdit.BorderColor = Color.FromArgb(120, 133, 144);
			this.VarFileNameEdit.EditValue = "123";
			this.VarFileNameEdit.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.VarFileNameEdit.ForeColor = Color.Black;
			this.VarFileNameEdit.Location = new Point(224, 198);
			this.VarFileNameEdit.MainColor = Color.Black;
			this.VarFileNameEdit.Name = "VarFileNameEdit";
			this.VarFileNameEdit.ReadOnly = true;
			this.VarFileNameEdit.SelectionLength = 0;
			this.VarFileNameEdit.SelectionStart = 0;
			this.VarFileNameEdit.Size = new Size(248, 19);
			this.VarFileNameEdit.TabIndex = 16;
			this.VarFileNameEdit.Text = "123";
			this.VarFileNameEdit.ButtonPressed += new Controls.ButtonPressedEventHandler(this.VarFileNameEdit_Properties_ButtonPressed);
			// 
			// LBLtop
			// 
			this.LBLtop.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.LBLtop.Location = new Point(24, 16);
			this.LBLtop.Name = "LBLtop";
			this.LBLtop.Size = new System.Drawing.Size(456, 24);
			this.LBLtop.TabIndex = 1;
			this.LBLtop.Text = "#Формирование каталога";
			// 
			// LBLbottom
			// 
			this.LBLbottom.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.LBLbottom.Location = new Point(24, 128);
			this.LBLbottom.Name = "LBLbottom";
			this.LBLbottom.Size = new System.Drawing.Size(456, 16);
			this.LBLbottom.TabIndex = 1;
			this.LBLbottom.Text = "#Формирование имени файла";
			// 
			// FixNameEdit
			// 
			this.FixNameEdit.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			this.FixNameEdit.AutoSize = false;
			this.FixNameEdit.BorderColor = Color.FromArgb(120, 133, 144);
			this.FixNameEdit.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.FixNameEdit.EditValue = "123";
			this.FixNameEdit.ForeColor = Color.Black;
			this.FixNameEdit.Location = new Point(224, 150);
			this.FixNameEdit.MainColor = Color.Empty;
			this.FixNameEdit.Name = "FixNameEdit";
			this.FixNameEdit.SelectionLength = 0;
			this.FixNameEdit.SelectionStart = 0;
			this.FixNameEdit.Size = new Size(248, 19);
			this.FixNameEdit.TabIndex = 23;
			this.FixNameEdit.Text = "123";
			this.FixNameEdit.UseColorGroup = false;
			this.FixNameEdit.EditValueChanged += new EventHandler(this.FixNameEdit_EditValueChanged);
			// 
			// NameTypeGroup
			// 
			this.NameTypeGroup.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			this.NameTypeGroup.EditValue = 1;
			this.NameTypeGroup.Location = new Point(40, 144);
			this.NameTypeGroup.Name = "NameTypeGroup";
			Controls.ORadioGroup.CRadioGrupItemCollection NameTypeGroup_Items = this.NameTypeGroup.Items;
			Controls.ORadioGroup.CRadioGroupItem[] itemArray2 = new Controls.ORadioGroup.CRadioGroupItem[] { new Controls.ORadioGroup.CRadioGroupItem(0, "#Фиксированное"),  new Controls.ORadioGroup.CRadioGroupItem(1, "#Генерировать"),  new Controls.ORadioGroup.CRadioGroupItem(2, "#Из переменной") };
			NameTypeGroup_Items.AddRange(itemArray2);
			this.NameTypeGroup.Size = new Size(432, 80);
			this.NameTypeGroup.TabIndex = 22;
			this.NameTypeGroup.SelectedIndexChanged += new EventHandler(this.NameTypeGroup_SelectedIndexChanged);
			// 
			// lblFolder
			// 
			this.lblFolder.BackColor = Color.White;
			this.lblFolder.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblFolder.Location = new Point(64, 48);
			this.lblFolder.Name = "lblFolder";
			this.lblFolder.Size = new Size(248, 16);
			this.lblFolder.TabIndex = 1;
			this.lblFolder.Text = "#Выберите каталог, где размещается файл:";
			// 
			// GenNameLabel
			// 
			this.GenNameLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			this.GenNameLabel.AutoSize = true;
			this.GenNameLabel.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.GenNameLabel.Location = new Point(152, 177);
			this.GenNameLabel.Name = "GenNameLabel";
			this.GenNameLabel.Size = new System.Drawing.Size(0, 16);
			this.GenNameLabel.TabIndex = 24;
			//
			// FileSaveForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(510, 390);
			this.Name = "FileSaveForm";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// Метод установки языка
		/// </summary>
		private void SetLanguage()
		{
			// Item indexes follow the order the items were added in InitializeComponent: index 0
			// holds value 2 and index 1 holds value 3.
			FolderTypeGroup.Items[0].Description = Lang.Get(m_LangPref + "foldertype.absolute", "Абсолютный путь");
			FolderTypeGroup.Items[1].Description = Lang.Get(m_LangPref + "foldertype.infile", "Путь содержится в имени");
			lblVariable.Text = Lang.Get(m_LangPref + "variable", "Переменная, содержащая имя файла:");
			lblFolder.Text = Lang.Get(m_LangPref + "folder", "Выберите каталог, где размещается файл:");
			LBLtop.Text = Lang.Get(m_LangPref + "formfolder", "Формирование каталога");
			LBLbottom.Text = Lang.Get(m_LangPref + "formfile", "Формирование имени файла");
			NameTypeGroup.Items[0].Description = Lang.Get(m_LangPref + "nametype.fixed", "Фиксированное");
			NameTypeGroup.Items[1].Description = Lang.Get(m_LangPref + "nametype.generate", "Генерировать");
			NameTypeGroup.Items[2].Description = Lang.Get(m_LangPref + "nametype.variable", "Из переменной");
		}
		/// <summary>
		/// Событие переключения закладки
		/// </summary>
		protected override void Tab_TabChange(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Метод обновления выделения
		/// </summary>
		private void UpdateSelection()
		{
			try
			{
				if (m_RecFile == null)
				{
					// With no file the form shows defaults: index 1 selects "path in name" and
					// "generate". The handlers cannot write because m_RecFile is null.
					Tab.ActiveTabIndex = 0;
					FolderTypeGroup.SelectedIndex = 1;
					AbsolutePathEdit.Text = "";
					NameTypeGroup.SelectedIndex = 1;
					VarFileNameEdit.Text = "";
					FixNameEdit.Text = "";
				}
				else
				{
					//Тип пути к папке
					FillCategoryAndFileComboboxes();
					// Subtracting 2 turns the path type into a radio index, matching the item
					// values 2 and 3. The handler treats index 0 as Absolute and everything else
					// as InFile.
					FolderTypeGroup.SelectedIndex = (int)m_RecFile.PathNameType - 2;
					// Called directly so that editor visibility follows the loaded type. Because
					// the index 0 branch blanks AbsolutePathEdit, the path text is filled in only
					// after this call.
					FolderTypeGroup_SelectedIndexChanged(FolderTypeGroup, new EventArgs());
					//Содержание папки
					switch (m_RecFile.PathNameType)
					{
						case (lanvaria.Service.ScriptLogicSpace.IVR.EPathNameType.Absolute):
							AbsolutePathEdit.Text = m_RecFile.FilePath;
							break;
						case (lanvaria.Service.ScriptLogicSpace.IVR.EPathNameType.InFile):
							break;
					}
					//Тип имени файла
					NameTypeGroup.SelectedIndex = (int)m_RecFile.FileNameType;
					NameTypeGroup_SelectedIndexChanged(NameTypeGroup, new EventArgs());
					//Содержание имени файла
					switch (m_RecFile.FileNameType)
					{
						case (lanvaria.Service.ScriptLogicSpace.IVR.EFileNameType.Const):
							// Filled in after the handler call, which clears FixNameEdit in the
							// Const case.
							FixNameEdit.Text = m_RecFile.FileNameConst;
							break;
						case (lanvaria.Service.ScriptLogicSpace.IVR.EFileNameType.Arg):
							VarFileNameEdit.Text = m_RecFile.FileNameArg == null ? "" : m_RecFile.FileNameArg.ToString();
							break;
					}
				}
			}
			catch (Exception exc)
			{
				ClientStatic.Log("SoundFilePlayForm UpdateSelection", exc);
			}
		}
		/// <summary>
		/// Событие изменения типа папки
		/// </summary>
		private void FolderTypeGroup_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0 shows the absolute path editor; index 1 and any other value, such as -1,
			// fall back to the path-in-name mode.
			switch (FolderTypeGroup.SelectedIndex)
			{
				case (0):
					ShowEditors(true);
					AbsolutePathEdit.Text = "";
					if (m_RecFile != null && notchange == false)
					{
						m_RecFile.PathNameType = lanvaria.Service.ScriptLogicSpace.IVR.EPathNameType.Absolute;
						// A user switch of folder type always discards the stored path, so an old
						// absolute path never survives a change of mode.
						m_RecFile.FilePath = "";
					}
					break;
				case (1):
				default:
					ShowEditors(false);
					if (m_RecFile != null && notchange == false)
					{
						m_RecFile.PathNameType = lanvaria.Service.ScriptLogicSpace.IVR.EPathNameType.InFile;
						m_RecFile.FilePath = "";
					}
					break;
			}
		}
		/// <summary>
		/// Подготовка редакторов
		/// </summary>
		private void ShowEditors(bool absolute)
		{
			// Only the absolute path editor depends on the folder mode; no editor is shown for the
			// path-in-name choice.
			AbsolutePathEdit.Visible = absolute;
			AbsolutePathEdit.BringToFront();
		}
		/// <summary>
		/// Очистка редакторов
		/// </summary>
		private void FillCategoryAndFileComboboxes()
		{
			AbsolutePathEdit.Text = "";
			VarFileNameEdit.Text = "";
			FixNameEdit.Text = "";
			// GetDirectoryName followed by GetFileName gives the name of the folder that holds the
			// script; for example ...\Scripts\Main\a.xml gives Main. A null ScriptH throws here,
			// and UpdateSelection catches and logs the exception, skipping the remaining fields.
			string sname = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(ScriptH.LocalAddress));
			string spath = StaticFunctions.GetProjectIvrPath() + "\\" + sname + "\\" + "_LocalCategory";
		}
		/// <summary>
		/// Событие нажатия кнопки выбора папки для абсолютного пути
		/// </summary>
		private void AbsolutePathEdit_Properties_ButtonPressed(object sender, Controls.ButtonPressedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog folderDlg = new FolderBrowserDialog();
			// The folder dialog opens at the application root.
			folderDlg.SelectedPath = LanvariaApp.Root;
			if (folderDlg.ShowDialog() == DialogResult.OK)
			{
				string s = folderDlg.SelectedPath;
				// A trailing backslash is stripped, so "C:\" becomes "C:".
				if (s.EndsWith("\\")) s = s.Substring(0, s.Length - 1);
				AbsolutePathEdit.Text = s;
				// The selected folder is written to the file straight away when a file is set.
				if (m_RecFile != null) m_RecFile.FilePath = s;
			}
		}
		private void AbsolutePathEdit_EditValueChanged(object sender, EventArgs e)
		{
			// Writes only while the editor is visible, so text changes made while it is hidden in
			// path-in-name mode never reach FilePath.
			if (AbsolutePathEdit.Visible == true && m_RecFile != null)
			{
				string s=AbsolutePathEdit.Text;
				// The same trailing-backslash trim as the folder dialog, applied to typed text.
				if (s.EndsWith("\\")) s = s.Substring(0, s.Length - 1);
				m_RecFile.FilePath = s;
			}
		}
		/// <summary>
		/// Выбор переменной для содержания папки
		/// </summary>
		private void VarFileNameEdit_Properties_ButtonPressed(object sender, Controls.ButtonPressedEventArgs e)
		{
			// Формируем аргумент для работы
			lanvaria.Service.ScriptLogicSpace.CArgument A = lanvaria.Service.ScriptLogicSpace.CArgument.GetAnotherExample(m_RecFile == null ? null : m_RecFile.FileNameArg);
			// Отображаем форму
			ArgForm.Caption = Lang.Get(m_LangPref + "variablechoice","Выбор переменной");
			// Only variables are accepted, and only of the string or numeric type.
			ArgForm.allowarg = lanvaria.Service.ScriptLogicSpace.EArgumentType.Var;
			ArgForm.allowvar = lanvaria.Service.ScriptLogicSpace.EVarType.String | lanvaria.Service.ScriptLogicSpace.EVarType.Numeric;
			ArgForm.ScriptH = ScriptH;
			ArgForm.SelectedArgument = A;
			ArgForm.PrepareShowing();
			ArgForm.ShowDialog(this);
			// If the dialog is cancelled, neither the file nor the editor text changes.
			if (ArgForm.IsSelected)
			{
				try
				{	
					// Выбираем переменную и анализируем её тип
					A = ArgForm.SelectedArgument;
					if (m_RecFile != null) m_RecFile.FileNameArg = A;
					VarFileNameEdit.Text = A.ToString();
				}
				catch (Exception exc)
				{
					ClientStatic.Log("SoundFileRecForm VarNameEdit_Properties_ButtonPressed", exc);
				}
			}
		}
		/// <summary>
		/// Событие изменения фиксированного имени файла
		/// </summary>
		private void FixNameEdit_EditValueChanged(object sender, EventArgs e)
		{
			// Same visibility guard as the path editor, so text changes while the fixed name is
			// hidden do not touch FileNameConst.
			if (FixNameEdit.Visible == true && m_RecFile != null)
			{
				m_RecFile.FileNameConst = FixNameEdit.Text;
			}
		}
		/// <summary>
		/// Событие установки переключателя типа имени файла
		/// </summary>
		private void NameTypeGroup_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (NameTypeGroup.SelectedIndex)
			{
				case (0):
					ShowEditors2(true, false, false);
					FixNameEdit.Text = "";
					if (m_RecFile != null && notchange == false)
					{
						m_RecFile.FileNameType = lanvaria.Service.ScriptLogicSpace.IVR.EFileNameType.Const;
						m_RecFile.FileNameConst = "";

					}
					break;
				case(2):
					ShowEditors2(false, false, true);
					if (m_RecFile != null && notchange == false)
					{
						m_RecFile.FileNameType = lanvaria.Service.ScriptLogicSpace.IVR.EFileNameType.Arg;
						// Switching to variable mode drops the old argument but leaves
						// VarFileNameEdit's text as it was.
						m_RecFile.FileNameArg = null;
					}
					break;
				case(1):
				default:
					ShowEditors2(false, true, false);
					// A sample generated name is shown for preview only. Substring drops its last
					// four characters, so a 12-character result shows its first 8, and the result
					// must be at least four characters long.
					var s = RecordManager.GenFileName_Rec("cnt");
					GenNameLabel.Text = string.Format("{0}", s.Substring(0,s.Length-4));
					// Places the label so that its right edge sits 10 pixels past the right edge
					// of the path editor.
					GenNameLabel.Left = AbsolutePathEdit.Right - GenNameLabel.Width + 10;
					if (m_RecFile != null && notchange == false)
					{
						m_RecFile.FileNameType = lanvaria.Service.ScriptLogicSpace.IVR.EFileNameType.Generate;
						// Generate mode clears both the constant name and the argument, so neither
						// alternative source remains stored.
						m_RecFile.FileNameConst = "";
						m_RecFile.FileNameArg = null;
					}
					break;
			}
		}
		/// <summary>
		/// Подготовка редакторов
		/// </summary>
		private void ShowEditors2(bool FixName, bool GenName, bool VarName)
		{
			// Every caller passes exactly one true flag, so only one name editor is visible at a
			// time.
			FixNameEdit.Visible = FixName;
			GenNameLabel.Visible = GenName;
			VarFileNameEdit.Visible = VarName;
		}
  	}
}
