/*
 * COM interface for reading and setting a pin's media format and enumerating its capabilities.
 * Formats pass as raw pointers to native media-type structures, and HRESULTs come back as ints.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DShowNET
{
    [ComImport, Guid("C6E13340-30AC-11d0-A18C-00A0C9118956"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComVisible(true)]
    public interface IAMStreamConfig      
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetFormat(
            [In] IntPtr pmt);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetFormat(
            out IntPtr pmt);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetNumberOfCapabilities(
            out int piCount,
            out int piSize);

        /// <summary>
        /// pSCC must point to a buffer of the size reported by GetNumberOfCapabilities.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetStreamCaps(
            int iIndex, 
            out IntPtr pmt, 
            [In] IntPtr pSCC);
    }
}
