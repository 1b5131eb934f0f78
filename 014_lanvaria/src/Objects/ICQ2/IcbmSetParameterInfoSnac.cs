namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac sent from client to server setting all relevant ICBM parameters.
    /// </summary>
    public sealed class IcbmSetParameterInfoSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0004;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0002;
        #endregion

        #region Private fields

		/// <summary>
		/// The parameter information.
		/// </summary>
		private IcbmParameterInfo parameterInfo;

        #endregion

        /// <summary>
        /// Creates a new <see cref="IcbmSetParameterInfoSnac"/> instance.
        /// </summary>
        /// <param name="parameterInfo">The parameter information.</param>
        public IcbmSetParameterInfoSnac(IcbmParameterInfo parameterInfo) : base (SnacFamily, SnacType)
        {
            // The setter rejects null, so the snac always has a parameter block to write.
            ParameterInfo = parameterInfo;
        }

        /// <summary>
        /// Constructs a new <see cref="IcbmSetParameterInfoSnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public IcbmSetParameterInfoSnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="IcbmSetParameterInfoSnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public IcbmSetParameterInfoSnac(byte[] data, int index, int count) : base (data, index, count)
        {
            // calculate the position of the data buffer of this snac.
            int position = index + base.GetByteLength();
            // The parameter block starts right after the base snac header and is always 16 bytes.
            this.parameterInfo = new IcbmParameterInfo (data, position, count + index - position);
            // The final advance has no effect; any bytes after the block are ignored.
            position += this.parameterInfo.GetByteLength();
        }

        /// <summary>
        /// The total bytes this snac containts when writen to a stream.
        /// </summary>
        /// <returns>The maximum number of bytes this object can return 
        /// when used by WriteBytes(Stream).</returns>
        public override int GetByteLength()
        {
            // Header plus the fixed 16-byte parameter block.
            return base.GetByteLength() + IcbmParameterInfo.FixedSize;
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public override void WriteBytes(System.IO.Stream stream)
        {
            base.WriteBytes (stream);
            // Same body layout as the server's parameter snac; only the snac type differs.
            this.parameterInfo.WriteBytes (stream);
        }

        /// <summary>
        /// The parameter information.
        /// </summary>
        public IcbmParameterInfo ParameterInfo
        {
            get
            {
                return parameterInfo;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("parameterInfo");
                }
                parameterInfo = value;
            }
        }
    }
}
