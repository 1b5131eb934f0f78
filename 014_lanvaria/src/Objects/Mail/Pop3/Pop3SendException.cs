using System;

namespace lanvaria.Objects.Mail.Pop3
{
    public class Pop3SendException : Exception
    {
	    //Member variables
	    private string m_exceptionString; // custom string passed in constructor	

	    //constructor, no custom string passed
	    public Pop3SendException()
	    {
		    m_exceptionString = null;
	    }

	    //constructor, custom string passed
	    public Pop3SendException(string exceptionString) : base(exceptionString)
	    {
		    //save string passed in member variable
		    m_exceptionString = exceptionString;
	    }

        public Pop3SendException(string exceptionString, Exception ex) : base(exceptionString, ex)
        { }

	    //our overridden ToString function
	    public override string ToString()
	    {
		    // Returns the string given to the one-argument constructor; after the other
		    // constructors the base text, with Message and InnerException.
		    return m_exceptionString ?? base.ToString();
	    }
    }
}
