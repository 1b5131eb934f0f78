/*
 * Client connection states; csDisconnected is 0 and is the default value.
 */
namespace lanvaria.Objects
{
    public enum EClientState
    {
        csDisconnected,
        csDisconnectedOfAIS,
        csConnected,
    }
}
