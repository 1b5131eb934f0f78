using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoConf.Tests
{
	/// <summary>
	/// Runs a built service program under mono-service, as it is installed, on a free loopback port
	/// written into its config.
	/// </summary>
	public sealed class ServiceHost : IDisposable
	{
		private readonly Process m_Process;
		public readonly ushort Port;

		public ServiceHost(string exe)
		{
			string dir = Path.GetDirectoryName(new Uri(typeof(ServiceHost).Assembly.CodeBase).LocalPath);
			string path = Path.Combine(dir, exe);
			Port = FreePort();
			string config = File.ReadAllText(path + ".config");
			File.WriteAllText(path + ".config", Regex.Replace(config, "key=\"Port\" value=\"\\d*\"", "key=\"Port\" value=\"" + Port + "\""));
			var si = new ProcessStartInfo("mono-service", "--no-daemon -d:\"" + dir + "\" -l:\"" + Path.Combine(Path.GetTempPath(), exe + "." + Port + ".lock") + "\" \"" + path + "\"")
			{ UseShellExecute = false, WorkingDirectory = dir };
			m_Process = Process.Start(si);
		}

		public void Dispose()
		{
			try { m_Process.Kill(); } catch { }
			m_Process.WaitForExit(5000);
			m_Process.Dispose();
		}

		private static ushort FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			ushort port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// Retries while the service is still starting.
		/// </summary>
		public static T Retry<T>(Func<T> connect) where T : class
		{
			for (int i = 0; ; i++)
			{
				try
				{
					T res = connect();
					if (res != null || i >= 100)
						return res;
				}
				catch (SocketException)
				{
					if (i >= 100) throw;
				}
				Thread.Sleep(100);
			}
		}

		public static bool WaitFor(Func<bool> condition, int ms = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!condition())
			{
				if (DateTime.Now > end) return false;
				Thread.Sleep(50);
			}
			return true;
		}
	}
}
