using System;
using System.IO;

namespace lanvaria.Objects
{
	/// <summary>
	/// File and folder helpers: sizes, MD5, whole or partial reads into CFileData, recursive copy
	/// and delete.
	/// </summary>
	public static partial class FileOperator
	{
		/// <summary>
		/// The file's length, or -1 when it does not exist.
		/// </summary>
		public static long GetFileSize(string path)
		{
			FileInfo fi = new FileInfo(path);
			return fi.Exists ? fi.Length : -1;
		}

		/// <summary>The MD5 of the file as hex, or "" when there is no such file (the phone's file list asks before it downloads one).</summary>
		public static string GetFileMD5(string path)
		{
			if (!File.Exists(path))
				return "";
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
		}

		/// <summary>
		/// The file with its content, or null when it does not exist.
		/// </summary>
		public static CFileData GetFileFromPath(string path)
		{
			if (!File.Exists(path))
				return null;
			CFileData fd = new CFileData();
			FillInfo(fd, path);
			fd.Bytes = File.ReadAllBytes(path);
			return fd;
		}

		/// <summary>
		/// A store entry for the file, to be read in parts later: it is registered in FileStore
		/// for storeinterval ms (when above zero), and deleteafterdownload tells whether the file
		/// goes when the entry leaves the store. Null when the file does not exist.
		/// </summary>
		public static CFileDataStore GetFileFromPath_PartialTemp_Server(string path, bool deleteafterdownload, int storeinterval)
		{
			if (!File.Exists(path))
				return null;
			CFileDataStore fd = new CFileDataStore();
			FillInfo(fd, path);
			fd.DeleteAfterDownload = deleteafterdownload;
			if (storeinterval > 0)
			{
				fd.StoreInterval = (uint)storeinterval;
				FileStore.RegisterFile(fd);
			}
			return fd;
		}

		private static void FillInfo(CFileData fd, string path)
		{
			FileInfo fi = new FileInfo(path);
			fd.Name = fi.Name;
			fd.Location = fi.FullName;
			fd.Size = fi.Length;
			fd.LastWrite = fi.LastWriteTime;
		}

		/// <summary>
		/// Up to count bytes of the file from offset, or null when it does not exist.
		/// </summary>
		public static byte[] GetFileData(string path, long offset, int count)
		{
			if (!File.Exists(path))
				return null;
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				if (offset >= fs.Length)
					return new byte[0];
				fs.Seek(offset, SeekOrigin.Begin);
				byte[] buf = new byte[(int)Math.Min(count, fs.Length - offset)];
				int read = 0;
				while (read < buf.Length)
				{
					int n = fs.Read(buf, read, buf.Length - read);
					if (n <= 0) break;
					read += n;
				}
				return buf;
			}
		}

		public static void DirectoryDelete(string path)
		{
			if (Directory.Exists(path))
				Directory.Delete(path, true);
		}

		/// <summary>
		/// Copies the folder with its subfolders into dest, overwriting files there.
		/// </summary>
		public static void DirectoryCopy(string source, string dest)
		{
			Directory.CreateDirectory(dest);
			foreach (string f in Directory.GetFiles(source))
				File.Copy(f, Path.Combine(dest, Path.GetFileName(f)), true);
			foreach (string d in Directory.GetDirectories(source))
				DirectoryCopy(d, Path.Combine(dest, Path.GetFileName(d)));
		}

		/// <summary>
		/// Copies the folder into destdir, as a subfolder of its own name.
		/// </summary>
		public static void DirectoryCopyInto(string source, string destdir)
		{
			DirectoryCopy(source, Path.Combine(destdir, Path.GetFileName(source.TrimEnd('\\', '/'))));
		}

		/// <summary>
		/// Writes the block at offset of the file (creating file and folder), and gives the file the
		/// time dt; false when it can't be written.
		/// </summary>
		public static bool WriteFileBlockToPath(string path, DateTime dt, byte[] data, int offset)
		{
			try
			{
				string dir = Path.GetDirectoryName(path);
				if (dir != "" && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
				using (FileStream fs = new FileStream(path, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
				{
					fs.Seek(offset, SeekOrigin.Begin);
					if (data != null) fs.Write(data, 0, data.Length);
				}
				File.SetLastWriteTime(path, dt);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Writes the file data to path (creating the folder) with the data's time.
		/// </summary>
		public static void PutFileToPath(string path, CFileData fd)
		{
			string dir = Path.GetDirectoryName(path);
			if (dir != "" && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
			File.WriteAllBytes(path, fd.Bytes ?? new byte[0]);
			File.SetLastWriteTime(path, fd.LastWrite);
		}

		/// <summary>
		/// The file version of the file ("1.2.3.4"), or "" when it has none.
		/// </summary>
		public static string GetFileVersion(string path)
		{
			return System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion ?? "";
		}

		/// <summary>
		/// The file version of the file as {major, minor, build, private}.
		/// </summary>
		public static ushort[] GetFileVersionShorts(string path)
		{
			System.Diagnostics.FileVersionInfo vi = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
			return new ushort[] { (ushort)vi.FileMajorPart, (ushort)vi.FileMinorPart, (ushort)vi.FileBuildPart, (ushort)vi.FilePrivatePart };
		}
		public static string ReadTextFileUTF8(string path)
		{
			return File.ReadAllText(path, System.Text.Encoding.UTF8);
		}

		public static void WriteTextFileUTF8(string path, string text)
		{
			File.WriteAllText(path, text, new System.Text.UTF8Encoding(true));
		}

		public static void WriteBinaryFile(string path, byte[] data)
		{
			File.WriteAllBytes(path, data);
		}
	}
}
