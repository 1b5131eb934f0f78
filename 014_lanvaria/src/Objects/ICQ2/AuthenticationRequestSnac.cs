namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac send from client to server requesting the process of
    /// authenticating the user using the clear logon method.
    /// </summary>
    public sealed class AuthenticationRequestSnac : TlvBasedSnac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0017;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0002;
        #endregion

        /// <summary>
        /// Creates a new <see cref="AuthenticationRequestSnac"/> instance.
        /// </summary>
        /// <param name="screenName">The screen name of the user trying to
        /// authenticate.</param>
        /// <param name="encryptedPass">The encrypted password.</param>
        public AuthenticationRequestSnac (string screenName, byte[] encryptedPass) : base (SnacFamily, SnacType)
        {
            // Each assignment creates its TLV in the chain; only the screen name and password come
            // from the caller, the rest are fixed client identification values.
            ScreenName = screenName;
            UserAgent = "ICQ Inc. - Product of ICQ (TM).2003b.5.56.1.3916.85";
            EncryptedPass = encryptedPass;
            // ClientID, version numbers and distribution code are written as fixed values so the
            // login presents itself as a specific client build.
            ClientID = 0x010A;
            VersionMajor = 5;
            VersionMinor = 56;
            VersionPoint = 1;
            VersionBuild = 3916;
            // DistributionCode is stored as a 32-bit TLV (GetInt/SetInt) while the version fields
            // are 16-bit.
            DistributionCode = 0x55;
            Language = "en";
            Country = "us";
        }

        /// <summary>
        /// Constructs a new <see cref="AuthenticationRequestSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public AuthenticationRequestSnac (byte[] data) : this (data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="AuthenticationRequestSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public AuthenticationRequestSnac (byte[] data, int index, int count) : base (data, index, count)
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
        /// The user agent of the client trying to authenticate.
        /// </summary>
        public string UserAgent
        {
            // The user agent lives under TLV 0x0003, separate from the numeric version fields
            // below.
            get { return Chain.GetString(0x0003 ); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("userAgent");
                }
                Chain.SetString(0x0003, value);
            }
        }

        /// <summary>
        /// The encrypted password of the user trying to authenticate.
        /// </summary>
        public byte[] EncryptedPass
        {
            // The password bytes are passed through as given; this snac does no encryption itself.
            get { return Chain.GetData(0x0025); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("encryptedPass");
                }
                Chain.SetData(0x0025, value);
            }
        }

        /// <summary>
        /// The Id of the client used to connect.
        /// </summary>
        public ushort ClientID
        {
            get { return Chain.GetShort(0x0016); }
            set { Chain.SetShort(0x0016, value); }
        }

        /// <summary>
        /// The major version number.
        /// </summary>
        public ushort VersionMajor
        {
            get { return Chain.GetShort(0x0017); }
            set { Chain.SetShort(0x0017, value); }
        }

        /// <summary>
        /// The minor version number.
        /// </summary>
        public ushort VersionMinor
        {
            get { return Chain.GetShort(0x0018); }
            set { Chain.SetShort(0x0018, value); }
        }

        /// <summary>
        /// The point version number.
        /// </summary>
        public ushort VersionPoint
        {
            get { return Chain.GetShort(0x0019); }
            set { Chain.SetShort(0x0019, value); }
        }

        /// <summary>
        /// The build number of the client software.
        /// </summary>
        public ushort VersionBuild
        {
            get { return Chain.GetShort(0x001A); }
            set { Chain.SetShort(0x001A, value); }
        }

        /// <summary>
        /// The distribution code of the software.
        /// </summary>
        public uint DistributionCode
        {
            // Unlike the other numeric fields this one is read and written as a 4-byte value.
            get { return Chain.GetInt(0x0014); }
            set { Chain.SetInt(0x0014, value); }
        }

        /// <summary>
        /// The language in which WinAIM is used. E.g.: en
        /// </summary>
        public string Language
        {
            get { return Chain.GetString(0x000F); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("language");
                }
                Chain.SetString(0x000F, value);
            }
        }

        /// <summary>
        /// For a list of all countries see the ISO 3166 country code.
        /// </summary>
        public string Country
        {
            // Country and language are separate TLVs (0x000E and 0x000F), each a short lowercase
            // code as set in the constructor.
            get { return Chain.GetString(0x000E); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("country");
                }
                Chain.SetString(0x000E, value);
            }
        }
    }
}
