using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>
	/// What the administration keeps of a user account: the password (its MD5, and the clear one
	/// the editor typed), the operator and deleted marks, the roles with the user's own rights
	/// (DominateRole), and who controls whom.
	/// </summary>
	public partial class CUser : IComparable
	{
		private string m_Password = "";
		private string m_PasswordClear = "";
		private bool m_IsOperator;
		private DateTime m_DeletedDate = DateTime.MinValue;
		private bool m_IsDeleted;
		private bool m_IsJustCreated;
		private ArrayList m_ControlsMe = new ArrayList();
		private ArrayList m_ControlledByMe = new ArrayList();
		private ArrayList m_ControlsMeGuids = new ArrayList();
		private ArrayList m_Roles = new ArrayList();
		private CRole2 m_DominateRole;

		/// <summary>The MD5 of the password (Crypt.GetMD5_ANSI_1251), or a clear one the server was given.</summary>
		public string Password
		{
			get { return m_Password; }
			set { m_Password = value; }
		}

		/// <summary>The password as the editor typed it (the server keeps only what it needs).</summary>
		public string PasswordClear
		{
			get { return m_PasswordClear; }
			set { m_PasswordClear = value; }
		}

		public bool IsOperator
		{
			get { return m_IsOperator; }
			set { m_IsOperator = value; }
		}

		/// <summary>When the user was marked deleted (fired); MinValue for an active user.</summary>
		public DateTime DeletedDate
		{
			get { return m_DeletedDate; }
			set { m_DeletedDate = value; }
		}

		/// <summary>A fired user: kept, shown gray.</summary>
		public bool IsDeleted
		{
			get { return m_IsDeleted; }
			set { m_IsDeleted = value; }
		}

		/// <summary>A user made in the editor and not saved yet.</summary>
		public bool IsJustCreated
		{
			get { return m_IsJustCreated; }
			set { m_IsJustCreated = value; }
		}

		/// <summary>The users that control this one.</summary>
		public ArrayList ControlsMe
		{
			get { return m_ControlsMe; }
			set { m_ControlsMe = value; }
		}

		/// <summary>The users this one controls.</summary>
		public ArrayList ControlledByMe
		{
			get { return m_ControlledByMe; }
			set { m_ControlledByMe = value; }
		}

		/// <summary>Ids of the users that control this one.</summary>
		public ArrayList ControlsMeGuids
		{
			get { return m_ControlsMeGuids; }
			set { m_ControlsMeGuids = value; }
		}

		/// <summary>The roles (CRole2) the user has.</summary>
		public ArrayList Roles
		{
			get { return m_Roles; }
			set { m_Roles = value; }
		}

		/// <summary>The user's individual role: its rights, granted (1) or denied (0), go before those of the roles.</summary>
		public CRole2 DominateRole
		{
			get { return m_DominateRole; }
			set { m_DominateRole = value; }
		}

		/// <summary>The names of the user's roles, comma-separated.</summary>
		public string RolesStr
		{
			get
			{
				if (m_Roles == null) return "";
				string[] names = new string[m_Roles.Count];
				for (int i = 0; i < names.Length; i++) names[i] = ((CRole2)m_Roles[i]).Name;
				return String.Join(", ", names);
			}
		}

		public bool RoleIsSet(Guid idrole)
		{
			if (m_Roles == null) return false;
			foreach (CRole2 r in m_Roles)
				if (r.Id == idrole) return true;
			return false;
		}

		/// <summary>
		/// The rights of the user by its roles and its individual role: a right the individual role
		/// grants or denies is so; any other is set when one of the roles sets it.
		/// </summary>
		public ArrayList RightsByRoles(IList rights)
		{
			ArrayList res = new ArrayList();
			foreach (CRoleRight2 right in rights)
			{
				int v = m_DominateRole == null ? -1 : m_DominateRole.Rights[right.Code];
				bool set = v == 1;
				if (v == -1 && m_Roles != null)
					foreach (CRole2 r in m_Roles)
						if (r.RightIsSet(right.Code)) { set = true; break; }
				if (set) res.Add(right.Code);
			}
			return res;
		}

		/// <summary>Users sort by name.</summary>
		public int CompareTo(object obj)
		{
			CUser u = obj as CUser;
			return String.Compare(NonEmptyName, u == null ? null : u.NonEmptyName, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
