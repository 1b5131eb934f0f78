/*
 * A two-tab dialog that picks the file a script step uses. Tab 0 lists files already in the
 * script's local subdirectory that match the allowed patterns, and Browse copies a chosen file
 * into that subdirectory. Tab 1 builds the path from a folder argument and a file-name argument,
 * either typed as string constants or chosen through the shared ArgForm dialog. Set ScriptH,
 * SubDirectory, AllowedExtensions, FileDescription and ArgForm before assigning
 * SelectedAttachedFile, because its setter calls UpdateSelection, which reads the script directory
 * and the pattern list. The getter then stamps the address type from whichever tab is active.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using lanvaria.Service.ScriptLogicSpace;
using EArgumentType = lanvaria.Service.ScriptLogicSpace.EArgumentType;
using lanvaria.Service.ScriptLogicSpace.IVR;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors.IVR
{
	public class FileAttachForm2 :PropertyForm
	{
		#region Элементы формы
		private lanvariaLabel LblBrowse;
		private lanvariaButton BtnBrowse;
		private lanvariaComboBox2 FileNameCombo;
		private lanvariaButtonEdit2 VarFileNameEdit;
		private lanvariaLabel lblFileArg;
		private lanvariaLabel LBLtop;
		private lanvariaLabel LBLtop1;
		#endregion
		public galriTra.Controls.ArgumentForm ArgForm;
		/// <summary>
		/// Присоединенные файлы прикрепляются к скрипту
		/// </summary>
		public CScriptHandle ScriptH;
		/// <summary>
		/// Возвращает выбранный файл
		/// </summary>
		public lanvaria.Service.ScriptLogicSpace.CAttachedFile SelectedAttachedFile
		{
			get
			{
				// The address type is decided when the property is read, not while editing. Both
				// argument sets stay on the object, and only the active tab at read time says
				// which one counts. The getter expects a file to have been assigned, since it
				// writes to m_AttachedFile directly.
				if (Tab.ActiveTabIndex==0)
				{
					m_AttachedFile.AddressType=lanvaria.Service.ScriptLogicSpace.IVR.EFileAddressType.AttachedToScript;
				}
				else
				{
					m_AttachedFile.AddressType=lanvaria.Service.ScriptLogicSpace.IVR.EFileAddressType.Folder;
				}
				return m_AttachedFile;
			}
			set
			{
				m_AttachedFile=value;
				
				if (value!=null)
				{
					// The form edits the object returned by GetAnotherExample, not the instance
					// the caller passed in.
					m_AttachedFile=((lanvaria.Service.ScriptLogicSpace.CAttachedFile)value.GetAnotherExample());
				}
				notchange=true;
				// UpdateSelection refills the file list and switches to the tab that matches the
				// file's AddressType.
				UpdateSelection();
				notchange=false;
			}
		}
		/// <summary>
		/// Описание всех файлов, которые можно выбрать
		/// </summary>
		public String FileDescription
		{
			get {return m_FileDescription;}
			set {m_FileDescription=value;}
		}
		/// <summary>
		/// Подкаталог скрипта(<сервер>\<подкаталог скрипта>)
		/// </summary>
		public String SubDirectory
		{
			get {return m_SubDirectory;}
			set {m_SubDirectory=value;}
		}
		/// <summary>
		/// Разрешенные типы фалов
		/// </summary>
		public string AllowedExtensions
		{
			get { return GetFileTypes("; "); }
			// Splits on commas or semicolons and trims each entry, so "*.wav, *.mp3" gives
			// ["*.wav", "*.mp3"]. Each entry is used both as an OpenFileDialog filter pattern and
			// as a Directory.GetFiles search pattern, so entries must be wildcard masks.
			set { m_AllowedExtensions = value.Split(',', ';').Select(ft => ft.Trim()).ToArray(); }
		}
		private string GetFileTypes(string separator) { return String.Join(separator, m_AllowedExtensions); }

		private String m_FileDescription="";
		private String m_SubDirectory="";
		private lanvaria.Service.ScriptLogicSpace.CAttachedFile m_AttachedFile;


		//Элементы
		private lanvariaButtonEdit2 AbsolutePathEdit;
		private lanvariaLabel lblFolderArg;
		private lanvariaLabel LblBrowse2;


		/// <summary>
		/// языковый префикс для этой формы
		/// </summary>
		String m_LangPref="cli.modules.admin.scripts.forms.fileattach.";

		/// <summary>
		/// Stays null until AllowedExtensions is set; Browse and the file-list fill both depend on
		/// it.
		/// </summary>
		string[] m_AllowedExtensions;

		protected galriTra.Controls.EColorGroup m_ColorGroup;

		private System.ComponentModel.Container components;

		private bool notchange;

		/// <summary>
		/// Tab indexes come from the order of the AddTab calls. Index 0 is the attach tab and index
		/// 1 is the path-building tab, and Tab_TabChange, UpdateSelection and the
		/// SelectedAttachedFile getter all rely on that order.
		/// </summary>
		public FileAttachForm2(galriTra.Controls.EColorGroup cg)
		{
			//
			// Required for designer support
			//
			InitializeComponent();
			// Replaces the "#..." placeholder texts set by InitializeComponent with localized
			// strings.
			SetLanguage();
			Tab.Caption=Lang.Get(m_LangPref+"header","Выбор файла");
			
			String FormHead="";
			FormHead=Lang.Get(m_LangPref+"tabattach","Прикрепить");
			Tab.AddTab(FormHead);
			FormHead=Lang.Get(m_LangPref+"tablink","Сформировать имя");
			Tab.AddTab(FormHead);

			m_ColorGroup = cg;
			// The color group enum is cast to an index into each ClientColors table, so each table
			// must have an entry for every group.
			Tab.BackColor=ClientColors.c_MainColor[(int)m_ColorGroup];
			BtnOk.BorderColor=ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnOk.BackColor=ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnOk.BackColor2=ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnOk.BackColor3=ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
			BtnCancel.BorderColor=ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnCancel.BackColor=ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnCancel.BackColor2=ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnCancel.BackColor3=ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			FileNameCombo.MainColor=ClientColors.c_MainColor[(int)m_ColorGroup];
			BtnBrowse.BorderColor=ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnBrowse.BackColor=ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnBrowse.BackColor2=ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnBrowse.BackColor3=ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			AbsolutePathEdit.ColorGroup = m_ColorGroup;
			AbsolutePathEdit.UseColorGroup = true;
			VarFileNameEdit.ColorGroup = m_ColorGroup;
			VarFileNameEdit.UseColorGroup = true;

			UpdateSizes();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			lanvaria.UI.ControlButton controlButton6 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton5 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton4 = new lanvaria.UI.ControlButton();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileAttachForm2));
			this.FileNameCombo = new galriTra.Controls.lanvariaComboBox2();
			this.LblBrowse = new galriTra.Controls.lanvariaLabel();
			this.BtnBrowse = new galriTra.Controls.lanvariaButton();
			this.lblFileArg = new galriTra.Controls.lanvariaLabel();
			this.VarFileNameEdit = new galriTra.Controls.lanvariaButtonEdit2();
			this.LBLtop = new galriTra.Controls.lanvariaLabel();
			this.LBLtop1 = new galriTra.Controls.lanvariaLabel();
			this.LblBrowse2 = new galriTra.Controls.lanvariaLabel();
			this.AbsolutePathEdit = new galriTra.Controls.lanvariaButtonEdit2();
			this.lblFolderArg = new galriTra.Controls.lanvariaLabel();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// Top
			// 
			this.Tab.Size = new System.Drawing.Size(510, 50);
			// 
			// BtnOk
			// 
			this.BtnOk.Location = new System.Drawing.Point(260, 331);
			// 
			// BtnCancel
			// 
			this.BtnCancel.Location = new System.Drawing.Point(372, 331);
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(0, 314);
			this.BVL.Size = new System.Drawing.Size(494, 1);
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.BtnBrowse);
			this.MainPanel.Controls.Add(this.AbsolutePathEdit);
			this.MainPanel.Controls.Add(this.VarFileNameEdit);
			this.MainPanel.Controls.Add(this.FileNameCombo);
			this.MainPanel.Controls.Add(this.lblFolderArg);
			this.MainPanel.Controls.Add(this.lblFileArg);
			this.MainPanel.Controls.Add(this.LblBrowse);
			this.MainPanel.Controls.Add(this.LBLtop);
			this.MainPanel.Controls.Add(this.LBLtop1);
			this.MainPanel.Controls.Add(this.LblBrowse2);
			this.MainPanel.Size = new System.Drawing.Size(506, 280);
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Size = new System.Drawing.Size(510, 390);
			// 
			// FileNameCombo
			// 
			this.FileNameCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.FileNameCombo.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			controlButton6.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton6.ButtonDown")));
			controlButton6.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton6.ButtonHover")));
			controlButton6.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton6.ButtonUp")));
			controlButton6.Width = 16;
			this.FileNameCombo.ButtonRight = controlButton6;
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
			this.FileNameCombo.SelectedIndexChanged += new System.EventHandler(this.FileNameCombo_SelectedIndexChanged);
			// 
			// LblBrowse
			// 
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
			this.BtnBrowse.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.BtnBrowse.DialogResult = System.Windows.Forms.DialogResult.None;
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
			// lblFileArg
			// 
			this.lblFileArg.Location = new System.Drawing.Point(40, 89);
			this.lblFileArg.Name = "lblFileArg";
			this.lblFileArg.Size = new System.Drawing.Size(432, 16);
			this.lblFileArg.TabIndex = 17;
			this.lblFileArg.Text = "#Имя файла (финальный отрезок пути):";
			// 
			// VarFileNameEdit
			// 
			this.VarFileNameEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			controlButton5.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonDown")));
			controlButton5.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonHover")));
			controlButton5.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonUp")));
			controlButton5.Width = 18;
			this.VarFileNameEdit.ButtonRight = controlButton5;
			this.VarFileNameEdit.DisabledBackColor = System.Drawing.Color.Empty;
			this.VarFileNameEdit.DisabledBorderColor = System.Drawing.Color.Empty;
			this.VarFileNameEdit.DisabledForeColor = System.Drawing.Color.Empty;
			this.VarFileNameEdit.EditValue = "";
			this.VarFileNameEdit.ForeColor = System.Drawing.Color.Black;
			this.VarFileNameEdit.Location = new System.Drawing.Point(40, 105);
			this.VarFileNameEdit.MainColor = System.Drawing.Color.Black;
			this.VarFileNameEdit.Name = "VarFileNameEdit";
			this.VarFileNameEdit.SelectionLength = 0;
			this.VarFileNameEdit.SelectionStart = 0;
			this.VarFileNameEdit.Size = new System.Drawing.Size(440, 19);
			this.VarFileNameEdit.TabIndex = 16;
			this.VarFileNameEdit.EditValueChanged += new System.EventHandler(this.VarFileNameEdit_EditValueChanged);
			this.VarFileNameEdit.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.VarFileNameEdit_Properties_ButtonPressed);
			// 
			// LBLtop
			// 
			this.LBLtop.Location = new System.Drawing.Point(24, 16);
			this.LBLtop.Name = "LBLtop";
			this.LBLtop.Size = new System.Drawing.Size(448, 16);
			this.LBLtop.TabIndex = 1;
			this.LBLtop.Text = "#Формирование пути";
			// 
			// LBLtop1
			// 
			this.LBLtop1.Location = new System.Drawing.Point(24, 16);
			this.LBLtop1.Name = "LBLtop1";
			this.LBLtop1.Size = new System.Drawing.Size(456, 16);
			this.LBLtop1.TabIndex = 1;
			this.LBLtop1.Text = "#Статически прикрепляемый файл";
			// 
			// LblBrowse2
			// 
			this.LblBrowse2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.LblBrowse2.ForeColor = System.Drawing.SystemColors.GrayText;
			this.LblBrowse2.Location = new System.Drawing.Point(40, 80);
			this.LblBrowse2.Name = "LblBrowse2";
			this.LblBrowse2.Size = new System.Drawing.Size(360, 64);
			this.LblBrowse2.TabIndex = 1;
			this.LblBrowse2.Text = "#Выберите файл из списка уже присоединенных к сценарию файлов...";
			// 
			// AbsolutePathEdit
			// 
			this.AbsolutePathEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			controlButton4.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonDown")));
			controlButton4.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonHover")));
			controlButton4.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonUp")));
			controlButton4.Width = 18;
			this.AbsolutePathEdit.ButtonRight = controlButton4;
			this.AbsolutePathEdit.DisabledBackColor = System.Drawing.Color.Empty;
			this.AbsolutePathEdit.DisabledBorderColor = System.Drawing.Color.Empty;
			this.AbsolutePathEdit.DisabledForeColor = System.Drawing.Color.Empty;
			this.AbsolutePathEdit.EditValue = "";
			this.AbsolutePathEdit.ForeColor = System.Drawing.Color.Black;
			this.AbsolutePathEdit.Location = new System.Drawing.Point(40, 56);
			this.AbsolutePathEdit.MainColor = System.Drawing.Color.Black;
			this.AbsolutePathEdit.Name = "AbsolutePathEdit";
			this.AbsolutePathEdit.SelectionLength = 0;
			this.AbsolutePathEdit.SelectionStart = 0;
			this.AbsolutePathEdit.Size = new System.Drawing.Size(440, 19);
			this.AbsolutePathEdit.TabIndex = 19;
			this.AbsolutePathEdit.EditValueChanged += new System.EventHandler(this.AbsolutePathEdit_EditValueChanged);
			this.AbsolutePathEdit.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.AbsolutePathEdit_Properties_ButtonPressed);
			// 
			// lblFolderArg
			// 
			this.lblFolderArg.Location = new System.Drawing.Point(40, 40);
			this.lblFolderArg.Name = "lblFolderArg";
			this.lblFolderArg.Size = new System.Drawing.Size(432, 16);
			this.lblFolderArg.TabIndex = 17;
			this.lblFolderArg.Text = "#Каталог (начальный отрезок пути):";
			// 
			// FileAttachForm2
			// 
			this.ClientSize = new System.Drawing.Size(510, 390);
			this.Name = "FileAttachForm2";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		///<summary>установка языков</summary>
		private void SetLanguage()
		{
			// Each key is the form prefix plus a suffix. The second argument is the Russian text
			// given alongside the key.
			LblBrowse.Text=Lang.Get(m_LangPref+"file","Файл:");
			BtnBrowse.Text=Lang.Get(m_LangPref+"browse","Обзор");

			LBLtop1.Text=Lang.Get(m_LangPref+"staticfile","Статически прикрепляемый файл");
			LblBrowse2.Text=Lang.Get(m_LangPref+"selectfile","Выберите файл из списка уже присоединенных к сценарию файлов или нажмите кнопку обзор.");
			LBLtop.Text=Lang.Get(m_LangPref+"formpath","Формирование пути");
			lblFolderArg.Text=Lang.Get(m_LangPref+"folderpart","Каталог (начальный отрезок пути):");
			lblFileArg.Text=Lang.Get(m_LangPref+"filenamepart","Имя файла (финальный отрезок пути):");
		}
		/// <summary>
		/// вызывается при переключении закладок для настройки вида формы
		/// </summary>
		protected override void Tab_TabChange(object sender, EventArgs e)
		{		
			// The two tabs' controls sit at the same coordinates (LBLtop and LBLtop1 at 24,16;
			// FileNameCombo and AbsolutePathEdit at 40,56), so exactly one set must be visible.
			// Visibility also gates the two EditValueChanged handlers, which write back only while
			// their editor is shown.
			switch(Tab.ActiveTabIndex)
			{
				case 0: //закладка 1
				{
					LBLtop1.Visible=true;
					LblBrowse.Visible=true;
					LblBrowse2.Visible=true;
					FileNameCombo.Visible=true;
					BtnBrowse.Visible=true;
					LBLtop.Visible=false;
					lblFolderArg.Visible=false;
					lblFileArg.Visible=false;
					VarFileNameEdit.Visible=false;
					AbsolutePathEdit.Visible=false;
					break;
				}
				case 1: //закладка 2
				{
					LBLtop.Visible = true;
                    lblFolderArg.Visible = true;
                    lblFileArg.Visible = true;
                    VarFileNameEdit.Visible = true;
                    AbsolutePathEdit.Visible = true;
					LBLtop1.Visible=false;
					LblBrowse.Visible=false;
					LblBrowse2.Visible=false;
					FileNameCombo.Visible=false;
					BtnBrowse.Visible=false;
					break;
				}
			}
		}

		private void BrowseBtn_Click(object sender, EventArgs e)
		{
			// Declared outside the try so the log entry can include the chosen path.
			string fp = "";
			try
			{
				OpenFileDialog openFileDlg = new OpenFileDialog();
				openFileDlg.Title = Lang.Get(this.m_LangPref + "ofdheader", "Выберите файл");
				openFileDlg.ReadOnlyChecked = true;
				openFileDlg.Multiselect = false;
				// With description "Audio" and patterns *.wav and *.mp3, the filter becomes "Audio
				// (*.wav,*.mp3)|*.wav;*.mp3".
				openFileDlg.Filter = $"{m_FileDescription} ({GetFileTypes(",")})|{GetFileTypes(";")}";
				if (openFileDlg.ShowDialog(this) == DialogResult.OK)
				{
					fp = openFileDlg.FileName;
					string fn = Path.GetFileName(fp);
					// The copy goes to ScriptH.LocalDirectory combined with SubDirectory, and the
					// folder is created on first use. The overwrite flag replaces a same-named
					// file already attached.
					string scriptSubDir = Path.Combine(ScriptH.LocalDirectory, m_SubDirectory);
					if (!Directory.Exists(scriptSubDir))
					{
						Directory.CreateDirectory(scriptSubDir);
					}
					File.Copy(fp, Path.Combine(scriptSubDir, fn), true);
					m_AttachedFile.SelfOwnedFileName = fn;
					// Re-attaching a file with an existing name reuses its list entry instead of
					// adding a duplicate.
					if (!FileNameCombo.Properties.Items.Contains(fn))
					{
						FileNameCombo.Properties.Items.Add(fn);
					}
					// Selecting the entry raises SelectedIndexChanged, which stores the same name
					// on the attached file again.
					FileNameCombo.SelectedIndex = FileNameCombo.Properties.Items.IndexOf(fn);
				}
			}
			catch (Exception ex)
			{
				// Failures in the dialog, directory creation or copy are only logged, and the form
				// stays open.
				ClientStatic.Log("FileAttachForm2 BrowseBtn_Click,\r\n\tfilepath = " + fp + 
                    "\r\n\tscriptpath = " + ScriptH.LocalAddress + "\r\n\t", ex);
			}
		}

		private void FileNameCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The combo can change before any file is assigned. An index of -1 clears the stored
			// name.
			if (m_AttachedFile!=null)
			{
				if (FileNameCombo.SelectedIndex>=0)
				{
					m_AttachedFile.SelfOwnedFileName=(String)FileNameCombo.Properties.Items[FileNameCombo.SelectedIndex];
				}
				else
				{
					m_AttachedFile.SelfOwnedFileName="";
				}
			}
		}
		///<summary> заполнение выпадающих списков категорий и файлов</summary>
		private void FillCategoryAndFileComboboxes()
		{
			// Clears both tabs' controls before refilling, so values from a previous file do not
			// carry over.
			FileNameCombo.SelectedIndex=-1;
			FileNameCombo.SelectedText="";
			AbsolutePathEdit.Text="";
			VarFileNameEdit.Text="";
			//заполняем выпадающий список файлов
			string scriptSubDir = Path.Combine(ScriptH.LocalDirectory, m_SubDirectory);
			FileNameCombo.Properties.Items.Clear();
			// If the subdirectory does not exist yet, the list stays empty.
			if (Directory.Exists(scriptSubDir))
			{
				ArrayList FilesList=new ArrayList();
				foreach (string fileFilter in this.m_AllowedExtensions)
				{
					// Each pattern is queried separately, and only bare file names are kept,
					// because SelfOwnedFileName stores names relative to the subdirectory.
					string[] afi = Directory.GetFiles(scriptSubDir, fileFilter);
					foreach (String fi in afi)
					{
						FilesList.Add(Path.GetFileName(fi));
					}
				}
				// Names are sorted before being added, so the list order does not depend on the
				// order of the patterns.
				FilesList.Sort();
				for (int i=0;i<FilesList.Count;i++)
				{
					FileNameCombo.Properties.Items.Add((String)FilesList[i]);
				}
			}
			string sr=ScriptH.Name;
		}
		/// <summary>обновляет выбор файлов при открытии формы</summary>
		private void UpdateSelection()
		{
			//если нет выбранного объекта	   
			try
			{
				// With no file assigned, the form resets to the attach tab with every control
				// empty.
				if (m_AttachedFile==null)
				{
					Tab.ActiveTabIndex=0;
					FileNameCombo.SelectedIndex=-1;
					FileNameCombo.SelectedText="";
					AbsolutePathEdit.Text="";
					VarFileNameEdit.Text="";
				}
				else
				{
					//если есть выбраный объект
					FillCategoryAndFileComboboxes();
					switch (m_AttachedFile.AddressType)
					{
						case EFileAddressType.AttachedToScript:
						{
							Tab.ActiveTabIndex=0;
							// IndexOf gives -1 when the stored name is no longer in the
							// subdirectory, which leaves nothing selected.
							FileNameCombo.SelectedIndex=FileNameCombo.Properties.Items.IndexOf(m_AttachedFile.SelfOwnedFileName);
							break;
						}
						case EFileAddressType.Folder:
						{
							Tab.ActiveTabIndex=1;
							// Shows each argument through its ToString, or an empty box when the
							// argument is null.
							AbsolutePathEdit.Text=(m_AttachedFile.FolderArg!=null?m_AttachedFile.FolderArg.ToString():"");
							VarFileNameEdit.Text=(m_AttachedFile.FileNameArg!=null?m_AttachedFile.FileNameArg.ToString():"");
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log("FileAttachForm2 UpdateSelection", ex);
			}
		}

		private void AbsolutePathEdit_Properties_ButtonPressed(object sender, ButtonPressedEventArgs e)
		{
			// ArgForm receives the object from GetAnotherExample. FolderArg is replaced only when
			// the dialog reports IsSelected, so cancelling leaves it unchanged.
			lanvaria.Service.ScriptLogicSpace.CArgument DescrArg=lanvaria.Service.ScriptLogicSpace.CArgument.GetAnotherExample(m_AttachedFile.FolderArg);
			
			//prepare form to show
			ArgForm.Caption=Lang.Get(m_LangPref+"folderchoice","Выбор каталога");
			// The folder may be a constant, a variable or an expression, but only of string type.
			ArgForm.allowarg=EArgumentType.Constant|EArgumentType.Variable|EArgumentType.Expression;
			ArgForm.allowvar=lanvaria.Service.ScriptLogicSpace.EVarType.String;
			ArgForm.ScriptH=ScriptH;
			ArgForm.SelectedArgument=DescrArg;
			// When the file has no folder argument yet, PrepareShowing is called with 1 instead of
			// the parameterless overload.
			if (DescrArg==null)
			{
				ArgForm.PrepareShowing(1);
			}
			else
			{
				ArgForm.PrepareShowing();
			}
			ArgForm.ShowDialog(this); //show
			//result
			if (ArgForm.IsSelected)
			{
				try
				{
					DescrArg=ArgForm.SelectedArgument; //get
					//make it properties
					this.AbsolutePathEdit.Text=(DescrArg!=null?DescrArg.ToString():"");
					m_AttachedFile.FolderArg=DescrArg;
				}
				catch (Exception ex)
				{
					ClientStatic.Log("FileAttachForm2", ex);
				}
			}
		}

		private void AbsolutePathEdit_EditValueChanged(object sender, EventArgs e)
		{
			// Typing turns the folder argument into a string constant and creates one if none
			// exists. Trailing separators are trimmed ("C:\Sounds\" becomes "C:\Sounds") while
			// leading ones are kept, so a "\\server\share" prefix survives.
			if (AbsolutePathEdit.Visible)
			{
				string str = this.AbsolutePathEdit.Text;
				lanvaria.Service.ScriptLogicSpace.CArgument argument = m_AttachedFile.FolderArg;
				if (argument == null)
				{
					argument = new lanvaria.Service.ScriptLogicSpace.CArgument();
					m_AttachedFile.FolderArg = argument;
				}
				argument.ArgType = EArgumentType.Constant;
				argument.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.String;
				argument.Value = str.TrimEnd(new Char[] { '\\', '/' });
			}
		}
		
		private void VarFileNameEdit_Properties_ButtonPressed(object sender, ButtonPressedEventArgs e)
		{
			// Works like the folder button, but for FileNameArg.
			lanvaria.Service.ScriptLogicSpace.CArgument DescrArg=lanvaria.Service.ScriptLogicSpace.CArgument.GetAnotherExample(m_AttachedFile.FileNameArg);

			//prepare form to show
			ArgForm.Caption=Lang.Get(m_LangPref+"filenamechoice","Выбор имени файла");
			ArgForm.allowarg=EArgumentType.Constant|EArgumentType.Variable|EArgumentType.Expression;
			ArgForm.allowvar=lanvaria.Service.ScriptLogicSpace.EVarType.String;
			ArgForm.ScriptH=ScriptH;
			ArgForm.SelectedArgument=DescrArg;
			if (DescrArg==null)
			{
				ArgForm.PrepareShowing(1);
			}
			else
			{
				ArgForm.PrepareShowing();
			}
			ArgForm.ShowDialog(this); //show
			//result
			if (ArgForm.IsSelected)
			{
				try
				{
					DescrArg=ArgForm.SelectedArgument; //get
					//make it properties
					this.VarFileNameEdit.Text=(DescrArg!=null?DescrArg.ToString():"");
					// Assigned after the text update for the same reason as FolderArg above.
					m_AttachedFile.FileNameArg=DescrArg;
				}
				catch (Exception ex)
				{
					ClientStatic.Log("FileAttachForm2", ex);
				}
			}
		}
		
		

		private void VarFileNameEdit_EditValueChanged(object sender, EventArgs e)
		{
			// Runs only while the path tab is shown, so programmatic text changes on the other tab
			// leave FileNameArg alone.
			if (VarFileNameEdit.Visible)
			{
				string str=this.VarFileNameEdit.Text;
				lanvaria.Service.ScriptLogicSpace.CArgument argument=m_AttachedFile.FileNameArg;
				if (argument==null)
				{
					argument=new lanvaria.Service.ScriptLogicSpace.CArgument();
					m_AttachedFile.FileNameArg=argument;
				}
				argument.ArgType=EArgumentType.Constant;
				argument.VarType=lanvaria.Service.ScriptLogicSpace.EVarType.String;
				// Separators are trimmed at both ends, so "\greeting.wav" becomes "greeting.wav"
				// and the name stays a single final path segment under the folder part.
				argument.Value=str.Trim(new Char[] {'\\', '/'});
			}
		}
	}
}
