/*
 * Runs a bounded pool of worker threads that deliver queued messages to subscribers registered by
 * Guid, each subscriber wrapping a MethodInvokerObject that receives the payload.
 * RegisterMessageFor wraps a payload through the subscriber's BuildMessage, enqueues it under
 * m_LockObj and starts another worker while the running count is under the current limit. Workers
 * loop in ThreadFuncRelease, pulling messages and calling the subscriber's PerformMessage until
 * the queue is empty, the limit has dropped below the running count, or Dispose has set the abort
 * flag. Producers fill m_MessageQueue, and a worker that finds m_MessageQueue2 empty swaps the two
 * so the backlog can be drained under m_LockInsideObj alone; where locks nest, m_LockInsideObj is
 * taken before m_LockObj. In single-subscriber mode each message gets a per-subscriber index, and
 * CSubscriberSingle lets only one thread run a subscriber at a time, holding out-of-order messages
 * in a sorted delayed list until their turn.
 */
namespace lanvaria.Service
{
    using lanvaria.Objects;
    using System;
    using System.Collections;
    using System.Threading;

    public class ThreadedSubscribedQueue
    {
        private string m_ModuleLogPoint = "";
        private string m_Name = "";
        private const bool m_IsUsingCache = true;
        /// <summary>
        /// Queue that RegisterMessageFor appends to under m_LockObj; workers swap it with
        /// m_MessageQueue2 when it holds more than one message, so the two fields exchange their
        /// Queue objects over time.
        /// </summary>
        private Queue m_MessageQueue = new Queue();
        /// <summary>
        /// Batch being drained by workers under m_LockInsideObj only, so producers holding
        /// m_LockObj can keep enqueuing into the other queue meanwhile.
        /// </summary>
        private Queue m_MessageQueue2 = new Queue();
        /// <summary>
        /// Guards m_MessageQueue, the queue swap, the thread counts and every thread start.
        /// </summary>
        private object m_LockObj = new object();
        /// <summary>
        /// Serializes workers taking from m_MessageQueue2; taken before m_LockObj wherever both are
        /// held.
        /// </summary>
        private object m_LockInsideObj = new object();
        /// <summary>
        /// Limit on running workers: the basic count plus whatever IncrementMaxThreadCount and
        /// DecrementMaxThreadCount have added or removed since the last SetMaxThreadCount.
        /// </summary>
        private volatile int m_CurrentMaxThreadCount = 2;
        private volatile int m_BasicMaxThreadCount = 2;
        /// <summary>
        /// Workers started and not yet exited; raised right after each StartThread and lowered by a
        /// worker as it leaves, both under m_LockObj, so checks against the limit see a consistent
        /// count.
        /// </summary>
        private volatile int m_tRunningCount;
        /// <summary>
        /// Set by Dispose; makes RegisterMessageFor refuse new messages and makes workers clear
        /// m_MessageQueue and exit when they next reach the m_LockObj section.
        /// </summary>
        private volatile bool m_tAbort;
        /// <summary>
        /// Fixed at construction; decides whether Subscribe creates CSubscriberSingle or
        /// CSubscriberMulti, and how ClearQueue empties the queues.
        /// </summary>
        private volatile bool m_SingleSubscriberThread = true;
        /// <summary>
        /// Maps subscriber Guid to ISubscriber; written under its SyncRoot, read by workers and
        /// RegisterMessageFor through the indexer.
        /// </summary>
        private Hashtable m_Subscribers = new Hashtable();
        private bool m_DoLogThreads;
        private ThreadPriority m_tPriority = ThreadPriority.Normal;
        private bool m_tIsBackground = true;
        private ThreadStart invokerRelease;
        /// <summary>
        /// Delegate placed in each thread start info; the constructor points it at
        /// ThreadFuncRelease through invokerRelease.
        /// </summary>
        private ThreadStart invokerThreadStart;
        /// <summary>
        /// Set by SetupBasicLockPriority; until then UpdateThreadPriority only returns Normal and
        /// RestoreThreadPriority does nothing.
        /// </summary>
        private volatile bool m_UseBasicLockPriority;
        private ThreadPriority m_BasicLockPriority = ThreadPriority.Normal;
        // Payload given to queued messages emptied by ClearQueue in single-subscriber mode, so
        // their indexes are still consumed in order without invoking the subscriber.
        private static readonly object m_ClearedMessage = new object();

