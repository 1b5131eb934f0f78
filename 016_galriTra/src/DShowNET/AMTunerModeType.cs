/*
 * Tuner modes as bit flags, combinable with |; Default is zero, no bit set.
 */
using System;
using System.Runtime.InteropServices;

namespace DShowNET
{
    [Flags, ComVisible(false)]
    public enum AMTunerModeType
    {
        Default = 0x0000,
        TV = 0x0001,
        FMRadio = 0x0002,
        AMRadio = 0x0004,
        Dss = 0x0008,
    }
}
