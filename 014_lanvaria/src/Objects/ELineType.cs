namespace lanvaria.Objects
{
    /// <summary>
    /// Тип линии
    /// </summary>
    public enum ELineType
    {
        /// <summary>
        /// Line types start at 1. ltNotAvailable is 99, well outside that range.
        /// </summary>
        ltExtLine = 1,
        ltGSMLine = 2,
        ltIntAnalog = 3,
        ltIntUSB = 4,
        ltIntIP = 5,
        ltE1 = 6,
        ltOutIP = 7,
        ltIntIPGate = 8,
        ltIntVirtual = 9,
        ltOutSipXML = 10, // 0x0000000A
        ltDynamicSip = 11, // 0x0000000B
        ltE1native = 12, // 0x0000000C
        ltExchangeSip = 13, // 0x0000000D
        ltNotAvailable = 99, // 0x00000063
    }
}
