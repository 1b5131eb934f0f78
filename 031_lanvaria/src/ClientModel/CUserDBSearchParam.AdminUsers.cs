using System;

namespace lanvaria.Objects
{
	/// <summary>The users list of the search: every user found, and the role it may be narrowed to.</summary>
	public partial class CUserDBSearchParam
	{
		/// <summary>When set, only the users with this role are wanted (the server may give all with their roles).</summary>
		public Guid onlyForRole;
		public CUserCollection Users = new CUserCollection();
	}
}
