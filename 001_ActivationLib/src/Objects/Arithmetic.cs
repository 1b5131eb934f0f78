using System;

namespace ActivationLib.Objects
{
	/// <summary>
	/// Number helpers of the activation code.
	/// </summary>
	internal static class Arithmetic
	{
		public static byte[] GetCopy(byte[] data)
		{
			return (byte[])data.Clone();
		}

		/// <summary>
		/// The product's own key transform of an activation code; its key is not part of this
		/// build, so it refuses like lanvaria.Objects.Arithmetic.DecryptDbl12.
		/// </summary>
		public static byte[] EncryptDbl34(byte[] data, out bool repeat)
		{
			throw new NotSupportedException("The product's own cipher keys are not part of this build.");
		}
	}
}
