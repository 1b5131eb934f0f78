/*
 * Holds one SIP message as a start line, one list per known header, a list of unrecognized
 * headers, a text body, a separate byte buffer and the local and remote endpoints. Parse clears
 * the object, cuts the raw text at the first blank line into a header block and a body, splits the
 * block into CRLF lines and joins folded lines. It then passes each header line to
 * ParseSingleLine, which picks the target list by name. ToString walks the same lists in a fixed
 * order to rebuild the text, and CopyFrom refills this object from another message using new
 * header objects. The properties expose each list live, plus a first-entry accessor whose setter
 * replaces only entry zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using Lanvaria.Common.Utils;

namespace Lanvaria.SipStack.Protocol
{
    /// <summary>
    /// Класс, описывающий полное сообщение по протоколу SIP
    /// </summary>
    public class SipMessage
    {
        /// <summary>
        /// Clear and Parse reset and refill this object in place for the whole life of the message;
        /// only the StartLine setter swaps in a different instance.
        /// </summary>
        private StartLine m_startLine = new StartLine();

        /// <summary>
        /// Each known header has its own list, so repeated lines add to it in arrival order. Typed
        /// lists hold the specialised header classes, and SipHeader lists hold plain values.
        /// ToString, CopyFrom and Clear each walk every list by hand, so adding a header means
        /// editing all three, ParseSingleLine and the property region.
        /// </summary>
        private List<SipHeader> m_accept = new List<SipHeader>();
        private List<SipHeader> m_acceptEncoding = new List<SipHeader>();
        private List<SipHeader> m_acceptLanguage = new List<SipHeader>();
        private List<SipHeader> m_alertInfo = new List<SipHeader>();
        private List<SipHeader> m_allow = new List<SipHeader>();
        private List<AuthenticationInfo> m_authenticationInfo = new List<AuthenticationInfo>();
        private List<Authorization> m_authorization = new List<Authorization>();
        private List<SipHeader> m_callid = new List<SipHeader>();
        private List<SipHeader> m_callInfo = new List<SipHeader>();
        private List<Contact> m_contact = new List<Contact>();
        private List<SipHeader> m_contentDisposition = new List<SipHeader>();
        private List<SipHeader> m_contentEncoding = new List<SipHeader>();
        private List<SipHeader> m_contentLanguage = new List<SipHeader>();
        private List<ContentLength> m_contentLength = new List<ContentLength>();
        private List<SipHeader> m_contentType = new List<SipHeader>();
        private List<CSeq> m_cseq = new List<CSeq>();
        private List<SipHeader> m_date = new List<SipHeader>();
        private List<SipHeader> m_errorInfo = new List<SipHeader>();
        private List<Expires> m_expires = new List<Expires>();
        private List<From> m_from = new List<From>();
        private List<SipHeader> m_inReplyTo = new List<SipHeader>();
        private List<MaxForwards> m_maxForwards = new List<MaxForwards>();
        private List<MinExpires> m_minExpires = new List<MinExpires>();
        private List<SipHeader> m_mimeVersion = new List<SipHeader>();
        private List<SipHeader> m_organization = new List<SipHeader>();
        private List<SipHeader> m_priority = new List<SipHeader>();
        private List<ProxyAuthenticate> m_proxyAuthenticate = new List<ProxyAuthenticate>();
        private List<ProxyAuthorization> m_proxyAuthorization = new List<ProxyAuthorization>();
        private List<SipHeader> m_proxyRequire = new List<SipHeader>();
        private List<RecordRoute> m_recordRoute = new List<RecordRoute>();
        private List<ReplyTo> m_replyTo = new List<ReplyTo>();
        private List<SipHeader> m_require = new List<SipHeader>();
        private List<SipHeader> m_retryAfter = new List<SipHeader>();
        private List<Route> m_route = new List<Route>();
        private List<SipHeader> m_server = new List<SipHeader>();
        private List<SipHeader> m_subject = new List<SipHeader>();
        private List<SipHeader> m_supported = new List<SipHeader>();
        private List<SipHeader> m_timestamp = new List<SipHeader>();
        private List<To> m_to = new List<To>();
        private List<SipHeader> m_unsupported = new List<SipHeader>();
        private List<SipHeader> m_userAgent = new List<SipHeader>();
        private List<Via> m_via = new List<Via>();
        private List<SipHeader> m_warning = new List<SipHeader>();
        private List<WWWAuthenticate> m_wwwAuthenticate = new List<WWWAuthenticate>();

        /// <summary>
        /// Lines whose name matches none of the branches in ParseSingleLine land here. ToString
        /// groups these entries by HeaderName, so each entry must carry one.
        /// </summary>
        private List<SipHeader> m_otherHeaders = new List<SipHeader>();

        /// <summary>
        /// Holds the text after the blank line that ends the headers. Parse fills it, ToString
        /// appends it unchanged after the header block, and Clear resets it to the empty string.
        /// The setter refuses null, so the field is never null.
        /// </summary>
        private string m_messageBody = "";

        /// <summary>
        /// Kept apart from m_messageBody. Parse, ToString and Clear do not touch it; only the
        /// Content setter and CopyFrom write it.
        /// </summary>
        private byte[] m_Content = new byte[0];

        /// <summary>
        /// The constructor, Clear and CopyFrom each replace both endpoints with new IPEndPoint
        /// objects, and the setters refuse null, so they are not null after construction.
        /// </summary>
        private IPEndPoint m_LocalPoint = null;
        private IPEndPoint m_RemotePoint = null;


        /// <summary>
        /// ctor
        /// </summary>
        public SipMessage()
        {
             // Both endpoints start as any address with port 0, the same value Clear restores, so
             // they can be read before any transport data is set.
             m_LocalPoint = new IPEndPoint(IPAddress.Any, 0);
             m_RemotePoint = new IPEndPoint(IPAddress.Any, 0);
        }

        /// <summary>
        /// Разбирает сообщение SIP из строки
        /// </summary>
        /// <param name="str"></param>
        /// <returns>true - успешный разбор</returns>
        public bool Parse(string str)
        {
            // Очищаем для вновь загружаемого сообщения
            Clear();

            // Если строка пуста - выход
            if( str == null || str.Length == 0)
                return false;

            // Отделяет сообщение от контента и разбирает его в строки
            string sm = SeparateMsgFromContent(str);

            // Если сообщения нет - выход
            if (sm == null)
                return false;

            // Разбиваем сообщение на строки
            string[] lines = SplitToLines(sm);

            // Если нет строк - выход
            if (lines.Length == 0)
                return false;

            // Разбираем стартовую строку
            if (!m_startLine.Parse(lines[0]))
                return false;

            // Объединяем строки заголовков, состоящие из более чем
            // одной линии
            RemoveMultiLines(lines);

            // Разбираем остальные строки заголовков
            ParseLines(lines);

            // Reaching here means the start line parsed. Header values that their classes reject
            // are dropped silently and do not make Parse fail. On an early false the object is not
            // rolled back, so it may still hold a body already cut from the text. Parse begins
            // with Clear, which resets the endpoints to any address and port 0, so set LocalPoint
            // and RemotePoint after parsing, not before.
            return true;
        }




        #region Разбор сообщения ====================================================
        /// <summary>
        /// Отделяет сообщение от контента и разбирает его в строки
        /// </summary>
        /// <param name="str"></param>
        /// <returns>Строка сообщений или null, если разбор окончен с ошибкой</returns>
        private string SeparateMsgFromContent(string str)
        {
            // Перввая линия в сообщении отделяется от контента пустой строкой,
            // заканчивающейся \r\n
            int idx = str.IndexOf("\r\n\r\n");

            // Если отделительной строки нет - выходим
            if (idx == -1)
                return null;

            // Выделяем строку сообщения
            string sipmsg = str.Substring(0, idx);

            // Steps past the four separator characters. For "A: 1\r\n\r\nbody" the separator is
            // found at index 4, so idx becomes 8, the first character of "body".
            idx += 4;

            // Остальная часть - это содержимое
            if (idx < str.Length)
                m_messageBody = str.Substring(idx);

            // When nothing follows the separator, idx equals str.Length and the body keeps the
            // empty string that Clear gave it. Only the first blank line counts, so a body that
            // itself contains "\r\n\r\n" stays whole. The returned block has no trailing line
            // break, because the substring stops right before the separator.
            return sipmsg;
        }
        /// <summary>
        /// Разбиваем сообщение на строки
        /// </summary>
        /// <param name="sipmsg"></param>
        /// <returns></returns>
        private string[] SplitToLines(string sipmsg)
        {
            // Only CRLF counts as a line break here; a bare LF stays inside the line it appears
            // in.
            string[] sep = new string[] { "\r\n" };
            // RemoveEmptyEntries drops empty pieces, for example from a CRLF at the very start of
            // the text. For "\r\nINVITE x" the result is just "INVITE x", so lines[0] is the first
            // line with text. An empty block yields an empty array, which Parse rejects.
            string[] lines = sipmsg.Split( sep, StringSplitOptions.RemoveEmptyEntries);
            return lines;
        }
        /// <summary>
        /// Объединяет линии в одну, если не хватило одной линии для разбора
        /// </summary>
        /// <param name="lines"></param>
        private void RemoveMultiLines(string[] lines)
        {
            // The loop starts at 1 because a folded line needs a line before it. Lines are changed
            // in place, and ParseLines relies on the null markers left here, so this must run
            // before ParseLines.
            for(int i=1; i<lines.Length; i++)
            {
                string ss = lines[i];
                int pos = 0;
                // pos starts at 0 and only moves if the line begins with characters that
                // SkipWhiteSpace steps over. A normal header line starts with its name, so pos
                // stays 0 and the line is left alone.
                ParserTools.SkipWhiteSpace(ss, ref pos);
                // pos > 0 marks a line that began with blanks, which the code treats as a
                // continuation of the previous line. pos < ss.Length excludes a line made only of
                // blanks, which stays where it is.
                if ( pos > 0 && pos < ss.Length)
                {
                    // The leading blanks are replaced by a single space. For lines[1] = "Subject:
                    // Hello" and lines[2] = "   world", lines[1] becomes "Subject: Hello world"
                    // and lines[2] becomes null.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(lines[i - 1]);
                    sb.Append(' ');
                    sb.Append(ss.Substring(pos));
                    lines[i-1] = sb.ToString();
                    // The null tells ParseLines to skip this slot. The array keeps its length, so
                    // later indexes do not move.
                    lines[i] = null;
                }
            }

        }
        /// <summary>
        /// Разбирает линии с именем:<пробел>значением
        /// </summary>
        /// <param name="lines"></param>
        private void ParseLines(string[] lines)
        {
            // The loop starts at 1 because lines[0] is the start line, which Parse has already
            // handled.
            for( int i=1; i<lines.Length; i++ )
            {
                string ss = lines[i];
                // Null slots are lines that RemoveMultiLines merged into the line before them.
                if (ss == null)
                    continue;
                // pos is reset for each line because GetHeaderName reads from it and moves it; the
                // value is then cut relative to where pos is left.
                int pos = 0;
                string name = SipHeader.GetHeaderName(ss, ref pos);
                // A line for which no name comes back is skipped without failing Parse.
                if (name.Length == 0)
                    continue;
                string val = null;
                // The value starts two characters past pos, matching the "name:<space>value" form
                // in the summary. If pos is left on the colon of "CSeq: 1 INVITE" (pos 4), the
                // check tests 5 against length 14 and Substring(6) yields "1 INVITE". When the
                // line ends at or just after the separator, the value is the empty string.
                if ((++pos) < ss.Length)
                    val = ss.Substring(++pos);
                else
                    val = "";
                // Empty values still go to ParseSingleLine; whether they are kept depends on each
                // header class's ParseHeaderValue.
                ParseSingleLine(name, val);
            }
        }
        /// <summary>
        /// Разбирает линию, разделяя на отдельные заголовки
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void ParseSingleLine(string name, string value)
        {
            // Разделяем значение линии на отдельные заголовки
            List<string> headerValues = SipHeader.GetHeaderValues(value, 0);

            // === Accept ===========================================
            if (ParserTools.StringsAreEqual(false, name, "Accept"))
            {
                // ParseSingleLine compares the name with each known header in turn through
                // ParserTools.StringsAreEqual, and only the first matching branch runs; a name
                // that matches none goes to m_otherHeaders. Most branches parse every piece that
                // GetHeaderValues returned as a separate header. If "Allow: INVITE, ACK" comes
                // back as two pieces, it gives two entries, just as two separate Allow lines
                // would.
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        // The name is stamped only after a successful parse, with a fixed spelling
                        // rather than the received one. A piece that fails to parse is dropped and
                        // leaves no trace.
                        h.HeaderName = "Accept";
                        m_accept.Add(h);
                    }
                }
            }
            // === Accept-Encoding ==================================
            else if (ParserTools.StringsAreEqual(false, name, "Accept-Encoding"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Accept-Encoding";
                        m_acceptEncoding.Add(h);
                    }
                }
            }
            // === Accept-Language ==================================
            else if (ParserTools.StringsAreEqual(false, name, "Accept-Language"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Accept-Language";
                        m_acceptLanguage.Add(h);
                    }
                }
            }
            // === Alert-Info =======================================
            else if (ParserTools.StringsAreEqual(false, name, "Alert-Info"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Alert-Info";
                        m_alertInfo.Add(h);
                    }
                }
            }
            // === Authentication-Info ==============================
            else if (ParserTools.StringsAreEqual(false, name, "Authentication-Info"))
            {
                // Authentication-Info goes to its class as one whole value instead of being split,
                // because its name=value parameters are themselves joined by commas. Each line
                // therefore adds at most one entry.
                AuthenticationInfo h = new AuthenticationInfo();
                if (h.ParseHeaderValue(value))
                {
                    m_authenticationInfo.Add(h);
                }
            }
            // === Authorization ====================================
            else if (ParserTools.StringsAreEqual(false, name, "Authorization"))
            {
                // Authorization is handled the same way, as one whole value. Typed classes get no
                // HeaderName here; ToString and the matching setter stamp it later.
                Authorization h = new Authorization();
                if (h.ParseHeaderValue(value))
                {
                    m_authorization.Add(h);
                }
            }
            // === Allow ============================================
            else if (ParserTools.StringsAreEqual(false, name, "Allow"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Allow";
                        m_allow.Add(h);
                    }
                }
            }
            // === Call-ID ==========================================
            else if (ParserTools.StringsAreEqual(false, name, "Call-ID") ||
                ParserTools.StringsAreEqual(false, name, "i"))
            {
                // "i" is the compact form of Call-ID, and both spellings are stored under
                // "Call-ID". The value is taken whole, so each line adds at most one entry.
                SipHeader h = new SipHeader();
                if (h.ParseHeaderValue(value))
                {
                    h.HeaderName = "Call-ID";
                    m_callid.Add(h);
                }
            }
            // === Call-Info ========================================
            else if (ParserTools.StringsAreEqual(false, name, "Call-Info"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Call-Info";
                        m_callInfo.Add(h);
                    }
                }
            }
            // === Contact ==========================================
            else if (ParserTools.StringsAreEqual(false, name, "Contact") ||
                ParserTools.StringsAreEqual(false, name, "m"))
            {
                // "m" is the compact form of Contact. Each piece becomes its own Contact, so a
                // line listing several addresses gives several entries. Unlike the plain SipHeader
                // branches, no HeaderName is assigned here.
                foreach (string str in headerValues)
                {
                    Contact h = new Contact();
                    if (h.ParseHeaderValue(str))
                        m_contact.Add(h);
                }
            }
            // === Content-Disposition ==============================
            else if (ParserTools.StringsAreEqual(false, name,
                "Content-Disposition"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Content-Disposition";
                        m_contentDisposition.Add(h);
                    }
                }
            }
            // === Content-Encoding =================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Content-Encoding") ||
                ParserTools.StringsAreEqual(false, name,
                "e"))
            {
                // "e" is the compact form of Content-Encoding; entries are stored under the full
                // name.
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Content-Encoding";
                        m_contentEncoding.Add(h);
                    }
                }
            }
            // === Content-Language =================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Content-Language"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Content-Language";
                        m_contentLanguage.Add(h);
                    }
                }
            }
            // === Content-Length ===================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "Content-Length") || 
                ParserTools.StringsAreEqual(false, name, 
                "l"))
            {
                // "l" is the compact form. The stored value is whatever the text said; nothing
                // here checks it against the length of m_messageBody.
                foreach (string str in headerValues)
                {
                    ContentLength h = new ContentLength();
                    if (h.ParseHeaderValue(str))
                        m_contentLength.Add(h);
                }
            }
            // === Content-Type =====================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "Content-Type") || 
                ParserTools.StringsAreEqual(false, name, 
                "c"))
            {
                // "c" is the compact form of Content-Type, stored under the full name.
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Content-Type";
                        m_contentType.Add(h);
                    }
                }
            }
            // === CSeq =============================================
            else if (ParserTools.StringsAreEqual(false, name, "CSeq"))
            {
                foreach (string str in headerValues)
                {
                    // Each CSeq piece is parsed by its own class. A message usually carries one,
                    // and the CSeq property returns only the first.
                    CSeq h = new CSeq();
                    if (h.ParseHeaderValue(str))
                        m_cseq.Add(h);
                }
            }
            // === Date =============================================
            else if (ParserTools.StringsAreEqual(false, name, "Date"))
            {
                // Taken whole and not split into pieces, since a date value carries a comma after
                // the day name.
                SipHeader h = new SipHeader();
                // Подразумевается только один заголовок
                if (h.ParseHeaderValue(value))
                {
                    h.HeaderName = "Date";
                    m_date.Add(h);
                }
            }
            // === Error-Info =======================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "Error-Info"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Error-Info";
                        m_errorInfo.Add(h);
                    }
                }
            }
            // === Expires ==========================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "Expires"))
            {
                foreach (string str in headerValues)
                {
                    // Expires pieces are stored as typed objects, yet ToString writes them through
                    // HeadersToString like the plain lists.
                    Expires h = new Expires();
                    if (h.ParseHeaderValue(str))
                        m_expires.Add(h);
                }
            }
            // === From =============================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "From") ||
                ParserTools.StringsAreEqual(false, name, 
                "f"))
            {
                // "f" is the compact form of From.
                foreach (string str in headerValues)
                {
                    From h = new From();
                    if (h.ParseHeaderValue(str))
                        m_from.Add(h);
                }
            }
            // === In-Reply-To ======================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "In-Reply-To"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "In-Reply-To";
                        m_inReplyTo.Add(h);
                    }
                }
            }
            // === Max-Forwards =====================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "Max-Forwards"))
            {
                foreach (string str in headerValues)
                {
                    // Max-Forwards and Min-Expires below are typed like Expires and are written
                    // back through HeadersToString.
                    MaxForwards h = new MaxForwards();
                    if (h.ParseHeaderValue(str))
                        m_maxForwards.Add(h);
                }
            }
            // === Min-Expires ======================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "Min-Expires"))
            {
                foreach (string str in headerValues)
                {
                    MinExpires h = new MinExpires();
                    if (h.ParseHeaderValue(str))
                        m_minExpires.Add(h);
                }
            }
            // === MIME-Version =====================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "MIME-Version"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "MIME-Version";
                        m_mimeVersion.Add(h);
                    }
                }
            }
            // === Organization =====================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Organization"))
            {
                // Organization, Priority, Server, Subject and User-Agent are free text taken
                // whole, so commas inside them do not create extra entries. Each such line adds at
                // most one entry.
                SipHeader h = new SipHeader();
                if (h.ParseHeaderValue(value))
                {
                    h.HeaderName = "Organization";
                    m_organization.Add(h);
                }
            }
            // === Priority =========================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Priority"))
            {
                SipHeader h = new SipHeader();
                if (h.ParseHeaderValue(value))
                {
                    h.HeaderName = "Priority";
                    m_priority.Add(h);
                }
            }
            // === Proxy-Authenticate ===============================
            else if (ParserTools.StringsAreEqual(false, name, 
                "Proxy-Authenticate"))
            {
                // Challenge and credential headers are parsed whole by their classes, because
                // their parameter lists use commas. Several challenges arrive only as separate
                // lines, and each line adds one entry.
                ProxyAuthenticate h = new ProxyAuthenticate();
                if (h.ParseHeaderValue(value))
                    m_proxyAuthenticate.Add(h);
            }
            // === Proxy-Authorization ==============================
            else if (ParserTools.StringsAreEqual(false, name, 
                "Proxy-Authorization"))
            {
                ProxyAuthorization h = new ProxyAuthorization();
                if (h.ParseHeaderValue(value))
                    m_proxyAuthorization.Add(h);
            }
            // === Proxy-Require ====================================
            else if (ParserTools.StringsAreEqual(false, name, 
                "Proxy-Require"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Proxy-Require";
                        m_proxyRequire.Add(h);
                    }
                }
            }
            // === Record-Route =====================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Record-Route"))
            {
                foreach (string str in headerValues)
                {
                    // Record-Route and Route pieces are appended in the order GetHeaderValues
                    // returns them, line after line, so the list order follows the text.
                    RecordRoute h = new RecordRoute();
                    if (h.ParseHeaderValue(str))
                        m_recordRoute.Add(h);
                }
            }
            // === Reply-To =========================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Reply-To"))
            {
                foreach (string str in headerValues)
                {
                    ReplyTo h = new ReplyTo();
                    if (h.ParseHeaderValue(str))
                        m_replyTo.Add(h);
                }
            }
            // === Require ==========================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Require"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str)) 
                    {
                        h.HeaderName = "Require";
                        m_require.Add(h);
                    }
                }
            }
            // === Retry-After ======================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Retry-After"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Retry-After";
                        m_retryAfter.Add(h);
                    }
                }
            }
            // === Route ============================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Route"))
            {
                foreach (string str in headerValues)
                {
                    Route h = new Route();
                    if (h.ParseHeaderValue(str))
                        m_route.Add(h);
                }
            }
            // === Server ===========================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Server"))
            {
                SipHeader h = new SipHeader();
                if (h.ParseHeaderValue(value))
                {
                    h.HeaderName = "Server";
                    m_server.Add(h);
                }
            }
            // === Subject ==========================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Subject") ||
                ParserTools.StringsAreEqual(false, name,
                "s"))
            {
                // "s" is the compact form of Subject.
                SipHeader h = new SipHeader();
                if (h.ParseHeaderValue(value))
                {
                    h.HeaderName = "Subject";
                    m_subject.Add(h);
                }
            }
            // === Supported ========================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Supported") ||
                ParserTools.StringsAreEqual(false, name,
                "k"))
            {
                // "k" is the compact form of Supported. Each option piece becomes its own entry.
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Supported";
                        m_supported.Add(h);
                    }
                }
            }
            // === Timestamp ========================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Timestamp"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Timestamp";
                        m_timestamp.Add(h);
                    }
                }
            }
            // === To ===============================================
            else if (ParserTools.StringsAreEqual(false, name,
                "To") ||
                ParserTools.StringsAreEqual(false, name,
                "t"))
            {
                // "t" is the compact form of To.
                foreach (string str in headerValues)
                {
                    To h = new To();
                    if (h.ParseHeaderValue(str))
                        m_to.Add(h);
                }
            }
            // === Unsupported ======================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Unsupported"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Unsupported";
                        m_unsupported.Add(h);
                    }
                }
            }
            // === User-Agent =======================================
            else if (ParserTools.StringsAreEqual(false, name,
                "User-Agent"))
            {
                SipHeader h = new SipHeader();
                if (h.ParseHeaderValue(value))
                {
                    h.HeaderName = "User-Agent";
                    m_userAgent.Add(h);
                }
            }
            // === Via ==============================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Via") ||
                ParserTools.StringsAreEqual(false, name,
                "v"))
            {
                // "v" is the compact form of Via. Entries keep arrival order across lines, so
                // ViaList[0] and the Via property refer to the first Via piece in the text.
                foreach (string str in headerValues)
                {
                    Via h = new Via();
                    if (h.ParseHeaderValue(str))
                        m_via.Add(h);
                }
            }
            // === Warning ==========================================
            else if (ParserTools.StringsAreEqual(false, name,
                "Warning"))
            {
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    // Warning values are split into pieces here, but ToString writes them back one
                    // line per entry rather than through HeadersToString.
                    if (h.ParseHeaderValue(str))
                    {
                        h.HeaderName = "Warning";
                        m_warning.Add(h);
                    }
                }
            }
            // === WWW-Authentication ===============================
            else if (ParserTools.StringsAreEqual(false, name,
                "WWW-Authenticate"))
            {
                // Parsed whole, like Proxy-Authenticate; one entry per line.
                WWWAuthenticate h = new WWWAuthenticate();
                if (h.ParseHeaderValue(value))
                    m_wwwAuthenticate.Add(h);

            }
            // === Other headers ====================================
            else
            {
                // Unknown headers are split into pieces like the list headers. The name is
                // assigned before ParseHeaderValue rather than after, and it is the received name,
                // not a fixed spelling.
                foreach (string str in headerValues)
                {
                    SipHeader h = new SipHeader();
                    h.HeaderName = name;
                    if (h.ParseHeaderValue(str))
                        m_otherHeaders.Add(h);
                }
            }
        }
        #endregion


        
        
        
        /// <summary>
        /// Формирует строку-сообщение из отдельных параметров
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ToString writes headers in a fixed order, not the order they arrived: To, From, Via,
            // Route, Record-Route, Call-ID, CSeq and Contact first, then the remaining known
            // headers, then unknown headers, then the Content group with Content-Length last, a
            // blank line and the body. Each line ends with CRLF. Writing also overwrites
            // HeaderName on typed and whole-value entries, so the stored objects end up with the
            // fixed spelling.
            StringBuilder sb = new StringBuilder();

            // В начале - стартовая линия
            string str = m_startLine.ToString();
            // An empty start line is left out entirely rather than written as a bare CRLF.
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }

            // === To ===============================================
            foreach (To h in m_to)
            {
                // Typed headers are written one line per entry, each produced by its own ToString
                // after its name is stamped; two To entries give two To lines.
                h.HeaderName = "To";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }

            // === From =============================================
            foreach (From h in m_from)
            {
                h.HeaderName = "From";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }

            // === Via ==============================================
            foreach (Via h in m_via)
            {
                // Via lines come right after From and keep list order, one line per entry.
                h.HeaderName = "Via";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Route ============================================
            foreach (Route h in m_route)
            {
                h.HeaderName = "Route";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Record-Route =====================================
            foreach (RecordRoute h in m_recordRoute)
            {
                h.HeaderName = "Record-Route";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Call-ID ==========================================
            foreach (SipHeader h in m_callid)
            {
                // Call-ID and the other whole-value SipHeader lists are written per entry, not
                // merged, which matches how ParseSingleLine read them.
                h.HeaderName = "Call-ID";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === CSeq =============================================
            foreach (CSeq h in m_cseq)
            {
                h.HeaderName = "CSeq";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Contact ==========================================
            foreach (Contact h in m_contact)
            {
                h.HeaderName = "Contact";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Accept ===========================================
            str = SipHeader.HeadersToString("Accept",
                m_accept.ToArray());
            // HeadersToString receives the name and all entries of the list at once. The Length
            // check leaves the line out when the result is empty, so no bare "Accept:" line
            // appears.
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Accept-Encoding ==================================
            str = SipHeader.HeadersToString("Accept-Encoding",
                m_acceptEncoding.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Accept-Language ==================================
            str = SipHeader.HeadersToString("Accept-Language",
                m_acceptLanguage.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Alert-Info =======================================
            str = SipHeader.HeadersToString("Alert-Info",
                m_alertInfo.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Allow ============================================
            str = SipHeader.HeadersToString("Allow",
                m_allow.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }

            // === Authentication-Info ==============================
            foreach (AuthenticationInfo h in m_authenticationInfo )
            {
                // Authentication-Info and Authorization go out one line per entry, matching how
                // ParseSingleLine read each of them whole.
                h.HeaderName = "Authentication-Info";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Authorization ====================================
            foreach (Authorization h in m_authorization)
            {
                h.HeaderName = "Authorization";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Call-Info ========================================
            str = SipHeader.HeadersToString("Call-Info",
                m_callInfo.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            
            // === Date =============================================
            foreach (SipHeader h in m_date )
            {
                // Date entries are written one per line, mirroring the whole-value parse.
                h.HeaderName = "Date";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Error-Info =======================================
            str = SipHeader.HeadersToString("Error-Info",
                m_errorInfo.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Expires ==========================================
            str = SipHeader.HeadersToString("Expires",
                m_expires.ToArray());
            // Expires[] is accepted where SipHeader[] is expected through array covariance, which
            // requires Expires to derive from SipHeader. Max-Forwards, Min-Expires and
            // Content-Length below work the same way.
            if (str.Length > 0)
            {
                sb.Append(str.ToString());
                sb.Append("\r\n");
            }
        
            // === In-Reply-To ======================================
            str = SipHeader.HeadersToString("In-Reply-To",
                m_inReplyTo.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Max-Forwards =====================================
            str = SipHeader.HeadersToString("Max-Forwards",
                m_maxForwards.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Min-Expires ======================================
            str = SipHeader.HeadersToString("Min-Expires",
                m_minExpires.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === MIME-Version =====================================
            str = SipHeader.HeadersToString("MIME-Version",
                m_mimeVersion.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
        
            // === Organization =====================================
            foreach (SipHeader h in m_organization )
            {
                h.HeaderName = "Organization";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Priority =========================================
            foreach (SipHeader h in m_priority )
            {
                h.HeaderName = "Priority";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Proxy-Authenticate ===============================
            foreach (ProxyAuthenticate h in m_proxyAuthenticate)
            {
                h.HeaderName = "Proxy-Authenticate";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Proxy-Authorization ==============================
            foreach (ProxyAuthorization h in m_proxyAuthorization)
            {
                h.HeaderName = "Proxy-Authorization";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Proxy-Require ====================================
            str = SipHeader.HeadersToString("Proxy-Require",
                m_proxyRequire.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Reply-To =========================================
            foreach (ReplyTo h in m_replyTo)
            {
                // Reply-To is typed and written one line per entry, even though ParseSingleLine
                // split it into pieces.
                h.HeaderName = "Reply-To";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Require ==========================================
            str = SipHeader.HeadersToString("Require",
                m_require.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Retry-After ======================================
            str = SipHeader.HeadersToString("Retry-After",
                m_retryAfter.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Server ===========================================
            foreach (SipHeader h in m_server)
            {
                h.HeaderName = "Server";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Subject ==========================================
            foreach (SipHeader h in m_subject )
            {
                h.HeaderName = "Subject";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Supported ========================================
            str = SipHeader.HeadersToString("Supported",
                m_supported.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Timestamp ========================================
            str = SipHeader.HeadersToString("Timestamp",
                m_timestamp.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Unsupported ======================================
            str = SipHeader.HeadersToString("Unsupported",
                m_unsupported.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }

            // === User-Agent =======================================
            foreach (SipHeader h in m_userAgent )
            {
                h.HeaderName = "User-Agent";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === Warning ==========================================
            foreach (SipHeader h in m_warning)
            {
                // Warning is written one line per entry here, although ParseSingleLine split it
                // into pieces.
                h.HeaderName = "Warning";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // === WWW-Authenticate =================================
            foreach (WWWAuthenticate h in m_wwwAuthenticate)
            {
                h.HeaderName = "WWW-Authenticate";
                sb.Append(h.ToString());
                sb.Append("\r\n");
            }
            // Остальные заголовки
            if (m_otherHeaders.Count > 0)
            {
                // Unknown headers are grouped by name so that each name is written once through
                // HeadersToString. The work copy keeps m_otherHeaders intact, because grouping
                // removes entries as it goes.
                List<SipHeader> workHeaders = new List<SipHeader>();
                workHeaders.AddRange(m_otherHeaders);
                // Each pass takes the first remaining entry as the group leader, scans the rest
                // and moves out every entry whose name matches. A pass ends when the scan reaches
                // the end, and passes repeat until nothing is left.
                while (workHeaders.Count > 0)
                {
                    string hName = null;
                    List<SipHeader> headers = new List<SipHeader>();
                    int i = 0;
                    while (i < workHeaders.Count)
                    {
                        // While the group is empty, the entry at position 0 is taken and i stays
                        // 0, so the scan of the remaining entries starts from their beginning.
                        if (headers.Count == 0)
                        {
                            SipHeader h = workHeaders[0];
                            headers.Add(h);
                            workHeaders.RemoveAt(0);
                            hName = h.HeaderName;
                        }
                        else
                        {
                            SipHeader h = workHeaders[i];
                            // On a match, the entry is removed and i is not advanced, because
                            // RemoveAt shifts the next entry into slot i. For X-A:1, X-B:2, X-A:3
                            // the first pass gathers both X-A entries and leaves X-B:2; the second
                            // pass writes X-B alone.
                            if (ParserTools.StringsAreEqual(false, h.HeaderName, hName))
                            {
                                headers.Add(h);
                                workHeaders.RemoveAt(i);
                            }
                            else
                                i++;
                        }
                    }
                    // The group is written under the leader's spelling. Names that StringsAreEqual
                    // treats as equal but that are spelled differently come out under the first
                    // spelling met.
                    str = SipHeader.HeadersToString(hName, headers.ToArray());
                    if (str.Length > 0)
                    {
                        sb.Append(str);
                        sb.Append("\r\n");
                    }
                }
            }
            // === Content-Disposition ==============================
            str = SipHeader.HeadersToString("Content-Disposition",
                m_contentDisposition.ToArray());
            // The Content headers come after all others, so they sit right before the blank line
            // and the body they describe.
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Content-Encoding =================================
            str = SipHeader.HeadersToString("Content-Encoding",
                m_contentEncoding.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Content-Language =================================
            str = SipHeader.HeadersToString("Content-Language",
                m_contentLanguage.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str);
                sb.Append("\r\n");
            }
            // === Content-Type =====================================
            str = SipHeader.HeadersToString("Content-Type",
                m_contentType.ToArray());
            if (str.Length > 0)
            {
                sb.Append(str.ToString());
                sb.Append("\r\n");
            }
            // === Content-Length ===================================
            str = SipHeader.HeadersToString("Content-Length",
                m_contentLength.ToArray());
            // Content-Length is written as stored; ToString does not compute it from
            // m_messageBody, so whoever changes the body must also update this header.
            if (str.Length > 0)
            {
                sb.Append(str.ToString());
                sb.Append("\r\n");
            }


            // Последний перевод строки перед содержимым
            sb.Append("\r\n");
            // The CRLF ending the last header plus the extra CRLF above form the "\r\n\r\n" that
            // SeparateMsgFromContent splits on. The body goes out unchanged, so parsing this text
            // yields the same body string.
            sb.Append(m_messageBody);
            // m_Content plays no part in the output; only the string body is written.
            return sb.ToString();
        }


        /// <summary>
        /// Копирует параметры из другого сообщения
        /// </summary>
        /// <param name="msg"></param>
        public void CopyFrom(SipMessage msg)
        {
            // CopyFrom first runs Clear, then fills every list with new header objects built from
            // the source entries, so afterwards the two messages hold different header objects.
            if (msg == null)
                throw new ArgumentNullException("msg");

            // Устанавливаем параметры в начальное состояние
            Clear();
            // Копируем локальную и удаленную точки
            m_LocalPoint = new IPEndPoint(msg.m_LocalPoint.Address, msg.m_LocalPoint.Port);
            // Endpoints are rebuilt from address and port, so the two messages do not share
            // IPEndPoint objects. The start line is then copied into the existing StartLine object
            // rather than replaced.
            m_RemotePoint = new IPEndPoint(msg.m_RemotePoint.Address, msg.m_RemotePoint.Port);
            // Стартовая линия
            StartLine.CopyFrom(msg.StartLine);
            // Прочие заголовки ====================================================
            foreach (SipHeader h in msg.m_accept)
            {
                // The same pattern repeats for every list: create an empty header of the matching
                // type, fill it with that type's CopyFrom and append it, keeping the source order.
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_accept.Add(ch);
            }
            foreach (SipHeader h in msg.m_acceptEncoding)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_acceptEncoding.Add(ch);
            }
            foreach (SipHeader h in msg.m_acceptLanguage)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_acceptLanguage.Add(ch);
            }
            foreach (SipHeader h in msg.m_alertInfo)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_alertInfo.Add(ch);
            }
            foreach (SipHeader h in msg.m_allow)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_allow.Add(ch);
            }
            // Typed lists are rebuilt with their own classes, so the copies keep their typed
            // behaviour in ToString and the properties.
            foreach (AuthenticationInfo h in msg.m_authenticationInfo)
            {
                AuthenticationInfo ch = new AuthenticationInfo();
                ch.CopyFrom(h);
                m_authenticationInfo.Add(ch);
            }
            foreach (Authorization h in msg.m_authorization)
            {
                Authorization ch = new Authorization();
                ch.CopyFrom(h);
                m_authorization.Add(ch);
            }
            foreach (SipHeader h in msg.m_callid)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_callid.Add(ch);
            }
            foreach (SipHeader h in msg.m_callInfo)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_callInfo.Add(ch);
            }
            foreach (Contact h in msg.m_contact)
            {
                Contact ch = new Contact();
                ch.CopyFrom(h);
                m_contact.Add(ch);
            }
            foreach (SipHeader h in msg.m_contentDisposition)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_contentDisposition.Add(ch);
            }
            foreach (SipHeader h in msg.m_contentEncoding)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_contentEncoding.Add(ch);
            }
            foreach (SipHeader h in msg.m_contentLanguage)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_contentLanguage.Add(ch);
            }
            foreach (ContentLength h in msg.m_contentLength)
            {
                ContentLength ch = new ContentLength();
                ch.CopyFrom(h);
                m_contentLength.Add(ch);
            }
            foreach (SipHeader h in msg.m_contentType)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_contentType.Add(ch);
            }
            foreach (CSeq h in msg.m_cseq)
            {
                // CSeq is the one header copied through a constructor that takes the source,
                // instead of a parameterless constructor followed by CopyFrom.
                m_cseq.Add(new CSeq(h));
            }
            foreach (SipHeader h in msg.m_date)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_date.Add(ch);
            }
            foreach (SipHeader h in msg.m_errorInfo)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_errorInfo.Add(ch);
            }
            foreach (Expires h in msg.m_expires)
            {
                Expires ch = new Expires();
                ch.CopyFrom(h);
                m_expires.Add(ch);
            }
            foreach (From h in msg.m_from)
            {
                From ch = new From();
                ch.CopyFrom(h);
                m_from.Add(ch);
            }
            foreach (SipHeader h in msg.m_inReplyTo)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_inReplyTo.Add(ch);
            }
            foreach (MaxForwards h in msg.m_maxForwards)
            {
                MaxForwards ch = new MaxForwards();
                ch.CopyFrom(h);
                m_maxForwards.Add(ch);
            }
            foreach (MinExpires h in msg.m_minExpires)
            {
                MinExpires ch = new MinExpires();
                ch.CopyFrom(h);
                m_minExpires.Add(ch);
            }
            foreach (SipHeader h in msg.m_mimeVersion)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_mimeVersion.Add(ch);
            }
            foreach (SipHeader h in msg.m_organization)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_organization.Add(ch);
            }
            foreach (SipHeader h in msg.m_priority)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_priority.Add(ch);
            }
            foreach (ProxyAuthenticate h in msg.m_proxyAuthenticate)
            {
                ProxyAuthenticate ch = new ProxyAuthenticate();
                ch.CopyFrom(h);
                m_proxyAuthenticate.Add(ch);
            }
            foreach (ProxyAuthorization h in msg.m_proxyAuthorization)
            {
                ProxyAuthorization ch = new ProxyAuthorization();
                ch.CopyFrom(h);
                m_proxyAuthorization.Add(ch);
            }
            foreach (SipHeader h in msg.m_proxyRequire)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_proxyRequire.Add(ch);
            }
            foreach (RecordRoute h in msg.m_recordRoute)
            {
                RecordRoute ch = new RecordRoute();
                ch.CopyFrom(h);
                m_recordRoute.Add(ch);
            }
            foreach (ReplyTo h in msg.m_replyTo)
            {
                ReplyTo ch = new ReplyTo();
                ch.CopyFrom(h);
                m_replyTo.Add(ch);
            }
            foreach (SipHeader h in msg.m_require)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_require.Add(ch);
            }
            foreach (SipHeader h in msg.m_retryAfter)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_retryAfter.Add(ch);
            }
            foreach (Route h in msg.m_route)
            {
                Route ch = new Route();
                ch.CopyFrom(h);
                m_route.Add(ch);
            }
            foreach (SipHeader h in msg.m_server)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_server.Add(ch);
            }
            foreach (SipHeader h in msg.m_subject)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_subject.Add(ch);
            }
            foreach (SipHeader h in msg.m_supported)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_supported.Add(ch);
            }
            foreach (SipHeader h in msg.m_timestamp)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_timestamp.Add(ch);
            }
            foreach (To h in msg.m_to)
            {
                To ch = new To();
                ch.CopyFrom(h);
                m_to.Add(ch);
            }
            foreach (SipHeader h in msg.m_unsupported)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_unsupported.Add(ch);
            }
            foreach (SipHeader h in msg.m_userAgent)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_userAgent.Add(ch);
            }
            // Via entries keep their order, so the Via property returns the copy of the same first
            // entry as in msg.
            foreach (Via h in msg.m_via)
            {
                Via ch = new Via();
                ch.CopyFrom(h);
                m_via.Add(ch);
            }
            foreach (SipHeader h in msg.m_warning)
            {
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_warning.Add(ch);
            }
            foreach (WWWAuthenticate h in msg.m_wwwAuthenticate)
            {
                WWWAuthenticate ch = new WWWAuthenticate();
                ch.CopyFrom(h);
                m_wwwAuthenticate.Add(ch);
            }
            // Другие заголовки
            foreach (SipHeader h in msg.m_otherHeaders)
            {
                // Unknown headers are copied in order, so ToString meets the same group leaders
                // and groups them the same way for both messages.
                SipHeader ch = new SipHeader();
                ch.CopyFrom(h);
                m_otherHeaders.Add(ch);
            }
            // Сообщение и контент
            m_messageBody = msg.m_messageBody;
            // The body string is shared, which is harmless because .NET strings cannot change. The
            // byte content gets a new array of the same length, so afterwards the two messages do
            // not share one buffer.
            m_Content = new byte[msg.m_Content.Length];
            Array.Copy(msg.m_Content, m_Content, m_Content.Length);
        }


        /// <summary>
        /// Очищает все заголовки - для нового разбираемого сообщения
        /// </summary>
        public void Clear()
        {
            // Очищаем параметры
            m_LocalPoint = new IPEndPoint(IPAddress.Any, 0);
            // Clear resets everything Parse fills, including both endpoints and the start line;
            // m_Content is not reset here and keeps its bytes.
            m_RemotePoint = new IPEndPoint(IPAddress.Any, 0);
            // The start line is cleared in place rather than replaced, so a StartLine object
            // handed in through the setter is emptied as well.
            m_startLine.Clear();
            m_accept.Clear();
            m_acceptEncoding.Clear();
            m_acceptLanguage.Clear();
            m_alertInfo.Clear();
            m_allow.Clear();
            m_authenticationInfo.Clear();
            m_authorization.Clear();
            m_callid.Clear();
            m_callInfo.Clear();
            m_contact.Clear();
            m_contentDisposition.Clear();
            m_contentEncoding.Clear();
            m_contentLanguage.Clear();
            m_contentLength.Clear();
            m_contentType.Clear();
            m_cseq.Clear();
            m_date.Clear();
            m_errorInfo.Clear();
            m_expires.Clear();
            m_from.Clear();
            m_inReplyTo.Clear();
            m_maxForwards.Clear();
            m_minExpires.Clear();
            m_mimeVersion.Clear();
            m_organization.Clear();
            m_priority.Clear();
            m_proxyAuthenticate.Clear();
            m_proxyAuthorization.Clear();
            m_proxyRequire.Clear();
            m_recordRoute.Clear();
            m_replyTo.Clear();
            m_require.Clear();
            m_retryAfter.Clear();
            m_route.Clear();
            m_server.Clear();
            m_subject.Clear();
            m_supported.Clear();
            m_timestamp.Clear();
            m_to.Clear();
            m_unsupported.Clear();
            m_userAgent.Clear();
            m_via.Clear();
            m_warning.Clear();
            m_wwwAuthenticate.Clear();
            m_otherHeaders.Clear();
            // The body returns to the empty string rather than null, matching its initial value.
            m_messageBody = "";

        }
        /// <summary>
        /// Генерирует хэш-строку для параметра tag, Call-ID и branch при создании запроса
        /// </summary>
        /// <returns></returns>
        public static string GenerateHashString()
        {
            // Static and independent of any message state; each call returns whatever
            // RandomString.Generate produces.
            return RandomString.Generate();
        }

        #region Свойства =================================================
        /// <summary>
        /// Локальная точка
        /// </summary>
        public System.Net.IPEndPoint LocalPoint
        {
            // The getter returns the stored object itself, so changing its Address or Port through
            // the getter changes this message; the setter, by contrast, stores a copy.
            get { return m_LocalPoint; }
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("value");
                // A new IPEndPoint is built from the given address and port, so later changes to
                // the caller's object do not reach this message.
                m_LocalPoint = new IPEndPoint(value.Address, value.Port);
            }
        }
        /// <summary>
        /// Удаленная точка
        /// </summary>
        public IPEndPoint RemotePoint
        {
            get { return m_RemotePoint; }
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("value");
                // Same copy-on-set rule as LocalPoint.
                m_RemotePoint = new IPEndPoint(value.Address, value.Port);
            }
        }
        /// <summary>
        /// Текст сообщения
        /// </summary>
        public string MessageBody
        {
            get { return m_messageBody; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // Any non-null string is accepted, even one whose length disagrees with
                // Content-Length; ToString writes it exactly as given.
                m_messageBody = value;
            }
        }
        /// <summary>
        /// Контент сообщения
        /// </summary>
        public byte[] Content
        {
            get { return m_Content; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // The array is stored as given, not copied, so the caller and this message share
                // it until another set or CopyFrom replaces it.
                m_Content = value;
            }
        }
        /// <summary>
        /// Стартовая линия
        /// </summary>
        public StartLine StartLine
        {
            get { return m_startLine; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // The given object becomes the live start line; later Clear or Parse calls clear
                // and refill that same object.
                m_startLine = value;
            }
        }
        /// <summary>
        /// Возвращает true, если это запрос
        /// </summary>
        public bool IsRequest
        {
            get { return m_startLine.IsRequest; }
        }
        /// <summary>
        /// Возвращает true, если это ответ
        /// </summary>
        public bool IsResponse
        {
            // IsResponse is the plain negation of IsRequest, so exactly one of the two is true for
            // any start line, including an empty or unparsed one.
            get { return !m_startLine.IsRequest; }
        }
        /// <summary>
        /// Возвращает true, если это 1xx - ответ
        /// </summary>
        public bool Is1xxResponse
        {
            // The status-class checks all delegate to the start line and store nothing, so they
            // reflect it at the time of the call.
            get { return m_startLine.Is1xxResponse; }
        }
        /// <summary>
        /// Возвращает true, если это 2xx - ответ
        /// </summary>
        public bool Is2xxResponse
        {
            get { return m_startLine.Is2xxResponse; }
        }
        /// <summary>
        /// Возвращает true, если это 3xx - ответ
        /// </summary>
        public bool Is3xxResponse
        {
            get { return m_startLine.Is3xxResponse; }
        }
        /// <summary>
        /// Возвращает true, если это 4xx - ответ
        /// </summary>
        public bool Is4xxResponse
        {
            get { return m_startLine.Is4xxResponse; }
        }
        /// <summary>
        /// Возвращает true, если это 5xx - ответ
        /// </summary>
        public bool Is5xxResponse
        {
            get { return m_startLine.Is5xxResponse; }
        }
        /// <summary>
        /// Возвращает true, если это 6xx - ответ
        /// </summary>
        public bool Is6xxResponse
        {
            get { return m_startLine.Is6xxResponse; }
        }
        /// <summary>
        /// Возвращает true, если не 1xx и не 2xx
        /// </summary>
        public bool IsNegativeResponse
        {
            get { return m_startLine.IsNegativeResponse; }
        }
        /// <summary>
        /// Описывает типы медиаконтента, которые воспринимаются
        /// в сообщении-запросе или сообщении-ответе с кодом 415 (Все/Один)
        /// </summary>
        public List<SipHeader> AcceptList
        {
            // List getters hand out the live list. Entries added or removed through it show up
            // directly in ToString, CopyFrom and the single-entry getter. ToString writes this
            // list under the fixed name whatever HeaderName the entries carry.
            get { return m_accept; }
        }
        /// <summary>
        /// Описывает тип медиаконтента, который воспринимается,
        /// в сообщении-запросе или сообщении-ответе с кодом 415
        /// </summary>
        public SipHeader Accept
        {
            // Single-entry getters return the first stored entry, or null when the list is empty;
            // later entries are reachable only through the list.
            get { return m_accept.Count > 0 ? m_accept[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // The setter stamps the fixed name on the given object before storing it, so the
                // object reads correctly even outside ToString.
                value.HeaderName = "Accept";
                // Only position 0 is touched. With entries A and B, setting C gives C, B; on an
                // empty list, C becomes the only entry. This setter never removes other entries.
                if (m_accept.Count == 0)
                    m_accept.Add(value);
                else
                    m_accept[0] = value;
            }
        }
        /// <summary>
        /// Ограничивает схемы кодировки, которые можно использовать
        /// для Тела Сообщения в ответе (Все/Один)
        /// </summary>
        public List<SipHeader> AcceptEncodingList
        {
            get { return m_acceptEncoding; }
        }
        /// <summary>
        /// Ограничивает схемы кодировки, которые можно использовать
        /// для Тела Сообщения в ответе
        /// </summary>
        public SipHeader AcceptEncoding
        {
            get { return m_acceptEncoding.Count > 0 ? m_acceptEncoding[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Accept-Encoding";
                if (m_acceptEncoding.Count == 0)
                    m_acceptEncoding.Add(value);
                else
                    m_acceptEncoding[0] = value;
            }
        }
        /// <summary>
        /// Указывает на предпочтительные языки для Тела Сообщения
        /// в ответе (Все/Один)
        /// </summary>
        public List<SipHeader> AcceptLanguageList
        {
            get { return m_acceptLanguage; }
        }
        /// <summary>
        /// Указывает на предпочтительные языки для Тела Сообщения
        /// в ответе
        /// </summary>
        public SipHeader AcceptLanguage
        {
            get { return m_acceptLanguage.Count > 0 ? m_acceptLanguage[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Accept-Language";
                if (m_acceptLanguage.Count == 0)
                    m_acceptLanguage.Add(value);
                else
                    m_acceptLanguage[0] = value;
            }
        }
        /// <summary>
        /// Указывает на избранные музыкальные схемы,
        /// используемые для звукового оповещения UAS (Все/Один)
        /// </summary>
        public List<SipHeader> AlertInfoList
        {
            get { return m_alertInfo; }
        }
        /// <summary>
        /// Указывает на избранные музыкальные схемы,
        /// используемые для звукового оповещения UAS
        /// </summary>
        public SipHeader AlertInfo
        {
            get { return m_alertInfo.Count > 0 ? m_alertInfo[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Alert-Info";
                if (m_alertInfo.Count == 0)
                    m_alertInfo.Add(value);
                else
                    m_alertInfo[0] = value;
            }
        }
        /// <summary>
        /// Перечень SIP-запросов, которые могут быть
        /// отправлены к указанной цели, например:
        /// "Allow: INVITE, ACK, BYE" (Все)
        /// </summary>
        public List<SipHeader> AllowList
        {
            // Allow has only a list property and no single-entry accessor, so entries are added
            // through this list.
            get { return m_allow; }
        }
        /// <summary>
        /// Содержит дополнительные параметры проверки
        /// и управления ключом (Все/Один)
        /// </summary>
        public List<AuthenticationInfo> AuthenticationInfoList
        {
            get { return m_authenticationInfo; }
        }
        /// <summary>
        /// Содержит дополнительные параметры проверки
        /// и управления ключом
        /// </summary>
        public AuthenticationInfo AuthenticationInfo
        {
            get { return m_authenticationInfo.Count > 0 ? m_authenticationInfo[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Authentication-Info";
                if (m_authenticationInfo.Count == 0)
                    m_authenticationInfo.Add(value);
                else
                    m_authenticationInfo[0] = value;
            }
        }
        /// <summary>
        /// Содержит учетные данные для проверки UA (Все/Один)
        /// </summary>
        public List<Authorization> AuthorizationList
        {
            get { return m_authorization; }
        }
        /// <summary>
        /// Содержит учетные данные для проверки UA
        /// </summary>
        public Authorization Authorization
        {
            get { return m_authorization.Count > 0 ? m_authorization[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Authorization";
                if (m_authorization.Count == 0)
                    m_authorization.Add(value);
                else
                    m_authorization[0] = value;
            }
        }
        /// <summary>
        /// Используется для определения диалога, т.е.
        /// набора сообщений с одним и тем же callID (Один)
        /// </summary>
        public List<SipHeader> CallIDList
        {
            get { return m_callid; }
        }
        /// <summary>
        /// Используется для определения диалога, т.е.
        /// набора сообщений с одним и тем же callID
        /// </summary>
        public SipHeader CallID
        {
            // A parsed message with several Call-ID lines keeps them all; this getter returns only
            // the first.
            get { return m_callid.Count > 0 ? m_callid[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Call-ID";
                if (m_callid.Count == 0)
                    m_callid.Add(value);
                else
                    m_callid[0] = value;
            }
        }
        /// <summary>
        /// Содержит URI-идентификатор, который определяет дополнительную
        /// информацию о типе источника вызова (Все/Один)
        /// </summary>
        public List<SipHeader> CallInfoList
        {
            get { return m_callInfo; }
        }
        /// <summary>
        /// Содержит URI-идентификатор, который определяет дополнительную
        /// информацию о типе источника вызова
        /// </summary>
        public SipHeader CallInfo
        {
            get { return m_callInfo.Count > 0 ? m_callInfo[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Call-Info";
                if (m_callInfo.Count == 0)
                    m_callInfo.Add(value);
                else
                    m_callInfo[0] = value;
            }
        }
        /// <summary>
        /// Содержит адреса для связи с отправителем (Все/Один)
        /// </summary>
        public List<Contact> ContactList
        {
            get { return m_contact; }
        }
        /// <summary>
        /// Содержит адрес для связи с отправителем
        /// </summary>
        public Contact Contact
        {
            // A multi-address Contact line yields several entries, and this getter returns the
            // first of them.
            get { return m_contact.Count > 0 ? m_contact[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Contact";
                if (m_contact.Count == 0)
                    m_contact.Add(value);
                else
                    m_contact[0] = value;
            }
        }
        /// <summary>
        /// Описывает способ расположения Тела Сообщения (Сообщения) (Все/Один)
        /// </summary>
        public List<SipHeader> ContentDispositionList
        {
            get { return m_contentDisposition; }
        }
        /// <summary>
        /// Описывает способ расположения Тела Сообщения (Сообщения)
        /// </summary>
        public SipHeader ContentDisposition
        {
            get { return m_contentDisposition.Count > 0 ? m_contentDisposition[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Content-Disposition";
                if (m_contentDisposition.Count == 0)
                    m_contentDisposition.Add(value);
                else
                    m_contentDisposition[0] = value;
            }
        }
        /// <summary>
        /// Описывает способ кодировки Тела Сообщения (Сообщения)
        /// </summary>
        public List<SipHeader> ContentEncodingList
        {
            get { return m_contentEncoding; }
        }
        /// <summary>
        /// Описывает способ кодировки Тела Сообщения (Сообщения)
        /// </summary>
        public SipHeader ContentEncoding
        {
            get { return m_contentEncoding.Count > 0 ? m_contentEncoding[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Content-Encoding";
                if (m_contentEncoding.Count == 0)
                    m_contentEncoding.Add(value);
                else
                    m_contentEncoding[0] = value;
            }
        }
        /// <summary>
        /// Список языков, описывающих для UAC содержимое
        /// Тела Сообщения (Все/Один)
        /// </summary>
        public List<SipHeader> ContentLanguageList
        {
            get { return m_contentLanguage; }
        }
        /// <summary>
        /// Описывает для UAC содержимое Тела Сообщения 
        /// </summary>
        public SipHeader ContentLanguage
        {
            get { return m_contentLanguage.Count > 0 ? m_contentLanguage[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Content-Language";
                if (m_contentLanguage.Count == 0)
                    m_contentLanguage.Add(value);
                else
                    m_contentLanguage[0] = value;
            }
        }
        /// <summary>
        /// Размер содержимого сообщения (Все/Один)
        /// </summary>
        public List<ContentLength> ContentLengthList
        {
            get { return m_contentLength; }
        }
        /// <summary>
        /// Размер содержимого сообщения
        /// </summary>
        public ContentLength ContentLength
        {
            // After Parse this is the header taken from the text, not a length measured from the
            // body.
            get { return m_contentLength.Count > 0 ? m_contentLength[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Content-Length";
                if (m_contentLength.Count == 0)
                    m_contentLength.Add(value);
                else
                    m_contentLength[0] = value;
            }
        }
        /// <summary>
        /// Возвращает тип содержимого и формат сообщения для
        /// получения в сообщении (Все/Один)
        /// </summary>
        public List<SipHeader> ContentTypeList
        {
            get { return m_contentType; }
        }
        /// <summary>
        /// Возвращает тип содержимого и формат сообщения для
        /// получения в сообщении 
        /// </summary>
        public SipHeader ContentType
        {
            get { return m_contentType.Count > 0 ? m_contentType[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Content-Type";
                if (m_contentType.Count == 0)
                    m_contentType.Add(value);
                else
                    m_contentType[0] = value;
            }
        }
        /// <summary>
        /// Порядок передачи и метод сообщения (Все/Один)
        /// </summary>
        public List<CSeq> CSeqList
        {
            get { return m_cseq; }
        }
        /// <summary>
        /// Порядок передачи и метод сообщения
        /// </summary>
        public CSeq CSeq
        {
            get { return m_cseq.Count > 0 ? m_cseq[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "CSeq";
                // The given object itself is stored, not a copy, so a CSeq set on two messages is
                // one object shared by both, including the name stamped on it.
                if (m_cseq.Count == 0)
                    m_cseq.Add(value);
                else
                    m_cseq[0] = value;
            }
        }
        /// <summary>
        /// Дата и время отправления сообщения (Все/Один)
        /// </summary>
        public List<SipHeader> DateList
        {
            get { return m_date; }
        }
        /// <summary>
        /// Дата и время отправления сообщения
        /// </summary>
        public SipHeader Date
        {
            get { return m_date.Count > 0 ? m_date[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Date";
                if (m_date.Count == 0)
                    m_date.Add(value);
                else
                    m_date[0] = value;
            }
        }
        /// <summary>
        /// Указывает дополнительную информацию об ошибке (Все/Один)
        /// </summary>
        public List<SipHeader> ErrorInfoList
        {
            get { return m_errorInfo; }
        }
        /// <summary>
        /// Указывает дополнительную информацию об ошибке
        /// </summary>
        public SipHeader ErrorInfo
        {
            get { return m_errorInfo.Count > 0 ? m_errorInfo[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Error-Info";
                if (m_errorInfo.Count == 0)
                    m_errorInfo.Add(value);
                else
                    m_errorInfo[0] = value;
            }
        }
        /// <summary>
        /// Указывает относительное время истечения запроса или
        /// регистрации. Интервалы указываются в секундах (Все/Один)
        /// </summary>
        public List<Expires> ExpiresList
        {
            get { return m_expires; }
        }
        /// <summary>
        /// Указывает относительное время истечения запроса или
        /// регистрации. Интервал указывается в секундах.
        /// </summary>
        public Expires Expires
        {
            get { return m_expires.Count > 0 ? m_expires[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Expires";
                if (m_expires.Count == 0)
                    m_expires.Add(value);
                else
                    m_expires[0] = value;
            }
        }
        /// <summary>
        /// Указывает на отправителя (Все/Один)
        /// </summary>
        public List<From> FromList
        {
            get { return m_from; }
        }
        /// <summary>
        /// Указывает на отправителя
        /// </summary>
        public From From
        {
            get { return m_from.Count > 0 ? m_from[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "From";
                if (m_from.Count == 0)
                    m_from.Add(value);
                else
                    m_from[0] = value;
            }
        }
        /// <summary>
        /// Вызовы, на которые отвечает данный запрос (Все/Один)
        /// </summary>
        public List<SipHeader> InReplyToList
        {
            get { return m_inReplyTo; }
        }
        /// <summary>
        /// Вызов, на который отвечает данный запрос
        /// </summary>
        public SipHeader InReplyTo
        {
            get { return m_inReplyTo.Count > 0 ? m_inReplyTo[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "In-Reply-To";
                if (m_inReplyTo.Count == 0)
                    m_inReplyTo.Add(value);
                else
                    m_inReplyTo[0] = value;
            }
        }
        /// <summary>
        /// Используется для ограничения количества хопов
        /// SIP-сообщения к его цели (Все/Один)
        /// </summary>
        public List<MaxForwards> MaxForwardsList
        {
            get { return m_maxForwards; }
        }
        /// <summary>
        /// Используется для ограничения количества хопов
        /// SIP-сообщения к его цели
        /// </summary>
        public MaxForwards MaxForwards
        {
            // The setter stores the typed entry as given; it neither checks nor changes the hop
            // count it carries.
            get { return m_maxForwards.Count > 0 ? m_maxForwards[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Max-Forwards";
                if (m_maxForwards.Count == 0)
                    m_maxForwards.Add(value);
                else
                    m_maxForwards[0] = value;
            }
        }
        /// <summary>
        /// Содержит минимальное возможное время экспирации
        /// для регистрации  ресурса (Все/Один)
        /// </summary>
        public List<MinExpires> MinExpiresList
        {
            get { return m_minExpires; }
        }
        /// <summary>
        /// Содержит минимальное возможное время экспирации
        /// для регистрации  ресурса
        /// </summary>
        public MinExpires MinExpires
        {
            get { return m_minExpires.Count > 0 ? m_minExpires[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Min-Expires";
                if (m_minExpires.Count == 0)
                    m_minExpires.Add(value);
                else
                    m_minExpires[0] = value;
            }
        }
        /// <summary>
        /// Указывает на версию MIME, которой обладает отправитель (Все/Один)
        /// </summary>
        public List<SipHeader> MimeVersionList
        {
            get { return m_mimeVersion; }
        }
        /// <summary>
        /// Указывает на версию MIME, которой обладает отправитель
        /// </summary>
        public SipHeader MimeVersion
        {
            get { return m_mimeVersion.Count > 0 ? m_mimeVersion[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "MIME-Version";
                if (m_mimeVersion.Count == 0)
                    m_mimeVersion.Add(value);
                else
                    m_mimeVersion[0] = value;
            }
        }
        /// <summary>
        /// Указывает на организацию-вызывателя (Все/Один)
        /// </summary>
        public List<SipHeader> OrganizationList
        {
            get { return m_organization; }
        }
        /// <summary>
        /// Указывает на организацию-вызывателя
        /// </summary>
        public SipHeader Organization
        {
            get { return m_organization.Count > 0 ? m_organization[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Organization";
                if (m_organization.Count == 0)
                    m_organization.Add(value);
                else
                    m_organization[0] = value;
            }
        }
        /// <summary>
        /// Указывает на важность SIP-сообщения (Все/Один)
        /// </summary>
        public List<SipHeader> PriorityList
        {
            get { return m_priority; }
        }
        /// <summary>
        /// Указывает на важность SIP-сообщения
        /// </summary>
        public SipHeader Priority
        {
            get { return m_priority.Count > 0 ? m_priority[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Priority";
                if (m_priority.Count == 0)
                    m_priority.Add(value);
                else
                    m_priority[0] = value;
            }
        }
        /// <summary>
        /// Содержит условия аутентификации для проксированного запроса,
        /// необходимые для клиента, отправившего проксированный запрос (Все/Один)
        /// </summary>
        public List<ProxyAuthenticate> ProxyAuthenticateList
        {
            get { return m_proxyAuthenticate; }
        }
        /// <summary>
        /// Содержит условия аутентификации для проксированного запроса,
        /// необходимые для клиента, отправившего проксированный запрос
        /// </summary>
        public ProxyAuthenticate ProxyAuthenticate
        {
            get { return m_proxyAuthenticate.Count > 0 ? m_proxyAuthenticate[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Proxy-Authenticate";
                if (m_proxyAuthenticate.Count == 0)
                    m_proxyAuthenticate.Add(value);
                else
                    m_proxyAuthenticate[0] = value;
            }
        }
        /// <summary>
        /// Содержит учетные данные клиента для проксированного запроса (Все/Один)
        /// </summary>
        public List<ProxyAuthorization> ProxyAuthorizationList
        {
            get { return m_proxyAuthorization; }
        }
        /// <summary>
        /// Содержит учетные данные клиента для проксированного запроса
        /// </summary>
        public ProxyAuthorization ProxyAuthorization
        {
            get { return m_proxyAuthorization.Count > 0 ? m_proxyAuthorization[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Proxy-Authorization";
                if (m_proxyAuthorization.Count == 0)
                    m_proxyAuthorization.Add(value);
                else
                    m_proxyAuthorization[0] = value;
            }
        }
        /// <summary>
        /// Содержит спиок требуемых опций для установления
        /// роутыруемого вызова (Все/Один)
        /// </summary>
        public List<SipHeader> ProxyRequireList
        {
            get { return m_proxyRequire; }
        }
        /// <summary>
        /// Содержит спиок требуемых опций для установления
        /// роутыруемого вызова
        /// </summary>
        public SipHeader ProxyRequire
        {
            get { return m_proxyRequire.Count > 0 ? m_proxyRequire[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Proxy-Require";
                if (m_proxyRequire.Count == 0)
                    m_proxyRequire.Add(value);
                else
                    m_proxyRequire[0] = value;
            }
        }
        /// <summary>
        /// Содержит URI - список роутырых, который будет
        /// дополняться серверами (Все/Один)
        /// </summary>
        public List<RecordRoute> RecordRouteList
        {
            get { return m_recordRoute; }
        }
        /// <summary>
        /// Содержит URI - список роутырых, который будет
        /// дополняться серверами
        /// </summary>
        public RecordRoute RecordRoute
        {
            // The single-entry getter returns the Record-Route entry met first while parsing,
            // because the list keeps text order.
            get { return m_recordRoute.Count > 0 ? m_recordRoute[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Record-Route";
                if (m_recordRoute.Count == 0)
                    m_recordRoute.Add(value);
                else
                    m_recordRoute[0] = value;
            }
        }
        /// <summary>
        /// Адрес, по которому должны делаться ответы,
        /// если отличается от From (Все/Один)
        /// </summary>
        public List<ReplyTo> ReplyToList
        {
            get { return m_replyTo; }
        }
        /// <summary>
        /// Адрес, по которому должны делаться ответы,
        /// если отличается от From
        /// </summary>
        public ReplyTo ReplyTo
        {
            get { return m_replyTo.Count > 0 ? m_replyTo[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Reply-To";
                if (m_replyTo.Count == 0)
                    m_replyTo.Add(value);
                else
                    m_replyTo[0] = value;
            }
        }
        /// <summary>
        /// Содержит кодируемую форму спика опций, требуемых
        /// для открытия вызова (Все/Один)
        /// </summary>
        public List<SipHeader> RequireList
        {
            // Require has only a list property; its entries are written together through
            // HeadersToString under the Require name.
            get { return m_require; }
        }
        /// <summary>
        /// Содержит секунды, на которое ресурс исчезает временно (Все/Один)
        /// </summary>
        public List<SipHeader> RetryAfterList
        {
            get { return m_retryAfter; }
        }
        /// <summary>
        /// Содержит секунды, на которое ресурс исчезает временно
        /// </summary>
        public SipHeader RetryAfter
        {
            get { return m_retryAfter.Count > 0 ? m_retryAfter[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Retry-After";
                if (m_retryAfter.Count == 0)
                    m_retryAfter.Add(value);
                else
                    m_retryAfter[0] = value;
            }
        }
        /// <summary>
        /// Содержит информацию о хопах на SIP-запросах (Все/Один)
        /// </summary>
        public List<Route> RouteList
        {
            get { return m_route; }
        }
        /// <summary>
        /// Содержит информацию о хопах на SIP-запросах
        /// </summary>
        public Route Route
        {
            // Route returns the first Route entry in list order; the remaining hops stay in
            // RouteList.
            get { return m_route.Count > 0 ? m_route[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Route";
                if (m_route.Count == 0)
                    m_route.Add(value);
                else
                    m_route[0] = value;
            }
        }
        /// <summary>
        /// Содержит информацию о програмном обеспечении, 
        /// используемом агентом, удерживающим запрос (Все/Один)
        /// </summary>
        public List<SipHeader> ServerList
        {
            get { return m_server; }
        }
        /// <summary>
        /// Содержит информацию о програмном обеспечении, 
        /// используемом агентом, удерживающим запрос
        /// </summary>
        public SipHeader Server
        {
            get { return m_server.Count > 0 ? m_server[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Server";
                if (m_server.Count == 0)
                    m_server.Add(value);
                else
                    m_server[0] = value;
            }
        }
        /// <summary>
        /// Темя диалога (Все/Один)
        /// </summary>
        public List<SipHeader> SubjectList
        {
            get { return m_subject; }
        }
        /// <summary>
        /// Темя диалога
        /// </summary>
        public SipHeader Subject
        {
            get { return m_subject.Count > 0 ? m_subject[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Subject";
                if (m_subject.Count == 0)
                    m_subject.Add(value);
                else
                    m_subject[0] = value;
            }
        }
        /// <summary>
        /// Указывает на перечень операций, поддерживаемых UAC (Все)
        /// </summary>
        public List<SipHeader> SupportedList
        {
            // Supported, also filled from the compact "k" form, has only a list property.
            get { return m_supported; }
        }
        /// <summary>
        /// Указывает на упорядоченный список временных промежутков (Все/Один)
        /// </summary>
        public List<SipHeader> TimestampList
        {
            get { return m_timestamp; }
        }
        /// <summary>
        /// Указывает на упорядоченный список временных промежутков
        /// </summary>
        public SipHeader Timestamp
        {
            get { return m_timestamp.Count > 0 ? m_timestamp[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Timestamp";
                if (m_timestamp.Count == 0)
                    m_timestamp.Add(value);
                else
                    m_timestamp[0] = value;
            }
        }
        /// <summary>
        /// Указывает на получателя (Все/Один)
        /// </summary>
        public List<To> ToList
        {
            get { return m_to; }
        }
        /// <summary>
        /// Указывает на получателя
        /// </summary>
        public To To
        {
            // ToString writes To first among all headers, before From, whatever order the text
            // had.
            get { return m_to.Count > 0 ? m_to[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "To";
                if (m_to.Count == 0)
                    m_to.Add(value);
                else
                    m_to[0] = value;
            }
        }
        /// <summary>
        /// Указывает на перечень операций, не поддерживаемых UAS (Все)
        /// </summary>
        public List<SipHeader> UnsupportedList
        {
            get { return m_unsupported; }
        }
        /// <summary>
        /// Содержит информацию о UA, инициирующем запрос (Все)
        /// </summary>
        public List<SipHeader> UserAgentList
        {
            // User-Agent values are parsed whole, so a product string containing commas stays one
            // entry; each User-Agent line adds one.
            get { return m_userAgent; }
        }
        /// <summary>
        /// Содержит информацию о UA, инициирующем запрос
        /// </summary>
        public SipHeader UserAgent
        {
            get { return m_userAgent.Count > 0 ? m_userAgent[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "User-Agent";
                if (m_userAgent.Count == 0)
                    m_userAgent.Add(value);
                else
                    m_userAgent[0] = value;
            }
        }
        /// <summary>
        /// Используется для построения маршруты для ответа (Все)
        /// </summary>
        public List<Via> ViaList
        {
            get { return m_via; }
        }
        /// <summary>
        /// Используется для построения маршруты для ответа
        /// </summary>
        public Via Via
        {
            // Returns the first Via in list order, which after Parse is the first Via piece of the
            // text.
            get { return m_via.Count > 0 ? m_via[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Via";
                if (m_via.Count == 0)
                    m_via.Add(value);
                else
                    m_via[0] = value;
            }
        }
        /// <summary>
        /// Содержит дополнительную информацию об коде отклика (Все)
        /// </summary>
        public List<SipHeader> WarningList
        {
            get { return m_warning; }
        }
        /// <summary>
        /// Содержит дополнительную информацию об коде отклика
        /// </summary>
        public SipHeader Warning
        {
            get { return m_warning.Count > 0 ? m_warning[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "Warning";
                if (m_warning.Count == 0)
                    m_warning.Add(value);
                else
                    m_warning[0] = value;
            }
        }
        /// <summary>
        /// Содержит схему аутентификации запроса, 
        /// клиента, вызвавшего защищенный ресурс (Все)
        /// </summary>
        public List<WWWAuthenticate> WWWAuthenticateList
        {
            get { return m_wwwAuthenticate; }
        }
        /// <summary>
        /// Содержит схему аутентификации запроса, 
        /// клиента, вызвавшего защищенный ресурс
        /// </summary>
        public WWWAuthenticate WWWAuthenticate
        {
            // Returns the first challenge; any further challenge lines stay in
            // WWWAuthenticateList.
            get { return m_wwwAuthenticate.Count > 0 ? m_wwwAuthenticate[0] : null; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                value.HeaderName = "WWW-Authenticate";
                if (m_wwwAuthenticate.Count == 0)
                    m_wwwAuthenticate.Add(value);
                else
                    m_wwwAuthenticate[0] = value;
            }
        }
        /// <summary>
        /// Содержит прочие заголовки (Все)
        /// </summary>
        public List<SipHeader> OtherHeaderList
        {
            // This list is the only store for unknown headers. Entries added here need a
            // HeaderName, because ToString groups them by that name and writes each group under
            // its first entry's name.
            get { return m_otherHeaders; }
        }
        #endregion
    }
}
