using System;
using System.Text;

namespace Lanvaria.SipStack.Protocol
{
  /// <summary>
  /// Via header in the form SIP/2.0/PROTO host:port. The parameters live in m_headerParams, which
  /// SipHeader is expected to fill.
  /// </summary>
  public class Via : SipHeader
  {
    public Via()
    {
      m_headerName = "Via";
      m_protocol = "UDP";
    }

    public void CopyFrom(Via via)
    {
      if(via == null)
        throw new ArgumentNullException("via");
      
      m_headerName = via.m_headerName;
      m_protocol = via.m_protocol;
      m_host = via.m_host;
      m_port = via.m_port;
      m_headerParams.CopyFrom(via.m_headerParams);
    }

    public bool IsEqualTo(Via via)
    {
      if(via == null)
        return false;

      // Protocol and host compare case-sensitively here, unlike the host comparison in
      // SipUri.IsEqualTo.
      if(m_protocol != via.m_protocol) return false;
      if(m_host != via.m_host)         return false;
      if(m_port != via.m_port)         return false;
      if(m_headerParams.Count != via.m_headerParams.Count) return false;

      string tempValue;
      foreach(SipParameter param in m_headerParams.Collection)
      {
        tempValue = via.m_headerParams[param.Name];
        if(tempValue == null) return false;
        if(!ParserTools.StringsAreEqual(false, param.Value, tempValue)) return false;
      }

      return true;
    }

    public static string GenerateBranch()
    {
      // The 32 + 2 is only an initial capacity hint, and the builder grows if the random part is
      // longer.
      StringBuilder branch = new StringBuilder(BRANCH_MAGIC_COOKIE.Length + 32 + 2);
      branch.Append(BRANCH_MAGIC_COOKIE);
      branch.Append('.');
      branch.Append(Common.Utils.RandomString.Generate());

      return branch.ToString();
    }


    public string TransportProtocol
    {
      get { return m_protocol; }
      set
      {
        if(value == null) throw new ArgumentNullException("value");
        m_protocol = value;
      }
    }

    public string Host
    {
      get { return m_host; }
      set
      {
        if(value == null) throw new ArgumentNullException("value");
        m_host = value;
      }
    }

    public int Port
    {
      get { return m_port; }
      set
      {
        if(value < 0) throw new ArgumentException();
        m_port = value;
      }
    }

    protected override bool SetHeaderValue(string headerValue)
    {
      m_protocol = "";
      m_port = 0;
      m_host = "";

      if(headerValue == null || headerValue.Length == 0)
        return false;

      // a via header has the following longest possible form
      // SIP / 2.0 / TCP HOST : PORT; PARAM1=VALUE1; PARAM2=VALUE2; PARAMn=VALUEn
      // split the via header to it's three sections
      string[] vias = headerValue.Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);

      // must have three parts
      if(vias.Length != 3)
        return false;

      // first part must be "SIP" (non-whitespaces)
      // second part must be "2.0" (must not be empty)
      // third part: protocol followed by a whitespaces followed by the
      // "HOST:PORT;PARAM1=..;PARAM2=...;ETC"

      if(vias[0].Trim().Length == 0 || vias[1].Trim().Length == 0)
        return false;

      // find the whitespace between protocol and HOST
      headerValue = vias[2].Trim();
      int begin = ParserTools.FindWhiteSpace(headerValue, 0);

      // the host name cannot be empty string
      if(begin == -1)
        return false;

      m_protocol = headerValue.Substring(0, begin).Trim();
      if(m_protocol.Length == 0) // didn't find the protocol
        return false;

      if((begin = begin + 1) >= headerValue.Length)
        // there are no HOST: and PORT
        return false;

      // Everything after the protocol, including the ";params" text, goes into m_host, so a port
      // followed by parameters fails TryParse.
      m_host = headerValue.Substring(begin).Trim();
      if(m_host.Length == 0) // didn't find the host and port
        return false;

      // find the port
      begin = m_host.IndexOf(':', m_host[0] == '[' ? Math.Max(m_host.IndexOf(']'), 0) : 0);
      if(begin != -1)
      {
        // the HOST has ':' separator which means that it also has PORT

        if(begin + 1 >= m_host.Length)
          // there are no port
          return false;

        string tempPort = m_host.Substring(begin + 1).Trim();
        if(tempPort.Length == 0)
          return false;

        // try to convert the port to number
        if(!Int32.TryParse(tempPort, out m_port))
          return false;

        m_host = m_host.Substring(0, begin).Trim();
        if(m_host.Length == 0)
          return false;
      }

      return true;
    }

    protected override string GetHeaderValue()
    {
      // An unparsed or failed Via prints nothing. The protocol is upper-cased, and a port of 0 is
      // omitted.
      if(m_host.Length == 0)
        return String.Empty;

      StringBuilder sb = new StringBuilder();

      // "SIP/2.0/"
      sb.Append("SIP/2.0/");

      // protocol
      sb.Append(m_protocol.ToUpper());
      sb.Append(' ');
      sb.Append(m_host);

      // port
      if(m_port > 0)
      {
        sb.Append(':');
        sb.Append(m_port.ToString());
      }

      return sb.ToString();
    }


    /// <summary>
    /// Branch prefix that SIP defines to mark branch values generated this way.
    /// </summary>
    public const string BRANCH_MAGIC_COOKIE = "z9hG4bK";

    private string m_protocol = "UDP";
    private string m_host = "";
    private int m_port = 0;
  }
}
