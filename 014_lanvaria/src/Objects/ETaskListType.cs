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
    }
}
