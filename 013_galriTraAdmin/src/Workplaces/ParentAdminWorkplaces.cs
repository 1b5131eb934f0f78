/*
 * Hosts the administrator's network-map workspace as a user control with a tab strip above a
 * content panel: tab 0 shows the map editor, tab 1 a property page for the objects selected on the
 * map, and tab 2 a test-and-save page. ClientShow and ClientHide bracket each visit. They register
 * and unregister the AdminTestLine server event, load the map from the database on first show,
 * offer a reload when it is stale, and take or release the "WP" monopoly through ClientStatic.CP.
 * Tab_TabChange is the hub: it picks and shows the control for the new tab, records it in
 * m_CurrentControl, hides the previous one and may offer to save property edits. Property pages
 * are created lazily, one per object type, and all report closing through one shared handler that
 * returns to the map. Key input forwarded from the main form is routed by the active tab, and
 * mouse-wheel input goes to the current control.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria;
using lanvaria.Service;
using lanvaria.HAL;
using lanvaria.Objects;

using galriTra.Admin.Workplaces.Sub;
using galriTra.Admin.Workplaces.Drawing;
using galriTra.Admin.Workplaces.PropertyPages;
using galriTra.Controls;
using galriTra;



namespace galriTra.Admin.Workplaces
{
    #region Parent Admin Workplaces
    //=========================================================
    public class ParentAdminWorkplaces :
        System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp, IoktellMouseWheel
    {
        // Set it to TRUE for line numbers more than 9999
        public static bool Use4xLineNumbers
        {
            get { return m_Use4xLineNumbers; }
            set { m_Use4xLineNumbers = value; }
        }
        /// <summary>
        /// Shared by every instance, since both the property and its backing field are static.
        /// </summary>
        static bool m_Use4xLineNumbers = false;

        /// <summary>
        /// Tab strip whose ActiveTabIndex drives the whole class; index 0 is the map, 1 properties
        /// and 2 save, in the order ParentAdminWorkplaces_Load adds the tabs.
        /// </summary>
        galriTra.Controls.lanvariaTabPanel Tab;
        /// <summary>
        /// Map editor, created in the constructor rather than in InitializeComponent; it supplies
        /// the selection, Script and ObjectLineHash handed to the other pages.
        /// </summary>
        galriTra.Admin.Workplaces.Drawing.WPEditorControl WPEditor;
		/// <summary>
		/// Container every content control is fill-docked into; controls are swapped with Show and
		/// Hide, not removed.
		/// </summary>
		private System.Windows.Forms.Panel MainPanel;

#region Constructor
        /// <summary>
        /// Prefix for localisation keys; each Lang.Get call appends a suffix such as "tab.header"
        /// and passes the built-in Russian text as the second argument.
        /// </summary>
        static string m_LangPref = "cli.modules.admin.map.";
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
        /// <summary>
        /// Delegate registered with the server callback for AdminTestLine in ClientShow and removed
        /// in ClientHide; kept in a field so both calls use the same stored instance.
        /// </summary>
        lanvaria.Objects.CommonHandler h_AdminTestLineAction = null;
        /// <summary>
        /// Delegate that CP_OnAdminTestLineAction hands to ResourceCounter.StartThread.
        /// </summary>
        lanvaria.Objects.CommonHandler h_AdminTestLineActionClient = null;

        public ParentAdminWorkplaces()
        {
			// Must run first: Tab and MainPanel are created here and used by the lines below.
			InitializeComponent();

            SetLanguage();
            // Replaces the designer colour with the admin group's colour from the shared palette.
            Tab.BackColor = ClientColors.c_MainColor[(int)EColorGroup.cgAdmin];
            
            WPEditor = new galriTra.Admin.Workplaces.Drawing.WPEditorControl();
            WPEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            // Parenting into MainPanel with Fill makes the editor take the whole area below the
            // tab strip.
            WPEditor.Parent = MainPanel;

            h_AdminTestLineAction = new lanvaria.Objects.CommonHandler(CP_OnAdminTestLineAction);
            h_AdminTestLineActionClient = new lanvaria.Objects.CommonHandler(Self_OnAdminTestLineAction);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Managed components are disposed only on an explicit Dispose, not during
            // finalisation.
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
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            this.Tab.ActiveTabIndex = -1;
            this.Tab.BackColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.Tab.Caption = "#Карта сети";
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(800, 84);
            this.Tab.TabIndex = 0;
            this.Tab.TabChange += new System.EventHandler(Tab_TabChange);
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 84);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(800, 484);
            this.MainPanel.TabIndex = 1;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.Tab);
            this.Name = "ParentAdminWorkplaces";
            this.Size = new System.Drawing.Size(800, 568);
            this.Load += new System.EventHandler(this.ParentAdminWorkplaces_Load);
            this.ResumeLayout(false);
        }
		#endregion

        private void SetLanguage()
        {
            // Resolves the key cli.modules.admin.map.tab.header, replacing the placeholder caption
            // set in InitializeComponent.
            Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"tab.header", "Карта сети");
        }

        //---------------------------------------------------------
        /// <summary>
        /// Обработка приема линий тестирования из "родной" ветки
        /// выполняется там же
        /// </summary>
        /// <param name="param"></param>
        private void Self_OnAdminTestLineAction(object[] param)
        {
            // Parameters arrive by position as channel event, channel id and owner GUID; a shorter
            // array or other types would make these casts throw.
            lanvaria.HAL.ChannelEvent h_ce = (lanvaria.HAL.ChannelEvent)param[0];
            lanvaria.HAL.HALChannelId ChannelId = (lanvaria.HAL.HALChannelId)param[1];
            System.Guid OwnerGUID = (System.Guid)param[2];

            // Доступ к методу с любой вкладки - ну и что? Тут получится фриз, если послать сообщение в этот метод 
            // от любого другого действия, которое выполняется на клиенте АРМ под ID CID_ADMIN, что ведь может быть
            // сейчас (переход на другие вкладки не блокируется).
            if (this.Tab.ActiveTabIndex == 0) return;
            if (this.Tab.ActiveTabIndex == 1) return;
        }

        public void CP_OnAdminTestLineAction(object[] param)
        {
            // Passes the unchanged parameter array to Self_OnAdminTestLineAction through the
            // stored client delegate and ResourceCounter.StartThread instead of calling it
            // directly.
            ResourceCounter.StartThread(this.h_AdminTestLineActionClient, param);
        }

        //---------------------------------------------------------
        public void ClientShow()
        {
            // ***** Обработка событий от сервера ****
            try
            {
                // Subscribed on each show and unsubscribed in ClientHide, so the subscription
                // follows the show and hide cycle.
                ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.AdminTestLine, this.h_AdminTestLineAction);

                // On the very first show the map is loaded and tab 0 selected; the map just loaded
                // is actual, so the staleness check below passes, and the map's lock is taken below.
                FirstLoad();

                // Stale map: with no unsaved edits it reloads without asking; with edits it
                // reloads only when the user answers Yes, and a No leaves the edited map and
                // current tab as they are.
                if (!WPEditor.IsActual)
                {
                    bool proceed = false;
                    string mes = "Перезагрузить карту из БД?\nВсе изменения будут отменены.";
                    mes = lanvaria.Objects.Lang.Get(m_LangPref + "notify.reloadmapquery", mes);
                    if (!WPEditor.ModifiedFlag)
                    {
                        proceed = true;
                    }
                    else if (lanvariaMB.ShowQuestion(mes) == DialogResult.Yes)
                    {
                        proceed = true;
                    }

                    if (proceed)
                    {
                        // The wait cursor is cleared in finally so it is restored even if ReloadDB
                        // throws; the exception then reaches the outer catch and is logged.
                        Guid uGuid = ClientStatic.CursorSet(System.Windows.Forms.Cursors.WaitCursor);
                        try
                        {
                            WPEditor.ReloadDB();
                        }
                        finally
                        {
                            ClientStatic.CursorClear(uGuid);
                        }
                        // After a reload, a property or save page that is still current gets
                        // ClientHide, is hidden and dropped before the map tab is selected.
                        if (!(m_CurrentControl is galriTra.Admin.Workplaces.Drawing.WPEditorControl))
                        {
                            if (m_CurrentControl is IClientControl)
                                (m_CurrentControl as IClientControl).ClientHide();
                            
                            m_CurrentControl.Hide();
                            // With m_CurrentControl cleared, Tab_TabChange, if the next line
                            // raises it, finds no previous control and does not hide this one a
                            // second time.
                            m_CurrentControl = null;
                        }
                        Tab.ActiveTabIndex = 0; // Лишний Show()!!! 
                    }
                }
            }
            catch (Exception serex)
            {
                // Errors from registration, first load or reload are logged, not rethrown, so the
                // editor show and monopoly steps below still run.
                ClientStatic.Log(serex);
            }

            // Only the map editor gets a direct ClientShow here; controls on other tabs are shown
            // through Tab_TabChange.
            if (Tab.ActiveTabIndex == 0)
                WPEditor.ClientShow();
            
            //--------
            try
            {
                // Requested only while not held; the server's boolean answer is stored, so a
                // refusal leaves Monopoly false and it is requested again on the next show.
                if (!Monopoly)
                {
                    Monopoly = ClientStatic.CP.Admin_SetMonopoly("WP");
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        //---------------------------------------------------------
        public void ClientHide()
        {
            try
            {
                if (this.Tab.ActiveTabIndex == 0)
                {
                    this.WPEditor.ClientHide();
                }
                // With unsaved edits the monopoly is kept and the user is warned; it is released
                // only when the map has no modifications, so a hide never drops it over pending
                // changes.
                if (this.WPEditor.ModifiedFlag && this.Monopoly)
                {
                    string mes = "Вы находитесь в режиме монопольного редактирования карты офиса";
                    mes = lanvaria.Objects.Lang.Get(m_LangPref+"notify.monopoly", mes);
                    ClientStatic.Notify.ShowWarning(mes);
                }
                if (!this.WPEditor.ModifiedFlag && this.Monopoly)
                {
                    ClientStatic.CP.Admin_ClearMonopoly("WP");
                    this.Monopoly = false;
                }
            }

            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }

            //
            try
            {
                // Unregistering sits in its own try so a failure above does not leave the server
                // event subscribed.
                ClientStatic.Callback.UnhandleEvent(EMessageFromServerToClient.AdminTestLine, this.h_AdminTestLineAction);
            }
            catch (System.Exception serex)
            {
                ClientStatic.Log(serex);
            }
        }
#endregion

        /// <summary>
        /// Tab 0 forwards to the editor and marks the key handled; tabs 1 and 2 forward to the
        /// active property page or the save page without setting Handled.
        /// </summary>
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            if (this.Tab.ActiveTabIndex == 0)
            {
                this.WPEditor.KeyDownFromMainForm(e);
                e.Handled = true;
            }
            else if (this.Tab.ActiveTabIndex == 1)
            {
                if (this.ActivePropertyCtrl is IClientKeyDown)
                {
                    (this.ActivePropertyCtrl as IClientKeyDown).KeyDownFromMainForm(e);
                }
            }

            else if (this.Tab.ActiveTabIndex == 2)
            {
                if (this.tsCtrl != null)
                {
                    (this.tsCtrl as IClientKeyDown).KeyDownFromMainForm(e);
                }
            }
        }

        /// <summary>
        /// Same routing as KeyDownFromMainForm, except the save page is type-checked against
        /// IgalriTraKeyUp rather than null-checked.
        /// </summary>
        public void KeyUpFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            if (this.Tab.ActiveTabIndex == 0)
            {
                this.WPEditor.KeyUpFromMainForm(e);
                e.Handled = true;
            }
            else if (this.Tab.ActiveTabIndex == 1)
            {
                if (this.ActivePropertyCtrl is IgalriTraKeyUp)
                {
                    (this.ActivePropertyCtrl as IgalriTraKeyUp).KeyUpFromMainForm(e);
                }
            }
            else if (this.Tab.ActiveTabIndex == 2)
            {
                if (this.tsCtrl is IgalriTraKeyUp)
                {
                    (this.tsCtrl as IgalriTraKeyUp).KeyUpFromMainForm(e);
                }
            }
            
        }

		/// <summary>
		/// Routes by m_CurrentControl rather than by tab index, so the wheel reaches whatever
		/// control Tab_TabChange last made current, if it implements IoktellMouseWheel.
		/// </summary>
		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			if (m_CurrentControl is IoktellMouseWheel)
			{
				(m_CurrentControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
			}
		}

#region Normal methods
        /// <summary>
        /// Control currently shown in MainPanel; Tab_TabChange uses its previous value to decide
        /// what to hide.
        /// </summary>
        protected System.Windows.Forms.Control m_CurrentControl = null;
        /// <summary>
        /// True while this client holds the "WP" monopoly obtained from Admin_SetMonopoly.
        /// </summary>
        bool Monopoly = false;
        /// <summary>
        /// Created once in CreatePropertyCtrl and attached to the OnCloseClick of every property
        /// page.
        /// </summary>
        ClosingHandler Closing_handler = null;

        //---------------------------------------------------------
        private bool FirstLoad()
        {
            // Этот код выполняется только один раз 
            // при первом показе карты
            if (!m_WPAlreadyLoaded)
            {
                // Set before loading, so FirstLoad does not load again even if ReloadDB throws;
                // the return value reports whether this call did the load.
                m_WPAlreadyLoaded = true;

                System.Guid uGuid = ClientStatic.CursorSet(System.Windows.Forms.Cursors.WaitCursor);
                try
                {
                    WPEditor.ReloadDB();
                }
                finally
                {
                    ClientStatic.CursorClear(uGuid);
                }
                
                Tab.ActiveTabIndex = 0;
                return true;
            }
            return false;
        }

        //---------------------------------------------------------
        private void ParentAdminWorkplaces_Load(object sender, System.EventArgs e)
        {
            // Guard so the event subscription, DrawStart and the three tabs happen only once even
            // if Load is raised again.
            if (!m_OnceLoaded)
            {
                m_OnceLoaded = true;

                // Обработка событий
                WPEditor.OnPropertiesClicked += new galriTra.Admin.Workplaces.Drawing.PropertiesClicked_handler(this.WPEditor_OnPropertiesClicked);

                this.WPEditor.DrawStart();

                string msg = "";

                msg = lanvaria.Objects.Lang.Get(m_LangPref+"tab.map", "Карта сети");
                Tab.AddTab(msg);
                msg = lanvaria.Objects.Lang.Get(m_LangPref+"tab.properties", "Свойства");
                Tab.AddTab(msg);
                msg = lanvaria.Objects.Lang.Get(m_LangPref+"tab.save", "Сохранение");
                Tab.AddTab(msg);
            }
        }

        /// <summary>
        /// Set by FirstLoad on the first ClientShow.
        /// </summary>
        private bool m_WPAlreadyLoaded = false;

        //---------------------------------------------------------
        private void Tab_TabChange(object sender, System.EventArgs e)
        {
            // Previous control, kept so it can be hidden after the new one is shown.
            System.Windows.Forms.Control tmpCurrentControl = m_CurrentControl;
            if (this.Tab.ActiveTabIndex == 0)
            {
                // static mode (map only)
                this.WPEditor.Show();
                this.WPEditor.ClientShow();
                m_CurrentControl = this.WPEditor;
            }
            else if (this.Tab.ActiveTabIndex == 1)
            {
                // properties
				bool obr = false;
                // Takes the selection from the editor, replacing any list stored by
                // WPEditor_OnPropertiesClicked.
                propertyobjects = this.WPEditor.GetSelectedObjectsForPropertyChange();
                if (propertyobjects != null)
                {
					if (propertyobjects.Count > 0)
					{
						// Only the first selected object's type picks the page, and the whole list
						// goes to that page; for example, two selected analog phones both go to
						// pAnalog.
						CObjectWP o = (CObjectWP)propertyobjects[0];
						switch (o.Type)
						{
							case (EObjectWPType.wptypeServer):
							{
								if (this.pServer == null)
								{
									CreatePropertyCtrl(o.Type);
								}
                                // Set on every visit, not only at creation, so a reused page gets
                                // the editor's current Script and ObjectLineHash.
                                pServer.Script = WPEditor.Script;
                                pServer.ObjectLineHash = WPEditor.ObjectLineHash;
								ActivePropertyCtrl = pServer;
								break;
							}
							case (EObjectWPType.wptypeComputer):
							{
								if (this.pComputer == null)
								{
									CreatePropertyCtrl(o.Type);
								}
								ActivePropertyCtrl = pComputer;
								break;
							}
							case (EObjectWPType.wptypeAnalogPhone):
							{
								if (this.pAnalog == null)
								{
									CreatePropertyCtrl(o.Type);
								}
                                this.pAnalog.Groups = WPEditor.Script.Groups;
                                pAnalog.Script = WPEditor.Script;
                                ActivePropertyCtrl = pAnalog;
								break;
							}
							case (EObjectWPType.wptypeUSBPhone):
							{
								if (this.pUSB == null)
								{
									CreatePropertyCtrl(o.Type);
								}
                                this.pUSB.Groups = WPEditor.Script.Groups;
                                ActivePropertyCtrl = pUSB;
								break;
							}
							case (EObjectWPType.wptypeIpPhone):
							{
								if (this.pIP == null)
								{
									CreatePropertyCtrl(o.Type);
								}
                                this.pIP.Groups = WPEditor.Script.Groups;
                                this.pIP.Script = this.WPEditor.Script;
                                ActivePropertyCtrl = pIP;
								break;
							}
							case (EObjectWPType.wptypeVirtualPhone):
							{
								if (this.pVirtual == null)
								{
									CreatePropertyCtrl(o.Type);
								}
                                this.pVirtual.Groups = WPEditor.Script.Groups;
                                pVirtual.Script = WPEditor.Script;
								ActivePropertyCtrl = pVirtual;
								break;
							}
							case (EObjectWPType.wptypeSipGate):
							{
								if (this.pGate == null)
								{
									CreatePropertyCtrl(o.Type);
								}
                                pGate.Script = WPEditor.Script;
                                pGate.ObjectLineHash = WPEditor.ObjectLineHash;
                                ActivePropertyCtrl = pGate;
								break;
							}
							case (EObjectWPType.wptypeRegion):
							{
								if (this.pRegion == null)
								{
									CreatePropertyCtrl(o.Type);
								}
								ActivePropertyCtrl = pRegion;
								break;
							}
							case (EObjectWPType.wptypeRoom):
							{
								if (this.pRoom == null)
								{
									CreatePropertyCtrl(o.Type);
								}
								ActivePropertyCtrl = pRoom;
								break;
							}
						}
						// A type with no case leaves ActivePropertyCtrl as it was, which after any
						// other tab is null, because the end of this handler clears it.
						if (ActivePropertyCtrl != null)
						{
							if (ActivePropertyCtrl is IWPPropertyCtrl)
							{
								(ActivePropertyCtrl as IWPPropertyCtrl).Objects = propertyobjects;
							}
                            // Objects are assigned before Show and ClientShow so the page has its
                            // data when it is displayed.
                            ActivePropertyCtrl.Show();
							
							if (ActivePropertyCtrl is IClientControl)
							{
								(ActivePropertyCtrl as IClientControl).ClientShow();
							}
						}
						obr = true;
					}
					// Runs for any non-null list, so an empty selection sets m_CurrentControl to
					// whatever ActivePropertyCtrl holds.
					m_CurrentControl = ActivePropertyCtrl;
                }
				// With nothing to show on the properties tab, a switch back to the map is posted
				// with BeginInvoke, so it runs after this handler returns instead of re-entering
				// it.
				if (!obr)
				{
					this.BeginInvoke(new MethodInvoker(this.SwitchToMap), null);
				}
            }
            else if (this.Tab.ActiveTabIndex == 2)
            {
                // Testsave
                if (this.tsCtrl == null)
                {
                    // Save page is built on first visit only, wired to its close and locate
                    // events, and added hidden and fill-docked like the property pages.
                    tsCtrl = new galriTra.Admin.Workplaces.Sub.TestSave();
                    tsCtrl.OnCloseClick += new ClosingHandler(this.tsCtrl_OnCloseClick);
                    tsCtrl.OnLocate += new handler_Locate(this.tsCtrl_OnLocate);
                    tsCtrl.Hide();
                    tsCtrl.Height = 10;
                    tsCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
                    tsCtrl.Parent = this.MainPanel;
                }
                m_CurrentControl = this.tsCtrl;
                // Reassigned on each visit so the page works on the editor's current script.
                tsCtrl.Script = WPEditor.Script;

                tsCtrl.Show();
				tsCtrl.ClientShow();
            }

            // Hides the previous control only when the control actually changed; the
            // save-properties question comes after the page is hidden.
            if (m_CurrentControl != tmpCurrentControl && tmpCurrentControl != null)
            {
                // Hide the Current Control
                if (tmpCurrentControl is IClientControl)
                {
                    (tmpCurrentControl as IClientControl).ClientHide();
                }
                tmpCurrentControl.Hide();

                // Asks only when the previous control is a property page, a selection is still
                // held, and the b_AskSavePropsWhenTabChange setting is on;
                // pPropertyCtrl_OnCloseClick clears the selection first, so closing a page skips
                // the question.
                if (tmpCurrentControl is IWPPropertyCtrl && propertyobjects != null && ServiceSettings.b_AskSavePropsWhenTabChange)
                {
                    string q = "Сохранить изменения свойств объекта?";
                    q = lanvaria.Objects.Lang.Get(m_LangPref+"notify.savepropquery", q);
                    if (lanvariaMB.ShowQuestion(q) == DialogResult.Yes)
                    {
                        (tmpCurrentControl as IWPPropertyCtrl).SaveChanges();
                    }
                }
            }

            // Cleared on any other tab so the next properties visit starts with no page chosen.
            if (this.Tab.ActiveTabIndex != 1)
                this.ActivePropertyCtrl = null;
        }

        //---------------------------------------------------------
        private void SwitchToMap()
        {
            // Target of the deferred call posted when the properties tab has nothing to show.
            this.Tab.ActiveTabIndex = 0;
        }

        //---------------------------------------------------------
        bool m_OnceLoaded = false;

        //---------------------------------------------------------
        System.Collections.ArrayList propertyobjects = null;

        //---------------------------------------------------------
        System.Windows.Forms.Control ActivePropertyCtrl = null;
        /// <summary>
        /// One page per object type, null until CreatePropertyCtrl builds it on first need, then
        /// reused.
        /// </summary>
        galriTra.Admin.Workplaces.PropertyPages.PropertyRegion pRegion = null;
        galriTra.Admin.Workplaces.PropertyPages.PropertyRoom pRoom = null;
        galriTra.Admin.Workplaces.PropertyPages.PropertyServer pServer = null;
        galriTra.Admin.Workplaces.PropertyPages.PropertyComputer pComputer = null;
        galriTra.Admin.Workplaces.PropertyPages.PropertyAnalog pAnalog = null;
        galriTra.Admin.Workplaces.PropertyPages.PropertyUSB pUSB = null;
        galriTra.Admin.Workplaces.PropertyPages.PropertyIP pIP = null;
        galriTra.Admin.Workplaces.PropertyPages.PropertyVirtual pVirtual = null;
        galriTra.Admin.Workplaces.PropertyPages.PropertyGate pGate = null;

        //---------------------------------------------------------
        void CreatePropertyCtrl(EObjectWPType type)
        {
            // One delegate instance is shared by all pages and created on the first call.
            if (Closing_handler == null)
            {
                Closing_handler = new ClosingHandler(this.pPropertyCtrl_OnCloseClick);
            }
            // Stays null for a type without a case, and then no layout is applied.
            System.Windows.Forms.Control iocu = null;
            switch (type)
            {
            case (EObjectWPType.wptypeRegion):
                pRegion = new galriTra.Admin.Workplaces.PropertyPages.PropertyRegion();
                pRegion.OnCloseClick += Closing_handler;
                iocu = pRegion;
                break;
            case (EObjectWPType.wptypeRoom):
                pRoom = new galriTra.Admin.Workplaces.PropertyPages.PropertyRoom();
                pRoom.OnCloseClick += Closing_handler;
                iocu = pRoom;
                break;
            case (EObjectWPType.wptypeServer):
                pServer = new galriTra.Admin.Workplaces.PropertyPages.PropertyServer();
                pServer.OnCloseClick += Closing_handler;
                iocu = pServer;
                break;
            case (EObjectWPType.wptypeComputer):
                pComputer = new galriTra.Admin.Workplaces.PropertyPages.PropertyComputer();
                pComputer.OnCloseClick += Closing_handler;
                iocu = pComputer;
                break;
            case (EObjectWPType.wptypeAnalogPhone):
                pAnalog = new galriTra.Admin.Workplaces.PropertyPages.PropertyAnalog();
                pAnalog.OnCloseClick += Closing_handler;
                iocu = pAnalog;
                break;
            case (EObjectWPType.wptypeUSBPhone):
                pUSB = new galriTra.Admin.Workplaces.PropertyPages.PropertyUSB();
                pUSB.OnCloseClick += Closing_handler;
                iocu = pUSB;
                break;
            case (EObjectWPType.wptypeIpPhone):
                pIP = new galriTra.Admin.Workplaces.PropertyPages.PropertyIP();
                pIP.OnCloseClick += Closing_handler;
                iocu = pIP;
                break;
            case (EObjectWPType.wptypeVirtualPhone):
                pVirtual = new galriTra.Admin.Workplaces.PropertyPages.PropertyVirtual();
                pVirtual.OnCloseClick += Closing_handler;
                iocu = pVirtual;
                break;
            case (EObjectWPType.wptypeSipGate):
                pGate = new galriTra.Admin.Workplaces.PropertyPages.PropertyGate();
                pGate.OnCloseClick += Closing_handler;
                iocu = pGate;
                break;
            }
            if (iocu != null)
            {
                // Added hidden; Tab_TabChange shows it after assigning its objects.
                iocu.Hide();
                iocu.Height = 10;
                iocu.Dock = System.Windows.Forms.DockStyle.Fill;
                iocu.Parent = this.MainPanel;
            }
        }

        //-----------------------------------------------------------------------------
        private void WPEditor_OnPropertiesClicked(System.Collections.ArrayList objects)
        {
            // Stored before the tab switch so it is in place if Tab_TabChange runs, though that
            // handler then fetches the selection from the editor itself.
            propertyobjects = objects;
            Tab.ActiveTabIndex = 1;
        }

        //---------------------------------------------------------
        private bool pPropertyCtrl_OnCloseClick(bool Save)
        {
            // Dropping the selection ends the property session and keeps Tab_TabChange from asking
            // to save for this switch; true is always returned.
            this.propertyobjects = null;
            this.Tab.ActiveTabIndex = 0;
            return true;
        }

        //---------------------------------------------------------
        TestSave tsCtrl = null;

        //---------------------------------------------------------
        private bool tsCtrl_OnCloseClick(bool save)
        {
            // With save, the result of SaveDB is returned and the tab stays as it is; without
            // save, the map is reloaded from the database, dropping edits, and the map tab is
            // selected.
            if (save)
            {
                // A failed check returns false before anything is saved.
                if (!ClientStatic.BlockAdmin_Check())
                    return false;
                
                // Save and exit
                System.Guid uGuid = ClientStatic.CursorSet(System.Windows.Forms.Cursors.WaitCursor);
                bool result = false;
                try
                {
                    result = WPEditor.SaveDB();
                }
                finally
                {
                    ClientStatic.CursorClear(uGuid);
                }
                return result;
            }
            else
            {
                // Exit only
                System.Guid uGuid = ClientStatic.CursorSet(System.Windows.Forms.Cursors.WaitCursor);
                try
                {
                    WPEditor.ReloadDB();
                }
                finally
                {
                    ClientStatic.CursorClear(uGuid);
                }
                Tab.ActiveTabIndex = 0;
                return true;
            }
        }

        //---------------------------------------------------------
        private void tsCtrl_OnLocate(CObjectWP obj)
        {
            // Hands the object chosen on the save page to WPEditor.Locate, then switches to the
            // map tab.
            WPEditor.Locate(obj);
            Tab.ActiveTabIndex = 0;
        }
#endregion
    }
    //=========================================================
    #endregion Parent Admin Workplaces
}
