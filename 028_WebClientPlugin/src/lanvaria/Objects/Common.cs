/*
 * Shared enums and one delegate for telephony, call-center, queue, notification and plugin state.
 * Some enums take their values from declaration order, others pin each value explicitly, and two
 * are bit-flag sets. Where values are implicit, inserting a member shifts every later number, so
 * any stored or transmitted value would change meaning; new members belong at the end.
 */
namespace lanvaria.Objects
{
    /// <summary>
    /// The payload is an untyped object array, so each handler depends on an agreed position and
    /// type for every element; nothing here checks them.
    /// </summary>
    public delegate void CommonHandler(object[] param);

    /// <summary>
    /// Implicit values 0 to 6; cntStartedSuccessfully is 0 and therefore also the default of an
    /// unset field.
    /// </summary>
    public enum EACMAnswer
    {
        cntStartedSuccessfully,
        cntUserNotReady,
        cntBusy,
        cntExtLineNotFound,
        cntError,
        cntControlNotReady,
        cntNumberNotFound
    }

    public enum EACMEventType
    {
        acmetStartCall,
        acmetCheckHandleExtLine
    }

    public enum EAbonentType
    {
        atInner,
        atOuter
    }

    /// <summary>
    /// Implicit values 0 to 5; the default is aswWaitOuterConnect, not aswEmpty, which is 2.
    /// </summary>
    public enum EAnswerType
    {
        aswWaitOuterConnect,
        aswBusy,
        aswEmpty,
        aswConnect,
        aswNoResponse,
        aswLine
    }

    /// <summary>
    /// Values run from 1 to 10 with no zero member, so default(ECCOperatorStateType) is an unnamed
    /// 0 and Enum.IsDefined rejects it.
    /// </summary>
    public enum ECCOperatorStateType
    {
        PriorHandle = 1,
        WaitingCall = 2,
        BackRing = 3,
        TalkAbonent = 4,
        TalkInside = 5,
        WaitingInside = 6,
        PostHandle = 7,
        TalkOther = 8,
        CCLunch = 9,
        CCReady = 10
    }

    public enum ECCUserState
    {
        System,
        CallCenter,
        Online,
        Lunch,
        Manual
    }

    /// <summary>
    /// cdAll is -1, below the single directions 0 to 2, so it can never collide with them.
    /// </summary>
    public enum ECallCenterCallDirection
    {
        cdAll = -1,
        cdOutput = 0,
        cdInput = 1,
        cdTask = 2
    }

    /// <summary>
    /// cdAbsent is 0, so an unset direction reads as absent.
    /// </summary>
    public enum ECallDirection
    {
        cdAbsent = 0,
        cdIncoming = 1,
        cdOutcoming = 2
    }

    public enum EClientEventType
    {
        cetStartTransmitFax,
        cetStartReceiveFax,
        cetStopFax,
        cetUserSetState,
        cetConfInviteNow
    }

    public enum EClientState
    {
        csDisconnected,
        csDisconnectedOfAIS,
        csConnected,
    }

    public enum ECommands
    {
        cTakeFromTalking = 0,
        cInviteToConf = 1
    }

    /// <summary>
    /// Implicit values 0 to 5, ordered from lower through higher, with ctNotEqual appended as 5.
    /// </summary>
    public enum ECompareType
    {
        ctLower,
        ctLowerEqual,
        ctEqual,
        ctHigherEqual,
        ctHigher,
        ctNotEqual
    }

    /// <summary>
    /// Only the first member is pinned to 1 and later ones count up from it, so EntranceRequest is
    /// 4 and ConfParamsChanged is 9; there is no zero member.
    /// </summary>
    public enum EConferenceClientEvent
    {
        ConfListChanged = 1,
        ConfCompositionChanged,
        ConfCompetitorStateChanged,
        EntranceRequest,
        StateChanged,
        EntranceDenied,
        EntrancePermitted,
        NotifyInvite,
        ConfParamsChanged
    }

    public enum EConnectExtLineType
    {
        celtE1Connect,
        celtMinE1ConnectBackRing,
        celtMinSound
    }

    public enum EContentEventType
    {
        cetStart,
        cetStop,
        cetCustomInfoOppositeSet,
        cetCustomInfoSet,
        cetCustomInfoOppositeGet,
        cetCustomInfoGet,
        cetFullInfoOppositeGet,
        cetFullInfoGet
    }

