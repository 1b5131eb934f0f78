/*
 * Appends timestamped lines to a daily log file, with a static Log facade over one shared LogFile
 * instance. Create sets the directory and base name and should run before the first Write. Each
 * Write formats a line with the time and, optionally, the padded thread id. The three-argument
 * Write then opens or rolls the file when needed, writes the line and flushes it. The file name
 * includes the current date, so a new file starts with the first write after midnight. Each file
 * section is framed by Start log and End log banners, and errors inside Write are swallowed.
 */
using System;
using System.Text;
using System.IO;
using System.Windows;

namespace FaxHelperXps
{
    class LogFile
    {
        #region Members

        /// <summary>
        /// MinValue guarantees that the first Write sees a date mismatch and opens a file.
        /// </summary>
        private DateTime m_LogDateTime = DateTime.MinValue;
        private StreamWriter m_LogWriter = null;
        /// <summary>
        /// Serializes opening, rolling and closing of the writer across threads.
        /// </summary>
        private Object m_LockObject = new Object();
        private string m_BaseRoot = "";
        private string m_FileName = "";
        /// <summary>
        /// When true, each line carries the current thread id after the time.
        /// </summary>
        private bool m_WriteThreads = true;
        public bool WriteThreads
        {
            get { return m_WriteThreads; }
            set { m_WriteThreads = value; }
        }

        #endregion // Members

        #region Constructor

        /// <summary>
        /// Initializes instance of LogFile object.
        /// </summary>
        public LogFile()
        {
        }

        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Only stores the settings; no file is opened until the first Write.
        /// </summary>
        public void Create(string dir, string name)
        {
            m_BaseRoot = dir;
            m_FileName = name;
        }

        /// <summary>
        /// Opens the log file and returns StreamWriter object.
        /// </summary>
        /// <returns>StreamWriter object.</returns>
        public StreamWriter OpenLog()
        {
            lock (m_LockObject)
            {
                DateTime LongDateTime = DateTime.Now;

                // OpenLog does not store the writer itself. Write assigns the result to
                // m_LogWriter only after CloseLog has cleared it, which is what lets this branch
                // run.
                if (m_LogWriter == null)
                {
                    if (!Directory.Exists(m_BaseRoot))
                    {
                        Directory.CreateDirectory(m_BaseRoot);
                    }
                    
                    // The file name is the base name followed directly by the yyyy-MM-dd date and
                    // .log, with no separator. Reopening on the same day appends to the file
                    // rather than overwriting it.
                    return new StreamWriter(Path.Combine(m_BaseRoot, m_FileName + LongDateTime.ToString("yyyy-MM-dd") + ".log"), true, Encoding.Default);
                }
            }
            return null;
        }

        /// <summary>
        /// Close log file
        /// </summary>
        public void CloseLog()
        {
            lock (m_LockObject)
            {
                if (m_LogWriter != null)
                {
                    // Write also calls CloseLog when rolling to a new day, so each daily file ends
                    // with this banner.
                    m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                    m_LogWriter.WriteLine("-------------- End log ---------------------------------------------------------------------");
                    m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                    m_LogWriter.Flush();
                    m_LogWriter.Close();
                    m_LogWriter = null;
                }
            }
        }

        public void Write(string Sender, string Message)
        {
            try
            {
                string threadid = AppDomain.GetCurrentThreadId().ToString();
                // Ids shorter than seven characters are left-padded with spaces, so 1234 becomes
                // three spaces plus 1234 and the columns line up.
                if (threadid.Length < 7)
                {
                    threadid = new string(' ', 7 - threadid.Length) + threadid;
                }
                string str = DateTime.Now.ToString("HH:mm:ss:fff");
                string str_format;
                object[] args;
                if (m_WriteThreads)
                {
                    str_format = "{0} {1}   {2} - {3}";
                    args = new object[] { str, threadid, Sender, Message };
                }
                else
                {
                    str_format = "{0}   {1} - {2}";
                    args = new object[] { str, Sender, Message };
                }
                // Sender and Message are passed as format arguments, not as part of the format
                // string, so braces inside a message print as they are.
                Write(str_format, args);
            }
            catch { }
        }

        public void Write(String Message)
        {
            try
            {
                string threadid = AppDomain.GetCurrentThreadId().ToString();
                if (threadid.Length < 7)
                {
                    threadid = new string(' ', 7 - threadid.Length) + threadid;
                }
                string str = DateTime.Now.ToString("HH:mm:ss:fff");
                string str_format;
                object[] args;
                if (m_WriteThreads)
                {
                    str_format = "{0} {1}   {2}";
                    args = new object[] { str, threadid, Message };
                }
                else
                {
                    str_format = "{0}   {1}";
                    args = new object[] { str, Message };
                }
                // Same layout as the two-part overload, minus the sender column.
                Write(str_format, args);
            }
            catch { }
        }

        public void Write(string formatted, object[] args)
        {
            try
            {
                DateTime LongDateTime = DateTime.Now;

                // The condition is checked once without the lock for the common case and again
                // inside it. That way two threads crossing midnight together open only one new
                // file.
                if (m_LogDateTime.Date.CompareTo(LongDateTime.Date) != 0 || m_LogWriter == null)
                {
                    // must create new log file
                    lock (m_LockObject)
                    {
                        if (m_LogDateTime.Date.CompareTo(LongDateTime.Date) != 0 || m_LogWriter == null)
                        {
                            // CloseLog takes the same lock again. This works because C# locks are
                            // reentrant for the thread that already owns them.
                            CloseLog();
                            m_LogWriter = OpenLog();
                            // Recording the open time's date is what makes the next day's first
                            // Write roll to a new file.
                            m_LogDateTime = LongDateTime;
                            m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                            m_LogWriter.WriteLine("-------------- Start log -------------------------------------------------------------------");
                            m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                            m_LogWriter.Flush();
                        }
                    }
                }

                // Each line is written and flushed under a lock on the writer, so lines from
                // different threads do not interleave.
                lock (m_LogWriter)
                {
                    m_LogWriter.WriteLine(formatted, args);
                    m_LogWriter.Flush();
                }
            }
            catch { }
        }

        #endregion // Methods
    }

    /// <summary>
    /// Every call goes to one static LogFile, so all components share the same file and its
    /// locking.
    /// </summary>
    public static class Log
    {
        private static LogFile m_log = new LogFile();

        public static void Create(string dir, string name)
        {
            m_log.Create(dir, name);
        }

        /// <summary>
        /// Close writes the end banner. A later Write would reopen that day's file and append a new
        /// start banner.
        /// </summary>
        public static void Close()
        {
            m_log.CloseLog();
        }

        public static void Write(string message)
        {
            m_log.Write(message);
        }
    }
}
