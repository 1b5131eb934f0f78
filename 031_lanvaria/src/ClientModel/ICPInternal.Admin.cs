using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace.SVC;

namespace lanvaria.Service
{
	/// <summary>
	/// The server calls of the administration screens (013): settings, lines and routes, numbers,
	/// plugins, monitoring, hardware.
	/// </summary>
	public partial interface ICPInternal
	{
		#region lines and routes
		ExtLineItemCollection Admin_LinesExt_GetAll();
		IntLineItemCollection Admin_LinesInt_GetAll();
		void Admin_LineExt_Set(CExtLine line);
		void Admin_LineInt_Set(CIntLine line);
		LineStreamCollection Admin_LineStream_GetAll_woLines();
		LineStreamCollection Admin_LineStream_GetAll_withLines();
		CCallRouteCollection Admin_CallRoutes_GetAll();
		void Admin_CallRoutes_Save(CCallRoute route);
		void Admin_CallRoutes_Delete(Guid id);
		bool Admin_ReloadServerFromDB(ESrvReloadDirection direction, ref string report);
		#endregion

		#region numbers
		void Admin_Numbers_GetAll(ref NumberPlanCollection numbers);
		void Admin_Numbers_Save(CNumberPlan number);
		void Admin_Numbers_Delete(Guid id);
		#endregion

		#region users and departments (as the numbers and recording rules pick them)
		GuidStringItemCollection Admin_UserGroup_GetUsersDBInGS();
		GuidStringItemCollection Admin_UserGroup_GetGroupsDBInGS();
		GuidStringItemCollection Info_GetAllUsersGS_DB();
		void Admin_UserGroup_GetAllFromDB(ref CUserDBSearchParam search);
		void Admin_UserGroup_Group_Save(CGroup group);
		#endregion

		#region monitoring
		void Monitoring_GetLineStatus(EMonitoringType type, ref ArrayList rows);
		void Monitoring_InitLine(Guid id);
		void Monitoring_ReregisterLine(Guid id);
		ArrayList Monitoring_Connections_GetAll();
		void Monitoring_Connection_Close(Guid idworkplace);
		void Monitoring_Connections_Close(ArrayList idworkplaces);
		void Monitoring_Connection_Restart(Guid idworkplace);
		void Monitoring_Connections_Restart(ArrayList idworkplaces);
		List<CSVCScriptRunningInfo> SvcScript_Monitoring_GetAll();
		void SvcScript_Monitoring_Abort(Guid logicid);
		string Monitoring_Ixtanix_GetHardwareWebQuota();
		#endregion

		#region hardware
		Hashtable Admin_HAL_GetSettings();
		void Admin_HAL_SetSettings(Hashtable settings);
		#endregion

		#region plugins
		ArrayList Admin_Plugins_GetAll();
		ArrayList Admin_Plugins_GetFilesForId(Guid idplugin, string pluginfilename);
		void Admin_Plugin_Save(CPluginInfo plugin, ArrayList files, ArrayList extrafiles);
		void Admin_Plugin_Save(CPluginInfo plugin, ArrayList extrafiles);
		void Admin_Plugin_Delete(Guid idplugin);
		void Admin_Plugin_Apply();
		void Admin_Plugins_DBUpdate(ArrayList sqltexts);
		ArrayList Admin_PluginMenuModules_GetAll();
		ArrayList Admin_PluginMenuModules_GetNegativeUsers(Guid idmenu);
		void Admin_PluginMenuModules_Save(CPluginMenuModuleInfo menu, ArrayList negativeusers);
		void Admin_PluginMenuModules_SaveSimple(CPluginMenuModuleInfo menu);
		void Admin_PluginMenuModules_Delete(Guid idmenu);
		string System_GetVersionBuild();
		#endregion

		#region service tasks
		List<SvcTask> Admin_SvcTasks_GetAll();
		void Admin_SvcTasks_Save(SvcTask task);
		void Admin_SvcTasks_Delete(Guid id);
		#endregion

