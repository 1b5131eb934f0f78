using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// The filter of the journal of fired control events: the dates and the time of day, and the
	/// events, tasks and operators (none checked: all).
	/// </summary>
	[Serializable]
	public class CCEJournalFilter
	{
		public DateTime DateStart { get; set; }
		public DateTime DateStop { get; set; }
		public DateTime TimeStart { get; set; }
		public DateTime TimeStop { get; set; }
		public List<CGuidString> Events { get; set; } = new List<CGuidString>();
		public List<CGuidString> Tasks { get; set; } = new List<CGuidString>();
		public List<CGuidString> Operators { get; set; } = new List<CGuidString>();
	}
}
