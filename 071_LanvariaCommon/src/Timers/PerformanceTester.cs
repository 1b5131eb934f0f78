/*
 * Measures elapsed time with a Stopwatch: Start resets and restarts it, Stop freezes it, and the
 * properties turn its raw ticks into seconds, milliseconds or microseconds.
 */
using System.Diagnostics;

namespace Lanvaria.Common.Timers
{
	public class PerformanceTester
	{
		Stopwatch m_stopWatch = new Stopwatch();

		public void Start()
		{
			m_stopWatch.Reset();
			m_stopWatch.Start();
		}

		public void Stop()
		{
			m_stopWatch.Stop();
		}

		public double ElapsedSeconds
		{
			get
			{
				// The cast comes before the division so integer ticks are not truncated to whole
				// seconds.
				return (double) m_stopWatch.ElapsedTicks/Stopwatch.Frequency;
			}
		}

		public double ElapsedMilliseconds
		{
			get
			{
				return 1000.0*m_stopWatch.ElapsedTicks/Stopwatch.Frequency;
			}
		}

		public double ElapsedMicroseconds
		{
			get
			{
				return 1000000.0*m_stopWatch.ElapsedTicks/Stopwatch.Frequency;
			}
		}
	}
}
