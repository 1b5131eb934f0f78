/*
 * Queue position: begin, end, or undefined (2).
 */
namespace lanvaria.Objects
{
    public enum EQueuePosition
    {
        qpBegin,
        qpEnd,
        qpUndefined,
    }
}
