using System.Net.Sockets;

namespace lanvaria.Tcp.Binary
{
	/// <summary>
	/// Summary description for CDelayedCloseSocket.
	/// </summary>
	public class CDelayedCloseSocket
	{
		public CDelayedCloseSocket()
		{
		}

		public Socket sock;
		/// <summary>
		/// The tick at which the socket was shut down, for closing it later.
		/// </summary>
		public uint tickshut;
	}
}
