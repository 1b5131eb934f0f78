/*
 * Frames and dispatches file-server packets on top of BinaryTcpProtocol. Each packet has a 20-byte
 * header whose first two bytes pick a 16-bit or 32-bit total length; CheckHeader turns that into a
 * body size and Send writes the matching header. Accepted sockets pass through TcpConnectionFunc,
 * which may create a handler object per connection, and CreateConnection builds the
 * CFileServerConnection. Every received packet becomes a {connection, body} array, queued to a
 * thread-limited subscribed queue or a plain ThreadedQueue depending on AsyncPerformance; both end
 * in OnIncomingMessageQueueFunc and GotPacketSync, which derived classes override.
 */
#region using

using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Management;
using System.ServiceProcess;
using Microsoft.Win32;

using lanvaria.Service;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Tcp.Binary;

#endregion
namespace lanvaria.Tcp.FileServer
{
	public class FileServerTCPProtocol : BinaryTcpProtocol
	{
		protected object m_QueryHandlerObject;

		protected bool m_AsyncThreadLimitEnable;
		protected string m_AsyncThreadLimitName = "";
		protected int m_AsyncThreadLimitCount;

		protected bool m_AsyncPerformance = true;

		private ThreadedSubscribedQueue       m_QueueTNormal;
		private ThreadedSubscribedQueue[] m_QueueTs = new ThreadedSubscribedQueue[0];

		private ThreadedQueue m_MessageQueue;

