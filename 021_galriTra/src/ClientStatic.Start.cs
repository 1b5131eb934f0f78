using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using lanvaria.Objects;
using lanvaria.Service;
using ELineType = lanvaria.Objects.Enums.ELineType;

namespace galriTra
{
	/// <summary>
	/// The members of the client's static hub that the start uses: the server link and its events,
	/// the session (user, workplace), the popups, the Windows identity, the environment versions.
	/// </summary>
	public static partial class ClientStatic
	{
		#region Server link
		/// <summary>Sets the proxy to the server (CP); a connection it replaces is closed.</summary>
		public static void SetClientProvider(ICPInternal cp)
		{
			ICPInternal old = CP;
			CP = cp;
			if (old != cp && old is SCProvider_B) ((SCProvider_B)old).Disconnect();
		}

		/// <summary>The receiver of the server's events of the current session.</summary>
		public static SrvCallback Callback;

		public static void StartCallback()
		{
			Callback = new SrvCallback();
			Callback.Start();
		}

		/// <summary>Ends the callback of the session; a second call does nothing.</summary>
		public static void ExitCallback()
		{
			SrvCallback cb = Callback;
			Callback = null;
			if (cb == null) return;
			try { cb.Exit(); }
			catch (Exception ex) { Log(ex); }
		}

		/// <summary>Popups with notices for the user.</summary>
		public static readonly ClientNotify Notify = new ClientNotify();
		#endregion

		#region Session
		public static CUser User;
		public static CWorkPlace WorkPlace;
		/// <summary>Set once the client has logged in and started its callback.</summary>
		public static bool IsLoaded;
		/// <summary>The server runs on the product's own hardware.</summary>
		public static bool IsIxtanixHW;
		/// <summary>Set at logoff: screens stop asking the server for fresh data.</summary>
		public static bool DontActualize;
		public static ELineType LocalLineType = ELineType.None;

		public static bool HALClientSvcLoaded;
		public static string HALAccount = "";
		public static bool HALUseKeyHook = true;

		/// <summary>
		/// Calls the static method of the HAL client (lanvaria.HAL.HALClientSvc in lanvaria.HAL.dll,
		/// loaded only for a workplace with a softphone); null when the HAL client is not loaded.
		/// </summary>
		public static object HALClientMethodA(string method, params object[] args)
		{
			if (!HALClientSvcLoaded)
			{
				Log("HAL client is not loaded, skipping " + method);
				return null;
			}
			System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(Path.Combine(lanvaria.Objects.LanvariaApp.StartupDirectory, "lanvaria.HAL.dll"));
			Type t = asm.GetType("lanvaria.HAL.HALClientSvc", true);
			Type[] types = new Type[args.Length];
			for (int i = 0; i < args.Length; i++) types[i] = args[i] == null ? typeof(object) : args[i].GetType();
			return t.GetMethod(method, types).Invoke(null, args);
		}

		/// <summary>Prepares a new run of the client (the starter may run it several times).</summary>
		public static void Init()
		{
			StopEvent = new ManualResetEvent(false);
			IsLoaded = false;
			DontActualize = false;
			User = null;
			WorkPlace = null;
			CurrentLic = null;
			LocalLineType = ELineType.None;
			Version v = Environment.Version;
			ClientEnvironment = new ushort[] { (ushort)v.Major, (ushort)v.Minor, (ushort)v.Build, (ushort)Math.Max(0, v.Revision) };
		}

		public static void SetDontActualize()
		{
			DontActualize = true;
		}

		/// <summary>Whether the event is set within ms milliseconds; a missing event is never set.</summary>
		public static bool WaitForEvent(WaitHandle ev, int ms)
		{
			return ev != null && ev.WaitOne(ms, false);
		}

		/// <summary>Waits ms milliseconds for the thread to end, then aborts it.</summary>
		public static void JoinThreadCtrl(Thread thread, int ms)
		{
			if (thread == null) return;
			if (!thread.Join(ms))
			{
				Log("Thread '" + thread.Name + "' did not end in time, aborting");
				try { thread.Abort(); }
				catch (Exception ex) { Log(ex); }
			}
		}
		#endregion

