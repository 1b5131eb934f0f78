using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// A subject that can be given privileges on an object: a user (subjectType 1), a department (2)
	/// or a role (3); the higher the priority of its type, the higher it stands in the policy list.
	/// </summary>
	[Serializable]
	public class CPolicySubjectGroup
	{
		public int subjectType = 0;
		public Guid subjectId = Guid.Empty;
		/// <summary>Id of the object that gave rise to the subject, when there is one.</summary>
		public Guid subjectExtraId = Guid.Empty;
		public int priority = 0;
		public string name = "";

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// A privilege of an object type. Privileges of one type are nested: a higher levelNesting
	/// includes the lower ones.
	/// </summary>
	[Serializable]
	public class CPolicyPrivilege : IComparable
	{
		public Guid id = Guid.Empty;
		public string code = "";
		public string name = "";
		public string knot = "";
		public int levelNesting = 0;
		public bool isPolicyModify = false;
		public int objectType = 0;
		/// <summary>Subjects that get the privilege on a new object of the type.</summary>
		public List<CPolicyPrivilegeDefault> defaults;

		/// <summary>Privileges are ordered by their nesting level.</summary>
		public int CompareTo(object obj)
		{
			CPolicyPrivilege other = obj as CPolicyPrivilege;
			return other == null ? 1 : levelNesting.CompareTo(other.levelNesting);
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>The value a privilege is given to a subject on a new object by default.</summary>
	[Serializable]
	public class CPolicyPrivilegeDefault
	{
		public int subjectType = 0;
		public Guid idSubject = Guid.Empty;
		public Guid subjectExtraId = Guid.Empty;
		public int value = 0;
	}

	/// <summary>One privilege value given to one subject on one object.</summary>
	[Serializable]
	public class CPolicyObjectPrivilegeSetting
	{
		public Guid idObject = Guid.Empty;
		public Guid idSubject = Guid.Empty;
		public Guid subjectExtraId = Guid.Empty;
		public int subjectType = 0;
		public Guid idPrivilege = Guid.Empty;
		public Guid idCreator = Guid.Empty;
		public int value = 0;
		public bool isDefault = false;
		public bool isHigherPrivilege = false;
	}

	/// <summary>The privileges every object of a type starts with.</summary>
	public static partial class PolicyConstants
	{
		/// <summary>
		/// The basic privileges of an object type with their default subjects. The client holds
		/// none of its own (the defaults live in the server's database), so a new object starts
		/// with the privileges PolicyPage gives the current user.
		/// </summary>
		public static List<CPolicyPrivilege> GetBasicPrivileges_ByObjectType(int objectType)
		{
			return new List<CPolicyPrivilege>();
		}
	}
}
