/*
 * Decides once whether the process runs as Linux, either because the LINUX setting is set or
 * because the platform is not Win32NT. It caches that result and uses it to bypass AppDomain
 * resource monitoring there.
 */
using System;
using lanvaria.Classes;
using lanvaria.LogServer;

namespace lanvaria.Objects
{
	public class Platform
	{
		/// <summary>
		/// -1 means not yet decided, 0 means Windows, 1 means Linux.
		/// </summary>
		private static int m_IsLinux = -1;

		public static bool IsLinux
		{
			get	{
				if(m_IsLinux >= 0)
					return m_IsLinux > 0;

				bool linux = Utils.IsNullBool(AppConfiguration.AppSettings["LINUX"], false);
				bool ismono = Environment.OSVersion.Platform != System.PlatformID.Win32NT;

				if(linux || ismono)
					m_IsLinux = 1;
				else
					m_IsLinux = 0;

				return m_IsLinux > 0;
        	}
		}

		/// <summary>
		/// On Linux the getter always returns false and the setter does nothing.
		/// </summary>
		public static bool MonitoringIsEnabled
		{
			get 
			{
				if(IsLinux)
					return false;
				return AppDomain.MonitoringIsEnabled;
			}
			set
			{
				if(!IsLinux)
					AppDomain.MonitoringIsEnabled = value;
			}
		}
	}
}
