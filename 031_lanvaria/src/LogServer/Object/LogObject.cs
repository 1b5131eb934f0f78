/*
 * Writes timestamped text lines to per-day log files, either through a local StreamWriter or
 * through FileServerManager.Log when a log server is configured and DontUseRemote is off. On every
 * call, LogObject.Write checks whether the date changed, no writer is open, or the estimated size
 * passed the part limit. If so, it closes the current writer and calls OpenLog, which picks the
 * daily file or a numbered part file and returns a LogWriterLocal or LogWriterRemote. OpenLog can
 * also start ClearLogs, which deletes files older than LOG_storedays days and removes empty
 * folders. A static queue lets the facade classes hand write calls to a background worker.
 */
using System;
using System.Text;
using System.IO;
using lanvaria.Classes;
using lanvaria.Service;
using lanvaria.Objects;

namespace lanvaria.LogServer.Object
{
    /// <summary>
    /// One instance serves one log area, and m_LockObject guards opening and closing. Without
    /// SetDirs or the Base* properties, root, subfolder and prefix are empty, so files land
    /// directly in LanvariaApp.WorkDirectory with names built from the yyyy-MM-dd date plus .log.
    /// </summary>
    public class LogObject
    {
        #region Readonly and liquid

        /// <summary>
        /// Date of the file now open. MinValue makes the first Write open a file, and a change of
        /// calendar day makes Write roll to a new daily file.
        /// </summary>
        private DateTime m_LogDateTime = DateTime.MinValue;
        /// <summary>
        /// Writer held between calls. OpenLog builds a new one only while this is null, and Write
        /// stores what it returns here.
        /// </summary>
        private ILogWriter m_LogWriter = null;
        private object m_LockObject = new object();
        /// <summary>
        /// Hard cap in bytes on the open writer's Length: once it is exceeded, Write drops further
        /// lines. The default is 3 GB, and the constructor overrides it with LOG_maxfilesize, given
        /// in megabytes.
        /// </summary>
        private long m_MaxSizeArch = 3L * 1024L * 1024L * 1024L;
        /// <summary>
        /// Size at which Write starts a new part file. A value of 0 or less turns splitting off,
        /// since every check requires it to be positive. The default is 500 MB, overridden by
        /// LOG_maxpartsize.
        /// </summary>
        private long m_MaxSizePart = 500L * 1024L * 1024L;
        private bool m_SilentMode = false;
        private bool m_DontUseRemote = false;
        /// <summary>
        /// Running estimate of the open file's size. OpenLog seeds it from the real size, and Write
        /// then grows it by characters written rather than bytes. It drives the part split, not the
        /// hard cap.
        /// </summary>
        private long m_CurrentSize = 0;
        private string m_BaseRoot = "";
        private string m_BaseSubDir = "";
        private string m_BasePrefix = "";
        private string m_CurrentLogFile = "";
        private bool m_WriteThreads = true;


        /// <summary>
        /// Delegate around Log_OnClear, so OpenLog can run the clean asynchronously with
        /// BeginInvoke.
        /// </summary>
        private MethodInvokerSimple h_Clear;
        /// <summary>
        /// When true, building a new writer in OpenLog also triggers ClearLogs.
        /// </summary>
        private bool m_ClearOnOpen;

        #endregion

        #region Public properties

        /// <summary>
        /// When true, every Write overload and OpenLog return at once without touching any file.
        /// </summary>
        public bool SilentMode
        {
            get { return m_SilentMode; }
            set { m_SilentMode = value; }

        }

        /// <summary>
        /// Forces the local branch in OpenLog and makes ClearRecursive ignore whether the server is
        /// ready.
        /// </summary>
        public bool DontUseRemote
        {
            get { return m_DontUseRemote; }
            set { m_DontUseRemote = value; }
        }

        public string BaseRoot
        {
            get { return m_BaseRoot; }
            set { m_BaseRoot = value; }
        }

        public string BaseSubDir
        {
            get { return m_BaseSubDir; }
            set { m_BaseSubDir = value; }
        }

        public string BasePrefix
        {
            get { return m_BasePrefix; }
            set { m_BasePrefix = value; }
        }

        public string CurrentLogFile
        {
            get { return m_CurrentLogFile; }
        }

