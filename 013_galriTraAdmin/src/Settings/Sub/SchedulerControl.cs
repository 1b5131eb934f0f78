/*
 * Hosts two child controls in one panel and switches between them: a schedule list for browsing
 * and an editor for one task. When the list raises ModifySvcTask, its current task is stored and
 * the editor is swapped in. Cancel clears the task and goes back to the list; Save hands the
 * editor's task to the list's SaveTask and then goes back. Only one child is active at a time,
 * tracked in m_ActiveControl, and the main form's show, hide and key calls are forwarded to it.
 * Each child is built on first use and then reused.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Resources;

using lanvaria.Service.TaskManagerSpace.SVC;

namespace galriTra.Admin.Settings.Sub
{
    public class SchedulerControl : UserControl, IClientControl, IClientKeyDown
    {
        private Container components = null;

        #region private m_MetroViewPanel;
        private ScheduleListControl scheduleList;
        #endregion private m_MetroViewPanel;

        #region private m_EditPanel;
        private ScheduleEditControl scheduleEditor;
        #endregion private m_EditPanel;

        private static string m_LangPref = "cli.modules.admin.settings.svctasks.";
        private UserControl m_ActiveControl = null;
        
        /// <summary>
        /// Carries the task from the list to the editor. It is set on ModifySvcTask and cleared on
        /// Cancel, but stays set after Save.
        /// </summary>
        private SvcTask m_Task = null;

        public SchedulerControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            SetLanguage();
            // Starts in view mode, so the list is created and shown during construction.
            ChangeControls(true);
        }

        #region IClientControl Members

        /// <summary>
        /// Called from main form when client is showing to user
        /// </summary>
        public void ClientShow()
        {
            if (m_ActiveControl != null) m_ActiveControl.Show();
            // Only the list receives ClientShow here; when the editor is active it is just made
            // visible.
            if (m_ActiveControl is ScheduleListControl)
            {
                IClientControl ctl = m_ActiveControl as IClientControl;
                if (ctl != null)
                    ctl.ClientShow();
            }
        }

        /// <summary>
        /// Called from main form when client is hiding from user
        /// </summary>
        public void ClientHide()
        {
            // The active child gets ClientHide before it is hidden.
            IClientControl ctl = m_ActiveControl as IClientControl;
            if (ctl != null)
                ctl.ClientHide();
            if (m_ActiveControl != null) 
                m_ActiveControl.Hide();
        }

        #endregion

        #region IClientKeyDown Members

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            IClientKeyDown iKeyDown = m_ActiveControl as IClientKeyDown;
            if (iKeyDown != null)
                iKeyDown.KeyDownFromMainForm(e);
        }

        #endregion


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
            this.BackColor = System.Drawing.Color.White;
            this.Name = "SchedulerControl";
            this.Size = new System.Drawing.Size(640, 480);
        }
        #endregion


        #region SetLanguage

        void SetLanguage()
        {
        }

        #endregion

        private void ChangeControls(bool isViewMode)
        {
            UserControl oldControl = m_ActiveControl;

            m_ActiveControl = null;

            if (isViewMode)//Контрол просмотра
            {
                // The list is created and subscribed only once, so later switches back reuse the
                // same instance and its handler is never attached twice.
                if (scheduleList == null)
                {
                    scheduleList = new ScheduleListControl();
                    scheduleList.ModifySvcTask += new EventHandler(scheduleList_ModifySvcTask);
                    scheduleList.Dock = DockStyle.Fill;
                    scheduleList.Parent = this;
                }

                m_ActiveControl = scheduleList;
            }
            else
            {
                if (scheduleEditor == null)
                {
                    scheduleEditor = new ScheduleEditControl();
                    scheduleEditor.CancelClick += new EventHandler(scheduleEditor_CancelClick);
                    scheduleEditor.SaveClick += new EventHandler(scheduleEditor_SaveClick);
                    scheduleEditor.Dock = DockStyle.Fill;
                    scheduleEditor.Parent = this;
                }

                // The editor is given the current m_Task on every switch into edit mode, so
                // reopening it shows the task just chosen in the list.
                scheduleEditor.Task = m_Task;

                m_ActiveControl = scheduleEditor;
            }

            // Nothing happens when the mode is unchanged. Otherwise the old child gets ClientHide,
            // the new one is shown and gets ClientShow, and only then is the old one hidden. On
            // construction oldControl is null, so only the list's show steps run.
            if (m_ActiveControl != oldControl)
            {
                IClientControl clc = oldControl as IClientControl;
                if (clc != null)
                    clc.ClientHide();

                if (m_ActiveControl != null)
                    m_ActiveControl.Show();


                clc = m_ActiveControl as IClientControl;
                if (clc != null)
                    clc.ClientShow();

                if (oldControl != null)
                    oldControl.Hide();
            }
        }

        #region ScheduleList

        private void scheduleList_ModifySvcTask(object sender, EventArgs e)
        {
            // Reads the list's Task at the moment the event fires; that is the task the editor
            // will open.
            m_Task = scheduleList.Task;
            ChangeControls(false);
        }

        #endregion ScheduleList



        #region ScheduleEditor

        void scheduleEditor_CancelClick(object sender, EventArgs e)
        {
            m_Task = null;
            ChangeControls(true);
        }

        private void scheduleEditor_SaveClick(object sender, EventArgs e)
        {
            // Saving goes through the list, which receives the editor's Task rather than m_Task.
            this.scheduleList.SaveTask(scheduleEditor.Task);
            ChangeControls(true);
        }
        #endregion ScheduleEditor

    }
}
