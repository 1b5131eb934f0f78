using Lanvaria.Common.Utils;
using System;
using System.Configuration;
using System.IO;

namespace Lanvaria.WssSipProxy.ConsoleApp
{
  class Program
  {
    static void Main(string[] args)
    {
      WssSipProxySettings aSettings = new WssSipProxySettings();
      aSettings.CertificatePath = ConfigurationManager.AppSettings["CertificatePath"];
      aSettings.CertificatePassword = ConfigurationManager.AppSettings["CertificatePassword"];
      aSettings.LocalPort = int.Parse(ConfigurationManager.AppSettings["LocalPort"]);
      aSettings.LogDirectory = ConfigurationManager.AppSettings["LogDirectory"];
      aSettings.RemoteUrl = ConfigurationManager.AppSettings["RemoteUrl"];
      // Only the exact value "0" disables catching; a missing key enables it.
      aSettings.CatchUnhandledExceptions = (ConfigurationManager.AppSettings["CatchUnhandledExceptions"] != "0");
      // The relative default is resolved against the startup path rather than the working
      // directory, so logs land beside the executable even when started from elsewhere. Other
      // relative spellings are left as given.
      if (aSettings.LogDirectory == ".\\Log" || aSettings.LogDirectory == ".\\Log\\")
      {
        aSettings.LogDirectory = Path.Combine(FileSystem.StartupPath, "Log");
      }

      WssSipProxyService aWssSipProxyService = new WssSipProxyService();
      
      // Wait returns false after ten seconds without stopping the start, so a slow start is
      // reported as failure while it keeps running; a start that ended false failed too.
      System.Threading.Tasks.Task<bool> aStart = aWssSipProxyService.StartAsync(aSettings);
      if (!aStart.Wait(10000) || !aStart.Result)
      {
        Console.WriteLine("Unable to start service.\nPress <Enter> to exit.");
        Console.ReadLine();
        // The core's worker stays until it is stopped, failed start or not.
        aWssSipProxyService.StopAsync().Wait();
        return;
      }

      Console.WriteLine("Service started.\nPress <Enter> to stop the service.");
      Console.ReadLine();
      
      aWssSipProxyService.StopAsync().Wait();
    }
  }
}