		#region system settings' pages
		ArrayList Admin_RecordRules_Get();
		void Admin_RecordRules_Set(ArrayList rules);
		bool Admin_Settings_CheckUseRosFirm();
		ArrayList Admin_Settings_GetEmergencyLines();
		void Admin_Settings_SetEmergencyLines(ArrayList lines);
		DataTable Admin_Settings_GetDBTableData(string table);
		void Admin_Settings_SetDBTableData(string table, DataTable data);
		object Bpium_GetStatus();
		void Bpium_ClearCookies();
		void Bpium_RefreshCache();
		object GetScriptDynamicList(string name, EScriptType type, Guid idscript, string param);
		LogTreeItem Log_GetTree(DateTime date);
		CFileData Log_GetPack(DateTime date, DateTime from, DateTime to, LogTreeItem tree, string text);
		void System_BackupDB_All();
		void System_BackupScripts();
		void System_CheckFW(int major, int minor, ref bool installed, ref bool full);
		void System_CloseClients();
		int System_GetVersionBuildDate();
		string System_GetVersionDbServer();
		int System_GetVersionInternal();
		string System_GetVersionProduct();
		string System_GetVersionText();
		bool System_InstallFW(int major, int minor);
		void System_OptimizeDb_Optimize();
		void System_OptimizeDb_Remove();
		void System_OptimizeDb_ClearTasks();
		void System_OptimizeDb_SeedResources();
		void System_OptimizeDb_SeedStatistics();
		bool System_OptimizeDb_GetResult(ref string result);
		bool System_RegisterFrameworkInstaller(int major, int minor, string path);
		bool System_RestartServer(ref string message);
		string System_UpdateFromArhiveFile(CFileData file, bool skipversion);
		string System_UpdateFromWebManual();
		#endregion

		#region settings
		ServiceSettings GetSettings();
		IList Admin_SettingsCommonGet();
		IList Admin_SettingsCommonGetDefaults();
		void Admin_SettingsCommonSet(IList settings);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region lines and routes
		public ExtLineItemCollection Admin_LinesExt_GetAll()
		{
			return (ExtLineItemCollection)Exec("Admin_LinesExt_GetAll", new object[] { });
		}

		public IntLineItemCollection Admin_LinesInt_GetAll()
		{
			return (IntLineItemCollection)Exec("Admin_LinesInt_GetAll", new object[] { });
		}

		public void Admin_LineExt_Set(CExtLine line)
		{
			Exec("Admin_LineExt_Set", new object[] { line });
		}

		public void Admin_LineInt_Set(CIntLine line)
		{
			Exec("Admin_LineInt_Set", new object[] { line });
		}

		public LineStreamCollection Admin_LineStream_GetAll_woLines()
		{
			return (LineStreamCollection)Exec("Admin_LineStream_GetAll_woLines", new object[] { });
		}

		public LineStreamCollection Admin_LineStream_GetAll_withLines()
		{
			return (LineStreamCollection)Exec("Admin_LineStream_GetAll_withLines", new object[] { });
		}

		public CCallRouteCollection Admin_CallRoutes_GetAll()
		{
			return (CCallRouteCollection)Exec("Admin_CallRoutes_GetAll", new object[] { });
		}

		public void Admin_CallRoutes_Save(CCallRoute route)
		{
			Exec("Admin_CallRoutes_Save", new object[] { route });
		}

		public void Admin_CallRoutes_Delete(Guid id)
		{
			Exec("Admin_CallRoutes_Delete", new object[] { id });
		}

		public bool Admin_ReloadServerFromDB(ESrvReloadDirection direction, ref string report)
		{
			object[] args = new object[] { direction, report };
			bool res = (bool)Exec("Admin_ReloadServerFromDB", args);
			report = (string)args[1];
			return res;
		}
		#endregion

		#region numbers
		public void Admin_Numbers_GetAll(ref NumberPlanCollection numbers)
		{
			object[] args = new object[] { numbers };
			Exec("Admin_Numbers_GetAll", args);
			numbers = (NumberPlanCollection)args[0];
		}

		public void Admin_Numbers_Save(CNumberPlan number)
		{
			Exec("Admin_Numbers_Save", new object[] { number });
		}

