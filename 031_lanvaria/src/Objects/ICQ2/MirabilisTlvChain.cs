using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
    /// A Mirabilis-TLV chain, that is a chain of Mirabilis-TLVs, convertible to as byte array an vice versa.
	/// </summary>
    /// <seealso cref="MirabilisTlv" />
    [Serializable]
	public sealed class MirabilisTlvChain : IEnumerable, IByteConvertible
	{
		/// <summary>
		/// A ListDictionary keeps entries in the order they were added, so a parsed chain is
		/// written back in its original order; the lookup is linear, which suits short chains.
		/// </summary>
		private ListDictionary hash = new ListDictionary();

		/// <summary>
		/// Creates a new empty TLV chain.
		/// </summary>
        public MirabilisTlvChain()
		{}

		/// <summary>
        /// Creates a new Mirabilis-TLV chain from the specified array of bytes.
		/// </summary>
		/// <param name="data">The array which contains the data of the new object.</param>
		public MirabilisTlvChain(byte[] data) : this(data, 0, data.Length)
		{}

		/// <summary>
        /// Creates a new Mirabilis-TLV chain from the specified array of bytes.
		/// </summary>
		/// <param name="data">The array which contains the data of the new object.</param>
		/// <param name="index">The index of the first byte of the new object.</param>
		/// <param name="count">The number of bytes from <i>data</i> to use for the new
		/// object.</param>
        /// <exception cref="ArgumentNullException">data is null (Nothing in
		/// VB.NET).</exception>
		/// <exception cref="ArgumentOutOfRangeException"><i>Index</i> or <i>count</i> are
		/// outside the bounds given by <i>data</i>.</exception>
		/// <exception cref="ArgumentException"><i>Index</i> insufficient for reading length
		/// of TLV.</exception>
		public MirabilisTlvChain(byte[] data, int index, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			int offset = index;
			int end = index + count;
			// Each entry is a little-endian type (2 bytes), a length (2 bytes) and that many value
			// bytes. For example, 05 00 02 00 AA BB gives type 5 with value AA BB and moves on 6
			// bytes.
			while (offset < end)
			{
				UInt16 chainType = LEBitConverter.ToUInt16(data, offset);
				offset += 2;
				UInt16 chainLength = LEBitConverter.ToUInt16(data, offset);
				offset += 2;

				byte[] chainData = new byte[chainLength];
				// Array.Copy throws when the length claims more bytes than data holds.
				Array.Copy(data, offset, chainData, 0, chainLength);
				offset += chainLength;

				// Add throws on a type seen twice, so a duplicate type fails the whole parse.
				this.hash.Add(chainType, chainData);
			}
		}

		/// <summary>
        /// Gets or replaces the value of the TLV specified by <i>type</i>.
		/// </summary>
        /// <value>The data</value>
        /// <param name="type">The type of the TLV.</param>
		public byte[] this[UInt16 type]
		{
			get
			{
                // Returns null for an absent type, and the stored array itself with no copy, so
                // changes to it change the chain.
                return (byte[]) hash[type];
            }

			set
			{
				if (value == null)
				{
					hash.Remove(type);
				}
				else
				{
					// Setting replaces an existing value in its place, so the entry keeps its
					// position in the order.
					hash[type] = value;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Enumerates only the values; the types are not exposed this way.
			return hash.Values.GetEnumerator();
		}

		/// <summary>
        /// Returns the value of the specified TLV.
		/// </summary>
		/// <param name="type">The TLV type.</param>
        /// <returns>The data of the TLV specified; null (Nothing in Visual
		/// Basic) if there is no such TLV.</returns>
		public byte[] GetData(UInt16 type)
		{
			return this[type];
		}

		/// <summary>
        /// Replaces the value of the TLV specified by <i>type</i> with <i>value</i>.
		/// </summary>
		/// <param name="type">The type of the TLV.</param>
        /// <param name="value">The new data.</param>
        /// <remarks>If <i>value</i> is null the TLV is removed.</remarks>
		/// <seealso cref="MirabilisTlvChain[UInt16]" />
        public void SetData(UInt16 type, byte[] value)
		{
			this[type] = value;
		}

		/// <summary>
        /// Removes the TLV specified if present.
		/// </summary>
        /// <param name="type">The type of the TLV.</param>
		/// <seealso cref="MirabilisTlvChain[UInt16]" />
		public void Remove(UInt16 type)
		{
			this[type] = null;
		}

		/// <summary>
        /// Returns the string representation of the TLV specified in this TLV chain.
		/// </summary>
		/// <param name="type">The TLV type.</param>
		/// <returns>The string representation.</returns>
		/// <seealso cref="MirabilisTlv.DecodeString" />
		public string GetString(UInt16 type)
		{
			return MirabilisTlv.DecodeString(this[type]);
		}

		/// <summary>
        /// Adds the string value as a TLV to this TLV chain.
		/// </summary>
		/// <param name="type">The TLV type.</param>
		/// <param name="value">The string value.</param>
		/// <seealso cref="MirabilisTlv.EncodeString(string)" />
		public void SetString(UInt16 type, string value)
		{
			this[type] = MirabilisTlv.EncodeString(value);
		}

		/// <summary>
        /// Returns the short value of the specified TLV.
		/// </summary>
		/// <param name="type">The TLV type.</param>
		/// <returns>The short value of the TLV or 0 if the type specified is not in the
		/// TLV chain.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The TLV found doesn't have enough
		/// bytes.</exception>
        public UInt16 GetShort(UInt16 type)
		{
            byte[] data = this[type];
            if (data == null)
            {
                return 0;
            }
            // Only the first 2 bytes are read; a value shorter than 2 bytes throws.
            return LEBitConverter.ToUInt16(data, 0);
		}

		/// <summary>
        /// Adds the short value as a TLV to this TLV chain.
		/// </summary>
		/// <param name="type">The TLV type.</param>
		/// <param name="value">The value.</param>
        public void SetShort(ushort type, ushort value)
        {
            this[type] = LEBitConverter.GetBytes(value);
        }

		/// <summary>
        /// Returns the integer value of the specified TLV.
		/// </summary>
		/// <param name="type">The TLV type.</param>
		/// <returns>The integer value of the TLV or 0 if the type specified is not in the
		/// TLV chain.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The TLV found doesn't have enough
		/// bytes.</exception>
        public uint GetInt(ushort type)
        {
            byte[] data = this[type];
            if (data == null)
            {
                return 0;
            }
            return LEBitConverter.ToUInt32(data, 0);
		}

		/// <summary>
        /// Adds the integer value as a TLV to this TLV chain.
		/// </summary>
		/// <param name="type">The TLV type.</param>
		/// <param name="value">The value.</param>
		public void SetInt(UInt16 type, uint value)
		{
            this[type] = LEBitConverter.GetBytes(value);
		}

		/// <summary>
		/// Returns the total len of all TLVs in this chain, when converted to an array of
		/// bytes.
		/// </summary>
		/// <returns>Sum of all TLVs' lengths.</returns>
		/// <seealso cref="MirabilisTlv.Write(UInt16,byte[],Stream)" />
		public int GetByteLength()
		{
			int result = 0;
			foreach (byte[] data in hash.Values)
			{
                // 4 bytes of header (type and length) for each entry plus its value.
                result += 4 + data.Length;
			}

			return result;
		}

		/// <summary>
        /// Writes the binary data of this TLV chain to the specified object.
		/// </summary>
		/// <param name="stream">Gets the data.</param>
		/// <seealso cref="MirabilisTlv.Write(UInt16,byte[],Stream)" />
		public void WriteBytes(Stream stream)
		{
            byte[] data;
            foreach (DictionaryEntry entry in hash)
            {
                data = (byte[]) entry.Value;
                MirabilisTlv.Write((UInt16) entry.Key, data, stream);
			}
		}

		/// <summary>
		/// Returns the array of bytes that represents this TLV chain.
		/// </summary>
		/// <returns>Array of bytes for this object.</returns>
		public byte[] ToByteArray()
		{
			byte[] result = new byte[GetByteLength()];
			using (MemoryStream stream = new MemoryStream(result, true))
			{
				WriteBytes(stream);
			}
			return result;
		}
	}
}
