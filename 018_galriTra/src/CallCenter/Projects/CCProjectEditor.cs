/*
 * Shows the call-center projects the current user may view in a grid and drives creating, editing,
 * deleting, exporting and importing them. The constructor builds button-bar and context-menu
 * entries from the user's rights, and both route into one action method per command. Create and
 * edit only raise OnCreateProject or OnEditProject for a host to handle, while delete, export and
 * import call ClientStatic.CP directly. Export and import run on background threads that get their
 * input through fields, and each thread clears those fields when it ends. RefreshData rebuilds the
 * grid rows and restores focus from the last import or the registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using System.Threading;
using lanvaria.Objects;
using galriTra.Controls;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Service.TaskManagerSpace.Text;

namespace galriTra.CallCenter.Projects
{
	public partial class CCProjectEditor : UserControl, IClientControl, IClientKeyDown
	{
		/// <summary>
		/// Raised by ModifyProject with the focused project and whether the user holds the
		/// project-edit privilege for it.
		/// </summary>
		public event Action<TaskProject, bool> OnEditProject;
		/// <summary>
		/// Raised by CreateProject with a new, unsaved project; this control neither stores nor
		/// saves it.
		/// </summary>
		public event Action<TaskProject> OnCreateProject;

		private lanvariaLabel lblProjectList;
		private lanvariaButtonBar buttonBar;
		private Container components = null;
		private ContextMenu Popup;
		private MenuItem miExport;
		private MenuItem miImport;
		private MenuItem miEdit;
		private MenuItem miDelete;
		private MenuItem miAdd;
		private MenuItem menuItem6;
		private lanvariaGridUI grdProjects;
		private galriTra.Controls.OGrid2.CDataColumn gridColumnId;
		private galriTra.Controls.OGrid2.CDataColumn colName;
		private galriTra.Controls.OGrid2.CDataColumn colCreationDate;
		private galriTra.Controls.OGrid2.CDataColumn colTasks;
		private galriTra.Controls.OGrid2.CDataColumn colLists;
		private galriTra.Controls.OGrid2.CDataColumn colScripts;

		private const EColorGroup m_ColorGroup = EColorGroup.cgCallcenter;


		/// <summary>
		/// Current list of CProjectRow objects bound to the grid; RemoveProject uses its count to
		/// keep the focused row in range after a refresh.
		/// </summary>
		ArrayList gridRows = new ArrayList();

		/// <summary>
		/// Prefix for every localization key this control builds.
		/// </summary>
		string m_LangPref = "cli.modules.cc.projects.";
		string m_ExportFilename = "";
		/// <summary>
		/// Non-null while an export runs; ExportProject refuses to start another until
		/// ExportThreadFunc clears it in its outer finally.
		/// </summary>
		Thread m_ExportThread = null;
		/// <summary>
		/// Non-null while an import runs; ImportProject refuses a second import until
		/// ImportThreadFunc clears it in its outer finally.
		/// </summary>
		Thread m_ImportThread = null;

		/// <summary>
		/// Project handed from ExportProject to the export thread together with m_ExportFilename;
		/// both are reset when the thread ends.
		/// </summary>
		TaskProject m_ExportTP = null;
		/// <summary>
		/// Paths chosen in ImportProject, read by ImportThreadFunc and set to null when it
		/// finishes.
		/// </summary>
		string[] m_ImportFilenames = null;

		/// <summary>
		/// Id of the last project imported; RefreshData focuses it once and then resets it to
		/// Guid.Empty.
		/// </summary>
		Guid m_JustImported = Guid.Empty;

		public CCProjectEditor()
		{
			// InitializeComponent must run first: InitializeGridControl assigns columns to
			// grdProjects, and SetLanguage then writes captions to those columns and to the menu
			// items.
			InitializeComponent();
			InitializeGridControl();
			this.SetLanguage();

			string str = "";
			// добавляем кнопки для левой части панели
			if(ClientStatic.User.RightIsSet("CCProjects_Save") && ClientStatic.User.RightIsSet("CCProjects_Create"))
			{
				// The import button needs both the save and create rights, the same rule as
				// miImport below; tag 11 is routed to ImportProject.
				str = lanvaria.Objects.Lang.Get("cli.buttons.import", "Импорт");
				buttonBar.LeftButtons.Add(new ButtonProperty(str, "", Keys.None, 11));
			}

			// Export is offered to every user; tag 12 leads to ExportProject.
			str = lanvaria.Objects.Lang.Get("cli.buttons.export", "Экспорт");
			buttonBar.LeftButtons.Add(new ButtonProperty(str, "", Keys.None, 12));


			// добавляем кнопки для правой части панели
			if(ClientStatic.User.RightIsSet("CCProjects_Create"))
			{
				str = lanvaria.Objects.Lang.Get("cli.buttons.add", "Добавить");
				// Tags 1, 2 and 3 map to create, edit and delete in buttonBar_OnButtonPressed; the
				// Keys values are the shortcuts the bar matches in KeyDownFromMainForm.
				buttonBar.RightButtons.Add(new ButtonProperty(str, "Ctrl+N", Keys.Control | Keys.N, 1));
			}
			if(ClientStatic.User.RightIsSet("CCProjects_Redactor"))
			{
				str = lanvaria.Objects.Lang.Get("cli.buttons.properties", "Свойства");
				buttonBar.RightButtons.Add(new ButtonProperty(str, "Ctrl+E", Keys.Control | Keys.E, 2));
			}
			if(ClientStatic.User.RightIsSet("CCProjects_Delete"))
			{
				str = lanvaria.Objects.Lang.Get("cli.buttons.delete", "Удалить");
				buttonBar.RightButtons.Add(new ButtonProperty(str, "Ctrl+Del", Keys.Control | Keys.Delete, 3));
			}

			// Menu items follow the same rights as the buttons; Popup_Popup later also hides
			// Delete and Export when no row has focus.
			this.miAdd.Visible = ClientStatic.User.RightIsSet("CCProjects_Create");
			this.miEdit.Visible = ClientStatic.User.RightIsSet("CCProjects_Redactor");
			this.miDelete.Visible = ClientStatic.User.RightIsSet("CCProjects_Delete");
			this.miImport.Visible = ClientStatic.User.RightIsSet("CCProjects_Create")
				&& ClientStatic.User.RightIsSet("CCProjects_Save");

			grdProjects.ColorGroup = m_ColorGroup;
			colName.HighLighted = true;
			buttonBar.ColorGroup = m_ColorGroup;
		}

		private void InitializeGridControl()
		{
			// Hidden Id column: RefreshData and Locate search it with LocateByValue to focus a
			// project by Guid. Each column's second argument matches a CProjectRow property name.
			gridColumnId = new galriTra.Controls.OGrid2.CDataColumn("", "Id");
			gridColumnId.Visible = false;
			colName = new galriTra.Controls.OGrid2.CDataColumn("", "Name");
			colName.Width = 170;
			colCreationDate = new galriTra.Controls.OGrid2.CDataColumn("", "CreationDate");
			colCreationDate.Width = 100;
			colTasks = new galriTra.Controls.OGrid2.CDataColumn("", "Tasks");
			colTasks.Width = 100;
			colLists = new galriTra.Controls.OGrid2.CDataColumn("", "Lists");
			colLists.Width = 100;
			colScripts = new galriTra.Controls.OGrid2.CDataColumn("", "Scripts");
			colScripts.Width = 100;

			grdProjects.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {
									gridColumnId,
									colName,
									colCreationDate,
                                    colTasks,
                                    colLists,
									colScripts
																	};
			// Rows start sorted by the name column.
			grdProjects.SortColumn(colName, true);
			// Focus changes update the delete button and remember the project in the registry; a
			// double click opens the project like the edit button.
			grdProjects.FocusedRowChanged += new galriTra.Controls.OGrid2.FocusedRowChangedEventHandler(grdProjects_SelectedIndexChanged);
			grdProjects.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(this.grdProjects_CustomDrawCell);
			this.grdProjects.DoubleClick += new System.EventHandler(this.grdProjects_DoubleClick);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing) { if(components != null) { components.Dispose(); } }
			base.Dispose(disposing);
		}
		/// <summary>
		/// Designer layout; the grid gets an empty column array here and its real columns only in
		/// InitializeGridControl.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblProjectList = new galriTra.Controls.lanvariaLabel();
			this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
			this.Popup = new System.Windows.Forms.ContextMenu();
			this.miEdit = new System.Windows.Forms.MenuItem();
			this.miAdd = new System.Windows.Forms.MenuItem();
			this.miDelete = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.miExport = new System.Windows.Forms.MenuItem();
			this.miImport = new System.Windows.Forms.MenuItem();
			this.grdProjects = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// lblProjectList
			// 
			this.lblProjectList.AutoSize = true;
			this.lblProjectList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblProjectList.Location = new System.Drawing.Point(16, 16);
			this.lblProjectList.Name = "lblProjectList";
			this.lblProjectList.Size = new System.Drawing.Size(104, 13);
			this.lblProjectList.TabIndex = 0;
			this.lblProjectList.Text = "#Список проектов:";
			// 
			// buttonBar
			// 
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.cgCallcenter;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Location = new System.Drawing.Point(0, 421);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(640, 59);
			this.buttonBar.TabIndex = 1;
			this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
			// 
			// Popup
			// 
			this.Popup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miEdit,
            this.miAdd,
            this.miDelete,
            this.menuItem6,
            this.miExport,
            this.miImport});
			this.Popup.Popup += new System.EventHandler(this.Popup_Popup);
			// 
			// miEdit
			// 
			this.miEdit.Index = 0;
			this.miEdit.Text = "#Редактировать";
			this.miEdit.Click += new System.EventHandler(this.miEdit_Click);
			// 
			// miAdd
			// 
			this.miAdd.Index = 1;
			this.miAdd.Text = "#Добавить";
			this.miAdd.Click += new System.EventHandler(this.miAdd_Click);
			// 
			// miDelete
			// 
			this.miDelete.Index = 2;
			this.miDelete.Text = "#Удалить";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// miExport
			// 
			this.miExport.Index = 4;
			this.miExport.Text = "#Экспортировать";
			this.miExport.Click += new System.EventHandler(this.miExport_Click);
			// 
			// miImport
			// 
			this.miImport.Index = 5;
			this.miImport.Text = "#Импортировать";
			this.miImport.Click += new System.EventHandler(this.miImport_Click);
			// 
			// grdProjects
			// 
			this.grdProjects.AllowColumnResize = true;
			this.grdProjects.AllowSort = true;
			this.grdProjects.AllowToolTip = false;
			this.grdProjects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grdProjects.BackColor = System.Drawing.Color.White;
			this.grdProjects.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.grdProjects.BorderWidth = 1;
			this.grdProjects.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.grdProjects.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdProjects.DataSource = null;
			this.grdProjects.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.grdProjects.DisabledForeColor = System.Drawing.Color.Gray;
			this.grdProjects.DrawLines = false;
			this.grdProjects.FocusedColumn = null;
			this.grdProjects.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.grdProjects.HeaderHeight = 22;
			this.grdProjects.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
			this.grdProjects.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.grdProjects.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.grdProjects.LoadColumnWidthFromRegistry = true;
			this.grdProjects.Location = new System.Drawing.Point(16, 32);
			this.grdProjects.MultiSelect = false;
			this.grdProjects.Name = "grdProjects";
			this.grdProjects.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
			this.grdProjects.Size = new System.Drawing.Size(608, 381);
			this.grdProjects.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.grdProjects.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.grdProjects.TabIndex = 16;
			this.grdProjects.Text = "oGrid1";
			this.grdProjects.TopPixel = 0;
			this.grdProjects.TopRowIndex = 0;
			// 
			// CCProjectEditor
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.buttonBar);
			this.Controls.Add(this.grdProjects);
			this.Controls.Add(this.lblProjectList);
			this.Name = "CCProjectEditor";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Replaces the designer's '#'-prefixed placeholder texts with localized strings, each key
		/// built from m_LangPref with the built-in text given as the second argument.
		/// </summary>
		void SetLanguage()
		{
			lblProjectList.Text = Lang.Get(m_LangPref + "label.projectlist", "Список проектов:");

			colName.Caption = Lang.Get(m_LangPref + "table.name", "Название");
			colCreationDate.Caption = Lang.Get(m_LangPref + "table.creationdate", "Дата создания");
			colTasks.Caption = Lang.Get(m_LangPref + "table.tasks", "Задачи");
			colLists.Caption = Lang.Get(m_LangPref + "table.abonentlists", "Таблицы абонентов");
			colScripts.Caption = Lang.Get(m_LangPref + "table.scripts", "Сценарии");

			miExport.Text = Lang.Get(m_LangPref + "commands.export", "Экспортировать");
			miImport.Text = Lang.Get(m_LangPref + "commands.import", "Импортировать");
			miEdit.Text = Lang.Get(m_LangPref + "commands.edit", "Редактировать");
			miDelete.Text = Lang.Get(m_LangPref + "commands.delete", "Удалить");
			miAdd.Text = Lang.Get(m_LangPref + "commands.add", "Добавить");
		}

		#region ClientControl
		/// <summary>
		/// Each time the host shows this control the grid is reloaded from the server.
		/// </summary>
		public void ClientShow()
		{
			RefreshData();
		}
		public void ClientHide()
		{
		}
		/// <summary>
		/// Main-form keys are passed on so the bar can match them against its button shortcuts.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}
		#endregion

		#region button bar
		/// <summary>
		/// Tag is the int given to each ButtonProperty in the constructor; an unlisted tag does
		/// nothing, and any exception from an action is logged instead of reaching the bar.
		/// </summary>
		private void buttonBar_OnButtonPressed(object Tag)
		{
			try
			{
				switch((int)Tag)
				{
					case 1:
						CreateProject();	//создать
						break;
					case 2:
						ModifyProject();	//редактировать
						break;
					case 3:
						RemoveProject();	//Удалить
						break;
					case 11:
						ImportProject();	//Импортировать
						break;
					case 12:
						ExportProject();	//Экспортировать
						break;
				}
			} catch(Exception ex) { ClientStatic.Log("CCProjects buttons", ex); }
		}

		/// <summary>
		/// Double click behaves like the edit button.
		/// </summary>
		private void grdProjects_DoubleClick(object sender, EventArgs e)
		{
			ModifyProject();
		}

		#endregion

		#region actions
		//=====================================================
		// создать
		//=====================================================
		void CreateProject()
		{
			TaskProject project = new TaskProject();
			project.CreationDT = DateTime.MinValue;

			// Without a subscriber the new project is simply dropped.
			if(OnCreateProject != null)
				OnCreateProject(project);
		}

		//=====================================================
		// редактировать
		//=====================================================
		void ModifyProject()
		{
			// A negative handle means no row has focus, so nothing is raised.
			int rowhandle = grdProjects.FocusedRowHandle;
			if(rowhandle < 0) { return; }
			CProjectRow row = grdProjects.GetRow(rowhandle) as CProjectRow;
			TaskProject project = row.Project;

			// The flag tells the subscriber whether the user holds
			// PolicyConstants.PrivilegeId_ProjectEdit in this row's privilege table, filled per
			// project by RefreshData.
			if(OnEditProject != null)
				OnEditProject(project, row.UserPrivileges.Contains(PolicyConstants.PrivilegeId_ProjectEdit));
		}

		//=====================================================
		// Удалить
		//=====================================================
		void RemoveProject()
		{
			int rowhandle = grdProjects.FocusedRowHandle;
			if(rowhandle >= 0)
			{
				string notepattern = "";
				CProjectRow row = grdProjects.GetRow(rowhandle) as CProjectRow;

				// Deleting needs the same project-edit privilege as editing; without it a warning
				// is shown and nothing is removed.
				bool allow = row.UserPrivileges.Contains(PolicyConstants.PrivilegeId_ProjectEdit);

				if(!allow)
				{
					notepattern = "Недостаточно прав для выполнения действия.";
					notepattern = Lang.Get("cli.notify.deniedbyrole", notepattern);
					ClientStatic.Notify.ShowWarning(notepattern);
					return;
				}

				notepattern = "Удалить проект «{0}» ?";
				notepattern = Lang.Get(m_LangPref + "notify.deleteconfirm", notepattern);
				// The pattern holds one placeholder, {0}, filled with the project name.
				notepattern = string.Format(notepattern, row.Name);

				if(lanvariaMB.ShowQuestion(notepattern) == DialogResult.Yes)
				{
					//удаляем рабочую директорию проекта
					string projectpath = Path.Combine(LanvariaApp.WorkDirectory, StaticFunctions.GetProjectPath(row.Id));
					// The local working folder is removed first; a failure here is only logged and
					// the server-side delete still runs.
					try
					{
						if(Directory.Exists(projectpath))
						{
							Directory.Delete(projectpath, true);
						}
					}
					catch(Exception exc) { ClientStatic.Log(exc); }

					// Теперь удаление проекта в БД
					string message;
					// On failure the server's message is shown as a warning and the grid is left
					// as it was.
					bool r = ClientStatic.CP.CallCenter_Project_Delete(row.Id, out message);
					if(r)
					{
						RefreshData();
						// Keeps focus at the same position, clamped to the new last row: with 5
						// rows and row 4 deleted, 4 rows remain and focus moves to row 3. If the
						// grid becomes empty the handle becomes -1.
						if(rowhandle > gridRows.Count - 1) { rowhandle = gridRows.Count - 1; }
						grdProjects.FocusedRowHandle = rowhandle;

						notepattern = "Проект «{0}» удален";
						notepattern = Lang.Get(m_LangPref + "notify.deletesuccess", notepattern);
						notepattern = string.Format(notepattern, row.Name);
						ClientStatic.Notify.ShowInfo(notepattern);
					}
					else { ClientStatic.Notify.ShowWarning(message); }
				}
			}
		}

		//=====================================================
		// Импортировать проекты из выбранных файлов
		//=====================================================
		void ImportProject()
		{
			string notepattern;
			// Only one import at a time: m_ImportThread stays non-null until ImportThreadFunc's
			// finally clears it.
			if(m_ImportThread != null)
			{
				notepattern = "Дождитесь окончания импорта";
				notepattern = Lang.Get(m_LangPref + "notify.waitimportfinish", notepattern);
				ClientStatic.Notify.ShowWarning(notepattern);
				return;
			}
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = Lang.Get(m_LangPref + "ofdimportheader", "Выберите файлы для импорта проекта");
			dlg.DefaultExt = "prz";
			string projfiles = Lang.Get(m_LangPref + "projectfiles", "Файлы проектов Lanvaria");
			string allfiles = Lang.Get(m_LangPref + "allfiles", "Все файлы");
			// The filter offers the three project extensions; ImportThreadFunc picks the unpacker
			// from the extension and treats any other extension as zip.
			dlg.Filter = projfiles + " (*.pr, *.prf, *.prz)|*.pr;*.prz;*.prf|" + allfiles + " (*.*)|*.*";
			dlg.Multiselect = true;
			dlg.InitialDirectory = ClientStatic.Registry_GetString("ProjectImportInitialDir", LanvariaApp.Root);

			if(dlg.ShowDialog() == DialogResult.OK)
			{
				m_ImportFilenames = dlg.FileNames;
				// Falls back to the single FileName when FileNames is empty, so the thread always
				// gets at least one path.
				if(m_ImportFilenames == null || m_ImportFilenames.Length == 0)
				{
					m_ImportFilenames = new string[1];
					m_ImportFilenames[0] = dlg.FileName;
				}
				string filename = m_ImportFilenames[0];
				// запускаем процедуру импорта в отдельном потоке
				m_ImportThread = new Thread(new ThreadStart(this.ImportThreadFunc));
				m_ImportThread.IsBackground = true;
				m_ImportThread.Name = "ProjectImportThread";
				m_ImportThread.Start();

				// The next dialog opens in the folder of the first chosen file.
				ClientStatic.Registry_Set("ProjectImportInitialDir", Path.GetDirectoryName(filename));
			}
		}
		//=====================================================
		// Экспортировать
		//=====================================================
		void ExportProject()
		{
			// Export works on the focused row only; with nothing focused the call does nothing.
			int rowhandle = grdProjects.FocusedRowHandle;
			if(rowhandle >= 0)
			{
				string notepattern;
				if(m_ExportThread != null)
				{
					notepattern = "Дождитесь окончания экспорта";
					notepattern = Lang.Get(m_LangPref + "notify.waitexportfinish", notepattern);
					ClientStatic.Notify.ShowWarning(notepattern);
					return;
				}

				SaveFileDialog dlg = new SaveFileDialog();
				dlg.Title = Lang.Get(m_LangPref + "sfdexportheader", "Выберите файл для экспорта проекта");
				dlg.DefaultExt = "prz";
				string projfiles = Lang.Get(m_LangPref + "projectfiles", "Файлы проектов Lanvaria");
				string allfiles = Lang.Get(m_LangPref + "allfiles", "Все файлы");
				dlg.Filter = projfiles + " (*.pr, *.prf, *.prz)|*.prz;*.pr;*.prf|" + allfiles + " (*.*)|*.*";
				dlg.InitialDirectory = ClientStatic.Registry_GetString("ProjectExportInitialDir", LanvariaApp.Root);
				dlg.OverwritePrompt = true;
				if(dlg.ShowDialog() == DialogResult.OK)
				{
					string filename = dlg.FileName;
					// The row's own TaskProject object is handed to the thread, so the thread's
					// write to its ExportString lands on the object the grid holds.
					CProjectRow row = grdProjects.GetRow(rowhandle) as CProjectRow;
					TaskProject tp = row.Project;

					m_ExportTP = tp;
					m_ExportFilename = filename;
					// Fields are set before Start because ExportThreadFunc reads them instead of
					// parameters.
					m_ExportThread = new Thread(new ThreadStart(this.ExportThreadFunc));
					m_ExportThread.IsBackground = true;
					m_ExportThread.Name = "ProjectExportThread";
					m_ExportThread.Start();

					ClientStatic.Registry_Set("ProjectExportInitialDir", Path.GetDirectoryName(filename));
				}
			}
		}

		//=====================================================
		// Метод, выполняемый в отдельном потоке. Осуществляет экспорт проекта
		//=====================================================
		void ExportThreadFunc()
		{
			// The outer try/finally clears the export fields whatever happens, which lets
			// ExportProject run again; the inner try handles errors once the temp folder exists
			// and always deletes that folder.
			try
			{
				string notepattern = "Запущена процедура экспорта проекта «{0}»";
				notepattern = Lang.Get(m_LangPref + "notify.exportstarted", notepattern);
				notepattern = string.Format(notepattern, m_ExportTP.Name);
				// The id of this notice is kept so it can be hidden on success or on failure.
				Guid startexportnoteid = ClientStatic.Notify.ShowMild(notepattern, false);

				//создаем временную папку для работы. в ней будем создавать файлы, которые будем архивировать
				string tempdir = lanvaria.Objects.LanvariaApp.TempDirectory + Path.DirectorySeparatorChar + "pr_" + Guid.NewGuid().ToString();
				// Every file to be archived is first written into a folder under the temp
				// directory, named with a fresh Guid so each run gets its own folder.
				Directory.CreateDirectory(tempdir);

				//Под папку для файлов с названиями возможных привязок абонентных таблиц создадим директорию
				string listdirpath = tempdir + Path.DirectorySeparatorChar + "ListInfo";

				MemoryStream ms = null;
				string str = "";

				// The archive format comes from the target's extension, compared in lower case:
				// 'Backup.PRF' gives 'prf' and type 2; an unknown or missing extension falls to
				// the default, type 3.
				int compresstype = 3;   //1 - cab, 2 - fc,  3 - zip
				string ext = Path.GetExtension(m_ExportFilename).ToLower().TrimStart('.');

				switch(ext)
				{
					case "cab":
					case "pr":
						compresstype = 1;
						break;

					case "fc":
					case "prf":
						compresstype = 2;
						break;

					case "zip":
					case "prz":
					default:
						compresstype = 3;
						break;
				}

				try
				{
					//*****************************************************************
					// Формируем файл информации по проекту и его нутру
					//*****************************************************************
					string projectxmlfile = tempdir + Path.DirectorySeparatorChar + "info.xml";
					// info.xml layout, read back by ImportThreadFunc in the same order:
					// ProjectFile with a Version attribute, then Project with Id and Name
					// attributes holding Data, Lists, TasksCall and TasksText. Each Data element
					// carries an object's ToXml bytes as Base64.
					XmlTextWriter xmltw = new XmlTextWriter(projectxmlfile, System.Text.Encoding.Unicode);
					xmltw.Formatting = Formatting.Indented;
					xmltw.WriteStartDocument();
					xmltw.WriteStartElement("ProjectFile");

					// The importer reads this attribute and only looks for the project's Data
					// element when the value is at least 70523.
					double fileversion = 80322;
					xmltw.WriteAttributeString("Version", fileversion.ToString());

					TaskProject tp = m_ExportTP;
					xmltw.WriteStartElement("Project");
					xmltw.WriteAttributeString("Id", tp.Id.ToString());
					xmltw.WriteAttributeString("Name", tp.Name);

					//сохраним пользовательские результаты слушания
					{
						try
						{
							// User results are stored on the project itself: the table is written
							// with its schema into ExportString as UTF-8 text, so it travels
							// inside the project's Data below. A failure is logged and the export
							// continues without them.
							DataTable results = ClientStatic.CP.CallCenter_Project_GetProjectUserResults(tp.Id);
							DataSet _resultDS = new DataSet();
							_resultDS.Tables.Add(results);
							MemoryStream _msDS = new MemoryStream();
							_resultDS.WriteXml(_msDS,XmlWriteMode.WriteSchema);
							tp.ExportString = System.Text.Encoding.UTF8.GetString(_msDS.ToArray());
							_msDS.Close();
						}
						catch(Exception exc) { ClientStatic.Log(exc); }
					}

					// ToXml runs after ExportString is set, so the serialized project includes the
					// results.
					ms = tp.ToXml();
					str = Convert.ToBase64String(ms.ToArray());
					ms.Close();
					xmltw.WriteElementString("Data", str);
					
					//*****************************************************************
					// Сохраняем информацию об абонентских таблицах
					//*****************************************************************
					xmltw.WriteStartElement("Lists");
					// Count is written before the items so the importer knows how many List_NN
					// elements to read.
					ArrayList listinfos = ClientStatic.CP.CallCenter_List_GetAll(tp.Id);
					xmltw.WriteAttributeString("Count", listinfos.Count.ToString());

					for(int i = 0; i < listinfos.Count; i++)
					{
						CTaskListInfo listinfo = listinfos[i] as CTaskListInfo;
						ms = listinfo.ToXml();
						str = Convert.ToBase64String(ms.ToArray());
						ms.Close();
						// The suffix is the index with two digits, e.g. List_03; the importer
						// ignores the name and just moves to the next element.
						xmltw.WriteStartElement("List_" + i.ToString("00"));
						xmltw.WriteElementString("Data", str);
						xmltw.WriteEndElement();

						//Если мы имеем дело с форматированной, или сводной таблицей
						//то получим ее содержимое и сохраним в файл. Из этого файла снова
						//сформируется таблица на базе связки

						if(listinfo.Type == ETaskListType.Normal ||
							listinfo.Type == ETaskListType.Query   ||
							listinfo.Type == ETaskListType.Mix)
						{
							// Lists of these three types also get their current rows saved as
							// ListInfo/<list id>.xml with schema; import rebuilds those lists from
							// that file together with the description.
							if(!Directory.Exists(listdirpath)) { Directory.CreateDirectory(listdirpath); }
							Exception tempmessage = null;
							DataTable dt = new System.Data.DataTable();
							ClientStatic.CP.CallCenter_List_GetQuery(listinfo, ref dt, ref tempmessage);

							DataSet ds = new DataSet();
							ds.Tables.Add(dt);
							ds.WriteXml(listdirpath + Path.DirectorySeparatorChar + listinfo.Id.ToString() + ".xml", XmlWriteMode.WriteSchema);
						}
					}
					xmltw.WriteEndElement();

					//*****************************************************************
					// Теперь сохраняем архив сценариев проекта
					//*****************************************************************
					CFileData scriptsarchive = ClientStatic.CP.CallCenter_Project_GetScriptsArchive(tp.Id, compresstype);
					// The server returns the scripts archive in the format given by compresstype;
					// it is always stored as scr.zip whatever the format, which is the name the
					// importer looks for. A null result leaves it out.
					if(scriptsarchive != null) { ClientStatic.PutFileToPath(tempdir + Path.DirectorySeparatorChar + "scr.zip", scriptsarchive); }

					//*****************************************************************
					// Сохраняем задачи проекта
					//*****************************************************************
					TaskItemCollection taskitems = ClientStatic.CP.CallTask_GetAllInProject(tp.Id);
					TextTaskItemCollection texttasks = ClientStatic.CP.TextTask_GetAllInProject(tp.Id);

					//	Считаем задачи, принадлежащие проекту
					int taskcount = 0;
					taskcount = 0;
					// Count pass first: only tasks whose IdProject matches are counted, and that
					// number is written before the elements.
					for(int i = 0; i < taskitems.Count; i++)
					{
						Task task = taskitems[i];
						if(task.IdProject == tp.Id) { taskcount++; }
					}

					xmltw.WriteStartElement("TasksCall");
					xmltw.WriteAttributeString("Count", taskcount.ToString());
					for(int i = 0; i < taskitems.Count; i++)
					{
						Task task = taskitems[i];
						// Active is cleared on every task object in the collection, matching or
						// not, so exported tasks are written as inactive.
						task.Active = false;
						if(task.IdProject == tp.Id)
						{
							ms = task.ToXml();
							str = Convert.ToBase64String(ms.ToArray());
							ms.Close();
							// The suffix is the index in the full collection, so names can skip
							// numbers: with another project's tasks at 0 and 2, the file holds
							// Task_01 and Task_03 with Count 2.
							xmltw.WriteStartElement("Task_" + i.ToString("00"));
							xmltw.WriteElementString("Data", str);
							xmltw.WriteEndElement();
						}
					}
					xmltw.WriteEndElement();

					taskcount = 0;
					for(int i = 0; i < texttasks.Count; i++)
					{
						TextTask task = texttasks[i];
						// Same scheme for text tasks; here Active is cleared during the count
						// pass.
						task.Active = false;
						if(task.IdProject == tp.Id) { taskcount++; }
					}

					xmltw.WriteStartElement("TasksText");
					xmltw.WriteAttributeString("Count", taskcount.ToString());
					for(int i = 0; i < texttasks.Count; i++)
					{
						TextTask task = texttasks[i];
						if(task.IdProject == tp.Id)
						{
							ms = task.ToXml();
							str = Convert.ToBase64String(ms.ToArray());
							ms.Close();
							xmltw.WriteStartElement("TextTask_" + i.ToString("00"));
							xmltw.WriteElementString("Data", str);
							xmltw.WriteEndElement();
						}
					}
					xmltw.WriteEndElement();
					
					//*****************************************************************
					// Закрываем первый файл
					//*****************************************************************
					xmltw.WriteEndElement();
					// Closes ProjectFile, the call before it having closed Project.
					xmltw.WriteEndElement();
					xmltw.WriteEndDocument();
					xmltw.Close();

					//*****************************************************************
					// Запаковываем папку с файлами проекта
					//*****************************************************************
					string pr1 = Path.GetTempFileName();
					// The archive is built in a temporary file and then moved to the chosen path,
					// so the target only changes after packing has succeeded.
					switch(compresstype)
					{
						case 1:
							CabCompressor.Compress(pr1, tempdir);
							break;

						case 2:
							FolderCompressor.Encode(pr1, tempdir, tempdir, 0, 0);
							break;

						case 3:
							ZipLib.Zip(pr1, tempdir);
							break;
					}

					// File.Move throws if the destination exists, so an old file is deleted first;
					// the save dialog already asked before overwriting.
					if(File.Exists(m_ExportFilename)) { File.Delete(m_ExportFilename); }
					File.Move(pr1, m_ExportFilename);
					ClientStatic.Notify.Hide(startexportnoteid);
					ClientStatic.Timeout(100);

					notepattern = "Экспорт проекта завершен";
					notepattern = Lang.Get(m_LangPref + "notify.exportsuccess", notepattern);
					ClientStatic.Notify.ShowInfo(notepattern);
				}
				catch(Exception ex)
				{
					ClientStatic.Log("Project export", ex);
					ClientStatic.Notify.Hide(startexportnoteid);
					ClientStatic.Timeout(100);

					notepattern = "При экспорте проекта возникли ошибки";
					notepattern = Lang.Get(m_LangPref + "notify.exporterror", notepattern);
					ClientStatic.Notify.ShowError(notepattern);
				}
				finally
				{
					// The temp folder is deleted in every case; a failure to delete it is only
					// logged.
					try { Directory.Delete(tempdir, true); } catch(Exception exc) { ClientStatic.Log(exc); }
				}
			}
			finally
			{
				// Clearing m_ExportThread lets ExportProject start a new export.
				m_ExportThread = null;
				m_ExportTP = null;
				m_ExportFilename = "";
			}
		}

		//=====================================================
		// аналогичный метод но для импорта нескольких файлов
		//=====================================================
		void ImportThreadFunc()
		{
			// The outer finally resets the import fields whatever happens. Each selected file is
			// handled in its own try, so an exception in one file is counted in errcount and the
			// loop moves on.
			try
			{
				string notepattern = "Процедура импорта проекта запущена";
				notepattern = Lang.Get(m_LangPref + "notify.importstarted", notepattern);
				Guid noteid = ClientStatic.Notify.ShowMild(notepattern, false);
				string incorrectfile = Lang.Get(m_LangPref + "notify.importincorrectfile", "Файл некорректного формата");

				// Users and external lines are fetched once for all files and indexed by Id; call
				// tasks below drop any supervisor, operator or line id not found here.
				GuidStringItemCollection _users = ClientStatic.CP.Info_GetAllUsersGS();
				GuidStringItemCollection _lines = ClientStatic.CP.GetAllExtLines();

				Hashtable _usersHash = new Hashtable();
				Hashtable _linesHash = new Hashtable();

				for(int i = 0;i < _users.Count;i++)
				{
					_usersHash[_users[i].Id] = _users[i];
				}
				for(int i = 0;i < _lines.Count;i++)
				{
					_linesHash[_lines[i].Id] = _lines[i];
				}

				int errcount = 0;
				int impcount = 0;
				XmlTextReader xmlreader = null;

				MemoryStream ms = null;
				for(int fc = 0; fc < m_ImportFilenames.Length; fc++)
				{
					string importfile = m_ImportFilenames[fc];

					// Same extension mapping as the export: 'proj.pr' gives type 1, 'proj.prf'
					// type 2, anything else zip.
					int imptype = 3; //1 - cab, 2 - fc,  3 - zip

					string ext = Path.GetExtension(importfile).ToLower().TrimStart('.');
					switch(ext)
					{
						case "cab":
						case "pr":
							imptype = 1;
							break;

						case "fc":
						case "prf":
							imptype = 2;
							break;

						case "zip":
						case "prz":
						default:
							imptype = 3;
							break;

					}
							
					// Each file gets its own fresh temp folder, removed in this file's finally.
					string tempdir = LanvariaApp.TempDirectory + Path.DirectorySeparatorChar + "pr_" + Guid.NewGuid().ToString();
					Directory.CreateDirectory(tempdir);

					//Под папку для файлов с информацией о возможных привязках для абонентских таблиц
					string listdirpath = tempdir + Path.DirectorySeparatorChar + "ListInfo";

					try
					{
						//Копируем файл в temp-папку
						string tempfile = tempdir + Path.DirectorySeparatorChar + "1.pr";
						// The archive is unpacked from a copy named 1.pr inside the temp folder,
						// and that copy is deleted once extracted.
						File.Copy(importfile, tempfile, true);

						//распаковываем наш файл
						switch(imptype)
						{
							case 1:
								CabCompressor.Extract(tempfile, tempdir);//распаковка cab-архива в папку tempdir
								break;
							case 2:
								FolderCompressor.Decode(tempfile, tempdir, 0);
								break;
							case 3:
								ZipLib.UnZip(tempfile, tempdir);
								break;
						}

						File.Delete(tempfile);

						//открываем файл информации
						string projectxmlfile = tempdir + Path.DirectorySeparatorChar + "info.xml";
						xmlreader = new XmlTextReader(projectxmlfile);
						// With no resolver, external resources referenced in info.xml are not
						// loaded.
						xmlreader.XmlResolver = null;
						xmlreader.WhitespaceHandling = WhitespaceHandling.None;
						//перемещаемся к корневой ноде по имени
						xmlreader.Read();
						// Skips the declaration and other non-element nodes to reach the root. On
						// a wrong root name an error is shown and break leaves the whole file
						// loop, so later selected files are not processed and neither counter is
						// raised for this one.
						while(!xmlreader.EOF && xmlreader.NodeType != XmlNodeType.Element) { xmlreader.Read(); }
						if(xmlreader.Name.ToLower() != "projectfile") { xmlreader.Close(); ClientStatic.Notify.ShowError(incorrectfile); break; }

						// Files without a Version attribute keep this value; a value TryParse
						// rejects becomes 0. Both are below 70523, so the project's Data element
						// is not read. Only the first attribute is checked.
						double fileversion = 70522;
						//читаем довавльно сложный атрибут

						if(xmlreader.AttributeCount > 0)
						{
							xmlreader.MoveToFirstAttribute();
							if(xmlreader.LocalName == "Version") { double.TryParse(xmlreader.Value, System.Globalization.NumberStyles.Number, null, out fileversion); }
						}

						//*****************************************************************
						// Читаем информацию о проекте
						//*****************************************************************

						xmlreader.Read();
						while(!xmlreader.EOF && xmlreader.NodeType != XmlNodeType.Element) { xmlreader.Read(); }
						if(xmlreader.Name.ToLower() != "project") { xmlreader.Close(); ClientStatic.Notify.ShowError(incorrectfile); break; }

						TaskProject tp = new TaskProject();

						if(xmlreader.AttributeCount > 0)
						{
							xmlreader.MoveToFirstAttribute();
							// Reads exactly the first two attributes, in either order, taking Id
							// and Name. tp's Id is used below for lists, scripts and
							// m_JustImported.
							for(int i = 0; i < 2; i++)
							{
								if(xmlreader.LocalName == "Id") { tp.Id = new Guid(xmlreader.Value); }
								else if(xmlreader.LocalName == "Name") { tp.Name = xmlreader.Value; }
								xmlreader.MoveToNextAttribute();
							}
						}
						tp.Description = "";
						tp.CreationDT = DateTime.Now;

						bool updated = false;

						// From version 70523 the Project element holds Data: two Reads step onto
						// the Data element and then onto its Base64 text. The decoded project is
						// saved instead of tp, while lists and scripts below still use tp.Id from
						// the attribute; the export writes both from the same project.
						if(fileversion >= 70523)
						{
							//принудительно скипаем Data
							xmlreader.Read(); xmlreader.Read();
							string str = xmlreader.Value;
							ms = new MemoryStream(Convert.FromBase64String(str));

							TaskProject existing_tp = new TaskProject();
							existing_tp.FromXml(ms);
							ms.Close();

							if(existing_tp != null) 
							{

								// Embedded user results are parsed back into a table and saved for
								// the project, then ExportString is emptied so the project is
								// saved without them; a failure here is logged and the import
								// continues.
								if(existing_tp.ExportString != null && existing_tp.ExportString != "")
								{
									try
									{
										string _xmlStr = existing_tp.ExportString;
										MemoryStream _msDS = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(_xmlStr));
										DataSet _resultDS = new DataSet();
										_resultDS.ReadXml(_msDS);
										DataTable results = _resultDS.Tables[0];
										_msDS.Close();
										ClientStatic.CP.CallCenter_Project_SaveProjectUserResults(existing_tp.Id, results);
									}
									catch(Exception exc) { ClientStatic.Log(exc); }

									existing_tp.ExportString = "";
								}
								// When Data was read only the decoded project is saved; otherwise
								// tp is saved with the attribute values, a blank description and
								// the current time as creation date.
								ClientStatic.CP.CallCenter_Project_Save(existing_tp);
								updated = true;
							}

						}

						//иначе сохраняем по описанному выше принципу
						if(!updated)
						{
							ClientStatic.CP.CallCenter_Project_Save(tp);
						}

						//*****************************************************************
						// Читаем информацию об абонентских таблицах
						//*****************************************************************
						xmlreader.Read();
						// The next element must be Lists; Count stays 0 when the first attribute
						// is missing or not Count, and then no list is read. A non-numeric Count
						// throws and the file counts as skipped.
						while(!xmlreader.EOF && xmlreader.NodeType != XmlNodeType.Element) { xmlreader.Read(); }
						if(xmlreader.Name.ToLower() != "lists") { xmlreader.Close(); ClientStatic.Notify.ShowError(incorrectfile); break; }

						int cnt = 0;
						if(xmlreader.AttributeCount > 0)
						{
							xmlreader.MoveToFirstAttribute();
							if(xmlreader.LocalName == "Count") { cnt = int.Parse(xmlreader.Value); }
						}

						for(int i = 0; i < cnt; i++)
						{
							// Данные об одной абонетской таблице
							xmlreader.Read();
							while(!xmlreader.EOF && xmlreader.NodeType != XmlNodeType.Element) { xmlreader.Read(); }
							// The reader now sits on List_NN; two Reads reach the Base64 text
							// inside its Data child.
							xmlreader.Read(); xmlreader.Read();
							string str = xmlreader.Value;
							ms = new MemoryStream(Convert.FromBase64String(str));

							CTaskListInfo listinfo = new CTaskListInfo();
							listinfo.FromXml(ms);
							ms.Close();

							if(listinfo != null)
							{
								// These three types are saved together with rows from
								// ListInfo/<id>.xml, and are skipped entirely if the ListInfo
								// folder is absent; a file with no table gives an empty DataTable.
								// Other types are saved from the description alone.
								if(listinfo.Type == ETaskListType.Normal || listinfo.Type == ETaskListType.Query || listinfo.Type == ETaskListType.Mix)
								{
									//такие таблицы мы не добвляем,загружаем файл таблицы и делаем из них сохрание на основе файла
									if(Directory.Exists(listdirpath))
									{
										DataSet ds = new DataSet();
										ds.ReadXml(listdirpath + Path.DirectorySeparatorChar + listinfo.Id.ToString() + ".xml");
										DataTable dt;
										if(ds.Tables.Count > 0) { dt = ds.Tables[0]; }
										else { dt = new System.Data.DataTable(); }

										ClientStatic.CP.CallCenter_List_Save(listinfo, tp.Id, dt);
									}
								}
								else { ClientStatic.CP.CallCenter_List_Save(listinfo, tp.Id); }
							}
						}

						//*****************************************************************
						// Загружаем и сохраняем архив сценариев
						//*****************************************************************
						string scriptsfile = tempdir + Path.DirectorySeparatorChar + "scr.zip";
						// Scripts are optional: without scr.zip nothing is sent. The archive goes
						// to the server with this file's format type and is also unpacked into the
						// project's local working folder, the folder RemoveProject deletes.
						if(File.Exists(scriptsfile))
						{
							CFileData scriptsarchive = ClientStatic.GetFileFromPath(scriptsfile);
							ClientStatic.CP.CallCenter_Project_SetScriptsArchive(tp.Id, scriptsarchive, imptype);

							//Cоздаем рабочую директорию проекта и распаковываем в нее сценарии
							string prpath = Path.Combine(LanvariaApp.WorkDirectory, StaticFunctions.GetProjectPath(tp.Id));
							if(!Directory.Exists(prpath)) { Directory.CreateDirectory(prpath); }

							switch(imptype)
							{
								case 1:
									CabCompressor.Extract(scriptsfile, prpath);
									break;
								case 2:
									FolderCompressor.Decode(scriptsfile, prpath, 123);
									break;
								case 3:
									ZipLib.UnZip(scriptsfile, prpath);
									break;
							}
						}

						//*****************************************************************
						// Загружаем и сохраняем задачи
						//*****************************************************************
                        string xmltype = "";
						// TasksCall must follow Lists; otherwise an error is shown and the file
						// loop ends as described above.
						xmlreader.Read();
						while(!xmlreader.EOF && xmlreader.NodeType != XmlNodeType.Element) { xmlreader.Read(); }
						xmltype = xmlreader.Name.ToLower();
						if(xmltype != "taskscall") { xmlreader.Close(); ClientStatic.Notify.ShowError(incorrectfile); break; }

						cnt = 0;
						// прочитаем кол-во задач
						if(xmlreader.AttributeCount > 0)
						{
							xmlreader.MoveToFirstAttribute();
							if(xmlreader.LocalName == "Count") { cnt = int.Parse(xmlreader.Value); }
						}

						for(int i = 0; i < cnt; i++)
						{
							//данные об одноой задаче обзвона
							xmlreader.Read();
							while(!xmlreader.EOF && xmlreader.NodeType != XmlNodeType.Element) { xmlreader.Read(); }
							xmlreader.Read(); xmlreader.Read();
							string str = xmlreader.Value;
							ms = new MemoryStream(Convert.FromBase64String(str));

							Task task = new Task();
							task.FromXml(ms);
							ms.Close();

							// Before creation each call task is made inactive and stripped of
							// supervisors, operators and external lines unknown here. The loops
							// run backwards so RemoveAt never shifts an entry still to be checked:
							// removing index 2 of 4 leaves 0 and 1 in place.
							if(task != null)
							{
								//создаем задачу
								task.Active = false;

								//берем список супервайзеров задачи. выполняем проверку каждого в базу. если нужного нет, удаляем
								//его из списка
								for(int k = task.Parameters.Supervisors.Count - 1; k >= 0; k--)
								{
									Guid operid = task.Parameters.Supervisors[k];
									if(!_usersHash.Contains(operid))
									{
										task.Parameters.Supervisors.RemoveAt(k);
									}
								}

								//берем список операторов задачи. выполняем проверку каждого в базу. если нужного нет, удаляем
								//его из списка
								for(int k = task.Parameters.Operators.Count - 1; k >= 0; k--)
								{
									Guid operid = task.Parameters.Operators[k];
									if(!_usersHash.Contains(operid))
									{
										task.Parameters.Operators.RemoveAt(k);
									}
								}

								//берем список линий задачи. выполняем проверку каждого в базу. если нужного нет, удаляем
								//его из списка
								for(int k = task.Parameters.AvailableExtLines.Count - 1; k >= 0; k--)
								{
									Guid lineid = task.Parameters.AvailableExtLines[k];
									if(!_linesHash.Contains(lineid))
									{
										task.Parameters.AvailableExtLines.RemoveAt(k);
									}
								}

								//после обработки всех id создаем задачу
								ClientStatic.CP.CCTask_Create(task);
							}
						}

                        xmlreader.Read();
                        while(!xmlreader.EOF && xmlreader.NodeType != XmlNodeType.Element) { xmlreader.Read(); }
                        xmltype = xmlreader.Name.ToLower();
                        // Text tasks accept either TasksText, as written by ExportThreadFunc, or
                        // TasksSms; their ids are not filtered, only Active is cleared.
                        if(xmltype != "taskssms" && xmltype != "taskstext") { xmlreader.Close(); ClientStatic.Notify.ShowError(incorrectfile); break; }

                        cnt = 0;
                        // прочитаем кол-во задач
                        if(xmlreader.AttributeCount > 0)
                        {
                            xmlreader.MoveToFirstAttribute();
                            if(xmlreader.LocalName == "Count") { cnt = int.Parse(xmlreader.Value); }
                        }

                        for(int i = 0; i < cnt; i++)
                        {
                            //данные об одноой задаче рассылки
                            xmlreader.Read();
                            while(!xmlreader.EOF && xmlreader.NodeType != XmlNodeType.Element) { xmlreader.Read(); }
                            xmlreader.Read(); xmlreader.Read();
                            string str = xmlreader.Value;
                            ms = new MemoryStream(Convert.FromBase64String(str));

                            TextTask tt = new TextTask();
                            tt.FromXml(ms);
                            ms.Close();

                            if(tt != null)
                            {
                                //создаем задачу
                                tt.Active = false;
                                ClientStatic.CP.CCTask_Create(tt);
                            }
                        }

						xmlreader.Close();
						xmlreader = null;
						// Only the last successfully imported project is remembered for focusing
						// after the refresh.
						m_JustImported = tp.Id;
						impcount++;
					}
					catch(Exception ex)
					{
						// This file counts as skipped; its temp folder is still deleted in
						// finally.
						ClientStatic.Log("Project import", ex);
						ClientStatic.Notify.Hide(noteid);
						ClientStatic.Timeout(100);

						notepattern = "При импорте проекта '{0}' возникли ошибки";
						notepattern = Lang.Get(m_LangPref + "notify.importerror", notepattern);
						notepattern = string.Format(notepattern, Path.GetFileNameWithoutExtension(m_ImportFilenames[fc]));
						ClientStatic.Notify.ShowError(notepattern);
						errcount++;
					}
					finally
					{
						// Closes a reader left open by an exception; after a successful file it is
						// already null.
						if(xmlreader != null) { xmlreader.Close(); }
						try { Directory.Delete(tempdir, true); } catch(Exception exc) { ClientStatic.Log(exc); }
					}

				}//for m_ImportFilenames

				ClientStatic.Notify.Hide(noteid);
				ClientStatic.Timeout(100);
				// Summary: with no failures 'Projects: n'; otherwise loaded and skipped counts,
				// e.g. 3 files with one failing give 2 and 1. The refresh that follows is queued
				// with BeginInvoke, because WinForms controls must be updated on the thread that
				// owns them.
				if(errcount == 0)
				{
					notepattern = "Импорт успешно завершен.\nПроектов: {0}";
					notepattern = Lang.Get(m_LangPref + "notify.importsuccess", notepattern);
					notepattern = string.Format(notepattern, impcount.ToString());
					ClientStatic.Notify.ShowInfo(notepattern);
				}
				else
				{
					notepattern = "Импорт завершен.\nУспешно загружено: {0}\nПропущено: {1}";
					notepattern = Lang.Get(m_LangPref + "notify.importfinish", notepattern);
					notepattern = string.Format(notepattern, impcount.ToString(), errcount.ToString());
					ClientStatic.Notify.ShowWarning(notepattern);
				}

				//обновим локальный lst
				this.BeginInvoke((MethodInvoker)delegate() { RefreshData(); });
			}
			finally
			{
				// Clearing m_ImportThread lets ImportProject start a new import.
				m_ImportThread = null;
				m_ImportFilenames = null;
			}
		}

		#region service
		/// <summary>
		/// True while RefreshData rebinds the grid, so focus changes caused by the rebind do not
		/// touch the delete button or the registry.
		/// </summary>
		bool selfprojectchanged = false;

		void RefreshData()
		{
			selfprojectchanged = true;
			try
			{
				// Privileges come as one table keyed by project id; a row whose id is missing from
				// it gets null.
				List<TaskProject> items = ClientStatic.CP.CallCenter_Project_GetAllViewed();
				Hashtable UserPrivileges = ClientStatic.CP.CallCenter_Project_GetMyPrivileges();

				ArrayList gr = new ArrayList();
				foreach(TaskProject item in items)
				{
					CProjectRow row = new CProjectRow(item);
					row.UserPrivileges = UserPrivileges[row.Id] as Hashtable;
					gr.Add(row);
				}

				//-----------------------------------------------------------
				try
				{
					grdProjects.BeginDataUpdate();
					gridRows = gr;
					grdProjects.DataSource = gridRows;
					// Cleared before focusing, so a focus change raised by the code below is
					// handled normally.
					selfprojectchanged = false;
					// A just-imported project takes priority over the stored focus and is used
					// only once; a stored value that isn't a Guid leaves Guid.Empty.
					Guid focusedproject = m_JustImported;
					if(focusedproject != Guid.Empty) { m_JustImported = Guid.Empty; }
					else
					{
						try { focusedproject = new Guid(ClientStatic.Registry_GetString("FocusedProject", Guid.Empty.ToString())); }
						catch { }
					}
					int nFocusedRowHandle = grdProjects.LocateByValue(0, gridColumnId, focusedproject);
					// If the project is not found, row 0 is focused; an empty grid gets no focus.
					if(grdProjects.RowCount > 0) { grdProjects.FocusedRowHandle = (nFocusedRowHandle < 0) ? 0 : nFocusedRowHandle; }
				}
				finally
				{ grdProjects.EndDataUpdate(); }
				//-----------------------------------------------------------
				
			}
			catch(Exception ex)
			{
				ClientStatic.Log("CCProjects", ex);
			}
			finally
			{
				selfprojectchanged = false;
			}
		}

		//внешний запрос сфокусировать в таблице заданный проект
		public void Locate(Guid idproject)
		{
			// Stored first, so a later RefreshData restores the same project.
			ClientStatic.Registry_Set("FocusedProject", idproject.ToString());
			grdProjects.FocusedRowHandle = grdProjects.LocateByValue(0, gridColumnId, idproject);
		}

		private void Popup_Popup(object sender, EventArgs e)
		{
			int handle = grdProjects.FocusedRowHandle;
			bool visiblemenu = (handle >= 0);
			// Delete keeps the rights-based visibility set in the constructor. Export
			// and Delete are hidden when no row has focus.
			miDelete.Visible = visiblemenu && ClientStatic.User.RightIsSet("CCProjects_Delete");
			miExport.Visible = visiblemenu;
		}

		private void miEdit_Click(object sender, EventArgs e) { ModifyProject(); }
		private void miAdd_Click(object sender, EventArgs e) { CreateProject(); }
		private void miDelete_Click(object sender, EventArgs e) { RemoveProject(); }
		private void miExport_Click(object sender, EventArgs e) { ExportProject(); }
		private void miImport_Click(object sender, EventArgs e) { ImportProject(); }
		#endregion

		#region Рисовалка
		/// <summary>
		/// Count columns show in dim gray when the project has none of that item; other columns
		/// keep their default look.
		/// </summary>
		void grdProjects_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
		{
			if(e.Column == colTasks)
			{
				CProjectRow row = grdProjects.GetRow(e.RowHandle) as CProjectRow;
				if(row != null && row.TaskCount <= 0) { e.Appearance.ForeColor = System.Drawing.Color.DimGray; }
			}
			if(e.Column == colLists)
			{
				CProjectRow row = grdProjects.GetRow(e.RowHandle) as CProjectRow;
				if(row != null && row.ListCount <= 0) { e.Appearance.ForeColor = System.Drawing.Color.DimGray; }
			}
			if(e.Column == colScripts)
			{
				CProjectRow row = grdProjects.GetRow(e.RowHandle) as CProjectRow;
				if(row != null && row.ScriptCount <= 0) { e.Appearance.ForeColor = System.Drawing.Color.DimGray; }
			}
		}
		#endregion
		
		void grdProjects_SelectedIndexChanged(object sender, galriTra.Controls.OGrid2.FocusedRowChangedEventArgs e)
		{
			// Ignores focus changes while RefreshData rebinds, and handles that have no row.
			if(selfprojectchanged) { return; }
			if(e.FocusedRowHandle < 0) { return; }
			CProjectRow row = grdProjects.GetRow(e.FocusedRowHandle) as CProjectRow;
			if(row == null) { return; }

			// Delete is enabled for a freshly created project or when the user holds the
			// project-edit privilege; RemoveProject checks the privilege again before deleting.
			bool allow = (((row != null) && row.Project.IsJustCreated) 
						|| (row.UserPrivileges.Contains(PolicyConstants.PrivilegeId_ProjectEdit)));

			buttonBar.ChangeButtonEnable(3, allow);

			// Saved so RefreshData can focus the same project next time.
			ClientStatic.Registry_Set("FocusedProject", row.Id.ToString());
		}

		#endregion
	}
}
