/*
 * Call results; None is 0 and means no result.
 */
namespace lanvaria.Objects
{
    public enum ELineCallResult
    {
        None,
        Connect,
        Busy,
        NotRespond,
        Hangoff,
    }
}
