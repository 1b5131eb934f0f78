/*
 * Event codes reported for a channel. The enum is backed by uint so the all-ones Undefined and the
 * high-bit TestFlag fit. Ordinary codes run 0–35 and IP call codes 100–109. The same type is a
 * parameter of the native callback HAL_EventHandler, so the numbers belong to that interface and
 * must not be renumbered.
 */
namespace lanvaria.HAL
{
    public enum ChannelEvent:uint { 
        /// <summary>
        /// 0xFFFFFFFF has every bit set, including TestFlag's, so a bit test for TestFlag is also
        /// true for Undefined.
        /// </summary>
        Undefined           =   0xFFFFFFFF,
        IncomingCall        =   0,
        HookUp              =   1,
        HookDown            =   2,
        PlayStart           =   3,
        PlayStop            =   4,
        RecStart            =   5,
        RecStop             =   6,
        DTMF                =   7,
        AfterConnecting     =   8,
        ConnectionBusy      =   9,
        Flash               =   10,
        BackRing            =   11,
        RingOff             =   12,
        VAD                 =   13,
        OuterBusy           =   14,
        OuterDialtone       =   15,
        OuterNodialtone     =   16,
        E1Connect           =   17,
        E1Disconnect        =   18,
        E1Release           =   19,
        E1TSReady           =   20,
        Break               =   21,
        WaitingCallerId     =   22,
        FaxOn               =   23,
        FaxRecvDone         =   24,
        FaxRecvError        =   25,
        FaxSendDone         =   26,
        FaxSendError        =   27,
        SyncLost            =   28,
        SyncDetected        =   29,
        RandPlayStart       =   30,
        RandPlayStop        =   31,
        NumberDialed        =   32,
        TrunkAlreadyLocked  =   33,
        TrunkNoVoice        =   34,
        ExceptionCatched    =   35,
        /// <summary>
        /// IP codes start at 100, so codes 36–99 have no member and cast to an unnamed value.
        /// </summary>
        IP_CallRejected     =   100,
        IP_Disconnected     =   101,
        IP_Connected        =   102,
        IP_IncomingCall     =   103,
        IP_CallProgress     =   104,
        IP_CallRinging      =   105,
        IP_Hold             =   106,
        IP_Refer            =   107,
        IP_Message          =   108,
        IP_CallTrying       =   109,
        /// <summary>
        /// TestFlag is the high bit and is kept apart from the ordinary event codes.
        /// </summary>
        TestFlag   = 0x80000000 //uint
    };
}
