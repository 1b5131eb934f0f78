using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Service.TaskManagerSpace.Text;

namespace lanvaria.Service
{
	/// <summary>The server calls of the call-centre screens: operators, the operator's workplace,
	/// projects, abonent lists, tasks and resources (018).</summary>
	public partial interface ICPInternal
	{
		#region operators
		void CC_Users_SaveOperator(CCallCenterOperator oper);
		EUserState CallCenter_GetUserState(Guid iduser);
		ArrayList CallCenter_GetUserStatesInInterval(Guid iduser, DateTime from, DateTime to, object state);
		bool CallCenter_Operator_CheckIsConnected(Guid iduser);
		object[] CallCenter_Operator_GetConnectedParams(Guid iduser);
		void CallCenter_Operator_Info_GetIndexes(Guid iduser, ref ArrayList indexes);
		void CallCenter_Operator_Info_GetIndexesCustom(Guid iduser, ref ArrayList indexes);
		void CallCenter_Operator_Info_GetTasks(Guid iduser, ref ArrayList tasks);
		object[] CallCenter_Operator_Info_GetQueue(Guid iduser);
		object[] CallCenter_Operator_Info_GetTalk(Guid iduser);
		string Info_GetUserPBXNumbersInString(Guid iduser);
		bool CallCenter_UserState_TakeOffFromCC(Guid iduser);
		bool CallCenter_UserState_PutOnCCManualMode(Guid iduser);
		bool CallCenter_UserState_TakeOffCCManualMode(Guid iduser);
		bool Conf_AttachToGhost(Guid iduser, out string error, out int code);
		bool Conf_AttachToGhost(Guid iduser, ref int code);
		#endregion
		#region workplace
		void CallCenter_CallSupervisor();
		void CallCenter_Workplace_Info_GetIndexes(ref ArrayList indexes);
		void CallCenter_Workplace_Info_GetIndexesCustom(ref ArrayList indexes);
		void CallCenter_Workplace_Info_GetTasks(ref ArrayList tasks);
		object[] CallCenter_Workplace_Info_GetQueue();
		object[] CallCenter_Workplace_Info_GetTalk();
		bool CallCenter_AttachCurrentCallToTask(Guid idtask, ref int start, ref string message);
		#endregion
		#region projects
		List<TaskProject> CallCenter_Project_GetAllViewed();
		Hashtable CallCenter_Project_GetMyPrivileges();
		void CallCenter_Project_Save(TaskProject project);
		bool CallCenter_Project_Delete(Guid idproject, out string message);
		DataTable CallCenter_Project_GetProjectUserResults(Guid idproject);
		void CallCenter_Project_SaveProjectUserResults(Guid idproject, DataTable results);
		CFileData CallCenter_Project_GetScriptsArchive(Guid idproject, int compresstype);
		void CallCenter_Project_SetScriptsArchive(Guid idproject, CFileData archive, int compresstype);
		ArrayList CallCenter_Scripts_GetInfo(Guid idproject);
		#endregion
		#region lists
		ArrayList CallCenter_List_GetAll(Guid idproject);
		void CallCenter_List_Save(CTaskListInfo list, Guid idproject, DataTable data);
		void CallCenter_List_Save(CTaskListInfo list, Guid idproject);
		bool CallCenter_List_CheckTableNameForUnique(string table);
		void CallCenter_List_GetQuery(CTaskListInfo list, ref DataTable data, ref Exception error);
		int CallCenter_List_PreValidateQuery_Count(CTaskListInfo list, ref Exception error, bool removeold);
		void CallCenter_List_ValidateQuery(CTaskListInfo list, ref DataTable data, ref Exception error, bool removeold);
		#endregion
		#region tasks
		TaskItemCollection CallTask_GetViewed();
		TaskItemCollection CallTask_GetAllInProject(Guid idproject);
		TextTaskItemCollection TextTask_GetAllInProject(Guid idproject);
		void CCTask_Create(CommonTask task);
		void CCTask_Save(CommonTask task);
		void CCTask_FinishMonopoly(Guid idtask);
		GuidStringItemCollection GetAllExtLines();
		GuidStringItemCollection GetAllExtLinesEnabledForTask();
		#endregion
		#region resources
		ArrayList CallCenter_Resource_GetInfo(int intervalminutes, bool force);
		Hashtable CallCenter_Resource_GetTaskOperatorCrossInfo(int intervalminutes);
		Hashtable CallCenter_Resource_GetTaskLineCrossInfo(int intervalminutes);
		void CallCenter_Resource_AddOperatorToTask(Guid idtask, Guid iduser);
		void CallCenter_Resource_RemoveOperatorFromTask(Guid idtask, Guid iduser);
		void CallCenter_Resource_AddLineToTask(Guid idtask, Guid idline);
		void CallCenter_Resource_RemoveLineFromTask(Guid idtask, Guid idline);
		void CallCenter_Resource_SetIncomingCallCountToTask(Guid idtask, int count);
		Hashtable User_GetControlledInCC();
		ArrayList Card_Client_GetTaskUserStates();
		Hashtable CallCenter_Resource_GetTaskOperAbonCrossPercent(Guid idtask, ArrayList states, bool isdistributed, ref int totalcount);
		void CallCenter_Resource_MoveTaskOperAbon(Guid idtask, Guid fromstate, Guid tostate, object[] operinfo, ArrayList stateinfo, int count);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region operators
		public void CC_Users_SaveOperator(CCallCenterOperator oper)
		{
			Exec("CC_Users_SaveOperator", new object[] { oper });
		}