    /// <summary>
    /// Values fall in two blocks of hundreds, 10101 to 10105 and 10201 to 10203, so integer
    /// division by 100 gives 101 or 102 for the group.
    /// </summary>
    public enum EDbUserInfoType
    {
        SystemAuto = 10101,
        SystemEnterDefaultUser = 10102,
        SystemExit = 10103,
        SystemExitAuto = 10104,
        SystemAuthorized = 10105,
        CCEmpty = 10201,
        CCAuthorized = 10202,
        CCEnterCC = 10203
    }
    public enum EDeviceErrorAction
    {
        None = 0,
        RestartHAL = 1,
        RestartServer = 2
    }

    public enum EDialConnectMode
    {
        Default = 0,
        Connect = 1,
        SDP = 2
    }

    public enum EDialExtSource
    {
        None = 0,
        desTask = 1,
        desIVR = 2,
        desFastExt = 3,
        desACM = 4,
        desPBX = 5,
        desSVCScript = 6,
        desSVCScriptTM = 7,
        desSVCScriptACM = 8,
        desEmergency = 9
    }

    public enum EDialType
    {
        dtTone,
        dtPulse
    }

    /// <summary>
    /// Undefined is 0 and therefore the default; Vad is 5.
    /// </summary>
    public enum EDialtoneMode
    {
        Undefined,
        Dialtone,
        Nodialtone,
        Outerbusy,
        Backring,
        Vad
    }

    public enum EEventMode
    {
        Sync = 0,
        Async = 1,
        OneThread = 2
    }

    public enum EEventSender
    {
        esHardware = 0,
        esLineThread = 1,
        esServer = 2,
        esTimer = 3,
        esSelfLine = 4,
        esSystem = 5,
        esIVR = 6,
        esTaskLogic = 7,
        esACM = 8,
        esQueue = 9,
        esSelfQueue = 10,
        esContent = 11,
        esClient = 12,
    }

    /// <summary>
    /// Implicit values 0 to 8; fcTransmit is 0, so an unset command reads as fcTransmit.
    /// </summary>
    public enum EFaxCommand
    {
        fcTransmit,
        fcReceive,
        fcStop,
        fcStopFull,
        fcRecDone,
        fcRecErr,
        fcSendDone,
        fcSendErr,
        fcAborted
    }

    /// <summary>
    /// Values run from 1 to 8 and then jump to 11 to 13; 0, 9 and 10 have no name, and casting them
    /// yields unnamed values.
    /// </summary>
    public enum EFlashHoldType
    {
        Put = 1,
        Return = 2,
        Abort = 3,
        Lost = 4,
        Switch = 5,
        Invite = 6,
        Between = 7,
        Next = 8,
        Flashed = 11,
        Restored = 12,
        Aborted = 13
    }

    public enum EFlashMode
    {
        Default = 0,
        Abort = 1,
        SwitchBetween = 2,
        Next = 3
    }

    /// <summary>
    /// Values run from 1 to 6, then dongle sits at 11; 7 to 10 are unnamed.
    /// </summary>
    public enum EHWActivationBase
    {
        hdd = 1,
        proc = 2,
        mb = 3,
        bios = 4,
        mac = 5,
        os = 6,
        dongle = 11
    }

    public enum EHardEventType
    {
        hetNone,
        hetLogin,
        hetLogoff,
        hetAction
    }

    /// <summary>
    /// Only hetcNone is pinned; the rest follow as 1 to 3.
    /// </summary>
    public enum EHardEventTypeToChannel
    {
        hetcNone = 0,
        hetcDTMF,
        hetcAction,
        hetcActionParam
    }

    /// <summary>
    /// None (0) and NoAuth (1) are separate members, so an unset field is None, not NoAuth.
    /// </summary>
    public enum EHttpAuthType
    {
        None = 0,
        NoAuth = 1,
        ParamPass = 2,
        Basic = 3,
        Digest = 4
    }

    /// <summary>
    /// SOCKS5 is 1 here but 20 in EProxyProtocol, so converting between these two enums needs a
    /// name-based mapping, not a numeric cast.
    /// </summary>
    public enum EIMProxyProtocol
    {
        HTTPS = 0,
        SOCKS5 = 1
    }

    public enum EIVREventType
    {
        ivretTrySwitch,
        ivretTrySwitchExt,
        ivretStopSwitch,
        ivretIVRStopped,
        ivretIVRLocalStarted,
        ivretSetQueuePriority,
        ivretSetCallState,
        ivretSetConference,
        ivretPlayRandom,
        ivretSetMedia
    }

    public enum EIncomingMailServerType
    {
        POP3 = 0,
        IMAP = 1
    }

