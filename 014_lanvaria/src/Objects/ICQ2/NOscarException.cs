/*
 * Serializable exception derived from ApplicationException and extended by InvalidFlapException;
 * each constructor forwards to the base, and the protected one restores state when deserializing.
 */
using System;
using System.Runtime.Serialization;

namespace lanvaria.Objects.ICQ2
{
	[Serializable]
	public class NOscarException : ApplicationException
	{
		public NOscarException()
		{
		}

		public NOscarException(string message) : base(message)
		{
		}

		public NOscarException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected NOscarException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
