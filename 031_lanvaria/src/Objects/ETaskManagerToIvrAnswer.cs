namespace lanvaria.Objects
{
    /// <summary>
    /// Values are implicit, so reordering renumbers them, and an unset answer defaults to
    /// TaskStarted (zero).
    /// </summary>
    public enum ETaskManagerToIvrAnswer
    {
        /// <summary>
        /// Задание успешно запущено
        /// </summary>
        TaskStarted,
        /// <summary>
        /// Operators count = 0
        /// </summary>
        NoOperators,
        /// <summary>
        /// operators is BUSY
        /// </summary>
        BusyAll,
        /// <summary>
        /// вышло время запрос
        /// </summary>
        QueueTimeout
    }
}
