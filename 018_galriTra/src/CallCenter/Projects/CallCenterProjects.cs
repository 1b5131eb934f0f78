/*
 * Switches a call-center projects screen between a project list and a project editor in one
 * container. m_TabMode picks the mode: SwitchTab rebuilds the tab headers for it, and
 * tabPanel_TabChange builds the matching page on first use and shows it through SwitchControls.
 * Edit and create events from the list store the chosen project and move to editor mode. The
 * editor's close event saves a confirmed project if the user holds the save right, then returns to
 * the list. Both pages are built once and kept, hidden while not shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;

namespace galriTra.CallCenter.Projects
{
    public class CallCenterProjects : UserControl, IClientControl, IClientKeyDown
    {
        galriTra.Controls.lanvariaTabPanel tabPanel;
        private System.Windows.Forms.Panel pnlContainer;
        private System.ComponentModel.Container components;
        public CallCenterProjects()
        {
            InitializeComponent();

            // m_LangPref and m_ColorScheme come from field initializers, which run before this
            // constructor body, so they are set for the header keys and the color lookup.
            SetLanguage();
            SwitchTab(0);

            tabPanel.BackColor = ClientColors.c_MainColor[m_ColorScheme];
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tabPanel = new galriTra.Controls.lanvariaTabPanel();
            pnlContainer = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // tabPanel
            // 
            tabPanel.ActiveTabIndex = -1;
            tabPanel.BackColor = System.Drawing.Color.IndianRed;
            tabPanel.Caption = "#Проекты";
            tabPanel.Dock = System.Windows.Forms.DockStyle.Top;
            tabPanel.Location = new System.Drawing.Point(0, 0);
            tabPanel.Name = "tabPanel";
            tabPanel.Size = new System.Drawing.Size(640, 84);
            tabPanel.TabIndex = 0;
            tabPanel.TabChange += new System.EventHandler(this.tabPanel_TabChange);
            // 
            // pnlContainer
            // 
            pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlContainer.Location = new System.Drawing.Point(0, 84);
            pnlContainer.Name = "pnlContainer";
            pnlContainer.Size = new System.Drawing.Size(640, 396);
            pnlContainer.TabIndex = 1;
            // 
            // CallCenterProjects
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(pnlContainer);
            this.Controls.Add(tabPanel);
            this.Name = "CallCenterProjects";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

        }
        #endregion

        #region Загрузка и установка языка
        /// <summary>
        /// Установка языка
        /// </summary>
        private void SetLanguage()
        {
            tabPanel.Caption = Lang.Get(m_LangPref + "tab.header", "Проекты");
        }
        #endregion

        #region Page Controls

        CCProjectEditor m_ProjectList;
        CCProjectProperties m_ProjectEditor;
        Control m_CurrentControl = null;
        int m_TabMode = 0;
        private lanvaria.Service.TaskManagerSpace.TaskProject m_SelectedProject = null;

        int m_ColorScheme = 1;
        string m_LangPref = "cli.modules.cc.projects.";

        private void tabPanel_TabChange(object sender, EventArgs e)
        {
            Control c = null;
            // The mode picks the page. The active tab index matters only in editor mode, where it
            // selects the editor's inner page.
            switch (m_TabMode)
            {
                case 0:
                    if (m_ProjectList == null)
                    {
                        m_ProjectList = new CCProjectEditor();
                        m_ProjectList.Dock = DockStyle.Fill;
                        m_ProjectList.Visible = true;
                        m_ProjectList.Parent = pnlContainer;
                        m_ProjectList.OnEditProject += new Action<lanvaria.Service.TaskManagerSpace.TaskProject, bool>(m_ProjectList_OnEditProject);
                        m_ProjectList.OnCreateProject += new Action<lanvaria.Service.TaskManagerSpace.TaskProject>(m_ProjectList_OnCreateProject);
                    }

                    // On return from the editor the list moves to the last selected project; a
                    // cancel leaves m_SelectedProject null and skips this.
                    if (m_SelectedProject != null)
                    {
                        m_ProjectList.Locate(m_SelectedProject.Id);
                    }

                    c = m_ProjectList;
                    break;
                case 1:
                    if (m_ProjectEditor == null)
                    {
                        m_ProjectEditor = new CCProjectProperties();
                        m_ProjectEditor.Dock = DockStyle.Fill;
                        m_ProjectEditor.Visible = true;
                        m_ProjectEditor.Parent = pnlContainer;
                        m_ProjectEditor.OnCloseEditor += new Action<lanvaria.Service.TaskManagerSpace.TaskProject>(m_ProjectEditor_OnCloseEditor);
                    }
                    // The project and save state are loaded only when coming from the list. Moving
                    // between the editor's own tabs keeps the pages' unsaved input, which the
                    // Project setter would overwrite.
                    if (m_CurrentControl != m_ProjectEditor)
                    {
                        m_ProjectEditor.Project = m_SelectedProject;
                        m_ProjectEditor.SetSaveEnabled(m_AllowEdit);
                    }
                    // Tab indexes 0, 1 and 2 match the Properties, Extra and Access headers added
                    // by SwitchTab(1) and the cases in CCProjectProperties.SelectTab.
                    m_ProjectEditor.SelectTab(tabPanel.ActiveTabIndex);

                    c = m_ProjectEditor;
                    break;

            }

            SwitchControls(c);
        }

        public void ClientShow()
        {
            // Only the list page is notified, whichever page is shown.
            IClientControl c = m_ProjectList;
            if (c != null) c.ClientShow();
        }

        public void ClientHide()
        {
            IClientControl c = m_ProjectList;
            if (c != null) c.ClientHide();

        }

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            if (m_CurrentControl is IClientKeyDown) 
                (m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
        }

        private void SwitchTab(int mode)
        {
            string sHeader = "";
            // Each mode clears and re-adds its headers and selects the first one: mode 0 has one
            // header, mode 1 has three. Other values change nothing.
            switch (mode)
            {
                case 0:
                    tabPanel.ClearTabs();
                    sHeader = Lang.Get(m_LangPref + "tab.projects", "Проекты");
                    tabPanel.AddTab(sHeader);
                    tabPanel.ActiveTabIndex = 0;
                    break;
                case 1:
                    tabPanel.ClearTabs();
                    sHeader = Lang.Get(m_LangPref + "tab.properties", "Свойства");
                    tabPanel.AddTab(sHeader);
                    sHeader = Lang.Get(m_LangPref + "tab.extra", "Дополнительно");
                    tabPanel.AddTab(sHeader);
                    sHeader = Lang.Get(m_LangPref + "tab.access", "Доступ");
                    tabPanel.AddTab(sHeader);
                    tabPanel.ActiveTabIndex = 0;
                    break;
            }

        }

        private void SwitchControls(Control newcontrol)
        {
            if ((newcontrol == null) || (newcontrol == m_CurrentControl))
                return;

            newcontrol.Show();
            if (newcontrol is IClientControl)
                (newcontrol as IClientControl).ClientShow();
            if (m_CurrentControl != null)
            {
                if (m_CurrentControl is IClientControl)
                    (m_CurrentControl as IClientControl).ClientHide();
                m_CurrentControl.Hide();
            }
            m_CurrentControl = newcontrol;
        }

        private volatile bool m_AllowEdit = true;
        void m_ProjectList_OnEditProject(lanvaria.Service.TaskManagerSpace.TaskProject tp, bool allowedit)
        {
            // A project with no id gets a new Guid first, so the editor's access page has an id to
            // bind to.
            if (tp.Id == Guid.Empty) tp.Id = Guid.NewGuid();

            m_SelectedProject = tp;
            // The list decides whether saving is allowed. An existing editor is updated now, and
            // the tab change applies it again when the editor is entered.
            m_AllowEdit = allowedit;
            if (m_ProjectEditor != null) 
                m_ProjectEditor.SetSaveEnabled(m_AllowEdit);

            m_TabMode = 1;
            SwitchTab(m_TabMode);
        }

        void m_ProjectList_OnCreateProject(lanvaria.Service.TaskManagerSpace.TaskProject tp)
        {
            if (tp.Id == Guid.Empty) tp.Id = Guid.NewGuid();
            // Marking it just created makes the editor build and prepare its access page at once;
            // a new project is always editable.
            tp.IsJustCreated = true;
            m_SelectedProject = tp;
            m_AllowEdit = true;
            if (m_ProjectEditor != null)
                m_ProjectEditor.SetSaveEnabled(m_AllowEdit);

            m_TabMode = 1;
            SwitchTab(m_TabMode);
        }

        void m_ProjectEditor_OnCloseEditor(lanvaria.Service.TaskManagerSpace.TaskProject tp)
        {
            // tp is null on cancel, which clears the selection so the list is not relocated.
            m_SelectedProject = tp;
            
            // On cancel, or without the CCProjects_Save right, nothing goes through
            // ClientStatic.CP and the screen simply returns to the list.
            if (ClientStatic.User.RightIsSet("CCProjects_Save") && tp != null)
            {
                try
                {
                    // An unset creation time (DateTime.MinValue) gets the current local time
                    // before the first save.
                    if (tp.CreationDT == DateTime.MinValue)
                    {
                        tp.CreationDT = DateTime.Now;
                    }

                    ClientStatic.CP.CallCenter_Project_Save(tp);

                    // Access settings are saved only after the project save returns without an
                    // exception.
                    m_ProjectEditor.SaveAccess();
                }
                catch (Exception ex)
                {
                    // Errors are logged and shown. The editor stays open so the edits are not lost.
                    ClientStatic.Log(ex);
                    ClientStatic.Notify.ShowError(ex.Message);
                    return;
                }
            }

            m_TabMode = 0;
            SwitchTab(m_TabMode);
        }

        #endregion
    }
}
