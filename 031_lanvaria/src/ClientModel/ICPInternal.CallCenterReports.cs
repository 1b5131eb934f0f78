using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using lanvaria.Objects;
using lanvaria.Service.ControlEvents;
using lanvaria.Service.TaskManagerSpace;

namespace lanvaria.Service
{
	/// <summary>The server calls of the call centre's control events, indicators, statistics and reports (018).</summary>
	public partial interface ICPInternal
	{
		#region operators, projects, tasks (as the filters list them)
		void CC_GetOperatorsAndGroups(out CallCenterGroupItemCollection groups, out CallCenterOperatorItemCollection operators);
		List<TaskProject> CallCenter_Project_GetAll();
		TaskItemCollection CallTask_GetAll();
		GuidStringItemCollection CallTask_GetViewedGS(bool withprojects);
		#endregion

		#region control events
		ArrayList CallCenter_Events_GetAll();
		void CallCenter_Events_Save(CCEBase cevent);
		void CallCenter_Events_Delete(Guid id);
		void CallCenter_Events_ChangeActive(Guid id, bool active);
		DataTable CallCenter_Events_GetJournal(CCEJournalFilter filter);
		void CallCenter_EventSQL_Check(string sql, out DataTable result, out Exception error);
		#endregion

		#region indicators
		ArrayList CallCenter_Indicator_GetAll();
		void CallCenter_Indicator_Save(CCubeIndicator indicator);
		void CallCenter_IndicatorSQL_Check(CCubeIndicator indicator, ref DataTable result, ref Exception error);
		void CallCenter_IndicatorSQL_Exec(CCubeIndicator indicator, IndicatorExecParams execparams, ref ArrayList answer, ref Exception error);
		ArrayList CallCenter_Category_GetCollection(ECallCenterCategory category);
		#endregion

		#region statistics
		ArrayList CallCenter_Report_GetAll();
		void CallCenter_Report_Save(CCubeReport report);
		void CallCenter_ReportSQL_Exec(CCubeReportSQL report, ref DataTable result, ref Exception error);
		void CallCenter_ReportStoredProc_Exec(CCubeReportSQL report, ref DataTable result, ref Exception error);
		ArrayList CallCenter_ReportSQL_GetUserFilterData(string sql);
		DataTable CallCenter_GetJournal(CCallCenterFilter filter);
		string OfficeStat_GetComment(Guid idconnection);
		void Log_Write(string log, string text);
		#endregion

		#region reports
		CounterCollection CallCenter_Counters_GetAll();
		void CallCenter_Counters_Create(CCounter counter);
		void CallCenter_Counters_Delete(ArrayList ids);
		void CallCenter_Counters_Reset(CCounter counter);
		void CallCenter_Counters_ModifyText(CCounter counter);
		Task CallTask_Get(Guid id);
		void CallCenter_TalkResultsFilterJournal(ref DataSet journal, Guid idtask, DateTime startdate, DateTime stopdate, DateTime starttime, DateTime stoptime,
			Guid iduser, string number, bool showefforts, Guid idcard, int index, int type);
		/// <summary>The answers taken down on a card (a talk script's question, by its TableId) in a task's calls of the filter:
		/// a one-of or several-of question's rows {option index, count}, a text question's rows {who, text}.</summary>
		ArrayList CallCenter_GetTalkCardResult_Simple(Guid idtask, Guid idcard, lanvaria.Service.ScriptLogicSpace.EObjectH type, CTaskStatData filter);
		/// <summary>The values an element of a talk form took in a task's calls of the filter: rows {value (long), count}.</summary>
		ArrayList CallCenter_GetTalkFormStat(Guid idtask, Guid idform, Guid idelement, int type, CTaskStatData filter);
		#endregion

		#region the user's settings
		byte[] UserSetting_Get(string name);
		void UserSetting_Save(string name, byte[] value);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region operators, projects, tasks (as the filters list them)
		public void CC_GetOperatorsAndGroups(out CallCenterGroupItemCollection groups, out CallCenterOperatorItemCollection operators)
		{
			object[] args = new object[] { null, null };
			Exec("CC_GetOperatorsAndGroups", args);
			groups = (CallCenterGroupItemCollection)args[0];
			operators = (CallCenterOperatorItemCollection)args[1];
		}

		public List<TaskProject> CallCenter_Project_GetAll()
		{
			return (List<TaskProject>)Exec("CallCenter_Project_GetAll", new object[] { });
		}

		public TaskItemCollection CallTask_GetAll()
		{
			return (TaskItemCollection)Exec("CallTask_GetAll", new object[] { });
		}

		public GuidStringItemCollection CallTask_GetViewedGS(bool withprojects)
		{
			return (GuidStringItemCollection)Exec("CallTask_GetViewedGS", new object[] { withprojects });
		}
		#endregion

		#region control events
		public ArrayList CallCenter_Events_GetAll()
		{
			return (ArrayList)Exec("CallCenter_Events_GetAll", new object[] { });
		}

		public void CallCenter_Events_Save(CCEBase cevent)
		{
			Exec("CallCenter_Events_Save", new object[] { cevent });
		}

		public void CallCenter_Events_Delete(Guid id)
		{
			Exec("CallCenter_Events_Delete", new object[] { id });
		}

		public void CallCenter_Events_ChangeActive(Guid id, bool active)
		{
			Exec("CallCenter_Events_ChangeActive", new object[] { id, active });
		}

		public DataTable CallCenter_Events_GetJournal(CCEJournalFilter filter)
		{
			return (DataTable)Exec("CallCenter_Events_GetJournal", new object[] { filter });
		}

