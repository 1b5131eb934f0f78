namespace lanvaria.Objects
{
    public enum EReasonFailed
    {
        /// <summary>
        /// None is 0; the failure reasons run from 21 to 29.
        /// </summary>
        None,
        PbxFlash = 21, // 0x00000015
        PbxHookDown = 22, // 0x00000016
        Error = 23, // 0x00000017
        Abort = 24, // 0x00000018
        Interrupt = 25, // 0x00000019
        Busy = 26, // 0x0000001A
        NotRespond = 27, // 0x0000001B
        LineNotFound = 28, // 0x0000001C
        UserNotFound = 29, // 0x0000001D
    }
}
