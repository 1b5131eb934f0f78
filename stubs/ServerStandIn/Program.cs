// Stand-in for the product's telephony server: the console program. It reads its settings from
// lanvaria.ServerStandIn.exe.config and runs until Enter is pressed (or the process is stopped).
using System;
using System.IO;
using System.Net;
using System.Threading;
using lanvaria.Classes;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			LanvariaApp.SetApplicationName("ServerStandIn", "Server");
			ushort port = (ushort)Utils.IsNullInt(AppConfiguration.AppSettings["ListenerPort"], 4050);
			IPAddress address = IPAddress.Parse(Utils.IsNullString(AppConfiguration.AppSettings["ListenerAddress"], "127.0.0.1"));
			string data = Path.Combine(LanvariaApp.StartupDirectory, Utils.IsNullString(AppConfiguration.AppSettings["DataFile"], "lanvaria.ServerStandIn.data.txt"));
			StandInServer server = new StandInServer(data, Utils.IsNullInt(AppConfiguration.AppSettings["PollWaitMs"], 10000));
			server.LiveUpdateDirectory = Path.Combine(LanvariaApp.StartupDirectory, Utils.IsNullString(AppConfiguration.AppSettings["LiveUpdateDirectory"], "ServerLiveUpdate"));
			server.PluginDirectory = Path.Combine(LanvariaApp.StartupDirectory, Utils.IsNullString(AppConfiguration.AppSettings["PluginDirectory"], "ServerPlugins"));
			server.Start(address, port);
			Console.WriteLine("Server stand-in listening on {0}:{1}. Press Enter to stop.", address, port);
			if (Console.In.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			server.Stop();
			// The transport's worker threads would keep the process alive.
			Environment.Exit(0);
			return 0;
		}
	}
}
