/*
 * Hardware event kinds; hetNone is 0 and means no event.
 */
namespace lanvaria.Objects
{
    public enum EHardEventType
    {
        hetNone,
        hetLogin,
        hetLogoff,
        hetAction,
    }
}
