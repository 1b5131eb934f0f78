/*
 * Starts an external program from a CStartProcessInfo and, if asked, watches it on a separate
 * thread until it ends. ExecProcess resolves the path, picks window and shell options from Mode
 * and ConsoleIO, and sends any console input. When WaitExec is set, it fills the shared
 * CProcessWaitInfo and passes it to WaitProcess through ResourceCounter.StartThread. WaitProcess
 * checks StopFlag about once a second, gathers redirected output, and finally calls OutputInvoker
 * and FinishedInvoker.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using lanvaria.Service;
using lanvaria.LogServer;

namespace lanvaria.Objects
{
    public class ConsoleProcess
    {
        /// <summary>
        /// Runs on its own thread. StopFlag is read on every one-second poll, so setting it
        /// elsewhere ends the wait early.
        /// </summary>
        public static void WaitProcess(CProcessWaitInfo info)
        {
            StringBuilder all = new StringBuilder();
            try
            {
                if (info.ConsoleOutput)
                {
                    byte[] buffer = new byte[16384];
                    IAsyncResult async;
                    int rez;

                    while (!info.WaitProcess.HasExited)
                    {
                        // Each read asks for up to 16384 bytes. The one-second WaitOne loop lets
                        // StopFlag be noticed even when the child writes nothing.
                        async = info.WaitProcess.StandardOutput.BaseStream.BeginRead(buffer, 0, 16384, null, null);
                        while (!async.AsyncWaitHandle.WaitOne(1000, false))
                        {

                            if (info.StopFlag)
                                break;
                        }
                        // On stop, stdout is closed and the pending read is never ended. Collected
                        // text is still delivered later, but only if the process has exited by
                        // then.
                        if (info.StopFlag)
                        {
                            //process not finished, but we don't want wait it, close all streams
                            info.WaitProcess.StartInfo.RedirectStandardOutput = false;
                            info.WaitProcess.StandardOutput.Close();
                            break;
                        }
                        rez = info.WaitProcess.StandardOutput.BaseStream.EndRead(async);
                        // Each chunk is decoded on its own with the system default encoding, using
                        // only the rez bytes actually read.
                        all.Append(Encoding.Default.GetString(buffer, 0, rez));
                    }

                    // Once the process has exited, ReadToEnd picks up output written after the
                    // last chunk read in the loop.
                    if (!info.StopFlag)
                    {
                        string rest = info.WaitProcess.StandardOutput.ReadToEnd();
                        all.Append(rest);
                    }
                }
                else
                {
                    // Without redirected output there is nothing to read, so the loop only polls
                    // WaitForExit in one-second steps.
                    while (!info.WaitProcess.WaitForExit(1000))
                    {
                        if (info.StopFlag)
                            break;
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                try
                {
                    // OutputInvoker receives the text only when the process has ended.
                    // FinishedInvoker is called whether or not it ended, with FinishedParams as
                    // its arguments.
                    if (info.WaitProcess.HasExited)
                    {
                        if (info.ConsoleOutput)
                        {
                            int exitCode = info.WaitProcess.ExitCode;
                            string res = all.ToString();
                            if (info.OutputInvoker != null)
                                info.OutputInvoker(res);
                        }
                    }
                    if (info.FinishedInvoker != null)
                        info.FinishedInvoker.DynamicInvoke(info.FinishedParams);
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Returns true only when Process.Start reports that a process was started. Any exception
        /// is logged and gives false.
        /// </summary>
        public static bool ExecProcess(CStartProcessInfo info, CProcessWaitInfo waitinfo)
        {
            bool res = false;

            string file = info.FilePath;
            // A relative path is tried under WorkDirectory first. If no file exists there, it
            // falls back to StartupDirectory without checking again.
            if (info.IsRelativePath)
            {
                //Пробуем WorkDirectory
                file = Path.Combine(LanvariaApp.WorkDirectory, info.FilePath);
                if (!File.Exists(file))
                {
                    //Пробуем StartupDirectory
                    file = Path.Combine(LanvariaApp.StartupDirectory, info.FilePath);
                }
            }
            // Tests the unresolved info.FilePath, so an empty path returns false even after
            // combining.
            if (info.FilePath.Length == 0)
                return false;
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = file;
                process.StartInfo.Arguments = info.Arguments;
                // An empty Verb becomes "Open".
                process.StartInfo.Verb = (info.Verb == "" ? "Open" : info.Verb);

                bool useShell = false;
                switch (info.Mode)
                {
                    case CStartProcessInfo.EMode.ShellExecute:
                        {
                            process.StartInfo.UseShellExecute = true;
                            useShell = true;
                        } break;
                    case CStartProcessInfo.EMode.HideWindow:
                        {
                            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            process.StartInfo.CreateNoWindow = true;
                            process.StartInfo.UseShellExecute = false;
                        } break;
                    case CStartProcessInfo.EMode.NormalWindow:
                        {
                            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                            process.StartInfo.CreateNoWindow = false;
                            process.StartInfo.UseShellExecute = false;
                        } break;
                }

                // Both flags are cleared first so values from an earlier run of the same waitinfo
                // do not carry over.
                waitinfo.ConsoleInput = false;
                waitinfo.ConsoleOutput = false;

                // Redirection needs UseShellExecute false, so in ShellExecute mode ConsoleIO is
                // ignored and both flags stay false.
                if (!useShell)
                {
                    switch (info.ConsoleIO)
                    {
                        case CStartProcessInfo.EConsoleIO.None: break;
                        case CStartProcessInfo.EConsoleIO.Input:
                            {
                                waitinfo.ConsoleInput = true;
                            } break;
                        case CStartProcessInfo.EConsoleIO.Output:
                            {
                                waitinfo.ConsoleOutput = true;
                            } break;
                        case CStartProcessInfo.EConsoleIO.InputOutput:
                            {
                                waitinfo.ConsoleInput = true;
                                waitinfo.ConsoleOutput = true;
                            } break;
                    }
                }

                if (waitinfo.ConsoleInput)
                    process.StartInfo.RedirectStandardInput = true;
                if (waitinfo.ConsoleOutput)
                    process.StartInfo.RedirectStandardOutput = true;

                try
                {
                    res = process.Start();
                }
                catch (Exception ex)
                {
                    Log.Write(ex.Message);
                    res = false;
                }
                if (res)
                {
                    if (waitinfo.ConsoleInput)
                    {
                        if (info.ConsoleInput != null && info.ConsoleInput != "")
                            process.StandardInput.Write(info.ConsoleInput);
                        // Closing stdin after writing tells the child that no more input follows,
                        // even when nothing was written.
                        process.StandardInput.Close();
                    }
                    if (info.WaitExec)
                    {
                        // These fields must be set before the thread starts, because WaitProcess
                        // reads them right away.
                        waitinfo.WaitProcess = process;
                        waitinfo.StopFlag = false;
                        waitinfo.StartInfo = info;
                        ResourceCounter.StartThread(new ProcessWaitEventHandler(ConsoleProcess.WaitProcess), new Object[] { waitinfo });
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
