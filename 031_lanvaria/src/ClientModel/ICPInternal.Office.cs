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

		#region mobile control
		/// <summary>The mobile calls by the filter.</summary>
		MobileJournalRecordCollection MobileControl_Journal_Get(CMobileControlFilter filter);
		/// <summary>Masks of mobile numbers calls to which are denied.</summary>
		MobileMaskCollection MobileControl_MaskDenied_GetAll();
		void MobileControl_MaskDenied_Save(CMobileMask mask);
		void MobileControl_MaskDenied_Delete(Guid id);
		/// <summary>Masks of mobile numbers calls to which are allowed.</summary>
		MobileMaskCollection MobileControl_MaskFree_GetAll();
		void MobileControl_MaskFree_Save(CMobileMask mask);
		void MobileControl_MaskFree_Delete(Guid id);
		#endregion

		#region statistics
		/// <summary>The PBX's numbers (the internal numbers of the users).</summary>
		ArrayList Info_GetAllPBXNumbersInString();
		/// <summary>The calls of the filter grouped by the mode, each group's value (CDateTimeGuidStringIntFloat; lengths in seconds).</summary>
		ArrayList OfficeStat_GetData(StatFilter filter, EStatisticsViewMode mode, EStatisticsViewValue value);
		/// <summary>The calls of the filter by day (cdate) and hour (c0..c23; cbottom before, ctop after the filter's hours), with the least and greatest hour count.</summary>
		DataSet OfficeStat_GetScale(StatFilter filter, ref int min, ref int max);
		/// <summary>The calls of the filter, a row each (Id, TimeStart, ALineNum, BLineNum, Length, IsRecorded).</summary>
		DataSet OfficeStat_GetJournal(StatFilter filter);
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

		#region mobile control
		public MobileJournalRecordCollection MobileControl_Journal_Get(CMobileControlFilter filter)
		{
			return (MobileJournalRecordCollection)Exec("MobileControl_Journal_Get", new object[] { filter });
		}

		public MobileMaskCollection MobileControl_MaskDenied_GetAll()
		{
			return (MobileMaskCollection)Exec("MobileControl_MaskDenied_GetAll", new object[] { });
		}

		public void MobileControl_MaskDenied_Save(CMobileMask mask)
		{
			Exec("MobileControl_MaskDenied_Save", new object[] { mask });
		}

		public void MobileControl_MaskDenied_Delete(Guid id)
		{
			Exec("MobileControl_MaskDenied_Delete", new object[] { id });
		}

		public MobileMaskCollection MobileControl_MaskFree_GetAll()
		{
			return (MobileMaskCollection)Exec("MobileControl_MaskFree_GetAll", new object[] { });
		}

		public void MobileControl_MaskFree_Save(CMobileMask mask)
		{
			Exec("MobileControl_MaskFree_Save", new object[] { mask });
		}

		public void MobileControl_MaskFree_Delete(Guid id)
		{
			Exec("MobileControl_MaskFree_Delete", new object[] { id });
		}
		#endregion

		#region statistics
		public ArrayList Info_GetAllPBXNumbersInString()
		{
			return (ArrayList)Exec("Info_GetAllPBXNumbersInString", new object[] { });
		}

		public ArrayList OfficeStat_GetData(StatFilter filter, EStatisticsViewMode mode, EStatisticsViewValue value)
		{
			return (ArrayList)Exec("OfficeStat_GetData", new object[] { filter, mode, value });
		}

		public DataSet OfficeStat_GetScale(StatFilter filter, ref int min, ref int max)
		{
			object[] args = new object[] { filter, min, max };
			DataSet res = (DataSet)Exec("OfficeStat_GetScale", args);
			min = (int)args[1];
			max = (int)args[2];
			return res;
		}

		public DataSet OfficeStat_GetJournal(StatFilter filter)
		{
			return (DataSet)Exec("OfficeStat_GetJournal", new object[] { filter });
		}
		#endregion
	}
}
