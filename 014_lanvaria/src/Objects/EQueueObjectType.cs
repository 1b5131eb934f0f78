namespace lanvaria.Objects
{
    /// <summary>
    /// Тип объекта, который дергает функцию
    /// </summary>
    public enum EQueueObjectType
    {
        /// <summary>
        /// The kind of object making the call.
        /// </summary>
        qotQueueLogic,
        qotTaskLogic,
        qotAutoCallLogic,
        qotBackFlash,
        qotConference,
    }
}
