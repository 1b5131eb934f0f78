/*
 * Writes timestamped lines to a daily log file. The folder and file prefix come from the caller's
 * defaults, which appSettings keys in one config file from the startup directory can override.
 * SetDirs must run before the first write; otherwise root, subdirectory and prefix stay empty and
 * the file lands directly in the work directory. Every Write overload formats the time and padded
 * thread id and passes the line to Write(formatted, args). That method opens a file on the first
 * write and switches to a new file when the calendar date changes, writing a closing banner to the
 * old one. All three Write methods swallow every exception.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using lanvaria.Objects;
using Microsoft.Win32;

namespace lanvaria.LogServer.Object
{
    public class LogObject
    {
        /// <summary>
        /// The file now open. Only Write(formatted, args) sets it, from OpenLog's result, and
        /// CloseLog clears it.
        /// </summary>
        private StreamWriter m_LogWriter;
        /// <summary>
        /// Date of the open file. MinValue never equals today, so the first Write always opens a
        /// file.
        /// </summary>
        private DateTime m_LogDateTime = DateTime.MinValue;

        /// <summary>
        /// Guards opening and closing of m_LogWriter; writing a single line locks the writer object
        /// instead.
        /// </summary>
        private object m_LockObject = new object();

        private string m_BaseRoot = "";
        private string m_BaseSubDir = "";
        private string m_BasePrefix = "";

        /// <summary>
        /// TRUE - включена запись id потоков
        /// </summary>
        private bool m_WriteThreads = true;
        /// <summary>
        /// TRUE - включена запись id потоков
        /// </summary>
        public bool WriteThreads
        {
            set { m_WriteThreads = value; }
            get { return m_WriteThreads; }
        }

        /// <summary>
        /// Filled by LoadFrom and read only by SetDirs.
        /// </summary>
        private Hashtable appsettings = new Hashtable();

        public LogObject()
        {
        }

        /// <summary>
        /// Scans the XML for an appSettings element and applies its add, remove and clear children
        /// in order. Returns false only when the file does not exist.
        /// </summary>
        private bool LoadFrom(string path)
        {
            appsettings.Clear();
            if (!File.Exists(path)) return false;
            XmlTextReader rdr = new XmlTextReader(path);
            rdr.XmlResolver = null;
            rdr.WhitespaceHandling = WhitespaceHandling.None;
            while (!rdr.EOF)
            {
                rdr.Read();
                while (!rdr.EOF && rdr.NodeType != XmlNodeType.Element) rdr.Read();
                if (rdr.Name == "appSettings")
                {
                    rdr.Read();
                    while (!rdr.EOF)
                    {
                        while (!rdr.EOF && rdr.NodeType != XmlNodeType.Element) rdr.Read();
                        if (rdr.Name == "add")
                        {
                            string key = rdr.GetAttribute("key");
                            string val = rdr.GetAttribute("value");
                            // For a duplicate key, the first add keeps its value and later ones
                            // are ignored.
                            if (!appsettings.Contains(key)) appsettings.Add(key, val);
                        }
                        else if (rdr.Name == "remove")
                        {
                            string key = rdr.GetAttribute("key");
                            if (appsettings.Contains(key)) appsettings.Remove(key);
                        }
                        else if (rdr.Name == "clear")
                        {
                            appsettings.Clear();
                        }
                        else break;
                        rdr.Read();
                    }
                }
                if (rdr.EOF) break;
            }
            rdr.Close();
            // Returns true even when the file had no appSettings section, leaving the table empty.
            return true;
        }

        public void SetDirs(string root, string sub, string pref, string croot, string csub, string cpref)
        {
            // Picks a single config by name priority, lower number wins: clientstarter4 is 1,
            // clientstarter 2, serverservice 3, serverform 4, any lanvaria file 5, anything else 6.
            // On a tie the first file listed wins.
            string[] cfgs = Directory.GetFiles(LanvariaApp.StartupDirectory, "*.config");
            string cfg = "";
            // Starts above every rank from 1 to 6, so the first file listed always becomes the
            // candidate. If there are no .config files, pri stays 7 and cfg stays empty.
            int pri = 7;
            {
                for (int i = 0; i < cfgs.Length; i++)
                {
                    string p = cfgs[i];
                    string f = Path.GetFileName(p).ToLower();
                    int ff = 7;
                    if (f.IndexOf("clientstarter4") >= 0) ff = 1;
                    else if (f.IndexOf("clientstarter") >= 0)
                        ff = 2;
                    else if (f.IndexOf("serverservice") >= 0) ff = 3;
                    else if (f.IndexOf("serverform") >= 0) ff = 4;
                    else if (f.IndexOf("lanvaria") >= 0) ff = 5;
                    else ff = 6;
                    if (pri > ff)
                    {
                        cfg = p;
                        pri = ff;
                    }
                }
            }

            // Caller defaults come first. Example: root Log, sub Starter, prefix str_ gives
            // WorkDirectory\Log, Starter and str_.
            m_BaseRoot = System.IO.Path.Combine(LanvariaApp.WorkDirectory, root);
            m_BaseSubDir = sub;
            m_BasePrefix = pref;

            // A rank 6 file, one with no known name, supplies no overrides and is not read.
            if (pri < 6)
            {
                if (LoadFrom(cfg))
                {
                    // An empty or missing value keeps the default. A rooted value such as D:\Logs
                    // replaces the work directory, because Path.Combine returns its second
                    // argument when that argument is rooted.
                    string val = appsettings[croot] as string;
                    if (val != null && val != String.Empty)
                    {
                        m_BaseRoot = System.IO.Path.Combine(LanvariaApp.WorkDirectory, val);
                    }
                    val = appsettings[csub] as string;
                    if (val != null && val != String.Empty) m_BaseSubDir = val;
                    val = appsettings[cpref] as string;
                    if (val != null && val != String.Empty) m_BasePrefix = val;
                }
            }
        }


        /// <summary>
        /// Открывает поток лога
        /// </summary>
        /// <returns></returns>
        public StreamWriter OpenLog()
        {
            lock (m_LockObject)
            {
                DateTime s = DateTime.Now;
                if (m_LogWriter == null)
                {
                    //пути к логу
                    string fBaseRoot = m_BaseRoot;
                    string fBaseSubdir = m_BaseSubDir;
                    string fBasePref = m_BasePrefix;
                    // m_BaseRoot is normally already full after SetDirs, so combining it with the
                    // work directory again gives the same rooted path.
                    string fPath = System.IO.Path.Combine(System.IO.Path.Combine(LanvariaApp.WorkDirectory, fBaseRoot), fBaseSubdir);
                    // A root containing a drive colon is used as it stands, with only the
                    // subdirectory appended.
                    if (fBaseRoot.IndexOf(":") >= 0)
                        fPath = System.IO.Path.Combine(fBaseRoot, fBaseSubdir);
                    // Example: prefix str_ gives a file named str_ followed by the date as
                    // yyyy-MM-dd, then .log, inside the subdirectory.
                    string fName = System.IO.Path.Combine(fPath, fBasePref + s.ToString("yyyy-MM-dd") + ".log");

                    //Создаем директорию если ее нет

                    if (!Directory.Exists(fPath)) Directory.CreateDirectory(fPath);
                    // Appends, so a restart on the same date continues the existing file. This
                    // method does not store the writer, and it returns null if one is already
                    // open.
                    return new StreamWriter(fName, true, Encoding.Default);
                }
            }
            return null;
        }
        /// <summary>
        /// Закрывает поток лога
        /// </summary>
        public void CloseLog()
        {
            lock (m_LockObject)
            {
                if (m_LogWriter != null)
                {
                    // The closing banner goes into the old file before it is closed on a date
                    // change.
                    m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                    m_LogWriter.WriteLine("-------------- Log closed ------------------------------------------------------------------");
                    m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                    m_LogWriter.Flush();
                    m_LogWriter.Close();
                    m_LogWriter = null;
                }
            }
        }



        public static int GetCurrentThreadId()
        {
            return AppDomain.GetCurrentThreadId();
        }


        public void Write(string Sender, string Message)
        {
            try
            {
                string strthread = GetCurrentThreadId().ToString();
                // Right-aligns the thread id to seven characters, e.g. 1234 becomes three spaces
                // then 1234. Longer ids are kept whole.
                if (strthread.Length < 7) strthread = new String(' ', 7 - strthread.Length) + strthread;
                string sTime = DateTime.Now.ToString("HH:mm:ss:fff");

                string txt; object[] args;
                if (m_WriteThreads)
                {
                    // Gives lines like "time   id   Sender - Message". With WriteThreads false,
                    // the id column is dropped.
                    txt = "{0} {1}   {2} - {3}";
                    args = new object[] { sTime, strthread, Sender, Message };
                }
                else
                {
                    txt = "{0}   {1} - {2}";
                    args = new object[] { sTime, Sender, Message };
                }
                Write(txt, args);
            }
            catch { }
        }
        public void Write(string Message)
        {
            try
            {
                string strthread = GetCurrentThreadId().ToString();
                if (strthread.Length < 7) strthread = new String(' ', 7 - strthread.Length) + strthread;
                string sTime = DateTime.Now.ToString("HH:mm:ss:fff");

                string txt; object[] args;
                if (m_WriteThreads)
                {
                    txt = "{0} {1}   {2}";
                    args = new object[] { sTime, strthread, Message };
                }
                else
                {
                    txt = "{0}   {1}";
                    args = new object[] { sTime, Message };
                }
                Write(txt, args);
            }
            catch { }
        }

        public void Write(string formatted, object[] args)
        {
            try
            {
                DateTime dt = DateTime.Now;
                // The cheap check outside the lock skips locking on most writes. The check is
                // repeated inside the lock so that only one thread reopens the file.
                if (m_LogDateTime.Date.CompareTo(dt.Date) != 0)
                {
                    lock (m_LockObject)
                        if (m_LogDateTime.Date.CompareTo(dt.Date) != 0)
                        {
                            // CloseLog is called first so m_LogWriter is null, which makes OpenLog
                            // return a new writer. The nested lock on m_LockObject is re-entrant
                            // for the same thread.
                            CloseLog();
                            m_LogWriter = OpenLog();
                            m_LogDateTime = dt;
                            m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                            m_LogWriter.WriteLine("-------------- Log started -----------------------------------------------------------------");
                            m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                            m_LogWriter.Flush();
                        }
                }

                // Locking the writer keeps lines from concurrent threads whole. Each line is
                // flushed so the file is current even if the process dies.
                lock (m_LogWriter)
                {
                    m_LogWriter.WriteLine(formatted, args);
                    m_LogWriter.Flush();
                }
            }
            catch { }
        }
    }
}
