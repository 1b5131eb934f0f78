/*
 * Runs client code inside a separate, shadow-copied AppDomain whose base is the given function
 * directory. The constructor creates the domain, loads RemoteLoader from
 * lanvaria.ClientStarter.exe in the startup folder and keeps the unwrapped cross-domain proxy.
 * LoadAssembly and Perform then reach the remote object through reflection on that proxy. The
 * expected order is construct, LoadAssembly, Perform, then Unload. While Perform blocks, a timer
 * pings the remote object every 10 seconds, logging a lost link and its recovery once each.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using lanvaria.Objects;
using galriTra;
using galriTra.Interface;

namespace galriTra.Starter
{
	public class Loader
	{
		private AppDomain appDomain;
		private object remoteLoader;

		public Loader(string functionDirectory)
		{
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase=functionDirectory;
			setup.PrivateBinPath=AppDomain.CurrentDomain.BaseDirectory;
			setup.ApplicationName="lanvaria "+Guid.NewGuid().ToString();
			// The string "true" turns on shadow copying, so the domain loads copies of the
			// assemblies in functionDirectory rather than the files themselves.
			setup.ShadowCopyFiles="true";
			setup.ShadowCopyDirectories=functionDirectory;
			appDomain =AppDomain.CreateDomain("lanvariaFunctions "+Guid.NewGuid().ToString(),null,setup);
			appDomain.ClearPrivatePath();
			appDomain.ClearShadowCopyPath();
			string oktellpath = Path.Combine(LanvariaApp.StartupDirectory,"lanvaria.ClientStarter.exe"); 
			LogStarter.Write("Assembly path: "+oktellpath);
			// Loads the exe into the new domain and returns a proxy to the RemoteLoader created
			// there. Reflection on the proxy reports the RemoteLoader type, so the later GetMethod
			// calls resolve across the domain boundary.
			remoteLoader = appDomain.CreateInstanceFromAndUnwrap(oktellpath,"galriTra.Interface.RemoteLoader");
			Type remoteLoaderType=remoteLoader.GetType();
			MethodInfo methodInfo=remoteLoaderType.GetMethod("GetDescription");
			object value=methodInfo.Invoke(remoteLoader,null);
			if (value.GetType()==typeof(string))
				LogStarter.Write((string)value);
		}
		/// <summary>
		/// Reflection or remoting failures are logged here and not rethrown. RemoteLoader itself
		/// swallows load errors, so a missing assembly only shows later as Perform returning 0.
		/// </summary>
		public void LoadAssembly(string assemblyname)
		{
			try
			{
				Type remoteLoaderType=remoteLoader.GetType();
				MethodInfo methodInfo=remoteLoaderType.GetMethod("LoadAssembly");
				methodInfo.Invoke(remoteLoader,new object[]{assemblyname});
			}
			catch(Exception ex)
			{
				LogStarter.Write(ex.ToString());
			}
			
		}
		/// <summary>
		/// Returns the remote Perform result. It returns 0 when the proxy or method is missing,
		/// when the result is not an int, or when any exception occurs; exceptions are logged
		/// first.
		/// </summary>
		public int Perform()
		{
			try
			{
                if (remoteLoader == null)
                {
                    LogStarter.Write("remoteLoader is null in Loader.Perform");
                    return 0;
                }
				Type remoteLoaderType=remoteLoader.GetType();
				MethodInfo methodInfo=remoteLoaderType.GetMethod("Perform");
                if (methodInfo == null)
                {
                    LogStarter.Write("MethodInfo is null in Loader.Perform");
                    return 0;
                }
                // The timer runs only while Invoke blocks waiting for the remote Perform to
                // return.
                this.StartPingTimer();
				object value;
				try
				{
					value=methodInfo.Invoke(remoteLoader,null);
				}
				finally
				{
					// The timer is stopped whether Invoke returns or throws.
					this.StopPingTimer();
				}
				if (value.GetType()==typeof(int))
					return (int)value;
			}
			catch(Exception ex)
			{
				LogStarter.Write(ex.ToString());
			}
			return 0;
		}
		/// <summary>
		/// After Unload the instance cannot be reused: Perform logs that remoteLoader is null and
		/// returns 0, and LoadAssembly's null dereference is caught and logged.
		/// </summary>
		public void Unload()
		{
			appDomain.ClearShadowCopyPath();
			appDomain.ClearPrivatePath();
			AppDomain.Unload(appDomain);
			appDomain=null;
			remoteLoader=null;
		}
        #region Ping timer
        private System.Timers.Timer PingTimer = null;
        /// <summary>
        /// Set by the first RemotingException so repeated failed pings log only once; the next
        /// successful ping clears it and logs "Ping restored".
        /// </summary>
        private bool rexcaused = false;
        private void StartPingTimer()
        {
            // The interval is in milliseconds, so 10000 is 10 seconds.
            PingTimer = new System.Timers.Timer(10000); // пингует загруженное приложение каждые 10 сек
            PingTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.PingTimer_Elapsed);
            PingTimer.Start();
        }
        private void StopPingTimer()
        {
            this.PingTimer.Stop();
        }

        private void PingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Ping does nothing itself; the call only checks that the remote domain still answers
            // through the proxy.
            try
            {
                (this.remoteLoader as RemoteLoader).Ping();
                if (rexcaused)
                {
                    galriTra.LogStarter.Write("Ping restored");
                    rexcaused = false;
                }
            }
            catch (System.Runtime.Remoting.RemotingException rrex)
            {
                if (!rexcaused)
                {
                    galriTra.LogStarter.Write("PingTimer_Elapsed; " + rrex.ToString());
                    rexcaused = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions other than RemotingException are logged on every tick, without the
                // once-only flag.
                galriTra.LogStarter.Write(ex.ToString());
            }
        }
        #endregion

	}
}
