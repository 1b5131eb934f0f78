using System;
using System.Windows.Forms;

using lanvaria.LogServer.Object;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// Summary description for Log.
	/// </summary>
	public class LogStarter
	{
		#region ==================== Members

		/// <summary>
		/// Объект, по которому нужно делать lock перед блоками, работающими с потоком,
		/// в котором открыт лог
		/// </summary>
		private static object m_LockObject = new object();

        /// <summary>
        /// Created lazily by the first Write and shared by every caller in this domain.
        /// </summary>
        private static LogObject m_Log;

        private static string m_BaseRoot		= "Log";
        private static string m_BaseSubDir		= "Starter";
        private static string m_BasePrefix		= "str_";
        private static string m_ConfigRoot		= "LOG_root";
        private static string m_ConfigSubDir	= "LOG_starter";
        private static string m_ConfigPrefix	= "LOGpref_starter";

        private LogStarter()
		{
		}

		/// <summary>
		/// Write a message
		/// </summary>
		/// <param name="Text">Text</param>
		public static void Write(string Text)
		{
			lock (m_LockObject)
			{
                if (m_Log == null)
                {
                    m_Log = new LogObject();
                    m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
                }
				string strthread = LogObject.GetCurrentThreadId().ToString();
				// Thread ids are right-aligned to 7 characters so log columns line up; for example
				// 42 becomes five spaces followed by "42".
				if (strthread.Length < 7) strthread = new String(' ', 7 - strthread.Length) + strthread;
			
				DateTime s = DateTime.Now;
				string sTime = s.ToString("HH:mm:ss:fff");
                // The formatted line is handed to the three-argument format overload of LogObject,
                // so thread and time fields are added here rather than by LogObject.
                m_Log.Write("{0} {1}   {2}", new object[] { sTime, strthread, Text });
			}
		} // void Write

		/// <summary>
		/// Закрыть лог
		/// </summary>
		public static void CloseLog()
		{
			if (m_Log != null)
			{
                m_Log.CloseLog();
                m_Log = null;
			}
		}

		#endregion // Methods

	}
}
