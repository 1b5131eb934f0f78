/*
 * Exception for POP3 connect failures whose ToString gives back only the text stored by the
 * one-argument constructor.
 */
using System;
using System.Xml.Serialization;



namespace lanvaria.Objects.Mail.Pop3
{
	public class Pop3ConnectException:Exception
	{
		private string m_exceptionString;
		public Pop3ConnectException()
		{
			m_exceptionString=null;
		}
		public Pop3ConnectException(string exceptionString)
		{
			m_exceptionString=exceptionString;
		}
		public Pop3ConnectException(string exceptionString, Exception ex):base(exceptionString,ex)
		{
			
		}
		/// <summary>
		/// Returns null after the parameterless or two-argument constructor, because neither sets
		/// m_exceptionString.
		/// </summary>
		public override string ToString()
		{
			return m_exceptionString;
		}
	}
}
