using System;

namespace SevenZip
{
	/// <summary>

	/// The exception that is thrown when an error in input stream occurs during decoding.

	/// </summary>

	internal class InvalidParamException : System.ApplicationException
	{
		/// <summary>

		/// Initializes a new instance of the InvalidParamException class.

		/// </summary>
		public InvalidParamException() :
			base("Invalid Parameter") { }
	}
}
