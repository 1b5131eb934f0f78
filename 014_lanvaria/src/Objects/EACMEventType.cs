/*
 * Two event kinds: acmetStartCall is 0 and acmetCheckHandleExtLine is 1.
 */
namespace lanvaria.Objects
{
    public enum EACMEventType
    {
        acmetStartCall,
        acmetCheckHandleExtLine,
    }
}
