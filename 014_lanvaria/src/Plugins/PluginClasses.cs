using System;
using System.IO;
using System.Collections;
using System.Security.Permissions;
using System.Runtime.Remoting.Lifetime;
using System.Security;
using System.Collections.Generic;
using System.Xml.Serialization;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.LogServer;
using lanvaria.LogServer.Object;

namespace lanvaria.Plugins
{
	/// <summary>
	/// Класс для записи логов плагина
	/// </summary>
	public class LogPlugin
	{
		static object m_LockObject=new Object();
		static LogObject m_Log;

        static string m_BaseRoot = "Log";
        static string m_BaseSubDir = "Plugin";
        static string m_BasePrefix = "plg_";

        static string m_ConfigRoot = "LOG_root";
        static string m_ConfigSubDir = "LOG_plugin";
        static string m_ConfigPrefix = "LOGpref_plugin";
        
		static ArrayList m_Queue=new ArrayList();
        static bool m_Qindex = false;

		/// <summary>
		/// Subscribing to the close command lets the main log's shutdown also close this file; any
		/// failure to subscribe is ignored so the type still initialises.
		/// </summary>
		static LogPlugin()
		{
			try
			{
				Log.OnCloseCommand += new lanvaria.Objects.MethodInvokerSimple(CloseLog);
			}
			catch (Exception) { }
		}

        /// <summary>
        /// Init keeps the default "plg_" prefix; the per-domain prefix is chosen only when Write
        /// creates the log first.
        /// </summary>
        static private void Init()
        {
            m_Log = new LogObject();
            m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
        }
        
        /// <summary>
        /// Признак немого режима - без журналирования
        /// </summary>
        static public bool Silent
        {
            set
            {
                if (m_Log == null)
                    Init();
                m_Log.SilentMode = value;
            }
        }

        static public string BaseRoot
        {
            set
            {
                if (m_Log == null)
                    Init();
                m_Log.BaseRoot = value;
            }
        }

        /// <summary>
		/// Записать строку в лог файл
		/// </summary>
		/// <param name="Text">Текст</param>
		static public void Write(string Text)
		{
			lock(m_LockObject)
			{
				// While the queue is being drained, a call that re-enters Write on the same thread
				// (the lock is reentrant) appends its text to the queue instead of writing, so
				// lines are not interleaved mid-drain.
				if(m_Qindex)
				{
					m_Queue.Add(Text);
					return;
				}
                m_Qindex = true;
				try
				{

				if(m_Log==null)
				{
					m_Log=new LogObject();
                    // Inside an app domain whose name contains "plugindomain", the prefix gets the
                    // domain hash code so each such domain writes to its own files; e.g. a hash of
                    // 42 gives "plg_00042_".
                    if (AppDomain.CurrentDomain.FriendlyName.ToLower().IndexOf("plugindomain") >= 0)
                        m_BasePrefix = "plg_" + AppDomain.CurrentDomain.GetHashCode().ToString("00000") + "_";
                    else
                        m_BasePrefix = "plg_";
                    m_Log.SetDirs(m_BaseRoot, m_BaseSubDir, m_BasePrefix, m_ConfigRoot, m_ConfigSubDir, m_ConfigPrefix);
				}

				int id=Utils.GetCurrentThreadId();
				string sid=id.ToString();
				// Pads the thread id on the left to seven characters so the log columns stay
				// aligned; longer ids are left as they are.
				if(sid.Length<7)
					sid=(new String(' ',7-sid.Length))+sid;

				DateTime dt=DateTime.Now;
				string stime=dt.ToString("HH:mm:ss:fff");

				m_Log.Write("{0} {1}   {2}",
					stime,sid,Text);
                
				// Queued lines are written with the time and thread id of the outer call, not of
				// the moment they were queued.
				while (m_Queue.Count > 0)
				{
					string otext=(string)m_Queue[0];
					m_Log.Write("{0} {1}   {2}",
						stime,sid,otext);
					m_Queue.RemoveAt(0);
				}
				}
				finally
				{
				m_Qindex = false;
				}
			}
		}
		/// <summary>
		/// CloseLog takes no lock; after it runs, the next Write opens a new log object.
		/// </summary>
		static public void CloseLog()
		{
			if(m_Log!=null)
			{
				m_Log.CloseLog();
				m_Log=null;
			}
		}
    }
	/// <summary>
	/// Обертка для плагина. Здесь хранится основная информация о плагине централизованная для 
	/// сервера. 
	/// </summary>
	public class PluginWrapper
	{
		#region Статические методы
		/// <summary>
		/// Текущая версия PluginWrapper.
		/// </summary>
		static public int CurrentVersion
		{
			get
			{
				return 81022;
			}
		}

