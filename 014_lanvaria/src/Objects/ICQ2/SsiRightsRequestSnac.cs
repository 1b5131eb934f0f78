namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac sent from client to server requesting information about the
    /// server side items limits.
    /// </summary>
    public sealed class SsiRightsRequestSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0013;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0002;
        #endregion

        /// <summary>
        /// Creates a new <see cref="SsiRightsRequestSnac"/> instance.
        /// </summary>
        public SsiRightsRequestSnac() : base (SnacFamily, SnacType)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="SsiRightsRequestSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public SsiRightsRequestSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="SsiRightsRequestSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public SsiRightsRequestSnac(byte[] data, int index, int count) : base (data, index, count)
        {
        }
    }
}
