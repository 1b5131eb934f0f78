using System;
using System.Text;

namespace Lanvaria.Common.Logging
{
	/// <summary>
	/// Log base class
	/// </summary>
	public abstract class Log : ILog
	{
		/// <summary>
		/// Global log flag
		/// </summary>
		public static bool IsEnabled
		{
			// Nothing in this class reads the flag, so sinks decide for themselves whether to
			// honour it.
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		/// <summary>
		/// Close (finalize) log instance
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Write string to underlying log sink
		/// </summary>
		/// <param name="text">String to write</param>
		protected abstract void WriteOut(string text);

		/// <summary>
		/// Write simple log message
		/// </summary>
		/// <param name="message">Message to write</param>
		public virtual void Write(string message)
		{
			// A null message still produces a line with a timestamp and an empty message.
			WriteFormatted(message, null);
		}

		/// <summary>
		/// Write message formatted with single parameter
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param">Message parameter</param>
		public virtual void Write(string format, object param)
		{
			// String.Format throws on a null format or on a placeholder index beyond the supplied
			// parameters; the exception reaches the caller before anything is written.
			this.Write(String.Format(format, param));
		}

		/// <summary>
		/// Write message formatted with two parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		public virtual void Write(string format, object param1, object param2)
		{
			this.Write(String.Format(format, param1, param2));
		}

		/// <summary>
		/// Write message formatted with three parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		public virtual void Write(string format, object param1, object param2, object param3)
		{
			this.Write(String.Format(format, param1, param2, param3));
		}

		/// <summary>
		/// Write message formatted with four parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		/// <param name="param4">Message parameter 4</param>
		public virtual void Write(string format, object param1, object param2, object param3, object param4)
		{
			this.Write(String.Format(format, param1, param2, param3, param4));
		}

		/// <summary>
		/// Write message formatted with five parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		/// <param name="param4">Message parameter 4</param>
		/// <param name="param5">Message parameter 5</param>
		public virtual void Write(string format, object param1, object param2, object param3, object param4, object param5)
		{
			this.Write(String.Format(format, param1, param2, param3, param4, param5));
		}

		/// <summary>
		/// Write message formatted with six parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		/// <param name="param4">Message parameter 4</param>
		/// <param name="param5">Message parameter 5</param>
		/// <param name="param6">Message parameter 6</param>
		public virtual void Write(string format, object param1, object param2, object param3, object param4,
			object param5, object param6)
		{
			this.Write(String.Format(format, param1, param2, param3, param4, param5, param6));
		}

		/// <summary>
		/// Write warning message
		/// </summary>
		/// <param name="message">Message to write</param>
		public virtual void Warning(string message)
		{
			WriteFormatted(message, "WARNING");
		}

		/// <summary>
		/// Write warning message formatted with single parameter
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param">Message parameter</param>
		public virtual void Warning(string format, object param)
		{
			// The formatted text is passed to the single-string overload, so a subclass that
			// overrides only that overload also handles every formatted call.
			this.Warning(String.Format(format, param));
		}

		/// <summary>
		/// Write warning message formatted with two parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		public virtual void Warning(string format, object param1, object param2)
		{
			this.Warning(String.Format(format, param1, param2));
		}

		/// <summary>
		/// Write warning message formatted with three parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		public virtual void Warning(string format, object param1, object param2, object param3)
		{
			this.Warning(String.Format(format, param1, param2, param3));
		}

		/// <summary>
		/// Write warning message formatted with four parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		/// <param name="param4">Message parameter 4</param>
		public virtual void Warning(string format, object param1, object param2, object param3, object param4)
		{
			this.Warning(String.Format(format, param1, param2, param3, param4));
		}

		/// <summary>
		/// Write warning message formatted with five parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		/// <param name="param4">Message parameter 4</param>
		/// <param name="param5">Message parameter 5</param>
		public virtual void Warning(string format, object param1, object param2, object param3, object param4, object param5)
		{
			this.Warning(String.Format(format, param1, param2, param3, param4, param5));
		}

		/// <summary>
		/// Write warning message formatted with six parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		/// <param name="param4">Message parameter 4</param>
		/// <param name="param5">Message parameter 5</param>
		/// <param name="param6">Message parameter 6</param>
		public virtual void Warning(string format, object param1, object param2, object param3, object param4, 
			object param5, object param6)
		{
			this.Warning(String.Format(format, param1, param2, param3, param4, param5, param6));
		}

		/// <summary>
		/// Write error message
		/// </summary>
		/// <param name="message">Message to write</param>
		public virtual void Error(string message)
		{
			WriteFormatted(message, "ERROR");
		}

		/// <summary>
		/// Write error message formatted with single parameter
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param">Message parameter</param>
		public virtual void Error(string format, object param)
		{
			// The formatted text is passed to the single-string overload, so a subclass that
			// overrides only that overload also handles every formatted call.
			this.Error(String.Format(format, param));
		}

		/// <summary>
		/// Write error message formatted with two parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		public virtual void Error(string format, object param1, object param2)
		{
			this.Error(String.Format(format, param1, param2));
		}

		/// <summary>
		/// Write error message formatted with three parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		public virtual void Error(string format, object param1, object param2, object param3)
		{
			this.Error(String.Format(format, param1, param2, param3));
		}

		/// <summary>
		/// Write error message formatted with four parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		/// <param name="param4">Message parameter 4</param>
		public virtual void Error(string format, object param1, object param2, object param3, object param4)
		{
			this.Error(String.Format(format, param1, param2, param3, param4));
		}

		/// <summary>
		/// Write error message formatted with five parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		/// <param name="param4">Message parameter 4</param>
		/// <param name="param5">Message parameter 5</param>
		public virtual void Error(string format, object param1, object param2, object param3, object param4, object param5)
		{
			this.Error(String.Format(format, param1, param2, param3, param4, param5));
		}

		/// <summary>
		/// Write error message formatted with six parameters
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="param1">Message parameter 1</param>
		/// <param name="param2">Message parameter 2</param>
		/// <param name="param3">Message parameter 3</param>
		/// <param name="param4">Message parameter 4</param>
		/// <param name="param5">Message parameter 5</param>
		/// <param name="param6">Message parameter 6</param>
		public virtual void Error(string format, object param1, object param2, object param3, object param4,
			object param5, object param6)
		{
			this.Error(String.Format(format, param1, param2, param3, param4, param5, param6));
		}

		/// <summary>
		/// Write message with any number of parameters (ILog)
		/// </summary>
		public virtual void Write(string message, params object[] args)
		{
			this.Write(args.Length == 0 ? message : String.Format(message, args));
		}

		/// <summary>
		/// Write warning message with any number of parameters (ILog)
		/// </summary>
		public virtual void Warning(string message, params object[] args)
		{
			this.Warning(args.Length == 0 ? message : String.Format(message, args));
		}

		/// <summary>
		/// Write error message with any number of parameters (ILog)
		/// </summary>
		public virtual void Error(string message, params object[] args)
		{
			this.Error(args.Length == 0 ? message : String.Format(message, args));
		}

		/// <summary>
		/// Every public Write, Warning and Error overload funnels into this method, so the line
		/// layout is defined only here.
		/// </summary>
		private void WriteFormatted(string message, string type)
		{
			// Get thread ID for sure
			int threadID = AppDomain.GetCurrentThreadId();

			// "X8" always yields at least eight hex digits, so the padding below to seven
			// characters never triggers.
			string strThread = threadID.ToString("X8");

			// Add extra spaces to thread ID value to keep beauty
			if (strThread.Length < 7)
			{
				strThread = new string(' ', 7 - strThread.Length) + strThread;
			}
			// Get current time
			string strTime = DateTime.Now.ToString("HH:mm:ss.fff");

			StringBuilder sb = new StringBuilder();

			// Compose time + thread + type + message
			sb.Append(strTime);
			// Line layout is time, two spaces, "0x" and the thread ID, three spaces, optional type
			// and three spaces, then the message, e.g. "14:03:07.125  0x00001A2C   ERROR   text".
			sb.Append("  0x");
			sb.Append(strThread);
			sb.Append("   ");

			// Plain messages pass a null type, so they carry no type column and line up
			// differently from warnings and errors.
			if (type != null)
			{
				sb.Append(type);
				sb.Append("   ");
			}

			sb.Append(message);
			// The line ending is appended here, so sinks must not add their own.
			sb.Append("\r\n");

			// Write formatted message
			WriteOut(sb.ToString());
		}

		// Log flag (may be used to disable any logging activity across all application)
		private static volatile bool m_Enabled = true;
	}
}