		#region Environment and version
		/// <summary>The framework version of the server, {major, minor, build, revision}.</summary>
		public static ushort[] ServerEnvironment;
		public static ushort[] ClientEnvironment;
		/// <summary>The server's build as yyMMdd.</summary>
		public static int ServerVersion;
		/// <summary>Names the server the client is connected to, so that data kept per server stays apart.</summary>
		public static string CurrentServerMark = "";

		public static string ServerEnvironmentString { get { return EnvString(ServerEnvironment); } }
		public static string ClientEnvironmentString { get { return EnvString(ClientEnvironment); } }

		private static string EnvString(ushort[] env)
		{
			if (env == null) return "";
			string[] parts = new string[env.Length];
			for (int i = 0; i < env.Length; i++) parts[i] = env[i].ToString();
			return String.Join(".", parts);
		}
		#endregion

		#region Windows identity
		private static WindowsIdentity m_ADIdentity;
		private static bool m_ADRead;

		private static WindowsIdentity ADIdentity
		{
			get
			{
				if (!m_ADRead)
				{
					m_ADRead = true;
					try { m_ADIdentity = WindowsIdentity.GetCurrent(); }
					catch (Exception ex) { Log("No Windows identity. " + ex.Message); }
				}
				return m_ADIdentity;
			}
		}

		/// <summary>The current Windows user has a security id, so it can sign in by its account.</summary>
		public static bool ADHasSID { get { return ADCurrentSID != ""; } }

		public static string ADCurrentSID
		{
			get
			{
				try { return ADIdentity != null && ADIdentity.User != null ? ADIdentity.User.Value : ""; }
				catch { return ""; }
			}
		}

		/// <summary>The user part of DOMAIN\user.</summary>
		public static string ADCurrentUsername
		{
			get
			{
				string n = ADIdentity == null ? Environment.UserName : ADIdentity.Name;
				int i = n.LastIndexOf('\\');
				return i >= 0 ? n.Substring(i + 1) : n;
			}
		}

		public static string ADCurrentDomain
		{
			get
			{
				string n = ADIdentity == null ? "" : ADIdentity.Name;
				int i = n.LastIndexOf('\\');
				return i >= 0 ? n.Substring(0, i) : Environment.UserDomainName;
			}
		}
		#endregion

		#region Registry shared by all terminals
		// Values common to every terminal of this user live under Software\lanvaria\__root.
		public static object Registry_GetRoot(string key, object def)
		{
			try
			{
				using (RegistryKey reg = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\__root"))
					return reg == null ? def : reg.GetValue(key, def);
			}
			catch (Exception ex) { Log(ex); return def; }
		}

		public static void Registry_SetRoot(string key, object val)
		{
			try
			{
				using (RegistryKey reg = Registry.CurrentUser.CreateSubKey(@"Software\lanvaria\__root"))
					if (reg != null) reg.SetValue(key, val);
			}
			catch (Exception ex) { Log(ex); }
		}
		#endregion

		#region Files and addresses
		/// <summary>Writes data to the file (creating its folder) and gives it the time dt.</summary>
		public static void PutFileToPath(string path, DateTime dt, byte[] data)
		{
			string dir = Path.GetDirectoryName(path);
			if (dir != "" && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
			File.WriteAllBytes(path, data ?? new byte[0]);
			File.SetLastWriteTime(path, dt);
		}

		/// <summary>The IPv4 addresses of this computer, as strings.</summary>
		public static ArrayList GetClientAddressList()
		{
			ArrayList res = new ArrayList();
			try
			{
				foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName()))
					if (a.AddressFamily == AddressFamily.InterNetwork) res.Add(a.ToString());
			}
			catch (Exception ex) { Log(ex); }
			return res;
		}
		#endregion
	}
}
