using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Type class representing a pair of ushorts where the first
    /// ushort indicated a snac protocol family and the second the
    /// version of the protocol supported.
    /// </summary>
    public sealed class FamilyVersion : IByteConvertible
    {
        /// <summary>
        /// Constant representing the fixed size requirements of this
        /// structure.
        /// </summary>
        public const int FixedSize = sizeof(System.UInt16) + sizeof(System.UInt16);

        #region Private fields

		/// <summary>
		/// The snac family represented by the supported protocol version.
		/// </summary>
		private ushort family;

		/// <summary>
		/// The supported protocol version.
		/// </summary>
		private ushort version;

        #endregion

        /// <summary>
        /// Creates a new <see cref="FamilyVersion"/> instance.
        /// </summary>
        /// <param name="family">The snac family represented by the supported protocol version.</param>
        /// <param name="version">The supported protocol version.</param>
        public FamilyVersion(ushort family, ushort version)
        {
            // Goes through the properties; both accept any ushort value.
            Family = family;
            Version = version;
        }

        /// <summary>
        /// Constructs a new <see cref="FamilyVersion"/> instance from the
        /// given data buffer.
        /// </summary>
        /// <param name="data">The data buffer to use.</param>
        public FamilyVersion(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="FamilyVersion"/> instance from the
        /// given data buffer starting at the given position reading the given
        /// length.
        /// </summary>
        /// <param name="data">The data buffer to use when constructing the new instance.</param>
        /// <param name="index">The position within the buffer to start reading the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public FamilyVersion(byte[] data, int index, int count)
        {
            // Reads exactly four bytes from index; count is not used, so the caller must ensure
            // four bytes remain.
            int position = index;
            this.family = NetworkBitConverter.ToUInt16(data, position);
            position += 0x0002;
            this.version = NetworkBitConverter.ToUInt16(data, position);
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
            // Always 4 bytes, independent of the values held.
            return FixedSize;
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public void WriteBytes(Stream stream)
        {
            // Family comes first, then version, each as two big-endian bytes.
            stream.Write (NetworkBitConverter.GetBytes (family), 0, 0x0002);
            stream.Write (NetworkBitConverter.GetBytes (version), 0, 0x0002);
        }

		#endregion

		/// <summary>
		/// The snac family represented by the supported protocol version.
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
		/// The supported protocol version.
		/// </summary>
		public ushort Version
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
			}
		}
    }
}
