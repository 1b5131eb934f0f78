/*
 * Holds one day's call counters (total, busy and unavailable) as unsigned 64-bit values starting
 * at zero, with a date that CallStatManager sets to the date part only. The properties store
 * whatever they are given, without checks.
 */
using System;

namespace Lanvaria.AntiRobot.Core
{
    public class CallStatisticByDay
    {
        /// <summary>
        /// A new instance has DateTime.MinValue as its date until one is assigned.
        /// </summary>
        private DateTime m_Date = DateTime.MinValue;
        /// <summary>
        /// Только дата, время = 0:0:0
        /// </summary>
        public DateTime Date
        {
            get
            {
                return m_Date;
            }
            set
            {
                m_Date = value;
            }
        }

        /// <summary>
        /// ulong keeps the counters from going negative; CallStatManager only adds positive amounts
        /// cast from int.
        /// </summary>
        private ulong m_TotalCalls = 0;
        /// <summary>
        /// Количество всего вызовов
        /// </summary>
        public ulong TotalCalls
        {
            get
            {
                return m_TotalCalls;
            }
            set
            {
                m_TotalCalls = value;
            }
        }

        private ulong m_BusyCalls = 0;
        /// <summary>
        /// Количество занятых вызовов
        /// </summary>
        public ulong BusyCalls
        {
            get
            {
                return m_BusyCalls;
            }
            set
            {
                m_BusyCalls = value;
            }
        }
        /// <summary>
        /// Количество недоступных вызовов
        /// </summary>
        private ulong m_UnavailableCalls = 0;
        public ulong UnavailableCalls
        {
            get
            {
                return m_UnavailableCalls;
            }
            set
            {
                m_UnavailableCalls = value;
            }
        }
    }
}
