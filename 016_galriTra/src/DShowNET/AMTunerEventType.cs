/*
 * Event codes from a tuner; Changed is the one value defined.
 */
using System.Runtime.InteropServices;

namespace DShowNET
{
    [ComVisible(false)]
    public enum AMTunerEventType
    {
        Changed = 0x0001
    }
}
