/*
 * Client event kinds, numbered 0 to 4 in declared order.
 */
namespace lanvaria.Objects
{
    public enum EClientEventType
    {
        cetStartTransmitFax,
        cetStartReceiveFax,
        cetStopFax,
        cetUserSetState,
        cetConfInviteNow,
    }
}
