/*
 * Holds a parsed SDP session as an origin, optional connection info, a session name, session-level
 * attributes and a list of media sections, and turns it back into text. Parse splits the input
 * into lines and dispatches each line on its first character. The time and media handlers consume
 * the lines that follow them and return the index of the last line they used, so the main loop
 * resumes just after it. Attribute and connection lines before the first m= line belong to the
 * session, while those after an m= line go to that media section. ToString writes the session
 * fields first and the media sections last, which keeps that grouping when the text is parsed
 * again.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Lanvaria.SipStack.SDP 
{
    /// <summary>
    /// Session description protocol(SDP).
    /// </summary>
    public class SdpSessionDescription
    {
        /// <summary>
        /// These lists are cleared and refilled in place, never replaced, so a reference taken from
        /// MediaList or Attributes keeps seeing this object's current contents.
        /// </summary>
        private List<SdpMediaDescription> m_media       = new List<SdpMediaDescription>();
        private List<SdpAttribute>        m_attributes  = new List<SdpAttribute>();
        /// <summary>
        /// Never null; parsing and copying write into this same instance.
        /// </summary>
        private SdpOrigin                 m_origin      = new SdpOrigin();
        /// <summary>
        /// Stays null unless a c= line parses with at least three fields; while it is null,
        /// ToString writes no session-level c= line.
        /// </summary>
        private SdpConnectionInfo         m_connInfo    = null;
        private string                    m_sessionName = "";

        /// <summary>
        /// Parses SDP description.
        /// </summary>
        /// <param name="str">SDP description.</param>
        /// <returns>Returns <b>true</b> if parse succeeded, otherwise <b>false</b>.</returns>
        public bool Parse(string str)
        {
            // Clearing first means a rejected input leaves the object empty rather than holding a
            // previous session.
            Clear();

            if (str == null || str.Length == 0)
            {
                return false;
            }

            // Get lines out of SDP description.
            string[] lines = str.Split(new char[] { '\r', '\n' },
                                       StringSplitOptions.RemoveEmptyEntries);
            // Splitting on both CR and LF with empty entries removed accepts CRLF or bare LF
            // endings and drops blank lines; fewer than four remaining lines are rejected.
            if (lines.Length < 4)
            {
                return false;
            }

            // Process fields.
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];

                // Field is in form <field>=<value>.
                if (line.Length <= 2 || line[1] != '=')
                {
                    // Lines with nothing after "x=", or without '=' as their second character, are
                    // ignored.
                    continue;
                }

                // Unknown field letters match no case and are ignored.
                switch (line[0])
                {
                    case SdpFields.ProtocolVersion:
                        parseProtocolVersion(line);
                        break;

                    case SdpFields.Originator:
                        parseOriginator(line);
                        break;

                    case SdpFields.SessionName:
                        parseSessionName(line);
                        break;

                    case SdpFields.SessionInfo:
                        parseSessionInfo(line);
                        break;

                    case SdpFields.UriOfDescription:
                        parseUriOfDescription(line);
                        break;

                    case SdpFields.EmailAddress:
                        parseEmailAddress(line);
                        break;

                    case SdpFields.PhoneNumber:
                        parsePhoneNumber(line);
                        break;

                    case SdpFields.ConnectionInfo:
                        parseConnectionInfo(line);
                        break;

                    case SdpFields.BandwidthInfo:
                        parseBandwidthInfo(line);
                        break;

                    case SdpFields.TimeDescription:
                        // The handler returns the last line it used, and the loop's increment then
                        // moves to the first line it did not use.
                        i = parseTimeDescription(lines, i);
                        break;

                    case SdpFields.TimeZoneAdjustment:
                        parseTimeZoneAdjustment(line);
                        break;

                    case SdpFields.EncryptionKey:
                        parseEncryptionKey(line);
                        break;

                    case SdpFields.Attribute:
                        parseAttribute(line);
                        break;

                    case SdpFields.MediaName:
                        // Example: for lines v, o, s, t, m=audio, a=rtpmap, m=video, the call at
                        // index 4 collects indexes 4 and 5. It stops at the m= line at index 6 and
                        // returns 5, so the loop continues at 6.
                        i = parseMediaDescription(lines, i);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets string representation of SDP description.
        /// </summary>
        /// <returns>Returns string representation of SDP description.</returns>
        public override string ToString()
        {
            StringBuilder retVal = new StringBuilder();

            // The version and timing lines are written as fixed text rather than from parsed
            // input.
            retVal.Append("v=0\r\n");
            retVal.Append(m_origin.ToString());
            retVal.Append("\r\n");

            retVal.Append("s=");
            retVal.Append(m_sessionName);
            retVal.Append("\r\n");

            if (m_connInfo != null)
            {
                retVal.Append(m_connInfo.ToString());
                retVal.Append("\r\n");
            }

            retVal.Append("t=0 0\r\n");

            // Session attributes must come before the first media section; written after it, Parse
            // would assign them to that media section.
            foreach (SdpAttribute attr in m_attributes)
            {
                retVal.Append(attr.ToString());
                retVal.Append("\r\n");
            }

            foreach (SdpMediaDescription media in m_media)
            {
                // Each media section ends its own lines with CRLF, so nothing is appended here.
                string val = media.ToString();
                retVal.Append(val);
            }

            return retVal.ToString();
        }

        /// <summary>
        /// Copies SDP session description from specified SDP session description object.
        /// </summary>
        /// <param name="sdp">SDP session description object where to copy form.</param>
        public void CopyFrom(SdpSessionDescription sdp)
        {
            // Every nested object is rebuilt through its own CopyFrom, so the copy shares no
            // origin, connection, media or attribute instance with sdp. A null sdp leaves this
            // object cleared.
            Clear();

            if (sdp == null)
            {
                return;
            }

            m_origin.CopyFrom(sdp.m_origin);
            if (sdp.m_connInfo != null)
            {
                m_connInfo = new SdpConnectionInfo();
                m_connInfo.CopyFrom(sdp.m_connInfo);
            }
            m_sessionName = sdp.m_sessionName;

            foreach (SdpMediaDescription media in sdp.m_media)
            {
                SdpMediaDescription newMedia = new SdpMediaDescription();
                newMedia.CopyFrom(media);
                m_media.Add(newMedia);
            }

            foreach (SdpAttribute attr in sdp.m_attributes)
            {
                SdpAttribute newAttr = new SdpAttribute();
                newAttr.CopyFrom(attr);
                m_attributes.Add(newAttr);
            }
        }

        /// <summary>
        /// Resets SDP session description.
        /// </summary>
        public void Clear()
        {
            // The lists and the origin are emptied in place rather than replaced.
            m_media.Clear();
            m_attributes.Clear();

            m_origin.Clear();
            m_connInfo    = null;
            m_sessionName = "";
        }

        /// <summary>
        /// Gets media list.
        /// </summary>
        public List<SdpMediaDescription> MediaList
        {
            get { return m_media; }
        }

        /// <summary>
        /// Gets or sets connection address.
        /// </summary>
        public SdpConnectionInfo ConnectionInfo
        {
            get { return m_connInfo; }
            set { m_connInfo = value; }
        }

        /// <summary>
        /// Gets origin.
        /// </summary>
        public SdpOrigin Origin
        {
            // Exposes the owned origin; with no setter, callers change it through its properties
            // or CopyFrom.
            get { return m_origin; }
        }

        /// <summary>
        /// Gets or sets session name.
        /// </summary>
        public string SessionName
        {
            get { return m_sessionName; }
            set { m_sessionName = value; }
        }

        /// <summary>
        /// Gets list of attributes.
        /// </summary>
        public List<SdpAttribute> Attributes
        {
            get { return m_attributes; }
        }

        #region function parseProtocolVersion

        /// <summary>
        /// Parses protocol version.
        /// </summary>
        private void parseProtocolVersion(string str)
        {
        }

        #endregion

        #region function parseOriginator

        /// <summary>
        /// Parses originator.
        /// </summary>
        private void parseOriginator(string str)
        {
            // Parsing into a temporary keeps the current origin intact when the line has fewer
            // than six fields, because SdpOrigin.Parse clears its target first.
            SdpOrigin origin = new SdpOrigin();
            if (origin.Parse(str))
            {
                m_origin.CopyFrom(origin);
            }
        }

        #endregion

        #region function parseSessionName

        /// <summary>
        /// Parses session name.
        /// </summary>
        private void parseSessionName(string str)
        {
            // Parse guarantees more than two characters here, so the name is everything after
            // "s=", spaces included.
            m_sessionName = str.Substring(2);
        }

        #endregion

        #region function parseSessionInfo

        /// <summary>
        /// Parses session info.
        /// </summary>
        private void parseSessionInfo(string str)
        {
        }

        #endregion

        #region function parseUriOfDescription

        /// <summary>
        /// Parses URI of description.
        /// </summary>
        private void parseUriOfDescription(string str)
        {
        }

        #endregion

        #region function parseEmailAddress

        /// <summary>
        /// Parses email address.
        /// </summary>
        private void parseEmailAddress(string str)
        {
        }

        #endregion

        #region function parsePhoneNumber

        /// <summary>
        /// Parses phone number.
        /// </summary>
        private void parsePhoneNumber(string str)
        {
        }

        #endregion

        #region function parseConnectionInfo

        /// <summary>
        /// Parses connection information.
        /// </summary>
        private void parseConnectionInfo(string str)
        {
            // A malformed c= line leaves the previous connection info in place; when several lines
            // are valid, the last one wins.
            SdpConnectionInfo conn = new SdpConnectionInfo();
            if (conn.Parse(str))
            {
                m_connInfo = conn;
            }
        }

        #endregion

        #region function parseBandwidthInfo

        /// <summary>
        /// Parses bandwidth info.
        /// </summary>
        private void parseBandwidthInfo(string str)
        {
        }

        #endregion

        #region function parseTimeZoneAdjustment

        /// <summary>
        /// Parses time zone.
        /// </summary>
        private void parseTimeZoneAdjustment(string str)
        {
        }

        #endregion

        #region function parseEncryptionKey

        /// <summary>
        /// Parses encryption key.
        /// </summary>
        private void parseEncryptionKey(string str)
        {
        }

        #endregion

        #region function parseAttribute

        /// <summary>
        /// Parses attribute.
        /// </summary>
        private void parseAttribute(string str)
        {
            SdpAttribute attr = new SdpAttribute();

            // Every line routed here passes SdpAttribute.Parse, since it already starts with "a="
            // and has a third character; a value without a colon becomes the name, with an empty
            // value.
            if (attr.Parse(str))
            {
                m_attributes.Add(attr);
            }
        }

        #endregion

        #region function parseTimeDescription

        /// <summary>
        /// Parses time description.
        /// </summary>
        private int parseTimeDescription(string[] lines, int idx)
        {
            // Repeat times are not supported.
            while (++idx < lines.Length)
            {
                // Consumes the r= lines directly after the t= line without storing their content.
                string val = lines[idx];
                // Length is checked first, so one- or two-character lines cannot index out of
                // range; any other line ends the run.
                if (val.Length < 3 || val[1] != '=' || val[0] != SdpFields.RepeatTime)
                {
                    break;
                }
            }

            // Steps back onto the last r= line, or onto the t= line itself when none follow. At
            // end of input this gives lines.Length - 1, which ends the main loop.
            return --idx;
        }

        #endregion

        #region function parseMediaDescription

        /// <summary>
        /// Parses media.
        /// </summary>
        private int parseMediaDescription(string[] lines, int idx)
        {
            List<string> lines2 = new List<string>();
            // The m= line itself is the first line passed to the media section.
            lines2.Add(lines[idx]);

            while (++idx < lines.Length)
            {
                string line = lines[idx];
                if (line.Length < 3 || line[1] != '=')
                {
                    // Malformed lines inside a section are skipped without ending it.
                    continue;
                }

                if (line[0] == SdpFields.MediaName)
                {
                    break;
                }
                else
                {
                    lines2.Add(line);
                }
            }

            SdpMediaDescription media = new SdpMediaDescription();
            // lines2 always holds at least the m= line, and SdpMediaDescription.Parse fails only
            // on a null or empty array. So every m= line adds a media entry, even one with fewer
            // than three fields.
            if (media.Parse(lines2.ToArray())) 
            {
                m_media.Add(media);
            }

            return --idx;
        }

        #endregion
    }
}
