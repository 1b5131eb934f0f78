/*
 * Serializes registered objects onto one consumer thread that passes each one to the
 * MethodInvokerObject, with three ways for that thread to idle. Producers enqueue into
 * m_MessageQueue under m_LockObj. Under the same lock, the consumer either takes a single message
 * or swaps m_MessageQueue with m_MessageQueue2, then drains that batch outside the lock so
 * producers are not blocked while invocations run. m_tIsRunning changes only under m_LockObj. It
 * tells RegisterMessage whether to start a new thread or, in the Hold models, to set m_Event and
 * wake the waiting one. The optional basic lock priority brackets the queue's lock sections
 * outside the ThreadModel setter.
 */
namespace lanvaria.Service
{
    using lanvaria.Objects;
    using System;
    using System.Collections;
    using System.Threading;

    public class ThreadedQueue
    {
        private const bool m_IsUsingCache = true;

        private string m_ModuleLogPoint = "";
        private string m_Name = "";
        private bool m_DoLogThreads = false;

        private object m_LockObj;
        private Queue m_MessageQueue;
        /// <summary>
        /// This is the batch buffer owned by the consumer. Only the swap fills it, and it is fully
        /// drained before the next lock pass, so it is empty whenever a swap happens.
        /// </summary>
        private Queue m_MessageQueue2;
        private ManualResetEvent m_Event;

        private ThreadStart invokerRelease;
        private ThreadStart invokerHold;
        private ThreadStart invokerHoldTmp;
        private ThreadStart invokerThreadStart;
        private volatile bool m_tIsRunning = false;
        private volatile bool m_tAbort = false;
        /// <summary>
        /// Passed to ResourceCounter on every thread start, so a change applies from the next
        /// start.
        /// </summary>
        private ThreadPriority m_tPriority = ThreadPriority.Normal;
        private bool m_tIsBackground = true;
        MethodInvokerObject m_Invoker;

        /// <param name="invoker"></param>
        public ThreadedQueue(MethodInvokerObject invoker)
        {
            if (invoker == null) {
                throw new ArgumentNullException("invoker");
            }

            this.m_Invoker = invoker;
            this.m_MessageQueue = new Queue();
            this.m_MessageQueue2 = new Queue();
            this.m_LockObj = new object();
            this.invokerRelease = new ThreadStart(ThreadFuncRelease);
            this.invokerHold = new ThreadStart(ThreadFuncHold);
            this.invokerHoldTmp = new ThreadStart(ThreadFuncHoldTmp);
            // m_ThreadModel still holds its default here, Release, the first enum member. So the
            // Release loop is selected, and no event exists until the ThreadModel setter picks a
            // Hold model.
            this.invokerThreadStart = ((this.m_ThreadModel == EThreadModel.Release) ? this.invokerRelease : this.invokerHold);
        }

        ~ThreadedQueue()
        {
            this.Dispose();
        }

        public void SetLogInfo(string modulelogpoint, string name, bool dolog)
        {
            this.m_ModuleLogPoint = modulelogpoint;
            this.m_Name = name;
            this.m_DoLogThreads = dolog;
        }

        public ThreadPriority tPriority
        {
            get {
                return m_tPriority;
            }
            set {
                m_tPriority = value;
                return;
            }
        }

        public bool tIsBackground
        {
            get {
                return m_tIsBackground;
            }
            set {
                m_tIsBackground = value;
                return;
            }
        }

        /// <summary>
        /// Release: the consumer exits as soon as the queue is empty, and the next RegisterMessage
        /// starts a new one. HoldTmp: it waits on m_Event for up to 1000 ms and exits after a
        /// timed-out wait leaves the queue empty. Hold: it waits on m_Event with no timeout until a
        /// message or Dispose arrives.
        /// </summary>
        public enum EThreadModel : int
        {
            Release,
            HoldTmp,
            Hold
        }

        private EThreadModel m_ThreadModel;

