using System;
using System.IO;
using System.Collections.Specialized;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;

namespace lanvaria.Objects
{
    /// <summary>
    /// Static holder for the application name, the parsed configuration settings and the
    /// directories derived from them. It is never instantiated.
    /// </summary>
    public class LanvariaApp
    {
        private LanvariaApp()
        {
            // private constructor
        }

        //
        // The application name.
        //
        private static string m_ApplicationName   = "Client";
		private static string m_ApplicationSubDir = "Client";

        //
        // Lock object for the settings collection.
        //
        private static object m_cfgHashLock = new Object();

        public static string ApplicationName{get{return m_ApplicationName;}}
		public static string ApplicationSubDir{get{return m_ApplicationSubDir;}}

        /// <summary>
        /// Call this before the first read of AppSettings or WorkDirectory. Both cache their
        /// results, so a later change only takes effect on paths after ResetPaths, and the settings
        /// collection is never re-read.
        /// </summary>
        public static void SetApplicationName(string appname, string subdir)
        {
            m_ApplicationName = appname;
			m_ApplicationSubDir = subdir;
        }


        /// <summary>
        /// This clears only the cached work directory and directory type. AppSettings keeps the
        /// collection it already parsed.
        /// </summary>
        public static void ResetPaths()
        {
            m_WorkDirectory = "";
            m_DefaultWorkDirType = 1; //by default - from Assembly location
        }

        //
        // This collection contains the configuration settings read in from the config
        // file.
        //
        private static NameValueCollection m_AppSettings = null;

        /// <summary>
        /// This is parsed once, under m_cfgHashLock, from a config file in the startup folder. The
        /// file is chosen by application name first and by subdirectory second. With any other pair
        /// the path stays the startup folder itself, File.Exists is false, and the collection stays
        /// empty. It is never null once read.
        /// </summary>
        public static NameValueCollection AppSettings
        {
            get
            {
                lock( m_cfgHashLock )
                {
                    if ( m_AppSettings == null )
                    {
                        m_AppSettings = new NameValueCollection();

                        //
                        // Parse the config file.
                        //

                        string cfgFileName = StartupDirectory;
						// "Server"/"ServerExt" map to the service config and "Client"/"ClientExt"
						// to the client starter config. Other names fall back to the subdirectory.
						switch(m_ApplicationName)
						{
							case "Server":
							case "ServerExt":
								cfgFileName = Path.Combine(cfgFileName,"lanvaria.ServerService.exe.config");
								break;
							case "Client":
							case "ClientExt":
								cfgFileName = Path.Combine(cfgFileName,"lanvaria.ClientStarter.exe.config");
								break;
							default:
								switch(m_ApplicationSubDir)
								{
									case "Server":
										cfgFileName = Path.Combine(cfgFileName,"lanvaria.ServerService.exe.config");
										break;
									case "Client":
										cfgFileName = Path.Combine(cfgFileName,"lanvaria.ClientStarter.exe.config");
										break;
								}
								break;
						}

                        if (File.Exists(cfgFileName))
                        {
                            XmlTextReader rd = null;
                            try
                            {
                                rd = new XmlTextReader(cfgFileName);
                                // A null resolver keeps the reader from fetching external DTDs or
                                // entities.
                                rd.XmlResolver = null;
                                rd.WhitespaceHandling = WhitespaceHandling.None;
                                // Every add element anywhere in the file is taken, in any section.
                                // For duplicate keys the last one wins, because the indexer
                                // overwrites.
                                while(!rd.EOF)
                                {
                                    rd.Read();
                                    if (rd.EOF) break;
                                    if (rd.NodeType == XmlNodeType.Element)
                                    {
                                        // Only 'add' elements are of interest.
                                        if (rd.Name != "add") 
                                            continue;

                                        // Read the key and value and stuff them in our
                                        // collection.
                                        string key = rd.GetAttribute("key");
                                        string val = rd.GetAttribute("value");
                                        // An add without a key or a value is skipped rather than
                                        // stored as null.
                                        if (key != null && val !=null)
										{
                                            m_AppSettings[key] = val;
										}
                                    }
                                }
                            }
                            finally
                            {
                                if ( rd != null ) rd.Close();
                            }
                        }
                    }
                }
                return m_AppSettings;
            }
        }

        /// <summary>
        /// The exe's own appSettings take priority. An empty value there counts as unset and falls
        /// through to the parsed file, which may also return null.
        /// </summary>
        private static string GetConfigurationSetting(string key)
        {
            //
            // First read setting from appSettings section of app.exe.config.
            // If the setting is not defined or defined and set to NULL or
            // empty string, then read the setting from the parsed config file.
            //
            string val;
            val = System.Configuration.ConfigurationSettings.AppSettings[key];
            if ( val == String.Empty || val == null )
            {
                val = AppSettings.Get( key );
            }

            return val;
        }


