/*
 * An exception for POP3 message errors whose ToString returns only the stored text.
 */
namespace lanvaria.Objects.Mail.Pop3
{
    using System;

    /// <summary>
	/// Pop3MessageException class.
	/// </summary>
    public class Pop3MessageException : Exception
    {
        private string m_exceptionString;

        public Pop3MessageException()
        {
            this.m_exceptionString = null;
        }

        public Pop3MessageException(string exceptionString)
        {
            this.m_exceptionString = exceptionString;
        }

        public Pop3MessageException(string exceptionString, Exception ex) : base(exceptionString, ex)
        {
        }

        /// <summary>
        /// Returns the text given to the one-string constructor; after the other two constructors
        /// it returns null.
        /// </summary>
        public override string ToString()
        {
            return this.m_exceptionString;
        }
    }
}
