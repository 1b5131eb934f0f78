// Stand-in for the product's telephony server: the administration calls (013's screens). The lines
// and streams the real server takes from its telephony hardware come from the data file; what the
// admin saves (line settings, routes, system settings, numbers, plugins …) is kept in memory and
// given back.
using System;
using System.Collections;
using System.Collections.Generic;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.TaskManagerSpace.SVC;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		#region lines and routes
		public ExtLineItemCollection Admin_LinesExt_GetAll()
		{
			RequireLogin();
			lock (Server.AdminLock) return Copy(Server.ExtLines);
		}

		public IntLineItemCollection Admin_LinesInt_GetAll()
		{
			RequireLogin();
			lock (Server.AdminLock) return Copy(Server.IntLines);
		}

		public void Admin_LineExt_Set(CExtLine line)
		{
			RequireLogin();
			lock (Server.AdminLock) Replace(Server.ExtLines, Server.ExtLines.GetById(line.ID), line);
		}

		public void Admin_LineInt_Set(CIntLine line)
		{
			RequireLogin();
			lock (Server.AdminLock) Replace(Server.IntLines, Server.IntLines.GetById(line.ID), line);
		}

		public LineStreamCollection Admin_LineStream_GetAll_woLines()
		{
			RequireLogin();
			LineStreamCollection res = Admin_LineStream_GetAll_withLines();
			foreach (CLineStream s in res) s.IntLines = new IntLineItemCollection();
			return res;
		}

		public LineStreamCollection Admin_LineStream_GetAll_withLines()
		{
			RequireLogin();
			LineStreamCollection res = new LineStreamCollection();
			lock (Server.AdminLock)
				foreach (CIntLine l in Server.IntLines)
				{
					if (l.ParentStream.Name.Length == 0) continue;
					CLineStream s = res.GetById(l.ParentStream.Id);
					if (s == null) res.Add(s = new CLineStream() { Id = l.ParentStream.Id, Name = l.ParentStream.Name });
					s.IntLines.Add(l);
				}
			return res;
		}

		public CCallRouteCollection Admin_CallRoutes_GetAll()
		{
			RequireLogin();
			lock (Server.AdminLock) return Copy(Server.Routes);
		}

		public void Admin_CallRoutes_Save(CCallRoute route)
		{
			RequireLogin();
			lock (Server.AdminLock) Replace(Server.Routes, Server.Routes.Find(r => r.Id == route.Id), route);
		}

		public void Admin_CallRoutes_Delete(Guid id)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.Routes.RemoveAll(r => r.Id == id);
		}

		/// <summary>What is saved is kept in memory already: nothing is left to reload.</summary>
		public bool Admin_ReloadServerFromDB(ESrvReloadDirection direction, ref string report)
		{
			RequireLogin();
			report = "";
			return true;
		}
		#endregion

		#region numbers
		public void Admin_Numbers_GetAll(ref NumberPlanCollection numbers)
		{
			RequireLogin();
			lock (Server.AdminLock) numbers = Copy(Server.Numbers);
		}

		public void Admin_Numbers_Save(CNumberPlan number)
		{
			RequireLogin();
			lock (Server.AdminLock) Replace(Server.Numbers, Server.Numbers.GetById(number.ID), number);
		}

		public void Admin_Numbers_Delete(Guid id)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.Numbers.RemoveAll(n => n.ID == id);
		}

		#endregion

		#region users and departments
		public GuidStringItemCollection Admin_UserGroup_GetUsersDBInGS()
		{
			RequireLogin();
			return Server.GetUsers();
		}

		public GuidStringItemCollection Admin_UserGroup_GetGroupsDBInGS()
		{
			RequireLogin();
			GuidStringItemCollection res = new GuidStringItemCollection();
			foreach (CGroup g in Server.Departments()) res.Add(new CGuidString(g.ID, g.Name));
			return res;
		}

		public GuidStringItemCollection Info_GetAllUsersGS_DB()
		{
			RequireLogin();
			return Server.GetUsers();
		}

		/// <summary>The departments with their users (the flags of what else to load have nothing more to give here).</summary>
		public void Admin_UserGroup_GetAllFromDB(ref CUserDBSearchParam search)
		{
			RequireLogin();
			search.Groups = Server.Departments();
			search.Users = Server.UsersFor(search);
		}

		public void Admin_UserGroup_Group_Save(CGroup group)
		{
			RequireLogin();
			Server.SaveDepartment(group);
		}
		#endregion

		#region monitoring
		/// <summary>The line states of the data file; EnabledOnly leaves out the lines that are off.</summary>
		public void Monitoring_GetLineStatus(EMonitoringType type, ref ArrayList rows)
		{
			RequireLogin();
			rows = new ArrayList();
			lock (Server.AdminLock)
				foreach (MonitoringOneRow r in Server.LineStates)
					if (type == EMonitoringType.All || (r.state & (ELineStateExt.lseOff | ELineStateExt.lseDisconnected)) == 0) rows.Add(r);
		}

		/// <summary>No telephony stands behind the stand-in: a line to re-initialise or re-register is only checked to exist.</summary>
		public void Monitoring_InitLine(Guid id)
		{
			RequireLogin();
			if (Server.LineStates.Find(r => r.id == id) == null) throw new ArgumentException("No such line");
		}

		public void Monitoring_ReregisterLine(Guid id)
		{
			Monitoring_InitLine(id);
		}

		/// <summary>The clients connected now: a row a session.</summary>
		public ArrayList Monitoring_Connections_GetAll()
		{
			RequireLogin();
			ArrayList res = new ArrayList();
			foreach (Session s in Server.SessionsNow())
			{
				StandInServer.UserRecord r = Server.FindUser(s.User.ID);
				res.Add(new CUserConnection()
				{
					IdWorkplace = Server.WorkPlaceOf(r).Id, UserId = s.User.ID, UserName = s.User.NonEmptyName,
					UserState = EUserState.Online, HostName = s.Terminal, IntLineNum = r.Number,
					ConnectedTime = Server.SeenSince(s).ToString("dd.MM.yyyy HH:mm:ss"),
				});
			}
			return res;
		}

		/// <summary>Closes the sessions at the workplace: they end, and their clients are told to stop.</summary>
		public void Monitoring_Connection_Close(Guid idworkplace)
		{
			RequireLogin();
			foreach (Session s in Server.SessionsNow())
				if (Server.WorkPlaceOf(Server.FindUser(s.User.ID)).Id == idworkplace)
				{
					Server.ClosedWorkplaces.Add(idworkplace);
					s.Exit();
					Server.CloseSession(s);
				}
		}

		public void Monitoring_Connections_Close(ArrayList idworkplaces)
		{
			foreach (Guid id in idworkplaces) Monitoring_Connection_Close(id);
		}

		/// <summary>A restart of a client is a close here (the client is started again by its user).</summary>
		public void Monitoring_Connection_Restart(Guid idworkplace)
		{
			Monitoring_Connection_Close(idworkplace);
		}

		public void Monitoring_Connections_Restart(ArrayList idworkplaces)
		{
			Monitoring_Connections_Close(idworkplaces);
		}

		/// <summary>The service scripts running (from the data file, less those aborted).</summary>
		public List<CSVCScriptRunningInfo> SvcScript_Monitoring_GetAll()
		{
			RequireLogin();
			lock (Server.AdminLock) return new List<CSVCScriptRunningInfo>(Server.SvcScripts);
		}

		public void SvcScript_Monitoring_Abort(Guid logicid)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.SvcScripts.RemoveAll(x => x.LogicId == logicid);
		}

		/// <summary>The stand-in has no hardware web pages: no password to them.</summary>
		public string Monitoring_Ixtanix_GetHardwareWebQuota()
		{
			RequireLogin();
			return "";
		}
		#endregion

		#region hardware
		/// <summary>The parameters of the hardware layer (from the data file, as saved since).</summary>
		public Hashtable Admin_HAL_GetSettings()
		{
			RequireLogin();
			lock (Server.AdminLock) return new Hashtable(Server.HalSettings);
		}

		public void Admin_HAL_SetSettings(Hashtable settings)
		{
			RequireLogin();
			lock (Server.AdminLock)
				foreach (DictionaryEntry e in settings) Server.HalSettings[e.Key] = e.Value;
		}
		#endregion

		#region plugins
		public ArrayList Admin_Plugins_GetAll()
		{
			RequireLogin();
			lock (Server.AdminLock) return new ArrayList(Server.Plugins);
		}

		/// <summary>The files kept with the plugin other than its assembly.</summary>
		public ArrayList Admin_Plugins_GetFilesForId(Guid idplugin, string pluginfilename)
		{
			RequireLogin();
			ArrayList res = new ArrayList();
			lock (Server.AdminLock)
			{
				List<CPluginFile> files;
				if (Server.PluginFiles.TryGetValue(idplugin, out files))
					foreach (CPluginFile f in files)
						if (!String.Equals(f.FileName, pluginfilename, StringComparison.OrdinalIgnoreCase)) res.Add(new CPluginFile(f) { FileData = null });
			}
			return res;
		}

		/// <summary>Keeps the plugin, its assembly (files) and its other files as the admin changed them.</summary>
		public void Admin_Plugin_Save(CPluginInfo plugin, ArrayList files, ArrayList extrafiles)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				Replace(Server.Plugins, Server.Plugins.Find(p => p.Id == plugin.Id), plugin);
				List<CPluginFile> kept;
				if (!Server.PluginFiles.TryGetValue(plugin.Id, out kept)) Server.PluginFiles[plugin.Id] = kept = new List<CPluginFile>();
				if (files != null)
					foreach (CFileData fd in files)
					{
						string name = System.IO.Path.GetFileName(plugin.Path.Replace('\\', '/'));
						kept.RemoveAll(f => String.Equals(f.FileName, name, StringComparison.OrdinalIgnoreCase));
						kept.Add(new CPluginFile() { FileName = name, FilePath = plugin.Path, FileData = fd });
					}
				if (extrafiles != null)
					foreach (CPluginFile f in extrafiles)
					{
						kept.RemoveAll(k => String.Equals(k.FileName, f.FileName, StringComparison.OrdinalIgnoreCase) && k.Location == (f.ModifyType == CPluginFile.EModifyType.Move ? f.PreviousLocation : f.Location));
						if (f.ModifyType != CPluginFile.EModifyType.Delete) kept.Add(new CPluginFile(f) { ModifyType = CPluginFile.EModifyType.None });
					}
			}
		}

		public void Admin_Plugin_Save(CPluginInfo plugin, ArrayList extrafiles)
		{
			Admin_Plugin_Save(plugin, null, extrafiles);
		}

		public void Admin_Plugin_Delete(Guid idplugin)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				Server.Plugins.RemoveAll(p => p.Id == idplugin);
				Server.PluginFiles.Remove(idplugin);
			}
		}

		/// <summary>The clients take the plugins as they are kept: the server raises Plugins to them (Plugins.cs serves the archives).</summary>
		public void Admin_Plugin_Apply()
		{
			RequireLogin();
			Server.RaiseEvent(EMessageFromServerToClient.Plugins, new object[0], null);
		}

		/// <summary>The stand-in has no database: a plugin's update scripts are kept, not run.</summary>
		public void Admin_Plugins_DBUpdate(ArrayList sqltexts)
		{
			RequireLogin();
			lock (Server.AdminLock) foreach (string sql in sqltexts) Server.PluginDBUpdates.Add(sql);
		}

		public ArrayList Admin_PluginMenuModules_GetAll()
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				List<CPluginMenuModuleInfo> all = new List<CPluginMenuModuleInfo>(Server.MenuModules);
				all.Sort((a, b) => a.OrderIndex.CompareTo(b.OrderIndex));
				return new ArrayList(all);
			}
		}

		/// <summary>The users set apart from the entry's default visibility.</summary>
		public ArrayList Admin_PluginMenuModules_GetNegativeUsers(Guid idmenu)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				ArrayList users;
				return Server.MenuNegativeUsers.TryGetValue(idmenu, out users) ? new ArrayList(users) : new ArrayList();
			}
		}

		public void Admin_PluginMenuModules_Save(CPluginMenuModuleInfo menu, ArrayList negativeusers)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				Replace(Server.MenuModules, Server.MenuModules.Find(m => m.Id == menu.Id), menu);
				Server.MenuNegativeUsers[menu.Id] = new ArrayList(negativeusers ?? new ArrayList());
			}
		}

		/// <summary>The entry itself (order, on/off), its users set apart unchanged.</summary>
		public void Admin_PluginMenuModules_SaveSimple(CPluginMenuModuleInfo menu)
		{
			RequireLogin();
			lock (Server.AdminLock) Replace(Server.MenuModules, Server.MenuModules.Find(m => m.Id == menu.Id), menu);
		}

		public void Admin_PluginMenuModules_Delete(Guid idmenu)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				Server.MenuModules.RemoveAll(m => m.Id == idmenu);
				Server.MenuNegativeUsers.Remove(idmenu);
			}
		}

		/// <summary>The stand-in's version: that of the library it is built with.</summary>
		public string System_GetVersionBuild()
		{
			RequireLogin();
			return typeof(CPluginInfo).Assembly.GetName().Version.ToString();
		}
		#endregion

		#region system settings' pages
		public ArrayList Admin_RecordRules_Get()
		{
			RequireLogin();
			lock (Server.AdminLock) return new ArrayList(Server.RecordRules);
		}

		public void Admin_RecordRules_Set(ArrayList rules)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.RecordRules = new ArrayList(rules);
		}

		/// <summary>No integration with the vendor's firm list is licensed here.</summary>
		public bool Admin_Settings_CheckUseRosFirm()
		{
			RequireLogin();
			return false;
		}

		/// <summary>The external lines and routes emergency calls go out by (ids), as saved.</summary>
		public ArrayList Admin_Settings_GetEmergencyLines()
		{
			RequireLogin();
			lock (Server.AdminLock) return new ArrayList(Server.EmergencyLines);
		}

		public void Admin_Settings_SetEmergencyLines(ArrayList lines)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.EmergencyLines = new ArrayList(lines);
		}

		/// <summary>The rows of a settings table the admin edits (kept as saved; a new table is empty).</summary>
		public System.Data.DataTable Admin_Settings_GetDBTableData(string table)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				System.Data.DataTable dt;
				if (!Server.SettingTables.TryGetValue(table, out dt))
				{
					dt = new System.Data.DataTable(table);
					dt.Columns.Add("Id", typeof(int));
					dt.Columns.Add("Name", typeof(string));
				}
				return dt.Copy();
			}
		}

		public void Admin_Settings_SetDBTableData(string table, System.Data.DataTable data)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.SettingTables[table] = data.Copy();
		}

		/// <summary>No Bpium account is linked to the stand-in.</summary>
		public object Bpium_GetStatus()
		{
			RequireLogin();
			return null;
		}

		public void Bpium_ClearCookies()
		{
			RequireLogin();
		}

		public void Bpium_RefreshCache()
		{
			RequireLogin();
		}

		/// <summary>The voices and other lists of the script engine: the stand-in has none.</summary>
		public object GetScriptDynamicList(string name, lanvaria.Service.ScriptLogicSpace.EScriptType type, Guid idscript, string param)
		{
			RequireLogin();
			return new ArrayList();
		}

		/// <summary>The stand-in's own log folder for the day (its subfolders and the files of that date) and the logged-in clients' logs.</summary>
		public LogTreeItem Log_GetTree(DateTime date)
		{
			RequireLogin();
			return Server.LogTree(date);
		}

		/// <summary>The files picked of the tree (a client's: its lines from..to, asked of it), those holding the text (any with none), packed into a zip.</summary>
		public CFileData Log_GetPack(DateTime date, DateTime from, DateTime to, LogTreeItem tree, string text)
		{
			RequireLogin();
			return Server.LogPack(date, from, to, tree, text);
		}

		public void System_BackupDB_All()
		{
			RequireLogin();
			Server.SystemJobs.Add("BackupDB");
		}

		public void System_BackupScripts()
		{
			RequireLogin();
			Server.SystemJobs.Add("BackupScripts");
		}

		/// <summary>The framework the stand-in runs on.</summary>
		public void System_CheckFW(int major, int minor, ref bool installed, ref bool full)
		{
			RequireLogin();
			Version v = Environment.Version;
			installed = v.Major > major || (v.Major == major && v.Minor >= minor);
			full = installed;
		}

		/// <summary>Closing every client: each session is told to stop.</summary>
		public void System_CloseClients()
		{
			RequireLogin();
			foreach (Session s in Server.SessionsNow())
				if (s != m_Session) { s.Exit(); Server.CloseSession(s); }
		}

		public int System_GetVersionBuildDate()
		{
			RequireLogin();
			return lanvaria.Objects.FileOperator.GetBuildDate((ushort)typeof(CFileData).Assembly.GetName().Version.Build);
		}

		public string System_GetVersionDbServer()
		{
			RequireLogin();
			return "";
		}

		public int System_GetVersionInternal()
		{
			RequireLogin();
			return typeof(CFileData).Assembly.GetName().Version.Revision;
		}

		public string System_GetVersionProduct()
		{
			RequireLogin();
			return "lanvaria.ServerStandIn";
		}

		public string System_GetVersionText()
		{
			RequireLogin();
			return typeof(CFileData).Assembly.GetName().Version.ToString();
		}

		/// <summary>The stand-in installs nothing on its machine.</summary>
		public bool System_InstallFW(int major, int minor)
		{
			RequireLogin();
			return false;
		}

		public void System_OptimizeDb_Optimize()
		{
			RequireLogin();
			Server.SystemJobs.Add("OptimizeDb");
		}

		public void System_OptimizeDb_Remove()
		{
			RequireLogin();
			Server.SystemJobs.Add("RemoveOldData");
		}

		public void System_OptimizeDb_ClearTasks()
		{
			RequireLogin();
			Server.SystemJobs.Add("ClearTasks");
		}

		public void System_OptimizeDb_SeedResources()
		{
			RequireLogin();
			Server.SystemJobs.Add("SeedResources");
		}

		public void System_OptimizeDb_SeedStatistics()
		{
			RequireLogin();
			Server.SystemJobs.Add("SeedStatistics");
		}

		/// <summary>The stand-in has no database: the last job asked for is reported as not done.</summary>
		public bool System_OptimizeDb_GetResult(ref string result)
		{
			RequireLogin();
			lock (Server.AdminLock)
				result = Server.SystemJobs.Count == 0 ? "" : "No database: " + Server.SystemJobs[Server.SystemJobs.Count - 1] + " not done";
			return false;
		}

		public bool System_RegisterFrameworkInstaller(int major, int minor, string path)
		{
			RequireLogin();
			return false;
		}

		/// <summary>The stand-in is not restarted from a client.</summary>
		public bool System_RestartServer(ref string message)
		{
			RequireLogin();
			message = "The server stand-in is not restarted from a client";
			return false;
		}

		public string System_UpdateFromArhiveFile(CFileData file, bool skipversion)
		{
			RequireLogin();
			return "The server stand-in is not updated from a client";
		}

		public string System_UpdateFromWebManual()
		{
			RequireLogin();
			return "The server stand-in is not updated from a client";
		}
		#endregion

		#region service tasks
		public List<SvcTask> Admin_SvcTasks_GetAll()
		{
			RequireLogin();
			lock (Server.AdminLock) return new List<SvcTask>(Server.SvcTasks);
		}

		public void Admin_SvcTasks_Save(SvcTask task)
		{
			RequireLogin();
			lock (Server.AdminLock) Replace(Server.SvcTasks, Server.SvcTasks.Find(t => t.Id == task.Id), task);
		}

		public void Admin_SvcTasks_Delete(Guid id)
		{
			RequireLogin();
			lock (Server.AdminLock) Server.SvcTasks.RemoveAll(t => t.Id == id);
		}
		#endregion

		#region settings
		/// <summary>The system settings the client applies to itself (ServiceSettings).</summary>
		public ServiceSettings GetSettings()
		{
			RequireLogin();
			lock (Server.AdminLock) return new ServiceSettings(Server.Settings);
		}

		/// <summary>The system settings: a list holding one table of setting name to value.</summary>
		public IList Admin_SettingsCommonGet()
		{
			RequireLogin();
			lock (Server.AdminLock) return new ArrayList() { new Hashtable(Server.Settings) };
		}

		public IList Admin_SettingsCommonGetDefaults()
		{
			RequireLogin();
			return new ArrayList() { new Hashtable(Server.DefaultSettings) };
		}

		/// <summary>Takes the values of the tables in the list over the kept ones, each in its column's type (a
		/// yes/no the client sends as a bool is kept as the 0/1 its column holds).</summary>
		public void Admin_SettingsCommonSet(IList settings)
		{
			RequireLogin();
			lock (Server.AdminLock)
				foreach (Hashtable ht in settings)
					foreach (DictionaryEntry e in ht)
						Server.Settings[e.Key] = e.Value is bool && Server.Settings[e.Key] is int ? ((bool)e.Value ? 1 : 0) : e.Value;
		}
		#endregion

		/// <summary>A copy of a kept list, so what a client gets is apart from what is kept.</summary>
		private static T Copy<T>(T list) where T : IList, new()
		{
			T res = new T();
			foreach (object o in list) res.Add(o);
			return res;
		}

		/// <summary>Puts item in old's place in the list, or at its end when old is null.</summary>
		private static void Replace<T>(List<T> list, T old, T item) where T : class
		{
			int i = old == null ? -1 : list.IndexOf(old);
			if (i < 0) list.Add(item); else list[i] = item;
		}
	}

	public partial class StandInServer
	{
		public readonly object AdminLock = new object();
		public readonly ExtLineItemCollection ExtLines = new ExtLineItemCollection();
		public readonly IntLineItemCollection IntLines = new IntLineItemCollection();
		public readonly CCallRouteCollection Routes = new CCallRouteCollection();
		public readonly Hashtable Settings = new Hashtable();
		public readonly Hashtable DefaultSettings = new Hashtable();
		public readonly Hashtable HalSettings = new Hashtable();
		public readonly List<CPluginInfo> Plugins = new List<CPluginInfo>();
		public readonly Dictionary<Guid, List<CPluginFile>> PluginFiles = new Dictionary<Guid, List<CPluginFile>>();
		public readonly List<string> PluginDBUpdates = new List<string>();
		public readonly List<CPluginMenuModuleInfo> MenuModules = new List<CPluginMenuModuleInfo>();
		public readonly Dictionary<Guid, ArrayList> MenuNegativeUsers = new Dictionary<Guid, ArrayList>();

		public readonly NumberPlanCollection Numbers = new NumberPlanCollection();

		/// <summary>The loaded groups as departments, each with its users.</summary>
		public CGroupCollection Departments()
		{
			CGroupCollection res = new CGroupCollection();
			lock (m_Lock)
				foreach (CUserGroup g in m_Groups)
				{
					CGroup d = new CGroup() { ID = g.ID, Name = g.Name };
					foreach (UserRecord r in m_Users.Values)
						if (r.User.ParentGroupID == g.ID) d.Users.Add(r.User);
					res.Add(d);
				}
			return res;
		}

		/// <summary>A new department is added to the groups; a known one gets its new name.</summary>
		public void SaveDepartment(CGroup group)
		{
			lock (m_Lock)
			{
				CUserGroup g = m_Groups.Find(x => x.ID == group.ID);
				if (g == null) m_Groups.Add(new CUserGroup() { ID = group.ID, Name = group.Name });
				else g.Name = group.Name;
			}
		}

		public readonly List<MonitoringOneRow> LineStates = new List<MonitoringOneRow>();
		public readonly List<CSVCScriptRunningInfo> SvcScripts = new List<CSVCScriptRunningInfo>();
		/// <summary>The workplaces whose connection an admin closed.</summary>
		public readonly List<Guid> ClosedWorkplaces = new List<Guid>();

		private readonly Dictionary<Session, DateTime> m_SeenSince = new Dictionary<Session, DateTime>();

		public Session[] SessionsNow()
		{
			lock (m_Lock) return m_Sessions.ToArray();
		}

		/// <summary>Since when the monitoring has known the session (the session keeps no start time).</summary>
		public DateTime SeenSince(Session s)
		{
			lock (m_SeenSince)
			{
				DateTime t;
				if (!m_SeenSince.TryGetValue(s, out t)) m_SeenSince[s] = t = DateTime.Now;
				return t;
			}
		}

		public ArrayList RecordRules = new ArrayList();
		public ArrayList EmergencyLines = new ArrayList();
		public readonly Dictionary<string, System.Data.DataTable> SettingTables = new Dictionary<string, System.Data.DataTable>();
		public readonly List<SvcTask> SvcTasks = new List<SvcTask>();
		/// <summary>The maintenance jobs asked for (the stand-in has no database to run them on).</summary>
		public readonly List<string> SystemJobs = new List<string>();

		/// <summary>The stand-in's log folder as a tree for the day: a folder a kind of log, its files of the date; then the clients' items.</summary>
		public LogTreeItem LogTree(DateTime date)
		{
			string root = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
			LogTreeItem top = new LogTreeItem() { Name = "Log", Path = "", Date = date };
			string day = date.ToString("yyyy-MM-dd");
			if (System.IO.Directory.Exists(root)) foreach (string dir in System.IO.Directory.GetDirectories(root))
			{
				LogTreeItem folder = new LogTreeItem() { Name = System.IO.Path.GetFileName(dir), LogDir = System.IO.Path.GetFileName(dir), Path = System.IO.Path.GetFileName(dir), Date = date };
				foreach (string file in System.IO.Directory.GetFiles(dir))
					if (System.IO.Path.GetFileName(file).Contains(day))
						folder.Items.Add(new LogTreeItem() { Name = System.IO.Path.GetFileName(file), IsFile = true, LogDir = folder.LogDir, Path = System.IO.Path.Combine(folder.Path, System.IO.Path.GetFileName(file)), Date = date });
				if (folder.Items.Count > 0) top.Items.Add(folder);
			}
			top.Items.AddRange(ClientLogItems(date));
			return top;
		}

		/// <summary>A zip of the tree's files (those holding the text, when one is given); a client's file is its part from..to.</summary>
		public CFileData LogPack(DateTime date, DateTime from, DateTime to, LogTreeItem tree, string text)
		{
			string root = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
			string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "logpack-" + Guid.NewGuid().ToString("N"));
			string zip = dir + ".zip";
			System.IO.Directory.CreateDirectory(dir);
			try
			{
				CopyToPack(root, dir, tree, text, from, to);
				ZipLib.Zip(zip, dir);
			}
			finally
			{
				System.IO.Directory.Delete(dir, true);
			}
			// The client fetches the archive from Location in parts (the server's temporary file).
			return new CFileData() { Name = "logs_" + date.ToString("yyyyMMdd") + ".zip", Location = zip, Size = new System.IO.FileInfo(zip).Length, LastWrite = DateTime.Now };
		}

		private void CopyToPack(string root, string to, LogTreeItem item, string text, DateTime tstart, DateTime tstop)
		{
			if (item == null) return;
			if (item.IsFile)
			{
				string full = System.IO.Path.Combine(root, item.Path);
				// A client's file is asked of the client (its part of the span); none when it gives none.
				string content = item.IsClient ? ClientLogPart(item, tstart, tstop) : null;
				if (item.IsClient ? content == null : !System.IO.File.Exists(full)) return;
				if (!item.IsClient)
					using (System.IO.FileStream fs = new System.IO.FileStream(full, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
					using (System.IO.StreamReader r = new System.IO.StreamReader(fs)) content = r.ReadToEnd();
				if (!String.IsNullOrEmpty(text) && content.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) < 0) return;
				string target = System.IO.Path.Combine(to, item.Path);
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
				System.IO.File.WriteAllText(target, content);
			}
			// A client's files go under its folder (its Path) of the pack.
			foreach (LogTreeItem child in item.Items) CopyToPack(root, item.IsClient && !item.IsFile ? System.IO.Path.Combine(to, item.Path) : to, child, text, tstart, tstop);
		}

		/// <summary>The administration's records of the data file (see its comments).</summary>
		private void LoadAdmin(string[] f)
		{
			switch (f[0])
			{
				case "extline":
					ExtLines.Add(new CExtLine()
					{
						ID = IdOf("line:" + f[1]), SystemNumStr = f[1], LineType = (ELineType)Enum.Parse(typeof(ELineType), f[2]),
						ServerName = f[3], ParentStream = StreamOf(f[4]), Caption = f[5], LineCode = f[6], Enabled = f[7] == "1",
					});
					break;
				case "intline":
					IntLines.Add(new CIntLine()
					{
						ID = IdOf("line:" + f[1]), SystemNumStr = f[1], LineType = (ELineType)Enum.Parse(typeof(ELineType), f[2]),
						ServerName = f[3], ParentStream = StreamOf(f[4]), Caption = f[5], LineCode = f[6], Enabled = f[7] == "1",
					});
					break;
				case "linestate":
					LineStates.Add(new MonitoringOneRow()
					{
						id = IdOf("line:" + f[1]), linenumber = f[1], linecode = f[2], ctype = (ELineType)Enum.Parse(typeof(ELineType), f[3]),
						StreamName = f[4], state = (ELineStateExt)Enum.Parse(typeof(ELineStateExt), f[5]), callerid = f[6], calledid = f[7],
						talkid = int.Parse(f[8]), activetime = DateTime.Now.ToString("HH:mm:ss"),
					});
					break;
				case "svcscript":
					SvcScripts.Add(new CSVCScriptRunningInfo()
					{
						LogicId = IdOf("svcscript:" + f[1]), ScriptSessionIdx = SvcScripts.Count + 1, ScriptName = f[1], ScriptCurrentComponentName = f[2],
						OwnerType = (ESVCScriptOwner)Enum.Parse(typeof(ESVCScriptOwner), f[3]), OwnerName = f[4], StartTime = DateTime.Now.AddSeconds(-int.Parse(f[5])),
					});
					break;
				case "halsetting":
					HalSettings[f[1]] = f[2];
					break;
				case "setting":
					object v = f[2] == "int" ? int.Parse(f[3]) : f[2] == "bool" ? f[3] == "1"
						: f[2] == "double" ? double.Parse(f[3], System.Globalization.CultureInfo.InvariantCulture)
						: f[2] == "datetime" ? DateTime.Today.Add(TimeSpan.Parse(f[3]))
						: f[2] == "list" ? new ArrayList(f[3].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
						: f[2] == "holidays" ? new CHolidaysObject() : f[3];
					DefaultSettings[f[1]] = v;
					Settings[f[1]] = v;
					break;
			}
		}

		private static CLineStream StreamOf(string name)
		{
			return new CLineStream() { Id = name.Length == 0 ? Guid.Empty : IdOf("stream:" + name), Name = name };
		}
	}
}
