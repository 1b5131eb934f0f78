/*
 * Serializable exception derived from NOscarException with the usual four constructors; the
 * protected one passes serialization data to the base when an instance is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace lanvaria.Objects.ICQ2
{
	[Serializable]
	public class InvalidFlapException : NOscarException
	{
		public InvalidFlapException()
		{
		}

		public InvalidFlapException(string message) : base(message)
		{
		}

		public InvalidFlapException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected InvalidFlapException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