        public ThreadedQueue.EThreadModel ThreadModel
        {
            get {
                return m_ThreadModel;
            }
            set {
                bool lockTaken = false;
                try {
                    // Checking m_tIsRunning under m_LockObj keeps RegisterMessage from starting a
                    // thread with the old entry point mid-change. A Hold consumer keeps the flag
                    // set until abort, so once one runs the model can no longer be changed.
                    Monitor.Enter(m_LockObj, ref lockTaken);
                    if (this.m_tIsRunning) {
                        throw new Exception("Thread is already started");
                    }
                    this.m_ThreadModel = value;
                    switch (this.m_ThreadModel)
                    {
                    case EThreadModel.Release:
                        this.invokerThreadStart = this.invokerRelease;
                        // Release never waits, so its event is released. The Hold models need the
                        // event to exist before any consumer waits on it.
                        this.CloseEvent();
                        break;
                    case EThreadModel.HoldTmp:
                        this.invokerThreadStart = this.invokerHoldTmp;
                        this.CreateEvent();
                        break;
                    case EThreadModel.Hold:
                        this.invokerThreadStart = this.invokerHold;
                        this.CreateEvent();
                        break;
                    }

                } finally {
                    if (lockTaken) {
                        Monitor.Exit(m_LockObj);
                    }
                }
            }
        }

        /// <summary>
        /// Off until SetupBasicLockPriority is called, and nothing turns it back off.
        /// </summary>
        private volatile bool m_UseBasicLockPriority = false;
        private ThreadPriority m_BasicLockPriority = ThreadPriority.Normal;

        public bool UseBasicLockPriority
        {
            get {
                return m_UseBasicLockPriority;
            }
        }

        public ThreadPriority BasicLockPriority
        {
            get {
                return m_BasicLockPriority;
            }
        }

        public void SetupBasicLockPriority(ThreadPriority basic)
        {
            m_UseBasicLockPriority = true;
            m_BasicLockPriority = basic;
        }

        /// <summary>
        /// Returns the value RestoreThreadPriority must receive afterwards. When the basic priority
        /// is off, this returns Normal and RestoreThreadPriority ignores it, so callers pair the
        /// two in try/finally.
        /// </summary>
        private ThreadPriority UpdateThreadPriority()
        {
            if (m_UseBasicLockPriority) {
                return lanvaria.Objects.Utils.UpdateThreadPriority_Basic(m_BasicLockPriority);
            }
            return ThreadPriority.Normal;
        }

        private void RestoreThreadPriority(ThreadPriority tp)
        {
            if ((m_UseBasicLockPriority)) {
                lanvaria.Objects.Utils.RestoreThreadPriority_Basic(tp, m_BasicLockPriority);
            }
        }

        public bool RegisterMessage(object message)
        {
            var tp = this.UpdateThreadPriority();
            bool res = false;
            try {
                bool lockTaken = false;
                try {
                    Monitor.Enter(m_LockObj, ref lockTaken);
                    // After Dispose the message is refused and the call returns false.
                    if (m_tAbort) {
                        return res;
                    }
                    m_MessageQueue.Enqueue(message);
                    // The flag is set in the same lock section that starts the thread, and the
                    // consumer clears it only under this lock when it finds the queue empty. So
                    // each message is either seen by a live consumer or starts a new one.
                    if (!this.m_tIsRunning) {
                        StartThread();
                        this.m_tIsRunning = true;
                    }
                    else {
                        // A running Release consumer never waits, so only the Hold models need the
                        // event set.
                        switch (m_ThreadModel)
                        {
                        case EThreadModel.HoldTmp:
                        case EThreadModel.Hold:
                            this.m_Event.Set();
                            break;
                        }
                    }
                } 
                finally {
                    if (lockTaken) {
                        Monitor.Exit(m_LockObj);
                    }
                }
                // res becomes true only when the lock section finished without taking the abort
                // return.
                res = true;
            } finally {
                this.RestoreThreadPriority(tp);
            }
            return res;
        }

        public int CurrentCount
        {
            get {
                var tp = this.UpdateThreadPriority();
                int res = 0;
                try {
                    bool lockTaken = false;
                    try {
                        Monitor.Enter(m_LockObj, ref lockTaken);
                        // This includes the batch the consumer is currently draining from
                        // m_MessageQueue2.
                        res = m_MessageQueue.Count + m_MessageQueue2.Count;
                    } 
                    finally {
                        if (lockTaken) {
                            Monitor.Exit(m_LockObj);
                        }
                    }
                } finally {
                    this.RestoreThreadPriority(tp);
                }
                return res;
            }
        }
        public int CurrentCountNoLock
        {
            get {

                // Reads both counts without m_LockObj, so the sum is not synchronised with
                // producers or the consumer.
                return m_MessageQueue.Count + m_MessageQueue2.Count;

            }
        }

