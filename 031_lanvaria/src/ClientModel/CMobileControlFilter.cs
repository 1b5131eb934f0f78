using System;

namespace lanvaria.Objects
{
	/// <summary>The filter of the mobile call journal: the days, the time of day on each, the number (part of it), the user (empty: all).</summary>
	[Serializable]
	public class CMobileControlFilter
	{
		public CMobileControlFilter(DateTime startdate, DateTime finishdate, DateTime starttime, DateTime finishtime, string number, Guid iduser)
		{
			StartDate = startdate;
			FinishDate = finishdate;
			StartTime = starttime;
			FinishTime = finishtime;
			Number = number ?? "";
			UserId = iduser;
		}

		public DateTime StartDate { get; set; }
		public DateTime FinishDate { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime FinishTime { get; set; }
		public string Number { get; set; }
		public Guid UserId { get; set; }
	}
}
