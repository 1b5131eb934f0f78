using System;
using System.Collections.Generic;
using System.Text;

namespace Lanvaria.SipStack.Protocol
{
    public class SipHeader
    {
        public SipHeader()
        {
        }

        #region Public static methods

        /// <summary>
        /// Gets sip header's name
        /// </summary>
        /// <param name="str">input string</param>
        /// <param name="pos">input - offfset to begin pos, output - offset to char after ':'</param>
        /// <returns>Returns trimmed header's name or empty string</returns>
        public static string GetHeaderName(string str, ref int pos)
        {
            if (null == str) {
                return String.Empty;
            }

            // On a missing colon pos becomes -1 and the result is empty; on success pos points at
            // the colon itself, not the char after it. Example: "To : x" from 0 gives "To" and pos
            // 3.
            int headerNameBegin = pos;
            pos = str.IndexOf(ParserTools.COLON_CHAR, pos);

            if (pos == -1) {
                return String.Empty;
            }

            return str.Substring(headerNameBegin, pos - headerNameBegin).Trim();
        }

        /// <summary>
        /// Gets separated by commas header's value/s
        /// </summary>
        /// <param name="str">Sip message or header's list (inputs)</param>
        /// <param name="startIndex">First char after begining of header's value or end of previous header's value )begining of next header's value (inputs)</param>
        /// <returns>Returns list of parsed and trimmed header's values
        /// startIndex - First char after end of current header's value / or end of message string</returns>
        public static List<string> GetHeaderValues(string str, int startIndex)
        {
            List<string> retVal = new List<string>();
            if (null == str) {
                return retVal;
            }

            // Commas inside double quotes or angle brackets do not split values. Example: "a,
            // \"b,c\", <d,e>" gives a, "b,c", <d,e>.
            while (startIndex < str.Length) {
                int commaPos = ParserTools.FindOutsideOfQuoted(str, ParserTools.COMMA_CHAR, startIndex);
                string s = null;
                if (commaPos != -1) {
                    s = str.Substring(startIndex, commaPos - startIndex).Trim();                    
                    // A trailing comma ends the loop with no extra empty item; "a," gives just
                    // "a".
                    startIndex = commaPos = commaPos + 1; //Next char after ','
                }
                else {
                    //End of string reached
                    s = str.Substring(startIndex).Trim();
                    startIndex = str.Length;
                }

                retVal.Add(s);
            }

            // A null input gives an empty list, but an empty string or a startIndex at or past the
            // end gives one empty value.
            if (retVal.Count == 0) {
                retVal.Add(String.Empty);
            }

            return retVal;
        }

        public static string HeadersToString(string headerName, SipHeader[] headers)
        {
            // Produces "Name: v1;p, v2" for several headers; an empty name leaves out the "Name: "
            // prefix, and an empty array gives "".
            if (null != headerName && null != headers) {
                StringBuilder sb = null;

                int i = 0;
                while (i < headers.Length) {
                    SipHeader header = headers[i];

                    if (sb == null) {
                        sb = new StringBuilder();

                        if (headerName != "") {
                            sb.Append(headerName);
                            sb.Append(ParserTools.COLON_CHAR);
                            sb.Append(ParserTools.SP_CHAR);
                        }
                    }
                    else {
                        sb.Append(ParserTools.COMMA_CHAR);
                        sb.Append(ParserTools.SP_CHAR);
                    }

                    sb.Append(header.HeaderValue);
                    // Parameters are joined after a ';' only when present, so a header without
                    // parameters adds no stray separator.
                    if (header.HeaderParams.Count > 0) {
                        sb.Append(ParserTools.SEMI_CHAR);
                        sb.Append(header.HeaderParams.ToString());
                    }

                    ++i;
                }

                if (sb != null) {
                    return sb.ToString();
                }
            }

            return String.Empty;
        }
        #endregion

        #region Parsing methods

