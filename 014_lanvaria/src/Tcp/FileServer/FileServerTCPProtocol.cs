/*
 * Frames binary file-server packets over TCP and hands each received packet to a worker queue. A
 * 20-byte header begins with a two-byte marker and a length field counting header plus body.
 * CheckHeader derives the body size from that length, and Send builds the same layout. Each packet
 * is wrapped with its connection and passed through GotPacketInReaderThread into one of two
 * queues. Both queues deliver to OnIncomingMessageQueueFunc, which calls GotPacketSync for
 * subclasses to handle. The constructor must set the limit name and count before InitTQueue,
 * because the queue setup reads them.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Log;

using lanvaria.Tcp.Binary;

using System.Windows.Forms;
using lanvaria.Crypt;

namespace lanvaria.Tcp.FileServer
{
	public class FileServerTCPProtocol : lanvaria.Tcp.Binary.BinaryTcpProtocol
	{
		#region filed
		protected object m_QueryHandlerObject = null;

		protected bool m_AsyncThreadLimitEnable = false;
		protected int m_AsyncThreadLimitCount = 0;
		protected string m_AsyncThreadLimitName = "";
		protected bool m_AsyncPerformance = true;
		
		/// <summary>
		/// Holds every subscribed queue so that UpdateLimitName can relabel them together;
		/// InitTQueue fills it with only the normal queue.
		/// </summary>
		private ThreadedSubscribedQueue[] m_QueueTs = new ThreadedSubscribedQueue[0];
		private ThreadedSubscribedQueue m_QueueTNormal;
		private ThreadedQueue m_MessageQueue;
		
		#endregion

		#region ctor
		public FileServerTCPProtocol()
			:
			base()
		{
            this.m_ConfigS = "FSTCP";
            this.m_PacketHeaderSize = 20;

			// Defaults to 100 when the setting is absent. Any value of zero or below disables the
			// limit, and UpdateMaxThreadCount then uses 1000 threads.
			int AsyncThreadLimit = Utils.IsNullInt(lanvaria.Classes.AppConfiguration.AppSettings[m_ConfigS + "_ThreadCountLimit"], 100);
			this.m_AsyncThreadLimitEnable = (AsyncThreadLimit > 0);
			this.m_AsyncThreadLimitName = m_ConfigS;
			this.m_AsyncThreadLimitCount = AsyncThreadLimit;

			this.InitTQueue();
		}

		~FileServerTCPProtocol()
		{
		}
		#endregion

		protected override bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize)
		{
			// The length is stored as header plus body, so 20 is subtracted from it. For example,
			// a stored length of 120 gives a body size of 100.
			if(headerbytes.Length < m_PacketHeaderSize/*20*/) return false;
			ushort code = BitConverter.ToUInt16(headerbytes, 0);
			switch(code)
			{
				// Short form: a two-byte total length at offset 2, so packets can be at most 65535
				// bytes.
				case 0xFFFF:
					bodysize = BitConverter.ToUInt16(headerbytes, 2) - m_PacketHeaderSize;
					if(bodysize >= 0 && bodysize <  0xFFFF) return true;
					break;
				// Long form: a four-byte total length at offset 2. Send writes the bytes FF FE,
				// which BitConverter reads as 0xFEFF on a little-endian machine.
				case 0xFFFE:
				case 0xFEFF:
					bodysize = BitConverter.ToInt32(headerbytes, 2) - m_PacketHeaderSize;
					if(bodysize >= 0 && bodysize < Int32.MaxValue) return true;
					break;
			}
			return false;
		}

        protected override void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
		{
            GotPacketInReaderThread(conn, threadinfo, header, body);
		}

        protected override void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
		{
            GotPacketInReaderThread(conn, threadinfo, header, body);
		}




		protected override void TcpConnectionFunc(Socket sock)
		{
			// A handler that implements ITcpConnectionFabrique builds a separate handler for each
			// socket, keyed by its handle. Any other handler is passed on as it is.
			object queryhandler = m_QueryHandlerObject;
			ITcpConnectionFabrique fabrique = m_QueryHandlerObject as ITcpConnectionFabrique;
			if (fabrique != null)
			{
				queryhandler = fabrique.CreateObject(sock.Handle.ToInt32());
			}
			CBinaryTcpConnection conn = this.StartHandleConnection(sock, false, null, queryhandler);
			// If the connection could not be started, a disposable handler is disposed here,
			// because no connection holds it.
			if (conn == null && queryhandler is IDisposable)
			{
				((IDisposable)queryhandler).Dispose();
			}
		}

        protected override CBinaryTcpConnection CreateConnection(Socket sock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler)
		{
			CFileServerConnection conn = new CFileServerConnection();
			conn.QueryObject = queryhandler;
			conn.ProtoManager = this;
			conn.RemoteEP = sock.RemoteEndPoint as IPEndPoint;
			conn.sock = sock;
			conn.IsMyConnection = myconnection;
			conn.LastMessageTick = (uint)Environment.TickCount;
			return conn;
		}

		public bool Send(CFileServerConnection conn, byte[] data)
		{
			byte[] pack = new byte[this.m_PacketHeaderSize + data.Length];
			// Packets longer than 65535 bytes use the four-byte length form. For example, 70000
			// data bytes give a total of 70020, which takes the long form. 100 data bytes give a
			// total of 120, which fits the short form.
			if (pack.Length > 0xFFFF)
			{
				pack[0] = 0xFF;
				pack[1] = 0xFE;
				byte[] lenb = BitConverter.GetBytes(pack.Length);
				Array.Copy(lenb, 0, pack, 2, lenb.Length);
				// Header bytes beyond the marker and the length field stay zero.
				Array.Copy(data, 0, pack, 20, data.Length);
			}
			else
			{
				pack[0] = 0xFF;
				pack[1] = 0xFF;
				byte[] lenb = BitConverter.GetBytes((ushort)pack.Length);
				Array.Copy(lenb, 0, pack, 2, lenb.Length);
				Array.Copy(data, 0, pack, 20, data.Length);
			}
			return this.SendPacket(conn, pack);
		}

		/// <summary>
		/// Sends the bytes exactly as given, without adding a header; the caller must already have
		/// framed them.
		/// </summary>
		public bool SendRaw(CFileServerConnection conn, byte[] data)
		{
			return this.SendPacket(conn, data);
		}

		protected virtual void Timer_Tick()
		{
			uint CurrentTick = (uint)Environment.TickCount;
		}

		#region prop
		public bool AsyncPerformance
		{
			get { return this.m_AsyncPerformance; }
			set { this.m_AsyncPerformance = value; }
		}
		#endregion
		#region TQueue methods
		private void InitTQueue()
		{
			lanvaria.Objects.MethodInvokerObject del = new lanvaria.Objects.MethodInvokerObject(this.OnIncomingMessageQueueFunc);
			m_MessageQueue = new ThreadedQueue(del);
			m_MessageQueue.SetLogInfo("FSTcp", "", false);

			// Both queues deliver to the same handler, so the processing path does not depend on
			// AsyncPerformance.
			this.m_QueueTNormal = new ThreadedSubscribedQueue(1000, false);
			m_QueueTNormal.SetLogInfo(string.Format("FSTcp:{0}", this.m_AsyncThreadLimitName), "Normal", false);
			this.m_QueueTNormal.tPriority = ThreadPriority.Normal;
			this.m_QueueTNormal.Subscribe(Guid.Empty, new lanvaria.Objects.MethodInvokerObject(this.OnIncomingMessageQueueFunc));

			this.m_QueueTs = new ThreadedSubscribedQueue[1] { this.m_QueueTNormal };

			UpdateLimitName();
			UpdateMaxThreadCount();
		}
		private void UpdateLimitName()
		{
			for (int i = 0; i < m_QueueTs.Length; i++)
			{
				ThreadedSubscribedQueue tsq = m_QueueTs[i];
				tsq.SetLogInfo(string.Format("FSTcp:{0}", this.m_AsyncThreadLimitName), tsq.Name, tsq.DoLogThreads);
			}
		}
		private void UpdateMaxThreadCount()
		{
			if (m_AsyncThreadLimitEnable)
				m_QueueTNormal.SetMaxThreadCount(this.m_AsyncThreadLimitCount);
			else
				m_QueueTNormal.SetMaxThreadCount(1000);
		}

        protected virtual void GotPacketInReaderThread(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
		{
			// The header is dropped here; only the connection and the body reach GotPacketSync, as
			// this two-element array.
			object[] asynparams = new object[] { conn, body };
			// When true, packets go to the subscribed queue, whose thread count is capped by
			// UpdateMaxThreadCount. When false, they go to the plain message queue.
			if (this.m_AsyncPerformance)
			{
				this.m_QueueTNormal.RegisterMessageFor(Guid.Empty, asynparams);
			}
			else
			{
				this.m_MessageQueue.RegisterMessage(asynparams);
			}
		}

		//async call for Got packet
		protected virtual void OnIncomingMessageQueueFunc(object message)
		{
			object[] aparams = message as object[];
			this.GotPacketSync(aparams);
		}
		#endregion
		
		//This method is called Async by OnIncomingMessageQueueFunc. If you have to pipe params use object[] message to pipe 
		//from GotPacket -> OnIncomingMessageQueueFunc -> Here
		protected virtual void GotPacketSync(object[] param)
		{
		}
	}
}
