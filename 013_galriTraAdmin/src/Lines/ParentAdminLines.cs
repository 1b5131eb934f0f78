/*
 * Hosts the line and direction administration screen as a tab strip over a content panel and a
 * button bar. Tab_TabChange lazily creates a child control for each of the three tabs (external
 * lines, internal lines, directions) and swaps which one is visible. ButtonBar_OnButtonPressed
 * reads button tags 1 to 4 against the shared state field. In the Directions state, tags 1 and 2
 * open the direction editor; this replaces the tabs with a single properties tab and sets state to
 * DirEdit. In DirEdit the same two tags mean Save and Cancel, and both rebuild the three tabs on
 * index 2. Tag 3 deletes the selected direction and tag 4 reloads lines on the server.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using myDAP = lanvaria.Objects;
using lanvaria.Objects;
using galriTra.Admin.Lines.Sub;

namespace galriTra.Admin.Lines
{

	/// <summary>
	/// Содержитэлементы управления линиями и направлениями
	/// </summary>
	public class ParentAdminLines : System.Windows.Forms.UserControl, IClientControl
	{
        /// <summary>
        /// Состояния окна
        /// </summary>
        private enum State : int
        {
            /// <summary>
            /// The first three values match tab indexes 0 to 2. DirEdit has no tab of its own and
            /// is active only while the direction editor is shown.
            /// </summary>
            ExtLines = 0,
            IntLines = 1,
            Directions = 2,
            DirEdit = 3,
        }

        /// <summary>
        /// Показанная сейчас закладка
        /// </summary>
        private IClientControl currentctrl = null;
        /// <summary>
        /// Текущее состояние окна
        /// </summary>
        private State state = State.ExtLines;
        /// <summary>
        /// Элемент управления внутренними линями
        /// </summary>
        private AdminIntLinesControl adminIntLinesControl = null;
        /// <summary>
        /// Элемент управления внешними линями
        /// </summary>
        private AdminExtLinesControl adminExtLinesControl = null;
        /// <summary>
        /// Элемент управления направлениями
        /// </summary>
        private AdminDirectionsControl adminDirectionsControl = null;
        /// <summary>
        /// Элемент управления редактированием направлений
        /// </summary>
        private AdminDirectionEditorControl adminDirectionEditorControl = null;

        /// <summary>
        /// MainPanel is the shared parent of every child control. Those controls stay in the panel
        /// once created, and only one of them is visible at a time.
        /// </summary>
        private Panel MainPanel;
        private lanvariaButtonBar ButtonBar;
        private lanvariaTabPanel Tab;
        EColorGroup m_ColorGroup = EColorGroup.Blue;
        private static string m_LangPref = "cli.modules.admin.lines.";

		/// <summary>
		/// Creates control
		/// </summary>
		public ParentAdminLines()
		{
			InitializeComponent();
			SetLanguage();

			// Добавлениеи закладок
			string buttext = "";
			// The tab order here fixes the indexes that Tab_TabChange switches on: 0 for external
			// lines, 1 for internal lines, 2 for directions.
			buttext = Lang.Get(m_LangPref + "tab.extlines", "Внешние линии");
			this.Tab.AddTab(buttext);

			buttext = Lang.Get(m_LangPref + "tab.intlines", "Внутренние линии");
			this.Tab.AddTab(buttext);

			buttext = Lang.Get(m_LangPref + "tab.routes", "Направления");
			this.Tab.AddTab(buttext);

			// The designer leaves ActiveTabIndex at -1, and this line selects the external lines
			// tab as the starting tab.
			this.Tab.ActiveTabIndex = 0;
			this.Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			ButtonBar.ColorGroup = m_ColorGroup;
		}

		/// <summary>
		/// Destroys control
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

		private System.ComponentModel.Container components = null;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.Tab.Caption = "#Линии";
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(752, 84);
            this.Tab.TabIndex = 0;
            this.Tab.TabChange += new System.EventHandler(this.Tab_TabChange);
            // 
            // MainPanel
            // 
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 84);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(752, 401);
            this.MainPanel.TabIndex = 3;
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 485);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(752, 59);
            this.ButtonBar.TabIndex = 4;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // ParentAdminLines
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.Tab);
            this.Name = "ParentAdminLines";
            this.Size = new System.Drawing.Size(752, 544);
            this.ResumeLayout(false);

		}
		#endregion

        #region Вспомогательные методы
		private void SetLanguage ()
		{
            this.Tab.Caption = Lang.Get(m_LangPref + "tab.headerlines", "Линии");
		}
		#endregion

		#region Кнопки

        #region Обработка нажатия кнопок
		/// <summary>
		/// Tab indexes that match no case leave currentctrl as it is and ctrlForHide null, so the
		/// control in currentctrl, if any, is shown again.
		/// </summary>
		private void Tab_TabChange(object sender, EventArgs e)
		{
		    IClientControl ctrlForHide = null;
		    string butname = "";
		    switch (this.Tab.ActiveTabIndex)
		    {
		        case 0:
		            // While editing, the strip holds only the properties tab at index 0. Any tab
		            // change that reports index 0 in the DirEdit state is therefore ignored
		            // instead of switching to external lines.
		            if (state == State.DirEdit) return;

		            #region Показать закладку "Внешние линии"
		            state = State.ExtLines;

		            // The bar is rebuilt on each tab switch. The two line tabs offer only Apply
		            // (tag 4), which reloads lines on the server in ButtonBar_OnButtonPressed.
		            ButtonBar.LeftButtons.Clear();
		            butname = Lang.Get("cli.buttons.apply", "Применить");
		            ButtonBar.LeftButtons.Add(new galriTra.Controls.ButtonProperty(butname, "", 
                        System.Windows.Forms.Keys.None, 4));
		            ButtonBar.RightButtons.Clear();
		            ButtonBar.Refresh();

						// Each child control is created once, on the first visit to its tab.
						// Setting Parent places it in MainPanel, and later visits only show it
						// again.
						if (adminExtLinesControl == null)
						{

                            this.adminExtLinesControl = new AdminExtLinesControl();
							this.adminExtLinesControl.BackColor = System.Drawing.Color.White;
							this.adminExtLinesControl.Full = true;
							this.adminExtLinesControl.Dock = System.Windows.Forms.DockStyle.Fill;
                            this.adminExtLinesControl.Parent = MainPanel;
							this.adminExtLinesControl.TabIndex = 2;
						}

						// The previous control is captured before currentctrl is replaced, so it
						// can be hidden after the new one is shown.
						ctrlForHide = this.currentctrl;
						this.currentctrl = adminExtLinesControl;
		            #endregion
		            break;
		        case 1:
		            #region Показать закладку "Внутренние линии"
		            state = State.IntLines;

		            ButtonBar.LeftButtons.Clear();
		            butname = Lang.Get("cli.buttons.apply", "Применить");
		            ButtonBar.LeftButtons.Add(new galriTra.Controls.ButtonProperty(butname, "", System.Windows.Forms.Keys.None, 4));
		            ButtonBar.RightButtons.Clear();
		            ButtonBar.Refresh();

		            if (adminIntLinesControl == null)
		            {
		                adminIntLinesControl = new AdminIntLinesControl();
		                adminIntLinesControl.BackColor = System.Drawing.Color.White;
		                adminIntLinesControl.Full = true;
		                adminIntLinesControl.Dock = System.Windows.Forms.DockStyle.Fill;
		                adminIntLinesControl.Parent = MainPanel;
		                adminIntLinesControl.TabIndex = 1;
		            }
		            ctrlForHide = this.currentctrl;
		            this.currentctrl = adminIntLinesControl;
		            #endregion
		            break;
		        case 2:
		            #region Показать закладку "Направления"
		            // Reaching index 2 is the only place where state becomes Directions. Leaving
		            // the editor therefore returns to the Directions state only when this case
		            // runs.
		            state = State.Directions;

		            ButtonBar.LeftButtons.Clear();
		            butname = Lang.Get("cli.buttons.apply", "Применить");
		            ButtonBar.LeftButtons.Add(new galriTra.Controls.ButtonProperty(butname, "", System.Windows.Forms.Keys.None, 4));
		            ButtonBar.RightButtons.Clear();
		            butname = Lang.Get("cli.buttons.add", "Добавить");
		            // Add, Edit and Delete use tags 1, 2 and 3; the editor's Save and Cancel
		            // buttons reuse tags 1 and 2.
		            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(butname, "", System.Windows.Forms.Keys.None, 1));
		            butname = Lang.Get("cli.buttons.edit", "Редактировать");
		            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(butname, "", System.Windows.Forms.Keys.None, 2));
		            butname = Lang.Get("cli.buttons.delete", "Удалить");
		            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(butname, "", System.Windows.Forms.Keys.None, 3));
		            ButtonBar.Refresh();

		            if (adminDirectionsControl == null)
		            {
		                adminDirectionsControl = new AdminDirectionsControl();
		                adminDirectionsControl.BackColor = System.Drawing.Color.White;
		                adminDirectionsControl.Dock = System.Windows.Forms.DockStyle.Fill;
		                adminDirectionsControl.Parent = MainPanel;
		                adminDirectionsControl.TabIndex = 1;
		                // Double-clicking a direction is routed to the same path as the Edit
		                // button.
		                adminDirectionsControl.DblClick += new AdminDirectionsControl.DblClickHandler(adminDirectionsControl_DblClick);
		            }
		            ctrlForHide = this.currentctrl;
		            this.currentctrl = adminDirectionsControl;
		            #endregion
		            break;
		    }

		    // Selecting the tab that is already shown leaves everything as it is, and ClientShow
		    // is not called again.
		    if (this.currentctrl == ctrlForHide)
		    {
		        return;
		    }
		    // The new control is shown and told ClientShow before the old one gets ClientHide and
		    // is hidden.
		    if (this.currentctrl != null)
		    {
                (currentctrl as Control).Show();
		        this.currentctrl.ClientShow();
		    }

		    if (ctrlForHide != null)
		    {
		        ctrlForHide.ClientHide();
                (ctrlForHide as Control).Hide();
		    }
        
		}


		/// <summary>
		/// Обработка нажатия кнопок
		/// </summary>
		private void ButtonBar_OnButtonPressed(object Tag)
		{
		    IClientControl ctrlForHide = null;
		    try
		    {
		        // Every early return below still re-enables the button through finally. After the
		        // bar is rebuilt, the re-enable is called with the same tag, which then also
		        // belongs to Save (1) or Cancel (2).
		        ButtonBar.ChangeButtonEnable(Tag, false);
		        switch ((int)Tag)
		        {
		            case 1:
		                #region Создание нового направления
		                // On the two line tabs, tag 1 does nothing, since those tabs have no
		                // button with that tag.
		                switch (this.state)
		                {
		                    case State.Directions:
		                        #region Закладка "Направления"
		                        {
		                            state = State.DirEdit;
		                            string tabname = "";
		                            // Clearing the tabs leaves only the properties tab at index 0;
		                            // this is the case the index-0 guard in Tab_TabChange covers.
		                            this.Tab.ClearTabs();
		                            tabname = Lang.Get(m_LangPref + "tab.properties", "Свойства");
		                            this.Tab.AddTab(tabname);
		                            ButtonBar.LeftButtons.Clear();
		                            ButtonBar.RightButtons.Clear();
		                            tabname = Lang.Get("cli.buttons.save", "Сохранить");
		                            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(tabname, "", System.Windows.Forms.Keys.None, 1));
		                            tabname = Lang.Get("cli.buttons.cancel", "Отмена");
		                            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(tabname, "", System.Windows.Forms.Keys.None, 2));
		                            ButtonBar.Refresh();

		                            // The editor is created once and reused for both creating and
		                            // editing directions.
		                            if (this.adminDirectionEditorControl == null)
		                            {
		                                this.adminDirectionEditorControl = new AdminDirectionEditorControl();
		                                this.adminDirectionEditorControl.ColorGroup = m_ColorGroup;
		                                this.adminDirectionEditorControl.BackColor = Color.White;
		                                this.adminDirectionEditorControl.Dock = DockStyle.Fill;
		                                this.adminDirectionEditorControl.Parent = this.MainPanel;
		                                this.adminDirectionEditorControl.TabIndex = 1;
		                            }

		                            // A new call route with a fresh Guid is loaded, so saving it
		                            // adds a new direction instead of overwriting one.
		                            this.adminDirectionEditorControl.CR = new CCallRoute();
		                            this.adminDirectionEditorControl.CR.Id = Guid.NewGuid();
		                            this.adminDirectionEditorControl.LoadFromCR();

		                            ctrlForHide = currentctrl;
		                            currentctrl = adminDirectionEditorControl;

		                            // If the editor is already the current control, the method
		                            // returns here before the caption is changed.
		                            if (currentctrl == ctrlForHide) return;
		                            if (currentctrl != null)
		                            {
		                                (currentctrl as Control).Show();
		                                currentctrl.ClientShow();
		                            }

		                            if (ctrlForHide != null)
		                            {
		                                ctrlForHide.ClientHide();
		                                (ctrlForHide as Control).Hide();
		                            }

		                            Tab.Caption = Lang.Get(m_LangPref + "tab.headerroutecreate", "Создание направления");
		                        }
		                        #endregion
		                        break;

		                    case State.DirEdit:
		                        #region Закладка "Создание направления"
		                        {
		                            // If BlockAdmin_Check returns false, nothing is saved and the
		                            // screen stays in the editor.
		                            if (!ClientStatic.BlockAdmin_Check()) return;

		                            // SaveToCR must run before Admin_CallRoutes_Save so that the
		                            // edited fields are in CR when it is sent. RefreshLines then
		                            // reloads the directions list to show the result.
		                            adminDirectionEditorControl.SaveToCR();
		                            ClientStatic.CP.Admin_CallRoutes_Save(adminDirectionEditorControl.CR);
		                            adminDirectionsControl.RefreshLines();

		                            string tabname = "";
		                            this.Tab.ClearTabs();
		                            tabname = Lang.Get(m_LangPref + "tab.extlines", "Внешние линии");
		                            this.Tab.AddTab(tabname);
		                            tabname = Lang.Get(m_LangPref + "tab.intlines", "Внутренние линии");
		                            this.Tab.AddTab(tabname);
		                            tabname = Lang.Get(m_LangPref + "tab.routes", "Направления");
		                            this.Tab.AddTab(tabname);
		                            // Selecting index 2 is meant to bring back the Directions tab
		                            // and its buttons. The state leaves DirEdit only if
		                            // Tab_TabChange runs its case 2.
		                            this.Tab.ActiveTabIndex = 2;

		                            Tab.Caption = Lang.Get(m_LangPref + "tab.headerlines", "Линии");
		                        }
		                        #endregion
		                        break;
		                }
		                #endregion
		                break;

		            case 2:
		                #region Редактирование направления
		                switch (this.state)
		                {
		                    case State.Directions:
		                        #region Закладка "Направления"
		                        {
		                            // Edit does nothing when no direction is selected, and the
		                            // screen stays on the Directions tab.
		                            if (this.adminDirectionsControl.SelectedCR == null) return;

		                            state = State.DirEdit;
		                            string tabname = "";
		                            this.Tab.ClearTabs();
		                            tabname = Lang.Get(m_LangPref + "tab.properties", "Свойства");
		                            this.Tab.AddTab(tabname);
		                            ButtonBar.LeftButtons.Clear();
		                            ButtonBar.RightButtons.Clear();
		                            tabname = Lang.Get("cli.buttons.save", "Сохранить");
		                            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(tabname, "", System.Windows.Forms.Keys.None, 1));
		                            tabname = Lang.Get("cli.buttons.cancel", "Отмена");
		                            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(tabname, "", System.Windows.Forms.Keys.None, 2));
		                            ButtonBar.Refresh();

		                            if (this.adminDirectionEditorControl == null)
		                            {
		                                this.adminDirectionEditorControl = new AdminDirectionEditorControl();
		                                this.adminDirectionEditorControl.ColorGroup = m_ColorGroup;
		                                this.adminDirectionEditorControl.BackColor = Color.White;
		                                this.adminDirectionEditorControl.Dock = DockStyle.Fill;
		                                this.adminDirectionEditorControl.Parent = this.MainPanel;
		                                this.adminDirectionEditorControl.TabIndex = 1;
		                            }

		                            // The editor is loaded from the selected route, so saving
		                            // writes it back under that route's existing Id.
		                            this.adminDirectionEditorControl.CR = this.adminDirectionsControl.SelectedCR;
		                            this.adminDirectionEditorControl.LoadFromCR();

		                            ctrlForHide = currentctrl;
		                            currentctrl = adminDirectionEditorControl;

		                            if (currentctrl == ctrlForHide) return;
		                            if (currentctrl != null)
		                            {
                                        (currentctrl as Control).Show();
		                                currentctrl.ClientShow();
		                            }

		                            if (ctrlForHide != null)
		                            {
		                                ctrlForHide.ClientHide();
                                        (ctrlForHide as Control).Hide();
		                            }

		                            Tab.Caption = Lang.Get(m_LangPref + "tab.headerrouteedit", "Редактирование направления");
		                        }
		                        #endregion
		                        break;

		                    case State.DirEdit:
		                        #region Закладка "Свойства направления"
		                        {
		                            // Cancel skips SaveToCR and the server call. Apart from that,
		                            // it restores the tabs and caption the same way Save does.
		                            this.Tab.ClearTabs();
		                            string lang = "";
		                            lang = Lang.Get(m_LangPref + "tab.extlines", "Внешние линии");
		                            this.Tab.AddTab(lang);

		                            lang = Lang.Get(m_LangPref + "tab.intlines", "Внутренние линии");
		                            this.Tab.AddTab(lang);

		                            lang = Lang.Get(m_LangPref + "tab.routes", "Направления");
		                            this.Tab.AddTab(lang);
		                            this.Tab.ActiveTabIndex = 2;

		                            Tab.Caption = Lang.Get(m_LangPref + "tab.headerlines", "Линии");
		                        }
		                        #endregion
		                        break;
		                }
		                #endregion
		                break;

		            case 3:
		                #region Удаление направления
		                {
		                    // Only the Directions tab offers tag 3. The user confirms first, then
		                    // BlockAdmin_Check runs, and only then is the route deleted by Id and
		                    // the list refreshed.
		                    if (adminDirectionsControl.SelectedCR == null)
		                        return;
		                    string lang = "Удалить направление?";
		                    lang = Lang.Get(m_LangPref + "notify.deleteroute", lang);
		                    if (lanvariaMB.ShowQuestion(lang) != DialogResult.Yes) return;

		                    if (!ClientStatic.BlockAdmin_Check()) return;

		                    ClientStatic.CP.Admin_CallRoutes_Delete(adminDirectionsControl.SelectedCR.Id);
		                    adminDirectionsControl.RefreshLines();
		                }
		                #endregion
		                break;

		            case 4:
		                #region Применение изменений линий и направлений
		                {
		                    // Apply, from any of the three list tabs, asks the server to reload
		                    // its line data from the database.
		                    if (!ClientStatic.BlockAdmin_Check()) return;
		                    string report = "";
		                    ClientStatic.Admin_ReloadServerFromDB(ESrvReloadDirection.Lines, ref report);
		                }
		                #endregion
		                break;
		        }
		    }
            finally
            {
                ButtonBar.ChangeButtonEnable(Tag, true);
            }
		}

		/// <summary>
		/// Двойной щелчок по направлению - редактирование
		/// </summary>
		private void adminDirectionsControl_DblClick()
		{
			// Tag 2 is passed as a boxed int, so the handler's cast succeeds. In the Directions
			// state this opens the editor for the selected route, the same as pressing Edit.
			ButtonBar_OnButtonPressed(2);
		}


		#region IClientControl Members
		/// <summary>
		/// Отображает активную закладку
		/// </summary>
		public void ClientShow()
		{
			// Only the control already in currentctrl is forwarded to; this method never creates a
			// child control itself.
			if (currentctrl != null)
			{
				currentctrl.ClientShow();
			}
			
		}

		/// <summary>
		/// Скрывает активную закладку
		/// </summary>
		public void ClientHide()
		{
			if (currentctrl != null)
			{
				currentctrl.ClientHide();
			}
		}

		#endregion
		#endregion
		#endregion

	}
}
