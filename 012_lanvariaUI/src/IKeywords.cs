/*
 * Contract whose two operations take text and return a CMultilineSettings result.
 */
namespace lanvaria.UI
{
	public interface IKeywords
	{
		CMultilineSettings SelectKeywords(string text,bool rntoo);
		CMultilineSettings UpdateKeywords(string text,string oldValue,string newValue,int index);
	}
}
