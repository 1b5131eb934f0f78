using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// Number helpers of the licence reader.
	/// </summary>
	public static class Arithmetic
	{
		/// <summary>
		/// (value ^ exponent) mod modulus.
		/// </summary>
		public static ulong PowerMod(ulong value, ulong exponent, ulong modulus)
		{
			System.Numerics.BigInteger res = System.Numerics.BigInteger.ModPow(value, exponent, modulus);
			return (ulong)res;
		}

		/// <summary>
		/// The product's own key transform of a licence; its key is not part of this build, so it
		/// refuses like the other licence ciphers (see Crypt).
		/// </summary>
		public static byte[] DecryptDbl12(byte[] data, int offset)
		{
			throw new NotSupportedException("The product's own cipher keys are not part of this build.");
		}
	}
}