		public void CallCenter_EventSQL_Check(string sql, out DataTable result, out Exception error)
		{
			object[] args = new object[] { sql, null, null };
			Exec("CallCenter_EventSQL_Check", args);
			result = (DataTable)args[1];
			error = (Exception)args[2];
		}
		#endregion

		#region indicators
		public ArrayList CallCenter_Indicator_GetAll()
		{
			return (ArrayList)Exec("CallCenter_Indicator_GetAll", new object[] { });
		}

		public void CallCenter_Indicator_Save(CCubeIndicator indicator)
		{
			Exec("CallCenter_Indicator_Save", new object[] { indicator });
		}

		public void CallCenter_IndicatorSQL_Check(CCubeIndicator indicator, ref DataTable result, ref Exception error)
		{
			object[] args = new object[] { indicator, result, error };
			Exec("CallCenter_IndicatorSQL_Check", args);
			result = (DataTable)args[1];
			error = (Exception)args[2];
		}

		public void CallCenter_IndicatorSQL_Exec(CCubeIndicator indicator, IndicatorExecParams execparams, ref ArrayList answer, ref Exception error)
		{
			object[] args = new object[] { indicator, execparams, answer, error };
			Exec("CallCenter_IndicatorSQL_Exec", args);
			answer = (ArrayList)args[2];
			error = (Exception)args[3];
		}

		public ArrayList CallCenter_Category_GetCollection(ECallCenterCategory category)
		{
			return (ArrayList)Exec("CallCenter_Category_GetCollection", new object[] { category });
		}
		#endregion

		#region statistics
		public ArrayList CallCenter_Report_GetAll()
		{
			return (ArrayList)Exec("CallCenter_Report_GetAll", new object[] { });
		}

		public void CallCenter_Report_Save(CCubeReport report)
		{
			Exec("CallCenter_Report_Save", new object[] { report });
		}

		public void CallCenter_ReportSQL_Exec(CCubeReportSQL report, ref DataTable result, ref Exception error)
		{
			object[] args = new object[] { report, result, error };
			Exec("CallCenter_ReportSQL_Exec", args);
			result = (DataTable)args[1];
			error = (Exception)args[2];
		}

		public void CallCenter_ReportStoredProc_Exec(CCubeReportSQL report, ref DataTable result, ref Exception error)
		{
			object[] args = new object[] { report, result, error };
			Exec("CallCenter_ReportStoredProc_Exec", args);
			result = (DataTable)args[1];
			error = (Exception)args[2];
		}

		public ArrayList CallCenter_ReportSQL_GetUserFilterData(string sql)
		{
			return (ArrayList)Exec("CallCenter_ReportSQL_GetUserFilterData", new object[] { sql });
		}

		public DataTable CallCenter_GetJournal(CCallCenterFilter filter)
		{
			return (DataTable)Exec("CallCenter_GetJournal", new object[] { filter });
		}

		public string OfficeStat_GetComment(Guid idconnection)
		{
			return (string)Exec("OfficeStat_GetComment", new object[] { idconnection });
		}

		public void Log_Write(string log, string text)
		{
			Exec("Log_Write", new object[] { log, text });
		}
		#endregion

		#region reports
		public CounterCollection CallCenter_Counters_GetAll()
		{
			return (CounterCollection)Exec("CallCenter_Counters_GetAll", new object[] { });
		}

		public void CallCenter_Counters_Create(CCounter counter)
		{
			Exec("CallCenter_Counters_Create", new object[] { counter });
		}

		public void CallCenter_Counters_Delete(ArrayList ids)
		{
			Exec("CallCenter_Counters_Delete", new object[] { ids });
		}

		public void CallCenter_Counters_Reset(CCounter counter)
		{
			Exec("CallCenter_Counters_Reset", new object[] { counter });
		}

		public void CallCenter_Counters_ModifyText(CCounter counter)
		{
			Exec("CallCenter_Counters_ModifyText", new object[] { counter });
		}

		public Task CallTask_Get(Guid id)
		{
			return (Task)Exec("CallTask_Get", new object[] { id });
		}

		public ArrayList CallCenter_GetTalkCardResult_Simple(Guid idtask, Guid idcard, lanvaria.Service.ScriptLogicSpace.EObjectH type, CTaskStatData filter)
		{
			return (ArrayList)Exec("CallCenter_GetTalkCardResult_Simple", new object[] { idtask, idcard, type, filter });
		}

		public ArrayList CallCenter_GetTalkFormStat(Guid idtask, Guid idform, Guid idelement, int type, CTaskStatData filter)
		{
			return (ArrayList)Exec("CallCenter_GetTalkFormStat", new object[] { idtask, idform, idelement, type, filter });
		}

		public void CallCenter_TalkResultsFilterJournal(ref DataSet journal, Guid idtask, DateTime startdate, DateTime stopdate, DateTime starttime, DateTime stoptime,
			Guid iduser, string number, bool showefforts, Guid idcard, int index, int type)
		{
			object[] args = new object[] { journal, idtask, startdate, stopdate, starttime, stoptime, iduser, number, showefforts, idcard, index, type };
			Exec("CallCenter_TalkResultsFilterJournal", args);
			journal = (DataSet)args[0];
		}
		#endregion

		#region the user's settings
		public byte[] UserSetting_Get(string name)
		{
			return (byte[])Exec("UserSetting_Get", new object[] { name });
		}

		public void UserSetting_Save(string name, byte[] value)
		{
			Exec("UserSetting_Save", new object[] { name, value });
		}
		#endregion
	}
}
