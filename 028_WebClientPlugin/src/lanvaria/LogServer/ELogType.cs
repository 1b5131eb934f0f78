/*
 * Log entry kinds, implicitly 0 to 2; Exception is the default.
 */
namespace lanvaria.LogServer
{
    public enum ELogType
    {
        Exception,
        Information,
        HWError
    }
}