    /// <summary>
    /// Explicit values 1 to 15 with no zero member, so the default is unnamed.
    /// </summary>
    public enum EInitialLevel
    {
        ilUsers = 1,
        ilGroups = 2,
        ilHardware = 3,
        ilInfoBase = 4,
        ilExtLines = 5,
        ilIntLines = 6,
        ilExtNumbers = 7,
        ilIntNumbers = 8,
        ilRules = 9,
        ilRuleDistribution = 10,
        ilLocalRules = 11,
        ilLocalRuleDistribution = 12,
        ilPermissions = 13,
        ilHardParams = 14,
        ilCommonSettings = 15
    }

    public enum EInnerPhAddress
    {
        ipaUser,
        ipaLine,
        ipaNumber,
        ipaStream,
        ipaExternal
    }

    /// <summary>
    /// iltIP is 2 here while the similarly named ELineType member ltIntIP is 5; the numberings
    /// differ, so convert by name, not by cast.
    /// </summary>
    public enum EIntLineType
    {
        iltUSB = 0,
        iltAnalog = 1,
        iltIP = 2,
        iltVirtual = 3,
        iltIPGate = 4
    }

    /// <summary>
    /// Values run from 0 to 4, then intRuleExtSrv jumps to 10; 5 to 9 are unnamed.
    /// </summary>
    public enum EIntNumberType
    {
        intRule = 0,
        intSpecial = 1,
        intFast = 2,
        intIVR = 3,
        intEmergency = 4,
        intRuleExtSrv = 10
    }

    public enum EInterceptionType
    {
        itSimpleOnly,
        itByNumberOnly,
        itBoth
    }

    public enum ELicenseType
    {
        None = 0,
        HW = 1,
        Free = 2,
        File = 3,
        ComVirtual = 4
    }

    public enum ELineCallResult
    {
        None,
        Connect,
        Busy,
        NotRespond,
        Hangoff
    }

    public enum ELineEventType
    {
        letSimpleAction,
        letDTMF,
        letABORT,
        letOTHER
    }

    public enum ELineOtherEventType
    {
        loetPlayingStarted,
        loetPlayingStopped,
        loetRecordingStarted,
        loetRecordingStopped,
        loetConnectionSuccessful

    }

    /// <summary>
    /// Each member is one bit from 0x1 to 0x1000 and there is no zero member. Without the Flags
    /// attribute, ToString of a combined value such as lsReady | lsHookUp (0xC) gives the number 12
    /// rather than member names.
    /// </summary>
    public enum ELineState
    {
        lsDisconnected = 0x1,
        lsOff = 0x2,
        lsReady = 0x4,
        lsHookUp = 0x8,
        lsIncomingCall = 0x10,
        lsCommutated = 0x20,
        lsWait = 0x40,
        lsFlash = 0x80,
        lsWaitDown = 0x100,
        lsListenBusy = 0x200,
        lsUndefined = 0x400,
        lsReserved = 0x800,
        lsReservedByTask = 0x1000
    }
        

    /// <summary>
    /// Repeats every ELineState bit at the same position under an lse prefix and adds bits 0x2000
    /// to 0x100000. Casting an ELineState value therefore lands on the same-named lse member; for
    /// example, lseReady | lseQueue is 0x10004 and prints as "lseReady, lseQueue".
    /// </summary>
    [System.Flags]
    public enum ELineStateExt
    {
        lseNone = 0x0,
        lseDisconnected = 0x1,
        lseOff = 0x2,
        lseReady = 0x4,
        lseHookUp = 0x8,
        lseIncomingCall = 0x10,
        lseCommutated = 0x20,
        lseWait = 0x40,
        lseFlash = 0x80,
        lseWaitDown = 0x100,
        lseListenBusy = 0x200,
        lseUndefined = 0x400,
        lseReserved = 0x800,
        lseReservedByTask = 0x1000,
        lseIVR = 0x2000,
        lseTask = 0x4000,
        lseFlash2 = 0x8000,
        lseQueue = 0x10000,
        lseConference = 0x20000,
        lseReserving = 0x40000,
        lseFaxWaiting = 0x80000,
        lseFaxAction = 0x100000
    }

    /// <summary>
    /// Values run from 1 to 13 in order, then ltNotAvailable sits at 99; 0 has no name.
    /// </summary>
    public enum ELineType
    {
        ltExtLine = 1,
        ltGSMLine = 2,
        ltIntAnalog = 3,
        ltIntUSB = 4,
        ltIntIP = 5,
        ltE1 = 6,
        ltOutIP = 7,
        ltIntIPGate = 8,
        ltIntVirtual = 9,
        ltOutSipXML = 10,
        ltDynamicSip = 11,
        ltE1native = 12,
        ltExchangeSip=13,
        ltNotAvailable = 99
    }