		public void Admin_Numbers_Delete(Guid id)
		{
			Exec("Admin_Numbers_Delete", new object[] { id });
		}

		#endregion

		#region users and departments (as the numbers and recording rules pick them)
		public GuidStringItemCollection Admin_UserGroup_GetUsersDBInGS()
		{
			return (GuidStringItemCollection)Exec("Admin_UserGroup_GetUsersDBInGS", new object[] { });
		}

		public GuidStringItemCollection Admin_UserGroup_GetGroupsDBInGS()
		{
			return (GuidStringItemCollection)Exec("Admin_UserGroup_GetGroupsDBInGS", new object[] { });
		}

		public GuidStringItemCollection Info_GetAllUsersGS_DB()
		{
			return (GuidStringItemCollection)Exec("Info_GetAllUsersGS_DB", new object[] { });
		}

		public void Admin_UserGroup_GetAllFromDB(ref CUserDBSearchParam search)
		{
			object[] args = new object[] { search };
			Exec("Admin_UserGroup_GetAllFromDB", args);
			search = (CUserDBSearchParam)args[0];
		}

		public void Admin_UserGroup_Group_Save(CGroup group)
		{
			Exec("Admin_UserGroup_Group_Save", new object[] { group });
		}
		#endregion

		#region monitoring
		public void Monitoring_GetLineStatus(EMonitoringType type, ref ArrayList rows)
		{
			object[] args = new object[] { type, rows };
			Exec("Monitoring_GetLineStatus", args);
			rows = (ArrayList)args[1];
		}

		public void Monitoring_InitLine(Guid id)
		{
			Exec("Monitoring_InitLine", new object[] { id });
		}

		public void Monitoring_ReregisterLine(Guid id)
		{
			Exec("Monitoring_ReregisterLine", new object[] { id });
		}


		public ArrayList Monitoring_Connections_GetAll()
		{
			return (ArrayList)Exec("Monitoring_Connections_GetAll", new object[] { });
		}

		public void Monitoring_Connection_Close(Guid idworkplace)
		{
			Exec("Monitoring_Connection_Close", new object[] { idworkplace });
		}

		public void Monitoring_Connections_Close(ArrayList idworkplaces)
		{
			Exec("Monitoring_Connections_Close", new object[] { idworkplaces });
		}

		public void Monitoring_Connection_Restart(Guid idworkplace)
		{
			Exec("Monitoring_Connection_Restart", new object[] { idworkplace });
		}

		public void Monitoring_Connections_Restart(ArrayList idworkplaces)
		{
			Exec("Monitoring_Connections_Restart", new object[] { idworkplaces });
		}

		public List<CSVCScriptRunningInfo> SvcScript_Monitoring_GetAll()
		{
			return (List<CSVCScriptRunningInfo>)Exec("SvcScript_Monitoring_GetAll", new object[] { });
		}

		public void SvcScript_Monitoring_Abort(Guid logicid)
		{
			Exec("SvcScript_Monitoring_Abort", new object[] { logicid });
		}

		public string Monitoring_Ixtanix_GetHardwareWebQuota()
		{
			return (string)Exec("Monitoring_Ixtanix_GetHardwareWebQuota", new object[] { });
		}
		#endregion

		#region hardware
		public Hashtable Admin_HAL_GetSettings()
		{
			return (Hashtable)Exec("Admin_HAL_GetSettings", new object[] { });
		}

		public void Admin_HAL_SetSettings(Hashtable settings)
		{
			Exec("Admin_HAL_SetSettings", new object[] { settings });
		}
		#endregion

		#region plugins
		public ArrayList Admin_Plugins_GetAll()
		{
			return (ArrayList)Exec("Admin_Plugins_GetAll", new object[] { });
		}

		public ArrayList Admin_Plugins_GetFilesForId(Guid idplugin, string pluginfilename)
		{
			return (ArrayList)Exec("Admin_Plugins_GetFilesForId", new object[] { idplugin, pluginfilename });
		}

