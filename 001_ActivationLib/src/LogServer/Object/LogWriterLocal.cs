/*
 * Wraps a StreamWriter as an ILogWriter, forwarding writes, flushes and closes to it and reporting
 * size from its base stream.
 */
using System;
using System.IO;

namespace ActivationLib.LogServer.Object
{
    class LogWriterLocal : ILogWriter
    {
        StreamWriter m_LogWriter;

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
            get
            {
                // Buffered text not yet flushed is not counted here.
                return m_LogWriter.BaseStream.Length;
            }
        }

        public void Dispose()
        {
            // Only drops the reference without flushing or closing, so call Close first.
            m_LogWriter = null;
        }

        #endregion

    }
}
