using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// The SQL of an indicator and the roles of its result columns: the group the row belongs to,
	/// the interval number (1 the latest), the time of the interval and the value.
	/// </summary>
	[Serializable]
	public class CCubeIndicatorSQL
	{
		public string SQLText { get; set; } = "";
		public bool Compiled { get; set; }
		public string GroupField { get; set; } = "";
		public string GroupDescription { get; set; } = "";
		public string IntervalField { get; set; } = "";
		public string TimeField { get; set; } = "";
		public string ValueField { get; set; } = "";
		public string ValueDescription { get; set; } = "";
	}
}
