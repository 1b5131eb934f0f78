/*
 * Hosts the call-center list screens: a tab strip over a container panel, switching between a view
 * mode with a single lists tab and an edit mode with connection, data and access tabs. Child pages
 * are created on their first activation, kept parented to the panel and reused; the edited list
 * info, the shared data table and the row count are handed to them on each activation. Picking a
 * list in the view raises ModifyTaskList, which loads the list into the pages and switches to edit
 * mode. Leaving the connection page re-validates the data source and reloads the table. Save and
 * cancel from the pages return to view mode, and show, hide and key events are forwarded to
 * whichever page is active.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using lanvaria.Objects;
using galriTra.Controls;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Lists
{
	public class ParentCallcenterLists : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		private Controls.lanvariaTabPanel tabPanel;
		private System.Windows.Forms.Panel pnlContainer;
		private System.ComponentModel.Container components;

		/// <summary>
		/// Pages built once in tabPanel_TabChange and then only hidden or shown, never recreated
		/// while this control lives.
		/// </summary>
		private CCListsView listsView;
		private CCListParamsExtended listParams;
		private CCListDataExtended listData;

		/// <summary>
		/// Built by CheckCreateAccessControl, either when the access tab opens or when a newly
		/// created list is set up.
		/// </summary>
		private AccessPage m_Access;

		/// <summary>
		/// True while only the lists tab is shown. tabPanel_TabChange reads it to decide whether
		/// ActiveTabIndex means the lists view or one of the three edit tabs.
		/// </summary>
		private bool m_ViewMode = true;
		/// <summary>
		/// Page currently displayed; the target for forwarded show, hide and key calls, and the
		/// page to hide on the next tab change.
		/// </summary>
		private UserControl m_ActiveControl;

		/// <summary>
		/// List being edited, passed by reference to every page so their edits land on the same
		/// object.
		/// </summary>
		private CTaskListInfo m_ListInfo;

		/// <summary>
		/// Filled by CallCenter_List_ValidateQuery and handed to the data page; the same instance
		/// is cleared and refilled whenever connection parameters change.
		/// </summary>
		private System.Data.DataTable table = new System.Data.DataTable();

		private Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.cgCommon;

		/// <summary>
		/// Row count from the pre-validation count call, passed on to the data page.
		/// </summary>
		private int m_TotalRowCount = 0;

		private string m_LangPref = "cli.modules.cc.lists.";
		/// <summary>
		/// Starts in view mode with tab 0 active, then replaces the designer's tab colour with the
		/// colour for m_ColorGroup.
		/// </summary>
		public ParentCallcenterLists()
		{
			InitializeComponent();

			SetLanguage();

			HeaderChange(true);
			
			this.tabPanel.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
		}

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

		/// <summary>
		/// The tab strip is 84 pixels high, the same offset ShowLoading subtracts when covering the
		/// panel below it.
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
            this.tabPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tabPanel.Caption = "#Таблицы абонентов";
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
            // ParentCallcenterLists
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.tabPanel);
            this.Name = "ParentCallcenterLists";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

		}

		#region TabPanel
		private void SetLanguage()
		{
			this.tabPanel.Caption = Lang.Get(this.m_LangPref + "tab.header", "Таблицы абонентов");
		}

		#region HeaderChange (bool viewMode, int tab)
		/// <summary>
		/// Rebuilds the tab set from scratch. For example, HeaderChange(false) yields tabs 0
		/// Подключение, 1 Данные, 2 Доступ and activates index 0, while HeaderChange(true) yields
		/// the single lists tab.
		/// </summary>
		private void HeaderChange(bool viewMode, int tab)
		{
			string tabName = "";
			this.tabPanel.ClearTabs();
			// The mode is stored before ActiveTabIndex is assigned, so a TabChange raised by that
			// assignment reads the new mode.
			this.m_ViewMode = viewMode;

			if (viewMode)
			{
				tabName = Lang.Get(this.m_LangPref + "tab.lists", "Списки");
				this.tabPanel.AddTab(tabName);
			}
			else
			{
				tabName = Lang.Get(this.m_LangPref + "tab.params", "Подключение");
				this.tabPanel.AddTab(tabName);
				tabName = Lang.Get(this.m_LangPref + "tab.data", "Данные");
				this.tabPanel.AddTab(tabName);
				tabName = Lang.Get(this.m_LangPref + "tab.access", "Доступ");
				this.tabPanel.AddTab(tabName);
			}

			this.tabPanel.ActiveTabIndex = tab;
		}

		private void HeaderChange(bool viewMode)
		{
			HeaderChange(viewMode, 0);
		}
		#endregion

		/// <summary>
		/// Picks or builds the page matching the mode and active index, then swaps visibility. With
		/// no match, for example an index outside 0..2 in edit mode, m_ActiveControl stays null and
		/// the old page is hidden.
		/// </summary>
		private void tabPanel_TabChange(object sender, System.EventArgs e)
		{
			UserControl oldControl = m_ActiveControl;
			this.m_ActiveControl = null;

			#region Формирование нового контрола
			if (m_ViewMode)
			{
				if (listsView == null)
				{
					listsView = new CCListsView();
					listsView.ModifyTaskList += new galriTra.CallCenter.Lists.TaskListEventHandler(listsView_ModifyTaskList);
					listsView.Dock = System.Windows.Forms.DockStyle.Fill;
					listsView.Parent = this.pnlContainer;
				}

				this.m_ActiveControl = this.listsView;
			}
			else
			{
				switch (this.tabPanel.ActiveTabIndex)
				{
					case 0: // Параметры списка
						{
							if (listParams == null)
							{
								listParams = new CCListParamsExtended();
								listParams.CancelClick += new System.EventHandler(Properties_CancelClick);
								listParams.NextClick += new System.EventHandler(Properties_NextClick);
								listParams.Dock = System.Windows.Forms.DockStyle.Fill;
								listParams.Parent = this.pnlContainer;
							}

							// Reassigned on every activation so the page always reflects the
							// current m_ListInfo, not the list it was built for.
							listParams.ListInfo = this.m_ListInfo;
							this.m_ActiveControl = this.listParams;
						}
						break;
					case 1: // Данные списка
						{
							if (listData == null)
							{
								listData = new CCListDataExtended();
								listData.CancelClick += new System.EventHandler(Properties_CancelClick);
								listData.SaveClick += new System.EventHandler(Properties_SaveClick);
								listData.Dock = System.Windows.Forms.DockStyle.Fill;
								listData.Parent = this.pnlContainer;
							}

							listData.ListInfo = m_ListInfo;
							// Passes the shared table by reference, so a later refill in
							// tabPanel_ValidateTabChanging affects the same object the page holds.
							listData.ListDataTable = table;
                            listData.TotalRowCount = m_TotalRowCount;

							this.m_ActiveControl = this.listData;
						}
						break;
					case 2: // Доступ
						{
							CheckCreateAccessControl();

							this.m_Access.ListInfo = this.m_ListInfo;
							// Rebinds the access page to the current list each time the tab opens;
							// the creation flag tells it whether the list already exists.
							this.m_Access.SetupObject(this.m_ListInfo.Id, 107, this.m_ListInfo.IsJustCreated);

							this.m_ActiveControl = this.m_Access;
						}
						break;
				}
			}
			#endregion

			// Order on a real switch: ClientHide on the old page, Show on the new one, ClientShow
			// on the new one only if there was an old page (so the very first display gets none),
			// and only then Hide on the old page.
			if (m_ActiveControl != oldControl)
			{
				Object oldClient = oldControl as IClientControl;
				if (oldClient != null)
				{
					((IClientControl)oldClient).ClientHide();
				}
				oldClient = null;

				if (m_ActiveControl != null)
				{
					m_ActiveControl.Show();
					if (oldControl != null)
					{
						Object newClient = m_ActiveControl as IClientControl;
						if (newClient != null)
						{
							((IClientControl)newClient).ClientShow();
						}
						newClient = null;
					}
				}

				if (oldControl != null)
				{
					oldControl.Hide();
				}
			}
		}

		/// <summary>
		/// SetUpdate runs once, right after creation; the page starts invisible so it appears only
		/// when tab 2 is activated.
		/// </summary>
		private void CheckCreateAccessControl()
		{
			if (m_Access == null)
			{
				m_Access = new AccessPage(this.m_ColorGroup);
				m_Access.Visible = false;
				m_Access.Dock = System.Windows.Forms.DockStyle.Fill;
				m_Access.Parent = this.pnlContainer;
				m_Access.CancelClick += new System.EventHandler(Properties_CancelClick);
				m_Access.SaveClick += new System.EventHandler(Properties_SaveClick);
				this.m_Access.SetUpdate();
			}
		}

		/// <summary>
		/// For an existing list the access page is refreshed only if it was already built; for a
		/// newly created list it is always built and Prepare is called.
		/// </summary>
		private void SetupAccess()
		{
			if (this.m_ListInfo == null)
			{
				return;
			}

			// Существующий список
			if (!this.m_ListInfo.IsJustCreated)
			{
				if (m_Access != null)
				{
					this.m_Access.ListInfo = this.m_ListInfo;
					this.m_Access.SetUpdate();
					this.m_Access.SetupObject(this.m_ListInfo.Id, 107, this.m_ListInfo.IsJustCreated);
				}
			}
			else // Новый список
			{
				CheckCreateAccessControl();

				this.m_Access.ListInfo = this.m_ListInfo;
				this.m_Access.SetupObject(this.m_ListInfo.Id, 107, this.m_ListInfo.IsJustCreated);
				this.m_Access.Prepare();
			}
		}

		/// <summary>
		/// Returns true when the access page was never built, otherwise the result of SaveSettings.
		/// </summary>
		public bool SaveAccess()
		{
			if (m_Access == null)
			{
				return true;
			}
            
            return m_Access.SaveSettings();
		}

		/// <summary>
		/// Only pages already built are updated; pages built later get the same data when
		/// tabPanel_TabChange first activates them.
		/// </summary>
		private void SetupProperties()
		{
			if (this.m_ListInfo == null)
			{
				return;
			}

			if (this.listData != null)
			{
				this.listData.ListInfo = this.m_ListInfo;
				this.listData.ListDataTable = this.table;
			}

			if (this.listParams != null)
			{
				this.listParams.ListInfo = this.m_ListInfo;
			}
		}

		/// <summary>
		/// Acts only when the connection page is active in edit mode. FindDifferences returning 2
		/// cancels the change because no source is chosen; 1 rebuilds the table; any other value
		/// lets the change go through untouched.
		/// </summary>
		private void tabPanel_ValidateTabChanging(object sender, CancelEventArgs e)
		{
			#region Предварительное формирование таблицы из параметров
			if ((m_ActiveControl is CCListParamsExtended) && !m_ViewMode)
			{
				table.TableName = "Table1";
				int findRes = ((CCListParamsExtended)m_ActiveControl).FindDifferences();

				if (findRes == 2)
				{
					string NotifyText = "Не выбран источник данных";
					NotifyText = Lang.Get(this.m_LangPref + "notify.datasourcenotset", NotifyText);
					lanvariaMB.ShowAlert(NotifyText);
					e.Cancel = true;
					return;
				}

				if (findRes == 1)
				{
					#region Изменены параметры списка относительной прошлых условий

					if (listData != null)
					{
						// Detaches the data page from the list before its table is torn down and
						// reloaded.
						listData.ListInfo = null;
					}
					Exception exp = null;
					// Rows, constraints and columns are all removed so the reload starts from an
					// empty schema.
					table.Clear();
					table.Constraints.Clear();
					table.Columns.Clear();
					table.TableName = "FromParams";

					GC.Collect();

					if ((m_ListInfo.Type == ETaskListType.OdbcSql) && (m_ListInfo.Query.Equals(String.Empty)))
					{
						string NotifyText = "Не задан SQL запрос";
						NotifyText = Lang.Get(m_LangPref + "notify.querynotset", NotifyText);
						lanvariaMB.ShowAlert(NotifyText);
						e.Cancel = true;
						return;
					}

					if ((m_ListInfo.Type == ETaskListType.OdbcTable) && (m_ListInfo.JoinedTable.Equals(String.Empty)))
					{
						string NotifyText = "Не задано имя таблицы";
						NotifyText = Lang.Get(m_LangPref + "notify.tablenamenotset", NotifyText);
						lanvariaMB.ShowAlert(NotifyText);
						e.Cancel = true;
						return;
					}

					// A remote list with no table or a query list with no query leaves without
					// cancelling, so the tab changes with an empty table.
					if ((m_ListInfo.Type == ETaskListType.Remote) && (m_ListInfo.JoinedTable.Equals(String.Empty)))
					{
						return;
					}

					if ((m_ListInfo.Type == ETaskListType.Query) && (m_ListInfo.Query.Equals(String.Empty)))
					{
						return;
					}

					try
					{
						ShowLoading();

                        // True only for an already saved list whose joined table name differs from
                        // its previous one.
                        bool needRemove = m_ListInfo != null && m_ListInfo.JoinedTable != m_ListInfo.JoinedTableOld && !m_ListInfo.IsJustCreated;
						int ci = 0;

						try
						{
                            // Counts rows first; any exception cancels the tab change with a
                            // warning instead of loading data.
                            ci = ClientStatic.CP.CallCenter_List_PreValidateQuery_Count(m_ListInfo, ref exp, needRemove);
                        }
                        catch (Exception m)
                        {
                            // Unwraps nested TargetInvocationException layers so the message shown
                            // is from the innermost exception.
                            for (; m is TargetInvocationException && m.InnerException != null; m = m.InnerException) { }
                            string errm = "Произошла ошибка при обращении к таблице.\r\n{0}";
                            errm = Lang.Get(m_LangPref + "notify.errorvalidate", errm);
                            errm = string.Format(errm, m.Message);

                            ClientStatic.Notify.ShowWarning(errm);
                            e.Cancel = true;
                            return;
                        }

                        // Warns but continues for local, remote and query lists: 70000 rows warns,
                        // 65536 does not.
                        if (ci > 65536)
						{
                            if ((m_ListInfo.Type == ETaskListType.Local) 
                                || (m_ListInfo.Type == ETaskListType.Remote) 
                                || (m_ListInfo.Type == ETaskListType.Query))
                            {
                                string NotifyText = "Объем локальной таблицы слишком велик ({0}). Возможно появление ошибки при загрузке данных.\nРекомендуется сформировать внешнюю таблицу на базе текущей локальной.";
                                NotifyText = Lang.Get(m_LangPref + "notify.toolargelocaltableload", NotifyText);
                                NotifyText = string.Format(NotifyText, TextRuler.GetLangNumber(ci, false, ENumberText.Rows));
                                ClientStatic.Notify.ShowWarning(NotifyText);
                            }
						}
						
						// Stored before the data load, so the data page receives the count on its
						// next activation.
						m_TotalRowCount = ci;
                        ClientStatic.CP.CallCenter_List_ValidateQuery(m_ListInfo, ref table, ref exp, needRemove);
                        // Load errors cancel the change for every list type except remote.
                        if ((exp != null) && (m_ListInfo.Type != ETaskListType.Remote))
                        {
                            string NotifyText = "Ошибка при выполнении запроса\n\n{0}";
                            NotifyText = Lang.Get(m_LangPref + "notify.queryerror", NotifyText);
                            NotifyText = string.Format(NotifyText, exp.Message);
                            lanvariaMB.ShowAlert(NotifyText);
							e.Cancel = true;
						}
					}
					finally
					{
						// Runs even when the count failure returns early, so the loading form is
						// always hidden.
						HideLoading();
					}

					#endregion
				}
			}
			#endregion
		}
		#endregion

		#region IClientControl Members

		/// <summary>
		/// Forwarded only when the active page implements IClientControl.
		/// </summary>
		public void ClientShow()
		{
			Object curr = m_ActiveControl as IClientControl;
			if (curr != null)
			{
				((IClientControl)curr).ClientShow();
			}
		}

		public void ClientHide()
		{
			Object curr = m_ActiveControl as IClientControl;
			if (curr != null)
			{
				((IClientControl)curr).ClientHide();
			}
		}

		#endregion

		#region IClientKeyDown Members

		/// <summary>
		/// Keys from the main form reach the active page only when it implements IClientKeyDown.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			Object curr = m_ActiveControl as IClientKeyDown;
			if (curr != null)
			{
				((IClientKeyDown)curr).KeyDownFromMainForm(e);
			}
		}

		#endregion

		#region ListsView "onModifyTaskList" обработчик
		/// <summary>
		/// Stores the chosen list, binds it to built pages and access, then switches to edit mode
		/// on tab 0.
		/// </summary>
		private void listsView_ModifyTaskList(lanvaria.Objects.CTaskListInfo listInfo)
		{
			m_ListInfo = listInfo;
			SetupProperties();
			SetupAccess();
			HeaderChange(false);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns to view mode and detaches the built pages from the list.
		/// </summary>
		private void Properties_CancelClick(object sender, System.EventArgs e)
		{
			HeaderChange(true);
			listParams.ListInfo = null;
			if (this.listData != null)
			{
				listData.ListInfo = null;
			}
		}

		/// <summary>
		/// If listParams rejects its changes the screen stays in edit mode on tab 0. Otherwise,
		/// when the data page was never built or is bound to a different list Id, only access is
		/// saved; when it is bound to this list, names are checked and the full list is saved.
		/// </summary>
		private void Properties_SaveClick(object sender, System.EventArgs e)
		{
			if (listParams.ApplyChanges())
			{
				TaskProject curProject = listsView.CurrentProject;

				if (curProject != null)
				{
					ShowLoading();
					Guid cursorSetGuid = ClientStatic.CursorSet(Cursors.WaitCursor, this);

					try
					{
						// Существующий список
						if ((listData == null) || (listData.ListInfo == null) || (listData.ListInfo.Id != m_ListInfo.Id))
						{
							SaveAccess();
							// Выделяем новоиспеченный объект
							listsView.LocateItemId = m_ListInfo.Id;
							// Меняем заголовок
							HeaderChange(true);
						}
						else
						{
							// Новый список.

							ArrayList al = ClientStatic.CP.CallCenter_List_GetAll(curProject.Id);
							// Set by either uniqueness check; a failed check keeps edit mode and
							// blocks the save below.
							bool hadError = false;

							// Проверим имя на уникальность
							foreach (lanvaria.Objects.CTaskListInfo li in al)
							{
								// Names compare case-insensitively; a match with the same Id is
								// the list itself and is allowed.
								if (li.Name.ToLower().Equals(m_ListInfo.Name.ToLower()))
								{
									if (li.Id.Equals(m_ListInfo.Id) == false)
									{
										string NotifyText = "Список с таким именем уже существует. Пожалуйста введите новое имя списка";
										NotifyText = Lang.Get(m_LangPref + "notify.listnameexists", NotifyText);
										lanvariaMB.ShowAlert(NotifyText);
										HeaderChange(false);
										hadError = true;
										break;
									}
								}
							}
						    
							// Проверим имя таблицы на уникальность 
							bool res = ClientStatic.CP.CallCenter_List_CheckTableNameForUnique(m_ListInfo.JoinedTable);
							// A taken table name is accepted only when the data page reports it
							// uses an existing local table.
							if (!res && !listData.ExistLocalTable)
							{
                                string NotifyText = "Таблица с таким именем уже существует. Пожалуйста введите другое имя таблицы\nЕсли вы хотите использовать эту таблицу, создайте новый локальный список с этой таблицей";
                                NotifyText = Lang.Get(m_LangPref + "notify.tablenameexists", NotifyText);
                                lanvariaMB.ShowAlert(NotifyText);
                                HeaderChange(false);
                                hadError = true;
							}
							
							// Если имя не повторяется - сохраним список
							if ((listData.ApplyChanges()) && (hadError == false))
							{
								// A list without an Id gets a fresh Guid before saving.
								if (m_ListInfo.Id.Equals(Guid.Empty))
								{
									m_ListInfo.Id = Guid.NewGuid();
								}

								if (listData.ListDataTable != null)
								{
									int count = listData.ListDataTable.Rows.Count;
                                    // Same 65536-row threshold as during validation, counted here
                                    // on the table about to be saved.
                                    if (count > 65536)
									{
                                        if ((m_ListInfo.Type == ETaskListType.Local) || (m_ListInfo.Type == ETaskListType.Remote) || (m_ListInfo.Type == ETaskListType.Query))
										{
                                            string NotifyText = "Объем данных слишком велик для локальной таблицы ({0}). Возможно появление ошибки при последующей загрузке таблицы для редактирования.\nРекомендуется сформировать внешнюю таблицу на базе текущей информации.";
                                            NotifyText = Lang.Get(m_LangPref + "notify.toolargelocaltablesave", NotifyText);
                                            NotifyText = string.Format(NotifyText, TextRuler.GetLangNumber(count, false, ENumberText.Rows));
                                            ClientStatic.Notify.ShowWarning(NotifyText);
										}
									}
								}

                                // Непосредственное сохранение
								ClientStatic.CP.CallCenter_List_Save(m_ListInfo, listsView.CurrentProject.Id, listData.ListDataTable);

								SaveAccess();
								listsView.LocateItemId = m_ListInfo.Id;
								HeaderChange(true);
							}
						}

						HideLoading();
					}
					finally
					{
						// Restores the cursor set above regardless of how the save ended.
						ClientStatic.CursorClear(cursorSetGuid);
					}
				}
			}
			else
			{
				this.HeaderChange(false, 0);
			}
		}

		/// <summary>
		/// Moves to the data tab; any validation the tab panel raises runs first and can cancel the
		/// move.
		/// </summary>
		private void Properties_NextClick(object sender, System.EventArgs e)
		{
			this.tabPanel.ActiveTabIndex = 1;
		}

		#endregion

		#region Notifyes
		/// <summary>
		/// Covers the area below the tab strip: a 640x480 control at screen point (100,100) gives
		/// loading bounds (100,184,640,396), owned by the parent form.
		/// </summary>
		private void ShowLoading()
		{
			Rectangle clientRect = RectangleToScreen(ClientRectangle);
			ClientStatic.LF.Bounds = new Rectangle(clientRect.Left, clientRect.Top + 84, clientRect.Width, clientRect.Height - 84);
			ClientStatic.LF.Owner = ParentForm;
			ClientStatic.LF.Show();
            ClientStatic.LF.Refresh(); // Чтобы центры координат были посчитаны
		}

		private void HideLoading()
		{
			ClientStatic.LF.Hide();
		}
		#endregion
	}
}
