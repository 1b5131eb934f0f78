/*
 * Holds process-wide paths and settings as static state. The application name and subdirectory
 * choose which executable's config file is read and where the default data folders go.
 * WorkDirectory is computed once from configuration or defaults and is the base for the temp,
 * backup and plugin folders. Settings are looked up first in AppConfiguration and then in a
 * hand-parsed config file cached by AppSettings. SetApplicationName must run before the first read
 * of AppSettings or WorkDirectory, because both keep their first result.
 */
using System;
using System.Xml;
using System.Management;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Xml.Schema;
using System.IO;
using System.Reflection;
using System.Collections.Specialized;

namespace lanvaria.Objects
{
	public class LanvariaApp
	{
        /// <summary>
        /// Defaults to Client, so a process that never calls SetApplicationName reads the client
        /// starter config.
        /// </summary>
        private static string m_ApplicationName = "Client"; // Client || Server
        private static string m_ApplicationSubDir = "Client"; // Client || Server || Billing

        /// <summary>
        /// Only static members are used; the private constructor keeps the class from being
        /// instantiated.
        /// </summary>
        private LanvariaApp() {}

        public static string ApplicationName
        { get { return LanvariaApp.m_ApplicationName; } }
        public static string ApplicationSubDir
        { get { return LanvariaApp.m_ApplicationSubDir; } }
        /// <summary>
        /// Changes only the two names; an AppSettings collection already built stays as it is, and
        /// a cached WorkDirectory keeps its value until ResetPaths.
        /// </summary>
        public static void SetApplicationName(string appname, string subdir)
        {
            LanvariaApp.m_ApplicationName = appname;
            LanvariaApp.m_ApplicationSubDir = subdir;
        }
        /// <summary>
        /// Makes the next WorkDirectory read recompute its value and restores the default work
        /// directory type to 1, which a WORK_ROOTDIR_TYPE setting may override again; AppSettings
        /// stays cached.
        /// </summary>
        public static void ResetPaths()
        {
            m_WorkDirectory = "";
            m_DefaultWorkDirType = 1;
        }
#region ClassCfg
        static object m_cfgHashLock = new object();
        static NameValueCollection m_AppSettings = null;
        /// <summary>
        /// Built once under m_cfgHashLock, then the same instance is returned for the rest of the
        /// process.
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
                        string cfgFilename = LanvariaApp.StartupDirectory;
                        // Known application names pick the config file directly; any other name
                        // falls back to ApplicationSubDir, and a subdir other than Server or
                        // Client (such as Billing) leaves cfgFilename as the startup directory
                        // itself, which File.Exists rejects, so the collection stays empty.
                        switch (LanvariaApp.ApplicationName)
						{
                            case "Server":
                            case "ServerExt":
                                cfgFilename = Path.Combine(cfgFilename, "lanvaria.ServerService.exe.config");
                                break;
                            case "Client":
                            case "ClientExt":
                                // The ClientStarter4 config is preferred; the ClientStarter name
                                // is used only when that file is absent.
                                cfgFilename = Path.Combine(cfgFilename, "lanvaria.ClientStarter4.exe.config");
                                if (!File.Exists(cfgFilename))
                                    cfgFilename = Path.Combine(LanvariaApp.StartupDirectory, "lanvaria.ClientStarter.exe.config");
                                break;
                            default:
                                switch (LanvariaApp.ApplicationSubDir)
                                {
                                    case "Server":
                                        cfgFilename = Path.Combine(cfgFilename, "lanvaria.ServerService.exe.config");
                                        break;
                                    case "Client":
                                        cfgFilename = Path.Combine(cfgFilename, "lanvaria.ClientStarter4.exe.config");
                                        if (!File.Exists(cfgFilename))
                                            cfgFilename = Path.Combine(LanvariaApp.StartupDirectory, "lanvaria.ClientStarter.exe.config");
                                        break;
                                }
                                break;
						}

