using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// The filter of the office statistics and call journals, as the server applies it: the days
	/// (StartDate..StopDate), the time of day on each (StartTime..StopTime), the least length,
	/// the internal (Inner, or the Operator user) and external (Outer) number, the connection
	/// type (-1 any), conferences (-1 any), whether failed calls count (ShowFailed: 0 leaves them
	/// out), call-centre task data and a comment text.
	/// </summary>
	[Serializable]
	public class StatFilter : IStatFilter
	{
		public DateTime StartDate { get; set; } = DateTime.Today;
		public DateTime StopDate { get; set; } = DateTime.Today;
		public DateTime StartTime { get; set; } = new DateTime(1, 1, 1, 0, 0, 0);
		public DateTime StopTime { get; set; } = new DateTime(1, 1, 1, 23, 59, 59, 990);
		public TimeSpan Length { get; set; }
		public string Inner { get; set; } = "";
		public string Outer { get; set; } = "";
		public CGuidString Operator { get; set; } = new CGuidString(Guid.Empty, "");
		public CGuidString Task { get; set; } = new CGuidString();
		public bool FromCC { get; set; }
		public int ConnType { get; set; } = -1;
		public int ShowConference { get; set; } = -1;
		public int ShowFailed { get; set; } = -1;
		public string Comment { get; set; } = "";

		public StatFilter Copy()
		{
			return (StatFilter)MemberwiseClone();
		}
	}
}
