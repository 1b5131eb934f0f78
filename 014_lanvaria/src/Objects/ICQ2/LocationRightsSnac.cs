namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac sent from server to client containing the maximum length allowed
    /// about information about the user.
    /// </summary>
    public sealed class LocationRightsSnac : TlvBasedSnac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0002;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0003;
        #endregion

        /// <summary>
        /// Creates a new <see cref="LocationRightsSnac"/> instance.
        /// </summary>
        /// <param name="maxInfoLength">The maximum length.</param>
        public LocationRightsSnac(ushort maxInfoLength) : base (SnacFamily, SnacType)
        {
            // Stored as a 16-bit TLV, so the maximum expressible length is 65535.
            MaxInfoLength = maxInfoLength;
        } 

        /// <summary>
        /// Constructs a new <see cref="LocationRightsSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public LocationRightsSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="LocationRightsSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public LocationRightsSnac(byte[] data, int index, int count) : base (data, index, count)
        {
        }

        /// <summary>
        /// The maximum length allowed about information about the user.
        /// </summary>
        public ushort MaxInfoLength
        {
            // TLV 0x0001 holds the length as a 16-bit value in the chain.
            get { return Chain.GetShort(0x0001); }
            set { Chain.SetShort(0x0001, value); }
        }
    }
}
