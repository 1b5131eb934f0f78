using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>The contacts of a client.</summary>
	[Serializable]
	public class ClientContactCollection : List<CClientContactInfo>
	{
		/// <summary>The contents, joined by commas (the Clients list's column).</summary>
		public override string ToString()
		{
			return String.Join(", ", ConvertAll(c => c.Content).ToArray());
		}
	}
}
