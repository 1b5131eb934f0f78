/*
 * Hosts one plugin assembly behind a single proxy object picked by load mode: a RemotePluginLoader
 * in the current domain, a RemotePluginLoader created inside a new shadow-copying AppDomain, or a
 * TcpPluginLoader that talks over a local TCP port to a separately started starter process. The
 * constructor builds that proxy, logs its description and starts a ten-second ping timer, and
 * LoadAssembly then loads the plugin through it. Nearly every public call is forwarded by name
 * through reflection, either straight to a loader method by InvokeRemoteMethod or wrapped in the
 * loader's InvokeMethod by InvokeLibMethod. Queries raised by the plugin reach host handlers
 * through mapper_OnQuery once HandleRemoteEvents has subscribed it, and Unload runs its teardown
 * at most once per instance.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using System.Runtime.Remoting;
using System.Security.Policy;
using lanvaria.Objects;
using lanvaria.Objects.Static;
using lanvaria.Classes;
using lanvaria.Service;

namespace lanvaria.Plugins
{
	/// <summary>
	/// Derives from MarshalByRefObject so that, when an instance is handed across an AppDomain
	/// boundary, the receiver gets a proxy to this object rather than a serialized copy.
	/// </summary>
	public class PluginLoader : MarshalByRefObject
	{
		public string AssemblyName { get { return m_AssemblyName; } }
		public string	AssemblyPath { get { return m_AssemblyPath; } }
		/// <summary>
		/// The getter is true only for ApplicationDomain mode. Setting false stores AnotherDomain,
		/// never AnotherProcess, and setting either value only changes the stored mode; no domain
		/// or process is created or removed.
		/// </summary>
		public bool IsApplicationDomain { get { return m_LoadType == (int)EPluginLoadMode.ApplicationDomain; } set { m_LoadType = value ? (int)EPluginLoadMode.ApplicationDomain : (int)EPluginLoadMode.AnotherDomain; } }
		public int LoadType { get { return m_LoadType; } }
		public bool IsShadowCopy { get { return m_IsShadowCopy; } }
		/// <summary>
		/// Environment.TickCount taken at construction and cast to uint, so the value wraps around
		/// every 2^32 milliseconds, about 49.7 days.
		/// </summary>
		public uint CreateTick { get { return m_CreateTick; } }
		/// <summary>
		/// 1 logs call names and 2 also logs arguments, XML and return values; any other value
		/// skips every logging switch in this class.
		/// </summary>
		public int LogMode { get { return m_LogMode; } set { m_LogMode = value; } }

		private string m_AssemblyName = "";
		private string	m_AssemblyPath = "";
		private int m_LoadType = (int)EPluginLoadMode.AnotherDomain;
		private bool m_IsShadowCopy;
		private uint m_CreateTick;
		private int m_LogMode;
		/// <summary>
		/// Volatile so the unlocked first check in Unload sees a value written by another thread;
		/// the check is repeated inside the lock before teardown.
		/// </summary>
		private volatile bool m_AlreadyUnloaded = false;
		/// <summary>
		/// Shared cache for all three resolve handlers, keyed by the lower-cased text before the
		/// first ", ", so a key stored by one handler is returned by the others.
		/// </summary>
		private Hashtable m_ResolveAssemblyHash = new Hashtable();

		AppDomain appDomain;
		object remoteLoader;
		Process remoteProcess;

		#region AssemblyResolve

		private ResolveEventHandler m_LocalTypeResolve;
		private ResolveEventHandler m_LocalAssemblyResolve;
		private ResolveEventHandler m_LocalResourceResolve;

		private Assembly Domain_TypeResolve(object sender, ResolveEventArgs args)
		{
			string fullname = args.Name;
			string name = fullname;
			int num = fullname.IndexOf(", ");
			if (num >= 0)
				name = fullname.Substring(0, num).ToLower();

			// A Hashtable indexer yields null for a missing key, so a miss simply falls through to
			// the scan.
			Assembly asm = m_ResolveAssemblyHash[name] as Assembly;
			if (asm == null)
			{
				Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
				for (int i = 0; i < asms.Length; i++)
				{
					string fn = asms[i].FullName;
					if (fn.ToLower().IndexOf(name) >= 0)
					{
						asm = asms[i];
						m_ResolveAssemblyHash[name] = asm;

						LogPlugin.Write("    <> Resolve local typ: " + fullname + " with " + fn);
						break;
					}
				}
			}
			return asm;
		}

		private Assembly Domain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			string fullname = args.Name;
			string name = fullname;
			int num = fullname.IndexOf(", ");
			if (num >= 0)
				name = fullname.Substring(0, num).ToLower();

			Assembly[] asms = null;

			Assembly asm = m_ResolveAssemblyHash[name] as Assembly;
			if (asm == null)
			{
				asms = AppDomain.CurrentDomain.GetAssemblies();
				for (int i = 0; i < asms.Length; i++)
				{
					string fn = asms[i].FullName;
					string nm = fn;
					// num is reused here for each loaded assembly's own comma position, so the
					// requested key computed above must already be final.
					num = fn.IndexOf(", ");
					if (num >= 0)
						nm = fn.Substring(0, num).ToLower();

					if (nm == name)
					{
						asm = asms[i];
						m_ResolveAssemblyHash[name] = asm;

						LogPlugin.Write("    <> Resolve local asm: " + fullname + " with " + fn);
						break;
					}
				}
			}
			return asm;
		}

		/// <summary>
		/// Same exact simple-name matching as the assembly handler, only with a different log tag;
		/// its cache hits can come from keys stored by either other handler.
		/// </summary>
		private Assembly Domain_ResourceResolve(object sender, ResolveEventArgs args)
		{
			string fullname = args.Name;
			string name = fullname;
			int num = fullname.IndexOf(", ");
			if (num >= 0)
				name = fullname.Substring(0, num).ToLower();

			Assembly[] asms = null;

			Assembly asm = m_ResolveAssemblyHash[name] as Assembly;
			if (asm == null)
			{
				asms = AppDomain.CurrentDomain.GetAssemblies();
				for (int i = 0; i < asms.Length; i++)
				{
					string fn = asms[i].FullName;
					string nm = fn;
					num = fn.IndexOf(", ");
					if (num >= 0)
						nm = fn.Substring(0, num).ToLower();

					if (nm == name)
					{
						asm = asms[i];
						m_ResolveAssemblyHash[name] = asm;

						LogPlugin.Write("    <> Resolve local res: " + fullname + " with " + fn);
						break;
					}
				}
			}
			return asm;
		}

		#endregion

		#region Tcp plugin

		/// <summary>
		/// Per-instance lock held across port selection, child process start and the connection
		/// loop in the constructor.
		/// </summary>
		private object m_TcpPortLock = new object();
		/// <summary>
		/// Stays Guid.Empty until GetId receives a Guid from the plugin; tcp_SocketClosed passes
		/// whatever value is here at that moment.
		/// </summary>
		private Guid m_Id = Guid.Empty;

		#endregion

		#region Constructor

		/// <summary>
		/// loadtype is cast to EPluginLoadMode. If it matches none of the three cases, or
		/// AnotherProcess finds no starter executable, remoteLoader stays null and the GetType call
		/// after the switch throws NullReferenceException, so no ping timer is started. asmpath
		/// only shapes the domain or process here; the plugin itself is loaded later by
		/// LoadAssembly.
		/// </summary>
		public PluginLoader(string functionDirectory, int loadtype, bool copyflag, string asmpath) : base()
		{
			m_LoadType = loadtype;
			m_IsShadowCopy = copyflag;
			m_CreateTick = (uint)Environment.TickCount;

			EPluginLoadMode lmode = (EPluginLoadMode)loadtype;
			switch (lmode)
			{
				#region ApplicationDomain
				// Without domain
				case EPluginLoadMode.ApplicationDomain:
				{
					// Created directly in the current domain; this mode passes true to
					// HandleExceptions where the separate-domain mode passes false.
					remoteLoader = new RemotePluginLoader();
					LogPlugin.Write("--------- Creating object in application domain ---------");
					LogPlugin.Write("Base domain directory is: " + System.AppDomain.CurrentDomain.BaseDirectory);
					LogPlugin.Write("Plugin asm: " + asmpath);
					LogPlugin.Write("Relative search path is: " + System.AppDomain.CurrentDomain.RelativeSearchPath);
					LogPlugin.Write("---------------------------------------------");

					(remoteLoader as IRemotePluginLoader).HandleExceptions(true);

					break;
				}
				#endregion

				#region AnotherDomain
				// Back compatibility
				case EPluginLoadMode.AnotherDomain:
				{
					// With asmpath "C:\Plugins\Reports.dll", mydir is "C:\Plugins"; shadow copying
					// covers functionDirectory and mydir, and probing lists four entries:
					// functionDirectory, mydir, the host base directory and its PlugIns subfolder.
					string mydir = Path.GetDirectoryName(asmpath);
					string shadowdirs = functionDirectory + ";" + mydir;
					string privateBinPath = functionDirectory + ";" + mydir + ";" + AppDomain.CurrentDomain.BaseDirectory + ";" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns");

					// The application base ends up as the plugin's own directory;
					// functionDirectory reaches the new domain only through the probing and
					// shadow-copy lists.
					string appbase = functionDirectory;
					appbase = mydir;

					// A fresh GUID gives each created domain its own application name; the
					// domain's friendly name below uses a second, independent GUID.
					string appname = "lanvaria " + Guid.NewGuid().ToString();

					// Change settings
					AppDomainSetup setup = new AppDomainSetup();
					setup.ApplicationBase = appbase;
					setup.PrivateBinPath = privateBinPath;
					setup.ApplicationName = appname;
					// AppDomainSetup takes this flag as the string "true"; with it set, assemblies
					// from the listed directories are loaded from shadow copies rather than from
					// the original files.
					setup.ShadowCopyFiles = "true";
					setup.ShadowCopyDirectories = shadowdirs;
					// The plugin's configuration file is expected beside it, e.g.
					// "C:\Plugins\Reports.dll.config".
					setup.ConfigurationFile = asmpath + ".config";

					appDomain = AppDomain.CreateDomain(String.Format("PluginDomain {0}", Guid.NewGuid()), null, setup);

					// RemotePluginLoader is created from this same loader assembly file inside the
					// new domain, so the type name string below must match that class's full name
					// exactly.
					Assembly loader = Assembly.GetExecutingAssembly();
					string asmloadpath = loader.Location;

					// Get object in the new domain
					LogPlugin.Write("--------- Creating object in domain ---------");
					LogPlugin.Write("Loader assembly path: " + asmloadpath);
					LogPlugin.Write("Plugin assembly path: " + asmpath);
					LogPlugin.Write("---------------------------------------------");
					// Right after creation the loader receives the plugin path, the exception flag
					// and the domain flag, in that order, before any other call reaches it.
					remoteLoader = appDomain.CreateInstanceFromAndUnwrap(asmloadpath, "lanvaria.Plugins.RemotePluginLoader");

					(remoteLoader as IRemotePluginLoader).SetAssemblyPath(asmpath);
					(remoteLoader as IRemotePluginLoader).HandleExceptions(false);
					(remoteLoader as IRemotePluginLoader).SetDomainFlag();

					break;
				}
				#endregion

				case EPluginLoadMode.AnotherProcess:
				{
					// The default starter sits in the startup directory. For asmpath
					// "C:\Plugins\Reports.dll" the setting "PlugTcp_reports" can override it: the
					// setting is tried as given, then combined with the plugin's directory, then
					// that result combined with the startup directory, and the first candidate
					// that exists wins.
					string starterExe = Path.Combine(LanvariaApp.StartupDirectory, "lanvaria.PluginStarter.exe");
					string basename = Path.GetFileNameWithoutExtension(asmpath);
					string pluginspecsetting = string.Format("PlugTcp_{0}", basename.ToLower());
					string pluginspecstarter = AppConfiguration.AppSettings[pluginspecsetting];
					if (pluginspecstarter != null)
					{
						if (File.Exists(pluginspecstarter))
						{
							starterExe = pluginspecstarter;
						}
						else
						{
							pluginspecstarter = Path.Combine(Path.GetDirectoryName(asmpath), pluginspecstarter);
							if (File.Exists(pluginspecstarter))
							{
								starterExe = pluginspecstarter;
							}
							else
							{
								pluginspecstarter = Path.Combine(LanvariaApp.StartupDirectory, pluginspecstarter);
								if (File.Exists(pluginspecstarter))
								{
									starterExe = pluginspecstarter;
								}
							}
						}
					}

					// If no starter file exists, no process is started, remoteLoader stays null
					// and the code after the switch throws.
					if (File.Exists(starterExe))
					{

						lock (m_TcpPortLock)
						{
							// Defaults give ports 3001 through 4000, since Next(1000) returns 0 to
							// 999. Both settings go through int.Parse, so a non-numeric value
							// throws FormatException and aborts construction.
							int tcpStartPort = 3001;
							int tcpPortCount = 1000;
							string tcpStartPortSetting = AppConfiguration.AppSettings["PlugTcpPortStart"];
							if (tcpStartPortSetting != null && tcpStartPortSetting != string.Empty)
								tcpStartPort = int.Parse(tcpStartPortSetting);

							string tcpPortCountSetting = AppConfiguration.AppSettings["PlugTcpPortCount"];
							if (tcpPortCountSetting != null && tcpPortCountSetting != string.Empty)
								tcpPortCount = int.Parse(tcpPortCountSetting);

							Random rnd = new Random();
							int tcpport = 0;
							int c = 0;
							// Draws random ports until TcpPluginLoader.CheckTcpPort accepts one or
							// 1000 draws have been made.
							do
							{
								tcpport = tcpStartPort + rnd.Next(tcpPortCount);
								c++;
							} while (!TcpPluginLoader.CheckTcpPort(tcpport) && c < 1000);

							// The check reads the draw counter rather than the last CheckTcpPort
							// result, so it throws whenever the loop used all 1000 draws.
							if (c >= 1000)
								throw new Exception("Could not obtain empty tcp port for listener");

							// Arguments are packed as key=value pairs and sent base64-encoded in
							// UTF-8, so paths containing spaces, quotes or semicolons pass through
							// the command line unchanged. baseproc carries this process's id.
							string sss = "port={0};asm={1};appfolder={2};appname={3};appsubdir={4};baseproc={5}";
							string args = string.Format(sss, tcpport, asmpath, Application.StartupPath, LanvariaApp.ApplicationName, LanvariaApp.ApplicationSubDir, Process.GetCurrentProcess().Id);
							byte[] barr = System.Text.Encoding.UTF8.GetBytes(args);
							string bas64 = Convert.ToBase64String(barr);
							string b64a = string.Format("b64={0}", bas64);
							ProcessStartInfo pi = new ProcessStartInfo(starterExe, b64a);
							// Kept so CloseProcess can kill the child if it is still running after
							// being told to exit.
							remoteProcess = Process.Start(pi);

							// Nothing in this method sets ev, so this wait and the 50 ms waits
							// below act as timed pauses; 100 is passed to Utils.IsNullInt as the
							// fallback for the setting.
							ManualResetEvent ev = ResourceCounter.CreateEvent(false);
							int toutBefore = Utils.IsNullInt(AppConfiguration.AppSettings["TcpWaitBeforeConnection"], 100);
							ev.WaitOne(toutBefore, false);

							// Assigned before connecting so that CloseProcess, which acts only
							// when remoteLoader is a TcpPluginLoader, can reach this loader and
							// the child process if every attempt fails.
							TcpPluginLoader tcp = new TcpPluginLoader();
							remoteLoader = tcp;
							c = 0;

							// ждем пока процесс стартанет и запустит сервер

							try
							{
								// Each failed Connect waits 50 ms and retries. After the 101st
								// failure the child process is closed and the error rethrown. A
								// false return from Connect is retried like a failure.
								while (true)
								{
									try
									{
										if (tcp.Connect(tcpport))
										{
											// Subscribed only after a successful connect, so a
											// closed socket from then on hands this instance to
											// PluginWrapper.UnloadRemoteProc.
											tcp.SocketClosed += new ThreadStart(tcp_SocketClosed);
											break;
										}
										throw new Exception("Could not connect to plugin process");
									}
									catch (Exception ex)
									{
										c++;

										ApiEvent.WaitForEventCtrl(ev, 50);

										if (c > 100)
										{
											CloseProcess();
											throw ex;
										}
									}
								}
							}
							finally
							{
								// Runs on success and on the rethrown failure alike, so the event
								// is released either way.
								ResourceCounter.DisposeEvent(ref ev);
							}
						}
					}
					break;
				}
			}

			// Applies to all three loader kinds: GetDescription is looked up by name and invoked,
			// and its result is logged only when it is a string. A loader without that method
			// makes Invoke on a null MethodInfo throw.
			Type remoteLoaderType = remoteLoader.GetType();
			MethodInfo remoteDescript = remoteLoaderType.GetMethod("GetDescription");
			object resdesc = remoteDescript.Invoke(remoteLoader, null);
			if (resdesc.GetType() == typeof(string))
			{
				LogPlugin.Write((string)resdesc);
			}

			// Reached only when every step above succeeded, so a failed construction never starts
			// pinging.
			StartPingTimer();
		}

		#endregion

		#region LoadAssembly

		/// <summary>
		/// Forwards the path to the loader's own LoadAssembly by reflection. Only a true result
		/// stores the path and its file name, so "C:\Plugins\Reports.dll" gives AssemblyName
		/// "Reports.dll". A non-bool result or any other exception is logged and turned into false,
		/// while ThreadAbortException is passed on rather than logged as a load failure.
		/// </summary>
		public bool LoadAssembly(string assemblyname)
		{
			try
			{
				switch (m_LogMode)
				{
					case 1:
					case 2:
						{
							string logLine = string.Format("[{0}]:  ---[] Loading Assembly {1}", this.GetHashCode(), assemblyname);
							LogPlugin.Write(logLine);
							break;
						}
				}

				string funcname = "LoadAssembly";
				object[] param = new object[1] { assemblyname };
								
				Type RemoteLoaderType = remoteLoader.GetType();
				MethodInfo LoadAssemblyInfo = RemoteLoaderType.GetMethod(funcname);
				object res = LoadAssemblyInfo.Invoke(remoteLoader, param);
				if (res is Boolean)
				{
					bool loaded = (bool)res;
					if (loaded)
					{
						m_AssemblyPath = assemblyname;
						m_AssemblyName = Path.GetFileName(assemblyname);
					}
					return loaded;
				}
			}
			catch (ThreadAbortException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				LogPlugin.Write(ex.ToString());
			}

			return false;
		}

		#endregion

		#region HandleRemoteEvents
		
		/// <summary>
		/// Subscribes mapper_OnQuery to the concrete loader's OnQuery event. Each call adds one
		/// more subscription, so calling it twice makes every plugin query run mapper_OnQuery
		/// twice. Returns false when remoteLoader is null or of another type.
		/// </summary>
		public bool HandleRemoteEvents()
		{
			if (remoteLoader == null)
			{
				LogPlugin.Write("remoteLoader is null");
				return false;
			}

			if (remoteLoader is RemotePluginLoader)
			{
				PluginQueryInvoker qi = mapper_OnQuery;
				(remoteLoader as RemotePluginLoader).OnQuery += qi;
				return true;
			}
			else if (remoteLoader is TcpPluginLoader)
			{
				(remoteLoader as TcpPluginLoader).OnQuery += mapper_OnQuery;

				return true;
			}

			return false;
		}
		
		#endregion

		#region OnQueryDetailed [append mapper_OnQuery to OnQuery]
		
		/// <summary>
		/// Host-side handlers for plugin queries; mapper_OnQuery calls them one at a time and stops
		/// at the first non-empty reply.
		/// </summary>
		public event PluginQueryInvokerDetailed OnQueryDetailed;

		/// <summary>
		/// Calls each handler from the invocation list separately so that one throwing handler is
		/// logged and skipped instead of stopping the rest. The first non-null, non-empty reply is
		/// returned and later handlers are not called. With handlers A returning "", B throwing and
		/// C returning "&lt;r/&gt;", A is passed over, B is logged and "&lt;r/&gt;" is returned.
		/// With no handlers, or no usable reply, the result is null.
		/// </summary>
		public string mapper_OnQuery(string xml)
		{
			int mtid = this.GetHashCode();

			switch (m_LogMode)
			{
				case 1: { string logmes = string.Format("[{0}]:  <--e--- OnQuery", this.GetHashCode()); LogPlugin.Write(logmes); break; }
				case 2: { string logmes = string.Format("[{0}]:  <--e--- OnQuery\n{1}", this.GetHashCode(), xml); LogPlugin.Write(logmes); break; }
			}

			try
			{
				if (OnQueryDetailed != null)
				{
					// The invocation list is a snapshot, so handlers added or removed while the
					// loop runs do not affect this call.
					Delegate[] dels = OnQueryDetailed.GetInvocationList();

					for (int i = 0; i < dels.Length; i++)
					{
						PluginQueryInvokerDetailed sh = dels[i] as PluginQueryInvokerDetailed;
						try
						{
							
							string res = sh(this, xml);
							switch (m_LogMode)
							{
								case 1: { string logmes = string.Format("[{0}]:  ---e--> OnQuery()", this.GetHashCode()); LogPlugin.Write(logmes); break; }
								case 2: { string rmes = res == null ? "null" : res; string logmes = string.Format("[{0}]:  ---e--> OnQuery() returns:\n{1}", this.GetHashCode(), rmes); LogPlugin.Write(logmes); break; }
							}

							if (res != null && res != string.Empty)
							{
								return res;
							}
						}
						catch (Exception exx)
						{
							switch (m_LogMode)
							{
								case 1:
								case 2:
								{ string logmes = string.Format("[{0}]:  ---e--> OnQuery<{1}/{2}>() exception:\n{3}", this.GetHashCode(), i, dels.Length, exx.ToString()); LogPlugin.Write(logmes); break; }
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				switch (m_LogMode)
				{
					case 1:
					case 2:
						{ string logmes = string.Format("[{0}]:  ---e--> OnQuery() general event exception:\n{1}", this.GetHashCode(), ex.ToString()); LogPlugin.Write(logmes); break; }
				}
			}
			return null;
		}

		#endregion
		
		#region CloseProcess

		/// <summary>
		/// Acts only in TCP mode: asks the child to exit, then kills the process if it has not
		/// exited by the time HasExited is checked. Any exception from either step is discarded. It
		/// is called from Unload in every mode and from the constructor's failed-connection path.
		/// </summary>
		public void CloseProcess()
		{
			if (remoteLoader is TcpPluginLoader)
			{
				try
				{
					(remoteLoader as TcpPluginLoader).Exit();
					if (remoteProcess != null && !remoteProcess.HasExited)
						remoteProcess.Kill();

				}
				catch { }
			}
		}
		
		#endregion

		#region Unload
		/// <summary>
		/// Returns true only for the call that performs the teardown; any later or concurrent call
		/// returns false. The message is logged before the lock, so a second caller that gets past
		/// the first check still logs "Unloading".
		/// </summary>
		public bool Unload()
		{
			if (m_AlreadyUnloaded)
				return false;

			// Empty unless LoadAssembly succeeded; it already holds a file name, so GetFileName
			// leaves it unchanged.
			string msg = "Unloading plugin '" + Path.GetFileName(m_AssemblyName) + "'...";
			LogServer.Log.Write(msg);
			LogPlugin.Write(msg);

			// Если 2 потока пытаются запустить Unload - то второй ждет тут пока первый почистит объекты
			// иначе если второй сразу же запустит CloseAllForms - то окно деактивации может быть показано без девайса
			// соответствующая фишка в коде lanvaria.Audio.Play 
			lock (this) // [lock_dev]
			{
				if (m_AlreadyUnloaded)
					return false;

				m_AlreadyUnloaded = true;

				// Sent first, while remoteLoader is still set, because after remoteLoader is
				// cleared every forwarded call returns null without reaching the plugin.
				DoQuerySimple(EDoQueryType.PluginUnload);

				// Low-level stop timer
				StopPingTimer();

				// Also forwarded while the loader still exists, before its domain or process is
				// removed.
				CloseAllForms();

				// Only AnotherDomain mode assigns appDomain; in TCP mode it is null, and
				// AppDomain.Unload(null) throws ArgumentNullException, which lands in the catch
				// and is logged.
				if (!IsApplicationDomain)
				{
					try
					{
						AppDomain.Unload(appDomain);
						appDomain = null;
					}
					catch (Exception exu)
					{
						LogPlugin.Write("Unload exception" + exu.ToString());
					}
				}

				// No-op unless the loader is a TcpPluginLoader.
				CloseProcess();

				// From here on, forwarded calls log "remoteLoader is null" and return null, and a
				// ping tick already in flight stops the timer.
				remoteLoader = null;

				// The timer is stopped and disposed here whatever the call counter says, and the
				// field is cleared so a later StartPingTimer would build a new one.
				PingTimer.Stop();
				PingTimer.Close();
				PingTimer.Dispose();
				PingTimer = null;

				msg = "Unloaded!";
				LogServer.Log.Write(msg);
				LogPlugin.Write(msg);

				return true;
			}
		}
		
		#endregion

		#region UnHandle Event
		
		/// <summary>
		/// Forwarded by its own method name, so the loader must expose a public parameterless
		/// method called "Unhandle".
		/// </summary>
		public void Unhandle()
		{
			object[] parameters = null;
			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			InvokeRemoteMethod(funcname, parameters);
		}
		
		#endregion
		
		#region LIB methods


		#region ShowFormWithControl
		/// <summary>
		/// The wrapper's name, taken through GetCurrentMethod, is the remote method name. Any
		/// failure or non-IntPtr result gives IntPtr.Zero.
		/// </summary>
		public IntPtr ShowFormWithControl(string xmlparam)
		{
			object[] parameters = new object[] { xmlparam };
			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeRemoteMethod(funcname, parameters);
			if (param is IntPtr)
			{
				return (IntPtr)param;
			}

			return IntPtr.Zero;
		}
		#endregion

		#region CloseFormWithControl
		/// <summary>
		/// Forwards the handle under the same method name; nothing is returned, so a failed call is
		/// visible only in the log.
		/// </summary>
		public void CloseFormWithControl(IntPtr handle)
		{
			object[] parameters = new object[] { handle };
			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			InvokeRemoteMethod(funcname, parameters);
		}
		#endregion

		#region [ChangedFormBounds]
		/// <summary>
		/// устанавливает координаты внутреннего окошка плагина
		/// </summary>
		public void SetInnerFormBounds(IntPtr handle, int l, int t, int w, int h)
		{
			// Passes the handle and four integers under the name "SetInnerFormBounds".
			object[] parameters = new object[] { handle, l, t, w, h };
			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			InvokeRemoteMethod(funcname, parameters);
		}
		/// <summary>
		/// устанавливает координаты внутреннего окошка плагина
		/// </summary>
		public void SetInnerFormBounds(IntPtr handle, Rectangle R)
		{
			// Unpacks the rectangle into the same five values as the overload above, so both reach
			// the same remote method; Rectangle(10, 20, 300, 200) is sent as handle, 10, 20, 300,
			// 200.
			object[] parameters = new object[] { handle, R.Left, R.Top, R.Width, R.Height };
			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			InvokeRemoteMethod(funcname, parameters);
		}
		#endregion

		#region CheckWindowHandleRegistered
		/// <summary>
		/// True only when the remote returns a boolean true; a failure or any other result counts
		/// as false.
		/// </summary>
		public bool CheckWindowHandleRegistered(IntPtr handle)
		{
			object[] parameters = new object[] { handle };
			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeRemoteMethod(funcname, parameters);

			return param is bool && (bool)param;
		}
		#endregion

		// Закрывает все формы, помеченные как Show() через ShowFormWithControl
		// Не имеет отношения к LockWindow!
		#region ShowForm
		public void CloseAllForms()
		{
			// Parameterless forward; the null argument array suits a remote method without
			// parameters.
			object[] parameters = null;
			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			InvokeRemoteMethod(funcname, parameters);
		}
		#endregion

		// Создает контрол на форме, которая обернута в плагин
		#region CreateControl
		public Control CreateControl(string xml)
		{
			// The result is cast with "as", so a failure or a non-Control result gives null.
			object[] parameters = new object[] { xml };
			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeRemoteMethod(funcname, parameters);
			return param as Control;
		}
		#endregion

		#region InvokeLibMethod
		/// <summary>
		/// Calls the loader's InvokeMethod with two arguments, the method name and the whole
		/// parameter array as one object, instead of looking up methodname itself. Entry and exit
		/// are logged, the exit entry from a finally block even when Invoke throws. Exceptions,
		/// wrapped by reflection in TargetInvocationException, are logged and turned into null, so
		/// null means either a null reply or a failure.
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

				MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
				string funcname = "InvokeMethod";

				Type RemoteLoaderType = remoteLoader.GetType();
				MethodInfo LoadAssemblyInfo = RemoteLoaderType.GetMethod(funcname);

				if (LoadAssemblyInfo == null)
					return null;

				object[] mps = new object[2] { methodname, parameters };

				switch (m_LogMode)
				{
					case 1: { string logmes = string.Format("[{0}]:  --> {1}()", this.GetHashCode(), methodname); LogPlugin.Write(logmes); break; }
					case 2:
					{
						StringBuilder plist = new StringBuilder();

						if (parameters != null)
						{
							// The first item is preceded by "\n,\n" and later ones by ",\n";
							// arguments ("a", null) are logged as "\n,\na,\nnull".
							for (int i = 0; i < parameters.Length; i++)
							{
								object o = parameters[i];
								string os = (o == null ? "null" : o.ToString());
								if (i > 0)
									plist.Append(",\n");
								else
									plist.Append("\n,\n");

								plist.Append(os);
							}
						}
						string logmes = string.Format("[{0}]:  --> {1}(){2}", this.GetHashCode(), methodname, plist.ToString());
						LogPlugin.Write(logmes);
						break;
					}
				}

				object rr = null;
				try
				{
					rr = LoadAssemblyInfo.Invoke(remoteLoader, mps);
				}
				finally
				{
					switch (m_LogMode)
					{
						case 1: { string logmes = string.Format("[{0}]:  <-- {1}()", this.GetHashCode(), methodname); LogPlugin.Write(logmes); break; }
						case 2: { string rmes = rr == null ? "null" : rr.ToString(); string logmes = string.Format("[{0}]:  <-- {1}() returns:\n{2}", this.GetHashCode(), methodname, rmes); LogPlugin.Write(logmes); break; }
					}
				}

				return rr;
			}
			catch (Exception ex)
			{
				LogPlugin.Write("Error calling LIB method '" + methodname + "'. " + ex.ToString());
			}

			return null;
		}
		#endregion

		#region InvokeRemoteMethod
		/// <summary>
		/// Looks up methodname as a public method of the loader type and spreads the array as its
		/// arguments. A missing method returns null without logging. If the type has several public
		/// methods with that name, GetMethod throws AmbiguousMatchException, which the catch logs
		/// and turns into null.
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

				Type RemoteLoaderType = remoteLoader.GetType();
				MethodInfo LoadAssemblyInfo = RemoteLoaderType.GetMethod(methodname);

				if (LoadAssemblyInfo == null)
					return null;

				switch (m_LogMode)
				{
					case 1: { string logmes = string.Format("[{0}]:  --> {1}()", this.GetHashCode(), methodname); LogPlugin.Write(logmes); break; }
					case 2:
					{
						StringBuilder plist = new StringBuilder();

						if (parameters != null)
						{
							for (int i = 0; i < parameters.Length; i++)
							{
								object o = parameters[i];
								string os = (o == null ? "null" : o.ToString());
								if (i > 0)
									plist.Append(",\n");
								else
									plist.Append("\n,\n");

								plist.Append(os);
							}
						}
						string logmes = string.Format("[{0}]:  --> {1}(){2}", this.GetHashCode(), methodname, plist.ToString());
						LogPlugin.Write(logmes);
						break;
					}
				}

				object result = null;
				try
				{
					// For ref or out parameters, reflection writes the new values back into the
					// parameters array, which CheckPluginCorrectnessLog relies on.
					result = LoadAssemblyInfo.Invoke(remoteLoader, parameters);
				}
				finally
				{
					switch (m_LogMode)
					{
						case 1: { string logmes = string.Format("[{0}]:  <-- {1}()", this.GetHashCode(), methodname); LogPlugin.Write(logmes); break; }
						case 2: { string rmes = result == null ? "null" : result.ToString(); string logmes = string.Format("[{0}]:  <-- {1}() returns:\n{2}", this.GetHashCode(), methodname, rmes); LogPlugin.Write(logmes); break; }
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				LogPlugin.Write("Error calling Remote method '" + methodname + "'. " + ex.ToString());
			}

			return null;
		}
		#endregion

		#region Timer

		/// <summary>
		/// Call counter for start and stop: the timer is started only on the 0 to 1 step and
		/// stopped only when the count returns to exactly 0.
		/// </summary>
		private long m_TimerCalls = 0;

		/// <summary>
		/// Creates the 10,000 ms timer on first use. System.Timers.Timer repeats by default and
		/// raises Elapsed on a thread-pool thread, so a ping lasting longer than ten seconds can
		/// overlap the next tick.
		/// </summary>
		private void StartPingTimer()
		{
			if (PingTimer == null)
			{
				PingTimer = new System.Timers.Timer(10000);
				PingTimer.Elapsed += new ElapsedEventHandler(PingTimer_Elapsed);
			}

			long c = Interlocked.Increment(ref m_TimerCalls);
			if (c == 1)
			{
				PingTimer.Start();
			}
		}

		/// <summary>
		/// A decrement that does not land on exactly 0 leaves the timer running.
		/// </summary>
		private void StopPingTimer()
		{
			long c = Interlocked.Decrement(ref m_TimerCalls);
			if (c == 0 && PingTimer != null)
			{
				PingTimer.Stop();
			}
		}

		System.Timers.Timer PingTimer;
		/// <summary>
		/// Marks a run of RemotingException failures so only the first one is logged, and "Ping
		/// restored" is written once when a ping succeeds again.
		/// </summary>
		bool rexcaused = false;

		/// <summary>
		/// Each tick pings the loader through IRemotePluginLoader. A null loader stops the timer.
		/// Remoting errors are logged once per outage, while binary TCP, socket and other errors
		/// are logged on every failing tick.
		/// </summary>
		private void PingTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				if (remoteLoader == null)
				{
					StopPingTimer();
					LogPlugin.Write("Ping stopped cause remote is null");
					return;
				}

				switch (m_LogMode)
				{
					case 1:
					case 2:
						{
							string logmes = string.Format("[{0}]:  --> Ping()", this.GetHashCode());
							LogPlugin.Write(logmes);
							break;
						}
				}

				(remoteLoader as IRemotePluginLoader).Ping();

				if (rexcaused)
				{
					LogPlugin.Write("Ping restored");
					rexcaused = false;
				}
			}
			catch (RemotingException rex)
			{
				if (!rexcaused)
				{
					LogPlugin.Write(string.Format("PingTimer_Elapsed; {0}", rex));
					rexcaused = true;
				}
			}
			catch (lanvaria.Tcp.Binary.BinaryTcpException oktx)
			{
				LogPlugin.Write(string.Format("OKTCP; {0}", oktx));
			}
			catch (System.Net.Sockets.SocketException soce)
			{
				LogPlugin.Write(string.Format("SOCK; {0}", soce));
			}
			catch (Exception ex)
			{
				LogPlugin.Write(ex.ToString());
			}
		}

		#endregion

		#region Tcp

		/// <summary>
		/// Raised when the TCP connection closes; m_Id is Guid.Empty here unless GetId fetched an
		/// id earlier.
		/// </summary>
		private void tcp_SocketClosed()
		{
			PluginWrapper.UnloadRemoteProc(m_Id, this);
		}

		#endregion

		#region CheckPluginCorrectness
		/// <summary>
		/// Инфо-оповещение которое проверяет корректность загруженной сборки
		/// </summary>
		public bool CheckPluginCorrectness()
		{
			// The remote method is "CheckAssembly", not this wrapper's name, so the name is passed
			// literally. True only for a boolean true reply.
			object[] parameters = null;

			object param = InvokeRemoteMethod("CheckAssembly", parameters);

			return param is bool && (bool)param;
		}


		/// <summary>
		/// map travels in the argument array; if CheckAssemblyState takes it by reference,
		/// reflection writes the updated string back into parameters[0], which is copied to map. If
		/// the call fails before invoking, the element is unchanged and map keeps its value.
		/// Non-int replies give 0.
		/// </summary>
		public int CheckPluginCorrectnessLog(ref string map)
		{
			object[] parameters = new object[] { map };

			object param = InvokeRemoteMethod("CheckAssemblyState", parameters);

			map = parameters[0] as string;

			return param is int ? (int)param : 0;
		}
		#endregion

		#region GetId
		/// <summary>
		/// Asks the plugin once and caches the first Guid received. A Guid.Empty reply or a failed
		/// call leaves m_Id empty, so the next call asks again.
		/// </summary>
		public Guid GetId()
		{
			object[] parameters = null;

			if (m_Id != Guid.Empty)
				return m_Id;

			object param = InvokeLibMethod("GetId", parameters);

			if (param is Guid)
			{
				m_Id = (Guid)param;
			}

			return m_Id;
		}
		#endregion

		#region GetInterfaceVersion

		/// <summary>
		/// Sends PluginWrapper.CurrentVersion as the only argument and returns the plugin's integer
		/// reply, or 0 if it is anything else.
		/// </summary>
		public int GetInterfaceVersion(int lastknownversion)
		{
			object[] parameters = new object[] { PluginWrapper.CurrentVersion };
			object res = InvokeLibMethod("GetInterfaceVersion", parameters);
			return res is int ? (int)res : 0;
		}

		#endregion

		#region DoQuery

		/// <summary>
		/// Goes through InvokeLibMethod under the name "DoQuery"; any non-string reply gives null.
		/// </summary>
		public string DoQuery(string xml)
		{
			object[] parameters = new object[] { xml };

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}

		/// <summary>
		/// Builds a fixed XML action whose property set is named by the lower-cased enum member and
		/// carries its integer value as both id and actiontype value. For EDoQueryType.PluginUnload
		/// the set is named "pluginunload" and property name "PluginUnload".
		/// </summary>
		public string DoQuerySimple(EDoQueryType atype)
		{
			string xml = "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<oktellxmlmapper version=\"80710\">\r\n\t<data name=\"action\" count=\"1\">\r\n\t\t<property_set name=\"" + atype.ToString().ToLower() + "\" id=\"" + ((int)atype).ToString() + "\">\r\n\t\t\t<property_simple key=\"actiontype\" value=\"" + ((int)atype).ToString() + "\" name=\"" + atype.ToString() + "\" />\r\n\t\t</property_set>\r\n\t</data>\r\n</oktellxmlmapper>";
			return DoQuery(xml);
		}

		/// <summary>
		/// Same document as above plus one CDATA property for each entry of extra, in Hashtable
		/// enumeration order, which is unspecified. Keys and values go through ToString, so a null
		/// value throws NullReferenceException before anything is sent.
		/// </summary>
		public string DoQuerySimple(EDoQueryType atype, Hashtable extra)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n");
			sb.Append("<oktellxmlmapper version=\"80710\">\r\n");
			sb.Append("\t<data name=\"action\" count=\"1\">\r\n");
			sb.Append(string.Format("\t\t<property_set name=\"{0}\" id=\"{1}\">\r\n", atype.ToString().ToLower(), ((int)atype).ToString()));
			sb.Append(string.Format("\t\t\t<property_simple key=\"actiontype\" value=\"{0}\" name=\"{1}\" />\r\n", ((int)atype).ToString(), atype));

			if (extra != null)
			{
				IDictionaryEnumerator e = extra.GetEnumerator();
				while (e.MoveNext())
				{
					string key = e.Key.ToString();
					string val = e.Value.ToString();
					sb.Append(string.Format("\t\t\t<property_cdata key=\"{0}\"><![CDATA[{1}]]></property_cdata>\r\n", key, val));
				}
			}

			sb.Append("\t\t</property_set>\r\n");
			sb.Append("\t</data>\r\n");
			sb.Append("</oktellxmlmapper>");
			return DoQuery(sb.ToString());
		}

		#endregion

		#region GetModuleVersion
		/// <summary>
		/// Parameterless lib call under the wrapper's own name; null means either a non-string
		/// reply or a failure.
		/// </summary>
		public string GetModuleVersion()
		{
			object[] parameters = null;

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}
		#endregion

		#region GetModuleName
		/// <summary>
		/// Same shape as GetModuleVersion, sent as "GetModuleName".
		/// </summary>
		public string GetModuleName()
		{
			object[] parameters = null;

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}
		#endregion
		#region GetDBUpdate
		/// <summary>
		/// Parameterless; the reply is returned only when it is a string.
		/// </summary>
		public string GetDBUpdate()
		{
			object[] parameters = null;

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}
		#endregion

		#region GetForms
		/// <summary>
		/// Parameterless request for "GetForms"; a failed call is logged by InvokeLibMethod and
		/// yields null.
		/// </summary>
		public string GetForms()
		{
			object[] parameters = null;

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}
		#endregion

		#region GetInputParams
		/// <summary>
		/// Passes the XML as the single argument of "GetInputParams".
		/// </summary>
		public string GetInputParams(string xml)
		{
			object[] parameters = new object[] { xml };

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}
		#endregion

		#region GetOutputParams
		/// <summary>
		/// Mirror of GetInputParams for the "GetOutputParams" name.
		/// </summary>
		public string GetOutputParams(string xml)
		{
			object[] parameters = new object[] { xml };

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}
		#endregion

		#region ShowDesign

		/// <summary>
		/// Forwards the XML under "ShowDesign" and returns the plugin's string reply or null.
		/// </summary>
		public string ShowDesign(string xml)
		{
			object[] parameters = new object[] { xml };

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}

		#endregion

		#region PrepareShow

		/// <summary>
		/// One-argument lib call named "PrepareShow"; a non-string reply gives null.
		/// </summary>
		public string PrepareShow(string xml)
		{
			object[] parameters = new object[] { xml };

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}

		#endregion

		#region GetCurrentFillInfo

		/// <summary>
		/// Sends the XML to "GetCurrentFillInfo"; only a string reply is passed through.
		/// </summary>
		public string GetCurrentFillInfo(string xml)
		{
			object[] parameters = new object[] { xml };

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}

		#endregion

		#region StopShow

		/// <summary>
		/// Forwards the XML under "StopShow"; failures surface only as null and a log entry.
		/// </summary>
		public string StopShow(string xml)
		{
			object[] parameters = new object[] { xml };

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}

		#endregion

		#region GetControlResult

		/// <summary>
		/// Last of the one-argument lib wrappers, forwarding under "GetControlResult"; renaming it
		/// would change the method name sent to the plugin.
		/// </summary>
		public string GetControlResult(string xml)
		{
			object[] parameters = new object[] { xml };

			MethodBase CurrentMethodInfo = MethodInfo.GetCurrentMethod();
			string funcname = CurrentMethodInfo.Name;

			object param = InvokeLibMethod(funcname, parameters);

			if (param is string)
				return (string)param;

			return null;
		}

		#endregion


		#endregion
	}
}
