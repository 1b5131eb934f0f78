using System;
using lanvaria.Classes;
using lanvaria.LogServer;

using lanvaria.Service.KMLicense;

using System.ServiceProcess;


#if NET_4_0
using System.IdentityModel.Claims;
using System.IdentityModel.Selectors;
#else
using System.Web.Security;
#endif


namespace lanvaria.Service.KMLicense
{
    	/// <summary>
    	/// класс проверки наличия сервиса СО
	/// для такого сервиса ключи не нужны
    	/// </summary>
	public class ServiceChecker
	{
	private ServiceChecker()
	    {
	    }

	public static bool CheckWibu()
	    {
		ServiceController thismachine = null;
		ServiceController[] services = ServiceController.GetServices();
		for (int z=0; z<services.Length; z++)
		{
			if (services[z].DisplayName.ToLower().IndexOf("codemeter") >= 0 || services[z].ServiceName.ToLower().IndexOf("codemeter") >=0)
			{
				thismachine = services[z];
				break;
			}
		}
		if (thismachine == null)
			return false;

		try
		{
			if (thismachine.Status == ServiceControllerStatus.Stopped)
				return false;

			return true;
		}
		catch
		{
			return false;
		}

	    }
	}
}
