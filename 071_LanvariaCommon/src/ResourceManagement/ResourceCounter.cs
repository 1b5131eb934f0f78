/*
 * Counts and pools the program's threading resources. Threads, wait events and timers made through
 * the Create methods raise static counters, and the matching Dispose methods lower them. Jobs
 * described by CThreadStartInfo run on pooled background workers (CCachedThread); each worker
 * blocks on its own event until Invoke hands it a job, then puts itself back through PushThread.
 * When PopThread can supply no worker within the thread limits, StartThread queues the job in
 * m_Orders, and a 500 ms timer later moves those orders onto workers, reports the counters to
 * OnWatcher and, in one mode, retires idle workers. Named limited sections cap how many jobs of
 * one name run at once, and disposed events can be parked on free lists for reuse. Defining TRACE
 * keeps the TraceSource calls compiled in.
 */
#define TRACE
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Text;
using Lanvaria.Common.Objects;
using Lanvaria.Common.RWLock;
using Lanvaria.Common.Utils;
using Timer = System.Timers.Timer;
using ThreadState = System.Threading.ThreadState;

namespace Lanvaria.Common.ResourceManagement {
    /// <summary>
    /// Only static members are used from outside; the private constructor runs once, through the
    /// static m_RC field initializer, and that is what starts the timer.
    /// </summary>
    public class ResourceCounter {
        /// <summary>
        /// Creates new class for resource counting
        /// </summary>
        private ResourceCounter() {
            // Init creates the stop event and the timer before it sets the flags, so the
            // CreateEvent call here still sees m_UseEventCache at its default of false and
            // allocates a fresh event instead of reading the free list.
            Init();
        }

        private static void Init() {
            // Created unsignaled; CreateThread waits on it with a timeout purely as a pacing delay
            // between thread creations.
            m_StopEvent = CreateEvent(false);
            // 500 ms period. Timer_Elapsed stops the timer on entry and restarts it in its
            // finally, so passes never overlap however long one takes.
            m_Timer = CreateTimer(500);
            m_Timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            m_Timer.Start();

            m_LogEveryThread = false;
            m_WatchForThreads = false;
            // Reuse keeps finished workers in the pool forever, which also makes FreeUnusedThreads
            // return at once. The mode is stored as an int so the field can be volatile.
            m_CachedThreadFreeMode = (int)CachedThreadFreeMode.Reuse;
            // With the cache on, DisposeEvent parks events on the free lists and
            // CreateEvent/CreateAutoEvent hand them out again.
            m_UseEventCache = true;
            // False makes BeginInvoke run delegates through the runtime's asynchronous delegate
            // call rather than through the pooled workers.
            m_UseCachedInvocation = false;
        }

        #region Debug Logging Utiliites

        //строчка источник трейс сообщений
        static TraceSource log = new TraceSource("log");
        /// <summary>
        /// servicelog gets per-job start and finish lines and the limit-reached notes, and only
        /// while ServiceDebug is true; watcherlog gets the throttled section-limit and thread-map
        /// dumps.
        /// </summary>
        static TraceSource serviceLog = new TraceSource("servicelog");
        static TraceSource watcherLog = new TraceSource("watcherlog");



        /// <summary>
        /// Адресат для отладки
        /// </summary>
        public static event CommonHandler OnWatcher;

        /// <summary>
        /// Очищает все асинхронные события, зарегистрированные на себя
        /// </summary>
        public static void CleanupEvents() {
            // The invocation list is copied first and each handler is then removed from the event,
            // walking from the last to the first, so the event ends with no handlers unless one is
            // added at the same time.
            if (OnWatcher != null) {
                Delegate[] invocationList = OnWatcher.GetInvocationList();
                for (int i = invocationList.Length - 1; i >= 0; i--) {
                    OnWatcher -= (CommonHandler)invocationList[i];
                }
            }
        }

        /// <summary>
        /// Ведется лог работы потоков
        /// </summary>
        public static bool ServiceDebug {
            get {
                return m_ServiceDebug;
            }
            set {
                // Gates every serviceLog write. Per-job logging in a worker also needs either the
                // job's Log flag or m_LogEveryThread.
                m_ServiceDebug = value;
            }
        }

        /// <summary>
        /// Объект ведения журнала
        /// </summary>
        static ResourceCounter m_RC = new ResourceCounter();

        //Таймер для вывода статистики
        private static Timer m_Timer;
        //Событие спячки таймера
        private static ManualResetEvent m_StopEvent;

        /// <summary>
        /// Reuse pools idle workers with no expiry. Remove ends a worker as soon as its job is
        /// done. Used1000 pools workers but stamps the time they went idle, so the timer can retire
        /// any that stay idle for more than 1000 ms.
        /// </summary>
        private enum CachedThreadFreeMode {
            Reuse = 0,
            Remove = 1,
            Used1000 = 2
        }

        //Timer handler
        private static volatile uint m_WatchLastLogTick = 0;
        /// <summary>
        /// Guards the read-and-update of m_WatchLastLogTick in WatchExecLog, so only one caller per
        /// minute gets through to dump the map.
        /// </summary>
        private static Object m_WatchLogTickLockObj = new Object();
        /// <summary>
        /// Forces start and finish logging for every job, not only those whose Log flag is set; it
        /// still needs ServiceDebug.
        /// </summary>
        private static volatile bool m_LogEveryThread;
        /// <summary>
        /// Turns on m_WatcherHash tracking. Workers, and the timer while it is running, record what
        /// each thread is executing, and WatchExecLog dumps that map when a job has to be queued.
        /// </summary>
        private static volatile bool m_WatchForThreads;
        private static bool m_ServiceDebug = true;
        private static volatile int m_CachedThreadFreeMode;
        /// <summary>
        /// Maps a thread id to a text description of its current work. It is synchronized because
        /// workers, the timer and WatchExecLog all touch it concurrently.
        /// </summary>
        private static Hashtable m_WatcherHash = Hashtable.Synchronized(new Hashtable());

        private static void Timer_Elapsed(Object sender, ElapsedEventArgs e) {
            // Stopping first means a pass slower than 500 ms is never re-entered; the finally
            // below restarts the timer even when CheckOrders or FreeUnusedThreads throws.
            m_Timer.Stop();

            try {
                // Subscribers get one object array: timer count, event count, thread count, then
                // the number of busy pooled workers. Any exception from a subscriber is swallowed
                // so the rest of the pass still runs.
                if (OnWatcher != null) {
                    OnWatcher(new object[] { c_Timers,
                              c_Events,
                              c_Threads,
                              m_AllThreads.Count - m_ThreadPool.Count });
                }
            } catch { }
            // Stays 0 when watching is off; the finally removes whatever key was used.
            int currentThreadId = 0;
            try {
                if (m_WatchForThreads) {
                    currentThreadId = Objects.Utils.GetCurrentThreadId();
                    // Registers the timer thread so that, if PopThread reports a limit during
                    // CheckOrders, its log line can name RC::Timer_Elapsed as the caller.
                    m_WatcherHash[currentThreadId] = "RC::Timer_Elapsed";
                }

                //Выполняем отложенные задачи
                if (!b_NoLimit) {
                    // In no-limit mode PopThread always returns a worker, so StartThread never
                    // queues orders and there is nothing here to drain.
                    CheckOrders();
                }
                // Does nothing unless the free mode is Used1000.
                FreeUnusedThreads();
            } finally {
                if (m_WatchForThreads) {
                    m_WatcherHash.Remove(currentThreadId);
                }
                m_Timer.Start();
            }
        }

        #region Count properties

        /// <summary>
        /// Count of working threads
        /// </summary>
        public static int CountThreads {
            get {
                return c_Threads;
            }
        }

        /// <summary>
        /// Count of active cached threads
        /// </summary>
        public static int CountThreadsActive {
            get {
                // Tracked workers minus idle ones. It is read without the pool lock, so it is only
                // a snapshot and can be stale by the time it is used.
                return (m_AllThreads.Count - m_ThreadPool.Count);
            }
        }

        /// <summary>
        /// Count of invoker threads. Thread object, which wait another thread joining
        /// </summary>
        public static int CountInvokers {
            get {
                return c_Invokers;
            }
        }

        /// <summary>
        /// Count of wait events
        /// </summary>
        public static int CountEvents {
            get {
                return c_Events;
            }
        }

        /// <summary>
        /// Count of timers
        /// </summary>
        public static int CountTimers {
            get {
                return c_Timers;
            }
        }

