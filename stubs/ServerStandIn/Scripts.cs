// Stand-in for the product's telephony server: the calls of the script editor (018
// ScriptRedactors). The scripts are the files clients send: a script is a folder
// Scripts/<kind>/<name>/ (a project's under Projects/<id>/<kind>/<name>/) in the stand-in's
// work directory holding root.json; the main IVR script's name is kept in memory. A service
// script is "started" when its file is there (no script engine runs it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.TaskManagerSpace;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		private static string ScriptKindDir(EScriptType type)
		{
			switch (type)
			{
				case EScriptType.IVR: return "IVR";
				case EScriptType.Talk: return "Talk";
				case EScriptType.SVC: return "SVC";
			}
			return type.ToString();
		}

		private static string ScriptRelDir(EScriptType type, Guid projectid, string name)
		{
			string root = projectid == Guid.Empty ? "Scripts" : Path.Combine("Projects", projectid.ToString());
			return Path.Combine(root, ScriptKindDir(type), name);
		}

		private CScriptInfo ScriptInfoOf(EScriptType type, Guid projectid, string name)
		{
			string rel = Path.Combine(ScriptRelDir(type, projectid, name), "root.json");
			string abs = FilesPath(rel, true);
			if (!File.Exists(abs)) return null;
			CScriptInfo si = new CScriptInfo();
			si.Name = name;
			si.Type = type;
			si.ProjectId = projectid;
			si.ServerPath = rel;
			si.ServerMD5 = FileOperator.GetFileMD5(abs);
			si.ServerModified = File.GetLastWriteTime(abs);
			si.IsMain = type == EScriptType.IVR && projectid == Guid.Empty && string.Equals(Server.MainIVRScript, name, StringComparison.OrdinalIgnoreCase);
			return si;
		}

		/// <summary>A project's scripts are the folders under Projects/<id>/<kind>/ (as the projects list counts them).</summary>
		private List<TaskProject> WithScripts(List<TaskProject> projects)
		{
			foreach (TaskProject p in projects)
			{
				List<string>[] names = { p.IvrScripts = new List<string>(), p.DialogScripts = new List<string>(), p.ServiceScripts = new List<string>() };
				EScriptType[] types = { EScriptType.IVR, EScriptType.Talk, EScriptType.SVC };
				for (int i = 0; i < types.Length; i++)
				{
					string dir = FilesPath(Path.Combine("Projects", p.Id.ToString(), ScriptKindDir(types[i])), true);
					if (Directory.Exists(dir)) foreach (string d in Directory.GetDirectories(dir)) names[i].Add(Path.GetFileName(d));
				}
			}
			return projects;
		}

		public ArrayList GetServerScriptInfoObjectsAll()
		{
			RequireLogin();
			ArrayList l = new ArrayList();
			foreach (EScriptType type in new EScriptType[] { EScriptType.IVR, EScriptType.Talk, EScriptType.SVC })
			{
				string dir = FilesPath(Path.Combine("Scripts", ScriptKindDir(type)), true);
				if (!Directory.Exists(dir)) continue;
				foreach (string d in Directory.GetDirectories(dir))
				{
					CScriptInfo si = ScriptInfoOf(type, Guid.Empty, Path.GetFileName(d));
					if (si != null) l.Add(si);
				}
			}
			return l;
		}

		/// <summary>The names of the kept scripts of a kind (not a project's).</summary>
		private ArrayList ScriptNames(EScriptType type)
		{
			ArrayList l = new ArrayList();
			foreach (CScriptInfo si in GetServerScriptInfoObjectsAll()) if (si.Type == type) l.Add(si.Name);
			return l;
		}

		public CScriptInfo GetServerScriptInfo(EScriptType type, Guid projectid, string name)
		{
			RequireLogin();
			return ScriptInfoOf(type, projectid, name);
		}

		public bool Script_Save(EScriptType type, Guid projectid, string name, bool update)
		{
			RequireLogin();
			return ScriptInfoOf(type, projectid, name) != null;
		}

		public bool Script_Delete(EScriptType type, Guid projectid, string name)
		{
			RequireLogin();
			string dir = FilesPath(ScriptRelDir(type, projectid, name), true);
			if (!Directory.Exists(dir)) return false;
			Directory.Delete(dir, true);
			if (type == EScriptType.IVR && string.Equals(Server.MainIVRScript, name, StringComparison.OrdinalIgnoreCase))
				Server.MainIVRScript = "";
			return true;
		}

		public bool IVRSetMainScriptName(string name)
		{
			RequireLogin();
			if (!string.IsNullOrEmpty(name) && ScriptInfoOf(EScriptType.IVR, Guid.Empty, name) == null) return false;
			Server.MainIVRScript = name ?? "";
			return true;
		}

		public bool SvcScript_StartAsync(string name, Guid idtask, string iduser, ref int errnum)
		{
			RequireLogin();
			errnum = ScriptInfoOf(EScriptType.SVC, Guid.Empty, name) == null ? 1 : 0;
			return errnum == 0;
		}

		public bool Files_Exists(string path, bool isrelative)
		{
			return File.Exists(FilesPath(path, isrelative));
		}

		/// <summary>Keeps a file a client sends (a part at a time).</summary>
		public bool Files_UploadPart(string path, bool isrelative, int offset, byte[] data)
		{
			RequireLogin();
			string p = FilesPath(path, isrelative);
			string dir = Path.GetDirectoryName(p);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			using (FileStream fs = new FileStream(p, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
			{
				fs.Seek(offset, SeekOrigin.Begin);
				if (data != null) fs.Write(data, 0, data.Length);
			}
			return true;
		}

		/// <summary>A plugin on the server says what its form takes and gives: the stand-in runs no plugins.</summary>
		public bool Plugin_GetFormParameters(Guid idmodule, string formkey, ref string xmlinput, ref string xmloutput)
		{
			RequireLogin();
			return false;
		}

		/// <summary>The stand-in is joined to no WebCRM.</summary>
		public CWebCrmFormInfoCollection Admin_WebCrmForm_GetAll()
		{
			RequireLogin();
			return null;
		}

		public CWebCrmMethodInfoCollection Admin_WebCrmMethod_GetAll()
		{
			RequireLogin();
			return null;
		}

		public string Admin_WebCrm_GetName()
		{
			RequireLogin();
			return null;
		}

		public string Admin_WebCrm_GetVersion()
		{
			RequireLogin();
			return null;
		}

		public ArrayList Admin_WebCrmDynamicItems_GetAll()
		{
			RequireLogin();
			return null;
		}

		/// <summary>A plugin on the server lists its forms: the stand-in runs no plugins.</summary>
		public bool Plugin_GetForms(Guid idmodule, ref string xmlforms)
		{
			RequireLogin();
			return false;
		}

	}

	public partial class StandInServer
	{
		/// <summary>The name of the main IVR script ("" for none).</summary>
		public string MainIVRScript = "";
	}
}
