/*
 * Appends lines to a daily log file named prefix, then yyyy-MM-dd, then .log, under the root and
 * sub folders. SetDirs must be called before writing: it picks a config file, reads its
 * appSettings through LoadFrom and sets root, sub and prefix. The first Write, and the first Write
 * on each new day, closes the current writer, opens a new one through OpenLog and writes a start
 * banner. The two text overloads add a time stamp and, when WriteThreads is set, a padded thread
 * id, then funnel into the format overload. All three Write overloads swallow exceptions, so
 * failed logging never reaches the caller.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using lanvaria.Objects;

namespace lanvaria.LogServer.Object
{
	public class LogObject
	{
        private StreamWriter m_LogWriter = null;        
        /// <summary>
        /// MinValue makes the first Write see a date change, which forces the file to be opened.
        /// </summary>
        private DateTime m_LogDateTime = DateTime.MinValue;
        private object m_LockObject = new object();

        #region FileName properties

        private string m_BaseRoot = "";
        private string m_BaseSubDir = "";
        private string m_BasePrefix = "";

        #endregion

        #region IsThread property

        /// <summary>
        /// When false, the text Write overloads leave the thread id column out.
        /// </summary>
        private bool m_WriteThreads = true;
        public bool WriteThreads
        {
            get{ return m_WriteThreads; }
            set{ m_WriteThreads = value; }
        }

        #endregion
        
        #region config app settings

        //configuration
        private Hashtable appsettings = new Hashtable();

        public LogObject()
        {
        }

        /// <summary>
        /// Rebuilds appsettings from appSettings sections of the XML file. An add element with a
        /// key already present is ignored, a remove element deletes its key, and clear empties the
        /// table. Any other element ends the scan of that section. Returns false, leaving the table
        /// empty, when the file does not exist.
        /// </summary>
        private bool LoadFrom(string path)
        {
            #region code

            appsettings.Clear();

            if(!File.Exists(path)) return false;

            XmlTextReader reader = new XmlTextReader(path);
            // A null resolver stops the reader from fetching external DTDs or entities that the
            // file references.
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;
            while(!reader.EOF)
            {
                reader.Read();
                while(!reader.EOF && reader.NodeType != XmlNodeType.Element) reader.Read();
                
                if(reader.Name == "appSettings")
                {
                    reader.Read();
                    while(!reader.EOF)
                    {
                        while(!reader.EOF && reader.NodeType != XmlNodeType.Element) reader.Read();
                        if(reader.Name == "add")
                        {
                            string key = reader.GetAttribute("key");
                            string val = reader.GetAttribute("value");
                            // The first add wins: add LOG_root "A" followed by add LOG_root "B"
                            // keeps "A".
                            if(!this.appsettings.Contains(key))
                            {
                                this.appsettings.Add(key, val);
                            }
                        }
                        else if(reader.Name == "remove")
                        {
                            string key = reader.GetAttribute("key");
                            if(this.appsettings.Contains(key))
                            {
                                this.appsettings.Remove(key);
                            }
                        }
                        else if(reader.Name == "clear")
                        {
                            this.appsettings.Clear();
                        }
                        else
                        {
                            // End tags are skipped by the loop above, so this break is reached at
                            // the first element after the section that is not add, remove or
                            // clear.
                            break;
                        }
                        reader.Read();
                    }
                }                
            }
            reader.Close();
            
            return true;

            #endregion
        }

        #endregion

        /// <summary>
        /// Picks the startup-folder config with the lowest weight: clientstarter is 1,
        /// serverservice 2, serverform 3, a name containing "lanvaria" 4, any other 5. On ties the
        /// first file listed wins. Non-empty config values override the defaults passed in.
        /// </summary>
        public void SetDirs(string root, string sub, string pref, string croot, string csub, string cpref)
        {
            #region code

            //определение файла
            string[] configfiles = Directory.GetFiles(LanvariaApp.StartupDirectory, "*.config");
            
            string configfile = "";
            // 6 means no file was chosen. The else branch gives every file a weight from 1 to 5,
            // so any .config in the folder gets picked. A name such as
            // lanvaria.serverform.exe.config scores 3, because the chain stops at its first match.
            int match = 6;

            for(int i = 0; i < configfiles.Length; ++i)
            {
                string file = configfiles[i];
                string filename = Path.GetFileName(file).ToLower();
                int wgt = 6;
                if(filename.IndexOf("clientstarter") >= 0) wgt = 1;
                else if(filename.IndexOf("serverservice") >= 0) wgt = 2;
                else if(filename.IndexOf("serverform") >= 0) wgt = 3;
                else if(filename.IndexOf("lanvaria") >= 0) wgt = 4;
                else wgt = 5;
                if(match > wgt)
                {
                    configfile = file;
                    match = wgt;
                }
            }

            //выставляем дефлтные значения
            this.m_BaseRoot = Path.Combine(LanvariaApp.WorkDirectory, root);
            this.m_BaseSubDir = sub;
            this.m_BasePrefix = pref;

            //если появились записи - мержим
            if(match < 6 && this.LoadFrom(configfile))
            {
                // Path.Combine returns the second argument unchanged when it is rooted, so a value
                // such as D:\Logs replaces the work directory outright.
                string tmpval = this.appsettings[croot] as string;
                // Missing or empty values keep the defaults set just above.
                if(tmpval != null && tmpval != string.Empty)
                {
                    this.m_BaseRoot = Path.Combine(LanvariaApp.WorkDirectory, tmpval);
                }
                tmpval = this.appsettings[csub] as string;
                if(tmpval != null && tmpval != string.Empty)
                {
                    this.m_BaseSubDir = tmpval;
                }
                tmpval = this.appsettings[cpref] as string;
                if(tmpval != null && tmpval != string.Empty)
                {
                    this.m_BasePrefix = tmpval;
                }
            }

            #endregion
        }

		/// <summary>
		/// Returns a new writer only while m_LogWriter is null and returns null otherwise. It does
		/// not store the writer; Write calls CloseLog first and then stores the result itself.
		/// </summary>
		public StreamWriter OpenLog()
		{
			#region code - open the log file

            lock(m_LockObject)
            {
                DateTime Now = DateTime.Now;

                if(m_LogWriter == null)
                {
                    string root = m_BaseRoot;
                    string sub = m_BaseSubDir;
                    string pref = m_BasePrefix;

                    string path = Path.Combine(Path.Combine(LanvariaApp.WorkDirectory, root), sub);
                    // A root holding a drive colon is used directly; for example, C:\Work\Log with
                    // sub Starter gives C:\Work\Log\Starter.
                    if(root.IndexOf(":") >= 0)
                    {
                        path = Path.Combine(root, sub);
                    }

                    string file = Path.Combine(path, pref + Now.ToString("yyyy-MM-dd") + ".log");
                    if(!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                    // Opens in append mode, so a restart on the same day continues the same file.
                    // Encoding.Default is the system's ANSI code page.
                    return new StreamWriter(file, true, System.Text.Encoding.Default);
                }
            }
            return null;
			#endregion
		}
		/// <summary>
		/// Writes a closing banner, flushes, closes the file and nulls the writer. It does nothing
		/// when no file is open.
		/// </summary>
		public void CloseLog()
		{
			#region code - close the log file
            lock(m_LockObject)
            {
                if(m_LogWriter != null)
                {
                    m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                    m_LogWriter.WriteLine("-------------- Log closed ------------------------------------------------------------------");
                    m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                    m_LogWriter.Flush();
                    m_LogWriter.Close();
                    m_LogWriter = null;
                }
            }
			#endregion
		}
		public void Write(string Sender, string Message)
		{
			#region code
            
			try 
			{
                string smid = AppDomain.GetCurrentThreadId().ToString();
                if (smid.Length < 7) smid = new string(' ', 7 - smid.Length) + smid;
                string tm = DateTime.Now.ToString("HH:mm:ss:fff");

				string fmt;
				object[] writeargs;
				if(m_WriteThreads)
				{
					fmt = "{0} {1}   {2} - {3}";
					writeargs = new object[] {tm, smid, Sender, Message};
				}
				else
				{
					fmt = "{0}   {1} - {2}";
					writeargs = new object[] {tm, Sender, Message};
				}
				// Sender and Message are passed as arguments, not as part of the format, so braces
				// inside them are written literally.
				this.Write(fmt, writeargs);
			}
			catch
			{
			}
			#endregion
		}
		public void Write(string Message) 
		{
			#region code 
			try 
			{
                string smid = AppDomain.GetCurrentThreadId().ToString();
                if (smid.Length < 7) smid = new string(' ', 7 - smid.Length) + smid;
                string tm = DateTime.Now.ToString("HH:mm:ss:fff");

				string fmt;
				object[] writeargs;
				if(m_WriteThreads)
				{
					fmt = "{0} {1}   {2}";
					writeargs = new object[] {tm, smid, Message};
				}
				else
				{
					fmt = "{0}   {1}";
					writeargs = new object[] {tm, Message};
				}
				this.Write(fmt, writeargs);
			}
			catch 
			{
			}
			#endregion
		}
        /// <summary>
        /// formatted is a composite format string whose placeholders index into args. A date change
        /// triggers rollover behind a double-checked lock: the outer test avoids locking on most
        /// writes, and the inner test lets only one thread reopen when several see the new day
        /// together.
        /// </summary>
        public void Write(string formatted, object[] args)
        {
            #region code
            
            try
            {
                DateTime writedt = DateTime.Now;

                // Only the Date parts are compared, so a new file starts with the first write
                // after midnight, not at midnight itself.
                if(m_LogDateTime.Date.CompareTo(writedt.Date) != 0)
                {
                    lock(m_LockObject)
                    {
                        if(m_LogDateTime.Date.CompareTo(writedt.Date) != 0)
                        {
            				//close log file
			                CloseLog();

            				//open log file
			                m_LogWriter = OpenLog();
			                m_LogDateTime = writedt;

			                //write welcome message
			                m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
			                m_LogWriter.WriteLine("-------------- Log started -----------------------------------------------------------------");
			                m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
			                m_LogWriter.Flush();
                        }
                    }
                }

                // Locking the writer keeps lines from different threads from interleaving within a
                // single WriteLine and Flush.
                lock(m_LogWriter)
                {
    				m_LogWriter.WriteLine(formatted, args);
				    // Flushing each line puts it on disk even if the process ends without calling
				    // CloseLog.
				    m_LogWriter.Flush();
				}
    		}
			catch {}
			
            #endregion
        }
	}
}
