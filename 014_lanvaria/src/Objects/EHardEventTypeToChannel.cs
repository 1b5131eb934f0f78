/*
 * Channel event kinds; hetcNone is 0 and means no event.
 */
namespace lanvaria.Objects
{
    public enum EHardEventTypeToChannel
    {
        hetcNone,
        hetcDTMF,
        hetcAction,
        hetcActionParam,
    }
}
