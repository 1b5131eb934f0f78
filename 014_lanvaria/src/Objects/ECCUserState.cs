/*
 * User states from System = 0 to Off = 4, in declared order.
 */
namespace lanvaria.Objects
{
    public enum ECCUserState
    {
        System,
        CallCenter,
        Online,
        Lunch,
        Off,
    }
}
