/*
 * None is 0 and comes before the named sources, so a value that was never set means no source.
 */
namespace lanvaria.Objects
{
    /// <summary>
    /// Откуда начинался дозвон
    /// </summary>
    public enum EDialExtSource
    {
        None,
        desTask,
        desIVR,
        desFastExt,
        desACM,
        desPBX,
        desSVCScript,
        desSVCScriptTM,
        desSVCScriptACM,
        desEmergency,
    }
}
