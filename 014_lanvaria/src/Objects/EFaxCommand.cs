/*
 * Fax commands 0 to 3, then done, error and abort kinds 4 to 8.
 */
namespace lanvaria.Objects
{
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
        fcAborted,
    }
}
