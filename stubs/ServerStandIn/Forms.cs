// Stand-in for the product's telephony server: the calls of the client forms screen (043). The
// forms' records are kept in memory; their bodies are the files clients send, kept under the
// stand-in's work directory at the relative path given (ClientForms/<name>.xml).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		/// <summary>A web form card's data: the stand-in runs no scripts and shows no operator cards, so it knows none.</summary>
		public object Card_Client_GetFormMetadata(Guid id)
		{
			RequireLogin();
			return null;
		}

		public void Admin_ClientForms_GetAll(out ArrayList forms)
		{
			RequireLogin();
			lock (Server.ClientForms)
				forms = new ArrayList(Server.ClientForms);
		}

		/// <summary>A new form is added (its owner the user saving it); a known one (by id) is replaced.</summary>
		public void Admin_ClientForms_Save(CClientForm form)
		{
			RequireLogin();
			lock (Server.ClientForms)
			{
				int i = Server.ClientForms.FindIndex(f => f.Id == form.Id);
				if (i >= 0)
				{
					form.OwnerName = Server.ClientForms[i].OwnerName;
					Server.ClientForms[i] = form;
				}
				else
				{
					form.OwnerName = Current.User.Name;
					Server.ClientForms.Add(form);
				}
			}
		}

		public void Admin_Forms_Delete(Guid id)
		{
			RequireLogin();
			lock (Server.ClientForms)
				Server.ClientForms.RemoveAll(f => f.Id == id);
		}

		/// <summary>All users, and the groups each with its users.</summary>
		public void Admin_UserGroup_GetAll(ref CUserCollection users, ref CGroupCollection groups)
		{
			RequireLogin();
			users = Server.UsersFor(new CUserDBSearchParam());
			groups = Server.Departments();
		}

		/// <summary>The file's length (0 when there is none), its time and bytes.</summary>
		public long GetFileFromRelativePath(string path, out DateTime lastwrite, out byte[] data)
		{
			RequireLogin();
			string full = FilesPath(path.TrimStart('\\', '/'), true);
			lastwrite = DateTime.MinValue;
			data = null;
			if (!File.Exists(full)) return 0;
			data = File.ReadAllBytes(full);
			lastwrite = File.GetLastWriteTime(full);
			return data.Length;
		}

		public void PutFileToRelativePath(string path, DateTime lastwrite, byte[] data)
		{
			RequireLogin();
			string full = FilesPath(path.TrimStart('\\', '/'), true);
			Directory.CreateDirectory(Path.GetDirectoryName(full));
			File.WriteAllBytes(full, data ?? new byte[0]);
			File.SetLastWriteTime(full, lastwrite);
		}

		public void FileRelativeDelete(string path)
		{
			RequireLogin();
			string full = FilesPath(path.TrimStart('\\', '/'), true);
			if (File.Exists(full)) File.Delete(full);
		}
	}

	public partial class StandInServer
	{
		/// <summary>The client forms saved by clients.</summary>
		public readonly List<CClientForm> ClientForms = new List<CClientForm>();
	}
}
