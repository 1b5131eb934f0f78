/*
 * Defines a timer that starts and stops, with an optional state argument, and a factory that
 * creates such timers.
 */
using System;

namespace Lanvaria.Common.Timers
{
    public interface ITimer
    {
        void Start(int interval, bool periodical, Action callback);
        void Start(int interval, bool periodical, Action<object> callback, object state);
        void Stop();
    }

    public interface ITimerFactory
    {
        ITimer Create();
    }
}