    /// <summary>
    /// The tens digit groups the members: 10 to 17 carry Ext names and 21 to 25 carry Int names, so
    /// value / 10 gives 1 or 2; NA is 99.
    /// </summary>
    public enum ELineTypeSorted
    {
        ExtFXO = 10,
        ExtGSM = 11,
        ExtE1 = 12,
        ExtE1native = 13,
        ExtIP = 14,
        ExtSipXML = 15,
        ExtSipDynamic = 16,
        ExtSipExchange = 17,
        IntFXS = 21,
        IntUSB = 22,
        IntIP = 23,
        IntGate = 24,
        IntVirtual = 25,
        NA = 99
    }

    public enum EMessageCardInterface
    {
        StopShowReturnFillInfo = 1,
        QueryDialog = 2,
        ChoiceAbonentDialog = 3,
        ReserveDialog = 4,
        CloseReserve = 5,
        ExecProcess = 6,
        SaveFileRelative = 7
    }

    /// <summary>
    /// Implicit values run from 0 (Ping) to 34 (ExecProcessCustom). A member inserted anywhere but
    /// the end shifts every later number; for example, Chat would move off 30.
    /// </summary>
    public enum EMessageFromServerToClient
    {
        Ping,
        Shutdown,
        Notify,
        UserStatusChanged,
        PersonalStatus,
        VoiceMail,
        LineTest,
        CardShow,
        CardInterface,
        UserMessage,
        LogObtain,
        PhoneEvent,
        HALReregister,
        ContentEvent,
        Plugins,
        ExtraPhoneEvent_FlashState,
        ExtraPhoneEvent_LineState,
        ExtraPhoneEvent_ChainState,
        ScreenShotRequest,
        ScreenShotAnswer,
        Conference,
        NumberStateChanged,
        NumbersStateChanged,
        LeaveCC,
        PluginInteraction,
        CardInterfaceCOM,
        FaceTimeVideo,
        UserMessageViewed,
        CustomWebsockEvent,
        NumbersListModified,
        Chat,
        ChatViewed,
        ReservedInTask,
        ManageCCManualMode,
        ExecProcessCustom
    }

    /// <summary>
    /// Bits 0x1 to 0x1000 are contiguous, then nltColor and nltFocus jump to 0x40000 and 0x80000,
    /// leaving 0x2000 to 0x20000 free; combine with |, so nltIVR | nltTimer is 0x81.
    /// </summary>
    [System.Flags]
    public enum ENotifyLogType
    {
        nltNone				  = 0x0000,
        nltIVR				= 0x00001, //Взаимодействие с IVR
        nltControlEvent = 0x0000002, //События управления
        nltUserSent			= 0x0000004, //Сообщения от операторов
        nltPBXinfo			= 0x0000008, //PBX информация
        nltInformation		  = 0x00000010, //Информационные событиия
        nltIncomingCall	 = 0x00000020, //Входящие звонки и отработанные логикой
        nltRingOff = 0x00000040, //Игнорирование звонка
        nltTimer = 0x00000080, //Таймеры тревоги
        nltCallbackOrder = 0x00000100, //Заказы на обратный звонок
        nltApplication = 0x00000200, //Различные события работы приложения
        nltApplicationWarn = 0x00000400, //Различные внимание-события работы приложения
        nltApplicationInfo = 0x00000800, //Различные информационные события работы приложения
        nltApplicationErr =  0x00001000, //Различные критические события работы приложения
        nltColor = 0x00040000, //Цвета на панели
        nltFocus = 0x00080000 //Окно смена приоритета (focused)
    }

    public enum ENotifyMessage
    {
        nmSelfRing = 0,
        nmSelfReady = 1,
        nmSelfHookUp = 2,
        nmSelfHookDown = 3,
        nmSelfBusy = 4,
        nmSelfWaiting = 5,
        nmDTMF = 6,
        nmTalking = 7
    }

    /// <summary>
    /// Values 1 to 4 with no zero member, so default(ENotifyType) is an unnamed 0.
    /// </summary>
    [System.Serializable]
    public enum ENotifyType
	{
        ntSystemProblem = 1,
        ntCriticalProblem = 2,
        ntInformation = 3,
        ntCallInformation = 4
    }

    /// <summary>
    /// Values 1 to 9 with no zero member, so an unset reaction is an unnamed 0.
    /// </summary>
    public enum EOperatorReaction
    {
        orSkip = 1,
        orStop = 2,
        orOk = 3,
        orNext = 4,
        orDetails = 5,
        orNeedLater = 6,
        orSuccess = 7,
        orPrevious = 8,
        orDelete = 9
    }