        /// <summary>
        /// Count of error. Like dispose of null waithandle
        /// </summary>
        public static int CountErrors {
            get {
                return c_Errors;
            }
        }

        #endregion Count properties

        /// <summary>
        /// These counters are changed only with Interlocked calls in the
        /// Create/Dispose/Increment/Decrement methods; c_Errors counts the Dispose calls that were
        /// given null.
        /// </summary>
        private static int c_Threads = 0;
        private static int c_Invokers = 0;
        private static int c_Events = 0;
        private static int c_Timers = 0;
        private static int c_Errors = 0;


        #endregion Debug Logging Utiliites

        #region CachedThread

        /// <summary>
        /// Idle workers, in first-in first-out order. Its SyncRoot is the lock for pool changes,
        /// and code that rewrites m_AllThreads takes the same lock.
        /// </summary>
        private static Queue m_ThreadPool = new Queue();
        /// <summary>
        /// When set, a worker whose job was aborted checks this manager and releases any lock it
        /// still reports as held.
        /// </summary>
        private static RWLockManager m_rwlock = null;

        /// <summary>
        /// Register rwlock - for fix leaks
        /// </summary>
        /// <param name="rwlock"></param>
        public static void RegisterRWLock(RWLockManager rwlock) {
            // Only one manager is kept; a second call replaces the first.
            m_rwlock = rwlock;
        }

        /// <summary>
        /// A single dedicated background thread that runs many jobs. It parks on resetEvent; Invoke
        /// stores a job and signals; after the job it clears its state and offers itself back
        /// through PushThread, which may hand it the next order at once.
        /// </summary>
        private class CCachedThread {
            private ManualResetEvent resetEvent;
            /// <summary>
            /// Volatile because Invoke writes it on the caller's thread and the worker reads it
            /// after waking.
            /// </summary>
            private volatile CThreadStartInfo startInfo;
            private Thread objectThread;
            private int threadId;
            /// <summary>
            /// Set only by PushThreadAction in Used1000 mode, and compared with the current tick in
            /// FreeUnusedThreads.
            /// </summary>
            private uint lastUsageTick;
            private volatile bool m_Exit;
            private volatile bool m_IsRemoved;
            /// <summary>
            /// Shared across all workers, used only to number thread names.
            /// </summary>
            private static int m_CachedCounter = 0;

            public Thread ObjectThread {
                get {
                    return objectThread;
                }
            }

            public int ThreadId {
                get {
                    return threadId;
                }
            }

            public uint LastUsageTick {
                get {
                    return lastUsageTick;
                }
                set {
                    lastUsageTick = value;
                }
            }

            public bool Exit {
                get {
                    return m_Exit;
                }
                set {
                    m_Exit = value;
                    // Setting Exit to true also signals the event, so a worker blocked in WaitOne
                    // wakes, sees m_Exit and leaves its loop.
                    if (value && resetEvent != null) {
                        resetEvent.Set();
                    }
                }
            }

            public bool IsRemoved {
                get {
                    return m_IsRemoved;
                }
                set {
                    // Lets RemoveThread skip a worker it has already taken out of the queues.
                    m_IsRemoved = value;
                }
            }

            //Конструктор
            public CCachedThread() {
                // Starts unsignaled, so the new thread blocks in WaitOne until the first Invoke.
                resetEvent = CreateEvent(false);

                // objectThread is assigned before Start, so ThreadPoolFunc can use it right away.
                // CreateThreadSimple raises c_Threads, and the worker's finally lowers it again.
                objectThread = CreateThreadSimple(new ThreadStart(ThreadPoolFunc));
                // Background, so an idle worker does not keep the process alive.
                objectThread.IsBackground = true;
                objectThread.Start();
            }

            //Деструктор
            ~CCachedThread() {
                // The worker's finally clears both fields, so these branches act only if the
                // fields are still set when the object is collected.
                if (resetEvent != null) {
                    DisposeEvent(ref resetEvent);
                }
                if (objectThread != null) {
                    DisposeThreadSimple(objectThread);
                }
            }

            //Запуск новой задачи
            public void Invoke(CThreadStartInfo startinfo) {
                // The priority is applied before the event is set, and startInfo is written before
                // the signal, so the worker never wakes to find the job missing.
                objectThread.IsBackground = true;
                objectThread.Priority = startinfo.Priority;
                startInfo = startinfo;
                resetEvent.Set();
            }

