// Stand-in for the product's telephony server: access rights of objects (PolicyPage). The subjects
// are the loaded users and groups, the privileges come from the data file, and what a client saves
// for an object is kept in memory and given back.
using System;
using System.Collections.Generic;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		public List<CPolicySubjectGroup> Admin_Policy_LoadSubjects(int objecttype)
		{
			RequireLogin();
			return Server.PolicySubjects();
		}

		public List<CPolicyPrivilege> Admin_Policy_LoadPrivileges(int objecttype)
		{
			RequireLogin();
			return Server.PolicyPrivileges(objecttype);
		}

		public List<CPolicyObjectPrivilegeSetting> Admin_Policy_LoadObjectSettings(Guid idobject)
		{
			RequireLogin();
			return Server.PolicySettings(idobject);
		}

		public bool Admin_Policy_SaveObjectSettings(Guid idobject, List<CPolicyObjectPrivilegeSetting> settings)
		{
			RequireLogin();
			Server.SavePolicySettings(idobject, settings);
			return true;
		}
	}

	public partial class StandInServer
	{
		/// <summary>Subject types as PolicyPage's subjects carry them: a user, a group of users.</summary>
		private const int SubjectUser = 1, SubjectGroup = 2;

		private readonly List<CPolicyPrivilege> m_Privileges = new List<CPolicyPrivilege>();
		private readonly Dictionary<Guid, List<CPolicyObjectPrivilegeSetting>> m_PolicySettings = new Dictionary<Guid, List<CPolicyObjectPrivilegeSetting>>();

		/// <summary>privilege|&lt;object type or *&gt;|&lt;code&gt;|&lt;name&gt;|&lt;nesting level&gt;</summary>
		private void LoadPrivilege(string[] f)
		{
			m_Privileges.Add(new CPolicyPrivilege()
			{
				id = IdOf("privilege:" + f[1] + ":" + f[2]),
				objectType = f[1] == "*" ? -1 : int.Parse(f[1]),
				code = f[2],
				name = f[3],
				levelNesting = int.Parse(f[4]),
			});
		}

		public List<CPolicySubjectGroup> PolicySubjects()
		{
			List<CPolicySubjectGroup> res = new List<CPolicySubjectGroup>();
			foreach (UserRecord r in m_Users.Values)
				res.Add(new CPolicySubjectGroup() { subjectType = SubjectUser, subjectId = r.User.ID, priority = SubjectUser, name = r.User.NonEmptyName });
			foreach (CUserGroup g in m_Groups)
				res.Add(new CPolicySubjectGroup() { subjectType = SubjectGroup, subjectId = g.ID, priority = SubjectGroup, name = g.Name });
			return res;
		}

		public List<CPolicyPrivilege> PolicyPrivileges(int objecttype)
		{
			return m_Privileges.FindAll(p => p.objectType == -1 || p.objectType == objecttype);
		}

		public List<CPolicyObjectPrivilegeSetting> PolicySettings(Guid idobject)
		{
			lock (m_Lock)
			{
				List<CPolicyObjectPrivilegeSetting> list;
				return m_PolicySettings.TryGetValue(idobject, out list) ? new List<CPolicyObjectPrivilegeSetting>(list) : new List<CPolicyObjectPrivilegeSetting>();
			}
		}

		public void SavePolicySettings(Guid idobject, List<CPolicyObjectPrivilegeSetting> settings)
		{
			lock (m_Lock) m_PolicySettings[idobject] = new List<CPolicyObjectPrivilegeSetting>(settings ?? new List<CPolicyObjectPrivilegeSetting>());
		}
	}
}
