using System;

namespace lanvaria.Objects
{
    /// <summary>
    /// A bit mask. Type bits run from 1 to 4096, and nltColor and nltFocus at bits 18 and 19 act as
    /// modifiers combined with them, for example nltInformation plus nltColor is 16 + 262144 =
    /// 262160.
    /// </summary>
    [Flags]
    public enum ENotifyLogType
    {
        nltNone = 0,
        nltIVR = 1,
        nltControlEvent = 2,
        nltUserSent = 4,
        nltPBXinfo = 8,
        nltInformation = 16, // 0x00000010
        nltIncomingCall = 32, // 0x00000020
        nltRingOff = 64, // 0x00000040
        nltTimer = 128, // 0x00000080
        nltCallbackOrder = 256, // 0x00000100
        nltApplication = 512, // 0x00000200
        nltApplicationWarn = 1024, // 0x00000400
        nltApplicationInfo = 2048, // 0x00000800
        nltApplicationErr = 4096, // 0x00001000
        // Kinds of the client's own popups (bits 13..17, free between the types and the modifiers).
        Alert = 8192, New = 16384, ControlServer = 32768, Cancel = 65536, Common = 131072,
        nltColor = 262144, // 0x00040000
        nltFocus = 524288, // 0x00080000
    }
}
