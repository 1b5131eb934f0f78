/*
 * Writes watcher log entries through one lazily created LogObject that all static members share,
 * with a lock around writing and closing. Write captures sender, message, thread id and time, then
 * either queues them with OnWrite as the callback or calls OnWrite directly. CloseLog is hooked to
 * the log close command and drops the LogObject, so the next write creates a fresh one.
 */
using System;

using lanvaria.LogServer.Object;
using lanvaria.Classes;
using lanvaria.Objects;

namespace lanvaria.LogServer
{
	public class WatcherLog
	{
		static WatcherLog()
		{
			Log.OnCloseCommand += new MethodInvokerSimple(CloseLog);
		}

		private static void Init()
		{
			m_Log = new LogObject();
			m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix,
				m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
			m_WriteInvoker = new CommonHandler(OnWrite);
			// Any value other than "0" turns on queued writing.
			m_QueuedWrite = AppConfiguration.AppSettings["LOG_QueuedWrite"] != "0";
		}

		/// <summary>
		/// param must hold sender, message, thread id and DateTime in that order, as Write builds
		/// it.
		/// </summary>
		public static void OnWrite(object[] param)
		{
			string sender = (string)param[0];
			string block = (string)param[1];
			int threadID = (int)param[2];
			DateTime dt = (DateTime)param[3];
			lock (m_LockObject)
			{
				if (m_Log == null)
					Init();
				m_Log.Write(sender, block, threadID, dt);
			}
		}

		public static void Write(string Sender, string Message)
		{
			int threadID = LogObject.GetCurrentThreadId();

			object[] objs = new object[] { Sender, Message, threadID, DateTime.Now };
			// m_QueuedWrite stays false until Init first runs, so the first write goes straight
			// through OnWrite, which triggers Init.
			if (m_QueuedWrite)
				LogObject.RegisterWriteMessage(new object[] { m_WriteInvoker, objs });
			else
				OnWrite(objs);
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
		/// Log file is written in console or not 
		/// (console can be hidden)
		/// </summary>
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
			// The value is set only on the current LogObject; after CloseLog, Init builds a new
			// one from the default directories.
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
				return "";
			}
		}

		private static object m_LockObject = new object();
		private static LogObject m_Log = null;
		private static string m_BaseRoot = "Log";
		private static string m_BaseSubDir = "Watcher";
		private static string m_BasePrefix = "wtc_";
		private static string m_ConfigRoot = "LOG_root";
		private static string m_ConfigSubDir = "LOG_watcher";
		private static string m_ConfigPrefix = "LOGpref_watcher";

		private static CommonHandler m_WriteInvoker = null;
		private static bool m_QueuedWrite = false;
	}
}
