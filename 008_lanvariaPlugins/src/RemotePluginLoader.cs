/*
 * Loads a plugin assembly into the current AppDomain and exposes it to a host through this
 * MarshalByRefObject, which gets an unlimited remoting lease. Referenced assemblies are found by
 * searching the domain base directory, StartupPath and the plugin's own directory. The first
 * exported type that passes the checks against IPlugin_081022 becomes the plugin object. Later
 * calls reach it by reflection, and controls it creates are hosted in forms keyed by window
 * handle. The expected order is SetAssemblyPath, optionally SetDomainFlag and HandleExceptions,
 * then LoadAssembly, then CheckAssembly or CheckAssemblyState, and only then InvokeMethod or the
 * form methods. Errors go to LogPlugin and, when a host has subscribed to OnQuery, are also sent
 * to it as an XML log message.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using System.Text;


namespace lanvaria.Plugins
{
	/// <summary>
	/// Класс-обертка, используется для загрузки плагина
	/// в отдельном домене и передачи в него клиентского плагина.
	/// </summary>
	/// 

    public class RemotePluginLoader : MarshalByRefObject, IRemotePluginLoader
	{          
        /// <summary>
        /// Third search directory for dependencies in SubLoadAssembly and LoadRequestedAssembly. It
        /// stays empty unless the host sets it, and Path.Combine with an empty first part yields
        /// the bare file name, which File.Exists then tests against the current directory.
        /// </summary>
        public static string StartupPath = "";
       
        /// <summary>
        /// Both statics are overwritten by every constructor call, so the static log delegate
        /// always routes to the most recently created loader in this domain.
        /// </summary>
        static LogInvoker h_Log = null;
        static RemotePluginLoader m_MapperObject = null;

        /// <summary>
        /// Each instance gets its own Guid, reported by GetDescription so the host can tell loaders
        /// in different domains apart.
        /// </summary>
        public RemotePluginLoader()
		{
            m_Id = Guid.NewGuid();

            h_Log = new LogInvoker(static_LogToLanvaria);
            m_MapperObject = this;
            m_SkipLogToLanvaria = false;
		}

        /// <summary>
        /// Set by LoadAssembly. The dependency loaders read its Location to find the plugin's
        /// directory, and InvokeMethod returns null while it is unset.
        /// </summary>
        Assembly PluginAssembly = null;
        object m_PluginObject = null;
        string m_MainAssemblyPath = "";

        bool m_UseOtherDomain = false;
        /// <summary>
        /// Becomes true once sending a log message through OnQuery throws, and stays true until
        /// SetAssemblyPath or LoadAssembly resets it, so a broken host channel is not retried on
        /// every message.
        /// </summary>
        bool m_SkipLogToLanvaria = false;
        Guid m_Id = Guid.Empty;
        /// <summary>
        /// Switched on by SetDomainFlag once the initial assembly list has been dumped, so that
        /// CurrentDomain_AssemblyLoad then logs every later load.
        /// </summary>
        bool m_LogAssemblies = false;

        /// <summary>
        /// The current delegate for each event is kept so that it can be detached before a new one
        /// is attached, and so that Unhandle can remove it.
        /// </summary>
        UnhandledExceptionEventHandler hUnhandled = null;
        ResolveEventHandler m_TypeResolve = null;
        ResolveEventHandler m_AssemblyResolve = null;
        ResolveEventHandler m_ResourceResolve = null;
        AssemblyLoadEventHandler m_AssemblyLoad = null;
        /// <summary>
        /// Resolve cache shared by the three resolve handlers. It is keyed by the lower-cased text
        /// before the first ", " of the requested name, and holds the matching loaded assembly.
        /// </summary>
        Hashtable m_ResolveAssemblyHash = new Hashtable();
        /// <summary>
        /// Keyed by full assembly name, holding both the requested name and the name actually
        /// loaded. The value is the referencing assembly. SubLoadAssembly skips any reference
        /// already present, which also stops the recursion on cyclic references.
        /// </summary>
        protected Hashtable m_LoadedAssemblies = new Hashtable();
        /// <summary>
        /// Keyed by the exact requested name. It makes the resolve handlers call
        /// LoadRequestedAssembly at most once per name, so a load that raises the same resolve
        /// again cannot search the disk in a loop.
        /// </summary>
        protected Hashtable m_TriedAssemblies = new Hashtable();

        /// <summary>
        /// Window handle to Form for every form created by ShowFormWithControl. Writes take the
        /// SyncRoot lock.
        /// </summary>
        Hashtable m_Forms = new Hashtable();
        Control m_ExtControl = null;

        /// <summary>
        /// The path becomes the assembly label in messages sent to the host, and setting it
        /// re-enables host logging after an earlier failure.
        /// </summary>
        public void SetAssemblyPath(string asmpath)
        {
            m_MainAssemblyPath = asmpath;
            m_SkipLogToLanvaria = false;
 
        }

        /// <summary>
        /// Returning null gives the remoting object an infinite lease, so the proxy held in the
        /// other domain does not expire while idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Writes a header with the domain name, base directory, StartupPath, plugin path and every
        /// assembly already loaded. Call it after SetAssemblyPath so that the path line is filled
        /// in.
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
            Assembly[] arr = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < arr.Length; i++)
                LogPlugin.Write(" * loaded: "+arr[i].FullName+"  ("+arr[i].Location+")");
            LogPlugin.Write("---------------------------------------------");
            // Only assemblies loaded after this point are logged by the AssemblyLoad handler, so
            // the list written above is not repeated.
            m_LogAssemblies = true;
        }




        /// <summary>
        /// Установка обработчиков событий AppDomain.TypeResolve, AppDomain.AssemblyResolve, AppDomain.ResourceResolve
        /// </summary>
        /// <param name="onlyresolve"></param>
        public void HandleExceptions(bool onlyresolve)
        {
            
        
            // With onlyresolve true, the unhandled-exception handler is left as it was and only
            // the resolve and load handlers are replaced.
            if (!onlyresolve)
            {
                if (hUnhandled != null)
                       AppDomain.CurrentDomain.UnhandledException -= hUnhandled;
                
                hUnhandled = new UnhandledExceptionEventHandler(UnhandledExceptionFunc);
                AppDomain.CurrentDomain.UnhandledException += hUnhandled;
             }

            // Each block detaches the previously stored delegate before attaching a new one, so
            // repeated calls keep exactly one subscription per event instead of stacking
            // duplicates.
            if (m_TypeResolve != null)
                AppDomain.CurrentDomain.TypeResolve -= m_TypeResolve;

            m_TypeResolve = new ResolveEventHandler(CurrentDomain_TypeResolve);
            AppDomain.CurrentDomain.TypeResolve += m_TypeResolve;



            if (m_AssemblyResolve != null)
                AppDomain.CurrentDomain.AssemblyResolve -= m_AssemblyResolve;

            m_AssemblyResolve = new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            AppDomain.CurrentDomain.AssemblyResolve += m_AssemblyResolve;



            if (m_ResourceResolve != null)
                AppDomain.CurrentDomain.ResourceResolve -= m_ResourceResolve;

            m_ResourceResolve = new ResolveEventHandler(CurrentDomain_ResourceResolve);
            AppDomain.CurrentDomain.ResourceResolve += m_ResourceResolve;



            if (m_AssemblyLoad != null)
                AppDomain.CurrentDomain.AssemblyLoad -= m_AssemblyLoad;

            m_AssemblyLoad = new AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);
            AppDomain.CurrentDomain.AssemblyLoad += m_AssemblyLoad;
        }


        /// <summary>
        /// Снятие обработчиков событий AppDomain.UnhandledException, AppDomain.TypeResolve, AppDomain.AssemblyResolve, AppDomain.AssemblyLoad
        /// </summary>
        /// 
        public void Unhandle()
        {
            // Detaches each stored handler and clears its field, so a later HandleExceptions
            // starts without a stale delegate. Any exception is written only to the local log.
            try
            {
                if (hUnhandled != null)
                {
                    AppDomain.CurrentDomain.UnhandledException -= hUnhandled;
                    hUnhandled = null;
                }
                
                if (m_TypeResolve != null)
                {
                    AppDomain.CurrentDomain.TypeResolve -= m_TypeResolve;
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
            catch (Exception exp)
            {
                LogPlugin.Write(exp.ToString());
            }
        }


        /// <summary>
        /// Target of h_Log. It forwards to whichever instance the constructor stored last.
        /// </summary>
        static void static_LogToLanvaria(string msg)
        {
            m_MapperObject.LogToLanvaria(msg);
        }

        void LogToLanvaria(string msg)
        {
            if (m_SkipLogToLanvaria)
                return;

            // Without an OnQuery subscriber there is no channel to the host, so the message is
            // dropped here; callers also write to LogPlugin themselves.
            if (_OnQuery == null)
                return;

            try
            {
                string asmname = "";
                // m_MainAssemblyPath starts as an empty string, so PluginAssembly.Location is used
                // as the label only when SetAssemblyPath was given null.
                if (m_MainAssemblyPath != null)
                    asmname = m_MainAssemblyPath;
                else if (PluginAssembly != null)
                    asmname = PluginAssembly.Location;

                string msgstr = "Plugin remoteloader exception. "+"Asm='" + asmname + "'\n\t";
                msgstr = msgstr + ((msg == null) ? "null" : (msg));
                
                // The text is encoded as UTF-16 bytes and then Base64. The Base64 alphabet has no
                // ']' character, so no message text can close the CDATA section early or break the
                // XML.
                string base64 = Convert.ToBase64String(Encoding.Unicode.GetBytes(msgstr));    

                // The envelope is a single "log" property set with a type value of 1 and the
                // encoded text. It travels through the same delegate chain that carries the
                // plugin's own queries.
                string param = "<?xml version=\"1.0\" encoding=\"utf-16\"?>\n"
                            + "<oktellxmlmapper version=\"80710\">\n"
                            + " <data count=\"1\">\n"
                            + "  <property_set name=\"log\" id=\"1\">\n"
                            + "   <property_simple key=\"type\" value=\"1\" />\n"
                            + "   <property_cdata key=\"logstringb64\"><![CDATA["
                            + base64
                            + "]]></property_cdata>\n"
                            + "  </property_set>\n"
                            + " </data>\n"
                            + "</oktellxmlmapper>";

                // The reply from the host is ignored; only a thrown exception changes state.
                _OnQuery(param);
                return;
            }
            catch
            {
                // Any failure while calling the host disables host logging for this instance until
                // it is re-enabled by SetAssemblyPath or LoadAssembly.
                m_SkipLogToLanvaria = true;
            }

        }

        /// <summary>
        /// ExceptionObject may be something other than an Exception, so its ToString is used in
        /// that case, and an empty text is used when args or the object is null.
        /// </summary>
        void UnhandledExceptionFunc(object sender, UnhandledExceptionEventArgs args)
		{
            string excstr = "";
            Exception exp = null;
            if (args != null)
            {
                if (args.ExceptionObject is Exception)
                {
                    exp = (Exception)args.ExceptionObject;
                    excstr = exp.ToString();
                }
                else
                    if (args.ExceptionObject != null)
                excstr = args.ExceptionObject.ToString();
            }

            string msg = "UnhandledException in plugin domain: " + excstr;
            LogPlugin.Write(msg);
            // The message goes through the static delegate, so it reaches the most recently
            // constructed loader's host channel.
            if (h_Log != null)
                h_Log.DynamicInvoke(new object[] { msg });
		}




        //Вызывается при необходимости загрузки неизвестого типа
        Assembly CurrentDomain_TypeResolve(object sender, ResolveEventArgs args)
        {
            // Example: "My.Ns.Type, MyAsm" gives the key "my.ns.type". A name without ", " is used
            // as the key unchanged, without lower-casing.
            string name = args.Name;
            string key = name;
            int pos = name.IndexOf(", ");
            if (pos >= 0)
                key = name.Substring(0, pos).ToLower();

            // Misses are not cached, so each unresolved request scans the loaded assemblies again.
            Assembly asm = m_ResolveAssemblyHash[key] as Assembly;
            if (asm == null)
            {
                Assembly[] arrAss = AppDomain.CurrentDomain.GetAssemblies();
                for (int ai = 0; ai < arrAss.Length; ai++)
                {
                    string subname = arrAss[ai].FullName;
                    // This is a substring test on the lower-cased full assembly name, so the first
                    // loaded assembly whose full name contains the key text is returned. It is not
                    // an exact type lookup.
                    if (subname.ToLower().IndexOf(key) >= 0)
                    {
                        asm = arrAss[ai];
                        m_ResolveAssemblyHash[key] = asm;
                        LogPlugin.Write("<> Resolve typ: " + name + " with " + subname);
                        break;
                    }
                }
            }

            return asm;
        }
        //Вызывается при необходимости загрузки
        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = args.Name;
            string key = name;
            int pos = name.IndexOf(", ");
            if (pos >= 0)
                key = name.Substring(0, pos).ToLower();

            Assembly[] arrAss = null;
            Assembly asm = m_ResolveAssemblyHash[key] as Assembly;
            if (asm == null)
            {
                arrAss = AppDomain.CurrentDomain.GetAssemblies();
                for (int ai = 0; ai < arrAss.Length; ai++)
                {
                    string full = arrAss[ai].FullName;
                    string justname = full;
                    pos = full.IndexOf(", ");
                    if (pos >= 0)
                        justname = full.Substring(0, pos).ToLower();
                    if (justname == key)
                    {
                        asm = arrAss[ai];
                        m_ResolveAssemblyHash[key] = asm;
                        LogPlugin.Write("<> Resolve asm: " + name + " with " + full);
                        break;
                    }
                }
            }
            // Falls back to the disk search only once per exact requested string. A second request
            // with the same name returns null without searching again.
            if (asm == null && (!m_TriedAssemblies.Contains(name)))
            {
                m_TriedAssemblies[name] = true;
                asm = LoadRequestedAssembly(name);
            }

            return asm;
            

        }
        //Не знаю, что и когда вызывается
        Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args)
        {
            // Same matching as CurrentDomain_AssemblyResolve, sharing the same cache and the same
            // once-only disk fallback. Only the log prefix differs.
            string name = args.Name;
            string key = name;
            int pos = name.IndexOf(", ");
            if (pos >= 0)
                key = name.Substring(0, pos).ToLower();

            Assembly[] arrAss = null;
            Assembly asm = m_ResolveAssemblyHash[key] as Assembly;
            if (asm == null)
            {
                arrAss = AppDomain.CurrentDomain.GetAssemblies();
                for (int ai = 0; ai < arrAss.Length; ai++)
                {
                    string full = arrAss[ai].FullName;
                    string justname = full;
                    pos = full.IndexOf(", ");
                    if (pos >= 0)
                        justname = full.Substring(0, pos).ToLower();
                    if (justname == key)
                    {
                        asm = arrAss[ai];
                        m_ResolveAssemblyHash[key] = asm;
                        LogPlugin.Write("<> Resolve res: " + name + " with " + full);
                        break;
                    }
                }
            }

            if (asm == null && (!m_TriedAssemblies.Contains(name)))
            {
                m_TriedAssemblies[name] = true;
                asm = LoadRequestedAssembly(name);
            }

            return asm;
        }
        //Рекурсивная загрузка всех сборок, требуемых заданной сборкой
        protected void SubLoadAssembly(Assembly asm, bool onlyoktell)
        {
            // Walks the references of asm depth-first and loads each one that is not yet recorded,
            // then recurses into what it loaded.
            AssemblyName[] sub = asm.GetReferencedAssemblies();
            for (int ai = 0; ai < sub.Length; ai++)
            {
                string full = sub[ai].FullName;
                string name = sub[ai].Name + ".dll";

                if (m_LoadedAssemblies.Contains(full))
                    continue;

                // When onlyoktell is true, only references whose file name starts with "lanvaria"
                // are followed; system and third-party references are left to normal binding.
                if (onlyoktell && (!name.ToLower().StartsWith("lanvaria")))
                    continue;

                if (name.ToLower().EndsWith("cablib.dll"))
                {
                    // игнорируем загрузку этой сборки, ибо иначе невозможно выгрузить
                    // AppDomain после завершения работы
                    continue;
                }

                string appasm = Path.GetDirectoryName(PluginAssembly.Location);
                string curasm = AppDomain.CurrentDomain.BaseDirectory;
                string mainasm = StartupPath;

                string appasmpath = Path.Combine(appasm, name);
                string curasmpath = Path.Combine(curasm, name);
                string mainasmpath = Path.Combine(mainasm, name);

                // The order of the checks sets the precedence: the base directory wins, then
                // StartupPath, then the plugin's directory. StartupPath overrides the plugin
                // directory because its else-branch runs whenever the base-directory file is
                // missing.
                string pathtoload = "";
                if (File.Exists(appasmpath))
                    pathtoload = appasmpath;
                
                if (File.Exists(curasmpath))
                    pathtoload = curasmpath;
                else 
                if (File.Exists(mainasmpath))
                    pathtoload = mainasmpath;
                
                

                if (pathtoload == "")
                {
                    //надо смотреть в GAC!
                    try
                    {
                        // With no file found, Assembly.Load with the full AssemblyName lets the
                        // runtime find it, for example in the GAC. A load failure falls through to
                        // the "not found" log entry.
                        Assembly asmFromGac = Assembly.Load(sub[ai]);
                        if (asmFromGac != null)
                        {
                            // Both the loaded name and the requested name are recorded before the
                            // recursion, so the same reference reached again through another
                            // assembly is skipped.
                            m_LoadedAssemblies[asmFromGac.FullName] = asm;

                            m_LoadedAssemblies[full] = asm;

                            LogPlugin.Write("-> System assembly loaded: " + asmFromGac.FullName.ToString() + "  (asked " + full + ")");

                            SubLoadAssembly(asmFromGac, onlyoktell);

                            continue;
                        }
                    }
                    catch
                    {
                    }

                    string mes = "Assembly was not found (" + name + ")";
                    LogPlugin.Write(mes);
                    continue;
                }

                Assembly newasm = null;
                try
                {
                    // The directory is added to the private path first, so the loaded file's own
                    // neighbours can be probed later.
                    internal_AppendPrivatePath(pathtoload);
                    // Unlike LoadRequestedAssembly, which uses Assembly.LoadFrom, this path loads
                    // with Assembly.LoadFile.
                    newasm = Assembly.LoadFile(pathtoload);

                    if (newasm != null)
                    {
                        LogPlugin.Write("-> Client assembly loaded: " + newasm.FullName.ToString() + "  (asked " + full + ")");

                        m_LoadedAssemblies[newasm.FullName] = asm;

                        m_LoadedAssemblies[full] = asm;

                        SubLoadAssembly(newasm, onlyoktell);
                    }

                }
                catch (Exception exp)
                {
                    string mes = "Exception occured while loading subassembly (" + name + "). " + exp.Message;
                    LogPlugin.Write(mes);
                    continue;
                }
            }
        }

        /// <summary>
        /// Called only from the resolve handlers. It turns the requested name into a file name and
        /// searches the same three directories with the same precedence as SubLoadAssembly, then
        /// RelativeSearchPath, then Assembly.Load. It returns null when everything fails.
        /// </summary>
        protected Assembly LoadRequestedAssembly(string fullname)
        {
            string name = fullname;
            int pos = fullname.IndexOf(", ");
            if (pos >= 0)
                name = fullname.Substring(0, pos).ToLower() + ".dll";

            string appasm = Path.GetDirectoryName(PluginAssembly.Location);
            string curasm = AppDomain.CurrentDomain.BaseDirectory;
            string mainasm = StartupPath;

            string appasmpath = Path.Combine(appasm, name);
            string curasmpath = Path.Combine(curasm, name);
            string mainasmpath = Path.Combine(mainasm, name);

            string pathtoload = "";
            if (File.Exists(appasmpath))
                pathtoload = appasmpath;

            if (File.Exists(curasmpath))
                pathtoload = curasmpath;
            else
                if (File.Exists(mainasmpath))
                    pathtoload = mainasmpath;


            if( pathtoload == "" )
            {
                string pathlist = AppDomain.CurrentDomain.RelativeSearchPath;
                // Walks the semicolon-separated entries in order, and the first directory
                // containing the file wins. Example: "bin;plugins" tries "bin" and then "plugins".
                while (pathlist != "")
                {
                    string apath = "";

                    pos = pathlist.IndexOf(";");
                    if (pos < 0)
                    {
                        apath = pathlist;
                        pathlist = "";
                    }
                    else
                    {
                        apath = pathlist.Substring(0, pos).Trim();
                        pathlist = pathlist.Remove(0, pos + 1).Trim();
                    }


                    string candidatePath = Path.Combine(apath, name);
                    if (File.Exists(candidatePath))
                    {
                        pathtoload = candidatePath;
                        break;
                    }
                }
            }

            if (pathtoload == "")
            {
                try
                {
                    // Loads by the full requested name, so the runtime applies its usual binding
                    // rules, including the GAC, for anything not found on disk.
                    Assembly asmFromGac = Assembly.Load(fullname);
                    if (asmFromGac != null)
                    {
                        LogPlugin.Write("-> System assembly checked/loaded: " + asmFromGac.FullName.ToString() + "  (asked " + fullname + ")");
                        return asmFromGac;
                    }
                }
                catch
                {
                }


                string mes = "Assembly was not found: " + name + "(" + fullname + ")";
                LogPlugin.Write(mes);

                return null;
            }

            try
            {
                internal_AppendPrivatePath(pathtoload);
                Assembly newasm = Assembly.LoadFrom(pathtoload);

                if (newasm != null)
                {
                    LogPlugin.Write("-> Client assembly loaded: " + newasm.FullName.ToString() + "  (asked " + fullname + ")");
                    return newasm;
                }
            }
            catch (Exception exp)
            {
                string mes = "Exception occured while loading subassembly (" + name + "). " + exp.Message;
                LogPlugin.Write(mes);

                return null;
            }


            return null;
        }

        /// <summary>
        /// Dynamic assemblies have no file location, so an empty location is logged for them.
        /// </summary>
        void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            if (m_LogAssemblies)
                LogPlugin.Write(" * loaded: " + args.LoadedAssembly.FullName + "  (" + (args.LoadedAssembly.IsDynamic ? "" : args.LoadedAssembly.Location) + ")");
        }

        /// <summary>
        /// Lets the host identify which loader instance and which domain a proxy points to.
        /// </summary>
        public string GetDescription()
        {
            return "RemotePluginLoader. Created on domain '" + AppDomain.CurrentDomain.FriendlyName + "' with id '" + m_Id.ToString() + "'";
        }


        /// <summary>
        /// Загружает сборку из заданного пути
        /// </summary>
        /// <param name="assemblypath"></param>
        /// <returns></returns>
        public bool LoadAssembly(string assemblypath)
        {
            // Returns true only when the file loaded. Any exception is logged locally and sent to
            // the host, and false is returned. A successful load re-enables host logging.
            try
            {
                internal_AppendPrivatePath(assemblypath);
                PluginAssembly = Assembly.LoadFile(assemblypath);

                // Recording the plugin under its own full name stops SubLoadAssembly from loading
                // it again if a dependency refers back to it.
                m_LoadedAssemblies[PluginAssembly.FullName] = PluginAssembly;

                m_SkipLogToLanvaria = false;

                if (PluginAssembly != null)
                    return true;

                return false;
            }
            catch (Exception exp)
            {
                LogPlugin.Write(exp.ToString());
                LogToLanvaria(exp.ToString());
                return false;
            }
        }

        /// <summary>
        /// Adds the assembly's directory with AppendPrivatePath, then also writes it into
        /// SetupInformation.PrivateBinPath unless an entry with the same case-insensitive text is
        /// already there. Example: bins "a;B" with directory "b" is left unchanged, while directory
        /// "c" gives "a;B;c".
        /// </summary>
        void internal_AppendPrivatePath(string assemblypath)
        {
            string asmpath = Path.GetDirectoryName(assemblypath);
            string lowerdir = asmpath.ToLower();
            AppDomain.CurrentDomain.AppendPrivatePath(asmpath);
            string bins = AppDomain.CurrentDomain.SetupInformation.PrivateBinPath;
            if (bins == null)
                bins = "";

            string[] arr = bins.Split(new char[] { ';' });
            bool bfound = false;
            for (int ai = 0; ai < arr.Length; ai++)
            {
                string si = arr[ai].Trim().ToLower();
                if (si == "")
                    continue;
                if (si.Equals(lowerdir))
                {
                    bfound = true;
                    break;
                }
            }

            if (!bfound)
            {
                if (bins == "")
                    AppDomain.CurrentDomain.SetupInformation.PrivateBinPath = asmpath;
                else
                    AppDomain.CurrentDomain.SetupInformation.PrivateBinPath = bins + ";" + asmpath;
            }
        }

        public object InvokeMethod(string methodname, object[] parameters)
        {
            // Returns null until LoadAssembly has succeeded, and also until CheckAssembly or
            // CheckAssemblyState has stored a plugin object.
            if (PluginAssembly == null)
                return null;

            try
            {
                if (m_PluginObject == null)
                {
                    LogPlugin.Write("PluginObject is null");
                    LogToLanvaria("PluginObject is null");
                    return null;
                }

                Type tp = m_PluginObject.GetType();
                // The method is found by name alone. A name missing from the plugin type returns
                // boxed false rather than null, and an overloaded name throws
                // AmbiguousMatchException, which is caught below and turns into null.
                MethodInfo method = tp.GetMethod(methodname);
                if (method == null)
                    return false;

                return method.Invoke(m_PluginObject, parameters);
            }
            catch (System.Threading.ThreadAbortException exp)
            {
                throw exp;
            }
            catch (Exception exp)
            {
                LogPlugin.Write(exp.ToString());
                LogToLanvaria(exp.ToString());
                return null;
            }
        }

        void DomainThreadFunc()
        {


        }

        /// <summary>
        /// Has no body, so a call that returns shows the host that the proxy still reaches this
        /// object.
        /// </summary>
        public void Ping()
        {
        }


        /// <summary>
        /// Проверка сигнатуры метода на стороне сервера. Сигнатура должна обязательно совпадать.
        /// </summary>
        /// <param name="iface">Тип метода на стороне сервера</param>
        /// <param name="obj">Тип метода на стороне клиента</param>
        bool CheckMethods(Type iface, Type obj, object OBJ)
        {
            //Надо проверить все методы отдельно
            MethodInfo[] methodarr = iface.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            // Every public instance method of the interface must exist by name on the plugin type,
            // with the same return type, parameter count, parameter names, retval, out and in
            // flags, and parameter types. A parameter whose type derives directly from
            // MulticastDelegate on both sides is accepted whatever its delegate type. The first
            // mismatch returns false.
            for (int i = 0; i < methodarr.Length; i++)
            {
                MethodInfo method = methodarr[i];
                // Lookup is by name only, so an overloaded method on the plugin type throws
                // AmbiguousMatchException, which CheckAssembly catches and logs.
                MethodInfo serinfo = obj.GetMethod(method.Name);
                if (serinfo == null)
                    return false;

                //возвращаемый тип сверяется как полное имя объекта
                if (method.ReturnType != serinfo.ReturnType)
                    return false;

                ParameterInfo[] parms = method.GetParameters();
                ParameterInfo[] serparms = serinfo.GetParameters();

                if (parms.Length != serparms.Length) 
                    return false;
                    
                //Если количество параметров таки совпало, то надо их перебрать тоже
                for (int j = 0; j < parms.Length; j++)
                {
                    ParameterInfo p = parms[j];
                    ParameterInfo serp = serparms[j];

                    //Имя параметра
                    if (p.Name != serp.Name)
                        return false;

                    //retval
                    if (p.IsRetval != serp.IsRetval)
                        return false;

                    //out
                    if (p.IsOut != serp.IsOut)
                        return false;

                    //in
                    if (p.IsIn != serp.IsIn)
                        return false;

                    //delegate type - сравнение Name and [basetype]
                    if (p.ParameterType.BaseType == typeof(MulticastDelegate)
                        && serp.ParameterType.BaseType == typeof(MulticastDelegate))
                    {
                    }
                    else //остальные через == 
                    {
                        if (p.ParameterType != serp.ParameterType)
                            return false;
                    }
                }
            }

            //------------------------------------

            EventInfo[] eventarr = iface.GetEvents();
            // Every interface event must exist by name on the plugin type. Only the name is
            // compared here.
            for (int i = 0; i < eventarr.Length; i++)
            {
                EventInfo ei = eventarr[i];
                EventInfo serei = obj.GetEvent(ei.Name);
                if (serei == null)
                    return false;
                //события подписываются независимо от типа делегата на объект - 
                //обработчиком может служить любой метод с подходящей сигнатурой
            }


            // For each event, a public method named "mapper_" plus the event name is looked up on
            // this class. Events without such a method are left unsubscribed. Example: the event
            // OnQuery binds to mapper_OnQuery.
            for (int i = 0; i < eventarr.Length; i++)
            {
                EventInfo ei = eventarr[i];
                EventInfo serei = obj.GetEvent(ei.Name);
                Type TM = this.GetType();
                string handlername = "mapper_" + serei.Name;
                MethodInfo methevt = TM.GetMethod(handlername);
                //Если обработчик НЕ есть, то просто пропускаем подписку
                if (methevt == null)
                    continue;

                Type de = serei.EventHandlerType;
                // CreateDelegate throws if mapper_ method does not fit the plugin's delegate type,
                // and that exception aborts this candidate in CheckAssembly.
                Delegate dev = Delegate.CreateDelegate(de, this, handlername);
                // Subscribes on the plugin instance itself, so the plugin's events call back into
                // this loader from then on.
                serei.AddEventHandler(OBJ, dev);
                continue;
            }

            return true;
        }

        bool CheckMethods(object obj, object vers, object id)
        {
            Type t = obj.GetType();

            // The version returned by the plugin must parse as a number in any number style with
            // the current culture; otherwise the type is rejected before any signature check.
            double dver = 0.0;
            if (!double.TryParse(vers.ToString(), NumberStyles.Any, null, out dver))
                return false;

            Type iname = typeof(IPlugin_081022);
            return CheckMethods(iname, t, obj);
        }

        public bool CheckAssembly()
        {
            if (PluginAssembly == null)
                return false;


            string asmpath = PluginAssembly.Location;

            // Tries exported types in order, and the first one that creates, reports a version and
            // passes the checks becomes the plugin object, with its events wired.
            Type[] arr = PluginAssembly.GetExportedTypes();
            for (int i = 0; i < arr.Length; i++)
            {
                Type type = arr[i];

                MethodInfo versmeth = type.GetMethod("GetInterfaceVersion");
                MethodInfo getid = type.GetMethod("GetId");

                // A type is tried when it has either GetInterfaceVersion or GetId.
                // CheckAssemblyState requires both.
                if (versmeth == null && getid == null)
                    continue;

                try
                {
                    LogPlugin.Write("meth-> CreateInstance (" + type.FullName + ")");
                    // The instance is created by the type's name from the assembly path with its
                    // public parameterless constructor. The two methods are then looked up again
                    // on the actual instance type.
                    object iobj = AppDomain.CurrentDomain.CreateInstanceFromAndUnwrap(asmpath, type.FullName);
                    LogPlugin.Write("<-meth CreateInstance");
                    if (iobj == null)
                        continue;

                    versmeth = iobj.GetType().GetMethod("GetInterfaceVersion");
                    getid = iobj.GetType().GetMethod("GetId");
                    // The host's current version is passed to GetInterfaceVersion, and the
                    // plugin's answer is what CheckMethods parses.
                    object vers = versmeth.Invoke(iobj, new object[] { PluginWrapper.CurrentVersion });
                    object id = getid.Invoke(iobj, null);


                    if (CheckMethods(iobj, vers, id))
                    {
                        m_PluginObject = iobj;
                        return true;
                    }
                }
                catch (Exception exp)
                {
                    // A failure on one type is logged locally and sent to the host, and the loop
                    // moves on to the next exported type.
                    string mes = "Error on create and check of object '" + type.FullName + "'. assembly='" + asmpath + "'.\n" + exp.ToString();
                    LogPlugin.Write(mes);
                    LogToLanvaria(mes);
                }


            }

            return false;
        }


        /// <summary>
        /// Проверка сигнатуры метода на стороне сервера. Сигнатура должна обязательно совпадать.
        /// </summary>
        /// <param name="iface">Тип метода на стороне сервера</param>
        /// <param name="obj">Тип метода на стороне клиента</param>
        /// <param name="map">Ошибки</param>
        bool CheckMethods(Type iface, Type obj, ref string map)
        {
            // Unlike the boolean check above, this one does not stop at the first mismatch. It
            // appends one line per problem to map, and a failed parameter check moves to the next
            // parameter. It reads public instance and static methods and subscribes to no events.
            bool ret = true;

            MethodInfo[] arr = iface.GetMethods();
            for (int i = 0; i < arr.Length; i++)
            {
                MethodInfo method = arr[i];
                MethodInfo serinfo = obj.GetMethod(method.Name);
                if (serinfo == null)
                {
                    map += "Method '" + method.Name + "' not found.\n";
                    ret = false;
                    continue;
                }

                //возвращаемый тип сверяется как полное имя объекта
                if (method.ReturnType != serinfo.ReturnType)
                {
                    // Example of a line in map: "Method 'X' incorrect return type ('System.Int32'
                    // instead of 'System.String')." The plugin's value comes first and the
                    // interface's value second.
                    map += "Method '" + method.Name + "' incorrect return type ('" + serinfo.ReturnType.ToString() + "' instead of '" + method.ReturnType.ToString() + "').\n";
                    ret = false;
                    continue;
                }

                ParameterInfo[] parms = method.GetParameters();
                ParameterInfo[] serparms = serinfo.GetParameters();

                if (parms.Length != serparms.Length)
                {
                    map += "Method '" + method.Name + "' parameter count mismatch (" + serparms.Length.ToString() + " instead of " + parms.Length.ToString() + ").\n";
                    ret = false;
                    continue;
                }

                //Если количество параметров таки совпало, то надо их перебрать тоже
                for (int j = 0; j < parms.Length; j++)
                {
                    ParameterInfo p = parms[j];
                    ParameterInfo serp = serparms[j];

                    //Имя параметра
                    if (p.Name != serp.Name)
                    {
                        map += "Method '" + method.Name + "' parameter[" + j.ToString() + "] name mismatch ('" + serp.Name + "' instead of '" + p.Name + "').\n";
                        ret = false;
                        continue;
                    }

                    //retval, out или in
                    if (p.IsRetval != serp.IsRetval || p.IsOut != serp.IsOut || p.IsIn != serp.IsIn)
                    {
                        map += "Method '" + method.Name + "' parameter[" + j.ToString() + "] properties (retval, out, in) mismatch (parameter name is '" + p.Name + "', type '" + serp.ParameterType.ToString() + "' instead of '" + p.ParameterType.ToString() + "').\n";
                        ret = false;
                        continue;
                    }

                    //delegate type - сравнение Name and [basetype]
                    if (p.ParameterType.BaseType == typeof(MulticastDelegate)
                        && serp.ParameterType.BaseType == typeof(MulticastDelegate))
                    {
                    }
                    else //остальные через == 
                    {
                        if (p.ParameterType != serp.ParameterType)
                        {
                            map += "Method '" + method.Name + "' parameter[" + j.ToString() + "] type mismatch (parameter name is '" + p.Name + "', type '" + serp.ParameterType.ToString() + "' instead of '" + p.ParameterType.ToString() + "').\n";
                            ret = false;
                            continue;
                        }
                    }
                }


            }
            // A blank line separates the report for each checked type when several are tried.
            map += "\n";
            return ret;
        }

        bool CheckMethods(object obj, object vers, object id, ref string map)
        {
            Type t = obj.GetType();

            double dver = 0.0;
            if (!double.TryParse(vers.ToString(), NumberStyles.Any, null, out dver))
                return false;

            // Each candidate's report starts with its type name and the version it reported, and
            // only after the version parsed.
            map += "Type '" + t.ToString() + "', i-face version " + vers.ToString() + "\n";
            Type iname = typeof(IPlugin_081022);
            return CheckMethods(iname, t, ref map);
        }

        /// <summary>
        /// Diagnostic variant of CheckAssembly that returns a code: 5 when no assembly is loaded, 3
        /// when it exports no types, 4 when no type passes, and 0 on success with the plugin object
        /// stored. Exceptions are not caught here and reach the caller, and no plugin events are
        /// subscribed on this path.
        /// </summary>
        public int CheckAssemblyState(ref string map)
        {
            if (PluginAssembly == null)
                return 5;
            string asmpath = PluginAssembly.Location;

            Type[] arr = PluginAssembly.GetExportedTypes();
            if (arr.Length == 0)
                return 3;

            for (int i = 0; i < arr.Length; i++)
            {
                Type type = arr[i];

                MethodInfo versmeth = type.GetMethod("GetInterfaceVersion");
                MethodInfo getid = type.GetMethod("GetId");

                if (versmeth == null || getid == null)
                    continue;
                
                object iobj = AppDomain.CurrentDomain.CreateInstanceFromAndUnwrap(asmpath, type.FullName);
                
                if (iobj == null)
                    continue;

                object vers = versmeth.Invoke(iobj, new object[] { PluginWrapper.CurrentVersion });
                object id = getid.Invoke(iobj, null);

                if (CheckMethods(iobj, vers, id, ref map))
                {
                    m_PluginObject = iobj;
                    return 0;
                }
            }
            return 4;
        }

        #region ичение / прослушивание

        /// <summary>
        /// Backing delegate for OnQuery. It is read both for the plugin's queries and for sending
        /// log messages to the host.
        /// </summary>
        PluginQueryInvoker _OnQuery = null;
        public event PluginQueryInvoker OnQuery
        {
            add
            {
                // Lock-free update: a new combined delegate is built from the value read and
                // stored only if the field still holds that value. Otherwise the loop retries with
                // the value another thread wrote.
                PluginQueryInvoker par = _OnQuery;
                PluginQueryInvoker cmp;
                PluginQueryInvoker newval;
                do
                {
                    cmp = par;

                    newval = (PluginQueryInvoker)Delegate.Combine(cmp, value);

                    par = System.Threading.Interlocked.CompareExchange(ref _OnQuery, newval, cmp);

                } while (par != cmp);
            }
            remove
            {
                // Same compare-and-swap loop as add, using Delegate.Remove, so concurrent
                // subscribe and unsubscribe calls never lose an update.
                PluginQueryInvoker par = _OnQuery;
                PluginQueryInvoker cmp;
                PluginQueryInvoker newval;
                do
                {
                    cmp = par;

                    newval = (PluginQueryInvoker)Delegate.Remove(cmp, value);

                    par = System.Threading.Interlocked.CompareExchange(ref _OnQuery, newval, cmp);

                } while (par != cmp);
            }
        }

        /// <summary>
        /// Bound to the plugin's OnQuery event by the "mapper_" naming rule in CheckMethods. It
        /// forwards the plugin's XML query to the host's subscribers and returns their answer, or
        /// null when none is subscribed.
        /// </summary>
        public string mapper_OnQuery(string xml)
        {
            try
            {
                LogPlugin.Write("<----------- ev OnQuery");
                if( _OnQuery != null )
                    return _OnQuery(xml);
                else
                    return null;

            }
            finally
            {
                LogPlugin.Write("-----------> ev OnQuery");
            }
        }

        #endregion



        /// <summary>
        /// Устанаваливает некоторые параметры для окна с контролом
        /// </summary>
        /// <param name="f"></param>
        void InitFormProperties(Form f)
        {
            // The form is borderless and placed at -10000, -10000, so it stays off screen until
            // SetInnerFormBounds moves it into place.
            f.ControlBox = false;
            f.FormBorderStyle = FormBorderStyle.None;
            f.Text = "";
            f.BackColor = Color.White;
            f.StartPosition = FormStartPosition.Manual;
            f.Height = 300;
            f.Width = 300;
            f.Top = -10000;
            f.Left = -10000;
            f.TopMost = true;
        }

        /// <summary>
        /// формирует окно с контролом, по умолчанию не отображается
        /// </summary>
        /// <param name="xmlparam"></param>
        public IntPtr ShowFormWithControl(string xmlparam)
        {
            // A holder form is always prepared first. If the plugin returns a Form, that form
            // replaces the holder; if it returns a Control, the control is docked into the holder;
            // for any other result the holder is registered but not shown.
            Form f = null;
                f = new PluginHolderForm();
                InitFormProperties(f);

            f.TopMost = true;


            // Goes through InvokeMethod, so a missing plugin object or a failed call leaves retobj
            // null or false, and the unshown holder form is returned.
            object retobj = InvokeMethod("CreateControl", new object[] { xmlparam });
            if (retobj is Form)
            {
                f = retobj as Form;
                InitFormProperties(f);
                f.Show();
                f.Activate();
            }
            else if (retobj is Control)
            {
                (f as PluginHolderForm).HideProblemLabel();

                m_ExtControl = retobj as Control;
                m_ExtControl.Dock = DockStyle.Fill;
                m_ExtControl.Parent = f;
                m_ExtControl.Show();
                f.Show();
                f.Activate();
                m_ExtControl.Focus();
                m_ExtControl.Select();
            }

            lock (m_Forms.SyncRoot)
            {
                m_Forms[f.Handle] = f;
            }

            // Reading Handle creates the native window if it does not exist yet, so a handle is
            // returned even for a form that was never shown.
            return f.Handle;
        }

        /// <summary>
        /// Закрывает форму с контролом и удаляет его
        /// </summary>
        /// <param name="handle"></param>
        public void CloseFormWithControl(IntPtr handle)
        {
            string text = "Closing ctrlform " + handle.ToString();
            LogPlugin.Write(text);
            LogToLanvaria(text);

            // An unknown handle returns after the closing message has been logged, without
            // touching any form.
            Form f = m_Forms[handle] as Form;
            if (f == null)
                return;

            if (m_ExtControl != null)
            {
                m_ExtControl = null;
            }

            // The form is closed before its entry is removed from m_Forms.
            f.Close();

            lock (m_Forms.SyncRoot)
            {
                m_Forms.Remove(handle);
            }

            f = null;
        }

        /// <summary>
        /// Coordinates are screen pixels. The call moves a form away from its off-screen start, and
        /// an unregistered handle is ignored.
        /// </summary>
        public void SetInnerFormBounds(IntPtr handle, int l, int t, int w, int h)
        {
            Form f = m_Forms[handle] as Form;

            if (f == null)
                return;

            f.Bounds = new Rectangle(l, t, w, h);
        }

        public bool CheckWindowHandleRegistered(IntPtr handle)
        {
            return m_Forms.Contains(handle);
        }

        /// <summary>
        /// The entries are copied under the lock first, because CloseFormWithControl removes
        /// entries from m_Forms while the loop runs.
        /// </summary>
        public void CloseAllForms()
        {
            DictionaryEntry[] arr = null;
            lock (m_Forms.SyncRoot)
            {
                arr = new DictionaryEntry[m_Forms.Count];
                m_Forms.CopyTo(arr, 0);
            }

            for (int i = 0; i < arr.Length; i++)
            {
                IntPtr handle = (IntPtr)arr[i].Key;
                CloseFormWithControl(handle);
            }
        }

        /// <summary>
        /// Returns the plugin's control as it stands, or null when the plugin returns anything that
        /// is not a Control. Unlike ShowFormWithControl, nothing is registered in m_Forms.
        /// </summary>
        public Control CreateControl(string xmlparam)
        {
            object retobj = InvokeMethod("CreateControl", new object[] { xmlparam });
            return retobj as Control;
        }





    }
}
