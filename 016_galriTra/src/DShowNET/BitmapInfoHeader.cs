/*
 * Sequential layout of the Windows BITMAPINFOHEADER for native calls; its fields add up to 40
 * bytes, the value Size normally holds.
 */
using System.Runtime.InteropServices;

namespace DShowNET
{
    [StructLayout(LayoutKind.Sequential, Pack = 2), ComVisible(false)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }
}
