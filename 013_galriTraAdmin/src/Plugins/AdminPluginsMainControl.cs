/*
 * A plugin administration control made of a tab strip above a panel, working in one of three
 * modes: viewing plugins and menu sections, editing one plugin, or editing one menu section.
 * Tab_TabChange picks the child control for the current mode and tab, creates and wires it the
 * first time it is needed, and swaps it into MainPanel. Event handlers from the child controls
 * switch m_InternalMode, rebuild the tabs and call the server through ClientStatic.CP. Plugin
 * saves are placed on m_SaveQueue and run on worker threads by SaveAsync, which hands refreshes
 * back to the UI thread with BeginInvoke.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;

using lanvaria.Objects;
using lanvaria.Plugins;

using lanvaria.Service;

using galriTra.Controls;
using galriTra.Admin.Plugins.SubControls;

namespace galriTra.Admin.Plugins
{
	public class AdminPluginsMainControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		#region Переменные
		private lanvariaTabPanel	Tab;
		private MethodInvoker	h_FlashUpdated;
		/// <summary>
		/// The child currently shown in MainPanel. Tab_TabChange compares against it, so selecting
		/// a tab that maps to the same control changes nothing.
		/// </summary>
		private	Control			m_CurrentControl = null;

		private PluginListControl	m_PluginListControl = null;
		private PluginEditControl	m_PluginEditControl = null;
		private MenuListControl		m_MenuListControl = null;
		private MenuEditControl		m_MenuEditPropsControl = null;
		private MenuEditRightsControl m_MenuEditRightsControl = null;
		private Panel MainPanel;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Starts as ModulesView, the enum's zero value, and decides which set of child controls
		/// Tab_TabChange offers.
		/// </summary>
		private EInternalMode		m_InternalMode;
		/// <summary>
		/// Holds the last plugin list passed to RefreshData_Plugins. It is handed to the menu
		/// editor's SetPlugins whenever a menu section is opened or created.
		/// </summary>
		private ArrayList			m_PluginsList;
		/// <summary>
		/// Holds the last list from RefreshData_Menus. Its Count sets the order index of a newly
		/// created menu section.
		/// </summary>
		private ArrayList			m_MenusList;

		//Очередь сохранения
		private ArrayList m_SaveQueue = new ArrayList();

		/// <summary>
		/// Lang.Get keys are built by appending a suffix to this prefix, e.g.
		/// "cli.modules.admin.plugins." + "tab.menu".
		/// </summary>
		static string				m_LangPref = "cli.modules.admin.plugins.";
		#endregion

		#region Constructor & Dispose
		public AdminPluginsMainControl()
		{
			InitializeComponent();
			SetLanguage();

			// One delegate instance is kept so that ClientHide removes exactly the handler that
			// ClientShow added to ClientStatic.OnPluginUpdated.
			h_FlashUpdated = new MethodInvoker(RefreshOnUpdate);

			this.Tab.BackColor = ClientColors.c_MainColor[(int)EColorGroup.cgAdmin];
			Tab.TabChange += new EventHandler(Tab_TabChange);
			UpdateTabsAsStart();
			this.Tab.ActiveTabIndex = 0;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        #region Component Designer generated code

		private void InitializeComponent()
		{
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.BackColor = System.Drawing.Color.LightGray;
            this.Tab.Caption = "";
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(712, 84);
            this.Tab.TabIndex = 0;
            // 
            // MainPanel
            // 
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 84);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(712, 380);
            this.MainPanel.TabIndex = 1;
            // 
            // AdminPluginsMainControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.Tab);
            this.Name = "AdminPluginsMainControl";
            this.Size = new System.Drawing.Size(712, 464);
            this.ResumeLayout(false);

        }

		#endregion
		#endregion

		#region Языковая поддержка
		private void SetLanguage()
		{
		}
		#endregion

		#region Tab handling
		/// <summary>
		/// Builds the ModulesView tab layout: index 0 is the plugin list and index 1 is the menu
		/// sections. The index switch in Tab_TabChange and the ActiveTabIndex values set by callers
		/// both depend on this order.
		/// </summary>
		private void UpdateTabsAsStart()
		{
			Tab.Caption = Lang.Get(m_LangPref + "tab.header", "Внешние модули");
			Tab.ClearTabs();

			string caption = "";
			caption = Lang.Get(m_LangPref + "tab.plugins", "Plugin-модули");
			Tab.AddTab(caption);

			caption = Lang.Get(m_LangPref + "tab.menu", "Разделы меню");
			Tab.AddTab(caption);
		}

		/// <summary>
		/// Maps the pair (mode, active tab index) to one child control. Each child is created once,
		/// docked into MainPanel and has its events wired on creation, so its handlers are never
		/// attached twice. An index that has no case leaves ab null and the shown control stays as
		/// it is.
		/// </summary>
		private void Tab_TabChange(object sender, EventArgs e)
		{
			Control ab = null;

			switch (m_InternalMode)
			{
				case EInternalMode.ModulesView:
					switch (Tab.ActiveTabIndex)
					{
						case 0:
							if (m_PluginListControl == null)
							{
								m_PluginListControl = new PluginListControl();
								m_PluginListControl.Parent = MainPanel;
								m_PluginListControl.Dock = DockStyle.Fill;
								m_PluginListControl.Visible = true;

								m_PluginListControl.OpenPlugin += new PluginOperationHandler(m_PluginListControl_OpenPlugin);
								m_PluginListControl.CreatePlugin += new MethodInvoker(m_PluginListControl_CreatePlugin);
								m_PluginListControl.DeletePlugin += new PluginOperationHandler(m_PluginListControl_DeletePlugin);
								m_PluginListControl.ApplyChanges += new MethodInvoker(m_PluginListControl_ApplyChanges);
							}

							ab = m_PluginListControl;
							// The list is reloaded from the server every time the plugins tab is
							// selected, not only when the control is first created.
							RefreshData_Plugins();
							break;

						case 1:
							if (m_MenuListControl == null)
							{
								m_MenuListControl = new MenuListControl();
								m_MenuListControl.Parent = MainPanel;
								m_MenuListControl.Dock = DockStyle.Fill;
								m_MenuListControl.Visible = true;

								m_MenuListControl.OpenMenuLink += new MenuOperationHandler(m_MenuListControl_OpenMenuLink);
								m_MenuListControl.CreateMenuLink += new MethodInvoker(m_MenuListControl_CreateMenuLink);
								m_MenuListControl.DeleteMenuLink += new MenuOperationHandler(m_MenuListControl_DeleteMenuLink);
							}

							ab = m_MenuListControl;
							RefreshData_Menus();
							break;
					}
					break;

				case EInternalMode.PluginEdit:
					// In PluginEdit only tab 0 exists, so any other index yields no control.
					if (Tab.ActiveTabIndex == 0)
					{
						if (m_PluginEditControl == null)
						{
							m_PluginEditControl = new PluginEditControl();
							m_PluginEditControl.Parent = MainPanel;
							m_PluginEditControl.Dock = DockStyle.Fill;
							m_PluginEditControl.Visible = true;

							m_PluginEditControl.SaveChanges += new MethodInvoker(m_PluginEditControl_SaveChanges);
							m_PluginEditControl.CancelChanges += new MethodInvoker(m_PluginEditControl_CancelChanges);
							m_PluginEditControl.DeletePlugin += new DeletePluginHandler(m_PluginEditControl_DeletePlugin);
						}
						
						ab = m_PluginEditControl;
					}
					break;

				case EInternalMode.MenuEdit:
					// MenuEdit creates both editors together, because
					// m_MenuEditControl_SaveChanges reads from both no matter which tab is active.
					if (m_MenuEditPropsControl == null)
					{
						m_MenuEditPropsControl = new MenuEditControl();
						m_MenuEditPropsControl.Parent = MainPanel;
						m_MenuEditPropsControl.Dock = DockStyle.Fill;
						m_MenuEditPropsControl.Visible = true;

						m_MenuEditPropsControl.SaveChanges += new MethodInvoker(m_MenuEditControl_SaveChanges);
						m_MenuEditPropsControl.CancelChanges += new MethodInvoker(m_MenuEditControl_CancelChanges);
					}

					if (m_MenuEditRightsControl == null)
					{
						m_MenuEditRightsControl = new MenuEditRightsControl();
						m_MenuEditRightsControl.Parent = MainPanel;
						m_MenuEditRightsControl.Dock = DockStyle.Fill;
						m_MenuEditRightsControl.Visible = true;

						// Both editors share one save handler and one cancel handler, so saving
						// from either tab stores the properties and the access rights together.
						m_MenuEditRightsControl.SaveChanges += new MethodInvoker(m_MenuEditControl_SaveChanges);
						m_MenuEditRightsControl.CancelChanges += new MethodInvoker(m_MenuEditControl_CancelChanges);
					}

					switch (Tab.ActiveTabIndex)
					{
						case 0:
							ab = m_MenuEditPropsControl;
							break;

						case 1:
							ab = m_MenuEditRightsControl;
							break;
					}
					break;
			}

			if (ab == null)
				return;

			// The new control is shown and brought to the front before the old one gets ClientHide
			// and is hidden, so the panel is never left empty while switching.
			if (m_CurrentControl != ab)
			{
				ab.Show();
				ab.BringToFront();
				if (ab is IClientControl)
					(ab as IClientControl).ClientShow();

				if (m_CurrentControl != null)
				{
					if (m_CurrentControl is IClientControl)
						(m_CurrentControl as IClientControl).ClientHide();

					m_CurrentControl.Hide();
				}
				m_CurrentControl = ab;
			}
		}
		#endregion

		#region IClientControl methods
		/// <summary>
		/// Acts only while the plugin list tab is active in ModulesView. The work is posted with
		/// BeginInvoke so it runs on this control's thread. IsHandleCreated is checked first
		/// because BeginInvoke needs a window handle. It reloads from the client's local plugin
		/// infos, not from the server.
		/// </summary>
		private void RefreshOnUpdate()
		{
			if (m_InternalMode == EInternalMode.ModulesView &&
				Tab.ActiveTabIndex == 0)
			{
				if (this.IsHandleCreated)
				{
					this.BeginInvoke(new MethodInvoker(RefreshData_Plugins_Local));
				}
			}
		}

		/// <summary>
		/// Fetches the plugin list from the server while showing the wait cursor. The finally block
		/// clears the cursor even when the fetch throws, but the exception itself reaches the
		/// caller.
		/// </summary>
		public void RefreshData_Plugins()
		{
			if (!this.Created)
				return;

			Guid id_waitcursor = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				ArrayList plugins = ClientStatic.CP.Admin_Plugins_GetAll();
				RefreshData_Plugins(plugins);
			}
			finally
			{
				ClientStatic.CursorClear(id_waitcursor);
			}
		}

		/// <summary>
		/// Uses ClientStatic.GetPluginInfos instead of a server call, and shows no wait cursor.
		/// </summary>
		public void RefreshData_Plugins_Local()
		{
			if (!this.Created)
				return;

			ArrayList plugins = ClientStatic.GetPluginInfos();
			RefreshData_Plugins(plugins);
		}

		/// <summary>
		/// Both plugin refresh paths end here. The list is stored and pushed to the list control,
		/// and also to the menu editor's plugin choices if that editor exists. Exceptions are
		/// logged and not rethrown.
		/// </summary>
		private void RefreshData_Plugins(ArrayList plugins)
		{
			try
			{
				if (!this.Created)
					return;

				m_PluginsList = plugins;

				if (m_PluginListControl != null)
					m_PluginListControl.RefreshData(plugins);

				if (m_MenuEditPropsControl != null)
					m_MenuEditPropsControl.SetPlugins(plugins);
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Follows the same pattern as the plugin refresh. The outer catch logs any failure,
		/// including one from the server fetch, so callers never see an exception.
		/// </summary>
		public void RefreshData_Menus()
		{
			try
			{
				if (!this.Created)
					return;

				Guid id_waitcursor = ClientStatic.CursorSet(Cursors.WaitCursor);
				try
				{
					ArrayList data_new = ClientStatic.CP.Admin_PluginMenuModules_GetAll();
					m_MenusList = data_new;
					if (m_MenuListControl != null)
						m_MenuListControl.RefreshData(data_new);
				}
				finally
				{
					ClientStatic.CursorClear(id_waitcursor);
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Both lists are loaded before subscribing, so m_PluginsList and m_MenusList are filled
		/// before any menu edit handler reads them.
		/// </summary>
		public void ClientShow()
		{
			RefreshData_Plugins();
			RefreshData_Menus();

			ClientStatic.OnPluginUpdated += h_FlashUpdated;
		}

		public void ClientHide()
		{
			ClientStatic.OnPluginUpdated -= h_FlashUpdated;
		}

		/// <summary>
		/// Key presses go only to the child now shown, and only if that child implements
		/// IClientKeyDown.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if (m_CurrentControl is IClientKeyDown)
				(m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
		}
		#endregion

		#region Обработчики plugin-операций
		/// <summary>
		/// Switches to PluginEdit with a single properties tab. The editor receives a new
		/// CPluginInfo built from pi, not pi itself. Extra files are requested using the plugin id
		/// and the file name of its stored path, e.g. "[G]\Files\a.dll" gives "a.dll".
		/// </summary>
		private void m_PluginListControl_OpenPlugin(CPluginInfo pi)
		{
			Guid id_waitcursor = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				m_InternalMode = EInternalMode.PluginEdit;

				Tab.Caption = Lang.Get(m_LangPref + "tab.register", "Регистрация plugin-модуля");
				Tab.ClearTabs();
				string caption = Lang.Get(m_LangPref + "tab.regproperties", "Свойства");
				Tab.AddTab(caption);
				// m_PluginEditControl, used on the next line, is created only inside
				// Tab_TabChange.
				Tab.ActiveTabIndex = 0;

				m_PluginEditControl.PluginInfo = new CPluginInfo(pi);

				string plg_fileName = Path.GetFileName(pi.Path);
				ArrayList extrafiles = ClientStatic.CP.Admin_Plugins_GetFilesForId(pi.Id, plg_fileName);
				m_PluginEditControl.ExtraFiles = extrafiles;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
			finally
			{
				ClientStatic.CursorClear(id_waitcursor);
			}
		}

		/// <summary>
		/// Opens the same editor as OpenPlugin, but with a blank CPluginInfo, no extra files, and a
		/// different tab caption.
		/// </summary>
		private void m_PluginListControl_CreatePlugin()
		{
			try
			{
				m_InternalMode = EInternalMode.PluginEdit;

				Tab.Caption = Lang.Get(m_LangPref + "tab.register", "Регистрация plugin-модуля");
				Tab.ClearTabs();
				string caption = Lang.Get(m_LangPref + "tab.regpropertiessetup", "Настройка свойств");
				Tab.AddTab(caption);
				Tab.ActiveTabIndex = 0;

				m_PluginEditControl.PluginInfo = new CPluginInfo();
				m_PluginEditControl.ExtraFiles = null;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void m_PluginListControl_DeletePlugin(CPluginInfo pi)
		{
			// If BlockAdmin_Check returns false, nothing is deleted.
			if (!ClientStatic.BlockAdmin_Check())
				return;

			Guid id_waitcursor = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				// The plugin is deleted on the server and unloaded locally, and then the list is
				// reloaded; any failure along the way is logged.
				ClientStatic.CP.Admin_Plugin_Delete(pi.Id);
				PluginWrapper.Unload(pi.Id);

				RefreshData_Plugins();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
			finally
			{
				ClientStatic.CursorClear(id_waitcursor);
			}
		}

		private void m_PluginListControl_ApplyChanges()
		{
			if (!ClientStatic.BlockAdmin_Check())
				return;

			try
			{
				// Only asks the server to apply changes; the list is not refreshed afterwards.
				ClientStatic.CP.Admin_Plugin_Apply();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void m_PluginEditControl_SaveChanges()
		{
			if (!ClientStatic.BlockAdmin_Check())
				return;

			try
			{
				// The view returns to the plugin list before the save even starts, and the save
				// itself continues on a worker thread.
				m_InternalMode = EInternalMode.ModulesView;
				UpdateTabsAsStart();
				Tab.ActiveTabIndex = 0;
				
				string shape_under_loc = "Производится сохранение и регистрация plugin-программы...";
				shape_under_loc = Lang.Get(m_LangPref + "notify.waitpluginsaving", shape_under_loc);
				// The returned id is put in the queue item, so SaveAsync can hide this same
				// notification when the save is done.
				Guid n_id = ClientStatic.Notify.ShowInfo(shape_under_loc, false);

				CPluginInfo pi = m_PluginEditControl.PluginInfo;
				ClientStatic.Log("AdminPlugins. Saving plugin '" + pi.Name + "', id = " + pi.Id.ToString());

				ArrayList extra_files = m_PluginEditControl.ExtraFiles;

				// A newly created plugin carries its file contents, read from the path the user
				// chose, and goes in as a four-element queue item: info, main files, extra files,
				// notification id. An existing plugin goes in as three elements, with no main
				// files.
				if (m_PluginEditControl.IsCreating)
				{
					string path_plg_src = pi.Path;
					string pluginDataFileName = Path.GetFileName(path_plg_src);
					// The stored path becomes relative to the plugin id. For example, "C:\x\a.dll"
					// with id G becomes "[G]\Files\a.dll" (with the system's separator). The file is
					// read from the original path kept in path_plg_src.
					pi.Path = Path.Combine("[" + pi.Id.ToString() + "]", "Files", pluginDataFileName);

					CFileData fd_plugin = FileOperator.GetFileFromPath(path_plg_src);
					ArrayList files = new ArrayList();
					files.Add(fd_plugin);

                    m_SaveQueue.Add(new object[] { pi, files, extra_files, n_id });

					//Сохраняем plugin в БД и в файле
					ResourceCounter.StartThread(new ThreadStart(SaveAsync));
				}
				else
				{
					m_SaveQueue.Add(new object[] { pi, extra_files, n_id });

					//Сохраняем plugin в БД
					ResourceCounter.StartThread(new ThreadStart(SaveAsync));
				}

				// This refresh runs at once, before the background save has finished. SaveAsync
				// refreshes again when it completes.
				RefreshData_Plugins();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Runs on a worker thread. It takes the oldest queued item under the queue's SyncRoot
		/// lock, so two threads never take the same item, and a thread that finds the queue empty
		/// does nothing. The branch is chosen by the item's length, matching the two shapes built
		/// in m_PluginEditControl_SaveChanges.
		/// </summary>
		private void SaveAsync()
		{
			object[] q_item = null;

			lock (m_SaveQueue.SyncRoot)
			{
				if (m_SaveQueue.Count > 0)
				{
					q_item = m_SaveQueue[0] as object[];
					m_SaveQueue.RemoveAt(0);
				}
			}

			if (q_item != null)
			{
				CPluginInfo pi = null;
				Guid id_saving = Guid.Empty;

				if (q_item.Length == 4)
				{
					pi = q_item[0] as CPluginInfo;
					ArrayList files = q_item[1] as ArrayList;
					ArrayList extra_f = q_item[2] as ArrayList;

					id_saving = (Guid)q_item[3];

					ClientStatic.CP.Admin_Plugin_Save(pi, files, extra_f);

					//Применить заготовленные к выполнению updates DB.
					PluginLoader plug_ = PluginWrapper.GetPluginLoader(pi.Id);
					if (plug_ != null)
					{
						try
						{
							ArrayList sqlText = new ArrayList();

							string dbUpdates_str = plug_.GetDBUpdate();
							// A null or empty update string means no database update is sent.
							if (dbUpdates_str != null && dbUpdates_str != "")
							{
								// Parsed as XML only when the declaration starts at index 0
								// through 9. Any other position, or not found, sends
								// the whole string as one SQL text.
								int header_pos = dbUpdates_str.IndexOf("<?xml version=\"1.0\"");
								if (header_pos >= 0 && header_pos < 10)
								{
									lanvaria.Classes.CMapperXmlItemSetCollection dbupdates_xml = lanvaria.Classes.CMapperXmlItemSetCollection.FromXml(dbUpdates_str);
									if (dbupdates_xml != null)
									{
										for (int x = 0; x < dbupdates_xml.Count; x++)
										{
											lanvaria.Classes.CMapperXmlItemSet itemset = dbupdates_xml[x];
											for (int y = 0; y < itemset.Count; y++)
											{
												lanvaria.Classes.CMapperXmlItem item = itemset[y];
                                                // Only items whose key is "sqltext", in any letter
                                                // case, become SQL texts; e.g. "SqlText" matches and
                                                // "sql" does not.
                                                if (item.Key.ToLower() == "sqltext")
                                                {
                                                    string sqlT = lanvaria.Classes.CMapperXmlItem.GetNameValue(item);
                                                    sqlText.Add(sqlT);
                                                }
											}
										}
									}
								}
								else
								{
									sqlText.Add(dbUpdates_str);
								}

								// The server is called only when at least one text was collected.
								// Any failure in this block is logged and does not stop the unload
								// below.
								if (sqlText.Count > 0)
								{
									ClientStatic.CP.Admin_Plugins_DBUpdate(sqlText);
								}
							}
						}
						catch (Exception ex)
						{
							ClientStatic.Log(ex);
						}
					}

					//После всего, выгружаем плагин, чтобы на рестарте был загружен заново
					LogPlugin.Write("Unloading plugin after save...");
					try
					{
						PluginWrapper.Unload(pi.Id);
					}
					catch (Exception ex2)
					{
						ClientStatic.Log("Exception during unload plugin." + ex2.ToString());
					}
				}
				else if (q_item.Length == 3)
				{
					pi = q_item[0] as CPluginInfo;
					ArrayList extra_f = q_item[1] as ArrayList;
					id_saving = (Guid)q_item[2];

					// Saves an existing plugin's info and extra files only; no database updates
					// are run and the plugin is not unloaded.
					ClientStatic.CP.Admin_Plugin_Save(pi, extra_f);
				}
				else
					return;

				// Hides the waiting notice with the id taken from the queue item, then waits 100
				// through ClientStatic.Timeout before showing the completion notice.
				ClientStatic.Notify.Hide(id_saving);
				ClientStatic.Timeout(100);
				string n_t = "Сохранение плагина произведено";
				n_t = Lang.Get(m_LangPref + "notify.pluginsaved", n_t);
				ClientStatic.Notify.ShowInfo(n_t);

				// The server list is fetched again on the UI thread.
				if (this.IsHandleCreated)
					this.BeginInvoke(new MethodInvoker(RefreshData_Plugins));
			}
		}

		/// <summary>
		/// Leaves the editor without writing anything to the server, and returns to the plugin tab
		/// with a fresh list.
		/// </summary>
		private void m_PluginEditControl_CancelChanges()
		{
			try
			{
				m_InternalMode = EInternalMode.ModulesView;
				UpdateTabsAsStart();
				Tab.ActiveTabIndex = 0;
				RefreshData_Plugins();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void m_PluginEditControl_DeletePlugin(Guid id)
		{
			if (!ClientStatic.BlockAdmin_Check())
				return;

			try
			{
				// The plugin is deleted and unloaded, but this handler neither changes the mode
				// nor refreshes the list.
				ClientStatic.CP.Admin_Plugin_Delete(id);
				PluginWrapper.Unload(id);
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}
		#endregion

		#region Обработчики менюшных операций
		/// <summary>
		/// Enters MenuEdit with a properties tab and an access-rights tab. The properties editor
		/// gets the cached plugin list and a new CPluginMenuModuleInfo built from info. The rights
		/// editor gets the negative users stored on the server for this menu id and the menu's
		/// VisibleAllDefault.
		/// </summary>
		private void m_MenuListControl_OpenMenuLink(CPluginMenuModuleInfo info)
		{
			try
			{
				m_InternalMode = EInternalMode.MenuEdit;

				Tab.Caption = Lang.Get(m_LangPref + "tab.menucreate", "Настройка меню");
				Tab.ClearTabs();
				string caption = "";

				caption = Lang.Get(m_LangPref + "tab.menuproperties", "Свойства");
				Tab.AddTab(caption);

				caption = Lang.Get(m_LangPref + "tab.menuaccess", "Права доступа");
				Tab.AddTab(caption);

				Tab.ActiveTabIndex = 0;

				m_MenuEditPropsControl.SetPlugins(m_PluginsList);
				m_MenuEditPropsControl.PluginMenu = new CPluginMenuModuleInfo(info);

				ArrayList negative_users_menu = ClientStatic.CP.Admin_PluginMenuModules_GetNegativeUsers(info.Id);
				m_MenuEditRightsControl.NegativeUsers = negative_users_menu;
				m_MenuEditRightsControl.DefaultVisibleAll = info.VisibleAllDefault;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void m_MenuListControl_CreateMenuLink()
		{
			try
			{
				m_InternalMode = EInternalMode.MenuEdit;

				Tab.Caption = Lang.Get(m_LangPref + "tab.menucreate", "Настройка меню");
				Tab.ClearTabs();
				string caption = "";

				caption = Lang.Get(m_LangPref + "tab.menuproperties", "Свойства");
				Tab.AddTab(caption);

				caption = Lang.Get(m_LangPref + "tab.menuaccess", "Права доступа");
				Tab.AddTab(caption);

				Tab.ActiveTabIndex = 0;
				Tab.Refresh();

				m_MenuEditPropsControl.SetPlugins(m_PluginsList);

				CPluginMenuModuleInfo pmi = new CPluginMenuModuleInfo();
				pmi.Id = Guid.NewGuid();
				// A new section goes after the loaded list; e.g. with 5 menus loaded, its
				// OrderIndex becomes 6.
				pmi.OrderIndex = m_MenusList.Count + 1;
				pmi.Type = CPluginMenuModuleInfo.EMenuPluginType.StartMenuItem;
				m_MenuEditPropsControl.PluginMenu = pmi;

				// A new section starts with no negative users, and the rights editor takes its
				// default visibility from the new object.
				ArrayList negative_users_menu = new ArrayList();
				m_MenuEditRightsControl.NegativeUsers = negative_users_menu;
				m_MenuEditRightsControl.DefaultVisibleAll = pmi.VisibleAllDefault;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void m_MenuListControl_DeleteMenuLink(CPluginMenuModuleInfo info)
		{
			if (!ClientStatic.BlockAdmin_Check())
				return;

			try
			{
				// The section is deleted on the server by id, and then the menu list is reloaded.
				ClientStatic.CP.Admin_PluginMenuModules_Delete(info.Id);
				RefreshData_Menus();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void m_MenuEditControl_SaveChanges()
		{
			if (!ClientStatic.BlockAdmin_Check())
				return;

			try
			{
				m_InternalMode = EInternalMode.ModulesView;
				UpdateTabsAsStart();
				// Saving or cancelling a menu edit returns to tab 1, the menu sections list.
				Tab.ActiveTabIndex = 1;

				CPluginMenuModuleInfo pmi = m_MenuEditPropsControl.PluginMenu;
				ArrayList negative_users = m_MenuEditRightsControl.NegativeUsers;

				// DefaultVisibleAll from the rights editor overwrites the value on the object from
				// the properties editor before the save.
				pmi.VisibleAllDefault = m_MenuEditRightsControl.DefaultVisibleAll;

				ClientStatic.CP.Admin_PluginMenuModules_Save(pmi, negative_users);
				RefreshData_Menus();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Discards the menu edit without a server call and reloads the menu list.
		/// </summary>
		private void m_MenuEditControl_CancelChanges()
		{
			try
			{
				m_InternalMode = EInternalMode.ModulesView;
				UpdateTabsAsStart();
				Tab.ActiveTabIndex = 1;
				RefreshData_Menus();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}
		#endregion

		#region Внутренние классы
		/// <summary>
		/// ModulesView is 0, so it is the mode a new control starts in.
		/// </summary>
		public enum EInternalMode
		{
			ModulesView = 0,
			PluginEdit,
			MenuEdit
		}
		#endregion
	}
}
