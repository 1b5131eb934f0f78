namespace lanvaria.Objects
{
    /// <summary>
    /// Состояние линии
    /// </summary>
    public enum ELineState
    {
        /// <summary>
        /// Each state is a single bit from 1 to 4096, which makes it easy to map onto
        /// ELineStateExt. This enum has no Flags attribute, so combined values will not print as
        /// names.
        /// </summary>
        lsDisconnected = 1,
        lsOff = 2,
        lsReady = 4,
        lsHookUp = 8,
        lsIncomingCall = 16, // 0x00000010
        lsCommutated = 32, // 0x00000020
        lsWait = 64, // 0x00000040
        lsFlash = 128, // 0x00000080
        lsWaitDown = 256, // 0x00000100
        lsListenBusy = 512, // 0x00000200
        lsUndefined = 1024, // 0x00000400
        lsReserved = 2048, // 0x00000800
        lsReservedByTask = 4096, // 0x00001000
    }
}
