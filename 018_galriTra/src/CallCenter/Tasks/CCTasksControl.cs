/*
 * Hosts the call-center task module as one user control: a task list and, after the list raises a
 * create, modify or view event, a set of tabbed editor pages chosen by the task's contact type
 * (voice or SMS), plus a shared access page. On each tab change, the page for that tab is created
 * on first use and placed in the container panel. It then receives the current task, the edit flag
 * and the list's project id, and replaces the previous page. The task being edited is held in
 * m_Task and is read back from the page being left, so the next tab gets the object the previous
 * page held. Save and cancel buttons on every page go through SaveTask or CancelTask, which call
 * ClientStatic.CP, end monopoly mode when a modify started it, and switch back to the list. Show,
 * hide, key and mouse-wheel calls from the main form are passed on to whichever page is active.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Service.TaskManagerSpace;

using galriTra.Controls;
using lanvaria.Service.TaskManagerSpace.Text;
using lanvaria.Objects;

namespace galriTra.CallCenter.Tasks
{
    /// <summary>
    /// Each interface member is implemented by forwarding to m_ActiveControl only when that page
    /// implements the same interface, so pages without it silently ignore the call.
    /// </summary>
    public class CCTasksControl : System.Windows.Forms.UserControl, galriTra.IClientControl, IClientKeyDown, IoktellMouseWheel
    {
        /// <summary>
        /// Indexes ClientColors.c_MainColor for the tab panel background and is passed to the
        /// access page when it is created.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Red;
        /// <summary>
        /// Prefix for localization keys; every Lang.Get in this control that builds a key appends a
        /// suffix such as "tab.header" or "tab.access" to it.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.tasks.";

        private System.Windows.Forms.Panel pnlContainer;
        private galriTra.Controls.lanvariaTabPanel tabPanel;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// True while the list is shown; HeaderChange sets it, and tabPanel_TabChange reads it to
        /// choose between the list and the editor pages.
        /// </summary>
        private bool m_ViewMode = true;
        /// <summary>
        /// Copied to every editor page and to the access page; it is false only after the list
        /// raises ViewTask.
        /// </summary>
        private bool m_EditMode;
        /// <summary>
        /// Chooses CCTask_Create over CCTask_Save in SaveTask; true only after CreateTask.
        /// </summary>
        private bool m_NewTask;
        /// <summary>
        /// Set only by ModifyTask; while true, both saving and cancelling call
        /// CCTask_FinishMonopoly for the task and clear the flag.
        /// </summary>
        private bool m_MonopolyMode;

        /// <summary>
        /// Built on the first tab change in view mode. Editor pages read its projectId, and they
        /// are reached only after HeaderChange(false), which is called only from this view's event
        /// handlers.
        /// </summary>
        private CCTasksView tasksView;
        /// <summary>
        /// Voice editor pages, one per tab, each created on first use and then reused;
        /// UpdateCurrentTask reads the task back from their TaskInfo.
        /// </summary>
        private CCTaskEditMain taskEditMain;
        private CCTaskEditAbonents taskEditAbonents;
        private CCTaskEditOther taskEditOther;
        private CCTaskEditResources taskEditResources;
        
        /// <summary>
        /// SMS editor pages, handled the same way as the voice pages.
        /// </summary>
        private CCTaskEditSMS taskEditSMS;
        private CCTaskEditSMSResources taskEditSMSResources;
        private CCTaskEditSMSOther taskEditSMSOther;
        
        /// <summary>
        /// Single access page shared by voice and SMS tasks; created by CheckCreateAccessControl
        /// and kept for the control's lifetime.
        /// </summary>
        private AccessPage m_Access;

        /// <summary>
        /// Page currently shown in pnlContainer; tabPanel_TabChange leaves it null when the
        /// selected tab index matches no page.
        /// </summary>
        private System.Windows.Forms.UserControl m_ActiveControl;
        /// <summary>
        /// Task being viewed or edited; replaced by the TaskInfo of the page being left and again
        /// before saving.
        /// </summary>
        private lanvaria.Service.TaskManagerSpace.CommonTask m_Task;

        public CCTasksControl()
        {
            InitializeComponent();

            // Replaces the designer caption with the localized one.
            SetLanguage();

            tabPanel.ActiveTabIndex = 0;
            // Builds the single list tab and turns on view mode; pages themselves are created only
            // in tabPanel_TabChange.
            this.HeaderChange(true);

            // Overrides the designer's background with the color for m_ColorGroup.
            this.tabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a tab header docked to the top, 84 pixels high, and a container docked
        /// to fill the rest. The container is added first, so the header is docked before it and
        /// the container takes the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.tabPanel = new galriTra.Controls.lanvariaTabPanel();
            this.SuspendLayout();
            // 
            // pnlContainer
            // 
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 84);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(640, 396);
            this.pnlContainer.TabIndex = 3;
            // 
            // tabPanel
            // 
            this.tabPanel.ActiveTabIndex = -1;
            this.tabPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tabPanel.Caption = "#Задачи";
            this.tabPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabPanel.Location = new System.Drawing.Point(0, 0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.Size = new System.Drawing.Size(640, 84);
            this.tabPanel.TabIndex = 2;
            this.tabPanel.TabChange += new System.EventHandler(this.tabPanel_TabChange);
            // 
            // CCTasksControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.tabPanel);
            this.Name = "CCTasksControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

        }

        private void SetLanguage()
        {
            // Lang.Get is given a default text that stands in when the key has no translation.
            tabPanel.Caption = Lang.Get(m_LangPref + "tab.header", "Задачи");
        }

        #region IClientControl Members

        /// <summary>
        /// Перезагружает данные для активного элемента управления
        /// </summary>
        public void ClientShow()
        {
            if (m_ActiveControl is galriTra.IClientControl)
            {
                (m_ActiveControl as galriTra.IClientControl).ClientShow();
            }
        }

        /// <summary>
        /// Останавливает загрузку данных для активного элемента управления
        /// </summary>
        public void ClientHide()
        {
            if (m_ActiveControl is galriTra.IClientControl)
            {
                (m_ActiveControl as galriTra.IClientControl).ClientHide();
            }
        }

        #endregion

        /// <summary>
        /// Метод обработки нажатия клавиш на клиенте
        /// </summary>
        /// <param name="e">Событие</param>
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            if (m_ActiveControl is IClientKeyDown) (m_ActiveControl as IClientKeyDown).KeyDownFromMainForm(e);
        }

        /// <summary>
        /// Метод обработки прокрутки колеса мыши
        /// </summary>
        /// <param name="e">Событие</param>
        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            if (m_ActiveControl is IoktellMouseWheel) (m_ActiveControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
        }
        #region Навигация по вкладкам

        /// <summary>
        /// Rebuilds the header tabs for the given mode and selects tab. In edit or view of a task,
        /// m_Task must be set. A voice task gets five tabs (indexes 0 to 4), matching the voice
        /// switch in tabPanel_TabChange. An SMS task gets four tabs, or three for an output task.
        /// Any other contact type gets no tabs, but the index is still assigned.
        /// </summary>
        private void HeaderChange(bool viewMode, int tab)
        {
            string str = "";

            tabPanel.ClearTabs();

            // Set before ActiveTabIndex changes below, because tabPanel_TabChange reads this flag
            // to decide which page to show.
            m_ViewMode = viewMode;
            if (viewMode)
            {
                str = Lang.Get(m_LangPref + "tab.tasks", "Задачи");
                tabPanel.AddTab(str);
            }
            else
            {
                switch (m_Task.TaskContactType)
                {
                    case ETaskContactType.Voice:
                        str = Lang.Get(m_LangPref + "tab.voiceparameters", "Параметры");
                        tabPanel.AddTab(str);
                        
                        str = Lang.Get(m_LangPref + "tab.voiceresources", "Ресурсы");
                        tabPanel.AddTab(str);

                        str = Lang.Get(m_LangPref + "tab.voiceabonents", "Абоненты");
                        tabPanel.AddTab(str);
                        
                        str = Lang.Get(m_LangPref + "tab.voiceextra", "Дополнительно");
                        tabPanel.AddTab(str);
                        
                        str = Lang.Get(m_LangPref + "tab.access", "Доступ");
                        tabPanel.AddTab(str);
                        
                        break;
                    case ETaskContactType.SMS:
                        str = Lang.Get(m_LangPref + "tab.textparameters", "Параметры");
                        tabPanel.AddTab(str);

                        str = Lang.Get(m_LangPref + "tab.textresources", "Ресурсы");
                        tabPanel.AddTab(str);

                        // Output SMS tasks have no extra tab, so the access tab moves from index 3
                        // to index 2; tabPanel_TabChange shifts the index back.
                        if (!m_Task.Parameters.IsOutputTask)
                        {
                            str = Lang.Get(m_LangPref + "tab.textextra", "Дополнительно");
                            tabPanel.AddTab(str);
                        }

                        str = Lang.Get(m_LangPref + "tab.access", "Доступ");
                        tabPanel.AddTab(str);
                        
                        break;
                    default:
                        break;
                }
           }
            tabPanel.ActiveTabIndex = tab;
        }

        private void HeaderChange(bool viewMode)
        {
            HeaderChange(viewMode, 0);
        }

        /// <summary>
        /// Pulls the task from the active page, then adjusts it for output tasks of the Task class
        /// only; SMS TextTask objects are not touched here. Search and BaseSearch map to the
        /// Service search method, OutboundCallAbonentSearch maps to Client, and any other query
        /// type leaves the method unchanged.
        /// </summary>
        private void UpdateCurrentTask()
        {
            UpdateCurrentTask(m_ActiveControl);
            if (m_Task is lanvaria.Service.TaskManagerSpace.Task)
            {
                lanvaria.Service.TaskManagerSpace.Task task = m_Task as lanvaria.Service.TaskManagerSpace.Task;
                if (task.Parameters.IsOutputTask)
                {
                    switch (task.ExtraParameters.OperatorQueryType)
                    {
                        case EOperatorQueryType.Search:
                            task.Parameters.DirectDBSearchMethod = EDirectDBOperatorSearchMethod.Service;
                            break;
                        case EOperatorQueryType.BaseSearch:
                            task.Parameters.DirectDBSearchMethod = EDirectDBOperatorSearchMethod.Service;
                            break;
                        case EOperatorQueryType.OutboundCallAbonentSearch:
                            task.Parameters.DirectDBSearchMethod = EDirectDBOperatorSearchMethod.Client;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Matches tmp by reference against each editor page and takes that page's TaskInfo. When
        /// tmp is the list view or the access page, no branch matches and m_Task is left as it was.
        /// </summary>
        private void UpdateCurrentTask(System.Windows.Forms.UserControl tmp)
        {
            if (tmp == taskEditMain)
            { m_Task = taskEditMain.TaskInfo; return; }
            if (tmp == taskEditResources)
            { m_Task = taskEditResources.TaskInfo; return; }
            if (tmp == taskEditAbonents)
            { m_Task = taskEditAbonents.TaskInfo; return; }
            if (tmp == taskEditOther)
            { m_Task = taskEditOther.TaskInfo; return; }

            if (tmp == taskEditSMS)
            { m_Task = taskEditSMS.TaskInfo; return; }
            if (tmp == taskEditSMSResources)
            { m_Task = taskEditSMSResources.TaskInfo; return; }
            if (tmp == taskEditSMSOther)
            { m_Task = taskEditSMSOther.TaskInfo; return; }
        }

        private void tabPanel_TabChange(object sender, System.EventArgs e)
        {
            // The page being left is remembered so edits can be pulled from it and so it can be
            // hidden once the new page is shown.
            System.Windows.Forms.UserControl prevControl = m_ActiveControl;
            // Cleared first so that a tab index with no matching case leaves no page active.
            m_ActiveControl = null;
            if (m_ViewMode)
            {
                if (tasksView == null)
                {
                    tasksView = new CCTasksView();
                    tasksView.ModifyTask += new TaskEventHandler(tasksView_ModifyTask);
                    tasksView.ViewTask += new TaskEventHandler(tasksView_ViewTask);
                    tasksView.CreateTask += new TaskEventHandler(tasksView_CreateTask);
                    tasksView.Dock = DockStyle.Fill;
                    tasksView.Parent = pnlContainer;
                }
                m_ActiveControl = tasksView;
            }
            else
            {
                // Takes the task object from the page being left before handing m_Task to the next
                // page, so a move from Parameters to Resources passes on whatever the Parameters
                // page holds.
                UpdateCurrentTask(prevControl);

                switch (m_Task.TaskContactType)
                {
                    case ETaskContactType.Voice:
                        switch (tabPanel.ActiveTabIndex)
                        {
                            case 0:
                                if (taskEditMain == null)
                                {
                                    taskEditMain = new CCTaskEditMain();
                                    taskEditMain.CancelClick += new EventHandler(this.taskEditMain_CancelClick);
                                    taskEditMain.SaveClick += new EventHandler(this.taskEditMain_SaveClick);
                                    taskEditMain.Dock = DockStyle.Fill;
                                    taskEditMain.Parent = pnlContainer;
                                }
                                taskEditMain.EditMode = m_EditMode;
                                // The project id always comes from the list view, which exists by
                                // now because editing is only entered through its events.
                                taskEditMain.projectID = tasksView.projectId;
                                taskEditMain.TaskInfo = m_Task as lanvaria.Service.TaskManagerSpace.Task;
                                m_ActiveControl = taskEditMain;
                                break;
                            case 1:
                                if (taskEditResources == null)
                                {
                                    taskEditResources = new CCTaskEditResources();
                                    taskEditResources.CancelClick += new EventHandler(this.taskEditResources_CancelClick);
                                    taskEditResources.SaveClick += new EventHandler(this.taskEditResources_SaveClick);
                                    taskEditResources.Dock = DockStyle.Fill;
                                    taskEditResources.Parent = pnlContainer;
                                }
                                taskEditResources.EditMode = m_EditMode;
                                taskEditResources.projectID = tasksView.projectId;
                                taskEditResources.TaskInfo = m_Task as lanvaria.Service.TaskManagerSpace.Task;
                                m_ActiveControl = taskEditResources;
                                break;
                            case 2:
                                if (taskEditAbonents == null)
                                {
                                    taskEditAbonents = new CCTaskEditAbonents();
                                    taskEditAbonents.CancelClick += new EventHandler(taskEditAbonents_CancelClick);
                                    taskEditAbonents.SaveClick += new EventHandler(taskEditAbonents_SaveClick);
                                    taskEditAbonents.Dock = DockStyle.Fill;
                                    taskEditAbonents.Parent = pnlContainer;
                                }
                                taskEditAbonents.EditMode = m_EditMode;
                                taskEditAbonents.projectID = tasksView.projectId;
                                taskEditAbonents.TaskInfo = m_Task as lanvaria.Service.TaskManagerSpace.Task;
                                m_ActiveControl = taskEditAbonents;
                                break;
                            case 3:
                                if (taskEditOther == null)
                                {
                                    taskEditOther = new CCTaskEditOther();
                                    taskEditOther.CancelClick += new EventHandler(taskEditOther_CancelClick);
                                    taskEditOther.SaveClick += new EventHandler(taskEditOther_SaveClick);
                                    taskEditOther.Dock = DockStyle.Fill;
                                    taskEditOther.Parent = pnlContainer;
                                }
                                taskEditOther.EditMode = m_EditMode;
                                taskEditOther.projectID = tasksView.projectId;
                                taskEditOther.TaskInfo = m_Task as lanvaria.Service.TaskManagerSpace.Task;
                                m_ActiveControl = taskEditOther;
                                break;
                            case 4:
                                CheckCreateAccessControl();
                                m_Access.EditMode = m_EditMode;
                                m_Access.Task = m_Task;
                                // Passes the task id, the constant 102 and whether the task is
                                // newly created, the same call SetupAccess makes.
                                m_Access.SetupObject(m_Task.Id, 102, m_Task.IsJustCreated);
                                m_ActiveControl = m_Access;
                                break;
                            default:
                                break;
                        }
                        break;
                    case ETaskContactType.SMS:
                        // Converts the visible tab index into a page number. For a non-output
                        // task, tabs 0 to 3 map directly. For an output task, tabs are Parameters
                        // 0, Resources 1 and Access 2; tab 2 becomes p = 3 and opens the access
                        // page, while 0 and 1 stay unchanged.
                        var p = tabPanel.ActiveTabIndex;
                        if (m_Task.Parameters.IsOutputTask)
                        {
                            p = p >= 2? p+1: p;
                        }

                        switch (p)
                        {
                            case 0:
                                if (taskEditSMS == null)
                                {
                                    taskEditSMS = new CCTaskEditSMS();
                                    taskEditSMS.CancelClick += new EventHandler(taskEditSMS_CancelClick);
                                    taskEditSMS.SaveClick += new EventHandler(taskEditSMS_SaveClick);
                                    taskEditSMS.Dock = DockStyle.Fill;
                                    taskEditSMS.Parent = pnlContainer;
                                }
                                taskEditSMS.EditMode = m_EditMode;
                                taskEditSMS.projectID = tasksView.projectId;
                                taskEditSMS.TaskInfo = m_Task as TextTask;
                                m_ActiveControl = taskEditSMS;
                                break;
                            case 1:
                                if (taskEditSMSResources == null)
                                {
                                    taskEditSMSResources = new CCTaskEditSMSResources();
                                    taskEditSMSResources.CancelClick += new EventHandler(taskEditSMSResources_CancelClick);
                                    taskEditSMSResources.SaveClick += new EventHandler(taskEditSMSResources_SaveClick);
                                    taskEditSMSResources.Dock = DockStyle.Fill;
                                    taskEditSMSResources.Parent = pnlContainer;
                                }
                                taskEditSMSResources.EditMode = m_EditMode;
                                taskEditSMSResources.projectID = tasksView.projectId;
                                taskEditSMSResources.TaskInfo = m_Task as TextTask;
                                m_ActiveControl = taskEditSMSResources;
                                break;
                            case 2:
                                if (taskEditSMSOther == null)
                                {
                                    taskEditSMSOther = new CCTaskEditSMSOther();
                                    taskEditSMSOther.CancelClick += new EventHandler(taskEditSMSOther_CancelClick);
                                    taskEditSMSOther.SaveClick += new EventHandler(taskEditSMSOther_SaveClick);
                                    taskEditSMSOther.Dock = DockStyle.Fill;
                                    taskEditSMSOther.Parent = pnlContainer;
                                }
                                taskEditSMSOther.EditMode = m_EditMode;
                                taskEditSMSOther.projectID = tasksView.projectId;
                                taskEditSMSOther.TaskInfo = m_Task as TextTask;
                                m_ActiveControl = taskEditSMSOther;
                                break;
                            case 3:
                                CheckCreateAccessControl();
                                m_Access.EditMode = m_EditMode;
                                m_Access.Task = m_Task;
                                m_Access.SetupObject(m_Task.Id, 102, m_Task.IsJustCreated);
                                m_ActiveControl = m_Access;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            #region Подмена формы

            // Nothing is swapped when the same page is selected again, for example when the active
            // tab is reassigned to its current index.
            if (m_ActiveControl != prevControl)
            {
                // The page being left is told to stop loading before it is hidden.
                if (prevControl is galriTra.IClientControl)
                {
                    (prevControl as galriTra.IClientControl).ClientHide();
                }

                if (m_ActiveControl != null)
                {
                    m_ActiveControl.Show();
                    // ClientShow is called only when a page was showing before; the first page
                    // shown after startup gets only Show().
                    if (prevControl != null)
                        if (m_ActiveControl is galriTra.IClientControl)
                        {
                            (m_ActiveControl as galriTra.IClientControl).ClientShow();
                        }
                }

                // The old page is hidden after the new one is shown.
                if (prevControl != null)
                    prevControl.Hide();
            }

            #endregion

        }

        /// <summary>
        /// Creates the access page once, hidden so it does not cover the current page until
        /// tabPanel_TabChange shows it. SetUpdate runs only here at creation; SetupAccess calls it
        /// again for existing tasks.
        /// </summary>
        private void CheckCreateAccessControl()
        {
            if (m_Access == null)
            {
                m_Access = new AccessPage(m_ColorGroup);
                m_Access.Visible = false;
                m_Access.Dock = DockStyle.Fill;
                m_Access.Parent = pnlContainer;
                m_Access.CancelClick += new EventHandler(Access_CancelClick);
                m_Access.SaveClick += new EventHandler(Access_SaveClick);
                m_Access.SetUpdate();
            }
        }

        /// <summary>
        /// Prepares the access page when entering create or modify. For an existing task, the page
        /// is refreshed only if it already exists; otherwise it is set up when its tab is opened.
        /// For a new task the page is always created and prepared, so SaveAccess will call
        /// SaveSettings even if the access tab is never opened.
        /// </summary>
        private void SetupAccess()
        {
            // A null task leaves the access page untouched.
            if (m_Task == null)
                return;

            if (!m_Task.IsJustCreated)
            {
                if (m_Access != null)
                {
                    m_Access.Task = m_Task;
                    m_Access.SetUpdate();
                    m_Access.SetupObject(m_Task.Id, 102, m_Task.IsJustCreated);
                }
            }
            else
            {
                CheckCreateAccessControl();
                m_Access.Task = m_Task;
                m_Access.SetupObject(m_Task.Id, 102, m_Task.IsJustCreated);
                m_Access.Prepare();
            }
        }

        /// <summary>
        /// Returns true when no access page exists, so saving a task whose access tab was never
        /// built does not fail.
        /// </summary>
        public bool SaveAccess()
        {
            if (m_Access == null)
                return true;
            return m_Access.SaveSettings();
        }

        #endregion

        #region Обработка событий

        /// <summary>
        /// New task: editable, saved with CCTask_Create, and no monopoly to release.
        /// </summary>
        void tasksView_CreateTask(CommonTask taskInfo)
        {
            m_MonopolyMode = false;
            m_EditMode = true;
            m_NewTask = true;
            m_Task = taskInfo;
            SetupAccess();
            HeaderChange(false);
        }

        /// <summary>
        /// Existing task opened for editing: monopoly mode is on, so save or cancel will call
        /// CCTask_FinishMonopoly for it.
        /// </summary>
        void tasksView_ModifyTask(CommonTask taskInfo)
        {
            m_MonopolyMode = true;
            m_EditMode = true;
            m_NewTask = false;
            m_Task = taskInfo;
            SetupAccess();
            HeaderChange(false);
        }

        /// <summary>
        /// Read-only view; SetupAccess is not called here, but opening the access tab still loads
        /// the task through tabPanel_TabChange.
        /// </summary>
        void tasksView_ViewTask(CommonTask taskInfo)
        {
            m_MonopolyMode = false;
            m_EditMode = false;
            m_NewTask = false;
            m_Task = taskInfo;
            HeaderChange(false);
        }

        /// <summary>
        /// Releases monopoly if held, returns to the list, and clears the task from this page.
        /// </summary>
        void taskEditMain_CancelClick(object sender, System.EventArgs e)
        {
            CancelTask();
            HeaderChange(true);
            taskEditMain.TaskInfo = null;
        }

        void taskEditMain_SaveClick(object sender, System.EventArgs e)
        {
            // A failed save returns early, so the user stays on the page with their edits.
            if (SaveTask() == false) return;
            HeaderChange(true);
            taskEditMain.TaskInfo = null;
        }

        void taskEditResources_CancelClick(object sender, System.EventArgs e)
        {
            CancelTask();
            HeaderChange(true);
            taskEditResources.TaskInfo = null;
        }

        void taskEditResources_SaveClick(object sender, System.EventArgs e)
        {
            if (SaveTask() == false) return;
            HeaderChange(true);
            taskEditResources.TaskInfo = null;
        }

        void taskEditAbonents_CancelClick(object sender, System.EventArgs e)
        {
            CancelTask();
            HeaderChange(true);
            taskEditMain.TaskInfo = null;
        }

        void taskEditAbonents_SaveClick(object sender, System.EventArgs e)
        {
            if (SaveTask() == false) return;
            HeaderChange(true);
            taskEditMain.TaskInfo = null;
        }

        void taskEditOther_CancelClick(object sender, System.EventArgs e)
        {
            CancelTask();
            HeaderChange(true);
            taskEditMain.TaskInfo = null;
        }

        void taskEditOther_SaveClick(object sender, System.EventArgs e)
        {
            if (SaveTask() == false) return;
            HeaderChange(true);
            taskEditMain.TaskInfo = null;
        }

        void taskEditSMS_CancelClick(object sender, EventArgs e)
        {
            CancelTask();
            HeaderChange(true);
            taskEditSMS.TaskInfo = null;
        }

        void taskEditSMS_SaveClick(object sender, EventArgs e)
        {
            if (SaveTask() == false) return;
            HeaderChange(true);
            taskEditSMS.TaskInfo = null;
        }

        void taskEditSMSResources_CancelClick(object sender, EventArgs e)
        {
            CancelTask();
            HeaderChange(true);
            taskEditSMSResources.TaskInfo = null;
        }

        void taskEditSMSResources_SaveClick(object sender, EventArgs e)
        {
            if (SaveTask() == false) return;
            HeaderChange(true);
            taskEditSMSResources.TaskInfo = null;
        }

        void taskEditSMSOther_CancelClick(object sender, EventArgs e)
        {
            CancelTask();
            HeaderChange(true);
            taskEditSMSOther.TaskInfo = null;
        }

        void taskEditSMSOther_SaveClick(object sender, EventArgs e)
        {
            if (SaveTask() == false) return;
            HeaderChange(true);
            taskEditSMSOther.TaskInfo = null;
        }
        #endregion

        #region Доступ

        /// <summary>
        /// Cancelling from the access page ends monopoly and returns to the list without clearing
        /// any editor page's TaskInfo.
        /// </summary>
        void Access_CancelClick(object sender, EventArgs e)
        {
            CancelTask();
            HeaderChange(true);
        }

        void Access_SaveClick(object sender, EventArgs e)
        {
            // The access page saves through SaveTask, so the task itself is stored as well as its
            // access settings.
            if (SaveTask() == false) return;
            HeaderChange(true);
        }

        #endregion
        /// <summary>
        /// Runs the full save in this order: a privilege check, pulling edits from the active page,
        /// create or save, access settings, locating the item in the list, and ending monopoly. It
        /// returns false on a failed check, a failed access save or any exception; in each case the
        /// caller keeps the editor open.
        /// </summary>
        private bool SaveTask()
        {
            try
            {
                bool correct = true;
                // The task must exist and either be newly created or carry the task-edit privilege
                // for the current user; starting from true, the &= leaves correct equal to this
                // test.
                correct &= m_Task != null && (m_Task.IsJustCreated || m_Task.UserPrivileges.Contains(lanvaria.Objects.PolicyConstants.PrivilegeId_TaskEdit));
                if (correct == false)
                {
                    string msg = "Недостаточно прав для выполнения действия.";
                    msg = Lang.Get("cli.notify.deniedbyrole", msg);
                    ClientStatic.Notify.ShowWarning(msg);
                    return false;
                }
                // Runs after the check and before the service call, so the stored task includes
                // the active page's edits and the derived search method.
                UpdateCurrentTask();
                if (m_NewTask)
                {
                    ClientStatic.CP.CCTask_Create(m_Task);
                }
                else
                {
                    ClientStatic.CP.CCTask_Save(m_Task);
                }
                // The task has already been created or saved when this returns false, and monopoly
                // is then not ended here.
                if (SaveAccess() == false) return false;
                // Uses the task's Id after the create or save call, so the list can select the
                // stored item.
                tasksView.LocateItemId = m_Task.Id;
                if (m_MonopolyMode)
                {
                    ClientStatic.CP.CCTask_FinishMonopoly(m_Task.Id);
                    m_MonopolyMode = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ClientStatic.Log("CCTasks - Save", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends nothing to the service unless monopoly mode is on; created and viewed tasks only
        /// leave the editor.
        /// </summary>
        private void CancelTask()
        {
            if (m_MonopolyMode)
            {
                ClientStatic.CP.CCTask_FinishMonopoly(m_Task.Id);
                m_MonopolyMode = false;
            }
        }
    }
}
