using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Snac sent from server to client containing the
	/// message of the day.
	/// </summary>
    public sealed class MessageOfTheDaySnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0001;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0013;
        #endregion

        #region Private fields

		/// <summary>
		/// The value of the Message of the day.
		/// </summary>
		private ushort motdType;

        #endregion

        /// <summary>
        /// Creates a new <see cref="MessageOfTheDaySnac"/> instance.
        /// </summary>
        /// <param name="motdType">The message of the day value.</param>
        public MessageOfTheDaySnac(ushort motdType) : base (SnacFamily, SnacType)
        {
            // Any ushort value is accepted.
            MotdType = motdType;
        }

        /// <summary>
        /// Constructs a new <see cref="MessageOfTheDaySnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public MessageOfTheDaySnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="MessageOfTheDaySnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public MessageOfTheDaySnac(byte[] data, int index, int count) : base (data, index, count)
        {
            // The single value starts right after the base snac header.
            int position = index + base.GetByteLength();
            // Only the first two bytes of the body are read; any trailing bytes in the snac are
            // ignored.
            this.motdType = NetworkBitConverter.ToUInt16(data, position);
            position += 0x0002;
        }

        /// <summary>
        /// The total bytes this snac containts when writen to a stream.
        /// </summary>
        /// <returns>The maximum number of bytes this object can return 
        /// when used by WriteBytes(Stream).</returns>
        public override int GetByteLength()
        {
            // Header plus one 2-byte value; bytes ignored when parsing are not counted here.
            return base.GetByteLength() + 2;
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public override void WriteBytes(Stream stream)
        {
            base.WriteBytes (stream);
            // Written big-endian as two bytes.
            stream.Write (NetworkBitConverter.GetBytes (motdType), 0, 0x0002);
        }

        /// <summary>
        /// The value of the Message of the day.
        /// </summary>
        public ushort MotdType
        {
            get
            {
                return motdType;
            }
            set
            {
                motdType = value;
            }
        }
    }
}
