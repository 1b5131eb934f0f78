using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>Clients of the office.</summary>
	[Serializable]
	public class ClientCollection : List<CClientInfo>
	{
	}
}
