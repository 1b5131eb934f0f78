using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// The filter of a task's statistics and journal: the dates and hours, the operator (null or an
	/// empty id: all), the abonent's number (a part of it) and whether every effort of a call counts.
	/// </summary>
	[Serializable]
	public class CTaskStatData
	{
		public DateTime StartDate { get; set; }
		public DateTime StopDate { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime StopTime { get; set; }
		public CGuidString UserId { get; set; }
		public string Number { get; set; } = "";
		public bool ShowEfforts { get; set; }
	}
}
