using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>A group of call-centre operators, as the server lists them.</summary>
	[Serializable]
	public class CCallCenterGroup
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
	}

	/// <summary>The groups of call-centre operators.</summary>
	[Serializable]
	public class CallCenterGroupItemCollection : List<CCallCenterGroup>
	{
	}
}
