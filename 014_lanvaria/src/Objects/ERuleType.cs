/*
 * Rule actions: external kinds 0 to 3, then internal readdress kinds 4 and 5.
 */
namespace lanvaria.Objects
{
    public enum ERuleType
    {
        rtExtPlayFile,
        rtExtFastCommutation,
        rtExtTakeInSession,
        rtExtKeepUntilReply,
        rtIntReaddress,
        rtIntReaddressAfter,
    }
}
