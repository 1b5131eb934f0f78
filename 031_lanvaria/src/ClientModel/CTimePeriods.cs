using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>A weekly timetable: periods of time on days of the week.</summary>
	[Serializable]
	public partial class CTimePeriods
	{
		/// <summary>The periods (TimePeriod), in the order they were added.</summary>
		public ArrayList PeriodArray;

		public CTimePeriods()
		{
			PeriodArray = new ArrayList();
		}

		public CTimePeriods(ArrayList periods)
		{
			PeriodArray = periods;
		}

		public void PeriodAdd(TimePeriod period)
		{
			PeriodArray.Add(period);
		}
	}

	/// <summary>A period of time on a day of the week; only the times of day of its bounds count.</summary>
	[Serializable]
	public class TimePeriod
	{
		public DayOfWeek WeekDay;
		public DateTime StartTime;
		public DateTime FinishTime;

		public TimePeriod(DayOfWeek weekday, DateTime start, DateTime finish)
		{
			WeekDay = weekday;
			StartTime = start;
			FinishTime = finish;
		}
	}
}
