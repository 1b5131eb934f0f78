using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>A department (a group of users) as the server's user database keeps it.</summary>
	[Serializable]
	public class CGroup : CUserGroup
	{
		public bool Enabled = true;
		public CUserCollection Users = new CUserCollection();
	}

	[Serializable]
	public class CGroupCollection : List<CGroup>
	{
	}

	[Serializable]
	public class CUserCollection : List<CUser>
	{
	}
}
