namespace lanvaria.Objects
{
    /// <summary>
    /// Результат выполнения функции OwnerSrv.QueueStarted
    /// </summary>
    public enum EQueueStartResult
    {
        /// <summary>
        /// The possible results.
        /// </summary>
        qsrFoundReady,
        qsrBusyAll,
        qsrUsingQueue,
        qsrNotRespond,
        qsrIVR,
    }
}
