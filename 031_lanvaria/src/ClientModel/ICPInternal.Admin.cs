using System;
using System.Collections;
using System.Collections.Generic;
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
