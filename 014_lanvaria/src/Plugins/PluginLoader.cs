/*
 * Hosts one plugin assembly in one of three ways, chosen by the constructor's load type. It can
 * run in the current domain through a RemotePluginLoader, in a new shadow-copying AppDomain
 * through a proxy to the same type, or in a separate starter process reached over TCP through a
 * TcpPluginLoader. Every later call goes by reflection on that remoteLoader object.
 * InvokeRemoteMethod calls a loader method by name, while InvokeLibMethod routes a plugin method
 * name through the loader's "InvokeMethod"; most public wrappers pass their own method name as the
 * remote name. Queries raised by the plugin come back through HandleRemoteEvents and
 * mapper_OnQuery to OnQueryDetailed subscribers. A ten-second ping timer runs from construction
 * until Unload, which tears everything down once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using lanvaria.Classes;
using System.Timers;
using lanvaria.Fake.Queries;
using lanvaria.Fake;
using lanvaria.Objects.Collections;

namespace lanvaria.Plugins
{
	/// <summary>
	/// Plugin Loader
	/// 
	/// </summary>
	public class PluginLoader : MarshalByRefObject
	{
		#region Fields
        // name
        private string m_AssemblyName = "";
        // name+path
        private string m_AssemblyPath = "";
        // load mode
        private int m_LoadType = (int)EPluginLoadMode.AnotherDomain;

        // domain object, for domain load
        private AppDomain appDomain;
        // object of foreign type
        private Object remoteLoader;

        // reference to remote process
        private Process remoteProcess;

        // shadow copy flag
        private bool m_IsShadowCopy = false;

        /// <summary>
        /// Environment.TickCount taken in the constructor and cast to uint, so a negative tick
        /// count wraps to a large positive value instead of staying negative.
        /// </summary>
        private uint m_CreateTick;

        /// <summary>
        /// Compared against EPluginLoadLogMode values in every logging switch; a value matching
        /// none of None, Minimal or Detailed logs nothing, because those switches have no default
        /// branch.
        /// </summary>
        private int m_LogMode;

        /// <summary>
        /// Set at the end of a successful Unload so that a second Unload call returns false without
        /// touching the already released loader.
        /// </summary>
        private bool m_AlreadyUnloaded = false;

        /// <summary>
        /// Held by the constructor around the TCP port pick, the starter process launch and the
        /// connect retry loop.
        /// </summary>
        private object m_TcpPortLock = new object();

        /// <summary>
        /// Cache for GetId, where Guid.Empty means not fetched yet; tcp_SocketClosed passes it to
        /// PluginWrapper.UnloadRemoteProc as it stands at that moment.
        /// </summary>
        private Guid m_Id = Guid.Empty;

        /// <summary>
        /// Backing delegate for the OnQueryDetailed event, replaced only through the
        /// compare-exchange loops in its add and remove accessors.
        /// </summary>
        private PluginQueryInvokerDetailed er;
		#endregion

		#region Properties


        /// <summary>
        /// имя сборки
        /// </summary>
		public string AssemblyName 
		{
            // Stays empty until LoadAssembly succeeds, and then holds only the file name part of
            // the loaded path.
            get { return m_AssemblyName; }
		}
        /// <summary>
        /// путь к сборке
        /// </summary>
		public string AssemblyPath 
		{
            // Set only by a successful LoadAssembly, to the exact string passed to it.
            get { return m_AssemblyPath; }
		}

        /// <summary>
        /// Reports true only for ApplicationDomain mode; Unload reads it to decide whether to
        /// unload appDomain, so AnotherProcess counts as false here too.
        /// </summary>
        public bool IsApplicationDomain
        {
            get
            {
                return m_LoadType == (int)EPluginLoadMode.ApplicationDomain ? true : false;
            }
            set
            {
                // The setter can only choose between ApplicationDomain and AnotherDomain, and it
                // changes the stored mode without rehosting the already created loader.
                if (value == true)
                {
                    m_LoadType = (int)EPluginLoadMode.ApplicationDomain;
                }
                else
                {
                    m_LoadType = (int)EPluginLoadMode.AnotherDomain;
                }
            }
        }

        /// <summary>
        /// Raw EPluginLoadMode value as given to the constructor, including AnotherProcess, which
        /// IsApplicationDomain cannot express.
        /// </summary>
        public int LoadType
        {
            get { return m_LoadType; }
        }

        /// <summary>
        /// Reports the copyflag argument given to the constructor.
        /// </summary>
        public bool IsShadowCopy
        {
            get { return m_IsShadowCopy; }
        }

        public uint CreateTick
        {
            get { return m_CreateTick; }
        }

        /// <summary>
        /// Read at the time of each call, so changing it affects the very next logged remote call,
        /// query or ping.
        /// </summary>
        public int LogMode
        {
            get { return m_LogMode; }
            set { m_LogMode = value; }
        }
		#endregion

		#region Methods
        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="functionDirectory">Текущая папка - папка с данными (наличие сборки в которой обязательно)</param>
        /// <param name="loadtype">Аргумент <see cref="lanvaria.Objects.Static.EPluginLoadMode"/>.</param>
        /// <param name="copyflag">Копировать файлы сборки/сборок.</param>
        /// <param name="asmpath">Путь к сборке плагина.</param>
        public PluginLoader(string functionDirectory, int loadtype, bool copyflag, string asmpath)
        {
            // The load type is stored before the switch, so LoadType and IsApplicationDomain
            // reflect it even if hosting below throws.
            m_LoadType = loadtype;
            m_IsShadowCopy = copyflag;
            m_CreateTick = (uint)Environment.TickCount;

            // An int matching none of the three cases leaves remoteLoader null, and the reflection
            // call after the switch then throws NullReferenceException out of the constructor.
            switch ((EPluginLoadMode)loadtype)
            {
                case EPluginLoadMode.ApplicationDomain:
                    {
                        // In-process mode creates the loader directly with no proxy, and it is the
                        // only mode that passes true to HandleExceptions.
                        remoteLoader = new RemotePluginLoader();

                        LogPlugin.Write("--------- Creating object in application domain ---------");
                        LogPlugin.Write("Base domain directory is: " + AppDomain.CurrentDomain.BaseDirectory);
                        LogPlugin.Write("Plugin asm: " + asmpath);
                        LogPlugin.Write("Relative search path is: " + AppDomain.CurrentDomain.RelativeSearchPath);
                        LogPlugin.Write("---------------------------------------------");

                        (remoteLoader as IRemotePluginLoader).HandleExceptions(true);
                    }
                    break;

                case EPluginLoadMode.AnotherDomain:
                    {
                        // Holds the directory of the plugin, not a file path; for example,
                        // "C:\p\plug\a.dll" gives "C:\p\plug".
                        string asmFullPath = Path.GetDirectoryName(asmpath);
                        // The data folder and plugin folder become the shadow-copy directory list,
                        // so assemblies found there are copied before loading and the originals
                        // stay replaceable.
                        string probepath = functionDirectory + ";" + asmFullPath;
                        // Probing list for the new domain: the data folder, the plugin folder, the
                        // host base directory and its PlugIns subfolder, all separated by
                        // semicolons.
                        string searchpath = functionDirectory + ";" + asmFullPath + ";" + AppDomain.CurrentDomain.BaseDirectory + ";" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns");
                        string applicationBase = functionDirectory;

                        // Overrides the data folder assignment above, so the plugin's own folder
                        // is the new domain's base and the data folder is reached only through the
                        // path lists.
                        applicationBase = asmFullPath;
                        AppDomainSetup ads = new AppDomainSetup();
                        ads.ApplicationBase = applicationBase;
                        ads.PrivateBinPath = searchpath;
                        // A fresh GUID in both the application name and the domain name keeps each
                        // plugin domain distinct even when the same assembly is loaded twice.
                        ads.ApplicationName = "lanvaria " + Guid.NewGuid().ToString();
                        // Shadow copying is switched on here regardless of copyflag.
                        ads.ShadowCopyFiles = "true";
                        ads.ShadowCopyDirectories = probepath;
                        // The plugin's own config file is used, for example "a.dll.config" next to
                        // "a.dll".
                        ads.ConfigurationFile = asmpath + ".config";

                        this.appDomain = AppDomain.CreateDomain("PluginDomain " + Guid.NewGuid().ToString(), null, ads);

                        // The loader type lives in this same assembly, so its file location is
                        // what the new domain must load the RemotePluginLoader type from.
                        Assembly exec = Assembly.GetExecutingAssembly();
                        string path = exec.Location;

                        LogPlugin.Write("--------- Creating object in domain ---------");
                        LogPlugin.Write("Loader assembly path: " + path);
                        LogPlugin.Write("Plugin assembly path: " + asmpath);
                        LogPlugin.Write("---------------------------------------------");

                        // CreateInstanceFromAndUnwrap returns a proxy, so each later reflection
                        // call on remoteLoader crosses into the plugin domain.
                        this.remoteLoader = appDomain.CreateInstanceFromAndUnwrap(path, "lanvaria.Plugins.RemotePluginLoader");

                        (remoteLoader as IRemotePluginLoader).SetAssemblyPath(asmpath);
                        (remoteLoader as IRemotePluginLoader).HandleExceptions(false);
                        (remoteLoader as IRemotePluginLoader).SetDomainFlag();
                    }
                    break;

                case EPluginLoadMode.AnotherProcess:
                    {
                        // Default starter executable, used unless a PlugTcp_ setting names an
                        // existing file.
                        string pluginstarter = Path.Combine(lanvaria.Objects.LanvariaApp.StartupDirectory, "lanvaria.PluginStarter.exe");

                        string asmname = Path.GetFileNameWithoutExtension(asmpath);
                        // The key uses the lower-cased file name without extension, for example
                        // "...\Report.DLL" gives "PlugTcp_report".
                        string asmkey = string.Format("PlugTcp_{0}", asmname.ToLower());
                        string asmval = lanvaria.Classes.AppConfiguration.AppSettings[asmkey];
                        // if there is PlugTcp_%plugname%.exe specify path to plugin starter
                        if (asmval != null)
                        {
                            // The configured value is tried as given, then combined with the
                            // plugin's folder, then combined with the startup directory; the first
                            // existing file wins, and otherwise the default starter stays.
                            if (File.Exists(asmval))
                                pluginstarter = asmval;
                            else
                            {
                                asmval = Path.Combine(Path.GetDirectoryName(asmpath), asmval);
                                if (File.Exists(asmval))
                                    pluginstarter = asmval;
                                else
                                {
                                    asmval = Path.Combine(lanvaria.Objects.LanvariaApp.StartupDirectory, asmval);
                                    if (File.Exists(asmval))
                                        pluginstarter = asmval;
                                }
                            }
                        }

                        // binary tcp loader
                        if (File.Exists(pluginstarter))
                        {
                            lock (m_TcpPortLock)
                            {
                                // Defaults are 3001 and 1000, and int.Parse throws FormatException
                                // out of the constructor for a non-numeric setting.
                                int listenerport = 3001;
                                int listenercount = 1000;
                                string portsettings = lanvaria.Classes.AppConfiguration.AppSettings["PlugTcpPortStart"];
                                if (portsettings != null && portsettings != "")
                                    listenerport = int.Parse(portsettings);
                                string countsettings = lanvaria.Classes.AppConfiguration.AppSettings["PlugTcpPortCount"];
                                if (countsettings != null && countsettings != "")
                                    listenercount = int.Parse(countsettings);

                                Random r = new Random();
                                int port = 0;
                                int timeout = 0;
                                do
                                {
                                    // Random.Next(n) returns 0 to n-1, so with the defaults the
                                    // candidate ports run from 3001 to 4000.
                                    port = listenerport + r.Next(listenercount);
                                    timeout++;
                                }
                                while (!TcpPluginLoader.CheckTcpPort(port) && timeout < 1000);

                                // After 1000 attempts the constructor gives up with a plain
                                // Exception, before any process has been started.
                                if (timeout >= 1000)
                                {
                                    throw new Exception("Could not obtain empty tcp port for listener");
                                }

                                // The starter receives port, plugin path, host startup path,
                                // application name, subdirectory and the host's process id as
                                // semicolon-separated pairs, for example
                                // "port=3050;asm=C:\p\a.dll;...".
                                string arg = string.Format("port={0};asm={1};app={2};appname={3};appsubdir={4};baseproc={5}", port, asmpath, System.Windows.Forms.Application.StartupPath, lanvaria.Objects.LanvariaApp.ApplicationName, lanvaria.Objects.LanvariaApp.ApplicationSubDir, System.Diagnostics.Process.GetCurrentProcess().Id);
                                byte[] barg = System.Text.Encoding.UTF8.GetBytes(arg);
                                // UTF-8 then Base64 makes the whole argument one command-line
                                // token with no spaces or quotes to escape, whatever characters
                                // the paths contain.
                                string b64arg = Convert.ToBase64String(barg);
                                string newarg = string.Format("b64={0}", b64arg);

                                ProcessStartInfo psi = new ProcessStartInfo(pluginstarter, newarg);
                                // The process is started before any connection exists, so the
                                // connect loop below has to wait for the starter to begin
                                // listening on the chosen port.
                                remoteProcess = System.Diagnostics.Process.Start(psi);
                                TcpPluginLoader tcp = new TcpPluginLoader();

                                // remoteLoader is assigned before connecting so that CloseProcess,
                                // which checks for a TcpPluginLoader, can send Exit and kill the
                                // process if connecting fails.
                                remoteLoader = tcp;

                                // This event is never signalled here and serves only as a 50 ms
                                // wait between connect attempts.
                                System.Threading.ManualResetEvent mre = lanvaria.Service.ResourceCounter.CreateEvent(false);
                                timeout = 0;
                                while (true)
                                {
                                    try
                                    {
                                        // SocketClosed is subscribed only when Connect returns
                                        // true; a false return is retried like a failed attempt.
                                        if (tcp.Connect(port))
                                        {
                                            tcp.SocketClosed += new ThreadStart(tcp_SocketClosed);
                                            break;
                                        }
                                        throw new Exception("Could not connect to plugin process");
                                    }
                                    catch (Exception exc)
                                    {
                                        // Each failed or refused connect counts once, so about 101
                                        // attempts with 50 ms waits between them are made before
                                        // giving up.
                                        timeout++;
                                        lanvaria.Objects.Static.ApiEvent.WaitForEventCtrl(mre, 50);
                                        if (timeout > 100)
                                        {
                                            // The starter process is shut down before the last
                                            // error is rethrown wrapped in
                                            // TargetInvocationException, so a failed constructor
                                            // leaves no orphan process.
                                            CloseProcess();
                                            throw new TargetInvocationException(exc);
                                        }
                                    }
                                }
                                // Reached only after a successful connect.
                                lanvaria.Service.ResourceCounter.DisposeEvent(ref mre);
                            }
                        }
                    }
                    break;
            }
            // All three modes must expose GetDescription; it is called by reflection, and a
            // missing method gives a null MethodInfo and a NullReferenceException here.
            Type t = remoteLoader.GetType();
            MethodInfo mi = t.GetMethod("GetDescription");
            object o = mi.Invoke(remoteLoader, null);

            // A non-string description is ignored rather than logged.
            if (o.GetType() == typeof(string))
            {
                LogPlugin.Write((string)o);
            }

            // The first start moves the ping counter from 0 to 1, which starts the timer.
            StartPingTimer();
        }
        #endregion

        #region LoadAssembly
        /// <summary>
        /// Loads assembly from specified path + startup all internal static ctors
        /// </summary>
        /// <param name="assemblyname">Полное имя сборки с путем.</param>
        /// <returns>true если загрузка прошла успешно, иначе false</returns>
        public bool LoadAssembly(string assemblyname)
        {
            // The remote LoadAssembly runs through MethodInfo.Invoke, so any exception thrown on
            // the plugin side arrives wrapped in TargetInvocationException, is logged by the
            // general catch below, and becomes false.
            try
            {
                switch (m_LogMode)
                {
                    case (int)EPluginLoadLogMode.None: break;
                    case (int)EPluginLoadLogMode.Minimal:
                    case (int)EPluginLoadLogMode.Detailed:
                        {
                            string s = string.Format("[{0}]:  ---[] Loading Assembly {1}", GetHashCode(), assemblyname);
                            LogPlugin.Write(s);
                        }
                        break;
                }

                string invoke = "LoadAssembly";
                object[] parameters = new object[] { assemblyname };

                Type t = remoteLoader.GetType();
                MethodInfo mi = t.GetMethod(invoke);
                object o = mi.Invoke(remoteLoader, parameters);

                // Only a bool true result records the path and name; a false, non-bool or null
                // result leaves the earlier values in place.
                if (o is bool)
                {
                    bool ret = (bool)o;
                    if (ret == true)
                    {
                        m_AssemblyPath = assemblyname;
                        // For example, "C:\p\a.dll" gives "a.dll".
                        m_AssemblyName = Path.GetFileName(assemblyname);
                    }
                    return ret;
                }
                return false;
            }
            catch (ThreadAbortException te)
            {
                // A thread abort is passed on instead of being turned into a false result.
                throw te;
            }
            catch (Exception e)
            {
                LogPlugin.Write(e.ToString());
                return false;
            }
        }
        #endregion

        #region NEW
        /// <summary>
        /// Subscribes mapper_OnQuery to the loader's OnQuery for both RemotePluginLoader, whether
        /// in-process or proxied, and TcpPluginLoader; calling it twice subscribes twice, and each
        /// query is then forwarded twice.
        /// </summary>
        public bool HandleRemoteEvents()
        {
            if( remoteLoader == null )
            {
                LogPlugin.Write("remoteLoader is null");
                return false;
            }
            else if( remoteLoader is RemotePluginLoader )
            {
                (remoteLoader as RemotePluginLoader).OnQuery += new PluginQueryInvoker(mapper_OnQuery);
                return true;
            }
            else if (remoteLoader is TcpPluginLoader)
            {
                (remoteLoader as TcpPluginLoader).OnQuery += new PluginQueryInvoker(mapper_OnQuery);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The add and remove accessors reread er and retry until no other thread replaced it
        /// between the read and the exchange, so concurrent subscriptions are not lost.
        /// </summary>
        public event PluginQueryInvokerDetailed OnQueryDetailed
        {
            add
            {
                PluginQueryInvokerDetailed comparand;
                PluginQueryInvokerDetailed exchange;
                do
                {
                    comparand = this.er;
                    exchange = (PluginQueryInvokerDetailed)System.Delegate.Combine(comparand, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.er, exchange, comparand) != comparand);
            }
            remove
            {
                PluginQueryInvokerDetailed comparand;
                PluginQueryInvokerDetailed exchange;
                do
                {
                    comparand = this.er;
                    exchange = (PluginQueryInvokerDetailed)System.Delegate.Remove(comparand, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.er, exchange, comparand) != comparand);
            }
        }

        /// <summary>
        /// Handles a query from the plugin by offering the XML to each OnQueryDetailed handler in
        /// subscription order and returning the first non-empty answer; with no handlers it returns
        /// null.
        /// </summary>
        public string mapper_OnQuery(string xml)
        {
            int tmp = this.GetHashCode();
            switch (m_LogMode)
            {
                case (int)EPluginLoadLogMode.None: break;
                case (int)EPluginLoadLogMode.Minimal:
                    {
                        string s = string.Format("[{0}]:  <--e--- OnQuery", GetHashCode());
                        LogPlugin.Write(s);
                    } break;
                case (int)EPluginLoadLogMode.Detailed:
                    {
                        string s = string.Format("[{0}]:  <--e--- OnQuery\n{1}", GetHashCode(), xml);
                        LogPlugin.Write(s);
                    } break;
            }

            try
            {
                if (er != null)
                {
                    // Walking the invocation list by hand, rather than invoking er once, lets each
                    // handler's exception be logged and skipped while later handlers still get the
                    // query.
                    Delegate[] invl = er.GetInvocationList();
                    for (int i = 0; i < invl.Length; i++)
                    {
                        PluginQueryInvokerDetailed pqi = invl[i] as PluginQueryInvokerDetailed;

                        try
                        {
                            // Each handler receives this loader as sender, so one handler can
                            // serve several plugins.
                            string q = pqi.Invoke(this, xml);

                            switch (m_LogMode)
                            {
                                case (int)EPluginLoadLogMode.None: break;
                                case (int)EPluginLoadLogMode.Minimal:
                                    {
                                        string s = string.Format("[{0}]:  ---e--> OnQuery()", GetHashCode());
                                        LogPlugin.Write(s);
                                    } break;
                                case (int)EPluginLoadLogMode.Detailed:
                                    {
                                        string r = (q == null ? "null" : q);
                                        string s = string.Format("[{0}]:  ---e--> OnQuery() returns:\n{1}", GetHashCode(), r);
                                        LogPlugin.Write(s);
                                    } break;
                            }

                            // Null and empty answers both fall through to the next handler; with
                            // answers "", null and "<r/>", the third is returned and nothing after
                            // it runs.
                            if (q != null && q != string.Empty)
                                return q;
                        }
                        catch (Exception e)
                        {
                            switch (m_LogMode)
                            {
                                case (int)EPluginLoadLogMode.None: break;
                                case (int)EPluginLoadLogMode.Minimal:
                                case (int)EPluginLoadLogMode.Detailed:
                                    {
                                        string s = string.Format("[{0}]:  ---e--> OnQuery<{1}/{2}>() exception:\n{3}", GetHashCode(), i, invl.Length, e.ToString());
                                        LogPlugin.Write(s);
                                    } break;
                            }
                        }
                    }
                    // Every handler has given null, an empty string or an exception.
                    return null;
                }
            }
            catch (Exception e)
            {
                switch (m_LogMode)
                {
                    case (int)EPluginLoadLogMode.None: break;
                    case (int)EPluginLoadLogMode.Minimal:
                    case (int)EPluginLoadLogMode.Detailed:
                        {
                            string s = string.Format("[{0}]:  ---e--> OnQuery() general event exception:\n{1}", GetHashCode(), e.ToString());
                            LogPlugin.Write(s);
                        } break;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the TCP mode owns a process; in the domain modes this does nothing, and all errors
        /// from Exit or Kill are swallowed.
        /// </summary>
        public void CloseProcess()
        {
            if (remoteLoader is TcpPluginLoader)
            {
                try
                {
                    // отправлям команду на завершение процесса, так как он не закрывается при kill
                    (remoteLoader as TcpPluginLoader).Exit();
                    // Kill is reached only if the process has not already exited after the Exit
                    // command.
                    if (remoteProcess != null && !remoteProcess.HasExited)
                        remoteProcess.Kill();
                }
                catch { }
            }
        }

        /// <summary>
        /// Unload Plugin. 
        /// </summary>
        /// <returns>true если succeed иначе false</returns>
        public bool Unload()
        {
            // Logged before the lock, so a repeated call still writes this line even though it
            // then returns false.
            string s = "Unloading plugin '" + Path.GetFileName(m_AssemblyName) + "'...";
            lanvaria.LogServer.Log.Write(s);
            LogPlugin.Write(s);

            lock (this)
            {
                // Makes Unload idempotent: only the first caller performs teardown, and later
                // calls get false.
                if (m_AlreadyUnloaded == true)
                    return false;

                // оповещаем плагин об остановке работы
                DoQuerySimple(EDoQueryType.PluginUnload);
                StopPingTimer();

                // Forms are closed through the loader before its domain is unloaded or its process
                // closed.
                CloseAllForms();

                // Runs for both AnotherDomain and AnotherProcess modes; any failure is logged and
                // teardown continues.
                if (IsApplicationDomain == false)
                {
                    try
                    {
                        AppDomain.Unload(appDomain);
                        appDomain = null;
                    }
                    catch (Exception e)
                    {
                        LogPlugin.Write("Unload exception" + e.ToString());
                    }
                }
                // Must run before remoteLoader is cleared, because CloseProcess finds the TCP
                // connection through it.
                CloseProcess();
                remoteLoader = null;

                // StopPingTimer above only decrements the counter; here the timer is stopped and
                // disposed outright, and the field is cleared.
                PingTimer.Stop();
                PingTimer.Close();
                PingTimer.Dispose();
                PingTimer = null;

                s = "Unloaded!";
                lanvaria.LogServer.Log.Write(s);
                LogPlugin.Write(s);

                m_AlreadyUnloaded = true;
                return true;
            }
        }
        #endregion

        #region Misc Unhandled Controls Operations
        /// <summary>
        /// Forwards to a loader method named "Unhandle" with no arguments; if the loader type has
        /// no such public method, the call returns quietly with no log line.
        /// </summary>
        public void Unhandle()
        {
            object[] parameters = null;
            string methodname = MethodInfo.GetCurrentMethod().Name;
            InvokeRemoteMethod(methodname, parameters);
        }
        #endregion

        #region Forms Control Operations


        /// <summary>
        /// Create control by xml format.
        /// </summary>
        /// <param name="xmlparam">Formatted xml string.</param>
        /// <returns>handle of the created form, иначе IntPtr.Zero</returns>
        public IntPtr ShowFormWithControl(string xmlparam)
        {
            // The loader method's name matches this method's name; IntPtr.Zero comes back when the
            // call failed or the result was not an IntPtr.
            object[] parameters = new object[] { xmlparam };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            object o = InvokeRemoteMethod(methodname, parameters);
            if (o is IntPtr)
                return (IntPtr)o;
            return IntPtr.Zero;
        }

        public void CloseFormWithControl(IntPtr handle)
        {
            // The handle is passed as an IntPtr value, and the result is discarded.
            object[] parameters = new object[] { handle };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            InvokeRemoteMethod(methodname, parameters);
        }

        /// <summary>
        /// Set bounds of hosted form.
        /// </summary>
        /// <param name="l">Left</param>
        /// <param name="t">Top</param>
        /// <param name="w">Width</param>
        /// <param name="h">Height</param>
        public void SetInnerFormBounds(IntPtr handle, int l, int t, int w, int h)
        {
            // Both overloads report the same method name, so the remote side always receives five
            // arguments: the handle and four ints.
            object[] parameters = new object[] { handle, l, t, w, h };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            InvokeRemoteMethod(methodname, parameters);
        }

        /// <summary>
        /// Set bounds of hosted form.
        /// </summary>
        /// <param name="R">Rectangle object with metrics</param>
        public void SetInnerFormBounds(IntPtr handle, Rectangle R)
        {
            // The Rectangle is unpacked to left, top, width and height, so the remote call looks
            // identical to the int overload.
            object[] parameters = new object[] { handle, R.Left, R.Top, R.Width, R.Height };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            InvokeRemoteMethod(methodname, parameters);
        }



        public bool CheckWindowHandleRegistered(IntPtr handle)
        {
            object[] parameters = new object[] { handle };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            object o = InvokeRemoteMethod(methodname, parameters);
            // A failed call, a null result or a non-bool result all count as not registered.
            if (o is bool && (bool)o == true)
                return true;
            return false;
        }

        /// <summary>
        /// Close/Dispose all internal forms.
        /// </summary>
        public void CloseAllForms()
        {
            // Also called by Unload before the domain or process is released.
            string methodname = MethodInfo.GetCurrentMethod().Name;
            InvokeRemoteMethod(methodname, null);
        }

        /// <summary>
        /// Create any control by command in XML string.
        /// </summary>
        /// <param name="xml">XML String.</param>
        /// <returns>Control</returns>
        public Control CreateControl(string xml)
        {
            object[] parameters = new object[] { xml };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            object o = InvokeRemoteMethod(methodname, parameters);
            // A result that is not a Control, including null from a failed call, gives null.
            return o as Control;
        }

        #endregion

        #region InvokeLibMethod
                
        /// <summary>
        /// Unlike InvokeRemoteMethod, this always calls the loader's own "InvokeMethod" with two
        /// arguments, the plugin method name and its argument array, leaving the dispatch into the
        /// plugin to the loader.
        /// </summary>
        public object InvokeLibMethod(string methodname, object[] parameters)
        {
            try
            {
                if (remoteLoader == null)
                {
                    LogPlugin.Write("remoteLoader is null");
                    return null;
                }
                string ss = MethodInfo.GetCurrentMethod().Name;
                string invoke = "InvokeMethod";
                Type t = remoteLoader.GetType();
                MethodInfo minfo = t.GetMethod(invoke);
                // A loader type without a public InvokeMethod gives null with no log line.
                if (minfo == null)
                    return null;

                object[] args = new object[] { methodname, parameters };

                switch (m_LogMode)
                {
                    case (int)EPluginLoadLogMode.None: break;
                    case (int)EPluginLoadLogMode.Minimal:
                        {
                            string s = string.Format("[{0}]:  --> {1}()", GetHashCode(), methodname);
                            LogPlugin.Write(s);
                        } break;
                    case (int)EPluginLoadLogMode.Detailed:
                        {
                            // In Detailed mode the first argument is preceded by "\n,\n" and later
                            // ones by ",\n", so the arguments {"a", null} log as
                            // "name()\n,\na,\nnull".
                            StringBuilder sb = new StringBuilder();
                            if (parameters != null)
                            {
                                for (int i = 0; i < parameters.Length; i++)
                                {
                                    object par = parameters[i];
                                    string str = (par == null ? "null" : par.ToString());
                                    if (i > 0)
                                        sb.Append(",\n");
                                    else
                                        sb.Append("\n,\n");
                                    sb.Append(str);
                                }
                            }
                            string s = string.Format("[{0}]:  --> {1}(){2}", GetHashCode(), methodname, sb.ToString());
                            LogPlugin.Write(s);
                        } break;
                }

                object o = null;
                try
                {
                    // The return line is logged in finally so it appears even when the call
                    // throws; o is then still null and is logged as "null".
                    o = minfo.Invoke(remoteLoader, args);
                }
                finally
                {
                    switch (m_LogMode)
                    {
                        case (int)EPluginLoadLogMode.None: break;
                        case (int)EPluginLoadLogMode.Minimal:
                            {
                                string s = string.Format("[{0}]:  <-- {1}()", GetHashCode(), methodname);
                                LogPlugin.Write(s);
                            } break;
                        case (int)EPluginLoadLogMode.Detailed:
                            {
                                string r = (o == null ? "null" : o.ToString());
                                string s = string.Format("[{0}]:  <-- {1}() returns:\n{2}", GetHashCode(), methodname, r);
                                LogPlugin.Write(s);
                            } break;
                    }
                }
                return o;
            }
            catch (Exception e)
            {
                // Exceptions, including remote ones wrapped by reflection, end here, so callers
                // only ever see null on failure.
                LogPlugin.Write("Error calling LIB method '" + methodname + "'. " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Calls a public method of the loader type itself by exact name, which is the route used
        /// by the form operations and the assembly checks.
        /// </summary>
        public object InvokeRemoteMethod(string methodname, object[] parameters)
        {
            try
            {
                if (remoteLoader == null)
                {
                    LogPlugin.Write("remoteLoader is null");
                    return null;
                }
                Type t = remoteLoader.GetType();
                // A missing method gives null with no log line.
                MethodInfo minfo = t.GetMethod(methodname);
                if (minfo == null)
                    return null;

                switch (m_LogMode)
                {
                    case (int)EPluginLoadLogMode.None: break;
                    case (int)EPluginLoadLogMode.Minimal:
                        {
                            string s = string.Format("[{0}]:  --> {1}()", GetHashCode(), methodname);
                            LogPlugin.Write(s);
                        } break;
                    case (int)EPluginLoadLogMode.Detailed:
                        {
                            StringBuilder sb = new StringBuilder();
                            if (parameters != null)
                            {
                                for (int i = 0; i < parameters.Length; i++)
                                {
                                    object par = parameters[i];
                                    string str = (par == null ? "null" : par.ToString());
                                    if (i > 0)
                                        sb.Append(",\n");
                                    else
                                        sb.Append("\n,\n");
                                    sb.Append(str);
                                }
                            }
                            string s = string.Format("[{0}]:  --> {1}(){2}", GetHashCode(), methodname, sb.ToString());
                            LogPlugin.Write(s);
                        } break;
                }

                object o = null;
                try
                {
                    // The caller's array is passed as is, so values that the loader writes back
                    // into by-reference parameters appear in it afterwards;
                    // CheckPluginCorrectnessLog relies on this.
                    o = minfo.Invoke(remoteLoader, parameters);
                }
                finally
                {
                    switch (m_LogMode)
                    {
                        case (int)EPluginLoadLogMode.None: break;
                        case (int)EPluginLoadLogMode.Minimal:
                            {
                                string s = string.Format("[{0}]:  <-- {1}()", GetHashCode(), methodname);
                                LogPlugin.Write(s);
                            } break;
                        case (int)EPluginLoadLogMode.Detailed:
                            {
                                string r = (o == null ? "null" : o.ToString());
                                string s = string.Format("[{0}]:  <-- {1}() returns:\n{2}", GetHashCode(), methodname, r);
                                LogPlugin.Write(s);
                            } break;
                    }
                }
                return o;
            }
            catch (Exception e)
            {
                LogPlugin.Write("Error calling Remote method '" + methodname + "'. " + e.ToString());
            }
            return null;
        }
        #endregion

        #region Timer
        /// <summary>
        /// The timer is started and stopped through a call counter: it starts only when the counter
        /// goes from 0 to 1 and stops only when it returns to 0.
        /// </summary>
        System.Timers.Timer PingTimer;
        long m_TimerCalls = 0;
        void StartPingTimer()
        {
            if (PingTimer == null)
            {
                // The interval is 10000 ms, so the plugin is pinged every 10 seconds; Elapsed runs
                // on a thread-pool thread, not the UI thread.
                PingTimer = new System.Timers.Timer(10000);
                PingTimer.Elapsed += new ElapsedEventHandler(PingTimer_Elapsed);
            }
            long calls = Interlocked.Increment(ref m_TimerCalls);
            if (calls == 1)
            {
                PingTimer.Start();
            }
        }
        void StopPingTimer()
        {
            // Also called from the Elapsed handler when remoteLoader is gone, so the counter is
            // decremented there as well as in Unload.
            long calls = Interlocked.Decrement(ref m_TimerCalls);
            if (calls == 0 && PingTimer != null)
            {
                PingTimer.Stop();
            }
        }
        /// <summary>
        /// Limits RemotingException logging to the first failure of an outage; the next successful
        /// ping logs "Ping restored" and clears it.
        /// </summary>
        bool rexcaused = false;
        void PingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // After Unload has cleared the loader, a tick that is still pending stops the
                // timer instead of calling into a released object.
                if (remoteLoader == null)
                {
                    StopPingTimer();
                    LogPlugin.Write("Ping stopped cause remote is null");
                    return;
                }
                switch (m_LogMode)
                {
                    case (int)EPluginLoadLogMode.None: break;
                    case (int)EPluginLoadLogMode.Minimal:
                    case (int)EPluginLoadLogMode.Detailed:
                        {
                            string s = string.Format("[{0}]:  --> Ping()", GetHashCode());
                            LogPlugin.Write(s);
                        } break;
                }
                (remoteLoader as IRemotePluginLoader).Ping();
                // Reached only after Ping returned without throwing.
                if (rexcaused == true)
                {
                    LogPlugin.Write("Ping restored");
                    rexcaused = false;
                }
            }
            catch (System.Runtime.Remoting.RemotingException re)
            {
                if (rexcaused == false)
                {
                    LogPlugin.Write(string.Format("PingTimer_Elapsed; {0}", re));
                    rexcaused = true;
                }
            }
            catch (lanvaria.Tcp.Binary.BinaryTcpException bte)
            {
                LogPlugin.Write(string.Format("OKTCP; {0}", bte));
            }
            catch (System.Net.Sockets.SocketException se)
            {
                LogPlugin.Write(string.Format("SOCK; {0}", se));
            }
            catch (System.Exception exc)
            {
                LogPlugin.Write(exc.ToString());
            }
        }
        #endregion


        /// <summary>
        /// Raised by the TCP loader when its socket closes, and reported to PluginWrapper with
        /// m_Id, which is Guid.Empty unless GetId succeeded earlier.
        /// </summary>
        void tcp_SocketClosed()
        {
            PluginWrapper.UnloadRemoteProc(m_Id, this);
        }


        /// <summary>
        /// Call check method
        /// </summary>
        /// <returns></returns>
        public bool CheckPluginCorrectness()
        {
            object[] parameters = null;
            // The remote method name "CheckAssembly" differs from this method's name, so it is
            // given literally.
            object o = InvokeRemoteMethod("CheckAssembly", parameters);
            if (o is bool) return (bool)o;
            return false;
        }

        /// <summary>
        /// map travels inside the argument array and is read back afterwards; if the call failed or
        /// the parameter is not by-reference, the same string comes back unchanged.
        /// </summary>
        public int CheckPluginCorrectnessLog(ref string map)
        {
            object[] parameters = new object[] { map };
            object o = InvokeRemoteMethod("CheckAssemblyState", parameters);
            map = parameters[0] as string;
            if (o is int) return (int)o;
            // Zero is returned whenever the result is not an int, including when the call failed.
            return 0;
        }

		/// <summary>
		/// Get id from Plugin assembly
		/// </summary>
        public Guid GetId()
		{
			object[] parameters = null;
            // Only a non-empty Guid is cached, so a failed or non-Guid result leaves m_Id empty,
            // and the next call asks the plugin again.
            if (m_Id != Guid.Empty)
                return m_Id;
			object o = InvokeLibMethod("GetId", parameters);
            if (o is Guid)
                m_Id = (Guid)o;
            return m_Id;
		}
		
		/// <summary>
		/// Get plugin interface version
		/// </summary>
		public int GetInterfaceVersion(int lastknownversion)
		{
			// The host's PluginWrapper.CurrentVersion is what gets sent to the plugin.
			object[] parameters = new object[] {PluginWrapper.CurrentVersion};
            object o = InvokeLibMethod("GetInterfaceVersion", parameters);
            if (o is int) return (int)o;
			// Zero signals a failed call or a non-int result.
			return 0;
		}

		/// <summary>
		/// Do evaluated query
		/// </summary>
		/// <param name="xml">Query</param>
		/// <returns>Result</returns>
        public string DoQuery(string xml)
        {
            // Goes through InvokeLibMethod under the name "DoQuery" and returns null for a failed
            // call or a non-string result.
            object[] parameters = new object[] { xml };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }

        /// <summary>
        /// Do simple query
        /// </summary>
        /// <param name="atype">Action type</param>
        /// <returns>Result</returns>
        public string DoQuerySimple(EDoQueryType atype)
        {
            // Builds a one-action XML query: the property_set name is the lower-cased enum name,
            // and both id and the actiontype value are the enum's number; for example,
            // PluginUnload gives name="pluginunload" and name="PluginUnload" on the inner element.
            string query =
              "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n" +
              "<oktellxmlmapper version=\"80710\">\r\n" +
              "\t<data name=\"action\" count=\"1\">\r\n" +
              "\t\t<property_set name=\"" + ((EDoQueryType)atype).ToString().ToLower() + "\" id=\"" + ((int)atype).ToString() + "\">\r\n" +
              "\t\t\t<property_simple key=\"actiontype\" value=\"" + ((int)atype).ToString() + "\" name=\"" + ((EDoQueryType)atype).ToString() + "\" />\r\n" +
              "\t\t</property_set>\r\n" +
              "\t</data>\r\n" +
              "</oktellxmlmapper>";

            return DoQuery(query);
        }

        /// <summary>
        /// Same document as the simple overload, plus one property_cdata element for each Hashtable
        /// entry, in Hashtable enumeration order; for example, {"id": "5"} adds key="id" with CDATA
        /// content 5.
        /// </summary>
        public string DoQuerySimple(EDoQueryType atype, Hashtable extra)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n");
            sb.Append("<oktellxmlmapper version=\"80710\">\r\n");
            sb.Append("\t<data name=\"action\" count=\"1\">\r\n");
            sb.Append(string.Format("\t\t<property_set name=\"{0}\" id=\"{1}\">\r\n", ((EDoQueryType)atype).ToString().ToLower(), ((int)atype).ToString()));
            sb.Append(string.Format("\t\t\t<property_simple key=\"actiontype\" value=\"{0}\" name=\"{1}\" />\r\n", ((int)atype).ToString(), ((EDoQueryType)atype).ToString()));
            // A null table gives the same XML as the overload without extras.
            if (extra != null)
            {
                IDictionaryEnumerator ide = extra.GetEnumerator();
                while (ide.MoveNext())
                {
                    string a = ide.Key.ToString();
                    // Both key and value go through ToString, so a null value throws
                    // NullReferenceException out of this method before DoQuery is called.
                    string v = ide.Value.ToString();
                    sb.Append(string.Format("\t\t\t<property_cdata key=\"{0}\"><![CDATA[{1}]]></property_cdata>\r\n", a, v));
                }
            }
            sb.Append("\t\t</property_set>\r\n");
            sb.Append("\t</data>\r\n");
            sb.Append("</oktellxmlmapper>");

            return DoQuery(sb.ToString());
        }
        
		/// <summary>
		/// Get text version of plugin
		/// </summary>
        public string GetModuleVersion()
        {
            object[] parameters = null;
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // Remote name "GetModuleVersion"; a failed call or non-string result gives null.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }

		/// <summary>
		/// Get text name of plugin
		/// </summary>
        public string GetModuleName()
        {
            object[] parameters = null;
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // Remote name "GetModuleName"; null covers both a failed call and a non-string result.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }
		
		/// <summary>
		/// Get xml update action
		/// </summary>
		public string GetDBUpdate()
        {
            object[] parameters = null;
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // Remote name "GetDBUpdate"; the XML returned by the plugin is passed back unparsed.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }
		
        public string GetForms()
        {
            object[] parameters = null;
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // Remote name "GetForms", called with no arguments; non-string results become null.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }

        public string GetInputParams(string xml)
        {
            object[] parameters = new object[] { xml };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // The XML argument goes to the plugin method "GetInputParams" as its single argument.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }
        public string GetOutputParams(string xml)
        {
            object[] parameters = new object[] { xml };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // The XML argument goes to the plugin method "GetOutputParams" as its single argument.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }

        /// <summary>
        /// Show plugin designform
        /// </summary>
        /// <param name="xml">Xml with id set</param>
        /// <returns>InCallback</returns>
        public string ShowDesign(string xml)
        {
            object[] parameters = new object[] { xml };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // Remote name "ShowDesign"; a null result cannot be told apart from a failed call.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }

        public string PrepareShow(string xml)
        {
            object[] parameters = new object[] { xml };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // Remote name "PrepareShow", with the XML as its only argument.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }





        /// <summary>
		/// Get current fill info
		/// </summary>
        /// <param name="xml">Xml with id set</param>
        /// <returns>InCallback</returns>
        public string GetCurrentFillInfo(string xml)
        {
            object[] parameters = new object[] { xml };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // Remote name "GetCurrentFillInfo", with the XML as its only argument.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }
		
		/// <summary>
		/// Stop an already working function
		/// </summary>
        /// <param name="xml">Xml with id set</param>
        /// <returns>Result string</returns>
        public string StopShow(string xml)
        {
            object[] parameters = new object[] { xml };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // Remote name "StopShow"; the plugin's string reply is returned unchanged.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }
        
		/// <summary>
		/// Get control result
		/// </summary>
		/// <returns>Result either in callback or not</returns>
		public string GetControlResult(string xml)
        {
            object[] parameters = new object[] { xml };
            string methodname = MethodInfo.GetCurrentMethod().Name;
            // Remote name "GetControlResult"; the result is null for a failed call or a non-string
            // reply.
            object o = InvokeLibMethod(methodname, parameters);
            if (o is string) return (string)o;
            return null;
        }
		#endregion
    }
}
