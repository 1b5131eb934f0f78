/*
 * Negative sub-channel values with special meaning: NoTune and Default.
 */
using System.Runtime.InteropServices;

namespace DShowNET
{
    [ComVisible(false)]
    public enum AMTunerSubChannel
    {
        NoTune = -2,
        Default = -1
    }
}
