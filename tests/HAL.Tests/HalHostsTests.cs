using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lanvaria.HAL;
using lanvaria.Tcp;
using Xunit;

namespace HAL.Tests
{
	/// <summary>The host programs started from bin/ as installed, answering their OKTCP callers on loopback.</summary>
	public class HalHostsTests
	{
		static string BinDir()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "lanvaria.sln")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
			return Path.Combine(dir, "bin");
		}

		static ushort FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			ushort port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		static Process StartHost(string exe, string args)
		{
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir(), exe) + "\" " + args);
			info.UseShellExecute = false;
			info.WorkingDirectory = BinDir();
			return Process.Start(info);
		}

		static COkTcpConnection Connect(TcpSocketProtocol tcp, ushort port, object handler)
		{
			for (int i = 0; ; i++)
			{
				try { return tcp.ConnectToServer("127.0.0.1", port, handler); }
				catch (Exception) { if (i > 100) throw; Thread.Sleep(200); }
			}
		}

		static void Stop(Process host)
		{
			try { if (!host.WaitForExit(2000)) host.Kill(); } catch (InvalidOperationException) { }
		}

		static void WriteWav(string path, short amplitude)
		{
			var data = new byte[16000];
			for (int i = 0; i < 8000; i++)
			{
				short v = (short)(amplitude * Math.Sin(i / 5.0));
				data[2 * i] = (byte)v;
				data[2 * i + 1] = (byte)(v >> 8);
			}
			using (var w = new BinaryWriter(File.Create(path)))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + data.Length); w.Write("WAVEfmt ".ToCharArray());
				w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
				w.Write("data".ToCharArray()); w.Write(data.Length); w.Write(data);
			}
		}

		/// <summary>
		/// The mixer helper in service mode answers the HAL's MixerTcpWrapper calls: it mixes two
		/// recordings into one file and computes the voice time of each side.
		/// </summary>
		[Fact]
		public void MixerHost_MixesRecordingsAndComputesVoices_OverOktcp()
		{
			string dir = Path.Combine(Path.GetTempPath(), "halmix-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string a = Path.Combine(dir, "a.wav"), b = Path.Combine(dir, "b.wav"), mixed = Path.Combine(dir, "ab.wav");
			WriteWav(a, 3000);
			WriteWav(b, 0);
			ushort port = FreePort();
			Process host = StartHost("lanvaria.HALMixerApp.exe", "-oktellmixerservice port=" + port);
			try
			{
				var tcp = new TcpSocketProtocol();
				COkTcpConnection conn = Connect(tcp, port, this);

				object mix = tcp.ExecRemoteMethod("ExecMethod", new object[] { "method=MixFiles\r\nsource0=" + a + "\r\nsource1=" + b + "\r\ntarget=" + mixed + "\r\n" }, conn, true);
				Assert.Equal(true, mix);
				Assert.Equal(new FileInfo(a).Length, new FileInfo(mixed).Length);

				var voices = (object[])tcp.ExecRemoteMethod("ExecMethod", new object[] { "method=ComputeVoices\r\nsource0=" + a + "\r\nsource1=" + b + "\r\n" }, conn, true);
				Assert.Equal(new object[] { true, 1000, 0 }, voices);

				Assert.Equal(false, tcp.ExecRemoteMethod("ExecMethod", new object[] { "method=MixFiles\r\nsource0=" + Path.Combine(dir, "none.wav") + "\r\ntarget=" + mixed + "\r\n" }, conn, true));
			}
			finally
			{
				Stop(host);
				Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// The HALRemote host serves the HAL to the product server: started, the stand-in board's
		/// channels are listed and a hook-up done through it is seen on the channel.
		/// </summary>
		[Fact]
		public void HALRemoteHost_ServesHAL_OverOktcp()
		{
			ushort port = FreePort();
			string config = Path.Combine(Path.GetTempPath(), "halr-" + Guid.NewGuid().ToString("N") + ".config");
			File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>"
				+ "<add key=\"SelfHALRemoteTcpPort\" value=\"" + port + "\" /></appSettings></configuration>\n");
			Process host = StartHost("lanvaria.HALRemoteApp.exe", "config=" + config);
			try
			{
				var tcp = new TcpSocketProtocol();
				COkTcpConnection conn = Connect(tcp, port, this);

				tcp.ExecRemoteMethod("Ping", null, conn, true);
				Assert.Equal(false, tcp.ExecRemotePropertyGet("IsStarted", conn));
				tcp.ExecRemoteMethod("StartService", new object[] { "", "" }, conn, true);
				tcp.ExecRemoteMethod("BeginWork", null, conn, true);
				Assert.Equal(true, tcp.ExecRemotePropertyGet("IsStarted", conn));

				var channels = (ChannelDescription[])tcp.ExecRemoteMethod("GetChannelDescription", null, conn, true);
				Assert.Equal(4, channels.Length);
				tcp.ExecRemoteMethod("HookUp", new object[] { channels[2].Address }, conn, true);
				Assert.Equal(true, tcp.ExecRemoteMethod("IsHookUp", new object[] { channels[2].Address }, conn, true));
				Assert.Equal(false, tcp.ExecRemoteMethod("IsHookUp", new object[] { channels[3].Address }, conn, true));
			}
			finally
			{
				Stop(host);
				File.Delete(config);
			}
		}

		string[] m_Attached;
		readonly ManualResetEvent m_AttachedEvent = new ManualResetEvent(false);

		/// <summary>Called back by the phone host when the handset is attached, as on the client's YealinkManager.</summary>
		public void YealinkLogic_DeviceAttached(string name, string speaker, string microphone)
		{
			m_Attached = new[] { name, speaker, microphone };
			m_AttachedEvent.Set();
		}

		/// <summary>
		/// The phone host, started as the client's YealinkManager starts it, opens the Yealink
		/// handset on Start and calls the client back with the attached device.
		/// </summary>
		[Fact]
		public void PhoneHost_StartsHandset_AndReportsItAttached_OverOktcp()
		{
			ushort port = FreePort();
			Process host = StartHost("lanvaria.phonehost.exe", "-console port=" + port);
			try
			{
				var tcp = new TcpSocketProtocol();
				COkTcpConnection conn = Connect(tcp, port, this);
				Assert.Equal(true, tcp.ExecRemoteMethod("Start", new object[] { false }, conn, true));
				Assert.True(m_AttachedEvent.WaitOne(10000));
				Assert.Equal(new[] { "Yealink", "USB Phone Speaker", "USB Phone Microphone" }, m_Attached);
				Assert.Equal("Yealink", tcp.ExecRemotePropertyGet("DeviceName", conn));
			}
			finally
			{
				Stop(host);
			}
		}
	}
}
