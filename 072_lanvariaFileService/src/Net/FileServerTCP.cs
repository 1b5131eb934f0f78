/*
 * Acts as the TCP front end of the file server. It filters incoming connections by an optional
 * address whitelist read from configuration, and forwards each received packet, with its
 * connection, to FileServer.IncomingMessage.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using System.Collections;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.Tcp.FileServer;
using lanvaria.Tcp.Binary;
using lanvaria.LogServer;
using lanvaria.Classes;



namespace lanvaria.FileService.Net
{
	/* ======================================================================================= */
	#region public class FileServerTCP

	/// <summary>
	/// Summary description for FileServerTCP.
	/// </summary>
	public class FileServerTCP : FileServerTCPProtocol
	{


		#region Members ...

		protected Hashtable m_AllowedAddresses = null;

		#endregion


		#region Constructor FileServerTCP (...) {...}

		public FileServerTCP()
			: base()
		{
			// загружаем список разрешённых адресов клиентов...
			m_AllowedAddresses = new Hashtable();
			int i = 0;
			int nErrorCont = 0;
			// Reads AllowedAddress0, AllowedAddress1 and so on until 10 keys in a row are missing
			// or unparsable. A good address resets the count, so entries 0 and 5 both load, but
			// with entries 0 and 12 the loop stops after index 10.
			for (; ; )
			{
				string sAddress = AppConfiguration.AppSettings["AllowedAddress" + i.ToString()];
				i++;
				if (sAddress != null && sAddress != "")
				{
					try
					{
						IPAddress ipaddr = IPAddress.Parse(sAddress);
						m_AllowedAddresses[ipaddr] = true;
						nErrorCont = 0;
					}
					catch { nErrorCont++; }
				}
				else
				{
					nErrorCont++;
				}
				if (nErrorCont >= 10)
					break;
			}
			Log.Write("File Server Started");
		}

		#endregion

		#region override TcpConnectionFunc(TcpSocketListener sender, ISocketLike sock)

		protected override void TcpConnectionFunc(TcpSocketListener sender, ISocketLike sock)
		{
			// проверяем, можно ли соединяться с этим клиентом
			if (m_AllowedAddresses.Count > 0)
			{
				if (m_AllowedAddresses.Contains(((IPEndPoint)sock.RemoteEndPoint).Address) == false)
				{
					m_TCP.SocketGracefulClosing2(sock);
					return;
				}
			}
			base.TcpConnectionFunc(sender, sock);
		}

		#endregion

		#region public void Stop () { ... }
		public void Stop()
		{
			// The listener is stopped first, then each connection in m_Connections is stopped in
			// turn.
			StopListener();
			for (int i = 0; i < m_Connections.Count; i++)
			{
				StopConnection(m_Connections[i] as CFileServerConnection);
			}
		}
		#endregion

		#region override Timer_Tick() 

		protected override void Timer_Tick()
		{
			int nowTick = Environment.TickCount;
		}
		#endregion

		#region override GotPacketSync(object []param)

		protected override void GotPacketSync(object[] param)
		{
			// param holds the connection at index 0 and the raw packet at index 1; a value of the
			// wrong type becomes null through the as casts and is passed on as null.
			CFileServerConnection conn = param[0] as CFileServerConnection;
			byte[] packet = param[1] as byte[];
			FileServer.IncomingMessage(conn, packet);
		}

		#endregion
	}
	#endregion
}
