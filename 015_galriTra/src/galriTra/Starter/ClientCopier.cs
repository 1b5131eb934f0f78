/*
 * Runs as a one-shot updater: it closes any running client starter, moves newly delivered files
 * from the work directory's LiveUpdate folder into the startup directory, and launches the starter
 * again. Two named global mutexes serialize this, and both names end with a terminal address read
 * from the current user's registry. The first mutex guards the kill phase and the second guards
 * the move-and-launch phase. Every step is logged through LogCopier, which lazily builds one
 * LogObject whose folder and file prefix can be overridden by a config file beside the executable.
 * LogObject opens a dated file on its first write and opens a new one whenever the calendar day
 * changes.
 */
using Microsoft.Win32;
using lanvaria.LogServer.Object;
using lanvaria.Objects;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace galriTra.Starter
{
  /// <summary>
  /// Static front for one shared LogObject; Write prefixes each line with the time and a padded
  /// thread id, and CloseLog must run last so the closing banner is written.
  /// </summary>
  public class LogCopier
  {
    /// <summary>
    /// Created on the first Write and set back to null by CloseLog, so a Write after CloseLog
    /// builds a new LogObject and writes a new start banner.
    /// </summary>
    static LogObject m_Log = null;
    private LogCopier() { }

    private static readonly object m_LockObject = new object();
    /// <summary>
    /// Defaults passed to SetDirs for the root folder, subfolder and file prefix; the three
    /// m_Config names below are the appSettings keys that may replace them.
    /// </summary>
    private static string m_BaseRoot = "Log";
    private static string m_BaseSubDir = "Copier";
    private static string m_BasePrefix = "cpr_";
    private static string m_ConfigRoot = "LOG_root";
    private static string m_ConfigSubDir = "LOG_copier";
    private static string m_ConfigPrefix = "LOGpref_copier";

    private static int GetCurrentThreadId()
    {
      return Thread.CurrentThread.ManagedThreadId;
    }

    static public void Write(string Text)
    {
      // The static lock covers both the lazy creation and the write, so two threads cannot build
      // two LogObject instances.
      lock (m_LockObject)
      {
        if (m_Log == null)
        {
          m_Log = new LogObject();
          m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
        }
        string thread = GetCurrentThreadId().ToString();
        // Right-aligns the id in seven characters, e.g. id 12 becomes five spaces then "12"; ids
        // of seven or more digits pass unchanged.
        if (thread.Length < 7) thread = new string(' ', 7 - thread.Length) + thread;
        string time = DateTime.Now.ToString("HH:mm:ss:fff");
        // Calls the format overload directly, so LogObject.WriteThreads has no effect here and the
        // thread column is always present.
        m_Log.Write("{0} {1}   {2}", new object[] { time, thread, Text });
      }
    }

    public static void CloseLog()
    {
      if (m_Log != null)
      {
        m_Log.CloseLog();
        m_Log = null;
      }
    }
  }


}

namespace lanvaria.LogServer.Object
{
    /// <summary>
    /// Appends formatted lines to a daily log file; SetDirs must run before the first Write, since
    /// OpenLog builds the path from the fields it sets.
    /// </summary>
    public class LogObject
    {
      private System.IO.StreamWriter m_LogWriter = null;
      /// <summary>
      /// Date of the open file; MinValue makes the first Write see a day change and open the file.
      /// </summary>
      private System.DateTime m_LogDateTime = System.DateTime.MinValue;
      private object m_LockObject = new object();
      private string m_BaseRoot = ""; 
      private string m_BaseSubDir = ""; 
      private string m_BasePrefix = "";
      private bool m_WriteThreads = true;
      /// <summary>
      /// Context setting; Write Thread Ids in log record or not
      /// </summary>
      public bool WriteThreads {
        get { return m_WriteThreads; }
        set { m_WriteThreads = value; }
      }
      /// <summary>
      /// Key/value pairs read by LoadFrom from the chosen config file; only SetDirs reads them.
      /// </summary>
      private System.Collections.Hashtable appsettings = new System.Collections.Hashtable();
      public LogObject()
      {
      }

