/*
 * Starts external programs and optionally waits for them to finish. ExecProcess resolves the path,
 * sets up ProcessStartInfo from the launch mode and console-redirection choice, and feeds any
 * input text. When WaitExec is set it passes the process to WaitProcess, either on a thread
 * started through ResourceCounter or inline. WaitProcess polls in one-second steps so another
 * thread can end the wait through StopFlag, collects redirected standard output, then reports
 * through OutputInvoker and FinishedInvoker. The CProcessWaitInfo instance is shared: ExecProcess
 * fills its flags and process, and WaitProcess writes OutputString back into it.
 */
using System;
using System.Diagnostics;

using System.Text;

using System.Web;
using lanvaria.LogServer;
using lanvaria.Service;

namespace lanvaria.Objects
{
	public class ConsoleProcess
	{
		public static void WaitProcess(CProcessWaitInfo info)
		{
			StringBuilder sb = new StringBuilder();
			try
			{
				if (info.ConsoleOutput)
				{
					byte[] buffer = new byte[16384];

					while (!info.WaitProcess.HasExited)
					{
						// Reads raw 16 KB chunks asynchronously and waits in one-second slices, so
						// a StopFlag set meanwhile is seen within about a second even when the
						// child writes nothing.
						IAsyncResult ar = info.WaitProcess.StandardOutput.BaseStream.BeginRead(buffer, 0, 16384, null, null);
						while (!ar.AsyncWaitHandle.WaitOne(1000, false))
						{
							if (info.StopFlag)
							{
								break;
							}
						}
						if (info.StopFlag)
						{
							info.WaitProcess.StartInfo.RedirectStandardOutput = false;
							info.WaitProcess.StandardOutput.Close();
							break;
						}
						int read = info.WaitProcess.StandardOutput.BaseStream.EndRead(ar);
						// Each chunk is decoded on its own with Encoding.Default.
						sb.Append(Encoding.Default.GetString(buffer, 0, read));
					}

					if (!info.StopFlag)
					{
						// After exit, ReadToEnd collects whatever output is still buffered.
						string tmp = info.WaitProcess.StandardOutput.ReadToEnd();
						sb.Append(tmp);
					}
				}
				else
				{
					while (!info.WaitProcess.WaitForExit(1000))
					{
						if (info.StopFlag)
						{
							break;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// Exceptions from the wait are swallowed above so this reporting still runs; the
				// output callback fires only if the process exited and output was redirected,
				// while FinishedInvoker runs in every case.
				try
				{
					if (info.WaitProcess.HasExited)
					{
						if (info.ConsoleOutput)
						{
							int res = info.WaitProcess.ExitCode;
							string txt = sb.ToString();

							info.OutputString = txt;
							if (info.OutputInvoker != null)
							{
								info.OutputInvoker(info, res, txt);
							}
						}
					}
					if (info.FinishedInvoker != null)
					{
						info.FinishedInvoker.DynamicInvoke(info.FinishedParams);
					}
				}
				catch (Exception ex)
				{
					Log.Write(ex.ToString());
				}
			}
		}
		
		public static bool ExecProcess(CStartProcessInfo info, CProcessWaitInfo waitinfo)
		{
			bool res = false;

			string fname = info.FilePath;
			// A relative path is tried under WorkDirectory first and then under StartupDirectory,
			// the latter used even if it does not exist either.
			if (info.IsRelativePath)
			{
				fname = System.IO.Path.Combine(LanvariaApp.WorkDirectory, info.FilePath);
				if (!System.IO.File.Exists(fname))
				{
					fname = System.IO.Path.Combine(LanvariaApp.StartupDirectory, info.FilePath);
				}
			}
			if (info.FilePath.Length == 0)
			{
				return false;
			}
			try
			{
				Process p = new Process();

				p.StartInfo.FileName = fname;
				p.StartInfo.Arguments = info.Arguments;
				p.StartInfo.Verb = info.Verb == "" ? "Open" : info.Verb;

				bool UseShell = false;
				
				switch (info.Mode)
				{
					case CStartProcessInfo.EMode.ShellExecute:
						p.StartInfo.UseShellExecute = true;
						UseShell = true;
						break;

					case CStartProcessInfo.EMode.HideWindow:
						p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						p.StartInfo.CreateNoWindow = true;
						p.StartInfo.UseShellExecute = false;
						break;

					case CStartProcessInfo.EMode.NormalWindow:
						p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
						p.StartInfo.CreateNoWindow = false;
						p.StartInfo.UseShellExecute = false;
						break;
				}

				waitinfo.ConsoleInput = false;
				waitinfo.ConsoleOutput = false;
				// Shell execution cannot redirect console streams, so in ShellExecute mode both
				// flags stay false.
				if (!UseShell)
				{
					switch (info.ConsoleIO)
					{
						case CStartProcessInfo.EConsoleIO.Input:
							waitinfo.ConsoleInput = true;
							break;

						case CStartProcessInfo.EConsoleIO.Output:
							waitinfo.ConsoleOutput = true;
							break;

						case CStartProcessInfo.EConsoleIO.InputOutput:
							waitinfo.ConsoleInput = true;
							waitinfo.ConsoleOutput = true;
							break;
					}
				}
				if (waitinfo.ConsoleInput)
				{
					p.StartInfo.RedirectStandardInput = true;
				}
				if (waitinfo.ConsoleOutput)
				{
					p.StartInfo.RedirectStandardOutput = true;
				}
				try
				{
					res = p.Start();
					// An exception from Start or from setting the priority is logged and reported
					// as false.
					p.PriorityClass = info.ProcessPriority;
				}
				catch (Exception ex)
				{
					Log.Write(ex.Message);
					res = false;
				}

				if (res)
				{
					if (waitinfo.ConsoleInput && info.ConsoleInput != null && info.ConsoleInput != "")
					{
						p.StandardInput.Write(info.ConsoleInput);
					}
					// Standard input is closed once written, so the child reads end of input; this
					// happens even when no text was supplied.
					if (waitinfo.ConsoleInput)
					{
						p.StandardInput.Close();
					}
					if (info.WaitExec)
					{
						waitinfo.WaitProcess = p;
						waitinfo.StopFlag = false;
						waitinfo.StartInfo = info;

						if (info.Asynchronously)
						{
                            // In asynchronous mode this returns right after the thread starts, so
                            // true means started, not finished.
                            ResourceCounter.StartThread(new ProcessWaitEventHandler(WaitProcess), new object[] { waitinfo });
						}
						else
						{
							WaitProcess(waitinfo);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex.ToString());
				res = false;
			}
				
			return res;
		}
	}
}
