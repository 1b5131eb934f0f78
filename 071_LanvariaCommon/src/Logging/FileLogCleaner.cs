using System;
using System.Threading.Tasks;

using Lanvaria.Common.Timers;
using Lanvaria.Common.Logging;
using Lanvaria.Common.Utils;

namespace Lanvaria.Common.Logging
{
	public class FileLogCleaner
	{
		public class Settings
		{
			/// <summary>
			/// Log directories
			/// </summary>
			public string[] Directories = new string[0];
			/// <summary>
			/// Store log files not older than this
			/// </summary>
			public int AgeInDays = 3;
			/// <summary>
			/// Check interval
			/// </summary>
			public int CheckInterval = MiscConstants.MILLISECONDS_ONE_MINUTE * 60 * 3; // (0.125 day - 3 hours)
		}

		/// <summary>
		/// Create FileLog cleaner
		/// </summary>
		public FileLogCleaner()
		{
			m_TimerCallback = TimerTick;
		}

		public void Start(Settings settings)
		{
			// Init on start - log removal should begin right after applying settings
			lock (m_Lock)
			{
				if (m_TimerContext == null)
				{
					if (settings != null)
					{
						m_Settings.AgeInDays = settings.AgeInDays;
						// Ages below 2 days are raised to 2, so at least the current and previous
						// day's files survive.
						if (m_Settings.AgeInDays < 2)
						{
							m_Settings.AgeInDays = 2;
						}

						m_Settings.CheckInterval = settings.CheckInterval;

						// Intervals below one minute are raised to one minute.
						if (m_Settings.CheckInterval < MiscConstants.MILLISECONDS_ONE_MINUTE)
						{
							m_Settings.CheckInterval = MiscConstants.MILLISECONDS_ONE_MINUTE;
						}

						// Directories are copied so later changes to the caller's array do not
						// affect the cleaner; a null Directories array throws here.
						m_Settings.Directories = new string[settings.Directories.Length];
						Array.Copy(settings.Directories, m_Settings.Directories, settings.Directories.Length);
					}

					m_TimerContext = new object();

					// Create timer & first tick right now
					GlobalTimer.StartTimer(m_TimerContext, m_Settings.CheckInterval, m_TimerCallback, false);

					// The first cleanup runs at once on a pool thread instead of waiting a full
					// interval.
					Task.Factory.StartNew(() => { m_TimerCallback(); });
				}
			}
		}

		public void Stop()
		{
			lock (m_Lock)
			{
				if (m_TimerContext != null)
				{
					GlobalTimer.StopTimer(m_TimerContext);
					m_TimerContext = null;
				}
			}
		}

		private void TimerTick()
		{
			try
			{
				lock (m_Lock)
				{
					// A tick that arrives after Stop finds a null context and does nothing.
					if (m_TimerContext != null)
					{
						string[] dirs = m_Settings.Directories;
						int ageInDays = m_Settings.AgeInDays;
						
						// For all specified directories
						foreach (string dir in dirs)
						{
							// Cleanup
							FileLog.DeleteOldLogs(dir, ageInDays);
						}
					}
				}
			}
			catch
			{
			}
		}

		private Settings m_Settings = new Settings();

		private object m_Lock = new object();
		private object m_TimerContext;
		private MethodInvokerSimple m_TimerCallback;
	}
}
