/*
 * Monitors the running service through one shared instance. It tracks nested, time-limited calls
 * per thread and logs calls that run past their limit. It also logs memory, handle, CPU and
 * performance-counter figures on a schedule, and measures how late 100 ms ticks arrive. Callers
 * wrap work in Enter and Exit, which push and pop frames in a per-thread CThreadWatch kept in the
 * shared m_ThreadHash. The one-second WatchTimer takes a snapshot of that table, logs any thread
 * whose innermost frame has overrun, then builds the resource report from process samples and
 * cached counters. Init must run before Start, ProcCount or the TactatorLogType setter, since they
 * all reach state through the m_w instance it creates.
 */
using System;
using System.Timers;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

using lanvaria.Classes;
using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Objects.Static;

namespace lanvaria.Service
{
    /// <summary>
    /// Only the private constructor creates instances, and Init keeps the single live one in m_w;
    /// the static members reach instance state through that field.
    /// </summary>
    public class Watcher
    {
        /// <summary>
        /// Selects what GetPerformanceString reads: Basic adds four fixed system counters, Custom
        /// adds the counters named in the PerformanceCounterN settings, and BasicAndCustom adds
        /// both; ReinitConfig clamps a configured number to 0..3.
        /// </summary>
        public enum EPerformanceLogType { None = 0, Basic = 1, Custom = 2, BasicAndCustom = 3,
            // The names the system settings (013) give them.
            BaseCounters = Basic, CustomCounters = Custom, BaseAndCustomCounters = BasicAndCustom }
        /// <summary>
        /// None skips the resource report, ProcessesSec writes it on every accepted one-second
        /// tick, and ProcessesMin writes it every sixtieth tick. The two thread values add a
        /// per-thread CPU table; the active-threads value hides threads at 0.1% or less.
        /// </summary>
        public enum EResourceLogType { None = 0, ProcessesSec = 1, ProcessesAndActiveThreads = 2, ProcessesAndAllThreads = 3, ProcessesMin = 4,
            // The names the system settings (013) give them.
            Process = ProcessesSec, ProcessAndActiveThreads = ProcessesAndActiveThreads, ProcessAndAllThreads = ProcessesAndAllThreads, ProcessWithTimeByMinutes = ProcessesMin }
        /// <summary>
        /// Each value fixes the smallest tick gap, in milliseconds, that CheckTactator logs; None
        /// stops the tactator timer and thread.
        /// </summary>
        public enum ETactatorLogType { None = 0, g120 = 1, g200 = 2, g500 = 3, g1000 = 4, g5000 = 5,
            // The names the system settings (013) give them.
            Pause120ms = g120, Pause200ms = g200, Pause500ms = g500, Pause1s = g1000, Pause5s = g5000 }
        public enum EPrintMemoryMap { None = 0, m5 = 5, m10 = 10, m30 = 30, h1 = 60, h6 = 360 }

        /// <summary>
        /// TactThreadFunc loops while this is true. StartTactators returns early when it is already
        /// set, so a second start creates no second timer or thread.
        /// </summary>
        private volatile bool m_TactatorActive = false;
        /// <summary>
        /// Signalled while no tactator thread is running. TactThreadFunc resets it on entry and
        /// sets it in its finally block, and StopTactators waits for that signal.
        /// </summary>
        private ManualResetEvent m_TactThreadEvent = null;
        private System.Timers.Timer m_TactTimer = null;
        /// <summary>
        /// Last tick seen by the timer handler and by the thread loop. Gaps are taken with uint
        /// subtraction, so a wrap of Environment.TickCount still yields the right difference.
        /// </summary>
        private volatile uint m_TactTimerTick = 0;
        private volatile uint m_TactThreadTick = 0;
        /// <summary>
        /// TactThreadFunc waits on this event for up to 100 ms on each pass, which paces its loop
        /// while the event stays unsignalled.
        /// </summary>
        private ManualResetEvent m_StopEvent = null;
        /// <summary>
        /// Serialises StartTactators and StopTactators so a start and a stop cannot interleave.
        /// </summary>
        private object m_TactStartStopLock = new object();
        /// <summary>
        /// Guards the read-and-replace of m_TactTimerTick, because System.Timers.Timer can raise
        /// Elapsed on several pool threads at once.
        /// </summary>
        private object m_TactTimerLock = new object();

        /// <summary>
        /// Threshold in ms that CheckTactator compares against. For None it is uint.MaxValue, so no
        /// gap qualifies.
        /// </summary>
        private static uint m_TactatorMinLogValue = 200;
        private static uint m_TactatorLowMaxValue = 50;
        private static ETactatorLogType m_TactatorLogType = ETactatorLogType.g200;
        public static ETactatorLogType TactatorLogType
        {
            get { return m_TactatorLogType; }
            // The thresholds are updated before the start or stop call, so a running timer and
            // thread use the new limit on their next tick. Setting a non-None value while the
            // tactators run is harmless because StartTactators returns when already active. The
            // setter goes through m_w, so Init must have run first.
            set
            {
                m_TactatorLogType = value;
                switch (m_TactatorLogType)
                {
                    case ETactatorLogType.None:
                        m_TactatorMinLogValue = uint.MaxValue;
                        m_TactatorLowMaxValue = 0;
                        break;
                    case ETactatorLogType.g5000:
                        m_TactatorMinLogValue = 5000;
                        m_TactatorLowMaxValue = 2;
                        break;
                    case ETactatorLogType.g1000:
                        m_TactatorMinLogValue = 1000;
                        m_TactatorLowMaxValue = 10;
                        break;
                    case ETactatorLogType.g500:
                        m_TactatorMinLogValue = 500;
                        m_TactatorLowMaxValue = 20;
                        break;
                    case ETactatorLogType.g200:
                        m_TactatorMinLogValue = 200;
                        m_TactatorLowMaxValue = 50;
                        break;
                    case ETactatorLogType.g120:
                        m_TactatorMinLogValue = 120;
                        m_TactatorLowMaxValue = 80;
                        break;
                }
                if (m_TactatorLogType == ETactatorLogType.None)
                {
                    m_w.StopTactators();
                }
                else
                {
                    m_w.StartTactators();
                }
            }
        }

