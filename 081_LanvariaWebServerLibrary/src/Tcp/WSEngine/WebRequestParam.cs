/*
 * A plain data holder with public fields and no behaviour. Its string fields start empty rather
 * than null, and connectionid starts as Guid.Empty. Collections, byte arrays, content objects, the
 * socket and the endpoint stay null until other code assigns them.
 */
using System;
using Lanvaria.WebServerLibrary.Tcp.WebSocket;


namespace Lanvaria.WebServerLibrary.Tcp.WSEngine
{
  public class WebRequestParam
  {
    public string page = "";
    public string pagefull = "";
    public string pageparameters = "";
    public System.Collections.Specialized.StringCollection inheaders;
    public byte[] incontentbytes;
    public CHttpContent incontent;
    public Guid connectionid = Guid.Empty;
    public System.Collections.Hashtable paramhash;
    public System.Collections.ArrayList paramlist;
    public string response = "";
    /// <summary>
    /// Starts at zero and the flags below start false.
    /// </summary>
    public int readiteration;
    public ISocketLike sock;
    public System.Net.IPEndPoint remoteep;
    public System.Collections.Hashtable cache;
    public System.Collections.Specialized.StringCollection outheaders;
    public byte[] outcontentbytes;
    public CHttpContent outcontent;
    public bool waitrepeatrequest;
    public bool closeconnection;
  }
}
