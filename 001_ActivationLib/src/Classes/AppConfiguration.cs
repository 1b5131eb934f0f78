/*
 * Holds one process-wide settings source behind static members and caches two derived directories.
 * Init() reads the application's configuration file, while Init(path) parses an XML file. If
 * neither has run, the first read of AppSettings calls Init().
 */
using ActivationLib.Objects;
using System.IO;
using System.Reflection;
using System.Collections;

namespace ActivationLib.Classes
{
    internal class AppConfiguration
    {
        private AppConfiguration(){}

        public static IAppSettingsConfiguration AppSettings
        {
            get
            {
                if (appsettings == null) { Init(); }
                return appsettings;
            }
        }

        public static bool UpdateValues(Hashtable hash)
        {
            // Only the XML-backed source accepts runtime updates. A file-backed source, or no
            // source yet, makes this return false.
            if (appsettings is AppConfigurationXml) { (appsettings as AppConfigurationXml).UpdateValues(hash); }
            else { return false; }    
            return true;
        }

        public static void ResetPaths()
        {
            // Clearing the caches makes the next read of StartupPath or ModulePath compute it
            // again.
            m_StartupPath = string.Empty;
            m_ModulePath = string.Empty;
            LanvariaApp.ResetPaths();
        }

        public static string StartupPath
        {
            get
            {
                // An empty string marks the cache as unset, so an empty WorkDirectory is fetched
                // again on every read.
                if (m_StartupPath == string.Empty) { m_StartupPath = LanvariaApp.WorkDirectory; }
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
                    // Falls back to the folder of the executing assembly when MODULE_ROOTDIR is
                    // missing or empty.
                    if (m_ModulePath == null || m_ModulePath == string.Empty) { m_ModulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
                }

                return m_ModulePath;
            }
        }

        public static void Init() { lock (m_Lock) appsettings = new AppConfigurationFile(); }

        public static void Init(string path) { lock (m_Lock) appsettings = new AppConfigurationXml(path); }

        private static IAppSettingsConfiguration appsettings = null;
        private static object m_Lock = new object();

        private static string m_StartupPath = string.Empty;
        private static string m_ModulePath = string.Empty;
    }
}
