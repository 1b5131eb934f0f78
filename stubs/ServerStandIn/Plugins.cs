// Stand-in for the product's telephony server: the plugin archives of its component centre, from a
// plain folder (setting PluginDirectory) holding [plugin id]/Arch/<archive>.zip (or .cab, .fc), and
// a zip of the files of each plugin the administration saved (Admin_Plugin_Save), which the clients
// fetch (022 Updater.UpdatePluginsFull) when the server raises Plugins (Admin_Plugin_Apply).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class StandInServer
	{
		/// <summary>The folder of the plugin archives.</summary>
		public string PluginDirectory { get; set; } = Path.Combine(LanvariaApp.StartupDirectory, "ServerPlugins");

		/// <summary>
		/// The saved plugins' archives by their paths ("[id]/Arch/<md5 of the files>.zip", so a changed
		/// plugin is fetched anew): the files under the plugin's Files folder (its Location, its name).
		/// </summary>
		public Dictionary<string, byte[]> KeptPluginArchives()
		{
			Dictionary<string, byte[]> res = new Dictionary<string, byte[]>();
			lock (AdminLock)
				foreach (KeyValuePair<Guid, List<CPluginFile>> p in PluginFiles)
				{
					MemoryStream ms = new MemoryStream();
					using (ZipOutputStream zip = new ZipOutputStream(ms))
						foreach (CPluginFile f in p.Value)
							if (f.FileData != null && f.FileData.Bytes != null)
							{
								zip.PutNextEntry(new ZipEntry(Path.Combine(f.Location ?? "", f.FileName).Replace('\\', '/').TrimStart('/')) { DateTime = f.FileData.LastWrite });
								zip.Write(f.FileData.Bytes, 0, f.FileData.Bytes.Length);
							}
					byte[] bytes = ms.ToArray();
					string hash = BitConverter.ToString(MD5.Create().ComputeHash(bytes)).Replace("-", "");
					res[Path.Combine("[" + p.Key + "]", "Arch", hash + ".zip")] = bytes;
				}
			return res;
		}
	}

	public partial class ClientHandler
	{
		/// <summary>Each archive as {"[id]", "[id]/Arch/<archive>"}, the path relative to the plugin folder; then the saved plugins'.</summary>
		public ArrayList Plugin_GetArchivesInfo()
		{
			ArrayList res = new ArrayList();
			foreach (string a in Server.KeptPluginArchives().Keys) res.Add(new object[] { Path.GetDirectoryName(Path.GetDirectoryName(a)), a });
			string dir = Server.PluginDirectory;
			if (!Directory.Exists(dir)) return res;
			foreach (string plugin in Directory.GetDirectories(dir, "[*]"))
			{
				string arch = Path.Combine(plugin, "Arch");
				if (!Directory.Exists(arch)) continue;
				foreach (string f in Directory.GetFiles(arch))
					res.Add(new object[] { Path.GetFileName(plugin), Path.Combine(Path.GetFileName(plugin), "Arch", Path.GetFileName(f)) });
			}
			return res;
		}

		/// <summary>The archives asked for (paths as Plugin_GetArchivesInfo gives them) that are saved plugins' or inside the plugin folder.</summary>
		public ArrayList Plugin_GetArchiveFiles(ArrayList archives)
		{
			ArrayList res = new ArrayList();
			string dir = Path.GetFullPath(Server.PluginDirectory) + Path.DirectorySeparatorChar;
			Dictionary<string, byte[]> kept = Server.KeptPluginArchives();
			foreach (string a in archives)
			{
				byte[] zip;
				if (kept.TryGetValue(a, out zip))
				{
					res.Add(new CFileData() { Name = Path.GetFileName(a), Location = a, Size = zip.Length, LastWrite = DateTime.Now, Bytes = zip });
					continue;
				}
				string f = Path.GetFullPath(Path.Combine(dir, a));
				if (!f.StartsWith(dir) || !File.Exists(f)) continue;
				byte[] bytes = File.ReadAllBytes(f);
				res.Add(new CFileData() { Name = Path.GetFileName(f), Location = a, Size = bytes.Length, LastWrite = File.GetLastWriteTime(f), Bytes = bytes });
			}
			return res;
		}
	}
}