            //Тело потока
            private void ThreadPoolFunc() {
                // Worker body: name the thread, then loop waiting for a job, run it, do the
                // limited-section bookkeeping, reset and return to the pool. Leaving the loop in
                // any way (Exit, shutdown, abort or an error) falls into the finally, which tears
                // the worker down.
                try {
                    {
                        // Example: the third worker started, running on OS thread 4711, is named
                        // "poolThread #3(4711)".
                        int cachedCounter = Interlocked.Increment(ref m_CachedCounter);
                        objectThread.Name = String.Format("poolThread #{0}({1})", cachedCounter, Objects.Utils.GetCurrentThreadId());
                        // Cached so WatchExecBegin/WatchExecEnd use the same key for every job
                        // this worker runs.
                        threadId = Objects.Utils.GetCurrentThreadId();
                        // A job may reset the runtime's shutdown abort itself: once shutdown has
                        // started the worker ends instead of waiting for the next job.
                        while (!m_Exit && !Environment.HasShutdownStarted) {
                            // Returns when Invoke hands over a job or when Exit is set to true.
                            resetEvent.WaitOne();

                            // Exit also signals the event, so this check tells a shutdown wake-up
                            // apart from a job.
                            if (m_Exit) {
                                return;
                            }

                            if (startInfo == null) {
                                if (m_ServiceDebug) {
                                    serviceLog.TraceInformation("pThr: ==> Start error. null param.");
                                }
                                log.TraceInformation("Error starting cached thread. null param");
                            } else {
                                // Per-job logging needs the job's Log flag, which setting
                                // ModuleLogPoint turns on, or m_LogEveryThread, and in both cases
                                // ServiceDebug too.
                                bool logging = (startInfo.Log || m_LogEveryThread) && m_ServiceDebug;
                                string invokermethod = "";
                                if (logging) {
                                    // Builds the "[module:name] Type->Method()" label from
                                    // whichever delegate InvokerType selects. Example:
                                    // ModuleLogPoint "Net", Name "recv" and a ThreadStart bound to
                                    // Foo.Run give "[Net:recv] Foo->Run()". For type None the
                                    // label stays empty.
                                    switch (startInfo.InvokerType) {
                                    case CThreadStartInfo.EInvokerType.ThreadStart:
                                        invokermethod = String.Format("[{0}:{1}] {2}->{3}()",
                                                         startInfo.ModuleLogPoint,
                                                         startInfo.Name,
                                                         startInfo.Invoker.Method.DeclaringType,
                                                         startInfo.Invoker.Method.Name);
                                        break;
                                    case CThreadStartInfo.EInvokerType.CommonHandler:
                                        invokermethod = String.Format("[{0}:{1}] {2}->{3}()",
                                                         startInfo.ModuleLogPoint,
                                                         startInfo.Name,
                                                         startInfo.InvokerAlternative.Method.DeclaringType,
                                                         startInfo.InvokerAlternative.Method.Name);
                                        break;

                                    case CThreadStartInfo.EInvokerType.Delegate:
                                        invokermethod = String.Format("[{0}:{1}] {2}->{3}()",
                                                         startInfo.ModuleLogPoint,
                                                         startInfo.Name,
                                                         startInfo.InvokerDelegate.Method.DeclaringType,
                                                         startInfo.InvokerDelegate.Method.Name);
                                        break;
                                    }
                                }

                                if (m_WatchForThreads) {
                                    // Records this thread as busy with the job's method and start
                                    // time, until WatchExecEnd removes it.
                                    WatchExecBegin(threadId, startInfo);
                                }


                                // These flags only choose the wording of the lock-release log
                                // line.
                                bool isaborted = false;
                                bool isexception = false;

                                try {
                                    if (m_ServiceDebug) {
                                        if (logging) {
                                            serviceLog.TraceInformation("pThr: ==> Started {0}", invokermethod);
                                        }
                                    }

                                    //Запуск потока
                                    switch (startInfo.InvokerType) {
                                    // ThreadStart is called with no arguments; CommonHandler gets
                                    // the whole InvokerParam array as its one argument; Delegate
                                    // is called late-bound with the array's elements as its
                                    // arguments. A job of type None runs nothing.
                                    case CThreadStartInfo.EInvokerType.ThreadStart:
                                        startInfo.Invoker();
                                        break;
                                    case CThreadStartInfo.EInvokerType.CommonHandler:
                                        startInfo.InvokerAlternative(startInfo.InvokerParam);
                                        break;
                                    case CThreadStartInfo.EInvokerType.Delegate:
                                        // DynamicInvoke wraps any exception the target throws in a
                                        // TargetInvocationException, which the general catch below
                                        // logs.
                                        startInfo.InvokerDelegate.DynamicInvoke(startInfo.InvokerParam);
                                        break;
                                    }

                                    if (m_ServiceDebug) {
                                        if (logging) {
                                            serviceLog.TraceInformation("pThr: <== Finished");
                                        }
                                    }
                                } catch (ThreadAbortException) {
                                    if (m_ServiceDebug) {
                                        if (logging) {
                                            serviceLog.TraceInformation("pThr: <== Aborted");
                                        }
                                    }
                                    // ResetAbort cancels the abort so this pooled thread survives
                                    // and goes back to the pool instead of dying; when the runtime
                                    // aborts it at shutdown, the abort is let through. A reader or
                                    // writer lock still held by the aborted task is then released
                                    // here.
                                    if (!Environment.HasShutdownStarted) Thread.ResetAbort();
                                    // isaborted is set just before the message is built, so the
                                    // log line always labels the outcome "abort".
                                    isaborted = true;
                                    // Runs only on the abort path. If the registered manager
                                    // reports a reader or writer lock held, the log line is
                                    // written and the lock is released, so the next job on this
                                    // thread does not start with it.
                                    if (m_rwlock != null) {
                                        if (m_rwlock.IsReaderLockHeld || m_rwlock.IsWriterLockHeld) {
                                            log.TraceInformation("pThr: RWLOCK was not released!!! {0}, {1}", invokermethod,
                                                (isaborted) ? "abort" : ((isexception) ? "exception" : "finish"));
                                            m_rwlock.ReleaseLock();
                                        }
                                    }
                                } catch (Exception ex) {
                                    // Ordinary job exceptions are always logged, whatever
                                    // ServiceDebug says, and the worker carries on to its next
                                    // job.
                                    log.TraceInformation("ThreadPool: {0}", ex.ToString());
                                    if (m_ServiceDebug) {
                                        if (logging) {
                                            serviceLog.TraceInformation("pThr: <== Excepted");
                                        }
                                    }
                                    isexception = true;
                                }

                                if (m_WatchForThreads) {
                                    // Clears this thread's entry so the map shows it as free
                                    // again.
                                    WatchExecEnd(threadId);
                                }
                            }

                            // A job started through StartThreadLimited frees its section slot
                            // here, adds to the performed count, and then tries to start that
                            // section's next queued job from this thread. CheckSectionQueue starts
                            // at most one.
                            if (startInfo.IsLimitedSection()) {
                                CLimitSection section = m_LimitSections[startInfo.LimitName] as CLimitSection;
                                if (section != null) {
                                    section.DecrementCurrentCount();
                                    section.IncrementPerformedCount();

                                    CheckSectionQueue(section);

                                }
                            }

                            // The job is cleared, the priority set back to Normal and the event
                            // reset, all before PushThread. PushThread may Invoke this worker with
                            // an order at once; that sets the event again, so the next WaitOne
                            // returns immediately. A reset done after PushThread could erase that
                            // signal.
                            startInfo = null;
                            objectThread.Priority = ThreadPriority.Normal;
                            resetEvent.Reset();
                            PushThread(this);
                        }
                    }
                } catch (ThreadAbortException) {
                    //Просто пытаемся остановить поток
                } catch (Exception ex) {
                    // Any exception outside a job, including one from the bookkeeping above, ends
                    // this worker after being logged; the finally still cleans up.
                    log.TraceInformation("CacheThread error: {0}", ex.ToString());
                } finally {
                    // Teardown: lower c_Threads, return the event (to the free list when caching),
                    // and drop this worker from both queues. RemoveThread returns at once if
                    // whoever set Exit has already removed it.
                    DisposeThreadSimple(Thread.CurrentThread);
                    objectThread = null;
                    DisposeEvent(ref resetEvent);
                    resetEvent = null;
                    RemoveThread(this);
                    // Exit is logged only in Reuse mode; in the other modes workers end as a
                    // matter of course.
                    if (m_CachedThreadFreeMode == (int)CachedThreadFreeMode.Reuse) {
                        log.TraceInformation("CacheThread has exited");
                    }
                }
            }
        }

        /// <summary>
        /// Same figure as CountThreadsActive. It is checked inside the pool or order lock when
        /// deciding whether to hand out or reuse a worker.
        /// </summary>
        private static int c_UsedThreads {
            get {
                return (m_AllThreads.Count - m_ThreadPool.Count);
            }
        }

        /// <summary>
        /// Убиваем потоки, которые давно не использовались
        /// </summary>
        private static void FreeUnusedThreads() {
            // Only Used1000 mode stamps idle times, so the other modes have nothing to retire.
            if (m_CachedThreadFreeMode != (int)CachedThreadFreeMode.Used1000) {
                return;
            }
            
            //While performing long operations like locking must increase priority of current thread
            ThreadPriority backuppriority = Thread.CurrentThread.Priority;
            if (backuppriority != ThreadPriority.Highest) {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }

            //Перебираем потоки по порядку
            //Время NOW - IDLE > 1 сек -> Выбрасываем
            uint now = (uint)Environment.TickCount;
            // Rotates the pool exactly once: each idle worker is dequeued and is either set aside
            // or re-enqueued, so survivors keep their order. Unsigned ticks make the age right
            // across TickCount wraparound. Example: now 5000, last use 3500, diff 1500, so it is
            // retired. If the stamp is newer than now (taken after now was read), say 5003, the
            // diff wraps to 4294967293, which is above uint.MaxValue - 10000, so the worker is
            // kept.
            lock (m_ThreadPool.SyncRoot) {
                Hashtable cleanup = new Hashtable();
                int count = m_ThreadPool.Count;
                for (int i = 0; i < count; i++) {
                    CCachedThread ctrd = m_ThreadPool.Dequeue() as CCachedThread;
                    //Unsigned of -1 is more max
                    uint diff = now - ctrd.LastUsageTick;
                    if ((diff > 1000) && (diff < (uint.MaxValue - 10000))) {
                        // Keyed by GetHashCode because RemoveThreads matches workers in
                        // m_AllThreads by that same key.
                        cleanup[ctrd.GetHashCode()] = ctrd;
                    } else {
                        m_ThreadPool.Enqueue(ctrd);
                    }
                }

                // Runs while the pool lock is still held. Retired workers are already out of
                // m_ThreadPool, so RemoveThreads only prunes m_AllThreads and sets Exit.
                RemoveThreads(cleanup);
            }

            if (backuppriority != ThreadPriority.Highest) {
                Thread.CurrentThread.Priority = backuppriority;
            }
        }

        private static CCachedThread PopThread() {
            // Normal-priority form, used by CheckOrders.
            return PopThread(false);
        }

