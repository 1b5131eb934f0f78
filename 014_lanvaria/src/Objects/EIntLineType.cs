/*
 * Internal line kinds, from USB = 0 through IP gate = 4.
 */
namespace lanvaria.Objects
{
    public enum EIntLineType
    {
        iltUSB,
        iltAnalog,
        iltIP,
        iltVirtual,
        iltIPGate,
    }
}