		public EUserState CallCenter_GetUserState(Guid iduser)
		{
			return (EUserState)Exec("CallCenter_GetUserState", new object[] { iduser });
		}

		public ArrayList CallCenter_GetUserStatesInInterval(Guid iduser, DateTime from, DateTime to, object state)
		{
			return (ArrayList)Exec("CallCenter_GetUserStatesInInterval", new object[] { iduser, from, to, state });
		}

		public bool CallCenter_Operator_CheckIsConnected(Guid iduser)
		{
			return (bool)Exec("CallCenter_Operator_CheckIsConnected", new object[] { iduser });
		}

		public object[] CallCenter_Operator_GetConnectedParams(Guid iduser)
		{
			return (object[])Exec("CallCenter_Operator_GetConnectedParams", new object[] { iduser });
		}

		public void CallCenter_Operator_Info_GetIndexes(Guid iduser, ref ArrayList indexes)
		{
			object[] args = new object[] { iduser, indexes };
			Exec("CallCenter_Operator_Info_GetIndexes", args);
			indexes = (ArrayList)args[1];
		}

		public void CallCenter_Operator_Info_GetIndexesCustom(Guid iduser, ref ArrayList indexes)
		{
			object[] args = new object[] { iduser, indexes };
			Exec("CallCenter_Operator_Info_GetIndexesCustom", args);
			indexes = (ArrayList)args[1];
		}

		public void CallCenter_Operator_Info_GetTasks(Guid iduser, ref ArrayList tasks)
		{
			object[] args = new object[] { iduser, tasks };
			Exec("CallCenter_Operator_Info_GetTasks", args);
			tasks = (ArrayList)args[1];
		}

		public object[] CallCenter_Operator_Info_GetQueue(Guid iduser)
		{
			return (object[])Exec("CallCenter_Operator_Info_GetQueue", new object[] { iduser });
		}

		public object[] CallCenter_Operator_Info_GetTalk(Guid iduser)
		{
			return (object[])Exec("CallCenter_Operator_Info_GetTalk", new object[] { iduser });
		}

		public string Info_GetUserPBXNumbersInString(Guid iduser)
		{
			return (string)Exec("Info_GetUserPBXNumbersInString", new object[] { iduser });
		}

		public bool CallCenter_UserState_TakeOffFromCC(Guid iduser)
		{
			return (bool)Exec("CallCenter_UserState_TakeOffFromCC", new object[] { iduser });
		}

		public bool CallCenter_UserState_PutOnCCManualMode(Guid iduser)
		{
			return (bool)Exec("CallCenter_UserState_PutOnCCManualMode", new object[] { iduser });
		}

		public bool CallCenter_UserState_TakeOffCCManualMode(Guid iduser)
		{
			return (bool)Exec("CallCenter_UserState_TakeOffCCManualMode", new object[] { iduser });
		}

		public bool Conf_AttachToGhost(Guid iduser, out string error, out int code)
		{
			object[] args = new object[] { iduser, null, null };
			bool res = (bool)Exec("Conf_AttachToGhost", args);
			error = (string)args[1];
			code = (int)args[2];
			return res;
		}

		public bool Conf_AttachToGhost(Guid iduser, ref int code)
		{
			object[] args = new object[] { iduser, code };
			bool res = (bool)Exec("Conf_AttachToGhost", args);
			code = (int)args[1];
			return res;
		}
		#endregion
		#region workplace
		public void CallCenter_CallSupervisor()
		{
			Exec("CallCenter_CallSupervisor", new object[0]);
		}

