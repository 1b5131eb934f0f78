/*
 * Data holders for the WebSocket side: per-connection state built on the binary TCP connection, a
 * collector for message parts, and a bundle of a parsed request with its content and TCP helper.
 * None of these classes holds logic beyond field initialisers and constructors.
 */
using System;
using System.Collections;
using System.Net;
using lanvaria.LogServer;

namespace lanvaria.Tcp.WebSocket
{
  public class CWebSockConnection : lanvaria.Tcp.Binary.CBinaryTcpConnection
    {
        /// <summary>
        /// Each instance gets a fresh Guid when it is created.
        /// </summary>
        public Guid Id = Guid.NewGuid();
        public object QueryObject;

        public WebSockProtocol ProtoManager;

        public EWebSocketProtoVersion WSVer = EWebSocketProtoVersion.v75;
        public string WSProto = "";
        public IPEndPoint RemoteEP;

        internal System.Collections.Hashtable MultipartCollectors = new Hashtable();
        public System.Collections.ArrayList FragmentedMessage = new ArrayList();
        public object FragmentedSendLock = new Object();

        public EWebSocketFormat WSFormat;
        public decimal WSProtoVer;

        public uint LastMessageTick = 0;
        internal uint MultipartLastSeedTick = 0;

        public long RecvMessageCount = 0;
        public volatile bool Started = false;
        public volatile bool IsRedirectedConnection = false;

        public object Tag;
        public object Tag1;
        public object Tag2;


        public CWebSockConnection()
        {
            // QueryNum is inherited from CBinaryTcpConnection and reset to 0 here.
            QueryNum = 0;
        }

    }

  public class CWSDataCollector
  {
      /// <summary>
      /// Only PacketsHash is created up front; Packets stays null until a caller assigns it.
      /// </summary>
      public Hashtable PacketsHash = new Hashtable();
      public object[] Packets;

      public uint TickFirstArrive;
      public uint TickLastArrive;
      public int PacketCount;

      public string MessageId = "";
      public string Proto = "";
      public int CurrentContentLength;

      public CWSDataCollector()
      {
      }
  }

  public class SockListenerContext
  {
      public WSEngine.TcpHeaderInfo HeaderInfo;
      public CHttpContent Content;
      public TcpConnection TcpUtil;

      /// <summary>
      /// Stores the three references as given, with no null checks.
      /// </summary>
      public SockListenerContext(WSEngine.TcpHeaderInfo hinfo, CHttpContent content, TcpConnection tcp)
      {
          HeaderInfo = hinfo;
          Content = content;
          TcpUtil = tcp;
      }
  }

}
