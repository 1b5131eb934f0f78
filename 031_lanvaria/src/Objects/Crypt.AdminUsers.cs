using System;

namespace lanvaria.Objects
{
	public static partial class Crypt
	{
		/// <summary>Whether the text is 32 hexadecimal digits (an MD5 as GetMD5 writes it).</summary>
		public static bool CheckIsHex32(string val)
		{
			if (val == null || val.Length != 32) return false;
			int v;
			foreach (char c in val)
				if (!TryParseFromHex(c, out v)) return false;
			return true;
		}
	
		/// <summary>The MD5 of the text in the system's ANSI code page.</summary>
		public static string GetMD5_ANSI(string val)
		{
			return GetMD5(System.Text.Encoding.Default.GetBytes(val ?? ""));
		}
	}
}
