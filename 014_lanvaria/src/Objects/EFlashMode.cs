/*
 * Flash modes; Default is 0 and applies when no mode is given.
 */
namespace lanvaria.Objects
{
    public enum EFlashMode
    {
        Default,
        Abort,
        SwitchBetween,
        Next,
    }
}
