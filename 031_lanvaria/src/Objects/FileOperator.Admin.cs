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

		/// <summary>The build date of an assembly file (yyMMdd, from its version's build number).</summary>
		public static int GetAssemblyBuildDate(string path)
		{
			return GetBuildDate((ushort)System.Reflection.AssemblyName.GetAssemblyName(path).Version.Build);
		}

		/// <summary>The product version a file's version resource names.</summary>
		public static string GetProductVersion(string path)
		{
			return System.Diagnostics.FileVersionInfo.GetVersionInfo(path).ProductVersion ?? "";
		}

		/// <summary>Compares two versions ("1.2.3.4"): -1 the first is older, 0 the same, 1 newer.</summary>
		public static int CheckAssemblyVersions(string version, string current)
		{
			Version a, b;
			if (!Version.TryParse(version ?? "", out a) || !Version.TryParse(current ?? "", out b)) return String.Compare(version, current, StringComparison.Ordinal) < 0 ? -1 : version == current ? 0 : 1;
			return Math.Sign(a.CompareTo(b));
		}
	}
}
