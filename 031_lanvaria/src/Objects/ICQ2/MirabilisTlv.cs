using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// A TLV implementation used to transfer/store binary data.
    /// </summary>
    public sealed class MirabilisTlv
    {
        private MirabilisTlv()
        {}

		/// <summary>
		/// Encodes a string value as in TLV data as received from SSI service.
		/// </summary>
		/// <param name="value">The string to encode.</param>
		/// <returns>The new TLV.</returns>
		public static byte[] EncodeString(string value)
		{
            // A null string is encoded like an empty one.
            byte[] stringData = value != null ? Tlv.Encoding.GetBytes(value) : TlvChain.EmptyByteArray;
            // The count covers the text bytes plus a trailing zero byte. For example, "ab" gives
            // count 3 and 5 bytes in all: 03 00 'a' 'b' 00.
            int count = stringData.Length + 1;

            // The array is created zero-filled, so the final byte is already the terminator.
            byte[] data = new byte[count + 2];
			LEBitConverter.PutBytes(data, 0, (UInt16) count);
			stringData.CopyTo(data, 2);
			return data;
		}

		/// <summary>
		/// Encodes a string value as in TLV data as received from SSI service and writes the bytes
        /// to the specified <see cref="Stream" />.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="value">The string to encode.</param>
		public static void EncodeString(Stream stream, string value)
		{
            byte[] stringData = value != null ? Tlv.Encoding.GetBytes(value) : TlvChain.EmptyByteArray;
            
            // The same layout as EncodeString(string): the count includes the terminator that is
            // written last.
            stream.Write(LEBitConverter.GetBytes((UInt16) (stringData.Length + 1)), 0, 2);
			stream.Write(stringData, 0, stringData.Length);
			stream.WriteByte(0);
		}

		/// <summary>
		/// Decodes a string from raw data as used by SSI.
		/// </summary>
		/// <param name="data">The data from TLV as received from SSI.</param>
		/// <returns>The string; null if <i>data</i> is null.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The TLV doesn't have enough
        /// bytes.</exception>
		public static string DecodeString(byte[] data)
		{
            if (data == null)
            {
                return null;
            }
            // The stored count includes the terminator, so 1 is taken off; a count of 0 gives -1
            // and GetString throws.
            return Tlv.Encoding.GetString(data, 2, LEBitConverter.ToUInt16(data, 0) - 1);
		}

		/// <summary>
		/// Decodes a string encoded as used in SSI from the data specified beginning at
		/// the position specified.
		/// </summary>
		/// <param name="data">The raw data from SSI.</param>
		/// <param name="pos">The beginning position.</param>
		/// <returns>The string read.</returns>
		public static string ReadString(byte[] data, ref int pos)
		{
			// pos ends up past the length prefix, the text and the terminator; for "ab" it moves
			// on by 2 + 2 + 1 = 5.
			int length = LEBitConverter.ToUInt16(data, pos) - 1;
            string result = Tlv.Encoding.GetString(data, pos + 2, length);
			pos += 2 + length + 1;
			return result;
		}

		/// <summary>
		/// Writes a TLV of arbitrary length in Mirabilis/SSI-mode to target.
		/// </summary>
		/// <param name="type">The TLV's type (T).</param>
		/// <param name="data">The TLV's data (V) whose length will be passed as L).</param>
		/// <param name="target">The target stream where the TLV will be written.</param>
        /// <exception cref="ArgumentNullException">One of the arguments is null.</exception>
		/// <exception cref="IOException">Something with the streams went wrong.</exception>
		public static void Write(ushort type, byte[] data, Stream target)
		{
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // type (1st), length (2nd)
			byte[] header = new byte[4];
			LEBitConverter.PutBytes(header, 0, type);
			// A value longer than 65535 bytes is cut off silently by the cast, and the written
			// length would no longer match the data.
			LEBitConverter.PutBytes(header, 2, (UInt16) data.Length);
            target.Write(header, 0, header.Length);

            // write TLV's value
            target.Write(data, 0, data.Length);
		}
    }
}
