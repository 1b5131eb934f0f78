using System;
using Lanvaria.Common.Objects;

namespace Lanvaria.WebServerLibrary.Objects
{

	/// <summary>
	/// Общий генератор случайных чисел для всего
	/// проекта WebServer
	/// </summary>
	public class CVarInt
	{
		static System.Random strnd = new System.Random();

		// криптостойкий генератор для случайных байтов
		static System.Security.Cryptography.RNGCryptoServiceProvider cryptoRnd = new System.Security.Cryptography.RNGCryptoServiceProvider();

		public static int Next(int max)
		{
			// System.Random is not thread-safe, so every call locks the shared instance.
			lock (strnd)
			{
				// This returns 0..max-1. max = 0 gives 0, and a negative max throws
				// ArgumentOutOfRangeException.
				return strnd.Next(max);
			}
		}

		public static void NextBytes(byte[] buf)
		{
			// Fills the whole of buf in place.
			cryptoRnd.GetBytes(buf);
		}
	}
}