		/// <summary>
		/// Возвращает базовый путь для плагинов.
		/// </summary>
		static public string BasePath
		{
			get
			{
				return LanvariaApp.PluginDirectory;
			}
		}

        static public int DefaultRegLoadType
        {
            get
            {
                // Only the exact string "2" selects load type 2; any other value, or none, gives
                // 0.
                if (AppConfiguration.AppSettings["PlugRegLoadType"] == "2")
                    return 2;
                return 0;
            }
        }
		/// <summary>
		/// Событие, которое срабатывает при окончательной загрузке плагина.
		/// </summary>
		static public event LoaderCreatedInvoker LoaderCreated;
		/// <summary>
		/// Событие, которое срабатывает при выгрузке плагина.
		/// </summary>
		static public event LoaderDestroyedInvoker LoaderDestroyed;

		/// <summary>
		/// Метод удалит из событий все обработчики. Это нужно для освобождения плагинов.
		/// </summary>
		static public void ClearStaticEvents()
		{
			// Each handler is removed one by one so that no delegate still references plugin code
			// and the plugins can be released.
			if(LoaderCreated!=null)
			{
				Delegate []handlers=LoaderCreated.GetInvocationList();
				for(int i=handlers.Length-1; i>=0; i--)
				{
					LoaderCreated-=(LoaderCreatedInvoker)handlers[i];
				}
			}

			if(LoaderDestroyed!=null)
			{
				Delegate []handlers=LoaderDestroyed.GetInvocationList();
				for(int i=handlers.Length-1; i>=0; i--)
				{
					LoaderDestroyed-=(LoaderDestroyedInvoker)handlers[i];
				}
			}			
		}

		/// <summary>
		/// Реестр загруженных плагинов. Ключем является GUID плагина, а объектом
		/// экземпляр PluginLoader. Идея его появления заключается в том, чтобы 
		/// не смешивать раные версии.
		/// </summary>
		static Hashtable m_Hash=new Hashtable();
		/// <summary>
		/// Проверить, существует ли плагин с таким id.
		/// </summary>
		/// <param name="id">id плагина</param>
		/// <returns></returns>
		static public bool CheckLoaded(Guid id)
		{
			lock(m_Hash.SyncRoot)
				return m_Hash.Contains(id);
		}

		/// <summary>
		/// Количество загруженных плагинов
		/// </summary>
		static public int CountLoaded
		{
			get
			{
				lock(m_Hash.SyncRoot)
					return m_Hash.Count;
			}
		}

		/// <summary>
		/// Получить текущий экземпляр PluginLoader для определенного плагина по его GUID.
		/// </summary>
		/// <param name="id">GUID плагина</param>
		/// <returns></returns>
		static public PluginLoader GetPluginLoader(Guid id)
		{
			lock(m_Hash.SyncRoot)
			{
				PluginLoader resultPlugin=m_Hash[id] as PluginLoader;
				return resultPlugin;
			}
		}

        /// <summary>
        /// Создать и вернуть экземпляр PluginLoader. Этот метод включает в себя всю логику
        /// обработки плагинов - создание, проверка библиотеки, добавление в реестр,
        /// перегрузка ранней версии.
        /// </summary>
        /// <param name="filepath">Полный путь к библиотеке</param>
        /// <param name="loadtype">Тип загрузки: In-process выполняем в процессе сервера(Application Domain), 
        /// remote method - выполняем в отдельном процессе</param>   
        /// <param name="logmode">Уровень журналирования работы (логи Plugin работы )</param>
        /// <returns></returns>
        static public PluginLoader GetPluginLoader(string filepath, int loadtype, int logmode)
		{
			return _GetPluginLoader(filepath, loadtype, false, logmode, false);
		}

        static public PluginLoader GetPluginLoaderReg(string filepath, int loadtype, int logmode)
        {
            return _GetPluginLoader(filepath, loadtype, false, logmode, true);
        }

        /// <summary>
        /// Создать и вернуть экземпляр PluginLoader в режиме ShadowCopy. 
        /// Обработка параметров стандартная, но без добавления в реестр и 
        /// перегрузки предыдущей версии.
        /// </summary>
        /// <param name="filepath">Полный путь к библиотеке</param>
        /// <param name="logmode">Уровень журналирования работы (логи Plugin работы )</param>
        /// <returns></returns>
		static public PluginLoader GetPluginLoaderShadowCopy(string filepath, int logmode)
		{            
            return _GetPluginLoader(filepath, PluginWrapper.DefaultRegLoadType, true, logmode, false);
		}

