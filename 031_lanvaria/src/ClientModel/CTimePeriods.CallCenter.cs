using System;
using System.Collections;

namespace lanvaria.Objects
{
	public partial class CTimePeriods
	{
		/// <summary>The periods (TimePeriod) of one day of the week.</summary>
		public ArrayList GetDayOfWeek(DayOfWeek day)
		{
			ArrayList res = new ArrayList();
			foreach (TimePeriod p in PeriodArray)
				if (p.WeekDay == day) res.Add(p);
			return res;
		}

		/// <summary>Whether a period covers the moment (its day of the week and time of day).</summary>
		public bool CheckDateTimeCovered(DateTime dt)
		{
			foreach (TimePeriod p in GetDayOfWeek(dt.DayOfWeek))
				if (dt.TimeOfDay >= p.StartTime.TimeOfDay && dt.TimeOfDay < p.FinishTime.TimeOfDay) return true;
			return false;
		}

		/// <summary>
		/// Milliseconds from the moment to the nearest start of a period within a week; 0 when a
		/// period covers the moment, Double.MaxValue when there is no period.
		/// </summary>
		public double GetIntervalToNearestActivation(DateTime dt)
		{
			if (CheckDateTimeCovered(dt)) return 0;
			double best = double.MaxValue;
			foreach (TimePeriod p in PeriodArray)
			{
				int days = ((int)p.WeekDay - (int)dt.DayOfWeek + 7) % 7;
				DateTime start = dt.Date.AddDays(days) + p.StartTime.TimeOfDay;
				if (start <= dt) start = start.AddDays(7);
				best = Math.Min(best, (start - dt).TotalMilliseconds);
			}
			return best;
		}
	}
}
