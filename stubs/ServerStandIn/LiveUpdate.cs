// Stand-in for the product's telephony server: the live update it gives its clients, from a plain
// folder of files (setting LiveUpdateDirectory), sent as one zip archive packet by packet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		/// <summary>The newest packet scheme of the client's Updater: the first call (offset -1) tells the size.</summary>
		public const int UpdaterVersion = 130416;

		public int GetUpdaterVersion()
		{
			return UpdaterVersion;
		}

		/// <summary>Each file of the update folder as "filename:..###md5:..###modifydt:..".</summary>
		public string[] GetLiveUpdateFilesInfo()
		{
			string dir = Server.LiveUpdateDirectory;
			if (!Directory.Exists(dir)) return new string[0];
			List<string> res = new List<string>();
			foreach (string f in Directory.GetFiles(dir))
				res.Add(String.Format("filename:{0}###md5:{1}###modifydt:{2}", Path.GetFileName(f), FileOperator.GetFileMD5(f), VersionOf(f)));
			return res.ToArray();
		}

		/// <summary>Of the client's "name###version" list, the files the update folder has in another version.</summary>
		public string[] CheckVersions(string[] versions)
		{
			List<string> res = new List<string>();
			foreach (string v in versions)
			{
				if (v == null) continue;
				int sep = v.IndexOf("###");
				string name = sep < 0 ? v : v.Substring(0, sep);
				string path = Path.Combine(Server.LiveUpdateDirectory, name);
				if (File.Exists(path) && VersionOf(path) != (sep < 0 ? "" : v.Substring(sep + 3)))
					res.Add(name + "###" + VersionOf(path));
			}
			return res.Count == 0 ? null : res.ToArray();
		}

		private static string VersionOf(string path)
		{
			return File.GetLastWriteTime(path).ToString("yyyyMMddHH");
		}

		/// <summary>
		/// A packet of the zip archive of the asked files. The first call (empty updstate) builds
		/// the archive and names it in updstate; offset -1 answers the archive's size with its
		/// first packet, a later offset the packet's length, 0 at the end; -1 when an asked file
		/// is missing.
		/// </summary>
		public long GetUpdateFileArchivePartialZipNoDT(string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data)
		{
			byte[] zip;
			if (String.IsNullOrEmpty(updstate) || (zip = m_Archives[updstate] as byte[]) == null)
			{
				zip = BuildZip(paths);
				if (zip == null) return -1;
				updstate = Guid.NewGuid().ToString();
				m_Archives[updstate] = zip;
			}
			int from = Math.Max(0, pckindex);
			int len = Math.Max(0, Math.Min(maxperpacket, zip.Length - from));
			data = new byte[len];
			Array.Copy(zip, from, data, 0, len);
			if (pckindex == -1) return zip.Length;
			if (len == 0) m_Archives.Remove(updstate);
			return len;
		}

		private byte[] BuildZip(string[] paths)
		{
			string temp = Path.Combine(Path.GetTempPath(), "standin_lu_" + Guid.NewGuid().ToString("N"));
			string src = Path.Combine(temp, "files");
			Directory.CreateDirectory(src);
			try
			{
				foreach (string p in paths)
				{
					string file = Path.Combine(Server.LiveUpdateDirectory, Path.GetFileName(p));
					if (!File.Exists(file)) return null;
					File.Copy(file, Path.Combine(src, Path.GetFileName(p)));
				}
				string zipfile = Path.Combine(temp, "lu.zip");
				ZipLib.Zip(zipfile, src);
				return File.ReadAllBytes(zipfile);
			}
			finally
			{
				Directory.Delete(temp, true);
			}
		}

		/// <summary>Archives built for this client, by the updstate that names them.</summary>
		private readonly Hashtable m_Archives = new Hashtable();
	}
}
