/*
 * Lets the user pick a plugin module and then one of its forms, components or WebCRM forms, in a
 * two-tab dialog. The first tab lists modules in grdList: the WebCRM entry, the locally checked
 * plugin infos, or both, depending on ExpectedModuleType. Opening the second tab loads the chosen
 * module's forms into grdForms, from WebCRM items or from plugin XML filtered by the expected
 * type. m_Selected holds the current module and form and is updated by focus changes and
 * double-clicks. m_SetAtStart keeps the value passed to Selected so other rows can be drawn gray.
 * m_CanChange stays false while a grid is reloaded, so the row handlers ignore the focus changes
 * the reload causes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using System.IO;
using lanvaria.Objects;
using lanvaria.Classes;
using lanvaria.Plugins;

namespace galriTra.Management.ScriptRedactors.Common
{
	/// <summary>
	/// Form for choosing a plugin module and its form
	/// </summary>
	public class PluginModuleForm : PropertyForm
	{
		// == members ==
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaLabel lblHeader;
		private System.Windows.Forms.Panel ListPanel;
		private System.Windows.Forms.Panel FormPanel;
		private galriTra.Controls.lanvariaLabel lblHeader2;
		public ArgumentForm ArgForm;
		public CScriptHandle ScriptH;
		/// <summary>
		/// Gate for the grid focus and double-click handlers; they return at once while it is
		/// false.
		/// </summary>
		private bool m_CanChange;
		/// <summary>
		/// Copy of the value given to Selected; only the cell painters read it, to gray out rows
		/// that differ from it.
		/// </summary>
		private CPluginModuleForm m_SetAtStart;
		/// <summary>
		/// Working choice: a module plus an optional form; the row handlers replace its parts as
		/// the user moves through the grids.
		/// </summary>
		private CPluginModuleForm m_Selected;
		private galriTra.Controls.lanvariaGridUI grdForms;
		private galriTra.Controls.lanvariaGridUI grdList;
		protected EColorGroup m_ColorGroup;
		private CDataColumn colId;
		private CDataColumn colName;
		private CDataColumn colVersion;
		private CDataColumn colDescription;
		private CDataColumn colState;
		private CDataColumn colFId;
		private CDataColumn colFName;
		private CDataColumn colFDescription;
		/// <summary>
		/// The list currently bound to grdList: the WebCRM entry first, when present, then the
		/// plugin infos.
		/// </summary>
		private ArrayList m_ViewedModuleList;
		private IList m_ViewedFormList;

		/// <summary>
		/// Селект
		/// </summary>
		public CPluginModuleForm Selected
		{
			get
			{
				return m_Selected;
			}
			set
			{
				// Handlers stay disabled from here until UpdateModuleData or UpdateFormData sets
				// the flag back to true.
				m_CanChange = false;
				if(value != null)
				{
					// Two separate copies are taken so that edits to m_Selected never change the
					// start value used for painting.
					m_Selected = (CPluginModuleForm)value.GetAnotherExample();
					m_SetAtStart = (CPluginModuleForm)value.GetAnotherExample();
				}
				else
				{
					m_Selected = new CPluginModuleForm();
					m_SetAtStart = new CPluginModuleForm();
				}

				// Focuses the row whose hidden Id column equals the chosen module's id.
				int index = grdList.LocateByValue(0, colId, m_Selected.Module.Id);
				
				grdList.FocusedRowHandle = index;
				
				// Only this setter and the constructor call UpdateTab, so ExpectedModuleType must
				// be set before Selected for the caption and tabs to match it.
				UpdateTab();
			}
		}

        /// <summary>
        /// Тип модуля данных
        /// </summary>
        public int ExpectedModuleType
        {
            // Setting this does not refresh the tabs or lists; -1, the default, makes
            // UpdateModuleData load nothing.
            get { return m_ExpectedModuleType; }
            set { m_ExpectedModuleType = value; }
        }
        /// <summary>
        /// Тип формы
        /// </summary>
        private int m_ExpectedModuleType = -1;
        /// <summary>
        /// Префикс для обращения к локализации
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.plugins.";

		public PluginModuleForm(EColorGroup cg)
		{
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();
			// Runs while m_ExpectedModuleType is still -1, so the default caption and tabs are
			// built here.
			UpdateTab();
			m_ColorGroup = cg;
			// The client colour tables are indexed by the numeric value of the colour group.
			Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
			BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
			grdList.ColorGroup = m_ColorGroup;
			grdForms.ColorGroup = m_ColorGroup;
			UpdateSizes();
		}

		private void InitializeGridControl()
		{
			// The second argument of each column is the row property it shows; the Id columns are
			// hidden and serve only for lookups by value.
			colId = new CDataColumn("", "Id");
            colId.Visible = false;
            colName = new CDataColumn("", "Name");
            colName.Width = 100;
            colVersion = new CDataColumn("", "Version");
            colVersion.Width = 50;
            colDescription = new CDataColumn("", "Description");
            colDescription.Width = 200;
            // The state column shows the plugin info's StateInfo property, not the raw State value
            // that the painter checks.
            colState = new CDataColumn("", "StateInfo");
            colState.Width = 100;

            grdList.Columns = new CDataColumn[] 
            {
                colId,
                colName,
                colVersion,
                colDescription,
                colState
            };
			// Both grids are sorted by name, so row handles follow that order and not the order of
			// the bound list.
			grdList.SortColumn(colName, true);
			grdList.DoubleClick += grdList_DoubleClick;
			grdList.CustomDrawCell += grdList_CustomDrawCell;
			grdList.FocusedRowChanged += grdList_SelectedIndexChanged;

			colFId = new CDataColumn("", "Id");
			colFId.Visible = false;
			colFName = new CDataColumn("", "Name");
			colFName.Width = 100;
			colFDescription = new CDataColumn("", "Description");
			colFDescription.Width = 200;

            grdForms.Columns = new CDataColumn[] 
            {
				colFId,
                colFName,
                colFDescription
            };
			grdForms.SortColumn(colFName, true);
			grdForms.DoubleClick += grdForms_DoubleClick;
			grdForms.CustomDrawCell += grdForms_CustomDrawCell;
			grdForms.FocusedRowChanged += grdForms_SelectedIndexChanged;
		}

		
		/// <summary>
		/// Releases the designer component container, then lets the base form dispose its controls.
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
			this.ListPanel = new System.Windows.Forms.Panel();
			this.lblHeader = new galriTra.Controls.lanvariaLabel();
			this.grdList = new galriTra.Controls.lanvariaGridUI();
			this.FormPanel = new System.Windows.Forms.Panel();
			this.lblHeader2 = new galriTra.Controls.lanvariaLabel();
			this.grdForms = new galriTra.Controls.lanvariaGridUI();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			this.ListPanel.SuspendLayout();
			this.FormPanel.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(510, 50);
			// 
			// BtnOk
			// 
			this.BtnOk.Location = new System.Drawing.Point(263, 353);
			this.BtnOk.Name = "BtnOk";
			// 
			// BtnCancel
			// 
			this.BtnCancel.Location = new System.Drawing.Point(375, 353);
			this.BtnCancel.Name = "BtnCancel";
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(20, 329);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(465, 2);
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.FormPanel);
			this.MainPanel.Controls.Add(this.ListPanel);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(506, 281);
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(510, 398);
			// 
			// ListPanel
			// 
			this.ListPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ListPanel.Controls.Add(this.grdList);
			this.ListPanel.Controls.Add(this.lblHeader);
			this.ListPanel.Location = new System.Drawing.Point(16, 8);
			this.ListPanel.Name = "ListPanel";
			this.ListPanel.Size = new System.Drawing.Size(472, 272);
			this.ListPanel.TabIndex = 3;
			// 
			// lblHeader
			// 
			this.lblHeader.AutoSize = true;
			this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader.Location = new System.Drawing.Point(8, 8);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(289, 16);
			this.lblHeader.TabIndex = 3;
			this.lblHeader.Text = "#Выберите один из подключенных внешних модулей:";
			// 
			// grdList
			// 
			this.grdList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top 
				| System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grdList.BackColor = System.Drawing.Color.White;
			this.grdList.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdList.BorderWidth = 1;
			this.grdList.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.grdList.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdList.DataSource = null;
			this.grdList.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdList.HeaderHeight = 22;
			this.grdList.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grdList.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdList.LoadColumnWidthFromRegistry = true;
			this.grdList.Location = new System.Drawing.Point(8, 24);
			this.grdList.Name = "grdList";
			this.grdList.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grdList.Size = new System.Drawing.Size(440, 232);
			this.grdList.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdList.TabIndex = 8;
			this.grdList.Text = "oGrid1";
			// 
			// FormPanel
			// 
			this.FormPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.FormPanel.Controls.Add(this.grdForms);
			this.FormPanel.Controls.Add(this.lblHeader2);
			this.FormPanel.Location = new System.Drawing.Point(16, 8);
			this.FormPanel.Name = "FormPanel";
			this.FormPanel.Size = new System.Drawing.Size(472, 272);
			this.FormPanel.TabIndex = 4;
			// 
			// lblHeader2
			// 
			this.lblHeader2.AutoSize = true;
			this.lblHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader2.Location = new System.Drawing.Point(8, 8);
			this.lblHeader2.Name = "lblHeader2";
			this.lblHeader2.Size = new System.Drawing.Size(193, 16);
			this.lblHeader2.TabIndex = 4;
			this.lblHeader2.Text = "#Список диалоговых форм модуля:";
			// 
			// grdForms
			// 
			this.grdForms.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top 
				| System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grdForms.BackColor = System.Drawing.Color.White;
			this.grdForms.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdForms.BorderWidth = 1;
			this.grdForms.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.grdForms.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdForms.DataSource = null;
			this.grdForms.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdForms.HeaderHeight = 22;
			this.grdForms.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grdForms.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdForms.LoadColumnWidthFromRegistry = true;
			this.grdForms.Location = new System.Drawing.Point(8, 24);
			this.grdForms.Name = "grdForms";
			this.grdForms.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grdForms.Size = new System.Drawing.Size(456, 232);
			this.grdForms.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdForms.TabIndex = 7;
			this.grdForms.Text = "oGrid1";
			// 
			// PluginModuleForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(510, 398);
			this.Name = "PluginModuleForm";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
			this.ListPanel.ResumeLayout(false);
			this.FormPanel.ResumeLayout(false);
		}
		#endregion

		private void SetLanguage()
		{
			// Each caption is looked up under the shared prefix, and the second argument is the
			// text used when the key has no translation.
			lblHeader.Text = Lang.Get(m_LangPref + "modulelist", "Выберите один из подключенных внешних модулей:");
			colId.Caption = Lang.Get(m_LangPref + "colmoduleid", "Id");
			colName.Caption = Lang.Get(m_LangPref + "colmodulename", "Название");
			colVersion.Caption = Lang.Get(m_LangPref + "colmoduleversion", "Версия");
			colDescription.Caption = Lang.Get(m_LangPref + "colmoduledescription", "Описание");
			colState.Caption = Lang.Get(m_LangPref + "colmodulestate", "Статус");

			lblHeader2.Text = Lang.Get(m_LangPref + "formlist", "Список диалоговых форм модуля:");
			colFId.Caption = Lang.Get(m_LangPref + "colformid", "Id");
			colFName.Caption = Lang.Get(m_LangPref + "colformname", "Название");
			colFDescription.Caption = Lang.Get(m_LangPref + "colformdescription", "Описание");
		}

        /// <summary>
        /// Rebuilds the header caption and the two tabs (module, then form or component) for the
        /// expected type, and always activates the first tab.
        /// </summary>
        private void UpdateTab()
        {
            string s = "";
            switch (m_ExpectedModuleType)
            {
                // Type 2 is the only case that names the second tab and its list header as
                // components rather than forms.
                case 2:
                    Tab.Caption = Lang.Get(m_LangPref + "header_scrcomponent", "Внешний компонент (plugin)");
                    Tab.ClearTabs();
                    s = Lang.Get(m_LangPref + "tabmodule", "Модуль");
                    Tab.AddTab(s);
                    s = Lang.Get(m_LangPref + "tabcomponent", "Компонент");
                    Tab.AddTab(s);
                    Tab.ActiveTabIndex = 0;
                    lblHeader2.Text = Lang.Get(m_LangPref + "componentlist", "Список компонентов модуля:");
                    break;

                case 3:
                    Tab.Caption = Lang.Get(m_LangPref + "header_visualform", "Внешняя форма (webcrm/plugin)");
                    Tab.ClearTabs();
                    s = Lang.Get(m_LangPref + "tabmodule", "Модуль");
                    Tab.AddTab(s);
                    s = Lang.Get(m_LangPref + "tabform", "Форма");
                    Tab.AddTab(s);
                    Tab.ActiveTabIndex = 0;
                    lblHeader2.Text = Lang.Get(m_LangPref + "formlist", "Список диалоговых форм модуля:");
                    break;

                case 4:
                    Tab.Caption = Lang.Get(m_LangPref + "header_webcrmform", "Форма WebCRM");
                    Tab.ClearTabs();
                    s = Lang.Get(m_LangPref + "tabmodule", "Модуль");
                    Tab.AddTab(s);
                    s = Lang.Get(m_LangPref + "tabform", "Форма");
                    Tab.AddTab(s);
                    Tab.ActiveTabIndex = 0;
                    lblHeader2.Text = Lang.Get(m_LangPref + "formlist", "Список диалоговых форм модуля:");
                    break;

                default:
                    Tab.Caption = Lang.Get(m_LangPref + "header", "Внешняя форма (plugin)");
                    Tab.ClearTabs();
                    s = Lang.Get(m_LangPref + "tabmodule", "Модуль");
                    Tab.AddTab(s);
                    s = Lang.Get(m_LangPref + "tabform", "Форма");
                    Tab.AddTab(s);
                    Tab.ActiveTabIndex = 0;
                    lblHeader2.Text = Lang.Get(m_LangPref + "formlist", "Список диалоговых форм модуля:");
                    break;
            }
        }

		/// <summary>
		/// Switching tabs reloads the data of the tab being shown and swaps the two overlapping
		/// panels, which share the same location and size.
		/// </summary>
		protected override void Tab_TabChange(object sender, EventArgs e)
		{
			switch(Tab.ActiveTabIndex)
			{
				case 0:
					UpdateModuleData();
					ListPanel.Visible = true;
					FormPanel.Visible = false;
					break;
				
				case 1:
					// Forms are fetched again every time this tab opens; a null result means the
					// source could not be reached, not that it has no forms.
					IList forms = GetFormsFromModule(m_Selected.Module.Id);
					if(forms == null)
					{
						string smes = "";
						if(m_Selected.Module.Id == CPluginModuleForm.WebCrmGuid)
						{
							smes = "Отсутствует подключение к WebCRM";
							smes = Lang.Get(m_LangPref + "notify.webcrmnotconnected", smes);
						}
						else
						{
							smes = "Модуль не загружен";
							smes = Lang.Get(m_LangPref + "notify.notloaded", smes);
						}
						ClientStatic.Notify.ShowWarning(smes);
						// The warning is shown and the dialog goes back to the module tab, leaving
						// the form panel hidden.
						Tab.ActiveTabIndex = 0;
						return;
					}
					
					UpdateFormData(forms);
					FormPanel.Visible = true;
					ListPanel.Visible = false;
					break;
			}
		}

		/// <summary>
		/// Rebuilds the module list for the expected type and then restores focus to the previously
		/// chosen module when it is still listed.
		/// </summary>
		private void UpdateModuleData()
		{
			if(m_ExpectedModuleType == -1)
				return;

			m_CanChange = false;
			
			CGuidString old = null;
			if(m_Selected != null)
				old = (CGuidString)m_Selected.Module.GetAnotherExample();

			grdList.BeginDataUpdate();
			try
			{
				ArrayList arr = new ArrayList();
				// Types 3 and 4 add a synthetic WebCRM entry with the fixed WebCRM id, always
				// marked Enabled; null name or version become empty strings.
				if(m_ExpectedModuleType == 3 ||
					m_ExpectedModuleType == 4)
				{
					//add webcrm
					CPluginInfo info = new CPluginInfo();
					info.Name = ClientStatic.CP.Admin_WebCrm_GetName();
					if(info.Name == null)
						info.Name = "";

					info.Version = ClientStatic.CP.Admin_WebCrm_GetVersion();
					if(info.Version == null)
						info.Version = "";
					
					info.Id = CPluginModuleForm.WebCrmGuid;
					info.Description = "";
					info.State = CPluginInfo.EState.Enabled;
					
					arr.Add(info);
				}
				// Type 4 lists only the WebCRM entry; every other type appends the plugin infos
				// after updating their local state.
				if(m_ExpectedModuleType != 4)
				{
					ArrayList infos = ClientStatic.GetPluginInfos();
					UpdateInfoByLocal(infos);

					arr.AddRange(infos);
				}

				m_ViewedModuleList = arr;
				grdList.DataSource = m_ViewedModuleList;
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
			finally
			{
				grdList.EndDataUpdate();
				if(m_Selected != null)
				{
					// The saved module is put back before searching, so the lookup uses the choice
					// made before the reload.
					m_Selected.Module = old;

					// For example, when the old id is missing from a three-row list, row 0 gets
					// focus and becomes the selected module; with no rows, the unfound handle is
					// kept.
					int index = grdList.LocateByValue(0, colId, m_Selected.Module.Id);
					if(grdList.IsValidRowHandle(index))
					{
						grdList.FocusedRowHandle = index;
					}
					else if(grdList.IsValidRowHandle(0))
					{
						grdList.FocusedRowHandle = 0;
						CPluginInfo info = grdList.GetRow(0) as CPluginInfo;
						m_Selected.Module = new CGuidString(info.Id, info.Name);
					}
					else
					{
						grdList.FocusedRowHandle = index;
					}
				}
				m_CanChange = true;
			}
		}
		
		/// <summary>
		/// Refreshes the version and state of each plugin info in place from its local loader,
		/// trying to load the assembly from the plugin directory when none is registered.
		/// </summary>
		private void UpdateInfoByLocal(ArrayList plugins)
		{
			for(int i = 0; i < plugins.Count; i++)
			{
				CPluginInfo info = plugins[i] as CPluginInfo;
				// An existing loader for the id means the plugin is already loaded, so the file
				// checks are skipped.
				PluginLoader loader = PluginWrapper.GetPluginLoader(info.Id);
				if(loader == null)
				{
					string path = LanvariaApp.PluginDirectory;
					// info.Path is relative to the plugin directory.
					path = Path.Combine(path, info.Path);
					if(File.Exists(path))
					{
						int logMode = PluginWrapper.DefaultRegLoadType;
						loader = PluginWrapper.GetPluginLoader(path, logMode, (int)info.LogMode);
						if(loader == null)
						{
							string err = "";
							// When loading by path fails, the assembly check maps its result code
							// to a state; codes not listed leave the state as it was.
							int iRes = PluginWrapper.CheckAssemblyState(path, logMode, ref err);
							switch(iRes)
							{
								case PluginWrapper.CAC_NoError:
									info.State = CPluginInfo.EState.NotInitialized;
									break;
								case PluginWrapper.CAC_ResolveEventException:
								case PluginWrapper.CAC_PluginIdNotMatch:
								case PluginWrapper.CAC_FileNameNotFormatted:
									info.State = CPluginInfo.EState.Damaged;
									break;
								case PluginWrapper.CAC_PlatformNotMatch:
								case PluginWrapper.CAC_CfgVarIsEmpty:
									info.State = CPluginInfo.EState.Unavailable;
									break;
							}
						}
					}
					else
					{
						// A missing file is shown as not initialized, not as damaged.
						info.State = CPluginInfo.EState.NotInitialized;
					}
				}
				// Any loader, found by id or loaded by path, marks the plugin Enabled and takes
				// the version the loader reports.
				if(loader != null)
				{
					string vers = loader.GetModuleVersion();
					info.Version = vers;
					info.State = CPluginInfo.EState.Enabled;
				}
			}
		}

		/// <summary>
		/// Binds the given forms to grdForms and focuses the row of the previously chosen form, or
		/// the first row when no form had been chosen.
		/// </summary>
		private void UpdateFormData(IList forms)
		{
			m_CanChange = false;

			CTypeKeyValue old = null;
			if(m_Selected != null && m_Selected.Form != null)
				old = (CTypeKeyValue)m_Selected.Form.GetAnotherExample();

			try
			{
				grdForms.BeginDataUpdate();
				m_ViewedFormList = forms;
				grdForms.DataSource = m_ViewedFormList;				
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
			finally
			{
				grdForms.EndDataUpdate();
				if(m_Selected != null)
				{
					m_Selected.Form = old;
					int index = 0;
					if(old != null && old.Key != null)
					{
						// WebCRM form keys are compared as stored, while plugin form ids are
						// Guids, so the saved key is parsed from its string form.
						if(m_Selected.Module.Id == CPluginModuleForm.WebCrmGuid)
							index = grdForms.LocateByValue(0, colFId, old.Key);
						else
							index = grdForms.LocateByValue(0, colFId, new Guid(old.Key.ToString()));
					}
					// When the saved key is not found, the focus is not changed.
					if(index >= 0)
						grdForms.FocusedRowHandle = index < 0 ? 0 : index;
				}
				
				m_CanChange = true;
			}
		}

		/// <summary>
		/// Returns the module's form list, or null when the WebCRM items or the plugin's form XML
		/// cannot be obtained.
		/// </summary>
		private IList GetFormsFromModule(Guid idmodule)
		{
			if(idmodule == CPluginModuleForm.WebCrmGuid)
			{
				ArrayList formsItems = ClientStatic.CP.Admin_WebCrmDynamicItems_GetAll();
				if(formsItems == null)
					return null;

				ArrayList res = new ArrayList();
				for(int i = 0; i < formsItems.Count; i++)
				{
					IWebCrmItemInfo info = formsItems[i] as IWebCrmItemInfo;
					// WebCRM items are wrapped so that they expose the Id, Name and Description
					// properties the form columns read.
					CShownFormItem item = new CShownFormItem(info.Key, info.Name, info.Description);
					res.Add(item);
				}
				return res;

			}
			else
			{
				string xmlforms;
				if(!plugin_GetForms(idmodule, out xmlforms))
					return null;

				ArrayList list = new ArrayList();
				// Each item set in the XML describes one form; item keys are matched
				// case-insensitively and some have several accepted spellings.
				CMapperXmlItemSetCollection col = CMapperXmlItemSetCollection.FromXml(xmlforms);
				if(col != null)
				{
					for(int i = 0; i < col.Count; i++)
					{
						CMapperXmlItemSet set = col[i];

						CPluginFormInfo info = new CPluginFormInfo();
						try
						{
							for(int k = 0; k < set.Count; k++)
							{
								CMapperXmlItem item = set[k];

								string s1 = "";
								string s2 = "";
								switch(item.Key.ToLower())
								{
									case "id":
										s1 = CMapperXmlItem.GetValueName(item);
										// An id that is not a valid Guid throws here; the catch
										// below logs it and skips only this set.
										info.Id = new Guid(s1);
										break;

									case "name":
									case "caption":
										s1 = CMapperXmlItem.GetNameValue(item);
										info.Name = s1;
										break;

									case "description":
									case "descr":
									case "desc":
										s1 = CMapperXmlItem.GetNameValue(item);
										info.Description = s1;
										break;

									case "control":
									case "controltype":
										s1 = CMapperXmlItem.GetValueName(item).ToLower();
										s2 = CMapperXmlItem.GetNameValue(item).ToLower();
										double d5 = 0;
										// A number is truncated to int, for example "1.7" becomes
										// 1; otherwise the words form, control and none map to 0,
										// 1 and 2, and any other text leaves the control type
										// unchanged.
										if(double.TryParse(s1, System.Globalization.NumberStyles.Any, null, out d5))
										{
											info.ControlType = (int)(d5);
										}
										else if(s1 == "form")
										{
											info.ControlType = 0;
										}
										else if(s1 == "control")
										{
											info.ControlType = 1;
										}
										else if(s1 == "none")
										{
											info.ControlType = 2;
										}
										break;

									case "module":
									case "moduletype":
										s1 = CMapperXmlItem.GetValueName(item).ToLower();
										s2 = CMapperXmlItem.GetNameValue(item).ToLower();
										int iRes = -1; // default
										// The value part is tried first; the name part is used
										// only when the value part matches no known module type.
										switch(s1)
										{
											case "0":
											case "dialog":
												iRes = 0;
												break;
											case "1":
											case "crm":
											case "module":
												iRes = 1;
												break;
											case "2":
											case "scriptcomponent":
											case "component":
												iRes = 2;
												break;
											case "3":
											case "dynamicmethod":
											case "method":
												iRes = 3;
												break;
										}
										if(iRes >= 0)
										{
											info.ModuleType = iRes;
										}
										else
										{
											switch(s2)
											{
												case "0":
												case "dialog":
													iRes = 0;
													break;
												case "1":
												case "crm":
												case "module":
													iRes = 1;
													break;
												case "2":
												case "scriptcomponent":
												case "component":
													iRes = 2;
													break;
												case "3":
												case "dynamicmethod":
												case "method":
													iRes = 3;
													break;
											}
											if(iRes >= 0)
											{
												info.ModuleType = iRes;
											}
										}
										break;
								}
							}

							// Expected types up to 2 keep only forms of exactly that module type;
							// type 3 keeps type 3 entries and type 0 entries whose control type is
							// 0; any other expected type keeps nothing here.
							if(m_ExpectedModuleType <= 2)
							{
								if(info.ModuleType == m_ExpectedModuleType)
									list.Add(info);
							}
							else if(m_ExpectedModuleType == 3)
							{
								if(info.ModuleType == 3)
									list.Add(info);
								else if(info.ModuleType == 0
									&& info.ControlType == 0)
									list.Add(info);
							}
						}
						catch(Exception ex)
						{
							// The whole XML is logged with the exception so the faulty set can be
							// found.
							ClientStatic.Log(ex.ToString() + "\nПолучение информации о формах:\n" + xmlforms);
						}
					} //for
				} //if

				return list;
			}
		}
        /// <summary>
        /// Получить формы модуля
        /// </summary>
		private bool plugin_GetForms(Guid idmodule, out string xmlforms)
		{
			xmlforms = "";
			// Modules marked as server-side are asked on the server first; when that fails, or the
			// module is local, the local loader is used.
			bool bIsServer = ClientStatic.GetPluginDestinationIsServer(idmodule);
			if (bIsServer == true)
			{
				bool bOkCli	=	ClientStatic.CP.Plugin_GetForms(idmodule, out xmlforms);
				if(bOkCli)
					return true;
			}

			// plugin
			PluginLoader loader = PluginWrapper.GetPluginLoader(idmodule); 
			// Without a loader the call fails and xmlforms stays empty.
			if(loader == null)
				return false;

			xmlforms = loader.GetForms();
			return true;
		}

		/// <summary>
		/// Row object for WebCRM forms, whose ids are not typed as Guid.
		/// </summary>
		private class CShownFormItem
		{
			private object m_Id;
			private string m_Name;
			private string m_Description;

			public object Id
			{
				get { return m_Id; }
				set { m_Id = value; }
			}
			public string Name
			{
				get { return m_Name; }
				set { m_Name = value; }
			}
			public string Description
			{
				get { return m_Description; }
				set { m_Description = value; }
			}

			public CShownFormItem(object id, string name, string description)
			{
				m_Id = id;
				m_Name = name;
				m_Description = description;
			}
		}

		/// <summary>
		/// Double-click on a form row: on a non-empty description cell it shows the details,
		/// anywhere else it accepts that form and closes the dialog with OK.
		/// </summary>
		private void grdForms_DoubleClick(object sender, System.EventArgs e)
		{
			if(!m_CanChange)
				return;
			Point p = ((Control)(sender)).PointToClient(Control.MousePosition);
			GridHitInfo pointHit = grdForms.CalcHitInfo(p);
			if(pointHit.InRow)
			{
				if (m_Selected.Module.Id == CPluginModuleForm.WebCrmGuid)
				{
					CShownFormItem info = grdForms.GetRow(pointHit.RowHandle) as CShownFormItem;
					string name = info.Name;
					string descr = info.Description;
					if(name == null)
						name = "";
					if(descr == null)
						descr = "";

					// A description cell whose text is empty falls through and selects the form
					// instead.
					if(pointHit.Column == colFDescription && info.Description != "")
					{
						string smes = "Название: {0}\n\n{1}";
						smes = Lang.Get(m_LangPref + "notify.formdescription", smes);
						smes = string.Format(smes, name, descr);
						lanvariaMB.ShowInfo(smes);
						return;
					}

					// The form is stored with the Guid type code in both branches, even though the
					// WebCRM key is kept as a plain object.
					m_Selected.Form = new CTypeKeyValue(CTypeKeyValue.ETypeCode.Guid, info.Id, name);

					this.DialogResult = DialogResult.OK;
					IsSelected = true;
					this.Close();
				}
				else
				{
					CPluginFormInfo info = grdForms.GetRow(pointHit.RowHandle) as CPluginFormInfo;
					string name = info.Name;
					string descr = info.Description;
					if(name == null)
						name = "";
					if(descr == null)
						descr = "";

					if(pointHit.Column == colFDescription && info.Description != "")
					{
						string smes = "Название: {0}\n\n{1}";
						smes = Lang.Get(m_LangPref + "notify.formdescription", smes);
						smes = string.Format(smes, name, descr);
						lanvariaMB.ShowInfo(smes);
						return;
					}

					m_Selected.Form = new CTypeKeyValue(CTypeKeyValue.ETypeCode.Guid, info.Id, name);

					this.DialogResult = DialogResult.OK;
					IsSelected = true;
					this.Close();
				}
			}
		}

		/// <summary>
		/// Grays every form row except the one set at start; rows are read as WebCRM items or as
		/// plugin form infos, depending on the current module.
		/// </summary>
		private void grdForms_CustomDrawCell(object sender, CustomDrawEventArgs e)
		{
			if(e.RowHandle < 0)
				return;

			if (m_Selected.Module.Id == CPluginModuleForm.WebCrmGuid)
			{
				CShownFormItem info = grdForms.GetRow(e.RowHandle) as CShownFormItem;
				if(info == null)
					return;

				if(m_SetAtStart.Form == null || info.Id == null || !info.Id.Equals(m_SetAtStart.Form.Key))
				{
					e.Appearance.ForeColor = System.Drawing.Color.Gray;
				}
			}
			else
			{
				CPluginFormInfo info = grdForms.GetRow(e.RowHandle) as CPluginFormInfo;
				if(info == null)
					return;

				// Plugin ids are compared as lower-case strings, so a stored key of another type
				// still matches when its text is the same Guid; an empty Guid is always gray.
				if(m_SetAtStart.Form == null || m_SetAtStart.Form.Key == null || info.Id == Guid.Empty || 
					!info.Id.ToString().ToLower().Equals(m_SetAtStart.Form.Key.ToString().ToLower()))
				{
					e.Appearance.ForeColor = System.Drawing.Color.Gray;
				}
			}
		}

		/// <summary>
		/// Moving the focus replaces the chosen form at once, so the choice does not wait for a
		/// double-click.
		/// </summary>
		private void grdForms_SelectedIndexChanged(object sender, FocusedRowChangedEventArgs e)
		{
			if(!m_CanChange)
				return;

			int index = grdForms.FocusedRowHandle;
			if(index >= 0)
			{
				if (m_Selected.Module.Id == CPluginModuleForm.WebCrmGuid)
				{
					CShownFormItem info = grdForms.GetRow(index) as CShownFormItem;
					m_Selected.Form = new CTypeKeyValue(CTypeKeyValue.ETypeCode.Guid, info.Id, info.Name);
				}
				else
				{
					CPluginFormInfo info = grdForms.GetRow(index) as CPluginFormInfo;
					m_Selected.Form = new CTypeKeyValue(CTypeKeyValue.ETypeCode.Guid, info.Id, info.Name);
				}
			}
		}

		/// <summary>
		/// Double-click on a module row: on the description cell it shows the assembly file name,
		/// the name and the description; anywhere else it selects the module and opens the form
		/// tab.
		/// </summary>
		private void grdList_DoubleClick(object sender, System.EventArgs e)
		{
			if(!m_CanChange)
				return;

			Point p = ((Control)(sender)).PointToClient(Control.MousePosition);
			GridHitInfo pointHit = grdList.CalcHitInfo(p);
			if(pointHit.InRow)
			{
				CPluginInfo info = grdList.GetRow(pointHit.RowHandle) as CPluginInfo;
				string name = info.Name;
				string descr = info.Description;
				if(name == null)
					name = "";
				if(descr == null)
					descr = "";
				if(pointHit.Column == colDescription)
				{
					string smes = "Сборка: {0}\n\nНазвание: {1}\n\n{2}";
					smes = Lang.Get(m_LangPref + "notify.moduledescription", smes);
					// Only the file name without its extension is shown, not the full assembly
					// path.
					smes = string.Format(smes, Path.GetFileNameWithoutExtension(info.Path), name, descr);
					lanvariaMB.ShowInfo(smes);
					return;
				}
				
				m_Selected.Module = new CGuidString(info.Id, info.Name);
				Tab.ActiveTabIndex = 1;
			}
		}

		/// <summary>
		/// Rows other than the module set at start are gray; the state cell turns red when the
		/// plugin is not Enabled, and this is applied after the gray so it wins on that cell.
		/// </summary>
		private void grdList_CustomDrawCell(object sender, CustomDrawEventArgs e)
		{
			if(e.RowHandle < 0)
				return;

			CPluginInfo info = grdList.GetRow(e.RowHandle) as CPluginInfo;
			if(info == null)
				return;

			if(info.Id != m_SetAtStart.Module.Id)
			{
				e.Appearance.ForeColor = System.Drawing.Color.Gray;
			}
			if(e.Column == colState && info.State != CPluginInfo.EState.Enabled)
			{
				e.Appearance.ForeColor = System.Drawing.Color.Red;
			}
		}

		/// <summary>
		/// A new focused module clears the chosen form, because a form belongs to the module it
		/// came from.
		/// </summary>
		private void grdList_SelectedIndexChanged(object sender, FocusedRowChangedEventArgs e)
		{
			if(!m_CanChange)
				return;

			int index = grdList.FocusedRowHandle;
			if(index >= 0)
			{
				CPluginInfo remInfo = grdList.GetRow(index) as CPluginInfo;
				m_Selected.Module = new CGuidString(remInfo.Id, remInfo.Name);
				m_Selected.Form = null;
			}
		}
	}
}
