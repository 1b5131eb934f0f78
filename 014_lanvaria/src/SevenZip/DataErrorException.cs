using System;

namespace SevenZip
{
	/// <summary>

	/// The exception that is thrown when data error has occurred during decompressing.

	/// </summary>

	internal class DataErrorException : System.ApplicationException
	{
		/// <summary>

		/// Initializes a new instance of the DataErrorException class.

		/// </summary>
		public DataErrorException() :
			base("Data Error") 
		{
		}
	}
}
