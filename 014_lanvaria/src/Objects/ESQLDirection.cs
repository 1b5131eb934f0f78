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
    }
}
