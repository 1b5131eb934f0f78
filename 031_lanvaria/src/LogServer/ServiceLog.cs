/*
 * Static front end for the service log area. The first write, or setting any property, creates a
 * LogObject writing under Log/Service with prefix svc_ unless configuration overrides. Write
 * stamps the caller's thread id and time, then either queues the call on LogObject.WriteQueue or
 * runs OnWrite directly, which writes under m_LockObject. CloseLog, also hooked to
 * Log.OnCloseCommand, closes and drops the LogObject so the next write builds a fresh one.
 */
using System;
using lanvaria.Objects;
using lanvaria.LogServer.Object;
using lanvaria.Classes;

namespace lanvaria.LogServer
{
    public class ServiceLog
    {
        private static object m_LockObject = new object();
        private static LogObject m_Log;

        private static String m_BaseRoot = "Log";
        private static String m_BaseSubDir = "Service";
        private static String m_BasePrefix = "svc_";
        private static String m_ConfigRoot = "LOG_root";
        private static String m_ConfigSubDir = "LOG_service";
        private static String m_ConfigPrefix = "LOGpref_service";

        private static CommonHandler m_WriteInvoker;
        private static bool m_QueuedWrite;

        static ServiceLog()
        {
            Log.OnCloseCommand += new MethodInvokerSimple(CloseLog);
        }

        private static void Init()
        {
            m_Log = new LogObject();
            m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);

            m_WriteInvoker = new CommonHandler(OnWrite);
            // m_QueuedWrite and m_WriteInvoker are set only here.
            m_QueuedWrite = Utils.IsNullBool(AppConfiguration.AppSettings["LOG_QueuedWrite"], true);
        }

        public static void OnWrite(object[] param)
        {
            // The param layout is fixed by Write: sender, message, thread id, time.
            string Sender = (string)param[0];
            string Message = (string)param[1];
            int ThreadId = (int)param[2];
            DateTime dt = (DateTime)param[3];

            // The lock serialises lazy creation and writing against other writers of this area
            // and against CloseLog.
            lock (m_LockObject)
            {
                if (m_Log == null)
                {
                    Init();
                }

                m_Log.Write(Sender, Message, ThreadId, dt);
            }
        }

        /// <summary>
        /// Before the first Init, m_QueuedWrite is still false, so the first Write goes straight to
        /// OnWrite, which runs Init; only later calls are queued. After CloseLog the flag and
        /// invoker stay set, and a queued OnWrite re-creates the log.
        /// </summary>
        public static void Write(string Sender, string Message)
        {
            int tid = LogObject.GetCurrentThreadId();
            object[] param = new object[] { Sender, Message, tid, DateTime.Now };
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
        /// These setters create the log if needed. Their values live on that LogObject only, so
        /// CloseLog discards them and a re-created log starts from the SetDirs defaults.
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
