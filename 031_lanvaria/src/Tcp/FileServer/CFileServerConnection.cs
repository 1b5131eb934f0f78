/*
 * Extends the binary connection with the handler object, owning protocol, remote endpoint and
 * last-message tick that FileServerTCPProtocol.CreateConnection fills in.
 */
using System.Net;

using lanvaria.Service;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp.FileServer
{
	public class CFileServerConnection : CBinaryTcpConnection
	{
		public object               QueryObject;
		public FileServerTCPProtocol ProtoManager;
		public IPEndPoint           RemoteEP;
		public uint                 LastMessageTick;

		public CFileServerConnection()
		{
			QueryNum			= 0;
		}
	}
}
