/*
 * Holds the application's name and subdirectory and derives its directories from them. AppSettings
 * parses, once, a configuration file next to the executable, chosen by that name or by the
 * subdirectory when the name is not recognised. WorkDirectory looks up WORK_ROOTDIR first in
 * AppConfiguration and then in that parsed collection, falls back to a default chosen by
 * WORK_ROOTDIR_TYPE, and caches the result until ResetPaths. The other directory properties are
 * built from WorkDirectory or the startup folder. SetApplicationName has to run before the first
 * AppSettings read to affect which file is parsed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;

namespace lanvaria.Objects
{
	public class LanvariaApp
	{
		private static string m_ApplicationName = "Client";
		private static string m_ApplicationSubDir = "Client";

		private static object m_cfgHashLock = new object();

		private LanvariaApp()
		{
		}
		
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
		/// Does not clear an already parsed AppSettings collection.
		/// </summary>
		public static void SetApplicationName(string appname, string subdir)
		{
			m_ApplicationName = appname;
			m_ApplicationSubDir = subdir;
		}
		
		private static System.Collections.Specialized.NameValueCollection m_AppSettings = null;

		/// <summary>
		/// Clears the cached work directory and restores type 1, so the next read recomputes both
		/// from the current settings.
		/// </summary>
		public static void ResetPaths()
		{
			m_WorkDirectory = "";
			m_DefaultWorkDirType = 1;
		}

		public static System.Collections.Specialized.NameValueCollection AppSettings
		{
			get
			{
				lock (m_cfgHashLock)
				{
					if (m_AppSettings == null)
					{
						m_AppSettings = new System.Collections.Specialized.NameValueCollection();

						string filename = StartupDirectory;
						// Example: name Client tries lanvaria.ClientStarter4.exe.config and falls
						// back to lanvaria.ClientStarter.exe.config. If neither name nor
						// subdirectory matches, filename stays the startup folder itself,
						// File.Exists is false for it, and the collection stays empty.
						switch (m_ApplicationName)
						{
							case "Server":
							case "ServerExt":
								filename = System.IO.Path.Combine(filename, "lanvaria.ServerService.exe.config");
								break;

							case "Client":
							case "ClientExt":
								filename = System.IO.Path.Combine(filename, "lanvaria.ClientStarter4.exe.config");
								if (!System.IO.File.Exists(filename))
								{
									filename = System.IO.Path.Combine(StartupDirectory, "lanvaria.ClientStarter.exe.config");
								}
								break;
							
							default:
								switch (m_ApplicationSubDir)
								{
									case "Server":
										filename = System.IO.Path.Combine(filename, "lanvaria.ServerService.exe.config");
										break;

									case "Client":
										filename = System.IO.Path.Combine(filename, "lanvaria.ClientStarter4.exe.config");
										if (!System.IO.File.Exists(filename))
										{
											filename = System.IO.Path.Combine(StartupDirectory, "lanvaria.ClientStarter.exe.config");
										}
										break;
								}
								break;
						}

						// Parse XML file
						if (System.IO.File.Exists(filename))
						{
							XmlTextReader xtr = null;

							try
							{
								xtr = new XmlTextReader(filename);
								xtr.XmlResolver = null;
								xtr.WhitespaceHandling = WhitespaceHandling.None;
								while (!xtr.EOF)
								{
									xtr.Read();
									if (xtr.EOF)
									{
										break;
									}
									// Takes every add element anywhere in the file, not only those
									// under appSettings; a repeated key keeps the last value, and
									// elements lacking key or value are skipped.
									if (xtr.NodeType == XmlNodeType.Element && xtr.Name == "add")
									{
										string key = xtr.GetAttribute("key");
										string val = xtr.GetAttribute("value");
										if (key != null && val != null)
										{
											m_AppSettings[key] = val;
										}
									}
								}
							}
							finally
							{
								if (xtr != null)
								{
									xtr.Close();
								}
							}
						}
					}
				}

				return m_AppSettings;
			}
		}
		
		private static string GetConfigurationSetting(string key)
		{
			string val = null;
			// Empty values count as missing; reading AppConfiguration.AppSettings also initialises
			// that facade if needed.
			if (val == null || val == "")
			{
				val = lanvaria.Classes.AppConfiguration.AppSettings[key];
			}

			if (val == null || val == "")
			{
				val = AppSettings.Get(key);
			}

			return val;
		}

		private static object m_LoadLock = new object();

		private static string m_WorkDirectory = "";
		
		public static string WorkDirectory
		{
			get
			{
				if (m_WorkDirectory != "")
				{
					return m_WorkDirectory;
				}
				
				lock (m_LoadLock)
				{
					// Checked again under the lock so concurrent first readers compute the value
					// once.
					if (m_WorkDirectory != "")
					{
						return m_WorkDirectory;
					}

					string key = "WORK_ROOTDIR";
					string val = GetConfigurationSetting(key);
					if (val == null || val == "")
					{
						val = GetDefaultWorkDirectory();
					}
					if (val == null || val == "")
					{
						val = Application.StartupPath;
					}
					// Trailing backslashes are trimmed, so C:\Work\ becomes C:\Work.
					m_WorkDirectory = val.TrimEnd('\\');
					
					return m_WorkDirectory;
				}
			}
		}
		
		public static void DEBUG_SetWorkdirForcely(string workdir)
		{
			// Bypasses the lock; the value holds until ResetPaths.
			m_WorkDirectory = workdir;
		}

		private static int m_DefaultWorkDirType = 1;

		private static string GetDefaultWorkDirectory()
		{
			try
			{
				string key = "WORK_ROOTDIR_TYPE";
				string val = GetConfigurationSetting(key);
				if (val != null && val != string.Empty)
				{
					// A value that fails to parse is swallowed below and the previous type is
					// kept.
					m_DefaultWorkDirType = int.Parse(val);
				}
			}
			catch
			{
			}
			
			string res = "";
			// Example: type 2 with subdirectory Client gives the common application data folder
			// plus Lanvaria\Client; any type other than 0 to 3 yields an empty string, and
			// WorkDirectory then uses the startup path.
			switch (m_DefaultWorkDirType)
			{
				case 0:
					return Application.StartupPath;
				
				case 1:
					return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				
				case 2: // %CSIDL_COMMON_APPDATA%\
					res = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					res = Path.Combine(res, "Lanvaria");
					res = Path.Combine(res, m_ApplicationSubDir);
					return res;
				
				case 3: // %CSIDL_APPDATA%\
					res = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					res = Path.Combine(res, "Lanvaria");
					res = Path.Combine(res, m_ApplicationSubDir);
					return res;
			}
			
			return "";
		}
		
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
				return Application.StartupPath;
			}
		}
		
		public static string ExecutablePath
		{
			get
			{
				return Application.ExecutablePath;
			}
		}

		public static string Root
		{
			get
			{
				// The drive root of the startup folder, for example C:\.
				return Path.GetPathRoot(StartupDirectory);
			}
		}
		
		public static string TempDirectory
		{
			get
			{
				// These paths are recomputed on each read and are not created here.
				return Path.Combine(WorkDirectory, "Temp");
			}
		}

		public static string WebDirectory
		{
			get
			{
				return Path.Combine(WorkDirectory, "WWW");
			}
		}

		public static string ShadowWebFormDirectory
		{
			get
			{
				return Path.Combine(WebDirectory, "ShadowWebForms");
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
				return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
		}
	}
}
