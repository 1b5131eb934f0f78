// Stand-in for the product's telephony server: the calls of the client's Office screens (staff
// board, clients, forwarding, notifications log, statistics, scheduler, mobile control). What
// clients save is kept in memory and given back; the records the real server collects from
// telephony (calls, mobile calls) come from the data file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		#region staff board
		public GuidStringItemCollection Info_GetAllGroupsGS()
		{
			RequireLogin();
			return Server.GetGroups();
		}

		public ObjectPersonalItemCollection OfficePersonal_GetObjects()
		{
			RequireLogin();
			return Server.PersonalObjects();
		}

		public bool OfficePersonal_SetFilter(Hashtable filter)
		{
			Server.SetPersonalFilter(Current, filter);
			return true;
		}
		#endregion

		#region clients
		public void OfficeClients_Clients_GetAllForUser(ref ClientCollection clients, ref ClientGroupCollection groups, ref ClientContactTypeCollection contacttypes)
		{
			Guid user = Current.User.ID;
			clients = Server.Clients.FindAll(c => c.OwnerUserId == Guid.Empty || c.OwnerUserId == user);
			groups = Server.ClientGroups.FindAll(g => true);
			foreach (CClientGroupInfo g in groups)
			{
				g.Clients = new ClientCollection();
				g.Clients.AddRange(clients.FindAll(c => c.Groups.Contains(g.Id)));
			}
			contacttypes = Server.ContactTypes.FindAll(t => true);
		}

		public void OfficeClients_Clients_Save(CClientInfo client)
		{
			RequireLogin();
			Server.ClientsSave(client);
		}

		public void OfficeClients_Clients_Delete(ArrayList ids)
		{
			RequireLogin();
			Server.Clients.Delete(ids);
		}

		public ClientGroupCollection OfficeClients_Group_GetAll()
		{
			RequireLogin();
			return Server.ClientGroups.FindAll(g => true);
		}

		public void OfficeClients_Group_Save(CClientGroupInfo group)
		{
			RequireLogin();
			Server.ClientGroups.Save(group);
		}

		public void OfficeClients_Group_Delete(ArrayList ids)
		{
			RequireLogin();
			Server.ClientGroups.Delete(ids);
		}

		public ClientContactTypeCollection OfficeClients_ContactType_GetAll()
		{
			RequireLogin();
			return Server.ContactTypes.FindAll(t => true);
		}

		public void OfficeClients_ContactType_Save(CClientContactType type)
		{
			RequireLogin();
			Server.ContactTypes.Save(type);
		}

		public void OfficeClients_ContactTypes_Delete(ArrayList ids)
		{
			RequireLogin();
			Server.ContactTypes.Delete(ids);
		}

		public void OfficeClients_GetJournal(Guid idclient, IStatFilter filter, ref DataSet journal)
		{
			RequireLogin();
			journal = Server.ClientJournal(idclient, filter);
		}

		public ClientHistoryCollection OfficeClients_History_GetAllForClient(Guid idclient, DateTime start, DateTime stop)
		{
			RequireLogin();
			return Server.ClientNotes.FindAll(n => n.ClientId == idclient && n.CreationDateTime >= start && n.CreationDateTime <= stop);
		}

		public void OfficeClients_History_Add(CClientHistoryString note)
		{
			RequireLogin();
			Server.ClientNotes.Save(note);
		}

		public void OfficeClients_History_Delete(ArrayList ids)
		{
			RequireLogin();
			Server.ClientNotes.Delete(ids);
		}

		/// <summary>No conference server stands behind this server: the invitation goes nowhere.</summary>
		public void Conf_Invite(string xml)
		{
			RequireLogin();
		}
		#endregion

		#region forwarding
		public ArrayList Redirect_GetAll()
		{
			Guid user = Current.User.ID;
			return new ArrayList(Server.RedirectRules.FindAll<List<CRedirectRule>>(r => r.UserId == user));
		}

		public void Redirect_SaveRule(CRedirectRule rule)
		{
			RequireLogin();
			Server.RedirectRules.Save(rule);
		}

		public void Redirect_SetEnabled(Guid idrule, bool enabled)
		{
			RequireLogin();
			CRedirectRule r = Server.RedirectRules.Get(idrule);
			if (r != null) { r.Enabled = enabled; r.CurrentState = enabled ? ERedirectState.Enabled : ERedirectState.Disabled; }
		}

		public void Redirect_DeleteRules(ArrayList ids)
		{
			RequireLogin();
			Server.RedirectRules.Delete(ids);
		}

		public void Info_GetAllUsersAndGroupsSimple(ref ArrayList users, ref ArrayList groups)
		{
			RequireLogin();
			Server.UsersAndGroupsSimple(out users, out groups);
		}
		#endregion

		#region notifications log (cabinet)
		public CNotifyLogRecordItemCollection NotifyLog_GetDataByParams(DateTime datestart, DateTime datestop, DateTime timestart, DateTime timestop, ENotifyLogType type, string sender, string text)
		{
			return Server.NotifyLog(Current.User.ID, datestart, datestop, timestart, timestop, type, sender, text);
		}

		public void NotifyLog_DeleteItems(ArrayList ids)
		{
			RequireLogin();
			Server.NotifyLogDelete(Current.User.ID, ids);
		}
		#endregion

		#region scheduler
		public CScheduleTaskCollection OfficeScheduler_GetTasksByUser()
		{
			ArrayList mine = Server.UsersControlledBy(Current.User.ID, true);
			return Server.ScheduleTasks.FindAll<CScheduleTaskCollection>(t => mine.Contains(t.Director.Id) || mine.Contains(t.Executor.Id));
		}

		public void OfficeScheduler_TaskSave(CScheduleTask task)
		{
			RequireLogin();
			Server.ScheduleTasks.Save(task);
		}

		public ArrayList Admin_UserGroup_GetUsersControlsDB(Guid iduser, bool withself)
		{
			RequireLogin();
			return Server.UsersControlledBy(iduser, withself);
		}
		#endregion

		#region mobile control
		public MobileJournalRecordCollection MobileControl_Journal_Get(CMobileControlFilter filter)
		{
			RequireLogin();
			return Server.MobileJournal(filter);
		}

		public MobileMaskCollection MobileControl_MaskDenied_GetAll()
		{
			RequireLogin();
			return Server.MasksDenied.FindAll<MobileMaskCollection>(m => true);
		}

		public void MobileControl_MaskDenied_Save(CMobileMask mask)
		{
			RequireLogin();
			Server.MasksDenied.Save(mask);
		}

		public void MobileControl_MaskDenied_Delete(Guid id)
		{
			RequireLogin();
			Server.MasksDenied.Delete(new Guid[] { id });
		}

		public MobileMaskCollection MobileControl_MaskFree_GetAll()
		{
			RequireLogin();
			return Server.MasksFree.FindAll<MobileMaskCollection>(m => true);
		}

		public void MobileControl_MaskFree_Save(CMobileMask mask)
		{
			RequireLogin();
			Server.MasksFree.Save(mask);
		}

		public void MobileControl_MaskFree_Delete(Guid id)
		{
			RequireLogin();
			Server.MasksFree.Delete(new Guid[] { id });
		}
		#endregion

		#region statistics
		public ArrayList Info_GetAllPBXNumbersInString()
		{
			RequireLogin();
			return Server.PbxNumbers();
		}

		public ArrayList OfficeStat_GetData(StatFilter filter, EStatisticsViewMode mode, EStatisticsViewValue value)
		{
			RequireLogin();
			return Server.OfficeStatData(filter, mode, value);
		}

		public DataSet OfficeStat_GetScale(StatFilter filter, ref int min, ref int max)
		{
			RequireLogin();
			return Server.OfficeStatScale(filter, out min, out max);
		}

		public DataSet OfficeStat_GetJournal(StatFilter filter)
		{
			RequireLogin();
			return Server.OfficeStatJournal(filter);
		}
		#endregion
	}

	public partial class StandInServer
	{
		#region staff board
		private readonly Dictionary<Session, Hashtable> m_PersonalFilters = new Dictionary<Session, Hashtable>();

		public GuidStringItemCollection GetGroups()
		{
			GuidStringItemCollection res = new GuidStringItemCollection();
			foreach (CUserGroup g in m_Groups) res.Add(new CGuidString(g.ID, g.Name));
			return res;
		}

		/// <summary>A user's number a board object, in its user's group; Ready while the user has a session, else Disconnected.</summary>
		public ObjectPersonalItemCollection PersonalObjects()
		{
			ObjectPersonalItemCollection res = new ObjectPersonalItemCollection();
			lock (m_Lock)
			{
				foreach (UserRecord r in m_Users.Values)
				{
					CObjectPersonal o = new CObjectPersonal();
					o.Number = new CGuidString(r.User.ID, r.Number);
					o.Description = r.User.NonEmptyName;
					if (r.User.ParentGroup != null) o.Department = new CGuidString(r.User.ParentGroup.ID, r.User.ParentGroup.Name);
					o.UserState = m_Sessions.Exists(s => s.User.ID == r.User.ID) ? EUserState.Ready : EUserState.Disconnected;
					res.Add(o);
				}
			}
			return res;
		}

		public void SetPersonalFilter(Session s, Hashtable filter)
		{
			lock (m_Lock) m_PersonalFilters[s] = filter;
		}
		#endregion

		#region clients
		/// <summary>What clients save of one kind, by id, kept in memory.</summary>
		public class Store<T>
		{
			private readonly List<T> m_Items = new List<T>();
			private readonly Func<T, Guid> m_Id;

			public Store(Func<T, Guid> id)
			{
				m_Id = id;
			}

			/// <summary>The items that match, in a list of the type the client takes.</summary>
			public L FindAll<L>(Predicate<T> match) where L : List<T>, new()
			{
				L res = new L();
				lock (m_Items) res.AddRange(m_Items.FindAll(match));
				return res;
			}

			public T Get(Guid id)
			{
				lock (m_Items) return m_Items.Find(x => m_Id(x) == id);
			}

			/// <summary>Adds the item, or replaces the one with its id.</summary>
			public void Save(T item)
			{
				lock (m_Items)
				{
					int i = m_Items.FindIndex(x => m_Id(x) == m_Id(item));
					if (i >= 0) m_Items[i] = item;
					else m_Items.Add(item);
				}
			}

			public void Delete(ICollection ids)
			{
				lock (m_Items)
					foreach (object id in ids) m_Items.RemoveAll(x => m_Id(x).Equals(id));
			}
		}

		public class ClientStore : Store<CClientInfo>
		{
			public ClientStore() : base(c => c.Id) { }
			public ClientCollection FindAll(Predicate<CClientInfo> match) { return FindAll<ClientCollection>(match); }
		}

		public class ClientGroupStore : Store<CClientGroupInfo>
		{
			public ClientGroupStore() : base(g => g.Id) { }
			public ClientGroupCollection FindAll(Predicate<CClientGroupInfo> match) { return FindAll<ClientGroupCollection>(match); }
		}

		public class ContactTypeStore : Store<CClientContactType>
		{
			public ContactTypeStore() : base(t => t.Id) { }
			public ClientContactTypeCollection FindAll(Predicate<CClientContactType> match) { return FindAll<ClientContactTypeCollection>(match); }
		}

		public class NoteStore : Store<CClientHistoryString>
		{
			public NoteStore() : base(n => n.Id) { }
			public ClientHistoryCollection FindAll(Predicate<CClientHistoryString> match) { return FindAll<ClientHistoryCollection>(match); }
		}

		public readonly ClientStore Clients = new ClientStore();
		public readonly ClientGroupStore ClientGroups = new ClientGroupStore();
		public readonly ContactTypeStore ContactTypes = new ContactTypeStore();
		public readonly NoteStore ClientNotes = new NoteStore();

		/// <summary>Saves a client; a group it names that was renamed or deleted meanwhile is taken as the server holds it.</summary>
		public void ClientsSave(CClientInfo client)
		{
			ClientGroupCollection groups = new ClientGroupCollection();
			foreach (CClientGroupInfo g in client.Groups)
			{
				CClientGroupInfo held = g == null ? null : ClientGroups.Get(g.Id);
				if (held != null) groups.Add(held);
			}
			client.Groups = groups;
			Clients.Save(client);
		}
		#endregion

		#region calls (collected from telephony: the data file's call records)
		/// <summary>A call as the telephony records it: from A to B, when, how long, recorded or not.</summary>
		public class OfficeCall
		{
			public Guid Id;
			public DateTime Start;
			public int Length;
			public string A;
			public string B;
			public bool Recorded;
			public int RecDir;
		}

		private readonly List<OfficeCall> m_OfficeCalls = new List<OfficeCall>();

		/// <summary>call|&lt;start yyyy-MM-dd HH:mm:ss&gt;|&lt;seconds&gt;|&lt;number A (caller)&gt;|&lt;number B&gt;|&lt;recorded 0/1&gt;</summary>
		private void LoadOffice(string[] f)
		{
			switch (f[0])
			{
				case "notify":
					LoadNotify(f);
					break;
				case "mobilecall":
					LoadMobileCall(f);
					break;
				case "call":
					m_OfficeCalls.Add(new OfficeCall()
					{
						Id = IdOf("call:" + String.Join("|", f)),
						Start = DateTime.ParseExact(f[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
						Length = int.Parse(f[2]),
						A = f[3],
						B = f[4],
						Recorded = f[5] == "1",
					});
					break;
			}
		}

		/// <summary>The calls on the filter's days, in its hours of the day.</summary>
		public List<OfficeCall> CallsIn(IStatFilter filter)
		{
			TimeSpan from = filter.StartTime.TimeOfDay, to = filter.StopTime.TimeOfDay;
			return m_OfficeCalls.FindAll(c => c.Start.Date >= filter.StartDate.Date && c.Start.Date <= filter.StopDate.Date
				&& c.Start.TimeOfDay >= from && c.Start.TimeOfDay <= to);
		}

		/// <summary>The user whose internal number this is, or null.</summary>
		public UserRecord UserOfNumber(string number)
		{
			foreach (UserRecord r in m_Users.Values)
				if (r.Number == number) return r;
			return null;
		}

		/// <summary>
		/// The calls with any of the client's numbers, by the filter (and its operator), as the
		/// journal's table: outgoing (0) when the office called the client, else incoming (1).
		/// </summary>
		public DataSet ClientJournal(Guid idclient, IStatFilter filter)
		{
			DataTable t = new DataTable("Journal");
			t.Columns.Add("Id", typeof(Guid));
			t.Columns.Add("TimeStart", typeof(DateTime));
			t.Columns.Add("Direction", typeof(int));
			t.Columns.Add("Length", typeof(int));
			t.Columns.Add("OperatorStr", typeof(string));
			t.Columns.Add("IsRecorded", typeof(int));
			t.Columns.Add("ALineNum", typeof(string));
			t.Columns.Add("BLineNum", typeof(string));
			t.Columns.Add("IdRecDir", typeof(int));
			DataSet ds = new DataSet();
			ds.Tables.Add(t);
			CClientInfo client = Clients.Get(idclient);
			if (client == null) return ds;
			List<string> numbers = client.Contacts.ConvertAll(c => c.Content);
			Guid op = filter.Operator == null ? Guid.Empty : filter.Operator.Id;
			foreach (OfficeCall c in CallsIn(filter))
			{
				bool incoming = numbers.Contains(c.A);
				if (!incoming && !numbers.Contains(c.B)) continue;
				UserRecord u = UserOfNumber(incoming ? c.B : c.A);
				if (op != Guid.Empty && (u == null || u.User.ID != op)) continue;
				t.Rows.Add(c.Id, c.Start, incoming ? 1 : 0, c.Length, u == null ? "" : u.User.NonEmptyName, c.Recorded ? 1 : 0, c.A, c.B, c.RecDir);
			}
			return ds;
		}
		#endregion

		#region forwarding
		public readonly Store<CRedirectRule> RedirectRules = new Store<CRedirectRule>(r => r.Id);

		/// <summary>The users in short, and the groups with their users.</summary>
		public void UsersAndGroupsSimple(out ArrayList users, out ArrayList groups)
		{
			users = new ArrayList();
			groups = new ArrayList();
			Dictionary<Guid, CGroupSimple> byid = new Dictionary<Guid, CGroupSimple>();
			foreach (CUserGroup g in m_Groups)
			{
				CGroupSimple gs = new CGroupSimple() { Id = g.ID, Name = g.Name };
				byid[g.ID] = gs;
				groups.Add(gs);
			}
			foreach (UserRecord r in m_Users.Values)
			{
				CUserSimple u = new CUserSimple() { Id = r.User.ID, Name = r.User.NonEmptyName, HasGroup = r.User.ParentGroup != null };
				if (r.User.ParentGroup != null)
				{
					u.DepartmentName = r.User.ParentGroup.Name;
					byid[r.User.ParentGroup.ID].Users.Add(u);
				}
				users.Add(u);
			}
		}
		#endregion

		#region notifications log (cabinet)
		/// <summary>The notices the server showed to each user (the data file's notify records).</summary>
		private readonly List<KeyValuePair<Guid, CNotifyLogRecord>> m_NotifyLog = new List<KeyValuePair<Guid, CNotifyLogRecord>>();

		/// <summary>notify|&lt;login&gt;|&lt;yyyy-MM-dd HH:mm:ss&gt;|&lt;ENotifyLogType&gt;|&lt;sender&gt;|&lt;text&gt;</summary>
		private void LoadNotify(string[] f)
		{
			CNotifyLogRecord r = new CNotifyLogRecord();
			r.Id = IdOf("notify:" + String.Join("|", f));
			r.NotifyDateTime = DateTime.ParseExact(f[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			r.LogType = (ENotifyLogType)Enum.Parse(typeof(ENotifyLogType), f[3]);
			r.TextSender = f[4];
			r.TextInfo = f[5];
			m_NotifyLog.Add(new KeyValuePair<Guid, CNotifyLogRecord>(IdOf("user:" + f[1]), r));
		}

		public CNotifyLogRecordItemCollection NotifyLog(Guid user, DateTime datestart, DateTime datestop, DateTime timestart, DateTime timestop, ENotifyLogType type, string sender, string text)
		{
			CNotifyLogRecordItemCollection res = new CNotifyLogRecordItemCollection();
			lock (m_Lock)
				foreach (KeyValuePair<Guid, CNotifyLogRecord> e in m_NotifyLog)
				{
					CNotifyLogRecord r = e.Value;
					if (e.Key != user || r.NotifyDateTime.Date < datestart.Date || r.NotifyDateTime.Date > datestop.Date) continue;
					if (r.NotifyDateTime.TimeOfDay < timestart.TimeOfDay || r.NotifyDateTime.TimeOfDay > timestop.TimeOfDay) continue;
					if (type != ENotifyLogType.nltNone && (r.LogType & type) == 0) continue;
					if (!String.IsNullOrEmpty(sender) && r.TextSender != sender) continue;
					if (!String.IsNullOrEmpty(text) && r.TextInfo.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) < 0) continue;
					res.Add(r);
				}
			return res;
		}

		public void NotifyLogDelete(Guid user, ArrayList ids)
		{
			lock (m_Lock) m_NotifyLog.RemoveAll(e => e.Key == user && ids.Contains(e.Value.Id));
		}
		#endregion

		#region scheduler
		public readonly Store<CScheduleTask> ScheduleTasks = new Store<CScheduleTask>(t => t.Id);

		/// <summary>The users a user controls: an administrator every user, any other user none but himself (withself).</summary>
		public ArrayList UsersControlledBy(Guid iduser, bool withself)
		{
			ArrayList res = new ArrayList();
			UserRecord me = FindUser(iduser);
			bool admin = me != null && (me.User.UserType == EUserType.Administrator || me.User.UserType == EUserType.SuperAdmin);
			foreach (UserRecord r in m_Users.Values)
				if ((admin && r.User.ID != iduser) || (withself && r.User.ID == iduser)) res.Add(r.User.ID);
			return res;
		}
		#endregion

		#region mobile control
		public readonly Store<CMobileMask> MasksDenied = new Store<CMobileMask>(m => m.Id);
		public readonly Store<CMobileMask> MasksFree = new Store<CMobileMask>(m => m.Id);
		private readonly List<CMobileJournalRecord> m_MobileCalls = new List<CMobileJournalRecord>();

		/// <summary>mobilecall|&lt;start yyyy-MM-dd HH:mm:ss&gt;|&lt;login&gt;|&lt;mobile number&gt;|&lt;seconds&gt;|&lt;recorded 0/1&gt;</summary>
		private void LoadMobileCall(string[] f)
		{
			UserRecord u = FindUser(f[2]);
			m_MobileCalls.Add(new CMobileJournalRecord()
			{
				Id = IdOf("mobilecall:" + String.Join("|", f)),
				Start = DateTime.ParseExact(f[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
				UserId = u == null ? Guid.Empty : u.User.ID,
				UserName = u == null ? f[2] : u.User.NonEmptyName,
				OutNumber = f[3],
				Length = int.Parse(f[4]) / 86400.0,
				IsRecorded = f[5] == "1",
				ALineNum = u == null ? "" : u.Number,
				BLineNum = f[3],
			});
		}

		/// <summary>The mobile calls on the filter's days, in its hours, of its user (or all), to numbers holding its number.</summary>
		public MobileJournalRecordCollection MobileJournal(CMobileControlFilter filter)
		{
			MobileJournalRecordCollection res = new MobileJournalRecordCollection();
			TimeSpan from = filter.StartTime.TimeOfDay, to = filter.FinishTime.TimeOfDay;
			foreach (CMobileJournalRecord r in m_MobileCalls)
			{
				if (r.Start.Date < filter.StartDate.Date || r.Start.Date > filter.FinishDate.Date) continue;
				if (r.Start.TimeOfDay < from || r.Start.TimeOfDay > to) continue;
				if (filter.UserId != Guid.Empty && r.UserId != filter.UserId) continue;
				if (!String.IsNullOrEmpty(filter.Number) && r.OutNumber.IndexOf(filter.Number) < 0) continue;
				res.Add(r);
			}
			return res;
		}
		#endregion

		#region statistics (on the data file's call records)
		public ArrayList PbxNumbers()
		{
			ArrayList res = new ArrayList();
			foreach (UserRecord r in m_Users.Values) res.Add(r.Number);
			return res;
		}

		/// <summary>The calls of the filter: its days and hours, least length, numbers (internal, operator's, external); failed (unanswered) calls unless ShowFailed is 0.</summary>
		public List<OfficeCall> StatCalls(StatFilter filter)
		{
			string op = null;
			if (filter.Operator != null && filter.Operator.Id != Guid.Empty)
			{
				UserRecord u = FindUser(filter.Operator.Id);
				op = u == null ? "" : u.Number;
			}
			return CallsIn(filter).FindAll(c =>
				c.Length >= (int)filter.Length.TotalSeconds
				&& (String.IsNullOrEmpty(filter.Inner) || c.A == filter.Inner || c.B == filter.Inner)
				&& (op == null || c.A == op || c.B == op)
				&& (String.IsNullOrEmpty(filter.Outer) || c.A.Contains(filter.Outer) || c.B.Contains(filter.Outer))
				&& (filter.ShowFailed != 0 || c.Length > 0));
		}

		/// <summary>The internal side of a call (the number of a user), or "".</summary>
		private string InnerOf(OfficeCall c)
		{
			return UserOfNumber(c.A) != null ? c.A : UserOfNumber(c.B) != null ? c.B : "";
		}

		public ArrayList OfficeStatData(StatFilter filter, EStatisticsViewMode mode, EStatisticsViewValue value)
		{
			SortedDictionary<string, List<OfficeCall>> groups = new SortedDictionary<string, List<OfficeCall>>();
			Dictionary<string, CDateTimeGuidStringIntFloat> keys = new Dictionary<string, CDateTimeGuidStringIntFloat>();
			foreach (OfficeCall c in StatCalls(filter))
			{
				CDateTimeGuidStringIntFloat k = new CDateTimeGuidStringIntFloat();
				switch (mode)
				{
					case EStatisticsViewMode.svmByDay: k.DateTimeParam = c.Start.Date; k.StringParam = c.Start.ToString("yyyy-MM-dd"); break;
					case EStatisticsViewMode.svmByHour: k.StringParam = c.Start.Hour.ToString("00") + ":00"; break;
					case EStatisticsViewMode.svmByWeekDay: k.IntParam = ((int)c.Start.DayOfWeek + 6) % 7; k.StringParam = k.IntParam.ToString(); break;
					case EStatisticsViewMode.svmByOperator:
						UserRecord u = UserOfNumber(InnerOf(c));
						if (u == null) continue;
						k.GuidParam = u.User.ID; k.StringParam = u.User.NonEmptyName; break;
					case EStatisticsViewMode.svmByNumber: k.StringParam = InnerOf(c); break;
					default: k.StringParam = UserOfNumber(c.A) == null ? c.A : c.B; break;
				}
				if (!groups.ContainsKey(k.StringParam)) { groups[k.StringParam] = new List<OfficeCall>(); keys[k.StringParam] = k; }
				groups[k.StringParam].Add(c);
			}
			double span = ((filter.StopDate.Date - filter.StartDate.Date).TotalDays + 1) * 86400;
			ArrayList res = new ArrayList();
			foreach (KeyValuePair<string, List<OfficeCall>> g in groups)
			{
				CDateTimeGuidStringIntFloat k = keys[g.Key];
				double total = 0;
				foreach (OfficeCall c in g.Value) total += c.Length;
				switch (value)
				{
					case EStatisticsViewValue.svvTotalTime: k.FloatParam = (float)total; break;
					case EStatisticsViewValue.svvAvgTime: k.FloatParam = (float)(total / g.Value.Count); break;
					case EStatisticsViewValue.svvBusiness: k.FloatParam = (float)(total / span * 100); break;
					case EStatisticsViewValue.svvCallServiced: k.FloatParam = g.Value.FindAll(c => c.Length > 0).Count; break;
					case EStatisticsViewValue.svvCallMissed: k.FloatParam = g.Value.FindAll(c => c.Length == 0).Count; break;
					default: k.FloatParam = g.Value.Count; break;
				}
				res.Add(k);
			}
			return res;
		}

		public DataSet OfficeStatScale(StatFilter filter, out int min, out int max)
		{
			DataTable t = new DataTable("Scale");
			t.Columns.Add("cdate", typeof(string));
			t.Columns.Add("cbottom", typeof(int));
			for (int h = 0; h < 24; h++) t.Columns.Add("c" + h, typeof(int));
			t.Columns.Add("ctop", typeof(int));
			StatFilter allday = filter.Copy();
			allday.StartTime = new DateTime(1, 1, 1, 0, 0, 0);
			allday.StopTime = new DateTime(1, 1, 1, 23, 59, 59);
			List<OfficeCall> calls = StatCalls(allday);
			min = int.MaxValue;
			max = 0;
			for (DateTime d = filter.StartDate.Date; d <= filter.StopDate.Date; d = d.AddDays(1))
			{
				DataRow row = t.NewRow();
				row["cdate"] = d.ToString("yyyy-MM-dd");
				int bottom = 0, top = 0;
				int[] hours = new int[24];
				foreach (OfficeCall c in calls)
				{
					if (c.Start.Date != d) continue;
					if (c.Start.TimeOfDay < filter.StartTime.TimeOfDay) bottom++;
					else if (c.Start.TimeOfDay > filter.StopTime.TimeOfDay) top++;
					else hours[c.Start.Hour]++;
				}
				row["cbottom"] = bottom;
				row["ctop"] = top;
				for (int h = 0; h < 24; h++)
				{
					row["c" + h] = hours[h];
					min = Math.Min(min, hours[h]);
					max = Math.Max(max, hours[h]);
				}
				t.Rows.Add(row);
			}
			if (min == int.MaxValue) min = 0;
			DataSet ds = new DataSet();
			ds.Tables.Add(t);
			return ds;
		}

		public DataSet OfficeStatJournal(StatFilter filter)
		{
			DataTable t = new DataTable("Journal");
			t.Columns.Add("Id", typeof(Guid));
			t.Columns.Add("TimeStart", typeof(DateTime));
			t.Columns.Add("ALineNum", typeof(string));
			t.Columns.Add("BLineNum", typeof(string));
			t.Columns.Add("Length", typeof(int));
			t.Columns.Add("IsRecorded", typeof(int));
			foreach (OfficeCall c in StatCalls(filter))
				t.Rows.Add(c.Id, c.Start, c.A, c.B, c.Length, c.Recorded ? 1 : 0);
			DataSet ds = new DataSet();
			ds.Tables.Add(t);
			return ds;
		}
		#endregion
	}
}
