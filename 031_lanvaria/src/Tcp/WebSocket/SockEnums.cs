/*
 * WebSocket message format and protocol version enums. Each version value is the number in its
 * name, and the VerNN aliases share those values.
 */
using System.Net.Sockets;

using lanvaria;

namespace lanvaria.Tcp.WebSocket
{
    public enum EWebSocketFormat
    {
        None = 0,
        JSON = 1,
        XML = 2
    }

    /// <summary>
    /// Because each alias equals an earlier member, Enum.ToString on such a value may return either
    /// name.
    /// </summary>
    public enum EWebSocketProtoVersion
    {
        v75 = 75,

        v76 = 76,

        v7 = 7,
        v8 = 8,
        v13rfc = 13,

        // The names the CRM settings (034) give them.
        Ver75 = v75,
        Ver76 = v76,
        Ver07 = v7,
        Ver08 = v8,
        Ver13 = v13rfc
    }
}
