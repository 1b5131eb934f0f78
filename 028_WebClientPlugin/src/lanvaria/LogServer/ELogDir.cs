/*
 * Log categories, numbered implicitly from 0 to 11 starting with Exception.
 */
namespace lanvaria.LogServer
{
    public enum ELogDir
    {
        Exception,
        Service,
        Starter,
        Voip,
        CTI,
        Watcher,
        WatcherTrace,
        Common,
        Copier,
        UsbRemoting,
        Hardware,
        Plugin
    }
}
