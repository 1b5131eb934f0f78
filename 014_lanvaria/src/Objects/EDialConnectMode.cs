/*
 * Connect modes for dialing; Default is 0 and stands for an unset mode.
 */
namespace lanvaria.Objects
{
    public enum EDialConnectMode
    {
        Default,
        Connect,
        SDP,
    }
}
