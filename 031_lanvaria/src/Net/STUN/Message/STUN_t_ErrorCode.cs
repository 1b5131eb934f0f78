namespace lanvaria.Net.STUN.Message {
    /// <summary>
    ///     Implements STUN ERROR-CODE value. Defined in RFC 3489 11.2.9.
    /// </summary>
    /// <remarks>Note: Class doesn't support asigning error reason text automatically depending on code with known codes.</remarks>
    public class STUN_t_ErrorCode {
    #region Members
        /// <summary>
        /// Any int is accepted, and nothing here checks the code against a range or known values.
        /// </summary>
        private int m_Code;
        private string m_ReasonText = "";
    #endregion

    #region Constructors

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="code">Error code.</param>
        /// <param name="reasonText">Human readable error reason.</param>
        public STUN_t_ErrorCode(int code, string reasonText) {
            // The constructor always assigns both fields, so passing null leaves ReasonText null
            // rather than empty.
            m_Code = code;
            m_ReasonText = reasonText;
        }
    #endregion

    #region Properties

        /// <summary>
        ///     Gets or sets error code. Reason text must provide additional human readable info.
        /// </summary>
        public int Code {
            get { return m_Code; }

            set { m_Code = value; }
        }

        /// <summary>
        ///     Gets or sets error reason text.
        /// </summary>
        public string ReasonText {
            get { return m_ReasonText; }

            set { m_ReasonText = value; }
        }
    #endregion
    }
}
