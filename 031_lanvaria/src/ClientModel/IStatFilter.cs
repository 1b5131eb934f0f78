using System;

namespace lanvaria.Objects
{
	/// <summary>A filter of the calls journal: a date range, a time-of-day range and the operator.</summary>
	public interface IStatFilter
	{
		DateTime StartDate { get; set; }
		DateTime StopDate { get; set; }
		DateTime StartTime { get; set; }
		DateTime StopTime { get; set; }
		CGuidString Operator { get; set; }
	}
}
