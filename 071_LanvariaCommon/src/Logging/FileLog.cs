using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;

using Lanvaria.Common.Utils;

namespace Lanvaria.Common.Logging
{
	/// <summary>
	/// Write logs to file
	/// </summary>
	public class FileLog : Log
	{
		/// <summary>
		/// Initialize FileLog instance
		/// </summary>
		/// <param name="dir">Directory where to store log files</param>
		/// <param name="prefix">File name prefix.
		/// Full file name will look like "prefix_yyyy-MM-dd.log"</param>
		public void Create(string dir, string prefix)
		{
			lock (m_Lock)
			{
				// A second Create while the writer thread runs is ignored, including its directory
				// and prefix.
				if (m_WriterThread == null)
				{
					m_Closed = false;
					m_Directory = dir;
					m_Prefix = prefix;

					m_WriterThread = new Thread(ThreadProc);
					m_WriterThread.IsBackground = true;
					m_WriterThread.Start();
				}
			}
		}

		public override void Close()
		{
			lock (m_Lock)
			{
				if (m_WriterThread != null)
				{
					m_Closed = true;
					// Join waits until the thread has drained the queue and closed the file, so
					// messages queued before Close are still written.
					m_WriterThread.Join();
					m_WriterThread = null;
					m_Directory = "";
					m_Prefix = "";
				}
			}
		}

		/// <summary>
		/// Delete old log files
		/// </summary>
		/// <param name="logDir">Directory where log files are placed</param>
		/// <param name="ageInDays">Days count to consider file as old</param>
		public static void DeleteOldLogs(string logDir, int ageInDays)
		{
			DateTime dtNow = DateTime.Now;
			DeleteOldLogs(ref dtNow, logDir, ageInDays, false);
		}

		private void CheckFile()
		{
			if (m_Writer == null)
			{
				CreateLog();
			}

			DateTime dt = m_CreateDate.Date;

			// When the date changes, the current file is closed and a new file with the new date
			// in its name is opened.
			if (dt.CompareTo(DateTime.Now.Date) != 0)
			{
				CloseLog();
				CreateLog();
			}
		}

		private void CreateLog()
		{
			// With no directory or prefix no file is opened, and WriteToFile then silently
			// discards text.
			if ((m_Directory == "") || (m_Prefix == ""))
			{
				return;
			}

			// Create directory if not exists
			FileSystem.Directory_Create(m_Directory);

			string filename = m_Prefix + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";

			filename = Path.Combine(m_Directory, filename);

			// The file is opened in append mode, so restarting on the same day continues the same
			// file.
			m_Writer = new StreamWriter(filename, true, Encoding.Default);

			m_CreateDate = DateTime.Now;

			WriteToFile("------------------------------------------------------------------------------------------------------------------------\r\n");
			WriteToFile("                                         Log started at " + m_CreateDate.ToString("yyyy-MM-dd") + " " + m_CreateDate.ToString("HH:mm:ss.fff") + "\r\n");
			WriteToFile("------------------------------------------------------------------------------------------------------------------------\r\n");
		}

		private void CloseLog()
		{
			if (m_Writer != null )
			{
				DateTime dt = DateTime.Now;
				WriteToFile("------------------------------------------------------------------------------------------------------------------------\r\n");
				WriteToFile("                                         Log closed at " + dt.ToString("yyyy-MM-dd") + " " + dt.ToString("HH:mm:ss.fff") + "\r\n");
				WriteToFile("------------------------------------------------------------------------------------------------------------------------\r\n");

				m_Writer.Close();
				m_Writer = null;
			}
		}


		protected override void WriteOut(string text)
		{
			// After Close, messages are dropped rather than queued, so nothing is left waiting
			// with no thread to drain it.
			if (m_Closed)
			{
				return;
			}
			// Just enqueue string to separate thread for writing
			m_Queue.Enqueue(text);
		}

		private void ThreadProc()
		{
			string text;

			for (; ; )
			{
				// Check if we have some data to write (queue empty - no data)
				if (m_Queue.TryDequeue(out text))
				{
					// However if we are writing data - file stays opened
					try
					{
						// Check file and recreate if necessary (date has been changed, file closed, etc.)
						CheckFile();
						
						// Write out data - even if file is not opened
						WriteToFile(text);
					}
					catch
					{
					}
					continue;
				}
				
				// We have nothing to write - check for disconnect command
				if (m_Closed)
				{
					// queue is empty - close file & quit thread
					CloseLog();
					return;
				}
				
				// Wait for a little time
				Thread.Sleep(50);
			}
		}

		private void WriteToFile(string text)
		{
			if (text == null)
			{
				return;
			}

			if (m_Writer != null)
			{
				m_Writer.Write(text);
				// Flushing after every message keeps the file current if the process dies, at the
				// cost of one flush per message.
				m_Writer.Flush();
			}
		}

		private static void DeleteOldLogs(ref DateTime dtNow, string logDir, int ageInDays, bool removeDir)
		{
			// Recurse first
			string[] children = FileSystem.Directory_GetDirectories(logDir);

			// Subdirectories are cleaned first so that a subdirectory emptied by deletion can be
			// removed in the same pass.
			foreach (string child in children)
			{
				DeleteOldLogs(ref dtNow, child, ageInDays, true);
			}

			// Remove log files
			string[] logFiles = FileSystem.Directory_GetFiles(logDir, "*.log");

			foreach (string logFile in logFiles)
			{
				DateTime dtCreation = DateTime.MinValue;
				// Remove old logs
				if (FileSystem.File_GetCreationDate(logFile, ref dtCreation))
				{
					TimeSpan diff = dtNow - dtCreation;
					// For example, with ageInDays 3, a file created 72 hours or more before dtNow
					// is deleted; age is measured from creation time, not last write.
					if (diff.TotalDays >= ageInDays)
					{
						FileSystem.File_Delete(logFile);
					}
				}
			}

			// The top-level directory is never removed, only subdirectories under it.
			if (removeDir)
			{
				// remove empty directory (we are not interested in directories w/any files inside)
				if (FileSystem.Directory_Empty(logDir))
				{
					FileSystem.Directory_Delete(logDir);
				}
			}
		}


		private string m_Directory = "";
		private string m_Prefix = "";

		private object m_Lock = new object();

		private DateTime m_CreateDate = DateTime.MinValue;

		private ConcurrentQueue<string> m_Queue = new ConcurrentQueue<string>();

		private StreamWriter m_Writer = null;

		private Thread m_WriterThread = null;
		private volatile bool m_Closed = false;
	}
}
