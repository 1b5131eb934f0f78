/*
 * Writes timestamped lines to a daily log file. Its folder and name prefix come from SetDirs,
 * which can be overridden by appSettings in a config file found in the startup directory. The
 * first Write, and the first Write on a new day, closes any open writer, opens today's file
 * through OpenLog and writes a start banner. Later writes append and flush under a lock on the
 * writer. The Write methods swallow their exceptions, so a failed write is silently dropped.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Threading;
using lanvaria.Objects;

namespace lanvaria.LogServer.Object
{
	/// <summary>
	/// This object contains log writing routines
	/// </summary>
	public class LogObject
	{
        /// <summary>
		/// True is enabled writing threads, else - false
		/// </summary>
		public bool WriteThreads
		{
			get { return m_WriteThreads; }
			set { m_WriteThreads = value; }
		}

		private StreamWriter m_LogWriter = null;
		/// <summary>
		/// MinValue makes the first Write see a date change and open the file.
		/// </summary>
		private DateTime m_LogDateTime = DateTime.MinValue;
		/// <summary>
		/// Guards opening, closing and the date rollover. Monitor locks are re-entrant, so Write
		/// can call CloseLog and OpenLog while it holds this lock.
		/// </summary>
		private object   m_LockObject = new object();

		private string m_BaseRoot = "";
		private string m_BaseSubDir = "";
		private string m_BasePrefix = "";
		private bool   m_WriteThreads = true;

		/// <summary>
		/// Filled by LoadFrom and read only by SetDirs.
		/// </summary>
		Hashtable appsettings = new Hashtable();

		/// <summary>
		/// Constructor
		/// </summary>
		public LogObject()
		{}

		/// <summary>
		/// Load log configuration
		/// </summary>
		/// <param name="path">Log configuration path</param>
		/// <returns>true - if log configuration successfuly load, else - false</returns>
		private bool LoadFrom(string path)
		{
			// Clears first so a missing file leaves no stale settings. False is returned only when
			// the file does not exist.
			appsettings.Clear();
			if (!File.Exists(path)) return false;

			XmlTextReader r = new XmlTextReader(path);
			// A null resolver stops the reader from fetching external resources such as a DTD.
			r.XmlResolver = null;
			r.WhitespaceHandling = WhitespaceHandling.None;
			while(!r.EOF)
			{
				r.Read();
				while (!r.EOF && r.NodeType != XmlNodeType.Element) r.Read();

				// Once appSettings is found, its consecutive add, remove and clear children are
				// applied in order. The first element with any other name ends the section, and
				// scanning resumes.
				if (r.Name == "appSettings")
				{
					r.Read();
					while (!r.EOF && r.NodeType != XmlNodeType.Element) r.Read();

					while (!r.EOF)
					{
						if (r.Name == "add")
						{
							string key = r.GetAttribute("key");
							string val = r.GetAttribute("value");
							
							// A duplicate add keeps the first value, while a remove followed by a
							// later add replaces it.
							if (!appsettings.Contains(key))
							{
								appsettings.Add(key, val);
							}
						}
						else if (r.Name == "remove")
						{
							string key = r.GetAttribute("key");
							if (appsettings.Contains(key))
							{
								appsettings.Remove(key);
							}
						}
						else if (r.Name == "clear")
						{
							appsettings.Clear();
						}
						else
						{
							break;
						}
						r.Read();
						while (!r.EOF && r.NodeType != XmlNodeType.Element)  r.Read();
					}

				}
			}
			r.Close();
			return true;
		}

		public void SetDirs(string root, string sub, string pref,
							string croot, string csub, string cpref)
		{
			// Picks one *.config file in the startup directory by score. A name containing
			// clientstarter beats serverservice, which beats serverform, then lanvaria, then any
			// other name. On a tie the first file found is kept, and a score of 6 means no file
			// was found.
			string[] files = Directory.GetFiles(LanvariaApp.StartupDirectory, "*.config");
			string cfile = "";
			int    cscore = 6;

			for (int i = 0; i < files.Length; i++)
			{
				string fl = files[i];
				string flname = System.IO.Path.GetFileName(fl).ToLower();
				int fscore = 6;

				if (flname.IndexOf("clientstarter")>=0)   fscore = 1;
				else if (flname.IndexOf("serverservice")>=0) fscore = 2;
				else if (flname.IndexOf("serverform")>=0)    fscore = 3;
				else if (flname.IndexOf("lanvaria")>=0)        fscore = 4;
				else fscore = 5;

				if (cscore > fscore)
				{
					cscore = fscore;
					cfile = fl;
				}
								
			}

			// The default root is made absolute under the work directory before any override. An
			// override value that is itself rooted replaces it, because Path.Combine returns a
			// rooted second argument unchanged.
			m_BaseRoot	 = System.IO.Path.Combine(LanvariaApp.WorkDirectory, root);
			m_BaseSubDir = sub;
			m_BasePrefix = pref;

			// Overrides apply only when a config file was found and loaded, and each missing or
			// empty key keeps its default.
			if (cscore < 6 && LoadFrom(cfile))
			{
				string val = appsettings[croot] as string;
				if (val != null && val != string.Empty)
				{
					m_BaseRoot = System.IO.Path.Combine(LanvariaApp.WorkDirectory, val);
				}

				val = appsettings[csub] as string;
				if (val != null && val != string.Empty)
				{
					m_BaseSubDir = val;
				}

				val = appsettings[cpref] as string;
				if (val != null && val != string.Empty)
				{
					m_BasePrefix = val;
				}
			}
		}

		/// <summary>
		/// Opens log
		/// </summary>
		/// <returns>Open log writer</returns>
		public StreamWriter OpenLog()
		{
			lock(m_LockObject)
			{
				DateTime now = DateTime.Now;

				// Opens only when no writer is held and otherwise returns null. Write calls
				// CloseLog first, so this branch is taken on rollover, and Write stores the
				// returned writer.
				if (m_LogWriter == null)
				{
					string root = m_BaseRoot;
					string sub  = m_BaseSubDir;
					string name = m_BasePrefix;
					
					// Because SetDirs already made m_BaseRoot absolute, the outer Combine returns
					// it as it is, and a root containing a drive colon takes the direct branch.
					// Example: work directory C:\App with the copier defaults gives
					// C:\App\Log\Copier\cpr_ plus the yyyy-MM-dd date and .log.
					string path = Path.Combine(Path.Combine(LanvariaApp.WorkDirectory, root), sub);
					if (root.IndexOf(":")>=0)
					{
						path = Path.Combine(root, sub);
					}
					string full = Path.Combine(path, name + now.ToString("yyyy-MM-dd") + ".log");

					if (!Directory.Exists(path)) Directory.CreateDirectory(path);

					// Opens in append mode, so a restart on the same day continues the same file.
					return new StreamWriter(full, true, Encoding.Default);
				}
			}
	        return null;
		}

		/// <summary>
		/// Close log
		/// </summary>
		public void CloseLog()
		{
			lock(m_LockObject)
			{
				if (m_LogWriter != null)
				{
					m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
					m_LogWriter.WriteLine("-------------- Log closed ------------------------------------------------------------------");
					m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
					m_LogWriter.Flush();
					m_LogWriter.Close();
					m_LogWriter = null;
				}
			}
		}

		/// <summary>
		/// Adds to the event log
		/// </summary>
		/// <param name="Sender">The sender for the written notice</param>
		/// <param name="Message">The log notice text</param>
		public void Write(string Sender, string Message)
		{
			try
			{
				int thid = GetCurrentThreadId();
				string th = thid.ToString();
				if (th.Length < 7) th = new String(' ', 7 - th.Length) + th;

				string strTime = DateTime.Now.ToString("HH:mm:ss:fff");

				// When m_WriteThreads is false the thread column is dropped; it defaults to true.
				if (m_WriteThreads)
				{
					this.Write("{0} {1}   {2} - {3}", new object[] { strTime, th,
											Sender, Message });
				}
				else
				{
					this.Write("{0}   {1} - {2}", new object[] { strTime,
											Sender, Message });
				}
			}
			catch
			{}
		}

		static int GetCurrentThreadId()
		{
			return System.Threading.Thread.CurrentThread.ManagedThreadId;
		}

		public void Write(string Message)
		{
			try
			{
				int thid = GetCurrentThreadId();
				string th = thid.ToString();
				if (th.Length < 7) th = new String(' ', 7 - th.Length) + th;

				string strTime = DateTime.Now.ToString("HH:mm:ss:fff");
				
				if (m_WriteThreads)
				{
					this.Write("{0} {1}   {2}", new object[] { strTime, th, Message });
				}
				else
				{
					this.Write("{0}   {1}", new object[] { strTime, Message });
				}
			}
			catch
			{}
		}

		public void Write(string formatted, object[] args)
		{
			try
			{
				DateTime now = DateTime.Now;

				// The date check is repeated inside the lock, so only the first thread to see a
				// new day reopens the file.
				if (m_LogDateTime.Date.CompareTo(now.Date) != 0)
				{
					lock(m_LockObject)
					{
						if (m_LogDateTime.Date.CompareTo(now.Date) != 0)
						{
							this.CloseLog();
							m_LogWriter = this.OpenLog();
							// If OpenLog throws, m_LogDateTime is not updated, and the next Write
							// tries again.
							m_LogDateTime = now;
							m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
							m_LogWriter.WriteLine("-------------- Log started -----------------------------------------------------------------");
							m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
							m_LogWriter.Flush();
						}
					}
				}

				// Each line is written and flushed under a lock on the writer, so lines from
				// several threads do not interleave.
				lock(m_LogWriter)
				{
					m_LogWriter.WriteLine(formatted, args);
					m_LogWriter.Flush();
				}

			}
			catch
			{}
		}
	}
}
