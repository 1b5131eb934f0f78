using System;

namespace lanvaria.Objects.Mail.Pop3
{
	public class Pop3ReceiveException : Exception {
		private string m_exceptionString;
		
		public Pop3ReceiveException() {
			m_exceptionString = null;
		}
		
		public Pop3ReceiveException(string exceptionString) : base(exceptionString) {
			m_exceptionString = exceptionString;
		}
		
		public Pop3ReceiveException(string exceptionString, Exception ex)
			: base(exceptionString, ex) {
		}
		
		/// <summary>
		/// Returns the text given to the one-argument constructor, and the base text after the other two.
		/// </summary>
		public override string ToString() {
			return m_exceptionString ?? base.ToString();
		}
	}		
}
