using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>An operator of the call centre, as the server lists them.</summary>
	[Serializable]
	public class CCallCenterOperator
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
	}

	/// <summary>The operators of the call centre.</summary>
	[Serializable]
	public class CallCenterOperatorItemCollection : List<CCallCenterOperator>
	{
		public CCallCenterOperator GetById(Guid id)
		{
			return Find(x => x.Id == id);
		}
	}
}
