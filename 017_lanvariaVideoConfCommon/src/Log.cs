/*
 * Sends every log line through one shared LogObject that is created on first use and configured
 * from the base and config directory fields. Write and CloseLog take the lock. After CloseLog, the
 * next Write or property set builds a new LogObject. Prefix only affects objects created after it
 * changes, because Init reads m_BasePrefix at creation time.
 */
using System;
using lanvaria.LogServer.Object;

namespace lanvaria.VideoConf.Common
{
	/// <summary>
	/// Summary description for Log.
	/// </summary>
	public class Log
	{
		/// <summary>
		/// Guards creation and writing in Write, and CloseLog; Silent and BaseRoot touch m_Log
		/// without this lock.
		/// </summary>
		private static object m_LockObject = new Object();
		private static LogObject m_Log;

		private static string m_BaseRoot = "Log";
		private static string m_BaseSubDir = "VideoConf";
		private static string m_BasePrefix = "srv_svc";
		private static string m_ConfigRoot = "";
		private static string m_ConfigSubDir = "";
		private static string m_ConfigPrefix = "";

		public static string Prefix
		{
			get { return m_BasePrefix; }
			set { m_BasePrefix = value; }
		}

		private Log()
		{
		}

		/// <summary>
		/// Always replaces m_Log with a new LogObject that carries only the SetDirs values. Silent
		/// or BaseRoot set on an earlier object are not reapplied.
		/// </summary>
		private static void Init()
		{
		 
			m_Log = new LogObject();
			m_Log.SetDirs( m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir , m_ConfigPrefix );
		}

		public static void	Write( string Sender, string Message )
		{
			lock ( m_LockObject )
			{
				if ( null == m_Log )
				{
					Init();
				}
				m_Log.Write( Sender, Message );
			}
		}

		public static void	CloseLog()
		{
			lock ( m_LockObject )
			{
				if ( null != m_Log )
				{
					m_Log.CloseLog();
					m_Log = null;
				}
			}
		}

		/// <summary>
		/// Creates the log if none exists, so it can be set before any Write. CloseLog discards the
		/// object that holds this setting.
		/// </summary>
		public static bool	Silent
		{
			set
			{
				if ( null == m_Log )
				{
					Init();
				}
				m_Log.SilentMode = value;
			}
		}

		public static string BaseRoot
		{
			set 
			{
				if ( null == m_Log )
				{
					Init();
				}
				m_Log.BaseRoot = value;
			}
		}
		
	}
}
