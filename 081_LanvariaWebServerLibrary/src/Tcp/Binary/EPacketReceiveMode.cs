/*
 * Four packet states (NoHeader, WrongHeader, NoContent, Ready) with implicit values zero through
 * three.
 */
namespace Lanvaria.WebServerLibrary.Tcp.Binary
{
    public enum EPacketReceiveMode
    {
        NoHeader,
        WrongHeader,
        NoContent,
        Ready
    }
}
