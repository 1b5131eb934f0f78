/*
 * Tuner signal states: NA as -1, no signal, or signal present.
 */
using System.Runtime.InteropServices;

namespace DShowNET
{
    [ComVisible(false)]
    public enum AMTunerSignalStrength
    {
        NA = -1,
        NoSignal = 0,
        SignalPresent = 1
    }
}