        //Parses header's value, setting SipHeader subclass to string assigned via argument.
        //Returns false if str is null or has invalid syntax.
        public bool ParseHeaderValue(string str)
        {
            // The value and parameters are reset first, so a failed parse leaves the header empty
            // rather than holding its old value.
            m_headerParams.Clear();
            SetHeaderValue("");

            if (null == str) {
                return false;
            }

            string headerValue = null;
            int pos = 0;
            // The value ends at the first ';' outside quotes or angle brackets. Example:
            // "<sip:a;b>;tag=1" gives value "<sip:a;b>" and parameters "tag=1".
            pos = ParserTools.FindOutsideOfQuoted(str, ParserTools.SEMI_CHAR, pos);
            if (pos == -1) {
                pos = str.Length;
            }

            if (pos >= str.Length) {
                headerValue = str.Trim();
            }
            else {
                headerValue = str.Substring(0, pos).Trim();
            }

            // With no ';' pos is str.Length, so the step past it stays past the end and no
            // parameters are parsed.
            pos = pos + 1; //Next char after ';'
            if (pos < str.Length) {
                m_headerParams.Parse(str.Substring(pos).Trim(), ParserTools.SEMI_CHAR);
            }

            // Parameters are already stored when a subclass rejects the value, so on false
            // HeaderParams can still hold what was parsed.
            if (!SetHeaderValue(headerValue)) {
                return false;
            }
            return true;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns string representation of this object.
        /// </summary>
        public override string ToString()
        {
            return HeadersToString(m_headerName, new SipHeader[] { this });
        }

        /// <summary>
        /// Copies properties from the specified <see cref="SipHeader"/>.
        /// </summary>
        /// <param name="header"><see cref="SipHeader"/> where properties are copied.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="header"/> is null.</exception>
        public void CopyFrom(SipHeader header)
        {
            if (header == null) throw new ArgumentNullException("header");

            this.m_headerName = header.m_headerName;

            this.m_headerParams.CopyFrom(header.m_headerParams);

            // The value goes through the virtual setter, so a subclass parses it again from the
            // source's text form.
            SetHeaderValue(header.GetHeaderValue());
        }

        /// <summary>
        /// Clears the object to its original state - as a new created object.
        /// </summary>
        public virtual void Clear()
        {
            m_headerName = "";

            m_headerParams.Clear();

            SetHeaderValue("");
        }

        #endregion

        #region Properties implementation

        /// <summary>
        /// Header name.
        /// </summary>
        public string HeaderName
        {
            set { m_headerName = value ?? ""; }
            get { return m_headerName; }
        }

        /// <summary>
        /// Gets or sets parsed header value.
        /// </summary>
        public string HeaderValue
        {
            set { SetHeaderValue(value ?? ""); }
            get { return GetHeaderValue(); }
        }

        /// <summary>
        /// Gets list of parsed header value parameters. 
        /// </summary>
        public ParamCollection HeaderParams
        {
            get { return m_headerParams; }
        }
        #endregion

        #region Virtual methods

        /// <summary>
        /// Sets header value.
        /// </summary>
        /// <param name="headerValue">Header value</param>
        /// <returns>Returns true if successfull.</returns>
        protected virtual bool SetHeaderValue(string headerValue)
        {
            // The base class accepts any text, so it never reports failure.
            m_headerValue = headerValue; return true;
        }

        /// <summary>
        /// Gets header value.
        /// </summary>
        protected virtual string GetHeaderValue()
        {
            return m_headerValue;
        }

        #endregion

        /// <summary>
        /// Header name.
        /// </summary>
        protected string m_headerName = "";

        private string m_headerValue = ""; //Header value.
        protected ParamCollection m_headerParams = new ParamCollection(); //Header value parameters.
    }

public abstract class AuthHeader : SipHeader
{
    /// <summary>
    /// Copies properties from the specified <see cref="AuthHeader"/>.
    /// </summary>
    /// <param name="header"><see cref="AuthHeader"/> where properties are copied.</param>
    public void CopyFrom(AuthHeader header)
    {
        if (header == null) throw new ArgumentNullException("header");

        m_headerName = header.m_headerName;
        m_hasScheme = header.m_hasScheme;
        m_scheme = header.m_scheme;

        m_authParams.CopyFrom(header.m_authParams);
        m_headerParams.CopyFrom(header.m_headerParams);
    }

    #region Properties implementation

    /// <summary>
    /// Gets or sets autoritization scheme.
    /// </summary>
    public string AuthScheme
    {
        set { if (value == null) throw new System.ArgumentNullException("value"); m_scheme = value; }
        get { return m_scheme; }
    }

    /// <summary>
    /// Gets list of autoritization parameters.
    /// </summary>
    public ParamCollection AuthParams
    {
        get { return m_authParams; }
    }

    #endregion

    #region Protected virtual methods

