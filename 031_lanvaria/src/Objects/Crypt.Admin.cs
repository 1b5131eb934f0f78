using System;
using System.Text;

namespace lanvaria.Objects
{
	public static partial class Crypt
	{
		/// <summary>The MD5 (hex) of a text in the Windows Cyrillic code page, as the admin lock password is kept.</summary>
		public static string GetMD5_ANSI_1251(string val)
		{
			return GetMD5(Encoding.GetEncoding(1251).GetBytes(val ?? ""));
		}
	}
}
