/*
 * Message codes that the server sends to clients. Each code has an explicit value, so reordering
 * members keeps the numbers, and 0 to 58 form one unbroken run.
 */
namespace lanvaria.Objects
{
    public enum EMessageFromServerToClient
    {
        /// <summary>
        /// Ping is 0, which is also default(EMessageFromServerToClient), so a field that is never
        /// set reads as Ping.
        /// </summary>
        Ping = 0,
        Shutdown = 1,
        Notify = 2,
        UserStatusChanged = 3,
        PersonalStatus = 4,
        VoiceMail = 5,
        LineTest = 6,
        CardShow = 7,
        CardInterface = 8,
        UserMessage = 9,
        LogObtain = 10, // 0x0000000A
        PhoneEvent = 11, // 0x0000000B
        HALReregister = 12, // 0x0000000C
        ContentEvent = 13, // 0x0000000D
        Plugins = 14, // 0x0000000E
        /// <summary>
        /// Codes 15 to 17 are the three ExtraPhoneEvent_ variants: flash state, line state and
        /// chain state.
        /// </summary>
        ExtraPhoneEvent_FlashState = 15, // 0x0000000F
        ExtraPhoneEvent_LineState = 16, // 0x00000010
        ExtraPhoneEvent_ChainState = 17, // 0x00000011
        /// <summary>
        /// ScreenShotRequest (18) and ScreenShotAnswer (19) form a request and reply pair.
        /// </summary>
        ScreenShotRequest = 18, // 0x00000012
        ScreenShotAnswer = 19, // 0x00000013
        Conference = 20, // 0x00000014
        NumberStateChanged = 21, // 0x00000015
        NumbersStateChanged = 22, // 0x00000016
        LeaveCC = 23, // 0x00000017
        PluginInteraction = 24, // 0x00000018
        CardInterfaceCOM = 25, // 0x00000019
        FaceTimeVideo = 26, // 0x0000001A
        UserMessageViewed = 27, // 0x0000001B
        CustomWebsockEvent = 28, // 0x0000001C
        NumbersListModified = 29, // 0x0000001D
        // 30 to 34 as the 028 copy numbers them; the codes after them are the ones the client's callers use.
        Chat = 30,
        ChatViewed = 31,
        ReservedInTask = 32,
        ManageCCManualMode = 33,
        ExecProcessCustom = 34,
        AdminTestLine = 35,
        AdminTestLineAction = 36,
        BreakCallback = 37,
        CampaignPauseChanged = 38,
        CampaignProgressChanged = 39,
        CampaignStateChanged = 40,
        ComponentCenter = 41,
        ExitCallback = 42,
        ExternalChatMessage = 43,
        FaceTimeUserOut = 44,
        FaceTime_Inv = 45,
        FileReceived = 46,
        FileSendResult = 47,
        GetClientLog = 48,
        GoOn = 49,
        InternalChatMessage = 50,
        LinkInfoChanged = 51,
        QualityControlMessage = 52,
        ServerError = 53,
        SrvQueueChanged = 54,
        SrvQueueDelete = 55,
        SrvQueueNew = 56,
        SrvQueueReorder = 57,
        /// <summary>
        /// StatisticResult = 58 is the highest code; a new code added after it would take 59 to
        /// keep the run unbroken.
        /// </summary>
        StatisticResult = 58,
    }
}
