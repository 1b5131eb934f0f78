// Stand-in for the product's telephony server: the call centre (operators, the operator's workplace,
// projects, abonent lists, tasks, resources). What clients save (projects, lists with their rows,
// tasks, operators' timetables, resources given to tasks, operators' states) is kept in memory and
// given back. What the real server collects from telephony (operators' state journals, indexes,
// queues, current talks, lines, abonents' states) comes from the data file, filtered by the request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Service.TaskManagerSpace.Text;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		#region operators
		public void CC_Users_SaveOperator(CCallCenterOperator oper)
		{
			RequireLogin();
			Server.CC_SaveOperator(oper);
		}

		public EUserState CallCenter_GetUserState(Guid iduser)
		{
			RequireLogin();
			return Server.CC_State(iduser);
		}

		public ArrayList CallCenter_GetUserStatesInInterval(Guid iduser, DateTime from, DateTime to, object state)
		{
			RequireLogin();
			return Server.CC_States(iduser, from, to, state as EUserState?);
		}

		public bool CallCenter_Operator_CheckIsConnected(Guid iduser)
		{
			RequireLogin();
			return Server.CC_Talk(iduser) != null;
		}

		public object[] CallCenter_Operator_GetConnectedParams(Guid iduser)
		{
			RequireLogin();
			StandInServer.CCTalk t = Server.CC_Talk(iduser);
			if (t == null) return null;
			return new object[] { t.Length, t.Length, t.LimitSec > 0, TimeSpan.FromSeconds(t.LimitSec) };
		}

		public void CallCenter_Operator_Info_GetIndexes(Guid iduser, ref ArrayList indexes)
		{
			RequireLogin();
			indexes = Server.CC_Indexes(iduser);
		}

		public void CallCenter_Operator_Info_GetIndexesCustom(Guid iduser, ref ArrayList indexes)
		{
			RequireLogin();
			indexes = Server.CC_IndexesCustom(iduser);
		}

		public void CallCenter_Operator_Info_GetTasks(Guid iduser, ref ArrayList tasks)
		{
			RequireLogin();
			tasks = Server.CC_OperatorTasks(iduser);
		}

		public object[] CallCenter_Operator_Info_GetQueue(Guid iduser)
		{
			RequireLogin();
			return Server.CC_Queue(iduser);
		}

		public object[] CallCenter_Operator_Info_GetTalk(Guid iduser)
		{
			RequireLogin();
			return Server.CC_TalkInfo(iduser);
		}

		public string Info_GetUserPBXNumbersInString(Guid iduser)
		{
			RequireLogin();
			StandInServer.UserRecord r = Server.FindUser(iduser);
			return r == null ? "" : r.Number;
		}

		public bool CallCenter_UserState_TakeOffFromCC(Guid iduser)
		{
			RequireLogin();
			return Server.CC_SetState(iduser, EUserState.Off2, Current.User.ID, "");
		}

		public bool CallCenter_UserState_PutOnCCManualMode(Guid iduser)
		{
			RequireLogin();
			return Server.CC_SetManual(iduser, true);
		}

		public bool CallCenter_UserState_TakeOffCCManualMode(Guid iduser)
		{
			RequireLogin();
			return Server.CC_SetManual(iduser, false);
		}

		/// <summary>Listening in needs the server's telephony: there is none behind the stand-in.</summary>
		public bool Conf_AttachToGhost(Guid iduser, out string error, out int code)
		{
			RequireLogin();
			error = "No telephony server";
			code = 0;
			return false;
		}

		public bool Conf_AttachToGhost(Guid iduser, ref int code)
		{
			RequireLogin();
			code = 0;
			return false;
		}
		#endregion

		#region workplace
		public void CallCenter_CallSupervisor()
		{
			RequireLogin();
		}

		public void CallCenter_Workplace_Info_GetIndexes(ref ArrayList indexes)
		{
			indexes = Server.CC_Indexes(Current.User.ID);
		}

		public void CallCenter_Workplace_Info_GetIndexesCustom(ref ArrayList indexes)
		{
			indexes = Server.CC_IndexesCustom(Current.User.ID);
		}

		public void CallCenter_Workplace_Info_GetTasks(ref ArrayList tasks)
		{
			tasks = Server.CC_OperatorTasks(Current.User.ID);
		}

		public object[] CallCenter_Workplace_Info_GetQueue()
		{
			return Server.CC_Queue(Current.User.ID);
		}

		public object[] CallCenter_Workplace_Info_GetTalk()
		{
			return Server.CC_TalkInfo(Current.User.ID);
		}

		/// <summary>Attaches the operator's current talk to the task; false, with the reason, when there is none.</summary>
		public bool CallCenter_AttachCurrentCallToTask(Guid idtask, ref int start, ref string message)
		{
			return Server.CC_Attach(Current.User.ID, idtask, ref start, ref message);
		}
		#endregion

		#region projects
		public List<TaskProject> CallCenter_Project_GetAllViewed()
		{
			RequireLogin();
			return WithScripts(Server.CC_Projects());
		}

		/// <summary>The current user's privileges by project: the server gives every project's editor all of them.</summary>
		public Hashtable CallCenter_Project_GetMyPrivileges()
		{
			RequireLogin();
			Hashtable res = new Hashtable();
			foreach (TaskProject p in Server.CC_Projects())
				res[p.Id] = StandInServer.CC_AllPrivileges();
			return res;
		}

		public void CallCenter_Project_Save(TaskProject project)
		{
			RequireLogin();
			Server.CC_SaveProject(project);
		}

		public bool CallCenter_Project_Delete(Guid idproject, out string message)
		{
			RequireLogin();
			return Server.CC_DeleteProject(idproject, out message);
		}

		public DataTable CallCenter_Project_GetProjectUserResults(Guid idproject)
		{
			RequireLogin();
			return Server.CC_UserResults(idproject);
		}

		public void CallCenter_Project_SaveProjectUserResults(Guid idproject, DataTable results)
		{
			RequireLogin();
			Server.CC_SaveUserResults(idproject, results);
		}

		public CFileData CallCenter_Project_GetScriptsArchive(Guid idproject, int compresstype)
		{
			RequireLogin();
			return Server.CC_ScriptsArchive(idproject);
		}

		public void CallCenter_Project_SetScriptsArchive(Guid idproject, CFileData archive, int compresstype)
		{
			RequireLogin();
			Server.CC_SetScriptsArchive(idproject, archive);
		}

		/// <summary>The project's scripts: the stand-in holds none (the script library is the script editor's).</summary>
		public ArrayList CallCenter_Scripts_GetInfo(Guid idproject)
		{
			RequireLogin();
			return new ArrayList();
		}
		#endregion

		#region lists
		public ArrayList CallCenter_List_GetAll(Guid idproject)
		{
			RequireLogin();
			return Server.CC_Lists(idproject);
		}

		public void CallCenter_List_Save(CTaskListInfo list, Guid idproject, DataTable data)
		{
			RequireLogin();
			Server.CC_SaveList(list, idproject, data);
		}

		public void CallCenter_List_Save(CTaskListInfo list, Guid idproject)
		{
			RequireLogin();
			Server.CC_SaveList(list, idproject, null);
		}

		public bool CallCenter_List_CheckTableNameForUnique(string table)
		{
			RequireLogin();
			return Server.CC_TableOwner(table) == null;
		}

		public void CallCenter_List_GetQuery(CTaskListInfo list, ref DataTable data, ref Exception error)
		{
			RequireLogin();
			data = Server.CC_ListData(list);
		}

		public int CallCenter_List_PreValidateQuery_Count(CTaskListInfo list, ref Exception error, bool removeold)
		{
			RequireLogin();
			return Server.CC_ListData(list).Rows.Count;
		}

		public void CallCenter_List_ValidateQuery(CTaskListInfo list, ref DataTable data, ref Exception error, bool removeold)
		{
			RequireLogin();
			data = Server.CC_ListData(list);
		}
		#endregion

		#region tasks
		public TaskItemCollection CallTask_GetViewed()
		{
			RequireLogin();
			return Server.CC_CallTasks(Guid.Empty);
		}

		public TaskItemCollection CallTask_GetAllInProject(Guid idproject)
		{
			RequireLogin();
			return Server.CC_CallTasks(idproject);
		}

		public TextTaskItemCollection TextTask_GetAllInProject(Guid idproject)
		{
			RequireLogin();
			return Server.CC_TextTasks(idproject);
		}

		public void CCTask_Create(CommonTask task)
		{
			RequireLogin();
			Server.CC_SaveTask(task);
		}

		public void CCTask_Save(CommonTask task)
		{
			RequireLogin();
			Server.CC_SaveTask(task);
		}

		public void CCTask_FinishMonopoly(Guid idtask)
		{
			RequireLogin();
		}

		public GuidStringItemCollection GetAllExtLines()
		{
			RequireLogin();
			return Server.CC_Lines();
		}

		public GuidStringItemCollection GetAllExtLinesEnabledForTask()
		{
			RequireLogin();
			return Server.CC_Lines();
		}
		#endregion

		#region resources
		public ArrayList CallCenter_Resource_GetInfo(int intervalminutes, bool force)
		{
			RequireLogin();
			return Server.CC_Resources();
		}

		public Hashtable CallCenter_Resource_GetTaskOperatorCrossInfo(int intervalminutes)
		{
			RequireLogin();
			return Server.CC_Cross(false);
		}

		public Hashtable CallCenter_Resource_GetTaskLineCrossInfo(int intervalminutes)
		{
			RequireLogin();
			return Server.CC_Cross(true);
		}

		public void CallCenter_Resource_AddOperatorToTask(Guid idtask, Guid iduser)
		{
			RequireLogin();
			Server.CC_TaskResource(idtask, iduser, false, true);
		}

		public void CallCenter_Resource_RemoveOperatorFromTask(Guid idtask, Guid iduser)
		{
			RequireLogin();
			Server.CC_TaskResource(idtask, iduser, false, false);
		}

		public void CallCenter_Resource_AddLineToTask(Guid idtask, Guid idline)
		{
			RequireLogin();
			Server.CC_TaskResource(idtask, idline, true, true);
		}

		public void CallCenter_Resource_RemoveLineFromTask(Guid idtask, Guid idline)
		{
			RequireLogin();
			Server.CC_TaskResource(idtask, idline, true, false);
		}

		public void CallCenter_Resource_SetIncomingCallCountToTask(Guid idtask, int count)
		{
			RequireLogin();
			Server.CC_SetIncoming(idtask, count);
		}

		/// <summary>The operators the user supervises: those of the tasks he is a supervisor of.</summary>
		public Hashtable User_GetControlledInCC()
		{
			RequireLogin();
			return Server.CC_Controlled(Current.User.ID);
		}

		public ArrayList Card_Client_GetTaskUserStates()
		{
			RequireLogin();
			return Server.CC_AbonentStates();
		}

		public Hashtable CallCenter_Resource_GetTaskOperAbonCrossPercent(Guid idtask, ArrayList states, bool isdistributed, ref int totalcount)
		{
			RequireLogin();
			return Server.CC_AbonentCross(idtask, states, ref totalcount);
		}

		public void CallCenter_Resource_MoveTaskOperAbon(Guid idtask, Guid fromstate, Guid tostate, object[] operinfo, ArrayList stateinfo, int count)
		{
			RequireLogin();
			Server.CC_MoveAbonents(idtask, fromstate, tostate, (int)operinfo[0], count);
		}
		#endregion
	}

	public partial class StandInServer
	{
		/// <summary>An operator's current talk, as the data file gives it.</summary>
		public class CCTalk
		{
			public string Abonent = "";
			public string Number = "";
			public string TaskName = "";
			public int LimitSec;
			public DateTime Start = DateTime.Now;
			public Guid AttachedTask = Guid.Empty;

			public TimeSpan Length { get { return DateTime.Now - Start; } }
		}

		private class CCOperatorRecord
		{
			public CCallCenterOperator Operator;
			public readonly List<CUserStateInfo> States = new List<CUserStateInfo>();
			public bool Manual;
			public ArrayList Indexes = new ArrayList() { 0.0, 0.0, 0.0, 0.0, 0.0 };
			public readonly ArrayList IndexesCustom = new ArrayList();
			public object[] Queue = new object[] { 0, TimeSpan.Zero };
			public CCTalk Talk;
		}

		private class CCListRecord
		{
			public CTaskListInfo Info;
			public Guid Project;
			public DataTable Data;
		}

		private readonly Dictionary<Guid, CCOperatorRecord> m_CCOperators = new Dictionary<Guid, CCOperatorRecord>();
		private readonly Dictionary<Guid, DataTable> m_CCUserResults = new Dictionary<Guid, DataTable>();
		private readonly Dictionary<Guid, CFileData> m_CCScripts = new Dictionary<Guid, CFileData>();
		private readonly List<CCListRecord> m_CCLists = new List<CCListRecord>();
		private readonly TextTaskItemCollection m_CCTextTasks = new TextTaskItemCollection();
		private readonly Dictionary<Guid, int> m_CCIncoming = new Dictionary<Guid, int>();
		private readonly ArrayList m_CCAbonentStates = new ArrayList();
		/// <summary>Abonents of a task by the task's name: operator (Guid.Empty: none) → state id → count.</summary>
		private readonly Dictionary<string, Dictionary<Guid, Dictionary<int, int>>> m_CCAbonents = new Dictionary<string, Dictionary<Guid, Dictionary<int, int>>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The call centre's records of the data file:
		/// ccoperator|login|skill tags|work periods|lunch periods (periods: "day hh:mm-hh:mm" joined by ',', day 0 Sunday … 6);
		/// ccstate|login|yyyy-MM-dd HH:mm|EUserState|1 when the operator changed it himself|note;
		/// ccindex|login|successful calls|seconds in the call centre|seconds online|incoming talks|seconds of lunch
		/// (kept in the workplace pages' order: successful calls, incoming talks, call centre, online, lunch);
		/// ccindexcustom|login|name|value; ccqueue|login|calls waiting|seconds the first waits;
		/// cctalk|login|abonent|number|task name|talk limit in seconds;
		/// ccabonentstate|id|caption|1 outgoing|1 ended|1 asks a reason; ccabonents|task name|operator login or -|state id|count.
		/// </summary>
		private void LoadCallCenterOperators(string[] f)
		{
			switch (f[0])
			{
				case "ccoperator":
					{
						UserRecord u = FindUser(f[1]);
						CCOperatorRecord r = CCRecord(u.User.ID, true);
						r.Operator.SkillTags = f[2];
						r.Operator.TimeTablePeriods = CCPeriods(f[3]);
						r.Operator.TimeTablePeriodsLunch = CCPeriods(f[4]);
					}
					break;
				case "ccstate":
					CCRecord(FindUser(f[1]).User.ID, true).States.Add(new CUserStateInfo()
					{
						date = DateTime.ParseExact(f[2], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
						state = (EUserState)Enum.Parse(typeof(EUserState), f[3]),
						self = f[4] == "1",
						info = f[5],
					});
					break;
				case "ccindex":
					{
						ArrayList a = new ArrayList();
						foreach (int i in new[] { 2, 5, 3, 4, 6 }) a.Add(double.Parse(f[i], CultureInfo.InvariantCulture));
						CCRecord(FindUser(f[1]).User.ID, true).Indexes = a;
					}
					break;
				case "ccindexcustom":
					CCRecord(FindUser(f[1]).User.ID, true).IndexesCustom.Add(new object[] { f[2], f[3] });
					break;
				case "ccqueue":
					CCRecord(FindUser(f[1]).User.ID, true).Queue = new object[] { int.Parse(f[2]), TimeSpan.FromSeconds(int.Parse(f[3])) };
					break;
				case "cctalk":
					CCRecord(FindUser(f[1]).User.ID, true).Talk = new CCTalk() { Abonent = f[2], Number = f[3], TaskName = f[4], LimitSec = int.Parse(f[5]) };
					break;
				case "ccabonentstate":
					m_CCAbonentStates.Add(new object[] { int.Parse(f[1]), f[2], f[3] == "1", f[4] == "1", f[5] == "1" });
					break;
				case "ccabonents":
					{
						Dictionary<Guid, Dictionary<int, int>> t;
						if (!m_CCAbonents.TryGetValue(f[1], out t)) m_CCAbonents[f[1]] = t = new Dictionary<Guid, Dictionary<int, int>>();
						Guid op = f[2] == "-" ? Guid.Empty : FindUser(f[2]).User.ID;
						Dictionary<int, int> s;
						if (!t.TryGetValue(op, out s)) t[op] = s = new Dictionary<int, int>();
						s[int.Parse(f[3])] = int.Parse(f[4]);
					}
					break;
			}
		}

		private static CTimePeriods CCPeriods(string text)
		{
			CTimePeriods p = new CTimePeriods();
			foreach (string one in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] dt = one.Trim().Split(' ');
				string[] se = dt[1].Split('-');
				p.PeriodAdd(new TimePeriod((DayOfWeek)int.Parse(dt[0]),
					DateTime.ParseExact(se[0], "HH:mm", CultureInfo.InvariantCulture),
					DateTime.ParseExact(se[1], "HH:mm", CultureInfo.InvariantCulture)));
			}
			return p;
		}

		private CCOperatorRecord CCRecord(Guid iduser, bool create)
		{
			CCOperatorRecord r;
			if (!m_CCOperators.TryGetValue(iduser, out r) && create)
			{
				UserRecord u = FindUser(iduser);
				r = new CCOperatorRecord() { Operator = new CCallCenterOperator() { Id = iduser, Name = u.User.NonEmptyName } };
				m_CCOperators[iduser] = r;
			}
			return r;
		}

		/// <summary>The call tasks (kept with those of the data file) and the text tasks.</summary>
		private List<CommonTask> CCAllTasks()
		{
			List<CommonTask> res = new List<CommonTask>(m_CCTasks);
			res.AddRange(m_CCTextTasks);
			return res;
		}

		/// <summary>The privileges every editor of a call-centre object has.</summary>
		public static Hashtable CC_AllPrivileges()
		{
			Hashtable h = new Hashtable();
			h[PolicyConstants.PrivilegeId_ProjectEdit] = 1;
			h[PolicyConstants.PrivilegeId_TaskEdit] = 1;
			h[PolicyConstants.PrivilegeId_CalllistEdit] = 1;
			return h;
		}

		#region operators and workplace
		public void CC_SaveOperator(CCallCenterOperator oper)
		{
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(oper.Id, false);
				if (r == null) throw new ArgumentException("No such operator");
				r.Operator = oper;
			}
		}

		public EUserState CC_State(Guid iduser)
		{
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(iduser, false);
				if (r == null || r.States.Count == 0) return EUserState.Disconnected;
				// The journal keeps Ready2/Off2; the current state is answered as the card reads it (Ready/Off).
				EUserState st = r.States[r.States.Count - 1].state;
				return st == EUserState.Ready2 ? EUserState.Ready : st == EUserState.Off2 ? EUserState.Off : st;
			}
		}

		/// <summary>The operator's state changes on the days from … to (whole days), of the state when one is given.</summary>
		public ArrayList CC_States(Guid iduser, DateTime from, DateTime to, EUserState? state)
		{
			ArrayList res = new ArrayList();
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(iduser, false);
				if (r == null) return res;
				foreach (CUserStateInfo i in r.States)
					if (i.date >= from.Date && i.date < to.Date.AddDays(1) && (state == null || i.state == state.Value)) res.Add(i);
			}
			return res;
		}

		/// <summary>Records a change of the operator's state by another user (a supervisor) or himself.</summary>
		public bool CC_SetState(Guid iduser, EUserState state, Guid by, string note)
		{
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(iduser, false);
				if (r == null) return false;
				r.States.Add(new CUserStateInfo() { date = DateTime.Now, state = state, self = by == iduser, info = note });
				return true;
			}
		}

		public bool CC_SetManual(Guid iduser, bool manual)
		{
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(iduser, false);
				if (r == null) return false;
				r.Manual = manual;
				return true;
			}
		}

		public CCTalk CC_Talk(Guid iduser)
		{
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(iduser, false);
				return r == null ? null : r.Talk;
			}
		}

		/// <summary>The talk as the operator's pages read it: abonent, number, -, channel, task, -, limit, length.</summary>
		public object[] CC_TalkInfo(Guid iduser)
		{
			CCTalk t = CC_Talk(iduser);
			if (t == null) return null;
			Guid task = t.AttachedTask;
			if (task == Guid.Empty)
				lock (m_Lock)
				{
					CommonTask ct = CCAllTasks().Find(x => string.Equals(x.Name, t.TaskName, StringComparison.OrdinalIgnoreCase));
					if (ct != null) task = ct.Id;
				}
			return new object[] { t.Abonent, t.Number, "", IdOf("channel:" + iduser), task, "", t.LimitSec, t.Length };
		}

		public ArrayList CC_Indexes(Guid iduser)
		{
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(iduser, false);
				return r == null ? new ArrayList() { 0.0, 0.0, 0.0, 0.0, 0.0 } : new ArrayList(r.Indexes);
			}
		}

		public ArrayList CC_IndexesCustom(Guid iduser)
		{
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(iduser, false);
				return r == null ? new ArrayList() : new ArrayList(r.IndexesCustom);
			}
		}

		public object[] CC_Queue(Guid iduser)
		{
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(iduser, false);
				return r == null ? new object[] { 0, TimeSpan.Zero } : r.Queue;
			}
		}

		/// <summary>The tasks the operator works in: project, task, outgoing.</summary>
		public ArrayList CC_OperatorTasks(Guid iduser)
		{
			ArrayList res = new ArrayList();
			lock (m_Lock)
				foreach (CommonTask t in CCAllTasks())
				{
					if (!t.Parameters.Operators.Contains(iduser)) continue;
					TaskProject p = m_CCProjects.Find(x => x.Id == t.IdProject);
					res.Add(new object[] { new CGuidString(t.IdProject, p == null ? "" : p.Name), new CGuidString(t.Id, t.Name), t.Parameters.IsOutputTask });
				}
			return res;
		}

		public bool CC_Attach(Guid iduser, Guid idtask, ref int start, ref string message)
		{
			lock (m_Lock)
			{
				CCOperatorRecord r = CCRecord(iduser, false);
				CommonTask t = CCAllTasks().Find(x => x.Id == idtask);
				if (r == null || r.Talk == null) { message = "No current call"; return false; }
				if (t == null) { message = "No such task"; return false; }
				if (!t.Parameters.Operators.Contains(iduser)) { message = "Not an operator of the task"; return false; }
				r.Talk.AttachedTask = idtask;
				start = 1;
				return true;
			}
		}

		/// <summary>Who the user supervises: the operators of the tasks he supervises.</summary>
		public Hashtable CC_Controlled(Guid iduser)
		{
			Hashtable res = new Hashtable();
			lock (m_Lock)
				foreach (CommonTask t in CCAllTasks())
					if (t.Parameters.Supervisors.Contains(iduser))
						foreach (Guid op in t.Parameters.Operators) res[op] = true;
			return res;
		}
		#endregion

		#region projects
		public List<TaskProject> CC_Projects()
		{
			lock (m_Lock)
			{
				List<TaskProject> res = new List<TaskProject>();
				foreach (TaskProject p in m_CCProjects)
				{
					p.Tasks = CCAllTasks().FindAll(t => t.IdProject == p.Id).ConvertAll(t => new CGuidString(t.Id, t.Name));
					p.Lists = m_CCLists.FindAll(l => l.Project == p.Id).ConvertAll(l => l.Info.Id);
					res.Add(p);
				}
				return res;
			}
		}

		public void CC_SaveProject(TaskProject project)
		{
			lock (m_Lock)
			{
				if (project.Id == Guid.Empty) project.Id = Guid.NewGuid();
				m_CCProjects.RemoveAll(p => p.Id == project.Id);
				project.IsJustCreated = false;
				m_CCProjects.Add(project);
			}
		}

		/// <summary>A project that still has tasks or lists is not deleted.</summary>
		public bool CC_DeleteProject(Guid idproject, out string message)
		{
			lock (m_Lock)
			{
				message = "";
				if (CCAllTasks().Exists(t => t.IdProject == idproject) || m_CCLists.Exists(l => l.Project == idproject))
				{
					message = "The project has tasks or lists";
					return false;
				}
				return m_CCProjects.RemoveAll(p => p.Id == idproject) > 0;
			}
		}

		public DataTable CC_UserResults(Guid idproject)
		{
			lock (m_Lock)
			{
				DataTable t;
				if (m_CCUserResults.TryGetValue(idproject, out t)) return t.Copy();
				t = new DataTable("UserResults");
				t.Columns.Add("Id", typeof(int));
				t.Columns.Add("Name", typeof(string));
				return t;
			}
		}

		public void CC_SaveUserResults(Guid idproject, DataTable results)
		{
			lock (m_Lock) m_CCUserResults[idproject] = results.Copy();
		}

		public CFileData CC_ScriptsArchive(Guid idproject)
		{
			lock (m_Lock)
			{
				CFileData d;
				return m_CCScripts.TryGetValue(idproject, out d) ? d : null;
			}
		}

		public void CC_SetScriptsArchive(Guid idproject, CFileData archive)
		{
			lock (m_Lock) m_CCScripts[idproject] = archive;
		}
		#endregion

		#region lists
		public ArrayList CC_Lists(Guid idproject)
		{
			ArrayList res = new ArrayList();
			lock (m_Lock)
				foreach (CCListRecord l in m_CCLists)
					if (l.Project == idproject)
					{
						l.Info.UserPrivileges = CC_AllPrivileges();
						res.Add(l.Info);
					}
			return res;
		}

		public void CC_SaveList(CTaskListInfo list, Guid idproject, DataTable data)
		{
			lock (m_Lock)
			{
				if (list.Id == Guid.Empty) list.Id = Guid.NewGuid();
				CCListRecord old = m_CCLists.Find(l => l.Info.Id == list.Id);
				m_CCLists.RemoveAll(l => l.Info.Id == list.Id);
				list.IsJustCreated = false;
				list.JoinedTableOld = list.JoinedTable;
				DataTable kept = data != null ? data.Copy() : old != null ? old.Data : null;
				// The server makes the table of the list's column types: its string columns keep their sizes.
				for (int i = 0; data != null && i < kept.Columns.Count && i < list.ColumnsSqlTypeSize.Count; i++)
					if (list.ColumnsSqlType[i] == "NVarchar" && kept.Columns[i].DataType == typeof(string)) kept.Columns[i].MaxLength = int.Parse(list.ColumnsSqlTypeSize[i]);
				m_CCLists.Add(new CCListRecord() { Info = list, Project = idproject, Data = kept });
			}
		}

		/// <summary>The list that keeps its rows in the table, or null.</summary>
		public CTaskListInfo CC_TableOwner(string table)
		{
			lock (m_Lock)
			{
				CCListRecord r = m_CCLists.Find(l => !string.IsNullOrEmpty(table) && string.Equals(l.Info.JoinedTable, table, StringComparison.OrdinalIgnoreCase));
				return r == null ? null : r.Info;
			}
		}

		/// <summary>The rows of the list's table (those saved with the list), or an empty table.</summary>
		public DataTable CC_ListData(CTaskListInfo list)
		{
			lock (m_Lock)
			{
				CCListRecord r = m_CCLists.Find(l => l.Info.Id == list.Id && l.Data != null)
					?? m_CCLists.Find(l => l.Data != null && !string.IsNullOrEmpty(list.JoinedTable) && string.Equals(l.Info.JoinedTable, list.JoinedTable, StringComparison.OrdinalIgnoreCase));
				DataTable t = r == null ? new DataTable() : r.Data.Copy();
				t.TableName = string.IsNullOrEmpty(list.JoinedTable) ? "Table1" : list.JoinedTable;
				return t;
			}
		}
		#endregion

		#region tasks
		public TaskItemCollection CC_CallTasks(Guid idproject)
		{
			TaskItemCollection res = new TaskItemCollection();
			lock (m_Lock)
				foreach (CommonTask t in CCAllTasks())
					if (t is Task && (idproject == Guid.Empty || t.IdProject == idproject))
					{
						t.UserPrivileges = CC_AllPrivileges();
						res.Add((Task)t);
					}
			return res;
		}

		public TextTaskItemCollection CC_TextTasks(Guid idproject)
		{
			TextTaskItemCollection res = new TextTaskItemCollection();
			lock (m_Lock)
				foreach (CommonTask t in CCAllTasks())
					if (t is TextTask && (idproject == Guid.Empty || t.IdProject == idproject))
					{
						t.UserPrivileges = CC_AllPrivileges();
						res.Add((TextTask)t);
					}
			return res;
		}

		public void CC_SaveTask(CommonTask task)
		{
			lock (m_Lock)
			{
				if (task.Id == Guid.Empty) task.Id = Guid.NewGuid();
				m_CCTasks.RemoveAll(t => t.Id == task.Id);
				m_CCTextTasks.RemoveAll(t => t.Id == task.Id);
				task.IsJustCreated = false;
				if (task is TextTask) m_CCTextTasks.Add((TextTask)task);
				else m_CCTasks.Add((Task)task);
			}
		}

		/// <summary>The external lines (those of the administration's line list).</summary>
		public GuidStringItemCollection CC_Lines()
		{
			GuidStringItemCollection res = new GuidStringItemCollection();
			lock (AdminLock)
				foreach (CExtLine l in ExtLines) res.Add(new CGuidString(l.ID, l.Caption));
			return res;
		}
		#endregion

		#region resources
		/// <summary>
		/// The board: the call tasks (Val: done, queue, operators, the lines of an outgoing task
		/// or the incoming call count, the lines in use), the operators (Val: load, -1 off the
		/// call centre; Tag: CCMonitorTag) and the lines.
		/// </summary>
		public ArrayList CC_Resources()
		{
			ArrayList res = new ArrayList();
			GuidStringItemCollection extlines = CC_Lines();
			lock (m_Lock)
			{
				foreach (CommonTask t in CCAllTasks())
				{
					if (!(t is Task)) continue;
					TaskProject p = m_CCProjects.Find(x => x.Id == t.IdProject);
					int incoming;
					m_CCIncoming.TryGetValue(t.Id, out incoming);
					object lines = t.Parameters.IsOutputTask ? new ArrayList(t.Parameters.AvailableExtLines) : incoming;
					res.Add(new CTaskResourceInfo()
					{
						Id = t.Id, Name = t.Name, Type = ETaskResourceType.Task, ExtId = t.IdProject, ExtName = p == null ? "" : p.Name,
						Val = new object[] { 0.0, 0, new ArrayList(t.Parameters.Operators), lines, 0 }, Tag = t.Active ? 1 : 0,
					});
				}
				foreach (CCOperatorRecord r in m_CCOperators.Values)
				{
					EUserState st = r.States.Count == 0 ? EUserState.Disconnected : r.States[r.States.Count - 1].state;
					CTaskResourceInfo o = new CTaskResourceInfo()
					{
						Id = r.Operator.Id, Name = r.Operator.Name, Type = ETaskResourceType.Operator,
						Val = st == EUserState.Off2 ? -1.0 : 0.0, Tag = CCMonitorTag(st, r.Manual),
					};
					foreach (CommonTask t in CCAllTasks())
						if (t.Parameters.Operators.Contains(r.Operator.Id)) o.Tasks.Add(t.Id);
					res.Add(o);
				}
				foreach (CGuidString l in extlines)
				{
					CTaskResourceInfo o = new CTaskResourceInfo() { Id = l.Id, Name = l.Name, Type = ETaskResourceType.ExternalLine, Val = 0.0, Tag = 0 };
					foreach (CommonTask t in CCAllTasks())
						if (t.Parameters.AvailableExtLines.Contains(l.Id)) o.Tasks.Add(t.Id);
					res.Add(o);
				}
			}
			return res;
		}

		/// <summary>
		/// An operator's state as the board draws it: below 10 off the call centre, 10 in it but
		/// not reachable (not connected), 15 at lunch, 17 working, 19 in manual mode.
		/// </summary>
		private static int CCMonitorTag(EUserState st, bool manual)
		{
			if (st == EUserState.Off2 || st == EUserState.Off) return 0;
			if (manual) return 19;
			if (st == EUserState.Disconnected || st == EUserState.Offline) return 10;
			return st == EUserState.Lunch ? 15 : 17;
		}

		/// <summary>Task → resource → share of the resource's work in the task (all of it where it serves one task).</summary>
		public Hashtable CC_Cross(bool lines)
		{
			Hashtable res = new Hashtable();
			lock (m_Lock)
				foreach (CommonTask t in CCAllTasks())
				{
					Hashtable h = new Hashtable();
					foreach (Guid id in lines ? t.Parameters.AvailableExtLines : t.Parameters.Operators)
					{
						int n = CCAllTasks().FindAll(x => (lines ? x.Parameters.AvailableExtLines : x.Parameters.Operators).Contains(id)).Count;
						h[id] = 100.0 / n;
					}
					res[t.Id] = h;
				}
			return res;
		}

		public void CC_TaskResource(Guid idtask, Guid id, bool line, bool add)
		{
			lock (m_Lock)
			{
				CommonTask t = CCAllTasks().Find(x => x.Id == idtask);
				if (t == null) throw new ArgumentException("No such task");
				List<Guid> l = line ? t.Parameters.AvailableExtLines : t.Parameters.Operators;
				l.Remove(id);
				if (add) l.Add(id);
			}
		}

		public void CC_SetIncoming(Guid idtask, int count)
		{
			lock (m_Lock) m_CCIncoming[idtask] = count;
		}

		public ArrayList CC_AbonentStates()
		{
			lock (m_Lock) return new ArrayList(m_CCAbonentStates);
		}

		private Dictionary<Guid, Dictionary<int, int>> CCAbonents(Guid idtask)
		{
			CommonTask t = CCAllTasks().Find(x => x.Id == idtask);
			Dictionary<Guid, Dictionary<int, int>> a;
			return t != null && m_CCAbonents.TryGetValue(t.Name, out a) ? a : new Dictionary<Guid, Dictionary<int, int>>();
		}

		/// <summary>Operator → state → abonents of the task in the states asked for (each {state id, kind}); the total of them.</summary>
		public Hashtable CC_AbonentCross(Guid idtask, ArrayList states, ref int totalcount)
		{
			Hashtable res = new Hashtable();
			totalcount = 0;
			HashSet<int> ids = new HashSet<int>();
			if (states != null)
				foreach (object st in states) ids.Add((int)((object[])st)[0]);
			lock (m_Lock)
				foreach (KeyValuePair<Guid, Dictionary<int, int>> op in CCAbonents(idtask))
				{
					Hashtable h = new Hashtable();
					foreach (KeyValuePair<int, int> s in op.Value)
						if (states == null || ids.Contains(s.Key))
						{
							h[s.Key] = s.Value;
							totalcount += s.Value;
						}
					res[op.Key] = h;
				}
			return res;
		}

		/// <summary>Moves abonents of a state of the task from one operator to another.</summary>
		public void CC_MoveAbonents(Guid idtask, Guid from, Guid to, int state, int count)
		{
			lock (m_Lock)
			{
				Dictionary<Guid, Dictionary<int, int>> a = CCAbonents(idtask);
				Dictionary<int, int> f, t;
				int have;
				if (!a.TryGetValue(from, out f) || !f.TryGetValue(state, out have)) return;
				count = Math.Min(count, have);
				f[state] = have - count;
				if (!a.TryGetValue(to, out t)) a[to] = t = new Dictionary<int, int>();
				int n;
				t.TryGetValue(state, out n);
				t[state] = n + count;
			}
		}
		#endregion
	}
}
