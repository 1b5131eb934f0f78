/*
 * An exception for parser errors that keeps its own copies of the message, stack trace, source,
 * help link and wrapped exception type, and its overridden properties return them. Its
 * serialization support stores these copies, and ToString joins them into one string.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace lanvaria.Objects
{
	[Serializable()]
	public class ParserException : Exception
	{
		
		public ParserException()
		{
		}


		/// <summary>
		/// Copies the other exception's fields instead of setting InnerException. StackTrace then
		/// reports the wrapped exception's trace, not the place where this one is thrown.
		/// </summary>
		public ParserException(Exception ex) : this()
		{
			m_StackTrace = ex.StackTrace;
			m_Message = ex.Message;
			m_Source = ex.Source;
			m_HelpLink = ex.HelpLink;
			m_ExType = ex.GetType().ToString();
		}


		public ParserException(string message) : this()
		{
			m_Message = message;
		}


		/// <summary>
		/// Reads back the five values that GetObjectData writes, under the same names, so both
		/// sides must change together.
		/// </summary>
		protected ParserException( SerializationInfo info, StreamingContext context ) : base(info,context)
		{
			m_Message	= info.GetString("m_Message");
			m_StackTrace= info.GetString("m_StackTrace");
			m_Source	= info.GetString("m_Source");
			m_HelpLink	= info.GetString("m_HelpLink");
			m_ExType	= info.GetString("m_ExType");
		}
		

		private string m_StackTrace = "";
		private string m_Message = "";
		private string m_Source = "";
		private string m_HelpLink = "";

		public override string Message
		{
			get
			{
				return m_Message;
			}
		}


		public override string StackTrace
		{
			get
			{
				return m_StackTrace;
			}
		}


		public override string Source
		{
			get
			{
				return m_Source;
			}
			set
			{
				m_Source = value;
			}
		}


		public override string HelpLink
		{
			get
			{
				return m_HelpLink;
			}
			set
			{
				m_HelpLink = value;
			}
		}		


		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue("m_Message", m_Message);
			info.AddValue("m_StackTrace", m_StackTrace);
			info.AddValue("m_Source", m_Source);
			info.AddValue("m_HelpLink", m_HelpLink);
			info.AddValue("m_ExType", m_ExType);
		}


		private string m_ExType = "";

		
		public override string ToString()
		{
			// For example, type "System.IO.IOException", message "bad" and an empty trace give
			// "ExType: System.IO.IOException; bad".
			return (m_ExType != "" ? "ExType: " + m_ExType + "; " : "") + m_Message + (m_StackTrace != "" ? "\n" + m_StackTrace : "");
		}
	}
}
