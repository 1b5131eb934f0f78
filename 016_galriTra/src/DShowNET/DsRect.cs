/*
 * Rectangle as four 32-bit edge coordinates, laid out in native order.
 */
using System.Runtime.InteropServices;

namespace DShowNET
{
    [ComVisible(false)]
    public struct DsRECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
