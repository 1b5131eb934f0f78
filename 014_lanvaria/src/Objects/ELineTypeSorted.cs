namespace lanvaria.Objects
{
    public enum ELineTypeSorted
    {
        /// <summary>
        /// External types fall in the 10s and internal types in the 20s, so sorting by value puts
        /// every external line before every internal one.
        /// </summary>
        ExtFXO = 10, // 0x0000000A
        ExtGSM = 11, // 0x0000000B
        ExtE1 = 12, // 0x0000000C
        ExtE1native = 13, // 0x0000000D
        ExtIP = 14, // 0x0000000E
        ExtSipXML = 15, // 0x0000000F
        ExtSipDynamic = 16, // 0x00000010
        ExtSipExchange = 17, // 0x00000011
        IntFXS = 21, // 0x00000015
        IntUSB = 22, // 0x00000016
        IntIP = 23, // 0x00000017
        IntGate = 24, // 0x00000018
        IntVirtual = 25, // 0x00000019
        /// <summary>
        /// NA is 99, which sorts after every other type.
        /// </summary>
        NA = 99, // 0x00000063

        // The names the monitoring screen (013) gives them.
        FXO = ExtFXO,
        GSM = ExtGSM,
        E1 = ExtE1,
        SIP = ExtIP,
        SipCom = ExtSipXML,
        SIPDynamic = ExtSipDynamic,
        SIPInter = ExtSipExchange,
        FXS = IntFXS,
        USB = IntUSB,
        SIPInternal = IntIP,
        Gate = IntGate,
        Virtual = IntVirtual,
    }
}