      /// <summary>
      /// Fills appsettings from every appSettings element in the file: add inserts a key only if it
      /// is absent, so the first value of a duplicate wins; remove deletes a key; clear empties the
      /// table; any other element ends that section. When the file does not exist it returns false
      /// without reading, after the table has already been cleared.
      /// </summary>
      private bool LoadFrom(string path)
      {
        appsettings.Clear();
        if (!System.IO.File.Exists(path)) return false;
        System.Xml.XmlTextReader xml = new System.Xml.XmlTextReader(path);
        xml.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
        while (!xml.EOF)
        {
          xml.Read();
          // find root
          while (!xml.EOF && xml.NodeType != System.Xml.XmlNodeType.Element) xml.Read();
          if (xml.Name == "appSettings")
          {
            xml.Read(); // move into appSettings
                        // now process appSettings
            while (!xml.EOF)
            {
              // move to element
              while (!xml.EOF && xml.NodeType != System.Xml.XmlNodeType.Element) xml.Read();

              if (xml.Name == "add")
              {
                string key = xml.GetAttribute("key");
                string value = xml.GetAttribute("value");
                if (!appsettings.Contains(key)) appsettings.Add(key, value);
              }
              else if (xml.Name == "remove")
              {
                string key = xml.GetAttribute("key");
                if (appsettings.Contains(key))
                  appsettings.Remove(key);
              }
              else if (xml.Name == "clear") appsettings.Clear();
              else break;
              xml.Read();
            }
          }
        }
        xml.Close();
        return true;
      }


      /// <summary>
      /// Picks the best-ranked .config file in the startup directory and sets the default root,
      /// subfolder and prefix. The picked file then overrides each of them when its key holds a
      /// non-empty value.
      /// </summary>
      public void SetDirs(string root, string sub, string pref, string croot, string csub, string cpref)
      {
        // 1. searching for config files
        string[] configs = System.IO.Directory.GetFiles(lanvaria.Objects.LanvariaApp.StartupDirectory, "*.config");
        string configfound = "";
        // A lower number wins and 7 means nothing found yet. The ranking checks clientstarter4
        // before clientstarter because the first name contains the second.
        int cfgprio = 7;
        for (int i = 0; i < configs.Length; i++)
        {
          string filename = configs[i];
          string fnlow = System.IO.Path.GetFileName(filename).ToLower();
          int pcs = 7;
          if (fnlow.IndexOf("clientstarter4") >= 0) pcs = 1;
          else if (fnlow.IndexOf("clientstarter") >= 0) pcs = 2;
          else if (fnlow.IndexOf("serverservice") >= 0) pcs = 3;
          else if (fnlow.IndexOf("serverform") >= 0) pcs = 4;
          else if (fnlow.IndexOf("lanvaria") >= 0) pcs = 5;
          else pcs = 6;
          // The strict comparison keeps the first file of a given rank; e.g. files ranked 3 and
          // then 1 leave the rank-1 file chosen.
          if (cfgprio > pcs)
          {
            cfgprio = pcs;
            configfound = filename;
          }
        }

        m_BaseRoot = System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.WorkDirectory, root);
        m_BaseSubDir = sub; 
        m_BasePrefix = pref;

        // Rank 6 (a .config with none of the listed names) and rank 7 (no .config at all) skip
        // loading and keep the defaults.
        if (cfgprio < 6 && LoadFrom(configfound))
        {
          // if root exists and is valid
          string rootConfig = appsettings[croot] as string;
          if (rootConfig != null && rootConfig != string.Empty)
            m_BaseRoot = System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.WorkDirectory, rootConfig);

          string subConfig = appsettings[csub] as string;
          if (subConfig != null && subConfig != string.Empty)
            m_BaseSubDir = subConfig;