        /// <summary>
        /// Chooses whether lines carry the padded thread id column.
        /// </summary>
        public bool WriteThreads
        {
            get { return m_WriteThreads; }
            set { m_WriteThreads = value; }
        }

        public bool ClearOnOpen
        {
            get { return m_ClearOnOpen; }
            set { m_ClearOnOpen = value; }
        }

        #endregion

        public LogObject()
        {
            h_Clear = new MethodInvokerSimple(Log_OnClear);
            
            m_MaxSizeArch = 3L * 1024L * 1024L * 1024L;

            // The value is in megabytes: "5" gives 5 MB, which the clamp below raises to 10 MB,
            // and "2048" gives 2 GB. A value of 0 or less is kept as is, and text that fails to
            // parse leaves the 3 GB default.
            String strMaxSize = AppConfiguration.AppSettings["LOG_maxfilesize"];
            if (strMaxSize != null && strMaxSize != string.Empty)
            {
                try
                {
                    m_MaxSizeArch = Int64.Parse(strMaxSize) * 1024L * 1024L;
                    if (m_MaxSizeArch > 0 && m_MaxSizeArch < 10L * 1024L * 1024L)
                    {
                        m_MaxSizeArch = 10L * 1024L * 1024L;
                    }
                }
                catch
                { 
                }
            }

            m_MaxSizePart = 500L * 1024L * 1024L;

            // The part size follows the same rules: "100" gives 100 MB, and values from 1 to 9
            // become 10 MB.
            strMaxSize = AppConfiguration.AppSettings["LOG_maxpartsize"];
            if (strMaxSize != null && strMaxSize != string.Empty)
            {
                try
                {
                    m_MaxSizePart = Int64.Parse(strMaxSize) * 1024L * 1024L;
                    if (m_MaxSizePart > 0 && m_MaxSizePart < 10L * 1024L * 1024L)
                    {
                        m_MaxSizePart = 10L * 1024L * 1024L;
                    }
                }
                catch
                {
                }
            }

            FileServerManager.Configure_Log();
        }

        /// <summary>
        /// Each of root, sub and pref is a default that the AppSettings entry named by croot, csub
        /// or cpref replaces when that entry is present and non-empty. The root is joined to
        /// LanvariaApp.WorkDirectory either way. For ServiceLog this gives root "Log", sub
        /// "Service" and prefix "svc_" unless LOG_root, LOG_service or LOGpref_service say
        /// otherwise.
        /// </summary>
        public void SetDirs(string root, string sub, string pref, string croot, string csub, string cpref)
        {
            m_BaseRoot = Path.Combine(LanvariaApp.WorkDirectory, root);
            m_BaseSubDir = sub;
            m_BasePrefix = pref;

            String confDir = AppConfiguration.AppSettings[croot];
            if (confDir != null && confDir != String.Empty)
            {
                m_BaseRoot = Path.Combine(LanvariaApp.WorkDirectory, confDir);
            }

            confDir = AppConfiguration.AppSettings[csub];
            if (confDir != null && confDir != String.Empty)
            {
                m_BaseSubDir = confDir;
            }

            confDir = AppConfiguration.AppSettings[cpref];
            if (confDir != null && confDir != String.Empty)
            {
                m_BasePrefix = confDir;
            }

            WriteQueue.SetLogInfo("LogObject", m_BaseSubDir, false);
        }

        void Log_OnClear()
        {
            ClearLogs();
        }

        /// <summary>
        /// Static, so a single throttle covers every LogObject instance: a clean started by any log
        /// area blocks all of them for the next ten hours. A value of 0 means no clean has run yet.
        /// </summary>
        static volatile uint m_LastClearTick = 0;

