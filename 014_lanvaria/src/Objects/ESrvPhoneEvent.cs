/*
 * Phone events with explicit values 0 to 13, mostly start and stop pairs for comm, fax, ring, ACM
 * call and IVR, plus steps for received files.
 */
namespace lanvaria.Objects
{
    public enum ESrvPhoneEvent
    {
        CommStarted = 0,
        CommStopped = 1,
        FaxStarted = 2,
        FaxStopped = 3,
        FaxReceiveFiles = 4,
        RingStarted = 5,
        RingFinished = 6,
        ACMCallStarted = 7,
        ACMCallFinished = 8,
        IVRStarted = 9,
        IVRStopped = 10, // 0x0000000A
        IncomingFilePart = 11, // 0x0000000B
        IncomingFileDone = 12, // 0x0000000C
        IncomingFileAbort = 13, // 0x0000000D
    }
}
