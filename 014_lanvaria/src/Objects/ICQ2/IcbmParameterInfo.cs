namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Type class holding information about various parameters that
	/// affect the information transmitted by ICQ client.
	/// </summary>
    public sealed class IcbmParameterInfo : IByteConvertible
    {
        /// <summary>
        /// Constant representing the fixed size requirements of this
        /// structure.
        /// </summary>
        public const int FixedSize = sizeof(System.UInt16) + sizeof(System.UInt32) + sizeof(System.UInt16) + 
            sizeof(System.UInt16) + sizeof(System.UInt16) + sizeof(uint); 

        #region Private fields

		/// <summary>
		/// The maximum channel to be used by the client when sending messages.
		/// </summary>
		private ushort maxChannel;

		/// <summary>
		/// Various flags.
		/// </summary>
		private uint flags;

		/// <summary>
		/// The maximum message length in bytes.
		/// </summary>
		private ushort maxMessageLength;

		/// <summary>
		/// The maximum senders warning percentage.
		/// </summary>
		private ushort maxSenderWarning;

		/// <summary>
		/// The maximum receiver warning percentage.
		/// </summary>
		private ushort maxReceiverWarning;

		/// <summary>
		/// The minimum interval in milliseconds between messages.
		/// </summary>
		private uint minMessageInterval;

        #endregion

        /// <summary>
        /// Creates a new <see cref="IcbmParameterInfo"/> instance.
        /// </summary>
        public IcbmParameterInfo()
        {
            // The parameterless constructor fills in fixed default values rather than zeros.
            this.MaxChannel = 0x0000;
            // Flags are stored as given; their bit meanings are not interpreted here.
            this.Flags = 0x00000003;
            // 8000 fits the 16-bit field, whose maximum is 65535.
            this.MaxMessageLength = 8000;
            this.MaxSenderWarning = 999;
            this.MaxReceiverWarning = 999;
            // Zero interval means no minimum delay between messages.
            this.MinMessageInterval = 0;
        }

        /// <summary>
        /// Constructs a new <see cref="IcbmParameterInfo"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public IcbmParameterInfo(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="IcbmParameterInfo"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public IcbmParameterInfo(byte[] data, int index, int count)
        {
            // Layout is 2, 4, 2, 2, 2, 4 bytes; 16 bytes in all, matching FixedSize.
            int position = index;
            // Count is not used; the caller must ensure 16 bytes remain from index.
            this.maxChannel = NetworkBitConverter.ToUInt16(data, position);
            position += 0x0002;
            this.flags = NetworkBitConverter.ToUInt32(data, position);
            position += 0x0004;
            this.maxMessageLength = NetworkBitConverter.ToUInt16(data, position);
            position += 0x0002;
            this.maxSenderWarning = NetworkBitConverter.ToUInt16(data, position);
            position += 0x0002;
            this.maxReceiverWarning = NetworkBitConverter.ToUInt16(data, position);
            position += 0x0002;
            this.minMessageInterval = NetworkBitConverter.ToUInt32(data, position);
            position += 0x0004;
        }

        #region IByteConvertible Members

		/// <summary>
		/// Gets the total of bytes represented by this object.
		/// </summary>
		/// <returns>The total of bytes represented by this object.</returns>
        public int GetByteLength()
        {
            // Always 16 bytes.
            return FixedSize;
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public void WriteBytes(System.IO.Stream stream)
        {
            // Field widths and order must match the constructor's reads for a round trip.
            stream.Write (NetworkBitConverter.GetBytes (this.maxChannel), 0, sizeof(System.UInt16));
            stream.Write (NetworkBitConverter.GetBytes (this.flags), 0, sizeof(uint));
            stream.Write (NetworkBitConverter.GetBytes (this.maxMessageLength), 0, sizeof(System.UInt16));
            stream.Write (NetworkBitConverter.GetBytes (this.maxSenderWarning), 0, sizeof(System.UInt16));
            stream.Write (NetworkBitConverter.GetBytes (this.maxReceiverWarning), 0, sizeof(System.UInt16));
            stream.Write (NetworkBitConverter.GetBytes (this.minMessageInterval), 0, sizeof(uint));
        }

		#endregion
		
		/// <summary>
		/// The maximum channel to be used by the client when sending messages.
		/// </summary>
		public ushort MaxChannel
		{
			get
			{
				return maxChannel;
			}
			set
			{
				maxChannel = value;
			}
		}

		/// <summary>
		/// Various flags.
		/// </summary>
		public uint Flags
		{
			get
			{
				return flags;
			}
			set
			{
				flags = value;
			}
		}

		/// <summary>
		/// The maximum message length in bytes.
		/// </summary>
		public ushort MaxMessageLength
		{
			get
			{
				return maxMessageLength;
			}
			set
			{
				maxMessageLength = value;
			}
		}

		/// <summary>
		/// The maximum senders warning percentage.
		/// </summary>
		public ushort MaxSenderWarning
		{
			get
			{
				return maxSenderWarning;
			}
			set
			{
				maxSenderWarning = value;
			}
		}

		/// <summary>
		/// The maximum receiver warning percentage.
		/// </summary>
		public ushort MaxReceiverWarning
		{
			get
			{
				return maxReceiverWarning;
			}
			set
			{
				maxReceiverWarning = value;
			}
		}

		/// <summary>
		/// The minimum interval in milliseconds between messages.
		/// </summary>
		public uint MinMessageInterval
		{
			get
			{
				return minMessageInterval;
			}
			set
			{
				minMessageInterval = value;
			}
		}
    }
}
