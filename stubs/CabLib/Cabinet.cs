// Stand-in for CabLib, the cabinet (.cab) archive library, which the package registry does not
// serve. Only the members lanvaria's CabCompressor calls: Compress writes a folder into a cabinet
// (MS-CAB format, stored without compression), Extract unpacks the files of a cabinet stored
// plainly or with MSZIP blocks. Archive encryption is not offered; the callers use an empty key.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CabLib
{
	internal static class CabKey
	{
		public static void CheckEmpty(string key)
		{
			if (!string.IsNullOrEmpty(key))
				throw new NotSupportedException("Encrypted cabinets are not supported.");
		}
	}

	public class Compress
	{
		private const int BlockSize = 32768;

		public void SetEncryptionKey(string key)
		{
			CabKey.CheckEmpty(key);
		}

		/// <summary>
		/// Writes every file under srcdir (names relative to it) into the cabinet filedest.
		/// </summary>
		public void CompressFolder(string srcdir, string filedest, string filter, int splitsize)
		{
			string root = Path.GetFullPath(srcdir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string[] files = Directory.GetFiles(root, string.IsNullOrEmpty(filter) ? "*" : filter, SearchOption.AllDirectories);
			Array.Sort(files, StringComparer.Ordinal);

			MemoryStream data = new MemoryStream();
			MemoryStream entries = new MemoryStream();
			BinaryWriter ew = new BinaryWriter(entries);
			foreach (string f in files)
			{
				byte[] content = File.ReadAllBytes(f);
				DateTime dt = File.GetLastWriteTime(f);
				string name = f.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
				ew.Write((uint)content.Length);
				ew.Write((uint)data.Length);
				ew.Write((ushort)0);
				ew.Write((ushort)(((dt.Year - 1980) << 9) | (dt.Month << 5) | dt.Day));
				ew.Write((ushort)((dt.Hour << 11) | (dt.Minute << 5) | (dt.Second / 2)));
				ew.Write((ushort)0x20);
				ew.Write(Encoding.UTF8.GetBytes(name));
				ew.Write((byte)0);
				data.Write(content, 0, content.Length);
			}
			ew.Flush();

			int blocks = (int)((data.Length + BlockSize - 1) / BlockSize);
			uint headerSize = 36, folderSize = 8;
			uint filesOffset = headerSize + folderSize;
			uint dataOffset = filesOffset + (uint)entries.Length;
			uint total = dataOffset + (uint)(blocks * 8) + (uint)data.Length;

			using (BinaryWriter w = new BinaryWriter(File.Create(filedest)))
			{
				w.Write(Encoding.ASCII.GetBytes("MSCF"));
				w.Write(0u);
				w.Write(total);
				w.Write(0u);
				w.Write(filesOffset);
				w.Write(0u);
				w.Write((byte)3);
				w.Write((byte)1);
				w.Write((ushort)1);
				w.Write((ushort)files.Length);
				w.Write((ushort)0);
				w.Write((ushort)0);
				w.Write((ushort)0);
				// the one folder, stored without compression
				w.Write(dataOffset);
				w.Write((ushort)blocks);
				w.Write((ushort)0);
				w.Write(entries.ToArray());
				byte[] all = data.ToArray();
				for (int b = 0; b < blocks; b++)
				{
					int len = Math.Min(BlockSize, all.Length - b * BlockSize);
					w.Write(0u);
					w.Write((ushort)len);
					w.Write((ushort)len);
					w.Write(all, b * BlockSize, len);
				}
			}
		}
	}

	public class Extract
	{
		public void SetDecryptionKey(string key)
		{
			CabKey.CheckEmpty(key);
		}

		/// <summary>
		/// Unpacks every file of the cabinet filesrc under destdir, keeping their folders.
		/// </summary>
		public void ExtractFile(string filesrc, string destdir)
		{
			byte[] cab = File.ReadAllBytes(filesrc);
			if (cab.Length < 36 || Encoding.ASCII.GetString(cab, 0, 4) != "MSCF")
				throw new InvalidDataException("Not a cabinet file: " + filesrc);
			uint filesOffset = BitConverter.ToUInt32(cab, 16);
			int folders = BitConverter.ToUInt16(cab, 26);
			int files = BitConverter.ToUInt16(cab, 28);
			int flags = BitConverter.ToUInt16(cab, 30);
			int pos = 36;
			int folderReserve = 0, dataReserve = 0;
			if ((flags & 4) != 0)
			{
				int headerReserve = BitConverter.ToUInt16(cab, 36);
				folderReserve = cab[38];
				dataReserve = cab[39];
				pos = 40 + headerReserve;
			}
			if ((flags & 1) != 0) pos = SkipString(cab, SkipString(cab, pos));
			if ((flags & 2) != 0) pos = SkipString(cab, SkipString(cab, pos));

			List<byte[]> folderData = new List<byte[]>();
			for (int i = 0; i < folders; i++)
			{
				uint start = BitConverter.ToUInt32(cab, pos);
				int count = BitConverter.ToUInt16(cab, pos + 4);
				int type = BitConverter.ToUInt16(cab, pos + 6) & 0x0F;
				folderData.Add(ReadFolder(cab, (int)start, count, type, dataReserve));
				pos += 8 + folderReserve;
			}

			pos = (int)filesOffset;
			for (int i = 0; i < files; i++)
			{
				uint size = BitConverter.ToUInt32(cab, pos);
				uint offset = BitConverter.ToUInt32(cab, pos + 4);
				int folder = BitConverter.ToUInt16(cab, pos + 8);
				int attribs = BitConverter.ToUInt16(cab, pos + 14);
				int end = Array.IndexOf(cab, (byte)0, pos + 16);
				Encoding enc = (attribs & 0x80) != 0 ? Encoding.UTF8 : Encoding.Default;
				string name = enc.GetString(cab, pos + 16, end - pos - 16).Replace('\\', Path.DirectorySeparatorChar);
				pos = end + 1;

				string target = Path.Combine(destdir, name);
				string dir = Path.GetDirectoryName(target);
				if (!string.IsNullOrEmpty(dir))
					Directory.CreateDirectory(dir);
				using (FileStream fs = File.Create(target))
					fs.Write(folderData[folder], (int)offset, (int)size);
			}
		}

		private static int SkipString(byte[] cab, int pos)
		{
			return Array.IndexOf(cab, (byte)0, pos) + 1;
		}

		private static byte[] ReadFolder(byte[] cab, int pos, int blocks, int type, int dataReserve)
		{
			MemoryStream res = new MemoryStream();
			for (int b = 0; b < blocks; b++)
			{
				int len = BitConverter.ToUInt16(cab, pos + 4);
				int start = pos + 8 + dataReserve;
				if (type == 0)
				{
					res.Write(cab, start, len);
				}
				else if (type == 1 && cab[start] == (byte)'C' && cab[start + 1] == (byte)'K')
				{
					using (DeflateStream ds = new DeflateStream(new MemoryStream(cab, start + 2, len - 2), CompressionMode.Decompress))
						ds.CopyTo(res);
				}
				else
				{
					throw new NotSupportedException("Cabinet compression type " + type + " is not supported.");
				}
				pos = start + len;
			}
			return res.ToArray();
		}
	}
}
