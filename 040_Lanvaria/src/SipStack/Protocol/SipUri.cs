/*
 * Represents a SIP-style URI of the form scheme:user:password@host:port;params?headers and
 * converts it between text and fields. Parse runs ParseScheme, ParseUserPassword, ParseHostPort
 * and ParseParameters in that order. The four steps share one cursor passed by ref, each consuming
 * its section and leaving the cursor at the next one. ToString writes the same sections back,
 * omitting empty ones. IsEqualTo compares two URIs field by field, with special rules for a few
 * parameters and for headers.
 */
using System;
using System.Text;


namespace Lanvaria.SipStack.Protocol
{
  public class SipUri
  {
    private string m_scheme = "";
    private string m_user = "";
    private string m_password = "";
    private string m_host = "";
    private int m_port = 0;
    /// <summary>
    /// Holds the ';'-separated URI parameters. The headers after '?' are kept apart in the next
    /// collection and joined with '&amp;'.
    /// </summary>
    private ParamCollection m_paramCollection = new ParamCollection();
    private ParamCollection m_headerCollection = new ParamCollection();

    /// <summary>
    /// Starts with every string empty and port 0. ToString then writes just an empty host.
    /// </summary>
    public SipUri()
      : this("", "", "", 0)
    {
    }

    public SipUri(string scheme, string user, string host)
      : this(scheme, user, host, 0)
    {
    }

    /// <summary>
    /// Unlike the property setters, this constructor does not reject null strings, and it stores
    /// port as given rather than mapping values of zero or less to -1.
    /// </summary>
    public SipUri(string scheme, string user, string host, int port)
    {
      m_host = host;
      m_password = "";
      m_port = port;
      m_scheme = scheme;
      m_user = user;
    }

    public SipUri(SipUri sipUri)
    {
      CopyFrom(sipUri);
    }

    public void Clear()
    {
      m_host = "";
      m_password = "";
      m_port = 0;
      m_scheme = "";
      m_user = "";

      m_paramCollection.Clear();
      m_headerCollection.Clear();
    }

    /// <summary>
    /// Each step can fail and return false. Because Clear runs first, a failure leaves only the
    /// sections parsed before it. Example: "sips:user:pw@host:5061;lr?h=v" gives scheme "sips",
    /// user "user", password "pw", host "host", port 5061, parameter "lr" and header h=v.
    /// </summary>
    public bool Parse(string str)
    {
      Clear();

      if (str == null || str.Length == 0)
        return false;

      int begin = 0;

      // First parse the scheme part of uri
      if (!ParseScheme(str, ref begin))
        return false;

      // first parse the username:password@host:port section
      // then the parameters and headers are left
      // parse the username part
      if (!ParseUserPassword(str, ref begin))
        return false;

      // parse the host:port part
      if (!ParseHostPort(str, ref begin))
        return false;

      // urgh, at least parsing the parameters and headers gets easier
      ParseParameters(str, begin);

      return true;
    }

    /// <summary>
    /// The collections are copied entry by entry through ParamCollection.CopyFrom, so this URI
    /// keeps its own parameter objects.
    /// </summary>
    public void CopyFrom(SipUri uri)
    {
      if(uri == null) throw new ArgumentNullException("uri");

      m_scheme = uri.m_scheme;
      m_user = uri.m_user;
      m_password = uri.m_password;
      m_host = uri.m_host;
      m_port = uri.m_port;

      m_paramCollection.CopyFrom(uri.m_paramCollection);
      m_headerCollection.CopyFrom(uri.m_headerCollection);
    }

    /// <summary>
    /// Sections are written in parse order. The password appears only together with a user, and a
    /// port of 0 or -1 is left out.
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      // add scheme
      if(m_scheme.Length > 0)
      {
        sb.Append(m_scheme);
        sb.Append(':');
      }

      // add username:password
      if(m_user.Length > 0)
      {
        sb.Append(m_user);
        if(m_password.Length > 0)
        {
          sb.Append(':');
          sb.Append(m_password);
        }

        sb.Append('@');
      }

      // add host:port
      sb.Append(m_host);
      if(m_port > 0)
      {
        sb.Append(':');
        sb.Append(Port);
      }

