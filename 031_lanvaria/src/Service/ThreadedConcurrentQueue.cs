/*
 * Runs one consumer loop that drains a ConcurrentQueue of registered objects and passes each one
 * to the MethodInvokerObject given to the constructor. RegisterMessage only enqueues, and the
 * constructor hands ThreadFunc to ResourceCounter.StartThread. When the queue stays empty, the
 * loop clears m_tIsRunning, exits and hands ThreadFunc back to GlobalTimer with EmptyQueueTimeout.
 * m_LockObj guards only the running and abort transitions, which keeps a second loop from running
 * beside a live one.
 */
namespace lanvaria.Service
{
    using lanvaria.Objects;
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    public class ThreadedConcurrentQueue
    {
        private string m_ModuleLogPoint = "";
        private string m_Name = "";
        private bool m_DoLogThreads = false;
        private object m_LockObj;

        const bool m_IsUsingCache = true;

        private ConcurrentQueue<object> m_MessageQueue;
        private ManualResetEvent m_Event;

        private ThreadStart invokerRelease;
        private ThreadStart invokerThreadStart;
        private volatile bool m_tIsRunning = false;
        private volatile bool m_tAbort = false;

        MethodInvokerObject m_Invoker;

        /// <summary>
        /// HoldCheckTimes and HoldCheckTimeout bound the pause after the queue first runs dry, by
        /// default 5 waits of 10 ms. EmptyQueueTimeout is the value handed to GlobalTimer when the
        /// loop exits.
        /// </summary>
        private int m_HoldCheckTimes = 5;
        private int m_HoldCheckTimeout = 10;
        private int m_EmptyQueueTimeout = 50;
        private object m_TimerObj = new object();

        /// <param name="invoker"></param>
        public ThreadedConcurrentQueue(MethodInvokerObject invoker)
        {
            if (invoker == null) {
                throw new ArgumentNullException("invoker");
            }

            this.m_Invoker = invoker;
            this.m_MessageQueue = new ConcurrentQueue<object>();
            this.m_LockObj = new object();
            this.invokerRelease = new ThreadStart(ThreadFunc);
            this.invokerThreadStart = this.invokerRelease;
            // The event is created before the loop starts because ThreadFunc waits on it in its
            // hold phase.
            this.CreateEvent();
            this.StartThread();
        }

        ~ThreadedConcurrentQueue()
        {
            this.Dispose();
        }

        public void SetLogInfo(string modulelogpoint, string name, bool dolog)
        {
            this.m_ModuleLogPoint = modulelogpoint;
            this.m_Name = name;
            this.m_DoLogThreads = dolog;
        }

        public int HoldCheckTimes { get => m_HoldCheckTimes; set => m_HoldCheckTimes = value; }
        public int HoldCheckTimeout { get => m_HoldCheckTimeout; set => m_HoldCheckTimeout = value; }
        public int EmptyQueueTimeout { get => m_EmptyQueueTimeout; set => m_EmptyQueueTimeout = value; }

        public bool RegisterMessage(object message)
        {
            m_MessageQueue.Enqueue(message);
            return true;
        }

        public int CurrentCount
        {
            get {
                return m_MessageQueue.Count;
            }
        }
        public int CurrentCountNoLock
        {
            get {
                return m_MessageQueue.Count;
            }
        }

        public void ClearQueue()
        {
            // Swaps in a new empty instance instead of draining the old one. ThreadFunc reads the
            // field on every TryDequeue, so it moves to the new queue on its next attempt.
            m_MessageQueue = new ConcurrentQueue<object>();
        }

        public void Dispose()
        {
            // Only raises the flag. The loop sees it at the top of its next pass, closes m_Event
            // under the lock and exits, and a loop started later returns at its start check.
            m_tAbort = true;
            return;
        }

        private void StartThread()
        {
            ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
                Invoker = this.invokerThreadStart, ModuleLogPoint = m_ModuleLogPoint, Name = m_Name, Log = m_DoLogThreads
            });
        }

        private void CreateEvent()
        {
            if (m_Event != null) {
                return;
            }
            m_Event = ResourceCounter.CreateEvent(false);
        }

        private void CloseEvent()
        {
            if (m_Event == null) {
                return;
            }
            ResourceCounter.DisposeEvent(ref m_Event);
        }

        private void ThreadFunc()
        {
            bool startLockTaken = false;
            try {
                Monitor.Enter(m_LockObj, ref startLockTaken);
                // This is checked under the lock so that a timer-driven start overlapping a live
                // loop returns here instead of running a second consumer.
                if (m_tIsRunning) {
                    return;
                }
                if (m_tAbort) {
                    return;
                }
                m_tIsRunning = true;
            } 
            finally {
                if (startLockTaken) {
                    Monitor.Exit(m_LockObj);
                }
            }
            // Counts messages handled in this run. While it is zero, an empty queue ends the loop
            // at once with no hold wait.
            int countInperm = 0;
            while (true) {
                try {
                    if (m_tAbort) {
                        bool abortLockTaken = false;
                        try {
                            Monitor.Enter(m_LockObj, ref abortLockTaken);
                            CloseEvent();
                            m_tIsRunning = false;
                            break;
                        } 
                        finally {
                            if (abortLockTaken) {
                                Monitor.Exit(m_LockObj);
                            }
                        }
                    }
                    object messageObj = null;
                    if (!m_MessageQueue.TryDequeue(out messageObj))
                    {
                        if (countInperm > 0)
                        {
                            // With HoldCheckTimes 5, i starts at 6 and the do-while makes at most
                            // 5 timed waits, each followed by one TryDequeue, before --i reaches
                            // 0. With 0 it breaks before any wait. Nothing in this class sets
                            // m_Event, so each wait lasts up to HoldCheckTimeout ms.
                            int i = m_HoldCheckTimes + 1;
                            do {
                                if (--i <= 0) {
                                    break;
                                }
                                m_Event.WaitOne(m_HoldCheckTimeout);
                            } while (!m_MessageQueue.TryDequeue(out messageObj));
                        }
                        // RegisterMessage never starts the consumer. The GlobalTimer call in the
                        // finally, given ThreadFunc as its callback, is this class's only path
                        // back into the loop once it stops.
                        if (messageObj == null) {
                            try {
                                bool stopLockTaken = false;
                                try {
                                    Monitor.Enter(m_LockObj, ref stopLockTaken);
                                    m_tIsRunning = false;
                                    break;
                                } finally {
                                    if (stopLockTaken) {
                                        Monitor.Exit(m_LockObj);
                                    }
                                }
                            }
                            finally {
                                GlobalTimer.StartTimer(m_TimerObj, m_EmptyQueueTimeout, this.invokerThreadStart);
                            }
                        }
                    }
                    countInperm++;
                    // Exceptions from the invoker fall into the bare catch below and the loop
                    // moves on. A ThreadAbortException is reset so the thread leaves the loop
                    // normally.
                    m_Invoker.Invoke(messageObj);
                } catch (ThreadAbortException) {
                    Thread.ResetAbort();
                    break;
                } catch {
                }
            }
        }
    }
}
