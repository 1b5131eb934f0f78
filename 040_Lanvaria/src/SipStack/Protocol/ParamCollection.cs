/*
 * Holds an ordered list of name/value parameters and looks them up by name, comparing through
 * ParserTools.StringsAreEqual with its first argument false. Parse rebuilds the list from text by
 * splitting it at a separator, using ParserTools.FindOutsideOfQuoted to locate each split point,
 * and it hands each piece to SipParameter.Parse. ToString joins the entries back with a chosen
 * separator. SipUri uses one instance for ';' parameters and another for '&' headers. Setting a
 * name to null removes it, so a stored value is never null.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Lanvaria.SipStack.Protocol
{
  public class ParamCollection : IEnumerable<SipParameter>
  {
    public ParamCollection()
    {
      m_params = new List<SipParameter>();
    }

    public IEnumerator<SipParameter> GetEnumerator()
    {
      return m_params.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return m_params.GetEnumerator();
    }

    public void Clear()
    {
      m_params.Clear();
    }


    /// <summary>
    /// The getter returns null when the name is absent. The setter forwards to Set, so assigning
    /// null deletes the entry.
    /// </summary>
    public string this[string name]
    {
      get { return Get(name); }
      set { Set(name, value); }
    }

    public string Get(string name)
    {
      SipParameter fp = FindParameter(name);
      if(fp == null) return null;

      return fp.Value;
    }

    /// <summary>
    /// An existing entry is updated in place, so it keeps its position in the output. A new name is
    /// appended at the end, which preserves the order in which parameters were first set.
    /// </summary>
    public void Set(string name, string value)
    {
      if(name == null) throw new ArgumentNullException("name");

      if(value == null)
      {
        Remove(name);
        return;
      }

      SipParameter fp = FindParameter(name);
      if(fp != null)
      {
        fp.Value = value;
        return;
      }
      fp = new SipParameter();
      fp.Name = name;
      fp.Value = value;
      m_params.Add(fp);
    }

    public void Remove(string name)
    {
      if(name == null) throw new ArgumentNullException("name");

      SipParameter fp = FindParameter(name);
      if(fp != null) m_params.Remove(fp);
    }

    public bool Contains(string name)
    {
      if(name == null) throw new ArgumentNullException("name");

      // A flag parameter such as "lr" stores an empty string rather than null, so Contains still
      // reports it as present.
      return this[name] != null;
    }

    public void CopyFrom(ParamCollection collection)
    {
      if(collection == null) throw new ArgumentNullException("collection");
      
      // Each source entry is copied into a new SipParameter, so later edits to one collection's
      // items do not show up in the other.
      Clear();

      SipParameter param;
      
      foreach(SipParameter tmpParam in collection.m_params)
      {
        param = new SipParameter();
        param.CopyFrom(tmpParam);
        m_params.Add(param);
      }
    }

    public void Parse(string str)
    {
      Parse(str, ';');
    }

    /// <summary>
    /// Example: "transport=udp; lr" splits into "transport=udp" and "lr". A trailing separator
    /// moves begin to the end of the string and ends the loop without adding an entry.
    /// </summary>
    public void Parse(string str, char separator)
    {
      Clear();

      if(str == null || str.Length == 0)
        return;

      int begin = 0;
      int end = 0;

      // Parameters separated BY "separator" character
      while(begin < str.Length)
      {
        string tempParam = null;
        // FindOutsideOfQuoted returns -1 when no further separator is found. In that case the rest
        // of the string is the last piece.
        end = ParserTools.FindOutsideOfQuoted(str, separator, begin);
        if(end == -1)
        {
          tempParam = str.Substring(begin).Trim();
          begin = str.Length;
        }
        else
        {
          tempParam = str.Substring(begin, end - begin).Trim();
          begin = end + 1;
        }

        SipParameter param = new SipParameter();

        // Pieces that SipParameter.Parse rejects, such as "", "=x" or "x=", are dropped without
        // any error.
        if(param.Parse(tempParam))
          m_params.Add(param);
      }
    }

    public override string ToString()
    {
      return ToString(";");
    }

    /// <summary>
    /// The separator goes only between entries, so there is no leading or trailing separator. An
    /// empty collection gives "".
    /// </summary>
    public string ToString(string separator)
    {
      StringBuilder sb = new StringBuilder();

      bool first = true;

      foreach(SipParameter param in m_params)
      {
        if(!first)
          sb.Append(separator);

        sb.Append(param.ToString());
        first = false;
      }

      return sb.ToString();
    }


    public int Count
    {
      get { return m_params.Count; }
    }

    /// <summary>
    /// This exposes the live list. Entries added through it skip Set's lookup, so duplicate names
    /// can appear, and FindParameter then returns only the first.
    /// </summary>
    public List<SipParameter> Collection
    {
      get { return m_params; }
    }

    /// <summary>
    /// A null or empty name matches nothing. When names repeat, the earliest entry in the list
    /// wins.
    /// </summary>
    private SipParameter FindParameter(string name)
    {
      if(name != null && name.Length > 0)
      {
        foreach(SipParameter param in m_params)
        {
          if(!ParserTools.StringsAreEqual(false, name, param.Name))
            continue;

          return param;
        }
      }

      return null;
    }
    
    
    private List<SipParameter> m_params;
  }
}