      // add parameters
      if(m_paramCollection.Count > 0)
      {
        sb.Append(';');
        sb.Append(m_paramCollection.ToString(";"));
      }

      // add headers
      if(m_headerCollection.Count > 0)
      {
        sb.Append('?');
        sb.Append(m_headerCollection.ToString("&"));
      }

      return sb.ToString();
    }

    /// <summary>
    /// Scheme, user, password and port must match exactly, while the host and parameter values go
    /// through StringsAreEqual. Parameters are checked from both sides. One present on only one URI
    /// is ignored unless it is user, ttl, method or maddr, in which case the URIs differ.
    /// </summary>
    public bool IsEqualTo(SipUri uri)
    {
      if(uri == null)
        return false;

      if(m_scheme != uri.m_scheme)             return false;
      if(m_user != uri.m_user)                 return false;
      if(m_password != uri.m_password)         return false;
      if(!ParserTools.StringsAreEqual(false, m_host, uri.m_host)) return false;
      if(m_port != uri.m_port)                 return false;

      string tempValue;
      foreach(SipParameter param in m_paramCollection)
      {
        tempValue = uri.m_paramCollection[param.Name];
        if(tempValue != null)
        {
          if(!ParserTools.StringsAreEqual(false, param.Value, tempValue)) return false;
        }
        else
        {
          // The "user", "ttl", "method" and "maddr" parameters MUST match only
          // if present on both URIs
          if( ParserTools.StringsAreEqual(false, param.Name, "user")   ||
              ParserTools.StringsAreEqual(false, param.Name, "ttl")    ||
              ParserTools.StringsAreEqual(false, param.Name, "method") ||
              ParserTools.StringsAreEqual(false, param.Name, "maddr") )
          {
              return false;
          }
        }
      }

      foreach(SipParameter param in uri.m_paramCollection)
      {
        tempValue = m_paramCollection[param.Name];
        if(tempValue != null)
        {
          if(!ParserTools.StringsAreEqual(false, param.Value, tempValue)) return false;
        }
        else
        {
          // The "user", "ttl", "method" and "maddr" parameters MUST match only
          // if present on both URIs
          if( ParserTools.StringsAreEqual(false, param.Name, "user")   ||
              ParserTools.StringsAreEqual(false, param.Name, "ttl")    ||
              ParserTools.StringsAreEqual(false, param.Name, "method") ||
              ParserTools.StringsAreEqual(false, param.Name, "maddr") )
          {
              return false;
          }
        }
      }

      // In order to be consider equal, SIP and SIPS URIs MUST
      // have identical values for the compared headers
      if(m_headerCollection.Count != uri.m_headerCollection.Count) return false;

      foreach(SipParameter param in m_headerCollection)
      {
        tempValue = uri.m_headerCollection[param.Name];
        if(tempValue == null) return false;
        if(!ParserTools.StringsAreEqual(false, param.Value, tempValue)) return false;
      }

      return true;
    }


    public string Scheme
    {
      get { return m_scheme; }
      set
      {
        if(value == null) throw new ArgumentNullException("value");
        m_scheme = value;
      }
    }

    public string User
    {
      get { return m_user; }
      set
      {
        if(value == null) throw new ArgumentNullException("value");
        m_user = value;
      }
    }

