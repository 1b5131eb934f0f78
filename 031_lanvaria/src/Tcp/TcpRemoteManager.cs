/*
 * Wraps a TcpSocketProtocol for a single remote-control link. StartListener configures and starts
 * listening, the first established connection stops the listener, and SendMessage runs a named
 * method on the first connection and waits for the reply. A ping tick and an exit flag drive
 * IsPingTimeout, and a registered ManualResetEvent is set on Exit or when a connection closes.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace lanvaria.Tcp
{
	public class TcpRemoteManager
	{
		private TcpSocketProtocol		m_TcpManager;
		private int						m_PingTimeout = 90*1000;
		private volatile bool			m_IsExit;
		private volatile uint			m_LastPingTick;
		private ManualResetEvent		m_StopProcess;

		public void StartListener(int port, object handlerObject, Form ownerform)
		{
			m_TcpManager = new TcpSocketProtocol();

			m_TcpManager.ListenerPort           = (ushort)port;
			m_TcpManager.QueryHandlerObject     = handlerObject;
			m_TcpManager.DefaultTimeout         = 0;
			// 255 * 500 = 127500 ms.
			m_TcpManager.TimeoutMaxQueryWaitSync= 255 * 500;

			if (handlerObject is IRemoteProxy)
			{
				(handlerObject as IRemoteProxy).SetManager(this, ownerform);
			}

			m_TcpManager.Silent  = true;
			m_TcpManager.AsyncThreadLimitEnable = false;

			m_TcpManager.ConnectionEstablished  += m_TcpManager_ConnectionEstablished;
			m_TcpManager.ConnectionClosed       += m_TcpManager_ConnectionClosed;
			m_TcpManager.StartListener();
		}

		private void m_TcpManager_ConnectionEstablished(TcpSocketProtocol arg1, COkTcpConnection arg2)
		{
			// Stopping here means no later client is accepted.
			m_TcpManager.StopListener();
		}
		private void m_TcpManager_ConnectionClosed(TcpSocketProtocol arg1, COkTcpConnection arg2)
		{
			// The event is read once into a local, so a concurrent RegisterMyStopEvent cannot
			// change it between the check and Set.
			ManualResetEvent stop = m_StopProcess;
			if (stop!=null)
			{
				stop.Set();
			}
		}

		public object SendMessage(string methodname, ref object[] methodparam)
		{
			if (m_TcpManager != null)
			{
				COkTcpConnection conn = m_TcpManager.GetFirstConnection();
				// Null is returned both when unstarted and when no connection exists.
				if (conn==null) {return null;}

				CRemoteExecParam p    = new CRemoteExecParam();
				p.querytype           = EQueryType.Method;
				p.conn                = conn;
				p.method			  = methodname;
				p.methodparams        = methodparam;
				p.waitresponse        = true;
				p.timeoutwaitresponse = 32767;
				p.oneway              = false;
				p.msgtype             = ETcpMsgType.None;
				p.seriaziled          = null;
				
				return m_TcpManager.ExecRemoteMethod(p);
			}

			return null;
		}

		public void SetPingTimeoutMs(int timeout)
		{
			m_PingTimeout = timeout;
		}
		public bool IsPingTimeout()
		{
			// After Exit this always reports a timeout.
			if (m_IsExit) {return true;}

			// Unsigned subtraction keeps elapsed time right across TickCount wraparound: last
			// 4294967000 and now 296 give 592. Before the first Ping, the last tick is 0.
			uint n = (uint)Environment.TickCount - m_LastPingTick;
			if (n > m_PingTimeout)
			{
				return true;
			}
			return false;
		}
		public void Ping()
		{
			m_LastPingTick = (uint)Environment.TickCount;
		}

		public void RegisterMyStopEvent(ManualResetEvent mre)
		{
			m_StopProcess = mre;
		}

		public void Exit()
		{
			m_IsExit = true;
			if (m_StopProcess!=null)
			{
				m_StopProcess.Set();
			}
		}
	}
}
