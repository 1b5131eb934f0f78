/*
 * Hosts call-center statistics as a tab strip over a fill panel, with two modes. The view mode
 * shows journal, diagrams and settings tabs, each allowed by a user right. The edit mode works on
 * one report through properties, data and access tabs. Each child control is created on the first
 * visit to its tab, parented to the container panel and reused; a tab change shows the new child
 * and hides the old one. The settings control's modify event switches to edit mode, passing its
 * report and folders through shared fields. Cancel or a successful save returns to view mode. Key
 * presses and show/hide notifications go to whichever child is active.
 */
using lanvaria.Objects;
using galriTra.Controls;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.CallCenter.Statistics
{
    /// <summary>
    /// Both client interfaces are met by passing each call on to the child held in m_ActiveControl,
    /// so their effect depends on which tab is open.
    /// </summary>
    public class CallCenterStatistics : UserControl, IClientKeyDown, IClientControl
    {
        private lanvariaTabPanel tabPanel;
        private System.Windows.Forms.Panel pnlContainer;
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.Container components;

        private CCStatisticsJournal m_journal;
        private CCStatisticsDiagrams m_diagrams;
        private CCStatisticsSettings m_settings;
        /// <summary>
        /// The child currently shown in pnlContainer. It is null when the selected tab maps to no
        /// page, for example with no rights, or on the data tab when there is no report or its type
        /// is neither Table nor StoredProc.
        /// </summary>
        private UserControl m_ActiveControl;

        private CCStatisticsDiagramProperties m_properties;
        private CCStatisticsDiagramData m_data;
        private CCStatisticsDiagramData_StoredProc m_data_sp;
        private AccessPage m_Access;

        /// <summary>
        /// Decides how tab indices are read: true means journal, diagrams and settings; false means
        /// properties, data and access. Only HeadersChange assigns it.
        /// </summary>
        private bool m_ViewMode = true;
        private string m_LangPref = "cli.modules.cc.stat.";

        /// <summary>
        /// The report being edited, taken from the settings control on modify. It is handed to
        /// every edit page and saved by Properties_SaveClick.
        /// </summary>
        private CCubeReport m_CubeReport;
        private ArrayList m_Folders;
        /// <summary>
        /// True only while settings_GridDoubleClick switches tabs; the value is copied into the
        /// diagrams control when its tab is activated.
        /// </summary>
        private bool m_FromGrid;
        /// <summary>
        /// Static, so every instance shares it. The constructor reads it for the tab color and it
        /// is passed to the AccessPage when that page is created, so a later change affects only
        /// controls built afterwards.
        /// </summary>
        private static EColorGroup m_ColorGroup = EColorGroup.Blue;
        public static galriTra.Controls.EColorGroup ColorGroup
        {
            get { return CallCenterStatistics.m_ColorGroup; }
            set { CallCenterStatistics.m_ColorGroup = value; }
        }

        public CallCenterStatistics()
        {
            // Требуется для поддержки конструктора Windows.Forms
            InitializeComponent();
            SetLanguage();

            // Indexes the color table by the enum's integer value.
            tabPanel.BackColor = ClientColors.c_MainColor[(int)CallCenterStatistics.m_ColorGroup];

            // Restores the last saved tab. Values outside 0..2 fall back to 0, and HeadersChange
            // clamps again against the real tab count, since missing rights can leave fewer than
            // three tabs.
            int tabIndex = ClientStatic.Registry_GetInt("CCStatisticsPage", 0);
            if (tabIndex >= 0 && tabIndex <= 2)
            {
                HeadersChange(true, tabIndex);
            }
            else
            {
                HeadersChange(true, 0);
            }
        }

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabPanel = new galriTra.Controls.lanvariaTabPanel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // tabPanel
            // 
            this.tabPanel.ActiveTabIndex = -1;
            this.tabPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.tabPanel.Caption = "#Статистика";
            this.tabPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabPanel.Location = new System.Drawing.Point(0, 0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.Size = new System.Drawing.Size(640, 84);
            this.tabPanel.TabIndex = 0;
            this.tabPanel.ValidateTabChanging += new System.ComponentModel.CancelEventHandler(this.tabPanel_ValidateTabChanging);
            this.tabPanel.TabChange += new System.EventHandler(this.tabPanel_TabChange);
            // 
            // pnlContainer
            // 
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 84);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(640, 396);
            this.pnlContainer.TabIndex = 1;
            // 
            // CallCenterStatistics
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.tabPanel);
            this.Name = "CallCenterStatistics";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);
        }

        #endregion

        private void SetLanguage()
        {
            tabPanel.Caption = Lang.Get(m_LangPref + "tab.header", "Статистика");
        }

        /// <summary>
        /// Rebuilds the tab strip for the given mode and selects tabIndex. m_ViewMode is assigned
        /// before the tabs are rebuilt because tabPanel_TabChange reads it to interpret the index.
        /// </summary>
        private void HeadersChange(bool viewMode, int tabIndex)
        {
            String s = "";
            this.m_ViewMode = viewMode;

            tabPanel.ClearTabs();
            if (viewMode)
            {
                if (ClientStatic.User.RightIsSet("CCStat_Journal"))
                {
                    s = Lang.Get(m_LangPref + "tab.journal", "Журнал звонков");
                    tabPanel.AddTab(s);
                }
                if (ClientStatic.User.RightIsSet("CCStat_Rep"))
                {
                    s = Lang.Get(m_LangPref + "tab.diagrams", "Диаграммы");
                    tabPanel.AddTab(s);

                    s = Lang.Get(m_LangPref + "tab.settings", "Настройка");
                    tabPanel.AddTab(s);
                }
            }
            else
            {
                s = Lang.Get(m_LangPref + "tab.properties", "Свойства");
                tabPanel.AddTab(s);

                s = Lang.Get(m_LangPref + "tab.data", "Данные");
                tabPanel.AddTab(s);

                s = Lang.Get(m_LangPref + "tab.access", "Доступ");
                tabPanel.AddTab(s);
            }

            // Example: a user with only CCStat_Rep gets two tabs, so a requested index of 2 is not
            // below the count of 2 and becomes 0, the diagrams tab.
            if (tabIndex >= tabPanel.TabCount)
            {
                tabIndex = 0;
            }
            tabPanel.ActiveTabIndex = tabIndex;
        }

        private void HeadersChange(bool viewMode)
        {
            HeadersChange(viewMode, 0);
        }

        private void tabPanel_TabChange(object sender, System.EventArgs e)
        {
            UserControl oldActive = m_ActiveControl;
            this.m_ActiveControl = null;
            if (m_ViewMode)
            {
                // Visible tab positions depend on rights, so the index is shifted to a fixed page
                // number. Without the journal right, visible tab 0 is diagrams, and i becomes 1.
                int i = tabPanel.ActiveTabIndex;
                if (!ClientStatic.User.RightIsSet("CCStat_Journal"))
                {
                    i++;
                }
                // With neither right no tabs exist, and 999 matches no page, leaving
                // m_ActiveControl null.
                if (!ClientStatic.User.RightIsSet("CCStat_Journal") && !ClientStatic.User.RightIsSet("CCStat_Rep"))
                {
                    i = 999;
                }
                switch (i)
                {
                    case 0:
                        // журнал
                        if (m_journal == null)
                        {
                            m_journal = new CCStatisticsJournal();
                            m_journal.Dock = System.Windows.Forms.DockStyle.Fill;
                            m_journal.Parent = pnlContainer;
                        }
                        m_ActiveControl = m_journal;
                        break;

                    case 1:
                        // диаграммы
                        if (m_diagrams == null)
                        {
                            m_diagrams = new CCStatisticsDiagrams();
                            m_diagrams.Dock = System.Windows.Forms.DockStyle.Fill;
                            m_diagrams.Parent = pnlContainer;
                        }
                        m_ActiveControl = m_diagrams;
                        // Set on every activation so the diagrams control sees true only during a
                        // grid double-click.
                        m_diagrams.FromGrid = this.m_FromGrid;
                        break;

                    case 2:
                        // настройка
                        if (m_settings == null)
                        {
                            m_settings = new CCStatisticsSettings();
                            m_settings.ModifyClick += new EventHandler(settings_ModifyClick);
                            m_settings.GridDoubleClick += new EventHandler(settings_GridDoubleClick);
                            m_settings.Dock = System.Windows.Forms.DockStyle.Fill;
                            m_settings.Parent = pnlContainer;
                        }
                        // The settings page takes over the diagram chosen on the diagrams page,
                        // but only if that page was ever created.
                        if (m_diagrams != null)
                        {
                            m_settings.SelectedDiagram = m_diagrams.SelectedDiagram;
                        }
                        m_ActiveControl = m_settings;
                        break;
                    case 999:
                        break;
                }
                // The visible index is stored, not the page number, so after a change of rights
                // the same value can open a different page.
                ClientStatic.Registry_Set("CCStatisticsPage", tabPanel.ActiveTabIndex);
            }
            else
            {
                switch (tabPanel.ActiveTabIndex)
                {
                    case 0:
                        // свойства
                        if (m_properties == null)
                        {
                            m_properties = new CCStatisticsDiagramProperties();
                            m_properties.NextClick += new EventHandler(properties_NextClick);
                            m_properties.CancelClick += new EventHandler(Properties_CancelClick);
                            m_properties.Dock = System.Windows.Forms.DockStyle.Fill;
                            m_properties.Parent = pnlContainer;
                        }
                        // One properties instance serves every report, so the current report and
                        // folders are handed over again each time the tab opens.
                        m_properties.CubeReport = m_CubeReport;
                        m_properties.Folders = m_Folders;
                        m_ActiveControl = m_properties;
                        break;

                    case 1:
                        // данные
                        if (m_CubeReport != null)
                        {
                            if (m_CubeReport.Type == ECubeReportType.Table)
                            {
                                if (m_data == null)
                                {
                                    m_data = new CCStatisticsDiagramData();
                                    m_data.CancelClick += new EventHandler(Properties_CancelClick);
                                    m_data.SaveClick += new EventHandler(Properties_SaveClick);
                                    m_data.Dock = System.Windows.Forms.DockStyle.Fill;
                                    m_data.Parent = pnlContainer;
                                }
                                m_data.CubeReport = m_CubeReport;
                                m_ActiveControl = m_data;
                            }
                            else if (m_CubeReport.Type == ECubeReportType.StoredProc)
                            {
                                if (m_data_sp == null)
                                {
                                    m_data_sp = new CCStatisticsDiagramData_StoredProc();
                                    m_data_sp.CancelClick += new EventHandler(Properties_CancelClick);
                                    m_data_sp.SaveClick += new EventHandler(Properties_SaveClick);
                                    m_data_sp.Dock = System.Windows.Forms.DockStyle.Fill;
                                    m_data_sp.Parent = pnlContainer;
                                }
                                m_data_sp.CubeReport = m_CubeReport;
                                m_ActiveControl = m_data_sp;
                            }
                        }
                        break;

                    case 2:
                        // доступ
                        CheckCreateAccessControl();
                        m_Access.Report = m_CubeReport;
                        // Loads the access settings of the current report each time the tab is
                        // opened; the third argument tells the page whether the report is new.
                        m_Access.SetupObject(m_CubeReport.Id, (int)ERightLoadType.CCStat_Rep, m_CubeReport.IsJustCreated);
                        m_ActiveControl = m_Access;
                        break;
                }
                // In edit mode 2 is stored, so the next construction opens view tab 2. That is
                // settings when both rights are held; with fewer tabs it is clamped to 0.
                ClientStatic.Registry_Set("CCStatisticsPage", 2);
            }

            // The new child is shown and told ClientShow before the old one is told ClientHide and
            // hidden. ClientShow is forwarded only when there was an earlier child, so the very
            // first activation gets no ClientShow from here.
            if (oldActive != m_ActiveControl)
            {
                if (m_ActiveControl != null)
                {
                    m_ActiveControl.Show();
                    if (oldActive != null)
                    {
                        ClientShow();
                    }
                }
                if (oldActive != null)
                {
                    ClientHide(oldActive);
                    oldActive.Hide();
                }
            }
        }

        /// <summary>
        /// Creates the access page once, hidden so it does not appear before its tab is chosen. Its
        /// cancel and save go to the same handlers as the other edit pages.
        /// </summary>
        private void CheckCreateAccessControl()
        {
            if (m_Access == null)
            {
                m_Access = new AccessPage(m_ColorGroup);
                m_Access.Visible = false;
                m_Access.Dock = System.Windows.Forms.DockStyle.Fill;
                m_Access.Parent = pnlContainer;
                m_Access.CancelClick += new EventHandler(Properties_CancelClick);
                m_Access.SaveClick += new EventHandler(Properties_SaveClick);
                m_Access.SetUpdate();
            }
        }

        /// <summary>
        /// Called when entering edit mode. For an existing report the access page is refreshed only
        /// if it already exists; otherwise the access tab builds it on demand. For a new report the
        /// page is created and prepared at once, so Properties_SaveClick, which saves access only
        /// when m_Access exists, also writes the new report's access even if its tab was never
        /// opened.
        /// </summary>
        private void SetupAccess()
        {
            if (m_CubeReport == null) return;

            if (!m_CubeReport.IsJustCreated)
            {
                if (m_Access != null)
                {
                    // если есть контрол, обновили данные
                    m_Access.SetUpdate();
                    m_Access.Report = m_CubeReport;
                    m_Access.SetupObject(m_CubeReport.Id, (int)ERightLoadType.CCStat_Rep, m_CubeReport.IsJustCreated);
                }
            }
            else
            {
                CheckCreateAccessControl();
                m_Access.Report = m_CubeReport;
                m_Access.SetupObject(m_CubeReport.Id, (int)ERightLoadType.CCStat_Rep, m_CubeReport.IsJustCreated);
                m_Access.Prepare();
            }
        }

        /// <summary>
        /// Does nothing if the access page was never created.
        /// </summary>
        public void SaveAccess()
        {
            if (m_Access != null)
            {
                m_Access.SaveSettings();
            }
        }

        /// <summary>
        /// The key is dropped when no child is active or the active child does not implement
        /// IClientKeyDown.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            IClientKeyDown child = this.m_ActiveControl as IClientKeyDown;
            if (child != null)
            {
                child.KeyDownFromMainForm(e);
            }
        }

        public void ClientShow()
        {
            IClientControl child = this.m_ActiveControl as IClientControl;
            if (child != null)
            {
                child.ClientShow();
            }
        }
        public void ClientHide()
        {
            ClientHide(this.m_ActiveControl);
        }
        /// <summary>
        /// A null ctrl is allowed; the as-cast yields null and nothing is called.
        /// </summary>
        private void ClientHide(UserControl ctrl)
        {
            IClientControl child = ctrl as IClientControl;
            if (child != null)
            {
                child.ClientHide();
            }
        }

        #region m_settings event handlers
        /// <summary>
        /// The report and folders are copied first because both SetupAccess and the edit tabs read
        /// them. HeadersChange(false) then opens the properties tab.
        /// </summary>
        private void settings_ModifyClick(object sender, System.EventArgs e)
        {
            m_CubeReport = m_settings.CubeReport;
            m_Folders = m_settings.Folders;
            SetupAccess();
            HeadersChange(false);
        }
        private void settings_GridDoubleClick(object sender, System.EventArgs e)
        {
            // The flag is raised before the tab switch so the diagrams page sees FromGrid true
            // when it is activated. Its visible index is 1 with the journal right and 0 without.
            m_FromGrid = true;
            // перемещаемся на вкладку с м_diagrams, перечитывая все таблицы
            tabPanel.ActiveTabIndex = ClientStatic.User.RightIsSet("CCStat_Journal") ? 1 : 0;
            // теперь отображаем наобходимый отчет в м_diagrams
            m_diagrams.SetCubeReport(m_settings.CubeReport);
            // Lowered again so later ordinary visits to the diagrams tab pass false.
            m_FromGrid = false;
        }
        #endregion

        #region m_properties event handlers
        private void properties_NextClick(object sender, System.EventArgs e)
        {
            // Moves to the data tab; the properties edits are applied first by
            // tabPanel_ValidateTabChanging.
            tabPanel.ActiveTabIndex = 1;
        }

        /// <summary>
        /// Shared by the properties, data and access pages. Index 2 is the settings tab when both
        /// rights are held; otherwise HeadersChange clamps it to 0.
        /// </summary>
        private void Properties_CancelClick(object sender, System.EventArgs e)
        {
            // Отмена в свойствах и в данных и в доступе
            // переходим в просмотр
            HeadersChange(true, 2);
        }

        /// <summary>
        /// Open edits are applied before CallCenter_Report_Save so the saved report holds them.
        /// Access is saved only after the report save succeeds. Any exception is logged and shown,
        /// and the panel stays in edit mode.
        /// </summary>
        private void Properties_SaveClick(object sender, System.EventArgs e)
        {
            // перепись данных (и обработка других нужных данных) и показ основной формы
            try
            {
                // With no report, nothing is saved, yet the panel still returns to view mode.
                if (m_CubeReport != null)
                {
                    // Only the data page that matches the report's type is applied; a page never
                    // opened is null and is skipped.
                    if (m_CubeReport.Type == ECubeReportType.Table)
                    {
                        // обновляем данные в отчете, который находится в плагине
                        if (m_data != null)
                        {
                            m_data.ApplyChanges();
                        }
                    }
                    else if (m_CubeReport.Type == ECubeReportType.StoredProc)
                    {
                        // обновляем данные в отчете, который находится в плагине
                        if (m_data_sp != null)
                        {
                            m_data_sp.ApplyChanges();
                        }
                    }
                    ClientStatic.CP.CallCenter_Report_Save(m_CubeReport);
                    if (m_Access != null)
                    {
                        m_Access.SaveSettings();
                    }
                }
            }
            catch (Exception x)
            {
                ClientStatic.Log(x);
                ClientStatic.Notify.ShowError(x.Message);
                return;
            }

            // переходим в просмотр
            HeadersChange(true, 2);
        }
        #endregion

        /// <summary>
        /// In edit mode the edits on the page being left are written into the report before the
        /// switch, so moving between tabs keeps them. Properties_SaveClick applies only the data
        /// pages, so properties edits reach the report here when that tab is left. The switch is
        /// never cancelled.
        /// </summary>
        private void tabPanel_ValidateTabChanging(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!m_ViewMode)
            {
                if (m_ActiveControl is CCStatisticsDiagramData)
                {
                    m_data.ApplyChanges();
                }
                else if (m_ActiveControl is CCStatisticsDiagramData_StoredProc)
                {
                    m_data_sp.ApplyChanges();
                }
                else if (m_ActiveControl is CCStatisticsDiagramProperties)
                {
                    m_properties.ApplyChanges();
                }
            }
        }
    }
}
