/*
 * COM callback interface; Progress receives a copy operation's progress as an integer and returns
 * an HRESULT directly.
 */
using System;
using System.Runtime.InteropServices;

namespace DShowNET
{
    [ComImport, Guid("670d1d20-a068-11d0-b3f0-00aa003761c5"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComVisible(true)]
    public interface IAMCopyCaptureFileProgress
    {
        [PreserveSig]
        int Progress(
            int iProgress);
    }
}
