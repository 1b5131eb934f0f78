using System;
using System.Collections.Generic;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>The server calls of the client's control kit (016): access rights of an object.</summary>
	public partial interface ICPInternal
	{
		#region access rights (PolicyPage)
		List<CPolicySubjectGroup> Admin_Policy_LoadSubjects(int objecttype);
		List<CPolicyPrivilege> Admin_Policy_LoadPrivileges(int objecttype);
		List<CPolicyObjectPrivilegeSetting> Admin_Policy_LoadObjectSettings(Guid idobject);
		bool Admin_Policy_SaveObjectSettings(Guid idobject, List<CPolicyObjectPrivilegeSetting> settings);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region access rights (PolicyPage)
		public List<CPolicySubjectGroup> Admin_Policy_LoadSubjects(int objecttype)
		{
			return (List<CPolicySubjectGroup>)Exec("Admin_Policy_LoadSubjects", new object[] { objecttype });
		}

		public List<CPolicyPrivilege> Admin_Policy_LoadPrivileges(int objecttype)
		{
			return (List<CPolicyPrivilege>)Exec("Admin_Policy_LoadPrivileges", new object[] { objecttype });
		}

		public List<CPolicyObjectPrivilegeSetting> Admin_Policy_LoadObjectSettings(Guid idobject)
		{
			return (List<CPolicyObjectPrivilegeSetting>)Exec("Admin_Policy_LoadObjectSettings", new object[] { idobject });
		}

		public bool Admin_Policy_SaveObjectSettings(Guid idobject, List<CPolicyObjectPrivilegeSetting> settings)
		{
			return (bool)Exec("Admin_Policy_SaveObjectSettings", new object[] { idobject, settings });
		}
		#endregion
	}
}
