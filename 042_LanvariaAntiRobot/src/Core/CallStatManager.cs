/*
 * Keeps per-day call counters and a queue of rejected calls in memory, and writes them to the
 * database every 10 seconds and on Stop. Start loads every stored day into a dictionary keyed by
 * date. Update adds counts to today's entry and marks it changed. SaveChanges copies the changed
 * days and queued rejections under the lock, then makes the database calls after releasing it, so
 * on the timer path those calls do not hold the lock. Days are local calendar dates taken from
 * DateTime.Now.Date.
 */
using System;
using System.Collections.Generic;
using Lanvaria.Common.Utils;
using Lanvaria.Common.Timers;

namespace Lanvaria.AntiRobot.Core
{
    public class CallStatManager
    {
        private MethodInvokerSimple m_TimerCallback = null;
        private object m_Lock = new object();
        /// <summary>
        /// Keyed by the date part only; LoadFromDB and Update both drop the time, so lookups by
        /// DateTime.Now.Date match.
        /// </summary>
        private Dictionary<DateTime, CallStatisticByDayLocal> m_Statistic = new Dictionary<DateTime, CallStatisticByDayLocal>();
        /// <summary>
        /// Used only as the identity of the save timer for StartTimer and StopTimer.
        /// </summary>
        private object m_TimerObject = new object();
        private List<RejectedCall> m_RejectedCalls = new List<RejectedCall>();

        public CallStatManager()
        {
            m_TimerCallback = new MethodInvokerSimple(this.SaveChanges);
        }

        public void Start()
        {
            lock (m_Lock)
            {
                LoadFromDB();
                // Sets 10000 ms between automatic saves. LoadFromDB runs first under the same
                // lock, so no timed save runs before the stored days are in memory.
                GlobalTimer.StartTimer(m_TimerObject, 10000, m_TimerCallback, false);
            }
        }

        public void Stop()
        {
            lock (m_Lock)
            {
                // Saves pending changes before clearing; the reentrant lock lets SaveChanges take
                // m_Lock again here. Clearing afterwards means a later Start reloads everything
                // from the database.
                this.SaveChanges();
                GlobalTimer.StopTimer(m_TimerObject);
                m_Statistic.Clear();
            }
        }

        /// <summary>
        /// Returns exactly days entries, newest first: days = 3 gives today, yesterday and the day
        /// before, with zero counts for dates not in memory. A value of 0 or less gives an empty
        /// list. Entries are new copies, so callers cannot change the stored counters.
        /// </summary>
        public List<CallStatisticByDay> GetStatisticByDays(int days)
        {
            List<CallStatisticByDay> result = new List<CallStatisticByDay>();
            DateTime startDate = DateTime.Now.Date;
            lock (m_Lock)
            {
                for (int i = 0; i < days; i++)
                {
                    DateTime date = (startDate - TimeSpan.FromDays(i)).Date;
                    CallStatisticByDay stat = new CallStatisticByDay();
                    stat.Date = date;
                    CallStatisticByDayLocal tmp = null;
                    if (!m_Statistic.TryGetValue(date, out tmp))
                    {
                        stat.TotalCalls = 0;
                        stat.BusyCalls = 0;
                        stat.UnavailableCalls = 0;
                    }
                    else
                    {
                        stat.TotalCalls = tmp.Stat.TotalCalls;
                        stat.BusyCalls = tmp.Stat.BusyCalls;
                        stat.UnavailableCalls = tmp.Stat.UnavailableCalls;
                    }
                    result.Add(stat);
                }
            }
            return result;
        }