    public enum EOutTaskPriority
    {
        ListDefault,
        Random,
        ResourceProportion,
        ResourceSortAsc,
        ResourceSortDesc,
        NameSort,
        CodeSort
    }

    /// <summary>
    /// ctUndefined is 2, not 0, so an unset field reads as ctCity.
    /// </summary>
    public enum EOutcomingDirection
    {
        ctCity,
        ctATS,
        ctUndefined
    }

    /// <summary>
    /// Implicit values 0 to 11; wtNone is 9, not 0, so an unset field reads as wtLong.
    /// </summary>
    public enum EPBXSWaitType
	{
        wtLong,
        wtFlash,
        wtQueueRule,
        wtIVRCity,
        wtSimple,
        wtOperatorInTask,
        wtPleaseWaitForOperator,
        wtCity,
        wtFax,
        wtNone,
        wtPBX,
        wtAlternativeFile
	}

    /// <summary>
    /// pcmNone is 0 and the default; the values run up to 4.
    /// </summary>
    public enum EPaidCallsMode
    {
        pcmNone = 0,
        pcm4x = 1,
        pcmMask = 2,
        pcmAll = 3,
        pcmPermittedOnly = 4,
    }

    /// <summary>
    /// The two-digit prefix is one more than the value: pt01 is 0 and pt07 is 6.
    /// </summary>
    public enum EPermissionType
    {
        pt01UserToListenRecs = 0,
        pt02ExtLineToRingOut = 1,
        pt03UserToInviteToConf = 2,
        pt04UserToInterceptRing =3,
        pt05UserToForceCommutation = 4,
        pt06UserToSetControlPoint = 5,
        pt07UserCantRingDirectly = 6
    }

    public enum EPluginEvent
    {
        Update,
        ShowCard,
        CloseCard,
        ExecuteMethod,
        CancelMethod
    }

    /// <summary>
    /// None is 0, HTTP is 10 and SOCKS5 is 20; the gaps leave 1 to 9 and 11 to 19 unnamed.
    /// </summary>
    public enum EProxyProtocol
    {
        None = 0,
        HTTP = 10,
        SOCKS5 = 20
    }

    public enum EQLWaitMode
    {
        QueueRestricted,
        FoundReady,
        Everytime
    }

    public enum EQueueEventType
    {
	    qetQueueAdd,
        qetQueueRemove
    }

    public enum EQueueObjectType
    {
        qotQueueLogic,
        qotTaskLogic,
        qotAutoCallLogic,
        qotBackFlash,
        qotConference
    }

    /// <summary>
    /// qpUndefined is 2, so an unset position reads as qpBegin, not as undefined.
    /// </summary>
    public enum EQueuePosition
    {
        qpBegin,
        qpEnd,
        qpUndefined
    }
    
    /// <summary>
    /// qsNone is 0 and the default; the nine other members run from 1 to 9.
    /// </summary>
    public enum EQueueSource
    {
        qsNone,
        qsLineLogic,
        qsIVR,
        qsInnerTaskLogic,
        qsAutoCallManager,
        qsIncomingTask,
        qsConference,
        qsACMBack,
        qsIncomingTaskSpecial,
        qsConnector
    }

    public enum EQueueStartResult
    {
        qsrFoundReady,
        qsrBusyAll,
        qsrUsingQueue,
        qsrNotRespond,
        qsrIVR
    }
    
    /// <summary>
    /// None is 0, then PbxFlash is pinned to 21 and the rest count up: PbxHookDown is 22, Busy is
    /// 26 and Filtered is 30; 1 to 20 are unnamed.
    /// </summary>
    public enum EReasonFailed
    {
        None,
        PbxFlash = 21,
        PbxHookDown,
        Error,
        Abort,
        Interrupt,
        Busy,
        NotRespond,
        LineNotFound,
        UserNotFound,
        Filtered
    }

    public enum ERedirectAbonentType
    {
        ExtNumber = 0,
        User = 1,
        UserDepartment = 2,
        Client = 3,
        ClientGroup = 4
    }

    public enum ERedirectState
    {
        Disabled = 0,
        Enabled = 1,
        Active = 2
    }
    /// <summary>
    /// The values are 0, 1, 2, 99, 183 and 180, listed out of numeric order, so they form no range
    /// and cannot index an array.
    /// </summary>
    public enum EReservedLineEvent
	{
        HookUp = 0, //абонент снял трубку
        Busy = 1, //Busy
        NotRespond = 2, //Абонент непоказался
        HangOff = 99, //трубка положена
        Progress183 = 183, //SIP 183
        Ringing180 = 180 //SIP 180
	}
}
