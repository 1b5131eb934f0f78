/*
 * Loads a plugin assembly into the current application domain and exposes one of its exported
 * types to a remoting caller through reflection. The caller first sets the path and calls
 * LoadAssembly, optionally hooks the domain's resolve events with HandleExceptions, then calls
 * CheckAssembly or CheckAssemblyState to pick the first exported type whose public methods match
 * IPlugin_081022, and after that uses InvokeMethod or the form methods. Missing dependencies are
 * resolved from already loaded assemblies, then from the plugin directory, the domain base
 * directory, StartupPath and the relative search path. Plugin events are forwarded through mapper_
 * methods to the host's OnQuery subscribers. Those subscribers also receive error reports built by
 * LogToLanvaria.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.Threading;


namespace lanvaria.Plugins
{
    /// <summary>
    /// Derives from MarshalByRefObject, so a caller in another domain works with it through a proxy
    /// and every call runs in the domain where the loader was created.
    /// </summary>
    public class RemotePluginLoader : MarshalByRefObject, IRemotePluginLoader
    {
        /// <summary>
        /// Third directory probed by SubLoadAssembly and LoadRequestedAssembly. It is static, so
        /// all loaders in one domain share it, and it should be set before any resolution that
        /// needs it.
        /// </summary>
        public static String StartupPath = "";

        /// <summary>
        /// Path given by SetAssemblyPath. It only goes into log text; the file that is loaded comes
        /// from LoadAssembly's argument.
        /// </summary>
        private String m_MainAssemblyPath = "";

        /// <summary>
        /// Set by LoadAssembly. Its Location is the first probing directory and the path from which
        /// plugin types are instantiated, so SubLoadAssembly and LoadRequestedAssembly need it to
        /// be non-null.
        /// </summary>
        private Assembly PluginAssembly;
        /// <summary>
        /// The plugin instance picked by CheckAssembly or CheckAssemblyState; InvokeMethod calls
        /// into it by name.
        /// </summary>
        private Object m_PluginObject;        
        private Guid m_Id = Guid.Empty;
        private bool m_UseOtherDomain;        

        /// <summary>
        /// Cache from lowercased simple name to Assembly. TypeResolve and AssemblyResolve share it,
        /// so a hit from either handler answers later requests from both.
        /// </summary>
        Hashtable m_ResolveAssemblyHash = new Hashtable();
        /// <summary>
        /// Keys are full assembly names, both the name requested and the name actually loaded. Once
        /// a name is present, SubLoadAssembly does not walk it again, which also stops reference
        /// cycles.
        /// </summary>
        protected Hashtable m_LoadedAssemblies = new Hashtable();
        /// <summary>
        /// Full names already passed to LoadRequestedAssembly from AssemblyResolve, so a failed
        /// disk probe is not repeated on every later resolve event for the same name.
        /// </summary>
        protected Hashtable m_TriedAssemblies = new Hashtable();


        #region Form managers

        /// <summary>
        /// Maps a window handle (IntPtr) to the Form shown for it. Adds and removes take SyncRoot;
        /// CloseAllForms snapshots it under the same lock.
        /// </summary>
        Hashtable m_Forms = new Hashtable();
        /// <summary>
        /// Only the control from the most recent ShowFormWithControl call is held here; an earlier
        /// control is replaced.
        /// </summary>
        Control m_ExtControl;

        #endregion

        #region Events definition

        /// <summary>
        /// The delegates are kept so HandleExceptions and Unhandle can detach exactly the instances
        /// they attached.
        /// </summary>
        private UnhandledExceptionEventHandler hUnhandled;
        private ResolveEventHandler m_TypeResolve;
        private ResolveEventHandler m_AssemblyResolve;
        private AssemblyLoadEventHandler m_AssemblyLoad;

        /// <summary>
        /// Subscribers added through OnQuery. It carries plugin queries to the host and also the
        /// XML log messages from LogToLanvaria.
        /// </summary>
        PluginQueryInvoker eu = null;

        #endregion

        /// <summary>
        /// Static, so the domain-wide UnhandledException handler can report without an instance
        /// reference; it routes through m_MapperObject.
        /// </summary>
        static LogInvoker h_Log = null;


        public RemotePluginLoader()
        {
            // A fresh id per instance, used only by GetDescription to tell loaders apart.
            m_Id = Guid.NewGuid();

            // Each construction overwrites h_Log and m_MapperObject, so static logging always goes
            // to the loader constructed last in this domain.
            h_Log = new LogInvoker(static_LogToLanvaria);

            m_MapperObject = this;

            // Re-enables host logging. LogToLanvaria turns it off after a failed send.
            m_SkipLogToLanvaria = false;
        }

        /// <summary>
        /// Setting a new path also re-enables host logging, because the next reports concern a
        /// different assembly.
        /// </summary>
        public void SetAssemblyPath(String asmpath)
        {
            m_MainAssemblyPath = asmpath;
            m_SkipLogToLanvaria = false;
        }

        /// <summary>
        /// Returning null gives the remoting object an infinite lease, so the proxy stays valid
        /// until its domain is unloaded.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Writes a snapshot of the domain (name, base directory, startup path, plugin path and
        /// every loaded assembly) to the plugin log. It then turns on per-load logging, which only
        /// takes effect if HandleExceptions has attached the AssemblyLoad handler.
        /// </summary>
        public void SetDomainFlag()
        {
            m_UseOtherDomain = true;

            LogPlugin.Write("#############################################");
            LogPlugin.Write("--------- Creating object in domain ---------");
            LogPlugin.Write("Domain name: " + AppDomain.CurrentDomain.FriendlyName);
            LogPlugin.Write("Domain base path: " + AppDomain.CurrentDomain.BaseDirectory);
            LogPlugin.Write("Domain startup path: " + StartupPath);
            LogPlugin.Write("Plugin assembly path: " + m_MainAssemblyPath);
            LogPlugin.Write("--------- Loaded Assemblies -----------------");

            Assembly[] asms = System.AppDomain.CurrentDomain.GetAssemblies();
            for (int n = 0; n < asms.Length; n++)
            {
                LogPlugin.Write(" * loaded: " + asms[n].FullName + "  (" + asms[n].Location + ")");
            }

            LogPlugin.Write("---------------------------------------------");
            m_LogAssemblies = true;
        }


        /// <summary>
        /// Attaches the loader's handlers to the current domain's events. With onlyresolve true,
        /// the UnhandledException hook is left as it is. Each handler is detached before being
        /// recreated, so repeated calls never subscribe the same loader twice.
        /// </summary>
        public void HandleExceptions(bool onlyresolve)
        {
            if (!onlyresolve)
            {
                if (hUnhandled != null)
                {
                    System.AppDomain.CurrentDomain.UnhandledException -= hUnhandled;
                }
                hUnhandled = new UnhandledExceptionEventHandler(UnhandledExceptionFunc);
                System.AppDomain.CurrentDomain.UnhandledException += hUnhandled;
            }

            if (m_TypeResolve != null)
            {
                System.AppDomain.CurrentDomain.TypeResolve -= m_TypeResolve;
            }
            m_TypeResolve = new ResolveEventHandler(CurrentDomain_TypeResolve);
            System.AppDomain.CurrentDomain.TypeResolve += m_TypeResolve;

            if (m_AssemblyResolve != null)
            {
                System.AppDomain.CurrentDomain.AssemblyResolve -= m_AssemblyResolve;
            }
            m_AssemblyResolve = new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            System.AppDomain.CurrentDomain.AssemblyResolve += m_AssemblyResolve;

            if (m_AssemblyLoad != null)
            {
                System.AppDomain.CurrentDomain.AssemblyLoad -= m_AssemblyLoad;
            }
            m_AssemblyLoad = new AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);
            System.AppDomain.CurrentDomain.AssemblyLoad += m_AssemblyLoad;
        }

        /// <summary>
        /// Reverses HandleExceptions and nulls each field, so a later HandleExceptions starts
        /// clean. A failure while detaching is logged instead of thrown to the remoting caller.
        /// </summary>
        public void Unhandle()
        {
            try
            {
                if (hUnhandled != null)
                {
                    System.AppDomain.CurrentDomain.UnhandledException -= hUnhandled;
                    hUnhandled = null;
                }

                if (m_TypeResolve != null)
                {
                    System.AppDomain.CurrentDomain.TypeResolve -= m_TypeResolve;
                    m_TypeResolve = null;
                }

                if (m_AssemblyResolve != null)
                {
                    AppDomain.CurrentDomain.AssemblyResolve -= m_AssemblyResolve;
                    m_AssemblyResolve = null;
                }

                if (m_AssemblyLoad != null)
                {
                    AppDomain.CurrentDomain.AssemblyLoad -= m_AssemblyLoad;
                    m_AssemblyLoad = null;
                }
            }
            catch (Exception e)
            {
                LogPlugin.Write(e.ToString());
            }
        }


        static RemotePluginLoader m_MapperObject = null;
        /// <summary>
        /// Throws NullReferenceException if no loader has been constructed in this domain. In
        /// practice h_Log is set only by the constructor, which also sets m_MapperObject.
        /// </summary>
        static void static_LogToLanvaria(String msg)
        {
            m_MapperObject.LogToLanvaria(msg);
        }


        bool m_SkipLogToLanvaria = false;
        /// <summary>
        /// Sends a message to the host through the OnQuery subscribers. It does nothing if there
        /// are none, or if an earlier send failed.
        /// </summary>
        private void LogToLanvaria(String msg)
        {
            if (m_SkipLogToLanvaria) return;

            if (eu == null) return;            

            try
            {
                // m_MainAssemblyPath starts non-null and is only replaced by SetAssemblyPath, so
                // the PluginAssembly branch is reached only when the caller passes null there.
                String asm = "";
                if (m_MainAssemblyPath != null) asm = m_MainAssemblyPath;
                else if (PluginAssembly != null) asm = PluginAssembly.Location;

                String str = "Plugin remoteloader exception. Asm='" + asm + "'\n\t";
                str += ((msg == null) ? "null" : msg);

                // UTF-16 bytes of the text are Base64-encoded, so line breaks and markup
                // characters in exception text cannot break the XML envelope.
                String b64Data = Convert.ToBase64String(System.Text.UnicodeEncoding.Unicode.GetBytes(str));

                String xml = "<?xml version=\"1.0\" encoding=\"utf-16\"?>\n<oktellxmlmapper version=\"80710\">\n <data count=\"1\">\n  <property_set name=\"log\" id=\"1\">\n   <property_simple key=\"type\" value=\"1\" />\n   <property_cdata key=\"logstringb64\"><![CDATA[" + b64Data + "]]></property_cdata>\n  </property_set>\n </data>\n</oktellxmlmapper>";
                eu(xml);
            }
            catch
            {
                // Any failure in the send (for example a dead host proxy) disables further host
                // logging until SetAssemblyPath or LoadAssembly resets the flag, so logging cannot
                // throw again.
                m_SkipLogToLanvaria = true;
            }
        }


        /// <summary>
        /// Writes the domain's unhandled exception to the plugin log and forwards it to the host.
        /// Non-Exception throw objects are reported by ToString, and a null object gives an empty
        /// message.
        /// </summary>
        private void UnhandledExceptionFunc(object sender, UnhandledExceptionEventArgs args)
        {
            String exMessage = "";
            Exception ex = null;
            if (args != null)
            {
                if (args.ExceptionObject is Exception)
                {
                    ex = (Exception)args.ExceptionObject;
                    exMessage = ex.ToString();
                }
                else if (args.ExceptionObject != null)
                {
                    exMessage = args.ExceptionObject.ToString();
                }
            }

            String msg = "UnhandledException in plugin domain: " + exMessage;
            LogPlugin.Write(msg);
            if (h_Log != null) h_Log(msg);
        }

        /// <summary>
        /// For "My.Type, MyAsm" the key is "my.type", the text before the first ", " in lowercase.
        /// A name without ", " is used as is, without lowercasing.
        /// </summary>
        private Assembly CurrentDomain_TypeResolve(object sender, ResolveEventArgs args)
        {

            String facename = args.Name;
            String testname = facename;
            int p = facename.IndexOf(", ");
            if (p >= 0)
                testname = facename.Substring(0, p).ToLower();

            Assembly asm = m_ResolveAssemblyHash[testname] as Assembly;

            if (asm == null)
            {
                Assembly[] asms = System.AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < asms.Length; i++)
                {
                    // Substring match against each loaded assembly's lowercased full name, so key
                    // "my" matches the first assembly whose name contains "my" anywhere. That
                    // result is then cached under the key.
                    if (asms[i].FullName.ToLower().IndexOf(testname) >= 0)
                    {
                        asm = asms[i];
                        m_ResolveAssemblyHash[testname] = asm;
                        break;
                    }
                }
            }

            return asm;
        }

        /// <summary>
        /// Tries, in order: the cache, an exact lowercased simple-name match among loaded
        /// assemblies, the same match for a satellite ".resources" name, and finally one probe of
        /// disk and the loader via LoadRequestedAssembly.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly asm = null;

            String facename = args.Name;
            String testname = facename;
            int p = facename.IndexOf(", ");
            if (p >= 0)
                testname = facename.Substring(0, p).ToLower();

            Assembly[] asms = null;

            asm = m_ResolveAssemblyHash[testname] as Assembly;

            if (asm == null)
            {
                // asms is filled only on a cache miss. The ".resources" step below runs only when
                // asm is still null, which implies this branch ran, so asms is not null there.
                asms = System.AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < asms.Length; i++)
                {
                    String fullname = asms[i].FullName;
                    String test = fullname;
                    p = fullname.IndexOf(", ");
                    if (p >= 0)
                        test = fullname.Substring(0, p).ToLower();

                    if (test == testname)
                    {
                        asm = asms[i];
                        m_ResolveAssemblyHash[testname] = asm;
                        LogPlugin.Write("<> Resolve: " + facename + " with " + fullname);
                        break;
                    }
                }

            }


            if (asm == null)
            {
                // A request such as "mylib.resources, Culture=de" becomes tn = "mylib" and is
                // answered with the loaded main assembly "MyLib", which is then cached under
                // "mylib.resources".
                if (testname.EndsWith(".resources"))
                {
                    string tn = testname.Substring(0, testname.IndexOf(".resources"));
                    for (int i = 0; i < asms.Length; i++)
                    {
                        string fullname = asms[i].FullName;
                        string test = fullname;
                        p = fullname.IndexOf(", ");
                        if (p >= 0) test = fullname.Substring(0, p).ToLower();

                        if (test == tn)
                        {
                            asm = asms[i];
                            m_ResolveAssemblyHash[testname] = asm;
                            LogPlugin.Write("<> Resolve: " + facename + " with " + fullname);
                            break;
                        }
                    }
                }
            }


            if (asm == null)
            {
                // Keyed by the full requested name, so each distinct full name reaches
                // LoadRequestedAssembly at most once per loader, whether or not that attempt
                // succeeded.
                if (m_TriedAssemblies.Contains(args.Name) == false)
                {
                    m_TriedAssemblies[args.Name] = true;

                    asm = LoadRequestedAssembly(args.Name);
                }
            }

            return asm;
        }

        /// <summary>
        /// Eagerly loads the referenced assemblies of asm, recursively. With onlyoktell set, only
        /// references whose file name starts with "lanvaria" are followed. Names ending in
        /// "cablib.dll" are always skipped.
        /// </summary>
        protected void SubLoadAssembly(Assembly asm, bool onlyoktell)
        {
            // The Contains check tests only the requested name. Both the requested name and the
            // loaded name are recorded below, so a reference resolved under another version is not
            // reloaded.
            AssemblyName[] subAsms = asm.GetReferencedAssemblies();
            for (int i = 0; i < subAsms.Length; i++)
            {
                string fullname = subAsms[i].FullName;
                string correctname = subAsms[i].Name + ".dll";

                if (m_LoadedAssemblies.Contains(fullname) == false)
                {
                    // With onlyoktell, a reference to, say, "System.Xml" fails this test and is
                    // not followed.
                    if (onlyoktell == false || correctname.ToLower().StartsWith("lanvaria"))                    
                    {
                        if (correctname.ToLower().EndsWith("cablib.dll") == false)
                        {
                            string path = Path.GetDirectoryName(PluginAssembly.Location);
                            string path2 = System.AppDomain.CurrentDomain.BaseDirectory;
                            string path3 = StartupPath;

                            String p = Path.Combine(path, correctname);
                            String p2 = Path.Combine(path2, correctname);
                            String p3 = Path.Combine(path3, correctname);

                            // Effective precedence is base directory, then StartupPath, then the
                            // plugin directory. The second test is not chained with else to the
                            // first, so p2 or p3 replaces p when present.
                            String p4 = "";
                            if (File.Exists(p)) p4 = p;
                            if (File.Exists(p2)) p4 = p2;
                            else if (File.Exists(p3)) p4 = p3;

                            if (p4 == "")
                            {
                                Assembly nasm = null;

                                try
                                {                                    
                                    // With no local file, the reference is loaded by its
                                    // AssemblyName through the normal loader, for example from the
                                    // global cache. Failure falls through to the "not found" log.
                                    nasm = Assembly.Load(subAsms[i]);

                                    if (nasm != null)
                                    {
                                        m_LoadedAssemblies[nasm.FullName] = asm;
                                        m_LoadedAssemblies[fullname] = asm;
                                        LogPlugin.Write("-> System assembly loaded: " + nasm.FullName.ToString() + "  (asked " + fullname + ")");

                                        SubLoadAssembly(nasm, onlyoktell);

                                        // Skips the "not found" log, which is reached only when
                                        // Load throws or returns null.
                                        continue;
                                    }
                                }
                                catch { }

                                string ms = "Assembly was not found (" + correctname + ")";
                                LogPlugin.Write(ms);
                            }
                            else
                            {
                                try
                                {                                                                        
                                    // LoadFile loads exactly this path, in its own context. It
                                    // does not probe the file's directory for further
                                    // dependencies, which is why the recursion below loads them
                                    // itself.
                                    Assembly nasm = Assembly.LoadFile(p4);

                                    if (nasm != null)
                                    {
                                        LogPlugin.Write("-> Client assembly loaded: " + nasm.FullName.ToString() + "  (asked " + fullname + ")");

                                        m_LoadedAssemblies[nasm.FullName] = asm;
                                        m_LoadedAssemblies[fullname] = asm;
                                        SubLoadAssembly(nasm, onlyoktell);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    String ms = "Exception occured while loading subassembly (" + correctname + "). " + exc.Message;
                                    LogPlugin.Write(ms);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Probes disk for the assembly named by the resolve event and loads it. It returns null,
        /// never throws, when nothing can be found or loaded.
        /// </summary>
        protected Assembly LoadRequestedAssembly(String fullname)
        {
            string correctname = fullname;
            int p = fullname.IndexOf(", ");
            if (p >= 0)
                correctname = fullname.Substring(0, p).ToLower() + ".dll";

            Assembly nasm = null;
            string path = Path.GetDirectoryName(PluginAssembly.Location);
            string path2 = AppDomain.CurrentDomain.BaseDirectory;
            string path3 = StartupPath;

            String p1 = Path.Combine(path, correctname);
            String p2 = Path.Combine(path2, correctname);
            String p3 = Path.Combine(path3, correctname);

            // Same precedence as SubLoadAssembly: base directory first, then StartupPath, then the
            // plugin directory, with p1 used only when neither of the others exists.
            String p4 = "";
            if (File.Exists(p1)) p4 = p1;
            if (File.Exists(p2)) p4 = p2;
            else if (File.Exists(p3)) p4 = p3;

            if (p4 == "")
            {
                //search also in searchpath
                String relativeSearchPath = AppDomain.CurrentDomain.RelativeSearchPath;

                // RelativeSearchPath is split on ';' and the first directory that holds the file
                // wins. For "bin;lib\\x" it tries "bin\\mylib.dll" and then "lib\\x\\mylib.dll".
                while (!String.IsNullOrEmpty(relativeSearchPath))
                {
                    string itempath = "";
                    int ii = relativeSearchPath.IndexOf(";");
                    if (ii < 0)
                    {
                        itempath = relativeSearchPath;
                        relativeSearchPath = "";
                    }
                    else
                    {
                        itempath = relativeSearchPath.Substring(0, ii).Trim();
                        relativeSearchPath = relativeSearchPath.Remove(0, ii + 1).Trim();
                    }

                    String test = Path.Combine(itempath, correctname);
                    if (File.Exists(test)) 
                    { 
                        p4 = test; 
                        break; 
                    }                
                }                
            }


            if (p4 == "")
            {
                try
                {                    
                    // Without a file, the full requested name is handed to the normal loader.
                    // Exceptions are swallowed so the resolve handler returns null instead of
                    // throwing.
                    nasm = Assembly.Load(fullname);

                    if (nasm != null)
                    {
                        LogPlugin.Write("-> System assembly checked/loaded: " + nasm.FullName.ToString() + "  (asked " + fullname + ")");
                        return nasm;
                    }
                }
                catch { }
                                

                string ms = "Assembly was not found: " + correctname + "(" + fullname + ")";
                LogPlugin.Write(ms);

                return null;
            }
            else
            {
                try
                {                                        
                    // LoadFrom, unlike the LoadFile used elsewhere here, puts the assembly in the
                    // load-from context, where its own dependencies can be found next to it.
                    nasm = Assembly.LoadFrom(p4);

                    if (nasm != null)
                    {
                        LogPlugin.Write("-> Client assembly loaded: " + nasm.FullName.ToString() + "  (asked " + fullname + ")");
                        return nasm;
                    }
                }
                catch (Exception exc)
                {
                    String ms = "Exception occured while loading subassembly (" + correctname + "). " + exc.Message;
                    LogPlugin.Write(ms);

                    return null;
                }
            }

            return null;
        }

        bool m_LogAssemblies = false;
        /// <summary>
        /// Attached by HandleExceptions. It logs only after SetDomainFlag has run. Dynamic
        /// assemblies have no file location, so they are logged with empty parentheses.
        /// </summary>
        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {

            if (m_LogAssemblies)
            {
                LogPlugin.Write(" * loaded: " + args.LoadedAssembly.FullName + "  (" + (args.LoadedAssembly.IsDynamic ? "" : args.LoadedAssembly.Location) + ")");
            }
        }

        /// <summary>
        /// Includes the domain name and the per-instance id, so a caller can tell which domain a
        /// proxy belongs to.
        /// </summary>
        public String GetDescription()
        {
            return "RemotePluginLoader. Created on domain '" + AppDomain.CurrentDomain.FriendlyName + "' with id '" + m_Id.ToString() + "'";
        }


        /// <summary>
        /// Loads the plugin file from an exact path and records it under its own full name so
        /// SubLoadAssembly will not walk it again. Errors are logged locally and to the host, and
        /// false is returned.
        /// </summary>
        public bool LoadAssembly(String assemblyname)
        {
            try
            {
                PluginAssembly = Assembly.LoadFile(assemblyname);
                m_LoadedAssemblies[PluginAssembly.FullName] = PluginAssembly;
                // Resets host logging so load errors for the new assembly can be reported even if
                // an earlier send failed.
                m_SkipLogToLanvaria = false;
                if (PluginAssembly != null)
                    return true;
                return false;
            }
            catch (Exception e)
            {
                LogPlugin.Write(e.ToString());

                LogToLanvaria(e.ToString());

                return false;
            }
        }

        /// <summary>
        /// Calls a public method of the plugin object by name, with late binding. It needs
        /// LoadAssembly and then CheckAssembly or CheckAssemblyState to have set m_PluginObject
        /// first; otherwise it returns null.
        /// </summary>
        public object InvokeMethod(String methodname, object[] parameters)
        {
            if (PluginAssembly == null) return null;            

            try
            {
                if (m_PluginObject == null)
                {
                    LogPlugin.Write("PluginObject is null");
                    LogToLanvaria("PluginObject is null");
                    return null;
                }
                Type type = m_PluginObject.GetType();
                MethodInfo mi = type.GetMethod(methodname);
                // A missing method name yields boxed false, not null, so callers that test the
                // result as Form or Control treat it as neither.
                if (mi == null) return false;
                return mi.Invoke(m_PluginObject, parameters);
            }
            catch (ThreadAbortException e)
            {
                // A thread abort is passed on to the caller instead of being logged as a plugin
                // error like other exceptions.
                throw e;
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the plugin arrive wrapped in TargetInvocationException;
                // ToString includes the inner exception, so the plugin's own stack appears in the
                // log.
                LogPlugin.Write(e.ToString());

                LogToLanvaria(e.ToString());

                return null;
            }
        }

        private void DomainThreadFunc()
        {
            
        }

        public void Ping()
        {
            
        }


        /// <summary>
        /// Checks that obj exposes every public instance method of iface with the same return type
        /// and the same parameter names, directions and types. It also requires every event of
        /// iface. For each such event, if this loader has a public method "mapper_" plus the event
        /// name, that method is subscribed to the event on OBJ.
        /// </summary>
        private bool CheckMethods(Type iface, Type obj, Object OBJ)
        {
            MethodInfo[] methods = iface.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo m = methods[i];
                // GetMethod by name alone throws AmbiguousMatchException when the plugin type
                // overloads that name. CheckAssembly catches this and moves on to the next type.
                MethodInfo m2 = obj.GetMethod(m.Name);
                if (m2 == null) return false;

                if (m.ReturnType != m2.ReturnType)
                return false;

                ParameterInfo[] parameters = m.GetParameters();
                ParameterInfo[] parameters2 = m2.GetParameters();

                if (parameters.Length != parameters2.Length)
                    return false;

                for (int j = 0; j < parameters.Length; j++)
                {
                    ParameterInfo p = parameters[j];
                    ParameterInfo p2 = parameters2[j];

                    // Parameter names must match exactly, not only their types and positions.
                    if (p.Name != p2.Name) return false;

                    if (p.IsRetval != p2.IsRetval) 
                        return false;
                    if (p.IsOut != p2.IsOut) 
                        return false;
                    if (p.IsIn != p2.IsIn) 
                        return false;

                    if (p.ParameterType.BaseType == typeof(MulticastDelegate)
                        && p.ParameterType.BaseType == typeof(MulticastDelegate))
                    {
                        //fail assumed, it will handle in method dealing with events
                    }
                    else
                    {
                        if (p.ParameterType != p2.ParameterType)
                            return false;
                    }
                }
            }

            // interface binding
            EventInfo[] events = iface.GetEvents(); // all should be public because they are in interface
            for (int i = 0; i < events.Length; i++)
            {
                EventInfo eve = events[i];
                EventInfo eve2 = obj.GetEvent(eve.Name);
                if (eve2 == null) return false;
            }

            // All events are checked for presence before any handler is attached, so a type that
            // fails the check is left without loader subscriptions.
            for (int i = 0; i < events.Length; i++)
            {
                EventInfo eve = events[i];
                EventInfo eve2 = obj.GetEvent(eve.Name);
                Type myty = this.GetType();
                String mymethodname = "mapper_" + eve2.Name;

                MethodInfo mm = myty.GetMethod(mymethodname);
                if (mm != null)
                {
                    Type adding2 = eve2.EventHandlerType;
                    // For the OnQuery event this binds mapper_OnQuery, which passes the plugin's
                    // queries on to the host subscribers in eu. The mapper method's signature must
                    // match the event's delegate type, or CreateDelegate throws.
                    Delegate del = Delegate.CreateDelegate(adding2, this, mymethodname);
                    eve2.AddEventHandler(OBJ, del);
                }
            }

            return true;

        }

        /// <summary>
        /// The version returned by the plugin only has to parse as a double, with any number style
        /// and the current culture. Then the type is checked against IPlugin_081022.
        /// </summary>
        private bool CheckMethods(Object obj, Object vers, Object id)
        {
            Type obj_type = obj.GetType();

            double v = 0;
            if (double.TryParse(vers.ToString(), NumberStyles.Any, null, out v) == false)
                return false;

            Type plugin = typeof(IPlugin_081022);
            return CheckMethods(plugin, obj_type, obj);
        }


        /// <summary>
        /// Tries each exported type that has GetInterfaceVersion or GetId. It creates an instance
        /// from the plugin file, asks for its interface version with PluginWrapper.CurrentVersion
        /// and its id, and keeps the first object that passes CheckMethods. On success, event
        /// binding has already been done.
        /// </summary>
        public bool CheckAssembly()
        {
            if (PluginAssembly == null) return false;
            String path = PluginAssembly.Location;

            Type[] types = PluginAssembly.GetExportedTypes();

            for (int n = 0; n < types.Length; n++)
            {
                Type type = types[n];

                MethodInfo mi_version = type.GetMethod("GetInterfaceVersion");
                MethodInfo mi_id = type.GetMethod("GetId");

                if (mi_version != null || mi_id != null)
                {
                    try
                    {
                        Object obj = null;
                        AppDomain cd = AppDomain.CurrentDomain;

                        LogPlugin.Write("meth-> " + string.Format("CreateInstance ({0})", type.FullName));

                        // Creates the instance from the plugin's file path in this domain, and
                        // from its file rather than through the PluginAssembly reference.
                        obj = cd.CreateInstanceFromAndUnwrap(path, type.FullName);

                        LogPlugin.Write("<-meth CreateInstance");

                        if (obj != null)
                        {
                            Object retv_version = mi_version.Invoke(obj, new object[] { PluginWrapper.CurrentVersion });
                            Object retv_id = mi_id.Invoke(obj, null);

                            if (CheckMethods(obj, retv_version, retv_id))
                            {
                                m_PluginObject = obj;
                                return true;
                            }
                        }
                    }
                    catch (Exception e)
                    {

                        String msg = "Error on create and check of object '" + type.FullName + "'. assembly='" + path + "'.\n" + e.ToString();
                        LogPlugin.Write(msg);
                        LogToLanvaria(msg);
                    }
                }
            }

            return false;
        }


        #region new from no script

        /// <summary>
        /// Variant of the check that collects every mismatch into map instead of stopping at the
        /// first. It checks methods only: events are neither checked nor bound. A method-level
        /// mismatch skips that method's parameters, and per parameter only the first kind of
        /// mismatch is reported.
        /// </summary>
        private bool CheckMethods(Type iface, Type obj, ref String map)
        {
            bool res = true;
            MethodInfo[] methods = iface.GetMethods();
            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo m = methods[i];
                MethodInfo m2 = obj.GetMethod(m.Name);
                if (m2 == null)
                {
                    // Each problem becomes one line, for example "Method 'Start' parameter count
                    // mismatch (1 instead of 2)." with the actual value first and the expected
                    // value second.
                    map += "Method '" + m.Name + "' not found.\n";
                    res = false;
                    continue;
                }

                if (m.ReturnType != m2.ReturnType)
                {
                    map += "Method '" + m.Name + "' incorrect return type ('" + m2.ReturnType.ToString() + "' instead of '" + m.ReturnType.ToString() + "').\n";
                    res = false;
                    continue;
                }

                ParameterInfo[] parameters = m.GetParameters();
                ParameterInfo[] parameters2 = m2.GetParameters();

                if (parameters.Length != parameters2.Length)
                {
                    map += "Method '" + m.Name + "' parameter count mismatch (" + parameters2.Length.ToString() + " instead of " + parameters.Length.ToString() + ").\n";
                    res = false;
                    continue;
                }

                for (int j = 0; j < parameters.Length; j++)
                {
                    ParameterInfo p = parameters[j];
                    ParameterInfo p2 = parameters2[j];

                    if (p.Name != p2.Name)
                    {
                        map += "Method '" + m.Name + "' parameter[" + j.ToString() + "] name mismatch ('" + p2.Name + "' instead of '" + p.Name + "').\n";
                        res = false;
                    }
                    else if (p.IsRetval != p2.IsRetval || p.IsOut != p2.IsOut || p.IsIn != p2.IsIn)
                    {
                        map += "Method '" + m.Name + "' parameter[" + j.ToString() + "] properties (retval, out, in) mismatch (parameter name is '" + p.Name + "', type '" + p2.ParameterType.ToString() + "' instead of '" + p.ParameterType.ToString() + "').\n";
                        res = false;
                    }
                    else if (p.ParameterType.BaseType == typeof(MulticastDelegate)
                        && p.ParameterType.BaseType == typeof(MulticastDelegate))
                    {
                        //fail assumed, it will handle in method dealing with events
                        continue;
                    }
                    else
                    {
                        if (p.ParameterType != p2.ParameterType)
                        {
                            map += "Method '" + m.Name + "' parameter[" + j.ToString() + "] type mismatch (parameter name is '" + p.Name + "', type '" + p2.ParameterType.ToString() + "' instead of '" + p.ParameterType.ToString() + "').\n";
                            res = false;
                        }
                    }
                }
            }

            // A blank line ends this type's section of the report.
            map += "\n";
            return res;
        }

        /// <summary>
        /// Unlike the bool overload, this also writes a header line for the type and its reported
        /// interface version. A version that does not parse returns false without adding anything
        /// to map.
        /// </summary>
        private bool CheckMethods(Object obj, Object vers, Object id, ref String map)
        {
            Type obj_type = obj.GetType();

            double v = 0;
            if (double.TryParse(vers.ToString(), NumberStyles.Any, null, out v) == false)
                return false;

            map += "Type '" + obj_type.ToString() + "', i-face version " + vers.ToString() + "\n";

            Type plugin = typeof(IPlugin_081022);
            return CheckMethods(plugin, obj_type, ref map);
        }

        /// <summary>
        /// Result codes: 5 = no assembly loaded, 3 = no exported types, 4 = no type passed, 0 = a
        /// plugin object was selected. It needs both probe methods on a type, and exceptions from
        /// creation or probing reach the caller instead of being logged.
        /// </summary>
        public int CheckAssemblyState(ref String map)
        {
            if (PluginAssembly == null) return 5;

            String path = PluginAssembly.Location;
            Type[] types = PluginAssembly.GetExportedTypes();

            if (types.Length == 0)
            {
                return 3;
            }

            for (int n = 0; n < types.Length; n++)
            {
                Type type = types[n];

                MethodInfo mi_version = type.GetMethod("GetInterfaceVersion");
                MethodInfo mi_id = type.GetMethod("GetId");

                if (mi_version != null && mi_id != null)
                {
                    Object obj = null;
                    AppDomain cd = AppDomain.CurrentDomain;

                    obj = cd.CreateInstanceFromAndUnwrap(path, type.FullName);

                    if (obj != null)
                    {
                        Object retv_version = mi_version.Invoke(obj, new object[] { PluginWrapper.CurrentVersion });
                        Object retv_id = mi_id.Invoke(obj, null);

                        if (CheckMethods(obj, retv_version, retv_id, ref map))
                        {
                            // Selected through this path, the plugin's events have no mapper_
                            // handlers attached, so plugin OnQuery calls do not reach the host
                            // until CheckAssembly binds them.
                            m_PluginObject = obj;
                            return 0;
                        }
                    }
                }
            }

            return 4;
        }

        #endregion



        #region Server query event

        /// <summary>
        /// Custom accessors store subscribers in eu. Combine with a null eu returns the value
        /// alone, and removing the last subscriber sets eu back to null.
        /// </summary>
        public event PluginQueryInvoker OnQuery
        {
            add
            {
                eu = (PluginQueryInvoker)Delegate.Combine(eu, value);
            }

            remove
            {
                eu = (PluginQueryInvoker)Delegate.Remove(eu, value);
            }
        }

        /// <summary>
        /// Target of the "mapper_" naming rule in CheckMethods. It passes the plugin's XML query to
        /// the host and returns the host's reply: with several subscribers, the reply of the last
        /// one. The finally block logs the exit even when a subscriber throws.
        /// </summary>
        public String mapper_OnQuery(String xml)
        {
            try
            {
                LogPlugin.Write("<----------- ev OnQuery");
                if (eu != null)
                    return eu(xml);

                return null;
            }
            finally
            {
                LogPlugin.Write("-----------> ev OnQuery");
            }
        }

        #endregion


        #region Control representation

        /// <summary>
        /// Borderless, titleless, white 300x300 form placed at (-10000, -10000), so it stays out of
        /// view until SetInnerFormBounds gives it real bounds.
        /// </summary>
        private void InitFormProperties(Form f)
        {
            f.ControlBox = false;
            f.FormBorderStyle = FormBorderStyle.None;
            f.Text = "";
            f.BackColor = System.Drawing.Color.White;
            f.StartPosition = FormStartPosition.Manual;
            f.Height = 300;
            f.Width = 300;
            f.Top = -10000;
            f.Left = -10000;
            f.TopMost = true;
        }

        /// <summary>
        /// Asks the plugin's CreateControl for a UI object and returns the handle of the form that
        /// shows it. A returned Form replaces the holder form. A returned Control is docked to fill
        /// the holder.
        /// </summary>
        public IntPtr ShowFormWithControl(String xmlparam)
        {
            Form frm = null;

            frm = new PluginHolderForm();

            InitFormProperties(frm);
            frm.TopMost = true;

            String pname = "CreateControl";
            object[] param = new object[] { xmlparam };
            object returned = InvokeMethod(pname, param);

            // Form is tested before Control because every Form is also a Control; with the order
            // swapped, a plugin form would be parented inside the holder.
            if (returned is Form)
            {
                frm = returned as Form;

                InitFormProperties(frm);

                frm.Show();
                frm.Activate();
            }
            else if (returned is Control)
            {
                (frm as PluginHolderForm).HideProblemLabel();

                m_ExtControl = returned as Control;
                m_ExtControl.Dock = DockStyle.Fill;
                m_ExtControl.Parent = frm;
                m_ExtControl.Show();

                frm.Show();
                frm.Activate();
                m_ExtControl.Focus();
                m_ExtControl.Select();


            }


            // For any other result (null, boxed false) the holder form is still registered and its
            // handle returned, though it is never shown. Reading Handle creates the window if it
            // does not exist yet.
            lock (m_Forms.SyncRoot)
            { m_Forms[frm.Handle] = frm; }

            return frm.Handle;
        }

        /// <summary>
        /// Closes and unregisters the form for a handle returned by ShowFormWithControl; an unknown
        /// handle only produces the log line.
        /// </summary>
        public void CloseFormWithControl(IntPtr handle)
        {
            String msg = "Closing ctrlform " + handle.ToString();
            LogPlugin.Write(msg);
            LogToLanvaria(msg);            
            
            Form frm = m_Forms[handle] as Form;

            

            if (frm == null)
            {
                return;
            }

            // m_ExtControl is cleared whichever form is closed, because it only refers to the most
            // recent control.
            if (m_ExtControl != null)
            {                
                m_ExtControl = null;
            }

            frm.Close();
            lock (m_Forms.SyncRoot)
            {
                m_Forms.Remove(handle);
            }
            frm = null;
        }
        

        /// <summary>
        /// Bounds are l, t, w, h in the form's parent coordinates, which are screen coordinates for
        /// these top-level forms; for a handle of 100 the caller must pass the IntPtr returned
        /// earlier. Unknown handles are ignored.
        /// </summary>
        public void SetInnerFormBounds(IntPtr handle, int l, int t, int w, int h)
        {
            Form frm = m_Forms[handle] as Form;
            if (frm == null) return;

            frm.Bounds = new System.Drawing.Rectangle(l, t, w, h);
        }

        public bool CheckWindowHandleRegistered(IntPtr handle)
        {
            return m_Forms.Contains(handle);
        }

        /// <summary>
        /// Entries are copied under the lock before closing, because CloseFormWithControl removes
        /// each one from m_Forms, and removing during enumeration of the Hashtable would throw.
        /// </summary>
        public void CloseAllForms()
        {
            DictionaryEntry[] des = null;
            lock (m_Forms.SyncRoot)
            {
                des = new DictionaryEntry[m_Forms.Count];
                m_Forms.CopyTo(des, 0);
            }
            for (int i = 0; i < des.Length; i++)
            {
                IntPtr p = (IntPtr)des[i].Key;
                CloseFormWithControl(p);
            }
        }

        /// <summary>
        /// Same plugin call as ShowFormWithControl, without a holder form. Anything that is not a
        /// Control, including a Form's absence, a null result or boxed false, comes back as null.
        /// </summary>
        public Control CreateControl(String xmlparam)
        {
            String pname = "CreateControl";
            object[] param = new object[] { xmlparam };
            object returned = InvokeMethod(pname, param);
            return returned as Control;
        }

        #endregion
    }
}
