namespace lanvaria.Objects
{
    public enum ETaskListType
    {
        /// <summary>
        /// The values start at 1.
        /// </summary>
        Local = 1,
        ExtTable = 2,
        ExtQuery = 3,
        AutoTask = 4,
        LocalTable = 5,
        LocalQuery = 6,
        /// <summary>A list joined to a table of its own in the lists' database.</summary>
        TableJoin = 7,
        /// <summary>A list whose rows come from a query and are exchanged with a table.</summary>
        Exchange = 8,
        /// <summary>A list of rows both typed in and loaded from a table.</summary>
        Mix = 9,

        // The names the call-centre screens use for the same kinds.
        Normal = Local,
        TableLocal = LocalTable,
        Remote = ExtTable,
        TableExternal = ExtTable,
        OdbcTable = ExtTable,
        Query = ExtQuery,
        OdbcSql = ExtQuery,
    }
}
