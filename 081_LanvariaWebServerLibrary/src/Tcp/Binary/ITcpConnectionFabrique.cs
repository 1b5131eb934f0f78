/*
 * Factory contract that builds an ITcpConnectionHandler from an int hash code.
 */
namespace Lanvaria.WebServerLibrary.Tcp.Binary
{
    public interface ITcpConnectionFabrique
    {
        ITcpConnectionHandler CreateObject(int hashcode);
    }
}
