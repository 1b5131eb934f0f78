/*
 * Reads Environment.TickCount, milliseconds since system start, which wraps past int.MaxValue.
 */
using System;

namespace Lanvaria.Common.Timers
{
    public class TickCounter: ITickCounter
    {
        public int Current
        {
            get
            {
                return Environment.TickCount;
            }
        }
    }
}
