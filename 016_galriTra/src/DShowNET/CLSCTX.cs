/*
 * COM creation context flags; All (0x17) equals Inproc (0x03) | Server (0x15).
 */
using System;

namespace DShowNET
{
    [Flags]
    internal enum CLSCTX
    {
        Inproc = 0x03,
        Server = 0x15,
        All    = 0x17
    };
}
