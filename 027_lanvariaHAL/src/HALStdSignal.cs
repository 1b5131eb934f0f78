/*
 * Values are implicit. The four keypad rows give 0–15, so DTMF_0 is 13, DTMF_Click is 16 and
 * SignalPBX is 17.
 */
namespace lanvaria.HAL
{
    public enum HALStdSignal
    {
        DTMF_1, DTMF_2, DTMF_3, DTMF_A,
        DTMF_4, DTMF_5, DTMF_6, DTMF_B,
        DTMF_7, DTMF_8, DTMF_9, DTMF_C,
        DTMF_Asterisk, DTMF_0, DTMF_Mesh, DTMF_D,
        DTMF_Click, 
        SignalPBX, SignalCity, SignalBusy, SignalLong, SignalNone, SignalRing
    }
}
