/*
 * Serves key/value application settings through a static facade that holds a single
 * IAppSettingsConfiguration. That source is backed either by ConfigurationManager.AppSettings or
 * by the appSettings entries read from a given XML file into a Hashtable. Init chooses the source,
 * and the AppSettings getter falls back to the ConfigurationManager source when neither Init
 * overload has run. In the XML source, SetDebug makes some keys return values derived from a
 * number instead of the file. The facade also caches StartupPath and ModulePath until ResetPaths
 * clears them together with LanvariaApp's cached work directory.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using lanvaria.Objects;

namespace lanvaria.Classes
{
	public class AppConfigurationFile : IAppSettingsConfiguration
	{
		private bool m_Debug = false;
		private int m_Xval = 0;

		public AppConfigurationFile()
		{
		}

		// Published properties
		public string this[string key]
		{
			get { return Get(key); }
		}

		/// <summary>
		/// Returns null when the key is absent, since the AppSettings indexer yields null for
		/// missing keys; SetDebug does not change the source read here.
		/// </summary>
		public string Get(string key)
		{
			if (m_Debug)
			{
				return GetDebug(key);
			}
			return ConfigurationManager.AppSettings[key];
		}

		/// <summary>
		/// Only null is replaced by the default; an empty value is returned as is.
		/// </summary>
		public string Get(string key, string defaultvalue)
		{
			string val = Get(key);
			if (val == null)
			{
				val = defaultvalue;
			}
			return val;
		}

		public void SetDebug(bool val, int x)
		{
			m_Debug = val;
			m_Xval = x;
		}

		private string GetDebug(string key)
		{
			return ConfigurationManager.AppSettings[key];
		}
	}

	public class AppConfigurationXml : IAppSettingsConfiguration
	{
		private Hashtable appsettings = null;
		private bool m_Debug = false;
		private int m_Xval = 0;
		
		/// <summary>
		/// Loads at construction, so a missing file makes the constructor throw
		/// FileNotFoundException.
		/// </summary>
		public AppConfigurationXml(string path)
		{
			appsettings = new Hashtable();
			LoadFrom(path);
		}
		
		private void LoadFrom(string path)
		{
			appsettings.Clear();
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("Configuration file absent", path);
			}

			XmlTextReader xtr = new XmlTextReader(path);
			// With no resolver the reader does not fetch external resources such as DTDs
			// referenced by the file.
			xtr.XmlResolver = null;
			xtr.WhitespaceHandling = WhitespaceHandling.None;
			while (!xtr.EOF)
			{
				xtr.Read();
				while (!xtr.EOF && xtr.NodeType != XmlNodeType.Element) xtr.Read();
				// Every appSettings element in the file is handled, so entries from several
				// sections accumulate, and a clear in a later one also drops earlier entries.
				if (xtr.Name == "appSettings")
				{
					xtr.Read();
					while (!xtr.EOF)
					{
						while (!xtr.EOF && xtr.NodeType != XmlNodeType.Element)
						{
							xtr.Read();
						}

						if (xtr.Name == "add")
						{
							string key = xtr.GetAttribute("key");
							string val = xtr.GetAttribute("value");
							// The first add for a key wins; a later add with the same key is
							// ignored unless a remove or clear comes between.
							if (!appsettings.Contains(key))
							{
								appsettings.Add(key, val);
							}
						}
						else if (xtr.Name == "remove")
						{
							string key = xtr.GetAttribute("key");
							if (appsettings.Contains(key))
							{
								appsettings.Remove(key);
							}
						}
						else if (xtr.Name == "clear")
						{
							appsettings.Clear();
						}
						else
						{
							// End tags are not elements, so the section ends at the next element
							// with another name, such as the following section; the outer loop
							// then moves past it.
							break;
						}

						xtr.Read();
					}

				}
			}
			xtr.Close();
		}

		/// <summary>
		/// Overlays the given entries, replacing values for existing keys and adding new ones,
		/// while holding the source table's SyncRoot. Values that are not strings read back as null
		/// through Get.
		/// </summary>
		internal void UpdateValues(Hashtable hash)
		{
			lock (hash.SyncRoot)
			{
				IDictionaryEnumerator en = hash.GetEnumerator();
				while (en.MoveNext())
				{
					appsettings[en.Key] = en.Value;
				}
			}
		}

		// Published properties
		public string this[string key]
		{
			get { return Get(key); }
		}

		public string Get(string key)
		{
			if (m_Debug)
			{
				return GetDebug(key);
			}
			return appsettings[key] as string;
		}

		public string Get(string key, string defaultvalue)
		{
			string val = Get(key);
			if (val == null)
			{
				val = defaultvalue;
			}
			return val;
		}

		public void SetDebug(bool val, int x)
		{
			m_Debug = val;
			m_Xval = x;
		}

		private string GetDebug(string key)
		{
			string val = appsettings[key] as string;
			if (val == null)
			{
				val = "";
			}
			
			// Worked example: with m_Xval 7 these cases give Terminal0007, ManualHost0007, port
			// 20007 and voice port 30007; WORK_ROOTDIR_TYPE is forced to 2 and every other key
			// comes from the file.
			switch (key)
			{
				case "TerminalAddress":
					return string.Format("Terminal{0:0000}", new object[] { m_Xval });;

				case "ManualHostAddress":
					return string.Format("ManualHost{0:0000}", new object[] { m_Xval });;
					
				case "NETCLIENT_LOCAL_PORT":
					return string.Format("{0}", new object[] { 20000 + m_Xval });

				case "NETCLIENT_VOICE_PORT":
					return string.Format("{0}", new object[] { 30000 + m_Xval });

				case "WORK_ROOTDIR":
					return string.Format("{0}\\{1:00}", new object[] { "C:\\TestClient", m_Xval.ToString() });

				case "WORK_ROOTDIR_TYPE":
					return "2";

				default:
					return appsettings[key] as string;

			}
		}
	}
	
	public class AppConfiguration
	{
		/// <summary>
		/// Replaced as a whole by Init under m_Lock; read without the lock.
		/// </summary>
		static IAppSettingsConfiguration appsettings = null;

		private AppConfiguration()
		{
		}

		public static void Init()
		{
			lock (m_Lock)
			{
				appsettings = new AppConfigurationFile();
			}
		}

		public static void Init(string path)
		{
			lock (m_Lock)
			{
				// If the file is missing the constructor throws before the assignment, so the
				// previous source stays in place.
				appsettings = new AppConfigurationXml(path);
			}
		}
		
		// Published properies
		public static IAppSettingsConfiguration AppSettings
		{
			get
			{
				if (appsettings == null)
				{
					Init();
				}

				return appsettings;
			}
		}

		/// <summary>
		/// Returns false when the current source is the ConfigurationManager one or nothing has
		/// been initialised yet.
		/// </summary>
		public static bool UpdateValues(Hashtable hash)
		{
			if (appsettings is AppConfigurationXml)
			{
				(appsettings as AppConfigurationXml).UpdateValues(hash);
			}
			else
			{
				return false;
			}
			return true;
		}

		static object m_Lock = new object();
		
		/// <summary>
		/// An empty string marks a value not yet computed.
		/// </summary>
		private static string m_StartupPath = "";
		private static string m_ModulePath = "";

		public static void ResetPaths()
		{
			m_StartupPath = "";
			m_ModulePath = "";
			LanvariaApp.ResetPaths();
		}

		public static string StartupPath
		{
			get
			{
				// Caches LanvariaApp.WorkDirectory, the configured work root, rather than the
				// executable's folder.
				if (m_StartupPath == string.Empty)
				{
					m_StartupPath = LanvariaApp.WorkDirectory;
				}
				return m_StartupPath;
			}
		}

		public static string ModulePath
		{
			get
			{
				if (m_ModulePath == string.Empty)
				{
					m_ModulePath = AppSettings["MODULE_ROOTDIR"];
					// A null or empty MODULE_ROOTDIR falls back to the folder of this assembly.
					if (m_ModulePath == null || m_ModulePath == string.Empty)
					{
						m_ModulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					}
				}
				return m_ModulePath;
			}
		}
	}
}
