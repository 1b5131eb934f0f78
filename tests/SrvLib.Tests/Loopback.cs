using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SrvLib.Tests
{
	/// <summary>
	/// Loopback helpers: a free local port, and retrying while a listener that starts in the
	/// background is not yet accepting.
	/// </summary>
	public static class Loopback
	{
		public static ushort FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			ushort port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static T Retry<T>(Func<T> connect)
		{
			for (int i = 0; ; i++)
			{
				try
				{
					T res = connect();
					if (res != null || i >= 50)
						return res;
				}
				catch (Exception e) when (e is SocketException || e is WebException && ((WebException)e).Status == WebExceptionStatus.ConnectFailure)
				{
					if (i >= 50) throw;
				}
				Thread.Sleep(100);
			}
		}
	}
}
