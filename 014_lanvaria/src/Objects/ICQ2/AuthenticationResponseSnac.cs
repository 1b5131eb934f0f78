namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Snac send from server to client representing the servers response
    /// to a login attempt. If the login attempt succeeded this snac will
    /// hold information about the newly created session including a handle
    /// to the BOS service and an authorization cookie to use when connecting
    /// to the BOS service. If the login attempt failed this snac
    /// will contain a disconnect reason.
	/// </summary>
    public sealed class AuthenticationResponseSnac : TlvBasedSnac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0017;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0003;
        #endregion

        /// <summary>
        /// Creates a new <see cref="AuthenticationResponseSnac"/> instance.
        /// </summary>
        /// <param name="screenName">The screen name of the user trying to
        /// authenticate.</param>
        /// <param name="server">TThe host to connect the BOS service on.</param>
        /// <param name="cookie">An authorization cookie to use when connecting
        /// to the BOS service.</param>
        /// <param name="eMail">The E-Mail address of the user.</param>
        /// <param name="registrationStatus">The registration status of the user.</param>
        /// <param name="errorCode">The disconnect code.</param>
        /// <param name="errorUrl">A URL indicating reasons for disconnecting.</param>
        public AuthenticationResponseSnac (string screenName, string server, byte[] cookie,
            string eMail, ushort registrationStatus, AuthenticationResponseErrorCode errorCode, string errorUrl)
            : base (SnacFamily, SnacType)
        {
            // All seven fields are set, so a snac built in code always carries both success fields
            // and error fields; the setters reject null strings and cookie.
            ScreenName = screenName;
            Server = server;
            // The cookie is raw bytes under TLV 0x0006, to be presented later when connecting to
            // the BOS service.
            Cookie = cookie;
            EMail = eMail;
            RegistrationStatus = registrationStatus;
            ErrorCode = errorCode;
            ErrorUrl = errorUrl;
        }

        /// <summary>
        /// Constructs a new <see cref="AuthenticationResponseSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public AuthenticationResponseSnac (byte[] data) : this (data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="AuthenticationResponseSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public AuthenticationResponseSnac (byte[] data, int index, int count) : base (data, index, count)
        {
        }

        /// <summary>
        /// The screen name of the user trying to authenticate.
        /// </summary>
        public string ScreenName
        {
            get { return Chain.GetString(0x0001); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("screenName");
                }
                Chain.SetString(0x0001, value);
            }
        }

        /// <summary>
        /// The host to connect the BOS service on.
        /// </summary>
        public string Server
        {
            get { return Chain.GetString(0x0005); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("server");
                }
                Chain.SetString(0x0005, value);
            }
        }

        /// <summary>
        /// The cookie to use when connecting to the BOS service.
        /// </summary>
        public byte[] Cookie
        {
            get { return Chain.GetData(0x0006); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("cookie");
                }
                Chain.SetData(0x0006, value);
            }
        }

        /// <summary>
        /// The E-Mail address of the user.
        /// </summary>
        public string EMail
        {
            get { return Chain.GetString(0x0011); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("eMail");
                }
                Chain.SetString(0x0011, value);
            }
        }

        /// <summary>
        /// The registration status of the user.
        /// </summary>
        public ushort RegistrationStatus
        {
            get { return Chain.GetShort(0x0013); }
            set { Chain.SetShort(0x0013, value); }
        }

        /// <summary>
        /// The disconnect code.
        /// </summary>
        public AuthenticationResponseErrorCode ErrorCode
        {
            // The 16-bit TLV value is cast straight to the enum, so codes without a named member
            // come back as unnamed enum values.
            get { return (AuthenticationResponseErrorCode)Chain.GetShort(0x0008); }
            // The enum is truncated to ushort when stored.
            set { Chain.SetShort(0x0008, (ushort)value); }
        }

        /// <summary>
        /// A URL indicating reasons for disconnecting.
        /// </summary>
        public string ErrorUrl
        {
            // TLV 0x0004 holds the error URL; on a successful login it may be absent from a
            // received snac.
            get { return Chain.GetString(0x0004); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("errorUrl");
                }
                Chain.SetString(0x0004, value);
            }
        }
    }
}
