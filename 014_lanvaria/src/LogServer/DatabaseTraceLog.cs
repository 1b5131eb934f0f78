/*
 * Writes database trace messages through one lazily created LogObject shared by all callers and
 * guarded by m_LockObject. Write stamps the caller's thread id and the current time into a
 * four-slot array, then either queues it with m_WriteInvoker through
 * LogObject.RegisterWriteMessage or calls OnWrite at once. CloseLog, which the static constructor
 * attaches to Log.OnCloseCommand, drops the log object under the same lock, and the next write or
 * setter recreates it through Init. Until Init has run, m_QueuedWrite is false, so the first Write
 * goes straight to OnWrite, which then runs Init.
 */
using System;

using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Classes;

using lanvaria.LogServer.Object;

namespace lanvaria.LogServer
{
	/// <summary>
	/// Summary description for DatabaseTraceLog.
	/// </summary>
	public class DatabaseTraceLog
	{

		//Синхрономизация доступа к объекту лога
		private static object	m_LockObject = new object();
		private static LogObject m_Log = null;

		//Директории с лог-файлами
		private static string m_BaseRoot = "Log";
		private static string m_BaseSubDir = "Database";
		private static string m_BasePrefix = "dbt_";

		private static string m_ConfigRoot = "LOG_root";
		private static string m_ConfigSubDir = "LOG_dbtrace";
		private static string m_ConfigPrefix = "LOGpref_dbtrace";



		private static CommonHandler m_WriteInvoker;

		private static bool m_QueuedWrite;

		static DatabaseTraceLog()
		{
			Log.OnCloseCommand	+= new MethodInvokerSimple(CloseLog);
		}

		private static void Init()
		{
			m_Log = new LogObject();
			m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
			m_WriteInvoker = new CommonHandler(OnWrite);
			// Any setting value other than the string "0" turns on queued writing.
			m_QueuedWrite = (AppConfiguration.AppSettings["LOG_QueuedWrite"] != "0");	
		}

		/// <summary>
		/// param must be in the order Write builds it: sender, message, thread id, send time; the
		/// casts throw if the order or types differ.
		/// </summary>
		public static void OnWrite(object[] param)
		{
			string Sender	= (string)param[0];
			string Message	= (string)param[1];
			int ThreadID	= (int)param[2];
			DateTime SendTime = (DateTime)param[3];

			lock(m_LockObject)
			{
				if(m_Log == null)
				{
					Init();
				}

				m_Log.Write(Sender, Message, ThreadID, SendTime);
			}
		
		}

		public static void Write(string Sender, string Message)
		{
			// The thread id and time are taken at call time, so a queued message keeps the
			// caller's values rather than those of the thread that writes it.
			int ThreadID	= LogObject.GetCurrentThreadId();

			object[] funcparam = new object[4]; 
			funcparam[0] = Sender; 
			funcparam[1] = Message; 
			funcparam[2] = ThreadID; 
			funcparam[3] = DateTime.Now; 

			if(m_QueuedWrite)
			{
				// The queue gets a pair: the handler, then the argument array it takes.
				object[] param = new object[2]; 
				param[0] = m_WriteInvoker;
				param[1] = funcparam;
			
				LogObject.RegisterWriteMessage(param);
			}
			else
			{
				OnWrite(funcparam);
			}
		}

		public static void CloseLog()
		{
			// Runs under the same lock as OnWrite.
			lock(m_LockObject)
			{
				if(m_Log != null)
				{
					m_Log.CloseLog();
					// Clearing the field makes the next OnWrite, Silent or BaseRoot call build a
					// fresh log object through Init.
					m_Log = null;
				}
			}
		}

		public static bool Silent
		{
			set
			{
				if(m_Log == null)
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
				if(m_Log == null)
				{
					Init();
				}

				m_Log.BaseRoot = value;
			}
		}

		public static string CurrentLogFile
		{
			get
			{ 
				// Returns an empty string before the first Init and after CloseLog.
				if(m_Log != null)
				{
					return m_Log.CurrentLogFile;
				}
				else
				{
					return "";
				}
			}
			
		}

	}
}
