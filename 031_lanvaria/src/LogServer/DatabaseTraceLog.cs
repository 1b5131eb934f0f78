using System;
using lanvaria.Classes;

namespace lanvaria.LogServer
{
	/// <summary>
	/// Класс для работы с Log-ом процедур трассировки. Пишет в файлы dbt_ddmmhh_01.txt и т.д.,
	/// которые могут быть распределены по разным физическим устройствам
	/// </summary>
	public class DatabaseTraceLog
	{
		private static object m_LockObject = new object();
		private static lanvaria.LogServer.Object.LogObject m_Log = null;

		private static string m_BaseRoot = "Log";
		private static string m_BaseSubDir = "Database";
		private static string m_BasePrefix = "dbt_";

		private static string m_ConfigRoot = "LOG_root";
		private static string m_ConfigSubDir = "LOG_dbtrace";
		private static string m_ConfigPrefix = "LOGpref_dbtrace";

		private static lanvaria.Objects.CommonHandler m_WriteInvoker = null;
		private static bool m_QueuedWrite = false;

		/// <summary>
		/// Registers CloseLog so closing the main Log also closes this one.
		/// </summary>
		static DatabaseTraceLog()
		{
			// регистрируем обработчик дополнительных функций osLog.Close()
			Log.OnCloseCommand += new Lanvaria.Common.Utils.MethodInvokerSimple(CloseLog);
		}

		/// <summary>
		/// Внутренняя функция. Инициализация необходимых переменных для работы с Log-ом
		/// </summary>
		private static void Init()
		{
			// регистрируем объект краткого Log-a
			m_Log = new lanvaria.LogServer.Object.LogObject();

			// регистрируем его директории
			m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);

			// регистрируем обработчик записи
			m_WriteInvoker = new lanvaria.Objects.CommonHandler(OnWrite);

			// регистрируем вариант записи
			m_QueuedWrite = lanvaria.Objects.Utils.IsNullBool(AppConfiguration.AppSettings["LOG_QueuedWrite"], true);
		}

		/// <summary>
		/// Has no silent check; the SilentMode handling is left to LogObject.Write, and Write does
		/// not check it either.
		/// </summary>
		public static void OnWrite(object[] param)
		{
			string Sender = (string)param[0];
			string Message = (string)param[1];
			int TId = (int)param[2];
			DateTime dt = (DateTime)param[3];

			lock(m_LockObject)
			{
				if(m_Log == null)
					Init();

				m_Log.Write(Sender, Message, TId, dt);
			}
		}
		/// <summary>
		/// Записать сообщение в файл
		/// </summary>
		/// <param name="Sender">Источник</param>
		/// <param name="Message">Сообщение</param>
		public static void Write(string Sender, string Message)
		{
			// получение идентификатора пишущего потока
			int TId = lanvaria.LogServer.Object.LogObject.GetCurrentThreadId();

			// Time and thread id are captured at the call, not when the queue writes.
			object[] par = new object[]{Sender, Message, TId, DateTime.Now};

			// False until the first write runs Init, so the first write is direct; later ones
			// follow LOG_QueuedWrite.
			if(m_QueuedWrite)
			{
				lanvaria.LogServer.Object.LogObject.RegisterWriteMessage(new object[]{m_WriteInvoker, par});
			}
			else
			{
				OnWrite(par);
			}
		}

		/// <summary>
		/// Закрыть Log. Вызывается только при закрытии приложения
		/// </summary>
		public static void CloseLog()
		{
			// The next write or setter reopens the log through Init.
			lock(m_LockObject)
			{
				if(m_Log != null)
				{
					m_Log.CloseLog();
					m_Log = null;
				}
			}
		}

		/// <summary>
		/// Включить/выключить режим записи 
		/// </summary>
		public static bool Silent
		{
			// Setters create the log first so the setting is not lost.
			set
			{
				if(m_Log == null)
					Init();

				m_Log.SilentMode = value;
			}
		}

		public static string BaseRoot
		{
			set
			{
				if(m_Log == null)
					Init();

				m_Log.BaseRoot = value;
			}
		}

		public static string BaseSubDir
		{
			set
			{
				if(m_Log == null)
					Init();

				m_Log.BaseSubDir = value;
			}
		}

		public static string BasePrefix
		{
			set
			{
				if(m_Log == null)
					Init();

				m_Log.BasePrefix = value;
			}
		}

		public static string CurrentLogFile
		{
			get
			{
				if(m_Log != null)
					return m_Log.CurrentLogFile;

				return "";
			}
		}
	}
}
