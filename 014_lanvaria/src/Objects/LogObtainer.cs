using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace lanvaria.Objects
{
	/// <summary>
	/// Cuts the part of a log file between two moments into another file. Log lines begin with
	/// their time (HH:mm:ss:fff) and the file name holds the day (yyyy-MM-dd); lines without a
	/// time belong to the line before them.
	/// </summary>
	public static class LogObtainer
	{
		public static bool Obtain(string filesrc, string filedest, DateTime tstart, DateTime tstop)
		{
			if (!File.Exists(filesrc))
				return false;

			DateTime day = tstart.Date;
			Match m = Regex.Match(Path.GetFileName(filesrc), @"\d{4}-\d{2}-\d{2}");
			if (m.Success)
				day = DateTime.ParseExact(m.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);

			bool inside = false;
			using (StreamReader reader = new StreamReader(new FileStream(filesrc, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
			using (StreamWriter writer = new StreamWriter(filedest, false, Encoding.UTF8))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					TimeSpan time;
					if (line.Length >= 12 && TimeSpan.TryParseExact(line.Substring(0, 12), @"hh\:mm\:ss\:fff", CultureInfo.InvariantCulture, out time))
					{
						DateTime t = day + time;
						inside = t >= tstart && t <= tstop;
					}
					if (inside)
						writer.WriteLine(line);
				}
			}
			return true;
		}
	}
}
