/*
 * Callback type that takes one ISocketLike connection and returns nothing.
 */
namespace Lanvaria.WebServerLibrary.Tcp
{
    public delegate void HandleClientTcpConnectionInvoker(ISocketLike sock);
}
