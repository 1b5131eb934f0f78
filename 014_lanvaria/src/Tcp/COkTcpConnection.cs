using System;
using System.Collections;
using System.Threading;

using lanvaria.Tcp.Binary;
using lanvaria.Service;
using lanvaria.Tcp.Core;
using lanvaria.Objects;

using lanvaria.LogServer;

#if OK_SERVER
using lanvaria.Net.Core;
#endif

namespace lanvaria.Tcp
{
	public class COkTcpConnection : CBinaryTcpConnection
	{
		public COkTcpConnection() : base()
		{
			this.QueryNum = sm_Random.Next(10000000);
		}

		#region Вспомогательные коллекции
		public Hashtable		QueryCollectors=new Hashtable();  //< query, CDataCollector>
		public Hashtable		ResponseCollectors=new Hashtable(); //< query, CDataCollector>
		public Hashtable		PerformedQueries=new Hashtable(); //<query, querynum>
		public Hashtable		PerformedResponses=new Hashtable(); //<query, querynum>
		public Hashtable		QueryPerformers=new Hashtable(); //<querynum,QueryPerformer>
		public Hashtable		ResponseWaiters=new Hashtable(); //<querynum, mre>
		public Hashtable		SyncWaiters=new Hashtable(); //<querynum, WaitHandle>
		public Hashtable		MethodInfoHash=new Hashtable();
		#endregion

		public object			QueryObject;

		public int				TimeoutWaitResponse;
		public bool				UseArchive;
		static readonly Random					sm_Random = new Random();
	}


	public class CRemoteExecParam
	{
		public EQueryType querytype;
		public COkTcpConnection conn;
		public object[] methodparams;
		public string method="";
		public bool waitresponse= true;
		public bool oneway;
		public int timeoutwaitresponse;
		public byte[] seriaziled;
		public ETcpMsgType msgtype;
		public ThreadedSubscribedQueue tqueue;
	}
}
