using System;
using lanvaria.Objects;
using lanvaria.LogServer.Object;
using lanvaria.Classes;

namespace lanvaria.LogServer
{
    /// <summary>
    /// Static front for the watcher's trace log (thread enter/leave timings) under Log\WatcherTrace
    /// with the prefix wtt_; it follows the rules of WatcherLog.
    /// </summary>
    public class WatcherTraceLog
    {
        private static object m_LockObject = new object();
        private static LogObject m_Log;

        private static CommonHandler m_WriteInvoker;
        private static bool m_QueuedWrite;

        static WatcherTraceLog()
        {
            Log.OnCloseCommand += new MethodInvokerSimple(CloseLog);
        }

        private static void Init()
        {
            m_Log = new LogObject();
            m_Log.SetDirs("Log", "WatcherTrace", "wtt_", "LOG_root", "LOG_watchertrace", "LOGpref_watchertrace");

            m_WriteInvoker = new CommonHandler(OnWrite);
            m_QueuedWrite = Utils.IsNullBool(AppConfiguration.AppSettings["LOG_QueuedWrite"], true);
        }

        public static void OnWrite(object[] param)
        {
            lock (m_LockObject)
            {
                if (m_Log == null)
                {
                    Init();
                }

                m_Log.Write((string)param[0], (string)param[1], (int)param[2], (DateTime)param[3]);
            }
        }

        public static void Write(string Sender, string Message)
        {
            if ((m_Log != null) && (m_Log.SilentMode))
            {
                return;
            }

            object[] param = new object[] { Sender, Message, LogObject.GetCurrentThreadId(), DateTime.Now };
            if (m_QueuedWrite)
            {
                LogObject.RegisterWriteMessage(new object[] { m_WriteInvoker, param });
            }
            else
            {
                OnWrite(param);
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

        public static bool Silent
        {
            set
            {
                lock (m_LockObject)
                {
                    if (m_Log == null)
                    {
                        Init();
                    }
                    m_Log.SilentMode = value;
                }
            }
        }

        public static String BaseRoot
        {
            set
            {
                lock (m_LockObject)
                {
                    if (m_Log == null)
                    {
                        Init();
                    }
                    m_Log.BaseRoot = value;
                }
            }
        }
    }
}
