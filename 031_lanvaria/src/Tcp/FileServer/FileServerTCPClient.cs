/*
 * Client-side file-server protocol that sets m_AllowWriteTcp to false, turns on debug, listener,
 * transport and packet logging, and passes each received {connection, body} array to
 * OnIncomingMessage.
 */
#region using

using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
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
	public class FileServerTCPClient : FileServerTCPProtocol
	{
		public FileServerTCPClient()
		{
			m_AllowWriteTcp = false;

			m_LogDebug      = true;
			m_LogListener   = true;
			m_LogTransport  = true;
			m_LogPackets    = true;
		}
		~FileServerTCPClient()
		{
		}

		public event CommonHandler OnIncomingMessage;

		protected override void Timer_Tick()
		{
			int tick = Environment.TickCount;
		}
		protected override void GotPacketSync(object[] param)
		{
			// With no subscriber the message is dropped.
			if (OnIncomingMessage!=null) { OnIncomingMessage(param); }
		}
	}
}
