namespace lanvaria.Objects
{
    /// <summary>
    /// Типы запросов от Task Manager к IVR
    /// </summary>
    public enum ETaskManagerToIvrCommand
    {
        /// <summary>
        /// The only command, at 0.
        /// </summary>
        ChangeListId,
    }
}
