using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>The filter of a report: its items in the order they are shown.</summary>
	[Serializable]
	public class CCubeReportFilter
	{
		public List<CCubeReportFilterItem> Items { get; set; } = new List<CCubeReportFilterItem>();
	}
}
