/*
 * Writes plugin log lines through one lazily created, shared LogObject, stamping each line with
 * the time and the native thread id. Write serializes callers with a lock. A call that re-enters
 * Write on the same thread while a write is in progress is queued, and the outer call flushes the
 * queue. Silent and BaseRoot also create the log object on first use. CloseLog drops it, so the
 * next write builds a new one.
 */
using System;
using lanvaria.LogServer;
using lanvaria.LogServer.Object;
using lanvaria.Objects;

namespace lanvaria.Plugins
{
    public class LogPlugin
    {
        /// <summary>
        /// Guards the whole body of Write. C# locks are re-entrant, so a nested Write on the same
        /// thread gets past this and is caught by m_Qindex instead.
        /// </summary>
        private static object m_LockObject = new object();
        private static LogObject m_Log = null;
        private static string m_BaseRoot = "Log";
        private static string m_BaseSubDir = "Plugin";
        private static string m_BasePrefix = "plg_";
        private static string m_ConfigRoot = "LOG_root";
        private static string m_ConfigSubDir = "LOG_plugin";
        private static string m_ConfigPrefix = "LOGpref_plugin";

        /// <summary>
        /// The handler is hooked once per AppDomain, and any failure while subscribing is ignored.
        /// </summary>
        static LogPlugin()
        {
            try
            {
                Log.OnCloseCommand += new MethodInvokerSimple(CloseLog);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Uses the current m_BasePrefix as it stands. Once m_Log exists, Write skips its own
        /// prefix selection.
        /// </summary>
        private static void Init()
        {
            m_Log = new LogObject();
            m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
        }

        public static bool Silent { set { if (m_Log == null) Init(); m_Log.SilentMode = value; } }
        public static string BaseRoot { set { if (m_Log == null) Init(); m_Log.BaseRoot = value; } }

        private static System.Collections.ArrayList m_Queue = new System.Collections.ArrayList();
        /// <summary>
        /// True only while Write is logging, so a nested call on the same thread queues its text
        /// instead of writing.
        /// </summary>
        private static bool m_Qindex = false;

        public static void Write(string Text)
        {
            lock (m_LockObject)
            {
                if (m_Qindex)
                {
                    m_Queue.Add(Text);
                    return;
                }

                m_Qindex = true;
                try
                {

                if (m_Log == null)
                {
                    m_Log = new LogObject();

                    // Inside a domain whose friendly name contains "plugindomain", the domain hash
                    // is added to the prefix. For example, hash 42 gives "plg_00042_".
                    if (AppDomain.CurrentDomain.FriendlyName.ToLower().IndexOf("plugindomain") >= 0)
                        m_BasePrefix = "plg_" + AppDomain.CurrentDomain.GetHashCode().ToString("00000") + "_";
                    else
                        m_BasePrefix = "plg_";

                    m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
                }

                string number = Utils.GetCurrentThreadId_Native().ToString();
                // Left-pads the id to 7 characters, so 1234 becomes "   1234" and the columns line
                // up.
                if (number.Length < 7) number = new string(' ', 7 - number.Length) + number;

                string thread = DateTime.Now.ToString("HH:mm:ss:fff");

                m_Log.Write("{0} {1}   {2}", new object[] { thread, number, Text });
                // Queued texts are written with the outer call's time and thread id, oldest first.
                while (m_Queue.Count > 0)
                {
                    string t = (string)m_Queue[0];
                    m_Log.Write("{0} {1}   {2}", new object[] { thread, number, t });
                    m_Queue.RemoveAt(0);
                }
                }
                finally
                {
                // Reset in finally so an exception in LogObject does not leave every later call
                // queued forever.
                m_Qindex = false;
                }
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