		public void CallCenter_Workplace_Info_GetIndexes(ref ArrayList indexes)
		{
			object[] args = new object[] { indexes };
			Exec("CallCenter_Workplace_Info_GetIndexes", args);
			indexes = (ArrayList)args[0];
		}

		public void CallCenter_Workplace_Info_GetIndexesCustom(ref ArrayList indexes)
		{
			object[] args = new object[] { indexes };
			Exec("CallCenter_Workplace_Info_GetIndexesCustom", args);
			indexes = (ArrayList)args[0];
		}

		public void CallCenter_Workplace_Info_GetTasks(ref ArrayList tasks)
		{
			object[] args = new object[] { tasks };
			Exec("CallCenter_Workplace_Info_GetTasks", args);
			tasks = (ArrayList)args[0];
		}

		public object[] CallCenter_Workplace_Info_GetQueue()
		{
			return (object[])Exec("CallCenter_Workplace_Info_GetQueue", new object[0]);
		}

		public object[] CallCenter_Workplace_Info_GetTalk()
		{
			return (object[])Exec("CallCenter_Workplace_Info_GetTalk", new object[0]);
		}

		public bool CallCenter_AttachCurrentCallToTask(Guid idtask, ref int start, ref string message)
		{
			object[] args = new object[] { idtask, start, message };
			bool res = (bool)Exec("CallCenter_AttachCurrentCallToTask", args);
			start = (int)args[1];
			message = (string)args[2];
			return res;
		}
		#endregion
		#region projects
		public List<TaskProject> CallCenter_Project_GetAllViewed()
		{
			return (List<TaskProject>)Exec("CallCenter_Project_GetAllViewed", new object[0]);
		}

		public Hashtable CallCenter_Project_GetMyPrivileges()
		{
			return (Hashtable)Exec("CallCenter_Project_GetMyPrivileges", new object[0]);
		}

		public void CallCenter_Project_Save(TaskProject project)
		{
			Exec("CallCenter_Project_Save", new object[] { project });
		}

		public bool CallCenter_Project_Delete(Guid idproject, out string message)
		{
			object[] args = new object[] { idproject, null };
			bool res = (bool)Exec("CallCenter_Project_Delete", args);
			message = (string)args[1];
			return res;
		}

		public DataTable CallCenter_Project_GetProjectUserResults(Guid idproject)
		{
			return (DataTable)Exec("CallCenter_Project_GetProjectUserResults", new object[] { idproject });
		}

		public void CallCenter_Project_SaveProjectUserResults(Guid idproject, DataTable results)
		{
			Exec("CallCenter_Project_SaveProjectUserResults", new object[] { idproject, results });
		}

		public CFileData CallCenter_Project_GetScriptsArchive(Guid idproject, int compresstype)
		{
			return (CFileData)Exec("CallCenter_Project_GetScriptsArchive", new object[] { idproject, compresstype });
		}

		public void CallCenter_Project_SetScriptsArchive(Guid idproject, CFileData archive, int compresstype)
		{
			Exec("CallCenter_Project_SetScriptsArchive", new object[] { idproject, archive, compresstype });
		}

		public ArrayList CallCenter_Scripts_GetInfo(Guid idproject)
		{
			return (ArrayList)Exec("CallCenter_Scripts_GetInfo", new object[] { idproject });
		}
		#endregion
		#region lists
		public ArrayList CallCenter_List_GetAll(Guid idproject)
		{
			return (ArrayList)Exec("CallCenter_List_GetAll", new object[] { idproject });
		}

		public void CallCenter_List_Save(CTaskListInfo list, Guid idproject, DataTable data)
		{
			Exec("CallCenter_List_Save", new object[] { list, idproject, data });
		}

		public void CallCenter_List_Save(CTaskListInfo list, Guid idproject)
		{
			Exec("CallCenter_List_Save", new object[] { list, idproject });
		}

		public bool CallCenter_List_CheckTableNameForUnique(string table)
		{
			return (bool)Exec("CallCenter_List_CheckTableNameForUnique", new object[] { table });
		}

		public void CallCenter_List_GetQuery(CTaskListInfo list, ref DataTable data, ref Exception error)
		{
			object[] args = new object[] { list, data, error };
			Exec("CallCenter_List_GetQuery", args);
			data = (DataTable)args[1];
			error = (Exception)args[2];
		}

		public int CallCenter_List_PreValidateQuery_Count(CTaskListInfo list, ref Exception error, bool removeold)
		{
			object[] args = new object[] { list, error, removeold };
			int res = (int)Exec("CallCenter_List_PreValidateQuery_Count", args);
			error = (Exception)args[1];
			return res;
		}

