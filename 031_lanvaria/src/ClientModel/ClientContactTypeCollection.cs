using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>The contact types of clients.</summary>
	[Serializable]
	public class ClientContactTypeCollection : List<CClientContactType>
	{
		public bool Contains(Guid id)
		{
			return Exists(t => t.Id == id);
		}
	}
}
