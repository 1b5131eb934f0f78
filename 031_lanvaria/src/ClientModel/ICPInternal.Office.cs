using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>The server calls of the Office screens (005, 060, 061, 066, 067).</summary>
	public partial interface ICPInternal
	{
		#region staff board
		/// <summary>The departments (the groups of users).</summary>
		GuidStringItemCollection Info_GetAllGroupsGS();
		/// <summary>The objects of the staff board: the users' numbers with department and presence state.</summary>
		ObjectPersonalItemCollection OfficePersonal_GetObjects();
		/// <summary>Narrows the state events this client gets to the numbers of the filter (null: all); true when set.</summary>
		bool OfficePersonal_SetFilter(Hashtable filter);
		#endregion

		#region clients
		/// <summary>The clients the user sees (his own and the common ones), all groups and contact types.</summary>
		void OfficeClients_Clients_GetAllForUser(ref ClientCollection clients, ref ClientGroupCollection groups, ref ClientContactTypeCollection contacttypes);
		void OfficeClients_Clients_Save(CClientInfo client);
		void OfficeClients_Clients_Delete(ArrayList ids);
		ClientGroupCollection OfficeClients_Group_GetAll();
		void OfficeClients_Group_Save(CClientGroupInfo group);
		void OfficeClients_Group_Delete(ArrayList ids);
		ClientContactTypeCollection OfficeClients_ContactType_GetAll();
		void OfficeClients_ContactType_Save(CClientContactType type);
		void OfficeClients_ContactTypes_Delete(ArrayList ids);
		/// <summary>The calls with the client's numbers, by the filter, as a table (TimeStart, Direction, Length, OperatorStr, IsRecorded…).</summary>
		void OfficeClients_GetJournal(Guid idclient, IStatFilter filter, ref DataSet journal);
		ClientHistoryCollection OfficeClients_History_GetAllForClient(Guid idclient, DateTime start, DateTime stop);
		void OfficeClients_History_Add(CClientHistoryString note);
		void OfficeClients_History_Delete(ArrayList ids);
		/// <summary>Invites numbers to a conference (an "invite" document).</summary>
		void Conf_Invite(string xml);
		#endregion

		#region forwarding
		/// <summary>The user's forwarding rules (CRedirectRule).</summary>
		ArrayList Redirect_GetAll();
		void Redirect_SaveRule(CRedirectRule rule);
		void Redirect_SetEnabled(Guid idrule, bool enabled);
		void Redirect_DeleteRules(ArrayList ids);
		/// <summary>All users (CUserSimple) and the departments with their users (CGroupSimple).</summary>
		void Info_GetAllUsersAndGroupsSimple(ref ArrayList users, ref ArrayList groups);
		#endregion

		#region notifications log (cabinet)
		/// <summary>The user's logged notices on the days from datestart to datestop, at times of day from timestart to timestop, of the type (0: any), from the sender ("": any), with the text.</summary>
		CNotifyLogRecordItemCollection NotifyLog_GetDataByParams(DateTime datestart, DateTime datestop, DateTime timestart, DateTime timestop, ENotifyLogType type, string sender, string text);
		void NotifyLog_DeleteItems(ArrayList ids);
		#endregion

		#region scheduler
		/// <summary>The tasks of the user and of the users the user controls.</summary>
		CScheduleTaskCollection OfficeScheduler_GetTasksByUser();
		void OfficeScheduler_TaskSave(CScheduleTask task);
		/// <summary>The ids (Guid) of the users the user controls (with the user, when withself).</summary>
		ArrayList Admin_UserGroup_GetUsersControlsDB(Guid iduser, bool withself);
		#endregion
	}

	public partial class SCProvider_B
	{
		#region staff board
		public GuidStringItemCollection Info_GetAllGroupsGS()
		{
			return (GuidStringItemCollection)Exec("Info_GetAllGroupsGS", new object[] { });
		}

		public ObjectPersonalItemCollection OfficePersonal_GetObjects()
		{
			return (ObjectPersonalItemCollection)Exec("OfficePersonal_GetObjects", new object[] { });
		}

		public bool OfficePersonal_SetFilter(Hashtable filter)
		{
			return (bool)Exec("OfficePersonal_SetFilter", new object[] { filter });
		}
		#endregion

		#region clients
		public void OfficeClients_Clients_GetAllForUser(ref ClientCollection clients, ref ClientGroupCollection groups, ref ClientContactTypeCollection contacttypes)
		{
			object[] args = new object[] { clients, groups, contacttypes };
			Exec("OfficeClients_Clients_GetAllForUser", args);
			clients = (ClientCollection)args[0];
			groups = (ClientGroupCollection)args[1];
			contacttypes = (ClientContactTypeCollection)args[2];
		}

		public void OfficeClients_Clients_Save(CClientInfo client)
		{
			Exec("OfficeClients_Clients_Save", new object[] { client });
		}

		public void OfficeClients_Clients_Delete(ArrayList ids)
		{
			Exec("OfficeClients_Clients_Delete", new object[] { ids });
		}

		public ClientGroupCollection OfficeClients_Group_GetAll()
		{
			return (ClientGroupCollection)Exec("OfficeClients_Group_GetAll", new object[] { });
		}

		public void OfficeClients_Group_Save(CClientGroupInfo group)
		{
			Exec("OfficeClients_Group_Save", new object[] { group });
		}

		public void OfficeClients_Group_Delete(ArrayList ids)
		{
			Exec("OfficeClients_Group_Delete", new object[] { ids });
		}

		public ClientContactTypeCollection OfficeClients_ContactType_GetAll()
		{
			return (ClientContactTypeCollection)Exec("OfficeClients_ContactType_GetAll", new object[] { });
		}

		public void OfficeClients_ContactType_Save(CClientContactType type)
		{
			Exec("OfficeClients_ContactType_Save", new object[] { type });
		}

		public void OfficeClients_ContactTypes_Delete(ArrayList ids)
		{
			Exec("OfficeClients_ContactTypes_Delete", new object[] { ids });
		}

		public void OfficeClients_GetJournal(Guid idclient, IStatFilter filter, ref DataSet journal)
		{
			object[] args = new object[] { idclient, filter, journal };
			Exec("OfficeClients_GetJournal", args);
			journal = (DataSet)args[2];
		}

		public ClientHistoryCollection OfficeClients_History_GetAllForClient(Guid idclient, DateTime start, DateTime stop)
		{
			return (ClientHistoryCollection)Exec("OfficeClients_History_GetAllForClient", new object[] { idclient, start, stop });
		}

		public void OfficeClients_History_Add(CClientHistoryString note)
		{
			Exec("OfficeClients_History_Add", new object[] { note });
		}

		public void OfficeClients_History_Delete(ArrayList ids)
		{
			Exec("OfficeClients_History_Delete", new object[] { ids });
		}

		public void Conf_Invite(string xml)
		{
			Exec("Conf_Invite", new object[] { xml });
		}
		#endregion

		#region forwarding
		public ArrayList Redirect_GetAll()
		{
			return (ArrayList)Exec("Redirect_GetAll", new object[] { });
		}

		public void Redirect_SaveRule(CRedirectRule rule)
		{
			Exec("Redirect_SaveRule", new object[] { rule });
		}

		public void Redirect_SetEnabled(Guid idrule, bool enabled)
		{
			Exec("Redirect_SetEnabled", new object[] { idrule, enabled });
		}

		public void Redirect_DeleteRules(ArrayList ids)
		{
			Exec("Redirect_DeleteRules", new object[] { ids });
		}

		public void Info_GetAllUsersAndGroupsSimple(ref ArrayList users, ref ArrayList groups)
		{
			object[] args = new object[] { users, groups };
			Exec("Info_GetAllUsersAndGroupsSimple", args);
			users = (ArrayList)args[0];
			groups = (ArrayList)args[1];
		}
		#endregion

		#region notifications log (cabinet)
		public CNotifyLogRecordItemCollection NotifyLog_GetDataByParams(DateTime datestart, DateTime datestop, DateTime timestart, DateTime timestop, ENotifyLogType type, string sender, string text)
		{
			return (CNotifyLogRecordItemCollection)Exec("NotifyLog_GetDataByParams", new object[] { datestart, datestop, timestart, timestop, type, sender, text });
		}

		public void NotifyLog_DeleteItems(ArrayList ids)
		{
			Exec("NotifyLog_DeleteItems", new object[] { ids });
		}
		#endregion

		#region scheduler
		public CScheduleTaskCollection OfficeScheduler_GetTasksByUser()
		{
			return (CScheduleTaskCollection)Exec("OfficeScheduler_GetTasksByUser", new object[] { });
		}

		public void OfficeScheduler_TaskSave(CScheduleTask task)
		{
			Exec("OfficeScheduler_TaskSave", new object[] { task });
		}

		public ArrayList Admin_UserGroup_GetUsersControlsDB(Guid iduser, bool withself)
		{
			return (ArrayList)Exec("Admin_UserGroup_GetUsersControlsDB", new object[] { iduser, withself });
		}
		#endregion
	}
}