		public void CallCenter_List_ValidateQuery(CTaskListInfo list, ref DataTable data, ref Exception error, bool removeold)
		{
			object[] args = new object[] { list, data, error, removeold };
			Exec("CallCenter_List_ValidateQuery", args);
			data = (DataTable)args[1];
			error = (Exception)args[2];
		}
		#endregion
		#region tasks
		public TaskItemCollection CallTask_GetViewed()
		{
			return (TaskItemCollection)Exec("CallTask_GetViewed", new object[0]);
		}

		public TaskItemCollection CallTask_GetAllInProject(Guid idproject)
		{
			return (TaskItemCollection)Exec("CallTask_GetAllInProject", new object[] { idproject });
		}

		public TextTaskItemCollection TextTask_GetAllInProject(Guid idproject)
		{
			return (TextTaskItemCollection)Exec("TextTask_GetAllInProject", new object[] { idproject });
		}

		public void CCTask_Create(CommonTask task)
		{
			Exec("CCTask_Create", new object[] { task });
		}

		public void CCTask_Save(CommonTask task)
		{
			Exec("CCTask_Save", new object[] { task });
		}

		public void CCTask_FinishMonopoly(Guid idtask)
		{
			Exec("CCTask_FinishMonopoly", new object[] { idtask });
		}

		public GuidStringItemCollection GetAllExtLines()
		{
			return (GuidStringItemCollection)Exec("GetAllExtLines", new object[0]);
		}

		public GuidStringItemCollection GetAllExtLinesEnabledForTask()
		{
			return (GuidStringItemCollection)Exec("GetAllExtLinesEnabledForTask", new object[0]);
		}
		#endregion
		#region resources
		public ArrayList CallCenter_Resource_GetInfo(int intervalminutes, bool force)
		{
			return (ArrayList)Exec("CallCenter_Resource_GetInfo", new object[] { intervalminutes, force });
		}

		public Hashtable CallCenter_Resource_GetTaskOperatorCrossInfo(int intervalminutes)
		{
			return (Hashtable)Exec("CallCenter_Resource_GetTaskOperatorCrossInfo", new object[] { intervalminutes });
		}

		public Hashtable CallCenter_Resource_GetTaskLineCrossInfo(int intervalminutes)
		{
			return (Hashtable)Exec("CallCenter_Resource_GetTaskLineCrossInfo", new object[] { intervalminutes });
		}

		public void CallCenter_Resource_AddOperatorToTask(Guid idtask, Guid iduser)
		{
			Exec("CallCenter_Resource_AddOperatorToTask", new object[] { idtask, iduser });
		}

		public void CallCenter_Resource_RemoveOperatorFromTask(Guid idtask, Guid iduser)
		{
			Exec("CallCenter_Resource_RemoveOperatorFromTask", new object[] { idtask, iduser });
		}

		public void CallCenter_Resource_AddLineToTask(Guid idtask, Guid idline)
		{
			Exec("CallCenter_Resource_AddLineToTask", new object[] { idtask, idline });
		}

		public void CallCenter_Resource_RemoveLineFromTask(Guid idtask, Guid idline)
		{
			Exec("CallCenter_Resource_RemoveLineFromTask", new object[] { idtask, idline });
		}

		public void CallCenter_Resource_SetIncomingCallCountToTask(Guid idtask, int count)
		{
			Exec("CallCenter_Resource_SetIncomingCallCountToTask", new object[] { idtask, count });
		}

		public Hashtable User_GetControlledInCC()
		{
			return (Hashtable)Exec("User_GetControlledInCC", new object[0]);
		}

		public ArrayList Card_Client_GetTaskUserStates()
		{
			return (ArrayList)Exec("Card_Client_GetTaskUserStates", new object[0]);
		}

		public Hashtable CallCenter_Resource_GetTaskOperAbonCrossPercent(Guid idtask, ArrayList states, bool isdistributed, ref int totalcount)
		{
			object[] args = new object[] { idtask, states, isdistributed, totalcount };
			Hashtable res = (Hashtable)Exec("CallCenter_Resource_GetTaskOperAbonCrossPercent", args);
			totalcount = (int)args[3];
			return res;
		}

		public void CallCenter_Resource_MoveTaskOperAbon(Guid idtask, Guid fromstate, Guid tostate, object[] operinfo, ArrayList stateinfo, int count)
		{
			Exec("CallCenter_Resource_MoveTaskOperAbon", new object[] { idtask, fromstate, tostate, operinfo, stateinfo, count });
		}
		#endregion
	}
}
