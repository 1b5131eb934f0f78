// Stand-in for the product's telephony server: the call centre's control events, indicators,
// statistics and reports. What clients save (events, indicators, reports, counters) is kept in
// memory and given back. The call records the real server collects from telephony come from the
// data file (cccall lines, with the projects and tasks they name), and every figure, journal and
// row given back is computed from them by the request's dates, operators and tasks. The SQL a client
// defines (SQL events, indicators and reports) runs on an in-memory SQLite table "calls" holding
// those records (Mono's own Mono.Data.Sqlite, loaded by name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using lanvaria.Objects;
using lanvaria.Service.ControlEvents;
using lanvaria.Service.TaskManagerSpace;

namespace lanvaria.ServerStandIn
{
	public partial class StandInServer
	{
		/// <summary>A call the telephony handled: when, operator, task, number, waiting and talking seconds, answered or missed.</summary>
		public class CallRecord
		{
			public Guid Id;
			public DateTime Start;
			public Guid OperatorId;
			public string OperatorName;
			public Guid TaskId;
			public string TaskName;
			public string Number;
			public bool Incoming;
			public int WaitSec;
			public int TalkSec;
			public bool Answered;
			public string RecordFile;
		}

		private readonly List<TaskProject> m_CCProjects = new List<TaskProject>();
		private readonly TaskItemCollection m_CCTasks = new TaskItemCollection();
		private readonly List<CallRecord> m_Calls = new List<CallRecord>();
		private readonly List<TalkResult> m_TalkResults = new List<TalkResult>();

		/// <summary>An answer an operator's talk script took down in a call: the card (the script's form object, by its table id), the option's index, its text.</summary>
		public class TalkResult
		{
			public CallRecord Call;
			public Guid Card;
			public int Index;
			public string Value;
		}
		private readonly List<CCEBase> m_ControlEvents = new List<CCEBase>();

