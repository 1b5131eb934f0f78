using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// An item of a report's filter: its kind, its caption, the code its value goes to the query
	/// under (@Code), the value the user chose (FilterElement) and, for a user list, its query.
	/// </summary>
	[Serializable]
	public class CCubeReportFilterItem
	{
		public string Code { get; set; } = "";
		public string Caption { get; set; } = "";
		public EFilterType FilterType { get; set; }
		public object FilterElement { get; set; }
		public string SqlQueryObtain { get; set; } = "";
	}
}