        /// <summary>
        /// Creates each event once. m_TactThreadEvent starts signalled, so a stop issued before any
        /// thread has run does not block.
        /// </summary>
        private void InitTactators()
        {
            if (m_StopEvent == null)
            {
                m_StopEvent = new ManualResetEvent(false);
            }
            if (m_TactThreadEvent == null)
            {
                m_TactThreadEvent = new ManualResetEvent(true);
            }
        }
        /// <summary>
        /// Arms a 100 ms timer and starts a background thread with AboveNormal priority and a
        /// 131072-byte stack; both measure how late their next tick comes. Both baselines are set
        /// to the current tick first, so the first measured gap is a real interval rather than the
        /// whole uptime.
        /// </summary>
        private void StartTactators()
        {
            bool bEntered = false;

            try
            {
                Monitor.Enter(m_TactStartStopLock, ref bEntered);

                if (m_TactatorActive) return;

                m_TactatorActive = true;
                m_TactTimerTick = (uint)Environment.TickCount;
                m_TactThreadTick = (uint)Environment.TickCount;

                System.Timers.Timer tim = new System.Timers.Timer(100);
                m_TactTimer = tim;
                tim.Elapsed += new ElapsedEventHandler(TactTimer_Elapsed);
                tim.Start();
                Thread tacThread = new Thread(TactThreadFunc, 131072);
                tacThread.Name = "TactatorThread";
                tacThread.Priority = ThreadPriority.AboveNormal;
                tacThread.IsBackground = true;
                tacThread.Start();
            }
            finally
            {
                if (bEntered) Monitor.Exit(m_TactStartStopLock);
            }

            // Reached only after an actual start: the early return inside the lock leaves the
            // method before this line.
            LogServer.WatcherLog.Write("Tact", "Tactators were started (timer, thread)");
        }
        /// <summary>
        /// Disposes the timer, then blocks until the thread has exited and set m_TactThreadEvent.
        /// The thread notices m_TactatorActive is false after its current wait of at most 100 ms.
        /// The wait happens only if the tactators were active, and it holds m_TactStartStopLock, so
        /// a concurrent StartTactators waits until the old thread is gone.
        /// </summary>
        private void StopTactators()
        {
            bool bEntered = false, bWasActive = false;

            try
            {
                Monitor.Enter(m_TactStartStopLock, ref bEntered);

                bWasActive = m_TactatorActive;
                m_TactatorActive = false;

                if (m_TactTimer != null)
                {
                    m_TactTimer.Stop();
                    m_TactTimer.Close();
                    m_TactTimer.Dispose();
                    m_TactTimer = null;
                    LogServer.WatcherLog.Write("Tact", "Tactator Timer was stopped");
                }

                if (bWasActive && m_TactThreadEvent != null)
                {
                    ApiEvent.WaitForEventCtrl(m_TactThreadEvent, -1);
                }

                // TactThreadFunc skips its measurement while its tick is zero; StartTactators sets
                // fresh baselines before anything runs again.
                m_TactTimerTick = 0;
                m_TactThreadTick = 0;
            }
            finally
            {
                if (bEntered) Monitor.Exit(m_TactStartStopLock);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 100 ms and measures the gap outside CheckTactator's
        /// logging. Example: previous tick 1000 and now 1350 give a span of 350, which is logged as
        /// MoreXX with g200 and dropped with g500.
        /// </summary>
        private void TactTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            uint span = 0;
            uint nowTick = (uint)Environment.TickCount;

            // механика блокировки
            bool bEntered = false;
            try
            {
                Monitor.Enter(m_TactTimerLock, ref bEntered);
                span = nowTick - m_TactTimerTick;
                m_TactTimerTick = nowTick;
            }
            finally
            {
                if (bEntered) Monitor.Exit(m_TactTimerLock);
            }

            CheckTactator(span, "Timers");
        }
        /// <summary>
        /// Each pass measures the time since the previous pass, which is the 100 ms wait plus the
        /// loop's own work. An exception ends the loop, and the finally block still signals
        /// m_TactThreadEvent so StopTactators is not left waiting.
        /// </summary>
        private void TactThreadFunc()
        {
            uint span = 0;

            try
            {
                m_TactThreadEvent.Reset();
                while (m_TactatorActive)
                {
                    if (m_TactThreadTick > 0)
                    {
                        span = (uint)Environment.TickCount - m_TactThreadTick;
                        CheckTactator(span, "Thread");
                    }
                    // The baseline is taken after CheckTactator, so time spent writing the log is
                    // not counted in the next gap.
                    m_TactThreadTick = (uint)Environment.TickCount;

                    ApiEvent.WaitForEventCtrl(m_StopEvent, 100);
                }
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
            }
            finally
            {
                LogServer.WatcherLog.Write("Tact", "Tactator Thread has exited");
                m_TactThreadEvent.Set();
            }
        }
        /// <summary>
        /// Drops gaps up to 120 ms (the 100 ms period plus 20 ms of slack) and gaps below the
        /// configured threshold, then tags the entry with more X's the larger the gap. Example with
        /// g500: 450 ms is dropped, 700 ms is logged as MoreXXX, and 6000 ms as MoreXXXXX.
        /// </summary>
        private void CheckTactator(uint span, string src)
        {
            if (span <= 100 + 20)
                return;

            if (span < m_TactatorMinLogValue)
                return;

            if (span > 5000)
            {
                LogServer.WatcherLog.Write("Tact", "MoreXXXXX. " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
            }
            else if (span > 1000)
            {
                LogServer.WatcherLog.Write("Tact", "MoreXXXX.  " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
            }
            else if (span > 500)
            {
                LogServer.WatcherLog.Write("Tact", "MoreXXX.   " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
            }
            else if (span > 200)
            {
                LogServer.WatcherLog.Write("Tact", "MoreXX.    " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
            }
            else if (span > 100 + 20)
            {
                // Covers gaps of 121 to 200 ms. These pass the threshold only with g120, or at
                // exactly 200 ms with g200.
                LogServer.WatcherLog.Write("Tact", "MoreX.     " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
            }
        }

        #region Main Functions
        /// <summary>
        /// Serialises the start of WatchTimer_Elapsed so that overlapping timer callbacks cannot
        /// both pass the 800 ms check.
        /// </summary>
        private object m_FilterLock = new object();

        /// <summary>
        /// Filled from ResourceCounter's OnWatcher event and printed in the SERVERSVC line as tmr,
        /// evt and thr=total/active.
        /// </summary>
        private CLocalResourceUsage m_LocalResources = new CLocalResourceUsage();
        /// <summary>
        /// Divisor that turns CPU time into a share of all logical processors. The constructor sets
        /// it, and ProcCount can override it.
        /// </summary>
        private int m_ProcCount = 1;

        /// <summary>
        /// Last CPU sample per process id, stored as a boxed array {tick, total CPU ticks, user CPU
        /// ticks}.
        /// </summary>
        private Hashtable m_ProcValues = new Hashtable();
        /// <summary>
        /// Same as m_ProcValues but keyed by thread id, with the thread's start time as a fourth
        /// element.
        /// </summary>
        private Hashtable m_ThreadValues = new Hashtable();

        /// <summary>
        /// PerformanceCounter objects cached by the key category|counter|instance, so NextValue can
        /// measure across report cycles.
        /// </summary>
        private Hashtable m_PerfHash = new Hashtable();

        public class CLocalResourceUsage
        {
            public int CountTimers;
            public int CountEvents;
            public int CountThreads;
            public int CountActiveThreads;
            public CLocalResourceUsage() { }
        }

        /// <summary>
        /// Pairs a thread with its CPU percentages for the thread table. CompareTo orders by total
        /// percentage, ascending, and treats any other object type as equal.
        /// </summary>
        private class CThreadProcTime : IComparable
        {
            public ProcessThread m_ProcessThread;
            public double m_Total;
            public double m_User;
            public CThreadProcTime() { }

            public int CompareTo(object obj)
            {
                if (obj is CThreadProcTime)
                {
                    return m_Total.CompareTo((obj as CThreadProcTime).m_Total);
                }
                return 0;
            }
        }

        /// <summary>
        /// Creates the one-second WatchTimer, which stays stopped until StartTimer, and derives the
        /// processor count from the process affinity mask.
        /// </summary>
        private Watcher()
        {
            WatchTimer = new System.Timers.Timer(1000);
            WatchTimer.Elapsed += new ElapsedEventHandler(WatchTimer_Elapsed);

            int procCount = 1;
            // The loop yields the position of the highest set bit in the mask: 0b1011 gives 4 and
            // 0xFF gives 8. A negative mask skips the loop, and Math.Max then makes the count 1.
            long affInt = System.Diagnostics.Process.GetCurrentProcess().ProcessorAffinity.ToInt64();
            procCount = 0;
            while (affInt > 0)
            {
                affInt >>= 1;
                ++procCount;
            }
            m_ProcCount = Math.Max(procCount, 1);

            Log.Write(string.Format("Found {0} logical processors (cores)", m_ProcCount));
        }

        private void StartTimer()
        {
            if (WatchTimer != null)
            {
                WatchTimer.Start();
            }
        }
        private void StopTimer()
        {
            if (WatchTimer != null)
            {
                WatchTimer.Stop();
            }
        }
        /// <summary>
        /// Disposes the shared timer and nulls it; after that, StartTimer and StopTimer do nothing.
        /// </summary>
        private void Close()
        {
            if (WatchTimer != null)
            {
                WatchTimer.Stop();
                WatchTimer.Close();
                WatchTimer.Dispose();
                WatchTimer = null;
            }
        }

        /// <summary>
        /// Static, although the constructor fills it, so each new instance from Init replaces the
        /// previous timer; Init stops the old timer first.
        /// </summary>
        private static System.Timers.Timer WatchTimer = null;

        private static EResourceLogType m_ResourceLogType = EResourceLogType.ProcessesMin;
        private static EPerformanceLogType m_PerformanceLogType = EPerformanceLogType.None;

        #region WatchTimer

        /// <summary>
        /// Tick of the last accepted WatchTimer_Elapsed run. It starts at 0, so the first run is
        /// accepted once the tick count is at least 800.
        /// </summary>
        private volatile uint m_WatcherLastTick = 0;

        /// <summary>
        /// Accepted runs since the last resource report.
        /// </summary>
        private volatile int WatchTicks = 0;
        /// <summary>
        /// Tick at which the last resource report was finished. It is also the baseline for newly
        /// seen threads in GetProcessThreadString.
        /// </summary>
        private volatile uint m_LastTick = 0;
        /// <summary>
        /// Tick of the last active-thread stack dump.
        /// </summary>
        private volatile uint m_LastStackTick = 0;

        /// <summary>
        /// Does three things in order. It rejects callbacks that come too soon, logs threads whose
        /// innermost monitored call has overrun its timeout, and writes the resource report every
        /// first or sixtieth accepted run.
        /// </summary>
        private void WatchTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            uint nowTick = (uint)Environment.TickCount;
            uint d = nowTick - m_WatcherLastTick;
            // Accepts a run only when at least 800 ms have passed since the last accepted one. A d
            // above 4294957295 means the current tick is up to 10000 ms behind the stored one,
            // because the uint subtraction wrapped, and is rejected too. The test is repeated
            // under m_FilterLock because two callbacks can pass this first check together.
            if ((d < 800) || (d > 4294957295))
            {
                // строго 1000 миллисекунд - не считаем
                return;
            }

            try
            {
                // Проверяем запущенные функции
                CThreadWatch[] wth;

                // блокировка объекта
                bool bEntered = false;
                try
                {
                    Monitor.Enter(m_FilterLock, ref bEntered);

                    nowTick = (uint)Environment.TickCount;
                    d = nowTick - m_WatcherLastTick;
                    if ((d < 800) || (d > 4294957295))
                    {
                        // строго 1000 миллисекунд - не считаем
                        return;
                    }
                    // Also keeps 800 ms between the previous report, whose tick is stamped only
                    // after it was built, and this run.
                    if (nowTick - m_LastTick < 800)
                    {
                        return;
                    }

                    m_WatcherLastTick = nowTick;
                }
                finally
                {
                    if (bEntered) Monitor.Exit(m_FilterLock);
                }

                // блокировка коллекции (выход блокировки после завершения блока)
                bool bEnteredHash = false;
                try
                {
                    // Copies the values under the table's lock, so the scan below works on a
                    // snapshot while Enter and Exit keep changing the table.
                    Monitor.Enter(m_ThreadHash.SyncRoot, ref bEnteredHash);
                    wth = new CThreadWatch[m_ThreadHash.Count];
                    m_ThreadHash.Values.CopyTo(wth, 0);
                }
                finally
                {
                    if (bEnteredHash) Monitor.Exit(m_ThreadHash.SyncRoot);
                }

                for (int i = 0; i < wth.Length; i++)
                {
                    CThreadWatch t = wth[i];
                    CThreadFuncCall fc = null;
                    bool bEnteredFS = false;

                    try
                    {
                        Monitor.Enter(t.FunctionStack.SyncRoot, ref bEnteredFS);
                        // Only the innermost frame, the last one pushed, is checked; WriteLog then
                        // prints the whole stack.
                        if (t.FunctionStack.Count > 0)
                        {
                            fc = t.FunctionStack[t.FunctionStack.Count - 1] as CThreadFuncCall;
                        }
                    }
                    finally
                    {
                        if (bEnteredFS) Monitor.Exit(t.FunctionStack.SyncRoot);
                    }

                    // Calls with a timeout of one hour (3600000 ms) or more are not watched, and
                    // each call is logged once. The test span < int.MaxValue drops start ticks
                    // that lie after nowTick, whose uint difference wraps to a huge value.
                    // Example: StartTick 10000, TimeOut 2000 and now 12500 give a span of 2500, so
                    // the stack is logged.
                    if ((fc != null) && (fc.TimeOut < 3600000) && (!fc.AlreadyLogged))
                    {
                        uint span = nowTick - fc.StartTick;
                        if ((span > (uint)fc.TimeOut) && (span < int.MaxValue))
                        {
                            fc.AlreadyLogged = true;
                            t.WriteLog(nowTick);
                        }
                    }
                }

                if (m_ResourceLogType == EResourceLogType.None)
                {
                    return;
                }

                // Only accepted runs are counted, so ProcessesMin reports after 60 of them,
                // roughly once a minute.
                WatchTicks++;

                int needTicks = 1;
                if (m_ResourceLogType == EResourceLogType.ProcessesMin)
                {
                    needTicks = 60;
                }

                if (WatchTicks >= needTicks)
                {
                    // Log counters
                    StringBuilder sb = new StringBuilder();
                    // Starts the report on a new indented line when further process lines will
                    // follow it.
                    if ((m_HALSeparate) || (m_DBRemote))
                    {
                        sb.Append("\r\n\t");
                    }

                    // I. Server svc
                    try
                    {
                        // Errors here are caught per section, so a failure in one section still
                        // leaves the others in the report.
                        Process p = Process.GetCurrentProcess();
                        sb.Append(" --> SERVERSVC.");
                        sb.Append(GetMemoryString(p));
                        sb.Append(GetHandlesString(p));
                        if (m_LocalResources != null)
                        {
                            sb.Append(" (");
                            sb.Append(string.Format("tmr={0}, ", m_LocalResources.CountTimers));
                            sb.Append(string.Format("evt={0}, ", m_LocalResources.CountEvents));
                            sb.Append(string.Format("thr={0}/{1}", m_LocalResources.CountThreads, m_LocalResources.CountActiveThreads));
                            sb.Append(")");
                        }
                        // On the first call for a process id, GetProcessString returns a
                        // placeholder; later calls return the CPU share since the previous call.
                        sb.Append(GetProcessString(p));
                    }
                    catch (Exception ex)
                    {
                        Log.Write("ServerSvc watcher. " + ex.ToString());
                    }

                    // II. HAL separate
                    if (m_HALSeparate)
                    {
                        try
                        {
                            // Every running instance is reported, numbered by its position in the
                            // returned array.
                            Process[] hData = Process.GetProcessesByName("lanvaria.HALRemoteApp");
                            for (int i = 0; i < hData.Length; i++)
                            {
                                Process p = hData[i];

                                sb.Append("\r\n");
                                sb.Append(string.Format("\t --> HALREMOTE({0}).", i));
                                sb.Append(GetMemoryString(p));
                                sb.Append(GetHandlesString(p));
                                sb.Append(GetProcessString(p));
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write("HALRemote watcher. " + ex.ToString());
                        }
                    }

                    // III. DB Remote Service
                    if (m_DBRemote)
                    {
                        try
                        {
                            Process[] hData = Process.GetProcessesByName("lanvaria.DbRemoteService");
                            for (int i = 0; i < hData.Length; i++)
                            {
                                Process p = hData[i];

                                sb.Append("\r\n");
                                sb.Append(string.Format("\t --> DBREMOTE({0}).", i));
                                sb.Append(GetMemoryString(p));
                                sb.Append(GetHandlesString(p));
                                sb.Append(GetProcessString(p));
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write("DbRemote watcher. " + ex.ToString());
                        }
                    }

                    // IV. Performance counters
                    if (m_PerformanceLogType != EPerformanceLogType.None)
                    {
                        try
                        {
                            sb.Append("\r\n");
                            sb.Append("\t --> PERFORMANCE.\r\n");
                            // Errors while reading counters are swallowed, so the process lines
                            // built so far are still logged.
                            sb.Append(GetPerformanceString());
                        }
                        catch { }
                    }

                    // Stamped after the report is built. The next report interval and the baseline
                    // for new threads both start here.
                    m_LastTick = (uint)Environment.TickCount;
                    WatcherLog.Write("timer", string.Format("tick {0} - {1}.{2}", nowTick, m_LastTick, sb.ToString()));
                    WatchTicks = 0;

                    // Uses 59200 ms rather than a full minute, leaving 800 ms of slack so that a
                    // per-minute report arriving slightly early still triggers the dump. With
                    // per-second reports the dump comes about once a minute.
                    uint nowStackWriteTick = nowTick - m_LastStackTick;

                    if (nowStackWriteTick >= 59200)
                    {
                        // пора
                        m_LastStackTick = nowTick;

                        if (Utils.IsNullBool(AppConfiguration.AppSettings["DEBUG_LogActiveThreadStackTrace"], false))
                        {
                            int count;
                            string strack = ResourceCounter.GetActiveCachedThreadsStackTrace(out count);
                            DebugLog.Write(string.Format("Active Thread StackTrace. Count={0}\r\n{1}", count, strack));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }
        #endregion
        #endregion
        #region Reasource Function
        /// <summary>
        /// A change takes effect on the next WatchTimer run. No clamping happens here, unlike in
        /// ReinitConfig.
        /// </summary>
        public static EResourceLogType ResourceLogType
        {
            get { return m_ResourceLogType; }
            set { m_ResourceLogType = value; }
        }
        public static EPerformanceLogType PerformanceLogType
        {
            get { return m_PerformanceLogType; }
            set { m_PerformanceLogType = value; }
        }

        /// <summary>
        /// Handler for ResourceCounter.OnWatcher. It expects at least three boxed ints (timers,
        /// events, threads) and reads an optional fourth for active threads; a shorter array or
        /// other types throw. Updates are skipped while resource logging is off, so the counts can
        /// be stale when logging is turned back on.
        /// </summary>
        private static void ResourceCounter_OnWatcher(object[] param)
        {
            if (ResourceLogType != EResourceLogType.None)
            {
                CLocalResourceUsage lr = m_w.m_LocalResources;
                if (lr != null)
                {
                    lr.CountTimers = (int)param[0];
                    lr.CountEvents = (int)param[1];
                    lr.CountThreads = (int)param[2];
                    if (param.Length > 3)
                    {
                        lr.CountActiveThreads = (int)param[3];
                    }
                }
            }
        }

        /// <summary>
        /// Sizes are in kilobytes, taken from the 64-bit working-set and virtual-memory properties.
        /// </summary>
        private string GetMemoryString(System.Diagnostics.Process p)
        {
            // memory 
            StringBuilder sb = new StringBuilder();
            sb.Append(" Mem,Kb:");
            sb.Append(string.Format(" used={0},", p.WorkingSet64 / 1024));
            sb.Append(string.Format(" peak={0},", p.PeakWorkingSet64 / 1024));
            sb.Append(string.Format(" virt={0}.", p.VirtualMemorySize64 / 1024));

            return sb.ToString();
        }
        private string GetHandlesString(System.Diagnostics.Process p)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" Handles:");
            sb.Append(string.Format("{0}.", p.HandleCount));
            sb.Append(" Threads:");
            sb.Append(string.Format("{0}.", p.Threads.Count));

            return sb.ToString();
        }

        /// <summary>
        /// Both accessors go through m_w, so Init must have run first.
        /// </summary>
        public static int ProcCount
        {
            get { return m_w.m_ProcCount; }
            set { m_w.m_ProcCount = value; }
        }
        /// <summary>
        /// Compares CPU time with wall time since the previous call for the same process id. CPU
        /// times are TimeSpan ticks (10000 per ms), so ticks / ms / 100 gives a percentage of one
        /// processor, which is then divided by the processor count. Example: 5000000 ticks (500 ms
        /// of CPU) over 1000 ms gives 5000, then 50%, then 25% on two cores. The first division is
        /// integer division, so fractions below 0.01% of one processor are dropped.
        /// </summary>
        private string GetProcessString(System.Diagnostics.Process p)
        {
            DateTime _dtx = DateTime.Now;
            uint x_nowTick = (uint)Environment.TickCount;

            ulong x_totalProc = (ulong)p.TotalProcessorTime.Ticks;
            ulong x_userProc = (ulong)p.UserProcessorTime.Ticks;
            object[] objValue = m_ProcValues[p.Id] as object[];

            // On the first sight of a process id, this stores a baseline and reports no usage yet.
            if (objValue == null)
            {
                m_ProcValues[p.Id] = new object[] { x_nowTick, x_totalProc, x_userProc };
                return " Proc: waiting for stat";
            }

            uint x_lastTick = (uint)objValue[0];
            ulong x_lastTotalProc = (ulong)objValue[1];
            ulong x_lastUserProc = (ulong)objValue[2];

            uint x_destTick = x_nowTick - x_lastTick;
            ulong x_destProc = x_totalProc - x_lastTotalProc;
            ulong x_destUser = x_userProc - x_lastUserProc;

            // The sample is replaced before the share is computed, so the next call measures only
            // from here.
            objValue = new object[] { x_nowTick, x_totalProc, x_userProc };
            m_ProcValues[p.Id] = objValue;

            double x_percent = 0;
            double x_userpercent = 0;
            if (x_destTick > 0)
            {
                x_percent = x_destProc / x_destTick / 100.00 / m_ProcCount;
                x_userpercent = x_destUser / x_destTick / 100.00 / m_ProcCount;
            }

            // Shares above 500% are logged to the err channel with their raw inputs, and are still
            // reported.
            if (x_percent > 500)
            {
                WatcherLog.Write("err", string.Format("pr={7}, tperc={6}... ttime={0}, ptime={1}... tnow={2}, tlast={3}... now={4}, last={5}...",
                    x_destProc, x_destTick, x_totalProc, x_lastTotalProc, x_nowTick, x_lastTick, x_percent, p.Id));
            }

            StringBuilder sb = new StringBuilder();

            if (x_destTick > 0)
            {
                sb.Append(" ProcUsage:");
                sb.Append(string.Format(" {0:0.0}% ({1:0.0}%)", x_percent, x_userpercent));
            }

            switch (m_ResourceLogType)
            {
                case EResourceLogType.ProcessesAndActiveThreads:
                case EResourceLogType.ProcessesAndAllThreads:
                    sb.Append(string.Format("\r\n{0}", GetProcessThreadString(p)));
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a per-thread CPU table, sorted from busiest to idlest, for the two thread log
        /// modes.
        /// </summary>
        private string GetProcessThreadString(Process p)
        {
            // Maximum age of a thread's previous sample: five times the time since the last
            // report, capped at 65000 ms. Example: a report 1000 ms ago gives 5000 ms, and a
            // thread whose sample is older than that is left out of the table.
            uint tickdelta = (uint)Environment.TickCount - m_LastTick;

            tickdelta = tickdelta * 5;

            tickdelta = (uint)Math.Min(65000, (int)tickdelta);

            ArrayList threadprocarray = new ArrayList();
            for (int i = 0; i < p.Threads.Count; i++)
            {
                // An exception while reading one thread drops only that thread from the table.
                try
                {
                    ProcessThread pthread = p.Threads[i];
                    int xThreadId = pthread.Id;
                    DateTime _dtx = DateTime.Now;

                    // Threads in these states are skipped, and their stored samples are left
                    // unchanged.
                    if (
                           (pthread.ThreadState == System.Diagnostics.ThreadState.Terminated)
                        || (pthread.ThreadState == System.Diagnostics.ThreadState.Initialized)
                        || (pthread.ThreadState == System.Diagnostics.ThreadState.Unknown)
                        )
                    {
                        continue;
                    }

                    uint x_nowTick = (uint)Environment.TickCount;
                    ulong x_totalProc = (ulong)pthread.TotalProcessorTime.Ticks;
                    ulong x_userProc = (ulong)pthread.UserProcessorTime.Ticks;
                    ulong x_start = (ulong)pthread.StartTime.Ticks;

                    uint x_lastTick = m_LastTick;
                    ulong x_lastTotalProc = 0;
                    ulong x_lastUserProc = 0;
                    ulong x_lastStart = 0;

                    // Before the first report, when m_LastTick is still 0, a new thread only gets
                    // a baseline. After that, a thread without a sample is measured from
                    // m_LastTick with zero prior CPU, so all its CPU so far counts toward the
                    // interval since the last report.
                    object[] objValue = m_ThreadValues[xThreadId] as object[];
                    if (objValue != null)
                    {
                        x_lastTick = (uint)objValue[0];
                        x_lastTotalProc = (ulong)objValue[1];
                        x_lastUserProc = (ulong)objValue[2];
                        x_lastStart = (ulong)objValue[3];
                    }
                    else if (m_LastTick == 0)
                    {
                        m_ThreadValues[xThreadId] = new object[] { x_nowTick, x_totalProc, x_userProc, x_start };
                        continue;
                    }

                    uint x_destTick = x_nowTick - x_lastTick;
                    ulong x_destProc = x_totalProc - x_lastTotalProc;
                    ulong x_destUser = x_userProc - x_lastUserProc;

                    // The sample is stored before the checks below, so a rejected reading still
                    // becomes the next baseline.
                    objValue = new object[] { x_nowTick, x_totalProc, x_userProc, x_start };
                    m_ThreadValues[xThreadId] = objValue;

                    double x_percent = 0;
                    double x_userpercent = 0;
                    if (x_destTick > 0)
                    {
                        x_percent = x_destProc / x_destTick / 100.00 / m_ProcCount;
                        x_userpercent = x_destUser / x_destTick / 100.00 / m_ProcCount;
                    }

                    // uint and ulong subtraction wraps, so a backward step in CPU time would
                    // otherwise show up as an enormous percentage.
                    if (
                           (x_totalProc < x_lastTotalProc)
                        || (x_userProc < x_lastUserProc)
                        || (x_destTick > tickdelta)
                        )
                    {
                        // система посчитала какую-то глупость в одном месте :(
                        // выходим
                        continue;
                    }

                    if (x_percent > 500)
                    {
                        WatcherLog.Write("err", string.Format("th={9}, tperc={6}... ttime={0}, ptime={1}... tnow={2}, tlast={3}... now={4}, last={5}... tstart={7}, lstart={8}",
                            x_destProc, x_destTick, x_totalProc, x_lastTotalProc, x_nowTick, x_lastTick, x_percent, x_start, x_lastStart, xThreadId));
                    }

                    if (x_destTick > 0)
                    {
                        CThreadProcTime tpt = new CThreadProcTime();
                        tpt.m_ProcessThread = pthread;
                        tpt.m_Total = x_percent;
                        tpt.m_User = x_userpercent;
                        threadprocarray.Add(tpt);
                    }
                }
                catch { }
            }
            // Sort orders the table ascending by m_Total, so the loop walks it backwards to print
            // the busiest thread first.
            threadprocarray.Sort();
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("\t\t Threads (total: {0}):\r\n", p.Threads.Count));
            for (int i = threadprocarray.Count - 1; i >= 0; i--)
            {
                CThreadProcTime ptp = threadprocarray[i] as CThreadProcTime;
                ProcessThread pt = ptp.m_ProcessThread;
                double percent = ptp.m_Total;
                double userpercent = ptp.m_User;

                // ProcessesAndActiveThreads prints only threads above 0.1%; ProcessesAndAllThreads
                // prints every measured thread.
                if (
                        (m_ResourceLogType != EResourceLogType.ProcessesAndActiveThreads)
                     || (percent > 0.1f)
                    )
                {
                    int ptId = pt.Id;
                    int ptPrior = pt.CurrentPriority;
                    ThreadPriorityLevel ptThPriority = pt.PriorityLevel;
                    System.Diagnostics.ThreadState ptThstate = pt.ThreadState;

                    sb.Append("\t   \t");
                    sb.Append(ptId.ToString());
                    sb.Append("  \t");
                    sb.Append(string.Format("{0:0.0}% ({1:0.0}%) \t", percent, userpercent));
                    sb.Append(string.Format("prior: {0}\t", ptPrior.ToString()));
                    sb.Append(string.Format("{0}, {1}", ptThPriority.ToString(), ptThstate.ToString()));
                    // Marks the thread that is building this report, matched by its native id.
                    if (ptId == Utils.GetCurrentThreadId_Native())
                    {
                        sb.Append("\t(*)");
                    }
                    sb.Append("\r\n");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns a cached counter, or creates one when the category holds the counter and, for a
        /// non-empty instance name, that instance exists. A missing counter returns null and is not
        /// cached, so it is checked again on every report.
        /// </summary>
        private PerformanceCounter GetPerformanceCounter(string catname, string cntname, string instname)
        {
            string x_key = string.Format("{0}|{1}|{2}", catname, cntname, instname);
            PerformanceCounter pcTotalProcessor = m_PerfHash[x_key] as PerformanceCounter;
            if (pcTotalProcessor == null)
            {
                if (PerformanceCounterCategory.CounterExists(cntname, catname))
                {
                    if ((instname == "") || (PerformanceCounterCategory.InstanceExists(instname, catname)))
                    {
                        pcTotalProcessor = new PerformanceCounter(catname, cntname, instname);
                        m_PerfHash[x_key] = pcTotalProcessor;
                    }
                }
            }

            return pcTotalProcessor;
        }

        private string GetPerformanceString()
        {
            ArrayList pfAvailable = new ArrayList();
            PerformanceCounter pf = null;
            string x_catname = "";
            string x_cntname = "";
            string x_instname = "";

            //-------------
            switch (m_PerformanceLogType)
            {
                case EPerformanceLogType.Basic:
                case EPerformanceLogType.BasicAndCustom:
                    {
                        x_catname = "Processor";
                        x_cntname = "% Processor Time";
                        x_instname = "_Total";
                        pf = GetPerformanceCounter(x_catname, x_cntname, x_instname);
                        if (pf != null)
                        {
                            pfAvailable.Add(pf);
                        }

                        x_catname = "Memory";
                        x_cntname = "Available MBytes";
                        x_instname = "";
                        pf = GetPerformanceCounter(x_catname, x_cntname, x_instname);
                        if (pf != null)
                        {
                            pfAvailable.Add(pf);
                        }

                        x_catname = "PhysicalDisk";
                        x_cntname = "Current Disk Queue Length";
                        x_instname = "_Total";
                        pf = GetPerformanceCounter(x_catname, x_cntname, x_instname);
                        if (pf != null)
                        {
                            pfAvailable.Add(pf);
                        }

                        x_catname = "Paging File";
                        x_cntname = "% Usage";
                        x_instname = "_Total";
                        pf = GetPerformanceCounter(x_catname, x_cntname, x_instname);
                        if (pf != null)
                        {
                            pfAvailable.Add(pf);
                        }
                    }
                    break;
            }

            //-------------
            switch (m_PerformanceLogType)
            {
                case EPerformanceLogType.Custom:
                case EPerformanceLogType.BasicAndCustom:
                    {
                        // Scans PerformanceCounter0, 1 and so on; each key found moves the end of
                        // the scan to ten past it, so gaps of up to nine missing numbers are
                        // allowed. Example: with keys 0, 3 and 12 set, the end moves to 10, then
                        // 13, then 22, so key 12 is read and the scan stops after 21.
                        const int maxcount = 10;
                        for (int i = 0, imax = maxcount; i < imax; i++)
                        {
                            string keyappset = string.Format("PerformanceCounter{0}", i);
                            string value = AppConfiguration.AppSettings[keyappset];
                            if ((value != null) && (value != ""))
                            {
                                // example: Processor|% Processor Time|_Total
                                string[] s = value.Split('|');
                                // The name variables are not cleared between entries, so a value
                                // with fewer than three parts keeps the later names from the
                                // previous counter.
                                if (s.Length > 0)
                                {
                                    x_catname = s[0];
                                }
                                if (s.Length > 1)
                                {
                                    x_cntname = s[1];
                                }
                                if (s.Length > 2)
                                {
                                    x_instname = s[2];
                                }
                                pf = GetPerformanceCounter(x_catname, x_cntname, x_instname);
                                if (pf != null)
                                {
                                    pfAvailable.Add(pf);
                                }

                                imax = i + maxcount;
                            }
                        }
                    }
                    break;
            }

            // calculate counters
            StringBuilder sb = new StringBuilder();
            // Counters are cached, so NextValue measures from the previous report; the first read
            // of a rate counter returns 0.
            for (uint i = 0; i < pfAvailable.Count; i++)
            {
                pf = pfAvailable[(int)i] as PerformanceCounter;

                float x_currVal = pf.NextValue();
                sb.Append(string.Format("\t\t{0:0.##} ({1}|{2}|{3})\r\n", x_currVal,
                    pf.CategoryName, pf.CounterName, pf.InstanceName));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lists every counter category with its counter names, and the instance names for
        /// categories that have instances. In that case the counter names are read from the first
        /// instance.
        /// </summary>
        public static string GetAvailablePerformanceCounters()
        {
            StringBuilder sb = new StringBuilder();

            PerformanceCounterCategory[] arr = PerformanceCounterCategory.GetCategories();
            for (int i = 0; i < arr.Length; i++)
            {
                PerformanceCounterCategory cat = arr[i];
                sb.Append(string.Format("\t{0}\r\n", cat.CategoryName));

                string[] x_instances = cat.GetInstanceNames();
                if (x_instances.Length > 0)
                {
                    sb.Append("\t\tCounters:");
                    PerformanceCounter[] x_counters = cat.GetCounters(x_instances[0]);
                    for (int k = 0; k < x_counters.Length; k++)
                    {
                        PerformanceCounter ctr = x_counters[k];
                        sb.Append(string.Format("\t\t\t{0}\r\n", ctr.CounterName));
                    }

                    sb.Append("\t\tInstances:");
                    for (int k = 0; k < x_instances.Length; k++)
                    {
                        string x_instance = x_instances[k];
                        sb.Append(string.Format("\t\t\t{0}\r\n", x_instance));
                    }
                }
                else
                {
                    sb.Append("\t\tCounters:");
                    PerformanceCounter[] x_counters = cat.GetCounters();
                    for (int k = 0; k < x_counters.Length; k++)
                    {
                        PerformanceCounter ctr = x_counters[k];
                        sb.Append(string.Format("\t\t\t{0}\r\n", ctr.CounterName));
                    }
                }
            }

            return sb.ToString();
        }
        #endregion
        #region Static members
        /// <summary>
        /// Per-thread call stacks keyed by native thread id. Synchronized covers single operations,
        /// and the explicit SyncRoot locks cover the copy of all values.
        /// </summary>
        private static Hashtable m_ThreadHash = Hashtable.Synchronized(new Hashtable(300));

        private static Watcher m_w = null;

        /// <summary>
        /// True only when DEBUG_WatcherTrace is "1"; it turns on the WatcherTraceLog entries in
        /// Enter and Exit.
        /// </summary>
        private static bool bTraceLog = false;

        /// <summary>
        /// These flags extend the report to the lanvaria.HALRemoteApp and lanvaria.DbRemoteService
        /// processes.
        /// </summary>
        private static bool m_HALSeparate = false;
        private static bool m_DBRemote = false;

        /// <summary>
        /// Stops the previous instance's timer and replaces the instance. It then creates the
        /// tactator events, hooks the resource counts and reads the settings; nothing runs until
        /// Start.
        /// </summary>
        public static void Init()
        {
            if (m_w != null)
            {
                m_w.StopTimer();
            }

            m_w = new Watcher();
            m_w.InitTactators();

            ResourceCounter.CleanupEvents();
            ResourceCounter.OnWatcher += new CommonHandler(ResourceCounter_OnWatcher);

            ReinitConfig();
        }
        /// <summary>
        /// Starts the report timer, and the tactators unless their log type is None; it does
        /// nothing before Init.
        /// </summary>
        public static void Start()
        {
            if (m_w != null)
            {
                m_w.StartTimer();
                if (m_TactatorLogType != ETactatorLogType.None)
                {
                    m_w.StartTactators();
                }
            }
        }

        #region Config
        /// <summary>
        /// Can be called again to pick up changed settings. A missing or unparsable number leaves
        /// the current mode unchanged.
        /// </summary>
        public static void ReinitConfig()
        {
            string sValue = AppConfiguration.AppSettings["DEBUG_WatcherTrace"];
            if ((sValue == null) || (sValue == string.Empty))
            {
                sValue = "0";
            }
            bTraceLog = sValue == "1";

            sValue = AppConfiguration.AppSettings["WatcherResourceLogType"];

            if ((sValue != null) && (sValue != string.Empty))
            {
                double x_doe = (int)m_ResourceLogType;
                // Parsed as a double with the current culture, truncated toward zero, then clamped
                // to 0..4: "7" gives 4 and "-1" gives 0.
                if (double.TryParse(sValue, NumberStyles.Any, null, out x_doe))
                {
                    int resType = (int)x_doe;
                    if (resType > 4) resType = 4;
                    if (resType < 0) resType = 0;

                    m_ResourceLogType = (EResourceLogType)resType;
                }
            }

            sValue = AppConfiguration.AppSettings["WatcherPerformanceCounterType"];

            if ((sValue != null) && (sValue != string.Empty))
            {
                double x_doe = (int)m_PerformanceLogType;
                if (double.TryParse(sValue, NumberStyles.Any, null, out x_doe))
                {
                    int perfType = (int)x_doe;
                    // The performance type is clamped the same way, to 0..3.
                    if (perfType > 3) perfType = 3;
                    if (perfType < 0) perfType = 0;

                    m_PerformanceLogType = (EPerformanceLogType)perfType;
                }
            }

            int nHALSeparate = Utils.IsNullInt(AppConfiguration.AppSettings["HALSeparate"], 2);
            // Any value above zero turns on reporting for the HAL remote processes.
            m_HALSeparate = nHALSeparate > 0;

            m_DBRemote = false;
            // DB remote processes are reported only when both settings are exactly "1".
            if (
                   AppConfiguration.AppSettings["UseDbRemote"] == "1"
                && AppConfiguration.AppSettings["CheckStartDbRemote"] == "1"
                )
            { m_DBRemote = true; }
        }
        #endregion

        /// <summary>
        /// One monitored call: a description, its limit in ms, and its start both as a tick, for
        /// the timeout check, and as clock time, for the log.
        /// </summary>
        public class CThreadFuncCall
        {
            public string FuncDescription;
            public uint StartTick;
            public DateTime StartDateTime;
            public int TimeOut;
            /// <summary>
            /// Set once the watcher has logged this call, so an overrunning call is reported only
            /// once.
            /// </summary>
            public bool AlreadyLogged = false;
            public CThreadFuncCall(string func, int timems)
            {
                FuncDescription = func;
                TimeOut = timems;

                StartTick = (uint)Environment.TickCount;
                StartDateTime = DateTime.Now;
            }
        }
        /// <summary>
        /// Call stack of one thread, stored in m_ThreadHash under the native id held in Handle.
        /// EnterFunc pushes frames and ExitFunc cuts the stack back.
        /// </summary>
        public class CThreadWatch : IDisposable
        {
            public int Handle;
            public string Name;
            public ArrayList FunctionStack;

            public CThreadWatch(int handle, string name)
            {
                Handle = handle;
                Name = name;
                // Synchronized so that the watcher thread can read the top frame while the owning
                // thread pushes and pops.
                FunctionStack = ArrayList.Synchronized(new ArrayList(50));
            }

            public void Dispose()
            {
                FunctionStack.Clear();
                FunctionStack = null;
                Handle = 0;
                Name = null;
            }

            /// <summary>
            /// Pushes a frame and returns the new depth, which the caller later passes to ExitFunc;
            /// the double limit is truncated to whole milliseconds.
            /// </summary>
            public int EnterFunc(string func, double timems)
            {
                CThreadFuncCall ffc = new CThreadFuncCall(func, (int)timems);

                // механика блокировки
                bool bEntered = false;
                int nCount;
                try
                {
                    Monitor.Enter(FunctionStack.SyncRoot, ref bEntered);
                    FunctionStack.Add(ffc);
                    nCount = FunctionStack.Count;
                }
                finally
                {
                    if (bEntered) Monitor.Exit(FunctionStack.SyncRoot);
                }

                return nCount;
            }
            /// <summary>
            /// Removes the frame at depth index and every deeper one, so a caller's Exit also
            /// clears inner frames whose Exit never ran. Example: at depth 4, ExitFunc(2) removes
            /// depths 2, 3 and 4. An index above the depth plus one makes RemoveRange throw.
            /// </summary>
            public void ExitFunc(int index)
            {
                // механика блокировки
                bool bEntered = false;

                try
                {
                    Monitor.Enter(FunctionStack.SyncRoot, ref bEntered);
                    FunctionStack.RemoveRange(index - 1, FunctionStack.Count - index + 1);
                }
                finally
                {
                    if (bEntered) Monitor.Exit(FunctionStack.SyncRoot);
                }
            }

            #region Log methods
            /// <summary>
            /// Writes the stack innermost first, each frame with its start time, start tick and
            /// limit, under the thread's handle and name.
            /// </summary>
            public void WriteLog(uint nowtick)
            {
                StringBuilder sb = new StringBuilder();

                bool bEntered = false;

                try
                {
                    Monitor.Enter(FunctionStack.SyncRoot, ref bEntered);

                    for (int i = FunctionStack.Count - 1; i >= 0; i--)
                    {
                        CThreadFuncCall ffc = FunctionStack[i] as CThreadFuncCall;

                        sb.Append(string.Format("\t{0}, started at {1} ({2}), timeout {3} ms\r\n",
                            ffc.FuncDescription, ffc.StartDateTime.ToString("HH:mm:ss:ffff"), ffc.StartTick, ffc.TimeOut));
                    }
                }
                finally
                {
                    if (bEntered) Monitor.Exit(FunctionStack.SyncRoot);
                }

                WatcherLog.Write(string.Format("Elapsed.  threadhandle: '{0}', threadname: '{1}' at {2}\r\n", Handle.ToString(), this.Name, nowtick), sb.ToString());
            }
            #endregion
        }
        #endregion
        #region TEST
        /// <summary>
        /// Registers the calling thread on first use and pushes a frame. The returned depth, 1 for
        /// an outermost call, must be passed to Exit. It returns 0 on failure, and Exit ignores 0.
        /// </summary>
        public static int Enter(string func, double timems)
        {
            try
            {
                int threadhandle = Utils.GetCurrentThreadId_Native();
                string name = "";
                name = Thread.CurrentThread.Name;

                CThreadWatch tw = null;
                // Only the calling thread adds or removes its own id, so no other change to this
                // key can come between the Contains check and the Add.
                if (m_ThreadHash.Contains(threadhandle))
                {
                    tw = m_ThreadHash[threadhandle] as CThreadWatch;
                }
                else
                {
                    tw = new CThreadWatch(threadhandle, name);

                    bool bEntered = false;
                    try
                    {
                        Monitor.Enter(m_ThreadHash.SyncRoot, ref bEntered);
                        m_ThreadHash.Add(threadhandle, tw);
                    }
                    finally
                    {
                        if (bEntered) Monitor.Exit(m_ThreadHash.SyncRoot);
                    }
                }

                int count = tw.EnterFunc(func, timems);
                if (bTraceLog)
                {
                    // Outermost calls on threads named RemoteDevice are left out of the trace.
                    if ((name != "RemoteDevice") || (count != 1))
                    {
                        WatcherTraceLog.Write("'" + name + "'", string.Format("--> {0}  {1} {2} ms", count.ToString(), func, timems));
                    }
                }
                return count;
            }
            catch (ThreadAbortException)
            {
                //ignore
                return 0;
            }
            catch (Exception e)
            {
                Log.Write("Watcher", e.ToString());
                return 0;
            }
        }
        /// <summary>
        /// Pops back to the given depth. At depth 1 it also removes the thread's entry from
        /// m_ThreadHash, so the thread's next Enter starts a fresh CThreadWatch.
        /// </summary>
        public static void Exit(int index)
        {
            if (index <= 0)
                return;

            try
            {
                int threadhandle = Utils.GetCurrentThreadId_Native();
                CThreadWatch tw = null;

                if (m_ThreadHash.Contains(threadhandle))
                {
                    tw = m_ThreadHash[threadhandle] as CThreadWatch;
                    tw.ExitFunc(index);
                    if (bTraceLog)
                    {
                        string name = "";
                        name = Thread.CurrentThread.Name;
                        if ((name != "RemoteDevice") || (index != 1))
                        {
                            WatcherTraceLog.Write(threadhandle.ToString(), string.Format("<-- {0}", index));
                        }
                    }

                    if (index == 1)
                    {
                        bool bEntered = false;

                        try
                        {
                            Monitor.Enter(m_ThreadHash.SyncRoot, ref bEntered);
                            m_ThreadHash.Remove(threadhandle);
                        }
                        finally
                        {
                            if (bEntered) Monitor.Exit(m_ThreadHash.SyncRoot);
                        }
                    }
                }
                else
                {
                    // Reached when the thread never called Enter or its entry was already removed
                    // at depth 1; the case is logged as an error.
                    string sErrData = "Попытка удалить ключ для незарегистрированного потока";
                    WatcherLog.Write("Error.  threadhandle: '" + threadhandle.ToString("00000") + "', threadname: '" + Thread.CurrentThread.Name + "'", sErrData);
                }
            }
            catch (ThreadAbortException)
            {
                //ignore
            }
            catch (Exception e)
            {
                Log.Write("Watcher", e.ToString());
            }
        }

        /// <summary>
        /// Set by Finish; once it is true, PrintAllToLog returns at once.
        /// </summary>
        public static bool m_IsFinishing = false;

        /// <summary>
        /// Stops the report timer and blocks later full dumps; it does not touch the tactators.
        /// </summary>
        public static void Finish()
        {
            m_IsFinishing = true;

            if (m_w != null)
            {
                m_w.StopTimer();
            }
        }

        /// <summary>
        /// Dumps every registered thread's stack, outermost frame first, to WatcherLog on request.
        /// Each stack is read without its lock, so a frame that vanishes mid-read is caught on its
        /// own and marked in the text.
        /// </summary>
        public static void PrintAllToLog()
        {
            if (m_IsFinishing)
            {
                return;
            }

            try
            {
                CThreadWatch[] wth;
                bool bEntered = false;
                try
                {
                    Monitor.Enter(m_ThreadHash.SyncRoot, ref bEntered);
                    wth = new CThreadWatch[m_ThreadHash.Count];
                    m_ThreadHash.Values.CopyTo(wth, 0);
                }
                finally
                {
                    if (bEntered) Monitor.Exit(m_ThreadHash.SyncRoot);
                }

                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("FULL TRACE REQUESTED. Registered thread count: {0}\n", wth.Length));
                for (int i = 0; i < wth.Length; i++)
                {
                    CThreadWatch t = wth[i];
                    sb.Append(string.Format("Thread handle: {0}, name: {1}\n", t.Handle, t.Name));

                    try
                    {
                        for (int j = 0; j < t.FunctionStack.Count; j++)
                        {
                            try
                            {
                                CThreadFuncCall fc = t.FunctionStack[j] as CThreadFuncCall;
                                sb.Append(string.Format("{0},  {1} ({2}),  {3} ms\n", fc.FuncDescription, fc.StartDateTime.ToString("HH:mm:ss:fff"), fc.StartTick, fc.TimeOut.ToString()));
                            }
                            catch (Exception e1)
                            {
                                sb.Append("exception on adding element");
                                Log.Write("Watcher", e1.ToString());
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        Log.Write("Watcher", e2.ToString());
                    }
                    sb.Append("\n");
                }
                sb.Append("End\n");
                WatcherLog.Write("requested", sb.ToString());
            }
            catch (Exception e)
            {
                Log.Write("Watcher", e.ToString());
            }
        }
        #endregion
    }
}
