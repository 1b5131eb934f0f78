using System;
using System.Collections;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>The server calls of the administration's users, roles, rights and office map (013 Users, Rights, Workplaces; 047).</summary>
	public partial interface ICPInternal
	{
		#region users
		CUser Admin_UserGroup_GetUserDB(Guid id);
		void Admin_UserGroup_User_Save(CUser user);
		void Admin_UserGroup_User_Delete(Guid id);
		/// <summary>The numbers of the number plan that ring each user: user id to an ArrayList of the numbers.</summary>
		Hashtable Admin_Numbers_GetUserNumbers();
		CUserPhotoImage Admin_GetUserPhotoImage(Guid iduser);
		void Admin_SetUserPhotoImage(CUserPhotoImage image);
		/// <summary>A new file name in the server's temporary folder.</summary>
		string Files_GetTempFilePath();
		/// <summary>Writes data at offset of the server's file (a new file at offset 0).</summary>
		void UploadFileToServerNoDT(string path, bool isrelative, int offset, byte[] data);
		#endregion

		#region roles
		/// <summary>The rights (CRoleRight2) roles may set.</summary>
		ArrayList AdminRoles_GetAllRights();
		/// <summary>The roles (CRole2), linked to their base roles; withusercount counts the users of each.</summary>
		ArrayList AdminRoles_LoadRoles(bool withusercount);
		void AdminRole_SaveRole(CRole2 role);
		void AdminRole_RemoveRole(CRole2 role);
		/// <summary>Gives the user its roles, and its own rights: granted and denied (ids of CRoleRight2).</summary>
		void AdminRoles_SaveUserRoles(CUser user, ArrayList checkedrights, ArrayList uncheckedrights);
		#endregion
		#region rights (who controls whom, lines, the outgoing line order)
		/// <summary>The users (CUserSimple) with their departments.</summary>
		ArrayList Admin_UserGroup_GetUserNamesAndGroupsDB();
		/// <summary>Controller id to an ArrayList of the ids of the users it controls.</summary>
		Hashtable Admin_UserGroup_GetUsersControlsDB();
		/// <summary>Saves whom the users control: keyed by controller (bycontroller) or by the controlled, each with its full list.</summary>
		void Admin_UserGroup_SaveControlled(Hashtable controls, bool bycontroller);
		/// <summary>User id to an ArrayList of the ids of the lines and routes the user controls.</summary>
		Hashtable Admin_UserGroup_GetUsersLineControlsDB();
		/// <summary>Saves the lines users control: keyed by user (byuser) or by line, each with its full list.</summary>
		void Admin_UserControlledLines_SaveHashes(Hashtable controls, bool byuser);
		/// <summary>The order of the external lines for each user's outgoing calls (user to lines) and its inverse (line to users).</summary>
		void Admin_UserExtLineSequence_GetHashes(ref Hashtable users, ref Hashtable lines);
		void Admin_UserExtLineSequence_SaveHashes(Hashtable users);
		#endregion
		#region the office network map (013 Workplaces)
		/// <summary>Takes the server's lock of an editor (of the map: "WP") for this session; false while another session holds it.</summary>
		bool Admin_SetMonopoly(string what);
		void Admin_ClearMonopoly(string what);
		/// <summary>The map as saved (its XML), or null.</summary>
		byte[] Admin_LoadWPStreamArray();
		/// <summary>Saves the map; null, or the errors of storing it, applying it on the server and preparing its data.</summary>
		Exception[] Admin_SaveWPStreamArray(byte[] data);
		/// <summary>The IP settings of the gates, streams and phones (XML by their ids).</summary>
		string Admin_WP_GetIPStreamConfig();
		/// <summary>A value of the server's configuration, or null.</summary>
		object System_GetServerConfigurationValue(string name);
		GuidStringItemCollection Info_GetAllGroupsGS_DB();
		/// <summary>The lines of the server named so (with its number and address); the lines come back.</summary>
		EReturnCode Admin_Lines_Update(ref ExtLineItemCollection extlines, ref IntLineItemCollection intlines, Guid idserver, string name, int number, string address);
		/// <summary>Starts a test ring of a phone's line (channel: the line's HAL channel) for seconds.</summary>
		ETestModeResult Admin_OfficeMap_TestMode_Start(Guid idline, object channel, int seconds);
		void Admin_OfficeMap_TestMode_Ring(Guid idline, object channel);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region users
		public CUser Admin_UserGroup_GetUserDB(Guid id)
		{
			return (CUser)Exec("Admin_UserGroup_GetUserDB", new object[] { id });
		}

		public void Admin_UserGroup_User_Save(CUser user)
		{
			Exec("Admin_UserGroup_User_Save", new object[] { user });
		}

		public void Admin_UserGroup_User_Delete(Guid id)
		{
			Exec("Admin_UserGroup_User_Delete", new object[] { id });
		}

		public Hashtable Admin_Numbers_GetUserNumbers()
		{
			return (Hashtable)Exec("Admin_Numbers_GetUserNumbers", new object[] { });
		}

		public CUserPhotoImage Admin_GetUserPhotoImage(Guid iduser)
		{
			return (CUserPhotoImage)Exec("Admin_GetUserPhotoImage", new object[] { iduser });
		}

		public void Admin_SetUserPhotoImage(CUserPhotoImage image)
		{
			Exec("Admin_SetUserPhotoImage", new object[] { image });
		}

		public string Files_GetTempFilePath()
		{
			return (string)Exec("Files_GetTempFilePath", new object[] { });
		}

		public void UploadFileToServerNoDT(string path, bool isrelative, int offset, byte[] data)
		{
			Exec("UploadFileToServerNoDT", new object[] { path, isrelative, offset, data });
		}
		#endregion

		#region roles
		public ArrayList AdminRoles_GetAllRights()
		{
			return (ArrayList)Exec("AdminRoles_GetAllRights", new object[] { });
		}

		public ArrayList AdminRoles_LoadRoles(bool withusercount)
		{
			return (ArrayList)Exec("AdminRoles_LoadRoles", new object[] { withusercount });
		}

		public void AdminRole_SaveRole(CRole2 role)
		{
			Exec("AdminRole_SaveRole", new object[] { role });
		}

		public void AdminRole_RemoveRole(CRole2 role)
		{
			Exec("AdminRole_RemoveRole", new object[] { role });
		}

		public void AdminRoles_SaveUserRoles(CUser user, ArrayList checkedrights, ArrayList uncheckedrights)
		{
			Exec("AdminRoles_SaveUserRoles", new object[] { user, checkedrights, uncheckedrights });
		}
		#endregion
			#region rights (who controls whom, lines, the outgoing line order)
		public ArrayList Admin_UserGroup_GetUserNamesAndGroupsDB()
		{
			return (ArrayList)Exec("Admin_UserGroup_GetUserNamesAndGroupsDB", new object[] { });
		}

		public Hashtable Admin_UserGroup_GetUsersControlsDB()
		{
			return (Hashtable)Exec("Admin_UserGroup_GetUsersControlsDB", new object[] { });
		}

		public void Admin_UserGroup_SaveControlled(Hashtable controls, bool bycontroller)
		{
			Exec("Admin_UserGroup_SaveControlled", new object[] { controls, bycontroller });
		}

		public Hashtable Admin_UserGroup_GetUsersLineControlsDB()
		{
			return (Hashtable)Exec("Admin_UserGroup_GetUsersLineControlsDB", new object[] { });
		}

		public void Admin_UserControlledLines_SaveHashes(Hashtable controls, bool byuser)
		{
			Exec("Admin_UserControlledLines_SaveHashes", new object[] { controls, byuser });
		}

		public void Admin_UserExtLineSequence_GetHashes(ref Hashtable users, ref Hashtable lines)
		{
			object[] args = new object[] { users, lines };
			Exec("Admin_UserExtLineSequence_GetHashes", args);
			users = (Hashtable)args[0];
			lines = (Hashtable)args[1];
		}

		public void Admin_UserExtLineSequence_SaveHashes(Hashtable users)
		{
			Exec("Admin_UserExtLineSequence_SaveHashes", new object[] { users });
		}
		#endregion
			#region the office network map (013 Workplaces)
		public bool Admin_SetMonopoly(string what)
		{
			return (bool)Exec("Admin_SetMonopoly", new object[] { what });
		}

		public void Admin_ClearMonopoly(string what)
		{
			Exec("Admin_ClearMonopoly", new object[] { what });
		}

		public byte[] Admin_LoadWPStreamArray()
		{
			return (byte[])Exec("Admin_LoadWPStreamArray", new object[] { });
		}

		public Exception[] Admin_SaveWPStreamArray(byte[] data)
		{
			return (Exception[])Exec("Admin_SaveWPStreamArray", new object[] { data });
		}

		public string Admin_WP_GetIPStreamConfig()
		{
			return (string)Exec("Admin_WP_GetIPStreamConfig", new object[] { });
		}

		public object System_GetServerConfigurationValue(string name)
		{
			return Exec("System_GetServerConfigurationValue", new object[] { name });
		}

		public GuidStringItemCollection Info_GetAllGroupsGS_DB()
		{
			return (GuidStringItemCollection)Exec("Info_GetAllGroupsGS_DB", new object[] { });
		}

		public EReturnCode Admin_Lines_Update(ref ExtLineItemCollection extlines, ref IntLineItemCollection intlines, Guid idserver, string name, int number, string address)
		{
			object[] args = new object[] { extlines, intlines, idserver, name, number, address };
			EReturnCode res = (EReturnCode)Exec("Admin_Lines_Update", args);
			extlines = (ExtLineItemCollection)args[0];
			intlines = (IntLineItemCollection)args[1];
			return res;
		}

		public ETestModeResult Admin_OfficeMap_TestMode_Start(Guid idline, object channel, int seconds)
		{
			return (ETestModeResult)Exec("Admin_OfficeMap_TestMode_Start", new object[] { idline, channel, seconds });
		}

		public void Admin_OfficeMap_TestMode_Ring(Guid idline, object channel)
		{
			Exec("Admin_OfficeMap_TestMode_Ring", new object[] { idline, channel });
		}
		#endregion
	}
}
