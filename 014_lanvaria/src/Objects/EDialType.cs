/*
 * Tone (0) or pulse (1) dialing.
 */
namespace lanvaria.Objects
{
    public enum EDialType
    {
        dtTone,
        dtPulse,
    }
}
