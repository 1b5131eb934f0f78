/*
 * Bundles the arguments of one remote call: the target connection, the method name and parameters,
 * the query and message type, the timeout, the waiting flags and the send priority.
 */
using lanvaria.Service;

namespace lanvaria.Tcp
{
	public class CRemoteExecParam
	{
		public string method = "";
		public EQueryType querytype = EQueryType.WaitResponse;
		public COkTcpConnection conn = null;
		public object[] methodparams = null;
		public bool oneway = false;
		public int timeoutwaitresponse = 0;
		public bool waitresponse = true;
        public int priorityindex = 5;
		public byte[] seriaziled = null;
		public ETcpMsgType msgtype = ETcpMsgType.MSG_QUERY;
		public ThreadedSubscribedQueue tqueue = null;

		public CRemoteExecParam()
		{
		}
	}
}
