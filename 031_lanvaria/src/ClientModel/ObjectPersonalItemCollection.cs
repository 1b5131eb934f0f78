using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>The objects of the staff board.</summary>
	[Serializable]
	public class ObjectPersonalItemCollection : List<CObjectPersonal>
	{
		/// <summary>The object of the number with this id, or null.</summary>
		public CObjectPersonal GetById(Guid numberid)
		{
			return Find(o => o.NumberId == numberid);
		}
	}
}
