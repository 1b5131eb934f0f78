/*
 * Declares an empty class whose constructor does nothing.
 */
using ICSharpCode.SharpZipLib.Zip;


namespace lanvaria.Objects
{
	public class Test
	{
		public Test()
		{
		
		}
	}
	
}