		public void Admin_Plugin_Save(CPluginInfo plugin, ArrayList files, ArrayList extrafiles)
		{
			Exec("Admin_Plugin_Save", new object[] { plugin, files, extrafiles });
		}

		public void Admin_Plugin_Save(CPluginInfo plugin, ArrayList extrafiles)
		{
			Exec("Admin_Plugin_Save", new object[] { plugin, extrafiles });
		}

		public void Admin_Plugin_Delete(Guid idplugin)
		{
			Exec("Admin_Plugin_Delete", new object[] { idplugin });
		}

		public void Admin_Plugin_Apply()
		{
			Exec("Admin_Plugin_Apply", new object[] { });
		}

		public void Admin_Plugins_DBUpdate(ArrayList sqltexts)
		{
			Exec("Admin_Plugins_DBUpdate", new object[] { sqltexts });
		}

		public ArrayList Admin_PluginMenuModules_GetAll()
		{
			return (ArrayList)Exec("Admin_PluginMenuModules_GetAll", new object[] { });
		}

		public ArrayList Admin_PluginMenuModules_GetNegativeUsers(Guid idmenu)
		{
			return (ArrayList)Exec("Admin_PluginMenuModules_GetNegativeUsers", new object[] { idmenu });
		}

		public void Admin_PluginMenuModules_Save(CPluginMenuModuleInfo menu, ArrayList negativeusers)
		{
			Exec("Admin_PluginMenuModules_Save", new object[] { menu, negativeusers });
		}

		public void Admin_PluginMenuModules_SaveSimple(CPluginMenuModuleInfo menu)
		{
			Exec("Admin_PluginMenuModules_SaveSimple", new object[] { menu });
		}

		public void Admin_PluginMenuModules_Delete(Guid idmenu)
		{
			Exec("Admin_PluginMenuModules_Delete", new object[] { idmenu });
		}

		public string System_GetVersionBuild()
		{
			return (string)Exec("System_GetVersionBuild", new object[] { });
		}
		#endregion

		#region service tasks
		public List<SvcTask> Admin_SvcTasks_GetAll()
		{
			return (List<SvcTask>)Exec("Admin_SvcTasks_GetAll", new object[] { });
		}

		public void Admin_SvcTasks_Save(SvcTask task)
		{
			Exec("Admin_SvcTasks_Save", new object[] { task });
		}

		public void Admin_SvcTasks_Delete(Guid id)
		{
			Exec("Admin_SvcTasks_Delete", new object[] { id });
		}
		#endregion

		#region system settings' pages
		public ArrayList Admin_RecordRules_Get()
		{
			return (ArrayList)Exec("Admin_RecordRules_Get", new object[] {  });
		}

		public void Admin_RecordRules_Set(ArrayList rules)
		{
			Exec("Admin_RecordRules_Set", new object[] { rules });
		}

		public bool Admin_Settings_CheckUseRosFirm()
		{
			return (bool)Exec("Admin_Settings_CheckUseRosFirm", new object[] {  });
		}

		public ArrayList Admin_Settings_GetEmergencyLines()
		{
			return (ArrayList)Exec("Admin_Settings_GetEmergencyLines", new object[] {  });
		}

		public void Admin_Settings_SetEmergencyLines(ArrayList lines)
		{
			Exec("Admin_Settings_SetEmergencyLines", new object[] { lines });
		}

		public DataTable Admin_Settings_GetDBTableData(string table)
		{
			return (DataTable)Exec("Admin_Settings_GetDBTableData", new object[] { table });
		}

		public void Admin_Settings_SetDBTableData(string table, DataTable data)
		{
			Exec("Admin_Settings_SetDBTableData", new object[] { table, data });
		}

		public object Bpium_GetStatus()
		{
			return Exec("Bpium_GetStatus", new object[] {  });
		}

		public void Bpium_ClearCookies()
		{
			Exec("Bpium_ClearCookies", new object[] {  });
		}

		public void Bpium_RefreshCache()
		{
			Exec("Bpium_RefreshCache", new object[] {  });
		}

