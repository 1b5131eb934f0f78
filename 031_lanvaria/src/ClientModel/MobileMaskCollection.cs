using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>Masks of mobile numbers.</summary>
	[Serializable]
	public class MobileMaskCollection : List<CMobileMask>
	{
	}
}
