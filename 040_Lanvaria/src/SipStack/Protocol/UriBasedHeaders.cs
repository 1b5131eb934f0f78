/*
 * Base class for headers whose value is a URI, optionally preceded by a display name with the URI
 * in angle brackets, or the bare "*". SetHeaderValue parses the value into m_displayName and
 * m_uri, and GetHeaderValue writes it back. The subclasses below only set the header name. A "*"
 * value is stored as a URI whose host is "*", and writing checks for that host first.
 */
using System;
using System.Text;

namespace Lanvaria.SipStack.Protocol
{
  public abstract class UriBasedHeader : SipHeader
  {
    /// <summary>
    /// Also copies the inherited header parameters. The URI is copied field by field rather than
    /// shared.
    /// </summary>
    public void CopyFrom(UriBasedHeader header)
    {
      if(header == null)
        throw new ArgumentNullException("header");

      m_headerName = header.m_headerName;
      m_displayName = header.m_displayName;
      m_uri.CopyFrom(header.m_uri);
      m_headerParams.CopyFrom(header.m_headerParams);
    }
    

    public string DisplayName
    {
      get { return m_displayName; }
      set
      {
        if(value == null) throw new ArgumentNullException("value");
        m_displayName = value;
      }
    }

    public SipUri Uri
    {
      get { return m_uri; }
      // The setter stores the caller's object itself, so later changes to it also change this
      // header. CopyFrom, by contrast, copies the URI's fields.
      set 
      {
        if(value == null) throw new ArgumentNullException("value");
        m_uri = value;
      }
    }


    /// <summary>
    /// Example: "\"Name\" &lt;sip:user@host&gt;;tag=1" gives display name "Name" after unquoting
    /// and URI "sip:user@host". The URI is taken from between the brackets.
    /// </summary>
    protected override bool SetHeaderValue(string headerValue)
    {
      m_displayName = "";
      m_uri.Clear();

      if(headerValue == null || headerValue.Length == 0)
        return false;

      string tempUri = null;
      string tempDisplayName = null;

      int begin = ParserTools.FindOutsideOfQuoted(headerValue, '<', 0);
      if(begin != -1)
      {
        // find the ending bracket
        int index = begin;
        ParserTools.SkipQuoted(headerValue, ref index);
        // After SkipQuoted, index must sit one past a closing '>'. Otherwise the value is
        // rejected.
        if(headerValue[index - 1] != '>')
          return false;

        if(index - begin < 2)
          return false;

        tempDisplayName = headerValue.Substring(0, begin).Trim();

        // These steps move begin past '<' and index back onto '>', so the substring is just the
        // text between the brackets.
        begin++; index--;
        tempUri = headerValue.Substring(begin, index - begin).Trim();
      }
      else
      {
        // Without brackets the whole value is parsed as the URI, so any ";..." suffix becomes URI
        // parameters instead.
        tempUri = headerValue;
      }

      if(tempDisplayName != null)
        m_displayName = ParserTools.Unquote(tempDisplayName);

      if(tempUri != "*")
      {
        if(!m_uri.Parse(tempUri))
          return false;
      }
      else
      {
        // hack, hack
        m_uri.Host = "*";
      }

      return true;
    }

    /// <summary>
    /// A non-"*" value is always written with angle brackets, even when it was parsed without them.
    /// The display name is placed inside quotes exactly as stored.
    /// </summary>
    protected override string GetHeaderValue()
    {
      if(m_uri.Host == "*")
        // hack: handle the "*", it's used a lot in Contact header
        return m_uri.Host;

      StringBuilder sb = new StringBuilder();

      // display name
      if(m_displayName.Length > 0)
      {
        sb.Append('"');
        sb.Append(m_displayName);
        sb.Append("\" ");
      }

      // uri
      sb.Append('<');
      sb.Append(m_uri.ToString());
      sb.Append('>');

      return sb.ToString();
    }


    protected string m_displayName = "";
    protected SipUri m_uri = new SipUri();
  }


  /// <summary>
  /// This subclass and the ones after it only set m_headerName. Parsing and formatting come
  /// entirely from UriBasedHeader.
  /// </summary>
  public class Contact : UriBasedHeader
  {
    public Contact() : base()
    {
      m_headerName = "Contact";
    }
  }


  public class From : UriBasedHeader
  {
    public From() : base()
    {
      m_headerName = "From";
    }
  }


  public class To : UriBasedHeader
  {
    public To() : base()
    {
      m_headerName = "To";
    }
  }


  public class Route : UriBasedHeader
  {
    public Route() : base()
    {
      m_headerName = "Route";
    }
  }


  public class RecordRoute : UriBasedHeader
  {
    public RecordRoute() : base()
    {
      m_headerName = "Record-Route";
    }
  }

  public class ReplyTo : UriBasedHeader
  {
    public ReplyTo() : base()
    {
      m_headerName = "Reply-To";
    }
  }
}
