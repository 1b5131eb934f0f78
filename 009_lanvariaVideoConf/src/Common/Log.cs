/*
 * Serializes logging for the whole process through one lazily created LogObject. Write builds it
 * on first use from the directory and prefix fields below. CloseLog closes it and drops it, so the
 * next Write builds a fresh one.
 */
using lanvaria.LogServer.Object;

namespace lanvaria.VideoConf.Common
{
	public class Log
	{
		private Log()
		{
		}

		private static void Init()
		{
			m_Log = new LogObject();
			m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix,
				m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
		}

		public static void Write(string Sender, string Message)
		{
			lock (m_LockObject)
			{
				if (m_Log == null)
				{
					Init();
				}

				m_Log.Write(Sender, Message);
			}
		}

		public static void CloseLog()
		{
			lock (m_LockObject)
			{
				if (m_Log != null)
				{
					m_Log.CloseLog();
					m_Log = null;
				}
			}
		}

		public static string Prefix
		{
			get
			{
				return m_BasePrefix;
			}
			set
			{
				// Only Init reads this, so a new prefix applies the next time the log is created,
				// not to one already open.
				m_BasePrefix = value;
			}
		}

		public static bool Silent
		{
			set
			{
				if (m_Log == null)
				{
					Init();
				}

				m_Log.SilentMode = value;
			}
		}

		public static string BaseRoot
		{
			set
			{
				if (m_Log == null)
				{
					Init();
				}

				m_Log.BaseRoot = value;
			}
		}

		private static object m_LockObject = new object();

		private static LogObject m_Log;

		private static string m_BaseRoot = @"Log";
		private static string m_BaseSubDir = @"VideoConf";
		private static string m_BasePrefix = @"srv_svc";
		private static string m_ConfigRoot = "";
		private static string m_ConfigSubDir = "";
		private static string m_ConfigPrefix = "";
	}
}
