/*
 * Version codes mixing explicit and implicit values: v75 is 75, v76 is 76, v7 is 7, v8 is 8,
 * v13rfc is 13.
 */
namespace Lanvaria.WebServerLibrary.Tcp.WebSocket
{
    public enum EWebSocketProtoVersion
    {
        v75 = 75,
        v76,
        v7 = 7,
        /// <summary>
        /// This value comes from its position after v7, so reordering members would change it.
        /// </summary>
        v8,
        v13rfc = 13
    }
}
