// Stand-in for the product's telephony server: the calls of the client's phone panel (023): the
// files the other side of a call sends into its chain. The server receives them from telephony
// (here ReceiveChainFile stands for it) and tells the user's clients (FileReceived); this one keeps
// the chains' files in memory, gives them for download and keeps the client's deletions and aborted
// downloads.
// The video conference: the server hands out the video conference service (lanvaria.VideoConfService,
// settings VideoConfServerAddress/VideoConfServerPort) and relays the conference messages between the
// clients and that service: a client's message goes on to the service, the service's message for a
// user goes to that user's clients (FaceTimeUserOut).
using System;
using System.Collections.Generic;
using System.Net;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Tcp;

namespace lanvaria.ServerStandIn
{
	public partial class StandInServer
	{
		/// <summary>The files of each call chain, by name, and the content of each.</summary>
		private readonly Dictionary<Guid, Dictionary<string, CIncomingStreamData>> m_ChainFiles = new Dictionary<Guid, Dictionary<string, CIncomingStreamData>>();
		private readonly Dictionary<CIncomingStreamData, byte[]> m_ChainFileBytes = new Dictionary<CIncomingStreamData, byte[]>();

		/// <summary>
		/// A file the other side of a user's call sent into the call's chain (as telephony brings it
		/// to the server): kept, and told to the user's clients (FileReceived, its stream data).
		/// </summary>
		public CIncomingStreamData ReceiveChainFile(Guid user, Guid idchain, string filename, byte[] bytes)
		{
			CIncomingStreamData f = new CIncomingStreamData() { idchain = idchain, filename = filename, filesize = bytes.Length, loadedsize = bytes.Length, isfinished = true };
			Session[] sessions;
			lock (m_Lock)
			{
				Dictionary<string, CIncomingStreamData> files;
				if (!m_ChainFiles.TryGetValue(idchain, out files)) m_ChainFiles[idchain] = files = new Dictionary<string, CIncomingStreamData>();
				files[filename] = f;
				m_ChainFileBytes[f] = bytes;
				sessions = m_Sessions.FindAll(s => s.User.ID == user).ToArray();
			}
			foreach (Session s in sessions) s.Post(EMessageFromServerToClient.FileReceived, new object[] { f });
			return f;
		}

		/// <summary>A file of the chain for download: null when there is none; empty (Size 0) when the client's copy has its MD5.</summary>
		public CFileData ChainFile(Guid idchain, string filename, string md5)
		{
			byte[] bytes;
			lock (m_Lock)
			{
				Dictionary<string, CIncomingStreamData> files;
				CIncomingStreamData f;
				if (!m_ChainFiles.TryGetValue(idchain, out files) || !files.TryGetValue(filename, out f) || !m_ChainFileBytes.TryGetValue(f, out bytes)) return null;
			}
			using (System.Security.Cryptography.MD5 hash = System.Security.Cryptography.MD5.Create())
				if (BitConverter.ToString(hash.ComputeHash(bytes)).Replace("-", "") == md5)
					return new CFileData() { Name = filename, Location = filename, LastWrite = DateTime.Now };
			return new CFileData() { Name = filename, Location = filename, LastWrite = DateTime.Now, Bytes = bytes, Size = bytes.Length };
		}

		/// <summary>Drops a file from the chain; with abort only one still coming in.</summary>
		public void RemoveChainFile(Guid idchain, string filename, bool abort)
		{
			lock (m_Lock)
			{
				Dictionary<string, CIncomingStreamData> files;
				CIncomingStreamData f;
				if (!m_ChainFiles.TryGetValue(idchain, out files) || !files.TryGetValue(filename, out f)) return;
				if (abort && f.isfinished) return;
				files.Remove(filename);
				m_ChainFileBytes.Remove(f);
			}
		}
	}

	public partial class StandInServer
	{
		private readonly TcpSocketProtocol m_VideoTcp = new TcpSocketProtocol();
		private COkTcpConnection m_VideoConn;

		/// <summary>The video conference service handed out to the clients; none when not set.</summary>
		public IPEndPoint VideoConfServer { get; set; } = ReadVideoConfServer();

		private static IPEndPoint ReadVideoConfServer()
		{
			string address = AppConfiguration.AppSettings["VideoConfServerAddress"];
			if (String.IsNullOrEmpty(address)) return null;
			return new IPEndPoint(IPAddress.Parse(address), Utils.IsNullInt(AppConfiguration.AppSettings["VideoConfServerPort"], 4089));
		}

		/// <summary>Sends a client's conference message on to the video service, connecting to it first if need be.</summary>
		public void SendToVideoConf(Guid idconf, string message)
		{
			COkTcpConnection conn;
			lock (m_VideoTcp)
			{
				if (m_VideoConn == null || !m_VideoTcp.GetConnections().Contains(m_VideoConn))
					m_VideoConn = VideoConfServer == null ? null
						: m_VideoTcp.ConnectToServer(VideoConfServer.Address.ToString(), (ushort)VideoConfServer.Port, new VideoConfLink(this));
				conn = m_VideoConn;
			}
			// With no service to reach, the message goes nowhere (the client's conference fails on its own test of the server).
			if (conn != null) m_VideoTcp.ExecRemoteMethod_OneWay("FaceTime_SendMessage", new object[] { idconf, message }, conn);
		}

		/// <summary>A message of the video service for a user: to each of the user's clients.</summary>
		public void VideoConfToUser(Guid user, string message)
		{
			Session[] sessions;
			lock (m_Lock) sessions = m_Sessions.FindAll(s => s.User.ID == user).ToArray();
			foreach (Session s in sessions) s.Post(EMessageFromServerToClient.FaceTimeUserOut, new object[] { message });
		}
	}

	/// <summary>The server's side of its connection to the video service, which calls it back.</summary>
	public class VideoConfLink
	{
		private readonly StandInServer m_Server;

		public VideoConfLink(StandInServer server)
		{
			m_Server = server;
		}

		public void OnServerEvent(string conferenceId, string userId, string message)
		{
			m_Server.VideoConfToUser(new Guid(userId), message);
		}
	}

	public partial class ClientHandler
	{
		public void IncomingFiles_Delete(Guid idchain, string filename)
		{
			RequireLogin();
			Server.RemoveChainFile(idchain, filename, false);
		}

		public void IncomingFiles_AbortDownload(Guid idchain, string filename)
		{
			RequireLogin();
			Server.RemoveChainFile(idchain, filename, true);
		}
	}
}
