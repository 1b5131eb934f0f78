namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac sent from server to client containing information about
    /// server side items limits.
    /// </summary>
    public sealed class SsiRightsSnac : TlvBasedSnac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0013;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0003;
        #endregion

        /// <summary>
        /// Creates a new <see cref="SsiRightsSnac"/> instance.
        /// </summary>
        /// <param name="data">The information about the limits.</param>
        public SsiRightsSnac(byte[] data) : base (SnacFamily, SnacType)
        {
            // The bytes are stored whole in TLV 0x0004 without being parsed; null is refused by
            // the setter.
            Data = data;
        } 

        /// <summary>
        /// Constructs a new <see cref="SsiRightsSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public SsiRightsSnac(byte[] data, int index, int count) : base (data, index, count)
        {
        }

        /// <summary>
        /// The information about the limits.
        /// </summary>
        public byte[] Data
        {
            // Returns the raw TLV 0x0004 contents; interpreting the limits is left to the caller.
            get { return Chain.GetData(0x0004); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("data");
                }
                Chain.SetData(0x0004, value);
            }
        }
    }
}
