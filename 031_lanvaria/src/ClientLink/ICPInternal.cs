using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>
	/// The client's interface to the telephony server (ClientStatic.CP). Every method is a call of
	/// the server's method of the same name; the signatures are the ones the client's calls imply.
	/// </summary>
	public partial interface ICPInternal
	{
		#region session
		/// <summary>
		/// Logs in. Returns 0 when the server accepts the login and fills user, workplace and
		/// data; otherwise a refusal code (1 unknown login or wrong password, 2 empty login) and
		/// the three stay as they were.
		/// </summary>
		int Login(ELoginMode mode, string login, string password, string domain, string terminaladdress,
			ref CUser user, ref CWorkPlace workplace, ref LoginData data);
		void Logoff();
		string AfterLoginMsg();
		#endregion

		#region server events
		object Callback_GetMessage();
		void Callback_Exit();
		void Callback_HandleEvent(EMessageFromServerToClient type);
		void Callback_UnhandleEvent(EMessageFromServerToClient type);
		#endregion

		#region licence and system
		LXmlFile License_GetInfoFull();
		bool System_CheckIsIxtanix();
		/// <summary>1 when the licence agreement is accepted.</summary>
		int System_CheckLicenseAgreement();
		string System_GetLicenseAgreementText();
		void System_SetLicenseAgree();
		/// <summary>Takes the licence edit lock; false, with the user who holds it, when taken.</summary>
		bool System_LicKey_EditStart(ref string user);
		void System_LicKey_EditStop();
		/// <summary>More than 0 when the server's licence file needs activation.</summary>
		int System_CheckLicFile();
		#endregion

		#region users and messaging
		GuidStringItemCollection Info_GetAllUsersGS();
		ArrayList Messaging_GetHistory(Guid iduser, DateTime from, DateTime to, string text);
		string Messaging_GetUserName(Guid iduser);
		/// <summary>Sends a message to the user; returns it as the server keeps it.</summary>
		CUserMessage Messaging_SendMessage(Guid iduser, string text);
		string User_GetReservedTaskName();
		#endregion

		#region server files
		bool HDD_FileExists(string path);
		void HDD_GetDirectories(string path, ref ArrayList dirs, ref Hashtable attrs, bool withfiles, bool withattrs, string filter);
		ArrayList HDD_GetFiles(string path, string filter);
		void HDD_GetLogicalDrives(ref ArrayList drives, ref Hashtable isfolders);
		string HDD_GetApplicationStartupPath();
		string HDD_GetApplicationWorkDirectory();
		string HDD_GetServerHostName();
		bool Files_Delete(string path, bool isrelative);
		CDirInfo Files_ShowDirectory(string path, bool isrelative, bool showfiles, bool showdirs, string searchpattern);
		CFileData IncomingFiles_DownloadFileFromChain(Guid idchain, string filename, string md5);
		#endregion

		#region scripts and plugins
		ArrayList GetServerIVRNames();
		ArrayList GetServerTalkNames();
		ArrayList GetServerSvcNames();
		ArrayList Plugin_GetArchivesInfo();
		ArrayList Plugin_GetArchiveFiles(ArrayList archives);
		#endregion

		#region logs
		/// <summary>Answers the server's LogObtain request idrequest: the file read, or the error.</summary>
		void Log_ObtainResult(Guid idrequest, string filename, DateTime lastwritetime, byte[] data, string error);
		#endregion

		#region video conference
		bool FaceTime_Connect(Guid idconf, out string error, out IPEndPoint[] addresses, out Guid key);
		void FaceTime_SendMessage(Guid idconf, string message);
		#endregion
	}
}
