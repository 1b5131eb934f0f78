/*
 * Exception that holds another exception's message, stack trace, source, help link and type name
 * as plain strings. The constructor from an exception copies them, and the Message, StackTrace,
 * Source and HelpLink overrides return these copies instead of the base values. The serialization
 * constructor and GetObjectData read and write the same five keys, so the strings survive
 * serialization.
 */
using System;
using System.Text;

namespace lanvaria.Tcp.Binary
{
	/// <summary>
	/// Summary description for BinaryTcpException.
	/// </summary>
	[Serializable]
	public class BinaryTcpException : Exception
	{
		private string	m_StackTrace = "";
		private string	m_Message = "";
		private string	m_Source = "";
		private string	m_HelpLink = "";
		private string	m_ExType = "";

		public BinaryTcpException():base()
		{
		}

		public BinaryTcpException(string message):this()
		{
			m_Message = message;
		}

		/// <summary>
		/// Only the values are copied; the given exception is not kept as an inner exception, and
		/// ex must not be null.
		/// </summary>
		public BinaryTcpException(System.Exception ex):this()
		{
			m_StackTrace = ex.StackTrace;
			m_Message = ex.Message;
			m_Source = ex.Source;
			m_HelpLink = ex.HelpLink;
			m_ExType = ex.GetType().ToString();
		}

		/// <summary>
		/// The keys must match those written in GetObjectData; GetString throws if a key is
		/// missing.
		/// </summary>
		protected BinaryTcpException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context):base(info, context)
		{
			m_Message =		info.GetString("m_Message");
			m_StackTrace =	info.GetString("m_StackTrace");
			m_Source =		info.GetString("m_Source");
			m_HelpLink =	info.GetString("m_HelpLink");
			m_ExType =		info.GetString("m_ExType");
		}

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

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue("m_Message", m_Message);
			info.AddValue("m_StackTrace", m_StackTrace);
			info.AddValue("m_Source", m_Source);
			info.AddValue("m_HelpLink", m_HelpLink);
			info.AddValue("m_ExType", m_ExType);
		}
		public override string ToString()
		{
			// Example: type "System.IO.IOException", message "closed" and an empty stack trace
			// give "ExType: System.IO.IOException; closed".
			return ((m_ExType!="") ? "ExType: "+m_ExType+"; " : "")+m_Message+ ((m_StackTrace!="") ? "\n"+m_StackTrace : ""); 
		}

	}
}
