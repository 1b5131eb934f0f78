/*
 * Actions use values 1 to 8; the past-tense kinds Flashed, Restored and Aborted take 11 to 13,
 * which leaves a gap.
 */
namespace lanvaria.Objects
{
    public enum EFlashHoldType
    {
        Put = 1,
        Return = 2,
        Abort = 3,
        Lost = 4,
        Switch = 5,
        Invite = 6,
        Between = 7,
        Next = 8,
        Flashed = 11, // 0x0000000B
        Restored = 12, // 0x0000000C
        Aborted = 13, // 0x0000000D
    }
}
