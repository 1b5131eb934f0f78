namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac sent from client to server requesting information about itself.
    /// </summary>
    public sealed class MyInfoRequestSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0001;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x000E;
        #endregion

        /// <summary>
        /// Creates a new <see cref="MyInfoRequestSnac"/> instance.
        /// </summary>
        public MyInfoRequestSnac() : base (SnacFamily, SnacType)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="MyInfoRequestSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public MyInfoRequestSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="MyInfoRequestSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public MyInfoRequestSnac(byte[] data, int index, int count) : base (data, index, count)
        {
        }
    }
}
