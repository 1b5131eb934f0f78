using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Snac sent from server to client after the client has completed the
	/// initial authorization. At this point the client can proceed with the
	/// rate parameter negotiation.
	/// </summary>
    public sealed class ServerReadySnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0001;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0003;
        #endregion

        #region Private fields

		/// <summary>
		/// Array of ushorts which represents families supported by this server.
		/// </summary>
		private ushort[] families;

        #endregion

        /// <summary>
        /// Creates a new <see cref="ServerReadySnac"/> instance.
        /// </summary>
        /// <param name="families">Array of ushorts which represents families supported by this server.</param>
        public ServerReadySnac(ushort[] families) : base (SnacFamily, SnacType)
        {
            // Setter rejects null; an empty array is allowed and writes no family entries.
            Families = families;
        }

        /// <summary>
        /// Constructs a new <see cref="ServerReadySnac"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public ServerReadySnac(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="ServerReadySnac"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <remarks>The number of families supported is determined by the length 
        /// of the snac; length of family values are always 16bit (2bytes).</remarks>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public ServerReadySnac(byte[] data, int index, int count) : base (data, index, count)
        {
            // calculate the position of the data buffer of this snac.
            int position = index + base.GetByteLength();
            // The family count comes from the bytes left after the header, divided by 2; for
            // example 10 remaining bytes give 5 families. An odd trailing byte is ignored.
            families = new ushort[(count + index - position) / 2];
            for (int i = 0; i < families.Length; i++)
            {
                // Each family is a big-endian 16-bit value read in order.
                families[i] = NetworkBitConverter.ToUInt16(data, position);
                position += sizeof(System.UInt16);
            }
        }

        /// <summary>
        /// The total bytes this snac containts when writen to a stream.
        /// </summary>
        /// <returns>The maximum number of bytes this object can return 
        /// when used by WriteBytes(Stream).</returns>
        public override int GetByteLength()
        {
            // Header plus 2 bytes per family; 5 families add 10 bytes.
            return base.GetByteLength() + (families.Length * sizeof(System.UInt16));
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public override void WriteBytes(Stream stream)
        {
            base.WriteBytes (stream);
            foreach (ushort family in this.families)
            {
                // Families are written in array order, matching the order the parser reads them.
                stream.Write (NetworkBitConverter.GetBytes(family), 0, sizeof(System.UInt16));
            }
        }

        /// <summary>
        /// Array of ushorts which represents families supported by this server.
        /// </summary>
        public ushort[] Families
        {
            get
            {
                return families;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("families");
                }
                families = value;
            }
        }
    }
}
