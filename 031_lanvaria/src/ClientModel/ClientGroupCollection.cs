using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>Groups of clients (all of them, or those a client is in).</summary>
	[Serializable]
	public class ClientGroupCollection : List<CClientGroupInfo>
	{
		public CClientGroupInfo GetById(Guid id)
		{
			return Find(g => g != null && g.Id == id);
		}

		public bool Contains(Guid id)
		{
			return GetById(id) != null;
		}

		/// <summary>The names, joined by commas (the Clients list's column).</summary>
		public override string ToString()
		{
			return String.Join(", ", FindAll(g => g != null).ConvertAll(g => g.Name).ToArray());
		}
	}
}
