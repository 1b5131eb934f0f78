/*
 * Serializes log lines from the copier into one lazily created LogObject, which writes under
 * Log\Copier with the prefix cpr_ unless the config keys LOG_root, LOG_copier and LOGpref_copier
 * override them. Each line starts with a millisecond timestamp and the padded managed thread id.
 * CloseLog closes the file, and the next Write builds a fresh LogObject.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.LogServer.Object;

namespace galriTra.Starter
{
	/// <summary>
	/// Log Writer for ClientCopier
	/// </summary>
	public class LogCopier
	{
		private static LogObject m_Log = null;

		private LogCopier()
		{}

		private static int GetCurrentThreadId()
		{
			return Thread.CurrentThread.ManagedThreadId;
		}

		private static object m_LockObject = new object();
        private static string m_BaseRoot   = "Log";
        private static string m_BaseSubDir = "Copier";
        private static string m_BasePrefix = "cpr_";
        private static string m_ConfigRoot = "LOG_root";
        private static string m_ConfigSubDir = "LOG_copier";
        private static string m_ConfigPrefix = "LOGpref_copier";

		public static void Write(string Text)
		{
			lock(m_LockObject)
			{
				if (m_Log == null)
				{
					m_Log = new LogObject();
					m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
				}

				int thid = GetCurrentThreadId();
				string th = thid.ToString();
				// Right-aligns the thread id in seven columns, so id 12 becomes five spaces
				// followed by 12.
				if (th.Length < 7) th = new String(' ', 7 - th.Length) + th;

				DateTime dt = DateTime.Now;

				string strTime = dt.ToString("HH:mm:ss:fff");

				m_Log.Write("{0} {1}   {2}", new object[] { strTime, th, Text });
			}
		}

		public static void CloseLog()
		{
			if (m_Log != null)
			{
				m_Log.CloseLog();
				m_Log = null;
			}
		}
	}
}