    public string Password
    {
      get { return m_password; }
      set
      {
        if(value == null) throw new ArgumentNullException("value");
        m_password = value;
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

    /// <summary>
    /// Values of zero or less are stored as -1, which ToString omits like 0. Parse, however, writes
    /// whatever integer it reads straight into the field.
    /// </summary>
    public int Port
    {
      get { return m_port; }
      set
      {
        if(value > 0) m_port = value;
        else m_port = -1;
      }
    }
    
    public ParamCollection Params
    {
      get { return m_paramCollection; }
    }

    public ParamCollection Headers
    {
      get { return m_headerCollection; }
    }


    /// <summary>
    /// The scheme is everything before the first ':' in the string. Afterwards begin points just
    /// past that colon.
    /// </summary>
    private bool ParseScheme(string str, ref int begin)
    {
      if(begin < 0 || begin >= str.Length)
        return false;

      begin = str.IndexOf(':', begin);
      if(begin == -1) // No scheme part
        return false;
      
      m_scheme = str.Substring(0, begin).Trim();
      if(m_scheme.Length == 0)
        return false;

      begin = begin + 1; // skip the separator

      return true;
    }

    private bool ParseUserPassword(string str, ref int begin)
    {
      if(begin < 0 || begin >= str.Length)
        return false;

      // Kept so the cursor can be put back when there is no user part. In that case host parsing
      // starts where this step began.
      int beginOld = begin;
      
      // Searches up to the first '?', so an '@' inside the headers is not taken as the user
      // separator; the user may hold ';', so an '@' inside the parameters still is.
      int end = str.IndexOf('?', begin);
      // The count limits the '@' search to the text before '?', or to the end of the string when
      // there is no '?'.
      begin = str.IndexOf('@', begin, (end == -1 ? str.Length : end) - begin);
      if(begin == -1) // No user and password part
      {
        begin = beginOld;
        return true;
      }

      string userPass = str.Substring(beginOld, begin - beginOld).Trim();

      // the user:password cannot be empty string
      if(userPass.Length == 0)
        return false;

      // Only the first ':' splits user from password, so the password may itself contain ':'. When
      // a ':' is present, both halves must be non-empty.
      int index = userPass.IndexOf(':');
      if(index == -1)
      {
        // there's no password
        m_user = userPass;
      }
      else
      {
        m_user = userPass.Substring(0, index).Trim();
        if(m_user.Length == 0)
          return false;

        m_password = userPass.Substring(index = index + 1).Trim();
        if(m_password.Length == 0)
          return false;
      }

      begin = begin + 1; // skip the separator

      return true;
    }

    private bool ParseHostPort(string str, ref int begin)
    {
      // begin equals str.Length when the URI ends right after "@" or after the scheme. With no
      // host left, that fails.
      if(begin == -1 || begin >= str.Length)
        return false;

      int oldBegin = begin;
      string hostPort = null;
      
      // The host section ends at the first ';' or '?'. The cursor is left on that character, or at
      // -1 when neither occurs.
      begin = str.IndexOfAny(new char[]{ ';', '?' }, begin);
      if(begin == -1)
      {
        hostPort = str.Substring(oldBegin).Trim();
      }
      else
      {
        hostPort = str.Substring(oldBegin, begin - oldBegin).Trim();
      }

      // the host cannot be empty string
      if(hostPort.Length == 0)
        return false;

      // For a bracketed host the ':' search starts at ']'. Example: "[2001:db8::1]:5070" has ']'
      // at 12, finds ':' at 13, and gives host "[2001:db8::1]" and port 5070. Without a ']',
      // Math.Max turns -1 into 0.
      int index = hostPort.IndexOf(':', hostPort[0] == '[' ? Math.Max(hostPort.IndexOf(']'), 0) : 0);
      if(index == -1)
      {
        // there's no port
        m_host = hostPort;
      }
      else
      {
        // parse the host
        m_host = hostPort.Substring(0, index).Trim();
        if(m_host.Length == 0)
          return false;

        // parse the port
        string portStr = hostPort.Substring(index = index + 1).Trim();
        // Text that is not an integer fails the whole URI, for example "host:abc".
        if(!Int32.TryParse(portStr, out m_port))
          return false;
      }

      return true;
    }

    /// <summary>
    /// begin arrives pointing at ';' or '?', or at -1 when neither followed the host. A leading ';'
    /// gives an empty first piece that ParamCollection.Parse drops. A leading '?' makes index 0, so
    /// parameters are empty and the rest becomes headers.
    /// </summary>
    private void ParseParameters(string str, int begin)
    {
      if(begin < 0 || begin >= str.Length)
        return;

      string sipParams = str.Substring(begin).Trim();

      // if there are no parameters or headers then don't parse further
      if(sipParams.Length == 0)
        return;

      string parameters = null;
      string headers = null;
      int index = sipParams.IndexOf('?');
      if(index == -1)
      {
        parameters = sipParams;
      }
      else
      {
        parameters = sipParams.Substring(0, index).Trim();
        headers = sipParams.Substring(index = index + 1).Trim();
      }

      if(parameters != null && parameters.Length > 0)
        m_paramCollection.Parse(parameters, ';');

      if(headers != null && headers.Length > 0)
        m_headerCollection.Parse(headers, '&');
    }
  }
}
