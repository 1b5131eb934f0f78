namespace lanvaria.Objects
{
    public enum ESQLDirection
    {
        /// <summary>
        /// Undefined is 0.
        /// </summary>
        Undefined,
        SQLServerSelf,
        SQLServerOther,
        OLE,
        Oracle,
        Odbc,

        // The names the script editor's connection dialog (018 DBConnectionForm) gives them:
        // ADO is the .NET SqlClient connection to another SQL server.
        ADO = SQLServerOther,
        ORACLE = Oracle,
        ODBC = Odbc,
    }
}
