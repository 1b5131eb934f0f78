/*
 * Starts the desktop client. It first picks a terminal name from the config or from the Windows
 * user, and records it under HKCU\Software\lanvaria\__root. A machine-wide named mutex then lets
 * only one starter run per terminal; leftover windowless starter processes are killed when their
 * form mutex is free. Once it owns that mutex, it clears saved login values and loops: it moves
 * pending updates from the LiveUpdate work folder into the program folder, loads
 * lanvaria.Client.dll, and calls LoginForm.Perform through reflection. Perform's integer result
 * decides whether to run again, to stop and wipe credentials, or to keep credentials and hand over
 * to a copier executable for an update restart.
 */
using lanvaria.Objects;
using galriTra;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace galriTra.Starter
{
    /// <summary>
    /// Has only static members and keeps no state of its own beyond the two copier file names. Runs
    /// of the starter talk to each other only through registry values under Software\lanvaria and
    /// through named mutexes built from the terminal name.
    /// </summary>
    public class Starter
    {

        #region Обработка непойманных исключений

        /// <summary>
        /// Handler for AppDomain.UnhandledException, registered first in Main. It always logs the
        /// error text. It then shows a dialog to the user unless the exception type or its text
        /// marks it as one of the filtered shutdown-time cases below.
        /// </summary>
        private static void UnhandledExceptionFunc(object sender, UnhandledExceptionEventArgs args)
        {
            string errorText = "";
            Exception exc = null;
            if (args != null)
            {
                if (args.ExceptionObject is Exception)
                {
                    exc = (Exception)args.ExceptionObject;
                    errorText = exc.ToString();
                }
                else if (args.ExceptionObject != null)
                {
                    // Objects that are not Exception can be thrown from other languages. For these
                    // only their text is kept, and exc stays null, so the type checks below are
                    // skipped and only the Unadvise and UIDeactivate text checks apply.
                    errorText = args.ExceptionObject.ToString();
                }
            }
            // Logging happens before any filtering, so even the cases that get no dialog are still
            // recorded in the log.
            LogStarter.Write("UnhandledException in domain : " + errorText);
            if (exc != null)
            {
                // Thread aborts and domain unloads are ended quietly after logging, with no
                // message box.
                if ((exc is System.Threading.ThreadAbortException) || (exc is System.AppDomainUnloadedException))
                {
                    return;
                }
                // These checks use IndexOf > 0, so a word counts only when it is found past the
                // first character of the text. The Finalize check applies only when a real
                // Exception object was thrown.
                if (errorText.IndexOf("Unadvise") > 0 || errorText.IndexOf("UIDeactivate") > 0 || errorText.IndexOf("Finalize") > 0)
                {
                    return;
                }
            }
            else if (errorText.IndexOf("Unadvise") > 0 || errorText.IndexOf("UIDeactivate") > 0)
            {
                return;
            }

            // The ErrorLoadText app setting overrides the dialog text; a missing or empty setting
            // falls back to the built-in Russian message.
            string messageText = ConfigurationManager.AppSettings["ErrorLoadText"];
            if (messageText == null || messageText == "") messageText = "Запуск клиента завершился неудачей.\nИнформация о причинах находится в лог-журнале.\nОбратитесь к администратору системы.";
            MessageBox.Show(messageText, "ClientStarter");
        }
        #endregion
        #region Утилиты для реестра

        /// <summary>
        /// Записывает значение в параметр реестра
        /// </summary>
        /// <param name="key">имя ключа</param>
        /// <param name="val">устанавливаемое значение</param>
        public static void Registry_Set(string key, object val)
        {
            Microsoft.Win32.RegistryKey subkey = null;
            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            // The per-terminal subkey name is read from the root value TerminalAddress_ plus
            // LanvariaApp.StartupDirectory, with __Main as the default. Main stores that value
            // using Application.StartupPath, so the two match when both paths are the same string.
            string serverRoot = (string)Registry_GetRoot(string.Format("TerminalAddress_{0}", LanvariaApp.StartupDirectory), "__Main");
            try
            {
                // CreateSubKey opens the key or creates it, so the first write for a new terminal
                // also creates its subkey.
                subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + serverRoot);
                if (subkey != null)
                {
                    subkey.SetValue(key, val);
                    subkey.Close();
                }
            }
            catch (Exception e)
            {
                // A failed write is only logged; the caller gets no signal, and the value is
                // simply not stored.
                LogStarter.Write(e.ToString());
                if (subkey != null) subkey.Close();
            }
        }
        /// <summary>
        /// Записывает значение в глобальный параметр реестра
        /// </summary>
        /// <param name="key">имя ключа</param>
        /// <param name="val">устанавливаемое значение</param>
        public static void Registry_SetRoot(string key, object val)
        {
            Microsoft.Win32.RegistryKey subkey = null;
            try
            {
                // Every root-level value shares the single __root subkey, whatever the terminal.
                subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\__root");
                if (subkey != null)
                {
                    subkey.SetValue(key, val);
                    subkey.Close();
                }
            }
            catch (Exception e)
            {
                LogStarter.Write(e.ToString());
                if (subkey != null) subkey.Close();
            }
        }
        /// <summary>
        /// Удаляет значение из глобального параметра реестра
        /// </summary>
        /// <param name="key">имя ключа</param>
        public static void Registry_RemoveRoot(string key)
        {
            Microsoft.Win32.RegistryKey subkey = null;
            try
            {
                subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\__root");
                if (subkey != null)
                {
                    // Passing false makes a missing value a no-op instead of an ArgumentException,
                    // so removing a value twice is harmless.
                    subkey.DeleteValue(key, false);
                    subkey.Close();
                }
            }
            catch (Exception e)
            {
                LogStarter.Write(e.ToString());
                if (subkey != null) subkey.Close();
            }
        }
        /// <summary>
        /// Извлекает значение из глобального параметра реестра
        /// </summary>
        /// <param name="key">имя атрибута</param>
        /// <param name="defaultval">возвращаемое значение при возникновении ошибки</param>
        /// <returns></returns>
        public static object Registry_GetRoot(string key, object defaultval)
        {
            // defaultval is returned both when the value is absent and when opening or reading the
            // key throws.
            object val = defaultval;
            Microsoft.Win32.RegistryKey subkey = null;
            try
            {
                // Reading goes through CreateSubKey as well, so even a lookup creates an empty
                // __root key when none exists yet.
                subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\__root");
                if (subkey != null)
                {
                    // GetValue returns the stored object with its registry type, so callers that
                    // cast it to string depend on it having been written as a string.
                    val = subkey.GetValue(key, defaultval);
                    subkey.Close();
                }
            }
            catch (Exception e)
            {
                LogStarter.Write(e.ToString());
                if (subkey != null) subkey.Close();
            }
            return val;
        }

        #endregion
        /// <summary>
        /// Main runs in a single-threaded apartment. The client UI reached through Perform is
        /// invoked on this same thread, so it runs in that apartment too.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            // The handler is attached before any config or registry access, so failures in all
            // later steps reach the log and the error dialog.
            domain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionFunc);
            string addrMode = ConfigurationManager.AppSettings["TerminalMode"];
            // TerminalMode selects how the terminal name is chosen. A missing value means mode 1.
            // A value that does not parse, such as "abc", makes TryParse store 0, which falls to
            // the default branch and keeps __Main.
            if (addrMode == null || addrMode == "") addrMode = "1";
            int terminalNameIntMode = 1;
            int.TryParse(addrMode, out terminalNameIntMode);
            string terminalName = "__Main";

            switch (terminalNameIntMode)
            {
                // Modes 1 and 3 behave the same: the name comes from the TerminalAddress app
                // setting.
                case 1: //from config-key
                case 3:
                    {
                        terminalName = ConfigurationManager.AppSettings["TerminalAddress"];
                        if (terminalName == null || terminalName == "") { terminalName = "__Main"; }
                        // After the line above the name can't be empty, so this logs only when a
                        // real, non-default address was configured.
                        if (terminalName != string.Empty && terminalName != "__Main")
                        {
                            LogStarter.Write(string.Format("Setup terminal by config-key ({0})", terminalName));
                        }
                    }
                    break;
                case 2:
                    {
                        string authenticationType = "";
                        string domainName = "";
                        string userName = "";
                        // Mode 2 derives the terminal name from the logged-on Windows account.
                        System.Security.Principal.WindowsIdentity wi = System.Security.Principal.WindowsIdentity.GetCurrent();
                        if (wi != null)
                        {
                            authenticationType = wi.AuthenticationType;
                            if (wi.User != null && wi.User.AccountDomainSid != null)
                            {
                                string accountDomainSid = wi.User.AccountDomainSid.ToString();                                
                            }
                            domainName = Environment.UserDomainName;
                            userName = Environment.UserName;
                        }
                        // When no user name is found, the name stays __Main, as in the default
                        // mode.
                        if (userName != "")
                        {
                            terminalName = "";
                            // For example, domain DOM and user user1 give DOM/user1 under
                            // Kerberos, but only user1 when the authentication type is NTLM.
                            if (domainName != "" && authenticationType.ToUpper() != "NTLM")
                            {
                                terminalName = domainName + "/" + userName;
                            }
                            else
                            {
                                terminalName = userName;
                            }
                            LogStarter.Write(string.Format("Setup terminal by win-user ({0})", terminalName));
                        }                        
                    }
                    break;
                default:
                    break;
            }

            string serverRoot = terminalName;
            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            // The chosen name is saved under the key TerminalAddress_ plus the startup path.
            // MoveFiles reads it back from there later to name its own mutex.
            Registry_SetRoot(string.Format("TerminalAddress_{0}", Application.StartupPath), serverRoot);
            // The outer try exists so that the finally at the end removes the root value keyed by
            // this process id on every exit path, including the early returns.
            try
            {
                Mutex mutex = null;
                bool hasHandle = false;
                // Each pass tries to own the terminal mutex. A pass repeats only after stale
                // starter processes were killed; otherwise it breaks out, owning the mutex or not.
                while (true)
                {
                    // The mutex name is built from the terminal name, and the Global prefix makes
                    // it visible across all sessions on the machine. This gives one running
                    // starter per terminal name, not per Windows session. For example, terminal
                    // "CORP/ivanov" gives "Global\galriTra_CORP/ivanov".
                    string mutexName = "Global\\galriTra_" + serverRoot;
                    LogStarter.Write(string.Format("Mutex1: {0}", mutexName));
                    bool createdNew = false;
                    // With initiallyOwned true, createdNew being true means this thread already
                    // owns a mutex it has just created, so no wait is needed.
                    mutex = new Mutex(true, mutexName, out createdNew);
                    hasHandle = createdNew;

                    if (!createdNew)
                    {
                        try
                        {
                            try
                            {
                                // A zero timeout only tests the mutex. It returns true when no
                                // other thread holds it at that moment, for example after the
                                // previous starter released it.
                                hasHandle = mutex.WaitOne(0, true);
                                LogStarter.Write(string.Format("Mutex1 {0}", hasHandle ? "obtained" : "not obtained"));
                            }
                            catch (AbandonedMutexException e)
                            {
                                // Technically this is flawed because the mutex was abandoned,
                                // but locked again before the catch block was entered. However,
                                // there's still some value to doing this.
                                LogStarter.Write(string.Format("Mutex1 was abandoned ({0})", e.Message));
                                hasHandle = mutex.WaitOne(0, true);
                                LogStarter.Write(string.Format("Mutex1 {0}", hasHandle ? "obtained" : "not obtained"));
                            }
                            catch (Exception e)
                            {
                                LogStarter.Write(string.Format("Mutex1 exception ({0})", e.Message));
                                hasHandle = mutex.WaitOne(0, true);
                                LogStarter.Write(string.Format("Mutex1 {0}", hasHandle ? "obtained" : "not obtained"));
                            }
                        }
                        catch (Exception e)
                        {
                            LogStarter.Write(string.Format("Mutex1 double exception ({0})", e.Message));
                        }
                    }
                    try
                    {
                        // These first log writes double as a test that the log directory is
                        // writable; if they throw, the starter stops with a message.
                        LogStarter.Write("---------------------------------------------------------------- ");
                        LogStarter.Write("Loading Client application FW40...");
                        LogStarter.Write("Performing via CLR version " + System.Environment.Version.ToString());
                        LogStarter.Write("Location: " + lanvaria.Objects.LanvariaApp.AssemblyDirectory);
                    }
                    catch (Exception)
                    {
                        var messageText = ConfigurationManager.AppSettings["WriteLogPermissionText"];
                        if (messageText == null || messageText == "")
                        {
                            messageText = "";
                            messageText += "Отсутствует доступ к собственному каталогу лог-журналов\n«{0}»";
                            messageText += "\n\nРабота с текущими правами невозможна.";
                            messageText += "\nОбратитесь к администратору для выставления прав доступа, разрешающих запись.";
                        }
                        // The text is passed through string.Format with WorkDirectory as {0}, so a
                        // configured text should carry at most that one placeholder.
                        messageText = string.Format(messageText, lanvaria.Objects.LanvariaApp.WorkDirectory);
                        MessageBox.Show(messageText);
                        // This return still runs the outer finally, which removes the process-id
                        // registry value.
                        return;
                    }

                    // SkipMutex=1 lets a second starter for the same terminal continue even though
                    // it doesn't own the mutex.
                    var isSkipMutex = ConfigurationManager.AppSettings["SkipMutex"] == "1";
                    if (!hasHandle && isSkipMutex)
                    {
                        hasHandle = isSkipMutex;
                    }

                    if (hasHandle)
                    {
                        break;
                    }
                    else
                    {
                        // killing obsolete other application versions
                        try
                        {
                            bool EverythingKilled = false;
                            // Only processes with this exact name are searched for, and this
                            // process itself is skipped below.
                            Process[] otherVers = Process.GetProcessesByName("lanvaria.ClientStarter4");
                            foreach (Process osp in otherVers)
                            {
                                if (!osp.HasExited && osp.Id != System.Diagnostics.Process.GetCurrentProcess().Id)
                                {
                                    IntPtr hwnd = osp.MainWindowHandle;
                                    bool isHung = osp.Responding;
                                    // Only processes without a main window are candidates to be
                                    // killed; any starter that shows a window is left running.
                                    if (hwnd == IntPtr.Zero)
                                    {
                                        Mutex obtainMutex = null;
                                        bool hasHandle2 = true;
                                        try
                                        {
                                            // A second per-terminal mutex, galriTraForm_. Being
                                            // able to own it means no other process holds it right
                                            // now, and only then is the windowless process treated
                                            // as stale.
                                            string mutexName2 = "Global\\galriTraForm_" + serverRoot;
                                            LogStarter.Write(string.Format("Mutex2: {0}", mutexName2));
                                            // firstly trying to create mutex to check app running
                                            obtainMutex = new Mutex(true, mutexName2, out createdNew);
                                            // hasHandle2 starts as true and is overwritten here,
                                            // so it ends up true only when the mutex was newly
                                            // created or obtained without waiting.
                                            hasHandle2 = createdNew;

                                            if (!createdNew)
                                            {
                                                try
                                                {
                                                    hasHandle2 = obtainMutex.WaitOne(0, true);
                                                    LogStarter.Write(string.Format("Mutex2 {0}", hasHandle2 ? "obtained" : "not obtained"));
                                                }
                                                catch (AbandonedMutexException e)
                                                {
                                                    // Technically this is flawed because the mutex was abandoned,
                                                    // but locked again before the catch block was entered. However,
                                                    // there's still some value to doing this.
                                                    LogStarter.Write(string.Format("Mutex2 was abandoned ({0})", e.Message));
                                                }
                                                catch (Exception e)
                                                {
                                                    LogStarter.Write(string.Format("Mutex2 exception ({0})", e.Message));
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            obtainMutex.ReleaseMutex();
                                            obtainMutex.Close();
                                            LogStarter.Write(string.Format("Mutex2 released"));
                                        }
                                        //если удалось получить владение созданным мьютексом, то запись отсуствует
                                        if (hasHandle2)
                                        {
                                            double aliveMinutes = (DateTime.Now - osp.StartTime).TotalMinutes;
                                            // The root registry value keyed by the victim's
                                            // process id is removed first, and then the process is
                                            // killed.
                                            Registry_RemoveRoot(string.Format("TerminalAddress_{0}", osp.Id));
                                            osp.Kill();
                                            EverythingKilled = true;
                                        }
                                    }
                                }
                            }
                            // After at least one kill the loop goes back and tries the terminal
                            // mutex again. If nothing was killed, it leaves with hasHandle false,
                            // and the "already started" message follows.
                            if (EverythingKilled) continue;
                            break;
                        }
                        catch (Exception exc)
                        {
                            LogStarter.Write(exc.ToString());
                            // Any failure while scanning processes also ends the loop, without
                            // owning the mutex.
                            break;
                        }
                    }
                }

                if (hasHandle)
                {
                    LogStarter.Write("Start ---------------------------------------------------------- ");
                    // Удаляем параметры
                    Microsoft.Win32.RegistryKey subkey = null;
                    try
                    {
                        // At startup the saved login values are wiped unless the previous run set
                        // dontdelete to 1 just before an update restart.
                        subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + serverRoot);
                        if (subkey != null)
                        {
                            LogStarter.Write("Registry deleting params at header");
                            // A missing flag reads as 0, which means delete.
                            int dontDelete = (int)subkey.GetValue("dontdelete", 0);
                            if (dontDelete != 1)
                            {
                                LogStarter.Write("Registry deleting params at header");
                                subkey.DeleteValue("login", false);
                                subkey.DeleteValue("pass", false);

                                subkey.DeleteValue("Pass", false);
                                subkey.DeleteValue("PassPlain", false);
                                subkey.DeleteValue("domain", false);
                                subkey.DeleteValue("authmode", false);
                            }
                            else
                            {
                                LogStarter.Write("Registry skip deleting params at header");
                            }
                            // The flag is removed on every run, so it only protects credentials
                            // across a single restart.
                            subkey.DeleteValue("dontdelete", false);
                            subkey.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        LogStarter.Write("Registry\n" + e.ToString());
                        if (subkey != null) subkey.Close();
                    }

                    // returnCode starts nonzero, so an exception thrown before Perform returns 0
                    // leaves the credentials in place in the finally.
                    int returnCode = 1;
                    try
                    {

                        string ModuleAssembly = System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.StartupDirectory, "lanvaria.Client.dll");

                        returnCode = 1;
                        Assembly CurAssembly = null;
                        // The loop ends only when returnCode becomes 0. That happens when Perform
                        // returns 0 or when the client assembly file is missing.
                        while (returnCode != 0)
                        {
                            LogStarter.Write("Loader cycle...");
                            // MoveFiles runs before every pass, so updates left in LiveUpdate by a
                            // previous Perform call are moved in before the next one. A false
                            // result ends the starter, and the finally still releases the mutex.
                            bool isMove = MoveFiles();
                            if (!isMove)
                            {
                                LogStarter.Write("Error occured while moving update files. Program exits.");
                                return;
                            }
                            if (File.Exists(ModuleAssembly))
                            {
                                // The assembly is loaded only once per process. Later passes reuse
                                // the same Assembly object even if its file was replaced on disk.
                                if (CurAssembly == null)
                                {
                                    LogStarter.Write("Assembly loading...");
                                    CurAssembly = Assembly.LoadFrom(ModuleAssembly);
                                }
                                else
                                {
                                    LogStarter.Write("Assembly has already been loaded and should be applied");
                                }

                                LogStarter.Write("Getting main type...");
                                // With throwOnError false, a missing type gives null instead of an
                                // exception.
                                Type workType = CurAssembly.GetType("galriTra.LoginForm", false);
                                if (workType != null)
                                {
                                    try
                                    {
                                        LogStarter.Write("Getting perform method...");
                                        // GetMethod finds only a public method named Perform, and
                                        // Invoke(null, null) requires it to be static with no
                                        // parameters.
                                        MethodInfo performMethod = workType.GetMethod("Perform");
                                        if (performMethod != null)
                                        {
                                            LogStarter.Write("Executing main method...");
                                            object retCodeObj = performMethod.Invoke(null, null);
                                            // A result that isn't an int leaves returnCode at its
                                            // earlier value, which on the first pass is 1.
                                            if (retCodeObj.GetType() == typeof(int))
                                            {
                                                returnCode = (int)retCodeObj;
                                            }
                                            LogStarter.Write("Main method succeed and returned");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Exceptions from Perform reach here wrapped in
                                        // TargetInvocationException. returnCode keeps its old
                                        // value, so the loop can call Perform again.
                                        LogStarter.Write("Main method had thrown an exception,\n" + e.ToString());
                                    }
                                }
                                else
                                {
                                    LogStarter.Write("Object «LoginForm» was not found in assembly «" + CurAssembly.FullName + "»");
                                }
                                LogStarter.Write("Return code = " + returnCode.ToString());
                                // Usb_hw_type=0 ends the starter after a single Perform call,
                                // whatever the code. The finally still wipes credentials when that
                                // code is 0.
                                if (ConfigurationManager.AppSettings["Usb_hw_type"] == "0")
                                {
                                    return;
                                }

                                //Обновление файлов
                                bool repeat = false;
                                // Code 5 always restarts. Any other positive code restarts unless
                                // RestartApplicationWithProcess is 0. Zero and negative codes
                                // never restart. For example, code 3 with that setting at 0 gives
                                // repeat false.
                                if (returnCode > 0)
                                {
                                    string RestartApplicationWithProcess = ConfigurationManager.AppSettings["RestartApplicationWithProcess"];
                                    if (returnCode == 5)
                                    {
                                        repeat = true;
                                    }
                                    else if (RestartApplicationWithProcess == "0")
                                    {
                                        repeat = false;
                                    }
                                    else
                                    {
                                        repeat = true;
                                    }
                                }
                                if (!repeat)
                                {
                                    // Without a restart the loop goes on: code 0 ends it, while
                                    // any other code calls Perform again in this same process.
                                    continue;
                                }
                                if (returnCode == 5)
                                {
                                    LogStarter.Write("Update of files was requested. Restarting...");
                                }
                                else
                                {
                                    LogStarter.Write("Restarting...");
                                }
                                //Set FLAG
                                try
                                {
                                    subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + serverRoot);
                                    if (subkey != null)
                                    {
                                        // The flag tells the next starter to keep the saved login
                                        // values instead of wiping them at startup.
                                        subkey.SetValue("dontdelete", 1);
                                        subkey.Close();
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogStarter.Write("Registry\n" + e.ToString());
                                    if (subkey != null) subkey.Close();
                                }


                                //Пытаемся обновить ошибки копирования
                                string CopierFN = System.IO.Path.Combine(LanvariaApp.WorkDirectory, System.IO.Path.Combine("LiveUpdate", m_CopierFileName4));
                                string CopierFNout = System.IO.Path.Combine(LanvariaApp.StartupDirectory, m_CopierFileName4);
                                if (System.IO.File.Exists(CopierFN))
                                {
                                    LogStarter.Write("Moving new «lanvaria.ClientCopier4»...");
                                    try
                                    {
                                        if (System.IO.File.Exists(CopierFNout)) System.IO.File.Delete(CopierFNout);
                                        System.IO.File.Move(CopierFN, CopierFNout);
                                        LogStarter.Write("Successfully moved Copier4");
                                        System.Threading.Thread.Sleep(10000);
                                    }
                                    catch (Exception e)
                                    {
                                        LogStarter.Write("Error moving Copier4\n" + e.ToString());
                                    }
                                }

                                string CopierFN1 = System.IO.Path.Combine(LanvariaApp.WorkDirectory, System.IO.Path.Combine("LiveUpdate", m_CopierFileName1));
                                string CopierFNout1 = System.IO.Path.Combine(LanvariaApp.StartupDirectory, m_CopierFileName1);
                                if (System.IO.File.Exists(CopierFN1))
                                {
                                    LogStarter.Write("Moving new «lanvaria.ClientCopier»...");
                                    try
                                    {
                                        if (System.IO.File.Exists(CopierFNout1)) System.IO.File.Delete(CopierFNout1);
                                        System.IO.File.Move(CopierFN1, CopierFNout1);
                                        LogStarter.Write("Successfully moved Copier");
                                        System.Threading.Thread.Sleep(10000);
                                    }
                                    catch (Exception e)
                                    {
                                        LogStarter.Write("Error moving Copier\n" + e.ToString());
                                    }
                                }

                                string CopierFileName = System.IO.Path.Combine(LanvariaApp.StartupDirectory, m_CopierFileName4);
                                string CopierFileName1 = System.IO.Path.Combine(LanvariaApp.StartupDirectory, m_CopierFileName1);
                                // ClientCopier4 takes priority over ClientCopier. Whichever is
                                // found is started, and then the starter returns. The finally
                                // keeps the credentials, since returnCode is nonzero here, and
                                // releases the mutex.
                                if (System.IO.File.Exists(CopierFileName))
                                {
                                    LogStarter.Write("Starting «lanvaria.ClientCopier4»...");
                                    System.Diagnostics.Process.Start(CopierFileName);
                                    LogStarter.Write("Success");
                                }
                                else if (System.IO.File.Exists(CopierFileName1))
                                {
                                    LogStarter.Write("Starting «lanvaria.ClientCopier»...");
                                    System.Diagnostics.Process.Start(CopierFileName1);
                                    LogStarter.Write("Success");
                                }
                                else
                                {
                                    LogStarter.Write("Copier file not found");
                                }
                                return;
                            }
                            else
                            {
                                LogStarter.Write("Main assembly file not found"); //для сценария первого запуска
                                string messageText = ConfigurationManager.AppSettings["MainAssemblyNotFoundText"];
                                if (messageText == null || messageText == "")
                                {
                                    messageText = "Не найден файл клиентской сборки";
                                }
                                MessageBox.Show(messageText);
                                // Setting 0 ends the loop and also triggers the credential wipe in
                                // the finally.
                                returnCode = 0;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        LogStarter.Write(exc.ToString());
                        MessageBox.Show(exc.ToString());
                    }
                    finally
                    {
                        // Credentials are wiped only on a normal finish with code 0. Restarts, and
                        // exits after a failed move, keep them.
                        if (returnCode == 0)
                        {
                            // Очищаем секретные параметры авторизации
                            try
                            {
                                subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\" + serverRoot);
                                if (subkey != null)
                                {
                                    LogStarter.Write("Registry deleting params at final");
                                    subkey.DeleteValue("login", false);
                                    subkey.DeleteValue("pass", false);
                                    subkey.DeleteValue("Pass", false);
                                    subkey.DeleteValue("PassPlain", false);
                                    subkey.DeleteValue("domain", false);
                                    subkey.DeleteValue("authmode", false);
                                    subkey.DeleteValue("dontdelete", false);
                                    subkey.Close();
                                }
                            }
                            catch (Exception e)
                            {
                                LogStarter.Write("Registry\n" + e.ToString());
                                if (subkey != null) subkey.Close();
                            }
                        }
                        LogStarter.Write("Fihish ---------------------------------------------------------- ");
                        try
                        {
                            LogStarter.Write("Mutex free...");
                            // ReleaseMutex throws when this thread doesn't own the mutex, for
                            // example when SkipMutex forced hasHandle to true. The empty catch
                            // swallows that.
                            mutex.ReleaseMutex();
                            mutex.Close();
                            LogStarter.Write("Success");
                        }
                        catch { }
                    }
                    return;
                }
                // Reached only when the loop ended without owning the terminal mutex.
                string messageText2 = ConfigurationManager.AppSettings["AlreadyStartedText"];
                if (messageText2 == null || messageText2 == "")
                {
                    messageText2 = "Программа уже запущена";
                }
                MessageBox.Show(messageText2);
                LogStarter.Write("Mutex found busy");
            }
            finally
            {
                // Removes the root value keyed by this process id; a missing value is ignored.
                Registry_RemoveRoot(string.Format("TerminalAddress_{0}", pid));
            }
        }

        /// <summary>
        /// File name of the copier that is tried first wherever a copier is launched.
        /// </summary>
        private static string m_CopierFileName4 = "lanvaria.ClientCopier4.exe";
        /// <summary>
        /// Fallback copier file name, used only when the first copier's file is absent.
        /// </summary>
        private static string m_CopierFileName1 = "lanvaria.ClientCopier.exe";
        /// <summary>
        /// Перемещение всех файлов из каталога с обновлениями из LiveUpdate в рабочий каталог
        /// </summary>
        /// <returns></returns>
        private static bool MoveFiles()
        {
            LogStarter.Write("MutexMove obtain...");
            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            // The terminal name comes from the root value that Main stores under
            // Application.StartupPath, defaulting to __Main.
            string serverRoot = (string)Registry_GetRoot(string.Format("TerminalAddress_{0}", Application.StartupPath), "__Main");
            // A separate per-terminal mutex, so two processes for the same terminal never move
            // update files at the same time.
            string mutexName = "Global\\galriTraMovier_" + serverRoot;
            bool createdNew = false;
            Mutex mutex = new Mutex(true, mutexName, out createdNew);
            bool hasHandle = createdNew;

            if (!createdNew)
            {
                try
                {
                    // Waits up to 10 seconds. On a timeout, or on an exception swallowed here,
                    // hasHandle stays false and nothing is moved.
                    hasHandle = mutex.WaitOne(10000, true);
                }
                catch { }
            }

            if (hasHandle)
            {
                LogStarter.Write("Success");
                // Waits two seconds after getting the mutex before touching any files.
                System.Threading.Thread.Sleep(2000);
                try
                {
                    string srcDir = System.IO.Path.Combine(LanvariaApp.WorkDirectory, "LiveUpdate");
                    if (System.IO.Directory.Exists(srcDir) == false)
                    {
                        // Nothing to apply; the finally still releases the mover mutex.
                        return true;
                    }

                    LogStarter.Write("Moving updates...");
                    bool HasDirectories = false;
                    bool HasFiles = false;
                    bool HasSelf = false;
                    string[] Files = System.IO.Directory.GetFiles(srcDir);
                    foreach (string file in Files)
                    {
                        //Перемещаем файл
                        string dest = System.IO.Path.Combine(LanvariaApp.StartupDirectory, System.IO.Path.GetFileName(file));
                        try
                        {
                            if (System.IO.File.Exists(dest)) //если целевой файл существует, удаляем его
                            {
                                // Normal attributes clear read-only, so Delete doesn't fail on a
                                // protected old copy.
                                System.IO.File.SetAttributes(dest, System.IO.FileAttributes.Normal);
                                System.IO.File.Delete(dest);
                            }
                            System.IO.File.Move(file, dest);
                            LogStarter.Write(string.Format("File '{0}' was moved successfully", System.IO.Path.GetFileName(dest)));
                        }
                        catch (Exception e)
                        {
                            // A failure to replace the starter's own executable is tracked apart
                            // from other failures, because a copier can finish that job once this
                            // process has exited.
                            string tst = System.IO.Path.GetFileNameWithoutExtension(dest).ToLower();
                            if (tst == "galritrastarter4" || tst == "lanvaria.clientstarter4")
                            {
                                HasSelf = true;
                            }
                            else
                            {
                                HasFiles = true;
                            }
                            e.ToString();
                            LogStarter.Write(string.Format("Error moving file '{0}'. {1}", System.IO.Path.GetFileName(dest), e.Message));
                        }
                    }
                    //список каталогов
                    string[] Dirs = System.IO.Directory.GetDirectories(srcDir);
                    foreach (string dir in Dirs)
                    {
                        // Skips a subfolder named like the update folder itself, such as
                        // LiveUpdate\LiveUpdate.
                        if (System.IO.Path.GetFileName(dir) == System.IO.Path.GetFileName(srcDir))
                        {
                            continue;
                        }
                        string dest = System.IO.Path.Combine(LanvariaApp.StartupDirectory, System.IO.Path.GetFileName(dir));
                        try
                        {
                            //перемещаем каталог
                            MoveDirectory(dir, dest);
                            LogStarter.Write(string.Format("Folder '{0}' was moved successfully", System.IO.Path.GetFileName(dest)));
                        }
                        catch (Exception e)
                        {
                            HasDirectories = true;
                            e.ToString();
                            LogStarter.Write(string.Format("Error moving folder '{0}'. {1}", System.IO.Path.GetFileName(dest), e.Message));
                        }
                    }

                    // Failed ordinary files come first and stop the start. A failed self-replace
                    // comes next, then failed folders, which only warn.
                    if (HasFiles)
                    {
                        string messageText = ConfigurationManager.AppSettings["MoveFilesErrorText"];
                        if (messageText == null || messageText == "")
                        {
                            messageText = "На сервере найдены обновления.\nВ процессе перемещения некоторые файлы не обновились.\nОтчеты об ошибках находится в лог-файле.\n\nПожалуйста перезапустите приложение";
                        }
                        LogStarter.Write(messageText);
                        MessageBox.Show(messageText);
                        return false;
                    }
                    else
                    {
                        if (HasSelf)
                        {
                            string CopierFN = System.IO.Path.Combine(LanvariaApp.StartupDirectory, m_CopierFileName4);
                            string CopierFN1 = System.IO.Path.Combine(LanvariaApp.StartupDirectory, m_CopierFileName1);
                            if (System.IO.File.Exists(CopierFN))
                            {
                                LogStarter.Write("Starting lanvaria.ClientCopier4 to copy «lanvaria.ClientStarter4.exe»...");
                                System.Diagnostics.Process.Start(CopierFN); //старт загрузчика
                                LogStarter.Write("Success");
                                // Returning false makes Main exit, so the started copier can
                                // replace the starter executable.
                                return false;
                            }
                            else if (System.IO.File.Exists(CopierFN1))
                            {
                                LogStarter.Write("Starting lanvaria.ClientCopier to copy «lanvaria.ClientStarter.exe»...");
                                System.Diagnostics.Process.Start(CopierFN1); //старт загрузчика
                                LogStarter.Write("Success");
                                return false;
                            }
                            else
                            {
                                // This text is only logged, never shown. Returning true lets the
                                // current versions run.
                                string messageText = "ClientStarter4.exe file cannot be copied automatically.\nPlease, move files from folder «" + srcDir + "» in program folder";
                                messageText += "\nNow program attempts to run in current versions";
                                LogStarter.Write(messageText);
                                return true;
                            }
                        }
                        if (HasDirectories) //некоторые папки не обновились
                        {
                            string messageText = ConfigurationManager.AppSettings["MoveFoldersErrorText"];
                            if (messageText == null || messageText == "")
                            {
                                messageText = "Некоторые папки не были перемещены из каталога с обновлениями.\nБудет произведена попытка запустить приложение при текущих версиях.";
                            }
                            LogStarter.Write(messageText);
                            MessageBox.Show(messageText);
                            return true;
                        }
                        else
                        {
                            // The update folder is deleted only when every file and folder was
                            // moved.
                            System.IO.Directory.Delete(srcDir, true); //удалить каталог обновлений
                            LogStarter.Write("UpdateDir was deleted");
                            return true; //успешно
                        }
                    }
                }
                catch (Exception exc)
                {
                    // After an unexpected error, execution falls through to the final return true,
                    // so Main goes on with whatever files are in place.
                    LogStarter.Write(exc.ToString());
                }
                finally
                {
                    LogStarter.Write("MutexMove Free...");
                    // Released on every path that owned the mutex, including the early return when
                    // LiveUpdate is missing.
                    mutex.ReleaseMutex();
                    mutex.Close();
                    LogStarter.Write("Success");
                }
            }
            return true;
        }
        /// <summary>
        /// Перемещение каталога
        /// </summary>
        /// <param name="dirfrom">папка источник</param>
        /// <param name="dirto">папка назначения</param>
        private static void MoveDirectory(string dirfrom, string dirto)
        {
            // When the target doesn't exist the whole tree is moved in one call. Otherwise the
            // contents are merged into it one entry at a time.
            if (System.IO.Directory.Exists(dirto) == false)
            {
                System.IO.Directory.Move(dirfrom, dirto);
            }
            else
            {
                bool HasError = false;
                string[] Files = System.IO.Directory.GetFiles(dirfrom);
                foreach (string file in Files)
                {
                    // The target path is made by replacing the source prefix. For example, dirfrom
                    // C:\W\LiveUpdate\Plugins, dirto C:\App\Plugins and file
                    // C:\W\LiveUpdate\Plugins\a.dll give C:\App\Plugins\a.dll.
                    string dest = file.Replace(dirfrom, dirto);
                    try
                    {
                        if (System.IO.File.Exists(dest)) //если целевой файл существует, удаляем его
                        {
                            System.IO.File.SetAttributes(dest, System.IO.FileAttributes.Normal);
                            System.IO.File.Delete(dest);
                        }
                        // The source also gets normal attributes before the move, so the moved
                        // file arrives without read-only.
                        System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                        System.IO.File.Move(file, dest);
                    }
                    catch
                    {
                        // A failed file doesn't stop the merge; it is recorded and reported once
                        // every entry has been tried.
                        HasError = true;
                    }
                }
                //перемещение с рекурсией подкаталогов
                string[] Dirs = System.IO.Directory.GetDirectories(dirfrom);
                foreach (string dir in Dirs)
                {
                    string dest = dir.Replace(dirfrom, dirto);
                    try
                    {
                        // Subfolders are merged recursively; an exception from a nested call marks
                        // this level as failed as well.
                        MoveDirectory(dir, dest);
                        LogStarter.Write(string.Format("Folder '{0}' was moved successfully", System.IO.Path.GetFileName(dest)));
                    }
                    catch
                    {
                        HasError = true;
                    }
                }
                if (HasError)
                {
                    // On any failure the source folder is kept, and MoveFiles reports the folder
                    // as not moved.
                    throw new System.IO.IOException("Some problems have happened with moving directory '" + dirto + "'");
                }
                if (System.IO.Directory.Exists(dirfrom))
                {
                    // Deletes whatever is left of the source only after a clean merge.
                    System.IO.Directory.Delete(dirfrom, true);
                }
            }
        }
    }
}
