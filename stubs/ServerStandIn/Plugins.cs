// Stand-in for the product's telephony server: the plugin archives of its component centre, from a
// plain folder (setting PluginDirectory) holding [plugin id]/Arch/<archive>.zip (or .cab, .fc),
// which the clients fetch (022 Updater.UpdatePluginsFull) when the server raises Plugins.
using System;
using System.Collections;
using System.IO;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class StandInServer
	{
		/// <summary>The folder of the plugin archives.</summary>
		public string PluginDirectory { get; set; } = Path.Combine(LanvariaApp.StartupDirectory, "ServerPlugins");
	}

	public partial class ClientHandler
	{
		/// <summary>Each archive as {"[id]", "[id]/Arch/<archive>"}, the path relative to the plugin folder.</summary>
		public ArrayList Plugin_GetArchivesInfo()
		{
			ArrayList res = new ArrayList();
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

		/// <summary>The archives asked for (paths as Plugin_GetArchivesInfo gives them) that are inside the plugin folder.</summary>
		public ArrayList Plugin_GetArchiveFiles(ArrayList archives)
		{
			ArrayList res = new ArrayList();
			string dir = Path.GetFullPath(Server.PluginDirectory) + Path.DirectorySeparatorChar;
			foreach (string a in archives)
			{
				string f = Path.GetFullPath(Path.Combine(dir, a));
				if (!f.StartsWith(dir) || !File.Exists(f)) continue;
				byte[] bytes = File.ReadAllBytes(f);
				res.Add(new CFileData() { Name = Path.GetFileName(f), Location = a, Size = bytes.Length, LastWrite = File.GetLastWriteTime(f), Bytes = bytes });
			}
			return res;
		}
	}
}
