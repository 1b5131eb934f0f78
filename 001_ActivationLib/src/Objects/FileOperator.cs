using System.IO;

namespace ActivationLib.Objects
{
	internal static class FileOperator
	{
		/// <summary>
		/// Дата сборки файла как число yyyyMMdd
		/// </summary>
		public static int GetAssemblyBuildDate(string path)
		{
			return int.Parse(File.GetLastWriteTime(path).ToString("yyyyMMdd"));
		}
	}
}
