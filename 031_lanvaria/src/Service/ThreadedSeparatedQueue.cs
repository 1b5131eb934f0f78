/*
 * Lets many threads register objects without contending on one lock. Each producer thread gets its
 * own CSeparateWriter queue keyed by its thread id, and each message is tagged with a global
 * sequence number from Interlocked.Increment. A consumer loop, started through GlobalTimer rather
 * than directly, sweeps the writers, taking each non-empty queue and leaving a fresh one in its
 * place. PerformList then hands the messages to the MethodInvokerObject, sorted by sequence number
 * when UseIndexerSort is on. The pending count is the difference between registered messages and
 * completed invocations. When a loop finds nothing to do or lacks its event, it reschedules itself
 * through StartThreadTimered; on m_tAbort it returns without doing so.
 */
namespace lanvaria.Service
{
    using lanvaria.Objects;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;

    public class ThreadedSeparatedQueue
    {
        private string m_ModuleLogPoint = "";
        private string m_Name = "";
        private bool m_DoLogThreads = false;

        const bool m_IsUsingCache = true;

        /// <summary>
        /// A per-producer buffer. Lock guards MessageQueue, including the consumer's replacement of
        /// it during a sweep.
        /// </summary>
        private class CSeparateWriter
        {
            public int Id;
            public Queue MessageQueue = new Queue();
            public object Lock = new object();
            public CSeparateWriter(int id)
            {
                Id = id;
            }
        }

        private object m_LockObj;
        private ManualResetEvent m_Event;

        private ThreadStart invokerRelease;
        private ThreadStart invokerHold;
        private ThreadStart invokerHoldTmp;
        private ThreadStart invokerThreadStart;
        private volatile bool m_tIsRunning = false;
        private volatile bool m_tAbort = false;
        private ThreadPriority m_tPriority = ThreadPriority.Normal;
        private bool m_tIsBackground = true;
        MethodInvokerObject m_Invoker;

        /// <summary>
        /// Looks writers up by thread id, while the list gives the consumer and ClearQueue an
        /// index-based view of the same writers. Entries are only ever added.
        /// </summary>
        Hashtable m_SeparatesHash = Hashtable.Synchronized(new Hashtable());
        ArrayList m_SeparatesList = new ArrayList();

        /// <param name="invoker"></param>
        public ThreadedSeparatedQueue(MethodInvokerObject invoker)
        {
            if (invoker == null) {
                throw new ArgumentNullException("invoker");
            }

            this.m_Invoker = invoker;
            this.m_LockObj = new object();
            this.invokerRelease = new ThreadStart(ThreadFuncRelease);
            this.invokerHold = new ThreadStart(ThreadFuncHold);
            this.invokerHoldTmp = new ThreadStart(ThreadFuncHoldTmp);
            // m_ThreadModel is still its default, Release, so the Release loop is selected.
            // StartThreadTimered then schedules the first start instead of starting a thread here.
            this.invokerThreadStart = ((this.m_ThreadModel == EThreadModel.Release) ? this.invokerRelease : this.invokerHold);
            StartThreadTimered();
        }

        ~ThreadedSeparatedQueue()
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

        public enum EThreadModel : int
        {
            Release,
            HoldTmp,
            Hold
        }

        private EThreadModel m_ThreadModel;

        public ThreadedSeparatedQueue.EThreadModel ThreadModel
		{
			get {
                return m_ThreadModel;
            }
            set {
                // There is no running check here. The new entry point takes effect at the next
                // StartThread, and a running Hold loop notices a switch to Release and reschedules
                // itself.
                this.m_ThreadModel = value;
                switch (this.m_ThreadModel)
                {
                    case EThreadModel.Release:
                    {
                        this.invokerThreadStart = this.invokerRelease;
                        this.CloseEvent();
                        break;
                    }
                    case EThreadModel.HoldTmp:
                    {
                        this.invokerThreadStart = this.invokerHoldTmp;
                        this.CreateEvent();
                        break;
                    }
                    case EThreadModel.Hold:
                    {
                        this.invokerThreadStart = this.invokerHold;
                        this.CreateEvent();
                        break;
                    }
                }

            }
        }

