using System;
using System.Runtime.InteropServices;

namespace DShowNET
{
    /// <summary>
    /// Method order defines the vtable slots after IUnknown, so methods must not be reordered,
    /// inserted or removed. Each getter directly follows its setter, as the slots require.
    /// </summary>
    [ComImport, Guid("54C39221-8380-11d0-B3F0-00AA003761C5"), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComVisible(true)]
    public interface IAMAudioInputMixer
    {
        int put_Enable(
            [In] bool fEnable);

        int get_Enable(
            out bool pfEnable);

        int put_Mono(
            [In] bool fMono);
 
        int get_Mono(
            out bool pfMono);
 
        int put_MixLevel(
            [In] double Level);
 
        int get_MixLevel(
            out double pLevel);
 
        int put_Pan(
            [In] double Pan);
 
        int get_Pan(
            out double pPan);
 
        int put_Loudness(
            [In] bool fLoudness);
 
        int get_Loudness(
            out bool pfLoudness);
 
        int put_Treble(
            [In] double Treble);
 
        int get_Treble(
            out double pTreble);
 
        int get_TrebleRange(
            out double pRange);
 
        int put_Bass(
            [In] double Bass);
 
        int get_Bass(
            out double pBass);
 
        int get_BassRange(
            out double pRange);
    }
}
