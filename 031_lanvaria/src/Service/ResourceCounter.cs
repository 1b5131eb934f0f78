using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Timers;
using System.Text;
using System.Reflection;
using System.Linq;

using lanvaria.Classes;
using lanvaria.LogServer;
using lanvaria.Objects;

namespace lanvaria.Service
{
    public class ResourceCounter
    {
        /// <summary>
        /// The single instance exists only to run Init through the private constructor during
        /// static initialization. Being the first static field, it runs before the initializers of
        /// the fields declared below it; the fields Init assigns have no initializers, so they keep
        /// the values Init gives them.
        /// </summary>
        static ResourceCounter m_RC = new ResourceCounter();
        /// <summary>
        /// Raised by Timer_Elapsed on each housekeeping pass with an object[] of the timer count,
        /// the event count, the thread count and the number of busy pooled workers; an exception
        /// from a subscriber is logged and the pass goes on.
        /// </summary>
        public static event CommonHandler OnWatcher;

        /// <summary>
        /// Removes every subscriber by walking the invocation list from its end; afterwards
        /// OnWatcher is null and Timer_Elapsed skips the notification.
        /// </summary>
        public static void CleanupEvents()
        {
            if (OnWatcher != null)
            {
                Delegate[] list = OnWatcher.GetInvocationList();
                for (int i = list.Length - 1; i >= 0; i--)
                {
                    OnWatcher -= (CommonHandler)list[i];
                }
            }
        }

        /// <summary>
        /// Housekeeping timer made in Init with a 500 ms interval; Timer_Elapsed stops it on entry
        /// and starts it again as its last step, so the next interval begins only after a pass has
        /// finished.
        /// </summary>
        private static System.Timers.Timer m_Timer;
        /// <summary>
        /// Created unsignaled in Init; CreateThread uses it as a timed pause between thread
        /// creations.
        /// </summary>
        private static ManualResetEvent m_StopEvent;
        private static volatile bool m_LogEveryThread;
        private static volatile bool m_WatchForThreads;
        /// <summary>
        /// 0 keeps idle workers pooled, 1 retires a worker as soon as its job ends, 2 stamps idle
        /// workers and lets FreeUnusedThreads retire those idle for more than 1000 ms.
        /// </summary>
        private static volatile int m_CachedThreadFreeMode;

        /// <summary>
        /// Compared with unsigned subtraction in WatchExecLog, so the wrap of Environment.TickCount
        /// does not break the 60 second spacing of reports.
        /// </summary>
        private static volatile uint m_WatchLastLogTick = 0;    //GetTickCount()
        private static object m_WatchLogTickLockObj = new object();
        /// <summary>
        /// Filled by WatchExecBegin for pool jobs and by Timer_Elapsed for its own thread, and
        /// emptied by WatchExecEnd; entries are added only while WatchResourceThreads is "1".
        /// PopThread and the stack-dump methods read it to name what a thread is running.
        /// </summary>
        private static Hashtable m_WatcherHash = Hashtable.Synchronized(new Hashtable());   //threadid, comment
        /// <summary>
        /// Every ServiceLog trace written by the pool code is inside a check of this flag; it is on
        /// by default.
        /// </summary>
        static private bool m_ServiceDebug = true;
        public static bool ServiceDebug
        {
            get { return ResourceCounter.m_ServiceDebug; }
            set { ResourceCounter.m_ServiceDebug = value; }
        }
        /// <summary>
        /// The logging and watch flags are on only for the exact value "1". The free mode accepts
        /// 0, 1 or 2 and stays 0 for any other number or for text int.Parse rejects. The event
        /// cache and cached invocation are on unless the value is exactly "0", so a missing key
        /// turns them on.
        /// </summary>
        private static void Init()
        {
            // m_UseEventCache is still false here, since it is assigned at the end of Init, so
            // this event is created directly rather than taken from the cache.
            m_StopEvent = CreateEvent(false);
            m_Timer = CreateTimer(500.0);
            m_Timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            m_Timer.Start();
            m_LogEveryThread = AppConfiguration.AppSettings["LogEveryCachedThreadStart"] == "1";
            m_WatchForThreads = AppConfiguration.AppSettings["WatchResourceThreads"] == "1";
            m_CachedThreadFreeMode = 0;
            string sCachedThreadFreeMode = AppConfiguration.AppSettings["CachedThreadFreeMode"];
            if (sCachedThreadFreeMode != null)
            {
                try
                {
                    int iCachedThreadFreeMode = int.Parse(sCachedThreadFreeMode);
                    if (iCachedThreadFreeMode >= 0 && iCachedThreadFreeMode <= 2)
                    {
                        m_CachedThreadFreeMode = iCachedThreadFreeMode;
                    }
                }
                catch { }
            }
            m_UseEventCache = (AppConfiguration.AppSettings["UseEventCache"] != "0");
            m_UseCachedInvocation = AppConfiguration.AppSettings["CachedAsyncInvocation"] != "0";
        }
        private ResourceCounter()
        {
            Init();
        }
        /// <summary>
        /// One housekeeping pass: publish the counters, place queued orders when the caps apply,
        /// and retire idle workers in free mode 2. The two separate try blocks keep a failing
        /// OnWatcher subscriber from stopping the order drain, and every exception is logged so the
        /// timer is always restarted.
        /// </summary>
        private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
			m_Timer.Stop();
            try
            {
                if (OnWatcher != null) OnWatcher(new object[] { c_Timers, c_Events, c_Threads, m_AllThreads.Count - m_ThreadPool.Count });
            }
            catch (Exception exc1)
            {
                Log.Write(exc1.ToString());
            }
            // While watching, the timer thread registers itself, so a thread-limit message written
            // by PopThread during CheckOrders names "RC::Timer_Elapsed" as the caller; finally
            // removes the entry even if CheckOrders throws.
            int watcher_tid = 0;
            try
            {
                if (m_WatchForThreads)
                {
                    watcher_tid = Utils.GetCurrentThreadId_Native();
                    m_WatcherHash[watcher_tid] = "RC::Timer_Elapsed";
                }
                // Without caps PopThread always returns a worker, so StartThread never queues an
                // order and there is nothing for CheckOrders to place.
                if (!b_NoLimit) CheckOrders();
                FreeUnusedThreads();
            }
            catch (Exception exc2)
            {
                Log.Write(exc2.ToString());
            }
            finally
            {
	            if (m_WatchForThreads) m_WatcherHash.Remove(watcher_tid);
			}
            m_Timer.Start();
        }
        #region Counters
        /// <summary>
        /// All counters change only through Interlocked and are read without locks, so a reader
        /// sees a recent value that may already be stale.
        /// </summary>
        static private int c_Threads = 0;
        static private int c_Invokers = 0;
        static private int c_Events = 0;
        static private int c_Timers = 0;
        /// <summary>
        /// Incremented by each Dispose method that receives a null reference, and by nothing else.
        /// </summary>
        static private int c_Errors = 0;

        public static int CountThreads
        {
            get
            {
                return c_Threads;
            }
        }
        /// <summary>
        /// Tracked workers minus idle ones, read without the pool lock, so the two counts can come
        /// from slightly different moments; workers created while b_NoLimit is on are not in
        /// m_AllThreads.
        /// </summary>
        public static int CountThreadsActive
        {
            get
            {
                return m_AllThreads.Count - m_ThreadPool.Count;
            }
        }
        public static int CountInvokers
        {
            get
            {
                return c_Invokers;
            }
        }
        public static int CountEvents
        {
            get
            {
                return c_Events;
            }
        }
        public static int CountTimers
        {
            get
            {
                return c_Timers;
            }
        }
        public static int CountErrors
        {
            get
            {
                return c_Errors;
            }
        }
        #endregion
        #region Timer
        /// <summary>
        /// Idle workers waiting for a job. Its SyncRoot also guards m_AllThreads, so any change to
        /// either queue happens under this one lock.
        /// </summary>
        private static Queue m_ThreadPool = new Queue();
        #endregion
        #region Threads
        /// <summary>
        /// Optional lock manager checked after a job is aborted; if the aborted job's thread still
        /// holds its reader or writer lock, the worker releases it.
        /// </summary>
        private static RWLockManager m_rwlock = null;
        public static void RegisterRWLock(RWLockManager rwlock)
        {
            m_rwlock = rwlock;
        }
        /// <summary>
        /// Describes one job: a choice of three invoker kinds, where InvokerType follows the last
        /// non-null invoker assigned, plus logging, priority and limit-section data. OrderTick is
        /// taken when the object is created, and CheckOrders uses it to measure how long a queued
        /// order has waited.
        /// </summary>
        public class CThreadStartInfo
        {
            public enum EInvokerType { None, ThreadStart, CommonHandler, Delegate };
            private string m_ModuleLogPoint = "";
            private bool m_Log;
            private string m_Name = "";
            private ThreadPriority m_Priority = ThreadPriority.Normal;
            private uint m_OrderTick = (uint)Environment.TickCount;
            private EInvokerType m_InvokerType;
            private ThreadStart m_Invoker;
            private CommonHandler m_InvokerAlternative;
            private Delegate m_InvokerDelegate;
            private object[] m_InvokerParam;
            private string m_LimitName = "";
            private int m_LimitCount = 0;
            private bool m_IsLimitedSection;

            public bool Log
            {
                get
                {
                    return m_Log;
                }
                set
                {
                    this.m_Log = value;
                }
            }
            /// <summary>
            /// Setting a log point also turns Log on, so the job's start and end are traced while
            /// ServiceDebug is on.
            /// </summary>
            public string ModuleLogPoint
            {
                get
                {
                    return m_ModuleLogPoint;
                }
                set
                {
                    m_ModuleLogPoint = value;
                    m_Log = true;
                }
            }
            public string Name
            {
                get
                {
                    return m_Name;
                }
                set
                {
                    m_Name = value;
                }
            }
            public ThreadPriority Priority
            {
                get
                {
                    return this.m_Priority;
                }
                set
                {
                    this.m_Priority = value;
                }
            }
            public uint OrderTick
            {
                get { return m_OrderTick; }
            }
            public EInvokerType InvokerType
            {
                get { return m_InvokerType; }
            }
            /// <summary>
            /// Assigning null resets InvokerType to None only when this kind was the selected one,
            /// so clearing an unused invoker does not cancel the one that will run; the other two
            /// invoker properties follow the same rule.
            /// </summary>
            public ThreadStart Invoker
            {
                get
                {
                    return m_Invoker;
                }
                set
                {
                    m_Invoker = value;
                    if (value != null)
                    {
                        m_InvokerType = EInvokerType.ThreadStart;
                    }
                    else
                    {
                        if (m_InvokerType == EInvokerType.ThreadStart)
                        {
                            m_InvokerType = EInvokerType.None;
                        }
                    }
                }
            }
            public CommonHandler InvokerAlternative
            {
                get
                {
                    return m_InvokerAlternative;
                }
                set
                {
                    m_InvokerAlternative = value;
                    if (value != null)
                    {
                        m_InvokerType = EInvokerType.CommonHandler;
                    }
                    else
                    {
                        if (m_InvokerType == EInvokerType.CommonHandler)
                        {
                            m_InvokerType = EInvokerType.None;
                        }
                    }
                }
            }
            public Delegate InvokerDelegate
            {
                get
                {
                    return m_InvokerDelegate;
                }
                set
                {
                    m_InvokerDelegate = value;
                    if (value != null)
                    {
                        m_InvokerType = EInvokerType.Delegate;
                    }
                    else
                    {
                        if (m_InvokerType == EInvokerType.Delegate)
                        {
                            m_InvokerType = EInvokerType.None;
                        }
                    }
                }
            }
            /// <summary>
            /// Passed as one array to InvokerAlternative, or spread by DynamicInvoke over
            /// InvokerDelegate's parameters; a ThreadStart invoker ignores it.
            /// </summary>
            public object[] InvokerParam
            {
                get
                {
                    return m_InvokerParam;
                }
                set
                {
                    m_InvokerParam = value;
                }
            }
            public string LimitName
            {
                get { return m_LimitName; }
                set { m_LimitName = value; }
            }
            public int LimitCount
            {
                get { return m_LimitCount; }
                set { m_LimitCount = value; }
            }
            /// <summary>
            /// True only when the job names a section and a non-zero cap; for example LimitName "x"
            /// with LimitCount 0 is not limited and StartThreadLimited hands it straight to
            /// StartThread without section accounting.
            /// </summary>
            internal bool CheckIsLimitedSection()
            {
                return m_LimitName != "" && m_LimitCount != 0;
            }
            /// <summary>
            /// Set by StartThreadLimited once the job is counted in a section; the worker reads it
            /// after the job to give the section slot back.
            /// </summary>
            internal bool IsLimitedSection()
            {
                return m_IsLimitedSection;
            }
            internal void SetLimitedSection()
            {
                m_IsLimitedSection = true;
            }
        }
        /// <summary>
        /// One pooled worker: a background thread with a 128 KB stack that sleeps on its own
        /// manual-reset event between jobs. Invoke stores a job and signals the event; the loop
        /// runs the job, resets the event and hands the worker back through PushThread. Setting
        /// Exit also signals the event, so a sleeping worker wakes and leaves its loop.
        /// </summary>
        private class CCachedThread
        {
            private ManualResetEvent resetEvent;
            /// <summary>
            /// Written by the dispatching thread in Invoke before the event is set and read by the
            /// worker after WaitOne returns; null while the worker is idle.
            /// </summary>
            private volatile CThreadStartInfo startInfo;
            private Thread objectThread;
            private int threadId;
            /// <summary>
            /// Stamped with the tick at which the worker went back to the pool in free mode 2;
            /// FreeUnusedThreads measures idle time from it.
            /// </summary>
            private uint lastUsageTick;
            private volatile bool m_Exit;
            /// <summary>
            /// Set once the worker has been taken out of both queues; lets RemoveThread act only
            /// once per worker.
            /// </summary>
            private volatile bool m_IsRemoved;