          string prefConfig = appsettings[cpref] as string;
          if (prefConfig != null && prefConfig != string.Empty)
            m_BasePrefix = prefConfig;
        }
      }

      /// <summary>
      /// Builds the log path and returns a new appending writer, but only while no writer is held;
      /// otherwise it returns null. Write closes the old writer first, so its call always takes the
      /// open branch.
      /// </summary>
      public System.IO.StreamWriter OpenLog()
      {
        lock (m_LockObject)
        {
          System.DateTime now = DateTime.Now;
          if (m_LogWriter == null)
          {
            string root = m_BaseRoot;
            string sub = m_BaseSubDir;
            string pref = m_BasePrefix;
            string dir = System.IO.Path.Combine(System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.WorkDirectory, root), sub);
            // A root that contains a drive colon is combined directly with the subfolder;
            // otherwise WorkDirectory is put in front of it.
            if (root.IndexOf(":") >= 0)
              dir = System.IO.Path.Combine(root, sub);

            if (!System.IO.Directory.Exists(dir))
              System.IO.Directory.CreateDirectory(dir);
            // The file name is the prefix, the date as yyyy-MM-dd, and .log, so each day gets its
            // own file and reopening on the same day appends to it.
            string filename = System.IO.Path.Combine(dir, pref + now.ToString("yyyy-MM-dd") + ".log");
            return new System.IO.StreamWriter(filename, true, System.Text.Encoding.Default);
          }
          return null;
        }
      }

      /// <summary>
      /// Writes a closing banner and releases the writer; the lock is reentrant, so Write can call
      /// this while it already holds the lock.
      /// </summary>
      public void CloseLog()
      {
        lock (m_LockObject)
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
      /// Formats one line as time, optional padded thread id, sender and message; any exception is
      /// swallowed so logging never breaks the caller.
      /// </summary>
      public void Write(string Sender, string Message)
      {
        try
        {
          string thread = GetCurrentThreadId().ToString();
          if (thread.Length < 7) thread = new string(' ', 7 - thread.Length) + thread;
          string time = DateTime.Now.ToString("HH:mm:ss:fff");
          if (m_WriteThreads)
            Write("{0} {1}   {2} - {3}", new object[] { time, thread, Sender, Message });
          else
            Write("{0}   {1} - {2}", new object[] { time, Sender, Message });
        }
        catch { }
      }

      static private int GetCurrentThreadId()
      {
        return System.Threading.Thread.CurrentThread.ManagedThreadId;
      }

      public void Write(string Message)
      {
        try
        {
          string thread = GetCurrentThreadId().ToString();
          if (thread.Length < 7) thread = new string(' ', 7 - thread.Length) + thread; 
          string time = DateTime.Now.ToString("HH:mm:ss:fff");
          if (m_WriteThreads)
            Write("{0} {1}   {2}", new object[] { time, thread, Message });
          else
            Write("{0}   {1}", new object[] { time, Message });
        }
        catch { }
      }

      /// <summary>
      /// Checks the day outside the lock and again inside it, so only one thread rotates the file
      /// when the date changes. Rotation closes the old file, opens the new one and writes a start
      /// banner. Each line is then written and flushed under a lock on the writer itself, and every
      /// failure, including a missing writer, is swallowed.
      /// </summary>
      public void Write(string formatted, object[] args)
      {
        DateTime now;
        try
        {
          now = DateTime.Now;
          if (m_LogDateTime.Date.CompareTo(now.Date) != 0) {
            lock (m_LockObject)
            {
              if (m_LogDateTime.Date.CompareTo(now.Date) != 0)
              {
                CloseLog();
                m_LogWriter = OpenLog();
                // Storing the full time is fine because only its Date part is compared.
                m_LogDateTime = now;
                m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                m_LogWriter.WriteLine("-------------- Log started -----------------------------------------------------------------");
                m_LogWriter.WriteLine("--------------------------------------------------------------------------------------------");
                m_LogWriter.Flush();
              }
            }
          }
          lock(m_LogWriter) {
            m_LogWriter.WriteLine(formatted, args);
            m_LogWriter.Flush();
          }
        } catch { }
      }
    }

}