        //
        // Our data member that holds the value of the WorkDirectory property.
        //
        private static string m_WorkDirectory = "";
        //
        // Used for locking just this region instead of whole class.
        //
        private static object m_LoadLock = new Object();

        private static int m_DefaultWorkDirType = 1;

        /// <summary>
        /// The value is resolved in this order: the WORK_ROOTDIR setting, then the type-based
        /// default, then the startup path. Trailing backslashes are stripped, so "C:\\Work\\" is
        /// cached as "C:\\Work". Once cached, it is returned without locking until ResetPaths.
        /// </summary>
        public static string WorkDirectory
        {
            get
            {
				{
					// Return the cached value once it has been determined.
					if (m_WorkDirectory!="") return m_WorkDirectory;
                    lock(m_LoadLock)
                    {
                        // This second check under the lock keeps two first callers from both
                        // resolving and assigning.
                        if (m_WorkDirectory != "") return m_WorkDirectory;
					    //static const for upward compatibility
					    string Key = "WORK_ROOTDIR";
					    // Load application specific setting.

					    m_WorkDirectory = GetConfigurationSetting( Key );
					    if ( m_WorkDirectory == String.Empty || m_WorkDirectory == null )
					    {
                            m_WorkDirectory = GetDefaultWorkDirectory();
					    }
					    if ( m_WorkDirectory == String.Empty || m_WorkDirectory == null )
						    m_WorkDirectory = System.Windows.Forms.Application.StartupPath;

					    //Cut off the back slash if it exists.
					    m_WorkDirectory = m_WorkDirectory.TrimEnd('\\');

					    return m_WorkDirectory;
                    }
				}
            } // get
        } // WorkDirectory

        /// <summary>
        /// WORK_ROOTDIR_TYPE selects the default: 0 is the startup path, 1 is this assembly's
        /// folder, 2 is CommonApplicationData\\Lanvaria\\subdir, and 3 is
        /// CommonDocuments\\Lanvaria\\subdir. A non-numeric value keeps the previous type. Any other
        /// number returns "", which sends the caller on to the startup path.
        /// </summary>
        private static string GetDefaultWorkDirectory()
        {
            try
            {
                //static const for upward compatibility
                string Key = "WORK_ROOTDIR_TYPE";
                string val = GetConfigurationSetting( Key );
                if ( val != null && val != String.Empty )
                {
                    // The parsed value persists in the static field until ResetPaths sets it back
                    // to 1.
                    m_DefaultWorkDirType = Int32.Parse(val);
                }                
            }
            catch
            {
                // any configuration exception may occur, just ignore it
                // as it is impossible to log it here
            }

            string entryassemblylocation = "";
            switch(m_DefaultWorkDirType)
            {
                case 0: //Application.StartupPath
                    return System.Windows.Forms.Application.StartupPath;
                case 1: //Assembly.GetExecutingAssembly().Location
                    entryassemblylocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    return Path.GetDirectoryName(entryassemblylocation);
                case 2: //CommonApplicationData + Lanvaria + ApplicationSubDir
                    {
                        entryassemblylocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        entryassemblylocation = Path.Combine(entryassemblylocation, "Lanvaria");
						entryassemblylocation = Path.Combine(entryassemblylocation, ApplicationSubDir);
                        return entryassemblylocation;
                    }
                case 3: //CommonDocuments + Lanvaria + ApplicationSubDir
                    {
                        entryassemblylocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) ;
                        entryassemblylocation = Path.Combine(entryassemblylocation, "Lanvaria");
						entryassemblylocation = Path.Combine(entryassemblylocation, ApplicationSubDir);
                        return entryassemblylocation;
                    }
            }
            return "";
        }

        //путь к оборабтывающим модуля.
        public static string AssemblyDirectory
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }
        public static string StartupDirectory
        {
            get
            {
                return System.Windows.Forms.Application.StartupPath;
            }
        }

        public static string Root
        {
            get
            {
                return Path.GetPathRoot(StartupDirectory);
            }
        }

        public static string TempDirectory
        {
            get
            {
                return Path.Combine(WorkDirectory, "Temp");
            }
        }

        public static string BackupDirectory
        {
            get
            {
                return Path.Combine(WorkDirectory, "Backup");
            }
        }

        public static string PluginDirectory
        {
            get
            {
                return Path.Combine(WorkDirectory, "Plugins");
            }
        }

        public static string MyDocuments
        {
            get
            {
                return Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
        }
    }
}
