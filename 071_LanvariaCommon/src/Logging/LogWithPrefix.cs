/*
 * Wraps another ILog and puts a quoted prefix in front of every message before forwarding it.
 * Wrapping a DummyLog leaves it with no target, so every call does nothing.
 */
using System;
using System.Text;

namespace Lanvaria.Common.Logging
{
    public class LogWithPrefix: ILog
    {
        private ILog m_OutputLog = null;
        private string m_Prefix = "";

        public LogWithPrefix(ILog outputLog, string prefix)
        {
            if (outputLog == null)
            {
                throw new System.ArgumentNullException("outputLog");
            }

            if (prefix == null)
            {
                throw new System.ArgumentNullException("prefix");
            }

            // A null m_OutputLog is the no-op marker that every method below tests.
            if (!(outputLog is DummyLog))
            {
                m_OutputLog = outputLog;
                m_Prefix = prefix;
            }
        }

        public void Write(string message, params object[] args)
        {
            if (m_OutputLog != null)
            {
                string s = Format(message, args);
                // The already formatted text is sent with an empty args array. An inner log that
                // formats only when args are present, as LogFormatter does, then appends it
                // verbatim instead of reading its braces as placeholders.
                m_OutputLog.Write(s, new object[] {});
            }
        }

        public void Warning(string message, params object[] args)
        {
            if (m_OutputLog != null)
            {
                string s = Format(message, args);
                m_OutputLog.Warning(s, new object[] { });
            }
        }

        public void Error(string message, params object[] args)
        {
            if (m_OutputLog != null)
            {
                string s = Format(message, args);
                m_OutputLog.Error(s, new object[] { });
            }
        }

        public void Close()
        {
            if (m_OutputLog != null)
            {
                m_OutputLog.Close();
            }
        }

        private string Format(string message, params object[] args)
        {
            // For example, prefix "net", message "closed {0}" and args [5] give "('net')   closed
            // 5". Twice the message length is only an initial buffer size.
            StringBuilder sb = new StringBuilder(message.Length * 2);
            sb.Append("('");
            sb.Append(m_Prefix);
            sb.Append("')   ");
            // A message without args is appended verbatim, so a literal brace in it is kept
            // as written.
            if (args == null || args.Length == 0)
            {
                sb.Append(message);
            }
            else
            {
                sb.AppendFormat(message, args);
            }
            return sb.ToString();
        }
    }
}
