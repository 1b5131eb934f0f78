using System;
using System.Collections.Generic;
using System.Text;

namespace Lanvaria.SipStack.SDP
{
    /// <summary>
    /// SDP media description of SDP session description object.
    /// </summary>
    public class SdpMediaDescription
    {
        private string                   m_mediaType  = "";
        private string                   m_port       = "";
        private string                   m_protocol   = "";
        private List<string>             m_formats    = new List<string>();
        private SdpConnectionInfo        m_connInfo   = null;
        private List<SdpAttribute>       m_attributes = new List<SdpAttribute>();

        /// <summary>
        /// Parses media description from list of lines.
        /// </summary>
        /// <param name="lines">List of lines to be parsed.</param>
        /// <returns>Returns <b>true</b> if parse succeeded, otherwise <b>false</b>.</returns>
        public bool Parse(string[] lines)
        {
            // Clear all.
            Clear();

            // Any non-empty array returns true, even when it holds no valid "m=" line.
            if (lines == null || lines.Length == 0)
            {
                return false;
            }

            foreach (string line in lines)
            {
                // Lines that are too short or that are not in "<letter>=" form are skipped
                // silently.
                if (line == null || line.Length < 3 || line[1] != '=')
                {
                    continue;
                }

                switch (line[0])
                {
                    // A second "m=" line overwrites the type, port and protocol, but appends to
                    // the existing format list.
                    case SdpFields.MediaName:
                        parseMediaDescription(line);
                        break;

                    case SdpFields.ConnectionInfo:
                        SdpConnectionInfo conn = new SdpConnectionInfo();
                        // Only a well-formed "c=" line replaces the connection info, so a bad one
                        // leaves the earlier value in place.
                        if (conn.Parse(line))
                        {
                            m_connInfo = conn;
                        }

                        break;

                    case SdpFields.Attribute:
                        parseAttribute(line);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets string representation of media description.
        /// </summary>
        /// <returns>Returns string representation of media description.</returns>
        public override string ToString()
        {
            // Output order is m=, then c=, then the attributes, each ending in CRLF. Any other
            // media-level lines from the input are not kept.
            StringBuilder retVal = new StringBuilder();
            retVal.Append("m=");
            retVal.Append(m_mediaType);
            retVal.Append(' ');
            retVal.Append(m_port);
            retVal.Append(' ');
            retVal.Append(m_protocol);
            foreach (string ft in m_formats)
            {
                retVal.Append(' ');
                retVal.Append(ft);
            }
            retVal.Append("\r\n");
            if (m_connInfo != null)
            {
                retVal.Append(m_connInfo.ToString());
                retVal.Append("\r\n");
            }
            foreach (SdpAttribute attr in m_attributes)
            {
                retVal.Append(attr.ToString());
                retVal.Append("\r\n");
            }

            return retVal.ToString();
        }

        /// <summary>
        /// Copies media description from specified media description object.
        /// </summary>
        /// <param name="media">Media description where to copy from.</param>
        public void CopyFrom(SdpMediaDescription media)
        {
            Clear();

            if (media == null)
            {
                return;
            }

            m_mediaType = media.m_mediaType;
            m_port      = media.m_port;
            m_protocol  = media.m_protocol;

            // Makes a new connection object, so the copy shares no mutable state with the source.
            if (media.m_connInfo != null)
            {
                m_connInfo = new SdpConnectionInfo();
                m_connInfo.CopyFrom(media.m_connInfo);
            }

            foreach (string ft in media.m_formats)
            {
                m_formats.Add(ft);
            }

            // Each attribute is cloned for the same reason. The format strings are immutable, so
            // copying the references is enough.
            foreach (SdpAttribute attr in media.m_attributes)
            {
                SdpAttribute newAttr = new SdpAttribute();
                newAttr.CopyFrom(attr);
                m_attributes.Add(newAttr);
            }
        }

        /// <summary>
        /// Resets media description.
        /// </summary>
        public void Clear()
        {
            m_mediaType = "";
            m_port      = "";
            m_protocol  = "";
            m_connInfo  = null;

            m_formats.Clear();
            m_attributes.Clear();
        }

        /// <summary>
        /// Gets or sets type of media.
        /// </summary>
        public string MediaType
        {
            get { return m_mediaType; }
            set { m_mediaType = value; }
        }

        /// <summary>
        /// Gets port to which to send data.
        /// </summary>
        public string Port
        {
            get { return m_port; }
            set { m_port = value; }
        }

        /// <summary>
        /// Gets media transport protocol. Eg: "RTP/AVP".
        /// </summary>
        public string Protocol
        {
            get { return m_protocol; }
            set { m_protocol = value; }
        }

        /// <summary>
        /// Gets media format list.
        /// </summary>
        public List<string> Formats
        {
            // There is no setter. Callers change the live list in place.
            get { return m_formats; }
        }

        /// <summary>
        /// Gets or sets connection data.
        /// </summary>
        public SdpConnectionInfo ConnectionInfo
        {
            get { return m_connInfo; }
            set { m_connInfo = value; }
        }

        /// <summary>
        /// Gets list of attributes.
        /// </summary>
        public List<SdpAttribute> Attributes
        {
            get { return m_attributes; }
        }

        /// <summary>
        /// Parses media description.
        /// </summary>
        /// <param name="line">Media description line.</param>
        private void parseMediaDescription(string line)
        {
            // Remove head.
            line = line.Remove(0, 2);

            // Get all entries.
            string[] entries = line.Split(new char[] { ' ' },
                                           StringSplitOptions.RemoveEmptyEntries);
            // Needs type, port and protocol. With fewer, the line is ignored and earlier values
            // remain.
            if (entries.Length < 3)
            {
                return;
            }

            // First type.
            m_mediaType = entries[0];
            // Second port.
            m_port = entries[1];
            // Third transport.
            m_protocol = entries[2];

            // Rest all formats.
            for (int i = 3; i < entries.Length; i++)
            {
                // Formats are kept as raw strings. Numeric parsing happens later, in
                // RtpAudioFormat.
                m_formats.Add(entries[i]);
            }
        }

        /// <summary>
        /// Parses attribute from specified line and adds to attributes list.
        /// </summary>
        /// <param name="str">Attribute line which to parse.</param>
        private void parseAttribute(string str)
        {
            SdpAttribute attr = new SdpAttribute();
            if (attr.Parse(str))
            {
                m_attributes.Add(attr);
            }
        }
    }
}
