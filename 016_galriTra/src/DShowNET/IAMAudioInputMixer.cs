/*
 * COM interface that reads and writes one audio input's mixer settings in get_/put_ pairs, with
 * ranges reported for treble and bass.
 */
using System;
using System.Runtime.InteropServices;

namespace DShowNET
{
    /// <summary>
    /// The Guid selects the native interface, and because it derives from IUnknown the methods must
    /// stay in this order to match its vtable.
    /// </summary>
    [ComImport, Guid("54C39221-8380-11d0-B3F0-00AA003761C5"), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComVisible(true)]
    public interface IAMAudioInputMixer
    {
        /// <summary>
        /// PreserveSig returns each HRESULT as the int result instead of turning failures into
        /// exceptions, so callers must check it.
        /// </summary>
        [PreserveSig]
        int put_Enable(
            [In] bool fEnable);

        /// <summary>
        /// Output flags are marshaled as 4-byte Win32 BOOL values.
        /// </summary>
        [PreserveSig]
        int get_Enable(
            [MarshalAs(UnmanagedType.Bool)] out bool pfEnable);

        [PreserveSig]
        int put_Mono(
            [In] bool fMono);
 
        [PreserveSig]
        int get_Mono(
            [MarshalAs(UnmanagedType.Bool)] out bool pfMono);
 
        [PreserveSig]
        int put_MixLevel(
            [In] double Level);
 
        [PreserveSig]
        int get_MixLevel(
            out double pLevel);
 
        [PreserveSig]
        int put_Pan(
            [In] double Pan);
 
        [PreserveSig]
        int get_Pan(
            out double pPan);
 
        [PreserveSig]
        int put_Loudness(
            [In] bool fLoudness);
 
        [PreserveSig]
        int get_Loudness(
            [MarshalAs(UnmanagedType.Bool)] out bool pfLoudness);
 
        [PreserveSig]
        int put_Treble(
            [In] double Treble);
 
        [PreserveSig]
        int get_Treble(
            out double pTreble);
 
        [PreserveSig]
        int get_TrebleRange(
            out double pRange);
 
        [PreserveSig]
        int put_Bass(
            [In] double Bass);
 
        [PreserveSig]
        int get_Bass(
            out double pBass);
 
        [PreserveSig]
        int get_BassRange(
            out double pRange);
    }
}