        static private PluginLoader _GetPluginLoader(string filepath, int loadtype, bool copyflag, int logmode, bool isregistering)
		{
            string startupPath = LanvariaApp.StartupDirectory;
            string pathForAssembly = filepath;
			// Если файла не нашли, то возвращаем null.

			if(!File.Exists(filepath))
			{
				Log.Write("Plugin assembly not found ("+filepath+")");
				return null;
			}
			// Передадим в remote плагина путь к серверу.
            RemotePluginLoader.StartupPath = LanvariaApp.StartupDirectory;
            // сформируем уникальное имя для каталога
            string dir_wrk = Path.Combine(LanvariaApp.TempDirectory, "PluginWork");
            string fullPath;
            
            // Ten hex characters from a new GUID name the work folder; the loop retries until the
            // name is not already taken.
            do
            {
                fullPath = Path.Combine(dir_wrk, Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10));
            }
            while (Directory.Exists(fullPath));            

            Directory.CreateDirectory(fullPath);

            dir_wrk = fullPath;
            
            // Скопируем файлы библиотеки во временный подкаталог если не регистрация
            if (!isregistering)
            {
                FileOperator.DirectoryCopy(Path.GetDirectoryName(filepath), dir_wrk);
                // У загружемой библиотеки в месте сервера сменим путь на новый
                pathForAssembly = Path.Combine(dir_wrk, Path.GetFileName(filepath));
            }
            else if (AppConfiguration.AppSettings["Plugin_CopyOnRegister"] == "1")
            {
                File.Copy(filepath, Path.Combine(dir_wrk, Path.GetFileName(filepath)));
                pathForAssembly = Path.Combine(dir_wrk, Path.GetFileName(filepath));
            }

			PluginLoader resultPlugin=null;
            try
            {
                resultPlugin = new PluginLoader(startupPath, loadtype, copyflag, pathForAssembly);
			}
			catch(Exception ex)
			{
				Log.Write("Error creating plugin: "+ex.ToString());
				return null;
			}

			// Установим уровень журналирования, перед тем как вызвать метод LoadAssembly  
			resultPlugin.LogMode = logmode;
			// Загружает библиотеку на стороне процесса сервера.
			if(!resultPlugin.LoadAssembly(pathForAssembly))
			{
                Log.Write("Could not load plugin assembly (" + pathForAssembly+")");
				// If the assembly fails to load, the loader's process is closed so that no loader
				// is left behind.
				resultPlugin.CloseProcess();
				return null;
			}
			// Проверка правильности библиотеки
			bool ok=resultPlugin.CheckPluginCorrectness();

			if(ok)
			{
				resultPlugin.HandleRemoteEvents();
				Guid pluginId=resultPlugin.GetId();
				
				// Shadow copies are returned without being registered, so several copies of the
				// same id can exist alongside the registered one.
				if(copyflag)
				{
					Log.Write("Copy of plugin was created ("+filepath+", "+pluginId+")");
										
					return resultPlugin;
				}

				lock(m_Hash.SyncRoot)
				{
					// The first loader for an id wins; the check and the insert happen under the
					// same lock, so two concurrent loads of one id cannot both register.
					if(!m_Hash.Contains(pluginId))
					{
						m_Hash[resultPlugin.GetId()]=resultPlugin;
                        // Only log modes 1 and 2 write the success line to the plugin log.
                        switch (logmode)
                        {
                            case 1:
                            case 2:
                                {
                                    string mess = string.Format("[{0}]:  --@ Loaded successfully id={1}",
                                                resultPlugin.GetHashCode(), pluginId);
                                    LogPlugin.Write(mess);
                                    break;
                                }
                            case 0:
                                break;
                            default:
                                break;
                        }

                        // LoaderCreated is raised while the registry lock is held, so handlers
                        // that touch the registry from another thread will wait.
                        if (LoaderCreated != null)
                        {
                            LoaderCreated(pluginId, resultPlugin);
                        }                    

						Log.Write("Plugin was created ("+filepath+", "+pluginId+")");
                        return resultPlugin;
					}
				}

				// Была найдена ранее загруженная копия библиотеки
				resultPlugin.Unload();
				// This read happens outside the lock, so it can return null if the id was removed
				// in the meantime.
				return m_Hash[pluginId] as PluginLoader;
			}
			else 
			{
				Log.Write("Plugin interface error ("+filepath+")");
				resultPlugin.Unload();
				return null;
			}		
		}

