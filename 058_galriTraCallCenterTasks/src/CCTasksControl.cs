/*
 * Shows a call-centre tasks screen as a tab strip on top and a fill panel below, where only one
 * child control is visible at a time. In list mode there is a single tab holding the task list.
 * When the list raises create, modify or view, the matching handler records the mode flags and the
 * task, and HeaderChange rebuilds the tabs for the task's contact type: two for Sms, four for
 * Call. tabPanel_TabChange answers the panel's TabChange event by creating the editor for the
 * selected tab on first use, handing it the edit mode, the list's project id and the current task,
 * then swapping visibility. Save and cancel from any editor go through SaveTask or CancelTask and
 * return to the list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Client;
using lanvaria.Client.Consts;
using lanvaria.Data;
using lanvaria.Objects;
using lanvaria.Projects;
using lanvaria.ResourceManager;
using lanvaria.Resources;
using lanvaria.Service;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Event;
using galriTra.Controls;

namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// The client show/hide, key and mouse-wheel interfaces are met by forwarding each call to
	/// m_ActiveControl, so only the visible child reacts.
	/// </summary>
	public class CCTasksControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
	{
		private System.Windows.Forms.Panel pnlContainer;
		private System.ComponentModel.Container components = null;
		private lanvariaTabPanel tabPanel;

		/// <summary>
		/// Index into ClientColors.c_MainColor, used by the constructor to colour the tab panel.
		/// </summary>
		private EColorGroup m_ColorGroup = EColorGroup.Yellow;
		/// <summary>
		/// Prefix for localisation keys, so "tab.tasks" is looked up as
		/// "cli.modules.cc.tasks.tab.tasks", with the Russian text as fallback.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.tasks.";

		/// <summary>
		/// True while the strip shows the list tab; set only by HeaderChange, and it chooses the
		/// branch taken in tabPanel_TabChange.
		/// </summary>
		private bool m_ViewMode = true;
		/// <summary>
		/// Copied into each editor's EditMode; it is false only after the list raises ViewTask.
		/// </summary>
		private bool m_EditMode = false;
		/// <summary>
		/// Chooses CCTask_Create over CCTask_Save in SaveTask.
		/// </summary>
		private bool m_NewTask = false;
		/// <summary>
		/// Set only by the ModifyTask handler; while true, a successful save or any cancel calls
		/// CCTask_FinishMonopoly for the task id and then clears it.
		/// </summary>
		private bool m_MonopolyMode = false;
		
        #region --- Controls ---

		/// <summary>
		/// Children are created on first need and kept for reuse. Each is docked fill inside
		/// pnlContainer, so they stack and only visibility decides which one is seen.
		/// </summary>
		private CCTasksView tasksView = null;
		private CCTaskEditMain taskEditMain = null;
		private CCTaskEditAbonents taskEditAbonents = null;
		private CCTaskEditOther taskEditOther = null;

        private CCTaskEditResources taskEditResources = null;

        private CCTaskEditSMS taskEditSMS = null;

        private CCTaskEditSMSResources taskEditSMSResources = null;

		/// <summary>
		/// The child currently shown; it stays null until the first tab change.
		/// </summary>
		private UserControl m_ActiveControl = null;

        #endregion

		/// <summary>
		/// Task being viewed or edited; replaced by the list's event argument and refreshed from
		/// the outgoing editor by UpdateCurrentTask.
		/// </summary>
		lanvaria.Service.TaskManagerSpace.CommonTask m_Task = null;
		
		/// <summary>
		/// HeaderChange(true) builds the single list tab; the background then replaces the
		/// designer's red with the colour group's main colour.
		/// </summary>
		public CCTasksControl()
		{
			InitializeComponent();
			
			SetLanguage();
			
			tabPanel.ActiveTabIndex = 0;
			this.HeaderChange(true);
			this.tabPanel.BackColor = ClientColors.c_MainColor[ (int) m_ColorGroup ];
		}

		/// <summary> 
		/// Clean up any resources being used.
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
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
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
		#endregion

		/// <summary>
		/// Replaces the designer's placeholder caption with the localised header.
		/// </summary>
		void SetLanguage()
		{
			this.tabPanel.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.header", "Задачи");
		}

		#region IClientControl Members

		public void ClientShow()
		{
			IClientControl tmp = m_ActiveControl as IClientControl;
			if (tmp != null) tmp.ClientShow();
		}

		public void ClientHide()
		{
			IClientControl tmp = m_ActiveControl as IClientControl;
			if (tmp != null) tmp.ClientHide();
		}

		#endregion

		#region IClientKeyDown Members

		/// <summary>
		/// Keys reach the active child only if it implements IClientKeyDown; otherwise they are
		/// dropped.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			IClientKeyDown tmp = m_ActiveControl as IClientKeyDown;
			if (tmp != null) tmp.KeyDownFromMainForm(e);
		}

        #endregion

        #region IoktellMouseWheel Members

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            if (m_ActiveControl is IoktellMouseWheel)
            {
                (m_ActiveControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
            }
        }

        #endregion

        #region Events Handlers
        
        #region TabPanel Events Handlers
        
		/// <summary>
		/// Tab order must match the index checks in tabPanel_TabChange: 0 parameters, 1 resources,
		/// 2 abonents, 3 extra, and Sms tasks get only the first two. In edit mode this reads
		/// m_Task.TaskContactType, so m_Task must be set first, as the list handlers do. A contact
		/// type other than Sms or Call adds no tabs.
		/// </summary>
		void HeaderChange(bool viewMode, int tab)
		{
			string sTab;
			this.tabPanel.ClearTabs();
			m_ViewMode = viewMode;

			if (viewMode)
			{
				sTab = lanvaria.Objects.Lang.Get( m_LangPref + "tab.tasks", "Задачи" );
				tabPanel.AddTab( sTab );
			}
			else
			{
			    switch (m_Task.TaskContactType)
			    {
			        case ETaskContactType.Sms:
						sTab = lanvaria.Objects.Lang.Get( m_LangPref + "tab.textparameters", "Параметры" );
						tabPanel.AddTab( sTab );
						sTab = lanvaria.Objects.Lang.Get( m_LangPref + "tab.textresources", "Ресурсы" );
						tabPanel.AddTab( sTab );
						break;
					case ETaskContactType.Call:
						sTab = lanvaria.Objects.Lang.Get( m_LangPref + "tab.voiceparameters", "Параметры" );
						tabPanel.AddTab( sTab );
						sTab = lanvaria.Objects.Lang.Get( m_LangPref + "tab.voiceresources", "Ресурсы" );
						tabPanel.AddTab( sTab );
						sTab = lanvaria.Objects.Lang.Get( m_LangPref + "tab.voiceabonents", "Абоненты" );
						tabPanel.AddTab( sTab );
						sTab = lanvaria.Objects.Lang.Get( m_LangPref + "tab.voiceextra", "Дополнительно" );
						tabPanel.AddTab( sTab );
						break;
					}
			}
			
			tabPanel.ActiveTabIndex = tab;
		}

		/// <summary>
		/// Rebuilds the tabs and selects the first one.
		/// </summary>
		void HeaderChange(bool viewMode)
		{
			this.HeaderChange( viewMode, 0 );
		}

		private void UpdateCurrentTask()
		{
			this.UpdateCurrentTask(m_ActiveControl);
		}

		/// <summary>
		/// Compares the reference against each editor, and the first match copies that editor's
		/// TaskInfo into m_Task, so edits made on the tab being left carry over to the next tab.
		/// Any other control, including tasksView or null, leaves m_Task unchanged.
		/// </summary>
		private void UpdateCurrentTask(UserControl tmp)
        {
			if (tmp == taskEditMain)
            {
				m_Task = taskEditMain.TaskInfo;
				return;
			}

			if (tmp == taskEditResources)
            {
				m_Task = taskEditResources.TaskInfo;
				return;
			}

			if (tmp == taskEditAbonents)
            { 
				m_Task = taskEditAbonents.TaskInfo;
				return;
			}

			if (tmp == taskEditOther)
            {
				m_Task = taskEditOther.TaskInfo;
				return;
			}

			if (tmp == taskEditSMS)
            {
				m_Task = taskEditSMS.TaskInfo;
				return;
			}

			if (tmp == taskEditSMSResources)
            {
				m_Task = taskEditSMSResources.TaskInfo;
				return;
			}
		}

		private void tabPanel_TabChange(object sender, System.EventArgs e)
		{
			// The previous child is kept so its task can be pulled and so it can be hidden after
			// the new one is shown.
			UserControl preActive = m_ActiveControl;
			m_ActiveControl = null;
			
			if (m_ViewMode)
			{
				if (tasksView == null)
				{
					tasksView = new CCTasksView();
					tasksView.ModifyTask += new galriTra.CallCenter.Tasks.TaskEventHandler(tasksView_ModifyTask);
					tasksView.ViewTask += new galriTra.CallCenter.Tasks.TaskEventHandler(tasksView_ViewTask);
					tasksView.CreateTask += new galriTra.CallCenter.Tasks.TaskEventHandler(tasksView_CreateTask);
                    
					tasksView.Dock = System.Windows.Forms.DockStyle.Fill;
					tasksView.Parent = pnlContainer;
				}
					
				m_ActiveControl = tasksView;
			}
			else
			{
				// This must run before the new editor receives m_Task; otherwise the next tab
				// would get the object as it stood before the previous tab's edits.
				UpdateCurrentTask(preActive);

				if (tabPanel.ActiveTabIndex == 0)
				{
				    // Call tasks are passed on with an "as Task" cast and Sms tasks with "as
				    // SmsTask", so a task of another runtime type arrives as null.
				    switch (m_Task.TaskContactType)
					{
					    case ETaskContactType.Call:
					        if (taskEditMain == null)
					        {
					            taskEditMain = new CCTaskEditMain();
					            taskEditMain.CancelClick += new System.EventHandler(taskEditMain_CancelClick);
					            taskEditMain.SaveClick += new System.EventHandler(taskEditMain_SaveClick);

					            taskEditMain.Dock = System.Windows.Forms.DockStyle.Fill;
					            taskEditMain.Parent = pnlContainer;
					        }

					        taskEditMain.EditMode = m_EditMode;
					        // projectID comes from tasksView, which exists here because edit mode
					        // is reached only through its events.
					        taskEditMain.projectID = tasksView.projectId;
					        taskEditMain.TaskInfo = m_Task as Task;

					        m_ActiveControl = taskEditMain;
					        break;
                        case ETaskContactType.Sms:
                            if (taskEditSMS == null)
                            {
                                taskEditSMS = new CCTaskEditSMS();
                                taskEditSMS.CancelClick += new System.EventHandler(taskEditSMS_CancelClick);
                                taskEditSMS.SaveClick += new System.EventHandler(taskEditSMS_SaveClick);

                                taskEditSMS.Dock = System.Windows.Forms.DockStyle.Fill;
                                taskEditSMS.Parent = pnlContainer;
                            }

                            taskEditSMS.EditMode = m_EditMode;
                            taskEditSMS.projectID = tasksView.projectId;
                            taskEditSMS.TaskInfo = m_Task as lanvaria.Service.TaskManagerSpace.Sms.SmsTask;
                            
                            m_ActiveControl = taskEditSMS;
                            break;
					}
				}
				else if (tabPanel.ActiveTabIndex == 1)
				{
				    switch (m_Task.TaskContactType)
				    {
				        case ETaskContactType.Call:
				        {
				            if (taskEditResources == null)
				            {
				                taskEditResources = new CCTaskEditResources();
				                taskEditResources.CancelClick += new System.EventHandler(taskEditResources_CancelClick);
				                taskEditResources.SaveClick += new System.EventHandler(taskEditResources_SaveClick);

				                taskEditResources.Dock = System.Windows.Forms.DockStyle.Fill;
				                taskEditResources.Parent = pnlContainer;
				            }
				            taskEditResources.EditMode = m_EditMode;
				            taskEditResources.projectID = tasksView.projectId;
				            taskEditResources.TaskInfo = m_Task as Task;

				            m_ActiveControl = taskEditResources;

				            break;
				        }
				        case ETaskContactType.Sms:
				        {
                            if (taskEditSMSResources == null)
                            {
                                taskEditSMSResources = new CCTaskEditSMSResources();
                                taskEditSMSResources.CancelClick += new System.EventHandler(taskEditSMSResources_CancelClick);
                                taskEditSMSResources.SaveClick += new System.EventHandler(taskEditSMSResources_SaveClick);
                                
                                taskEditSMSResources.Dock = System.Windows.Forms.DockStyle.Fill;
                                taskEditSMSResources.Parent = pnlContainer;
                            }
                            taskEditSMSResources.EditMode = m_EditMode;
                            taskEditSMSResources.projectID = tasksView.projectId;
                            taskEditSMSResources.TaskInfo = m_Task as lanvaria.Service.TaskManagerSpace.Sms.SmsTask;
                            m_ActiveControl = taskEditSMSResources;
                            break;
				        }
				    }
				}
				else if (tabPanel.ActiveTabIndex == 2)
				{
					if (taskEditAbonents == null)
					{
						taskEditAbonents = new CCTaskEditAbonents();
						taskEditAbonents.CancelClick+= new System.EventHandler(taskEditAbonents_CancelClick);
						taskEditAbonents.SaveClick+= new System.EventHandler(taskEditAbonents_SaveClick);
                        
						taskEditAbonents.Dock = System.Windows.Forms.DockStyle.Fill;
						taskEditAbonents.Parent = pnlContainer;
					}
					taskEditAbonents.EditMode = m_EditMode;
					taskEditAbonents.projectID = tasksView.projectId;
					taskEditAbonents.TaskInfo = m_Task as Task;
                    
					m_ActiveControl = taskEditAbonents;
				}
				else if (tabPanel.ActiveTabIndex == 3)
				{
					if (taskEditOther == null)
					{
						taskEditOther = new CCTaskEditOther();
						taskEditOther.CancelClick+= new System.EventHandler(taskEditOther_CancelClick);
						taskEditOther.SaveClick+= new System.EventHandler(taskEditOther_SaveClick);
                        
						taskEditOther.Dock = System.Windows.Forms.DockStyle.Fill;
						taskEditOther.Parent = pnlContainer;
					}
					taskEditOther.EditMode = m_EditMode;
					taskEditOther.projectID = tasksView.projectId;
					taskEditOther.TaskInfo = m_Task as Task;

					m_ActiveControl = taskEditOther;
				}
			}

			// The swap happens only when the child changed; choosing a tab that maps to the same
			// editor just refreshes its properties. The old child gets ClientHide, the new one is
			// shown, and then the old one is hidden.
			if (m_ActiveControl != preActive)
			{
				IClientControl tmp = preActive as IClientControl;
				if (tmp != null) tmp.ClientHide();
				
				if (m_ActiveControl is UserControl)
				{
					UserControl uTmp = m_ActiveControl as UserControl;
					uTmp.Show();
					
					// ClientShow goes to the new child only when another child was active before.
					// On first activation it is only made visible and later gets ClientShow
					// through this control's own ClientShow.
					if (preActive != null)
					{
						IClientControl iTmp = m_ActiveControl as IClientControl;
						if (iTmp != null) iTmp.ClientShow();
					}
				}

				if (preActive != null)
				{
					preActive.Hide();
				}
			}
		}
		
        #endregion

        #region tasksView Events Handlers
        
		/// <summary>
		/// A new task opens editable and without monopoly, so SaveTask will call CCTask_Create for
		/// it.
		/// </summary>
		private void tasksView_CreateTask(lanvaria.Service.TaskManagerSpace.CommonTask taskInfo)
		{
			m_MonopolyMode = false;
            m_EditMode = true;
			m_NewTask = true;
			m_Task = taskInfo;

			HeaderChange( false );
		}

		/// <summary>
		/// An existing task is edited under monopoly, which SaveTask or CancelTask releases.
		/// </summary>
		private void tasksView_ModifyTask(lanvaria.Service.TaskManagerSpace.CommonTask taskInfo)
		{
			m_MonopolyMode = true;
            m_EditMode = true;
			m_NewTask = false;
			m_Task = taskInfo;

			HeaderChange( false );
		}

		/// <summary>
		/// Read-only view: the editors receive EditMode false.
		/// </summary>
		private void tasksView_ViewTask(lanvaria.Service.TaskManagerSpace.CommonTask taskInfo)
		{
			m_MonopolyMode = false;
            m_EditMode = false;
			m_NewTask = false;
			m_Task = taskInfo;
			
			HeaderChange( false );
		}
		
        #endregion

        #region taskEdit Events Handlers

		/// <summary>
		/// Cancel releases any monopoly, returns to the list and clears the editor's task.
		/// </summary>
		private void taskEditMain_CancelClick(object sender, System.EventArgs e)
		{
			this.CancelTask();
			HeaderChange( true );
			taskEditMain.TaskInfo= null;
		}

		/// <summary>
		/// If SaveTask fails, the user stays in the editor and can try again.
		/// </summary>
		private void taskEditMain_SaveClick(object sender, System.EventArgs e)
		{
			if (! this.SaveTask()) return;
			HeaderChange( true );
			taskEditMain.TaskInfo= null;
		}

		private void taskEditResources_CancelClick(object sender, System.EventArgs e)
		{
			this.CancelTask();
			HeaderChange( true );
			taskEditResources.TaskInfo= null;
		}

		private void taskEditResources_SaveClick(object sender, System.EventArgs e)
		{
			if (! this.SaveTask()) return;
			HeaderChange( true );
			taskEditResources.TaskInfo= null;
		}

		private void taskEditAbonents_CancelClick(object sender, System.EventArgs e)
		{
			this.CancelTask();
			HeaderChange( true );
			taskEditMain.TaskInfo= null;
		}

		private void taskEditAbonents_SaveClick(object sender, System.EventArgs e)
		{
			if (! this.SaveTask()) return;
			HeaderChange( true );
			taskEditMain.TaskInfo= null;
		}

		private void taskEditOther_CancelClick(object sender, System.EventArgs e)
		{
			this.CancelTask();
			HeaderChange( true );
			taskEditMain.TaskInfo= null;
		}

		private void taskEditOther_SaveClick(object sender, System.EventArgs e)
		{
			if (! this.SaveTask()) return;
			HeaderChange( true );
			taskEditMain.TaskInfo= null;
		}

        private void taskEditSMS_CancelClick(object sender, System.EventArgs e)
        {
            this.CancelTask();
            HeaderChange( true );
            taskEditSMS.TaskInfo= null;
        }

        private void taskEditSMS_SaveClick(object sender, System.EventArgs e)
        {
            if (! this.SaveTask()) return;
            HeaderChange( true );
            taskEditSMS.TaskInfo= null;
        }

        private void taskEditSMSResources_CancelClick(object sender, System.EventArgs e)
        {
            this.CancelTask();
            HeaderChange( true );
            taskEditSMSResources.TaskInfo= null;
        }

        private void taskEditSMSResources_SaveClick(object sender, System.EventArgs e)
        {
            if (! this.SaveTask()) return;
            HeaderChange( true );
            taskEditSMSResources.TaskInfo= null;
        }

		/// <summary>
		/// Returns false without calling the server when the user lacks the "CCTasks_Save" right.
		/// Otherwise it pulls the task from the active editor, then creates or saves it. It sets
		/// the list's LocateItemId to the task id, releases the monopoly if held, and returns true.
		/// Any exception is logged and gives false.
		/// </summary>
		private bool SaveTask()
		{
			try
			{
				if (! ClientStatic.User.RightIsSet("CCTasks_Save"))
                {
					string sMessage = "Недостаточно прав для выполнения действия.";
					sMessage = lanvaria.Objects.Lang.Get("cli.notify.deniedbyrole", sMessage);

					ClientStatic.Notify.ShowWarning(sMessage);

					return false;
				}

				// Picks up edits from the editor on screen, which may differ from m_Task.
				this.UpdateCurrentTask();

				if (m_NewTask)
					ClientStatic.CP.CCTask_Create(m_Task);
				else
					ClientStatic.CP.CCTask_Save(m_Task);
					
				tasksView.LocateItemId = m_Task.Id;

				// The monopoly is released only after a successful save; if the create or save
				// throws, the flag stays set, so a later cancel still releases it.
				if (m_MonopolyMode)
				{
					ClientStatic.CP.CCTask_FinishMonopoly(m_Task.Id); 
					m_MonopolyMode = false;
				}

				return true;
			}
			catch(Exception e)
			{
				ClientStatic.Log("CCTasks - Save", e);
				return false;
			}
		}
		
        #endregion
        
		/// <summary>
		/// Sends nothing to the server except the monopoly release; the task's edits are simply not
		/// saved.
		/// </summary>
		private void CancelTask()
		{
			if (m_MonopolyMode)
			{
				ClientStatic.CP.CCTask_FinishMonopoly(m_Task.Id);
				m_MonopolyMode = false;
			}
		}
		
        #endregion
	}
}