        /// <summary>
        /// Non-positive arguments are skipped one by one, e.g. Update(1, 0, -1) adds one total call
        /// only. A call with all three non-positive returns before today's entry is created. Counts
        /// go to the date at the moment of the call, so around midnight they land on the new day.
        /// </summary>
        public void Update(int total, int busy, int unavailable)
        {
            if (total <= 0 && busy <= 0 && unavailable <= 0)
            {
                return;
            }
            DateTime today = DateTime.Now.Date;
            lock (m_Lock)
            {
                CallStatisticByDayLocal tmp = null;
                if (!m_Statistic.TryGetValue(today, out tmp))
                {
                    tmp = new CallStatisticByDayLocal();
                    tmp.Stat = new CallStatisticByDay();
                    tmp.Stat.Date = today;
                    m_Statistic.Add(tmp.Stat.Date, tmp);
                }

                if (total > 0)
                {
                    tmp.Stat.TotalCalls += (ulong)total;
                }
                if (busy > 0)
                {
                    tmp.Stat.BusyCalls += (ulong)busy;
                }
                if (unavailable > 0)
                {
                    tmp.Stat.UnavailableCalls += (ulong)unavailable;
                }
                // Marks the day so the next SaveChanges writes it; entries are only flagged, never
                // removed.
                tmp.Changed = true;
            }
        }

        /// <summary>
        /// Rejected calls wait in memory until the next save, which empties the list, so each
        /// queued call goes out with one save.
        /// </summary>
        public void AddRejectedCall(string target, DateTime time, string etalonType, string etalonPath)
        {
            lock (m_Lock)
            {
                RejectedCall call = new RejectedCall();
                call.Target = target;
                call.Time = time;
                call.EtalonType = etalonType;
                call.EtalonPath = etalonPath;
                m_RejectedCalls.Add(call);
            }
        }

        private void SaveChanges()
        {
            List<CallStatisticByDay> list = new List<CallStatisticByDay>();
            List<RejectedCall> rejected = new List<RejectedCall>();
            lock (m_Lock)
            {
                // Changed flags are reset while copying, before any database call, so a later
                // Update flags the day again and its new totals go out on the next save.
                foreach (KeyValuePair<DateTime, CallStatisticByDayLocal> kvp in m_Statistic)
                {
                    if (kvp.Value.Changed)
                    {
                        CallStatisticByDay tmp = new CallStatisticByDay();
                        tmp.Date = kvp.Value.Stat.Date;
                        tmp.TotalCalls = kvp.Value.Stat.TotalCalls;
                        tmp.BusyCalls = kvp.Value.Stat.BusyCalls;
                        tmp.UnavailableCalls = kvp.Value.Stat.UnavailableCalls;
                        list.Add(tmp);

                        kvp.Value.Changed = false;
                    }
                }
                rejected.AddRange(m_RejectedCalls);
                m_RejectedCalls.Clear();
            }

            foreach (CallStatisticByDay stat in list)
            {
                GlobalStorage.DBStorage.DBProvider.CallStat_AddOrUpdate(stat);
            }
            foreach (RejectedCall rc in rejected)
            {
                GlobalStorage.DBStorage.DBProvider.AddRejectedCall(rc.Time, rc.Target, rc.EtalonType, rc.EtalonPath);
            }
        }

        private void LoadFromDB()
        {
            m_Statistic.Clear();
            // int.MaxValue as the day count asks for every stored day.
            List<CallStatisticByDay> tmpList = GlobalStorage.DBStorage.DBProvider.CallStat_GetByDays(int.MaxValue);
            foreach (CallStatisticByDay stat in tmpList)
            {
                // Drops any time part so the key matches DateTime.Now.Date lookups; a duplicate
                // date among the stored rows would make Add throw.
                stat.Date = stat.Date.Date;
                CallStatisticByDayLocal t = new CallStatisticByDayLocal();
                t.Stat = stat;
                t.Changed = false;
                m_Statistic.Add(stat.Date, t);
            }
        }





        /// <summary>
        /// Pairs a day's counters with a dirty flag; new entries start flagged, while LoadFromDB
        /// clears the flag for rows already stored.
        /// </summary>
        private class CallStatisticByDayLocal
        {
            public CallStatisticByDay Stat;
            public bool Changed = true;
        }
        
        
        
        
        /// <summary>
        /// Holds one rejected call until SaveChanges passes it to AddRejectedCall.
        /// </summary>
        private class RejectedCall
        {
            public string Target
            {
                get;
                set;
            }
            public DateTime Time
            {
                get;
                set;
            }
            public string EtalonType
            {
                get;
                set;
            }
            public string EtalonPath
            {
                get;
                set;
            }
        }
    }
}
