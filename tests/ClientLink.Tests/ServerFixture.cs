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
			// A stopped server's socket closes in the background: the new one binds after it has gone.
			WaitListening(false);
			Server = new StandInServer(data, 300);
			Server.Start(IPAddress.Loopback, Port);
			// The listener opens its socket in the background (a refused bind is tried again after 5 s);
			// it is waited for without connecting, so no extra connection comes and goes before the client's.
			WaitListening(true);
		}

		private void WaitListening(bool listening)
		{
			// Mono lists every connection of the port among the listeners: the Listen state tells the listener.
			for (int i = 0; Array.Exists(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.LocalEndPoint.Port == Port && c.State == TcpState.Listen) != listening; i++)
			{
				if (i >= 150) throw new TimeoutException("The stand-in's listener does not " + (listening ? "open" : "close"));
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
