using System;
using System.IO;
using System.Text;

namespace lanvaria.Objects
{
	public static partial class FileOperator
	{
		/// <summary>The text of the file: in the encoding its byte order mark names, else in def.</summary>
		public static string ReadTextAuto(string path, Encoding def)
		{
			using (StreamReader r = new StreamReader(path, def, true))
				return r.ReadToEnd();
		}
	}
}
