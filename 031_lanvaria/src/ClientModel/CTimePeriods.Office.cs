using System;

namespace lanvaria.Objects
{
	public partial class CTimePeriods
	{
		/// <summary>The seconds of the day's periods (on that weekday) that lie before the time of day of till.</summary>
		public int GetTotalSecondsInDayTill(DayOfWeek day, DateTime till)
		{
			TimeSpan t = till.TimeOfDay;
			double total = 0;
			if (PeriodArray != null)
				foreach (TimePeriod p in PeriodArray)
				{
					if (p.WeekDay != day) continue;
					TimeSpan from = p.StartTime.TimeOfDay, to = p.FinishTime.TimeOfDay;
					if (t > from) total += ((t < to ? t : to) - from).TotalSeconds;
				}
			return (int)total;
		}
	}
}