        public void ClearQueue()
        {
            var tp = this.UpdateThreadPriority();
            try {
                bool lockTaken = false;
                try {
                    Monitor.Enter(m_LockObj, ref lockTaken);
                    // Only pending messages are dropped; a batch already swapped into
                    // m_MessageQueue2 is still delivered.
                    m_MessageQueue.Clear();
                } 
                finally {
                    if (lockTaken) {
                        Monitor.Exit(m_LockObj);
                    }
                }
            } finally {
                this.RestoreThreadPriority(tp);
            }
        }

        public void Dispose()
        {
            // Set before taking the lock, so a consumer about to re-enter its lock section sees it
            // on its next pass.
            this.m_tAbort = true;

            var tp = this.UpdateThreadPriority();
            try {
                bool lockTaken = false;
                try {
                    Monitor.Enter(m_LockObj, ref lockTaken);
                    // With no consumer running, or under Release where the consumer never waits,
                    // the event is released here. A running Hold consumer may be blocked in
                    // WaitOne() with no timeout, so it is woken instead and closes the event
                    // itself. A HoldTmp consumer sees the flag after a wait of at most 1000 ms.
                    if (!this.m_tIsRunning || (this.m_ThreadModel == EThreadModel.Release)) {
                        this.CloseEvent();
                    } else {
                        switch (this.m_ThreadModel)
                        {
                        case EThreadModel.Hold:
                            if (m_Event != null) {
                                m_Event.Set();
                            }
                            break;
                        }
                    }
                } 
                finally {
                    if (lockTaken) {
                        Monitor.Exit(m_LockObj);
                    }
                }
            } finally {
                this.RestoreThreadPriority(tp);
            }
        }

        private void StartThread()
        {
            ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo {
                Priority = m_tPriority, Invoker = this.invokerThreadStart, ModuleLogPoint = m_ModuleLogPoint, Name = m_Name, Log = m_DoLogThreads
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

        /// <summary>
        /// Exits as soon as the queue is found empty, clearing m_tIsRunning under the lock so the
        /// next RegisterMessage starts a fresh thread.
        /// </summary>
        private void ThreadFuncRelease()
        {
            while (true) {
                try {
                    object messageObj = null;
                    var tp = this.UpdateThreadPriority();
                    try {
                        bool lockTaken = false;
                        try {
                            Monitor.Enter(m_LockObj, ref lockTaken);
                            if (m_tAbort) {
                                this.m_MessageQueue.Clear();
                                this.m_MessageQueue2.Clear();
                                this.m_tIsRunning = false;
                                break;
                            }
                            // Example: with three messages queued, the queues are swapped so that
                            // m_MessageQueue2 holds all three and producers continue into the
                            // drained, empty queue. With exactly one message, it is dequeued
                            // directly and no swap is made.
                            if (this.m_MessageQueue.Count > 1) {
                                var swapQueue = m_MessageQueue2;
                                m_MessageQueue2 = m_MessageQueue;
                                m_MessageQueue = swapQueue;
                            } else if (this.m_MessageQueue.Count > 0) {
                                messageObj = this.m_MessageQueue.Dequeue();
                            } else {
                                this.m_tIsRunning = false;
                                break;
                            }
                        } 
                        finally {
                            if (lockTaken) {
                                Monitor.Exit(m_LockObj);
                            }
                        }
                    } finally {
                        this.RestoreThreadPriority(tp);
                    }
                    // After a single dequeue m_MessageQueue2 is empty, so the else branch invokes
                    // that one message.
                    if (m_MessageQueue2.Count > 0) {
                        while (m_MessageQueue2.Count > 0) {
                            messageObj = m_MessageQueue2.Dequeue();
                            try {
                                // Each batch message has its own catch, so one failure is logged
                                // and the rest of the batch still runs. A failure in the
                                // single-message path reaches the outer catch, which logs it and
                                // continues the loop.
                                m_Invoker.Invoke(messageObj);
                            }
                            catch (Exception e)
                            {
                                lanvaria.LogServer.Log.Write(e.ToString());
                            }
                        }
                    } else {
                        m_Invoker.Invoke(messageObj);
                    }

                } catch (ThreadAbortException) {
                    // ResetAbort cancels the automatic re-raise of the abort so the thread can
                    // leave the loop normally.
                    Thread.ResetAbort();
                    break;
                }
                catch (Exception e)
                {
                    lanvaria.LogServer.Log.Write(e.ToString());
                }
            }
        }

        private void ThreadFuncHold()
        {
            while (true)
            {
                try
                {
                    object messageObj = null;
                    bool mayWait = false;
                    var tp = this.UpdateThreadPriority();
                    try
                    {
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(m_LockObj, ref lockTaken);
                            if (m_tAbort)
                            {
                                this.m_MessageQueue.Clear();
                                this.m_MessageQueue2.Clear();
                                this.CloseEvent();
                                this.m_tIsRunning = false;
                                break;
                            }
                            if (m_MessageQueue.Count > 1)
                            {
                                var swapQueue = m_MessageQueue2;
                                m_MessageQueue2 = m_MessageQueue;
                                m_MessageQueue = swapQueue;
                                mayWait = false;
                            }
                            else
                            {
                                if (m_MessageQueue.Count > 0)
                                {
                                    messageObj = m_MessageQueue.Dequeue();
                                    mayWait = false;
                                }
                                else
                                {
                                    // Reset happens while the lock is still held. Any
                                    // RegisterMessage that enqueues after this point sets the
                                    // event afterwards, so the WaitOne below cannot miss it.
                                    m_Event.Reset();
                                    mayWait = true;
                                }
                            }
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(m_LockObj);
                            }
                        }
                    }
                    finally
                    {
                        this.RestoreThreadPriority(tp);
                    }
                    if (!mayWait)
                    {
                        if (m_MessageQueue2.Count > 0)
                        {
                            while (m_MessageQueue2.Count > 0)
                            {
                                messageObj = m_MessageQueue2.Dequeue();
                                try
                                {
                                    m_Invoker.Invoke(messageObj);
                                }
                                catch (Exception e)
                                {
                                    lanvaria.LogServer.Log.Write(e.ToString());
                                }
                            }
                        }
                        else
                        {
                            m_Invoker.Invoke(messageObj);
                        }
                    }
                    else
                    {
                        // Waits with no timeout; in this class only RegisterMessage or Dispose
                        // setting the event ends it.
                        m_Event.WaitOne();
                    }
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                    break;
                }
                catch (Exception e)
                {
                    lanvaria.LogServer.Log.Write(e.ToString());
                }
            }
        }