        /// <summary>
        /// Возвращает свободный поток. При отсутствии - создает новый.
        /// В случае максимизации числа потоков возвращает null.
        /// При очереди задач - возвращает поток из очереди
        /// При простое - создает новый поток до максимума и возвращает его.
        /// </summary>
        /// <returns> Информация о потоке</returns>
        private static CCachedThread PopThread(bool highpriority) {
            CCachedThread retval = null;
            ThreadPriority backuppriority;

            if (b_NoLimit) {
                //While performing long operations like locking must increase priority of current thread
                backuppriority = Thread.CurrentThread.Priority;
                if (backuppriority != ThreadPriority.Highest) {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }

                lock (m_ThreadPool.SyncRoot) {
                    if (m_ThreadPool.Count > 0) {
                        retval = m_ThreadPool.Dequeue() as CCachedThread;
                    }
                }

                //Restore priority
                if (backuppriority != ThreadPriority.Highest) {
                    Thread.CurrentThread.Priority = backuppriority;
                }

                if (retval == null) {
                    retval = new CCachedThread();
                }
            } else {
                //While performing long operations like locking must increase priority of current thread
                backuppriority = Thread.CurrentThread.Priority;
                if (backuppriority != ThreadPriority.Highest) {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }

                // Example with low limit 4 and high limit 6. If an idle worker exists, it is
                // handed out when fewer than 4 are busy, or for a Highest-priority job when fewer
                // than 6 exist in all. If none is idle, a new worker is made when fewer than 4
                // exist, or for a Highest-priority job when fewer than 6 exist. So with 4 workers
                // all busy, a normal job gets null and is queued, while a Highest job gets a fifth
                // worker.
                lock (m_ThreadPool.SyncRoot) {
                    if (m_ThreadPool.Count > 0) {
                        if ((c_UsedThreads < c_LimitThreadMaxLow) ||
                            (highpriority && (m_AllThreads.Count < c_LimitThreadMaxHigh))) {
                            retval = m_ThreadPool.Dequeue() as CCachedThread;
                        }
                    } else if ((m_AllThreads.Count < c_LimitThreadMaxLow) ||
                          (highpriority && (m_AllThreads.Count < c_LimitThreadMaxHigh))) {
                        retval = new CCachedThread();
                        // Only workers counted in m_AllThreads count toward the limits and toward
                        // CountThreadsActive.
                        m_AllThreads.Enqueue(retval);
                    }
                }

                //Restore priority
                if (backuppriority != ThreadPriority.Highest) {
                    Thread.CurrentThread.Priority = backuppriority;
                }

                if (retval == null) {
                    // A null result is logged when ServiceDebug is on, naming the caller from the
                    // watcher map when watching is enabled, or "unknown" if the caller has no
                    // entry.
                    if (ServiceDebug) {
                        if (m_WatchForThreads) {
                            String currentmethod = (String)m_WatcherHash[Objects.Utils.GetCurrentThreadId()];
                            serviceLog.TraceInformation("RC: Thread low limit reached (by {0})", currentmethod == null ? "unknown" : currentmethod);
                        } else {
                            serviceLog.TraceInformation("RC: Thread low limit reached");
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Like the high-priority branch of PopThread, but the high limit applies to every case.
        /// CheckOrders uses it to start one order that has waited too long, going past the low
        /// limit.
        /// </summary>
        private static CCachedThread PopThreadLimit() {
            CCachedThread retval = null;
            //While performing long operations like locking must increase priority of current thread
            ThreadPriority backuppriority = Thread.CurrentThread.Priority;
            if (backuppriority != ThreadPriority.Highest) {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }


            lock (m_ThreadPool.SyncRoot) {
                if (m_ThreadPool.Count > 0) {
                    if (c_UsedThreads < c_LimitThreadMaxHigh) {
                        retval = m_ThreadPool.Dequeue() as CCachedThread;
                    }
                } else if (m_AllThreads.Count < c_LimitThreadMaxHigh) {
                    retval = new CCachedThread();
                    m_AllThreads.Enqueue(retval);
                }
            }

            //Restore priority
            if (backuppriority != ThreadPriority.Highest) {
                Thread.CurrentThread.Priority = backuppriority;
            }

            return retval;
        }

        private static void PushThread(CCachedThread cachedthread) {
            // Default form, used by a worker returning from its own job; reuselow is true.
            PushThread(cachedthread, true);
        }

        /// <summary>
        /// With reuselow true, a returning worker takes a queued order only while the busy count,
        /// minus this worker, stays under the low limit. Example: low limit 4 and 5 busy including
        /// this one gives 5 - 1 = 4, which is not below 4, so the worker is pooled instead.
        /// CheckOrders passes false, so the worker always takes the head order.
        /// </summary>
        private static void PushThread(CCachedThread cachedthread, bool reuselow) {
            if (b_NoLimit) {
                //While performing long operations like locking must increase priority of current thread
                ThreadPriority backuppriority = Thread.CurrentThread.Priority;
                if (backuppriority != ThreadPriority.Highest) {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }

                PushThreadAction(cachedthread);

                //Restore priority
                if (backuppriority != ThreadPriority.Highest) {
                    Thread.CurrentThread.Priority = backuppriority;
                }
            } else {
                //While performing long operations like locking must increase priority of current thread
                ThreadPriority backuppriority = Thread.CurrentThread.Priority;
                if (backuppriority != ThreadPriority.Highest) {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }

                bool foundOrder = false;
                // An unlocked count check first skips the lock when no orders wait; the count is
                // checked again under the lock before Dequeue.
                if (m_Orders.Count > 0) {
                    lock (m_Orders.SyncRoot) {
                        if (m_Orders.Count > 0) {
                            //Threr must not be less than a minimum count of thread maintain by cache
                            if ((c_UsedThreads - 1 < c_LimitThreadMaxLow) ||
                                !reuselow) {
                                CThreadStartInfo info = m_Orders.Dequeue() as CThreadStartInfo;
                                // This worker's event was just reset by its own loop, so Invoke
                                // wakes it on its next WaitOne and it runs the order straight
                                // away.
                                cachedthread.Invoke(info);
                                foundOrder = true;
                            }
                        }
                    }
                }

                if (!foundOrder) {
                    // No order was handed over, so the free mode decides whether to pool or retire
                    // the worker.
                    PushThreadAction(cachedthread);
                }

                //Restore priority
                if (backuppriority != ThreadPriority.Highest) {
                    Thread.CurrentThread.Priority = backuppriority;
                }
            }
        }

        private static void PushThreadAction(CCachedThread cachedthread) {
            // Reuse pools the worker. Remove takes it out of both queues and sets Exit, so its
            // loop ends after this call returns. Used1000 stamps the idle time and then pools it.
            switch (m_CachedThreadFreeMode) {
            case (int)CachedThreadFreeMode.Reuse:
                lock (m_ThreadPool.SyncRoot) {
                    m_ThreadPool.Enqueue(cachedthread);
                }
                break;
            case (int)CachedThreadFreeMode.Remove:
                RemoveThread(cachedthread);
                break;
            case (int)CachedThreadFreeMode.Used1000:
                // remember last usage time for cleanup
                cachedthread.LastUsageTick = (uint)Environment.TickCount;
                lock (m_ThreadPool.SyncRoot) {
                    m_ThreadPool.Enqueue(cachedthread);
                }
                break;
            }
        }

        private static void RemoveThread(CCachedThread cachedthread) {
            // Makes repeated calls harmless: the worker's own finally calls this even after
            // someone else has removed it.
            if (cachedthread.IsRemoved) {
                return;
            }
            //While performing long operations like locking must increase priority of current thread
            ThreadPriority backuppriority = Thread.CurrentThread.Priority;
            if (backuppriority != ThreadPriority.Highest) {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }

            // Each queue is rotated once, dropping every reference to this worker and keeping the
            // rest in order. Both rotations run under the pool lock.
            lock (m_ThreadPool.SyncRoot) {
                int count = m_ThreadPool.Count;
                for (int i = 0; i < count; i++) {
                    CCachedThread other = m_ThreadPool.Dequeue() as CCachedThread;
                    if (other != cachedthread) {
                        m_ThreadPool.Enqueue(other);
                    }
                }

                count = m_AllThreads.Count;
                for (int i = 0; i < count; i++) {
                    CCachedThread other = m_AllThreads.Dequeue() as CCachedThread;
                    if (other != cachedthread) {
                        m_AllThreads.Enqueue(other);
                    }
                }

            }

            if (backuppriority != ThreadPriority.Highest) {
                Thread.CurrentThread.Priority = backuppriority;
            }

            // IsRemoved is set before Exit. Exit signals the worker, and its finally then calls
            // RemoveThread, which should find the flag already set.
            cachedthread.IsRemoved = true;
            cachedthread.Exit = true;

        }

        /// <summary>
        /// The caller, FreeUnusedThreads, holds the pool lock and has already taken these workers
        /// out of m_ThreadPool; this only prunes m_AllThreads and tells each match to exit.
        /// </summary>
        private static void RemoveThreads(Hashtable toremove) {

            //Удаляем ненужные потоки из списка всех потоков
            int count = m_AllThreads.Count;
            for (int i = 0; i < count; i++) {
                CCachedThread ctrd = m_AllThreads.Dequeue() as CCachedThread;
                if (!toremove.Contains(ctrd.GetHashCode())) {
                    m_AllThreads.Enqueue(ctrd);
                } else {
                    ctrd.IsRemoved = true;
                    ctrd.Exit = true;
                }
            }
        }

        #endregion CachedThread

        #region StartThread functions

        /// <summary>
        /// Starts thread with info
        /// </summary>
        /// <param name="startinfo">CThreadStartInfo object</param>
        /// <returns>running thread</returns>
        public static Thread StartThread(CThreadStartInfo startinfo) {
            // Only Highest counts as high priority for the limits; AboveNormal is treated like
            // Normal.
            bool highpriority = startinfo.Priority == ThreadPriority.Highest;

            //Запускаем поток с параметрами
            CCachedThread cachedthread = PopThread(highpriority);
            if (cachedthread != null) {
                cachedthread.Invoke(startinfo);
                // The returned Thread is the pooled worker's. It goes on to later jobs, so it does
                // not end when this job ends.
                return cachedthread.ObjectThread;
            }

            //Помещаем задачу на возможное исполнение в список отложенных
            //While performing long operations like locking must increase priority of current thread
            ThreadPriority backuppriority = Thread.CurrentThread.Priority;
            if (backuppriority != ThreadPriority.Highest) {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }

            // The order queue is capped at 1,000,000 entries. Past that the job is dropped, and
            // the caller gets null just as it would for a queued job.
            lock (m_Orders.SyncRoot) {
                if (m_Orders.Count < 1000000) {
                    m_Orders.Enqueue(startinfo);
                }
            }

            //Restore priority
            if (backuppriority != ThreadPriority.Highest) {
                Thread.CurrentThread.Priority = backuppriority;
            }

            if (m_WatchForThreads) {
                // Dumps the watcher map, at most once a minute, to show what the busy threads are
                // doing when a job had to wait.
                WatchExecLog();
            }

            // Null means the job did not start now; if it was queued, the timer's CheckOrders or a
            // returning worker will start it later.
            return null;
        }

        #region Limited section thread starting

        /// <summary>
        /// Starts limited thread with info
        /// </summary>
        /// <param name="startinfo">CThreadStartInfo object</param>
        /// <returns>running thread or null</returns>
        public static Thread StartThreadLimited(CThreadStartInfo startinfo) {
            // A job counts as limited only if it has both a non-empty LimitName and a non-zero
            // LimitCount; any other job goes straight to the pool.
            if (!startinfo.CheckIsLimitedSection()) {
                return StartThread(startinfo);
            }

            // The mark makes the worker free the section slot when the job ends.
            startinfo.SetLimitedSection();

            // Double-checked creation: an unlocked lookup, then a second lookup and insert under
            // the lock, so concurrent first callers share one section. The section's LimitCount
            // comes from whichever job creates it; later jobs' counts are ignored.
            CLimitSection section = m_LimitSections[startinfo.LimitName] as CLimitSection;
            if (section == null) {
                lock (m_LimitSections.SyncRoot) {
                    section = m_LimitSections[startinfo.LimitName] as CLimitSection;
                    if (section == null) {
                        section = new CLimitSection();
                        section.Name = startinfo.LimitName;
                        section.LimitCount = startinfo.LimitCount;
                        m_LimitSections[startinfo.LimitName] = section;
                    }
                }
            }

            // Reserves a slot first and then checks it. Example: LimitCount 2 with two jobs
            // running, the increment returns 3, which is over 2, so the slot is released and the
            // job is queued.
            int count = section.IncrementCurrentCount();
            if (count <= section.LimitCount) {
                // Even if StartThread only queues the job as an order, the slot stays reserved
                // until a worker finishes that job.
                return StartThread(startinfo);
            }

            if (section.CheckLogTimeout()) {
                // Logged at most once per 30 s per section.
                watcherLog.TraceInformation("ResourceCounter: Detected section limit on '{0}'. Active:{1}, Queued:{2}, Performed:{3}",
                                            section.Name,
                                            section.CurrentCount,
                                            section.SectionQueue.Count,
                                            section.PerformedCount);
            }

            // The reservation is released before queuing, so the drain loop below and finishing
            // workers see the true count.
            section.DecrementCurrentCount();

            //Помещаем события в очередь
            lock (section.SectionQueue.SyncRoot) {
                section.SectionQueue.Enqueue(startinfo);
            }

            // Starts queued jobs while slots are free, which covers a job that finished between
            // the failed reservation and the enqueue. The loop stops when CheckSectionQueue
            // returns null: the queue is empty, the section is full, or StartThread only queued
            // the job as an order.
            while (CheckSectionQueue(section) != null) {
            }

            return null;
        }

        private static Thread CheckSectionQueue(CLimitSection section) {
            // An unlocked early exit; the Dequeue below is still guarded.
            if (section.SectionQueue.Count == 0) {
                return null;
            }

            // Reserves a slot before taking a job, and gives it back if the section is full or
            // another thread emptied the queue first.
            int count = section.IncrementCurrentCount();
            if (count > section.LimitCount) {
                section.DecrementCurrentCount();
                return null;
            }

            CThreadStartInfo info = null;
            lock (section.SectionQueue.SyncRoot) {
                if (section.SectionQueue.Count > 0) {
                    info = section.SectionQueue.Dequeue() as CThreadStartInfo;
                }
            }

            if (info == null) {
                section.DecrementCurrentCount();
                return null;
            }
            // The slot stays reserved for this job and is released by the worker that finishes it.
            return StartThread(info);
        }

        #endregion Limited section thread starting


        /// <summary>
        /// Starts simple void Invoker(object[] param) handler
        /// </summary>
        /// <param name="invoker">call thread function</param>
        /// <param name="param">parameters</param>
        /// <returns>running thread</returns>
        public static Thread StartThread(CommonHandler invoker, object[] param) {
            CThreadStartInfo info = new CThreadStartInfo();
            // Setting InvokerAlternative makes the job's type CommonHandler, so the worker passes
            // param as one array argument.
            info.InvokerAlternative = invoker;
            info.InvokerParam = param;

            return StartThread(info);
        }

        /// <summary>
        /// Starts simple void () handler
        /// </summary>
        /// <param name="invoker">call thread function</param>
        /// <returns>running thread</returns>
        public static Thread StartThread(ThreadStart invoker) {
            CThreadStartInfo info = new CThreadStartInfo();
            // Sets the type to ThreadStart; the worker calls it with no arguments.
            info.Invoker = invoker;

            return StartThread(info);
        }

        /// <summary>
        /// The worker calls invoker with DynamicInvoke, using param's elements as its arguments, so
        /// they must match the delegate's signature in count and type.
        /// </summary>
        public static Thread StartThread(System.Delegate invoker, object[] param) {
            CThreadStartInfo info = new CThreadStartInfo();
            info.InvokerDelegate = invoker;
            info.InvokerParam = param;

            return StartThread(info);
        }
        #endregion StartThread functions

        #region Invokation of delegates in cached threads

        private static volatile bool m_UseCachedInvocation;

        /// <summary>
        /// begin invoke delegate
        /// </summary>
        /// <param name="invoker">delegate to call</param>
        /// <param name="param">parameters</param>
        /// <returns>running</returns>
        public static Object BeginInvoke(Delegate invoker, Object[] param) {
            // The return type depends on the mode: the pooled path returns a Thread, or null if
            // the job was queued; the other path returns the IAsyncResult from the delegate's
            // BeginInvoke.
            if (m_UseCachedInvocation) {
                return StartThread(invoker, param);
            } else {
                CommonHandler h = new CommonHandler(AsyncInvoke);
                // The target and its arguments are packed into one array because CommonHandler
                // takes a single object[]; AsyncInvoke unpacks them.
                object[] param1 = new object[] { invoker, param };
                return h.BeginInvoke(param1, null, null);
            }
        }

        private static void AsyncInvoke(object[] param) {
            System.Delegate invoker = (System.Delegate)param[0];
            object[] param1 = param[1] as object[];
            // Runs on the thread the asynchronous delegate call provides; param1 is null if the
            // second element is not an object[].
            invoker.DynamicInvoke(param1);
        }
        #endregion Invokation of delegates in cached threads

        #region CreateThread functions
        /// <summary>
        /// Both limits start at 1,000,000; SetThreadLimit replaces them.
        /// </summary>
        private static int c_LimitThreadMaxLow = 1000000;
        private static int c_LimitThreadMaxHigh = 1000000;
        private static bool b_NoLimit = false;

        private static Queue m_AllThreads = new Queue();
        /// <summary>
        /// Jobs waiting for a worker, in arrival order. Its SyncRoot guards Enqueue, Dequeue and
        /// Peek.
        /// </summary>
        private static Queue m_Orders = new Queue();
        /// <summary>
        /// CheckOrders measures the time since this tick before taking a worker above the low
        /// limit.
        /// </summary>
        private static uint m_LastOrderTick = 0;

        /// <summary>
        /// Limited sections by name. Inserts happen under its SyncRoot; lookups are done without
        /// the lock.
        /// </summary>
        private static Hashtable m_LimitSections = new Hashtable();

        /// <summary>
        /// Sets count of thread limit
        /// </summary>
        /// <param name="lowmax">Max count of thread of low priotity</param>
        /// <param name="highmax">Max count of thread of high priotity</param>
        public static void SetThreadLimit(int lowmax, int highmax) {
            // The two limits are sorted so low never exceeds high. Example: SetThreadLimit(10, 4)
            // gives low 4 and high 10.
            c_LimitThreadMaxLow = Math.Min(lowmax, highmax);
            c_LimitThreadMaxHigh = Math.Max(lowmax, highmax);
        }

        /// <summary>
        /// Execution watching
        /// </summary>
        /// <param name="threadid"></param>
        /// <param name="startinfo"></param>
        private static void WatchExecBegin(int threadid, CThreadStartInfo startinfo) {
            // Picks the delegate that matches the job's type; a job of type None leaves no entry.
            Delegate delegateinvoker = null;
            switch (startinfo.InvokerType) {
            case CThreadStartInfo.EInvokerType.ThreadStart:
            delegateinvoker = startinfo.Invoker;
                break;
            case CThreadStartInfo.EInvokerType.CommonHandler:
                delegateinvoker = startinfo.InvokerAlternative;
                break;
            case CThreadStartInfo.EInvokerType.Delegate:
                delegateinvoker = startinfo.InvokerDelegate;
                break;
            }

            if (delegateinvoker == null) {
                return;
            }

            // The entry reads "DeclaringType::method signature at HH:mm:ss.fff", using local time.
            DateTime datetimenow = DateTime.Now;
            String method = String.Format("{0}::{1} at {2}",
                delegateinvoker.Method.DeclaringType.ToString(),
                delegateinvoker.Method.ToString(),
                datetimenow.ToString("HH:mm:ss.fff"));

            m_WatcherHash[threadid] = method;
        }

        /// <summary>
        /// Execution watching
        /// </summary>
        /// <param name="threadid"></param>
        private static void WatchExecEnd(int threadid) {
            // Removing a key that is not present has no effect, so a job that had no entry is
            // harmless here.
            m_WatcherHash.Remove(threadid);
        }

        /// <summary>
        /// Execution watching
        /// </summary>
        private static void WatchExecLog() {
            // Throttled to one dump per 60 s. The unsigned tick difference handles wraparound, and
            // the return inside the try still runs the finally that exits the monitor. Any
            // exception from the dump is logged rather than thrown.
            try {
                bool logged = false;
                try {
                    // The ref overload sets logged only once the lock is really taken, so the
                    // finally exits only a lock that is held.
                    Monitor.Enter(m_WatchLogTickLockObj, ref logged);

                    uint ticknow = (uint)Environment.TickCount;
                    uint diff = ticknow - m_WatchLastLogTick;
                    if (diff < 60000) {
                        return;
                    }

                    m_WatchLastLogTick = ticknow;
                } finally {
                    if (logged) {
                        Monitor.Exit(m_WatchLogTickLockObj);
                    }
                }


                // Copies the map into an array sized from Count, so the dump is a fixed snapshot
                // even as workers keep changing the map.
                DictionaryEntry[] watcherate = new DictionaryEntry[m_WatcherHash.Count];
                m_WatcherHash.CopyTo(watcherate, 0);

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < watcherate.Length; i++) {
                    int key = (int)watcherate[i].Key;
                    string value = (string)watcherate[i].Value;
                    builder.Append(String.Format("\t{0}\t{1}\r\n", key, value));
                }

                // The first number is the live map size at log time, the second the size of the
                // snapshot.
                watcherLog.TraceInformation("ResourceCounter: Detected thread acquire limit. Viewed {0}/{1}. Current map is:\r\n{2}",
                    m_WatcherHash.Count,
                    watcherate.Length,
                    builder.ToString());
            } catch (Exception ex) {
                log.TraceInformation(ex.ToString());
            }
        }

        /// <summary>
        /// Check orders
        /// </summary>
        private static void CheckOrders() {
            //Если ордеров нет - выходим
            if (m_Orders.Count == 0) {
                // An unlocked check, so an empty queue costs no lock and no priority change.
                return;
            }

            //While performing long operations like locking must increase priority of current thread
            ThreadPriority backuppriority = Thread.CurrentThread.Priority;
            if (backuppriority != ThreadPriority.Highest) {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }

            // First moves as many orders as PopThread allows under the low limit onto workers;
            // each PushThread call with reuselow false hands the worker the head order. If orders
            // remain afterwards, at most one more worker, up to the high limit, is taken on this
            // pass, and only when the head order is old enough.
            try {
                //Переводим ордера в поток
                while (m_Orders.Count > 0) {
                    // Returns null once the low limit is reached with no idle worker, which ends
                    // this phase.
                    CCachedThread ctrd = PopThread();
                    if (ctrd == null) {
                        break;
                    }

                    //Выполняем ордер
                    PushThread(ctrd, false);
                }

                //Проверяем: Если ордеров нет - выходим
                //Если на последнее использование прошло менее 0.4 сек - выходим
                if (m_Orders.Count > 0) {
                    // Unsigned difference, so it stays correct across TickCount wraparound.
                    uint newtick = (uint)Environment.TickCount - m_LastOrderTick;
                    if (newtick < 400) {
                        return;
                    }

                    CThreadStartInfo headinfo = null;
                    lock (m_Orders.SyncRoot) {
                        if (m_Orders.Count > 0) {
                            // Peek leaves the head in place; PushThread dequeues it later.
                            headinfo = m_Orders.Peek() as CThreadStartInfo;
                        }
                    }
                    if (headinfo == null) {
                        return;
                    }
                    // OrderTick is taken when the job object is built. Example: built at tick
                    // 10000 and checked at 10250 gives 250, under 300, so nothing happens. On the
                    // next timer pass near 10750 the age is 750 and a worker above the low limit
                    // is tried.
                    uint currticks = (uint)Environment.TickCount - headinfo.OrderTick;
                    //Если ордер находится в очереди менее 0.3 секунды - выходим
                    if (currticks < 300) {
                        return;
                    }

                    //пытаемся запустить выше минимума
                    CCachedThread ctrd = PopThreadLimit();
                    // Null means even the high limit is reached; the order waits for a worker to
                    // come free.
                    if (ctrd == null) {
                        return;
                    }

                    //Выполняем ордер
                    PushThread(ctrd, false);
                }
            } finally {
                if (backuppriority != ThreadPriority.Highest) {
                    Thread.CurrentThread.Priority = backuppriority;
                }
            }
        }

        private static uint m_LastThreadStartedTick = 0;
        private static Object m_ThreadCreateLock = new Object();
        //Создает новый поток
        public static Thread CreateThread(ThreadStart start) {
            // Creations are serialized and spaced at least 15 ms apart by a timed wait on
            // m_StopEvent. Example: last creation at tick 1000 and now 1006, so the call waits 9
            // ms. The thread is returned unstarted, and c_Threads is raised.
            lock (m_ThreadCreateLock) {
                uint ticknow = (uint)Environment.TickCount;
                uint tickdiff = ticknow - m_LastThreadStartedTick;
                if (tickdiff < 15) {
                    WaitHandle.WaitAll(new WaitHandle[] { m_StopEvent }, (int)(15 - tickdiff));
                }
                m_LastThreadStartedTick = (uint)Environment.TickCount;

                Thread t = new Thread(start);
                Interlocked.Increment(ref c_Threads);
                return t;
            }
        }

        /// <summary>
        /// creates simple thread
        /// </summary>
        /// <param name="start">start routine</param>
        /// <returns>thread object create at module</returns>
        public static Thread CreateThreadSimple(ThreadStart start) {
            // No pacing and no lock; the pooled workers are created through this.
            Thread t = new Thread(start);
            Interlocked.Increment(ref c_Threads);
            return t;
        }

        /// <summary>
        /// releases thread at resources
        /// </summary>
        /// <param name="t">Thread object</param>
        public static void DisposeThread(Thread t) {
        }

        /// <summary>
        /// releases created simple thread at resources
        /// </summary>
        /// <param name="t">thread object</param>
        public static void DisposeThreadSimple(Thread t) {
            // Only lowers the counter; the thread itself is not touched.
            Interlocked.Decrement(ref c_Threads);
        }

        /// <summary>
        /// use wait thread
        /// </summary>
        /// <param name="t">thread object</param>
        public static void IncrementInvokerThreads(Thread t) {
            // Only adjusts the invoker counter; the thread argument is not used.
            Interlocked.Increment(ref c_Invokers);
        }

        /// <summary>
        /// dispose wait thread
        /// </summary>
        /// <param name="t">thread object</param>
        public static void DecrementInvokerThreads(Thread t) {
            Interlocked.Decrement(ref c_Invokers);
        }

        /// <summary>
        /// checking threadstate
        /// </summary>
        /// <param name="state">actual state</param>
        /// <param name="check">bit mask of states</param>
        /// <returns></returns>
        public static bool CheckThreadState(ThreadState state, ThreadState check) {
            // A bit test. Example: Background|Suspended checked against Suspended is non-zero, so
            // the result is true. Running has the value 0, so checking for Running always gives
            // false.
            return ((state & check) > 0);
        }

        /// <summary>
        /// resolve stacktrace of some thread
        /// </summary>
        /// <param name="thread">thread to suspend</param>
        /// <returns>stack trace</returns>
        public static String GetThreadStackTrace(Thread thread) {
            // To read another live thread's stack, the thread is suspended first, and the finally
            // resumes it only if this call did the suspending. The current thread, dead threads
            // and threads already suspended or about to be are read as they are.
            bool suspended = false;
            try {
                ThreadState startstate = thread.ThreadState;
                if (thread != Thread.CurrentThread &&
                    thread.IsAlive &&
                    !CheckThreadState(thread.ThreadState, ThreadState.Suspended) &&
                    !CheckThreadState(thread.ThreadState, ThreadState.SuspendRequested)) {
                    thread.Suspend();

                    suspended = true;
                }

                StringBuilder builder = new StringBuilder();

                builder.Append(String.Format("\n\tThreadState at start: {0}", startstate));
                builder.Append(String.Format("\n\tThreadState now: {0}", thread.ThreadState));

                // File names and line numbers appear only where debug symbols are found; otherwise
                // the frame shows null and 0.
                StackTrace trace = new StackTrace(thread, true);
                for (int i = 0; i < trace.FrameCount; i++) {
                    StackFrame sf = trace.GetFrame(i);
                    MethodBase mb = sf.GetMethod();
                    builder.Append(String.Format("\n\tat {0}.{1} in {2}:{3}",
                                                    mb.DeclaringType.FullName,
                                                    mb.Name,
                                                    sf.GetFileName(),
                                                    sf.GetFileLineNumber()));
                }

                return builder.ToString();
            } catch (Exception ex) {
                log.TraceInformation(ex.ToString());
                return "";
            } finally {
                try {
                    if (thread != Thread.CurrentThread && thread.IsAlive) {
                        if (suspended) {
                            bool resumed = false;
                            // The cases match only a bare Suspended or SuspendRequested state.
                            // Combined states such as Background|Suspended fall to the default
                            // branch, which tests the bits.
                            switch (thread.ThreadState) {
                            case ThreadState.SuspendRequested:
                            case ThreadState.Suspended:
                                thread.Resume();
                                resumed = true;
                                break;
                            default:
                                if (CheckThreadState(thread.ThreadState, ThreadState.Suspended) ||
                                    CheckThreadState(thread.ThreadState, ThreadState.SuspendRequested)) {
                                    thread.Resume();
                                    resumed = true;
                                }
                                break;
                            }

                            if (!resumed) {
                                // Logs when a thread this call suspended could not be resumed,
                                // with its state at that point.
                                log.TraceInformation("non resumed: {0}", thread.ThreadState);
                            }
                        }
                    }
                } catch (Exception e) {
                    log.TraceInformation(e.ToString());
                }
            }
        }

        /// <summary>
        /// Free lists of parked ManualResetEvents and AutoResetEvents. m_WHList keeps every event
        /// created while caching, and m_LockObjectEvent guards all three queues.
        /// </summary>
        private static Queue m_MREUnusedList = new Queue();
        private static Queue m_AREUnusedList = new Queue();
        private static Queue m_WHList = new Queue();
        private static Object m_LockObjectEvent = new Object();
        private static bool m_UseEventCache;

        /// <summary>
        /// creates new manual reset event
        /// </summary>
        /// <param name="initialstate">inital state</param>
        /// <returns>manual reset event</returns>
        public static ManualResetEvent CreateEvent(bool initialstate) {
            // With caching on, events are taken from the free list and set or reset to the
            // requested state. Null, disposed or failing entries are logged, dropped, and the loop
            // tries the next one. When the list is empty, a new event is made and recorded in
            // m_WHList. c_Events rises on every path.
            ManualResetEvent wh = null;
            if (m_UseEventCache) {
                lock (m_LockObjectEvent) {
                    while (wh == null) {
                        // all deleted events are moved to this container
                        if (m_MREUnusedList.Count > 0) {
                        wh = m_MREUnusedList.Dequeue() as ManualResetEvent;
                        if (wh == null) {
                                log.TraceInformation("ResourceCounter: Found null mre in hash");
                                // continue goes back to the while test, which is still true
                                // because wh is null, so the next free-list entry is tried.
                                continue;
                        }
                        try {
                            if (initialstate) {
                                wh.Set();
                            } else {
                                wh.Reset();
                            }
                                break;
                            } catch (ObjectDisposedException) {
                            log.TraceInformation("ResourceCounter: Found disposed mre in hash");
                            // wh stays non-null here, so continue ends the loop and this entry is
                            // still the one returned.
                            continue;
                        } catch (Exception e) {
                                log.TraceInformation("ResourceCounter: Found error mre in hash ({0})", e.Message);
                            continue;
                        }
                    } else {
                            wh = new ManualResetEvent(initialstate);
                        m_WHList.Enqueue(wh);
                            break;
                        }
                }
                } // lock
            } else {
                wh = new ManualResetEvent(initialstate);
            }

            Interlocked.Increment(ref c_Events);
            return wh;
        }

        /// <summary>
        /// CREATE AUTOEVENT
        /// </summary>
        /// <param name="initialstate"></param>
        /// <returns>AutoResetEvent</returns>
        public static AutoResetEvent CreateAutoEvent(bool initialstate) {
            // Same scheme as CreateEvent, using the AutoResetEvent free list and the same lock.
            AutoResetEvent wh = null;
            if (m_UseEventCache) {
                lock (m_LockObjectEvent) {
                    while (wh == null) {
                        // all deleted events are moved to this container
                        if (m_AREUnusedList.Count > 0) {
                            wh = m_AREUnusedList.Dequeue() as AutoResetEvent;
                            if (wh == null) {
                                log.TraceInformation("ResourceCounter: Found null are in hash");
                                continue;
                            }
                            try {
                                if (initialstate) {
                                    wh.Set();
                                } else {
                                    wh.Reset();
                                }
                                break;
                            } catch (ObjectDisposedException) {
                                log.TraceInformation("ResourceCounter: Found disposed are in hash");
                                continue;
                            } catch (Exception e) {
                                log.TraceInformation("ResourceCounter: Found error are in hash ({0})", e.Message);
                                continue;
                            }
                        } else {
                            wh = new AutoResetEvent(initialstate);
                            m_WHList.Enqueue(wh);
                            break;
                        }
                    }
                } // lock
            } else {
                wh = new AutoResetEvent(initialstate);
            }

            Interlocked.Increment(ref c_Events);
            return wh;
        }

        /// <summary>
        /// disposes manual reset event without cache
        /// </summary>
        /// <param name="wh">event handle</param>
        public static void DisposeEventWOHash(ref ManualResetEvent wh) {
            // Always closes the event, even with caching on, so it never reaches the free list. A
            // null argument counts as an error.
            if (wh != null) {
                wh.Close();
                wh = null;
                Interlocked.Decrement(ref c_Events);
            } else {
                Interlocked.Increment(ref c_Errors);
            }

        }

        /// <summary>
        /// disposes event object
        /// </summary>
        /// <param name="wh">event handle</param>
        public static void DisposeEvent(ref ManualResetEvent wh) {
            // A null argument raises c_Errors and leaves c_Events unchanged.
            if (wh == null) {
                Interlocked.Increment(ref c_Errors);
                return;
            }

            Objects.Utils.GetWaitHandle(wh);

            if (m_UseEventCache) {
                ManualResetEvent current = wh;
                // The event is set before it is parked, so any thread still waiting on it is
                // released. The caller's variable is nulled through ref so it stops using the
                // event; CreateEvent gives it the requested state again when it is reused.
                wh.Set();
                wh = null;
                lock (m_LockObjectEvent) {
                    m_MREUnusedList.Enqueue(current);
                }
            } else {
                wh.Close();
                wh = null;
            }
            Interlocked.Decrement(ref c_Events);
        }

        /// <summary>
        /// disposes event object
        /// </summary>
        /// <param name="wh">event handle</param>
        public static void DisposeEvent(ref AutoResetEvent wh) {
            if (wh == null) {
                Interlocked.Increment(ref c_Errors);
                return;
            }

            // Same as the ManualResetEvent form. Setting an AutoResetEvent releases at most one
            // waiter.
            if (m_UseEventCache) {
                AutoResetEvent current = wh;
                wh.Set();
                wh = null;
                lock (m_LockObjectEvent) {
                    m_AREUnusedList.Enqueue(current);
                }
            } else {
                wh.Close();
                wh = null;
            }
            Interlocked.Decrement(ref c_Events);
        }
        #endregion CreateThread functions

        #region CreateTimer functions

        /// <summary>
        /// Возвращает объект Timer
        /// </summary>
        /// <returns>Объект Timer для использования в потоках</returns>
        public static Timer CreateTimer() {
            // An interval of 0 takes the parameterless Timer constructor, which gives the
            // System.Timers default of 100 ms.
            return CreateTimer(0);
        }

        public static Timer CreateTimer(double interval) {
            Timer t = null;
            // Any interval of zero or less gets the default interval instead of an exception from
            // the constructor.
            if (interval > 0) {
                t = new Timer(interval);
            } else {
                t = new Timer();
            }

            // The timer is returned unstarted; only the counter changes here.
            Interlocked.Increment(ref c_Timers);

            return t;
        }

        public static void DisposeTimer(ref Timer timer) {
            if (timer != null) {
                // Stops, closes and disposes the timer, then nulls the caller's variable and
                // lowers c_Timers; a null argument counts as an error.
                timer.Stop();
                timer.Close();
                timer.Dispose();
                timer = null;

                Interlocked.Decrement(ref c_Timers);
            } else {
                Interlocked.Increment(ref c_Errors);
            }
        }
        #endregion CreateTimer functions

        #region ThreadQueue

        /// <summary>
        /// Thread start info interface
        /// </summary>
        public class CThreadStartInfo {
            /// <summary>
            /// Records which delegate field the worker calls; None means no delegate is set and the
            /// job runs nothing.
            /// </summary>
            public enum EInvokerType {
                None = 0,

                ThreadStart = 1,
                CommonHandler = 2,
                Delegate = 3
            }

            private String m_ModuleLogPoint = "";
            private String m_Name = "";
            private bool m_Log;
            private ThreadPriority m_Priority = ThreadPriority.Normal;
            /// <summary>
            /// Stamped when the object is built, not when it is queued; CheckOrders uses it to
            /// judge how long an order has waited.
            /// </summary>
            private uint m_OrderTick = (uint)Environment.TickCount;

            private EInvokerType m_InvokerType;
            private ThreadStart m_Invoker;
            private CommonHandler m_InvokerAlternative;
            private System.Delegate m_InvokerDelegate;
            private object[] m_InvokerParam;

            private String m_LimitName = "";
            private int m_LimitCount = 0;
            private bool m_IsLimitedSection = false;

            public bool Log {
                get {
                    return m_Log;
                }
                set {
                    m_Log = value;
                }
            }

            public String ModuleLogPoint {
                get {
                    return m_ModuleLogPoint;
                }
                set {
                    m_ModuleLogPoint = value;
                    // Setting a module log point turns on per-job logging for this job, which
                    // still needs ServiceDebug.
                    m_Log = true;
                }
            }

            public String Name {
                get {
                    return m_Name;
                }
                set {
                    m_Name = value;
                }
            }

            public ThreadPriority Priority {
                get {
                    return m_Priority;
                }
                set {
                    m_Priority = value;
                }
            }

            public uint OrderTick {
                get {
                    return m_OrderTick;
                }
            }

            public EInvokerType InvokerType {
                get {
                    return m_InvokerType;
                }
            }

            public ThreadStart Invoker {
                get {
                    return m_Invoker;
                }
                // Setting any of the three delegates makes it the active type. Clearing one resets
                // the type only if it was active. Example: set Invoker, then InvokerAlternative,
                // and the type is CommonHandler; setting Invoker to null after that leaves it
                // CommonHandler.
                set {
                    m_Invoker = value;
                    if (value != null) {
                        m_InvokerType = EInvokerType.ThreadStart;
                    } else {
                        if (m_InvokerType == EInvokerType.ThreadStart) {
                            m_InvokerType = EInvokerType.None;
                        }
                    }
                }
            }

            public CommonHandler InvokerAlternative {
                get {
                    return m_InvokerAlternative;
                }
                set {
                    m_InvokerAlternative = value;
                    if (value != null) {
                        m_InvokerType = EInvokerType.CommonHandler;
                    } else {
                        if (m_InvokerType == EInvokerType.CommonHandler) {
                            m_InvokerType = EInvokerType.None;
                        }
                    }
                }
            }

            public System.Delegate InvokerDelegate {
                get {
                    return m_InvokerDelegate;
                }
                set {
                    m_InvokerDelegate = value;
                    if (value != null) {
                        m_InvokerType = EInvokerType.Delegate;
                    } else {
                        if (m_InvokerType == EInvokerType.Delegate) {
                            m_InvokerType = EInvokerType.None;
                        }
                    }
                }
            }

            public object[] InvokerParam {
                get {
                    return m_InvokerParam;
                }
                set {
                    m_InvokerParam = value;
                }
            }

            public String LimitName {
                get {
                    return m_LimitName;
                }
                set {
                    m_LimitName = value;
                }
            }

            public int LimitCount {
                get {
                    return m_LimitCount;
                }
                set {
                    m_LimitCount = value;
                }
            }

            internal bool CheckIsLimitedSection() {
                // Both a name and a non-zero count are needed; either one alone means the job is
                // started without limits.
                return (m_LimitName != "" && m_LimitCount != 0);
            }

            internal bool IsLimitedSection() {
                // True only after StartThreadLimited marks the job; only then does the worker do
                // the section bookkeeping.
                return m_IsLimitedSection;
            }

            internal void SetLimitedSection() {
                m_IsLimitedSection = true;
            }
        }
        #endregion ThreadQueue

        #region LimitedSectionMethods
        /// <summary>
        /// Per-name concurrency state: the slot count, including reservations still in progress;
        /// the jobs waiting for a slot; and the number of jobs completed.
        /// </summary>
        private class CLimitSection {
            public String Name = "";
            public int LimitHighestCount = 5;
            public int LimitCount = 0;
            /// <summary>
            /// Changed only with Interlocked; it may briefly exceed LimitCount while a caller
            /// checks a reservation it is about to give back.
            /// </summary>
            private int m_CurrentCount = 0;
            private uint m_LastLogTick = 0;

            private int m_PerformedCount = 0;

            /// <summary>
            /// Waiting jobs; Enqueue and Dequeue take its SyncRoot.
            /// </summary>
            public Queue SectionQueue = new Queue();

            public int CurrentCount {
                get {
                    return m_CurrentCount;
                }
            }

            public int IncrementCurrentCount() {
                return Interlocked.Increment(ref m_CurrentCount);
            }

            public int DecrementCurrentCount() {
                return Interlocked.Decrement(ref m_CurrentCount);
            }

            public bool CheckLogTimeout() {
                uint timenow = (uint)Environment.TickCount;
                // Returns true at most once per 30 s and then restarts the window; the unsigned
                // difference handles tick wraparound.
                if (timenow - m_LastLogTick > 30000) {
                    m_LastLogTick = timenow;
                    return true;
                } else {
                    return false;
                }
            }

            public int PerformedCount {
                get {
                    return m_PerformedCount;
                }
            }

            public void IncrementPerformedCount() {
                // Raised by the worker after each limited job, however the job ended.
                Interlocked.Increment(ref m_PerformedCount);
            }
        }
        #endregion LimitedSectionMethods
    }
}
