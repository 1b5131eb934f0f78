/*
 * An exception for the JSON parser that copies the message, stack trace, source, help link and
 * type name of another exception into its own string fields. It overrides the matching base
 * properties to return those fields, and writes and reads them through the serialization hooks so
 * they survive being serialized.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace ActivationLib.Objects {
    /// <summary>
    /// Custom JSON Parser Exception that keeps its details when serialized.
    /// </summary>
    [Serializable()]
    class ParserException:Exception {
        private string m_StackTrace = "";
        private string m_Message = "";
        private string m_Source = "";
        private string m_HelpLink = "";
        private string m_ExType = "";

        public ParserException() {
        }

        /// <summary>
        /// Captures the details of ex as strings at this point; ex itself is not kept as the inner
        /// exception, so only its type name survives, in m_ExType.
        /// </summary>
        public ParserException(Exception ex):this() {
            m_StackTrace = ex.StackTrace;
            m_Message = ex.Message;
            m_Source = ex.Source;
            m_HelpLink = ex.HelpLink;
            m_ExType = ex.GetType().ToString();
        }

        public ParserException(string message):this() {
            m_Message = message;
        }

        /// <summary>
        /// Reads back the five entries that GetObjectData adds; the names must match those keys
        /// exactly, since SerializationInfo.GetString throws when a name is missing.
        /// </summary>
        protected ParserException(SerializationInfo info, StreamingContext context):base(info, context) {
            m_Message = info.GetString("m_Message");
            m_StackTrace = info.GetString("m_StackTrace");
            m_Source = info.GetString("m_Source");
            m_HelpLink = info.GetString("m_HelpLink");
            m_ExType = info.GetString("m_ExType");
        }

        public override string Message {
            get {
                return m_Message;
            }
        }

        public override string StackTrace {
            get {
                return m_StackTrace;
            }
        }

        public override string Source {
            get { return m_Source; }
            set { m_Source = value; }
        }

        public override string HelpLink {
            get { return m_HelpLink; }
            set { m_HelpLink = value; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData (info, context);

            info.AddValue("m_Message", m_Message);
            info.AddValue("m_StackTrace", m_StackTrace);
            info.AddValue("m_Source", m_Source);
            info.AddValue("m_HelpLink", m_HelpLink);
            info.AddValue("m_ExType", m_ExType);
        }

        public override string ToString() {
            // Example: with type "System.FormatException", message "bad" and an empty stack trace,
            // this gives "ExType: System.FormatException; bad".
            return (m_ExType != "" ? "ExType: " + m_ExType + "; " : "") + m_Message + (m_StackTrace != "" ? "\n" + m_StackTrace : "");
        }
    }
}
