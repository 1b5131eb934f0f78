/*
 * Holds process-wide paths and settings as static state. The application name and subdirectory set
 * at startup select which config file AppSettings reads, and GetConfigurationSetting checks the
 * process's own config before that file. WorkDirectory is resolved once from WORK_ROOTDIR or the
 * WORK_ROOTDIR_TYPE default and is cached until ResetPaths clears it. The Temp and Plugins folders
 * are built from it, while StartupDirectory and Root come from the executable's startup path.
 */
using System;
using System.Reflection;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Configuration;
using System.Xml;
using System.IO;

namespace lanvaria.Objects
{
	/// <summary>
	/// Сводное описание для lanvariaApp.
	/// </summary>
	public class LanvariaApp
	{
		private LanvariaApp()
		{
		}

		private static string m_ApplicationName    = "Client";
		private static string m_ApplicationSubDir    = "Client";
        
		public static string ApplicationName
		{
			get
			{
				return m_ApplicationName;
			}
		}
        
		public static string ApplicationSubDir
		{
			get
			{
				return m_ApplicationSubDir;
			}
		}

		/// <summary>
		/// Takes effect for AppSettings and WorkDirectory only if called before they are first
		/// read, since both cache their results.
		/// </summary>
		public static void SetApplicationName(string appname, string subdir)
		{
			m_ApplicationName = appname;
			m_ApplicationSubDir = subdir;
		}

		/// <summary>
		/// Clears only the work directory cache and the type default; AppSettings stays loaded.
		/// </summary>
		public static void ResetPaths()
		{
			m_WorkDirectory = "";
			m_DefaultWorkDirType = 1;
		}
        
		private static object  m_cfgHashLock = new object();
		private static NameValueCollection m_AppSettings = null;

		public static NameValueCollection AppSettings
		{
			get
			{
                lock(m_cfgHashLock)
				{
					if (m_AppSettings == null)
					{
						m_AppSettings = new NameValueCollection();
						string path = StartupDirectory;
						// ApplicationName picks the file first, with ApplicationSubDir as the
						// fallback. For an unknown pair the path stays the startup directory,
						// File.Exists returns false for a directory, and the collection stays
						// empty.
						switch (ApplicationName)
						{
							case "Server":
							case "ServerExt":
								path = Path.Combine(path, "lanvaria.ServerService.exe.config");
								break;
							case "Client":
							case "ClientExt":
								path = Path.Combine(path, "lanvaria.ClientStarter.exe.config");
								break;
							default:
								switch (ApplicationSubDir)
								{
									case "Server":
										path = Path.Combine(path, "lanvaria.ServerService.exe.config");
										break;
									case "Client":
										path = Path.Combine(path, "lanvaria.ClientStarter.exe.config");
										break;
								}
								break;
						}
						if (File.Exists(path))
						{
							XmlTextReader r = null;
							try
							{
								r = new XmlTextReader(path);
								r.XmlResolver = null;
								r.WhitespaceHandling = WhitespaceHandling.None;
								while(!r.EOF)
								{
									r.Read();
									if (r.EOF) break;
									// Every add element in the file is read, whatever section it
									// sits in, and a later duplicate key overwrites an earlier
									// one.
									if (r.NodeType == XmlNodeType.Element && r.Name == "add")
									{
										string key = r.GetAttribute("key");
										string val = r.GetAttribute("value");

										if (key != null && val != null)
										{
											m_AppSettings[key] = val;
										}
									}
								}
							}
							finally
							{
								if (r != null) r.Close();
							}
						}
					}
					return m_AppSettings;
				}
			}
		}

	    private static string GetConfigurationSetting(string key)
		{
			// An empty value in the process's own config counts as unset, so the starter config
			// can supply it.
			string val = ConfigurationManager.AppSettings[key];
			if (val == "" || val == null)
			{
				val = AppSettings.Get(key);
			}
			return val;
		}

		private static string m_WorkDirectory = "";
		private static object m_LoadLock = new object();

		/// <summary>
		/// Gets rooting work directory
		/// </summary>
		public static string WorkDirectory
		{
			get
			{
				// Checked again under the lock so that concurrent first reads resolve the
				// directory only once.
				if (m_WorkDirectory != "") return m_WorkDirectory;

				lock(m_LoadLock)
				{
					if (m_WorkDirectory != "") return m_WorkDirectory;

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
					// Trailing backslashes are trimmed, so D:\Data\ is cached as D:\Data.
					m_WorkDirectory = val.TrimEnd('\\');

					return m_WorkDirectory;
				}
			}
		}

		private static int m_DefaultWorkDirType = 1;

		/// <summary>
		/// WORK_ROOTDIR_TYPE selects the directory: 0 is the startup path, 1 the assembly folder, 2
		/// all-users application data\Lanvaria\subdir, 3 per-user application data\Lanvaria\subdir.
		/// Any other value returns "", and the caller falls back to the startup path. An unparsable
		/// value is ignored and the previous type is kept.
		/// </summary>
		private static string GetDefaultWorkDirectory()
		{
		    try
			{
				string key = "WORK_ROOTDIR_TYPE";
				string valString = GetConfigurationSetting(key);
				
				if (valString != null && valString != string.Empty) m_DefaultWorkDirType = int.Parse(valString);
			}
			catch
			{}
			
			string dir = "";
			
			switch (m_DefaultWorkDirType)
			{
				case 0:
					return Application.StartupPath;
				case 1:
					// Type 1, the initial default, uses the folder of the assembly that holds this
					// code.
					return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				case 2:
					dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					dir = Path.Combine(dir, "Lanvaria");
					dir = Path.Combine(dir, m_ApplicationSubDir);
					return dir;
				case 3:
					dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					dir = Path.Combine(dir, "Lanvaria");
					dir = Path.Combine(dir, m_ApplicationSubDir);
					return dir;
                default:
					return "";
			}
		}

		/// <summary>
		/// Assembly directory
		/// </summary>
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
				// Application.StartupPath is the folder of the executable that started the
				// process.
				return Application.StartupPath;
			}
		}

		/// <summary>
		/// Path Root
		/// </summary>
		public static string Root
		{
			get
			{
				return Path.GetPathRoot(StartupDirectory);
			}
		}

		/// <summary>
		/// Temporary directory
		/// </summary>
		public static string TempDirectory
		{
			get
			{
                return Path.Combine(WorkDirectory, "Temp");
			}
		}

		/// <summary>
		/// Plugin directory
		/// </summary>
		public static string PluginDirectory
		{
			get
			{
				return Path.Combine(WorkDirectory, "Plugins");
			}
		}            

		/// <summary>
		/// MyDocuments directory
		/// </summary>
		public static string MyDocuments
		{
			get
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
		}
	}
}
