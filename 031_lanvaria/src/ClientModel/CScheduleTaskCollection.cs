using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>Tasks of the office scheduler.</summary>
	[Serializable]
	public class CScheduleTaskCollection : List<CScheduleTask>
	{
		/// <summary>
		/// Lays the visible tasks out on timeline rows: each goes, in order of start, on the first
		/// row whose last task ended by its start.
		/// </summary>
		public void Relocate()
		{
			List<CScheduleTask> shown = FindAll(t => t.Visible);
			shown.Sort((a, b) => a.Start.CompareTo(b.Start));
			List<DateTime> rowEnds = new List<DateTime>();
			foreach (CScheduleTask t in shown)
			{
				int row = rowEnds.FindIndex(end => end <= t.Start);
				if (row < 0)
				{
					row = rowEnds.Count;
					rowEnds.Add(t.Stop);
				}
				else rowEnds[row] = t.Stop;
				t.Line = row;
			}
		}
	}
}