    protected override bool SetHeaderValue(string headerValue)
    {
        m_scheme = "";
        m_authParams.Clear();

        // The scheme and auth parameters are reset before the check, so an empty value leaves both
        // empty.
        if (null == headerValue || headerValue.Length == 0) {
            return false;
        }

        headerValue = headerValue.Trim();

        int pos = 0;
        if (m_hasScheme) {
            // The scheme is everything before the first whitespace; text without any whitespace,
            // like "Digest", sets no scheme and fails.
            while (pos < headerValue.Length) {
                if (Char.IsWhiteSpace(headerValue[pos]) == false) {
                    ++pos;
                }
                else {
                    m_scheme = headerValue.Substring(0, pos);
                    break;
                }
            }

            if (m_scheme.Length == 0) {
                return false;
            }
        }

        // Without a scheme pos is still 0, so the whole value is read as comma-separated
        // parameters, as Authentication-Info needs.
        if (pos < headerValue.Length) {
            m_authParams.Parse(headerValue.Substring(pos), ',');
        }

        return true;
    }

    protected override string GetHeaderValue()
    {
        StringBuilder retVal = new StringBuilder();
        // When m_hasScheme is false, or the scheme is empty, output is only the parameters joined
        // by ", ".
        if (m_hasScheme && m_scheme.Length != 0) {
            retVal.Append(m_scheme);
            retVal.Append(' ');
        }
        retVal.Append(m_authParams.ToString(", "));
        return retVal.ToString();
    }

    #endregion

    #region Protected variables        

    protected bool m_hasScheme = true;
    protected string m_scheme = string.Empty;
    protected ParamCollection m_authParams = new ParamCollection();

    #endregion
}

/// <summary>
/// Represents Sip Authentication-Info header.
/// RFC 3261
/// </summary>
public class AuthenticationInfo : AuthHeader
{
    public AuthenticationInfo()
    {
        m_headerName = "Authentication-Info";
        // Authentication-Info carries parameters only, with no leading scheme word.
        m_hasScheme = false;
    }
}

/// <summary>
/// Represents Sip Authorization header.
/// RFC 3261
/// </summary>
public class Authorization : AuthHeader
{
    public Authorization()
    {
        m_headerName = "Authorization";
        m_hasScheme = true;
        // "Digest" is the default scheme until a parsed value or the AuthScheme setter replaces
        // it.
        m_scheme = "Digest";
    }
}

/// <summary>
/// Represents Sip Proxy-Authenticate header.
/// RFC 3261
/// </summary>
public class ProxyAuthenticate : AuthHeader
{
    public ProxyAuthenticate()
    {
        m_headerName = "Proxy-Authenticate";
        m_hasScheme = true;
        m_scheme = "Digest";
    }
}

/// <summary>
/// Represents Sip Proxy-Authorization header.
/// RFC 3261
/// </summary>
public class ProxyAuthorization : AuthHeader
{
    public ProxyAuthorization()
    {
        m_headerName = "Proxy-Authorization";
        m_hasScheme = true;
        m_scheme = "Digest";
    }
}

/// <summary>
/// Represents Sip WWW-Authenticate header.
/// RFC 3261
/// </summary>
public class WWWAuthenticate : AuthHeader
{
    public WWWAuthenticate()
    {
        m_headerName = "WWW-Authenticate";
        m_hasScheme = true;
        m_scheme = "Digest";
    }
}
/// <summary>
/// Represents Sip CSeq header.
/// RFC 3261
/// </summary>
public class CSeq : SipHeader
{
    #region Constructors and destructor

    public CSeq()
        : this(0, "")
    {
    }

    uint m_sequence = 0;
    string m_method = "";

    public CSeq(uint sequence, string method)
    {
        m_headerName = "CSeq";
        m_method = method;
        m_sequence = sequence;
    }

