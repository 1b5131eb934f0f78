// Stand-in for the product's telephony server: the calls of the client's Office screens (staff
// board, clients, forwarding, notifications log, statistics, scheduler, mobile control). What
// clients save is kept in memory and given back; the records the real server collects from
// telephony (calls, mobile calls) come from the data file.
using System;
using System.Collections;
using System.Collections.Generic;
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

		/// <summary>A user's number a board object, in its user's group; online while the user has a session.</summary>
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
					o.UserState = m_Sessions.Exists(s => s.User.ID == r.User.ID) ? EUserState.Online : EUserState.Offline;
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
	}
}
