namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac sent from client to server requesting detailed information
    /// about the rate limits imposed at logon.
    /// </summary>
    /// <remarks>This snac is required in order to be able to lport flap 
    /// sequence numbers and other important snac sequencing information.</remarks>
    public sealed class RateInfoRequestSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0001;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0006;
        #endregion

        /// <summary>
        /// Creates a new <see cref="RateInfoRequestSnac"/> instance.
        /// </summary>
        public RateInfoRequestSnac() : base (SnacFamily, SnacType)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="RateInfoRequestSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public RateInfoRequestSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="RateInfoRequestSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public RateInfoRequestSnac(byte[] data, int index, int count) : base (data, index, count)
        {
        }
    }
}
