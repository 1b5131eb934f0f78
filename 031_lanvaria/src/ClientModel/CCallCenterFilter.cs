using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// The filter of the call centre's call journal: the dates and hours, the shortest talk, a text
	/// of the comment, the tasks, operators and lines (none: all), the abonent's number (a part of
	/// it) and the kind of call (0 any, 1 incoming, 2 outgoing, 3 internal).
	/// </summary>
	[Serializable]
	public class CCallCenterFilter
	{
		public DateTime DateStart { get; set; }
		public DateTime DateStop { get; set; }
		public DateTime TimeStart { get; set; }
		public DateTime TimeStop { get; set; }
		public TimeSpan Length { get; set; }
		public string Comment { get; set; } = "";
		public List<Guid> Task { get; set; } = new List<Guid>();
		public List<Guid> Operator { get; set; } = new List<Guid>();
		public List<Guid> Line { get; set; } = new List<Guid>();
		public string AbonentNumber { get; set; } = "";
		public int ConnectionType { get; set; }
	}
}
