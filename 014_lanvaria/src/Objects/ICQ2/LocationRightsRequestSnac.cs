namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac sent from client to server requesting the maximum length allowed 
    /// about information about the user.
    /// </summary>
    public sealed class LocationRightsRequestSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0002;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0002;
        #endregion

        /// <summary>
        /// Creates a new <see cref="LocationRightsRequestSnac"/> instance.
        /// </summary>
        public LocationRightsRequestSnac() : base (SnacFamily, SnacType)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="LocationRightsRequestSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public LocationRightsRequestSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="LocationRightsRequestSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public LocationRightsRequestSnac(byte[] data, int index, int count) : base (data, index, count)
        {
        }
    }
}
