using System;
using System.Text;

namespace Lanvaria.SipStack.SDP
{
    /// <summary>
    /// Session connection data. Indicates how to connect to remote endpoint.
    /// </summary>
    public class SdpConnectionInfo
    {
        private string m_netType     = "";
        private string m_addrType    = "";
        private string m_address     = "";

        /// <summary>
        /// Parses connection info from string.
        /// </summary>
        /// <param name="line">Line to be parsed.</param>
        /// <returns>Returns <b>true</b> if parse succeeded, otherwise <b>false</b>.</returns>
        public bool Parse(string line)
        {
            // Clearing first makes a failed parse leave empty fields.
            Clear();

            if (line == null || line.Length < 3 || !line.StartsWith("c="))
            {
                return false;
            }

            line = line.Substring(2);
            // Runs of spaces are collapsed, so "c=IN  IP4 x" still yields three fields.
            string[] val = line.Split(new char[] { ' ' },
                                      StringSplitOptions.RemoveEmptyEntries);
            // Fields after the third one, such as a multicast TTL suffix, are ignored and are lost
            // on ToString.
            if (val.Length < 3)
            {
                return false;
            }

            m_netType      = val[0];
            m_addrType     = val[1];
            m_address      = val[2];

            return true;
        }

        /// <summary>
        /// Gets string representation of connection info.
        /// </summary>
        /// <returns>Returns string representation of connection info.</returns>
        public override string ToString()
        {
            // Fields are joined with single spaces, so a cleared object prints "c=  " with empty
            // fields.
            StringBuilder retVal = new StringBuilder();

            retVal.Append("c=");
            retVal.Append(m_netType);
            retVal.Append(' ');
            retVal.Append(m_addrType);
            retVal.Append(' ');
            retVal.Append(m_address);

            return retVal.ToString();
        }

        /// <summary>
        /// Copies connection info from specified connection info object.
        /// </summary>
        /// <param name="connInfo">Connection info object where to copy from.</param>
        public void CopyFrom(SdpConnectionInfo connInfo)
        {
            // Copying from null leaves the object cleared.
            Clear();

            if (connInfo != null)
            {
                m_netType     = connInfo.m_netType;
                m_addrType    = connInfo.m_addrType;
                m_address     = connInfo.m_address;
            }
        }

        /// <summary>
        /// Resets connection info.
        /// </summary>
        public void Clear()
        {
            m_netType     = "";
            m_addrType    = "";
            m_address     = "";
        }

        /// <summary>
        /// Gets name of network.
        /// </summary>
        public string NetType
        {
            get { return m_netType; }
            set { m_netType = value; }
        }

        /// <summary>
        /// Gets type of address.
        /// </summary>
        public string AddrType
        {
            get { return m_addrType; }
            set { m_addrType = value; }
        }

        /// <summary>
        /// Gets destination IP address.
        /// </summary>
        public string Address
        {
            get { return m_address; }
            set { m_address = value; }
        }
    }
}
