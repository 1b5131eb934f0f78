using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Содержит взаимодействующие со структурами Mirabilis TLV вспомогательные функции,
	/// Каждый элемент TLV представляет из себя байт-массив в котором хранятся данные.
	/// Представляет собой аналог класса <see cref="Tlv"/> и во многом от него отличается.
	/// </summary>
	public sealed class MirabilisTlv
	{
		/// <summary>
		/// Static helpers only; no instances.
		/// </summary>
		private MirabilisTlv() {}

		/// <summary>
		///	Кодирует строку в Unicode Nul Terminated, возможно, пустую строку
		/// </summary>
		public static byte[] EncodeString(string value)
		{
			byte[] s = value != null
				? Tlv.Encoding.GetBytes(value)
				: TlvChain.EmptyByteArray;
			
			// The length counts the NUL terminator: 3 encoded bytes give length 4 and a 6-byte
			// array.
			int length = s.Length + 1;
			byte[] result = new byte[length + 2];

			LEBitConverter.PutBytes(result, 0, (ushort)length);
			// The last byte stays zero from allocation and serves as the terminator.
			s.CopyTo(result, 2);

			return result;
		}

		/// <summary>
		/// Кодирует строку в Unicode Nul Terminated, возможно, пустую строку
		/// в заданный поток.
		/// </summary>
		public static void EncodeString(Stream stream, string value)
		{
			byte[] s = value != null
				? Tlv.Encoding.GetBytes(value)
				: TlvChain.EmptyByteArray;
			
			stream.Write(LEBitConverter.GetBytes((ushort)(s.Length + 1)), 0, 2);
			stream.Write(s, 0, s.Length);
			stream.WriteByte(0);
		}

		/// <summary>
		///	Раскодирует строку из Unicode Nul Terminated, либо возвращает null.
		/// </summary>
		public static string DecodeString(byte[] data)
		{
			if(data == null)
				return null;

			if(data.Length < 2)
				throw new ArgumentException("String length field is missing.", "data");
			// Subtracts the terminator; a length field of 0 gives -1 and is rejected.
			int length = LEBitConverter.ToUInt16(data, 0) - 1;
			if(length < 0 || length > data.Length - 2)
				throw new ArgumentException("String length exceeds available data.", "data");
			return Tlv.Encoding.GetString(data, 2, length);
		}
		
		public static string ReadString(byte[] data, ref int pos)
		{
			if(data == null) throw new ArgumentNullException("data");
			if(pos < 0 || pos > data.Length - 2)
				throw new ArgumentOutOfRangeException("pos");
			int length	= LEBitConverter.ToUInt16(data, pos) - 1;
			if(length < 0 || length > data.Length - pos - 2)
				throw new ArgumentException("String length exceeds available data.", "data");
			string res	= Tlv.Encoding.GetString(data, pos + 2, length);
			
			// Moves past prefix, text and terminator: length field 4 at pos 10 leaves pos at 16.
			pos += 2 + length + 1;
			return res;
		}

		public static void Write(ushort type, byte[] data, Stream target)
		{
			if(data == null) throw new ArgumentNullException("data");

			// Type first, then data length, both little-endian, before the data.
			byte[] header = new byte[4];

			LEBitConverter.PutBytes(header, 0, (ushort)type);
			LEBitConverter.PutBytes(header, 2, (ushort)data.Length);
			target.Write(header, 0, header.Length);
			target.Write(data, 0, data.Length);
		}
	}
}