		/// <summary>
		/// Проверить библиотеку плагина на корректность.
		/// Возвращает 1, если файл не найден, и 2, если библиотеку не удалось загрузить.
		/// </summary>
		/// <param name="filepath">Полный путь к библиотеке</param>
		/// <param name="loadtype">Тип загрузки: In-process или в отдельном процессе</param>
		/// <param name="map">Возвращаемые данные об ошибке библиотеки</param>
		static public int CheckAssemblyState(string filepath, int loadtype, ref string map)
		{ 
            // Returns 1 if the file is missing, 2 if the assembly does not load, and otherwise the
            // result of CheckPluginCorrectnessLog. The loader is built as a copy and is never
            // registered.
            string startupPath = LanvariaApp.StartupDirectory;
            // Если файла не нашли, то выходим.
			PluginLoader resultPlugin = null;

            if (File.Exists(filepath))
            {
                // Обертка
                resultPlugin = new PluginLoader(startupPath, loadtype, true, filepath);
                // Загрузка библиотеки.
                if (!resultPlugin.LoadAssembly(filepath))
                {
                    resultPlugin.CloseProcess();
                    return 2;
                }
            }
            else
            {
                return 1;
            }

			int result=resultPlugin.CheckPluginCorrectnessLog(ref map);
			resultPlugin.Unload();

			return result;
		}

		/// <summary>
		/// Выгрузить все плагины
		/// </summary>
		static public void UnloadAll()
		{			
			DictionaryEntry []copies=null;
			// The registry is copied and cleared under the lock, and the loaders are then unloaded
			// outside it, so event handlers do not run while the lock is held.
			lock(m_Hash.SyncRoot)
			{
                copies = new DictionaryEntry[m_Hash.Count];
				m_Hash.CopyTo(copies,0);
                m_Hash.Clear();
			}

			for (int i = 0; i < copies.Length; i++)
			{
				DictionaryEntry de = copies[i];
				Guid id = (Guid)de.Key;
				PluginLoader loader = de.Value as PluginLoader;

                // LoaderDestroyed is raised only for loaders whose Unload returns true. Entries
                // that fail to unload are still dropped from the registry.
                if (loader.Unload())
                {
                    if (LoaderDestroyed != null)
                    {
                        LoaderDestroyed(id, loader);
                    }	
                }
			}
		}
		/// <summary>
		/// Выгрузить плагин по его идентификатору
		/// </summary>
		/// <param name="id">Идентификатор плагина</param>
		/// <returns>Вернет false, если выгружать не нужно, т.к. этот плагин отладочный</returns>
		static public bool Unload(Guid id)
		{
			PluginLoader loader=null;
			// This lookup is not locked. Application-domain loaders are left loaded and return
			// false; every other case returns true, even when the id is unknown.
			loader = m_Hash[id] as PluginLoader;

			if(loader!=null)
			{
				if(loader.IsApplicationDomain)
				{
					return false;
				}
				else if(loader.Unload())
				{
					if(LoaderDestroyed!=null)
					{						
						LoaderDestroyed(id, loader);
					}
					lock(m_Hash.SyncRoot)
					{
						if(m_Hash.Contains(id))
						{
							m_Hash.Remove(id);
						}
					}
				}
			}
            return true;
		}
        /// <summary>
        /// Выгрузить плагин для Remote процесса
        /// </summary>                
        /// <param name="id">Идентификатор плагина</param>
        /// <param name="loader">Плагин</param>
        static public bool UnloadRemoteProc(Guid id, PluginLoader loader)
        {
            if (loader == null)
                return true;

            if (loader.IsApplicationDomain)
            {
                return false;
            }
            
            // A shadow copy is never registered, so it is unloaded without raising LoaderDestroyed
            // or touching the registry.
            if (loader.Unload() && !loader.IsShadowCopy)
            {
                if (LoaderDestroyed != null)
                {
                    LoaderDestroyed(id, loader);
                }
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

        static public bool Unload(PluginLoader loader)
        {
            if (loader == null)
	                return true;
            Guid id = loader.GetId();
            
                if (loader.IsApplicationDomain)
                {
                    return false;
                }
                
                if(loader.Unload() && !loader.IsShadowCopy)
                {
                    if (LoaderDestroyed != null)
                    {
                        LoaderDestroyed(id, loader);
                    }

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
        static public void UnloadForce(Guid id)
        {
            PluginLoader loader = null;
            loader = m_Hash[id] as PluginLoader;

            if (loader != null)
            {
                // Before unloading, the plugin is told it is being unloaded. Application-domain
                // loaders are only unhooked from events, not unloaded, and the entry is then
                // removed no matter what Unload returns.
                loader.DoQuerySimple(EDoQueryType.PluginUnload);
                if (!loader.IsApplicationDomain)
                {
                    loader.Unload();
                }
                else
                {
                    loader.Unhandle();
                }

                if (LoaderDestroyed != null)
                {
                    LoaderDestroyed(id, loader);
                }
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
    }
}
