using System;
using lanvaria.VideoConf.Srv;

namespace lanvaria.Service.FaceTime
{
	/// <summary>
	/// Video conference manager that runs the conference server (VideoConfServer) in this process.
	/// Its public methods are the RPC the peers call through the host's TcpSocketProtocol: a client
	/// tests the server with TestConnect, and the conference messages the clients send come in through
	/// FaceTime_SendMessage; the server's own messages go out through VideoConf_SendMessage.
	/// </summary>
	public abstract class FaceTimeManagerLocal
	{
		private readonly VideoConfServer m_VideoConf = new VideoConfServer();
		private readonly bool m_CopyFlagsToHal;

		protected FaceTimeManagerLocal(bool copyFlagsToHal)
		{
			m_CopyFlagsToHal = copyFlagsToHal;
			m_VideoConf.SendMessage += VideoConf_SendMessage;
			Init();
		}

		/// <summary>
		/// Starts the conference server; an empty log path and trace flags leave the HAL's defaults.
		/// </summary>
		public virtual void Init()
		{
			if (!m_VideoConf.Start("", "", m_CopyFlagsToHal))
				LogServer.Log.Write("FaceTime: the video conference HAL did not start");
		}

		public abstract EFacetimeManagerType Type { get; }

		public abstract bool Check();

		protected abstract void VideoConf_SendMessage(string conferenceId, string userId, string message);

		/// <summary>
		/// A client's test of this server before it joins a conference through it.
		/// </summary>
		public bool TestConnect(Guid key, Guid userId)
		{
			return Check();
		}

		/// <summary>
		/// A conference message from a client, relayed by the product server.
		/// </summary>
		public void FaceTime_SendMessage(Guid idconf, string message)
		{
			m_VideoConf.MessageReceived(message, null);
		}
	}
}
