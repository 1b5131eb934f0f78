using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.ServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientLink.Tests
{
	/// <summary>
	/// The server stand-in on 127.0.0.1 (a free port), run in the test process, with the users of
	/// its shipped data file.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		public readonly ushort Port = FreePort();
		public StandInServer Server;

		public ServerFixture()
		{
			Start();
		}

		public void Dispose()
		{
			Server.Stop();
		}

		public void Start()
		{
			string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lanvaria.ServerStandIn.data.txt");
			Server = new StandInServer(data, 300);
			Server.Start(IPAddress.Loopback, Port);
			// The listener opens its socket in the background; it is waited for without connecting,
			// so no extra connection comes and goes before the client's.
			for (int i = 0; !Array.Exists(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(), ep => ep.Port == Port); i++)
			{
				if (i >= 50) throw new TimeoutException("The stand-in does not listen");
				Thread.Sleep(100);
			}
		}

		private static ushort FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			ushort port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public SCProvider_B LoggedIn(string login, string password, bool direct)
		{
			SCProvider_B cp = new SCProvider_B("127.0.0.1", Port, direct);
			CUser user = null;
			CWorkPlace wp = null;
			LoginData ld = null;
			Assert.Equal(0, cp.Login(ELoginMode.Lanvaria, login, password, "", "term-" + login, ref user, ref wp, ref ld));
			return cp;
		}
	}
}
