using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// What Admin_UserGroup_GetAllFromDB loads from the server's user database (the flags), and
	/// what it found (Groups, each with its users).
	/// </summary>
	[Serializable]
	public partial class CUserDBSearchParam
	{
		public bool bLoadDeleted;
		public bool bLoadGroups;
		public bool bLoadGroupsSimple;
		public bool bLoadRoles;
		public bool bLoadRolesSimple;
		public bool bLoadControlledUsers;
		public bool bLoadControlledLines;
		public CGroupCollection Groups = new CGroupCollection();
	}
}
