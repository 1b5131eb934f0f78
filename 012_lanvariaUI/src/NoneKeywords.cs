/*
 * Implements IKeywords with no keyword handling: both methods ignore their arguments and return
 * null, so callers must accept a null result.
 */
using System;

using static lanvaria.UI.Classes.CStatic;
using static lanvaria.UI.Classes.CStatic.StrMeasure;
namespace lanvaria.UI
{
	public class NoneKeywords : IKeywords
	{

		public NoneKeywords()
		{
		}
	


		public CMultilineSettings SelectKeywords(String text, bool rntoo)
		{
			CMultilineSettings rslt = null;

			return rslt;
		}

		public CMultilineSettings UpdateKeywords(String text, String oldValue , String newValue, int index  )
		{
			return null;
		}
	}
}
