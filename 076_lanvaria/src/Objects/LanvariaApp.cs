/*
 * Finds and caches the folders that the client and server programs use, and reads key/value
 * settings for them from a config file beside the executable. A caller sets the program name and
 * subfolder first with SetApplicationName. The name picks which config file AppSettings parses,
 * and the subfolder ends the shared or per-user data paths. WorkDirectory asks
 * GetConfigurationSetting for a root folder; that method tries the running process's own
 * configuration and then the parsed file. If no root is set, WorkDirectory falls back to
 * GetDefaultWorkDirectory and then to the startup folder. The settings collection and the work
 * folder are each computed once under a lock and then reused, and TempDirectory and
 * PluginDirectory are built on the work folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;
using Microsoft.Win32;

namespace lanvaria.Objects
{

    /// <summary>
    /// Класс служит для получения текущих путей приложения.
    /// 
    /// В папке с приложением (StartupDirectory) может располагаться файл "lanvaria.ClientStarter.exe.config"
    /// или "lanvaria.ServerService.exe.config", в котором задан ключ "WORK_ROOTDIR".
    /// 
    /// Если ключ не задан, то WorkDirectory определяется ключом "WORK_ROOTDIR_TYPE".
    /// </summary>
    public class LanvariaApp
    {
        /// <summary>
        /// Private and empty, so code outside the class cannot create instances; every member is
        /// static.
        /// </summary>
        private LanvariaApp()
        {
        }

        /// <summary>
        /// Default used when SetApplicationName is never called; AppSettings matches it against
        /// "Server", "ServerExt", "Client" and "ClientExt" to pick the config file.
        /// </summary>
        private static string m_ApplicationName = "Client";
        /// <summary>
        /// Consulted by AppSettings only when the name matches none of those four, and appended to
        /// the shared or per-user data folder by GetDefaultWorkDirectory types 2 and 3.
        /// </summary>
        private static string m_ApplicationSubDir = "Client";

        /// <summary>
        /// Имя приложения 'Client' или 'Server'
        /// </summary>
        public static string ApplicationName
        {
            get { return m_ApplicationName;  }
        }
        /// <summary>
        /// Подпапка для приложения 'Client' или 'Server'
        /// </summary>
        public static string ApplicationSubDir
        {
            get { return m_ApplicationSubDir; }
        }


        /// <summary>
        /// Задает имя приложения и его подпапку
        /// </summary>
        public static void SetApplicationName(string appname, string subdir)
        {
            // Later reads depend on these values, but AppSettings and WorkDirectory keep what they
            // computed first, so this must run before either is read.
            m_ApplicationName = appname;
            m_ApplicationSubDir = subdir;
        }

        /// <summary>
        /// Clears the cached work folder and sets the folder type back to 1, so the next
        /// WorkDirectory read recomputes it; the AppSettings collection is not cleared and keeps
        /// what it read first.
        /// </summary>
        public static void ResetPaths()
        {
            m_WorkDirectory = "";
            // Type 1 is what GetDefaultWorkDirectory uses when WORK_ROOTDIR_TYPE is missing or
            // cannot be parsed.
            m_DefaultWorkDirType = 1;
        }

        /// <summary>
        /// Guards the one-time build of m_AppSettings, where null means the file has not been read
        /// yet.
        /// </summary>
        static object m_cfgHashLock = new object();
        static NameValueCollection m_AppSettings = null;
        

        /// <summary>
        /// Built on the first read from the config file that matches the program name, then the
        /// same instance is returned on every later read; with no matching name or no file it stays
        /// empty.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection AppSettings
        {
            get
            {
                lock (m_cfgHashLock)
                {
                    if( m_AppSettings == null )
                    {
                        // Assigned before parsing starts, so if the file throws partway, the
                        // exception leaves the getter but later reads return the entries added so
                        // far instead of reading the file again.
                        m_AppSettings = new NameValueCollection();

                        // Starts as the folder itself; if no case below matches, it stays a
                        // directory path, File.Exists returns false for it and the collection
                        // remains empty.
                        string cfgfile = StartupDirectory;
                        // Example: SetApplicationName("ServerExt", "Server") picks the
                        // ServerService config; ("Other", "Client") falls through to the subfolder
                        // switch and picks the ClientStarter config.
                        switch (m_ApplicationName)
                        {
                            case "Server":
                            case "ServerExt":
                                cfgfile = System.IO.Path.Combine( cfgfile, "lanvaria.ServerService.exe.config");
                                break;
                            case "Client":
                            case "ClientExt":
                                cfgfile = System.IO.Path.Combine( cfgfile, "lanvaria.ClientStarter.exe.config");
                                break;
                            default:
                                switch (m_ApplicationSubDir)
                                {
                                    case "Server":
                                        cfgfile = System.IO.Path.Combine( cfgfile, "lanvaria.ServerService.exe.config");
                                        break;
                                    case "Client":
                                        cfgfile = System.IO.Path.Combine( cfgfile, "lanvaria.ClientStarter.exe.config");
                                        break;
                                }
                                break;
                        }

                        if (File.Exists(cfgfile))
                        {
                            XmlTextReader reader = null;
                            try
                            {
                                reader = new XmlTextReader(cfgfile);
                                // With no resolver, external references such as a DTD are not
                                // fetched while the file is read.
                                reader.XmlResolver = null;

                                // Ignore white spaces
                                reader.WhitespaceHandling = WhitespaceHandling.None;

                                // Read each element
                                while (!reader.EOF)
                                {
                                    reader.Read();

                                    // Checked right after Read so that the last call, which
                                    // reaches end of file, is not handled as a node.
                                    if (reader.EOF)
                                    {
                                        break;
                                    }

                                    // Process only element nodes
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "add")
                                    {
                                        // Every add element anywhere in the file is taken, not
                                        // only those under appSettings; an element missing either
                                        // attribute is skipped.
                                        string key = reader.GetAttribute("key");
                                        string val = reader.GetAttribute("value");
                                        if(key != null && val != null)
                                        {
                                            // Both branches store the pair the same way. Setting
                                            // through the indexer replaces an earlier value, so
                                            // for a repeated key the last one in the file wins,
                                            // and the default NameValueCollection compares keys
                                            // without regard to case.
                                            switch (key.ToLower())
                                            {
                                                case "work_rootdir":
                                                    m_AppSettings[key] = val;
                                                    break;
                                                default:
                                                    m_AppSettings[key] = val;
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // Closes the file even when reading throws, before the exception
                                // leaves the getter.
                                if (reader != null)
                                {
                                    reader.Close();
                                }
                            }
                        }
                    }
                }

                return m_AppSettings;
            }
        }

		/// <summary>
		/// Looks in the running process's own configuration first; only when that gives null or
		/// empty does it fall back to the collection from AppSettings, which is built on first use.
		/// </summary>
		private static string GetConfigurationSetting( string key )
		{
			string val = ConfigurationSettings.AppSettings[key];			
			if( val == "" || val == null )
			{
				val = AppSettings.Get( key );
			}

			return val;
		}

        /// <summary>
        /// The empty string marks "not yet computed" for WorkDirectory; a non-empty value is
        /// returned unchanged until ResetPaths clears it.
        /// </summary>
        private static string m_WorkDirectory = "";
        /// <summary>
        /// Serializes the first computation of m_WorkDirectory between threads.
        /// </summary>
        private static object m_LoadLock = new object();        
        /// <summary>
        /// Holds the last parsed WORK_ROOTDIR_TYPE and keeps it across calls until ResetPaths sets
        /// it back to 1.
        /// </summary>
        private static int m_DefaultWorkDirType = 1;

        /// <summary>
        /// Рабочая директория приложения.
        /// 
        /// В файле конфигурации вида "имя_приложения.exe.config" может быть указан ключ:
        /// 
        /// <appsettings>
	    ///       <add key="WORK_ROOTDIR" value="путь_к_папке_где_хранятся_данные"/>
        /// </appsettings>
        /// 
        /// </summary>
        public static string WorkDirectory
        {            
            get
            {
                // Fast path without taking the lock once a value is cached.
                if( m_WorkDirectory != "" )
                {
                    return m_WorkDirectory;
                }

                lock( m_LoadLock )
                {
                    // Checked again because another thread may have filled the value while this
                    // one waited for the lock.
                    if( m_WorkDirectory != "" )
                    {
                        return m_WorkDirectory;
                    }

                    // Fallback chain: WORK_ROOTDIR, then the folder chosen by WORK_ROOTDIR_TYPE,
                    // then the startup folder; each step is used only if the one before gave null
                    // or empty.
                    string key = "WORK_ROOTDIR";
                    string val = GetConfigurationSetting(key);
                    
                    if (val == "" || val == null)
                    {
                        val = GetDefaultWorkDirectory();
                    }

                    if (val == "" || val == null)
                    {
                        val = Application.StartupPath;
                    }

                    // Trailing backslashes are removed before caching: for example D:\Data\
                    // becomes D:\Data, and a drive root C:\ becomes C:.
                    m_WorkDirectory = val.TrimEnd( new char[]{ '\\' } );

                    return m_WorkDirectory;
                }
            }
        }
      
        /// <summary>
        /// Maps the type to a folder: 0 is the startup folder, 1 the executing assembly's folder, 2
        /// CommonApplicationData\Lanvaria\subdir, 3 ApplicationData\Lanvaria\subdir. Any other number
        /// gives "", which sends the caller on to the startup folder.
        /// </summary>
        private static string GetDefaultWorkDirectory()
        {
            string key = "WORK_ROOTDIR_TYPE";
            string val = null;
            try
            {
                // Any exception, including a value int.Parse cannot read such as "two", is
                // swallowed and the previous type stays; on a fresh start that is 1, the executing
                // assembly's folder.
                val = GetConfigurationSetting(key);
                if (val != null && val != string.Empty)
                {
                    m_DefaultWorkDirType = int.Parse(val);
                }
            }
            catch {}

            string defaultPath = "";
            // Example: WORK_ROOTDIR_TYPE 2 with subfolder "Server" gives the shared application
            // data folder with Lanvaria and then Server appended.
            switch (m_DefaultWorkDirType)
            {
                case 0:
                    return Application.StartupPath;
                case 1:
                    return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                case 2:
                    defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    defaultPath = Path.Combine(defaultPath, "Lanvaria");
                    defaultPath = Path.Combine(defaultPath, m_ApplicationSubDir);
                    return defaultPath;
                case 3:
                    defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    defaultPath = Path.Combine(defaultPath, "Lanvaria");
                    defaultPath = Path.Combine(defaultPath, m_ApplicationSubDir);
                    return defaultPath;
            }

            return "";
        }
        /// <summary>
        /// Директория с исполняемой сборкой
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Текущая директория, из которой запущено приложение.
        /// </summary>
        public static string StartupDirectory
        {
            get
            {
                // Folder of the executable that started the process; AppSettings looks here for
                // its config file and WorkDirectory falls back to it.
                return Application.StartupPath;
            }
        }
        
        /// <summary>
        /// Корень диска, с которого запущено приложение
        /// </summary>
        public static string Root
        {
            get
            {
                // Example: a startup folder C:\Apps\Server gives C:\.
                return Path.GetPathRoot(StartupDirectory);
            }
        }

        /// <summary>
        /// Временная директория
        /// </summary>
        public static string TempDirectory
        {
            get
            {
				// Reading this computes and caches WorkDirectory if it is not cached yet; the Temp
				// folder itself is not created here.
				return Path.Combine( WorkDirectory, "Temp" );
            }
        }

        /// <summary>
        /// Директория для плагинов
        /// </summary>
        public static string PluginDirectory
        {
            get
            {
				// Built the same way as TempDirectory, from the cached work folder, with no check
				// that the folder exists.
				return Path.Combine( WorkDirectory, "Plugins" );
            }
        }


        /// <summary>
        /// Директория -MyDocuments
        /// </summary>
        public static string MyDocuments
        {
            get
            {
                // Personal maps to the user's documents folder; this value does not depend on the
                // program name or any config.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }
    }
}