            public Thread ObjectThread
            {
                get
                {
                    return this.objectThread;
                }
            }
            public int ThreadId
            {
                get { return threadId; }
            }
            public uint LastUsageTick
            {
                get
                {
                    return this.lastUsageTick;
                }
                set
                {
                    this.lastUsageTick = value;
                }
            }
            public bool Exit
            {
                get { return m_Exit; }
                set
                {
                    m_Exit = value;
                    if (value && resetEvent != null) resetEvent.Set();
                }
            }
            public bool IsRemoved
            {
                get { return m_IsRemoved; }
                set { m_IsRemoved = value; }
            }
            /// <summary>
            /// Shared by all workers and used only to number thread names, giving names such as
            /// "poolThread #3(4120)" with the native thread id in brackets.
            /// </summary>
            static int m_CachedCounter = 0;
            /// <summary>
            /// The thread starts at once and blocks on the unsignaled event until Invoke. The
            /// constructor puts the worker in no queue; the limited paths of PopThread and
            /// PopThreadLimit add it to m_AllThreads.
            /// </summary>
            public CCachedThread()
            {
                resetEvent = ResourceCounter.CreateEvent(false);
                objectThread = ResourceCounter.CreateThreadSimple(new ThreadStart(ThreadPoolFunc));
                objectThread.IsBackground = true;
                objectThread.Start();
            }
            /// <summary>
            /// After the worker loop's finally block both fields are null, so this acts only for a
            /// worker whose event or thread count is still set.
            /// </summary>
            ~CCachedThread()
            {
                if (resetEvent != null) ResourceCounter.DisposeEvent(ref resetEvent);
                if (objectThread != null) ResourceCounter.DisposeThreadSimple(objectThread);
            }
            /// <summary>
            /// IsBackground and the priority are applied before the job is published and the event
            /// set, so the job runs at its requested priority; the loop sets Normal again after
            /// each job.
            /// </summary>
            public void Invoke(CThreadStartInfo startinfo)
            {
                objectThread.IsBackground = true;
                objectThread.Priority = startinfo.Priority;
                startInfo = startinfo;
                resetEvent.Set();
            }
            /// <summary>
            /// Runs one job per wake-up. A job's exception or reset abort is caught inside the loop
            /// and the worker waits for the next job; Exit, the start of runtime shutdown, or an
            /// exception raised outside a job ends the loop and leads to the finally block, the one
            /// place where a worker leaves the pool.
            /// </summary>
            private void ThreadPoolFunc()
            {
                try
                {
                    // The log is set up (its writer takes a pooled thread) before any job can log,
                    // so a first log write at the runtime's shutdown needs no new thread.
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(lanvaria.LogServer.Object.LogObject).TypeHandle);
                    // Interlocked gives each worker a distinct number even when several workers
                    // start at the same time.
                    int cachedCounter = Interlocked.Increment(ref m_CachedCounter);
                    // Native id used as the key in m_WatcherHash and by GetThreadStackTrace(int);
                    // it stays 0 until this line runs, which is why the stack-dump lookups skip
                    // workers with ThreadId 0.
                    threadId = lanvaria.Objects.Utils.GetCurrentThreadId_Native();
                    objectThread.Name = string.Format("poolThread #{0}({1})", cachedCounter, threadId);
                    // A job may reset the runtime's shutdown abort itself (the queue workers do):
                    // once shutdown has started the worker ends instead of waiting for the next job.
                    while (!m_Exit && !Environment.HasShutdownStarted)
                    {
                        resetEvent.WaitOne();
                        // RemoveThread sets Exit, which signals the event, so a retiring worker
                        // wakes here and goes straight to the finally block without touching
                        // startInfo.
                        if (m_Exit) return;
                        if (startInfo == null)
                        {
                            if (ResourceCounter.m_ServiceDebug)
                            {
                                ServiceLog.Write("pThr", "==> Start error. null param.");
                            }
                            Log.Write("Error starting cached thread. null param");
                        }
                        else
                        {
                            // Per-job tracing needs ServiceDebug plus either the job's Log flag or
                            // LogEveryCachedThreadStart; sinfo reads like "[module:name]
                            // SomeType->Run()" for the method that will be called.
                            bool islog = (startInfo.Log || ResourceCounter.m_LogEveryThread) && ResourceCounter.m_ServiceDebug;
                            string sinfo = "";
                            if (islog)
                            {
                                switch (startInfo.InvokerType)
                                {
                                    case CThreadStartInfo.EInvokerType.ThreadStart:
                                        sinfo = string.Format("[{0}:{1}] {2}->{3}()", startInfo.ModuleLogPoint, startInfo.Name, startInfo.Invoker.Method.DeclaringType, startInfo.Invoker.Method.Name);
                                        break;
                                    case CThreadStartInfo.EInvokerType.CommonHandler:
                                        sinfo = string.Format("[{0}:{1}] {2}->{3}()", startInfo.ModuleLogPoint, startInfo.Name, startInfo.InvokerAlternative.Method.DeclaringType, startInfo.InvokerAlternative.Method.Name);
                                        break;
                                    case CThreadStartInfo.EInvokerType.Delegate:
                                        sinfo = string.Format("[{0}:{1}] {2}->{3}()", startInfo.ModuleLogPoint, startInfo.Name, startInfo.InvokerDelegate.Method.DeclaringType, startInfo.InvokerDelegate.Method.Name);
                                        break;
                                }
                            }
                            // Records what this thread runs so limit reports and stack dumps can
                            // name it; WatchExecEnd clears the entry after a job that finished,
                            // threw, or had its abort reset.
                            if (ResourceCounter.m_WatchForThreads) WatchExecBegin(threadId, startInfo);
                            bool aborted = false;
                            bool exception = false;
                            try
                            {
                                if (ResourceCounter.m_ServiceDebug)
                                {
                                    if (islog)
                                    {
                                        ServiceLog.Write("pThr", "==> Started " + sinfo);
                                    }
                                }
                                // For Delegate jobs DynamicInvoke wraps an exception thrown by the
                                // target in TargetInvocationException, so the ThreadPool log shows
                                // that wrapper with the real exception inside it.
                                switch (startInfo.InvokerType)
                                {
                                    case CThreadStartInfo.EInvokerType.ThreadStart:
                                        startInfo.Invoker();
                                        break;
                                    case CThreadStartInfo.EInvokerType.CommonHandler:
                                        startInfo.InvokerAlternative(startInfo.InvokerParam);
                                        break;
                                    case CThreadStartInfo.EInvokerType.Delegate:
                                        startInfo.InvokerDelegate.DynamicInvoke(startInfo.InvokerParam);
                                        break;
                                }
                                if (ResourceCounter.m_ServiceDebug)
                                {
                                    if (islog)
                                    {
                                        ServiceLog.Write("pThr", "<== Finished");
                                    }
                                }
                            }
                            catch (System.Threading.ThreadAbortException)
                            {
                                if (ResourceCounter.m_ServiceDebug)
                                {
                                    if (islog)
                                    {
                                        ServiceLog.Write("pThr", "<== Aborted");
                                    }
                                }
                                // ResetAbort keeps this pooled thread alive after an aborted job
                                // so it can be reused. Without it the abort would rethrow at the
                                // end of the catch and end the worker. When the runtime aborts it
                                // at shutdown (Mono aborts background threads and waits for them),
                                // the abort is let through.
                                if (!Environment.HasShutdownStarted) System.Threading.Thread.ResetAbort();
                                // aborted is set before the message below, so the message reads
                                // "abort"; the lock held by the aborted job is released because
                                // that job can no longer release it, and other threads would
                                // otherwise keep waiting on it.
                                aborted = true;
                                if (ResourceCounter.m_rwlock != null)
                                {
                                    if (ResourceCounter.m_rwlock.IsReaderLockHeld || ResourceCounter.m_rwlock.IsWriterLockHeld)
                                    {
                                        Log.Write("pThr", string.Format("RWLOCK was not released!!! {0}, {1}", sinfo, (aborted ? "abort" : (exception ? "exception" : "finish"))));
                                        ResourceCounter.m_rwlock.ReleaseLock();
                                    }
                                }

                            }
                            catch (Exception exc)
                            {
                                // A job's exception is logged and the worker goes on to the
                                // cleanup below and then to its next job.
                                Log.Write("ThreadPool", exc.ToString());
                                if (ResourceCounter.m_ServiceDebug)
                                {
                                    if (islog)
                                    {
                                        ServiceLog.Write("pThr", "<== Excepted");
                                    }
                                }
                                exception = true;
                            }
                            if (ResourceCounter.m_WatchForThreads) WatchExecEnd(threadId);
                        }
                        // For a job run through a limit section, its slot is given back and
                        // counted as performed, and CheckSectionQueue may start the next parked
                        // job of that section; this worker is not yet back in the pool, so that
                        // job goes to another worker or to m_Orders.
                        if (startInfo.IsLimitedSection())
                        {
                            CLimitSection section = ResourceCounter.m_LimitSections[startInfo.LimitName] as CLimitSection;
                            if (section != null)
                            {
                                section.DecrementCurrentCount();
                                section.IncrementPerformedCount();
                                ResourceCounter.CheckSectionQueue(section);
                            }
                        }
                        // State is cleared and the event reset before PushThread, because
                        // PushThread may call Invoke on this worker right away and a Reset after
                        // that would erase the new job's signal.
                        startInfo = null;
                        objectThread.Priority = ThreadPriority.Normal;
                        resetEvent.Reset();
                        ResourceCounter.PushThread(this);
                    }
                }
                catch(ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Log.Write("CacheThread error.", e.ToString());
                }
                finally
                {
                    // The finally block always runs when the loop ends. It drops the thread from
                    // both pools first, so no job (a log write) is handed to it any more, then
                    // lowers the thread counter and releases the event.
                    ResourceCounter.RemoveThread(this);
                    DisposeThreadSimple(Thread.CurrentThread);
                    objectThread = null;
                    DisposeEvent(ref resetEvent);
                    resetEvent = null;
                    // Modes 1 and 2 retire workers as a matter of course, so the exit is logged
                    // only in mode 0.
                    if (m_CachedThreadFreeMode == 0)
                    {
                        Log.Write("CacheThread has exited");
                    }
                }
            }
        }
        /// <summary>
        /// State of one named section: how many of its jobs hold a slot, how many have finished,
        /// and the jobs parked while it is full. m_CurrentCount changes only through Interlocked;
        /// callers reserve a slot by incrementing first and undo it by decrementing when the cap is
        /// exceeded.
        /// </summary>
        private class CLimitSection
        {
            public string Name = "";
            public int LimitHighestCount = 5;
            public int LimitCount;
            private int m_CurrentCount;
            private uint m_LastLogTick;
            private int m_PerformedCount;
            public System.Collections.Queue SectionQueue = new System.Collections.Queue();

            public int CurrentCount
            {
                get { return m_CurrentCount; }
            }

            public int IncrementCurrentCount()
            {
                return Interlocked.Increment(ref this.m_CurrentCount);
            }
            public int DecrementCurrentCount()
            {
                return Interlocked.Decrement(ref this.m_CurrentCount);
            }

            /// <summary>
            /// Returns true at most once per 30 seconds and restamps when it does. Unsigned
            /// subtraction survives the TickCount wrap; for example with the stamp at 100000 a call
            /// at 125000 gives 25000 and returns false, a call at 131000 gives 31000 and returns
            /// true.
            /// </summary>
            public bool CheckLogTimeout()
            {
                const uint LOG_TIMEOUT = 30000;//30 SECs
                uint now = (uint)Environment.TickCount;
                if ((now - m_LastLogTick) > LOG_TIMEOUT)
                {
                    m_LastLogTick = now;
                    return true;
                }
                return false;
            }

            public int PerformedCount
            {
                get { return m_PerformedCount; }
            }

            public void IncrementPerformedCount()
            {
                Interlocked.Increment(ref m_PerformedCount);
            }
        }

        /// <summary>
        /// Caps on pooled workers; SetThreadLimit sets both and keeps low at most high. Ordinary
        /// requests are held to the low cap, while Highest-priority jobs and the escalation in
        /// CheckOrders may go up to the high cap.
        /// </summary>
        private static int c_LimitThreadMaxLow = 1000000;
        private static int c_LimitThreadMaxHigh = 1000000;
        /// <summary>
        /// When true, PopThread ignores both caps and leaves new workers out of m_AllThreads,
        /// PushThread never hands over queued orders, and Timer_Elapsed skips CheckOrders.
        /// </summary>
        private static bool b_NoLimit = false;
        /// <summary>
        /// Every worker created under the caps, idle or busy; changed only under
        /// m_ThreadPool.SyncRoot, not its own lock.
        /// </summary>
        private static Queue m_AllThreads = new Queue();

        /// <summary>
        /// Jobs StartThread could not place, taken oldest first by PushThread and CheckOrders.
        /// Count is read outside the lock as a quick pre-check and read again inside the lock
        /// before dequeuing.
        /// </summary>
        private static Queue m_Orders = new Queue();
        private static uint m_LastOrderTick = 0;
        /// <summary>
        /// Section name to CLimitSection; new entries are added under its SyncRoot by
        /// StartThreadLimited, and lookups read it without the lock.
        /// </summary>
        private static Hashtable m_LimitSections = new Hashtable();

        /// <summary>
        /// Busy workers are all tracked workers minus idle ones; for example 12 tracked with 3 idle
        /// gives 9.
        /// </summary>
        private static int c_UsedThreads
        {
            get
            {
                return (m_AllThreads.Count - m_ThreadPool.Count);
            }
        }

        /// <summary>
        /// Rotates the idle queue exactly once, putting back workers idle for at most 1000 ms and
        /// collecting the rest, keyed by hash code, for RemoveThreads, which runs inside the same
        /// lock because it rewrites m_AllThreads. The upper bound treats a stamp slightly ahead of
        /// now as fresh: stamp 5000 at now 6500 gives 1500 and the worker retires, while stamp 5003
        /// at now 5000 wraps to 4294967293 and it stays.
        /// </summary>
        private static void FreeUnusedThreads()
        {
            if (m_CachedThreadFreeMode != 2) return;    //this function is active only if this property is 2

            // Like the other pool methods, this raises the calling thread to Highest while it
            // works on the shared queues and then restores the priority it had.
            ThreadPriority priority = Thread.CurrentThread.Priority;
            if (priority != ThreadPriority.Highest)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }
            uint now = (uint)Environment.TickCount;
            Hashtable toRemove = new Hashtable();
            lock (m_ThreadPool.SyncRoot)
            {
                CCachedThread cachedthread;
                for (int i = 0, count = m_ThreadPool.Count; i < count; i++)
                {
                    cachedthread = m_ThreadPool.Dequeue() as CCachedThread;
                    uint lifesec = now - cachedthread.LastUsageTick;
                    if (lifesec > 1000 && lifesec < (uint.MaxValue - 10000))
                    {
                        toRemove[cachedthread.GetHashCode()] = cachedthread;
                    }
                    else
                    {
                        m_ThreadPool.Enqueue(cachedthread);
                    }
                }
                RemoveThreads(toRemove);
            }
            if (priority != ThreadPriority.Highest)
            {
                Thread.CurrentThread.Priority = priority;
            }
        }
        private static CCachedThread PopThread()
        {
            return PopThread(false);
        }
        /// <summary>
        /// Returns a worker for one job, or null when the caps allow none. Without caps it takes an
        /// idle worker or creates one. With caps an idle worker is used only while busy workers are
        /// under the low cap, and a new one is created only while all workers are under it; a
        /// high-priority request may reach the high cap. Example: low 10, high 15, 12 workers, none
        /// idle: a normal request gets null, a Highest-priority one gets a 13th worker.
        /// </summary>
        private static CCachedThread PopThread(bool highpriority)
        {
            CCachedThread cachedthread = null;
            if (b_NoLimit)
            {
                ThreadPriority priority = Thread.CurrentThread.Priority;
                if (priority != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }
                lock(m_ThreadPool.SyncRoot)
                {
                    if (m_ThreadPool.Count > 0)
                    {
                        cachedthread = m_ThreadPool.Dequeue() as CCachedThread;
                    }
                }
                if (priority != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = priority;
                }
                if (cachedthread == null)
                {
                    cachedthread = new CCachedThread();
                }
            }
            else
            {
                ThreadPriority priority = Thread.CurrentThread.Priority;
                if (priority != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }
                lock(m_ThreadPool.SyncRoot)
                {
                    if (m_ThreadPool.Count > 0)
                    {
                        if (c_UsedThreads < c_LimitThreadMaxLow || (highpriority && m_AllThreads.Count < c_LimitThreadMaxHigh))
                        {
                            cachedthread = m_ThreadPool.Dequeue() as CCachedThread;
                        }
                    }
                    else
                    {
                        if (m_AllThreads.Count < c_LimitThreadMaxLow || (highpriority && m_AllThreads.Count < c_LimitThreadMaxHigh))
                        {
                            cachedthread = new CCachedThread();
                            m_AllThreads.Enqueue(cachedthread);
                        }
                    }
                }
                if (priority != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = priority;
                }
                // A null result means the caller will queue the job; when watching, the message
                // names what the calling thread itself was running, or "unknown".
                if (cachedthread == null)
                {
                    if (ResourceCounter.m_ServiceDebug)
                    {
                        if (ResourceCounter.m_WatchForThreads)
                        {
                            object lastthreadinfo = ResourceCounter.m_WatcherHash[Utils.GetCurrentThreadId_Native()];
                            ServiceLog.Write("RC", string.Format("Thread low limit reached (by {0})", lastthreadinfo == null ? "unknown" : lastthreadinfo));
                        }
                        else
                        {
                            ServiceLog.Write("RC", "Thread low limit reached");
                        }
                    }
                }
            }
            return cachedthread;
        }
        /// <summary>
        /// CheckOrders' way past the low cap: like the capped branch of PopThread, but both the
        /// idle and the create case are bounded by the high cap alone.
        /// </summary>
        private static CCachedThread PopThreadLimit()
        {
            CCachedThread cachedthread = null;
            ThreadPriority priority = Thread.CurrentThread.Priority;
            if (priority != ThreadPriority.Highest)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }
            lock(m_ThreadPool.SyncRoot)
            {
                if (m_ThreadPool.Count > 0)
                {
                    if (c_UsedThreads < c_LimitThreadMaxHigh)
                    {
                        cachedthread = m_ThreadPool.Dequeue() as CCachedThread;
                    }
                }
                else
                {
                    if (m_AllThreads.Count < c_LimitThreadMaxHigh)
                    {
                        cachedthread = new CCachedThread();
                        m_AllThreads.Enqueue(cachedthread);
                    }
                }
            }
            if (priority != ThreadPriority.Highest)
            {
                Thread.CurrentThread.Priority = priority;
            }
            return cachedthread;
        }
        private static void PushThread(CCachedThread cachedthread)
        {
            PushThread(cachedthread, true);
        }
        /// <summary>
        /// Returns a worker after its job (reuselow true) or places a worker CheckOrders obtained
        /// (reuselow false). If orders are waiting, the oldest goes straight to this worker instead
        /// of the idle queue. With reuselow true that happens only while busy workers, not counting
        /// this one, stay under the low cap: low 10 with 10 busy gives 9, so the order runs here;
        /// with 11 busy it gives 10 and the worker is pooled.
        /// </summary>
        private static void PushThread(CCachedThread cachedthread, bool reuselow)
        {
            if (b_NoLimit)
            {
                ThreadPriority priority = Thread.CurrentThread.Priority;
                if (priority != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }
                PushThreadAction(cachedthread);
                if (priority != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = priority;
                }
            }
            else
            {
                ThreadPriority priority = Thread.CurrentThread.Priority;
                if (priority != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }
                bool pooled = false;
                if (m_Orders.Count > 0)
                {
                    lock (m_Orders.SyncRoot)
                    {
                        if (m_Orders.Count > 0)
                        {
                            // c_UsedThreads still counts this worker, since it is not back in the
                            // idle queue, so one is subtracted; reuselow false skips the check
                            // because PopThread or PopThreadLimit already applied a cap.
                            if ((c_UsedThreads - 1) < c_LimitThreadMaxLow || reuselow == false)
                            {
                                CThreadStartInfo order = m_Orders.Dequeue() as CThreadStartInfo;
                                cachedthread.Invoke(order);
                                pooled = true;
                            }
                        }
                    }
                }
                if (!pooled)
                {
                    PushThreadAction(cachedthread);
                }
                if (priority != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = priority;
                }
            }
        }
        /// <summary>
        /// Applies the free mode to a worker with nothing to do: 0 pools it, 1 retires it at once
        /// through RemoveThread, after which its loop ends and the finally block's own RemoveThread
        /// call returns early, and 2 stamps LastUsageTick and pools it for FreeUnusedThreads.
        /// </summary>
        private static void PushThreadAction(CCachedThread cachedthread)
        {
            switch (m_CachedThreadFreeMode)
            {
                case 0:
                    lock (m_ThreadPool.SyncRoot)
                    {
                        m_ThreadPool.Enqueue(cachedthread);
                    }
                    break;
                case 1:
                    RemoveThread(cachedthread);
                    break;
                case 2:
                    cachedthread.LastUsageTick = (uint)Environment.TickCount;
                    lock (m_ThreadPool.SyncRoot)
                    {
                        m_ThreadPool.Enqueue(cachedthread);
                    }
                    break;
            }
        }
        /// <summary>
        /// Drops one worker from both queues by rotating each exactly once under the pool lock,
        /// which keeps the order of the others, then marks it removed and sets Exit, which wakes it
        /// if it is idle. A second call for the same worker returns at once.
        /// </summary>
        private static void RemoveThread(CCachedThread cachedthread)
        {
            if (cachedthread.IsRemoved) return;
            ThreadPriority priority = Thread.CurrentThread.Priority;
            if (priority != ThreadPriority.Highest)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }
            lock(m_ThreadPool.SyncRoot)
            {
                int count = m_ThreadPool.Count;
                for (int i = 0; i < count; i++)
                {
                    CCachedThread _cachedthread = m_ThreadPool.Dequeue() as CCachedThread;
                    if (_cachedthread != cachedthread)
                    {
                        m_ThreadPool.Enqueue(_cachedthread);
                    }
                }
                count = m_AllThreads.Count;
                for (int i = 0; i < count; i++)
                {
                    CCachedThread _cachedthread = m_AllThreads.Dequeue() as CCachedThread;
                    if (_cachedthread != cachedthread)
                    {
                        m_AllThreads.Enqueue(_cachedthread);
                    }
                }
            }
            if (priority != ThreadPriority.Highest)
            {
                Thread.CurrentThread.Priority = priority;
            }
            cachedthread.IsRemoved = true;
            cachedthread.Exit = true;
        }
        /// <summary>
        /// The caller must hold m_ThreadPool.SyncRoot. Rotates m_AllThreads once; workers whose
        /// hash code is a key of toremove are dropped, marked removed and told to exit, so their
        /// loops end and the RemoveThread call in their finally block returns early.
        /// </summary>
        private static void RemoveThreads(Hashtable toremove)
        {
            for (int i = 0, count = m_AllThreads.Count; i < count; i++)
            {
                CCachedThread cachedthread = m_AllThreads.Dequeue() as CCachedThread;
                if (toremove.Contains(cachedthread.GetHashCode()) == false)
                {
                    m_AllThreads.Enqueue(cachedthread);
                }
                else
                {
                    cachedthread.IsRemoved = true;
                    cachedthread.Exit = true;
                }
            }
        }

        /// <summary>
        /// Runs the job on a worker and returns that worker's Thread, or queues it in m_Orders and
        /// returns null, so callers cannot count on getting a Thread. Only ThreadPriority.Highest
        /// requests may use the high cap. With 1,000,000 orders already queued the job is neither
        /// queued nor run, and null is returned just the same.
        /// </summary>
        public static Thread StartThread(CThreadStartInfo startinfo)
        {
            bool priority = (startinfo.Priority == ThreadPriority.Highest);
            CCachedThread cachedthread = PopThread(priority);
            if (cachedthread != null)
            {
                cachedthread.Invoke(startinfo);
                return cachedthread.ObjectThread;
            }
            else
            {
                ThreadPriority priornty = Thread.CurrentThread.Priority;
                if (priornty != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }
                lock (m_Orders.SyncRoot)
                {
                    if (m_Orders.Count < 1000000)
                    {
                        m_Orders.Enqueue(startinfo);
                    }
                }
                if (priornty != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = priornty;
                }
                // When watching, a report of every running job is written at most once a minute.
                if (m_WatchForThreads) WatchExecLog();
                return null;
            }
        }
        /// <summary>
        /// A job without a section goes straight to StartThread. Otherwise the section is found or
        /// created under a double check, with the first caller's LimitCount kept, and a slot is
        /// reserved by incrementing. Within the cap the job starts; beyond it the slot is given
        /// back and the job is parked. Example: cap 2 with two running: a third raises the count to
        /// 3, drops it to 2 and waits; when one finishes, the worker lowers it to 1 and
        /// CheckSectionQueue starts the parked job.
        /// </summary>
        public static Thread StartThreadLimited(CThreadStartInfo startinfo)
        {
            if (!startinfo.CheckIsLimitedSection()) return StartThread(startinfo);

            startinfo.SetLimitedSection();
            CLimitSection section = m_LimitSections[startinfo.LimitName] as CLimitSection;
            if (section == null)
            {
                lock (m_LimitSections.SyncRoot)
                {
                    section = m_LimitSections[startinfo.LimitName] as CLimitSection;
                    if (section == null)
                    {
                        section = new CLimitSection();
                        section.Name = startinfo.LimitName;
                        section.LimitCount = startinfo.LimitCount;
                        m_LimitSections[startinfo.LimitName] = section;
                    }
                }
            }
            int count = section.IncrementCurrentCount();
            if (count <= section.LimitCount)
            {
                return StartThread(startinfo);
            }
            // The message names the section with its active, queued and performed counts, and
            // CheckLogTimeout limits it to one per 30 seconds per section.
            if (section.CheckLogTimeout()) WatcherLog.Write("ResourceCounter", string.Format(
                "Detected section limit on '{0}'. Active:{1}, Queued:{2}, Performed:{3}", section.Name, section.CurrentCount, section.SectionQueue.Count, section.PerformedCount));
            section.DecrementCurrentCount();
            lock (section.SectionQueue.SyncRoot)
            {
                section.SectionQueue.Enqueue(startinfo);
            }
            // Starts parked jobs while slots are free, which covers jobs that ended between the
            // cap check above and the enqueue; the loop stops when the queue is empty, the section
            // is full, or StartThread had to put the job in m_Orders.
            while (true)
            {
                Thread thread = CheckSectionQueue(section);
                if (thread == null) break;
            }
            return null;
        }
        /// <summary>
        /// Starts at most one parked job. A slot is reserved before dequeuing and given back if the
        /// cap is reached or another thread has already emptied the queue. Null is returned both
        /// when nothing started and when the job went to m_Orders; in the second case the job keeps
        /// its slot until it has run.
        /// </summary>
        private static Thread CheckSectionQueue(CLimitSection section)
        {
            if (section.SectionQueue.Count == 0) return null;

            int count = section.IncrementCurrentCount();
            if (count > section.LimitCount)
            {
                section.DecrementCurrentCount();
                return null;
            }

            CThreadStartInfo info = null;
            lock (section.SectionQueue.SyncRoot)
            {
                if (section.SectionQueue.Count > 0)
                {
                    info = section.SectionQueue.Dequeue() as CThreadStartInfo;
                }
            }
            if (info == null)
            {
                section.DecrementCurrentCount();
                return null;
            }
            return StartThread(info);
        }

        /// <summary>
        /// Wraps a CommonHandler and its argument array in a CThreadStartInfo with default priority
        /// and no section.
        /// </summary>
        public static Thread StartThread(lanvaria.Objects.CommonHandler invoker, object[] param)
        {
            return StartThread(new CThreadStartInfo() { InvokerAlternative = invoker, InvokerParam = param });
        }
        public static Thread StartThread(ThreadStart invoker)
        {
            return StartThread(new CThreadStartInfo() { Invoker = invoker });
        }
        /// <summary>
        /// params lets callers list arguments inline; DynamicInvoke later spreads them over the
        /// target's parameters.
        /// </summary>
        public static Thread StartThread(Delegate invoker, params object[] param)
        {
            return StartThread(new CThreadStartInfo() { InvokerDelegate = invoker, InvokerParam = param });
        }

        private static volatile bool m_UseCachedInvocation;
        private static bool m_UseEventCache;
        /// <summary>
        /// With CachedAsyncInvocation on, the default, the call runs on the pool and returns a
        /// Thread or null; otherwise it uses the delegate's own asynchronous BeginInvoke and
        /// returns its IAsyncResult. The result is typed object because either can come back.
        /// </summary>
        public static object BeginInvoke(Delegate invoker, object[] param)
        {
            if (m_UseCachedInvocation)
            {
                return StartThread(invoker, param);
            }
            else
            {
                CommonHandler threadstart = new CommonHandler(AsyncInvoke);
                object[] parama = new object[]{invoker, param};
                return threadstart.BeginInvoke(parama, null, null);
            }
        }
        /// <summary>
        /// Unpacks the [delegate, argument array] pair built by BeginInvoke; a null second element
        /// suits a target with no parameters.
        /// </summary>
        private static void AsyncInvoke(object[] param)
        {
            Delegate method = (Delegate)param[0];
            object[] param2 = param[1] as object[];
            method.DynamicInvoke(param2);
        }
        #endregion
        #region Threads Simple
        /// <summary>
        /// Tick of the last CreateThread call; read and written only under m_ThreadCreateLock.
        /// </summary>
        static uint m_LastThreadStartedTick = 0;
        static object m_ThreadCreateLock = new object();
        /// <summary>
        /// The arguments may come in either order: SetThreadLimit(50, 20) gives low 20 and high 50.
        /// The new caps apply from the next pop; workers already created are kept.
        /// </summary>
        public static void SetThreadLimit(int lowmax, int highmax)
        {
            c_LimitThreadMaxLow = Math.Min(lowmax, highmax);
            c_LimitThreadMaxHigh = Math.Max(lowmax, highmax);
        }
        /// <summary>
        /// Stores "DeclaringType::method signature at HH:mm:ss.fff" for the thread, replacing the
        /// previous entry; a job with no invoker leaves the entry as it was.
        /// </summary>
        private static void WatchExecBegin(int threadid, CThreadStartInfo startinfo)
        {
            Delegate del = null;
            switch (startinfo.InvokerType)
            {
                case CThreadStartInfo.EInvokerType.ThreadStart:
                    del = startinfo.Invoker;
                    break;
                case CThreadStartInfo.EInvokerType.CommonHandler:
                    del = startinfo.InvokerAlternative;
                    break;
                case CThreadStartInfo.EInvokerType.Delegate:
                    del = startinfo.InvokerDelegate;
                    break;
            }
            if (del == null)
            {
                return;
            }
            DateTime now = DateTime.Now;
            string info = string.Format("{0}::{1} at {2}", del.Method.DeclaringType.ToString(), del.Method.ToString(), now.ToString("HH:mm:ss.fff"));
            m_WatcherHash[threadid] = info;
        }
        private static void WatchExecEnd(int threadid)
        {
            m_WatcherHash.Remove(threadid);
        }
        /// <summary>
        /// The lock guards only the once-per-minute check and restamp, so concurrent callers
        /// produce at most one report per 60000 ticks; the report itself is built outside the lock
        /// from a copy of m_WatcherHash, with "Viewed" showing the live count beside the copied
        /// count.
        /// </summary>
        private static void WatchExecLog()
        {
            try
            {
                lock(m_WatchLogTickLockObj)
                {
                    uint now = (uint)Environment.TickCount;
                    uint sec = (now - m_WatchLastLogTick);
                    if (sec < 60000)
                    {
                        return;
                    }
                    m_WatchLastLogTick = now;
                }
                DictionaryEntry[] list = new DictionaryEntry[m_WatcherHash.Count];
                m_WatcherHash.CopyTo(list, 0);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < list.Length; i++)
                {
                    int tid = (int)list[i].Key;
                    string comment = (string)list[i].Value;
                    sb.Append("\t" + tid + "\t" + comment + "\r\n");
                }
                WatcherLog.Write("ResourceCounter", string.Format("Detected thread acquire limit. Viewed {0}/{1}. Current map is:\r\n{2}", m_WatcherHash.Count, list.Length, sb.ToString()));
            }
            catch (Exception exc1)
            {
                Log.Write(exc1.ToString());
            }
        }
        /// <summary>
        /// Called by the timer. First places as many orders as the low cap allows, pairing each
        /// worker from PopThread with the oldest order through PushThread. If orders remain, it
        /// adds one worker up to the high cap, but only once the oldest order has waited 300 ms and
        /// 400 ms have passed since m_LastOrderTick. Example: oldest order made at tick 10000: at
        /// 10250 nothing happens, at 10500 one extra worker takes it, so each pass adds at most one
        /// worker beyond the low cap.
        /// </summary>
        private static void CheckOrders()
        {
            if (m_Orders.Count == 0)
            {
                return;
            }
            ThreadPriority priority = Thread.CurrentThread.Priority;
            if (priority != ThreadPriority.Highest)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }
            try
            {
                while (m_Orders.Count > 0)
                {
                    // PushThread with reuselow false hands the order over whatever the busy count
                    // is, since PopThread has already applied the low cap; if another thread
                    // emptied m_Orders in the meantime the worker goes back to the idle queue.
                    CCachedThread cachedthread = PopThread();
                    if (cachedthread == null)
                    {
                        break;
                    }
                    else
                    {
                        PushThread(cachedthread, false);
                    }
                }
                if (m_Orders.Count > 0)
                {
                    uint now = (uint)Environment.TickCount;
                    uint k1 = now - m_LastOrderTick;
                    if (k1 < 400)
                    {
                        return;
                    }
                    CThreadStartInfo order = null;
                    lock (m_Orders.SyncRoot)
                    {
                        if (m_Orders.Count > 0) order = m_Orders.Peek() as CThreadStartInfo;
                    }
                    if (order == null)
                    {
                        return;
                    }
                    uint k2 = now - order.OrderTick;
                    if (k2 < 300)
                    {
                        return;
                    }
                    CCachedThread cachedthread = PopThreadLimit();
                    if (cachedthread == null)
                    {
                        return;
                    }
                    else
                    {
                        PushThread(cachedthread, false);
                    }
                }
            }
            finally
            {
                if (priority != ThreadPriority.Highest)
                {
                    Thread.CurrentThread.Priority = priority;
                }
            }
        }

        /// <summary>
        /// Spaces thread creations at least 15 ms apart across all callers: the lock serializes
        /// them, and a caller arriving 5 ms after the last creation first waits on m_StopEvent with
        /// 10 ms. The thread gets a 128 KB stack, is not started, and is counted in c_Threads.
        /// </summary>
        public static Thread CreateThread(ThreadStart start)
        {
            Thread thread;
            lock(m_ThreadCreateLock)
            {
                uint k =  (uint) Environment.TickCount - m_LastThreadStartedTick;
                if (k < 15)
                {
                    lanvaria.Objects.Static.ApiEvent.WaitForEventCtrl(m_StopEvent, 15 - (int)k);
                }
                m_LastThreadStartedTick = (uint)Environment.TickCount;
                thread = new Thread(start, 128 * 1024);
                Interlocked.Increment(ref c_Threads);
            }
            return thread;
        }
        /// <summary>
        /// Same as CreateThread without the spacing, used for pool workers; the caller starts the
        /// thread and balances the count with DisposeThreadSimple.
        /// </summary>
        public static Thread CreateThreadSimple(ThreadStart start)
        {
            Thread thread = new Thread(start, 128 * 1024);
            Interlocked.Increment(ref c_Threads);
            return thread;
        }

        public static void DisposeThread(Thread t)
        {
        }
        /// <summary>
        /// Only lowers c_Threads; the thread itself is left alone.
        /// </summary>
        public static void DisposeThreadSimple(Thread t)
        {
            Interlocked.Decrement(ref c_Threads);
        }

        public static void IncrementInvokerThreads(Thread t)
        {
            Interlocked.Increment(ref c_Invokers);
        }

        public static void DecrementInvokerThreads(Thread t)
        {
            Interlocked.Decrement(ref c_Invokers);
        }

        /// <summary>
        /// True when any bit of check is set in state; since ThreadState.Running is 0, passing
        /// Running always yields false.
        /// </summary>
        public static bool CheckThreadState(ThreadState state, ThreadState check)
        {
            return (((int)state & (int)check) > 0);
        }

        /// <summary>
        /// Looks the native id up among workers in m_AllThreads; workers whose loop has not yet
        /// recorded an id are skipped, and any exception comes back as the result text.
        /// </summary>
        static public string GetThreadStackTrace(int threadid)
        {
            try
            {
                CCachedThread[] items = null;
                lock (m_ThreadPool.SyncRoot)
                {
                    // The copy is taken under the pool lock so the array matches m_AllThreads at
                    // one moment while the lookup table is built from it.
                    items = new CCachedThread[m_AllThreads.Count];
                    m_AllThreads.CopyTo(items, 0);
                }
                Hashtable ht = new Hashtable();
                for (int i = 0; i < items.Length; i++)
                {
                    CCachedThread item = items[i];
                    if (item.ThreadId > 0)
                    {
                        ht[item.ThreadId] = item;
                    }
                }
                CCachedThread threaditem = ht[threadid] as CCachedThread;
                if (threaditem == null)
                {
                    return "ThreadId not found in ResourceManager";
                }
                else
                {
                    return GetThreadStackTrace(threaditem.ObjectThread);
                }
            }
            catch (Exception exc)
            {
                return exc.ToString();
            }
        }
        static public string GetThreadStackTrace(Thread thread)
        {
            if (thread == null) return "NULL";
            StringBuilder sb = new StringBuilder();
            try
            {
                ThreadState threadState = thread.ThreadState;
                sb.Append(string.Format("\r\n\tThreadState at start: {0}", threadState));
                System.Diagnostics.StackTrace stackTrace = GetStackTrace(thread);
                if (stackTrace != null)
                {
                    for (int i = 0; i < stackTrace.FrameCount; i++)
                    {
                        System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(i);
                        if (stackFrame != null)
                        {
                            MethodBase methodBase = stackFrame.GetMethod();
                            if (methodBase == null)
                            {
                                continue;
                            }
                            sb.Append(string.Format("\r\n\tat {0}.{1} in {2}:{3}", methodBase.DeclaringType == null ? "NULL" : methodBase.DeclaringType.FullName, methodBase.Name, stackFrame.GetFileName(), stackFrame.GetFileLineNumber()));
                        }
                    }
                }
                return sb.ToString();
            }
            catch (Exception exc)
            {
                Log.Write(exc.ToString());
                return sb.ToString();
            }
        }
        /// <summary>
        /// Suspends the target to read its stack. A helper thread, confirmed running before
        /// Suspend, calls Resume every 200 ms until the finally block signals it, so the target
        /// cannot stay suspended if capture hangs or throws. ThreadStateException from capture or
        /// resume is ignored, and null comes back when no trace was taken.
        /// </summary>
        private static System.Diagnostics.StackTrace GetStackTrace(Thread targetThread)
        {
            var fallbackThreadReady = new ManualResetEventSlim();
            var exitedSafely = new ManualResetEventSlim();
            try
            {
                Thread fallbackThread = new Thread(delegate()
                {
                    fallbackThreadReady.Set();
                    while (!exitedSafely.Wait(200))
                    {
                        try
                        {
                            targetThread.Resume();
                        }
                        catch (Exception) {  }
                    }
                });
                fallbackThread.Start();
                fallbackThreadReady.Wait();
                targetThread.Suspend();
                System.Diagnostics.StackTrace stackTrace = null;
                try
                {
                    stackTrace = new System.Diagnostics.StackTrace(targetThread, true);
                }
                catch (System.Threading.ThreadStateException)
                {
                }
                try
                {
                    targetThread.Resume();
                }
                catch (ThreadStateException)
                {
                }
                return stackTrace;
            }
            finally
            {
                exitedSafely.Set();
            }
        }

        /// <summary>
        /// Reports only threads listed in m_WatcherHash, so output exists only while watching is
        /// on; threadcount is the number of entries. Each entry gets its start description, plus a
        /// stack when it belongs to a tracked worker, so the timer's own entry has none. Entries
        /// are ordered by CIntString's sort and joined by line breaks.
        /// </summary>
        static public string GetActiveCachedThreadsStackTrace(out int threadcount)
        {
            StringBuilder sb = new StringBuilder();
            threadcount = 0;
            try
            {
                CCachedThread[] items = null;
                lock (m_ThreadPool.SyncRoot)
                {
                    items = new CCachedThread[m_AllThreads.Count];
                    m_AllThreads.CopyTo(items, 0);
                }
                Hashtable ht = new Hashtable();
                for (int i = 0; i < items.Length; i++)
                {
                    CCachedThread item = items[i];
                    if (item.ThreadId > 0)
                    {
                        ht[item.ThreadId] = item;
                    }
                }
                DictionaryEntry[] list = new DictionaryEntry[m_WatcherHash.Count];
                m_WatcherHash.CopyTo(list, 0);
                threadcount = list.Length;
                List<CIntString> st = new List<CIntString>();
                for (int i = 0; i < list.Length; i++)
                {
                    int tid = (int)list[i].Key;
                    string comment = (string)list[i].Value;
                    StringBuilder si = new StringBuilder();
                    si.Append(string.Format("Thread: {0}\r\n\tStart from {1}", tid, comment));
                    CCachedThread threaditem = ht[tid] as CCachedThread;
                    if (threaditem != null)
                    {
                        si.Append(GetThreadStackTrace(threaditem.ObjectThread));
                    }
                    st.Add(new CIntString(tid, si.ToString()));
                }
                st.Sort();
                for (int i = 0; i < st.Count; i++)
                {
                    CIntString si = st[i];
                    if (i > 0) sb.Append("\r\n");
                    sb.Append(si.Name);
                }
            }
            catch (Exception exc1)
            {
                Log.Write(exc1.ToString());
            }
            return sb.ToString();
        }
        #endregion
        #region Events
        /// <summary>
        /// Events given back by DisposeEvent while the cache is on, waiting to be handed out again;
        /// manual- and auto-reset events are pooled separately so the kinds never mix.
        /// </summary>
        static Queue m_MREUnusedList = new Queue();
        static Queue m_AREUnusedList = new Queue();
        /// <summary>
        /// Holds every event created while the cache is on, so each of them stays referenced.
        /// </summary>
        static Queue m_WHList = new Queue();
        static object m_LockObjectEvent = new object();
        /// <summary>
        /// With the cache on, a pooled event is reused after being forced to the requested state,
        /// which matters because DisposeEvent leaves pooled events signaled; null entries are
        /// skipped, and a new event is created only when the pool is empty. Every path adds one to
        /// c_Events.
        /// </summary>
        public static ManualResetEvent CreateEvent(bool initialstate)
        {
            ManualResetEvent wh = null;
            if (m_UseEventCache)
            {
                lock(m_LockObjectEvent)
                {
                    while (wh == null)
                    {
                        if (m_MREUnusedList.Count > 0)
                        {
                            wh = m_MREUnusedList.Dequeue() as ManualResetEvent;
                            if (wh == null)
                            {
                                Log.Write("ResourceCounter", "Found null mre in hash");
                                continue;
                            }
                            try
                            {
                                if (initialstate)
                                {
                                    wh.Set();
                                }
                                else
                                {
                                    wh.Reset();
                                }
                                break;
                            }
                            catch (ObjectDisposedException)
                            {
                                Log.Write("ResourceCounter", "Found disposed mre in hash");
                            }
                            catch (Exception exc)
                            {
                                Log.Write("ResourceCounter", string.Format("Found error mre in hash ({0})", exc.Message));
                            }
                        }
                        else
                        {
                            wh = new ManualResetEvent(initialstate);
                            m_WHList.Enqueue(wh);
                            break;
                        }
                    }
                }
            }
            else
            {
                wh = new ManualResetEvent(initialstate);
            }
            Interlocked.Increment(ref c_Events);
            return wh;
        }
        /// <summary>
        /// Same flow as CreateEvent for auto-reset events, drawing from their own pool.
        /// </summary>
        public static AutoResetEvent CreateAutoEvent(bool initialstate)
        {
            AutoResetEvent wh = null;
            if (m_UseEventCache)
            {
                lock(m_LockObjectEvent)
                {
                    while (wh == null)
                    {
                        if (m_AREUnusedList.Count > 0)
                        {
                            wh = m_AREUnusedList.Dequeue() as AutoResetEvent;
                            if (wh == null)
                            {
                                Log.Write("ResourceCounter", "Found null are in hash");
                                continue;
                            }
                            try
                            {
                                if (initialstate)
                                {
                                    wh.Set();
                                }
                                else
                                {
                                    wh.Reset();
                                }
                                break;
                            }
                            catch (ObjectDisposedException)
                            {
                                Log.Write("ResourceCounter", "Found disposed are in hash");
                            }
                            catch (Exception exc)
                            {
                                Log.Write("ResourceCounter", string.Format("Found error are in hash ({0})", exc.Message));
                            }
                        }
                        else
                        {
                            wh = new AutoResetEvent(initialstate);
                            m_WHList.Enqueue(wh);
                            break;
                        }
                    }
                }
            }
            else
            {
                wh = new AutoResetEvent(initialstate);
            }
            Interlocked.Increment(ref c_Events);
            return wh;
        }
        /// <summary>
        /// Always closes the event, bypassing the cache even when it is on; a null reference counts
        /// an error instead.
        /// </summary>
        public static void DisposeEventWOHash(ref ManualResetEvent wh)
        {
            if (wh != null)
            {
                wh.Close();
                wh = null;
                Interlocked.Decrement(ref c_Events);
            }
            else
            {
                Interlocked.Increment(ref c_Errors);
            }
        }
        /// <summary>
        /// With the cache on the event is set, releasing any thread still waiting on it, and pooled
        /// for reuse; otherwise it is closed. The caller's variable is nulled through ref either
        /// way, and a null argument counts an error.
        /// </summary>
        public static void DisposeEvent(ref ManualResetEvent wh)
        {
            if (wh == null)
            {
                Interlocked.Increment(ref c_Errors);
            }
            else
            {
                Utils.GetWaitHandle(wh);//NOT REMOVE THIS!!! - no validation without this
                if (m_UseEventCache)
                {
                    ManualResetEvent resetevent = wh;
                    wh.Set();
                    wh = null;
                    lock (m_LockObjectEvent)
                    {
                        m_MREUnusedList.Enqueue(resetevent);
                    }
                }
                else
                {
                    wh.Close();
                    wh = null;
                }
                Interlocked.Decrement(ref c_Events);
            }
        }
        /// <summary>
        /// Same rules as the manual-reset overload, without the wait handle call, returning the
        /// event to the auto-reset pool.
        /// </summary>
        public static void DisposeEvent(ref AutoResetEvent wh)
        {
            if (wh == null)
            {
                Interlocked.Increment(ref c_Errors);
            }
            else
            {
                if (m_UseEventCache)
                {
                    AutoResetEvent resetevent = wh;
                    wh.Set();
                    wh = null;
                    lock (m_LockObjectEvent)
                    {
                        m_AREUnusedList.Enqueue(resetevent);
                    }
                }
                else
                {
                    wh.Close();
                    wh = null;
                }
                Interlocked.Decrement(ref c_Events);
            }
        }
        #endregion
        #region Timers
        public static System.Timers.Timer CreateTimer()
        {
            return CreateTimer(0);
        }
        /// <summary>
        /// A non-positive interval keeps System.Timers.Timer's default of 100 ms. The timer is not
        /// started; DisposeTimer balances c_Timers.
        /// </summary>
        public static System.Timers.Timer CreateTimer(double interval)
        {
            System.Timers.Timer tm = null;
            if (interval > 0)
            {
                tm = new System.Timers.Timer(interval);
            }
            else
            {
                tm = new System.Timers.Timer();
            }
            Interlocked.Increment(ref c_Timers);
            return tm;
        }
        /// <summary>
        /// Stops, closes and disposes the timer and nulls the caller's variable; a null reference
        /// counts an error.
        /// </summary>
        public static void DisposeTimer(ref System.Timers.Timer timer)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Close();
                timer.Dispose();
                timer = null;
                Interlocked.Decrement(ref c_Timers);
            }
            else
            {
                Interlocked.Increment(ref c_Errors);
            }
        }
        #endregion
        #region Count hierarchy objects
        /// <summary>
        /// Working state of one count: queue is the breadth-first frontier, snapshothash maps hash
        /// code to snapshot node, typesHash maps Type to CTypeData, and typesList is filled at the
        /// end sorted by count. abort stops the walk after the current object.
        /// </summary>
        public class CObjectContext
        {
            public Queue queue = new Queue();
            public Hashtable snapshothash = new Hashtable();    //hashcode, snapshotitem
            public Hashtable typesHash = new Hashtable();
            public List<CTypeData> typesList;
            public int objectcount;
            public int nullcount;
            public int valuetypecount;
            public int comcount;
            internal bool abort;
        }

        public class CTypeData : IComparable
        {
            public Type type;
            public int count;
            public int childcount;
            public bool isclass = true;

            public CTypeData(Type t)
            {
                this.type = t;
            }

            /// <summary>
            /// Class types come before non-class entries; within each group larger counts come
            /// first.
            /// </summary>
            public static int CompareByCount(CTypeData a, CTypeData b)
            {
                if (a.isclass ^ b.isclass)
                {
                    return a.isclass ? -1 : 1;
                }
                else
                {
                    return -a.count.CompareTo(b.count);
                }
            }
            public static int CompareByChildCount(CTypeData a, CTypeData b)
            {
                return -a.childcount.CompareTo(b.childcount);
            }
            #region IComparable Members

            /// <summary>
            /// Larger counts first; anything that is not a CTypeData sorts after this one.
            /// </summary>
            public int CompareTo(object obj)
            {
                CTypeData b = obj as CTypeData;
                if (b == null) return -1;
                return -this.count.CompareTo(b.count);
            }
            #endregion

        }

        /// <summary>
        /// Node of the object graph. parents holds every reference found to this object, with the
        /// first entry being the one through which it was discovered; that first link defines the
        /// tree behind children, childrencount and subchildrencount, which internal_UpdateContext
        /// fills.
        /// </summary>
        public class CSnapshotObject
        {
            public Type type;
            public int hashCode;
            public List<CSnapshotParent> parents;
            public List<CSnapshotObject> children;
            public int childrencount;
            public int subchildrencount;
            public object obj;

            /// <summary>
            /// Reading fails while parents is still null; the setters create the list with one
            /// entry on first use and afterwards change only that first entry.
            /// </summary>
            public CSnapshotObject parent
            {
                get
                {
                    return parents[0].parent;
                }
                set
                {
                    if (parents == null)
                    {
                        parents = new List<CSnapshotParent>();
                        CSnapshotParent sp = new CSnapshotParent();
                        sp.parent = value;
                        parents.Add(sp);
                    }
                    else
                    {
                        parents[0].parent = value;
                    }
                }
            }
            public string parentproperty
            {
                get
                {
                    return parents[0].parentproperty;
                }
                set
                {
                    if (parents == null)
                    {
                        parents = new List<CSnapshotParent>();
                        CSnapshotParent sp = new CSnapshotParent();
                        sp.parentproperty = value;
                        parents.Add(sp);
                    }
                    else
                    {
                        parents[0].parentproperty = value;
                    }
                }
            }
        }

        public class CSnapshotParent
        {
            public CSnapshotObject parent;
            public string parentproperty;

            public CSnapshotParent()
            {
            }

            public CSnapshotParent(CSnapshotObject p, string prop)
            {
                this.parent = p;
                this.parentproperty = prop;
            }
        }

        /// <summary>
        /// Per-type totals for CompareSnapshots, suffix 1 for the older snapshot and 2 for the
        /// newer. Example: a type whose objects' descendants grew from 10 to 40 sorts ahead of one
        /// that grew from 5 to 20.
        /// </summary>
        public class CTypeCompare
        {
            public Type type;
            public int count;
            public int childrencount1;
            public int childrencount2;
            public int subchildrencount1;
            public int subchildrencount2;
            public static int CompareBySubChildrenCountDiff(CTypeCompare a, CTypeCompare b)
            {
                int d1 = a.subchildrencount2 - a.subchildrencount1;
                int d2 = b.subchildrencount2 - b.subchildrencount1;
                return -d1.CompareTo(d2);
            }
            public static int CompareByCount(CTypeCompare a, CTypeCompare b)
            {
                int d1 = a.count;
                int d2 = b.count;
                return -d1.CompareTo(d2);
            }
        }

        public static List<Hashtable> SavedSnapshots = new List<Hashtable>();
        /// <summary>
        /// Walks from all static fields of the assembly's exported types, logs the summaries, then
        /// writes a parent report for each short class name listed in
        /// debug_memory_snapshot_classes, separated by commas, semicolons or spaces. A failure
        /// during the walk is logged, and the partial result is still summarized and returned.
        /// </summary>
        public static CObjectContext CountObjects(Assembly asm)
        {
            CObjectContext context = new CObjectContext();
            try
            {
                CountObjects(asm, context);
            }
            catch (Exception exc)
            {
                lanvaria.LogServer.Log.Write(exc.ToString());
                lanvaria.LogServer.CommonLog.Write("reflective object count", exc.ToString());
            }
            internal_UpdateContext(context);


            string sClassesForDebugAncestors = Utils.IsNullString(AppConfiguration.AppSettings["debug_memory_snapshot_classes"], "");
            string[] clsfords = sClassesForDebugAncestors.Split(new char[] { ',', ';', ' ' });
            string[] clssfordebug = clsfords.Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            for (int i = 0; i < clssfordebug.Length; i++)
            {
                CommonLog.Write("PARENT", string.Format("Search parents for {0}", clssfordebug[i]));
                DebugObjectType(context, clssfordebug[i]);
            }
            return context;
        }

        /// <summary>
        /// Matches by Type.Name, not the full name, so types sharing a short name in different
        /// namespaces are reported together. For each match, debug_single_1 records its discovery
        /// chain and debug_single_2 every parent chain up to five levels; the log lists each
        /// distinct link once with the index of the first object and its level.
        /// </summary>
        private static void DebugObjectType(CObjectContext context, string typename)
        {
            List<CSnapshotObject> list = new List<CSnapshotObject>();
            foreach (DictionaryEntry de in context.snapshothash)
            {
                CSnapshotObject obj = de.Value as CSnapshotObject;
                if (obj.type.Name == typename) list.Add(obj);
            }
            Hashtable types = new Hashtable();
            ArrayList seq = new ArrayList();
            for (int i = 0; i < list.Count; i++)
            {
                CSnapshotObject snapshot = list[i];
                debug_single_1(i, snapshot, 0, types, seq, context);
                debug_single_2(i, snapshot, 0, typename, types, seq, 0, context);
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            for (int i = 0; i < seq.Count; i++)
            {
                object[] tt = seq[i] as object[];
                int objidx = (int)tt[0];
                int level = (int)tt[1];
                string s1 = (string)tt[2];
                sb.AppendLine(string.Format("obj={0}. level={1}; {2}", objidx, level, s1));
            }
            sb.AppendLine();
            CommonLog.Write(string.Format("{0} COUNTER", typename), sb.ToString());
        }
        /// <summary>
        /// Follows first-parent links to a root and records each edge as "grandparent : field -&gt;
        /// parent : field". Example: an object in field items of an A that was reached from static
        /// field f of B gives "root : static [B].f -&gt; A : items" at level 1.
        /// </summary>
        private static void debug_single_1(int objidx, CSnapshotObject obj, int level, Hashtable types, ArrayList seq, CObjectContext context)
        {
            string prop = obj.parents[0].parentproperty;
            CSnapshotObject pobj = obj.parents[0].parent;
            while (pobj != null)
            {
                level++;
                string tname = pobj.type.FullName;
                string p = pobj.parentproperty;
                string xname = pobj.parents[0].parent == null ? "root : " + p : pobj.parents[0].parent.type.FullName + " : " + p;
                string link = xname + " -> " + tname + " : " + prop;
                if (!types.Contains(link))
                {
                    types[link] = level;
                    seq.Add( new object[]{objidx, level, link});
                }
                prop = pobj.parents[0].parentproperty;
                pobj = pobj.parents[0].parent;
            }
        }
        /// <summary>
        /// Depth-first over all parents, building the chain text from the object outward; a chain
        /// is recorded once it reaches a root, where the parent is null, or five levels. objcount
        /// counts every parent link visited and is returned, so the level-0 call can append the
        /// total, but only when it added new chains.
        /// </summary>
        private static int debug_single_2(int objidx, CSnapshotObject obj, int level, string link, Hashtable types, ArrayList seq, int objcount, CObjectContext context)
        {
            if ((objidx % 50) == 0 && level == 0)
            {
                CommonLog.Write(" .. parent search", string.Format("objidx={0}", objidx));
            }
            int scount = seq.Count;
            if (level == 5 || obj == null)
            {
                if (types.Contains(link)) return objcount;
                types[link] = objidx;
                seq.Add(new object[] { objidx, 0, link });
                return objcount;
            }
            int mycount = objcount;
            for (int i = 0; i < obj.parents.Count; i++)
            {
                CSnapshotObject propobj = obj.parents[i].parent;
                string prop = obj.parents[i].parentproperty;
                string ptype = propobj == null ? "root : " + prop : propobj.type.FullName + " : " + prop;
                mycount = debug_single_2(objidx, propobj, level + 1, ptype + " ->\r\n\t\t" + link, types, seq, mycount + 1, context);
            }
            if (level == 0 && scount != seq.Count)
            {
                seq.Add(new object[] { objidx, 0, string.Format(" .. searched count {0}", mycount) });
            }
            return mycount;
        }

        /// <summary>
        /// Each non-null static field, public or not, becomes a root named "static [Type].field";
        /// value-type statics only add to valuetypecount. Only exported types are scanned, so
        /// static fields of non-public types are not roots.
        /// </summary>
        public static void CountObjects(Assembly asm, CObjectContext context)
        {
            Type[] types = asm.GetExportedTypes();
            foreach (Type t in types)
            {
                FieldInfo[] fs = t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (FieldInfo f in fs)
                {
                    object obj = f.GetValue(null);
                    if (obj != null)
                    {
                        Aobj(obj, string.Format("static [{0}].{1}", t, f.Name), context);
                    }
                }
            }
        }
        /// <summary>
        /// Same flow for one object graph; the root's parentproperty is empty.
        /// </summary>
        public static CObjectContext CountObjects(object startobject)
        {
            CObjectContext context = new CObjectContext();
            try
            {
                CountObjects(startobject, context);
            }
            catch (Exception exc)
            {
                lanvaria.LogServer.Log.Write(exc.ToString());
                lanvaria.LogServer.CommonLog.Write("reflective object count", exc.ToString());
            }
            internal_UpdateContext(context);
            return context;
        }
        public static void CountObjects(object startobject, CObjectContext context)
        {
            Aobj(startobject, "", context);
        }
        /// <summary>
        /// Registers one root and walks everything reachable from it breadth-first. Objects are
        /// identified by GetHashCode: a root already in snapshothash only gains another parent
        /// entry with a null parent, and the same check in Bobj keeps shared objects and cycles
        /// from being walked twice. Clearing the queue first drops entries left by an aborted walk.
        /// </summary>
        private static void Aobj(object obj, string property, CObjectContext context)
        {
            if (obj == null) return;
            Type t = obj.GetType();
            if (t.IsValueType)
            {
                context.valuetypecount++;
                return;
            }
            context.queue.Clear();
            int hashCode = obj.GetHashCode();
            CSnapshotObject sobj = context.snapshothash[hashCode] as CSnapshotObject;
            if (sobj != null)
            {
                sobj.parents.Add(new CSnapshotParent(null, property));
                return;
            }
            sobj = new CSnapshotObject();
            sobj.obj = obj;
            sobj.hashCode = hashCode;
            sobj.type = t;
            sobj.parent = null;
            sobj.parentproperty = property;
            context.snapshothash[hashCode] = sobj;
            context.queue.Enqueue(obj);
            while (context.queue.Count > 0)
            {
                obj = context.queue.Dequeue();
                t = obj.GetType();
                Bobj(obj, t, context, null, false);
                if (context.abort) break;
            }
        }
        /// <summary>
        /// Counts one object or struct and records the references it holds. refclassobj is the
        /// nearest class object: obj itself for a class, the containing object for a struct met in
        /// a field or array element, so references inside the struct attach to that object's node.
        /// Strings, Guids and COM objects are counted but not looked into, and skip does the same
        /// for anything else.
        /// </summary>
        private static void Bobj(object obj, Type t, CObjectContext context, object parentClassObj, bool skip)
        {
            bool isClassObj = (!t.IsValueType);
            object refclassobj = isClassObj ? obj : parentClassObj;
            try
            {
                // An object whose GetHashCode throws cannot be keyed, so it is handled like a
                // struct and its references attach to parentClassObj.
                obj.GetHashCode();
            }
            catch
            {
                isClassObj = false;
                refclassobj = parentClassObj;
            }
            CTypeData type = context.typesHash[t] as CTypeData;
            if (type == null)
            {
                type = new CTypeData(t);
                context.typesHash[t] = type;
                type.isclass = isClassObj;
            }
            type.count++;
            context.objectcount++;
            if ((context.objectcount % 100000) == 0)
            {
                CommonLog.Write("reflective object counter", string.Format(" Objs={0}", context.objectcount));
            }
            if (t.IsCOMObject)
            {
                context.comcount++;
                return;
            }
            if (t == typeof(string))
            {
                return;
            }
            if (t == typeof(Guid))
            {
                return;
            }
            if (skip) return;
            // Arrays are walked by element rather than by field: non-primitive struct elements
            // recurse in place, reference elements become children under the property name
            // "_array", and a Pointer element is only counted.
            if (t.IsArray)
            {
                Array arr = obj as Array;
                if (arr != null)
                {
                    System.Collections.IEnumerator enumerator = arr.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        object item = enumerator.Current;
                        if (item != null)
                        {
                            Type t2 = item.GetType();
                            if (t2.IsValueType)
                            {
                                context.valuetypecount++;
                                if (t2.IsPrimitive == false)
                                {
                                    Bobj(item, t2, context, refclassobj, false);
                                }
                            }
                            else
                            {
                                if (t2 == typeof(Pointer))
                                {
                                    if (t2.IsPrimitive == false)
                                    {
                                        Bobj(item, t2, context, refclassobj, true);
                                    }
                                }
                                else
                                {
                                    // If the lookup throws, for example because refclassobj has no
                                    // snapshot node, the element is counted with skip set and not
                                    // looked into.
                                    try
                                    {
                                        int parentHashCode = refclassobj.GetHashCode();
                                        CSnapshotObject ssi1 = context.snapshothash[parentHashCode] as CSnapshotObject;
                                        int hashcode = item.GetHashCode();
                                        CSnapshotObject ssi = context.snapshothash[hashcode] as CSnapshotObject;
                                        if (ssi != null)
                                        {
                                            ssi.parents.Add(new CSnapshotParent(ssi1, "_array"));
                                        }
                                        else
                                        {
                                            ssi = new CSnapshotObject();
                                            ssi.obj = item;
                                            ssi.hashCode = hashcode;
                                            ssi.type = t2;
                                            ssi.parent = ssi1;
                                            ssi.parentproperty = "_array";
                                            if (ssi1.children == null) ssi1.children = new List<CSnapshotObject>();
                                            ssi1.children.Add(ssi);
                                            context.snapshothash[hashcode] = ssi;
                                            context.queue.Enqueue(item);
                                        }
                                    }
                                    catch
                                    {
                                        Bobj(item, t2, context, refclassobj, true);
                                    }
                                }
                            }
                        }
                    }
                    return;
                }
            }
            // With these flags GetFields returns the fields declared on t and the non-private ones
            // it inherits, but not private fields of base classes, so references held there are
            // not followed.
            FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo f in fields)
            {
                // Each null field adds to nullcount; primitive struct fields such as int are only
                // counted, while other struct fields are walked inline with the same refclassobj.
                object fieldobj = f.GetValue(obj);
                if (fieldobj == null)
                {
                    context.nullcount++;
                    continue;
                }
                Type t2 = fieldobj.GetType();
                if (t2.IsValueType)
                {
                    context.valuetypecount++;
                    if (t2.IsPrimitive == false)
                    {
                        Bobj(fieldobj, t2, context, refclassobj, false);
                    }
                }
                else
                {
                    if (t2 == typeof(Pointer))
                    {
                        if (t2.IsPrimitive == false)
                        {
                            Bobj(fieldobj, t2, context, refclassobj, true);
                        }
                    }
                    else
                    {
                        try
                        {
                            int parentHashCode = refclassobj.GetHashCode();
                            CSnapshotObject ssi1 = context.snapshothash[parentHashCode] as CSnapshotObject;
                           int hashcode = fieldobj.GetHashCode();
                            CSnapshotObject ssi = context.snapshothash[hashcode] as CSnapshotObject;
                            if (ssi != null)
                            {
                                ssi.parents.Add(new CSnapshotParent(ssi1, f.Name));
                            }
                            else
                            {
                                ssi = new CSnapshotObject();
                                ssi.obj = fieldobj;
                                ssi.hashCode = hashcode;
                                ssi.type = t2;
                                ssi.parent = ssi1;
                                ssi.parentproperty = f.Name;
                                if (ssi1.children == null) ssi1.children = new List<CSnapshotObject>();
                                ssi1.children.Add(ssi);
                                context.snapshothash[hashcode] = ssi;
                                context.queue.Enqueue(fieldobj);
                            }
                        }
                        catch
                        {
                            Bobj(fieldobj, t2, context, refclassobj, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a finished walk into two logs. The first lists each type's object count, class
        /// types first. Then it counts direct children per object through the first-parent tree,
        /// folds those counts level by level toward the roots to get each object's number of
        /// descendants, sums them per type into CTypeData.childcount, and logs types by that sum.
        /// </summary>
        private static void internal_UpdateContext(CObjectContext context)
        {
            List<CTypeData> list = new List<CTypeData>(3000);
            foreach (DictionaryEntry de in context.typesHash)
            {
                CTypeData td = de.Value as CTypeData;
                list.Add(td);
            }

            list.Sort(new Comparison<CTypeData>(CTypeData.CompareByCount));
            context.typesList = list;
            {
                StringBuilder sb = new StringBuilder(1000000);
                sb.AppendLine();
                int objcount1 = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    CTypeData td = list[i];
                    objcount1 += td.count;
                    sb.AppendLine(string.Format("   {0}: objcount={1} {2}", 
                        td.type.ToString(), td.count,
                        td.isclass ? "" : "(no class)"));
                }
                lanvaria.LogServer.CommonLog.Write(string.Format("reflective object counter. OBJECT COUNT. Types={0}, Objs={1}", 
                    list.Count, objcount1), sb.ToString());
            }



            // Maps each object that has at least one child to its number of direct children;
            // leaves never appear. Only the first parent link counts, so each object is the child
            // of at most one object.
            Hashtable objstart = new Hashtable();
            foreach (DictionaryEntry de in context.snapshothash)
            {
                CSnapshotObject oid = de.Value as CSnapshotObject;
                if (oid.parent != null)
                {
                    object parentobj = oid.parent.obj;
                    objstart[parentobj] = Utils.IsNullInt(objstart[parentobj], 0) + 1;
                }
            }
            foreach (DictionaryEntry de in objstart)
            {
                object obj = de.Key;
                int childcount = Utils.IsNullInt(de.Value, 0);
                int hashCode = obj.GetHashCode();
                CSnapshotObject soid = context.snapshothash[hashCode] as CSnapshotObject;
                if (soid != null)
                {
                    soid.childrencount = childcount;
                }
            }
            Hashtable objcount = new Hashtable(objstart);
            Hashtable objcounterror = new Hashtable();

            // Each pass moves the frontier one level up: an entry whose children are still in the
            // frontier only forwards its parent, while one with none adds its total to its
            // parent's total in objcount. Example: chain R, A, B with two leaf children under B:
            // start {R:1, A:1, B:2}; pass 1 adds 2 to A, giving 3; pass 2 adds 3 to R, giving 4;
            // pass 3 finds only the root and ends, so cycles is 3 and R, A, B get 4, 3, 2.
            int cycles = 0;
            while (objstart.Count > 0)
            {
                cycles++;
                // Hash codes of objects that are the parent of some frontier entry, meaning they
                // still wait for a child to report in this pass.
                Hashtable objends = new Hashtable();//has childs
                foreach (DictionaryEntry de in objstart)
                {
                    object obj = de.Key;
                    int count = (int)de.Value;

                    int hashCode = obj.GetHashCode();
                    CSnapshotObject soid = context.snapshothash[hashCode] as CSnapshotObject;
                    if (soid.parent != null)
                    {
                        objends[soid.parent.hashCode] = true;
                    }
                }
                foreach (DictionaryEntry de in objstart)
                {
                    object obj = de.Key;
                    int count = (int)de.Value;

                    int hashCode = obj.GetHashCode();
                    CSnapshotObject soid = context.snapshothash[hashCode] as CSnapshotObject;
                    if (soid.parent != null)
                    {
                        // A zero count adds nothing, so such an entry is handled like one still
                        // waiting and only carries its parent's current total forward.
                        if (objends.Contains(hashCode) || (count == 0))
                        {
                            int count0 = Utils.IsNullInt(objcount[soid.parent.obj], 0);
                            objcounterror[soid.parent.obj] = count0;
                        }
                        else
                        {
                            int count0 = Utils.IsNullInt(objcount[soid.parent.obj], 0) + count;
                            objcount[soid.parent.obj] = count0;
                            objcounterror[soid.parent.obj] = count0;
                        }
                    }
                }
                objstart = objcounterror;
                objcounterror = new Hashtable();
            }
            
            // Per type, the sum of descendants over its objects; objects with 0 descendants are
            // skipped.
            Hashtable typechilds = new Hashtable();
            foreach (DictionaryEntry de in objcount)
            {
                object obj = de.Key;
                int count = (int)de.Value;
                if (count == 0) continue;

                Type t = obj.GetType();
                typechilds[t] = Utils.IsNullInt(typechilds[t], 0) + count;

                int hashCode = obj.GetHashCode();
                CSnapshotObject soid = context.snapshothash[hashCode] as CSnapshotObject;
                if (soid != null)
                {
                    soid.subchildrencount = count;
                }
            }
            List<CTypeData> typesByChildCount = new List<CTypeData>();
            foreach (DictionaryEntry de in typechilds)
            {
                Type t = (Type)de.Key;
                int count = (int)de.Value;
                CTypeData d = context.typesHash[t] as CTypeData;
                d.childcount = count;
                typesByChildCount.Add(d);
            }
            typesByChildCount.Sort(new Comparison<CTypeData>(CTypeData.CompareByChildCount));
            {
                StringBuilder sb = new StringBuilder(1000000);
                sb.AppendLine();
                int objcount2 = 0;
                for (int i = 0; i < typesByChildCount.Count; i++)
                {
                    CTypeData td = typesByChildCount[i];
                    objcount2 += td.count;
                    sb.AppendLine(string.Format("   {0}: childcount={1} (objcount={2})", 
                        td.type.ToString(), td.childcount, td.count));
                }
                lanvaria.LogServer.CommonLog.Write(string.Format("reflective object counter. CHILDREN COUNT. ParentTypes={0}, ParentObjs={1}. Cycles={2}",
                    typechilds.Count, objcount.Count, cycles), sb.ToString());
            }
        }
        /// <summary>
        /// Drops the live object from every node, so a stored snapshot keeps only types, hash
        /// codes, links and counts, and the objects it saw can be collected.
        /// </summary>
        public static void FilterObjectsFromSnapshot(Hashtable snapshotobjects)
        {
            foreach (DictionaryEntry de in snapshotobjects)
            {
                CSnapshotObject obj = de.Value as CSnapshotObject;
                obj.obj = null;
            }
        }

        /// <summary>
        /// Matches nodes of two snapshots by hash code. The first report groups objects present in
        /// both whose descendant count grew, by type, largest growth first; the second counts, per
        /// type, the hash codes found only in the newer snapshot.
        /// </summary>
        public static void CompareSnapshots(Hashtable snapshot1, Hashtable snapshot2)
        {
            Hashtable increasedhash = new Hashtable();
            Hashtable typeincrhash = new Hashtable();
            List<CTypeCompare> tylst = new List<CTypeCompare>();
            foreach (DictionaryEntry de in snapshot1)
            {
                int hash = (int)de.Key;
                CSnapshotObject old = de.Value as CSnapshotObject;
                CSnapshotObject newo = snapshot2[hash] as CSnapshotObject;
                if (newo != null)
                {
                    if (newo.subchildrencount > old.subchildrencount)
                    {
                        CTypeCompare tc = typeincrhash[newo.type] as CTypeCompare;
                        if (tc == null)
                        {
                            tc = new CTypeCompare();
                            tc.type = newo.type;
                            typeincrhash[newo.type] = tc;
                            tylst.Add(tc);
                        }
                        tc.count++;
                        tc.subchildrencount1 += old.subchildrencount;
                        tc.childrencount1 += old.childrencount;
                        tc.subchildrencount2 += newo.subchildrencount;
                        tc.childrencount2 += newo.childrencount;
                        increasedhash[hash] = newo;
                    }
                }
            }

            tylst.Sort(new Comparison<CTypeCompare>(CTypeCompare.CompareBySubChildrenCountDiff));
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                int objcount = 0;
                for (int i = 0; i < tylst.Count; i++)
                {
                    CTypeCompare td = tylst[i];
                    objcount += td.count;
                    sb.AppendLine(string.Format("   {0}: {1}, children={2} ({3}-{4}), sub={5} ({6}-{7})",
                        td.type, td.count, 
                        td.childrencount2 - td.childrencount1, td.childrencount2, td.childrencount1, 
                        td.subchildrencount2 - td.subchildrencount1, td.subchildrencount2, td.subchildrencount1));
                }
                lanvaria.LogServer.CommonLog.Write(string.Format("reflective object counter. SNAPSHOT COMPARISON. OBJECTS INCREASED SUBCHILDREN COUNT. Types={0}, Objs={1}",
                    tylst.Count, objcount), sb.ToString());
            }

            Hashtable newobj = new Hashtable();
            List<CTypeCompare> tlst = new List<CTypeCompare>();
            foreach (DictionaryEntry de in snapshot2)
            {
                int hash2 = (int)de.Key;
                CSnapshotObject soi2 = de.Value as CSnapshotObject;
                CSnapshotObject soi1 = snapshot1[hash2] as CSnapshotObject;
                if (soi1 == null)
                {
                    CTypeCompare tc = newobj[soi2.type] as CTypeCompare;
                    if (tc == null)
                    {
                        tc = new CTypeCompare();
                        tc.type = soi2.type;
                        newobj[soi2.type] = tc;
                        tlst.Add(tc);
                    }
                    tc.count++;
                }
            }

            tlst.Sort(new Comparison<CTypeCompare>(CTypeCompare.CompareByCount));
            {
                int objcount = 0;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                for (int i = 0; i < tlst.Count; i++)
                {
                    CTypeCompare td = tlst[i];
                    sb.AppendLine(string.Format("   {0}: {1}", td.type, td.count));
                    objcount += td.count;
                }
                lanvaria.LogServer.CommonLog.Write(string.Format("reflective object counter. SNAPSHOT COMPARISON. NEW OBJECTS. Types={0}, Objs={1}",
                    tlst.Count, objcount), sb.ToString());
            }
        }

        /// <summary>
        /// Writes a tree file under TempDirectory/ReflectiveCounter, named by the current time and
        /// y or n for insidenew, only when some root is new or has more descendants than before.
        /// Each type gets a short code, the last dotted part of its name with "[0]", "[1]" and so
        /// on added on clashes, so A.Item and B.Item become Item and Item[0]. A legend sorted by
        /// code comes first, then each such root is printed through internal_Print.
        /// </summary>
        public static void PrintSnapshotDifference(Hashtable snapshot1, Hashtable snapshot2, bool insidenew)
        {
            Hashtable increasedhash = new Hashtable();
            Hashtable newhash = new Hashtable();
            List<CSnapshotObject> rootlst = new List<CSnapshotObject>();
            List<SS> records = new List<SS>();
            Hashtable tcodecheck = new Hashtable();
            Hashtable codesbytypes = new Hashtable();
            foreach (DictionaryEntry de in snapshot2)
            {
                int hash2 = (int)de.Key;
                CSnapshotObject soi2 = de.Value as CSnapshotObject;
                if (codesbytypes.Contains(soi2.type) == false)
                {
                    string stype = soi2.type.ToString();
                    string[] pcodes = stype.Split('.');
                    string basecode = pcodes[pcodes.Length - 1];
                    string code = basecode;
                    int idx = 0;
                    while (tcodecheck.Contains(code)) code = string.Format("{0}[{1}]", basecode, idx++);
                    records.Add(new SS(code, stype));
                    tcodecheck[code] = soi2.type;
                    codesbytypes[soi2.type] = code;
                }
                CSnapshotObject soi1 = snapshot1[hash2] as CSnapshotObject;
                if (soi1 == null)
                {
                    newhash[hash2] = soi2;
                    if (soi2.parent == null)
                    {
                        rootlst.Add(soi2);
                    }
                }
                else
                {
                    if (soi2.subchildrencount > soi1.subchildrencount)
                    {
                        increasedhash[hash2] = soi2;
                        if (soi2.parent == null)
                        {
                            rootlst.Add(soi2);
                        }
                    }
                }
            }
            if (rootlst.Count > 0)
            {
                StreamWriter sw = null;
                try
                {
                    string curdir = Path.Combine(LanvariaApp.TempDirectory, "ReflectiveCounter");
                    string filename = Path.Combine(curdir , string.Format("{0}({1}).txt", DateTime.Now.ToString("yyyyMMdd-HHmmss"), insidenew ? "y" : "n"));
                    if (!Directory.Exists(curdir))
                    {
                        Directory.CreateDirectory(curdir);
                    }
                    sw = new StreamWriter(filename , false, Encoding.UTF8);
                    sw.WriteLine("Types:");
                    records.Sort(new Comparison<SS>(SS.CompareByCodes));
                    for (int i = 0; i < records.Count; i++)
                    {
                        SS ss = records[i];
                        sw.WriteLine(string.Format("  {0} -> {1}", ss.code, ss.type));
                    }
                    sw.WriteLine();
                    sw.WriteLine();
                    sw.WriteLine("New objects:");
                    for (int i = 0; i < rootlst.Count; i++)
                    {
                        CSnapshotObject soi1 = rootlst[i];
                        internal_Print(sw, 0, soi1, increasedhash, newhash, insidenew, codesbytypes);
                    }
                }
                finally
                {
                    if (sw != null) sw.Close();
                }
            }
        }
        /// <summary>
        /// Code and full type name for one line of the legend, sorted by code with
        /// string.CompareTo.
        /// </summary>
        class SS
        {
            public string code = "";
            public string type = "";

            public SS(string c, string t)
            {
                this.code = c;
                this.type = t;
            }

            public static int CompareByCodes(SS a, SS b)
            {
                return a.code.CompareTo(b.code);
            }
        }
        /// <summary>
        /// Prints one node: "*" for a new object, two spaces of indent per level, its type code and
        /// the field it hangs from, flushing each line so a partial file stays readable. It
        /// descends only into children that are new or grew, and with insidenew false it prints a
        /// new object but not its subtree.
        /// </summary>
        private static void internal_Print(StreamWriter sw, int shiftlevel, CSnapshotObject obj, Hashtable increasedhash, Hashtable newhash, bool insidenew, Hashtable codesbytypes)
        {
            bool isnew = newhash.Contains(obj.hashCode);
            object stype = codesbytypes[obj.type];
            if (stype == null) stype = obj.type;
            string s1 = string.Format("{0}\t{1}({2}) {3}"
                , isnew ? "*" : "", new string(' ', shiftlevel * 2), stype, obj.parentproperty);
            sw.WriteLine(s1);
            sw.Flush();
            if (obj.children == null) return;
            if (!insidenew)
            {
                if (isnew) return;
            }
            for (int i = 0; i < obj.children.Count; i++)
            {
                CSnapshotObject child = obj.children[i];
                if (increasedhash.Contains(child.hashCode) || newhash.Contains(child.hashCode))
                {
                    internal_Print(sw, shiftlevel + 1, child, increasedhash, newhash, insidenew, codesbytypes);
                }
            }
        }
        #endregion
    }
}
