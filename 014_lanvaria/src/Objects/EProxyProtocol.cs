/*
 * None 0, HTTP 10, SOCKS5 20; these values differ from EIMProxyProtocol's, so convert between the
 * two by name, not by cast.
 */
namespace lanvaria.Objects
{
    public enum EProxyProtocol
    {
        None = 0,
        HTTP = 10, // 0x0000000A
        SOCKS5 = 20, // 0x00000014
    }
}
