/*
 * Keeps one shared, process-wide cache of the admin lists: users, groups, numbers, internal lines
 * and line streams. RefreshCollections loads all of them together from ClientStatic.CP. IsLoaded
 * and RefreshTick report whether a load has finished and when.
 */
using System;
using lanvaria.Objects;

namespace galriTra.Admin.Numbers.Sub
{
	public class StaticWhare
	{
		#region Статические данные
		public static GuidStringItemCollection	cUsers = new GuidStringItemCollection();
		public static GuidStringItemCollection	cGroups = new GuidStringItemCollection();
		public static NumberPlanCollection		cNumbers = new NumberPlanCollection();
		/// <summary>
		/// This and cIntStreams stay null until the first RefreshCollections call, while the three
		/// collections above start out empty.
		/// </summary>
		public static IntLineItemCollection		cIntLines = null;
        public static LineStreamCollection      cIntStreams = null;
		public static uint						RefreshTick = 0;

		private static bool m_IsLoaded = false;

		public static void RefreshCollections()
		{
			cUsers = ClientStatic.CP.Admin_UserGroup_GetUsersDBInGS();
			cGroups = ClientStatic.CP.Admin_UserGroup_GetGroupsDBInGS();
            ClientStatic.CP.Admin_Numbers_GetAll(ref cNumbers);
			cNumbers.Sort();
            cIntLines = ClientStatic.CP.Admin_LinesInt_GetAll();
            cIntStreams = ClientStatic.CP.Admin_LineStream_GetAll_woLines();
			// This flag is set only after all five server calls return, so if any call throws,
			// IsLoaded keeps its earlier value.
			m_IsLoaded = true;
			RefreshTick = (uint)Environment.TickCount;
		}

		public static GuidStringItemCollection GetDepartments()
		{
			return cGroups;
		}
		#endregion

		#region Свойства
		public static bool IsLoaded
		{
			get { return m_IsLoaded; }
		}
		#endregion
	}
}
