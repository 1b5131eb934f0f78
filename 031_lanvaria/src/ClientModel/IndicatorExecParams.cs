using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>How an indicator is run: how many intervals of how many minutes, for which objects (none: all).</summary>
	[Serializable]
	public class IndicatorExecParams
	{
		public int IntervalCount { get; set; }
		public int IntervalMinutes { get; set; }
		public ArrayList ObjectIds { get; set; } = new ArrayList();
	}
}
