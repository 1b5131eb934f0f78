/*
 * Holds per-connection WebSocket state on top of the binary TCP connection: the remote endpoint,
 * the negotiated protocol version, format and subprotocol, and the tick of the last message.
 * CWSDataCollector holds one fragmented message while it is gathered, storing packets in a
 * hashtable along with first and last arrival ticks, a packet count and a running content length.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;

using lanvaria.Common;
using lanvaria.Objects;
using lanvaria.Objects.Cryptography;
using lanvaria.Win32;

using lanvaria.Tcp.Binary;

using lanvaria.Protocol ;
using lanvaria.Protocol.WebSocket;

using Lanvaria.Media.Audio.Providers;


namespace lanvaria.Tcp.WebSocket
{
	public class CWebSockConnection : lanvaria.Tcp.Binary.CBinaryTcpConnection
	{
		public object QueryObject = null ;
		public WebSockProtocol ProtoManager = null ;
		public IPEndPoint RemoteEP;

		public EWebSocketProtoVersion WSVer = EWebSocketProtoVersion.v75;
		public EWebSocketFormat WSFormat;
		public string WSProto = "";
		public decimal WSProtoVer = 0;

		public uint	  LastMessageTick = 0 ;

		/// <summary>
		/// Volatile, so a write made on one thread is seen by reads on other threads without
		/// locking.
		/// </summary>
		public volatile bool Started = false; 

		public CWebSockConnection()
		{
			QueryNum = 0 ;
		}

		#region Multiply fragmented websocket messages

	
		internal uint MultipartLastSeedTick = 0;
		internal Hashtable MultipartCollectors = new Hashtable();
		
		public ArrayList FragmentedMessage = new ArrayList();
		/// <summary>
		/// A separate lock object rather than the connection itself.
		/// </summary>
		public object FragmentedSendLock = new object();

		#endregion

		public object Tag;
		public object Tag1;
		public object Tag2;
	}

	
	public class CWSDataCollector
	{
		public string MessageId = "";
		public string Proto = "";
		public Hashtable PacketsHash = new Hashtable();
		public object[] Packets;
		public uint TickFirstArrive = 0;
		public uint TickLastArrive = 0;
		public int  PacketCount = 0;
		public int	CurrentContentLength = 0;

		public CWSDataCollector()
		{
		}
	}

}
