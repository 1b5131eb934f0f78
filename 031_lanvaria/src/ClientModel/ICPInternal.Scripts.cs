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
		/// <summary>Writes a part of a file on the server at offset (offset 0 starts the file anew).</summary>
		bool Files_UploadPart(string path, bool isrelative, int offset, byte[] data);
		/// <summary>Reads count bytes of a file on the server from offset (null when there is no such file).</summary>
		void DownloadFileFromLiveUpdateNoDT(string path, bool isrelative, int offset, int count, ref byte[] data);
		/// <summary>The parameters a plugin module's form takes and gives (XML), asked of a plugin on the server.</summary>
		bool Plugin_GetFormParameters(Guid idmodule, string formkey, ref string xmlinput, ref string xmloutput);
		/// <summary>The forms and methods of the WebCRM the server is joined to (null when it is joined to none).</summary>
		CWebCrmFormInfoCollection Admin_WebCrmForm_GetAll();
		CWebCrmMethodInfoCollection Admin_WebCrmMethod_GetAll();
		/// <summary>The forms of a plugin module on the server (XML), asked of the plugin.</summary>
		bool Plugin_GetForms(Guid idmodule, out string xmlforms);
		/// <summary>The name and version of the WebCRM the server is joined to (null when none).</summary>
		string Admin_WebCrm_GetName();
		string Admin_WebCrm_GetVersion();
		/// <summary>The WebCRM's forms and methods a script can run (IWebCrmItemInfo; null when none).</summary>
		ArrayList Admin_WebCrmDynamicItems_GetAll();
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

		public bool Files_UploadPart(string path, bool isrelative, int offset, byte[] data)
		{
			return (bool)Exec("Files_UploadPart", new object[] { path, isrelative, offset, data });
		}

		public bool Plugin_GetFormParameters(Guid idmodule, string formkey, ref string xmlinput, ref string xmloutput)
		{
			object[] args = new object[] { idmodule, formkey, xmlinput, xmloutput };
			bool ret = (bool)Exec("Plugin_GetFormParameters", args);
			xmlinput = (string)args[2];
			xmloutput = (string)args[3];
			return ret;
		}

		public CWebCrmFormInfoCollection Admin_WebCrmForm_GetAll()
		{
			return (CWebCrmFormInfoCollection)Exec("Admin_WebCrmForm_GetAll", new object[] { });
		}

		public CWebCrmMethodInfoCollection Admin_WebCrmMethod_GetAll()
		{
			return (CWebCrmMethodInfoCollection)Exec("Admin_WebCrmMethod_GetAll", new object[] { });
		}

		public bool Plugin_GetForms(Guid idmodule, out string xmlforms)
		{
			object[] args = new object[] { idmodule, null };
			bool res = (bool)Exec("Plugin_GetForms", args);
			xmlforms = args[1] as string;
			return res;
		}

		public string Admin_WebCrm_GetName()
		{
			return (string)Exec("Admin_WebCrm_GetName", new object[] { });
		}

		public string Admin_WebCrm_GetVersion()
		{
			return (string)Exec("Admin_WebCrm_GetVersion", new object[] { });
		}

		public ArrayList Admin_WebCrmDynamicItems_GetAll()
		{
			return (ArrayList)Exec("Admin_WebCrmDynamicItems_GetAll", new object[] { });
		}
		#endregion
	}
}
