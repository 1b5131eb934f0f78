/*
 * Point of two 32-bit integer coordinates in native field order.
 */
using System.Runtime.InteropServices;

namespace DShowNET
{
    [ComVisible(false)]
    public struct DsPOINT
    {
        public int X;
        public int Y;
    }
}
