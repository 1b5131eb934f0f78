/*
 * Adds file-server state to a binary TCP connection: the query object, protocol manager, remote
 * endpoint and last message tick, with QueryNum starting at zero.
 */
using System.Net.Sockets;
using System.Net;
using lanvaria.Service;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp.FileServer
{
	public class CFileServerConnection: CBinaryTcpConnection
	{
		public object					QueryObject;
		public FileServerTCPProtocol	ProtoManager;
		public IPEndPoint				RemoteEP;
		public uint						LastMessageTick;
		public CFileServerConnection()
		{
			this.QueryNum = 0;
		}
	}
}
