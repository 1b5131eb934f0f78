/*
 * Writes messages to one shared common log that is created on first use and recreated after
 * CloseLog. Write stamps each message with the caller's thread ID and time, then either logs it at
 * once through OnWrite or, when queued writing is on, hands OnWrite and its arguments to
 * LogObject.RegisterWriteMessage to run later. OnWrite serialises all writes with a lock.
 */
using System;

using ActivationLib.Objects;

namespace ActivationLib.LogServer
{
	/// LogServer support class, manager of common log
	internal class CommonLog
	{
		private static object m_LockObject = new object();
		private static LogServer.Object.LogObject m_Log = null;

		private static string m_BaseRoot = "Log";
		private static string m_BaseSubDir = "Common";
		private static string m_BasePrefix = "cmn_";

		private static string m_ConfigRoot = "LOG_root";
		private static string m_ConfigSubDir = "LOG_common";
		private static string m_ConfigPrefix = "LOGpref_common";

		private static CommonHandler m_WriteInvoker;
		private static bool m_QueuedWrite = false;

		/// <summary>
		/// Hooks CloseLog to the log server's close command, so the log file is closed whenever
		/// that command fires.
		/// </summary>
		static CommonLog()
		{
			LogServer.Log.OnCloseCommand += new MethodInvokerSimple(CloseLog);
		}

		private static void Init()
		{
			m_Log = new LogServer.Object.LogObject();
			m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, 
				m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
			m_WriteInvoker = new CommonHandler(OnWrite);
			// m_QueuedWrite stays false until Init has run, so the first Write always goes through
			// OnWrite directly. Any setting value other than "0" turns queuing on for later
			// writes.
			m_QueuedWrite = Classes.AppConfiguration.AppSettings["LOG_QueuedWrite"] != "0";
		}

		/// <summary>
		/// Expects param in the layout Write builds: sender, message, thread ID and timestamp.
		/// Because the time is captured in Write, queued messages keep their original time.
		/// </summary>
		public static void OnWrite(object[] param)
		{
			string Sender = (string)param[0];
			string Message = (string)param[1];
			int ThreadID = (int)param[2];
			DateTime DTM = (DateTime)param[3];

			lock(m_LockObject)
			{
				if(m_Log == null) {Init();}
				m_Log.Write(Sender, Message, ThreadID, DTM);
			}
		}


		/// thread ID + ptr to Write message
		public static void Write(string Sender, string Message)
		{
			int Thread_ID = Object.LogObject.GetCurrentThreadId();
			object[] param = new object[] {Sender, Message, Thread_ID, DateTime.Now};
			if(m_QueuedWrite) 
			{
				Object.LogObject.RegisterWriteMessage(new object[]{m_WriteInvoker, param});
			}
			else {OnWrite(param);}
		}

		/// manual closing
		public static void CloseLog()
		{
			if(m_Log != null) 
			{
				m_Log.CloseLog();
				// Clearing the field makes the next OnWrite or property setter create a fresh
				// LogObject.
				m_Log = null;
			}
		}

		#region Properties
		public static bool Silent
		{
			set 
			{
				if(m_Log == null) {Init();}
				m_Log.SilentMode = value;
			}
		}

		public static string BaseRoot
		{
			set 
			{
				if(m_Log == null) {Init();}
				m_Log.BaseRoot = value;
			}
		}
		
		public static string CurrentLogFile
		{
			get 
			{
				if(m_Log != null) {return m_Log.CurrentLogFile;}
				return "";
			}
		}
		#endregion
	}
}
