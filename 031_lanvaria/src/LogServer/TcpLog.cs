/*
 * Static front end for the TCP log area, writing plain text lines without a sender column under
 * Log/Tcp with prefix tcp_ unless configuration overrides. Like the other facades, it creates its
 * LogObject lazily, can route writes through LogObject.WriteQueue, and drops the object on
 * CloseLog or Log.OnCloseCommand. It adds a two-level mute in which SilentGlobal forces silence
 * and Silent applies only while SilentGlobal is off.
 */
using System;
using lanvaria.Objects;
using lanvaria.LogServer.Object;
using lanvaria.Classes;

namespace lanvaria.LogServer
{
    public class TcpLog
    {
        private static object m_LockObject = new object();
        private static LogObject m_Log;

        private static String m_BaseRoot = "Log";
        private static String m_BaseSubDir = "Tcp";
        private static String m_BasePrefix = "tcp_";
        private static String m_ConfigRoot = "LOG_root";
        private static String m_ConfigSubDir = "LOG_tcp";
        private static String m_ConfigPrefix = "LOGpref_tcp";

        private static CommonHandler m_WriteInvoker;
        private static bool m_QueuedWrite;

        /// <summary>
        /// Kept so that turning SilentGlobal off restores the last Silent value.
        /// </summary>
        private static bool m_Silent = false;
        private static bool m_SilentGlobal = false;

        static TcpLog()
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
            // Checked again at run time, since a queued call can run after the log was muted.
            if ((m_Log != null) && (m_Log.SilentMode))
            {
                return;
            }

            // The param layout is fixed by Write: text, thread id, time.
            string Text = (string)param[0];
            int ThreadId = (int)param[1];
            DateTime dt = (DateTime)param[2];

            lock (m_LockObject)
            {
                if (m_Log == null)
                {
                    Init();
                }

                m_Log.Write(Text, ThreadId, dt);
            }
        }

        public static void Write(string Text)
        {
            // Muted calls return before anything is queued. While no log exists, the check is
            // skipped and the write goes ahead.
            if ((m_Log != null) && (m_Log.SilentMode))
            {
                return;
            }

            int tid = LogObject.GetCurrentThreadId();
            object[] param = new object[] { Text, tid, DateTime.Now };
            // The first call runs OnWrite directly, because m_QueuedWrite is only set by Init.
            if (m_QueuedWrite)
            {
                LogObject.RegisterWriteMessage(new object[] { m_WriteInvoker, param });
            }
            else
            {
                OnWrite(param);
            }
        }

        /// <summary>
        /// m_Silent and m_SilentGlobal outlive this, but Init does not reapply them, so a
        /// re-created LogObject is not muted until Silent or SilentGlobal is set again.
        /// </summary>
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
        /// The effective mute is SilentGlobal OR Silent. Setting Silent to false while SilentGlobal
        /// is true stays muted, and turning SilentGlobal off then applies the stored Silent.
        /// </summary>
        public static bool Silent
        {
            set
            {
                if (m_Log == null)
                {
                    Init();
                }

                m_Silent = value;

                if (m_SilentGlobal)
                {
                    m_Log.SilentMode = true;
                }
                else
                {
                    m_Log.SilentMode = m_Silent;
                }
            }
        }

        public static bool SilentGlobal
        {
            set
            {
                if (m_Log == null)
                {
                    Init();
                }

                m_SilentGlobal = value;

                if (m_SilentGlobal)
                {
                    m_Log.SilentMode = true;
                }
                else
                {
                    m_Log.SilentMode = m_Silent;
                }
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
