/*
 * Holds process-wide static paths and settings. The application name and subdirectory choose which
 * config file AppSettings parses. AppSettings is built once, on first read, and cached under a
 * lock. WorkDirectory first tries WORK_ROOTDIR from the process configuration, then the cached
 * settings, then a default chosen by WORK_ROOTDIR_TYPE, then the startup path. The Temp, Backup
 * and Plugins paths are all built on top of the resolved work directory.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using Microsoft.Win32;

namespace lanvaria.Objects
{
	/// <summary>
	/// Глобальные настройки окружения для клиентского приложения
	/// </summary>
	public class LanvariaApp
	{
		private LanvariaApp()
		{
		}


		#region Имя приложения

		private static string m_ApplicationName = "Client";
		private static string m_ApplicationSubDir = "Client";
		public static string ApplicationName
		{ get { return m_ApplicationName; } }
		public static string ApplicationSubDir
		{ get { return m_ApplicationSubDir; } }
		/// <summary>
		/// Only affects AppSettings if it is called before the first read, because the cached
		/// collection is never rebuilt.
		/// </summary>
		public static void SetApplicationName(string appname, string subdir)
		{
			m_ApplicationName = appname;
			m_ApplicationSubDir = subdir;
		}

		/// <summary>
		/// Обнулить пути
		/// </summary>
		public static void ResetPaths()
		{
			// An empty string marks the work directory as unresolved, so the next read resolves it
			// again. The type returns to 1, so if WORK_ROOTDIR_TYPE is missing, the assembly
			// directory is used.
			m_WorkDirectory = "";
			m_DefaultWorkDirType = 1;
		}

		#endregion


		#region AppSetting

		private static object m_cfgHashLock = new object();
		
		/// <summary>
		/// Кэшированные конфигурационные настройки из секции appSetting
		/// </summary>
		private static System.Collections.Specialized.NameValueCollection m_AppSettings = null;
		/// <summary>
		/// Кэшированные конфигурационные настройки из секции appSetting
		/// </summary>
		public static System.Collections.Specialized.NameValueCollection AppSettings
		{
			get
			{
				lock (m_cfgHashLock)
				{
					if (m_AppSettings == null)
					{
						m_AppSettings = new System.Collections.Specialized.NameValueCollection();
						
						string config_path = LanvariaApp.StartupDirectory;
						// Server names read the ServerService config. Client names read
						// ClientStarter4's config, falling back to ClientStarter's when that file
						// is absent.
						switch (ApplicationName)
						{
							case "Server":
							case "ServerExt": config_path = Path.Combine(config_path, "lanvaria.ServerService.exe.config"); break;
							case "Client":
							case "ClientExt":
                                config_path = Path.Combine(config_path, "lanvaria.ClientStarter4.exe.config");
                                if (!File.Exists(config_path)) config_path = Path.Combine(LanvariaApp.StartupDirectory, "lanvaria.ClientStarter.exe.config");
                                break;
							default:
								// If the subdirectory is neither Server nor Client, config_path
								// stays the startup directory. File.Exists is false for a
								// directory, so the collection stays empty.
								switch (ApplicationSubDir)
								{
									case "Server":
										config_path = Path.Combine(config_path, "lanvaria.ServerService.exe.config");
										break;
									case "Client":
		                                config_path = Path.Combine(config_path, "lanvaria.ClientStarter4.exe.config");
		                                if (!File.Exists(config_path)) config_path = Path.Combine(LanvariaApp.StartupDirectory, "lanvaria.ClientStarter.exe.config");
		                                break;
								}
								break;
						}

						if (File.Exists(config_path))
						{
							XmlTextReader xtr = null;
							try
							{
								xtr = new XmlTextReader(config_path);
								xtr.XmlResolver = null;
								xtr.WhitespaceHandling = WhitespaceHandling.None;

								// Takes every add element anywhere in the file, not just those
								// inside appSettings.
								while(!xtr.EOF)
								{
									xtr.Read();
									if(xtr.EOF) break;
									if (xtr.NodeType == XmlNodeType.Element)
									{
										if (xtr.Name != "add") continue;
										string key = xtr.GetAttribute("key");
										string val = xtr.GetAttribute("value");
										if (key != null && val != null)
										{
											// A later add with the same key overwrites the earlier
											// value.
											m_AppSettings[key] = val;
										}
									}
								} // while
							}
							finally
							{
								if (xtr != null) xtr.Close();
							}
						}
					} // if
				} // lock

				return m_AppSettings;
			}
		}
		/// <summary>
		/// Получить значение одной установки из секции appSetting конфигурационного файла
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private static string GetConfigurationSetting(string key)
		{
			// The process's own configuration wins. The cached file is consulted only when that
			// value is null or empty.
			string result = System.Configuration.ConfigurationManager.AppSettings[key];
			if (result == "" || result == null) result = AppSettings.Get(key);
			return result;
		}

		#endregion


		#region Пути к каталогам


		private static string m_WorkDirectory = "";
		private static object m_LoadLock = new object();

		public static string WorkDirectory
		{
			get
			{
				// Fast path without the lock; the check is repeated inside the lock so only one
				// thread resolves the path.
				if (m_WorkDirectory != "") return m_WorkDirectory;
				lock (m_LoadLock)
				{
					if (m_WorkDirectory != "") return m_WorkDirectory;
					
					string settingname = "WORK_ROOTDIR";
					string pp = GetConfigurationSetting(settingname);
					if (pp == "" || pp == null) pp = GetDefaultWorkDirectory();
					if (pp == "" || pp == null) pp = System.Windows.Forms.Application.StartupPath;
					// Trailing backslashes are removed, e.g. D:\Work\ becomes D:\Work.
					m_WorkDirectory = pp.TrimEnd(new char[]{'\\'});
				}
				return m_WorkDirectory;
			}
		}
        /// <summary>
        /// Путь к рабочему каталогу по умолчанию
        /// </summary>
        /// <returns>Полный путь к рабочему каталогу</returns>
        private static string GetDefaultWorkDirectory()
        {
            string setting;
            try
            {
                setting = "WORK_ROOTDIR_TYPE";
                string pp = GetConfigurationSetting(setting);
                // A value that does not parse is ignored and the previous type is kept.
                if (pp != null && pp != String.Empty) m_DefaultWorkDirType = System.Int32.Parse(pp);
            }
            catch { }
            string res = "";
            switch (m_DefaultWorkDirType)
            {
                // Any type other than 0 to 3 returns an empty string, so WorkDirectory falls back
                // to the startup path.
                default: break;
                case 0: /* Путь запуска */ return System.Windows.Forms.Application.StartupPath;
                // This is the directory of the assembly containing this code, which can differ
                // from the startup path.
                case 1: /* Путь сборки */ return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                case 2: /* Глобальный */
                    res = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                    res = Path.Combine(res, "Lanvaria");
                    // Type 2 gives, for example, CommonApplicationData\Lanvaria\Client for the
                    // default subdirectory.
                    res = Path.Combine(res, m_ApplicationSubDir);
                    return res;
                case 3: /* Местный */
                    res = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                    res = Path.Combine(res, "Lanvaria");
                    res = Path.Combine(res, m_ApplicationSubDir);
                    return res;
            }
            return "";
        }
        /// <summary>
        /// Корень рабочего каталога по умолчанию
        /// CommonApplicationData = "\Documents and Settings\All Users\Application Data"
        /// ApplicationData = "\Documents and Settings\{current_user}\Application Data"
        /// Personal = "\Documents and Settings\{current_user}\My Documents"
        /// </summary>
        private static int m_DefaultWorkDirType = 1;


        /// <summary>
        /// Путь к сборке
        /// </summary>
		public static string AssemblyDirectory
		{
			get
			{
                return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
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
				// Drive root of the startup path, e.g. C:\ for C:\App.
				return Path.GetPathRoot(LanvariaApp.StartupDirectory);
			}
		}

		public static string TempDirectory
		{
			get
			{
				return Path.Combine(LanvariaApp.WorkDirectory, "Temp");
			}
		}

		public static string BackupDirectory
		{
			get
			{
				return Path.Combine(LanvariaApp.WorkDirectory, "Backup");
			}
		}

		public static string PluginDirectory
		{
			get
			{
				return Path.Combine(LanvariaApp.WorkDirectory, "Plugins");
			}
		}

        public static string MyDocuments
        {
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
        }


        #endregion
	}
}
