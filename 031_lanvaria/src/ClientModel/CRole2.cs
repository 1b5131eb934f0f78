using System;
using System.Collections;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// A role: a named set of rights (by their codes, the names of ERoleRights) that users are
	/// given. A role may build on a base role (ParentRole), whose rights it inherits where its own
	/// say nothing (-1). The administrators' role is basic and fixed.
	/// </summary>
	[Serializable]
	public class CRole2
	{
		private Guid m_Id;
		private string m_Name = "";
		private bool m_IsBasic;
		private bool m_IsAdmin;
		private CRole2 m_ParentRole;
		private ArrayList m_Childrens;
		private int m_UserCount;
		private CRoleRightValues m_Rights = new CRoleRightValues();

		public CRole2()
		{
		}

		/// <summary>A new role of this name.</summary>
		public CRole2(string name)
			: this(name, Guid.NewGuid().ToString())
		{
		}

		/// <summary>A role of this name and id (a user's individual role takes the user's id).</summary>
		public CRole2(string name, string id)
		{
			m_Name = name;
			m_Id = new Guid(id);
		}

		public Guid Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		/// <summary>The id, as the roles list's hidden column reads it.</summary>
		public Guid IdRole
		{
			get { return m_Id; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		/// <summary>A built-in role, not listed for editing.</summary>
		public bool IsBasic
		{
			get { return m_IsBasic; }
			set { m_IsBasic = value; }
		}

		/// <summary>The administrators' role, which cannot be deleted.</summary>
		public bool IsAdmin
		{
			get { return m_IsAdmin; }
			set { m_IsAdmin = value; }
		}

		/// <summary>The base role whose rights this one inherits, or null.</summary>
		public CRole2 ParentRole
		{
			get { return m_ParentRole; }
			set { m_ParentRole = value; }
		}

		/// <summary>The roles built on this one; null when there are none.</summary>
		public ArrayList Childrens
		{
			get { return m_Childrens; }
			set { m_Childrens = value; }
		}

		/// <summary>How many users have the role.</summary>
		public int UserCount
		{
			get { return m_UserCount; }
			set { m_UserCount = value; }
		}

		/// <summary>The role's own value of each right: 1 granted, 0 denied, -1 inherited from the base role.</summary>
		public CRoleRightValues Rights
		{
			get { return m_Rights; }
			set { m_Rights = value; }
		}

		/// <summary>Whether the role sets the right, by its own value or, where that is -1, by its base role's.</summary>
		public bool RightIsSet(string code)
		{
			int v = m_Rights[code];
			if (v == -1) return m_ParentRole != null && m_ParentRole != this && m_ParentRole.RightIsSet(code);
			return v == 1;
		}

		public override string ToString()
		{
			return m_Name;
		}
	}

	/// <summary>A role's values of the rights by code; a right not given is -1 (inherited).</summary>
	[Serializable]
	public class CRoleRightValues
	{
		private readonly Dictionary<string, int> m_Values = new Dictionary<string, int>();

		public int this[string code]
		{
			get
			{
				int v;
				return code != null && m_Values.TryGetValue(code, out v) ? v : -1;
			}
			set
			{
				if (value == -1) m_Values.Remove(code);
				else m_Values[code] = value;
			}
		}

		/// <summary>The codes with a value of their own (granted or denied).</summary>
		public ICollection<string> Codes
		{
			get { return m_Values.Keys; }
		}
	}

	/// <summary>
	/// A right as the server lists it: its id, code (the ERoleRights name), caption, and its place
	/// in the tree of rights (Knot: the codes' numbers from the root, dot-separated).
	/// </summary>
	[Serializable]
	public class CRoleRight2
	{
		public Guid Id;
		public string Code = "";
		public string Name = "";
		public string Knot = "";

		public override string ToString()
		{
			return Name;
		}
	}
}
