using System;
using System.Text;

namespace Lanvaria.SipStack.SDP
{
    /// <summary>
    /// Session description attribute.
    /// </summary>
    public class SdpAttribute
    {
        private string m_name  = "";
        private string m_value = "";

        /// <summary>
        /// Parses attribute from string.
        /// </summary>
        /// <param name="line">Line to be parsed.</param>
        /// <returns>Returns <b>true</b> if parse succeeded, otherwise <b>false</b>.</returns>
        public bool Parse(string line)
        {
            // Clearing first means a failed parse leaves the attribute empty, never holding stale
            // values.
            Clear();

            // Requires "a=" plus at least one more character, so a bare "a=" is rejected.
            if (line == null || line.Length < 3 || !line.StartsWith("a="))
            {
                return false;
            }

            line = line.Substring(2);

            // Only the first ':' splits the line, so the value may itself contain colons, e.g.
            // "rtpmap:0 PCMU/8000".
            int index = line.IndexOf(':');
            if (index != -1)
            {
                m_name = line.Substring(0, index);

                // Increment to go after ':' char.
                index++;
                // For "a=name:" the value stays empty. ToString then writes "a=name" without the
                // colon, so the round trip is not exact.
                if (index < line.Length)
                {
                    m_value = line.Substring(index);
                }
            }
            else
            {
                // This is a flag attribute with no value, e.g. "a=sendrecv".
                m_name = line;
            }

            return true;
        }

        /// <summary>
        /// Gets string representation of attribute value.
        /// </summary>
        /// <returns>Returns string representation of attribute value.</returns>
        public override string ToString()
        {
            StringBuilder retVal = new StringBuilder();

            retVal.Append("a=");
            retVal.Append(m_name);

            if (m_value.Length != 0)
            {
                retVal.Append(':');
                retVal.Append(m_value);
            }

            return retVal.ToString();
        }

        /// <summary>
        /// Copies attribute from specified attribute object.
        /// </summary>
        /// <param name="attr">Attribute object from where to copy.</param>
        public void CopyFrom(SdpAttribute attr)
        {
            // Copying from null leaves the attribute cleared.
            Clear();

            if (attr != null)
            {
                m_name = attr.m_name;
                m_value = attr.m_value;
            }
        }

        /// <summary>
        /// Resets attribute.
        /// </summary>
        public void Clear()
        {
            m_name  = "";
            m_value = "";
        }

        /// <summary>
        /// Gets or sets name of attribute.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Gets or sets value of attribute.
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
