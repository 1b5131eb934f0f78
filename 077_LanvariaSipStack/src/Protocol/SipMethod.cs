using System;

namespace Lanvaria.SipStack.Protocol
{
	/// <summary>SIP methods.</summary>
	public static class SipMethod
	{
		/// <summary>ACK Method</summary>
		public const string ACK = "ACK";
		/// <summary>BYE Method</summary>
		public const string BYE = "BYE";
		/// <summary>CANCEL Method</summary>
		public const string CANCEL = "CANCEL";
		/// <summary>INVITE Method</summary>
		public const string INVITE = "INVITE";
		/// <summary>OPTIONS Method</summary>
		public const string OPTIONS = "OPTIONS";
		/// <summary>REGISTER Method</summary>
		public const string REGISTER = "REGISTER";

		/// <summary>
		/// Checks if specified string is valid SIP method.
		/// </summary>
		/// <param name="str">Paramater tha value is checked.</param>
		/// <returns>Returns true if specified string is not null or empty.</returns>
		public static bool IsMethod(string str) {
			// Any non-empty token counts as a method; AllMethods is not consulted.
			return !String.IsNullOrEmpty(str);
		}

		/// <summary>Gets all SIP methods.</summary>
		public static string[] AllMethods {
			// The returned array is the shared instance, so writes to it are visible to every
			// caller.
			get {return m_allMethods;}
		}

		// Defines all SIP methods.
		private static string[] m_allMethods = new string[] {
			ACK,
			BYE,
			CANCEL,
			INVITE,
			OPTIONS,
			REGISTER
		};
	}
}