        /// <summary>
        /// Runs at most once per ten hours, then hands the root folder and LOG_storedays (default
        /// 7) to ClearRecursive.
        /// </summary>
        internal void ClearLogs()
        {
            // Запускаем чистку логов не чаще чем раз в 10 часов
            uint tick = (uint)System.Environment.TickCount;
            // Unsigned subtraction keeps the elapsed time right when Environment.TickCount wraps:
            // a last tick of 4294967000 and a current tick of 704 give a diff of 1000 ms. The
            // limit of 36,000,000 ms is ten hours.
            uint diff = tick - m_LastClearTick;
            if ( diff < 10 * 60 * 60 * 1000 && m_LastClearTick > 0)
                return;

            m_LastClearTick = tick;

            // The whole root is cleaned, so subfolders of other areas that share LOG_root fall
            // under this area's store period too.
            string sBase = Path.Combine(LanvariaApp.WorkDirectory, m_BaseRoot);
            // A root containing ':' is treated as already absolute and used unchanged.
            if (m_BaseRoot.IndexOf(":") >= 0)
            {
                sBase = m_BaseRoot;
            }

            int storedays = 7;

            String sStoreDays = AppConfiguration.AppSettings["LOG_storedays"];
            if (sStoreDays != null && sStoreDays != string.Empty)
            {
                double res = 7.0;
                // The value is parsed as a double and truncated, so "2.9" keeps files for 2 days.
                // A value that fails to parse leaves 7.
                if (double.TryParse(sStoreDays, System.Globalization.NumberStyles.Any, null, out res))
                {
                    storedays = (int)res;
                }
            }

            ClearRecursive(sBase, storedays);
        }

        /// <summary>
        /// Walks the tree depth first: it deletes files whose last write is more than storedays
        /// days old, recurses into subfolders, then removes path itself if nothing is left, which
        /// can include the root. Each file or folder error is caught so the walk goes on, and is
        /// written to this same log only when storedays is positive.
        /// </summary>
        private void ClearRecursive(string path, int storedays)
        {
            try
            {
                // While a log server is in use but not ready, nothing is touched at this level or
                // below.
                if ((!m_DontUseRemote) && FileServerManager.Log.IsConfigured && !FileServerManager.Log.IsReady)
                {
                    return;
                }

                // Проверяем существование папки (в случае log-сервера)
                if (!DirectoryExists(path))
                    return;

                string[] files = DirectoryGetFiles(path);
                for (int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        DateTime dtLast = FileGetLastWriteTime(files[i]);
                        // With storedays 0, any file last written before now qualifies. With 7, a
                        // file written 7.5 days ago is deleted and one written 6.9 days ago is
                        // kept.
                        if ((DateTime.Now - dtLast).TotalDays > storedays)
                        {
                            FileDelete(files[i]);
                        }
                    }
                    catch (Exception exp)
                    {
                        if (storedays > 0)
                            Write(exp.ToString());
                    }
                }

                string[] dirs = DirectoryGetDirectories(path);
                for (int i = 0; i < dirs.Length; i++)
                {
                    try
                    {
                        ClearRecursive(dirs[i], storedays);
                    }
                    catch (Exception exp)
                    {
                        if (storedays > 0)
                            Write(exp.ToString());
                    }
                }

                // The counts are read again after the deletions, so a folder emptied by this pass
                // is removed in the same pass.
                int filescount = DirectoryGetFiles(path).Length;
                int dirscount = DirectoryGetDirectories(path).Length;
                if ((filescount + dirscount) <= 0)
                {
                    try
                    {
                        DirectoryDelete(path, true);
                    }
                    catch (Exception exp)
                    {
                        if (storedays > 0)
                            Write(exp.ToString());
                    }
                }
            }
            catch (Exception exp)
            {
                if (storedays > 0)
                    Write(exp.ToString());
            }
        }

        /// <summary>
        /// These static wrappers send every file-system call of the clean through
        /// FileServerManager.Log's Check_ methods.
        /// </summary>
        private static bool FileExists(string path)
        {
            return FileServerManager.Log.Check_FileExists(path);
        }

        private static DateTime FileGetLastWriteTime(string path)
        {
            return FileServerManager.Log.Check_FileGetLastWriteTime(path);
        }

        private static bool FileDelete(string path)
        {
            return FileServerManager.Log.Check_FileDelete(path);
        }

        private static bool FileMove(string source, string destination)
        {
            return FileServerManager.Log.Check_FileMove(source, destination);
        }

        private static bool DirectoryExists(string path)
        {
            return FileServerManager.Log.Check_DirectoryExists(path);
        }

        /// <summary>
        /// The recursive argument is not passed on; true is sent every time.
        /// </summary>
        private static bool DirectoryDelete(string path, bool recursive)
        {
            return FileServerManager.Log.Check_DirectoryDelete(path, true);
        }