		public object GetScriptDynamicList(string name, EScriptType type, Guid idscript, string param)
		{
			return Exec("GetScriptDynamicList", new object[] { name, type, idscript, param });
		}

		public LogTreeItem Log_GetTree(DateTime date)
		{
			return (LogTreeItem)Exec("Log_GetTree", new object[] { date });
		}

		public CFileData Log_GetPack(DateTime date, DateTime from, DateTime to, LogTreeItem tree, string text)
		{
			return (CFileData)Exec("Log_GetPack", new object[] { date, from, to, tree, text });
		}

		public void System_BackupDB_All()
		{
			Exec("System_BackupDB_All", new object[] {  });
		}

		public void System_BackupScripts()
		{
			Exec("System_BackupScripts", new object[] {  });
		}

		public void System_CheckFW(int major, int minor, ref bool installed, ref bool full)
		{
			object[] args = new object[] { major, minor, installed, full };
			Exec("System_CheckFW", args);
			installed = (bool)args[2];
			full = (bool)args[3];
		}

		public void System_CloseClients()
		{
			Exec("System_CloseClients", new object[] {  });
		}

		public int System_GetVersionBuildDate()
		{
			return (int)Exec("System_GetVersionBuildDate", new object[] {  });
		}

		public string System_GetVersionDbServer()
		{
			return (string)Exec("System_GetVersionDbServer", new object[] {  });
		}

		public int System_GetVersionInternal()
		{
			return (int)Exec("System_GetVersionInternal", new object[] {  });
		}

		public string System_GetVersionProduct()
		{
			return (string)Exec("System_GetVersionProduct", new object[] {  });
		}

		public string System_GetVersionText()
		{
			return (string)Exec("System_GetVersionText", new object[] {  });
		}

		public bool System_InstallFW(int major, int minor)
		{
			return (bool)Exec("System_InstallFW", new object[] { major, minor });
		}

		public void System_OptimizeDb_Optimize()
		{
			Exec("System_OptimizeDb_Optimize", new object[] {  });
		}

		public void System_OptimizeDb_Remove()
		{
			Exec("System_OptimizeDb_Remove", new object[] {  });
		}

		public void System_OptimizeDb_ClearTasks()
		{
			Exec("System_OptimizeDb_ClearTasks", new object[] {  });
		}

		public void System_OptimizeDb_SeedResources()
		{
			Exec("System_OptimizeDb_SeedResources", new object[] {  });
		}

		public void System_OptimizeDb_SeedStatistics()
		{
			Exec("System_OptimizeDb_SeedStatistics", new object[] {  });
		}

		public bool System_OptimizeDb_GetResult(ref string result)
		{
			object[] args = new object[] { result };
			bool res = (bool)Exec("System_OptimizeDb_GetResult", args);
			result = (string)args[0];
			return res;
		}

		public bool System_RegisterFrameworkInstaller(int major, int minor, string path)
		{
			return (bool)Exec("System_RegisterFrameworkInstaller", new object[] { major, minor, path });
		}

		public bool System_RestartServer(ref string message)
		{
			object[] args = new object[] { message };
			bool res = (bool)Exec("System_RestartServer", args);
			message = (string)args[0];
			return res;
		}

		public string System_UpdateFromArhiveFile(CFileData file, bool skipversion)
		{
			return (string)Exec("System_UpdateFromArhiveFile", new object[] { file, skipversion });
		}

		public string System_UpdateFromWebManual()
		{
			return (string)Exec("System_UpdateFromWebManual", new object[] {  });
		}
		#endregion

		#region settings
		public ServiceSettings GetSettings()
		{
			return (ServiceSettings)Exec("GetSettings", new object[] { });
		}

		public IList Admin_SettingsCommonGet()
		{
			return (IList)Exec("Admin_SettingsCommonGet", new object[] { });
		}

		public IList Admin_SettingsCommonGetDefaults()
		{
			return (IList)Exec("Admin_SettingsCommonGetDefaults", new object[] { });
		}

		public void Admin_SettingsCommonSet(IList settings)
		{
			Exec("Admin_SettingsCommonSet", new object[] { settings });
		}
		#endregion
	}
}