        /// <summary>
        /// No worker starts here; the first ones start when messages are registered. A
        /// maxthreadcount of zero means RegisterMessageFor never starts a worker, so messages only
        /// accumulate until the limit is raised.
        /// </summary>
        public ThreadedSubscribedQueue(int maxthreadcount, bool singlesubscriberthread)
        {
            this.m_CurrentMaxThreadCount = maxthreadcount;
            this.m_BasicMaxThreadCount = maxthreadcount;
            this.m_SingleSubscriberThread = singlesubscriberthread;
            this.invokerRelease = new ThreadStart(this.ThreadFuncRelease);
            this.invokerThreadStart = this.invokerRelease;
        }

        /// <summary>
        /// Only raises the flag; running workers still deliver what is already in m_MessageQueue2,
        /// since that branch never checks it, and stop when they next need m_LockObj.
        /// </summary>
        public void Dispose()
        {
            this.m_tAbort = true;
        }

        public void SetLogInfo(string modulelogpoint, string name, bool dolog)
        {
            this.m_ModuleLogPoint = modulelogpoint;
            this.m_Name = name;
            this.m_DoLogThreads = dolog;
        }
        
        /// <summary>
        /// A second call with the same id keeps the existing subscriber object and replaces only
        /// its invoker, so a CSubscriberSingle keeps its index counters and delayed list; the
        /// freshly built subscriber is then discarded.
        /// </summary>
        public void Subscribe(Guid id, MethodInvokerObject invoker)
        {
            ISubscriber subscriber;
            if (this.m_SingleSubscriberThread)
            {
                subscriber = new CSubscriberSingle(id, invoker);
            }
            else
            {
                subscriber = new CSubscriberMulti(id, invoker);
            }
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.m_Subscribers.SyncRoot, ref lockTaken);
                if (this.m_Subscribers[id] is ISubscriber)
                {
                    (this.m_Subscribers[id] as ISubscriber).UpdateInvoker(invoker);
                }
                else
                {
                    this.m_Subscribers[id] = subscriber;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.m_Subscribers.SyncRoot);
                }
            }
        }

        /// <summary>
        /// Messages already queued for this id are still dequeued by workers, but the lookup before
        /// PerformMessage fails and they are dropped.
        /// </summary>
        public void Unsubscribe(Guid id)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.m_Subscribers.SyncRoot, ref lockTaken);
                this.m_Subscribers.Remove(id);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.m_Subscribers.SyncRoot);
                }
            }
        }

        /// <summary>
        /// Takes m_LockInsideObj then m_LockObj, the order workers use, so no worker is in the
        /// middle of dequeuing or swapping while the queues change. Messages already sitting in a
        /// CSubscriberSingle delayed list are left as they are.
        /// </summary>
        public void ClearQueue()
        {
            ThreadPriority basicLockPriority = this.UpdateThreadPriority();
            try
            {
                bool lockTaken = false;
                object lockInsideObj = null;
                object objB = null;
                try
                {
                    Monitor.Enter(lockInsideObj = this.m_LockInsideObj, ref lockTaken);
                    bool lockObjTaken = false;
                    try
                    {
                        Monitor.Enter(objB = this.m_LockObj, ref lockObjTaken);
                        // Single-subscriber messages can't simply be removed: the subscriber waits
                        // for each index in sequence, so a missing index would hold every later
                        // message in its delayed list. Their payloads are replaced instead, and
                        // each is still dequeued and advances the handled index.
                        if (this.m_SingleSubscriberThread)
                        {
                            MarkCleared(this.m_MessageQueue);
                            MarkCleared(this.m_MessageQueue2);
                        }
                        else
                        {
                            this.m_MessageQueue.Clear();
                            this.m_MessageQueue2.Clear();
                        }
                    }
                    finally
                    {
                        if (lockObjTaken)
                        {
                            Monitor.Exit(objB);
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockInsideObj);
                    }
                }
            }
            finally
            {
                this.RestoreThreadPriority(basicLockPriority);
            }
        }

        /// <summary>
        /// Entries that are not COrientedMessage are skipped; RegisterMessageFor only enqueues what
        /// BuildMessage returns.
        /// </summary>
        private static void MarkCleared(Queue queue)
        {
            foreach (object item in queue)
            {
                COrientedMessage message = item as COrientedMessage;
                if (message != null)
                {
                    message.Message = m_ClearedMessage;
                }
            }
        }

        /// <summary>
        /// Returns the limit as it was before the increase. Example: limit 2 with 2 workers running
        /// and messages waiting gives a return of 2, a limit of 3 and one new worker; with nothing
        /// queued no worker starts until the next RegisterMessageFor.
        /// </summary>
        public int IncrementMaxThreadCount()
        {
            ThreadPriority basicLockPriority = this.UpdateThreadPriority();
            try
            {
                bool lockTaken = false;
                object lockObj = null;
                try
                {
                    Monitor.Enter(lockObj = this.m_LockObj, ref lockTaken);
                    int num = this.m_CurrentMaxThreadCount++;
                    if ((this.m_tRunningCount < this.m_CurrentMaxThreadCount) && ((this.m_MessageQueue.Count + this.m_MessageQueue2.Count) > 0))
                    {
                        this.StartThread();
                        this.m_tRunningCount++;
                    }
                    return num;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObj);
                    }
                }
            }
            finally
            {
                this.RestoreThreadPriority(basicLockPriority);
            }
        }

        /// <summary>
        /// Returns the limit before the decrease and stops no thread here; a worker that next finds
        /// the running count above the new limit decrements it and exits. Example: limit 3 with 3
        /// running becomes 2, the first worker to reach that check leaves, and the count of 2 then
        /// stops the others from leaving.
        /// </summary>
        public int DecrementMaxThreadCount()
        {
            ThreadPriority basicLockPriority = this.UpdateThreadPriority();
            try
            {
                bool lockTaken = false;
                object lockObj = null;
                try
                {
                    Monitor.Enter(lockObj = this.m_LockObj, ref lockTaken);
                    return this.m_CurrentMaxThreadCount--;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObj);
                    }
                }
            }
            finally
            {
                this.RestoreThreadPriority(basicLockPriority);
            }
        }

        /// <summary>
        /// Replaces the basic count while keeping the offset built up by increments and decrements.
        /// Example: basic 2 and current 4 (offset 2), then SetMaxThreadCount(5) gives basic 5 and
        /// current 7. New workers start only when the previous current limit is at most x; lowering
        /// x leaves surplus workers to exit at their next check.
        /// </summary>
        public void SetMaxThreadCount(int x)
        {
            ThreadPriority basicLockPriority = this.UpdateThreadPriority();
            try
            {
                bool lockTaken = false;
                object lockObj = null;
                try
                {
                    Monitor.Enter(lockObj = this.m_LockObj, ref lockTaken);
                    int num = this.m_CurrentMaxThreadCount;
                    int runtimeOffset = this.m_CurrentMaxThreadCount - this.m_BasicMaxThreadCount;
                    this.m_BasicMaxThreadCount = x;
                    this.m_CurrentMaxThreadCount = x + runtimeOffset;
                    if (num <= x)
                    {
                        // At most one worker per message in m_MessageQueue, until the running
                        // count reaches the new limit; messages already swapped into
                        // m_MessageQueue2 don't add workers. Example: 3 queued and 2 running under
                        // a new limit of 7 starts 3, giving 5.
                        for (int i = this.m_MessageQueue.Count; ((this.m_tRunningCount < this.m_CurrentMaxThreadCount) && (i > 0)); i--)
                        {
                            this.StartThread();
                            this.m_tRunningCount++;
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObj);
                    }
                }
            }
            finally
            {
                this.RestoreThreadPriority(basicLockPriority);
            }
        }

        public int GetCurrentMaxThreadCount()
        {
            return this.m_CurrentMaxThreadCount;
        }

        public int GetBasicMaxThreadCount()
        {
            return this.m_BasicMaxThreadCount;
        }

        /// <summary>
        /// Each pass takes one message and delivers it outside both locks, so several workers can
        /// run subscribers at once while CSubscriberSingle keeps one subscriber to one thread.
        /// Exceptions other than a thread abort are logged and the loop goes on.
        /// </summary>
        private void ThreadFuncRelease()
        {
            while (true)
            {
                try
                {
                    COrientedMessage message = null;
                    bool lockTaken = false;
                    object lockInsideObj = null;
                    object objB = null;
                    try
                    {
                        Monitor.Enter(lockInsideObj = this.m_LockInsideObj, ref lockTaken);
                        // Drains the swapped batch without touching m_LockObj, so producers aren't
                        // blocked while it is being taken.
                        if (this.m_MessageQueue2.Count > 0)
                        {
                            message = this.m_MessageQueue2.Dequeue() as COrientedMessage;
                        }
                        else
                        {
                            ThreadPriority basicLockPriority = this.UpdateThreadPriority();
                            try
                            {
                                bool lockObjTaken = false;
                                try
                                {
                                    Monitor.Enter(objB = this.m_LockObj, ref lockObjTaken);
                                    // Exit checks come before any dequeue, and each path that
                                    // leaves lowers m_tRunningCount while m_LockObj is still held.
                                    if (this.m_tAbort)
                                    {
                                        this.m_tRunningCount--;
                                        this.m_MessageQueue.Clear();
                                        // The break leaves the loop through the finally blocks,
                                        // which release both locks and restore the priority.
                                        break;
                                    }
                                    // Reached after the limit was lowered; workers leave one at a
                                    // time, as each decrement changes the comparison for the next.
                                    if (this.m_tRunningCount > this.m_CurrentMaxThreadCount)
                                    {
                                        this.m_tRunningCount--;
                                        break;
                                    }
                                    int count = this.m_MessageQueue.Count;
                                    // With more than one message waiting, the queues swap so the
                                    // rest of the backlog becomes m_MessageQueue2 and is served
                                    // under m_LockInsideObj alone. Example: 5 messages and an
                                    // empty m_MessageQueue2; after the swap this worker takes the
                                    // first and later passes by any worker take the other 4
                                    // without m_LockObj.
                                    if (count > 1)
                                    {
                                        Queue queue = this.m_MessageQueue2;
                                        this.m_MessageQueue2 = this.m_MessageQueue;
                                        this.m_MessageQueue = queue;
                                        message = this.m_MessageQueue2.Dequeue() as COrientedMessage;
                                    }
                                    else
                                    {
                                        // An empty queue ends the worker; RegisterMessageFor
                                        // starts a new one for the next message when the running
                                        // count is under the limit.
                                        if (count <= 0)
                                        {
                                            this.m_tRunningCount--;
                                            break;
                                        }
                                        message = this.m_MessageQueue.Dequeue() as COrientedMessage;
                                    }
                                    // A null entry is skipped; continue also passes through the
                                    // finally blocks, so both locks are released before the next
                                    // pass.
                                    if (message == null)
                                    {
                                        continue;
                                    }
                                }
                                finally
                                {
                                    if (lockObjTaken)
                                    {
                                        Monitor.Exit(objB);
                                    }
                                }
                            }
                            finally
                            {
                                this.RestoreThreadPriority(basicLockPriority);
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(lockInsideObj);
                        }
                    }
                    // Delivery happens after both locks are released, so a long-running invoker
                    // holds up only this worker.
                    if (this.m_Subscribers[message.SubscriberId] is ISubscriber)
                    {
                        ((ISubscriber)this.m_Subscribers[message.SubscriberId]).PerformMessage(message);
                    }
                }
                catch (ThreadAbortException)
                {
                    // The abort is cancelled and the worker leaves its loop instead of ending with
                    // the exception.
                    Thread.ResetAbort();
                    break;
                }
                catch (Exception exception)
                {
                    lanvaria.LogServer.Log.Write(exception.ToString());
                }
            }
        }

        /// <summary>
        /// Returns false when Dispose has been called or the id isn't subscribed, and true once the
        /// message is queued or taken into the subscriber's delayed list. Indexes are built under
        /// m_LockObj, so in single-subscriber mode they rise in the order messages enter the queue.
        /// </summary>
        public bool RegisterMessageFor(Guid subscriberid, object message)
        {
            ThreadPriority basicLockPriority = this.UpdateThreadPriority();
            try
            {
                object lockObj = null;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(lockObj = this.m_LockObj, ref lockTaken);
                    if (this.m_tAbort)
                    {
                        return false;
                    }
                    if (!(this.m_Subscribers[subscriberid] is ISubscriber))
                    {
                        return false;
                    }
                    COrientedMessage message2 = (this.m_Subscribers[subscriberid] as ISubscriber).BuildMessage(message);
                    // When the queue is empty or another worker could still start, a single
                    // subscriber already being run on some thread takes the message straight into
                    // its delayed list; that thread's drain loop handles it once the index
                    // sequence reaches it, so no queue entry or new worker is needed.
                    if (this.m_SingleSubscriberThread && ((this.m_MessageQueue.Count == 0) || (this.m_tRunningCount < this.m_CurrentMaxThreadCount)))
                    {
                        if ((this.m_Subscribers[subscriberid] as ISubscriber).CheckPutDelayed(message2))
                        {
                            return true;
                        }
                    }
                    this.m_MessageQueue.Enqueue(message2);
                    // At most one worker starts per call; if the limit is reached the message
                    // waits for a running worker.
                    if (this.m_tRunningCount < this.m_CurrentMaxThreadCount)
                    {
                        this.StartThread();
                        this.m_tRunningCount++;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObj);
                    }
                }
            }
            finally
            {
                this.RestoreThreadPriority(basicLockPriority);
            }
            return true;
        }

        /// <summary>
        /// Returns null for an unknown id or in multi-subscriber mode; otherwise the object under
        /// which that subscriber's delayed list is changed.
        /// </summary>
        public object GetSubscriberQueueLock(Guid subscriberid)
        {
            CSubscriberSingle single = this.m_Subscribers[subscriberid] as CSubscriberSingle;
            if (single == null)
            {
                return null;
            }
            return single.GetLockObject();
        }

        /// <summary>
        /// Returns the live list, not a copy, and null in the same cases as GetSubscriberQueueLock;
        /// the list is only changed while that lock is held, so a reader wanting a consistent view
        /// takes it first.
        /// </summary>
        public ArrayList GetSubscriberDelayedQueue(Guid subscriberid)
        {
            CSubscriberSingle single = this.m_Subscribers[subscriberid] as CSubscriberSingle;
            if (single == null)
            {
                return null;
            }
            return single.GetDelayedQueue();
        }

        public string ModuleLogPoint
        {
            get
            {
                return this.m_ModuleLogPoint;
            }
        }

        public string Name
        {
            get
            {
                return this.m_Name;
            }
        }

        /// <summary>
        /// Sum of both queues read without a lock, so it is a momentary figure; messages held in
        /// subscriber delayed lists are not counted.
        /// </summary>
        public int CurrentQueueLength
        {
            get
            {
                return (this.m_MessageQueue.Count + this.m_MessageQueue2.Count);
            }
        }

        public int CurrentSubscriberCount
        {
            get
            {
                return this.m_Subscribers.Count;
            }
        }

        public bool DoLogThreads
        {
            get
            {
                return this.m_DoLogThreads;
            }
        }

        public ThreadPriority tPriority
        {
            get
            {
                return this.m_tPriority;
            }
            set
            {
                this.m_tPriority = value;
            }
        }

        public bool tIsBackground
        {
            get
            {
                return this.m_tIsBackground;
            }
            set
            {
                this.m_tIsBackground = value;
            }
        }

        public bool UseBasicLockPriority
        {
            get
            {
                return this.m_UseBasicLockPriority;
            }
        }

        public ThreadPriority BasicLockPriority
        {
            get
            {
                return this.m_BasicLockPriority;
            }
        }

        /// <summary>
        /// Read without a lock; counts workers delivering to a subscriber as well as those waiting
        /// on a lock.
        /// </summary>
        public int CurrentThreadCount
        {
            get
            {
                return this.m_tRunningCount;
            }
        }

        /// <summary>
        /// Once set, the sections that take m_LockObj wrap it in UpdateThreadPriority and
        /// RestoreThreadPriority using this priority.
        /// </summary>
        public void SetupBasicLockPriority(ThreadPriority basic)
        {
            this.m_UseBasicLockPriority = true;
            this.m_BasicLockPriority = basic;
        }

        /// <summary>
        /// Hands the value UpdateThreadPriority returned back to Utils together with the basic
        /// priority; does nothing while basic lock priority is off.
        /// </summary>
        private void RestoreThreadPriority(ThreadPriority tp)
        {
            if (this.m_UseBasicLockPriority)
            {
                Utils.RestoreThreadPriority_Basic(tp, this.m_BasicLockPriority);
            }
        }

        /// <summary>
        /// Returns what Utils.UpdateThreadPriority_Basic gives for the basic priority, to be passed
        /// to RestoreThreadPriority in a finally; without the setting it returns Normal and changes
        /// nothing.
        /// </summary>
        private ThreadPriority UpdateThreadPriority()
        {
            if (this.m_UseBasicLockPriority)
            {
                return Utils.UpdateThreadPriority_Basic(this.m_BasicLockPriority);
            }
            return ThreadPriority.Normal;
        }

        /// <summary>
        /// Passes the configured priority, the worker delegate and the logging settings to
        /// ResourceCounter.StartThread; every caller increments m_tRunningCount right after, while
        /// still holding m_LockObj.
        /// </summary>
        private void StartThread()
        {
            ResourceCounter.CThreadStartInfo startinfo = new ResourceCounter.CThreadStartInfo();
            startinfo.Priority = this.m_tPriority;
            startinfo.Invoker = this.invokerThreadStart;
            startinfo.ModuleLogPoint = this.m_ModuleLogPoint;
            startinfo.Name = this.m_Name;
            startinfo.Log = this.m_DoLogThreads;
            ResourceCounter.StartThread(startinfo);
        }

        /// <summary>
        /// Per-subscriber behaviour: BuildMessage wraps and numbers a payload, CheckPutDelayed may
        /// take a message before it is queued, PerformMessage delivers it on a worker thread and
        /// UpdateInvoker replaces the target.
        /// </summary>
        public interface ISubscriber
        {
            void UpdateInvoker(MethodInvokerObject invoker);
            ThreadedSubscribedQueue.COrientedMessage BuildMessage(object message);
            bool CheckPutDelayed(ThreadedSubscribedQueue.COrientedMessage message);
            void PerformMessage(ThreadedSubscribedQueue.COrientedMessage message);
        }
        
        /// <summary>
        /// Queue entry holding the target subscriber id, the payload, and a delivery index that is
        /// 0 in multi mode and counts from 1 per subscriber in single mode.
        /// </summary>
        public class COrientedMessage
        {
            public Guid SubscriberId;
            public object Message;
            public uint Index;

            public COrientedMessage(Guid subscriber, object message, uint index)
            {
                this.SubscriberId = subscriber;
                this.Message = message;
                this.Index = index;
            }
        }

        /// <summary>
        /// Subscriber with no ordering: any number of workers may deliver to it at once, in
        /// whatever order they dequeue.
        /// </summary>
        public class CSubscriberMulti : ThreadedSubscribedQueue.ISubscriber
        {
            private MethodInvokerObject m_Invoker;
            public Guid Id;

            public CSubscriberMulti(Guid id, MethodInvokerObject invoker)
            {
                this.Id = id;
                this.m_Invoker = invoker;
            }

            public void UpdateInvoker(MethodInvokerObject invoker)
            {
                this.m_Invoker = invoker;
            }

            public ThreadedSubscribedQueue.COrientedMessage BuildMessage(object message)
            {
                return new ThreadedSubscribedQueue.COrientedMessage(this.Id, message, 0);
            }

            /// <summary>
            /// Never takes a message early, so every message goes through the shared queue.
            /// </summary>
            public bool CheckPutDelayed(ThreadedSubscribedQueue.COrientedMessage message)
            {
                return false;
            }

            /// <summary>
            /// Exceptions from the invoker are logged here so the worker keeps running.
            /// </summary>
            public void PerformMessage(ThreadedSubscribedQueue.COrientedMessage message)
            {
                try
                {
                    this.m_Invoker.Invoke(message.Message);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception exception)
                {
                    lanvaria.LogServer.Log.Write(exception.ToString());
                }
            }

            private void Invoke(ThreadedSubscribedQueue.COrientedMessage message)
            {
                try
                {
                    this.m_Invoker.Invoke(message.Message);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception exception)
                {
                    lanvaria.LogServer.Log.Write(exception.ToString());
                }
            }
        }

        /// <summary>
        /// Delivers one subscriber's messages strictly in index order and on one thread at a time,
        /// whichever worker dequeued them.
        /// </summary>
        public class CSubscriberSingle : ThreadedSubscribedQueue.ISubscriber
        {
            public Guid Id;
            private MethodInvokerObject m_Invoker;
            /// <summary>
            /// Last index given out by BuildMessage; starts at 0, so the first message gets 1.
            /// </summary>
            public volatile uint m_LastRegisteredMessageIndex;
            /// <summary>
            /// Index of the last message passed to Invoke; a message is delivered only when its
            /// index is one above this.
            /// </summary>
            public volatile uint m_LastHandledMessageIndex;
            private ArrayList m_DelayedMessages;
            /// <summary>
            /// True while some thread is delivering to this subscriber; read and written under
            /// m_LockObjS.
            /// </summary>
            private volatile bool m_ThreadInside;
            private object m_LockObjS = new object();

            public CSubscriberSingle(Guid id, MethodInvokerObject invoker)
            {
                this.Id = id;
                this.m_Invoker = invoker;
                this.m_LastRegisteredMessageIndex = 0;
                this.m_LastHandledMessageIndex = 0;
                this.m_DelayedMessages = new ArrayList();
            }

            public void UpdateInvoker(MethodInvokerObject invoker)
            {
                this.m_Invoker = invoker;
            }

            /// <summary>
            /// Called by RegisterMessageFor while it holds m_LockObj, so concurrent registrations
            /// can't get the same index.
            /// </summary>
            public ThreadedSubscribedQueue.COrientedMessage BuildMessage(object message)
            {
                return new ThreadedSubscribedQueue.COrientedMessage(this.Id, message, ++this.m_LastRegisteredMessageIndex);
            }

            /// <summary>
            /// Returns true and stores the message when a thread is inside PerformMessage for this
            /// subscriber, so that thread delivers it; returns false when none is, and the caller
            /// queues it instead.
            /// </summary>
            public bool CheckPutDelayed(ThreadedSubscribedQueue.COrientedMessage message)
            {
                bool lockTaken = false;
                object lockObjS = null;
                try
                {
                    Monitor.Enter(lockObjS = this.m_LockObjS, ref lockTaken);
                    if (!this.m_ThreadInside)
                    {
                        return false;
                    }
                    this.PutInDelayed(message);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObjS);
                    }
                }
                return true;
            }

            /// <summary>
            /// A message out of turn, or one arriving while another thread is delivering, goes to
            /// the delayed list and this worker returns at once. The thread that gets in delivers
            /// and then keeps taking delayed messages while the head has the next index. Example:
            /// last handled 3, message 5 arrives and is delayed; message 4 is then delivered, 5 is
            /// taken from the list and delivered, and the empty list clears m_ThreadInside.
            /// </summary>
            public void PerformMessage(ThreadedSubscribedQueue.COrientedMessage message)
            {
                bool lockTaken = false;
                object lockObjS = null;
                try
                {
                    Monitor.Enter(lockObjS = this.m_LockObjS, ref lockTaken);
                    if (this.m_ThreadInside || ((this.m_LastHandledMessageIndex + 1) != message.Index))
                    {
                        this.PutInDelayed(message);
                        return;
                    }
                    this.m_ThreadInside = true;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObjS);
                    }
                }
                this.Invoke(message);
                // Each look at the list and the clearing of m_ThreadInside happen under
                // m_LockObjS, so a message added by CheckPutDelayed or the entry check is either
                // seen here or added after the flag is already clear.
                while (true)
                {
                    ThreadedSubscribedQueue.COrientedMessage nextmsg = null;
                    lockTaken = false;
                    try
                    {
                        Monitor.Enter(lockObjS = this.m_LockObjS, ref lockTaken);
                        if (this.m_DelayedMessages.Count == 0)
                        {
                            this.m_ThreadInside = false;
                            break;
                        }
                        nextmsg = this.m_DelayedMessages[0] as ThreadedSubscribedQueue.COrientedMessage;
                        // A gap at the head means the missing index hasn't arrived yet; this
                        // thread stops, and whichever worker brings that index resumes the drain.
                        if ((this.m_LastHandledMessageIndex + 1) == nextmsg.Index)
                        {
                            this.m_DelayedMessages.RemoveAt(0);
                        }
                        else
                        {
                            this.m_ThreadInside = false;
                            break;
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(lockObjS);
                        }
                    }
                    this.Invoke(nextmsg);
                }
            }

            /// <summary>
            /// Advances the handled index before calling the invoker, so a throwing invoker or a
            /// cleared payload still moves the sequence on.
            /// </summary>
            private void Invoke(ThreadedSubscribedQueue.COrientedMessage message)
            {
                try
                {
                    this.m_LastHandledMessageIndex = message.Index;
                    if (!object.ReferenceEquals(message.Message, ThreadedSubscribedQueue.m_ClearedMessage))
                    {
                        this.m_Invoker.Invoke(message.Message);
                    }
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception exception)
                {
                    lanvaria.LogServer.Log.Write(exception.ToString());
                }
            }

            /// <summary>
            /// Inserts into the list kept in ascending Index order and returns the position used.
            /// The head and tail are checked first, so an index at or above all stored ones is
            /// appended without a search, and one equal to the head goes right after it.
            /// </summary>
            private int PutInDelayed(ThreadedSubscribedQueue.COrientedMessage message)
            {
                int count = this.m_DelayedMessages.Count;
                if (count == 0)
                {
                    this.m_DelayedMessages.Add(message);
                    return 0;
                }
                ThreadedSubscribedQueue.COrientedMessage to = this.m_DelayedMessages[0] as ThreadedSubscribedQueue.COrientedMessage;
                if (message.Index < to.Index)
                {
                    this.m_DelayedMessages.Insert(0, message);
                    return 0;
                }
                if (message.Index == to.Index)
                {
                    this.m_DelayedMessages.Insert(1, message);
                    return 1;
                }
                to = this.m_DelayedMessages[count - 1] as ThreadedSubscribedQueue.COrientedMessage;
                if (message.Index >= to.Index)
                {
                    this.m_DelayedMessages.Add(message);
                    return count;
                }
                int index = 0;
                int upper = count - 1;
                while (true)
                {
                    // Binary search between index and upper, where the message sorts after index
                    // and before upper. For example, list indexes 2,5,9 and message 7 give mid 1
                    // (5), then index 1 and upper 2 meet, so it is inserted at 2.
                    int destinationIndex = (index + upper) / 2;
                    if (destinationIndex == index)
                    {
                        this.m_DelayedMessages.Insert(upper, message);
                        return upper;
                    }
                    to = this.m_DelayedMessages[destinationIndex] as ThreadedSubscribedQueue.COrientedMessage;
                    if (message.Index == to.Index)
                    {
                        this.m_DelayedMessages.Insert(destinationIndex, message);
                        return destinationIndex;
                    }
                    if (message.Index > to.Index)
                    {
                        index = destinationIndex;
                    }
                    else
                    {
                        upper = destinationIndex;
                    }
                }
            }

            public object GetLockObject()
            {
                return this.m_LockObjS;
            }

            public ArrayList GetDelayedQueue()
            {
                return this.m_DelayedMessages;
            }
        }
    }
}
