/*
 * Serves as the client-side remote proxy for the HAL service. The constructor subscribes to two
 * static HALClientSvc events, through which the service reads configuration values and localized
 * strings from this application. Start, Stop, Reregister, CapLibInit and CapLibFree pass named
 * commands to ClientStatic.HALClientMethodA.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;

using lanvaria.Phone;

using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.SessionService;
using OwLib = lanvaria.Objects.OwLib;

using lanvaria.HAL;
using lanvaria.LogServer;

namespace galriTra
{
	/// <summary>
	/// Класс локальный прокси к серверу на клиенте
	/// </summary>	
	public class HAL : MarshalByRefObject, IgalriTraServerHALLevel
	{
		public HAL()
		{
			// These events are static, so each new HAL instance adds one more handler.
			HALClientSvc.ReadProfile += new ReadProfileHandler(HALClientSvc_ReadProfile);
            HALClientSvc.GetLocalString += new GetLocalStringHandler(HALClientSvc_GetLocalString);
		}

        private string HALClientSvc_ReadProfile(string key)
        {
            // This prefix check is case-sensitive and runs before the switch, so NETCLIENT keys
            // are read from the login configuration.
            if (key.StartsWith("NETCLIENT"))
                return LoginForm.GetConfigSetting(key);

            // Matching ignores case: "log_root" becomes LOG_ROOT and reads appSettings key
            // "LOG_root". Unmatched keys are looked up unchanged.
            switch (key.ToUpper())
	        {
                case "WORK_ROOTDIR":
                    return LanvariaApp.WorkDirectory + @"\";
                case "LOG_ROOT":
                    return AppConfiguration.AppSettings["LOG_root"];
                case "LOG_HARDWARE":
                    return AppConfiguration.AppSettings["LOG_hardware"];
                case "LOGPREF_HARDWARE":
                case "LOGPREFIX_HARDWARE":
                    return AppConfiguration.AppSettings["LOGpref_hardware"];
                case "TRACEHALSERVICE":
                    // Service tracing is reported as on whatever the settings say.
                    return "1";
		        default:
                    return AppConfiguration.AppSettings[key];
	        }
        }

        private string HALClientSvc_GetLocalString(string key)
        {
            // Hardware strings are looked up under the "hw." prefix, so key "x" reads "hw.x".
            return Lang.Get("hw." + key, "");
        }

        /// <summary>
        /// Shared by all instances and only ever incremented, it numbers the start attempts in the
        /// log.
        /// </summary>
        private static int s_HalCount = 0;
        /// <summary>
        /// Запускаем HAL сервер на локальной машине...
        /// </summary>
        public void Start( string account )
		{
            s_HalCount++;
            lanvaria.LogServer.CommonLog.Write("LoginForm.HAL", "StartHalClient at " + s_HalCount.ToString() + " time..");
			ClientStatic.HALClientMethodA( "StartClient", account );
		}
		public void Stop()
		{
			ClientStatic.HALClientMethodA( "StopService" );
		}
        public void Reregister()
        {
            ClientStatic.HALClientMethodA("Reregister");
        }
		
		//All HAL new Event
		private bool HAL_OnNetFromClientAction(ChannelFullAddress cfa, ref Package pack)
		{
			return false;
		}

		private void HAL_OnNotifyMessageUSB(string Message)
		{
		}

        public void HAL_NetServerCommand(ChannelFullAddress cfa, ref Package pack)
        { }

        public void HAL_Test(ref string S)
		{
			MessageBox.Show(S);
		}
        // for Cap.dll
        public static void CapLibInit()
        {
            try
            {
                ClientStatic.HALClientMethodA("CapLibInit");
            }
            catch (Exception e)
            {
                // The exception is logged instead of rethrown, so a failed Cap library call does
                // not reach the caller.
                Log.Write( e.ToString() );
            }
        }

        public static void CapLibFree()
        {
            try{ClientStatic.HALClientMethodA("CapLibFree");}
            catch(Exception e){Log.Write(e.ToString());}
        }
	}
}
