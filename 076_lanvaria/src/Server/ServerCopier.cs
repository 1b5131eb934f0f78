/*
 * Runs as a single-instance program that shuts down the installed server, moves a staged new
 * version into place and starts the server again. Main holds a global copier mutex the whole time
 * and works in three phases. First it learns how the server is running, from two named mutexes, a
 * process scan and the service list. Then it stops the server with a command line,
 * ServiceController, process termination and a close-request mutex, and ends early if the server
 * still will not exit. Last, it moves the contents of the NewVersion folder under the work folder
 * into place, archives what they replace under SavedOldVersions, and restarts the server as a
 * service or as a standalone program; before the moves, UpdateConfigs merges the new config files
 * with the installed ones so installed values are kept and only new keys are added.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using lanvaria.Objects;
using galriTra.Starter;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace lanvaria.Server
{
    /// <summary>
    /// Holds only static members and a private constructor; all the work starts in Main and runs on
    /// one thread.
    /// </summary>
    public class ServerCopier
    {
        /***********************************************************************/
	    /* UINT WINAPI WinExec(LPCSTR lpCmdLine, UINT uCmdShow)		           */
	    /***********************************************************************/
	    [DllImport("kernel32.dll")]
	    private static extern UInt32 WinExec(String lpCmdLine, UInt32 nCmdShow);
        /// <summary>
        /// Nothing in this class sets the event, so every WaitOne on it is a plain pause for its
        /// timeout; false means the wait does not leave a synchronization context first.
        /// </summary>
        private static ManualResetEvent m_StopEvent = new ManualResetEvent( false );

        private ServerCopier()
        { }

        
        /// <summary>
        /// Deletes the value named below if it exists, creating the key path when it is absent; a
        /// missing value is not an error because DeleteValue gets false. Writing under LocalMachine
        /// needs administrative rights, and any failure is logged, the key closed and the caller
        /// carries on.
        /// </summary>
        protected static void RegistryCheck_DisablePerformanceCounters()
        {
            RegistryKey rootkey = null;
            try
            {
                string keyName = "Disable Performance Counters";
                rootkey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\PerfProc\Performance");
                if (rootkey != null)
                {
                    rootkey.DeleteValue(keyName, false);
                    rootkey.Close();
                }
            }
            catch(System.Exception e)
            {
                LogCopier.Write("RegistryCheck_DisablePerformanceCounters. " + e.ToString());
                if (rootkey != null)
                {
                    rootkey.Close();
                }
            }
        }

       

        /// <summary>
        /// Order of work: take the copier mutex, find and stop the server, apply the update,
        /// restart it, then release the mutex in finally. Early returns inside the try still pass
        /// through that finally.
        /// </summary>
        [STAThread]
        static void Main()
        {
	        // Must run before any LanvariaApp path or setting is read, because those are cached.
	        // "ServerExt" selects the ServerService config file and "Server" the subfolder.
	        lanvaria.Objects.LanvariaApp.SetApplicationName("ServerExt", "Server");

                    /**************************************************************************************
                     * Логика копировщика на C#
                     **************************************************************************************/
            LogCopier.Write("--------------------------------------------------------");
            LogCopier.Write("Started ServerCopier FW11...");
	        LogCopier.Write("Performing via CLR version " + System.Environment.Version.ToString() );

             LogCopier.Write("Mutex copier obtain...");
             // With initiallyOwned true, the process that creates the mutex owns it at once and
             // WaitOne then returns true immediately; if another copier holds it, WaitOne waits up
             // to 10 seconds. The Global prefix makes the name shared across sessions. A timeout,
             // or an exception such as an abandoned mutex, leaves runapp false and the program
             // exits without touching the server.
             Mutex mCopier = new Mutex(true, "Global\\lanvariaServerCopier");
             bool runapp = false;
             try
             {
                 runapp = mCopier.WaitOne(10000, true);
             }
             catch{  }

            LogCopier.Write("Can run: " + runapp.ToString());
            if( !runapp )
                 return;

            LogCopier.Write("Copier was loaded, mutex was obtained.");

            try
            {
                    

                    /*****************************************************************
                     * Имена и пути модулей сервера
                     *****************************************************************/
                    const string portable  = "lanvaria.ServerForm";
                    const string serviceapp = "lanvaria.ServerService";
                    const string portableExe = portable + ".exe";
                    const string serviceAppExe = serviceapp + ".exe";
                    // Default path of the standalone server; it is replaced below by the real
                    // executable path of any running server process that is found.
                    string serverAppPath = Path.Combine(LanvariaApp.StartupDirectory, portableExe);
                    // Kept as the startup folder so a fallback path can be built if serverAppPath
                    // later points to a file that does not exist.
                    string serverAppPath_copy = LanvariaApp.StartupDirectory;

                    // Used both as the number of 1-second polls for the service to stop and,
                    // multiplied by 1000, as the milliseconds a server process gets to exit: 180
                    // gives 3 minutes.
                    int WaitTimeSeconds = 180; //wait service stop

                    LogCopier.Write("Defining program module type...");
                    // Both start as true, meaning the mutex was not found held; if creating or
                    // waiting on a mutex throws, the flags keep whatever was set before the error.
                    bool bModuleService = true;
                    bool bModuleApplication = true;
                    try
                    {
                        Mutex muService = new Mutex(true, "Global\\lanvariaService_Svc");
                        // WaitOne(0) returns at once: true when no other process holds the mutex,
                        // false when one does, which is taken to mean the server runs as a
                        // service. Only when true is the mutex released and closed again.
                        bModuleService = muService.WaitOne(0, true);
                        if (bModuleService)
                        {
                            muService.ReleaseMutex();
                            muService.Close();
                        }

                        Mutex muApplication = new Mutex(true, "Global\\lanvariaService_App");
                        // The same test, for a server running as a standalone application.
                        bModuleApplication = muApplication.WaitOne(0, true);
                        if (bModuleApplication)
                        {
                            muApplication.ReleaseMutex();
                            muApplication.Close();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LogCopier.Write("Error obtaining mutex. " + ex.ToString());
                        
                    }

                    if (bModuleService == false)
                        LogCopier.Write("Found service mutex");
                    if (bModuleApplication == false)
                        LogCopier.Write("Found application mutex");
                    if (bModuleService != false)
                    {
                        if (bModuleApplication != false)
                        {
                            LogCopier.Write("Mutex not found");
                        }
                    }
                    


                    // Set when a running server process is found, so the service branch below does
                    // not overwrite the path that process reported.
                    bool bProcessApplication = false;

                    //**************************
                    // Reset PerfProc counters
                    RegistryCheck_DisablePerformanceCounters();
                    //***************************

                    try
                    {
                        // Process names come without extension and are compared in lower case
                        // against both server executables. For each match the full path of its
                        // main module is kept, and the last match wins. Reading MainModule can
                        // throw for a process this program cannot inspect; that is logged and the
                        // scan goes on.
                        Process[] processes = Process.GetProcesses();

                        LogCopier.Write("processes.Length = " + processes.Length);
                        foreach (Process process in processes)
                        {
                            try
                            {
                                if ( process.ProcessName.ToLower() == portable.ToLower() ||
                                     process.ProcessName.ToLower() == serviceapp.ToLower())
                                {
                                    ProcessModule module = process.MainModule;
                                    serverAppPath = module.FileName;
                                    bProcessApplication = true;
                                    LogCopier.Write("Found loaded module '" + serverAppPath + "'");
                                }
                            }
                            catch (System.Exception ex)
                            {
                                LogCopier.Write(ex.ToString());
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LogCopier.Write("Error getting processes. " + ex.ToString());
                    }

                    // Stays null when no service name matches; every ServiceController step below
                    // is then skipped, and only the command-line stop and the process and mutex
                    // handling remain.
                    ServiceController svcController = null;
                    {
                        /*********************************************************************
                         * Узнаю состояние сервиса
                         *********************************************************************/
                        try
                        {
                            // Takes the first service whose display name or service name, in lower
                            // case, contains the fixed fragment.
                            ServiceController[] svcs = ServiceController.GetServices();
                            int i = 0;
                            for (i = 0; i < svcs.Length; i++)
                            {
                                if ( svcs[i].DisplayName.ToLower().IndexOf( "oktellser" ) >= 0 ||
                                     svcs[i].ServiceName.ToLower().IndexOf( "oktellser" ) >= 0  )
                                {
                                    svcController = svcs[i];
                                    break;
                                }
                            }
                            LogCopier.Write("Stopping service from command line...");
                            try 
                            {
                                // WinExec returns once the command is launched, and window mode 0
                                // hides it; it does not wait for the stop, so a 1-second pause
                                // follows and the real wait is the polling below.
                                WinExec("net stop oktellserver", 0);
                                m_StopEvent.WaitOne(1000, false);
							
                            }
                            catch( System.Exception ex )
                            {
                                LogCopier.Write(ex.ToString());
                            }
						
                            if (svcController != null)
                            {
                                svcController.Refresh();
                                if (svcController.Status == ServiceControllerStatus.Running)
                                {
                                    // When no server process was found but the service is running,
                                    // the server path is set to the service executable in the
                                    // startup folder.
                                    if (bProcessApplication == false)
                                    {
                                        serverAppPath = Path.Combine(LanvariaApp.StartupDirectory, serviceAppExe);
                                    }
                                    LogCopier.Write("Service was found running...");
                                }
                                // Stop is requested only when the service accepts it and is not
                                // already stopping or stopped; an exception here is logged and the
                                // polling still runs.
                                if (svcController.CanStop && svcController.Status != ServiceControllerStatus.StopPending && svcController.Status != ServiceControllerStatus.Stopped)
                                {
                                    try
                                    {
                                        LogCopier.Write("Stopping service from ServiceController...");
                                        svcController.Stop();
                                    }
                                    catch (System.Exception ex)
                                    {
                                        LogCopier.Write("ServiceController: " + ex.Message);
                                    }
                                }

                                int count;
                                count = WaitTimeSeconds;
                                svcController.Refresh();
                                // Polls once a second up to WaitTimeSeconds times; with 180 the
                                // message below reports 180 / 60 = 3 minutes. The status check
                                // after the loop tells a timeout apart from a service that stopped
                                // on the last poll.
                                while (svcController.Status != ServiceControllerStatus.Stopped && count > 0)
                                {
                                    m_StopEvent.WaitOne(1000, false /* do not exit context */);
                                    svcController.Refresh();
                                    count--;
                                }

                                if (count == 0 && svcController.Status != ServiceControllerStatus.Stopped)
                                {
                                    LogCopier.Write("During " + (WaitTimeSeconds / 60).ToString() + " minutes waiting service had not been stopped yet");
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            LogCopier.Write(ex.ToString());
                        }

                        /**********************************************************************
                         * Проверяю наличие мутекса сервера и прибиваю на всякий случай.
                         **********************************************************************/
                        Mutex mcontrol = new Mutex(true, "Global\\lanvariaService");
                        bool free = false;
                        try
                        {
                            // The running server holds Global\lanvariaService, so acquiring it
                            // within 10 seconds means the server has exited.
                            free = mcontrol.WaitOne(10000, true);
                        }
                        catch{  }

                        try
                        {
                            if (free)
                            {
                                LogCopier.Write("Server mutex found free");
                                LogCopier.Write("Checking process to repair framework bug (mutex and servicecontroller reports are not correct)...");
                            }
                            else
                                LogCopier.Write("10 seconds, mutex server unavailable. Killing server application..");

                            // The process scan runs whether or not the mutex was acquired, so a
                            // server process that is still alive gets closed even when the mutex
                            // says the server has exited.
                            Process[] processes = Process.GetProcesses();

                            LogCopier.Write("processes.Length = " + processes.Length);
                            bool found = false;
                            foreach (Process process in processes)
                            {
                                try
                                {
                                    if (process.ProcessName.ToLower() == portable.ToLower() ||
                                         process.ProcessName.ToLower() == serviceapp.ToLower())
                                    {
                                        found = true;
                                        ProcessModule module = process.MainModule;
                                        serverAppPath = module.FileName;
                                        LogCopier.Write("Discovered process id = " + process.Handle.ToString() + ", has exited = " + process.HasExited);
                                        if (!process.HasExited)
                                        {
                                            LogCopier.Write("Stopping process...");
                                            // CloseMainWindow returns false when there is no main
                                            // window, as with a service process, and then the
                                            // process is killed at once; otherwise it gets up to
                                            // WaitTimeSeconds to exit before Kill.
                                            if (process.CloseMainWindow() == false && process.HasExited == false)
                                            {
                                                process.Kill();
                                                LogCopier.Write("Killing process ( 1 )");
                                            }
                                            if (!process.HasExited)
                                            {
                                                LogCopier.Write("Wait process for exit...");
                                                if (!process.WaitForExit(WaitTimeSeconds * 1000))
                                                {
                                                    process.Kill();
                                                    LogCopier.Write("Killing process ( 2 )");
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    // Reading Handle can itself throw for a process that has
                                    // exited or cannot be opened, so the log call is wrapped as
                                    // well.
                                    try
                                    {
                                        LogCopier.Write("Error while closing server process, Handle = " + process.Handle.ToString() + "\n" + ex.ToString());
                                    }
                                    catch { }
                                }

                            }
                            if (!found)
                                LogCopier.Write("Server process was not found");

                            try
                            {
                                // Second attempt after the processes were closed; its result
                                // decides in finally whether this handle is released.
                                free = mcontrol.WaitOne(10000, true);
                            }
                            catch { }

                        }
                        catch (System.Exception ex)
                        {
                            LogCopier.Write("Error getting processes. " + ex.ToString());
                        }
                        finally
                        {
                            // The mutex is released and closed only when this process acquired it;
                            // otherwise the handle is left open.
                            if (free)
                            {
                                LogCopier.Write("Releasing server mutex");
                                mcontrol.ReleaseMutex();
                                mcontrol.Close();          // release
                                mcontrol = null;
                            }
                        }

                        LogCopier.Write("Controlling server process has already exited...");
                        // A fresh handle for a last 3-second check; acquiring it means no other
                        // process holds the server mutex.
                        mcontrol = new Mutex(true, "Global\\lanvariaService");
                        free = false;
                        try
                        {
                            free = mcontrol.WaitOne(3000, true);
                        }
                        catch{  }
                        if (!free)
                        {
                            LogCopier.Write("Server is still running. Send mutex command to exit...");
                            // Holding Global\lanvariaService_Close tells the server to exit. It is
                            // held while waiting and released afterwards. The loop waits up to 30
                            // × 5 s = 150 s for the server mutex.
                            Mutex mc = new Mutex(true, "Global\\lanvariaService_Close");
                            bool send_result = false;
                            try
                            {
                                // The request counts as sent only if this process gets the close
                                // mutex within 5 seconds; if another process holds it, nothing is
                                // sent and the copier goes on to the update.
                                send_result = mc.WaitOne(5000, true);
                            }
                            catch{  }
                            if (send_result)
                            {
                                LogCopier.Write("Mutex command was sent. Wait for performing...");
                                int count = 0;
                                while (free == false && count < 30)
                                {
                                    count++;
                                    try
                                    {
                                        free = mcontrol.WaitOne(5000, true);
                                    }
                                    catch{  }
                                    LogCopier.Write(".........");
                                }
                                // The close mutex is released once waiting ends, whether or not
                                // the server exited.
                                mc.ReleaseMutex();
                                mc.Close();
                                mc = null;
                                // The loop ends without the mutex only after all 30 tries, so here
                                // count is 30 and Main returns, skipping the update and the
                                // restart; the outer finally still releases the copier mutex.
                                if (!free && count >= 5)
                                {
                                    LogCopier.Write("Unavailable to close server. Need administrator action: to close server and then to execute copier.");
                                    return;
                                }
                                mcontrol.ReleaseMutex();
                                mcontrol.Close();
                                mcontrol = null;
                            }
                            else
                            {
                                LogCopier.Write("Unavailable to send close mutex command.");
                            }
                        }
                        else
                        {
                            LogCopier.Write("Server has exited successfully");
                            mcontrol.ReleaseMutex();
                            mcontrol.Close();
                            mcontrol = null;
                        }
                    }

                    {//  Обновление
                        // A 3-second pause after the server is down, before any file is moved.
                        m_StopEvent.WaitOne(3000, false /* do not exit context */);


                        // Оновляю
                        string pathSelfUpdate = Path.Combine(LanvariaApp.WorkDirectory, "NewVersion");
                        // Files and folders that get replaced go into a new dated subfolder here
                        // on each run, so earlier archives are not overwritten.
                        string pathForSaved = Path.Combine(LanvariaApp.WorkDirectory, "SavedOldVersions");
                        if (Directory.Exists(pathSelfUpdate))
                        {
                            DateTime dtLastTime = DateTime.Now;
                            string libname = Path.Combine(LanvariaApp.StartupDirectory, "lanvaria.SrvLib.dll");
                            if (File.Exists(libname))
                            {
                                dtLastTime = File.GetLastWriteTime(libname);
                            }
                            // The archive folder is named after the write date of
                            // lanvaria.SrvLib.dll as yyMMdd, or today's date if the file is absent.
                            // If that folder exists, a suffix is added: 240115 becomes 240115_1,
                            // then 240115_2.
                            string savedLastTime = Path.Combine(pathForSaved, dtLastTime.ToString("yyMMdd"));

                            // Убираем одинаковые папки
                            string tempsavedLastTime = savedLastTime;
                            int i = 0;
                            while (Directory.Exists(tempsavedLastTime))
                            {
                                i++;
                                tempsavedLastTime = savedLastTime + "_" + i.ToString();
                            }
                            savedLastTime = tempsavedLastTime;
                   
                            // The loop above left a name that did not exist, so the folder is
                            // created here.
                            if (!Directory.Exists(savedLastTime))
                            {
                                Directory.CreateDirectory(savedLastTime);
                            }

                            try
                            {
                                // Runs before any move, so each new config in NewVersion has
                                // already been merged with its installed counterpart when it is
                                // moved; a failure is logged and the update goes on with the
                                // configs as they are.
                                UpdateConfigs(pathSelfUpdate, pathSelfUpdate);
                            }
                            catch (System.Exception ex)
                            {
                                LogCopier.Write(ex.ToString());
                            }

                            // Up to 10 passes, 1 second apart. Each pass lists what is still in
                            // NewVersion, so items moved by an earlier failed pass are not handled
                            // again.
                            int tryCount = 10;
                            while (tryCount > 0)
                            {
                                try 
                                {
                                    string[] newfiles = Directory.GetFiles(pathSelfUpdate);
                                    string[] newdirs = Directory.GetDirectories(pathSelfUpdate);

                                    foreach (string dir in newdirs)
                                    {
                                        string dirName = Path.GetFileName(dir);
                                        // Folders go into the work folder, not the startup folder.
                                        // An existing folder of the same name is first moved into
                                        // the archive, then the new one takes its place.
                                        string olddir = Path.Combine(LanvariaApp.WorkDirectory, dirName);
                                        string saveddir = Path.Combine(savedLastTime, dirName);
                                        if (Directory.Exists(olddir))
                                        {
                                            Directory.Move(olddir, saveddir);
                                        }
                                        Directory.Move(dir, olddir);
                                        LogCopier.Write("Folder '" + dirName + "' was moved.");


                                        // copy from saved path new version in new path..
                                        string[] sfiles = Directory.GetFiles(saveddir);
                                        foreach(string sfile in sfiles)
                                        {
                                            string dname = Path.Combine(olddir, Path.GetFileName(sfile));
                                            if( !File.Exists( dname ) )
                                                File.Copy(sfile, dname);
                                        }
                                            

                                    }
                                    foreach (string file in newfiles)
                                    {
                                        string fileName = Path.GetFileName(file);
                                        // Files whose name without extension matches the running
                                        // copier's executable stay in NewVersion; for example, a
                                        // copier started as X.exe skips X.exe and X.pdb, but
                                        // X.exe.config has "X.exe" as that name and is moved.
                                        if (Path.GetFileNameWithoutExtension(file).ToLower()
                                                != Path.GetFileNameWithoutExtension(Application.ExecutablePath).ToLower())
                                        {
                                            // Files go to the startup folder. An existing file of
                                            // the same name is moved into the archive first,
                                            // because File.Move does not overwrite.
                                            string newfname = Path.Combine(LanvariaApp.StartupDirectory, fileName);
                                            string savedfname = Path.Combine(savedLastTime, fileName);

                                            if (File.Exists(newfname))
                                            {
                                                File.Move(newfname, savedfname);
                                            }
                                            

                                            File.Move(file, newfname);
                                            
                                            LogCopier.Write("File '" + fileName + "' was moved.");
                                        }
                                    }

                                    newfiles = Directory.GetFiles(pathSelfUpdate);
                                    newdirs = Directory.GetDirectories(pathSelfUpdate);
                                    // NewVersion is deleted only when it is empty; skipped files,
                                    // such as the copier's own, keep it in place.
                                    if (newfiles.Length + newdirs.Length == 0)
                                    {
                                        Directory.Delete(pathSelfUpdate, true);
                                    }
                                    // Ends the retry loop after a pass that completes without an
                                    // exception.
                                    tryCount = 0;
                                }
                                catch (System.Exception ex)
                                {
                                    LogCopier.Write(ex.ToString());
                                    tryCount--;
                                    if (tryCount > 0)
                                    {
                                        LogCopier.Write("New attempt..");
                                        m_StopEvent.WaitOne(1000, false /* do not exit context */);
                                    }
                                }
                            }
                        }
                    }

                    /**********************************************************************
                     * New version of run application.
                     **********************************************************************/
                    {
                        try
                        {
                            bool bRunningUnderService = true;
                            // When neither mutex showed the server, the server path decides: a
                            // file name with "service" after its first character means a service.
                            // Example: lanvaria.ServerService in lower case has "service" at index
                            // 15, giving true, while lanvaria.ServerForm has none and gives false.
                            // Otherwise the service mutex decides: if another process held it, the
                            // server is treated as a service, else as a standalone application.
                            if (bModuleService != false && bModuleApplication != false)
                            {
                                bRunningUnderService = Path.GetFileNameWithoutExtension(serverAppPath).ToLower().IndexOf("service") > 0;
                            }
                            else
                            {
                                bRunningUnderService = !bModuleService;
                            }

                            if (bRunningUnderService)
                            {
                                try
                                {
                                    if (svcController != null)
                                    {
                                        int count;
                                        count = 60;
                                        // Waits up to 60 more seconds for Stopped. If the service
                                        // was already stopped, count stays 60 and nothing is
                                        // logged; 1 to 59 means it stopped during the wait; 0
                                        // means all 60 polls were used, and Main returns without
                                        // starting it.
                                        while (svcController.Status != ServiceControllerStatus.Stopped && count > 0)
                                        {
                                            if (count == 60)
                                                LogCopier.Write("Wait service stopping...");
                                            m_StopEvent.WaitOne(1000, false /* do not exit context */);
                                            svcController.Refresh();
                                            count--;
                                        }

                                        if (count < 60 && count > 0)
                                        {
                                            LogCopier.Write("Service was stopped");
                                        }
                                        else if( count < 60 )
                                        {
                                            LogCopier.Write("After 60 seconds of waiting service is still running. Exit");
                                            return;
                                        }
                                    }

                                    LogCopier.Write("Starting service from command line...");
                                    try
                                    {
                                        // Started from the command line first;
                                        // ServiceController.Start is tried only if the service is
                                        // still not Running after the pause.
                                        WinExec("net start oktellserver", 0);
                                        m_StopEvent.WaitOne(1000, false);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        LogCopier.Write(ex.ToString());
                                    }
                                    if (svcController != null)
                                    {
                                        svcController.Refresh();
                                        try
                                        {
                                            if (svcController.Status != ServiceControllerStatus.Running)
                                            {
                                                LogCopier.Write("Starting service from ServiceController...");
                                                svcController.Start();
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            LogCopier.Write("ServiceController: " + ex.Message);
                                        }
                                        svcController.Refresh();
                                        // Polls up to 30 seconds for Running, then pauses 3 more
                                        // seconds; the final status is not checked further.
                                        int count = 30;
                                        while (svcController.Status != ServiceControllerStatus.Running && count > 0)
                                        {
                                            m_StopEvent.WaitOne(1000, false /* do not exit context */);
                                            svcController.Refresh();
                                            count--;
                                        }
                                        m_StopEvent.WaitOne(3000, false /* do not exit context */);
                                    }

                                }
                                catch (System.Exception ex)
                                {
                                    LogCopier.Write("Unavailable to start service. " + ex.ToString());
                                }
                            }
                            else
                            {
                                LogCopier.Write("Starting application...");
                                // serverAppPath is the path of a running server process found
                                // earlier, the service executable set above, or the default
                                // standalone path.
                                if (File.Exists(serverAppPath))
                                {
                                    Process.Start(serverAppPath);
                                    m_StopEvent.WaitOne(3000, false /* do not exit context */);
                                }
                                else
                                {
                                    // Falls back to the standalone executable in the startup
                                    // folder; if that is also absent, the user sees a message box
                                    // and nothing is started.
                                    string checkpath = Path.Combine(serverAppPath_copy, portableExe);
                                    if (File.Exists(checkpath))
                                        Process.Start(checkpath);
                                    else
                                    {
                                        string russianError = "Файл '" + portableExe + "' не найден.\nПожалуйста перезапустите приложение вручную.";
                                        string.Concat("File '", portableExe, "' not found.\nPlease, run server process manually.");
                                        System.Windows.Forms.MessageBox.Show(russianError);
                                    }
                                }

                                m_StopEvent.WaitOne(3000, false /* do not exit context */);
                            }


                        }
                        catch (System.Exception ex)
                        {
                            LogCopier.Write("Error starting server process. " + ex.ToString());
                        }



                        LogCopier.Write("Done!");
                    }
                }
                catch (System.Exception ex)
                {
                    LogCopier.Write(ex.ToString());
                }
                finally
                {
                    LogCopier.Write("Mutex of copier free");
                    // Releases the copier mutex taken at start so another copier can run; this
                    // runs on every exit from the try, including the early returns.
                    mCopier.ReleaseMutex();
                    mCopier.Close();
                }

            LogCopier.CloseLog();
        }

        /// <summary>
        /// Walks dirpath and each of its subfolders. For every .config file it builds the installed
        /// counterpart by replacing the NewPath text with the startup folder, for example
        /// NewVersion\Sub\a.config to StartupDirectory\Sub\a.config. Files whose names start with
        /// "websock", where IndexOf returns 0, are left out.
        /// </summary>
        private static void UpdateConfigs(string dirpath, string NewPath)
        {
            // current dir
            if (!Directory.Exists(dirpath)) return;

            string[] cfgFiles = Directory.GetFiles(dirpath, "*.config");
            string[] deeperDirs = Directory.GetDirectories(dirpath);
            foreach (string cfgFile in cfgFiles)
            {
                string oldfile = cfgFile.Replace(NewPath, LanvariaApp.StartupDirectory);
                if (Path.GetFileName(oldfile).ToLower().IndexOf("websock") != 0)
                    UpdateConfigurationFile(cfgFile, oldfile);
            }

            // deeper dirs
            foreach (string deepDir in deeperDirs)
            {
                UpdateConfigs(deepDir, NewPath);
            }
        }

        /// <summary>
        /// Merges one config pair inside the new version folder. The new file is renamed to .conf,
        /// the installed file is copied in under the .config name, keys found only in the new file
        /// are added to that copy, and the .conf file is deleted. The result keeps every installed
        /// value and gains the new keys. Does nothing unless both files exist.
        /// </summary>
        private static void UpdateConfigurationFile(string newfile, string oldfile)
        {
            if (!File.Exists(newfile) || !File.Exists(oldfile)) return;

            string tempfile = newfile;
            if (Path.GetExtension(tempfile).ToLower().EndsWith("config"))
            {
                tempfile = Path.ChangeExtension(tempfile, ".conf");
                // Renamed so that the installed copy can take the .config name without overwriting
                // the new file's contents.
                File.Move(newfile, tempfile);
            }
            string fname = Path.ChangeExtension(tempfile, ".config");
            File.Copy(oldfile, fname, true);

            


            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(tempfile);
            
            XmlDocument xodoc = new XmlDocument();
            xodoc.XmlResolver = null;
            xodoc.Load(fname);

            // Top-level nodes include the XML declaration and any comments as well as the root
            // element; each one is walked recursively.
            for (int i = 0; i < xdoc.ChildNodes.Count; i++)
            {
                XmlNode cn = xdoc.ChildNodes[i];
                UpdateConfigurationChildNodes(cn, xodoc);
            }

            // Saved under the .config name in the new version folder, which is the file the update
            // later moves into place.
            xodoc.Save(fname);

            if ( File.Exists(tempfile) )
                File.Delete(tempfile);

            LogCopier.Write("sfu. ... config was joined (" + Path.GetFileName( fname ) +")");
        }


        /// <summary>
        /// Searches the tree under node for add elements that have both key and value. For each key
        /// not found anywhere in odoc, a new add element goes at the end of the first appSettings
        /// element. Keys already present keep their installed value, and nothing is added if odoc
        /// has no appSettings.
        /// </summary>
        private static void UpdateConfigurationChildNodes(XmlNode node, XmlDocument odoc)
        {
            if (node.Name.ToLower() == "add")
            {
                XmlAttribute nattrib = node.Attributes["key"];
                XmlAttribute nattval = node.Attributes["value"];

                if (nattrib != null && nattval != null)
                {
                    string xpath = "";
                    // The search covers the whole document, so a matching add element in any
                    // section counts as present. The key is placed inside single quotes, so a key
                    // that itself contains a single quote makes the expression invalid and
                    // SelectSingleNode throws.
                    xpath = "descendant::add[@key='" + nattrib.Value + "']";

                    XmlNode onode = odoc.DocumentElement.SelectSingleNode(xpath);
                    if (onode == null)
                    {
                        xpath = "descendant::appSettings";
                        onode = odoc.DocumentElement.SelectSingleNode(xpath);
                        if (onode != null)
                        {
                            XmlElement newel = odoc.CreateElement("add");
                            newel.SetAttribute("key", nattrib.Value);
                            newel.SetAttribute("value", nattval.Value);
                            onode.AppendChild(newel);
                        }
                    }
                }
            }
            // Recurses into the children of every node, add elements included.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode cn = node.ChildNodes[i];
                UpdateConfigurationChildNodes(cn, odoc);
            }
        }

    }
}
