/*
 * Writes service log lines through one lazily created LogObject that all threads share under a
 * single lock. Write stamps sender, message, thread id and current time. It then writes at once
 * through OnWrite or, when queued writing is on, passes OnWrite and those arguments to
 * LogObject.RegisterWriteMessage. CloseLog drops the LogObject, and the next write or property set
 * creates a fresh one; CloseLog also runs whenever Log raises OnCloseCommand.
 */
using System;

using ActivationLib.Objects;
using ActivationLib.Classes;
using ActivationLib.LogServer.Object;

namespace ActivationLib.LogServer
{
    internal class ServiceLog
    {
        private static object m_LockObject;

        private static LogObject m_Log;

        /// <summary>
        /// Default root, subfolder and file prefix, followed by three configuration key names;
        /// SetDirs receives all six in this order.
        /// </summary>
        private static string 
            m_BaseRoot,
            m_BaseSubDir,
            m_BasePrefix,
            m_ConfigRoot,
            m_ConfigSubDir,
            m_ConfigPrefix;

        private static CommonHandler m_WriteInvoker;
        /// <summary>
        /// Set only in Init, so until the log is first created it is false and Write calls OnWrite
        /// directly.
        /// </summary>
        private static bool m_QueuedWrite;

        static ServiceLog()
        {
            m_LockObject = new object();
            m_BaseRoot = "Log";
            m_BaseSubDir = "ActivateService";
            m_BasePrefix = "svc_";
            m_ConfigRoot = "LOG_root";
            m_ConfigSubDir = "LOG_service";
            m_ConfigPrefix = "LOGpref_service";

            Log.OnCloseCommand += new ActivationLib.Objects.MethodInvokerSimple(CloseLog);
        }

        private static void Init()
        {
            m_Log = new LogObject();
            m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
            m_WriteInvoker = new CommonHandler(OnWrite);

            // Any value other than exactly "0" turns queuing on.
            m_QueuedWrite = AppConfiguration.AppSettings["LOG_QueuedWrite"] != "0";
        }

        /// <summary>
        /// Unpacks the array built by Write in its order; the time was taken in Write, so a queued
        /// line keeps the moment it was logged.
        /// </summary>
        public static void OnWrite(object[] param)
        {
            string Sender = (string)param[0];
            string Message = (string)param[1];
            int ThreadID = (int)param[2];
            DateTime WriteTime = (DateTime)param[3];

            lock (m_LockObject)
            {
                if (m_Log == null) Init();
                m_Log.Write(Sender, Message, ThreadID, WriteTime);
            }
        }

        public static void Write(string Sender, string Message)
        {
            int ThreadID = LogObject.GetCurrentThreadId();

            object[] par = new object[] { Sender, Message, ThreadID, DateTime.Now };
            if (m_QueuedWrite)
            {
                LogObject.RegisterWriteMessage(new object[] { m_WriteInvoker, par });
            }
            else
                OnWrite(par);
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

        public static bool Silent
        {
            set
            {
                if (m_Log == null) Init();
                m_Log.SilentMode = value;
            }
        }

        public static string BaseRoot
        {
            set
            {
                if (m_Log == null) Init();
                m_Log.BaseRoot = value;
            }
        }

        public static string CurrentLogFile
        {
            get
            {
                if (m_Log != null) return m_Log.CurrentLogFile;
                else return "";
            }
        }

	}
}
