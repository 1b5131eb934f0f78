/*
 * Three log entry kinds, numbered 0 to 2 in declared order.
 */
using System;

namespace lanvaria.LogServer
{
    public enum ELogType
    {
        Exception,
        Information,
        HWError,
    }
}
