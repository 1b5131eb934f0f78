using System;
using System.Text;

namespace Lanvaria.SipStack.SDP 
{
    /// <summary>
    /// Session origin. Specifies session owner. For more info see RFC 2327.
    /// </summary>
    public class SdpOrigin
    {
        // Owner/creator and session identifier.
		private string m_username       = "";
		// Session id.
		private string m_sessionId      = "";
		// Session version.
		private string m_sessionVersion = "";
		// Network type.
		private string m_netType        = "";
		// Address type.
		private string m_addrType       = "";
		// Address.
		private string m_address        = "";

        /// <summary>
        /// Parses origin line.
        /// </summary>
        public bool Parse(string line)
        {
            // A failed parse leaves every field empty.
            Clear();

            if (line == null || line.Length < 3 || !line.StartsWith("o="))
            {
                return false;
            }

            line = line.Substring(2);
            string[] val = line.Split(new char[] { ' ' },
                                      StringSplitOptions.RemoveEmptyEntries);
            // An origin needs exactly six fields. Extra tokens are ignored.
            if (val.Length < 6)
            {
                return false;
            }

            m_username      = val[0];
            m_sessionId     = val[1];
            m_sessionVersion = val[2];
            m_netType       = val[3];
            m_addrType      = val[4];
            m_address       = val[5];

            return true;
        }

        /// <summary>
        /// Gets string representation of origin.
        /// </summary>
        public override string ToString()
        {
            // Fields are written in the same order Parse reads them, so a parsed origin prints
            // back the same except for spacing.
            StringBuilder retVal = new StringBuilder();
            retVal.Append("o=");
            retVal.Append(m_username);
            retVal.Append(' ');
            retVal.Append(m_sessionId);
            retVal.Append(' ');
            retVal.Append(m_sessionVersion);
            retVal.Append(' ');
            retVal.Append(m_netType);
            retVal.Append(' ');
            retVal.Append(m_addrType);
            retVal.Append(' ');
            retVal.Append(m_address);

            return retVal.ToString();
        }

        /// <summary>
        /// Copyes origion from specified origin object.
        /// </summary>
        public void CopyFrom(SdpOrigin origin)
        {
            // Copying from null leaves the origin cleared.
            Clear();

            if (origin == null)
            {
                return;
            }

            m_username       = origin.m_username;
            m_sessionId      = origin.m_sessionId;
            m_sessionVersion = origin.m_sessionVersion;
            m_netType        = origin.m_netType;
            m_addrType       = origin.m_addrType;
            m_address        = origin.m_address;
        }

        /// <summary>
        /// Resets origin.
        /// </summary>
        public void Clear()
        {
            m_username = "";
            m_sessionId = "";
            m_sessionVersion = "";
            m_netType = "";
            m_addrType = "";
            m_address = "";
        }

        /// <summary>
        /// Gets or sets owner/creator and session identifier.
        /// </summary>
        public string Username
        {
            get { return m_username; }
            set { m_username = value; }
        }

        /// <summary>
        /// Gets or sets session id.
        /// </summary>
        public string SessionId
        {
            get { return m_sessionId; }
            set { m_sessionId = value; }
        }

        /// <summary>
        /// Gets or sets session version.
        /// </summary>
        public string SessionVersion
        {
            get { return m_sessionVersion; }
            set { m_sessionVersion = value; }
        }

        /// <summary>
        /// Gets or sets network type.
        /// </summary>
        public string NetType
        {
            get { return m_netType; }
            set { m_netType = value; }
        }

        /// <summary>
        /// Gets or sets address type.
        /// </summary>
        public string AddrType
        {
            get { return m_addrType; }
            set { m_addrType = value; }
        }

        /// <summary>
        /// Gets or sets address.
        /// </summary>
        public string Address
        {
            get { return m_address; }
            set { m_address = value; }
        }
    }
}
