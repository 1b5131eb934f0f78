/*
 * Readonly fields and no constructor: the values stay zero unless the struct is filled from raw
 * memory.
 */
using System;

namespace lanvaria.KeyHook
{
    public struct KeyboardHookStruct
    {
        public readonly int VirtualKeyCode;
        public readonly int ScanCode;
        public readonly int Flags;
        public readonly int Time;
        public readonly IntPtr ExtraInfo;
    }
}
