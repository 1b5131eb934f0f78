/*
 * Distinguishes design-time from run-time operation, as its two values name.
 */
namespace galriTra.WebFormDesignerCef
{
    public enum ERunnerMode
    {
        rmDesignTime,
        rmRunTime
    }
}
