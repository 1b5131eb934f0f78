using System;
using System.Runtime.InteropServices;

namespace DShowNET
{
    /// <summary>
    /// cElems counts the GUIDs at pElems; the receiver frees pElems with Marshal.FreeCoTaskMem.
    /// </summary>
    [ComVisible(false)]
    public struct DsCAUUID    // Counted array of UUIDs 
    {
        public int cElems;  // Count of elements
        public IntPtr pElems; // Pointer to elements
    }
}