                        if (File.Exists(cfgFilename))
                        {

                            XmlTextReader xm = null;
                            try
                            {
                                xm = new XmlTextReader(cfgFilename);
                                // With no resolver, the reader does not fetch external DTDs or
                                // entities that the file refers to.
                                xm.XmlResolver = null;
                                xm.WhitespaceHandling = WhitespaceHandling.None;
                                while (!xm.EOF)
                                {
                                    xm.Read();
                                    if (xm.EOF)
                                        break;
                                    if (xm.NodeType != XmlNodeType.Element)
                                        continue;
                                    // Any element named add counts, wherever it sits in the file,
                                    // as long as it has both a key and a value attribute.
                                    if (xm.Name != "add")
                                        continue;
                                    string atKey = xm.GetAttribute("key");
                                    string atValue = xm.GetAttribute("value");
                                    if (atKey == null || atValue == null)
                                        continue;
                                    // A key that appears again overwrites the value stored
                                    // earlier.
                                    m_AppSettings[atKey] = atValue;
                                }
                            }
                            finally
                            {
                                if (xm != null)
                                    xm.Close();
                            }
                        }
                    }
					return m_AppSettings;
				}
            }
        }
        /// <summary>
        /// Returns the AppConfiguration value for key and, only when that is null or empty, the
        /// value from the parsed AppSettings file; an empty string counts as missing in both.
        /// </summary>
        private static string GetConfigurationSetting(string key)
        {
			string val = null;
			if (val == "" || val == null)
				val = lanvaria.Classes.AppConfiguration.AppSettings[key];
			if (val == "" || val == null)
				val = AppSettings.Get(key);
			return val;
        }

        static object m_LoadLock = new object();
        private static string m_WorkDirectory = "";
        public static string WorkDirectory
        {
            get
            {
                // Double-checked: the unlocked test skips the lock once the value is set, and the
                // test inside the lock keeps two threads from both computing it.
                if (m_WorkDirectory == "")
                {
                    lock (m_LoadLock)
                    {
                        if (m_WorkDirectory == "")
                        {
                            string work_directory = "WORK_ROOTDIR";
                            work_directory = GetConfigurationSetting(work_directory);
                            // Tries three sources in turn: the WORK_ROOTDIR setting, then the
                            // folder chosen by WORK_ROOTDIR_TYPE, then the startup path.
                            if ((work_directory == "") || (work_directory == null))
                                work_directory = GetDefaultWorkDirectory();
                            if ((work_directory == "") || (work_directory == null))
                                work_directory = Application.StartupPath;
                            // Trailing backslashes are trimmed, e.g. C:\Lanvaria\ becomes
                            // C:\Lanvaria.
                            LanvariaApp.m_WorkDirectory = work_directory.TrimEnd(new char[] { '\\' });
                        }
                    }
                }
                return LanvariaApp.m_WorkDirectory;
            }
        }
        /// <summary>
        /// Sets the cached value directly, bypassing configuration and trimming; an empty string
        /// makes the next read compute it again.
        /// </summary>
        public static void DEBUG_SetWorkdirForcely(string workdir)
        {
            LanvariaApp.m_WorkDirectory = workdir;
        }
        private static int m_DefaultWorkDirType = 1; // 0 - StartupDirectory; 1: Dir of EXE, 2: CommonAppData, 3: UserAppData
        private static string GetDefaultWorkDirectory()
        {
            try
            {
                string key = "WORK_ROOTDIR_TYPE";
                string wd_setting = GetConfigurationSetting(key);
                // A value that int.Parse rejects is swallowed by the catch and leaves the previous
                // type in place.
                if (wd_setting != null && wd_setting != string.Empty)
                    m_DefaultWorkDirType = int.Parse(wd_setting);
            }
            catch
            {
            }
            string div_commondata_use = "";
            // For example, type 2 with subdir Server yields the CommonApplicationData folder plus
            // Lanvaria\Server; an unknown type returns an empty string, so WorkDirectory falls
            // back to the startup path.
            switch (m_DefaultWorkDirType)
            {
                case 0: return LanvariaApp.StartupDirectory;
                case 1: return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                case 2:
                    div_commondata_use = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                    div_commondata_use = System.IO.Path.Combine(div_commondata_use, "Lanvaria");
                    div_commondata_use = System.IO.Path.Combine(div_commondata_use, LanvariaApp.m_ApplicationSubDir);
                    return div_commondata_use;
                case 3:
                    div_commondata_use = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                    div_commondata_use = System.IO.Path.Combine(div_commondata_use, "Lanvaria");
                    div_commondata_use = System.IO.Path.Combine(div_commondata_use, LanvariaApp.m_ApplicationSubDir);
                    return div_commondata_use;
                default: return "";
            }

        }


        public static string AssemblyDirectory
        {
            get { return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location); }
        }
        public static string StartupDirectory
        {
            get { return Application.StartupPath; }
        }

        public static string ExecutablePath
        {
            get { return Application.ExecutablePath; }
        }
        public static string Root
        {
            get { return Path.GetPathRoot(StartupDirectory); }
        }
        /// <summary>
        /// These three folders are derived from WorkDirectory on each read, so they follow its
        /// cached value.
        /// </summary>
        public static string TempDirectory
        {
            get { return Path.Combine(WorkDirectory, "Temp"); }
        }
        public static string BackupDirectory
        {
            get { return Path.Combine(WorkDirectory, "Backup"); }
        }
        public static string PluginDirectory
        {
            get { return Path.Combine(WorkDirectory, "Plugins"); }
        }

        public static string MyDocuments
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
        }
#endregion
    }
}