        private void ThreadFuncHoldTmp()
        {
            // Counts consecutive 1000 ms waits that timed out; handling any message resets it to
            // zero.
            int countInpermit = 0;
            while (true) {
                try {
                    object messageObj = null;
                    bool mayWait = false;
                    var tp = this.UpdateThreadPriority();
                    try {
                        bool lockTaken = false;
                        try {
                            Monitor.Enter(m_LockObj, ref lockTaken);
                            if (m_tAbort) {
                                this.m_MessageQueue.Clear();
                                this.m_MessageQueue2.Clear();
                                this.CloseEvent();
                                this.m_tIsRunning = false;
                                break;
                            }
                            if (m_MessageQueue.Count > 1) {
                                var swapQueue = m_MessageQueue2;
                                m_MessageQueue2 = m_MessageQueue;
                                m_MessageQueue = swapQueue;
                                countInpermit = 0;
                                mayWait = false;
                            }
                            else
                            {
                                if (m_MessageQueue.Count > 0) {
                                    messageObj = m_MessageQueue.Dequeue();
                                    countInpermit = 0;
                                    mayWait = false;
                                } else {
                                    // Trace: the queue empties, the event is reset, and the wait
                                    // times out after 1000 ms, making countInpermit 1. The next
                                    // pass finds the queue still empty and exits, so an idle
                                    // consumer lingers about one second. The event stays open for
                                    // the next start.
                                    if (countInpermit > 0) {
                                        this.m_tIsRunning = false;
                                        break;
                                    }
                                    m_Event.Reset();
                                    mayWait = true;
                                }
                            }
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(m_LockObj);
                            }
                        }
                    }
                    finally
                    {
                        this.RestoreThreadPriority(tp);
                    }
                    if (!mayWait) {
                        if (m_MessageQueue2.Count > 0) {
                            while (m_MessageQueue2.Count > 0) {
                                messageObj = m_MessageQueue2.Dequeue();
                                try {
                                    m_Invoker.Invoke(messageObj);
                                } catch (Exception ex)
                                {
                                    lanvaria.LogServer.Log.Write(ex.ToString());
                                }
                            }
                        } else {
                            m_Invoker.Invoke(messageObj);
                        }
                    } else if (!m_Event.WaitOne(1000, false)) {
                        countInpermit++;
                    }
                } catch (ThreadAbortException) {
                    Thread.ResetAbort();
                    break;
                } catch (Exception e) {
                    lanvaria.LogServer.Log.Write(e.ToString());
                }
            }
        }
    }
}
