using System;
using System.IO;

namespace galriTra
{
	public static partial class ClientStatic
	{
		/// <summary>A file of this computer as it is sent to the server: its length (0 when it is missing), time and bytes.</summary>
		public static long GetFileFromPath(string path, out DateTime lastwrite, out byte[] data)
		{
			lastwrite = DateTime.MinValue;
			data = null;
			if (!File.Exists(path)) return 0;
			data = File.ReadAllBytes(path);
			lastwrite = File.GetLastWriteTime(path);
			return data.Length;
		}
	}
}
