/*
 * Hosts the property pages of one call-center project above a Save/Cancel button bar and reports
 * the outcome through OnCloseEditor. The Project setter passes the project to each page already
 * built and prepares the access page. SelectTab builds pages on first use and shows one at a time
 * in MainPanel through SwitchControls. Save (F2, tag 1) has each built page write its fields back
 * into the shared m_Project and then raises OnCloseEditor with it; Cancel (Esc, tag 2) raises it
 * with null. Keys from the main form reach the visible page first and the button bar only if the
 * page left them unhandled.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Projects
{
    /// <summary>
    /// Панель редактирования свойств проекта (колл-центра)
    /// </summary>
    public class CCProjectProperties : UserControl, IClientControl, IClientKeyDown
    {
        /// <summary>
        /// Backing delegate for OnCloseEditor; the explicit add/remove accessors let the class
        /// check it for null and invoke it directly.
        /// </summary>
        private event Action<TaskProject> m_CloseEditorHandler;
        public event Action<TaskProject> OnCloseEditor
        {
            add { m_CloseEditorHandler += value; }
            remove { m_CloseEditorHandler -= value; }
        }

        galriTra.Controls.lanvariaButtonBar ButtonBar;

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Panel MainPanel;

        galriTra.CallCenter.Projects.Controls.CCProjectBaseProps m_BaseProps;
        galriTra.CallCenter.Projects.Controls.CCProjectUResults m_UResults;
        galriTra.Controls.PolicyPage m_Access;
        galriTra.Controls.EColorGroup m_ColorGroup =
            galriTra.Controls.EColorGroup.cgCommon;

        string m_LangPref = "cli.modules.cc.projects.";

        public CCProjectProperties()
        {
            InitializeComponent();
            SetLanguage();

            string s;

            s = Lang.Get("cli.buttons.save", "Сохранить");
            // The last argument is the tag handed back to ButtonBar_OnButtonPressed: 1 means save,
            // 2 means cancel. SetSaveEnabled also addresses the save button by 1.
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "F2", Keys.F2, 1));
            s = Lang.Get("cli.buttons.cancel", "Отмена");
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "Esc", Keys.Escape, 2));
            ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(ButtonBar_OnButtonPressed);
            ButtonBar.ColorGroup = m_ColorGroup;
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
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Main;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 373);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(616, 59);
            this.ButtonBar.TabIndex = 0;
            // 
            // MainPanel
            // 
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(616, 373);
            this.MainPanel.TabIndex = 1;
            // 
            // CCProjectProperties
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "CCProjectProperties";
            this.Size = new System.Drawing.Size(616, 432);
            this.ResumeLayout(false);

        }
        #endregion

        #region Загрузка и установка языка
        /// <summary>
        /// Установка языка
        /// </summary>
        private void SetLanguage()
        {
        }
        #endregion


        #region ICLientControl

        public TaskProject Project
        {
            get { return m_Project; }
            // Only pages that already exist receive the project here; pages built later get it in
            // SelectTab. SetupAccess reads m_Project.IsJustCreated, so the setter expects a
            // non-null project.
            set
            {
                m_Project = value;
                if (m_BaseProps != null) m_BaseProps.Project = m_Project;
                if (m_UResults != null) m_UResults.Project = m_Project;

                SetupAccess();
            }
        }

        void SwitchControls(Control newcontrol)
        {
            // Null, or the page already shown, changes nothing, so repeated SelectTab calls for
            // the same index neither hide nor reshow it.
            if ((newcontrol == null) || (newcontrol == m_CurrentControl))
                return;

            // The new page is shown before the old one is hidden, and each gets ClientShow or
            // ClientHide if it implements IClientControl.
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

        #endregion

        #region ButtonBar

        void ButtonBar_OnButtonPressed(object Tag)
        {
            int b = (int)Tag;
            switch (b)
            {
                case 1:
                    // F2
                    if (m_CloseEditorHandler != null)
                    {
                        // With no subscriber nothing is collected or raised. Each page built so
                        // far copies its edits into m_Project by ref; pages never opened leave the
                        // project's fields as loaded.
                        if (m_BaseProps != null) m_BaseProps.FillProjectBySelected(ref m_Project);
                        if (m_UResults != null) m_UResults.FillProjectBySelected(ref m_Project);
                        m_CloseEditorHandler(m_Project);
                    }
                    break;
                // Cancel passes null instead of the project, so the owner can tell nothing was
                // confirmed.
                case 2:
                    // Esc
                    if (m_CloseEditorHandler != null) m_CloseEditorHandler(null);
                    break;
            }
        }
        #endregion

        Control m_CurrentControl = null;
        TaskProject m_Project = null;

        public void SelectTab(int index)
        {
            // Index 0 is the base properties, 1 the results page and 2 access; any other index
            // leaves c null, and SwitchControls then does nothing.
            Control c = null;
            switch (index)
            {
                case 0: 
                    if (m_BaseProps == null)
                    {
                        // The page is built with the current project because the Project setter
                        // only reached the pages that existed at that time.
                        m_BaseProps = new galriTra.CallCenter.Projects.Controls.CCProjectBaseProps();
                        
                        m_BaseProps.Dock = DockStyle.Fill;
                        m_BaseProps.Visible = true;
                        m_BaseProps.Parent = MainPanel;
                        m_BaseProps.Project = m_Project;
                    }

                    c = m_BaseProps;
                    break;
                case 1:
                    if (m_UResults == null)
                    {
                        m_UResults = new galriTra.CallCenter.Projects.Controls.CCProjectUResults();

                        m_UResults.Dock = DockStyle.Fill;
                        m_UResults.Visible = true;
                        m_UResults.Parent = MainPanel;
                        m_UResults.Project = m_Project;
                    }

                    c = m_UResults;
                    break;
                case 2:
                    CheckCreateAccessControl();
                    // The access page is rebound and prepared on every visit to this tab, not only
                    // the first.
                    m_Access.SetupObject(m_Project.Id, 101, m_Project.IsJustCreated);
                    m_Access.Prepare();
                    c = m_Access;
                    break;
            }

            SwitchControls(c);
        }

        void CheckCreateAccessControl()
        {
            if (m_Access == null)
            {
                m_Access = new galriTra.Controls.PolicyPage(m_ColorGroup);
                m_Access.Visible = false;
                m_Access.Dock = DockStyle.Fill;
                m_Access.Parent = MainPanel;
                m_Access.SetUpdate();
            }
        }

        private void SetupAccess()
        {
            // For an existing project the access page is refreshed only if it was already built;
            // otherwise it is built on the first visit to tab 2.
            if (!m_Project.IsJustCreated)
            {
                if (m_Access != null)
                {
                    m_Access.SetUpdate();
                    m_Access.SetupObject(m_Project.Id, 101, m_Project.IsJustCreated);
                }
            }
            else
            {
                // A just-created project gets its access page built and prepared now, even if tab
                // 2 is never opened, so SaveAccess (which skips a null m_Access) will save it.
                CheckCreateAccessControl();
                m_Access.SetupObject(m_Project.Id, 101, m_Project.IsJustCreated);
                m_Access.Prepare();
            }
        }

        /// <summary>
        /// The owner calls this after the project itself has been saved.
        /// </summary>
        public void SaveAccess()
        {
            if (m_Access != null)
            {
                m_Access.SaveSettings();
            }
        }

        public void SetSaveEnabled(bool enabled)
        {
            // 1 is the save button's tag, so only F2 is switched on or off.
            ButtonBar.ChangeButtonEnable(1, enabled);
        }

        #region ClientControl

        public void ClientShow()
        {
            if (m_CurrentControl is IClientControl)
                (m_CurrentControl as IClientControl).ClientShow();
        }

        public void ClientHide()
        {
            if (m_CurrentControl is IClientControl)
                (m_CurrentControl as IClientControl).ClientHide();
        }

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            if (m_CurrentControl is IClientKeyDown)
                (m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
            // The button bar sees the key only if the page did not set Handled, so F2 and Esc
            // still work on pages that ignore them.
            if (!e.Handled) ButtonBar.KeyDownFromMainForm(e);
        }

        #endregion
    }
}
