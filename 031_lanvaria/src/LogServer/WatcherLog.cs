/*
 * Static front end for the watcher log area, writing sender-and-message lines under Log/Watcher
 * with prefix wtc_ unless configuration overrides. The LogObject is created on the first write or
 * property set. Writes go through LogObject.WriteQueue or straight to OnWrite depending on
 * LOG_QueuedWrite, and CloseLog, also run on Log.OnCloseCommand, drops the object so the next
 * write starts over.
 */
using System;
using lanvaria.Objects;
using lanvaria.LogServer.Object;
using lanvaria.Classes;

namespace lanvaria.LogServer
{
    public class WatcherLog
    {
        private static object m_LockObject = new object();
        private static LogObject m_Log;

        private static String m_BaseRoot = "Log";
        private static String m_BaseSubDir = "Watcher";
        private static String m_BasePrefix = "wtc_";
        private static String m_ConfigRoot = "LOG_root";
        private static String m_ConfigSubDir = "LOG_watcher";
        private static String m_ConfigPrefix = "LOGpref_watcher";

        private static CommonHandler m_WriteInvoker;
        private static bool m_QueuedWrite;

        static WatcherLog()
        {
            Log.OnCloseCommand += new MethodInvokerSimple(CloseLog);
        }

        private static void Init()
        {
            m_Log = new LogObject();
            m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);

            m_WriteInvoker = new CommonHandler(OnWrite);
            m_QueuedWrite = Utils.IsNullBool(AppConfiguration.AppSettings["LOG_QueuedWrite"], true);
        }

        public static void OnWrite(object[] param)
        {
            // The param layout is fixed by Write: sender, message, thread id, time.
            string Sender = (string)param[0];
            string Message = (string)param[1];
            int ThreadId = (int)param[2];
            DateTime dt = (DateTime)param[3];

            lock (m_LockObject)
            {
                if (m_Log == null)
                {
                    Init();
                }

                m_Log.Write(Sender, Message, ThreadId, dt);
            }
        }

        public static void Write(string Sender, string Message)
        {
            // A muted log makes Write return before queueing. OnWrite itself does not check, but
            // LogObject.Write still drops the line in silent mode.
            if ((m_Log != null) && (m_Log.SilentMode))
            {
                return;
            }

            int tid = LogObject.GetCurrentThreadId();
            object[] param = new object[] { Sender, Message, tid, DateTime.Now };
            // Before the first Init this flag is still false, so the first call goes straight to
            // OnWrite, which creates the log.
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
            lock (m_LockObject)
            {
                if (m_Log != null)
                {
                    m_Log.CloseLog();
                    m_Log = null;
                }
            }
        }

        /// <summary>
        /// These setters create the log if needed. The values live on that LogObject only and are
        /// lost when CloseLog drops it.
        /// </summary>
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

        public static String BaseRoot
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

        public static String BaseSubDir
        {
            set
            {
                if (m_Log == null)
                {
                    Init();
                }
                m_Log.BaseSubDir = value;
            }
        }

        public static String BasePrefix
        {
            set
            {
                if (m_Log == null)
                {
                    Init();
                }
                m_Log.BasePrefix = value;
            }
        }

        /// <summary>
        /// Returns "" while no log object exists.
        /// </summary>
        public static String CurrentLogFile
        {
            get
            {
                if (m_Log != null)
                {
                    return m_Log.CurrentLogFile;
                }
                return "";
            }
        }
    }
}