        private static string[] DirectoryGetFiles(string path, string pattern)
        {
            return FileServerManager.Log.Check_DirectoryGetFiles(path, pattern);
        }

        private static string[] DirectoryGetFiles(string path)
        {
            return FileServerManager.Log.Check_DirectoryGetFiles(path);
        }

        private static string[] DirectoryGetDirectories(string path, string pattern)
        {
            return FileServerManager.Log.Check_DirectoryGetDirectories(path, pattern);
        }

        private static string[] DirectoryGetDirectories(string path)
        {
            return FileServerManager.Log.Check_DirectoryGetDirectories(path);
        }

        /// <summary>
        /// Builds a writer for the current day but does not store it; Write stores the result in
        /// m_LogWriter. It returns null in silent mode, when a writer is already held, or when the
        /// server is configured but not ready, and Write then drops the line. Exceptions, for
        /// example from creating the file, propagate to the caller.
        /// </summary>
        public ILogWriter OpenLog()
        {
            lock (m_LockObject)
            {
                if (m_SilentMode)
                {
                    return null;
                }

                DateTime dt = DateTime.Now;
                
                if (m_LogWriter == null)
                {
                    double storedays = 7.0;
                    if (m_ClearOnOpen)
                    {
                        int si = 7;
                        String SDays = AppConfiguration.AppSettings["LOG_storedays"];
                        if (SDays != null && SDays != string.Empty &&
                            double.TryParse(SDays, System.Globalization.NumberStyles.Any, null, out storedays))
                        {
                            si = (int)storedays;
                        }

                        // If LOG_storedays is missing or fails to parse, si stays 7. With a
                        // positive store period, the clean runs on a pool thread and opening goes
                        // on at once. With zero or less, it runs synchronously and finishes before
                        // the new file is opened.
                        if (si > 0)
                        {
                            h_Clear.BeginInvoke(null, null);
                        }
                        else
                        {
                            h_Clear.Invoke();
                        }
                    }

                    #region Определение кодировки (ANSI, UTF8, UTF7, UTF16)

                    // The default is the system ANSI code page. LOG_encoding accepts the names
                    // below in any letter case, or any other name Encoding.GetEncoding knows. An
                    // unknown name makes GetEncoding throw, and the exception leaves OpenLog.
                    System.Text.Encoding enc = System.Text.Encoding.Default;
                    string encoding = AppConfiguration.AppSettings["LOG_encoding"];
                    if (encoding != null && encoding != "")
                    {
                        switch (encoding.ToLower())
                        {
                            case "ansi":
                                enc = System.Text.Encoding.Default;
                                break;
                            case "utf8":
                            case "utf-8":
                                enc = System.Text.Encoding.UTF8;
                                break;
                            case "utf7":
                            case "utf-7":
                                enc = System.Text.Encoding.UTF7;
                                break;
                            case "utf16":
                            case "utf-16":
                            case "unicode":
                                enc = System.Text.Encoding.Unicode;
                                break;
                            case "ascii":
                                enc = System.Text.Encoding.ASCII;
                                break;
                            default:
                                #region Попытка использовать указанную кодировку

                                    enc = System.Text.Encoding.GetEncoding(encoding);
                                    if (enc == null)
                                    {
                                        enc = System.Text.Encoding.Default;
                                    }
                                #endregion
                                break;
                        }
                    }

                    #endregion

                    string root = m_BaseRoot;
                    string subdir = m_BaseSubDir;
                    string prefix = m_BasePrefix;

                    // The folder is WorkDirectory/root/subdir, or root/subdir when root holds ':'.
                    // The file name is the prefix plus today's yyyy-MM-dd date plus .log.
                    String dir = Path.Combine(Path.Combine(LanvariaApp.WorkDirectory, root), subdir);
                    if (root.IndexOf(":") >= 0)
                    {
                        dir = Path.Combine(root, subdir);
                    }

                    String strFile = Path.Combine(dir, string.Format("{0}{1}.log", prefix, dt.ToString("yyyy-MM-dd")));
                    // m_CurrentLogFile keeps this daily name even when the loop below moves on to
                    // a part file.
                    m_CurrentLogFile = strFile;

                    if ((!FileServerManager.Log.IsConfigured) || m_DontUseRemote)
                    {
                        long len = FileOperator.GetFileSize(strFile);
                        m_CurrentSize = len >= 0 ? len : 0;

                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }

                        // While the chosen file is at or over the part limit, the next part index
                        // is tried. Files matching prefix+date+_pNN*.log are checked in order and
                        // the first under the limit is taken; if all are full, the index goes up
                        // again; if none exist, a new name with the current HH-mm is made. With
                        // 500 MB parts, a 520 MB daily file and no _p01 file give
                        // prefix+date+_p01(14-05).log.
                        int i = 0;
                        while (m_MaxSizePart > 0 && len >= m_MaxSizePart)
                        {
                            i++;
                            String[] files = Directory.GetFiles(dir, string.Format("{0}{1}_p{2}*.log", prefix, dt.ToString("yyyy-MM-dd"), i.ToString("00")));
                            if (files.Length > 0)
                            {
                                for (int j = 0; j < files.Length; j++)
                                {
                                    strFile = files[j];
                                    len = FileOperator.GetFileSize(strFile);
                                    m_CurrentSize = len >= 0 ? len : 0;
                                    if (len < m_MaxSizePart)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                strFile = Path.Combine(dir, string.Format("{0}{1}_p{2}({3}).log", prefix, dt.ToString("yyyy-MM-dd"), i.ToString("00"), dt.ToString("HH-mm")));
                                len = 0;
                                m_CurrentSize = len; 
                            }
                        }

                        // The file opens in append mode, so a reused daily or part file keeps its
                        // earlier lines.
                        StreamWriter sw = new StreamWriter(strFile, true, enc);
                        return new LogWriterLocal(sw);
                    }
                    else
                    {
                        // The remote branch follows the same steps using the server's size and
                        // listing calls, but creates no folder.
                        if (!FileServerManager.Log.IsReady)
                        {
                            return null;
                        }

                        long len = FileServerManager.Log.FileGetSize(strFile);
                        m_CurrentSize = len >= 0 ? len : 0;
                        
                        int i = 0;
                        while (m_MaxSizePart > 0 && len >= m_MaxSizePart)
                        {
                            i++;
                            String[] files = FileServerManager.Log.DirectoryGetFiles(dir, string.Format("{0}{1}_p{2}*.log", prefix, dt.ToString("yyyy-MM-dd"), i.ToString("00")));
                            if (files.Length > 0)
                            {
                                for (int j = 0; j < files.Length; j++)
                                {
                                    strFile = files[j];
                                    len = FileServerManager.Log.FileGetSize(strFile);
                                    m_CurrentSize = len >= 0 ? len : 0;
                                    if (len < m_MaxSizePart)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                strFile = Path.Combine(dir, string.Format("{0}{1}_p{2}({3}).log", prefix, dt.ToString("yyyy-MM-dd"), i.ToString("00"), dt.ToString("HH-mm")));
                                len = 0;
                                m_CurrentSize = len;
                            }
                        }

                        // The remote writer opens its own append handle on the server.
                        return new LogWriterRemote(strFile, enc);
                    }
                }
            }

            // Reached only when a writer is already held.
            return null;
        }

        /// <summary>
        /// Writes a closing banner, then closes, disposes and clears the writer, so the next Write
        /// opens a file again. Write calls this while already holding m_LockObject, and because C#
        /// locks are re-entrant on the same thread, this does not block.
        /// </summary>
        public void CloseLog()
        {
            lock (m_LockObject)
            {
                if (m_LogWriter != null)
                {
                    m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                    m_LogWriter.WriteLine("-------------- Log closed ------------------------------------------------------------------");
                    m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                    m_LogWriter.Flush();
                    m_LogWriter.Close();
                    if (m_LogWriter is IDisposable)
                    {
                        ((IDisposable)m_LogWriter).Dispose();
                    }
                    m_LogWriter = null;
                    m_CurrentLogFile = "";
                }
            }
        }

        /// <summary>
        /// Uses the calling thread's id and the current time.
        /// </summary>
        public void Write(string Sender, string Message)
        {
            Write(Sender, Message, GetCurrentThreadId(), DateTime.Now);
        }

        /// <summary>
        /// Lays a line out as time, thread id padded to 7 characters, sender and message. Thread 42
        /// at 14:05:09.123 gives "14:05:09:123      42   Svc - text", and with WriteThreads off the
        /// id column is dropped.
        /// </summary>
        public void Write(string Sender, string Message, int ThreadId, DateTime dt)
        {
            if (m_SilentMode)
            {
                return;
            }

            try
            {
                string tid = ThreadId.ToString();
                // Left-pads to 7 characters; ids of 7 or more digits are kept as they are.
                if (tid.Length < 7)
                    tid = new string(' ', 7 - tid.Length) + tid;

                string sdt = dt.ToString("HH:mm:ss:fff");

                string msg = "";
                object[] args = null;
                if (m_WriteThreads)
                {
                    msg = "{0} {1}   {2} - {3}";
                    args = new object[] { sdt, tid, Sender, Message };
                }
                else
                {
                    msg = "{0}   {1} - {2}";
                    args = new object[] { sdt, Sender, Message };
                }

                Write(msg, args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the calling thread's id and the current time.
        /// </summary>
        public void Write(string Message)
        {
            Write(Message, GetCurrentThreadId(), DateTime.Now);
        }

        /// <summary>
        /// Same layout as the sender overload, without the sender and dash.
        /// </summary>
        public void Write(string Message, int ThreadId, DateTime dt)
        {
            if (m_SilentMode)
            {
                return;
            }

            try
            {
                string tid = ThreadId.ToString();
                if (tid.Length < 7)
                    tid = new string(' ', 7 - tid.Length) + tid;

                string sdt = dt.ToString("HH:mm:ss:fff");

                string msg = "";
                object[] args = null;
                if (m_WriteThreads)
                {
                    msg = "{0} {1}   {2}";
                    args = new object[] { sdt, tid, Message };
                }
                else
                {
                    msg = "{0}   {1}";
                    args = new object[] { sdt, Message };
                }

                Write(msg, args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Core writer that every overload ends in; any exception inside is swallowed, so callers
        /// never see one.
        /// </summary>
        public void Write(string formatted, object[] args)
        {
            if (m_SilentMode)
            {
                return;
            }

            try
            {
                // The file is chosen by the current clock, not by the timestamp the other
                // overloads pass in. A queued message from before midnight can therefore land in
                // the next day's file while still showing its own time.
                DateTime dt = DateTime.Now;

                // если дата обновилась или файл был закрыт - открываем/меняем файл, согласно дате
                if (
                    (!m_LogDateTime.Date.Equals(dt.Date)) ||
                    (m_LogWriter == null) ||
                    ((m_MaxSizePart > 0) && (m_CurrentSize > m_MaxSizePart))
                    )
                {
                    // The condition is checked again under the lock because another thread may
                    // have rolled the file between the unlocked test and here. Without the second
                    // check, both threads would close and reopen.
                    lock (m_LockObject)
                    {
                        if (
                            (!m_LogDateTime.Date.Equals(dt.Date)) ||
                            (m_LogWriter == null) ||
                            ((m_MaxSizePart > 0) && (m_CurrentSize > m_MaxSizePart))
                            )
                        {
                            CloseLog();

                            m_LogWriter = OpenLog();

                            // With no writer (silent mode, a server that is not ready, or a writer
                            // already held), the line is dropped. m_LogDateTime stays unchanged,
                            // so the next call tries again.
                            if (m_LogWriter == null)
                            {
                                return;
                            }

                            m_LogDateTime = dt;

                            #region Запись приветствия в первую строку

                            m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                            m_LogWriter.WriteLine("-------------- Log started -----------------------------------------------------------------");
                            m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                            m_LogWriter.Flush();

                            // The banner is counted as a fixed 276, so m_CurrentSize stays an
                            // estimate.
                            m_CurrentSize += 276;

                            #endregion
                        }
                    }
                }

                #region Запись строки в лог-файл

                if (m_LogWriter != null)
                {
                    // Locking on the writer object keeps lines from different threads whole in the
                    // file.
                    lock (m_LogWriter)
                    {
                        // Once the writer reports more than m_MaxSizeArch bytes, lines are skipped
                        // until the file rolls by date. LogWriterRemote reports 0, so this cap
                        // does not stop remote writes.
                        if (m_LogWriter.Length > m_MaxSizeArch)
                        {
                            return;
                        }

                        string str = string.Format(formatted, args);
                        // Adds the character count plus 2 for CRLF, so a 40-character line adds
                        // 42. Multi-byte encodings make the real file larger than this count.
                        m_CurrentSize += str.Length + 2;

                        m_LogWriter.WriteLine(str);
                        m_LogWriter.Flush();
                    }
                }

                #endregion
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shared by every log area: facades put [handler, args] pairs on it, and WriteQueueFunc
        /// runs them.
        /// </summary>
        public static ThreadedConcurrentQueue WriteQueue;

        static LogObject()
        {
            MethodInvokerObject invoker = new MethodInvokerObject(WriteQueueFunc);
            WriteQueue = new ThreadedConcurrentQueue(invoker);
            WriteQueue.HoldCheckTimes = 5;
            WriteQueue.HoldCheckTimeout = 10;
            WriteQueue.EmptyQueueTimeout = 50;
        }

        internal static void RegisterWriteMessage(object message)
        {
            WriteQueue.RegisterMessage(message);
        }

        /// <summary>
        /// param must be object[] { CommonHandler, object[] }; a param of any other shape throws
        /// here.
        /// </summary>
        private static void WriteQueueFunc(object param)
        {
            object[] p = param as object[];
            CommonHandler ch = (CommonHandler)p[0];
            object[] ch_p = (object[])p[1];
            ch.Invoke(ch_p);
        }
        
        /// <summary>
        /// Returns the operating-system thread id through AppDomain.GetCurrentThreadId, not the
        /// managed thread id.
        /// </summary>
        public static int GetCurrentThreadId()
        {
            return System.AppDomain.GetCurrentThreadId();
        }
    }

    /// <summary>
    /// Wraps the StreamWriter that OpenLog opened. Since Write flushes after every line, Length is
    /// the file's byte size, including content from before the append. Dispose only drops the
    /// reference, so Close must come first, as CloseLog does.
    /// </summary>
    public class LogWriterLocal : ILogWriter, IDisposable
    {
        private StreamWriter m_LogWriter;

        public LogWriterLocal(System.IO.StreamWriter writer)
        {
            m_LogWriter = writer;
        }

        ~LogWriterLocal()
        {
        }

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
            get { return m_LogWriter.BaseStream.Length; }
        }

        public void Dispose()
        {
            m_LogWriter = null;
        }
    }

    /// <summary>
    /// Sends each line straight to the log server, so Flush has nothing to do. The constructor asks
    /// the server for an append handle; if that fails, the handle stays empty and writing and
    /// closing address the file by path instead. Server errors in WriteLine and Close are
    /// swallowed.
    /// </summary>
    public class LogWriterRemote : ILogWriter, IDisposable
    {
        private String m_FilePath = "";
        private String m_FileHash = "";
        private System.Text.Encoding m_Encoding = System.Text.Encoding.Default;

        public LogWriterRemote(string path, System.Text.Encoding encoding)
        {
            m_FilePath = path;
            m_Encoding = encoding;

            try
            {
                m_FileHash = FileServerManager.Log.FileOpenAppend(path);
            }
            catch
            {
            }
        }

        public void WriteLine(string text)
        {
            // Each line is encoded with the encoding chosen in OpenLog, with CRLF appended.
            byte[] buf = m_Encoding.GetBytes(text + "\r\n");
            try
            {
                if (m_FileHash != "")
                {
                    FileServerManager.Log.FileWrite_hash(m_FileHash, buf);
                }
                else
                {
                    FileServerManager.Log.FileWrite_path(m_FilePath, buf);
                }
            }
            catch
            {
            }
        }

        public void Flush()
        {
        }

        public void Close()
        {
            try
            {
                if (m_FileHash != "")
                {
                    FileServerManager.Log.FileClose_hash(m_FileHash);
                }
                else
                {
                    FileServerManager.Log.FileClose_path(m_FilePath);
                }
            }
            catch
            {
            }
        }

        public long Length
        {
            get { return 0; }
        }

        public void Dispose()
        {
        }
    }
}
