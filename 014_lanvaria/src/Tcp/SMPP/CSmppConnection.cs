/*
 * Extends CBinaryTcpConnection with SMPP-specific data: connection settings, the query object, the
 * response timeout, session, protocol manager, remote endpoint and a hashtable.
 */
using System.Collections;
using System.Net;
using lanvaria.Objects;
using System.Net.Sockets;

using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp.SMPP
{
	public class CSmppConnection : CBinaryTcpConnection
	{
		public CSmppConnectionInfo ConnectionInfo;

		/// <summary>
		/// Объект запроса
		/// </summary>
		public object QueryObject;

		/// <summary>
		/// Таймаут ожидания ответа
		/// </summary>
		public int TimeoutWaitResponse;

		public CSmppSession Session;

		public SMPProtocol ProtoManager;

		public System.Net.IPEndPoint RemoteEP;

		public Hashtable MethodInfoHash = new Hashtable();

		public CSmppConnection()
		{
			// QueryNum is inherited from the base class; each new connection starts it at zero.
			QueryNum = 0;
		}
	}
}
