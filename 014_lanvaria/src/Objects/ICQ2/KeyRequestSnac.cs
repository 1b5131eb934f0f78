namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac send from client to server to request the encryption key
    /// used to encrypt the password used to clear logon.
    /// </summary>
    public sealed class KeyRequestSnac : TlvBasedSnac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0017;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0006;
        #endregion

        /// <summary>
        /// Creates a new <see cref="KeyRequestSnac"/> instance.
        /// </summary>
        /// <param name="screenName">The screen name of the user requesting the key.</param>
        public KeyRequestSnac(string screenName) : base (SnacFamily, SnacType)
        {
            // Every field is stored in the TLV chain, so the setters must run to create the
            // entries; the empty blocks still add TLV 0x004B and 0x005A to the chain.
            ScreenName = screenName;
            Unknown1 = new byte[0];
            Unknown2 = new byte[0];
        }

        /// <summary>
        /// Constructs a new <see cref="KeyRequestSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public KeyRequestSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="KeyRequestSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public KeyRequestSnac(byte[] data, int index, int count) : base(data, index, count)
        {
        }

        /// <summary>
        /// The screen name of the user requesting the key.
        /// </summary>
        public string ScreenName
        {
            get { return Chain.GetString(0x0001); }
            set
            {
                // Null is refused here because the chain stores the string under TLV 0x0001 and
                // has no null entry.
                if (value == null)
                {
                    throw new System.ArgumentNullException("screenName");
                }
                Chain.SetString(0x0001, value);
            }
        }

        /// <summary>
        /// Any additional data block before the user agent.
        /// </summary>
        public byte[] Unknown1
        {
            get { return Chain.GetData(0x004B); }
            set
            {
                // An empty array is allowed and is what the constructor uses; only null is
                // refused.
                if (value == null)
                {
                    throw new System.ArgumentNullException("unknown1");
                }
                Chain.SetData(0x004B, value);
            }
        }

        /// <summary>
        /// Any additonal data block after the user agent.
        /// </summary>
        public byte[] Unknown2
        {
            get { return Chain.GetData(0x005A); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("unknown2");
                }
                Chain.SetData(0x005A, value);
            }
        }
    }
}
