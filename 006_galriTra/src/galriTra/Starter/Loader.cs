using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Policy;
using System.Runtime.Remoting.Lifetime;
using System.Timers;
using System.Security.Permissions;

using galriTra.Interface;

namespace galriTra.Starter
{
	/// <summary>
	/// Запускает сборку galriTra в отдельном AppDomain'е
	/// </summary>
	public class Loader
	{
		#region ==================== Members

		private AppDomain appDomain;
		private object remoteLoader;

		/// <summary>
		/// Таймер, который вызывает RemotePing, предотвращает ошибки timeout'а
		/// </summary>
		private	System.Timers.Timer PingTimer;
		/// <summary>
		/// ==true, when RemotingException was caused
		/// Used for logging
		/// </summary>
		private bool rexcaused;
#endregion


		#region ==================== Constructors

		public Loader(string functionDirectory)
		{
			AppDomainSetup ads = new AppDomainSetup();
			ads.ApplicationBase = functionDirectory;
			// The starter's own folder is placed on the probing path so the new domain can resolve
			// assemblies that ship with the starter.
			ads.PrivateBinPath = System.AppDomain.CurrentDomain.BaseDirectory;
			ads.ApplicationName = "lanvaria " + System.Guid.NewGuid();
			// Shadow copying lets the client files in functionDirectory be replaced on disk while
			// the domain holds them loaded.
			ads.ShadowCopyFiles = "true";
			ads.ShadowCopyDirectories = functionDirectory;
        
			appDomain = AppDomain.CreateDomain("lanvariaFunctions " + Guid.NewGuid().ToString(), null, ads);
            string asml = Path.Combine(lanvaria.Objects.LanvariaApp.StartupDirectory, "lanvaria.ClientStarter4.exe");
            LogStarter.Write("Assembly path: " + asml);
            // The RemoteLoader type is created from the starter executable inside the new domain;
            // only a proxy returns here.
            remoteLoader = appDomain.CreateInstanceFromAndUnwrap(asml, "galriTra.Interface.RemoteLoader");
			Type remotetype = remoteLoader.GetType();
			// Methods are called by reflection on the proxy, so a missing method shows up as null
			// or an exception at run time, not at compile time.
			MethodInfo descmi = remotetype.GetMethod("GetDescription");
			object res = descmi.Invoke( remoteLoader, null );
			if (res.GetType() == typeof(string))
			{
				LogStarter.Write((string)res);
			}
		}
		#endregion


		#region ==================== Methods

		/// <summary>
		/// Load client assembly on domain
		/// </summary>
		/// <param name="assemblyname">assemblyname</param>
		public void LoadAssembly(string assemblyname)
		{
			try
			{
				Type remotetype = remoteLoader.GetType();
				MethodInfo loadass = remotetype.GetMethod("LoadAssembly");
				loadass.Invoke( remoteLoader, new object[]{assemblyname} );
			}
			catch(Exception e)
			{
				LogStarter.Write(e.ToString());
			}
		}


		/// <summary>
		/// Perform a main method on client assembly. This method waits theEnd of start.
		/// </summary>
		/// <returns>0 - cann't load, 1-ok, else - parent service Result</returns>
		public int Perform()
		{
			try
			{
				if (remoteLoader == null) 
				{
					LogStarter.Write("remoteLoader is null in Loader.Perform");
					return 0;
				}
				Type remotetype = remoteLoader.GetType();
				MethodInfo perform = remotetype.GetMethod("Perform");
				if (perform == null) 
				{
					LogStarter.Write("MethodInfo is null in Loader.Perform");
					return 0;
				}
				// Pinging runs for the whole blocking call so the remote object is touched every
				// 10 seconds while the client is running.
				StartPingTimer();
				object res;
				try
				{
					res = perform.Invoke(remoteLoader, null );
				}
				finally
				{
					// The timer is stopped whether Perform returns or throws.
					StopPingTimer();
				}
				// A null result throws here and is caught, so it also ends as 0.
				if (res.GetType() == typeof(int)) return (int)res;
			}
			catch(Exception e)
			{
				LogStarter.Write(e.ToString());
			}
			return 0;
		}
        /// <summary>
        /// Выгружает все сборки, загруженные по запросу RemoteLoader.LoadAssembly,
        /// а так же сам RemoteLoader.
        /// </summary>
		public void Unload()
		{
			AppDomain.Unload(appDomain);
			appDomain = null;
			remoteLoader = null;
		}

				
		/// <summary>
		/// Запускает PingTimer
		/// </summary>
		private void StartPingTimer()
		{
			PingTimer = new System.Timers.Timer(10000/*every 10 secs*/);
			PingTimer.Elapsed += new ElapsedEventHandler(PingTimer_Elapsed);
			PingTimer.Start();
		}
		/// <summary>
		/// Останавливает PingTimer
		/// </summary>
		private void StopPingTimer()
		{
			PingTimer.Stop();
		}
		/// <summary>
		/// Вызывает RemoteLoader.Ping()
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				(remoteLoader as RemoteLoader).Ping();
				if (rexcaused)
				{
					LogStarter.Write("Ping restored");
					rexcaused = false;
				}
			}
			catch(System.Runtime.Remoting.RemotingException rex)
			{
				if (!rexcaused)
				{
					LogStarter.Write("PingTimer_Elapsed; " + rex.ToString());
					rexcaused = true;
				}
			}
			catch(Exception ex)
			{
				LogStarter.Write(ex.ToString());
			}
		}


		#endregion
	}
}
