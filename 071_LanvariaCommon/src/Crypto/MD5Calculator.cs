using System;
using System.Text;

namespace Lanvaria.Common.Crypto
{
	/// <summary>
	/// Class for calculating MD5
	/// </summary>
	public static class MD5Calculator
	{
		/// <summary>
		/// Compute MD5 hash from string using ASCII encoding
		/// </summary>
		/// <param name="val">String value to compute hash from</param>
		/// <returns>Hash string (hex values)</returns>
		public static string GetMD5_ASCII(string val)
		{
			return GetMD5(val, Encoding.ASCII);
		}

		/// <summary>
		/// Compute MD5 hash from string using default (ANSI) encoding
		/// </summary>
		/// <param name="val">String value to compute hash from</param>
		/// <returns>Hash string (hex values)</returns>
		public static string GetMD5_ANSI(string val)
		{
			// The result depends on the machine's ANSI code page, so the same text may hash
			// differently on other machines.
			return GetMD5(val, Encoding.Default);
		}

		/// <summary>
		/// Compute MD5 hash from string using UTF8 encoding
		/// </summary>
		/// <param name="val">String value to compute hash from</param>
		/// <returns>Hash string (hex values)</returns>
		public static string GetMD5_UTF8(string val)
		{
			return GetMD5(val, Encoding.UTF8);
		}

		/// <summary>
		/// Compute MD5 hash from string using specified encoding
		/// </summary>
		/// <param name="val">Value to compute hash from</param>
		/// <param name="encoding">Encoding to use</param>
		/// <returns>Hash string (hex values)</returns>
		public static string GetMD5(string val, Encoding encoding)
		{
			// A null string or null encoding throws here; characters the encoding cannot represent
			// are replaced before hashing, so different inputs can share a hash.
			byte[] bval = encoding.GetBytes(val);

			return GetMD5(bval);
		}

		/// <summary>
		/// Compute MD5 hash from bytes
		/// </summary>
		/// <param name="bval">Byte array to compute hash from</param>
		/// <returns>Hash string (hex values)</returns>
		public static string GetMD5(byte[] bval)
		{
			byte[] md5bytes = GetMD5Bytes(bval);

			StringBuilder sb = new StringBuilder();

			for (int n = 0; n < md5bytes.Length; n++)
			{
				// Each byte becomes two uppercase hex digits, so a 16-byte digest gives a
				// 32-character string, e.g. byte 0x0A becomes "0A".
				sb.Append(md5bytes[n].ToString("X2"));
			}

			string res = sb.ToString();

			return res;
		}

		/// <summary>
		/// Compute MD5 hash from bytes
		/// </summary>
		/// <param name="bval">Byte array to compute hash from</param>
		/// <returns>MD5-hash byte array</returns>
		public static byte[] GetMD5Bytes(byte[] bval)
		{
			// A null array throws here, before any hashing starts.
			return GetMD5Bytes(bval, 0, bval.Length);
		}

		/// <summary>
		/// Compute MD5 hash from bytes
		/// </summary>
		/// <param name="bval">Byte array to compute hash from</param>
		/// <param name="offset">Offset in input array</param>
		/// <param name="count">Length in bytes to process</param>
		/// <returns>MD5-hash byte array</returns>
		public static byte[] GetMD5Bytes(byte[] bval, int offset, int count)
		{
			// A new hash object is created per call and never disposed, so calls share no state
			// between threads.
			System.Security.Cryptography.MD5 md5cs = System.Security.Cryptography.MD5.Create();

			byte[] md5bytes = md5cs.ComputeHash(bval, offset, count);

			return md5bytes;
		}
	}
}
