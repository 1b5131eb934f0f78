/*
 * Wraps a caller-supplied StreamWriter as an ILogWriter, forwarding writes, flushes and closing to
 * it and reporting its stream's size.
 */
using System;
using System.IO;

namespace lanvaria.LogServer.Object
{
    public class LogWriterLocal : ILogWriter, IDisposable
    {
        private StreamWriter m_LogWriter;
        public LogWriterLocal(StreamWriter writer)
        {
            m_LogWriter = writer;
        }
        ~LogWriterLocal()
        {
        }

        #region ILogWriter Members

        public void WriteLine(string text)
        {
            m_LogWriter.WriteLine(text);
        }

        public void Flush()
        {
            m_LogWriter.Flush();
        }

        public void Close()
        {
            m_LogWriter.Close();
        }

        public long Length
        {
            // Counts only bytes already in the base stream, so text still buffered in the writer
            // is excluded until Flush.
            get { return m_LogWriter.BaseStream.Length; }
        }

        public void Dispose()
        {
            // Only drops the reference without closing the writer, so Close must come first.
            m_LogWriter = null;
        }

        #endregion
    }
}
