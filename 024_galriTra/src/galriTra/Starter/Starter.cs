/*
 * Launches the client application for one terminal address. A global named mutex allows one
 * starter per address. Pending updates are moved from a LiveUpdate folder into the startup
 * directory, then lanvaria.Client.dll is loaded by reflection and the static Perform method of
 * galriTra.LoginForm is called in a loop. The terminal address comes from app settings and is
 * stored under the shared HKCU __root key, keyed by startup directory, so Registry_Set and
 * MoveFiles can read it back. Perform's integer result decides whether the client runs again, the
 * program exits, or control passes to a copier process. Saved login and pass values are cleared at
 * start-up and on a clean exit, unless a one-shot dontdelete flag set before a restart keeps them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using lanvaria.Objects;
using Microsoft.Win32;
using System.Configuration;

namespace galriTra.Starter
{
    /// <summary>
    /// Класс основной запускаюющей программы
    /// </summary>
    public class Starter
    {
        public Starter()
        {
        }
        /// <summary>
        /// Функция обработки глобального исключения
        /// </summary>
        /// <param name="sender">объект</param>
        /// <param name="args">аргументы события</param>
        private static void UnhandledExceptionFunc(object sender, UnhandledExceptionEventArgs args)
        {
            // Collects text for the log: the full ToString of an Exception, or of any other thrown
            // object. It stays empty when args or the thrown object is null.
            string exceptionAdditionalInfo = "";
            System.Exception ex = null;
            if (args != null)
            {
                if (args.ExceptionObject is System.Exception)
                {
                    ex = (System.Exception)args.ExceptionObject;
                    exceptionAdditionalInfo = ex.ToString();
                }
                else if (args.ExceptionObject != null)
                {
                    exceptionAdditionalInfo = args.ExceptionObject.ToString();
                }
            }
            LogStarter.Write("UnhandledException in domain : " + exceptionAdditionalInfo);
            //
            if (ex != null)
            {
                // Thread aborts and domain unloads are logged but show no message box.
                if (ex is System.Threading.ThreadAbortException || ex is AppDomainUnloadedException)
                {
                    return;
                }
                // Exceptions whose text contains these words after the first character are only
                // logged. The Finalize filter applies only to real Exception objects; other thrown
                // objects are filtered only on Unadvise and UIDeactivate.
                if (exceptionAdditionalInfo.IndexOf("Unadvise") > 0 || exceptionAdditionalInfo.IndexOf("UIDeactivate") > 0 || exceptionAdditionalInfo.IndexOf("Finalize") > 0)
                {
                    return;
                }
            }
            else
            {
                if (exceptionAdditionalInfo.IndexOf("Unadvise") > 0 || exceptionAdditionalInfo.IndexOf("UIDeactivate") > 0)
                {
                    return;
                }
            }
            // The ErrorLoadText app setting can replace the message box text; a missing or empty
            // setting falls back to the built-in Russian text.
            string exceptionRes = (string)ConfigurationSettings.AppSettings["ErrorLoadText"];
            if (exceptionRes == null || exceptionRes == "")
                exceptionRes = "Запуск клиента завершился неудачей.\nИнформация о причинах находится в лог-журнале.\nОбратитесь к администратору системы.";
            MessageBox.Show(exceptionRes, "ClientStarter");
        }
        /// <summary>
        /// Writes a value under HKCU Software\lanvaria\&lt;terminal address&gt;, the same
        /// per-terminal key that Main uses for login, pass and dontdelete. The address is read from
        /// the root key, where Main stored it for this startup directory; if Main has not stored
        /// it, the __Main default is used. Errors are logged and not rethrown, and the key is
        /// closed on both paths.
        /// </summary>
        public static void Registry_Set(string key, Object val)
        {
            RegistryKey rk = null;
            string terminalAddress = (string)Starter.Registry_GetRoot("TerminalAddress_" + LanvariaApp.StartupDirectory, "__Main");
            try
            {
                rk = Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\" + terminalAddress);
                if (rk != null)
                {
                    rk.SetValue(key, val);
                    rk.Close();
                }
            }
            catch (Exception ex)
            {
                LogStarter.Write(ex.ToString());
                if (rk != null)
                    rk.Close();
            }
        }

        /// <summary>
        /// Writes into the shared HKCU Software\lanvaria\__root key. Failures are only logged.
        /// </summary>
        public static void Registry_SetRoot(string key, Object val)
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\__root");
                if (rk != null)
                {
                    rk.SetValue(key, val);
                    rk.Close();
                }
            }
            catch (Exception ex)
            {
                LogStarter.Write(ex.ToString());
                if (rk != null)
                    rk.Close();
            }
        }

        /// <summary>
        /// Reads a value from the __root key and returns defaultval when the value is absent or the
        /// registry call throws. CreateSubKey is used even for reading, so the key is created if it
        /// is missing.
        /// </summary>
        public static object Registry_GetRoot(string key, Object defaultval)
        {
            RegistryKey rk = null;
            object result = defaultval;
            try
            {
                rk = Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\__root");
                if (rk != null)
                {
                    result = rk.GetValue(key, defaultval);
                    rk.Close();
                }
            }
            catch (Exception ex)
            {
                LogStarter.Write(ex.ToString());
                if (rk != null)
                    rk.Close();
            }
            return result;
        }

        /// <summary>
        /// Точка входа
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The handler is attached first, so failures during start-up are logged and shown.
            AppDomain domain = AppDomain.CurrentDomain;
            domain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionFunc);

            // A missing or empty TerminalAddress setting becomes __Main. The address is saved
            // under a value name that includes the startup directory, so separate installs on one
            // machine can keep different addresses.
            string terminalAddress = ConfigurationSettings.AppSettings["TerminalAddress"];
            if (terminalAddress == null || terminalAddress == String.Empty)
            {
                terminalAddress = "__Main";
            }
            Registry_SetRoot("TerminalAddress_" + LanvariaApp.StartupDirectory, terminalAddress);

            Mutex processCount;
            bool first;
            while (true)
            {
                // The Global\ prefix makes the mutex visible across Windows sessions, so one
                // starter per terminal address runs machine-wide. A new Mutex object is created on
                // each pass, so ownership is requested again after stale processes are killed.
                processCount = new Mutex(true, "Global\\galriTra_" + terminalAddress);
                first = true;
                try
                {
                    // A zero-timeout WaitOne returns false when another process holds the mutex.
                    // If the wait throws, the exception is ignored and first stays true, so the
                    // start goes ahead.
                    first = processCount.WaitOne(0, true);
                }
                catch
                {
                }
                // Writing the header also checks that the log directory is writable. If any write
                // throws, a message is shown with WorkDirectory filling the {0} placeholder, and
                // Main returns before the per-terminal registry cleanup or the client load.
                try
                {
                    LogStarter.Write("---------------------------------------------------------------- ");
                    LogStarter.Write("Loading Client application FW11");
                    LogStarter.Write("Performing via CLR version " + Environment.Version.ToString());
                    LogStarter.Write("Location: " + LanvariaApp.AssemblyDirectory);
                }
                catch
                {
                    string writeLogPermissionText = (string)ConfigurationSettings.AppSettings["WriteLogPermissionText"];
                    if (writeLogPermissionText == null || writeLogPermissionText == "")
                    {
                        writeLogPermissionText = "";
                        writeLogPermissionText += "Отсутствует доступ к собственному каталогу лог-журналов\n«{0}»";
                        writeLogPermissionText += "\n\nРабота с текущими правами невозможна.";
                        writeLogPermissionText += "\nОбратитесь к администратору для выставления прав доступа, разрешающих запись.";
                    }
                    writeLogPermissionText = string.Format(writeLogPermissionText, LanvariaApp.WorkDirectory);
                    MessageBox.Show(writeLogPermissionText);
                    return;
                }
                if (first)
                    break;
                // Another instance holds the mutex. Other live processes named
                // lanvaria.ClientStarter that have no main window are killed, and the loop tries
                // the mutex again. If none are killed, or the scan throws, the loop ends with
                // first false and the already-running message is shown. Example: one hidden stale
                // process is killed, badProcess becomes true, and the next pass requests the mutex
                // again.
                try
                {
                    bool badProcess = false;
                    Process[] processes = Process.GetProcessesByName("lanvaria.ClientStarter");
                    foreach (Process pr in processes)
                    {
                        if (!pr.HasExited && pr.Id != Process.GetCurrentProcess().Id)
                        {
                            IntPtr mainWindowHandle = pr.MainWindowHandle;
                            bool responding = pr.Responding;
                            if (mainWindowHandle == IntPtr.Zero)
                            {
                                System.TimeSpan timeSinceStart = System.DateTime.Now - pr.StartTime;
                                pr.Kill();
                                badProcess = true;
                                continue;
                            }
                        }
                    }
                    if (badProcess)
                        continue;
                }
                catch (Exception ex)
                {
                    LogStarter.Write(ex.ToString());
                }
                break;
            }

            if (first)
            {
                LogStarter.Write("Start ---------------------------------------------------------- ");
                RegistryKey rk = null;
                int deleteParams;

                // Start-up cleanup of the per-terminal key: login and pass are removed unless
                // dontdelete equals 1, and dontdelete itself is always removed, so it keeps
                // credentials for exactly one start. A stored value that is not an int makes the
                // cast throw; the error is logged and the values are left untouched.
                try
                {
                    rk = Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\" + terminalAddress);
                    if (rk != null)
                    {
                        LogStarter.Write("Registry deleting params at header");
                        deleteParams = (int)rk.GetValue("dontdelete", 0);
                        if (deleteParams != 1)
                        {
                            LogStarter.Write("Registry deleting params at header");
                            rk.DeleteValue("pass", false);
                            rk.DeleteValue("login", false);
                        }
                        else
                            LogStarter.Write("Registry skip deleting params at header");
                        rk.DeleteValue("dontdelete", false);
                        rk.Close();
                    }
                }
                catch (Exception ex)
                {
                    LogStarter.Write("Registry\n" + ex.ToString());
                    if (rk != null)
                        rk.Close();
                }

                // ret starts non-zero so the loader loop runs at least once. The loop ends only
                // when ret becomes 0 or a return leaves Main. The finally block below reads ret to
                // decide whether to clear credentials.
                int ret = 1;
                Assembly assm = null;
                try
                {
                    String mainAssemblyFilePath = Path.Combine(LanvariaApp.StartupDirectory, "lanvaria.Client.dll");
                    ret = 1;
                    while (ret != 0)
                    {
                        LogStarter.Write("Loader cycle...");
                        // Pending updates are applied before every load attempt. A false result
                        // means some files could not be replaced, or the copier was started to
                        // replace the starter, so Main exits. The loop condition guarantees ret is
                        // non-zero at that point, so the finally block keeps the saved
                        // credentials.
                        bool needSkip = MoveFiles();

                        if (!needSkip)
                        {
                            LogStarter.Write("Error occured while moving update files. Program exits.");
                            return;
                        }
                        if (File.Exists(mainAssemblyFilePath))
                        {
                            // The assembly is loaded only on the first pass; later passes reuse
                            // the same Assembly object instead of loading the file again.
                            if (assm == null)
                            {
                                LogStarter.Write("Assembly loading...");
                                assm = Assembly.LoadFrom(mainAssemblyFilePath);
                            }
                            else
                                LogStarter.Write("Assembly has already been loaded and should be applied");
                            LogStarter.Write("Getting main type...");
                            // The entry type is looked up by name without throwing. If it is
                            // absent, the failure is logged and ret keeps its value, so the
                            // restart decision below still runs.
                            Type t = assm.GetType("galriTra.LoginForm", false);
                            if (t != null)
                            {
                                try
                                {
                                    LogStarter.Write("Getting perform method...");
                                    // Perform is looked up as a public method and invoked as
                                    // static with no arguments. Its result becomes ret only when
                                    // it is a boxed int; otherwise, or if Perform throws, ret
                                    // keeps its previous value.
                                    MethodInfo mPerform = t.GetMethod("Perform");
                                    if (mPerform != null)
                                    {
                                        LogStarter.Write("Executing main method...");
                                        object inv = mPerform.Invoke(null, null);
                                        if (inv.GetType() == typeof(int))
                                            ret = (int)inv;
                                        LogStarter.Write("Main method succeed and returned");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogStarter.Write("Main method had thrown an exception,\n" + ex.ToString());
                                }
                            }
                            else
                                LogStarter.Write("Object «LoginForm» was not found in assembly «" + assm.FullName + "»");
                            LogStarter.Write("Return code = " + ret.ToString());

                            // When Usb_hw_type is "0", Main returns after a single run of Perform,
                            // whatever its code. The finally block still runs, releasing the mutex
                            // and clearing credentials only if ret is 0.
                            if (ConfigurationSettings.AppSettings["Usb_hw_type"] == "0")
                            {
                                return;
                            }

                            // Chooses between rerunning in process and handing off to the copier.
                            // Examples: ret 5 always restarts; ret 3 restarts unless
                            // RestartApplicationWithProcess is "0"; ret 0 or a negative code never
                            // restarts.
                            bool needRestartApp = false;
                            if (ret > 0)
                            {
                                string restartApp = (string)ConfigurationSettings.AppSettings["RestartApplicationWithProcess"];
                                if (ret == 5)
                                {
                                    needRestartApp = true;
                                }
                                else if (restartApp == "0")
                                {
                                    needRestartApp = false;
                                }
                                else
                                {
                                    needRestartApp = true;
                                }
                            }
                            // Without a restart the loop continues. ret 0 ends the loop and leads
                            // to the final cleanup, while any other code runs MoveFiles and
                            // Perform again in this process.
                            if (!needRestartApp)
                                continue;
                            if (ret == 5)
                                LogStarter.Write("Update of files was requested. Restarting...");
                            else
                                LogStarter.Write("Restarting...");
                            try
                            {
                                // Setting dontdelete makes the next starter keep login and pass
                                // during its start-up cleanup.
                                rk = Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\" + terminalAddress);
                                if (rk != null)
                                {
                                    rk.SetValue("dontdelete", 1);
                                    rk.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                LogStarter.Write("Registry\n" + ex.ToString());
                                if (rk != null)
                                    rk.Close();
                            }

                            // восстановление оригинального файла lanvaria.ClientCopier.exe

                            String copierPath = Path.Combine(LanvariaApp.WorkDirectory, "LiveUpdate\\" + m_CopierFileName);
                            String copierPath2 = Path.Combine(LanvariaApp.StartupDirectory, m_CopierFileName);
                            // A newer copier delivered in LiveUpdate replaces the one in the
                            // startup directory before it is launched; the ten-second pause
                            // follows only a successful move. A failed move is logged, and the
                            // existing copier, if any, is started.
                            if (File.Exists(copierPath))
                            {
                                LogStarter.Write("Moving new «lanvaria.ClientCopier»...");
                                try
                                {
                                    if (File.Exists(copierPath2))
                                        File.Delete(copierPath2);
                                    File.Move(copierPath, copierPath2);
                                    LogStarter.Write("Successfully moved Copier");
                                    Thread.Sleep(10000);
                                }
                                catch (Exception ex)
                                {
                                    LogStarter.Write("Error moving Copier\n" + ex.ToString());
                                }
                            }

                            String copierStarterPath = Path.Combine(LanvariaApp.StartupDirectory, m_CopierFileName);
                            // Main returns right after launching the copier, and the finally block
                            // releases the mutex. ret is positive on this path, so credentials are
                            // kept.
                            if (File.Exists(copierStarterPath))
                            {
                                LogStarter.Write("Starting «lanvaria.ClientCopier»...");
                                Process.Start(copierStarterPath);
                                LogStarter.Write("Success");
                            }
                            else
                                LogStarter.Write("Copier file not found");
                            return;
                        }
                        else
                        {
                            // When the client assembly is missing, a message is shown
                            // (MainAssemblyNotFoundText can replace it) and ret is set to 0, so
                            // the loop ends and credentials are cleared.
                            LogStarter.Write("Main assembly file not found");
                            string fileNotFoundError = (string)ConfigurationSettings.AppSettings["MainAssemblyNotFoundText"];
                            if (fileNotFoundError == null || fileNotFoundError == "")
                                fileNotFoundError = "Не найден файл клиентской сборки";
                            MessageBox.Show(fileNotFoundError);
                            ret = 0;
                        } // if(File.Exists(mainAssemblyFilePath))
                    }
                }
                catch (Exception ex)
                {
                    // Any other error in the loader is logged and shown in full. ret keeps its
                    // last value, which decides the cleanup below.
                    LogStarter.Write(ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    // Only a result of 0 removes login, pass and dontdelete. Other exits leave
                    // them for the next start-up check.
                    if (ret == 0)
                    {
                        try
                        {
                            rk = Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\" + terminalAddress);
                            if (rk != null)
                            {
                                LogStarter.Write("Registry deleting params at final");
                                rk.DeleteValue("pass", false);
                                rk.DeleteValue("login", false);
                                rk.DeleteValue("dontdelete", false);
                                rk.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogStarter.Write("Registry\n" + ex.ToString());
                            if (rk != null)
                                rk.Close();
                        }
                    }
                    LogStarter.Write("Fihish ---------------------------------------------------------- ");

                    LogStarter.Write("Mutex free...");

                    // Releases the mutex taken at start so another starter for this terminal
                    // address can acquire it.
                    processCount.ReleaseMutex();
                    processCount.Close();

                    LogStarter.Write("Success");
                }
            }
            else
            {
                // Shown when another instance kept the mutex and no windowless duplicate was
                // killed. AlreadyStartedText can replace the text.
                string alreadyRunning = (string)ConfigurationSettings.AppSettings["AlreadyStartedText"];
                if (alreadyRunning == null || alreadyRunning == "")
                    alreadyRunning = "Программа уже запущена";
                MessageBox.Show(alreadyRunning);
            }
        } // Main()

        /// <summary>
        /// Copier file name, used for both the copy in WorkDirectory\LiveUpdate and the one in the
        /// startup directory.
        /// </summary>
        private static string m_CopierFileName = "lanvaria.ClientCopier.exe";

        /// <summary>
        /// Moves pending updates from WorkDirectory\LiveUpdate into the startup directory under a
        /// second global mutex per terminal address, so only one starter moves files at a time.
        /// Returns false only when Main must stop: an ordinary file failed to move, or the copier
        /// was launched to replace the starter. A timed-out wait, a missing update folder, folder
        /// errors and unexpected errors all return true, so the client starts with the files
        /// present.
        /// </summary>
        private static bool MoveFiles()
        {
            LogStarter.Write("MutexMove obtain...");
            string terminalAddress = (string)Registry_GetRoot("TerminalAddress_" + LanvariaApp.StartupDirectory, "__Main");
            Mutex moveMut = new Mutex(true, "Global\\galriTraMovier_" + terminalAddress);
            bool moveOk = true;
            try
            {
                // Waits up to ten seconds. On timeout no files are moved and the method returns
                // true. If the wait throws, the exception is ignored and moveOk stays true.
                moveOk = moveMut.WaitOne(10000, true);
            }
            catch
            {

            }

            if (moveOk)
            {
                LogStarter.Write("Success");
                Thread.Sleep(2000);
                try
                {
                    String dirUpdate = Path.Combine(LanvariaApp.WorkDirectory, "LiveUpdate");
                    if (!(Directory.Exists(dirUpdate)))
                        return true;
                    LogStarter.Write("Moving updates...");
                    bool filesError = false;
                    bool starterError = false;
                    bool dirsError = false;

                    string[] files = Directory.GetFiles(dirUpdate);
                    foreach (string fl in files)
                    {
                        // Each file keeps its name in the startup directory. An existing target
                        // has its attributes reset to Normal before it is deleted, so read-only
                        // copies can be replaced.
                        string to = Path.Combine(LanvariaApp.StartupDirectory, Path.GetFileName(fl));
                        try
                        {
                            if (File.Exists(to))
                            {
                                File.SetAttributes(to, FileAttributes.Normal);
                                File.Delete(to);
                            }
                            File.Move(fl, to);
                            LogStarter.Write(String.Format("File '{0}' was moved successfully", Path.GetFileName(to)));
                        }
                        catch (Exception ex)
                        {
                            // A failure on galriTraStarter is tracked apart from other files,
                            // because that file is handed to the copier instead of stopping the
                            // start.
                            if (Path.GetFileNameWithoutExtension(to) == "galriTraStarter")
                                starterError = true;
                            else
                                filesError = true;
                            ex.ToString();
                            LogStarter.Write(String.Format("Error moving file '{0}'. {1}", Path.GetFileName(to), ex.Message));
                        }
                    }



                    string[] dirs = Directory.GetDirectories(dirUpdate);
                    foreach (string dr in dirs)
                    {
                        // A subfolder with the same name as the update folder is skipped.
                        if (Path.GetFileName(dr) == Path.GetFileName(dirUpdate))
                            continue;

                        string to = Path.Combine(LanvariaApp.StartupDirectory, Path.GetFileName(dr));
                        try
                        {
                            MoveDirectory(dr, to);
                            LogStarter.Write(String.Format("Folder '{0}' was moved successfully", Path.GetFileName(to)));
                        }
                        catch (Exception ex)
                        {
                            dirsError = true;
                            ex.ToString();
                            LogStarter.Write(String.Format("Error moving folder '{0}'. {1}", Path.GetFileName(to), ex.Message));
                        }
                    }


                    // The checks run in priority order: ordinary file errors stop the program, a
                    // starter-only error goes to the copier, and folder errors only warn. The
                    // LiveUpdate folder is deleted only after a move with no errors, so failed
                    // items stay for the next attempt.
                    if (filesError)
                    {
                        string moveFilesErrorProc = (string)ConfigurationSettings.AppSettings["MoveFilesErrorText"];
                        if (moveFilesErrorProc == null || moveFilesErrorProc == "")
                            moveFilesErrorProc = "На сервере найдены обновления.\nВ процессе перемещения некоторые файлы не обновились.\nОтчеты об ошибках находится в лог-файле.\n\nПожалуйста перезапустите приложение";
                        LogStarter.Write(moveFilesErrorProc);
                        MessageBox.Show(moveFilesErrorProc);
                        return false;
                    }
                    else if (starterError)
                    {
                        // If the copier exists, it is started and false makes Main exit. Without
                        // it the error is logged and the client still starts on the current files.
                        String copStartPath = Path.Combine(LanvariaApp.StartupDirectory, m_CopierFileName);
                        if (File.Exists(copStartPath))
                        {
                            LogStarter.Write("Starting lanvaria.ClientCopier to copy «lanvaria.ClientStarter.exe»...");
                            Process.Start(copStartPath);
                            LogStarter.Write("Success");
                            return false;
                        }
                        else
                        {
                            String errText = "ClientStarter.exe file cannot be copied automatically.\nPlease, move files from folder «" + dirUpdate + "» in program folder";
                            errText += "\nNow program attempts to run in current versions";
                            LogStarter.Write(errText);
                            return true;
                        }

                    }
                    else if (dirsError)
                    {
                        string moveFilesErrorProc = (string)ConfigurationSettings.AppSettings["MoveFoldersErrorText"];
                        if (moveFilesErrorProc == null || moveFilesErrorProc == "")
                            moveFilesErrorProc = "Некоторые папки не были перемещены из каталога с обновлениями.\nБудет произведена попытка запустить приложение при текущих версиях.";
                        LogStarter.Write(moveFilesErrorProc);
                        MessageBox.Show(moveFilesErrorProc);
                        return true;
                    }
                    else
                    {
                        Directory.Delete(dirUpdate, true);
                        LogStarter.Write("UpdateDir was deleted");
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Unexpected errors, such as a failure listing the update folder, are logged
                    // and treated as success.
                    LogStarter.Write(ex.ToString());
                    return true;
                }
                finally
                {
                    // Releases the move mutex on every return made inside the try, including the
                    // early return when no update folder exists.
                    LogStarter.Write("MutexMove Free...");

                    moveMut.ReleaseMutex();
                    moveMut.Close();

                    LogStarter.Write("Success");
                }
            }
            return true;
        }

        /// <summary>
        /// Moves dirfrom to dirto. If dirto does not exist, the whole tree is moved in one step.
        /// Otherwise the trees are merged: each file overwrites its target, subfolders recurse, and
        /// every item is attempted before an IOException reports any failure. The source is deleted
        /// only after a merge with no failures.
        /// </summary>
        private static void MoveDirectory(String dirfrom, String dirto)
        {
            if (!Directory.Exists(dirto))
            {
                Directory.Move(dirfrom, dirto);
                return;
            }
            bool error = false;
            String[] files = Directory.GetFiles(dirfrom);
            foreach (String f in files)
            {
                // Target paths replace the source prefix. Example: with dirfrom
                // C:\W\LiveUpdate\res and dirto C:\App\res, C:\W\LiveUpdate\res\a.dll becomes
                // C:\App\res\a.dll.
                String toFile = f.Replace(dirfrom, dirto);
                try
                {
                    if (File.Exists(toFile))
                    {
                        File.SetAttributes(toFile, FileAttributes.Normal);
                        File.Delete(toFile);
                    }
                    File.SetAttributes(f, FileAttributes.Normal);
                    File.Move(f, toFile);
                }
                catch (Exception)
                {
                    error = true;
                }
            }

            String[] dirs = Directory.GetDirectories(dirfrom);
            foreach (String d in dirs)
            {
                String toDir = d.Replace(dirfrom, dirto);
                try
                {
                    // A failing subfolder throws from its own call. The error is recorded here so
                    // the remaining items are still attempted.
                    MoveDirectory(d, toDir);
                    LogStarter.Write(String.Format("Folder '{0}' was moved successfully", Path.GetFileName(toDir)));
                }
                catch (Exception)
                {
                    error = true;
                }
            }
            if (error)
            {
                throw new IOException("Some problems have happened with moving directory '" + dirto + "'");
            }
            // Reached only when no item failed; the source tree is then removed.
            if (Directory.Exists(dirfrom))
                Directory.Delete(dirfrom, true);
        }
    } // class Starter
}
