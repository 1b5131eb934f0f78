/*
 * Reports whether a Windows service whose display or service name contains "codemeter" exists and
 * is not stopped.
 */
using System;
using System.ServiceProcess;

namespace lanvaria.Service.KMLicense
{
    public class ServiceChecker
    {
        private ServiceChecker()
        {
        }

        /// <summary>
        /// Check wibu services status
        /// </summary>
        /// <returns>Returns true if Wibu context manager found and running</returns>
        public static bool CheckWibu()
        {
            ServiceController wibu = null;
            ServiceController[] service = ServiceController.GetServices();
            for(int i = 0; i < service.Length; ++i)
            {
                // Matching ignores case on either name, and the first match found is used.
                if(service[i].DisplayName.ToLower().IndexOf("codemeter") >= 0 || service[i].ServiceName.ToLower().IndexOf("codemeter") >= 0)
                {
                    wibu = service[i];
                    break;
                }
            }
            if(wibu == null) 
                return false;

            // wibu found
            try
            {
                // Any status other than Stopped, including a pending start or stop, counts as
                // running; an error while reading the status gives false.
                if(wibu.Status == ServiceControllerStatus.Stopped)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