        private CSeparateWriter GetSeparateWriter()
        {
            // Only the calling thread ever inserts an entry for its own id, so this unlocked
            // lookup on the synchronized table cannot race with another thread adding the same
            // key.
            int threadid = lanvaria.Objects.Utils.GetCurrentThreadId();
            CSeparateWriter Queue = m_SeparatesHash[threadid] as CSeparateWriter;
            if (Queue != null) {
                return Queue;
            }
            Queue = new CSeparateWriter(threadid);
            bool lockTaken = false;
            try {
                // The hash and the list are updated together under SyncRoot so the two stay in
                // step.
                Monitor.Enter(m_SeparatesHash.SyncRoot, ref lockTaken);
                m_SeparatesHash[threadid] = Queue;
                m_SeparatesList.Add(Queue);
            } finally {
                if (lockTaken) {
                    Monitor.Exit(m_SeparatesHash.SyncRoot);
                }
            }
            return Queue;
        }

        public bool RegisterMessage(object message)
        {
            // The sequence number is taken first, so ids across threads follow the order in which
            // calls reached this line; PerformList sorts on it.
            long id = Interlocked.Increment(ref m_TotalMsgRegCount);

            var writer = GetSeparateWriter();
            bool lockTaken = false;
            try {
                // Only this writer's lock is taken, so producers on different threads do not block
                // each other. The consumer takes the same lock when it swaps the queue out.
                Monitor.Enter(writer.Lock, ref lockTaken);
                if (m_tAbort) {
                    return false;
                }
                writer.MessageQueue.Enqueue(new IndexedValue(id, message));
            } finally {
                if (lockTaken) {
                    Monitor.Exit(writer.Lock);
                }
            }

            // The event exists only after a Hold model was chosen. Setting it, outside the writer
            // lock, ends the consumer's 50 ms wait early.
            if (m_Event != null) {
                m_Event.Set();
            }
            return true;
        }
        class IndexedValue : IComparable
        {
            public long Id;
            public object Value;
            public IndexedValue(long id,object val)
            {
                Id = id;Value = val;
            }

            /// <summary>
            /// Orders by Id ascending; any other object compares as smaller than this one, since
            /// the method returns 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                var idObj = obj as IndexedValue;
                if (idObj != null) {
                    return this.Id.CompareTo(idObj.Id);
                }
                return 1;
            }
        }

        long m_TotalMsgRegCount = 0;
        long m_TotalMsgWriCount = 0;

        public int CurrentCount
        {
            get {
                long cnt1 = Interlocked.Read(ref m_TotalMsgRegCount);
                long cnt2 = Interlocked.Read(ref m_TotalMsgWriCount);
                // Registered minus completed invocations, cast to int. Only an Invoke that returns
                // normally advances m_TotalMsgWriCount.
                return (int)(cnt1 - cnt2);
            }
        }
        public int CurrentCountNoLock
        {
            get {
                return (int)(m_TotalMsgRegCount - m_TotalMsgWriCount);
            }
        }

        public void ClearQueue()
        {
            // Clears each writer's pending messages under its own lock; queues the consumer has
            // already taken are still delivered.
            var tp = Objects.Utils.UpdateThreadPriority();
            try
            {
                for (int i = 0; i < m_SeparatesList.Count; i++)
                {
                    var writer = m_SeparatesList[i] as CSeparateWriter;
                    bool lockTaken = false;
                    try {
                        Monitor.Enter(writer.Lock, ref lockTaken);
                        writer.MessageQueue.Clear();
                    } finally {
                        if (lockTaken) {
                            Monitor.Exit(writer.Lock);
                        }
                    }
                }
            }
            finally
            {
                Objects.Utils.RestoreThreadPriority(tp);
            }
        }

