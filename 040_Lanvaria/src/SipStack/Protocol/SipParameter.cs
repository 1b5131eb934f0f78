/*
 * Holds one parameter as a name and an optional value, parsed from and written back to the form
 * "name" or "name=value".
 */
namespace Lanvaria.SipStack.Protocol
{
  public class SipParameter
  {
    public SipParameter()
    {
    }

    /// <summary>
    /// Example: "transport = udp" gives name "transport" and value "udp", and "lr" gives a name
    /// with an empty value. "=udp" and "ttl=" both return false.
    /// </summary>
    public bool Parse(string str)
    {
      Clear();

      if (str == null || str.Length == 0)
        return false;

      bool success = false;

      // Only the first '=' splits the text, so "a=b=c" yields name "a" and value "b=c".
      int index = str.IndexOf('=');
      if(index != -1)
      {
        m_name = str.Substring(0, index).Trim();
        if(m_name.Length > 0)
        {
          if((index = index + 1) < str.Length)
          {
            m_value = str.Substring(index).Trim();
            if(m_value.Length > 0)
              success = true;
          }
        }
      }
      else if(index == -1)
      {
        m_name = str.Trim();
        if(m_name.Length > 0)
          success = true;
      }

      // A failed parse clears the name again, so a half-parsed name such as "ttl" from "ttl=" does
      // not survive.
      if(!success) Clear();

      return success;
    }

    /// <summary>
    /// An empty value leaves out the '=', which makes name-only parameters round-trip as written.
    /// </summary>
    public override string ToString()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();

      sb.Append(m_name);
      if(m_value.Length > 0)
      {
        sb.Append('=');
        sb.Append(m_value);
      }

      return sb.ToString();
    }

    public void CopyFrom(SipParameter param)
    {
      Clear();

      if(param != null)
      {
        m_name = param.m_name;
        m_value = param.m_value;
      }
    }

    public void Clear()
    {
      m_name = "";
      m_value = "";
    }


    public string Name
    {
      get { return m_name; }
      set
      {
        if(value == null) throw new System.ArgumentNullException("value");
        m_name = value;
      }
    }

    public string Value
    {
      get { return m_value; }
      set
      {
        if(value == null) throw new System.ArgumentNullException("value");
        m_value = value;
      }
    }


    /// <summary>
    /// Both fields start as "" and the setters reject null, so ToString and the callers that read
    /// Length never see null.
    /// </summary>
    private string m_name = "";
    private string m_value = "";
  }
}