namespace galriTra.Starter
{
  /// <summary>
  /// Entry point that shuts down a running starter, installs the updated files and restarts it.
  /// </summary>
  public class StarterCopier
  {
    private StarterCopier()
    {
    }

    /// <summary>
    /// Reads the named DWORD under the HKLM PerfProc\Performance key, creating the key if it is
    /// absent, and sets the value to 0 when it holds a positive int; other types and 0 are left
    /// alone. It is called only after process enumeration throws, before that enumeration is
    /// retried. Errors are logged and the key is closed.
    /// </summary>
    protected static void RegistryCheck_DisablePerformanceCounters() {
      object countersPath = null;
      Microsoft.Win32.RegistryKey DisablePerfCountersKey = null;
      try {
        string keyname = "Disable Performance Counters";
        DisablePerfCountersKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\PerfProc\Performance");
        if (DisablePerfCountersKey != null) {
          countersPath = DisablePerfCountersKey.GetValue(keyname, 0);
          if (countersPath is int && (int)countersPath > 0)
            DisablePerfCountersKey.SetValue(keyname, 0);
          DisablePerfCountersKey.Close();
        }
      } catch(Exception xe) {
        LogCopier.Write(@"RegistryCheck_DisablePerformanceCounters. " + xe.ToString());
        if(DisablePerfCountersKey!=null)
          DisablePerfCountersKey.Close();
      }
    }


