using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Type class representing a pair of ushorts where the first
	/// ushort indicated a snac protocol family and the second the
	/// type of snac within that family.
	/// </summary>
    public sealed class FamilyType : IByteConvertible
    {
        /// <summary>
        /// Constant representing the fixed size requirements of this
        /// structure.
        /// </summary>
        public const int FixedSize = sizeof(System.UInt16) + sizeof(System.UInt16);

        #region Private fields

		/// <summary>
		/// The snac family value.
		/// </summary>
		private ushort family;

		/// <summary>
		/// The snac family type value.
		/// </summary>
		private ushort type;

        #endregion

        /// <summary>
        /// Creates a new <see cref="FamilyType"/> instance.
        /// </summary>
        /// <param name="family">The snac family value.</param>
        /// <param name="type">The snac family type value.</param>
        public FamilyType(ushort family, ushort type)
        {
            // Both values are stored as given; any ushort is accepted.
            Family = family;
            Type = type;
        }

        /// <summary>
        /// Constructs a new <see cref="FamilyType"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public FamilyType(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="FamilyType"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public FamilyType(byte[] data, int index, int count)
        {
            // Reads exactly four bytes from index; count is not used.
            int position = index;
            this.family = NetworkBitConverter.ToUInt16(data, position);
            position += 0x0002;
            this.type = NetworkBitConverter.ToUInt16(data, position);
            // The final advance has no effect since position is local.
            position += 0x0002;
        }

        #region IByteConvertible Members

		/// <summary>
		/// Gets the total of bytes represented by this object.
		/// </summary>
		/// <returns>The total of bytes represented by this object.</returns>
        public int GetByteLength()
        {
            // Always 4 bytes.
            return FixedSize;
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public void WriteBytes(Stream stream)
        {
            // Family is written before type, matching the parse order.
            stream.Write (NetworkBitConverter.GetBytes (this.family), 0, 0x0002);
            stream.Write (NetworkBitConverter.GetBytes (this.type), 0, 0x0002);
        }

        #endregion

        /// <summary>
        /// The snac family value.
        /// </summary>
        public ushort Family
        {
            get
            {
                return family;
            }
            set
            {
                family = value;
            }
        }

        /// <summary>
        /// The snac family type value.
        /// </summary>
        public ushort Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
    }
}
