using System;
using System.Text;

namespace Lanvaria.SipStack.Protocol
{
  /// <summary>
  /// Holds either a request line or a status line. A non-empty Method is the only thing that marks
  /// it as a request.
  /// </summary>
  public class StartLine
  {
    private string m_method = "";
    private SipUri m_requestUri = new SipUri();
    private EStatusCode m_statusCode = EStatusCode.CODE_0_BAD_CODE;
    private string m_reasonPhrase = "";

    public StartLine()
    {
    }

    public void Clear()
    {
      m_method = "";
      m_requestUri.Clear();
      m_statusCode = EStatusCode.CODE_0_BAD_CODE;
      m_reasonPhrase = "";
    }

    public bool Parse(string str)
    {
      if(str == null || str.Length == 0) return false;

      // Clears only after the empty check, so a null or empty input leaves the previous contents
      // in place.
      Clear();

      // check if this is request or response
      if(str.StartsWith("SIP/2.0 "))
      {
        // response
        return ParseStatusLine(str);
      }
      else
      {
        return ParseRequestLine(str);
      }
    }

    public void CopyFrom(StartLine startLine)
    {
      if(startLine == null)
        throw new ArgumentNullException("startLine");

      m_method = startLine.m_method;
      m_requestUri.CopyFrom(startLine.m_requestUri);
      m_statusCode = startLine.m_statusCode;
      m_reasonPhrase = startLine.m_reasonPhrase;
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      if(IsRequest)
      {
        // build request line
        sb.Append(m_method);
        sb.Append(' ');
        sb.Append(m_requestUri.ToString());
        sb.Append(' ');
        sb.Append("SIP/2.0");
      }
      else
      {
        // build status line
        sb.Append("SIP/2.0 ");
        int code = (int)m_statusCode;
        sb.Append(code.ToString());
        sb.Append(' ');
        sb.Append(m_reasonPhrase);
      }

      return sb.ToString();
    }


    public bool IsRequest
    {
      // After a status line is parsed, the method stays empty, which makes this a response.
      get { return m_method != ""; }
    }

    public bool Is1xxResponse
    {
      get
      {
        if(IsRequest)
          return false;

        return IsStatusCodeClass(100);
      }
    }

    public bool Is2xxResponse
    {
      get
      {
        if(IsRequest)
          return false;

        return IsStatusCodeClass(200);
      }
    }

    public bool Is3xxResponse
    {
      get
      {
        if(IsRequest)
          return false;

        return IsStatusCodeClass(300);
      }
    }

    public bool Is4xxResponse
    {
      get
      {
        if(IsRequest)
          return false;

        return IsStatusCodeClass(400);
      }
    }

    public bool Is5xxResponse
    {
      get
      {
        if(IsRequest)
          return false;

        return IsStatusCodeClass(500);
      }
    }

    public bool Is6xxResponse
    {
      get
      {
        if(IsRequest)
          return false;

        return IsStatusCodeClass(600);
      }
    }

    /// <summary>
    /// 1xx and 2xx are not negative, and a request is never a negative response.
    /// </summary>
    public bool IsNegativeResponse
    {
      get { return Is3xxResponse || Is4xxResponse || Is5xxResponse || Is6xxResponse; }
    }

    public string Method
    {
      get { return m_method; }
      set
      {
        if(value == null) throw new ArgumentNullException("value");
        m_method = value;
      }
    }

    public SipUri RequestUri
    {
      get { return m_requestUri; }
      set
      {
        if(value == null) throw new ArgumentNullException("value");
        m_requestUri.CopyFrom(value);
      }
    }

    public EStatusCode StatusCode
    {
      get { return m_statusCode; }
      set { m_statusCode = value; }
    }

    public string ReasonPhrase
    {
      get { return m_reasonPhrase; }
      set
      {
        if(value == null) throw new ArgumentNullException("value");
        m_reasonPhrase = value;
      }
    }

    private bool ParseRequestLine(string str)
    {
      // must end with 'SIP/2.0'
      if(!str.EndsWith(" SIP/2.0"))
      {
        return false;
      }

      // parse the method, it's the first part of the startline string
      // the separator is a whitespace
      int index = str.IndexOf(' ');
      if(index == -1) // there are no whitespace, fatal error
      {
        return false;
      }

      m_method = str.Substring(0, index);
      if(m_method == "")
      {
        // method cannot be empty string
        return false;
      }

      // skip the whitespace separator
      index++;
      // index now points at the first char of the "Request-URI" part of the
      // start line. Find the index of the last char of the string we're about
      // to parse.
      int endIndex = str.Length - 8;
      if(endIndex <= index)
      {
        // there should be something between the method and the SIP/2.0 parts
        // but there's not
        return false;
      }

      // the "Request-URI" part is now between index (inclusive) and endIndex
      // (exclusive)
      string sRequestUri = str.Substring(index, endIndex - index);
      if(!m_requestUri.Parse(sRequestUri))
      {
        // cannot parse the Request-URI, fatal error
        return false;
      }

      return true;
    }

    private bool ParseStatusLine(string str)
    {
      // skip the "SIP/2.0" string and the whitespace
      int index = 8;

      // there should be more chars after the "SIP/2.0" + whitespace
      if(index >= str.Length)
        return false;

      // parse the Status-Code, it's between the index and the next whitespace
      int indexSpace = str.IndexOf(' ', index);

      // no more whitespace means fatal error, the startline could not be
      // parsed further
      if(indexSpace == -1)
        return false;

      string sStatusCode = str.Substring(index, indexSpace - index);
      int statusCode = 0;
      if(!Int32.TryParse(sStatusCode, out statusCode))
      {
        // cannot parse the status code
        return false;
      }

      // Any integer is accepted and cast, so unlisted codes get an empty text from
      // StatusCodeToText.
      m_statusCode = (EStatusCode)statusCode;

      // parse the Reason-Phrase which is between the indexSpace (inclusive)
      // and the end of string
      if((indexSpace = indexSpace + 1) < str.Length)
      {
        m_reasonPhrase = str.Substring(indexSpace);
      }

      return true;
    }

    /// <summary>
    /// For example, codeClass 400 matches 400 to 499 inclusive.
    /// </summary>
    private bool IsStatusCodeClass(int codeClass)
    {
      int statusCode = (int)m_statusCode;
      
      if(statusCode < codeClass)
        return false;

      if(statusCode >= codeClass + 100)
        return false;

      return true;
    }
  }
}
