using System;
using lanvaria.Objects;
using System.Windows.Forms;
using lanvaria;
using lanvaria.SrvLib;
using galriTra;
using lanvaria.BaseLib;


namespace galriTra.Admin.Numbers.Sub
{
    /// <summary>
    /// Static cache of server data for the numbers module, shared by every control; nothing here
    /// locks, so refreshes and reads must stay on one thread.
    /// </summary>
    public class StaticWhare
    {
        /// <summary>
        /// Замер очередной загрузки
        /// </summary>
        public static void RefreshCollections()
        {
            // Список пользователей
            cUsers = ClientStatic.CP.Admin_UserGroup_GetUsersDBInGS();
            // Список групп
            cGroups = ClientStatic.CP.Admin_UserGroup_GetGroupsDBInGS();
            // Внутренние номера
            ClientStatic.CP.Admin_Numbers_GetAll(ref cNumbers);
            // Внутренние физические линии
            cIntLines = ClientStatic.CP.Admin_LinesInt_GetAll();
            // Потоки без привязки к линиям
            cIntStreams = ClientStatic.CP.Admin_LineStream_GetAll_woLines();
            // Отметки
            m_IsLoaded = true;
            // Environment.TickCount wraps to negative after about 24.9 days; casting to uint keeps
            // elapsed-time subtraction correct across the wrap, e.g. 5 - 4294967291 gives 10 in
            // unsigned arithmetic.
            RefreshTick = (uint)Environment.TickCount;
        }
        /// <summary>
        /// Список пользователей
        /// </summary>
        public static GuidStringItemCollection cUsers = new GuidStringItemCollection();
        /// <summary>
        /// Список групп
        /// </summary>
        public static GuidStringItemCollection cGroups = new GuidStringItemCollection();
        /// <summary>
        /// Номера
        /// </summary>
        public static NumberPlanCollection cNumbers = new NumberPlanCollection();
        /// <summary>
        /// Линии, имеющие отношения к номерам
        /// </summary>
        public static IntLineItemCollection cIntLines = null;
        /// <summary>
        /// Потоки, имеющие отношения к номерам
        /// </summary>
        public static LineStreamCollection cIntStreams = null;
        /// <summary>
        /// Тик с момента последнего обновления данных
        /// </summary>
        public static UInt32 RefreshTick = 0;
        /// <summary>
        /// Свойства группы
        /// </summary>
        public static GuidStringItemCollection GetDepartments()
        {
            // Returns the live shared collection, not a copy, so changes by a caller show up for
            // everyone until the next refresh replaces it.
            return cGroups;
        }
        /// <summary>
        /// Becomes true only after every fetch in RefreshCollections returns; an exception partway
        /// leaves it false.
        /// </summary>
        private static bool m_IsLoaded = false;
        public static bool IsLoaded { get { return m_IsLoaded; } }
    }
}
