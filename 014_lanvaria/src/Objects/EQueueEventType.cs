namespace lanvaria.Objects
{
    /// <summary>
    /// Тип события об очереди
    /// </summary>
    public enum EQueueEventType
    {
        /// <summary>
        /// Queue events.
        /// </summary>
        qetQueueAdd,
        qetQueueRemove,
    }
}