        public void Dispose()
        {
            // Set first. Every loop checks it at the top of each pass and returns without
            // rescheduling, and RegisterMessage refuses further messages.
            this.m_tAbort = true;
            var tp = Objects.Utils.UpdateThreadPriority();
            try
            {
                bool lockTaken = false;
                try {
                    Monitor.Enter(m_LockObj, ref lockTaken);
                    if (!this.m_tIsRunning || (this.m_ThreadModel == EThreadModel.Release)) {
                        this.CloseEvent();
                    } else {
                        switch (this.m_ThreadModel)
                        {
                            case EThreadModel.Hold:
                                {
                                    if (m_Event != null) {
                                        m_Event.Set();
                                    }
                                    break;
                                }
                        }
                    }
                } finally {
                    if (lockTaken) {
                        Monitor.Exit(m_LockObj);
                    }
                }
            }
            finally
            {
                Objects.Utils.RestoreThreadPriority(tp);
            }
        }

        private void StartThreadTimered()
        {
            // The StartThread callback goes to GlobalTimer with 50 and true instead of running
            // directly. This is the only path into StartThread in this class.
            GlobalTimer.StartTimer(this,50, new MethodInvokerSimple(StartThread),true);
        }
        private void StartThread()
        {
            ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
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

        private void ThreadFuncRelease()
        {
            while (true) {
                // Checked before anything else, so a disposed queue stops without scheduling
                // another start.
                if (m_tAbort) {
                    return;
                }
                try {
                    List<Queue> mylist = new List<Queue>();
                    // The sweep is skipped when the counters show nothing pending, which avoids
                    // taking every writer's lock on an idle pass.
                    if (m_TotalMsgRegCount - m_TotalMsgWriCount > 0) {
                        for (int i = 0; i < m_SeparatesList.Count; i++)
                        {
                            var writer = m_SeparatesList[i] as CSeparateWriter;
                            bool lockTaken = false;
                            try {
                                System.Threading.Monitor.Enter(writer.Lock, ref lockTaken);
                                // The whole queue is taken and a new one left in its place. The
                                // consumer then owns the taken queue alone and can drain it
                                // without the writer lock, while the producer continues into the
                                // new one.
                                if (writer.MessageQueue.Count > 0) {
                                    mylist.Add(writer.MessageQueue);
                                    writer.MessageQueue = new Queue();
                                }
                            } finally {
                                if (lockTaken) {
                                    System.Threading.Monitor.Exit(writer.Lock);
                                }
                            }
                        }
                    }


                    // In Release mode the loop ends on the first empty sweep and relies on the
                    // timer to start it again.
                    if (mylist.Count == 0) {
                        StartThreadTimered();
                        break;
                    }
                    PerformList(mylist);

                } catch (ThreadAbortException) {
                    Thread.ResetAbort();
                    break;
                } catch {
                }
            }
        }
        private void ThreadFuncHold()
        {
            while (true) {
                if (m_tAbort) {
                    return;
                }
                try {
                    // A switch to Release through the ThreadModel setter is honoured here: this
                    // loop stops, and the next start uses the Release entry point.
                    if (m_ThreadModel == EThreadModel.Release) {
                        StartThreadTimered();
                        break;
                    }
                    // Copied to a local so that the null check and the later Reset and WaitOne use
                    // one instance, even if CloseEvent changes the field.
                    var evt = m_Event;
                    if (evt == null) {
                        StartThreadTimered();
                        break;
                    }
                    // Reset comes before the sweep. A Set from a RegisterMessage after this point
                    // makes the following wait return at once instead of sleeping the full 50 ms.
                    evt.Reset();
                    List<Queue> mylist = new List<Queue>();
                    if (m_TotalMsgRegCount - m_TotalMsgWriCount > 0) {

                        for (int i = 0; i < m_SeparatesList.Count; i++)
                        {
                            var writer = m_SeparatesList[i] as CSeparateWriter;
                            bool lockTaken = false;
                            try {
                                System.Threading.Monitor.Enter(writer.Lock, ref lockTaken);
                                if (writer.MessageQueue.Count > 0) {
                                    mylist.Add(writer.MessageQueue);
                                    writer.MessageQueue = new Queue();
                                }
                            } finally {
                                if (lockTaken) {
                                    System.Threading.Monitor.Exit(writer.Lock);
                                }
                            }
                        }
                    }
                    if (mylist.Count == 0) {
                        evt.WaitOne(50,false);
                    } else {
                        PerformList(mylist);
                    }
                } catch (ThreadAbortException) {
                    Thread.ResetAbort();
                    break;
                } catch {
                }
            }
        }

        volatile bool m_UseIndexerSort = true;
        public bool UseIndexerSort
        {
            get {
                return m_UseIndexerSort;
            }
            set {
                m_UseIndexerSort = value;
            }
        }
        private void PerformList(List<Queue> mylist)
        {
            // Per-writer queues keep only each producer's own order; merging and sorting by Id
            // restores the order across threads within one sweep. Example: thread A queued ids 1
            // and 3 and thread B id 2, so the invoker sees 1, 2, 3.
            if (m_UseIndexerSort) {
                List<IndexedValue> ind = new List<IndexedValue>();
                for (int i = 0; i < mylist.Count; i++)
                {
                    var Queue = mylist[i];
                    while (Queue.Count > 0)
                    {
                        var o = Queue.Dequeue() as IndexedValue;
                        if (o != null) {
                            ind.Add(o);
                        }
                    }
                }
                ind.Sort();
                for (int i = 0; i < ind.Count; i++)
                {
                    try
                    {
                        var message = ind[i].Value;
                        // Failures are swallowed per message. The runtime raises a caught
                        // ThreadAbortException again at the end of its catch block, so it still
                        // reaches the loop's handler.
                        m_Invoker.Invoke(message);
                        Interlocked.Increment(ref m_TotalMsgWriCount);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch
                    {
                    }
                }
            } else {
                // Without sorting, writers are drained one after another, so order holds only
                // within each producer thread.
                for (int i = 0; i < mylist.Count; i++)
                {
                    var Queue = mylist[i];
                    while (Queue.Count > 0)
                    {
                        var omsg = Queue.Dequeue() as IndexedValue;
                        var message = omsg.Value;
                        try {
                            m_Invoker.Invoke(message);
                            Interlocked.Increment(ref m_TotalMsgWriCount);
                        } catch (ThreadAbortException) {
                        } catch {
                        }
                    }
                }
            }

        }

        private void ThreadFuncHoldTmp()
        {
            // Starting at 0 means the first empty sweep after a start ends the loop at once. After
            // a batch, the counter is set to 2.
            int countInpermit = 0;
            while (true) {
                if (m_tAbort) {
                    return;
                }
                try {
                    var evt = m_Event;
                    if (evt == null) {
                        StartThreadTimered();
                        break;
                    }
                    evt.Reset();
                    var mylist = new List<Queue>();
                    if (m_TotalMsgRegCount - m_TotalMsgWriCount > 0) {

                        for (int i = 0; i < m_SeparatesList.Count; i++)
                        {
                            var writer = m_SeparatesList[i] as CSeparateWriter;
                            bool lockTaken = false;
                            try {
                                System.Threading.Monitor.Enter(writer.Lock, ref lockTaken);
                                if (writer.MessageQueue.Count > 0) {
                                    mylist.Add(writer.MessageQueue);
                                    writer.MessageQueue = new Queue();
                                }
                            } finally {
                                if (lockTaken) {
                                    System.Threading.Monitor.Exit(writer.Lock);
                                }
                            }
                        }
                    }
                    if (mylist.Count == 0) {
                        countInpermit++;
                        // Trace: after a batch countInpermit is 2. Empty sweeps raise it through 3
                        // to 19, each followed by a wait of up to 50 ms, which gives up to 17
                        // waits. At 20 the loop reschedules and exits.
                        if ((countInpermit < 20) && (countInpermit > 1)) {
                            evt.WaitOne(50,false);
                        } else {
                            StartThreadTimered();
                            break;
                        }
                    } else {
                        countInpermit = 2;
                        PerformList(mylist);
                    }
                } catch (ThreadAbortException) {
                    Thread.ResetAbort();
                    break;
                } catch {
                }
            }
        }
    }
}
