using System;
using System.Text;

namespace ActivationLib.Objects
{
	/// <summary>
	/// Кодирование полей запроса к серверу активации (base64url)
	/// </summary>
	internal static class Crypt
	{
		public static string ToUrlB64(string value)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		public static string FromUrlB64(string value)
		{
			string s = value.Replace('-', '+').Replace('_', '/');
			return Encoding.UTF8.GetString(Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=')));
		}
	}
}
