/*
 * Accepts TCP connections on a configured address and port on a background thread and hands each
 * socket to HandleClientConnInvoker, on a new thread when HandleAsync is set. Start launches
 * ListenerThreadFunc, which retries binding every five seconds until it succeeds or Stop clears
 * m_Running, then listens and accepts in a loop. m_StartEvent is set once listening begins, and
 * Stop closes the listening socket only after ApiEvent.WaitForEventCtrl on that event returns
 * true.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lanvaria.Service;
using lanvaria.Objects.Static;
using lanvaria.LogServer;
using System.Windows.Forms;

namespace lanvaria.Tcp
{
	public class TcpSocketListener
	{
		/// <summary>
		/// Volatile because Stop clears it from another thread while both loops in
		/// ListenerThreadFunc poll it.
		/// </summary>
		private volatile bool m_Running;
		private Socket m_ListenerSocket = null;
		private ManualResetEvent m_StartEvent;
		private IPAddress m_IpInterface = IPAddress.Any;
		private volatile int m_LocalPort;
		private HandleClientTcpConnectionInvoker m_HandleClientConnInvoker = null;
		private string m_Name = "";

		private bool m_HandleAsync = true;

		public TcpSocketListener()
		{
			m_StartEvent = ResourceCounter.CreateEvent(false);
		}

		public int LocalPort
		{
			set { m_LocalPort = value; }
			get { return m_LocalPort; }
		}

		public IPAddress IpInterface
		{
			set { m_IpInterface = (IPAddress)value; }
			get { return m_IpInterface; }
		}

		public string Name
		{
			set { m_Name = value; }
			get { return m_Name; }
		}

		public HandleClientTcpConnectionInvoker HandleClientConnInvoker
		{
			get { return m_HandleClientConnInvoker; }
			set { m_HandleClientConnInvoker = value; }
		}

		public bool HandleAsync
		{
			get { return m_HandleAsync; }
			set { m_HandleAsync = value; }
		}

		public bool IsRunning
		{
			get { return m_Running; }
		}

		public void Start()
		{
			// Set before the thread starts so the bind loop runs; Reset clears a signal from an
			// earlier run that Stop would otherwise see.
			m_Running = true;
			m_StartEvent.Reset();
			ResourceCounter.StartThread(new ThreadStart(ListenerThreadFunc));
		}

		public void Stop()
		{
			if (!m_Running)
				return;
			m_Running = false;

			TcpLog.Write(string.Format("TCP {0}. Wait for can stop...", m_Name));

			if (ApiEvent.WaitForEventCtrl(m_StartEvent, 10000))
			{
				TcpLog.Write(string.Format("TCP {0}. Stopping...", m_Name));
				if (m_ListenerSocket != null)
					m_ListenerSocket.Close();
			}
		}

		public void ListenerThreadFunc()
		{
			Socket listeningSocket = null;
			try
			{
				bool bBinded = false;
				while (!bBinded && m_Running)
				{
					try
					{
						listeningSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						IPEndPoint localEP = new IPEndPoint(m_IpInterface, m_LocalPort);

						listeningSocket.Bind(localEP);
						bBinded = true;
					}
					catch (Exception e)
					{
						TcpLog.Write(string.Format("TCP {0}. Listener bind exception on {1}:{2}! {3}", m_Name, m_IpInterface, m_LocalPort, e.ToString()));
						listeningSocket.Close();
						listeningSocket = null;
						// Nothing sets the event during the bind loop, so this acts as a
						// five-second pause before the next bind attempt.
						m_StartEvent.WaitOne(5000);
					} // catch
				} // while
				if (listeningSocket != null)
					m_ListenerSocket = listeningSocket;

				TcpLog.Write(string.Format("TCP {0}. Listener started on {1}:{2}!", m_Name, m_IpInterface, m_LocalPort));
				// Returns without listening when Stop has cleared m_Running.
				if (!m_Running || !bBinded)
					return;

				if (listeningSocket != null)
					listeningSocket.Listen(100);
				m_StartEvent.Set();
				// Each pass blocks in Accept; closing the socket from Stop makes Accept throw a
				// SocketException, caught below, which ends the loop.
				while (m_Running)
				{
					// hangs here until a connection is made
					Socket sockclient = listeningSocket.Accept();
					TcpLog.Write(string.Format("TCP {0}. Connected {1}", m_Name, sockclient.RemoteEndPoint.ToString()));

					if (m_HandleAsync)
						HandleClientConnectionAsync(sockclient);
					else
						HandleClientConnectionSync(sockclient);
				} // while
			} // try
			catch (SocketException e)
			{
				TcpLog.Write(string.Format("TCP {0}. SocketException on {1}:{2}. {3}", m_Name, m_IpInterface, m_LocalPort, e.ToString()));
			}
			TcpLog.Write(string.Format("TCP {0}. Listener {1}:{2} exited!", m_Name, m_IpInterface, m_LocalPort));
			try
			{
				if (listeningSocket != null)
					listeningSocket.Close();
			}
			catch (Exception e)
			{
				TcpLog.Write(e.ToString());
			}
		}

		private void HandleClientConnectionAsync(Socket sockclient)
		{
			// Each client runs on its own thread, so a slow handler does not hold up the next
			// Accept.
			SockInvoker convHandler = new SockInvoker(HandleClientConnectionSync);
			ResourceCounter.StartThread(convHandler, new object[] { sockclient });
		}

		private void HandleClientConnectionSync(Socket sockclient)
		{
			if (m_HandleClientConnInvoker != null)
				m_HandleClientConnInvoker.Invoke(sockclient);
		}
	}
}