    public CSeq(CSeq cseq)
    {
        m_headerName = "CSeq";

        // The header name is set first, but CopyFrom then overwrites it with the source's name.
        CopyFrom(cseq);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Copies properties from the specified <see cref="CSeq"/>.
    /// </summary>
    /// <param name="cseq"><see cref="CSeq"/> where properties are copied.</param>
    /// <exception cref="ArgumentNullException">when <paramref name="cseq"/> parameter is null.</exception>       
    public void CopyFrom(CSeq cseq)
    {
        if (cseq == null) throw new ArgumentNullException("cseq");

        this.m_headerName = cseq.m_headerName;

        this.m_sequence = cseq.m_sequence;
        this.m_method = cseq.m_method;

        this.m_headerParams.CopyFrom(cseq.m_headerParams);
    }

    /// <summary>
    /// Returns true if specified <see cref="CSeq"/> is equal to this CSeq
    /// </summary>
    public bool IsEqualTo(CSeq cseq)
    {
        // The comparison checks only sequence and method; the header name and parameters are
        // ignored, and the method compare is case-sensitive.
        return cseq != null && m_sequence == cseq.m_sequence && m_method == cseq.m_method;
    }

    #endregion Public methods

    #region Properties implementation

    public uint Sequence
    {
        get { return m_sequence; }
        set { m_sequence = value; }
    }

    public string Method
    {
        get { return m_method; }
        set { if (value == null) throw new ArgumentNullException("value"); m_method = value; }
    }
    #endregion

    #region Protected methods

    protected override bool SetHeaderValue(string headerValue)
    {
        m_sequence = 0;
        m_method = "";

        if (null == headerValue)
            return false;

        string seqStr = null;

        headerValue = headerValue.Trim();

        int posStart = 0;
        // Sequence and method are split at the first whitespace. Example: "  101 INVITE " gives
        // 101 and "INVITE".
        while (posStart < headerValue.Length) {
            if (char.IsWhiteSpace(headerValue[posStart]) == false) {
                ++posStart;
            }
            else {
                seqStr = headerValue.Substring(0, posStart).Trim();

                posStart = posStart + 1; //Next char after whitespace
                if (posStart < headerValue.Length)
                    m_method = headerValue.Substring(posStart).Trim();

                break;
            }
        }

        // A value with no whitespace, like "101", leaves seqStr null and fails, as does a missing
        // method.
        if (seqStr == null || seqStr.Length == 0) {
            return false;
        }

        if (m_method == "") {
            return false;
        }

        // A negative number or one above uint.MaxValue (4294967295) fails to parse; m_sequence is
        // then 0.
        if (!uint.TryParse(seqStr, out m_sequence)) {
            return false;
        }

        // The base stores the trimmed text, but GetHeaderValue rebuilds it from the parsed parts
        // and never reads it back.
        return base.SetHeaderValue(headerValue);
    }

    protected override string GetHeaderValue()
    {
        // With no method the header prints as an empty value even when the sequence is not zero.
        if (m_method == "") {
            return "";
        }

        StringBuilder sb = new StringBuilder();
        sb.Append(m_sequence);
        sb.Append(ParserTools.SP_CHAR);
        sb.Append(m_method);
        return sb.ToString();
    }
    #endregion Protected methods
}

abstract public class IntBasedHeader : SipHeader
{
    #region Public methods

    /// <summary>
    /// Copies data from the specified header.
    /// </summary>
    /// <param name="header">Source IntBasedHeader header</param>
    public void CopyFrom(IntBasedHeader header)
    {
        if (header == null) throw new ArgumentNullException("header");

        this.m_headerName = header.m_headerName;
        this.m_uintValue = header.m_uintValue;

        this.m_headerParams.CopyFrom(header.m_headerParams);
    }

    #endregion Public methods

    #region Properties implementation

    public uint UintValue
    {
        get { return m_uintValue; }
        set { m_uintValue = value; }
    }
    #endregion

    #region Protected methods

    protected override string GetHeaderValue()
    {
        return m_uintValue.ToString();
    }

    protected override bool SetHeaderValue(string headerValue)
    {
        // m_uintValue is 0 after any failed parse, the same as a parsed "0".
        m_uintValue = 0;

        if (null == headerValue || headerValue.Length == 0) {
            return false;
        }

        string uintValueStr = headerValue.Trim();
        // Only an unsigned 32-bit number is accepted; "-1" or "4294967296" fail.
        if (!uint.TryParse(uintValueStr, out m_uintValue)) {
            return false;
        }

        return true;
    }
    #endregion Protected methods

    private uint m_uintValue = 0;
}

/// <summary>
/// Represents Sip Expires header.
/// NOTE: This class behaves like uint.
/// RFC 3261
/// </summary>
public class Expires : IntBasedHeader
{
    public Expires()
    {
        m_headerName = "Expires";
    }
}

/// <summary>
/// Represents Sip Min-Expires header.
/// NOTE: This class behaves like uint.
/// RFC 3261
/// </summary>
public class MinExpires : IntBasedHeader
{
    public MinExpires()
    {
        m_headerName = "Min-Expires";
    }
}

/// <summary>
/// Represents Sip Max-Forwards header.
/// NOTE: This class behaves like uint.
/// RFC 3261
/// </summary>
public class MaxForwards : IntBasedHeader
{
    public MaxForwards()
    {
        m_headerName = "Max-Forwards";
    }
}

/// <summary>
/// Represents Sip Timestamp header.
/// NOTE: This class behaves like uint.
/// RFC 3261
/// </summary>
public class Timestamp : IntBasedHeader
{
    public Timestamp()
    {
        m_headerName = "Timestamp";
    }
}

/// <summary>
/// Represents Content-Length header.
/// </summary>
public class ContentLength : IntBasedHeader
{
    public ContentLength()
    {
        m_headerName = "Content-Length";
    }
}
}
