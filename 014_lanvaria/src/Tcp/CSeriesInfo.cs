using System;
using System.Threading;

using lanvaria.Service;

namespace lanvaria.Tcp
{
	public class CSeriesInfo
	{
		public long							serialnum;
		public uint							tickperform;
		public int							iterationsync;
		public volatile uint				ticklastping;
		public volatile bool				queryinprocess;
		public Thread						thread;
		public int							threadid;
		public bool							isaborted;

		public CSeriesInfo()
		{
		}

		public CSeriesInfo(long querynum, uint tick, int iteration)
		{
			this.serialnum = querynum;
			this.tickperform = tick;
			this.iterationsync = iteration;
			this.ticklastping = tick;
			this.queryinprocess = true;
		}
	}

	public class CAsyncThreadParam
	{
		public COkTcpConnection conn;
		public EQueryType querytype;
		public long querynum;
		public int iteration;
		public CDataCollector coll;
		public CSeriesInfo serinfo;
		public byte archivator;
		public ETcpMsgType msgtype;
		public ThreadedSubscribedQueue tqueue;
		public object deserializedinfo;
		public byte priority = 8;
	}


	public class CRemoteAnswerParam
	{
		public COkTcpConnection conn;
		public long querynum;
		public short proto;
		public byte[] serialized;
		public ETcpMsgType msgtype;
		public string method="";
		
	}

	public class CRemoteSyncParam
	{
		public COkTcpConnection conn;
		public long querynum;
		public int iteration;
		public byte[] serialized;
		public ETcpMsgType msgtype;
		public EQueryType querytype =  EQueryType.SyncQueryNormal;
	}
}
