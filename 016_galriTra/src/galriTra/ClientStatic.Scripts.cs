using System;
using System.Collections;
using System.Drawing;
using System.IO;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>What the script editor (018 ScriptRedactors) needs of the client's statics: files to and from the server, the plugins.</summary>
	public static partial class ClientStatic
	{
		private const int FilePart = 64 * 1024;

		/// <summary>Text at the left and the bottom, not cut (the value grouping dialog measures its hint with it).</summary>
		public static readonly StringFormat SF_NearFar = SF(StringAlignment.Near, StringAlignment.Far, false);

		/// <summary>Takes a file of the server (path relative to its work directory, or not) into a file here; false when the server has none.</summary>
		public static bool Files_DownloadFromServer(string serverpath, bool isrelative, string localpath)
		{
			try
			{
				using (MemoryStream ms = new MemoryStream())
				{
					int offset = 0;
					while (true)
					{
						byte[] data = null;
						CP.DownloadFileFromLiveUpdateNoDT(serverpath, isrelative, offset, FilePart, ref data);
						if (data == null) return false;
						ms.Write(data, 0, data.Length);
						offset += data.Length;
						if (data.Length < FilePart) break;
					}
					string dir = Path.GetDirectoryName(localpath);
					if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
					File.WriteAllBytes(localpath, ms.ToArray());
				}
				return true;
			}
			catch (Exception ex)
			{
				Log("Files_DownloadFromServer " + serverpath, ex);
				return false;
			}
		}

		/// <summary>Copies a folder here with all it holds.</summary>
		public static void DirectoryCopy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
			foreach (string d in Directory.GetDirectories(from))
				DirectoryCopy(d, Path.Combine(to, Path.GetFileName(d)));
		}

		/// <summary>Whether a plugin module runs on the server (else in the client).</summary>
		public static bool GetPluginDestinationIsServer(Guid idmodule)
		{
			foreach (CPluginInfo pi in GetPluginInfos())
				if (pi.Id == idmodule) return pi.Destination == CPluginInfo.EDestination.Server;
			return false;
		}
	}
}
