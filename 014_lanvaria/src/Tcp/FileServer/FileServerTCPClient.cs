/*
 * Client-side protocol subclass that turns the TCP write flag off, turns every logging flag on,
 * ignores timer ticks, and passes each synced packet's parameters to its own OnIncomingMessage
 * event.
 */
using System.Net.Sockets;
using System.IO.Compression;
using System.Xml.Serialization;
using lanvaria.Objects;

namespace lanvaria.Tcp.FileServer
{
	public class FileServerTCPClient : FileServerTCPProtocol
	{
		public FileServerTCPClient()
		{
			m_AllowWriteTcp = false;
			m_LogDebug = true;
			m_LogListener = true;
			m_LogTransport = true;
			m_LogPackets = true;
		}

		~FileServerTCPClient()
		{
		}

		/// <summary>
		/// Declared with new, so this event hides the base one; only GotPacketSync raises it.
		/// </summary>
		public new event CommonHandler OnIncomingMessage;

		protected override void Timer_Tick() 
		{
		}

		protected override void GotPacketSync(object[] param)
		{
            // With no subscribers the packet parameters are dropped.
            if (OnIncomingMessage != null)
                OnIncomingMessage(param);
		}
	}
}
