using System;
using System.Collections.Generic;
using System.Net;
using lanvaria.Tcp;
using lanvaria.VideoConf.Cli;
using lanvaria.VideoConf.Cli.HALWrapper;

namespace VideoConf.Tests
{
	/// <summary>
	/// One conference client: the client's VideoConfClientImpl joined to the video service over the
	/// project's TCP RPC. The relay the product server does between them is played here: the
	/// client's messages go to FaceTime_SendMessage, and the service's OnServerEvent for this user
	/// comes back into MessageReceived.
	/// </summary>
	public sealed class Peer : IDisposable
	{
		public readonly VideoConfClientImpl Impl = new VideoConfClientImpl();
		public readonly Guid User = Guid.NewGuid();
		public readonly List<string> Events = new List<string>();
		public readonly List<IntPtr> Frames = new List<IntPtr>();
		public HALVideoChannel Output;
		public readonly Dictionary<string, HALVideoChannel> Inputs = new Dictionary<string, HALVideoChannel>();
		private readonly TcpSocketProtocol m_Tcp = new TcpSocketProtocol();
		private readonly COkTcpConnection m_Conn;

		public Peer(ushort port)
		{
			Impl.UserID = User.ToString();
			Impl.SendMessage += (conf, user, msg) => Send(conf, msg);
			Impl.EnterConferenceOk += (conf, channel) => { Output = channel; Add("ok " + conf); };
			Impl.EnterConferenceFailed += (conf, error) => Add("failed " + error);
			Impl.ExitConferenceOk += (conf, error) => Add("exit " + conf);
			Impl.UserAdded += (conf, user, channel) =>
			{
				lock (Events) Inputs[user] = channel;
				channel.FrameReceived += (ch, hbitmap) => { lock (Events) Frames.Add(hbitmap); };
				Add("added " + user);
			};
			Impl.UserRemoved += (conf, user) => Add("removed " + user);
			Impl.UserMuted += (conf, user) => Add("muted " + user);
			Impl.UserUnmuted += (conf, user) => Add("unmuted " + user);
			Impl.Error += error => Add("error " + error);
			m_Conn = ServiceHost.Retry(() => m_Tcp.ConnectToServer("127.0.0.1", port, new Callback(this)));
			Impl.Start("", "", false);
		}

		/// <summary>
		/// Sends a message to the service as this client's relay would.
		/// </summary>
		public void Send(string conferenceId, string message)
		{
			m_Tcp.ExecRemoteMethod_OneWay("FaceTime_SendMessage", new object[] { new Guid(conferenceId), message }, m_Conn);
		}

		public bool Has(string ev)
		{
			lock (Events) return Events.Contains(ev);
		}

		public int FrameCount
		{
			get { lock (Events) return Frames.Count; }
		}

		private void Add(string ev)
		{
			lock (Events) Events.Add(ev);
		}

		public void Dispose()
		{
			Impl.Stop();
			m_Tcp.StopConnection(m_Conn);
		}

		/// <summary>
		/// The client side's handler object, called back by the service.
		/// </summary>
		public class Callback
		{
			private readonly Peer m_Peer;

			public Callback(Peer peer) { m_Peer = peer; }

			public void OnServerEvent(string conferenceId, string userId, string message)
			{
				if (userId == m_Peer.User.ToString())
					m_Peer.Impl.MessageReceived(message, IPAddress.Loopback);
			}
		}
	}
}
