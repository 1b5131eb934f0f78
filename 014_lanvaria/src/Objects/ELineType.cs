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

        /// <summary>
        /// The names the client's admin screens (013) give the same line kinds; kinds they tell
        /// apart that the list above does not get values of their own.
        /// </summary>
        FXO = ltExtLine,
        GSM = USBGSM,
        GsmGateway = ltGSMLine,
        FXS = ltIntAnalog,
        USB = ltIntUSB,
        SipIn = ltIntIP,
        SIPInbound = ltIntIP,
        E1 = ltE1,
        E1in = ltE1,
        E1MFC = ltE1native,
        E1out = ltE1native,
        SipOut = ltOutIP,
        SIPOutbound = ltOutIP,
        IPGate = ltIntIPGate,
        Virtual = ltIntVirtual,
        COM = ltOutSipXML,
        Com = ltOutSipXML,
        Dynamic = ltDynamicSip,
        N_A = ltNotAvailable,
        DefaultType = ltNotAvailable,
        USBGSM = 14,
        SIPOutMFC = 15,
        InternetTel = 16,
        GSMout = 17,
        GSLine = 18,
        Service = 19,
        Loopback = 20,
        D30 = 21,
        Gate = 22,
        // The names the monitoring screen (013) gives them.
        GSM_GOIP = ltGSMLine,
        SIP_INTER_automatic = ltIntIP,
        SipInter = ltIntIP,
        SIP_INTER_manual = ltOutIP,
        SIP = ltOutIP,
        SIP_INTER_LANVARIA_COM = ltOutSipXML,
        SipCom = ltOutSipXML,
        SIP_INTER_LANVARIA_inout = ltDynamicSip,
        SIPDynamic = ltDynamicSip,
        SIP_OUTER_gate = ltIntIPGate,
        FXGate = ltIntIPGate,
        SIP_INTER_exchange = ltExchangeSip,
        Exchange = ltExchangeSip,
        NotAvailable = ltNotAvailable,
        NA = ltNotAvailable,
        // The kinds the rights screens (013 Rights) leave out of their lists, and the none kind.
        SIP_Stream = 23,
        SIP_Line = 24,
        Invitation = 25,
        OpcServer = 26,
        NoLineType = 0,
        // The names the office network map (013 Workplaces, 049) gives the kinds of lines.
        ltNone = NoLineType,
        ltUSB = ltIntUSB,
        usb = ltIntUSB,
        ltIp = ltIntIP,
        ipint = ltIntIP,
        ltVirtual = ltIntVirtual,
        ltSIP = ltOutIP,
        sip = ltOutIP,
        ltSIPsimpl = 30,
        ltMoip = 31,
        ltASTRA = 32,
        ltPortSIPios = 33,
        ltVirtIpPhone = 34,
        local = 35,
        pult = 36,
        walkie = 37,
        skypeout = 38,
        iax = 39,
        cisco = 40,
        hangup = 41,
        simulator = 42,
    }
}
