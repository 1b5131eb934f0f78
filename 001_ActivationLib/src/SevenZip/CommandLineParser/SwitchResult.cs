/*
 * Plain data holders for the command-line switch parser: a per-switch parse result, a switch's
 * name with whether it takes trailing strings, and a set of allowed characters.
 */
using System.Collections;

namespace SevenZip.CommandLineParser
{
	class SwitchResult
	{
		public bool ThereIs;
		public bool WithMinus;
		public int PostCharIndex;
		public ArrayList PostStrings = new ArrayList();
		public SwitchResult()
		{
			ThereIs = false;
		}
	};
	
	class CommandForm
	{
		public bool PostStringMode;
		public string IDString = "";

		public CommandForm(string idString, bool postStringMode)
		{
			IDString = idString;
			PostStringMode = postStringMode;
		}
	};

	class CommandSubCharsSet
	{
		public bool EmptyAllowed;
		public string Chars = "";
	};
}
