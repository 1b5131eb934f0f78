/*
 * Hosts the call-center resource view: a tab strip whose tabs create task, operator, line and
 * (with the CCResources_Abonents right) abonent pages inside BackPanel on first use, and a
 * WinForms timer that periodically requests resource rows. A refresh is handed to
 * ResourceCounter.StartThread, fetches rows with CallCenter_Resource_GetInfo using the current
 * page's interval, and passes them back through BeginInvoke to RefreshData. RefreshData splits the
 * rows into operator, external-line and task lists and gives them to the active page. The split
 * lists are cached so a newly selected page can be filled without another server call. Keyboard,
 * mouse-wheel and show/hide notifications are forwarded to whichever page is current.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace galriTra.CallCenter.Resources
{
    public partial class BaseResourceControl : UserControl,IClientControl, IClientKeyDown, IoktellMouseWheel
    {
        /// <summary>
        /// Holds the most recently constructed instance; the constructor assigns it as its last
        /// step.
        /// </summary>
        private static BaseResourceControl m_ResourceControl = null;
        public static BaseResourceControl ResourceControl
        {
            get
            {
                return m_ResourceControl;
            }
        }


        string m_LangPref = "cli.modules.cc.resources.";
        private Control m_CurrentControl=null;

        private ResourceTasksControl m_TaskPage=null;
        private ResourceOperatorsControl m_OperatorPage=null;
        private ResourceLinesControl m_LinePage=null;
        private ResourceAbonentsControl m_AbonPage=null;
        private System.Windows.Forms.Timer m_UpdateTimer=null;
        /// <summary>
        /// Timer period in milliseconds derived from the service setting in seconds, e.g. 30 s
        /// gives 30000 ms.
        /// </summary>
        private int m_UpdateIntervalMS = lanvaria.Service.ServiceSettings.i_ResourceRefreshIntervalSec * 1000;
        /// <summary>
        /// Interval in minutes sent to the server and carried from one page to the next when tabs
        /// switch.
        /// </summary>
        private int m_IntervalMinutes = 10;
        
        /// <summary>
        /// Last full row set received; the three lists below are rebuilt from it by type on each
        /// refresh.
        /// </summary>
        private System.Collections.ArrayList m_AllItems = null;
        private System.Collections.ArrayList m_ItemsOperator = null;
        private System.Collections.ArrayList m_ItemsExtLine = null;
        private System.Collections.ArrayList m_ItemsTask = null;

        delegate void RefreshDataInvoker(System.Collections.ArrayList rows);
        RefreshDataInvoker h_refresh=null;
        /// <summary>
        /// Guards the check-and-set of m_IsRefreshing so only one fetch runs at a time; the flag is
        /// volatile because it is cleared outside the lock.
        /// </summary>
        object m_RefreshLock = new object();
        volatile bool m_IsRefreshing = false;

        /// <summary>
        /// Environment.TickCount at the end of the last fetch, kept as uint so the subtraction in
        /// RefreshDataAsyncFunc stays correct when TickCount rolls over.
        /// </summary>
        uint m_RefreshTick = 0;
        
        public BaseResourceControl()
        {
            InitializeComponent();
            SetLanguage();
			CResourceDrawing.InitColors();
            this.Tab.BackColor = ClientColors.c_MainColor[1];
            // The lists are created up front so a page selected before any data arrives receives
            // empty lists rather than null.
            if (m_ItemsOperator == null)
            {
                m_ItemsOperator = new System.Collections.ArrayList();
            }
            if (m_ItemsExtLine == null)
            {
                m_ItemsExtLine = new System.Collections.ArrayList();
            }
            if (m_ItemsTask == null)
            {
                m_ItemsTask = new System.Collections.ArrayList();
            }

            string capTab = "";
            capTab = lanvaria.Objects.Lang.Get(m_LangPref + "tab.tasks", "Задачи");
            Tab.AddTab(capTab);
            capTab = lanvaria.Objects.Lang.Get(m_LangPref + "tab.operators", "Операторы");
            Tab.AddTab(capTab);
            capTab = lanvaria.Objects.Lang.Get(m_LangPref + "tab.lines", "Линии");
            Tab.AddTab(capTab);
            // The abonents tab is added only with this right, so tab index 3 exists only for such
            // users.
            if (ClientStatic.User.RightIsSet("CCResources_Abonents"))
            {
                capTab = lanvaria.Objects.Lang.Get(m_LangPref + "tab.abonents", "Абоненты");
                Tab.AddTab(capTab);
            }
            Tab.TabChange += new EventHandler(Tab_TabChange);
            Tab.ActiveTabIndex = 0;

            m_ResourceControl = this;
        }

        

        private void SetLanguage()
        {
            Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.header", "Ресурсы");
        }

        #region IClientControl Members

        public void ClientShow()
        {
            // A refresh is requested every time the control is shown, not only on timer ticks.
            RefreshDataAsync(false);
            // The timer is created once on first show and reused; later shows only restart it.
            if (m_UpdateTimer == null)
            {
                m_UpdateTimer = new System.Windows.Forms.Timer();
                m_UpdateTimer.Tick += new EventHandler(m_UpdateTimer_Tick);
                m_UpdateTimer.Interval = m_UpdateIntervalMS;
            }
            m_UpdateTimer.Start();
            if (m_CurrentControl is IClientControl)
            { 
                (m_CurrentControl as IClientControl).ClientShow();
            }
        }

        
        #endregion

        #region IClientKeyDown Members

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            if (m_CurrentControl is IClientKeyDown)
            {
                (m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
            }
        }

        #endregion

        #region IClientControl Members


        public void ClientHide()
        {
            if (m_CurrentControl is IClientControl)
            { 
                (m_CurrentControl as IClientControl).ClientHide();
            }
            m_UpdateTimer.Stop();
        }

        #endregion

        /// <summary>
        /// Resolves the page for the newly active tab, creating it on first use docked into
        /// BackPanel and hidden, and does the switch only if the page actually changed.
        /// </summary>
        private void Tab_TabChange(object sender, EventArgs e)
        {
            Control lastControl = m_CurrentControl;
            switch (Tab.ActiveTabIndex)
            { 
                case 0:
                    if (m_TaskPage == null)
                    {
                        m_TaskPage = new ResourceTasksControl();
                        m_TaskPage.Dock = System.Windows.Forms.DockStyle.Fill;
                        m_TaskPage.Visible = false;
                        m_TaskPage.Parent = BackPanel;
                        m_TaskPage.OnIntervalChanged += new EventHandler(m_Page_OnIntervalChanged);
                    }
                    m_CurrentControl = m_TaskPage;
                    break;
                case 1:
                    if (m_OperatorPage == null)
                    {
                        m_OperatorPage = new ResourceOperatorsControl();
                        m_OperatorPage.Dock = System.Windows.Forms.DockStyle.Fill;
                        m_OperatorPage.Visible = false;
                        m_OperatorPage.Parent = BackPanel;
                        m_OperatorPage.OnIntervalChanged += new EventHandler(m_Page_OnIntervalChanged);
                    }
                    m_CurrentControl = m_OperatorPage;
                    break;
                case 2:
                    if (m_LinePage == null)
                    {
                        m_LinePage = new ResourceLinesControl();
                        m_LinePage.Dock = System.Windows.Forms.DockStyle.Fill;
                        m_LinePage.Visible = false;
                        m_LinePage.Parent = BackPanel;
                        m_LinePage.OnIntervalChanged += new EventHandler(m_Page_OnIntervalChanged);
                    }
                    m_CurrentControl = m_LinePage;
                    break;
                case 3:
                    if (m_AbonPage == null)
                    {
                        m_AbonPage = new ResourceAbonentsControl();
                        m_AbonPage.Dock = System.Windows.Forms.DockStyle.Fill;
                        m_AbonPage.Visible = false;
                        m_AbonPage.Parent = BackPanel;
                    }
                    m_CurrentControl = m_AbonPage;
                    break;
            }

            if (lastControl == m_CurrentControl)
            {
                return;
            }

            // The interval chosen on the page being left is read back and pushed into the new
            // page, so the selection survives tab switches.
            if (lastControl is IResourceModulePage)
            {
                m_IntervalMinutes = (lastControl as IResourceModulePage).SelectedInterval;
            }

            // The new page is filled from the cached lists of the last fetch, without contacting
            // the server.
            if (m_CurrentControl is IResourceModulePage)
            {
                (m_CurrentControl as IResourceModulePage).SelectedInterval = m_IntervalMinutes;
                (m_CurrentControl as IResourceModulePage).RefreshData(m_ItemsOperator, m_ItemsExtLine, m_ItemsTask);
            }
            // The new page is shown and told it is visible before the previous page gets
            // ClientHide and is hidden.
            m_CurrentControl.Show();
            if (m_CurrentControl is IClientControl)
            {
                (m_CurrentControl as IClientControl).ClientShow();
            }

            if (lastControl != null)
            { 
                if(lastControl is IClientControl)
                {
                    (lastControl as IClientControl).ClientHide();
                }
                lastControl.Hide();
            }
        }

        private void StopUpdateTimer()
        {
            if (m_UpdateTimer != null)
            {
                m_UpdateTimer.Stop();
            }
        }

        private void StartUpdateTimer()
        {
            if (m_UpdateTimer != null)
            {
                m_UpdateTimer.Start();
            }
        }



        /// <summary>
        /// Stopping and restarting the WinForms timer around the request resets its countdown, so
        /// the next tick comes a full interval after this call; the fetch itself is asynchronous
        /// and may still be running when the timer restarts.
        /// </summary>
        public void RefreshDataFromServer(bool force)
        {
            StopUpdateTimer();
            RefreshDataAsync(force);
            StartUpdateTimer();
        }

        private void m_UpdateTimer_Tick(object sender, EventArgs e)
        {
            RefreshDataFromServer(false);
        }

        private void m_UpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            RefreshDataFromServer(false);
        }

        /// <summary>
        /// A page changing its interval triggers an immediate non-forced refresh so the data
        /// matches the new interval.
        /// </summary>
        private void m_Page_OnIntervalChanged(object sender, EventArgs e)
        {
            RefreshDataFromServer(false);
        }

        private void RefreshDataAsync(bool force)
        {
            lanvaria.Service.ResourceCounter.StartThread(new Action<bool>(RefreshDataAsyncFunc),force);
        }

        /// <summary>
        /// Under the lock it returns early if a fetch is in progress, if the last one ended under
        /// 500 ms ago, or if the current page is not an IResourceModulePage; otherwise it claims
        /// m_IsRefreshing, and the server call then happens outside the lock.
        /// </summary>
        private void RefreshDataAsyncFunc(bool force)
        {
            bool locked = false;
            try
            {
                // The ref-flag overload lets the finally block release the monitor only if it was
                // really acquired.
                System.Threading.Monitor.Enter(m_RefreshLock, ref locked);
                if (m_IsRefreshing)
                {
                    return;
                }
                // Unsigned subtraction keeps the elapsed time right across TickCount wraparound:
                // with m_RefreshTick 4294967000 and TickCount 200, the result is 496, so the
                // request is skipped.
                uint ticksElapsed = (uint)System.Environment.TickCount - m_RefreshTick;
                if(ticksElapsed < 500)
                {
                    return;
                }
                if (m_CurrentControl is IResourceModulePage)
                {
                    m_IsRefreshing = true;
                }
                else
                {
                    return;
                }
            }
            finally
            { 
                if(locked)
                {
                    System.Threading.Monitor.Exit(m_RefreshLock);
                }
            }

            try
            {
                System.Collections.ArrayList rows = new System.Collections.ArrayList();
                m_IntervalMinutes = (m_CurrentControl as IResourceModulePage).SelectedInterval;
                // The interval is read from the current page at fetch time and sent with force;
                // the empty list created above is replaced by the server's result.
                rows = ClientStatic.CP.CallCenter_Resource_GetInfo(m_IntervalMinutes, force);
                if (h_refresh == null)
                {
                    h_refresh = new RefreshDataInvoker(RefreshData);
                }

                // BeginInvoke queues RefreshData on the control's UI thread and returns at once,
                // so the finally below can run before the pages are updated.
                this.BeginInvoke(h_refresh,
                      new object[] { rows });

            }
            finally
            {
                // Runs even when the server call throws, so a failed fetch still releases the flag
                // and starts the 500 ms quiet period.
                m_RefreshTick = (uint)System.Environment.TickCount;
                m_IsRefreshing = false;
            }
        }

        /// <summary>
        /// Same claim-and-fetch sequence as RefreshDataAsyncFunc but without the 500 ms check or
        /// the page-type check, and it calls RefreshData directly on the calling thread.
        /// </summary>
        private void RefreshDataSync(bool force)
        {
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(m_RefreshLock, ref locked);
                if (m_IsRefreshing)
                {
                    return;
                }
                m_IsRefreshing = true;
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(m_RefreshLock);
                }
            }

            try
            {
                System.Collections.ArrayList rows = new System.Collections.ArrayList();
                m_IntervalMinutes = (m_CurrentControl as IResourceModulePage).SelectedInterval;
                rows = ClientStatic.CP.CallCenter_Resource_GetInfo(m_IntervalMinutes, force);
                RefreshData(rows);
            }
            finally
            {
                m_RefreshTick = (uint)System.Environment.TickCount;
                m_IsRefreshing = false;
            }
        }

        /// <summary>
        /// Reached through BeginInvoke from RefreshDataAsyncFunc, so it runs on the UI thread; it
        /// ignores the rows when the current page is not an IResourceModulePage.
        /// </summary>
        private void RefreshData(System.Collections.ArrayList rows)
        {
            if (!(m_CurrentControl is IResourceModulePage))
            {
                return;
            }
            m_IntervalMinutes = (m_CurrentControl as IResourceModulePage).SelectedInterval;
            
            // The three lists are cleared and refilled in place rather than replaced; they are
            // created only when null.
            m_AllItems = rows;
            if (m_ItemsOperator == null)
            {
                m_ItemsOperator = new System.Collections.ArrayList();
            }
            else
            {
                m_ItemsOperator.Clear();
            }
            if (m_ItemsExtLine == null)
            {
                m_ItemsExtLine = new System.Collections.ArrayList();
            }
            else
            {
                m_ItemsExtLine.Clear();
            }
            if (m_ItemsTask == null)
            {
                m_ItemsTask = new System.Collections.ArrayList();
            }
            else
            {
                m_ItemsTask.Clear();
            }

            // Each row is routed by its Type: Operator and ExternalLine rows to their own lists,
            // Task and Unknown rows both to the task list, and rows of any other type are dropped.
            for (int i = 0; i < m_AllItems.Count; i++)
            {
                lanvaria.Service.TaskManagerSpace.CTaskResourceInfo row = m_AllItems[i] as lanvaria.Service.TaskManagerSpace.CTaskResourceInfo;
                switch (row.Type)
                { 
                    case lanvaria.Service.TaskManagerSpace.ETaskResourceType.Operator:
                        m_ItemsOperator.Add(row);
                        break;
                    case lanvaria.Service.TaskManagerSpace.ETaskResourceType.ExternalLine:
                        m_ItemsExtLine.Add(row);
                        break;
                    case lanvaria.Service.TaskManagerSpace.ETaskResourceType.Task:
                    case lanvaria.Service.TaskManagerSpace.ETaskResourceType.Unknown:
                        m_ItemsTask.Add(row);
                        break;
                }
            }
            // The page's RefreshRights runs before its RefreshData receives the new lists.
            if (m_CurrentControl is IResourceModulePage)
            {
                (m_CurrentControl as IResourceModulePage).RefreshRights();
                (m_CurrentControl as IResourceModulePage).RefreshData(m_ItemsOperator, m_ItemsExtLine, m_ItemsTask);
            }
        }

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            if (m_CurrentControl is IoktellMouseWheel)
            {
                (m_CurrentControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
            }
        }
    }
}
