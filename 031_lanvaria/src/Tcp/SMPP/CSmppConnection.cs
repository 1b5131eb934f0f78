/*
 * Extends the binary TCP connection with SMPP login data, its session, the protocol manager that
 * sends its packets and the remote endpoint. QueryNum starts at zero and feeds the sequence
 * numbers of requests.
 */
using lanvaria.Objects;

namespace lanvaria.Tcp.SMPP
{
	public class CSmppConnection : lanvaria.Tcp.Binary.CBinaryTcpConnection
	{
		public CSmppConnectionInfo ConnectionInfo;
		public object QueryObject;
		public System.Collections.Hashtable MethodInfoHash = new System.Collections.Hashtable();

		public int TimeoutWaitResponse;
		public CSmppSession Session;
		public SMPProtocol ProtoManager;
		public System.Net.IPEndPoint RemoteEP;

		public CSmppConnection()
		{
			this.QueryNum = 0;
		}
	}
}
