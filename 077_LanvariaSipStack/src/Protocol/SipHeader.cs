/*
 * Parses and formats SIP header lines and their values. SipHeader splits raw text at the first
 * semicolon outside quotes into a value and parameters. The value goes through the virtual
 * SetHeaderValue/GetHeaderValue pair, so subclasses keep structured fields instead of the raw
 * string. AuthHeader subclasses split a scheme token from comma-separated auth parameters, CSeq
 * holds a number and a method, and IntBasedHeader holds one unsigned integer. HeadersToString
 * joins several headers of one name into a single comma-separated line, and ToString reuses it for
 * one header.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Lanvaria.SipStack.Protocol
{
	public class SipHeader
	{
        /// <summary>
        /// Returns the trimmed text from pos up to the next colon and leaves pos on that colon, so
        /// callers step one past it to reach the value. Example: "To : x" with pos 0 gives "To" and
        /// pos 3. With no colon, pos becomes -1 and the result is empty. A null str leaves pos
        /// unchanged.
        /// </summary>
        public static string GetHeaderName(string str, ref int pos)
        {
            if (str == null)
                return String.Empty;

            int begin = pos;
            pos = str.IndexOf(':', pos);

            if (pos == -1)
                return String.Empty;

            return str.Substring(begin, pos - begin).Trim();
        }

        /// <summary>
        /// Splits at commas outside quoted strings and trims each piece. Example: "a, \"b,c\", d"
        /// gives a, "b,c" and d. A trailing comma adds no empty entry, because the loop stops once
        /// startIndex reaches the end, but "a,,b" keeps an empty middle entry. A startIndex at or
        /// past the end gives a single empty string.
        /// </summary>
        public static List<string> GetHeaderValues(string str, int startIndex)
        {
            List<string> retVal = new List<string>();

            if (str == null)
                return retVal;

            while (startIndex < str.Length)
            {
                int comma = ParserTools.FindOutsideOfQuoted(str, ',', startIndex);
                string headerValue = null;

                if (comma != -1)
                {
                    headerValue = str.Substring(startIndex, comma - startIndex).Trim();

                    // Resume scanning just after the comma.
                    startIndex = comma = comma + 1;
                }
                else
                {
                    headerValue = str.Substring(startIndex).Trim();

                    startIndex = str.Length;
                }

                retVal.Add(headerValue);
            }

            if (retVal.Count == 0)
                retVal.Add(String.Empty);

            return retVal;
        }

        /// <summary>
        /// Writes the name and ": " only once, before the first header, then joins each value (plus
        /// ';' and its parameters) with ", ". Example: name "Expires" and values 1 and 2 give
        /// "Expires: 1, 2". An empty array gives an empty string.
        /// </summary>
        public static string HeadersToString(string headerName, SipHeader[] headers)
        {
            if (headerName == null || headers == null)
                return String.Empty;

            StringBuilder retVal = null;
            
            for (int i = 0; i < headers.Length; i++)
            {
                SipHeader header = headers[i];

                if (retVal == null)
                {
                    retVal = new StringBuilder();

                    // An empty name suppresses the prefix, so the caller gets only the value list.
                    if (headerName != String.Empty)
                    {
                        retVal.Append(headerName);
                        retVal.Append(": ");
                    }
                }
                else
                {
                    retVal.Append(", ");
                }

                retVal.Append(header.HeaderValue);

                if (header.HeaderParams.Count > 0)
                {
                    retVal.Append(';');
                    retVal.Append(header.HeaderParams.ToString());
                }
            }

            if (retVal == null)
                return String.Empty;

            return retVal.ToString();
        }

        /// <summary>
        /// Resets the value and parameters first, so a rejected string leaves the header cleared
        /// rather than holding old data. Text before the first ';' outside quotes is the value, and
        /// the rest is parsed as ';'-separated parameters. Example: "70 ;ttl=5" gives value "70"
        /// and parameter ttl=5.
        /// </summary>
        public bool ParseHeaderValue(string str)
        {
            m_headerParams.Clear();
            SetHeaderValue(String.Empty);

            if (str == null)
                return false;

            string headerValue = null;

            int begin = 0;
            begin = ParserTools.FindOutsideOfQuoted(str, ';', begin);

            if (begin == -1)
                begin = str.Length;

            if (begin >= str.Length)
                headerValue = str.Trim();
            else
                headerValue = str.Substring(0, begin).Trim();

            // The +1 skips the semicolon. When no semicolon exists, begin was set to Length, so
            // the test fails and no parameters are parsed, as it also fails for a trailing ';'.
            if ((begin = begin + 1) < str.Length)
                m_headerParams.Parse(str.Substring(begin).Trim(), ';');

            // Parameters are already stored at this point, so they stay even when the subclass
            // rejects the value and false is returned.
            if (!SetHeaderValue(headerValue))
                return false;

            return true;
        }

        /// <summary>
        /// Produces one full line such as "CSeq: 1 INVITE" through the same formatter used for
        /// lists.
        /// </summary>
        public override string ToString()
        {
            return HeadersToString(m_headerName, new SipHeader[] { this });
        }

        /// <summary>
        /// Copies the value as text through GetHeaderValue and SetHeaderValue, so subclass fields
        /// are rebuilt by parsing. Subclasses add their own CopyFrom overloads that copy fields
        /// directly.
        /// </summary>
        public void CopyFrom(SipHeader header)
        {
            if (header == null)
                throw new ArgumentNullException("header");

            m_headerName = header.m_headerName;
            m_headerParams.CopyFrom(header.m_headerParams);
            SetHeaderValue(header.GetHeaderValue());
        }

        public virtual void Clear()
        {
            m_headerName = String.Empty;
            m_headerParams.Clear();
            SetHeaderValue(String.Empty);
        }
        #region Properties

        public string HeaderName
        {
            get { return m_headerName; }
            // Null becomes empty, so ToString still prints the bare value when no name is set.
            set
            {
                if (value == null)
                {
                    m_headerName = String.Empty;
                    return;
                }

                m_headerName = value;
            }
        }

        public string HeaderValue
        {
            get { return GetHeaderValue(); }
            // The setter's result is discarded, so an invalid value silently leaves a subclass
            // with its fields reset.
            set { SetHeaderValue(value != null ? value : String.Empty); }
        }

        public ParamCollection HeaderParams
        {
            get { return m_headerParams; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Base storage for the raw value. Overrides keep their own fields and reach this only when
        /// they call base, as CSeq does after a successful parse.
        /// </summary>
        protected virtual bool SetHeaderValue(string headerValue)
        {
            m_headerValue = headerValue;

            return true;
        }

        protected virtual string GetHeaderValue()
        {
            return m_headerValue;
        }

        #endregion

        #region Members

        protected string m_headerName = string.Empty;
        private string m_headerValue = String.Empty;
        /// <summary>
        /// Created once and never replaced. Clear and CopyFrom change it in place, so a collection
        /// obtained from HeaderParams stays attached to this header.
        /// </summary>
        protected ParamCollection m_headerParams = new ParamCollection();

        #endregion
	}

    /// <summary>
    /// The value is an optional scheme token followed by comma-separated auth parameters. The
    /// m_hasScheme flag, set by each subclass constructor, decides whether the first token is read
    /// as the scheme.
    /// </summary>
    public abstract class AuthHeader : SipHeader
    {
        /// <summary>
        /// Copies scheme and parameters field by field instead of reformatting and reparsing the
        /// value.
        /// </summary>
        public void CopyFrom(AuthHeader header)
        {
            if (header == null)
                throw new ArgumentNullException("header");

            m_headerName = header.m_headerName;
            m_hasScheme = header.m_hasScheme;
            m_scheme = header.m_scheme;
            m_authParams.CopyFrom(header.m_authParams);
            m_headerParams.CopyFrom(header.m_headerParams);
        }

        #region Properties

        public string AuthScheme
        {
            get { return m_scheme; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                m_scheme = value;
            }
        }

        public ParamCollection AuthParams
        {
            get { return m_authParams; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The scheme is cleared before the empty check, so ParseHeaderValue's initial reset with
        /// an empty string already wipes the "Digest" preset by constructors. The scheme is the
        /// text before the first whitespace. Example: "Digest realm=\"x\", nonce=\"y\"" gives
        /// scheme Digest and pos 6. A lone "Digest" contains no whitespace, leaves the scheme empty
        /// and is rejected.
        /// </summary>
        protected override bool SetHeaderValue(string headerValue)
        {
            m_scheme = String.Empty;
            m_authParams.Clear();

            if (headerValue == null || headerValue.Length == 0)
                return false;

            headerValue = headerValue.Trim();
            int pos = 0;

            if (m_hasScheme)
            {
                while (pos < headerValue.Length)
                {
                    if (Char.IsWhiteSpace(headerValue[pos]))
                    {
                        m_scheme = headerValue.Substring(0, pos);
                        break;
                    }

                    pos++;
                }

                if (m_scheme.Length == 0)
                    return false;
            }

            // With a scheme, pos sits on the whitespace after it, which is passed along to the
            // parameter parser. Without a scheme, pos is 0 and the whole value is parsed as
            // parameters.
            if (pos < headerValue.Length)
                m_authParams.Parse(headerValue.Substring(pos), ',');

            return true;
        }

        /// <summary>
        /// Rebuilds the value from fields: the scheme and a space when present, then the parameters
        /// joined by ParamCollection with ", ".
        /// </summary>
        protected override string GetHeaderValue()
        {
            StringBuilder retVal = new StringBuilder();

            if (m_hasScheme)
            {
                if (m_scheme.Length != 0)
                {
                    retVal.Append(m_scheme);
                    retVal.Append(' ');
                }
            }

            retVal.Append(m_authParams.ToString(", "));

            return retVal.ToString();
        }

        #endregion

        #region Members

        protected bool m_hasScheme = true;
        protected string m_scheme = String.Empty;
        protected ParamCollection m_authParams = new ParamCollection();

        #endregion
    }

    /// <summary>
    /// Has no scheme, so its whole value is read as auth parameters.
    /// </summary>
    public class AuthenticationInfo : AuthHeader
    {
        public AuthenticationInfo()
        {
            m_headerName = "Authentication-Info";
            m_hasScheme = false;
        }
    }

    /// <summary>
    /// Presets Digest as the scheme, which is replaced whenever a value is parsed.
    /// </summary>
    public class Authorization : AuthHeader
    {
        public Authorization()
        {
            m_headerName = "Authorization";
            m_hasScheme = true;
            m_scheme = "Digest";
        }
    }

    public class ProxyAuthenticate : AuthHeader
    {
        public ProxyAuthenticate()
        {
            m_headerName = "Proxy-Authenticate";
            m_hasScheme = true;
            m_scheme = "Digest";
        }
    }

    public class ProxyAuthorization : AuthHeader
    {
        public ProxyAuthorization()
        {
            m_headerName = "Proxy-Authorization";
            m_hasScheme = true;
            m_scheme = "Digest";
        }
    }

    public class WWWAuthenticate : AuthHeader
    {
        public WWWAuthenticate()
        {
            m_headerName = "WWW-Authenticate";
            m_hasScheme = true;
            m_scheme = "Digest";
        }
    }

	public class CSeq : SipHeader
	{
        public CSeq()
            : this(0, String.Empty)
        {
        }

        /// <summary>
        /// The method is stored as given here, without the null check the Method property applies.
        /// </summary>
        public CSeq(uint sequence, string method)
        {
            m_headerName = "CSeq";
            m_method = method;
            m_sequence = sequence;
        }

        public CSeq(CSeq cseq)
        {
            m_headerName = "CSeq";

            CopyFrom(cseq);
        }

        public void CopyFrom(CSeq cseq)
        {
            if (cseq == null)
                throw new ArgumentNullException("cseq");

            m_headerName = cseq.m_headerName;
            m_sequence = cseq.m_sequence;
            m_method = cseq.m_method;
            m_headerParams.CopyFrom(cseq.m_headerParams);
        }

        /// <summary>
        /// Compares only sequence and method, with case-sensitive string equality. Name and
        /// parameters are ignored.
        /// </summary>
        public bool IsEqualTo(CSeq cseq)
        {
            if (cseq == null)
                return false;

            if (m_sequence != cseq.m_sequence)
                return false;

            if (m_method != cseq.m_method)
                return false;

            return true;
        }


        #region Properties

        public uint Sequence
        {
            get { return m_sequence; }
            set { m_sequence = value; }
        }

        public string Method
        {
            get { return m_method; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                m_method = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Splits the trimmed text at the first whitespace into number and method, resetting both
        /// fields first so a rejection leaves 0 and empty. Example: "314 INVITE" gives 314 and
        /// INVITE. "314" alone has no whitespace and fails. The method must pass
        /// SipMethod.IsMethod, and the number must fit a uint, so "4294967296" fails. Only on
        /// success is the trimmed text passed to the base.
        /// </summary>
        protected override bool SetHeaderValue(string headerValue)
        {
            m_sequence = 0;
            m_method = String.Empty;

            if (headerValue == null)
                return false;

            string strSeq = null;

            headerValue = headerValue.Trim();
            int sep = 0;

            for (; sep < headerValue.Length; sep++)
            {
                if (Char.IsWhiteSpace(headerValue[sep]))
                {
                    strSeq = headerValue.Substring(0, sep).Trim();

                    // Stop when nothing follows the separator, leaving the method empty so the
                    // method check below rejects the value.
                    if ((sep = sep + 1) >= headerValue.Length)
                        break;

                    m_method = headerValue.Substring(sep).Trim();
                    break;
                }
            }
            
            if (strSeq == null || strSeq.Length == 0)
                return false;

            if (m_method == String.Empty || !SipMethod.IsMethod(m_method))
                return false;

            if (!UInt32.TryParse(strSeq, out m_sequence))
                return false;

            return base.SetHeaderValue(headerValue);
        }

        /// <summary>
        /// A header with no method formats as an empty value, so a default CSeq prints no value.
        /// </summary>
        protected override string GetHeaderValue()
        {
            if (m_method == String.Empty)
                return String.Empty;

            StringBuilder retVal = new StringBuilder();

            retVal.Append(m_sequence);
            retVal.Append(' ');
            retVal.Append(m_method);

            return retVal.ToString();
        }

        #endregion

        #region Members

        private uint m_sequence = 0;
        private string m_method = String.Empty;

        #endregion
	}

    /// <summary>
    /// The value is a single unsigned decimal integer, and parameters come only from the base
    /// parser.
    /// </summary>
    public abstract class IntBasedHeader : SipHeader
    {
        public void CopyFrom(IntBasedHeader header)
        {
            if (header == null)
                throw new ArgumentNullException("header");

            m_headerName = header.m_headerName;
            m_uintValue = header.m_uintValue;
            m_headerParams.CopyFrom(header.m_headerParams);
        }

        #region Properies

        public uint UintValue
        {
            get { return m_uintValue; }
            set { m_uintValue = value; }
        }

        /// <summary>
        /// The value starts at 0, so a new header formats as "0".
        /// </summary>
        protected override string GetHeaderValue()
        {
            return m_uintValue.ToString();
        }

        /// <summary>
        /// Example: " 70 " gives 70, while "abc" or "-5" is rejected and leaves the value at 0,
        /// because TryParse zeroes its output on failure.
        /// </summary>
        protected override bool SetHeaderValue(string headerValue)
        {
            m_uintValue = 0;

            if (headerValue == null || headerValue.Length == 0)
                return false;

            headerValue = headerValue.Trim();

            if (!UInt32.TryParse(headerValue, out m_uintValue))
                return false;

            return true;
        }

        #endregion

        #region Members

        private uint m_uintValue;

        #endregion
    }

	/// <summary>
	/// Each class from here on only fixes the header name. Parsing and formatting come from
	/// IntBasedHeader.
	/// </summary>
	public class Expires : IntBasedHeader
	{
        public Expires()
        {
            m_headerName = "Expires";
        }
	}

    public class MinExpires : IntBasedHeader
    {
        public MinExpires()
        {
            m_headerName = "Min-Expires";
        }
    }

	public class MaxForwards : IntBasedHeader
	{
        public MaxForwards()
        {
            m_headerName = "Max-Forwards";
        }
	}

    public class Timestamp : IntBasedHeader
    {
        public Timestamp()
        {
            m_headerName = "Timestamp";
        }
    }

    public class ContentLength : IntBasedHeader
    {
        public ContentLength()
        {
            m_headerName = "Content-Length";
        }
    }
}
