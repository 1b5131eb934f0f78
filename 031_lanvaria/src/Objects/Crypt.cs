using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Lanvaria.Common.Crypto;

namespace lanvaria.Objects
{
	/// <summary>
	/// Hashes, checksums and text encodings used by the transport, mail, settings and licence code.
	/// MD5 is that of Lanvaria.Common.
	/// The product's own ciphers and keys (the Blowfish texts of language and licence files, the
	/// licence signature keys) are not in this repository: those members refuse, so a licence
	/// stays unreadable and every signature counts as wrong.
	/// </summary>
	public static partial class Crypt
	{
		private static readonly Encoding sm_Bytes = Encoding.GetEncoding(1250);

		#region hashes and checksums
		public static string GetMD5_ASCII(string val)
		{
			return MD5Calculator.GetMD5_ASCII(val);
		}

		public static string GetMD5(byte[] bval)
		{
			return MD5Calculator.GetMD5(bval);
		}

		public static byte[] GetMD5Bytes(byte[] bval)
		{
			return MD5Calculator.GetMD5Bytes(bval);
		}

		public static byte[] GetMD5Bytes(byte[] bval, int offset, int count)
		{
			return MD5Calculator.GetMD5Bytes(bval, offset, count);
		}

		public static byte[] GetSHA256Bytes(byte[] bval)
		{
			using (SHA256 sha = SHA256.Create())
				return sha.ComputeHash(bval);
		}

		private static uint[] sm_Crc32Table;

		/// <summary>
		/// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of count bytes from offset.
		/// </summary>
		public static uint GetCRC32(byte[] data, int offset, int count)
		{
			uint[] table = sm_Crc32Table;
			if (table == null)
			{
				table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				sm_Crc32Table = table;
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = offset; i < offset + count; i++)
				crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}
		#endregion

		#region base64, hex, url
		/// <summary>
		/// Base64 of the text's bytes (one byte a character, code page 1250).
		/// </summary>
		public static string ToB64(string val)
		{
			return Convert.ToBase64String(sm_Bytes.GetBytes(val ?? ""));
		}

		/// <summary>
		/// The bytes of a Base64 text as a string of one character a byte (code page 1250).
		/// </summary>
		public static string FromB64(string val)
		{
			return sm_Bytes.GetString(Convert.FromBase64String(val ?? ""));
		}

		/// <summary>
		/// Each character's byte (code page 1250) as two uppercase hex digits.
		/// </summary>
		public static string SToHex(string val)
		{
			byte[] bytes = sm_Bytes.GetBytes(val);
			StringBuilder sb = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// The reverse of SToHex.
		/// </summary>
		public static string HexToS(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				int hi, lo;
				TryParseFromHex(hex[i * 2], out hi);
				TryParseFromHex(hex[i * 2 + 1], out lo);
				bytes[i] = (byte)(hi * 16 + lo);
			}
			return sm_Bytes.GetString(bytes);
		}

		public static bool TryParseFromHex(char c, out int val)
		{
			if (c >= '0' && c <= '9') { val = c - '0'; return true; }
			if (c >= 'A' && c <= 'F') { val = c - 'A' + 10; return true; }
			if (c >= 'a' && c <= 'f') { val = c - 'a' + 10; return true; }
			val = 0;
			return false;
		}

		public static bool TryParseFromHex(char c1, char c2, out int val)
		{
			int hi, lo;
			bool ok = TryParseFromHex(c1, out hi) & TryParseFromHex(c2, out lo);
			val = ok ? hi * 16 + lo : 0;
			return ok;
		}

		public static string ToUrlEncodeUTF8(string val)
		{
			return HttpUtility.UrlEncode(val ?? "", Encoding.UTF8);
		}

		public static string FromUrlEncodeUTF8(string val)
		{
			return HttpUtility.UrlDecode(val ?? "", Encoding.UTF8);
		}

		public static string FromUrlEncode(string val, Encoding enc)
		{
			return HttpUtility.UrlDecode(val ?? "", enc ?? Encoding.UTF8);
		}
		#endregion

		#region the product's ciphers and signatures
		private static Exception NoProductCipher()
		{
			return new NotSupportedException("The product's own cipher keys are not part of this build.");
		}

		public static string EncryptBFcbc(string text, string pass) { throw NoProductCipher(); }
		public static string DecryptBFcbc(string text, string pass) { throw NoProductCipher(); }
		public static string DecryptBFcbcUTF8(string text, string pass) { throw NoProductCipher(); }
		public static string EncryptBFAnsi(string text, string pass) { throw NoProductCipher(); }
		public static string DecryptBFAnsi(string text, string pass, int len) { throw NoProductCipher(); }
		public static byte[] RSADecrypt3(byte[] data) { throw NoProductCipher(); }

		/// <summary>
		/// The passwords the client keeps for autologin: RSA with a key pair of the current user's
		/// key store (container "lanvaria.RSA3"), as Base64 text. RSADecrypt3 reads them back.
		/// </summary>
		public static string RSAEncrypt3(string text)
		{
			using (RSACryptoServiceProvider rsa = UserRsa3())
				return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text ?? ""), false));
		}

		public static string RSADecrypt3(string text)
		{
			if (String.IsNullOrEmpty(text)) return "";
			using (RSACryptoServiceProvider rsa = UserRsa3())
				return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(text), false));
		}

		private static RSACryptoServiceProvider UserRsa3()
		{
			CspParameters p = new CspParameters();
			p.KeyContainerName = "lanvaria.RSA3";
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048, p);
			rsa.PersistKeyInCsp = true;
			return rsa;
		}

		/// <summary>
		/// Checks a licence signature with the product's public key. That key is not in this
		/// repository, so no signature is accepted.
		/// </summary>
		public static bool DSAVerify1(byte[] data, byte[] sign)
		{
			return false;
		}

		/// <summary>
		/// As DSAVerify1, for the signature of a version 1 licence text.
		/// </summary>
		public static bool DSAVerify2(string data, string sign)
		{
			return false;
		}
		#endregion
	}
}
