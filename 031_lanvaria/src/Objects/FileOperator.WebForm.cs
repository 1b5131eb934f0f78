using System.IO;
using System.Text;

namespace lanvaria.Objects
{
	public static partial class FileOperator
	{
		/// <summary>The text of a file in the system's ANSI code page (an MHT archive of a web form).</summary>
		public static string ReadTextFileANSI(string path)
		{
			return File.ReadAllText(path, Encoding.Default);
		}
	}
}
