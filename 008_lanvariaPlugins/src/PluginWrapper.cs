/*
 * Keeps a process-wide registry of loaded plugins keyed by the plugin's Guid, and defines the
 * enums and delegates that go with it. _GetPluginLoader is the single path behind the public
 * factory methods. It copies the plugin into a fresh work directory, creates a PluginLoader, and
 * loads and checks the assembly. Unless it is a shadow copy, it then registers the loader in
 * m_Hash and raises LoaderCreated. The Unload methods reverse this, raising LoaderDestroyed and
 * removing the entry. Access to m_Hash is guarded by its SyncRoot.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.LogServer;
using lanvaria.Tcp;

namespace lanvaria.Plugins
{
    #region enums

    /// <summary>
    /// Типы входных данных для плагина.
    /// </summary>
    public enum EPluginInputParamType
    {
        /// <summary>A type a plugin did not give (or gave by name).</summary>
        NotDefined = 0,
        ptString = 1,
        ptInt = 2,
        ptDateTime = 3,
        ptArgument = 4,
        ptTable = 5,
        ptTableQuery = 6,
        ptFixedList = 7,

        // The names the script editor's plugin parameter page (018) uses.
        String = ptString,
        /// <summary>
        /// The aliases share values with the pt names, so either spelling parses to the same
        /// number. Converting a value back to a name may yield either one.
        /// </summary>
        Int = ptInt,
        DateTime = ptDateTime,
        Argument = ptArgument,
        Table = ptTable,
        TableQuery = ptTableQuery,
        FixedList = ptFixedList
    }

    /// <summary>
    /// Типы выходных данных для плагина.
    /// </summary>
    public enum EPluginOutputParamType
    {
        ptString = 1,
        ptInt = 2,
        ptDateTime = 3,
        ptVariable = 4
    }

    /// <summary>
    /// Результат выполнения команды для плагина.
    /// </summary>
    public enum EPluginInteractionAnswer
    {
        Sent = 1,
        DestinationNotSpecified = 101,
        DestinationClientNotFound = 102,
        DestinationClientNotLoaded = 103,
        DestinationPluginNotFound = 104,
        DestinationPluginLoadError = 105,
        DestinationClientNotHandled = 107,
        QueryTimeout = 108,
        QueryNoAnswer = 109
    }

    /// <summary>
    /// Тип запроса мапперу от плагина.
    /// </summary>
    public enum EDoQueryType
    {
        TabChange = 20101,
        FormShow = 20201,
        FormHide = 20202,
        PhoneEvent = 20301,
        ConferenceEvent = 20302,
        PluginLoaded = 20401,
        PluginStarted = 20402,
        PluginUnload = 20403,
        Interaction = 20501,
        CloseCard = 20601,
        UserEvent = 20701
    }

    /// <summary>
    /// DefaultRegLoadType yields only AnotherDomain or AnotherProcess.
    /// </summary>
    public enum EPluginLoadMode
    {
        /// <summary>
        /// Плагин загружается во второй домен
        /// </summary>
        AnotherDomain = 0,
        /// <summary>
        /// Плагин загружается в собственный домен внутри процесса
        /// </summary>
        ApplicationDomain = 1,
        /// <summary>
        /// Плагин загружается в отдельном процессе
        /// </summary>
        AnotherProcess = 2
    }

    #endregion

    public delegate void LoaderCreatedInvoker(Guid id, PluginLoader ldr);
    public delegate void LoaderDestroyedInvoker(Guid id, PluginLoader ldr);
    /// <summary>
    /// Signature of the OnQuery events: XML in, answer string out.
    /// </summary>
    public delegate string PluginQueryInvoker(string xml);
    public delegate string PluginQueryInvokerDetailed(object sender, string xml);
    public delegate void LogInvoker(string str);

    public class PluginWrapper
    {
        /// <summary>
        /// Guid to PluginLoader. Shadow copies and failed loads never enter it.
        /// </summary>
        static private Hashtable m_Hash = new Hashtable();

        public PluginWrapper()
        {
        }

        /// <summary>
        /// Matches the numeric suffix of IPlugin_081022.
        /// </summary>
        public static int CurrentVersion { get { return 81022; } }
        public static string BasePath { get { return LanvariaApp.PluginDirectory; } }
        #region Manager members

        static private LoaderCreatedInvoker m_LoaderCreated;
        public static event LoaderCreatedInvoker LoaderCreated
        {
            // Delegates are immutable, so the loop rebuilds the combined list and retries when
            // another thread changed the field between the read and the exchange. This adds
            // handlers without a lock.
            add
            {
                LoaderCreatedInvoker current;
                LoaderCreatedInvoker combined;
                do
                {
                    current = m_LoaderCreated;
                    combined = (LoaderCreatedInvoker)Delegate.Combine(current, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref m_LoaderCreated, combined, current) != current);
            }
            remove
            {
                LoaderCreatedInvoker current;
                LoaderCreatedInvoker combined;
                do
                {
                    current = m_LoaderCreated;
                    combined = (LoaderCreatedInvoker)Delegate.Remove(current, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref m_LoaderCreated, combined, current) != current);
            }
        }

        private static LoaderDestroyedInvoker m_LoaderDestroyed;
        public static event LoaderDestroyedInvoker LoaderDestroyed
        {
            add
            {
                LoaderDestroyedInvoker current;
                LoaderDestroyedInvoker combined;
                do
                {
                    current = m_LoaderDestroyed;
                    combined = (LoaderDestroyedInvoker)Delegate.Combine(current, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref m_LoaderDestroyed, combined, current) != current);
            }
            remove
            {
                LoaderDestroyedInvoker current;
                LoaderDestroyedInvoker combined;
                do
                {
                    current = m_LoaderDestroyed;
                    combined = (LoaderDestroyedInvoker)Delegate.Remove(current, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref m_LoaderDestroyed, combined, current) != current);
            }
        }

        /// <summary>
        /// Detaches every handler through the remove accessors, walking each invocation list from
        /// last to first.
        /// </summary>
        public static void ClearStaticEvents()
        {
            if (m_LoaderCreated != null)
            {
                Delegate[] handlers = m_LoaderCreated.GetInvocationList();
                for (int k = handlers.Length - 1; k >= 0; k--)
                    LoaderCreated -= (LoaderCreatedInvoker)handlers[k];
            }

            if (m_LoaderDestroyed != null)
            {
                Delegate[] handlers = m_LoaderDestroyed.GetInvocationList();
                for (int k = handlers.Length - 1; k >= 0; k--)
                    LoaderDestroyed -= (LoaderDestroyedInvoker)handlers[k];
            }
        }

        public static bool CheckLoaded(Guid id)
        {
            lock (m_Hash.SyncRoot)
            {
                return m_Hash.Contains(id);
            }
        }

        public static int CountLoaded
        {
            get
            {
                lock (m_Hash.SyncRoot)
                {
                    return m_Hash.Count;
                }
            }
        }

        /// <summary>
        /// Returns null when the id is not registered, because the Hashtable indexer gives null for
        /// a missing key.
        /// </summary>
        public static PluginLoader GetPluginLoader(Guid id)
        {
            lock (m_Hash.SyncRoot)
            {
                return (m_Hash[id] as PluginLoader);
            }
        }

        public static PluginLoader GetPluginLoader(string filepath, int loadtype, int logmode)
        {
            return _GetPluginLoader(filepath, loadtype, false, logmode, false);
        }
        public static PluginLoader GetPluginLoaderReg(string filepath, int loadtype, int logmode)
        {
            return _GetPluginLoader(filepath, loadtype, false, logmode, true);
        }
        /// <summary>
        /// Uses the default registration load mode and copyflag true, so the loader is returned
        /// without being registered.
        /// </summary>
        public static PluginLoader GetPluginLoaderShadowCopy(string filepath, int logmode)
        {
            return _GetPluginLoader(filepath, DefaultRegLoadType, true, logmode, false);
        }
        /// <summary>
        /// isregistering changes only how files are copied. copyflag decides whether the result
        /// goes into m_Hash.
        /// </summary>
        private static PluginLoader _GetPluginLoader(string filepath, int loadtype, bool copyflag, int logmode, bool isregistering)
        {
            string path = LanvariaApp.StartupDirectory;
            string asm = filepath;

            // A missing file returns null before any work directory is created.
            if (!File.Exists(filepath))
            {
                Log.Write("Plugin assembly not found (" + filepath + ")");
                return null;
            }

            RemotePluginLoader.StartupPath = LanvariaApp.StartupDirectory;

            string workcopy = Path.Combine(LanvariaApp.TempDirectory, "PluginWork");
            string tempwork = "";
            // Tries random 10-character names under TempDirectory\PluginWork until it finds one
            // that does not exist yet.
            do
            {
                tempwork = Path.Combine(workcopy, Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10));
            }
            while (Directory.Exists(tempwork));
            Directory.CreateDirectory(tempwork);
            workcopy = tempwork;

            if (!isregistering)
            {
                // Copies the plugin's whole directory, so files beside the assembly come along,
                // and loads from the copy's path.
                FileOperator.DirectoryCopy(Path.GetDirectoryName(filepath), workcopy);
                asm = Path.Combine(workcopy, Path.GetFileName(filepath));
            }
            else
            {
                // если это регистрация, проверим, нужно ли копирование
                if (AppConfiguration.AppSettings["Plugin_CopyOnRegister"] == "1")
                {
                    // The assembly file alone is copied, and only when Plugin_CopyOnRegister is
                    // "1". Otherwise the original path is loaded and the work directory stays
                    // empty.
                    File.Copy(filepath, Path.Combine(workcopy, Path.GetFileName(filepath)));
                    asm = Path.Combine(workcopy, Path.GetFileName(filepath));
                }
            }

            PluginLoader instance = null;
            try
            {
                instance = new PluginLoader(path, loadtype, copyflag, asm);
            }
            catch (Exception ex)
            {
                Log.Write("Error creating plugin: " + ex.ToString());
                return null;
            }
            instance.LogMode = logmode;
            
            // The loader is closed on failure so its host process or domain does not linger.
            if (!instance.LoadAssembly(asm))
            {
                Log.Write("Could not load plugin assembly (" + asm + ")");
                instance.CloseProcess();
                return null;
            }

            bool checker = instance.CheckPluginCorrectness();
            if (checker)
            {
                // Remote events are hooked only once the interface check has passed, and before
                // the id is read.
                instance.HandleRemoteEvents();

                Guid id = instance.GetId();

                // Shadow copies are returned unregistered, with no LoaderCreated raised, so the
                // registered loader for the same id is untouched.
                if (copyflag)
                {
                    Log.Write("Copy of plugin was created (" + filepath + ", " + id.ToString() + ")");
                    return instance;
                }

                // The check and the insert happen under one lock, so two concurrent loads of the
                // same id cannot both register. LoaderCreated also runs inside this lock.
                lock (m_Hash.SyncRoot)
                {
                    if (!m_Hash.Contains(id))
                    {
                        m_Hash[instance.GetId()] = instance;

                        switch (logmode)
                        {
                            // Only log modes 1 and 2 write the line, for example "[hash]:  --@
                            // Loaded successfully id=guid", to the plugin log.
                            case 1:
                            case 2:
                                string NumberStr = string.Format("[{0}]:  --@ Loaded successfully id={1}", instance.GetHashCode(), id);
                                LogPlugin.Write(NumberStr);
                                break;
                            default:
                                break;
                        }

                        if (m_LoaderCreated != null) m_LoaderCreated(id, instance);

                        Log.Write("Plugin was created (" + filepath + ", " + id.ToString() + ")");
                        return instance;
                    }
                }

                // The id was already registered: the new instance is unloaded and the existing
                // loader is returned. Loading the same plugin twice gives back the first loader.
                instance.Unload();
                return m_Hash[id] as PluginLoader;
            }
            else
            {
                Log.Write("Plugin interface error (" + filepath + ")");
                instance.Unload();
                return null;
            }
        }

        /// <summary>The codes CheckAssemblyState gives, by the names the script editor's plugin dialog (018 PluginModuleForm) checks them under.</summary>
        public const int CAC_NoError = 0;
        public const int CAC_FileNameNotFormatted = 1;
        public const int CAC_ResolveEventException = 2;
        public const int CAC_CfgVarIsEmpty = 3;
        public const int CAC_PluginIdNotMatch = 4;
        public const int CAC_PlatformNotMatch = 5;

        /// <summary>
        /// Returns 1 when the file is missing, 2 when the assembly cannot be loaded, otherwise the
        /// loader's own check code (3 no exported types, 4 no type passed the check, 5 no assembly
        /// loaded); map carries the check details back.
        /// </summary>
        public static int CheckAssemblyState(string filepath, int loadtype, ref string map)
        {
            string path = LanvariaApp.StartupDirectory;
            PluginLoader instance = null;

            if (File.Exists(filepath))
            {
                // copyflag true, with no work directory: the original file is loaded directly and
                // the loader is never registered.
                instance = new PluginLoader(path, loadtype, true, filepath);
                if (!instance.LoadAssembly(filepath))
                {
                    instance.CloseProcess();
                    return 2;
                }
            }
            else
            {
                return 1;
            }

            // The instance is unloaded whatever the check returns. A throwing constructor
            // propagates to the caller.
            int c = instance.CheckPluginCorrectnessLog(ref map);
            instance.Unload();
            return c;
        }

        /// <summary>
        /// Takes a snapshot and clears the table under the lock, then unloads outside it. Entries
        /// whose Unload fails are still dropped, but they get no LoaderDestroyed.
        /// </summary>
        public static void UnloadAll()
        {
            DictionaryEntry[] array;
            lock (m_Hash.SyncRoot)
            {
                array = new DictionaryEntry[m_Hash.Count];
                m_Hash.CopyTo(array, 0);
                m_Hash.Clear();
            }
            for (int k = 0; k < array.Length; k++)
            {
                DictionaryEntry entry = array[k];

                Guid id = (Guid)entry.Key;
                PluginLoader loader = entry.Value as PluginLoader;
                if (loader.Unload())
                {
                    if (m_LoaderDestroyed != null) m_LoaderDestroyed(id, loader);
                }
            }
        }

        /// <summary>
        /// Returns false only for ApplicationDomain loaders, which stay registered. An unknown id
        /// returns true. The entry is removed only after a successful Unload, and LoaderDestroyed
        /// fires first.
        /// </summary>
        public static bool Unload(Guid id)
        {
            PluginLoader loader = null;
            loader = m_Hash[id] as PluginLoader;
            if (loader != null)
            {
                if (loader.IsApplicationDomain) return false;

                if (loader.Unload())
                {
                    if (m_LoaderDestroyed != null) m_LoaderDestroyed(id, loader);
                    lock (m_Hash.SyncRoot)
                    {
                        if (m_Hash.Contains(id))
                        {
                            m_Hash.Remove(id);
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Like Unload(Guid), but the caller supplies the loader. Shadow copies are unloaded
        /// without an event or a table change, since they were never registered.
        /// </summary>
        public static bool UnloadRemoteProc(Guid id, PluginLoader loader)
        {
            if (loader == null) return true;

            if (loader.IsApplicationDomain) return false;

            if (loader.Unload() && !loader.IsShadowCopy)
            {
                if (m_LoaderDestroyed != null) m_LoaderDestroyed(id, loader);
                lock (m_Hash.SyncRoot)
                {
                    if (m_Hash.Contains(id))
                    {
                        m_Hash.Remove(id);
                    }
                }
            }

            return true;
        }
        public static bool Unload(PluginLoader loader)
        {
            if (loader == null) return true;

            // The id is read from the loader before the ApplicationDomain check.
            Guid id = loader.GetId();
            if (loader.IsApplicationDomain) return false;

            if (loader.Unload() && !loader.IsShadowCopy)
            {
                if (m_LoaderDestroyed != null) m_LoaderDestroyed(id, loader);
                lock (m_Hash.SyncRoot)
                {
                    if (m_Hash.Contains(id))
                    {
                        m_Hash.Remove(id);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Tells the plugin it is being unloaded first. ApplicationDomain loaders are only
        /// unhooked, not unloaded. The event and the removal happen whether Unload succeeds or not.
        /// </summary>
        public static void UnloadForce(Guid id)
        {
            PluginLoader loader = null;
            loader = m_Hash[id] as PluginLoader;
            if (loader != null)
            {
                loader.DoQuerySimple(EDoQueryType.PluginUnload);

                if (!loader.IsApplicationDomain)
                {
                    loader.Unload();
                }
                else
                {
                    loader.Unhandle();
                }
                
                if (m_LoaderDestroyed != null) m_LoaderDestroyed(id, loader);

                lock (m_Hash.SyncRoot)
                {
                    if (m_Hash.Contains(id))
                    {
                        m_Hash.Remove(id);
                    }
                }
            }
        }

        #endregion

        public static int DefaultRegLoadType
        {
            get
            {
                // AnotherProcess is the fallback passed to IsNullInt. Any value other than 2 maps
                // to AnotherDomain, so 1 (ApplicationDomain) yields 0.
                int type = Utils.IsNullInt(AppConfiguration.AppSettings["PlugRegLoadType"], (int)EPluginLoadMode.AnotherProcess);
                switch (type)
                {
                    case (int)EPluginLoadMode.AnotherProcess:
                        return (int)EPluginLoadMode.AnotherProcess;
                    default:
                        return (int)EPluginLoadMode.AnotherDomain;
                }
            }
        }
    }
}
