/*
 * Holds process-wide application settings and paths. SetApplicationName picks which starter or
 * service config file AppSettings reads. AppSettings and WorkDirectory both cache their first
 * result, so the name must be set before either is read. Config lookups try the running
 * executable's own appSettings first and fall back to the chosen file, while WorkDirectory comes
 * from WORK_ROOTDIR, then a type-driven default, then the startup path.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace lanvaria.Objects
{
  /// <summary>
  /// Класс работы с приложением
  /// </summary>
  public class LanvariaApp
  {
    private LanvariaApp() { }

    #region private vars
    /// <summary>
    /// Both values steer which config file AppSettings reads and the ProgramData and user folder
    /// paths; both default to Client.
    /// </summary>
    private static string m_ApplicationName = "Client";
    private static string m_ApplicationSubDir = "Client";
    #endregion

    #region public properties
    /// <summary>
    /// Возвращает имя текущего приложения 
    /// </summary>
    public static string ApplicationName
    {
      get { return m_ApplicationName; }
    }
    /// <summary>
    /// Возвращает подкаталог для файлов логов и конфигурации текущего приложения 
    /// </summary>
    public static string ApplicationSubDir
    {
      get { return m_ApplicationSubDir; }
    }
    #endregion

    #region public methods
    /// <summary>
    /// Set application type. Client, Server or other specified name. Uses for creating log files.
    /// </summary>
    /// <param name="appname">Application name</param>
    /// <param name="subdir">Application Subdirectory , default "Client"</param>
    public static void SetApplicationName(string appname, string subdir)
    {
      m_ApplicationName = appname;
      m_ApplicationSubDir = subdir;
    }


    /// <summary>
    /// Reset paths cached, especially useful after RootDirType changed. 
    /// </summary>
    public static void ResetPaths()
    {
      // Clears only the work directory cache and its type; AppSettings stays as first loaded.
      m_WorkDirectory = "";
      m_DefaultWorkDirType = 1;
    }
    #endregion

    #region readable config from .exe.config
    private static object m_cfgHashLock = new Object();

    private static NameValueCollection m_AppSettings = null;
    /// <summary>
    /// Loads once under a lock. Server names choose the service config, and client names choose the
    /// new starter config or, if it is absent, the old one. Any other name falls back on the
    /// subdirectory; an unmatched subdirectory leaves the path as the bare directory, which
    /// File.Exists rejects, so the collection stays empty. Every add element in the file is read
    /// wherever it sits, a later duplicate key overwrites an earlier one, and entries missing a key
    /// or value are skipped.
    /// </summary>
    public static NameValueCollection AppSettings
    {
      get
      {
        lock (m_cfgHashLock)
        {
          if (m_AppSettings == null)
          {
            m_AppSettings = new NameValueCollection();
            //check current exe
            string filename = StartupDirectory;
            switch (m_ApplicationName)
            {
              case "Server":
              case "ServerExt":
                filename = Path.Combine(filename, "lanvaria.ServerService.exe.config");
                break;
              case "Client":
              case "ClientExt":
                filename = Path.Combine(filename, "lanvaria.ClientStarter4.exe.config");
                if (!File.Exists(filename))
                  filename = Path.Combine(StartupDirectory, "lanvaria.ClientStarter.exe.config");
                break;
              default:
                switch (m_ApplicationSubDir)
                {
                  case "Server":
                    filename = Path.Combine(filename, "lanvaria.ServerService.exe.config");
                    break;
                  case "Client":
                    filename = Path.Combine(filename, "lanvaria.ClientStarter4.exe.config");
                    if (!File.Exists(filename))
                      filename = Path.Combine(StartupDirectory, "lanvaria.ClientStarter.exe.config");
                    break;
                }
                break;
            }
            if (File.Exists(filename))
            {
              XmlTextReader xml = null;
              try
              {
                xml = new XmlTextReader(filename);
                xml.WhitespaceHandling = WhitespaceHandling.None;
                while (!xml.EOF)
                {
                  xml.Read();
                  if (xml.EOF) break;
                  if (xml.NodeType == XmlNodeType.Element && xml.Name == "add")
                  {
                    string key = xml.GetAttribute("key");
                    string value = xml.GetAttribute("value");
                    if (key != null && value != null)
                    {
                      m_AppSettings[key] = value;
                    }
                  }
                }
              }
              finally
              {
                if (xml != null)
                {
                  xml.Close();
                }
              }
            }
          }
          return m_AppSettings;
        }
      }
    }
    #endregion

    #region remap of settings exe/dll
    private static string GetConfigurationSetting(string key)
    {
      // Empty and missing values both fall through to the chosen file.
      string rslt = ConfigurationManager.AppSettings[key];
      if (rslt == "" || rslt == null)
        rslt = AppSettings.Get(key);
      return rslt;
    }
    #endregion

    #region locations

    private static string m_WorkDirectory = "";
    private static object m_LoadLock = new object();
    /// <summary>
    /// Double-checked lock in which "" marks the value as not yet loaded. Trailing backslashes are
    /// trimmed, e.g. C:\Work\ becomes C:\Work.
    /// </summary>
    public static string WorkDirectory
    {
      get
      {
        if (m_WorkDirectory != "") return m_WorkDirectory;
        lock (m_LoadLock)
        {
          if (m_WorkDirectory != "") return m_WorkDirectory;
          string key = "WORK_ROOTDIR";
          string value = GetConfigurationSetting(key);
          if (value == "" || value == null)
            value = GetDefaultWorkDirectory();
          if (value == "" || value == null)
            value = Application.StartupPath;
          m_WorkDirectory = value.TrimEnd(new char[] { '\\' });
          return m_WorkDirectory;
        }
      }
    }
    private static int m_DefaultWorkDirType = 1;
    private static string GetDefaultWorkDirectory()
    {
      try
      {
        string key = "WORK_ROOTDIR_TYPE";
        string value = GetConfigurationSetting(key);
        // A value that fails to parse is ignored and the previous type is kept.
        if (value != null && value != string.Empty)
          m_DefaultWorkDirType = int.Parse(value);
      }
      catch { }
      switch (m_DefaultWorkDirType)
      {
        case 0: return Application.StartupPath;
        // Directory of the assembly that holds this class, which can differ from the startup path.
        case 1: return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // For example, CommonApplicationData plus "Lanvaria" plus the subdirectory gives
        // ...\\Lanvaria\\Client for the default subdir.
        case 2: // ProgramData
          string path = "";
          path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
          path = System.IO.Path.Combine(path, "Lanvaria");
          path = System.IO.Path.Combine(path, m_ApplicationSubDir);
          return path;
        case 3: // User 
          path = "";
          path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
          path = System.IO.Path.Combine(path, "Lanvaria");
          path = System.IO.Path.Combine(path, m_ApplicationSubDir);
          return path;
      }
      // Unknown types return an empty string, so WorkDirectory falls back to the startup path.
      return "";
    }

    /// <summary>
    /// Возвращает полный путь к каталогу сборки, содержащей класс. 
    /// </summary>
    public static string AssemblyDirectory
    {
      get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
    }

    public static string StartupDirectory
    {
      get { return Application.StartupPath; }
    }

    public static string Root
    {
      // Root of the startup path, e.g. C:\ for a program on drive C.
      get { return Path.GetPathRoot(StartupDirectory); }
    }
    public static string TempDirectory
    {
      get { return Path.Combine(WorkDirectory, "Temp"); }
    }
    public static string PluginDirectory
    {
      get { return Path.Combine(WorkDirectory, "Plugins"); }
    }
    /// <summary>
    /// Мои документы для текущего профиля пользователя
    /// </summary>
    public static string MyDocuments
    {
      get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
    }
    #endregion
  }
}
