namespace lanvaria.Objects
{
    /// <summary>
    /// События на зарезервированной линии
    /// </summary>
    public enum EReservedLineEvent
    {
        /// <summary>
        /// HookUp, Busy and NotRespond are 0 to 2; Ringing180 and Progress183 keep 180 and 183, the
        /// SIP response codes of the same numbers.
        /// </summary>
        HookUp,
        Busy,
        NotRespond,
        Progress183 = 183, // 0x000000B7
        Ringing180 = 180, // 0x000000B4
    }
}
