/*
 * Thread property kinds with explicit sequential values 0 to 6, not bit masks.
 */
namespace lanvaria.Objects
{
    public enum EThreadCommandPropertyType
    {
        tcptConnected = 0,
        tcptCommutating = 1,
        tcptInQueue = 2,
        tcptInRule = 3,
        tcptReserved = 4,
        tcptReserving = 5,
        tcptFlashing = 6,
    }
}
