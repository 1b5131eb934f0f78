/*
 * Format selector with explicit values: None 0, JSON 1, XML 2.
 */
namespace Lanvaria.WebServerLibrary.Tcp.WebSocket
{
    public enum EWebSocketFormat
    {
        None = 0,
        JSON = 1,
        XML = 2
    }
}
