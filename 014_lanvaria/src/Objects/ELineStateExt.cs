/*
 * Bit flags for a line's extended state. Values 1 to 4096 reuse the single-state values of
 * ELineState, and 8192 to 1048576 add IVR, task, flash, queue, conference, reserving and fax bits.
 */
using System;

namespace lanvaria.Objects
{
    /// <summary>
    /// Because of Flags, values combine with |, so test them with HasFlag or a mask rather than
    /// with ==.
    /// </summary>
    [Flags]
    public enum ELineStateExt
    {
        /// <summary>
        /// lseNone is the empty combination, and HasFlag(lseNone) is true for every value.
        /// </summary>
        lseNone = 0,
        lseDisconnected = 1,
        lseOff = 2,
        lseReady = 4,
        lseHookUp = 8,
        lseIncomingCall = 16, // 0x00000010
        lseCommutated = 32, // 0x00000020
        lseWait = 64, // 0x00000040
        lseFlash = 128, // 0x00000080
        lseWaitDown = 256, // 0x00000100
        lseListenBusy = 512, // 0x00000200
        lseUndefined = 1024, // 0x00000400
        lseReserved = 2048, // 0x00000800
        lseReservedByTask = 4096, // 0x00001000
        lseIVR = 8192, // 0x00002000
        lseTask = 16384, // 0x00004000
        lseFlash2 = 32768, // 0x00008000
        lseQueue = 65536, // 0x00010000
        lseConference = 131072, // 0x00020000
        lseReserving = 262144, // 0x00040000
        lseFaxWaiting = 524288, // 0x00080000
        lseFaxAction = 1048576, // 0x00100000

        // The names the monitoring screen (013) gives the states (its filter's and its captions').
        Unknown = lseOff,
        /// <summary>
        /// Several aliases share one bit: Closed and Unknown are both lseOff = 2, so ToString
        /// cannot tell them apart.
        /// </summary>
        Closed = lseOff,
        /// <summary>
        /// Off maps to lseDisconnected = 1, while Closed maps to lseOff = 2.
        /// </summary>
        Off = lseDisconnected,
        NotClosing = lseDisconnected,
        Ready = lseReady,
        HookUp = lseHookUp,
        HangUp = lseHookUp,
        IncomingCall = lseIncomingCall,
        Ringing = lseIncomingCall,
        Connected = lseCommutated,
        Commutated = lseCommutated,
        WaitingFor = lseWait,
        Waiting = lseWait,
        NotAvailable = lseListenBusy,
        Dialing = lseListenBusy,
        IVR = lseIVR,
        Task = lseTask,
        Queue = lseQueue,
        WaitTone = lseQueue,
        Conference = lseConference,
        FaxActivated = lseFaxAction,
        FaxReceiving = lseFaxAction,
        FaxWaitingFor = lseFaxWaiting,
        FaxWait1 = lseFaxWaiting,
    }
}
