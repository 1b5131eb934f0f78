using System;

namespace lanvaria.Objects
{
	public static partial class FileOperator
	{
		/// <summary>
		/// The date a build number of a version stands for (the days since 1 January 2000, as the
		/// compiler numbers automatic builds), as yyMMdd.
		/// </summary>
		public static int GetBuildDate(ushort build)
		{
			DateTime d = new DateTime(2000, 1, 1).AddDays(build);
			return (d.Year % 100) * 10000 + d.Month * 100 + d.Day;
		}
	}
}
