/*
 * Serializes the starter's logging behind one static lock. The first Write lazily builds a
 * LogObject whose defaults are Log, Starter and str_, with the LOG_root, LOG_starter and
 * LOGpref_starter config keys able to override them. Each line gets a time stamp and a padded
 * thread id. CloseLog drops the shared log, so a later Write builds and configures a fresh one.
 */
using System;
using lanvaria.LogServer.Object;
using lanvaria.Objects;

namespace galriTra
{
	public class LogStarter
	{
        /// <summary>
        /// Guards both the lazy creation of m_Log and every write, so two threads cannot each
        /// create a LogObject.
        /// </summary>
        private static object m_LockObject = new object();
        private static LogObject m_Log = null;

        private static string m_BaseRoot = "Log";
        private static string m_BaseSubDir = "Starter";
        private static string m_BasePrefix = "str_";
        private static string m_ConfigRoot = "LOG_root";
        private static string m_ConfigSubDir = "LOG_starter";
        private static string m_ConfigPrefix = "LOGpref_starter";

        private LogStarter()
        {
        }
        
		public static void Write(string Text)
		{
			#region code

		    lock(m_LockObject)
		    {
                if (m_Log == null)
                {
                    m_Log = new LogObject();
                    m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
                }

                string smid = AppDomain.GetCurrentThreadId().ToString();
                // Left-pads the thread id to 7 characters so columns line up; for example, id 4312
                // becomes three spaces then 4312.
                if (smid.Length < 7) smid = new string(' ', 7 - smid.Length) + smid;
                string tm = DateTime.Now.ToString("HH:mm:ss:fff");
                // Uses the format overload, which adds no prefix of its own, so each line carries
                // only this time stamp and thread id.
                m_Log.Write("{0} {1}   {2}", new object[] {tm, smid, Text});
		    }
		
			#endregion
		}

        public static void CloseLog()
        {
            #region code
            
            if(m_Log != null)
            {
                m_Log.CloseLog();
                m_Log = null;
            }

            #endregion
        }

	}
}
