using System;
using System.Net;
using System.Threading;
using lanvaria.Tcp;
using lanvaria.VideoConf.Common;
using Xunit;

namespace VideoConf.Tests
{
	public class VideoConfServiceTests
	{
		[Fact]
		public void FacetimeServiceStartsAndAnswersTestConnect()
		{
			using (var host = new ServiceHost("lanvaria.FacetimeService.exe"))
			{
				var tcp = new TcpSocketProtocol();
				COkTcpConnection conn = ServiceHost.Retry(() => tcp.ConnectToServer("127.0.0.1", host.Port, new object()));
				Assert.NotNull(conn);
				Assert.Equal(true, tcp.ExecRemoteMethod("TestConnect", new object[] { Guid.NewGuid(), Guid.NewGuid() }, conn));
				tcp.StopConnection(conn);
			}
		}

		/// <summary>
		/// Two clients join one conference through the video service; video goes from one to the
		/// other through the server's channels, hiding stops it, and mute and exit reach the other.
		/// </summary>
		[Fact]
		public void TwoPeersMeetInAConference()
		{
			using (var host = new ServiceHost("lanvaria.VideoConfService.exe"))
			using (var a = new Peer(host.Port))
			using (var b = new Peer(host.Port))
			{
				string conf = Guid.NewGuid().ToString();
				a.Impl.EnterConference(conf, IPAddress.Loopback);
				Assert.True(ServiceHost.WaitFor(() => a.Has("ok " + conf)), string.Join("; ", a.Events));
				b.Impl.EnterConference(conf, IPAddress.Loopback);
				Assert.True(ServiceHost.WaitFor(() => b.Has("ok " + conf) && b.Has("added " + a.User)), string.Join("; ", b.Events));
				Assert.True(ServiceHost.WaitFor(() => a.Has("added " + b.User)), string.Join("; ", a.Events));

				// a's frames reach b once b's input channel has pinged the server.
				Assert.True(ServiceHost.WaitFor(() => { a.Output.SendFrame(new IntPtr(0x1234)); return b.FrameCount > 0; }));
				Assert.Equal(new IntPtr(0x1234), b.Frames[0]);
				Assert.Equal(0, a.FrameCount);

				b.Impl.SetUserInvisible(a.User.ToString());
				Assert.True(ServiceHost.WaitFor(() =>
				{
					int before = b.FrameCount;
					for (int i = 0; i < 10; i++) { a.Output.SendFrame(new IntPtr(7)); Thread.Sleep(50); }
					return b.FrameCount == before;
				}));
				b.Impl.SetUserVisible(a.User.ToString());
				int seen = b.FrameCount;
				Assert.True(ServiceHost.WaitFor(() => { a.Output.SendFrame(new IntPtr(8)); return b.FrameCount > seen; }));

				b.Impl.Mute();
				Assert.True(ServiceHost.WaitFor(() => a.Has("muted " + b.User)));
				b.Impl.Unmute();
				Assert.True(ServiceHost.WaitFor(() => a.Has("unmuted " + b.User)));

				b.Impl.ExitConference();
				Assert.True(ServiceHost.WaitFor(() => b.Has("exit " + conf)));
				Assert.True(ServiceHost.WaitFor(() => a.Has("removed " + b.User)));
			}
		}

		/// <summary>
		/// A join whose request names no server interface is refused with the server's error text.
		/// </summary>
		[Fact]
		public void EnterWithoutInterfaceFails()
		{
			using (var host = new ServiceHost("lanvaria.VideoConfService.exe"))
			using (var a = new Peer(host.Port))
			{
				string conf = Guid.NewGuid().ToString();
				VConfMessage enter = new VConfMessage();
				enter.UserID = a.User.ToString();
				enter.ConferenceID = conf;
				enter.Request = EVConfMethod.CLI_ENTER_CONF;
				a.Impl.MessageReceived(enter.ToString(), IPAddress.Loopback);
				Assert.True(ServiceHost.WaitFor(() => a.Events.Count > 0));
				Assert.StartsWith("failed ", a.Events[0]);
				Assert.NotEqual("failed ", a.Events[0]);
			}
		}

		/// <summary>
		/// A user who joins a conference is first taken out of the one it is in, and that one's
		/// members are told.
		/// </summary>
		[Fact]
		public void JoiningAnotherConferenceLeavesTheFirst()
		{
			using (var host = new ServiceHost("lanvaria.VideoConfService.exe"))
			using (var a = new Peer(host.Port))
			using (var b = new Peer(host.Port))
			{
				string conf = Guid.NewGuid().ToString();
				a.Impl.EnterConference(conf, IPAddress.Loopback);
				Assert.True(ServiceHost.WaitFor(() => a.Has("ok " + conf)));
				b.Impl.EnterConference(conf, IPAddress.Loopback);
				Assert.True(ServiceHost.WaitFor(() => a.Has("added " + b.User)));

				VConfMessage enter = new VConfMessage();
				enter.UserID = b.User.ToString();
				enter.ConferenceID = Guid.NewGuid().ToString();
				enter.Request = EVConfMethod.ENTER_CONF;
				enter.Params.Add(new VConfHeader("IFACE", "127.0.0.1"));
				b.Send(enter.ConferenceID, enter.ToString());
				Assert.True(ServiceHost.WaitFor(() => a.Has("removed " + b.User)));
			}
		}

		/// <summary>
		/// A user leaves one conference and asks to join another before the leave is answered: the
		/// late answer to the leave does not drop the pending join.
		/// </summary>
		[Fact]
		public void EnteringAnotherConferenceWhileTheExitIsPendingJoinsIt()
		{
			using (var host = new ServiceHost("lanvaria.VideoConfService.exe"))
			using (var a = new Peer(host.Port))
			{
				string first = Guid.NewGuid().ToString();
				string second = Guid.NewGuid().ToString();
				a.Impl.EnterConference(first, IPAddress.Loopback);
				Assert.True(ServiceHost.WaitFor(() => a.Has("ok " + first)), string.Join("; ", a.Events));
				a.Impl.ExitConference();
				a.Impl.EnterConference(second, IPAddress.Loopback);
				Assert.True(ServiceHost.WaitFor(() => a.Has("exit " + first)), string.Join("; ", a.Events));
				Assert.True(ServiceHost.WaitFor(() => a.Has("ok " + second)), string.Join("; ", a.Events));
			}
		}
	}
}