		public FileServerTCPProtocol()
		{
			m_ConfigS		 = "FSTCP";
			m_PacketHeaderSize = 20;

			// 100 is the fallback passed to Utils.IsNullInt for the "FSTCP_ThreadCountLimit"
			// setting; a value of 0 or less disables the limit, and UpdateMaxThreadCount then uses
			// 1000.
			int nThreadCount = Utils.IsNullInt(AppConfiguration.AppSettings[m_ConfigS + "_ThreadCountLimit"], 100);
			m_AsyncThreadLimitEnable = nThreadCount > 0;
			m_AsyncThreadLimitName   = m_ConfigS;
			m_AsyncThreadLimitCount  = nThreadCount;

			// Must run after the limit fields are set, because it applies them to the queue.
			InitTQueue();
		}
		~FileServerTCPProtocol()
		{
		}
		protected override bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize)
		{
			// Rejecting short headers first keeps the BitConverter reads below inside the array.
			if (headerbytes.Length < m_PacketHeaderSize)
			{
				return false;
			}

			// BitConverter reads in machine byte order; on little-endian, the bytes FF FE that
			// Send writes for long packets read as 0xFEFF, and FE FF read as 0xfffe.
			UInt16 pckt = System.BitConverter.ToUInt16(headerbytes, 0);
			switch (pckt)
			{
				case 0xffff:
					// The length field includes the header: a total of 120 gives a body of 100,
					// and a total under 20 goes negative and is rejected.
					bodysize = System.BitConverter.ToUInt16(headerbytes, 2) - m_PacketHeaderSize;
					return bodysize >= 0 && bodysize < 0xffff;

				case 0xfffe:
				case 0xFEFF:
					// Same rule with a signed 32-bit total read from offsets 2 to 5.
					bodysize = System.BitConverter.ToInt32(headerbytes, 2) - m_PacketHeaderSize;
					return bodysize >= 0 && bodysize < 0x7fffffff;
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

		protected override void TcpConnectionFunc(TcpSocketListener sender, ISocketLike isock)
		{
			object oObj = m_QueryHandlerObject;

			// With a factory, each connection gets its own object built from the socket handle and
			// remote endpoint; otherwise every connection shares m_QueryHandlerObject.
			ITcpConnectionFabrique ihandler = m_QueryHandlerObject as ITcpConnectionFabrique;
			if (ihandler != null)
			{
				int n = isock.Handle.ToInt32();
				oObj = ihandler.CreateObject(n, isock.RemoteEndPoint as IPEndPoint);
			}
			
			CBinaryTcpConnection conn_ = StartHandleConnection(isock, false, null, oObj, null);

			// When StartHandleConnection returns null, the handler object is disposed if it is
			// IDisposable, including the shared object when no factory is set.
			if (conn_ == null && oObj is IDisposable)
			{
				(oObj as IDisposable).Dispose();
			}
		}

		protected override CBinaryTcpConnection CreateConnection(ISocketLike isock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler, object stateobj)
		{
			CFileServerConnection conn_ = new CFileServerConnection();

			conn_.QueryObject           = queryhandler;
			conn_.ProtoManager          = this;
			conn_.RemoteEP              = isock.RemoteEndPoint as IPEndPoint;
			conn_.UnderlyingSocket      = isock;
			conn_.IsMyConnection        = myconnection;
			conn_.LastMessageTick       = (uint)Environment.TickCount;

			return conn_;
		}

		public bool Send(CFileServerConnection conn, byte[] data)
		{
			// Example: a 100-byte payload gives 120 bytes with FF FF and 120 as a ushort at offset
			// 2; from a 65516-byte payload upward the total exceeds 65535, so FF FE and a 4-byte
			// length are used. Bytes 4 or 6 through 19 stay zero.
			byte[] datas = new byte[m_PacketHeaderSize + data.Length];

			if (datas.Length > 65535)
			{
				datas[0] = 0xff;
				datas[1] = 0xfe;

				byte[] len = System.BitConverter.GetBytes(datas.Length);
				Array.Copy(len, 0, datas, 2, len.Length);

				Array.Copy(data, 0, datas, m_PacketHeaderSize, data.Length);
			}
			else
			{
				datas[0] = 0xff;
				datas[1] = 0xff;

				byte[] len = System.BitConverter.GetBytes((ushort)datas.Length);
				Array.Copy(len, 0, datas, 2, len.Length);

				Array.Copy(data, 0, datas, m_PacketHeaderSize, data.Length);
			}

			return SendPacket(conn, datas);
		}
		/// <summary>
		/// Sends the bytes unchanged, so the caller must supply the full header.
		/// </summary>
		public bool SendRaw(CFileServerConnection conn, byte[] data)
		{
			return SendPacket(conn, data);
		}

		/// <summary>
		/// Read for each packet in GotPacketInReaderThread, so a change applies to packets received
		/// afterwards.
		/// </summary>
		public bool AsyncPerformance
		{
			get { return m_AsyncPerformance; }
			set { m_AsyncPerformance = value; }
		}

		#region protocol

		/// <summary> Инициализация потоков очередей </summary>
		private void InitTQueue()
		{
			MethodInvokerObject cb = new MethodInvokerObject(OnIncomingMessageQueueFunc);
			m_MessageQueue = new ThreadedQueue(cb);
			m_MessageQueue.SetLogInfo("FSTcp", "", false);

			//& Обработчики сообщений
			m_QueueTNormal  = new ThreadedSubscribedQueue(1000, false);
			m_QueueTNormal.SetLogInfo(string.Format("FSTcp:{0}", m_AsyncThreadLimitName), "Normal", false);
			m_QueueTNormal.tPriority = ThreadPriority.Normal;
			// Subscribed under Guid.Empty, the key GotPacketInReaderThread posts to.
			m_QueueTNormal.Subscribe(Guid.Empty, new MethodInvokerObject(OnIncomingMessageQueueFunc));

			// Holds only the normal queue; UpdateLimitName walks this array.
			m_QueueTs = new ThreadedSubscribedQueue[] 
			{
				m_QueueTNormal, 
			};

			UpdateLimitName();
			UpdateMaxThreadCount();
		}
		private void UpdateLimitName()
		{
			for (int i = 0; i < m_QueueTs.Length; i++)
			{
				ThreadedSubscribedQueue q = m_QueueTs[i];
				// Re-applies the log prefix while keeping each queue's own name and thread-logging
				// flag.
				q.SetLogInfo(String.Format("FSTcp:{0}", m_AsyncThreadLimitName), q.Name, q.DoLogThreads);
			}
		}
		private void UpdateMaxThreadCount()
		{
			if (m_AsyncThreadLimitEnable)
			{
				m_QueueTNormal.SetMaxThreadCount(m_AsyncThreadLimitCount);
			}
			else
			{
				m_QueueTNormal.SetMaxThreadCount(1000);
			}
		}
		protected virtual void GotPacketInReaderThread(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
		{
			// The header is dropped; only the connection and body reach handlers.
			object[] message = new object[] {conn, body};

			if (m_AsyncPerformance)
			{			
				m_QueueTNormal.RegisterMessageFor(Guid.Empty, message);
			}
			else
			{
				m_MessageQueue.RegisterMessage(message);
			}
		}
		protected virtual void OnIncomingMessageQueueFunc(object message)
		{
			// Expects the {connection, body} array; any other object arrives as null.
			object[] params_ = message as object[];

			GotPacketSync(params_);
		}
		protected virtual void GotPacketSync(object[] param)
		{
		}

		#endregion
		protected virtual void Timer_Tick()
		{
			int tick = Environment.TickCount;
		}
	}
}
