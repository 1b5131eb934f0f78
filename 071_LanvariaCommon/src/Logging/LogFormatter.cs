/*
 * Builds one log line from the local time with milliseconds, the current thread id in hex, an
 * optional WARNING or ERROR tag and the message, ending in CRLF.
 */
using System;
using System.Linq;
using System.Text;

namespace Lanvaria.Common.Logging
{
    internal static class LogFormatter
    {
        public static string GetFormatted(string message, params object[] args)
        {
            return GetFormattedInternal(null, message, args);
        }
        public static string GetFormattedWarning(string message, params object[] args)
        {
            return GetFormattedInternal("WARNING", message, args);
        }
        public static string GetFormattedError(string message, params object[] args)
        {
            return GetFormattedInternal("ERROR", message, args);
        }

        private static string GetFormattedInternal(string type, string message, params object[] args)
        {
            // AppDomain.GetCurrentThreadId gives the operating-system thread id, not the managed
            // thread id.
            int threadID = AppDomain.GetCurrentThreadId();

            // X8 pads to eight uppercase hex digits, so id 6700 becomes 00001A2C and a line reads
            // like '14:03:07.250  0x00001A2C   WARNING   text'.
            string hexThreadID = threadID.ToString("X8");

            if (hexThreadID.Length < 7)
            {
                hexThreadID = new string(' ', 7 - hexThreadID.Length) + hexThreadID;
            }

            string time = DateTime.Now.ToString("HH:mm:ss.fff");

            StringBuilder sb = new StringBuilder();
            sb.Append(time);
            sb.Append("  0x");
            sb.Append(hexThreadID);
            sb.Append("   ");

            if (type != null)
            {
                sb.Append(type);
                sb.Append("   ");
            }

            // Formatting runs only when args are given, so a message without args may contain
            // literal braces.
            if (args.Length > 0)
            {
                sb.AppendFormat(message, args);
            }
            else
            {
                sb.Append(message);
            }

            sb.Append("\r\n");

            return sb.ToString();
        }
    }
}
