/*
 * Two classes that only hold fields. One adds WebSocket state to the inherited binary TCP
 * connection. The other holds packet, count and timing fields for a collector.
 */
using System.Collections;
using System.Net;
using Lanvaria.WebServerLibrary.Tcp.Binary;


namespace Lanvaria.WebServerLibrary.Tcp.WebSocket
{
  public class CWebSockConnection : CBinaryTcpConnection
  {
    public string WSProto = "";

    public EWebSocketProtoVersion WSVer = EWebSocketProtoVersion.v75;

    public object QueryObject;
    public WebSockProtocol ProtoManager;
    public IPEndPoint RemoteEP;

    public EWebSocketFormat WSFormat;
    public decimal WSProtoVer;
    public uint LastMessageTick;

    internal Hashtable MultipartCollectors = new Hashtable();

    public ArrayList FragmentedMessage = new ArrayList();
    /// <summary>
    /// An object with no data, created per connection for use as a lock target.
    /// </summary>
    public object FragmentedSendLock = new object();

    internal uint MultipartLastSeedTick;

    /// <summary>
    /// Volatile, so that reads on other threads see the latest write without locking.
    /// </summary>
    public volatile bool Started;

    public CWebSockConnection()
      : base()
    {
      this.QueryNum = 0;
    }

    public object Tag;
    public object Tag1;
    public object Tag2;
  }

  public class CWSDataCollector
  {
    public Hashtable PacketsHash = new Hashtable();
    public object[] Packets;

    public string MessageId = "";

    public uint TickFirstArrive;
    public uint TickLastArrive;

    public int PacketCount;

    public int CurrentContentLength;

    public string Proto = "";
  }
}
