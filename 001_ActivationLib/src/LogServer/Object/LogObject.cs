using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace ActivationLib.LogServer.Object
{
	internal class LogObject
	{
		/// <summary>
		/// Date of the day the current writer was opened. It starts at MinValue, so the first Write
		/// always opens a file, and a new calendar day forces a reopen.
		/// </summary>
		private DateTime m_LogDateTime = DateTime.MinValue;
		/// <summary>
		/// Guards opening and closing the writer. Write, OpenLog and CloseLog all take it, and
		/// Monitor is reentrant, so Write can call CloseLog and OpenLog while holding it.
		/// </summary>
		private object m_LockObject = new object();
		/// <summary>
		/// Upper bound for the writer's Length. Once it is exceeded, Write drops further lines
		/// instead of rolling over.
		/// </summary>
		private long m_MaxSizeArch = (long)3 * 1024 * 1024 * 1024;
		/// <summary>
		/// Size at which Write reopens the log and OpenLog moves on to a numbered part file. Zero
		/// or less turns part rollover off.
		/// </summary>
		private long m_MaxSizePart = (long)500 * 1024 * 1024;
		private ILogWriter m_LogWriter; // Log File
		private bool m_SilentMode;
		private bool m_DontUseRemote;
		/// <summary>
		/// A running character count, not an encoded byte count. OpenLog seeds it from the file
		/// size and Write adds the length of each line.
		/// </summary>
		private long m_CurrentSize; // Current File Size
		private string m_BaseRoot = "";
		private string m_BaseSubDir = "";
		private string m_BasePrefix = "";

		private ActivationLib.Objects.MethodInvokerSimple h_Clear; // Invoker (Asynchronous)

		private bool m_ClearOnOpen;
		private string m_CurrentLogFile = "";
		private bool m_WriteThreads = true;
		/// <summary>
		/// Static, so every instance shares one throttle for ClearLogs.
		/// </summary>
		private static volatile uint m_LastClearTick = 0;

		/// <summary>
		/// One queue shared by all instances. It is built in the static constructor and fed through
		/// RegisterWriteMessage.
		/// </summary>
		public static ActivationLib.Service.ThreadedSeparatedQueue WriteQueue;

		public LogObject()
		{
			this.h_Clear = new ActivationLib.Objects.MethodInvokerSimple(this.Log_OnClear);
			// Log max archive size
			this.m_MaxSizeArch = (long)3 * 1024 * 1024 * 1024;
			// LOG_maxfilesize is read in megabytes. A positive value under 10 MB is raised to 10
			// MB, and a value that fails to parse keeps the 3 GB default. For example, "4" becomes
			// 10 MB and "2048" becomes 2 GB.
			string strSize = ActivationLib.Classes.AppConfiguration.AppSettings["LOG_maxfilesize"];
			if (strSize != null && strSize != "")
			{
				try
				{
					this.m_MaxSizeArch = long.Parse((strSize) ) * 1024 * 1024;
					if (this.m_MaxSizeArch > 0 && this.m_MaxSizeArch < (10/*Mb*/) * 1024 * 1024) this.m_MaxSizeArch = (10/*Mb*/) * 1024 * 1024;
				}
				catch { ; }
			}

			this.m_MaxSizePart = (long)500 * 1024 * 1024;
			// LOG_maxpartsize follows the same rules as LOG_maxfilesize, with a 500 MB default. A
			// value of 0 or less disables part files.
			strSize = ActivationLib.Classes.AppConfiguration.AppSettings["LOG_maxpartsize"];
			if (strSize != null && strSize != "")
			{
				try
				{
					this.m_MaxSizePart = long.Parse((strSize) ) * 1024 * 1024;
					if (this.m_MaxSizePart > 0 && this.m_MaxSizePart < (10/*Mb*/) * 1024 * 1024) this.m_MaxSizePart = (10/*Mb*/) * 1024 * 1024;
				}
				catch { ; }
			}
		}

		public bool SilentMode
		{
			get { return this.m_SilentMode; }
			set { this.m_SilentMode = value; }
		}
		public bool DontUseRemote
		{
			get { return this.m_DontUseRemote; }
			set { this.m_DontUseRemote = value; }
		}


		public string BaseRoot
		{
			get { return this.m_BaseRoot; }
			set { this.m_BaseRoot = value; }
		}
		public string CurrentLogFile
		{
			get { return this.m_CurrentLogFile; }
		}



		public bool WriteThreads
		{
			get { return this.m_WriteThreads; }
			set { this.m_WriteThreads = value; }
		}


		public bool ClearOnOpen
		{
			get { return this.m_ClearOnOpen; }
			set { this.m_ClearOnOpen = value; }
		}

		/// <summary>
		/// root, sub and pref are defaults. The settings named by croot, csub and cpref replace
		/// them when those settings are non-empty. The root is combined with the work directory,
		/// but Path.Combine returns a rooted second argument unchanged.
		/// </summary>
		public void SetDirs(string root, string sub, string pref, string croot, string csub, string cpref)
		{
			this.m_BaseRoot = System.IO.Path.Combine(ActivationLib.Objects.LanvariaApp.WorkDirectory, root);
			this.m_BaseSubDir = sub;
			this.m_BasePrefix = pref;
			string myroot = ActivationLib.Classes.AppConfiguration.AppSettings[croot];
			if (myroot != null && myroot != string.Empty)
			{
				this.m_BaseRoot = System.IO.Path.Combine(ActivationLib.Objects.LanvariaApp.WorkDirectory, myroot);
			}
			string mysub = ActivationLib.Classes.AppConfiguration.AppSettings[csub];
			if (mysub != null && mysub != string.Empty)
			{
				this.m_BaseSubDir = mysub;
			}
			string mypref = ActivationLib.Classes.AppConfiguration.AppSettings[cpref];
			if (mypref != null && mypref != string.Empty)
			{
				this.m_BasePrefix = mypref;
			}
			WriteQueue.SetLogInfo("LogObject", this.m_BaseSubDir, false);
		}

		private void Log_OnClear()
		{
			ClearLogs();
		}

		private void ClearLogs()
		{
			// The elapsed time is computed as an unsigned difference, so it stays correct when
			// Environment.TickCount wraps. Cleanup runs only when at least 36,000,000 ms (10
			// hours) have passed since the last recorded run.
			uint tc = (uint)System.Environment.TickCount;
			uint t = unchecked(tc - m_LastClearTick);
			if (t < 3600000 * 10) return;

			m_LastClearTick = tc;
			string path = System.IO.Path.Combine(ActivationLib.Objects.LanvariaApp.WorkDirectory, this.m_BaseRoot);
			// A root containing a colon is taken as an absolute drive path and used as is.
			if (this.m_BaseRoot.IndexOf(":") >= 0) path = this.m_BaseRoot;

			int storedays = 7;

			string strDays = ActivationLib.Classes.AppConfiguration.AppSettings["LOG_storedays"];
			if (strDays != null && strDays != "")
			{
				double days = 7;
				// The parsed value is truncated, so "2.9" keeps files for 2 days. A value that
				// fails to parse keeps 7.
				if (double.TryParse(strDays, System.Globalization.NumberStyles.Any, null, out days))
				{
					storedays = (int)days;
				}
			}
			ClearRecursive(path, storedays);
		}

		/// <summary>
		/// Deletes files whose last write is more than storedays days old, then recurses into
		/// subfolders. Any folder left with no files or subfolders is deleted, including the
		/// starting path itself.
		/// </summary>
		private void ClearRecursive(string path, int storedays)
		{
			try
			{
				if (!DirectoryExists(path)) return;

				// Files
				string[] files = DirectoryGetFiles(path);
				for (int i = 0; i < files.Length; i++)
				{
					try
					{
						DateTime lastWrite = FileGetLastWriteTime(files[i]);
						if ((DateTime.Now - lastWrite).TotalDays > storedays)
						{
							FileDelete(files[i]);
						}
					}
					catch (Exception ex)
					{
						// Errors are logged only when storedays is positive. With zero or less,
						// OpenLog runs the clear synchronously inside its lock before any writer
						// exists, and a Write from here would start opening the log again.
						if (storedays > 0) this.Write(ex.ToString());
					}
				}
				// Directories
				string[] dirs = DirectoryGetDirectories(path);
				for (int i = 0; i < dirs.Length; i++)
				{
					try
					{
						ClearRecursive(dirs[i], storedays);
					}
					catch (Exception ex)
					{
						if (storedays > 0) this.Write(ex.ToString());
					}
				}
				if (DirectoryGetFiles(path).Length + DirectoryGetDirectories(path).Length <= 0)
				{
					try
					{
						DirectoryDelete(path, true);
					}
					catch (Exception ex)
					{
						if (storedays > 0) this.Write(ex.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				if (storedays > 0) this.Write(ex.ToString());
			}
		}

		static LogObject()
		{
			// The queue runs at below-normal priority and hands each message to WriteQueueFunc.
			// SetDirs later replaces its log info with the instance's subfolder.
			ActivationLib.Objects.MethodInvokerObject mi = new ActivationLib.Objects.MethodInvokerObject(WriteQueueFunc);
			WriteQueue = new ActivationLib.Service.ThreadedSeparatedQueue(mi);
			WriteQueue.ThreadModel = ActivationLib.Service.ThreadedSeparatedQueue.EThreadModel.HoldTmp;
			WriteQueue.SetLogInfo("LogObject", "Write", false);
			WriteQueue.tPriority = ThreadPriority.BelowNormal;
		}

		internal static void RegisterWriteMessage(object message)
		{
			WriteQueue.RegisterMessage(message);
		}

		/// <summary>
		/// A message must be an object[] whose first element is a CommonHandler and whose second is
		/// that handler's object[] arguments.
		/// </summary>
		private static void WriteQueueFunc(object param)
		{
			object[] prms = param as object[];
			ActivationLib.Objects.CommonHandler mi = (ActivationLib.Objects.CommonHandler)prms[0];
			object[] args = (object[])(prms[1]);
			mi.Invoke(args);
		}

		#region FILE AND DIR OPERATIONS ON LOG-FILES
		private static bool FileExists(string path)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_FileExists(path);
		}
		private static DateTime FileGetLastWriteTime(string path)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_FileGetLastWriteTime(path);
		}
		private static bool FileDelete(string path)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_FileDelete(path);
		}
		private static bool FileMove(string source, string destination)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_FileMove(source, destination);
		}
		private static bool DirectoryExists(string path)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_DirectoryExists(path);
		}
		/// <summary>
		/// The recursive argument is not forwarded; true is always passed.
		/// </summary>
		private static bool DirectoryDelete(string path, bool recursive)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_DirectoryDelete(path, true);
		}
		private static string[] DirectoryGetFiles(string path, string pattern)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_DirectoryGetFiles(path, pattern);
		}
		private static string[] DirectoryGetFiles(string path)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_DirectoryGetFiles(path);
		}
		private static string[] DirectoryGetDirectories(string path, string pattern)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_DirectoryGetDirectories(path, pattern);
		}
		private static string[] DirectoryGetDirectories(string path)
		{
			return ActivationLib.Objects.FileServerManager.Log.Check_DirectoryGetDirectories(path);
		}
		#endregion

		/// <summary>
		/// Returns a new writer without storing it; the caller, Write, assigns m_LogWriter. It
		/// yields null in silent mode, when a writer is still held, or when the remote server is
		/// not ready.
		/// </summary>
		public ILogWriter OpenLog()
		{
			if (this.m_SilentMode) return null;
			lock (this.m_LockObject)
			{
				DateTime dt = DateTime.Now;
				if (this.m_LogWriter == null)
				{
					// Clear
					if (m_ClearOnOpen)
					{
						int storedays = 7;
						double days = 7;
						string strDays = ActivationLib.Classes.AppConfiguration.AppSettings["LOG_storedays"];
						if (strDays != null && strDays != "")
						{
							if (double.TryParse(strDays, System.Globalization.NumberStyles.Any, null, out days))
							{
								storedays = (int)days;
							}
						}
						// The clear runs asynchronously when storedays is positive. Otherwise it
						// runs on this thread before the new file is opened.
						if (storedays > 0)
							h_Clear.BeginInvoke(null, null); // Async
						else
							h_Clear.Invoke();

					}

					// Encoding
					Encoding enc = Encoding.Default;
					string logEncoding = ActivationLib.Classes.AppConfiguration.AppSettings["LOG_encoding"];
					if (logEncoding != null && logEncoding != "")
					{
						// Names are matched case-insensitively. Any other name goes to
						// Encoding.GetEncoding, which throws for names it does not know; Write's
						// catch swallows that exception.
						switch (logEncoding.ToLower())
						{
							case "ansi": enc = Encoding.Default; break;
							case "utf8": case "utf-8": enc = Encoding.UTF8; break;
							case "utf7": case "utf-7": enc = Encoding.UTF7; break;
							case "utf16": case "utf-16": case "unicode": enc = Encoding.Unicode; break;
							case "ascii": enc = Encoding.ASCII; break;
							default:
								enc = Encoding.GetEncoding(logEncoding);
								if (enc == null) enc = Encoding.Default;
								break;
						}
					}

					// Folder
					string root = this.m_BaseRoot;
					string sub = this.m_BaseSubDir;
					string pref = this.m_BasePrefix;
					string dir = System.IO.Path.Combine(System.IO.Path.Combine(ActivationLib.Objects.LanvariaApp.WorkDirectory, root), sub);
					if (root.IndexOf(":") >= 0) dir = System.IO.Path.Combine(root, sub);
					// The base file is named prefix + date in yyyy-MM-dd + ".log", placed in the
					// root/sub folder.
					string path = System.IO.Path.Combine(dir, String.Format("{0}{1}.log", pref, dt.ToString("yyyy-MM-dd")));
					m_CurrentLogFile = path;
					// The local branch is used when no remote log server is configured or when
					// DontUseRemote is set.
					if (!ActivationLib.Objects.FileServerManager.Log.IsConfigured || m_DontUseRemote)
					{
						// A negative size, such as for a missing file, is stored as 0 and does not
						// trigger rollover.
						long fss = ActivationLib.Objects.FileOperator.GetFileSize(path); this.m_CurrentSize = fss >= 0 ? fss : 0;
						if ( ! System.IO.Directory.Exists(dir) )
						{
							 System.IO.Directory.CreateDirectory(dir);
						}
						int nn = 0;
						// Each pass tries the next part number: _p01, _p02, and so on. The first
						// existing part below the limit is reused. If no part with that number
						// exists, a new one is named with the current HH-mm, e.g.
						// "_p01(14-30).log". If every existing part with that number is full, fss
						// stays at or above the limit and the loop tries the next number.
						while ( ( m_MaxSizePart > 0 ) && ( fss >= m_MaxSizePart ) )
						{
							nn++;
							string[] parts = System.IO.Directory.GetFiles(dir, String.Format("{0}{1}_p{2}*.log", pref, dt.ToString("yyyy-MM-dd"), nn.ToString("00")));
							if (parts.Length > 0)
							{
								for (int j=0; j<parts.Length; j++)
								{
									path = parts[j];
									fss = ActivationLib.Objects.FileOperator.GetFileSize(path); this.m_CurrentSize = fss >= 0 ? fss : 0;
									if (fss < m_MaxSizePart)
									{
										break;
									}
								}
							}
							else
							{
								path = System.IO.Path.Combine(dir, String.Format("{0}{1}_p{2}({3}).log", pref, dt.ToString("yyyy-MM-dd"), nn.ToString("00"), dt.ToString("HH-mm")));
								fss = 0; this.m_CurrentSize = fss;
								break;
							}
						}
						// Opens in append mode, so reusing a part continues its content.
						System.IO.StreamWriter sw = new System.IO.StreamWriter(path, true, enc);
						return new LogWriterLocal(sw);
					}
					else // REMOTE
					{
						// Remote rollover mirrors the local branch, with sizes and listings taken
						// from the file server.
						if ( ! ActivationLib.Objects.FileServerManager.Log.IsReady )
						{
							return null;
						}
						long fss = ActivationLib.Objects.FileServerManager.Log.FileGetSize(path); this.m_CurrentSize = fss >= 0 ? fss : 0;
						int nn = 0;
						while ((m_MaxSizePart > 0) && (fss >= m_MaxSizePart))
						{
							nn++;
							string[] parts = ActivationLib.Objects.FileServerManager.Log.DirectoryGetFiles(dir, String.Format("{0}{1}_p{2}*.log", pref, dt.ToString("yyyy-MM-dd"), nn.ToString("00")));
							if (parts.Length > 0)
							{
								for (int j = 0; j < parts.Length; j++)
								{
									path = parts[j];
									fss = ActivationLib.Objects.FileServerManager.Log.FileGetSize(path); this.m_CurrentSize = fss >= 0 ? fss : 0;
									if (fss < m_MaxSizePart)
									{
										break;
									}
								}
							}
							else
							{
								path = System.IO.Path.Combine(dir, String.Format("{0}{1}_p{2}({3}).log", pref, dt.ToString("yyyy-MM-dd"), nn.ToString("00"), dt.ToString("HH-mm")));
								fss = 0; this.m_CurrentSize = fss;
								break;
							}
						}
						return new LogWriterRemote(path, enc);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Writes a closing banner, then flushes, closes and disposes the writer. It clears
		/// CurrentLogFile so the next Write reopens.
		/// </summary>
		public void CloseLog()
		{
			lock (this.m_LockObject)
			{
				if (m_LogWriter != null)
				{
					m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
					m_LogWriter.WriteLine("-------------- Log closed ------------------------------------------------------------------");
					m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
					m_LogWriter.Flush();
					m_LogWriter.Close();
					if (m_LogWriter is System.IDisposable) (m_LogWriter as System.IDisposable).Dispose();
					m_LogWriter = null;
					m_CurrentLogFile = "";
				}
			}
		}

		public static int GetCurrentThreadId()
		{
			return AppDomain.GetCurrentThreadId();
		}

		public void Write(string Sender, string Message)
		{
			Write(Sender, Message, GetCurrentThreadId(), DateTime.Now);
		}
		public void Write(string Sender, string Message, int ThreadId, DateTime dt)
		{
			if (this.m_SilentMode) return;
			try
			{
				// The thread id is right-aligned to 7 characters, so 42 becomes "     42".
				string thr = ThreadId.ToString(); if (thr.Length < 7) thr = new string(' ', 7 - thr.Length) + thr;
				// dt only sets the printed time. The file's date is decided from DateTime.Now in
				// Write(formatted, args).
				string now = dt.ToString("HH:mm:ss:fff");
				if (m_WriteThreads)
				{
					this.Write("{0} {1}   {2} - {3}", new object[] { now, thr, Sender, Message });
				}
				else
				{
					this.Write("{0}   {1} - {2}", new object[] { now, Sender, Message });
				}
			}
			catch { ; }
		}

		public void Write(string Message)
		{
			Write(Message, GetCurrentThreadId(), DateTime.Now);
		}
		public void Write(string Message, int ThreadId, DateTime dt)
		{
			if (this.m_SilentMode) return;
			try
			{
				string thr = ThreadId.ToString(); if (thr.Length < 7) thr = new string(' ', 7 - thr.Length) + thr;
				string now = dt.ToString("HH:mm:ss:fff");
				if (m_WriteThreads)
				{
					this.Write("{0} {1}   {2}", new object[] { now, thr, Message });
				}
				else
				{
					this.Write("{0}   {1}", new object[] { now, Message });
				}
			}
			catch { ; }
		}

		public void Write(string formatted, object[] args)
		{
			if (this.m_SilentMode) return;
			try
			{
				DateTime dt = DateTime.Now;
				// Double-checked: this unlocked test avoids taking the lock on every line, and the
				// same test is repeated under the lock so only one thread reopens. The size test
				// here is strictly greater than, while OpenLog rolls over at greater than or
				// equal.
				bool newFile = !this.m_LogDateTime.Date.Equals(dt.Date) || m_LogWriter == null ||
				          (m_MaxSizePart > 0 && m_CurrentSize > m_MaxSizePart);
				if (newFile)
				{
					lock (this.m_LockObject)
					{
						if (!this.m_LogDateTime.Date.Equals(dt.Date) || m_LogWriter == null || (m_MaxSizePart > 0 && m_CurrentSize > m_MaxSizePart))
						{
							CloseLog();
							this.m_LogWriter = OpenLog();
							if (m_LogWriter == null)
							{
								// With no writer, for example in silent mode or with the remote
								// not ready, the line is discarded. The next Write tries to open
								// again.
								return;
							}
							m_LogDateTime = dt;
							this.m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
							this.m_LogWriter.WriteLine("-------------- Log started -----------------------------------------------------------------");
							this.m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
							this.m_LogWriter.Flush();
							// A fixed estimate of the banner's size, added to the size OpenLog
							// seeded.
							this.m_CurrentSize += 276;
						}
					}
				}
				if ( m_LogWriter != null )
				{
					// Locking the writer itself serializes line writes without holding
					// m_LockObject.
					lock ( m_LogWriter )
					{
                        if (m_LogWriter.Length > m_MaxSizeArch)
                        {
							return;
                        }
						string line = String.Format(formatted, args);
						this.m_LogWriter.WriteLine(line);
						this.m_LogWriter.Flush();
						// Two is added for the line break, so a 98-character line counts as 100.
						this.m_CurrentSize += line.Length+2;
					}
				}
			}
			catch { ; }
		}
	}
}
