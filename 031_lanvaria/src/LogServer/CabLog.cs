/*
 * Provides static, per-category log writers. Each one lazily creates a single Object.LogObject,
 * configures it through SetDirs with fixed default names, and routes writes through its own lock.
 * Write records the caller's thread id and time, then either calls OnWrite directly or hands the
 * OnWrite invoker and its arguments to LogObject.RegisterWriteMessage, depending on the
 * LOG_QueuedWrite setting read in Init. OnWrite creates the LogObject on first use under the class
 * lock; CloseLog closes it and drops it, so the next write builds a fresh one. Log also formats
 * timestamped lines and owns OnCloseCommand, which the other classes here subscribe their CloseLog
 * to, and Log.CloseAll closes each listed category before raising that event.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

using lanvaria.Classes;

using lanvaria.Objects;

namespace lanvaria.LogServer
{
    /// <summary>
    /// Debug Log ---------------------------------------------------------------
    /// </summary>
	public class DebugLog
	{
		/// <summary>
		/// Subscribes CloseLog to Log.OnCloseCommand, so Log.CloseAll also reaches this log through
		/// the event; the runtime runs this before any DebugLog member is first used.
		/// </summary>
		static DebugLog()
		{
			Log.OnCloseCommand += new MethodInvokerSimple( CloseLog );
		}
		private static void Init()
		{
			// Runs from OnWrite under m_LockObject and from the property setters; each call
			// replaces m_Log with a new LogObject and also resets the invoker and the queue flag.
			m_Log = new Object.LogObject();

			// SetDirs takes the three m_Base defaults first, then the three m_Config names, in
			// that order.
			m_Log.SetDirs( m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix );

			m_WriteInvoker = new CommonHandler( OnWrite );

			// m_QueuedWrite stays false until Init runs, so the first Write goes straight to
			// OnWrite, which calls Init; from then on writes are queued unless LOG_QueuedWrite
			// reads as false, with true passed as the fallback.
			m_QueuedWrite  = Utils.IsNullBool( AppConfiguration.AppSettings["LOG_QueuedWrite"], true );
		}

		public static void OnWrite( object[] param )
		{
			// Write puts the message text in slot 0, so the value named Module here is that text;
			// the thread id and time come from Write, so a queued message keeps the caller's
			// thread and moment.
			string   Module   = (string)param[0];
		    int      ThreadID = (int)param[1];
		    DateTime DT       = (DateTime)param[2];

			Monitor.Enter( m_LockObject );
			try
			{
				// Lazy creation sits inside the lock so two concurrent writers cannot both build a
				// LogObject; after CloseLog has set m_Log to null, the next write opens a new one
				// here.
				if( m_Log == null )
					Init();

				m_Log.Write( Module, ThreadID, DT );
			}
			finally
			{
				Monitor.Exit( m_LockObject );
			}
		}

		/// <summary>
		/// Записать лог
		/// </summary>
		public static void Write( string Text )
		{
			// Before Init there is no LogObject, so silence only takes effect once the Silent
			// setter has created one and set it.
			if( m_Log != null && m_Log.SilentMode )
				return;

		    int  ThreadID = Object.LogObject.GetCurrentThreadId();
			object[] param = new object[]{ Text, ThreadID, DateTime.Now };

			// When queuing is on, the invoker and its argument array travel as a pair to
			// RegisterWriteMessage instead of being written on this thread.
			if( m_QueuedWrite )
				Object.LogObject.RegisterWriteMessage( new object[]{ m_WriteInvoker, param } );
			else
				OnWrite( param );
		}

		// -------------------------------------------------------------------------
		// Control Methods ---------------------------------------------------------
		// -------------------------------------------------------------------------

		public static void CloseLog()
		{
			// This takes the lock, like Log.CloseLog, so it does not race with OnWrite on
			// another thread.
			Monitor.Enter( m_LockObject );
			try
			{
				if( m_Log != null )
				{
					// Setting m_Log to null after closing makes a repeated close harmless:
					// Log.CloseAll reaches this method twice, once directly and once through
					// OnCloseCommand, and the second call finds null and does nothing.
					m_Log.CloseLog();
					m_Log = null;
				}
			}
			finally
			{
				Monitor.Exit( m_LockObject );
			}
		}

		/// <summary>
		/// The setter creates the LogObject if needed, because silence is stored on it; there is no
		/// getter.
		/// </summary>
		public static bool Silent
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.SilentMode = value;
			}
		}

		public static string BaseRoot
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.BaseRoot = value;
			}
		}

		public static string BaseSubDir
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.BaseSubDir = value;
			}
		}

		public static string BasePrefix
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.BasePrefix = value;
			}
		}

		/// <summary>
		/// Returns an empty string until a write or setter has created the LogObject, and again
		/// after CloseLog.
		/// </summary>
		public static string CurrentLogFile
		{
			get
			{
				if( m_Log != null )
					return m_Log.CurrentLogFile;
				else
					return "";
			}
		}

		// -------------------------------------------------------------------------
		// Members -----------------------------------------------------------------
		// -------------------------------------------------------------------------

		// Object
		private static object  m_LockObject = new object();
		//
		private static Object.LogObject m_Log = null;

		// InitStrings
		private static string m_BaseRoot      = "Log";
		/// <summary>
		/// These are the defaults for every Init. The property setters change the LogObject, not
		/// these fields, so a re-Init after CloseLog starts from these values again.
		/// </summary>
		private static string m_BaseSubDir    = "Debug";
		private static string m_BasePrefix    = "dbg_";
		/// <summary>
		/// Handed to SetDirs after the defaults; LOG_root is shared by all four classes here, while
		/// the sub-directory and prefix names differ per class.
		/// </summary>
		private static string m_ConfigRoot    = "LOG_root";
		private static string m_ConfigSubDir  = "LOG_debug";
		private static string m_ConfigPrefix  = "LOGpref_debug";

		// Write
		private static CommonHandler m_WriteInvoker = null;
		/// <summary>
		/// Stays false until Init and keeps its value across CloseLog, as does m_WriteInvoker.
		/// </summary>
		private static bool m_QueuedWrite = false;
	}

    /// <summary>
    /// HAL Remote Log ----------------------------------------------------------
    /// </summary>
    public class HALRemoteLog
    {
        /// <summary>
        /// Same subscription as DebugLog; this class exposes only the Silent and BaseRoot setters,
        /// not BaseSubDir or BasePrefix.
        /// </summary>
        static HALRemoteLog()
        {
            Log.OnCloseCommand += new MethodInvokerSimple(CloseLog);
        }
        private static void Init()
        {
            m_Log = new Object.LogObject();

            m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);

            m_WriteInvoker = new CommonHandler(OnWrite);

            m_QueuedWrite = Utils.IsNullBool(AppConfiguration.AppSettings["LOG_QueuedWrite"], true);
        }

        public static void OnWrite(object[] param)
        {
            // Slot 0 again holds the message text from Write, passed on as Module.
            string Module = (string)param[0];
            int ThreadID = (int)param[1];
            DateTime DT = (DateTime)param[2];

            Monitor.Enter(m_LockObject);
            try
            {
                if (m_Log == null)
                    Init();

                m_Log.Write(Module, ThreadID, DT);
            }
            finally
            {
                Monitor.Exit(m_LockObject);
            }
        }

        /// <summary>
        /// Записать лог
        /// </summary>
        public static void Write(string Text)
        {
            if (m_Log != null && m_Log.SilentMode)
                return;

            int ThreadID = Object.LogObject.GetCurrentThreadId();
            object[] param = new object[] { Text, ThreadID, DateTime.Now };

            if (m_QueuedWrite)
                Object.LogObject.RegisterWriteMessage(new object[] { m_WriteInvoker, param });
            else
                OnWrite(param);
        }

        // -------------------------------------------------------------------------
        // Control Methods ---------------------------------------------------------
        // -------------------------------------------------------------------------

        public static void CloseLog()
        {
            Monitor.Enter(m_LockObject);
            try
            {
                if (m_Log != null)
                {
                    // Dropping the instance lets the next write re-run Init with the HALRemote
                    // defaults.
                    m_Log.CloseLog();
                    m_Log = null;
                }
            }
            finally
            {
                Monitor.Exit(m_LockObject);
            }
        }

        public static bool Silent
        {
            set
            {
                if (m_Log == null)
                    Init();

                m_Log.SilentMode = value;
            }
        }

        public static string BaseRoot
        {
            set
            {
                if (m_Log == null)
                    Init();

                m_Log.BaseRoot = value;
            }
        }

        public static string CurrentLogFile
        {
            get
            {
                if (m_Log != null)
                    return m_Log.CurrentLogFile;
                else
                    return "";
            }
        }

        // -------------------------------------------------------------------------
        // Members -----------------------------------------------------------------
        // -------------------------------------------------------------------------

        // Object
        private static object m_LockObject = new object();
        //
        private static Object.LogObject m_Log = null;

        // InitStrings
        private static string m_BaseRoot = "Log";
        /// <summary>
        /// HALRemote defaults; the root name is the same as in the other classes.
        /// </summary>
        private static string m_BaseSubDir = "HALRemote";
        private static string m_BasePrefix = "hsa_";
        private static string m_ConfigRoot = "LOG_root";
        private static string m_ConfigSubDir = "LOG_halremote";
        private static string m_ConfigPrefix = "LOGpref_halremote";
        // Write
        private static CommonHandler m_WriteInvoker = null;
        private static bool m_QueuedWrite = false;
    }

    /// <summary>
    /// Local Log ---------------------------------------------------------------
    /// </summary>
	public class LocalLog
	{
		static LocalLog()
		{
			Log.OnCloseCommand += new MethodInvokerSimple( CloseLog );
		}
		private static void Init()
		{
			m_Log = new Object.LogObject();
			// Setting DontUseRemote is the only step that differs from DebugLog's Init; it is
			// applied again to each new LogObject created after a close.
			m_Log.DontUseRemote = true;

			m_Log.SetDirs( m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix );

			m_WriteInvoker = new CommonHandler( OnWrite );

			m_QueuedWrite  = Utils.IsNullBool( AppConfiguration.AppSettings["LOG_QueuedWrite"], true );
		}

		public static void OnWrite( object[] param )
		{
			string   Module   = (string)param[0];
		    int      ThreadID = (int)param[1];
		    DateTime DT       = (DateTime)param[2];

			Monitor.Enter( m_LockObject );
			try
			{
				if( m_Log == null )
					Init();

				m_Log.Write( Module, ThreadID, DT );
			}
			finally
			{
				Monitor.Exit( m_LockObject );
			}
		}

		/// <summary>
		/// Записать лог
		/// </summary>
		public static void Write( string Text )
		{
			if( m_Log != null && m_Log.SilentMode )
				return;

		    int  ThreadID = Object.LogObject.GetCurrentThreadId();
			object[] param = new object[]{ Text, ThreadID, DateTime.Now };

			if( m_QueuedWrite )
				Object.LogObject.RegisterWriteMessage( new object[]{ m_WriteInvoker, param } );
			else
				OnWrite( param );
		}

		// -------------------------------------------------------------------------
		// Control Methods ---------------------------------------------------------
		// -------------------------------------------------------------------------

		public static void CloseLog()
		{
			Monitor.Enter( m_LockObject );
			try
			{
				if( m_Log != null )
				{
					m_Log.CloseLog();
					m_Log = null;
				}
			}
			finally
			{
				Monitor.Exit( m_LockObject );
			}
		}

		public static bool Silent
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.SilentMode = value;
			}
		}

		public static string BaseRoot
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.BaseRoot = value;
			}
		}

		public static string BaseSubDir
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.BaseSubDir = value;
			}
		}

		public static string BasePrefix
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.BasePrefix = value;
			}
		}

		public static string CurrentLogFile
		{
			get
			{
				if( m_Log != null )
					return m_Log.CurrentLogFile;
				else
					return "";
			}
		}

		// -------------------------------------------------------------------------
		// Members -----------------------------------------------------------------
		// -------------------------------------------------------------------------

		// Object
		private static object  m_LockObject = new object();
		//
		private static Object.LogObject m_Log = null;

		// InitStrings
		private static string m_BaseRoot      = "Log";
		/// <summary>
		/// Local defaults, used on every re-creation.
		/// </summary>
		private static string m_BaseSubDir    = "Local";
		private static string m_BasePrefix    = "loc_";
		private static string m_ConfigRoot    = "LOG_root";
		private static string m_ConfigSubDir  = "LOG_loc";
		private static string m_ConfigPrefix  = "LOGpref_loc";

		// Write
		private static CommonHandler m_WriteInvoker = null;
		private static bool m_QueuedWrite = false;
	}

    /// <summary>
    /// Log Types ---------------------------------------------------------------
    /// </summary>
	public class LogType
	{
		/// <summary>
		/// Pads "Exception" (9 characters) with two spaces to match "Information" (11), so both
		/// names have the same width; any other value maps to an empty string.
		/// </summary>
		public static string ToString( ELogType llt )
		{
			switch( llt )
			{
				case ELogType.Exception:		return "Exception  ";
				case ELogType.Information:		return "Information";

				default:
					return "";
			}
		}

		/// <summary>
		/// The private constructor means the class is only used through its static member.
		/// </summary>
		private LogType(){}
	}

    /// <summary>
    /// Exception Log -----------------------------------------------------------
    /// </summary>
	public class Log
	{
		/// <summary>
		/// Log subscribes its own CloseLog to its own event, so CloseAll closes it twice, and the
		/// second call is a no-op.
		/// </summary>
		static Log()
		{
			OnCloseCommand += new MethodInvokerSimple( CloseLog );
		}

		private static void Init()
		{
			m_Log = new Object.LogObject();

			m_Log.SetDirs( m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix );

			// ClearOnOpen is set after SetDirs, and only for this exception log.
			m_Log.ClearOnOpen = true;

			m_WriteInvoker = new CommonHandler( OnWrite );

			m_QueuedWrite  = Utils.IsNullBool( AppConfiguration.AppSettings["LOG_QueuedWrite"], true );
		}

		public static void OnWrite( object[] param )
		{
		    // The slot order matches the array built in the four-argument Write: type, module,
		    // text, extended text, thread id, time.
		    ELogType eType    = (ELogType)param[0];
			string   Module   = (string)param[1];
			string   Text     = (string)param[2];
			string   ExText   = (string)param[3];
		    int      ThreadID = (int)param[4];
		    DateTime DT       = (DateTime)param[5];
		    // args keeps fixed slots 0 to 5, so leaving {2} or {5} out of the format does not
		    // shift the other indices.
		    object[] args     = new object[6];

			StringBuilder sb = new StringBuilder();
			string strTID = ThreadID.ToString();

			// Left-pads the thread id with spaces to seven characters: for 1234, a 3-char array of
			// '\0' becomes three spaces, giving "   1234". Ids of seven or more digits are left
			// unchanged.
			if (strTID.Length < 7)
			{
				strTID = new string(new char[7 - strTID.Length]).Replace("\0", " ") + strTID;
			}

			sb.Append("{0}  {1}   ");
			// The pattern uses a colon before milliseconds, for example 14:05:09:123.
			args[0] = DT.ToString( @"HH:mm:ss:fff" );
			args[1] = strTID;

			// Module and ExText must be non-null because Length is read on them; the Write
			// overloads pass "" for missing parts, which drops the "module:" and "; extended"
			// segments.
			if (Module.Length > 0)
			{
				sb.Append("{2}:  ");
			}
			args[2] = Module;

			// Worked case: time 14:05:09.123, thread 1234, module "Db", text "fail" and empty
			// ExText build "{0}  {1}   {2}:  {4}\n", which with these args reads "14:05:09:123
			// 1234   Db:  fail" plus a newline.
			sb.Append("{4}");
			args[3] = LogType.ToString(eType);
			args[4] = Text;

			if (ExText.Length > 0)
			{
				sb.Append("; {5}");
			}
			args[5] = ExText;

			sb.Append("\n");

			// The line is formatted before the lock is taken, so only creating the LogObject and
			// writing are serialized.
			Monitor.Enter(m_LockObject);
			try
			{
				if (m_Log == null)
					Init();

				// The format string and args go to LogObject.Write together, not as a
				// pre-formatted line.
				m_Log.Write(sb.ToString(), args);
			}
			finally
			{
				Monitor.Exit(m_LockObject);
			}
		}

		/// <summary>
		/// Every other overload ends here; the parameter order must match the slots OnWrite reads.
		/// </summary>
		public static void Write( ELogType Type, string Module, string Text, string ExtendedText )
		{
			if( m_Log != null && m_Log.SilentMode )
				return;

		    int  ThreadID = Object.LogObject.GetCurrentThreadId();
			object[] param = new object[]{ Type, Module, Text, ExtendedText, ThreadID, DateTime.Now };

			if( m_QueuedWrite )
				Object.LogObject.RegisterWriteMessage( new object[]{ m_WriteInvoker, param } );
			else
				OnWrite( param );
		}

		public static void Write( ELogType Type, string Module, string Text )
		{
			Write( ELogType.Information, Module, Text, "" );
		}

		public static void Write( string Module, string Text, string ExtendedText )
		{
			Write( ELogType.Information, Module, Text, ExtendedText );
		}

		/// <summary>
		/// Passes an empty extended text, so the format gets no "; {5}" segment.
		/// </summary>
		public static void Write( string Module, string Text )
		{
			Write( ELogType.Information, Module, Text, "" );
		}

		/// <summary>
		/// Also passes an empty module, so the format gets no "{2}:" segment either.
		/// </summary>
		public static void Write( string Text )
		{
			Write( ELogType.Information, "", Text, "" );
		}

		// -------------------------------------------------------------------------
		// Control Methods ---------------------------------------------------------
		// -------------------------------------------------------------------------

		public static void CloseLog()
		{
			Monitor.Enter( m_LockObject );
			try
			{
				if( m_Log != null )
				{
					m_Log.CloseLog();
					m_Log = null;
				}
			}
			finally
			{
				Monitor.Exit( m_LockObject );
			}
		}

		/// <summary>
		/// Acts only when a LogObject already exists: it re-applies SetDirs from the static
		/// defaults and opens again. After CloseLog, m_Log is null and this does nothing, leaving
		/// the next write to create one through Init.
		/// </summary>
		public static void OpenLog()
		{
			Monitor.Enter( m_LockObject );
			try
			{
				if( m_Log != null )
				{
					m_Log.SetDirs( m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix );
					m_Log.OpenLog();
				}
			}
			finally
			{
				Monitor.Exit( m_LockObject );
			}
		}

		public static bool Silent
		{
			get
			{
                // Reports false when no LogObject exists yet.
                return m_Log != null && m_Log.SilentMode;
			}

			set
			{
				if( m_Log == null )
					Init();

				m_Log.SilentMode = value;
			}
		}

		public static string BaseRoot
		{
			get
			{
				// Returns null rather than an empty string when no LogObject exists, unlike
				// CurrentLogFile.
				if( m_Log != null )
					return m_Log.BaseRoot;
				else
					return null;
			}

			set
			{
				if( m_Log == null )
					Init();

				m_Log.BaseRoot = value;
			}
		}

		public static string BaseSubDir
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.BaseSubDir = value;
			}
		}

		public static string BasePrefix
		{
			set
			{
				if( m_Log == null )
					Init();

				m_Log.BasePrefix = value;
			}
		}

		public static int CountQueueLog
		{
			get
			{
				// Reads the count of LogObject's shared write queue, which is not specific to this
				// class.
				return Object.LogObject.WriteQueue.CurrentCountNoLock;
			}
		}

		public static string CurrentLogFile
		{
			get
			{
				if( m_Log != null )
					return m_Log.CurrentLogFile;
				else
					return "";
			}
		}

		/// <summary>
		/// Does nothing before the first creation or after CloseLog.
		/// </summary>
		public static void ClearLogs()
		{
			if( m_Log != null )
				m_Log.ClearLogs();
		}

		// -------------------------------------------------------------------------
		// Events ------------------------------------------------------------------
		// -------------------------------------------------------------------------

		public static event MethodInvokerSimple OnCloseCommand;

		/// <summary>
		/// Closes each listed category in this fixed order, including this class in the middle,
		/// then raises OnCloseCommand so that other subscribers close too.
		/// </summary>
		public static void CloseAll()
		{
			CommonLog         .CloseLog();
			DatabaseLog       .CloseLog();
			DatabaseTraceLog  .CloseLog();
			DebugLog          .CloseLog();
            HALRemoteLog      .CloseLog();
			LocalLog          .CloseLog();
			CloseLog();
			ServiceLog        .CloseLog();
			TcpLog            .CloseLog();
			WatcherLog        .CloseLog();
			WatcherTraceLog   .CloseLog();

			try
			{
				// The null check covers an event with no handlers. Exceptions from handlers are
				// swallowed, and a handler that throws stops the handlers after it in the
				// invocation list.
				if( OnCloseCommand != null )
					OnCloseCommand();
			}
			catch{}
		}

		// -------------------------------------------------------------------------
		// Members -----------------------------------------------------------------
		// -------------------------------------------------------------------------

		// Object
		private static object  m_LockObject  = new object();
		//
		private static Object.LogObject m_Log = null;

		// InitStrings
		private static string m_BaseRoot      = "Log";
		/// <summary>
		/// Exception-log defaults, reused by Init and by OpenLog's SetDirs call.
		/// </summary>
		private static string m_BaseSubDir    = "Exception";
		private static string m_BasePrefix    = "exc_";
		private static string m_ConfigRoot    = "LOG_root";
		private static string m_ConfigSubDir  = "LOG_exception";
		private static string m_ConfigPrefix  = "LOGpref_exception";

		// Write
		private static CommonHandler m_WriteInvoker = null;
		/// <summary>
		/// False until Init reads LOG_QueuedWrite, so the first exception line is written on the
		/// caller's thread.
		/// </summary>
		private static bool m_QueuedWrite = false;
	}
}
