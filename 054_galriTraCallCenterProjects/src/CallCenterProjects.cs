/*
 * Hosts a call-center project module that swaps between a project list and a project property
 * editor inside one container panel. A top tab panel shows one tab in list mode and two in editor
 * mode. Its TabChange handler reads m_TabMode, creates the matching child control on first use and
 * hands it to SwitchControls, which shows it and hides the previous one. The list's OnEditProject
 * event stores the chosen project and enters editor mode. The editor's OnCloseEditor event saves
 * the project when the user holds the save right, then returns to list mode.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;
using galriTra.Controls;

namespace galriTra.CallCenter.Projects
{
    /// <summary>
    /// Signature shared by the list's request to edit a project and the editor's close
    /// notification.
    /// </summary>
    public delegate void ProjectEditInvoker(TaskProject tp);

    public class CallCenterProjects : UserControl, IClientControl, IClientKeyDown
    {
        private galriTra.Controls.lanvariaTabPanel tabPanel;
        private System.Windows.Forms.Panel pnlContainer;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public CallCenterProjects()
        {
            InitializeComponent();
            SetLanguage();
            SwitchTab(0);
            // The tab panel colour is taken from ClientColors.c_MainColor, indexed by
            // m_ColorScheme (1 by default).
            this.tabPanel.BackColor = ClientColors.c_MainColor[this.m_ColorScheme];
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
            this.tabPanel = new galriTra.Controls.lanvariaTabPanel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // tabPanel
            // 
            this.tabPanel.ActiveTabIndex = -1;
            this.tabPanel.BackColor = System.Drawing.Color.IndianRed;
            this.tabPanel.Caption = "#Проекты";
            this.tabPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabPanel.Location = new System.Drawing.Point(0, 0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.Size = new System.Drawing.Size(640, 84);
            this.tabPanel.TabIndex = 0;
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
            // CallCenterProjects
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.tabPanel);
            this.Name = "CallCenterProjects";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Index into ClientColors.c_MainColor.
        /// </summary>
        int m_ColorScheme = 1;
        /// <summary>
        /// The list control, created on first entry into mode 0 and then reused.
        /// </summary>
        CCProjectEditor m_ProjectList = null;
        /// <summary>
        /// The properties control, created on first entry into mode 1 and then reused.
        /// </summary>
        CCProjectProperties m_ProjectEditor = null;
        /// <summary>
        /// The child shown in pnlContainer; it receives forwarded key presses.
        /// </summary>
        Control m_CurrentControl = null;

        // для локализации текстов
        string m_LangPref = "cli.modules.cc.projects.";

        #region Инициализация объекта

        /// <summary>
        /// Each text is looked up under m_LangPref plus a key, with a Russian fallback.
        /// </summary>
        private void SetLanguage()
        {
            this.tabPanel.Caption = Lang.Get(m_LangPref + "tab.header", "Проекты");
        }

        #endregion

        #region Объект для просмотра

        /// <summary>
        /// 0 shows the project list and 1 shows the property editor; the edit and close handlers
        /// set it before calling SwitchTab.
        /// </summary>
        int m_TabMode = 0;

        /// <summary>
        /// Chooses the child by m_TabMode, not by the clicked tab, so both editor tabs lead to the
        /// same control.
        /// </summary>
        private void tabPanel_TabChange(object sender, EventArgs e)
        {
            Control newcontrol = null;

            switch (m_TabMode)
            {
                case 0:

                    if (m_ProjectList == null)
                    {
                        m_ProjectList = new CCProjectEditor();
                        m_ProjectList.Dock = System.Windows.Forms.DockStyle.Fill;
                        m_ProjectList.Visible = true;
                        m_ProjectList.Parent = this.pnlContainer;

                        m_ProjectList.OnEditProject += new ProjectEditInvoker(m_ProjectList_OnEditProject);
                    }

                    // The list is moved back to the last edited project, including one that was
                    // just given a new Id.
                    if (m_SelectedProject != null)
                        m_ProjectList.Locate(m_SelectedProject.Id);

                    newcontrol = m_ProjectList;
                    break;

                case 1:

                    if (m_ProjectEditor == null)
                    {
                        m_ProjectEditor = new CCProjectProperties();
                        m_ProjectEditor.Dock = System.Windows.Forms.DockStyle.Fill;
                        m_ProjectEditor.Visible = true;
                        m_ProjectEditor.Parent = this.pnlContainer;

                        m_ProjectEditor.OnCloseEditor += new ProjectEditInvoker(m_ProjectEditor_OnCloseEditor);
                    }

                    // The project is assigned only when entering the editor, so moving between
                    // Properties and Extra does not reload it.
                    if (m_CurrentControl != m_ProjectEditor)
                        m_ProjectEditor.Project = this.m_SelectedProject;

                    // Tab 0 is Properties and tab 1 is Extra, matching the order SwitchTab adds
                    // them.
                    m_ProjectEditor.SelectTab(tabPanel.ActiveTabIndex);
                    newcontrol = m_ProjectEditor;
                    break;
            }

            SwitchControls(newcontrol);
        }

        /// <summary>
        /// Only the list is notified, and nothing happens before the list has been created.
        /// </summary>
        public void ClientShow()
        {
            IClientControl c = m_ProjectList;
            if (c != null)
                c.ClientShow();
        }

        public void ClientHide()
        {
            IClientControl c = m_ProjectList;
            if (c != null)
                c.ClientHide();
        }

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            if (this.m_CurrentControl is IClientKeyDown)
                (this.m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
        }

        /// <summary>
        /// Rebuilds the tab strip for a mode and selects its first tab. Any mode other than 0 or 1
        /// leaves the tabs unchanged.
        /// </summary>
        void SwitchTab(int mode)
        {
            string cap = "";

            switch (mode)
            {
                default:
                    return;

                case 0:
                    tabPanel.ClearTabs();

                    cap = Lang.Get(m_LangPref + "tab.projects", "Проекты");
                    tabPanel.AddTab(cap);
                    tabPanel.ActiveTabIndex = 0;
                    break;

                case 1:
                    tabPanel.ClearTabs();

                    cap = Lang.Get(m_LangPref + "tab.properties", "Свойства");
                    tabPanel.AddTab(cap);

                    cap = Lang.Get(m_LangPref + "tab.extra", "Дополнительно");
                    tabPanel.AddTab(cap);

                    tabPanel.ActiveTabIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// A null control or the control already shown is ignored. Otherwise the new control is
        /// shown before the old one is hidden.
        /// </summary>
        void SwitchControls(Control newcontrol)
        {
            if (newcontrol == null)
                return;

            if (newcontrol == this.m_CurrentControl)
                return;

            newcontrol.Show();

            if (newcontrol is IClientControl)
                (newcontrol as IClientControl).ClientShow();

            if (this.m_CurrentControl != null)
            {
                if (m_CurrentControl is IClientControl)
                    (m_CurrentControl as IClientControl).ClientHide();

                m_CurrentControl.Hide();
            }

            m_CurrentControl = newcontrol;
        }

        #endregion

        #region Методы

        TaskProject m_SelectedProject = null;

        void m_ProjectList_OnEditProject(TaskProject tp)
        {
            // A new project gets an identity before editing, so the list can later locate it by
            // Id.
            if (tp.Id == Guid.Empty)
                tp.Id = Guid.NewGuid();

            m_SelectedProject = tp;
            m_TabMode = 1;
            SwitchTab(m_TabMode);
        }

        void m_ProjectEditor_OnCloseEditor(TaskProject tp)
        {
            m_SelectedProject = tp;

            // Without the save right, or with a null project, the editor closes without saving.
            if (ClientStatic.User.RightIsSet("CCProjects_Save") && tp != null)
            {
                try
                {

                    // The creation time is stamped only on the first save, while it is still
                    // unset.
                    if (tp.CreationDT == DateTime.MinValue)
                        tp.CreationDT = DateTime.Now;

                    ClientStatic.CP.CallCenter_Project_Save(tp);

                }
                catch (Exception ex)
                {
                    // A failed save is logged and shown; the editor stays open so the edits are kept.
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
