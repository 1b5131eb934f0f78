using System;
using System.IO;
using System.Text;
using lanvaria.Classes;

namespace SrvLib.Tests
{
	/// <summary>
	/// Points AppConfiguration at an appSettings file holding the given key/value pairs, and back
	/// at the test host's own settings when disposed.
	/// </summary>
	public sealed class TestSettings : IDisposable
	{
		private readonly string m_Path;

		private TestSettings(string path)
		{
			m_Path = path;
		}

		public static TestSettings Use(params string[] keyvalues)
		{
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n<appSettings>\n");
			for (int i = 0; i + 1 < keyvalues.Length; i += 2)
				sb.AppendFormat("<add key=\"{0}\" value=\"{1}\" />\n", keyvalues[i], keyvalues[i + 1]);
			sb.Append("</appSettings>\n</configuration>\n");
			string path = Path.Combine(Path.GetTempPath(), "srvlib-" + Guid.NewGuid().ToString("N") + ".config");
			File.WriteAllText(path, sb.ToString());
			AppConfiguration.Init(path);
			return new TestSettings(path);
		}

		public void Dispose()
		{
			AppConfiguration.Init();
			File.Delete(m_Path);
		}
	}
}
