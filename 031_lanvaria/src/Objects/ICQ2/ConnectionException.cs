using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// An exception that describes an communication-related error while using a
    /// <see cref="ISnacConnection" />.
	/// </summary>
	public class ConnectionException : ApplicationException
	{
        /// <summary>
        /// Creates a new <see cref="ConnectionException" />.
        /// </summary>
        /// <param name="message">A message describing the exception.</param>
		public ConnectionException(string message) : base(message)
		{}
	}
}