    [STAThread]
    static void Main()
    {
      // Must run before any LanvariaApp path or config read, because those values are cached.
      lanvaria.Objects.LanvariaApp.SetApplicationName("ClientExt", "Client");
      string sProcName = "lanvaria.ClientStarter4"; // ClientStarter4
      string sProcName_old = "lanvaria.ClientStarter"; // ClientStarter
      string sExeName = sProcName + ".exe";
      string sExeName1 = sProcName_old + ".exe";

      string sExeFile = "";
      string sBasePath = lanvaria.Objects.LanvariaApp.StartupDirectory;

      Microsoft.Win32.RegistryKey keyLan = null;
      // Default suffix for both mutex names, used when the registry value is missing or cannot be
      // read.
      string sRootTerminalAddress = "__Main";
      try
      {
        keyLan = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\__root");
        if (keyLan != null)
        {
          // The value name includes the startup directory, so each install path can have its own
          // terminal address and therefore its own mutexes.
          sRootTerminalAddress = (string)keyLan.GetValue(string.Format("TerminalAddress_{0}", lanvaria.Objects.LanvariaApp.StartupDirectory), "__Main");
          keyLan.Close();
        }
      }
      catch (Exception xe)
      {
        LogCopier.Write("Registry\n" + xe.ToString());
        if(keyLan!=null)
          keyLan.Close();
      }

      LogCopier.Write("Starting ClientCopier FW40...");
      LogCopier.Write("Performing via CLR version " + Environment.Version.ToString());


      LogCopier.Write("Mutex obtain...");
      bool mutexCreated = false;
      // Requests initial ownership; mutexCreated is false when another process already created the
      // mutex, and only then does this process wait up to 10 seconds.
      System.Threading.Mutex mutex = new System.Threading.Mutex(true,"Global\\galriTra_" + sRootTerminalAddress, out mutexCreated);
      // Holds only the creation result, so even if the following wait succeeds, the kill branch
      // still runs whenever the mutex already existed.
      bool PermitionGrant7 = mutexCreated;
      if (!mutexCreated)
      {
        try
        {
          // WaitOne can throw AbandonedMutexException if the previous owner exited without
          // releasing the mutex; this is ignored.
          mutex.WaitOne(10000, true);
        }
        catch { }
      }
      try
      {
        if (!PermitionGrant7)
        {
          LogCopier.Write("10 sec waiting - mutex still busy. Should kill process.");
          System.Diagnostics.Process[] processes;
          System.Diagnostics.Process[] processes1 = null;
          try
          {
            // When the process list cannot be read, the registry value is reset and the call is
            // retried once; a second failure is not caught here.
            processes = System.Diagnostics.Process.GetProcessesByName(sProcName);
          }
          catch (System.InvalidOperationException isp)
          {
            LogCopier.Write(@"Error getting process list. (" + isp.Message + "). Should attempt correcting registry key in HKLM section, preventing normal function performing.");
            RegistryCheck_DisablePerformanceCounters();
            processes = System.Diagnostics.Process.GetProcessesByName(sProcName);
          }
          try
          {
            processes1 = System.Diagnostics.Process.GetProcessesByName(sProcName_old);
          }
          catch (System.InvalidOperationException isp)
          {
            LogCopier.Write(@"Error getting process list. (" + isp.Message + "). Should attempt correcting registry key in HKLM section, preventing normal function performing.");
            RegistryCheck_DisablePerformanceCounters();
            processes1 = System.Diagnostics.Process.GetProcessesByName(sProcName_old);
          }

          // Concatenates both lists; e.g. 2 new-name processes and 1 old-name process give an
          // array of 3, with the old-name process at index 2.
          System.Diagnostics.Process[] whProcesses = new System.Diagnostics.Process[processes1.Length + processes.Length];
          for (int i = 0; i < processes.Length; i++) whProcesses[i] = processes[i];
          for (int i = 0; i < processes1.Length; i++) whProcesses[i + processes.Length] = processes1[i];

          LogCopier.Write("processes.Length = " + whProcesses.Length);
          foreach (System.Diagnostics.Process p in whProcesses)
          {
            try
            {
              // Only processes with the new starter name are closed; old-name processes are
              // counted in the log but left running.
              if (p.ProcessName.ToLower() == sProcName.ToLower())
              {
                System.Diagnostics.ProcessModule proc = p.MainModule;
                // Remembers the executable path of the closed starter so the same file can be
                // relaunched later; when several processes match, the last one wins.
                sExeFile = proc.FileName;
                LogCopier.Write("process id = " + p.Id.ToString() + ", exited = " + p.HasExited);
                if (!p.HasExited)
                {
                  // Tries to close the main window first and kills the process at once if no
                  // window took the close message. It then waits up to 5 seconds and kills the
                  // process if it is still running.
                  if (!p.CloseMainWindow() && !p.HasExited)
                  {
                    p.Kill();
                    LogCopier.Write("Killing starter process ( 1 )");
                  }
                  if (!p.HasExited && !p.WaitForExit(5000))
                  {
                    p.Kill();
                    LogCopier.Write("Killing starter process ( 2 )");
                  }
                }
              }
            }
            catch (Exception xe)
            {
              LogCopier.Write("Error closing starter process, Handle = " + p.Handle.ToString() + "\n" + xe.ToString());
            }
          }
          LogCopier.Write("Mutex obtain (again)...");
          try {
            // The result is not checked afterwards; the finally block below releases and closes
            // the mutex either way.
            PermitionGrant7 = mutex.WaitOne(10000, true);
          } catch { }
        }
        else
          LogCopier.Write("Success");
      }
      finally
      {
        LogCopier.Write("Wait for unloading...");
        // Gives the closed processes three seconds to release their files before the move phase.
        System.Threading.Thread.Sleep(3000);
        LogCopier.Write("Free Mutex...");
        try
        {
          // ReleaseMutex throws ApplicationException when this thread does not own the mutex, e.g.
          // when both waits timed out; that case is ignored.
          mutex.ReleaseMutex();
        }
        catch (ApplicationException) { }
        mutex.Close();
        LogCopier.Write("Success");
      }

      LogCopier.Write("lanvaria.Client not loaded");
      LogCopier.Write("MutexMove obtain...");
      // The second mutex serializes the move and the launch; unlike the first, its wait result
      // decides whether this phase runs.
      Mutex ClientMover = new System.Threading.Mutex(true, "Global\\galriTraMovier_" + sRootTerminalAddress, out mutexCreated);
      PermitionGrant7 = mutexCreated;
      if (!mutexCreated)
      {
        try
        {
          PermitionGrant7 = ClientMover.WaitOne(10000, true);
        }
        catch { }
      }
      
      if (PermitionGrant7)
      {
        LogCopier.Write("Success");
        int nReadyCount = 0;
        // Counts the two required files, the new-name executable and its config. Example: if the
        // executable is moved (ready 1) and the config is missing (need 1), the loop ends. A move
        // that throws changes neither count, so ready stays below need and the pass repeats, up to
        // 10 passes one second apart.
        int nNeedCount = 2;
        int maxwaitCounter = 10;
        try
        {
          while (nReadyCount < nNeedCount && maxwaitCounter > 0)
          {
            System.Threading.Thread.Sleep(1000);
            nReadyCount = 0;
            nNeedCount = 2;
            string sLiveUpdatePath = System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.WorkDirectory, "LiveUpdate");
            string sClientPath = lanvaria.Objects.LanvariaApp.StartupDirectory;
            try
            {
              string sFromFile = System.IO.Path.Combine(sLiveUpdatePath, sExeName);
              string sDestFile = System.IO.Path.Combine(sClientPath, sExeName);
              LogCopier.Write("Attempting to move starter executable file FW4 (.exe) ...");
              if (System.IO.File.Exists(sFromFile))
              {
                if (System.IO.File.Exists(sDestFile))
                  System.IO.File.Delete(sDestFile);
                System.IO.File.Move(sFromFile, sDestFile);
                LogCopier.Write("Success");
                nReadyCount++;
              }
              else
              {
                // Both counts start again on every pass, so a file moved on an earlier pass is
                // no longer needed and a file that failed to move is tried again.
                nNeedCount--;
                LogCopier.Write("File not found.");
              }
            }
            catch (Exception exMV)
            {
              LogCopier.Write("Error moving starter executable file,\n" + exMV.ToString());
            }

            try
            {
              // Old-name files are moved when present but never change either count.
              string sFromFile = System.IO.Path.Combine(sLiveUpdatePath, sExeName1);
              string sDestFile = System.IO.Path.Combine(sClientPath, sExeName1);
              LogCopier.Write("Attempting to move starter executable file FW1.1 (.exe) ...");
              if (System.IO.File.Exists(sFromFile))
              {
                if (System.IO.File.Exists(sDestFile))
                  System.IO.File.Delete(sDestFile);
                System.IO.File.Move(sFromFile, sDestFile);
                LogCopier.Write("Success");
              }
              else
              {
                LogCopier.Write("File not found.");
              }
            }
            catch (Exception exMV)
            {
              LogCopier.Write("Error moving starter executable file,\n" + exMV.ToString());
            }



            try
            {
              string sFromFile = System.IO.Path.Combine(sLiveUpdatePath, sExeName + ".config");
              string sDestFile = System.IO.Path.Combine(sClientPath, sExeName + ".config");
              LogCopier.Write("Attempting to move configuration file FW4 (.config) ...");
              if (System.IO.File.Exists(sFromFile))
              {
                if (System.IO.File.Exists(sDestFile))
                  System.IO.File.Delete(sDestFile);
                System.IO.File.Move(sFromFile, sDestFile);
                LogCopier.Write("Success");
                nReadyCount++;
              }
              else
              {
                nNeedCount--;
                LogCopier.Write("File not found.");
              }
            }
            catch (Exception exMV)
            {
              LogCopier.Write("Error moving configuration file,\n" + exMV.ToString());
            }

            try
            {
              string sFromFile = System.IO.Path.Combine(sLiveUpdatePath, sExeName1 + ".config");
              string sDestFile = System.IO.Path.Combine(sClientPath, sExeName1 + ".config");
              LogCopier.Write("Attempting to move configuration file FW1.1 (.config) ...");
              if (System.IO.File.Exists(sFromFile))
              {
                if (System.IO.File.Exists(sDestFile))
                  System.IO.File.Delete(sDestFile);
                System.IO.File.Move(sFromFile, sDestFile);
                LogCopier.Write("Success");
              }
              else
              {
                LogCopier.Write("File not found.");
              }
            }
            catch (Exception exMV)
            {
              LogCopier.Write("Error moving configuration file,\n" + exMV.ToString());
            }
            LogCopier.Write("Move result: succeed " + nReadyCount.ToString() + ", totally have to move " + nNeedCount.ToString());
            maxwaitCounter--;
            if(nReadyCount<nNeedCount && maxwaitCounter>0)
              LogCopier.Write("Attempting again...");
            
            // move all files
            if (System.IO.Directory.Exists(sLiveUpdatePath))
            {
              string[] filenames = System.IO.Directory.GetFiles(sLiveUpdatePath);
              for (int i = 0; i < filenames.Length; i++)
              {
                string filename = System.IO.Path.GetFileName(filenames[i]);
                bool suppressErrors = false;
                // Move errors for these two executables are not logged.
                if (filename.ToLower() == "lanvaria.clientcopier.exe" 
                    || filename.ToLower() == "lanvaria.clientcopier4.exe")
                {
                  suppressErrors = true;
                }
                string from = filenames[i];
                string dest = System.IO.Path.Combine(sClientPath, filename);
                try
                {
                  if (System.IO.File.Exists(dest))
                    System.IO.File.Delete(dest);
                  System.IO.File.Move(from, dest);
                  LogCopier.Write("Successfully moved '" + filename + "'");
                }
                catch (Exception exf) { if (!suppressErrors) LogCopier.Write("Error moving '" + filename + "'\n" + exf.ToString()); }
              }
            }

          }
          System.Threading.Thread.Sleep(2000);
          try
          {
            LogCopier.Write("Launching lanvaria.Client...");
            // Launch order is the path of the closed starter, then the new-name file, then the
            // old-name file in the startup directory; if none exists, a message box tells the user
            // to restart manually.
            if (System.IO.File.Exists(sExeFile))
            {
              System.Diagnostics.Process.Start(sExeFile);
              LogCopier.Write("Success launch same file");

            }
            else
            {

              string fileFW40 = System.IO.Path.Combine(sBasePath, sExeName);
              string fileFW11 = System.IO.Path.Combine(sBasePath, sExeName1);
              if (System.IO.File.Exists(fileFW40))
              {
                System.Diagnostics.Process.Start(fileFW40);
                LogCopier.Write("Success launch 4.0");
              }
              else
              if (System.IO.File.Exists(fileFW11))
              {
                System.Diagnostics.Process.Start(fileFW11);
                LogCopier.Write("Success launch 1.1");
              }
              else
              {
                LogCopier.Write("File not found '" + sExeName + "'");
                string msg = @"Не могу найти файл «" + sExeName + "».\nПожалуйста перезапустите приложение вручную.";
                System.Windows.Forms.MessageBox.Show(msg);
              }
            }
          }
          catch (Exception xe)
          {
            LogCopier.Write("Error launching starter process,\n" + xe.ToString());
          }
        }
        catch (Exception xe)
        { LogCopier.Write(xe.ToString()); }
        finally
        {
          LogCopier.Write("Free mutexmove...");
          // Reached only when the mutex was obtained, so this thread owns it.
          ClientMover.ReleaseMutex();
          ClientMover.Close();
          LogCopier.Write("Success");
        }
      }
      else
        LogCopier.Write("Cannot obtain mutex");

      // Writes the closing banner; every LogCopier.Write above must come before this call.
      LogCopier.CloseLog();
    }
  }

}
