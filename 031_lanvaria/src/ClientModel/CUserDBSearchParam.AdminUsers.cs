using System;

namespace lanvaria.Objects
{
	/// <summary>The role the search may be narrowed to.</summary>
	public partial class CUserDBSearchParam
	{
		/// <summary>When set, only the users with this role are wanted (the server may give all with their roles).</summary>
		public Guid onlyForRole;
	}
}
