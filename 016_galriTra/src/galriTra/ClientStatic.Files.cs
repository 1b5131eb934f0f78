using System;
using System.IO;
using lanvaria.Objects;
using lanvaria.Service;

namespace galriTra
{
	/// <summary>Files between the client and the server's disk, in parts.</summary>
	public static partial class ClientStatic
	{
		private const int FilePartSize = 64 * 1024;

		/// <summary>Sends the local file to the server's path (relative to its work folder when isrelative); returns the server path.</summary>
		public static string Files_UploadToServer(string localpath, string serverpath, bool isrelative)
		{
			using (FileStream fs = File.OpenRead(localpath))
			{
				byte[] buf = new byte[FilePartSize];
				int offset = 0;
				do
				{
					int n = fs.Read(buf, 0, buf.Length);
					byte[] part = new byte[n];
					Array.Copy(buf, part, n);
					CP.UploadFileToServerNoDT(serverpath, isrelative, offset, part);
					offset += n;
				}
				while (offset < fs.Length);
			}
			return serverpath;
		}

		/// <summary>Fetches the server's file fd.Location into the local path, in parts.</summary>
		public static void PutFileToPath_PartialTemp_ClientFromServer(string localpath, CFileData fd)
		{
			string dir = Path.GetDirectoryName(localpath);
			if (!String.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			SCProvider_B cp = (SCProvider_B)CP;
			using (FileStream fs = new FileStream(localpath, FileMode.Create, FileAccess.Write))
			{
				int offset = 0;
				while (true)
				{
					byte[] data = null;
					cp.DownloadFileFromLiveUpdateNoDT(fd.Location, false, offset, FilePartSize, ref data);
					if (data == null || data.Length == 0) break;
					fs.Write(data, 0, data.Length);
					offset += data.Length;
					if (data.Length < FilePartSize) break;
				}
			}
		}
	}
}
