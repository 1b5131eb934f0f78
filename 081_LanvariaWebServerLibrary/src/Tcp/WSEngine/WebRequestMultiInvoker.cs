/*
 * Request handler type that takes one WebRequestParam and returns the response string.
 */
namespace Lanvaria.WebServerLibrary.Tcp.WSEngine
{
    public delegate string WebRequestMultiInvoker(WebRequestParam param);
}
