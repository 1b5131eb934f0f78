/*
 * Self-line event kinds, numbered 0 to 6 in declared order.
 */
namespace lanvaria.Objects
{
    public enum ESelfLineEventType
    {
        ReservedLineEvent,
        DialNumber,
        DialTimerElapsed,
        AfterAutoDial,
        EmulateIpDisconnect,
        CollectDTMF,
        SvcAsyncFinished,
    }
}
