using System;

namespace lanvaria.Service.Recording
{
	/// <summary>The names the server gives the files it records.</summary>
	public static class RecordManager
	{
		/// <summary>The name of a new record file of a number (or a counter's name): the date and time it starts and the number, a ".wav" file.</summary>
		public static string GenFileName_Rec(string number)
		{
			return DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + number + ".wav";
		}
	}
}
