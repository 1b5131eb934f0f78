using System;
using System.Collections;
using System.Collections.Generic;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>The server calls of the Office screens (005, 060, 061, 066, 067).</summary>
	public partial interface ICPInternal
	{
		#region staff board
		/// <summary>The departments (the groups of users).</summary>
		GuidStringItemCollection Info_GetAllGroupsGS();
		/// <summary>The objects of the staff board: the users' numbers with department and presence state.</summary>
		ObjectPersonalItemCollection OfficePersonal_GetObjects();
		/// <summary>Narrows the state events this client gets to the numbers of the filter (null: all); true when set.</summary>
		bool OfficePersonal_SetFilter(Hashtable filter);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region staff board
		public GuidStringItemCollection Info_GetAllGroupsGS()
		{
			return (GuidStringItemCollection)Exec("Info_GetAllGroupsGS", new object[] { });
		}

		public ObjectPersonalItemCollection OfficePersonal_GetObjects()
		{
			return (ObjectPersonalItemCollection)Exec("OfficePersonal_GetObjects", new object[] { });
		}

		public bool OfficePersonal_SetFilter(Hashtable filter)
		{
			return (bool)Exec("OfficePersonal_SetFilter", new object[] { filter });
		}
		#endregion
	}
}
