using System;
using System.Collections;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;

namespace lanvaria.Service
{
	/// <summary>The server calls of the script editor (018 ScriptRedactors): the server's scripts, the main IVR script, starting a service script.</summary>
	public partial interface ICPInternal
	{
		#region scripts
		/// <summary>The scripts on the server (CScriptInfo).</summary>
		ArrayList GetServerScriptInfoObjectsAll();
		/// <summary>A script on the server (null when there is none of that name).</summary>
		CScriptInfo GetServerScriptInfo(EScriptType type, Guid projectid, string name);
		/// <summary>Tells the server a script's files were sent (update: it was there before).</summary>
		bool Script_Save(EScriptType type, Guid projectid, string name, bool update);
		bool Script_Delete(EScriptType type, Guid projectid, string name);
		/// <summary>Makes an IVR script the main one ("" for none).</summary>
		bool IVRSetMainScriptName(string name);
		/// <summary>Starts a service script; errnum tells why it did not start.</summary>
		bool SvcScript_StartAsync(string name, Guid idtask, string iduser, ref int errnum);
		bool Files_Exists(string path, bool isrelative);
		bool Files_DirectoryExists(string path, bool isrelative);
		string Files_GetMD5(string path, bool isrelative);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region scripts
		public ArrayList GetServerScriptInfoObjectsAll()
		{
			return (ArrayList)Exec("GetServerScriptInfoObjectsAll", new object[] { });
		}

		public CScriptInfo GetServerScriptInfo(EScriptType type, Guid projectid, string name)
		{
			return (CScriptInfo)Exec("GetServerScriptInfo", new object[] { type, projectid, name });
		}

		public bool Script_Save(EScriptType type, Guid projectid, string name, bool update)
		{
			return (bool)Exec("Script_Save", new object[] { type, projectid, name, update });
		}

		public bool Script_Delete(EScriptType type, Guid projectid, string name)
		{
			return (bool)Exec("Script_Delete", new object[] { type, projectid, name });
		}

		public bool IVRSetMainScriptName(string name)
		{
			return (bool)Exec("IVRSetMainScriptName", new object[] { name });
		}

		public bool SvcScript_StartAsync(string name, Guid idtask, string iduser, ref int errnum)
		{
			object[] args = new object[] { name, idtask, iduser, errnum };
			bool ret = (bool)Exec("SvcScript_StartAsync", args);
			errnum = (int)args[3];
			return ret;
		}

		public bool Files_Exists(string path, bool isrelative)
		{
			return (bool)Exec("Files_Exists", new object[] { path, isrelative });
		}
		#endregion
	}
}
