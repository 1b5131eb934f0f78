/*
 * Three event modes: Sync = 0, Async = 1 and OneThread = 2.
 */
namespace lanvaria.Objects
{
    public enum EEventMode
    {
        Sync,
        Async,
        OneThread,
    }
}
