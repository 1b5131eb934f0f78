/*
 * Writes timestamped lines to a log whose directories and prefix come from the fields below,
 * through a lazily created LogObject, either immediately or via LogObject's shared write queue.
 * Every Write overload funnels into the four-argument Write. That method packs six parameters and
 * either calls OnWrite directly or queues m_WriteInvoker with them. OnWrite formats the line and
 * writes it under m_LockObject, creating the LogObject on first use. CloseLog discards the
 * LogObject so the next write builds a fresh one, and CloseAll shuts this log down together with
 * the other log classes.
 */
using System;
using System.Text;
using ActivationLib.Classes;
using ActivationLib.LogServer.Object;
using ActivationLib.Objects;

namespace ActivationLib.LogServer
{
    class LogType
    {
        /// <summary>
        /// Both labels are eleven characters wide, so columns line up; any other value maps to an
        /// empty string.
        /// </summary>
        public static string ToString(ELogType llt)
        {
            switch (llt)
            {
                case ELogType.Exception:
                    return "Exception  ";
                case ELogType.Information:
                    return "Information";               
            }
            return "";
        }

        private LogType() { }
    }

    class Log
    {
        #region Containers

        private static object m_LockObject;

        public static event MethodInvokerSimple OnCloseCommand;

        private static LogObject m_Log;

        private static string m_BaseRoot      = "Log";
        private static string m_BaseSubDir    = "ActivateException";
        private static string m_BasePrefix    = "exc_";
        private static string m_ConfigRoot    = "LOG_root";
        private static string m_ConfigSubDir  = "LOG_exception";
        private static string m_ConfigPrefix  = "LOGpref_exception";

        private static CommonHandler m_WriteInvoker;
        /// <summary>
        /// This stays false until Init runs, so writes made before the first OnWrite or property
        /// set go out directly rather than through the queue.
        /// </summary>
        private static bool m_QueuedWrite = false;
        

        #endregion

        #region Static --- Constructor

        static Log()
        {
            m_LockObject = new object();
            // Subscribing CloseLog here means CloseAll also reaches this log through
            // OnCloseCommand, in addition to its direct call.
            OnCloseCommand += new MethodInvokerSimple(CloseLog);
        }

        #endregion 

        #region Static --- Private

        private static void Init()
        {
            m_Log = new LogObject();
            m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, 
                m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
            m_Log.ClearOnOpen = true;

            m_WriteInvoker = new CommonHandler(OnWrite);
            // Any setting other than "0" turns queued writing on; the value is read again each
            // time a closed log is rebuilt by Init.
            m_QueuedWrite = AppConfiguration.AppSettings["LOG_QueuedWrite"] != "0";
        }

        /// <summary>
        /// Expects parameters in the order Write packs them: type, module, text, extended text,
        /// thread id, timestamp.
        /// </summary>
        public static void OnWrite(object[] param)
        {
            ELogType Type = (ELogType)param[0]; 
            string Module = (string)param[1];  
            string Text = (string)param[2];
            string ExtendedText = (string)param[3]; 
            int threadId = (int)param[4];
            DateTime Now = (DateTime)param[5];

            object[] logParam = new object[6];
            StringBuilder sbMask = new StringBuilder();

            string sThId = threadId.ToString();
            // Left-pads the thread id to seven characters, so 42 becomes five spaces followed by
            // "42"; longer ids are left as they are.
            if (sThId.Length < 7) sThId = new string(' ', 7 - sThId.Length) + sThId;

            // The mask grows only with non-empty parts. With module "Net", text "ok" and no
            // extended text, it becomes "{0}  {1}   {2}:  {4}\n", while logParam always holds six
            // entries.
            sbMask.Append("{0}  {1}   ");
            logParam[0] = Now.ToString("HH:mm:ss:fff");
            logParam[1] = sThId;
            if (Module.Length > 0)
            {
                sbMask.Append("{2}:  ");

            }
            logParam[2] = Module;
            sbMask.Append("{4}");
            logParam[3] = LogType.ToString(Type);
            logParam[4] = Text;
            if (ExtendedText.Length > 0)
            {
                sbMask.Append("; {5}");
            }
            logParam[5] = ExtendedText;
            sbMask.Append("\n");

            lock (m_LockObject)
            {
                // Init runs inside the lock, so concurrent first writers create only one
                // LogObject.
                if (m_Log == null) Init();
                m_Log.Write(sbMask.ToString(), logParam);
            }
        }

        #endregion

        #region Static --- Public

        public static void Write(ELogType Type, string Module, string Text, string ExtendedText)
        {
            // Thread id and time are captured at the call, so queued lines keep the caller's
            // values rather than those of the thread that writes them later.
            int threadId = LogObject.GetCurrentThreadId();

            object[] mParams = new object[] { Type, Module, Text, ExtendedText, threadId , DateTime.Now};

            if (m_QueuedWrite)
            {
                LogObject.RegisterWriteMessage(new object[2] { m_WriteInvoker, mParams });
            }
            else
            {
                OnWrite(mParams);
            }
        }

        public static void Write(ELogType Type, string Module, string Text)
        {
            Write(ELogType.Information, Module, Text, "");
        }

        public static void Write(string Module, string Text, string ExtendedText)
        {
            Write(ELogType.Information, Module, Text, ExtendedText);
        }

        public static void Write(string Module, string Text)
        {
            Write(ELogType.Information, Module, Text, "");
        }

        public static void Write(string Text)
        {
            Write(ELogType.Information, "", Text, "");
        }

        public static void CloseLog()
        {
            lock (m_LockObject)
            {
                if (m_Log != null)
                {
                    m_Log.CloseLog();
                    // Nulling the field makes the next OnWrite, Silent or BaseRoot call rebuild
                    // the log through Init.
                    m_Log = null;
                }
            }
        }

        public static void OpenLog()
        {
            lock (m_LockObject)
            {
                // This only reopens an existing log; after CloseLog there is nothing to reopen
                // until a write recreates it.
                if (m_Log != null)
                {
                    m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, 
                        m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
                    m_Log.OpenLog();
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

        public static int CountQueueLog
        {
            get
            {
                return LogObject.WriteQueue.CurrentCountNoLock;
            }
        }

        public static string CurrentLogFile
        {
            get
            {
                if (m_Log != null) return m_Log.CurrentLogFile;
                return "";
            }
        }
        #endregion


        /// <summary>
        /// Log.CloseLog runs twice here, once directly and once through OnCloseCommand; the second
        /// call finds m_Log null and does nothing. Exceptions thrown by OnCloseCommand handlers are
        /// swallowed.
        /// </summary>
        public static void CloseAll()
        {
            ActivationLib.LogServer.CommonLog.CloseLog();
            ActivationLib.LogServer.Log.CloseLog();
            ActivationLib.LogServer.ServiceLog.CloseLog();
            ActivationLib.LogServer.TcpLog.CloseLog();

            try
            {
                if (OnCloseCommand != null) OnCloseCommand();
            }
            catch
            {
            }
        }

    }
}
