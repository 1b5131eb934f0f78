/*
 * Declares an empty class Test with only a parameterless constructor.
 */
namespace lanvaria.Objects
{
	public class Test
	{
		public Test()
		{

		}
	}
}
