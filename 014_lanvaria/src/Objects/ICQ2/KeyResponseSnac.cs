using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Snac sent from server to client after the client has requested the
    /// authorization key.
    /// </summary>
    public sealed class KeyResponseSnac : Snac
    {
        #region Static members

		/// <summary>
		/// Snac family for this snac.
		/// </summary>
		public static ushort SnacFamily = 0x0017;

		/// <summary>
		/// Snac subtype for this snac.
		/// </summary>
		public static ushort SnacType   = 0x0007;
        #endregion

        #region Private fields

		/// <summary>
		/// A byte array containing the key data.
		/// </summary>
		private byte[] key;

        #endregion

        /// <summary>
        /// Creates a new <see cref="KeyResponseSnac"/> instance.
        /// </summary>
        /// <param name="key">A byte array containing the key data.</param>
        public KeyResponseSnac(byte[] key) : base(SnacFamily, SnacType)
        {
            // Goes through the property so a null key throws ArgumentNullException at
            // construction.
            Key = key;
        }

        /// <summary>
        /// Constructs a new <see cref="KeyResponseSnac"/> instance from the data in
        /// the given buffer in the range specified. 
        /// </summary>
        /// <param name="data">The buffer to create the snac from.</param>
        /// <param name="index">The position within the buffer to read the snac from.</param>
        /// <param name="count">The number of bytes to read from the buffer.</param>
        public KeyResponseSnac(byte[] data, int index, int count) : base(data, index, count)
        {
            // The key begins right after the base snac header, so position is offset by index plus
            // the header length.
            int position = index + base.GetByteLength();
            // A 16-bit big-endian length prefix gives the key size; for example bytes 00 10 make a
            // 16-byte key. The value is not checked against count, so a short buffer throws on
            // read.
            key = new byte[NetworkBitConverter.ToUInt16(data, position)];
            position += sizeof(System.UInt16);
            for (int x = 0; x < key.Length; ++x)
            {
                key[x] = data[position++];
            }
        }

        /// <summary>
        /// The total bytes this snac containts when writen to a stream.
        /// </summary>
        /// <returns>The maximum number of bytes this object can return 
        /// when used by WriteBytes(Stream).</returns>
        public override int GetByteLength()
        {
            // Header plus the 2-byte length prefix plus the key; a 16-byte key adds 18 bytes.
            return base.GetByteLength() + sizeof(System.UInt16) + key.Length;
        }

        /// <summary>
        /// Writes the bytes representing this object to the given stream.
        /// </summary>
        /// <param name="stream">The stream to write the data to.</param>
        public override void WriteBytes(Stream stream)
        {
            base.WriteBytes (stream);
            // The length is cast to UInt16 on write, so keys longer than 65535 bytes would write a
            // wrapped length.
            stream.Write (NetworkBitConverter.GetBytes ((System.UInt16)key.Length), 0, 0x0002);
            foreach (byte data in key)
            {
                stream.WriteByte (data);
            }
        }

        /// <summary>
        /// The key data that this snac contains.
        /// </summary>
        public byte[] Key
        {
            get
            {
                return key;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("key");
                }
                key = value;
            }
        }
    }
}
