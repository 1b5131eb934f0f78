/*
 * cdAbsent is 0, so a field that is never set reads as absent.
 */
namespace lanvaria.Objects
{
    public enum ECallDirection
    {
        cdAbsent,
        cdIncoming,
        cdOutcoming,
    }
}