		/// <summary>ccproject|name; cctask|name|project|talk script; cccall|yyyy-MM-dd HH:mm:ss|operator login|task|number|in or out|wait s|talk s|answered or missed|record file;
		/// cctalkresult|call's start yyyy-MM-dd HH:mm:ss|operator login|card id|option index|text</summary>
		private void LoadCallCenter(string[] f)
		{
			switch (f[0])
			{
				case "ccproject":
					m_CCProjects.Add(new TaskProject() { Id = IdOf("project:" + f[1]), Name = f[1] });
					break;
				case "cctask":
					Task task = new Task() { Id = IdOf("task:" + f[1]), Name = f[1], IdProject = f[2].Length == 0 ? Guid.Empty : IdOf("project:" + f[2]) };
					if (f.Length > 3) task.Parameters.TalkScript = f[3];
					m_CCTasks.Add(task);
					break;
				case "cccall":
					UserRecord op = FindUser(f[2]);
					m_Calls.Add(new CallRecord()
					{
						Id = IdOf("call:" + m_Calls.Count),
						Start = DateTime.ParseExact(f[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
						OperatorId = op == null ? Guid.Empty : op.User.ID,
						OperatorName = op == null ? "" : op.User.NonEmptyName,
						TaskId = f[3].Length == 0 ? Guid.Empty : IdOf("task:" + f[3]),
						TaskName = f[3],
						Number = f[4],
						Incoming = f[5] == "in",
						WaitSec = int.Parse(f[6], CultureInfo.InvariantCulture),
						TalkSec = int.Parse(f[7], CultureInfo.InvariantCulture),
						Answered = f[8] == "answered",
						RecordFile = f.Length > 9 ? f[9] : "",
					});
					break;
				case "cctalkresult":
					UserRecord who = FindUser(f[2]);
					DateTime start = DateTime.ParseExact(f[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					m_TalkResults.Add(new TalkResult()
					{
						Call = m_Calls.Find(c => c.Start == start && who != null && c.OperatorId == who.User.ID),
						Card = new Guid(f[3]), Index = int.Parse(f[4], CultureInfo.InvariantCulture), Value = f[5],
					});
					break;
			}
		}

		#region operators, projects, tasks
		public CallCenterOperatorItemCollection CCOperators()
		{
			CallCenterOperatorItemCollection res = new CallCenterOperatorItemCollection();
			lock (m_Lock)
				foreach (UserRecord r in m_Users.Values)
					res.Add(CCRecord(r.User.ID, true).Operator);
			return res;
		}

		public CallCenterGroupItemCollection CCGroups()
		{
			CallCenterGroupItemCollection res = new CallCenterGroupItemCollection();
			foreach (CUserGroup g in m_Groups)
				res.Add(new CCallCenterGroup() { Id = g.ID, Name = g.Name });
			return res;
		}

		public List<TaskProject> CCProjects() { lock (m_Lock) return new List<TaskProject>(m_CCProjects); }

		public TaskItemCollection CCTasks()
		{
			TaskItemCollection res = new TaskItemCollection();
			lock (m_Lock) res.AddRange(m_CCTasks);
			return res;
		}
		#endregion

		#region call records
		/// <summary>The calls in the dates (whole days, the stop date included) and, when given, of the operators and tasks.</summary>
		public List<CallRecord> Calls(DateTime datestart, DateTime datestop, ICollection<Guid> operators, ICollection<Guid> tasks)
		{
			lock (m_Lock)
				return m_Calls.FindAll(c => c.Start >= datestart.Date && c.Start < datestop.Date.AddDays(1)
					&& (operators == null || operators.Count == 0 || operators.Contains(c.OperatorId))
					&& (tasks == null || tasks.Count == 0 || tasks.Contains(c.TaskId)));
		}

		/// <summary>
		/// Runs a client's SQL on the table "calls" (CallDate, OperatorId, OperatorName, TaskId, TaskName,
		/// Number, Incoming, WaitSec, TalkSec, Answered, RecordFile) of the call records, with the given
		/// parameters (@name); the table a query gives.
		/// </summary>
		public DataTable RunCallsSql(string sql, IDictionary<string, object> parameters)
		{
			return RunCallsSql(sql, parameters, null);
		}

		/// <summary>As RunCallsSql, with the table "objects" (Id) holding the ids a request names (none: empty).</summary>
		public DataTable RunCallsSql(string sql, IDictionary<string, object> parameters, ICollection objects)
		{
			return RunCallsSql(sql, parameters, objects, null);
		}

		/// <summary>As RunCallsSql, with "objects" and a table (Id) for each set of values given by its name.</summary>
		public DataTable RunCallsSql(string sql, IDictionary<string, object> parameters, ICollection objects, IDictionary<string, ICollection> sets)
		{
			return RunCallsSql(sql, parameters, objects, sets, null);
		}

		/// <summary>As RunCallsSql, the table "calls" holding the given records only (null: all).</summary>
		public DataTable RunCallsSql(string sql, IDictionary<string, object> parameters, ICollection objects, IDictionary<string, ICollection> sets, List<CallRecord> records)
		{
			Type conntype = Type.GetType("Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756", true);
			using (IDbConnection conn = (IDbConnection)Activator.CreateInstance(conntype, "Data Source=:memory:"))
			{
				conn.Open();
				Execute(conn, "CREATE TABLE objects (Id TEXT)", null);
				if (objects != null)
					foreach (object o in objects)
						Execute(conn, "INSERT INTO objects VALUES (@id)", new Dictionary<string, object>() { { "id", Convert.ToString(o, CultureInfo.InvariantCulture) } });
				if (sets != null)
					foreach (KeyValuePair<string, ICollection> set in sets)
					{
						Execute(conn, "CREATE TABLE \"" + set.Key.Replace("\"", "") + "\" (Id TEXT)", null);
						foreach (object o in set.Value)
							Execute(conn, "INSERT INTO \"" + set.Key.Replace("\"", "") + "\" VALUES (@id)", new Dictionary<string, object>() { { "id", Convert.ToString(o, CultureInfo.InvariantCulture) } });
					}
				Execute(conn, "CREATE TABLE calls (CallDate TEXT, OperatorId TEXT, OperatorName TEXT, TaskId TEXT, TaskName TEXT, Number TEXT, Incoming INTEGER, WaitSec INTEGER, TalkSec INTEGER, Answered INTEGER, RecordFile TEXT)", null);
				List<CallRecord> calls;
				lock (m_Lock) calls = records ?? new List<CallRecord>(m_Calls);
				using (IDbTransaction t = conn.BeginTransaction())
				{
					foreach (CallRecord c in calls)
						Execute(conn, "INSERT INTO calls VALUES (@d, @oid, @on, @tid, @tn, @n, @i, @w, @tk, @a, @r)", new Dictionary<string, object>()
						{
							{ "d", c.Start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) }, { "oid", c.OperatorId.ToString() },
							{ "on", c.OperatorName }, { "tid", c.TaskId.ToString() }, { "tn", c.TaskName }, { "n", c.Number },
							{ "i", c.Incoming ? 1 : 0 }, { "w", c.WaitSec }, { "tk", c.TalkSec }, { "a", c.Answered ? 1 : 0 }, { "r", c.RecordFile },
						});
					t.Commit();
				}
				using (IDbCommand cmd = Command(conn, sql, parameters))
				using (IDataReader reader = cmd.ExecuteReader())
				{
					DataTable res = new DataTable("result");
					for (int i = 0; i < reader.FieldCount; i++)
						res.Columns.Add(reader.GetName(i), typeof(object));
					while (reader.Read())
					{
						object[] values = new object[reader.FieldCount];
						reader.GetValues(values);
						for (int i = 0; i < values.Length; i++) values[i] = Typed(values[i]);
						res.Rows.Add(values);
					}
					return res;
				}
			}
		}

		/// <summary>
		/// SQLite keeps whole numbers as Int64 and dates as text: a value is given back as a database
		/// server would type it, an int when it fits and a DateTime when it is a date of the calls table.
		/// </summary>
		private static object Typed(object v)
		{
			if (v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue) return (int)(long)v;
			DateTime d;
			if (v is string && DateTime.TryParseExact((string)v, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
			return v;
		}

		private static IDbCommand Command(IDbConnection conn, string sql, IDictionary<string, object> parameters)
		{
			IDbCommand cmd = conn.CreateCommand();
			cmd.CommandText = sql;
			if (parameters != null)
				foreach (KeyValuePair<string, object> p in parameters)
				{
					IDbDataParameter dp = cmd.CreateParameter();
					dp.ParameterName = "@" + p.Key;
					dp.Value = p.Value ?? DBNull.Value;
					cmd.Parameters.Add(dp);
				}
			return cmd;
		}

		private static void Execute(IDbConnection conn, string sql, IDictionary<string, object> parameters)
		{
			using (IDbCommand cmd = Command(conn, sql, parameters)) cmd.ExecuteNonQuery();
		}
		#endregion

		#region indicators, the users' settings
		private readonly List<CCubeIndicator> m_Indicators = new List<CCubeIndicator>();
		private readonly Dictionary<string, byte[]> m_UserSettings = new Dictionary<string, byte[]>();

		/// <summary>The indicators; the user gets the edit privilege of each when an administrator.</summary>
		public ArrayList Indicators(CUser user)
		{
			ArrayList res = new ArrayList();
			lock (m_Lock)
				foreach (CCubeIndicator i in m_Indicators)
				{
					i.UserPrivileges = new List<Guid>();
					if (user.UserType == EUserType.Administrator || user.UserType == EUserType.SuperAdmin)
						i.UserPrivileges.Add(PolicyConstants.PrivilegeId_IndicatorEdit);
					res.Add(i);
				}
			return res;
		}

		public void SaveIndicator(CCubeIndicator ind)
		{
			ind.IsJustCreated = false;
			lock (m_Lock)
			{
				int i = m_Indicators.FindIndex(x => x.Id == ind.Id);
				if (i < 0) m_Indicators.Add(ind); else m_Indicators[i] = ind;
			}
		}

		/// <summary>
		/// Runs an indicator's SQL on the call records, with @IntervalMinutes and @IntervalCount and the
		/// table "objects" of the ids asked for; the answer is the column names, then the rows.
		/// </summary>
		public ArrayList RunIndicator(CCubeIndicator ind, IndicatorExecParams p)
		{
			CCubeIndicatorSQL sql = (CCubeIndicatorSQL)ind.Parameters;
			DataTable t = RunCallsSql(sql.SQLText, new Dictionary<string, object>()
				{ { "IntervalMinutes", p == null ? 0 : p.IntervalMinutes }, { "IntervalCount", p == null ? 0 : p.IntervalCount } },
				p == null ? null : p.ObjectIds);
			ArrayList res = new ArrayList();
			object[] names = new object[t.Columns.Count];
			for (int i = 0; i < names.Length; i++) names[i] = t.Columns[i].ColumnName;
			res.Add(names);
			foreach (DataRow r in t.Rows) res.Add(r.ItemArray);
			return res;
		}

		/// <summary>The objects of a category: tasks, projects, operators (Guid ids), operator states (int ids).</summary>
		public ArrayList Category(ECallCenterCategory c)
		{
			ArrayList res = new ArrayList();
			switch (c)
			{
				case ECallCenterCategory.Tasks:
					foreach (Task t in CCTasks()) res.Add(new CDateTimeGuidStringIntFloat() { GuidParam = t.Id, StringParam = t.Name });
					break;
				case ECallCenterCategory.Projects:
					foreach (TaskProject pr in CCProjects()) res.Add(new CDateTimeGuidStringIntFloat() { GuidParam = pr.Id, StringParam = pr.Name });
					break;
				case ECallCenterCategory.Operators:
					foreach (CCallCenterOperator o in CCOperators()) res.Add(new CDateTimeGuidStringIntFloat() { GuidParam = o.Id, StringParam = o.Name });
					break;
				case ECallCenterCategory.OperatorStates:
					foreach (EUserState st in Enum.GetValues(typeof(EUserState))) res.Add(new CDateTimeGuidStringIntFloat() { IntParam = (int)st, StringParam = st.ToString() });
					break;
				// The results of the talk scripts come from the scripts' runs, which this stand-in has none of.
			}
			return res;
		}

		public byte[] UserSetting(Guid user, string name)
		{
			byte[] v;
			lock (m_Lock) return m_UserSettings.TryGetValue(user + "/" + name, out v) ? v : null;
		}

		public void SaveUserSetting(Guid user, string name, byte[] value)
		{
			lock (m_Lock) m_UserSettings[user + "/" + name] = value;
		}
		#endregion

		#region statistics
		private readonly List<CCubeReport> m_Reports = new List<CCubeReport>();
		private readonly Dictionary<Guid, string> m_CallComments = new Dictionary<Guid, string>();
		private readonly List<string> m_ClientLog = new List<string>();

		/// <summary>The reports; the user gets the edit privilege of each when an administrator.</summary>
		public ArrayList Reports(CUser user)
		{
			ArrayList res = new ArrayList();
			lock (m_Lock)
				foreach (CCubeReport r in m_Reports)
				{
					r.UserPrivileges = new List<Guid>();
					if (user.UserType == EUserType.Administrator || user.UserType == EUserType.SuperAdmin)
						r.UserPrivileges.Add(PolicyConstants.PrivilegeId_ReportEdit);
					res.Add(r);
				}
			return res;
		}

		public void SaveReport(CCubeReport report)
		{
			report.IsJustCreated = false;
			lock (m_Lock)
			{
				int i = m_Reports.FindIndex(x => x.Id == report.Id);
				if (i < 0) m_Reports.Add(report); else m_Reports[i] = report;
			}
		}

		/// <summary>
		/// Runs a report's SQL on the call records: each item of its filter gives its value as @Code
		/// (dates and times as "yyyy-MM-dd HH:mm:ss" text like CallDate, ids as text), and a set gives a
		/// table named by its code (Id) of the values chosen (none yet: empty).
		/// </summary>
		public DataTable RunReport(CCubeReportSQL report)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			Dictionary<string, ICollection> sets = new Dictionary<string, ICollection>();
			foreach (CCubeReportFilterItem i in report.Filter.Items)
			{
				if (String.IsNullOrEmpty(i.Code)) continue;
				object v = i.FilterElement;
				if (v is Array || i.FilterType.ToString().EndsWith("Set")) { sets[i.Code] = v as Array ?? new object[0]; continue; }
				if (v is DateTime) v = ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				else if (v is Guid) v = v.ToString();
				else if (v is bool) v = (bool)v ? 1 : 0;
				parameters[i.Code] = v;
			}
			return RunCallsSql(report.SQLText, parameters, null, sets);
		}

		/// <summary>The call journal of the call centre: the calls of the filter, newest last.</summary>
		public DataTable CallJournal(CCallCenterFilter f)
		{
			DataTable t = new DataTable("journal");
			t.Columns.Add("Id", typeof(Guid));
			t.Columns.Add("ConnType", typeof(string));
			t.Columns.Add("DateTimeStart", typeof(DateTime));
			t.Columns.Add("AbonentNumber", typeof(string));
			t.Columns.Add("Task", typeof(string));
			t.Columns.Add("Operator", typeof(string));
			t.Columns.Add("LenTime", typeof(int));
			t.Columns.Add("IsRecorded", typeof(int));
			t.Columns.Add("IdRecDir", typeof(int));
			t.Columns.Add("IdChain", typeof(Guid));
			t.Columns.Add("ALineNum", typeof(string));
			t.Columns.Add("BLineNum", typeof(string));
			t.Columns.Add("HasComment", typeof(int));
			foreach (CallRecord c in Calls(f.DateStart, f.DateStop, f.Operator, f.Task))
			{
				string comment;
				lock (m_Lock) m_CallComments.TryGetValue(c.Id, out comment);
				if (!InTime(c.Start, f.TimeStart, f.TimeStop)) continue;
				if (c.TalkSec < f.Length.TotalSeconds) continue;
				if (!String.IsNullOrEmpty(f.AbonentNumber) && c.Number.IndexOf(f.AbonentNumber, StringComparison.OrdinalIgnoreCase) < 0) continue;
				if ((f.ConnectionType == 1 && !c.Incoming) || (f.ConnectionType == 2 && c.Incoming) || f.ConnectionType == 3) continue;
				if (!String.IsNullOrEmpty(f.Comment) && (comment ?? "").IndexOf(f.Comment, StringComparison.OrdinalIgnoreCase) < 0) continue;
				TaskProject project = null;
				Task task = CCTasks().GetById(c.TaskId);
				if (task != null) project = CCProjects().Find(p => p.Id == task.IdProject);
				t.Rows.Add(c.Id, c.Incoming ? "in" : "out", c.Start, c.Number, (project == null ? "" : project.Name + ". ") + c.TaskName,
					c.OperatorName, c.TalkSec, c.RecordFile.Length > 0 ? 1 : 0, 0, c.Id,
					c.Number, "", comment == null ? 0 : 1);
			}
			return t;
		}

		public string CallComment(Guid id)
		{
			string c;
			lock (m_Lock) return m_CallComments.TryGetValue(id, out c) ? c : "";
		}

		public void WriteClientLog(string log, string text)
		{
			lock (m_Lock) m_ClientLog.Add(log + ": " + text);
		}
		#endregion

		#region reports
		private readonly CounterCollection m_Counters = new CounterCollection();

		public CounterCollection Counters()
		{
			CounterCollection res = new CounterCollection();
			lock (m_Lock) res.AddRange(m_Counters);
			return res;
		}

		/// <summary>A new counter starts at its reset value.</summary>
		public void CreateCounter(CCounter c)
		{
			c.Value = c.ResetValue;
			c.DateCreation = DateTime.Now;
			lock (m_Lock) m_Counters.Add(c);
		}

		public void DeleteCounters(ArrayList ids)
		{
			lock (m_Lock) m_Counters.RemoveAll(c => ids.Contains(c.Id));
		}

		/// <summary>Puts a counter back to the reset value the client gives.</summary>
		public void ResetCounter(CCounter c)
		{
			lock (m_Lock)
			{
				CCounter mine = m_Counters.GetById(c.Id);
				if (mine == null) return;
				mine.ResetValue = c.ResetValue;
				mine.Value = c.ResetValue;
			}
		}

		public void RenameCounter(CCounter c)
		{
			lock (m_Lock)
			{
				CCounter mine = m_Counters.GetById(c.Id);
				if (mine == null) return;
				mine.Name = c.Name;
				mine.Description = c.Description;
			}
		}

		/// <summary>
		/// The calls of a task whose talk script took down an answer on the card (the option of the
		/// index, -1 any), in the dates and hours, of the operator (an empty id: all) and the number.
		/// </summary>
		public DataSet TalkResultsJournal(Guid idtask, DateTime startdate, DateTime stopdate, DateTime starttime, DateTime stoptime, Guid iduser, string number, Guid idcard, int index)
		{
			DataTable t = new DataTable("journal");
			t.Columns.Add("IdChain", typeof(Guid));
			t.Columns.Add("Number", typeof(string));
			t.Columns.Add("FullName", typeof(string));
			t.Columns.Add("CallTime", typeof(DateTime));
			t.Columns.Add("Length", typeof(DateTime));
			t.Columns.Add("Info", typeof(string));
			t.Columns.Add("IsRecorded", typeof(int));
			t.Columns.Add("ALineNum", typeof(string));
			t.Columns.Add("BLineNum", typeof(string));
			t.Columns.Add("IdRecDir", typeof(int));
			t.Columns.Add("Id", typeof(Guid));
			List<TalkResult> results;
			lock (m_Lock) results = new List<TalkResult>(m_TalkResults);
			foreach (TalkResult r in results)
			{
				CallRecord c = r.Call;
				if (c == null || c.TaskId != idtask || r.Card != idcard || (index >= 0 && r.Index != index)) continue;
				if (c.Start < startdate.Date || c.Start >= stopdate.Date.AddDays(1) || !InTime(c.Start, starttime, stoptime)) continue;
				if ((iduser != Guid.Empty && c.OperatorId != iduser) || (!String.IsNullOrEmpty(number) && c.Number.IndexOf(number, StringComparison.OrdinalIgnoreCase) < 0)) continue;
				t.Rows.Add(c.Id, c.Number, c.OperatorName, c.Start, new DateTime(1, 1, 1).AddSeconds(c.TalkSec), r.Value, c.RecordFile.Length > 0 ? 1 : 0, c.Number, "", 0, c.Id);
			}
			DataSet ds = new DataSet();
			ds.Tables.Add(t);
			return ds;
		}

		/// <summary>The answers taken down on a card in the calls of a task and of the filter (its dates, hours, operator, number).</summary>
		private List<TalkResult> TalkResults(Guid idtask, Guid idcard, CTaskStatData f)
		{
			List<TalkResult> res = new List<TalkResult>();
			lock (m_Lock)
				foreach (TalkResult r in m_TalkResults)
				{
					CallRecord c = r.Call;
					if (c == null || c.TaskId != idtask || r.Card != idcard) continue;
					if (c.Start < f.StartDate.Date || c.Start >= f.StopDate.Date.AddDays(1) || !InTime(c.Start, f.StartTime, f.StopTime)) continue;
					if ((f.UserId != null && f.UserId.Id != Guid.Empty && c.OperatorId != f.UserId.Id)
						|| (!String.IsNullOrEmpty(f.Number) && c.Number.IndexOf(f.Number, StringComparison.OrdinalIgnoreCase) < 0)) continue;
					res.Add(r);
				}
			return res;
		}

		/// <summary>A question's answers: for a choice {option index, count} by index; for a text question {who took it down, the text}.</summary>
		public ArrayList TalkCardResult(Guid idtask, Guid idcard, lanvaria.Service.ScriptLogicSpace.EObjectH type, CTaskStatData f)
		{
			ArrayList res = new ArrayList();
			List<TalkResult> results = TalkResults(idtask, idcard, f);
			if (type == lanvaria.Service.ScriptLogicSpace.EObjectH.OH_DlgText)
			{
				foreach (TalkResult r in results) res.Add(new object[] { r.Call.OperatorName, r.Value });
				return res;
			}
			SortedDictionary<int, int> counts = new SortedDictionary<int, int>();
			foreach (TalkResult r in results) counts[r.Index] = (counts.ContainsKey(r.Index) ? counts[r.Index] : 0) + 1;
			foreach (KeyValuePair<int, int> kv in counts) res.Add(new object[] { kv.Key, kv.Value });
			return res;
		}

		/// <summary>A form element's values {value, count}: a date box's date as a file time, any other element's option index or number.</summary>
		public ArrayList TalkFormStat(Guid idtask, Guid idelement, bool isdate, CTaskStatData f)
		{
			SortedDictionary<long, int> counts = new SortedDictionary<long, int>();
			foreach (TalkResult r in TalkResults(idtask, idelement, f))
			{
				long v = isdate ? DateTime.Parse(r.Value, CultureInfo.InvariantCulture).ToFileTime() : r.Index;
				counts[v] = (counts.ContainsKey(v) ? counts[v] : 0) + 1;
			}
			ArrayList res = new ArrayList();
			foreach (KeyValuePair<long, int> kv in counts) res.Add(new object[] { kv.Key, kv.Value });
			return res;
		}
		#endregion

		#region control events
		public ArrayList ControlEvents() { lock (m_Lock) return new ArrayList(m_ControlEvents); }

		public void SaveControlEvent(CCEBase e)
		{
			lock (m_Lock)
			{
				int i = m_ControlEvents.FindIndex(x => x.Id == e.Id);
				if (i < 0) m_ControlEvents.Add(e); else m_ControlEvents[i] = e;
			}
		}

		public void DeleteControlEvent(Guid id) { lock (m_Lock) m_ControlEvents.RemoveAll(x => x.Id == id); }

		public void SetControlEventActive(Guid id, bool active)
		{
			lock (m_Lock)
			{
				CCEBase e = m_ControlEvents.Find(x => x.Id == id);
				if (e != null) e.Active = active;
			}
		}

		/// <summary>
		/// The journal of the events fired on the call records of the filter: a predefined event fires on
		/// each call of its operators and tasks that breaks its rule (a missed call, a talk over the time
		/// limit, a wait compared with the value); an SQL event fires on each row its query gives on
		/// each of those calls (as the server checks it on each call it takes down), at the call's time.
		/// </summary>
		public DataTable ControlEventJournal(CCEJournalFilter f)
		{
			DataTable res = new DataTable("journal");
			res.Columns.Add("EventDateTime", typeof(DateTime));
			res.Columns.Add("EventName", typeof(string));
			res.Columns.Add("ValStr", typeof(string));
			res.Columns.Add("TaskName", typeof(string));
			res.Columns.Add("OperatorName", typeof(string));
			List<Guid> ops = f.Operators.ConvertAll(x => x.Id), tasks = f.Tasks.ConvertAll(x => x.Id);
			List<CallRecord> calls = Calls(f.DateStart, f.DateStop, ops, tasks).FindAll(c => InTime(c.Start, f.TimeStart, f.TimeStop));
			foreach (CCEBase e in ControlEvents())
			{
				if (!e.Active || (f.Events.Count > 0 && !f.Events.Exists(x => x.Id == e.Id))) continue;
				if (e is CCESQL)
				{
					CCESQL q = (CCESQL)e;
					foreach (CallRecord c in calls)
						foreach (DataRow row in RunCallsSql(q.SQLText, null, null, null, new List<CallRecord>() { c }).Rows)
							res.Rows.Add(c.Start, e.Name, Column(row, q.ValueColumnIndex), Column(row, q.TaskColumnIndex), Column(row, q.OperatorColumnIndex));
					continue;
				}
				foreach (CallRecord c in calls)
				{
					string value = Fires(e, c);
					if (value != null) res.Rows.Add(c.Start, e.Name, value, c.TaskName, c.OperatorName);
				}
			}
			return res;
		}

		private static bool InTime(DateTime t, DateTime start, DateTime stop)
		{
			if (start.TimeOfDay == stop.TimeOfDay) return true;
			return t.TimeOfDay >= start.TimeOfDay && t.TimeOfDay <= stop.TimeOfDay;
		}

		private static string Column(DataRow row, int index)
		{
			return index < 0 || index >= row.Table.Columns.Count ? "" : Convert.ToString(row[index], CultureInfo.InvariantCulture);
		}

		/// <summary>The value shown when the predefined event fires on the call, null when it does not.</summary>
		private static string Fires(CCEBase e, CallRecord c)
		{
			CCEOperatorAction oa = e as CCEOperatorAction;
			if (oa != null && ((oa.Operators.Count > 0 && !oa.Operators.Contains(c.OperatorId)) || (oa.Tasks.Count > 0 && !oa.Tasks.Contains(c.TaskId))))
				return null;
			CCETaskValue tv = e as CCETaskValue;
			if (tv != null && tv.Tasks.Count > 0 && !tv.Tasks.Contains(c.TaskId)) return null;
			switch ((ECEPredefined)e.Type2)
			{
				case ECEPredefined.CCEPredefined_CallMissed:
					return c.Answered ? null : c.Number;
				case ECEPredefined.CCEPredefined_MaxTMLTimeExceed:
					return c.TalkSec > ((CCEOperatorTimeExceed)e).TimeLimit ? c.TalkSec.ToString(CultureInfo.InvariantCulture) : null;
				case ECEPredefined.CCEPredefined_TaskQueueTimeSecMore:
					return Compare(c.WaitSec, tv.Compare, tv.Value) ? c.WaitSec.ToString(CultureInfo.InvariantCulture) : null;
				default:
					// The other rules watch states and counts the call records do not hold.
					return null;
			}
		}

		private static bool Compare(double a, ECompareType t, double b)
		{
			switch (t)
			{
				case ECompareType.ctLower: return a < b;
				case ECompareType.ctLowerEqual: return a <= b;
				case ECompareType.ctEqual: return a == b;
				case ECompareType.ctHigherEqual: return a >= b;
				case ECompareType.ctHigher: return a > b;
				default: return a != b;
			}
		}
		#endregion
	}

	public partial class ClientHandler
	{
		#region operators, projects, tasks
		public void CC_GetOperatorsAndGroups(out CallCenterGroupItemCollection groups, out CallCenterOperatorItemCollection operators)
		{
			RequireLogin();
			groups = Server.CCGroups();
			operators = Server.CCOperators();
		}

		public List<TaskProject> CallCenter_Project_GetAll()
		{
			RequireLogin();
			return Server.CCProjects();
		}

		public TaskItemCollection CallTask_GetAll()
		{
			RequireLogin();
			return Server.CCTasks();
		}

		public GuidStringItemCollection CallTask_GetViewedGS(bool withprojects)
		{
			RequireLogin();
			GuidStringItemCollection res = new GuidStringItemCollection();
			foreach (Task t in Server.CCTasks()) res.Add(new CGuidString(t.Id, t.Name));
			return res;
		}
		#endregion

		#region control events
		public ArrayList CallCenter_Events_GetAll()
		{
			RequireLogin();
			return Server.ControlEvents();
		}

		public void CallCenter_Events_Save(CCEBase cevent)
		{
			RequireLogin();
			Server.SaveControlEvent(cevent);
		}

		public void CallCenter_Events_Delete(Guid id)
		{
			RequireLogin();
			Server.DeleteControlEvent(id);
		}

		public void CallCenter_Events_ChangeActive(Guid id, bool active)
		{
			RequireLogin();
			Server.SetControlEventActive(id, active);
		}

		public DataTable CallCenter_Events_GetJournal(CCEJournalFilter filter)
		{
			RequireLogin();
			return Server.ControlEventJournal(filter);
		}

		public void CallCenter_EventSQL_Check(string sql, out DataTable result, out Exception error)
		{
			RequireLogin();
			result = null;
			error = null;
			// An empty query (a new event's data page checks it on showing) runs nothing: no result, no error.
			try { if (sql.Trim() != "") result = Server.RunCallsSql(sql, null); }
			catch (Exception ex) { error = new Exception(ex.Message); }
		}
		#endregion

		#region indicators
		public ArrayList CallCenter_Indicator_GetAll()
		{
			return Server.Indicators(Current.User);
		}

		public void CallCenter_Indicator_Save(CCubeIndicator indicator)
		{
			RequireLogin();
			Server.SaveIndicator(indicator);
		}

		public void CallCenter_IndicatorSQL_Check(CCubeIndicator indicator, ref DataTable result, ref Exception error)
		{
			RequireLogin();
			try { result = Server.RunCallsSql(((CCubeIndicatorSQL)indicator.Parameters).SQLText, new Dictionary<string, object>() { { "IntervalMinutes", 10 }, { "IntervalCount", 200 } }); error = null; }
			catch (Exception ex) { result = null; error = new Exception(ex.Message); }
		}

		public void CallCenter_IndicatorSQL_Exec(CCubeIndicator indicator, IndicatorExecParams execparams, ref ArrayList answer, ref Exception error)
		{
			RequireLogin();
			try { answer = Server.RunIndicator(indicator, execparams); error = null; }
			catch (Exception ex) { error = new Exception(ex.Message); }
		}

		public ArrayList CallCenter_Category_GetCollection(ECallCenterCategory category)
		{
			RequireLogin();
			return Server.Category(category);
		}
		#endregion

		#region statistics
		public ArrayList CallCenter_Report_GetAll()
		{
			return Server.Reports(Current.User);
		}

		public void CallCenter_Report_Save(CCubeReport report)
		{
			RequireLogin();
			Server.SaveReport(report);
		}

		public void CallCenter_ReportSQL_Exec(CCubeReportSQL report, ref DataTable result, ref Exception error)
		{
			RequireLogin();
			try { result = Server.RunReport(report); error = null; }
			catch (Exception ex) { result = null; error = new Exception(ex.Message); }
		}

		/// <summary>This server has no database of its own, so it has no stored procedures to run.</summary>
		public void CallCenter_ReportStoredProc_Exec(CCubeReportSQL report, ref DataTable result, ref Exception error)
		{
			RequireLogin();
			result = null;
			error = new Exception("No stored procedure " + report.SQLText + " on this server");
		}

		public ArrayList CallCenter_ReportSQL_GetUserFilterData(string sql)
		{
			RequireLogin();
			ArrayList res = new ArrayList();
			foreach (DataRow r in Server.RunCallsSql(sql, null).Rows) res.Add(r.ItemArray);
			return res;
		}

		public DataTable CallCenter_GetJournal(CCallCenterFilter filter)
		{
			RequireLogin();
			return Server.CallJournal(filter);
		}

		public string OfficeStat_GetComment(Guid idconnection)
		{
			RequireLogin();
			return Server.CallComment(idconnection);
		}

		public void Log_Write(string log, string text)
		{
			RequireLogin();
			Server.WriteClientLog(log, text);
		}
		#endregion

		#region reports
		public CounterCollection CallCenter_Counters_GetAll()
		{
			RequireLogin();
			return Server.Counters();
		}

		public void CallCenter_Counters_Create(CCounter counter)
		{
			RequireLogin();
			Server.CreateCounter(counter);
		}

		public void CallCenter_Counters_Delete(ArrayList ids)
		{
			RequireLogin();
			Server.DeleteCounters(ids);
		}

		public void CallCenter_Counters_Reset(CCounter counter)
		{
			RequireLogin();
			Server.ResetCounter(counter);
		}

		public void CallCenter_Counters_ModifyText(CCounter counter)
		{
			RequireLogin();
			Server.RenameCounter(counter);
		}

		public Task CallTask_Get(Guid id)
		{
			RequireLogin();
			return Server.CCTasks().GetById(id);
		}

		public ArrayList CallCenter_GetTalkCardResult_Simple(Guid idtask, Guid idcard, lanvaria.Service.ScriptLogicSpace.EObjectH type, CTaskStatData filter)
		{
			RequireLogin();
			return Server.TalkCardResult(idtask, idcard, type, filter);
		}

		/// <summary>An element's answers: the element's id is the card of the talk results (the form's id narrows no further).</summary>
		public ArrayList CallCenter_GetTalkFormStat(Guid idtask, Guid idform, Guid idelement, int type, CTaskStatData filter)
		{
			RequireLogin();
			return Server.TalkFormStat(idtask, idelement, type == (int)lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.EFormObject.DateBox, filter);
		}

		public void CallCenter_TalkResultsFilterJournal(ref DataSet journal, Guid idtask, DateTime startdate, DateTime stopdate, DateTime starttime, DateTime stoptime,
			Guid iduser, string number, bool showefforts, Guid idcard, int index, int type)
		{
			RequireLogin();
			journal = Server.TalkResultsJournal(idtask, startdate, stopdate, starttime, stoptime, iduser, number, idcard, index);
		}
		#endregion

		#region the user's settings
		public byte[] UserSetting_Get(string name)
		{
			return Server.UserSetting(Current.User.ID, name);
		}

		public void UserSetting_Save(string name, byte[] value)
		{
			Server.SaveUserSetting(Current.User.ID, name, value);
		}
		#endregion
	}
}
