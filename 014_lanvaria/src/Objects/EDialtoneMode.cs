/*
 * Tone modes; Undefined is 0 and stands for a value that was never set.
 */
namespace lanvaria.Objects
{
    public enum EDialtoneMode
    {
        Undefined,
        Dialtone,
        Nodialtone,
        Outerbusy,
        Backring,
        Vad,
    }
}
