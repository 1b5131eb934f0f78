using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>The notes of a client's history.</summary>
	[Serializable]
	public class ClientHistoryCollection : List<CClientHistoryString>
	{
	}
}
