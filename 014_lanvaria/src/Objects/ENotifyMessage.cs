namespace lanvaria.Objects
{
    /// <summary>
    /// Тип сообщения от ATC
    /// </summary>
    public enum ENotifyMessage
    {
        /// <summary>
        /// Notification types, numbered in order from 0.
        /// </summary>
        nmSelfRing,
        nmSelfReady,
        nmSelfHookUp,
        nmSelfHookDown,
        nmSelfBusy,
        nmSelfWaiting,
        nmDTMF,
        nmTalking,
    }
}
