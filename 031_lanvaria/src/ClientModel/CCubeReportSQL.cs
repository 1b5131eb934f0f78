using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// The query of a report (an SQL text, or the name of a stored procedure), its filter, and the
	/// roles of its result columns: the first and second grouping, and the values with their
	/// descriptions and their texts (a column, or a format such as "{0} s").
	/// </summary>
	[Serializable]
	public class CCubeReportSQL
	{
		public string SQLText { get; set; } = "";
		public CCubeReportFilter Filter { get; set; } = new CCubeReportFilter();
		public List<string> GroupFields1 { get; set; } = new List<string>();
		public List<string> GroupDescriptions1 { get; set; } = new List<string>();
		public List<string> GroupFields2 { get; set; } = new List<string>();
		public List<string> GroupDescriptions2 { get; set; } = new List<string>();
		public List<string> ValueFields { get; set; } = new List<string>();
		public List<string> ValueDescriptions { get; set; } = new List<string>();
		public List<string> ValueStrings { get; set; } = new List<string>();
	}
}
