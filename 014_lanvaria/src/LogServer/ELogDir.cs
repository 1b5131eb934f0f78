/*
 * Log categories numbered from zero in declared order, with Exception first.
 */
using System;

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
        Plugin,
    }
}
